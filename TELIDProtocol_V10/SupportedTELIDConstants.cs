/*
 * Lookup tables for the supported tag types: an enum of tag models, a switch that turns an enum
 * value into a display name, and nested static classes holding product and version codes. Codes
 * are given either as a byte with a two-digit hex string or as a char with a one-letter string, so
 * a caller can compare whichever form matches the data it has. Nothing here holds state; apart
 * from GetProductName and an empty constructor, every member is a constant.
 */
using System;

using caltatra.DevTools;

namespace TELIDProtocol {
    public class SupportedTELIDConstants {

        /// <summary>
        /// Empty instance constructor; every member here is static or constant, so an instance
        /// carries no data.
        /// </summary>
        public SupportedTELIDConstants() {
        }

        /// <summary>
        /// Values are explicit and run from 0 to 41 without gaps, so a stored int maps back to the
        /// same member; Unknown is 0, which is also what default(SupportedTELID_Enum) yields.
        /// </summary>
        public enum SupportedTELID_Enum {
            Unknown = 0,
            T311 = 1,
            T311_ac = 2, //Startindex_PC_Hex: 23 -> 0x17
            T311_ac2 = 3,//Startindex_PC_Hex: 23 -> 0x17
            T311_ace = 4,//Startindex Temp = 0, Startindex_PC_Hex: 378
            T311_ext = 5,
            T314_ac = 6,
            T314_ac2 = 7,
            T312 = 8,
            Tempin = 9,
            T322_BE = 10,
            T332 = 11,
            T341_256 = 12,
            T341_512 = 13,
            T341_1024 = 14,
            T342 = 15,
            T343 = 16,
            T343_1024 = 17,
            T343_HTK = 18,
            T352 = 19,
            T354 = 20,
            T371use = 21,
            T382i = 22,
            T382_LT = 23,
            T382_TT = 24,
            T511 = 25,
            T521 = 26,
            T_BAST = 27,
            T312nfc = 28,
            T312nfc_3T = 29,
            T315mini_p = 30,
            T332nfc = 31,
            T392nfc = 32,
            /// <summary>
            /// GetProductName has no case for this member, so it falls to the default and yields an
            /// empty string.
            /// </summary>
            T392nfc_ADXL = 33,
            T391_l_nfc = 34,
            T311pro = 35,
            T311pro_ac = 36,
            T311eco_ac = 37,
            T314eco_ac = 38,
            T311eco = 39,
            T314eco = 40,
            /// <summary>
            /// A member added after this one keeps the numbering gapless only if it takes the value
            /// 42.
            /// </summary>
            T343eco = 41,

        }

        /// <summary>
        /// Readable names for Product Names
        /// </summary>
        public static class ProductNames {
            /// <summary>
            /// These are the display strings used by GetProductName, but not all are reached from
            /// it: T311_ac2, T322 and T382_3D are returned by no case.
            /// </summary>
            public const string T311 = "TELID® 311";
            public const string T311_ac = "TELID® 311.ac";
            /// <summary>
            /// Differs from T311_ac only by a trailing space, so the two compare unequal although
            /// they display alike.
            /// </summary>
            public const string T311_ac2 = "TELID® 311.ac ";
            public const string T311_ext = "TELID® 311.ext";
            public const string T311_ace = "TELID® 311.ace";//dx4.0
            public const string T312 = "TELID® 312";
            public const string T314_ac = "TELID® 314.ac";
            public const string Tempin = "Tempin";
            public const string T322_BE = "TELID® 322.3D BE";
            public const string T332 = "TELID® 332";
            /// <summary>
            /// One name serves the three T341 enum members of different memory sizes.
            /// </summary>
            public const string T341 = "TELID® 341";//12/256, 13/256, 12/512, 13/512, 12/1024, 13/1024
            public const string T342 = "TELID® 342";
            public const string T343 = "TELID® 343";
            public const string T343_HTK = "TELID® 343.HTK";
            public const string T352 = "TELID® 352.5K";
            public const string T354 = "TELID® 354.02";
            public const string T371use = "TELID® 371.use";
            public const string T382i = "TELID® 382.i";
            public const string T382_LT = "TELID® 382.LT";
            public const string T382_TT = "TELID® 382.TT";
            public const string T312nfc = "TELID® 312.nfc";
            public const string T312nfc_3T = "TELID® 312.3sens.nfc";
            public const string T315mini_p = "TELID® 315.mini+";
            public const string T332nfc = "TELID® 332.nfc";
            public const string T392nfc = "TELID® 392.nfc";
            public const string T391_l_nfc = "TELID® 391.l.nfc";
            public const string T511 = "TELID® 511";
            public const string T521 = "TELID® 521";
            public const string T_BAST = "TELID® BAST";
            public const string T322 = "TELID® 322.3D";
            public const string T382_3D = "TELID® 382.3D";

