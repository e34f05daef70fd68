/*
 * Decodes block 5, the 128-byte status and programming block, into public fields and BCD
 * timestamps. Boolean properties read bits of MeasMode, LoggingMode, Features and Status using
 * Hf001v2_Constants, and the writable ones change only their own bit. SetProgramParameters sets
 * run state, start and stop times, logging bits per device type, event count and LED settings.
 * ToArray then builds a new 128-byte block from only the programmable fields, fills the other
 * offsets with zeros and ends with 1. Counters such as battery voltages, dataset counts and the
 * byte counter are decoded for reading only and are never serialized.
 */
using System;
using System.Collections.Generic;
using TELIDProtocol.TELIDSensor;
using caltatra.DevTools;
using caltatra.DevTools.Converter;
using System.Linq;

namespace TELIDProtocol.TELID.MemMapHf001v2
{
    public class Hf001v2_Block5Status
    {
        /// <summary>
        /// MeasMode at offset 15: bit 0 is run/sleep and bit 1 is rollover/stop-when-full, and both
        /// are read and written through IsRunEnabled and IsRollOverEnabled.
        /// </summary>
        public byte MeasMode;
        public byte LoggingMode;
        public byte StartMode;
        public int LogNum_Event;
        public byte Flags1;
        public byte LEDSettings;
        /// <summary>
        /// V_Bat and V_Ref are 16-bit big-endian values from offsets 96–99, and BatteryState
        /// compares them.
        /// </summary>
        public int V_Bat;
        public int V_Ref;
        public uint Event_DatasetCounter;
        public byte Features;
        public int Memory_TotalSize;
        public int NumberOfStartsTotal;
        public uint NumberOfMeasurementsTotal;
        public int NumberOfStartsSampleTimeLess1Min;
        public byte FWConfig;
        public byte FWIndex;
        /// <summary>
        /// Only the single byte at offset 122 is read into this field.
        /// </summary>
        public uint MemOverruns;
        /// <summary>
        /// Status is a 16-bit word from offsets 125–126, and the Status_* properties test its bits.
        /// </summary>
        public int Status;

        /// <summary>
        /// The three times are BCD-decoded from 7 bytes at offsets 3, 32 and 39 and fall back to
        /// defaults when they cannot be parsed.
        /// </summary>
        public DateTime TimeStart { get; private set; }
        public DateTime TimeProgram { get; private set; }
        public DateTime TimeStop { get; private set; }
        public uint DataSets_TotalNumber { get; private set; }
        /// <summary>
        /// ByteCounter is 24 bits from offsets 109–111, and NumberOfDataBlocksToRead is derived
        /// from it.
        /// </summary>
        public int ByteCounter { get; private set; }
        public int Memory_UserStartAddress { get; private set; }

        /// <summary>
        /// The setter ORs the mask in or ANDs its complement out, so other bits survive; for
        /// example, MeasMode 0x02 with IsRunEnabled set to true becomes 0x03.
        /// </summary>
        public bool IsRunEnabled
        {
            get { return (MeasMode & Hf001v2_Constants.MeasMode_RunSleepBitMask) != 0; }
            set
            {
                if (value) { MeasMode = (byte)(MeasMode | Hf001v2_Constants.MeasMode_RunSleepBitMask); }
                else { MeasMode = (byte)(MeasMode & ~Hf001v2_Constants.MeasMode_RunSleepBitMask); }
            }
        }
        public bool IsRollOverEnabled
        {
            get { return (MeasMode & Hf001v2_Constants.MeasMode_BitRollOver_StopFullBitMask) != 0; }
            set
            {
                if (value) { MeasMode = (byte)(MeasMode | Hf001v2_Constants.MeasMode_BitRollOver_StopFullBitMask); }
                else { MeasMode = (byte)(MeasMode & ~Hf001v2_Constants.MeasMode_BitRollOver_StopFullBitMask); }
            }
        }

