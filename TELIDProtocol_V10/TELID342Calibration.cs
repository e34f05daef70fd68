/*
 * Parses a TELID342 calibration area into a list of 20-byte records. SetBlocks first checks the
 * header bytes. It then passes the buffer through Hf001v2_BlockFunctions.RemoveFirstBytesBlock,
 * drops one more byte, and reads consecutive 20-byte slices. A slice is kept when its state byte
 * at offset 7 is not 0xFF and has bit 0 set. Kept slices are inserted at index 0, so
 * CurrentCalibration is the last valid record in memory order, or null if none is kept.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using caltatra.DevTools.Converter;

namespace TELIDProtocol
{
    public class TELID342Calibration
    {
        public List<TELID342CalibrationDataset> CalibrationList;
        public TELID342CalibrationDataset CurrentCalibration { get { if (CalibrationList.Count > 0) return CalibrationList[0]; else return null; } }

        public TELID342Calibration()
        {
            CalibrationList = new List<TELID342CalibrationDataset>();
        }

        public TELID342Calibration(byte[] _data)
            : this()
        {
            SetBlocks(_data);
        }

        private void SetBlocks(byte[] _data)
        {
            // Fewer than 128 bytes throws before any header check. Bytes 0–2 must read 0, 3, 4,
            // and when a second block follows, bytes 128–129 must read 0, 4.
            if (_data.Length < 128) throw new Exception("Not enough bytes!");

            if (_data[0] != 0) throw new Exception("CalibrationBlockID Error");
            if (_data[1] != 3) throw new Exception("CalibrationBlockID Error");
            if (_data[2] != 4) throw new Exception("CalibrationBlockID Error");

            if (_data.Length > 128)
            {
                if (_data[128] != 0) throw new Exception("CalibrationBlockID Error");
                if (_data[129] != 4) throw new Exception("CalibrationBlockID Error");
            }

            List<byte> data = new List<byte>();
            data.AddRange(TELID.MemMapHf001v2.Hf001v2_BlockFunctions.RemoveFirstBytesBlock(_data));
            data.RemoveAt(0);

            while (data.Count >= 20)
            {
                // 0xFF is excluded by name because it would otherwise pass the bit-0 test. States
                // 0x01 and 0x03 are kept, while 0x00 and 0x02 are skipped.
                if ((data[7] != 0xff) && ((data[7] & 0x01) != 0))
                    CalibrationList.Insert(0, new TELID342CalibrationDataset(data.GetRange(0, 20).ToArray()));

                // A slice is consumed whether or not it was kept, which keeps later records
                // aligned. A leftover tail shorter than 20 bytes ends the loop without being read.
                if (data.Count >= 20)
                    data.RemoveRange(0, 20);
                else
                    data.Clear();
            }
        }
    }
    /// <summary>
    /// Decoding expects exactly 20 bytes: an eight-byte common header followed by six coefficients.
    /// </summary>
    public class TELID342CalibrationDataset : Base_TELIDCalibration
    {
        public int C1;
        public int C2;
        public int C3;
        public int C4;
        public int C5;
        public int C6;

        public TELID342CalibrationDataset(byte[] _data)
        {
            if (_data.Length != 20)
                throw new Exception("T342CalibrationDataset constructor. Wrong number of Bytes.");

            try
            {
                // The date bytes go to ArrayToDate in stored order. A failure is traced and
                // replaced by 1 January 2000.
                this.CalibrationDate = new byte[3] { _data[0], _data[1], _data[2] }.ArrayToDate();
            }
            catch (Exception ex)
            {
                this.CalibrationDate = new DateTime(2000, 1, 1);
                caltatra.DevTools.Tracer.WriteLine(ex.ToString());
                caltatra.DevTools.Tracer.WriteLine(ex.Message);
            }
            this.CalibrationCompanyCoded = _data[3];
            // Only codes 0x00 and 0x10 receive a name. Any other code leaves
            // CalibrationCompanyName unset here.
            switch (this.CalibrationCompanyCoded)
            {
                case 0x00:
                    this.CalibrationCompanyName = "Sensor Vendor Inc.";
                    break;
                case 0x10:
                    this.CalibrationCompanyName = "Calibration Partner";
                    break;
            }
            this.PhysicalSize = _data[4];
            this.Kind = _data[5];
            this.Condition = _data[6];
            this.CalibrationState = _data[7];
            // The coefficients come from bytes 8–19 as big-endian pairs, each in the range
            // 0–65535.
            C1 = (_data[8] * 256) + _data[9];
            C2 = (_data[10] * 256) + _data[11];
            C3 = (_data[12] * 256) + _data[13];
            C4 = (_data[14] * 256) + _data[15];
            C5 = (_data[16] * 256) + _data[17];
            C6 = (_data[18] * 256) + _data[19];
        }

        public override string ToString()
        {
            string data = "TELID342Calibration\n";
            data += base.ToString();
            data += String.Format("C1: {0}\n", C1);
            data += String.Format("C2: {0}\n", C2);
            data += String.Format("C3: {0}\n", C3);
            data += String.Format("C4: {0}\n", C4);
            data += String.Format("C5: {0}\n", C5);
            data += String.Format("C6: {0}\n", C6);

            return data;
        }
    }
}
