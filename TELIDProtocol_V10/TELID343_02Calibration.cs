/*
 * Parses a TELID343_02 calibration area into 24-byte records. SetBlocks validates the header
 * bytes, strips the leading bytes through RemoveFirstBytesBlock plus one more byte, and reads
 * consecutive 24-byte slices. A slice whose state byte is odd and not 0xFF is inserted at index 0,
 * so CurrentCalibration is the last valid slice in memory order. TELID343_02CalibrationDataset
 * turns each slice into the base fields, a formatted database identifier, a packed date and mode,
 * and two floats.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using caltatra.DevTools.Converter;

namespace TELIDProtocol
{
    public class TELID343_02Calibration
    {
        public List<TELID343_02CalibrationDataset> CalibrationList;
        public TELID343_02CalibrationDataset CurrentCalibration { get { if (CalibrationList.Count > 0) return CalibrationList[0]; else return null; } }

        public TELID343_02Calibration()
        {
            CalibrationList = new List<TELID343_02CalibrationDataset>();
        }

        public TELID343_02Calibration(byte[] _data)
            : this()
        {
            SetBlocks(_data);
        }

        private void SetBlocks(byte[] _data)
        {
            // At least 128 bytes are required, and the buffer must begin 0, 3, 4. When it is
            // longer, bytes 128–129 must read 0, 4.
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

            // Every pass consumes 24 bytes whether or not the slice is kept. A tail shorter than
            // 24 bytes ends the loop without being parsed.
            while (data.Count >= 24)
            {
                if ((data[7] != 0xff) && ((data[7] & 0x01) != 0))
                    CalibrationList.Insert(0, new TELID343_02CalibrationDataset(data.GetRange(0, 24).ToArray()));

                if (data.Count >= 24)
                    data.RemoveRange(0, 24);
                else
                    data.Clear();
            }
        }

    }

    public class TELID343_02CalibrationDataset : Base_TELIDCalibration
    {
        public string Garviza_Database;
        public DateTime Garviza_CalibTime;
        public string Garviza_CalibMode;
        public float P_16384;
        public float P_49152;


        public TELID343_02CalibrationDataset(byte[] _data)
        {
            if (_data.Length != 24)
                throw new Exception("TELID343_02CalibrationDataset constructor. Wrong number of Bytes.");

            try
            {
                this.CalibrationDate = new byte[3] { _data[0], _data[1], _data[2] }.ArrayToDate();
            }catch (Exception ex)
            {
                this.CalibrationDate = new DateTime(2000, 1, 1);
                caltatra.DevTools.Tracer.WriteLine(ex.ToString());
                caltatra.DevTools.Tracer.WriteLine(ex.Message);
            }
            this.CalibrationCompanyCoded = _data[3];
            // Codes 0x00, 0x10 and 0x20 are given names. Any other code leaves
            // CalibrationCompanyName unset here.
            switch (this.CalibrationCompanyCoded)
            {
                case 0x00:
                    this.CalibrationCompanyName = "Sensor Vendor Inc.";
                    break;
                case 0x10:
                    this.CalibrationCompanyName = "Calibration Partner";
                    break;
                case 0x20:
                    this.CalibrationCompanyName = "GARVIZA";
                    break;
            }
            this.PhysicalSize = _data[4];
            this.Kind = _data[5];
            this.Condition = _data[6];
            this.CalibrationState = _data[7];

            byte[] _data1 = new byte[2] { _data[8], _data[9] };
            byte[] _data2 = new byte[2] { _data[10], _data[11] };

            // Bytes 8–9 split into six bits for Database_F (the top of byte 8) and ten bits for
            // Database_P (the low two bits of byte 8 plus byte 9). Bytes 10–11 form Database_E,
            // big-endian. Example: 0x05,0x10 and 0x00,0x07 give F 1, P 1040 and E 7.
            int Database_P = ((_data1[0] & 0x03) << 10) + _data1[1];
            int Database_F = (_data1[0] & 0xFC) >> 2;
            int Database_E = _data2[0] * 256 + _data2[1]; ;

            // With the example values above, the resulting string is "E01F00007P1040".
            Garviza_Database = string.Format("E{0:d2}F{1:d5}P{2:d4}", Database_F, Database_E, Database_P);

            // Bytes 14–15 pack a date and a mode. The top five bits are years after 2010, the next
            // four the month, the next five the day, and the low two bits the mode. Example:
            // 0x29,0x15 gives 5 February 2015 with mode 1, "PA". An impossible date falls back to
            // 1 January 2000.
            UInt16 tmp = (UInt16)(_data[14] * 256 + _data[15]);
            try
            {
                Garviza_CalibTime = new DateTime(((tmp & 0xF800) >> 11) + 2010, (tmp & 0x0780) >> 7, (tmp & 0x007C) >> 2);
            }
            catch (Exception ex)
            {
                Garviza_CalibTime = new DateTime(2000, 1, 1);
                caltatra.DevTools.Tracer.WriteLine(ex.ToString());
                caltatra.DevTools.Tracer.WriteLine(ex.Message);
            }

            // Masking with 0x03 can only yield 0 to 3, so each packed value maps to one of the
            // four named modes.
            switch (tmp & 0x03)
            {
                case 0:
                    Garviza_CalibMode = "PR"; break;
                case 1:
                    Garviza_CalibMode = "PA"; break;
                case 2:
                    Garviza_CalibMode = "PAA"; break;
                case 3:
                    Garviza_CalibMode = "AUX"; break;
                default:
                    Garviza_CalibMode = "X"; break;
            }

            // Bytes 16–23 hold the two floats. On a little-endian machine, reversing all eight
            // bytes flips each float's byte order and also swaps their positions. The first four
            // reversed bytes are therefore the float stored at 20–23, which becomes P_49152, and
            // the next four are the one at 16–19, which becomes P_16384.
            List<byte> tmp_list = new List<byte>();
            tmp_list.AddRange(_data);
            tmp_list.RemoveRange(0, 16);

            if (BitConverter.IsLittleEndian)
                tmp_list.Reverse();

            P_49152 = BitConverter.ToSingle(tmp_list.GetRange(0, 4).ToArray(), 0);
            P_16384 = BitConverter.ToSingle(tmp_list.GetRange(4, 4).ToArray(), 0);
        }

        public override string ToString()
        {
            string data = "TELID343_02CalibrationDataset\n";
            data += base.ToString();
            data += String.Format("Garviza_Database: {0}\n", Garviza_Database);
            data += String.Format("Garviza_CalibTime: {0}\n", Garviza_CalibTime.ToString("yyyy-MM-dd"));
            data += String.Format("Garviza_CalibMode: {0}\n", Garviza_CalibMode);
            data += String.Format("P_16384: {0}\n", P_16384);
            data += String.Format("P_49152: {0}\n", P_49152);

            return data;
        }
    }
}
