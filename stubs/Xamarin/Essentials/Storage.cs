// Stand-in for Xamarin.Essentials: Preferences and SecureStorage, persisted as preferences.json / securestorage.json in the app's data folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Preferences
    {
        static readonly JsonFileStore store = new JsonFileStore("preferences.json");

        public static bool ContainsKey(string key) => store.Get(key).HasValue;

        public static void Remove(string key) => store.Set(key, null);

        public static string Get(string key, string defaultValue)
        {
            JsonElement? v = store.Get(key);
            return v?.ValueKind == JsonValueKind.String ? v.Value.GetString() : defaultValue;
        }

        public static int Get(string key, int defaultValue)
        {
            JsonElement? v = store.Get(key);
            return v?.ValueKind == JsonValueKind.Number && v.Value.TryGetInt32(out int i) ? i : defaultValue;
        }

        public static bool Get(string key, bool defaultValue)
        {
            JsonElement? v = store.Get(key);
            return v?.ValueKind == JsonValueKind.True || v?.ValueKind == JsonValueKind.False ? v.Value.GetBoolean() : defaultValue;
        }

        // Dates are kept as DateTime.ToBinary, as Essentials does on Android.
        public static DateTime Get(string key, DateTime defaultValue)
        {
            JsonElement? v = store.Get(key);
            return v?.ValueKind == JsonValueKind.Number && v.Value.TryGetInt64(out long l) ? DateTime.FromBinary(l) : defaultValue;
        }

        // A null string removes the key.
        public static void Set(string key, string value) => store.Set(key, value == null ? (JsonElement?)null : JsonSerializer.SerializeToElement(value));

        public static void Set(string key, int value) => store.Set(key, JsonSerializer.SerializeToElement(value));

        public static void Set(string key, bool value) => store.Set(key, JsonSerializer.SerializeToElement(value));

        public static void Set(string key, DateTime value) => store.Set(key, JsonSerializer.SerializeToElement(value.ToBinary()));
    }

    /// <summary>
    /// Values go to a plain JSON file here, whereas Essentials on Android encrypts them with a key
    /// kept in the Android Keystore.
    /// </summary>
    public static class SecureStorage
    {
        static readonly JsonFileStore store = new JsonFileStore("securestorage.json");

        public static Task<string> GetAsync(string key)
        {
            return Task.FromResult(store.Get(key)?.GetString());
        }

        public static Task SetAsync(string key, string value)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }
            store.Set(key, JsonSerializer.SerializeToElement(value));
            return Task.CompletedTask;
        }

        public static bool Remove(string key)
        {
            bool had = store.Get(key).HasValue;
            store.Set(key, null);
            return had;
        }
    }

    // One JSON object in a file of the app's data folder, read on every access so a fresh TITAN_HOME is seen at once.
    internal sealed class JsonFileStore
    {
        readonly string fileName;

        public JsonFileStore(string fileName)
        {
            this.fileName = fileName;
        }

        string FilePath => Path.Combine(FileSystem.AppDataDirectory, fileName);

        Dictionary<string, JsonElement> Load()
        {
            string path = FilePath;
            return File.Exists(path) ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(path)) : new Dictionary<string, JsonElement>();
        }

        public JsonElement? Get(string key)
        {
            lock (this)
            {
                return Load().TryGetValue(key, out JsonElement v) ? v : (JsonElement?)null;
            }
        }

        public void Set(string key, JsonElement? value)
        {
            lock (this)
            {
                Dictionary<string, JsonElement> values = Load();
                if (value.HasValue)
                {
                    values[key] = value.Value;
                }
                else
                {
                    values.Remove(key);
                }
                File.WriteAllText(FilePath, JsonSerializer.Serialize(values, new JsonSerializerOptions { WriteIndented = true }));
            }
        }
    }
}
