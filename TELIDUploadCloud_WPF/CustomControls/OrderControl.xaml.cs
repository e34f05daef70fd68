/*
 * Shows one order as a card. Each setter writes its value straight into a text block. Only
 * UploadTime also keeps its value, so OrderPanel can read it back for sorting.
 */
using GlobalSettings;
using caltatra.DevTools.Converter;
using System;
using System.Windows.Controls;
using TELIDUploadCloud_WPF.Helpers;

namespace TELIDUploadCloud_WPF.CustomControls
{
    /// <summary>
    /// Interaction logic for OrderControl.xaml
    /// </summary>
    public partial class OrderControl : UserControl
    {
        #region ATTRIBUTES

        /// <summary>
        /// Backing value for UploadTime; the text block holds only its formatted text.
        /// </summary>
        DateTime m_UploadTime;

        #endregion

        #region CONSTRUCTORS

        public OrderControl()
        {
            InitializeComponent();
        }

        #endregion

        #region PUBLIC

        public string OrderName
        {
            set 
            { 
                TextBlock_Name.Text = value;
            }
        }

        public DateTime UploadTime
        {
            get
            {
                return m_UploadTime;
            }
            set
            {
                m_UploadTime = value;
                // The time is formatted as given, with no zone conversion, so 14:05 becomes
                // "Upload: yyyy-MM-dd 14:05:00". OrderPanel passes in local time.
                TextBlock_UploadTime.Text = "Upload: " + value.ToString("yyyy-MM-dd HH:mm:ss");
            }
        }

        public string Inspector
        {
            set
            {
                TextBlock_Inspector.Text = value;
            }
        }

        public string DeviceName
        {
            set
            {
                TextBlock_Device.Text = value;
            }
        }

        public string Remarks
        {
            set { TextBlock_Remarks.Text = value; }
        }

        #endregion
    }
}
