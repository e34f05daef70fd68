/*
 * Decodes and encodes the 128-byte parameter block of a TELID354 sensor tag. A constructor first
 * checks the block. It then converts the stored limits and compress band from raw two-byte
 * readings into values, using the calibration held in the TelidInfo passed in. It also reads the
 * temperature flag, the BCD sample time, the sensor type and, outside diagnose mode, the stored
 * minimum and maximum readings. SetNewParameters replaces the settings, and ToArray turns them
 * back into raw readings through GetRawValues to build a block to write. ToString and ToCSVString
 * render the same settings as labelled text.
 */
using System;
using caltatra.DevTools.Converter;
using TELIDProtocol.Helpers;
using TELIDProtocol.TELID.DataStructures;
using TELIDProtocol.TELID.Helpers;
namespace TELIDProtocol.TELIDSensor
{
    /// <summary>
    /// TELID354 MASTER PARAMETERS
    /// </summary>
    public class TELID354_Parameters : ITELID_Parameters
    {
        #region Private Variables
        /// <summary>
        /// Supplies the calibration that GetRawValues reads, so it must be set before any decoding
        /// or encoding that calls GetRawValues.
        /// </summary>
        TELID.TelidInfo m_TelidInfo;
        #endregion
        #region Constructor
        /// <summary>
        /// Constructor DE LA CLASS TELID354_Parameters
        /// </summary>
        public TELID354_Parameters(Byte[] _readArray, TELID.TelidInfo _teildInfo)
        {
            // Assigned first because InitializeBlockContents calls GetRawValues, which reads the
            // calibration from this field.
            m_TelidInfo = _teildInfo;
            InitializeBlockContents(_readArray);
            caltatra.DevTools.Tracer.WriteLine("TELID 354 Sensor parameters initialized");
        }