        public bool IsLoggingContinuousEnabled
        {
            get { return (LoggingMode & Hf001v2_Constants.LoggingMode_ContinuousBitMask) != 0; }
            set
            {
                if (value) { LoggingMode = (byte)(LoggingMode | Hf001v2_Constants.LoggingMode_ContinuousBitMask); }
                else { LoggingMode = (byte)(LoggingMode & ~Hf001v2_Constants.LoggingMode_ContinuousBitMask); }
            }
        }

        public bool IsLoggingEventEnabled
        {
            get { return (LoggingMode & Hf001v2_Constants.LoggingMode_EventBitMask) != 0; }
            set
            {
                if (value) { LoggingMode = (byte)(LoggingMode | Hf001v2_Constants.LoggingMode_EventBitMask); }
                else { LoggingMode = (byte)(LoggingMode & ~Hf001v2_Constants.LoggingMode_EventBitMask); }
            }
        }

        public bool IsLoggingCompressedEnabled
        {
            get { return (LoggingMode & Hf001v2_Constants.LoggingMode_CompressedBitMask) != 0; }
            set
            {
                if (value) { LoggingMode = (byte)(LoggingMode | Hf001v2_Constants.LoggingMode_CompressedBitMask); }
                else { LoggingMode = (byte)(LoggingMode & ~Hf001v2_Constants.LoggingMode_CompressedBitMask); }
            }
        }

        public bool IsLoggingOnlyOverLimitEnabled
        {
            get { return (LoggingMode & Hf001v2_Constants.LoggingMode_OverLimit) != 0; }
            set
            {
                if (value) { LoggingMode = (byte)(LoggingMode | Hf001v2_Constants.LoggingMode_OverLimit); }
                else { LoggingMode = (byte)(LoggingMode & ~Hf001v2_Constants.LoggingMode_OverLimit); }
            }
        }

        public bool Feature_IsSecondsSampleTimeSupported
        {
            get { return (Features & Hf001v2_Constants.Feature_SecondSampleTimeBitMask) != 0; }
        }

        public bool Feature_IsLimitsCheckSupported
        {
            get { return (Features & Hf001v2_Constants.Feature_LimitBitMask) != 0; }
        }

        public bool Feature_IsLogCompressedSupported
        {
            get { return (Features & Hf001v2_Constants.Feature_LogCompressedContinuousBitMask) != 0; }
        }

        public bool Feature_IsLogOutOfLimitsSupported
        {
            get { return (Features & Hf001v2_Constants.Feature_LogOutOfLimitsBitMask) != 0; }
        }

        public bool Status_MemOverrun
        {
            get { return (Status & Hf001v2_Constants.Status_MemOverrunBitMask) != 0; }
        }

        public bool Status_LimitUnderflow
        {
            get { return (Status & Hf001v2_Constants.Status_LimitUnderflowBitMask) != 0; }
        }

        public bool Status_LimitOverflow
        {
            get { return (Status & Hf001v2_Constants.Status_LimitOverflowBitMask) != 0; }
        }


        /// <summary>
        /// V_Ref minus V_Bat below 500 is PERFECT, 500–699 is OK, and 700 or more is EMTPY. For
        /// example, 3000 − 2400 = 600 gives OK, and a negative difference counts as PERFECT.
        /// </summary>
        public BatteryState BatteryState
        {
            get
            {
                int _voltageDifference = V_Ref - V_Bat;

                if (_voltageDifference < 500)
                    return BatteryState.PERFECT;
                else if (_voltageDifference < 700)
                    return BatteryState.OK;
                else
                    return BatteryState.EMTPY;
            }
        }

        /// <summary>
        /// Two bytes are added to ByteCounter before dividing by 128 and rounding up. For example,
        /// 254 gives 256/128 = 2 and 255 gives 257/128 → 3, while 0 still gives 1.
        /// </summary>
        public uint NumberOfDataBlocksToRead =>
            Convert.ToUInt32(Math.Ceiling((ByteCounter + 2) / 128.0));

