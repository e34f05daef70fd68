/*
 * Lets the user edit a sensor's sampling interval in whole minutes and a threshold chosen on a
 * range control, keeping a text label in step with the threshold.
 */
using System;
using System.CodeDom.Compiler;
using System.Windows.Controls;
using TELIDProtocol.TELIDSensor;
using Xceed.Wpf.Toolkit;

namespace EldeNex.SensorParameterControls_WPF
{
    public partial class TELID371useControl : UserControl
    {

        public TimeSpan SampleTime
        {
            // This throws when the up-down is empty.
            get { return TimeSpan.FromMinutes(this.integerUpDown_SampleTime.Value.Value); }
            // Convert.ToInt32 rounds to the nearest minute, with halves going to the even number,
            // so 90 seconds and 150 seconds both become 2 minutes.
            set { this.integerUpDown_SampleTime.Value = Convert.ToInt32(value.TotalMinutes); }
        }

        public int Threshold 
        {
            get { return Convert.ToInt32(this.trackBar_Threshold.Value); }
            set {
                // A threshold outside the control's range is ignored.
                if (value >= this.trackBar_Threshold.Minimum && value <= this.trackBar_Threshold.Maximum)
                {
                    trackBar_Threshold.Value = value;
                }
            }
        }

        public TELID371useControl()
        {
            InitializeComponent();
            // The label is filled once before the handler is attached, so it also shows the
            // initial value.
            UpdateThresholdLabel();

            trackBar_Threshold.ValueChanged += trackBar_ValueChanged;
        }

        private void trackBar_ValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e)
        {
            UpdateThresholdLabel();
        }

        private void UpdateThresholdLabel()
        {
            label_ThresholdValue.Text = string.Format("{0}", trackBar_Threshold.Value);
        }
    }

}
