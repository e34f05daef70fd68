/*
 * Shows a saved data log as a chart in a window and creates PDF reports from it. SetGraph keeps
 * the log contents and turns the equivalent exposition times group on or off by logger type. The
 * window's Loaded event then passes those contents to SetCurves, and the legend checkboxes show or
 * hide groups of lines. Each report button saves the zoomed visible range into m_mins/m_maxs,
 * opens a progress window and starts Thread_PDF on a separate STA thread. That thread picks a free
 * output name and calls TELIDReportPDF.SaveReport with the stored contents and limits, so those
 * fields must be set before the thread starts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Microsoft.Research.DynamicDataDisplay.DataSources;
using Microsoft.Research.DynamicDataDisplay;
using Microsoft.Research.DynamicDataDisplay.PointMarkers;
using TELIDReport.Legend;
using TELIDReport.PDF;
using TELIDProtocol;
using Microsoft.Research.DynamicDataDisplay.Filters;
using caltatra.DevTools;
using System.Windows.Threading;
using System.Threading;
using Microsoft.Research.DynamicDataDisplay.Charts;
using Microsoft.Research.DynamicDataDisplay.ViewportRestrictions;
using System.Windows.Media.Imaging;
using System.IO;
using System.Windows.Media.Effects;


namespace TELIDReport
{
    public partial class GraphWindow_OLD : Window
    {

        #region Retrieve Information from saved file 


        /// <summary>
        /// Set only by SetGraph; Window_Loaded hands it to SetCurves and Thread_PDF passes it to
        /// SaveReport, so SetGraph must run before the window loads or a report is asked for.
        /// </summary>
        TELIDLogContents m_localContents;                           // Log Contents for the graph generation

        /// <summary>
        /// Replaced by a new dialog on every report button press; only the newest one is held here.
        /// </summary>
        ReportProgressWindow m_dialogProgressbar;                   // Controller to check when the PDF generation process is done.

        /// <summary>
        /// Stays empty with the default constructor; Thread_PDF needs a dot in it to strip the
        /// extension.
        /// </summary>
        string m_filename = "";                                     // Current filename

        /// <summary>
        /// Written on the UI thread by the report buttons and read by Thread_PDF on the worker
        /// thread, which therefore never has to read the plotter itself.
        /// </summary>
        Point m_mins = new Point(0, 0);                             // Visible (So zoomed by the user) minimum X and Y limits
        Point m_maxs = new Point(0, 0);                             // Visible (So zoomed by the user) maximum X and Y limits


        /// <summary>
        /// Only one tooltip is held at a time; each mouse move closes the previous one before
        /// making a new one.
        /// </summary>
        ToolTip m_ToolTip = null;                                   // Tooltip popup for the lines

        double m_min = 0;
        double m_max = 0;


        /// <summary>
        /// Color for the Graph LIines
        /// </summary>
        int m_colorPointer = -1;
        /// <summary>
        /// Each read moves the pointer before returning. After a reset to -1 the reads give
        /// DarkGreen, SteelBlue and Plum, then Black for every later read. Reading it anywhere
        /// else, a debugger watch included, uses up a colour.
        /// </summary>
        Color NextColor
        {
            get
            {
                // Moving the pointer first is why callers reset it to -1 rather than 0: the first
                // read then lands on case 0.
                m_colorPointer++;
                switch (m_colorPointer)
                {
                    case 0: return Brushes.DarkGreen.Color;
                    case 1: return Brushes.SteelBlue.Color;
                    case 2: return Brushes.Plum.Color;
                    default: return Brushes.Black.Color;
                }
            }
        }

        // Events, curves and legend variables

        string APP_NAME = "TELID®Soft 5\\TELIDReport"; // Current application name

        /// <summary>
        /// Outer index matches a legend entry's non-negative checkbox Tag; every LineGraph in that
        /// inner list is shown or hidden together.
        /// </summary>
        List<List<LineGraph>> m_curvesLines = new List<List<LineGraph>>();          // Current Data Lines
        /// <summary>
        /// Only element 1 is used here, by the Tag -2 status event entry, so at least two lines are
        /// needed before it is touched.
        /// </summary>
        List<LineGraph> m_eventLines = new List<LineGraph>();                       // Current Event Lines
        /// <summary>
        /// Kept in step with m_eventLines: element 1 is toggled together with m_eventLines[1].
        /// </summary>
        List<MarkerPointsGraph> m_eventPoints = new List<MarkerPointsGraph>();      // Current Event Points (So markers unable of to show the selected DataPoint along the line)

        #endregion Retrieve Information from saved file

        #region Constructors

        /// <summary>
        /// Default Constructor
        /// </summary>
        public GraphWindow_OLD()
        {
            // Leaves m_filename empty and the title unchanged, so this window has no name to build
            // report files from.
            InitializeComponent();
        }

        /// <summary>
        /// Contructor for a file path
        /// </summary>
        /// <param name="_filename"></param>
        public GraphWindow_OLD(string _filename)
        {
            InitializeComponent();
            // Kept whole, extension included; Thread_PDF later cuts it at its last dot.
            m_filename = _filename;
            // The resource is a format string that gets the serial number as {0} and the date/time
            // text as {1}. Both parsers throw if the name lacks a dot or an underscore at or after
            // position 6, so a name of the wrong shape fails here, in the constructor.
            this.Title = string.Format(this.FindResource("GraphWindow_CaptionStringFormat").ToString(), GetSerialNumberFromFileName(_filename), GetDateTimeFromFileName(_filename));
        }

        #endregion Constructors

        #region Events

        /// <summary>
        /// At first open the window, loads the default actions and information
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Draws the stored contents into the chart; m_localContents is null here unless
            // SetGraph or SetGraph_zoomed ran before the window loaded.
            SetCurves(plotter, m_localContents);

            Tracer.WriteLine("Graph Window loaded");
        }

        /// <summary>
        /// Button from the Graph Selected Report
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void button_Selected_Click(object sender, RoutedEventArgs e)
        {
            Tracer.WriteLine("Selected button pressed");

            // The visible range is read here on the UI thread, because the worker thread started
            // below may not touch the plotter.
            m_mins = plotter.Viewport.Visible.XMinYMin;                                                         // Save the lower Visible Limits
            m_maxs = plotter.Viewport.Visible.XMaxYMax;                                                         // Save the upper Visible Limits

            // Shown without a modal wait, so the window stays usable while the worker runs.
            m_dialogProgressbar = new ReportProgressWindow();                                                   // Dialog that shows the progress through the generation of the PDF
            m_dialogProgressbar.Owner = this;
            m_dialogProgressbar.Show();

            Tracer.WriteLine("PDF Report progress window initialized and open");

            // No report flag is set for this button, so Thread_PDF falls through to its last
            // branch and writes a "_Selected" file unless a flag set earlier is still true.
            Thread oThread = new Thread(new ThreadStart(Thread_PDF));                                           // Thread that will generate the PDF file to avoid blocking the UI
            // WPF objects can only be created on STA threads, and the PDF step may build visuals;
            // the thread must be marked STA before Start.
            oThread.SetApartmentState(ApartmentState.STA);
            Tracer.WriteLine("PDF Generator thread initialized");
            // The thread is a foreground thread, as IsBackground is left false, so it can keep the
            // process alive until the report is written.
            oThread.Start();
            Tracer.WriteLine("PDF Generator thread started");

        }


        /// <summary>
        /// The A0 button from the equivalent exposition times report
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void button_A0_Click(object sender, RoutedEventArgs e)
        {
            Tracer.WriteLine("A0 button pressed");

            m_mins = plotter.Viewport.Visible.XMinYMin;                                      // Save the lower Visible Limits
            m_maxs = plotter.Viewport.Visible.XMaxYMax;                                      // Save the upper Visible Limits

            m_dialogProgressbar = new ReportProgressWindow();                                // Dialog that shows the progress through the generation of the PDF
            m_dialogProgressbar.Owner = this;
            m_dialogProgressbar.Show();

            Tracer.WriteLine("PDF Report progress window initialized and open");
            // Thread_PDF checks the flags in the order A0, F0, F93.3, so this one wins whenever it
            // is set.
            TELIDReportPDF.AddA0Value = true;


            Thread oThread = new Thread(new ThreadStart(Thread_PDF));                        // Thread that will generate the PDF file to avoid blocking the UI
            oThread.SetApartmentState(ApartmentState.STA);
            Tracer.WriteLine("PDF Generator thread initialized");
            oThread.Start();
            Tracer.WriteLine("PDF Generator thread started");
        }

        /// <summary>
        /// The F0 button from the Equivalent Exposition Times report
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void button_F0_Click(object sender, RoutedEventArgs e)
        {
            Tracer.WriteLine("F0 button pressed");

            m_mins = plotter.Viewport.Visible.XMinYMin;                                      // Save the lower Visible Limits
            m_maxs = plotter.Viewport.Visible.XMaxYMax;                                      // Save the upper Visible Limits

            m_dialogProgressbar = new ReportProgressWindow();                                // Dialog that shows the progress through the generation of the PDF
            m_dialogProgressbar.Owner = this;
            m_dialogProgressbar.Show();

            Tracer.WriteLine("PDF Report progress window initialized and open");
            // Only takes effect in Thread_PDF when AddA0Value is false.
            TELIDReportPDF.AddF0Value = true;

            Thread oThread = new Thread(new ThreadStart(Thread_PDF));                        // Thread that will generate the PDF file to avoid blocking the UI
            oThread.SetApartmentState(ApartmentState.STA);
            Tracer.WriteLine("PDF Generator thread initialized");
            oThread.Start();
            Tracer.WriteLine("PDF Generator thread started");
        }

        /// <summary>
        /// The F93.3 button from the Equivalent Exposition Times report
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void button_F93_3_Click(object sender, RoutedEventArgs e)
        {
            Tracer.WriteLine("F93.3 button pressed");

            m_mins = plotter.Viewport.Visible.XMinYMin;                                      // Save the lower Visible Limits
            m_maxs = plotter.Viewport.Visible.XMaxYMax;                                      // Save the upper Visible Limits

            m_dialogProgressbar = new ReportProgressWindow();                                // Dialog that shows the progress through the generation of the PDF
            m_dialogProgressbar.Owner = this;
            m_dialogProgressbar.Show();

            Tracer.WriteLine("PDF Report progress window initialized and open");

            // Only takes effect in Thread_PDF when both AddA0Value and AddF0Value are false.
            TELIDReportPDF.AddF933Value = true;

            Thread oThread = new Thread(new ThreadStart(Thread_PDF));                        // Thread that will generate the PDF file to avoid blocking the UI
            oThread.SetApartmentState(ApartmentState.STA);
            Tracer.WriteLine("PDF Generator thread initialized");
            oThread.Start();
            Tracer.WriteLine("PDF Generator thread started");
        }

        #endregion Events

        #region Methods

        /// <summary>
        /// Loads the contents, then narrows the chart to a given range, so the range is applied
        /// after the log data is in place.
        /// </summary>
        public void SetGraph_zoomed(TELIDLogContents _contents, Point _mins, Point _maxs)
        {
            SetGraph(_contents);
            // Rect(Point, Point) spans both corners whichever order they come in, so swapped min
            // and max still give a valid rectangle.
            Rect rec = new Rect(_mins, _maxs);
            // Setting Domain limits the area the chart may show, not just the current view.
            plotter.Viewport.Domain = (DataRect)rec;
        }

        /// <summary>
        /// Must run before the window loads, since Window_Loaded draws from the contents stored
        /// here.
        /// </summary>
        public void SetGraph(TELIDLogContents _logContents)
        {
            // Keeps its own TELIDLogContents built from the argument; the argument itself is used
            // only for the type switch below.
            m_localContents = new TELIDLogContents(_logContents);

            //Enable or disable the TA & EA report buttons
            switch (_logContents.T_LoggerType)
            {
                // These five logger types get the equivalent exposition times group disabled.
                case "TELID® 341":
                case "TELID® 322":
                case "TELID® 332":
                case "TELID® 382":
                case "TELID® 382i":
                    groupBox_EquivExposTimesReport.IsEnabled = false;
                    break;

                // Any other type, and a null type string, which a C# string switch sends to
                // default, enables the group.
                default:
                    groupBox_EquivExposTimesReport.IsEnabled = true;
                    break;
            }
        }

        /// <summary>
        /// Pairs with line_MouseMove: leaving a line closes whatever tooltip the last move opened.
        /// </summary>
        private void line_MouseLeave(object sender, MouseEventArgs e)
        {
            if (m_ToolTip != null)
                m_ToolTip.IsOpen = false;
        }

        /// <summary>
        /// Show a popup information for the current line (bad implementation)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void line_MouseMove(object sender, MouseEventArgs e)
        {
            double x1 = 0, y1 = 0;

            // Turns the mouse position on the plotter into data coordinates through the plotter's
            // transform; X is the time axis value and Y the measured value.
            Point p = e.GetPosition(plotter).ScreenToViewport(plotter.Transform);
            x1 = p.X;

            Point p_2 = e.GetPosition(plotter).ScreenToViewport(plotter.Transform);
            y1 = p_2.Y;

            // Closing the old tooltip before opening a new one keeps only one on screen.
            if (m_ToolTip != null)
                m_ToolTip.IsOpen = false;

            m_ToolTip = new ToolTip();
            // X is turned into a DateTime by the date axis and Y rounded to two decimals, so a
            // value of 21.4567 shows as 21.46.
            m_ToolTip.Content = string.Format("Date: {0}\nValue: {1}", dateAxis.ConvertFromDouble(x1), Math.Round(y1,2));
            m_ToolTip.IsOpen = true;
        }


        /// <summary>
        /// Add the curve to the legend in function of its type
        /// </summary>
        /// <param name="numAxis"></param>
        private void AddCurvesToLegend(int numAxis, string p)
        {
            // p is the logger type string. Each case resets the colour pointer, so the first entry
            // of every call is DarkGreen, the second SteelBlue and the third Plum. The entries get
            // the numbers 0, 1 and 2 in order as their first argument.
            LegendControl control;
            switch (p)
            {

                case "TELID® 382":
                case "TELID® 382i":
                case "TELID® 322":
                    // For these types entries are added only when numAxis is exactly 3; any other
                    // count leaves the legend without data entries.
                    m_colorPointer = -1;
                    if (numAxis == 3)
                    {
                        control = new LegendControl(0, NextColor, this.FindResource("Legend_xAxis").ToString());
                        control.checkBox_Selected.Checked += new RoutedEventHandler(checkBox_Selected_Checked);
                        control.checkBox_Selected.Unchecked += new RoutedEventHandler(checkBox_Selected_Checked);
                        this.legendPanel.Children.Add(control);

                        control = new LegendControl(1, NextColor, this.FindResource("Legend_yAxis").ToString());
                        control.checkBox_Selected.Checked += new RoutedEventHandler(checkBox_Selected_Checked);
                        control.checkBox_Selected.Unchecked += new RoutedEventHandler(checkBox_Selected_Checked);
                        this.legendPanel.Children.Add(control);

                        control = new LegendControl(2, NextColor, this.FindResource("Legend_zAxis").ToString());
                        control.checkBox_Selected.Checked += new RoutedEventHandler(checkBox_Selected_Checked);
                        control.checkBox_Selected.Unchecked += new RoutedEventHandler(checkBox_Selected_Checked);
                        this.legendPanel.Children.Add(control);
                    }
                    
                    break;

                case "TELID® 332":
                    m_colorPointer = -1;
                    control = new LegendControl(0, NextColor, this.FindResource("Legend_Humidity").ToString());
                    control.checkBox_Selected.Checked += new RoutedEventHandler(checkBox_Selected_Checked);
                    control.checkBox_Selected.Unchecked += new RoutedEventHandler(checkBox_Selected_Checked);
                    this.legendPanel.Children.Add(control);

                    // With more than two axes the order is humidity, temperature, input (0, 1, 2);
                    // otherwise humidity, input (0, 1), so number 1 means a different quantity in
                    // each case.
                    if (numAxis > 2)
                    {
                        control = new LegendControl(1, NextColor, this.FindResource("Legend_Temperature").ToString());
                        control.checkBox_Selected.Checked += new RoutedEventHandler(checkBox_Selected_Checked);
                        control.checkBox_Selected.Unchecked += new RoutedEventHandler(checkBox_Selected_Checked);
                        this.legendPanel.Children.Add(control);

                        control = new LegendControl(2, NextColor, this.FindResource("Legend_Input").ToString());
                        control.checkBox_Selected.Checked += new RoutedEventHandler(checkBox_Selected_Checked);
                        control.checkBox_Selected.Unchecked += new RoutedEventHandler(checkBox_Selected_Checked);
                        this.legendPanel.Children.Add(control);
                    }
                    else
                    {
                        control = new LegendControl(1, NextColor, this.FindResource("Legend_Input").ToString());
                        control.checkBox_Selected.Checked += new RoutedEventHandler(checkBox_Selected_Checked);
                        control.checkBox_Selected.Unchecked += new RoutedEventHandler(checkBox_Selected_Checked);
                        this.legendPanel.Children.Add(control);
                    }
                    break;

                // Always two entries, humidity as 0 and temperature as 1, whatever numAxis is.
                case "TELID® 341":
                    m_colorPointer = -1;
                    control = new LegendControl(0, NextColor, this.FindResource("Legend_Humidity").ToString());
                    control.checkBox_Selected.Checked += new RoutedEventHandler(checkBox_Selected_Checked);
                    control.checkBox_Selected.Unchecked += new RoutedEventHandler(checkBox_Selected_Checked);
                    this.legendPanel.Children.Add(control);

                    control = new LegendControl(1, NextColor, this.FindResource("Legend_Temperature").ToString());
                    control.checkBox_Selected.Checked += new RoutedEventHandler(checkBox_Selected_Checked);
                    control.checkBox_Selected.Unchecked += new RoutedEventHandler(checkBox_Selected_Checked);
                    this.legendPanel.Children.Add(control);
                    break;

                // Any other logger type gets a single temperature entry numbered 0.
                default:
                    m_colorPointer = -1;
                    control = new LegendControl(0, NextColor, this.FindResource("Legend_Temperature").ToString());
                    control.checkBox_Selected.Checked += new RoutedEventHandler(checkBox_Selected_Checked);
                    control.checkBox_Selected.Unchecked += new RoutedEventHandler(checkBox_Selected_Checked);
                    this.legendPanel.Children.Add(control);
                    break;
            }
        }

        /// <summary>
        /// Checkbox event, it shows or hides the line
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void checkBox_Selected_Checked(object sender, RoutedEventArgs e)
        {
            // The same handler serves Checked and Unchecked and reads the state here.
            // IsChecked.Value throws if the box is ever left in the third, null state.
            if ((sender as CheckBox).IsChecked.Value)
            {
                // A negative Tag marks an event entry, a non-negative one indexes m_curvesLines.
                if ((int)(sender as CheckBox).Tag < 0)
                {
                    // Returns quietly unless both event lists hold at least two items, because
                    // index 1 is used below.
                    if (m_eventLines.Count < 2) return;
                    if (m_eventPoints.Count < 2) return;
                    // Only Tag -2, the status event entry, is handled; other negative tags change
                    // nothing.
                    switch ((int)(sender as CheckBox).Tag)
                    {
                        case -2:
                            this.m_eventLines[1].Visibility = Visibility.Visible;
                            this.m_eventPoints[1].Visibility = Visibility.Visible;
                            break;
                    }
                }
                else
                {
                    // A Tag past the end of m_curvesLines is ignored instead of throwing, e.g. Tag
                    // 2 with only two groups (indexes 0 and 1).
                    if ((int)(sender as CheckBox).Tag > m_curvesLines.Count - 1) return;
                    foreach (LineGraph graph in m_curvesLines[(int)(sender as CheckBox).Tag])
                        graph.Visibility = Visibility.Visible;
                }
            }
            else
            {
                // Same rules as the checked branch, but setting Hidden, which keeps each line's
                // layout space while not drawing it.
                if ((int)(sender as CheckBox).Tag < 0)
                {
                    if (m_eventLines.Count < 2) return;
                    if (m_eventPoints.Count < 2) return;
                    switch ((int)(sender as CheckBox).Tag)
                    {
                        case -2:
                            this.m_eventLines[1].Visibility = Visibility.Hidden;
                            this.m_eventPoints[1].Visibility = Visibility.Hidden;
                            break;
                    }
                }
                else
                {
                    if ((int)(sender as CheckBox).Tag > m_curvesLines.Count - 1) return;
                    foreach (LineGraph graph in m_curvesLines[(int)(sender as CheckBox).Tag])
                        graph.Visibility = Visibility.Hidden;
                }
            }
        }

        /// <summary>
        /// Add Event data into the Legend
        /// </summary>
        private void AddEventLineToLegend()
        {
            // Added with number -1 and no Checked/Unchecked handlers, so toggling this entry
            // changes nothing in the chart.
            this.legendPanel.Children.Add(new LegendControl(-1, Colors.Black, this.FindResource("Legend_Event").ToString()));
        }

        /// <summary>
        /// Add special event information into the legend
        /// </summary>
        private void AddSpecialEventLineToLegend()
        {
            // Number -2 ties this entry to the -2 case in checkBox_Selected_Checked, which toggles
            // m_eventLines[1] and m_eventPoints[1].
            LegendControl control = new LegendControl(-2, Colors.Wheat, this.FindResource("Legend_StatusEvent").ToString());
            control.checkBox_Selected.Checked += new RoutedEventHandler(checkBox_Selected_Checked);
            control.checkBox_Selected.Unchecked += new RoutedEventHandler(checkBox_Selected_Checked);
            this.legendPanel.Children.Add(control);
        }
        /// <summary>
        /// Save a graph image into the temporal PC folder
        /// </summary>
        /// <returns></returns>
        public string SaveTempFile()
        {
            Tracer.WriteLine("SaveTempFile function called");
            // A new GUID gives each call a unique name in the system temp folder, so earlier
            // images are never overwritten.
            string path = System.IO.Path.GetTempPath() + Guid.NewGuid().ToString() + ".png";
            Tracer.WriteLine("Temporal filename: " + path);
            // Fixed output size; the measure, arrange and bitmap below all use these same 720 by
            // 350 pixels.
            Size size = new Size(720, 350);

            // A WPF element can have only one parent, so the plotter is taken out of the window
            // before the off-screen grid takes it.
            root.Children.Remove(plotter);
            Grid grid = new Grid();
            grid.Children.Add(plotter);

            // Lays out the plotter at the fixed size, whatever size the window has, so the image
            // does not follow the window size.
            plotter.Measure(new Size(720, 350));
            plotter.Arrange(new Rect(0, 0, 720, 350));
            plotter.PerformLoad();
            plotter.UpdateLayout();
            plotter.InvalidateVisual();
                
            // At 96 DPI one device-independent unit is one pixel, so the bitmap is exactly 720 by
            // 350 pixels; Pbgra32 is the pixel format RenderTargetBitmap accepts.
            RenderTargetBitmap bmp = new RenderTargetBitmap((int)size.Width, (int)size.Height, 96.0, 96.0, PixelFormats.Pbgra32);
            grid.Measure(size);
            grid.Arrange(new Rect(0,0,size.Width,size.Height));
            // Renders the off-screen grid, and the plotter inside it, into the bitmap without
            // showing it.
            bmp.Render(grid);
            
            PngBitmapEncoder encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bmp));

            // The using block closes the file stream once the PNG is written.
            using (Stream stm = System.IO.File.Create(path))
            {
                encoder.Save(stm);
                Tracer.WriteLine("Temporal file saved");
            }

            // Puts the plotter back into root; Add appends it, so it ends up last among root's
            // children.
            grid.Children.Remove(plotter);
            root.Children.Add(plotter);
            return path;
        }

        /// <summary>
        /// Get the type of input
        /// </summary>
        /// <param name="_unit"></param>
        /// <returns></returns>
        private string GetCurveType(string _unit)
        {
            // Maps a unit symbol to a legend label: "g" gives acceleration, "%" humidity, and
            // anything else, "℃" and null included, temperature.
            string type = "";
            switch (_unit)
            {
                case "g":
                    type = this.FindResource("Legend_Acceleration").ToString();
                    break;
                case "%":
                    type = this.FindResource("Legend_Humidity").ToString();
                    break;

                // default shares its body with the "℃" case, so an unknown unit is labelled
                // temperature.
                default:
                case "℃":
                    type = this.FindResource("Legend_Temperature").ToString();
                    break;
            }
            return type;
        }

        /// <summary>
        /// Get the serial number from the filename
        /// </summary>
        /// <param name="_filename"></param>
        /// <returns></returns>
        private string GetSerialNumberFromFileName(string _filename)
        {
            // Worked example: "Log_SN123_part_rest.ext" is cut at its first dot to
            // "Log_SN123_part_rest". The first underscore at or after position 6 sits at 9, so the
            // text is cut to "Log_SN123_". The part after the first underscore is "SN123_", and
            // dropping the last character gives "SN123".
            string serial = "";
            // IndexOf returns -1 if there is no dot, and Remove(-1) then throws, so the name must
            // contain a dot.
            int index = _filename.IndexOf(".");
            string aux = _filename.Remove(index);
            // Searching from position 6 skips any underscore in the first six characters; the + 1
            // keeps the found underscore in the text.
            index = aux.IndexOf("_", 6) + 1;
            aux = aux.Remove(index);
            // Takes the text after the first underscore; with the example this gives "SN123_".
            index = aux.IndexOf("_") + 1;
            aux = aux.Substring(index);
            // Drops the trailing underscore kept above; on an empty string Remove(-1) throws.
            aux = aux.Remove(aux.Length - 1);
            serial = aux;
            return serial;
        }

        /// <summary>
        /// Get the date and time from the filename
        /// </summary>
        /// <param name="_filename"></param>
        /// <returns></returns>
        private string GetDateTimeFromFileName(string _filename)
        {
            string datetime = "";
            // Uses the same cuts as GetSerialNumberFromFileName but keeps what follows the first
            // underscore at or after position 6; for "Log_SN123_part_rest.ext" that is
            // "part_rest".
            int index = _filename.IndexOf(".");
            string aux = _filename.Remove(index);
            // If there is no such underscore, IndexOf gives -1, index becomes 0 and the whole text
            // before the dot is kept.
            index = aux.IndexOf("_",6) + 1;
            aux = aux.Substring(index);
            // Double underscores are replaced first; the other order would turn each "__" into
            // "..". Example: "A__B_C" becomes "A B_C", then "A B.C".
            datetime = aux.Replace("__", " ");
            datetime = datetime.Replace("_", ".");
            return datetime;
        }

        /// <summary>
        /// Get the DateTime using the converter function from the graph
        /// </summary>
        /// <param name="_value"></param>
        /// <returns></returns>
        public DateTime GetTimeFromDouble(double _value)
        {
            // Uses the same conversion as the tooltip, so a chart X value turns into the same
            // DateTime both ways.
            return dateAxis.ConvertFromDouble(_value);
        }

        /// <summary>
        /// A thread to generate the pdf reports.
        /// </summary>
        private void Thread_PDF()
        {
            // Cuts the extension at the last dot. This runs before the try block, so a name
            // without a dot throws here and the catch below does not handle it.
            int index = m_filename.LastIndexOf(".");
            string filename = m_filename.Remove(index);
            try
            {
                // Exactly one report is written per run, chosen in the order A0, F0, F93.3, then
                // the selected-range report when no flag is set. The four branches differ only in
                // the suffix.
                if (TELIDReportPDF.AddA0Value)
                {
                    // The documents folder path and the file name are joined as plain strings,
                    // with no separator added between them.
                    if (caltatra.DevTools.File.Exists(Folder.SpecialFolders.getCaltatraDocumentsFolder(this.APP_NAME) + filename + "_A0.pdf"))
                    {
                        // When "base_A0.pdf" exists, tries "base_A0 (0).pdf", "base_A0 (1).pdf"
                        // and so on, and stops at the first name that is free.
                        for (int i = 0; i < Int32.MaxValue; i++)
                        {
                            filename = string.Format("{0}{1} ({2}){3}", m_filename.Remove(index), "_A0", i, ".pdf");
                            if (!caltatra.DevTools.File.Exists(Folder.SpecialFolders.getCaltatraDocumentsFolder(this.APP_NAME) + filename)) break;
                        }
                    }
                    else
                        filename = filename + "_A0.pdf";
                    // Hands over the contents and the visible limits saved by the button handler,
                    // so the report covers the zoom range seen when the button was pressed.
                    TELIDReportPDF.SaveReport(m_localContents, Folder.SpecialFolders.getCaltatraDocumentsFolder(this.APP_NAME) + filename, m_mins, m_maxs);
                }
                else if(TELIDReportPDF.AddF0Value)
                {
                    if (caltatra.DevTools.File.Exists(Folder.SpecialFolders.getCaltatraDocumentsFolder(this.APP_NAME) + filename + "_F0.pdf"))
                    {
                        for (int i = 0; i < Int32.MaxValue; i++)
                        {
                            filename = string.Format("{0}{1} ({2}){3}", m_filename.Remove(index), "_F0", i, ".pdf");
                            if (!caltatra.DevTools.File.Exists(Folder.SpecialFolders.getCaltatraDocumentsFolder(this.APP_NAME) + filename)) break;
                        }
                    }
                    else
                        filename = filename + "_F0.pdf";
                    TELIDReportPDF.SaveReport(m_localContents, Folder.SpecialFolders.getCaltatraDocumentsFolder(this.APP_NAME) + filename, m_mins, m_maxs);
                }
                else if (TELIDReportPDF.AddF933Value)
                {
                    if (caltatra.DevTools.File.Exists(Folder.SpecialFolders.getCaltatraDocumentsFolder(this.APP_NAME) + filename + "_F93.3.pdf"))
                    {
                        for (int i = 0; i < Int32.MaxValue; i++)
                        {
                            filename = string.Format("{0}{1} ({2}){3}", m_filename.Remove(index), "_F93.3", i, ".pdf");
                            if (!caltatra.DevTools.File.Exists(Folder.SpecialFolders.getCaltatraDocumentsFolder(this.APP_NAME) + filename)) break;
                        }
                    }
                    else
                        filename = filename + "_F93.3.pdf";
                    TELIDReportPDF.SaveReport(m_localContents, Folder.SpecialFolders.getCaltatraDocumentsFolder(this.APP_NAME) + filename, m_mins, m_maxs);
                }
                else
                {
                    // Same naming scheme as the branches above, with the suffix "_Selected".
                    if (caltatra.DevTools.File.Exists(Folder.SpecialFolders.getCaltatraDocumentsFolder(this.APP_NAME) + filename + "_Selected.pdf"))
                    {
                        for (int i = 0; i < Int32.MaxValue; i++)
                        {
                            filename = string.Format("{0}{1} ({2}){3}", m_filename.Remove(index), "_Selected", i, ".pdf");
                            if (!caltatra.DevTools.File.Exists(Folder.SpecialFolders.getCaltatraDocumentsFolder(this.APP_NAME) + filename)) break;
                        }
                    }
                    else
                        filename = filename + "_Selected.pdf";
                    TELIDReportPDF.SaveReport(m_localContents, Folder.SpecialFolders.getCaltatraDocumentsFolder(this.APP_NAME) + filename, m_mins, m_maxs);
                }
            }
            catch (Exception ex)
            {
                // This code runs on the worker thread, so the message box is shown through the
                // window's Dispatcher on the UI thread; the exception is then written to the
                // trace.
                this.Dispatcher.Invoke(new Action(() => MessageBox.Show(ex.Message, this.FindResource("MessageBoxCaption_ErrorGenerate").ToString(), MessageBoxButton.OK, MessageBoxImage.Warning)));
                Tracer.WriteLine("Thread_PDF function of GraphWindow");
                Tracer.WriteLine(ex.ToString());
                Tracer.WriteLine(ex.Message);
            }

        }
        #endregion Methods
    }
}
