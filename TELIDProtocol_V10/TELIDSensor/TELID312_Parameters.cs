using caltatra.DevTools;
using System;
using System.Collections.Generic;
using TELIDProtocol.Helpers;
using TELIDProtocol.TELID.DataStructures;
using TELIDProtocol.TELID.Helpers;
using BCD = caltatra.DevTools.Converter.BCD;

namespace TELIDProtocol.TELIDSensor
{
    /// <summary>
    /// Gathers the data from the sensor's configuration
    /// </summary>
    public class TELID312_Parameters : ITELID_Parameters
    {
        /// <summary>
        /// Gets the LimitMin value
        /// </summary>
        public bool LimitMinEnabled { get; private set; }

        /// <summary>
        /// Gets the LimitMax value
        /// </summary>
        public bool LimitMaxEnabled { get; private set; }

        /// <summary>
        /// Gets minimum temperature
        /// </summary>
        public short LimitMin { get; private set; }

        /// <summary>
        /// Gets maximum temperature
        /// </summary>
        public short LimitMax { get; private set; }

        /// <summary>
        /// Gets the CompressSpan value
        /// </summary>
        public int CompressSpan { get; private set; }

        /// <summary>
        /// Gets the SensorType value
        /// </summary>
        public int SensorType { get; private set; }

        /// <summary>
        /// Gets the SampleTime value
        /// </summary>
        public TimeSpan SampleTime { get; private set; }

        /// <summary>
        /// Gets the Max Value from the Sensor
        /// </summary>
        public TELIDValue MaxValue { get; private set; }

        /// <summary>
        /// Gets the Min Value from the Sensor
        /// </summary>
        public TELIDValue MinValue { get; private set; }

        private readonly string sLimitMin = @"Limit Min ({0})";
        private readonly string sLimitMax = @"Limit Max ({0})";
        private readonly string sCompressBand = @"Compress Band";
        private readonly string sSampleTime = @"Sample Time (hh:mm:ss)";
        private readonly string sAbsoluteMin = @"Absolute Min";
        private readonly string sAbsoluteMax = @"Absolute Max";

        #region constructors

        /// <summary>
        /// Initializes a new instance of TELID312_Parameters class
        /// </summary>
        /// <param name="_readArray">Byte array read from sensor's flash memory, containing the configuration data</param>
        public TELID312_Parameters(byte[] _readArray)
        {
            InitializeBlockContents(_readArray);
            Tracer.WriteLine("TELID 312 Sensor parameters initialized");
        }

