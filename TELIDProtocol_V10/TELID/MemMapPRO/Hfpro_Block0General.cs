/*
 * Parses one 128-byte memory block into the reader ID, three memory sizes, a feature byte and a
 * total size, each multi-byte field read big-endian from a fixed offset. The three Feature_
 * properties test single bits of that stored feature byte against masks from Hfpro_Constants.
 */
using System;
using caltatra.DevTools;

namespace TELIDProtocol.TELID.MemMapPRO
{
    /// <summary>
    /// TELID.pro block 0 (general): reader ID, memory sizes and the features of the firmware,
    /// at the places of the TELID v2 blocks (Hf001v2_Block0General, Hf001v2_Block5Status).
    /// </summary>
    public class Hfpro_Block0General
    {
        public int ReaderID { get; private set; }
        public int Memory_UserSize { get; private set; }
        /// <summary>
        /// Log memory in blocks of 128 bytes.
        /// </summary>
        public int Memory_LogSize { get; private set; }
        public int Memory_HistSize { get; private set; }
        public byte Features { get; private set; }
        public int Memory_TotalSize { get; private set; }

        public bool Feature_IsSecondsSampleTimeSupported
        {
            get { return (Features & Hfpro_Constants.Feature_ProSecondSampleTimeBitMask) != 0; }
        }

        public bool Feature_IsLogOutOfLimitsSupported
        {
            get { return (Features & Hfpro_Constants.Feature_ProLogOutOfLimitsBitMask) != 0; }
        }

        public bool Feature_IsLogCompressedSupported
        {
            get { return (Features & Hfpro_Constants.Feature_ProLogCompressedContinuousBitMask) != 0; }
        }

        public Hfpro_Block0General(byte[] _readData)
        {
            // Any length other than exactly 128 is rejected, longer arrays included, so callers
            // must pass exactly one whole block.
            if (_readData.Length != 128)
            {
                Tracer.WriteLine($"Not enough bytes: {_readData.Length}");
                throw new Exception("Array length error");
            }

            // A three-byte big-endian value: bytes 0x01, 0x02, 0x03 give 65536 + 512 + 3 = 66051.
            ReaderID = _readData[64] * 65536 + _readData[65] * 256 + _readData[66];

            // Each size is two bytes big-endian, so it ranges from 0 to 65535.
            Memory_UserSize = _readData[80] * 256 + _readData[81];
            Memory_LogSize = _readData[82] * 256 + _readData[83];
            Memory_HistSize = _readData[84] * 256 + _readData[85];

            Features = _readData[103];
            Memory_TotalSize = _readData[104] * 256 + _readData[105];

            Tracer.WriteLine("TELIDpro General Parameters initialized");
        }
    }
}
