/*
 * Builds command scripts for a card reader and its tags. Each builder returns a List of Command
 * objects, encoded through the InterfaceControl's get3000Command or getv4Command, and the caller
 * runs that list elsewhere. OverwriteBlock_TELID64 is the exception: it sends its command at once
 * through SendAndReceive and retries. Builders are composed: the product-info script reuses the
 * antenna-off script, the enable script embeds the status read, and the single-block readers
 * forward to the multi-block overloads. The 128-byte block methods branch on
 * TelidInfo.TelidTechno, and the UHF paths read the shared static EpcBytes, so it must be set
 * before those scripts are built.
 */
using caltatra.DevTools.Communication.InterfaceControl;
using CommandInfo = caltatra.DevTools.Communication.InterfaceControl.CommandInfo;
using caltatra.DevTools.Communication.Protocols.iIDv4;
using System.Collections.Generic;

using System;
using caltatra.DevTools.DataStructures.NFC.TLV_Blocks;
using caltatra.DevTools.Converter;
using System.Linq;
using caltatra.DevTools.DataStructures.NFC;
using TELIDProtocol.TELID;
using TELIDProtocol.Helpers;

namespace TELIDProtocol.Communication
{
    /// <summary>
    /// All members are static, so every field below is shared by all callers and all threads that
    /// use this class.
    /// </summary>
    public class Cmds
    {
        /// <summary>
        /// Maximale Suchen pro eingegebener Sekunde
        /// </summary>
        public const int MaxNumFailScan = 40;
        /// <summary>
        /// Four zero bytes, sent as the Display parameter by the clear-display branch of
        /// Get_DisposeCommands.
        /// </summary>
        public static readonly byte[] ParamsSetDisplay_Clear = new byte[] { 0, 0, 0, 0 };
        /// <summary>
        /// Zaehler fuer wiederholte Scan-Versuche
        /// </summary>
        public static int SearchFailCounter = 0;
        /// <summary>
        /// 1 - String(34)
        /// 2 - L1-String(12)
        /// 3 - L2-String(12)
        /// </summary>
        public static readonly byte[] ParamsSetDisplay_PressScan = new byte[]
        {
            0x00, 0x04, 0x11, 0x3c, 0x20, 0x20,
            0x20, 0x20, 0x20, 0x20, 0x20, 0x20,
            0x20, 0x20, 0x20, 0x20, 0x20, 0x20,
            0x20, 0x20, 0x20, 0x20, 0x20, 0x20,
            0x20, 0x20, 0x20, 0x20, 0x20, 0x20,
            0x20, 0x20, 0x20, 0x20, 0x20, 0x20,
            0x20, 0x20, 0x20, 0x20, 0x20, 0x20,
            0x20, 0x20, 0x20, 0x20, 0x20, 0x20,
            0x20, 0x20, 0x20, 0x20, 0x50, 0x72,
            0x65, 0x73, 0x73, 0x20, 0x53, 0x43,
            0x41, 0x4e };
        /// <summary>
        /// Passed as-is to UhfTransferCmds by the UHF branches of Get_TELID128_ReadBlocks and
        /// Get_TELID128_WriteBlock, so it must hold the current tag's EPC before those scripts are
        /// built; it is null until something assigns it.
        /// </summary>
        public static byte[] EpcBytes = null;
        public static bool SkipWriteCommands = false;
        public static byte LastStatusLED = 1;

