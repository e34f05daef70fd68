/*
 * Holds the event-trigger settings of a sensor and converts them between a 128-byte device block
 * and readable text. The parsing constructors check the length and, unless diagnosing, the header;
 * they then copy raw codes and counts from fixed offsets. Several values are derived from the rate
 * code: Threshold scales the raw count by a step that depends on the range, TimeOverBound_Span
 * converts a sample count to a duration, and the Abtastrate setter rescales TimeOverBound from a
 * stored span. Because of that coupling, the order in which SetNewParameters assigns values
 * decides which TimeOverBound survives. ToArray writes the fields back to their offsets, and the
 * text methods print one row per setting.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using caltatra.DevTools;
using TELIDProtocol.Helpers;

namespace TELIDProtocol.TELIDSensor
{
    public class TELID322_Parameters : ITELID_Parameters
    {
        public int SensorType { get; private set; }
        /// <summary>
        /// Event position byte from offset 26. The text methods print 0 as Start and any other
        /// value as Middle.
        /// </summary>
        public byte Presamples { get; private set; } //Event Position

        /// <summary>
        /// Backing field for the rate code. The parsing constructors write it directly so that the
        /// Abtastrate setter cannot overwrite the TimeOverBound value read from the block.
        /// </summary>
        int m_abtastrate;
        /// <summary>
        /// Rate code 0 to 5, standing for 12.5 to 400 Hz. As a side effect, the setter recomputes
        /// TimeOverBound as m_TimeOverBoundSpan seconds times the new rate: a 2 s span at code 2
        /// (50 Hz) gives 100. While no span has been set, the span is zero and the setter resets
        /// TimeOverBound to 0.
        /// </summary>
        public int Abtastrate
        {
            get
            {
                return this.m_abtastrate;
            }
            private set
            {
                this.m_abtastrate = value;
                double vorteiler = 0;
                switch (m_abtastrate)
                {
                    case 0: vorteiler = 12.5; break;
                    case 1: vorteiler = 25; break;
                    case 2: vorteiler = 50; break;
                    case 3: vorteiler = 100; break;
                    case 4: vorteiler = 200; break;
                    case 5: vorteiler = 400; break;
                }
                this.TimeOverBound = (int)(this.m_TimeOverBoundSpan.TotalSeconds * vorteiler);
            }
        }

        public byte Bandwith { get; private set; }
        public byte Range { get; private set; }
        public byte EventType { get; private set; }
        /// <summary>
        /// Raw threshold count from the big-endian pair at offsets 33 and 34.
        /// </summary>
        public int Schwellwert { get; private set; }

        /// <summary>
        /// Converts the count to g by multiplying it by a step that grows with the range: 0.001,
        /// 0.002 and 0.004 for codes 0, 1 and 2. A count of 500 at code 1 gives 1.000 g. An unknown
        /// range code gives 0.
        /// </summary>
        public double Threshold
        {
            get
            {
                double _factor = 0;
                switch (this.Range)
                {
                    case 0: _factor = 0.001; break;
                    case 1: _factor = 0.002; break;
                    case 2: _factor = 0.004; break;
                }
                return Schwellwert * _factor;
            }
            // Performs the inverse conversion, so Range must already hold a known code: 0.5 g at
            // code 0 gives 500. With an unknown code the step is 0, the division yields infinity,
            // and Convert.ToInt32 throws OverflowException.
            private set
            {
                double _factor = 0;
                switch (this.Range)
                {
                    case 0: _factor = 0.001; break;
                    case 1: _factor = 0.002; break;
                    case 2: _factor = 0.004; break;
                }
                this.Schwellwert = Convert.ToInt32(value / _factor);
            }
        }

        /// <summary>
        /// Minimum event length expressed in samples, read from the big-endian pair at offsets 35
        /// and 36.
        /// </summary>
        public int TimeOverBound { get; private set; }

        /// <summary>
        /// The getter divides the sample count by the rate and converts to ms, so 25 samples at
        /// code 1 (25 Hz) give 1000 ms. The int cast truncates, so 1 sample at code 5 gives 2 ms
        /// instead of 2.5 ms. The rate code must be 0 to 5, otherwise the code divides by a rate of
        /// 0.
        /// </summary>
        public TimeSpan TimeOverBound_Span
        {
            get
            {
                double vorteiler = 0;
                switch (m_abtastrate)
                {
                    case 0: vorteiler = 12.5; break;
                    case 1: vorteiler = 25; break;
                    case 2: vorteiler = 50; break;
                    case 3: vorteiler = 100; break;
                    case 4: vorteiler = 200; break;
                    case 5: vorteiler = 400; break;
                }
                return new TimeSpan(0, 0, 0, 0, (int)((TimeOverBound / vorteiler) * 1000));
            }
            // Stores the span first so that a later change of Abtastrate rescales it, then sets
            // the count to seconds times rate, truncated.
            private set
            {
                m_TimeOverBoundSpan = value;
                double vorteiler = 0;
                switch (m_abtastrate)
                {
                    case 0: vorteiler = 12.5; break;
                    case 1: vorteiler = 25; break;
                    case 2: vorteiler = 50; break;
                    case 3: vorteiler = 100; break;
                    case 4: vorteiler = 200; break;
                    case 5: vorteiler = 400; break;
                }
                this.TimeOverBound = (int)(value.TotalSeconds * vorteiler);
            }
        }
        private TimeSpan m_TimeOverBoundSpan;

        /// <summary>
        /// Returns the period of one sample for the rate code, 1000 / rate in ms: code 0 gives 80
        /// ms. A code outside 0 to 5 gives TimeSpan.Zero.
        /// </summary>
        public TimeSpan SampleTime
        {
            get
            {
                double _time = 0;
                switch (m_abtastrate)
                {
                    case 0:
                        _time = 80;
                        break;
                    case 1:
                        _time = 40;
                        break;
                    case 2:
                        _time = 20;
                        break;
                    case 3:
                        _time = 10;
                        break;
                    case 4:
                        _time = 5;
                        break;
                    case 5:
                        _time = 2.5;
                        break;
                }
                return TimeSpan.FromMilliseconds(_time);
            }
        }

        /// <summary>
        /// Raw byte from offset 47. The text methods name only the values 2, 20 and 120.
        /// </summary>
        public byte RepetitionTime { get; private set; }

        /// <summary>
        /// Row captions shared by ToCSVString and ToString.
        /// </summary>
        private string sSampleRate = "Sample rate";
        private string sRange = "Range";
        private string sBandwith = "Bandwith";
        private string sEventType = "Event Type";
        private string sThreshold = "Limit level";
        private string sTimeOverBound = "Minimum Event Periode";
        private string sEventPosition = "Event Position";
        private string sEventPositionStart = "Start";
        private string sEventPositionMiddle = "Middle";
        private string sRepetitionTime = "Repetition Time";

        /// <summary>
        /// A length other than 128 throws IndexOutOfRangeException, and header bytes other than 00
        /// 06 06 throw Exception. The fields are then copied from fixed offsets without any range
        /// check.
        /// </summary>
        public TELID322_Parameters(byte[] _readArray)
        {
            if (_readArray.Length != 128)
            {
                Tracer.WriteLine(String.Format("Initialize array wrong length: {0}", _readArray.Length));
                throw new IndexOutOfRangeException("TELID322_Parameters byte array length");
            }
            Tracer.WriteLine(String.Format("First Bytes: {0:X2}, {1:X2}, {2:X2}. Expected 00 06 06", _readArray[0], _readArray[1], _readArray[2]));
            if (_readArray[0] != 0) throw new Exception("Error block ID");
            if (_readArray[1] != 6) throw new Exception("Error block ID");
            if (_readArray[2] != 6) throw new Exception("Error block ID");

            Presamples = _readArray[26];
            // Bypasses the Abtastrate setter so that TimeOverBound, assigned below from the block,
            // is kept. Bytes 0x00 and 0x05 give code 5.
            m_abtastrate = (_readArray[27] * 256) + _readArray[28];
            Bandwith = _readArray[29];
            Range = _readArray[31];
            EventType = _readArray[32];
            Schwellwert = (_readArray[33] * 256) + _readArray[34];
            // Assigned as a count rather than through the span setter, so m_TimeOverBoundSpan
            // stays zero after parsing and any later Abtastrate change resets this value to 0.
            TimeOverBound = (_readArray[35] * 256) + _readArray[36];
            RepetitionTime = _readArray[47];
            SensorType = _readArray[127];
            Tracer.WriteLine("TELID 322 Sensor parameters initialized");
        }

        /// <summary>
        /// Parses in the same way as the single-argument constructor, but skips the header check
        /// when _diagnose is true.
        /// </summary>
        public TELID322_Parameters(byte[] _readArray, bool _diagnose)
        {
            if (_readArray.Length != 128)
            {
                Tracer.WriteLine(String.Format("Initialize array wrong length: {0}", _readArray.Length));
                throw new IndexOutOfRangeException("TELID322_Parameters byte array length");
            }
            if (!_diagnose)
            {
                Tracer.WriteLine(String.Format("First Bytes: {0:X}, {1:X}, {2:X}. Expected 00 06 06", _readArray[0], _readArray[1], _readArray[2]));
                if (_readArray[0] != 0) throw new Exception("Error block ID");
                if (_readArray[1] != 6) throw new Exception("Error block ID");
                if (_readArray[2] != 6) throw new Exception("Error block ID");
            }

            Presamples = _readArray[26];
            m_abtastrate = (_readArray[27] * 256) + _readArray[28];
            Bandwith = _readArray[29];
            Range = _readArray[31];
            EventType = _readArray[32];
            Schwellwert = (_readArray[33] * 256) + _readArray[34];
            TimeOverBound = (_readArray[35] * 256) + _readArray[36];
            RepetitionTime = _readArray[47];
            SensorType = _readArray[127];
            Tracer.WriteLine("TELID 322 Sensor parameters initialized");
        }

        /// <summary>
        /// The order of assignments matters. Setting Abtastrate first recomputes TimeOverBound from
        /// the stored span, and the later assignment of _timeOverBound then replaces that result,
        /// so the argument wins. _threshold is a raw count, not a value in g.
        /// </summary>
        public void SetNewParameters(int _sampleRate, byte _range, byte _bandwith,
            int _threshold, int _timeOverBound, byte _eventType, byte _presamples, byte _repetitionTime)
        {
            Abtastrate = _sampleRate;
            Range = _range;
            Bandwith = _bandwith;

            this.Schwellwert = _threshold;
            TimeOverBound = _timeOverBound;
            EventType = _eventType;
            Presamples = _presamples;
            RepetitionTime = _repetitionTime;
        }

        /// <summary>
        /// Appends one byte per offset in order, so inserting or removing an Add shifts every later
        /// field.
        /// </summary>
        public byte[] ToArray()
        {
            List<byte> _result = new List<byte>();                              //byte[128]
            {
                _result.Add(0); _result.Add(2); _result.Add(3);                 //0-2 Block ID
                for (int i = 3; i <= 22; i++) _result.Add(0);                   //3-22 Sensor-ID
                _result.Add(36);                                                //23 Size of Parameter block
                _result.Add(0);                                                 //24 Manual initiated event
                _result.Add(0);                                                 //25 free 0
                _result.Add(this.Presamples);                                   //26 Event position
                _result.Add((byte)((this.m_abtastrate & 0xFF00) >> 8));         //27*256 + 28 Sample Rate
                _result.Add((byte)(this.m_abtastrate & 0x00FF));
                _result.Add(this.Bandwith);                                     //29
                _result.Add(0);                                                 //30
                _result.Add(this.Range);                                        //31
                _result.Add(this.EventType);                                    //32
                // The 0x0F00 mask keeps only the lowest 12 bits, so 0x1234 is written as 0x02 and
                // 0x34. Only values from 0 to 4095 come back unchanged when the block is parsed
                // again.
                _result.Add((byte)((this.Schwellwert & 0x0F00) >> 8));          //33*256 + 34
                _result.Add((byte)(this.Schwellwert & 0x00FF));
                // Same 12-bit mask as the threshold: a count of 4096 is written as 0x00 and 0x00.
                _result.Add((byte)((this.TimeOverBound & 0x0F00) >> 8));        //35*256 + 36
                _result.Add((byte)(this.TimeOverBound & 0x00FF));
                _result.Add(0); _result.Add(0);                                 //37*256 + 38 Time
                for (int i = 39; i <= 46; i++) _result.Add(0);                  //39-46
                _result.Add(this.RepetitionTime);                               //47
                for (int i = 48; i <= 127; i++) _result.Add(0);                 //48-127
            }
            // The Adds above total 3+20+1+1+1+1+2+1+1+1+1+2+2+2+8+1+80 = 128. An edit that changes
            // the count throws here.
            if (_result.Count != 128)
            {
                Tracer.WriteLine("result length != 128 Bytes");
                throw new Exception("ERROR 128Bytes");
            }
            Tracer.WriteLine("TELID 322 Sensor parameters ToArray");

            return _result.ToArray();
        }

        /// <summary>
        /// Writes one row per setting: caption, separator and value, plus a unit where one applies,
        /// each row ended by Environment.NewLine. Numbers are formatted with CurrentCulture.
        /// </summary>
        public string ToCSVString(string _listSeparator)
        {
            string _result = "";

            _result = _result + StringHelper.GetCsvFieldText(sSampleRate, _listSeparator) + _listSeparator;
            double _sampleRate = 0;
            // An unknown rate code leaves _sampleRate at 0, so the bandwidth row also prints 0.
            switch (this.Abtastrate)
            {
                case 0: _sampleRate = 12.5; break;
                case 1: _sampleRate = 25; break;
                case 2: _sampleRate = 50; break;
                case 3: _sampleRate = 100; break;
                case 4: _sampleRate = 200; break;
                case 5: _sampleRate = 400; break;
            }
            _result += StringHelper.GetCsvFieldText(string.Format(CultureInfo.CurrentCulture, "{0}", _sampleRate), _listSeparator);
            _result = _result + StringHelper.GetCsvFieldText(_listSeparator, _listSeparator) + "Hz";
            _result += Environment.NewLine;

            _result = _result + StringHelper.GetCsvFieldText(sRange, _listSeparator) + _listSeparator;
            // An unknown range code writes no value, but the separator and "g" are still appended.
            switch (this.Range)
            {
                case 0:
                    _result += StringHelper.GetCsvFieldText("+2|-2", _listSeparator);
                    break;
                case 1:
                    _result += StringHelper.GetCsvFieldText("+4|-4", _listSeparator);
                    break;
                case 2:
                    _result += StringHelper.GetCsvFieldText("+8|-8", _listSeparator);
                    break;
            }
            _result = _result + _listSeparator + "g";
            _result += Environment.NewLine;

            _result = _result + StringHelper.GetCsvFieldText(sBandwith, _listSeparator) + _listSeparator;
            // Bandwidth is the rate divided by 2 for code 0 and by 4 for code 1: 50 Hz with code 0
            // shows 25. Other codes write an empty value.
            switch (this.Bandwith)
            {
                case 0:
                    _result += StringHelper.GetCsvFieldText(string.Format(CultureInfo.CurrentCulture, "{0}", _sampleRate / 2), _listSeparator);
                    break;
                case 1:
                    _result += StringHelper.GetCsvFieldText(string.Format(CultureInfo.CurrentCulture, "{0}", _sampleRate / 4), _listSeparator);
                    break;
            }
            _result = _result + _listSeparator + "Hz";

            _result += Environment.NewLine;

            _result = _result + StringHelper.GetCsvFieldText(sEventType, _listSeparator) + _listSeparator;
            // Event type codes 0, 1 and 2 are named; any other code leaves the value empty. This
            // row has no unit column.
            switch (this.EventType)
            {
                case 0:
                    _result += StringHelper.GetCsvFieldText("Activity", _listSeparator);
                    break;
                case 1:
                    _result += StringHelper.GetCsvFieldText("Inactivity", _listSeparator);
                    break;
                case 2:
                    _result += StringHelper.GetCsvFieldText("Free Fall", _listSeparator);
                    break;
            }
            _result += Environment.NewLine;

            _result = _result + StringHelper.GetCsvFieldText(sThreshold, _listSeparator) + _listSeparator;
            // Prints the derived g value with three decimals, for example a count of 250 at code 2
            // prints 1.000.
            _result += StringHelper.GetCsvFieldText(string.Format(CultureInfo.CurrentCulture, "{0:0.000}", this.Threshold), _listSeparator);
            _result = _result + _listSeparator + "g";
            _result += Environment.NewLine;

            _result = _result + StringHelper.GetCsvFieldText(sTimeOverBound, _listSeparator) + _listSeparator;
            // The "f" format prints fixed-point with the culture's default number of decimals, so
            // 1000 ms prints as 1000.00 where that default is two.
            _result += StringHelper.GetCsvFieldText(string.Format(CultureInfo.CurrentCulture, "{0:f}", this.TimeOverBound_Span.TotalMilliseconds), _listSeparator);
            _result = _result + _listSeparator + "ms";
            _result += Environment.NewLine;

            _result = _result + StringHelper.GetCsvFieldText(sEventPosition, _listSeparator) + _listSeparator;
            // Only 0 counts as Start; every other value of Presamples prints Middle.
            if (this.Presamples == 0)
            {
                _result += StringHelper.GetCsvFieldText(sEventPositionStart, _listSeparator);
            }
            else
            {
                _result += StringHelper.GetCsvFieldText(sEventPositionMiddle, _listSeparator);
            }
            _result += Environment.NewLine;

            _result = _result + StringHelper.GetCsvFieldText(sRepetitionTime, _listSeparator) + _listSeparator;
            // Each named case shows half the byte value in seconds: 2 gives 1sec and 120 gives
            // 60sec. Every other byte value prints "[Min]".
            switch (RepetitionTime)
            {
                case 2:
                    _result += StringHelper.GetCsvFieldText("1sec", _listSeparator);
                    break;
                case 20:
                    _result += StringHelper.GetCsvFieldText("10sec", _listSeparator);
                    break;
                case 120:
                    _result += StringHelper.GetCsvFieldText("60sec", _listSeparator);
                    break;
                default:
                    _result += StringHelper.GetCsvFieldText("[Min]", _listSeparator);
                    break;
            }
            _result += Environment.NewLine;

            Tracer.WriteLine("TELID 322 Sensor parameters toCSVString");

            return _result;
        }

        /// <summary>
        /// Produces the same rows and code mappings as ToCSVString, but puts ": " after each
        /// caption and appends units with a space.
        /// </summary>
        public override string ToString()
        {
            string _result = "";
            _result = _result + this.sSampleRate + ": ";
            double _sampleRate = 0;
            // Recomputes the rate in Hz here because the bandwidth row below divides it; an
            // unknown code prints 0 for both rows.
            switch (this.Abtastrate)
            {
                case 0: _sampleRate = 12.5; break;
                case 1: _sampleRate = 25; break;
                case 2: _sampleRate = 50; break;
                case 3: _sampleRate = 100; break;
                case 4: _sampleRate = 200; break;
                case 5: _sampleRate = 400; break;
            }
            _result += string.Format(CultureInfo.CurrentCulture, "{0}", _sampleRate);
            _result += " Hz";
            _result += Environment.NewLine;

            _result = _result + this.sRange + ": ";
            switch (this.Range)
            {
                case 0:
                    _result += "+2|-2";
                    break;
                case 1:
                    _result += "+4|-4";
                    break;
                case 2:
                    _result += "+8|-8";
                    break;
            }
            _result += "g";
            _result += Environment.NewLine;

            _result = _result + this.sBandwith + ": ";
            switch (this.Bandwith)
            {
                case 0:
                    _result += string.Format(CultureInfo.CurrentCulture, "{0}", _sampleRate / 2);
                    break;
                case 1:
                    _result += string.Format(CultureInfo.CurrentCulture, "{0}", _sampleRate / 4);
                    break;
            }
            _result += " Hz";
            _result += Environment.NewLine;

            _result = _result + this.sEventType + ": ";
            switch (this.EventType)
            {
                case 0:
                    _result += "Activity";
                    break;
                case 1:
                    _result += "Inactivity";
                    break;
                case 2:
                    _result += "Free Fall";
                    break;
            }
            _result += Environment.NewLine;

            _result = _result + this.sThreshold + ": ";
            // Threshold and its unit share one format string, for example "1.000 g" with a period
            // as the decimal mark.
            _result += string.Format(CultureInfo.CurrentCulture, "{0:0.000} g", this.Threshold);
            _result += Environment.NewLine;

            _result = _result + this.sTimeOverBound + ": ";
            // Prints the TimeOverBound_Span duration in ms. The value is already truncated to
            // whole ms by that property, so the decimals are always zero.
            _result += string.Format(CultureInfo.CurrentCulture, "{0:f} ms", this.TimeOverBound_Span.TotalMilliseconds);
            _result += Environment.NewLine;

            _result = _result + this.sEventPosition + ": ";
            if (this.Presamples == 0)
            {
                _result += this.sEventPositionStart;
            }
            else
            {
                _result += this.sEventPositionMiddle;
            }
            _result += Environment.NewLine;

            _result = _result + this.sRepetitionTime + ": ";
            // Uses the same byte-to-seconds captions as the CSV row, with "[Min]" for any unlisted
            // value.
            switch (RepetitionTime)
            {
                case 2:
                    _result += "1sec";
                    break;
                case 20:
                    _result += "10sec";
                    break;
                case 120:
                    _result += "60sec";
                    break;
                default:
                    _result += "[Min]";
                    break;
            }
            _result += Environment.NewLine;

            Tracer.WriteLine("TELID 322 Sensor parameters ToString");

            return _result;
        }
    }
}
