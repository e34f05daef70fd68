/*
 * Builds the SET_CONFIG request payload (first byte 0x49, tag 0x00) that programs an NFC TELID,
 * and reads back the settings held in it. Every property reads and writes one shared byte list.
 * Its layout depends on HfNfc_IsFwVersion01 of the TelidInfo given to the constructor: 13 bytes
 * for that firmware and 26 otherwise. The constructor must therefore fill the list before any
 * property is used. GetPayloadBytes stamps the current UTC time into bytes 2 to 5 and returns a
 * new array. The static methods build the stop, password and remarks requests, and read the
 * programming time back out of a SET_CONFIG request.
 */
using TELIDProtocol.TELID.Helpers;
using TELIDProtocol.TELID.MemMapNfc;

namespace TELIDProtocol.TELID
{
    public class HfNfc_ProgramParams
    {
        /// <summary>
        /// Supplies HfNfc_IsFwVersion01, which every property checks to pick its byte offsets. The
        /// constructor dereferences it, so it must not be null.
        /// </summary>
        private TelidInfo m_TELIDInfo;

        /// <summary>
        /// Write-only, and only GetPayloadBytes sets it. Bytes 2 to 5 hold the programming time in
        /// both layouts, so no firmware check is needed here.
        /// </summary>
        private System.DateTime _TimeProgram
        {
            set
            {
                byte[] bytesTemp = TimeConvert.GetByteArrayUnixEpochSecondsFromDateTime(value, true);
                for (int i = 0; i < bytesTemp.Length; i++)
                {
                    m_Bytes[i + 2] = bytesTemp[i];
                }
            }
        }
        /// <summary>
        /// Layout for firmware other than 01: 0 command 0x49, 1 tag, 2-5 programming time, 6-9
        /// start, 10-13 stop, 14-15 sample seconds, 16-17 lower limit, 18-19 upper limit, 21 shock
        /// threshold, 24-25 physical sizes, while 20, 22 and 23 stay zero. Firmware 01: 2-5
        /// programming time, 6-7 sample seconds, 8-9 lower limit, 10-11 upper limit, 12 zero.
        /// </summary>
        private System.Collections.Generic.List<byte> m_Bytes;

        #region Fields

        /// <summary>
        /// Labels that ToString and ToSensorParamString put before each value.
        /// </summary>
        string sStartTime = "StartTime";
        string sEndTime = "EndTime";
        string sTempMax = "Limit (max.)";
        string sTempMin = "Limit (min.)";
        string sSampleTime = "Sample Time (hh:mm:ss)";

