/*
 * Backs a WPF panel for a sample time and a pair of temperature limits, each read from or written
 * to a toolkit up-down control. The constructor hides textBlock_Internal, labels the limit titles
 * with the temperature unit and takes both limit ranges from TELID310ac_Parameters. The
 * value-changed handler clamps the sample time between 10 seconds and 255 minutes. When
 * Platform.IsLORREVEXComputer is true, the lower bound is 1 second instead.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using TELIDProtocol.TELID.Helpers;
using caltatra.DevTools;

namespace EldeNex.SensorParameterControls_WPF
{
	public partial class TELID314Control : UserControl
	{

		#region Properties
		/// <summary>
		/// An empty picker reads as zero. The setter keeps only Hours, Minutes and Seconds on a
		/// fixed date, so any days part is dropped.
		/// </summary>
		public TimeSpan SampleTime
		{
			get
			{
				DateTime TheTime = dateTimeUpDown_SampleTime.Value.GetValueOrDefault();
                return new TimeSpan(TheTime.Hour, TheTime.Minute, TheTime.Second);
            }
			set
			{
				dateTimeUpDown_SampleTime.Value = new DateTime(2013, 2, 1, value.Hours, value.Minutes, value.Seconds);
            }
		}
		public Int16 LimitMax
		{
			get
			{
				return (Int16)integerUpDown_Max.Value.Value;
			}
			set
			{
				// No range check is made here; the value goes straight to the up-down.
				integerUpDown_Max.Value = value;
			}
		}

		public Int16 LimitMin
		{
			get
			{
				return (Int16)integerUpDown_Min.Value.Value;
			}
			set
			{
				integerUpDown_Min.Value = value;
			}
		}

        #endregion

		#region Constructors
		public TELID314Control()
		{
			this.InitializeComponent();

			textBlock_Internal.Visibility = Visibility.Hidden;

			//Label Texts with temperature unit
            try
            {
                textBlock_TitleLimitMax.Text = String.Format(FindResource("strFormat_Max").ToString(), TELIDProtocol.TELID.Helpers.Calculations.GetTempUnitString());
                textBlock_TitleLimitMin.Text = String.Format(FindResource("strFormat_Min").ToString(), TELIDProtocol.TELID.Helpers.Calculations.GetTempUnitString());
            }
            catch { }

            // Both limit inputs get the same bounds. If a call throws, the bounds set before it
            // stay and the rest keep their XAML values.
            try
			{
				//Set Limits
				integerUpDown_Max.Minimum = (int)TELIDProtocol.TELIDSensor.TELID310ac_Parameters.GetMinimumAllowedTemperature();
				integerUpDown_Max.Maximum = (int)TELIDProtocol.TELIDSensor.TELID310ac_Parameters.GetMaximumAllowedTemperature();
				integerUpDown_Min.Minimum = (int)TELIDProtocol.TELIDSensor.TELID310ac_Parameters.GetMinimumAllowedTemperature();
				integerUpDown_Min.Maximum = (int)TELIDProtocol.TELIDSensor.TELID310ac_Parameters.GetMaximumAllowedTemperature();
			}
			catch
			{
			}
		}
		#endregion

		/// <summary>
		/// Below 10 seconds, the flag decides whether the value is kept (with textBlock_Internal
		/// shown) or raised to 10 seconds. The 1 second floor then applies in either case. The 255
		/// minute cap trims larger values; for example, 5 hours (300 minutes) becomes 4:15:00.
		/// </summary>
		private void dateTimeUpDown_SampleTime_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
		{
			if (SampleTime.TotalSeconds < 10)
			{
				//Dev version is allowed to smaller sample time
                if (Platform.IsLORREVEXComputer)
				{
					//Dev Computer
					if (textBlock_Internal.Visibility != Visibility.Visible)
						textBlock_Internal.Visibility = Visibility.Visible;
				}
				else
				{
					//don't allow any smaller sample time
					SampleTime = TimeSpan.FromSeconds(10);
				}
			}
			else
			{
				if (textBlock_Internal.Visibility != Visibility.Hidden)
					textBlock_Internal.Visibility = Visibility.Hidden;
			}
			if(SampleTime.TotalSeconds < 1)
			{
				SampleTime = TimeSpan.FromSeconds(1);
			}
			if(SampleTime.TotalMinutes > 255)
			{
				SampleTime = TimeSpan.FromMinutes(255);
			}
		}

		} //TELID314Control
} //Namespace
