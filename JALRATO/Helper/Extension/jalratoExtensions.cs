using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml.Linq;
using JALRATO.Helper;
using JALRATO.Services;

namespace JALRATO.Helper.Extension
{
    /// <summary>
    /// The framework's extension methods. The database ones (commands, parameters, pbs_RFMSC) are in jalratoExtensions.Database.cs.
    /// </summary>
    public static partial class jalratoExtensions
    {
        #region Text

        /// <summary>The default when the text is null or empty.</summary>
        public static string Nz(this string s, string pDefault) => string.IsNullOrEmpty(s) ? pDefault : s;

        /// <summary>Any value as an int (text, number), 0 when empty or not a number.</summary>
        public static int ToInteger(this object o)
        {
            if (o == null || o is DBNull)
                return 0;
            if (o is string s)
                return CoreExtensions.ToInteger(s);
            return System.Convert.ToInt32(o, CultureInfo.InvariantCulture);
        }

        /// <summary>"Y", "YES", "T", "TRUE", "1", "ON" (any case) are true; anything else false.</summary>
        public static bool ToBoolean(this string s)
        {
            switch ((s ?? "").Trim().ToUpperInvariant())
            {
                case "Y": case "YES": case "T": case "TRUE": case "1": case "ON":
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>The database/XML field name of a property name: EstDuration -> EST_DURATION, LocationId -> LOCATION_ID.</summary>
        public static string GuessFieldName(this string s)
        {
            if (string.IsNullOrEmpty(s))
                return s;
            var sb = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                if (i > 0 && char.IsUpper(c) && s[i - 1] != '_'
                    && (char.IsLower(s[i - 1]) || char.IsDigit(s[i - 1]) || (i + 1 < s.Length && char.IsLower(s[i + 1]))))
                    sb.Append('_');
                sb.Append(char.ToUpperInvariant(c));
            }
            return sb.ToString();
        }

        /// <summary>
        /// True when the text falls in the range: a list of items separated by ',' or ';', each a value,
        /// a pattern with * and ?, or a range "From..To" (bounds included).
        /// </summary>
        public static bool FallsIn(this string s, string pRange)
        {
            s = s ?? "";
            foreach (string item in (pRange ?? "").Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries).Select(x => x.Trim()))
            {
                int dots = item.IndexOf("..", StringComparison.Ordinal);
                if (dots >= 0)
                {
                    string from = item.Substring(0, dots).Trim(), to = item.Substring(dots + 2).Trim();
                    if ((from == "" || string.Compare(s, from, StringComparison.OrdinalIgnoreCase) >= 0)
                        && (to == "" || string.Compare(s, to, StringComparison.OrdinalIgnoreCase) <= 0))
                        return true;
                }
                else if (Regex.IsMatch(s, "^" + Regex.Escape(item).Replace("\\*", ".*").Replace("\\?", ".") + "$", RegexOptions.IgnoreCase))
                    return true;
            }
            return false;
        }

        public static bool MatchesRegExp(this string s, string pPattern) => Regex.IsMatch(s ?? "", pPattern);

        /// <summary>The first match of the pattern in the text, "" when none.</summary>
        public static string GetTextByRegExp(this string s, string pPattern, bool pIgnoreCase)
        {
            Match m = Regex.Match(s ?? "", pPattern, pIgnoreCase ? RegexOptions.IgnoreCase : RegexOptions.None);
            return m.Success ? m.Value : "";
        }

        /// <summary>Replaces the {key} and [key] placeholders of a template with the values of the dictionary.</summary>
        public static string DecorateWithDictionary(this string s, Dictionary<string, string> pDic)
        {
            if (string.IsNullOrEmpty(s) || pDic == null)
                return s;
            foreach (var kv in pDic)
                s = s.Replace("{" + kv.Key + "}", kv.Value, StringComparison.OrdinalIgnoreCase)
                     .Replace("[" + kv.Key + "]", kv.Value, StringComparison.OrdinalIgnoreCase);
            return s;
        }

        /// <summary>The text made safe to put between quotes in SQL.</summary>
        public static string PreventSQLInjection(this string s) => s?.Replace("'", "''");

        public static string Translate(this string s) => Voca.Translate(s);

        public static string ToBusinessAmountStr(this decimal d) => d.ToString("#,##0.00", CultureInfo.InvariantCulture);

