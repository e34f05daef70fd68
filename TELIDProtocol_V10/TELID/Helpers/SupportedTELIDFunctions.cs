/*
 * Maps a product identity (group, code, variant and sub-variant strings) to a SupportedTELID_Enum
 * value, then maps that value to a TelidTechnologyType. GetTelidEnum walks nested string switches
 * from group to code to variant, and only reads the sub-variant in one branch. Any combination
 * that reaches no return statement drops out of the switches to Unknown. Compare_Enum_Info tests
 * two enum values for a match, with one pair of values accepted as interchangeable.
 * GetTechnoFromEnum sorts the enum values into technology families and gives UNKNOWN for any value
 * it does not list.
 */
using caltatra.DevTools;
using System;
using TELIDProtocol.TELID.Helpers;

namespace TELIDProtocol.TELID.Helpers
{
    /// <summary>
    /// Holds only static lookups and keeps no state, so its methods can be called in any order.
    /// </summary>
    public class SupportedTELIDFunctions
    {
        /// <summary>
        /// for given pg and pc and v and sv codes, returns the telid enum
        /// </summary>
        /// <param name="_telidInfo"></param>
        /// <returns></returns>
        internal static SupportedTELIDConstants.SupportedTELID_Enum GetTelidEnum(TelidInfo _telidInfo)
        {
            // Passes the four text properties of the info object to the string overload, so both
            // overloads always give the same result for the same codes.
            return GetTelidEnum(_telidInfo.PgText, _telidInfo.PcText, _telidInfo.PvText, _telidInfo.PsvText);
        }


