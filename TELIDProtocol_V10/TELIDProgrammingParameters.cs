/*
 * Holds the programming parameters of a TELID logger in two byte layouts, chosen by
 * TELID_Info.IsNewMemoryMap: an older 64-byte layout and a newer 128-byte layout. setBlock_0 and
 * setBlock_FE decode old-layout blocks into the T311 fields, and setBlock (also reached through
 * the byte-array constructors) decodes the new layout. ToArray encodes the current values back
 * into the layout that matches TELID_Info, so TELID_Info and, in the old layout, the product code
 * must be set before parsing or encoding. Boolean properties read or flip single bits of the raw
 * mode, feature and status bytes. Helper methods turn the decoded counters into block counts,
 * start addresses, overrun durations, battery state and text output.
 */
namespace TELIDProtocol
{
    using caltatra.DevTools;
    using caltatra.DevTools.Converter;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;

    /// <summary>
    /// TELID Programming Parameters.
    /// </summary>
    public class TELIDProgrammingParameters
    {
        // Start: TELID Programming Parameters - Block 0 - Products (T331, T341, ...LDR, PH, ...)

        // Block 0
        // bit 0: 0 - Sleep, 1 - Run
        // bit 1: 0 - stop full, 1 - rollover
        // bit 2: 0 - Limit watch disabled, 1 - Limit watch enabled
        // bit 3: 0 - Histogram disabled 1 - Histogram enabled
        // bit 4: Out Of Limits
        // bit 5: Go Bit
        // bit 6: 0 - No delay 1 - Delay Active
        // bit 7: 0 - Memory not full 1-  Memory full
        private const byte Option_LengthBytes = 224;
        /// <summary>
        /// Single-bit masks over T311_Mode, in the order of the bit list above. Bits 0–3 have
        /// setters, bits 4–7 are exposed read-only, and ToArray strips bits 4–7 with 0x0F before
        /// writing.
        /// </summary>
        private const byte T311Mode_RunSleepBitMask = 1;
        private const byte T311Mode_RollOver_StopFullBitMask = 2;
        private const byte T311Mode_LimitWatchEnableBitMask = 4;
        private const byte T311Mode_HistogramEnableBitMask = 8;
        private const byte T311Mode_OutOfLimitsEnableBitMask = 16;
        private const byte T311Mode_GOBitMask = 32;
        private const byte T311Mode_DelayBitMask = 64;
        private const byte T311Mode_MemFullBitMask = 128;

        /// <summary>
        /// Masks over MeasMode in the new layout; only bits 0 and 1 have names.
        /// </summary>
        private const byte T3x2MeasMode_RunSleepBitMask = 1;
        private const byte T3x2MeasMode_BitRollOver_StopFullBitMask = 2;

        /// <summary>
        /// Masks over LoggingMode. toCSVString and ToString name the logging mode from the
        /// compressed and over-limit bits only.
        /// </summary>
        private const byte T3x2LoggingMode_ContinuousBitMask = 1;
        private const byte T3x2LoggingMode_EventBitMask = 2;
        private const byte T3x2LoggingMode_CompressedBitMask = 4;
        private const byte T3x2LoggingMode_OverLimit = 8;

        /// <summary>
        /// Masks over Features, which setBlock reads from byte 103 of the 128-byte block; the
        /// matching properties have no setters.
        /// </summary>
        private const byte T3x2Feature_SecondSampleTimeBitMask = 1;
        private const byte T3x2Feature_LimitBitMask = 2;
        private const byte T3x2Feature_LogCompressedContinuousBitMask = 4;
        private const byte T3x2Feature_LogOutOfLimitsBitMask = 8;

        private const byte T3x2Crc_ProgramBitMask = 1;
        private const byte T3x2Crc_DataBitMask = 2;

        /// <summary>
        /// Masks over Status, which setBlock builds from bytes 125 and 126 as a big-endian 16-bit
        /// value; only its three lowest bits have names here.
        /// </summary>
        private const int T3x2Status_MemOverrunBitMask = 1;
        private const int T3x2Status_LimitUnderflowBitMask = 2;
        private const int T3x2Status_LimitOverflowBitMask = 4;

        /// <summary>
        /// Product codes accepted by TELIDValidProductCode; an old-layout ToArray throws for any
        /// code not in this table.
        /// </summary>
        private byte[] ProductCodeByteArray = new byte[] { 0x20, 0x10, 0x11, 0x12, 0x13, 0x14, 0x15, 0x16, 0x50, 0x43, 0x30, 0x32, 0x42 };
        /// <summary>
        /// Used as the first log-memory address in getLoggingStartAddress and, because it equals
        /// 256, as the high-byte multiplier when the parsers join big-endian pairs, e.g. bytes
        /// 0x01, 0x2C give 1 × 256 + 44 = 300.
        /// </summary>
        public const int LogMemoryStart = 256;

        /// <summary>
        /// Row labels shared by toCSVString and ToString.
        /// </summary>
        private string sStartTime = "StartTime";
        private string sProgramTime = "ProgramTime";
        private string sEndTime = "EndTime";
        private string sLogsPerEvent = "Logs/Event";
        private string sLoggingMode = "Mode";

        private const double v_Ref_Factor = 1.17;

        /// <summary>
        /// Gets or sets infos.
        /// </summary>
        public TELID_PC_VC TELID_Info;

        /// <summary>
        /// Old-layout log capacity in bytes. The parsers remove an offset of 0x4000 from the raw
        /// pointer, and ToArray adds it back when encoding.
        /// </summary>
        public int T311MaxLogBytePointer;
        /// <summary>
        /// Raw byte 20 of block FE; GetBatteryState looks only at its two lowest bits.
        /// </summary>
        public uint T311StatusError;
        /// <summary>
        /// Raw sample-time bytes as the tag stores them: a nonzero first byte counts minutes,
        /// otherwise the second byte counts seconds. T311SampleTime holds the decoded value, and
        /// ToArray rebuilds these bytes from it.
        /// </summary>
        private byte m_T311sampleTime1;
        private byte m_T311sampleTime2;

        public TimeSpan T311SampleTime;

        /// <summary>
        /// Reader IDs are stored low byte first, at bytes 37–38 and 39–40 of block 0; ToArray
        /// writes back only their low 16 bits.
        /// </summary>
        public uint T311ReaderID_Init;
        public uint T311ReaderID_Read;
        public DateTime T311TimeRead;
        /// <summary>
        /// Copy of bytes 48–63 of the last parsed old-layout block. ToArray appends it as the block
        /// tail and then writes at indexes up to 61, so it needs all 16 bytes there. Each
        /// old-layout parse replaces the 2-byte array the default constructor creates.
        /// </summary>
        public byte[] T311endBlock_Save;

        /// <summary>
        /// TELID Mode Status.
        /// </summary>
        public byte T311_Mode;

        /// <summary>
        /// Each getter tests one bit of T311_Mode; each setter sets or clears that bit and leaves
        /// the other bits as they are.
        /// </summary>
        public bool T311Mode_IsRunEnabled
        {
            get
            {
                return ((this.T311_Mode & T311Mode_RunSleepBitMask) != 0) ? true : false;
            }

            set
            {
                if (value == true)
                {
                    this.T311_Mode |= T311Mode_RunSleepBitMask;
                }
                else
                {
                    // The inverted mask is an int, so the result is cast back to byte and the
                    // upper bits of the mask drop away.
                    this.T311_Mode = (byte)(this.T311_Mode & ~T311Mode_RunSleepBitMask);
                }
            }
        }

