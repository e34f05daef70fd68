namespace caltatra.DevTools.Communication.InterfaceControl
{
    /// <summary>
    /// This struct holds the command Names that are System Level commands.
    /// </summary>
    public struct TypicalCommandNames
    {
        /// <summary>
        /// "WAIT" is a special command name that is used just to wait a given time.
        /// </summary>
        public const string WAIT = "WAIT";

        /// <summary>
        /// "PORT OPEN" is a special command name that is used to open the COM port.
        /// </summary>
        public const string PORT_OPEN = "PORT OPEN";

        /// <summary>
        /// "PORT CLOSE" is a special command name that is used to close the COM port.
        /// </summary>
        public const string PORT_CLOSE = "PORT CLOSE";

        /// <summary>
        /// "REPEAT_ALL" is a special command name that is used to go back to the first command. Use carefully to avoid loops.
        /// </summary>
        public const string REPEAT_ALL = "REPEAT_ALL";

        /// <summary>
        /// "DISPOSE" is a special command name that is used to exit from the Stream and Dispose the Stream. This command is automatically added if no other is sent.
        /// </summary>
        public const string DISPOSE = "DISPOSE";

        /// <summary>
        /// "RECEIVE ONLY" is a special command name that is used to just wait for a data reception. This command is added by "ReceiveData" method.
        /// </summary>
        public const string RECEIVE_ONLY = "RECEIVE ONLY";
    }
}
