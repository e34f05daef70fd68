using System;
using System.Linq;

using caltatra.DevTools;

namespace TELIDProtocol {
    /// <summary>
    /// Static, process-wide record of what was learned about the connected reader. Each Update
    /// method overwrites only the values it covers.
    /// </summary>
    public class ReaderID {

        /// <summary>
        /// Flag, ob ReaderID Detection durchgelaufen ist
        /// </summary>
        public static volatile bool ReaderDetectCompleted = false;

        private static byte ConfigByte = 0;
        private static byte ReaderModeByte = 0;

        public static int ReaderIDInt { get; private set; } = -1;

        public static bool IsNot700Reader { get; private set; } = true;

        public static bool IsNotNewPIC { get; private set; } = true;

        /// <summary>
        /// Unlike the other flags, the static constructor does not reset this one. Only
        /// UpdateReaderInformation_TproActivation changes it.
        /// </summary>
        public static bool IsTproActivated { get; private set; } = Platform.IsLORREVEXComputer;

        public static bool IsNewHfTranspImplemented { get; private set; } = false;

        public static bool IsSpcMode {
            get {
                return ReaderModeByte == 0x01;
            }
        }

        public static bool IsScanOnlyOnKeyEnabled {
            get {
                return (ConfigByte & 0x01) != 0; // Bit 0: 1 = Keine Abfrage auf Scan Key einmalig. 0 = Einmalige Abfrage auf Scan Key.
            }
        }

        /// <summary>
        /// True only for a reader that is neither 600-electronic nor an old PIC and whose firmware
        /// reports the new transparent mode.
        /// </summary>
        public static bool SupportsNewTransparent {
            get {
                if (IsNot700Reader) {
                    return false;
                } else if (IsNotNewPIC) {
                    return false;
                } else if (IsNewHfTranspImplemented) {
                    return true;
                } else {
                    return false;
                }
            }

        }

        static ReaderID() {
            ReaderIDInt = -1;
            IsNot700Reader = true;
            IsNotNewPIC = true;
            IsNewHfTranspImplemented = false;
        }

        /// <summary>
        /// The answer needs at least eight bytes. This call always clears IsNewHfTranspImplemented,
        /// because the ReaderID path never yields true. Call UpdateReaderInformation_GetHwInfo
        /// after this, or its result is overwritten.
        /// </summary>
        public static void UpdateReaderInformation_ReaderID(byte[] _readerAnswerBytes) {
            ReaderIDInt = GetReaderID(_readerAnswerBytes);
            IsNot700Reader = Is600electronic(_readerAnswerBytes);
            IsNotNewPIC = IsOldPic(_readerAnswerBytes);
            IsNewHfTranspImplemented = IsFwWithNewTransparent(_readerAnswerBytes, false);
        }

        public static void UpdateReaderInformation_GetHwInfo(byte[] _getHwInfoAnswerBytes) {
            IsNewHfTranspImplemented = IsFwWithNewTransparent(_getHwInfoAnswerBytes, true);
        }

        public static void UpdateReaderInformation_TproActivation(int _resultCode) {
            IsTproActivated = _resultCode == 0;
        }        

        /// <summary>
        /// Arrays of 30 bytes or fewer are ignored and the previous values are kept. Byte 12 is the
        /// config byte and byte 30 is the mode byte.
        /// </summary>
        public static void UpdateReaderInformation_GeneralConfigBytes(byte[] _eepromBytes) {
            if(_eepromBytes.Length > 30) {
                ConfigByte = _eepromBytes[12];
                ReaderModeByte = _eepromBytes[30];
            }
        }

        private static int GetReaderID(byte[] _readerIDAnswer) {
            // When the top two bits of byte 7 are 10, the ID is three bytes, little-endian;
            // otherwise it is two. For bytes 34 12 05, the three-byte form gives 0x051234 = 332340
            // and the two-byte form gives 0x1234 = 4660.
            if ((_readerIDAnswer[7] & 0xC0) == 0x80) {
                return _readerIDAnswer[0] + _readerIDAnswer[1] * 256 + _readerIDAnswer[2] * 256 * 256;
            } else {
                return _readerIDAnswer[0] + _readerIDAnswer[1] * 256;
            }
        }