        public bool T311Mode_IsRollOverEnabled
        {
            get
            {
                return ((this.T311_Mode & T311Mode_RollOver_StopFullBitMask) != 0) ? true : false;
            }

            set
            {
                if (value == true)
                {
                    this.T311_Mode |= T311Mode_RollOver_StopFullBitMask;
                }
                else
                {
                    this.T311_Mode = (byte)(this.T311_Mode & ~T311Mode_RollOver_StopFullBitMask);
                }
            }
        }

        public bool T311Mode_IsLimitWatchEnabled
        {
            get
            {
                return ((this.T311_Mode & T311Mode_LimitWatchEnableBitMask) != 0) ? true : false;
            }

            set
            {
                if (value == true)
                {
                    this.T311_Mode |= T311Mode_LimitWatchEnableBitMask;
                }
                else
                {
                    this.T311_Mode = (byte)(this.T311_Mode & ~T311Mode_LimitWatchEnableBitMask);
                }
            }
        }

        public bool T311Mode_IsHistogramEnabled
        {
            get
            {
                return ((this.T311_Mode & T311Mode_HistogramEnableBitMask) != 0) ? true : false;
            }

            set
            {
                if (value == true)
                {
                    this.T311_Mode |= T311Mode_HistogramEnableBitMask;
                }
                else
                {
                    this.T311_Mode = (byte)(this.T311_Mode & ~T311Mode_HistogramEnableBitMask);
                }
            }
        }

        /// <summary>
        /// Bits 4–7 have no setters. They only arrive from a parsed block and are removed again by
        /// the 0x0F mask in ToArray.
        /// </summary>
        public bool T311Status_IsOutOfLimits
        {
            get
            {
                return ((this.T311_Mode & T311Mode_OutOfLimitsEnableBitMask) != 0) ? true : false;
            }
        }

        public bool T311Status_IsGoBit
        {
            get
            {
                return ((this.T311_Mode & T311Mode_GOBitMask) != 0) ? true : false;
            }
        }

        public bool T311Status_IsDelayActive
        {
            get
            {
                return ((this.T311_Mode & T311Mode_DelayBitMask) != 0) ? true : false;
            }
        }

        public bool T311Status_IsEndMemFull
        {
            get
            {
                return ((this.T311_Mode & T311Mode_MemFullBitMask) != 0) ? true : false;
            }
        }

        // End: TELID Programming Parameters - Block 0 - Products (T331, T341, ...LDR, PH, ...)

        // Start: TELID Programming Parameters - Block 5 - New Memory (T342, T343, T351, ...Indus, ...)
        public DateTime TimeStart;
        /// <summary>
        /// Raw setting bytes of the 128-byte layout. setBlock reads MeasMode, LoggingMode,
        /// StartMode, Flags1 and LEDSettings from bytes 15, 16, 17, 20 and 30, and ToArray writes
        /// them back at the same offsets.
        /// </summary>
        public byte MeasMode;
        public byte LoggingMode;
        public byte StartMode;
        /// <summary>
        /// Two bytes, big-endian, at offsets 18 and 19; ToArray writes only the low 16 bits.
        /// </summary>
        public int LogNum_Event;
        public byte Flags1;
        public byte LEDSettings;
        public DateTime TimeProgram;
        public DateTime TimeStop;
        /// <summary>
        /// Raw 16-bit voltage readings; GetBatteryState compares their difference.
        /// </summary>
        public int V_Bat;
        public int V_Ref;
        /// <summary>
        /// Counters and addresses decoded from bytes 96–126 of the 128-byte block. ToArray fills
        /// that whole range with zeros, so changes to these fields are never written to the device.
        /// </summary>
        public uint Event_DatasetCounter;
        public byte Features;
        public int Memory_TotalSize;
        public uint DataSets_TotalNumber;
        /// <summary>
        /// Shared by both layouts: the new layout reads it from bytes 109–111, the old one from
        /// block FE. getNumberOfDataBlocksToRead, getLoggingStartAddress and getT311Offset all
        /// depend on it.
        /// </summary>
        public int ByteCounter;
        public int NumberOfStartsTotal;
        public uint NumberOfMeasurementsTotal;
        public int NumberOfStartsSampleTimeLess1Min;
        public byte FWConfig;
        public byte FWIndex;
        public uint MemOverruns;
        /// <summary>
        /// getLoggingStartAddress adds the user and histogram sizes to this address in the new
        /// layout.
        /// </summary>
        public int Memory_UserStartAddress;
        public int Status;

        /// <summary>
        /// Gets a value indicating whether run is enabled.
        /// </summary>
        public bool IsRunEnabled
        {
            get
            {
                // Same get and set bit pattern as the T311 properties, applied to MeasMode
                // instead.
                return ((this.MeasMode & T3x2MeasMode_RunSleepBitMask) != 0) ? true : false;
            }

            set
            {
                if (value == true)
                {
                    this.MeasMode |= T3x2MeasMode_RunSleepBitMask;
                }
                else
                {
                    this.MeasMode = (byte)(this.MeasMode & ~T3x2MeasMode_RunSleepBitMask);
                }
            }
        }

        public bool IsRollOverEnabled
        {
            get
            {
                return ((this.MeasMode & T3x2MeasMode_BitRollOver_StopFullBitMask) != 0) ? true : false;
            }

            set
            {
                if (value == true)
                {
                    this.MeasMode |= T3x2MeasMode_BitRollOver_StopFullBitMask;
                }
                else
                {
                    this.MeasMode = (byte)(this.MeasMode & ~T3x2MeasMode_BitRollOver_StopFullBitMask);
                }
            }
        }

        /// <summary>
        /// The logging bits are independent, so several can be set at once. With both compressed
        /// and over-limit set, the text output writes both words back to back.
        /// </summary>
        public bool IsLoggingContinuousEnabled
        {
            get
            {
                return ((this.LoggingMode & T3x2LoggingMode_ContinuousBitMask) != 0) ? true : false;
            }

            set
            {
                if (value == true)
                {
                    this.LoggingMode |= T3x2LoggingMode_ContinuousBitMask;
                }
                else
                {
                    this.LoggingMode = (byte)(this.LoggingMode & ~T3x2LoggingMode_ContinuousBitMask);
                }
            }
        }

        public bool IsLoggingEventEnabled
        {
            get
            {
                return ((this.LoggingMode & T3x2LoggingMode_EventBitMask) != 0) ? true : false;
            }

            set
            {
                if (value == true)
                {
                    this.LoggingMode |= T3x2LoggingMode_EventBitMask;
                }
                else
                {
                    this.LoggingMode = (byte)(this.LoggingMode & ~T3x2LoggingMode_EventBitMask);
                }
            }
        }

        public bool IsLoggingCompressedEnabled
        {
            get
            {
                return ((this.LoggingMode & T3x2LoggingMode_CompressedBitMask) != 0) ? true : false;
            }

            set
            {
                if (value == true)
                {
                    this.LoggingMode |= T3x2LoggingMode_CompressedBitMask;
                }
                else
                {
                    this.LoggingMode = (byte)(this.LoggingMode & ~T3x2LoggingMode_CompressedBitMask);
                }
            }
        }

