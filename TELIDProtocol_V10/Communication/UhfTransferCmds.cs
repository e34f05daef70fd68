/*
 * Builds ordered lists of reader commands that move 128-byte blocks between a UHF TELID tag and
 * the reader. Transfers go through a download control register at word 0x001F and a transfer area
 * that starts at word 0x90. A read sets the register to the block number, waits, checks the
 * upload, verifies that the register reads back 0xFF 0x00, and then reads the transfer area. A
 * write first fills the transfer area, then sets the register with bit 14 raised, and can
 * optionally add a wake-up. Every payload is wrapped by getv4Command with 0x30, and the tag's EPC
 * bytes are appended when they are given.
 */
using System.Collections.Generic;

using caltatra.DevTools.Communication.Protocols;
using caltatra.DevTools.Communication.InterfaceControl;
using CommandInfo = caltatra.DevTools.Communication.InterfaceControl.CommandInfo;
using iIDv4 = caltatra.DevTools.Communication.Protocols.iIDv4;

namespace TELIDProtocol.Communication
{
    public class UhfTransferCmds
    {
        /// <summary>
        /// Pause after setting the register when reading or waking up. Write-direction register
        /// sets wait the shorter delay below.
        /// </summary>
        private const int m_DelayTimeReadMs = 205;
        private const int m_DelayTimeWriteMs = 100;

        public const int DataNotUploadedMax = 5;
        public static int DataNotUploadedCounter = 0;

        /// <summary>
        /// Writes 0xFF 0xFF into the download control register and then waits the read delay.
        /// GetWriteBlockCommands appends these commands when a wake-up is requested.
        /// </summary>
        public static List<Command> GetDownloadRegisterWakeUpAndCheckCommands(InterfaceControl _intControl, byte[] _telidEpcBytes)
        {
            //SetCommand: Bit15=1, NumberBits=1, Address=0x001F (DownloadControlRegister)
            List<byte> tmpCmd = new List<byte>();
            tmpCmd.Add(iIDv4.StdParams.SET_byte);
            tmpCmd.Add(0x01);
            tmpCmd.AddRange(new byte[] { 0x00, 0x00, 0x1F });   //address: 0x001F DownloadControlRegister; NumberBits: 1;
            tmpCmd.Add(0xFF);                                   //wakeup pattern
            tmpCmd.Add(0xFF);                                   //check pattern

            if (_telidEpcBytes != null)
                tmpCmd.AddRange(_telidEpcBytes);

            return new List<Command>
            {
                new Command("TELID UHF TRNSF_WriteDownloadRegister", _intControl.getv4Command(0x30, iIDv4.UHF_CMDs.WriteWord, tmpCmd.ToArray()), null, new CommandInfo.ErrorHandling(true, false)),
                new Command("WAIT", new CommandInfo.FixedWaitTime(m_DelayTimeReadMs)) 
            };
        }

        public static List<Command> GetReadBlockCommands(InterfaceControl _intControl, byte[] _telidEpcBytes, int _blockNumber, string _readOpName,
                                                         CommandInfo.Compare _readCompare = null)
        {
            List<byte> tmpByte = new List<byte>();

            //GetCommand: Bit15=0, NumberBits=3, Address=0x0090, CFN64
            tmpByte.Add(iIDv4.StdParams.GET_byte);
            tmpByte.Add((byte)3); //NumberBits

            //Address: 0x0090, CFN64
            tmpByte.AddRange(new byte[] { 0x00, 0x00, 0x90 });
            tmpByte.Add((byte)64);

            if (_telidEpcBytes != null)
                tmpByte.AddRange(_telidEpcBytes);

            List<Command> commands = new List<Command>();
            // Splits the block number into a high byte and a low byte, so block 0x0123 gives 0x01,
            // 0x23. Only the low 16 bits are kept, and bit 14 stays clear because this is a read.
            commands.AddRange(GetDownloadRegisterTransferCommands(_intControl, _telidEpcBytes, new byte[] { (byte)((_blockNumber & 0xFF00) >> 8), (byte)(_blockNumber & 0xFF) }, true));
            // The caller names this step and may pass a Compare that checks the 128 bytes that are
            // returned.
            commands.Add(new Command(_readOpName, _intControl.getv4Command(0x30, iIDv4.UHF_CMDs.ReadWords, tmpByte.ToArray()), null, null, _readCompare));
            return commands;
        }

        public static List<Command> GetWriteBlockCommands(InterfaceControl _intControl, byte[] _telidEpcBytes, int _blockNumber, string _writeOpName,
                                                          byte[] _dataToWrite, bool _performWakeUpAndCheck)
        {
            List<byte> data = new List<byte>();
            data.AddRange(_dataToWrite);

            //fill to data length with '0'
            while (data.Count % 128 != 0)
                data.Add(0x00);

            // Marks the register value as a write, so block 3 becomes 0x4003 and is sent as 0x40,
            // 0x03.
            _blockNumber |= 0x4000; //set bit14 for write

            //SetCommand: Bit15=1, NumberBits=1, Address=0x001F (DownloadControlRegister)
            List<byte> tmpCmd = new List<byte>();
            tmpCmd.Add(iIDv4.StdParams.SET_byte);
            tmpCmd.Add(0x01);
            tmpCmd.AddRange(new byte[] { 0x00, 0x00, 0x1F });                                   //Address: 0x001F DownloadControlRegister; NumberBits: 1;
            tmpCmd.Add((byte)((_blockNumber & 0xFF00) >> 8)); tmpCmd.Add((byte)(_blockNumber & 0xFF));   //write data: 2 bytes (Block of the DownloadControlRegister to write)

            if (_telidEpcBytes != null)
                tmpCmd.AddRange(_telidEpcBytes);

            List<Command> commands = new List<Command>();
            // The transfer words are written before the register is set, so the block contents are
            // in place when the register write runs.
            commands.AddRange(GetWriteTransferBlockCommands(_intControl, _telidEpcBytes, data));

            //sets the DownloadControlRegister to modify block in telid memory
            commands.AddRange(GetDownloadRegisterTransferCommands(_intControl, _telidEpcBytes, new byte[] { (byte)((_blockNumber & 0xFF00) >> 8), (byte)(_blockNumber & 0xFF) }, false));

            if (_performWakeUpAndCheck)
                commands.AddRange(GetDownloadRegisterWakeUpAndCheckCommands(_intControl, _telidEpcBytes).ToArray());

            commands.Add(new Command(_writeOpName));

            return commands;
        }

