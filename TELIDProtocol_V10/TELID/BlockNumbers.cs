namespace TELIDProtocol.TELID
{
    /// <summary>
    /// Block numbers of the TELIDs with 128-byte blocks (v2, UHF, pro), as the programs read them.
    /// </summary>
    public static class TELID128_Blocks
    {
        /// <summary>
        /// Both v2 and pro read their general data from block 0.
        /// </summary>
        public const int Hfv2_Block0General = 0;
        public const int Hfv2_Block5Status = 5;
        public const int Hfv2_Block6Sensor = 6;
        public const int Hfpro_Block0General = 0;
    }

    /// <summary>
    /// TELID001 v1 (64-byte blocks).
    /// </summary>
    public static class Const001
    {
        /// <summary>
        /// The v1 status lives in block 0xFE (254) of the 64-byte block map. It is not in the low
        /// block range that the v2 constants use.
        /// </summary>
        public const int STATUS_BLOCK_NUMBER = 0xFE;
    }

    /// <summary>
    /// TELID001 v2 (128-byte blocks).
    /// </summary>
    public static class Const001v2
    {
        /// <summary>
        /// Taken from TELID128_Blocks, so a change there moves the v2 status and sensor blocks with
        /// it.
        /// </summary>
        public const int STATUS_BLOCK_NUMBER = TELID128_Blocks.Hfv2_Block5Status;
        public const int SENSOR_BLOCK_NUMBER = TELID128_Blocks.Hfv2_Block6Sensor;
    }
}

namespace TELIDProtocol
{
    /// <summary>
    /// Largest log memory per TELID type, in the blocks of its memory map
    /// (v1 TELIDs: 64-byte blocks, the size in their name; v2 TELIDs: 126-byte data blocks of the 128 KB memory).
    /// </summary>
    public enum Log_Sizes
    {
        /// <summary>
        /// Follows TELID.MaxMemSizes.T311_Standard, so this member changes whenever that constant
        /// does.
        /// </summary>
        T311 = TELID.MaxMemSizes.T311_Standard,
        T341_256 = 256,
        T341_512 = 512,
        T341_1024 = 1024,
        /// <summary>
        /// Members with equal values are aliases (T343 = T341_256 = 256, most others 1023).
        /// Enum.ToString on such a value may give any of their names, so compare by value, not by
        /// name.
        /// </summary>
        T343 = 256,
        T343_1024 = 1024,
        T312 = 1023,
        T322 = 1023,
        T332 = 1023,
        T342 = 1023,
        T343_02 = 1023,
        T352 = 1023,
        T354 = 1023,
        T371 = 1023,
        T382 = 1023,
        T382i = 1023,
        T511 = 1023,
        T521 = 1023,
        TBast = 1023
    }
}