        private static bool Is600electronic(byte _hwConfig) {
            return _hwConfig < 161;//0xA1: 161: ElecSys-Reader (not ww600 reader)
        }

        private static bool Is600electronic(byte[] _readerIDanswer) {
            return Is600electronic(_readerIDanswer[3]);
        }

        private static bool IsOldPic(byte[] _readerIDanswer) {
            if (Is600electronic(_readerIDanswer)) { return true; }
            // Any code below 0xA8 counts as old. The check above already catches values below 161.
            if (_readerIDanswer[3] < 0xA8) { return true; /* z.B. 600/brickware: 0xAA */}

            switch (_readerIDanswer[3]) {
                case 0xA8: //0xA8: 168: USB Keyboard Reader
                case 0xA9: //0xA9: 169: "Old HF mobile" Reader (mobile, RS232, RFID USB Reader in mobile case(117x66x33mm))
                case 0xAC: //0xAC: 172: 511 USB (12MHz) / 511 RS232
                case 0xAF: //0xAF: 175: brickware
                    return false;
                case 0xAB: return true;
                case 0xAA: //0xAA: 170: USB HID / Advanced V21 / 312(.03.) -> both are unsupported by newer versions
                case 0xAD: //0xAD: 173: UHF Reader / USB
                case 0xAE: //0xAE: 174: PalmBT1501 Reader
                case 0xB0: //0xB0: 176: USB 14443A
                case 0xB6: //0xB6: 182: Backscatter
                case 0xB8: //0xB8: 184: Desktop UHF
                case 0xB9: //0xB9: 185: Barcode Reader for USB Keyboard Readers
                case 0xBf: //0xBF: 191: PalmV / Archos / BT Reader
                case 0xC2: //0xC2: 194: HF USB with 512KB EEPROM, Demowinkel/Dispatching Box
                case 0xC3: //0xC3: 195: UHF USB
                    // These families count as new only when bit 4 (0x10) of byte 4 is set.
                    if ((_readerIDanswer[4] & 0x10) == 0) { return true;  }// complete HW Vers is 3rd Byte? -> Bit 4 = 0 -> unsupported major HW version < sinvers 3. major HW version can be read from 4th Byte (bit 0-2?)
                    return false;
                case 0xC8: //0xC8: 200: T4x
                    if ((_readerIDanswer[4] & 0x20) == 0) { return true; } // same as in 0xAA to 0xBF
                    return false;
                // Listed cases aside, codes from 0xA8 upward count as new.
                default: return false;
            }
        }

        private static bool IsFwWithNewTransparent(byte[] _answerBytes, bool _isGetHwInfo) {
            if (_isGetHwInfo == false) {
                switch (_answerBytes[5]) {
                    case 0x98:// If EEPROM Layout Version of new 298x Protocol Module -> Supports new Transp
                        return false; // GetHwInfo has also been introduced in V3.4 - so we must verify Ser Nr instead of EEPROM Layout Version!
                    case 0xF1:// NOT supports new Transp
                    case 0xF3:// NOT supports new Transp
                        return false;
                    default:
                        return false;
                }
            } else {
                // Byte 4 selects the family, byte 5 is compared first, and byte 6 only breaks a
                // tie. For 0x98, 5 then 4 or 6 then 0 give true, while 4 then 9 gives false. The
                // answer needs at least seven bytes.
                switch (_answerBytes[4]) {
                    case 0x98: if (_answerBytes[5] < 5) { return false; } if (_answerBytes[5] > 5) { return true; } { if (_answerBytes[6] >= 0x04) { return true; } } return false;
                    case 0xF1: if (_answerBytes[5] < 1) { return false; } if (_answerBytes[5] > 1) { return true; } { if (_answerBytes[6] >= 24/*2.4.24*/) { return true; } } return false;
                    case 0xF3: if (_answerBytes[5] < 0) { return false; } if (_answerBytes[5] > 0) { return true; } { if (_answerBytes[6] >= 18/*3.0.18*/) { return true; } } return false;
                }
            }
            // In a GetHwInfo answer, families other than 0x98, 0xF1 and 0xF3 count as supporting
            // the new mode.
            return true;
        }
    }
}
