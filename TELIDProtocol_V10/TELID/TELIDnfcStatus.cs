/*
 * Decodes a GET_CONFIG answer (command 0x48, tag 0x01) read from an NFC TELID into its times,
 * sample interval, limits, counters and status bits, and formats them as text or CSV. Offsets
 * depend on IsNfcFwVersion02 of the TELID_PC_VC passed in. The older layout packs the fields from
 * byte 6, while layout 02 starts at byte 10 and has separate start and end times. The constructor
 * validates and keeps the payload, and uses the TELID type to set the values per measurement and
 * whether limits are printed. Every property then reads the kept bytes on demand.
 */
using TELIDProtocol.TELID.Helpers;

namespace TELIDProtocol.TELID
{
    public class TELIDnfcStatus
    {
        #region Fields
        /// <summary>
        /// Bits of the Status byte, from bit 0 (run) to bit 7 (memory full). The properties below
        /// test each one.
        /// </summary>
        private const byte
            Mode_RunSleepBitMask = 0x01,
            Mode_RollOver_StopFullBitMask = 0x02,
            Mode_LimitWatchEnableBitMask = 0x04,
            Mode_HistogramEnableBitMask = 0x08,
            Mode_OutOfLimitsEnableBitMask = 0x10,
            Mode_GOBitMask = 0x20,
            Mode_DelayBitMask = 0x40,
            Mode_MemFullBitMask = 0x80;

        /// <summary>
        /// Supplies IsNfcFwVersion02, which picks the byte offsets in every property.
        /// </summary>
        private TELID_PC_VC m_TELID;
        private byte[] m_NdefPayloadBytes;
        /// <summary>
        /// Capacity used only by the older layout, whose payload has no such field. The constructor
        /// sets it to 2224.
        /// </summary>
        private int m_MaxNumMeasurements;
        /// <summary>
        /// True only for T312nfc and T315mini_p, the types whose text output includes the limits.
        /// </summary>
        private bool m_ShowLimitsToString;

        string sStartTime = "StartTime";
        string sProgramTime = "ProgramTime";
        string sEndTime = "EndTime";
        string sLimitMin = "Limit Min ({0})"; 
        string sLimitMax = "Limit Max ({0})"; 
        string sSampleTime = "Sample Time (hh:mm:ss)";

        /// <summary>
        /// Number of values in one dataset: 1 by default, or 3 or 2 for the types listed in the
        /// constructor. Dataset counts are measurement counts divided by this.
        /// </summary>
        readonly int m_NumValuesProMeasurement = 1;

        #endregion

        #region Properties