        /// <summary>
        /// for given pg and pc and v and sv codes, returns the telid enum
        /// </summary>
        /// <param name="_pGroup"></param>
        /// <param name="_pCode"></param>
        /// <param name="_vCode"></param>
        /// <param name="_subVCode"></param>
        /// <returns></returns>
        public static SupportedTELIDConstants.SupportedTELID_Enum GetTelidEnum(String _pGroup, String _pCode, String _vCode, String _subVCode)
        {
            // C# string switches compare by exact, case-sensitive value. A null argument matches
            // no case label and goes to that switch's default, or falls through to the final
            // Unknown if the switch has none.
            switch (_pGroup)
            {
                // Codes in this group are two-digit strings, while the "M", "N" and "O" groups
                // below use single characters for code and variant.
                case SupportedTELIDConstants.ProductGroups_DIN.ProductGroupStr_Telid001: /// ---------------------------- GROUP RFID
                    switch (_pCode)
                    {
                        case "11": /// ------------- CODE PROPRIETES
                            // Any variant other than "30" to "33" goes to the default T311,
                            // including a null variant.
                            switch (_vCode)
                            {
                                case "30":
                                    return SupportedTELIDConstants.SupportedTELID_Enum.T311_ac;
                                case "31":
                                    return SupportedTELIDConstants.SupportedTELID_Enum.T311_ace;
                                case "32":
                                    return SupportedTELIDConstants.SupportedTELID_Enum.T311_ext;
                                case "33":
                                    // This is the only branch that reads the sub-variant code. For
                                    // example, group code "11" with variant "33" and sub-variant
                                    // "31" gives T311_ac2.
                                    switch (_subVCode)
                                    {
                                        case "01":
                                            return SupportedTELIDConstants.SupportedTELID_Enum.T311_ac;
                                        case "31":
                                            return SupportedTELIDConstants.SupportedTELID_Enum.T311_ac2;
                                        case "00":
                                            return SupportedTELIDConstants.SupportedTELID_Enum.T314_ac;
                                        case "30":
                                            return SupportedTELIDConstants.SupportedTELID_Enum.T314_ac2;
                                    }
                                    // A sub-variant outside "00", "01", "30" and "31" still gives
                                    // T314_ac, so variant "33" never reaches the default T311
                                    // below.
                                    return SupportedTELIDConstants.SupportedTELID_Enum.T314_ac;
                                // Example: code "11" with variant "45" gives T311, the same result
                                // codes "14" to "16" give without checking the variant.
                                default:
                                    return SupportedTELIDConstants.SupportedTELID_Enum.T311;
                            }
                        case "14": /// ------------- CODE DPR
                        case "15":
                        case "16":
                            return SupportedTELIDConstants.SupportedTELID_Enum.T311;
                        case "12": /// ------------- CODE GATEWAY
                            // Only variants "01" and "02" map to T311. Every other variant, null
                            // included, gives T312.
                            if (_vCode == "01" || _vCode == "02")
                            {
                                return SupportedTELIDConstants.SupportedTELID_Enum.T311;
                            }
                            else
                            {
                                return SupportedTELIDConstants.SupportedTELID_Enum.T312;
                            }
                        case "13": /// ------------- CODE INFLATOR
                            return SupportedTELIDConstants.SupportedTELID_Enum.Tempin;
                        // Variant "22" gives T322_BE, and every other variant under code "43"
                        // gives T382_LT.
                        case "43":
                            switch (_vCode)
                            {
                                case "22":
                                    return SupportedTELIDConstants.SupportedTELID_Enum.T322_BE;
                                default:
                                    return SupportedTELIDConstants.SupportedTELID_Enum.T382_LT;
                            }
                        case "30": /// ------------- CODE SNIFFER
                            return SupportedTELIDConstants.SupportedTELID_Enum.T332;
                        case "50": /// ------------- CODE SPARE PART
                            // Variants come in pairs, so "01"/"02", "11"/"12", "41"/"42",
                            // "31"/"32" and "33"/"34" each share one result. Any unlisted variant
                            // gives T342.
                            switch (_vCode)
                            {
                                case "01":
                                case "02":
                                    return SupportedTELIDConstants.SupportedTELID_Enum.T341_256;
                                case "11":
                                case "12":
                                    return SupportedTELIDConstants.SupportedTELID_Enum.T341_512;
                                case "41":
                                case "42":
                                    return SupportedTELIDConstants.SupportedTELID_Enum.T341_1024;
                                case "31":
                                case "32":
                                    return SupportedTELIDConstants.SupportedTELID_Enum.T343;
                                case "33":
                                case "34":
                                    return SupportedTELIDConstants.SupportedTELID_Enum.T343_HTK;
                                default:
                                    return SupportedTELIDConstants.SupportedTELID_Enum.T342;
                            }
                        case "51": /// ------------- CODE STAGEINF
                            // Code "51" gives the same value as code "50" with variant "33" or
                            // "34", without checking the variant.
                            return SupportedTELIDConstants.SupportedTELID_Enum.T343_HTK;
                        case "32": /// ------------- CODE TESTBENCH_CODE
                            return SupportedTELIDConstants.SupportedTELID_Enum.T352;
                        case "34": /// ------------- CODE WINCHESTER_CODE
                            // Variant "01" returns Unknown explicitly. Variants other than "01",
                            // "10" and "11" also end at Unknown, by breaking out to the final
                            // return.
                            switch (_vCode)
                            {
                                case "01":
                                    return SupportedTELIDConstants.SupportedTELID_Enum.Unknown;
                                case "10":
                                case "11":
                                    return SupportedTELIDConstants.SupportedTELID_Enum.T354;
                            }
                            // This break and the one after the inner switch both lead to the final
                            // return, which yields Unknown.
                            break;
                        case "42": /// ------------- CODE SCALE_CODE
                            // Only variant "02" gives T382_TT. Every other variant gives T382i.
                            if (_vCode == "02")
                            {
                                return SupportedTELIDConstants.SupportedTELID_Enum.T382_TT;
                            }
                            else
                            {
                                return SupportedTELIDConstants.SupportedTELID_Enum.T382i;
                            }
                        case "71": /// ------------- CODE DEMO
                            return SupportedTELIDConstants.SupportedTELID_Enum.T371use;
                    }
                    // Reached only from code "34" with an unlisted variant, or from a code that
                    // matches no case in this group. Both give Unknown.
                    break;
                case "M": /// ------------- GROUP M-SENSYS
                    // Only codes "T" and "U" are known here. Code "T" accepts variant "1" only,
                    // and code "U" accepts variants "1" and "2".
                    switch (_pCode)
                    {
                        case "T":
                            switch (_vCode)
                            {
                                case "1":
                                    return SupportedTELIDConstants.SupportedTELID_Enum.T511;
                            }
                            break;
                        case "U":
                            switch (_vCode)
                            {
                                case "1":
                                    return SupportedTELIDConstants.SupportedTELID_Enum.T_BAST;
                                case "2":
                                    return SupportedTELIDConstants.SupportedTELID_Enum.T521;
                            }
                            break;
                    }
                    break;
                case "N":
                    // Every code in this group maps to a device only with variant "0". Any other
                    // variant breaks out to Unknown.
                    switch (_pCode)
                    {
                        case "K":
                            switch (_vCode)
                            {
                                case "0":
                                    return SupportedTELIDConstants.SupportedTELID_Enum.T312nfc;
                            }
                            break;
                        case "L":
                            switch (_vCode)
                            {
                                case "0":
                                    return SupportedTELIDConstants.SupportedTELID_Enum.T312nfc_3T; //also for 2T
                            }
                            break;
                        case "M":

                            switch (_vCode)
                            {
                                case "0":
                                    return SupportedTELIDConstants.SupportedTELID_Enum.T332nfc;
                            }
                            break;
                        case "N":
                            switch (_vCode)
                            {
                                case "0":
                                    return SupportedTELIDConstants.SupportedTELID_Enum.T315mini_p;
                            }
                            break;
                        case "R":
                            switch (_vCode)
                            {
                                case "0":
                                    return SupportedTELIDConstants.SupportedTELID_Enum.T392nfc;
                            }
                            break;
                        case "S":
                            switch (_vCode)
                            {
                                case "0":
                                    return SupportedTELIDConstants.SupportedTELID_Enum.T391_l_nfc;
                            }
                            break;
                    }
                    break;
                case "O":
                    // Every mapping in this group except variants "1" and "2" under code "L" also
                    // requires Platform.IsLORREVEXComputer to be true.
                    switch (_pCode)
                    {
                        case "L": /// ------------- CODE PRO
                            switch (_vCode)
                            {
                                case "1": /// ------------- CODE INTERFACE
                                    return SupportedTELIDConstants.SupportedTELID_Enum.T311pro;
                                case "2": /// ------------- CODE INTERFACE
                                    return SupportedTELIDConstants.SupportedTELID_Enum.T311pro_ac;
                                case "A": /// ------------- CODE INTERFACE
                                    // If the platform check is false, the break leaves the switch
                                    // and the method returns Unknown, so the same codes can give
                                    // different results on different machines.
                                    if (Platform.IsLORREVEXComputer)
                                    {
                                        return SupportedTELIDConstants.SupportedTELID_Enum.T311eco_ac;
                                    }
                                    break;
                                case "B": /// ------------- CODE INTERFACE
                                    if (Platform.IsLORREVEXComputer)
                                    {
                                        return SupportedTELIDConstants.SupportedTELID_Enum.T314eco_ac;
                                    }
                                    break;
                                case "C": /// ------------- CODE INTERFACE
                                    if (Platform.IsLORREVEXComputer)
                                    {
                                        return SupportedTELIDConstants.SupportedTELID_Enum.T311eco;
                                    }
                                    break;
                                case "D": /// ------------- CODE INTERFACE
                                    if (Platform.IsLORREVEXComputer)
                                    {
                                        return SupportedTELIDConstants.SupportedTELID_Enum.T314eco;
                                    }
                                    break;
                            }
                            break;
                        case "O": /// ------------- CODE PRO
                            switch (_vCode)
                            {
                                case "1": /// ------------- CODE INTERFACE
                                case "2": /// ------------- CODE INTERFACE
                                    // Variants "1" and "2" share one check and one result. On a
                                    // machine where the flag is false, both give Unknown.
                                    if (Platform.IsLORREVEXComputer)
                                    {
                                        return SupportedTELIDConstants.SupportedTELID_Enum.T343eco;
                                    }
                                    break;
                            }
                            break;
                    }
                    break;
            }
            // This is the shared exit for every unmatched group, code or variant, and for the
            // platform-gated cases whose check failed.
            return SupportedTELIDConstants.SupportedTELID_Enum.Unknown;
        }

