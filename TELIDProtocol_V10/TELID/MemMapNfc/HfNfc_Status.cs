using caltatra.DevTools;
using System;
using TELIDProtocol.Helpers;
using TELIDProtocol.TELID.Helpers;
using TELIDProtocol.TELID.MemMapHf001v2;

namespace TELIDProtocol.TELID.MemMapNfc
{
    /// <summary>
    /// Parses a GET_CONFIG answer. Field positions depend on the firmware: the FW02/FW05 layout
    /// starts its times at byte 10, and the older layout starts at byte 6. Only FW05 carries
    /// battery, a 32-bit status and physical sizes.
    /// </summary>
    public class HfNfc_Status
    {
        private readonly byte[] m_NdefPayloadBytes;
        
        /// <summary>
        /// Saves the number of measurements in a dataset. Theils 33x1 or 332nfc 2
        /// </summary>
        private int m_NumValuesProMeasurement = 1;
        private readonly TelidInfo m_TelidInfo;
        private readonly int m_MaxNumMeasurements;
        private readonly bool m_ShowLimitsToString;

        private readonly string sStartTime = "StartTime";
        private readonly string sProgramTime = "ProgramTime";
        private readonly string sEndTime = "EndTime";
        private readonly string sLimitMin = "Limit Min ({0})";
        private readonly string sLimitMax = "Limit Max ({0})";
        private readonly string sSampleTime = "Sample Time (hh:mm:ss)";

        public HfNfc_Status(byte[] _payloadBytes, TelidInfo _telidInfo)
        {
            // Checked first so that bytes 0 and 1 can be read for the type and tag checks.
            if (_payloadBytes.Length < 2) { throw new ArgumentException("Not enough bytes!"); }
            m_TelidInfo = _telidInfo;
            if (HfNfc_ResponseFunctions.GetResponseType(_payloadBytes) != HfNfc_ResponseType.GET_CONFIG) { throw new ArgumentException("Format of data is wrong (first byte != 0x48)"); }
            if (_payloadBytes[1] != 0x01) { throw new ArgumentException("Data wasn't written by Logger! (Tag != 0x01)"); }
            // Per-firmware minimum lengths match the last byte read. FW05 reads up to byte 43
            // (BatteryRefVolts), FW02 up to byte 35, and the older layout up to byte 20 (Status).
            if (_telidInfo.HfNfc_IsFwVersion05 && _payloadBytes.Length < 44) { throw new ArgumentException("Not enough bytes!"); }
            if (_telidInfo.HfNfc_IsFwVersion02 && _payloadBytes.Length < 36) { throw new ArgumentException("Not enough bytes!"); }
            if (_payloadBytes.Length < 25) { throw new ArgumentException("Not enough bytes!"); }

            m_NdefPayloadBytes = _payloadBytes;

            // Init value from TelidInfo.
            // Theils 332 and 33x is 2 or 1

            if (_telidInfo != null)
            {
                // Capacity in raw values, rounded down to a whole number of datasets. With 3
                // values per measurement, 2224 / 3 = 741 and 741 * 3 = 2223; with 2 or 1 it stays
                // 2224. Only older firmware uses this value.
                m_MaxNumMeasurements = 2224;

                switch (_telidInfo.EnumType)
                {
                    // The default sets 1 explicitly. The limit cases keep 1 from the field
                    // initializer, and the multi-value cases leave limits hidden.
                    default:
                        m_NumValuesProMeasurement = 1;
                        m_ShowLimitsToString = false;
                        break;
                    // Upper and lower limits
                    case SupportedTELIDConstants.SupportedTELID_Enum.T312nfc:
                    case SupportedTELIDConstants.SupportedTELID_Enum.T315mini_p:
                        m_ShowLimitsToString = true;
                        break;
                    // Theils with ADXL
                    case SupportedTELIDConstants.SupportedTELID_Enum.T312nfc_3T:
                    case SupportedTELIDConstants.SupportedTELID_Enum.T392nfc:
                    case SupportedTELIDConstants.SupportedTELID_Enum.T392nfc_ADXL:
                    case SupportedTELIDConstants.SupportedTELID_Enum.T391_l_nfc:
                        m_NumValuesProMeasurement = 3;
                        break;
                    // Theils Humi flex
                    case SupportedTELIDConstants.SupportedTELID_Enum.T332nfc:
                        m_NumValuesProMeasurement = 2;
                        break;
                }

                m_MaxNumMeasurements /= m_NumValuesProMeasurement;
                m_MaxNumMeasurements *= m_NumValuesProMeasurement;
            }
        }

