namespace caltatra.DevTools.Communication.Protocols
{
    /// <summary>
    /// Available Protocols
    /// </summary>
    public struct ProtocolValues
    {
        /// <summary>
        /// iID® 2000 protocol.
        /// </summary>
        public const int iID2000 = 0x00000002;
        /// <summary>
        /// iID® 3000 protocol.
        /// </summary>
        public const int iID3000 = 0x00000003;
        /// <summary>
        /// iID® ISC protocol v4
        /// </summary>
        public const int v4 = 0x00000004;
        /// <summary>
        /// CAEN Protocol: Access Control
        /// </summary>
        public const int CAEN = 0x00001001;
        /// <summary>
        /// LEGIC specific protocol.
        /// </summary>
        public const int LEGIC = 0x00001002;
    }
}