            public const string T311pro = "TELID® 311.pro";
            public const string T311pro_ac = "TELID® 311.ac.pro";
            public const string T311eco_ac = "TELID® 311.ac.eco";
            public const string T314eco_ac = "TELID® 314.ac.eco";
            public const string T311eco = "TELID® 311.eco";
            public const string T314eco = "TELID® 314.eco";
            public const string T343eco = "TELID® 343.eco";

            /// <summary>
            /// Maps each enum member to its display string by a plain switch. Several members share
            /// a string (T311_ac2 gives T311_ac, T314_ac2 gives T314_ac, the three T341 sizes give
            /// T341, T343_1024 gives T343). Unknown, or any member without a case, gives an empty
            /// string, never null.
            /// </summary>
            public static string GetProductName(SupportedTELID_Enum _telid) {
                switch (_telid) {
                    case SupportedTELID_Enum.T311: { return T311; }
                    case SupportedTELID_Enum.T311_ac: { return T311_ac; }
                    // Returns T311_ac, not the T311_ac2 constant with its trailing space.
                    case SupportedTELID_Enum.T311_ac2: { return T311_ac; }
                    case SupportedTELID_Enum.T311_ace: { return T311_ace; }
                    case SupportedTELID_Enum.T311_ext: { return T311_ext; }
                    case SupportedTELID_Enum.T312: { return T312; }
                    case SupportedTELID_Enum.T314_ac: { return T314_ac; }
                    case SupportedTELID_Enum.T314_ac2: { return T314_ac; }
                    case SupportedTELID_Enum.Tempin: { return Tempin; }
                    case SupportedTELID_Enum.T382_LT: { return T382_LT; }
                    case SupportedTELID_Enum.T322_BE: { return T322_BE; }
                    case SupportedTELID_Enum.T332: { return T332; }
                    // All three memory sizes share one display name, so the name alone does not
                    // tell them apart.
                    case SupportedTELID_Enum.T341_256: { return T341; }
                    case SupportedTELID_Enum.T341_512: { return T341; }
                    case SupportedTELID_Enum.T341_1024: { return T341; }
                    case SupportedTELID_Enum.T342: { return T342; }
                    case SupportedTELID_Enum.T343: { return T343; }
                    case SupportedTELID_Enum.T343_1024: { return T343; }
                    case SupportedTELID_Enum.T343_HTK: { return T343_HTK; }
                    case SupportedTELID_Enum.T352: { return T352; }
                    case SupportedTELID_Enum.T354: { return T354; }
                    case SupportedTELID_Enum.T371use: { return T371use; }
                    case SupportedTELID_Enum.T382_TT: { return T382_TT; }
                    case SupportedTELID_Enum.T382i: { return T382i; }
                    case SupportedTELID_Enum.T312nfc: { return T312nfc; }
                    case SupportedTELID_Enum.T312nfc_3T: { return T312nfc_3T; }
                    case SupportedTELID_Enum.T315mini_p: { return T315mini_p; }
                    case SupportedTELID_Enum.T332nfc: { return T332nfc; }
                    case SupportedTELID_Enum.T392nfc: { return T392nfc; }
                    case SupportedTELID_Enum.T391_l_nfc: { return T391_l_nfc; }
                    case SupportedTELID_Enum.T511: { return T511; }
                    case SupportedTELID_Enum.T521: { return T521; }
                    case SupportedTELID_Enum.T_BAST: { return T_BAST; }

                    case SupportedTELID_Enum.T311pro: { return T311pro; }
                    case SupportedTELID_Enum.T311pro_ac: { return T311pro_ac; }
                    case SupportedTELID_Enum.T311eco: { return T311eco; }
                    case SupportedTELID_Enum.T311eco_ac: { return T311eco_ac; }
                    case SupportedTELID_Enum.T314eco: { return T314eco; }
                    case SupportedTELID_Enum.T314eco_ac: { return T314eco_ac; }
                    case SupportedTELID_Enum.T343eco: { return T343eco; }
                    // Reached for Unknown, T392nfc_ADXL and any int cast to the enum that matches
                    // no member.
                    default: { return ""; }
                }
            }
        }

