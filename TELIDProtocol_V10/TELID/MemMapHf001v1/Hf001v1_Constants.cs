/*
 * Eight bit masks, one per bit of a single mode byte, for testing and setting the run/sleep,
 * rollover, limit-watch, histogram, out-of-limits, GO, delay and memory-full flags.
 */
namespace TELIDProtocol.TELID.MemMapHf001v1
{
    internal class Hf001v1_Constants
    {
        #region Constants
        internal const byte Mode_RunSleepBitMask = 0x01;
        internal const byte Mode_RollOver_StopFullBitMask = 0x02;
        internal const byte Mode_LimitWatchEnableBitMask = 0x04;
        internal const byte Mode_HistogramEnableBitMask = 0x08;
        internal const byte Mode_OutOfLimitsEnableBitMask = 0x10;
        internal const byte Mode_GOBitMask = 0x20;
        internal const byte Mode_DelayBitMask = 0x40;
        internal const byte Mode_MemFullBitMask = 0x80;
        #endregion
    }
}
