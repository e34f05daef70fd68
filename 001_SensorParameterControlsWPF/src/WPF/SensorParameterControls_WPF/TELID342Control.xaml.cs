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
	public class TELID342Control : UserControl, IComponentConnector
	{
		internal GroupBox groupBox_312Params;

		internal IntegerUpDown integerUpDown_SampleTime;

		private bool _contentLoaded;

		public TimeSpan SampleTime
		{
			get
			{
				return TimeSpan.FromMinutes(integerUpDown_SampleTime.Value.Value);
			}
			set
			{
				int? value2 = Convert.ToInt32(value.TotalMinutes);
				integerUpDown_SampleTime.Value = value2;
			}
		}

		public TELID342Control()
		{
			InitializeComponent();
		}

		[DebuggerNonUserCode]
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		public void InitializeComponent()
		{
			if (!_contentLoaded)
			{
				_contentLoaded = true;
				Uri resourceLocator = new Uri("/SensorParameterControls_WPF;component/telid342control.xaml", UriKind.Relative);
				Application.LoadComponent(this, resourceLocator);
			}
		}

		[DebuggerNonUserCode]
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		[EditorBrowsable(EditorBrowsableState.Never)]
		void IComponentConnector.Connect(int connectionId, object target)
		{
			switch (connectionId)
			{
			case 1:
				groupBox_312Params = (GroupBox)target;
				break;
			case 2:
				integerUpDown_SampleTime = (IntegerUpDown)target;
				break;
			default:
				_contentLoaded = true;
				break;
			}
		}
	}
}
