using System.Windows;

namespace TELIDUploadCloud_WPF
{
    /// <summary>
    /// TELIDUploadCloud: uploads the saved logs to the cloud.
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Only forwards the culture name to the language settings.
        /// </summary>
        public static void SelectCulture(string _culture) => GlobalSettings.LanguageSettings.SelectCulture(_culture);
    }
}
