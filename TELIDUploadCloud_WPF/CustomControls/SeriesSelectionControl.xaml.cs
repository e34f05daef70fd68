/*
 * One selectable row for a log file. Setters fill its text, FullFilePath keeps the file for later
 * loading, and the checkbox decides whether the panel picks the row. The order info text doubles
 * as the upload mark: AlreadyUploaded is true as soon as that text is not empty, whether
 * UploadedOrderTime or AssignedOrderID wrote it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace TELIDUploadCloud_WPF.CustomControls
{
    /// <summary>
    /// Interaction logic for SeriesSelectionControl.xaml
    /// </summary>
    public partial class SeriesSelectionControl : UserControl
    {
        #region CONSTRUCTORS
        public SeriesSelectionControl()
        {
            InitializeComponent();
        }

        #endregion

        #region PROPERTIES

        public bool IsSelected
        {
            get
            {
                // IsChecked is read as a plain bool, so the checkbox must hold true or false; a
                // null state would throw.
                return CheckBox_Selected.IsChecked.Value;
            }
        }   
        
        /// <summary>
        /// Unlike the other texts, this one is read back. The panel sorts and compares rows by this
        /// string, which works because the fixed "yyyy-MM-dd HH:mm:ss" form makes text order match
        /// time order.
        /// </summary>
        public string ReadoutTime
        {
            get 
            { 
                return TextBlock_ReadoutTime.Text; 
            }
            set
            {
                TextBlock_ReadoutTime.Text = value;
            }
        }

        public string SerialNum
        {
            set
            {
                TextBlock_SerNo.Text = value;
            }
        }

        public string NumberMeas
        {
            set 
            {
                TextBlock_NumMeas.Text = value;
            }
        }

        public string MeasType
        {
            set
            {
                TextBlock_MeasType.Text = value;
            }
        }

        public string StartTime
        {
            set
            {
                TextBlock_StartTime.Text = value;
            }
        }

        public string FullFilePath { get; internal set; }

        /// <summary>
        /// Shares its text block with UploadedOrderTime, so whichever is set last is shown.
        /// </summary>
        public string AssignedOrderID
        {
            set
            {
                TextBlock_OrderInfo.Text = value;
            }
        }

        /// <summary>
        /// Null or empty leaves the text untouched, so the row still counts as not uploaded. A
        /// value X becomes "(Uploaded on: X)".
        /// </summary>
        public string UploadedOrderTime
        {
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    TextBlock_OrderInfo.Text = "(Uploaded on: " + value + ")";
                }
            }
        }

        /// <summary>
        /// SetSelectedUploaded clears this so an uploaded row can't be chosen again.
        /// </summary>
        public bool EnabledCheckBox
        {
            set
            {
                CheckBox_Selected.IsEnabled = value;
            }
        }

        public bool AlreadyUploaded
        {
            get
            {
                return !string.IsNullOrEmpty(TextBlock_OrderInfo.Text);
            }
        }

        #endregion

        #region EVENTS

        /// <summary>
        /// Highlights a checked row; unchecking clears the highlight.
        /// </summary>
        private void CheckBox_Selected_Checked(object sender, RoutedEventArgs e)
        {
            Background = Brushes.DodgerBlue;
        }

        private void CheckBox_Selected_Unchecked(object sender, RoutedEventArgs e)
        {
            Background = Brushes.Transparent;
        }

        #endregion
    }
}
