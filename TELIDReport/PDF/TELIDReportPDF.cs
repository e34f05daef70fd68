/*
 * Builds a PDF report from one logger read-out with MigraDocCore: a page header with logo and
 * report title, a footer, tables of logger and time data, computed statistics, notes with a legend
 * image, an embedded graph image rendered by GraphWindow, and tables listing every logged record.
 * SaveReport drives the whole flow on a copy of the given contents. It asks many per-type helpers,
 * each a switch over the T_LoggerType string, for titles, number formats, column layouts and row
 * limits, then renders, saves and opens the file through the shell. AddValueTables fills
 * fixed-size tables in side-by-side blocks of one time column plus one column per value, and it
 * consumes the headers and records of the contents it is given as it goes. Shared static state
 * matters: Settings must be assigned before a report is built, the Add…Value flags are one-shot
 * switches that are cleared when read, and PDFEvent reports progress as text.
 */
using System;
using System.Threading;
using System.Windows;
using System.Globalization;
using System.Collections.Generic;

using MigraDocCore.DocumentObjectModel;
using MigraDocCore.DocumentObjectModel.Shapes;
using MigraDocCore.DocumentObjectModel.Tables;
using MigraDocCore.Rendering;
using MigraDocCore.DocumentObjectModel.MigraDoc.DocumentObjectModel.Shapes;
using PdfSharpCore.Utils;
using SixLabors.ImageSharp.PixelFormats;
using System.Diagnostics;
using System.IO;
using TELIDProtocol;
using TELIDProtocol.TELID.DataStructures;
using caltatra.DevTools;
using GlobalSettings;
using VerticalAlignment = MigraDocCore.DocumentObjectModel.Tables.VerticalAlignment;

namespace TELIDReport.PDF
{
    public static class TELIDReportPDF
    {
        #region Constants
        const int fromLeftSide = 1;
        const int firstPageImageTop = 9;
        const int firstPageTableTop = 15;
        const int normalTableTop = 3;

        /// <summary>
        /// Row limit of the value table when it shares the first page with the graph and the info
        /// tables. The header row counts against it, so at most 16 record rows fit.
        /// GetFirstPageMaxRows lowers it further for some logger types.
        /// </summary>
        const int firstPageTableMaxRows = 17;
        /// <summary>
        /// Row limit for every value table on a page of its own, header row included, which gives
        /// 109 record rows per column block. AddValueTables shrinks it when fewer records remain.
        /// </summary>
        const int normalTableMaxRows = 110;

        const int tablesPerPage = 4;
        /// <summary>
        /// Font size of the value cells. The header row of each value table overrides it with 6.
        /// </summary>
        const int tableFontSize = 5;
        /// <summary>
        /// Full timestamp format for table cells and for the generation time in the footer.
        /// </summary>
        const string tableDateTimeFormat = "yyyy-MM-dd HH:mm:ss";
        /// <summary>
        /// Offset format showing minutes and seconds only, because AddValueTables prefixes the
        /// whole hours itself. The backslash escapes the colon, as custom TimeSpan formats require
        /// for literal characters.
        /// </summary>
        const string tableTimeSpanFormat = @"mm\:ss";
        /// <summary>
        /// The millisecond variants are built in the static constructor, because the decimal
        /// separator comes from the culture current when the type is initialised. Later culture
        /// changes do not alter them.
        /// </summary>
        static readonly string tableDateTimeFormatMilliseconds;
        static readonly string tableTimeSpanFormatMilliseconds;
        #endregion // Constants

        #region Members
        /// <summary>
        /// One-shot switches read by GetTelidGeneralInformation. Each set flag adds one equivalence
        /// value to the measurement info and is cleared when read, so it affects only the next
        /// report. It has this effect only for logger types outside that method's first case group.
        /// </summary>
        public static bool AddA0Value = false;
        public static bool AddF0Value = false;
        public static bool AddF933Value = false;
        public static bool AddCustomEquivValue = false;

        /// <summary>
        /// Holds the report options and the equivalence parameters. It starts null and is
        /// dereferenced by AddValueTables, SaveReport and the equivalence helpers, so callers must
        /// assign it before calling SaveReport.
        /// </summary>
        public static ReportSettings Settings = null;
        #endregion // Members

        #region EventHandling
        public delegate void ProgressEventHandler(object sender, PDFProgressEventArgs e);
        /// <summary>
        /// Raised at each stage of SaveReport and for each new value-table page, carrying a status
        /// text. The sender passed is a fresh object, not this class. Invocation is synchronous, so
        /// listeners run inside report generation on the caller's thread.
        /// </summary>
        public static event ProgressEventHandler PDFEvent;
        #endregion // EventHandling

        static TELIDReportPDF()
        {
            // A culture that uses ',' as decimal separator yields "yyyy-MM-dd HH:mm:ss,fff". A
            // culture that uses '.' yields the same format with a dot before fff.
            tableDateTimeFormatMilliseconds = tableDateTimeFormat + CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator + "fff";
            // The separator follows a backslash so that TimeSpan formatting treats it as a
            // literal. With '.' this gives mm\:ss\.fff, which shows 65.25 seconds as 01:05.250.
            tableTimeSpanFormatMilliseconds = @"mm\:ss\" + CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator + "fff";
        }

        /// <summary>
        /// Builds the two columns of the top info table. Element 0 holds logger identity and the
        /// measurement count; element 1 holds the three times and an optional reader id. SaveReport
        /// writes row i from both arrays side by side, so the two arrays must keep the same length
        /// and contain no null entries. GetFooterStrings also reads positions 1 and 2 of the first
        /// array.
        /// </summary>
        static List<InfoPair[]> GetInfoPairs(TELIDLogContents _logContents)
        {
            List<InfoPair[]> pairs = new List<InfoPair[]>();
            InfoPair[] firstArray;
            InfoPair[] secondArray;

            // General Info, first row
            firstArray = new InfoPair[]
            {
                new InfoPair("Software ver.:", "6.0.2"),
                new InfoPair("Logger type:", _logContents.T_LoggerType),
                new InfoPair("Ser. Number:", _logContents.T_SerialNum),
                null,
            };
            // Add custom fourth/last element
            switch (_logContents.T_LoggerType)
            {
                // For these types the count is labelled as events instead of measurements. The
                // value shown is T_NumMeas either way.
                case "TELID® 382.LT":
                case "TELID® 322.3D":
                case "TELID® 322.3D BE":
                    firstArray[3] = new InfoPair("Num. of Events:", _logContents.T_NumMeas);
                    break;
                default:
                    firstArray[3] = new InfoPair("Num. Meas.:", _logContents.T_NumMeas);
                    break;
            }
            pairs.Add(firstArray);

            // General Info, second row
            secondArray = new InfoPair[]
            {
                new InfoPair("Start Time:", _logContents.T_TimeStart),
                new InfoPair("Prog. Time:", _logContents.T_TimeProg),
                new InfoPair("Reading Time:", _logContents.T_TimeRead),
                null,
            };
            // Add custom fourth/last element
            if (_logContents.ReaderID != 0)
            { secondArray[3] = new InfoPair("Reader ID:", _logContents.ReaderID.ToString()); }
            else { secondArray[3] = new InfoPair("", ""); }
            // When ReaderID is 0, the fourth slot of the second column gets an empty pair instead
            // of a reader id. This keeps the grid four rows deep, and SaveReport finds no null
            // slot to dereference.
            pairs.Add(secondArray);

            return pairs;
        }

        /// <summary>
        /// Wraps the remarks as a single pair for the notes row. NUL characters are removed before
        /// the text reaches the PDF. SaveReport later turns newlines into spaces and cuts the
        /// content to 100 characters.
        /// </summary>
        static List<InfoPair> GetNotes(TELIDLogContents _contents)
        {
            return new List<InfoPair>
            {
                new InfoPair("Notes:", _contents.Remarks.Replace("\0", String.Empty)),
            };
        }

        /// <summary>
        /// Base list for the second info table: the sensor parameters with carriage returns
        /// removed, so lines break on \n only, followed by the statistics text from
        /// CalculateMeasurementInfo. The equivalence variants below append to element 1 of this
        /// list, so the order of the two pairs must not change.
        /// </summary>
        static List<InfoPair> GetGeneralInfo(TELIDLogContents _contents)
        {
            return new List<InfoPair>
            {
                new InfoPair("Sensor Params:", _contents.SensorParams.Replace("\r", String.Empty)),
                new InfoPair("Measurement information:", CalculateMeasurementInfo(_contents)),
            };
        }

        /// <summary>
        /// Adds the A0 value to the end of the statistics text. The seconds branch multiplies by
        /// 60, so the computed result is treated as minutes; for example, 2.5 becomes 150 seconds.
        /// Settings.EquivalentA0_Params supplies z and the minimum temperature, so Settings must be
        /// set. The number is formatted with the current culture.
        /// </summary>
        static List<InfoPair> GetGeneralInfo_QualityA0(TELIDLogContents _contents)
        {
            List<InfoPair> info = GetGeneralInfo(_contents);
            double a0Value = TELIDCalculations.CalculateA0(TELIDCalculations.GetValueList(_contents), Settings.EquivalentA0_Params.z, Settings.EquivalentA0_Params.MinTempValue);

            if (Settings.EquivalentA0_Params.UnitSeconds)
            { info[1].content += String.Format("A0 value: {0} seconds\n", (a0Value * 60)); }
            else
            { info[1].content += String.Format("A0 value: {0} minutes\n", a0Value); }

            return info;
        }

        /// <summary>
        /// Same pattern as the A0 variant, using the F0 calculation and
        /// Settings.EquivalentF0_Params. A value of 1.2 minutes prints as 72 seconds when
        /// UnitSeconds is set.
        /// </summary>
        static List<InfoPair> GetGeneralInfo_QualityF0(TELIDLogContents _contents)
        {
            List<InfoPair> info = GetGeneralInfo(_contents);
            double _F0Value = TELIDCalculations.CalculateF0(TELIDCalculations.GetValueList(_contents), Settings.EquivalentF0_Params.z, Settings.EquivalentF0_Params.MinTempValue);

            if (Settings.EquivalentF0_Params.UnitSeconds)
            { info[1].content += String.Format("F0 value: {0} seconds\n", (_F0Value * 60)); }
            else
            { info[1].content += String.Format("F0 value: {0} minutes\n", _F0Value); }

            return info;
        }

        /// <summary>
        /// Same pattern for F93.3, driven by Settings.EquivalentF933_Params.
        /// </summary>
        static List<InfoPair> GetGeneralInfo_QualityF933(TELIDLogContents _contents)
        {
            List<InfoPair> info = GetGeneralInfo(_contents);
            double _F933Value = TELIDCalculations.CalculateF93_3(TELIDCalculations.GetValueList(_contents), Settings.EquivalentF933_Params.z, Settings.EquivalentF933_Params.MinTempValue);

            if (Settings.EquivalentF933_Params.UnitSeconds)
            { info[1].content += String.Format("F93.3 value: {0} seconds\n", (_F933Value * 60)); }
            else
            { info[1].content += String.Format("F93.3 value: {0} minutes\n", _F933Value); }

            return info;
        }

        /// <summary>
        /// Same pattern for a user-defined equivalence time, driven by
        /// Settings.EquivalentCustom_Params.
        /// </summary>
        static List<InfoPair> GetGeneralInfo_QualityCustom(TELIDLogContents _contents)
        {
            List<InfoPair> info = GetGeneralInfo(_contents);
            // Unlike the A0, F0 and F93.3 calculations, this one also takes a target temperature
            // and an upper temperature limit.
            double _customValue = TELIDCalculations.CalculateEquivalentTime(TELIDCalculations.GetValueList(_contents),
                                                                            Settings.EquivalentCustom_Params.z,
                                                                            Settings.EquivalentCustom_Params.TargetTemp,
                                                                            Settings.EquivalentCustom_Params.MinTempValue,
                                                                            Settings.EquivalentCustom_Params.MaxTempValue);

            if (Settings.EquivalentCustom_Params.UnitSeconds)
            { info[1].content += String.Format("Custom eqiv. value: {0} seconds\n", (_customValue * 60)); }
            else
            { info[1].content += String.Format("Custom eqiv. value: {0} minutes\n", _customValue); }

            return info;
        }

        /// <summary>
        /// Returns three footer texts: the logger type (content of info pair 1), the label 'Ser.
        /// Number:' followed by the serial number (pair 2), and the time the report is generated,
        /// not the time of the read-out. These index positions depend on the order built in
        /// GetInfoPairs.
        /// </summary>
        static string[] GetFooterStrings(TELIDLogContents _contents)
        {
            List<InfoPair[]> infoPairs = GetInfoPairs(_contents);
            InfoPair[] info = infoPairs[0];
            return new string[]
            {
                info[1].content,
                info[2].description + " " + info[2].content,
                DateTime.Now.ToString(tableDateTimeFormat),
            };
        }

        /// <summary>
        /// Returns the first _numUnitsExpected unit strings from the first record, in header order,
        /// that has at least that many entries. Asked for 3 and finding a record with 4 entries, it
        /// copies units 0 to 2. It returns null when no record qualifies, including when there are
        /// no headers. AddValueTables uses the result for the value-table header labels.
        /// </summary>
        public static string[] GetUnitStrings(TELIDLogContents _contents, int _numUnitsExpected)
        {
            string[] unitStrings = null;
            foreach (TELIDHeader header in _contents.Headers)
            {// get the unit strings (usually they are the same for all headers)
                foreach (TELIDValue value in header.LoggedValues)
                {
                    // Records with fewer entries are skipped, so a short first record does not end
                    // the search.
                    if (value.Values.Count >= _numUnitsExpected)
                    {
                        unitStrings = new string[_numUnitsExpected];
                        for (int i = 0; i < unitStrings.Length; i++)
                        { unitStrings[i] = value.Values[i].unit; }
                        break;
                    }
                }
                // The inner break only leaves the record loop; this break ends the header loop
                // once units have been found.
                if (unitStrings != null) { break; }
            }
            return unitStrings;
        }

        /// <summary>
        /// Chooses the pair list for the second info table. Types in the first case group get the
        /// plain list whatever the flags say, and their flags stay set. For all other types, each
        /// set flag is cleared and replaces the result in turn. With several flags set, all of them
        /// are cleared, but only the last one checked (order: A0, F0, F93.3, custom) appears in the
        /// report.
        /// </summary>
        static List<InfoPair> GetTelidGeneralInformation(TELIDLogContents _contents)
        {
            List<InfoPair> telidSpecificInfo = null;
            switch (_contents.T_LoggerType)
            {
                case "TELID® 341":
                case "TELID® 342":
                case "TELID® 343":
                case "TELID® 332":
                case "TELID® 322":
                case "TELID® 521":
                case "TELID® 343.HTK":
                case "TELID® 343.eco":
                case "TELID® 371.use":
                case "TELID® 332.nfc":
                case "TELID® 392.nfc":
                case "TELID® 322.3D BE":
                case "TELID® 391.l.nfc":
                case "TELID® 382.i":
                case "TELID® 382.LT":
                case "TELID® 382.TT":
                case "TELID® 322.3D":
                case "TELID® 382.3D":
                case "TELID® 352.5K":
                case "TELID® 354.02":
                case "TELID® 382i":
                case "TELID® BAST":
                case "TELID® 312.3sens.nfc":
                    break;
                default:
                    if (AddA0Value)
                    {
                        Tracer.WriteLine("Add A0 value");
                        AddA0Value = false;
                        telidSpecificInfo = GetGeneralInfo_QualityA0(_contents);
                    }
                    if (AddF0Value)
                    {
                        Tracer.WriteLine("Add F0 value");
                        AddF0Value = false;
                        telidSpecificInfo = GetGeneralInfo_QualityF0(_contents);
                    }
                    if (AddF933Value)
                    {
                        Tracer.WriteLine("Add F93.3 value");
                        AddF933Value = false;
                        telidSpecificInfo = GetGeneralInfo_QualityF933(_contents);
                    }
                    if (AddCustomEquivValue)
                    {
                        Tracer.WriteLine("Add Custom equivalent value");
                        AddCustomEquivValue = false;
                        telidSpecificInfo = GetGeneralInfo_QualityCustom(_contents);
                    }
                    break;
            }

            // Still null here when the type is in the first case group or no flag was set.
            if (telidSpecificInfo == null)
            { telidSpecificInfo = GetGeneralInfo(_contents); }

            return telidSpecificInfo;
        }

