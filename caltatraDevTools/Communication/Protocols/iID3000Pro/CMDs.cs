/*
 * Builds iID3000Pro reader commands through get3000Command, choosing between one-byte and
 * three-byte EEPROM address forms.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using caltatra.DevTools.Communication.InterfaceControl.CommandInfo;

namespace caltatra.DevTools.Communication.Protocols.iID3000Pro
{
    public static class CMDs
    {
        public static byte[] Reader_ReadReaderID(Boolean isBtCommand)
        {
            return ProtocolCommands.get3000Command(0xF6, null, isBtCommand);
        }
        public static byte[] Reader_SetAutoOff(byte _value, Boolean isBtCommand)
        {
            return ProtocolCommands.get3000Command(0xf5, new byte[] { _value }, isBtCommand);
        }
        public static byte[] Reader_ReadEEPROM(byte _addr, Boolean isBtCommand)
        {
            return ProtocolCommands.get3000Command(0xFA, new byte[] { _addr }, isBtCommand);
        }
        /// <summary>
        /// Addresses up to 0xFF use the short read command with one address byte. Larger ones use
        /// the three-byte form, with the address sent big-endian and a fixed count of 1: 0x1234
        /// becomes 0x00 0x12 0x34. Bits above 24 are dropped.
        /// </summary>
        public static byte[] Reader_ReadEEPROM(int _addr, Boolean isBtCommand)
        {
            if (_addr <= 0xFF) { return ProtocolCommands.get3000Command(0xFA, new byte[] { (byte)(_addr & 0xFF) }, isBtCommand); }
            else { return ProtocolCommands.get3000Command(0xE3, new byte[] { (byte)((_addr & 0x00FF0000) >> 16), (byte)((_addr & 0x0000FF00) >> 08), (byte)((_addr & 0x000000FF)), 0x01 }, isBtCommand); }
        }
        /// <summary>
        /// Always uses the three-byte address form, with the caller's count in place of the fixed
        /// 1.
        /// </summary>
        public static byte[] Reader_ReadEEPROM(int _addr, byte _numToRead, Boolean isBtCommand)
        {
            return ProtocolCommands.get3000Command(0xE3, new byte[] { (byte)((_addr & 0x00FF0000) >> 16), (byte)((_addr & 0x0000FF00) >> 08), (byte)((_addr & 0x000000FF)), _numToRead}, isBtCommand);
        }
        public static byte[] Reader_WriteEEPROM(byte _addr, byte _value, Boolean isBtCommand)
        {
            return ProtocolCommands.get3000Command(0xF9, new byte[] { _addr, _value }, isBtCommand);
        }
        public static byte[] Reader_WriteEEPROM(int _addr, byte _value, Boolean isBtCommand)
        {
            // Same split as the read overload: the short write for addresses up to 0xFF, otherwise
            // three address bytes followed by the value.
            if (_addr <= 0xFF) { return ProtocolCommands.get3000Command(0xF9, new byte[] { (byte)(_addr & 0xFF), _value }, isBtCommand); }
            else { return ProtocolCommands.get3000Command(0xE2, new byte[] { (byte)((_addr & 0x00FF0000) >> 16), (byte)((_addr & 0x0000FF00) >> 08), (byte)((_addr & 0x000000FF)), _value }, isBtCommand); }
        }
        /// <summary>
        /// Always uses the three-byte address form, even for small addresses, followed by every
        /// given value; _values must be non-null.
        /// </summary>
        public static byte[] Reader_WriteEEPROM(int _addr, byte[] _values, Boolean isBtCommand)
        {
            List<byte> toSend = new List<byte>() { (byte)((_addr & 0x00FF0000) >> 16), (byte)((_addr & 0x0000FF00) >> 08), (byte)((_addr & 0x000000FF)) };
            toSend.AddRange(_values);
            return ProtocolCommands.get3000Command(0xE2, toSend.ToArray(), isBtCommand);
        }
    }
}
