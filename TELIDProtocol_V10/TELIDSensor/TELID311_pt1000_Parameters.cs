/*
 * Holds the temperature limits and sample time of a TELID311 PT1000 sensor and moves them between
 * a 64-byte configuration block and properties. Initialize_0 and Initialize_FE create an instance
 * from a block and InitializeBlockContents_FE reloads an existing one; each converts bytes 48–51
 * into calibrated limits using the initialization values and calibration set, reads one minutes or
 * seconds byte into SampleTime, and keeps a copy of the block. ToArray writes the limits, turned
 * back into raw counts through a resistance model, and the sample time over that copy. ToString
 * and ToCSVString render the three values as text.
 */
using caltatra.DevTools;
using System;
using System.Collections.Generic;
using System.Linq;
using TELIDProtocol.Helpers;
using TELIDProtocol.TELID.Helpers;

namespace TELIDProtocol.TELIDSensor
{
    /// <summary>
    /// TELID311 PT1000 sensor parameters
    /// Internal Block 0 only contains data regarding setup/configuration of sensor..
    /// </summary>
    public class TELID311_pt1000_Parameters : ITELID_Parameters
    {
        #region public properties

        /// <summary>
        /// Default 0 and 25 from the constructor; ToArray reads them through
        /// Calculations.GetTemperature_Celsius before converting to raw counts.
        /// </summary>
        public short LimitMin { get; private set; }
        public short LimitMax { get; private set; }

        public int SensorType { get; private set; }
        /// <summary>
        /// After a parse this is whole minutes from 1 to 255, or seconds from 0 to 255.
        /// </summary>
        public TimeSpan SampleTime { get; private set; }

        #endregion public properties

        #region private vars

        /// <summary>
        /// ToCsv Format string
        /// </summary>
        private readonly string sTempMax = "Limit (max.)";

        /// <summary>
        /// Limit labels carry no unit placeholder; ToString and ToCSVString add the unit
        /// themselves.
        /// </summary>
        private readonly string sTempMin = "Limit (min.)";
        private readonly string sSampleTime = "Sample Time (hh:mm:ss)";

        /// <summary>
        /// A separate copy of the sensor Bytes
        /// </summary>
        private readonly List<byte> m_blockBytes = new List<byte>();

        /// <summary>
        /// Supplies Off, Vo and Rx to GetRawFromTemperature and, together with m_Calibration, the
        /// raw-to-limit conversion used when parsing.
        /// </summary>
        private readonly TELID311_pt1000_Initialization m_Init;
        private readonly TELID311CalibrationDataset m_Calibration;

        #endregion private vars

        #region construction

        private TELID311_pt1000_Parameters(TELID311_pt1000_Initialization _init, TELID311CalibrationDataset _calibDataset)
        {
            this.LimitMax = 25;
            this.LimitMin = 0;
            this.m_Init = _init;
            this.m_Calibration = _calibDataset;
            Tracer.WriteLine("TELID 311 Sensor parameters initialized");

        }

        /// <summary>
        /// Parse array into values
        /// </summary>
        /// <param name="_init"></param>
        /// <param name="_calibDataset"></param>
        /// <param name="_readArray"></param>
        /// <returns></returns>
        public static TELID311_pt1000_Parameters Initialize_0(TELID311_pt1000_Initialization _init, TELID311CalibrationDataset _calibDataset, byte[] _readArray)
        {
            var instance = new TELID311_pt1000_Parameters(_init, _calibDataset);

            if (_readArray.Length != 64)
            {
                Tracer.WriteLine($"Initialize array wrong length: {_readArray.Length}");
                throw new System.Exception("Byte Array Wrong length");
            }
            //PROPERTIES OF SENSOR
            instance.LimitMin = Convert.ToInt16(Calculations.GetCalibratedValue311_pt1000(_readArray[48], _readArray[49], _init, _calibDataset));
            // Bytes 48–49 hold the lower limit and 50–51 the upper; Convert.ToInt16 throws if a
            // converted value falls outside the short range.
            instance.LimitMax = Convert.ToInt16(Calculations.GetCalibratedValue311_pt1000(_readArray[50], _readArray[51], _init, _calibDataset));

            var tmp_sampleTimeMinutes = _readArray[31];
            var tmp_sampleTimeSeconds = _readArray[33];
            // A nonzero minutes byte wins and the seconds byte is ignored, so both bytes at 0 read
            // as a zero span.
            if (tmp_sampleTimeMinutes != 0)
            {
                instance.SampleTime = TimeSpan.FromMinutes(tmp_sampleTimeMinutes);
            }
            else
            {
                instance.SampleTime = TimeSpan.FromSeconds(tmp_sampleTimeSeconds);
            }

            //INTERNAL PROPERTIES
            instance.m_blockBytes.Clear();
            instance.m_blockBytes.AddRange(_readArray);

            return instance;
        }

