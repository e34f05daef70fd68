// Stand-in for an iID RFID reader on TCP with one TELID (TELID001 memory map) in its field.
// It is no reader: it answers the frames InterfaceControl sends to a TCP reader (the text frame of ProtocolCheckUdp
// around a PCAN frame around the iID3000 command) for the reader ID, auto-off, LED, the reader's EEPROM reads, the
// TELID search, the product-info reads and the 64/128-byte block reads and writes. Any other command gets an error
// status. Its EEPROM is blank: it carries no activation.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using caltatra.DevTools;
using caltatra.DevTools.Communication.Protocols;
using caltatra.DevTools.Converter;
using TELIDProtocol;

namespace ReaderStandIn
{
    public class StandInReader
    {
        #region Fields
        private const byte StatusOk = 0x00;
        private const byte StatusError = 0x26;
        private const byte ReaderID_Low = 0x39, ReaderID_Middle = 0x30, ReaderID_High = 0x00;

        private readonly TcpListener m_listener;
        private readonly MemContents m_telid;
        private readonly Dictionary<int, byte[]> m_blocks = new Dictionary<int, byte[]>();
        private readonly byte[] m_eeprom = new byte[0x100];
        private volatile bool m_stop;
        #endregion

        public int Port => ((IPEndPoint)m_listener.LocalEndpoint).Port;

        /// <param name="_port">0: any free port</param>
        public StandInReader(int _port, MemContents _telid)
        {
            m_telid = _telid;
            foreach (MemContents.BlockInfo block in _telid.BlockList)
            {
                m_blocks[block.Address] = block.Data.Count > 0 ? block.Data.ToArray() : HEXString.ToByteArray(block.DataHex);
            }
            m_listener = new TcpListener(IPAddress.Loopback, _port);
            m_listener.Start();
            new Thread(Listen) { IsBackground = true, Name = "ReaderStandIn" }.Start();
        }

        public void Stop()
        {
            m_stop = true;
            m_listener.Stop();
        }

