/*
 * Reads, edits and writes the 128-byte parameter block of the newer T343 logger. A constructor
 * decodes the alarm limits, compress span, sample time and logged extremes, and enables each limit
 * only if it falls inside the calibrated range. SetNewParameters replaces the settings, and
 * ToArray encodes them back. Pressure-to-raw conversion goes through getRawValues, which needs the
 * calibration and initial values in the TelidInfo given at construction. ToString and ToCSVString
 * render the same settings as text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

using caltatra.DevTools;
using caltatra.DevTools.Converter;
using TELIDProtocol.Helpers;
using TELIDProtocol.TELID;
using TELIDProtocol.TELID.DataStructures;
using TELIDProtocol.TELID.Helpers;

namespace TELIDProtocol.TELIDSensor
{
    /// <summary>
    /// Decoded limits and the span are compared against bounds in the current pressure unit, while
    /// the block stores them as 16-bit raw counts.
    /// </summary>
    public class TELID343_02_Parameters : ITELID_Parameters
    {
        /// <summary>
        /// Source of the calibration dataset and initial values. The non-diagnose constructor,
        /// getRawValues and ToArray dereference it, so it must not be null there.
        /// </summary>
        private readonly TelidInfo m_TelidInfo;

        #region Sensor Settings
        /// <summary>
        /// Type of the sensor, 0 = T343, 2 = T343_NP, 3 = T343_NP_02
        /// </summary>
        public int SensorType { get; private set; }
        /// <summary>
        /// Time between to measurements taken by the logger
        /// </summary>
        public TimeSpan SampleTime { get; private set; }
        /// <summary>
        /// Lower pressure limit where an alert is triggered
        /// </summary>
        public int LimitMin { get; private set; } = int.MinValue;
        /// <summary>
        /// Lower pressure limit where an alert is triggered is enabled
        /// </summary>
        public bool LimitMinEnabled { get; private set; }
        /// <summary>
        /// Upper pressure limit where an alert is triggered
        /// </summary>
        public int LimitMax { get; private set; } = int.MaxValue;
        /// <summary>
        /// Upper pressure limit where an alert is triggered is enabled
        /// </summary>
        public bool LimitMaxEnabled { get; private set; }

        /// <summary>
        /// ± Pressure band, when to log when inside
        /// </summary>
        public int CompressSpan { get; private set; }

        /// <summary>
        /// Highest measured value in the log memory
        /// </summary>
        public TELIDValue MaxValue { get; private set; }
        /// <summary>
        /// Lowest measured value in the log memory
        /// </summary>
        public TELIDValue MinValue { get; private set; }

        #endregion

        /// <summary>
        /// Gets the low limit of the sensor in the current pressure unit
        /// </summary>
        public static double GetMinimumAllowedPressure(TELID343_02CalibrationDataset _calibration)
        {
            // The bound is the pressure at raw count 16384. The factor 1000 matches the division
            // by 1000 in getRawValues, and a missing calibration falls back to 0.
            if (_calibration != null)
                return Calculations.GetPressureNewUnit(_calibration.P_16384 * 1000, -1);
            else
                return Calculations.GetPressureNewUnit(0, -1);
        }
        /// <summary>
        /// Gets the High limit of the sensor in the current pressure unit
        /// </summary>
        public static double GetMaximumAllowedPressure(TELID343_02CalibrationDataset _calibration)
        {
            // Same pattern for raw count 49152, with 30000 as the fallback when no calibration is
            // present.
            if (_calibration != null)
                return Calculations.GetPressureNewUnit(_calibration.P_49152 * 1000, -1);
            else
                return Calculations.GetPressureNewUnit(30000, -1);
        }

        /// <summary>
        /// Row labels shared by ToCSVString and ToString; the {0} in the limit labels receives the
        /// current pressure unit text.
        /// </summary>
        string sLimitMin = "Limit Min ({0})";
        string sLimitMax = "Limit Max ({0})";
        string sCompressBand = "Compress Band";
        string sSampleTime = "Sample Time (hh:mm:ss)";
        string sAbsoluteMin = "Absolute Min";
        string sAbsoluteMax = "Absolute Max";        

        /// <summary>
        /// Constructs the parameters from an byte array with 128 bytes and the sensor type
        /// </summary>
        /// <param name="_readArray">Datablock</param>
        /// <param name="_telidInfo">TELIDInfo with the sensor type</param>
        public TELID343_02_Parameters(byte[] _readArray, TelidInfo _telidInfo)
        {
            // The field is set first because InitializeBlockContents converts limits through it
            // and through getRawValues.
            m_TelidInfo = _telidInfo;
            InitializeBlockContents(_readArray);
            caltatra.DevTools.Tracer.WriteLine("TELID 343_NewPlatform Sensor parameters initialized");
        }

        /// <summary>
        /// With _diagnose true, the block header is not checked and the logged minimum and maximum
        /// are not read. A null _telidInfo is accepted by skipping the limits and compress span;
        /// the limits then keep int.MinValue and int.MaxValue and stay disabled.
        /// </summary>
        public TELID343_02_Parameters(byte[] _readArray, TelidInfo _telidInfo, bool _diagnose)
        {
            m_TelidInfo = _telidInfo;
            if (_diagnose == false)
            {
                InitializeBlockContents(_readArray);
                caltatra.DevTools.Tracer.WriteLine("TELID 343_NewPlatform Sensor parameters initialized");
            }
            else
            {
                if (_readArray.Length != 128)
                {
                    caltatra.DevTools.Tracer.WriteLine(string.Format("Initialize array wrong length: {0}", _readArray.Length));
                    throw new IndexOutOfRangeException("TELID343_NewPlatform_Parameters byte array length");
                }
                List<byte> readbytes = new List<byte>();
                readbytes.AddRange(_readArray);
                if (_telidInfo != null)
                {
                    // Unlike InitializeBlockContents, no try guards this decode, so a failure here
                    // escapes the constructor.
                    LimitMin = (int)Math.Round(Calculations.GetValueHfv2(0, 12, readbytes.GetRange(16, 4).ToArray(), _telidInfo));
                    // A limit is enabled only when its decoded value lies within the calibrated
                    // range. ToArray writes a disabled limit 10 units outside that range for this
                    // reason.
                    if (LimitMin < GetMinimumAllowedPressure ((TELID343_02CalibrationDataset)_telidInfo.CalibrationDecoded) ||
                        LimitMin > GetMaximumAllowedPressure((TELID343_02CalibrationDataset)_telidInfo.CalibrationDecoded))
                    {
                        LimitMinEnabled = false;
                    }
                    else
                    {
                        LimitMinEnabled = true;
                    }

                    LimitMax = (int)Math.Round(Calculations.GetValueHfv2(0, 12, readbytes.GetRange(18, 4).ToArray(), _telidInfo));
                    if (LimitMax < GetMinimumAllowedPressure((TELID343_02CalibrationDataset)_telidInfo.CalibrationDecoded) ||
                        LimitMax > GetMaximumAllowedPressure((TELID343_02CalibrationDataset)_telidInfo.CalibrationDecoded))
                    {
                        LimitMaxEnabled = false;
                    }
                    else
                    {
                        LimitMaxEnabled = true;
                    }

                    try
                    {
                        // Bytes 20–21 hold the span as a raw-count difference. It is added to the
                        // raw count of 1000 pressure units and both counts are decoded, giving a
                        // pressure difference. Only the low 16 bits of the sum are kept, which
                        // makes a negative stored delta work: base 16384 plus stored 0xFF38
                        // (65336) is 81720, which masks to 16184, that is 16384 − 200. Any failure
                        // leaves CompressSpan at 0.
                        byte[] cba = readbytes.GetRange(20, 2).ToArray();
                        int cbi = cba[0] * 256 + cba[1];
                        //ASSUMPTION : CompressMode span is counted in display units!!!
                        byte[] lim = getRawValues(1000);
                        byte[] limArray = new byte[] { lim[0], lim[1], 0xFF, 0xFF };
                        int limint = limArray[0] * 256 + limArray[1] + cbi;
                        byte[] limArray2 = new byte[] { (byte)((limint & 0xFF00) >> 8), (byte)(limint & 0xFF), 0xFF, 0xFF };
                        CompressSpan = (short)Math.Abs(Math.Round(Calculations.GetValueHfv2(0, 12, limArray2, _telidInfo) - Calculations.GetValueHfv2(0, 12, limArray, _telidInfo)));
                    }
                    catch { }
                }
                // Sample time is BCD starting at byte 27, where ToArray writes it after the zero
                // bytes 22–26.
                SampleTime = BCD.ArrayToTimeSpan(readbytes.GetRange(27, 3).ToArray());
                // The last byte of the block carries the sensor type.
                SensorType = _readArray[127];
            }
        }
        /// <summary>
        /// Strict decode used by the normal constructors: the block must be 128 bytes and start
        /// with 00 06 06. ToArray writes the header 00 02 03, so its output is rejected here.
        /// </summary>
        private void InitializeBlockContents(byte[] _readArray)
        {
            if (_readArray.Length != 128)
            {
                caltatra.DevTools.Tracer.WriteLine(string.Format("Initialize array wrong length: {0}", _readArray.Length));
                throw new IndexOutOfRangeException("TELID343_NewPlatform_Parameters byte array length");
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
            List<byte> readbytes = new List<byte>();
            readbytes.AddRange(_readArray);
            // If the decode throws, LimitMin keeps its int.MinValue initializer, which is below
            // the minimum allowed pressure, so the check below disables the limit.
            try
            {
                LimitMin = (int)Math.Round(Calculations.GetValueHfv2(0, 12, readbytes.GetRange(16, 4).ToArray(), m_TelidInfo));
            }
            catch { }

            // The cast to TELID343_02CalibrationDataset is outside any try, so a calibration of
            // another type throws here. A null calibration uses the fallback bounds.
            if (LimitMin < GetMinimumAllowedPressure((TELID343_02CalibrationDataset)m_TelidInfo.CalibrationDecoded) ||
               LimitMin > GetMaximumAllowedPressure((TELID343_02CalibrationDataset)m_TelidInfo.CalibrationDecoded))
            {
                LimitMinEnabled = false;
            }
            else
            {
                LimitMinEnabled = true;
            }
            try
            {
                // On failure LimitMax keeps int.MaxValue and is disabled by the next check in the
                // same way.
                LimitMax = (int)Math.Round(Calculations.GetValueHfv2(0, 12, readbytes.GetRange(18, 4).ToArray(), m_TelidInfo));
            }
            catch { }
            if (LimitMax < GetMinimumAllowedPressure((TELID343_02CalibrationDataset)m_TelidInfo.CalibrationDecoded) ||
                LimitMax > GetMaximumAllowedPressure((TELID343_02CalibrationDataset)m_TelidInfo.CalibrationDecoded))
            {
                LimitMaxEnabled = false;
            }
            else
            {
                LimitMaxEnabled = true;
            }
            try
            {

                byte[] cba = readbytes.GetRange(20, 2).ToArray();
                int cbi = cba[0] * 256 + cba[1];
                //ASSUMPTION : CompressMode span is counted in display units!!!
                byte[] lim = getRawValues(1000);
                byte[] limArray = new byte[] { lim[0], lim[1], 0xFF, 0xFF };
                int limint = limArray[0] * 256 + limArray[1] + cbi;
                byte[] limArray2 = new byte[] { (byte)((limint & 0xFF00) >> 8), (byte)(limint & 0xFF), 0xFF, 0xFF };
                CompressSpan = (int)Math.Abs(Math.Round(Calculations.GetValueHfv2(0, 12, limArray2, m_TelidInfo) - Calculations.GetValueHfv2(0, 12, limArray, m_TelidInfo)));
            }
            catch { }
            // Unlike the limits, no try guards this read, so a bad BCD value throws from the
            // constructor.
            SampleTime = BCD.ArrayToTimeSpan(readbytes.GetRange(27, 3).ToArray());
            try
            {
                // Minimum record layout: BCD timestamp in bytes 96–102 shown in local time, unit
                // code at byte 104 passed to both GetValueHfv2 and GetUnit, and the raw value at
                // 106–109. Any failure leaves MinValue null, and the text methods then skip it.
                MinValue = new TELIDValue(0, BCD.ArrayToDateTime(readbytes.GetRange(96, 7).ToArray()).ToLocalTime(), new Value[] { new Value(Calculations.GetValueHfv2(0, readbytes[104], readbytes.GetRange(106, 4).ToArray(), m_TelidInfo), Calculations.GetUnit(0, readbytes[104], 0, 0, ' ', ' ', ' ')) });
            }
            catch { }
            try
            {
                // The maximum record uses the same layout shifted by 16 bytes: timestamp 112–118,
                // unit code 120, raw value 122–125.
                MaxValue = new TELIDValue(0, BCD.ArrayToDateTime(readbytes.GetRange(112, 7).ToArray()).ToLocalTime(), new Value[] { new Value(Calculations.GetValueHfv2(0, readbytes[120], readbytes.GetRange(122, 4).ToArray(), m_TelidInfo), Calculations.GetUnit(0, readbytes[120], 0, 0, ' ', ' ', ' ')) });
            }
            catch { }
            SensorType = _readArray[127];
        }
        /// <summary>
        /// Sets new parameters
        /// </summary>
        public void SetNewParameters(int _sampleTimeHours, int _sampleTimeMinutes, int _sampleTimeSeconds, int _pressLimitMin, bool _pressLimitMinEnabled, int _pressLimitMax, bool _pressLimitMaxEnabled, int _compressModeBand)
        {
            // Values are stored unchecked. CompressSpan is range-checked only when ToArray encodes
            // it, and ToArray ignores the value of a disabled limit.
            SampleTime = new TimeSpan(_sampleTimeHours, _sampleTimeMinutes, _sampleTimeSeconds);
            LimitMin = _pressLimitMin;
            LimitMinEnabled = _pressLimitMinEnabled;
            LimitMax = _pressLimitMax;
            LimitMaxEnabled = _pressLimitMaxEnabled;
            CompressSpan = _compressModeBand;
        }
        /// <summary>
        /// Calculates a binary representation 
        /// </summary>
        /// <returns>Array to be programmed to the TELID</returns>
        public byte[] ToArray()
        {
            // Layout written: header 00 02 03, zeros to byte 15, raw lower limit at 16–17, raw
            // upper limit at 18–19, signed raw span delta at 20–21, zeros at 22–26, BCD sample
            // time from byte 27, then zero padding to 128 bytes.
            List<byte> telparams = new List<byte>();
            telparams.Add(0);
            telparams.Add(2);
            telparams.Add(3);
            for (int i = 3; i <= 15; i++)
            {
                telparams.Add(0);
            }
            if (LimitMinEnabled)
            {
                telparams.AddRange(getRawValues(LimitMin));
            }
            else
            {
                // A disabled lower limit is encoded 10 units below the minimum allowed pressure;
                // the upper limit uses 10 above the maximum. The constructors then find them out
                // of range and disable them.
                double minPress = GetMinimumAllowedPressure((TELID343_02CalibrationDataset)m_TelidInfo.CalibrationDecoded);
                telparams.AddRange(getRawValues(minPress - 10));
            }
            if (LimitMaxEnabled)
            {
                telparams.AddRange(getRawValues(LimitMax));
            }
            else
            {
                double maxPress = GetMaximumAllowedPressure((TELID343_02CalibrationDataset)m_TelidInfo.CalibrationDecoded);
                telparams.AddRange(getRawValues(maxPress + 10));
            }
            //ASSUMPTION : CompressMode span is counted in display units!!!
            byte[] lim = getRawValues(1000);
            byte[] limArray = new byte[] { lim[0], lim[1], 0xFF, 0xFF };
            byte[] lim2 = getRawValues(1000 + CompressSpan);
            byte[] limArray2 = new byte[] { lim2[0], lim2[1], 0xFF, 0xFF };
            int limint = limArray2[0] * 256 + limArray2[1] - (limArray[0] * 256 + limArray[1]);
            // The delta must fit a signed 16-bit value. A negative delta such as −200 is written
            // as 0xFF 0x38 by the masks below. Without calibration both counts are 0xFFFF and the
            // delta is 0.
            if (limint > 0x7FFF || limint < -0x8000)
            {
                throw new ArgumentException("CompressSpan is too big");
            }
            telparams.Add((byte)((limint & 0xFF00) >> 8));
            telparams.Add((byte)(limint & 0xFF));

            for (int i = 22; i <= 26; i++)
            {
                telparams.Add(0);
            }
            telparams.AddRange(BCD.TimeSpanToArray(SampleTime));

            // Padding brings the block to the 128 bytes the constructors require.
            while (telparams.Count < 128)
                telparams.Add(0);

            caltatra.DevTools.Tracer.WriteLine("TELID 343_NewPlatform Sensor parameters ToArray");
            return telparams.ToArray();
        }
        /// <summary>
        /// Returns a CSV string containing the parameter settings
        /// </summary>
        /// <param name="_listSeparator">Separator to use</param>
        /// <returns>CSV string</returns>
        public string ToCSVString(string _listSeparator)
        {
            // Each row is label, separator, value. The upper limit comes before the lower one, and
            // a limit row appears only when that limit is enabled.
            string result = "";
            if (LimitMaxEnabled)
            {
                result += StringHelper.GetCsvFieldText(string.Format(sLimitMax, Calculations.GetPressureUnitString()), _listSeparator) + _listSeparator;
                result += StringHelper.GetCsvFieldText(string.Format("{0}", LimitMax), _listSeparator) + Environment.NewLine;
            }
            if (LimitMinEnabled)
            {
                result += StringHelper.GetCsvFieldText(string.Format(sLimitMin, Calculations.GetPressureUnitString()), _listSeparator) + _listSeparator;
                result += StringHelper.GetCsvFieldText(string.Format("{0}", LimitMin), _listSeparator) + Environment.NewLine;
            }
            result += StringHelper.GetCsvFieldText(sCompressBand, _listSeparator) + _listSeparator;
            result += StringHelper.GetCsvFieldText(string.Format("±{0}", CompressSpan), _listSeparator) + Environment.NewLine;
            result += StringHelper.GetCsvFieldText(sSampleTime, _listSeparator) + _listSeparator;
            result += StringHelper.GetCsvFieldText(string.Format("{0}", SampleTime), _listSeparator) + Environment.NewLine;
            // Extremes are listed only when they were read successfully and their log year passes
            // the threshold in the check.
            if (MinValue != null && MinValue.LogTime.Year > 2016)
            {
                result += StringHelper.GetCsvFieldText(sAbsoluteMin, _listSeparator) + _listSeparator;
                result += StringHelper.GetCsvFieldText(MinValue.LogTime.ToString("yyyy-MM-dd HH:mm:ss"), _listSeparator) + _listSeparator;
                // Value and unit are joined without a space and formatted in the current culture,
                // so the decimal mark follows the user's settings.
                result += StringHelper.GetCsvFieldText(string.Format(CultureInfo.CurrentCulture, "{0}{1}", MinValue.Values[0].value, MinValue.Values[0].unit), _listSeparator) + Environment.NewLine;
            }
            if (MaxValue != null && MaxValue.LogTime.Year > 2016)
            {
                result += StringHelper.GetCsvFieldText(sAbsoluteMax, _listSeparator) + _listSeparator;
                result += StringHelper.GetCsvFieldText(MaxValue.LogTime.ToString("yyyy-MM-dd HH:mm:ss"), _listSeparator) + _listSeparator;
                result += StringHelper.GetCsvFieldText(string.Format(CultureInfo.CurrentCulture, "{0}{1}", MaxValue.Values[0].value, MaxValue.Values[0].unit), _listSeparator) + Environment.NewLine;
            }
            caltatra.DevTools.Tracer.WriteLine("TELID 343_NewPlatform Sensor parameters toCSVString");
            return result;
        }
        /// <summary>
        /// Returns the parameters as string
        /// </summary>
        /// <returns>the settings as string</returns>
        public override string ToString()
        {
            // Same rows and conditions as ToCSVString, written as "label: value" lines with a
            // space between value and unit.
            string result = "";
            if (LimitMaxEnabled)
            {
                result += string.Format(sLimitMax, Calculations.GetPressureUnitString()) + ": ";
                result += string.Format("{0}", LimitMax) + Environment.NewLine;
            }
            if (LimitMinEnabled)
            {
                result += string.Format(sLimitMin, Calculations.GetPressureUnitString()) + ": ";
                result += string.Format("{0}", LimitMin) + Environment.NewLine;
            }
            result += sCompressBand + ": ";
            result += string.Format("±{0}", CompressSpan) + Environment.NewLine;
            result += sSampleTime + ": ";
            result += string.Format("{0}", SampleTime) + Environment.NewLine;
            if (MinValue != null && MinValue.LogTime.Year > 2016)
            {
                result += sAbsoluteMin + ": ";
                result += string.Format("{0} ", MinValue.LogTime.ToString("yyyy-MM-dd HH:mm:ss"));
                result += string.Format(CultureInfo.CurrentCulture, "{0} {1}", MinValue.Values[0].value, MinValue.Values[0].unit) + Environment.NewLine;
            }
            if (MaxValue != null && MaxValue.LogTime.Year > 2016)
            {
                result += sAbsoluteMax + ": ";
                result += string.Format("{0} ", MaxValue.LogTime.ToString("yyyy-MM-dd HH:mm:ss"));
                result += string.Format(CultureInfo.CurrentCulture, "{0} {1}", MaxValue.Values[0].value, MaxValue.Values[0].unit) + Environment.NewLine;
            }
            caltatra.DevTools.Tracer.WriteLine("TELID 343_NewPlatform Sensor parameters ToString");
            return result;
        }
        /// <summary>
        /// Calculates raw values from a given pressure
        /// </summary>
        /// <param name="_pressure">Pressure in the current pressure unit</param>
        /// <returns>Byte array with raw values</returns>
        private byte[] getRawValues(double _pressure)
        {
            // Inverts the calibration linearly. The pressure is converted to mbar and divided by
            // 1000, the initial Offset and Amplification are undone, and the result is scaled so
            // that P_16384 maps to count 16384 and P_49152 to 49152. Example with P_16384 = 0,
            // P_49152 = 2 and no initial values: 1000 mbar gives 1, then 1 × 32768 / 2 + 16384 =
            // 32768, returned as 0x80 0x00.
            if (m_TelidInfo.CalibrationDecoded != null)
            {
                _pressure = Calculations.GetPressure_mbar(_pressure);

                double rv = _pressure / 1000;

                if (m_TelidInfo.T343_02_Initial != null)
                    rv = (rv - m_TelidInfo.T343_02_Initial.Offset) / m_TelidInfo.T343_02_Initial.Amplification;

                TELID343_02CalibrationDataset c = (TELID343_02CalibrationDataset)m_TelidInfo.CalibrationDecoded;
                rv -= c.P_16384;
                rv *= (32768);
                rv /= (c.P_49152 - c.P_16384);
                rv += 16384;
                // Only the low 16 bits of the rounded count are returned, so counts outside
                // 0–65535 wrap.
                int irv = (int)Math.Round(rv);
                return new byte[] { (byte)((irv & 0xFF00) >> 8), (byte)(irv & 0xFF) };
            }
            return new byte[] { 0xFF, 0xFF };
        }


        /// <summary>
        /// Gets the minimum allowed sampletime for the used pressure and vacuume range
        /// </summary>
        /// <param name="_pCode"></param>
        /// <param name="_vCode"></param>
        /// <returns></returns>
        public static int GetMinAllowedSampleTime_Seconds(byte _pCode, byte _vCode)
        {
            // For pressure code 0x51 the result depends on the vacuum code: 0x10 gives 60 s, 0x20
            // gives 10 s, 0x30 gives 2 s and any other gives 60 s. Every other pressure code gives
            // 10 s.
            if (_pCode == 0x51)
            {
                switch (_vCode)
                {
                    case 0x10:
                        {
                            return 60;
                        }
                    case 0x20:
                        {
                            return 10;
                        }
                    case 0x30:
                        {
                            return 2;
                        }
                    default:
                        return 60;
                }
            }
            else
            {
                return 10;
            }
        }

        /// <summary>
        /// Text form of the same table. The vacuum code is taken from the fourth character on, so
        /// "51-30" yields "30" and 2 s. A string of just "51" makes Substring throw, and any other
        /// prefix gives 10 s.
        /// </summary>
        public static int GetMinAllowedSampleTime_Seconds(string _pCpVtext)
        {
            if (_pCpVtext.StartsWith("51"))
            {
                _pCpVtext = _pCpVtext.Substring(3);
                switch (_pCpVtext)
                {
                    case "10":
                        {
                            return 60;
                        }
                    case "20":
                        {
                            return 10;
                        }
                    case "30":
                        {
                            return 2;
                        }
                    default:
                        return 60;
                }
            }
            else
            {
                return 10;
            }
        }
    }
}
