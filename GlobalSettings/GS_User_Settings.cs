using System.Xml.Serialization;

namespace GlobalSettings
{
    /// <summary>
    /// Class containing the user settings.
    /// </summary>
    public class UserSettings
    {

        /// <summary>
        /// Switch value to subtract/not subtract the amplification offset value from the temperture value before storing on Microtrap. <b>SUBTRACT = TRUE !</b>
        /// </summary>
        public bool T343_UseAmplificationOffset;


        /// <summary>
        /// Constructor with default values.
        /// </summary>
        public UserSettings()
        {
            // T-343 settings
            T343_UseAmplificationOffset = true;
        }

        /// <summary>
        /// Load user settings from overall settings file.
        /// </summary>
        /// <returns>UserSettings</returns>
        public static UserSettings Load()
        {
            UserSettings us;
            bool LoadSuccessfull = caltatra.DevTools.Serializer.XML.LoadFromXML<UserSettings>(caltatra.DevTools.Folder.SpecialFolders.CaltatraSettings + "TELID®soft_6\\UserSettings.xml", out us);
            // When the file is missing or cannot be read, defaults are returned and nothing is
            // written back to disk.
            if (!LoadSuccessfull)
            {
                us = new UserSettings();
            }
            return us;
        }

        /// <summary>
        /// First save of the user settings file.<br></br>
        /// If the file already exists and can be loaded, it will not be overwritten.
        /// </summary>
        public static void FirstSave()
        {
            UserSettings us = null;
            bool LoadFailed = false;
            // Checked before loading because the file not existing is treated the same as a failed
            // load.
            LoadFailed = !caltatra.DevTools.File.Exists(caltatra.DevTools.Folder.SpecialFolders.CaltatraSettings + "TELID®soft_6\\UserSettings.xml");
            if (!LoadFailed)
            {
                LoadFailed = !caltatra.DevTools.Serializer.XML.LoadFromXML<UserSettings>(caltatra.DevTools.Folder.SpecialFolders.CaltatraSettings + "TELID®soft_6\\UserSettings.xml", out us);
            }
            // A file that exists but cannot be loaded is replaced with defaults, so its content is
            // lost. A readable file is left untouched.
            if (LoadFailed)
            {
                us = new UserSettings();
                caltatra.DevTools.Serializer.XML.SaveToXML<UserSettings>(caltatra.DevTools.Folder.SpecialFolders.CaltatraSettings + "TELID®soft_6\\UserSettings.xml", us);
            }
        }


    } // class
} // namespace
