/*
 * Parses a TELID354 calibration area into 20-byte records whose payload is an ADC range. SetBlocks
 * validates the header bytes, strips leading bytes through RemoveFirstBytesBlock plus one more
 * byte, and inserts each record whose state byte is odd and not 0xFF at index 0.
 * CurrentCalibration therefore returns the last valid record in memory order, or null when none
 * passed. Any exception from a record's constructor ends parsing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using caltatra.DevTools.Converter;

namespace TELIDProtocol
{
    public class TELID354Calibration
    {
        public List<TELID354CalibrationDataset> CalibrationList;
        public TELID354CalibrationDataset CurrentCalibration { get { if (CalibrationList.Count > 0) return CalibrationList[0]; else return null; } }

        public TELID354Calibration()
        {
            CalibrationList = new List<TELID354CalibrationDataset>();
        }

        public TELID354Calibration(byte[] _data)
            : this()
        {
            SetBlocks(_data);
        }

        private void SetBlocks(byte[] _data)
        {
            // Fewer than 128 bytes, or header bytes other than 0, 3, 4 (and 0, 4 at offset 128
            // when present), throw before any record is read.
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

            // Each pass removes exactly 20 bytes whether or not the record is kept. A shorter tail
            // is left unread.
            while (data.Count >= 20)
            {
                if ((data[7] != 0xff) && ((data[7] & 0x01) != 0))
                    CalibrationList.Insert(0, new TELID354CalibrationDataset(data.GetRange(0, 20).ToArray()));

                if (data.Count >= 20)
                    data.RemoveRange(0, 20);
                else
                    data.Clear();
            }
        }
    }
    public class TELID354CalibrationDataset : Base_TELIDCalibration
    {
        public ushort ADC_Max;
        public ushort ADC_Min;

        public TELID354CalibrationDataset(byte[] _data)
        {
            if (_data.Length != 20)
                throw new Exception("TELID354CalibrationDataset constructor. Wrong number of Bytes.");

            try
            {
                // An unconvertible date is traced and replaced with 1 January 2000 rather than
                // rejecting the record.
                this.CalibrationDate = new byte[3] { _data[0], _data[1], _data[2] }.ArrayToDate();
            }
            catch (Exception ex)
            {
                this.CalibrationDate = new DateTime(2000, 1, 1);
                caltatra.DevTools.Tracer.WriteLine(ex.ToString());
                caltatra.DevTools.Tracer.WriteLine(ex.Message);
            }
            this.CalibrationCompanyCoded = _data[3];
            // Only code 0x00 gets a name. Other codes leave CalibrationCompanyName unset.
            if (this.CalibrationCompanyCoded == 0x00)
                this.CalibrationCompanyName = "Sensor Vendor Inc.";
            this.PhysicalSize = _data[4];
            this.Kind = _data[5];
            this.Condition = _data[6];
            this.CalibrationState = _data[7];

            // ADC_Min comes from bytes 8–9 and ADC_Max from bytes 10–11, both big-endian. Bytes
            // 12–19 are not read. Example: 0x00,0x64 and 0x0F,0xA0 give a minimum of 100 and a
            // maximum of 4000.
            List<byte> tmp = new List<byte>();
            tmp.AddRange(_data);
            tmp.RemoveRange(0, 8);
            ADC_Min = (ushort)((tmp[0] * 256) + tmp[1]);
            tmp.RemoveRange(0, 2);
            ADC_Max = (ushort)((tmp[0] * 256) + tmp[1]);
        }

        public override string ToString()
        {
            string data = "TELID354Calibration\n";
            data += base.ToString();
            data += String.Format("ADC max: {0}\n", ADC_Max);
            data += String.Format("ADC min: {0}\n", ADC_Min);

            return data;
        }
    }
}
