/*
 * Edits the settings for a pressure sensor: a sample interval held in a date-time spinner,
 * optional minimum and maximum limits, and a compression band. The minimum and maximum spinners
 * stay disabled until their check boxes turn them on. The constructor formats labels with the
 * current pressure unit and sets spinner bounds from the allowed pressure range. The limit and
 * band setters test values against those bounds, so the bounds must be set before the setters are
 * used. The sample-time handler enforces a 2-second floor.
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
using TELIDProtocol.TELID.Helpers;
using TELIDProtocol.TELIDSensor;
using Xceed.Wpf.Toolkit;

namespace EldeNex.SensorParameterControls_WPF
{
	public partial class TELID343_02Control : UserControl
	{
		public TimeSpan SampleTime
		{
			get
			{
				// An empty spinner yields zero, which the change handler then raises.
				if (!dateTimeUpDown_SampleTime.Value.HasValue)
				{
					return TimeSpan.Zero;
				}
				return new TimeSpan(dateTimeUpDown_SampleTime.Value.Value.Hour, dateTimeUpDown_SampleTime.Value.Value.Minute, dateTimeUpDown_SampleTime.Value.Value.Second);
			}
			set
			{
				DateTime? value2 = new DateTime(2017, 1, 1, value.Hours, value.Minutes, value.Seconds);
				dateTimeUpDown_SampleTime.Value = value2;
			}
		}

		public bool LimitMinEnabled
		{
			get
			{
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
				return integerUpDown_Min.Value.Value;
			}
			set
			{
				// A value outside the spinner's range is ignored, and the previous value stays.
				if (value >= integerUpDown_Min.Minimum && value <= integerUpDown_Min.Maximum)
				{
					integerUpDown_Min.Value = value;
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
				return integerUpDown_Max.Value.Value;
			}
			set
			{
				if (value >= integerUpDown_Max.Minimum && value <= integerUpDown_Max.Maximum)
				{
					integerUpDown_Max.Value = value;
				}
			}
		}

		public int CompressBand
		{
			get
			{
				return integerUpDown_CompBand.Value.Value;
			}
			set
			{
				if (value >= integerUpDown_CompBand.Minimum && value <= integerUpDown_CompBand.Maximum)
				{
					integerUpDown_CompBand.Value = value;
				}
			}
		}

		public TELID343_02Control()
		{
			InitializeComponent();
			// These stay disabled until CheckBox_Checked enables them from the check box state.
			integerUpDown_Max.IsEnabled = false;
			integerUpDown_Min.IsEnabled = false;
			// If a resource is missing or formatting fails, the labels keep their XAML text.
			try
			{
				checkBoxLimitMax.Content = string.Format(FindResource("strFormat_Max").ToString(), Calculations.GetPressureUnitString());
				checkBoxLimitMin.Content = string.Format(FindResource("strFormat_Min").ToString(), Calculations.GetPressureUnitString());
				textBlock_CompressTitle.Text = string.Format(FindResource("strFormat_CompressSpan").ToString(), Calculations.GetPressureUnitString());
			}
			catch
			{
			}
			try
			{
				// The double results are cast by truncation toward zero.
				integerUpDown_Max.Minimum = (int)TELID343_02_Parameters.GetMinimumAllowedPressure(null);
				integerUpDown_Max.Maximum = (int)TELID343_02_Parameters.GetMaximumAllowedPressure(null);
				integerUpDown_Min.Minimum = (int)TELID343_02_Parameters.GetMinimumAllowedPressure(null);
				integerUpDown_Min.Maximum = (int)TELID343_02_Parameters.GetMaximumAllowedPressure(null);
				// The band may span at most half the allowed range. For example, an allowed range
				// of 0 to 1000 gives a maximum of 500.
				integerUpDown_CompBand.Maximum = (int)((TELID343_02_Parameters.GetMaximumAllowedPressure(null) - TELID343_02_Parameters.GetMinimumAllowedPressure(null)) / 2.0);
			}
			catch
			{
			}
		}

		/// <summary>
		/// The floor is 2 seconds, and the notice is set to Hidden rather than Collapsed, so it
		/// keeps its layout space. There is no upper cap.
		/// </summary>
		private void DateTimeUpDown_SampleTime_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
		{
			if (SampleTime.TotalSeconds < 2.0)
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
					SampleTime = TimeSpan.FromSeconds(2.0);
				}
			}
			else if (textBlock_Internal.Visibility != Visibility.Hidden)
			{
				textBlock_Internal.Visibility = Visibility.Hidden;
			}
			// Only on the flagged platform can a value below 1 second reach this point.
			if (SampleTime.TotalSeconds < 1.0)
			{
				SampleTime = TimeSpan.FromSeconds(1.0);
			}
		}

		/// <summary>
		/// The enabled state is copied from IsChecked, so the same handler also fits an unchecked
		/// event.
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
