/*
 * Converts a 128-byte general parameter block to and from named fields, and exports its memory
 * sizes as CSV text. The parameterless constructor fills defaults, and the other constructor
 * parses a block read from the device after checking its length and header byte. ToArray writes
 * the fields back at the same offsets, with reserved ranges zero-filled. Multi-byte numbers are
 * big-endian on both paths. toCSVString reports the page counts converted to bytes.
 */
using System;
using System.Collections.Generic;
using caltatra;
using caltatra.DevTools;

using System.Globalization;
namespace TELIDProtocol
{
    public class TELIDGeneralParameters
    {
        //Parameters
        bool m_CRCProgramEnable;
        public byte UpdateFlag;
        public byte UpdateFlagRTCC;
        public byte TriggerFlag;

        public byte BL_Kennung;
        public byte[] BootloaderPW;
        public byte FwUpdateStart;
        public byte FwLength_Block1024;

        /// <summary>
        /// Packed big-endian into bytes 64-66, so only the low 24 bits survive ToArray.
        /// </summary>
        public int ReaderID;


        /// <summary>
        /// Page counts, each 16-bit big-endian at 80-85; toCSVString multiplies by 126 to get
        /// bytes.
        /// </summary>
        public int Memory_UserSize;
        public int Memory_LogSize;
        public int Memory_HistSize;

        string sUserMemorySize = "User Memory Size";
        string sLoggingMemorySize = "Logging Memory Size";


        public TELIDGeneralParameters()
        {

            m_CRCProgramEnable = false;
            UpdateFlag = 0;
            UpdateFlagRTCC = 0;

            BL_Kennung = 0xFF;
            BootloaderPW = new byte[3] ;
            FwUpdateStart = 0x00;
            FwLength_Block1024 = 0x00;

            ReaderID = 0x000000;

            Memory_HistSize = 0x0000;
            Memory_UserSize = 1; //Conversion to bytes: -> 126 payload bytes / page * n pages  Initial 1
            // With the defaults this gives 4089 - 1 - 0 = 4088 logging pages, so the three sizes
            // sum to 4089.
            Memory_LogSize = 4089 - Memory_UserSize - Memory_HistSize;

            Tracer.WriteLine("TELID General Parameters initialized");
        }

        /// <summary>
        /// Expects the raw 128-byte block; throws before reading any field if the length or header
        /// is wrong.
        /// </summary>
        public TELIDGeneralParameters(bool _CRCEnable, byte[] _readData)
        {
            m_CRCProgramEnable = _CRCEnable;
            if (_readData.Length != 128)
            {
                throw new Exception("Array length error");
            }
            // Byte 2 carries the header identifier 0x01, the same value ToArray writes there.
            if (_readData[2] != 0x01)
            {
                throw new Exception("HeaderID Error");
            }
            UpdateFlag = _readData[3];
            UpdateFlagRTCC = _readData[4];
            TriggerFlag = _readData[5];

            BL_Kennung = _readData[32];
            BootloaderPW = new byte[3] {_readData[33], _readData[34], _readData[35]};
            FwUpdateStart = _readData[36];
            // Byte 37 is not read; the length comes from byte 38.
            FwLength_Block1024 = _readData[38];

            // Big-endian 24-bit value, e.g. bytes 0x01, 0x02, 0x03 give 65536 + 512 + 3 = 66051.
            ReaderID = _readData[64] * 65536 + _readData[65] * 256 + _readData[66];

            // Bytes 0x01 and 0x00 give 256 pages.
            Memory_UserSize = _readData[80] * 256 + _readData[81];
            Memory_LogSize = _readData[82] * 256 + _readData[83];
            Memory_HistSize = _readData[84] * 256 + _readData[85];
            Tracer.WriteLine("TELID General Parameters initialized");

        }

        /// <summary>
        /// Builds the block section by section in offset order, so each loop's bounds must match
        /// its section's offsets for later fields to land in the right place.
        /// </summary>
        public byte[] ToArray()
        {
            List<byte> value = new List<byte>();

            //0-2 PCOM Header
            value.Add(0x00);
            value.Add(0x00);
            value.Add(0x01);
            //3-5 Update flags
            value.Add(UpdateFlag);
            value.Add(UpdateFlagRTCC);
            value.Add(TriggerFlag);
            //6-15 RFU
            for (int i = 6; i <= 15; i++)
            {
                value.Add(0x00);
            }
            //16-31 Reference table
            for (int i = 16; i <= 31; i++)
            {
                value.Add(0x00);
            }
            //32-47 Bootloader parameters
            value.Add(BL_Kennung);
            value.Add(0x00);
            value.Add(0x00);
            value.Add(0x00);
            for (int i = 36; i <= 47; i++)
            {
                value.Add(0x00);
            }
            //48-63 RFU
            for (int i = 48; i <= 63; i++)
            {
                value.Add(0x00);
            }
            //64-79 Unit parameters

            value.Add((byte)((ReaderID & 0xFF0000) >> 16));
            value.Add(Convert.ToByte((ReaderID & 0x00FF00) >> 8));
            value.Add(Convert.ToByte((ReaderID & 0x0000FF)));

            for (int i = 67; i <= 79; i++)
            {
                value.Add(0x00);
            }
            //80-95 Memory parameters
            value.Add(Convert.ToByte((Memory_UserSize & 0xFF00) >> 8));
            value.Add(Convert.ToByte((Memory_UserSize & 0x00FF)));
            value.Add(Convert.ToByte((Memory_LogSize & 0xFF00) >> 8));
            value.Add(Convert.ToByte((Memory_LogSize & 0x00FF)));
            value.Add(Convert.ToByte((Memory_HistSize & 0xFF00) >> 8));
            value.Add(Convert.ToByte((Memory_HistSize & 0x00FF)));

            for (int i = 86; i <= 95; i++)
            {
                value.Add(0x00);
            }

            //96-127 RFU
            for (int i = 96; i <= 127; i++)
            {
                value.Add(0x00);
            }

            if (m_CRCProgramEnable == false)
            {
                value[0] = 0x00;
                value[1] = 0x00;
            }

            // The sections add up to 3+3+10+16+16+16+16+16+32 = 128 bytes, so this fires only if a
            // section's length changes.
            if (value.Count != 128)
            {
                Tracer.WriteLine("Not enough bytes to return");
                throw new Exception("ERROR 128Bytes");
            }
            Tracer.WriteLine("TELID General Parameters ToArray");
            return value.ToArray();

        }

        public string toCSVString()
        {
            string value = "";
            // The separator comes from the current UI culture, so the output is "User Memory
            // Size,126,Bytes" under a comma culture and uses ";" under others.
            string res = CultureInfo.CurrentUICulture.TextInfo.ListSeparator;
            value += sUserMemorySize + res;
            // 126 payload bytes per page: the default 1 page gives 126, and 4088 logging pages
            // give 515088.
            value += string.Format("{0}",Memory_UserSize*126);
            value += res + "Bytes";
            value += "\n";
            value += sLoggingMemorySize + res;
            value += string.Format("{0}",Memory_LogSize*126);
            value += res + "Bytes";
            value += "\n";
            Tracer.WriteLine("TELID General Parameters toCSVString");
            return value;

        }

    }

}
