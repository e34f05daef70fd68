namespace caltatra.DevTools.Communication.InterfaceControl
{
    /// <summary>
    /// ID-Reader State.
    /// </summary>
    public enum ReaderState
    {
        /// <summary>
        /// A valid Reader is connected.
        /// </summary>
        READER_CONNECTED,
        /// <summary>
        /// A valid Reader is not connected.
        /// </summary>
        READER_DISCONNECTED,
        /// <summary>
        /// Current port is not valid.
        /// </summary>
        PORT_NOT_VALID,
        /// <summary>
        /// There was an error on the last command.
        /// </summary>
        ERROR
    }
}
