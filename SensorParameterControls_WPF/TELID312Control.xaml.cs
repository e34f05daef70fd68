/*
 * Lets the user set TELID 312 parameters: a sample time, optional minimum and maximum temperature
 * limits, and a compression band. Each setting is a property that reads or writes its UpDown or
 * check box control. The constructor disables both limit fields until their check box is ticked,
 * puts the temperature unit into the check box captions, and sizes the limit and band ranges from
 * the sensor's allowed temperatures. The sample-time handler enforces a 10 s minimum unless
 * Platform.IsLORREVEXComputer is set. In that case shorter times show a hint text block instead,
 * and 1 s is the minimum. The limit and band setters ignore values outside the control's range.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using TELIDProtocol.TELID.Helpers;
using TELIDProtocol.TELIDSensor;
using caltatra.DevTools;

namespace EldeNex.SensorParameterControls_WPF {
    /// <summary>
    /// TELID 312 Sensorparametersetzung mittels SensortypControl_WPF (Standard Forms pattern)
    /// </summary>
    public partial class TELID312Control : UserControl
    {
        // -- Properties --
        public TimeSpan SampleTime {
            // Only the time of day of the DateTime is used, and an empty control reads as zero,
            // for example 00:05:30 gives 5 min 30 s.
            get => new TimeSpan(dateTimeUpDown_SampleTime.Value.GetValueOrDefault().Hour, dateTimeUpDown_SampleTime.Value.GetValueOrDefault().Minute, dateTimeUpDown_SampleTime.Value.GetValueOrDefault().Second);
            // The date part is fixed and carries no meaning. A TimeSpan's days are dropped, so 1
            // day 2 h is stored as 2 h.
            set => dateTimeUpDown_SampleTime.Value = new DateTime(2017, 01, 01, value.Hours, value.Minutes, value.Seconds);
        }
        
        /// <summary>
        /// Nullable.Value throws if the check box is in the indeterminate state.
        /// </summary>
        public bool LimitMinEnabled { get => checkBoxLimitMin.IsChecked.Value; set => checkBoxLimitMin.IsChecked = value; }
        /// <summary>
        /// Reading throws when the UpDown is empty. Writing silently ignores values outside
        /// Minimum..Maximum, so the ranges set in the constructor decide what a caller can store.
        /// </summary>
        public short LimitMin { get => (short)integerUpDown_Min.Value.Value; set { if (value >= integerUpDown_Min.Minimum && value <= integerUpDown_Min.Maximum) integerUpDown_Min.Value = value; } }
        
        public bool LimitMaxEnabled { get => checkBoxLimitMax.IsChecked.Value; set => checkBoxLimitMax.IsChecked = value; }
        public short LimitMax { get => (short)integerUpDown_Max.Value.Value; set { if (value >= integerUpDown_Max.Minimum && value <= integerUpDown_Max.Maximum) integerUpDown_Max.Value = value; } }

        /// <summary>
        /// The band's maximum is half the allowed temperature span, set in the constructor.
        /// </summary>
        public int CompressBand { get => integerUpDown_CompBand.Value.Value; set { if (value >= integerUpDown_CompBand.Minimum && value <= integerUpDown_CompBand.Maximum) integerUpDown_CompBand.Value = value; } }

        // -- Construction --
        public TELID312Control() {
            // The controls exist only after InitializeComponent, so every later step depends on
            // it.
            this.InitializeComponent();
            // Disable MinMax-Bereich proaktiv deaktivieren
            this.integerUpDown_Max.IsEnabled = false;
            // Both limit fields start disabled and are enabled only by CheckBox_Checked.
            this.integerUpDown_Min.IsEnabled = false;

            // FindResource throws when the resources are not available, such as in the designer.
            // The empty catch then keeps the captions defined in XAML.
            try {
                // Format string-Übersetzung...
                this.checkBoxLimitMax.Content = string.Format(this.FindResource("strFormat_Max").ToString(), Calculations.GetTempUnitString());
                this.checkBoxLimitMin.Content = string.Format(this.FindResource("strFormat_Min").ToString(), Calculations.GetTempUnitString());
            } catch {
                // Hier landen wir im DesignMode.
            }
            // If the sensor limits cannot be read, the ranges defined in XAML stay in effect.
            try {
                // UpDown-Max-Value aktualisieren
                this.integerUpDown_Max.Minimum = (int)TELID312_Parameters.GetMinimumAllowedTemperature();
                this.integerUpDown_Max.Maximum = (int)TELID312_Parameters.GetMaximumAllowedTemperature();
                this.integerUpDown_Min.Minimum = (int)TELID312_Parameters.GetMinimumAllowedTemperature();
                this.integerUpDown_Min.Maximum = (int)TELID312_Parameters.GetMaximumAllowedTemperature();
                // Bandbreite ist von +- Min-Max Diff abhängig !
                this.integerUpDown_CompBand.Maximum = (int)((TELID312_Parameters.GetMaximumAllowedTemperature() - TELID312_Parameters.GetMinimumAllowedTemperature()) / 2);
            } catch {
            }
        }

        /// <summary>
        /// The check order matters. The 10 s rule runs first, and the 1 s floor only takes effect
        /// where the 10 s rule is relaxed.
        /// </summary>
        private void DateTimeUpDown_SampleTime_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e) {
            if (this.SampleTime.TotalSeconds < 10) {
                if (Platform.IsLORREVEXComputer) {
                    if (this.textBlock_Internal.Visibility != Visibility.Visible)
                        this.textBlock_Internal.Visibility = Visibility.Visible;
                } else {
                    // Writing SampleTime clamps the value to 10 s. The method then returns because
                    // 10 s already satisfies the 1 s floor.
                    this.SampleTime = TimeSpan.FromSeconds(10);
                    return;
                }
            } else {
                if (this.textBlock_Internal.Visibility != Visibility.Hidden)
                    this.textBlock_Internal.Visibility = Visibility.Hidden;
            }

            // This is reached with a value under 1 s only on the platform that allows short times,
            // for example 0 s becomes 1 s.
            if (this.SampleTime.TotalSeconds < 1) {
                this.SampleTime = TimeSpan.FromSeconds(1);
            }
        }

        /// <summary>
        /// The enabled state is taken from IsChecked rather than assumed true. This lets the same
        /// handler serve both check boxes and unchecking.
        /// </summary>
        private void CheckBox_Checked(object sender, RoutedEventArgs e) {
            if (sender == this.checkBoxLimitMax)
                this.integerUpDown_Max.IsEnabled = (sender as CheckBox).IsChecked.Value;

            if (sender == this.checkBoxLimitMin)
                this.integerUpDown_Min.IsEnabled = (sender as CheckBox).IsChecked.Value;
        }
    }
}
