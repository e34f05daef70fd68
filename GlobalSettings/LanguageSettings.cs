using System.Globalization;
using SaveSettings = caltatra.DevTools.Serializer.XML.SaveSettings;

namespace GlobalSettings
{
    /// <summary>
    /// Different settings that are used when TELID®soft is started
    /// </summary>
    public class LanguageSettings
    {
        public string Language = null;

        /// <summary>
        /// Defaults to the two-letter language of the current UI culture, e.g. "de" for a German
        /// UI.
        /// </summary>
        public LanguageSettings()
        {
            CultureInfo _cultInfo = CultureInfo.CurrentUICulture;
            Language = _cultInfo.TwoLetterISOLanguageName;
        }

        /// <summary>
        /// The language of the formats; the texts come from each program's one (English) string dictionary for every language.
        /// </summary>
        public static void SelectCulture(string _culture)
        {
            try
            {
                CultureInfo.CurrentUICulture = new CultureInfo(_culture);
            }
            catch (CultureNotFoundException)
            {
                // An unknown culture name falls back to English instead of throwing.
                CultureInfo.CurrentUICulture = new CultureInfo("en");
            }
            // The format culture follows the UI culture, so numbers and dates use the selected
            // language.
            CultureInfo.CurrentCulture = CultureInfo.CurrentUICulture;
        }

        #region Load LanguageSettings

        public static LanguageSettings Load()
        {
            LanguageSettings _runsettings;
            // A failed load yields defaults, which are not written back to the file.
            if (SaveSettings.Load<LanguageSettings>("TELID®soft_6", out _runsettings) == false) // load settings from XML file
            { // in case of problem, load default settings
                _runsettings = new LanguageSettings();
            }

            return _runsettings;
        } // public static LanguageSettings Load()
        #endregion

        #region Save LanguageSettings

        public void Save()
        {
            SaveSettings.Save<LanguageSettings>("TELID®soft_6", this);
        } // public void Save()
        #endregion
    }
}
