/*
 * Reads and rewrites UDP frames that carry a PCAN command as semicolon-separated ASCII: field 0
 * destination IP, 1 source IP, 2 source port, 3 destination port, 4 command name, 5 hex length and
 * 6 the PCAN bytes as hex. The modification methods split a frame, let ProtocolCheckPCan change
 * the decoded PCAN bytes in place, then rebuild the frame with getUdpCommand into the caller's
 * list. The answer checks first require a carriage return and matching addresses and ports, then
 * delegate the PCAN-level check. Parsing failures surface as exceptions, which the public check
 * and information methods swallow, returning 255 or null.
 */
using System;
using System.Linq;
using System.Net;
using System.Collections.Generic;
using caltatra.DevTools.Communication.InterfaceControl;

namespace caltatra.DevTools.Communication.Protocols
{
    public class ProtocolCheckUdp
    {
        #region "Modification of a cmd"
        /// <summary>
        /// Edits the command's Bytes list in place; the Command object itself is not replaced.
        /// </summary>
        public static void IncrementSeqNum(caltatra.DevTools.Communication.InterfaceControl.Command _cmd)
        {
            IncrementSeqNum(_cmd.Bytes);
        }

        /// <summary>
        /// Rebuilding through getUdpCommand recomputes the length field, writes a fresh timestamp
        /// and ends the frame with a carriage return; fields 0 to 4 are carried over unchanged.
        /// </summary>
        public static void IncrementSeqNum(List<byte> _UdpCmdBytes)
        {
            if (_UdpCmdBytes == null)
            {
                return;
            }
            string[] cmd = Converter.ASCII.FromByteArray(_UdpCmdBytes).Split(';');
            List<byte> pCanCmd = new List<byte>();
            // A frame with fewer than seven fields makes cmd[6] throw IndexOutOfRangeException,
            // which the modification methods do not catch.
            pCanCmd.AddRange(Converter.HEXString.ToByteArray(cmd[6]));

            ProtocolCheckPCan.IncrementSeqNum(pCanCmd);
            // Clearing the caller's list rather than assigning a new one keeps references held
            // elsewhere, such as Command.Bytes, pointing at the rebuilt frame.
            _UdpCmdBytes.Clear();
            _UdpCmdBytes.AddRange(ProtocolCommands.getUdpCommand(cmd[0],cmd[1],cmd[2],cmd[3],cmd[4],pCanCmd.ToArray()));

            // Field 7, the old timestamp, is not carried across because the rebuild writes its
            // own; only fields from index 8 onward are appended here.
            if(cmd.Length > 8)
            {
                for(int index = 8; index < cmd.Length; index++)
                {
                    _UdpCmdBytes.AddRange(Converter.HEXString.ToByteArray(";" + cmd[index]));
                }
            }
        }

        public static void UpdatePcanAddress(caltatra.DevTools.Communication.InterfaceControl.Command _cmd, uint _destination, uint _sender)
        {
            UpdatePcanAddress(_cmd.Bytes, _destination, _sender);            
        }

        /// <summary>
        /// Same split-and-rebuild path as IncrementSeqNum, with ProtocolCheckPCan.UpdatePcanAddress
        /// applied to the PCAN bytes instead.
        /// </summary>
        public static void UpdatePcanAddress(List<byte> _UdpCmdBytes, uint _destination, uint _sender)
        {
            if (_UdpCmdBytes == null)
            {
                return;
            }
            string[] cmd = Converter.ASCII.FromByteArray(_UdpCmdBytes).Split(';');
            List<byte> pCanCmd = new List<byte>();
            pCanCmd.AddRange(Converter.HEXString.ToByteArray(cmd[6]));

            ProtocolCheckPCan.UpdatePcanAddress(pCanCmd, _destination, _sender);
            _UdpCmdBytes.Clear();
            _UdpCmdBytes.AddRange(ProtocolCommands.getUdpCommand(cmd[0],cmd[1],cmd[2],cmd[3],cmd[4],pCanCmd.ToArray()));
            if(cmd.Length > 8)
            {
                for(int index = 8; index < cmd.Length; index++)
                {
                    _UdpCmdBytes.AddRange(Converter.HEXString.ToByteArray(";" + cmd[index]));
                }
            }
        }


        /// <summary>
        /// Passing null for every IP and port keeps the parsed values of fields 0 to 3, so only the
        /// PCAN bytes change.
        /// </summary>
        public static void Update_SeqNum_PcanAddr(caltatra.DevTools.Communication.InterfaceControl.Command _cmd, uint _destination, uint _sender)
        {
            Update_SeqNum_PcanAddr_IPs(_cmd.Bytes, _destination, _sender, null, null, null, null);            
        }