        public DateTime TimeProgram
        {
            get
            {
                // FW version 02
                if (m_TelidInfo.HfNfc_IsFwVersion02 || m_TelidInfo.HfNfc_IsFwVersion05)
                {
                    // FW02/FW05 program time is in bytes 10-13. In the older layout bytes 6-9 are
                    // returned, the same bytes as TimeStart.
                    return TimeConvert.GetDateTimeFromUnixEpochSeconds(new byte[]
                        { m_NdefPayloadBytes[10], m_NdefPayloadBytes[11], m_NdefPayloadBytes[12], m_NdefPayloadBytes[13] }, true);
                }
                return TimeConvert.GetDateTimeFromUnixEpochSeconds(new byte[] { m_NdefPayloadBytes[6], m_NdefPayloadBytes[7], m_NdefPayloadBytes[8], m_NdefPayloadBytes[9] }, true);
            }
        }

        public DateTime TimeStart
        {
            get
            {
                // FW version 02
                if(m_TelidInfo.HfNfc_IsFwVersion02 || m_TelidInfo.HfNfc_IsFwVersion05)
                {
                    return TimeConvert.GetDateTimeFromUnixEpochSeconds(new byte[]
                        { m_NdefPayloadBytes[14], m_NdefPayloadBytes[15], m_NdefPayloadBytes[16], m_NdefPayloadBytes[17] }, true);
                }
                return TimeConvert.GetDateTimeFromUnixEpochSeconds(new byte[] { m_NdefPayloadBytes[6], m_NdefPayloadBytes[7], m_NdefPayloadBytes[8], m_NdefPayloadBytes[9] }, true);
            }
        }

        public DateTime TimeStop
        {
            get
            {
                // FW version 02
                if (m_TelidInfo.HfNfc_IsFwVersion02 || m_TelidInfo.HfNfc_IsFwVersion05)
                {
                    DateTime parsedTime = TimeConvert.GetDateTimeFromUnixEpochSeconds(new byte[]
                        { m_NdefPayloadBytes[18], m_NdefPayloadBytes[19], m_NdefPayloadBytes[20], m_NdefPayloadBytes[21] }, true);
                    // A year of 2099 or later means no stop time is set, so the end is estimated
                    // as start plus capacity times sample time. For example, 1112 datasets at 60 s
                    // gives start + 66720 s.
                    if (parsedTime.Year < 2099) {
                        return parsedTime;
                    }
                    else
                    {
                        return this.TimeStart.AddSeconds(this.MaxNumDatasets * this.SampleTime.TotalSeconds );
                    }
                }
                // Older firmware carries no stop time. This placeholder is filtered out by the
                // year < 2099 check in the string builders.
                return new DateTime(2099, 12, 31, 0, 0, 0);
            }
        }

        public TimeSpan SampleTime
        {
            get
            {
                // FW version 02
                if (m_TelidInfo.HfNfc_IsFwVersion02 || m_TelidInfo.HfNfc_IsFwVersion05)
                {
                    // Seconds as a 16-bit little-endian value, so at most 65535 s; bytes 0x2C,
                    // 0x01 give 300 s.
                    return TimeSpan.FromSeconds(m_NdefPayloadBytes[22] + m_NdefPayloadBytes[23] * 256);
                }
                return TimeSpan.FromSeconds(m_NdefPayloadBytes[10] + m_NdefPayloadBytes[11] * 256);
            }
        }

        /// <summary>
        /// Returns the raw maximum number of measurements. Need to devide by m_NumValuesProMeasurement for datasets.
        /// </summary>
        public int MaxNumMeasurements
        {
            get
            {
                // FW version 02
                if (m_TelidInfo.HfNfc_IsFwVersion02 || m_TelidInfo.HfNfc_IsFwVersion05)
                {
                    // FW02/FW05 report capacity from the device, while older firmware uses the
                    // constructor's computed value.
                    return m_NdefPayloadBytes[24] + m_NdefPayloadBytes[25] * 256;
                }
                return m_MaxNumMeasurements;
            }
        }

