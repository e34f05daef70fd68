/*
 * Shows a logged data set on a chart window and turns the visible chart range into a PDF report. A
 * caller passes a file name to the constructor, which fills the title, and calls SetGraph or
 * SetGraph_zoomed before the window loads so m_localContents is ready for Window_Loaded. Each
 * report button records the visible viewport corners in m_mins and m_maxs, may raise one static
 * report flag, shows a progress window and starts Thread_PDF on a separate STA thread. Thread_PDF
 * picks a free output name from m_filename and the raised flag, then hands the contents and
 * captured corners to TELIDReportPDF.SaveReport.
 */
using System.Collections.Generic;
using TELIDReport.Legend;
using TELIDReport.PDF;
using Microsoft.Research.DynamicDataDisplay;
using Microsoft.Research.DynamicDataDisplay.Charts;
using Microsoft.Win32;
using Microsoft.Research.DynamicDataDisplay.PointMarkers;
using System.IO;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using System.Windows;
using System;
using System.Windows.Controls;
using System.Windows.Input;
using System.Threading;
using static caltatra.DevTools.Folder;
using caltatra.DevTools;
using File = caltatra.DevTools.File;

namespace TELIDReport
{
	/// <summary>
	/// Interaction logic for GraphTestWindow.xaml
	/// </summary>
	public partial class GraphTestWindow : Window
	{
		/// <summary>
		/// Copy of the contents given to SetGraph, read later by Window_Loaded and Thread_PDF.
		/// </summary>
		private TELIDProtocol.TELIDLogContents m_localContents;
		private ReportProgressWindow m_dialogProgressbar;
		/// <summary>
		/// Set only by the file-name constructor; Thread_PDF needs it to contain a dot or
		/// Remove(-1) throws.
		/// </summary>
		private string m_filename;

		/// <summary>
		/// Visible chart corners captured on the UI thread before the report thread starts, so the
		/// thread never reads the viewport itself.
		/// </summary>
		private Point m_mins;
		private Point m_maxs;

		private double m_minValue;
		private double m_maxValue;

		/// <summary>
		/// Increments before choosing, so from the starting value -1 the calls give Red, Green,
		/// Blue, then Black for every call after that.
		/// </summary>
		private Color NextColor
		{
			get
			{
				m_colorPointer++;
				switch (m_colorPointer)
				{
					case 0:
						return Brushes.Red.Color;
					case 1:
						return Brushes.Green.Color;
					case 2:
						return Brushes.Blue.Color;
					default:
						return Brushes.Black.Color;
				}
			}
		}

		/// <summary>
		/// Reset to -1 before each legend is built so every legend starts at Red.
		/// </summary>
		private int m_colorPointer = -1;

		private ToolTip m_tt;

		private string APP_NAME = "TELID®Soft 5\\TELIDReport";

		public GraphTestWindow()
		{
			this.InitializeComponent();
		}

		public GraphTestWindow(string _filename)
		{
			this.InitializeComponent();
			m_filename = _filename;
			// With "ab_cdefg_1_2__3_4.x" the title becomes "SN: cdefg. Start Time: 1.2 3.4".
			this.Title = "SN: " + this.GetSerialNumberFromFileName(_filename) + ". Start Time: " + this.GetDateTimeFromFileName(_filename);
		}

		#region Private methods

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			this.SetCurves(this.plotter, m_localContents);
		}

		private void button_Selected_Click(object sender, RoutedEventArgs e)
		{
			// Captured before the thread starts because Thread_PDF reads these fields for the
			// report range.
			m_mins = plotter.Viewport.Visible.XMinYMin;
			m_maxs = plotter.Viewport.Visible.XMaxYMax;

			this.m_dialogProgressbar = new ReportProgressWindow();
			this.m_dialogProgressbar.Owner = this;
			this.m_dialogProgressbar.Show();

			Thread thread = new Thread(this.Thread_PDF);
			// STA apartment so WPF objects can be created on the report thread.
			thread.SetApartmentState(ApartmentState.STA);
			thread.Start();
		}

		private void button_A0_Click(object sender, RoutedEventArgs e)
		{
			m_mins = plotter.Viewport.Visible.XMinYMin;
			m_maxs = plotter.Viewport.Visible.XMaxYMax;

			this.m_dialogProgressbar = new ReportProgressWindow();
			this.m_dialogProgressbar.Owner = this;
			this.m_dialogProgressbar.Show();

			// Raising this flag makes Thread_PDF take the A0 branch, which is checked before F0
			// and F93.3.
			TELIDReportPDF.AddA0Value = true;

			Thread thread = new Thread(this.Thread_PDF);
			thread.SetApartmentState(ApartmentState.STA);
			thread.Start();
		}

