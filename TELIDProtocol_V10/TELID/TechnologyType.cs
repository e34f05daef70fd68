namespace TELIDProtocol.TELID
{
    /// <summary>
    /// Provides an enumeration of available technology types of TELID tags.
    /// </summary>
    public enum TelidTechnologyType
    {
        /// <summary>
        /// Unknown technology type.
        /// </summary>
        UNKNOWN = 0,

        /// <summary>
        /// HF001 V1 technology.
        /// </summary>
        Hf001_v1 = 1,

        /// <summary>
        /// HF001 V2 technology
        /// </summary>
        Hf001_v2 = 2,

        /// <summary>
        /// UHF technology
        /// </summary>
        Uhf = 3,

        /// <summary>
        /// HF technology NFC
        /// </summary>
        Nfc = 4,

        /// <summary>
        /// HF Pro V2 technology
        /// </summary>
        HfPro = 5
    }
}