        /// <summary>
        /// Fills the page-header paragraph: a product line, a blank line, then a report title
        /// chosen by logger type. The whole paragraph is set bold at 12 points and underlined by a
        /// thin bottom border. It lives in Headers.Primary, so it repeats on every page of the
        /// section.
        /// </summary>
        static void InitializeHeaderParagraph(Paragraph _headerPara, TELIDLogContents _contents, bool _reduced = false)
        {
            _headerPara.AddText("TELID Monitoring Software\n");
            _headerPara.AddText("\n");
            _headerPara.Format.SpaceBefore = 5;

            string reportType = "";
            switch (_contents.T_LoggerType)
            {
                case "TELID® 311":
                case "TELID® 312":
                case "TELID® 511":
                case "TELID® 311 (cal)":
                case "TELID® 315.mini+":
                case "TELID® 311.ac":
                case "TELID® 311.ac (cal)":
                case "TELID® 311.ace":
                case "TELID® 311.ext":
                case "TELID® 312.nfc":
                case "TELID® 311.pro":
                case "TELID® 311.ace (cal)":
                case "TELID® 311.ext (cal)":
                case "TELID® 312.3sens.nfc":
                case "TELID® 311.pro (cal)":
                case "Tempin" :
                    reportType = "Temperature Report";
                    break;
                case "TELID® 521":
                case "TELID® 322":
                case "TELID® 322.3D BE":
                case "TELID® 382.LT":
                case "TELID® 322.3D":
                case "TELID® BAST":
                    reportType = "Event and Wave Report";
                    break;
                case "TELID® 332":
                case "TELID® 332.nfc":
                    reportType = "Humidity Report";
                    break;
                case "TELID® 341":
                case "TELID® 342":
                case "TELID® 343":
                case "TELID® 343.HTK":
                case "TELID® 343.eco":
                    reportType = "Pressure Report";
                    break;
                case "TELID® 352.5K":
                    reportType = "Temperature Report";
                    break;
                case "TELID® 354.02":
                    reportType = "Report of soil moisture";
                    break;
                case "TELID® 371.use":
                    reportType = "Usage Report";
                    break;
                case "TELID® 382.i":
                case "TELID® 382i":
                    reportType = "Inclination Report";
                    break;
                case "TELID® 392.nfc":
                    reportType = "Report";
                    break;
                case "TELID® 391.l.nfc":
                    reportType = "Light Report";
                    break;
                case "TELID® 382.TT":
                case "TELID® 382.3D":
                    reportType = "Vibration Report";
                    break;
                // Types not matched above get an empty title, and the header then shows only its
                // first two lines.
                default:
                    break;
            }

            // '(Selected Values)' marks a zoomed report, because SaveReport passes its zoomed flag
            // as _reduced. The suffix is only added when a title exists.
            if (reportType.Length > 0)
            {
                if (_reduced)
                { reportType += " (Selected Values)"; }
            }

            _headerPara.AddText(reportType);
            // Font, bold and alignment are set on the paragraph format after the text is added, so
            // they apply to all of its lines.
            _headerPara.Format.Font.Size = 12;
            _headerPara.Format.Font.Bold = true;
            _headerPara.Format.Alignment = ParagraphAlignment.Left;

            _headerPara.Format.Borders.Bottom.Width = 0.5;
        }

        /// <summary>
        /// Builds the multi-line statistics text. For each channel index j of the first record, it
        /// scans every record, skipping records too short to have channel j and entries equal to
        /// double.MaxValue, and accumulates sum, count, min and max. The per-type switch then
        /// labels the channel and picks which figures and decimals to print, or skips the channel.
        /// Example: channel values 20.0, 22.0, double.MaxValue and 24.0 give count 3, average 22,
        /// max 24 and min 20.
        /// </summary>
        static string CalculateMeasurementInfo(TELIDLogContents _contents)
        {
            string infoStr = "";
            List<TELIDValue> valueList = TELIDCalculations.GetValueList(_contents);
            // With no records the method returns an empty string, which shows as empty content in
            // the info table.
            if (valueList.Count <= 0) { return infoStr; }
            // The channel count comes from the first record only, so channels present only in
            // later records are not reported.
            for (int j = 0; j < valueList[0].Values.Count; j++)
            {
                double average = 0;
                int validCount = 0;
                // Seeded at the opposite extremes so the first valid entry replaces both. If a
                // channel has no valid entry, they keep these seed values and the average stays 0.
                double max = double.MinValue;
                double min = double.MaxValue;
                string unit;
                // The unit of channel j in the first record labels every line for that channel. If
                // reading it throws, the unit becomes an empty string.
                try { unit = valueList[0].Values[j].unit; }
                catch { unit = ""; }
                for (int i = 0; i < valueList.Count; i++)
                {// get sum of all values to calculate average, min, max
                    if (j <= valueList[i].Values.Count - 1)
                    {
                        if (valueList[i].Values[j].value != double.MaxValue)
                        {
                            average += valueList[i].Values[j].value;
                            validCount++;
                            if (valueList[i].Values[j].value > max) { max = valueList[i].Values[j].value; }
                            if (valueList[i].Values[j].value < min) { min = valueList[i].Values[j].value; }
                        }
                    }
                }
                // The guard keeps the average at 0 for a channel with no valid entry instead of
                // dividing by zero.
                if (validCount > 0) { average = average / validCount; }
                string axisStr = "";
                bool dataWritten = false;
                // Inside this switch, continue moves on to the next channel and writes nothing for
                // the current one, while break only ends the switch.
                switch (_contents.T_LoggerType)
                {
                    case "TELID® 371.use":
                        // This type contributes no statistics at all.
                        continue;
                    case "TELID® 382.LT":
                    case "TELID® 382.TT":
                    case "TELID® 382.3D":
                    case "TELID® 322.3D":
                    case "TELID® 322.3D BE":
                    case "TELID® 322":
                        // Channels 0 to 2 are labelled as axes and any further channel is skipped.
                        // Only max and min are printed, with three decimals.
                        switch (j)
                        {
                            case 0:
                                axisStr = "x Axis";
                                dataWritten = true;
                                break;
                            case 1:
                                axisStr = "y Axis";
                                dataWritten = true;
                                break;
                            case 2:
                                axisStr = "z Axis";
                                dataWritten = true;
                                break;
                            default:
                                break;
                        }
                        if (!dataWritten)
                        {
                            continue;
                        }
                        infoStr += string.Format("{0} max. : {1:0.000}{2}\n", axisStr, max, unit);
                        infoStr += string.Format("{0} min. : {1:0.000}{2}\n", axisStr, min, unit);
                        break;
                    case "TELID® 382.i":
                    case "TELID® 382i":
                        switch (j)
                        {
                            case 0:
                                axisStr = "x Axis";
                                dataWritten = true;
                                break;
                            case 1:
                                axisStr = "y Axis";
                                dataWritten = true;
                                break;
                            case 2:
                                axisStr = "z Axis";
                                dataWritten = true;
                                break;
                            default:
                                break;
                        }
                        if (!dataWritten)
                        {
                            continue;
                        }
                        // Same axis layout as the group above, but with one decimal.
                        infoStr += string.Format("{0} max. : {1:0.0}{2}\n", axisStr, max, unit);
                        infoStr += string.Format("{0} min. : {1:0.0}{2}\n", axisStr, min, unit);
                        break;
                    case "TELID® 332":
                    case "TELID® 332.nfc":
                        // Channels whose unit is '-' are left out. Among the rest, only '%' and
                        // '°C' produce a section; other units are skipped.
                        if (unit == "-") { continue; }
                        switch (unit)
                        {
                            case "%":
                                infoStr += "Humidity Info:\n";
                                dataWritten = true;
                                break;
                            case "°C":
                                infoStr += "Temperature Info:\n";
                                dataWritten = true;
                                break;
                            default:
                                break;
                        }
                        if (!dataWritten)
                        {
                            continue;
                        }
                        infoStr += string.Format("\taverage value: {0:0.00}{1}\n", average, unit);
                        infoStr += string.Format("\tmax. : {0:0.0}{1}\n", max, unit);
                        infoStr += string.Format("\tmin. : {0:0.0}{1}\n", min, unit);
                        break;
                    case "TELID® 341":
                    case "TELID® 342":
                    case "TELID® 343":
                    case "TELID® 343.HTK":
                    case "TELID® 343.eco":
                        // Channel 0 is reported as pressure and channel 1 as temperature, each
                        // with average, max and min. Further channels are skipped.
                        switch (j)
                        {
                            case 0:
                                infoStr += "Pressure Info:\n";
                                dataWritten = true;
                                break;
                            case 1:
                                infoStr += "Temperature Info:\n";
                                dataWritten = true;
                                break;
                            default:
                                break;
                        }
                        if (!dataWritten)
                        {
                            continue;
                        }
                        infoStr += string.Format("\taverage value: {0:0.00}{1}\n", average, unit);
                        infoStr += string.Format("\tmax. : {0:0.0}{1}\n", max, unit);
                        infoStr += string.Format("\tmin. : {0:0.0}{1}\n", min, unit);
                        break;
                    case "TELID® 352.5K":
                        // Up to five channels, labelled Channel 0 to 4; any further channel is
                        // skipped.
                        switch (j)
                        {
                            case 0:
                                infoStr += "Channel 0:\n";
                                dataWritten = true;
                                break;
                            case 1:
                                infoStr += "Channel 1:\n";
                                dataWritten = true;
                                break;
                            case 2:
                                infoStr += "Channel 2:\n";
                                dataWritten = true;
                                break;
                            case 3:
                                infoStr += "Channel 3:\n";
                                dataWritten = true;
                                break;
                            case 4:
                                infoStr += "Channel 4:\n";
                                dataWritten = true;
                                break;
                            default:
                                break;
                        }
                        if (!dataWritten)
                        {
                            continue;
                        }
                        infoStr += string.Format("\taverage value: {0:0.00}{1}\n", average, unit);
                        infoStr += string.Format("\tmax. Temperature: {0:0.0}{1}\n", max, unit);
                        infoStr += string.Format("\tmin. Temperature: {0:0.0}{1}\n", min, unit);
                        break;
                    case "TELID® 354.02":
                        // Sections are chosen by unit, not by index, so they appear in the order
                        // the channels have in the records.
                        switch (unit)
                        {
                            case "%":
                                infoStr += "Moisture Info:\n";
                                dataWritten = true;
                                break;
                            case "°C":
                                infoStr += "Temperature Info:\n";
                                dataWritten = true;
                                break;
                            default:
                                break;
                        }
                        if (!dataWritten)
                        {
                            continue;
                        }
                        infoStr += string.Format("\taverage value: {0:0.00}{1}\n", average, unit);
                        infoStr += string.Format("\tmax. : {0:0.0}{1}\n", max, unit);
                        infoStr += string.Format("\tmin. : {0:0.0}{1}\n", min, unit);
                        break;
                    case "TELID® 521":
                    case "TELID® BAST":
                        // Channels 0 to 2 get axis max and min, and channel 3 gets a temperature
                        // block. This case does not use dataWritten, so any other channel simply
                        // adds nothing.
                        switch (j)
                        {
                            case 0:
                                axisStr = "x Axis";
                                infoStr += string.Format("{0} max. : {1:0.0}{2}\n", axisStr, max, unit);
                                infoStr += string.Format("{0} min. : {1:0.0}{2}\n", axisStr, min, unit);
                                break;
                            case 1:
                                axisStr = "y Axis";
                                infoStr += string.Format("{0} max. : {1:0.0}{2}\n", axisStr, max, unit);
                                infoStr += string.Format("{0} min. : {1:0.0}{2}\n", axisStr, min, unit);
                                break;
                            case 2:
                                axisStr = "z Axis";
                                infoStr += string.Format("{0} max. : {1:0.0}{2}\n", axisStr, max, unit);
                                infoStr += string.Format("{0} min. : {1:0.0}{2}\n", axisStr, min, unit);
                                break;
                            case 3:
                                infoStr += "Temperature Info:\n";
                                infoStr += string.Format("\taverage value: {0:0.00}{1}\n", average, unit);
                                infoStr += string.Format("\tmax. Temperature: {0:0.0}{1}\n", max, unit);
                                infoStr += string.Format("\tmin. Temperature: {0:0.0}{1}\n", min, unit);
                                break;
                            default:
                                break;
                        }
                        break;
                    case "TELID® 312.3sens.nfc":
                        switch (j)
                        {
                            case 0:
                                infoStr += "Temperature 1:\n";
                                dataWritten = true;
                                break;
                            case 1:
                                infoStr += "Temperature 2:\n";
                                dataWritten = true;
                                break;
                            case 2:
                                infoStr += "Temperature 3:\n";
                                dataWritten = true;
                                break;
                            default:
                                break;
                        }
                        if (!dataWritten)
                        {
                            continue;
                        }
                        infoStr += string.Format("\taverage value: {0:0.00}{1}\n", average, unit);
                        infoStr += string.Format("\tmax. : {0:0.0}{1}\n", max, unit);
                        infoStr += string.Format("\tmin. : {0:0.0}{1}\n", min, unit);
                        break;
                    case "TELID® 392.nfc":
                        switch (j)
                        {
                            case 0:
                                infoStr += "Temperature Info:\n";
                                dataWritten = true;
                                break;
                            case 1:
                                infoStr += "Humidity Info:\n";
                                dataWritten = true;
                                break;
                            case 2:
                                infoStr += "Pressure Info:\n";
                                dataWritten = true;
                                break;
                            default:
                                break;
                        }
                        if (!dataWritten)
                        {
                            continue;
                        }
                        infoStr += string.Format("\taverage value: {0:0.00}{1}\n", average, unit);
                        infoStr += string.Format("\tmax. : {0:0.0}{1}\n", max, unit);
                        infoStr += string.Format("\tmin. : {0:0.0}{1}\n", min, unit);
                        break;
                    case "TELID® 391.l.nfc":
                        switch (j)
                        {
                            case 0:
                                infoStr += "Light intensity Info:\n";
                                dataWritten = true;
                                break;
                            case 1:
                                infoStr += "UV index Info:\n";
                                dataWritten = true;
                                break;
                            case 2:
                                infoStr += "Temperature Info:\n";
                                dataWritten = true;
                                break;
                            default:
                                break;
                        }
                        if (!dataWritten)
                        {
                            continue;
                        }
                        infoStr += string.Format("\taverage value: {0:0.00}{1}\n", average, unit);
                        infoStr += string.Format("\tmax. : {0:0.0}{1}\n", max, unit);
                        infoStr += string.Format("\tmin. : {0:0.0}{1}\n", min, unit);
                        break;
                    case "TELID® 312":
                        // Only channel 0 is reported for this type.
                        switch (j)
                        {
                            case 0:
                                infoStr += string.Format("average value: {0:0.00}{1}\n", average, unit);
                                infoStr += string.Format("max. Temperature: {0:0.0}{1}\n", max, unit);
                                infoStr += string.Format("min. Temperature: {0:0.0}{1}\n", min, unit);
                                break;
                            default:
                                break;
                        }
                        break;
                    // Unlisted types print every channel without a label, as one block of three
                    // lines per channel.
                    default:
                        infoStr += string.Format("average value: {0:0.00}{1}\n", average, unit);
                        infoStr += string.Format("max. : {0:0.0}{1}\n", max, unit);
                        infoStr += string.Format("min. : {0:0.0}{1}\n", min, unit);
                        break;
                }
            }
            return infoStr;
        }

        /// <summary>
        /// Returns the composite format that string.Format uses for one value cell. The default is
        /// one decimal, so 21.456 prints as 21.5 in a culture that uses '.'. _index and _unit
        /// refine the choice for types whose channels differ in precision.
        /// </summary>
        static string GetValueStringFormat(string _telidTypeStr, int _index, string _unit = null)
        {
            string formatStr = "{0:0.0}";
            switch (_telidTypeStr)
            {
                case "TELID® 382.LT":
                case "TELID® 382.TT":
                case "TELID® 322.3D":
                case "TELID® 382.3D":
                case "TELID® 322.3D BE":
                case "TELID® 322":
                    // Three decimals for these types, matching the three-decimal axis statistics.
                    formatStr = "{0:0.000}";
                    break;
                case "TELID® 371.use":
                    // Whole numbers only for this type.
                    formatStr = "{0:0}";
                    break;
                // For this type, '%' and empty units get whole numbers, '°C' gets one decimal, and
                // any other unit keeps the default. A null unit also gives whole numbers; the
                // averaged-row path in AddValueTables passes no unit and so lands here.
                case "TELID® 354.02":
                    if (_unit != null)
                    {
                        switch (_unit)
                        {
                            case "%":
                            case "":
                                formatStr = "{0:0}";
                                break;
                            case "°C":
                                formatStr = "{0:0.0}";
                                break;
                            default:
                                break;
                        }
                    }
                    else { formatStr = "{0:0}"; }
                    break;
                case "TELID® 521":
                case "TELID® BAST":
                    // Index 3, headed T in AddNewDataTable's four-value layout, keeps one decimal;
                    // indices 0 to 2 get three.
                    if (_index != 3) { formatStr = "{0:0.000}"; }
                    break;
                case "TELID® 311":
                    // Two decimals on hosts where Platform.IsLORREVEXComputer is true.
                    if (Platform.IsLORREVEXComputer) { formatStr = "{0:0.00}"; }
                    break;
                default:
                    break;
            }
            return formatStr;
        }

