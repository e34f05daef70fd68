using System;
using System.Windows;
using System.Windows.Controls;

namespace EldeNex.SensorParameterControls_WPF
{
    /// <summary>
    /// control for the parameters of the Germanium sensor
    /// </summary>
    public partial class TELID322beControl : UserControl
    {
        /// <summary>
        /// Gets or sets the sensor sampling rate
        /// </summary>
        public int SampleRate
        { get { return comboBox_SampleRate.SelectedIndex; } set { comboBox_SampleRate.SelectedIndex = value; } }
        /// <summary>
        /// Gets or sets the sensor analog bandwith
        /// </summary>
        public byte Bandwith
        { get { return (byte)comboBox_Bandwidth.SelectedIndex; } set { comboBox_Bandwidth.SelectedIndex = value; } }
        /// <summary>
        /// Gets or sets the sensor analog range
        /// </summary>
        public byte Range
        { get { return (byte)comboBox_Range.SelectedIndex; } set { comboBox_Range.SelectedIndex = value; } }

        /// <summary>
        /// first delay between two captures during daytime
        /// </summary>
        public TimeSpan Delay1
        {
            // Seconds are dropped, and an empty picker throws here.
            get { return new TimeSpan(dateTimeUpDown_Delay1.Value.Value.Hour, dateTimeUpDown_Delay1.Value.Value.Minute, 0); }
            // Today's date is only a carrier. Days in value are dropped, so 25:30 is stored as
            // 1:30.
            set { dateTimeUpDown_Delay1.Value = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, value.Hours, value.Minutes, 0); }
        }

        /// <summary>
        /// second delay between two captures at days with less daytime
        /// </summary>
        public TimeSpan Delay2
        {
            // Same reading as Delay1: seconds are dropped and an empty picker throws.
            get { return new TimeSpan(dateTimeUpDown_Delay2.Value.Value.Hour, dateTimeUpDown_Delay2.Value.Value.Minute, 0); }
            // Days in value are dropped, as in Delay1.
            set { dateTimeUpDown_Delay2.Value = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, value.Hours, value.Minutes, 0); }
        }

        /// <summary>
        /// third delay at night
        /// </summary>
        public TimeSpan Delay3
        {
            // Same reading as Delay1: seconds are dropped and an empty picker throws.
            get { return new TimeSpan(dateTimeUpDown_Delay3.Value.Value.Hour, dateTimeUpDown_Delay3.Value.Value.Minute, 0); }
            // Days in value are dropped, as in Delay1.
            set { dateTimeUpDown_Delay3.Value = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, value.Hours, value.Minutes, 0); }
        }


        /// <summary>
        /// constructor registers value changed event of all delay controls
        /// </summary>
        public TELID322beControl()
        {
            // The handlers are attached after this call, so values set while loading the XAML skip
            // the 0:00 check.
            InitializeComponent();

            dateTimeUpDown_Delay1.ValueChanged += new RoutedPropertyChangedEventHandler<Object>(dateTimeUpDown_Delay_ValueChanged);
            dateTimeUpDown_Delay2.ValueChanged += new RoutedPropertyChangedEventHandler<Object>(dateTimeUpDown_Delay_ValueChanged);
            dateTimeUpDown_Delay3.ValueChanged += new RoutedPropertyChangedEventHandler<Object>(dateTimeUpDown_Delay_ValueChanged);
        }

        /// <summary>
        /// changes 0 to 0:1 as 0 would be invalid day (sensor restart) 
        /// </summary>
        /// <param name="sender">sender component</param>
        /// <param name="e">event args</param>
        private void dateTimeUpDown_Delay_ValueChanged(object sender, RoutedPropertyChangedEventArgs<Object> e)
        {
            // Only exactly 0:00 is changed, to 0:01. Other values and an empty picker are left
            // alone. The corrected 0:01 no longer matches, so the re-raised event stops here.
            if ((sender as Xceed.Wpf.Toolkit.DateTimeUpDown).Value.HasValue && (sender as Xceed.Wpf.Toolkit.DateTimeUpDown).Value.Value.Hour == 0)
            {
                if ((sender as Xceed.Wpf.Toolkit.DateTimeUpDown).Value.Value.Minute == 0)
                {
                    (sender as Xceed.Wpf.Toolkit.DateTimeUpDown).Value = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 1, 00);
                }
            }
        }
    }
}
