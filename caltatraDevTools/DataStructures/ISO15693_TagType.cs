/*
 * Classifies an ISO 15693 tag from bytes of its UID and picks the type flag to use for it. Both
 * methods branch first on the byte at index 6. getTAGISOTypeFlag then refines three of its byte-6
 * cases using bytes 4, 5 or 7. The single byte-6 value that is_iIDF accepts is the one
 * getTAGISOTypeFlag maps to 0x81.
 */
namespace caltatra.DevTools.DataStructures
{
    /// <summary>
    /// Handler of ISO15693 - tag type
    /// </summary>
    public static class ISO15693_TagType
    {
        /// <summary>
        /// Informs whether the UID given, informs or not that the ISO15693 - Tag is a iCLASS SE transponder
        /// </summary>
        /// <param name="UID">Tag UID</param>
        /// <returns>True - tag is iCLASS SE | False - otherwise</returns>
        public static bool is_iIDF(byte[] UID)
        {
            // Only index 6 is read, so UID must hold at least seven bytes or an
            // IndexOutOfRangeException is thrown; a null UID throws a NullReferenceException.
            if (UID[6] == 0x08)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Gets the TAG ISO type flag attribute
        /// </summary>
        /// <param name="UID">Tag UID</param>
        /// <returns>ISO setting to use</returns>
        public static byte getTAGISOTypeFlag(byte[] UID)
        {
            // UID needs at least seven bytes, and eight when byte 6 is 0x05, because that branch
            // also reads index 7.
            byte _manf = UID[6];

            switch (_manf)
            {
                case 0x04:
                    {
                        // The flag starts true, so within the 0x01 branch every byte-4 value
                        // except 0x00 keeps the result at 0x02.
                        bool _subbitEnabled = true;
                        // The byte at index 5 picks the rule. Any value other than 0x01, 0x02 or
                        // 0x03 ends in 0x00.
                        switch (UID[5])
                        {
                            case 0x01:
                                {
                                    switch (UID[4])
                                    {
                                        case 0x00:
                                            {
                                                _subbitEnabled = false;
                                                break;
                                            }

                                        default:
                                            {
                                                break;
                                            }
                                    }

                                    break;
                                }

                            case 0x03:
                                {
                                    // Only bit 0x10 of byte 4 counts. For example, byte 4 = 0x14
                                    // gives 0x14 & 0x10 = 0x10, so the result is 0x02; byte 4 =
                                    // 0x0F gives 0, so the result is 0x00.
                                    if ((UID[4] & 0x10) != 0)
                                    {
                                        _subbitEnabled = true;
                                    }
                                    else
                                    {
                                        _subbitEnabled = false;
                                    }
                                    break;
                                }

                            case 0x02:
                                {
                                    // Same test as the 0x03 branch, so byte-5 values 0x02 and 0x03
                                    // behave identically.
                                    if ((UID[4] & 0x10) != 0)
                                    {
                                        _subbitEnabled = true;
                                    }
                                    else
                                    {
                                        _subbitEnabled = false;
                                    }
                                    break;
                                }

                            default:
                                {
                                    _subbitEnabled = false;
                                    break;
                                }
                        }

                        // This byte-6 case has only two outcomes: 0x02 when the flag is still set,
                        // 0x00 otherwise.
                        if (_subbitEnabled)
                        {
                            return 0x02;
                        }
                        else
                        {
                            return 0x00;
                        }
                    }
                case 0x05:
                    {
                        // Byte 7 is compared as a whole: only 0x60 selects 0xa0, and every other
                        // value gives 0x10.
                        if (UID[7] == 0x60)
                        {
                            return (byte)(0xa0 /* TI */);
                        }
                        else
                        {
                            return (byte)(0x10 /* ISO 15693 - subtype auf 0 stellen (alte TIs mit 0x00)*/);
                        }
                    }
                case 0x07:
                    {
                        return 0x01 /* ISO 15693 */;
                    }
                case 0x08:
                    {
                        // IDF (iClass)
                        return (byte)0x81;
                    }
                case 0x16: // ST
                    {
                        // Keeps bits 2 to 6 of byte 5. For example, 0x24 shifted right by two is
                        // 0x09, so the result is 0x01. Likewise 0x28 gives 0x0A and 0x01. Bits 0,
                        // 1 and 7 are ignored, so 0x27 also gives 0x09. Every other five-bit value
                        // gives 0x81.
                        int _icRefByte = ((UID[5] >> 2) & 0x1F);
                        switch (_icRefByte)
                        {
                            case 0x09:
                                {
                                    /*SRx*/
                                    return (byte)0x01;
                                }
                            case 0x0A:
                                {
                                    /*SRx*/
                                    return (byte)0x01;
                                }
                            default:
                                {
                                    return (byte)0x81 /* unknown 15693 flags (coupleType = 3) */;
                                }
                        }
                    }
                case 0x36:
                    {
                        return (byte)0x41 /* invengo */;
                    }
                default:
                    {
                        // ORing with 0x00 leaves the value unchanged, so every byte-6 value not
                        // listed returns 0x01.
                        return 0x01 /* ISO 15693 */ | 0x00;
                    }
            }
        }
    }
}