        public int MaxNumDatasets
        {
            get
            {
                // Parse it here in case we add other types with 2 or more values.
                return (int)this.GetMeasurementNumber(this.MaxNumMeasurements);
            }
        }

        public double LimitMin
        {
            get
            {
                int rawVal;

                // FW version 02
                if (m_TelidInfo.HfNfc_IsFwVersion02 || m_TelidInfo.HfNfc_IsFwVersion05)
                {
                    rawVal = m_NdefPayloadBytes[26] + m_NdefPayloadBytes[27] * 256;
                }
                else
                {
                    rawVal = m_NdefPayloadBytes[14] + m_NdefPayloadBytes[15] * 256;
                }

                // 16-bit two's complement in tenths of a degree. For example, 0xFF38 = 65336
                // becomes -200, which is -20.0 before Calculations.GetTemperatureNewUnit.
                if (rawVal >= 32768)
                {
                    rawVal -= 65536;
                }

                return Calculations.GetTemperatureNewUnit(rawVal / 10.0);
            }
        }

        public double LimitMax
        {
            get
            {
                int rawVal;
                // FW version 02
                if (m_TelidInfo.HfNfc_IsFwVersion02 || m_TelidInfo.HfNfc_IsFwVersion05)
                {
                    rawVal = m_NdefPayloadBytes[28] + m_NdefPayloadBytes[29] * 256;
                }
                else
                {
                    rawVal = m_NdefPayloadBytes[16] + m_NdefPayloadBytes[17] * 256;
                }
                // Same signed tenths decoding as LimitMin.
                if (rawVal >= 32768)
                {
                    rawVal -= 65536;
                }

                return Calculations.GetTemperatureNewUnit(rawVal / 10.0);
            }
        }

        /// <summary>
        /// Raw value. Number need devision by m_NumValuesProMeasurement to get the number of datasets.
        /// </summary>
        public int Measurements_TotalNumber
        {
            get
            {
                // FW version 02
                if (m_TelidInfo.HfNfc_IsFwVersion02 || m_TelidInfo.HfNfc_IsFwVersion05)
                {
                    return m_NdefPayloadBytes[30] + m_NdefPayloadBytes[31] * 256;
                }
                return m_NdefPayloadBytes[18] + m_NdefPayloadBytes[19] * 256;
            }
        }

        /// <summary>
        /// For example, 300 raw values at 3 values per measurement give 100 datasets.
        /// </summary>
        public uint DataSets_TotalNumber { get { return this.GetMeasurementNumber(this.Measurements_TotalNumber); } }

        public double BatteryVolts
        {
            get
            {
                // FW version 05
                if (m_TelidInfo.HfNfc_IsFwVersion05)
                {
                    // Hundredths of a volt, so 330 gives 3.30 V. Other firmware returns 0, which
                    // GetBatteryState treats as UNKNOWN.
                    return (m_NdefPayloadBytes[32] + (m_NdefPayloadBytes[33] * 256)) / 100.0;
                }
                return 0;
            }
        }

        public UInt32 Status
        {
            get
            {
                // FW version 05
                if (m_TelidInfo.HfNfc_IsFwVersion05)
                {
                    // FW05 status is 32-bit little-endian in bytes 34-37. FW02 and older give one
                    // byte only, so every mask above bit 7 reads as clear for them.
                    return (uint)(m_NdefPayloadBytes[34] +
                        (m_NdefPayloadBytes[35] << 8) +
                        (m_NdefPayloadBytes[36] << 16) +
                        (m_NdefPayloadBytes[37] << 24));
                }
                else if (m_TelidInfo.HfNfc_IsFwVersion02) // FW version 02
                {
                    return m_NdefPayloadBytes[32];
                }
                else
                {
                    return m_NdefPayloadBytes[20];
                }
            }
        }
        /// <summary>
        /// FW02 mode bits, tested against the low byte of Status.
        /// </summary>
        private const byte FW02_Mode_RunSleepBitMask = 0b00000001;
        public bool FW02_Mode_IsRunEnabled
        {
            get { return (Status & FW02_Mode_RunSleepBitMask) != 0; }
        }

        private const byte FW02_Mode_RollOver_StopFullBitMask = 0b00000010;

