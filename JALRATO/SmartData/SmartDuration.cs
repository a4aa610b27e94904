/*
 * Stores a duration as whole minutes and converts it to and from an int and h:mm text.
 */
using System;

namespace JALRATO.SmartData
{
    /// <summary>A length of time. Database form: the int number of minutes; text form h:mm ("1:30").</summary>
    [Serializable]
    public struct SmartDuration
    {
        private readonly int _minutes;

        public SmartDuration(int pMinutes)
        {
            _minutes = pMinutes;
        }

        public SmartDuration(string pText)
        {
            _minutes = 0;
            if (string.IsNullOrWhiteSpace(pText))
                return;
            string[] parts = pText.Trim().Split(':');
            // Two parts are hours and minutes, so "1:30" gives 90. Otherwise the first part counts
            // as minutes, and non-digit text makes int.Parse throw.
            _minutes = parts.Length == 2 ? int.Parse(parts[0]) * 60 + int.Parse(parts[1]) : int.Parse(parts[0]);
        }

        public int DBValue => _minutes;

        public double TotalMinutes => _minutes;

        /// <summary>
        /// Example: 90 gives "1:30" and 5 gives "0:05"; zero reads as empty text.
        /// </summary>
        public string Text => _minutes == 0 ? "" : $"{_minutes / 60}:{_minutes % 60:00}";

        public string SafeTextValue() => Text;

        public override string ToString() => Text;

        public static implicit operator SmartDuration(int pMinutes) => new SmartDuration(pMinutes);
        public static implicit operator SmartDuration(string pText) => new SmartDuration(pText);
        public static explicit operator int(SmartDuration pDuration) => pDuration._minutes;
        public static explicit operator string(SmartDuration pDuration) => pDuration.Text;
    }
}