        /// <summary>
        /// Initializes a new instance of TELID312_Parameters class for diagnostic purposes
        /// </summary>
        /// <param name="_readArray">Byte array read from sensor's flash memory, containing the configuration data</param>
        /// <param name="_diagnose">True to read the configuration without checking the block ID</param>
        public TELID312_Parameters(byte[] _readArray, bool _diagnose)
        {
            // Diagnostic reads skip the block ID check and leave MinValue and MaxValue null. Both
            // bounds must hold for a limit to count as enabled, whereas the normal path tests only
            // one bound per limit.
            if (_diagnose)
            {
                if (_readArray.Length != 128)
                {
                    Tracer.WriteLine($"Initialize array wrong length: {_readArray.Length}");
                    throw new IndexOutOfRangeException("TELID312_Parameters byte array length");
                }

                var mList = new List<byte>();
                mList.AddRange(_readArray);

                //Limit Min
                LimitMin = (short)Calculations.GetValueHfv2(0, 8, mList.GetRange(16, 2).ToArray());
                if (LimitMin > GetMinimumAllowedTemperature() && LimitMin < GetMaximumAllowedTemperature())
                    LimitMinEnabled = true;
                else
                    LimitMinEnabled = false;

                //Limit Max
                LimitMax = (short)Calculations.GetValueHfv2(0, 8, mList.GetRange(18, 2).ToArray());
                if (LimitMax > GetMinimumAllowedTemperature() && LimitMax < GetMaximumAllowedTemperature())
                    LimitMaxEnabled = true;
                else
                    LimitMaxEnabled = false;

                //CompressSpan
                byte[] compress = mList.GetRange(20, 2).ToArray();
                // Here limitMin holds the stored compress offset, not a limit. Adding it to the
                // raw 10-degree base and converting both ends back reverses what ToArray writes,
                // e.g. 0x0200 + 0x0A00 = 0x0C00.
                int limitMin = (compress[0] * 256) + compress[1];
                byte[] minValueRaw = GetRawValues(10);
                int limitMax = ((minValueRaw[0] * 256) + minValueRaw[1]) + limitMin;
                // The sum is masked to 16 bits, so any carry above 0xFFFF is lost.
                byte[] limitMaxBytes = new byte[] { (byte)((limitMax & 0xff00) >> 8), (byte)(limitMax & 0x00ff) };
                double limitMaxTemp = Calculations.GetValueHfv2(0, 8, limitMaxBytes);
                double limitMinTemp = Calculations.GetValueHfv2(0, 8, minValueRaw);
                CompressSpan = (int)Math.Abs(Math.Round(limitMaxTemp - limitMinTemp));

                //Sample Time
                SampleTime = BCD.ArrayToTimeSpan(mList.GetRange(27, 3).ToArray());

                //SensorType
                SensorType = _readArray[127];
            }
            else
            {
                InitializeBlockContents(_readArray);
                Tracer.WriteLine("TELID 312 Sensor parameters initialized");
            }
        }

        private void InitializeBlockContents(byte[] _readArray)
        {
            // Anything other than exactly 128 bytes is rejected before any offset is read, so a
            // short array never reaches GetRange.
            if (_readArray.Length != 128)
            {
                Tracer.WriteLine($"Initialize array wrong length: {_readArray.Length}");
                throw new IndexOutOfRangeException("TELID312_Parameters byte array length");
            }

            // Logged before the checks so the actual ID bytes appear in the trace even when the
            // block is rejected.
            Tracer.WriteLine($"First Bytes: {_readArray[0]:X}, {_readArray[1]:X}, {_readArray[2]:X}. Expected 00 06 06");
            //Calibration ID (From documentation, the first 3 value ALWAYS must be 00 06 06)
            if (_readArray[0] != 0)//0x00
                throw new Exception("Error block ID");
            if (_readArray[1] != 6)//0x06
                throw new Exception("Error block ID");
            if (_readArray[2] != 6)//0x06
                throw new Exception("Error block ID");

            var mList = new List<byte>();
            mList.AddRange(_readArray);

            //Limit Min
            LimitMin = (short)Calculations.GetValueHfv2(0, 8, mList.GetRange(16, 2).ToArray());
            // The strict comparison means a stored value equal to the minimum allowed temperature
            // reads as disabled.
            if (LimitMin > GetMinimumAllowedTemperature())
                LimitMinEnabled = true;
            else
                LimitMinEnabled = false;

            //Limit Max
            LimitMax = (short)Calculations.GetValueHfv2(0, 8, mList.GetRange(18, 2).ToArray());
            if (LimitMax < GetMaximumAllowedTemperature())
                LimitMaxEnabled = true;
            else
                LimitMaxEnabled = false;

            //CompressSpan
            byte[] compress = mList.GetRange(20, 2).ToArray();
            int limitMin = (compress[0] * 256) + compress[1];
            byte[] minValueRaw = GetRawValues(10);
            int limitMax = ((minValueRaw[0] * 256) + minValueRaw[1]) + limitMin;
            byte[] limitMaxBytes = new byte[] { (byte)((limitMax & 0xff00) >> 8), (byte)(limitMax & 0x00ff) };
            double limitMaxTemp = Calculations.GetValueHfv2(0, 8, limitMaxBytes);
            double limitMinTemp = Calculations.GetValueHfv2(0, 8, minValueRaw);
            CompressSpan = (int)Math.Abs(Math.Round(limitMaxTemp - limitMinTemp));

            //Sample Time
            SampleTime = BCD.ArrayToTimeSpan(mList.GetRange(27, 3).ToArray());

            //Min and Max values
            try
            {
                // The timestamp is 7 BCD bytes at 96, the format byte is at 104 and the value is
                // in bytes 106 and 107. Any decoding failure leaves MinValue null, which ToString
                // and ToCSVString check for.
                MinValue = new TELIDValue(0, BCD.ArrayToDateTime(mList.GetRange(96, 7).ToArray()).ToLocalTime(), new Value[] {
                    new Value( Calculations.GetValueHfv2(0,mList[104],mList.GetRange(106,2).ToArray()), Calculations.GetUnit(0,mList[104])) });
            }
            catch { }
            try
            {
                // Same layout shifted by 16 bytes: time at 112, format byte at 120, value at 122
                // and 123. A failure leaves MaxValue null.
                MaxValue = new TELIDValue(0, BCD.ArrayToDateTime(mList.GetRange(112, 7).ToArray()).ToLocalTime(), new Value[] {
                    new Value( Calculations.GetValueHfv2(0,mList[120],mList.GetRange(122,2).ToArray()), Calculations.GetUnit(0,mList[120])) });
            }
            catch { }

            //SensorType
            SensorType = _readArray[127];
        }
        #endregion

