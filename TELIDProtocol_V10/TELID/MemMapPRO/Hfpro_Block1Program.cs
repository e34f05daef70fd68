using System;
using System.Collections.Generic;
using caltatra.DevTools.Converter;
using caltatra.DevTools;

namespace TELIDProtocol.TELID.MemMapPRO
{
    /// <summary>
    /// Program block of a TELID.pro, parsed from one 128-byte read; the raw bytes are kept so
    /// ToArray can write the block back with only the logging mode changed.
    /// </summary>
    public class Hfpro_Block1Program
    {
        private readonly byte[] m_ByteArray;
        public byte MeasMode;
        public byte LoggingMode;
        public byte StartMode;
        public int LogNum_Event;
        public byte Flags1;
        public byte LEDSettings;

        /// <summary>
        /// ProgrammingTime is only present when reading via Sonde! 0xFF.FF.FF.FF.FF.FF
        /// </summary>
        public DateTime TimeStart { get; private set; }
        /// <summary>
        /// ProgrammingTime is only present when reading via Sonde! 0xFF.FF.FF.FF.FF.FF
        /// </summary>
        public DateTime TimeProgram { get; private set; }
        /// <summary>
        /// ProgrammingTime is only present when reading via Sonde! 0xFF.FF.FF.FF.FF.FF
        /// </summary>
        public DateTime TimeStop { get; private set; }
        /// <summary>
        /// Measurement starts by pressing the "GO" button. Measurement stops when circular memory is full
        /// </summary>
        public bool IsRunEnabled
        {
            get { return (MeasMode & 0b0000_0001) != 0; }
            // The bit setters change only their own bit; the cast is needed because ~ turns the
            // mask into an int.
            set { if (value) MeasMode |= 0b0000_0001; else MeasMode = (byte)(MeasMode & ~0b0000_0001); }
        }
        /// <summary>
        /// Enables (true) or disables (false) Rollover mode for measurements, can be combined with Run/ Sleep mode
        /// </summary>
        public bool IsRollOverEnabled
        {
            get { return (MeasMode & 0b0000_0010) != 0; }
            set { if (value) MeasMode |= 0b0000_0010; else MeasMode = (byte)(MeasMode & ~0b0000_0010); }
        }
        /// <summary>
        /// Enables or disables continuous measurements. For histograms this bit must be set to "1".
        /// </summary>
        public bool IsLoggingContinuousEnabled
        {
            get { return (LoggingMode & 0b0000_0001) != 0; }
            set { if (value) LoggingMode |= 0b0000_0001; else LoggingMode = (byte)(LoggingMode & ~0b0000_0001); }
        }
        public bool IsLoggingEventEnabled
        {
            get { return (LoggingMode & 0b0000_0010) != 0; }
            set { if (value) LoggingMode |= 0b0000_0010; else LoggingMode = (byte)(LoggingMode & ~0b0000_0010); }
        }
        public bool IsLoggingCompressedEnabled
        {
            get { return (LoggingMode & 0b0000_0100) != 0; }
            set { if (value) LoggingMode |= 0b0000_0100; else LoggingMode = (byte)(LoggingMode & ~0b0000_0100); }
        }
        public bool IsLoggingOnlyOverLimitEnabled
        {
            get { return (LoggingMode & 0b0000_1000) != 0; }
            set { if (value) LoggingMode |= 0b0000_1000; else LoggingMode = (byte)(LoggingMode & ~0b0000_1000); }
        }

