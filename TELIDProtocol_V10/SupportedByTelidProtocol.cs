/*
 * Translates between the codes a TELID logger reports about itself and the SupportedTELIDs enum,
 * and from that enum to display names and descriptions. Two code schemes are handled: a byte
 * product code with a byte version code, and a product group, product code and version code held
 * as single characters for UHF and NFC devices. GetTelidEnum(TELID_PC_VC) picks the scheme from
 * the object's flags and hands off to the matching overload. Descriptions can also be turned back
 * into an enum, where an optional list of supported variants chooses the memory size.
 * GetIsNewPlatform and GetIsNfc then classify an enum value for callers that need to know which
 * memory map or device family applies.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TELIDProtocol
{
    public partial class SupportedTELID
    {
        #region Names
        /// <summary>
        /// Display names per product. Several enum values share one name, so a name alone does not
        /// identify a memory variant.
        /// </summary>
        public static class ProductNames
        {
            public const string T311 = "TELID® 311";
            public const string T311_ac = "TELID® 311.ac";
            public const string T311_ace = "TELID® 311.ace";
            public const string T311_ext = "TELID® 311.ext";
            public const string T312 = "TELID® 312";
            public const string Tempin = "Tempin";
            public const string T322 = "TELID® 322.3D";
            public const string T322p = "TELID® 322.3D+";
            public const string T322_BE = "TELID® 322.3D BE";
            public const string T332 = "TELID® 332";
            public const string T341 = "TELID® 341";
            public const string T342 = "TELID® 342";
            public const string T343 = "TELID® 343";
            public const string T343_HTK = "TELID® 343.HTK";
            public const string T352 = "TELID® 352.5K";
            public const string T354 = "TELID® 354.02";
            public const string T371use = "TELID® 371.use";
            public const string T382_3D = "TELID® 382.3D";
            public const string T382i = "TELID® 382.i";
            public const string T312nfc = "TELID® 312.nfc";
            public const string T312nfc_3T = "TELID® 312.3sens.nfc";
            public const string T315mini_p = "TELID® 315.mini+";
            public const string T332nfc = "TELID® 332.nfc";
            public const string T392nfc = "TELID® 392.nfc";
            public const string T391_l_nfc = "TELID® 391.l.nfc";
            public const string T511 = "TELID® 511";
            public const string T521 = "TELID® 521";
            public const string T_BAST = "TELID® BAST";

            /// <summary>
            /// Maps each enum value to its name through a switch. T341_256, T341_512 and T341_1024
            /// all give the T341 name, and T343 and T343_1024 both give the T343 name. Any value
            /// without a case, such as Unknown or T392nfc_ADXL, returns an empty string rather than
            /// throwing, so callers should treat "" as unrecognized.
            /// </summary>
            public static string GetProductName(SupportedTELIDs _telid)
            {
                switch (_telid)
                {
                    case SupportedTELIDs.T311:
                        return SupportedTELID.ProductNames.T311;
                    case SupportedTELIDs.T311_ac:
                        return SupportedTELID.ProductNames.T311_ac;
                    case SupportedTELIDs.T311_ace:
                        return SupportedTELID.ProductNames.T311_ace;
                    case SupportedTELIDs.T311_ext:
                        return SupportedTELID.ProductNames.T311_ext;
                    case SupportedTELIDs.T312:
                        return SupportedTELID.ProductNames.T312;
                    case SupportedTELIDs.Tempin:
                        return SupportedTELID.ProductNames.Tempin;
                    case SupportedTELIDs.T322:
                        return SupportedTELID.ProductNames.T322;
                    // T322p has its own name here, unlike GetDescription, where it shares the T322
                    // text.
                    case SupportedTELIDs.T322p:
                        return SupportedTELID.ProductNames.T322p;
                    case SupportedTELIDs.T322_BE:
                        return SupportedTELID.ProductNames.T322_BE;
                    case SupportedTELIDs.T332:
                        return SupportedTELID.ProductNames.T332;
                    case SupportedTELIDs.T341_256:
                    case SupportedTELIDs.T341_512:
                    case SupportedTELIDs.T341_1024:
                        return SupportedTELID.ProductNames.T341;
                    case SupportedTELIDs.T342:
                        return SupportedTELID.ProductNames.T342;
                    case SupportedTELIDs.T343:
                    case SupportedTELIDs.T343_1024:
                        return SupportedTELID.ProductNames.T343;
                    case SupportedTELIDs.T343_HTK:
                        return SupportedTELID.ProductNames.T343_HTK;
                    case SupportedTELIDs.T352:
                        return SupportedTELID.ProductNames.T352;
                    case SupportedTELIDs.T354:
                        return SupportedTELID.ProductNames.T354;
                    case SupportedTELIDs.T371use:
                        return SupportedTELID.ProductNames.T371use;
                    case SupportedTELIDs.T382_3D:
                        return SupportedTELID.ProductNames.T382_3D;
                    case SupportedTELIDs.T382i:
                        return SupportedTELID.ProductNames.T382i;
                    case SupportedTELIDs.T312nfc:
                        return SupportedTELID.ProductNames.T312nfc;
                    case SupportedTELIDs.T312nfc_3T:
                        return SupportedTELID.ProductNames.T312nfc_3T;
                    case SupportedTELIDs.T315mini_p:
                        return SupportedTELID.ProductNames.T315mini_p;
                    case SupportedTELIDs.T332nfc:
                        return SupportedTELID.ProductNames.T332nfc;
                    case SupportedTELIDs.T392nfc:
                        return SupportedTELID.ProductNames.T392nfc;
                    case SupportedTELIDs.T391_l_nfc:
                        return SupportedTELID.ProductNames.T391_l_nfc;
                    case SupportedTELIDs.T511:
                        return SupportedTELID.ProductNames.T511;
                    case SupportedTELIDs.T521:
                        return SupportedTELID.ProductNames.T521;
                    case SupportedTELIDs.T_BAST:
                        return SupportedTELID.ProductNames.T_BAST;
                    default:
                        return "";
                }
            }
        }
        #endregion

        #region Descriptions
        /// <summary>
        /// Each description pairs a name with a sensor kind. Besides one entry per product there
        /// are memory-size entries for T341 and T343, which GetDescriptionMemSizes returns and
        /// GetTelidEnum(string) reads back.
        /// </summary>
        public static class ProductDescriptions
        {
            public const string T311 = "TELID® 311 - Temp. logger";
            public const string T311ac = "TELID® 311.ac - Temp. logger";
            public const string T311ace = "TELID® 311.ace - Temp. logger";
            public const string T311ext = "TELID® 311.ext - Temp. logger";
            public const string T312 = "TELID® 312 - Temp. logger";
            public const string Tempin = "Tempin - Temp. logger";
            public const string T322 = "TELID® 322.3D - Shock Event logger";
            public const string T322_BE = "TELID® 322.3D BE - Shock Event logger";
            public const string T332 = "TELID® 332 - Humid. logger";
            public const string T341 = "TELID® 341 - Pressure logger";
            public const string T341_256 = "TELID® 341_256 - Pressure logger";
            public const string T341_512 = "TELID® 341_512 - Pressure logger";
            public const string T341_1024 = "TELID® 341_1024 - Pressure logger";
            public const string T342 = "TELID® 342 - Pressure logger";
            public const string T343 = "TELID® 343 - Pressure logger";
            public const string T343_1024 = "TELID® 343_1024 - Pressure logger";
            public const string T343_HTK = "TELID® 343.HTK - Pressure logger";
            public const string T352 = "TELID® 352.5K - Temp. logger";
            public const string T354 = "TELID® 354.02 - Moisture logger";
            public const string T371use = "TELID® 371.use - Operating counter logger";
            public const string T382_3D = "TELID® 382.3D - Vibration logger";
            public const string T382i = "TELID® 382.i - Inclination logger";
            public const string T312nfc = "TELID® 312.nfc - Temp. logger";
            public const string T312nfc_3T = "TELID® 312.3sens.nfc - Temp. logger";
            public const string T315mini_p = "TELID® 315.mini+ - Temp. logger";
            public const string T332nfc = "TELID® 332.nfc - Humid. logger";
            public const string T392nfc = "TELID® 392.nfc - Multi logger";
            public const string T391_l_nfc = "TELID® 391.l.nfc - Light logger";
            public const string T511 = "TELID® 511 - Temp. logger";
            public const string T521 = "TELID® 521 - Shock Event logger";
            public const string T_BAST = "TELID® BAST - Shock Event logger";

            /// <summary>
            /// Returns the generic description. Memory variants collapse to their base product, so
            /// T341_512 yields "TELID® 341 - Pressure logger". Values without a case return "".
            /// </summary>
            public static string GetDescription(SupportedTELIDs _telid)
            {
                switch (_telid)
                {
                    case SupportedTELIDs.T311: return SupportedTELID.ProductDescriptions.T311;
                    case SupportedTELIDs.T311_ac: return SupportedTELID.ProductDescriptions.T311ac;
                    case SupportedTELIDs.T311_ace: return SupportedTELID.ProductDescriptions.T311ace;
                    case SupportedTELIDs.T311_ext: return SupportedTELID.ProductDescriptions.T311ext;
                    case SupportedTELIDs.T312: return SupportedTELID.ProductDescriptions.T312;
                    case SupportedTELIDs.Tempin: return SupportedTELID.ProductDescriptions.Tempin;
                    // T322p falls through to the T322 text, so feeding this description back into
                    // GetTelidEnum(string) gives T322, not T322p.
                    case SupportedTELIDs.T322:
                    case SupportedTELIDs.T322p: return SupportedTELID.ProductDescriptions.T322;
                    case SupportedTELIDs.T322_BE: return SupportedTELID.ProductDescriptions.T322_BE;
                    case SupportedTELIDs.T332: return SupportedTELID.ProductDescriptions.T332;
                    case SupportedTELIDs.T341_256:
                    case SupportedTELIDs.T341_512:
                    case SupportedTELIDs.T341_1024: return SupportedTELID.ProductDescriptions.T341;
                    case SupportedTELIDs.T342: return SupportedTELID.ProductDescriptions.T342;
                    case SupportedTELIDs.T343:
                    case SupportedTELIDs.T343_1024: return SupportedTELID.ProductDescriptions.T343;
                    case SupportedTELIDs.T343_HTK: return SupportedTELID.ProductDescriptions.T343_HTK;
                    case SupportedTELIDs.T352: return SupportedTELID.ProductDescriptions.T352;
                    case SupportedTELIDs.T354: return SupportedTELID.ProductDescriptions.T354;
                    case SupportedTELIDs.T371use: return SupportedTELID.ProductDescriptions.T371use;
                    case SupportedTELIDs.T382_3D: return SupportedTELID.ProductDescriptions.T382_3D;
                    case SupportedTELIDs.T382i: return SupportedTELID.ProductDescriptions.T382i;
                    case SupportedTELIDs.T312nfc: return SupportedTELID.ProductDescriptions.T312nfc;
                    case SupportedTELIDs.T312nfc_3T: return SupportedTELID.ProductDescriptions.T312nfc_3T;
                    case SupportedTELIDs.T315mini_p: return SupportedTELID.ProductDescriptions.T315mini_p;
                    case SupportedTELIDs.T332nfc: return SupportedTELID.ProductDescriptions.T332nfc;
                    case SupportedTELIDs.T392nfc: return SupportedTELID.ProductDescriptions.T392nfc;
                    case SupportedTELIDs.T391_l_nfc: return SupportedTELID.ProductDescriptions.T391_l_nfc;
                    case SupportedTELIDs.T511: return SupportedTELID.ProductDescriptions.T511;
                    case SupportedTELIDs.T521: return SupportedTELID.ProductDescriptions.T521;
                    case SupportedTELIDs.T_BAST: return SupportedTELID.ProductDescriptions.T_BAST;
                    default: return "";
                }
            }

            /// <summary>
            /// Works like GetDescription but keeps the memory size visible for the T341 and T343
            /// variants, and delegates every other value to GetDescription. T341_256 gives "TELID®
            /// 341_256 - Pressure logger" instead of the generic text. T343 still returns the plain
            /// T343 text, while T343_1024 and T343_HTK get their own strings, so each result maps
            /// back to the same enum through GetTelidEnum(string).
            /// </summary>
            public static string GetDescriptionMemSizes(SupportedTELIDs _telid)
            {
                switch (_telid)
                {
                    case SupportedTELIDs.T341_256: return SupportedTELID.ProductDescriptions.T341_256;
                    case SupportedTELIDs.T341_512: return SupportedTELID.ProductDescriptions.T341_512;
                    case SupportedTELIDs.T341_1024: return SupportedTELID.ProductDescriptions.T341_1024;
                    case SupportedTELIDs.T343: return SupportedTELID.ProductDescriptions.T343;
                    case SupportedTELIDs.T343_1024: return SupportedTELID.ProductDescriptions.T343_1024;
                    case SupportedTELIDs.T343_HTK: return SupportedTELID.ProductDescriptions.T343_HTK;
                    default: return GetDescription(_telid);
                }
                                
            }

            /// <summary>
            /// Gets the product enum from its description
            /// </summary>
            /// <param name="_description"></param>
            /// <param name="_supList"></param>
            /// <returns></returns>
            public static SupportedTELIDs GetTelidEnum(string _description, List<SupportedTELIDs> _supList = null)
            {
                // Compares the whole description with ordinal string equality, including the ®
                // sign and spacing. Unqualified case labels resolve to this class's description
                // constants, so a text from ProductNames such as "TELID® 311" does not match and
                // ends as Unknown.
                switch (_description)
                {
                    case T311: return SupportedTELIDs.T311;
                    case T311ac: return SupportedTELIDs.T311_ac;
                    case T311ace: return SupportedTELIDs.T311_ace;
                    case T311ext: return SupportedTELIDs.T311_ext;
                    case T312: return SupportedTELIDs.T312;
                    case T322: return SupportedTELIDs.T322;
                    case T322_BE: return SupportedTELIDs.T322_BE;
                    case T332: return SupportedTELIDs.T332;
                    // The generic T341 text carries no memory size, so the supported-product list
                    // decides it, and 1024 is preferred over 512. For example, a list holding
                    // T341_512 and T341_256 returns T341_512.
                    case T341: 
                        if (_supList != null)
                        {
                            // IndexOf gives -1 when the value is absent, so each test only asks
                            // whether the list contains that variant; order and duplicates in the
                            // list make no difference.
                            if (_supList.IndexOf(SupportedTELIDs.T341_1024) != -1)
                            {
                                return SupportedTELIDs.T341_1024;
                            }
                            else if (_supList.IndexOf(SupportedTELIDs.T341_512) != -1)
                            {
                                return SupportedTELIDs.T341_512;
                            }
                        }                        
                        // Reached both when no list is passed and when the list, for example an
                        // empty one, holds neither larger variant.
                        return SupportedTELIDs.T341_256; 
                    case T341_256: return SupportedTELIDs.T341_256;
                    case T341_512: return SupportedTELIDs.T341_512;
                    case T341_1024: return SupportedTELIDs.T341_1024;
                    case T342: return SupportedTELIDs.T342;
                    // Same rule for the generic T343 text: it becomes T343_1024 when the list
                    // contains that value, otherwise T343.
                    case T343:
                        if (_supList != null)
                        {
                            if (_supList.IndexOf(SupportedTELIDs.T343_1024) != -1)
                            {
                                return SupportedTELIDs.T343_1024;
                            }
                        }
                        return SupportedTELIDs.T343;
                    case T343_HTK: return SupportedTELIDs.T343_HTK;
                    case T343_1024: return SupportedTELIDs.T343_1024;
                    case T352: return SupportedTELIDs.T352;
                    case T354: return SupportedTELIDs.T354;
                    case T371use: return SupportedTELIDs.T371use;
                    case T382_3D: return SupportedTELIDs.T382_3D;
                    case T382i: return SupportedTELIDs.T382i;
                    case Tempin: return SupportedTELIDs.Tempin;
                    case T312nfc: return SupportedTELIDs.T312nfc;
                    case T312nfc_3T: return SupportedTELIDs.T312nfc_3T;
                    case T315mini_p: return SupportedTELIDs.T315mini_p;
                    case T332nfc: return SupportedTELIDs.T332nfc;
                    case T392nfc: return SupportedTELIDs.T392nfc;
                    case T391_l_nfc: return SupportedTELIDs.T391_l_nfc;
                    case T511: return SupportedTELIDs.T511;
                    case T521: return SupportedTELIDs.T521;
                    case T_BAST: return SupportedTELIDs.T_BAST;
                    // Any unlisted text, including null, gives Unknown.
                    default: return SupportedTELIDs.Unknown;
                }
            }            
        }
        #endregion

        /// <summary>
        /// UHF and NFC devices are looked up by their three DIN characters, everything else by the
        /// two byte codes. The fields of the scheme not chosen are ignored, even if they hold
        /// values.
        /// </summary>
        public static SupportedTELIDs GetTelidEnum(TELID_PC_VC _telidInfo)
        {
            // These flags are set by the TELID_PC_VC constructors: the byte constructor marks the
            // device as HF, and the character constructor marks it as UHF or NFC.
            if(_telidInfo.IsUhfTelid || _telidInfo.IsNfcTelid)
            {
                return GetTelidEnum(_telidInfo.ProductGroup_DIN, _telidInfo.ProductCode_DIN, _telidInfo.VersionCode_DIN);
            }
            else
            {
                return GetTelidEnum(_telidInfo.ProductCode_001, _telidInfo.VersionCode_001);
            }
        }

        #region Infos
        /// <summary>
        /// Gets SupporTELIDtype from ProductCode and VersionCode
        /// </summary>
        /// <param name="_pCode"></param>
        /// <param name="_vCode"></param>
        /// <returns></returns>
        public static SupportedTELIDs GetTelidEnum(byte _pCode, byte _vCode)
        {
            // Resolves the byte product code first, then the version code where the product has
            // variants. An unrecognized product code returns Unknown. For an unlisted version
            // code, most products fall back to a default variant instead of Unknown; T354 is the
            // exception.
            switch (_pCode)
            {
                case SupportedTELID.ProductCodesVersions.T322.ProductCode:
                    switch (_vCode)
                    {
                        // Example: product 0x43 with version 0x22 (Version_3DBE) gives T322_BE,
                        // while versions 0x11, 0x21 and 0x23 reach the default and give T322.
                        case SupportedTELID.ProductCodesVersions.T322.VersionCodes.Version_3Dp:
                            return SupportedTELIDs.T322p;
                        case SupportedTELID.ProductCodesVersions.T322.VersionCodes.Version_3DBE:
                            return SupportedTELIDs.T322_BE;
                        default:
                            return SupportedTELIDs.T322;
                    }
                // Product code 0x50 is shared by the 341, 342 and 343 families, so only the
                // version code tells them apart. The T342 version codes have no case of their own;
                // they reach the default, as does any other unlisted version, and give T342.
                case SupportedTELID.ProductCodesVersions.T34x.ProductCode:
                    {
                        switch (_vCode)
                        {
                            // Example: 0x50 with 0x12 (Bar01_512kB) returns T341_512, and 0x50
                            // with 0x41 returns T341_1024.
                            case SupportedTELID.ProductCodesVersions.T34x.VersionCodes.T341.Bar14:
                            case SupportedTELID.ProductCodesVersions.T34x.VersionCodes.T341.Bar01:
                                return SupportedTELIDs.T341_256;
                            case SupportedTELID.ProductCodesVersions.T34x.VersionCodes.T341.Bar14_512kB:
                            case SupportedTELID.ProductCodesVersions.T34x.VersionCodes.T341.Bar01_512kB:
                                return SupportedTELIDs.T341_512;
                            case SupportedTELID.ProductCodesVersions.T34x.VersionCodes.T341.Bar01_1024kB:
                            case SupportedTELID.ProductCodesVersions.T34x.VersionCodes.T341.Bar14_1024kB:
                                return SupportedTELIDs.T341_1024;
                            // Here both 343 memory sizes map to T343, not to T343_1024.
                            case SupportedTELID.ProductCodesVersions.T34x.VersionCodes.T343.Mem256kB:
                            case SupportedTELID.ProductCodesVersions.T34x.VersionCodes.T343.Mem1024kB:
                                return SupportedTELIDs.T343;
                            case SupportedTELID.ProductCodesVersions.T34x.VersionCodes.T343.VersionHTK:
                            case SupportedTELID.ProductCodesVersions.T34x.VersionCodes.T343.VersionFRAM:
                                return SupportedTELIDs.T343_HTK;
                            default:
                                return SupportedTELIDs.T342;
                        }
                    }
                // Every version of product 0x51, listed or not, returns T343_HTK; the case labels
                // only record the known versions.
                case SupportedTELID.ProductCodesVersions.T343_02.ProductCode:
                    switch (_vCode)
                    {
                        case SupportedTELID.ProductCodesVersions.T343_02.VersionCodes.MinSampleTime_1Minute:
                        case SupportedTELID.ProductCodesVersions.T343_02.VersionCodes.MinSampleTime_10Sec:
                        default:
                            return SupportedTELIDs.T343_HTK;
                    }
                // For product 0x42, Version_3Dp returns Unknown, Version_3D gives T382_3D, and
                // every other version, Version_i and Version_i_2 included, gives T382i.
                case SupportedTELID.ProductCodesVersions.T382.ProductCode:
                    switch (_vCode)
                    {
                        case SupportedTELID.ProductCodesVersions.T382.VersionCodes.Version_3Dp:
                            return SupportedTELIDs.Unknown;
                        case SupportedTELID.ProductCodesVersions.T382.VersionCodes.Version_3D:
                            return SupportedTELIDs.T382_3D;
                        default:
                            return SupportedTELIDs.T382i;
                    }
                // Example: product 0x11 with version 0x31 (HighTempExt) gives T311_ace, while
                // versions 0x01, 0x02, 0x10 and 0x20 all give plain T311.
                case SupportedTELID.ProductCodesVersions.T311.ProductCode:
                    switch (_vCode)
                    {
                        case SupportedTELID.ProductCodesVersions.T311.VersionCodes.HighTemp:
                            return SupportedTELIDs.T311_ac;
                        case SupportedTELID.ProductCodesVersions.T311.VersionCodes.HighTempExt:
                            return SupportedTELIDs.T311_ace;
                        case SupportedTELID.ProductCodesVersions.T311.VersionCodes.ExtTmp117:
                            return SupportedTELIDs.T311_ext;
                        default:
                            return SupportedTELIDs.T311;
                    }
                // Under product 0x12, versions StartType and Seconds are reported as T311, not
                // T312; every other version gives T312.
                case SupportedTELID.ProductCodesVersions.T312.ProductCode:
                    switch (_vCode)
                    {
                        case SupportedTELID.ProductCodesVersions.T312.VersionCodes.StartType:
                        case SupportedTELID.ProductCodesVersions.T312.VersionCodes.Seconds:
                            return SupportedTELIDs.T311;
                        default:
                            return SupportedTELIDs.T312;
                    }
                // Tempin, T332, T352 and T371 are matched on the product code alone and their
                // version code is not read, so 0x71 with any version gives T371use.
                case SupportedTELID.ProductCodesVersions.Tempin.ProductCode:
                    return SupportedTELIDs.Tempin;
                // Products 0x14, 0x15 and 0x16 have no version check and are all treated as T311.
                case SupportedTELID.ProductCodesVersions.T314.ProductCode:
                case SupportedTELID.ProductCodesVersions.T315_L.ProductCode:
                case SupportedTELID.ProductCodesVersions.T316.ProductCode:
                    return SupportedTELIDs.T311;
                case SupportedTELID.ProductCodesVersions.T332.ProductCode:                    
                    return SupportedTELIDs.T332;
                case SupportedTELID.ProductCodesVersions.T352.ProductCode:                    
                    return SupportedTELIDs.T352;
                // Only Version_02 (0x10) is recognized for product 0x34; Version_E and any other
                // version give Unknown.
                case SupportedTELID.ProductCodesVersions.T354.ProductCode:                    
                    switch (_vCode)
                    {
                        case SupportedTELID.ProductCodesVersions.T354.VersionCodes.Version_E:
                            return SupportedTELIDs.Unknown;
                        case SupportedTELID.ProductCodesVersions.T354.VersionCodes.Version_02:
                            return SupportedTELIDs.T354;
                        default:
                            return SupportedTELIDs.Unknown;
                    }
                case SupportedTELID.ProductCodesVersions.T371.ProductCode:                    
                    return SupportedTELIDs.T371use;
                default:
                    return SupportedTELIDs.Unknown;
            }
        }

        /// <summary>
        /// Gets SupporTELIDtype from Telid type (DIN18730 "_enum") and TELIDinfo
        /// </summary>
        /// <param name="_pGroup"></param>
        /// <param name="_pCode"></param>
        /// <param name="_vCode"></param>
        /// <returns></returns>
        public static SupportedTELIDs GetTelidEnum(char _pGroup, char _pCode, char _vCode)
        {
            // Nests the switches by group, then product, then version. Each inner switch either
            // returns a match or breaks out, so any combination not listed ends at the final
            // Unknown. That includes a known product with an unlisted version, such as T511 with
            // '0'.
            switch (_pGroup)
            {
                case SupportedTELID.ProductGroups_DIN.ProductGroup_TelidUhf:
                    switch(_pCode)
                    {
                        // T511 is accepted only with Version_Standard '1'.
                        case SupportedTELID.ProductCodesVersions.T511.ProductCode:
                            switch (_vCode)            
                            {
                                case SupportedTELID.ProductCodesVersions.T511.VersionCodes.Version_Standard:
                                    return SupportedTELIDs.T511;
                            }
                            break;
                        case SupportedTELID.ProductCodesVersions.T521.ProductCode:
                            switch (_vCode)            
                            {
                                // The 521 product code splits into T_BAST for version '1' and T521
                                // for version '2'; version '0' has no case and ends as Unknown.
                                case SupportedTELID.ProductCodesVersions.T521.VersionCodes.Version_BAST:
                                    return SupportedTELIDs.T_BAST;
                                case SupportedTELID.ProductCodesVersions.T521.VersionCodes.Version_Standard:
                                    return SupportedTELIDs.T521;
                            }
                            break;
                        default:
                            //none
                            break;
                    }
                    break;
                // Each NFC product in this group is recognized only with version '0'.
                case SupportedTELID.ProductGroups_DIN.ProductGroup_TelidNfc:
                    switch (_pCode)
                    {
                        case SupportedTELID.ProductCodesVersions.T312nfc.ProductCode:
                            switch (_vCode)
                            {
                                case SupportedTELID.ProductCodesVersions.T312nfc.VersionCodes.Version_Standard:
                                    return SupportedTELIDs.T312nfc;
                            }
                            break;
                        case SupportedTELID.ProductCodesVersions.T312nfc_3T.ProductCode:
                            switch (_vCode)
                            {
                                case SupportedTELID.ProductCodesVersions.T312nfc_3T.VersionCodes.Version_Standard:
                                    return SupportedTELIDs.T312nfc_3T;
                            }
                            break;
                        case SupportedTELID.ProductCodesVersions.T315mini_p.ProductCode:
                            switch (_vCode)
                            {
                                case SupportedTELID.ProductCodesVersions.T315mini_p.VersionCodes.Version_Standard:
                                    return SupportedTELIDs.T315mini_p;
                            }
                            break;
                        case SupportedTELID.ProductCodesVersions.T332nfc.ProductCode:
                            switch (_vCode)
                            {
                                case SupportedTELID.ProductCodesVersions.T332nfc.VersionCodes.Version_Standard:
                                    return SupportedTELIDs.T332nfc;
                            }
                            break;
                        case SupportedTELID.ProductCodesVersions.T392nfc.ProductCode:
                            switch (_vCode)
                            {
                                case SupportedTELID.ProductCodesVersions.T392nfc.VersionCodes.Version_Standard:
                                    return SupportedTELIDs.T392nfc;
                            }
                            break;
                        // Product character 'S' in the NFC group yields the enum value T391_l_nfc.
                        case SupportedTELID.ProductCodesVersions.T392_l_nfc.ProductCode:
                            switch (_vCode)
                            {
                                case SupportedTELID.ProductCodesVersions.T392_l_nfc.VersionCodes.Version_Standard:
                                    return SupportedTELIDs.T391_l_nfc;
                            }
                            break;
                        default:
                            //none
                            break;
                    }
                    break;
            }
            // Also reached for any product group other than the UHF and NFC characters.
            return SupportedTELIDs.Unknown;
        }

        /// <summary>
        /// Check if Supported enum == enum in TELIDinfo
        /// Because of UHF number, use this always for comparison
        /// </summary>
        /// <param name="_telid"></param>
        /// <param name="_telidInfo"></param>
        /// <returns></returns>
        public static bool Compare_Enum_Info(SupportedTELIDs _telid, TELID_PC_VC _telidInfo)
        {
            // Derives the enum through GetTelidEnum(TELID_PC_VC), so the right code scheme is used
            // for HF, UHF and NFC devices alike. Unresolvable codes become Unknown, so passing
            // Unknown as _telid returns true for any device that cannot be identified.
            SupportedTELIDs infoEnum = GetTelidEnum(_telidInfo);
            return _telid == infoEnum;
        }
        #endregion
         

        public static bool GetIsNewPlatform(SupportedTELIDs _telid)
        {
            // Lists the products on the older platform and returns false for them. Every value
            // without a case returns true, including Unknown; for example, T311 gives false while
            // T312 and T521 give true. TELID_PC_VC.IsNewMemoryMap relies on this result.
            switch (_telid)
            {
                case (SupportedTELIDs.T311):
                case (SupportedTELIDs.T311_ac):
                case (SupportedTELIDs.T311_ace):
                case (SupportedTELIDs.T311_ext):
                case (SupportedTELIDs.Tempin):
                case (SupportedTELIDs.T341_256):
                case (SupportedTELIDs.T341_512):
                case (SupportedTELIDs.T341_1024):
                case (SupportedTELIDs.T343):
                case (SupportedTELIDs.T343_1024):
                case (SupportedTELIDs.T312nfc):
                case (SupportedTELIDs.T312nfc_3T):
                case (SupportedTELIDs.T315mini_p):
                case (SupportedTELIDs.T332nfc):
                case (SupportedTELIDs.T392nfc):
                case (SupportedTELIDs.T392nfc_ADXL):
                case (SupportedTELIDs.T391_l_nfc):
                    return false;
                default:
                    return true;
            }
        }

        public static bool GetIsNfc(SupportedTELIDs _telid)
        {
            // Returns true for the seven listed NFC products and false for every other value,
            // Unknown included.
            switch (_telid)
            {
                case (SupportedTELIDs.T312nfc):
                case (SupportedTELIDs.T312nfc_3T):
                case (SupportedTELIDs.T315mini_p):
                case (SupportedTELIDs.T332nfc):
                case (SupportedTELIDs.T392nfc):
                case (SupportedTELIDs.T392nfc_ADXL):
                case (SupportedTELIDs.T391_l_nfc):
                    return true;
                default:
                    return false;
            }
        }        
    }
}