        public Hf001v2_Block5Status(byte[] _readData)
        {
            // The data is copied into a list so that GetRange can cut out the 7-byte timestamp
            // slices.
            List<byte> _readDataList = new List<byte>();
            _readDataList.AddRange(_readData);

            if (_readDataList.Count != 128)
            {
                Tracer.WriteLine($"Not enough bytes: {_readDataList.Count}");
                throw new Exception("Array length error");
            }
            // Offset 2 must hold 5, the ID of this block.
            if (_readDataList[2] != 5)
            {
                Tracer.WriteLine($"ProgramBlockID Error: {_readDataList[2]}");
                throw new Exception("ProgramBlockID Error");
            }

            // An unparseable start time is traced with its raw hex bytes and replaced by
            // DateTime.MinValue.
            try
            {
                TimeStart = BCD.ArrayToDateTime(_readDataList.GetRange(3, 7).ToArray(), true);
            }
            catch
            {
                Tracer.WriteLine("TELID Programming Parameters setBlock 0. TimeStart getTime2 Exception");
                Tracer.WriteLine(HEXString.FromByteArray(_readDataList.GetRange(3, 7).ToArray(), " "));
                TimeStart = new DateTime();
            }

            // Offsets 15–20 hold the mode bytes and a big-endian event count, for example 0x00,
            // 0xAA giving 170.
            MeasMode = _readDataList[15];
            LoggingMode = _readDataList[16];
            StartMode = _readDataList[17];
            LogNum_Event = _readDataList[18] * 256 + _readDataList[19];
            Flags1 = _readDataList[20];
            //Reserved
            //Reserved
            //Reserved
            //Reserved
            //Reserved
            //Reserved
            //Reserved
            //Reserved


            LEDSettings = _readDataList[30];

            // readData[31] Reserved
            try
            {
                TimeProgram = BCD.ArrayToDateTime(_readDataList.GetRange(32, 7).ToArray(), true);
            }
            catch
            {
                Tracer.WriteLine("TELID Programming Parameters setBlock 0. TimeProgram getTime2 Exception");
                Tracer.WriteLine(HEXString.FromByteArray(_readDataList.GetRange(32, 7).ToArray(), " "));
                TimeProgram = new DateTime();
            }

            try
            {
                TimeStop = BCD.ArrayToDateTime(_readDataList.GetRange(39, 7).ToArray(), true);
            }
            catch
            {
                Tracer.WriteLine("TELID Programming Parameters setBlock 0. TimeStop getTime2 Exception");
                Tracer.WriteLine(HEXString.FromByteArray(_readDataList.GetRange(39, 7).ToArray(), " "));
                // Unlike the start and program times, a bad stop time falls back to a fixed
                // far-future date rather than MinValue.
                TimeStop = new DateTime(2099, 12, 31); //funktioniert bis 2099
            }
            // readData[46] - [47] - Reserved
            //Reserved

            V_Bat = _readDataList[96] * 256 + _readDataList[97]; 
            V_Ref = _readDataList[98] * 256 + _readDataList[99];
            // This is a 24-bit big-endian counter; for example, 0x00, 0x01, 0x00 gives 256.
            Event_DatasetCounter = (uint)(_readDataList[100] * 0x10000 + _readDataList[101] * 0x100 + _readDataList[102]);
            Features = _readDataList[103];
            Memory_TotalSize = _readDataList[104] * 256 + _readDataList[105];
            DataSets_TotalNumber = (uint)(_readDataList[106] * 0x10000 + _readDataList[107] * 0x100 + _readDataList[108]);
            ByteCounter = _readDataList[109] * 0x10000 + _readDataList[110] * 0x100 + _readDataList[111];
            NumberOfStartsTotal = _readDataList[112] * 256 + _readDataList[113];
            // Four bytes at offsets 114–117 form a 32-bit big-endian count stored as uint.
            NumberOfMeasurementsTotal = (uint)(_readDataList[114] * 0x1000000 + _readDataList[115] * 0x10000 + _readDataList[116] * 0x100 + _readDataList[117]);
            NumberOfStartsSampleTimeLess1Min = _readDataList[118] * 256 + _readDataList[119];

            FWConfig = _readDataList[120];
            FWIndex = _readDataList[121];

            MemOverruns = _readDataList[122];
            
            // The 16-bit address from offsets 123–124 is the base that GetLoggingStartAddress
            // builds on.
            Memory_UserStartAddress = _readDataList[123] * 256 + _readDataList[124];

            Status = _readDataList[125] * 256 + _readDataList[126];

            // Block 5 : CRC [127]
        }
        

