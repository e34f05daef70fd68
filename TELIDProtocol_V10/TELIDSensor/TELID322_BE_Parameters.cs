/*
 * Holds the settings of a sensor that has three delay events, and converts them between a 128-byte
 * device block and readable text. The parsing constructors check the length and the header bytes,
 * then copy fields from fixed offsets. ToArray writes the same fields back to those offsets in a
 * fresh 128-byte block. ToCSVString and ToString turn the rate, range and bandwidth codes into Hz
 * and g values and print the three delays as hh:mm. Delay hours and minutes are kept as raw device
 * bytes and are decoded through the BCD helpers only when the DelayEvent properties are read.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using caltatra.DevTools;
using caltatra.DevTools.Converter;
using TELIDProtocol.Helpers;

namespace TELIDProtocol.TELIDSensor
{
    /// <summary>
    /// Every property setter is private, so after construction the settings can change only through
    /// SetNewParameters.
    /// </summary>
    public class TELID322_BE_Parameters : ITELID_Parameters
    {
        public int SensorType { get; private set; }

        /// <summary>
        /// Holds a rate code, not a value in Hz: codes 0 to 5 stand for 12.5, 25, 50, 100, 200 and
        /// 400 Hz in the text methods and for the matching periods in SampleTime.
        /// </summary>
        public int Abtastrate { get; private set; }

        public byte Bandwith { get; private set; }

        public byte Range { get; private set; }

        /// <summary>
        /// Returns the period of one sample for the rate code, which is 1000 / rate in ms; code 3
        /// (100 Hz) gives 10 ms. Any code outside 0 to 5 leaves _time at 0 and returns
        /// TimeSpan.Zero.
        /// </summary>
        public TimeSpan SampleTime
        {
            get
            {
                double _time = 0;
                switch (Abtastrate)
                {
                    case 0: _time = 80;	break;
                    case 1: _time = 40;	break;
                    case 2: _time = 20;	break;
                    case 3: _time = 10; break;
                    case 4: _time = 5;	break;
                    case 5: _time = 2.5;	break;
                }
                return TimeSpan.FromMilliseconds(_time);
            }
        }

        /// <summary>
        /// Raw hour byte of the first delay, taken from block offset 41. It stays in device
        /// encoding so that ToArray can write it back unchanged.
        /// </summary>
        byte m_Delay_Hour1;
        /// <summary>
        /// The getter decodes the hour and minute bytes through BCD.ToByte and always sets seconds
        /// to 0. The setter keeps only the Hours and Minutes components, so a 25-hour span stores
        /// hour 1 because the whole day goes into Days and is dropped.
        /// </summary>
        public TimeSpan DelayEvent1
        {
            get
            {
                return new TimeSpan(BCD.ToByte(this.m_Delay_Hour1), BCD.ToByte(this.m_Delay_Min1), 0);
            }
            private set
            {
                this.m_Delay_Hour1 = BCD.FromByte((byte)value.Hours);
                this.m_Delay_Min1 = BCD.FromByte((byte)value.Minutes);
            }
        }

        byte m_Delay_Min1;

        byte m_Delay_Hour2;
        /// <summary>
        /// Same encoding as DelayEvent1, applied to the bytes at offsets 43 and 44.
        /// </summary>
        public TimeSpan DelayEvent2
        {
            get
            {
                return new TimeSpan(BCD.ToByte(this.m_Delay_Hour2), BCD.ToByte(this.m_Delay_Min2), 0);
            }
            private set
            {
                this.m_Delay_Hour2 = BCD.FromByte((byte)value.Hours);
                this.m_Delay_Min2 = BCD.FromByte((byte)value.Minutes);
            }
        }

        byte m_Delay_Min2;

        byte m_Delay_Hour3;
        /// <summary>
        /// Same encoding as DelayEvent1, applied to the bytes at offsets 45 and 46.
        /// </summary>
        public TimeSpan DelayEvent3
        {
            get
            {
                return new TimeSpan(BCD.ToByte(this.m_Delay_Hour3), BCD.ToByte(this.m_Delay_Min3), 0);
            }
            private set
            {
                this.m_Delay_Hour3 = BCD.FromByte((byte)value.Hours);
                this.m_Delay_Min3 = BCD.FromByte((byte)value.Minutes);
            }
        }

        byte m_Delay_Min3;

        /// <summary>
        /// Row captions shared by ToCSVString and ToString; editing one changes the text of both
        /// outputs.
        /// </summary>
        private string sSampleRate = "Sample rate";
        private string sRange = "Range";
        private string sBandwith = "Bandwith";
        private string sDelayEvent1 = "Delay1(hh:mm)";
        private string sDelayEvent2 = "Delay2(hh:mm)";
        private string sDelayEvent3 = "Delay3(hh:mm)";


        #region Constructor

        /// <summary>
        /// Sets the defaults: rate code 0, bandwidth 0 and range 0. The three delays of 1 minute go
        /// through the setters, so their bytes are encoded the same way as values that ToArray
        /// writes.
        /// </summary>
        public TELID322_BE_Parameters()
        {
            this.Abtastrate = 0; //80ms!!!
            this.Bandwith = 0;
            this.Range = 0; //2g

            this.DelayEvent1 = new TimeSpan(0, 1, 0);
            this.DelayEvent2 = new TimeSpan(0, 1, 0);
            this.DelayEvent3 = new TimeSpan(0, 1, 0);
            this.SensorType = 0;
            Tracer.WriteLine("TELID 322.3D BE Sensor parameters initialized");
        }

        /// <summary>
        /// Parses a block read from the device. A length other than 128 throws
        /// IndexOutOfRangeException, and header bytes other than 00 06 06 throw a plain Exception.
        /// The fields are then copied from fixed offsets without any range check.
        /// </summary>
        public TELID322_BE_Parameters(byte[] _readArray)
        {
            if (_readArray.Length != 128)
            {
                Tracer.WriteLine(String.Format("Initialize array wrong length: {0}", _readArray.Length));
                throw new IndexOutOfRangeException("TELID322_BE_Parameters byte array length");
            }
            Tracer.WriteLine(String.Format("First Bytes: {0:X2}, {1:X2}, {2:X2}. Expected 00 06 06", _readArray[0], _readArray[1], _readArray[2]));
            if (_readArray[0] != 0) throw new Exception("Error block ID");
            if (_readArray[1] != 6) throw new Exception("Error block ID");
            if (_readArray[2] != 6) throw new Exception("Error block ID");

            // Reads the rate code as a big-endian pair, so bytes 0x00 and 0x03 give 0*256+3 = 3.
            this.Abtastrate = (_readArray[27] * 256) + _readArray[28];
            this.Bandwith = _readArray[29];
            this.Range = _readArray[31];
            // The delay bytes are copied raw, bypassing the DelayEvent setters, so the BCD
            // conversion is not applied twice.
            this.m_Delay_Hour1 = _readArray[41];
            this.m_Delay_Min1 = _readArray[42];
            this.m_Delay_Hour2 = _readArray[43];
            this.m_Delay_Min2 = _readArray[44];
            this.m_Delay_Hour3 = _readArray[45];
            this.m_Delay_Min3 = _readArray[46];
            this.SensorType = _readArray[127];
            Tracer.WriteLine("TELID 322.3D BE Sensor parameters initialized");
        }

        /// <summary>
        /// Parses in the same way as the single-argument constructor. When _diagnose is true the
        /// header check is skipped, so a block with other header bytes can still be loaded for
        /// inspection.
        /// </summary>
        public TELID322_BE_Parameters(byte[] _readArray, bool _diagnose)
        {
            if (_readArray.Length != 128)
            {
                Tracer.WriteLine(String.Format("Initialize array wrong length: {0}", _readArray.Length));
                throw new IndexOutOfRangeException("TELID322_BE_Parameters byte array length");
            }
            if (!_diagnose)
            {
                Tracer.WriteLine(String.Format("First Bytes: {0:X}, {1:X}, {2:X}. Expected 00 06 06", _readArray[0], _readArray[1], _readArray[2]));
                if (_readArray[0] != 0) throw new Exception("Error block ID");
                if (_readArray[1] != 6) throw new Exception("Error block ID");
                if (_readArray[2] != 6) throw new Exception("Error block ID");
            }

            this.Abtastrate = (_readArray[27] * 256) + _readArray[28];
            this.Bandwith = _readArray[29];
            this.Range = _readArray[31];
            this.m_Delay_Hour1 = _readArray[41];
            this.m_Delay_Min1 = _readArray[42];
            this.m_Delay_Hour2 = _readArray[43];
            this.m_Delay_Min2 = _readArray[44];
            this.m_Delay_Hour3 = _readArray[45];
            this.m_Delay_Min3 = _readArray[46];
            this.SensorType = _readArray[127];
            Tracer.WriteLine("TELID 322.3D BE Sensor parameters initialized");
        }

        /// <summary>
        /// Replaces the editable settings; the fixed bytes written by ToArray are not affected.
        /// Each hour and minute pair goes through TimeSpan normalisation first, so 0 h and 90 min
        /// is stored as 01:30.
        /// </summary>
        public void SetNewParameters(int _sampleRate, byte _range, byte _bandwith,
            int _delay1Hours, int _delay1Min, int _delay2Hours, int _delay2Min, int _delay3Hours, int _delay3Min)
        {
            this.Abtastrate = _sampleRate;
            this.Range = _range;
            this.Bandwith = _bandwith;
            this.DelayEvent1 = new TimeSpan(_delay1Hours, _delay1Min, 0);
            this.DelayEvent2 = new TimeSpan(_delay2Hours, _delay2Min, 0);
            this.DelayEvent3 = new TimeSpan(_delay3Hours, _delay3Min, 0);
        }

        #endregion

        #region convert

        /// <summary>
        /// Appends the bytes in offset order. Each Add fills exactly one offset, so inserting or
        /// removing one shifts every later field.
        /// </summary>
        public byte[] ToArray()
        {
            List<byte> _result = new List<byte>();                              //byte[128]
            {
                _result.Add(0); _result.Add(2); _result.Add(3);                 //0-2 Block ID
                for (int i = 3; i <= 22; i++) _result.Add(0);                   //3-22 Sensor-ID
                _result.Add(36);                                                //23 Size of Parameter block
                _result.Add(0);                                                 //24 Manual initiated event
                _result.Add(0); _result.Add(0);                                 //25*256 + 26 Event position
                // Splits the rate code into a high byte and a low byte: 300 gives 0x01 and 0x2C.
                // Bits above the lowest 16 are lost.
                _result.Add((byte)((this.Abtastrate & 0xFF00) >> 8));           //27*256 + 28 Sample Rate
                _result.Add((byte)(this.Abtastrate & 0x00FF));
                _result.Add(this.Bandwith);                                     //29
                _result.Add(0);                                                 //30
                _result.Add(this.Range);                                        //31
                for (int i = 32; i <= 40; i++) _result.Add(0);                  //32-40
                _result.Add(this.m_Delay_Hour1);                                //41
                _result.Add(this.m_Delay_Min1);                                 //42
                _result.Add(this.m_Delay_Hour2);                                //43
                _result.Add(this.m_Delay_Min2);                                 //44
                _result.Add(this.m_Delay_Hour3);                                //45
                _result.Add(this.m_Delay_Min3);                                 //46
                _result.Add(0);                                                 //47
                for (int i = 48; i <= 127; i++) _result.Add(0);                 //48-127
            }
            // The Adds above total 3+20+1+1+2+2+1+1+1+9+6+1+80 = 128. An edit that changes this
            // count throws here instead of returning a block of the wrong size.
            if (_result.Count != 128)
            {
                Tracer.WriteLine("result length != 128 Bytes");
                throw new Exception("ERROR 128Bytes");
            }
            Tracer.WriteLine("TELID 322.3D BE Sensor parameters ToArray");

            return _result.ToArray();
        }

        /// <summary>
        /// Writes one row per setting: caption, separator and value, ended by Environment.NewLine.
        /// The rate, range and bandwidth rows also get a separator and a unit. Numbers are
        /// formatted with CurrentCulture, so 12.5 prints as 12,5 under a culture that uses a
        /// decimal comma.
        /// </summary>
        public string ToCSVString(string _listSeparator)
        {
            string _result = "";

            _result = _result + StringHelper.GetCsvFieldText(sSampleRate, _listSeparator) + _listSeparator;
            double _sampleRate = 0;
            // An unknown rate code leaves _sampleRate at 0, which makes the bandwidth row print 0
            // as well.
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
            _result = _result + _listSeparator + "Hz";
            _result += Environment.NewLine;

            _result = _result + StringHelper.GetCsvFieldText(sRange, _listSeparator) + _listSeparator;
            // An unknown range code writes no value, but the separator and the unit "g" are still
            // appended, so the row keeps its column count.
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
            // Bandwidth is derived from the rate computed above: code 0 gives half the rate and
            // code 1 a quarter, so 100 Hz with code 1 shows 25. Any other code writes an empty
            // value.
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

            _result = _result + StringHelper.GetCsvFieldText(sDelayEvent1, _listSeparator) + _listSeparator;
            // The backslash escapes the colon in the custom TimeSpan format, so a 1-minute delay
            // prints as 00:01.
            _result += StringHelper.GetCsvFieldText(this.DelayEvent1.ToString("hh\\:mm"), _listSeparator);
            _result += Environment.NewLine;

            _result = _result + StringHelper.GetCsvFieldText(sDelayEvent2, _listSeparator) + _listSeparator;
            _result += StringHelper.GetCsvFieldText(this.DelayEvent2.ToString("hh\\:mm"), _listSeparator);
            _result += Environment.NewLine;

            _result = _result + StringHelper.GetCsvFieldText(sDelayEvent3, _listSeparator) + _listSeparator;
            _result += StringHelper.GetCsvFieldText(this.DelayEvent3.ToString("hh\\:mm"), _listSeparator);
            _result += Environment.NewLine;

            Tracer.WriteLine("TELID 322.3D BE Sensor parameters toCSVString");

            return _result;
        }

        /// <summary>
        /// Produces the same rows and mappings as ToCSVString, but puts ": " after each caption,
        /// joins units with a space and applies no CSV field handling.
        /// </summary>
        public override string ToString()
        {
            string _result = "";
            _result = _result + this.sSampleRate + ": ";
            double _sampleRate = 0;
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

            _result = _result + this.sDelayEvent1 + ": ";
            _result += this.DelayEvent1.ToString("hh\\:mm");
            _result += Environment.NewLine;

            _result = _result + this.sDelayEvent2 + ": ";
            _result += this.DelayEvent2.ToString("hh\\:mm");
            _result += Environment.NewLine;

            _result = _result + this.sDelayEvent3 + ": ";
            _result += this.DelayEvent3.ToString("hh\\:mm");
            _result += Environment.NewLine;

            Tracer.WriteLine("TELID 322.3D BE Sensor parameters ToString");

            return _result;
        }

        #endregion
    }
}