        public bool IsLoggingOnlyOverLimitEnabled
        {
            get
            {
                return ((this.LoggingMode & T3x2LoggingMode_OverLimit) != 0) ? true : false;
            }

            set
            {
                if (value == true)
                {
                    this.LoggingMode |= T3x2LoggingMode_OverLimit;
                }
                else
                {
                    this.LoggingMode = (byte)(this.LoggingMode & ~T3x2LoggingMode_OverLimit);
                }
            }
        }

        /// <summary>
        /// Feature bits only report what the device supports, so these properties have no setters.
        /// </summary>
        public bool T3x2Feature_IsSecondsSampleTimeSupported
        {
            get
            {
                return ((this.Features & T3x2Feature_SecondSampleTimeBitMask) != 0) ? true : false;
            }
        }

        public bool T3x2Feature_IsLimitsCheckSupported
        {
            get
            {
                return ((this.Features & T3x2Feature_LimitBitMask) != 0) ? true : false;
            }
        }

        public bool T3x2Feature_IsLogCompressedSupported
        {
            get
            {
                return ((this.Features & T3x2Feature_LogCompressedContinuousBitMask) != 0) ? true : false;
            }
        }

        public bool T3x2Feature_IsLogOutOfLimitsSupported
        {
            get
            {
                return ((this.Features & T3x2Feature_LogOutOfLimitsBitMask) != 0) ? true : false;
            }
        }

        /// <summary>
        /// Status is an int, so the masks apply to the whole 16-bit value decoded from bytes
        /// 125–126.
        /// </summary>
        public bool T3x2Status_MemOverrun
        {
            get
            {
                return ((this.Status & T3x2Status_MemOverrunBitMask) != 0) ? true : false;
            }
        }

        public bool T3x2Status_LimitUnderflow
        {
            get
            {
                return ((this.Status & T3x2Status_LimitUnderflowBitMask) != 0) ? true : false;
            }
        }

        public bool T3x2Status_LimitOverflow
        {
            get
            {
                return ((this.Status & T3x2Status_LimitOverflowBitMask) != 0) ? true : false;
            }
        }

        // End: TELID Programming Parameters - Block 5 - New Memory (T342, T343, T351, ...Indus, ...)

        /// <summary>
        /// Gets a value indicating whether is logging.
        /// </summary>
        public bool IsLogging
        {
            get
            {
                // New layout: logging is the run bit of MeasMode alone.
                if (this.TELID_Info.IsNewMemoryMap)
                {
                    return this.IsRunEnabled;
                }

                // Old layout: full memory also counts as not logging. For example, T311_Mode 0x01
                // gives true and 0x81 gives false.
                return this.T311Mode_IsRunEnabled && (!this.T311Status_IsEndMemFull);
            }
        }

        /// <summary>
        /// Checks if TELID productCode is valid
        /// </summary>
        /// <param name="_temp">Product code as Byte</param>
        /// <returns>true,false</returns>
        public bool TELIDValidProductCode(byte _temp)
        {
            // Linear search of the product table; any byte not in the table gives false.
            return (Array.IndexOf(this.ProductCodeByteArray, _temp) == -1) ? false : true;
        }

        /// <summary>
        /// Initializes a new instance of the TELIDProgrammingParameters class.
        /// </summary>
        public TELIDProgrammingParameters()
        {
            // Blank parameter set: counters are zero, every time field is the current UTC time,
            // and product and version codes are both 0.
            this.ByteCounter = 0;
            this.DataSets_TotalNumber = 0;

            this.T311endBlock_Save = new byte[2];
            this.Flags1 = 0x00;

            this.FWConfig = 0x00;
            this.FWIndex = 0x00;

            this.LogNum_Event = 0;
            this.MemOverruns = 0;

            this.Memory_TotalSize = 0;
            this.Memory_UserStartAddress = 0x07;

            // 0x01 sets only the continuous-logging bit.
            this.LoggingMode = 0x01;

            this.T311_Mode = 0x00;

            this.NumberOfStartsSampleTimeLess1Min = 0;
            this.NumberOfStartsTotal = 0;

            this.T311ReaderID_Init = 0;
            this.T311ReaderID_Read = 0;
            this.T311SampleTime = new TimeSpan();
            this.StartMode = 0x02;
            this.T311StatusError = 0;
            this.TimeProgram = DateTime.UtcNow;
            this.T311TimeRead = DateTime.UtcNow;
            this.TimeStart = DateTime.UtcNow;
            this.TimeStop = DateTime.UtcNow;

            this.V_Bat = 0;
            this.V_Ref = 0;
            this.Event_DatasetCounter = 0;
            this.Features = 0x00;
            this.Status = 0x00;
            this.TELID_Info = new TELID_PC_VC(0x00, 0x00);
            Tracer.WriteLine("TELID Programming Parameters initialized. NEW TELID");
        }

        /// <summary>
        /// Initializes a new instance of the TELIDProgrammingParameters class.
        /// </summary>
        /// <param name="_telidInfo">TELID productCode/versionCode</param>
        public TELIDProgrammingParameters(TELID_PC_VC _telidInfo)
        {
            // Only TELID_Info is assigned. Every other field keeps its type default, e.g. times
            // are DateTime.MinValue and T311endBlock_Save is null.
            this.TELID_Info = _telidInfo;
            Tracer.WriteLine("TELID Programming Parameters initialized. TELIDInfo: " + _telidInfo.ToString());
        }

        /// <summary>
        /// Initializes a new instance of the TELIDProgrammingParameters class.
        /// </summary>
        /// <param name="_productCode">TELID productCode</param>
        /// <param name="_versionCode">TELID versionCode</param>
        public TELIDProgrammingParameters(byte _productCode, byte _versionCode)
        {
            // Same as the TELID_PC_VC overload, building the info from the two codes first.
            this.TELID_Info = new TELID_PC_VC(_productCode, _versionCode);
            Tracer.WriteLine("TELID Programming Parameters initialized. OLD TELID");
        }

