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
	public class TELID382TTControl : UserControl, IComponentConnector
	{
		internal GroupBox groupBox_382Parameters;

		internal GroupBox groupBox_EventSampleTime;

		internal TextBlock textBlock_Internal;

		internal DateTimeUpDown dateTimeUpDown_EventSampleTime;

		internal GroupBox groupBox_SampleRate;

		internal ComboBox comboBox_SampleRate;

		internal GroupBox groupBox_Range;

		internal ComboBox comboBox_Range;

		internal GroupBox groupBox_Bandwidth;

		internal ComboBox comboBox_Bandwidth;

		private bool _contentLoaded;

		public TimeSpan EventSampleTime
		{
			get
			{
				return new TimeSpan(dateTimeUpDown_EventSampleTime.Value.Value.Hour, dateTimeUpDown_EventSampleTime.Value.Value.Minute, dateTimeUpDown_EventSampleTime.Value.Value.Second);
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
			if (EventSampleTime.TotalSeconds < 1.0)
			{
				EventSampleTime = TimeSpan.FromSeconds(1.0);
			}
		}

		[DebuggerNonUserCode]
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		public void InitializeComponent()
		{
			if (!_contentLoaded)
			{
				_contentLoaded = true;
				Uri uriResource = new Uri("/SensorParameterControls_WPF;component/telid382ttcontrol.xaml", UriKind.Relative);
				Application.LoadComponent(this, uriResource);
			}
		}

		[DebuggerNonUserCode]
		[EditorBrowsable(EditorBrowsableState.Never)]
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		void IComponentConnector.Connect(int connectionId, object target)
		{
			switch (connectionId)
			{
			case 1:
				groupBox_382Parameters = (GroupBox)target;
				break;
			case 2:
				groupBox_EventSampleTime = (GroupBox)target;
				break;
			case 3:
				textBlock_Internal = (TextBlock)target;
				break;
			case 4:
				dateTimeUpDown_EventSampleTime = (DateTimeUpDown)target;
				dateTimeUpDown_EventSampleTime.ValueChanged += dateTimeUpDown_EventSampleTime_ValueChanged;
				break;
			case 5:
				groupBox_SampleRate = (GroupBox)target;
				break;
			case 6:
				comboBox_SampleRate = (ComboBox)target;
				break;
			case 7:
				groupBox_Range = (GroupBox)target;
				break;
			case 8:
				comboBox_Range = (ComboBox)target;
				break;
			case 9:
				groupBox_Bandwidth = (GroupBox)target;
				break;
			case 10:
				comboBox_Bandwidth = (ComboBox)target;
				break;
			default:
				_contentLoaded = true;
				break;
			}
		}
	}
}
