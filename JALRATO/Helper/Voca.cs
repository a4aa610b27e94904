/*
 * Looks up the display text of a resource key in a small case-insensitive table. A key the table
 * does not hold falls back to the given default, or to the key itself.
 */
using System;
using System.Collections.Generic;

namespace JALRATO.Helper
{
    /// <summary>Vocabulary: the text of a resource key in the user's language (English here).</summary>
    public static class Voca
    {
        private static readonly Dictionary<string, string> _texts = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "CreateAlreadyExists", "{0} already exists." }
        };

        /// <summary>
        /// The key is its own default, so an unknown key comes back unchanged.
        /// </summary>
        public static string Translate(string pText) => Translate(pText, pText);

        public static string Translate(string pText, string pDefault)
        {
            if (pText != null && _texts.TryGetValue(pText, out string text))
                return text;
            // An empty or null default also gives back the key: Translate("Save", "") returns
            // "Save".
            return string.IsNullOrEmpty(pDefault) ? pText : pDefault;
        }
    }
}