        /// <summary>
        /// Constructor DE LA CLASS TELID354_Parameters for diagnose read
        /// </summary>
        public TELID354_Parameters(Byte[] _readArray, TELID.TelidInfo _teildInfo, Boolean _diagnose)
        {
            // Needed before the compress band step below, which calls GetRawValues.
            m_TelidInfo = _teildInfo;
            if (_diagnose)
            {
                // The diagnose path checks only the length: the 00 06 06 header is not tested and
                // MinValue and MaxValue are not decoded, so they stay null.
                if (_readArray.Length != 128)
                {
                    caltatra.DevTools.Tracer.WriteLine(string.Format("Initialize array wrong length: {0}", _readArray.Length));
                    throw new IndexOutOfRangeException("TELID354_Parameters byte array length");
                }
                System.Collections.Generic.List<byte> localArray = new System.Collections.Generic.List<byte>(_readArray);
                LimitMin = (short)Calculations.GetValueHfv2(0, 17, localArray.GetRange(0x10, 2).ToArray(), _teildInfo);
                // Unlike InitializeBlockContents, both bounds are tested here, so outside the
                // advanced platform a limit of 0 or below, or of 100 or above, counts as disabled.
                if (LimitMin <= GetMinimumAllowedMoisture() || LimitMin >= GetMaximumAllowedMoisture())
                {
                    LimitMinEnabled = false;
                }
                else
                {
                    LimitMinEnabled = true;
                }

                LimitMax = (short)Calculations.GetValueHfv2(0, 17, localArray.GetRange(0x12, 2).ToArray(), _teildInfo);
                if (LimitMax <= GetMinimumAllowedMoisture() || LimitMax >= GetMaximumAllowedMoisture())
                {
                    LimitMaxEnabled = false;
                }
                else
                {
                    LimitMaxEnabled = true;
                }

                Byte[] _tmpCompressArray = localArray.GetRange(0x14, 2).ToArray();
                // Same compress band decoding as in InitializeBlockContents.
                int _tmpCompress = _tmpCompressArray[0] * 256 + _tmpCompressArray[1];
                System.Byte[] rawValue10 = GetRawValues(10);
                int operationSpan = (rawValue10[0] * 256 + rawValue10[1]) + _tmpCompress;
                Byte[] rawValue20 = {
                    (Byte)((operationSpan & 0xFF00) >> 8),
                    (Byte)(operationSpan & 0xFF)
                };

                CompressSpan = (int)Math.Abs(Math.Round(Calculations.GetValueHfv2(0, 17, rawValue10, _teildInfo) - Calculations.GetValueHfv2(0, 17, rawValue20, _teildInfo)));

                IsTempEnabled = false;
                // Bit 1 of byte 25 (0x19) is the temperature flag; ToArray writes 0x3 or 0x1
                // there.
                if ((localArray[25] & 0x2) != 0)
                {
                    IsTempEnabled = true;
                }
                SampleTime = BCD.ArrayToTimeSpan(localArray.GetRange(0x1B, 3).ToArray());
                // The sensor type is the last byte of the block.
                SensorType = _readArray[127];
            }
            else
            {
                InitializeBlockContents(_readArray);
                caltatra.DevTools.Tracer.WriteLine("TELID 354 Sensor parameters initialized");
            }
        }
        /// <summary>
        /// Throws IndexOutOfRangeException for a length other than 128 and a plain Exception when
        /// bytes 0 to 2 are not 0, 6, 6, then decodes every setting into the properties.
        /// </summary>
        private void InitializeBlockContents(Byte[] _readArray)
        {
            if (_readArray.Length != 128)
            {
                caltatra.DevTools.Tracer.WriteLine(string.Format("Initialize array wrong length: {0}", _readArray.Length));
                throw new IndexOutOfRangeException("TELID354_Parameters byte array length");
            }
            caltatra.DevTools.Tracer.WriteLine(string.Format("First Bytes: {0:X}, {1:X}, {2:X}. Expected 00 06 06", _readArray[0], _readArray[1], _readArray[2]));
            if (_readArray[0] != 0)
            {
                throw new Exception("Error block ID");
            }
            if (_readArray[1] != 6)
            {
                throw new Exception("Error block ID");
            }
            if (_readArray[2] != 6)
            {
                throw new Exception("Error block ID");
            }

            // A List lets GetRange cut out the multi-byte fields by offset.
            System.Collections.Generic.List<byte> localArray = new System.Collections.Generic.List<byte>(_readArray);

            //Decode All Parameters for TELID354
            LimitMin = (short)Calculations.GetValueHfv2(0, 17, localArray.GetRange(0x10, 2).ToArray(), m_TelidInfo);
            // Only the lower bound decides here. Outside the advanced platform a minimum at or
            // below 0 is disabled; on the advanced platform the bound is double.MinValue, so the
            // minimum always counts as enabled.
            if (LimitMin <= GetMinimumAllowedMoisture())
            {
                LimitMinEnabled = false;
            }
            else
            {
                LimitMinEnabled = true;
            }

            LimitMax = (short)Calculations.GetValueHfv2(0, 17, localArray.GetRange(0x12, 2).ToArray(), m_TelidInfo);
            // Likewise only the upper bound decides for the maximum: at or above 100 it is
            // disabled, and on the advanced platform it is always enabled.
            if (LimitMax >= GetMaximumAllowedMoisture())
            {
                LimitMaxEnabled = false;
            }
            else
            {
                LimitMaxEnabled = true;
            }

            // Bytes 0x14-0x15 hold the compress band as a big-endian raw offset, read here as 0 to
            // 65535.
            Byte[] _tmpCompressArray = localArray.GetRange(0x14, 2).ToArray();
            int _tmpCompress = _tmpCompressArray[0] * 256 + _tmpCompressArray[1];
            // The band is stored as a raw ADC distance from the raw reading for 10, so it is
            // turned back into value units around that reference point.
            System.Byte[] rawValue10 = GetRawValues(10);
            // Adding the offset to raw(10) and keeping only the low 16 bits gives a second raw
            // reading; a negative band that ToArray wrote in two's complement wraps back to
            // raw(10) minus its size.
            int operationSpan = (rawValue10[0] * 256 + rawValue10[1]) + _tmpCompress;
            Byte[] rawValue20 = {
                (Byte)((operationSpan & 0xFF00) >> 8),
                (Byte)(operationSpan & 0xFF)
            };

            // Example with ADC_Min 1000 and ADC_Max 3000: ToArray stores raw(10) 2800 minus
            // raw(15) 2700 = 100 for a span of 5; here rawValue20 becomes 2900, which is what
            // GetRawValues gives for 5, and the rounded absolute difference of the converted
            // values becomes CompressSpan.
            CompressSpan = (int)Math.Abs(Math.Round(Calculations.GetValueHfv2(0, 17, rawValue10, m_TelidInfo) - Calculations.GetValueHfv2(0, 17, rawValue20, m_TelidInfo)));

            IsTempEnabled = false;
            if ((localArray[25] & 0x2) != 0)
            {
                IsTempEnabled = true;
            }
            SampleTime = BCD.ArrayToTimeSpan(localArray.GetRange(0x1B, 3).ToArray());
            try
            {
                // Stored minimum: a 7-byte BCD timestamp at 0x60 converted to local time, a type
                // byte at 0x68 selecting conversion and unit, and a 2-byte raw value at 0x6A. Any
                // exception is swallowed, leaving MinValue null.
                MinValue = new TELIDValue(0, BCD.ArrayToDateTime(localArray.GetRange(0x60, 7).ToArray()).ToLocalTime(), new Value[] { new Value(Calculations.GetValueHfv2(0, localArray[0x68], localArray.GetRange(0x6A, 2).ToArray(), m_TelidInfo), Calculations.GetUnit(0, localArray[0x68], 0, 0, ' ', ' ', ' ')) });

            }
            catch { }

            try
            {
                // Same layout 0x10 higher for the maximum (timestamp 0x70, type 0x78, value 0x7A);
                // on failure MaxValue stays null.
                MaxValue = new TELIDValue(0, BCD.ArrayToDateTime(localArray.GetRange(0x70, 7).ToArray()).ToLocalTime(), new Value[] { new Value(Calculations.GetValueHfv2(0, localArray[0x78], localArray.GetRange(0x7A, 2).ToArray(), m_TelidInfo), Calculations.GetUnit(0, localArray[0x78], 0, 0, ' ', ' ', ' ')) });
            }
            catch { }
            SensorType = _readArray[127];
        }


