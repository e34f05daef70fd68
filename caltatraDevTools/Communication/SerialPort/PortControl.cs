/*
 * Wraps one BASESerialPort implementation that is chosen at construction: COM or USB from a flag,
 * or UDP, TCP, USB, I2C or COM from ReaderConnectionSettings. Callers open and close the port,
 * send whole arrays and pull received bytes through several ReceiveData overloads. These report
 * "closed", "nothing waiting" and "error" through null, a one-byte array or false, not through
 * exceptions. After Open, the port gets fixed line settings (8 data bits, no parity, one stop bit,
 * 500 ms timeouts), and DTR/RTS are raised for COM and USB ports.
 */
using System;
using System.IO.Ports;
using System.Net;

namespace caltatra.DevTools.Communication.SerialPort
{
    public class PortControl
    {
        private readonly BASESerialPort m_serialPort;
        public BASESerialPort SerialPortInstance => m_serialPort;

        // --------------------------------------------------------------------
        // Constructor : "Use COM"
        // --------------------------------------------------------------------
        public PortControl(bool _isUSB)
        {
            // This constructor sets no line settings. OpenPort(string, int) applies them.
            if (!_isUSB)
            {
                m_serialPort = new COMSerialPort();
            }
            else
            {
                m_serialPort = new USBSerialPort();
            }
        }

        public PortControl(ReaderConnectionSettings _rcSettings)
        {
            // An empty LocalIpAddr gives a UDP port bound only by port number. Otherwise it is
            // bound to the parsed local address. IPAddress.Parse throws on malformed text.
            if (_rcSettings.IsUdpReader)
            {
                if (string.IsNullOrEmpty(_rcSettings.LocalIpAddr))
                {
                    m_serialPort = new UDPSerialPort(_rcSettings.LocalPort, new IPEndPoint(IPAddress.Parse(_rcSettings.RemoteIpAddr), _rcSettings.RemotePort));
                }
                else
                {
                    m_serialPort = new UDPSerialPort(new IPEndPoint(IPAddress.Parse(_rcSettings.LocalIpAddr), _rcSettings.LocalPort), new IPEndPoint(IPAddress.Parse(_rcSettings.RemoteIpAddr), _rcSettings.RemotePort));
                }
            }

            // Checked after UDP, so when both flags are set the TCP port replaces the UDP one.
            if (_rcSettings.IsTcpReader)
            {
                if (string.IsNullOrEmpty(_rcSettings.LocalIpAddr))
                {
                    m_serialPort = new TCPSerialPort(new IPEndPoint(IPAddress.Parse(_rcSettings.RemoteIpAddr), _rcSettings.RemotePort));
                }
                else
                {
                    m_serialPort = new TCPSerialPort(new IPEndPoint(IPAddress.Parse(_rcSettings.LocalIpAddr), _rcSettings.LocalPort), new IPEndPoint(IPAddress.Parse(_rcSettings.RemoteIpAddr), _rcSettings.RemotePort));
                }
            }

            // Only non-network ports reach this branch and get the default line settings below.
            // UDP and TCP ports keep their fixed values.
            if (m_serialPort == null)
            {
                if (_rcSettings.PortType == (byte)ReaderConnectionSettings.PORT_TYPE.USB_IN_FULL)
                {
                    m_serialPort = new USBSerialPort();
                }
                else if (_rcSettings.PortType == (byte)ReaderConnectionSettings.PORT_TYPE.I2C)
                {
                    m_serialPort = new I2CSerialPort();
                }
                else
                {
                    // The COM port name is the prefix concatenated with the number, for example
                    // "COM" and 3 give "COM3".
                    m_serialPort = new COMSerialPort { PortName = _rcSettings.PortPrefix + _rcSettings.PortNumber };
                }

                m_serialPort.BaudRate = (int)_rcSettings.Baudrate;
                m_serialPort.Parity = Parity.None;
                m_serialPort.DataBits = 8;
                m_serialPort.StopBits = StopBits.One;
                m_serialPort.Handshake = Handshake.None;
                m_serialPort.ReadTimeout = 500;
                m_serialPort.WriteTimeout = 500;
                m_serialPort.DtrEnable = false;
                m_serialPort.RtsEnable = false;
            }
        }

        // --------------------------------------------------------------------
        ~PortControl()
        {
            // The finalizer closes a port left open. ClosePort swallows exceptions, so
            // finalization does not throw.
            if (IsOpen)
            {
                ClosePort();
            }
        }

        public bool IsOpen => m_serialPort.IsOpen;

        public int Baudrate
        {
            get
            {
                return m_serialPort.BaudRate;
            }

            set
            {
                m_serialPort.BaudRate = value;
            }
        }
        public bool DtrEnable
        {
            get { return m_serialPort.DtrEnable; }
            set { m_serialPort.DtrEnable = value; }
        }

        public bool RtsEnable
        {
            get { return m_serialPort.RtsEnable; }
            set { m_serialPort.RtsEnable = value; }
        }
        /// <summary>
        /// Returns the bound local endpoint only for a connected TCP port, and null in every other
        /// case.
        /// </summary>
        public IPEndPoint TcpLocalEndPoint
        {
            get
            {
                if (m_serialPort is TCPSerialPort && m_serialPort.IsOpen)
                {
                    return ((TCPSerialPort)m_serialPort).TcpClient.Client.LocalEndPoint as IPEndPoint;
                }

                return null;
            }
        }

        // ********************************************
        public void ClosePort()
        {
            try
            {
                if (m_serialPort.IsOpen)
                {
                    // DTR is dropped before closing, and any exception from either step is
                    // ignored.
                    m_serialPort.DtrEnable = false;
                    m_serialPort.Close();
                }
            }
            catch { }
        }

