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
	public class TELID343_02Control : UserControl, IComponentConnector
	{
		internal GroupBox groupBox_343_02Params;

		internal ColumnDefinition colDefLimits;

		internal TextBlock textBlock_TitleSampleTime;

		internal TextBlock textBlock_Internal;

		internal DateTimeUpDown dateTimeUpDown_SampleTime;

		internal RowDefinition rowDef_CompressBand1;

		internal RowDefinition rowDef_CompressBand2;

		internal CheckBox checkBoxLimitMax;

		internal IntegerUpDown integerUpDown_Max;

		internal CheckBox checkBoxLimitMin;

		internal IntegerUpDown integerUpDown_Min;

		internal TextBlock textBlock_CompressTitle;

		internal IntegerUpDown integerUpDown_CompBand;

		private bool _contentLoaded;

		public TimeSpan SampleTime
		{
			get
			{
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
			integerUpDown_Max.IsEnabled = false;
			integerUpDown_Min.IsEnabled = false;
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
				integerUpDown_Max.Minimum = (int)TELID343_02_Parameters.GetMinimumAllowedPressure(null);
				integerUpDown_Max.Maximum = (int)TELID343_02_Parameters.GetMaximumAllowedPressure(null);
				integerUpDown_Min.Minimum = (int)TELID343_02_Parameters.GetMinimumAllowedPressure(null);
				integerUpDown_Min.Maximum = (int)TELID343_02_Parameters.GetMaximumAllowedPressure(null);
				integerUpDown_CompBand.Maximum = (int)((TELID343_02_Parameters.GetMaximumAllowedPressure(null) - TELID343_02_Parameters.GetMinimumAllowedPressure(null)) / 2.0);
			}
			catch
			{
			}
		}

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
			if (SampleTime.TotalSeconds < 1.0)
			{
				SampleTime = TimeSpan.FromSeconds(1.0);
			}
		}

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

		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		[DebuggerNonUserCode]
		public void InitializeComponent()
		{
			if (!_contentLoaded)
			{
				_contentLoaded = true;
				Uri resourceLocator = new Uri("/SensorParameterControls_WPF;component/telid343_02control.xaml", UriKind.Relative);
				Application.LoadComponent(this, resourceLocator);
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		[DebuggerNonUserCode]
		void IComponentConnector.Connect(int connectionId, object target)
		{
			switch (connectionId)
			{
			case 1:
				groupBox_343_02Params = (GroupBox)target;
				break;
			case 2:
				colDefLimits = (ColumnDefinition)target;
				break;
			case 3:
				textBlock_TitleSampleTime = (TextBlock)target;
				break;
			case 4:
				textBlock_Internal = (TextBlock)target;
				break;
			case 5:
				dateTimeUpDown_SampleTime = (DateTimeUpDown)target;
				dateTimeUpDown_SampleTime.ValueChanged += DateTimeUpDown_SampleTime_ValueChanged;
				break;
			case 6:
				rowDef_CompressBand1 = (RowDefinition)target;
				break;
			case 7:
				rowDef_CompressBand2 = (RowDefinition)target;
				break;
			case 8:
				checkBoxLimitMax = (CheckBox)target;
				checkBoxLimitMax.Checked += CheckBox_Checked;
				checkBoxLimitMax.Unchecked += CheckBox_Checked;
				break;
			case 9:
				integerUpDown_Max = (IntegerUpDown)target;
				break;
			case 10:
				checkBoxLimitMin = (CheckBox)target;
				checkBoxLimitMin.Checked += CheckBox_Checked;
				checkBoxLimitMin.Unchecked += CheckBox_Checked;
				break;
			case 11:
				integerUpDown_Min = (IntegerUpDown)target;
				break;
			case 12:
				textBlock_CompressTitle = (TextBlock)target;
				break;
			case 13:
				integerUpDown_CompBand = (IntegerUpDown)target;
				break;
			default:
				_contentLoaded = true;
				break;
			}
		}
	}
}
