/*
 * Holds the read-log output options as public fields and persists them through SaveSettings under
 * the TELIDReadLog key. These cover the target folders, the output format, the CSV date, time and
 * separator strings, and the post-read actions. Load returns the stored object; if loading fails,
 * it first writes a default file and then returns fresh defaults. CheckPathStrings is not called
 * by Load or Save, so loaded paths keep whatever ending they were saved with until it runs.
 */
using System;
using SaveSettings = caltatra.DevTools.Serializer.XML.SaveSettings;
using caltatra.DevTools;

namespace GlobalSettings
{
    /// <summary>
    /// Different LogAndReport settings that are used when TELID®soft is started
    /// </summary>
    public class LogSettings
    {
        /// <summary>
        /// Contains strings of different OutputFileFormats
        /// </summary>
        public struct OutputFileFormats
        {
            /// <summary>
            /// The constructor picks CSV from these constants. OutputFileFormat itself is a plain
            /// string, so a loaded file may carry any value.
            /// </summary>
            public const string Databank = "Databank";
            public const string CSV = "CSV";
            public const string XML = "XML";
        } // public struct OutputFileFormats

        public string SavePath;
        public string DatabankPath;
        public string ReportPath;
        public string OutputFileFormat;
        /// <summary>
        /// The defaults set below are custom .NET DateTime format strings: "yyyy-MM-dd", "HH:mm:ss"
        /// and "fff" for milliseconds.
        /// </summary>
        public string CsvDate_StrFormat;
        public string CsvTime_StrFormat;
        public string CsvMillis_StrFormat;
        public string CsvSeparator_Date_Time;
        public string CsvSeparator_Decimal;
        public string CsvSeparator_List;

        public bool PostReadEnabled;
        public bool PostRead_Report;
        public bool PostRead_Other;
        public string PostRead_OtherParam;

        public LogSettings()
        {
            SavePath = Folder.SpecialFolders.Personal;
            DatabankPath = Folder.SpecialFolders.getCaltatraDocumentsFolder(@"TELID®soft 6\TELIDReadLog");
            ReportPath = Folder.SpecialFolders.getCaltatraDocumentsFolder(@"TELID®soft 6\TELIDReport");
            OutputFileFormat = OutputFileFormats.CSV;
            CsvDate_StrFormat = "yyyy-MM-dd";
            CsvTime_StrFormat = "HH:mm:ss";
            CsvMillis_StrFormat = "fff";
            CsvSeparator_Date_Time = " ";
            // The decimal and list separators default to empty strings rather than to a character.
            CsvSeparator_Decimal = "";
            CsvSeparator_List = "";
            PostReadEnabled = false;
            PostRead_Report = true;
            PostRead_Other = false;
            PostRead_OtherParam = "";
        }

        public void CheckPathStrings()
        {
            // Adds a trailing backslash only when one is missing. For example, "C:\Logs" becomes
            // "C:\Logs\", and "C:\Logs\" is left unchanged.
            if(!SavePath.EndsWith("\\")) SavePath += "\\";
            if(!DatabankPath.EndsWith("\\")) DatabankPath += "\\";
            if(!ReportPath.EndsWith("\\")) ReportPath += "\\";
        }

        #region Save and Load Settings

        public void Save()
        {
            SaveSettings.Save<LogSettings>(@"TELID®soft_6\TELIDReadLog", this);
        }

        public static LogSettings Load()
        {
            LogSettings _settings;

            // On success, the object is returned exactly as read from the file, with no path or
            // value checks.
            if(SaveSettings.Load<LogSettings>(@"TELID®soft_6\TELIDReadLog", out _settings) == true) return _settings;

            // A separate default instance is saved to create the file, and another fresh instance,
            // built with the same constructor values, is returned.
            new LogSettings().Save(); // create new settings file
            _settings = new LogSettings();

            return _settings; // no settings could be loaded
        }

        #endregion
    }
}
