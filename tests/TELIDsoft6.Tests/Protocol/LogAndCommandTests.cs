/*
 * Decodes TELID logs and builds a write command from hand-made status, sensor, calibration and log
 * blocks. Each test first fills a TelidInfo from product bytes or a DIN serial plus its status,
 * sensor or calibration data, and only then passes the log bytes to TELIDLogging.GetValues.
 * GetValues takes the dataset count, sample time, unit and calibration from that info. The tests
 * show that a log shorter than the dataset count is cut at its end, not padded. The last test
 * turns edited sensor parameters into a block and checks the command bytes built to write it.
 */
using System.Collections.Generic;
using System.Linq;
using caltatra.DevTools.Communication;
using caltatra.DevTools.Communication.InterfaceControl;
using caltatra.DevTools.Communication.Protocols;
using TELIDProtocol;
using TELIDProtocol.Communication;
using TELIDProtocol.TELID;
using TELIDProtocol.TELID.DataStructures;
using TELIDProtocol.TELID.MemMapNfc;
using caltatra.DevTools.DataStructures.NFC.TLV_Blocks;
using TELIDProtocol.TELIDSensor;
using Xunit;

namespace TELIDsoft6.Tests.Protocol
{
    /// <summary>
    /// Shares an xUnit collection with TelidInfoTests, so these tests never run in parallel with
    /// the test that switches the global temperature unit.
    /// </summary>
    [Collection("TELIDProtocol")]
    public class LogAndCommandTests
    {
        /// <summary>
        /// Builds a v2 TELID312 whose sensor block sets a 5-minute sample time; that sample time
        /// spaces the logged times in the tests below.
        /// </summary>
        private static TelidInfo T312(int _datasets)
        {
            TelidInfo info = TelidInfo.InitFromTelid001(815);
            info.SetPcPv001(0x12, 0x03, 0x00);
            info.SetHfv2_Block5Status(new List<byte>(TelidBlocks.V2Status(_datasets, 300)));
            info.SetHfv2_Block6Sensor(new List<byte>(TelidBlocks.T312Sensor()));
            return info;
        }

        [Fact]
        public void V2Log_DecodedIntoValuesAndTimes()
        {
            TELIDHeader[] headers = TELIDLogging.GetValues(T312(1), TemperatureUnits.GradCelsius, PressureUnits.mbar, TelidBlocks.V2Log(0x1900, 0x1A00, 0x1880));

            TELIDHeader header = Assert.Single(headers);
            // Raw 0x1900 is 6400, or 400 sixteenths of a degree in the upper 12 bits, giving 25.0;
            // 0x1A00 and 0x1880 give 26.0 and 24.5 the same way.
            Assert.Equal(new[] { 25.0, 26.0, 24.5 }, header.LoggedValues.Select(v => v.Values[0].value));
            Assert.Equal("°C", header.LoggedValues[0].Values[0].unit);
            // The times step by the 5-minute sample time, counted from the start in the status
            // block.
            Assert.Equal(new[] { 0, 5, 10 }, header.LoggedValues.Select(v => (int)(v.LogTime - TelidBlocks.Start).TotalMinutes));
        }

        [Fact]
        public void V1Log_EndingBeforeTheDatasetCount_StopsAtTheEnd()
        {
            TelidInfo info = TelidInfo.InitFromTelid001(4711);
            info.SetPcPv001(0x11, 0x10, 0x00);
            byte[] status = new byte[64];
            TelidBlocks.Put(status, 16, 0x40, 0x20);                  // 32 log bytes: 16 datasets
            // One-minute sample time in the minutes byte.
            status[21] = 1;
            info.SetHfv1_BlockFEStatus(new List<byte>(status));

            // Ten log bytes hold only five 2-byte values, so decoding stops there although the
            // status counts 16.
            TELIDHeader[] headers = TELIDLogging.GetValues(info, TemperatureUnits.GradCelsius, PressureUnits.mbar, new byte[10]);

            Assert.Equal(16u, info.DataSets_TotalNumber);
            Assert.Equal(5, headers[0].LoggedValues.Count);
        }

        [Fact]
        public void NfcLog_EndingBeforeTheDatasetCount_StopsAtTheEnd()
        {
            TelidInfo info = TelidInfo.InitFromTelidDinSerial("25SQCMICSNK000000042");
            info.SetHfnfc_Status(TelidBlocks.NfcStatus(9));
            // the measurements as the TELID.nfc sends them: offset, count, format, two bytes, then 0.1 °C values
            byte[] log = { 0x00, 0x00, 4, 0x00, 0, 0, 0xFA, 0x00, 0xFB, 0x00, 0xFC, 0x00, 0xFD, 0x00 };

            TELIDHeader[] headers = TELIDLogging.GetValues(info, TemperatureUnits.GradCelsius, PressureUnits.mbar, log);

            Assert.Equal(9u, info.DataSets_TotalNumber);
            // The values are little-endian tenths of a degree, so 0xFA 0x00 is 250, or 25.0; only
            // the four values sent are decoded, not the nine the status counts.
            Assert.Equal(new[] { 25.0, 25.1, 25.2, 25.3 }, headers.Single().LoggedValues.Select(v => v.Values[0].value));
        }

