using System;
using caltatra.DevTools;
using caltatra.DevTools.Communication.Protocols;
using caltatra.DevTools.Converter;
using Record = caltatra.DevTools.Converter.Record;
using Xunit;

namespace TELIDsoft6.Tests.DevTools
{
    public class ConverterTests
    {
        [Fact]
        public void HexText_BothWays_WithAndWithoutSeparator()
        {
            byte[] data = { 0x01, 0x1B, 0x88, 0xFF };

            Assert.Equal("011B88FF", HEXString.FromByteArray(data));
            Assert.Equal("01 1B 88 FF", HEXString.FromByteArray(data, " "));
            Assert.Equal(data, HEXString.ToByteArray("011b88FF"));
            Assert.Equal(data, HEXString.ToByteArray("01 1B-88:FF"));
            Assert.Equal(0x4A, HEXString.ToByte("4A"));
        }

        [Fact]
        public void AsciiText_BothWays_AndAsciiOfHexText()
        {
            Assert.Equal("QCMICS", ASCII.FromByteArray(ASCII.ToByteArray("QCMICS")));
            Assert.Equal(new byte[] { 0x30, 0x31, 0x41, 0x32 }, ASCII_Bytes.FromByteArray(new byte[] { 0x01, 0xA2 }));
        }

        [Fact]
        public void SixBitAscii_DecodesUntilFiller()
        {
            // "QC" = 0x11 0x03 in 6 bits, then the 0x20 filler: 010001 000011 100000
            byte[] data = { 0b01000100, 0b00111000, 0b00000000 };
            Assert.Equal("QC", ASCII_6bit.ToASCIIString(data, 0));
        }

        [Fact]
        public void Bcd_Bytes_BothWays()
        {
            Assert.Equal(59, BCD.ToByte(0x59));
            Assert.Equal(0x59, BCD.FromByte(59));
            Assert.Equal(0x00, BCD.FromByte(0));
        }

        [Fact]
        public void Bcd_DateTime_RoundTrip_InClockOrder()
        {
            DateTime time = new DateTime(2026, 12, 10, 18, 42, 7, DateTimeKind.Utc);

            byte[] bcd = BCD.DateTimeToArray(time, true);

            Assert.Equal(new byte[] { 0x07, 0x42, 0x18, 0x04, 0x10, 0x12, 0x26 }, bcd);
            DateTime back = BCD.ArrayToDateTime(bcd, true);
            Assert.Equal(time, back);
            Assert.Equal(DateTimeKind.Utc, back.Kind);
        }

        [Fact]
        public void Bcd_TimeSpanAndDate()
        {
            TimeSpan span = new TimeSpan(1, 2, 3, 4);

            Assert.Equal(new byte[] { 0x04, 0x03, 0x26 }, BCD.TimeSpanToArray(span));
            Assert.Equal(span, BCD.ArrayToTimeSpan(BCD.TimeSpanToArray(span)));
            Assert.Equal(new DateTime(2021, 3, 31), BCD.ArrayToDate(new byte[] { 0x31, 0x03, 0x21 }));
        }

        [Fact]
        public void RecordTime_RoundTrip()
        {
            DateTime time = new DateTime(2026, 1, 2, 3, 4, 5, 678);
            Assert.Equal("2026-01-02T03:04:05:678", Record.ToRecordTimeStr(time));
            Assert.Equal(time, Record.FromRecordTimeStr(Record.ToRecordTimeStr(time)));
        }

        [Fact]
        public void Crc16_OverFramePlusCrc_IsZero()
        {
            // the iID3000 frame of "read reader ID" carries its CRC at the end
            byte[] frame = ProtocolCommands.get3000Command(0xF6, null, false);

            Assert.Equal(new byte[] { 0x01, 0xF6, 0x00 }, frame[..3]);
            Assert.Equal(new byte[] { 0, 0 }, Checksum.GetCRC16(frame));
            Assert.Equal(new byte[] { 0x29, 0xB1 }, Checksum.GetCRC16(ASCII.ToByteArray("123456789")));
        }

        [Fact]
        public void Mod256_IsTheByteSum()
        {
            byte[] frame = ProtocolCommands.get2000Command(0xF0, new byte[] { 0x80, 0x90 }, false);

            Assert.Equal(new byte[] { 0x01, 0xF0, 0x02, 0x80, 0x90, 0x03 }, frame);
        }
    }
}