        private void Listen()
        {
            while (!m_stop)
            {
                try
                {
                    TcpClient client = m_listener.AcceptTcpClient();
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
                catch (SocketException) { return; }
                catch (ObjectDisposedException) { return; }
            }
        }

        /// <summary>
        /// One text frame up to '\r' in, one out.
        /// </summary>
        private void Serve(TcpClient _client)
        {
            using (_client)
            {
                NetworkStream stream = _client.GetStream();
                List<byte> received = new List<byte>();
                byte[] buffer = new byte[4096];
                int count;
                try
                {
                    while (!m_stop && (count = stream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        received.AddRange(new ArraySegment<byte>(buffer, 0, count));
                        int end;
                        while ((end = received.IndexOf((byte)'\r')) >= 0)
                        {
                            byte[] frame = received.GetRange(0, end + 1).ToArray();
                            received.RemoveRange(0, end + 1);
                            byte[] answer = Answer(frame);
                            stream.Write(answer, 0, answer.Length);
                        }
                    }
                }
                catch (System.IO.IOException) { }
            }
        }

        private byte[] Answer(byte[] _textFrame)
        {
            string[] fields = ASCII.FromByteArray(_textFrame).TrimEnd('\r').Split(';');
            byte[] pcan = HEXString.ToByteArray(fields[6]);
            byte[] command = ProtocolCheckPCan.GetCommandBytes(pcan);
            uint destination = (uint)(pcan[0] << 24 | pcan[1] << 16 | pcan[2] << 8 | pcan[3]);
            uint sender = (uint)(pcan[4] << 24 | pcan[5] << 16 | pcan[6] << 8 | pcan[7]);

            byte[] answer = command[0] == 0x01 ? Answer3000(command[1], new ArraySegment<byte>(command, 3, command[2]).ToArray())
                                                : AnswerV4Error(command[1]);
            return ProtocolCommands.getUdpCommand(fields[1], fields[0], fields[3], fields[2], fields[4], ProtocolCommands.getPCanCommand(sender, destination, answer));
        }

        private byte[] Answer3000(byte _cmd, byte[] _params)
        {
            int serial = int.Parse(m_telid.TELIDSerNumStr);
            switch (_cmd)
            {
                case 0xF6: // reader ID: ID (LSB first), HW config, HW index, FW config, FW index, 3-byte ID flag
                    return Frame3000(StatusOk, ReaderID_Low, ReaderID_Middle, ReaderID_High, 0x01, 0x00, 0x01, 0x00, 0x80);
                case 0xF4: // LED
                case 0xF5: // auto-off
                    return Frame3000(StatusOk);
                case 0xFA: // reader EEPROM, one byte
                    return Frame3000(StatusOk, m_eeprom[_params[0]]);
                case 0xE3: // reader EEPROM, n bytes from a 3-byte address
                    return Frame3000(StatusOk, new ArraySegment<byte>(m_eeprom, _params[2], _params[3]).ToArray());
                case 0xA1: // TELID search: serial number, MSB first
                    return Frame3000(StatusOk, (byte)(serial >> 16), (byte)(serial >> 8), (byte)serial);
                case 0xA3 when _params[0] == 0x02: // product code, version, sub-version
                    return Frame3000(StatusOk, m_telid.TELID_PC, m_telid.TELID_VC, m_telid.TELID_SVC);
                case 0xA3 when _params[0] == 0x08: // option bits
                    return Frame3000(StatusOk, 0x00, 0x00, 0x00);
                case 0xDF: // read 64-byte block
                    return ReadBlock(_params[0] << 8 | _params[1], 64);
                case 0xDB: // read 128-byte block
                    return ReadBlock(_params[0] << 16 | _params[1] << 8 | _params[2], 128);
                case 0xDE: // write 64-byte block
                    return WriteBlock(_params[0] << 8 | _params[1], new ArraySegment<byte>(_params, 2, 64).ToArray(), 0);
                case 0xDA: // write 128-byte block: the TELID keeps the block number and ID in front
                    return WriteBlock(_params[0] << 16 | _params[1] << 8 | _params[2], new ArraySegment<byte>(_params, 3, 128).ToArray(), 3);
                default:
                    return Frame3000(StatusError);
            }
        }

        private byte[] ReadBlock(int _address, int _size)
        {
            lock (m_blocks)
            {
                if (!m_blocks.TryGetValue(_address, out byte[] block))
                {
                    block = new byte[_size];
                    if (_size == 128) { block[0] = (byte)(_address >> 8); block[1] = (byte)_address; }
                }
                return Frame3000(StatusOk, block);
            }
        }

        private byte[] WriteBlock(int _address, byte[] _data, int _keep)
        {
            lock (m_blocks)
            {
                byte[] block = m_blocks.TryGetValue(_address, out byte[] old) ? old : new byte[_data.Length];
                Array.Copy(_data, _keep, block, _keep, _data.Length - _keep);
                m_blocks[_address] = block;
            }
            return Frame3000(StatusOk);
        }

        private static byte[] Frame3000(byte _status, params byte[] _data)
        {
            List<byte> frame = new List<byte> { 0x01, _status, (byte)_data.Length };
            frame.AddRange(_data);
            frame.AddRange(Checksum.GetCRC16(frame.ToArray()));
            return frame.ToArray();
        }

        /// <summary>
        /// iIDv4 commands (UHF and TELID.pro) find no tag here: the error status with the request's sequence number.
        /// </summary>
        private static byte[] AnswerV4Error(byte _seq)
        {
            List<byte> frame = new List<byte> { 0x02, _seq, 0x00, 0x03, StatusError };
            frame.AddRange(Checksum.GetCRC16(frame.ToArray()));
            return frame.ToArray();
        }
    }
}
