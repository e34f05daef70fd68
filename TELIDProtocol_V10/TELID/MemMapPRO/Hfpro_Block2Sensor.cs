/*
 * Decodes a 128-byte sensor parameter block into logging limits, a compress band, a sample time,
 * the sensor selection mask, and per-sensor unit codes and decimal counts. It also encodes edited
 * values back into the same layout. The constructor parses the bytes, then decides whether each
 * limit counts as enabled by testing it against a range that depends on the device model and on
 * the unit code of sensor 1. The SetNewParameters overloads replace values in memory only. ToArray
 * then copies the block that was read and overwrites just the fields it knows, so every other byte
 * goes back unchanged. ToString and ToCSVString render the same values for display or export,
 * gated by the "used" bytes as they were read.
 */
using System;
using System.Collections.Generic;
using caltatra.DevTools.Converter;
using System.Linq;
using TELIDProtocol.TELID;
using TELIDProtocol.TELID.Helpers;
using TELIDProtocol.Helpers;
using TELIDProtocol.TELIDSensor;

namespace TELIDProtocol.TELID.MemMapPRO
{
    public class Hfpro_Block2Sensor : ITELID_Parameters
    {

        /// <summary>
        /// Set by the constructor only: true when the decoded limit lies inside the range from
        /// GetMinimumAllowedLimit to GetMaximumAllowedLimit. SetNewParameters leaves them as they
        /// were.
        /// </summary>
        public bool LimitMinEnabled { get; private set; }
        public bool LimitMaxEnabled { get; private set; }

        /// <summary>
        /// Limits and compress span are scaled by the decimal count of sensor 1, both when decoded
        /// and when written back.
        /// </summary>
        public double LimitMin { get; private set; }
        public double LimitMax { get; private set; }

        public double CompressSpan { get; private set; }

        /// <summary>
        /// Stored on the wire as BCD whole seconds plus a separate byte counting 10 ms steps; see
        /// the constructor and ToArray.
        /// </summary>
        public TimeSpan SampleTime { get; private set; }

        public int SensorType { get; private set; } = Int32.MinValue;

        /// <summary>
        /// Kept as the raw byte and written back unchanged by ToArray.
        /// </summary>
        public int SensorSelectionMask { get; private set; }

        /// <summary>
        /// Unit codes as in Hfpro_Units.UnitEnum; sensor 1's code also selects the limit range and
        /// the unit shown next to the limits.
        /// </summary>
        public byte Sensor1_UnitNum { get; private set; }
        public byte Sensor2_UnitNum { get; private set; }
        public byte Sensor3_UnitNum { get; private set; }

        public int Sensor1_DecimalPoints { get; private set; }//0...3!
        public int Sensor2_DecimalPoints { get; private set; }//0...3!
        public int Sensor3_DecimalPoints { get; private set; }//0...3!

        /// <summary>
        /// Label formats; {0} takes the unit string of sensor 1.
        /// </summary>
        private readonly string sLimitMin = "Limit Min ({0})";
        private readonly string sLimitMax = "Limit Max ({0})";
        private readonly string sCompressBand = "Compress Band";
        private readonly string sSampleTime = "Sample Time (hh:mm:ss)";

        /// <summary>
        /// Copies of bytes 0x00 and 0x09 as read. They only decide what the string output shows and
        /// are not written back, since ToArray always writes 0x00 to those bytes.
        /// </summary>
        private readonly bool m_LimitsUsedByTELID;
        private readonly bool m_CompressSpanUsedByTELID;
        /// <summary>
        /// The block exactly as passed to the constructor; ToArray builds its output from a copy of
        /// it so bytes not decoded here survive.
        /// </summary>
        private readonly byte[] m_ByteArray;

        /// <summary>
        /// Function to get the minimum allowed TEMPERATURE limit by TELIDpro.
        /// </summary>
        public static double GetDefaultMinimumAllowedTemperatureLimit(SupportedTELIDConstants.SupportedTELID_Enum _telid)
        {
            // Every model gets the same result, built from the fixed value -30.
            return Calculations.GetTemperatureNewUnit(-30, -1);
        }

