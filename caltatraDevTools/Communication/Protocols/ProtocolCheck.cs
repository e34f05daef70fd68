using System.Collections.Generic;
using caltatra.DevTools.Communication.InterfaceControl;

namespace caltatra.DevTools.Communication.Protocols
{
    /// <summary>
    /// Answers of a reader on a serial line (COM, USB, I2C):
    /// iID2000/iID3000 frame 01 [status] [len] [data] [CRC16], iIDv4 frame 02 [seq] [lenH lenL] [status] [data] [CRC16],
    /// where the v4 length counts everything behind it.
    /// </summary>
    public static class ProtocolCheck
    {
        #region Fields
        private const byte SOF_3000 = 0x01;
        private const byte SOF_V4 = 0x02;

        /// <summary>
        /// The number is static and shared by every caller, so GetAnswer lets only the answer to
        /// the latest numbered request of any line pass.
        /// </summary>
        private static readonly object m_seqLock = new object();
        /// <summary>
        /// Sequence number of the last iIDv4 request; its answer carries the same.
        /// </summary>
        private static byte m_seqNum = 0x44;
        #endregion

        #region "Command Check"
        /// <summary>
        /// The first complete and valid answer frame in the received bytes, null while there is none.
        /// </summary>
        /// <param name="answerIsEcho">nothing was sent (receive only): the sequence number is not checked</param>
        /// <param name="echoInAnswer">the line echoes the request: the first frame received is skipped</param>
        public static byte[] GetAnswer(byte[] _data, bool answerIsEcho, bool echoInAnswer)
        {
            if (_data == null) { return null; }

            bool echoSkipped = !echoInAnswer;
            int start = 0;
            while (start < _data.Length)
            {
                int length = GetFrameLength(_data, start);
                if (length == 0) { start++; continue; }           // no frame starts here
                // If a frame's bytes have not all arrived, the scan ends here; nothing behind it
                // is searched until more bytes come.
                if (length < 0) { return null; }                   // not complete yet

                byte[] frame = new byte[length];
                System.Array.Copy(_data, start, frame, 0, length);
                // A frame counts as valid when the CRC over all its bytes, its own CRC included,
                // is zero.
                byte[] crc = Checksum.GetCRC16(frame);
                // Moving on by a single byte keeps a false start byte in noise from hiding a frame
                // that begins inside it.
                if (crc[0] != 0 || crc[1] != 0) { start++; continue; }

                // The first valid frame is taken as the echo, whatever its type or sequence
                // number.
                if (!echoSkipped)
                {
                    echoSkipped = true;
                    start += length;
                    continue;
                }
                if (frame[0] == SOF_V4 && !answerIsEcho)
                {
                    lock (m_seqLock)
                    {
                        if (frame[1] != m_seqNum) { start += length; continue; }   // answer of an earlier request
                    }
                }
                return frame;
            }
            return null;
        }

        /// <summary>
        /// The data of an answer frame (without status and CRC).
        /// </summary>
        /// <param name="answerContainsEcho">the bytes start with the echo of the request: its frame is skipped</param>
        public static byte[] GetDataInAnswer(byte[] _answer, bool answerContainsEcho)
        {
            int start = 0;
            if (answerContainsEcho)
            {
                int echoLength = GetFrameLength(_answer, 0);
                // The echo is skipped only when bytes follow it; a lone frame is read as the
                // answer itself.
                if (echoLength > 0 && echoLength < _answer.Length) { start = echoLength; }
            }

            int length = GetFrameLength(_answer, start);
            if (length <= 0) { return null; }

            // The header is 01 status len (3 bytes) or 02 seq lenH lenL status (5 bytes), and 2
            // CRC bytes end the frame. E.g. 02 44 00 05 00 AA BB c c: length 9, data at 5, 9-2-5 =
            // 2 bytes.
            int dataStart = _answer[start] == SOF_3000 ? start + 3 : start + 5;
            int dataLength = start + length - 2 - dataStart;
            if (dataLength <= 0) { return null; }

            byte[] data = new byte[dataLength];
            System.Array.Copy(_answer, dataStart, data, 0, dataLength);
            return data;
        }

        /// <summary>
        /// The status byte of an answer frame (0 = OK), 255 when it is none.
        /// </summary>
        public static int GetResultInAnswer(byte[] _answer)
        {
            // 5 and 7 bytes are the smallest frames, a header plus CRC with no data.
            if (_answer == null || _answer.Length < 5) { return 255; }
            if (_answer[0] == SOF_3000) { return _answer[1]; }
            if (_answer[0] == SOF_V4 && _answer.Length >= 7) { return _answer[4]; }
            return 255;
        }

        /// <summary>
        /// Bytes of the frame starting at <paramref name="_start"/>: 0 if none starts there, -1 if it is not complete yet.
        /// </summary>
        private static int GetFrameLength(byte[] _data, int _start)
        {
            int available = _data.Length - _start;
            switch (_data[_start])
            {
                case SOF_3000:
                    if (available < 3) { return -1; }
                    // 3 header bytes, the data, then 2 CRC bytes: a length byte of 2 gives 7.
                    return available >= 3 + _data[_start + 2] + 2 ? 3 + _data[_start + 2] + 2 : -1;
                case SOF_V4:
                    if (available < 4) { return -1; }
                    int length = 4 + _data[_start + 2] * 256 + _data[_start + 3];
                    // A frame this short cannot hold seq, length, status and CRC, so no frame
                    // starts here and the scan moves on.
                    if (length < 7) { return 0; }
                    return available >= length ? length : -1;
                default:
                    return 0;
            }
        }
        #endregion

        #region "Modification of a cmd"
        public static void IncrementSeqNum(Command _cmd)
        {
            IncrementSeqNum(_cmd.Bytes);
        }

        /// <summary>
        /// Gives an iIDv4 request the next sequence number and its new CRC; other frames have none.
        /// </summary>
        public static void IncrementSeqNum(List<byte> _cmdBytes)
        {
            if (_cmdBytes == null || _cmdBytes.Count < 7 || _cmdBytes[0] != SOF_V4) { return; }

            lock (m_seqLock)
            {
                m_seqNum++;
                _cmdBytes[1] = m_seqNum;
            }
            // The sequence byte changed, so the old CRC is dropped and a new one is computed over
            // the rest and appended.
            _cmdBytes.RemoveRange(_cmdBytes.Count - 2, 2);
            _cmdBytes.AddRange(Checksum.GetCRC16(_cmdBytes.ToArray()));
        }
        #endregion
    }
}
