using System.Windows;

namespace EldeNex.TELIDSensorInit_WPF
{
    /// <summary>
    /// TELIDSensorInit: reads and writes the sensor parameters of a TELID.
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Forwards to the shared language settings, so every window uses the same culture.
        /// </summary>
        public static void SelectCulture(string _culture) => GlobalSettings.LanguageSettings.SelectCulture(_culture);
    }
}