        /// <summary>
        /// Get READER Detect Commands
        /// </summary>
        /// <param name="_intControl"></param>
        /// <returns></returns>
        public static List<Command> Get_ReaderDetect(InterfaceControl _intControl)
        {
            // The script runs in list order: identification, two EEPROM checks, unlock, auto-off,
            // hardware info, an EEPROM dump, and a final marker.
            List<Command> cmdScript = new List<Command>();
            // This is the only command here with neither a wait time nor an ErrorHandling
            // argument.
            cmdScript.Add(new Command("READER-ID", _intControl.get3000Command(0xf6, null)));
            // The fifth constructor argument is a Compare holding one expected byte, presumably
            // checked against this read's reply.
            cmdScript.Add(new Command("EEPROM 0xE0", _intControl.get3000Command(0xfa, new byte[] { 0xe0 }), null, null, new CommandInfo.Compare(new byte[] { 0x80 })));
            cmdScript.Add(new Command("EEPROM 0xEF", _intControl.get3000Command(0xfa, new byte[] { 0xef }), null, null, new CommandInfo.Compare(new byte[] { 0x1A })));
            // The v4 unlock and the commands after it carry ErrorHandling(true, true), unlike the
            // first three.
            cmdScript.Add(new Command("FREISCHALTUNG Tpro", _intControl.getv4Command(0x10, new byte[] { 0x4C, 0xFF }, new byte[] { 0x01, 0x80, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 }), null, new CommandInfo.ErrorHandling(true, true)));
            cmdScript.Add(new Command("SET AUTOOFF 0x67", _intControl.get3000Command(0xf5, new byte[] { 0x67 }), null, new CommandInfo.ErrorHandling(true, true)));


            // The payload is the GET selector followed by one 0x00 byte, the same two-byte GET
            // form used for the TELID300pro OPEN command.
            cmdScript.Add(new Command("READER GET HW INFO", _intControl.getv4Command(0x10, Reader_CMDs.GetHardwareInformation, new byte[] { StdParams.GET_byte, 0x00 }), null, new CommandInfo.ErrorHandling(true, true)));

            cmdScript.Add(new Command("EEPROM 0x00-0x3F", _intControl.get3000Command(0xE3, new byte[] { 0x00, 0x00, 0x00, 0x40 }), null, new CommandInfo.ErrorHandling(true, true)));

            // Built from a name alone, with no interface bytes; it is the last entry, so a caller
            // can tell the script has finished when it reaches this name.
            cmdScript.Add(new Command("READER READY"));            

            return cmdScript;
        }
        /// <summary>
        /// Get READER Stop Script
        /// </summary>
        /// <param name="_intControl"></param>
        /// <returns></returns>
        public static List<Command> Get_ReaderStopScript(InterfaceControl _intControl)
        {
            // Two entries: the v4 stop-script command with the SET parameters, then the name-only
            // READER READY marker.
            return new List<Command>()
            {
                new Command("STOP SCRIPT", _intControl.getv4Command(0x10, Reader_CMDs.StopScript, StdParams.SET), null, new CommandInfo.ErrorHandling(true, true)),
                new Command("READER READY")
            };
        }
        /// <summary>
        /// Exit READER mode
        /// Set TELID Addr
        /// </summary>
        /// <param name="_intControl"></param>
        /// <param name="_i2cAddr"></param>
        /// <returns></returns>
        public static List<Command> Get_ReaderSetI2C(InterfaceControl _intControl, int _i2cAddr, bool _ignoreErrors)
        {
            List<Command> cmdScript = new List<Command>();

            // With _ignoreErrors false the command is built with a null ErrorHandling argument.
            CommandInfo.ErrorHandling errorHandling = null;
            if (_ignoreErrors)
            {
                errorHandling = new CommandInfo.ErrorHandling(true, true);
            }
            // The address is sent as two bytes, high byte first; only bits 0..15 are used, so
            // 0x1234 becomes 0x12, 0x34 and 0x12345 becomes 0x23, 0x45.
            cmdScript.Add(new Command("Set TELID EEPROM Address", _intControl.get3000Command(0xe9, new byte[] { (byte)((_i2cAddr & 0xff00) >> 8), (byte)(_i2cAddr & 0xff) }), null, errorHandling));

            return cmdScript;
        }
        /// <summary>
        /// Get Turn on LED Option
        /// </summary>
        /// <param name="_intControl"></param>
        /// <returns></returns>
        public static List<Command> Get_ReaderTurnOnLED(InterfaceControl _intControl)
        {
            List<Command> cmdScript = new List<Command>();

            // Same opcode as Get_ReaderTurnOffLED; only the parameter byte differs (0x01 here,
            // 0x00 there).
            cmdScript.Add(new Command("turn LED on", _intControl.get3000Command(0xf4, new byte[] { 0x01 }), null, new CommandInfo.ErrorHandling(true, true)));
            
            return cmdScript;
        }
        /// <summary>
        /// Get Turn OFF LED Option
        /// </summary>
        /// <param name="_intControl"></param>
        /// <returns></returns>
        public static List<Command> Get_ReaderTurnOffLED(InterfaceControl _intControl)
        {
            List<Command> cmdScript = new List<Command>();

            cmdScript.Add(new Command("turn LED off", _intControl.get3000Command(0xf4, new byte[] { 0x00 }), null, new CommandInfo.ErrorHandling(true, true)));

            return cmdScript;
        }
        /// <summary>
        /// Get Turn OFF ANTENNA Option
        /// </summary>
        /// <param name="_intControl"></param>
        /// <returns></returns>
        public static List<Command> Get_ReaderTurnOffAntenna(InterfaceControl _intControl)
        {     
            List<Command> cmdScript = new List<Command>();
            // Sent before the antenna-off command, with the same v4 close command that
            // Get_ReaderTurnOffAntennaAndLED and Get_DisposeCommands also start with.
            cmdScript.Add(new Command("TELID300pro CLOSE", _intControl.getv4Command(0x50, new byte[] { 0xA1, 0xFF }, StdParams.SET), null, new CommandInfo.ErrorHandling(true, true)));
            // Unlike the close command above, this one is built without an ErrorHandling argument.
            cmdScript.Add(new Command("Antenna off", _intControl.get3000Command(0xf6, null)));            
            return cmdScript;
        }
        /// <summary>
        /// Get Turn OFF ANTENNA + LED Option
        /// </summary>
        /// <param name="_intControl"></param>
        /// <returns></returns>
        public static List<Command> Get_ReaderTurnOffAntennaAndLED(InterfaceControl _intControl)
        {
            
            List<Command> cmdScript = new List<Command>();
            // The same two commands as Get_ReaderTurnOffAntenna, followed by the LED-off command.
            cmdScript.Add(new Command("TELID300pro CLOSE", _intControl.getv4Command(0x50, new byte[] { 0xA1, 0xFF }, StdParams.SET), null, new CommandInfo.ErrorHandling(true, true)));
            cmdScript.Add(new Command("Antenna off", _intControl.get3000Command(0xf6, null)));
            cmdScript.Add(new Command("turn LED off", _intControl.get3000Command(0xf4, new byte[] { 0x00 }), null, new CommandInfo.ErrorHandling(true, true)));

            return cmdScript;
        }
        /// <summary>
        /// Get DISPOSE Commands
        /// </summary>
        /// <param name="_intControl"></param>
        /// <returns></returns>
        public static List<Command> Get_DisposeCommands(InterfaceControl _intControl, bool _performClearDisplay, bool _performReset)
        {
            List<Command> cmdScript = new List<Command>();

            // Close, antenna off and LED off all carry ErrorHandling(true, true) in this script,
            // including the antenna command.
            cmdScript.Add(new Command("TELID300pro CLOSE", _intControl.getv4Command(0x50, new byte[] { 0xA1, 0xFF }, StdParams.SET), null, new CommandInfo.ErrorHandling(true, true)));
            cmdScript.Add(new Command("Antenna off", _intControl.get3000Command(0xf6, null), null, new CommandInfo.ErrorHandling(true, true)));
            cmdScript.Add(new Command("turn LED off", _intControl.get3000Command(0xf4, new byte[] { 0x00 }), null, new CommandInfo.ErrorHandling(true, true)));


            // Reset takes precedence: when both flags are true only the reset is added, and when
            // both are false neither command is added.
            if (_performReset)
            {
                cmdScript.Add(new Command("Reset", _intControl.get3000Command(0xF3, new byte[] { 0x01 }), null, new CommandInfo.ErrorHandling(true, true)));
            }
            else if (_performClearDisplay)
            {
                // Sends the four zero bytes of ParamsSetDisplay_Clear as the display parameters.
                cmdScript.Add(new Command("Clear Display", _intControl.getv4Command(0x10, Reader_CMDs.Display, ParamsSetDisplay_Clear), null, new CommandInfo.ErrorHandling(true, true)));
            }
            // The name-only DISPOSE marker is the last entry in every case.
            cmdScript.Add(new Command("DISPOSE"));

            return cmdScript;
        }
        /// <summary>
        /// Find TELID in FIELD
        /// </summary>
        /// <param name="_intControl"></param>
        /// <returns></returns>
        public static List<Command> Get_TELID_Search(InterfaceControl _intControl)
        {
            List<Command> cmdScript = new List<Command>();

            // The only command in this script, and the only one in this class built with
            // ErrorHandling(false, false).
            cmdScript.Add(new Command("switch LED", _intControl.get3000Command(0xF4, new byte[] { 0x01 }), null, new CommandInfo.ErrorHandling(false, false)));

            return cmdScript;
        }
        /// <summary>
        /// Get TELID Products Information
        /// </summary>
        /// <param name="_intControl"></param>
        /// <param name="_readPcPv"></param>
        /// <param name="_readOptionBit"></param>
        /// <returns></returns>
        public static List<Command> Get_TELID_HfProductInfo(InterfaceControl _intControl, bool _readPcPv, bool _readOptionBit)
        {
            List<Command> cmdScript = new List<Command>();

            // Starts with the full antenna-off script (close plus antenna off), then waits a fixed
            // 100 before any product read.
            cmdScript.AddRange(Get_ReaderTurnOffAntenna(_intControl).ToArray());
            cmdScript.Add(new Command("WAIT", new CommandInfo.FixedWaitTime(100)));

            if (_readPcPv)
            {
                // Both reads use opcode 0xA3 and differ only in the selector byte; with both flags
                // false the script holds just the antenna-off commands and the wait.
                cmdScript.Add(new Command("Read TELID PCPV", _intControl.get3000Command(0xA3, new byte[] { 0x02 })));
            }
            if (_readOptionBit)
            {
                cmdScript.Add(new Command("Read TELID OptionBits", _intControl.get3000Command(0xA3, new byte[] { 0x08 })));
            }

            return cmdScript;
        }
        /// <summary>
        /// Start Read Ndef Communication Script
        /// </summary>
        /// <param name="_intControl"></param>
        /// <param name="_waitBeforeRead"></param>
        /// <param name="_blockAddr"></param>
        /// <param name="_numBytesToRead"></param>
        /// <param name="_cmdNameProcess"></param>
        /// <returns></returns>
        public static List<Command> Get_TELIDnfc_StartReadNdef(InterfaceControl _intControl, bool _waitBeforeRead, int _blockAddr, int _numBytesToRead, string _cmdNameProcess, bool _newTransparent)
        {
            List<Command> cmdScript = new List<Command>();

            // The optional wait, if added, comes before every read command.
            if (_waitBeforeRead)
            {
                cmdScript.Add(new Command("WAIT", new CommandInfo.FixedWaitTime(100)));
            }
            // Only the low byte of _blockAddr is kept, and the byte arithmetic below wraps past
            // 0xFF.
            byte _tmpB = (byte)_blockAddr;
            // One command per 16 requested bytes, each advancing four pages; for _numBytesToRead
            // 40 and _blockAddr 0x04 the loop sees 40, 24, 8 and emits pages 0x04, 0x08 and 0x0C.
            // Zero or a negative count emits no read.
            while (_numBytesToRead > 0)
            {
                // The two encodings build the same page read: a short 0xC1 form or a longer 0x7D
                // frame that ends in the page number.
                if (_newTransparent)
                {
                    cmdScript.Add(new Command(string.Format("TELID.nfc Read NDEF Bytes. Page: 0x{0:X2}", _tmpB), _intControl.get3000Command(0xc1, new byte[] { 0x60, _tmpB })));                    
                }
                else
                {
                    cmdScript.Add(new Command(string.Format("TELID.nfc Read NDEF Bytes. Page: 0x{0:X2}", _tmpB), _intControl.get3000Command(0x7D, new byte[] { 0x02, 0x02, 0x02, 0x02, 0x00, 0x0a, 0x00, 0x00, 0x30, _tmpB })));
                }
                // Following Pages...
                _tmpB += 0x04;
                _numBytesToRead -= 0x10;
            }
            // When a process name is given, it is appended as a name-only command after all reads.
            if(_cmdNameProcess != null)
            {
                cmdScript.Add(new Command(_cmdNameProcess));
            }            

            return cmdScript;
        }
        /// <summary>
        /// Get Write Ndef Communication Script
        /// </summary>
        /// <param name="_intControl"></param>
        /// <param name="_nfcMngr"></param>
        /// <param name="_ndefMessage"></param>
        /// <returns></returns>
        public static List<Command> Get_TELIDnfc_StartWriteNdef(InterfaceControl _intControl, NfcTlvDecoder _nfcMngr, NdefMessageTlv _ndefMessage, string _cmdNameWriteCompleted, bool _newTransparent)
        {
            List<Command> cmdScript = new List<Command>();

            // Write First Command in List
            NfcTlvDecoder _tmpNfcMngr = new NfcTlvDecoder(5);
            // Copies every TLV that comes before the first NDEF message TLV; a TLV list without an
            // NDEF message is copied whole.
            for (int i = 0; i < _nfcMngr.NfcTlvList.Count; i++)
            {
                if(_nfcMngr.NfcTlvList[i].IsNdefMessageTLV)
                {
                    break;
                }
                _tmpNfcMngr.NfcTlvList.Add(_nfcMngr.NfcTlvList[i]);
            }
            // This first image ends with a terminator straight after the copied TLVs and holds no
            // NDEF message.
            _tmpNfcMngr.NfcTlvList.Add(new NFC_TLV(new TerminatorTlv()));
            List<byte> _databytes = new List<byte>();
            _databytes.AddRange(_tmpNfcMngr.GetReadMemoryBytes());
            // Pads with zero bytes up to a multiple of four, since each write below takes exactly
            // one four-byte page; 13 bytes become 16, which is pages 4 to 7.
            while (_databytes.Count % 0x04 != 0)
            {
                _databytes.Add(0x00);
            }

            // Writing starts at page 4 for both images.
            byte _tmpB = 4;
            while (_databytes.Count > 0)
            {
                if (_newTransparent)
                {
                    // Inserting at index 0 puts later pages first, so this image is written from
                    // its highest page down to page 4; for two pages the list becomes page 5, page
                    // 4.
                    cmdScript.Insert(0, new Command(string.Format("TELID.nfc Write NDEF Bytes. Page: 0x{0:X2}", _tmpB), _intControl.get3000Command(0xc1, new byte[] { 0x80, _tmpB, _databytes[0], _databytes[1], _databytes[2], _databytes[3] })));  
                }
                else
                {
                    cmdScript.Insert(0, new Command(string.Format("TELID.nfc Write NDEF Bytes. Page: 0x{0:X2}", _tmpB), _intControl.get3000Command(0x7D, new byte[] { 0x02, 0x02, 0x02, 0x00, 0x00, 0x0a, 0x00, 0x00, 0xA2, _tmpB, _databytes[0], _databytes[1], _databytes[2], _databytes[3] })));
                }                
                _tmpB++;
                // Removes the four bytes just written; the padding above ensures four always
                // remain while the list is not empty.
                _databytes.RemoveRange(0, 0x04);
            }
            // Already empty after the loop; the same list is reused for the second image.
            _databytes.Clear();

            // Write Second Command in List
            NfcTlvDecoder _nfcMngr2 = new NfcTlvDecoder(5);
            // Same prefix as the first image, now followed by the new NDEF message and a
            // terminator.
            for (int i = 0; i < _nfcMngr.NfcTlvList.Count; i++)
            {
                if (_nfcMngr.NfcTlvList[i].IsNdefMessageTLV)
                {
                    break;
                }
                _nfcMngr2.NfcTlvList.Add(_nfcMngr.NfcTlvList[i]);
            }
            // The NDEF message passed in is added directly; the decoder's own NDEF TLV is not
            // used.
            _nfcMngr2.NfcTlvList.Add(new NFC_TLV(_ndefMessage));
            _nfcMngr2.NfcTlvList.Add(new NFC_TLV(new TerminatorTlv()));
            _databytes.AddRange(_nfcMngr2.GetReadMemoryBytes());
            while (_databytes.Count % 0x04 != 0)
            {
                _databytes.Add(0x00);
            }
            // Second-image commands are inserted at this fixed index, after the whole first image,
            // so they too end up in descending page order.
            int _cmdCnt = cmdScript.Count;
            _tmpB = 4;
            while (_databytes.Count > 0)
            {
                if (_newTransparent)
                {
                    // Same encoding as the first image; only the insertion point differs.
                    cmdScript.Insert(_cmdCnt, new Command(string.Format("TELID.nfc Write NDEF Bytes. Page: 0x{0:X2}", _tmpB), _intControl.get3000Command(0xc1, new byte[] { 0x80, _tmpB, _databytes[0], _databytes[1], _databytes[2], _databytes[3] })));
                }
                else
                {
                    cmdScript.Insert(_cmdCnt, new Command(string.Format("TELID.nfc Write NDEF Bytes. Page: 0x{0:X2}", _tmpB), _intControl.get3000Command(0x7D, new byte[] { 0x02, 0x02, 0x02, 0x00, 0x00, 0x0a, 0x00, 0x00, 0xA2, _tmpB, _databytes[0], _databytes[1], _databytes[2], _databytes[3] })));
                }
                _tmpB++;
                _databytes.RemoveRange(0, 0x04);
            }
            // Change Order because writing first the Terminator-Command is not safe
            List<Command> _intCmdList = new List<Command>();
            // Moves the last three commands (pages 4, 5 and 6 of the second image, in that order)
            // to the end, so the order becomes highest page down to 7, then 4, 5, 6. The script
            // must hold at least three commands or the index becomes -1 and throws.
            for (int i = 0; i < 3; i++)
            {
                _intCmdList.Add(cmdScript[cmdScript.Count - 1]);
                cmdScript.RemoveAt(cmdScript.Count - 1);
            }
            // The moved commands are appended in the order they were taken, which puts page 4
            // before pages 5 and 6.
            cmdScript.AddRange(_intCmdList.ToArray());

            // The completion marker, if given, follows every write.
            if (_cmdNameWriteCompleted != null)
            {
                cmdScript.Add(new Command(_cmdNameWriteCompleted));
            }

            return cmdScript;
        }
        /// <summary>
        /// Get TELID Pro Open Communication Script
        /// </summary>
        /// <param name="_intControl"></param>
        /// <param name="_uid"></param>
        /// <param name="_skipStatusNdef"></param>
        /// <param name="_keyBytes"></param>
        /// <returns></returns>
        public static List<Command> Get_TELIDpro_EnableProcess(InterfaceControl _intControl, string _uid, bool _skipStatusNdef, byte[] _keyBytes = null)
        {
            // Drops leading characters until at most eight remain, so a 14-character UID keeps its
            // last eight characters.
            String _uidShortened = _uid;
            while (_uidShortened.Length > 8)
            {
                _uidShortened = _uidShortened.Substring(1);
            }
            // The shortened UID string is turned into bytes and then XORed with the key.
            byte[] _teliduid = ASCII.ToByteArray(_uidShortened);
            if (_keyBytes == null)
            {
                _keyBytes = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
            }
            // The key defaults to eight zero bytes when none is given.
            byte[] _uidEnableCmdBytes = SecurityFunctions.CalculateXor(_teliduid, _keyBytes);
            // The XOR result is reversed before being written as hex into the command text.
            Array.Reverse(_uidEnableCmdBytes);
            List<byte> _enableCmdBytes = new List<byte>();
            // The payload text is the fixed prefix followed by the hex form of the reversed bytes.
            _enableCmdBytes.AddRange(ASCII.ToByteArray(string.Format("CMD_COMENABLE_{0}", HEXString.FromByteArray(_uidEnableCmdBytes))));
            // The length byte goes in first and SET_byte is then inserted ahead of it, giving
            // [SET, length, text...]. The cast keeps only the low eight bits of the length.
            _enableCmdBytes.Insert(0, (byte)_enableCmdBytes.Count);
            _enableCmdBytes.Insert(0, StdParams.SET_byte);

            List<Command> cmdScript = new List<Command>();
            // Opens with a GET-type payload and allows up to 5000 for the reply.
            cmdScript.Add(new Command("TELID300pro OPEN", _intControl.getv4Command(0x50, new byte[] { 0xa0, 0xff }, new byte[] { StdParams.GET_byte, 0x00 }), new CommandInfo.MaxWaitTime(5000)));
            // Either the status NDEF read or a fixed 1000 wait sits between OPEN and ENABLE, never
            // both.
            if (!_skipStatusNdef)
            {
                cmdScript.AddRange(Get_TELIDpro_ReadNdef(_intControl, "TELID300pro Status NDEF"));
            }
            else
            {
                cmdScript.Add(new Command("WAIT", new CommandInfo.FixedWaitTime(1000)));
            }
            // Sent through the same 0x50 channel with the same 0xA3 selector as
            // Get_TELIDpro_WriteNdefCommand, carrying the framed enable text built above.
            cmdScript.Add(new Command("TELID300pro ENABLE", _intControl.getv4Command(0x50, new byte[] { 0xa3, 0xff }, _enableCmdBytes.ToArray()), new CommandInfo.MaxWaitTime(5000)));

            return cmdScript;
        }
        /// <summary>
        /// Write TELIDPro Ndef-String(cmd)
        /// Key must be <= 100 bytes
        /// </summary>
        /// <param name="_intControl"></param>
        /// <param name="_ndefCmd"></param>
        /// <returns></returns>
        public static List<Command> Get_TELIDpro_WriteNdefCommand(InterfaceControl _intControl, string _ndefCmd, string _swCmdName = null)
        {
            // Frame layout is [SET_byte, length, ASCII text]; as in the enable command, only the
            // low eight bits of the length are kept.
            List<byte> _prepareByte = new List<byte>();
            _prepareByte.AddRange(ASCII.ToByteArray(_ndefCmd));
            _prepareByte.Insert(0, (byte)_prepareByte.Count);
            _prepareByte.Insert(0, StdParams.SET_byte);

            // The timeout scales with the text length and has a floor; 20 characters give 800,
            // raised to 1500, while 50 characters give 2000.
            int _to = _ndefCmd.Length * 40;
            if(_to < 1500)
            {
                _to = 1500;
            }
            // A null or empty name is replaced by a default that embeds the whole command text.
            if(string.IsNullOrEmpty(_swCmdName))
            {
                _swCmdName = "TELID300pro write NDEF: " + _ndefCmd;
            }

            List<Command> cmdScript = new List<Command>();
            cmdScript.Add(new Command(_swCmdName, _intControl.getv4Command(0x50, new byte[] { 0xa3, 0xff }, _prepareByte.ToArray())
                , new CommandInfo.MaxWaitTime(_to) // min 1500ms, ~40ms each character
                ));

            return cmdScript;
        }
        /// <summary>
        /// Read TELIDPro Ndef-String
        /// </summary>
        /// <param name="_intControl"></param>
        /// <param name="_swCmdName"></param>
        /// <returns></returns>
        public static List<Command> Get_TELIDpro_ReadNdef(InterfaceControl _intControl, string _swCmdName)
        {
            List<Command> cmdScript = new List<Command>();
            // A single GET on selector 0xA2 of channel 0x50, with a 5000 reply limit;
            // Get_TELIDpro_EnableProcess embeds this call.
            cmdScript.Add(new Command(_swCmdName, _intControl.getv4Command(0x50, new byte[] { 0xa2, 0xff }, StdParams.GET), new CommandInfo.MaxWaitTime(5000)));

            return cmdScript;
        }
        /// <summary>
        /// Read TELID64-Block-Content by command name(s)
        /// </summary>
        /// <param name="_intControl"></param>
        /// <param name="_blockAddr"></param>
        /// <param name="_cmdName"></param>
        /// <returns></returns>
        public static List<Command> Get_TELID64_ReadBlock(InterfaceControl _intControl, int _blockAddr, string _cmdName)
        {
            // Wraps the name in a one-element array so the full overload does the work.
            return Get_TELID64_ReadBlocks(_intControl, _blockAddr, 1, new string[] { _cmdName });
        }
        /// <summary>
        /// Read TELID64-Block-Content by block address(es)
        /// </summary>
        /// <param name="_intControl"></param>
        /// <param name="_firstBlockAddr"></param>
        /// <param name="_numBlocks"></param>
        /// <returns></returns>
        public static List<Command> Get_TELID64_ReadBlocks(InterfaceControl _intControl, int _firstBlockAddr, int _numBlocks)
        {
            // Passing null makes the full overload generate default names.
            return Get_TELID64_ReadBlocks(_intControl, _firstBlockAddr, _numBlocks, null);
        }
        /// <summary>
        /// Read TELID64-Block-Content by command name(s) and block address(es)
        /// </summary>
        /// <param name="_intControl"></param>
        /// <param name="_firstBlockAddr"></param>
        /// <param name="_numBlocks"></param>
        /// <param name="_cmdNames"></param>
        /// <returns></returns>
        public static List<Command> Get_TELID64_ReadBlocks(InterfaceControl _intControl, int _firstBlockAddr, int _numBlocks, string[] _cmdNames)
        {
            // Extra names beyond _numBlocks are ignored; too few names throw before any command is
            // built.
            if (_cmdNames != null)
            {
                if (_cmdNames.Length < _numBlocks) { throw new ArgumentException("Not enough Command names!"); }
            }
            else
            {
                // Default names show each address as four hex digits, for example "Read Block:
                // 0x00EC".
                _cmdNames = new string[_numBlocks];

                for (int i = 0; i < _numBlocks; i++)
                {
                    _cmdNames[i] = string.Format("Read Block: 0x{0:X4}", (_firstBlockAddr + i));
                }
            }
            List<Command> cmdScript = new List<Command>();

            int addr = _firstBlockAddr;
            for (int i = 0; i < _numBlocks; i++)
            {
                // Each address is sent as two bytes, high first, so block 0x01EC becomes 0x01,
                // 0xEC; bits above 16 are dropped. Zero or a negative count yields an empty list.
                cmdScript.Add(new Command(_cmdNames[i], _intControl.get3000Command(0xDF, new byte[] { (byte)((addr & 0xff00) >> 8), (byte)(addr & 0xff) })));
                addr++;
            }

            return cmdScript;
        }
        /// <summary>
        /// Write TELID64-Block
        /// </summary>
        /// <param name="_intControl"></param>
        /// <param name="_blockAddr"></param>
        /// <param name="_dataToWrite"></param>
        /// <param name="_cmdName"></param>
        /// <returns></returns>
        public static List<Command> Get_TELID64_WriteBlock(InterfaceControl _intControl, int _blockAddr, byte[] _dataToWrite, string _cmdName, bool _ignoreErrors = false)
        {
            // Only a minimum is enforced here; every byte of a longer array is sent after the two
            // address bytes.
            if (_dataToWrite.Length < 64) { throw new ArgumentException("Not enough bytes to write!"); }

            // The payload is the two address bytes, high byte first, followed by the data.
            List<byte> _data = new List<byte>
            {
                (byte)((_blockAddr & 0xff00) >> 8),
                (byte)(_blockAddr & 0xff)
            };
            _data.AddRange(_dataToWrite);

            List<Command> cmdScript = new List<Command>();

            CommandInfo.ErrorHandling errorHandling = null;
            if(_ignoreErrors)
            {
                errorHandling = new CommandInfo.ErrorHandling(true, true);
            }
            // Uses opcode 0xDE, the same one OverwriteBlock_TELID64 sends directly.
            cmdScript.Add(new Command(_cmdName, _intControl.get3000Command(0xde, _data.ToArray()), null, errorHandling));

            return cmdScript;
        }
        /// <summary>
        /// Overwrite TELID64-Block (Parameter and SPARE_GD)
        /// </summary>
        /// <param name="_intControl"></param>
        /// <param name="_blockAddr"></param>
        /// <param name="_dataToWrite"></param>
        /// <returns></returns>
        public static bool OverwriteBlock_TELID64(InterfaceControl _intControl, int _blockAddr, byte[] _dataToWrite)
        {
            // Arrays longer than 64 are cut to their first 64 bytes, so the payload here always
            // holds exactly 2 + 64 bytes.
            if (_dataToWrite.Length < 64) { throw new ArgumentException("Not enough bytes to write!"); }
            else if (_dataToWrite.Length > 64)
            {
                byte[] _tmpBytesList = _dataToWrite;
                _dataToWrite = new byte[64];
                Array.Copy(_tmpBytesList, _dataToWrite, _dataToWrite.Length);
            }
            // Only blocks 0xEC and 0xED are accepted; any other address throws before anything is
            // sent.
            if ((_blockAddr != 0xec) && (_blockAddr != 0xed)) { throw new ArgumentException("Not implemented block address"); }

            List<byte> _data = new List<byte>
            {
                (byte)((_blockAddr & 0xff00) >> 8),
                (byte)(_blockAddr & 0xff)
            };
            _data.AddRange(_dataToWrite);
            // Up to three sends; a reply with Result 0 returns true at once.
            int _tries = 3;
            while (_tries > 0)
            {
                // Exceptions from building or sending are caught and count as a failed try, so
                // this method only reports failure through its false return.
                try
                {
                    Command _cmd = new Command(string.Format("TELIDProt_OverwriteBlock_TELID64_0x{0:X4}", _blockAddr), _intControl.get3000Command(0xde, _data.ToArray()));
                    CommandResultEventArgs _cmdResult = _intControl.SendAndReceive(_cmd);
                    // A null result or a nonzero Result falls through to the next try.
                    if ((_cmdResult != null) && (_cmdResult.Result == 0))// report success
                    {
                        return true;
                    }
                }
                catch
                {
                }
                // After the third failure the loop ends and false is returned.
                _tries--;
            }
            return false;
        }
        /// <summary>
        /// Read TELID128-Block-Content by command name(s)
        /// </summary>
        /// <param name="_intControl"></param>
        /// <param name="_telidInfo"></param>
        /// <param name="_blockAddr"></param>
        /// <param name="_cmdName"></param>
        /// <returns></returns>
        public static List<Command> Get_TELID128_ReadBlock(InterfaceControl _intControl, TelidInfo _telidInfo, int _blockAddr, string _cmdName)
        {
            // Forwards with a one-name array so the full overload validates and builds the script.
            return Get_TELID128_ReadBlocks(_intControl, _telidInfo, _blockAddr, 1, new string[] { _cmdName });
        }
        /// <summary>
        /// Read TELID128-Block-Content by block address(es)
        /// </summary>
        /// <param name="_intControl"></param>
        /// <param name="_telidInfo"></param>
        /// <param name="_firstBlockAddr"></param>
        /// <param name="_numBlocks"></param>
        /// <returns></returns>
        public static List<Command> Get_TELID128_ReadBlocks(InterfaceControl _intControl, TelidInfo _telidInfo, int _firstBlockAddr, int _numBlocks)
        {
            return Get_TELID128_ReadBlocks(_intControl, _telidInfo, _firstBlockAddr, _numBlocks, null);
        }
        /// <summary>
        /// Read TELID128-Block-Content by command name(s) and block address(es)
        /// </summary>
        /// <param name="_intControl"></param>
        /// <param name="_telidInfo"></param>
        /// <param name="_firstBlockAddr"></param>
        /// <param name="_numBlocks"></param>
        /// <param name="_cmdNames"></param>
        /// <returns></returns>
        public static List<Command> Get_TELID128_ReadBlocks(InterfaceControl _intControl, TelidInfo _telidInfo, int _firstBlockAddr, int _numBlocks, params string[] _cmdNames)
        {
            // Checked before the technology switch, so a negative count throws for every
            // technology.
            if (_numBlocks < 0)
            {
                throw new ArgumentOutOfRangeException("Num blocks must be >= 0!");
            }
            else if (_numBlocks == 0 && (_telidInfo.TelidTechno != TelidTechnologyType.HfPro))
            {
                // A zero count returns an empty script for every technology except HfPro,
                // including Hf001_v1, which would otherwise throw below.
                return new List<Command>();
            }
            if (_cmdNames != null)
            {
                if (_cmdNames.Length < _numBlocks) { throw new ArgumentException("Not enough Command names!"); }
            }
            else
            {
                _cmdNames = new string[_numBlocks];

                for (int i = 0; i < _numBlocks; i++)
                {
                    _cmdNames[i] = string.Format("Read Block: 0x{0:X4}", (_firstBlockAddr + i));
                }
            }

            List<Command> cmdScript = new List<Command>();

            int addr = _firstBlockAddr;
            int dataIndex = 0;
            // Technologies not listed in the switch fall through and return the empty list.
            switch (_telidInfo.TelidTechno)
            {
                // Only reached with a positive count, because a zero count has already returned
                // above.
                case TelidTechnologyType.Hf001_v1:
                    throw new ArgumentException("Not supported for v1 !!");
                case TelidTechnologyType.Hf001_v2:
                    for (int j = 0; j < _numBlocks; j++)
                    {
                        // A three-byte address (bits 0..23) goes to opcode 0xDB, and the Compare
                        // data is the low two address bytes; block 0x0102 sends 0x00, 0x01, 0x02
                        // and compares 0x01, 0x02.
                        cmdScript.Add(new Command(_cmdNames[dataIndex++], _intControl.get3000Command(0xDB, new byte[] { (byte)((addr & 0xff0000) >> 16), (byte)((addr & 0xff00) >> 8), (byte)(addr & 0xff) }), null, null, new CommandInfo.Compare(new byte[] { (byte)((addr & 0xff00) >> 8), (byte)(addr & 0xff) })));
                        addr++;
                    }
                    break;
                case TelidTechnologyType.Uhf:
                    for (int j = 0; j < _numBlocks; j++)
                    {
                        // Each block becomes whatever command sequence UhfTransferCmds returns,
                        // built with the static EpcBytes and the same two-byte compare data as the
                        // HF branch.
                        cmdScript.AddRange(UhfTransferCmds.GetReadBlockCommands(_intControl, EpcBytes, addr, _cmdNames[dataIndex++], new CommandInfo.Compare(new byte[] { (byte)((addr & 0xff00) >> 8), (byte)(addr & 0xff) })));
                        addr++;
                    }
                    break;
                case TelidTechnologyType.HfPro:
                    // Read Multiple Blocks
                    List<byte> _pLoad = new List<byte>() { StdParams.GET_byte, 0x01, (byte)((_firstBlockAddr & 0xff000000u) >> 24), (byte)((_firstBlockAddr & 0xff0000) >> 16), (byte)((_firstBlockAddr & 0xff00) >> 8), (byte)(_firstBlockAddr & 0xff), (byte)((_numBlocks & 0xff00) >> 8), (byte)(_numBlocks & 0xff) };
                    // One start command announces the whole range: GET, 0x01, a four-byte address
                    // and a two-byte count, so counts above 0xFFFF lose their high bits.
                    cmdScript.Add(new Command("TELID300pro start EEPROM PassThrough (TELID->READER)", _intControl.getv4Command(0x50, new byte[] { 0xA4, 0xFF }, _pLoad.ToArray())));
                    // Read Fixd Read Data Command
                    if (_numBlocks > 0)
                    {
                        for (int j = 0; j < _numBlocks; j++)
                        {
                            // Each fetch sends the same GET command and tells blocks apart only by
                            // the four-byte Compare data of its expected address.
                            cmdScript.Add(new Command(_cmdNames[dataIndex++], _intControl.getv4Command(0x50, new byte[] { 0xA6, 0xFF }, StdParams.GET), new CommandInfo.MaxWaitTime(1500), null, new CommandInfo.Compare(new byte[] { (byte)((addr & 0xff000000u) >> 24), (byte)((addr & 0xff0000) >> 16), (byte)((addr & 0xff00) >> 8), (byte)(addr & 0xff) })));
                            addr++;
                        }
                    }
                    else
                    {
                        // With a zero count a single fetch is added, with ErrorHandling(true,
                        // false, false) and no Compare data.
                        cmdScript.Add(new Command("TELID300pro PassThrough Auto", _intControl.getv4Command(0x50, new byte[] { 0xA6, 0xFF }, StdParams.GET), new CommandInfo.MaxWaitTime(1500), new CommandInfo.ErrorHandling(true, false, false)));
                    }
                    break;
            }

            return cmdScript;
        }
        /// <summary>
        /// Write Block
        /// </summary>
        /// <param name="_intControl"></param>
        /// <param name="_telidInfo"></param>
        /// <param name="_blockAddr"></param>
        /// <param name="_dataToWrite"></param>
        /// <param name="_cmdName"></param>
        /// <returns></returns>
        public static List<Command> Get_TELID128_WriteBlock(InterfaceControl _intControl, TelidInfo _telidInfo, int _blockAddr, byte[] _dataToWrite, string _cmdName, bool _ignoreErrors = false, bool _performWakeUpAndCheck = false)
        {
            // At least 128 bytes are required; Hf001_v2 sends every byte of a longer array, and
            // the other branches pass the array on unchanged.
            if (_dataToWrite.Length < 128) { throw new ArgumentException("Not enough bytes to write!"); }

            List<Command> cmdScript = new List<Command>();

            CommandInfo.ErrorHandling errorHandling = null;
            if (_ignoreErrors)
            {
                errorHandling = new CommandInfo.ErrorHandling(true, true);
            }
            // As in the read method, technologies not listed return an empty script.
            switch (_telidInfo.TelidTechno)
            {
                case TelidTechnologyType.Hf001_v1:
                    throw new ArgumentException("Not supported for v1 !!");
                case TelidTechnologyType.Hf001_v2:
                    // Payload is a three-byte address, high first, followed by the data, sent with
                    // opcode 0xDA.
                    List<byte> _pLoad = new List<byte>
                    {
                        (byte)((_blockAddr & 0xff0000) >> 16),
                        (byte)((_blockAddr & 0xff00) >> 8),
                        (byte)(_blockAddr & 0xff)
                    };
                    _pLoad.AddRange(_dataToWrite);
                    // errorHandling is used only by this branch; the HfPro commands are built
                    // without it.
                    cmdScript.Add(new Command(_cmdName, _intControl.get3000Command(0xDA, _pLoad.ToArray()), null, errorHandling));
                    break;
                case TelidTechnologyType.Uhf:
                    // The UHF sequence comes entirely from UhfTransferCmds and uses the static
                    // EpcBytes; _performWakeUpAndCheck is only forwarded on this path.
                    cmdScript.AddRange(UhfTransferCmds.GetWriteBlockCommands(_intControl, EpcBytes, _blockAddr, _cmdName, _dataToWrite, _performWakeUpAndCheck));
                    break;
                case TelidTechnologyType.HfPro:
                    // Write Block Command
                    List<byte> _pLoad2 = new List<byte>() { StdParams.GET_byte, 0x00, (byte)((_blockAddr & 0xff000000u) >> 24), (byte)((_blockAddr & 0xff0000) >> 16), (byte)((_blockAddr & 0xff00) >> 8), (byte)(_blockAddr & 0xff), 0x00, 0x01 };
                    // The start payload names one block with the direction byte 0x00, whereas the
                    // multi-block read uses 0x01 and a caller-given count.
                    cmdScript.Add(new Command("TELID300pro start EEPROM PassThrough (READER->TELID)", _intControl.getv4Command(0x50, new byte[] { 0xA4, 0xFF }, _pLoad2.ToArray())));
                    // The list is cleared and reused for the data frame: SET_byte, 0x80, then all
                    // of _dataToWrite.
                    _pLoad2.Clear();
                    _pLoad2.Add(StdParams.SET_byte);
                    _pLoad2.Add(0x80);
                    _pLoad2.AddRange(_dataToWrite);
                    // Write Data Command
                    cmdScript.Add(new Command(_cmdName, _intControl.getv4Command(0x50, new byte[] { 0xA5, 0xFF }, _pLoad2.ToArray()), new CommandInfo.MaxWaitTime(1500)));
                    break;
            }

            return cmdScript;
        }
    }
}