        // ********************************************
        /// <summary>
        /// Routines zum Öffnen eines Ports
        /// </summary>
        /// <param name="_portName">Name des Ports</param>
        /// <param name="_baudrate">Baudrate</param>
        /// <returns>TRUE : Port ist geöffnet</returns>
        public bool OpenPort(string _portName, int _baudrate)
        {
            // Settings go onto the port object before Open, and each implementation decides
            // whether to use them.
            m_serialPort.PortName = _portName;
            m_serialPort.BaudRate = _baudrate;
            m_serialPort.Parity = Parity.None;
            m_serialPort.DataBits = 8;
            m_serialPort.StopBits = StopBits.One;
            m_serialPort.Handshake = Handshake.None;
            m_serialPort.ReadTimeout = 500;
            m_serialPort.WriteTimeout = 500;
            m_serialPort.DtrEnable = false;
            m_serialPort.RtsEnable = false;

            try
            {
                // The handshake lines are raised only after a successful Open: DTR for COM ports,
                // and RTS and DTR for USB ports.
                m_serialPort.Open();
                if (m_serialPort is COMSerialPort)
                {
                    m_serialPort.DtrEnable = true;
                }

                if (m_serialPort is USBSerialPort)
                {
                    m_serialPort.RtsEnable = true;
                    m_serialPort.DtrEnable = true;
                }
            }
            catch
            {
                return false;
            }

            // The result comes from IsOpen, because an implementation can fail to open without
            // throwing.
            return IsOpen;
        }

        public bool OpenPort()
        {
            // Calling it again on an open port does nothing and reports success.
            if (IsOpen)
            {
                return true;
            }

            try
            {
                m_serialPort.Open();
                if (m_serialPort is COMSerialPort)
                {
                    m_serialPort.DtrEnable = true;
                }

                if (m_serialPort is USBSerialPort)
                {
                    m_serialPort.RtsEnable = true;
                    m_serialPort.DtrEnable = true;
                }
            }
            catch
            {
                return false;
            }

            return IsOpen;
        }

        /// <summary>
        /// Daten vom COM-Port empfangen
        /// </summary>
        /// <returns>Byte-Array vom Empfang</returns>
        public byte[] ReceiveData(ref int _bytesRead)
        {
            // Returns a one-byte array when the port is closed or Read throws, and null when the
            // port is missing or nothing is waiting. Only a real buffer comes with a nonzero
            // _bytesRead.
            _bytesRead = 0;

            if (m_serialPort != null)
            {
                if (!m_serialPort.IsOpen)
                {
                    return new byte[1];
                }

                // Sized from a snapshot of BytesToRead. Read may fill fewer bytes, so the caller
                // must use _bytesRead, not the array length.
                byte[] buffer = new byte[m_serialPort.BytesToRead];
                if (buffer.Length == 0)
                {
                    return null;
                }
                try
                {
                    _bytesRead = m_serialPort.Read(buffer, 0, buffer.Length);
                }
                catch
                {
                    return new byte[1];
                }
                return buffer;
            }
            return null;
        }

        public byte[] ReceiveData()
        {
            int t_bytesRead = 0;
            return ReceiveData(ref t_bytesRead);
        }

        /// <summary>
        /// Returns data only when at least _bytesToRead bytes are already queued. With 3 queued and
        /// 5 asked, it returns null and reads nothing.
        /// </summary>
        public byte[] ReceiveData(int _bytesToRead, out int _bytesRead)
        {
            byte[] ret;

            _bytesRead = 0;

            if (m_serialPort != null)
            {
                if (!m_serialPort.IsOpen)
                {
                    return null;
                }

                if (_bytesToRead < 0)
                {
                    return null;
                }

                if (m_serialPort.BytesToRead < _bytesToRead)
                {
                    return null;
                }

                byte[] buffer = new byte[_bytesToRead];
                // A request for zero bytes returns null.
                if (buffer.Length == 0)
                {
                    return null;
                }
                try
                {
                    _bytesRead = m_serialPort.Read(buffer, 0, buffer.Length);
                    ret = buffer;
                }
                catch
                {
                    ret = null;
                }
            }
            else
            {
                return null;
            }

            return ret;
        }

        /// <summary>
        /// Empfangenes Byte holen
        /// </summary>
        public bool ReceiveByte(out byte _bRead)
        {
            _bRead = 0;
            if (m_serialPort != null)
            {
                if (!m_serialPort.IsOpen)
                {
                    return false;
                }

                // Returns false without blocking when nothing is queued. Otherwise it takes one
                // byte.
                if (m_serialPort.BytesToRead > 0)
                {
                    byte[] buffer = new byte[1];
                    try
                    {
                        m_serialPort.Read(buffer, 0, 1);
                    }
                    catch
                    {
                        return false;
                    }

                    _bRead = buffer[0];
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns false when the port is missing, closed or the write throws. For an I2C port a
        /// successful send also starts collection of the reply.
        /// </summary>
        public bool SendData(byte[] _data)
        {
            if (m_serialPort != null)
            {
                if (!m_serialPort.IsOpen)
                {
                    return false;
                }

                try
                {
                    m_serialPort.Write(_data, 0, _data.Length);
                }
                catch
                {
                    return false;
                }
                return true;
            }
            return false;
        }
        // ********************************************
        public void ClearBuffer()
        {
            // Reads and discards everything queued at the moment of the call.
            int i = 0;
            ReceiveData(ref i);
        }

        public int BytesToRead => m_serialPort.BytesToRead;
    }
}
