/*
 * Lets the user edit a pressure sensor's sampling interval, optional upper and lower pressure
 * limits and compress span, each exposed as a property backed by a WPF control. The constructor
 * labels the limit check boxes with the current pressure unit and bounds the up-downs from the
 * allowed pressure range. Each of these steps sits in a try with an empty catch, so a failing
 * lookup leaves the XAML defaults in place. Ticking a limit box enables its up-down, and changing
 * the sample time clamps it to a floor.
 */
using System;
using System.CodeDom.Compiler;
using System.Windows.Controls;
using TELIDProtocol.TELID.Helpers;
using TELIDProtocol.TELIDSensor;
using System.Windows.Controls.Primitives;
using Xceed.Wpf.Toolkit;
using System.Windows;

namespace EldeNex.SensorParameterControls_WPF
{
    public partial class TELID343proControl : UserControl
    {
        public TELID343proControl()
        {
            InitializeComponent();

            // The limit up-downs start disabled and are enabled only by CheckBox_Checked when
            // their check box is ticked.
            integerUpDown_Max.IsEnabled = false;
            integerUpDown_Min.IsEnabled = false;

            try
            {
                checkBoxLimitMax.Content = string.Format(this.FindResource("strFormat_Max").ToString(), Calculations.GetPressureUnitString());
                checkBoxLimitMin.Content = string.Format(this.FindResource("strFormat_Min").ToString(), Calculations.GetPressureUnitString());
                textBlock_CompressTitle.Text = string.Format(this.FindResource("strFormat_CompressSpan").ToString(), Calculations.GetPressureUnitString());
            }
            catch { }

            #region set limits depending if DB is available
            try
            {
                this.integerUpDown_Max.Minimum = (int)TELID343_02_Parameters.GetMinimumAllowedPressure(null);
                this.integerUpDown_Max.Maximum = (int)TELID343_02_Parameters.GetMaximumAllowedPressure(null);
                this.integerUpDown_Min.Minimum = (int)TELID343_02_Parameters.GetMinimumAllowedPressure(null);
                this.integerUpDown_Min.Maximum = (int)TELID343_02_Parameters.GetMaximumAllowedPressure(null);
                // The span may cover at most half the allowed range: for an allowed range of 0 to
                // 100 the maximum span is 50, and the int cast drops any fraction.
                this.integerUpDown_CompBand.Maximum = (int)((TELID343_02_Parameters.GetMaximumAllowedPressure(null) - TELID343_02_Parameters.GetMinimumAllowedPressure(null)) / 2);
            }
            catch
            {
            }

            #endregion
        }

        public TimeSpan SampleTime
        {
            get { 
                // An empty picker reads as a zero interval.
                if (!this.dateTimeUpDown_SampleTime.Value.HasValue)
                    return TimeSpan.Zero;
                return new TimeSpan(this.dateTimeUpDown_SampleTime.Value.Value.Hour, this.dateTimeUpDown_SampleTime.Value.Value.Minute, this.dateTimeUpDown_SampleTime.Value.Value.Second);
            }
            set 
            {
                // Only hour, minute and second are stored on a fixed calendar day, so whole days
                // and fractions of a second are lost: 25 hours is stored as 1 hour.
                this.dateTimeUpDown_SampleTime.Value = new DateTime(2017, 1, 1, value.Hours, value.Minutes, value.Seconds);
            }
        }

        public bool LimitMinEnabled
        {
            get
            {
                // This throws when the check box is indeterminate, since IsChecked is then null.
                return checkBoxLimitMin.IsChecked.Value;
            }
            set
            {
                checkBoxLimitMin.IsChecked = value;
            }
        }
        public int LimitMin
        {
            get
            {
                // This throws InvalidOperationException when the up-down is empty.
                return this.integerUpDown_Min.Value.Value; 
            }
            set 
            {
                // A value outside the up-down's current Minimum to Maximum is ignored, and the
                // previous value stays.
                if (value >= this.integerUpDown_Min.Minimum && value <= this.integerUpDown_Min.Maximum)
                {
                    this.integerUpDown_Min.Value = value;
                }
            }
        }

        public bool LimitMaxEnabled
        {
            get
            {
                return checkBoxLimitMax.IsChecked.Value;
            }
            set
            {
                checkBoxLimitMax.IsChecked = value;
            }
        }
        public int LimitMax 
        {
            get 
            {
                return this.integerUpDown_Max.Value.Value;
            }
            set 
            {
                if (value >= this.integerUpDown_Max.Minimum && value <= this.integerUpDown_Max.Maximum)
                {
                    this.integerUpDown_Max.Value = value;
                }
            }
        }

        public int CompressBand
        {
            get { return this.integerUpDown_CompBand.Value.Value; }
            set
            {
                if (value >= this.integerUpDown_CompBand.Minimum && value <= this.integerUpDown_CompBand.Maximum)
                {
                    this.integerUpDown_CompBand.Value = value;
                }
            }
        }
        private void DateTimeUpDown_SampleTime_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Below 2 seconds, machines flagged by IsLORREVEXComputer keep the short interval and
            // show textBlock_Internal as a note; on all others the value is raised to 2 seconds.
            if (SampleTime.TotalSeconds < 2)
            {
                if (caltatra.DevTools.Platform.IsLORREVEXComputer)
                {
                    if (this.textBlock_Internal.Visibility != Visibility.Visible)
                        this.textBlock_Internal.Visibility = Visibility.Visible;
                }
                else
                {
                    SampleTime = TimeSpan.FromSeconds(2);
                    // Returning right after the reset skips the 1-second check, which a 2-second
                    // value already passes.
                    return;
                }
            }
            else
            {
                if (this.textBlock_Internal.Visibility != Visibility.Hidden)
                    this.textBlock_Internal.Visibility = Visibility.Hidden;
            }

            // The 1-second floor holds even on flagged machines: 0 seconds there shows the note
            // and is then raised to 1 second.
            if (SampleTime.TotalSeconds < 1)
            {
                SampleTime = TimeSpan.FromSeconds(1);
                return;
            }
        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // One handler serves both limit check boxes, and the sender decides which up-down
            // follows its checked state.
            if (sender == this.checkBoxLimitMax)
            {
                this.integerUpDown_Max.IsEnabled = (sender as CheckBox).IsChecked.Value;
            }

            if (sender == this.checkBoxLimitMin)
            {
                this.integerUpDown_Min.IsEnabled = (sender as CheckBox).IsChecked.Value;
            }
        }
    }
}
