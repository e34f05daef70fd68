using TELIDProtocol;
using System;
using System.Collections.Generic;
using System.Globalization;
using TELIDProtocol.TELID.DataStructures;

namespace TELIDUploadCloud_WPF.Helpers
{
    /// <summary>
    /// One chosen log with its readout time ("yyyy-MM-dd HH:mm:ss") and its path without extension.
    /// </summary>
    internal class SelectedSeries
    {
        public TELIDLogContents LogContents { get; set; } = null;
        public string ReadoutTime { get; set; } = null;
        public string FullFilePath { get; set; } = null;

        /// <summary>
        /// One series per measured quantity of the log: its values as [time in ms since 1970 (UTC), value], the TELID and its times.
        /// Event datasets (format above 0xF0) carry no values. A compressed entry (TypesInfo.DataFormats) ends with its repeat
        /// count, and a dataset with a RepeatCount repeats its first value: each stands for that many samples, a sample time apart.
        /// </summary>
        internal List<UploadSeries> GetUploadSeries()
        {
            List<UploadSeries> result = new List<UploadSeries>();
            // An unreadable sample time leaves TimeSpan.Zero, so all samples of one entry then get
            // the same time.
            TimeSpan.TryParse(LogContents.T_SampleTime, CultureInfo.InvariantCulture, out TimeSpan sampleTime);
            foreach (TELIDHeader header in LogContents.Headers)
            {
                if (header.DataFormat > 0xF0 || header.LoggedValues == null) { continue; }

                bool isCompressed = Enum.IsDefined(typeof(TypesInfo.DataFormats), header.DataFormat);
                foreach (TELIDValue loggedValue in header.LoggedValues)
                {
                    // In a compressed entry the last value is the repeat count, not a quantity.
                    // {a, b, 3} gives 2 quantities at LogTime, +1 and +2 sample times.
                    int quantities = isCompressed ? loggedValue.Values.Count - 1 : loggedValue.Values.Count;
                    double samples = isCompressed ? loggedValue.Values[quantities].value : 1;
                    // The count is a double, so 2.5 gives 3 samples and 0 gives none.
                    for (int i = 0; i < samples; i++)
                    {
                        AddValues(result, loggedValue.LogTime.Add(sampleTime * i), loggedValue.Values, quantities);
                    }
                }
                // Samples beyond those logged are filled with the first value. With 1 logged value
                // and RepeatCount 4, indexes 1 to 3 are added at LogTime plus i sample times.
                for (int i = header.LoggedValues.Count; i < header.RepeatCount && header.LoggedValues.Count > 0; i++)
                {
                    AddValues(result, header.LoggedValues[0].LogTime.Add(sampleTime * i), header.LoggedValues[0].Values, header.LoggedValues[0].Values.Count);
                }
            }
            return result;
        }

        /// <summary>The first <paramref name="_quantities"/> values of one sample, each to its series; NaN and double.MaxValue stay out</summary>
        private void AddValues(List<UploadSeries> _series, DateTime _logTime, List<Value> _values, int _quantities)
        {
            // A DateTime of unspecified kind is taken as local time by ToUniversalTime.
            long time = new DateTimeOffset(_logTime.ToUniversalTime()).ToUnixTimeMilliseconds();
            for (int i = 0; i < _quantities; i++)
            {
                // Series are matched by position: value i of every sample, across all headers,
                // goes to series i. Its unit comes from the first value that created it.
                if (_series.Count <= i)
                {
                    _series.Add(NewSeries(i, _values[i].unit));
                }
                // as the report's graph: a sensor error (NaN) and a missing value (double.MaxValue) are left out
                if (double.IsNaN(_values[i].value) || _values[i].value == double.MaxValue) { continue; }
                _series[i].values.Add(new List<double>() { time, _values[i].value });
                // The first kept value sets both times. After that min and max are taken, since
                // repeated and compressed samples can come out of order.
                _series[i].startTime = _series[i].values.Count == 1 ? time : Math.Min(_series[i].startTime, time);
                _series[i].stopTime = _series[i].values.Count == 1 ? time : Math.Max(_series[i].stopTime, time);
            }
        }

        private UploadSeries NewSeries(int _index, string _unit)
        {
            UploadSeries series = new UploadSeries()
            {
                name = string.Format("{0} {1} ({2})", LogContents.T_LoggerType, LogContents.T_SerialNum, _index),
                remarks = LogContents.Remarks,
                programmingTime = ToUnixMilliseconds(LogContents.T_TimeProg),
                readoutTime = ToUnixMilliseconds(ReadoutTime),
                sensor = new UploadSensor() { serialNumber = LogContents.T_SerialNum, batteryStatus = LogContents.T_BatStatus }
            };
            if (TimeSpan.TryParse(LogContents.T_SampleTime, CultureInfo.InvariantCulture, out TimeSpan sampleTime))
            {
                // Fractional seconds are cut off. An unreadable sample time leaves the field at
                // its default.
                series.sampleTimeInSeconds = (long)sampleTime.TotalSeconds;
            }
            switch (_unit)
            {
                case "°C": series.type = ScalarType.TEMPERATURE; series.unit = Unit.TEMPERATURE_GRAD; break;
                case "K": series.type = ScalarType.TEMPERATURE; series.unit = Unit.TEMPERATURE_KELVIN; break;
                case "°F": series.type = ScalarType.TEMPERATURE; series.unit = Unit.TEMPERATURE_FAHRENHEIT; break;
                case "%": series.type = ScalarType.HUMIDITY; series.unit = Unit.HUMIDITY_RELATIVE_PERCENT; break;
                case "mbar": series.type = ScalarType.PRESSURE; series.unit = Unit.PRESSURE_MBAR; break;
                case "psi": series.type = ScalarType.PRESSURE; series.unit = Unit.PRESSURE_PSI; break;
                case "kPa": series.type = ScalarType.PRESSURE; series.unit = Unit.PRESSURE_KILO_PASCAL; break;
                // For an unknown unit only the type is set, and unit keeps its default.
                default: series.type = ScalarType.UNDEFINED; break;
            }
            return series;
        }

        /// <summary>A local time as the programs save it ("yyyy-MM-dd HH:mm:ss"); UInt32.MaxValue when there is none</summary>
        private static long ToUnixMilliseconds(string _localTime)
        {
            // Empty or unreadable text gives UInt32.MaxValue instead of a time.
            return DateTime.TryParseExact(_localTime, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out DateTime time)
                ? new DateTimeOffset(time).ToUnixTimeMilliseconds() : UInt32.MaxValue;
        }
    }
}
