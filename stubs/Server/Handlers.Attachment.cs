// Stand-in for the company's Titan server: attachment endpoints (the device finder, and the files at the addresses
// TitanFiles builds). Attachment/Create and GetList are in Handlers.Order.cs.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Api;
using Microsoft.AspNetCore.Http;

namespace Titan.Server
{
    public static partial class Handlers
    {
        static readonly Dictionary<string, Func<Call, object>> AttachmentEndpoints = new Dictionary<string, Func<Call, object>>
        {
            ["Finder/Device"] = FindDevice,
        };

        // The key TitanFiles signs the file names with.
        const string FileVerifyKey = "VERIFY_KEY_PLACEHOLDER";

        // Finder/Device(keyword): devices whose code, name or EAN contains the keyword.
        static object FindDevice(Call c)
        {
            string keyword = c.Text(0);
            return c.Store.Devices.Select(r => r.Device).Where(d => Has(d.code + " " + d.name + " " + d.ean, keyword))
                .Select(d => new Class.Finder { id = d.id, name = d.name, note = d.code }).ToList();
        }

        // GET /download/<auth_id>/<signed name>: the stored file's bytes. The name is TitanFiles.Encode undone (reversed,
        // halves un-interleaved, the first half reversed back) and its 10-character md5 prefix checked; ?resize is not done.
        public static async Task Download(HttpContext context, Store store)
        {
            string[] path = context.Request.Path.Value.Trim('/').Split('/');
            byte[] bytes = null;
            lock (store)
            {
                string name = path.Length == 3 && path[1] == store.Company.Id.ToString() ? FileName(path[2]) : null;
                bytes = name == null ? null : store.Attachments.Find(a => a.filename == name)?.filebytes;
            }
            context.Response.StatusCode = bytes == null ? 404 : 200;
            if (bytes != null)
            {
                context.Response.ContentType = "application/octet-stream";
                await context.Response.Body.WriteAsync(bytes, 0, bytes.Length);
            }
        }

        static string FileName(string signed)
        {
            string ext = System.IO.Path.GetExtension(signed);
            char[] text = signed.Substring(0, signed.Length - ext.Length).Reverse().ToArray();
            string first = new string(text.Where((ch, i) => i % 2 == 0).Reverse().ToArray());
            string plain = first + new string(text.Where((ch, i) => i % 2 == 1).ToArray());
            if (plain.Length < 10) return null;
            string name = plain.Substring(10);
            string md5 = Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(name + FileVerifyKey))).ToLowerInvariant();
            return plain.Substring(0, 10) == md5.Substring(0, 10) ? name + ext : null;
        }
    }
}