        #endregion
        #region Properties
        /// <summary>
        /// Uses bytes 6 to 9, only for firmware other than 01. Firmware 01 has no start field, so
        /// reading returns the current UTC time and writing is ignored.
        /// </summary>
        public System.DateTime TimeStart
        {
            get
            {
                if (!m_TELIDInfo.HfNfc_IsFwVersion01)
                {
                    byte[] bytesTemp = new byte[4];
                    bytesTemp[0] = m_Bytes[6];
                    bytesTemp[1] = m_Bytes[7];
                    bytesTemp[2] = m_Bytes[8];
                    bytesTemp[3] = m_Bytes[9];
                    return TimeConvert.GetDateTimeFromUnixEpochSeconds(bytesTemp, true);
                }
                else
                {
                    return System.DateTime.UtcNow;
                }
            }
            set
            {
                if (!m_TELIDInfo.HfNfc_IsFwVersion01)
                {
                    byte[] bytesTemp = TimeConvert.GetByteArrayUnixEpochSecondsFromDateTime(value, true);
                    for (int i = 0; i < bytesTemp.Length; i++)
                    {
                        m_Bytes[i + 6] = bytesTemp[i];
                    }
                }
            }
        }
        /// <summary>
        /// Uses bytes 10 to 13, only for firmware other than 01. On firmware 01, reading gives new
        /// DateTime() with year 1, and writing is ignored.
        /// </summary>
        public System.DateTime TimeStop
        {
            get
            {
                if (!m_TELIDInfo.HfNfc_IsFwVersion01)
                {
                    byte[] bytesTemp = new byte[4];
                    bytesTemp[0] = m_Bytes[10];
                    bytesTemp[1] = m_Bytes[11];
                    bytesTemp[2] = m_Bytes[12];
                    bytesTemp[3] = m_Bytes[13];
                    return TimeConvert.GetDateTimeFromUnixEpochSeconds(bytesTemp, true);
                }
                else
                {
                    return new System.DateTime();
                }
            }
            set
            {
                if (!m_TELIDInfo.HfNfc_IsFwVersion01)
                {
                    byte[] bytesTemp = TimeConvert.GetByteArrayUnixEpochSecondsFromDateTime(value, true);
                    for (int i = 0; i < bytesTemp.Length; i++)
                    {
                        m_Bytes[i + 10] = bytesTemp[i];
                    }
                }
            }
        }
        /// <summary>
        /// Whole seconds as a little-endian unsigned 16-bit value, at bytes 14-15, or 6-7 on
        /// firmware 01. The setter drops fractions and clamps to 0..65535, so the longest interval
        /// is 18:12:15. For example, 10 minutes is 600 = 0x0258, stored as 0x58 then 0x02.
        /// </summary>
        public System.TimeSpan SampleTime
        {
            get
            {
                if (!this.m_TELIDInfo.HfNfc_IsFwVersion01)
                {
                    return System.TimeSpan.FromSeconds((double)(this.m_Bytes[14] + this.m_Bytes[15] * 256));
                }
                else
                {
                    return System.TimeSpan.FromSeconds((double)(this.m_Bytes[6] + this.m_Bytes[7] * 256));
                }
            }
            set
            {
                if (!this.m_TELIDInfo.HfNfc_IsFwVersion01)
                {
                    int num = (int)value.TotalSeconds;
                    if (num > 65535)
                    {
                        num = 65535;
                    }
                    if (num < 0)
                    {
                        num = 0;
                    }
                    this.m_Bytes[14] = (byte)(num & 255);
                    this.m_Bytes[15] = (byte)((num & 65280) >> 8);
                    return;
                }
                int num2 = (int)value.TotalSeconds;
                if (num2 > 65535)
                {
                    num2 = 65535;
                }
                if (num2 < 0)
                {
                    num2 = 0;
                }
                this.m_Bytes[6] = (byte)(num2 & 255);
                this.m_Bytes[7] = (byte)((num2 & 65280) >> 8);
            }
        }
        /// <summary>
        /// Signed 16-bit little-endian count of tenths of a degree Celsius, at bytes 16-17, or 8-9
        /// on firmware 01. It is converted through Helpers.Calculations on the way in and out.
        /// </summary>
        public double LimitMin
        {
            get
            {
                double result;
                int test;
                if (!this.m_TELIDInfo.HfNfc_IsFwVersion01)
                {
                    test = (int)(this.m_Bytes[16] + this.m_Bytes[17] * 256);
                    // Turns the unsigned value into two's complement: 0xFF38 = 65336 becomes -200,
                    // which is -20.0 °C before unit conversion.
                    if (test >= 32768)
                    {
                        test -= 65536;
                    }
                    double dblSuggestedMinTempC = (double)test / 10.0;
                    result = Helpers.Calculations.GetTemperatureNewUnit(dblSuggestedMinTempC, -1);
                }
                else
                {
                    test = (int)(this.m_Bytes[8] + this.m_Bytes[9] * 256);
                    if (test >= 32768)
                    {
                        test -= 65536;
                    }
                    double dblSuggestedMinTempC = (double)test / 10.0;
                    result = Helpers.Calculations.GetTemperatureNewUnit(dblSuggestedMinTempC, -1);
                }
                return result;
            }
            set
            {
                if (!this.m_TELIDInfo.HfNfc_IsFwVersion01)
                {
                    // Truncates toward zero after scaling to tenths. Negative values need no extra
                    // handling: -5.0 °C gives -50, whose bytes 0xCE and 0xFF read back through the
                    // getter as 65486 - 65536 = -50.
                    int num = (int)(Helpers.Calculations.GetTemperature_Celsius(value) * 10.0);
                    if (num > 65535)
                    {
                        num = 65535;
                    }
                    this.m_Bytes[16] = (byte)(num & 255);
                    this.m_Bytes[17] = (byte)((num & 65280) >> 8);
                    return;
                }
                int num2 = (int)(Helpers.Calculations.GetTemperature_Celsius(value) * 10.0);
                if (num2 > 65535)
                {
                    num2 = 65535;
                }
                this.m_Bytes[8] = (byte)(num2 & 255);
                this.m_Bytes[9] = (byte)((num2 & 65280) >> 8);
            }
        }
        /// <summary>
        /// Upper limit in the same signed tenths-of-Celsius format as LimitMin, at bytes 18-19, or
        /// 10-11 on firmware 01.
        /// </summary>
        public double LimitMax
        {
            get
            {
                double result;
                int test;
                if (!this.m_TELIDInfo.HfNfc_IsFwVersion01)
                {
                    test = (int)(this.m_Bytes[18] + this.m_Bytes[19] * 256);
                    if (test >= 32768)
                    {
                        test -= 65536;
                    }
                    double dblSuggestedMinTempC = (double)test / 10.0;
                    result = Helpers.Calculations.GetTemperatureNewUnit(dblSuggestedMinTempC, -1);
                }
                else
                {
                    test = (int)(this.m_Bytes[10] + this.m_Bytes[11] * 256);
                    if (test >= 32768)
                    {
                        test -= 65536;
                    }
                    double dblSuggestedMinTempC = (double)test / 10.0;
                    result = Helpers.Calculations.GetTemperatureNewUnit(dblSuggestedMinTempC, -1);
                }
                return result;
            }
            set
            {
                if (!this.m_TELIDInfo.HfNfc_IsFwVersion01)
                {
                    int num = (int)(Helpers.Calculations.GetTemperature_Celsius(value) * 10.0);
                    if (num > 65535)
                    {
                        num = 65535;
                    }
                    this.m_Bytes[18] = (byte)(num & 255);
                    this.m_Bytes[19] = (byte)((num & 65280) >> 8);
                    return;
                }
                int num2 = (int)(Helpers.Calculations.GetTemperature_Celsius(value) * 10.0);
                if (num2 > 65535)
                {
                    num2 = 65535;
                }
                this.m_Bytes[10] = (byte)(num2 & 255);
                this.m_Bytes[11] = (byte)((num2 & 65280) >> 8);
            }
        }
        /// <summary>
        /// Byte 21, only for firmware other than 01. Firmware 01 reads 0 and ignores writes.
        /// </summary>
        public byte ShockThreshold
        {
            get
            {
                if (!this.m_TELIDInfo.HfNfc_IsFwVersion01)
                {
                    return this.m_Bytes[21];
                }
                return 0;
            }
            set
            {
                if (!this.m_TELIDInfo.HfNfc_IsFwVersion01)
                {
                    this.m_Bytes[21] = value;
                }
            }
        }
        /// <summary>
        /// Little-endian 16-bit value at bytes 24-25, only for firmware other than 01. The setter
        /// keeps only the low 16 bits of the int, and firmware 01 reads 0.
        /// </summary>
        public int SelectedPhysicalSizes
        {
            get
            {
                if (!this.m_TELIDInfo.HfNfc_IsFwVersion01)
                {
                    return (int)(this.m_Bytes[24] + this.m_Bytes[25] * 256);
                }
                return 0;
            }
            set
            {
                if (!this.m_TELIDInfo.HfNfc_IsFwVersion01)
                {
                    this.m_Bytes[24] = (byte)(value & 255);
                    this.m_Bytes[25] = (byte)((value & 65280) >> 8);
                }
            }
        }
        #endregion

