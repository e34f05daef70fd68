namespace TELIDProtocol.TELID
{
    /// <summary>
    /// Provides an enumeration of available battery states of TELID tags.
    /// </summary>
    public enum BatteryState
    {
        /// <summary>
        /// Battery state is unknown.
        /// </summary>
        UNKNOWN = 0,

        /// <summary>
        /// Battery has full capacity.
        /// </summary>
        PERFECT = 1,

        /// <summary>
        /// No remarkable loss of the capacity of the battery.
        /// </summary>
        OK = 2,

        /// <summary>
        /// Battery is empty.
        /// </summary>
        EMTPY = 3
    }
}