        /// <summary>
        /// Only replaces the in-memory settings with no range check. A CompressSpan too large is
        /// reported later by ToArray, and the TimeSpan constructor carries overflow, so 0 h 90 min
        /// 0 s becomes 01:30:00.
        /// </summary>
        public void SetNewParameters(int _sampleTimeHours, int _sampleTimeMinutes, int _sampleTimeSeconds, short _tempLimitMin, bool _tempLimitMinEnabled, short _tempLimitMax, bool _tempLimitMaxEnabled, int _compressModeBand, bool _tempEnable)
        {
            SampleTime = new TimeSpan(_sampleTimeHours, _sampleTimeMinutes, _sampleTimeSeconds);
            LimitMin = _tempLimitMin;
            LimitMinEnabled = _tempLimitMinEnabled;
            LimitMax = _tempLimitMax;
            LimitMaxEnabled = _tempLimitMaxEnabled;
            CompressSpan = _compressModeBand;
            IsTempEnabled = _tempEnable;
        }

        /// <summary>
        /// Builds the 128-byte block to write: header 0 2 3, zeros to 0x0F, raw minimum at 0x10,
        /// raw maximum at 0x12, compress band at 0x14, zeros to 0x18, temperature flag at 0x19, a
        /// zero at 0x1A, BCD sample time from 0x1B, then zero padding.
        /// </summary>
        public byte[] ToArray()
        {
            System.Collections.Generic.List<byte> localArray = new System.Collections.Generic.List<byte>(new byte[]
		    {
			    0,
			    2,
			    3
		    });
            for (int i = 3; i <= 15; i++)
            {
                localArray.Add(0);
            }
            // Limits are written as raw ADC readings. A disabled limit is written 10 beyond its
            // bound, which GetRawValues maps to its below-0 or above-100 raw value.
            if (LimitMinEnabled == true)
                localArray.AddRange(GetRawValues(LimitMin));
            else
                localArray.AddRange(GetRawValues(GetMinimumAllowedMoisture() - 10));
            if (LimitMaxEnabled == true)
                localArray.AddRange(GetRawValues(LimitMax));
            else
                localArray.AddRange(GetRawValues(GetMaximumAllowedMoisture() + 10));

            //calculate compressBand
            System.Byte[] rawValue10 = GetRawValues(10);
            System.Byte[] rawValue20 = GetRawValues(10 + CompressSpan);
            // The band is the raw distance between the readings for 10 and for 10 + CompressSpan;
            // without calibration and with a non-negative span both readings are 0xFFFF, so the
            // band is 0.
            int compressBand = (rawValue10[0] * 256 + rawValue10[1]) - (rawValue20[0] * 256 + rawValue20[1]);
            // The band must fit a signed 16-bit field; a negative band is then written in two's
            // complement by the masks below.
            if (compressBand > 32767 || compressBand < -32768)
                throw new ArgumentException("CompressSpan is too big");
            localArray.Add((byte)((compressBand & 0xFF00) >> 8));
            localArray.Add((byte)(compressBand & 0xFF));

            for (int i = 0x16; i <= 0x18; i++)
            {
                localArray.Add(0);
            }
            // Bit 1 carries the temperature flag the constructor reads back; bit 0 is set in both
            // cases.
            if (IsTempEnabled == true)
                localArray.Add(0x3);
            else
                localArray.Add(0x1);

            localArray.Add(0x0);
            // Lands at offset 0x1B, where the constructor reads 3 BCD bytes.
            localArray.AddRange(BCD.TimeSpanToArray(SampleTime));
            while (localArray.Count < 128)
            {
                localArray.Add(0);
            }
            caltatra.DevTools.Tracer.WriteLine("TELID 354 Sensor parameters ToArray");
            return localArray.ToArray();
        }

