using System.Globalization;
using System.Windows;

namespace TELIDUploadCloud_WPF
{
    /// <summary>
    /// TELIDUploadCloud: uploads the saved logs to the cloud.
    /// </summary>
    public partial class App : Application
    {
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
