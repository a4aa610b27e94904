using System;
using System.Globalization;

namespace JALRATO
{
    public static class CoreExtensions
    {
        /// <summary>The last dot-separated part: "JALRATO.BO.CRM.LOG" -> "LOG".</summary>
        public static string Leaf(this string s)
        {
            if (string.IsNullOrEmpty(s))
                return s;
            return s.Substring(s.LastIndexOf('.') + 1);
        }

        /// <summary>Full name of the editable class of a business-object type (XInfoList, XInfo -> X).</summary>
        public static string ToEditableClassName(this Type t)
        {
            string name = t.FullName;
            foreach (string suffix in new[] { "InfoList", "Info" })
                if (name.EndsWith(suffix, StringComparison.Ordinal) && name.Length > suffix.Length)
                    return name.Substring(0, name.Length - suffix.Length);
            return name;
        }

        /// <summary>The text as an int, 0 when it is empty or not a number ("12.0" -> 12).</summary>
        public static int ToInteger(this string s)
        {
            if (string.IsNullOrWhiteSpace(s))
                return 0;
            if (int.TryParse(s.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int i))
                return i;
            return decimal.TryParse(s.Trim(), NumberStyles.Number, CultureInfo.InvariantCulture, out decimal d) ? (int)d : 0;
        }
    }
}