        /// <summary>
        /// Decodes a 64-byte old-layout block 0 into the T311 fields. It throws when TELID_Info
        /// reports the new memory map. For product 0x20 it copies the input and returns without
        /// changing any field.
        /// </summary>
        public void setBlock_0(byte[] _byteArray_Block0)
        {
            if (this.TELID_Info.IsNewMemoryMap)
            {
                throw new Exception(string.Format("False initialized. Wrong PC, VC: {0}, {1}", TELID_Info.ProductCode_001.ToString(), TELID_Info.VersionCode_001.ToString()));
            }

            // Copied into a list so GetRange can cut out the fixed-offset time fields.
            List<byte> byteArray = new List<byte>();
            byteArray.AddRange(_byteArray_Block0);

            if (this.TELID_Info.ProductCode_001 != 0x20)
            {
                // The length is checked only for products other than 0x20; any count but 64
                // throws.
                if (byteArray.Count != 64)
                {
                    Tracer.WriteLine(string.Format("Not enough bytes: {0}", byteArray.Count));
                    throw new Exception("Array length error");
                }

                // The two 1024 types use a three-byte capacity pointer; the other types use two
                // bytes.
                var telidType = SupportedTELID.GetTelidEnum(this.TELID_Info);

                if (telidType == SupportedTELIDs.T341_1024 || telidType == SupportedTELIDs.T343_1024)
                {
                    // Three bytes big-endian, minus 0x4000, plus 256. For example, 0x00, 0x41,
                    // 0x00 gives 16640 − 16384 + 256 = 512. ToArray applies the reverse steps.
                    this.T311MaxLogBytePointer = ((int)byteArray[0] * 65536) + ((int)byteArray[1] * LogMemoryStart) + (int)byteArray[2];
                    this.T311MaxLogBytePointer -= 0x4000;
                    this.T311MaxLogBytePointer += LogMemoryStart;
                }
                else
                {
                    // Two bytes big-endian minus 0x4000, e.g. 0x42, 0x00 gives 16896 − 16384 =
                    // 512.
                    this.T311MaxLogBytePointer = ((int) byteArray[0] * LogMemoryStart) + (int) byteArray[1] - 0x4000;
                }

                // Each time field is decoded separately. A bad BCD field logs its raw bytes and
                // leaves the default DateTime, and the parse continues.
                try
                {
                    this.TimeProgram = this.getTimeOLD(byteArray.GetRange(16, 7).ToArray());
                }
                catch
                {
                    Tracer.WriteLine("TELID Programming Parameters setBlock 0. TimeProgram getTime Exception");
                    Tracer.WriteLine(HEXString.FromByteArray(byteArray.GetRange(16, 7).ToArray(), " "));
                    this.TimeProgram = new DateTime();
                }

                try
                {
                    this.TimeStart = this.getTimeOLD(byteArray.GetRange(23, 7).ToArray());
                }
                catch
                {
                    Tracer.WriteLine("TELID Programming Parameters setBlock 0. TimeStart getTime Exception");
                    Tracer.WriteLine(HEXString.FromByteArray(byteArray.GetRange(23, 7).ToArray(), " "));
                    this.TimeStart = new DateTime();
                }


               // The whole mode byte is taken, status bits 4–7 included.
               this.T311_Mode = byteArray[30];

                this.m_T311sampleTime1 = byteArray[31];
                this.m_T311sampleTime2 = byteArray[33];

                // A nonzero minute byte wins. Bytes 0x0A, 0x00 give 10 minutes, and bytes 0x00,
                // 0x1E give 30 seconds.
                if (this.m_T311sampleTime1 != 0x00)
                {
                    this.T311SampleTime = TimeSpan.FromMinutes(m_T311sampleTime1);
                }
                else
                {
                    this.T311SampleTime = TimeSpan.FromSeconds(m_T311sampleTime2);
                }

                // Low byte first: 0x34 at byte 37 and 0x12 at byte 38 give 0x1234.
                this.T311ReaderID_Init = byteArray[37] + ((uint)byteArray[38]*256); //MSB
                this.T311ReaderID_Read = byteArray[39] + ((uint)byteArray[40]*256);
                
                try
                {
                    this.T311TimeRead = this.getTimeOLD(byteArray.GetRange(41, 7).ToArray()); 
                }
                catch
                {
                    Tracer.WriteLine("TELID Programming Parameters setBlock 0. TimeRead getTime Exception");
                    Tracer.WriteLine(HEXString.FromByteArray(byteArray.GetRange(41, 7).ToArray(), " "));
                    this.T311TimeRead = new DateTime();
                }

                // Keeps the raw tail so ToArray can write it back, apart from the bytes ToArray
                // clears.
                this.T311endBlock_Save = new byte[16];
                for (int i = 0; i < this.T311endBlock_Save.Length; i++)
                {
                    this.T311endBlock_Save[i] = byteArray[i + 48];
                }
            }
        }

        /// <summary>
        /// Decodes a 64-byte old-layout block FE: capacity, mode, status, fill counter, overruns,
        /// firmware bytes and start time. From these it derives the dataset count and the end time.
        /// Its offsets differ from block 0: mode at 19, sample times at 21 and 23, start time at
        /// 25.
        /// </summary>
        public void setBlock_FE(byte[] _byteArray_BlockFE)
        {
            if (this.TELID_Info.IsNewMemoryMap)
            {
                throw new Exception(string.Format("False initialized. Wrong PC, VC: {0}, {1}", TELID_Info.ProductCode_001.ToString(), TELID_Info.VersionCode_001.ToString()));
            }

            List<byte> byteArray = new List<byte>();
            byteArray.AddRange(_byteArray_BlockFE);

            if (this.TELID_Info.ProductCode_001 != 0x20)
            {
                if (byteArray.Count != 64)
                {
                    Tracer.WriteLine(string.Format("Not enough bytes: {0}", byteArray.Count));
                    throw new Exception("Array length error");
                }

                var telidType = SupportedTELID.GetTelidEnum(this.TELID_Info);

                if (telidType == SupportedTELIDs.T341_1024 || telidType == SupportedTELIDs.T343_1024)
                {
                    this.T311MaxLogBytePointer = ((int)byteArray[0] * 65536) + ((int)byteArray[1] * LogMemoryStart) + (int)byteArray[2];
                    this.T311MaxLogBytePointer -= 0x4000;
                    this.T311MaxLogBytePointer += LogMemoryStart;
                }
                else
                {
                    this.T311MaxLogBytePointer = ((int)byteArray[0] * LogMemoryStart) + (int)byteArray[1] - 0x4000;
                }

                // The mode byte must be read before the rollover and delay checks below, which
                // test its bits.
                this.T311_Mode = byteArray[19];

                this.T311StatusError = byteArray[20];

                // For the 1024 types the fill counter is three bytes at 37–39. Unlike the capacity
                // pointer, no 256 is added back.
                if (SupportedTELID.GetTelidEnum(this.TELID_Info) == SupportedTELIDs.T341_1024 || SupportedTELID.GetTelidEnum(this.TELID_Info) == SupportedTELIDs.T343_1024)
                {
                    this.ByteCounter = ((int)byteArray[37] * 65536) + ((int)byteArray[38] * LogMemoryStart) + (int)byteArray[39] - 0x4000;
                }
                else
                {
                    this.ByteCounter = ((int)byteArray[16] * LogMemoryStart) + (int)byteArray[17] - 0x4000;
                }

                // Rollover with at least one overrun means memory has wrapped, so the whole
                // capacity holds data; otherwise only ByteCounter bytes do. For example, capacity
                // 512 with one overrun gives 512 / 2 = 256 datasets for a product GetDatasetNum
                // divides by 2.
                if (this.T311Mode_IsRollOverEnabled)
                {
                    this.MemOverruns = byteArray[18];
                    if (this.MemOverruns > 0)
                    {
                        this.DataSets_TotalNumber = (uint)GetDatasetNum(this.T311MaxLogBytePointer);
                    }
                    else
                    {
                        this.DataSets_TotalNumber = (uint)GetDatasetNum(this.ByteCounter);
                    }

                }
                else
                {
                    // Without rollover, byte 18 is ignored and overruns are forced to zero. This
                    // also sends getNumberOfDataBlocksToRead, getLoggingStartAddress and
                    // getOLDMemOverrunSpan down their no-overrun paths.
                    this.MemOverruns = 0;
                    this.DataSets_TotalNumber = (uint)GetDatasetNum(this.ByteCounter);
                }

                this.FWConfig = byteArray[60];

                this.FWIndex = byteArray[61];

                this.T311endBlock_Save = new byte[16];

                for (int i = 0; i < this.T311endBlock_Save.Length; i++)
                {
                    this.T311endBlock_Save[i] = byteArray[i + 48];
                }

                // An active delay replaces the count computed above with zero, so this check must
                // stay after that computation.
                if (T311Status_IsDelayActive)
                {
                    this.DataSets_TotalNumber = 0;
                }

                try
                {
                   this.TimeStart = this.getTimeOLD(byteArray.GetRange(25, 7).ToArray());
                }
                catch
                {
                    Tracer.WriteLine("TELID Programming Parameters setBlock 0. TimeStart getTime Exception");
                    Tracer.WriteLine(HEXString.FromByteArray(byteArray.GetRange(25, 7).ToArray(), " "));
                    this.TimeStart = new DateTime();
                }

                // Same minute-or-second decoding as in setBlock_0, here from bytes 21 and 23.
                this.m_T311sampleTime1 = byteArray[21];
                this.m_T311sampleTime2 = byteArray[23];

                if (this.m_T311sampleTime1 != 0x00)
                {
                    this.T311SampleTime = TimeSpan.FromMinutes(m_T311sampleTime1);
                }
                else
                {
                    this.T311SampleTime = TimeSpan.FromSeconds(m_T311sampleTime2);
                }

                if (!this.T311Mode_IsRollOverEnabled)
                {
                    // Without rollover, the end time is start plus capacity datasets times the
                    // sample period. For example, capacity 512, divisor 2 and 10 minutes give 256
                    // × 600 s = 153600 s after start.
                    this.TimeStop = this.TimeStart.AddSeconds(this.GetDatasetNum(this.T311MaxLogBytePointer) * this.T311SampleTime.TotalSeconds);
                }
                else
                {
                    // Rollover has no end time, so 2099-12-31 is used. ToString and toCSVString
                    // then leave the end line out because they require a year below 2099.
                    this.TimeStop = new DateTime(2099, 12, 31);
                }
            }
            else //NEW NFC
            {
                // Product 0x20 has no length check and gets fixed defaults. Bytes 48–63 are still
                // copied, so the input needs at least 64 bytes.
                this.T311MaxLogBytePointer = 0;
                this.DataSets_TotalNumber = 0;
                this.T311_Mode = 0x00;
                this.TimeStart = new DateTime(2000, 1, 1, 00, 00, 00, 000);
                this.m_T311sampleTime1 = 0;

                this.T311endBlock_Save = new byte[16];
                for (int i = 0; i < this.T311endBlock_Save.Length; i++)
                {
                    this.T311endBlock_Save[i] = byteArray[i + 48];
                }
            }
        }

