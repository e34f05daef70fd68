/*
 * Holds the settings of a TELID 382 sensor. The constructors decode a 128-byte block read from the
 * device into properties, checking its length and, outside diagnose mode, the leading bytes 00 06
 * 06. SetNewParameters replaces the settings, and ToArray encodes them into a new block that
 * starts with 00 02 03. ToCSVString and ToString turn the stored codes for rate, range and
 * bandwidth into Hz and g only when formatting; codes outside their tables produce zero or empty
 * values.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using TELIDProtocol.Helpers;
using caltatra.DevTools.Converter;

namespace TELIDProtocol.TELIDSensor
{
    public class TELID382_Parameters : ITELID_Parameters
    {
        /// <summary>
        /// Decoded from the BCD bytes 23 to 25, or built from hours, minutes and seconds in
        /// SetNewParameters, and written back to the same offsets by ToArray.
        /// </summary>
        public TimeSpan EventSampleTime { get; private set; }

        /// <summary>
        /// A 16-bit big-endian code from byte 27 (high) and byte 28 (low), so bytes 00 03 give 3.
        /// Only codes 0 to 5 are known to SampleTime and the formatters.
        /// </summary>
        public int Abtastrate { get; private set; }
        public Byte Bandwith { get; private set; }
        public Byte Range { get; private set; }

        /// <summary>
        /// Read from the last byte, 127. SetNewParameters never changes it, and ToArray writes zero
        /// at that offset instead of it.
        /// </summary>
        public int SensorType { get; private set; }
        /// <summary>
        /// The period for each rate code: it halves from 80 ms at code 0 to 2.5 ms at code 5, the
        /// inverse of the 12.5 to 400 Hz used in the formatters. For example, code 3 gives 10 ms,
        /// which is 1/100 Hz. Any other code gives TimeSpan.Zero.
        /// </summary>
        public TimeSpan SampleTime
        {
            get
            {
                double sampletime = 0;
                switch (Abtastrate)
                {
                    case 0: sampletime = 80; break;
                    case 1: sampletime = 40; break;
                    case 2: sampletime = 20; break;
                    case 3: sampletime = 10; break;
                    case 4: sampletime = 5; break;
                    case 5: sampletime = 2.5; break;
                }

                return TimeSpan.FromMilliseconds(sampletime);
            }
        }

        /// <summary>
        /// Row labels: the first CSV column in ToCSVString and the text before ": " in ToString.
        /// </summary>
        private readonly string sSampleTime = "Sample Time (hh:mm:ss)";
        private readonly string sSampleRate = "Sample rate";
        private readonly string sRange = "Range";
        private readonly string sBandwith = "Bandwith";


        /// <summary>
        /// Rejects any length other than 128 with IndexOutOfRangeException after tracing it. A
        /// wrong header byte 0, 1 or 2 throws a plain Exception before any property is set.
        /// </summary>
        public TELID382_Parameters(byte[] _readArray)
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
            // The BCD helper converts the three bytes in the order they are stored.
            EventSampleTime = BCD.ArrayToTimeSpan(new byte[] { _readArray[23], _readArray[24], _readArray[25] });
            // Example: byte 27 = 0x01 and byte 28 = 0x02 give 1 * 256 + 2 = 258, which no
            // formatter table knows.
            Abtastrate = _readArray[27] * 256 + _readArray[28];
            Bandwith = _readArray[29];
            Range = _readArray[31];

            SensorType = _readArray[127];

            caltatra.DevTools.Tracer.WriteLine("TELID 382 Sensor parameters initialized");
        }

        /// <summary>
        /// With _diagnose true, only the length is checked; the header bytes are neither traced nor
        /// validated. With false, it behaves exactly like the single-argument constructor.
        /// </summary>
        public TELID382_Parameters(byte[] _readArray, bool _diagnose)
        {
            if (_diagnose)
            {
                if ((_readArray.Length != 128))
                {
                    caltatra.DevTools.Tracer.WriteLine(string.Format("Initialize array wrong length: {0}", _readArray.Length));
                    throw new IndexOutOfRangeException("TELID382_Parameters byte array length");
                }

                EventSampleTime = BCD.ArrayToTimeSpan(new byte[] { _readArray[23], _readArray[24], _readArray[25] });
                Abtastrate = _readArray[27] * 256 + _readArray[28];
                Bandwith = _readArray[29];
                Range = _readArray[31];

                SensorType = _readArray[127];

                caltatra.DevTools.Tracer.WriteLine("TELID 382 Sensor parameters initialized");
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
                EventSampleTime = BCD.ArrayToTimeSpan(new byte[] { _readArray[23], _readArray[24], _readArray[25] });
                Abtastrate = _readArray[27] * 256 + _readArray[28];
                Bandwith = _readArray[29];
                Range = _readArray[31];

                SensorType = _readArray[127];

                caltatra.DevTools.Tracer.WriteLine("TELID 382 Sensor parameters initialized");
            }
        }

        /// <summary>
        /// Stores the values without range checks, so unknown codes show up later as zero or empty
        /// output. The TimeSpan constructor normalises overflowing parts: 0 hours, 90 minutes and 0
        /// seconds give 01:30:00.
        /// </summary>
        public void SetNewParameters(int _sampleRate, Byte _range, Byte _bandwith, int _sampleTimeHours, int _sampleTimeMinutes, int _sampleTimeSeconds)
        {
            Abtastrate = _sampleRate;
            Range = _range;
            Bandwith = _bandwith;
            EventSampleTime = new TimeSpan(_sampleTimeHours, _sampleTimeMinutes, _sampleTimeSeconds);
        }

        /// <summary>
        /// byte-wise like in interface specification
        /// </summary>
        /// <returns></returns>
        public byte[] ToArray()
        {
            // Daten für den Schreibbefehl
            List<byte> Data = new List<byte>() { 0x00, 0x02, 0x03 };

            // 3 bis 22
            for (int i = 3; i <= 22; i++)
                Data.Add(0x00);

            //23 24 25 Sample Time
            Data.AddRange(BCD.TimeSpanToArray(EventSampleTime));

            //26
            Data.Add(0x00);

            //27
            Data.Add((byte)((Abtastrate & 0xFF00) >> 8));
            //28
            Data.Add((byte)(Abtastrate & 0xFF));

            //29
            Data.Add(Bandwith);

            // 30
            Data.Add(0x00);

            // 31
            Data.Add(Range);

            // 32 bis 127
            for (int i = 32; i <= 127; i++)
                Data.Add(0x00);

            // The list holds 3 header bytes, 20 zeros, the sample time bytes, and then bytes 26 to
            // 127. The offsets in the comments are correct only if BCD.TimeSpanToArray returns
            // exactly three bytes. The header 00 02 03 fails the 00 06 06 check, so only the
            // diagnose constructor accepts this array back.
            caltatra.DevTools.Tracer.WriteLine("TELID 382 Sensor parameters ToArray");

            return Data.ToArray();
        }

        /// <summary>
        /// Builds four rows: label, separator, value, plus a unit column for rate, range and
        /// bandwidth. Each row ends with Environment.NewLine.
        /// </summary>
        public string ToCSVString(string _listSeparator)
        {
            string s = "";

            // EventSampleTime
            s += StringHelper.GetCsvFieldText(sSampleTime, _listSeparator) + _listSeparator;
            s += StringHelper.GetCsvFieldText(string.Format("{0}", EventSampleTime), _listSeparator);

            s += Environment.NewLine;


            // Samperate
            s += StringHelper.GetCsvFieldText(sSampleRate, _listSeparator) + _listSeparator;

            // Known after the switch and reused by the bandwidth row; an unknown code leaves it at
            // 0.
            double s_sampleRate = 0;

            switch (Abtastrate)
            {
                case 0: s_sampleRate = 12.5; break;
                case 1: s_sampleRate = 25; break;
                case 2: s_sampleRate = 50; break;
                case 3: s_sampleRate = 100; break;
                case 4: s_sampleRate = 200; break;
                case 5: s_sampleRate = 400; break;
            }

            // CurrentCulture decides the decimal mark, so 12.5 can appear as 12,5.
            s += StringHelper.GetCsvFieldText(string.Format(CultureInfo.CurrentCulture, "{0}", s_sampleRate), _listSeparator);
            s += _listSeparator + "Hz";
            s += Environment.NewLine;

            // Range
            s += StringHelper.GetCsvFieldText(sRange, _listSeparator) + _listSeparator;
            // Codes 0 to 2 stand for ±2, ±4 and ±8 g. For any other code the value field stays
            // empty, but the separator and "g" are still appended.
            switch (Range)
            {
                case 0: s += StringHelper.GetCsvFieldText("+2|-2", _listSeparator); break;
                case 1: s += StringHelper.GetCsvFieldText("+4|-4", _listSeparator); break;
                case 2: s += StringHelper.GetCsvFieldText("+8|-8", _listSeparator); break;
            }
            s += _listSeparator + "g";
            s += Environment.NewLine;

            // Bandwith
            s += StringHelper.GetCsvFieldText(sBandwith, _listSeparator) + _listSeparator;
            // The bandwidth is half (code 0) or a quarter (code 1) of the sample rate. With rate
            // code 3 and bandwidth 1, the value is 100 / 4 = 25 Hz. Other codes add neither a
            // value nor a unit column.
            switch (Bandwith)
            {
                case 0: s += StringHelper.GetCsvFieldText(string.Format(CultureInfo.CurrentCulture, "{0}", ((double)s_sampleRate) / 2), _listSeparator) + _listSeparator + "Hz"; break;
                case 1: s += StringHelper.GetCsvFieldText(string.Format(CultureInfo.CurrentCulture, "{0}", ((double)s_sampleRate) / 4), _listSeparator) + _listSeparator + "Hz"; break;
            }
            s += Environment.NewLine;

            caltatra.DevTools.Tracer.WriteLine("TELID 382 Sensor parameters ToCSVString");

            return s;
        }

        /// <summary>
        /// Formats the same four settings for reading, using ": " after each label and a line break
        /// after each row, with the same value tables as ToCSVString.
        /// </summary>
        public override string ToString()
        {
            string s = "";

            // EventSampleTime
            s += sSampleTime + ": ";
            s += string.Format("{0}", EventSampleTime);
            s += Environment.NewLine;

            double s_sampleRate = 0;

            // Samperate
            s += sSampleRate + ": ";

            switch (Abtastrate)
            {
                case 0: s_sampleRate = 12.5; break;
                case 1: s_sampleRate = 25; break;
                case 2: s_sampleRate = 50; break;
                case 3: s_sampleRate = 100; break;
                case 4: s_sampleRate = 200; break;
                case 5: s_sampleRate = 400; break;
            }

            s += string.Format(CultureInfo.CurrentCulture, "{0}", s_sampleRate);

            s += " Hz";
            s += Environment.NewLine;

            // Range
            s += sRange + ": ";
            switch (Range)
            {
                case 0: s += "+2|-2"; break;
                case 1: s += "+4|-4"; break;
                case 2: s += "+8|-8"; break;
            }
            // Appended with no space, giving text such as "+4|-4g", and appended even when the
            // range code is unknown.
            s += "g";
            s += Environment.NewLine;

            // Bandwith
            s += sBandwith + ": ";
            switch (Bandwith)
            {
                // With rate code 0 this gives 12.5 / 2 = 6.25 Hz, formatted in the current
                // culture.
                case 0: s += string.Format(CultureInfo.CurrentCulture, "{0} Hz", ((double)s_sampleRate) / 2); break;
                case 1: s += string.Format(CultureInfo.CurrentCulture, "{0} Hz", ((double)s_sampleRate) / 4); break;
            }
            s += Environment.NewLine;

            caltatra.DevTools.Tracer.WriteLine("TELID 382 Sensor parameters ToString");

            return s;
        }

        
    }
}
