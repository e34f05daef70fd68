/*
 * Holds the temperature limits and sample time of a TELID310ac sensor and moves them between a
 * 64-byte configuration block and properties. Initialize_0 and Initialize_FE build an instance
 * from a block, converting bytes 48–51 into two calibrated limits and one minutes or seconds byte
 * into SampleTime; only Initialize_0 keeps the block itself. SetNewParameters replaces the values,
 * and ToArray writes them over the kept block, or over zeros, at bytes 31, 33 and 48–51, leaving
 * other bytes as read. ToString and ToCSVString render the same three values as text.
 */
using caltatra.DevTools;
using System;
using System.Collections.Generic;
using System.Linq;
using TELIDProtocol.TELID.Helpers;

namespace TELIDProtocol.TELIDSensor
{
    /// <summary>
    /// TELID310ac sensor parameters
    /// Internal Block 0 only contains data regarding setup/configuration of sensor..
    /// </summary>
    public class TELID310ac2_Parameters : ITELID_Parameters
    {

        #region public properties

        /// <summary>
        /// Default to 0 and 25 from the constructor until a parse or SetNewParameters replaces
        /// them; ToArray passes them through Calculations.GetTemperature_Celsius before encoding.
        /// </summary>
        public short LimitMin { get; private set; }
        public short LimitMax { get; private set; }

        #region ITELID_Parameters implementation

        public int SensorType { get; private set; }
        public TimeSpan SampleTime { get; private set; }

        /// <summary>
        /// Returns -35 passed through Calculations.GetTemperatureNewUnit with -1 as its second
        /// argument; GetMaximumAllowedTemperature does the same with 170.
        /// </summary>
        public static double GetMinimumAllowedTemperature()
        {
            return TELID.Helpers.Calculations.GetTemperatureNewUnit(-35, -1);
        }

        public static double GetMaximumAllowedTemperature()
        {
            return TELID.Helpers.Calculations.GetTemperatureNewUnit(170, -1);
        }

        #endregion ITELID_Parameters implementation

        #endregion public properties

        #region private vars

        /// <summary>
        /// ToCsv Format string
        /// </summary>
        private readonly string sLimitMin = "Limit Min ({0})";

        /// <summary>
        /// The {0} in both limit labels is filled with Calculations.GetTempUnitString() by ToString
        /// and ToCSVString.
        /// </summary>
        private readonly string sLimitMax = "Limit Max ({0})";
        private readonly string sSampleTime = "Sample Time (hh:mm:ss)";

        /// <summary>
        /// Copy of the block parsed by Initialize_0; it stays empty for Initialize_FE instances, so
        /// their ToArray output starts from 64 zero bytes.
        /// </summary>
        private readonly List<byte> m_blockBytes = new List<byte>();

        private readonly TELID311CalibrationDataset m_Calibration;

        #endregion private vars

        #region construction

        private TELID310ac2_Parameters(TELID311CalibrationDataset _calibDataset)
        {
            this.LimitMax = 25;
            this.LimitMin = 0;
            this.m_Calibration = _calibDataset;
            Tracer.WriteLine("TELID 310ac Sensor parameters initialized");

        }

        /// <summary>
        /// Parse array into values
        /// </summary>
        /// <param name="_calibDataset"></param>
        /// <param name="_readArray"></param>
        /// <returns></returns>
        public static TELID310ac2_Parameters Initialize_0(TELID311CalibrationDataset _calibDataset, byte[] _readArray)
        {
            var tmp_instance = new TELID310ac2_Parameters(_calibDataset);

            if (_readArray.Length != 64)
            {
                Tracer.WriteLine($"Initialize array wrong length: {_readArray.Length}");
                throw new System.Exception("Byte Array Wrong length");
            }
            // Bytes 48–49 and 50–51 each hold one limit; Convert.ToInt16 throws if a converted
            // value falls outside the short range.
            tmp_instance.LimitMin = Convert.ToInt16(Calculations.GetCalibratedValue311_tmp112(_readArray[48], _readArray[49], _calibDataset));
            tmp_instance.LimitMax = Convert.ToInt16(Calculations.GetCalibratedValue311_tmp112(_readArray[50], _readArray[51], _calibDataset));

            var tmp_sampleTimeMinutes = _readArray[31];
            var tmp_sampleTimeSeconds = _readArray[33];
            // A nonzero minutes byte wins and the seconds byte is ignored: minutes 5 with seconds
            // 30 gives 00:05:00, minutes 0 with seconds 30 gives 00:00:30.
            if (tmp_sampleTimeMinutes != 0)
            {
                tmp_instance.SampleTime = TimeSpan.FromMinutes(tmp_sampleTimeMinutes);
            }
            else
            {
                tmp_instance.SampleTime = TimeSpan.FromSeconds(tmp_sampleTimeSeconds);
            }
            tmp_instance.m_blockBytes.Clear();
            tmp_instance.m_blockBytes.AddRange(_readArray);

            return tmp_instance;
        }

