namespace TELIDProtocol.TELID.MemMapNfc
{
    /// <summary>
    /// TELIDSensor memory map type.
    /// </summary>
    public enum HfNfc_ResponseType
    {
        /// <summary>
        /// Unknown type.
        /// </summary>
        UNKNOWN = 0,

        /// <summary>
        /// Get Version response.
        /// </summary>
        GET_VERSION = 1,

        /// <summary>
        /// Get measurements response.
        /// </summary>
        GET_MEASUREMENTS = 2,

        /// <summary>
        /// Get Shock Events response.
        /// </summary>
        GET_SHOCK_EVENTS = 3,

        /// <summary>
        /// Get Configuration response.
        /// </summary>
        GET_CONFIG = 4,

        /// <summary>
        /// Set Configuration response.
        /// </summary>
        SET_CONFIG = 5,

        /// <summary>
        /// Stop Action response.
        /// </summary>
        STOP_MEASURE = 6,

        /// <summary>
        /// Set Remarks response.
        /// </summary>
        SET_REMARKS = 7,

        /// <summary>
        /// Set Password response.
        /// </summary>
        SET_PWD = 8,
    }
}