        /// <summary>
        /// Constants and Byte-Convertions for Product Code and Version Codes
        /// Produkt Codes und Versions Codes als String und 1 Byte
        /// </summary>
        public static class ProductCodesVersions {
            /// <summary>
            /// Where both a byte and its text exist, they spell the same value, e.g. 0x20 and "20".
            /// </summary>
            public static class T2T {
                public const byte ProductCode = (byte)0x20;
                public const string ProductCodeHex = "20";
            }
            /// <summary>
            /// Has only string forms, with no byte or char constant. Its ProductCodeStr "L" is the
            /// same letter as T312nfc_3T.ProductCodeStr, so the letter alone does not separate the
            /// two.
            /// </summary>
            public static class T310pro {
                public const string ProductCodeStr = "L";

                /// <summary>
                /// Single-character version strings: the digits 1 and 2 and the letters A to D.
                /// </summary>
                public static class VersionCodes {
                    public const string VersionStr_311pro = "1";
                    public const string VersionStr_311ac_pro = "2";
                    public const string VersionStr_311ac_eco = "A";
                    public const string VersionStr_314ac_eco = "B";
                    public const string VersionStr_311eco = "C";
                    public const string VersionStr_314eco = "D";
                }
            }
            /// <summary>
            /// Byte product code 0x11 with string-only subversion and version tables; the version
            /// strings are still two hex digits, though no byte twin is given.
            /// </summary>
            public static class T311 {
                public const byte ProductCode = (byte)0x11;
                public const string ProductCodeHex = "11";

                /// <summary>
                /// The Tmp112 entries take the same second digit as their plain counterparts (00
                /// pairs with 30, 01 with 31).
                /// </summary>
                public static class SubVersionCodesAdvance {
                    public const string Version314ac = "00";
                    public const string Version311ac = "01";
                    public const string Version311cre = "10";
                    public const string Version311cr = "11";
                    public const string Version311co = "20";

                    public const string Version314acTmp112 = "30";
                    public const string Version311acTmp112 = "31"; //344D
                }

                /// <summary>
                /// String-only version codes. VersionStrStartType and VersionStrSeconds have the
                /// same text as the T312 entries, so the text only identifies a version together
                /// with the product code.
                /// </summary>
                public static class VersionCodes {
                    public const string VersionStrStartType = "01";
                    public const string VersionStrSeconds = "02";
                    public const string VersionStrTemp125 = "10";
                    public const string VersionStrTemp135 = "20";
                    public const string VersionStrHighTemp_ac = "30"; //243D
                    public const string VersionStrHighTemp_pt1000 = "31"; //344D
                    public const string VersionStrExtTmp117_RALTERIA = "32"; //344D
                    public const string VersionStrAdvance = "33";
                }
            }
            public static class T312 {
                public const byte ProductCode = (byte)0x12;
                public const string ProductCodeHex = "12";

                /// <summary>
                /// Each byte constant has a string twin with the same two hex digits, e.g.
                /// Version01 0x21 and "21".
                /// </summary>
                public static class VersionCodes {
                    public const byte StartType = (byte)0x01;
                    public const byte Seconds = (byte)0x02;
                    public const byte Version01 = (byte)0x21;
                    public const byte Version02 = (byte)0x22;

                    public const string VersionStrStartType = "01";
                    public const string VersionStrSeconds = "02";
                    public const string VersionStr01 = "21";
                    public const string VersionStr02 = "22";
                }
            }
            /// <summary>
            /// First of the char-coded models: ProductCode is the letter itself and ProductCodeStr
            /// is the same letter as a one-character string, e.g. 'K' and "K".
            /// </summary>
            public static class T312nfc {
                public const char ProductCode = (char)0x4B; //0x4B = "K"
                public const string ProductCodeStr = "K";

