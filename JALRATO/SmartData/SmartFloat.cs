/*
 * Wraps a decimal that converts implicitly from a decimal or from text, and explicitly back to
 * either.
 */
using System;
using System.Globalization;

namespace JALRATO.SmartData
{
    /// <summary>A decimal number with its text form.</summary>
    [Serializable]
    public struct SmartFloat
    {
        private readonly decimal _value;

        public SmartFloat(decimal pValue)
        {
            _value = pValue;
        }

        public SmartFloat(string pText)
        {
            // Blank text is 0. NumberStyles.Any with the invariant culture accepts a sign and
            // thousands commas, so "1,234.5" is 1234.5; other text throws.
            _value = string.IsNullOrWhiteSpace(pText) ? 0 : decimal.Parse(pText.Trim(), NumberStyles.Any, CultureInfo.InvariantCulture);
        }

        public decimal Float => _value;

        /// <summary>
        /// Unlike SmartInt32, zero shows as "0" rather than as empty text.
        /// </summary>
        public string Text => _value.ToString(CultureInfo.InvariantCulture);

        public override string ToString() => Text;

        public static implicit operator SmartFloat(decimal pValue) => new SmartFloat(pValue);
        public static implicit operator SmartFloat(string pText) => new SmartFloat(pText);
        public static explicit operator decimal(SmartFloat pValue) => pValue._value;
        public static explicit operator string(SmartFloat pValue) => pValue.Text;
    }
}