        /// <summary>
        /// Initializes a new instance of the TELIDProgrammingParameters class.
        /// </summary>
        /// <param name="_byteArray">Response data to set</param>
        public TELIDProgrammingParameters(byte[] _byteArray) 
        {
            // Decodes a 128-byte new-layout block through setBlock after giving TELID_Info product
            // and version 0.
            if (this.TELID_Info == null)
            {
                this.TELID_Info = new TELID_PC_VC(0x00, 0x00);
            }
            this.setBlock(_byteArray);
            Tracer.WriteLine("TELID Programming Parameters initialized. NEW TELID");
        }

        /// <summary>
        /// Decodes a 128-byte new-layout block. Any other length, or a byte 2 other than 5, logs a
        /// trace line and throws. Multi-byte counters are big-endian.
        /// </summary>
        public void setBlock(byte[] _byteArray)
        {
            List<byte> byteArray = new List<byte>();
            byteArray.AddRange(_byteArray);

            if (byteArray.Count != 128)
            {
                Tracer.WriteLine(string.Format("Not enough bytes: {0}", byteArray.Count));
                throw new Exception("Array length error");
            }

            if (byteArray[2] != 5)
            {
                Tracer.WriteLine(string.Format("ProgramBlockID Error: {0}", byteArray[2]));
                throw new Exception("ProgramBlockID Error");
            }

            try
            {
                // 7-byte BCD time at offset 3. If decoding fails, TimeStart becomes the default
                // DateTime.
                this.TimeStart = BCD.ArrayToDateTime(byteArray.GetRange(3, 7).ToArray(), true);
            }
            catch
            {
                Tracer.WriteLine("TELID Programming Parameters setBlock 0. TimeStart getTime2 Exception");
                Tracer.WriteLine(HEXString.FromByteArray(byteArray.GetRange(3, 7).ToArray(), " "));
                this.TimeStart = new DateTime();
            }
            this.MeasMode = byteArray[15];

            this.LoggingMode = byteArray[16];

            this.StartMode = byteArray[17];

            // Big-endian pair, e.g. 0x01, 0x2C gives 300.
            this.LogNum_Event = (byteArray[18] * LogMemoryStart) + byteArray[19];

            this.Flags1 = byteArray[20];

            this.LEDSettings = byteArray[30];

            try
            {
                this.TimeProgram = BCD.ArrayToDateTime(byteArray.GetRange(32, 7).ToArray(), true);
            }
            catch
            {
                Tracer.WriteLine("TELID Programming Parameters setBlock 0. TimeProgram getTime2 Exception");
                Tracer.WriteLine(HEXString.FromByteArray(byteArray.GetRange(32, 7).ToArray(), " "));
                this.TimeProgram = new DateTime();
            }

            try
            {
                // A failed stop time falls back to 2099-12-31, not the default DateTime, so the
                // text outputs leave the end line out.
                this.TimeStop = BCD.ArrayToDateTime(byteArray.GetRange(39, 7).ToArray(), true);
            }
            catch
            {
                Tracer.WriteLine("TELID Programming Parameters setBlock 0. TimeStop getTime2 Exception");
                Tracer.WriteLine(HEXString.FromByteArray(byteArray.GetRange(39, 7).ToArray(), " "));
                this.TimeStop = new DateTime(2099, 12, 31);
            }

            this.V_Bat = (byteArray[96] * LogMemoryStart) + byteArray[97];

            this.V_Ref = (byteArray[98] * LogMemoryStart) + byteArray[99];

            // Three bytes big-endian, e.g. 0x00, 0x01, 0x00 gives 256.
            this.Event_DatasetCounter = (uint)(byteArray[100] * 65536) + (uint)byteArray[101] * 256 + (uint)byteArray[102];
            this.Features = byteArray[103];

            this.Memory_TotalSize = (byteArray[104] * LogMemoryStart) + byteArray[105];

            // Also three bytes, at 106–108; in this layout the count is read directly rather than
            // derived from ByteCounter.
            this.DataSets_TotalNumber = (uint)(byteArray[106] * 65536) + (uint)byteArray[107] * 256 + (uint)byteArray[108];

            this.ByteCounter = (byteArray[109] * 65536) + (byteArray[110] * LogMemoryStart) + byteArray[111];

            this.NumberOfStartsTotal = (byteArray[112] * LogMemoryStart) + byteArray[113];

            // Four bytes big-endian, e.g. 0x00, 0x01, 0x00, 0x00 gives 65536.
            this.NumberOfMeasurementsTotal = (uint)(byteArray[114] * 16777216) + (uint)byteArray[115] * 65536 + (uint)byteArray[116] * 256 + (uint)byteArray[117];

            this.NumberOfStartsSampleTimeLess1Min = (byteArray[118] * LogMemoryStart) + byteArray[119];

            this.FWConfig = byteArray[120];

            this.FWIndex = byteArray[121];

            // Only one byte of overrun count in this layout.
            this.MemOverruns = byteArray[122];

            this.Memory_UserStartAddress = (byteArray[123] * LogMemoryStart) + byteArray[124];

            this.Status = (byteArray[125] * LogMemoryStart) + byteArray[126];

            Tracer.WriteLine("TELID Programming Parameters block data Set. NEW TELID");
        }

