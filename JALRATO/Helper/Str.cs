using System;

namespace JALRATO.Helper
{
    public static class Str
    {
        /// <summary>The value as text, or the default when it is null, DBNull or empty.</summary>
        public static string DNz(this object pValue, string pDefault)
        {
            string s = pValue == null || pValue is DBNull ? null : pValue.ToString();
            return string.IsNullOrEmpty(s) ? pDefault : s;
        }
    }
}
