/*
 * Builds logs in memory and checks how TELIDCalculations turns them into value lists, heating
 * values and trimmed logs. Dataset creates one header per call, and its values are one minute
 * apart from a fixed UTC start. Log wraps the headers with a fixed serial number and logger type.
 * The time-range arguments are passed through ToLocalTime.
 */
using System;
using System.Collections.Generic;
using System.IO;
using caltatra.DevTools.Serializer;
using GlobalSettings;
using TELIDProtocol;
using TELIDProtocol.TELID.DataStructures;
using TELIDReport.PDF;
using Xunit;

namespace TELIDsoft6.Tests.Report
{
    public class TELIDCalculationsTests
    {
        private static readonly DateTime Start = new DateTime(2026, 3, 1, 8, 0, 0, DateTimeKind.Utc);

        /// <summary>One dataset per temperature, a minute apart</summary>
        private static TELIDHeader Dataset(int _minute, byte _format, params double[] _temperatures)
        {
            // DatasetNumber is the start minute, and LoggedValues starts empty so that the loop
            // below can fill it.
            var header = new TELIDHeader { DatasetNumber = (uint)_minute, DataFormat = _format, Time = Start.AddMinutes(_minute), LoggedValues = new List<TELIDValue>() };
            for (int i = 0; i < _temperatures.Length; i++)
                header.LoggedValues.Add(new TELIDValue((uint)(_minute + i), Start.AddMinutes(_minute + i), new Value(_temperatures[i], "°C")));
            return header;
        }

        private static TELIDLogContents Log(params TELIDHeader[] _headers)
        {
            var contents = new TELIDLogContents { T_SerialNum = "12345678", T_LoggerType = "TELID® 312" };
            contents.Headers.AddRange(_headers);
            return contents;
        }

        [Fact]
        public void SavedLog_LoadedBack_GivesTheF0OfTheReportSettings()
        {
            // TELIDReadLog saves the log as XML, TELIDReport loads it and adds F0 with the report settings (z 10, from 100 °C)
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            // The two datasets give four values at minutes 0 to 3: 121.1, 131.1, 111.1 and 95.0
            // °C.
            Assert.True(XML.SaveToXML(file, Log(Dataset(0, DatasetFormats.Format_312, 121.1, 131.1), Dataset(2, DatasetFormats.Format_312, 111.1, 95.0))));
            Assert.True(XML.LoadFromXML(file, out TELIDLogContents loaded));
            File.Delete(file);

            EquivalentTimeCalculation f0 = new ReportSettings().EquivalentF0_Params;
            List<TELIDValue> values = TELIDCalculations.GetValueList(loaded);

            Assert.Equal(4, values.Count);
            // With the standard F0 reference of 121.1 °C and z 10, one minute each gives 1 + 10 +
            // 0.1 = 11.1, and 95.0 adds nothing because it lies below the 100 °C minimum.
            Assert.Equal(11.1, TELIDCalculations.CalculateF0(values, f0.z, f0.MinTempValue));
        }

        [Fact]
        public void EquivalentTime_CountsOnlyValuesInsideTheTemperatureWindow()
        {
            List<TELIDValue> values = TELIDCalculations.GetValueList(Log(Dataset(0, DatasetFormats.Format_312, 80.0, 90.0, 100.0, 60.0)));

            // 111.01 is 1 + 10 + 100 + 0.01, that is 10^((T − 80)/10) for 80, 90, 100 and 60 °C.
            Assert.Equal(111.01, TELIDCalculations.CalculateA0(values));
            // With 70 to 85 as the window, only 80.0 is counted, and at the 80 reference it adds
            // 10^0 = 1.
            Assert.Equal(1.0, TELIDCalculations.CalculateEquivalentTime(values, 10.0, 80.0, 70.0, 85.0));
        }

        [Fact]
        public void ValueList_KeepsCompressedAndLeavesOutEventDatasets_CountKeepsDatasetsWithoutValues()
        {
            TELIDHeader secure = Dataset(5, DatasetFormats.Format_Secure, 999.0);
            TELIDHeader empty = new TELIDHeader { Time = Start.AddMinutes(6) };
            TELIDHeader compressed = Dataset(3, (byte)TypesInfo.DataFormats.Logging_Cur_List, 22.0);
            TELIDLogContents log = Log(Dataset(0, DatasetFormats.Format_312, 20.0, 21.0), compressed, secure, empty);

            // Two values come from the 312 dataset and one from the compressed list; the secure
            // dataset and the empty header add nothing.
            Assert.Equal(3, TELIDCalculations.GetValueList(log).Count);
            // The range from minute 0 to minute 5 counts 4, so the overload also includes the
            // secure dataset's value at minute 5.
            Assert.Equal(4, TELIDCalculations.GetValueList(log, Start.ToLocalTime(), Start.AddMinutes(5).ToLocalTime()).Count);
            // The total is 5, so the empty header counts once even though it has no values.
            Assert.Equal(5, TELIDCalculations.GetNumberOfTotalValues(log));
        }

        [Fact]
        public void RemoveValues_CutsTheLogToTheZoomedTimeRange()
        {
            TELIDLogContents log = Log(Dataset(0, DatasetFormats.Format_312, 20.0, 21.0), Dataset(2, DatasetFormats.Format_312, 22.0, 23.0), Dataset(4, DatasetFormats.Format_312, 24.0));

            // Keeping minutes 1 to 2 leaves 21.0 from the first dataset and 22.0 from the second,
            // drops 23.0 at minute 3, and removes the minute-4 dataset entirely.
            TELIDCalculations.RemoveValuesFromLogContents(log, Start.AddMinutes(1).ToLocalTime(), Start.AddMinutes(2).ToLocalTime());

            Assert.Equal(2, log.Headers.Count);
            Assert.Equal(new[] { 21.0 }, log.Headers[0].LoggedValues.ConvertAll(v => v.Values[0].value));
            Assert.Equal(new[] { 22.0 }, log.Headers[1].LoggedValues.ConvertAll(v => v.Values[0].value));
        }
    }
}
