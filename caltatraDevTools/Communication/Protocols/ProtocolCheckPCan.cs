/*
 * Unwraps and rewrites reader frames that travel through a PCAN gateway. Incoming bytes are first
 * matched against the expected destination and sender address. The hex text behind the 8-byte
 * header is then decoded by GetCommandBytes and handed to ProtocolCheck, which finds the answer
 * frame, its status and its data. For an outgoing command, the embedded serial frame is decoded,
 * given a new sequence number and CRC by ProtocolCheck, and encoded back to hex text. The header
 * is rewritten separately.
 */
using System.Collections.Generic;
using caltatra.DevTools.Communication.InterfaceControl;

namespace caltatra.DevTools.Communication.Protocols
{
    /// <summary>
    /// Frames through a PCAN gateway: destination address (4 bytes, MSB first), sender address (4 bytes),
    /// then the serial frame as ASCII hexadecimal text (<see cref="ProtocolCommands.getPCanCommand"/>).
    /// </summary>
    public static class ProtocolCheckPCan
    {
        #region "Command Check"
        /// <summary>
        /// The serial answer frame inside a PCAN frame sent to <paramref name="_localPCanAddr"/> by <paramref name="_remotePCanAddr"/>, null while there is none.
        /// </summary>
        public static byte[] GetAnswer(byte[] _data, bool answerIsEcho, bool echoInAnswer, uint _localPCanAddr, uint _remotePCanAddr)
        {
            // Fewer than 8 bytes cannot hold both addresses, so nothing is checked further.
            if (_data == null || _data.Length < 8) { return null; }
            // Bytes 0..3 must name this side and bytes 4..7 the reader; a frame between other
            // nodes gives null, just as an incomplete one does.
            if (GetAddress(_data, 0) != _localPCanAddr || GetAddress(_data, 4) != _remotePCanAddr) { return null; }

            return ProtocolCheck.GetAnswer(GetCommandBytes(_data), answerIsEcho, echoInAnswer);
        }

        /// <summary>
        /// The whole PCAN frame, when it holds a valid answer.
        /// </summary>
        public static byte[] GetPCanAnswer(byte[] _data, bool answerIsEcho, bool echoInAnswer, uint _localPCanAddr, uint _remotePCanAddr)
        {
            // Returns the very same array, header and hex text included, rather than the decoded
            // frame.
            return GetAnswer(_data, answerIsEcho, echoInAnswer, _localPCanAddr, _remotePCanAddr) != null ? _data : null;
        }

        public static byte[] GetDataInPCanAnswer(byte[] _data, bool _crcNotPresent)
        {
            // The hex text is decoded first, so the status and data offsets count in the serial
            // frame, not in the PCAN bytes.
            return ProtocolCheck.GetDataInAnswer(GetCommandBytes(_data), _crcNotPresent);
        }

        public static int GetResultInPCanAnswer(byte[] _data)
        {
            return ProtocolCheck.GetResultInAnswer(GetCommandBytes(_data));
        }

        /// <summary>
        /// The serial frame inside a PCAN frame.
        /// </summary>
        public static byte[] GetCommandBytes(byte[] _data)
        {
            // A header with no payload gives an empty array, so the ProtocolCheck calls find no
            // frame instead of reading past the end.
            if (_data == null || _data.Length <= 8) { return new byte[0]; }

            byte[] text = new byte[_data.Length - 8];
            System.Array.Copy(_data, 8, text, 0, text.Length);
            // Two ASCII hex characters become one byte: the text "0144" gives { 0x01, 0x44 }.
            return Converter.HEXString.ToByteArray(Converter.ASCII.FromByteArray(text));
        }

        private static uint GetAddress(byte[] _data, int _index)
        {
            return (uint)(_data[_index] << 24 | _data[_index + 1] << 16 | _data[_index + 2] << 8 | _data[_index + 3]);
        }
        #endregion

        #region "Modification of a cmd"
        public static void IncrementSeqNum(List<byte> _pCanCmdBytes)
        {
            if (_pCanCmdBytes == null || _pCanCmdBytes.Count <= 8) { return; }

            // The payload is text and cannot be patched in place, so it is decoded, renumbered by
            // ProtocolCheck (a frame that is not iIDv4 is left as is), and then replaces the old
            // text behind the header.
            List<byte> command = new List<byte>(GetCommandBytes(_pCanCmdBytes.ToArray()));
            ProtocolCheck.IncrementSeqNum(command);
            _pCanCmdBytes.RemoveRange(8, _pCanCmdBytes.Count - 8);
            _pCanCmdBytes.AddRange(Converter.ASCII_Bytes.FromByteArray(command.ToArray()));
        }

        public static void UpdatePcanAddress(List<byte> _pCanCmdBytes, uint _destination, uint _sender)
        {
            if (_pCanCmdBytes == null || _pCanCmdBytes.Count < 8) { return; }

            // With an empty payload, getPCanCommand yields only the header; its first 8 bytes
            // overwrite the old addresses and the payload stays untouched.
            byte[] header = ProtocolCommands.getPCanCommand(_destination, _sender, new byte[0]);
            for (int i = 0; i < 8; i++) { _pCanCmdBytes[i] = header[i]; }
        }

        public static void Update_SeqNum_PcanAddr(List<byte> _pCanCmdBytes, uint _destination, uint _sender)
        {
            // The two steps touch disjoint ranges (from byte 8 on, then bytes 0..7), so their
            // order does not change the result.
            IncrementSeqNum(_pCanCmdBytes);
            UpdatePcanAddress(_pCanCmdBytes, _destination, _sender);
        }

        public static void Update_SeqNum_PcanAddr(Command _cmd, uint _destination, uint _sender)
        {
            Update_SeqNum_PcanAddr(_cmd.Bytes, _destination, _sender);
        }
        #endregion
    }
}