        /// <summary>
        /// Initializes a new instance of the TELIDProgrammingParameters class.
        /// </summary>
        /// <param name="_byteArray">Response data</param>
        public TELIDProgrammingParameters(byte[] _byteArray, bool _diagnose)
        {
            // Without _diagnose this is the same as the single-argument byte-array constructor.
            if (!_diagnose)
            {
                if (this.TELID_Info == null)
                {
                    this.TELID_Info = new TELID_PC_VC(0x00, 0x00);
                }
                this.setBlock(_byteArray);
                Tracer.WriteLine("TELID Programming Parameters initialized. NEW TELID");
            }
            else
            {
                // Diagnose path: only the length is checked, not the block-ID byte. Only the
                // header fields up to TimeStop are filled, and the counters from bytes 96–126 keep
                // their type defaults.
                List<byte> byteArray = new List<byte>();
                byteArray.AddRange(_byteArray);

                if (byteArray.Count != 128)
                {
                    Tracer.WriteLine(string.Format("Not enough bytes: {0}", byteArray.Count));
                    throw new Exception("Array length error");
                }

                try
                {
                    this.TimeStart = BCD.ArrayToDateTime(byteArray.GetRange(3, 7).ToArray(), true);
                }
                catch
                {
                    Tracer.WriteLine("TELID Programming Parameters setBlock 0. TimeStart getTime2 Exception");
                    Tracer.WriteLine(HEXString.FromByteArray(byteArray.GetRange(3, 7).ToArray(), " "));
                    this.TimeStart = new DateTime();
                }
                this.MeasMode = byteArray[15];

                this.LoggingMode = byteArray[16];

                this.StartMode = byteArray[17];

                this.LogNum_Event = (byteArray[18] * LogMemoryStart) + byteArray[19];

                this.Flags1 = byteArray[20];

                this.LEDSettings = byteArray[30];

                try
                {
                    this.TimeProgram = BCD.ArrayToDateTime(byteArray.GetRange(32, 7).ToArray(), true);
                }
                catch
                {
                    Tracer.WriteLine("TELID Programming Parameters setBlock 0. TimeProgram getTime2 Exception");
                    Tracer.WriteLine(HEXString.FromByteArray(byteArray.GetRange(32, 7).ToArray(), " "));
                    this.TimeProgram = new DateTime();
                }

                try
                {
                    this.TimeStop = BCD.ArrayToDateTime(byteArray.GetRange(39, 7).ToArray(), true);
                }
                catch
                {
                    Tracer.WriteLine("TELID Programming Parameters setBlock 0. TimeStop getTime2 Exception");
                    Tracer.WriteLine(HEXString.FromByteArray(byteArray.GetRange(39, 7).ToArray(), " "));
                    this.TimeStop = new DateTime(2099, 12, 31);
                }
            }
        }

        /// <summary>
        /// Stores the reader ID, then builds the block. The ID reaches the output only in the old
        /// layout, at bytes 39–40, low byte first.
        /// </summary>
        public byte[] ToArray(int _readerID)
        {
            this.T311ReaderID_Read = (uint)_readerID;

            Tracer.WriteLine("TELID Programming Parameters ToArray (with ReaderID) --> Now Calls ToArray");

            return this.ToArray();
        }

        /// <summary>
        /// Encodes the parameters in the layout chosen by TELID_Info. The new layout gives 128
        /// bytes; the old layout gives 64 bytes ending in a CRC16. Either path throws if the final
        /// length is wrong.
        /// </summary>
        public byte[] ToArray()
        {
            List<byte> byteArray = new List<byte>();

           

            // New layout, with the offsets setBlock reads: TimeStart at 3, modes at 15–17,
            // LogNum_Event at 18–19, Flags1 at 20, LEDSettings at 30, times at 32 and 39. The
            // program time written is the current UTC time, not TimeProgram.
            if (this.TELID_Info.IsNewMemoryMap)
            {
                byteArray.Add(0x00);
               
                // ProgrammingBlockID
                byteArray.Add(1);
                byteArray.Add(2);

                // TimeStart
                byteArray.AddRange(BCD.DateTimeToArray(this.TimeStart, true));

                // Unused 10,11
                byteArray.Add(0);
                byteArray.Add(0);

                // Unused 12,13,14
                byteArray.Add(0);
                byteArray.Add(0);
                byteArray.Add(0);

                // MeasMode
                byteArray.Add(this.MeasMode);

                // LoggingMode
                byteArray.Add(this.LoggingMode);

                // StartMode
                byteArray.Add(this.StartMode);

                // LogN_Event
                byteArray.Add((byte)((this.LogNum_Event & 0x0000FF00) >> 8));
                // High byte then low byte, e.g. 300 gives 0x01, 0x2C.
                byteArray.Add((byte)(this.LogNum_Event & 0x000000FF));

                // Flags1
                byteArray.Add(this.Flags1);

                // Unused 21
                byteArray.Add(0);

                // Unused 22,23,24,25,26,27,28,29
                byteArray.Add(0);byteArray.Add(0);byteArray.Add(0);byteArray.Add(0);byteArray.Add(0);byteArray.Add(0);byteArray.Add(0);byteArray.Add(0);

                // LEDSettings
                byteArray.Add(this.LEDSettings);

                // Unused 31
                byteArray.Add(0);

                // TimeProgram
                byteArray.AddRange(BCD.DateTimeToArray(DateTime.UtcNow, true));

                // TimeStop
                byteArray.AddRange(BCD.DateTimeToArray(this.TimeStop, true));

                // Unused 46,47
                byteArray.Add(00);
                byteArray.Add(00);

                // Unused (48, ..., 126)
                for (int i = 48; i <= 126; i++)
                {
                    // Bytes 48–126 are zeros, so every field setBlock reads from 96 upward is
                    // written as zero.
                    byteArray.Add(00);
                }

                // Write prog. Block
                byteArray.Add(0x01);

                // Guards the layout: adding or removing a field changes the count and throws here
                // instead of sending shifted offsets.
                if (byteArray.Count != 128)
                {
                    throw new Exception("ERROR 128Bytes");
                }

            }
            else
            {
                // Old layout: the product code must be in ProductCodeByteArray before anything is
                // encoded.
                if (!this.TELIDValidProductCode(this.TELID_Info.ProductCode_001))
                {
                    throw new Exception("ProductCode Error");
                }

                // Minutes are used when the period has no leftover seconds or exceeds 255 s,
                // capped at 255; otherwise seconds are used. Examples: 10 min gives 10, 0; 90 s
                // gives 0, 90; 330 s gives 0, 0 in seconds? No: 330 s exceeds 255, so it becomes
                // 5.5 minutes, which Convert.ToByte rounds to 6.
                if (this.T311SampleTime.Seconds == 0 || this.T311SampleTime.TotalSeconds > 255)
                {
                    this.m_T311sampleTime1 = Convert.ToByte(Math.Min(this.T311SampleTime.TotalMinutes, byte.MaxValue));
                    this.m_T311sampleTime2 = 0x00;
                }
                else
                {
                    this.m_T311sampleTime1 = 0x00;
                    this.m_T311sampleTime2 = Convert.ToByte(this.T311SampleTime.TotalSeconds);
                }



                if (SupportedTELID.GetTelidEnum(this.TELID_Info) == SupportedTELIDs.T341_1024 || SupportedTELID.GetTelidEnum(this.TELID_Info) == SupportedTELIDs.T343_1024)
                {
                    // Inverse of the setBlock decoding: 512 + 16384 − 256 = 16640 gives 0x00,
                    // 0x41, 0x00.
                    int t = this.T311MaxLogBytePointer + 0x4000 - LogMemoryStart;
                    byteArray.Add(Convert.ToByte((t & 0x00FF0000) >> 16));
                    byteArray.Add(Convert.ToByte((t & 0x0000FF00) >> 8));
                    byteArray.Add(Convert.ToByte(t & 0x000000FF));
                }
                else
                {
                    // Two bytes, big-endian, after adding 0x4000, then a zero byte. For example,
                    // 512 gives 0x42, 0x00, 0x00.
                    byteArray.Add(Convert.ToByte((this.T311MaxLogBytePointer + 0x4000 & 0xFF00) >> 8));
                    byteArray.Add(Convert.ToByte(this.T311MaxLogBytePointer + 0x4000 & 0x00FF));
                    byteArray.Add(0);
                }

                for (int i = 3; i <= 15; i++)
                {
                    byteArray.Add(0x00);
                }

                // Times are written through getArrayFromTime at bytes 16 and 23, the offsets
                // setBlock_0 reads.
                byteArray.AddRange(this.getArrayFromTime(this.TimeProgram));
                byteArray.AddRange(this.getArrayFromTime(this.TimeStart));

                // Only the four settable mode bits are written; the status bits 4–7 are dropped.
                byteArray.Add((byte)(this.T311_Mode & 0x0F));

                // Sample-time bytes go to 31 and 33 with a zero between them, matching setBlock_0.
                byteArray.Add(this.m_T311sampleTime1);
                byteArray.Add(0x00);
                byteArray.Add(this.m_T311sampleTime2);

                for (int i = 34; i <= 36; i++)
                {
                    byteArray.Add(0x00);
                }

                byteArray.Add(Convert.ToByte(this.T311ReaderID_Init & 0x00FF));
                byteArray.Add(Convert.ToByte((this.T311ReaderID_Init & 0xFF00) >> 8));

                byteArray.Add(Convert.ToByte(this.T311ReaderID_Read & 0x00FF));
                byteArray.Add(Convert.ToByte((this.T311ReaderID_Read & 0xFF00) >> 8));

                // The read time at byte 41 is the current UTC time, not T311TimeRead.
                byteArray.AddRange(this.getArrayFromTime(DateTime.UtcNow));

                // The saved tail fills bytes 48–63. Bytes 56, 57 and 59–61 are then cleared, and
                // byte 58 keeps its saved value.
                byteArray.AddRange(this.T311endBlock_Save);
                byteArray[56] = 0x00;
                byteArray[57] = 0x00;

                for (int i = 59; i <= 61; i++)
                {
                    byteArray[i] = 0x00;
                }
                if (byteArray.Count > 62)
                {
                    // Drops the last two tail bytes so the CRC16 over the first 62 bytes takes
                    // their place.
                    byteArray.RemoveRange(62, 2);
                }
                byteArray.AddRange(Checksum.GetCRC16(byteArray.ToArray()));

                // Throws if the tail was not 16 bytes or the time encodings changed length.
                if (byteArray.Count != 64)
                {
                    throw new Exception("ERROR 64Bytes");
                }
            }

            Tracer.WriteLine("TELID Programming Parameters ToArray");
            return byteArray.ToArray();
        }
        
