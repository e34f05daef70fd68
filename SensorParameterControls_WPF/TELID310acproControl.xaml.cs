/*
 * Provides the same parameter editor for the T311pro_ac sensor type: sampling time, alarm limits
 * with enable switches, and compression band are read and written through properties mapped onto
 * the XAML controls. At construction the label texts get the temperature unit, and the spinner
 * ranges are derived from that sensor type's default allowed temperature limits. Changes to the
 * sampling time are checked in the value-changed handler. It lifts values under two seconds back
 * to two, or, when Platform.IsLORREVEXComputer is set, shows a note and only enforces one second.
 */
using caltatra.DevTools;
using System;
using System.Windows;
using System.Windows.Controls;
using TELIDProtocol;
using TELIDProtocol.TELID;
using TELIDProtocol.TELID.Helpers;
using MemMapPRO = TELIDProtocol.TELID.MemMapPRO;

namespace EldeNex.SensorParameterControls_WPF
{
    /// <summary>
    /// Interaktionslogik für TELID310acproControl.xaml
    /// </summary>
    public partial class TELID310acproControl : UserControl
    {
        /// <summary>
        /// The sampling time to configure into the sensor.
        /// Boundaries: 2 seconds - TimeSpan.MaxValue
        /// </summary>
        public TimeSpan SampleTime
        {
            // GetValueOrDefault turns an empty picker into midnight, so the result is zero; only
            // the time-of-day parts are used.
            get => new TimeSpan(dateTimeUpDown_SampleTime.Value.GetValueOrDefault().Hour,
                                dateTimeUpDown_SampleTime.Value.GetValueOrDefault().Minute,
                                dateTimeUpDown_SampleTime.Value.GetValueOrDefault().Second);
            set
            {
                // The date is only a carrier for the time; a span's days are lost, since just its
                // Hours, Minutes and Seconds components are stored.
                DateTime dt = new DateTime(2025, 4, 1, value.Hours, value.Minutes, value.Seconds);
                dateTimeUpDown_SampleTime.Value = dt;
            }
        }
        /// <summary>
        /// Minimum alarm switch active or not.
        /// </summary>
        public bool LimitMinEnabled
        {
            get => checkBoxLimitMin.IsChecked.Value;
            set => checkBoxLimitMin.IsChecked = value;
        }
        /// <summary>
        /// Minimum alarm temperature in °C
        /// </summary>
        public short LimitMin
        {
            get => (short)integerUpDown_Min.Value.Value;
            // An out-of-range value is dropped silently, so callers cannot tell a rejected limit
            // from an accepted one.
            set { if (value >= integerUpDown_Min.Minimum && value <= integerUpDown_Min.Maximum) integerUpDown_Min.Value = value; }
        }
        /// <summary>
        /// Maximum alarm switch active or not.
        /// </summary>
        public bool LimitMaxEnabled
        {
            get => checkBoxLimitMax.IsChecked.Value;
            set => checkBoxLimitMax.IsChecked = value;
        }
        /// <summary>
        /// Maximum alarm temperature in °C
        /// </summary>
        public short LimitMax
        {
            get => (short)integerUpDown_Max.Value.Value;
            // Same range rule as LimitMin, with the maximum spinner's bounds, which the
            // constructor sets to the same limits.
            set { if (value >= integerUpDown_Max.Minimum && value <= integerUpDown_Max.Maximum) integerUpDown_Max.Value = value; }
        }
        /// <summary>
        /// Temperature tolerance band where the temperature value is multiplied for higher accuracy in °C/100
        /// </summary>
        public int CompressBand
        {
            get => integerUpDown_CompBand.Value.Value;
            // Accepted values run up to half the allowed temperature span, computed in the
            // constructor.
            set { if (value >= integerUpDown_CompBand.Minimum && value <= integerUpDown_CompBand.Maximum) integerUpDown_CompBand.Value = value; }
        }

        public TELID310acproControl()
        {
            InitializeComponent();

            // Limit editing stays off until the matching checkbox enables it in CheckBox_Checked.
            integerUpDown_Max.IsEnabled = false;
            integerUpDown_Min.IsEnabled = false;
            try
            {
                checkBoxLimitMax.Content = string.Format(FindResource("strFormat_Max").ToString(), Calculations.GetTempUnitString());
                checkBoxLimitMin.Content = string.Format(FindResource("strFormat_Min").ToString(), Calculations.GetTempUnitString());
            }
            catch { }
            // A failing limit lookup leaves the ranges defined in XAML in effect.
            try
            {
                integerUpDown_Max.Minimum = (int)MemMapPRO.Hfpro_Block2Sensor.GetDefaultMinimumAllowedTemperatureLimit(SupportedTELIDConstants.SupportedTELID_Enum.T311pro_ac);
                integerUpDown_Max.Maximum = (int)MemMapPRO.Hfpro_Block2Sensor.GetDefaultMaximumAllowedTemperatureLimit(SupportedTELIDConstants.SupportedTELID_Enum.T311pro_ac);
                integerUpDown_Min.Minimum = (int)MemMapPRO.Hfpro_Block2Sensor.GetDefaultMinimumAllowedTemperatureLimit(SupportedTELIDConstants.SupportedTELID_Enum.T311pro_ac);
                integerUpDown_Min.Maximum = (int)MemMapPRO.Hfpro_Block2Sensor.GetDefaultMaximumAllowedTemperatureLimit(SupportedTELIDConstants.SupportedTELID_Enum.T311pro_ac);
                // The difference is cast to int and then halved with integer division, e.g. limits
                // of -40 and 125 give 82.
                integerUpDown_CompBand.Maximum = (int)(MemMapPRO.Hfpro_Block2Sensor.GetDefaultMaximumAllowedTemperatureLimit(SupportedTELIDConstants.SupportedTELID_Enum.T311pro_ac) - MemMapPRO.Hfpro_Block2Sensor.GetDefaultMinimumAllowedTemperatureLimit(SupportedTELIDConstants.SupportedTELID_Enum.T311pro_ac)) / 2;
            }
            catch { }
        }
        private void DateTimeUpDown_SampleTime_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // On a non-LORREVEX computer, a time under two seconds is replaced with two seconds,
            // and the return ends this pass because the control now holds a new value.
            if (SampleTime.TotalSeconds < 2)
            {
                if (Platform.IsLORREVEXComputer)
                {
                    if (textBlock_Internal.Visibility != Visibility.Visible)
                        textBlock_Internal.Visibility = Visibility.Visible;
                }
                else
                {
                    SampleTime = TimeSpan.FromSeconds(2);
                    return;
                }
            }
            else
            {
                // At two seconds or more the note is hidden; the visibility is only assigned when
                // it differs.
                if (textBlock_Internal.Visibility != Visibility.Hidden)
                    textBlock_Internal.Visibility = Visibility.Hidden;
            }

            // Reached for short times on a LORREVEX computer, where a zero time is raised to the
            // one-second floor.
            if (SampleTime.TotalSeconds < 1)
            {
                SampleTime = TimeSpan.FromSeconds(1);
                return;
            }
        }
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // Each checkbox drives only its own spinner, whose enabled state mirrors the box's
            // current checked value.
            if (sender == checkBoxLimitMax)
                integerUpDown_Max.IsEnabled = (sender as CheckBox).IsChecked.Value;
            if (sender == checkBoxLimitMin)
                integerUpDown_Min.IsEnabled = (sender as CheckBox).IsChecked.Value;
        }
    }
}