        #region Functions for changing the TELID Parameters
        /// <summary>
        /// Call this just before sending. Each call stamps the current UTC time as the programming
        /// time, so two calls can give different bytes. The returned array is new, so later
        /// property changes don't alter it.
        /// </summary>
        public byte[] GetPayloadBytes()
        {
            this._TimeProgram = System.DateTime.UtcNow;

            return m_Bytes.ToArray();
        }
        #endregion

        #region Constructor

        /// <summary>
        /// Only sets up the zero-filled layout with command 0x49 and request tag 0x00. Times,
        /// limits and threshold all start as zero bytes until the properties are set.
        /// </summary>
        public HfNfc_ProgramParams(TelidInfo _TELID)
        {
            m_TELIDInfo = _TELID;

            this.m_Bytes = new System.Collections.Generic.List<byte>();
            this.m_Bytes.Add(73);
            this.m_Bytes.Add(0);
            // Pads to 26 bytes for firmware other than 01, or to 13 bytes for firmware 01.
            if (!m_TELIDInfo.HfNfc_IsFwVersion01)
            {
                for (int i = this.m_Bytes.Count; i < 26; i++)
                {
                    this.m_Bytes.Add(0);
                }
            }
            else
            {
                for (int i = this.m_Bytes.Count; i < 13; i++)
                {
                    this.m_Bytes.Add(0);
                }
            }
        }
        /// <summary>
        /// Sets each field through the properties, so the setters' clamping applies. On firmware
        /// 01, start, stop, shock threshold and physical sizes are dropped without error.
        /// </summary>
        public HfNfc_ProgramParams(TelidInfo _TELID, System.DateTime _startTime,
            System.DateTime _stopTime, 
            System.TimeSpan _sampleTime,
            float _limitMin, float _limitMax, byte _shockThreshold, int _physicalSizes)
            : this(_TELID)
        {
            m_TELIDInfo = _TELID;
            this.m_Bytes = new System.Collections.Generic.List<byte>();
            this.m_Bytes.Add(73);
            this.m_Bytes.Add(0);
            if (!m_TELIDInfo.HfNfc_IsFwVersion01)
            {
                for (int i = this.m_Bytes.Count; i < 26; i++)
                {
                    this.m_Bytes.Add(0);
                }
            }
            else
            {
                for (int i = this.m_Bytes.Count; i < 13; i++)
                {
                    this.m_Bytes.Add(0);
                }
            }

            // Must come after the layout is filled above, because the setters index into the list
            // and an empty list would throw.
            TimeStart = _startTime;
            TimeStop = _stopTime;
            SampleTime = _sampleTime;
            LimitMin = _limitMin;
            LimitMax = _limitMax;
            ShockThreshold = _shockThreshold;
            SelectedPhysicalSizes = _physicalSizes;
        }
        #endregion

