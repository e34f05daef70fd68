using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace caltatra.DevTools.Converter
{
    /// <summary>
    /// Conversion between bytes and their hexadecimal text ("01A2FF" or "01 A2 FF"), upper case.
    /// </summary>
    public static class HEXString
    {
        #region Methods
        /// <summary>
        /// Bytes as hexadecimal text without separator, e.g. "011B88".
        /// </summary>
        public static string FromByteArray(byte[] _data)
        {
            return FromByteArray(_data, "");
        }

        /// <summary>
        /// Bytes as hexadecimal text, the bytes separated by <paramref name="_separator"/>, e.g. "01 1B 88".
        /// </summary>
        public static string FromByteArray(byte[] _data, string _separator)
        {
            if (_data == null) { return ""; }

            // Two digits per byte plus one separator per byte, which is one separator more than
            // needed. A null separator counts as empty. Example: 3 bytes with " " reserve 9 chars
            // for "01 1B 88" (8 chars).
            StringBuilder sb = new StringBuilder(_data.Length * (2 + (_separator ?? "").Length));
            for (int i = 0; i < _data.Length; i++)
            {
                // The separator goes only between bytes, never first or last. A null separator
                // appends nothing.
                if (i > 0) { sb.Append(_separator); }
                sb.Append(_data[i].ToString("X2"));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Hexadecimal text to bytes; every character that is not a hex digit (blanks, '-', ':', ';') separates.
        /// </summary>
        public static byte[] ToByteArray(string _hex)
        {
            List<byte> result = new List<byte>();
            // Null or empty text gives an empty array, not null.
            if (string.IsNullOrEmpty(_hex)) { return result.ToArray(); }

            string digits = "";
            foreach (char c in _hex)
            {
                // Lower-case digits are accepted too, so "0a" and "0A" both give 0x0A.
                if (Uri.IsHexDigit(c))
                {
                    digits += c;
                    // Digits pair up in order, so a run of three splits as "ABC" -> 0xAB, 0x0C.
                    if (digits.Length == 2)
                    {
                        result.Add(byte.Parse(digits, NumberStyles.HexNumber));
                        digits = "";
                    }
                }
                else if (digits.Length > 0)
                {
                    // a single digit before a separator: "A" is 0x0A
                    result.Add(byte.Parse(digits, NumberStyles.HexNumber));
                    digits = "";
                }
            }
            // A lone trailing digit is its own byte: "01 2" -> 0x01, 0x02.
            if (digits.Length > 0) { result.Add(byte.Parse(digits, NumberStyles.HexNumber)); }
            return result.ToArray();
        }

        /// <summary>
        /// One or two hex digits to a byte.
        /// </summary>
        public static byte ToByte(string _hex)
        {
            // Null throws. More than two significant digits overflow a byte, so "1FF" throws.
            return byte.Parse(_hex.Trim(), NumberStyles.HexNumber);
        }
        #endregion
    }
}