        /// <summary>
        /// Older layout: bytes 6-9, the same bytes as TimeStart, so both report one time. Layout
        /// 02: bytes 10-13.
        /// </summary>
        public System.DateTime TimeProgram
        {
            get
            {
                if (!m_TELID.IsNfcFwVersion02)
                {
                    byte[] bytesProgrammingTime = new byte[4];
                    bytesProgrammingTime[0] = m_NdefPayloadBytes[6];
                    bytesProgrammingTime[1] = m_NdefPayloadBytes[7];
                    bytesProgrammingTime[2] = m_NdefPayloadBytes[8];
                    bytesProgrammingTime[3] = m_NdefPayloadBytes[9];
                    return TimeConvert.GetDateTimeFromUnixEpochSeconds(bytesProgrammingTime, true);
                }
                else
                {
                    byte[] bytesProgrammingTime = new byte[4];
                    bytesProgrammingTime[0] = m_NdefPayloadBytes[10];
                    bytesProgrammingTime[1] = m_NdefPayloadBytes[11];
                    bytesProgrammingTime[2] = m_NdefPayloadBytes[12];
                    bytesProgrammingTime[3] = m_NdefPayloadBytes[13];
                    return TimeConvert.GetDateTimeFromUnixEpochSeconds(bytesProgrammingTime, true);
                }
            }
        }
        public System.DateTime TimeStart
        {
            get
            {
                if (!m_TELID.IsNfcFwVersion02)
                {
                    byte[] bytesStartTime = new byte[4];
                    bytesStartTime[0] = m_NdefPayloadBytes[6];
                    bytesStartTime[1] = m_NdefPayloadBytes[7];
                    bytesStartTime[2] = m_NdefPayloadBytes[8];
                    bytesStartTime[3] = m_NdefPayloadBytes[9];
                    return TimeConvert.GetDateTimeFromUnixEpochSeconds(bytesStartTime, true);
                }
                else
                {
                    byte[] bytesStartTime = new byte[4];
                    bytesStartTime[0] = m_NdefPayloadBytes[14];
                    bytesStartTime[1] = m_NdefPayloadBytes[15];
                    bytesStartTime[2] = m_NdefPayloadBytes[16];
                    bytesStartTime[3] = m_NdefPayloadBytes[17];
                    return TimeConvert.GetDateTimeFromUnixEpochSeconds(bytesStartTime, true);
                }
            }
        }
        /// <summary>
        /// The older layout has no end time, so it starts from the 2099-12-31 placeholder. Any time
        /// in 2099 or later is replaced by the end the memory allows: TimeStart plus MaxNumDatasets
        /// sample intervals. For example, 2224 measurements with 1 value each at 600 s give
        /// 1,334,400 s, about 15.4 days after start.
        /// </summary>
        public System.DateTime TimeStop
        {
            get
            {
                System.DateTime dtTimeStop;
                if (!m_TELID.IsNfcFwVersion02)
                {
                    // if there is no endtime defined, we set it to 2099/12/31 for safety reasons
                    dtTimeStop = new System.DateTime(2099, 12, 31);
                }
                else
                {
                    byte[] bytesEndTime = new byte[4];
                    bytesEndTime[0] = m_NdefPayloadBytes[18];
                    bytesEndTime[1] = m_NdefPayloadBytes[19];
                    bytesEndTime[2] = m_NdefPayloadBytes[20];
                    bytesEndTime[3] = m_NdefPayloadBytes[21];
                    dtTimeStop = TimeConvert.GetDateTimeFromUnixEpochSeconds(bytesEndTime, true);
                }
                if (dtTimeStop.Year < 2099)
                {
                    return dtTimeStop;
                }
                else
                {
                    return this.TimeStart.AddSeconds((double)this.MaxNumDatasets * this.SampleTime.TotalSeconds);
                }
            }
        }
        /// <summary>
        /// Little-endian 16-bit seconds at bytes 10-11, or 22-23 in layout 02.
        /// </summary>
        public System.TimeSpan SampleTime
        {
            get
            {
                if (!m_TELID.IsNfcFwVersion02)
                {
                    return System.TimeSpan.FromSeconds(m_NdefPayloadBytes[10] + m_NdefPayloadBytes[11] * 256);
                }
                else
                {
                    return System.TimeSpan.FromSeconds(m_NdefPayloadBytes[22] + m_NdefPayloadBytes[23] * 256);
                }
            }
        }
        /// <summary>
        /// Capacity in single measurements: the fixed m_MaxNumMeasurements for the older layout, or
        /// bytes 24-25 for layout 02.
        /// </summary>
        public int MaxNumMeasurements
        {
            get
            {
                if (!m_TELID.IsNfcFwVersion02)
                {
                    return m_MaxNumMeasurements;
                }
                else
                {
                    return m_NdefPayloadBytes[24] + (m_NdefPayloadBytes[25] * 256);
                }
            }
        }
        /// <summary>
        /// Integer division by the values per measurement, so 2224 / 3 gives 741 datasets and drops
        /// the spare measurement.
        /// </summary>
        public int MaxNumDatasets
        {
            get
            {
                if (!m_TELID.IsNfcFwVersion02)
                {
                    return m_MaxNumMeasurements / m_NumValuesProMeasurement;
                }
                else
                {
                    return (m_NdefPayloadBytes[24] + (m_NdefPayloadBytes[25] * 256)) / m_NumValuesProMeasurement;
                }
            }
        }
        /// <summary>
        /// Same signed tenths-of-Celsius format as HfNfc_ProgramParams.LimitMin, at bytes 14-15, or
        /// 26-27 in layout 02. For example, 0xFF38 becomes -200, which is -20.0 °C before
        /// GetTemperatureNewUnit converts it.
        /// </summary>
        public double LimitMin
        {
            get
            {
                int test;
                if (!m_TELID.IsNfcFwVersion02)
                {
                    test = m_NdefPayloadBytes[14] + (m_NdefPayloadBytes[15] * 256);
                }
                else
                {
                    test = m_NdefPayloadBytes[26] + (m_NdefPayloadBytes[27] * 256);
                }
                if (test >= 0x8000)
                {
                    test -= 0x10000;
                }

                double dblSuggestedMinTempC = test / 10.0;
                return Helpers.Calculations.GetTemperatureNewUnit(dblSuggestedMinTempC, -1);
            }
        }
        /// <summary>
        /// Same format as LimitMin, at bytes 16-17, or 28-29 in layout 02.
        /// </summary>
        public double LimitMax
        {
            get
            {
                int test;
                if (!m_TELID.IsNfcFwVersion02)
                {
                    test = m_NdefPayloadBytes[16] + (m_NdefPayloadBytes[17] * 256);
                }
                else
                {
                    test = m_NdefPayloadBytes[28] + (m_NdefPayloadBytes[29] * 256);
                }
                if (test >= 0x8000)
                {
                    test -= 0x10000;
                }

                double dblSuggestedMaxTempC = test / 10.0;
                return Helpers.Calculations.GetTemperatureNewUnit(dblSuggestedMaxTempC, -1);
            }
        }
        /// <summary>
        /// Count of stored measurements, little-endian at bytes 18-19, or 30-31 in layout 02.
        /// </summary>
        public int Measurements_TotalNumber
        {
            get
            {
                if (!m_TELID.IsNfcFwVersion02)
                {
                    return m_NdefPayloadBytes[18] + m_NdefPayloadBytes[19] * 256;
                }
                else
                {
                    return m_NdefPayloadBytes[30] + m_NdefPayloadBytes[31] * 256;
                }
            }
        }
        /// <summary>
        /// Divides the same counter by the values per measurement, so 7 measurements of a 3-value
        /// type count as 2 datasets.
        /// </summary>
        public int DataSets_TotalNumber
        {
            get
            {
                if (!m_TELID.IsNfcFwVersion02)
                {
                    return (m_NdefPayloadBytes[18] + m_NdefPayloadBytes[19] * 256) / m_NumValuesProMeasurement;
                }
                else
                {
                    return (m_NdefPayloadBytes[30] + m_NdefPayloadBytes[31] * 256) / m_NumValuesProMeasurement;
                }
            }
        }

