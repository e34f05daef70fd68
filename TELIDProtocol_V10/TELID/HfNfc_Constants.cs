namespace TELIDProtocol.TELID
{
    /// <summary>
    /// Constants shared by the NFC payload builders. DefaultPwdBytes is a static array that is not
    /// readonly, so writing its elements changes it for every later caller.
    /// </summary>
    public class HfNfc_Constants
    {
        public const string
                //usually used as NDEF external type
                NdefExternT3x2nfc = "caltatra.de:25SQCMICSN"
        ;

        /// <summary>
        /// Password of a password protected TELID.nfc (firmware 05 and later). It is not in the sources: four zero bytes, so a
        /// TELID.nfc protected with another password refuses start, stop and log read.
        /// </summary>
        public static byte[] DefaultPwdBytes = new byte[4];
    }
}