                /// <summary>
                /// The same char-plus-string version pair, with '0' as standard, recurs in the
                /// other nfc and mini models.
                /// </summary>
                public static class VersionCodes {
                    public const char Version_Standard = (char)0x30; //0x30 = "0"
                    public const string VersionStr_Standard = "0";
                }
            }
            public static class T312nfc_3T {
                public const char ProductCode = (char)0x4C; //0x4C = "L"
                public const string ProductCodeStr = "L";

                public static class VersionCodes {
                    public const char Version_Standard = (char)0x30; //0x30 = "0"
                    public const string VersionStr_Standard = "0";
                }
            }
            /// <summary>
            /// Product code only; no version table is given for T314 here, while the enum lists
            /// T314_ac, T314_ac2, T314eco and T314eco_ac.
            /// </summary>
            public static class T314 {
                public const byte ProductCode = (byte)0x14;
                public const string ProductCodeHex = "14";
            }
            public static class T315_L {
                public const byte ProductCode = (byte)0x15; //T315-L HF Advanced
                public const string ProductCodeHex = "15";
            }
            public static class T315mini_p {
                public const char ProductCode = (char)0x4E; //0x4E = "N"
                public const string ProductCodeStr = "N";

                public static class VersionCodes {
                    public const char Version_Standard = (char)0x30; //0x30 = "0"
                    public const string VersionStr_Standard = "0";
                }
            }
            public static class T316 {
                public const byte ProductCode = (byte)0x16; //T316 UHF
                public const string ProductCodeHex = "16";
            }
            /// <summary>
            /// Four version codes whose byte and string forms agree digit for digit. 0x21 and 0x22
            /// here also appear as version values of T312 and T332, so they identify a variant only
            /// together with ProductCode 0x43.
            /// </summary>
            public static class T322 {
                public const byte ProductCode = (byte)0x43;
                public const string ProductCodeHex = "43";

                public static class VersionCodes {
                    public const byte Version_3D = (byte)0x11;
                    public const byte Version_3D_01 = (byte)0x21;
                    public const byte Version_3DBE = (byte)0x22;
                    public const byte Version_3D_02 = (byte)0x23;

                    public const string VersionStr_3D = "11";
                    public const string VersionStr_3D_01 = "21";
                    public const string VersionStr_3DBE = "22";
                    public const string VersionStr_3D_02 = "23";
                }
            }
            /// <summary>
            /// StartType here is 0x11, unlike 0x01 in T312, although both carry the same name.
            /// </summary>
            public static class T332 {
                public const byte ProductCode = (byte)0x30;
                public const string ProductCodeHex = "30";
                public static class VersionCodes {
                    public const byte StartType = (byte)0x11;
                    public const byte Version01 = (byte)0x21;
                    public const byte Version02 = (byte)0x22;

                    public const string VersionStrStartType = "11";
                    public const string VersionStr01 = "21";
                    public const string VersionStr02 = "22";
                }
            }
            public static class T332nfc {
                public const char ProductCode = (char)0x4D; //0x4D = "M"
                public const string ProductCodeStr = "M";

                public static class VersionCodes {
                    public const char Version_Standard = (char)0x30; //0x30 = "0"
                    public const string VersionStr_Standard = "0";
                }
            }
            /// <summary>
            /// String-only; its "O" is the same letter as ProductGroups_DIN.ProductGroupStr_TelidM.
            /// </summary>
            public static class T340pro {
                public const string ProductCodeStr = "O";

                public static class VersionCodes {
                    public const string VersionStr_343eco = "1";
                    public const string VersionStr_343ac_eco = "2";
                }
            }
            /// <summary>
            /// Version codes use only the upper nibble (values 1 to 3, lower four bits zero), and
            /// the strings are the same values written in hex.
            /// </summary>
            public static class T343_02 {
                public const byte ProductCode = (byte)0x51;
                public const string ProductCodeHex = "51";

