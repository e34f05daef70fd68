/*
 * Converts times to and from the fixed 23-character record text, and turns UNIX seconds into a UTC
 * DateTime. Both directions use the invariant culture, so the machine's culture never alters
 * digits or separators.
 */
using System;
using System.Globalization;

namespace caltatra.DevTools.Converter
{
    /// <summary>
    /// Time stamp of a log record: "yyyy-MM-ddTHH:mm:ss:fff" (23 characters).
    /// </summary>
    public static class Record
    {
        private const string RecordTimeFormat = "yyyy-MM-dd'T'HH:mm:ss:fff";

        public static string ToRecordTimeStr(DateTime _time)
        {
            return _time.ToString(RecordTimeFormat, CultureInfo.InvariantCulture);
        }

        public static DateTime FromRecordTimeStr(string _text)
        {
            // Only surrounding white space is trimmed. Any other text that departs from the format
            // makes ParseExact throw a FormatException.
            return DateTime.ParseExact(_text.Trim(), RecordTimeFormat, CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// UNIX time (seconds since 1970-01-01 UTC).
    /// </summary>
    public static class UNIXTime
    {
        public static DateTime UnixTimeToDateTime(uint _seconds)
        {
            return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(_seconds);
        }
    }
}
