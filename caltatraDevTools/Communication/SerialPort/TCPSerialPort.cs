/*
 * Presents a TCP client connection as a BASESerialPort. The serial properties return fixed values
 * and ignore assignments, and BytesToRead, Read and Write go straight to the connected socket.
 * Open connects to the remote endpoint, optionally from a fixed local endpoint. After a Close,
 * Open builds a new TcpClient because a closed client cannot reconnect.
 */
using System.IO.Ports;
using System.Net;
using System.Net.Sockets;

namespace caltatra.DevTools.Communication.SerialPort
{
    internal class TCPSerialPort : BASESerialPort
    {
        private TcpClient m_tcpClient;
        private readonly IPEndPoint m_remoteEndPoint;
        private readonly IPEndPoint m_localEndPoint;
        private bool m_closed;

        public TcpClient TcpClient => m_tcpClient;

        /// <summary>
        /// Reports the bytes the socket has buffered, or 0 when there is no client or socket.
        /// </summary>
        public override int BytesToRead => m_tcpClient != null && m_tcpClient.Client != null ? m_tcpClient.Client.Available : 0;

        public override bool IsOpen => m_tcpClient != null && m_tcpClient.Client != null && m_tcpClient.Client.Connected;

        public override string PortName { get { return "TCP"; } set { } }

        public override int BaudRate { get { return 0; } set { } }

        public override Parity Parity { get { return Parity.None; } set { } }

        public override int DataBits { get { return 0; } set { } }

        public override StopBits StopBits { get { return StopBits.None; } set { } }

        public override Handshake Handshake { get { return Handshake.None; } set { } }

        public override int ReadTimeout { get { return 0; } set { } }

        public override int WriteTimeout { get { return 0; } set { } }

        public override bool DtrEnable { get { return false; } set { } }

        public override bool RtsEnable { get { return false; } set { } }

        public TCPSerialPort(IPEndPoint _remoteEndPoint)
        {
            m_remoteEndPoint = _remoteEndPoint;
            m_tcpClient = new TcpClient();
        }

        public TCPSerialPort(IPEndPoint _localEndPoint, IPEndPoint _remoteEndPoint)
        {
            m_remoteEndPoint = _remoteEndPoint;
            m_localEndPoint = _localEndPoint;
            m_tcpClient = new TcpClient(_localEndPoint);
        }

        public override void Open()
        {
            // Close sets m_closed only when a connection was actually closed. Only then is a new
            // client built, with the same local endpoint if one was given.
            if (m_closed)
            {
                m_tcpClient = m_localEndPoint != null ? new TcpClient(m_localEndPoint) : new TcpClient();
                m_closed = false;
            }
            m_tcpClient.Connect(m_remoteEndPoint);
        }

        public override void Close()
        {
            // An unconnected client is neither closed nor marked, so the next Open reuses it.
            if (m_tcpClient != null && m_tcpClient.Client != null && m_tcpClient.Client.Connected)
            {
                m_tcpClient.Close();
                m_closed = true;
            }
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            // Socket.Receive blocks until data arrives and returns 0 when the peer has closed the
            // connection.
            return m_tcpClient.Client.Receive(buffer, offset, count, SocketFlags.None);
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            m_tcpClient.Client.Send(buffer, offset, count, SocketFlags.None);
        }
    }
}