		private void button_F0_Click(object sender, RoutedEventArgs e)
		{
			m_mins = plotter.Viewport.Visible.XMinYMin;
			m_maxs = plotter.Viewport.Visible.XMaxYMax;

			this.m_dialogProgressbar = new ReportProgressWindow();
			this.m_dialogProgressbar.Owner = this;
			this.m_dialogProgressbar.Show();

			TELIDReportPDF.AddF0Value = true;

			Thread thread = new Thread(this.Thread_PDF);
			thread.SetApartmentState(ApartmentState.STA);
			thread.Start();
		}

		private void button_F93_3_Click(object sender, RoutedEventArgs e)
		{
			m_mins = plotter.Viewport.Visible.XMinYMin;
			m_maxs = plotter.Viewport.Visible.XMaxYMax;

			this.m_dialogProgressbar = new ReportProgressWindow();
			this.m_dialogProgressbar.Owner = this;
			this.m_dialogProgressbar.Show();

			TELIDReportPDF.AddF933Value = true;

			Thread thread = new Thread(this.Thread_PDF);
			thread.SetApartmentState(ApartmentState.STA);
			thread.Start();
		}

		#endregion

		#region Public methods

		public void SetGraph_zoomed(TELIDProtocol.TELIDLogContents _contents, Point _mins, Point _maxs)
		{
			this.SetGraph(_contents);
			Rect r = new Rect(_mins, _maxs);
			// The two corners become the viewport domain, which bounds the chart to that range.
			plotter.Viewport.Domain = r;
		}

		public void SetGraph(TELIDProtocol.TELIDLogContents _logContents)
		{
			// Stores a new contents object built from the argument rather than the caller's
			// reference.
			m_localContents = new TELIDProtocol.TELIDLogContents(_logContents);

			switch (_logContents.T_LoggerType)
			{
				// These three logger types turn off the equivalent exposure time report group;
				// every other type turns it on.
				case "TELID® 322":
				case "TELID® 332":
				case "TELID® 382":
					this.groupBox_EquivExposTimesReport.IsEnabled = false;
					break;
				default:
					this.groupBox_EquivExposTimesReport.IsEnabled = true;
					break;
			}
		}

		public void SetCurves(ChartPlotter _plotter, TELIDProtocol.TELIDLogContents _logContents)
		{
		}

		#endregion

		#region Events

		private void line_MouseLeave(object sender, MouseEventArgs e)
		{
			if (m_tt != null)
				m_tt.IsOpen = false;
		}

		private void line_MouseMove(object sender, MouseEventArgs e)
		{
			// Converts the mouse position from screen pixels into data coordinates using the
			// plotter transform.
			double pointX = e.GetPosition(this.plotter).ScreenToViewport(this.plotter.Transform).X;
			double pointY = e.GetPosition(this.plotter).ScreenToViewport(this.plotter.Transform).Y;

			// Exact matches with the stored minimum or maximum value show no tooltip.
			if (pointY == m_minValue)
				return;
			if (pointY == m_maxValue)
				return;

			// The previous tooltip is closed before a new one is made, so only one stays open
			// while the mouse moves.
			if (m_tt != null)
				m_tt.IsOpen = false;

			m_tt = new ToolTip();
			// X is turned back into a date through the date axis; Y is rounded to two decimals.
			m_tt.Content = string.Format("Date: {0}\nValue: {1}", this.dateAxis.ConvertFromDouble(pointX), Math.Round(pointY, 2));
			m_tt.IsOpen = true;
		}

		#endregion

		#region Graph Drawing

		private void AddCurvesToLegend(int numAxis, string p)
		{
			switch (p)
			{
				case "TELID® 322":
				case "TELID® 382":
					// AccelX
					// AccelY
					// AccelZ
					m_colorPointer = -1;
					// Axis entries are added only when exactly three axes are given; other counts
					// add no entries for these types.
					if (numAxis == 3)
					{
						this.legendPanel.Children.Add(new LegendControl(0, this.NextColor, "x Axis"));
						this.legendPanel.Children.Add(new LegendControl(1, this.NextColor, "y Axis"));
						this.legendPanel.Children.Add(new LegendControl(2, this.NextColor, "z Axis"));
						
					}
					break;
				case "TELID® 332":
					m_colorPointer = -1;

					// Humidity
					this.legendPanel.Children.Add(new LegendControl(0, NextColor, "Humidity"));
					// With two or fewer axes the second entry is Input; with more, Temperature
					// comes second and Input third.
					if (numAxis <= 2)
					{
						// Antenna Temperature
						this.legendPanel.Children.Add(new LegendControl(1, NextColor, "Input"));
					}
					else
					{
						// Temperature
						this.legendPanel.Children.Add(new LegendControl(1, NextColor, "Temperature"));
						// Antenna Temperature
						this.legendPanel.Children.Add(new LegendControl(2, NextColor, "Input"));
					}
					break;
				default:
					m_colorPointer = -1;
					// Temperature
					this.legendPanel.Children.Add(new LegendControl(0, NextColor, "Temperature"));
					break;
			}
		}

