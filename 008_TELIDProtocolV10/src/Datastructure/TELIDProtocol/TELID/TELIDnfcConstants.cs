namespace TELIDProtocol.TELID
{
    public class TELIDnfcConstants
    {
        public const string
                //usually used as NDEF external type
                NdefExternT3x2nfc = "caltatra.de:25SQCMICSN"
        ;
    }
}
