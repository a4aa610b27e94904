/*
 * Holds a date without a time as a DateTime, with DateTime.MinValue marking empty. Constructors
 * and conversion operators move it between the database int, yyyy-MM-dd text and DateTime. Text is
 * read by trying fixed formats in order before a general parse.
 */
using System;
using System.Globalization;

namespace JALRATO.SmartData
{
    /// <summary>
    /// A date that may be empty. Its database form is the int yyyyMMdd ("Sun date", 0 = empty),
    /// its text form yyyy-MM-dd ("" = empty). "T" reads as today, "0" (the empty database value) as empty.
    /// </summary>
    [Serializable]
    public class SmartDate
    {
        /// <summary>
        /// yyyyMMdd lets a database value given as text read back as a date, and dd-MM-yyyy reads
        /// the form DateViewFormat writes.
        /// </summary>
        private static readonly string[] _formats = { "yyyy-MM-dd", "yyyyMMdd", "dd-MM-yyyy", "dd/MM/yyyy", "d/M/yyyy", "d-M-yyyy", "yyyy/MM/dd" };

        /// <summary>
        /// Starts empty, and the parameterless constructor leaves it so.
        /// </summary>
        private DateTime _date = DateTime.MinValue;

        public SmartDate() { }

        public SmartDate(string pText)
        {
            _date = Parse(pText);
        }

        public SmartDate(DateTime pDate)
        {
            // The time of day is dropped so that values for the same day compare equal.
            _date = pDate.Date;
        }

        public SmartDate(int pDBValue)
        {
            // Zero or a negative value stays empty. Otherwise the digits are split by division: /
            // 10000 is the year, / 100 % 100 the month and % 100 the day. An impossible month or
            // day throws from the DateTime constructor.
            if (pDBValue > 0)
                _date = new DateTime(pDBValue / 10000, pDBValue / 100 % 100, pDBValue % 100);
        }

        public bool IsEmpty => _date == DateTime.MinValue;

        public DateTime Date => _date;

        /// <summary>The int yyyyMMdd database value, 0 when empty.</summary>
        public int DBValueInt => IsEmpty ? 0 : _date.Year * 10000 + _date.Month * 100 + _date.Day;

        public string Text => IsEmpty ? "" : _date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);

        /// <summary>The date as the user reads it (dd-MM-yyyy).</summary>
        public string DateViewFormat() => IsEmpty ? "" : _date.ToString("dd-MM-yyyy", CultureInfo.InvariantCulture);

        public override string ToString() => Text;

        /// <summary>
        /// Two empty dates are equal, since both hold MinValue.
        /// </summary>
        public override bool Equals(object obj) => obj is SmartDate d && d._date == _date;

        public override int GetHashCode() => _date.GetHashCode();

        private static DateTime Parse(string pText)
        {
            if (string.IsNullOrWhiteSpace(pText))
                return DateTime.MinValue;
            pText = pText.Trim();
            if (pText == "T")
                return DateTime.Today;
            if (pText == "0")
                return DateTime.MinValue;
            if (DateTime.TryParseExact(pText, _formats, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime d))
                return d;
            // As a last resort, any other form DateTime.Parse reads is accepted with its time cut
            // off, and unreadable text throws FormatException.
            return DateTime.Parse(pText, CultureInfo.InvariantCulture).Date;
        }

        public static implicit operator SmartDate(string pText) => new SmartDate(pText);
        public static implicit operator SmartDate(int pDBValue) => new SmartDate(pDBValue);
        public static implicit operator SmartDate(DateTime pDate) => new SmartDate(pDate);
        /// <summary>
        /// A null SmartDate converts to 0 here and to "" on the next line, just like an empty one.
        /// </summary>
        public static explicit operator int(SmartDate pDate) => pDate?.DBValueInt ?? 0;
        public static explicit operator string(SmartDate pDate) => pDate?.Text ?? "";
    }
}
