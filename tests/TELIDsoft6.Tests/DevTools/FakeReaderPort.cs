using System;
using System.Collections.Generic;
using System.Reflection;
using caltatra.DevTools;
using caltatra.DevTools.Communication.SerialPort;

namespace TELIDsoft6.Tests.DevTools
{
    /// <summary>
    /// A serial port with an iID3000 reader behind it: answers each request frame 01 [cmd] [len] [params] [CRC]
    /// through <see cref="Answer"/>, with 01 [status] [len] [data] [CRC].
    /// </summary>
    internal class FakeReaderPort : BASESerialPort
    {
        private readonly List<byte> m_toRead = new List<byte>();
        private bool m_open;

        /// <summary>
        /// Command byte and parameters to status and answer data.
        /// </summary>
        public Func<byte, byte[], (byte, byte[])> Answer;

        /// <summary>
        /// Shares the reply queue and its lock with Read and Write.
        /// </summary>
        public override int BytesToRead { get { lock (m_toRead) { return m_toRead.Count; } } }
        public override bool IsOpen => m_open;

        public override void Open() { m_open = true; }
        public override void Close() { m_open = false; }

        /// <summary>
        /// Returns only what is queued, and 0 when nothing is. It never blocks.
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count)
        {
            lock (m_toRead)
            {
                count = Math.Min(count, m_toRead.Count);
                m_toRead.CopyTo(0, buffer, offset, count);
                m_toRead.RemoveRange(0, count);
                return count;
            }
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            // Each Write must carry one whole request frame. Byte offset+2 gives the parameter
            // count, and the request CRC is not checked.
            byte[] parameters = new byte[buffer[offset + 2]];
            Array.Copy(buffer, offset + 3, parameters, 0, parameters.Length);
            (byte status, byte[] data) = Answer(buffer[offset + 1], parameters);

            // The reply is built as 01, status, length, data, then a CRC-16 over those bytes.
            // Answer must be set before the first Write.
            List<byte> frame = new List<byte> { 0x01, status, (byte)data.Length };
            frame.AddRange(data);
            frame.AddRange(Checksum.GetCRC16(frame.ToArray()));
            lock (m_toRead) { m_toRead.AddRange(frame); }
        }

        /// <summary>
        /// Puts this port in place of the one the PortControl made from its settings.
        /// </summary>
        public void PlugInto(PortControl _portControl)
        {
            // Sets the private field by name. If m_serialPort is renamed, GetField returns null
            // and this line throws.
            typeof(PortControl).GetField("m_serialPort", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(_portControl, this);
        }
    }
}
