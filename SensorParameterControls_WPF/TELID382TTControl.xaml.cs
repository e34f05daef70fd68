/*
 * Edits the settings for an event-driven sensor. The event sample interval is held in a date-time
 * spinner, and the sample rate, bandwidth and range are each stored as the selected index of a
 * combo box. The interval handler applies a 10-second floor, or shows the textBlock_Internal
 * notice when Platform.IsLORREVEXComputer is true, and then a 1-second floor.
 */
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using caltatra.DevTools;
using Xceed.Wpf.Toolkit;

namespace EldeNex.SensorParameterControls_WPF
{
	public partial class TELID382TTControl : UserControl
	{
		public TimeSpan EventSampleTime
		{
			get
			{
				// An empty spinner gives zero; only hours, minutes and seconds are used.
				return new TimeSpan(dateTimeUpDown_EventSampleTime.Value.GetValueOrDefault().Hour, dateTimeUpDown_EventSampleTime.Value.GetValueOrDefault().Minute, dateTimeUpDown_EventSampleTime.Value.GetValueOrDefault().Second);
			}
			set
			{
				DateTime? value2 = new DateTime(2017, 1, 1, value.Hours, value.Minutes, value.Seconds);
				dateTimeUpDown_EventSampleTime.Value = value2;
			}
		}

		public int SampleRate
		{
			get
			{
				// The returned number is a list position, not a rate, so it depends on the order
				// of the combo box items.
				return comboBox_SampleRate.SelectedIndex;
			}
			set
			{
				comboBox_SampleRate.SelectedIndex = value;
			}
		}

		public byte Bandwith
		{
			get
			{
				// With nothing selected, the index is -1, and in the default unchecked context the
				// cast turns it into 255.
				return (byte)comboBox_Bandwidth.SelectedIndex;
			}
			set
			{
				comboBox_Bandwidth.SelectedIndex = value;
			}
		}

		public byte Range
		{
			get
			{
				return (byte)comboBox_Range.SelectedIndex;
			}
			set
			{
				comboBox_Range.SelectedIndex = value;
			}
		}

		public TELID382TTControl()
		{
			InitializeComponent();
		}

		private void dateTimeUpDown_EventSampleTime_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
		{
			// Unlike the other sample-time handlers, this one has no 255-minute upper cap.
			if (EventSampleTime.TotalSeconds < 10.0)
			{
				if (Platform.IsLORREVEXComputer)
				{
					if (textBlock_Internal.Visibility != Visibility.Visible)
					{
						textBlock_Internal.Visibility = Visibility.Visible;
					}
				}
				else
				{
					EventSampleTime = TimeSpan.FromSeconds(10.0);
				}
			}
			else if (textBlock_Internal.Visibility != Visibility.Collapsed)
			{
				textBlock_Internal.Visibility = Visibility.Collapsed;
			}
			// Only the flagged platform can get here with a value under 1 second.
			if (EventSampleTime.TotalSeconds < 1.0)
			{
				EventSampleTime = TimeSpan.FromSeconds(1.0);
			}
		}
	}
}
