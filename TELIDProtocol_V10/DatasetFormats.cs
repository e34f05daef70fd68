/*
 * Byte codes that identify dataset formats, kept as named constants so a format byte read
 * elsewhere can be compared against them. The class holds no state, and its public constructor
 * builds an empty object.
 */
namespace TELIDProtocol
{
    public class DatasetFormats
    {
        public const byte Format_382_2G = 0x00;
        public const byte Format_382_4G = 0x01;
        public const byte Format_382_8G = 0x02;
        public const byte Format_322 = 0x03;
        public const byte Format_332_T = 0x05;
        public const byte Format_332_RH = 0x06;
        public const byte Format_332_RHT = 0x07;
        public const byte Format_312 = 0x08;
        public const byte Format_342 = 0x09;
        public const byte Format_352_5K = 0x0B; // 11
        public const byte Format_343 = 0x0C; // 12
        public const byte Format_521_2G_T = 0x0D; // 13
        public const byte Format_521_4G_T = 0x0E; // 14
        public const byte Format_521_8G_T = 0x0F; // 15
        public const byte Format_371use = 0x10; // 16
        public const byte Format_354_VWC = 0x11; // 17
        public const byte Format_354_T = 0x12; // 18
        public const byte Format_354_VWC_T = 0x13; // 19
        /// <summary>
        /// The compressed variants use codes 0xA6–0xB0, apart from the plain codes 0x00–0x13, so
        /// one byte value is enough to tell the two families apart.
        /// </summary>
        public const byte Format_332RH_Compressed = 0xA6;   //dec 166
        public const byte Format_332RHT_Compressed = 0xA7;  //dec 167
        public const byte Format_312_Compressed = 0xA8;     //dec 168
        public const byte Format_343_Compressed = 0xAC;     //dec 172
        public const byte Format_354VWC_Compressed = 0xAE;  //dec 174
        public const byte Format_354T_Compressed = 0xAF;    //dec 175
        public const byte Format_354VWCT_Compressed = 0xB0; //dec 176
        /// <summary>
        /// The top four byte values, 0xFC through 0xFF, are given to the special formats named here
        /// rather than to sensor layouts.
        /// </summary>
        public const byte Format_Conti = 0xFC;
        public const byte Format_Conti_T = 0xFD;
        public const byte Format_Secure = 0xFE;
        public const byte Format_LowBat = 0xFF;

        #region NFC
        /// <summary>
        /// The NFC codes reuse small values that are already taken above: 0x0 equals Format_382_2G
        /// and 0x3 equals Format_322. A raw code can only be matched against the set that fits
        /// where it came from.
        /// </summary>
        public const byte Format_nfc_312 = 0x0;
        public const byte Format_nfc_332 = 0x2;
        public const byte Format_nfc_312_3tmp = 0x3;
        public const byte Format_nfc_392 = 0x4;
        public const byte Format_nfc_391_l = 0x5;
        #endregion

        /// <summary>
        /// This value lies outside both the plain range and the 0xA6–0xB0 range of the per-format
        /// compressed codes.
        /// </summary>
        public const byte Format_Compressed = 0x50;     //dec 80

        public DatasetFormats() {}
    }
}
