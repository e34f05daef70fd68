/*
 * Enumerates response types; UNKNOWN is zero, so an unset value defaults to it.
 */
namespace TELIDProtocol.TELID
{
    public enum TELIDnfcResponseType
    {
        UNKNOWN = 0,
        /// <summary>
        /// Later members count up implicitly: GET_VERSION is 1, SET_REMARKS is 7.
        /// </summary>
        GET_VERSION,
        GET_MEASUREMENTS,
        GET_SHOCK_EVENTS,
        GET_CONFIG,
        SET_CONFIG,
        STOP_MEASURE,
        SET_REMARKS
    }
}
