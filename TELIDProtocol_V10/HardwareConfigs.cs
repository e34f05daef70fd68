namespace TELIDProtocol
{
    /// <summary>
    /// ID of the used hardware configuration.
    /// </summary>
    public static class HardwareConfigs
    {
        /// <summary>
        /// HF 13.56 MHz Reader
        /// </summary>
        public const byte POCKETwork = 0xA8;

        /// <summary>
        /// HF 13.56 MHz Reader
        /// </summary>
        public const byte PENmini700 = 0xAA;

        /// <summary>
        /// HF 13.56 MHz Reader
        /// </summary>
        public const byte IND_0906 = 0xAB;

        /// <summary>
        /// HF 13.56 MHz Reader
        /// </summary>
        public const byte UNI13_700 = 0xAD;

        /// <summary>
        /// HF 13.56 MHz Reader
        /// </summary>
        public const byte M30_HEAD_700 = 0xAE;

        /// <summary>
        /// HF 13.56 MHz Reader
        /// </summary>
        public const byte M18_HEAD_700 = 0xB0;

        /// <summary>
        /// HF 13.56 MHz Reader
        /// </summary>
        public const byte DESKTOPsmart700 = 0xB6;

        /// <summary>
        /// UHF 868 MHz Reader
        /// </summary>
        public const byte PENsolid_UHF = 0xB8;

        /// <summary>
        /// HF 13.56 MHz Reader
        /// </summary>
        public const byte PENsolid_HF = 0xB9;

        /// <summary>
        /// HF 13.56 MHz Reader
        /// </summary>
        public const byte U70 = 0xBF;

        /// <summary>
        /// Reader for NFC (13.56 MHz) transponders
        /// </summary>
        public const byte ITG500_BM = 0xC2;
        /// <summary>
        /// Hardware configuration ID 0xC3, one above ITG500_BM. Since it is a const, its value is
        /// copied into calling assemblies at compile time, so changing it requires those assemblies
        /// to be rebuilt.
        /// </summary>
        public const byte ITG500_BML = 0xC3;

        /// <summary>
        /// UHF 868 Reader
        /// </summary>
        public const byte INDpro8_UHF = 0xC8;

        /// <summary>
        /// UHF 868 MHz Reader
        /// </summary>
        public const byte POCKETwork_2017 = 0xCA;
        /// <summary>
        /// Hardware configuration ID 0xCB, separate from IND_0906 (0xAB). Each ID in this class
        /// must stay unique so that a configuration byte maps to only one name.
        /// </summary>
        public const byte IND_0906_2017 = 0xCB;

        /// <summary>
        /// HF 13.56 MHz Transponder
        /// </summary>
        public const byte M5580HF_700 = 0xCC;
    }
}