        public Hfpro_Block1Program(byte[] _readData)
        {
            m_ByteArray = _readData;
            List<byte> data = new List<byte>();
            data.AddRange(_readData);

            // The block must be exactly 128 bytes, checked before any index is read.
            if (data.Count != 128) { Tracer.WriteLine(string.Format("Not enough bytes: {0}", data.Count)); throw new Exception("Array length error"); }

            // Byte 2 must be 0x02, so any other block is rejected before a field is set.
            if (data[2] != 0x02) { Tracer.WriteLine(string.Format("ProgramBlockID Error: {0}", data[2])); throw new Exception("ProgramBlockID Error"); }

            try
            {
                // The times are 7 BCD bytes each at offsets 3, 32 and 39; one that does not decode
                // is traced in hex and replaced, so a bad time never stops the block from loading.
                TimeStart = BCD.ArrayToDateTime(data.GetRange(3, /* Length */ 7).ToArray(), true);
            }
            catch
            {
                Tracer.WriteLine("TELID Programming Parameters setBlock 0. TimeStart getTime2 Exception");
                Tracer.WriteLine(HEXString.FromByteArray(data.GetRange(3, /* Length */ 7).ToArray(), " "));
                TimeStart = new DateTime();
            }

            // LoggingMode must stay at offset 16, because ToArray writes it back there.
            this.MeasMode = data[15];       // Bit #, State, Description: 0b, 1/0, RUN/SLEEP; 1b, 1/0, RLOVR; 2b, 1/0, HIST; 3b, 1/0, BROWN-out; 4b, 1/0, Use End time; 5b, 1/0, Use Start time; 

            this.LoggingMode = data[16];    // Bit #, State, Description: 0b, 1/0, Logging-Continuous; 1b, 1/0, Event-controlled; 2b, 1/0, compression ON/OFF; 3b, 1/0, Out of Limits   

            this.StartMode = data[17];      // Use bit 0x01 for Time-Start and 0x00 Immediate start
            // 16-bit big-endian from bytes 18..19, e.g. 01 2C gives 300.
            this.LogNum_Event = data[18] * 0x100 + data[19];    // 00xx - 0Fxx Manual, xx00 - xxEx defines event-based logging mode is activated with interval xx sec.
            this.Flags1 = data[20];         // Bit #, State, Description: 0b, 1/0, 50+60Hz; 1b, 1/0, ADXL EXT Trigger; 2b, 1/0, ADXL 100g; 3b, 1/0, Shake(S3); 4b, 1/0, X_angle; 5b, 1/0, Y_angle; 6b, 1/0, Z_Angle; 
            this.LEDSettings = data[30];    // Bit #, State, Description: 0b, 1/0, LED Settings
            
            try
            {
                TimeProgram = BCD.ArrayToDateTime(data.GetRange(32, /* Length */ 7).ToArray(), true);
            }
            catch
            {
                Tracer.WriteLine("TELID Programming Parameters setBlock 0. TimeProgram getTime2 Exception");
                Tracer.WriteLine(HEXString.FromByteArray(data.GetRange(32, /* Length */ 7).ToArray(), " "));
                TimeProgram = new DateTime();
            }
            try
            {
                TimeStop = BCD.ArrayToDateTime(data.GetRange(39, /* Length */ 7).ToArray(), true);
            }
            catch
            {
                Tracer.WriteLine("TELID Programming Parameters setBlock 0. TimeStop getTime2 Exception");
                Tracer.WriteLine(HEXString.FromByteArray(data.GetRange(39, /* Length */ 7).ToArray(), " "));
                // A stop time that does not decode falls back to this end-of-century value, not to
                // the default the start and program times get.
                TimeStop = new DateTime(2099, 12, 31, 0, 0, 0);
            }
        }

        /// <summary>
        /// Sets the logging modes of a new programming.
        /// </summary>
        public void SetProgramParameters(bool _compressModeEnabled, bool _outOfLimitModeEnabled)
        {
            // Only the compressed and out-of-limit bits change; the continuous and event bits keep
            // the values read from the block.
            IsLoggingCompressedEnabled = _compressModeEnabled;
            IsLoggingOnlyOverLimitEnabled = _outOfLimitModeEnabled;
        }

        /// <summary>
        /// The 128 bytes of the block as read, with the logging mode set.
        /// </summary>
        public byte[] ToArray()
        {
            // Clone so the read array is left as it was; only byte 16 is replaced, so changes to
            // the other public fields are not in the output.
            byte[] dataOut = (byte[])m_ByteArray.Clone();
            dataOut[16] = LoggingMode;
            Tracer.WriteLine("TELIDpro Program Parameters ToArray");
            return dataOut;
        }
    }
}
