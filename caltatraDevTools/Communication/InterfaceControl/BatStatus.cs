namespace caltatra.DevTools.Communication.InterfaceControl
{
    /// <summary>
    /// Battery Status for caltatra readers
    /// </summary>
    public enum BatStatus
    {
        /// <summary>
        /// Battery cannot be monitored
        /// </summary>
        UNKNOWN = 0x0000,
        /// <summary>
        /// No battery status was read (the reader gives none)
        /// </summary>
        NOSUPPORT = UNKNOWN,
        /// <summary>
        /// Battery OK, using device without battery
        /// </summary>
        PERFECT = 0x0001,
        /// <summary>
        /// Good battery status
        /// </summary>
        GOOD = 0x0002,
        /// <summary>
        /// Medium battery status
        /// </summary>
        MEDIUM = 0x0003,
        /// <summary>
        /// Low battery status
        /// </summary>
        LOW = 0x0004,
    }
}
