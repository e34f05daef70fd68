using TELIDProtocol;
using System;
using System.Collections.Generic;
using System.Globalization;
using TELIDProtocol.TELID.DataStructures;

namespace TELIDUploadCloud_WPF.Helpers
{
    internal class SelectedSeries
    {
        public TELIDLogContents LogContents { get; set; } = null;
        public string ReadoutTime { get; set; } = null;
        public string FullFilePath { get; set; } = null;

        /// <summary>
        /// One series per measured quantity of the log: its values as [time in ms since 1970 (UTC), value], the TELID and its times.
        /// Event datasets (format above 0xF0) carry no values.
        /// </summary>
        internal List<UploadSeries> GetUploadSeries()
        {
            List<UploadSeries> result = new List<UploadSeries>();
            foreach (TELIDHeader header in LogContents.Headers)
            {
                if (header.DataFormat > 0xF0 || header.LoggedValues == null) { continue; }

                foreach (TELIDValue loggedValue in header.LoggedValues)
                {
                    long time = new DateTimeOffset(loggedValue.LogTime.ToUniversalTime()).ToUnixTimeMilliseconds();
                    for (int i = 0; i < loggedValue.Values.Count; i++)
                    {
                        if (result.Count <= i)
                        {
                            result.Add(NewSeries(i, loggedValue.Values[i].unit));
                        }
                        result[i].values.Add(new List<double>() { time, loggedValue.Values[i].value });
                        result[i].startTime = Math.Min(result[i].startTime, time);
                        result[i].stopTime = result[i].values.Count == 1 ? time : Math.Max(result[i].stopTime, time);
                    }
                }
            }
            return result;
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
                default: series.type = ScalarType.UNDEFINED; break;
            }
            return series;
        }

        /// <summary>A local time as the programs save it ("yyyy-MM-dd HH:mm:ss"); UInt32.MaxValue when there is none</summary>
        private static long ToUnixMilliseconds(string _localTime)
        {
            return DateTime.TryParseExact(_localTime, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out DateTime time)
                ? new DateTimeOffset(time).ToUnixTimeMilliseconds() : UInt32.MaxValue;
        }
    }
}
