/*
 * Checks converters and frame builders against hand-worked bytes: BCD dates and spans both ways,
 * the CRC16 of iID3000 frames and the byte-sum check byte of iID2000 frames.
 */
using System;
using caltatra.DevTools;
using caltatra.DevTools.Communication.Protocols;
using caltatra.DevTools.Converter;
using Xunit;

namespace TELIDsoft6.Tests.DevTools
{
    public class ConverterTests
    {
        [Fact]
        public void Bcd_DateTime_RoundTrip_InClockOrder()
        {
            DateTime time = new DateTime(2026, 12, 10, 18, 42, 7, DateTimeKind.Utc);

            byte[] bcd = BCD.DateTimeToArray(time, true);

            // Seconds, minutes and hours come first, then 04 (this date is a Thursday), then day,
            // month and two-digit year.
            Assert.Equal(new byte[] { 0x07, 0x42, 0x18, 0x04, 0x10, 0x12, 0x26 }, bcd);
            DateTime back = BCD.ArrayToDateTime(bcd, true);
            Assert.Equal(time, back);
            Assert.Equal(DateTimeKind.Utc, back.Kind);
        }

        [Fact]
        public void Bcd_TimeSpanAndDate()
        {
            TimeSpan span = new TimeSpan(1, 2, 3, 4);

            // 1 day and 2 hours make 26 whole hours, so the span packs as hours, minutes and
            // seconds: 26 03 04.
            Assert.Equal(new byte[] { 0x26, 0x03, 0x04 }, BCD.TimeSpanToArray(span));
            Assert.Equal(span, BCD.ArrayToTimeSpan(new byte[] { 0x26, 0x03, 0x04 }));
            Assert.Equal(new DateTime(2021, 3, 31), BCD.ArrayToDate(new byte[] { 0x31, 0x03, 0x21 }));
        }

        [Fact]
        public void Crc16_OverFramePlusCrc_IsZero()
        {
            // the iID3000 frame of "read reader ID" carries its CRC at the end
            byte[] frame = ProtocolCommands.get3000Command(0xF6, null, false);

            Assert.Equal(new byte[] { 0x01, 0xF6, 0x00 }, frame[..3]);
            // With the CRC appended high byte first, the CRC over frame plus CRC is zero; 29 B1 is
            // the CRC-16/CCITT-FALSE check value of "123456789".
            Assert.Equal(new byte[] { 0, 0 }, Checksum.GetCRC16(frame));
            Assert.Equal(new byte[] { 0x29, 0xB1 }, Checksum.GetCRC16(ASCII.ToByteArray("123456789")));
        }

        [Fact]
        public void Mod256_IsTheByteSum()
        {
            byte[] frame = ProtocolCommands.get2000Command(0xF0, new byte[] { 0x80, 0x90 }, false);

            // The check byte is 01+F0+02+80+90 = 0x203, cut to its low byte 03.
            Assert.Equal(new byte[] { 0x01, 0xF0, 0x02, 0x80, 0x90, 0x03 }, frame);
        }
    }
}