        // Read in binary LSB first data.
        private DateTime getTimeOLD(byte[] _data)
        {
            // swap bytes
            Array.Reverse(_data);

            // The array was reversed in place above, so a caller's own array is changed. The
            // parsers pass fresh copies from GetRange(...).ToArray(). Decoding exceptions reach
            // the callers' catch blocks.
            return BCD.ArrayToDateTime(_data);
        }
        
        // Write in binary LSB first data.
        private byte[] getArrayFromTime(DateTime time)
        {
            List<byte> byteArray = new List<byte>();

            byteArray.AddRange(BCD.DateTimeToArray(time, true));
            // Undoes the reversal that getTimeOLD applies when reading, so an encoded time reads
            // back through getTimeOLD.
            byteArray.Reverse();

            return byteArray.ToArray();
        }

        /// <summary>
        /// Builds one line per value, each made of label, list separator and value, ending in \n.
        /// Times are converted to local time and formatted yyyy-MM-dd HH:mm:ss.
        /// </summary>
        public string toCSVString()
        {
            string returnStr = "";
            // The separator comes from the current UI culture, so the output differs between
            // cultures.
            string separator = CultureInfo.CurrentUICulture.TextInfo.ListSeparator;

            returnStr += this.sStartTime + separator;           returnStr += this.TimeStart.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss"); returnStr += "\n";
            returnStr += this.sProgramTime + separator;         returnStr += this.TimeProgram.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss"); returnStr += "\n";
            // The end time is shown only for years 1901–2098. This hides both the default DateTime
            // and the 2099-12-31 value that stands for no end time.
            if (this.TimeStop.Year > 1900 && this.TimeStop.Year < 2099)
            {
                returnStr += this.sEndTime + separator;         returnStr += this.TimeStop.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss"); returnStr += "\n";
            }
            returnStr += this.sLogsPerEvent + separator;        returnStr += string.Format("{0}", this.LogNum_Event); returnStr += "\n";

            // The logging-mode line appears only for non-NFC tags in the new layout. With both
            // flags set it reads CompressedOut of Limits; with neither it reads Stop Full.
            if (!this.TELID_Info.IsNfcTelid && this.TELID_Info.IsNewMemoryMap)
            {
                returnStr += this.sLoggingMode + separator;
                bool isValidStr = false;
                if (this.IsLoggingCompressedEnabled)
                {
                    returnStr += "Compressed";
                    isValidStr = true;
                }

                if (this.IsLoggingOnlyOverLimitEnabled)
                {
                    returnStr += "Out of Limits";
                    isValidStr = true;
                }

                if (!isValidStr)
                {
                    returnStr += "Stop Full";
                }
                returnStr += "\n";
            }
            Tracer.WriteLine("TELID Programming Parameters toCSVString");
            return returnStr;
        }

        /// <summary>
        /// Converts the parameters to a human-readable form. The returned string can be displayed to a user as information.
        /// </summary>
        /// <returns>A string that represents the current TelidProgrammingParameters object.</returns>
        public override string ToString()
        {
            // Same rows and rules as toCSVString, but with ':' after each label and dates as
            // dd.MM.yyyy HH:mm:ss.
            string returnStr = "";

            returnStr += this.sStartTime + ":";     returnStr += this.TimeStart.ToLocalTime().ToString("dd.MM.yyyy HH:mm:ss"); returnStr += "\n";
            returnStr += this.sProgramTime + ":";   returnStr += this.TimeProgram.ToLocalTime().ToString("dd.MM.yyyy HH:mm:ss"); returnStr += "\n";


            if (this.TimeStop.Year > 1900 && this.TimeStop.Year < 2099)
            {
                returnStr += this.sEndTime + ":";   returnStr += this.TimeStop.ToLocalTime().ToString("dd.MM.yyyy HH:mm:ss"); returnStr += "\n";
            }
            returnStr += this.sLogsPerEvent + ":"; returnStr += string.Format("{0}", this.LogNum_Event); returnStr += "\n";

            if (!this.TELID_Info.IsNfcTelid && this.TELID_Info.IsNewMemoryMap)
            {
                returnStr += this.sLoggingMode + ":";
                bool isValidStr = false;

                if (this.IsLoggingCompressedEnabled)
                {
                    returnStr += "Compressed";
                    isValidStr = true;
                }

                if (this.IsLoggingOnlyOverLimitEnabled)
                {
                    returnStr += "Out of Limits";
                    isValidStr = true;
                }

                if (!isValidStr)
                {
                    returnStr += "Stop Full";
                }
                returnStr += "\n";
            }

            Tracer.WriteLine("TELID Programming Parameters ToString");
            return returnStr;
        }