        /// <summary>
        /// Sets the TELID312_Parameters based upon the input values
        /// </summary>
        /// <param name="_sampleTimeHours">value to set time in hour</param>
        /// <param name="_sampleTimeMinutes">value to set time in minutes</param>
        /// <param name="_sampleTimeSeconds">value to set time in seconds</param>
        /// <param name="_tempLimitMin">Temperature Low limit</param>
        /// <param name="_tempLimitMinEnabled">True for Temperature low limit enabled, false otherwise</param>
        /// <param name="_tempLimitMax">Temperature High limit</param>
        /// <param name="_tempLimitMaxEnabled">True for Temperature high limit enabled, false otherwise</param>
        /// <param name="_compressModeBand">Data Correspondence percentage</param>
        public void SetNewParameters(
            int _sampleTimeHours,
            int _sampleTimeMinutes,
            int _sampleTimeSeconds,
            short _tempLimitMin,
            bool _tempLimitMinEnabled,
            short _tempLimitMax,
            bool _tempLimitMaxEnabled,
            int _compressModeBand)
        {
            // Nothing is range-checked here. The TimeSpan constructor throws on out-of-range
            // totals, and an oversized CompressSpan is only rejected later by ToArray. Limit
            // values are kept even when disabled, but ToArray then writes the out-of-range value
            // instead.
            SampleTime = new TimeSpan(_sampleTimeHours, _sampleTimeMinutes, _sampleTimeSeconds);
            LimitMin = _tempLimitMin;
            LimitMinEnabled = _tempLimitMinEnabled;
            LimitMax = _tempLimitMax;
            LimitMaxEnabled = _tempLimitMaxEnabled;
            CompressSpan = _compressModeBand;
        }

