/*
 * Modal dialog that lists tags by UID string and lets the user pick one with OK, Enter or a
 * double-click, which sets SelectedTag and DialogResult true; Escape closes it without a result.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using caltatra.DevTools.DataStructures;

namespace EldeNex.TELIDSensorInit_WPF.SecondaryWindows
{
    /// <summary>
    /// Interaction logic for SelectEpcWindow.xaml
    /// </summary>
    public partial class SelectEpcWindow : Window
    {
        #region Fields

        /// <summary>
        /// Kept in the same order as the list box items, so a list index is also an index into this
        /// array.
        /// </summary>
        UHF_TagUII[] m_InitTags;

        public UHF_TagUII SelectedTag;

        #endregion Fields

        #region Methods public-constructors

        public SelectEpcWindow(UHF_TagUII[] _tags)
        {
            InitializeComponent();
            m_InitTags = _tags;

            foreach (var tag in _tags)
            {
                listBoxTags.Items.Add(tag.Get_UID_QCMICS().UIDString);
            }
        }

        #endregion Methods public-constructors

        #region Methods private

        /// <summary>
        /// Does nothing while no row is selected, so the dialog stays open.
        /// </summary>
        private void button_OK_Click(object sender, RoutedEventArgs e)
        {
            if (listBoxTags.SelectedIndex >= 0)
            {
                SelectedTag = m_InitTags[listBoxTags.SelectedIndex];
                this.DialogResult = true;

                this.Close();
            }
        }

        /// <summary>
        /// Escape closes with DialogResult unset, which ShowDialog reports as false.
        /// </summary>
        private void Window_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                this.Close();
            }

            if (e.Key == Key.Return)
            {
                // The sender and event arguments are passed as null, which button_OK_Click does
                // not read.
                this.button_OK_Click(null, null);
            }
        }

        private void listBoxTags_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            this.button_OK_Click(null, null);
        }

        #endregion Methods private
    }
}
