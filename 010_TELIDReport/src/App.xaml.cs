using System.Globalization;
using System.Windows;

namespace TELIDReport
{
    /// <summary>
    /// TELIDReport: the saved logs, their graphs and reports. The first argument names the one TELID folder to show
    /// (as TELIDReadLog starts it).
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            new MainWindow(e.Args.Length > 0 ? e.Args[0] : null).Show();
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
