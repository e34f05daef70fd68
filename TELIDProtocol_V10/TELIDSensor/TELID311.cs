/*
 * Holds a low limit, a high limit and a sample time, and moves them between a 64-byte block and
 * readable values. Initialize_0 and Initialize_FE each parse a block. They decode the limits from
 * bytes 48 to 51 with Calculations.GetCalibratedValue311, and the sample time from bytes 31 and 33
 * or from bytes 21 and 23. Only Initialize_0 keeps the block. SetNewParameters changes the values.
 * ToArray patches them back into the kept block, encoding each limit as a count of 0.125 steps
 * shifted left four bits. ToCSVString and ToString format the same three values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using caltatra.DevTools;
using TELIDProtocol.Helpers;
using TELIDProtocol.TELID.Helpers;

namespace TELIDProtocol.TELIDSensor
{
    public class TELID311_Parameters : ITELID_Parameters
    {
        #region Properties


        /// <summary>
        /// Label templates for ToCSVString and ToString; {0} receives the unit text from
        /// Calculations.GetTempUnitString.
        /// </summary>
        private readonly string sLimitMin = "Limit Min ({0})";
        private readonly string sLimitMax = "Limit Max ({0})";
        private readonly string sSampleTime = "Sample Time (hh:mm:ss)";

        /// <summary>
        /// Kept as a short, so limits decoded from a block lose any fraction in Convert.ToInt16.
        /// </summary>
        public short LimitMin { get; private set; }

        public short LimitMax { get; private set; }

        public int SensorType { get; private set; }

        /// <summary>
        /// Decoded from a single minutes or seconds byte, so a value read from a block stays within
        /// 255 minutes.
        /// </summary>
        public TimeSpan SampleTime { get; private set; }

        #endregion

        #region Constructors

        

        private readonly TELID311CalibrationDataset m_Calibration;

        /// <summary>
        /// Holds the block given to Initialize_0 so that ToArray can return it with only the
        /// sample-time and limit bytes replaced. It is empty for an Initialize_FE instance.
        /// </summary>
        private readonly List<byte> m_blockBytes = new List<byte>();

        /// <summary>
        /// Private, so only the two factories create instances, and they always replace these
        /// default limits.
        /// </summary>
        private TELID311_Parameters(TELID311CalibrationDataset _calibDataset)
        {
            m_Calibration = _calibDataset;
            LimitMax = 25;
            LimitMin = 0;
            Tracer.WriteLine("TELID 311 Sensor parameters initialized");
        }

        public static TELID311_Parameters Initialize_0(TELID311CalibrationDataset _calibDataset,
            byte[] _readArray)
        {
            var result = new TELID311_Parameters(_calibDataset);

            // Runs after construction, so a bad length still produces the constructor's trace line
            // before the exception.
            if (_readArray.Length != 64)
            {
                Tracer.WriteLine($"Initialize array wrong length: {_readArray.Length}");
                throw new Exception("Byte Array Wrong length");
            }

            // Limits are byte pairs at 48/49 and 50/51, which ToArray writes high byte first,
            // decoded against the calibration set.
            result.LimitMin = Convert.ToInt16(
                Calculations.GetCalibratedValue311(_readArray[48], _readArray[49], _calibDataset));
            result.LimitMax = Convert.ToInt16(
                Calculations.GetCalibratedValue311(_readArray[50], _readArray[51], _calibDataset));

            var minutes = _readArray[31];
            var seconds = _readArray[33];

            // A non-zero minutes byte takes precedence and the seconds byte is then ignored;
            // minutes 2 gives 00:02:00 whatever byte 33 holds.
            if (minutes != 0)
                result.SampleTime = TimeSpan.FromMinutes(minutes);
            else
                result.SampleTime = TimeSpan.FromSeconds(seconds);

            // Keeps the raw block for ToArray to patch.
            result.m_blockBytes.Clear();
            result.m_blockBytes.AddRange(_readArray);

            return result;
        }

        public static TELID311_Parameters Initialize_FE(TELID311CalibrationDataset _calibDataset,
            byte[] _readArray)
        {
            var result = new TELID311_Parameters(_calibDataset);

            if (_readArray.Length != 64)
            {
                Tracer.WriteLine($"Initialize array wrong length: {_readArray.Length}");
                throw new Exception("Byte Array Wrong length");
            }

            result.LimitMin = Convert.ToInt16(
                Calculations.GetCalibratedValue311(_readArray[48], _readArray[49], _calibDataset));
            result.LimitMax = Convert.ToInt16(
                Calculations.GetCalibratedValue311(_readArray[50], _readArray[51], _calibDataset));

            // Sample time sits at bytes 21 and 23 in this layout, while ToArray writes bytes 31
            // and 33 and this factory keeps no block.
            var minutes = _readArray[21];
            var seconds = _readArray[23];

            if (minutes != 0)
                result.SampleTime = TimeSpan.FromMinutes(minutes);
            else
                result.SampleTime = TimeSpan.FromSeconds(seconds);

            return result;
        }

        /// <summary>
        /// Builds SampleTime with the TimeSpan hours, minutes and seconds constructor; the new
        /// values reach the block only when ToArray runs.
        /// </summary>
        public void SetNewParameters(int _sampleTimeHours, int _sampleTimeMinutes, int _sampleTimeSeconds,
            short _tempLimitMax, short _tempLimitMin)
        {
            SampleTime = new TimeSpan(_sampleTimeHours, _sampleTimeMinutes, _sampleTimeSeconds);
            LimitMax = _tempLimitMax;
            LimitMin = _tempLimitMin;
        }

        public static double GetMinimumAllowedTemperature()
        {
            return Calculations.GetTemperatureNewUnit(-35, -1);
        }

        /// <summary>
        /// The upper bound here is 140, passed with -1 like the lower bound of -35.
        /// </summary>
        public static double GetMaximumAllowedTemperature()
        {
            return Calculations.GetTemperatureNewUnit(140, -1);
        }

        #endregion

        #region Class Methods

        public byte[] ToArray()
        {
            if (m_blockBytes.Count > 64)
            {
                Tracer.WriteLine("T311 Error initializing block data");
                throw new Exception("Error initializing block data");
            }

            // Zero-pads a short or empty block, so an Initialize_FE instance returns zeros outside
            // the bytes written below.
            while (m_blockBytes.Count < 64)
                m_blockBytes.Add(0);

            // Limits are converted with Calculations.GetTemperature_Celsius before encoding.
            var compLowLimit = GetRawFromTemperature(
                Convert.ToDecimal(Calculations.GetTemperature_Celsius(LimitMin)), m_Calibration);
            var compUpLimit = GetRawFromTemperature(
                Convert.ToDecimal(Calculations.GetTemperature_Celsius(LimitMax)), m_Calibration);

            // High byte first; a negative limit arrives already masked to 16 bits, so -10 is
            // written as 0xFB then 0x00.
            m_blockBytes[48] = (byte)((compLowLimit & 0xFF00) >> 8);
            m_blockBytes[49] = (byte)(compLowLimit & 0x00FF);
            m_blockBytes[50] = (byte)((compUpLimit & 0xFF00) >> 8);
            m_blockBytes[51] = (byte)(compUpLimit & 0x00FF);

            // Sample time goes to the minutes byte when it has no seconds part or exceeds 255
            // seconds: 3 minutes gives 3, 10.5 minutes rounds to even as 10, and more than 255
            // minutes is capped at 255. Otherwise, as for 45 seconds, the seconds byte holds 45
            // and the minutes byte is cleared.
            if (SampleTime.Seconds == 0 || SampleTime.TotalSeconds > 255)
            {
                if (SampleTime.TotalMinutes > 255)
                    m_blockBytes[31] = byte.MaxValue;
                else
                    m_blockBytes[31] = Convert.ToByte(SampleTime.TotalMinutes);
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
        /// Emits high limit, low limit and sample time as label, separator, value rows, each field
        /// passed through StringHelper.GetCsvFieldText; SampleTime prints in TimeSpan's default
        /// format such as 00:05:00.
        /// </summary>
        public string ToCSVString(string _listSeparator)
        {
            var m_string = "";

            m_string += StringHelper.GetCsvFieldText(string.Format(sLimitMax, Calculations.GetTempUnitString()), _listSeparator) + _listSeparator;
            m_string += StringHelper.GetCsvFieldText(string.Format("{0}", LimitMax), _listSeparator) + Environment.NewLine;

            m_string += StringHelper.GetCsvFieldText(string.Format(sLimitMin, Calculations.GetTempUnitString()), _listSeparator) + _listSeparator;
            m_string += StringHelper.GetCsvFieldText(string.Format("{0}", LimitMin), _listSeparator) + Environment.NewLine;
            
            m_string += StringHelper.GetCsvFieldText(string.Format(sSampleTime), _listSeparator) + _listSeparator;
            m_string += StringHelper.GetCsvFieldText(string.Format("{0}", SampleTime), _listSeparator) + Environment.NewLine;

            Tracer.WriteLine("TELID 311 Sensor parameters toCSVString");
            return m_string;
        }

        /// <summary>
        /// Same rows as ToCSVString, separated by ": " and without CSV field handling.
        /// </summary>
        public override string ToString()
        {
            var m_string = "";

            m_string += string.Format(sLimitMax, Calculations.GetTempUnitString()) + ": ";
            m_string += string.Format("{0}", LimitMax) + Environment.NewLine;

            m_string += string.Format(sLimitMin, Calculations.GetTempUnitString()) + ": ";
            m_string += string.Format("{0}", LimitMin) + Environment.NewLine;

            m_string += string.Format(sSampleTime) + ": ";
            m_string += string.Format("{0}", SampleTime) + Environment.NewLine;

            Tracer.WriteLine("TELID 311 Sensor parameters ToString");
            return m_string;
        }

        /// <summary>
        /// Works in steps of 0.125. The value is divided by 0.125, rounded by Convert.ToInt16 with
        /// ties to even, and shifted left four bits, so the low nibble is zero. For 25 this gives
        /// 200, then 3200 (0x0C80); 0.3 gives 2.4, rounded to 2, then 32. A quotient beyond the
        /// short range makes Convert.ToInt16 throw OverflowException.
        /// </summary>
        private int GetRawFromTemperature(decimal TempDecimal, TELID311CalibrationDataset _calibration)
        {
            if (TempDecimal >= 0)
                return Convert.ToInt16(decimal.Divide(TempDecimal, Convert.ToDecimal(0.125))) << 4;

            // For negative input, dividing by -0.125 gives the positive step count, ~x + 1 negates
            // it in two's complement, and after the shift the mask keeps 16 bits: for -10, 80
            // becomes -80, then -1280, then 0xFB00.
            return (~Convert.ToInt16(decimal.Divide(TempDecimal, decimal.Negate(Convert.ToDecimal(0.125)))) + 1) << 4 & 0xFFFF;
        }

        #endregion
    }
}
