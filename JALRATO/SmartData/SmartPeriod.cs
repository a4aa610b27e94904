/*
 * Stores an accounting month as year * 1000 + month. It is read from a plain number, a two-part
 * text or any date text DateTime.Parse accepts.
 */
using System;
using System.Globalization;

namespace JALRATO.SmartData
{
    /// <summary>An accounting period (a month). Database form: the int yyyy * 1000 + month (0 = empty); text form MM/yyyy.</summary>
    [Serializable]
    public struct SmartPeriod
    {
        private readonly int _value;

        public SmartPeriod(int pDBValue)
        {
            _value = pDBValue;
        }

        public SmartPeriod(string pText)
        {
            _value = Parse(pText);
        }

        /// <summary>
        /// The month is the last three digits, padded to two, and the year is what remains, so 2007
        /// shows as "07/2".
        /// </summary>
        public string Text => _value == 0 ? "" : $"{_value % 1000:00}/{_value / 1000}";

        public string PeriodViewFormat() => Text;

        public override string ToString() => Text;

        private static int Parse(string pText)
        {
            if (string.IsNullOrWhiteSpace(pText))
                return 0;
            pText = pText.Trim();
            // A plain number is taken as the database value itself, without any check.
            if (int.TryParse(pText, out int n))
                return n;
            string[] parts = pText.Split('/', '-', '.');
            if (parts.Length == 2)
            {
                int a = int.Parse(parts[0]), b = int.Parse(parts[1]);
                // A four-digit first part is the year (year/month); otherwise the order is
                // month/year. Both parts go through int.Parse, which throws on non-digits.
                return parts[0].Length == 4 ? a * 1000 + b : b * 1000 + a;
            }
            // Any other text must be a date DateTime.Parse can read, and its day is dropped.
            DateTime d = DateTime.Parse(pText, CultureInfo.InvariantCulture);
            return d.Year * 1000 + d.Month;
        }

        public static implicit operator SmartPeriod(int pDBValue) => new SmartPeriod(pDBValue);
        public static implicit operator SmartPeriod(string pText) => new SmartPeriod(pText);
        public static explicit operator int(SmartPeriod pPeriod) => pPeriod._value;
        public static explicit operator string(SmartPeriod pPeriod) => pPeriod.Text;
    }
}