        /// <summary>
        /// Get maximum allowed TEMPERATURE limit (due to TELID sensing head temperature protection!)
        /// </summary>
        public static double GetDefaultMaximumAllowedTemperatureLimit(SupportedTELIDConstants.SupportedTELID_Enum _telid)
        {
            // Per-model values match degCMax in GetMaximumAllowedLimit; a model not listed leaves
            // 0, which is still passed to the conversion helper.
            double retVal = 0;
            switch (_telid)
            {
                case SupportedTELIDConstants.SupportedTELID_Enum.T311pro:
                    retVal = 125;
                    break;
                case SupportedTELIDConstants.SupportedTELID_Enum.T311pro_ac:
                    retVal = 150;
                    break;
                case SupportedTELIDConstants.SupportedTELID_Enum.T311eco:
                    retVal = 105;
                    break;
                case SupportedTELIDConstants.SupportedTELID_Enum.T311eco_ac:
                    retVal = 140;
                    break;
                case SupportedTELIDConstants.SupportedTELID_Enum.T314eco:
                    retVal = 105;
                    break;
                case SupportedTELIDConstants.SupportedTELID_Enum.T314eco_ac:
                    retVal = 140;
                    break;
            }
            return Calculations.GetTemperatureNewUnit(retVal, -1);
        }

        /// <summary>
        /// Lower bound for a limit in the unit of sensor 1; the model argument does not change the
        /// result. Celsius gives -30, and Fahrenheit gives -30 * 9 / 5 + 32 = -22. Humidity and
        /// pressure codes give 0, and any other code gives -100. It reads Sensor1_UnitNum, so it
        /// must run after that property is set.
        /// </summary>
        public double GetMinimumAllowedLimit(SupportedTELIDConstants.SupportedTELID_Enum _telid)
        {
            double retVal = -30;
            switch (this.Sensor1_UnitNum)
            {
                case (0x01): //-30 degC ... 
                    return retVal;
                case (0x02):
                    return (retVal * 9.0 / 5 + 32);
                case (0x0A): //10 % ...
                case (0x0B): //11 "VWC"
                case (0x14):
                case (0x15):
                case (0x16):
                case (0x17):
                case (0x18):
                case (0x19):
                case (0x1A):
                    return 0;
            }
            return -100;
        }

        /// <summary>
        /// Upper bound for a limit. A per-model maximum in degrees Celsius is converted to the unit
        /// of sensor 1, while humidity and pressure codes have fixed ceilings that ignore the
        /// model. Example: T311pro with code 0x02 gives 125 * 9 / 5 + 32 = 257. An unlisted model
        /// with a temperature unit gets 0 (32 in Fahrenheit). Unknown unit codes return -100, the
        /// same as the minimum, so only a limit of exactly -100 passes both checks.
        /// </summary>
        public double GetMaximumAllowedLimit(SupportedTELIDConstants.SupportedTELID_Enum _telid)
        {
            double degCMax = 0;
            switch (_telid)
            {
                case SupportedTELIDConstants.SupportedTELID_Enum.T311pro:
                    degCMax = 125;
                    break;
                case SupportedTELIDConstants.SupportedTELID_Enum.T311pro_ac:
                    degCMax = 150;
                    break;
                case SupportedTELIDConstants.SupportedTELID_Enum.T311eco:
                    degCMax = 105;
                    break;
                case SupportedTELIDConstants.SupportedTELID_Enum.T311eco_ac:
                case SupportedTELIDConstants.SupportedTELID_Enum.T314eco_ac:
                    degCMax = 140;
                    break;
                case SupportedTELIDConstants.SupportedTELID_Enum.T314eco:
                    degCMax = 105;
                    break;
            }
            switch (this.Sensor1_UnitNum)
            {
                case 0x01:
                    return (degCMax);
                case 0x02:
                    return (degCMax * 9.0 / 5 + 32);
                case 0x0A: //10 % ...
                case 0x0B: //11 "VWC"
                    return 100;
                case (0x14): //20 bar
                    return 30;
                case (0x15): //21 mbar
                    return 30000;
                case (0x16): //22 psi
                    return 435;
                case (0x17): //23 mPa
                    return 3;
                case (0x18): //24 kPa
                    return 3000;
                case (0x19): //25 hPa
                    return 30000;
                case (0x1A): //26 Pa
                    return 3000000;
                default:
                    break;
            }
            return -100;
        }

