/*
 * Wraps an int taken from an int or read from text, whose zero shows as empty text.
 */
using System;
using System.Globalization;

namespace JALRATO.SmartData
{
    /// <summary>An int whose zero reads as empty text.</summary>
    [Serializable]
    public struct SmartInt32
    {
        private readonly int _value;

        public SmartInt32(int pValue)
        {
            _value = pValue;
        }

        public SmartInt32(string pText)
        {
            // Text is read as a decimal and then cast, so fractions are cut toward zero: "2.9"
            // gives 2 and "-2.9" gives -2. A value beyond the int range throws OverflowException.
            _value = string.IsNullOrWhiteSpace(pText) ? 0 : (int)decimal.Parse(pText.Trim(), NumberStyles.Any, CultureInfo.InvariantCulture);
        }

        public int Int => _value;

        public string Text => _value == 0 ? "" : _value.ToString(CultureInfo.InvariantCulture);

        public override string ToString() => Text;

        /// <summary>
        /// Only text converts implicitly; an int needs an explicit cast.
        /// </summary>
        public static explicit operator SmartInt32(int pValue) => new SmartInt32(pValue);
        public static implicit operator SmartInt32(string pText) => new SmartInt32(pText);
        public static explicit operator int(SmartInt32 pValue) => pValue._value;
        public static explicit operator string(SmartInt32 pValue) => pValue.Text;
    }
}
