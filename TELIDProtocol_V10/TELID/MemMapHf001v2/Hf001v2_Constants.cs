/*
 * Bit masks for block 5: four LoggingMode bits, two MeasMode bits, four Features bits and three
 * bits of the 16-bit Status word, each read or set through Hf001v2_Block5Status's flag properties.
 */
namespace TELIDProtocol.TELID.MemMapHf001v2
{
    internal class Hf001v2_Constants
    {
        #region Constants

        internal const byte LoggingMode_ContinuousBitMask = 0x01;
        internal const byte LoggingMode_EventBitMask = 0x02;
        internal const byte LoggingMode_CompressedBitMask = 0x04;
        internal const byte LoggingMode_OverLimit = 0x08;
        internal const byte MeasMode_RunSleepBitMask = 0x01;
        internal const byte MeasMode_BitRollOver_StopFullBitMask = 0x02;

        internal const byte Feature_SecondSampleTimeBitMask = 0x01;
        internal const byte Feature_LimitBitMask = 0x02;
        internal const byte Feature_LogCompressedContinuousBitMask = 0x04;
        internal const byte Feature_LogOutOfLimitsBitMask = 0x08;

        /// <summary>
        /// These masks are int because Status combines offsets 125 and 126 into one 16-bit value.
        /// </summary>
        internal const int Status_MemOverrunBitMask = 0x0001;
        internal const int Status_LimitUnderflowBitMask = 0x0002;
        internal const int Status_LimitOverflowBitMask = 0x0004;
        #endregion
    }
}
