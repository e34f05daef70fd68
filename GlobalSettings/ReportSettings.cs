using System.Collections.Generic;
using SaveSettings = caltatra.DevTools.Serializer.XML.SaveSettings;

namespace GlobalSettings
{
    /// <summary>
    /// Different settings that are used when TELIDReport is started
    /// </summary>
    public class ReportSettings
    {
        /// <summary>
        /// Basic class constructor
        /// </summary>
        public ReportSettings()
        {
            // These values are what a missing or unreadable file yields, because Load falls back
            // to this constructor.
            SelectedSorting = Sortings.SN_up;
            LV_SelectedSorting = LV_Sortings.SaveTime_down;
            // Starts empty, never null, so callers can add entries without a check.
            ExpandedIndexes = new List<int>();
            EquivalentA0_Params = EquivalentTimeCalculation.GetDefaultA0();
            EquivalentF0_Params = EquivalentTimeCalculation.GetDefaultF0();
            EquivalentF933_Params = EquivalentTimeCalculation.GetDefaultA0();
            EquivalentCustom_Params = new EquivalentTimeCustomCalculation();
            Report_ShowTimeOffset = false;
            Report_FullTimeAlwaysTopRow = false;
            Report_FullTimeStartEachPage = false;
            Report_DatasetsInNewPage = false;
        } // public ReportSettings()

        #region Save RunSettings

        /// <summary>
        /// Method to save ReportSettings to file
        /// </summary>
        public void Save()
        {
            // Same name as in Load; both must change together.
            SaveSettings.Save<ReportSettings>(@"TELID®soft_6\TELIDReport", this);
        } // public void Save()
        #endregion

        #region Load ReportSettings

        /// <summary>
        /// Method to load ReportSettings from file
        /// </summary>
        public static ReportSettings Load()
        {
            ReportSettings _runsettings;
            if (SaveSettings.Load<ReportSettings>(@"TELID®soft_6\TELIDReport", out _runsettings) == true) // load settings from XML file
            {
                // Rewrites the file after every successful load, so fields the file lacked are
                // written out with the values they were loaded with.
                _runsettings.Save(); // save so timeoffset is in the file
                return _runsettings;
            }

            // in case of problem, load default settings and save them
            _runsettings = new ReportSettings();
            // Defaults are saved at once, so the next load finds a file.
            _runsettings.Save();
            return _runsettings;
        } // public static ReportSettings Load()
        #endregion

        //Input data from TELIDReport
        public Sortings SelectedSorting;

        public LV_Sortings LV_SelectedSorting;

        //Final log information
        public List<int> ExpandedIndexes;

        /// <summary>
        /// Global variable to remember which logs should be shown
        /// </summary>
        public bool ShowOnlyNewLogs;

        public EquivalentTimeCalculation EquivalentA0_Params;
        public EquivalentTimeCalculation EquivalentF0_Params;
        public EquivalentTimeCalculation EquivalentF933_Params;
        public EquivalentTimeCustomCalculation EquivalentCustom_Params;

        public bool Report_ShowTimeOffset;
        public bool Report_FullTimeAlwaysTopRow;
        public bool Report_FullTimeStartEachPage;
        public bool Report_DatasetsInNewPage;
    }

    /// <summary>
    /// Parameters of an equivalent-time calculation; z is 10 and MinTempValue 0 unless a GetDefault
    /// method sets them.
    /// </summary>
    public class EquivalentTimeCalculation
    {
        public int z;
        public double MinTempValue;
        public bool UnitSeconds;

        public EquivalentTimeCalculation()
        {
            z = 10;
            MinTempValue = 0;
            UnitSeconds = false;
        }

        /// <summary>
        /// The A0 and F0 presets differ only in MinTempValue: 65 and 100.
        /// </summary>
        public static EquivalentTimeCalculation GetDefaultA0() { return new EquivalentTimeCalculation() { z=10, MinTempValue=65, UnitSeconds=false }; }
        public static EquivalentTimeCalculation GetDefaultF0() { return new EquivalentTimeCalculation() { z=10, MinTempValue=100, UnitSeconds=false }; }
    }

    /// <summary>
    /// Adds an upper temperature, an on/off switch and a target temperature; disabled by default
    /// with a 0 to 1000 range.
    /// </summary>
    public class EquivalentTimeCustomCalculation : EquivalentTimeCalculation
    {
        public double MaxTempValue;
        public bool Enabled;
        public double TargetTemp;
        public EquivalentTimeCustomCalculation()
        {
            z = 10;
            MinTempValue = 0;
            UnitSeconds = false;
            MaxTempValue = 1000;
            Enabled = false;
            TargetTemp = 50;
        }
    }
}