        [Fact]
        public void NfcMeasurementsAnswer_GivesItsOffsetAndCount()
        {
            // GET_MEASUREMENTS answer of a later chunk: tag 0x01, the offset 0x0120 in bytes 6-7, 3 values
            byte[] answer = { 0x46, 0x01, 0, 0, 0, 0, 0x20, 0x01, 3, 0x00, 0, 0, 0xFA, 0x00, 0xFB, 0x00, 0xFC, 0x00 };
            NdefMessageTlv.NDEF_Record[] records = { NdefMessageTlv.NDEF_Record.GetExternalTypeRecord("caltatra.de:25SQCMICSN", answer) };

            // The offset is little-endian, so the bytes 0x20 0x01 give 0x0120; the read count adds
            // this chunk's 3 values to that offset.
            Assert.Equal(0x0120, HfNfc_LoggingFunctions.GetMeasurementsOffset(records));
            Assert.Equal(0x0120 + 3, HfNfc_LoggingFunctions.GetRawMeasurementsReadCount(records));
        }

        [Fact]
        public void V1Log_UsesTheCalibrationOfItsFamily()
        {
            TelidInfo info = TelidInfo.InitFromTelid001(4711);
            info.SetPcPv001(0x11, 0x10, 0x00);
            byte[] calibration = new byte[128];
            // 2026-03-14, offset calibration (kind 1), valid, range 1 .. 100 °C, +0.5 °C
            TelidBlocks.Put(calibration, 0, 0x26, 0x03, 0x14, 0, 1, 1, 0, 1, 0x00, 0x80, 0x32, 0x00, 0x00, 0x40);
            info.AddCalibrationBytes(calibration);
            byte[] status = new byte[64];
            // Two log bytes: one dataset.
            TelidBlocks.Put(status, 16, 0x40, 0x02);
            status[21] = 1;
            info.SetHfv1_BlockFEStatus(new List<byte>(status));

            TELIDHeader[] headers = TELIDLogging.GetValues(info, TemperatureUnits.GradCelsius, PressureUnits.mbar, new byte[] { 0x0A, 0x00 });

            Assert.IsType<TELID311CalibrationDataset>(info.CalibrationDecoded);
            // The +0.5 offset is applied to the single value, giving 20.5; the calibration must
            // decode as the T311 family's dataset for this to happen.
            Assert.Equal(20.5, headers[0].LoggedValues.Single().Values[0].value);
        }

        private static InterfaceControl SerialReader()
        {
            // Serves only as the interface argument that the command builder needs.
            return new InterfaceControl(new ReaderConnectionSettings { PortType = (byte)ReaderConnectionSettings.PORT_TYPE.COM });
        }

        [Fact]
        public void SensorParameters_SetLimits_GiveTheBlockThatCmdsWrites()
        {
            TelidInfo info = T312(1);
            TELID312_Parameters sensor = (TELID312_Parameters)info.Hfv2_Block6Sensor;

            sensor.SetNewParameters(0, 10, 0, -5, true, 30, true, 1);
            byte[] block = sensor.ToArray();
            Command write = Cmds.Get_TELID128_WriteBlock(SerialReader(), info, 6, block, "Write sensor block").Single();

            // ToArray puts 00 02 03 in front, not the 00 06 06 of the block read in; the last
            // assert puts 00 06 06 back so that the constructor accepts the block.
            Assert.Equal(new byte[] { 0x00, 0x02, 0x03 }, block.Take(3));
            Assert.Equal(new byte[] { 0xFB, 0x00, 0x1E, 0x00 }, block.Skip(16).Take(4));   // -5 and 30 °C, 1/16 °C << 4
            Assert.Equal(new byte[] { 0x00, 0x10, 0x00 }, block.Skip(27).Take(3));
            // The third byte, 131, is the 3 bytes before the block plus its 128 bytes, as the next
            // assert shows by skipping 3.
            Assert.Equal(new byte[] { 0x01, 0xDA, 131, 0x00, 0x00, 0x06 }, write.Bytes.Take(6));
            Assert.Equal(block, ProtocolCheck.GetDataInAnswer(write.Bytes.ToArray(), false).Skip(3));
            // Reading the written block back must give the -5 limit again.
            Assert.Equal(-5, new TELID312_Parameters(block.Select((b, i) => i < 3 ? new byte[] { 0, 6, 6 }[i] : b).ToArray()).LimitMin);
        }
    }
}
