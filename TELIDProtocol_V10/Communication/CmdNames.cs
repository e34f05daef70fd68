/*
 * Defines string constants that name reader and TELID commands, grouped by device family. Several
 * groups share a leading text, so one prefix constant covers a whole family. Some Default/format
 * pairs give the fixed text plus a composite format string that appends a hex number. No logic
 * runs here; every member is a compile-time constant.
 */
using TELIDProtocol.TELID;

namespace TELIDProtocol.Communication
{
    /// <summary>
    /// Holds only const members, reached as CmdNames.NAME. C# copies const values into each
    /// compiled caller, so a changed value takes effect only in code rebuilt against it.
    /// </summary>
    public class CmdNames
    {
        public const string READER_READ_ID = "READER-ID";
        public const string READER_READ_EEPROM_E0 = "EEPROM 0xE0";
        public const string READER_READ_EEPROM_EF = "EEPROM 0xEF";
        public const string READER_Tpro_ACTIVATION = "FREISCHALTUNG Tpro";
        public const string READER_SET_AUTOOFF = "SET AUTOOFF 0x67";
        public const string READER_GET_GENERAL = "EEPROM 0x00-0x3F";
        public const string READER_GET_HW_INFO = "READER GET HW INFO";

        public const string READER_STOP_SCRIPT = "STOP SCRIPT";




        public const string READER_DETECT_COMPLETED = "READER READY";


        public const string READER_SET_TELID_I2C_ADDRESS = "Set TELID EEPROM Address";

        public const string READER_SWITCH_LED = "switch LED";
        public const string READER_LED_ON = "turn LED on";
        public const string READER_LED_OFF = "turn LED off";

        public const string READER_TURN_OFF_ANTENNA = "Antenna off";
        public const string READER_RESET = "Reset";

        public const string READER_SETDISPLAY = "Set Display";
        public const string READER_CLEARDISPLAY = "Clear Display";


        /// <summary>
        /// The four search names differ only in the text after "Search for TELID", so the first one
        /// is also the leading text of the other three.
        /// </summary>
        public const string TELID001_SEARCH = "Search for TELID";
        public const string TELIDu_SEARCH = "Search for TELID UHF";
        public const string TELIDnfc_SEARCH = "Search for TELID.nfc";
        public const string TELIDpro_SEARCH = "Search for TELID300pro";


        public const string TELID001_READ_VERSION = "Read TELID PCPV";
        public const string TELID001_READ_OPTIONBIT = "Read TELID OptionBits";



        /// <summary>
        /// Ends in a space and is the exact leading text of TELIDnfc_READ_VERSION and
        /// TELIDnfc_READ_STATUS.
        /// </summary>
        public const string TELIDnfc_NDEF_ = "TELIDnfc_NDEF ";
        public const string TELIDnfc_READ_VERSION = "TELIDnfc_NDEF Read PC+PV+SerNo";
        public const string TELIDnfc_READ_STATUS = "TELIDnfc_NDEF Read TELID.nfc Status";


        public const string TELIDpro_OPEN = "TELID300pro OPEN";
        public const string TELIDpro_ENABLE = "TELID300pro ENABLE";
        public const string TELIDpro_CLOSE = "TELID300pro CLOSE";
        /// <summary>
        /// Has the same shape as TELIDnfc_NDEF_, but none of the constants here begins with it.
        /// </summary>
        public const string TELIDpro_NDEF_ = "TELIDpro_NDEF ";

        /// <summary>
        /// This is the leading text of TELID_READ_BLOCK_Default and TELID_READ_BLOCK_StrFormat. It
        /// also begins every named block read through TELIDpro_READ_LIMIT except
        /// TELIDpro_ReadStatusNDEF.
        /// </summary>
        public const string TELID_MEM_READ_CMD = "Read Block: ";

        public const string TELID_READ_BLOCK_Default = "Read Block: 0x";
        /// <summary>
        /// {0:X4} writes an integer as at least four upper-case hex digits, so 26 gives "Read
        /// Block: 0x001A". TELID_READ_BLOCK_Default is the text before the placeholder.
        /// </summary>
        public const string TELID_READ_BLOCK_StrFormat = "Read Block: 0x{0:X4}";

