namespace caltatra.DevTools
{
    /// <summary>
    /// Checksums of the iID reader frames and of the TELID memory blocks.
    /// </summary>
    public static class Checksum
    {
        /// <summary>
        /// CRC-16/CCITT (polynomial 0x1021, start 0xFFFF, no final XOR), MSB first.
        /// The CRC over data followed by its CRC is { 0, 0 }.
        /// </summary>
        public static byte[] GetCRC16(byte[] _data)
        {
            // Null or empty data give { 0xFF, 0xFF }.
            ushort crc = 0xFFFF;
            if (_data != null)
            {
                foreach (byte b in _data)
                {
                    // Each byte enters the high bits, and its 8 bits are shifted out one by one.
                    crc ^= (ushort)(b << 8);
                    for (int i = 0; i < 8; i++)
                    {
                        crc = (crc & 0x8000) != 0 ? (ushort)((crc << 1) ^ 0x1021) : (ushort)(crc << 1);
                    }
                }
            }
            // High byte first.
            return new byte[] { (byte)(crc >> 8), (byte)crc };
        }

        /// <summary>
        /// Sum of all bytes modulo 256 (iID2000 frames).
        /// </summary>
        public static byte[] GetMOD256(byte[] _data)
        {
            int sum = 0;
            if (_data != null)
            {
                foreach (byte b in _data) { sum += b; }
            }
            // { 0xFF, 0x02 } sums to 0x101 and gives { 0x01 }. Null gives { 0 }.
            return new byte[] { (byte)(sum & 0xFF) };
        }
    }
}
