using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;
using SaveSettings = caltatra.DevTools.Serializer.XML.SaveSettings;

namespace GlobalSettings
{
    /// <summary>
    /// Different UploadSettings that are used when TELID®soft is started
    /// </summary>
    public class UploadSettings
    {
        //Global variables to save upload user data
        public string BaseURL;
        public string LastToken;
        public string LastUser;
        public string LastPassword;

        /// <summary>
        /// Entries are identified by the text before their first '&amp;'. UpdateUploadedList relies
        /// on this.
        /// </summary>
        public List<string> UploadedList;
        public bool HideUploaded;

        /// <summary>
        /// Basic class constructor
        /// </summary>
        public UploadSettings()
        {
            // setup default values
            BaseURL = "https://cloud-demo.example/";
            LastToken = "";
            LastUser = "";
            LastPassword = "";
            UploadedList = new List<string>();
            HideUploaded = false;
        } // public UploadSettings()

        #region Coded / Encoded Password

        // serialized password is only available in saved encoded format
        // pass in the decoded password here
        [XmlIgnore]
        public string LastPasswordDecoded
        {
            // Throws FormatException if LastPassword is not valid Base64, for example after a
            // manual edit of the file.
            get
            {
                return Encoding.UTF8.GetString(System.Convert.FromBase64String(LastPassword));
            }

            set
            {
                // Stores the Base64 of the UTF-8 bytes, e.g. "abc" is stored as "YWJj".
                LastPassword = System.Convert.ToBase64String(Encoding.UTF8.GetBytes(value));
            }
        }

        #endregion

        #region Save RunSettings

        /// <summary>
        /// Method to save UploadSettings to XML-File
        /// </summary>
        public void Save()
        {
            // BaseURL always ends with '/' in the saved file, so relative paths can be appended.
            // Throws if BaseURL is null.
            if (!BaseURL.EndsWith("/")) BaseURL += "/";
            SaveSettings.Save<UploadSettings>(@"TELID®soft_6\TELIDUploadCloud", this);
        } // public void Save()

        /// <summary>
        /// For each new item, removes at most one older entry with the same file name. The new item
        /// is always appended, even if that lookup fails.
        /// </summary>
        public void UpdateUploadedList(List<string> uploadedFiles)
        {
            foreach (string _newUploaded in uploadedFiles)
            {
                // remove saved uploaded file in case of an update

                try
                {
                    // Without an '&', IndexOf returns -1 and Substring throws. The catch then
                    // skips only the removal.
                    string _fileNameFound = _newUploaded.Substring(0, _newUploaded.IndexOf("&"));

                    // Uses a prefix match, so the first saved entry starting with that name is the
                    // one removed.
                    string _savedUploaded = UploadedList.Find(delegate (string _s) { return _s.StartsWith(_fileNameFound); });

                    if (_savedUploaded != null)
                    {
                        UploadedList.Remove(_savedUploaded);
                    }
                }
                catch { } // no error handling, as this is no mandantory function

                UploadedList.Add(_newUploaded);
            }
        }
        #endregion

        #region Load RunSettings

        /// <summary>
        /// Method to load UploadSettings from an XML-File
        /// </summary>
        /// <returns>returns a UploadSettings-object that is filled with the data from the file
        /// if no file is found or loaded a new UploadSettings-object is created with default values f.ex. 
        /// to load default values an a empty file</returns>
        public static UploadSettings Load()
        {
            UploadSettings _loadsettings;
            // A failed load saves defaults, and Save normalises BaseURL before writing.
            if (SaveSettings.Load<UploadSettings>(@"TELID®soft_6\TELIDUploadCloud", out _loadsettings) == true) // load settings from XML file
            {
                return _loadsettings;
            }

            _loadsettings = new UploadSettings();
            _loadsettings.Save();

            return _loadsettings;
        } // public static UploadSettings Load()
        #endregion
    }
}
