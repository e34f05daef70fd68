/*
 * Decodes a TELID343 calibration record of 14 bytes. The record may be given bare or inside a
 * 64-byte block, from which two leading bytes are skipped. Bytes 0–1 pack a date, bytes 2–9 hold
 * two big-endian single-precision floats, and bytes 10–13 hold two temperature words. The
 * temperature words are decoded with the same 0.125-step rule used in TELID311Calibration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using caltatra.DevTools.Converter;

namespace TELIDProtocol
{
    public class TELID343CalibrationDataset : Base_TELIDCalibration
    {
        public float P_16384;
        public float P_49152;
        public float T_min;
        public float T_max;
        public TELID343CalibrationDataset(byte[] _inData)
        {
            if ((_inData.Length != 64) && (_inData.Length != 14))
                throw new Exception("Wrong parameter length");

            List<byte> temp = new List<byte>();
            temp.AddRange(_inData);
            if (temp.Count > 14)
            {
                temp.RemoveAt(0);
                temp.RemoveAt(0);
                temp.RemoveRange(14, temp.Count - 14);
            }

            this.PhysicalSize = 4;
            this.CalibrationCompanyCoded = 0;

            // Date layout: the top five bits of byte 0 are years after 2000, the next four bits
            // (three from byte 0 and one from byte 1) are the month, and bits 2–6 of byte 1 are
            // the day. Example: 0x2A,0x94 gives 5 May 2005. An impossible date, such as month 0,
            // falls back to DateTime.MinValue.
            int tmp_yy = (int)((0xF8 & temp[0]) >> 3) + 2000;
            int tmp_mm = (int)(((0x07 & temp[0]) << 1) + ((0x80 & temp[1]) >> 7));
            int tmp_dd = ((0x7C & temp[1]) >> 2);
            try { CalibrationDate = new DateTime(tmp_yy, tmp_mm, tmp_dd); }
            catch { CalibrationDate = new DateTime(); }

            // The four bytes are reversed before BitConverter, which reads in the machine's byte
            // order. On a little-endian machine this reads a float stored most significant byte
            // first.
            List<byte> tmp = temp.GetRange(2, 4);
            tmp.Reverse();
            P_16384 = BitConverter.ToSingle(tmp.ToArray(), 0);
            tmp.Clear();

            tmp.AddRange(temp.GetRange(6, 4).ToArray());
            tmp.Reverse();
            P_49152 = BitConverter.ToSingle(tmp.ToArray(), 0);

            T_min = TELID_MakeFromTemp(temp[10], temp[11]);
            T_max = TELID_MakeFromTemp(temp[12], temp[13]);
        }

        public override string ToString()
        {
            string data = "TELID343Calibration\n";
            data += base.ToString();
            data += String.Format("P_16384: {0}\n", P_16384);
            data += String.Format("P_49152: {0}\n", P_49152);
            data += String.Format("T_min: {0}\n", T_min);
            data += String.Format("T_max: {0}\n", T_max);
            return data;
        }

        /// <summary>
        /// Uses the same 12-bit, 0.125-step decoding as TELID311Calibration, returned as a float.
        /// Bit 7 of HiByte marks a negative value.
        /// </summary>
        private float TELID_MakeFromTemp(byte HiByte, byte LoByte)
        {
            int val = Convert.ToInt16(((HiByte & 0x7f) * 256) + (LoByte & 0xF0)) >> 4;

            if (((HiByte & 128) != 0))
                return Convert.ToSingle((((Decimal.Subtract(256, Convert.ToDecimal(val) * Convert.ToDecimal(0.125)))) * -1));
            else return Convert.ToSingle(Convert.ToDecimal(val) * Convert.ToDecimal(0.125));
        }
    }
}
