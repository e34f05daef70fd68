using System.Windows;

namespace EldeNex.TELIDProgram_WPF
{
    /// <summary>
    /// TELIDProgram: starts and stops the logging of a TELID.
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Forwards to the shared language settings. The window calls it once while it is being
        /// built.
        /// </summary>
        public static void SelectCulture(string _culture) => GlobalSettings.LanguageSettings.SelectCulture(_culture);
    }
}
