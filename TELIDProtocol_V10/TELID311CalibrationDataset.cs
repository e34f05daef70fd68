/*
 * Holds one TELID311 calibration record: the fields shared through Base_TELIDCalibration, two
 * measured values, two calibration values and two raw reserved bytes. The constructor zeroes every
 * field and sets an empty company name, so a record that TELID311Calibration only partly fills
 * still has defined values. ToString appends the four values after the base text, one per line.
 */
using System;

namespace TELIDProtocol
{
    public class TELID311CalibrationDataset : Base_TELIDCalibration
    {
        public double Value0;
        public double Value1;
        public double CalibrationValue0;
        public double CalibrationValue1;
        public byte Reserved0;
        public byte Reserved1;

        public TELID311CalibrationDataset()
        {
            this.CalibrationDate = new System.DateTime();
            this.CalibrationCompanyName = "";
            this.CalibrationCompanyCoded = 0;
            this.PhysicalSize = 0;
            this.Kind = 0;
            this.Condition = 0;
            this.CalibrationState = 0;
            this.Value0 = 0.0;
            this.Value1 = 0.0;
            this.CalibrationValue0 = 0.0;
            this.CalibrationValue1 = 0.0;
            this.Reserved0 = 0;
            this.Reserved1 = 0;
        }

        public override string ToString()
        {
            string data = "TELID311Calibration\n";
            data += base.ToString();
            data += String.Format("Value0: {0}\n", Value0);
            data += String.Format("Value1: {0}\n", Value1);
            data += String.Format("CalibrationValue0: {0}\n", CalibrationValue0);
            data += String.Format("CalibrationValue1: {0}\n", CalibrationValue1);

            return data;
        }
    }
}
