using System;
using System.Collections.Generic;
using System.IO;
using SerializeXML = caltatra.DevTools.Serializer.XML;
using caltatra.DevTools;
using TELIDProtocol;

namespace GlobalSettings
{
    /// <summary>
    /// Used TELIDs that are shown at the "Used" TELID section at TELIDSensorInit
    /// </summary>
    public class UsedTELIDSettings
    {
        
        /// <summary>
        /// The list of used TELIDs
        /// </summary>
        public List<TELIDProtocol.SupportedTELIDConstants.SupportedTELID_Enum> ListUsedTELIDs;
        public TELIDProtocol.SupportedTELIDConstants.SupportedTELID_Enum LastUsedTELID;

        public UsedTELIDSettings()
        {
            // setup default values 
            ListUsedTELIDs = new List<SupportedTELIDConstants.SupportedTELID_Enum>();
            LastUsedTELID = SupportedTELIDConstants.SupportedTELID_Enum.Unknown;
        }

        /// <summary>
        /// Records _used as the last used TELID and adds it to the list once; Unknown is ignored
        /// and leaves LastUsedTELID unchanged.
        /// </summary>
        public void SetLastUsedTELIDAndAddList(TELIDProtocol.SupportedTELIDConstants.SupportedTELID_Enum _used)
        {
            if (_used == SupportedTELIDConstants.SupportedTELID_Enum.Unknown) return;

            // get correct TELID850 type
            if (_used == SupportedTELIDConstants.SupportedTELID_Enum.T343_HTK)
            {
                // T343_HTK and T343_1024 share one entry: whichever of the two is already listed
                // replaces _used, so this method never lists both.
                if (ListUsedTELIDs.FindIndex(x => x == SupportedTELIDConstants.SupportedTELID_Enum.T343_1024) >= 0)
                {
                    _used = SupportedTELIDConstants.SupportedTELID_Enum.T343_1024;
                }
            }
            else if (_used == SupportedTELIDConstants.SupportedTELID_Enum.T343_1024)
            {
                if (ListUsedTELIDs.FindIndex(x => x == SupportedTELIDConstants.SupportedTELID_Enum.T343_HTK) >= 0)
                {
                    _used = SupportedTELIDConstants.SupportedTELID_Enum.T343_HTK;
                }
            }


            // only add used TELID if not present yet
            if (ListUsedTELIDs.FindIndex(x => x == _used) == -1)
            {
                // check if TELID850-Type reference has not been inserted yet
                if (_used == SupportedTELIDConstants.SupportedTELID_Enum.T343_HTK)
                {
                    int _index = ListUsedTELIDs.FindIndex(x => x == SupportedTELIDConstants.SupportedTELID_Enum.T343_1024);
                }

                // add used TELID in list
                ListUsedTELIDs.Add(_used);
            }
            // Set even when the TELID was already listed, so it reflects the latest call.
            LastUsedTELID = _used;

        }

        // Actually currently seems to work without sorting
        private void SortUsedList()
        {
            // Sorts by the enum's numeric value, so insertion order is lost on every save.
            ListUsedTELIDs.Sort();
        }
        
        #region Load UsedTELIDSettings

        /// <summary>
        /// Method to load UsedTELIDSettings from an XML-File
        /// </summary>
        /// <returns>returns a UsedTELIDSettings-object that is filled with the data from the file
        /// if no file is found or loaded a new UsedTELIDSettings-object is created with default values
        /// to load default values an a empty file</returns>
        public static UsedTELIDSettings Load()
        {
            UsedTELIDSettings _ret = null;
            if(SerializeXML.LoadFromXML<UsedTELIDSettings>(Folder.SpecialFolders.CaltatraSettings + @"TELID®soft_6\UsedTELIDSettings.xml", out _ret) != true) // load settings from XML file
            {
                // in case of problem, load default settings
                _ret = new UsedTELIDSettings();
                // Defaults are written at once, so a file exists for the next load.
                _ret.Save();
            }

            return _ret;
        }

        #endregion

        #region Save UsedTELIDSettings

        /// <summary>
        /// Method to save UsedTELIDSettings to an XML-File
        /// </summary>
        public void Save()
        {
            // The sort runs before every write, so the saved file and this object both hold the
            // list in enum order.
            SortUsedList();
            SerializeXML.SaveToXML<UsedTELIDSettings>(Folder.SpecialFolders.CaltatraSettings + @"TELID®soft_6\UsedTELIDSettings.xml", this);
        }
        #endregion
    } // public class UsedTELIDSettings
}