        public const string TELIDv1_READ_GENERAL = "Read Block: TELIDv1 general block";
        public const string TELIDv1_READ_STATUS = "Read Block: TELIDv1 status block";

        public const string TELIDv2_READ_GENERAL = "Read Block: TELIDv2 general block";
        public const string TELIDv2_READ_SENSOR = "Read Block: TELIDv2 sensor block";
        public const string TELIDv2_READ_STATUS = "Read Block: TELIDv2 status block";

        /// <summary>
        /// Sits among the block reads but does not start with "Read Block: ".
        /// </summary>
        public const string TELIDpro_ReadStatusNDEF = "TELID300pro Status NDEF";
        public const string TELIDpro_READ_GENERAL = "Read Block: TELIDpro general block";
        public const string TELIDpro_READ_PROGRAM = "Read Block: TELIDpro programming data";
        public const string TELIDpro_READ_SENSOR = "Read Block: TELIDpro sensor block";
        public const string TELIDpro_READ_STATUS = "Read Block: TELIDpro status block";
        public const string TELIDpro_READ_LIMIT = "Read Block: TELID limit data";

        public const string TELIDpro_StartEepromRead = "TELID300pro start EEPROM PassThrough (TELID->READER)";
        public const string TELIDpro_PassThroughAuto = "TELID300pro PassThrough Auto";
        public const string TELIDpro_StartEepromWrite = "TELID300pro start EEPROM PassThrough (READER->TELID)";
        public const string TELIDpro_PassThroughWrite = "TELID300pro PassThrough WriteNext";

        public const string TELIDpro_WRITE_CMD_Standard = "TELID300pro write NDEF: ";





        public const string TELID_READ_INITIALIZATIONBLOCK = "TELID read initialization block (iID-L)";
        public const string TELID_READ_CALIBRATIONBLOCK = "TELID read calibration block ";


        /// <summary>
        /// This is the leading text of the three write names below. TELID_WRITE_GENERAL is itself a
        /// prefix of TELID_WRITE_GENERAL_Failed, so a starts-with test on it matches both.
        /// </summary>
        public const string TELID_MEM_WRITE_CMD = "Write Block: ";

        public const string TELID_WRITE_GENERAL = "Write Block: TELID general";
        public const string TELID_WRITE_SENSOR = "Write Block: TELID sensor";
        public const string TELID_WRITE_GENERAL_Failed = "Write Block: TELID general failed";

        public const string TELIDu_WriteDownloadRegister = "TELID UHF TRNSF_WriteDownloadRegister";
        public const string TELIDu_CheckUploadBit = "TELID UHF Check data uploaded";
        public const string TELIDu_ReadDownloadRegister = "TELID UHF TRNSF_ReadDownloadRegister";
        public const string TELIDu_WriteTrnsfBlock_WordDefault = "TELID UHF Write Transfer Block. Word: 0x";
        /// <summary>
        /// {0:X2} pads to at least two hex digits, so 5 gives "...Word: 0x05", while 0x1A3 keeps
        /// all three digits. The Default constant above is the text before the placeholder.
        /// </summary>
        public const string TELIDu_WriteTrnsfBlock_WordFormatString = "TELID UHF Write Transfer Block. Word: 0x{0:X2}";


        public const string TELIDnfc_TransparentSelect = "TELID.nfc Transparent Select";
        public const string TELIDnfc_ReadNdefBytesDefault = "TELID.nfc Read NDEF Bytes. Page: 0x";
        /// <summary>
        /// Works like the Word pair above, and the write pair below follows the same pattern.
        /// </summary>
        public const string TELIDnfc_ReadNdefBytesFormatString = "TELID.nfc Read NDEF Bytes. Page: 0x{0:X2}";
        public const string TELIDnfc_WriteNdefBytesDefault = "TELID.nfc Write NDEF Bytes. Page: 0x";
        public const string TELIDnfc_WriteNdefBytesFormatString = "TELID.nfc Write NDEF Bytes. Page: 0x{0:X2}";
    }
}
