using System;
using System.Text;

namespace JALRATO.Helper.Extension
{
    public static class SerializationExtension
    {
        /// <summary>
        /// Text from its base64 form (standard or URL-safe, with or without padding, possibly still %-escaped from a URL).
        /// </summary>
        public static string Base64DeserializeString(string pBase64)
        {
            string s = Uri.UnescapeDataString(pBase64 ?? "").Trim().Replace('-', '+').Replace('_', '/');
            s = s.PadRight(s.Length + (4 - s.Length % 4) % 4, '=');
            return Encoding.UTF8.GetString(System.Convert.FromBase64String(s));
        }
    }
}
