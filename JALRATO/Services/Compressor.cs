using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace JALRATO.Services
{
    /// <summary>
    /// Turns text into a short storable, URL-safe string and back: UTF-8, deflate, then base64url without padding.
    /// </summary>
    public static class Compressor
    {
        public static string Compress(string s)
        {
            if (string.IsNullOrEmpty(s))
                return "";
            using var ms = new MemoryStream();
            using (var z = new DeflateStream(ms, CompressionLevel.Optimal))
            {
                byte[] b = Encoding.UTF8.GetBytes(s);
                z.Write(b, 0, b.Length);
            }
            return System.Convert.ToBase64String(ms.ToArray()).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        /// <summary>Inverse of Compress. Text stored uncompressed (XML, starting with '&lt;') is returned as it is.</summary>
        public static string Decompress(string s)
        {
            if (string.IsNullOrEmpty(s) || s.TrimStart().StartsWith("<"))
                return s ?? "";
            string b64 = s.Trim().Replace('-', '+').Replace('_', '/');
            b64 = b64.PadRight(b64.Length + (4 - b64.Length % 4) % 4, '=');
            using var z = new DeflateStream(new MemoryStream(System.Convert.FromBase64String(b64)), CompressionMode.Decompress);
            using var r = new StreamReader(z, Encoding.UTF8);
            return r.ReadToEnd();
        }
    }
}
