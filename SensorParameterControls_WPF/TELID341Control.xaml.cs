/*
 * Holds a sample interval in a date-time spinner and reads back only its hours, minutes and
 * seconds as a TimeSpan. When the spinner changes, the handler checks the value against limits.
 * Below 10 seconds it either shows the textBlock_Internal notice when Platform.IsLORREVEXComputer
 * is true, or raises the value to 10 seconds. It then clamps the value to between 1 second and 255
 * minutes.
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
	public partial class TELID341Control : UserControl
	{
		public TimeSpan SampleTime
		{
			get
			{
				// An empty spinner reads as zero, since the default DateTime has the time
				// 00:00:00.
				return new TimeSpan(dateTimeUpDown_SampleTime.Value.GetValueOrDefault().Hour, dateTimeUpDown_SampleTime.Value.GetValueOrDefault().Minute, dateTimeUpDown_SampleTime.Value.GetValueOrDefault().Second);
			}
			set
			{
				// The date is fixed and never read back; TimeSpan days and milliseconds are
				// dropped.
				DateTime? value2 = new DateTime(2013, 2, 1, value.Hours, value.Minutes, value.Seconds);
				dateTimeUpDown_SampleTime.Value = value2;
			}
		}

		public TELID341Control()
		{
			InitializeComponent();
			textBlock_Internal.Visibility = Visibility.Collapsed;
		}

		private void dateTimeUpDown_SampleTime_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
		{
			if (SampleTime.TotalSeconds < 10.0)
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
					SampleTime = TimeSpan.FromSeconds(10.0);
				}
			}
			else if (textBlock_Internal.Visibility != Visibility.Collapsed)
			{
				textBlock_Internal.Visibility = Visibility.Collapsed;
			}
			// Only values on the flagged platform can still be under 1 second here, because
			// elsewhere they were already raised to 10.
			if (SampleTime.TotalSeconds < 1.0)
			{
				SampleTime = TimeSpan.FromSeconds(1.0);
			}
			else if (SampleTime.TotalMinutes > 255.0)
			{
				SampleTime = TimeSpan.FromMinutes(255.0);
			}
		}
	}
}
