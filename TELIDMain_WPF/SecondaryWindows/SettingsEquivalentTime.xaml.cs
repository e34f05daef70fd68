/*
 * Loads ReportSettings once and copies the four equivalent-time parameter sets into their text
 * boxes and check boxes. The custom set also gets its enabled flag, target temperature and maximum
 * temperature. OK writes every field back into the same loaded objects and saves them. Cancel and
 * Esc close without saving, and the next window loads afresh.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using caltatra.DevTools;
using GlobalSettings;

namespace TELIDMain_WPF.SecondaryWindows
{
    /// <summary>
    /// The parameters of the A0, F0, F93.3 and custom equivalent times in the reports (ReportSettings)
    /// </summary>
    public partial class SettingsEquivalentTime : Window
    {
        /// <summary>
        /// Loaded once per window. The parameter objects inside it are edited in place, so saving
        /// writes what OK took from the controls.
        /// </summary>
        private readonly ReportSettings m_ReportSettings;

        public SettingsEquivalentTime()
        {
            InitializeComponent();

            m_ReportSettings = ReportSettings.Load();
            ShowParameters(m_ReportSettings.EquivalentA0_Params, textBox_A0_z, textBox_A0_MinTemp, checkBox_A0_Seconds);
            ShowParameters(m_ReportSettings.EquivalentF0_Params, textBox_F0_z, textBox_F0_MinTemp, checkBox_F0_Seconds);
            ShowParameters(m_ReportSettings.EquivalentF933_Params, textBox_F933_z, textBox_F933_MinTemp, checkBox_F933_Seconds);
            ShowParameters(m_ReportSettings.EquivalentCustom_Params, textBox_Custom_z, textBox_Custom_MinTemp, checkBox_Custom_Seconds);
            checkBox_Custom_Enabled.IsChecked = m_ReportSettings.EquivalentCustom_Params.Enabled;
            textBox_Custom_TargetTemp.Text = m_ReportSettings.EquivalentCustom_Params.TargetTemp.ToString();
            textBox_Custom_MaxTemp.Text = m_ReportSettings.EquivalentCustom_Params.MaxTempValue.ToString();
        }

        private void Button_OK_Click(object sender, RoutedEventArgs e)
        {
            // EquivalentTimeCustomCalculation is passed to TakeParameters as
            // EquivalentTimeCalculation, so it is a class. This local is the same object that Save
            // writes.
            EquivalentTimeCustomCalculation custom = m_ReportSettings.EquivalentCustom_Params;
            TakeParameters(m_ReportSettings.EquivalentA0_Params, textBox_A0_z, textBox_A0_MinTemp, checkBox_A0_Seconds);
            TakeParameters(m_ReportSettings.EquivalentF0_Params, textBox_F0_z, textBox_F0_MinTemp, checkBox_F0_Seconds);
            TakeParameters(m_ReportSettings.EquivalentF933_Params, textBox_F933_z, textBox_F933_MinTemp, checkBox_F933_Seconds);
            TakeParameters(custom, textBox_Custom_z, textBox_Custom_MinTemp, checkBox_Custom_Seconds);
            // IsChecked is nullable; comparing with true maps both false and null to false.
            custom.Enabled = checkBox_Custom_Enabled.IsChecked == true;
            // double.TryParse uses the current culture, so a German system expects "72,5". Text
            // that fails to parse, such as "abc", keeps the old value.
            custom.TargetTemp = double.TryParse(textBox_Custom_TargetTemp.Text, out double target) ? target : custom.TargetTemp;
            custom.MaxTempValue = double.TryParse(textBox_Custom_MaxTemp.Text, out double max) ? max : custom.MaxTempValue;
            m_ReportSettings.Save();
            Tracer.WriteLine("Report settings saved");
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
            // Marking the key as handled stops the key-up from routing further once this dialog
            // closes.
            if (e.Key == Key.Escape) { e.Handled = true; this.DialogResult = false; }
        }

        /// <summary>
        /// Numbers are shown with ToString in the current culture, matching how TakeParameters
        /// parses them back.
        /// </summary>
        private static void ShowParameters(EquivalentTimeCalculation _params, TextBox _z, TextBox _minTemp, CheckBox _seconds)
        {
            _z.Text = _params.z.ToString();
            _minTemp.Text = _params.MinTempValue.ToString();
            _seconds.IsChecked = _params.UnitSeconds;
        }

        /// <summary>
        /// Takes the typed parameters; a value that is no number keeps the one before
        /// </summary>
        private static void TakeParameters(EquivalentTimeCalculation _params, TextBox _z, TextBox _minTemp, CheckBox _seconds)
        {
            // z goes through int.TryParse, so "10.5" fails and the old z stays. The temperature
            // accepts decimals.
            _params.z = int.TryParse(_z.Text, out int z) ? z : _params.z;
            _params.MinTempValue = double.TryParse(_minTemp.Text, out double minTemp) ? minTemp : _params.MinTempValue;
            _params.UnitSeconds = _seconds.IsChecked == true;
        }
    }
}