        /// <summary>
        /// Byte 20, or byte 32 in layout 02, holding the bits tested by the properties below.
        /// </summary>
        public byte Status
        {
            get
            {
                if (!m_TELID.IsNfcFwVersion02)
                {
                    return m_NdefPayloadBytes[20];
                }
                else
                {
                    return m_NdefPayloadBytes[32];
                }
            }
        }
        public bool Mode_IsRunEnabled
        {
            // 0 SLEEP, 1 RUN
            get { return ((Status & Mode_RunSleepBitMask) != 0); }
        }
        public bool Mode_IsRollOverEnabled
        {
            // 0 STOP When FULL, 1 ROLLOVER ( When FULL )
            get { return ((Status & Mode_RollOver_StopFullBitMask) != 0); }
        }
        public bool Mode_IsLimitWatchEnabled
        {
            // 0 OFF, 1 ON
            get { return ((Status & Mode_LimitWatchEnableBitMask) != 0); }
        }
        public bool Mode_IsHistogramEnabled
        {
            // 0 OFF, 1 ON
            get { return ((Status & Mode_HistogramEnableBitMask) != 0); }
        }

        public bool Status_IsOutOfLimits
        {
            get { return ((Status & Mode_OutOfLimitsEnableBitMask) != 0); }
        }
        public bool Status_IsGoBit
        {
            get { return ((Status & Mode_GOBitMask) != 0); }
        }
        public bool Status_IsDelayActive
        {
            get { return ((Status & Mode_DelayBitMask) != 0); }
        }
        public bool Status_IsEndMemFull
        {
            get { return ((Status & Mode_MemFullBitMask) != 0); }
        }
        /// <summary>
        /// Payloads shorter than 30 bytes count as logging whatever the status, which covers
        /// older-layout answers of 25 to 29 bytes. Otherwise logging means run and GO are set and
        /// memory is not full: status 0x21 is logging, 0xA1 is not.
        /// </summary>
        public bool IsLogging
        {
            get
            {
                if (this.m_NdefPayloadBytes.Length < 30)
                {
                    return true;
                }
                else
                {
                    return Mode_IsRunEnabled && Status_IsGoBit && !Status_IsEndMemFull;
                }
            }
        }
        /// <summary>
        /// Bytes 36-37 in layout 02. The older layout has no such field and gives 0.
        /// </summary>
        public int SelectedPhysicalSizes
        {
            get
            {
                if (!m_TELID.IsNfcFwVersion02)
                {
                    return 0;
                }
                else
                {
                    return m_NdefPayloadBytes[36] + m_NdefPayloadBytes[37] * 256;
                }
            }
        }
        #endregion

