/*
 * Holds the identification constants that GetTelidEnum compares against. HF products use a byte
 * product code and a byte version code; UHF and NFC products use single characters. For those,
 * ProductGroups_DIN supplies the group character that must match before any product character is
 * examined. Each product class groups its product code with the version codes known for it, and
 * several products share one product code. These values are used as case labels, so they must
 * remain compile-time constants, and no two labels in one switch may share a value.
 */
namespace TELIDProtocol
{
    public partial class SupportedTELID
    {
        #region All Supported Product Group & Codes & Versions
        public static class ProductCodesVersions
        {
            #region T3T
            /// <summary>
            /// Product codes 0x10 and 0x20 have no case in GetTelidEnum(byte, byte), so devices
            /// reporting them resolve to Unknown.
            /// </summary>
            public static class T3T
            {
                public const byte ProductCode = 0x10;
            }
            #endregion

            #region T2T
            public static class T2T
            {
                public const byte ProductCode = 0x20;
            }
            #endregion

            #region T311
            /// <summary>
            /// HighTemp gives T311_ac, HighTempExt gives T311_ace and ExtTmp117 gives T311_ext.
            /// StartType, Seconds, Temp125, Temp135 and any other version leave plain T311.
            /// </summary>
            public static class T311
            {
                public const byte ProductCode = 0x11;

                public static class VersionCodes
                {
                    public const byte StartType = 0x01;
                    public const byte Seconds = 0x02;
                    public const byte Temp125 = 0x10;
                    public const byte Temp135 = 0x20;
                    public const byte HighTemp = 0x30;
                    public const byte HighTempExt = 0x31;
                    public const byte ExtTmp117 = 0x32;
                }
            }
            #endregion

            #region T312
            /// <summary>
            /// StartType and Seconds repeat the T311 values 0x01 and 0x02, and under this product
            /// code they make GetTelidEnum return T311; Version01, Version02 and other versions
            /// give T312.
            /// </summary>
            public static class T312
            {
                public const byte ProductCode = 0x12;

                public static class VersionCodes
                {
                    public const byte StartType = 0x01;
                    public const byte Seconds = 0x02;
                    public const byte Version01 = 0x21;
                    public const byte Version02 = 0x22;
                }
            }
            #endregion

            #region T312nfc
            public static class T312nfc
            {
                public const char ProductCode = 'K';

                /// <summary>
                /// Each NFC product in this file is recognized only with the version character '0'.
                /// </summary>
                public static class VersionCodes
                {
                    public const char Version_Standard = '0';
                }
            }
            #endregion

            #region T312nfc_3T
            public static class T312nfc_3T
            {
                public const char ProductCode = 'L';

                public static class VersionCodes
                {
                    public const char Version_Standard = '0';
                }
            }
            #endregion

            #region T314
            /// <summary>
            /// Codes 0x14, 0x15 and 0x16 all resolve to T311 and have no version codes of their
            /// own.
            /// </summary>
            public static class T314
            {
                public const byte ProductCode = 0x14;
            }
            #endregion

            #region T315_L
            public static class T315_L
            {
                public const byte ProductCode = 0x15;
            }
            #endregion

            #region T315mini_p
            public static class T315mini_p
            {
                public const char ProductCode = 'N';

                public static class VersionCodes
                {
                    public const char Version_Standard = '0';
                }
            }
            #endregion

            #region T316
            public static class T316
            {
                public const byte ProductCode = 0x16;
            }
            #endregion

            #region T322
            /// <summary>
            /// Version_3Dp selects T322p and Version_3DBE selects T322_BE. Version_3D,
            /// Version_3D_01 and Version_3D_02 fall to the T322 default.
            /// </summary>
            public static class T322
            {
                public const byte ProductCode = 0x43;

                public static class VersionCodes
                {
                    public const byte Version_3Dp = 0x01;
                    public const byte Version_3D = 0x11;
                    public const byte Version_3D_01 = 0x21;
                    public const byte Version_3DBE = 0x22;
                    public const byte Version_3D_02 = 0x23;
                }
            }
            #endregion

            #region T332
            /// <summary>
            /// GetTelidEnum maps product code 0x30 to T332 whatever the version code is.
            /// </summary>
            public static class T332
            {
                public const byte ProductCode = 0x30;

                public static class VersionCodes
                {
                    public const byte StartType = 0x11;
                    public const byte Version01 = 0x21;
                    public const byte Version02 = 0x22;
                }
            }
            #endregion

            #region T332nfc
            /// <summary>
            /// NFC product characters are compared only inside the NFC group switch, so 'M' and 'N'
            /// used here and for T315mini_p do not clash with the group characters of the same
            /// letters.
            /// </summary>
            public static class T332nfc
            {
                public const char ProductCode = 'M';

                public static class VersionCodes
                {
                    public const char Version_Standard = '0';
                }
            }
            #endregion

            #region T343_02
            /// <summary>
            /// This product code is separate from T34x, and all three sample-time versions, as well
            /// as any other version, resolve to T343_HTK.
            /// </summary>
            public static class T343_02
            {
                public const byte ProductCode = 0x51;

