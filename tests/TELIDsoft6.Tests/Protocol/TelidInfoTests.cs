/*
 * Tests TelidInfo by creating it from a serial number, feeding it raw block bytes in the form each
 * technology reads them, and checking what it derives: type, logging state, dataset counts, blocks
 * to read, sample time and start and stop times. The technologies covered are v1 (blocks 0 and
 * FE), v2 (blocks 0, 5 and 6), pro (blocks 0 to 3 wrapped as pass-through answers) and NFC (NDEF
 * status records). V1Status and ProBlock build inputs here, while TelidBlocks supplies shared
 * fixtures such as Start. One test switches the static temperature unit and restores it in a
 * finally block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using caltatra.DevTools.Converter;
using caltatra.DevTools.DataStructures.NFC.TLV_Blocks;
using TELIDProtocol;
using TELIDProtocol.TELID;
using TELIDProtocol.TELID.Helpers;
using TELIDProtocol.TELIDSensor;
using Xunit;
using static TELIDProtocol.SupportedTELIDConstants;

namespace TELIDsoft6.Tests.Protocol
{
    /// <summary>
    /// xUnit does not run tests of one collection in parallel. This matters because the Fahrenheit
    /// test changes the static Calculations.ConfiguredUnit_Temperature, which other tests depend
    /// on.
    /// </summary>
    [Collection("TELIDProtocol")]
    public class TelidInfoTests
    {
        /// <summary>
        /// TELID v1 status block FE: log pointers from 0x4000, mode, sample time, start time (reversed BCD).
        /// </summary>
        private static byte[] V1Status(byte _mode, int _byteCounter)
        {
            byte[] block = new byte[64];
            TelidBlocks.Put(block, 0, 0x44, 0x00);                                           // max. log pointer: 1024 bytes
            // The byte counter is written as a pointer above 0x4000: high byte 0x40 plus the
            // counter's upper bits, then the low byte. For example, 32 gives 0x40, 0x20.
            TelidBlocks.Put(block, 16, (byte)(0x40 + (_byteCounter >> 8)), (byte)_byteCounter);
            block[19] = _mode;
            block[21] = 5;                                                                  // 5 min
            // The start time is encoded as BCD and then reversed, because the v1 status block
            // stores it in reverse order. Pro status blocks take the same BCD without reversing.
            byte[] start = BCD.DateTimeToArray(TelidBlocks.Start, true);
            Array.Reverse(start);
            TelidBlocks.Put(block, 25, start);
            return block;
        }

        [Fact]
        public void Telid001_UidAndStatusBlock()
        {
            TelidInfo info = TelidInfo.InitFromTelid001(4711);
            info.SetPcPv001(0x11, 0x10, 0x00);
            // Mode 0x01 marks the tag as logging. The byte counter 32 gives 16 datasets, two bytes
            // each, which fit in one data block to read.
            info.SetHfv1_BlockFEStatus(new List<byte>(V1Status(0x01, 32)));

            Assert.Equal(SupportedTELID_Enum.T311, info.EnumType);
            Assert.Equal(TelidTechnologyType.Hf001_v1, info.TelidTechno);
            Assert.Equal("4711", info.SerialNumberString);
            Assert.True(info.IsLogging);
            Assert.Equal(16u, info.DataSets_TotalNumber);
            Assert.Equal(1u, info.NumberOfDataBlocksToRead);
            Assert.Equal(TimeSpan.FromMinutes(5), info.SampleTime);
            Assert.Equal(TelidBlocks.Start, info.TimeStart);
            // The maximum pointer 0x4400 minus 0x4000 leaves 1024 bytes. At two bytes a dataset
            // that is 512 datasets, and 512 × 5 min past the start gives the stop time.
            Assert.Equal(TelidBlocks.Start.AddMinutes(512 * 5), info.TimeStop);
        }

        [Fact]
        public void Telid001_T343WithCalibration_ReadsItsStatusBlock()
        {
            TelidInfo info = TelidInfo.InitFromTelid001(12);
            info.SetPcPv001(0x50, 0x31, 0x00);
            // Calibration bytes are added before the status block arrives. The test checks that
            // the T343 type still reads its own status block and decodes the calibration into a
            // TELID343CalibrationDataset.
            info.AddCalibrationBytes(new byte[] { 0xD1, 0x14, 0x3F, 0x80, 0, 0, 0x40, 0, 0, 0, 0xFB, 0, 0x0A, 0 });

            info.SetHfv1_BlockFEStatus(new List<byte>(V1Status(0x00, 16)));

            Assert.Equal(SupportedTELID_Enum.T343, info.EnumType);
            Assert.IsType<TELID343CalibrationDataset>(info.CalibrationDecoded);
            Assert.Equal(new DateTime(2026, 2, 5), info.CalibrationDecoded.CalibrationDate);
            Assert.Equal(TimeSpan.FromMinutes(5), info.SampleTime);
        }

        [Fact]
        public void T311ace_Block0BeforeFE_TakesTheInitBlocks()
        {
            TelidInfo info = TelidInfo.InitFromTelid001(311);
            info.SetPcPv001(0x11, 0x31, 0x00);
            List<byte> init = new List<byte>();
            init.AddRange(BitConverter.GetBytes(3072f));                                    // Vo
            init.AddRange(BitConverter.GetBytes(1000f));                                    // Rx
            init.AddRange(BitConverter.GetBytes(1000f));                                    // Off (PT1000)
            // The three floats go in as init bytes before block 0. Block 0 then uses them to turn
            // the T311_ace raw limits into PT1000 temperatures.
            info.AddInitBytes(init.ToArray());
            byte[] general = new byte[64];
            TelidBlocks.Put(general, 48, 0x00, 0x00, 0x20, 0x00);                            // raw limits 0 and 512
            // Byte 31 holds the sample time in minutes. Later tests show byte 33 holding seconds.
            general[31] = 5;

            // Block 0 is set before block FE here. The assertions show that the sensor parameters
            // come out as the PT1000 variant.
            info.SetHfv1_Block0General(new List<byte>(general));
            info.SetHfv1_BlockFEStatus(new List<byte>(V1Status(0x00, 16)));

            Assert.Equal(SupportedTELID_Enum.T311_ace, info.EnumType);
            TELID311_pt1000_Parameters sensor = Assert.IsType<TELID311_pt1000_Parameters>(info.Hfv1_Block0General.SensorParameters);
            Assert.Equal(0, sensor.LimitMin);
            Assert.Equal(23, sensor.LimitMax);                                              // 1087 ohm: 22.6 °C
            Assert.Equal(TimeSpan.FromMinutes(5), info.SampleTime);
        }

        [Fact]
        public void T311_Block0InFahrenheit_ShowsTheLimitsOnceConvertedAndWritesThemAndTheSampleTimeBack()
        {
            TelidInfo info = TelidInfo.InitFromTelid001(311);
            info.SetPcPv001(0x11, 0x10, 0x00);
            byte[] general = new byte[64];
            TelidBlocks.Put(general, 48, 0x00, 0x00, 0x0C, 0x80);                            // 0 °C and 25 °C
            general[31] = 5;

            // The unit is switched before block 0 is parsed, so the limits are converted as they
            // are read in.
            Calculations.ConfiguredUnit_Temperature = TemperatureUnits.GradFahrenheit;
            try
            {
                info.SetHfv1_Block0General(new List<byte>(general));
                TELID311_Parameters sensor = Assert.IsType<TELID311_Parameters>(info.Hfv1_Block0General.SensorParameters);
                // The raw limits 0 °C and 25 °C appear as 32 °F and 77 °F.
                Assert.Equal(32, sensor.LimitMin);
                Assert.Equal(77, sensor.LimitMax);

                // Writing the Fahrenheit limits back reproduces the original raw bytes, so the
                // conversion round-trips without drift.
                sensor.SetNewParameters(0, 5, 0, sensor.LimitMax, sensor.LimitMin);
                Assert.Equal(new byte[] { 0x00, 0x00, 0x0C, 0x80 }, sensor.ToArray().Skip(48).Take(4));

                // 1 min 30 s is 90 s, which fits the seconds byte. The minutes byte is therefore
                // written as 0, with 90 s in byte 33.
                sensor.SetNewParameters(0, 1, 30, sensor.LimitMax, sensor.LimitMin);
                Assert.Equal(new byte[] { 0, 0, 90 }, sensor.ToArray().Skip(31).Take(3));           // minutes byte 0, 90 seconds
                // The change made through the sensor object also appears in the info's block 0
                // bytes.
                Assert.Equal(new byte[] { 0, 0, 90 }, info.Hfv1_Block0General.ToArray(0).Skip(31).Take(3));

                // 10 min 20 s is 620 s, which is more than one byte can hold. Whole minutes are
                // stored instead and the 20 s are dropped.
                sensor.SetNewParameters(0, 10, 20, sensor.LimitMax, sensor.LimitMin);
                Assert.Equal(new byte[] { 10, 0, 0 }, sensor.ToArray().Skip(31).Take(3));           // 620 s fit no seconds byte: minutes

                // 5 hours is 300 minutes, more than the one-byte minutes field allows, so the
                // value is clamped to 255.
                sensor.SetNewParameters(5, 0, 0, sensor.LimitMax, sensor.LimitMin);
                Assert.Equal(255, info.Hfv1_Block0General.ToArray(0)[31]);                          // 300 min: the longest, 255 min
            }
            finally
            {
                Calculations.ConfiguredUnit_Temperature = TemperatureUnits.GradCelsius;
            }
        }

        [Fact]
        public void V2_BlockSet_0_5_6()
        {
            TelidInfo info = TelidInfo.InitFromTelid001(815);
            info.SetPcPv001(0x12, 0x03, 0x00);
            byte[] general = TelidBlocks.Block128(0, 1);
            // The three bytes at offset 64 are read big-endian as the reader ID 0x010203.
            TelidBlocks.Put(general, 64, 0x01, 0x02, 0x03);
            info.SetHfv2_Block0General(new List<byte>(general));
            info.SetHfv2_Block5Status(new List<byte>(TelidBlocks.V2Status(2, 300)));
            info.SetHfv2_Block6Sensor(new List<byte>(TelidBlocks.T312Sensor()));

            Assert.Equal(SupportedTELID_Enum.T312, info.EnumType);
            Assert.Equal(TelidTechnologyType.Hf001_v2, info.TelidTechno);
            Assert.Equal(0x010203, info.Hfv2_Block0General.ReaderID);
            Assert.True(info.IsLogging);
            Assert.Equal(TelidBlocks.Start, info.TimeStart);
            Assert.Equal(2u, info.DataSets_TotalNumber);
            Assert.Equal(3u, info.NumberOfDataBlocksToRead);
            Assert.Equal(TimeSpan.FromMinutes(5), info.SampleTime);
            // Block 6 is parsed into the parameter class that matches the T312 type, and the
            // limits are read from it.
            TELID312_Parameters sensor = Assert.IsType<TELID312_Parameters>(info.Hfv2_Block6Sensor);
            Assert.Equal(2, sensor.LimitMin);
            Assert.Equal(8, sensor.LimitMax);
        }

        [Fact]
        public void V2SensorBlock_ReadForDiagnose_TakesTheSensorTypeAndCounterOfTheBlock()
        {
            byte[] block = TelidBlocks.Block128(6, 6);
            // Bytes 63 and 127 get different values so the assertions can show which of them
            // supplies the sensor type when reading for diagnose.
            block[63] = 0x11;
            // The counter at offset 112 is read big-endian: 0, 0, 1, 0 gives 256.
            TelidBlocks.Put(block, 112, 0, 0, 1, 0);
            block[127] = 0x22;

            Assert.Equal(0x22, new TELID382_Parameters(block, true).SensorType);
            TELID371use_Parameters use = new TELID371use_Parameters(block, true);
            Assert.Equal(0x22, use.SensorType);
            Assert.Equal(256u, use.Counter);
        }

        /// <summary>
        /// A TELID.pro block as the pass-through answer brings it: 10 info bytes, then the 128 block bytes.
        /// </summary>
        private static List<byte> ProBlock(byte[] _block)
        {
            // Ten zero bytes stand in for the info bytes that come before the block in a
            // pass-through answer, so the block itself starts at index 10.
            List<byte> answer = new List<byte>(new byte[10]);
            answer.AddRange(_block);
            return answer;
        }

        [Fact]
        public void Pro_BlockSet()
        {
            TelidInfo info = TelidInfo.InitFromTelidDinSerial("25SQCMICSOL100001234");
            byte[] general = new byte[128];
            // 0x0020 at offset 82 becomes Memory_LogSize 32.
            TelidBlocks.Put(general, 82, 0x00, 0x20);
            // Value 0x06 at offset 103 sets both feature flags that are asserted below.
            general[103] = 0x06;
            byte[] program = TelidBlocks.Block128(1, 2);
            program[16] = 0x01;
            byte[] sensor = new byte[128];
            // The sample time is stored as BCD at offset 0x1B.
            TelidBlocks.Put(sensor, 0x1B, BCD.TimeSpanToArray(TimeSpan.FromSeconds(30)));
            sensor[0x70] = 0x01;
            TelidBlocks.Put(sensor, 0x01, 0, 0, 0, 29);                                         // limit min 0.29 (two decimals)
            sensor[0x73] = 2;
            byte[] status = new byte[128];
            TelidBlocks.Put(status, 3, BCD.DateTimeToArray(TelidBlocks.Start, true));
            // Three bytes at offset 106 give the dataset total, here 7.
            TelidBlocks.Put(status, 106, 0, 0, 7);
            // Three bytes at offset 109 give the byte counter 0x000100, which is 256. Together
            // with the log settings this leads to 3 data blocks to read.
            TelidBlocks.Put(status, 109, 0, 0x01, 0x00);

            info.SetHfpro_Block0General(ProBlock(general));
            info.SetHfpro_Block1Program(ProBlock(program));
            info.SetHfpro_Block2Sensor(ProBlock(sensor));
            info.SetHfpro_Block3Status(ProBlock(status));

            Assert.Equal(SupportedTELID_Enum.T311pro, info.EnumType);
            Assert.Equal(TelidTechnologyType.HfPro, info.TelidTechno);
            Assert.Equal(0x1234, info.SerialNumber);
            Assert.Equal(32, info.Hfpro_Block0General.Memory_LogSize);
            Assert.True(info.Hfpro_Block0General.Feature_IsLogOutOfLimitsSupported);
            Assert.True(info.Hfpro_Block0General.Feature_IsLogCompressedSupported);
            Assert.Equal(TelidBlocks.Start, info.TimeStart);
            Assert.Equal(7u, info.DataSets_TotalNumber);
            Assert.Equal(256u, info.ByteCounter);
            Assert.Equal(3u, info.NumberOfDataBlocksToRead);
            Assert.Equal(TimeSpan.FromSeconds(30), info.SampleTime);
            // The limit bytes are written back exactly as they were read.
            Assert.Equal(new byte[] { 0, 0, 0, 29 }, info.Hfpro_Block2Sensor.ToArray().Skip(1).Take(4));

            // Enabling both program options sets bits 0x04 and 0x08 in byte 16 and keeps the
            // existing 0x01.
            info.Hfpro_Block1Program.SetProgramParameters(true, true);
            byte[] written = info.Hfpro_Block1Program.ToArray();
            Assert.Equal(0x01 | 0x04 | 0x08, written[16]);
            // Every byte except 16 must come back unchanged, so the option setter touches nothing
            // else in the program block.
            Assert.Equal(program.Where((b, i) => i != 16), written.Where((b, i) => i != 16));
        }

        [Fact]
        public void Nfc_StatusPayload()
        {
            TelidInfo info = TelidInfo.InitFromTelidDinSerial("25SQCMICSNK000000042");

            // The NDEF status records carry remarks, start time, sample time, dataset count and
            // limits. All of these are asserted without any other block being set.
            info.SetHfnfc_Status(TelidBlocks.NfcStatus(9));

            Assert.Equal(SupportedTELID_Enum.T312nfc, info.EnumType);
            Assert.Equal(TelidTechnologyType.Nfc, info.TelidTechno);
            Assert.True(info.HfNfc_IsFwVersion02);
            Assert.Equal("cold chain", info.RemarksText);
            Assert.Equal(TelidBlocks.Start, info.TimeStart);
            Assert.Equal(TimeSpan.FromSeconds(60), info.SampleTime);
            Assert.Equal(9u, info.DataSets_TotalNumber);
            Assert.Equal(2.0, info.Hfnfc_Status.LimitMin);
            Assert.Equal(25.0, info.Hfnfc_Status.LimitMax);

            TelidInfo firmware01 = TelidInfo.InitFromTelidDinSerial("25SQCMICSNL000000043");   // T312nfc_3T: 3 values a dataset
            NdefMessageTlv.NDEF_Record[] records = TelidBlocks.NfcStatus(9);
            // Replacing the first record with a different external-type payload changes how the
            // status is read for this second tag.
            records[0] = NdefMessageTlv.NDEF_Record.GetExternalTypeRecord("caltatra.de:25SQCMICSN", new byte[] { 0x02, 0x01, 0, 0, 0, 0, 0, 0, 0x01, 0x00, 0x01, 0x00 });
            firmware01.SetHfnfc_Status(records);
            // Integer division truncates: 2224 / 3 is 741.33, so the result is 741.
            Assert.Equal(741, firmware01.Hfnfc_Status.MaxNumDatasets);                            // 2224 values / 3
        }
    }
}