        #region NDEF
        /// <summary>
        /// Get the String with the Sensorparameters.
        /// </summary>
        /// <returns></returns>
        public string ToSensorParamString()
        {
            string text = "";

            bool IsHumidity = false;
            // Only T312nfc and T315mini_p show the temperature limits. Every type gets the sample
            // time, printed in TimeSpan's default form such as 00:10:00.
            switch (m_TELIDInfo.EnumType)
            {
                case SupportedTELIDConstants.SupportedTELID_Enum.T312nfc:
                case SupportedTELIDConstants.SupportedTELID_Enum.T315mini_p:
                    IsHumidity = true;
                    break;
            }

            if (IsHumidity)
            {
                text += sTempMax + ": ";
                text += string.Format("{0} {1}", LimitMax, Helpers.Calculations.GetTempUnitString()) + System.Environment.NewLine;

                text += sTempMin + ": ";
                text += string.Format("{0} {1}", LimitMin, Helpers.Calculations.GetTempUnitString()) + System.Environment.NewLine;
            }
            text += sSampleTime + ": ";
            text += string.Format("{0}", SampleTime) + System.Environment.NewLine;

            caltatra.DevTools.Tracer.WriteLine("TELID 3x2.nfc Sensor parameters ToString");

            return text;
        }
        /// <summary>
        /// Returns the data of the class as string.
        /// </summary>
        /// <returns>Values of the class as string</returns>
        public override string ToString()
        {
            // Shows local start and end times, but only for firmware other than 01. Firmware 01
            // has neither field, so it returns an empty string.
            string returnString = "";

            if(!m_TELIDInfo.HfNfc_IsFwVersion01)
            {
                returnString += sStartTime + ":";
                returnString += TimeStart.ToLocalTime().ToString("dd.MM.yyyy HH:mm:ss");
                returnString += "\n";

                // Shows the stop time only when its year lies between 1901 and 2098.
                if (TimeStop.Year > 1900 && TimeStop.Year < 2099)
                {
                    returnString += sEndTime + ":";
                    returnString += TimeStop.ToLocalTime().ToString("dd.MM.yyyy HH:mm:ss");
                    returnString += "\n";
                }
            }
            return returnString;
        }