        #endregion

        #region Dates

        /// <summary>The date as the int yyyyMMdd ("Sun date").</summary>
        public static int ToSunDate(this DateTime d) => d.Year * 10000 + d.Month * 100 + d.Day;

        /// <summary>The period (month) of the date as the int yyyy * 1000 + month ("Sun period").</summary>
        public static int ToSunPeriod(this DateTime d) => d.Year * 1000 + d.Month;

        #endregion

        #region Dictionaries

        public static string GetValueByKey(this Dictionary<string, string> d, string pKey, string pDefault)
            => d != null && d.TryGetValue(pKey, out string v) ? v : pDefault;

        /// <summary>A system key of a filter dictionary (such as "$Entity"), the default when absent.</summary>
        public static string GetSystemKey(this Dictionary<string, string> d, string pKey, string pDefault)
            => GetValueByKey(d, pKey, pDefault);

        /// <summary>Adds the key, or sets it when it exists and pOverwrite is true.</summary>
        public static void Merge(this Dictionary<string, string> d, string pKey, string pValue, bool pOverwrite)
        {
            if (!d.ContainsKey(pKey) || pOverwrite)
                d[pKey] = pValue;
        }

        /// <summary>The dictionary as a URL query: "?LineNo=5&amp;Code=A" (without "?" when appendPreUrl is false).</summary>
        public static string ToParametersString(this Dictionary<string, string> d, bool appendPreUrl = true)
        {
            string query = string.Join("&", (d ?? new Dictionary<string, string>()).Select(kv => Uri.EscapeDataString(kv.Key) + "=" + Uri.EscapeDataString(kv.Value ?? "")));
            return appendPreUrl ? "?" + query : query;
        }

        #endregion

        #region Lists

        public static int Count(this IEnumerable e)
        {
            int n = 0;
            foreach (object o in e)
                n++;
            return n;
        }

        /// <summary>True when an item of the (child) list is dirty.</summary>
        public static bool IsDirty(this IEnumerable pList) => pList.OfType<Csla.Core.BusinessBase>().Any(x => x.IsDirty);

        /// <summary>True when every item of the (child) list is valid.</summary>
        public static bool IsValid(this IEnumerable pList) => pList.OfType<Csla.Core.BusinessBase>().All(x => x.IsValid);

        #endregion

        #region XML

        public static void AddAttribute(this XElement x, string pName, object pValue) => x.SetAttributeValue(pName, pValue ?? "");

        /// <summary>Adds the child element &lt;pName&gt;pValue&lt;/pName&gt;.</summary>
        public static void AddWithValue(this XElement x, string pName, object pValue) => x.Add(new XElement(pName, pValue ?? ""));

        /// <summary>The value of the child element (or else the attribute) of that name, "" when missing.</summary>
        public static string GetString(this XElement x, string pName) => x.Element(pName)?.Value ?? x.Attribute(pName)?.Value ?? "";

        public static string GetStringAttribute(this XElement x, string pName) => x.Attribute(pName)?.Value ?? "";

        /// <summary>
        /// Sets the properties of the object from the attributes and child elements of a preset element,
        /// named as the property or as its field name (GuessFieldName). pNonPublic: also through non-public setters.
        /// </summary>
        public static void ApplyPresetFormXml(this object pBO, XElement pXml, bool pNonPublic)
        {
            var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (XAttribute a in pXml.Attributes())
                values[a.Name.LocalName] = a.Value;
            foreach (XElement e in pXml.Elements())
                values[e.Name.LocalName] = e.Value;
            foreach (PropertyInfo p in pBO.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                MethodInfo setter = p.GetSetMethod(pNonPublic);
                if (setter == null || p.PropertyType != typeof(string) || p.GetIndexParameters().Length > 0)
                    continue;
                if (values.TryGetValue(p.Name, out string v) || values.TryGetValue(p.Name.GuessFieldName(), out v))
                    setter.Invoke(pBO, new object[] { v });
            }
        }

        #endregion

        #region Tasks

        /// <summary>Runs the task without waiting for it; a failure is written to the log.</summary>
        public static void TaskFireAndForget(this Task t)
        {
            t.ContinueWith(x => TextLogger.Log(x.Exception), TaskContinuationOptions.OnlyOnFaulted);
        }

        #endregion
    }
}
