/*
 * Single-bit masks for testing and setting flags in the logging mode, feature and status bytes.
 */
namespace TELIDProtocol.TELID.MemMapPRO
{
    internal class Hfpro_Constants
    {
        internal const byte LoggingMode_ContinuousBitMask = 0b_0000_0001;
        internal const byte LoggingMode_EventBitMask = 0b_0000_0010;
        internal const byte LoggingMode_CompressedBitMask = 0b_0000_0100;
        internal const byte LoggingMode_OverLimit = 0b_0000_1000;

        internal const byte Feature_ProSecondSampleTimeBitMask = 0b_00000001;
        /// <summary>
        /// Written with seven digits but still bit 1, value 2, like the other second masks.
        /// </summary>
        internal const byte Feature_ProLogOutOfLimitsBitMask = 0b_0000010;
        internal const byte Feature_ProLogCompressedContinuousBitMask = 0b_00000100;

        internal const byte Status_MemFull = 0b_0000_0001;
        internal const byte Status_LimitUnderflow = 0b_0000_0010;
        internal const byte Status_LimitOverflow = 0b_0000_0100;
    }
}