        /// <summary>
        /// compares the given telid objects in order to get their compatibility
        /// </summary>
        /// <param name="_telid"></param>
        /// <param name="_telid2"></param>
        /// <returns></returns>
        public static bool Compare_Enum_Info(SupportedTELIDConstants.SupportedTELID_Enum _telid, SupportedTELIDConstants.SupportedTELID_Enum _telid2)
        {
            // The special case is only tested when the two values differ. Equal values go straight
            // to the final comparison, which returns true.
            if (_telid != _telid2)
            {
                // T343_HTK and T343_1024 count as compatible in either order. Example: (T343_1024,
                // T343_HTK) returns true here, while (T343, T343_HTK) falls through and returns
                // false.
                if (_telid == SupportedTELIDConstants.SupportedTELID_Enum.T343_HTK || _telid == SupportedTELIDConstants.SupportedTELID_Enum.T343_1024)
                {
                    if (_telid2 == SupportedTELIDConstants.SupportedTELID_Enum.T343_HTK || _telid2 == SupportedTELIDConstants.SupportedTELID_Enum.T343_1024)
                    {
                        return true;
                    }
                }
            }
            // For all other pairs, compatibility is plain equality, so Unknown matches Unknown.
            return _telid == _telid2;
        }

        /// <summary>
        /// Returns the technology attached to the given telid identifier
        /// </summary>
        /// <param name="_telid"></param>
        /// <returns></returns>
        public static TelidTechnologyType GetTechnoFromEnum(SupportedTELIDConstants.SupportedTELID_Enum _telid)
        {
            // Each enum value is listed under at most one family, so the result does not depend on
            // the order of the cases.
            switch (_telid)
            {
                case SupportedTELIDConstants.SupportedTELID_Enum.T311:
                case SupportedTELIDConstants.SupportedTELID_Enum.T311_ac:
                case SupportedTELIDConstants.SupportedTELID_Enum.T311_ac2:
                case SupportedTELIDConstants.SupportedTELID_Enum.T311_ace:
                case SupportedTELIDConstants.SupportedTELID_Enum.T311_ext:
                case SupportedTELIDConstants.SupportedTELID_Enum.T314_ac:
                case SupportedTELIDConstants.SupportedTELID_Enum.T314_ac2:
                case SupportedTELIDConstants.SupportedTELID_Enum.Tempin:
                case SupportedTELIDConstants.SupportedTELID_Enum.T341_256:
                case SupportedTELIDConstants.SupportedTELID_Enum.T341_512:
                case SupportedTELIDConstants.SupportedTELID_Enum.T341_1024:
                case SupportedTELIDConstants.SupportedTELID_Enum.T343:
                case SupportedTELIDConstants.SupportedTELID_Enum.T343_1024:
                    // Everything here comes from the two-digit group in GetTelidEnum except
                    // T343_1024, which no branch of GetTelidEnum returns. It can still arrive from
                    // other callers.
                    return TelidTechnologyType.Hf001_v1;
                case SupportedTELIDConstants.SupportedTELID_Enum.T312nfc:
                case SupportedTELIDConstants.SupportedTELID_Enum.T312nfc_3T:
                case SupportedTELIDConstants.SupportedTELID_Enum.T315mini_p:
                case SupportedTELIDConstants.SupportedTELID_Enum.T332nfc:
				case SupportedTELIDConstants.SupportedTELID_Enum.T392nfc:
				case SupportedTELIDConstants.SupportedTELID_Enum.T392nfc_ADXL:
				case SupportedTELIDConstants.SupportedTELID_Enum.T391_l_nfc:
                    // These are the values GetTelidEnum builds from the "N" group, together with
                    // T392nfc_ADXL.
                    return TelidTechnologyType.Nfc;
                case SupportedTELIDConstants.SupportedTELID_Enum.T312:
                case SupportedTELIDConstants.SupportedTELID_Enum.T322_BE:
                case SupportedTELIDConstants.SupportedTELID_Enum.T332:
                case SupportedTELIDConstants.SupportedTELID_Enum.T342:
                case SupportedTELIDConstants.SupportedTELID_Enum.T343_HTK:
                case SupportedTELIDConstants.SupportedTELID_Enum.T352:
                case SupportedTELIDConstants.SupportedTELID_Enum.T354:
                case SupportedTELIDConstants.SupportedTELID_Enum.T371use:
                case SupportedTELIDConstants.SupportedTELID_Enum.T382i:
                case SupportedTELIDConstants.SupportedTELID_Enum.T382_LT:
                case SupportedTELIDConstants.SupportedTELID_Enum.T382_TT:
                    // T343_HTK is in this family while T343 and T343_1024 are in Hf001_v1. So two
                    // values that Compare_Enum_Info treats as compatible can report different
                    // technologies.
                    return TelidTechnologyType.Hf001_v2;
                case SupportedTELIDConstants.SupportedTELID_Enum.T311pro:
                case SupportedTELIDConstants.SupportedTELID_Enum.T311pro_ac:
                case SupportedTELIDConstants.SupportedTELID_Enum.T311eco_ac:
                case SupportedTELIDConstants.SupportedTELID_Enum.T314eco_ac:
                case SupportedTELIDConstants.SupportedTELID_Enum.T311eco:
                case SupportedTELIDConstants.SupportedTELID_Enum.T314eco:
				case SupportedTELIDConstants.SupportedTELID_Enum.T343eco:
					// These are the values GetTelidEnum builds from the "O" group, all but two of
					// which depend on the platform check.
					return TelidTechnologyType.HfPro;
            }
            // Values listed in no case end here. These include T511, T521 and T_BAST from the "M"
            // group, and Unknown itself.
            return TelidTechnologyType.UNKNOWN;
        }
    }
}