		private void AddEventLineToLegend()
		{
			this.legendPanel.Children.Add(new LegendControl(0, Colors.Black, "Events"));
		}

		#endregion

		#region Auxiliar Methods

		public string SaveTempFile()
		{
			string filename = Path.GetTempPath() + Guid.NewGuid().ToString() + ".png";
			Size size = new Size(720, 350);

			// A WPF element can have only one parent, so the plotter is taken out of root before
			// it goes into the off-screen grid.
			this.root.Children.Remove(plotter);
			Grid g = new Grid();
			g.Children.Add(plotter);
			// Lays the plotter out at the image size so axes and curves are placed for 720 by 350
			// pixels.
			this.plotter.Measure(new Size(720, 350));
			this.plotter.Arrange(new Rect(0, 0, 720, 350));
			// perform load perform updates the axes
			this.plotter.PerformLoad();
			// Force Update Layout
			this.plotter.UpdateLayout();
			this.plotter.InvalidateVisual();
			


			// Renders at 96 DPI, where one device-independent unit equals one pixel, so the bitmap
			// is exactly 720 by 350.
			RenderTargetBitmap rtbOutput = new RenderTargetBitmap((int)size.Width, (int)size.Height, 96, 96, PixelFormats.Pbgra32);
			g.Measure(size);
			g.Arrange(new Rect(0, 0, size.Width, size.Height));
			rtbOutput.Render(g);

			PngBitmapEncoder encoder = new PngBitmapEncoder();
			encoder.Frames.Add(BitmapFrame.Create(rtbOutput));

			using (Stream stream = System.IO.File.Create(filename))
				encoder.Save(stream);
			
			// The plotter is taken back out of the grid and appended to root's children so the
			// window shows it again.
			g.Children.Remove(plotter);
			this.root.Children.Add(plotter);

			return filename;
		}

		private string GetCurveType(string _unit)
		{
			string retString;
			// "g" maps to Acceleration, "%" to Humidity; anything else, null included, maps to
			// Temperature.
			switch (_unit)
			{
				case "g":
					retString = "Acceleration";
					break;
				case "%":
					retString = "Humidity";
					break;
				default:
					retString = "Temperature";
					break;
			}
			return retString;
		}

		#endregion

		#region Get Info From File

		private string GetSerialNumberFromFileName(string _filename)
		{
			// Cuts at the first dot and throws if the name has none.
			int dotIndex = _filename.IndexOf(".");
			string noExtFilename = _filename.Remove(dotIndex);
			// The search starts at index 6: for "ab_cdefg_1_2__3_4" the underscore at 8 is found
			// and the text is cut to "ab_cdefg_".
			int lastIndex = noExtFilename.IndexOf("_", 6) + 1;

			noExtFilename = noExtFilename.Remove(lastIndex);
			// Drops everything up to the first underscore, then the trailing underscore:
			// "ab_cdefg_" gives "cdefg".
			int startIndex = noExtFilename.IndexOf("_") + 1;
			noExtFilename = noExtFilename.Substring(startIndex);
			noExtFilename = noExtFilename.Remove(noExtFilename.Length - 1);
			lastIndex = noExtFilename.LastIndexOf("_");

			if (lastIndex != -1)
				noExtFilename.Remove(lastIndex);

			return noExtFilename;
		}

		private string GetDateTimeFromFileName(string _filename)
		{
			int dotIndex = _filename.IndexOf(".");
			string noExtFilename = _filename.Remove(dotIndex);
			// Same start point as the serial number search; for "ab_cdefg_1_2__3_4" the rest is
			// "1_2__3_4".
			int startIndex = noExtFilename.IndexOf("_", 6) + 1;

			noExtFilename = noExtFilename.Substring(startIndex);

			// Double underscores become a space first, then single ones become dots, so "1_2__3_4"
			// gives "1.2 3.4".
			return noExtFilename.Replace("__", " ").Replace("_", ".");
		}

		#endregion

		#region Graph Evaluators

		public DateTime GetTimeFromDouble(double _value)
		{
			return this.dateAxis.ConvertFromDouble(_value);
		}

		#endregion

		#region Threads

