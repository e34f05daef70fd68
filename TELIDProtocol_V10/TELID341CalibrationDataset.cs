/*
 * Builds a TELID341 calibration record from six big-endian 16-bit coefficients, C1 to C6. The byte
 * constructor accepts either the bare 12 coefficient bytes or a 64-byte block; from the block it
 * skips four leading bytes and keeps the next twelve. The parameterless constructor zeroes the
 * coefficients. Both constructors set PhysicalSize to 4 and the company code to 0, and neither
 * sets a date.
 */
using System;
using System.Collections.Generic;

namespace TELIDProtocol
{
    public class TELID341CalibrationDataset : Base_TELIDCalibration
    {
        public int C1;
        public int C2;
        public int C3;
        public int C4;
        public int C5;
        public int C6;

        public TELID341CalibrationDataset()
        {
            this.C1 = 0;
            this.C2 = 0;
            this.C3 = 0;
            this.C4 = 0;
            this.C5 = 0;
            this.C6 = 0;
            this.PhysicalSize = 4;
            this.CalibrationCompanyCoded = 0;
        }
        public TELID341CalibrationDataset(byte[] _inData)
        {
            // Any length other than 64 or 12 is rejected before parsing starts.
            if ((_inData.Length != 64) && (_inData.Length != 12))
                throw new Exception("Wrong parameter length");

            List<byte> temp = new List<byte>();
            temp.AddRange(_inData);
            if (temp.Count > 12)
            {
                temp.RemoveAt(0);
                temp.RemoveAt(0);
                temp.RemoveAt(0);
                temp.RemoveAt(0);
                temp.RemoveRange(12, temp.Count - 12);
            }

            this.PhysicalSize = 4;
            this.CalibrationCompanyCoded = 0;

            // Each coefficient is the high byte times 256 plus the low byte, giving 0–65535. For
            // example, 0x12,0x34 gives 4660.
            C1 = (temp[0] * 256) + temp[1];
            C2 = (temp[2] * 256) + temp[3];
            C3 = (temp[4] * 256) + temp[5];
            C4 = (temp[6] * 256) + temp[7];
            C5 = (temp[8] * 256) + temp[9];
            C6 = (temp[10] * 256) + temp[11];
        }

        public override string ToString()
        {
            string data = "TELID341Calibration\n";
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
