/*
 * Exposes the application version from GlobalSettings and passes culture selection on to the
 * shared language settings.
 */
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

        public static void SelectCulture(string _culture) => GlobalSettings.LanguageSettings.SelectCulture(_culture);
    }
}