        public static void Update_SeqNum_PcanAddr(List<byte> _UdpCmdBytes, uint _destination, uint _sender)
        {
            Update_SeqNum_PcanAddr_IPs(_UdpCmdBytes, _destination, _sender, null, null, null, null);            
        }

        public static void Update_SeqNum_PcanAddr_IPs(caltatra.DevTools.Communication.InterfaceControl.Command _cmd, uint _pCanDestination, uint _pCanSender, string _ipDestination, string _ipSender, string _portDestination, string _portSender)
        {
            Update_SeqNum_PcanAddr_IPs(_cmd.Bytes, _pCanDestination, _pCanSender, _ipDestination, _ipSender, _portDestination, _portSender);
        }

        /// <summary>
        /// Each non-null string replaces its field before the rebuild: destination IP field 0,
        /// sender IP field 1, sender port field 2, destination port field 3. For example, passing
        /// only _portSender "5000" rewrites field 2 and keeps the others.
        /// </summary>
        public static void Update_SeqNum_PcanAddr_IPs(List<byte> _UdpCmdBytes, uint _pCanDestination, uint _pCanSender, string _ipDestination, string _ipSender, string _portDestination, string _portSender)
        {
            if(_UdpCmdBytes == null)
            {
                return;
            }
            string[] cmd = Converter.ASCII.FromByteArray(_UdpCmdBytes).Split(';');
            List<byte> pCanCmd = new List<byte>();
            pCanCmd.AddRange(Converter.HEXString.ToByteArray(cmd[6]));

            ProtocolCheckPCan.Update_SeqNum_PcanAddr(pCanCmd, _pCanDestination, _pCanSender);
            if(_ipDestination != null)
            {
                cmd[0] = _ipDestination;
            }
            if(_ipSender != null)
            {
                cmd[1] = _ipSender;
            }
            if(_portSender != null)
            {
                cmd[2] = _portSender;
            }
            if(_portDestination != null)
            {
                cmd[3] = _portDestination;
            }
            
            _UdpCmdBytes.Clear();
            _UdpCmdBytes.AddRange(ProtocolCommands.getUdpCommand(cmd[0],cmd[1],cmd[2],cmd[3],cmd[4],pCanCmd.ToArray()));
            if(cmd.Length > 8)
            {
                for(int index = 8; index < cmd.Length; index++)
                {
                    _UdpCmdBytes.AddRange(Converter.HEXString.ToByteArray(";" + cmd[index]));
                }
            }
        }
        #endregion
        #region "Get Information": Ok

        /// <summary>
        /// Returns 255 when the frame cannot be decoded or the PCAN layer throws; otherwise the
        /// PCAN layer's result is passed through unchanged.
        /// </summary>
        public static int GetResultInUdpAnswer(byte[] _data)
        {
            try
            {
                byte[] pCanBytes = GetPCanCommandBytes(_data);
                return ProtocolCheckPCan.GetResultInPCanAnswer(pCanBytes);
            }
            catch { }
            return 255;
        }

        public static byte[] GetDataInUdpAnswer(byte[] _data, Boolean _crcNotPresent)
        {
            try
            {
                byte[] pCanBytes = GetPCanCommandBytes(_data);
                return ProtocolCheckPCan.GetDataInPCanAnswer(pCanBytes, _crcNotPresent);
            }
            catch { }
            return null;
        }
        #endregion
        #region "Command Check": Ok

        /// <summary>
        /// Checks run in order and stop at the first mismatch: complete frame, destination IP
        /// against the local address, source IP against the remote one, then the two ports. Only
        /// then is the embedded PCAN payload checked against the PCAN addresses.
        /// </summary>
        public static byte[] GetAnswer(byte[] _data, Boolean answerIsEcho, Boolean echoInAnswer, String _localIpAddr, Int32 _localPort, String _remoteIpAddr, Int32 _remotePort, UInt32 _localPCanAddr, UInt32 _remotePCanAddr)
        {
            try
            {
                if (!ReceivedEOF(_data)) { return null; }
                // Addresses are compared as text, using the canonical string IPAddress.ToString
                // produces, so _localIpAddr and _remoteIpAddr must be given in that same form to
                // match.
                if (GetDestinationAddr(_data).ToString().CompareTo(_localIpAddr) != 0) { return null; }
                if (GetSourceAddr(_data).ToString().CompareTo(_remoteIpAddr) != 0) { return null; }
                // Field 2, the sender's port, must equal the remote port, and field 3 must equal
                // the local port.
                if (GetSourcePort(_data) != _remotePort) { return null; }
                if (GetDestinationPort(_data) != _localPort) { return null; }

                byte[] pCanBytes = GetPCanCommandBytes(_data);
                return ProtocolCheckPCan.GetAnswer(pCanBytes, answerIsEcho, echoInAnswer, _localPCanAddr, _remotePCanAddr);
            }
            catch { }
            return null;
        }

