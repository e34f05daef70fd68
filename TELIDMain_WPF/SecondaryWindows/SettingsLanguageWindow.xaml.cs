using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace TELIDMain_WPF.SecondaryWindows
{
    /// <summary>
    /// Choice of the program language
    /// </summary>
    public partial class SettingsLanguageWindow : Window
    {
        public string SelectedLanguage { get; private set; }

        public SettingsLanguageWindow(string _language)
        {
            InitializeComponent();

            // Preset to the passed language, so OK with nothing selected returns it unchanged.
            SelectedLanguage = _language;
            foreach (ComboBoxItem item in comboBox_Language.Items)
            {
                // Item Tags are compared with the language code; if none matches, nothing is
                // selected.
                if ((string)item.Tag == _language) { comboBox_Language.SelectedItem = item; }
            }
        }

        private void Button_OK_Click(object sender, RoutedEventArgs e)
        {
            // With no selection the preset language is kept.
            if (comboBox_Language.SelectedItem != null)
            {
                SelectedLanguage = (string)((ComboBoxItem)comboBox_Language.SelectedItem).Tag;
            }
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