        /// <summary>
        /// Blocks to read for the logged data: 128-byte blocks in the new layout and 64-byte blocks
        /// in the old layout, rounded up.
        /// </summary>
        public uint getNumberOfDataBlocksToRead()
        {
            if (TELID_Info.IsNewMemoryMap)
            {
               // Two bytes are added to the counter before dividing, e.g. ByteCounter 300 gives
               // ceil(302 / 128) = 3.
               return Convert.ToUInt32(Math.Ceiling((this.ByteCounter + 2) / 128.0));
            }
            else
            {
                if (this.MemOverruns > 0)
                {
                    // After an overrun the whole capacity is read, e.g. 512 gives 8 blocks;
                    // otherwise ByteCounter 200 gives ceil(200 / 64) = 4.
                    return Convert.ToUInt32(Math.Ceiling(this.T311MaxLogBytePointer / 64.0));
                }
                else
                {
                    return Convert.ToUInt32(Math.Ceiling(this.ByteCounter / 64.0));
                }
            }
        }

        /// <summary>
        /// New layout: the log follows the user area and the histogram. Old layout: the result is a
        /// block number counted from LogMemoryStart.
        /// </summary>
        public int getLoggingStartAddress(int _userSize, int _histogramSize)
        {
            if (this.TELID_Info.IsNewMemoryMap)
            {
                return this.Memory_UserStartAddress + _userSize + _histogramSize;
            }
            else
            {
                if (this.MemOverruns > 0)
                {
                    // After an overrun, reading starts at the block holding the write position,
                    // e.g. ByteCounter 200 gives 200 / 64 + 256 = 259. getT311Offset gives the
                    // byte within that block.
                    return (this.ByteCounter / 64) + LogMemoryStart;
                }
                else
                {
                    return LogMemoryStart;
                }
            }



        }

        public int getT311Offset()
        {
            // Byte offset within the 64-byte block from getLoggingStartAddress, e.g. ByteCounter
            // 200 gives 8.
            return this.ByteCounter % 64;
        }

        /// <summary>
        /// Turns a byte count into a dataset count: product 0x50 divides by 8, every other product
        /// by 2, with integer division.
        /// </summary>
        private int GetDatasetNum(int _memPointer)
        {
            if (this.TELID_Info.ProductCode_001 == 0x50)
            {
                return _memPointer / 8;
            }
            else
            {
                return _memPointer / 2;
            }
        }

        /// <summary>
        /// Total time covered by an old-layout log that has wrapped. It counts the full passes plus
        /// the current fill and multiplies by the sample period.
        /// </summary>
        public TimeSpan getOLDMemOverrunSpan(TELID_PC_VC _telid)
        {
            if (this.MemOverruns > 0)
            {
                long datasetNum = 0;
                switch (_telid.ProductCode_001)
                {
                    case 0x11:
                        // Example: 2 overruns, capacity 512 and ByteCounter 100 give (512 + 100) /
                        // 2 = 306 datasets. Products other than 0x11 and 0x50 keep 0 datasets and
                        // so return a zero span.
                        datasetNum = (((this.MemOverruns - 1) * T311MaxLogBytePointer) + this.ByteCounter) / 2;
                        break;
                    case 0x50:
                        datasetNum = (((this.MemOverruns - 1) * this.T311MaxLogBytePointer) + this.ByteCounter) / 8;
                        break;
                }

                // Same priority as the decoding: minutes when the first byte is nonzero, otherwise
                // seconds. For example, 306 datasets at 10 minutes give 3060 minutes.
                if (this.m_T311sampleTime1 != 0)
                {
                    return TimeSpan.FromMinutes(m_T311sampleTime1 * datasetNum);
                }
                else if (this.m_T311sampleTime2 != 0)
                {
                    return TimeSpan.FromSeconds(m_T311sampleTime2 * datasetNum);
                }
            }
            // Reached with no overruns or with both sample-time bytes zero.
            return TimeSpan.FromMilliseconds(0);

        }

        /// <summary>
        /// Gets estimated battery state.
        /// </summary>
        public BatteryState GetBatteryState()
        {
            if (this.TELID_Info.IsNewMemoryMap)
            {
                // Example: V_Ref 3000 and V_Bat 2600 give 400, PERFECT; 650 gives OK; 700 or more
                // gives EMTPY; a negative difference gives PERFECT.
                int diff = V_Ref - V_Bat;

                if (diff < 500)
                {
                    return BatteryState.PERFECT;
                }
                else if (diff < 700)
                {
                    return BatteryState.OK;
                }
                else
                {
                    return BatteryState.EMTPY;
                }
            }
            else // find voltage model
            {
                // Old layout: only the two low bits of the status byte count. 0 is PERFECT, 1 is
                // OK, and 2 or 3 is EMTPY.
                switch((T311StatusError & 3))
                {
                    case 0:
                        return BatteryState.PERFECT;
                    case 1:
                        return BatteryState.OK;
                    default: //case 2,3...
                        return BatteryState.EMTPY;
                }
            }
        }

        /// <summary>
        /// Decodes a temperature from two bytes: bits 4–14 hold a value in steps of 0.125, and bit
        /// 15 marks a negative reading counted down from 256. For example, 0x19, 0x00 gives 0x1900
        /// &gt;&gt; 4 = 400, and 400 × 0.125 = 50.0.
        /// </summary>
        private decimal TELID_MakeFromTemp(byte HiByte, byte LoByte)
        {
            int TempWord = Convert.ToInt16(((HiByte & 0x7F) * LogMemoryStart) + (LoByte & 0xF0)) >> 4;

            if ((HiByte & 0x80) != 0)
            {
                // Negative case: 0xFF, 0xF0 gives 2047, and 2047 × 0.125 = 255.875, so −(256 −
                // 255.875) = −0.125.
                return Convert.ToDecimal(((decimal)LogMemoryStart - (Convert.ToDecimal(TempWord) * Convert.ToDecimal(0.125))) * -1);
            }
            else
            {
                return Convert.ToDecimal(Convert.ToDecimal(TempWord) * Convert.ToDecimal(0.125));
            }
        }

        /// <summary>
        /// Inverse of TELID_MakeFromTemp: returns the 16-bit word whose high and low bytes decode
        /// back to the given temperature. Convert.ToInt16 rounds to the nearest step.
        /// </summary>
        private int TELID_MakeTemp(decimal TempDecimal)
        {
            int retTemp;
            if (TempDecimal >= 0)
            {
                // Example: 50.0 / 0.125 = 400, and 400 << 4 = 0x1900.
                retTemp = Convert.ToInt16(TempDecimal / Convert.ToDecimal(0.125)) << 4;
            }
            else
            {
                // Negative values use a two's-complement step count masked to 16 bits. For
                // example, −0.125 gives 1, then −1, then −16, and 0xFFF0 after masking, which
                // decodes back to −0.125.
                decimal _val = TempDecimal / (-Convert.ToDecimal(0.125));
                int _x = Convert.ToInt16(_val);
                _x = ~_x;
                _x = _x + 1;
                _x = _x << 4;
                _x = _x & 0xFFFF;

                retTemp = _x;
            }
            return retTemp;
        }
    }

}
