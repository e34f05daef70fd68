using SaveSettings = caltatra.DevTools.Serializer.XML.SaveSettings;

namespace GlobalSettings
{
    /// <summary>
    /// Different settings that are used when TELID®soft is started
    /// </summary>
    public class SensorSettings
    {
        /// <summary>
        /// Basic class constructor
        /// </summary>
        public SensorSettings()
        {
            // SampleTimeHours is not set here and keeps the int default 0, so the default sample
            // time is 0 h 1 min 0 s.
            SelectedTELID = 0;
            SampleTimeMinutes = 1;
            SampleTimeSeconds = 0;

            // Temperature limits start at 0 and disabled. The humidity and pressure limits below
            // follow the same pattern.
            TempLimitMax = 0;
            TempLimitMin = 0;
            TempLimitMaxEnabled = false;
            TempLimitMinEnabled = false;

            CompressModeBand = 2;

            SampleRate = 0;

            Range = 0;
            Bandwith = 0;

            //Events
            Threshold = 20;
            TimeOverBound = 1;
            EventType = 0;
            Presamples = 0;
            RepetitionTime = 0;

            //Humid
            HumidLimitMaxEnabled = false;
            HumidLimitMinEnabled = false;
            HumidLimitMax = 0;
            HumidLimitMin = 0;
            TempEnable = true;

            // The three delays default to 1, 10 and 30 minutes, with 0 hours each.
            Delay1Hours = 0;
            Delay1Min = 1;
            Delay2Hours = 0;
            Delay2Min = 10;
            Delay3Hours = 0;
            Delay3Min = 30;

            Threshold_371 = 20;

            PressLimitMaxEnabled = false;
            PressLimitMinEnabled = false;
            PressLimitMax = 0;
            PressLimitMin = 0;
        } // public SensorSettings()

        #region Save RunSettings

        /// <summary>
        /// Saved under TELID®soft_6\TELIDSensorInit. Load reads the same name.
        /// </summary>
        public void Save()
        {
            SaveSettings.Save<SensorSettings>(@"TELID®soft_6\TELIDSensorInit", this);
        } // public void Save()
        #endregion

        #region Load SensorSettings

        /// <summary>
        /// Method to load SensorSettings from an XML-File
        /// </summary>
        /// <returns>returns a SensorSettings-object that is filled with the data from the file
        /// if no file is found or loaded a new SensorSettings-object is created with default values f.ex. 
        /// to load default values an a empty file</returns>
        public static SensorSettings Load()
        {
            SensorSettings _ret;
            // A failed load rewrites the file with defaults and returns them.
            if(SaveSettings.Load<SensorSettings>(@"TELID®soft_6\TELIDSensorInit", out _ret) == true) // load settings from XML file
            {
                return _ret;
            }

            // in case of problem, load default settings and save them
            _ret = new SensorSettings();
            _ret.Save();
            return _ret;
        } // public static SensorSettings Load()
        #endregion

        public int SelectedTELID;

        public int SampleTimeHours;
        public int SampleTimeMinutes;
        public int SampleTimeSeconds;

        /// <summary>
        /// short limits must fit in -32768 to 32767.
        /// </summary>
        public short TempLimitMax;
        public short TempLimitMin;
        public bool TempLimitMaxEnabled;
        public bool TempLimitMinEnabled;

        public int CompressModeBand;

        public int SampleRate;

        /// <summary>
        /// byte fields hold only 0 to 255.
        /// </summary>
        public byte Range;
        public byte Bandwith;

        //Events
        public int Threshold;
        public int TimeOverBound;
        public byte EventType;
        public byte Presamples;
        public byte RepetitionTime;

        //Humid
        public bool HumidLimitMaxEnabled;
        public bool HumidLimitMinEnabled;
        public short HumidLimitMax;
        public short HumidLimitMin;
        public bool TempEnable;

        public int Delay1Hours;
        public int Delay1Min;
        public int Delay2Hours;
        public int Delay2Min;
        public int Delay3Hours;
        public int Delay3Min;

        // For T371
        public int Threshold_371;
        public bool PressLimitMaxEnabled;
        public bool PressLimitMinEnabled;
        public int PressLimitMax;
        public int PressLimitMin;
    }
}