        /// <summary>
        /// Expects exactly 128 bytes; any other length is traced and rejected with
        /// ArgumentException. Every multi-byte magnitude is big-endian two's complement and uses
        /// sensor 1's decimal count from byte 0x73. For example, a limit stored as 00 00 00 FF with
        /// one decimal reads as 25.5.
        /// </summary>
        public Hfpro_Block2Sensor(byte[] _readData, SupportedTELIDConstants.SupportedTELID_Enum _telid)
        {
            m_ByteArray = _readData;//saved for ToArray();
            List<byte> holder = new List<byte>();
            holder.AddRange(_readData);
            if (holder.Count != 128)
            {
                caltatra.DevTools.Tracer.WriteLine(string.Format("Not enough bytes: {0}", holder.Count));
                throw new ArgumentException("Array length error");
            }
            //BYTE
            //0x00: Limits used 0x00 = disabled!
            m_LimitsUsedByTELID = (holder[0x00] == 0x01);
            //0x01-0x04: Limit Min (Int32 format = 4 bytes!)               
            LimitMin = Hfpro_Calculations.GetMagnitudeFromBytes(4,
                new List<byte> { holder[0x01], holder[0x02], holder[0x03], holder[0x04] },
                holder[0x73]); //decimal point!
            //0x05-0x08: Limit Max
            LimitMax = Hfpro_Calculations.GetMagnitudeFromBytes(4, new List<byte> { holder[0x05], holder[0x06], holder[0x07], holder[0x08] }, holder[0x73]); //decimal point!

            //0x09: Compress used: 0x00 disabled 
            m_CompressSpanUsedByTELID = (holder[0x09] == 0x01);
            //0x0A-0x0B: Compress Span
            CompressSpan = Hfpro_Calculations.GetMagnitudeFromBytes(2, new List<byte> { holder[0x0A], holder[0x0B] }, holder[0x73]); //decimal point!

            //0x1B-0x1D: Sampletime
            SampleTime = BCD.ArrayToTimeSpan(holder.GetRange(0x1B, 3).ToArray());
            // Byte 0x1E counts 10 ms steps: a value of 25 adds 250 ms to the BCD time.
            SampleTime = SampleTime.Add(TimeSpan.FromMilliseconds((holder[0x1E] * 10)));
            //0x60: Sensor selection 0x7 sensor1-3, 0x4 sensor 1 only (Sensor 2+3 =  off); 0x6 Sensor1+2
            SensorSelectionMask = holder[0x60];
            //0x70-0x72: Sensor 1-3: Units of measurement! (0x01 Celsius, 0x2 Fahrenheit)
            Sensor1_UnitNum = holder[0x70];
            Sensor2_UnitNum = holder[0x71];
            Sensor3_UnitNum = holder[0x72];
            //0x73-0x75: Sensor 1-3: Decimal points.
            Sensor1_DecimalPoints = holder[0x73];
            Sensor2_DecimalPoints = holder[0x74];
            Sensor3_DecimalPoints = holder[0x75];
            //data correction:
            if ((this.LimitMin < GetMinimumAllowedLimit(_telid)) | (this.LimitMin > GetMaximumAllowedLimit(_telid)))
            {
                // A limit outside the allowed range is kept as decoded but marked disabled, so it
                // is hidden from ToString and ToCSVString. Both range helpers read
                // Sensor1_UnitNum, which is why units are parsed before this check.
                this.LimitMinEnabled = false;
            }
            else
            {
                this.LimitMinEnabled = true;
            }

            if ((this.LimitMax < GetMinimumAllowedLimit(_telid)) | (this.LimitMax > GetMaximumAllowedLimit(_telid)))
            {
                this.LimitMaxEnabled = false;
            }
            else
            {
                this.LimitMaxEnabled = true;
            }

        }

        /// <summary>
        /// Replaces sample time, limits and compress band in memory only; nothing is written until
        /// ToArray. A disabled limit is stored as the Int16 extreme -32768 or 32767, which ToArray
        /// scales by sensor 1's decimal count, so with two decimals the minimum is written as
        /// -3276800. The sample time carries no milliseconds, so ToArray writes 0 to byte 0x1E. The
        /// enabled flags are not updated here.
        /// </summary>
        public void SetNewParameters(int _sampleTimeHours, int _sampleTimeMinutes, int _sampleTimeSeconds, short _tempLimitMin, bool _tempLimitMinEnabled, short _tempLimitMax, bool _tempLimitMaxEnabled, int _compressModeBand)
        {
            SampleTime = new TimeSpan(_sampleTimeHours, _sampleTimeMinutes, _sampleTimeSeconds);
            if (_tempLimitMinEnabled == false)
            {
                LimitMin = -32768;
            }
            else
            {
                LimitMin = _tempLimitMin;
            }
            if (_tempLimitMaxEnabled == false)
            {
                LimitMax = 32767;
            }
            else
            {
                LimitMax = _tempLimitMax;
            }
            CompressSpan = _compressModeBand;
        }

