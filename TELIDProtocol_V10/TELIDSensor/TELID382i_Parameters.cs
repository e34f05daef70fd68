/*
 * Holds the settings of a TELID382i sensor, where only the event sample time can be changed; the
 * rate code, bandwidth and range are constants. The time is kept as three raw BCD bytes copied
 * from offsets 23 to 25 of a 128-byte block. It is converted to and from TimeSpan only through
 * SampleTime. The constructors validate the block like the TELID382 parser, SetNewParameters
 * changes the time, and ToArray emits a 128-byte write block. The text outputs print only the
 * sample time.
 */
using System;
using System.Collections.Generic;
using TELIDProtocol.Helpers;
using caltatra.DevTools.Converter;

namespace TELIDProtocol.TELIDSensor
{
    public class TELID382i_Parameters : ITELID_Parameters
    {
        /// <summary>
        /// ToArray writes this code as the literal bytes 00 03 at offsets 27 and 28 rather than
        /// reading the constant. The same holds for Bandwith at 29 and Range at 31, so literal and
        /// constant must change together.
        /// </summary>
        public const int Abtastrate = 3;
        public const byte Bandwith = 1;
        //TELID382i Range is 2g
        public const byte Range = 0;
        /// <summary>
        /// Read from byte 127 in every constructor path, including diagnose mode.
        /// </summary>
        public int SensorType { get; private set; }

        /// <summary>
        /// Raw BCD bytes for hours, minutes and seconds. The constructors store them unchecked, and
        /// ToArray writes them back unchanged.
        /// </summary>
        private byte SampleTime_HoursBCD;
        private byte SampleTime_MinutesBCD;
        private byte SampleTime_SecondsBCD;

        /// <summary>
        /// The getter decodes each BCD byte, so 0x01, 0x30 and 0x00 give 01:30:00. The setter
        /// encodes only Hours, Minutes and Seconds, so any Days part is dropped.
        /// </summary>
        public TimeSpan SampleTime
        {
            get
            {
                return new TimeSpan(BCD.ToByte(SampleTime_HoursBCD), BCD.ToByte(SampleTime_MinutesBCD), BCD.ToByte(SampleTime_SecondsBCD));
            }

            private set
            {
                // A negative component makes Convert.ToByte throw. On any exception here, the
                // three fields fall back to 0x00, 0x01 and 0x00, which is one minute.
                try
                {
                    SampleTime_HoursBCD = BCD.FromByte(Convert.ToByte(value.Hours));
                    SampleTime_MinutesBCD = BCD.FromByte(Convert.ToByte(value.Minutes));
                    SampleTime_SecondsBCD = BCD.FromByte(Convert.ToByte(value.Seconds));
                }
                catch
                {
                    SampleTime_HoursBCD = 0;
                    SampleTime_MinutesBCD = 0x01;
                    SampleTime_SecondsBCD = 0x00;
                }
            }
        }

        private readonly string sSampleTime = "Sample Time (hh:mm:ss)";

        /// <summary>
        /// Throws IndexOutOfRangeException for any length other than 128, and a plain Exception if
        /// bytes 0 to 2 are not 00 06 06. The exception text names TELID382_Parameters.
        /// </summary>
        public TELID382i_Parameters(byte[] _readArray)
        {
            if ((_readArray.Length != 128))
            {
                caltatra.DevTools.Tracer.WriteLine(string.Format("Initialize array wrong length: {0}", _readArray.Length));
                throw new IndexOutOfRangeException("TELID382_Parameters byte array length");
            }

            caltatra.DevTools.Tracer.WriteLine(string.Format(
                "First Bytes: {0:X}, {1:X}, {2:X}. Expected 00 06 06",
                _readArray[0], _readArray[1], _readArray[2]));

            if (_readArray[0] != 0x00) { throw new Exception("Error block ID"); }
            if (_readArray[1] != 0x06) { throw new Exception("Error block ID"); }
            if (_readArray[2] != 0x06) { throw new Exception("Error block ID"); }
            SampleTime_HoursBCD = _readArray[23];
            SampleTime_MinutesBCD = _readArray[24];
            SampleTime_SecondsBCD = _readArray[25];

            SensorType = _readArray[127];

            caltatra.DevTools.Tracer.WriteLine("TELID 382i Sensor parameters initialized");
        }