                public static class VersionCodes
                {
                    public const byte MinSampleTime_1Minute = 0x10;
                    public const byte MinSampleTime_10Sec = 0x20;
                    public const byte MinSampleTime_2Sec = 0x30;
                }
            }
            #endregion

            #region T34x
            /// <summary>
            /// Version values must stay distinct across the nested classes. The T341 and T343
            /// values are case labels in one switch, and the T342 values are recognized only by
            /// matching none of those labels.
            /// </summary>
            public static class T34x
            {
                public const byte ProductCode = 0x50;

                public static class VersionCodes
                {
                    /// <summary>
                    /// Each memory size has a Bar14 and a Bar01 version, and both map to the same
                    /// enum value: 0x01 and 0x02 to T341_256, 0x11 and 0x12 to T341_512, 0x41 and
                    /// 0x42 to T341_1024.
                    /// </summary>
                    public static class T341
                    {
                        public const byte Bar14 = 0x01;
                        public const byte Bar01 = 0x02;
                        public const byte Bar14_512kB = 0x11;
                        public const byte Bar01_512kB = 0x12;
                        public const byte Bar14_1024kB = 0x41;
                        public const byte Bar01_1024kB = 0x42;
                    }
                    public static class T342
                    {
                        public const byte Bar14 = 0x21;
                        public const byte Bar01 = 0x22;
                    }
                    /// <summary>
                    /// Mem256kB and Mem1024kB both give T343, while VersionHTK and VersionFRAM both
                    /// give T343_HTK.
                    /// </summary>
                    public static class T343
                    {
                        public const byte Mem256kB = 0x31;
                        public const byte Mem1024kB = 0x32;
                        public const byte VersionHTK = 0x33;
                        public const byte VersionFRAM = 0x34;
                    }
                }
            }
            #endregion

            #region T352
            public static class T352
            {
                public const byte ProductCode = 0x32;
                public static class VersionCodes
                {
                    public const byte Version5K = 0x00;
                }
            }
            #endregion

            #region T354
            /// <summary>
            /// Only Version_02 resolves to T354; Version_E resolves to Unknown, as unlisted
            /// versions do.
            /// </summary>
            public static class T354
            {
                public const byte ProductCode = 0x34;
                public static class VersionCodes
                {
                    public const byte Version_E = 0x01;
                    public const byte Version_02 = 0x10;
                }
            }
            #endregion

            #region T371
            public static class T371
            {
                public const byte ProductCode = 0x71;
                public static class VersionCodes
                {
                    public const byte VersionFenrovo = 0x01;
                }
            }
            #endregion

            #region T382
            /// <summary>
            /// Version_3Dp resolves to Unknown and Version_3D to T382_3D. Version_i, Version_i_2
            /// and any other version resolve to T382i.
            /// </summary>
            public static class T382
            {
                public const byte ProductCode = 0x42;
                public static class VersionCodes
                {
                    public const byte Version_3Dp = 0x01;
                    public const byte Version_3D = 0x02;
                    public const byte Version_i = 0x10;
                    public const byte Version_i_2 = 0x21;
                }
            }
            #endregion

            #region T391_l_nfc
            public static class T392_l_nfc
            {
                public const char ProductCode = 'S';

                public static class VersionCodes
                {
                    public const char Version_Standard = '0';
                }
            }
            #endregion

            #region T392nfc
            public static class T392nfc
            {
                public const char ProductCode = 'R';

                public static class VersionCodes
                {
                    public const char Version_Standard = '0';
                }
            }
            #endregion

            #region T511
            /// <summary>
            /// Only Version_Standard '1' resolves to T511; Version_Galmezo '0' ends as Unknown.
            /// </summary>
            public static class T511
            {
                public const char ProductCode = 'T';

                public static class VersionCodes
                {
                    public const char Version_Galmezo = '0';
                    public const char Version_Standard = '1';
                }
            }
            #endregion

            #region T521
            /// <summary>
            /// Version_BAST '1' resolves to T_BAST and Version_Standard '2' to T521, while
            /// Version_Counter '0' ends as Unknown.
            /// </summary>
            public static class T521
            {
                public const char ProductCode = 'U';

                public static class VersionCodes
                {
                    public const char Version_Counter = '0';
                    public const char Version_BAST = '1';
                    public const char Version_Standard = '2';
                }
            }
            #endregion

            #region Tempin
            /// <summary>
            /// Matched on product code 0x13 alone; the version codes are not read by the lookup.
            /// </summary>
            public static class Tempin
            {
                public const byte ProductCode = 0x13;
                public static class VersionCodes
                {
                    public const byte Standard = 0x02;
                    public const byte Temp125 = 0x10;
                }
            }
            #endregion
        }

        /// <summary>
        /// The first character GetTelidEnum(char, char, char) checks: 'M' leads to the UHF products
        /// and 'N' to the NFC products. Any other group resolves to Unknown.
        /// </summary>
        public static class ProductGroups_DIN
        {
            public const char ProductGroup_TelidUhf = 'M';
            public const char ProductGroup_TelidNfc = 'N';
        }
        #endregion
    }
}
