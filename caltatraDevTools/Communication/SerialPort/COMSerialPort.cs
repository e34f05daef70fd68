/*
 * Passes every setting and each read or write straight to a System.IO.Ports.SerialPort. The port
 * itself holds the values, so nothing is stored in the base class. Settings may be changed before
 * Open.
 */
using System.IO.Ports;

namespace caltatra.DevTools.Communication.SerialPort
{
    /// <summary>
    /// A reader on a COM (or Bluetooth) port, through System.IO.Ports.
    /// </summary>
    public class COMSerialPort : BASESerialPort
    {
        /// <summary>
        /// Starts with the same defaults as the base class: 115200 baud and 500 ms timeouts.
        /// </summary>
        private readonly System.IO.Ports.SerialPort m_port = new System.IO.Ports.SerialPort { BaudRate = InterfaceControl.Baudrates.Baud115200, ReadTimeout = 500, WriteTimeout = 500 };

        /// <summary>
        /// A null or empty name is ignored, and the previous port name stays.
        /// </summary>
        public override string PortName { get { return m_port.PortName; } set { if (!string.IsNullOrEmpty(value)) { m_port.PortName = value; } } }
        public override int BaudRate { get { return m_port.BaudRate; } set { m_port.BaudRate = value; } }
        public override Parity Parity { get { return m_port.Parity; } set { m_port.Parity = value; } }
        public override int DataBits { get { return m_port.DataBits; } set { m_port.DataBits = value; } }
        public override StopBits StopBits { get { return m_port.StopBits; } set { m_port.StopBits = value; } }
        public override Handshake Handshake { get { return m_port.Handshake; } set { m_port.Handshake = value; } }
        public override int ReadTimeout { get { return m_port.ReadTimeout; } set { m_port.ReadTimeout = value; } }
        public override int WriteTimeout { get { return m_port.WriteTimeout; } set { m_port.WriteTimeout = value; } }
        public override bool DtrEnable { get { return m_port.DtrEnable; } set { m_port.DtrEnable = value; } }
        public override bool RtsEnable { get { return m_port.RtsEnable; } set { m_port.RtsEnable = value; } }

        /// <summary>
        /// SerialPort.BytesToRead throws on a closed port, so a closed port reports 0 to the
        /// polling caller.
        /// </summary>
        public override int BytesToRead => m_port.IsOpen ? m_port.BytesToRead : 0;
        public override bool IsOpen => m_port.IsOpen;

        public override void Open()
        {
            m_port.Open();
        }

        public override void Close()
        {
            m_port.Close();
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            // SerialPort.Read throws a TimeoutException when no byte arrives within ReadTimeout.
            return m_port.Read(buffer, offset, count);
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            m_port.Write(buffer, offset, count);
        }
    }
}