        /// <summary>
        /// With _diagnose true, only the length is checked, and the header is neither traced nor
        /// validated. Otherwise it works like the one-argument constructor.
        /// </summary>
        public TELID382i_Parameters(byte[] _readArray, bool _diagnose)
        {
            if (_diagnose)
            {
                if ((_readArray.Length != 128))
                {
                    caltatra.DevTools.Tracer.WriteLine(string.Format("Initialize array wrong length: {0}", _readArray.Length));
                    throw new IndexOutOfRangeException("TELID382_Parameters byte array length");
                }

                SampleTime_HoursBCD = _readArray[23];
                SampleTime_MinutesBCD = _readArray[24];
                SampleTime_SecondsBCD = _readArray[25];

                SensorType = _readArray[127];

                caltatra.DevTools.Tracer.WriteLine("TELID 382i Sensor parameters initialized");
            }
            else
            {
                if ((_readArray.Length != 128))
                {
                    caltatra.DevTools.Tracer.WriteLine(string.Format("Initialize array wrong length: {0}", _readArray.Length));
                    throw new IndexOutOfRangeException("TELID382_Parameters byte array length");
                }

                caltatra.DevTools.Tracer.WriteLine(string.Format(
                    "First Bytes: {0:X}, {1:X}, {2:X}. Expected 00 06 06",
                    _readArray[0], _readArray[1], _readArray[2]));

                if (_readArray[0] != 0x00) { throw new Exception("Error block ID"); }
                if (_readArray[1] != 0x06) { throw new Exception("Error block ID"); }
                if (_readArray[2] != 0x06) { throw new Exception("Error block ID"); }
                SampleTime_HoursBCD = _readArray[23];
                SampleTime_MinutesBCD = _readArray[24];
                SampleTime_SecondsBCD = _readArray[25];

                SensorType = _readArray[127];

                caltatra.DevTools.Tracer.WriteLine("TELID 382i Sensor parameters initialized");
            }
        }

        /// <summary>
        /// The TimeSpan constructor carries overflow, so 0, 0, 90 becomes 00:01:30. A negative
        /// result such as 0, 0, -5 makes the setter fall back to one minute.
        /// </summary>
        public void SetNewParameters(int _sampleTimeHours, int _sampleTimeMinutes, int _sampleTimeSeconds)
        {
            SampleTime = new TimeSpan(_sampleTimeHours, _sampleTimeMinutes, _sampleTimeSeconds);
        }

        /// <summary>
        /// Builds the write block: header 00 02 03, zeros up to 22, the stored BCD time at 23 to
        /// 25, bytes 28 and 29 set to 03 and 01, and zeros elsewhere through 127.
        /// </summary>
        public byte[] ToArray()
        {
            // Daten für den Schreibbefehl
            List<byte> data = new List<byte>() { 0x00, 0x02, 0x03 };

            // 3 bis 15
            for (int i = 3; i <= 15; i++)
                data.Add(0x00);

            // 16 frei
            for (int i = 16; i <= 22; i++)
                data.Add(0x00);

            //23 24 25 Sample Time
            data.Add(SampleTime_HoursBCD);
            data.Add(SampleTime_MinutesBCD);
            data.Add(SampleTime_SecondsBCD);

            //26
            data.Add(0x00);

            //27
            data.Add(0x00);
            //28
            data.Add(0x03);

            //29
            data.Add(0x01);

            // 30
            data.Add(0x00);

            // 31 Range
            data.Add(0x00);
            // 32 bis 127
            for (int i = 32; i <= 127; i++)
                data.Add(0x00);

            // Throws if the appended pieces ever stop adding up to the 128 bytes the parser
            // requires.
            if (data.Count != 128)
            {
                throw new Exception("Not enough bytes in ToArray!");
            }

            caltatra.DevTools.Tracer.WriteLine("TELID 382i Sensor parameters ToArray");

            return data.ToArray();
        }

        public string ToCSVString(string _listSeparator)
        {
            string s = "";

            // EventSampleTime
            s += StringHelper.GetCsvFieldText(sSampleTime, _listSeparator) + _listSeparator;
            // Uses SampleTime, so the output is the decoded hh:mm:ss rather than the raw BCD
            // bytes.
            s += StringHelper.GetCsvFieldText(string.Format("{0}", SampleTime), _listSeparator);
            s += Environment.NewLine;

            caltatra.DevTools.Tracer.WriteLine("TELID 382i Sensor parameters toCSVString");

            return s;
        }

        public override string ToString()
        {
            string s = "";

            // EventSampleTime
            s += sSampleTime + ": ";
            s += string.Format("{0}", SampleTime);
            s += Environment.NewLine;

            caltatra.DevTools.Tracer.WriteLine("TELID 382i Sensor parameters ToString");

            return s;
        }
    }
}