        /// <summary>
        /// Returns true when the value table may start under the graph on page 1, and false when it
        /// must start on a new page. Listed types return false.
        /// </summary>
        static bool ShowValuesInFirstPage(string _telidTypeStr)
        {
            switch (_telidTypeStr)
            {
                case "TELID® 322.3D BE":
                case "TELID® 391.l.nfc":
                case "TELID® 322":
                case "TELID® 521":
                case "TELID® 332":
                case "TELID® 341":
                case "TELID® 342":
                case "TELID® 343":
                case "TELID® 343.HTK":
                case "TELID® 343.eco":
                case "TELID® 332.nfc":
                case "TELID® 392.nfc":
                case "TELID® 352.5K":
                case "TELID® 382.LT":
                case "TELID® 382.TT":
                case "TELID® 322.3D":
                case "TELID® 382.3D":
                case "TELID® 382.i":
                case "TELID® 382i":
                case "TELID® BAST":
                case "TELID® 312.3sens.nfc":
                    return false;
                default:
                    return true;
            }
        }

        /// <summary>
        /// Returns the row limit for the first-page table, header row included, starting from 17.
        /// Some types show more sensor-parameter lines in the info area above, so their limit is
        /// lowered by that line count minus 2. Five lines give 3 used rows and a limit of 14. A
        /// one-line parameter text gives -1 used rows and so a limit of 18.
        /// </summary>
        static int GetFirstPageMaxRows(TELIDLogContents _contents)
        {
            int rowsUsed = 0;
            switch (_contents.T_LoggerType)
            {
                case "TELID® 312":
                case "TELID® 354.02":
                case "TELID® 511":
                    {
                        // Splitting on '\n' counts lines. A trailing '\n' adds one more element,
                        // which counts an empty last line.
                        rowsUsed = _contents.SensorParams.Split('\n').Length;
                        rowsUsed -= 2;
                    }
                    break;
                case "TELID® 311.pro":
                case "TELID® 311.eco":
                case "TELID® 314.eco":
                case "TELID® 311.ac.pro":
                case "TELID® 311.ac.eco":
                case "TELID® 314.ac.eco":
                    {
                        // A fixed two rows less, for a limit of 15.
                        rowsUsed = 2;
                    }
                    break;
                default:
                    break;
            }
            return firstPageTableMaxRows - rowsUsed;
        }

