using caltatra.DevTools;
using SerializeXML = caltatra.DevTools.Serializer.XML;

namespace GlobalSettings
{
    /// <summary>
    /// News related Settings that are used when TELID®soft is started
    /// </summary>
    public class NewsSettings
    {
        /// <summary>
        /// Global variable to remember if News should not be shown anymore 
        /// </summary>
        public bool DoNotShowNewsTELIDpro;

        /// <summary>
        /// Basic class constructor
        /// </summary>
        public NewsSettings()
        {
            DoNotShowNewsTELIDpro = false;
        } // public NewsSettings()

        #region Load NewsSettings

        /// <summary>
        /// Method to load NewsSettings from an XML-File
        /// </summary>
        /// <returns>returns a NewsSettings-object that is filled with the data from the file
        /// if no file is found or loaded a new NewsSettings-object is created with default values f.ex. 
        /// to load default values an a empty file</returns>
        public static NewsSettings Load()
        {
            NewsSettings _newsSettings;
            // Reads by a full path under the settings folder, unlike the other settings classes,
            // which pass a relative name to SaveSettings.
            if (false == SerializeXML.LoadFromXML<NewsSettings>(Folder.SpecialFolders.CaltatraSettings + @"TELID®soft_6\NewsSettings.xml", out _newsSettings)) // load settings from XML file
            { // in case of problem, load default settings and save them
                // Any failed load, including a missing or unreadable file, overwrites the file
                // with defaults. DoNotShowNewsTELIDpro is then reset to false.
                _newsSettings = new NewsSettings();
                _newsSettings.Save();
            }

            return _newsSettings;
        } // public static NewsSettings Load()
        #endregion

        #region Save NewsSettings

        /// <summary>
        /// Method to save NewsSettings to XML-File
        /// </summary>
        public void Save()
        {
            SerializeXML.SaveToXML<NewsSettings>(Folder.SpecialFolders.CaltatraSettings + @"TELID®soft_6\NewsSettings.xml", this);
        } // public void Save()
        #endregion
    }
}