        /// <summary>
        /// Parse FE settings packet into values
        /// </summary>
        /// <param name="_init"></param>
        /// <param name="_calibDataset"></param>
        /// <param name="_readArray"></param>
        /// <returns></returns>
        public static TELID311_pt1000_Parameters Initialize_FE(TELID311_pt1000_Initialization _init, TELID311CalibrationDataset _calibDataset, byte[] _readArray)
        {
            // Differs from Initialize_0 only in reading the sample time from bytes 21 and 23;
            // ToArray writes it to 31 and 33, so bytes 21 and 23 go back out as they were read.
            var instance = new TELID311_pt1000_Parameters(_init, _calibDataset);
            if (_readArray.Length != 64)
            {
                Tracer.WriteLine($"Initialize array wrong length: {_readArray.Length}");
                throw new System.Exception("Byte Array Wrong length");
            }
            //PROPERTIES OF SENSOR
            instance.LimitMin = Convert.ToInt16(Calculations.GetCalibratedValue311_pt1000(_readArray[48], _readArray[49], _init, _calibDataset));
            instance.LimitMax = Convert.ToInt16(Calculations.GetCalibratedValue311_pt1000(_readArray[50], _readArray[51], _init, _calibDataset));

            var tmp_sampleTimeMinutes = _readArray[21];
            var tmp_sampleTimeSeconds = _readArray[23];
            if (tmp_sampleTimeMinutes != 0)
            {
                instance.SampleTime = TimeSpan.FromMinutes(tmp_sampleTimeMinutes);
            }
            else
            {
                instance.SampleTime = TimeSpan.FromSeconds(tmp_sampleTimeSeconds);
            }

            //INTERNAL PROPERTIES
            instance.m_blockBytes.Clear();
            instance.m_blockBytes.AddRange(_readArray);

            return instance;
        }

        /// <summary>
        /// Parse an array into this instance..
        /// </summary>
        public void InitializeBlockContents_FE(byte[] _readArray)
        {
            // Applies the Initialize_FE rules in place with the sets given at construction; the
            // length check runs before any property changes, so a wrong-sized array leaves this
            // instance as it was.
            if (_readArray.Length != 64)
            {
                Tracer.WriteLine($"Initialize array wrong length: {_readArray.Length}");
                throw new System.Exception("Byte Array Wrong length");
            }
            //PROPERTIES OF SENSOR
            LimitMin = Convert.ToInt16(Calculations.GetCalibratedValue311_pt1000(_readArray[48], _readArray[49], this.m_Init, this.m_Calibration));
            LimitMax = Convert.ToInt16(Calculations.GetCalibratedValue311_pt1000(_readArray[50], _readArray[51], this.m_Init, this.m_Calibration));

            var tmp_sampleTimeMinutes = _readArray[21];
            var tmp_sampleTimeSeconds = _readArray[23];
            if (tmp_sampleTimeMinutes != 0)
            {
                SampleTime = TimeSpan.FromMinutes(tmp_sampleTimeMinutes);
            }
            else
            {
                SampleTime = TimeSpan.FromSeconds(tmp_sampleTimeSeconds);
            }

            //INTERNAL PROPERTIES
            m_blockBytes.Clear();
            m_blockBytes.AddRange(_readArray);
        }
        #endregion construction

        #region public methods

        /// <summary>
        /// The TimeSpan constructor normalises its parts, so 0 h, 90 min, 0 s becomes 01:30:00,
        /// which ToArray then encodes as 90 in the minutes byte.
        /// </summary>
        public void SetNewParameters(int _sampleTimeHours, int _sampleTimeMinutes, int _sampleTimeSeconds, short _tempLimitMax, short _tempLimitMin)
        {
            SampleTime = new TimeSpan(_sampleTimeHours, _sampleTimeMinutes, _sampleTimeSeconds);

            LimitMax = _tempLimitMax;
            LimitMin = _tempLimitMin;
        }

