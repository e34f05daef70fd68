/*
 * Decodes a device status answer. When the first NDEF record's payload begins with "1;", it is
 * split on ';' into log state, mode, limit status, memory use, measurement count, sample time,
 * program, start and stop times, and battery text. A second record, if present, becomes Remarks.
 * The flag and battery properties are derived from those stored strings on each access.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace TELIDProtocol.TELID.MemMapPRO
{
    public class Hfpro_NdefStatus
    {
        public string RawString { get; private set; }
        public string LimitStatus { get; private set; }
        public int MemUsage { get; private set; }
        public int NumMeasurements { get; private set; }
        public TimeSpan SampleTime { get; private set; }

        public DateTime TimeProgram { get; private set; }
        public DateTime TimeStart { get; private set; }
        public DateTime TimeStop { get; private set; }

        public string Remarks { get; private set; }

        private readonly string LogStatus = string.Empty;
        private readonly string LogMode = string.Empty;
        private readonly string BatState = string.Empty;

        /// <summary>
        /// LogStatus stays empty when the payload was not decoded, and empty counts as logging
        /// because only "Sleep" means stopped.
        /// </summary>
        public bool IsLogging { get { return LogStatus.CompareTo("Sleep") != 0; } }
        public bool IsLoggingContinuousEnabled { get { return LogMode.CompareTo("Continuous") == 0; } }
        public bool IsLoggingCompressedEnabled { get { return LogMode.CompareTo("Compressed") == 0; } }
        public bool IsLoggingOnlyOverLimitEnabled { get { return LogMode.CompareTo("Limit") == 0; } }

        public BatteryState BatteryState
        {
            // Checked in order, so text containing both "Perfect" and "Good" yields PERFECT;
            // anything else, including empty, is UNKNOWN.
            get
            {
                if (BatState.Contains("Perfect"))
                {
                    return BatteryState.PERFECT;
                }
                else if (BatState.Contains("Good"))
                {
                    return BatteryState.OK;
                }
                else if (BatState.Contains("Low"))
                {
                    return BatteryState.EMTPY;
                }
                return BatteryState.UNKNOWN;
            }
        }

        public string BatteryPercentage
        {
            get
            {
                // Returns the first 1 to 3 digits followed by '%', e.g. "85%" from "Good 85%", or
                // "---" when there is none.
                Match m = Regex.Match(this.BatState, @"\d{1,3}%");
                if (m.Success)
                {
                    return m.Value;
                }
                return "---";
            }
        }

        public Hfpro_NdefStatus(byte[] _readData)
        {
            var recs = Hfpro_HelperFunctions.DecodeNdefRecordsFromReadContents(_readData);
            var payloadStatus = recs[0].GetPayloadString();
            this.RawString = payloadStatus;
            if (payloadStatus.StartsWith("1;")) //status? --> decoding!
            {
                // The payload needs at least 12 fields. A shorter one, a memory field without '%',
                // or a non-numeric count throws out of the constructor, since only the remarks
                // step is wrapped in try.
                var status = payloadStatus.Split(';');
                if (status.Length != 0)
                {
                    this.LogStatus = status[2].Trim();
                    this.LogMode = status[3].Trim();
                    this.LimitStatus = status[4];
                    // Memory use is the number before the first '%', so "12%" gives 12.
                    this.MemUsage = int.Parse(status[5].Substring(0, status[5].IndexOf("%")).Trim());
                    this.NumMeasurements = int.Parse(status[6]);
                    // Left at zero unless the field holds hh:mm:ss; e.g. "00:00:15" gives 15
                    // seconds.
                    if (Regex.IsMatch(status[7], @"\d\d:\d\d:\d\d")) //sometimes timespan < 1 day is returned as "00:00:15"
                    {
                        this.SampleTime = TimeSpan.Parse(status[7].Trim());
                    }
                    // Dates not starting with '2' are skipped and keep DateTime.MinValue; the rest
                    // are parsed with the current culture.
                    if (status[8].StartsWith("2")) //checking year (21.st century)
                    {
                        this.TimeProgram = DateTime.Parse(status[8].Trim());
                    }
                    if (status[9].StartsWith("2")) //checking year (21.st century)
                    {
                        this.TimeStart = DateTime.Parse(status[9].Trim());
                    }
                    if (status[10].StartsWith("2")) //checking year (21.st century)
                    {
                        this.TimeStop = DateTime.Parse(status[10].Trim());
                    }
                    this.BatState = status[11].Trim();
                }
            }

            try
            {
                if (recs.Count > 1) //check for comment in TAG!
                {
                    try
                    {
                        // Strips a trailing run of control characters 0x00 to 0x1F and 0x7F,
                        // leaving any inside the text.
                        this.Remarks = Regex.Replace(recs[1].GetPayloadString(), @"[\x00-\x1F\x7F]+$", ""); //cut off trailing non-printable chars!
                    }
                    catch
                    {
                        this.Remarks = recs[1].GetPayloadString(); //take raw data instead!
                    }
                }
                else
                {
                    this.Remarks = "";
                }
            }
            catch
            {
                //do nothing...
            }
        }
    }
}
