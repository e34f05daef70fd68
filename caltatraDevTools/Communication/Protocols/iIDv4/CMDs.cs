/*
 * Holds the two-byte command codes of the v4 protocol, grouped by function into structs of static
 * arrays, and builds reader commands from them with getv4Command. Each code is passed whole as the
 * command part, so both of its bytes go into the frame after the group byte. The same first byte,
 * such as 0x10, appears in several structs, so the struct a code is taken from matters. StdParams
 * supplies the get or set selector that leads the parameters.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using caltatra.DevTools.Communication.InterfaceControl.CommandInfo;
using caltatra.DevTools.Communication.InterfaceControl;

namespace caltatra.DevTools.Communication.Protocols.iIDv4
{
    /// <summary>
    /// The builders below send codes from this struct with group 0x10. Codes mostly step by two
    /// from 0x10 to 0x46, but GetSetHoppingStep at 0x1D sits between two even codes.
    /// </summary>
    public struct Reader_CMDs
    {
        public static readonly byte[] GetReaderInformation = { 0x10, 0xFF };
        public static readonly byte[] GetSetBaudrate = { 0x12, 0xFF };
        public static readonly byte[] GetSetRFState = { 0x14, 0xFF };
        public static readonly byte[] GetSetPower = { 0x16, 0xFF };
        public static readonly byte[] GetSetRFFrequency = { 0x18, 0xFF };
        public static readonly byte[] GetSetQ = { 0x1A, 0xFF };
        public static readonly byte[] GetStartStopAutoHop = { 0x1C, 0xFF };
        public static readonly byte[] GetSetHoppingStep = { 0x1D, 0xFF };
        public static readonly byte[] GetSetFilterProfile = { 0x1E, 0xFF };
        public static readonly byte[] GetSetOptionflag = { 0x20, 0xFF };
        public static readonly byte[] SelectAntenna = { 0x22, 0xFF };
        public static readonly byte[] ReadWriteConfigEEPROM = { 0x24, 0xFF };
        public static readonly byte[] SoftReset = { 0x26, 0xFF };
        public static readonly byte[] GetHardwareInformation = { 0x28, 0xFF };
        public static readonly byte[] DeviceOff = { 0x2A, 0xFF };
        public static readonly byte[] ReadWriteDataMemory = { 0x2C, 0xFF };
        public static readonly byte[] SetOutput = { 0x2E, 0xFF };
        public static readonly byte[] SetBuzzer = { 0x30, 0xFF };
        public static readonly byte[] SetLED = { 0x32, 0xFF };
        public static readonly byte[] Display = { 0x34, 0xFF };
        public static readonly byte[] ReadWriteTimeDate = { 0x36, 0xFF };
        public static readonly byte[] StopScript = { 0x38, 0xFF };
        public static readonly byte[] Bluetooth = { 0x3A, 0xFF };
        public static readonly byte[] GetBattery = { 0x3C, 0xFF };
        public static readonly byte[] GetTrigger = { 0x3E, 0xFF };
        public static readonly byte[] AutoOffUhf = { 0x40, 0xFF };
        public static readonly byte[] GetInternalSensor = { 0x42, 0xFF };
        public static readonly byte[] SpcTrigger = { 0x44, 0xFF };
        public static readonly byte[] SelectSelectionUhf = { 0x46, 0xFF };
    }

    /// <summary>
    /// The trailing comments give the first byte in decimal; for example, 0xA0 is 160.
    /// </summary>
    public struct UHF_CMDs
    {
        public static readonly byte[] ReadEPCCode = { 0x10, 0xFF };
        public static readonly byte[] ReadWords = { 0x12, 0xFF };
        public static readonly byte[] WriteWord = { 0x14, 0xFF };
        public static readonly byte[] Kill = { 0x16, 0xFF };
        public static readonly byte[] Lock = { 0x18, 0xFF };
        public static readonly byte[] Access = { 0x1A, 0xFF };
        public static readonly byte[] BlockWrite = { 0x1C, 0xFF };
        public static readonly byte[] BlockErase = { 0x1E, 0xFF };
        public static readonly byte[] UhfExtendedInventory = { 0x20, 0xFF };
        public static readonly byte[] UhfAccessOperation = { 0xA0, 0xFF }; //160
        public static readonly byte[] DirectCustomCommands = { 0xD0, 0xFF }; //208
        public static readonly byte[] ExtendedDirectCustomCommands = { 0xD2, 0xFF }; //210
        public static readonly byte[] ISO18000_6C_Direct = { 0xD4, 0xFF }; //212

        public static readonly byte[] ReadTemperature = { 0xB0, 0xFF }; //176
        public static readonly byte[] GetSensorUHF = { 0xC0, 0xFF }; //192
    }

    /// <summary>
    /// HF codes are laid out in blocks: UID reads at 0x20 to 0x26, ROC reads at 0x30 and 0x32,
    /// ISO15693 block commands at 0x40 to 0x46, iIDG blocks at 0x50 to 0x58 and iIDL at 0x60 to
    /// 0x6C.
    /// </summary>
    public struct HF_CMDs
    {
        public static readonly byte[] ReadUID_ISO15693 = { 0x20, 0xFF };
        public static readonly byte[] ReadUID_iIDG = { 0x22, 0xFF };
        public static readonly byte[] ReadUID_ISO14443A = { 0x24, 0xFF };
        public static readonly byte[] ReadUID_ISO14443B = { 0x26, 0xFF };
        public static readonly byte[] ReadROC_iIDL = { 0x30, 0xFF };
        public static readonly byte[] ReadROC_iIDG = { 0x32, 0xFF };
        public static readonly byte[] WriteBlock_ISO15693 = { 0x40, 0xFF };
        public static readonly byte[] ReadBlock_ISO15693 = { 0x42, 0xFF };
        public static readonly byte[] LockBlock_ISO15693 = { 0x44, 0xFF };
        public static readonly byte[] Transparent_ISO15693 = { 0x46, 0xFF };
        public static readonly byte[] ReadBlock_iIDG = { 0x50, 0xFF };
        public static readonly byte[] WriteBlock_iIDG = { 0x52, 0xFF };
        public static readonly byte[] ReadBlock16_iIDG = { 0x54, 0xFF };
        public static readonly byte[] WriteBlock16_iIDG = { 0x56, 0xFF };
        public static readonly byte[] SetLockBit_iIDG = { 0x58, 0xFF };
        public static readonly byte[] ReadBlock_iIDL = { 0x60, 0xFF };
        public static readonly byte[] WriteBlock_iIDL = { 0x62, 0xFF };
        public static readonly byte[] WriteConfig_iIDL = { 0x64, 0xFF };
        public static readonly byte[] ReadBlockI2C_iIDL = { 0x66, 0xFF };
        public static readonly byte[] WriteBlockI2C_iIDL = { 0x68, 0xFF };
        public static readonly byte[] ReadI2C_1_iIDL = { 0x6A, 0xFF };
        public static readonly byte[] WriteI2C_1_iIDL = { 0x6C, 0xFF };
    }

    public struct LEGIC_CMDs
    {
        public static readonly byte[] ReadUID_LEGIC_RF = { 0x10, 0xFF };
        public static readonly byte[] Transparent = { 0xD0, 0xFF }; //208
    }

    public struct BEEtelli_CMDs
    {
        public static readonly byte[] GetSetMode = { 0x10, 0xFF };
        public static readonly byte[] GetListType = { 0x12, 0xFF };
        public static readonly byte[] StartStop = { 0x14, 0xFF };
        public static readonly byte[] ReadListData = { 0x16, 0xFF };
    }

    /// <summary>
    /// Script codes step by two, except Separator at 0x2F, which sits between Replace at 0x2E and
    /// BtEject at 0x30.
    /// </summary>
    public struct SCRIPT_CMDs
    {
        public static readonly byte[] GetTrigger_OLD = { 0x10, 0xFF };
        public static readonly byte[] Wait = { 0x12, 0xFF };
        public static readonly byte[] Sleep = { 0x14, 0xFF };
        public static readonly byte[] Branch = { 0x16, 0xFF };
        public static readonly byte[] ifBranch = { 0x18, 0xFF };
        public static readonly byte[] GetSetWorkingRegister = { 0x1A, 0xFF };
        public static readonly byte[] IncDecWorkingRegister = { 0x1C, 0xFF };
        public static readonly byte[] HostOutput = { 0x1E, 0xFF };
        public static readonly byte[] HostInput = { 0x20, 0xFF };
        public static readonly byte[] ExecuteHostInput = { 0x22, 0xFF };
        public static readonly byte[] DisplayMenu = { 0x24, 0xFF };
        public static readonly byte[] SetSelectedMenu = { 0x26, 0xFF };
        public static readonly byte[] WriteMPCDataset = { 0x28, 0xFF };
        public static readonly byte[] Stack = { 0x2A, 0xFF };
        public static readonly byte[] Convert = { 0x2C, 0xFF };
        public static readonly byte[] Replace = { 0x2E, 0xFF };
        public static readonly byte[] Separator = { 0x2F, 0xFF };
        public static readonly byte[] BtEject = { 0x30, 0xFF };
        public static readonly byte[] FindAndReplace = { 0x32, 0xFF };
    }
    /// <summary>
    /// The comments give each first byte in decimal.
    /// </summary>
    public struct Service_CMDs
    {
        public static readonly byte[] ServiceReader = { 0x10, 0xFF };   //16
        public static readonly byte[] ServiceAS3993 = { 0x30, 0xFF };   //48
        public static readonly byte[] ServiceCLRC663 = { 0x50, 0xFF };  //80
        public static readonly byte[] ServiceLEGIC = { 0x80, 0xFF };    //128
    }
    /// <summary>
    /// GET_byte and SET_byte lead the parameter list of get-or-set commands, 0x01 to read and 0x00
    /// to write, as the EEPROM builders below show. GET and SET wrap them as arrays for commands
    /// whose only parameter is the selector.
    /// </summary>
    public struct StdParams
    {
        public static readonly byte GET_byte = 0x01;
        public static readonly byte SET_byte = 0x00;
        public static readonly byte[] GET = { GET_byte };
        public static readonly byte[] SET = { SET_byte };
    }

    /// <summary>
    /// Every builder here uses group 0x10 with codes from Reader_CMDs.
    /// </summary>
    public class CMDs
    {
        /// <summary>
        /// Group 0x10, code 0x10 0xFF and parameter 0x01 give a length of 1 + 2 + 1 + 2 = 6, so the
        /// frame is 0x02 0x44 0x00 0x06 0x10 0x10 0xFF 0x01 followed by the CRC16.
        /// </summary>
        public static byte[] Reader_ReadReaderID()
        {
            return ProtocolCommands.getv4Command(0x10, Reader_CMDs.GetReaderInformation, StdParams.GET);
        }
        /// <summary>
        /// The parameters are the get selector, the controller byte, a 24-bit big-endian address
        /// and the count. Address 0x012345 is sent as 0x01 0x23 0x45, and bits above 24 are
        /// dropped. The v4 length is 1 + 2 + 6 + 2 = 11.
        /// </summary>
        public static byte[] Reader_ReadEEPROM(byte _controller, int _addr, byte _numToRead)
        {
            return ProtocolCommands.getv4Command(0x10,Reader_CMDs.ReadWriteConfigEEPROM,
                                                 new Byte[] {StdParams.GET_byte, _controller, (byte)((_addr & 0x00FF0000)>>16), (byte)((_addr & 0x0000FF00)>>8), (byte)(_addr & 0x000000FF), _numToRead});
        }
        /// <summary>
        /// Uses the set selector and the same controller and address layout as the read, followed
        /// by every byte of _toWrite, which must be non-null. The v4 length is 10 plus the data
        /// length, so 4 data bytes give 14.
        /// </summary>
        public static byte[] Reader_WriteEEPROM(byte _controller, int _addr, byte[] _toWrite)
        {
            List<byte> _params = new List<byte>();
            _params.Add(StdParams.SET_byte);
            _params.Add(_controller);
            _params.Add((byte)((_addr & 0x00FF0000) >> 16));
            _params.Add((byte)((_addr & 0x0000FF00) >> 8));
            _params.Add((byte)(_addr & 0x000000FF));
            _params.AddRange(_toWrite);
            return ProtocolCommands.getv4Command(0x10, Reader_CMDs.ReadWriteConfigEEPROM, _params.ToArray());
        }
    }
}
