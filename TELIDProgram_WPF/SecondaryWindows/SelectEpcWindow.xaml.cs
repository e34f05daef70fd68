/*
 * Dialog that lists the given tags by UID text and hands back the one picked through SelectedTag,
 * with DialogResult set to true. Items are added in array order, so a list index maps directly to
 * the same position in the stored array. OK, Enter and double-click share one handler; Escape
 * closes without setting a result, leaving SelectedTag null.
 */
using System.Windows;
using System.Windows.Input;
using caltatra.DevTools.DataStructures;

namespace EldeNex.TELIDProgram_WPF.SecondaryWindows
{
    /// <summary>
    /// Interaction logic for SelectEpcWindow.xaml
    /// </summary>
    public partial class SelectEpcWindow : Window
    {
        /// <summary>
        /// Kept so the selected list index can be turned back into the tag object.
        /// </summary>
        private UHF_TagUII[] m_InitTags;
        public UHF_TagUII SelectedTag;

        public SelectEpcWindow(UHF_TagUII[] _tags)
        {
            InitializeComponent();
            m_InitTags = _tags;
            for(int i=0; i < _tags.Length; i++)
            {
                this.listBoxTags.Items.Add(_tags[i].Get_UID_QCMICS().UIDString);
            }
        }
        
        private void button_OK_Click(object sender, RoutedEventArgs e)
        {
            // With nothing selected the handler does nothing and the window stays open.
            if (this.listBoxTags.SelectedIndex >= 0)
            {
                this.SelectedTag = m_InitTags[this.listBoxTags.SelectedIndex];
                this.DialogResult = true;
                this.Close();
            }
        }

        private void Window_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Close();
            }

            if (e.Key == Key.Return)
            {
                // Nulls are passed because the handler reads neither sender nor arguments.
                button_OK_Click(null, null);
            }
        }

        private void listBoxTags_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            button_OK_Click(null, null);
        }


    }
}