        /// <summary>
        /// The logging area comes after the user and histogram areas; for example, start 256 + user
        /// 1000 + histogram 200 gives 1456, in the same units as the arguments.
        /// </summary>
        public int GetLoggingStartAddress(int _userSize, int _histogramSize)
        {
            //treat memory as in bytes, not block127
            return (Memory_UserStartAddress + _userSize + _histogramSize);
        }


        public void SetProgramParameters(
            TelidInfo _telidInfo,
            bool _runEnabled,
            DateTime _timeStart = new DateTime(),
            DateTime _timeStop = new DateTime(),
            bool _compressModeEnabled = false,
            bool _outOfLimitModeEnabled = false,
            bool _logEventWithCurve = false,
            byte _ledSettings = 0)
        {

            // The run bit and TimeProgram change on every call, while the rest changes only when
            // running is requested; with false, earlier times, logging bits, event count and LED
            // settings stay as they were.
            IsRunEnabled = _runEnabled;
            TimeProgram = DateTime.UtcNow;

            if (_runEnabled)
            {
                //Wait for TimeStart
                TimeStart = _timeStart;
                // A start no more than one minute ahead, including the default MinValue, is
                // replaced by now plus two minutes with its seconds cleared; for example, 10:15:40
                // becomes 10:17:00.
                if (TimeStart.CompareTo(DateTime.UtcNow.AddMinutes(1)) <= 0)
                {
                    TimeStart = DateTime.UtcNow;
                    TimeStart = TimeStart.AddMinutes(2);//Wait for some time
                    if (TimeStart.Second > 0)
                        TimeStart = TimeStart.AddSeconds(-TimeStart.Second);
                }

                //End Time
                TimeStop = _timeStop;
                // A stop time at or before the start becomes start plus one minute.
                if (TimeStop.CompareTo(TimeStart) <= 0)
                {
                    TimeStop = TimeStart.AddMinutes(1);//1min of run
                }


                // Compressed and over-limit bits change only for the first and fourth groups, and
                // keep their previous values for the other types. Types without a case, such as
                // T382_TT or T342, get continuous logging on and event logging off.
                switch (_telidInfo.EnumType)
                {
                    case SupportedTELIDConstants.SupportedTELID_Enum.T312:
                    case SupportedTELIDConstants.SupportedTELID_Enum.T332:
                    case SupportedTELIDConstants.SupportedTELID_Enum.T343_HTK:
                    case SupportedTELIDConstants.SupportedTELID_Enum.T354:
                        IsLoggingContinuousEnabled = true;
                        IsLoggingEventEnabled = false;
                        IsLoggingCompressedEnabled = _compressModeEnabled;
                        IsLoggingOnlyOverLimitEnabled = _outOfLimitModeEnabled;
                        break;

                    case SupportedTELIDConstants.SupportedTELID_Enum.T322_BE:
                    case SupportedTELIDConstants.SupportedTELID_Enum.T382_LT:
                        IsLoggingContinuousEnabled = true;
                        IsLoggingEventEnabled = true;
                        break;

                    case SupportedTELIDConstants.SupportedTELID_Enum.T371use:
                        IsLoggingContinuousEnabled = false;
                        IsLoggingEventEnabled = true;
                        break;

                    case SupportedTELIDConstants.SupportedTELID_Enum.T521:
                    case SupportedTELIDConstants.SupportedTELID_Enum.T_BAST:
                        IsLoggingContinuousEnabled = true;
                        IsLoggingEventEnabled = true;
                        IsLoggingCompressedEnabled = _compressModeEnabled;
                        IsLoggingOnlyOverLimitEnabled = _outOfLimitModeEnabled;
                        break;

                    default:
                        IsLoggingContinuousEnabled = true;
                        IsLoggingEventEnabled = false;
                        break;
                }


                // T382_LT, T521 and T_BAST get 170 only when a curve is requested, and otherwise
                // keep the previous value. T382_TT gets 170 or 1, T322_BE always gets 170, and
                // every other type gets 0.
                switch (_telidInfo.EnumType)
                {
                    case SupportedTELIDConstants.SupportedTELID_Enum.T382_LT:
                    case SupportedTELIDConstants.SupportedTELID_Enum.T521:
                    case SupportedTELIDConstants.SupportedTELID_Enum.T_BAST:
                        if (_logEventWithCurve)
                        {
                            LogNum_Event = 170;
                        }
                        break;
                    case SupportedTELIDConstants.SupportedTELID_Enum.T382_TT:
                        if (_logEventWithCurve)
                        {
                            LogNum_Event = 170;//0xAA
                        }
                        else
                        {
                            LogNum_Event = 1;
                        }
                        break;
                    case SupportedTELIDConstants.SupportedTELID_Enum.T322_BE:
                        LogNum_Event = 170;
                        break;
                    default:
                        LogNum_Event = 0;
                        break;
                }

                // LED settings are applied only when running is enabled.
                LEDSettings = _ledSettings;
            }
        }


