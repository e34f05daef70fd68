using System.Windows;
using System.Windows.Input;
using caltatra.DevTools;
using GlobalSettings;

namespace TELIDMain_WPF.SecondaryWindows
{
    /// <summary>
    /// The folders of the log databank, the reports and the saved files (LogSettings)
    /// </summary>
    public partial class SettingsPathWindow : Window
    {
        private readonly LogSettings m_LogSettings;

        public SettingsPathWindow()
        {
            InitializeComponent();

            // Loaded fresh on each opening; only OK writes back, so Cancel and Esc drop the typed
            // paths.
            m_LogSettings = LogSettings.Load();
            textBox_DatabankPath.Text = m_LogSettings.DatabankPath;
            textBox_ReportPath.Text = m_LogSettings.ReportPath;
            textBox_SavePath.Text = m_LogSettings.SavePath;
        }

        private void Button_OK_Click(object sender, RoutedEventArgs e)
        {
            // Paths are taken exactly as typed; no check or trimming happens before
            // CheckPathStrings.
            m_LogSettings.DatabankPath = textBox_DatabankPath.Text;
            m_LogSettings.ReportPath = textBox_ReportPath.Text;
            m_LogSettings.SavePath = textBox_SavePath.Text;
            // Called after all three paths are assigned and before Save, so what is saved has
            // passed through it.
            m_LogSettings.CheckPathStrings();
            m_LogSettings.Save();
            Tracer.WriteLine("Log settings saved");
            this.DialogResult = true;
        }

        private void Button_Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        /// <summary>
        /// Key for close window = ESC (on key up, so that the settings window does not get it)
        /// </summary>
        private void Window_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape) { e.Handled = true; this.DialogResult = false; }
        }
    }
}
