using System.Windows;

namespace EldeNex.TELIDReadLog_WPF
{
    /// <summary>
    /// TELIDReadLog: reads a TELID's log.
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Forwards to the shared language settings so any window can switch culture through App.
        /// </summary>
        public static void SelectCulture(string _culture) => GlobalSettings.LanguageSettings.SelectCulture(_culture);
    }
}
