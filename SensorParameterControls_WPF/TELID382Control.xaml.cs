/*
 * A WPF user control that exposes sensor settings as properties backed by its own controls: an
 * event sample time held in a date-time spinner, and three settings held as combo box selected
 * indices. When the spinner changes, its handler enforces a lower bound on that time and shows or
 * hides a notice text block.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace EldeNex.SensorParameterControls_WPF
{
    /// <summary>
    /// Interaktionslogik für TELID382Control.xaml
    /// </summary>
    public partial class TELID382Control : UserControl
    {
        public TimeSpan EventSampleTime
        {
            // Only the time of day is read and the date is ignored, so an empty spinner yields
            // zero seconds.
            get { return new TimeSpan(dateTimeUpDown_EventSampleTime.Value.GetValueOrDefault().Hour, (dateTimeUpDown_EventSampleTime.Value.GetValueOrDefault()).Minute, (dateTimeUpDown_EventSampleTime.Value.GetValueOrDefault()).Second); }
            // Only hours, minutes and seconds are kept, so days in the span are dropped.
            set { dateTimeUpDown_EventSampleTime.Value = new DateTime(2017, 01, 01, value.Hours, value.Minutes, value.Seconds); }
        }

        public int SampleRate
        {
            // This is the raw selected index, so -1 means nothing is selected.
            get { return comboBox_SampleRate.SelectedIndex; }
            set { comboBox_SampleRate.SelectedIndex = value; }
        }

        public byte Bandwith
        {
            get { return (byte)comboBox_Bandwidth.SelectedIndex; }
            set { comboBox_Bandwidth.SelectedIndex = value; }
        }

        public byte Range
        {
            get { return (byte)comboBox_Range.SelectedIndex; }
            set { comboBox_Range.SelectedIndex = value; }
        }

        public TELID382Control()
        {
            InitializeComponent();
        }

        private void dateTimeUpDown_EventSampleTime_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Below 10 seconds, the value is kept and the notice shown only when the platform flag
            // is true; otherwise it is raised to 10 seconds.
            if (EventSampleTime.TotalSeconds < 10)
            {
                if (caltatra.DevTools.Platform.IsLORREVEXComputer)
                {
                    if (textBlock_Internal.Visibility != Visibility.Visible)
                    {
                        textBlock_Internal.Visibility = Visibility.Visible;
                    }
                }
                else
                {
                    EventSampleTime = TimeSpan.FromSeconds(10.0);
                    return;
                }
            }
            else if (textBlock_Internal.Visibility != Visibility.Collapsed)
            {
                textBlock_Internal.Visibility = Visibility.Collapsed;
            }
            // Even where shorter times are allowed, the floor is one second, so 0 seconds becomes
            // 1 second.
            if (EventSampleTime.TotalSeconds < 1)
            {
                EventSampleTime = TimeSpan.FromSeconds(1.0);
            }
        }
    }
}
