/*
 * Decodes a 64-byte status block of a TELID tag into logging state. The constructor reads the
 * log-size pointer, the mode/status byte, battery bits, the current byte counter and the overrun
 * count. It also reads the start time, the FWConfig and FWIndex bytes and a 16-byte tail copy,
 * then builds type-specific sensor parameters. From these it derives the dataset count, the stop
 * time and the time span covered by overruns. The computed properties turn the counter into how
 * many 64-byte blocks to read, the block to start at and the offset within it. They switch to a
 * wrap-around layout once MemOverruns is above zero.
 */
using caltatra.DevTools;
using System;
using System.Collections.Generic;
using System.Linq;
using TELIDProtocol.TELID.Helpers;
using TELIDProtocol.TELIDSensor;

namespace TELIDProtocol.TELID.MemMapHf001v1
{
    public class Hf001v1_BlockFEStatus
    {
        /// <summary>
        /// Added to a block index in LoggingStartAddress, and returned unchanged as the start
        /// address when there was no overrun.
        /// </summary>
        public const int LogMemoryStart = 0x0100;
        public byte ModeByte;
        /// <summary>
        /// Holds byte 20; only its two low bits are read, by BatteryState.
        /// </summary>
        public UInt32 StatusErrorByte;
        /// <summary>
        /// Byte 18 when roll-over is enabled, otherwise forced to 0. Every layout-dependent
        /// property switches on whether this is above zero.
        /// </summary>
        public UInt32 MemOverruns;
        public byte FWConfig;
        public byte FWIndex;
        /// <summary>
        /// Copy of bytes 48–63 of the status block.
        /// </summary>
        public byte[] T311endBlock_Save;

        public int MaxLogBytePointer { get; private set; }
        public int ByteCounter { get; private set; }
        public UInt32 DataSets_TotalNumber { get; private set; }
        public DateTime TimeStart { get; private set; }
        public DateTime TimeStop { get; private set; }
        public TimeSpan SampleTime { get { return SensorParameters.SampleTime; } }
        public ITELID_Parameters SensorParameters { get; private set; }
        public TimeSpan MemOverrunSpan { get; private set; }

