/*
 * Decodes and re-encodes the 64-byte general block 0 of a TELID logger's memory map. The
 * constructor parses the log pointer, time stamps, mode flags, reader IDs and sensor parameters
 * from the read bytes and keeps the raw array. Callers can then change the settings directly or
 * through SetProgramParameters. ToArray overlays those values onto the kept array and appends a
 * CRC16 to produce a new 64-byte image. Fields left untouched by ToArray pass through from the
 * original read unchanged.
 */
using caltatra.DevTools;
using System;
using System.Collections.Generic;
using System.Linq;
using TELIDProtocol.TELID.Helpers;
using TELIDProtocol.TELIDSensor;

namespace TELIDProtocol.TELID.MemMapHf001v1
{
    public class Hf001v1_Block0General
    {
        /// <summary>
        /// Holds the caller's array itself, not a copy. ToArray uses it as a template, so bytes it
        /// does not overwrite (3..15, 34..36, 48..55 and 58..61) are written back exactly as read.
        /// </summary>
        private readonly byte[] m_ByteArray;
        /// <summary>
        /// Set in the constructor for the T341_1024 and T343_1024 types. It selects the 3-byte
        /// pointer encoding in ToArray instead of the 2-byte one.
        /// </summary>
        private readonly bool m_TELID1024;
        /// <summary>
        /// Log end pointer with the device offset already removed. ToArray adds the offset back
        /// before writing it to bytes 0..2.
        /// </summary>
        public int MaxLogBytePointer;
        /// <summary>
        /// Only bits 0..3 are used by the Mode_ properties, and ToArray masks off the upper four
        /// bits.
        /// </summary>
        public byte ModeByte;

        public DateTime TimeProgram { get; private set; }
        public DateTime TimeStart { get; private set; }
        public TimeSpan SampleTime { get { return SensorParameters.SampleTime; } }
        public ITELID_Parameters SensorParameters { get; private set; }
        public DateTime TimeLastAccessed { get; private set; }
        public uint ReaderID_LastInit { get; private set; }
        public uint ReaderID_LastRead { get; private set; }

        public bool Mode_IsRunEnabled
        {
            get
            {
                // Each Mode_ setter sets its bit with OR, or clears it with AND against the
                // complement (0xFE, 0xFD, 0xFB, 0xF7), so the other bits keep their values.
                return (this.ModeByte & 0x01) != 0;
            }
            set
            {
                if (value) this.ModeByte |= 0x01; else this.ModeByte &= 0xFE;
            }
        }
        public bool Mode_IsRollOverEnabled
        {
            get
            {
                return (this.ModeByte & 0x02) != 0;
            }
            set
            {
                if (value) this.ModeByte |= 0x02; else this.ModeByte &= 0xFD;
            }
        }
        public bool Mode_IsLimitWatchEnabled
        {
            get
            {
                return (this.ModeByte & 0x04) != 0;
            }
            set
            {
                if (value) this.ModeByte |= 0x04; else this.ModeByte &= 0xFB;
            }
        }
        public bool Mode_IsHistogramEnabled
        {
            get
            {
                return (this.ModeByte & 0x08) != 0;
            }
            set
            {
                if (value) this.ModeByte |= 0x08; else this.ModeByte &= 0xF7;
            }
        }


