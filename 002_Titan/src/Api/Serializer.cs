/*
 * Converts objects to and from JSON text with DataContractJsonSerializer, using UTF-8 throughout.
 * The byte overload decodes to a string and hands off to the string overload, which re-encodes it
 * into a stream. Errors raised during conversion are caught: a failed read returns a bare object
 * and a failed write returns an empty string.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;

namespace Api
{
    public static class Serializer
    {
        public static object Deserialize(byte[] data, Type type)
        {
            return Deserialize(Encoding.UTF8.GetString(data), type);
        }

        public static object Deserialize(string json, Type type)
        {
            // Returned unchanged when reading fails, so callers then get a plain object rather
            // than an instance of type.
            var obj = new object();

            try
            {
                using (var ms = new MemoryStream(Encoding.UTF8.GetBytes(json)))
                {
                    var deserializer = new DataContractJsonSerializer(type);
                    obj = deserializer.ReadObject(ms);
                }
            }
            catch (Exception) { }

            return obj;
        }

        public static string Serialize(object data)
        {
            string outputJson = string.Empty;

            try
            {
                var ms = new MemoryStream();
                var serializer = new DataContractJsonSerializer(data.GetType());

                serializer.WriteObject(ms, data);
                ms.Position = 0;

                // ToArray copies everything written, whatever Position holds.
                var bytes = ms.ToArray();
                outputJson = Encoding.UTF8.GetString(bytes, 0, bytes.Length);

                ms.Close();
            }
            catch (Exception) { }

            return outputJson;
        }
    }
}