        /// <summary>
        /// Converts the current instance to a byte array
        /// </summary>
        /// <returns>Byte array of the current instance</returns>
        public byte[] ToArray()
        {
            // Field positions must match the offsets the constructors read: limits at 16 and 18,
            // compress at 20, sample time at 27.
            List<byte> rtnVal = new List<byte> {
                0x00,//Block ID msb
                0x02,//Block ID
                0x03,//Block ID lsb,
            };
            // Pads bytes 3 to 15 (13 bytes) so the limits start at offset 16.
            for (byte i = 0x03; i <= 0x0F; i++)
                rtnVal.Add(0x00);
            //Limits
            if (LimitMinEnabled)
                rtnVal.AddRange(GetRawValues(LimitMin));
            else
                rtnVal.AddRange(GetRawValues(GetMinimumAllowedTemperature() - 10));

            if (LimitMaxEnabled)
                rtnVal.AddRange(GetRawValues(LimitMax));
            else
                rtnVal.AddRange(GetRawValues(GetMaximumAllowedTemperature() + 10));

            //Compress
            byte[] tmpMinLimit = GetRawValues(10);
            // The band is stored as a raw-unit offset from a 10-degree base rather than as a
            // temperature. E.g. in Celsius a span of 2 gives raw(12) - raw(10) = 3072 - 2560 = 512
            // = 0x0200.
            byte[] tmpMaxLimit = GetRawValues(10 + CompressSpan);
            int decibel = ((tmpMaxLimit[0] * 256) + tmpMaxLimit[1] - ((tmpMinLimit[0] * 256) + tmpMinLimit[1]));
            // Rejects offsets that would not fit a signed 16-bit field before they are split into
            // two bytes.
            if (decibel > 0x007fff || decibel < -0x008000)
                throw new ArgumentException("CompressSpan is too big");
            rtnVal.Add((byte)((decibel & 0xff00) >> 8));
            rtnVal.Add((byte)(decibel & 0x00ff));

            //Fill with empty values
            for (byte i = 0x16; i <= 0x1A; i++)
                rtnVal.Add(0x00);

            //Sample time
            rtnVal.AddRange(BCD.TimeSpanToArray(SampleTime));

            // Pads to the 128 bytes the constructors require.
            while (rtnVal.Count < 128)
                rtnVal.Add(0x00);

            Tracer.WriteLine("TELID 312 Sensor parameters ToArray");
            return rtnVal.ToArray();
        }

        /// <summary>
        /// Converts the current instance to CSV text
        /// </summary>
        /// <param name="_listSeparator">Culture info list separator</param>
        /// <returns>CSV text of the current instance</returns>
        public string ToCSVString(string _listSeparator)
        {
            string rtnVal = "";
            if (LimitMaxEnabled)
            {
                rtnVal += StringHelper.GetCsvFieldText(string.Format(sLimitMax, Calculations.GetTempUnitString()), _listSeparator) + _listSeparator;
                rtnVal += StringHelper.GetCsvFieldText($"{LimitMax}", _listSeparator) + Environment.NewLine;
            }

            if (LimitMinEnabled)
            {
                rtnVal += StringHelper.GetCsvFieldText(string.Format(sLimitMin, Calculations.GetTempUnitString()), _listSeparator) + _listSeparator;
                rtnVal += StringHelper.GetCsvFieldText($"{LimitMin}", _listSeparator) + Environment.NewLine;
            }

            rtnVal += StringHelper.GetCsvFieldText(sCompressBand, _listSeparator) + _listSeparator;
            rtnVal += StringHelper.GetCsvFieldText($"±{CompressSpan}", _listSeparator) + Environment.NewLine;

            rtnVal += StringHelper.GetCsvFieldText(sSampleTime, _listSeparator) + _listSeparator;
            rtnVal += StringHelper.GetCsvFieldText($"{SampleTime}", _listSeparator) + Environment.NewLine;

            // Records whose log year is 2016 or earlier are left out of the output.
            if (MinValue != null && MinValue.LogTime.Year > 2016)
            {
                rtnVal += StringHelper.GetCsvFieldText(sAbsoluteMin, _listSeparator) + _listSeparator;
                rtnVal += StringHelper.GetCsvFieldText($"{MinValue.LogTime.ToString(@"yyyy-MM-dd HH:mm:ss")}", _listSeparator) + _listSeparator;
                rtnVal += StringHelper.GetCsvFieldText($"{MinValue.Values[0].value}" + $" {MinValue.Values[0].unit}", _listSeparator) + Environment.NewLine;
            }

            if (MaxValue != null && MaxValue.LogTime.Year > 2016)
            {
                rtnVal += StringHelper.GetCsvFieldText(sAbsoluteMax, _listSeparator) + _listSeparator;
                rtnVal += StringHelper.GetCsvFieldText($"{MaxValue.LogTime.ToString(@"yyyy-MM-dd HH:mm:ss")}", _listSeparator) + _listSeparator;
                rtnVal += StringHelper.GetCsvFieldText($"{MaxValue.Values[0].value}" + $" {MaxValue.Values[0].unit}", _listSeparator) + Environment.NewLine;
            }

            Tracer.WriteLine("TELID 312 Sensor parameters toCSVString");
            return rtnVal;
        }