        public Hf001v1_Block0General(byte[] _readData, TelidInfo _telidInfo, TELID311CalibrationDataset _calibration, TELID311_pt1000_Initialization _pt1000Init = null)
        {
            m_ByteArray = _readData;
            List<byte> readData = new List<byte>();
            readData.AddRange(_readData);

            // When PcText equals "20", nothing is parsed: the properties keep their defaults and
            // SensorParameters stays null.
            if (_telidInfo.PcText != "20")
            {
                if (readData.Count != 64)
                {
                    Tracer.WriteLine(string.Format("Not enough bytes: {0}", readData.Count));
                    throw new ArgumentException("Array length error");
                }

                switch (_telidInfo.EnumType)
                {
                    case SupportedTELIDConstants.SupportedTELID_Enum.T341_1024:
                    case SupportedTELIDConstants.SupportedTELID_Enum.T343_1024:
                        m_TELID1024 = true;
                        // Big-endian 24-bit pointer. Example: bytes 00 50 00 give 0x5000;
                        // subtracting 0x4000 and adding 0x100 gives 0x1100 (4352).
                        MaxLogBytePointer = (readData[0] * 0x10000) + (readData[1] * 0x0100) + readData[2];
                        MaxLogBytePointer -= 0x4000;
                        MaxLogBytePointer += 0x0100;
                        break;
                    default:
                        m_TELID1024 = false;
                        // Big-endian 16-bit pointer minus 0x4000. Example: bytes 50 00 give 0x1000
                        // (4096).
                        MaxLogBytePointer = (readData[0] * 0x0100) + readData[1] - 0x4000;
                        break;
                }

                // A time stamp that cannot be converted is logged as hex and replaced by
                // DateTime's default value, so a corrupt stamp does not abort the whole parse.
                try { TimeProgram = TimeConvert.ArrayReversedToDateTime(readData.GetRange(16, 7).ToArray()); }
                catch
                {
                    caltatra.DevTools.Tracer.WriteLine("TELID Programming Parameters setBlock 0. TimeProgram getTime Exception");
                    caltatra.DevTools.Tracer.WriteLine(caltatra.DevTools.Converter.HEXString.FromByteArray(readData.GetRange(16, 7).ToArray(), " "));
                    TimeProgram = default(DateTime);
                }

                try { TimeStart = TimeConvert.ArrayReversedToDateTime(readData.GetRange(23, 7).ToArray()); }
                catch
                {
                    caltatra.DevTools.Tracer.WriteLine("TELID Programming Parameters setBlock 0. TimeStart getTime Exception");
                    caltatra.DevTools.Tracer.WriteLine(caltatra.DevTools.Converter.HEXString.FromByteArray(readData.GetRange(23, 7).ToArray(), " "));
                    TimeStart = default(DateTime);
                }

                ModeByte = readData[30];

                // Reader IDs are 16-bit little-endian values, low byte first, at bytes 37..38 and
                // 39..40.
                ReaderID_LastInit = readData[37] + (readData[38] * 0x0100u);
                ReaderID_LastRead = readData[39] + (readData[40] * 0x0100u);

                // Receives the full original array, not the list copy. The decoding depends on the
                // sensor type.
                SensorParameters = GetSensorParameters(_readData, _telidInfo, _calibration, _pt1000Init);

                try { TimeLastAccessed = TimeConvert.ArrayReversedToDateTime(readData.GetRange(41, 7).ToArray()); }
                catch
                {
                    caltatra.DevTools.Tracer.WriteLine("TELID Programming Parameters setBlock 0. TimeRead getTime Exception");
                    caltatra.DevTools.Tracer.WriteLine(caltatra.DevTools.Converter.HEXString.FromByteArray(readData.GetRange(41, 7).ToArray(), " "));
                    TimeLastAccessed = default(DateTime);
                }
            }
        }

