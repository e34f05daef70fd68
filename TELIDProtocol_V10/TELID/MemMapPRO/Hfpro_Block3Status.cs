/*
 * Parses one 128-byte status block into a start and a stop time, each held as 7 BCD bytes, and
 * into two 3-byte big-endian counters. NumberOfDataBlocksToRead turns the byte counter into a
 * count of 128-byte blocks.
 */
using System;
using caltatra.DevTools;
using caltatra.DevTools.Converter;

namespace TELIDProtocol.TELID.MemMapPRO
{
    /// <summary>
    /// TELID.pro block 3 (status): start and stop time, the number of datasets and of log bytes,
    /// at the places of the TELID v2 status block (Hf001v2_Block5Status).
    /// </summary>
    public class Hfpro_Block3Status
    {
        public DateTime TimeStart { get; private set; }
        public DateTime TimeStop { get; private set; }
        public uint DataSets_TotalNumber { get; private set; }
        public uint ByteCounter { get; private set; }

        /// <summary>
        /// Adds 2 bytes to the counter and rounds up: a ByteCounter of 254 gives 256 / 128 = 2
        /// blocks, while 255 gives 257 / 128, rounded up to 3.
        /// </summary>
        public uint NumberOfDataBlocksToRead =>
            Convert.ToUInt32(Math.Ceiling((ByteCounter + 2) / 128.0));

        public Hfpro_Block3Status(byte[] _readData)
        {
            if (_readData.Length != 128)
            {
                Tracer.WriteLine($"Not enough bytes: {_readData.Length}");
                throw new Exception("Array length error");
            }

            try
            {
                // Bytes 3 to 9. If the conversion fails, the catch stores the default DateTime
                // instead of aborting the whole parse.
                TimeStart = BCD.ArrayToDateTime(new ArraySegment<byte>(_readData, 3, 7).ToArray(), true);
            }
            catch
            {
                Tracer.WriteLine("TELIDpro Status block. TimeStart Exception");
                TimeStart = new DateTime();
            }
            try
            {
                // Bytes 39 to 45. If the conversion fails, the catch falls back to the fixed
                // far-future value set there.
                TimeStop = BCD.ArrayToDateTime(new ArraySegment<byte>(_readData, 39, 7).ToArray(), true);
            }
            catch
            {
                Tracer.WriteLine("TELIDpro Status block. TimeStop Exception");
                TimeStop = new DateTime(2099, 12, 31);
            }

            // Both counters are three bytes big-endian, so neither can exceed 16777215.
            DataSets_TotalNumber = (uint)(_readData[106] * 0x10000 + _readData[107] * 0x100 + _readData[108]);
            ByteCounter = (uint)(_readData[109] * 0x10000 + _readData[110] * 0x100 + _readData[111]);
        }
    }
}
