/*
 * Maps an integer spinner to a sample interval counted in whole minutes, in both directions,
 * through a TimeSpan.
 */
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using Xceed.Wpf.Toolkit;

namespace EldeNex.SensorParameterControls_WPF
{
	public partial class TELID352Control : UserControl
	{
		public TimeSpan SampleTime
		{
			get
			{
				return TimeSpan.FromMinutes(integerUpDown_SampleTime.Value.Value);
			}
			set
			{
				// The minutes are rounded half to even, so 30 seconds gives 0 and 90 seconds gives
				// 2.
				int? value2 = Convert.ToInt32(value.TotalMinutes);
				integerUpDown_SampleTime.Value = value2;
			}
		}

		public TELID352Control()
		{
			InitializeComponent();
		}
	}
}
