using SaveSettings = caltatra.DevTools.Serializer.XML.SaveSettings;

namespace GlobalSettings
{
    /// <summary>
    /// Different ProgSettings that are used when TELID®soft is started
    /// </summary>
    public class ProgSettings
    { 
        //Global variables to save Radio buttons in TELIDProgram
        //useless size of 1 min to point out that UserMemorySize has changed
        public int UserMemorySize;
        public int HistogramMemorySize;
        public bool RollOver;
        public bool CompressedMode;
        public bool OutOfLimitsMode;
        public bool LogEventWithCurve;
        //2 Bit setting to show if LEDs are activated
        //bit 5: start red; bit 4: start green; bit 1: event red; bit 0: event green
        public byte LEDSettings;

        /// <summary>
        /// Per-type logging memory sizes. CheckSizes caps each of them at the
        /// TELIDProtocol.Log_Sizes value for that type.
        /// </summary>
        public TELIDTypeSizes LoggingMemSizes;

        //Settings for T3xx-NFC
        public int T3xxNfcSampleTimeHours;
        public int T3xxNfcSampleTimeMinutes;
        /// <summary>
        /// The T3xx-NFC sample time is split into hours, minutes and seconds. It defaults to 0 h 1
        /// min 0 s, which is 60 seconds.
        /// </summary>
        public int T3xxNfcSampleTimeSeconds;
        public double T3xxNfcLimitMin;
        public double T3xxNfcLimitMax;

        /// <summary>
        /// Basic class constructor
        /// </summary>
        public ProgSettings()
        {
            UserMemorySize = 1;
            HistogramMemorySize = 0;
            RollOver = false;
            CompressedMode = false;
            OutOfLimitsMode = false;
            LogEventWithCurve = false;
            // 0x00 clears bits 5, 4, 1 and 0, so no LED is active at start or on an event.
            LEDSettings = 0x00;

            LoggingMemSizes = new TELIDTypeSizes();

            T3xxNfcSampleTimeHours = 0;
            T3xxNfcSampleTimeMinutes = 1;
            T3xxNfcSampleTimeSeconds = 0;
            T3xxNfcLimitMin = 10;
            T3xxNfcLimitMax = 30;
        } // public ProgSettings()

        #region CheckSizes

        /// <summary>
        /// Only lowers values: any size above the Log_Sizes entry for its type is set to that
        /// entry. Smaller values, including negative ones, are kept. Call this after loading so a
        /// hand-edited or older settings file cannot ask for more memory than the type allows.
        /// </summary>
        public void CheckSizes()
        {
            if (LoggingMemSizes.T311 > (int) TELIDProtocol.Log_Sizes.T311)
                LoggingMemSizes.T311 = (int) TELIDProtocol.Log_Sizes.T311;
            if (LoggingMemSizes.T341_256 > (int) TELIDProtocol.Log_Sizes.T341_256)
                LoggingMemSizes.T341_256 = (int) TELIDProtocol.Log_Sizes.T341_256;
            if (LoggingMemSizes.T343 > (int) TELIDProtocol.Log_Sizes.T343)
                LoggingMemSizes.T343 = (int) TELIDProtocol.Log_Sizes.T343;
            if (LoggingMemSizes.T341_512 > (int) TELIDProtocol.Log_Sizes.T341_512)
                LoggingMemSizes.T341_512 = (int) TELIDProtocol.Log_Sizes.T341_512;
            if (LoggingMemSizes.T341_1024 > (int) TELIDProtocol.Log_Sizes.T341_1024)
                LoggingMemSizes.T341_1024 = (int) TELIDProtocol.Log_Sizes.T341_1024;
            if (LoggingMemSizes.T343_1024 > (int) TELIDProtocol.Log_Sizes.T343_1024)
                LoggingMemSizes.T343_1024 = (int) TELIDProtocol.Log_Sizes.T343_1024;
            if (LoggingMemSizes.T312 > (int) TELIDProtocol.Log_Sizes.T312)
                LoggingMemSizes.T312 = (int) TELIDProtocol.Log_Sizes.T312;
            if (LoggingMemSizes.T322 > (int) TELIDProtocol.Log_Sizes.T322)
                LoggingMemSizes.T322 = (int) TELIDProtocol.Log_Sizes.T322;
            if (LoggingMemSizes.T332 > (int) TELIDProtocol.Log_Sizes.T332)
                LoggingMemSizes.T332 = (int) TELIDProtocol.Log_Sizes.T332;
            if (LoggingMemSizes.T342 > (int) TELIDProtocol.Log_Sizes.T342)
                LoggingMemSizes.T342 = (int) TELIDProtocol.Log_Sizes.T342;
            if (LoggingMemSizes.T343_02 > (int) TELIDProtocol.Log_Sizes.T343_02)
                LoggingMemSizes.T343_02 = (int) TELIDProtocol.Log_Sizes.T343_02;
            if (LoggingMemSizes.T352 > (int) TELIDProtocol.Log_Sizes.T352)
                LoggingMemSizes.T352 = (int) TELIDProtocol.Log_Sizes.T352;
            if (LoggingMemSizes.T371 > (int) TELIDProtocol.Log_Sizes.T371)
                LoggingMemSizes.T371 = (int) TELIDProtocol.Log_Sizes.T371;
            if (LoggingMemSizes.T382 > (int) TELIDProtocol.Log_Sizes.T382)
                LoggingMemSizes.T382 = (int) TELIDProtocol.Log_Sizes.T382;
            if (LoggingMemSizes.T382i > (int) TELIDProtocol.Log_Sizes.T382i)
                LoggingMemSizes.T382i = (int) TELIDProtocol.Log_Sizes.T382i;
            if (LoggingMemSizes.T511 > (int) TELIDProtocol.Log_Sizes.T511)
                LoggingMemSizes.T511 = (int) TELIDProtocol.Log_Sizes.T511;
            if (LoggingMemSizes.T521 > (int) TELIDProtocol.Log_Sizes.T521)
                LoggingMemSizes.T521 = (int) TELIDProtocol.Log_Sizes.T521;
            if (LoggingMemSizes.TBast > (int) TELIDProtocol.Log_Sizes.TBast)
                LoggingMemSizes.TBast = (int) TELIDProtocol.Log_Sizes.TBast;
        } // public void CheckSizes()
        #endregion

        #region Save RunSettings

        /// <summary>
        /// Method to save ProgSettings to XML-File
        /// </summary>
        public void Save()
        {
            // Saved under the relative name TELID®soft_6\TELIDProgram. Load must use the same
            // name, or it always falls back to defaults.
            SaveSettings.Save<ProgSettings>(@"TELID®soft_6\TELIDProgram", this);
        } // public void Save()
        #endregion

        #region Load RunSettings

        /// <summary>
        /// Method to load ProgSettings from an XML-File
        /// </summary>
        /// <returns>returns a ProgSettings-object that is filled with the data from the file
        /// if no file is found or loaded a new ProgSettings-object is created with default values f.ex. 
        /// to load default values an a empty file</returns>
        public static ProgSettings Load()
        {
            ProgSettings _runsettings;
            // A failed load writes the defaults back, which replaces an unreadable file.
            if (SaveSettings.Load<ProgSettings>(@"TELID®soft_6\TELIDProgram", out _runsettings) == true) // load settings from XML file
            {
                return _runsettings;
            }

            // in case of problem, load default settings and save them

            _runsettings = new ProgSettings();
            _runsettings.Save();

            return _runsettings;
        } // public static ProgSettings Load()
        #endregion
    }
}