        /// <summary>
        /// Parse FE settings packet into values
        /// </summary>
        /// <param name="_calibDataset"></param>
        /// <param name="_readArray"></param>
        /// <returns></returns>
        public static TELID310ac2_Parameters Initialize_FE(TELID311CalibrationDataset _calibDataset, byte[] _readArray)
        {
            // Limits are read as in Initialize_0, but the sample time sits at bytes 21 and 23 and
            // the block is not kept; ToArray still writes the sample time to bytes 31 and 33.
            var instance = new TELID310ac2_Parameters(_calibDataset);

            if (_readArray.Length != 64)
            {
                Tracer.WriteLine($"Initialize array wrong length: {_readArray.Length}");
                throw new System.Exception("Byte Array Wrong length");
            }
            instance.LimitMin = Convert.ToInt16(Calculations.GetCalibratedValue311_tmp112(_readArray[48], _readArray[49], _calibDataset));
            instance.LimitMax = Convert.ToInt16(Calculations.GetCalibratedValue311_tmp112(_readArray[50], _readArray[51], _calibDataset));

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

            return instance;
        }

        #endregion construction

        #region public methods

        public void SetNewParameters(int _sampleTimeHours, int _sampleTimeMinutes, int _sampleTimeSeconds, short _tempLimitMax, short _tempLimitMin)
        {
            SampleTime = new TimeSpan(_sampleTimeHours, _sampleTimeMinutes, _sampleTimeSeconds);

            LimitMax = _tempLimitMax;
            LimitMin = _tempLimitMin;
        }

        public byte[] ToArray()
        {
            // Only a list longer than 64 bytes is rejected; a shorter or empty one is padded with
            // zeros to 64 by the loop below.
            if (m_blockBytes.Count > 64)
            {
                Tracer.WriteLine("310ac Error initializing block data");
                throw new Exception("Error initializing block data");
            }

            for (int i = m_blockBytes.Count; i < 64; i++)
            {
                m_blockBytes.Add((byte)0);
            }

            var tmp_rawValueLimitMin = GetRawFromTemperature((decimal)Calculations.GetTemperature_Celsius(LimitMin), m_Calibration);
            var tmp_rawValueLimitMax = GetRawFromTemperature((decimal)Calculations.GetTemperature_Celsius(LimitMax), m_Calibration);

            // Each raw value is stored as its low 16 bits, high byte first: a limit of 25 °C
            // becomes raw 6400 = 0x1900, so bytes 48 and 49 get 0x19 and 0x00.
            m_blockBytes[48] = (byte)((tmp_rawValueLimitMin & 0xFF00) >> 8);
            m_blockBytes[49] = (byte)(tmp_rawValueLimitMin & 0xFF);
            m_blockBytes[50] = (byte)((tmp_rawValueLimitMax & 0xFF00) >> 8);
            m_blockBytes[51] = (byte)(tmp_rawValueLimitMax & 0xFF);

            // Whole-minute spans, and any span over 255 s, go to the minutes byte at 31, rounded
            // to the nearest minute and capped at 255; other spans go to the seconds byte at 33,
            // and the unused byte is zeroed to match the parsers' minutes-first rule. E.g.
            // 00:05:00 gives 5 and 0, 00:01:30 gives 0 and 90, 00:06:40 gives 7 and 0.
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

            Tracer.WriteLine("TELID 310ac Sensor parameters ToArray");
            return m_blockBytes.ToArray();
        }

        /// <summary>
        /// Converts object toString in csv format
        /// </summary>
        /// <param name="_listSeparator">character used by regionalization settings</param>
        /// <returns></returns>
        public string ToCSVString(string _listSeparator)
        {
            // Three rows of label, separator, value, each field passed through
            // StringHelper.GetCsvFieldText with the separator; SampleTime uses TimeSpan's default
            // text, e.g. 00:05:00.
            var tmp_toString = "" +
                Helpers.StringHelper.GetCsvFieldText(string.Format(this.sLimitMax, Calculations.GetTempUnitString()), _listSeparator) + _listSeparator +
                Helpers.StringHelper.GetCsvFieldText($"{LimitMax}", _listSeparator) + Environment.NewLine +

                Helpers.StringHelper.GetCsvFieldText(string.Format(this.sLimitMin, Calculations.GetTempUnitString()), _listSeparator) + _listSeparator +
                Helpers.StringHelper.GetCsvFieldText($"{LimitMin}", _listSeparator) + Environment.NewLine +

                Helpers.StringHelper.GetCsvFieldText(this.sSampleTime, _listSeparator) + _listSeparator +
                Helpers.StringHelper.GetCsvFieldText($"{SampleTime}", _listSeparator) + Environment.NewLine;

            Tracer.WriteLine("TELID 310ac Sensor parameters toCSVString");
            return tmp_toString;
        }

        public override string ToString()
        {
            var tmp_toString = "" +
                string.Format(this.sLimitMax, Calculations.GetTempUnitString()) + ": " + $"{LimitMax}" + Environment.NewLine +
                string.Format(this.sLimitMin, Calculations.GetTempUnitString()) + ": " + $"{LimitMin}" + Environment.NewLine +
                this.sSampleTime + ": " + $"{SampleTime}" + Environment.NewLine;

            Tracer.WriteLine("TELID 310ac Sensor parameters ToString");
            return tmp_toString;
        }

        /// <summary>
        /// Divides by 0.0625, truncates to a short and shifts left four bits: 25 gives 400, then
        /// 6400. Negative values keep their sign bits, so -10 gives -2560 and is written as 0xF6
        /// 0x00.
        /// </summary>
        private int GetRawFromTemperature(decimal _tempDecimal, TELID311CalibrationDataset _calibration)
        {
            return ((short)((double)_tempDecimal / 0.0625)) << 4;
        }

        #endregion public methods
    }
}
