using System.Windows;
using System.Windows.Input;

namespace TELIDMain_WPF.SecondaryWindows
{
    /// <summary>
    /// The address of the upload server
    /// </summary>
    public partial class SettingsUrlWindow : Window
    {
        public string Url { get; private set; }

        public SettingsUrlWindow(string _url)
        {
            InitializeComponent();

            // Url starts as the passed value, so a caller reading it after Cancel gets it
            // unchanged.
            Url = _url;
            textBox_Url.Text = _url;
        }

        private void Button_OK_Click(object sender, RoutedEventArgs e)
        {
            // The typed text is taken as it stands, without any check.
            Url = textBox_Url.Text;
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
