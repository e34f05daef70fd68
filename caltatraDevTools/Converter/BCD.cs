using System;

namespace caltatra.DevTools.Converter
{
    /// <summary>
    /// Binary coded decimals as the TELID real-time clock keeps them.
    /// A date-time is 7 bytes [sec, min, hour, weekday, day, month, year (2 digits, from 2000)],
    /// a date 3 bytes [day, month, year], a time span 3 bytes [hours, min, sec].
    /// </summary>
    public static class BCD
    {
        #region Byte
        /// <summary>
        /// BCD byte to its value: 0x59 gives 59.
        /// </summary>
        public static byte ToByte(byte _bcd)
        {
            // Nibbles are not checked: 0x5A gives 5*10+10 = 60.
            return (byte)(((_bcd >> 4) & 0x0F) * 10 + (_bcd & 0x0F));
        }

        /// <summary>
        /// Value 0..99 to its BCD byte: 59 gives 0x59.
        /// </summary>
        public static byte FromByte(byte _value)
        {
            // Hundreds are dropped: 123 gives 0x23.
            return (byte)(((_value / 10) % 10) << 4 | (_value % 10));
        }
        #endregion

        #region Date and time
        /// <summary>
        /// 7 BCD bytes [sec, min, hour, weekday, day, month, year] to a UTC date-time.
        /// </summary>
        public static DateTime ArrayToDateTime(byte[] _data)
        {
            // Assumes the clock holds UTC.
            return ArrayToDateTime(_data, true);
        }

        /// <summary>
        /// 7 BCD bytes [sec, min, hour, weekday, day, month, year] to a date-time;
        /// <paramref name="_isUtc"/>: the clock holds UTC (the result's Kind is Utc, else Unspecified).
        /// </summary>
        public static DateTime ArrayToDateTime(byte[] _data, bool _isUtc)
        {
            if (_data == null || _data.Length < 7) { throw new ArgumentException("7 BCD bytes expected"); }

            // The weekday byte [3] is ignored. Out-of-range fields throw
            // ArgumentOutOfRangeException.
            return new DateTime(2000 + ToByte(_data[6]), ToByte(_data[5]), ToByte(_data[4]),
                                ToByte(_data[2]), ToByte(_data[1]), ToByte(_data[0]),
                                _isUtc ? DateTimeKind.Utc : DateTimeKind.Unspecified);
        }

        /// <summary>
        /// A date-time to 7 BCD bytes [sec, min, hour, weekday, day, month, year];
        /// <paramref name="_toUtc"/>: a local time is stored as UTC.
        /// </summary>
        public static byte[] DateTimeToArray(DateTime _time, bool _toUtc)
        {
            // Utc and Unspecified times are stored as they are.
            if (_toUtc && _time.Kind == DateTimeKind.Local) { _time = _time.ToUniversalTime(); }

            // DayOfWeek gives Sunday 0 to Saturday 6. Only the last two year digits are kept, so
            // 1999 reads back as 2099.
            return new byte[]
            {
                FromByte((byte)_time.Second),
                FromByte((byte)_time.Minute),
                FromByte((byte)_time.Hour),
                FromByte((byte)_time.DayOfWeek),
                FromByte((byte)_time.Day),
                FromByte((byte)_time.Month),
                FromByte((byte)(_time.Year % 100))
            };
        }

        /// <summary>
        /// 3 BCD bytes [day, month, year] to a date.
        /// </summary>
        public static DateTime ArrayToDate(this byte[] _data)
        {
            if (_data == null || _data.Length < 3) { throw new ArgumentException("3 BCD bytes expected"); }
            return new DateTime(2000 + ToByte(_data[2]), ToByte(_data[1]), ToByte(_data[0]));
        }
        #endregion

        #region Time span
        /// <summary>
        /// 3 BCD bytes [hours, min, sec] to a time span.
        /// </summary>
        public static TimeSpan ArrayToTimeSpan(byte[] _data)
        {
            if (_data == null || _data.Length < 3) { throw new ArgumentException("3 BCD bytes expected"); }
            // Hours over 23 roll into days: 0x26 gives 1.02:00:00.
            return new TimeSpan(ToByte(_data[0]), ToByte(_data[1]), ToByte(_data[2]));
        }

        /// <summary>
        /// A time span (below 100 hours) to 3 BCD bytes [hours, min, sec].
        /// </summary>
        public static byte[] TimeSpanToArray(TimeSpan _span)
        {
            // Days fold into hours: 1 day 2 hours gives 0x26. From 100 hours on, the hours wrap:
            // 100 gives 0x00.
            return new byte[]
            {
                FromByte((byte)(_span.Days * 24 + _span.Hours)),
                FromByte((byte)_span.Minutes),
                FromByte((byte)_span.Seconds)
            };
        }
        #endregion
    }
}
