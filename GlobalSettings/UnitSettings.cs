using SerializeXML = caltatra.DevTools.Serializer.XML;
using caltatra.DevTools;
using TELIDProtocol;

namespace GlobalSettings
{
    /// <summary>
    /// Unit Settings that are used when TELID®soft is started and for all conversions
    /// </summary>
    /// <remarks>
    /// When TELID®soft is started it is searched if the file exists.
    /// If no file is existing a default settings object is created where default value is set to °C.
    /// For apps starting later the settings from the file.
    /// For TELID®soft the settings from "UnitSettings" button application is used.
    /// </remarks>
    public class UnitSettings
    {
        
        /// <summary>
        /// The used temperature unit, is used for display and all conversions
        /// </summary>
        public TemperatureUnits TemperatureUnit;
        public PressureUnits PressureUnit;

        /// <summary>
        /// Defaults used whenever no file can be loaded: °C and mbar.
        /// </summary>
        public UnitSettings()
        {
            // setup default values 
            TemperatureUnit = TemperatureUnits.GradCelsius;
            PressureUnit = PressureUnits.mbar;
        }

        #region Load UnitSettings

        /// <summary>
        /// Method to load UnitSettings from an XML-File
        /// </summary>
        /// <returns>returns a UnitSettings-object that is filled with the data from the file
        /// if no file is found or loaded a new UnitSettings-object is created with default values
        /// to load default values an a empty file</returns>
        public static UnitSettings Load()
        {
            UnitSettings _ret = null;
            // The path is the settings folder joined to a relative name by plain concatenation, so
            // CaltatraSettings has to end with a separator.
            if(SerializeXML.LoadFromXML<UnitSettings>(Folder.SpecialFolders.CaltatraSettings + @"TELID®soft_6\UnitSettings.xml", out _ret) == false) // load settings from XML file
            {
                // in case of problem, load default settings
                _ret = new UnitSettings();
            }
            // Never null: a failed load is replaced by defaults, which are not saved.
            return _ret;
        }

        #endregion

        #region Save UnitSettings

        /// <summary>
        /// Method to save UnitSettings to an XML-File
        /// </summary>
        public void Save()
        {
            // Same file path as Load and Exist; change all three together.
            SerializeXML.SaveToXML<UnitSettings>(Folder.SpecialFolders.CaltatraSettings + @"TELID®soft_6\UnitSettings.xml", this);
        }
        #endregion

        /// <summary>
        /// Method to check if unit settings file exists
        /// </summary>
        /// <returns>True - if file exists; False - if file does not exist</returns>
        public static bool Exist()
        {
            // Any exception while checking is reported as "no file".
            try
            {
                if (File.Exists(Folder.SpecialFolders.CaltatraSettings + @"TELID®soft_6\UnitSettings.xml")) return true;
                else return false;
            }
            catch
            { return false; }
        } // public static bool Exist()
    } // public class UnitSettings
}
