/*
 * Presents a UDP socket as a BASESerialPort with fixed serial values and ignored assignments. Open
 * binds a new UdpClient to the local endpoint or port. Write sends each call as one datagram to
 * the fixed remote endpoint. Read takes datagram data from whatever arrives on the bound socket.
 */
using System.IO.Ports;
using System.Net;
using System.Net.Sockets;

namespace caltatra.DevTools.Communication.SerialPort
{
    public class UDPSerialPort : BASESerialPort
    {
        private UdpClient m_udpClient;
        private readonly IPEndPoint m_localEndPoint;
        private readonly int m_LocalPort;
        private readonly IPEndPoint m_remoteEndPoint;

        public UdpClient UdpClient => m_udpClient;

        public override int BytesToRead => m_udpClient != null && m_udpClient.Client != null ? m_udpClient.Client.Available : 0;

        /// <summary>
        /// Open only means that a client object exists, because UDP has no connection to check.
        /// </summary>
        public override bool IsOpen => m_udpClient != null;

        public override string PortName { get { return "UDP"; } set { } }

        public override int BaudRate { get { return 0; } set { } }

        public override Parity Parity { get { return Parity.None; } set { } }

        public override int DataBits { get { return 0; } set { } }

        public override StopBits StopBits { get { return StopBits.None; } set { } }

        public override Handshake Handshake { get { return Handshake.None; } set { } }

        public override int ReadTimeout { get { return 0; } set { } }

        public override int WriteTimeout { get { return 0; } set { } }

        public override bool DtrEnable { get { return false; } set { } }

        public override bool RtsEnable { get { return false; } set { } }

        public UDPSerialPort(int _localPort, IPEndPoint _remoteEndPoint)
        {
            m_LocalPort = _localPort; m_remoteEndPoint = _remoteEndPoint;
        }

        public UDPSerialPort(IPEndPoint _localEndPoint, IPEndPoint _remoteEndPoint)
        {
            m_LocalPort = _localEndPoint.Port;
            m_localEndPoint = _localEndPoint;
            m_remoteEndPoint = _remoteEndPoint;
        }

        /// <summary>
        /// A full local endpoint takes precedence. Otherwise the client binds on the given port
        /// number alone.
        /// </summary>
        public override void Open()
        {
            if (m_localEndPoint != null)
            {
                m_udpClient = new UdpClient(m_localEndPoint);
            }
            else
            {
                m_udpClient = new UdpClient(m_LocalPort);
            }
        }

        public override void Close()
        {
            m_udpClient?.Close();
            m_udpClient = null;
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            // Socket.Receive blocks until a datagram arrives. The sender is not checked against
            // the remote endpoint.
            return m_udpClient.Client.Receive(buffer, offset, count, SocketFlags.None);
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            // Each call sends one datagram to the remote endpoint given at construction.
            m_udpClient.Client.SendTo(buffer, offset, count, SocketFlags.None, m_remoteEndPoint);
        }
    }
}
