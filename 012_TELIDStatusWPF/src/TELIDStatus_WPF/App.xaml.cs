using System.Globalization;
using System.Windows;

namespace EldeNex.TELIDState_WPF
{
    /// <summary>
    /// TELIDState: reads a TELID's status.
    /// </summary>
    public partial class App : Application
    {
        public static string Version
        {
            get { return GlobalSettings.Version.AppVersion; }
        }

        /// <summary>
        /// The language of the formats; the texts come from the one (English) string dictionary for every language.
        /// </summary>
        public static void SelectCulture(string _culture)
        {
            try
            {
                CultureInfo.CurrentUICulture = new CultureInfo(_culture);
            }
            catch (CultureNotFoundException)
            {
                CultureInfo.CurrentUICulture = new CultureInfo("en");
            }
        }
    }
}