        #region Constructor
        /// <summary>
        /// Checks run in order: at least 2 bytes, first byte 0x48, tag 0x01, then at least 36 bytes
        /// for layout 02 or 25 for the older one. Each failure throws ArgumentException.
        /// </summary>
        public TELIDnfcStatus(byte[] _payloadBytes, TELID_PC_VC _TELID)
        {
            if (_payloadBytes.Length < 2)
                throw new System.ArgumentException("Not enough bytes!");

            m_TELID = _TELID;

            if (TELIDnfcResponse.GetResponseType(_payloadBytes) != TELIDnfcResponseType.GET_CONFIG)
                throw new System.ArgumentException("Format of data is wrong (first byte != 0x48)");
            if (_payloadBytes[1] != 0x01)
                throw new System.ArgumentException("Data wasn't written by Logger! (Tag != 0x01)");
            if (_TELID.IsNfcFwVersion02)
            {
                if (_payloadBytes.Length < 36)
                    throw new System.ArgumentException("Not enough bytes!");
            }
            else
            {
                if (_payloadBytes.Length < 25)
                    throw new System.ArgumentException("Not enough bytes!");
            }

            // The array reference is stored, so later changes by the caller to that array show up
            // in the properties.
            m_NdefPayloadBytes = _payloadBytes;

            if (_TELID != null)
            {
                // Fixed capacity for the older layout, whose payload carries none.
                m_MaxNumMeasurements = 2224;

                // Types not listed keep one value per measurement and leave limits out of the text
                // output.
                switch (SupportedTELID.GetTelidEnum(_TELID))
                {
                    case SupportedTELIDs.T312nfc:
                    case SupportedTELIDs.T315mini_p:
                        m_ShowLimitsToString = true;
                        break;
                    case SupportedTELIDs.T312nfc_3T:
                    case SupportedTELIDs.T392nfc:
                    case SupportedTELIDs.T392nfc_ADXL:
                    case SupportedTELIDs.T391_l_nfc:
                        m_NumValuesProMeasurement = 3;
                        break;
                    case SupportedTELIDs.T332nfc:
                        m_NumValuesProMeasurement = 2;
                        break;
                    default:
                        break;
                }
            }

        #endregion
        }
        #region NDEF writings
        /// <summary>
        /// Returns the data of the class as csv string.
        /// </summary>
        /// <returns>Values in a csv-string format separated by the list separator and "\n".</returns>
        public string toCSVString()
        {
            string text = "";
            // Fields are separated by the current UI culture's list separator, such as a comma or
            // semicolon, and each line ends with a newline character.
            string listSeparator = System.Globalization.CultureInfo.CurrentUICulture.TextInfo.ListSeparator;
            text = text + this.sStartTime + listSeparator;
            text += this.TimeStart.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss");
            text += "\n";
            text = text + this.sProgramTime + listSeparator;
            text += this.TimeProgram.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss");
            text += "\n";
            // The end time appears only for years 1901 to 2098. For the older layout TimeStop is
            // the computed end, so it appears whenever that end falls before 2099.
            System.DateTime timeStop = this.TimeStop;
            if (timeStop.Year > 1900)
            {
                timeStop = this.TimeStop;
                if (timeStop.Year < 2099)
                {
                    text = text + this.sEndTime + listSeparator;
                    text += this.TimeStop.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss");
                    text += "\n";
                }
            }
            caltatra.DevTools.Tracer.WriteLine("TELIDnfcParameters toCSVString");
            return text;
        }
        /// <summary>
        /// Returns the data of the class as string.
        /// </summary>
        /// <returns>Values of the class as string</returns>
        public override string ToString()
        {
            string text = "";
            text = text + this.sStartTime + ": ";
            text += this.TimeStart.ToLocalTime().ToString("dd.MM.yyyy HH:mm:ss");
            text += "\n";
            text = text + this.sProgramTime + ": ";
            text += this.TimeProgram.ToLocalTime().ToString("dd.MM.yyyy HH:mm:ss");
            text += "\n";
            System.DateTime timeStop = this.TimeStop;
            if (timeStop.Year > 1900)
            {
                timeStop = this.TimeStop;
                if (timeStop.Year < 2099)
                {
                    text = text + this.sEndTime + ": ";
                    text += this.TimeStop.ToLocalTime().ToString("dd.MM.yyyy HH:mm:ss");
                    text += "\n";
                }
            }
            // The counters and capacities are added only when
            // caltatra.DevTools.Platform.IsLORREVEXComputer is true.
            if (caltatra.DevTools.Platform.IsLORREVEXComputer)
            {
                text += string.Format("# Meas.: {0}\n", this.Measurements_TotalNumber);
                text += string.Format("Max Meas.: {0}\n", this.MaxNumMeasurements);
                text += string.Format("# Datasets.: {0}\n", this.DataSets_TotalNumber);
                text += string.Format("Max Datasets.: {0}\n", this.MaxNumDatasets);
            }
            caltatra.DevTools.Tracer.WriteLine("TELIDnfcParameters ToString");
            return text;
        }
        public string toSensorParamCSVString()
        {
            string listSeparator = System.Globalization.CultureInfo.CurrentUICulture.TextInfo.ListSeparator;
            string text = "";
            // Limits are written only for types that set m_ShowLimitsToString, with the
            // temperature unit placed inside the label. The sample time follows for every type.
            if (this.m_ShowLimitsToString)
            {
                text = text + string.Format(this.sLimitMax, Helpers.Calculations.GetTempUnitString()) + listSeparator;
                text = text + string.Format("{0}", this.LimitMax) + System.Environment.NewLine;
                text = text + string.Format(this.sLimitMin, Helpers.Calculations.GetTempUnitString()) + listSeparator;
                text = text + string.Format("{0}", this.LimitMin) + System.Environment.NewLine;
            }
            text = text + this.sSampleTime + listSeparator;
            text = text + string.Format("{0}", this.SampleTime) + System.Environment.NewLine;
            caltatra.DevTools.Tracer.WriteLine("TELIDnfcParameters Sensor parameters toCSVString");
            return text;
        }
        /// <summary>
        /// Same content as toSensorParamCSVString, with a colon and space in place of the list
        /// separator.
        /// </summary>
        public string ToSensorParamString()
        {
            string text = "";
            if (this.m_ShowLimitsToString)
            {
                text = text + string.Format(this.sLimitMax, Helpers.Calculations.GetTempUnitString()) + ": ";
                text = text + string.Format("{0}", this.LimitMax) + System.Environment.NewLine;
                text = text + string.Format(this.sLimitMin, Helpers.Calculations.GetTempUnitString()) + ": ";
                text = text + string.Format("{0}", this.LimitMin) + System.Environment.NewLine;
            }
            text = text + this.sSampleTime + ": ";
            text = text + string.Format("{0}", this.SampleTime) + System.Environment.NewLine;
            caltatra.DevTools.Tracer.WriteLine("TELIDnfcParameters Sensor parameters ToString");
            return text;
        }
        #endregion
    }
}