        /// <summary>
        /// Sets the register to _drContents and waits. Reads use 205 ms and writes use 100 ms. It
        /// then checks that the data was uploaded and reads the register back. _drContents must
        /// hold at least two bytes.
        /// </summary>
        private static List<Command> GetDownloadRegisterTransferCommands(InterfaceControl _intControl, byte[] _telidEpcBytes, byte[] _drContents,
                                                                         bool _readFromEEPROM)
        {
            List<byte> tmpCmd = new List<byte>();
            tmpCmd.Add(iIDv4.StdParams.SET_byte);
            tmpCmd.Add(0x01);

            //SetCommand Address=0x001F DownloadControlRegister, NumberBits: 1; 
            tmpCmd.AddRange(new byte[] { 0x00, 0x00, 0x1F }); tmpCmd.Add(_drContents[0]); tmpCmd.Add(_drContents[1]);

            if (_telidEpcBytes != null)
                tmpCmd.AddRange(_telidEpcBytes);

            List<byte> tmpCmd2 = new List<byte>();
            tmpCmd2.Add(iIDv4.StdParams.GET_byte);
            tmpCmd2.Add(0x01);

            //GetCommand Bit15=0, NumberBits=1, Address=0x001F DownloadControlRegister; Block of the DownloadControlRegister to read
            tmpCmd2.AddRange(new byte[] { 0x00, 0x00, 0x1F }); tmpCmd2.Add(0x01);

            if (_telidEpcBytes != null)
                tmpCmd2.AddRange(_telidEpcBytes);

            List<Command> commands = new List<Command>();
            commands.Add(new Command("TELID UHF TRNSF_WriteDownloadRegister", _intControl.getv4Command(0x30, iIDv4.UHF_CMDs.WriteWord, tmpCmd.ToArray()), null, new CommandInfo.ErrorHandling(true, false)));

            if (_readFromEEPROM)
                commands.Add(new Command("WAIT", new CommandInfo.FixedWaitTime(m_DelayTimeReadMs)));
            else
                commands.Add(new Command("WAIT", new CommandInfo.FixedWaitTime(m_DelayTimeWriteMs)));

            //check data is uploaded, if not do a wake up and check
            commands.Add(new Command("TELID UHF Check data uploaded", _intControl.getv4Command(0x30, iIDv4.UHF_CMDs.ReadEPCCode, new byte[] { 1, 8, 1, 0x84, 3, 0, 1, 0x80}), 
                                    null, new CommandInfo.ErrorHandling(false, true, false)));

            //verify there was no error in setting download block register
            tmpCmd2[1] = 1;         //change the length of data
            tmpCmd2[4] = 0x1F;      //retrive only DownloadControlRegister
            tmpCmd2[5] = 0x01;      //block of the DownloadControlRegister to read

            // Reads one block of the register and compares it with 0xFF 0x00. That value confirms
            // that setting the register was accepted.
            commands.Add(new Command("TELID UHF TRNSF_ReadDownloadRegister", _intControl.getv4Command(0x30, iIDv4.UHF_CMDs.ReadWords, tmpCmd2.ToArray()),
                                      null, null, new CommandInfo.Compare(new byte[] { 0xFF, 0x00 })));

            return commands;
        }

        /// <summary>
        /// Emits 64 word writes, each carrying two bytes, to words 0x90 through 0xCF, which is 128
        /// bytes in all. The method consumes the list it is given from the front, so it needs at
        /// least 128 bytes.
        /// </summary>
        private static List<Command> GetWriteTransferBlockCommands(InterfaceControl _intControl, byte[] _telidEpcBytes, List<byte> _dataToWrite)
        {
            List<Command> commands = new List<Command>();
            List<byte> tmpCmd = new List<byte>();
            
            //we write two bytes per command
            int cnt = 0;
            byte tmpAddress = 0x90;
            while (cnt < 128)
            {
                tmpCmd.Clear();
                tmpCmd.Add(iIDv4.StdParams.SET_byte);
                tmpCmd.Add(0x03);

                tmpCmd.AddRange(new byte[] { 0x00, 0x00, tmpAddress });
                tmpCmd.Add(_dataToWrite[0]); tmpCmd.Add(_dataToWrite[1]);

                if (_telidEpcBytes != null)
                    tmpCmd.AddRange(_telidEpcBytes);

                // The step name carries the target word in hex, for example "Word: 0x90" for the
                // first command.
                commands.Add(new Command(string.Format("TELID UHF Write Transfer Block. Word: 0x{0:X2}", tmpAddress), _intControl.getv4Command(0x30, iIDv4.UHF_CMDs.WriteWord, tmpCmd.ToArray())));

                tmpAddress++;
                cnt += 2;
                // Dropping the two bytes just sent moves the next pair to index 0, which keeps the
                // indexing above fixed.
                _dataToWrite.RemoveRange(0, 2);
            }

            return commands;
        }
    }
}
