/*
 * Defines public string constants that name steps: opening the port and checking the reader,
 * searching for a TELID, reading its product, sensor, general and state data, decoding, sleep, and
 * NFC restart and authentication, then writing remarks, general data and new parameters and
 * checking the state afterwards.
 */
namespace EldeNex.TELIDProgram_WPF.Commands
{
    class StepNames
    {
        /// <summary>
        /// For these two the value equals the constant name; later ones differ, e.g. SEARCH holds
        /// TELID_SEARCH.
        /// </summary>
        public const string OPEN_PORT = "OPEN_PORT";
        public const string READER_CHECK = "READER_CHECK";

        public const string SEARCH = "TELID_SEARCH";
        public const string READ_PRODUCT_INFO = "TELID_PRODUCT_INFO";
        public const string SET_TELID_EEPROM_ADDRESS = "TELID_EEPROM_ADDR_SET";
        public const string TELID_READ_SENSOR_PARAMETERS = "TELID_SENSOR";
        public const string TELID_READ_GENERAL = "TELID_GENERAL";
        public const string TELID_READ_STATE = "TELID_STATE";
        /// <summary>
        /// The trailing dots belong to the value.
        /// </summary>
        public const string DECODING = "DECODING...";
        public const string SET_SLEEP = "TELID SET_SLEEP";
        public const string TELIDnfc_RESTARTING = "TELID.nfc RESTARTING";
        public const string TELIDnfc_AUTHENTICATING = "TELID.nfc AUTHENTICATING";

        public const string TELID_WRITE_REMARKS = "TELID WRITE_REMARKS";
        public const string TELID_WRITE_GENERAL = "TELID WRITE_GENERAL";
        public const string TELID_WRITE_NEW_PROGRAM_PARAMETERS = "TELID WRITE_NEW_PARAMETERS";
        public const string TELID_CHECK_STATE_AFTER_PROGRAM = "TELID CHECK_PROGRAMMED OK";
    }
}