        public void SetProgramParameters(bool _runEnabled, DateTime _startTime = default(DateTime), bool _rollOverEnabled = false, bool _histogramEnabled = false, bool _limitWatchEnabled = false, int _maxCountBlocks = 0, int _readerID = 0)
        {
            // The run flag and TimeProgram are always updated. The remaining settings change only
            // when running is enabled, so disabling keeps the previous mode bits, pointer, start
            // time and reader ID.
            this.Mode_IsRunEnabled = _runEnabled;

            this.TimeProgram = DateTime.UtcNow;

            if (_runEnabled)
            {
                this.TimeStart = _startTime;
                // Start times up to one minute from now are replaced by now plus one minute,
                // rounded down to the whole minute. Example: 10:00:37 becomes 10:01:00. Only the
                // Second component is removed; a later start time supplied by the caller is kept
                // as given.
                if (this.TimeStart.CompareTo(DateTime.UtcNow.AddMinutes(1)) <= 0)
                {
                    this.TimeStart = DateTime.UtcNow.AddMinutes(1);
                    if (this.TimeStart.Second > 0)
                    {
                        this.TimeStart = this.TimeStart.AddSeconds(-this.TimeStart.Second);
                    }
                }

                this.Mode_IsRollOverEnabled = _rollOverEnabled;
                this.Mode_IsHistogramEnabled = _histogramEnabled;
                this.Mode_IsLimitWatchEnabled = _limitWatchEnabled;
                // Converts a count of 64-byte blocks into a byte pointer. For example, 64 blocks
                // give 4096.
                this.MaxLogBytePointer = _maxCountBlocks * 64;
                this.ReaderID_LastInit = (uint)_readerID;
            }
        }

        public int GetMaxNumMeasurements(TelidInfo _telidInfo)
        {

            switch (_telidInfo.EnumType)
            {
                case SupportedTELIDConstants.SupportedTELID_Enum.T341_256:
                case SupportedTELIDConstants.SupportedTELID_Enum.T341_512:
                case SupportedTELIDConstants.SupportedTELID_Enum.T341_1024:
                case SupportedTELIDConstants.SupportedTELID_Enum.T343:
                case SupportedTELIDConstants.SupportedTELID_Enum.T343_1024:
                    // T341/T343 variants divide the byte pointer by 8 and all other types by 2.
                    // Example: 4096 gives 512 or 2048 measurements.
                    return (MaxLogBytePointer / 8);
                default:
                    return (MaxLogBytePointer / 2);
            }
        }

        public byte[] ToArray(int _readerID)
        {
            // Zero or a negative value leaves the stored last-read reader ID unchanged.
            if (_readerID > 0)
            {
                ReaderID_LastRead = (uint)_readerID;
            }

            byte SampleTime_Minutes;
            byte SampleTime_Seconds;
            // The sample time is stored as either minutes or seconds, never both. Whole minutes,
            // or anything over 255 s, go to the minutes byte, capped at 255 and rounded by
            // Convert.ToByte. For example, 330 s gives 6 minutes and 120 s gives 2 minutes.
            // Otherwise the seconds byte is used: 90 s gives 90 seconds.
            if (this.SampleTime.Seconds == 0 || this.SampleTime.TotalSeconds > 255)
            {
                SampleTime_Minutes = System.Convert.ToByte(Math.Min(this.SampleTime.TotalMinutes, byte.MaxValue));
                SampleTime_Seconds = 0x00;
            }
            else
            {
                SampleTime_Minutes = 0x00;
                SampleTime_Seconds = System.Convert.ToByte(this.SampleTime.TotalSeconds);
            }

            List<byte> result = new List<byte>((IEnumerable<byte>)this.m_ByteArray);

            if (m_TELID1024)
            {
                // Reverses the offset applied in the constructor. Example: 0x1100 + 0x4000 - 0x100
                // = 0x5000, written as 00 50 00.
                int max = MaxLogBytePointer + 0x4000 - 0x100;

                result[0] = System.Convert.ToByte((max & 0xFF0000) >> 16);
                result[1] = System.Convert.ToByte((max & 0x00FF00) >> 8);
                result[2] = System.Convert.ToByte((max & 0x0000FF) >> 0);
            }
            else
            {
                // Re-adds the 0x4000 offset and writes the high byte first, matching the
                // big-endian read.
                result[0] = System.Convert.ToByte(((MaxLogBytePointer + 0x4000) & 0xFF00) >> 8);
                result[1] = System.Convert.ToByte((MaxLogBytePointer + 0x4000) & 0x00FF);
            }

            byte[] dt = TimeConvert.DateTimeToArrayReversed(this.TimeProgram);
            for (int i = 0; i < dt.Length; i++)
            {
                result[16 + i] = dt[i];
            }
            dt = TimeConvert.DateTimeToArrayReversed(this.TimeStart);
            for (int i = 0; i < dt.Length; i++)
            {
                result[23 + i] = dt[i];
            }
            result[30] = (byte)(this.ModeByte & 0x0F);

            result[31] = SampleTime_Minutes;
            result[32] = 0;
            result[33] = SampleTime_Seconds;

            result[37] = System.Convert.ToByte((ReaderID_LastInit & 0x00FF) >> 0);
            result[38] = System.Convert.ToByte((ReaderID_LastInit & 0xFF00) >> 8);
            result[39] = System.Convert.ToByte((ReaderID_LastRead & 0x00FF) >> 0);
            result[40] = System.Convert.ToByte((ReaderID_LastRead & 0xFF00) >> 8);
            // The last-access stamp in the image is the current UTC time, but the TimeLastAccessed
            // property itself is not changed.
            dt = TimeConvert.DateTimeToArrayReversed(DateTime.UtcNow);
            for (int i = 0; i < dt.Length; i++)
            {
                result[41 + i] = dt[i];
            }

            result[56] = 0;
            result[57] = 0;

            // The final two bytes are dropped so the CRC16 over bytes 0..61 can take their place.
            // The total is then checked to be exactly 64.
            if (result.Count > 62)
            {
                result.RemoveRange(62, 2);
            }
            result.AddRange(Checksum.GetCRC16(result.ToArray()));

            if (result.Count != 64) throw new Exception("ERROR 64Bytes");
            Tracer.WriteLine("TELID Programming Parameters ToArray");
            return result.ToArray();
        }


