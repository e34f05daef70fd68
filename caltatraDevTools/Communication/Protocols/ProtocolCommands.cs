/*
 * Builds raw command frames for several reader protocols and wraps PCAN payloads in
 * semicolon-separated UDP text frames. Each builder appends its fields in a fixed order and, where
 * a checksum is used, computes it over every byte already added.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Net;

namespace caltatra.DevTools.Communication.Protocols
{
    public class ProtocolCommands
    {
        #region "Common Communication": Ok
        /// <summary>
        /// The frame is 0x01, the command byte, a parameter count, the parameters and a MOD256
        /// checksum of all those bytes; with no parameters the count is 0x00. The count is a single
        /// byte, so it only holds lengths up to 255.
        /// </summary>
        public static byte[] get2000Command(byte _CMDbyte, byte[] _params, Boolean isBtReader)
        {
            List<byte> result = new List<byte>() { 0x01, _CMDbyte };
            if( _params != null)
            {
                result.Add((byte)_params.Length);
                result.AddRange(_params);
            }else { result.Add(0x00); }
            result.AddRange(Checksum.GetMOD256(result.ToArray()));

            // The Bluetooth trailer comes after the checksum and is not covered by it.
            if (isBtReader) { result.Add(0x22); }
            return result.ToArray();
        }

        /// <summary>
        /// Same layout as get2000Command, but with a CRC16 and a 0x33 trailer for Bluetooth
        /// readers.
        /// </summary>
        public static byte[] get3000Command(byte _CMDbyte, byte[] _params, Boolean isBtReader)
        {
            List<byte> result = new List<byte>() { 0x01, _CMDbyte };
            if (_params != null)
            {
                result.Add((byte)_params.Length);
                result.AddRange(_params);
            }
            else { result.Add(0x00); }
            result.AddRange(Checksum.GetCRC16(result.ToArray()));

            if (isBtReader) { result.Add(0x33); }
            return result.ToArray();
        }

        public static byte[] getv4Command(byte _CMDgroup, byte[] _CMDs, byte[] _params)
        {
            List<byte> result = new List<byte>() { 0x02, 0x44 };
            // The length counts everything after itself. For example, two command bytes and one
            // parameter give 1 + 2 + 1 + 2 = 6, sent big-endian as 0x00 0x06. Both arrays must be
            // non-null.
            int length = 1 + _CMDs.Length + _params.Length + 2; // CmdGrp + CMD + Params + Crc16.
            result.Add((byte)((length & 0xFF00) >> 8));
            result.Add((byte)((length & 0x00FF) >> 0));
            result.Add(_CMDgroup);
            result.AddRange(_CMDs);
            result.AddRange(_params);
            result.AddRange(Checksum.GetCRC16(result.ToArray()));
            return result.ToArray();
        }

        public static byte[] getLegicCommand(byte _CMD, byte[] _params)
        {
            List<byte> result = new List<byte>() { _CMD };
            if (_params != null) { result.AddRange(_params); }
            // The prefix counts the command, the parameters and the two CRC bytes but not itself:
            // a command with three parameters gives 4 + 2 = 6.
            result.Insert(0, (byte)(result.Count + 2));     //+2 for CRCs
            byte[] crc = Checksum.GetCRC16(result.ToArray());
            // The CRC bytes are appended in the reverse of the order GetCRC16 returns them.
            result.Add(crc[1]);
            result.Add(crc[0]);
            return result.ToArray();
        }

        public static byte[] getPCanCommand(UInt32 _remoteAddr, UInt32 _localAddr, byte[] _cmdBytes)
        {
            if(_cmdBytes == null) { return null; }

            // Both addresses are written big-endian, remote first: 0x12345678 becomes 0x12 0x34
            // 0x56 0x78.
            List<byte> result = new List<byte>()
            {
                (byte)((_remoteAddr & 0xFF000000) >> 24),
                (byte)((_remoteAddr & 0x00FF0000) >> 16),
                (byte)((_remoteAddr & 0x0000FF00) >> 8),
                (byte)((_remoteAddr & 0x000000FF)),

                (byte)((_localAddr & 0xFF000000) >> 24),
                (byte)((_localAddr & 0x00FF0000) >> 16),
                (byte)((_localAddr & 0x0000FF00) >> 8),
                (byte)((_localAddr & 0x000000FF))
            };

            result.AddRange(Converter.ASCII_Bytes.FromByteArray(_cmdBytes));
            return result.ToArray();
        }
        #endregion
        #region "UDP Communication": Ok

        //Old MD_G UDP Board
        public static byte[] getUdpCommand(IPAddress _remoteIpAddr, IPAddress _localIpAddr, int _localPort, int _remotePort, String _cmdName, byte[] _cmdBytes)
        {
            if (_cmdBytes == null) {return null;}

            string str = "";
            str += _remoteIpAddr.ToString() + ";";
            str += _localIpAddr.ToString() + ";";
            str += string.Format("{0};", _localPort);
            str += string.Format("{0};", _remotePort);
            if (_cmdName != null) { str += _cmdName; }
            str += ";";
            // The length field counts hex characters, two per byte, so five payload bytes give
            // "10".
            str += string.Format("{0};", _cmdBytes.Length * 2);
            str += Converter.HEXString.FromByteArray(_cmdBytes) + ";";
            str += Converter.Record.ToRecordTimeStr(DateTime.Now);
            return Converter.ASCII.ToByteArray(str);
        }

        //New Core UDP Board
        public static byte[] getUdpCommand(string _remoteIpAddr, string _localIpAddr, string _localPort, string _remotePort, String _cmdName, byte[] _cmdBytes)
        {
            // Unlike the IPAddress overload, this one ends the frame with a carriage return, which
            // ProtocolCheckUdp requires before it accepts a received frame. A null command name
            // leaves field 4 empty, so the later fields keep their positions.
            if (_cmdBytes == null) { return null; }

            string str = "";
            str += _remoteIpAddr.ToString() + ";";
            str += _localIpAddr.ToString() + ";";
            str += _localPort + ";";
            str += _remotePort + ";";
            if (_cmdName != null) { str += _cmdName; }
            str += ";";
            str += string.Format("{0};", _cmdBytes.Length * 2);
            str += Converter.HEXString.FromByteArray(_cmdBytes) + ";";
            str += Converter.Record.ToRecordTimeStr(DateTime.Now);
            str += "\r";
            return Converter.ASCII.ToByteArray(str);
        }
        #endregion
    }
}
