namespace caltatra.DevTools.Communication.Protocols.iIDv4
{
    /// <summary>
    /// Status bytes of an iID answer that end a TELID search without a transponder.
    /// </summary>
    public enum Return_Byte
    {
        /// <summary>
        /// 0x26, 0x54 and 0x56 equal NO_TAG, READER_NO_TRANSPONDER_IN_FIELD and UHF_NO_TAG_FOUND.
        /// 0x24 has no member in eStateCmdResult.
        /// </summary>
        ENDING_BYTE_24 = 0x24,
        ENDING_BYTE_26 = 0x26,
        ENDING_BYTE_54 = 0x54,
        ENDING_BYTE_56 = 0x56
    }

    /// <summary>
    /// Results of a command (CommandResultEventArgs.Result).
    /// </summary>
    public enum eStateCmdResult : ushort
    {
        OPERATION_COMPLETE = 0x00,
        NO_TAG_SCAN_TO_RETRY = 0x5C,
        NO_TAG = 0x26,
        READER_NO_TRANSPONDER_IN_FIELD = 0x54,
        UHF_NO_TAG_FOUND = 0x56,
        /// <summary>
        /// The operation was stopped (InterfaceControl.CancelOperation, "STOPPED").
        /// </summary>
        DATA_NOT_WELLFORMED = 254,
        /// <summary>
        /// Cancelled after repeated errors.
        /// </summary>
        COMMAND_CANCELED = 255
    }
}
