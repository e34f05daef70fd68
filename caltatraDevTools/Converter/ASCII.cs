using System.Collections.Generic;
using System.Text;

namespace caltatra.DevTools.Converter
{
    /// <summary>
    /// Conversion between bytes and ASCII text.
    /// </summary>
    public static class ASCII
    {
        public static string FromByteArray(byte[] _data)
        {
            // Null gives an empty string instead of an exception.
            if (_data == null) { return ""; }
            // Bytes above 0x7F decode as '?'.
            return Encoding.ASCII.GetString(_data);
        }

        public static string FromByteArray(List<byte> _data)
        {
            if (_data == null) { return ""; }
            return FromByteArray(_data.ToArray());
        }

        public static byte[] ToByteArray(string _text)
        {
            if (_text == null) { return new byte[0]; }
            // Characters outside ASCII encode as '?' (0x3F).
            return Encoding.ASCII.GetBytes(_text);
        }
    }

    /// <summary>
    /// Bytes to the ASCII codes of their hexadecimal text: { 0x01, 0xA2 } gives "01A2" as { 0x30, 0x31, 0x41, 0x32 }.
    /// </summary>
    public static class ASCII_Bytes
    {
        public static byte[] FromByteArray(byte[] _data)
        {
            return ASCII.ToByteArray(HEXString.FromByteArray(_data));
        }
    }

    /// <summary>
    /// ISO/IEC 15459 6-bit code (as ISO 17367 / ISO 18000-63 UII): each 6-bit value v is '@'+v below 0x20, else v itself.
    /// </summary>
    public static class ASCII_6bit
    {
        /// <summary>
        /// Decodes the 6-bit characters of <paramref name="_data"/> from byte <paramref name="_startIndex"/> on,
        /// up to the first 0x20 filler that ends the data, or the end of the bytes.
        /// </summary>
        public static string ToASCIIString(byte[] _data, int _startIndex)
        {
            StringBuilder sb = new StringBuilder();
            if (_data == null) { return ""; }

            // 3 bytes give 24 bits, which is 4 characters. 4 bytes give 32 bits, which is 5
            // characters with 2 bits dropped. A start past the end gives no characters.
            int bitCount = (_data.Length - _startIndex) * 8;
            for (int bit = 0; bit + 6 <= bitCount; bit += 6)
            {
                int value = 0;
                for (int i = 0; i < 6; i++)
                {
                    int pos = bit + i;
                    int b = _data[_startIndex + pos / 8];
                    // Most significant bit first, across byte boundaries.
                    value = (value << 1) | ((b >> (7 - (pos % 8))) & 0x01);
                }
                if (value == 0x20) { break; }       // <SP> filler: end of the string
                // 0x01 gives 'A', and 0x30 gives '0'.
                sb.Append(value < 0x20 ? (char)(value + 0x40) : (char)value);
            }
            return sb.ToString();
        }
    }
}