        /// <summary>
        /// Writes one label, separator, value row per setting, each field passed through
        /// StringHelper.GetCsvFieldText; limit rows appear only when enabled, maximum before
        /// minimum.
        /// </summary>
        public string ToCSVString(string _listSeparator)
        {
            string listLine = "";
            if (LimitMaxEnabled == true)
            {
                listLine += StringHelper.GetCsvFieldText(string.Format(sLimitMax, Calculations.GetHumidUnitString()), _listSeparator) + _listSeparator;
                listLine += StringHelper.GetCsvFieldText(string.Format("{0}", LimitMax), _listSeparator) + Environment.NewLine;
            }

            if (LimitMinEnabled == true)
            {
                listLine += StringHelper.GetCsvFieldText(string.Format(sLimitMin, Calculations.GetHumidUnitString()), _listSeparator) + _listSeparator;
                listLine += StringHelper.GetCsvFieldText(string.Format("{0}", LimitMin), _listSeparator) + Environment.NewLine;
            }
            listLine += StringHelper.GetCsvFieldText(sCompressBand, _listSeparator) + _listSeparator;
            listLine += StringHelper.GetCsvFieldText(string.Format("±{0}", CompressSpan), _listSeparator) + Environment.NewLine;
            listLine += StringHelper.GetCsvFieldText(sTempEnable, _listSeparator) + _listSeparator;
            // This row ends with an extra separator before the newline, unlike the other rows.
            if (IsTempEnabled == true)
                listLine += StringHelper.GetCsvFieldText(sTempEnableYes, _listSeparator) + _listSeparator + Environment.NewLine;
            else
                listLine += StringHelper.GetCsvFieldText(sTempEnableNo, _listSeparator) + _listSeparator + Environment.NewLine;
            listLine += StringHelper.GetCsvFieldText(sSampleTime, _listSeparator) + _listSeparator;
            listLine += StringHelper.GetCsvFieldText(string.Format("{0}", SampleTime), _listSeparator) + Environment.NewLine;
            // A stored reading is listed only when it was decoded and its timestamp year is after
            // 2016; only the first entry of Values is printed.
            if (MinValue != null && MinValue.LogTime.Year > 2016)
            {
                listLine += StringHelper.GetCsvFieldText(sAbsoluteMin, _listSeparator) + _listSeparator;
                listLine += StringHelper.GetCsvFieldText(MinValue.LogTime.ToString("yyyy-MM-dd HH:mm:ss"), _listSeparator) + _listSeparator;
                listLine += StringHelper.GetCsvFieldText(string.Format(System.Globalization.CultureInfo.CurrentCulture, "{0} {1}", MinValue.Values[0].value, MinValue.Values[0].unit), _listSeparator) + Environment.NewLine;
            }
            if (MaxValue != null && MaxValue.LogTime.Year > 2016)
            {
                listLine += StringHelper.GetCsvFieldText(sAbsoluteMax, _listSeparator) + _listSeparator;
                listLine += StringHelper.GetCsvFieldText(MaxValue.LogTime.ToString("yyyy-MM-dd HH:mm:ss"), _listSeparator) + _listSeparator;
                listLine += StringHelper.GetCsvFieldText(string.Format(System.Globalization.CultureInfo.CurrentCulture, "{0} {1}", MaxValue.Values[0].value, MaxValue.Values[0].unit), _listSeparator) + Environment.NewLine;
            }

            caltatra.DevTools.Tracer.WriteLine("TELID 354 Sensor parameters toCSVString");
            return listLine;
        }