        private const byte FW02_Mode_LimitWatchEnableBitMask = 0b00000100;

        private const byte FW02_Mode_HistogramEnableBitMask = 0b00001000;

        private const byte FW02_Mode_OutOfLimitsEnableBitMask = 0b00010000;

        private const byte FW02_Mode_GOBitMask = 0b00100000;
        public bool FW02_Status_IsGoBit
        {
            get { return (Status & FW05_Status_LimitReached_TempMax) != 0; }
        }

        private const byte FW02_Mode_DelayBitMask = 0b01000000;

        private const byte FW02_Mode_MemFullBitMask = 0b10000000;
        public bool FW02_Status_IsEndMemFull
        {
            // Same bit as FW02_Mode_MemFullBitMask.
            get { return (Status & 0b10000000) != 0; }
        }

        /// <summary>
        /// Sensor is freshly produced. It is in a non-logging stage and no time stamps are recorded yet.
        /// </summary>
        private const uint FW05_Status_Pristine = 0b00000000000000000000000000000001;
        public bool Status_IsPristine
        {
            get { return (Status & FW05_Status_Pristine) != 0; }
        }

        /// <summary>
        /// The sensor is ready to start logging.
        /// 
        /// If logging should start on a specific date and time (only for Log on Start Time mode)
        /// the current time must be less than the configured log start time.
        /// </summary>
        private const uint FW05_Status_ProgrammedWaiting = 0b00000000000000000000000000000010;
        public bool Status_IsProgrammedWaiting
        {
            get { return (Status & FW05_Status_ProgrammedWaiting) != 0; }
        }

        /// <summary>
        /// The sensor has started logging, but the first measurement is not recorded yet.
        /// The scheduled start time is in the past.
        /// </summary>
        private const uint FW05_Status_LogStartedWaiting = 0b00000000000000000000000000000100;
        public bool Status_IsLogStartedWaiting
        {
            get { return (Status & FW05_Status_LogStartedWaiting) != 0; }
        }

        /// <summary>
        /// The sensor is actively logging measurements.
        /// </summary>
        private const uint FW05_Status_Logging = 0b00000000000000000000000000001000;
        public bool Status_IsLogging
        {
            get { return (Status & FW05_Status_Logging) != 0; }
        }

        /// <summary>
        /// a) User issued a stop command when logging or when in log on start mode with absolute start time and logging is not active yet.
        ///   Note: When a user issues a stop command, all other bits, besides configured flags, are cleared.
        ///         All referenced time stamps for limits and event tracking need to be cleared to zero.
        /// b) Sensor entered the 'sleep' state if the preconfigurared duration between reset and start was exceeded.
        /// </summary>
        private const uint FW05_Status_Stopped = 0b00000000000000000000000000010000;
        public bool Status_IsStopped
        {
            get { return (Status & FW05_Status_Stopped) != 0; }
        }

        /// <summary>
        /// Upper limit was exceeded
        /// </summary>
        private const uint FW05_Status_LimitReached_TempMax = 0b00000000000000000000000000100000;
        public bool Status_IsLimitReached_TempMax
        {
            get { return (Status & FW05_Status_LimitReached_TempMax) != 0; }
        }

        /// <summary>
        /// Lower limit was exceeded
        /// </summary>
        private const uint FW05_Status_LimitReached_TempMin = 0b00000000000000000000000001000000;
        public bool Status_IsLimitReached_TempMin
        {
            get { return (Status & FW05_Status_LimitReached_TempMin) != 0; }
        }

        /// <summary>
        /// Brown-out flag. This flag set when the main battery voltage falls below threshold.
        /// </summary>
        private const uint FW05_Status_BrownOut = 0b00000000000000000000000010000000;
        public bool Status_IsBrownOut
        {
            get { return (Status & FW05_Status_BrownOut) != 0; }
        }

        /// <summary>
        /// Log stop when memory is full.
        /// </summary>
        private const uint FW05_Status_StoppedMemoryFull = 0b00000000000000000000000100000000;
        public bool Status_IsStoppedMemoryFull
        {
            get { return (Status & FW05_Status_StoppedMemoryFull) != 0; }
        }