        /// <summary>
        /// Bits 0–3 of ModeByte are settable flags; setting or clearing one leaves the other bits
        /// unchanged.
        /// </summary>
        public bool Mode_IsRunEnabled
        {
            get
            {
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

        /// <summary>
        /// Bits 4–7 are read-only status bits taken from the tag.
        /// </summary>
        public bool Status_IsOutOfLimits { get { return (this.ModeByte & 0x10) != 0; } }
        public bool Status_IsGoBit { get { return (this.ModeByte & 0x20) != 0; } }
        public bool Status_IsDelayActive { get { return (this.ModeByte & 0x40) != 0; } }
        public bool Status_IsEndMemFull { get { return (this.ModeByte & 0x80) != 0; } }

        /// <summary>
        /// True only while run is enabled and the memory-full bit is clear.
        /// </summary>
        public bool IsLogging
        {
            get
            {
                return Mode_IsRunEnabled && !Status_IsEndMemFull;
            }
        }

        /// <summary>
        /// Uses the two low bits of StatusErrorByte: 0 is PERFECT, 1 is OK, and both 2 and 3 are
        /// EMTPY.
        /// </summary>
        public BatteryState BatteryState
        {
            get
            {
                switch (this.StatusErrorByte & 0x0003)
                {
                    case 0x00: return BatteryState.PERFECT;
                    case 0x01: return BatteryState.OK;
                    case 0x02:
                    case 0x03:
                    default:
                        return BatteryState.EMTPY;
                }

            }
        }

        /// <summary>
        /// Rounds up to whole 64-byte blocks, using the full pointer after an overrun and the byte
        /// counter otherwise. E.g. ByteCounter 100 gives 2, and 0 gives 0.
        /// </summary>
        public UInt32 NumberOfDataBlocksToRead
        {
            get
            {
                if (this.MemOverruns > 0)
                {
                    return Convert.ToUInt32(Math.Ceiling((double)(this.MaxLogBytePointer) / 64f));
                }
                else
                {
                    return Convert.ToUInt32(Math.Ceiling((double)(this.ByteCounter) / 64f));
                }
            }
        }

        /// <summary>
        /// After an overrun this returns the block index holding ByteCounter plus LogMemoryStart,
        /// e.g. ByteCounter 1000 gives 1000 / 64 = 15, plus 0x100 = 271.
        /// </summary>
        public int LoggingStartAddress
        {
            get
            {
                if (this.MemOverruns > 0)
                {
                    return (this.ByteCounter / 64) + LogMemoryStart;
                }
                else
                {
                    return LogMemoryStart;
                }
            }
        }
        /// <summary>
        /// Position of ByteCounter inside its 64-byte block after an overrun, e.g. 1000 % 64 = 40;
        /// 0 otherwise.
        /// </summary>
        public int MemOffset
        {
            get
            {
                if (this.MemOverruns > 0)
                {
                    return (this.ByteCounter % 64);
                }
                else
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// Unlike block 0, the length check applies to every type and throws a plain Exception when
        /// the array is not 64 bytes. Field decoding must come before the time calculations, since
        /// IsLogging reads ModeByte and SampleTime reads SensorParameters.
        /// </summary>
        public Hf001v1_BlockFEStatus(byte[] _readData, TelidInfo _telidInfo, TELID311CalibrationDataset _calibration, TELID311_pt1000_Initialization _pt1000Init = null)
        {
            List<byte> readData = new List<byte>();
            readData.AddRange(_readData);

            if (readData.Count != 64)
            {
                Tracer.WriteLine(string.Format("Not enough bytes: {0}", readData.Count));
                throw new Exception("Array length error");
            }

            switch (_telidInfo.EnumType)
            {
                case SupportedTELIDConstants.SupportedTELID_Enum.T341_1024:
                case SupportedTELIDConstants.SupportedTELID_Enum.T343_1024:
                    // Same decoding as block 0. The 1024 types use a 24-bit big-endian value minus
                    // 0x4000 plus 0x100; other types use a 16-bit big-endian value minus 0x4000.
                    MaxLogBytePointer = (readData[0] * 0x10000) + (readData[1] * 0x100) + readData[2];
                    MaxLogBytePointer -= 0x4000;
                    MaxLogBytePointer += 0x100;
                    break;
                default:
                    MaxLogBytePointer = (readData[0] * 0x100) + readData[1] - 0x4000;
                    break;
            }
            ModeByte = readData[19];
            StatusErrorByte = readData[20];
            switch (_telidInfo.EnumType)
            {
                case SupportedTELIDConstants.SupportedTELID_Enum.T341_1024:
                case SupportedTELIDConstants.SupportedTELID_Enum.T343_1024:
                    // The 1024 types read a 24-bit counter from bytes 37–39 and subtract only
                    // 0x4000; other types use bytes 16–17. E.g. 00 43 E8 gives 0x43E8 - 0x4000 =
                    // 1000.
                    ByteCounter = (readData[37] * 0x10000) + (readData[38] * 0x100) + readData[39] - 0x4000;
                    break;
                default:
                    ByteCounter = (readData[16] * 0x100) + readData[17] - 0x4000;
                    break;
            }

            // The overrun count is taken from byte 18 only when roll-over is enabled. Once it is
            // above zero, datasets are counted from MaxLogBytePointer instead of ByteCounter.
            if (Mode_IsRollOverEnabled)
            {
                this.MemOverruns = readData[18];
                if (MemOverruns > 0)
                {
                    DataSets_TotalNumber = (UInt32)GetDatasetCount(_telidInfo, MaxLogBytePointer);
                }
                else
                {
                    DataSets_TotalNumber = (UInt32)GetDatasetCount(_telidInfo, ByteCounter);
                }
            }
            else
            {
                this.MemOverruns = 0x00;
                DataSets_TotalNumber = (UInt32)GetDatasetCount(_telidInfo, ByteCounter);
            }

            FWConfig = readData[60];
            FWIndex = readData[61];

            this.T311endBlock_Save = new byte[16];
            int ind;
            for (ind = 0; ind < this.T311endBlock_Save.Length; ind++)
            {
                this.T311endBlock_Save[ind] = readData[ind + 48];
            }


            // While the delay bit is set, the dataset count is reported as 0, overriding the value
            // computed above.
            if (Status_IsDelayActive) this.DataSets_TotalNumber = 0;


            // On a decode failure the bytes are traced and TimeStart becomes default(DateTime).
            try { this.TimeStart = TimeConvert.ArrayReversedToDateTime(readData.GetRange(25, 7).ToArray()); }
            catch
            {
                caltatra.DevTools.Tracer.WriteLine("TELID Programming Parameters setBlock 0. TimeStart getTime Exception");
                caltatra.DevTools.Tracer.WriteLine(caltatra.DevTools.Converter.HEXString.FromByteArray(readData.GetRange(25, 7).ToArray(), " "));
                TimeStart = default(DateTime);
            }

            // Must come before the TimeStop and MemOverrunSpan steps, which read SampleTime from
            // these parameters.
            this.SensorParameters = GetSensorParameters(_readData, _telidInfo, _calibration, _pt1000Init);
            // Without roll-over, a logging tag's stop time is start + full-capacity datasets ×
            // sample time; a stopped tag uses the recorded datasets instead. E.g. 8192 datasets at
            // 60 s add 491520 s. With roll-over the stop time is a fixed far-future date.
            if (!Mode_IsRollOverEnabled)
            {
                if (IsLogging)
                {
                    this.TimeStop = this.TimeStart.AddSeconds(GetDatasetCount(_telidInfo, MaxLogBytePointer) * SampleTime.TotalSeconds);
                }
                else
                {
                    this.TimeStop = this.TimeStart.AddSeconds(GetDatasetCount(_telidInfo, ByteCounter) * SampleTime.TotalSeconds);
                }
            }
            else
            {
                this.TimeStop = new DateTime(2099, 12, 31);
            }


            // The span is ((overruns - 1) × pointer + counter) divided by a PcText-dependent
            // divisor, times the sample time. E.g. "11" with 2 overruns, pointer 16384 and counter
            // 1000 gives (16384 + 1000) / 2 = 8692 samples. Any other PcText leaves l at 0, so the
            // span is zero.
            if (MemOverruns > 0)
            {
                long l = 0;
                switch (_telidInfo.PcText)
                {
                    case "11":
                        l = ((long)(MemOverruns - 1) * MaxLogBytePointer + ByteCounter) / 2;
                        break;
                    case "50":
                        l = ((long)(MemOverruns - 1) * MaxLogBytePointer + ByteCounter) / 8;
                        break;
                }
                this.MemOverrunSpan = TimeSpan.FromSeconds(this.SampleTime.TotalSeconds * l);
            }
            else MemOverrunSpan = TimeSpan.FromMilliseconds(0);
        }


        /// <summary>
        /// Divides by 8 when PcText is "50" and by 2 for every other value, e.g. 1000 gives 125 or
        /// 500.
        /// </summary>
        private int GetDatasetCount(TelidInfo _telidInfo, int _memPointer)
        {
            switch (_telidInfo.PcText)
            {
                case "50":
                    return _memPointer / 8;

                default:
                    return _memPointer / 2;
            }
        }

        /// <summary>
        /// Same type dispatch as block 0, but it decodes through the Initialize_FE methods from
        /// this block's raw array. Unsupported types throw ArgumentException.
        /// </summary>
        private ITELID_Parameters GetSensorParameters(byte[] _readData, TelidInfo _telidInfo, TELID311CalibrationDataset _calibration, TELID311_pt1000_Initialization _pt1000Init = null)
        {
            switch (_telidInfo.EnumType)
            {
                case SupportedTELIDConstants.SupportedTELID_Enum.T311:
                case SupportedTELIDConstants.SupportedTELID_Enum.T311_ac:
                case SupportedTELIDConstants.SupportedTELID_Enum.T311_ext:
                case SupportedTELIDConstants.SupportedTELID_Enum.Tempin:
                    return TELID311_Parameters.Initialize_FE(_calibration, _readData);

                case SupportedTELIDConstants.SupportedTELID_Enum.T311_ace:
                    return TELID311_pt1000_Parameters.Initialize_FE(_pt1000Init, _calibration, _readData);

                case SupportedTELIDConstants.SupportedTELID_Enum.T314_ac:
                    return TELID310ac_Parameters.Initialize_FE(_calibration, _readData);

                case SupportedTELIDConstants.SupportedTELID_Enum.T311_ac2:
                case SupportedTELIDConstants.SupportedTELID_Enum.T314_ac2:
                    return TELID310ac2_Parameters.Initialize_FE(_calibration, _readData);

                case SupportedTELIDConstants.SupportedTELID_Enum.T341_256:
                case SupportedTELIDConstants.SupportedTELID_Enum.T341_512:
                case SupportedTELIDConstants.SupportedTELID_Enum.T341_1024:
                    return TELID341_Parameters.Initialize_FE(_readData);

                case SupportedTELIDConstants.SupportedTELID_Enum.T343:
                case SupportedTELIDConstants.SupportedTELID_Enum.T343_1024:
                    return TELID343_Parameters.Initialize_FE(_readData);

                default:
                    throw new ArgumentException("not supported TELID");
            }

        }

    }

}