        /// <summary>
        /// Same rows as ToCSVString, in "label: value" form without field escaping.
        /// </summary>
        public override string ToString()
        {
            string listLine = "";
            if (LimitMaxEnabled == true)
            {
                listLine += string.Format(sLimitMax, Calculations.GetHumidUnitString()) + ": ";
                listLine += string.Format("{0}", LimitMax) + Environment.NewLine;
            }

            if (LimitMinEnabled == true)
            {
                listLine += string.Format(sLimitMin, Calculations.GetHumidUnitString()) + ": ";
                listLine += string.Format("{0}", LimitMin) + Environment.NewLine;
            }
            listLine += sCompressBand + ": ";
            listLine += string.Format("±{0}", CompressSpan) + Environment.NewLine;
            listLine += sTempEnable + ": ";
            if (IsTempEnabled == true)
                listLine += sTempEnableYes + Environment.NewLine;
            else
                listLine += sTempEnableNo + Environment.NewLine;
            listLine += sSampleTime + ": ";
            listLine += string.Format("{0}", SampleTime) + Environment.NewLine;
            if (MinValue != null && MinValue.LogTime.Year > 2016)
            {
                listLine += sAbsoluteMin + ": ";
                listLine += string.Format("{0} ", MinValue.LogTime.ToString("yyyy-MM-dd HH:mm:ss"));
                listLine += string.Format(System.Globalization.CultureInfo.CurrentCulture, "{0} {1}", MinValue.Values[0].value, MinValue.Values[0].unit) + Environment.NewLine;
            }
            if (MaxValue != null && MaxValue.LogTime.Year > 2016)
            {
                listLine += sAbsoluteMax + ": ";
                listLine += string.Format("{0} ", MaxValue.LogTime.ToString("yyyy-MM-dd HH:mm:ss"));
                listLine += string.Format(System.Globalization.CultureInfo.CurrentCulture, "{0} {1}", MaxValue.Values[0].value, MaxValue.Values[0].unit) + Environment.NewLine;
            }
            caltatra.DevTools.Tracer.WriteLine("TELID 354 Sensor parameters ToString");
            return listLine;
        }

        /// <summary>
        /// Read from byte 127; ToArray does not write it.
        /// </summary>
        public int SensorType { get; private set; }

        /// <summary>
        /// Sample Time
        /// </summary>
        public TimeSpan SampleTime { get; private set; }

        /// <summary>
        /// {0} receives the unit text from Calculations.GetHumidUnitString.
        /// </summary>
        private readonly string sLimitMin = "Limit Min ({0})";

        /// <summary>
        /// Limit Low
        /// </summary>
        public Boolean LimitMinEnabled { get; private set; }
        /// <summary>
        /// Limit High
        /// </summary>
        public Boolean LimitMaxEnabled { get; private set; }

        private readonly string sLimitMax = "Limit Max ({0})";