        /// <summary>
        /// Log end was reached.
        /// </summary>
        private const uint FW05_Status_StoppedEndTime = 0b00000000000000000000001000000000;
        public bool Status_IsStoppedEndTime
        {
            get { return (Status & FW05_Status_StoppedEndTime) != 0; }
        }

        /// <summary>
        /// I2C peripheral acquire error, such as sensor failure.
        /// </summary>
        private const uint FW05_Status_BusError_I2C = 0b00000000000000000000010000000000;
        public bool Status_IsBusError_I2C
        {
            get { return (Status & FW05_Status_BusError_I2C) != 0; }
        }

        /// <summary>
        /// SPI peripheral acquire error, such as sensor failure.
        /// </summary>
        private const uint FW05_Status_BusError_SPI = 0b00000000000000000000100000000000;
        public bool Status_IsBusError_SPI
        {
            get { return (Status & FW05_Status_BusError_SPI) != 0; }
        }

        private const uint FW05_Status_EventShock = 0b00000000000000000001000000000000;

        /// <summary>
        /// Shock event detected flag. A shock event is a sudden, unexpected external force applied to the sensor. 
        /// This is an ironic behavior. Such as when a hammer is used to drive a nail into wood.
        /// </summary>
        public bool Status_IsEventShock
        {
            get { return (Status & FW05_Status_EventShock) != 0; }
        }

        /// <summary>
        /// Shake event detected flag. A shake event is when a regular, fixed interval of shocks is experienced.
        /// </summary>
        private const uint FW05_Status_EventShake = 0b00000000000000000010000000000000;
        public bool Status_IsEventShake
        {
            get { return (Status & FW05_Status_EventShake) != 0; }
        }

        /// <summary>
        /// Vibration event detected flag. 
        /// A vibration event is when a sudden increase in the rate of shocks is experienced.
        /// </summary>
        private const uint FW05_Status_EventVibration = 0b00000000000000000100000000000000;
        public bool Status_IsEventVibration
        {
            get { return (Status & FW05_Status_EventVibration) != 0; }
        }

        /// <summary>
        /// Tilt event detected flag. 
        /// A tilt event is when the sensor is placed substantially out of its level orientation. 
        /// </summary>
        private const uint FW05_Status_EventTilt = 0b00000000000000001000000000000000;
        public bool Status_IsEventTilt
        {
            get { return (Status & FW05_Status_EventTilt) != 0; }
        }

        /// <summary>
        /// Shock event is configured.
        /// </summary>
        private const uint FW05_Status_ConfiguredShock = 0b00000000000000010000000000000000;
        public bool Status_IsConfiguredShock
        {
            get { return (Status & FW05_Status_ConfiguredShock) != 0; }
        }

        /// <summary>
        /// Shake event is configured.
        /// </summary>
        private const uint FW05_Status_ConfiguredShake = 0b00000000000000100000000000000000;
        public bool Status_IsConfiguredShake
        {
            get { return (Status & FW05_Status_ConfiguredShake) != 0; }
        }

        /// <summary>
        /// Vibration event is configured.
        /// </summary>
        private const uint FW05_Status_ConfiguredVibration = 0b00000000000001000000000000000000;
        public bool Status_IsConfiguredVibration
        {
            get { return (Status & FW05_Status_ConfiguredVibration) != 0; }
        }

        /// <summary>
        /// Tilt event is configured.
        /// </summary>
        private const uint FW05_Status_ConfiguredTilt = 0b00000000000010000000000000000000;
        public bool Status_IsConfiguredTilt
        {
            get { return (Status & FW05_Status_ConfiguredTilt) != 0; }
        }

        /// <summary>
        /// Humidity logging is configured.
        /// </summary>
        private const uint FW05_Status_ConfiguredHumidity = 0b00000000000100000000000000000000;
        public bool Status_IsConfiguredHumidity
        {
            get { return (Status & FW05_Status_ConfiguredHumidity) != 0; }
        }

        /// <summary>
        /// Humidity high-side limit reached.
        /// </summary>
        private const uint FW05_Status_LimitReached_HumidMax = 0b00000000001000000000000000000000;
        public bool Status_IsLimitReached_HumidMax
        {
            get { return (Status & FW05_Status_LimitReached_HumidMax) != 0; }
        }