                public static class VersionCodes {
                    public const byte MinSampleTime_1Minute = (byte)0x10; //0001 00 00
                    public const byte MinSampleTime_10Sec = (byte)0x20; //0010 00 00
                    public const byte MinSampleTime_2Sec = (byte)0x30; //0011 00 00

                    public const string VersionStrMinSampleTime_1Minute = "10"; //0001 00 00
                    public const string VersionStrMinSampleTime_10Sec = "20"; //0010 00 00
                    public const string VersionStrMinSampleTime_2Sec = "30"; //0011 00 00
                }
            }
            /// <summary>
            /// One product code, 0x50, is shared by the T341, T342 and T343 families, so only the
            /// version byte tells them apart. The nested classes keep their values disjoint: 0x01
            /// to 0x42 for T341, 0x21 and 0x22 for T342, and 0x31 to 0x34 for T343.
            /// </summary>
            public static class T34x {
                public const byte ProductCode = 0x50;
                public const string ProductCodeHex = "50";

                public static class VersionCodes {
                    /// <summary>
                    /// In T341 the low digit picks Bar14 (1) or Bar01 (2), and the high digit 0, 1
                    /// or 4 picks the base, 512kB or 1024kB entry.
                    /// </summary>
                    public static class T341 {
                        public const byte Bar14 = (byte)0x01;
                        public const byte Bar01 = (byte)0x02;
                        /// <summary>
                        /// For example, 0x11 reads as high digit 1 (512kB) and low digit 1 (Bar14).
                        /// </summary>
                        public const byte Bar14_512kB = (byte)0x11;
                        public const byte Bar01_512kB = (byte)0x12;
                        public const byte Bar14_1024kB = (byte)0x41;
                        public const byte Bar01_1024kB = (byte)0x42;

                        public const string VersionStrBar14 = "01";
                        public const string VersionStrBar01 = "02";
                        public const string VersionStrBar14_512kB = "11";
                        public const string VersionStrBar01_512kB = "12";
                        public const string VersionStrBar14_1024kB = "41";
                        public const string VersionStrBar01_1024kB = "42";
                    }
                    public static class T342 {
                        public const byte Bar14 = (byte)0x21;
                        /// <summary>
                        /// T342 uses the same low-digit scheme as T341 (1 for Bar14, 2 for Bar01)
                        /// with the high digit 2.
                        /// </summary>
                        public const byte Bar01 = (byte)0x22;

                        public const string VersionStrBar14 = "21";
                        public const string VersionStrBar01 = "22";
                    }
                    public static class T343 {
                        public const byte Mem256kB = (byte)0x31;
                        public const byte Mem1024kB = (byte)0x32;
                        public const byte VersionHTK = (byte)0x33;
                        public const byte VersionFRAM = (byte)0x34;

                        public const string VersionStrMem256kB = "31";
                        public const string VersionStrMem1024kB = "32";
                        public const string VersionStrHTK = "33";
                        public const string VersionStrFRAM = "34";
                    }
                }
            }
            /// <summary>
            /// Version5K is 0x00, so a zero version byte is one of the listed values for this
            /// product.
            /// </summary>
            public static class T352 {
                public const byte ProductCode = (byte)0x32;
                public const string ProductCodeHex = "32";

                public static class VersionCodes {
                    public const byte Version5K = (byte)0x00;

                    public const string VersionStr5K = "00";
                }
            }
            /// <summary>
            /// Version bytes 0x01, 0x10 and 0x11 have string twins "01", "10" and "11"; _02 and
            /// _02T differ only in the lowest bit.
            /// </summary>
            public static class T354 {
                public const byte ProductCode = 0x34;
                public const string ProductCodeHex = "34";

                public static class VersionCodes {
                    public const byte Version_E = 0x01;
                    public const byte Version_02 = 0x10;
                    public const byte Version_02T = 0x11;

                    public const string VersionStr_E = "01";
                    public const string VersionStr_02 = "10";
                    public const string VersionStr_02T = "11";
                }
            }
            public static class T371 {
                public const byte ProductCode = (byte)0x71;
                public const string ProductCodeHex = "71";
                public static class VersionCodes {
                    public const byte VersionFenrovo = (byte)0x01;
                    public const string VersionStrFenrovo = "01";
                }
            }
            /// <summary>
            /// One product code, 0x42, covers a 3D version and two i versions. The enum and
            /// ProductNames list T382i, T382_LT and T382_TT, and the T382_3D name is not returned
            /// by GetProductName.
            /// </summary>
            public static class T382 {
                public const byte ProductCode = (byte)0x42;
                public const string ProductCodeHex = "42";

