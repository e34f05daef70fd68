/*
 * Reads and writes block 0, a 128-byte block that holds header flags, bootloader fields, the
 * reader ID and the sizes of the memory regions. The constructor checks the length and the block
 * ID byte, then decodes big-endian fields at fixed offsets into properties. ToArray starts from a
 * copy of the bytes that were read and overwrites only the fields this class models, so unmodelled
 * bytes such as firmware data go back unchanged. The three-argument ToArray sets both update flags
 * and then delegates. ToCSVString reports the user and logging sizes converted to bytes.
 */
using System;
using System.Collections.Generic;
using TELIDProtocol.Helpers;
using caltatra.DevTools;
using caltatra.DevTools.Converter;
using System.Linq;

namespace TELIDProtocol.TELID.MemMapHf001v2
{
    public class Hf001v2_Block0General
    {
        /// <summary>
        /// This holds the same array that was passed in, not a copy, and ToArray copies all bytes
        /// it does not overwrite from it.
        /// </summary>
        private readonly byte[] m_ByteArray;
        public byte UpdateFlag { get; set; }
        public byte UpdateFlagRTCC { get; set; }
        public byte TriggerFlag { get; set; }
        public byte BL_Kennung { get; private set; }
        public byte[] BootloaderPW { get; private set; }
        public byte FwUpdateStart { get; private set; }
        public byte FwLength_Block1024 { get; private set; }

        public int ReaderID { get; private set; }
        public int Memory_UserSize { get; set; }
        public int Memory_LogSize { get; set; }
        public int Memory_HistSize { get; set; }

        readonly string sUserMemorySize = "User Memory Size";
        readonly string sLoggingMemorySize = "Logging Memory Size";

        public Hf001v2_Block0General(byte[] _readData)
        {
            m_ByteArray = _readData;

            // ToArray indexes offsets up to 85 and must return exactly 128 bytes, so any other
            // length is rejected here.
            if (_readData.Length != 128)
            {
                throw new Exception("Array length error");
            }

            // Offset 2 must hold 1, and ToArray writes 1 back at this offset.
            if (_readData[2] != 1)
            {
                //not yet initialized
                throw new Exception("HeaderID Error");
            }

            UpdateFlag = _readData[3];
            UpdateFlagRTCC = _readData[4];
            TriggerFlag = _readData[5];
            BL_Kennung = _readData[32];
            // The three password bytes are kept here, but ToArray writes zeros at offsets 33–35.
            BootloaderPW = new byte[] { _readData[33], _readData[34], _readData[35] };
            FwUpdateStart = _readData[36];
            FwLength_Block1024 = _readData[38];

            // This is a 24-bit big-endian value; for example, bytes 0x01, 0x02, 0x03 give 65536 +
            // 512 + 3 = 66051.
            ReaderID = _readData[64] * 65536 + _readData[65] * 256 + _readData[66];

            // Each size is a 16-bit big-endian value from 0 to 65535; for example, bytes 0x00,
            // 0x10 give 16.
            Memory_UserSize = _readData[80] * 256 + _readData[81];
            Memory_LogSize = _readData[82] * 256 + _readData[83];
            Memory_HistSize = _readData[84] * 256 + _readData[85];

            Tracer.WriteLine("TELID General Parameters initialized");
        }

        /// <summary>
        /// The flags are stored first, so the delegated call writes the new values at offsets 3 and
        /// 4; the reader-ID rule of the other overload still applies.
        /// </summary>
        public byte[] ToArray(byte _updateFlag, byte _updateFlageRTCC, int _readerID)
        {
            UpdateFlag = _updateFlag;
            UpdateFlagRTCC = _updateFlageRTCC;

            return ToArray(_readerID);
        }

        public byte[] ToArray(int _readerID)
        {
            // A reader ID of zero or less keeps the ID that was parsed or set earlier.
            if (_readerID > 0)
            {
                this.ReaderID = _readerID;
            }

            // The collection initializer assigns into a copy of the read bytes, so offsets it does
            // not list (for example 36, 38 and 67–79) keep their read values. The masks keep 24
            // bits of ReaderID and 16 bits of each size, so higher bits are lost. Offsets 0 and 1
            // are set to 0 twice, and the later assignment is the one that counts.
            List<byte> _dataOut = new List<byte>(m_ByteArray)
            {
                [0] = 0,
                [1] = 0,
                [2] = 1,
                [3] = UpdateFlag,
                [4] = UpdateFlagRTCC,
                [5] = TriggerFlag,
                [32] = BL_Kennung,
                [33] = 0,
                [34] = 0,
                [35] = 0,

                [64] = (byte)((ReaderID & 0xFF0000) >> 16),
                [65] = Convert.ToByte((ReaderID & 0xFF00) >> 8),
                [66] = Convert.ToByte(ReaderID & 0xFF),
                //RFIdentifier
                //Firmware Version

                [80] = Convert.ToByte((Memory_UserSize & 0xFF00) >> 8),
                [81] = Convert.ToByte((Memory_UserSize & 0xFF)),

                [82] = Convert.ToByte((Memory_LogSize & 0xFF00) >> 8),
                [83] = Convert.ToByte((Memory_LogSize & 0xFF)),

                [84] = Convert.ToByte((Memory_HistSize & 0xFF00) >> 8),
                [85] = Convert.ToByte((Memory_HistSize & 0xFF)),


                [0] = 0,
                [1] = 0,
            };

            // The output length follows m_ByteArray, whose length the constructor checked.
            if (_dataOut.Count != 128)
            {
                Tracer.WriteLine("Not enough bytes to return");
                throw new Exception("ERROR 128Bytes");
            }

            Tracer.WriteLine("TELID General Parameters ToArray");
            return _dataOut.ToArray();
        }


        /// <summary>
        /// The method builds two lines of the form label, separator, value, separator, "Bytes".
        /// Each stored size counts units of 126 bytes, so Memory_UserSize 10 is written as 1260.
        /// The histogram size is not included.
        /// </summary>
        public string ToCSVString(string _listSeparator)
        {
            string _returnString =
                "" +
                StringHelper.GetCsvFieldText(sUserMemorySize, _listSeparator) +
                _listSeparator +
                 //memory size was stored in 126byte blocks - now in bytes
                StringHelper.GetCsvFieldText($"{Memory_UserSize * 126}", _listSeparator) +
                _listSeparator + "Bytes" +
                "\n" +
                StringHelper.GetCsvFieldText(sLoggingMemorySize, _listSeparator) +
                _listSeparator +
                StringHelper.GetCsvFieldText($"{Memory_LogSize * 126}", _listSeparator) +
                _listSeparator + "Bytes" +
                "\n";
                Tracer.WriteLine("TELID General Parameters toCSVString");
            return _returnString;
        }
    }
}
