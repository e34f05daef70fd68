/*
 * Shows the datasets of one log file as time charts on a DynamicDataDisplay plotter and starts PDF
 * report generation from the current view. A caller first passes the contents to SetLogContents,
 * which copies them and reads optional max/min limits from the sensor parameters. When the window
 * loads, the dataset combo box is filled, and each selection calls SetCurves. SetCurves turns
 * headers into per-series point lists with GetValues and draws event lines, data curves, limit
 * lines and the legend, recording every graph so legend checkboxes can later hide curves and
 * rescale the axis through UpdateLines. The report buttons set a static flag on TELIDReportPDF,
 * take a snapshot of the visible viewport and run the report on a separate STA thread, while
 * SaveTempFile renders the plotter off-screen to a PNG.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

using Microsoft.Research.DynamicDataDisplay;
using Microsoft.Research.DynamicDataDisplay.DataSources;
using Microsoft.Research.DynamicDataDisplay.PointMarkers;
using Microsoft.Research.DynamicDataDisplay.Charts;

using GlobalSettings;
using TELIDProtocol;
using TELIDProtocol.TELID.DataStructures;
using TELIDReport.PDF;
using TELIDReport.Legend;
using caltatra.DevTools;
using File = caltatra.DevTools.File;

namespace TELIDReport
{
	/// <summary>
	/// Interaktionslogik für GraphWindow.xaml
	/// </summary>
	public partial class GraphWindow : Window
	{
#region Private Members
		/// <summary>
		/// Header data formats at or above this value are handled as security events: they get
		/// their own event line and markers, and GetValues creates no curve points for them.
		/// </summary>
		private const byte DATAFORMAT_SECURITYEVENT = 240;

		/// <summary>
		/// Private copy of the contents set by SetLogContents. It must be set before the window
		/// loads, since Window_Loaded and the selection handler read it, and the report thread
		/// passes it to TELIDReportPDF.
		/// </summary>
		private TELIDLogContents m_localContents;
		/// <summary>
		/// double.MaxValue and double.MinValue act as 'no limit' values. SetLogContents replaces
		/// them from the sensor parameters and nothing here resets them, so a limit read earlier
		/// stays if later contents lack it.
		/// </summary>
		private double m_LimitMax = double.MaxValue;
		private double m_LimitMin = double.MinValue;

		/// <summary>
		/// One entry per plotted series index, plus one per limit line. Each entry gathers that
		/// series' LineGraph from every dataset shown, with the value range and visibility flag
		/// that UpdateLines uses.
		/// </summary>
		private readonly List<LineGraphData> m_lineGraphData = new List<LineGraphData>();

		/// <summary>
		/// Holds the event series in fixed slots: [0] the vertical lines and [1] the markers for
		/// every non-security header, plus [2] and [3] for security headers when any exist.
		/// current_min and current_max remember the levels those points were drawn at.
		/// </summary>
		private readonly EventLineValues m_eventLineMarkersData = new EventLineValues();
		/// <summary>
		/// Holds the last series of each dataset for the one logger type that SetCurves treats as a
		/// state curve, together with the levels it was stretched to, so that UpdateLines can
		/// rescale it.
		/// </summary>
		private readonly EventLineValues m_eventLinesData = new EventLineValues();

		/// <summary>
		/// Every event and security-event graph added to the plotter. Entries are only ever
		/// appended, so the removal loops check plotter membership first.
		/// </summary>
		private readonly List<LineGraph> m_eventLineGraphs = new List<Microsoft.Research.DynamicDataDisplay.LineGraph>();
		private readonly List<MarkerPointsGraph> m_eventLineMarkers = new List<Microsoft.Research.DynamicDataDisplay.MarkerPointsGraph>();

		/// <summary>
		/// Visible viewport corners, captured on the UI thread in StartSelectedSamplesReport and
		/// read later by the report thread.
		/// </summary>
		private System.Windows.Point m_mins;
		private System.Windows.Point m_maxs;
		private readonly ToolTip m_ToolTip;

		/// <summary>
		/// Number of plotter children present before any curve is added, captured in Window_Loaded.
		/// SetCurves trims the children back down to this count.
		/// </summary>
		private int m_PlotterStartupChildrenNum;

		private ReportProgressWindow m_dialogProgressbar;

		private readonly string m_filename;
		private readonly LogSettings m_LogSettings;

		/// <summary>
		/// Index of the last color handed out. -1 makes the next NextColor call return the first
		/// color. Callers reset it so that curve colors and legend colors line up.
		/// </summary>
		private int m_colorPointer = -1;

		/// <summary>
		/// Advances m_colorPointer on each read and maps 0 to 4 to five fixed colors; a sixth or
		/// later read before a reset returns black. Example: after a reset, three reads give dark
		/// green, steel blue and plum.
		/// </summary>
		private Color NextColor
		{
			get
			{
				m_colorPointer++;
				switch (m_colorPointer)
				{
					case 0:
						return Brushes.DarkGreen.Color;
					case 1:
						return Brushes.SteelBlue.Color;
					case 2:
						return Brushes.Plum.Color;
					case 3:
						return Brushes.Firebrick.Color;
					case 4:
						return Brushes.SandyBrown.Color;
					default:
						return Brushes.Black.Color;
				}
			}
		}
#endregion
		
#region Constructor
		/// <summary>
		/// Only loads the XAML. Limits, file name and settings stay at their defaults.
		/// </summary>
		public GraphWindow()
		{
			this.InitializeComponent();
		}

		/// <summary>
		/// Initialisize the Step-Response Graph with the given values.
		/// </summary>
		/// <param name="_filename">The filename of the current .log file</param>
		public GraphWindow(string _filename, bool _showCustomEquivTime, LogSettings _logSettings) :
			this()
		{
			// The file name is kept so that Thread_PDF can build report file names from it.
			m_filename = _filename;
			// Serial number and date text are cut out of the file name at fixed underscore
			// positions, so a name without a dot makes these helpers throw here, inside the
			// constructor.
			Title = string.Format(FindResource("GraphWindow_CaptionStringFormat").ToString(),
										GetSerialNumberFromFileName(_filename),
										GetDateTimeFromFileName(_filename));

			// This only hides the custom equivalent-time button; it is never made visible here, so
			// the XAML default applies when the flag is true.
			if (!_showCustomEquivTime)
			{
				if (button_CustomEquiv.Visibility != Visibility.Collapsed)
				{
					button_CustomEquiv.Visibility = Visibility.Collapsed;
				}
			}

			m_LogSettings = _logSettings;
		}
#endregion

#region Event Handlers
		/// <summary>
		/// The children count must be taken before the first SetCurves, so the axes and other
		/// startup children survive when curves are cleared. Selecting the last item, the 'ALL
		/// Datasets' entry, fires SelectionChanged and draws all headers.
		/// </summary>
		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			m_PlotterStartupChildrenNum = plotter.Children.Count;
			PopulateDatasetsComboBox(m_localContents);
			comboBox_DatasetSelect.SelectedIndex = comboBox_DatasetSelect.Items.Count - 1;
			Tracer.WriteLine("Graph Window loaded");
		}

		/// <summary>
		/// Adds one label per header, numbered from 1, then an extra 'ALL Datasets' item whose
		/// index equals the header count. The parameter shadows the field of the same name.
		/// </summary>
		private void PopulateDatasetsComboBox(TELIDLogContents m_localContents)
		{
			comboBox_DatasetSelect.IsEnabled = false;
			comboBox_DatasetSelect.Items.Clear();

			bool noData = true;
			string curText;
			for (int i = 0; i < m_localContents.Headers.Count; i++)
			{
				// A header with zero or one logged value is labelled empty; otherwise the label
				// shows its header time in local time.
				if (m_localContents.Headers[i].LoggedValues.Count <= 1)
					curText = "<Empty>";
				else
					curText = "(" + m_localContents.Headers[i].Time.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss") + ")";

				comboBox_DatasetSelect.Items.Add(string.Format("Dataset {0} {1}", (i + 1), curText));

				// noData stays true only while every header so far has fewer than two values; once
				// any header has two or more, it stays false. Example: value counts 1, 5, 0 end
				// with false.
				if (noData)
					noData = m_localContents.Headers[i].LoggedValues.Count < 2 ? true : false;
			}

			// The box is enabled only when there are at least two datasets and at least one of
			// them holds data. The 'ALL Datasets' item is added after this check, so it does not
			// count.
			if (comboBox_DatasetSelect.Items.Count > 1 && noData == false)
				comboBox_DatasetSelect.IsEnabled = true;

			comboBox_DatasetSelect.Items.Add("ALL Datasets");
		}

		/// <summary>
		/// Indexes below the header count pick one dataset; the last item, whose index equals the
		/// count, draws all headers.
		/// </summary>
		private void ComboBox_DatasetSelect_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			var senderObj = sender as ComboBox;
			if (senderObj.SelectedIndex < m_localContents.Headers.Count)
			{
				// Filters a copy, so m_localContents keeps all headers for later selections and
				// for the report.
				var tempContents = new TELIDLogContents(m_localContents);
				// Shrinks the copy to one header. While more than one remains, the front header is
				// kept (dropping index 1) if its DatasetNumber equals the selected index;
				// otherwise the front header is dropped. Example: DatasetNumbers 0, 1, 2 with
				// index 1 remove header 0, then the header at index 1, leaving dataset 1. If none
				// matches, the last header remains. DatasetNumber is compared with the zero-based
				// index, while labels count from 1.
				while (tempContents.Headers.Count > 1)
				{
					if (tempContents.Headers[0].DatasetNumber == senderObj.SelectedIndex)
						tempContents.Headers.RemoveAt(1);
					else
						tempContents.Headers.RemoveAt(0);
				}

				SetCurves(plotter, tempContents);
			}
			else
			{
				SetCurves(plotter, m_localContents);
			}
		}

		/// <summary>
		/// Rebuilds the whole chart for the given contents in this order: clear old graphs and
		/// legend, derive values and range, draw event lines, data curves, limit lines, then the
		/// curve legend. The early returns after the event lines leave the chart without data
		/// curves or curve legend entries.
		/// </summary>
		private void SetCurves(ChartPlotter _plotter, TELIDLogContents _localContents)
		{
			Tracer.WriteLine("Set Curves function");
			legendPanel.Children.Clear();

			#region Remove old Graphs if such exist
			// With a known startup count, everything appended after the startup children is
			// removed from the end. Otherwise only the graphs tracked in the lists below are
			// removed.
			if (m_PlotterStartupChildrenNum > 0)
			{
				while (_plotter.Children.Count > m_PlotterStartupChildrenNum)
				{
					_plotter.Children.RemoveAt(_plotter.Children.Count - 1);
				}
			}
			else
			{
				foreach (LineGraph l_lineGraph in m_eventLineGraphs)
				{
					if (_plotter.Children.IndexOf(l_lineGraph) >= 0)
						_plotter.Children.Remove(l_lineGraph);
				}

				foreach (MarkerPointsGraph l_markeGraph in m_eventLineMarkers)
				{
					if (_plotter.Children.IndexOf(l_markeGraph) >= 0)
						_plotter.Children.Remove(l_markeGraph);
				}

				foreach (LineGraphData l_logData in m_lineGraphData)
				{
					foreach (LineGraph l_lineGraph in l_logData.Lines)
					{
						if (_plotter.Children.IndexOf(l_lineGraph) >= 0)
						{
							_plotter.Children.Remove(l_lineGraph);
						}
					}
				}
			}
			#endregion

			#region Initialize Values
			// The tracking lists are cleared only after their graphs have left the plotter,
			// because the removal above finds the graphs through these lists.
			m_lineGraphData.Clear();
			m_eventLineMarkersData.Clear();
			m_eventLinesData.Clear();

			// These starting values are overwritten by GetValues' out parameters.
			double localMin = double.MaxValue;
			double localMax = double.MinValue;
			#endregion

			List<HeaderLogValues> localValues = new List<HeaderLogValues>();
			// GetValues returns one HeaderLogValues per non-security header, plus the overall
			// range with headroom already added to the max.
			localValues.AddRange(GetValues(_localContents, out localMin, out localMax));

			// Widens the range to include the limits so the limit lines are on screen. Example: a
			// data max of 25.1 with a limit max of 30 gives 30; a limit inside the data range
			// changes nothing.
			if ((m_LimitMax != double.MaxValue) && (m_LimitMax > localMax))
				localMax = m_LimitMax;
			if ((m_LimitMin != double.MinValue) && (m_LimitMin < localMin))
				localMin = m_LimitMin;

			// Max and min is kept for the event-line...
			m_eventLineMarkersData.current_max = localMax;
			m_eventLineMarkersData.current_min = localMin;

			#region Generate Event Line Points
			// Slot order matters: UpdateLines and the code below read [0] as the line and [1] as
			// the markers, and [2] and [3] for security events. Both event series are built even
			// with no matching headers, so two entries always exist after these adds.
			m_eventLineMarkersData.EventLines.Add(new SerieOfValues(GetEventLinePoints(localMin, localMax, _localContents)));	
			m_eventLineMarkersData.EventLines.Add(new SerieOfValues(GetEventMarkerPoints(localMax, _localContents)));

			// The security pair is only added when some header has a security format, so
			// EventLines holds either 2 or 4 series.
			if (ExistsSecurityEventLine(_localContents))
			{
				m_eventLineMarkersData.EventLines.Add(new SerieOfValues(GetSecurityEventLinePoints(localMin, localMax, _localContents)));
				m_eventLineMarkersData.EventLines.Add(new SerieOfValues(GetSecurityEventMarkerPoints(localMax, _localContents)));
			}
			#endregion
			if (m_eventLineMarkersData.EventLines.Count <= 0)
				return;

			Tracer.WriteLine("Data from LogContents organized in list of values");

			#region Add Event Line
			// Event lines are drawn before the data curves, and their legend entry is added here,
			// so the legend starts with the event entry.
			AddEventLineAndMarkers(_plotter,
													m_eventLineMarkersData.EventLines[0].ValueList,
													m_eventLineMarkersData.EventLines[1].ValueList);

			// A count above 2 means the security pair in slots 2 and 3 exists.
			if (m_eventLineMarkersData.EventLines.Count > 2)
			{
				AddSecurityEventLineAndMarkers(_plotter,
													m_eventLineMarkersData.EventLines[2].ValueList,
													m_eventLineMarkersData.EventLines[3].ValueList);
			}
			#endregion
			// Without at least one dataset that has a series, only the event lines stay drawn;
			// UpdatePlotter and the curve legend are skipped.
			if (localValues.Count <= 0)
				return;

			if (localValues[0].SeriesList.Count <= 0)
				return;

			#region Generate Plotter Values
			// Per-series minima and maxima across all datasets. They become each curve's stored
			// range, which legend toggling uses to recompute the axis.
			GetMaxsMins(localValues.ToArray(), out double[] localArrayMin, out double[] localArrayMax);

			// Names are looked up from the first dataset's series count, so when all datasets are
			// shown the first one decides the naming.
			string[] curveNames = GetCurveNames(localValues[0].SeriesList.Count, _localContents.T_LoggerType);

			// Only the first series' stored range is widened to the limits; the limit lines add
			// their own entries further below.
			if ((m_LimitMax != double.MaxValue) && (m_LimitMax > localArrayMax[0]))
				localArrayMax[0] = m_LimitMax;
			if ((m_LimitMin != double.MinValue) && (m_LimitMin < localArrayMin[0]))
				localArrayMin[0] = m_LimitMin;

			// For this logger type, the last series is a two-level state curve. Its points at 1.0
			// and 0.0 are moved to the top and bottom of the range so it spans the chart like an
			// event line.
			if (_localContents.T_LoggerType == "TELID® 332")
			{
				// When the data max is exactly 1.0, GetValues adds 0.5 % and yields 1.005. With a
				// min of 0.0 that range is what the 0-to-1 series alone produces, and the points
				// are left as they are. Example: with a range of 0 to 80.4, a 1.0 point becomes
				// 80.4.
				if (localMax != 1.005 || localMin != 0.0)
				{
					//manipulate max and min values in log to {1.005, 0} for TELID 332 Light
					foreach (HeaderLogValues loggedValues in localValues)
					{
						// Only the last series of each dataset is touched. The comparisons are
						// exact, so only values of exactly 1.0 or 0.0 move.
						foreach (ValuePoint measurement in loggedValues.SeriesList[loggedValues.SeriesList.Count - 1].ValueList)
						{
							if (measurement.Value == 1.0)
								measurement.Value = localMax;
							if (measurement.Value == 0.0)
								measurement.Value = localMin;
						}
					}

				}

				// Max and min is kept for the event-line...
				m_eventLinesData.current_max = localMax;
				// These levels let UpdateLines find and move the remapped points when the range
				// changes.
				m_eventLinesData.current_min = localMin;
			}
			#endregion

			#region Add Plotter Data
			// The color pointer resets for each dataset, so series i gets the same color in every
			// dataset. This matches the legend, which resets the pointer the same way.
			foreach (HeaderLogValues logValue in localValues)
			{
				m_colorPointer = -1;
				for (int i = 0; i < logValue.SeriesList.Count; i++)
				{
					// X is the date converted by the date axis; Y is the value.
					EnumerableDataSource<ValuePoint> m_source =
						new EnumerableDataSource<ValuePoint>(logValue.SeriesList[i].ValueList);
					m_source.SetXMapping(x => dateAxis.ConvertToDouble(x.Date));
					m_source.SetYMapping(y => y.Value);

					LineGraph lineGraph = _plotter.AddLineGraph(m_source, this.NextColor);

					// The first dataset that has series i creates its LineGraphData; later
					// datasets only append their LineGraph, so one legend entry toggles series i
					// in all datasets. Index i doubles as LineIndex and must match the legend's
					// curveIndex.
					if (i >= m_lineGraphData.Count)
					{
						LineGraphData l_values = new LineGraphData() { LineIndex = i };

						// These bounds checks leave the name or range at the LineGraphData
						// defaults when there are fewer names or ranges than series.
						if (i < curveNames.Length)
							l_values.LineName = curveNames[i];
						if (i < localArrayMax.Length)
							l_values.MaxValue = localArrayMax[i];
						if (i < localArrayMin.Length)
							l_values.MinValue = localArrayMin[i];
						l_values.Visible = true;

						m_lineGraphData.Add(l_values);
					}
					m_lineGraphData[i].Lines.Add(lineGraph);

					// TELID 332 attitude pattern implementation (Last value of series is the event line thing).
					if (_localContents.T_LoggerType == "TELID® 332" && i == logValue.SeriesList.Count - 1)
					{
						// The state series is marked as an event line and gets no mouse handlers;
						// it is stored so UpdateLines can rescale it.
						m_lineGraphData[i].IsEventLine = true;
						m_eventLinesData.EventLines.Add(logValue.SeriesList[i]);
					}
					else
					{
						#region MouseMove Handler
						// Only real data curves get hover handlers; Line_MouseLeave closes the
						// tooltip when the pointer leaves.
						lineGraph.MouseMove += new MouseEventHandler(Line_MouseMove);
						lineGraph.MouseLeave += new MouseEventHandler(Line_MouseLeave);
						#endregion
					}
				}			
			}
			#endregion

			#region Add Limit Plots
			// A max limit is drawn as a two-point red line at m_LimitMax, from the first date of
			// the first dataset to the last date of the last dataset that has data.
			if (m_LimitMax != double.MaxValue)
			{
				//No Data at all? Then no way to continue because there's no date for us to plot
				if (localValues.Count < 1)
					return;

				if (localValues[0].SeriesList.Count < 1)
					return;

				// The start point needs series 0 of the first dataset to hold at least one point.
				List<ValuePoint> limitMaxValues = new List<ValuePoint>() { 
					new ValuePoint(m_LimitMax, localValues[0].SeriesList[0].ValueList[0].Date)
				};

				//Extra measure pointto draw a line till end, this is the date from the last 
				//date available in any loggS!
				if (localValues.Count > 1)
				{
					// Walks backwards, so the end date comes from the last dataset with any point
					// in series 0. Example: with three datasets where the third is empty, the line
					// ends at the last date of the second.
					for (int Idx = localValues.Count - 1; Idx >= 0; Idx--)
					{
						if ((localValues[Idx].SeriesList.Count > 0)
							&& (localValues[Idx].SeriesList[0].ValueList.Count > 0))
						{
							limitMaxValues.Add(new ValuePoint(m_LimitMax, localValues[Idx].SeriesList[0].ValueList[localValues[Idx].SeriesList[0].ValueList.Count - 1].Date));
							break;
						}
					}
				}

				//At this stage there should be at least two measures, so we're saving to check those
				if (limitMaxValues.Count == 1)
				{
					// With a single dataset, or when the loop found nothing, the line ends at the
					// last point of the first dataset's series 0.
					limitMaxValues.Add(new ValuePoint(m_LimitMax, localValues[0].SeriesList[0].ValueList[localValues[0].SeriesList[0].ValueList.Count - 1].Date));
				}

				var tempEnumerableDataSource = new EnumerableDataSource<ValuePoint>(limitMaxValues);
				tempEnumerableDataSource.SetXMapping(x => dateAxis.ConvertToDouble(x.Date));
				tempEnumerableDataSource.SetYMapping(y => y.Value);

				// The line is tied to its legend checkbox and LineGraphData through LineIndex
				// -100.
				var limitMaxLineGraph = _plotter.AddLineGraph(tempEnumerableDataSource, Colors.Red);

				string legendText;
				// The legend text depends on the logger type, with a temperature label as the
				// fallback.
				switch (_localContents.T_LoggerType)
				{
					case "TELID® 343.HTK":
					case "TELID® 343.eco":
						legendText = "Pressure Max Limit";
						break;

					case "TELID® 332":
						legendText = "Humidity Max Limit";
						break;

					case "TELID® 354.02":
						legendText = "VWC Max Limit";
						break;

					default:
						legendText = "Temp Max Limit";
						break;
				}

				// Index scheme shared with the legend: -100 is the max limit, -101 the min limit,
				// -1 the event line, -2 the security event line, and 0 upward the data curves.
				LegendControl tempLegend = new LegendControl(-100, System.Windows.Media.Colors.Red, legendText);
				tempLegend.checkBox_Selected.Checked += new RoutedEventHandler(CheckBox_Selected_Checked);
				tempLegend.checkBox_Selected.Unchecked += new RoutedEventHandler(CheckBox_Selected_Checked);
				legendPanel.Children.Add(tempLegend);

				// MaxValue and MinValue both equal the limit, so while this entry is visible
				// UpdateLines stretches the range to include the limit.
				var limitMaxLine = new LineGraphData
				{
					LineIndex = -100,
					LineName = legendText,
					MaxValue = m_LimitMax,
					MinValue = m_LimitMax,
					Visible = true
				};
				limitMaxLine.Lines.Add(limitMaxLineGraph);
				m_lineGraphData.Add(limitMaxLine);
			}

			// Mirrors the max-limit block, using m_LimitMin, a blue line and index -101.
			if (m_LimitMin != double.MinValue)
			{
				//No Data at all? Then no way to continue because there's no date for us to plot
				if (localValues.Count < 1)
					return;

				if (localValues[0].SeriesList.Count < 1)
					return;

				// The start point again needs series 0 of the first dataset to hold a point.
				List<ValuePoint> limitMinValues = new List<ValuePoint>() { 
					new ValuePoint(m_LimitMin, localValues[0].SeriesList[0].ValueList[0].Date)
				};

				//Extra measure pointto draw a line till end, this is the date from the last 
				//date available in any loggS!
				if (localValues.Count > 1)
				{
					// Same backward search for the last dataset with data, giving the line's end
					// date.
					for (int Idx = localValues.Count - 1; Idx >= 0; Idx--)
					{
						if ((localValues[Idx].SeriesList.Count > 0)
							&& (localValues[Idx].SeriesList[0].ValueList.Count > 0))
						{
							limitMinValues.Add(new ValuePoint(m_LimitMin, localValues[Idx].SeriesList[0].ValueList[localValues[Idx].SeriesList[0].ValueList.Count - 1].Date));
							break;
						}
					}
				}

				//At this stage there should be at least two measures, so we're saving to check those
				if (limitMinValues.Count == 1)
				{
					// Fallback end point at the first dataset's last date when no later end was
					// found.
					limitMinValues.Add(new ValuePoint(m_LimitMin, localValues[0].SeriesList[0].ValueList[localValues[0].SeriesList[0].ValueList.Count - 1].Date));
				}


				var tempEnumerableDataSource = new EnumerableDataSource<ValuePoint>(limitMinValues);
				tempEnumerableDataSource.SetXMapping(x => dateAxis.ConvertToDouble(x.Date));
				tempEnumerableDataSource.SetYMapping(y => y.Value);

				// Blue line for the min limit.
				var limitMinLineGraph = _plotter.AddLineGraph(tempEnumerableDataSource, Colors.Blue);

				string legendText;
				switch (_localContents.T_LoggerType)
				{
					case "TELID® 343.HTK":
					case "TELID® 343.eco":
						legendText = "Pressure Min Limit";
						break;

					case "TELID® 332":
						legendText = "Humidity Min Limit";
						break;

					case "TELID® 354.02":
						legendText = "VWC Min Limit";
						break;

					default:
						legendText = "Temp Min Limit";
						break;
				}

				// -101 identifies the min limit in CheckBox_Selected_Checked.
				LegendControl tempLegend = new LegendControl(-101, System.Windows.Media.Colors.Blue, legendText);
				tempLegend.checkBox_Selected.Checked += new RoutedEventHandler(CheckBox_Selected_Checked);
				tempLegend.checkBox_Selected.Unchecked += new RoutedEventHandler(CheckBox_Selected_Checked);
				legendPanel.Children.Add(tempLegend);

				// A zero-width range at the limit, so while visible it pulls the axis minimum down
				// to m_LimitMin.
				var limitMinLine = new LineGraphData
				{
					LineIndex = -101,
					LineName = legendText,
					MaxValue = m_LimitMin,
					MinValue = m_LimitMin,
					Visible = true
				};
				limitMinLine.Lines.Add(limitMinLineGraph);
				m_lineGraphData.Add(limitMinLine);
			}
			#endregion

			// Refreshes the viewport before the legend is built. The legend uses the first
			// dataset's series count and the unit strings from TELIDReportPDF, indexed by series
			// position.
			UpdatePlotter();
			AddCurvesToLegend(localValues[0].SeriesList.Count, _localContents.T_LoggerType, TELIDReportPDF.GetUnitStrings(_localContents, localValues[0].SeriesList.Count));

			Tracer.WriteLine("Curves added to Legend");
		}

		/// <summary>
		/// Returns the curve names in series order for the logger type. Some groups name curves
		/// only for an exact series count; for other counts the array is empty and the curves get
		/// no name. Any unlisted type gets a single temperature name.
		/// </summary>
		private string[] GetCurveNames(int _numAxis, string _TType)
		{
			// Default naming
			List<string> curveNames = new List<string>();

			switch (_TType)
			{
				case "TELID® 322.3D BE":
				case "TELID® 382.i":
				case "TELID® 382.LT":
				case "TELID® 382.TT":
				case "TELID® 322.3D":
				case "TELID® 382.3D":
				case "TELID® 322":
				case "TELID® 382i":
					// x, y, z display of shock curve (highest value of all 3)
					if (_numAxis == 3)
					{
						// Axis names are given only when exactly three series exist.
						curveNames.Add("x Axis");
						curveNames.Add("y Axis");
						curveNames.Add("z Axis");
					}
					break;

				case "TELID® 521":
				case "TELID® BAST":
					if (_numAxis == 4)
					{
						// Three axis names plus temperature, only when exactly four series exist.
						curveNames.Add("x Axis");
						curveNames.Add("y Axis");
						curveNames.Add("z Axis");
						curveNames.Add("Temperature");
					}
					break;
				case "TELID® 332":
					// Humidity (vital), optional temperature, input (rarely used)
					curveNames.Add("Humidity");
					// More than two series mean humidity, temperature and input; otherwise the
					// second name is input.
					if (_numAxis > 2)
					{
						curveNames.Add("Temperature");
						curveNames.Add("Input");
					}
					else
						curveNames.Add("Input");
					break;
				case "TELID® 341":
				case "TELID® 342":
				case "TELID® 343":
				case "TELID® 343.HTK":
					curveNames.Add("Pressure");
					curveNames.Add("Temperature");
					break;
				case "TELID® 343.eco":
					curveNames.Add("Pressure");
					curveNames.Add("Temperature");
					curveNames.Add("Temperature");
					break;
				case "TELID® 352.5K":
					curveNames.Add("Channel 0");
					curveNames.Add("Channel 1");
					curveNames.Add("Channel 2");
					curveNames.Add("Channel 3");
					curveNames.Add("Channel 4");
					break;
				case "TELID® 354.02":
					curveNames.Add("Humidity");
					// Temperature is named only when a second series exists.
					if (_numAxis > 1)
						curveNames.Add("Temperature");
					break;
				case "TELID® 371.use":
					curveNames.Add("State");
					break;
				case "TELID® 312.3sens.nfc":
					curveNames.Add("Temperature");
					curveNames.Add("Temperature");
					curveNames.Add("Temperature");
					break;
				case "TELID® 332.nfc":
					curveNames.Add("Humidity");
					curveNames.Add("Temperature");
					break;
				case "TELID® 392.nfc":
					curveNames.Add("Temperature");
					curveNames.Add("Humidity");
					curveNames.Add("Pressure");
					break;
				case "TELID® 391.l.nfc":
					curveNames.Add("Light intensity");
					curveNames.Add("UV Index");
					curveNames.Add("Temperature");
					break;
				default:
					curveNames.Add("Temperature");
					break;
			}

			return curveNames.ToArray();
		}

		/// <summary>
		/// Builds two data sources over lists held in m_eventLineMarkersData. It draws the vertical
		/// event lines in black and the triangle markers with a zero-width pen so only the markers
		/// show, and records both graphs so later removal can find them. _addToLegend is false on
		/// redraws from UpdateLines, so no duplicate legend entry appears.
		/// </summary>
		private void AddEventLineAndMarkers(ChartPlotter _plotter, List<ValuePoint> _listLine, List<ValuePoint> _listMarker, bool _addToLegend = true)
		{
			EnumerableDataSource<ValuePoint> eventLineDataSource =
				new EnumerableDataSource<ValuePoint>(_listLine);
			eventLineDataSource.SetXMapping(x => dateAxis.ConvertToDouble(x.Date));
			eventLineDataSource.SetYMapping(y => y.Value);

			EnumerableDataSource<ValuePoint> eventMarkerDataSource =
					new EnumerableDataSource<ValuePoint>(_listMarker);
			eventMarkerDataSource.SetXMapping(x => dateAxis.ConvertToDouble(x.Date));
			eventMarkerDataSource.SetYMapping(y => y.Value);

			Tracer.WriteLine("Event line D3 datasources initialized");

			// The marker fill matches the black line; the size value is passed to the library
			// unchanged.
			TrianglePointMarker childMarker = new TrianglePointMarker
			{
				Size = -10.0,
				Fill = new SolidColorBrush(Brushes.Black.Color)
			};

			m_eventLineGraphs.Add(_plotter.AddLineGraph(eventLineDataSource, Brushes.Black.Color));
			// AddLineGraph with a marker returns a composite; only its MarkerGraph is tracked for
			// removal.
			m_eventLineMarkers.Add(_plotter.AddLineGraph(
																eventMarkerDataSource,
																new Pen(Brushes.Black, 0.0),
																childMarker,
																new PenDescription("")).MarkerGraph);

			if (_addToLegend)
				AddEventLineToLegend();

			Tracer.WriteLine("Event line & Markers added");
		}

		/// <summary>
		/// Same as AddEventLineAndMarkers but in wheat, for security-event headers. Its legend
		/// entry (index -2) has a checkbox that decides whether UpdateLines draws these lines
		/// again.
		/// </summary>
		private void AddSecurityEventLineAndMarkers(ChartPlotter _plotter, List<ValuePoint> _listLine, List<ValuePoint> _listMarker, bool _addToLegend = true)
		{
			EnumerableDataSource<ValuePoint> eventLineDataSource =
				new EnumerableDataSource<ValuePoint>(_listLine);
			eventLineDataSource.SetXMapping(x => dateAxis.ConvertToDouble(x.Date));
			eventLineDataSource.SetYMapping(y => y.Value);

			EnumerableDataSource<ValuePoint> eventMarkerDataSource =
					new EnumerableDataSource<ValuePoint>(_listMarker);
			eventMarkerDataSource.SetXMapping(x => dateAxis.ConvertToDouble(x.Date));
			eventMarkerDataSource.SetYMapping(y => y.Value);

			Tracer.WriteLine("Special Event line D3 datasources initialized");

			TrianglePointMarker childMarker = new TrianglePointMarker
			{
				Size = -10.0,
				Fill = new SolidColorBrush(Brushes.Wheat.Color)
			};

			// The wheat line is tracked in the same list as the black event line, so both are
			// removed together.
			m_eventLineGraphs.Add(_plotter.AddLineGraph(eventLineDataSource, Brushes.Wheat.Color));
			m_eventLineMarkers.Add(_plotter.AddLineGraph(
																eventMarkerDataSource,
																new Pen(Brushes.Wheat, 0.0),
																childMarker,
																new PenDescription("")).MarkerGraph);

			if (_addToLegend)
				AddSpecialEventLineToLegend();

			Tracer.WriteLine("Special Event line & Markers added");
		}
		
		/// <summary>
		/// Turns each non-security header into one HeaderLogValues whose SeriesList holds one
		/// SerieOfValues per channel, and returns the overall min and max of the plotted values.
		/// Some formats expand one stored row into a start and end point; the default path adds
		/// every logged row. The max gets headroom at the end so event markers sit above the data.
		/// </summary>
		private HeaderLogValues[] GetValues(TELIDLogContents _logContents, out double _min, out double _max)
		{
			List<HeaderLogValues> valuesList = new List<HeaderLogValues>();

			_min = double.MaxValue;
			_max = double.MinValue;

			// Shared by several cases. TimeSpan.Parse throws FormatException for a sample time it
			// cannot parse, and the exception escapes to SetCurves.
			TimeSpan sampleSpan;

			foreach (TELIDHeader header in _logContents.Headers)
			{
				switch (header.DataFormat)
				{
					// The Dataformat is processed by the reporting
					case 16:
						// One point per header at its log time, using the first value of the first
						// logged row.
						valuesList.Add(new HeaderLogValues());
						valuesList.Last().SeriesList.Add(new SerieOfValues());
						valuesList.Last().SeriesList[0].ValueList.Add(new ValuePoint(header.LoggedValues[0].Values[0].value, header.LoggedValues[0].LogTime.ToLocalTime()));
						// Populate the value before this one with the same value so we can generate a simple three point horizontal line till this event.
						if (valuesList.Count > 1)
						{
							// The previous entry is whichever dataset was added last, of any
							// format. Its first series gets its own first value again at this
							// header's time. Example: 5 at t1 followed by 7 at t2 gives the
							// earlier series (5,t1),(5,t2) and the new one (7,t2).
							valuesList[valuesList.Count - 2].SeriesList[0].ValueList.Add(new ValuePoint(valuesList[valuesList.Count - 2].SeriesList[0].ValueList[0].Value, header.LoggedValues[0].LogTime.ToLocalTime()));
						}
						// Min and max consider only the first value, which is the one plotted.
						if (header.LoggedValues[0].Values[0].value > (_max))
							_max = header.LoggedValues[0].Values[0].value;
						if (header.LoggedValues[0].Values[0].value < (_min))
							_min = header.LoggedValues[0].Values[0].value;
						break;
					case 168:
					case 174:
					case 175:
						// Two points at the same value: the log time, and the log time plus the
						// sample time multiplied by the row's last value.
						valuesList.Add(new HeaderLogValues());
						valuesList.Last().SeriesList.Add(new SerieOfValues());
						// Start value
						valuesList.Last().SeriesList[0].ValueList.Add(new ValuePoint(header.LoggedValues[0].Values[0].value, header.LoggedValues[0].LogTime.ToLocalTime()));
						// Now the end value....
						sampleSpan = TimeSpan.Parse(_logContents.T_SampleTime);
						// Example: a sample time of 00:01:00 is 60000 ms; a last value of 3 puts
						// the end point 180000 ms, three minutes, after the start.
						DateTime newDate = header.LoggedValues[0].LogTime.AddMilliseconds((sampleSpan.TotalMilliseconds * header.LoggedValues[0].Values[header.LoggedValues[0].Values.Count - 1].value));
						valuesList.Last().SeriesList[0].ValueList.Add(new ValuePoint(header.LoggedValues[0].Values[0].value, newDate.ToLocalTime()));

						if (header.LoggedValues[0].Values[0].value > (_max))
							_max = header.LoggedValues[0].Values[0].value;
						if (header.LoggedValues[0].Values[0].value < (_min))
							_min = header.LoggedValues[0].Values[0].value;
						break;
					case 166:
					case 172:
						// Same as above for two channels, values 0 and 1, each drawn as a flat
						// segment; the range covers both.
						valuesList.Add(new HeaderLogValues());
						valuesList.Last().SeriesList.Add(new SerieOfValues());
						valuesList.Last().SeriesList.Add(new SerieOfValues());

						// Start values
						valuesList.Last().SeriesList[0].ValueList.Add(new ValuePoint(header.LoggedValues[0].Values[0].value, header.LoggedValues[0].LogTime.ToLocalTime()));
						valuesList.Last().SeriesList[1].ValueList.Add(new ValuePoint(header.LoggedValues[0].Values[1].value, header.LoggedValues[0].LogTime.ToLocalTime()));
						// Now the end values....
						sampleSpan = TimeSpan.Parse(_logContents.T_SampleTime);
						newDate = header.LoggedValues[0].LogTime.AddMilliseconds((sampleSpan.TotalMilliseconds * header.LoggedValues[0].Values[header.LoggedValues[0].Values.Count - 1].value));
						valuesList.Last().SeriesList[0].ValueList.Add(new ValuePoint(header.LoggedValues[0].Values[0].value, newDate.ToLocalTime()));
						valuesList.Last().SeriesList[1].ValueList.Add(new ValuePoint(header.LoggedValues[0].Values[1].value, newDate.ToLocalTime()));

						if (header.LoggedValues[0].Values[0].value > (_max))
							_max = header.LoggedValues[0].Values[0].value;
						if (header.LoggedValues[0].Values[0].value < (_min))
							_min = header.LoggedValues[0].Values[0].value;
						if (header.LoggedValues[0].Values[1].value > (_max))
							_max = header.LoggedValues[0].Values[1].value;
						if (header.LoggedValues[0].Values[1].value < (_min))
							_min = header.LoggedValues[0].Values[1].value;
						break;
					case 167:
						// Three channels, values 0 to 2, each drawn as a flat segment from the log
						// time to the computed end.
						valuesList.Add(new HeaderLogValues());
						valuesList.Last().SeriesList.Add(new SerieOfValues());
						valuesList.Last().SeriesList.Add(new SerieOfValues());
						valuesList.Last().SeriesList.Add(new SerieOfValues());

						// Start values
						valuesList.Last().SeriesList[0].ValueList.Add(new ValuePoint(header.LoggedValues[0].Values[0].value, header.LoggedValues[0].LogTime.ToLocalTime()));
						valuesList.Last().SeriesList[1].ValueList.Add(new ValuePoint(header.LoggedValues[0].Values[1].value, header.LoggedValues[0].LogTime.ToLocalTime()));
						valuesList.Last().SeriesList[2].ValueList.Add(new ValuePoint(header.LoggedValues[0].Values[2].value, header.LoggedValues[0].LogTime.ToLocalTime()));
						// Now the end values....
						sampleSpan = TimeSpan.Parse(_logContents.T_SampleTime);
						newDate = header.LoggedValues[0].LogTime.AddMilliseconds((sampleSpan.TotalMilliseconds * header.LoggedValues[0].Values[header.LoggedValues[0].Values.Count - 1].value));

						valuesList.Last().SeriesList[0].ValueList.Add(new ValuePoint(header.LoggedValues[0].Values[0].value, newDate.ToLocalTime()));
						valuesList.Last().SeriesList[1].ValueList.Add(new ValuePoint(header.LoggedValues[0].Values[1].value, newDate.ToLocalTime()));
						valuesList.Last().SeriesList[2].ValueList.Add(new ValuePoint(header.LoggedValues[0].Values[2].value, newDate.ToLocalTime()));

						if (header.LoggedValues[0].Values[0].value > (_max))
							_max = header.LoggedValues[0].Values[0].value;
						if (header.LoggedValues[0].Values[0].value < (_min))
							_min = header.LoggedValues[0].Values[0].value;
						if (header.LoggedValues[0].Values[1].value > (_max))
							_max = header.LoggedValues[0].Values[1].value;
						if (header.LoggedValues[0].Values[1].value < (_min))
							_min = header.LoggedValues[0].Values[1].value;
						if (header.LoggedValues[0].Values[2].value > (_max))
							_max = header.LoggedValues[0].Values[2].value;
						if (header.LoggedValues[0].Values[2].value < (_min))
							_min = header.LoggedValues[0].Values[2].value;
						break;
					case 176:
						// Two channels handled exactly like the previous two-channel group.
						valuesList.Add(new HeaderLogValues());
						valuesList.Last().SeriesList.Add(new SerieOfValues());
						valuesList.Last().SeriesList.Add(new SerieOfValues());

						// Start values
						valuesList.Last().SeriesList[0].ValueList.Add(new ValuePoint(header.LoggedValues[0].Values[0].value, header.LoggedValues[0].LogTime.ToLocalTime()));
						valuesList.Last().SeriesList[1].ValueList.Add(new ValuePoint(header.LoggedValues[0].Values[1].value, header.LoggedValues[0].LogTime.ToLocalTime()));
						// Now the end values....
						sampleSpan = TimeSpan.Parse(_logContents.T_SampleTime);
						newDate = header.LoggedValues[0].LogTime.AddMilliseconds((sampleSpan.TotalMilliseconds * header.LoggedValues[0].Values[header.LoggedValues[0].Values.Count - 1].value));
						valuesList.Last().SeriesList[0].ValueList.Add(new ValuePoint(header.LoggedValues[0].Values[0].value, newDate.ToLocalTime()));
						valuesList.Last().SeriesList[1].ValueList.Add(new ValuePoint(header.LoggedValues[0].Values[1].value, newDate.ToLocalTime()));
						if (header.LoggedValues[0].Values[0].value > (_max))
							_max = header.LoggedValues[0].Values[0].value;
						if (header.LoggedValues[0].Values[0].value < (_min))
							_min = header.LoggedValues[0].Values[0].value;
						if (header.LoggedValues[0].Values[1].value > (_max))
							_max = header.LoggedValues[0].Values[1].value;
						if (header.LoggedValues[0].Values[1].value < (_min))
							_min = header.LoggedValues[0].Values[1].value;
						break;
					// These listed formats share the default path, which also handles every
					// unlisted format.
					case 169:
					case 170:
					case 171:
					case 173:
					default:
						// Security headers add no dataset here, so they do not shift the positions
						// in valuesList.
						if (header.DataFormat >= DATAFORMAT_SECURITYEVENT)
						{
							// This special event markers have been taken care of within the Event line.
						}
						else
						{
							// Series are created lazily per value column, so a row with more
							// values than earlier rows adds series. Columns map to series by
							// position.
							valuesList.Add(new HeaderLogValues());

							for (int i = 0; i < header.LoggedValues.Count; i++)
							{
								for (int iValue = 0; iValue < header.LoggedValues[i].Values.Count; iValue++)
								{
									if (valuesList.Last().SeriesList.Count <= iValue)
										valuesList.Last().SeriesList.Add(new SerieOfValues());

									// double.MaxValue and NaN are skipped and leave no point, so
									// the line runs straight from the previous point to the next
									// one. The series is still created, so indexes stay aligned.
									if (header.LoggedValues[i].Values[iValue].value != double.MaxValue && !double.IsNaN(header.LoggedValues[i].Values[iValue].value))
									{
										valuesList.Last().SeriesList[iValue].ValueList.Add(new ValuePoint(header.LoggedValues[i].Values[iValue].value, header.LoggedValues[i].LogTime.ToLocalTime()));
										if (header.LoggedValues[i].Values[iValue].value > (_max))
											_max = header.LoggedValues[i].Values[iValue].value;
										if (header.LoggedValues[i].Values[iValue].value < (_min))
											_min = header.LoggedValues[i].Values[iValue].value;
									}
								}
							}

							// This set the points aligned for extended loggers that overstep the x-scale.
							// It will have one more point than expected in most cases...
							if ((header.RepeatCount > 0) && (header.LoggedValues.Count > 0))
							{
								// For each measurement column, adds a point with the first row's
								// value at header.Time plus (RepeatCount - 1) sample times.
								// Example: RepeatCount 4 with a 10 s sample time gives a point 30
								// s after the header time. One series is indexed per
								// MeasurementsProDataset, so that count must not exceed the series
								// created above.
								var last = (header.RepeatCount - 1);
								sampleSpan = TimeSpan.Parse(_logContents.T_SampleTime);
								for (int iValue = 0; iValue < header.MeasurementsProDataset; iValue++)
								{
									valuesList.Last().SeriesList[iValue].ValueList.Add(new ValuePoint(
										header.LoggedValues[0].Values[iValue].value,
										header.Time.AddMilliseconds(sampleSpan.TotalMilliseconds * last).ToLocalTime()));
								}
							}
						}
						break;
				}
			}

			// In case of empty Plotter, set some valuable numbers, adapt viewport...
			if (_max == double.MinValue)
				_max = 1.0;
			// As with the max just above, an untouched min means nothing was plotted. Each bound
			// falls back on its own, giving 0 to 1 when both are empty.
			if (_min == double.MaxValue)
				_min = 0.0;

			// in order to display the event-line correctly, increase the _max by 0.5 % (0,005)
			if (_logContents.T_LoggerType == "TELID® 371.use")
				_max = _max + (_max * 0.05);
			else
				_max = _max + (_max * 0.005);

			// The returned _max already includes headroom proportional to itself: 5 % for the one
			// logger type tested above, 0.5 % otherwise. Example: 20 becomes 20.1, while a max of
			// 0 gets none.
			return valuesList.ToArray();
		}

		/// <summary>
		/// Responsible for retrieving specifying the maximum and minimum Y value for the desired
		/// curves to draw. 
		/// </summary>
		/// <param name="_values">List of Values for the Curves</param>
		/// <param name="_maxs">out: Array of the Maximum values for each Curve</param>
		/// <param name="_mins">out: Array of the Minimum values for each Curve</param>
		/// <returns>[true] when a new Viewport Domain was necessary, [false] otherwise.</returns>
		private bool GetMaxsMins(HeaderLogValues[] _values, out double[] _mins, out double[] _maxs)
		{
			// The lists grow to the highest series index seen. A dataset without series i skips
			// it, and a series with no points leaves double.MaxValue and double.MinValue in its
			// slot.
			List<double> mins = new List<double>();
			List<double> maxs = new List<double>();

			//first: to get the minimum of the StepResponse -> y axis
			foreach (HeaderLogValues tempManyValues in _values)
			{
				for (int _curveIndex = 0; _curveIndex < tempManyValues.SeriesList.Count; _curveIndex++)
				{
					while (_curveIndex >= mins.Count)
						mins.Add(double.MaxValue);
					while (_curveIndex >= maxs.Count)
					{
						// will be temp. Max/Min which are continously goes to be upgraded...
						maxs.Add(double.MinValue);
					}

					foreach (ValuePoint tempValuePoint in tempManyValues.SeriesList[_curveIndex].ValueList)
					{
						if (tempValuePoint.Value > maxs[_curveIndex])
							maxs[_curveIndex] = tempValuePoint.Value;
						if (tempValuePoint.Value < mins[_curveIndex])
							mins[_curveIndex] = tempValuePoint.Value;
					}
				}
			}

			_mins = mins.ToArray();
			_maxs = maxs.ToArray();
			return true;
		}

		/// <summary>
		/// Responsible for retrieving the Event-Line points.
		/// </summary>
		/// <param name="_min">Min Y Scale value</param>
		/// <param name="_max">Max Y Scale value</param>
		/// <param name="_logContents">LogContents in specific</param>
		/// <returns>An Array of ValuePoints representing the line</returns>
		private ValuePoint[] GetEventLinePoints(double _min, double _max, TELIDLogContents _logContents)
		{
			// Three points per non-security header at the header time: min, max, min. Connected in
			// order, they draw a vertical spike at each header, joined by flat segments at min.
			// Example: headers at t1 and t2 with a range of 0 to 10.05 give
			// (0,t1),(10.05,t1),(0,t1),(0,t2),(10.05,t2),(0,t2).
			List<ValuePoint> vpList = new List<ValuePoint>();

			// Loop through all gss from logcontents
			foreach (TELIDHeader tempgss in _logContents.Headers)
			{
				if (tempgss.DataFormat < DATAFORMAT_SECURITYEVENT)
				{
					#region Events
					vpList.Add(new ValuePoint(_min, tempgss.Time.ToLocalTime()));
					vpList.Add(new ValuePoint(_max, tempgss.Time.ToLocalTime()));
					vpList.Add(new ValuePoint(_min, tempgss.Time.ToLocalTime()));
					#endregion
				}
			}

			return vpList.ToArray();
		}

		/// <summary>
		/// Responsible for retrieving the Event-Markers in the pointmarker-Plot.
		/// </summary>
		/// <param name="_max">Max Y Scale value</param>
		/// <param name="_logContents">LogContents in specific</param>
		/// <returns>An Array of ValuePoints representing the Markers</returns>
		private ValuePoint[] GetEventMarkerPoints(double _max, TELIDLogContents _logContents)
		{
			// One marker per non-security header, at the top of the range and at the header time,
			// in the same order as the line spikes.
			List<ValuePoint> vpList = new List<ValuePoint>();

			// Loop through all gss from logcontents
			foreach (TELIDHeader tempgss in _logContents.Headers)
			{
				if (tempgss.DataFormat < DATAFORMAT_SECURITYEVENT)
				{
					vpList.Add(new ValuePoint(_max, tempgss.Time.ToLocalTime()));
				}
			}

			return vpList.ToArray();
		}

		/// <summary>
		/// Responsible to check if exists at least one Security Event Data Format on the loaded logContents。
		/// </summary>
		/// <param name="_logContents"></param>
		/// <returns>True = exists at least one Security Event, False = otherwise</returns>
		private bool ExistsSecurityEventLine(TELIDLogContents _logContents)
		{
			// Scans all headers without stopping early; any single security header makes the
			// result true.
			bool checkContents = false;

			// Loop through all gss from logcontents
			foreach (TELIDHeader tempgss in _logContents.Headers)
			{
				if (tempgss.DataFormat >= DATAFORMAT_SECURITYEVENT)
				{
					checkContents = true;
				}
			}

			return checkContents;
		}

		/// <summary>
		/// Responsible for retrieving the Security Event-Line points.
		/// </summary>
		/// <param name="_min">Min Y Scale value</param>
		/// <param name="_max">Max Y Scale value</param>
		/// <param name="_logContents">LogContents in specific</param>
		/// <returns>An Array of ValuePoints representing the line</returns>
		private ValuePoint[] GetSecurityEventLinePoints(double _min, double _max, TELIDLogContents _logContents)
		{
			// Same spike pattern as GetEventLinePoints, but only for security headers.
			List<ValuePoint> vpList = new List<ValuePoint>();

			// Loop through all gss from logcontents
			foreach (TELIDHeader tempgss in _logContents.Headers)
			{
				if (tempgss.DataFormat >= DATAFORMAT_SECURITYEVENT)
				{
					#region Events
					vpList.Add(new ValuePoint(_min, tempgss.Time.ToLocalTime()));
					vpList.Add(new ValuePoint(_max, tempgss.Time.ToLocalTime()));
					vpList.Add(new ValuePoint(_min, tempgss.Time.ToLocalTime()));
					#endregion
				}
			}

			return vpList.ToArray();
		}

		/// <summary>
		/// Responsible for retrieving the Security Event-Markers in the pointmarker-Plot.
		/// </summary>
		/// <param name="_max">Max Y Scale value</param>
		/// <param name="_logContents">LogContents in specific</param>
		/// <returns>An Array of ValuePoints representing the Markers</returns>
		private ValuePoint[] GetSecurityEventMarkerPoints(double _max, TELIDLogContents _logContents)
		{
			// Markers for security headers only, at the top of the range.
			List<ValuePoint> vpList = new List<ValuePoint>();

			// Loop through all gss from logcontents
			foreach (TELIDHeader tempgss in _logContents.Headers)
			{
				if (tempgss.DataFormat >= DATAFORMAT_SECURITYEVENT)
				{
					vpList.Add(new ValuePoint(_max, tempgss.Time.ToLocalTime()));
				}
			}

			return vpList.ToArray();
		}

		/// <summary>
		/// Sets the Current Values and Plots the current (within Viewport)
		/// Area.
		/// </summary>
		/// <param name="_contents">Logcontents to show</param>
		/// <param name="_mins">Viewport mins</param>
		/// <param name="_maxs">Viewport maxs</param>
		public void SetGraph_zoomed(TELIDLogContents _contents, System.Windows.Point _mins, System.Windows.Point _maxs)
		{
			// Copies the contents and reads the limits first, then sets the domain from two corner
			// points. Rect(Point, Point) accepts the corners in any order.
			SetLogContents(_contents);

			System.Windows.Rect newDomain = new System.Windows.Rect(_mins, _maxs);
			plotter.Viewport.Domain = newDomain;
		}

		public void SetLogContents(TELIDLogContents _logContents)
		{
			// Stores a copy, so later selections and the report work on it rather than on the
			// caller's object.
			m_localContents = new TELIDLogContents(_logContents);

			// Matches an optional minus sign, digits, an optional single character of any kind,
			// then digits; the first match on a line is used. Example: 'Limit Max: 8.0' yields
			// '8.0'.
			Regex regexObj = new Regex(@"-?\d+.?\d*");

			// The first group of logger types enables the equivalent-exposure report box and reads
			// limits; the second reads limits but disables the box; any other type disables the
			// box and keeps the existing limits.
			switch (_logContents.T_LoggerType)
			{
				case "TELID® 312":
				case "TELID® 311":
				case "TELID® 511":
				case "TELID® 311 (cal)":
				case "TELID® 315.mini+":
				case "TELID® 311.ac":
				case "TELID® 314.ac":
				case "TELID® 311.ac (cal)":
				case "TELID® 314.ac (cal)":
				case "TELID® 311.ace":
				case "TELID® 311.ext":
				case "TELID® 311.eco":
				case "TELID® 314.eco":
				case "TELID® 312.nfc":
				case "TELID® 311.pro":
				case "TELID® 311.ace (cal)":
				case "TELID® 311.ext (cal)":
				case "TELID® 311.eco (cal)":
				case "TELID® 314.eco (cal)":
				case "TELID® 311.pro (cal)":
				case "Tempin":
				case "TELID® 311.ac.pro":
				case "TELID® 311.ac.eco":
				case "TELID® 314.ac.eco":
				case "TELID® 311.ac.pro (cal)":
				case "TELID® 311.ac.eco (cal)":
				case "TELID® 314.ac.eco (cal)":
					groupBox_EquivExposTimesReport.IsEnabled = true; 
					// Sensor parameters are split into lines. If Environment.NewLine yields fewer
					// than three parts, bare line feeds are tried instead. With fewer than three
					// parts in the end, no limits are read.
					string[] temp = _logContents.SensorParams.Replace(Environment.NewLine, "&").Split('&');
					if (temp.Length < 3)
						temp = _logContents.SensorParams.Replace("\n", "&").Split('&');
					if (temp.Length >= 3)
					{
						foreach (string item in temp)
						{
							try
							{
								if (item.StartsWith("Limit Max"))
								{
									m_LimitMax = Convert.ToDouble(regexObj.Match(item).Value);
								}
								if (item.StartsWith("Limit Min"))
								{
									m_LimitMin = Convert.ToDouble(regexObj.Match(item).Value);
								}
							}
							catch { }
						}
					}

					break;
				case "TELID® 332":
				case "TELID® 354.02":
				case "TELID® 343.eco":
				case "TELID® 343.HTK":
					groupBox_EquivExposTimesReport.IsEnabled = false;
					// This group splits on Environment.NewLine only, without the line-feed retry.
					temp = _logContents.SensorParams.Replace(Environment.NewLine, "&").Split('&');
					if (temp.Length >= 3)
					{
						foreach (string item in temp)
						{
							try
							{
								if (item.StartsWith("Limit Max"))
								{
									m_LimitMax = Convert.ToDouble(regexObj.Match(item).Value);
								}
								if (item.StartsWith("Limit Min"))
								{
									m_LimitMin = Convert.ToDouble(regexObj.Match(item).Value);
								}
							}
							catch { }
						}
					}
					break;
				default:
					groupBox_EquivExposTimesReport.IsEnabled = false;
					break;
			}
		}
#endregion

#region Legend and Visibility Events
		/// <summary>
		/// Validates the visibility/collapsed state if a checkbox was
		/// checked/unchecked.
		/// </summary>
		private void CheckBox_Selected_Checked(object sender, RoutedEventArgs e)
		{
			// Find the correct linedata and store the visible flag
			int curveIndex = (int)(sender as CheckBox).Tag;
			// The Tag is cast to int and matched against LineIndex, so it must carry the index the
			// legend entry was created with. With no match, visibility is unchanged but the chart
			// is still redrawn.
			LineGraphData l_lineData = null;
			l_lineData = m_lineGraphData.Find(x => x.LineIndex == curveIndex);
			if (l_lineData != null)
				l_lineData.Visible = (sender as CheckBox).IsChecked.Value;

			// Security line visibility comes from the -2 legend entry rather than from a
			// LineGraphData; without such an entry the security lines stay hidden on redraw. Every
			// child of legendPanel is cast to LegendControl.
			bool l_showSecurity = false;
			foreach (LegendControl legend in legendPanel.Children)
			{
				if (legend.Index == -2)
				{
					l_showSecurity = legend.IsChecked;
				}
			}

			UpdateLines(l_showSecurity);
		}

		/// <summary>
		/// Recomputes the axis range from the visible entries, rescales the event and state lines
		/// to it, then removes and re-adds graphs so only visible curves remain. It relies on slots
		/// [0] and [1] of m_eventLineMarkersData, which SetCurves fills.
		/// </summary>
		private void UpdateLines(bool _showSecurity)
		{
			#region Determine New Max/Min values
			double localMin = double.MaxValue;
			double localMax = double.MinValue;

			// The range comes from each entry's stored MaxValue and MinValue, not from its points.
			// Limit entries count too, so a visible limit stays inside the range. Example: visible
			// curves up to 25 with a visible max limit of 30 give 30, then 30.15 after headroom.
			foreach (LineGraphData lineData in m_lineGraphData)
			{
				if (lineData.Visible)
				{
					if (lineData.MaxValue > localMax)
						localMax = lineData.MaxValue;
					if (lineData.MinValue < localMin)
						localMin = lineData.MinValue;
				}
			}

			//Last attempt to set right min or max values, in Empty Plotter Cases...
			if (localMax == double.MinValue)
				localMax = 1.0;
			if (localMin == double.MaxValue)
				localMin = 0.0;

			// 0.5 % headroom for every logger type, including the one GetValues gives 5 %.
			localMax = localMax + (localMax * 0.005);
			#endregion

			#region Re-Validate values of the Event Line Data and Markers with Max Min
			// Points are identified by exact equality with the levels stored last time: a point on
			// the old min moves to the new min, one on the old max moves to the new max, and
			// others stay. Example: old range 0 to 20.1 and new range 0 to 30.15 move every 20.1
			// point to 30.15.
			foreach (SerieOfValues line in m_eventLinesData.EventLines)
			{
				foreach (ValuePoint valuePoint in line.ValueList)
				{
					if (valuePoint.Value == m_eventLinesData.current_min)
						valuePoint.Value = localMin;
					else if (valuePoint.Value == m_eventLinesData.current_max)
						valuePoint.Value = localMax;
				}
			}
			// Storing the new levels lets the next toggle find these points again.
			m_eventLinesData.current_min = localMin;
			m_eventLinesData.current_max = localMax;

			foreach (SerieOfValues line in m_eventLineMarkersData.EventLines)
			{
				foreach (ValuePoint valuePoint in line.ValueList)
				{
					if (valuePoint.Value == m_eventLineMarkersData.current_min)
						valuePoint.Value = localMin;
					else if (valuePoint.Value == m_eventLineMarkersData.current_max)
						valuePoint.Value = localMax;
				}
			}
			// Same bookkeeping for the event lines and markers, whose points were all placed at
			// these two levels.
			m_eventLineMarkersData.current_min = localMin;
			m_eventLineMarkersData.current_max = localMax;
			#endregion

			#region Clear Event line graphs
			// Every tracked event graph is removed before new ones are added, so only one copy
			// stays on the plotter while the lists keep growing with each redraw.
			foreach (LineGraph l_lineGraph in m_eventLineGraphs)
			{
				if (plotter.Children.IndexOf(l_lineGraph) >= 0)
					plotter.Children.Remove(l_lineGraph);
			}
			//--------------------------------
			foreach (MarkerPointsGraph l_markeGraph in m_eventLineMarkers)
			{
				if (plotter.Children.IndexOf(l_markeGraph) >= 0)
					plotter.Children.Remove(l_markeGraph);
			}
			#endregion

			#region Plotter Cleanup
			// Clear currently used points
			foreach (LineGraphData l_logData in m_lineGraphData)
			{
				// Removing all curve graphs first and re-adding only visible entries hides
				// unchecked curves without discarding their LineGraph objects.
				foreach (LineGraph l_lineGraph in l_logData.Lines)
				{
					if (plotter.Children.IndexOf(l_lineGraph) >= 0)
					{
						plotter.Children.Remove(l_lineGraph);
					}
				}
			}

			foreach (LineGraphData l_logData in m_lineGraphData)
			{
				if (l_logData.Visible)
				{
					foreach (LineGraph l_lineGraph in l_logData.Lines)
					{
						if (plotter.Children.IndexOf(l_lineGraph) < 0)
						{
							plotter.Children.Add(l_lineGraph);
						}
					}
				}
			}
			#endregion
			
			// Event lines are rebuilt over the rescaled lists without new legend entries. Security
			// lines are rebuilt only when their legend box is checked and all four slots exist.
			AddEventLineAndMarkers(plotter, m_eventLineMarkersData.EventLines[0].ValueList, m_eventLineMarkersData.EventLines[1].ValueList, false);
			if (_showSecurity && (m_eventLineMarkersData.EventLines.Count >= 4))
			{
				AddSecurityEventLineAndMarkers(plotter,
													m_eventLineMarkersData.EventLines[2].ValueList,
													m_eventLineMarkersData.EventLines[3].ValueList, false);
			}

			UpdatePlotter();
		}

		/// <summary>
		/// Focuses the plotter and feeds synthetic key-down events through the InputManager: a
		/// minus key, then either FitToView if the view was fitted before, or a plus key. Any
		/// exception is swallowed.
		/// </summary>
		private void UpdatePlotter()
		{
			//Prevent and mitigate a crazy call to where a bug in Microsoft does not catch
			//an empty plotter resetting
			try
			{
				plotter.Focus();
				// The fitted state is read before the minus key changes the view.
				bool isFitted = plotter.Viewport.IsFittedToView;
				KeyEventArgs k = new KeyEventArgs(Keyboard.PrimaryDevice,
												Keyboard.PrimaryDevice.ActiveSource, 0,
												Key.OemMinus) { RoutedEvent = Keyboard.KeyDownEvent };
				InputManager.Current.ProcessInput(k);
				if (isFitted)
					plotter.FitToView();
				else
				{
					k = new KeyEventArgs(Keyboard.PrimaryDevice,
									Keyboard.PrimaryDevice.ActiveSource, 0,
									Key.OemPlus) { RoutedEvent = Keyboard.KeyDownEvent };
					InputManager.Current.ProcessInput(k);
				}
			}
			catch { }
		}

		/// <summary>
		/// The event line entry uses index -1 and gets no checkbox handlers, so toggling it
		/// triggers no redraw.
		/// </summary>
		private void AddEventLineToLegend()
		{
			legendPanel.Children.Add(new LegendControl(-1, System.Windows.Media.Colors.Black, FindResource("Legend_Event").ToString()));
		}

		/// <summary>
		/// CheckBox_Selected_Checked looks for index -2 to decide whether the security lines are
		/// redrawn.
		/// </summary>
		private void AddSpecialEventLineToLegend()
		{
			var newObj = new LegendControl(-2, System.Windows.Media.Colors.Wheat, FindResource("Legend_StatusEvent").ToString());
			newObj.checkBox_Selected.Checked += new RoutedEventHandler(CheckBox_Selected_Checked);
			newObj.checkBox_Selected.Unchecked += new RoutedEventHandler(CheckBox_Selected_Checked);
			legendPanel.Children.Add(newObj);
		}

		/// <summary>
		/// Builds one legend entry per data curve, with indexes 0, 1, ... and colors from a freshly
		/// reset NextColor, so each entry matches the color and LineIndex of series i drawn in
		/// SetCurves. Unit strings are read by position, so a non-null _unitStrings must hold as
		/// many entries as the branch reads. Every entry's checkbox triggers
		/// CheckBox_Selected_Checked.
		/// </summary>
		private void AddCurvesToLegend(int numAxis, string _telidProductName, string[] _unitStrings)
		{
			LegendControl newLegendControl;
			int curveIndex = 0;
			switch (_telidProductName)
			{
				case "TELID® 322.3D BE":
				case "TELID® 382.i":
				case "TELID® 382.3D":
				case "TELID® 382.LT":
				case "TELID® 382.TT":
				case "TELID® 322.3D":
				case "TELID® 322":
				case "TELID® 382i":
					m_colorPointer = -1;

					// Axis entries appear only with exactly three curves, matching GetCurveNames;
					// otherwise no curve entries appear.
					if (numAxis == 3)
					{
						// x, y, z display of shock curve (highest value of all 3)
						newLegendControl = new LegendControl(curveIndex++, NextColor, FindResource("Legend_xAxis").ToString());
						if (_unitStrings != null && !string.IsNullOrEmpty(_unitStrings[0]))
							newLegendControl.CurveName += " (" + _unitStrings[0] + ")";
						newLegendControl.checkBox_Selected.Checked += new RoutedEventHandler(CheckBox_Selected_Checked);
						newLegendControl.checkBox_Selected.Unchecked += new RoutedEventHandler(CheckBox_Selected_Checked);
						legendPanel.Children.Add(newLegendControl);

						newLegendControl = new LegendControl(curveIndex++, NextColor, FindResource("Legend_yAxis").ToString());
						if (_unitStrings != null && !string.IsNullOrEmpty(_unitStrings[1]))
							newLegendControl.CurveName += " (" + _unitStrings[1] + ")";
						newLegendControl.checkBox_Selected.Checked += new RoutedEventHandler(CheckBox_Selected_Checked);
						newLegendControl.checkBox_Selected.Unchecked += new RoutedEventHandler(CheckBox_Selected_Checked);
						legendPanel.Children.Add(newLegendControl);

						newLegendControl = new LegendControl(curveIndex++, NextColor, FindResource("Legend_zAxis").ToString());
						if (_unitStrings != null && !string.IsNullOrEmpty(_unitStrings[2]))
							newLegendControl.CurveName += " (" + _unitStrings[2] + ")";
						newLegendControl.checkBox_Selected.Checked += new RoutedEventHandler(CheckBox_Selected_Checked);
						newLegendControl.checkBox_Selected.Unchecked += new RoutedEventHandler(CheckBox_Selected_Checked);
						legendPanel.Children.Add(newLegendControl);
					}
					break;

				case "TELID® 521":
				case "TELID® BAST":
					// Entries appear only with exactly four curves; the temperature entry is added
					// last and starts unchecked.
					m_colorPointer = -1;

					if (numAxis == 4)
					{
						// x, y, z display of shock curve (highest value of all 3)
						newLegendControl = new LegendControl(curveIndex++, NextColor, FindResource("Legend_xAxis").ToString());
						if (_unitStrings != null && !string.IsNullOrEmpty(_unitStrings[0]))
							newLegendControl.CurveName += " (" + _unitStrings[0] + ")";
						newLegendControl.checkBox_Selected.Checked += new RoutedEventHandler(CheckBox_Selected_Checked);
						newLegendControl.checkBox_Selected.Unchecked += new RoutedEventHandler(CheckBox_Selected_Checked);
						legendPanel.Children.Add(newLegendControl);

						newLegendControl = new LegendControl(curveIndex++, NextColor, FindResource("Legend_yAxis").ToString());
						if (_unitStrings != null && !string.IsNullOrEmpty(_unitStrings[1]))
							newLegendControl.CurveName += " (" + _unitStrings[1] + ")";
						newLegendControl.checkBox_Selected.Checked += new RoutedEventHandler(CheckBox_Selected_Checked);
						newLegendControl.checkBox_Selected.Unchecked += new RoutedEventHandler(CheckBox_Selected_Checked);
						legendPanel.Children.Add(newLegendControl);

						newLegendControl = new LegendControl(curveIndex++, NextColor, FindResource("Legend_zAxis").ToString());
						if (_unitStrings != null && !string.IsNullOrEmpty(_unitStrings[2]))
							newLegendControl.CurveName += " (" + _unitStrings[2] + ")";
						newLegendControl.checkBox_Selected.Checked += new RoutedEventHandler(CheckBox_Selected_Checked);
						newLegendControl.checkBox_Selected.Unchecked += new RoutedEventHandler(CheckBox_Selected_Checked);
						legendPanel.Children.Add(newLegendControl);

						newLegendControl = new LegendControl(curveIndex++, NextColor, FindResource("Legend_Temperature").ToString());
						if (_unitStrings != null && !string.IsNullOrEmpty(_unitStrings[3]))
							newLegendControl.CurveName += " (" + _unitStrings[3] + ")";
						newLegendControl.checkBox_Selected.Checked += new RoutedEventHandler(CheckBox_Selected_Checked);
						newLegendControl.checkBox_Selected.Unchecked += new RoutedEventHandler(CheckBox_Selected_Checked);
						legendPanel.Children.Add(newLegendControl);
						// Set after the checkbox handlers are attached.
						newLegendControl.IsChecked = false;
					}
					break;
				case "TELID® 332":
					// Humidity (vital), temperature (, input) 
					m_colorPointer = -1;
					newLegendControl = new LegendControl(curveIndex++, NextColor, FindResource("Legend_Humidity").ToString());
					if (_unitStrings != null && !string.IsNullOrEmpty(_unitStrings[0]))
						newLegendControl.CurveName += " (" + _unitStrings[0] + ")";
					newLegendControl.checkBox_Selected.Checked += new RoutedEventHandler(CheckBox_Selected_Checked);
					newLegendControl.checkBox_Selected.Unchecked += new RoutedEventHandler(CheckBox_Selected_Checked);
					legendPanel.Children.Add(newLegendControl);
					// Mirrors GetCurveNames: with more than two curves, temperature and input
					// follow humidity; otherwise only input follows, using unit index 1.
					if (numAxis > 2)
					{
						newLegendControl = new LegendControl(curveIndex++, NextColor, FindResource("Legend_Temperature").ToString());
						if (_unitStrings != null && !string.IsNullOrEmpty(_unitStrings[1]))
							newLegendControl.CurveName += " (" + _unitStrings[1] + ")";
						newLegendControl.checkBox_Selected.Checked += new RoutedEventHandler(CheckBox_Selected_Checked);
						newLegendControl.checkBox_Selected.Unchecked += new RoutedEventHandler(CheckBox_Selected_Checked);
						legendPanel.Children.Add(newLegendControl);

						newLegendControl = new LegendControl(curveIndex++, NextColor, FindResource("Legend_Input").ToString());
						if (_unitStrings != null && !string.IsNullOrEmpty(_unitStrings[2]))
							newLegendControl.CurveName += " (" + _unitStrings[2] + ")";
						newLegendControl.checkBox_Selected.Checked += new RoutedEventHandler(CheckBox_Selected_Checked);
						newLegendControl.checkBox_Selected.Unchecked += new RoutedEventHandler(CheckBox_Selected_Checked);
						legendPanel.Children.Add(newLegendControl);
					}
					else
					{
						newLegendControl = new LegendControl(curveIndex++, NextColor, FindResource("Legend_Input").ToString());
						if (_unitStrings != null && !string.IsNullOrEmpty(_unitStrings[1]))
							newLegendControl.CurveName += " (" + _unitStrings[1] + ")";
						newLegendControl.checkBox_Selected.Checked += new RoutedEventHandler(CheckBox_Selected_Checked);
						newLegendControl.checkBox_Selected.Unchecked += new RoutedEventHandler(CheckBox_Selected_Checked);
						legendPanel.Children.Add(newLegendControl);
					}
					break;
				case "TELID® 341":
				case "TELID® 342":
				case "TELID® 343":
				case "TELID® 343.HTK":
					m_colorPointer = -1;
					newLegendControl = new LegendControl(curveIndex++, NextColor, FindResource("Legend_Pressure").ToString());
					if (_unitStrings != null && !string.IsNullOrEmpty(_unitStrings[0]))
						newLegendControl.CurveName += " (" + _unitStrings[0] + ")";
					newLegendControl.checkBox_Selected.Checked += new RoutedEventHandler(CheckBox_Selected_Checked);
					newLegendControl.checkBox_Selected.Unchecked += new RoutedEventHandler(CheckBox_Selected_Checked);
					legendPanel.Children.Add(newLegendControl);

					newLegendControl = new LegendControl(curveIndex++, NextColor, FindResource("Legend_Temperature").ToString());
					if (_unitStrings != null && !string.IsNullOrEmpty(_unitStrings[1]))
						newLegendControl.CurveName += " (" + _unitStrings[1] + ")";
					newLegendControl.checkBox_Selected.Checked += new RoutedEventHandler(CheckBox_Selected_Checked);
					newLegendControl.checkBox_Selected.Unchecked += new RoutedEventHandler(CheckBox_Selected_Checked);
					legendPanel.Children.Add(newLegendControl);

					break;
				// Two temperature entries follow pressure, matching the three names from
				// GetCurveNames.
				case "TELID® 343.eco":
					m_colorPointer = -1;
					newLegendControl = new LegendControl(curveIndex++, NextColor, FindResource("Legend_Pressure").ToString());
					if (_unitStrings != null && !string.IsNullOrEmpty(_unitStrings[0]))
						newLegendControl.CurveName += " (" + _unitStrings[0] + ")";
					newLegendControl.checkBox_Selected.Checked += new RoutedEventHandler(CheckBox_Selected_Checked);
					newLegendControl.checkBox_Selected.Unchecked += new RoutedEventHandler(CheckBox_Selected_Checked);
					legendPanel.Children.Add(newLegendControl);

					newLegendControl = new LegendControl(curveIndex++, NextColor, FindResource("Legend_Temperature").ToString());
					if (_unitStrings != null && !string.IsNullOrEmpty(_unitStrings[1]))
						newLegendControl.CurveName += " (" + _unitStrings[1] + ")";
					newLegendControl.checkBox_Selected.Checked += new RoutedEventHandler(CheckBox_Selected_Checked);
					newLegendControl.checkBox_Selected.Unchecked += new RoutedEventHandler(CheckBox_Selected_Checked);
					legendPanel.Children.Add(newLegendControl);

					newLegendControl = new LegendControl(curveIndex++, NextColor, FindResource("Legend_Temperature").ToString());
					if (_unitStrings != null && !string.IsNullOrEmpty(_unitStrings[2]))
						newLegendControl.CurveName += " (" + _unitStrings[2] + ")";
					newLegendControl.checkBox_Selected.Checked += new RoutedEventHandler(CheckBox_Selected_Checked);
					newLegendControl.checkBox_Selected.Unchecked += new RoutedEventHandler(CheckBox_Selected_Checked);
					legendPanel.Children.Add(newLegendControl);
					break;

				// Five channel entries regardless of numAxis; the resource format receives the
				// channel numbers 0 to 4.
				case "TELID® 352.5K":
					m_colorPointer = -1;
					newLegendControl = new LegendControl(curveIndex++, NextColor, string.Format(FindResource("Legend_Channel_Format").ToString(), 0));
					if (_unitStrings != null && !string.IsNullOrEmpty(_unitStrings[0]))
						newLegendControl.CurveName += " (" + _unitStrings[0] + ")";
					newLegendControl.checkBox_Selected.Checked += new RoutedEventHandler(CheckBox_Selected_Checked);
					newLegendControl.checkBox_Selected.Unchecked += new RoutedEventHandler(CheckBox_Selected_Checked);
					legendPanel.Children.Add(newLegendControl);

					newLegendControl = new LegendControl(curveIndex++, NextColor, string.Format(FindResource("Legend_Channel_Format").ToString(), 1));
					if (_unitStrings != null && !string.IsNullOrEmpty(_unitStrings[1]))
						newLegendControl.CurveName += " (" + _unitStrings[1] + ")";
					newLegendControl.checkBox_Selected.Checked += new RoutedEventHandler(CheckBox_Selected_Checked);
					newLegendControl.checkBox_Selected.Unchecked += new RoutedEventHandler(CheckBox_Selected_Checked);
					legendPanel.Children.Add(newLegendControl);

					newLegendControl = new LegendControl(curveIndex++, NextColor, string.Format(FindResource("Legend_Channel_Format").ToString(), 2));
					if (_unitStrings != null && !string.IsNullOrEmpty(_unitStrings[2]))
						newLegendControl.CurveName += " (" + _unitStrings[2] + ")";
					newLegendControl.checkBox_Selected.Checked += new RoutedEventHandler(CheckBox_Selected_Checked);
					newLegendControl.checkBox_Selected.Unchecked += new RoutedEventHandler(CheckBox_Selected_Checked);
					legendPanel.Children.Add(newLegendControl);

					newLegendControl = new LegendControl(curveIndex++, NextColor, string.Format(FindResource("Legend_Channel_Format").ToString(), 3));
					if (_unitStrings != null && !string.IsNullOrEmpty(_unitStrings[3]))
						newLegendControl.CurveName += " (" + _unitStrings[3] + ")";
					newLegendControl.checkBox_Selected.Checked += new RoutedEventHandler(CheckBox_Selected_Checked);
					newLegendControl.checkBox_Selected.Unchecked += new RoutedEventHandler(CheckBox_Selected_Checked);
					legendPanel.Children.Add(newLegendControl);

					newLegendControl = new LegendControl(curveIndex++, NextColor, string.Format(FindResource("Legend_Channel_Format").ToString(), 4));
					if (_unitStrings != null && !string.IsNullOrEmpty(_unitStrings[4]))
						newLegendControl.CurveName += " (" + _unitStrings[4] + ")";
					newLegendControl.checkBox_Selected.Checked += new RoutedEventHandler(CheckBox_Selected_Checked);
					newLegendControl.checkBox_Selected.Unchecked += new RoutedEventHandler(CheckBox_Selected_Checked);
					legendPanel.Children.Add(newLegendControl);
					break;
				// The VWC label is a fixed string; temperature appears only with more than one
				// curve.
				case "TELID® 354.02":
					m_colorPointer = -1;
					newLegendControl = new LegendControl(curveIndex++, NextColor, "VWC");
					if (_unitStrings != null && !string.IsNullOrEmpty(_unitStrings[0]))
						newLegendControl.CurveName += " (" + _unitStrings[0] + ")";
					newLegendControl.checkBox_Selected.Checked += new RoutedEventHandler(CheckBox_Selected_Checked);
					newLegendControl.checkBox_Selected.Unchecked += new RoutedEventHandler(CheckBox_Selected_Checked);
					legendPanel.Children.Add(newLegendControl);
					if (numAxis > 1)
					{
						newLegendControl = new LegendControl(curveIndex++, NextColor, FindResource("Legend_Temperature").ToString());
						if (_unitStrings != null && !string.IsNullOrEmpty(_unitStrings[1]))
							newLegendControl.CurveName += " (" + _unitStrings[1] + ")";
						newLegendControl.checkBox_Selected.Checked += new RoutedEventHandler(CheckBox_Selected_Checked);
						newLegendControl.checkBox_Selected.Unchecked += new RoutedEventHandler(CheckBox_Selected_Checked);
						legendPanel.Children.Add(newLegendControl);
					}
					break;
				case "TELID® 371.use":
					m_colorPointer = -1;
					newLegendControl = new LegendControl(curveIndex++, NextColor, FindResource("Legend_State").ToString());
					if (_unitStrings != null && !string.IsNullOrEmpty(_unitStrings[0]))
						newLegendControl.CurveName += " (" + _unitStrings[0] + ")";
					newLegendControl.checkBox_Selected.Checked += new RoutedEventHandler(CheckBox_Selected_Checked);
					newLegendControl.checkBox_Selected.Unchecked += new RoutedEventHandler(CheckBox_Selected_Checked);
					legendPanel.Children.Add(newLegendControl);
					break;
				case "TELID® 332.nfc":
					// Humidity (vital), temperature (, input) 
					m_colorPointer = -1;
					newLegendControl = new LegendControl(curveIndex++, NextColor, FindResource("Legend_Humidity").ToString());
					if (_unitStrings != null && !string.IsNullOrEmpty(_unitStrings[0]))
						newLegendControl.CurveName += " (" + _unitStrings[0] + ")";
					newLegendControl.checkBox_Selected.Checked += new RoutedEventHandler(CheckBox_Selected_Checked);
					newLegendControl.checkBox_Selected.Unchecked += new RoutedEventHandler(CheckBox_Selected_Checked);
					legendPanel.Children.Add(newLegendControl);

					newLegendControl = new LegendControl(curveIndex++, NextColor, FindResource("Legend_Temperature").ToString());
					if (_unitStrings != null && !string.IsNullOrEmpty(_unitStrings[1]))
						newLegendControl.CurveName += " (" + _unitStrings[1] + ")";
					newLegendControl.checkBox_Selected.Checked += new RoutedEventHandler(CheckBox_Selected_Checked);
					newLegendControl.checkBox_Selected.Unchecked += new RoutedEventHandler(CheckBox_Selected_Checked);
					legendPanel.Children.Add(newLegendControl);
					break;
				case "TELID® 392.nfc":
					m_colorPointer = -1;
					newLegendControl = new LegendControl(curveIndex++, NextColor, FindResource("Legend_Temperature").ToString());
					if (_unitStrings != null && !string.IsNullOrEmpty(_unitStrings[0]))
						newLegendControl.CurveName += " (" + _unitStrings[0] + ")";
					newLegendControl.checkBox_Selected.Checked += new RoutedEventHandler(CheckBox_Selected_Checked);
					newLegendControl.checkBox_Selected.Unchecked += new RoutedEventHandler(CheckBox_Selected_Checked);
					legendPanel.Children.Add(newLegendControl);

					newLegendControl = new LegendControl(curveIndex++, NextColor, FindResource("Legend_Humidity").ToString());
					if (_unitStrings != null && !string.IsNullOrEmpty(_unitStrings[1]))
						newLegendControl.CurveName += " (" + _unitStrings[1] + ")";
					newLegendControl.checkBox_Selected.Checked += new RoutedEventHandler(CheckBox_Selected_Checked);
					newLegendControl.checkBox_Selected.Unchecked += new RoutedEventHandler(CheckBox_Selected_Checked);
					legendPanel.Children.Add(newLegendControl);

					newLegendControl = new LegendControl(curveIndex++, NextColor, FindResource("Legend_Pressure").ToString());
					if (_unitStrings != null && !string.IsNullOrEmpty(_unitStrings[2]))
						newLegendControl.CurveName += " (" + _unitStrings[2] + ")";
					newLegendControl.checkBox_Selected.Checked += new RoutedEventHandler(CheckBox_Selected_Checked);
					newLegendControl.checkBox_Selected.Unchecked += new RoutedEventHandler(CheckBox_Selected_Checked);
					legendPanel.Children.Add(newLegendControl);
					break;
				case "TELID® 391.l.nfc":
					m_colorPointer = -1;
					newLegendControl = new LegendControl(curveIndex++, NextColor, FindResource("Legend_LightIntensity").ToString());
					if (_unitStrings != null && !string.IsNullOrEmpty(_unitStrings[0]))
						newLegendControl.CurveName += " (" + _unitStrings[0] + ")";
					newLegendControl.checkBox_Selected.Checked += new RoutedEventHandler(CheckBox_Selected_Checked);
					newLegendControl.checkBox_Selected.Unchecked += new RoutedEventHandler(CheckBox_Selected_Checked);
					legendPanel.Children.Add(newLegendControl);

					newLegendControl = new LegendControl(curveIndex++, NextColor, FindResource("Legend_UvIndex").ToString());
					if (_unitStrings != null && !string.IsNullOrEmpty(_unitStrings[1]))
						newLegendControl.CurveName += " (" + _unitStrings[1] + ")";
					newLegendControl.checkBox_Selected.Checked += new RoutedEventHandler(CheckBox_Selected_Checked);
					newLegendControl.checkBox_Selected.Unchecked += new RoutedEventHandler(CheckBox_Selected_Checked);
					legendPanel.Children.Add(newLegendControl);

					newLegendControl = new LegendControl(curveIndex++, NextColor, FindResource("Legend_Temperature").ToString());
					if (_unitStrings != null && !string.IsNullOrEmpty(_unitStrings[2]))
						newLegendControl.CurveName += " (" + _unitStrings[2] + ")";
					newLegendControl.checkBox_Selected.Checked += new RoutedEventHandler(CheckBox_Selected_Checked);
					newLegendControl.checkBox_Selected.Unchecked += new RoutedEventHandler(CheckBox_Selected_Checked);
					legendPanel.Children.Add(newLegendControl);
					break;
				// Any unlisted type gets one temperature entry, even when more curves were drawn;
				// those extra curves then have no legend checkbox.
				default:
					m_colorPointer = -1;
					newLegendControl = new LegendControl(curveIndex++, NextColor, FindResource("Legend_Temperature").ToString());
					if (_unitStrings != null && !string.IsNullOrEmpty(_unitStrings[0]))
						newLegendControl.CurveName += " (" + _unitStrings[0] + ")";
					newLegendControl.checkBox_Selected.Checked += new RoutedEventHandler(CheckBox_Selected_Checked);
					newLegendControl.checkBox_Selected.Unchecked += new RoutedEventHandler(CheckBox_Selected_Checked);
					legendPanel.Children.Add(newLegendControl);
					break;
			}
		}
#endregion
#region Misc
		/// <summary>
		/// Responsible for saving the content of the current plotter to a
		/// resized temporary .png file, which can be used within for a report.
		/// </summary>
		/// <returns>The full path and name of the temporary .png file</returns>
		public string SaveTempFile()
		{
			// Takes the plotter out of the window and renders it off-screen at 850 by 522. It
			// writes a PNG to a fixed temp file, reloads it decoded to 720 by 522, saves that
			// under a new GUID name, deletes the intermediate file and puts the plotter back into
			// root.
			Tracer.WriteLine("SaveTempFile function called");
			//Create unique temp png, we will doing conversions and later save as PDF
			string lTempToPngPath = Path.GetTempPath() + Guid.NewGuid().ToString() + ".png";
			Tracer.WriteLine("Temporal filename: "+lTempToPngPath);

			// Render size in device-independent units; at the 96 dpi used below, this is also the
			// pixel size.
			const int lWidth = 850;
			const int lHeight = 522;

			Size lSize = new Size(lWidth, lHeight); // value set with the PrintCapabilities of Printer, to get right physical width + height

			// --- load of the content: creation of the new source (from current plotter) and measuring (rendering) ---
			root.Children.Remove(this.plotter);
			// The plotter was removed from root above because a WPF element can have only one
			// parent and it goes into a temporary Grid below. Here it is laid out at the fixed
			// size.
			this.plotter.Measure(lSize);
			this.plotter.Arrange(new Rect(0, 0, lSize.Width, lSize.Height));
			this.plotter.PerformLoad(); // this method must be called for telling content that is now load correctly
			this.plotter.UpdateLayout();
			this.plotter.InvalidateVisual();

			// this whole thing is definetly needed to ensure valid plotter content alignment..!
			Grid lGrid = new Grid();
			lGrid.Children.Add(this.plotter);
			// At 96 dpi one unit is one pixel, so the bitmap is exactly 850 by 522 pixels.
			RenderTargetBitmap lRenderTargetBitmap = new RenderTargetBitmap((int)lSize.Width, (int)lSize.Height,
					96, 96, PixelFormats.Pbgra32); // very important alignment values (use them for convert mm to pixel, and backwards)
			lGrid.Measure(lSize);
			lGrid.Arrange(new Rect(0, 0, lSize.Width, lSize.Height));
			lRenderTargetBitmap.Render(lGrid);

			PngBitmapEncoder lPngBitmapEncoder = new PngBitmapEncoder(); // encoder can be set to the required picture format
			lPngBitmapEncoder.Frames.Add(BitmapFrame.Create(lRenderTargetBitmap));

			//First file to Shrink its size, we we could do it directly on the memory instead of saving a file,
			//however the time demands for this instance of the app are pretty strict...
			string lFileToResize = Path.GetTempPath() + "TELIDReportToResize.png";
			// The intermediate file has a fixed name in the temp folder, so a leftover from an
			// earlier call is deleted first. A failed delete is ignored, and FileMode.Create below
			// overwrites the file anyway.
			if (File.Exists(lFileToResize))
			{
				try
				{
					System.IO.File.Delete(lFileToResize);
				}
				catch { }
			}

			using (FileStream lFileStream = new FileStream(lFileToResize, FileMode.Create))
			{
				lPngBitmapEncoder.Save(lFileStream);
				Tracer.WriteLine("Temporary file to resize saved");
			}

			BitmapImage bitmapImage = new BitmapImage();
			// With both decode sizes set, the width shrinks from 850 to 720 (about 0.85) while the
			// height stays 522, so the image is squeezed horizontally only. OnLoad reads the whole
			// stream during EndInit, which lets the using block close the file right after.
			using (FileStream lFileStream = new FileStream(lFileToResize, FileMode.Open))
			{
				bitmapImage.BeginInit();
				bitmapImage.DecodePixelWidth = 720; // minimum jpeg size for A4 report
				bitmapImage.DecodePixelHeight = 522;
				bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
				bitmapImage.StreamSource = lFileStream;
				bitmapImage.EndInit();
			}
			//--------

			//This is the second and final step, where we first convert this to png, then save it.
			PngBitmapEncoder pngEncoder = new PngBitmapEncoder();
			// The downsized image is encoded again as PNG for the final file.
			pngEncoder.Frames.Add(BitmapFrame.Create(bitmapImage));

			//Remove previous file, the report writer is not capable of overwriting files
			if (File.Exists(lTempToPngPath))
			{
				try
				{
					System.IO.File.Delete(lTempToPngPath);
				}
				catch { }
			}

			using (FileStream lFileStream = new FileStream(lTempToPngPath, FileMode.Create))
			{
				//This will leave only a png file to be used later on the report.
				pngEncoder.Save(lFileStream);
				Tracer.WriteLine("Temporary file saved");
			}
			
			//----
			//Remove Growing png used to resize
			try
			{
				// The intermediate file is deleted once the final PNG exists; a failure is
				// ignored.
				System.IO.File.Delete(lFileToResize);
			}
			catch { }

			// The plotter leaves the Grid before going back into root. Add appends it, so it
			// becomes root's last child.
			lGrid.Children.Remove(this.plotter);
			root.Children.Add(plotter);

			// The GUID-named PNG is not deleted here.
			return lTempToPngPath;
		}

		/// <summary>
		/// Cuts at the first dot, keeps the text up to and including the first underscore at or
		/// after index 6, drops everything through the first underscore, removes the trailing
		/// underscore, and cuts at any remaining last underscore. Example: 'aa_bbbb_cc_dd.log'
		/// becomes 'aa_bbbb_cc_dd', then 'aa_bbbb_', then 'bbbb_', then 'bbbb'. A name without a
		/// dot, or with fewer than six characters before it, throws.
		/// </summary>
		private string GetSerialNumberFromFileName(string _filename)
		{
			int temp = _filename.IndexOf(".");
			string returnValue = _filename.Remove(temp);

			temp = returnValue.IndexOf("_", 6) + 1;
			returnValue = returnValue.Remove(temp);

			temp = returnValue.IndexOf("_") + 1;
			returnValue = returnValue.Substring(temp);

			returnValue = returnValue.Remove(returnValue.Length - 1);

			temp = returnValue.LastIndexOf("_");
			if (temp != -1)
				returnValue = returnValue.Remove(temp);
			return returnValue;
		}

		/// <summary>
		/// Takes the text after the first underscore at or after index 6, up to the first dot, then
		/// turns double underscores into a space and single ones into dots. Example:
		/// 'aa_bbbb_cc_dd__ee_ff.log' gives 'cc_dd__ee_ff', then 'cc.dd ee.ff'. A name without a
		/// dot makes Remove throw.
		/// </summary>
		private string GetDateTimeFromFileName(string _filename)
		{
			int temp = _filename.IndexOf(".");
			string returnValue = _filename.Remove(temp);

			temp = returnValue.IndexOf("_", 6) + 1;
			returnValue = returnValue.Substring(temp);

			returnValue = returnValue.Replace("__", " ").Replace("_", ".");
			return returnValue;
		}

		/// <summary>
		/// Converts a plotter x coordinate back to a DateTime using the same date axis as every x
		/// mapping here.
		/// </summary>
		public DateTime GetTimeFromDouble(double _value)
		{
			return dateAxis.ConvertFromDouble(_value);
		}

		/// <summary>
		/// Closes the tooltip when the pointer leaves a data curve; does nothing while no tooltip
		/// exists.
		/// </summary>
		private void Line_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
		{
			if (m_ToolTip != null)
			{
				m_ToolTip.IsOpen = false;
			}
		}

		private void Line_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
		{
		}
#endregion

#region PDF Report Generation
		/// <summary>
		/// Sets no TELIDReportPDF flag before starting the report.
		/// </summary>
		private void Button_Selected_Click(object sender, RoutedEventArgs e)
		{
			Tracer.WriteLine("Selected button pressed");
			StartSelectedSamplesReport();
		}

		/// <summary>
		/// Sets the static A0 flag, which Thread_PDF checks first to choose the '_A0' suffix.
		/// </summary>
		private void Button_A0_Click(object sender, RoutedEventArgs e)
		{
			Tracer.WriteLine("A0 button pressed");
			TELIDReportPDF.AddA0Value = true;
			StartSelectedSamplesReport();
		}

		/// <summary>
		/// Sets the static F0 flag, checked second in Thread_PDF.
		/// </summary>
		private void Button_F0_Click(object sender, RoutedEventArgs e)
		{
			Tracer.WriteLine("F0 button pressed");
			TELIDReportPDF.AddF0Value = true;
			StartSelectedSamplesReport();
		}

		/// <summary>
		/// Sets the static F93.3 flag, checked third in Thread_PDF.
		/// </summary>
		private void Button_F93_3_Click(object sender, RoutedEventArgs e)
		{
			Tracer.WriteLine("F93.3 button pressed");
			TELIDReportPDF.AddF933Value = true;
			StartSelectedSamplesReport();
		}

		/// <summary>
		/// Sets the static custom flag, checked fourth in Thread_PDF.
		/// </summary>
		private void Button_CustomEquiv_Click(object sender, RoutedEventArgs e)
		{
			Tracer.WriteLine("CustomEquiv button pressed");
			TELIDReportPDF.AddCustomEquivValue = true;
			StartSelectedSamplesReport();
		}

		private void StartSelectedSamplesReport()
		{
			// Viewport corners are read here on the UI thread because the plotter may only be
			// touched from the thread that owns it; the report thread receives the copies in
			// m_mins and m_maxs.
			m_mins = plotter.Viewport.Visible.XMinYMin;
			m_maxs = plotter.Viewport.Visible.XMaxYMax;

			//Show progressbar dialog
			m_dialogProgressbar = new ReportProgressWindow() { Owner = this };
			// The progress window is shown owned by this window, before the worker starts.
			m_dialogProgressbar.Show();
			Tracer.WriteLine("PDF Report progress window initialized and open");

			//to not have a frozen painting (MixedOnGDIError), use another thread
			Thread threadForPDF = new Thread(Thread_PDF);
			// WPF requires an STA thread for creating UI objects, so the worker is set to STA
			// before it starts.
			threadForPDF.SetApartmentState(ApartmentState.STA);
			Tracer.WriteLine("PDF Generator thread initialized");
			threadForPDF.Start();
			Tracer.WriteLine("PDF Generator thread started");
		}

		private void Thread_PDF()
		{
			// Builds the report name from the log name without its extension, plus a suffix chosen
			// by the first set flag in the order A0, F0, F93.3, Custom, otherwise Selected. If
			// that name exists in ReportPath, it tries ' (0)', ' (1)', ... until a free name is
			// found. Example: 'x.log' gives 'x_A0.pdf', or 'x_A0 (0).pdf' when that exists.
			// LastIndexOf returns -1 without a dot, and Remove then throws outside the try.
			int indexPoint = m_filename.LastIndexOf(".");
			string l_filenameToSave = m_filename.Remove(indexPoint);
			try
			{
				//ensure not to have an existing *_.pdf
				if (TELIDReportPDF.AddA0Value)
				{
					if (File.Exists(m_LogSettings.ReportPath + l_filenameToSave + "_A0.pdf"))
					{
						for (int index = 0; index < int.MaxValue; index++)
						{
							// The whole name is rebuilt from the stem on each try, so only the
							// counter changes.
							l_filenameToSave = m_filename.Remove(indexPoint) + "_A0" + " (" + index + ")" + ".pdf";
							if (!File.Exists(m_LogSettings.ReportPath + l_filenameToSave))
								break;
						}
					}
					else
					{
						l_filenameToSave += "_A0.pdf";
					}
					TELIDReportPDF.SaveReport(m_localContents, m_LogSettings.ReportPath + l_filenameToSave, m_mins, m_maxs);
				}
				else if (TELIDReportPDF.AddF0Value)
				{
					if (File.Exists(m_LogSettings.ReportPath + l_filenameToSave + "_F0.pdf"))
					{
						for (int index = 0; index < int.MaxValue; index++)
						{
							l_filenameToSave = m_filename.Remove(indexPoint) + "_F0" + " (" + index + ")" + ".pdf";
							if (!File.Exists(m_LogSettings.ReportPath + l_filenameToSave))
								break;
						}
					}
					else
					{
						l_filenameToSave += "_F0.pdf";
					}
					TELIDReportPDF.SaveReport(m_localContents, m_LogSettings.ReportPath + l_filenameToSave, m_mins, m_maxs);
				}
				else if (TELIDReportPDF.AddF933Value)
				{
					if (File.Exists(m_LogSettings.ReportPath + l_filenameToSave + "_F93.3.pdf"))
					{
						for (int index = 0; index < int.MaxValue; index++)
						{
							l_filenameToSave = m_filename.Remove(indexPoint) + "_F93.3" + " (" + index + ")" + ".pdf";
							if (!File.Exists(m_LogSettings.ReportPath + l_filenameToSave))
								break;
						}
					}
					else
					{
						l_filenameToSave += "_F93.3.pdf";
					}
					TELIDReportPDF.SaveReport(m_localContents, m_LogSettings.ReportPath + l_filenameToSave, m_mins, m_maxs);
				}
				else if (TELIDReportPDF.AddCustomEquivValue)
				{
					if (File.Exists(m_LogSettings.ReportPath + l_filenameToSave + "_Custom.pdf"))
					{
						for (int index = 0; index < int.MaxValue; index++)
						{
							l_filenameToSave = m_filename.Remove(indexPoint) + "_Custom" + " (" + index + ")" + ".pdf";
							if (!File.Exists(m_LogSettings.ReportPath + l_filenameToSave))
								break;
						}
					}
					else
					{
						l_filenameToSave += "_Custom.pdf";
					}
					TELIDReportPDF.SaveReport(m_localContents, m_LogSettings.ReportPath + l_filenameToSave, m_mins, m_maxs);
				}
				else
				{
					if (File.Exists(m_LogSettings.ReportPath + l_filenameToSave + "_Selected.pdf"))
					{
						for (int index = 0; index < int.MaxValue; index++)
						{
							l_filenameToSave = m_filename.Remove(indexPoint) + "_Selected" + " (" + index + ")" + ".pdf";
							if (!File.Exists(m_LogSettings.ReportPath + l_filenameToSave))
								break;
						}
					}
					else
					{
						l_filenameToSave += "_Selected.pdf";
					}
					TELIDReportPDF.SaveReport(m_localContents, m_LogSettings.ReportPath + l_filenameToSave, m_mins, m_maxs);
				}
			}
			catch (Exception e)
			{
				// A MessageBox owned by this window must be shown on the UI thread, hence
				// Dispatcher.Invoke from this worker thread; the error is also written to the
				// trace.
				Dispatcher.Invoke(new Action(() => MessageBox.Show(this, e.Message, FindResource("MessageBoxCaption_ErrorGenerate").ToString(), MessageBoxButton.OK, MessageBoxImage.Warning)));
				Tracer.WriteLine("Thread_PDF function of GraphWindow");
				Tracer.WriteLine(e.ToString());
				Tracer.WriteLine(e.Message);
			}
		}
#endregion
	}
}