        /// <summary>
        /// Humidity low-side limit was reached.
        /// </summary>
        private const uint FW05_Status_LimitReached_HumidMin = 0b00000000010000000000000000000000;
        public bool Status_IsLimitReached_HumidMin
        {
            get { return (Status & FW05_Status_LimitReached_HumidMin) != 0; }
        }

        /// <summary>
        /// High-side/low-side limits are configured.
        /// </summary>
        private const uint FW05_Status_ConfiguredLimits = 0b00000000100000000000000000000000;
        public bool Status_IsConfiguredLimits
        {
            get { return (Status & FW05_Status_ConfiguredLimits) != 0; }
        }

        /// <summary>
        /// Log-stop if memory is full is configured.
        /// </summary>
        private const uint FW05_Status_ConfiguredStopFull = 0b00000001000000000000000000000000;
        public bool Status_IsConfiguredStopFull
        {
            get { return (Status & FW05_Status_ConfiguredStopFull) != 0; }
        }

        public bool IsLogging
        {
            get
            {
                // FW version 05
                if (m_TelidInfo.HfNfc_IsFwVersion05)
                {
                    // Logging for FW05 requires that none of the three stop bits is set.
                    return Status_IsProgrammedWaiting && !this.FW05_IsLogStopped;
                }
                else if (m_TelidInfo.HfNfc_IsFwVersion02) // FW version 02
                {
                    return FW02_Mode_IsRunEnabled && FW02_Status_IsGoBit && !FW02_Status_IsEndMemFull;
                }
                else
                {
                    // Firmware without status bits is always reported as logging.
                    return true;
                }
            }
        }

        /// <summary>
        /// False for anything but FW05, whatever the status bits hold.
        /// </summary>
        private bool FW05_IsLogStopped
        {
            get
            {
                // FW version 05
                return m_TelidInfo.HfNfc_IsFwVersion05 && 
                    (this.Status_IsStopped || this.Status_IsStoppedEndTime || this.Status_IsStoppedMemoryFull);
            }
        }

        public int SelectedPhysicalSizes
        {
            get
            {
                // FW version 05
                if (m_TelidInfo.HfNfc_IsFwVersion05)
                {
                    return m_NdefPayloadBytes[38] + m_NdefPayloadBytes[39] * 256;
                }
                else if (m_TelidInfo.HfNfc_IsFwVersion02 && m_NdefPayloadBytes.Length >= 38) // FW version 02
                {
                    return m_NdefPayloadBytes[36] + m_NdefPayloadBytes[37] * 256;
                }
                return 0;
            }
        }

        public double BatteryRefVolts {
            get
            {
                // FW version 05
                if (m_TelidInfo.HfNfc_IsFwVersion05)
                {
                    return (m_NdefPayloadBytes[42] + (m_NdefPayloadBytes[43] * 256)) / 100.0;
                }
                return 0;
            }
        }

        /// <summary>
        /// GetBatteryState
        /// </summary>
        /// <returns></returns>
        public BatteryState GetBatteryState()
        {
            // 0 V means no voltage was reported, which gives UNKNOWN. Otherwise the drop from the
            // reference decides: under 0.5 V is PERFECT, under 0.7 V is OK, and anything else is
            // EMTPY. For example, 3.00 V ref and 2.40 V now is a 0.60 V drop, giving OK.
            if (this.BatteryVolts > 0)
            {
                double BatteryDrop = (this.BatteryRefVolts - this.BatteryVolts);
                if (BatteryDrop < 0.5)
                {
                    return BatteryState.PERFECT;
                }
                else if (BatteryDrop < 0.7)
                {
                    return BatteryState.OK;
                }
                return BatteryState.EMTPY;
            }
            else
            {
                return BatteryState.UNKNOWN;
            }
        }

        internal uint GetMeasurementNumber(int _rawCount)
        {
            // Integer division truncates, so 7 raw values at 2 per measurement give 3.
            return (uint)(_rawCount / this.m_NumValuesProMeasurement);
        }