		private void Thread_PDF()
		{
			string filename;
			// Unlike the title parsing this cuts at the last dot, so "a.b.csv" keeps the base
			// "a.b".
			int dotIndex = m_filename.LastIndexOf(".");

			filename = m_filename.Remove(dotIndex);

			try
			{
				// The flags are tested in order A0, F0, F93.3; with none raised the Selected
				// report is made.
				if (TELIDReportPDF.AddA0Value)
				{
					// If "Report_A0.pdf" already exists the loop tries "Report_A0 (0).pdf",
					// "Report_A0 (1).pdf" and so on, stopping at the first free name.
					if (File.Exists(SpecialFolders.getCaltatraDocumentsFolder(APP_NAME) + filename + "_A0.pdf"))
					{
						for (int i = 0; i < int.MaxValue; i++)
						{
							// Rebuilt from m_filename each pass because filename is overwritten on
							// every try.
							filename = string.Format("{0}{1} ({2}){3}", m_filename.Remove(dotIndex), "_A0", i, ".pdf");
							if (!File.Exists(SpecialFolders.getCaltatraDocumentsFolder(APP_NAME) + filename))
							{
								break;
							}
						}
					}
					else
					{
						filename += "_A0.pdf";
					}
					// Do the work with A0

					// Selected Report
					TELIDReportPDF.SaveReport(
						m_localContents,
						SpecialFolders.getCaltatraDocumentsFolder(APP_NAME) + filename,
						m_mins,
						m_maxs);

				}
				else if (TELIDReportPDF.AddF0Value)
				{
					if (File.Exists(SpecialFolders.getCaltatraDocumentsFolder(APP_NAME) + filename + "_F0.pdf"))
					{
						for (int i = 0; i < int.MaxValue; i++)
						{
							filename = string.Format("{0}{1} ({2}){3}", m_filename.Remove(dotIndex), "_F0", i, ".pdf");
							if (!File.Exists(SpecialFolders.getCaltatraDocumentsFolder(APP_NAME) + filename))
							{
								break;
							}
						}
					}
					else
					{
						filename += "_F0.pdf";
					}

					// Do the work with F0

					// Selected Report
					TELIDReportPDF.SaveReport(
						m_localContents,
						SpecialFolders.getCaltatraDocumentsFolder(APP_NAME) + filename,
						m_mins,
						m_maxs);
				}
				else if (TELIDReportPDF.AddF933Value)
				{
					if (File.Exists(SpecialFolders.getCaltatraDocumentsFolder(APP_NAME) + filename + "_F93.3.pdf"))
					{
						for (int i = 0; i < int.MaxValue; i++)
						{
							filename = string.Format("{0}{1} ({2}){3}", m_filename.Remove(dotIndex), "_F93.3", i, ".pdf");
							if (!File.Exists(SpecialFolders.getCaltatraDocumentsFolder(APP_NAME) + filename))
							{
								break;
							}
						}
					}
					else
					{
						filename += "_F93.3.pdf";
					}

					// Do the work with F933
					TELIDReportPDF.SaveReport(
						m_localContents,
						SpecialFolders.getCaltatraDocumentsFolder(APP_NAME) + filename,
						m_mins,
						m_maxs);
				}
				else
				{
					if (File.Exists(SpecialFolders.getCaltatraDocumentsFolder(APP_NAME) + filename + "_Selected.pdf"))
					{
						for (int i = 0; i < int.MaxValue; i++)
						{
							filename = string.Format("{0}{1} ({2}){3}", m_filename.Remove(dotIndex), "_Selected", i, ".pdf");
							if (!File.Exists(SpecialFolders.getCaltatraDocumentsFolder(APP_NAME) + filename))
							{
								break;
							}
						}
					}
					else
					{
						filename += "_Selected.pdf";
					}

					// Do the work with Selected

					// Selected Report
					TELIDReportPDF.SaveReport(
						m_localContents,
						SpecialFolders.getCaltatraDocumentsFolder(APP_NAME) + filename,
						m_mins,
						m_maxs);
				}
			}
			catch (Exception e)
			{
				// Any exception from naming or saving ends the thread with a warning box holding
				// its message.
				MessageBox.Show(e.Message, "GENERATE PDF ERROR", MessageBoxButton.OK, MessageBoxImage.Warning);
			}
		}

		#endregion
	}

	/// <summary>
	/// Pairs a time with a count; the default constructor uses midnight of the current day and
	/// zero.
	/// </summary>
	public class RepeatedEvent
	{
		public DateTime LogTime;
		public UInt32 Counter;

		public RepeatedEvent()
		{
			LogTime = DateTime.Today;
			Counter = 0;
		}

		public RepeatedEvent(DateTime _time, uint _count)
		{
			LogTime = _time;
			Counter = _count;
		}
	}
}