        public byte[] ToArray()
        {
            // Offsets 0–2 are written as 0, 1 and 2.
            List<byte> _dataOut = new List<byte>
			{
				0,
				1,
				2
			};

            //TimeStart - 7bytes
            _dataOut.AddRange(BCD.DateTimeToArray(TimeStart, true));


            //Reserved: 10-14 : 5bytes
            for (int i = 10; i <= (10 + 1); i++)
            {
                _dataOut.Add(0);
            }

            // The loop added two zeros at offsets 10–11, and these three fill 12–14, so MeasMode
            // lands at offset 15 as the constructor expects.
            _dataOut.Add(0);
            _dataOut.Add(0);
            _dataOut.Add(0);

            _dataOut.Add(MeasMode);
            _dataOut.Add(LoggingMode);
            _dataOut.Add(StartMode);
            _dataOut.Add((byte)((LogNum_Event & 0xFF00) >> 8));
            _dataOut.Add((byte)(LogNum_Event & 0xFF));
            _dataOut.Add(Flags1);
            _dataOut.Add(0);//Reserved: 21

            //Reserved: 22-29
            for (int i = 22; i <= (22 + 7); i++)
            {
                // The loop runs for 22 through 29 inclusive, which writes eight zeros.
                _dataOut.Add(0);
            }

            // The LED byte goes at offset 30, followed by a zero at offset 31.
            _dataOut.Add(LEDSettings);
            // The timestamp written next at offset 32 is the current UTC time at serialization,
            // not the TimeProgram property.
            _dataOut.Add(0);

            //TimeProgram - 7bytes
            _dataOut.AddRange(BCD.DateTimeToArray(DateTime.UtcNow, true));//TimeProgram 

            //TimeStop - 7bytes
            _dataOut.AddRange(BCD.DateTimeToArray(TimeStop, true));

            _dataOut.Add(0);//Reserved: 46
            _dataOut.Add(0);//Reserved: 47

            //Reserved: 48-126
            for (int i = 48; i <= (48 + 78); i++)
            {
                // The loop runs for 48 through 126 inclusive, which writes 79 zeros and brings the
                // count to 127.
                _dataOut.Add(0);
            }

            // Offset 127, which the constructor treats as the CRC position, is written as 1.
            _dataOut.Add(1);//ready for programming

            // With three 7-byte timestamps the total is exactly 128, so a different timestamp
            // length from BCD.DateTimeToArray throws here.
            if (_dataOut.Count != 128)
                throw new Exception("ERROR 128Bytes");

            return _dataOut.ToArray();
        }
    }
}
