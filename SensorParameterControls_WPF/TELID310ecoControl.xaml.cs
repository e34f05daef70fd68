/*
 * Backs a WPF panel for editing sensor parameters: a sample time, optional minimum and maximum
 * temperature limits, and a compress band, each read from or written to a toolkit up-down control.
 * The constructor disables both limit inputs, labels the check boxes with the temperature unit and
 * sets the input ranges from the T311eco default limits. The limit and band setters then drop
 * values outside those ranges. Two event handlers keep the sample time at or above its floor and
 * tie each limit input's enabled state to its check box.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using TELIDProtocol.TELID.Helpers;
using caltatra.DevTools;

namespace EldeNex.SensorParameterControls_WPF
{
	/// <summary>
	/// Interaction logic for TELID310ecoControl.xaml
	/// </summary>
	public partial class TELID310ecoControl : System.Windows.Controls.UserControl
	{

		#region Properties
		/// <summary>
		/// Only the time-of-day part of the picker is used, and an empty picker reads as zero. The
		/// setter writes Hours, Minutes and Seconds onto a fixed date, so any days part of the span
		/// is dropped; for example, 1 day 0:01:30 is stored as 0:01:30.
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
                dateTimeUpDown_SampleTime.Value = new DateTime(2025, 4, 1, value.Hours, value.Minutes, value.Seconds);
			}
		}

        public Boolean LimitMinEnabled
        {
            get { 
				return checkBoxLimitMin.IsChecked.Value; 
            }
            set { 
				checkBoxLimitMin.IsChecked = value;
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
				// Values outside the range set in the constructor are ignored, and the previous
				// value stays in place.
				if ( (value >= integerUpDown_Min.Minimum) && (value <= integerUpDown_Min.Maximum)  )
				{
					integerUpDown_Min.Value = value;
				}
			}
        }
		public Boolean LimitMaxEnabled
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

		public Int16 LimitMax
		{
			get
			{
				return (Int16)integerUpDown_Max.Value.Value;
			}
			set
			{
				if ((value >= integerUpDown_Max.Minimum) && (value <= integerUpDown_Max.Maximum))
				{
					integerUpDown_Max.Value = value;
				}
			}
		}

        public Int32 CompressBand
        {
            get
            {
                // Gets a plain Int32 by turning the up-down's value into text and parsing it back.
                return Int32.Parse(integerUpDown_CompBand.Value.Value.ToString());
            }
            set
            {
				if ((value >= integerUpDown_CompBand.Minimum) && (value <= integerUpDown_CompBand.Maximum))
				{
					integerUpDown_CompBand.Value = value;
				}
			}
        }

        #endregion

		#region Constructors
		public TELID310ecoControl()
        {
            this.InitializeComponent();

            //Enable/Disable
            integerUpDown_Max.IsEnabled = false;
            integerUpDown_Min.IsEnabled = false;

            //CheckBox Labels with temperature unit
            try
            {
                // strFormat_Max and strFormat_Min are resource format strings filled with the
                // current temperature unit. If either lookup or format throws, the exception is
                // swallowed and the labels keep their XAML content.
                checkBoxLimitMax.Content = String.Format(FindResource("strFormat_Max").ToString(), TELIDProtocol.TELID.Helpers.Calculations.GetTempUnitString());
                checkBoxLimitMin.Content = String.Format(FindResource("strFormat_Min").ToString(), TELIDProtocol.TELID.Helpers.Calculations.GetTempUnitString());
            }
            catch
            {
            }

            // Both limit inputs share one range taken from the T311eco defaults. The compress band
            // maximum is half the span between those defaults, using integer division; for
            // example, limits of -40 and 125 give (125 - -40) / 2 = 82. If any call throws, the
            // ranges already set stay and the rest keep their XAML values.
            try
            {
                //Set Limits
                integerUpDown_Max.Minimum = (int)TELIDProtocol.TELID.MemMapPRO.Hfpro_Block2Sensor.GetDefaultMinimumAllowedTemperatureLimit(TELIDProtocol.SupportedTELIDConstants.SupportedTELID_Enum.T311eco);
                integerUpDown_Max.Maximum = (int)TELIDProtocol.TELID.MemMapPRO.Hfpro_Block2Sensor.GetDefaultMaximumAllowedTemperatureLimit(TELIDProtocol.SupportedTELIDConstants.SupportedTELID_Enum.T311eco);
                integerUpDown_Min.Minimum = (int)TELIDProtocol.TELID.MemMapPRO.Hfpro_Block2Sensor.GetDefaultMinimumAllowedTemperatureLimit(TELIDProtocol.SupportedTELIDConstants.SupportedTELID_Enum.T311eco);
                integerUpDown_Min.Maximum = (int)TELIDProtocol.TELID.MemMapPRO.Hfpro_Block2Sensor.GetDefaultMaximumAllowedTemperatureLimit(TELIDProtocol.SupportedTELIDConstants.SupportedTELID_Enum.T311eco);
                //Range for comp band
                integerUpDown_CompBand.Maximum = (int)(TELIDProtocol.TELID.MemMapPRO.Hfpro_Block2Sensor.GetDefaultMaximumAllowedTemperatureLimit(TELIDProtocol.SupportedTELIDConstants.SupportedTELID_Enum.T311eco)
                                                   - TELIDProtocol.TELID.MemMapPRO.Hfpro_Block2Sensor.GetDefaultMinimumAllowedTemperatureLimit(TELIDProtocol.SupportedTELIDConstants.SupportedTELID_Enum.T311eco)) / 2;
            }
            catch
            {
                //ignore
            }
        }
		#endregion

		/// <summary>
		/// Under 2 seconds, a true Platform.IsLORREVEXComputer keeps the value and shows
		/// textBlock_Internal; otherwise the value is raised to 2 seconds. From 2 seconds up, the
		/// text block is hidden again. The last check lifts anything under 1 second to 1 second, so
		/// with the flag set 0 s becomes 1 s while 1 s is kept.
		/// </summary>
		private void DateTimeUpDown_SampleTime_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
		{
			if(SampleTime.TotalSeconds < 2)
			{
				//Dev version is allowed to smaller sample time
				if(Platform.IsLORREVEXComputer)
				{
					if (textBlock_Internal.Visibility != Visibility.Visible)
						textBlock_Internal.Visibility = Visibility.Visible;
				}
				else
				{
					//don't allow any smaller sample time
					SampleTime = TimeSpan.FromSeconds(2);
				}
			}
			else
			{
				if (textBlock_Internal.Visibility != Visibility.Hidden)
					textBlock_Internal.Visibility = Visibility.Hidden;
			}
			if (SampleTime.TotalSeconds < 1)
			{
				SampleTime = TimeSpan.FromSeconds(1);
			}
		}

		/// <summary>
		/// The limit inputs start disabled in the constructor. This copies the sender check box's
		/// state onto its own up-down, and a sender that is neither check box changes nothing.
		/// </summary>
		private void CheckBox_Checked(object sender, RoutedEventArgs e)
		{
			if (sender == checkBoxLimitMax)
			{
				integerUpDown_Max.IsEnabled = ((CheckBox)sender).IsChecked.Value;
			}
			if (sender == checkBoxLimitMin)
			{
				integerUpDown_Min.IsEnabled = ((CheckBox)sender).IsChecked.Value;
			}
		}
	} //TELID310ecoControl
} //Namespace
