/*
 * Builds download URLs for attached files from the API endpoint in Storage.Settings and the
 * logged-in user's auth_id. The file name without extension is run through Encode: an MD5-based
 * prefix is added and the characters are reordered. The extension is appended after encoding and
 * the whole name is URL-encoded. Encode and GetFileURL return an empty string if anything throws.
 */
using System;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using static System.Math;
using static System.Convert;
using System.IO;

namespace Titan.Services
{
    public static class TitanFiles
    {
        private static string sVerifyKey = "VERIFY_KEY_PLACEHOLDER";

        private static string sEndPointURL => Storage.Settings.Instance.ApiEndPoint;

        public static string GetFileURL(string filename)
        {
            string sURI = string.Empty;

            try
            {
                // TrimEnd stops a double slash when the endpoint ends with "/". The extension
                // stays readable because only the base name is encoded.
                sURI = sEndPointURL.TrimEnd('/') + "/download/" + App.Instance.Logged.auth_id.ToString() + "/" + UrlEncode(Encode(Path.GetFileNameWithoutExtension(filename)) + Path.GetExtension(filename));
            }
            catch
            {
                
            }

            return sURI;
        }

        private static string Encode(string s)
        {
            string sEncodeValue = string.Empty;

            try
            {
                // The first 10 lowercase hex characters of the MD5 of the name plus sVerifyKey are
                // put in front of the name.
                string sMD5 = GetMD5(s.ToString() + sVerifyKey).Substring(0, 10);

                string sText = sMD5 + s;

                string sValue = string.Empty;

                // The integer division runs before Floor, so odd lengths give the extra character
                // to the first half. For 13 characters position is 13 - 6 = 7. For "abcdef" the
                // halves "abc" and "def" become "cba" and "def", are interleaved to "cdbeaf", and
                // the result is reversed to "faebdc".
                int position = sText.Length - Convert.ToInt32(Math.Floor(Convert.ToDecimal(sText.Length / 2)));
                string s1 = sText.Substring(0, position);
                string s2 = sText.Substring(position);

                sText = s1;
                s1 = string.Empty;
                for (int z = sText.Length - 1; z >= 0; z--)
                {
                    s1 += sText[z].ToString();
                }

                // Runs to position inclusive, which covers the whole first half; the second half
                // is never longer than position, and the length checks skip indexes past either
                // end.
                for (int z = 0; z <= position; z++)
                {
                    if (s1.Length > z)
                    {
                       sValue += s1[z].ToString();
                    }

                    if (s2.Length > z)
                    {
                        sValue += s2[z].ToString();
                    }
                }

                sText = sValue;
                sValue = string.Empty;
                for (int z = sText.Length - 1; z >= 0; z--)
                {
                    sValue += sText[z].ToString();
                }

                sEncodeValue = sValue;
            }
            catch
            {

            }

            return sEncodeValue;
        }

        private static string UrlEncode(string s)
        {
            return WebUtility.UrlEncode(s);
        }

        private static string GetMD5(string input)
        {
            // Returns 32 lowercase hex characters for the UTF-8 bytes of input.
            MD5CryptoServiceProvider x = new MD5CryptoServiceProvider();

            byte[] bytes = Encoding.UTF8.GetBytes(input);
            bytes = x.ComputeHash(bytes);

            StringBuilder builder = new StringBuilder();

            foreach (byte b2 in bytes)
            {
                builder.Append(b2.ToString("x2").ToLower());
            }

            return builder.ToString();
        }
    }
}