        public static byte[] GetPCanAnswer(byte[] _data, Boolean _skipSeqCheck, Boolean _crcNotPresent, String _localIpAddr, UInt32 _localPort, String _remoteIpAddr, UInt32 _remotePort, UInt32 _localPCanAddr, UInt32 _remotePCanAddr)
        {
            try
            {
                if (!ReceivedEOF(_data)) { return null; }
                if (GetDestinationAddr(_data).ToString().CompareTo(_localIpAddr) != 0) { return null; }
                if (GetSourceAddr(_data).ToString().CompareTo(_remoteIpAddr) != 0) { return null; }
                if (GetSourcePort(_data) != _remotePort) { return null; }
                if (GetDestinationPort(_data) != _localPort) { return null; }

                byte[] pCanBytes = GetPCanCommandBytes(_data);
                return ProtocolCheckPCan.GetPCanAnswer(pCanBytes, _skipSeqCheck, _crcNotPresent, _localPCanAddr, _remotePCanAddr);
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Runs the same checks as GetPCanAnswer but returns the whole received UDP frame, not the
        /// PCAN answer, whenever the PCAN layer gives a non-null result.
        /// </summary>
        public static byte[] GetUdpAnswer(byte[] _data, Boolean _skipSeqCheck, Boolean _crcNotPresent, String _localIpAddr, UInt32 _localPort, String _remoteIpAddr, UInt32 _remotePort, UInt32 _localPCanAddr, UInt32 _remotePCanAddr)
        {
            try
            {
                if (!ReceivedEOF(_data)) { return null; }
                if (GetDestinationAddr(_data).ToString().CompareTo(_localIpAddr) != 0) { return null; }
                if (GetSourceAddr(_data).ToString().CompareTo(_remoteIpAddr) != 0) { return null; }
                if (GetSourcePort(_data) != _remotePort) { return null; }
                if (GetDestinationPort(_data) != _localPort) { return null; }

                byte[] pCanBytes = GetPCanCommandBytes(_data);
                if (ProtocolCheckPCan.GetPCanAnswer(pCanBytes, _skipSeqCheck, _crcNotPresent, _localPCanAddr, _remotePCanAddr) != null)
                {
                    return _data;
                }
            }
            catch { }
            return null;
        }

        /// <summary>
        /// A carriage return anywhere in the decoded text counts as a complete frame; frames built
        /// by the string overload of getUdpCommand end with one.
        /// </summary>
        private static Boolean ReceivedEOF(byte[] _data)
        {
            try
            {
                if (Converter.ASCII.FromByteArray(_data).IndexOf("\r") >= 0)
                {
                    return true;
                }
            }
            catch { }
            return false;
        }
        #endregion
        #region "Converter": Ok
        /// <summary>
        /// These helpers read one field by index and do not catch: a missing field, a malformed IP
        /// address or a non-numeric port throws, and the public check methods above turn that into
        /// null.
        /// </summary>
        public static IPAddress GetDestinationAddr(byte[] _data)
        {
            return IPAddress.Parse(Converter.ASCII.FromByteArray(_data).Split(';')[0]);
        }

        public static IPAddress GetSourceAddr(byte[] _data)
        {
            return IPAddress.Parse(Converter.ASCII.FromByteArray(_data).Split(';')[1]);
        }
        
        public static int GetSourcePort(byte[] _data)
        {
            return Convert.ToInt32(Converter.ASCII.FromByteArray(_data).Split(';')[2]);
        }

        public static int GetDestinationPort(byte[] _data)
        {
            return Convert.ToInt32(Converter.ASCII.FromByteArray(_data).Split(';')[3]);
        }

        public static string GetCommandName(byte[] _data)
        {
            return Converter.ASCII.FromByteArray(_data).Split(';')[4];
        }

        /// <summary>
        /// Field 5, the declared hex length, is never read; the PCAN bytes come from field 6 alone.
        /// </summary>
        public static byte[] GetPCanCommandBytes(byte[] _data)
        {
            return Converter.HEXString.ToByteArray(Converter.ASCII.FromByteArray(_data).Split(';')[6]);
        }
        #endregion
    }
}
