/*
 * Builds the launcher window from the programs that StartUpSettings reports as present, one tile
 * each, in the order of the AddTile calls. Each tile starts its program with the program's own
 * folder as the working directory. On load, a missing unit setting first opens the settings
 * window, and then the news window appears unless it was turned off. The two buttons open the
 * settings and memory-dump windows as modal dialogs owned by this window.
 */
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Media;
using caltatra.DevTools;
using GlobalSettings;
using TELIDMain_WPF.CustomControls;
using TELIDMain_WPF.SecondaryWindows;

namespace TELIDMain_WPF
{
    /// <summary>
    /// The TELID®soft 6 launcher: one tile per program found beside it, the settings and the memory dump.
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            Tracer.Initialize("TELID®soft 6\\TELIDMain");
            Tracer.WriteLine("App version: " + GlobalSettings.Version.AppVersion);

            StartUpSettings startUp = new StartUpSettings();
            // An absent program adds no tile and leaves no gap, so the visible order is this call
            // order minus the missing entries.
            AddTile(startUp.Status_Present, "Main_TELIDState", startUp.Status_StartupPath, startUp.Status_ApplicationName);
            AddTile(startUp.Programming_Present, "Main_TELIDProgram", startUp.Programming_StartupPath, startUp.Programming_ApplicationName);
            AddTile(startUp.ReadData_Present, "Main_TELIDReadLog", startUp.ReadData_StartupPath, startUp.ReadData_ApplicationName);
            AddTile(startUp.SensorInit_Present, "Main_TELIDSensorInit", startUp.SensorInit_StartupPath, startUp.SensorInit_ApplicationName);
            AddTile(startUp.Report_Present, "Main_TELIDReport", startUp.Report_StartupPath, startUp.Report_ApplicationName);
            AddTile(startUp.Upload_Present, "Main_TELIDUploadCloud", startUp.Upload_StartupPath, startUp.Upload_ApplicationName);
        }

        private void AddTile(bool _present, string _key, string _startupPath, string _applicationName)
        {
            if (!_present) { return; }

            // Title and description come from the resources under the key and under the key plus
            // "_Description". FindResource throws when either key is missing.
            ButtonWithDescription tile = new ButtonWithDescription()
            {
                Button_Title = FindResource(_key).ToString(),
                Button_Description = FindResource(_key + "_Description").ToString(),
                Image_Source = (ImageSource)FindResource("Main_TileImage"),
                Margin = new Thickness(0, 0, 0, 4)
            };
            // The lambda captures this call's path and file name, so each tile starts only its own
            // program.
            tile.ButtonClicked += (s, e) =>
            {
                Tracer.WriteLine("Start " + _applicationName);
                // Setting the working directory makes relative paths in the started program
                // resolve against its own folder, not the launcher's.
                Process.Start(new ProcessStartInfo(Path.Combine(_startupPath, _applicationName)) { WorkingDirectory = _startupPath });
            };
            stackPanel_Programs.Children.Add(tile);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // First start: the units are chosen before anything is read
            if (!UnitSettings.Exist())
            {
                // The second argument is true here and false from the Settings button. The dialog
                // is modal, so the news window below waits until the units are chosen.
                new SettingsWindow(LanguageSettings.Load(), true) { Owner = this }.ShowDialog();
            }

            NewsSettings news = NewsSettings.Load();
            if (!news.DoNotShowNewsTELIDpro)
            {
                NewsTELIDproWindow newsWindow = new NewsTELIDproWindow() { Owner = this };
                newsWindow.ShowDialog();
                // The flag is read from the closed window and saved every time the news is shown.
                news.DoNotShowNewsTELIDpro = newsWindow.DoNotShowAgain;
                news.Save();
            }
        }

        private void Button_Settings_Click(object sender, RoutedEventArgs e)
        {
            new SettingsWindow(LanguageSettings.Load(), false) { Owner = this }.ShowDialog();
        }

        private void Button_ReadMemory_Click(object sender, RoutedEventArgs e)
        {
            new ReadMemoryWindow() { Owner = this }.ShowDialog();
        }
    }
}