        /// <summary>
        /// Converts the current instance to text
        /// </summary>
        /// <returns>Text of the current instance</returns>
        public override string ToString()
        {
            string rtnVal = "";
            if (LimitMaxEnabled)
            {
                rtnVal += string.Format(sLimitMax, Calculations.GetTempUnitString()) + ": ";
                rtnVal += $"{LimitMax}" + Environment.NewLine;
            }
            if (LimitMinEnabled)
            {
                rtnVal += string.Format(sLimitMin, Calculations.GetTempUnitString()) + ": ";
                rtnVal += $"{LimitMin}" + Environment.NewLine;
            }
            rtnVal += sCompressBand + ": ";
            rtnVal += $"±{CompressSpan}" + Environment.NewLine;

            rtnVal += sSampleTime + ": ";
            rtnVal += $"{SampleTime}" + Environment.NewLine;

            // Same null and year filter as ToCSVString, so both outputs list the same records.
            if (MinValue != null && MinValue.LogTime.Year > 2016)
            {
                rtnVal += sAbsoluteMin + ": ";
                rtnVal += $"{MinValue.LogTime.ToString(@"yyyy-MM-dd HH:mm:ss")} ";
                rtnVal += $"{MinValue.Values[0].value}";
                rtnVal += $" {MinValue.Values[0].unit}" + Environment.NewLine;
            }

            if (MaxValue != null && MaxValue.LogTime.Year > 2016)
            {
                rtnVal += sAbsoluteMax + ": ";
                rtnVal += $"{MaxValue.LogTime.ToString(@"yyyy-MM-dd HH:mm:ss")} ";
                rtnVal += $"{MaxValue.Values[0].value}";
                rtnVal += $" {MaxValue.Values[0].unit}" + Environment.NewLine;
            }

            Tracer.WriteLine("TELID 312 Sensor parameters ToString");
            return rtnVal;
        }

        /// <summary>
        /// Gets minimum allowed temperature
        /// </summary>
        public static double GetMinimumAllowedTemperature()
        {
            // The -30 and 85 bounds pass through GetTemperatureNewUnit. The constructor
            // comparisons and the ToArray sentinels therefore use the converted values.
            return Calculations.GetTemperatureNewUnit(-30, -1);
        }

        /// <summary>
        /// Gets maximum allowed temperature
        /// </summary>
        public static double GetMaximumAllowedTemperature()
        {
            return Calculations.GetTemperatureNewUnit(85, -1);
        }

        /// <summary>
        /// Converts input values into the ODIN raw values
        /// </summary>
        /// <param name="_temperature">Temperature</param>
        /// <returns>Returns byte[] raw values</returns>
        private byte[] GetRawValues(double _temperature)
        {
            byte[] rtnVal = new byte[2];
            // Temperature limits formula
            _temperature = Calculations.GetTemperature_Celsius(_temperature);
            // The cast truncates toward zero, so fractions of a 1/16 degree step are dropped. The
            // shift then puts the value in the upper bits, e.g. 10 °C gives 10 / 0.0625 = 160, 160
            // << 4 = 2560 = 0x0A00, bytes {0x0A, 0x00}.
            int dataValue = (int)(_temperature / 0.0625);
            dataValue <<= 4;

            // Only the low 16 bits are kept, so negative temperatures come out as two's
            // complement, e.g. -30 °C gives -7680, which is bytes {0xE2, 0x00}.
            rtnVal[0] = (byte)((dataValue & 0xff00) >> 8);
            rtnVal[1] = (byte)(dataValue & 0x00ff);
            return rtnVal;
        }
    }
}