        public string ToCSVString(string _listSeparator)
        {
            string returnVal = "";

            returnVal += StringHelper.GetCsvFieldText(this.sStartTime, _listSeparator) + _listSeparator;
            // Times are converted to local time; CSV uses year-first order, while ToString uses
            // day-first.
            returnVal += StringHelper.GetCsvFieldText(this.TimeStart.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss"), _listSeparator);
            returnVal += "\n";
            returnVal += StringHelper.GetCsvFieldText(this.sProgramTime, _listSeparator) + _listSeparator;
            returnVal += StringHelper.GetCsvFieldText(this.TimeProgram.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss"), _listSeparator);
            returnVal += "\n";
            // The end time is only written for years 1901-2098, so the 2099 value meaning no stop
            // time is left out.
            if (this.TimeStop.Year > 1900 && this.TimeStop.Year < 2099)
            {
                returnVal += StringHelper.GetCsvFieldText(this.sEndTime, _listSeparator) + _listSeparator;
                returnVal += StringHelper.GetCsvFieldText(this.TimeStop.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss"), _listSeparator);
                returnVal += "\n";
            }
            
            Tracer.WriteLine("TELIDnfcParameters toCSVString");
            return returnVal;
        }

        public override string ToString()
        {
            string returnVal = "";

            returnVal += this.sStartTime + ": ";
            returnVal += this.TimeStart.ToLocalTime().ToString("dd.MM.yyyy HH:mm:ss");
            returnVal += "\n";
            returnVal += this.sProgramTime + ": ";
            returnVal += this.TimeProgram.ToLocalTime().ToString("dd.MM.yyyy HH:mm:ss");
            returnVal += "\n";
            if (this.TimeStop.Year > 1900 && this.TimeStop.Year < 2099)
            {
                returnVal += this.sEndTime + ": ";
                returnVal += this.TimeStop.ToLocalTime().ToString("dd.MM.yyyy HH:mm:ss");
                returnVal += "\n";
            }

            if (Platform.IsLORREVEXComputer)
            {
                // Raw counts include every value; dataset counts are divided by values per
                // measurement.
                returnVal += string.Format("# Meas.: {0}\n", this.Measurements_TotalNumber);
                returnVal += string.Format("Max Meas.: {0}\n", this.MaxNumMeasurements);
                returnVal += string.Format("# Datasets.: {0}\n", this.DataSets_TotalNumber);
                returnVal += string.Format("Max Datasets.: {0}\n", this.MaxNumDatasets);
            }

            Tracer.WriteLine("TELIDnfcParameters ToString");
            return returnVal;
        }

        public string ToSensorParamCSVString(string _listSeparator)
        {
            string returnVal = "";
            // Limits are shown only for the types chosen in the constructor (T312nfc, T315mini_p).
            if (this.m_ShowLimitsToString)
            {
                returnVal += StringHelper.GetCsvFieldText(string.Format(this.sLimitMax, Calculations.GetTempUnitString()), _listSeparator) + _listSeparator;
                returnVal += StringHelper.GetCsvFieldText(string.Format("{0}", this.LimitMax), _listSeparator) + Environment.NewLine;
                returnVal += StringHelper.GetCsvFieldText(string.Format(this.sLimitMin, Calculations.GetTempUnitString()), _listSeparator) + _listSeparator;
                returnVal += StringHelper.GetCsvFieldText(string.Format("{0}", this.LimitMin), _listSeparator) + Environment.NewLine;
            }
            returnVal += StringHelper.GetCsvFieldText(this.sSampleTime, _listSeparator) + _listSeparator;
            returnVal += StringHelper.GetCsvFieldText(string.Format("{0}", this.SampleTime), _listSeparator) + Environment.NewLine;
            Tracer.WriteLine("TELIDnfcParameters Sensor parameters toCSVString");
            return returnVal;
        }

        public string ToSensorParamString()
        {
            string returnVal = "";
            if (m_ShowLimitsToString)
            {
                returnVal += string.Format(this.sLimitMax, Calculations.GetTempUnitString()) + ": ";
                returnVal += string.Format("{0}", this.LimitMax) + Environment.NewLine;
                returnVal += string.Format(this.sLimitMin, Calculations.GetTempUnitString()) + ": ";
                returnVal += string.Format("{0}", this.LimitMin) + Environment.NewLine;
            }
            returnVal += this.sSampleTime + ": ";
            returnVal += string.Format("{0}", this.SampleTime) + Environment.NewLine;
            Tracer.WriteLine("TELIDnfcParameters Sensor parameters ToString");
            return returnVal;
        }
    }
}
