using Converter = caltatra.DevTools.Converter;
using System;
using System.Collections.Generic;

namespace TELIDProtocol.TELID.Helpers
{
    /// <summary>
    /// Abbildungen der Zeit in .net-Zeitformat <see cref="DateTime"/>.
    /// </summary>
    public class TimeConvert
    {

        private static readonly DateTime UnixEpochTimeUtc = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// ermittle .net-Zeitformat <see cref="DateTime"/> von der UNIX-Zeit.
        /// </summary>
        /// <param name="_byteArray">bytes im Format: LSByte zuerst</param>
        /// <param name="_firstLsB">false= [MSB, ... LSB]; true=[LSB, ... MSB]</param>
        public static DateTime GetDateTimeFromUnixEpochSeconds(byte[] _byteArray, bool _firstLsB = true)
        {
            // Reads exactly the first four bytes; a shorter array throws IndexOutOfRangeException.
            // Example, LSB first: {0x10, 0x27, 0x00, 0x00} = 10000 s = 1970-01-01 02:46:40 UTC.
            long toCalc;
            if (_firstLsB)
                //LSB First: [LSB, ... MSB]
                toCalc = _byteArray[0]
                         + _byteArray[1] * 0x100
                         + _byteArray[2] * 0x10000
                         + _byteArray[3] * 0x1000000;
            else
                //MSB First: [MSB, ... LSB]
                toCalc = _byteArray[0] * 0x1000000
                         + _byteArray[1] * 0x10000
                         + _byteArray[2] * 0x100
                         + _byteArray[3];
            // Zero or below is treated as no time set and maps to 2099-12-31 (Kind unspecified),
            // which the Year < 2099 checks in StringHelper leave out.
            if (toCalc > 0)
                return UnixEpochTimeUtc.AddMilliseconds(toCalc * 1000.0);
            else
                return new DateTime(2099, 12, 31);
        }

        /// <summary>
        /// erstelle die UNIX-Zeit <see cref="byte"/>[] im Format [LSByte ,... , MSByte] von einem <see cref="DateTime"/>
        /// </summary>
        /// <param name="_firstLsb">ignored; the bytes are always returned as [LSB, ... MSB]</param>
        public static byte[] GetByteArrayUnixEpochSecondsFromDateTime(DateTime _toConvert, bool _firstLsb = true)
        {
            // DateTime subtraction ignores Kind, so a local time is counted as if it were UTC.
            TimeSpan utcTimeSpan = _toConvert - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

            // because the unix time can exceed integer max
            // it is needed to first convert to long to prevent the integer overflow
            long number = (long)utcTimeSpan.TotalSeconds;

            // Only the low 32 bits are kept. Example: 2000-01-01 00:00:00 = 946684800 = 0x386D4380
            // gives {0x80, 0x43, 0x6D, 0x38}.
            return new byte[]
            {
                (byte)(number & 0x000000FF),
                (byte)((number & 0x0000FF00) >> 8),
                (byte)((number & 0x00FF0000) >> 16),
                (byte)((number & 0xFF000000) >> 24)
            };
        }

        /// <summary>
        /// von der reversed-Array werden die Zeit Infos Extrahiert
        /// </summary>
        /// <param name="_data">Array in der Form [YY] ... [sec]</param>
        public static DateTime ArrayReversedToDateTime(byte[] _data)
        {
            // Reverses the caller's array in place, so the caller sees it reordered afterwards.
            Array.Reverse(_data);

            return Converter.BCD.ArrayToDateTime(_data);


        }

        /// <summary>
        /// die Zeit Infos werden in ein reversed-Array verpackt
        /// </summary>
        /// <returns>Array in der Form [YY] ... [sec]</returns>
        public static byte[] DateTimeToArrayReversed(DateTime _data)
        {
            List<byte> returnByte = new List<byte>();

            returnByte.AddRange(Converter.BCD.DateTimeToArray(_data, true));
            returnByte.Reverse();

            return returnByte.ToArray();
        }
    }
}