        /// <summary>
        /// Reads the programming time back out of a request built by GetPayloadBytes. Checks run in
        /// order: at least 2 bytes, first byte 0x49, tag 0x00 for a request, then at least 6 bytes,
        /// and each failure throws ArgumentException. Bytes 2-5 hold the time in both firmware
        /// layouts.
        /// </summary>
        public static System.DateTime GetTimeProgram(byte[] _setConfigPayloadBytes)
        {
            if (_setConfigPayloadBytes.Length < 2)
                throw new System.ArgumentException("Not enough bytes!");

            if (HfNfc_ResponseFunctions.GetResponseType(_setConfigPayloadBytes) != HfNfc_ResponseType.SET_CONFIG)
                throw new System.ArgumentException("Format of data is wrong (first byte != 0x49)");
            if (_setConfigPayloadBytes[1] != 0x00)
                throw new System.ArgumentException("Payload doesn't represent a request!");
            if (_setConfigPayloadBytes.Length < 6)
                throw new System.ArgumentException("Not enough bytes!");

            byte[] bytesProgrammingTime = new byte[4];
            bytesProgrammingTime[0] = _setConfigPayloadBytes[2];
            bytesProgrammingTime[1] = _setConfigPayloadBytes[3];
            bytesProgrammingTime[2] = _setConfigPayloadBytes[4];
            bytesProgrammingTime[3] = _setConfigPayloadBytes[5];
            return TimeConvert.GetDateTimeFromUnixEpochSeconds(bytesProgrammingTime, true);
        }

        /// <summary>
        /// STOP_MEASURE request: command 0x51, request tag 0x00, then four zero bytes.
        /// </summary>
        public static byte[] GetStopPayloadBytes()
        {
            byte[] retVal = new byte[6];
            retVal[0] = 0x51;
            retVal[1] = 0x00;
            retVal[2] = 0x00;
            retVal[3] = 0x00;
            retVal[4] = 0x00;
            retVal[5] = 0x00;
            return retVal;
        }

        /// <summary>
        /// Request that unlocks a password protected TELID.nfc.
        /// </summary>
        public static byte[] GetSetPwdPayloadBytes(byte[] _pwdBytes)
        {
            // Layout: 0x53, request tag 0x00, one length byte, then the password bytes. For
            // example, the four-byte HfNfc_Constants.DefaultPwdBytes gives a 7-byte request. A
            // null argument throws when Length is read.
            System.Collections.Generic.List<byte> retList = new System.Collections.Generic.List<byte>();
            retList.Add(0x53);
            retList.Add(0x00);
            retList.Add((byte)_pwdBytes.Length);
            retList.AddRange(_pwdBytes);
            return retList.ToArray();
        }

        public static byte[] GetSetRemarksPayloadBytes(byte[] _remarkBytes)
        {
            // The 64-byte limit keeps the count within the single length byte. The request is
            // 0x52, tag 0x00, length, then the remark bytes.
            if (_remarkBytes.Length > 64)
            {
                throw new System.ArgumentException("Too many remark bytes! Max = 64");
            }
            System.Collections.Generic.List<byte> retList = new System.Collections.Generic.List<byte>();
            retList.Add(0x52);
            retList.Add(0x00);
            retList.Add((byte)_remarkBytes.Length);
            retList.AddRange(_remarkBytes);
            return retList.ToArray();
        }
        #endregion
    }
}
