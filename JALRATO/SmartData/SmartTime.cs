/*
 * Stores a time of day as the int hours * 100 + minutes. It is read from H:mm-like text, a bare
 * number, "N" for now, or any time DateTime.Parse reads.
 */
using System;
using System.Globalization;

namespace JALRATO.SmartData
{
    /// <summary>A time of day. Database form: the int HHmm (0 = empty); text form H:mm ("" = empty); "N" reads as now.</summary>
    [Serializable]
    public struct SmartTime
    {
        private readonly int _value;

        public SmartTime(string pText)
        {
            _value = Parse(pText);
        }

        public SmartTime(int pDBValue)
        {
            _value = pDBValue;
        }

        public int DBValue => _value;

        /// <summary>The time on today's date.</summary>
        public DateTime Date => DateTime.Today.AddHours(_value / 100).AddMinutes(_value % 100);

        /// <summary>
        /// Example: 930 shows as "9:30". Midnight is stored as 0, so it reads as empty.
        /// </summary>
        public string Text => _value == 0 ? "" : $"{_value / 100}:{_value % 100:00}";

        public override string ToString() => Text;

        private static int Parse(string pText)
        {
            if (string.IsNullOrWhiteSpace(pText))
                return 0;
            pText = pText.Trim();
            if (pText == "N")
                return DateTime.Now.Hour * 100 + DateTime.Now.Minute;
            // ':', '.' and 'h' all separate hours from minutes, so "9:30", "9.30" and "9h30" each
            // give 930.
            string[] parts = pText.Split(':', '.', 'h');
            if (parts.Length == 2 && int.TryParse(parts[0], out int h) && int.TryParse(parts[1], out int m))
                return h * 100 + m;
            if (int.TryParse(pText, out int n))
                return n < 100 && pText.Length <= 2 ? n * 100 : n;
            // Other text such as "9:30 PM" ends here and gives 2130, and text DateTime.Parse
            // cannot read throws FormatException.
            DateTime d = DateTime.Parse(pText, CultureInfo.InvariantCulture);
            return d.Hour * 100 + d.Minute;
        }

        public static implicit operator SmartTime(string pText) => new SmartTime(pText);
        public static implicit operator SmartTime(int pDBValue) => new SmartTime(pDBValue);
        public static explicit operator int(SmartTime pTime) => pTime._value;
        public static explicit operator string(SmartTime pTime) => pTime.Text;
    }
}
