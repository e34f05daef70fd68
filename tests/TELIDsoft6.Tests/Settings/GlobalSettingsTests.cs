/*
 * Checks the settings classes and helpers in GlobalSettings against real files in the user
 * settings and application folders. RoundTrip loads a settings object, changes and saves it, then
 * loads it again, so each assertion reads what was written to disk and not the object that was
 * changed. Other tests check fallback to defaults when the file is missing or damaged, clamping of
 * memory sizes, the rules of the used-type list, how program presence is worked out from files in
 * an Apps folder, and the lines the loggers write. Tests share these folders, so files left by one
 * test are visible to the others.
 */
using System;
using System.IO;
using System.Linq;
using caltatra.DevTools;
using GlobalSettings;
using TELIDProtocol;
using Xunit;
using static TELIDProtocol.SupportedTELIDConstants;

namespace TELIDsoft6.Tests.Settings
{
    public class GlobalSettingsTests
    {
        private static string LoggingFolder(string _app)
        {
            // Joins the parts with literal backslashes, giving the settings folder, then Logging,
            // then the app name, with a trailing backslash.
            return Folder.SpecialFolders.CaltatraSettings + "Logging\\" + _app + "\\";
        }

        /// <summary>
        /// Loads the settings (defaults when there is no file), changes them, saves them and loads them back.
        /// </summary>
        private static T RoundTrip<T>(Func<T> _load, Action<T> _change, Action<T> _save)
        {
            // If no file exists yet, this first load returns the defaults.
            T settings = _load();
            _change(settings);
            _save(settings);
            // This second load reads back what was saved, so a property that is not persisted
            // fails the assertion.
            return _load();
        }

        [Fact]
        public void EachSettingsClass_SavedAndLoadedBack()
        {
            Assert.Equal("de-DE", RoundTrip(LanguageSettings.Load, s => s.Language = "de-DE", s => s.Save()).Language);
            Assert.Equal("/logs/", RoundTrip(LogSettings.Load, s => s.DatabankPath = "/logs/", s => s.Save()).DatabankPath);
            Assert.True(RoundTrip(NewsSettings.Load, s => s.DoNotShowNewsTELIDpro = true, s => s.Save()).DoNotShowNewsTELIDpro);
            Assert.Equal(7, RoundTrip(ProgSettings.Load, s => s.LoggingMemSizes.T312 = 7, s => s.Save()).LoggingMemSizes.T312);
            Assert.Equal(Sortings.TELIDType_down, RoundTrip(ReportSettings.Load, s => s.SelectedSorting = Sortings.TELIDType_down, s => s.Save()).SelectedSorting);
            Assert.Equal(42, RoundTrip(SensorSettings.Load, s => s.SampleTimeMinutes = 42, s => s.Save()).SampleTimeMinutes);
            Assert.Equal(TemperatureUnits.Kelvin, RoundTrip(UnitSettings.Load, s => s.TemperatureUnit = TemperatureUnits.Kelvin, s => s.Save()).TemperatureUnit);
            Assert.Equal("geheim", RoundTrip(UploadSettings.Load, s => s.LastPasswordDecoded = "geheim", s => s.Save()).LastPasswordDecoded);
            // SetLastUsedTELIDAndAddList sets LastUsedTELID as well as adding to the list, so one
            // call covers the value that is checked.
            Assert.Equal(SupportedTELID_Enum.T312, RoundTrip(UsedTELIDSettings.Load, s => s.SetLastUsedTELIDAndAddList(SupportedTELID_Enum.T312), s => s.Save()).LastUsedTELID);
            // FirstSave writes the user settings before they are loaded, and the assertion expects
            // T343_UseAmplificationOffset to be true afterwards.
            UserSettings.FirstSave();
            Assert.True(UserSettings.Load().T343_UseAmplificationOffset);
        }

        [Fact]
        public void Defaults_WhenNoFileExists_AndACorruptFile()
        {
            string file = Folder.SpecialFolders.CaltatraSettings + "TELID®soft_6\\NewsSettings.xml";
            // Deleting the file first makes the next Load start from defaults.
            if (System.IO.File.Exists(file)) System.IO.File.Delete(file);
            Assert.False(NewsSettings.Load().DoNotShowNewsTELIDpro);
            // Loading with no file present writes a defaults file.
            Assert.True(System.IO.File.Exists(file));

            // Truncated XML, which the next Load is expected to replace with defaults.
            System.IO.File.WriteAllText(file, "<NewsSettings><DoNotShowNews");
            Assert.False(NewsSettings.Load().DoNotShowNewsTELIDpro);

            // The feature flag must match whether the marker file exists in the settings folder.
            Assert.Equal(FeatureCheck.IsSampleRateLess10secAllowed, System.IO.File.Exists(Folder.SpecialFolders.CaltatraSettings + "Ts5_SampleRateLess10sec"));
        }

