using System.IO.Ports;

namespace caltatra.DevTools.Communication.SerialPort
{
    /// <summary>
    /// A byte stream to the reader (COM, FTDI USB, I2C, TCP, UDP) as <see cref="PortControl"/> drives it.
    /// The settings are kept here; a port that has no use for one overrides it.
    /// </summary>
    public abstract class BASESerialPort
    {
        #region Properties
        /// <summary>
        /// The defaults are 115200 baud, 8N1, no handshake and 500 ms timeouts. A port that
        /// overrides only the setter still returns these from the getter.
        /// </summary>
        public virtual string PortName { get; set; } = "";
        public virtual int BaudRate { get; set; } = InterfaceControl.Baudrates.Baud115200;
        public virtual Parity Parity { get; set; } = Parity.None;
        public virtual int DataBits { get; set; } = 8;
        public virtual StopBits StopBits { get; set; } = StopBits.One;
        public virtual Handshake Handshake { get; set; } = Handshake.None;
        public virtual int ReadTimeout { get; set; } = 500;
        public virtual int WriteTimeout { get; set; } = 500;
        public virtual bool DtrEnable { get; set; }
        public virtual bool RtsEnable { get; set; }

        /// <summary>
        /// Bytes received and not read yet.
        /// </summary>
        public abstract int BytesToRead { get; }
        public abstract bool IsOpen { get; }
        #endregion

        #region Methods
        /// <summary>
        /// Open and Close may be called again on the same object. The read thread of I2CSerialPort
        /// depends on it.
        /// </summary>
        public abstract void Open();
        public abstract void Close();
        public abstract int Read(byte[] buffer, int offset, int count);
        public abstract void Write(byte[] buffer, int offset, int count);
        #endregion
    }
}
