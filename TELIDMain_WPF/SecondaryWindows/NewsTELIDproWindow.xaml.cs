/*
 * Shows a news window and reports whether its "do not show again" checkbox is ticked.
 */
using System.Windows;

namespace TELIDMain_WPF.SecondaryWindows
{
    /// <summary>
    /// Interaction logic for NewsTELIDproWindow.xaml
    /// </summary>
    public partial class NewsTELIDproWindow : Window
    {
        public bool DoNotShowAgain => CheckBox_DoNotShowAgain.IsChecked.Value;

        public NewsTELIDproWindow()
        {
            // Creates the XAML elements, which DoNotShowAgain needs before it can read the
            // checkbox.
            InitializeComponent();
        }
    }
}