        [Fact]
        public void ProgSettings_ClampsSizesToTheLogSizes()
        {
            ProgSettings settings = new ProgSettings();
            // 100000 lies above the T311 log size and is clamped down to it; 12 lies inside the
            // range for T322 and is kept.
            settings.LoggingMemSizes.T311 = 100000;
            settings.LoggingMemSizes.T322 = 12;

            settings.CheckSizes();

            Assert.Equal((int)Log_Sizes.T311, settings.LoggingMemSizes.T311);
            Assert.Equal(12, settings.LoggingMemSizes.T322);
        }

        [Fact]
        public void UsedTelids_KeepTheirOrderAndLength_AndThe343Pair()
        {
            UsedTELIDSettings used = new UsedTELIDSettings();
            // The list keeps first-use order: the second T354 is not added again, Unknown is
            // skipped, and T343_HTK is not added beside T343_1024.
            used.SetLastUsedTELIDAndAddList(SupportedTELID_Enum.T354);
            used.SetLastUsedTELIDAndAddList(SupportedTELID_Enum.T312);
            used.SetLastUsedTELIDAndAddList(SupportedTELID_Enum.T354);
            used.SetLastUsedTELIDAndAddList(SupportedTELID_Enum.Unknown);
            used.SetLastUsedTELIDAndAddList(SupportedTELID_Enum.T343_1024);
            used.SetLastUsedTELIDAndAddList(SupportedTELID_Enum.T343_HTK);

            Assert.Equal(new[] { SupportedTELID_Enum.T354, SupportedTELID_Enum.T312, SupportedTELID_Enum.T343_1024 }, used.ListUsedTELIDs);
            // Selecting T343_HTK leaves T343_1024 as the last used type.
            Assert.Equal(SupportedTELID_Enum.T343_1024, used.LastUsedTELID);
        }

        [Fact]
        public void StartUp_MarksAProgramPresent_OnlyWithItsExeAndDlls()
        {
            string apps = Folder.SpecialFolders.Application + "Apps";
            Directory.CreateDirectory(apps);
            try
            {
                foreach (string dll in new[] { "GlobalSettings.dll", "caltatraDevTools.dll", "TELIDProtocol_V10.dll", "WorkFlowControl_WPF.dll" })
                {
                    // These four DLLs are what the status program needs; the other programs need
                    // more files, as the comments below note.
                    System.IO.File.WriteAllText(Path.Combine(apps, dll), "");
                }
                foreach (string exe in new[] { "TELIDState_WPF.exe", "TELIDProgram_WPF.exe", "TELIDReport.exe" })
                {
                    // The exe paths are joined with a literal backslash, and the finally block
                    // deletes them by the same paths.
                    System.IO.File.WriteAllText(apps + @"\" + exe, "");
                }

                StartUpSettings startUp = new StartUpSettings();

                // The startup path is the Apps folder without a trailing separator.
                Assert.Equal(apps, startUp.Status_StartupPath);
                Assert.True(startUp.Status_Present);
                Assert.False(startUp.ReadData_Present);
                Assert.False(startUp.Programming_Present);   // needs Xceed.Wpf.Toolkit.dll
                Assert.False(startUp.Report_Present);        // needs its 10 dlls
            }
            finally
            {
                // The folder is removed first, then each exe by its backslash-joined path.
                Directory.Delete(apps, true);
                foreach (string exe in new[] { "TELIDState_WPF.exe", "TELIDProgram_WPF.exe", "TELIDReport.exe" })
                {
                    System.IO.File.Delete(apps + @"\" + exe);
                }
            }
        }

        [Fact]
        public void Loggers_WriteTheirLines_WrongBlockOnlyOnTheMakersMachines()
        {
            UploadTimeLogger.Initialize("6.0.2");
            UploadTimeLogger.LogTime("/api/orders", "120", "3 orders");
            UploadTimeLogger.Dispose();
            InvalidCalibrationLogger.InitAndLogError(@"TELID®soft 6\TELIDReadLog", "6.0.2", "T311", "4711", "cal\nbad", "yes");
            WrongBlockErrorLogger.Initialize(@"TELID®soft 6\TELIDReadLog", "6.0.2");
            WrongBlockErrorLogger.LogError("T312", "0005", "0006");
            WrongBlockErrorLogger.Dispose();

            // The upload log is a monthly file named with the current year and month, in the
            // folder with a space in its name.
            string upload = System.IO.File.ReadAllText(LoggingFolder("TELID®soft 6") + "UploadTimeLog_" + DateTime.Now.ToString("yyyy-MM") + ".log");
            // The calibration log uses the folder with an underscore in its name, and only its
            // last line is checked.
            string calibration = System.IO.File.ReadAllLines(LoggingFolder("TELID®soft_6") + "InvalidCalibrationLogger.log").Last();
            Assert.Contains(";;/api/orders;120;3 orders", upload);
            // The line keeps only the last segment of the app path, prefixes the version with "v",
            // and turns the newline in "cal\nbad" into an underscore.
            Assert.EndsWith(";TELIDReadLog;v6.0.2;T311;4711;cal_bad;yes", calibration);
            // The wrong-block logger is expected to write no file in this environment.
            Assert.False(System.IO.File.Exists(LoggingFolder("TELID®soft 6") + "WrongBlockError.log"));
        }
    }
}