        private ITELID_Parameters GetSensorParameters(byte[] _readData, TelidInfo _telidInfo, TELID311CalibrationDataset _calibration, TELID311_pt1000_Initialization _pt1000Init = null)
        {
            // The returned parameter type depends on the sensor variant. Only T311_ace uses the
            // pt1000 initialization, and the T341/T343 variants ignore the calibration set. Any
            // type not listed throws ArgumentException, which propagates out of the constructor.
            switch (_telidInfo.EnumType)
            {
                case SupportedTELIDConstants.SupportedTELID_Enum.T311:
                case SupportedTELIDConstants.SupportedTELID_Enum.T311_ac:
                case SupportedTELIDConstants.SupportedTELID_Enum.T311_ext:
                case SupportedTELIDConstants.SupportedTELID_Enum.Tempin:
                    return TELID311_Parameters.Initialize_0(_calibration, _readData);

                case SupportedTELIDConstants.SupportedTELID_Enum.T311_ace:
                    return TELID311_pt1000_Parameters.Initialize_0(_pt1000Init, _calibration, _readData);

                case SupportedTELIDConstants.SupportedTELID_Enum.T314_ac:
                    return TELID310ac_Parameters.Initialize_0(_calibration, _readData);

                case SupportedTELIDConstants.SupportedTELID_Enum.T311_ac2:
                case SupportedTELIDConstants.SupportedTELID_Enum.T314_ac2:
                    return TELID310ac2_Parameters.Initialize_0(_calibration, _readData);

                case SupportedTELIDConstants.SupportedTELID_Enum.T341_256:
                case SupportedTELIDConstants.SupportedTELID_Enum.T341_512:
                case SupportedTELIDConstants.SupportedTELID_Enum.T341_1024:
                    return TELID341_Parameters.Initialize_0(_readData);

                case SupportedTELIDConstants.SupportedTELID_Enum.T343:
                case SupportedTELIDConstants.SupportedTELID_Enum.T343_1024:
                    return TELID343_Parameters.Initialize_0(_readData);

                default:
                    throw new ArgumentException("not supported TELID");
            }

        }

    }

}
