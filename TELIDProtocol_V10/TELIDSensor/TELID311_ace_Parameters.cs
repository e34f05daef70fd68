/*
 * Decodes a sensor's 64-byte parameter block into a minimum limit, a maximum limit and a sample
 * interval, and encodes them back into the same block. A TELID311_ace_Initialization built from
 * three floats supplies the calibration constants used both to decode the raw limit words and,
 * through GetRawValue, to encode them. Running either initializeBlockContents variant first keeps
 * the original block in m_blockBytes, so ToArray changes only the limit and sample-time bytes and
 * leaves the rest as read. The two variants differ only in where they read the sample time.
 */
using System;
using System.Collections.Generic;
using TELIDProtocol;
using caltatra.DevTools;
using TELIDProtocol.TELID.Helpers;
using TELIDProtocol.TELIDPreset;
using System.Globalization;

namespace TELIDProtocol.TELIDSensor
{
    public class TELID311_ace_Parameters : Base_TELID_Parameters
    {
        //Parameters
        public short LimitMin;
        public short LimitMax;
        public TimeSpan SampleTime;


        /// <summary>
        /// Calibration constants shared by decoding and encoding; GetRawValue dereferences this, so
        /// a null value fails when ToArray runs.
        /// </summary>
        private TELID311_ace_Initialization m_Init;

        string sTempMax = "Limit (max.)";
        string sTempMin = "Limit (min.)";
        string sSampleTime = "Sample Time (hh:mm:ss)";

        /// <summary>
        /// Copy of the last decoded block; ToArray patches it in place so bytes this class does not
        /// model are written back unchanged.
        /// </summary>
        private List<byte> m_blockBytes = new List<byte>();

        public TELID311_ace_Parameters(TELID311_ace_Initialization _init)
            : base()
        {
            // Defaults stay in effect until a block is decoded.
            LimitMax = 25;
            LimitMin = 0;
            m_Init = _init;
            Tracer.WriteLine("TELID 311 Sensor parameters initialized");
        }

        public TELID311_ace_Parameters(byte[] _readArray, TELID311_ace_Initialization _init):this(_init)
        {
            initializeBlockContents(_readArray);            
            Tracer.WriteLine("TELID 311 Sensor parameters initialized");
        }

        public void initializeBlockContents(byte[] _readArray)
        {

            if (_readArray.Length != 64)
            {
                Tracer.WriteLine(string.Format("Initialize array wrong length: {0}", _readArray.Length));
                throw new Exception("Byte Array Wrong length");
            }
          // Each limit is a big-endian word at bytes 48-49 and 50-51 (ToArray writes the high byte
          // first); Convert.ToInt16 throws OverflowException if the calibrated value falls outside
          // the short range.
          LimitMin = Convert.ToInt16(Calculations.getCalibratedValue311ace(_readArray[48], _readArray[49],m_Init));
          LimitMax = Convert.ToInt16(Calculations.getCalibratedValue311ace(_readArray[50], _readArray[51],m_Init));

          // The calibrated value is treated as Celsius and converted to the currently selected
          // display unit, so the fields hold display-unit values.
          LimitMin = (short)Calculations.GetTemperatureNewUnit(LimitMin, TELIDProtocol.TELIDPreset.TemperatureUnit.CELSIUS);
          LimitMax = (short)Calculations.GetTemperatureNewUnit(LimitMax, TELIDProtocol.TELIDPreset.TemperatureUnit.CELSIUS);


            // A nonzero minutes byte wins and the seconds byte is ignored: byte 31 = 5 gives 5
            // minutes, while byte 31 = 0 with byte 33 = 30 gives 30 seconds.
            Int32 delayMin = _readArray[31];
            Int32 delaySec = _readArray[33];

            if (delayMin != 0)
            {
                SampleTime = TimeSpan.FromMinutes(delayMin);
            }
            else
            {
                SampleTime = TimeSpan.FromSeconds(delaySec);
            }
            // Keeps the whole array so ToArray can write back every byte it does not change.
            m_blockBytes.Clear();
            m_blockBytes.AddRange(_readArray);

        }

        public void initializeBlockContents_FE(byte[] _readArray)
        {

            if (_readArray.Length != 64)
            {
                Tracer.WriteLine(string.Format("Initialize array wrong length: {0}", _readArray.Length));
                throw new Exception("Byte Array Wrong length");
            }
            LimitMin = Convert.ToInt16(Calculations.getCalibratedValue311ace(_readArray[48], _readArray[49], m_Init));
            LimitMax = Convert.ToInt16(Calculations.getCalibratedValue311ace(_readArray[50], _readArray[51], m_Init));

            LimitMin = (short)Calculations.GetTemperatureNewUnit(LimitMin, TELIDProtocol.TELIDPreset.TemperatureUnit.CELSIUS);
            LimitMax = (short)Calculations.GetTemperatureNewUnit(LimitMax, TELIDProtocol.TELIDPreset.TemperatureUnit.CELSIUS);


            // Identical to initializeBlockContents except that the sample time comes from bytes 21
            // and 23.
            Int32 delayMin = _readArray[21];
            Int32 delaySec = _readArray[23];

            if (delayMin != 0)
            {
                SampleTime = TimeSpan.FromMinutes(delayMin);
            }
            else
            {
                SampleTime = TimeSpan.FromSeconds(delaySec);
            }
            m_blockBytes.Clear();
            m_blockBytes.AddRange(_readArray);

        }