        /// <summary>
        /// Runs the simpler overload first, then remaps unit codes only within their family. A
        /// temperature code (0x02 or below) becomes the chosen temperature unit, a pressure code
        /// (0x14 to 0x1A) becomes the chosen pressure unit, and other codes stay as they are.
        /// Stored values are not converted when a unit changes. A settings value with no mapping
        /// throws NotImplementedException from Hfpro_Units.
        /// </summary>
        public void SetNewParameters(int _sampleTimeHours, int _sampleTimeMinutes, int _sampleTimeSeconds, short _tempLimitMin, bool _tempLimitMinEnabled, short _tempLimitMax, bool tempLimitMaxEnabled, int _compressModeBand, int _decimals1, int _decimals2, int _decimals3, TemperatureUnits _unitTemp, PressureUnits _unitPress)
        {
            SetNewParameters(_sampleTimeHours, _sampleTimeMinutes, _sampleTimeSeconds, _tempLimitMin, _tempLimitMinEnabled, _tempLimitMax, tempLimitMaxEnabled, _compressModeBand);
            // The temperature check runs first; its result, 0x01 or 0x02, cannot fall in the
            // pressure range, so at most one remap applies per sensor.
            if (this.Sensor1_UnitNum <= (byte)0x02) //degree
            {
                Sensor1_UnitNum = (byte)(Hfpro_Units.GetUnitFromTempUnitSettings(_unitTemp));
            }
            if ((this.Sensor1_UnitNum >= (byte)0x14) && (Sensor1_UnitNum <= (byte)0x1A))
            {
                Sensor1_UnitNum = (byte)(Hfpro_Units.GetUnitFromPressUnitSettings(_unitPress));
            }
            if (Sensor2_UnitNum <= (byte)0x02) //degree
            {
                Sensor2_UnitNum = (byte)(Hfpro_Units.GetUnitFromTempUnitSettings(_unitTemp));
            }
            if ((Sensor2_UnitNum >= (byte)0x14) && (Sensor2_UnitNum <= (byte)0x1A))
            {
                Sensor2_UnitNum = (byte)(Hfpro_Units.GetUnitFromPressUnitSettings(_unitPress));
            }
            if (Sensor3_UnitNum <= (byte)0x02) //degree
            {
                Sensor3_UnitNum = (byte)(Hfpro_Units.GetUnitFromTempUnitSettings(_unitTemp));
            }
            if ((Sensor3_UnitNum >= (byte)0x14) && (Sensor3_UnitNum <= (byte)0x1A))
            {
                Sensor3_UnitNum = (byte)(Hfpro_Units.GetUnitFromPressUnitSettings(_unitPress));
            }
            // Decimal counts are taken as given; ToArray casts them to bytes and uses sensor 1's
            // count to scale limits and compress span.
            Sensor1_DecimalPoints = _decimals1;
            Sensor2_DecimalPoints = _decimals2;
            Sensor3_DecimalPoints = _decimals3;
        }

        /// <summary>
        /// Starts from a copy of the block that was read, so m_ByteArray itself is not changed.
        /// Bytes this class does not decode, such as 0x0C to 0x1A and 0x1F to 0x5F, keep their read
        /// values. Writes go through the list indexer, which never grows the list.
        /// </summary>
        public byte[] ToArray()
        {
            byte[] helper;
            List<byte> holder = new List<byte>(m_ByteArray);
            //BYTE
            //0x00: Limits used 0x01 = TELIDpro startLog, enabled
            holder[0x00] = 0x00;//safety: write "disabled"
            //0x01-0x04: Limit Min (Int32 format = 4 bytes!)               
            helper = Hfpro_Calculations.GetBytesFromMagnitude(LimitMin, 4, Sensor1_DecimalPoints);
            // helper holds the big-endian bytes of the value scaled by sensor 1's decimals; e.g.
            // 25.5 with one decimal is 255, so 00 00 00 FF lands at 0x01 to 0x04.
            for (int i = 0; i < helper.Length; i++)
            {
                holder[0x01 + i] = helper[i];
            }
            //0x05-0x08: Limit Max
            helper = Hfpro_Calculations.GetBytesFromMagnitude(LimitMax, 4, Sensor1_DecimalPoints);
            for (int i = 0; i < helper.Length; i++)
            {
                holder[0x05 + i] = helper[i];
            }
            //0x09: Compress used: 0x00 disabled            
            holder[0x09] = 0x00;//safety: write "disabled"
            //0x0A-0x0B: Compress Span
            helper = Hfpro_Calculations.GetBytesFromMagnitude(CompressSpan, 2, Sensor1_DecimalPoints);
            for (int i = 0; i < helper.Length; i++)
            {
                holder[0x0A + i] = helper[i];
            }

            //0x1B-0x1D: Sampletime        
            helper = BCD.TimeSpanToArray(SampleTime);
            for (int i = 0; i < helper.Length; i++)
            {
                holder[0x1B + i] = helper[i];
            }
            // Only whole 10 ms steps survive: 255 ms writes 25 and the last 5 ms are dropped;
            // whole seconds go through the BCD bytes.
            holder[0x1E] = (byte)(SampleTime.Milliseconds / 10);

            //0x60: Sensor selection 0x7 sensor1-3, 0x4 sensor 1 only (Sensor 2+3 =  off); 0x6 Sensor1+2
            holder[0x60] = (byte)SensorSelectionMask;
            //0x70-0x72: Sensor 1-3: Units of measurement! (0x01 Celsius, 0x2 Fahrenheit)
            holder[0x70] = Sensor1_UnitNum;
            holder[0x71] = Sensor2_UnitNum;
            holder[0x72] = Sensor3_UnitNum;
            //0x73-0x75: Sensor 1-3: Decimal points.
            holder[0x73] = (byte)Sensor1_DecimalPoints;
            holder[0x74] = (byte)Sensor2_DecimalPoints;
            holder[0x75] = (byte)Sensor3_DecimalPoints;
            if (holder.Count != 128)
            {
                throw new Exception("ERROR 128Bytes");
            }
            return holder.ToArray();
        }