        /// <summary>
        /// Limit Low in Function RH/TEMP
        /// </summary>
        public Int16 LimitMin { get; private set; }
        /// <summary>
        /// Limit High in Function RH/TEMP
        /// </summary>
        public Int16 LimitMax { get; private set; }

        private string sCompressBand = "Compress Band";


        /// <summary>
        /// Compress Band
        /// </summary>
        public Int32 CompressSpan { get; private set; }

        private string sTempEnable = "Log Temperature";

        //Enable Temperature
        private string sTempEnableYes = "Yes";


        private string sTempEnableNo = "No";


        /// <summary>
        /// Is Temperature Enabled in TELID classic
        /// </summary>
        public bool IsTempEnabled { get; private set; }

        private readonly string sSampleTime = "Sample Time (hh:mm:ss)";

        private readonly string sAbsoluteMin = "Absolute Min";

        /// <summary>
        /// Maximum value still in tag memory
        /// </summary>
        public TELIDValue MaxValue { get; private set; }

        private readonly string sAbsoluteMax = "Absolute Max";

        /// <summary>
        /// Minimum value still in tag memory
        /// </summary>
        public TELIDValue MinValue { get; private set; }

        #endregion

        /// <summary>
        /// Provides the minimum value for moisture
        /// </summary>
        /// <returns>double.MinValue on the advanced platform; 0.0 otherwise</returns>
        public static double GetMinimumAllowedMoisture()
        {
            // The limits are shorts, so against double.MinValue or double.MaxValue no limit ever
            // falls outside the bounds.
            if (caltatra.DevTools.Platform.IsLORREVEXAdvanced)
            {
                return double.MinValue;
            }
            else
            {
                return 0.0;
            }
        }

        /// <summary>
        /// Provides the maximum value for moisture
        /// </summary>
        /// <returns>double.MaxValue on the advanced platform; 100 otherwise</returns>
        public static double GetMaximumAllowedMoisture()
        {
            if (caltatra.DevTools.Platform.IsLORREVEXAdvanced)
            {
                return double.MaxValue;
            }
            else
            {
                return 100.0;
            }
        }

        /// <summary>
        /// Inverts the linear calibration: raw = ADC_Max - h * (ADC_Max - ADC_Min) / 100, so 0 maps
        /// to ADC_Max and 100 to ADC_Min. Values below 0 or above 100 give a point 4096 beyond the
        /// matching end.
        /// </summary>
        private Byte[] GetRawValues(double _humidity)
        {
            if (m_TelidInfo.CalibrationDecoded != null)
            {
                // The cast throws InvalidCastException if the decoded calibration is of another
                // type.
                TELID354CalibrationDataset _calData = (TELID354CalibrationDataset)m_TelidInfo.CalibrationDecoded;

                if (_humidity < 0)
                    return new Byte[] { (Byte)(((_calData.ADC_Max - 4096) & 0xFF00) >> 8), (Byte)((_calData.ADC_Max - 4096) & 0xFF) };

                if (_humidity > 100)
                    return new Byte[] { (Byte)(((_calData.ADC_Min + 4096) & 0xFF00) >> 8), (Byte)((_calData.ADC_Min + 4096) & 0xFF) };


                // Example with ADC_Min 1000 and ADC_Max 3000: slope -0.05 and intercept 150, so 10
                // gives (10 - 150) / -0.05 = 2800.
                double humiditySlope = -(100.0 / (_calData.ADC_Max - _calData.ADC_Min));
                double humidityIntercept = 100 / (1 - ((double)_calData.ADC_Min / (double)_calData.ADC_Max));
                double rawDecimal = (_humidity - humidityIntercept) / humiditySlope;
                
                
                // Truncated to an unsigned integer, and only the low 16 bits are returned, high
                // byte first.
                return new Byte[] {(Byte)(((uint)rawDecimal & 0xFF00) >> 8), (Byte)((uint)rawDecimal & 0xFF)};
            }
            else
            {
                // Without calibration only the sign matters: a negative value gives 0x0000,
                // anything else 0xFFFF.
                if (_humidity < 0)
                    return new Byte[] { 0, 0 };
                else
                    return new Byte[] { 0xFF, 0xFF };
            }
        }
    }
}