        public override byte[] ToArray()
        {

            // Both decode methods accept exactly 64 bytes, so this only trips if the list was
            // filled some other way; a block never decoded is padded with zeros below.
            if (m_blockBytes.Count > 64)
            {
                Tracer.WriteLine("T311 Error initializing block data");
                throw new Exception("Error initializing block data");
            }

            while (m_blockBytes.Count < 64)
            {
                m_blockBytes.Add(0x00);
            }

            // Limits go from display unit back to Celsius, then through GetRawValue; only the low
            // 16 bits are stored, high byte first.
            int LL = GetRawValue(Calculations.GetTemperature_Celsius(LimitMin));
            int HL = GetRawValue(Calculations.GetTemperature_Celsius(LimitMax));
            m_blockBytes[48] = (byte)((LL & 0xFF00) >> 8);
            m_blockBytes[49] = (byte)((LL & 0x00FF));
            m_blockBytes[50] = (byte)((HL & 0xFF00) >> 8);
            m_blockBytes[51] = (byte)((HL & 0x00FF));

            //Sample time
            if (SampleTime.Seconds == 0 || SampleTime.TotalSeconds > 255)
            {
                // Whole minutes, or anything over 255 s, go into the minutes byte, capped at 255.
                // For example, 2 min gives 2/0, 90 s gives 0/90, and 330 s gives TotalMinutes 5.5,
                // which Convert.ToByte rounds to even as 6. A zero span yields 0/0.
                if (SampleTime.TotalMinutes > 255)
                {
                    m_blockBytes[31] = byte.MaxValue;
                }
                else
                {
                    m_blockBytes[31] = Convert.ToByte(SampleTime.TotalMinutes);
                }
                m_blockBytes[33] = 0x00;
            }
            else
            {
                m_blockBytes[31] = 0x00;
                m_blockBytes[33] = Convert.ToByte(SampleTime.TotalSeconds);
            }

            Tracer.WriteLine("TELID 311 Sensor parameters ToArray");

            return m_blockBytes.ToArray();
        }
        public override string toCSVString()
        {
            // The column separator follows the current UI culture's list separator, so it is ","
            // in some cultures and ";" in others.
            string res = CultureInfo.CurrentUICulture.TextInfo.ListSeparator;
            string value = "";
            value += sTempMax + " (" + Calculations.GetTempUnitString() + ")" + res;
            value += string.Format("{0}", LimitMax) + Environment.NewLine;
            value += sTempMin + " (" + Calculations.GetTempUnitString() + ")" + res;
            value += string.Format("{0}", LimitMin) + Environment.NewLine;
            value += sSampleTime + res;
            value += string.Format("{0}", SampleTime) + Environment.NewLine;

            Tracer.WriteLine("TELID 311 Sensor parameters toCSVString");


            return value;
        }

        public override string ToString()
        {

            string value = "";
            value += sTempMax + ": ";
            value += string.Format("{0} {1}", LimitMax, Calculations.GetTempUnitString()) + Environment.NewLine;
            value += sTempMin + ": ";
            value += string.Format("{0} {1}", LimitMin, Calculations.GetTempUnitString()) + Environment.NewLine;
            value += sSampleTime + ": ";
            value += string.Format("{0}", SampleTime) + Environment.NewLine;

            Tracer.WriteLine("TELID 311 Sensor parameters ToString");


            return value;
        }

        private int GetRawValue(double _tempValue)
        {
            int val;
            // Inverse of the decode: T = Off·(1 + 0.00385·temp), then the divider voltage
            // Vo·T/(Rx+T), then counts at 1700/65536 per step, truncated toward zero. At 0 °C, T =
            // Off.
            double T = (_tempValue) * (0.00385 * m_Init.Off) + m_Init.Off;
            double Vu = (m_Init.Vo * T) / (m_Init.Rx + T);
            val = (int)(Vu / (1700 / Math.Pow(2, 16)));
            return val;
        }
    }

    /// <summary>
    /// The calibration floats sit at offsets 0, 4 and 8 in the platform byte order that
    /// BitConverter uses, so the array needs at least 12 bytes.
    /// </summary>
    public class TELID311_ace_Initialization
    {
        public float Vo;
        public float Rx;
        public float Off;

        public TELID311_ace_Initialization(byte[] _dataBytes)
        {

            Vo = BitConverter.ToSingle(_dataBytes, 0);
            Rx = BitConverter.ToSingle(_dataBytes, 4);
            Off= BitConverter.ToSingle(_dataBytes, 8);

        }

    }

}
