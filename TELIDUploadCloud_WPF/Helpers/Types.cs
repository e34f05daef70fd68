/*
 * Data shapes exchanged with the cloud service as JSON. UploadOrder, with its UploadSeries and
 * UploadSensor, is the upload request, and Location, Place, Device and OrderShort form the
 * structure tree that OrderPanel walks. Property names are lower case because System.Text.Json
 * writes and matches them as spelled by default. Many time fields are longs in milliseconds since
 * 1970, and UInt32.MaxValue is their default for "no time".
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace TELIDUploadCloud_WPF.Helpers
{
    public class UploadOrder
    {
        public string deviceId { get; set; } = string.Empty;
        public string name { get; set; } = string.Empty;
        public string inspectorFirstname { get; set; } = string.Empty;
        public string inspectorLastname { get; set; } = string.Empty;
        public long inspectionTime { get; set; } = UInt32.MaxValue;
        public long executionTime { get; set; } = UInt32.MaxValue;
        public string remarks { get; set; } = string.Empty;
        public string readerSerialNumber { get; set; } = string.Empty;
        public List<UploadSeries> series { get; set; } = new List<UploadSeries>();
        /// <summary>
        /// Defaults to null, unlike the other strings here, which start empty.
        /// </summary>
        public string orderId { get; set; } = null;
    }

    /// <summary>
    /// Declaration order sets the numbers: TEMPERATURE is 0 and UNDEFINED is 3.
    /// </summary>
    public enum ScalarType { TEMPERATURE, HUMIDITY, PRESSURE, UNDEFINED}

    public enum Unit { TEMPERATURE_GRAD, TEMPERATURE_KELVIN, TEMPERATURE_FAHRENHEIT, HUMIDITY_RELATIVE_PERCENT, PRESSURE_MBAR, PRESSURE_PSI, PRESSURE_KILO_PASCAL}

    public class UploadSeries
    {
        public string seriesId { get; set; }
        public string name { get; set; } = string.Empty;
        /// <summary>
        /// The converter writes the enum by name, such as "HUMIDITY", instead of by number. The
        /// default, new ScalarType(), is the zero value TEMPERATURE.
        /// </summary>
        [JsonConverter(typeof(JsonStringEnumConverter))]
        public ScalarType type { get; set; } = new ScalarType();
        /// <summary>
        /// Defaults to TEMPERATURE_GRAD, the zero value. A series whose unit SelectedSeries doesn't
        /// recognize keeps this, because that branch sets no unit.
        /// </summary>
        [JsonConverter(typeof(JsonStringEnumConverter))]
        public Unit unit { get; set; } = new Unit();
        public long startTime { get; set; } = UInt32.MaxValue;
        public long stopTime { get; set; } = UInt32.MaxValue;
        public long sampleTimeInSeconds { get; set; } = UInt32.MaxValue;
        public long programmingTime { get; set; } = UInt32.MaxValue;
        public long readoutTime { get; set; } = UInt32.MaxValue;
        /// <summary>
        /// The limits default to the full double range.
        /// </summary>
        public double limitMinValue { get; set; } = double.MinValue;
        public double limitMaxValue { get; set; } = double.MaxValue;
        public string remarks { get; set; } = string.Empty;
        public UploadSensor sensor { get; set; } = new UploadSensor();
        /// <summary>
        /// Each inner list is one [time in ms, value] pair, as SelectedSeries fills it.
        /// </summary>
        public List<List<double>> values { get; set; } = new List<List<double>>();
    }

    public class UploadSensor
    {
        public string serialNumber { get; set; } = string.Empty;
        public string batteryStatus { get; set; } = string.Empty;
        public string position { get; set; } = string.Empty;
        public string remarks { get; set; } = string.Empty;
    }

    public class UploadResponse
    {
        public string orderId { get; set; } = string.Empty;
        public List<string> seriesIds { get; set; } = new List<string>();
    }

    public class Location
    {
        public string id { get; set; } = string.Empty;
        public string name { get; set; } = string.Empty;
        public string street { get; set; } = string.Empty;
        public string city { get; set; } = string.Empty;
        public string postalCode { get; set; } = string.Empty;
        public string country { get; set; } = string.Empty;
        public double latitude { get; set; }
        public double longitude { get; set; }
        public string remarks { get; set; } = string.Empty;
        public List<Place> places { get; set; } = new List<Place>();
    }

    public class Place
    {
        public string id { get; set; } = string.Empty;
        public string name { get; set; } = string.Empty;
        public long numberDevices { get; set; } = 0;
        public string remarks { get; set; } = string.Empty;
        public List<Device> devices { get; set; } = new List<Device>();
    }

    public class Device
    {
        public string id { get; set; } = string.Empty;
        public string name { get; set; } = string.Empty;
        public string serialNumber { get; set; } = string.Empty;
        public string department { get; set; } = string.Empty;
        public string floor { get; set; } = string.Empty;
        public string room { get; set; } = string.Empty;
        public string area { get; set; } = string.Empty;
        public string remarks { get; set; } = string.Empty;
        public long numberOrders { get; set; } = 0;
        public List<OrderShort> orders { get; set; } = new List<OrderShort>();
    }

    public class OrderShort
    {
        public string id { get; set; } = string.Empty;
        public string name { get; set; } = string.Empty;
        public string inspector { get; set; } = string.Empty;
        public long inspectionTime { get; set; } = UInt32.MaxValue;
        public long executionTime { get; set; } = UInt32.MaxValue;
        /// <summary>
        /// OrderPanel and SeriesSelectionPanel divide this by 1000 to get seconds since 1970.
        /// </summary>
        public long uploadTime { get; set; } = UInt32.MaxValue;
        public long numberSeries { get; set; } = 0;
        public string remarks { get; set; } = string.Empty;
    }
}