        /// <summary>
        /// Builds one "label, separator, value" line per item, with the maximum before the minimum.
        /// Limit lines need byte 0x00 to have read 0x01 and the limit's own enabled flag. The
        /// compress line needs byte 0x09 to have read 0x01, and the sample time line is always
        /// present. A limit line throws NotImplementedException if sensor 1's unit code has no
        /// display string.
        /// </summary>
        public string ToCSVString(string _listSeparator)
        {
            string toCSVString = "";
            if (m_LimitsUsedByTELID)
            {
                if (this.LimitMaxEnabled)
                {
                    toCSVString += StringHelper.GetCsvFieldText(string.Format(sLimitMax, Hfpro_Units.GetUnitString(this.Sensor1_UnitNum)), _listSeparator) + _listSeparator;
                    toCSVString += StringHelper.GetCsvFieldText(string.Format("{0}", LimitMax), _listSeparator) + Environment.NewLine;
                }
                if (this.LimitMinEnabled)
                {
                    toCSVString += StringHelper.GetCsvFieldText(string.Format(sLimitMin, Hfpro_Units.GetUnitString(this.Sensor1_UnitNum)), _listSeparator) + _listSeparator;
                    toCSVString += StringHelper.GetCsvFieldText(string.Format("{0}", LimitMin), _listSeparator) + Environment.NewLine;
                }
            }
            if (m_CompressSpanUsedByTELID)
            {
                toCSVString += StringHelper.GetCsvFieldText(sCompressBand, _listSeparator) + _listSeparator;
                toCSVString += StringHelper.GetCsvFieldText(string.Format("±{0}", CompressSpan), _listSeparator) + Environment.NewLine;
            }
            toCSVString += StringHelper.GetCsvFieldText(sSampleTime, _listSeparator) + _listSeparator;
            toCSVString += StringHelper.GetCsvFieldText(string.Format("{0}", SampleTime), _listSeparator) + Environment.NewLine;
            return toCSVString;
        }

        /// <summary>
        /// Shows limits and compress band only if their "used" bytes read 0x01.
        /// </summary>
        public override string ToString()
        {
            return ToString(false);
        }

        /// <summary>
        /// Same content as ToCSVString, but as "label: value" lines. Passing true shows limits and
        /// compress band even when the read "used" bytes were 0x00, though each limit still needs
        /// its enabled flag.
        /// </summary>
        public string ToString(bool _ignoreNotUsedFlags)
        {
            string toString = "";
            if (_ignoreNotUsedFlags || m_LimitsUsedByTELID)
            {
                if (this.LimitMaxEnabled)
                {
                    toString += string.Format(sLimitMax, Hfpro_Units.GetUnitString(this.Sensor1_UnitNum)) + ": ";
                    toString += string.Format("{0}", LimitMax) + Environment.NewLine;
                }
                if (this.LimitMinEnabled)
                {
                    toString += string.Format(sLimitMin, Hfpro_Units.GetUnitString(this.Sensor1_UnitNum)) + ": ";
                    toString += string.Format("{0}", LimitMin) + Environment.NewLine;
                }
            }
            if (_ignoreNotUsedFlags || m_CompressSpanUsedByTELID)
            {
                toString += sCompressBand + ": ";
                toString += string.Format("±{0}", CompressSpan) + Environment.NewLine;
            }
            toString += sSampleTime + ": ";
            toString += string.Format("{0}", SampleTime) + Environment.NewLine;
            return toString;
        }

    }
}
