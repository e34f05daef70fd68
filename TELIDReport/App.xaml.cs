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
            // Only the first argument is used; with none, MainWindow gets null and no single
            // folder.
            new MainWindow(e.Args.Length > 0 ? e.Args[0] : null).Show();
        }

        public static void SelectCulture(string _culture) => GlobalSettings.LanguageSettings.SelectCulture(_culture);
    }
}