        /// <summary>
        /// In per-dataset mode, listed types get a page with their own graph and a 45-row table for
        /// each dataset group. Other types get only value tables.
        /// </summary>
        static bool AddPlotForEachDataset(string _telidTypeStr)
        {
            switch (_telidTypeStr)
            {
                case "TELID® 382.LT":
                case "TELID® 322.3D BE":
                case "TELID® 322.3D":
                case "TELID® 322":
                case "TELID® 521":
                case "TELID® BAST":
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Picks the timestamp format for value cells. Milliseconds are shown for the first case
        /// group when records hold 3 values and for the second group when they hold 4. For the
        /// third group they are shown when the sample time has a non-zero millisecond part:
        /// '00:00:00.500' (500 ms) switches to milliseconds, while '00:01:00' does not.
        /// </summary>
        static string GetDateTimeStringFormat(string _telidTypeStr, int _valueQuantity, string _sampleTimeStr)
        {
            string datetimeFormatString = tableDateTimeFormat;
            switch (_telidTypeStr)
            {
                case "TELID® 382.LT":
                case "TELID® 382.TT":
                case "TELID® 322.3D":
                case "TELID® 382.3D":
                case "TELID® 322.3D BE":
                case "TELID® 322":
                    if (_valueQuantity == 3) { datetimeFormatString = tableDateTimeFormatMilliseconds; }
                    break;
                case "TELID® 521":
                case "TELID® BAST":
                    if (_valueQuantity == 4) { datetimeFormatString = tableDateTimeFormatMilliseconds; }
                    break;
                case "TELID® 311.pro":
                case "TELID® 311.eco":
                case "TELID® 314.eco":
                case "TELID® 343.eco":
                case "TELID® 311.ac.pro":
                case "TELID® 311.ac.eco":
                case "TELID® 314.ac.eco":
                    // The returned string also chooses the column layout for these types in
                    // AddNewDataTable, which compares its length with tableDateTimeFormat.
                    try
                    {
                        // TimeSpan.Parse uses the current culture. A sample-time string it cannot
                        // parse throws, and the empty catch then falls back to the default format.
                        if (TimeSpan.Parse(_sampleTimeStr).Milliseconds > 0)
                        { return tableDateTimeFormatMilliseconds; }
                    }
                    catch
                    { }
                    break;
                default:
                    break;
            }
            return datetimeFormatString;
        }

        /// <summary>
        /// Returns the offset format matching GetDateTimeStringFormat for its first two groups, so
        /// offsets show milliseconds exactly when full timestamps do for those types. The
        /// sample-time rule of the third group has no counterpart here, so those types show offsets
        /// without milliseconds.
        /// </summary>
        static string GetTimeSpanStringFormat(string _telidTypeStr, int _valueQuantity)
        {
            string timespanFormatString = tableTimeSpanFormat;
            switch (_telidTypeStr)
            {
                case "TELID® 382.LT":
                case "TELID® 382.TT":
                case "TELID® 322.3D":
                case "TELID® 382.3D":
                case "TELID® 322.3D BE":
                case "TELID® 322":
                    if (_valueQuantity == 3) { timespanFormatString = tableTimeSpanFormatMilliseconds; }
                    break;
                case "TELID® 521":
                case "TELID® BAST":
                    if (_valueQuantity == 4) { timespanFormatString = tableTimeSpanFormatMilliseconds; }
                    break;
                default:
                    break;
            }
            return timespanFormatString;
        }

        /// <summary>An image file, found beside the exe unless the path is rooted</summary>
        static ImageSource.IImageSource ImageFile(string _file)
        {
            // PdfSharpCore needs an image-source implementation before it can load image files.
            // The first call installs the ImageSharp one with Rgba32 pixels, and later calls reuse
            // it.
            if (ImageSource.ImageSourceImpl == null)
                ImageSource.ImageSourceImpl = new ImageSharpImageSource<Rgba32>();
            // The logo, the legend images and the graph images all load through this method.
            return ImageSource.FromFile(Path.Combine(AppContext.BaseDirectory, _file));
        }

        /// <summary>
        /// Adds the legend image for the logger type to the given paragraph; unlisted types get
        /// none. _valueQuantity is SaveReport's valuesInDataset, so some legend choices depend on
        /// how many values each record holds.
        /// </summary>
        static void AddLegendImage(TELIDLogContents _contents, int _valueQuantity, Paragraph _paragraph)
        {
            switch (_contents.T_LoggerType)
            {
                case "TELID® 382.LT":
                case "TELID® 382.TT":
                case "TELID® 322.3D":
                case "TELID® 382.3D":
                case "TELID® 322.3D BE":
                case "TELID® 322":
                    // Only records with more than one value get this legend.
                    if (_valueQuantity > 1)
                    { _paragraph.AddImage(ImageFile("Legend_322.png")); }
                    break;
                case "TELID® 332":
                    // Three values select one image; any other count, zero included, selects the
                    // other.
                    if (_valueQuantity == 3)
                    { _paragraph.AddImage(ImageFile("Legend_332_HTI.png")); }
                    else { _paragraph.AddImage(ImageFile("Legend_332_HI.png")); }
                    break;
                case "TELID® 341":
                case "TELID® 342":
                case "TELID® 343":
                case "TELID® 343.HTK":
                case "TELID® 343.eco":
                    if (_valueQuantity > 0)
                    { _paragraph.AddImage(ImageFile("Legend_341.png")); }
                    break;
                case "TELID® 352.5K":
                    // This type adds its legend whatever the value count.
                    _paragraph.AddImage(ImageFile("Legend_352_5K.png"));
                    break;
                case "TELID® 382.i":
                case "TELID® 382i":
                    if (_valueQuantity > 0)
                    { _paragraph.AddImage(ImageFile("Legend_382.png")); }
                    break;
                case "TELID® 521":
                case "TELID® BAST":
                    if (_valueQuantity > 0)
                    { _paragraph.AddImage(ImageFile("Legend_521.png")); }
                    break;
                case "TELID® 312.3sens.nfc":
                    _paragraph.AddImage(ImageFile("Legend_312_TTT.png"));
                    break;
                case "TELID® 332.nfc":
                    _paragraph.AddImage(ImageFile("Legend_332_HT.png"));
                    break;
                case "TELID® 392.nfc":
                    _paragraph.AddImage(ImageFile("Legend_3x2_THP.png"));
                    break;
                case "TELID® 391.l.nfc":
                    _paragraph.AddImage(ImageFile("Legend_391_l.png"));
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Creates a value table with the column layout and bold header row for the logger type;
        /// only the header row is added here. Columns come in repeated blocks of one Date/Time
        /// column followed by one column per value. AddValueTables advances _numValuesProMeasure +
        /// 1 columns per block, so each layout's block width must match that count. The number of
        /// blocks sets how many side-by-side lists fit on a page, and _unitStrings must hold as
        /// many entries as the header labels index.
        /// </summary>
        static Table AddNewDataTable(Section _sect, string _telidType, int _numValuesProMeasure, string[] _unitStrings, string dateTimeFormat)
        {
            Table newTable = _sect.AddTable();
            // Value cells use this size; the header row below sets 6 points for itself.
            newTable.Format.Font.Size = tableFontSize;
            // Rows start at the left margin with no indent.
            newTable.Rows.LeftIndent = "0cm";

            switch (_telidType)
            {
                case "TELID® 382.LT":
                case "TELID® 382.TT":
                case "TELID® 322.3D":
                case "TELID® 382.3D":
                case "TELID® 322.3D BE":
                case "TELID® 322":
                    // With three values the table has three blocks of 3 + 3 × 1.1 cm, 18.9 cm in
                    // all, headed x, y and z with their units.
                    if (_numValuesProMeasure == 3)
                    {
                        newTable.AddColumn(Unit.FromCentimeter(3)).Format.Alignment = ParagraphAlignment.Center;
                        newTable.AddColumn(Unit.FromCentimeter(1.1)).Format.Alignment = ParagraphAlignment.Center;
                        newTable.AddColumn(Unit.FromCentimeter(1.1)).Format.Alignment = ParagraphAlignment.Center;
                        newTable.AddColumn(Unit.FromCentimeter(1.1)).Format.Alignment = ParagraphAlignment.Center;
                        newTable.AddColumn(Unit.FromCentimeter(3)).Format.Alignment = ParagraphAlignment.Center;
                        newTable.AddColumn(Unit.FromCentimeter(1.1)).Format.Alignment = ParagraphAlignment.Center;
                        newTable.AddColumn(Unit.FromCentimeter(1.1)).Format.Alignment = ParagraphAlignment.Center;
                        newTable.AddColumn(Unit.FromCentimeter(1.1)).Format.Alignment = ParagraphAlignment.Center;
                        newTable.AddColumn(Unit.FromCentimeter(3)).Format.Alignment = ParagraphAlignment.Center;
                        newTable.AddColumn(Unit.FromCentimeter(1.1)).Format.Alignment = ParagraphAlignment.Center;
                        newTable.AddColumn(Unit.FromCentimeter(1.1)).Format.Alignment = ParagraphAlignment.Center;
                        newTable.AddColumn(Unit.FromCentimeter(1.1)).Format.Alignment = ParagraphAlignment.Center;

                        Row headerRow = newTable.AddRow();
                        headerRow.Format.Font.Bold = true;
                        // Header rows use 1.5 line spacing and a single underline. The same header
                        // styling is repeated in every layout below.
                        headerRow.Format.LineSpacingRule = LineSpacingRule.OnePtFive;
                        headerRow.Format.Font.Underline = Underline.Single;
                        headerRow.Format.Font.Size = 6;

                        headerRow.Cells[0].AddParagraph("Date/Time");
                        headerRow.Cells[1].AddParagraph("x/" + _unitStrings[0]);
                        headerRow.Cells[2].AddParagraph("y/" + _unitStrings[1]);
                        headerRow.Cells[3].AddParagraph("z/" + _unitStrings[2]);
                        headerRow.Cells[4].AddParagraph("Date/Time");
                        headerRow.Cells[5].AddParagraph("x/" + _unitStrings[0]);
                        headerRow.Cells[6].AddParagraph("y/" + _unitStrings[1]);
                        headerRow.Cells[7].AddParagraph("z/" + _unitStrings[2]);
                        headerRow.Cells[8].AddParagraph("Date/Time");
                        headerRow.Cells[9].AddParagraph("x/" + _unitStrings[0]);
                        headerRow.Cells[10].AddParagraph("y/" + _unitStrings[1]);
                        headerRow.Cells[11].AddParagraph("z/" + _unitStrings[2]);
                    }
                    else
                    {
                        // Any other value count gives six 3 cm columns, all headed Date/Time. With
                        // one value per record, these form three blocks of two columns each.
                        newTable.AddColumn(Unit.FromCentimeter(3)).Format.Alignment = ParagraphAlignment.Center;
                        newTable.AddColumn(Unit.FromCentimeter(3)).Format.Alignment = ParagraphAlignment.Center;
                        newTable.AddColumn(Unit.FromCentimeter(3)).Format.Alignment = ParagraphAlignment.Center;
                        newTable.AddColumn(Unit.FromCentimeter(3)).Format.Alignment = ParagraphAlignment.Center;
                        newTable.AddColumn(Unit.FromCentimeter(3)).Format.Alignment = ParagraphAlignment.Center;
                        newTable.AddColumn(Unit.FromCentimeter(3)).Format.Alignment = ParagraphAlignment.Center;

                        Row headerRow = newTable.AddRow();
                        headerRow.Format.Font.Bold = true;
                        headerRow.Format.LineSpacingRule = LineSpacingRule.OnePtFive;
                        headerRow.Format.Font.Underline = Underline.Single;
                        headerRow.Format.Font.Size = 6;

                        headerRow.Cells[0].AddParagraph("Date/Time");
                        headerRow.Cells[1].AddParagraph("Date/Time");
                        headerRow.Cells[2].AddParagraph("Date/Time");
                        headerRow.Cells[3].AddParagraph("Date/Time");
                        headerRow.Cells[4].AddParagraph("Date/Time");
                        headerRow.Cells[5].AddParagraph("Date/Time");
                    }
                    break;
                case "TELID® 332":
                    // Two values give four blocks of 2.8 + 1.0 + 1.0 cm, labelled RH and a
                    // unitless input. Three values add a temperature column, giving three blocks
                    // of four columns. Any other count adds neither columns nor a header row.
                    switch (_numValuesProMeasure)
                    {
                        case 2:
                            {
                                newTable.AddColumn(Unit.FromCentimeter(2.8)).Format.Alignment = ParagraphAlignment.Center;
                                newTable.AddColumn(Unit.FromCentimeter(1.0)).Format.Alignment = ParagraphAlignment.Center;
                                newTable.AddColumn(Unit.FromCentimeter(1.0)).Format.Alignment = ParagraphAlignment.Center;
                                newTable.AddColumn(Unit.FromCentimeter(2.8)).Format.Alignment = ParagraphAlignment.Center;
                                newTable.AddColumn(Unit.FromCentimeter(1.0)).Format.Alignment = ParagraphAlignment.Center;
                                newTable.AddColumn(Unit.FromCentimeter(1.0)).Format.Alignment = ParagraphAlignment.Center;
                                newTable.AddColumn(Unit.FromCentimeter(2.8)).Format.Alignment = ParagraphAlignment.Center;
                                newTable.AddColumn(Unit.FromCentimeter(1.0)).Format.Alignment = ParagraphAlignment.Center;
                                newTable.AddColumn(Unit.FromCentimeter(1.0)).Format.Alignment = ParagraphAlignment.Center;
                                newTable.AddColumn(Unit.FromCentimeter(2.8)).Format.Alignment = ParagraphAlignment.Center;
                                newTable.AddColumn(Unit.FromCentimeter(1.0)).Format.Alignment = ParagraphAlignment.Center;
                                newTable.AddColumn(Unit.FromCentimeter(1.0)).Format.Alignment = ParagraphAlignment.Center;

                                Row headerRow = newTable.AddRow();
                                headerRow.Format.Font.Bold = true;
                                headerRow.Format.LineSpacingRule = LineSpacingRule.OnePtFive;
                                headerRow.Format.Font.Underline = Underline.Single;
                                headerRow.Format.Font.Size = 6;

                                headerRow.Cells[0].AddParagraph("Date/Time");
                                headerRow.Cells[1].AddParagraph("RH/" + _unitStrings[0]);
                                headerRow.Cells[2].AddParagraph("Input/-");
                                headerRow.Cells[3].AddParagraph("Date/Time");
                                headerRow.Cells[4].AddParagraph("RH/" + _unitStrings[0]);
                                headerRow.Cells[5].AddParagraph("Input/-");
                                headerRow.Cells[6].AddParagraph("Date/Time");
                                headerRow.Cells[7].AddParagraph("RH/" + _unitStrings[0]);
                                headerRow.Cells[8].AddParagraph("Input/-");
                                headerRow.Cells[9].AddParagraph("Date/Time");
                                headerRow.Cells[10].AddParagraph("RH/" + _unitStrings[0]);
                                headerRow.Cells[11].AddParagraph("Input/-");
                            }
                            break;
                        case 3:
                            {
                                newTable.AddColumn(Unit.FromCentimeter(3)).Format.Alignment = ParagraphAlignment.Center;
                                newTable.AddColumn(Unit.FromCentimeter(1.1)).Format.Alignment = ParagraphAlignment.Center;
                                newTable.AddColumn(Unit.FromCentimeter(1.1)).Format.Alignment = ParagraphAlignment.Center;
                                newTable.AddColumn(Unit.FromCentimeter(1.1)).Format.Alignment = ParagraphAlignment.Center;
                                newTable.AddColumn(Unit.FromCentimeter(3)).Format.Alignment = ParagraphAlignment.Center;
                                newTable.AddColumn(Unit.FromCentimeter(1.1)).Format.Alignment = ParagraphAlignment.Center;
                                newTable.AddColumn(Unit.FromCentimeter(1.1)).Format.Alignment = ParagraphAlignment.Center;
                                newTable.AddColumn(Unit.FromCentimeter(1.1)).Format.Alignment = ParagraphAlignment.Center;
                                newTable.AddColumn(Unit.FromCentimeter(3)).Format.Alignment = ParagraphAlignment.Center;
                                newTable.AddColumn(Unit.FromCentimeter(1.1)).Format.Alignment = ParagraphAlignment.Center;
                                newTable.AddColumn(Unit.FromCentimeter(1.1)).Format.Alignment = ParagraphAlignment.Center;
                                newTable.AddColumn(Unit.FromCentimeter(1.1)).Format.Alignment = ParagraphAlignment.Center;

                                Row headerRow = newTable.AddRow();
                                headerRow.Format.Font.Bold = true;
                                headerRow.Format.LineSpacingRule = LineSpacingRule.OnePtFive;
                                headerRow.Format.Font.Underline = Underline.Single;
                                headerRow.Format.Font.Size = 6;

                                headerRow.Cells[0].AddParagraph("Date/Time");
                                headerRow.Cells[1].AddParagraph("RH/" + _unitStrings[0]);
                                headerRow.Cells[2].AddParagraph("T/" + _unitStrings[1]);
                                headerRow.Cells[3].AddParagraph("Input/-");
                                headerRow.Cells[4].AddParagraph("Date/Time");
                                headerRow.Cells[5].AddParagraph("RH/" + _unitStrings[0]);
                                headerRow.Cells[6].AddParagraph("T/" + _unitStrings[1]);
                                headerRow.Cells[7].AddParagraph("Input/-");
                                headerRow.Cells[8].AddParagraph("Date/Time");
                                headerRow.Cells[9].AddParagraph("RH/" + _unitStrings[0]);
                                headerRow.Cells[10].AddParagraph("T/" + _unitStrings[1]);
                                headerRow.Cells[11].AddParagraph("Input/-");
                            }
                            break;
                        default:
                            break;
                    }
                    break;
                case "TELID® 341":
                case "TELID® 342":
                case "TELID® 343":
                case "TELID® 343.HTK":
                    {
                        // Four blocks of three columns for pressure and temperature, so these
                        // types take two values per record and two unit strings.
                        newTable.AddColumn(Unit.FromCentimeter(2.8)).Format.Alignment = ParagraphAlignment.Center;
                        newTable.AddColumn(Unit.FromCentimeter(1.0)).Format.Alignment = ParagraphAlignment.Center;
                        newTable.AddColumn(Unit.FromCentimeter(1.0)).Format.Alignment = ParagraphAlignment.Center;
                        newTable.AddColumn(Unit.FromCentimeter(2.8)).Format.Alignment = ParagraphAlignment.Center;
                        newTable.AddColumn(Unit.FromCentimeter(1.0)).Format.Alignment = ParagraphAlignment.Center;
                        newTable.AddColumn(Unit.FromCentimeter(1.0)).Format.Alignment = ParagraphAlignment.Center;
                        newTable.AddColumn(Unit.FromCentimeter(2.8)).Format.Alignment = ParagraphAlignment.Center;
                        newTable.AddColumn(Unit.FromCentimeter(1.0)).Format.Alignment = ParagraphAlignment.Center;
                        newTable.AddColumn(Unit.FromCentimeter(1.0)).Format.Alignment = ParagraphAlignment.Center;
                        newTable.AddColumn(Unit.FromCentimeter(2.8)).Format.Alignment = ParagraphAlignment.Center;
                        newTable.AddColumn(Unit.FromCentimeter(1.0)).Format.Alignment = ParagraphAlignment.Center;
                        newTable.AddColumn(Unit.FromCentimeter(1.0)).Format.Alignment = ParagraphAlignment.Center;

                        Row headerRow = newTable.AddRow();
                        headerRow.Format.Font.Bold = true;
                        headerRow.Format.LineSpacingRule = LineSpacingRule.OnePtFive;
                        headerRow.Format.Font.Underline = Underline.Single;
                        headerRow.Format.Font.Size = 6;

                        headerRow.Cells[0].AddParagraph("Date/Time");
                        headerRow.Cells[1].AddParagraph("P/" + _unitStrings[0]);
                        headerRow.Cells[2].AddParagraph("T/" + _unitStrings[1]);
                        headerRow.Cells[3].AddParagraph("Date/Time");
                        headerRow.Cells[4].AddParagraph("P/" + _unitStrings[0]);
                        headerRow.Cells[5].AddParagraph("T/" + _unitStrings[1]);
                        headerRow.Cells[6].AddParagraph("Date/Time");
                        headerRow.Cells[7].AddParagraph("P/" + _unitStrings[0]);
                        headerRow.Cells[8].AddParagraph("T/" + _unitStrings[1]);
                        headerRow.Cells[9].AddParagraph("Date/Time");
                        headerRow.Cells[10].AddParagraph("P/" + _unitStrings[0]);
                        headerRow.Cells[11].AddParagraph("T/" + _unitStrings[1]);
                    }
                    break;
                case "TELID® 343.eco":
                    // Three blocks of four columns headed with three unit strings, so this type
                    // takes three values per record.
                    newTable.AddColumn(Unit.FromCentimeter(3.0)).Format.Alignment = ParagraphAlignment.Center;
                    newTable.AddColumn(Unit.FromCentimeter(1.1)).Format.Alignment = ParagraphAlignment.Center;
                    newTable.AddColumn(Unit.FromCentimeter(1.1)).Format.Alignment = ParagraphAlignment.Center;
                    newTable.AddColumn(Unit.FromCentimeter(1.1)).Format.Alignment = ParagraphAlignment.Center;
                    newTable.AddColumn(Unit.FromCentimeter(3.0)).Format.Alignment = ParagraphAlignment.Center;
                    newTable.AddColumn(Unit.FromCentimeter(1.1)).Format.Alignment = ParagraphAlignment.Center;
                    newTable.AddColumn(Unit.FromCentimeter(1.1)).Format.Alignment = ParagraphAlignment.Center;
                    newTable.AddColumn(Unit.FromCentimeter(1.1)).Format.Alignment = ParagraphAlignment.Center;
                    newTable.AddColumn(Unit.FromCentimeter(3.0)).Format.Alignment = ParagraphAlignment.Center;
                    newTable.AddColumn(Unit.FromCentimeter(1.1)).Format.Alignment = ParagraphAlignment.Center;
                    newTable.AddColumn(Unit.FromCentimeter(1.1)).Format.Alignment = ParagraphAlignment.Center;
                    newTable.AddColumn(Unit.FromCentimeter(1.1)).Format.Alignment = ParagraphAlignment.Center;

                    Row headerRowEco = newTable.AddRow();
                    headerRowEco.Format.Font.Bold = true;
                    headerRowEco.Format.LineSpacingRule = LineSpacingRule.OnePtFive;
                    headerRowEco.Format.Font.Underline = Underline.Single;
                    headerRowEco.Format.Font.Size = 6;

                    headerRowEco.Cells[0].AddParagraph("Date/Time");
                    headerRowEco.Cells[1].AddParagraph("RH/" + _unitStrings[0]);
                    headerRowEco.Cells[2].AddParagraph("T/" + _unitStrings[1]);
                    headerRowEco.Cells[3].AddParagraph("T/" + _unitStrings[2]);
                    headerRowEco.Cells[4].AddParagraph("Date/Time");
                    headerRowEco.Cells[5].AddParagraph("RH/" + _unitStrings[0]);
                    headerRowEco.Cells[6].AddParagraph("T/" + _unitStrings[1]);
                    headerRowEco.Cells[7].AddParagraph("T/" + _unitStrings[2]);
                    headerRowEco.Cells[8].AddParagraph("Date/Time");
                    headerRowEco.Cells[9].AddParagraph("RH/" + _unitStrings[0]);
                    headerRowEco.Cells[10].AddParagraph("T/" + _unitStrings[1]);
                    headerRowEco.Cells[11].AddParagraph("T/" + _unitStrings[2]);
                    break;
                case "TELID® 352.5K":
                    {
                        // Two blocks of six columns for five channels. The first block is 9.3 cm
                        // wide because of one 1.5 cm column; the second is 9.2 cm.
                        newTable.AddColumn(Unit.FromCentimeter(2.2)).Format.Alignment = ParagraphAlignment.Center;
                        newTable.AddColumn(Unit.FromCentimeter(1.4)).Format.Alignment = ParagraphAlignment.Center;
                        newTable.AddColumn(Unit.FromCentimeter(1.4)).Format.Alignment = ParagraphAlignment.Center;
                        newTable.AddColumn(Unit.FromCentimeter(1.4)).Format.Alignment = ParagraphAlignment.Center;
                        newTable.AddColumn(Unit.FromCentimeter(1.4)).Format.Alignment = ParagraphAlignment.Center;
                        newTable.AddColumn(Unit.FromCentimeter(1.5)).Format.Alignment = ParagraphAlignment.Center;
                        newTable.AddColumn(Unit.FromCentimeter(2.2)).Format.Alignment = ParagraphAlignment.Center;
                        newTable.AddColumn(Unit.FromCentimeter(1.4)).Format.Alignment = ParagraphAlignment.Center;
                        newTable.AddColumn(Unit.FromCentimeter(1.4)).Format.Alignment = ParagraphAlignment.Center;
                        newTable.AddColumn(Unit.FromCentimeter(1.4)).Format.Alignment = ParagraphAlignment.Center;
                        newTable.AddColumn(Unit.FromCentimeter(1.4)).Format.Alignment = ParagraphAlignment.Center;
                        newTable.AddColumn(Unit.FromCentimeter(1.4)).Format.Alignment = ParagraphAlignment.Center;

                        Row headerRow = newTable.AddRow();
                        headerRow.Format.Font.Bold = true;
                        headerRow.Format.LineSpacingRule = LineSpacingRule.OnePtFive;
                        headerRow.Format.Font.Underline = Underline.Single;
                        headerRow.Format.Font.Size = 6;

                        headerRow.Cells[0].AddParagraph("Date/Time");
                        headerRow.Cells[1].AddParagraph("Ch. 0/" + _unitStrings[0]);
                        headerRow.Cells[2].AddParagraph("Ch. 1/" + _unitStrings[1]);
                        headerRow.Cells[3].AddParagraph("Ch. 2/" + _unitStrings[2]);
                        headerRow.Cells[4].AddParagraph("Ch. 3/" + _unitStrings[3]);
                        headerRow.Cells[5].AddParagraph("Ch. 4/" + _unitStrings[4]);
                        headerRow.Cells[6].AddParagraph("Date/Time");
                        headerRow.Cells[7].AddParagraph("Ch. 0/" + _unitStrings[0]);
                        headerRow.Cells[8].AddParagraph("Ch. 1/" + _unitStrings[1]);
                        headerRow.Cells[9].AddParagraph("Ch. 2/" + _unitStrings[2]);
                        headerRow.Cells[10].AddParagraph("Ch. 3/" + _unitStrings[3]);
                        headerRow.Cells[11].AddParagraph("Ch. 4/" + _unitStrings[4]);
                    }
                    break;
                case "TELID® 382.i":
                case "TELID® 382i":
                    // Three blocks for x, y and z, with the same widths as the three-value layout
                    // of the first group.
                    newTable.AddColumn(Unit.FromCentimeter(3)).Format.Alignment = ParagraphAlignment.Center;
                    newTable.AddColumn(Unit.FromCentimeter(1.1)).Format.Alignment = ParagraphAlignment.Center;
                    newTable.AddColumn(Unit.FromCentimeter(1.1)).Format.Alignment = ParagraphAlignment.Center;
                    newTable.AddColumn(Unit.FromCentimeter(1.1)).Format.Alignment = ParagraphAlignment.Center;
                    newTable.AddColumn(Unit.FromCentimeter(3)).Format.Alignment = ParagraphAlignment.Center;
                    newTable.AddColumn(Unit.FromCentimeter(1.1)).Format.Alignment = ParagraphAlignment.Center;
                    newTable.AddColumn(Unit.FromCentimeter(1.1)).Format.Alignment = ParagraphAlignment.Center;
                    newTable.AddColumn(Unit.FromCentimeter(1.1)).Format.Alignment = ParagraphAlignment.Center;
                    newTable.AddColumn(Unit.FromCentimeter(3)).Format.Alignment = ParagraphAlignment.Center;
                    newTable.AddColumn(Unit.FromCentimeter(1.1)).Format.Alignment = ParagraphAlignment.Center;
                    newTable.AddColumn(Unit.FromCentimeter(1.1)).Format.Alignment = ParagraphAlignment.Center;
                    newTable.AddColumn(Unit.FromCentimeter(1.1)).Format.Alignment = ParagraphAlignment.Center;

                    Row headerRowI = newTable.AddRow();
                    headerRowI.Format.Font.Bold = true;
                    headerRowI.Format.LineSpacingRule = LineSpacingRule.OnePtFive;
                    headerRowI.Format.Font.Underline = Underline.Single;
                    headerRowI.Format.Font.Size = 6;

                    headerRowI.Cells[0].AddParagraph("Date/Time");
                    headerRowI.Cells[1].AddParagraph("x/" + _unitStrings[0]);
                    headerRowI.Cells[2].AddParagraph("y/" + _unitStrings[1]);
                    headerRowI.Cells[3].AddParagraph("z/" + _unitStrings[2]);
                    headerRowI.Cells[4].AddParagraph("Date/Time");
                    headerRowI.Cells[5].AddParagraph("x/" + _unitStrings[0]);
                    headerRowI.Cells[6].AddParagraph("y/" + _unitStrings[1]);
                    headerRowI.Cells[7].AddParagraph("z/" + _unitStrings[2]);
                    headerRowI.Cells[8].AddParagraph("Date/Time");
                    headerRowI.Cells[9].AddParagraph("x/" + _unitStrings[0]);
                    headerRowI.Cells[10].AddParagraph("y/" + _unitStrings[1]);
                    headerRowI.Cells[11].AddParagraph("z/" + _unitStrings[2]);
                    break;
                case "TELID® 521":
                case "TELID® BAST":
                    // Four values give two blocks of 3.5 + 4 × 1.5 cm, 19 cm in all, with T last.
                    // Other counts fall back to six Date/Time-only columns, as in the first group.
                    if (_numValuesProMeasure == 4)
                    {
                        newTable.AddColumn(Unit.FromCentimeter(3.5)).Format.Alignment = ParagraphAlignment.Center;
                        newTable.AddColumn(Unit.FromCentimeter(1.5)).Format.Alignment = ParagraphAlignment.Center;
                        newTable.AddColumn(Unit.FromCentimeter(1.5)).Format.Alignment = ParagraphAlignment.Center;
                        newTable.AddColumn(Unit.FromCentimeter(1.5)).Format.Alignment = ParagraphAlignment.Center;
                        newTable.AddColumn(Unit.FromCentimeter(1.5)).Format.Alignment = ParagraphAlignment.Center;
                        newTable.AddColumn(Unit.FromCentimeter(3.5)).Format.Alignment = ParagraphAlignment.Center;
                        newTable.AddColumn(Unit.FromCentimeter(1.5)).Format.Alignment = ParagraphAlignment.Center;
                        newTable.AddColumn(Unit.FromCentimeter(1.5)).Format.Alignment = ParagraphAlignment.Center;
                        newTable.AddColumn(Unit.FromCentimeter(1.5)).Format.Alignment = ParagraphAlignment.Center;
                        newTable.AddColumn(Unit.FromCentimeter(1.5)).Format.Alignment = ParagraphAlignment.Center;

                        Row headerRow = newTable.AddRow();
                        headerRow.Format.Font.Bold = true;
                        headerRow.Format.LineSpacingRule = LineSpacingRule.OnePtFive;
                        headerRow.Format.Font.Underline = Underline.Single;
                        headerRow.Format.Font.Size = 6;

                        headerRow.Cells[0].AddParagraph("Date/Time");
                        headerRow.Cells[1].AddParagraph("x/" + _unitStrings[0]);
                        headerRow.Cells[2].AddParagraph("y/" + _unitStrings[1]);
                        headerRow.Cells[3].AddParagraph("z/" + _unitStrings[2]);
                        headerRow.Cells[4].AddParagraph("T/" + _unitStrings[3]);
                        headerRow.Cells[5].AddParagraph("Date/Time");
                        headerRow.Cells[6].AddParagraph("x/" + _unitStrings[0]);
                        headerRow.Cells[7].AddParagraph("y/" + _unitStrings[1]);
                        headerRow.Cells[8].AddParagraph("z/" + _unitStrings[2]);
                        headerRow.Cells[9].AddParagraph("T/" + _unitStrings[3]);
                    }
                    else
                    {
                        newTable.AddColumn(Unit.FromCentimeter(3)).Format.Alignment = ParagraphAlignment.Center;
                        newTable.AddColumn(Unit.FromCentimeter(3)).Format.Alignment = ParagraphAlignment.Center;
                        newTable.AddColumn(Unit.FromCentimeter(3)).Format.Alignment = ParagraphAlignment.Center;
                        newTable.AddColumn(Unit.FromCentimeter(3)).Format.Alignment = ParagraphAlignment.Center;
                        newTable.AddColumn(Unit.FromCentimeter(3)).Format.Alignment = ParagraphAlignment.Center;
                        newTable.AddColumn(Unit.FromCentimeter(3)).Format.Alignment = ParagraphAlignment.Center;

                        Row headerRow = newTable.AddRow();
                        headerRow.Format.Font.Bold = true;
                        headerRow.Format.LineSpacingRule = LineSpacingRule.OnePtFive;
                        headerRow.Format.Font.Underline = Underline.Single;
                        headerRow.Format.Font.Size = 6;

                        headerRow.Cells[0].AddParagraph("Date/Time");
                        headerRow.Cells[1].AddParagraph("Date/Time");
                        headerRow.Cells[2].AddParagraph("Date/Time");
                        headerRow.Cells[3].AddParagraph("Date/Time");
                        headerRow.Cells[4].AddParagraph("Date/Time");
                        headerRow.Cells[5].AddParagraph("Date/Time");
                    }
                    break;
                case "TELID® 312.3sens.nfc":
                    // Three T channels in three blocks of four columns.
                    newTable.AddColumn(Unit.FromCentimeter(3)).Format.Alignment = ParagraphAlignment.Center;
                    newTable.AddColumn(Unit.FromCentimeter(1.1)).Format.Alignment = ParagraphAlignment.Center;
                    newTable.AddColumn(Unit.FromCentimeter(1.1)).Format.Alignment = ParagraphAlignment.Center;
                    newTable.AddColumn(Unit.FromCentimeter(1.1)).Format.Alignment = ParagraphAlignment.Center;
                    newTable.AddColumn(Unit.FromCentimeter(3)).Format.Alignment = ParagraphAlignment.Center;
                    newTable.AddColumn(Unit.FromCentimeter(1.1)).Format.Alignment = ParagraphAlignment.Center;
                    newTable.AddColumn(Unit.FromCentimeter(1.1)).Format.Alignment = ParagraphAlignment.Center;
                    newTable.AddColumn(Unit.FromCentimeter(1.1)).Format.Alignment = ParagraphAlignment.Center;
                    newTable.AddColumn(Unit.FromCentimeter(3)).Format.Alignment = ParagraphAlignment.Center;
                    newTable.AddColumn(Unit.FromCentimeter(1.1)).Format.Alignment = ParagraphAlignment.Center;
                    newTable.AddColumn(Unit.FromCentimeter(1.1)).Format.Alignment = ParagraphAlignment.Center;
                    newTable.AddColumn(Unit.FromCentimeter(1.1)).Format.Alignment = ParagraphAlignment.Center;

                    Row headerRowTTT = newTable.AddRow();
                    headerRowTTT.Format.Font.Bold = true;
                    headerRowTTT.Format.LineSpacingRule = LineSpacingRule.OnePtFive;
                    headerRowTTT.Format.Font.Underline = Underline.Single;
                    headerRowTTT.Format.Font.Size = 6;

                    headerRowTTT.Cells[0].AddParagraph("Date/Time");
                    headerRowTTT.Cells[1].AddParagraph("T/" + _unitStrings[0]);
                    headerRowTTT.Cells[2].AddParagraph("T/" + _unitStrings[1]);
                    headerRowTTT.Cells[3].AddParagraph("T/" + _unitStrings[2]);
                    headerRowTTT.Cells[4].AddParagraph("Date/Time");
                    headerRowTTT.Cells[5].AddParagraph("T/" + _unitStrings[0]);
                    headerRowTTT.Cells[6].AddParagraph("T/" + _unitStrings[1]);
                    headerRowTTT.Cells[7].AddParagraph("T/" + _unitStrings[2]);
                    headerRowTTT.Cells[8].AddParagraph("Date/Time");
                    headerRowTTT.Cells[9].AddParagraph("T/" + _unitStrings[0]);
                    headerRowTTT.Cells[10].AddParagraph("T/" + _unitStrings[1]);
                    headerRowTTT.Cells[11].AddParagraph("T/" + _unitStrings[2]);
                    break;
                case "TELID® 332.nfc":
                    // RH and T in four blocks of three columns.
                    newTable.AddColumn(Unit.FromCentimeter(2.8)).Format.Alignment = ParagraphAlignment.Center;
                    newTable.AddColumn(Unit.FromCentimeter(1.0)).Format.Alignment = ParagraphAlignment.Center;
                    newTable.AddColumn(Unit.FromCentimeter(1.0)).Format.Alignment = ParagraphAlignment.Center;
                    newTable.AddColumn(Unit.FromCentimeter(2.8)).Format.Alignment = ParagraphAlignment.Center;
                    newTable.AddColumn(Unit.FromCentimeter(1.0)).Format.Alignment = ParagraphAlignment.Center;
                    newTable.AddColumn(Unit.FromCentimeter(1.0)).Format.Alignment = ParagraphAlignment.Center;
                    newTable.AddColumn(Unit.FromCentimeter(2.8)).Format.Alignment = ParagraphAlignment.Center;
                    newTable.AddColumn(Unit.FromCentimeter(1.0)).Format.Alignment = ParagraphAlignment.Center;
                    newTable.AddColumn(Unit.FromCentimeter(1.0)).Format.Alignment = ParagraphAlignment.Center;
                    newTable.AddColumn(Unit.FromCentimeter(2.8)).Format.Alignment = ParagraphAlignment.Center;
                    newTable.AddColumn(Unit.FromCentimeter(1.0)).Format.Alignment = ParagraphAlignment.Center;
                    newTable.AddColumn(Unit.FromCentimeter(1.0)).Format.Alignment = ParagraphAlignment.Center;

                    Row headerRowHT = newTable.AddRow();
                    headerRowHT.Format.Font.Bold = true;
                    headerRowHT.Format.LineSpacingRule = LineSpacingRule.OnePtFive;
                    headerRowHT.Format.Font.Underline = Underline.Single;
                    headerRowHT.Format.Font.Size = 6;

                    headerRowHT.Cells[0].AddParagraph("Date/Time");
                    headerRowHT.Cells[1].AddParagraph("RH/" + _unitStrings[0]);
                    headerRowHT.Cells[2].AddParagraph("T/" + _unitStrings[1]);
                    headerRowHT.Cells[3].AddParagraph("Date/Time");
                    headerRowHT.Cells[4].AddParagraph("RH/" + _unitStrings[0]);
                    headerRowHT.Cells[5].AddParagraph("T/" + _unitStrings[1]);
                    headerRowHT.Cells[6].AddParagraph("Date/Time");
                    headerRowHT.Cells[7].AddParagraph("RH/" + _unitStrings[0]);
                    headerRowHT.Cells[8].AddParagraph("T/" + _unitStrings[1]);
                    headerRowHT.Cells[9].AddParagraph("Date/Time");
                    headerRowHT.Cells[10].AddParagraph("RH/" + _unitStrings[0]);
                    headerRowHT.Cells[11].AddParagraph("T/" + _unitStrings[1]);
                    break;
                case "TELID® 392.nfc":
                    // T, RH and P, in that order, in three blocks of four columns.
                    newTable.AddColumn(Unit.FromCentimeter(3)).Format.Alignment = ParagraphAlignment.Center;
                    newTable.AddColumn(Unit.FromCentimeter(1.1)).Format.Alignment = ParagraphAlignment.Center;
                    newTable.AddColumn(Unit.FromCentimeter(1.1)).Format.Alignment = ParagraphAlignment.Center;
                    newTable.AddColumn(Unit.FromCentimeter(1.1)).Format.Alignment = ParagraphAlignment.Center;
                    newTable.AddColumn(Unit.FromCentimeter(3)).Format.Alignment = ParagraphAlignment.Center;
                    newTable.AddColumn(Unit.FromCentimeter(1.1)).Format.Alignment = ParagraphAlignment.Center;
                    newTable.AddColumn(Unit.FromCentimeter(1.1)).Format.Alignment = ParagraphAlignment.Center;
                    newTable.AddColumn(Unit.FromCentimeter(1.1)).Format.Alignment = ParagraphAlignment.Center;
                    newTable.AddColumn(Unit.FromCentimeter(3)).Format.Alignment = ParagraphAlignment.Center;
                    newTable.AddColumn(Unit.FromCentimeter(1.1)).Format.Alignment = ParagraphAlignment.Center;
                    newTable.AddColumn(Unit.FromCentimeter(1.1)).Format.Alignment = ParagraphAlignment.Center;
                    newTable.AddColumn(Unit.FromCentimeter(1.1)).Format.Alignment = ParagraphAlignment.Center;

                    Row headerRowTHP = newTable.AddRow();
                    headerRowTHP.Format.Font.Bold = true;
                    headerRowTHP.Format.LineSpacingRule = LineSpacingRule.OnePtFive;
                    headerRowTHP.Format.Font.Underline = Underline.Single;
                    headerRowTHP.Format.Font.Size = 6;

                    headerRowTHP.Cells[0].AddParagraph("Date/Time");
                    headerRowTHP.Cells[1].AddParagraph("T/" + _unitStrings[0]);
                    headerRowTHP.Cells[2].AddParagraph("RH/" + _unitStrings[1]);
                    headerRowTHP.Cells[3].AddParagraph("P/" + _unitStrings[2]);
                    headerRowTHP.Cells[4].AddParagraph("Date/Time");
                    headerRowTHP.Cells[5].AddParagraph("T/" + _unitStrings[0]);
                    headerRowTHP.Cells[6].AddParagraph("RH/" + _unitStrings[1]);
                    headerRowTHP.Cells[7].AddParagraph("P/" + _unitStrings[2]);
                    headerRowTHP.Cells[8].AddParagraph("Date/Time");
                    headerRowTHP.Cells[9].AddParagraph("T/" + _unitStrings[0]);
                    headerRowTHP.Cells[10].AddParagraph("RH/" + _unitStrings[1]);
                    headerRowTHP.Cells[11].AddParagraph("P/" + _unitStrings[2]);
                    break;
                case "TELID® 391.l.nfc":
                    // Light, UVI and T in three blocks of four columns.
                    newTable.AddColumn(Unit.FromCentimeter(3)).Format.Alignment = ParagraphAlignment.Center;
                    newTable.AddColumn(Unit.FromCentimeter(1.1)).Format.Alignment = ParagraphAlignment.Center;
                    newTable.AddColumn(Unit.FromCentimeter(1.1)).Format.Alignment = ParagraphAlignment.Center;
                    newTable.AddColumn(Unit.FromCentimeter(1.1)).Format.Alignment = ParagraphAlignment.Center;
                    newTable.AddColumn(Unit.FromCentimeter(3)).Format.Alignment = ParagraphAlignment.Center;
                    newTable.AddColumn(Unit.FromCentimeter(1.1)).Format.Alignment = ParagraphAlignment.Center;
                    newTable.AddColumn(Unit.FromCentimeter(1.1)).Format.Alignment = ParagraphAlignment.Center;
                    newTable.AddColumn(Unit.FromCentimeter(1.1)).Format.Alignment = ParagraphAlignment.Center;
                    newTable.AddColumn(Unit.FromCentimeter(3)).Format.Alignment = ParagraphAlignment.Center;
                    newTable.AddColumn(Unit.FromCentimeter(1.1)).Format.Alignment = ParagraphAlignment.Center;
                    newTable.AddColumn(Unit.FromCentimeter(1.1)).Format.Alignment = ParagraphAlignment.Center;
                    newTable.AddColumn(Unit.FromCentimeter(1.1)).Format.Alignment = ParagraphAlignment.Center;

                    Row headerRowlnfc = newTable.AddRow();
                    headerRowlnfc.Format.Font.Bold = true;
                    headerRowlnfc.Format.LineSpacingRule = LineSpacingRule.OnePtFive;
                    headerRowlnfc.Format.Font.Underline = Underline.Single;
                    headerRowlnfc.Format.Font.Size = 6;

                    headerRowlnfc.Cells[0].AddParagraph("Date/Time");
                    headerRowlnfc.Cells[1].AddParagraph("Light/" + _unitStrings[0]);
                    headerRowlnfc.Cells[2].AddParagraph("UVI/" + _unitStrings[1]);
                    headerRowlnfc.Cells[3].AddParagraph("T/" + _unitStrings[2]);
                    headerRowlnfc.Cells[4].AddParagraph("Date/Time");
                    headerRowlnfc.Cells[5].AddParagraph("Light/" + _unitStrings[0]);
                    headerRowlnfc.Cells[6].AddParagraph("UVI/" + _unitStrings[1]);
                    headerRowlnfc.Cells[7].AddParagraph("T/" + _unitStrings[2]);
                    headerRowlnfc.Cells[8].AddParagraph("Date/Time");
                    headerRowlnfc.Cells[9].AddParagraph("Light/" + _unitStrings[0]);
                    headerRowlnfc.Cells[10].AddParagraph("UVI/" + _unitStrings[1]);
                    headerRowlnfc.Cells[11].AddParagraph("T/" + _unitStrings[2]);
                    break;
                case "TELID® 354.02":
                    switch (_numValuesProMeasure)
                    {
                        // One value gives six blocks of 2.2 + 1 cm. The value header depends on
                        // the unit: an empty or null unit gives 'RAW/', '°C' gives 'T/', and
                        // anything else gives 'VWC/'. The unit is then appended, so '%' gives
                        // 'VWC/%'.
                        case 1:
                            {
                                string unitsDescription = "VWC/";
                                if (string.IsNullOrEmpty(_unitStrings[0]))
                                {// Show RAW as 'RAW'
                                    unitsDescription = "RAW/";
                                }
                                if (_unitStrings[0] == "°C")
                                {// Show T as 'T'
                                    unitsDescription = "T/";
                                }
                                // Appending null leaves the label unchanged, so a null unit reads
                                // just 'RAW/'.
                                unitsDescription += _unitStrings[0];
                                newTable.AddColumn(Unit.FromCentimeter(2.2)).Format.Alignment = ParagraphAlignment.Center;
                                newTable.AddColumn(Unit.FromCentimeter(1)).Format.Alignment = ParagraphAlignment.Center;
                                newTable.AddColumn(Unit.FromCentimeter(2.2)).Format.Alignment = ParagraphAlignment.Center;
                                newTable.AddColumn(Unit.FromCentimeter(1)).Format.Alignment = ParagraphAlignment.Center;
                                newTable.AddColumn(Unit.FromCentimeter(2.2)).Format.Alignment = ParagraphAlignment.Center;
                                newTable.AddColumn(Unit.FromCentimeter(1)).Format.Alignment = ParagraphAlignment.Center;
                                newTable.AddColumn(Unit.FromCentimeter(2.2)).Format.Alignment = ParagraphAlignment.Center;
                                newTable.AddColumn(Unit.FromCentimeter(1)).Format.Alignment = ParagraphAlignment.Center;
                                newTable.AddColumn(Unit.FromCentimeter(2.2)).Format.Alignment = ParagraphAlignment.Center;
                                newTable.AddColumn(Unit.FromCentimeter(1)).Format.Alignment = ParagraphAlignment.Center;
                                newTable.AddColumn(Unit.FromCentimeter(2.2)).Format.Alignment = ParagraphAlignment.Center;
                                newTable.AddColumn(Unit.FromCentimeter(1)).Format.Alignment = ParagraphAlignment.Center;

                                Row headerRow = newTable.AddRow();
                                headerRow.Format.Font.Bold = true;
                                headerRow.Format.LineSpacingRule = LineSpacingRule.OnePtFive;
                                headerRow.Format.Font.Underline = Underline.Single;
                                headerRow.Format.Font.Size = 6;

                                headerRow.Cells[0].AddParagraph("Date/Time");
                                headerRow.Cells[1].AddParagraph(unitsDescription);
                                headerRow.Cells[2].AddParagraph("Date/Time");
                                headerRow.Cells[3].AddParagraph(unitsDescription);
                                headerRow.Cells[4].AddParagraph("Date/Time");
                                headerRow.Cells[5].AddParagraph(unitsDescription);
                                headerRow.Cells[6].AddParagraph("Date/Time");
                                headerRow.Cells[7].AddParagraph(unitsDescription);
                                headerRow.Cells[8].AddParagraph("Date/Time");
                                headerRow.Cells[9].AddParagraph(unitsDescription);
                                headerRow.Cells[10].AddParagraph("Date/Time");
                                headerRow.Cells[11].AddParagraph(unitsDescription);
                            }
                            break;
                        case 2:
                            {
                                // Two values give four blocks of three columns. Only the first
                                // value header can become 'RAW/'; the second is labelled T in this
                                // branch.
                                string unitsDescription = "VWC/";
                                if (string.IsNullOrEmpty(_unitStrings[0]))
                                { unitsDescription = "RAW/"; }
                                newTable.AddColumn(Unit.FromCentimeter(2.8)).Format.Alignment = ParagraphAlignment.Center;
                                newTable.AddColumn(Unit.FromCentimeter(1.0)).Format.Alignment = ParagraphAlignment.Center;
                                newTable.AddColumn(Unit.FromCentimeter(1.0)).Format.Alignment = ParagraphAlignment.Center;
                                newTable.AddColumn(Unit.FromCentimeter(2.8)).Format.Alignment = ParagraphAlignment.Center;
                                newTable.AddColumn(Unit.FromCentimeter(1.0)).Format.Alignment = ParagraphAlignment.Center;
                                newTable.AddColumn(Unit.FromCentimeter(1.0)).Format.Alignment = ParagraphAlignment.Center;
                                newTable.AddColumn(Unit.FromCentimeter(2.8)).Format.Alignment = ParagraphAlignment.Center;
                                newTable.AddColumn(Unit.FromCentimeter(1.0)).Format.Alignment = ParagraphAlignment.Center;
                                newTable.AddColumn(Unit.FromCentimeter(1.0)).Format.Alignment = ParagraphAlignment.Center;
                                newTable.AddColumn(Unit.FromCentimeter(2.8)).Format.Alignment = ParagraphAlignment.Center;
                                newTable.AddColumn(Unit.FromCentimeter(1.0)).Format.Alignment = ParagraphAlignment.Center;
                                newTable.AddColumn(Unit.FromCentimeter(1.0)).Format.Alignment = ParagraphAlignment.Center;

                                Row headerRow = newTable.AddRow();
                                headerRow.Format.Font.Bold = true;
                                headerRow.Format.LineSpacingRule = LineSpacingRule.OnePtFive;
                                headerRow.Format.Font.Underline = Underline.Single;
                                headerRow.Format.Font.Size = 6;

                                headerRow.Cells[0].AddParagraph("Date/Time");
                                headerRow.Cells[1].AddParagraph(unitsDescription + _unitStrings[0]);
                                headerRow.Cells[2].AddParagraph("T/" + _unitStrings[1]);
                                headerRow.Cells[3].AddParagraph("Date/Time");
                                headerRow.Cells[4].AddParagraph(unitsDescription + _unitStrings[0]);
                                headerRow.Cells[5].AddParagraph("T/" + _unitStrings[1]);
                                headerRow.Cells[6].AddParagraph("Date/Time");
                                headerRow.Cells[7].AddParagraph(unitsDescription + _unitStrings[0]);
                                headerRow.Cells[8].AddParagraph("T/" + _unitStrings[1]);
                                headerRow.Cells[9].AddParagraph("Date/Time");
                                headerRow.Cells[10].AddParagraph(unitsDescription + _unitStrings[0]);
                                headerRow.Cells[11].AddParagraph("T/" + _unitStrings[1]);
                            }
                            break;
                        default:
                            break;
                    }
                break;
                case "TELID® 311.pro":
                case "TELID® 311.eco":
                case "TELID® 314.eco":
                case "TELID® 311.ac.pro":
                case "TELID® 311.ac.eco":
                case "TELID® 314.ac.eco":
                    {
                        // A longer format string means GetDateTimeStringFormat chose milliseconds.
                        // The wider 2.7 cm time columns then leave room for only five time/value
                        // blocks (18.5 cm). The normal format fits six blocks of 3.2 cm (19.2 cm).
                        if (dateTimeFormat.Length > tableDateTimeFormat.Length)
                        {
                            newTable.AddColumn(Unit.FromCentimeter(2.7)).Format.Alignment = ParagraphAlignment.Center;
                            newTable.AddColumn(Unit.FromCentimeter(1.0)).Format.Alignment = ParagraphAlignment.Center;
                            newTable.AddColumn(Unit.FromCentimeter(2.7)).Format.Alignment = ParagraphAlignment.Center;
                            newTable.AddColumn(Unit.FromCentimeter(1.0)).Format.Alignment = ParagraphAlignment.Center;
                            newTable.AddColumn(Unit.FromCentimeter(2.7)).Format.Alignment = ParagraphAlignment.Center;
                            newTable.AddColumn(Unit.FromCentimeter(1.0)).Format.Alignment = ParagraphAlignment.Center;
                            newTable.AddColumn(Unit.FromCentimeter(2.7)).Format.Alignment = ParagraphAlignment.Center;
                            newTable.AddColumn(Unit.FromCentimeter(1.0)).Format.Alignment = ParagraphAlignment.Center;
                            newTable.AddColumn(Unit.FromCentimeter(2.7)).Format.Alignment = ParagraphAlignment.Center;
                            newTable.AddColumn(Unit.FromCentimeter(1.0)).Format.Alignment = ParagraphAlignment.Center;

                            Row headerRowECO = newTable.AddRow();
                            headerRowECO.Format.Font.Bold = true;
                            headerRowECO.Format.LineSpacingRule = LineSpacingRule.OnePtFive;
                            headerRowECO.Format.Font.Underline = Underline.Single;
                            headerRowECO.Format.Font.Size = 6;

                            headerRowECO.Cells[0].AddParagraph("Date/Time");
                            headerRowECO.Cells[1].AddParagraph("T/" + _unitStrings[0]);
                            headerRowECO.Cells[2].AddParagraph("Date/Time");
                            headerRowECO.Cells[3].AddParagraph("T/" + _unitStrings[0]);
                            headerRowECO.Cells[4].AddParagraph("Date/Time");
                            headerRowECO.Cells[5].AddParagraph("T/" + _unitStrings[0]);
                            headerRowECO.Cells[6].AddParagraph("Date/Time");
                            headerRowECO.Cells[7].AddParagraph("T/" + _unitStrings[0]);
                            headerRowECO.Cells[8].AddParagraph("Date/Time");
                            headerRowECO.Cells[9].AddParagraph("T/" + _unitStrings[0]);
                        }
                        else
                        {
                            newTable.AddColumn(Unit.FromCentimeter(2.2)).Format.Alignment = ParagraphAlignment.Center;
                            newTable.AddColumn(Unit.FromCentimeter(1.0)).Format.Alignment = ParagraphAlignment.Center;
                            newTable.AddColumn(Unit.FromCentimeter(2.2)).Format.Alignment = ParagraphAlignment.Center;
                            newTable.AddColumn(Unit.FromCentimeter(1.0)).Format.Alignment = ParagraphAlignment.Center;
                            newTable.AddColumn(Unit.FromCentimeter(2.2)).Format.Alignment = ParagraphAlignment.Center;
                            newTable.AddColumn(Unit.FromCentimeter(1.0)).Format.Alignment = ParagraphAlignment.Center;
                            newTable.AddColumn(Unit.FromCentimeter(2.2)).Format.Alignment = ParagraphAlignment.Center;
                            newTable.AddColumn(Unit.FromCentimeter(1.0)).Format.Alignment = ParagraphAlignment.Center;
                            newTable.AddColumn(Unit.FromCentimeter(2.2)).Format.Alignment = ParagraphAlignment.Center;
                            newTable.AddColumn(Unit.FromCentimeter(1.0)).Format.Alignment = ParagraphAlignment.Center;
                            newTable.AddColumn(Unit.FromCentimeter(2.2)).Format.Alignment = ParagraphAlignment.Center;
                            newTable.AddColumn(Unit.FromCentimeter(1.0)).Format.Alignment = ParagraphAlignment.Center;

                            Row headerRowECO = newTable.AddRow();
                            headerRowECO.Format.Font.Bold = true;
                            headerRowECO.Format.LineSpacingRule = LineSpacingRule.OnePtFive;
                            headerRowECO.Format.Font.Underline = Underline.Single;
                            headerRowECO.Format.Font.Size = 6;

                            headerRowECO.Cells[0].AddParagraph("Date/Time");
                            headerRowECO.Cells[1].AddParagraph("T/" + _unitStrings[0]);
                            headerRowECO.Cells[2].AddParagraph("Date/Time");
                            headerRowECO.Cells[3].AddParagraph("T/" + _unitStrings[0]);
                            headerRowECO.Cells[4].AddParagraph("Date/Time");
                            headerRowECO.Cells[5].AddParagraph("T/" + _unitStrings[0]);
                            headerRowECO.Cells[6].AddParagraph("Date/Time");
                            headerRowECO.Cells[7].AddParagraph("T/" + _unitStrings[0]);
                            headerRowECO.Cells[8].AddParagraph("Date/Time");
                            headerRowECO.Cells[9].AddParagraph("T/" + _unitStrings[0]);
                            headerRowECO.Cells[10].AddParagraph("Date/Time");
                            headerRowECO.Cells[11].AddParagraph("T/" + _unitStrings[0]);
                        }
                    }
                    break;
                default:
                    {
                        // Unlisted types get six blocks of one time column and one T column each,
                        // 19.2 cm in all.
                        newTable.AddColumn(Unit.FromCentimeter(2.2)).Format.Alignment = ParagraphAlignment.Center;
                        newTable.AddColumn(Unit.FromCentimeter(1.0)).Format.Alignment = ParagraphAlignment.Center;
                        newTable.AddColumn(Unit.FromCentimeter(2.2)).Format.Alignment = ParagraphAlignment.Center;
                        newTable.AddColumn(Unit.FromCentimeter(1.0)).Format.Alignment = ParagraphAlignment.Center;
                        newTable.AddColumn(Unit.FromCentimeter(2.2)).Format.Alignment = ParagraphAlignment.Center;
                        newTable.AddColumn(Unit.FromCentimeter(1.0)).Format.Alignment = ParagraphAlignment.Center;
                        newTable.AddColumn(Unit.FromCentimeter(2.2)).Format.Alignment = ParagraphAlignment.Center;
                        newTable.AddColumn(Unit.FromCentimeter(1.0)).Format.Alignment = ParagraphAlignment.Center;
                        newTable.AddColumn(Unit.FromCentimeter(2.2)).Format.Alignment = ParagraphAlignment.Center;
                        newTable.AddColumn(Unit.FromCentimeter(1.0)).Format.Alignment = ParagraphAlignment.Center;
                        newTable.AddColumn(Unit.FromCentimeter(2.2)).Format.Alignment = ParagraphAlignment.Center;
                        newTable.AddColumn(Unit.FromCentimeter(1.0)).Format.Alignment = ParagraphAlignment.Center;

                        Row headerRow = newTable.AddRow();
                        headerRow.Format.Font.Bold = true;
                        headerRow.Format.LineSpacingRule = LineSpacingRule.OnePtFive;
                        headerRow.Format.Font.Underline = Underline.Single;
                        headerRow.Format.Font.Size = 6;

                        headerRow.Cells[0].AddParagraph("Date/Time");
                        headerRow.Cells[1].AddParagraph("T/" + _unitStrings[0]);
                        headerRow.Cells[2].AddParagraph("Date/Time");
                        headerRow.Cells[3].AddParagraph("T/" + _unitStrings[0]);
                        headerRow.Cells[4].AddParagraph("Date/Time");
                        headerRow.Cells[5].AddParagraph("T/" + _unitStrings[0]);
                        headerRow.Cells[6].AddParagraph("Date/Time");
                        headerRow.Cells[7].AddParagraph("T/" + _unitStrings[0]);
                        headerRow.Cells[8].AddParagraph("Date/Time");
                        headerRow.Cells[9].AddParagraph("T/" + _unitStrings[0]);
                        headerRow.Cells[10].AddParagraph("Date/Time");
                        headerRow.Cells[11].AddParagraph("T/" + _unitStrings[0]);
                    }
                    break;
            }// switch (_telidType)
            return newTable;
        }

        /// <summary>
        /// Cuts out the next group of headers to print in per-dataset mode. It copies the contents,
        /// finds the header whose DatasetNumber is lastPrintedDataset + 1, and drops all headers
        /// before it. A header with more than two records is returned alone. Otherwise it is joined
        /// by the following headers that have fewer than two records, up to but not including the
        /// next header with two or more. It returns null when the header is not found, which ends
        /// SaveReport's loop.
        /// </summary>
        static TELIDLogContents GetTelidLogContentsExtendedReport(TELIDLogContents logContents, int lastPrintedDataset)
        {
            TELIDLogContents contents = new TELIDLogContents(logContents);
            int nextToReturn = lastPrintedDataset + 1;
            // The guard compares the wanted dataset number with the number of headers in the copy
            // and returns null when the number is not below that count.
            if (nextToReturn < contents.Headers.Count)
            {
                int index = contents.Headers.FindIndex(x => x.DatasetNumber == nextToReturn);
                if (index >= 0)
                {
                    // Removing index 0 'index' times shifts the found header to position 0.
                    for (int i = 0; i < index; i++)
                    { contents.Headers.RemoveAt(0); }

                    if (contents.Headers[0].LoggedValues.Count > 2)
                    {
                        while (contents.Headers.Count > 1)
                        { contents.Headers.RemoveAt(1); }

                        return contents;
                    }

                    // Example: record counts 1, 0, 1 and 5 from the found header onward. i=1 sets
                    // indexToDelete to 2, i=2 sets it to 3, and i=3 breaks, so the first three
                    // headers are kept.
                    int indexToDelete = 1;
                    for (int i = 1; i < contents.Headers.Count; i++)
                    {
                        if (contents.Headers[i].LoggedValues.Count >= 2) { break; }
                        else { indexToDelete = i + 1; }
                    }
                    // Trimming from the end leaves the headers before indexToDelete in place.
                    while (contents.Headers.Count > indexToDelete)
                    { contents.Headers.RemoveAt(contents.Headers.Count - 1); }

                    return contents;
                }
            }
            return null;
        }

        /// <summary>
        /// Writes every record of _contents into value tables, page after page. It first pads
        /// averaged or repeated datasets with synthetic records. It then walks the headers and
        /// their records in order, filling rows 1 to maxRows - 1 of the current column block. It
        /// moves one block right when a block is full, and adds a page break and a new table when
        /// blocks run out. Each record and header is removed once written, so _contents is left
        /// empty. _addShortTable starts the first table on the current page with _shortTableMaxRows
        /// rows; otherwise the first table starts after a page break.
        /// </summary>
        static void AddValueTables(Section _sect, TELIDLogContents _contents, int _valueQuantity, bool _addShortTable, int _shortTableMaxRows)
        {// Add the table to the document
            Table table;
            Row row;
            Cell cell;
            int maxRows;
            // Counts the value-table pages added; it is used only in progress messages.
            int tablesPerformedActualPage = 0;
            // Row 0 of every table is the header row, so writing starts at row 1.
            int rowIndex = 1;
            int columnIndex = 0;

            // Origin for the '+hh:mm:ss' offsets. When offsets are shown, it is replaced by the
            // first timestamp written in full. DateTime.Parse throws if the start time cannot be
            // read.
            DateTime firstTime = DateTime.Parse(_contents.T_TimeStart);
            // Formats are fixed for the whole call from the type and value count, so every page
            // uses the same column layout.
            string dateTimeFormat = GetDateTimeStringFormat(_contents.T_LoggerType, _valueQuantity, _contents.T_SampleTime);
            string timespanFormat = GetTimeSpanStringFormat(_contents.T_LoggerType, _valueQuantity);
            // Units for the table headers; AddNewDataTable indexes into this array.
            string[] unitStrings = GetUnitStrings(_contents, _valueQuantity);

            bool addAverage = false;
            bool averageDataWritten = false;
            if (_contents.Headers.Count > 0)
            {
                // The data format of the first header decides the padding mode for all headers.
                byte telidDataFormat = _contents.Headers[0].DataFormat;
                switch (telidDataFormat)
                {
                    // For these formats, the last entry of each dataset's first record holds how
                    // many records the dataset stands for. The record list is padded up to that
                    // number with copies of the first record's other values, one sample time
                    // apart. Example: a first record of [21.3, 4] with sample time '00:01:00' adds
                    // three records holding [21.3] at +1, +2 and +3 minutes. The first record
                    // keeps its count entry.
                    case 0xA6:
                    case 0xA7:
                    case 0xA8:
                    case 0xAC:
                    case 0xAE:
                    case 0xAF:
                    case 0xB0:
                        // Averaged datasets are shown compactly: the first row of each dataset in
                        // full, and the rest as value ± band.
                        addAverage = true;
                        foreach (TELIDHeader header in _contents.Headers)
                        {
                            if (header.LoggedValues.Count == 0) { continue; }
                            // Parsed again for each header, so padding restarts one sample time
                            // after that header's first record.
                            TimeSpan sampleTimespan = TimeSpan.Parse(_contents.T_SampleTime);
                            TELIDValue firstTelidValueInDataset = header.LoggedValues[0];
                            // GetRange(0, Count - 1) drops the trailing count entry. This matches
                            // SaveReport, which uses one value fewer than MeasurementsProDataset
                            // for these formats.
                            Value[] valuesButFirst = header.LoggedValues[0].Values.GetRange(0, header.LoggedValues[0].Values.Count - 1).ToArray();
                            // The bound is read from the first record, which does not change while
                            // records are appended, so it stays fixed for each header. A count of
                            // 1 or less adds nothing.
                            while (header.LoggedValues.Count < header.LoggedValues[0].Values[header.LoggedValues[0].Values.Count - 1].value)
                            {
                                header.LoggedValues.Add(new TELIDValue(header.DatasetNumber, firstTelidValueInDataset.LogTime.Add(sampleTimespan), valuesButFirst));
                                sampleTimespan = sampleTimespan.Add(TimeSpan.Parse(_contents.T_SampleTime));
                            }
                        }

                        break;
                    default:
                        // Other formats are padded only when the first header has a non-zero
                        // RepeatCount. Every non-empty header is then filled up to its own
                        // RepeatCount with full copies of its first record. RepeatCount 3 with one
                        // record adds records at +1 and +2 sample times.
                        addAverage = (_contents.Headers[0].RepeatCount != 0);
                        if (addAverage)
                        {
                            foreach (TELIDHeader header in _contents.Headers)
                            {
                                TimeSpan repeatTimespan = TimeSpan.Parse(_contents.T_SampleTime);
                                if (header.LoggedValues.Count > 0)
                                {
                                    TELIDValue firstTelidValueInDataset = header.LoggedValues[0];
                                    while (header.LoggedValues.Count < header.RepeatCount)
                                    {
                                        header.LoggedValues.Add(new TELIDValue(header.DatasetNumber, firstTelidValueInDataset.LogTime.Add(repeatTimespan), firstTelidValueInDataset.Values.ToArray()));
                                        repeatTimespan = repeatTimespan.Add(TimeSpan.Parse(_contents.T_SampleTime));
                                    }
                                }
                            }
                        }

                        break;
                }
            }

            // Set only for the type checked here. After each finished dataset, a marker row
            // reading SHOCK is written before the next dataset starts, and
            // GetNumberExtraRowsNeeded reserves rows for these markers.
            bool markDatasetStart = false;
            // Set when a dataset has just ended; the next pass then writes the marker row instead
            // of a record.
            bool isConfiguratedTstamp = false;
            if (_contents.T_LoggerType == "TELID® 392.nfc")
            { markDatasetStart = true; }

            if (_addShortTable)
            {
                Tracer.WriteLine("Add Values table in first page");
                table = AddNewDataTable(_sect, _contents.T_LoggerType, _valueQuantity, unitStrings, dateTimeFormat);
                // Table on the current page, with a row limit from the caller: GetFirstPageMaxRows
                // in single-table mode, or 45 under a per-dataset graph.
                maxRows = _shortTableMaxRows;
            }
            else
            {
                Tracer.WriteLine("Add New page and start Value table in second page");
                // The page break counts as the first value-table page in the progress messages.
                _sect.AddPageBreak();
                tablesPerformedActualPage++;
                _sect.AddParagraph();
                table = AddNewDataTable(_sect, _contents.T_LoggerType, _valueQuantity, unitStrings, dateTimeFormat);
                maxRows = normalTableMaxRows;
            }

            if (table == null)
            { throw new Exception("Table to add values is null!"); }

            // Counted after the padding above, so synthetic records are included.
            int valueCount = TELIDCalculations.GetNumberOfTotalValues(_contents);
            int extraRowsNeeded = GetNumberExtraRowsNeeded(_contents);
            // Shrinks the table when everything left fits in one block. Ten records, no markers
            // and a limit of 110 give 11 rows: the header plus 10.
            if (valueCount + extraRowsNeeded < maxRows)
            { maxRows = valueCount + extraRowsNeeded + 1; }

            // All rows are created up front, and cells are then filled by index, block by block.
            while (table.Rows.Count < maxRows) { table.AddRow(); }

            // When true, the next timestamp written is shown in full and becomes the new offset
            // origin. It is set again at dataset starts, block tops or page starts, depending on
            // Settings.
            bool showFirstTimestamp = true;

            if (TELIDCalculations.GetNumberOfTotalValues(_contents) > 0)
            {
                // Headers are consumed from the front. Each pass fills one row with a record, a
                // marker, nothing (for an event header without records) or a header-only line,
                // then advances the row position.
                while (_contents.Headers.Count > 0)
                {
                    if (table != null && rowIndex < table.Rows.Count)
                    {
                        row = table.Rows[rowIndex];
                        cell = row.Cells[columnIndex];

                        // System-event headers are drawn in Wheat and sent down the header-only
                        // path by zeroing DataProEvent, which changes the header object itself.
                        if (_contents.Headers[0].DataFormat == 0xFC)
                        {// System Event
                            cell.Format.Font.Color = Colors.Wheat;
                            _contents.Headers[0].DataProEvent = 0;
                        }

                        // Marker rows use the same colour for their time cell.
                        if (isConfiguratedTstamp)
                        { cell.Format.Font.Color = Colors.Wheat; }

                        // Headers with DataProEvent > 0 carry records to list. All others produce
                        // one row with the header time and '-' in each value cell.
                        if (_contents.Headers[0].DataProEvent > 0)
                        {// events
                            // A header with no records writes nothing, so its row stays blank, and
                            // the header is then removed below.
                            if (_contents.Headers[0].LoggedValues.Count > 0)
                            {
                                // Display Date/Time cell
                                if (Settings.Report_ShowTimeOffset)
                                {
                                    // The first timestamp after a reset is printed in full and
                                    // becomes the origin for the following offsets.
                                    if (showFirstTimestamp)
                                    {
                                        cell.AddParagraph(_contents.Headers[0].LoggedValues[0].LogTime.ToLocalTime().ToString(dateTimeFormat));
                                        firstTime = _contents.Headers[0].LoggedValues[0].LogTime.ToLocalTime();
                                        showFirstTimestamp = false;
                                    }
                                    else
                                    {
                                        // Offsets show whole hours, then minutes and seconds. An
                                        // offset of 1 h 5 min 30 s gives '+01:05:30', and 30.25 s
                                        // with the millisecond format gives '+01:05:30.250'. Hours
                                        // use at least two digits, so 100 hours prints as '+100:'
                                        // followed by the minutes and seconds.
                                        TimeSpan offset = _contents.Headers[0].LoggedValues[0].LogTime.ToLocalTime() - firstTime;
                                        cell.AddParagraph("+" + String.Format("{0:00}:", Math.Floor(offset.TotalHours)) + offset.ToString(timespanFormat));
                                    }
                                }
                                else { cell.AddParagraph(_contents.Headers[0].LoggedValues[0].LogTime.ToLocalTime().ToString(dateTimeFormat)); }

                                // Marker row: it shows the timestamp of the next dataset's first
                                // record but does not remove that record, so the record is written
                                // again on the following row as a normal entry.
                                if (isConfiguratedTstamp)
                                {
                                    for (int i = 0; i < _valueQuantity; i++)
                                    {
                                        cell = row.Cells[columnIndex + i + 1];
                                        cell.Format.Font.Color = Colors.Wheat;
                                        cell.AddParagraph("SHOCK");
                                    }
                                    isConfiguratedTstamp = false;
                                    // One reserved marker row is used up. The remaining count
                                    // feeds the row limit of later pages.
                                    extraRowsNeeded--;
                                }
                                else
                                {// fill all cells for each value
                                    if (addAverage)
                                    {
                                        // The first record of a dataset shows every value in full.
                                        if (!averageDataWritten)
                                        {
                                            for (int i = 0; i < _valueQuantity; i++)
                                            {// Display each value cell
                                                cell = row.Cells[columnIndex + i + 1];
                                                // When a record has fewer entries than
                                                // _valueQuantity, the remaining cells stay empty.
                                                if (i < _contents.Headers[0].LoggedValues[0].Values.Count)
                                                {
                                                    cell.AddParagraph(string.Format(GetValueStringFormat(_contents.T_LoggerType, i),
                                                                                  _contents.Headers[0].LoggedValues[0].Values[i].value));
                                                }
                                            }
                                            averageDataWritten = true;
                                        }
                                        else
                                        {// Display Average values as +/-: x±0.005
                                            // Later records of an averaged dataset show only the
                                            // first value, followed by ' ±' and T_CompressBand, in
                                            // the first value column.
                                            cell = row.Cells[columnIndex + 1];
                                            cell.AddParagraph(string.Format(GetValueStringFormat(_contents.T_LoggerType, 0), _contents.Headers[0].LoggedValues[0].Values[0].value)
                                                              + string.Format(" ±{0}", _contents.T_CompressBand));
                                        }
                                    }
                                    else
                                    {
                                        for (int i = 0; i < _valueQuantity; i++)
                                        {// Display each value cell
                                            cell = row.Cells[columnIndex + i + 1];
                                            // Here the unit is passed, so types that format by
                                            // unit get per-channel precision.
                                            if (i < _contents.Headers[0].LoggedValues[0].Values.Count)
                                            {
                                                cell.AddParagraph(string.Format(GetValueStringFormat(
                                                                     _contents.T_LoggerType, i, _contents.Headers[0].LoggedValues[0].Values[i].unit),
                                                                     _contents.Headers[0].LoggedValues[0].Values[i].value));
                                            }
                                        }
                                    }
                                    // The written record is removed, so the next pass reads the
                                    // header's next record at index 0.
                                    _contents.Headers[0].LoggedValues.RemoveAt(0);
                                }
                            }

                            // The header is removed once its last record is written. For averaged
                            // datasets this also re-arms the full first row. For the marker type
                            // it schedules a marker row and a full timestamp.
                            if (_contents.Headers[0].LoggedValues.Count == 0)
                            {// delete is now empty
                                _contents.Headers.RemoveAt(0);
                                if (addAverage) { averageDataWritten = false; }
                                if (markDatasetStart)
                                {
                                    isConfiguratedTstamp = true;
                                    showFirstTimestamp = true;
                                }
                            }
                        }
                        else
                        {
                            // Header-only rows show the header's own Time, not a record time.
                            cell.AddParagraph(_contents.Headers[0].Time.ToLocalTime().ToString(dateTimeFormat));
                            for (int i = 0; i < _valueQuantity; i++)
                            {// Empty
                                cell = row.Cells[columnIndex + i + 1];
                                cell.AddParagraph("-");
                            }
                            _contents.Headers.RemoveAt(0);
                        }
                    }
                    rowIndex++;
                    // When the block is full, the position moves right by one time column plus the
                    // value columns (with 3 values, from column 0 to column 4) and restarts at row
                    // 1.
                    if (rowIndex >= maxRows)
                    {// Start new table in new cell
                        columnIndex += _valueQuantity + 1;
                        rowIndex = 1;

                        // When Settings.Report_FullTimeAlwaysTopRow is set, each new block starts
                        // with a full timestamp and a new origin.
                        if (Settings.Report_FullTimeAlwaysTopRow)
                        { showFirstTimestamp = true; }
                    }

                    // When the table has no block left, a new page and table are started. The new
                    // row limit is based on what remains, including marker rows still reserved: 30
                    // records and 2 markers left give 33 rows.
                    if (table == null || columnIndex >= table.Columns.Count)
                    {// Add additional page if required
                        Thread.Sleep(50);
                        Tracer.WriteLine("Add New page with value table");
                        columnIndex = 0;
                        _sect.AddPageBreak();
                        tablesPerformedActualPage++;
                        _sect.AddParagraph();

                        table = AddNewDataTable(_sect, _contents.T_LoggerType, _valueQuantity, unitStrings, dateTimeFormat);
                        maxRows = normalTableMaxRows;
                        valueCount = TELIDCalculations.GetNumberOfTotalValues(_contents);
                        if (valueCount + extraRowsNeeded < maxRows)
                        { maxRows = valueCount + extraRowsNeeded + 1; }
                        while (table.Rows.Count < maxRows) { table.AddRow(); }

                        // The progress text names the page count held in
                        // tablesPerformedActualPage.
                        PDFEvent?.Invoke(new object(), new PDFProgressEventArgs(string.Format("Populating table in page {0}...", tablesPerformedActualPage)));

                        // When Report_FullTimeStartEachPage is set, full timestamps also restart
                        // at the top of each page.
                        if (Settings.Report_FullTimeStartEachPage)
                        { showFirstTimestamp = true; }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the marker rows needed for the type checked here: one between each pair of
        /// consecutive headers, so the header count minus 1. Four datasets need three markers.
        /// Other types need none.
        /// </summary>
        static int GetNumberExtraRowsNeeded(TELIDLogContents _contents)
        {
            int extraRowsNeeded = 0;
            if (_contents.T_LoggerType == "TELID® 392.nfc")
            {
                extraRowsNeeded += _contents.Headers.Count - 1;
            }
            return extraRowsNeeded;
        }

        /// <summary>
        /// Entry point that builds, saves and opens the PDF for _contents. Pass both _mins and
        /// _maxs as boxed System.Windows Point values for a zoomed report; if either is null, the
        /// full data is used. It works on a copy and renders the graph through GraphWindow to a
        /// temporary image. It then adds the header, footer, info tables, notes, legend, graph and
        /// value tables, renders, saves, opens the default viewer and deletes the temporary file.
        /// It throws when saving fails.
        /// </summary>
        public static void SaveReport(TELIDLogContents _contents, string _filenameAndPath, object _mins = null, object _maxs = null)
        {
            // plot/graph
            bool zoomed = (_mins != null && _maxs != null);

            // All later steps use this copy. In single-table mode, AddValueTables empties its
            // header list, which is why that call comes last.
            TELIDLogContents contentsCopy = new TELIDLogContents(_contents);

            PDFEvent?.Invoke(new object(), new PDFProgressEventArgs("Creating Graph..."));

            Tracer.WriteLine("Create graph");
            // The graph window is shown, saved to a temporary image file and closed before the PDF
            // is assembled. The window object is still used afterwards to convert zoom coordinates
            // into times.
            GraphWindow graphWindow = new GraphWindow();
            string tempFile;
            if (zoomed)
            {
                // Unboxing throws if the arguments are not Point values.
                Point zoomMin = (Point)_mins;
                Point zoomMax = (Point)_maxs;
                graphWindow.SetGraph_zoomed(contentsCopy, zoomMin, zoomMax);
            }
            else
            { graphWindow.SetLogContents(contentsCopy); }

            graphWindow.Show();

            Tracer.WriteLine("Save graph in temporal file");
            tempFile = graphWindow.SaveTempFile();
            graphWindow.Close();
            Tracer.WriteLine("Graph Window closed");

            if (zoomed)
            {
                Point zoomMin = (Point)_mins;
                Point zoomMax = (Point)_maxs;
                // The graph turns the zoom box's X coordinates into times, which are passed to
                // TELIDCalculations.RemoveValuesFromLogContents. The tables are therefore built
                // from the reduced copy, while the page header reads '(Selected Values)'.
                DateTime tOfXMin = graphWindow.GetTimeFromDouble(zoomMin.X);
                DateTime tOfXmax = graphWindow.GetTimeFromDouble(zoomMax.X);
                // Remove by DateTime of plot
                TELIDCalculations.RemoveValuesFromLogContents(contentsCopy, tOfXMin, tOfXmax);
            }

            // Setup and Initialize PDF document
            int valuesInDataset = 0;
            // valuesInDataset is taken from the first header whose DataFormat is below 240 (0xF0);
            // headers at or above that are skipped. If no header qualifies, the count stays 0.
            if (contentsCopy.Headers.Count > 0)
            {// get the amount of values per dataset (normally the same for all datasets)
                foreach (TELIDHeader header in contentsCopy.Headers)
                {
                    if (header.DataFormat < 240)
                    {// not system event
                        switch (header.DataFormat)
                        {
                            case 0x0D:
                            case 0x0E:
                            case 0x0F:
                                // For these formats the value count is one more than
                                // MeasurementsProDataset, so 2 gives 3 value columns.
                                valuesInDataset = header.MeasurementsProDataset + 1;
                                break;
                            case 0xA6:
                            case 0xA7:
                            case 0xA8:
                            case 0xAC:
                            case 0xAE:
                            case 0xAF:
                            case 0xB0:
                                // One fewer, matching the trailing count entry that the padding in
                                // AddValueTables drops; 3 gives 2.
                                valuesInDataset = header.MeasurementsProDataset - 1;
                                break;
                            default:
                                valuesInDataset = header.MeasurementsProDataset;
                                break;
                        }
                        // Only the first qualifying header decides the count.
                        break;
                    }
                }
            }

            PDFEvent?.Invoke(new object(), new PDFProgressEventArgs("Adding Header and footers..."));

            Tracer.WriteLine("Initialize Document class");
            Document document = new Document();
            document.Info.Title = "TELID Monitoring Software Report";

            // Section for the header
            Tracer.WriteLine("Add new Section (Header)");
            // A single section is used, so its margins, header and footer apply to every page,
            // including the value-table pages added later.
            Section section = document.AddSection();
            PageSetup pageSetup = section.PageSetup;
            pageSetup.LeftMargin = "1cm";
            pageSetup.RightMargin = "1cm";
            pageSetup.HeaderDistance = "1cm";

            // Add logo image
            Tracer.WriteLine("Add logo");
            // The logo sits at the right edge of the margin with Through wrapping, so the header
            // text on the left is not pushed aside by it.
            Image logo = section.Headers.Primary.AddImage(ImageFile("msslogo_blue_1772x381.png"));
            logo.Height = "1cm";
            logo.LockAspectRatio = true;
            logo.RelativeHorizontal = RelativeHorizontal.Margin;
            logo.RelativeVertical = RelativeVertical.Line;
            logo.Top = ShapePosition.Top;
            logo.Left = ShapePosition.Right;
            logo.WrapFormat.Style = WrapStyle.Through;

            // Add paragraph to header
            Tracer.WriteLine("Add paragraph (Header)");
            Paragraph headerPara = section.Headers.Primary.AddParagraph();
            // The zoomed flag adds '(Selected Values)' to the title.
            InitializeHeaderParagraph(headerPara, contentsCopy, zoomed);

            // Add table for footer
            Tracer.WriteLine("Add table as Footer");
            // Three 6 cm columns: the logger type on the left, the serial number in the centre and
            // the generation time on the right, in the order GetFooterStrings returns them.
            Table footerTable = section.Footers.Primary.AddTable();
            footerTable.AddColumn(Unit.FromCentimeter(6)).Format.Alignment = ParagraphAlignment.Left;
            footerTable.AddColumn(Unit.FromCentimeter(6)).Format.Alignment = ParagraphAlignment.Center;
            footerTable.AddColumn(Unit.FromCentimeter(6)).Format.Alignment = ParagraphAlignment.Right;

            string[] footerStrings = GetFooterStrings(contentsCopy);

            // Add the footer cells
            Row row = footerTable.AddRow();
            Cell cell = row.Cells[0];
            cell.AddParagraph(footerStrings[0]);
            cell.VerticalAlignment = VerticalAlignment.Bottom;

            cell = row.Cells[1];
            cell.AddParagraph(footerStrings[1]);

            cell = row.Cells[2];
            cell.AddParagraph(footerStrings[2]);
            cell.VerticalAlignment = VerticalAlignment.Bottom;

            row = footerTable.AddRow();
            row.Format.Borders.Top.Visible = true;
            cell = row.Cells[0];
            cell.Format.Alignment = ParagraphAlignment.Center;
            // The second footer row spans all three columns below a top border line.
            cell.MergeRight = 2;
            cell.AddParagraph("TELID®  is a trademark of CalraVel GmbH, Germany.");

            // Add a blank paragraph to divide header from text
            Paragraph blankparagraph = section.AddParagraph();
            blankparagraph.AddText(" ");

            PDFEvent?.Invoke(new object(), new PDFProgressEventArgs("Adding TELID Information..."));

            // Add the TELID information
            Tracer.WriteLine("Add TELID information");
            Tracer.WriteLine("Generate Info table");
            // Top info table with four columns: label and value for the identity pairs, then label
            // and value for the time pairs.
            Table table = section.AddTable();
            table.Format.Font.Size = 9;
            Tracer.WriteLine("Add general info columns");
            table.AddColumn(Unit.FromCentimeter(4)).Format.Alignment = ParagraphAlignment.Right;
            table.AddColumn(Unit.FromCentimeter(4)).Format.Alignment = ParagraphAlignment.Left;
            Tracer.WriteLine("Add times info columns");
            table.AddColumn(Unit.FromCentimeter(4)).Format.Alignment = ParagraphAlignment.Right;
            table.AddColumn(Unit.FromCentimeter(6)).Format.Alignment = ParagraphAlignment.Left;

            //Info Pairs
            List<InfoPair[]> infoPairs = GetInfoPairs(contentsCopy);
            // Both arrays from GetInfoPairs have four entries, so this yields four rows.
            int numRows = 0;
            for (int i = 0; i < infoPairs.Count; i++)
            {
                if (infoPairs[i].Length > numRows) { numRows = infoPairs[i].Length; }
            }

            // rows with infos for logger, serial, times and no.
            // each cell contains one of the two columns
            for (int i = 0; i < numRows; i++)
            {
                row = table.AddRow();
                cell = row.Cells[0];
                cell.AddParagraph(infoPairs[0][i].description);
                cell = row.Cells[1];
                cell.AddParagraph(infoPairs[0][i].content);
                cell = row.Cells[2];
                cell.AddParagraph(infoPairs[1][i].description);
                cell = row.Cells[3];
                cell.AddParagraph(infoPairs[1][i].content);
            }

            // Add empty paragraph to divide header from text
            blankparagraph = section.AddParagraph();
            blankparagraph.AddText("");
            // A dashed bottom border on an empty paragraph serves as the separator line between
            // the tables.
            blankparagraph.Format.Borders.Bottom.Style = BorderStyle.DashLargeGap;

            Tracer.WriteLine("Add TELID and measurement info columns");
            // The second table holds pairs from GetTelidGeneralInformation, two pairs per row, so
            // the sensor parameters sit beside the statistics text.
            table = section.AddTable();
            table.Format.Font.Size = 9;
            table.AddColumn(Unit.FromCentimeter(3)).Format.Alignment = ParagraphAlignment.Right;
            table.AddColumn(Unit.FromCentimeter(5)).Format.Alignment = ParagraphAlignment.Left;
            table.AddColumn(Unit.FromCentimeter(3)).Format.Alignment = ParagraphAlignment.Right;
            table.AddColumn(Unit.FromCentimeter(7.5)).Format.Alignment = ParagraphAlignment.Left;
            List<InfoPair> telidSpecificInfo = GetTelidGeneralInformation(contentsCopy);
            // With an odd number of pairs, the right half of the last row stays empty.
            for (int i = 0; i < telidSpecificInfo.Count; i += 2)
            {
                row = table.AddRow();
                cell = row.Cells[0];
                cell.AddParagraph(telidSpecificInfo[i].description);
                cell = row.Cells[1];
                cell.AddParagraph(telidSpecificInfo[i].content);
                if (i + 1 < telidSpecificInfo.Count)
                {
                    cell = row.Cells[2];
                    cell.AddParagraph(telidSpecificInfo[i + 1].description);
                    cell = row.Cells[3];
                    cell.AddParagraph(telidSpecificInfo[i + 1].content);
                }
            }

            // Add empty paragraph to divide header from text
            blankparagraph = section.AddParagraph();
            blankparagraph.AddText("");
            blankparagraph.Format.Borders.Bottom.Style = BorderStyle.DashLargeGap;
            Tracer.WriteLine("Add Remarks in new paragraph");
            // Notes table with a label column, a text column, and a 2.5 cm third column that
            // receives the legend image.
            table = section.AddTable();
            table.Format.Font.Size = 9;
            table.AddColumn(Unit.FromCentimeter(3)).Format.Alignment = ParagraphAlignment.Right;
            table.AddColumn(Unit.FromCentimeter(13)).Format.Alignment = ParagraphAlignment.Left;
            Tracer.WriteLine("Add legend column");
            table.AddColumn(Unit.FromCentimeter(2.5));
            List<InfoPair> notes = GetNotes(contentsCopy);

            // row with notes,
            // each cell contains one of the two columns
            row = table.AddRow();
            // All notes go into the same row. GetNotes returns one pair, so the loop runs once.
            for (int i = 0; i < notes.Count; i += 2)
            {
                cell = row.Cells[0];
                cell.AddParagraph(notes[i].description);
                cell = row.Cells[1];
                // Newlines become spaces, and text longer than 100 characters is cut to its first
                // 100 plus '...', so 130 characters become 103.
                string cellString = notes[i].content.Replace("\n", " ");
                if (cellString.Length > 100) { cell.AddParagraph(cellString.Substring(0, 100) + "..."); }
                else { cell.AddParagraph(cellString); }
            }

            PDFEvent?.Invoke(new object(), new PDFProgressEventArgs("Adding Legend if needed..."));

            // Add Legend
            Tracer.WriteLine("Adding legend image if needed");
            // The legend goes in the third cell of the notes row, after a line break.
            cell = row.Cells[2];
            Paragraph para = cell.AddParagraph("\n");
            AddLegendImage(contentsCopy, valuesInDataset, para);

            // Add empty paragraph to divide header from text
            blankparagraph = section.AddParagraph();
            blankparagraph.AddText("");
            blankparagraph.AddTab();
            blankparagraph.AddTab();
            blankparagraph.AddTab();
            blankparagraph.AddTab();
            // A solid bottom border closes the info area before the graph.
            blankparagraph.Format.Borders.Bottom.Style = BorderStyle.Single;

            PDFEvent?.Invoke(new object(), new PDFProgressEventArgs("Adding Graph..."));
            TextFrame imageHolder;
            Tracer.WriteLine("Adding temporal file Graph");
            // The graph image goes into an 18 × 14.9 cm text frame tagged 'imageHolder'. The
            // second MarginTop assignment replaces the first, leaving 0.5 cm.
            imageHolder = section.AddTextFrame();
            imageHolder.Tag = "imageHolder";
            imageHolder.Height = "14.9cm";
            imageHolder.Width = "18cm";
            imageHolder.MarginTop = "1cm";
            imageHolder.MarginTop = Unit.FromCentimeter(0.5);
            imageHolder.AddImage(ImageFile(tempFile));

            // In per-dataset mode, each group from GetTelidLogContentsExtendedReport is printed
            // separately. Types chosen by AddPlotForEachDataset get their own graph and a short
            // table; other types get tables starting on a new page.
            if (Settings.Report_DatasetsInNewPage)
            {
                int lastPrintedDataset = -1;
                // A starting value of -1 makes the first lookup search for dataset number 0.
                bool addPlot = AddPlotForEachDataset(contentsCopy.T_LoggerType);
                TELIDLogContents subContents = GetTelidLogContentsExtendedReport(contentsCopy, lastPrintedDataset);
                while (subContents != null)
                {
                    // Read before AddValueTables runs, because that call empties
                    // subContents.Headers; the next lookup starts after this number.
                    lastPrintedDataset = (int)subContents.Headers[subContents.Headers.Count - 1].DatasetNumber;
                    PDFEvent?.Invoke(new object(), new PDFProgressEventArgs(string.Format("Adding dataset {0}...", lastPrintedDataset)));
                    if (addPlot)
                    {
                        // Each dataset graph starts a new page and is drawn by a new GraphWindow
                        // from the group alone.
                        section.AddPageBreak();
                        section.AddParagraph();
                        graphWindow = new GraphWindow();
                        graphWindow.SetLogContents(subContents);
                        graphWindow.Show();

                        Tracer.WriteLine("Save graph in temporal file");
                        tempFile = graphWindow.SaveTempFile();
                        graphWindow.Close();
                        Tracer.WriteLine("Graph Window closed");

                        Tracer.WriteLine("Adding temporal file Graph");
                        imageHolder = section.AddTextFrame();
                        imageHolder.Tag = "imageHolder";
                        imageHolder.Height = "14.9cm";
                        imageHolder.Width = "18cm";
                        imageHolder.MarginTop = "1cm";
                        imageHolder.MarginTop = Unit.FromCentimeter(0.5);
                        imageHolder.AddImage(ImageFile(tempFile));

                        // The table under the dataset graph has 45 rows, 44 of them for records.
                        AddValueTables(section, subContents, valuesInDataset, true, 45);
                    }
                    else
                    { AddValueTables(section, subContents, valuesInDataset, false, 0); }

                    // Each lookup starts again from contentsCopy, not from the emptied group.
                    subContents = GetTelidLogContentsExtendedReport(contentsCopy, lastPrintedDataset);
                }
            }
            else
            {// Show all datasets in page two, table can exceed multiple pages
                PDFEvent?.Invoke(new object(), new PDFProgressEventArgs("Start adding value tables..."));
                // In single-table mode, the table starts on page 1 for types that
                // ShowValuesInFirstPage allows, limited to GetFirstPageMaxRows rows. This call
                // empties contentsCopy, so it must stay after every other use of the copy.
                AddValueTables(section, contentsCopy, valuesInDataset, ShowValuesInFirstPage(contentsCopy.T_LoggerType), GetFirstPageMaxRows(contentsCopy));
            }

            PDFEvent?.Invoke(new object(), new PDFProgressEventArgs("Rendering PDF..."));

            // Prepare renderer
            PdfDocumentRenderer pdfRenderer = new PdfDocumentRenderer(true)
            {
                Document = document
            };
            // The renderer is created with true, which asks for Unicode text, so characters such
            // as ® and ° in the labels are kept.
            Tracer.WriteLine("Renderer initialized");
            Tracer.WriteLine("Start rendering");
            DateTime renderinStart = DateTime.Now;
            // Layout and drawing of all pages happen in this call, which is what the timing trace
            // measures.
            pdfRenderer.RenderDocument();
            TimeSpan renderingTime = DateTime.Now - renderinStart;
            Tracer.WriteLine(string.Format("Render complete in {0}s", renderingTime.TotalSeconds));

            PDFEvent?.Invoke(new object(), new PDFProgressEventArgs("Saving PDF..."));
            // Save the document...
            int lastIndexFilepath = _filenameAndPath.LastIndexOf("\\");
            // The directory part is everything up to and including the last backslash:
            // 'out\reports\a.pdf' gives 'out\reports\'. A path without a backslash gives an empty
            // string. A missing folder is created before saving.
            if (!Folder.Exists(_filenameAndPath.Remove(lastIndexFilepath + 1)))
            {
                Folder.Create(_filenameAndPath.Remove(lastIndexFilepath + 1));
                Tracer.WriteLine("Folder created: " + _filenameAndPath.Remove(lastIndexFilepath + 1));
            }

            try
            {
                // A failed save, for example when the file is open elsewhere, is traced and
                // rethrown as a new Exception with only a generic message. The original exception
                // is not attached.
                pdfRenderer.Save(_filenameAndPath);
                Tracer.WriteLine("File saved: " + _filenameAndPath);
            }
            catch (Exception exc)
            {
                Tracer.WriteLine(exc.ToString());
                Tracer.WriteLine(exc.Message);
                PDFEvent?.Invoke(new object(), new PDFProgressEventArgs("Error: Destination file is open?"));
                throw new Exception("Error while saving");
            }

            // ...and start a viewer.
            PDFEvent?.Invoke(new object(), new PDFProgressEventArgs("Opening PDF..."));
            Tracer.WriteLine("Open PDF Viewer");
            // UseShellExecute = true opens the PDF with its associated application. On .NET Core
            // the default is false, which cannot start a document file.
            Process.Start(new ProcessStartInfo(_filenameAndPath) { UseShellExecute = true });

            try
            {
                Tracer.WriteLine("Delete temp Graph file");
                // The temporary graph file is deleted after saving. A failed delete is only traced
                // and does not fail the report.
                System.IO.File.Delete(tempFile);
            }
            catch (Exception exc)
            {
                Tracer.WriteLine(exc.ToString());
                Tracer.WriteLine(exc.Message);
            }

            // Final status text for listeners.
            PDFEvent?.Invoke(new object(), new PDFProgressEventArgs("FINISHED"));
        }
    }
}
