/*
 * Lets the user set TELID 332 parameters: a sample time, optional minimum and maximum humidity
 * limits, a compression band, and a temperature enable flag. Each is a property over its UpDown or
 * check box control. The limit fields start disabled and follow their check boxes through
 * CheckBox_Checked. The sample-time handler ignores an empty value and enforces a 10 s minimum
 * unless Platform.IsLORREVEXComputer is set. There, shorter times show a hint text block and 1 s
 * is the minimum. Unlike the 312 control, the constructor sets no ranges, so the limits come from
 * the controls' own Minimum and Maximum.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using caltatra.DevTools;

namespace EldeNex.SensorParameterControls_WPF {
    /// <summary>
    /// TELID 332 Sensorparametersetzung mittels SensortypControl_WPF (Standard Forms pattern)
    /// </summary>
    public partial class TELID332Control : UserControl
    {
        // -- Properties --
        public TimeSpan SampleTime {
            // Reading throws when the control is empty, which is why the handler checks HasValue
            // before using this property.
            get =>  new TimeSpan(dateTimeUpDown_SampleTime.Value.Value.Hour, dateTimeUpDown_SampleTime.Value.Value.Minute, dateTimeUpDown_SampleTime.Value.Value.Second);
            // Only hours, minutes and seconds are kept, and a TimeSpan's days are dropped.
            set =>  dateTimeUpDown_SampleTime.Value = new DateTime(2017, 01, 01, value.Hours, value.Minutes, value.Seconds);
        }
        
        public bool LimitMinEnabled { get => checkBoxLimitMin.IsChecked.Value; set => checkBoxLimitMin.IsChecked = value; }
        /// <summary>
        /// Writing ignores values outside the UpDown's Minimum..Maximum range.
        /// </summary>
        public short LimitMin       { get => (short)integerUpDown_HumidMin.Value.Value; set { if (value >= integerUpDown_HumidMin.Minimum && value <= integerUpDown_HumidMin.Maximum) integerUpDown_HumidMin.Value = value; } }
        
        public bool LimitMaxEnabled { get => checkBoxLimitMax.IsChecked.Value; set => checkBoxLimitMax.IsChecked = value; }
        public short LimitMax       { get => (short)integerUpDown_HumidMax.Value.Value; set { if (value >= integerUpDown_HumidMax.Minimum && value <= integerUpDown_HumidMax.Maximum) integerUpDown_HumidMax.Value = value; } }

        public int CompressBand     { get => integerUpDown_CompBand.Value.Value; set { if (value >= integerUpDown_CompBand.Minimum && value <= integerUpDown_CompBand.Maximum) integerUpDown_CompBand.Value = value; } }
        /// <summary>
        /// IsChecked.Value throws if the check box is indeterminate.
        /// </summary>
        public bool TemperatureEnable { get => checkBox_TemperatureEnable.IsChecked.Value; set => checkBox_TemperatureEnable.IsChecked = value; }
                
        public TELID332Control() {
            this.InitializeComponent();
            // Disable MinMax-Bereich proaktiv deaktivieren
            this.integerUpDown_HumidMax.IsEnabled = false;
            // The humidity limit fields stay disabled until their check box enables them.
            this.integerUpDown_HumidMin.IsEnabled = false;
        }
        
        private void DateTimeUpDown_SampleTime_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e) {
            // This guard stops SampleTime's getter from throwing when the user clears the field.
            if (!this.dateTimeUpDown_SampleTime.Value.HasValue)
                return;
            if (this.SampleTime.TotalSeconds < 10) {
                if (Platform.IsLORREVEXComputer) {
                    if (this.textBlock_Internal.Visibility != Visibility.Visible)
                        this.textBlock_Internal.Visibility = Visibility.Visible;
                } else {
                    // The method returns after clamping to 10 s because that value already meets
                    // the 1 s floor.
                    this.SampleTime = TimeSpan.FromSeconds(10);
                    return;
                }
            } else {
                if (this.textBlock_Internal.Visibility != Visibility.Hidden)
                    this.textBlock_Internal.Visibility = Visibility.Hidden;
            }

            // Only on the platform that allows short times can the value still be under 1 s here,
            // for example 0 s becomes 1 s.
            if (this.SampleTime.TotalSeconds < 1) {
                this.SampleTime = TimeSpan.FromSeconds(1);
            }
        }
                
        /// <summary>
        /// The enabled state is taken from IsChecked, so one handler covers both check boxes and
        /// unticking.
        /// </summary>
        private void CheckBox_Checked(object sender, RoutedEventArgs e) {
            if (sender == this.checkBoxLimitMax)
                this.integerUpDown_HumidMax.IsEnabled = (sender as CheckBox).IsChecked.Value;

            if (sender == this.checkBoxLimitMin)
                this.integerUpDown_HumidMin.IsEnabled = (sender as CheckBox).IsChecked.Value;
        }
    }
}