        public byte[] ToArray()
        {
            // Only a list longer than 64 bytes is rejected; a shorter one, such as an empty list,
            // is padded with zeros.
            if (m_blockBytes.Count > 64)
            {
                Tracer.WriteLine("T311 Error initializing block data");
                throw new Exception("Error initializing block data");
            }

            for (int i = m_blockBytes.Count; i < 64; i++)
            {
                m_blockBytes.Add((byte)0);
            }

            // Limits go to Celsius first, then to raw counts through GetRawFromTemperature.
            var tmp_rawValueLimitMin = GetRawFromTemperature((double)Calculations.GetTemperature_Celsius(LimitMin), this.m_Calibration);
            var tmp_rawValueLimitMax = GetRawFromTemperature((double)Calculations.GetTemperature_Celsius(LimitMax), this.m_Calibration);

            // Only the low 16 bits of each raw value are written, high byte first, so a raw value
            // above 65535 loses its upper bits.
            m_blockBytes[48] = (byte)((tmp_rawValueLimitMin & 0xff00) >> 8);
            m_blockBytes[49] = (byte)(tmp_rawValueLimitMin & 0xff);
            m_blockBytes[50] = (byte)((tmp_rawValueLimitMax & 0xff00) >> 8);
            m_blockBytes[51] = (byte)(tmp_rawValueLimitMax & 0xff);

            // Whole-minute spans, and any span over 255 s, go to the minutes byte at 31, rounded
            // to the nearest minute and capped at 255; other spans go to the seconds byte at 33,
            // with the unused byte zeroed. E.g. 00:01:30 gives 0 and 90, 00:06:40 gives 7 and 0,
            // 05:00:00 gives 255.
            if (SampleTime.Seconds == 0 || SampleTime.TotalSeconds > 255)
            {
                if (SampleTime.TotalMinutes > 255)
                {//overflow
                    m_blockBytes[31] = byte.MaxValue;
                }
                else
                {
                    m_blockBytes[31] = Convert.ToByte(SampleTime.TotalMinutes);
                }
                m_blockBytes[33] = 0;
            }
            else
            {
                m_blockBytes[31] = 0;
                m_blockBytes[33] = Convert.ToByte(SampleTime.TotalSeconds);
            }

            Tracer.WriteLine("TELID 311 Sensor parameters ToArray");
            return m_blockBytes.ToArray();
        }

        /// <summary>
        /// Converts object toString in csv format
        /// </summary>
        /// <param name="_listSeparator">character used by regionalization settings</param>
        /// <returns></returns>
        public string ToCSVString(string _listSeparator)
        {
            // Three rows of label, separator, value; the unit is added in brackets after each
            // limit label and every field goes through StringHelper.GetCsvFieldText with the
            // separator.
            var tmp_toString = "" +
                Helpers.StringHelper.GetCsvFieldText(sTempMax + " (" + Calculations.GetTempUnitString() + ")", _listSeparator) + _listSeparator +
                Helpers.StringHelper.GetCsvFieldText($"{LimitMax}", _listSeparator) + Environment.NewLine +
 
                Helpers.StringHelper.GetCsvFieldText(sTempMin + " (" + Calculations.GetTempUnitString() + ")", _listSeparator) + _listSeparator +
                Helpers.StringHelper.GetCsvFieldText($"{LimitMin}", _listSeparator) + Environment.NewLine +
 
                Helpers.StringHelper.GetCsvFieldText(sSampleTime, _listSeparator) + _listSeparator +
                Helpers.StringHelper.GetCsvFieldText($"{SampleTime}", _listSeparator) + Environment.NewLine;

            Tracer.WriteLine("TELID 311 Sensor parameters toCSVString");
            return tmp_toString;
        }

        public override string ToString()
        {
            // Here the unit follows each limit value instead of the label.
            var tmp_toString = "" +
                sTempMax + ": " + $"{LimitMax} {Calculations.GetTempUnitString()}" + Environment.NewLine +
                sTempMin + ": " + $"{LimitMin} {Calculations.GetTempUnitString()}" + Environment.NewLine +
                sSampleTime + ": " + $"{SampleTime}" + Environment.NewLine;

            Tracer.WriteLine("TELID 311 Sensor parameters ToString");
            return tmp_toString;
        }

        /// <summary>
        /// Models the sensor as a linear resistance R = Off + Off · 0.00385 · T in a divider with
        /// Rx, takes Vo · R / (Rx + R), and divides by a step of 1700 / 65536, truncating to int.
        /// E.g. with Rx equal to Off and Vo of 1700, 0 °C gives R = Off, half of Vo, and raw 32768,
        /// stored as 0x80 0x00.
        /// </summary>
        private int GetRawFromTemperature(double _tempValue, TELID311CalibrationDataset _calibration)
        {
            var tmp_RdtValueInOhms = _tempValue * (0.00385 * this.m_Init.Off) + this.m_Init.Off;
            var tmp_rawValue = (int)(this.m_Init.Vo * tmp_RdtValueInOhms / (this.m_Init.Rx + tmp_RdtValueInOhms) / (1700 / Math.Pow(2, 16)));

            return tmp_rawValue;
        }
        #endregion public methods
    }
}