                public static class VersionCodes {
                    public const byte Version_3D = (byte)0x02;
                    public const byte Version_i = (byte)0x10;
                    public const byte Version_i_2 = (byte)0x21;

                    public const string VersionStr_3D = "02";
                    public const string VersionStr_i = "10";
                    public const string VersionStr_i_2 = "21";
                }
            }
            public static class T392_l_nfc {
                public const char ProductCode = (char)0x53; //0x53 = "S"
                public const string ProductCodeStr = "S";

                public static class VersionCodes {
                    public const char Version_Standard = (char)0x30; //0x30 = "0"
                    public const string VersionStr_Standard = "0";
                }
            }
            public static class T392nfc {
                public const char ProductCode = (char)0x52; //0x52 = "R"
                public const string ProductCodeStr = "R";

                public static class VersionCodes {
                    public const char Version_Standard = (char)0x30; //0x30 = "0"
                    public const string VersionStr_Standard = "0";
                }
            }
            /// <summary>
            /// Product code 0x10, one below T311's 0x11; like T2T and T314 it has no version table.
            /// </summary>
            public static class T3T {
                public const byte ProductCode = (byte)0x10;
                public const string ProductCodeHex = "10";
            }
            /// <summary>
            /// Version_Galmezo is '0' and Version_Standard is '1', so the standard variant here is
            /// not the '0' used as standard by the nfc and mini models.
            /// </summary>
            public static class T511 {
                public const char ProductCode = (char)0x54; //0x54 = "T"
                public const string ProductCodeStr = "T";

                public static class VersionCodes {
                    public const char Version_Galmezo = (char)0x30; //0x30 = "0"
                    public const char Version_Standard = (char)0x31; //0x31 = "1"

                    public const string VersionStr_Galmezo = "0";
                    public const string VersionStr_Standard = "1";
                }
            }
            /// <summary>
            /// Three char versions '0', '1' and '2', with Standard at '2', unlike '0' in the nfc
            /// and mini models and '1' in T511.
            /// </summary>
            public static class T521 {
                public const char ProductCode = (char)0x55; //0x55 = "U"
                public const string ProductCodeStr = "U";

                public static class VersionCodes {
                    public const char Version_Counter = (char)0x30; //0x30 = "0"
                    public const char Version_BAST = (char)0x31; //0x31 = "1"
                    public const char Version_Standard = (char)0x32; //0x32 = "2"

                    public const string VersionStr_Counter = "0";
                    public const string VersionStr_BAST = "1";
                    public const string VersionStr_Standard = "2";
                }
            }
            /// <summary>
            /// Its version codes are bytes only, without string twins, unlike the other byte-coded
            /// models that have version tables.
            /// </summary>
            public static class Tempin {
                public const byte ProductCode = (byte)0x13;
                public const string ProductCodeHex = "13";

                public static class VersionCodes {
                    public const byte Standard = (byte)0x02;
                    public const byte Temp125 = (byte)0x10;
                }
            }
        }

        /// <summary>
        /// constants for Product Codes and ProductGroup Characters (as uppercase-letter)
        /// </summary>
        public static class ProductGroups_DIN {
            /// <summary>
            /// The char and string forms agree, while Telid001 has only a string form, and it is
            /// empty. 'M' and 'N' are the same characters as T332nfc.ProductCode and
            /// T315mini_p.ProductCode, so a letter names a group or a product only in context.
            /// </summary>
            public const char ProductGroup_TelidUhf = (char)0x4D; //0x4D = "M"
            public const char ProductGroup_TelidNfc = (char)0x4E; //0x4E = "N"
            public const char ProductGroup_TelidM = (char)0x4F; //0x4F = "O"
            public const string ProductGroupStr_Telid001 = "";
            public const string ProductGroupStr_TelidUhf = "M";
            public const string ProductGroupStr_TelidNfc = "N";
            public const string ProductGroupStr_TelidM = "O";
        }
    }
}
