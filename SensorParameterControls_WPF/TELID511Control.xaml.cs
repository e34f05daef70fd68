using caltatra.DevTools;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace EldeNex.SensorParameterControls_WPF
{
    /// <summary>
    /// control for the sample time and the temperature limits of the logger sensor
    /// </summary>
    public partial class TELID511Control : UserControl
    {
        /// <summary>
        /// Gets or sets the the sample time
        /// </summary>
        public TimeSpan SampleTime
        {
            // Only the time of day is read, so sample times stay under 24 hours. An empty picker
            // reads as zero.
            get { return new TimeSpan(dateTimeUpDown_SampleTime.Value.GetValueOrDefault().Hour, dateTimeUpDown_SampleTime.Value.GetValueOrDefault().Minute, dateTimeUpDown_SampleTime.Value.GetValueOrDefault().Second); }
            // The date part is fixed, and days in the TimeSpan are dropped.
            set { dateTimeUpDown_SampleTime.Value = new DateTime(2017, 1, 1, value.Hours, value.Minutes, value.Seconds); }
        }

        /// <summary>
        /// Gets or sets the the minimum Limit enabled flag
        /// </summary>
        public bool LimitMinEnabled
        {
            get { return checkBoxLimitMin.IsChecked.Value; }
            set { checkBoxLimitMin.IsChecked = value; }
        }
        /// <summary>
        /// Gets or sets the the minimum Limit value
        /// </summary>
        /// <remarks>-40° ... 140°F,
        /// -40° ... 60°C</remarks>
        public Int16 LimitMin
        {
            // This throws when the spinner is empty.
            get { return (short)integerUpDown_Min.Value.Value; }
            // Values outside the spinner's Minimum..Maximum are ignored without notice, so the old
            // value stays.
            set { if (value >= integerUpDown_Min.Minimum && value <= integerUpDown_Min.Maximum) { integerUpDown_Min.Value = value; } }
        }


        /// <summary>
        ///  Gets or sets the the maximum Limit enabled flag
        /// </summary>
        public bool LimitMaxEnabled
        {
            get { return checkBoxLimitMax.IsChecked.Value; }
            set { checkBoxLimitMax.IsChecked = value; }
        }
       /// <summary>
       /// Gets or sets the the maximum Limit value
       /// </summary>
        /// <remarks>-40° ... 140°F,
        /// -40° ... 60°C</remarks>
        public Int16 LimitMax
        {
            // This throws when the spinner is empty.
            get { return (short)integerUpDown_Max.Value.Value; }
            // Out-of-range values are ignored, so callers cannot widen the range through this
            // setter.
            set { if (value >= integerUpDown_Max.Minimum && value <= integerUpDown_Max.Maximum) { integerUpDown_Max.Value = value; } }
        }

        /// <summary>
        /// constructor reads the format string for the content property of the limit checkboxes from the ressources
        /// </summary>
        public TELID511Control()
        {
            InitializeComponent();

            // The spinners stay disabled until CheckBox_Checked mirrors their checkbox state.
            integerUpDown_Max.IsEnabled = false;
            integerUpDown_Min.IsEnabled = false;

            // The temperature unit goes into the captions. If the resource lookup throws, the XAML
            // captions remain.
            try
            {
                checkBoxLimitMax.Content = String.Format(this.FindResource("strFormat_Max").ToString(), TELIDProtocol.TELID.Helpers.Calculations.GetTempUnitString());
                checkBoxLimitMin.Content = String.Format(this.FindResource("strFormat_Min").ToString(), TELIDProtocol.TELID.Helpers.Calculations.GetTempUnitString());
            }
            catch
            {
            }
        }

        /// <summary>
        /// Times under 10 s survive only when Platform.IsLORREVEXComputer is true. Setting
        /// SampleTime re-enters this handler, so the return ends the outdated pass.
        /// </summary>
        private void DateTimeUpDown_SampleTime_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
           
            if (SampleTime.TotalSeconds < 10)
            {
                if (Platform.IsLORREVEXComputer)
                {
                    if (this.textBlock_Internal.Visibility != Visibility.Visible)
                    {
                        this.textBlock_Internal.Visibility = Visibility.Visible;
                    }
                }
                else
                {
                    this.SampleTime = new TimeSpan(0, 0, 10);
                    return;
                }             
            }
            else
            {
                // Hidden keeps the hint's layout space, so the layout does not shift.
                if (this.textBlock_Internal.Visibility != Visibility.Hidden)
                {
                    this.textBlock_Internal.Visibility = Visibility.Hidden;
                }
            }

            // The 1 s floor applies on every computer, so zero is never kept.
            if (SampleTime.TotalSeconds < 1)
            {
                SampleTime = new TimeSpan(0, 0, 1);
            }
        }

        /// <summary>
        /// Both limit checkboxes share this handler, and each one enables only its own spinner.
        /// </summary>
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            if (sender == checkBoxLimitMax)
            {
                integerUpDown_Max.IsEnabled = (sender as CheckBox).IsChecked.Value;
            }
            if (sender == checkBoxLimitMin)
            {
                integerUpDown_Min.IsEnabled = (sender as CheckBox).IsChecked.Value;
            }
        }


    }
}
