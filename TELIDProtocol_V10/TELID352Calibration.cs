/*
 * Parses a TELID352 calibration area into 20-byte records using the same steps as the other block
 * parsers here. It validates the header bytes, removes leading bytes through RemoveFirstBytesBlock
 * plus one more, keeps a record whose state byte at offset 7 is odd and not 0xFF, and inserts it
 * at index 0. CurrentCalibration is therefore the last valid record, or null. Each record carries
 * three floats after its eight-byte common header.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using caltatra.DevTools.Converter;

namespace TELIDProtocol
{
    public class TELID352Calibration
    {
        public List<TELID352CalibrationDataset> CalibrationList;
        public TELID352CalibrationDataset CurrentCalibration { get { if (CalibrationList.Count > 0) return CalibrationList[0]; else return null; } }

        public TELID352Calibration()
        {
            CalibrationList = new List<TELID352CalibrationDataset>();
        }

        public TELID352Calibration(byte[] _data)
            : this()
        {
            SetBlocks(_data);
        }

        private void SetBlocks(byte[] _data)
        {
            // Requires 128 bytes or more, header bytes 0, 3, 4, and bytes 0, 4 at offset 128
            // whenever a second block is present.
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
                // Even states and 0xFF are skipped, but their 20 bytes are still removed below, so
                // the records that follow stay aligned.
                if ((data[7] != 0xff) && ((data[7] & 0x01) != 0))
                    CalibrationList.Insert(0, new TELID352CalibrationDataset(data.GetRange(0, 20).ToArray()));

                if (data.Count >= 20)
                    data.RemoveRange(0, 20);
                else
                    data.Clear();
            }
        }
    }
    public class TELID352CalibrationDataset : Base_TELIDCalibration
    {
        public float Vo;
        public float Rx;
        public float Off;

        public TELID352CalibrationDataset(byte[] _data)
        {
            if (_data.Length != 20)
                throw new Exception("T352CalibrationDataset constructor. Wrong number of Bytes.");

            try
            {
                // A date that fails to convert is traced and replaced with 1 January 2000, so the
                // record is still kept.
                this.CalibrationDate = new byte[3] { _data[0], _data[1], _data[2] }.ArrayToDate();
            }
            catch(Exception ex)
            {
                this.CalibrationDate = new DateTime(2000, 1, 1);
                caltatra.DevTools.Tracer.WriteLine(ex.ToString());
                caltatra.DevTools.Tracer.WriteLine(ex.Message);
            }
            this.CalibrationCompanyCoded = _data[3];
            // Only code 0x00 receives a name here. Other codes leave CalibrationCompanyName unset.
            if (this.CalibrationCompanyCoded == 0x00)
                this.CalibrationCompanyName = "Sensor Vendor Inc.";
            this.PhysicalSize = _data[4];
            this.Kind = _data[5];
            this.Condition = _data[6];
            this.CalibrationState = _data[7];

            // Bytes 8–19 are three four-byte floats. They are read without reversal, in the
            // machine's byte order, unlike the reversed floats of the 343 records.
            List<byte> tmp = new List<byte>();
            tmp.AddRange(_data);
            tmp.RemoveRange(0, 8);

            Vo = BitConverter.ToSingle(tmp.GetRange(0, 4).ToArray(), 0);
            Rx = BitConverter.ToSingle(tmp.GetRange(4, 4).ToArray(), 0);
            Off = BitConverter.ToSingle(tmp.GetRange(8, 4).ToArray(), 0);

        }

        public override string ToString()
        {
            string data = "TELID352Calibration\n";
            data += base.ToString();
            data += String.Format("Vo: {0}\n", Vo);
            data += String.Format("Rx: {0}\n", Rx);
            data += String.Format("Off: {0}\n", Off);

            return data;
        }
    }
}
