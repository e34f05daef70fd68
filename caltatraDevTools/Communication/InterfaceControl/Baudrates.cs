namespace caltatra.DevTools.Communication.InterfaceControl
{
    /// <summary>
    /// Baudrate for COM port
    /// </summary>
    public struct Baudrates
    {
        /// <summary>
        /// Baudrate for COM port: 9600
        /// </summary>
        public const int Baud9600 = 9600;
        /// <summary>
        /// Baudrate for COM port: 57600
        /// </summary>
        public const int Baud57600 = 57600;
        /// <summary>
        /// Baudrate for COM port: 115200
        /// </summary>
        public const int Baud115200 = 0x1C200;
    }
}
