/*
 * Lists logged data found in folders under the databank path, as one TELIDInfoUserControl per
 * folder, and keeps a single file selection across all of them. The selected XML log can be shown
 * in a graph window, turned into a PDF report on a worker thread, or exported as CSV.
 * Window_Loaded builds the controls from LogSettings and ReportSettings and restores the saved
 * panel sorting and expanded states, which Window_Closing writes back. Selection events from the
 * controls fill the shared last-file fields; every export button reads them, and
 * ChangeFileExtension updates them afterwards. Panel order is handled by SortUsingSorting, using
 * the sort buttons' Tags as toggle state, while list-view column clicks change a second sorting
 * that is pushed into every control.
 */
using GlobalSettings;
using Microsoft.Win32;
using caltatra.DevTools;
using caltatra.DevTools.Serializer;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shell;
using TELIDProtocol;
using TELIDProtocol.Helpers;
using TELIDProtocol.TELID.DataStructures;
using TELIDProtocol.TELID.Helpers;
using TELIDReport.CustomControls;
using TELIDReport.PDF;

namespace TELIDReport
{
    /// <summary>
    /// Interaktionslogik für MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        
        /// <summary>
        /// Report options loaded in Window_Loaded: the panel and list sortings, the show-only-new
        /// flag and the expanded panel indexes. It is also handed to TELIDReportPDF as its static
        /// Settings.
        /// </summary>
        private ReportSettings m_settings;
        /// <summary>
        /// Paths and CSV format options. SaveCSV changes SavePath after the save dialog, and the
        /// object is written to disk only when the window closes in folder mode.
        /// </summary>
        private LogSettings m_LogSettings;
        /// <summary>
        /// Full path of the file picked in any control. It stays empty until the first selection,
        /// which is why each export button returns early while its length is zero.
        /// </summary>
        string m_lastSelectedFilePathAndName = "";
        /// <summary>
        /// Picked file name with everything from its last dot removed. It is the base for the PDF
        /// name, the graph window and the extension reset.
        /// </summary>
        string m_lastFileName = "";

        /// <summary>
        /// Control that raised the latest selection; ChangeFileExtension asks it to rename the
        /// file.
        /// </summary>
        TELIDInfoUserControl m_lastControl;

        ReportProgressWindow m_dialogProgressbar;

        /// <summary>
        /// Folder passed at start. Null means every databank folder is listed. Any other value,
        /// even an empty string, means only that folder is shown and nothing is saved on close.
        /// </summary>
        private readonly string m_argumentFolder;

        /// <summary>
        /// The tracer is set up first so that the folder argument and the outcome of loading the
        /// culture can be logged.
        /// </summary>
        public MainWindow( string _folderName = null)
        {
            this.InitializeComponent();

            Tracer.Initialize(@"TELID®soft 6\TELIDReport");
            Tracer.WriteLine("App version: 6.0.2");

            m_argumentFolder = _folderName;
            if (!string.IsNullOrEmpty(m_argumentFolder))
            {
                Tracer.WriteLine("Argument Folder: " + m_argumentFolder);
            }else
            {
                Tracer.WriteLine("Argument Folder: NULL");
            }

            //load Settings
            try
            {
                // Any exception while loading or applying the language ends in the English
                // fallback below, not only a missing settings file.
                LanguageSettings ls = LanguageSettings.Load();
                App.SelectCulture(ls.Language);

                Tracer.WriteLine("Settings load culture: " + ls.Language);
            }
            catch(Exception e)
            {
                App.SelectCulture("en");
                Tracer.WriteLine("Load Language Settings Exception. Default: english");
                Tracer.WriteLine(e.ToString());
                Tracer.WriteLine(e.Message);
            }


            
            // The sort click handlers unbox each button's Tag, so every Tag must hold a Sortings
            // value before the first click. NONE makes the first click sort ascending.
            button_SortSN.Tag = Sortings.NONE;
            button_SortLastSaved.Tag = Sortings.NONE;
            button_SortTELIDType.Tag = Sortings.NONE;
            
        }

        /// <summary>
        /// Builds the panel content once the window exists. In single-folder mode the panel sort
        /// buttons are hidden and one control is created; otherwise there is one control per name
        /// from Folder.GetDirectoryNames. Controls whose CorrectIntialized is false are left out,
        /// so panel indexes count only the added ones. The later steps run in a fixed order: saved
        /// sorting, expanded states by index, expansion handlers, PDF settings, focus.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            var csv_cur = this.Cursor;
            // The previous cursor is kept so it can be put back at the end of the method.
            this.Cursor = Cursors.Wait;

            m_LogSettings = null;
            m_LogSettings = LogSettings.Load();

            m_LogSettings.CheckPathStrings();
            string databankpath = m_LogSettings.DatabankPath;
            
            Tracer.WriteLine(string.Format("Databank path: {0}", databankpath));

            m_settings = ReportSettings.Load();
            Tracer.WriteLine("Settings initialized");

            // The check box only mirrors the saved value here; each control gets the same value
            // through its constructor.
            checkBox_ShowOnlyNew.IsChecked = m_settings.ShowOnlyNewLogs;

            if (m_argumentFolder != null)
            {
                button_SortLastSaved.Visibility = Visibility.Collapsed;
                button_SortSN.Visibility = Visibility.Collapsed;
                button_SortTELIDType.Visibility = Visibility.Collapsed;

                TELIDInfoUserControl infoControl = new TELIDInfoUserControl(databankpath, m_argumentFolder, m_settings.ShowOnlyNewLogs);
                // The list-view sorting from the settings is applied to each control as it is
                // created. This is the same value InfoControl_ListViewColumnClick later pushes to
                // all controls.
                infoControl.SetSorting(m_settings.LV_SelectedSorting);

                if (infoControl.CorrectIntialized)
                {
                    // Both events are wired for every added control, so selections and column
                    // clicks from any folder reach this window.
                    infoControl.SelectionChanged +=
                                        new TELIDInfoUserControl.SelectedFileChangedEventHandler(InfoControl_SelectionChanged);
                    infoControl.ListViewColumnClick += new TELIDInfoUserControl.ListViewColumnClickEventHandler(InfoControl_ListViewColumnClick);

                    panel_TELIDs.Children.Add(infoControl);
                    infoControl.Focus();
                    Tracer.WriteLine("Only currently read TELID load into MainWindow");
                }
                else
                {
                    Tracer.WriteLine("TELIDInfoUserControl is not propertly initialized");
                }
            }
            else
            {
                //load all Folders into Stackpanel
                List<string> folders = Folder.GetDirectoryNames(databankpath);

                Tracer.WriteLine(string.Format("Number of folders: {0}", folders.Count));

                // Controls are added in the order GetDirectoryNames returns the names; the saved
                // sorting below may reorder them.
                foreach (string folder in folders)
                {
                    TELIDInfoUserControl infoControl = new TELIDInfoUserControl(databankpath, folder, m_settings.ShowOnlyNewLogs);
                    infoControl.SetSorting(m_settings.LV_SelectedSorting);

                    if (infoControl.CorrectIntialized)
                    {
                        infoControl.SelectionChanged +=
                                            new TELIDInfoUserControl.SelectedFileChangedEventHandler(InfoControl_SelectionChanged);
                        infoControl.ListViewColumnClick += new TELIDInfoUserControl.ListViewColumnClickEventHandler(InfoControl_ListViewColumnClick);

                        panel_TELIDs.Children.Add(infoControl);

                    }
                }

                Tracer.WriteLine("All TELIDs load into MainWindow");
            }


            // The panel order saved at close is applied before expansions are restored, because
            // ExpandedIndexes holds positions in that sorted order. A NONE sorting keeps the load
            // order.
            SortUsingSorting(m_settings.SelectedSorting);

           

            // Indexes past the current count are skipped, e.g. index 5 when only 4 controls were
            // added. If folders changed since the last run, a stored index may point at a
            // different folder.
            foreach(int i in m_settings.ExpandedIndexes)
            {
                if(i < panel_TELIDs.Children.Count)
                {
                    (panel_TELIDs.Children[i] as TELIDInfoUserControl).IsExpanded = true;
                }
            }

            // Expansion handlers are attached only after the restored IsExpanded values above have
            // been set.
            foreach(TELIDInfoUserControl control in panel_TELIDs.Children)
            {
                control.InitExpandedEventHandler();
            }

            // Static setting read by the PDF generator. It is set here, before the report button
            // can start Thread_PDF.
            TELIDReportPDF.Settings = m_settings;

            // Focus goes to the list of the first panel in its current sorted position, if any
            // panel was added.
            if (panel_TELIDs.Children.Count > 0)
            {
                ((TELIDInfoUserControl)panel_TELIDs.Children[0]).SetFocusToList();
            }

            this.Cursor = csv_cur;
            Tracer.WriteLine("Window Loaded");
        }

        /// <summary>
        /// Only folder mode stores state. Expanded panels are recorded as their current positions,
        /// e.g. first and third expanded gives 0 and 2, and both settings objects are saved. In
        /// single-folder mode, changed sortings, the check box state and a new CSV save path are
        /// not written. The tracer is disposed last, after its final line.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (m_argumentFolder == null)
            {
                m_settings.ExpandedIndexes.Clear();
                m_settings.ExpandedIndexes.AddRange(from TELIDInfoUserControl control in panel_TELIDs.Children
                                                    where control.IsExpanded == true
                                                    select panel_TELIDs.Children.IndexOf(control));

                m_LogSettings.Save();

                m_settings.Save();
                Tracer.WriteLine("Settings saved");
            }
            Tracer.WriteLine("Disposed");
            Tracer.Dispose();
        }

        /// <summary>
        /// PreviewKeyUp is the tunnelling event, so Escape closes the window even when a child
        /// control has focus.
        /// </summary>
        private void MainWindow_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                this.Close();
            }
        }

        #region Buttons
        private void Button_BackToMain_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Reloads the selected XML log from disk on every press and shows it in a modal
        /// GraphWindow owned by this window. The xml_new extension is reset only after the dialog
        /// closes. Nothing happens when no file is selected or the XML cannot be read.
        /// </summary>
        private void Button_Graph_Click(object sender, RoutedEventArgs e)
        {
            Tracer.WriteLine("Graph button pressed");

            if(m_lastSelectedFilePathAndName.Length <= 0)
            {
                return;
            }

            TELIDLogContents logContentFromLog = new TELIDLogContents();

            if (!XML.LoadFromXML<TELIDLogContents>(
                                    m_lastSelectedFilePathAndName, out logContentFromLog))
            {
                Tracer.WriteLine("Error loading XML file");
                return;
            }

            Tracer.WriteLine("Log contents successfully loaded from XML");

            GraphWindow graphWindow = new GraphWindow(m_lastFileName, m_settings.EquivalentCustom_Params.Enabled, m_LogSettings);

            Tracer.WriteLine("Graph window initialized");

            graphWindow.SetLogContents(logContentFromLog);

            graphWindow.Owner = this;

            Tracer.WriteLine("Open Graph window");
            
            graphWindow.ShowDialog();
            
            ChangeFileExtension();

            Tracer.WriteLine("Graph window closed");
        }

        /// <summary>
        /// Loads the selected log on the UI thread, then builds the PDF on a separate thread while
        /// a modeless progress window stays open. ChangeFileExtension runs right after Start, so
        /// the extension reset does not wait for the PDF to finish.
        /// </summary>
        private void Button_Report_Click(object sender, RoutedEventArgs e)
        {
            Tracer.WriteLine("Report button pressed");

            if (m_lastSelectedFilePathAndName.Length <= 0)
            {
                return;
            }

            TELIDLogContents contVar = new TELIDLogContents();

            if (!XML.LoadFromXML<TELIDLogContents>(m_lastSelectedFilePathAndName, out contVar))
            {
                Tracer.WriteLine("Error loading XML file");
                return;
            }

            Tracer.WriteLine("Log contents successfully loaded from XML");

            m_dialogProgressbar = new ReportProgressWindow();
            m_dialogProgressbar.Owner = this;
            m_dialogProgressbar.Show();

            Tracer.WriteLine("PDF Report progress window initialized and open");

            // The log object loaded above is handed to the thread; this method does not touch it
            // after Start.
            Thread generatorThread = new Thread(()=>{
                Thread_PDF(contVar, m_lastFileName);
            });

            // SetApartmentState has to be called before Start; the thread runs in a
            // single-threaded apartment.
            generatorThread.SetApartmentState(ApartmentState.STA);
            Tracer.WriteLine("PDF Generator thread initialized");
            generatorThread.Start();
            Tracer.WriteLine("PDF Generator thread started");
            ChangeFileExtension();
        }

        /// <summary>
        /// Reads the selected log and passes it to SaveCSV, with the stored save folder as the
        /// suggested location. On success it reports the chosen name and folder, then offers to
        /// open the file. A cancelled dialog and a write error both show the same warning, because
        /// SaveCSV returns false in both cases.
        /// </summary>
        private void Button_GenerateCsv_Click(object sender, RoutedEventArgs e)
        {
            Tracer.WriteLine("CSV button pressed");
            if (m_lastSelectedFilePathAndName.Length <= 0)
                return;
            TELIDLogContents logContentFromLog = new TELIDLogContents();
            if (!XML.LoadFromXML<TELIDLogContents>(m_lastSelectedFilePathAndName, out logContentFromLog))
            {
                Tracer.WriteLine("Error loading XML file");
                return;
            }

            Tracer.WriteLine("Log contents successfully loaded from XML");

            // SavePath is read again after SaveCSV, which has already replaced it with the folder
            // chosen in the dialog.
            if (SaveCSV(m_LogSettings.SavePath, logContentFromLog, out string _fileName))
            {
                MessageBox.Show(this, string.Format(FindResource("strMessageBox_FileSavedInStringFormat").ToString(),
                                                            _fileName,
                                                            m_LogSettings.SavePath),
                                FindResource("strMessageBox_FileSavedInCaption").ToString(),
                                MessageBoxButton.OK, MessageBoxImage.Information);

                Tracer.WriteLine($"File: {_fileName} saved in {m_LogSettings.SavePath}");

                MessageBoxResult dialogResult = MessageBox.Show(this, FindResource("strMessageBox_OpenFile").ToString(), "", MessageBoxButton.YesNo);

                // The file path is built by plain concatenation, which works because SaveCSV
                // stores SavePath with its trailing separator. The shell opens the file with its
                // associated program.
                if (dialogResult == MessageBoxResult.Yes)
                    Process.Start(new ProcessStartInfo(m_LogSettings.SavePath + _fileName) { UseShellExecute = true });
            }
            else
            {
                MessageBox.Show(this, FindResource("strMessageBox_ErrorSaving").ToString(),
                                    FindResource("strMessageBox_WarningCaption").ToString(),
                                    MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            //return to default (xml) if file was new (xml_new)
            ChangeFileExtension();
        }

        /// <summary>
        /// The Tag holds the sorting this button last applied. If it is ascending, the click sorts
        /// descending; from descending or NONE it sorts ascending. SetSortButtonImages then stores
        /// the new sorting back in the Tag.
        /// </summary>
        private void Button_SortSN_Click(object sender, RoutedEventArgs e)
        {
            Sortings lastSort = (Sortings)(sender as Button).Tag;

            if (lastSort == Sortings.SN_up)
                SortUsingSorting(Sortings.SN_down);
            else
                SortUsingSorting(Sortings.SN_up);
        }

        /// <summary>
        /// Same toggle as the serial-number button, using the last-saved sortings.
        /// </summary>
        private void Button_SortLastSaved_Click(object sender, RoutedEventArgs e)
        {
            Sortings lastSort = (Sortings)(sender as Button).Tag;

            if (lastSort == Sortings.LastSaved_up)
                SortUsingSorting(Sortings.LastSaved_down);
            else
                SortUsingSorting(Sortings.LastSaved_up);
        }

        /// <summary>
        /// Same toggle as the serial-number button, using the type sortings.
        /// </summary>
        private void Button_SortTELIDType_Click(object sender, RoutedEventArgs e)
        {
            Sortings lastSort = (Sortings)(sender as Button).Tag;

            if (lastSort == Sortings.TELIDType_up)
                SortUsingSorting(Sortings.TELIDType_down);
            else
                SortUsingSorting(Sortings.TELIDType_up);
        }
        #endregion
        #region OtherControls

        /// <summary>
        /// Files with the extension xml_new are turned back into plain xml once they have been used
        /// for a graph, report or CSV. The owning control renames the file, and the stored path is
        /// changed to match, e.g. folder\log.xml_new becomes folder\log.xml, so the next press
        /// loads the renamed file. Any other extension leaves everything as it is. It relies on
        /// m_lastControl and m_lastFileName coming from the same selection as the path.
        /// </summary>
        private void ChangeFileExtension()
        {
            int indexOfDot = m_lastSelectedFilePathAndName.LastIndexOf(".");

            if (m_lastSelectedFilePathAndName.Substring(indexOfDot + 1) == "xml_new")
            {
                Tracer.WriteLine("Change extension");

                m_lastControl.ResetExtensionOfFile(m_lastFileName);

                // Remove drops the dot and the extension, then the plain extension is appended.
                m_lastSelectedFilePathAndName = m_lastSelectedFilePathAndName.Remove(indexOfDot);
                m_lastSelectedFilePathAndName += ".xml";
            }
        }

        /// <summary>
        /// The box's current state is applied to every control and kept in the settings, which
        /// Window_Closing saves in folder mode.
        /// </summary>
        private void CheckBox_ShowOnlyNew_Checked(object sender, RoutedEventArgs e)
        {
            foreach(TELIDInfoUserControl control in panel_TELIDs.Children)
            {
                control.ShowOnlyNew = (sender as CheckBox).IsChecked.Value;
            }
            m_settings.ShowOnlyNewLogs = (sender as CheckBox).IsChecked.Value;
        }

        #endregion

        /// <summary>
        /// Stores the selected file's full path and its name without extension, and remembers the
        /// sending control. It then clears the selection in all other controls, so only one file is
        /// selected across all panels.
        /// </summary>
        private void InfoControl_SelectionChanged(object sender, SelectedFileEventArgs e)
        {
            m_lastSelectedFilePathAndName = e.FileCompletePathAndName;
            m_lastFileName = e.FileName;

            // The file name is expected to contain a dot. Everything from the last one on is
            // dropped, e.g. log.xml_new becomes log.
            int indexOfDot = m_lastFileName.LastIndexOf(".");
            m_lastFileName = m_lastFileName.Remove(indexOfDot);

            m_lastControl = sender as TELIDInfoUserControl;

            foreach (UIElement ele in panel_TELIDs.Children)
            {
                // The sender keeps its selection; only the other panels are cleared.
                if (ele != (UIElement)sender &&
                    ele is TELIDInfoUserControl)
                {
                    (ele as TELIDInfoUserControl).DeselectElements();
                }
            }
        }

        /// <summary>
        /// Clicking the column that is already sorted ascending switches it to descending. Any
        /// other state, including another column's sorting, starts ascending. An unlisted tag
        /// leaves the sorting as it was, but it is still pushed to every control again.
        /// </summary>
        private void InfoControl_ListViewColumnClick(String tag)
        {
            switch(tag)
            {
                case "SaveTime":
                    if (m_settings.LV_SelectedSorting == LV_Sortings.SaveTime_up)
                        m_settings.LV_SelectedSorting = LV_Sortings.SaveTime_down;
                    else
                        m_settings.LV_SelectedSorting = LV_Sortings.SaveTime_up;
                    break;

                case "StartTime":
                    if (m_settings.LV_SelectedSorting == LV_Sortings.StartTime_up)
                        m_settings.LV_SelectedSorting = LV_Sortings.StartTime_down;
                    else
                        m_settings.LV_SelectedSorting = LV_Sortings.StartTime_up;
                    break;

                case "NumOfSamples":
                    if (m_settings.LV_SelectedSorting == LV_Sortings.NumOfSamples_up)
                        m_settings.LV_SelectedSorting = LV_Sortings.NumOfSamples_down;
                    else
                        m_settings.LV_SelectedSorting = LV_Sortings.NumOfSamples_up;
                    break;
            }

            foreach(TELIDInfoUserControl control in panel_TELIDs.Children)
            {
                control.SetSorting(m_settings.LV_SelectedSorting);
            }
        }

        /// <summary>
        /// Shows the arrow for one sorting on its own button and stores that sorting in the
        /// button's Tag for the click handlers. Other buttons are not touched, which is why
        /// SortUsingSorting first calls it with NONE. NONE and any unlisted value reset all three
        /// buttons to the none image and a NONE Tag.
        /// </summary>
        private void SetSortButtonImages(Sortings _sort)
        {
            switch (_sort)
            {
                case Sortings.SN_up:
                    button_SortSN.Tag = _sort;
                    image_ButtonSerialNumber.Source = (ImageSource)FindResource("up");
                    break;

                case Sortings.SN_down:
                    button_SortSN.Tag = _sort;
                    image_ButtonSerialNumber.Source = (ImageSource)FindResource("down");
                    break;

                case Sortings.LastSaved_up:
                    button_SortLastSaved.Tag = _sort;
                    image_ButtonLastSaved.Source = (ImageSource)FindResource("up");
                    break;

                case Sortings.LastSaved_down:
                    button_SortLastSaved.Tag = _sort;
                    image_ButtonLastSaved.Source = (ImageSource)FindResource("down");
                    break;

                case Sortings.TELIDType_up:
                    button_SortTELIDType.Tag = _sort;
                    image_ButtonTelidType.Source = (ImageSource)FindResource("up");
                    break;

                case Sortings.TELIDType_down:
                    button_SortTELIDType.Tag = _sort;
                    image_ButtonTelidType.Source = (ImageSource)FindResource("down");
                    break;

                case Sortings.NONE:
                default:
                    image_ButtonLastSaved.Source = (ImageSource)FindResource("none");
                    button_SortSN.Tag = Sortings.NONE;
                    image_ButtonSerialNumber.Source = (ImageSource)FindResource("none");
                    button_SortLastSaved.Tag = Sortings.NONE;
                    image_ButtonTelidType.Source = (ImageSource)FindResource("none");
                    button_SortTELIDType.Tag = Sortings.NONE;
                    break;
            }
        }

        /// <summary>
        /// Copies the panel children into a list, resets all sort buttons, sorts the list with the
        /// comparison for the requested sorting and refills the panel in that order. For NONE or an
        /// unlisted value it returns right after the reset. That keeps the current order and leaves
        /// SelectedSorting unchanged. List.Sort is not stable, so controls that compare equal may
        /// swap places.
        /// </summary>
        private void SortUsingSorting(Sortings _sort)
        {
            List<TELIDInfoUserControl> sortedList = new List<TELIDInfoUserControl>();
            foreach (TELIDInfoUserControl control in panel_TELIDs.Children)
            {
                sortedList.Add(control);
            }

            SetSortButtonImages(Sortings.NONE);

            switch (_sort)
            {
                case Sortings.SN_up:
                    sortedList.Sort(TELIDInfoUserControl.CompareBySerialNumber);
                    _ = (ImageSource)FindResource("up");
                    break;

                case Sortings.SN_down:
                    sortedList.Sort(TELIDInfoUserControl.CompareBySerialNumberDesc);
                    _ = (ImageSource)FindResource("down");
                    break;

                case Sortings.LastSaved_up:
                    sortedList.Sort(TELIDInfoUserControl.CompareBySavedTime);
                    _ = (ImageSource)FindResource("up");
                    break;

                case Sortings.LastSaved_down:
                    sortedList.Sort(TELIDInfoUserControl.CompareBySavedTimeDesc);
                    _ = (ImageSource)FindResource("down");
                    break;

                case Sortings.TELIDType_up:
                    sortedList.Sort(TELIDInfoUserControl.CompareByTELIDType);
                    _ = (ImageSource)FindResource("up");
                    break;

                case Sortings.TELIDType_down:
                    sortedList.Sort(TELIDInfoUserControl.CompareByTELIDTypeDesc);
                    _ = (ImageSource)FindResource("down");
                    break;
                default:
                    return;

            }

            // The children are removed before being added again because a WPF element can have
            // only one parent; adding a control that is still a child would throw.
            try
            {
                //clear the list before fill it again (directly after sorting)
                panel_TELIDs.Children.Clear();
                foreach (TELIDInfoUserControl control in sortedList)
                {
                    panel_TELIDs.Children.Add(control);
                }

                // The saved sorting and the button state are updated only after the panel has been
                // refilled without an exception.
                m_settings.SelectedSorting = _sort;

                SetSortButtonImages(_sort);
            }
            catch(Exception ex)
            {
                Tracer.WriteLine("SortUsingSorting");
                Tracer.WriteLine(ex.ToString());
                Tracer.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Runs on the generator thread. The PDF path is ReportPath, plus the name without its
        /// extension, plus .pdf. Since m_lastFileName already lost its extension, log gives
        /// ReportPath + log.pdf, while a name still holding a dot, such as a.b, gives a.pdf.
        /// Exceptions from SaveReport are traced and shown to the user instead of ending the
        /// thread.
        /// </summary>
        private void Thread_PDF(TELIDLogContents _logContents, string _filename)
        {
            int indexOfDot = _filename.LastIndexOf(".");
            try
            {
                TELIDReportPDF.SaveReport(_logContents, m_LogSettings.ReportPath + (indexOfDot >= 0 ? _filename.Remove(indexOfDot) : _filename) + ".pdf", null, null); 
            }
            catch(Exception e)
            {
                // The message box is owned by this window and its caption comes from this window's
                // resources, so both must run on the UI thread. Invoke waits until the box is
                // dismissed before tracing goes on.
                this.Dispatcher.Invoke(new Action(() =>
                {
                    MessageBox.Show(this,
                                    e.Message,
                                    FindResource("MessageBoxCaption_ErrorGenerate").ToString(),
                                    MessageBoxButton.OK,
                                    MessageBoxImage.Warning);


                }));

                Tracer.WriteLine("Thread_PDF function of MainWindow");
                Tracer.WriteLine(e.ToString());
                Tracer.WriteLine(e.Message);
            }

        }

        /// <summary>
        /// Asks for a target file with a save dialog, then writes the log as CSV in order: general
        /// info with an inserted product number, program and sensor parameters, remarks, one header
        /// row and the data rows. The folder and name chosen in the dialog replace the passed ones,
        /// and the folder is stored in m_LogSettings.SavePath. Returns false when the dialog is
        /// cancelled or writing throws; on cancel _filename keeps the suggested name.
        /// </summary>
        private bool SaveCSV(string _path, TELIDLogContents _logContents, out string _filename)
        {
            // Creating the folder is tried first. If it still does not exist afterwards, the
            // dialog starts in the Personal special folder instead.
            if (!Folder.Exists(_path))
                Folder.Create(_path);

            Tracer.WriteLine("Path exists or created");

            // Suggested name from the serial number and the current local time, in the form
            // TELID_<serial>_yyyy_MM_dd__HH_mm_ss.csv. It is assigned before the dialog, so the
            // out parameter is set on every return path.
            _filename = "TELID_" + _logContents.T_SerialNum + "_" + DateTime.Now.ToString("yyyy_MM_dd__HH_mm_ss") + ".csv";

            var dialog = new Microsoft.Win32.SaveFileDialog()
            {
                Filter = "CSV |*.csv"
            };

            if (!Folder.Exists(_path))
                _path = Folder.SpecialFolders.Personal;

            dialog.InitialDirectory = _path;

            dialog.FileName = _filename;

            // ShowDialog returns a nullable bool, and Value is true only when the user confirmed.
            if (dialog.ShowDialog(this).Value)
            {
                // The folder is everything before the first occurrence of the bare file name in
                // the full path, so it keeps its trailing separator; e.g. folder\x.csv gives
                // folder\. That lets _path + _filename rebuild the full path.
                int indexOfFilename = dialog.FileName.IndexOf(dialog.SafeFileName);
                m_LogSettings.SavePath = dialog.FileName.Substring(0, indexOfFilename);
                _path = m_LogSettings.SavePath;
                _filename = dialog.SafeFileName;

                try
                {

                    try
                    {
                        _logContents.SensorParams.Split(new char[] { '\n' });
                    }
                    catch
                    {
                        //old logs before Version 5.00 has no sensor parameters
                    }

                    // FileMode.Create replaces an existing file, and Encoding.UTF8 writes a byte
                    // order mark first. With AutoFlush each line reaches the file at once, so an
                    // exception part way leaves the lines written so far.
                    using (StreamWriter sw = new StreamWriter(System.IO.File.Open(_path+_filename, FileMode.Create), Encoding.UTF8))
                    {
                        sw.AutoFlush = true;

                        Tracer.WriteLine("StreamWriter initialized: " + _path + _filename);

                        // Both separators come from the current culture unless the log settings
                        // give a non-empty override.
                        string csvListSeparator = CultureInfo.CurrentCulture.TextInfo.ListSeparator;

                        if(!string.IsNullOrEmpty(m_LogSettings.CsvSeparator_List))
                            csvListSeparator = m_LogSettings.CsvSeparator_List;

                        string csvDecimalSeparator = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
                        if (!string.IsNullOrEmpty(m_LogSettings.CsvSeparator_Decimal))
                            csvDecimalSeparator = m_LogSettings.CsvSeparator_Decimal;


                        /*General Info*/
                        sw.WriteLine(StringHelper.GetCsvFieldText(FindResource("strCSV_GeneralInfo").ToString() + ":", csvListSeparator));
                        // The logger type has the prefix in the Replace call removed before it is
                        // inserted as the product number.
                        sw.WriteLine(InsertProdNum(_logContents.TELIDGeneralInfo, 
                                                    _logContents.T_LoggerType.Replace("TELID® ",""), csvListSeparator));

                        Tracer.WriteLine("General info written");

                        /*Logger Parameters*/
                        sw.WriteLine(StringHelper.GetCsvFieldText(FindResource("strCSV_GeneralParameters").ToString() + ":", csvListSeparator));
                        // Write is used instead of WriteLine because the helper already ends every
                        // line with a newline.
                        sw.Write(ReplaceFirstLineSeparators(_logContents.ProgramParams, csvListSeparator));
                        sw.WriteLine(StringHelper.GetCsvFieldText(FindResource("strCSV_SensorParameters").ToString() + ":", csvListSeparator));
                        // When SensorParams is null, only the sensor section heading is written.
                        if (_logContents.SensorParams != null)
                            sw.Write(ReplaceLineSeparatorSensor(_logContents.SensorParams, csvListSeparator));
                        
                        Tracer.WriteLine("TELID parameters written");

                        /*Remarks*/
                        sw.WriteLine(StringHelper.GetCsvFieldText(FindResource("strCSV_Remarks").ToString() + ":", csvListSeparator));
                        sw.WriteLine(StringHelper.GetCsvFieldText(_logContents.Remarks, csvListSeparator));
                        // Three blank lines separate the parameter block from the data table.
                        sw.WriteLine();
                        sw.WriteLine();
                        sw.WriteLine();

                        Tracer.WriteLine("TELID remarks written");

                        /*Log Header*/

                        int num = GetNumValuesProMeas(_logContents.Headers);

                        // The value columns come from the first header whose
                        // MeasurementsProDataset equals the largest in the log and whose
                        // DataFormat byte is below 0xFF. Its first logged value decides how many
                        // Value/Unit pairs appear. When no header has measurements, a single Event
                        // column is used instead.
                        string headerString = FindResource("strCSV_HeaderDataset").ToString() + csvListSeparator +
                                                FindResource("strCSV_HeaderTimestamp").ToString();
                        if (num > 0)
                        {
                            foreach(TELIDHeader headObj in _logContents.Headers)
                            {
                                if (headObj.MeasurementsProDataset == num && headObj.DataFormat <=0XFE)
                                {
                                    switch (headObj.DataFormat)
                                    {
                                        // For these formats the last entry of Values is a sample
                                        // count, not a measurement, so it gets no column, and a
                                        // compress-band column follows the first pair. With three
                                        // entries the header reads Dataset, Timestamp, Value0,
                                        // Unit0, band, Value1, Unit1.
                                        case (byte)TypesInfo.DataFormats.Logging_Cur_CompressBand:
                                        case (byte)TypesInfo.DataFormats.Logging_Cur_CompressList:
                                        case (byte)TypesInfo.DataFormats.Logging_Cur_List:
                                        case (byte)TypesInfo.DataFormats.Logging_LoadCell24bit:
                                        case (byte)TypesInfo.DataFormats.Logging_LoadCell24bit_CompressBand:
                                        case (byte)TypesInfo.DataFormats.Logging_LoadCell24bit_CompressList:
                                        case (byte)TypesInfo.DataFormats.Logging_LoadCell24bit_List:

                                            // The chosen header must have at least one logged
                                            // value, since its first one is read here.
                                            for (int i = 0; i < headObj.LoggedValues[0].Values.Count-1; i++)
                                            {
                                                headerString += csvListSeparator +
                                                    StringHelper.GetCsvFieldText(FindResource("strCSV_HeaderValue").ToString() + i.ToString(), csvListSeparator) +
                                                    csvListSeparator +
                                                    StringHelper.GetCsvFieldText(FindResource("strCSV_HeaderUnit").ToString() + i.ToString(), csvListSeparator);

                                                if (i == 0)
                                                    headerString += csvListSeparator +
                                                                StringHelper.GetCsvFieldText(FindResource("strCSV_HeaderCompressBand").ToString(), csvListSeparator);
                                            }
                                            break;

                                        default:
                                            for (int i = 0; i < headObj.LoggedValues[0].Values.Count; i++)
                                            {
                                                headerString += csvListSeparator +
                                                    StringHelper.GetCsvFieldText(FindResource("strCSV_HeaderValue").ToString() + i.ToString(), csvListSeparator) +
                                                    csvListSeparator +
                                                    StringHelper.GetCsvFieldText(FindResource("strCSV_HeaderUnit").ToString() + i.ToString(), csvListSeparator);
                                            }
                                            break;
                                    }

                                    // Leaves the header loop after the first matching header, so
                                    // only one template builds the columns.
                                    break;
                                }
                            }
                        }
                        else
                            headerString += csvListSeparator + 
                                    StringHelper.GetCsvFieldText(FindResource("strCSV_HeaderEvent").ToString(), csvListSeparator);

                        // Status, Battery and ReaderID close the header, matching the last three
                        // fields of each data row.
                        headerString += csvListSeparator + 
                                    StringHelper.GetCsvFieldText(FindResource("strCSV_HeaderStatus").ToString(), csvListSeparator) +
                                    csvListSeparator + 
                                    StringHelper.GetCsvFieldText(FindResource("strCSV_HeaderBattery").ToString(), csvListSeparator) +
                                    csvListSeparator + 
                                    StringHelper.GetCsvFieldText(FindResource("strCSV_ReaderID").ToString(), csvListSeparator);

                        sw.WriteLine(headerString);

                        Tracer.WriteLine("Log header written");

                        /*Log Contents*/
                        string dataString = "";

                        // Each header gives one or more rows, each starting with the dataset
                        // number and a timestamp. The prefix built here uses the header time; the
                        // compressed branch rebuilds it from the first logged value's time.
                        foreach(TELIDHeader headerObj in _logContents.Headers)
                        {
                            dataString = String.Format("{0}", headerObj.DatasetNumber);
                            // The time is converted to local time and formatted with one custom
                            // format string joined from the date format, the date/time separator,
                            // the time format, the decimal separator and the millis format.
                            dataString += csvListSeparator +
                                            StringHelper.GetCsvFieldText(headerObj.Time.ToLocalTime().ToString(m_LogSettings.CsvDate_StrFormat 
                                                    + m_LogSettings.CsvSeparator_Date_Time + m_LogSettings.CsvTime_StrFormat + csvDecimalSeparator
                                                    + m_LogSettings.CsvMillis_StrFormat), csvListSeparator);

                            // Headers without logged values fall through to the placeholder row
                            // further down.
                            if(headerObj.LoggedValues != null)
                            {
                                switch (headerObj.DataFormat)
                                {
                                    case (byte)TypesInfo.DataFormats.Logging_Cur_CompressBand:
                                    case (byte)TypesInfo.DataFormats.Logging_Cur_CompressList:
                                    case (byte)TypesInfo.DataFormats.Logging_Cur_List:
                                    case (byte)TypesInfo.DataFormats.Logging_LoadCell24bit:
                                    case (byte)TypesInfo.DataFormats.Logging_LoadCell24bit_CompressBand:
                                    case (byte)TypesInfo.DataFormats.Logging_LoadCell24bit_CompressList:
                                    case (byte)TypesInfo.DataFormats.Logging_LoadCell24bit_List:

                                        // Only the first logged value is used for these formats.
                                        TELIDValue value = headerObj.LoggedValues[0];

                                        dataString = String.Format("{0}", headerObj.DatasetNumber);
                                        dataString += csvListSeparator +
                                                        StringHelper.GetCsvFieldText(value.LogTime.ToLocalTime().ToString(m_LogSettings.CsvDate_StrFormat 
                                                        + m_LogSettings.CsvSeparator_Date_Time + m_LogSettings.CsvTime_StrFormat + csvDecimalSeparator
                                                        + m_LogSettings.CsvMillis_StrFormat), csvListSeparator);

                                        for (int i = 0; i < value.Values.Count - 1; i++)
                                        {
                                            // Double.MaxValue marks a missing value: the value
                                            // cell stays empty, but the unit is still written.
                                            if(value.Values[i].value == Double.MaxValue)
                                            {
                                                dataString += csvListSeparator;
                                            }
                                            else
                                            {
                                                dataString += csvListSeparator +
                                                                ValueStrConvert.GetValueStrForCsv(value.Values[i].value, csvDecimalSeparator, csvListSeparator);
                                            }

                                            dataString += csvListSeparator +
                                                            StringHelper.GetCsvFieldText(value.Values[i].unit, csvListSeparator);

                                            // The first row holds the measured value itself, so
                                            // its band cell is ±0.
                                            if(i==0)
                                                dataString += csvListSeparator +
                                                                StringHelper.GetCsvFieldText("±0", csvListSeparator);
                                        }

                                        dataString += csvListSeparator + headerObj.Status.ToString();
                                        dataString += csvListSeparator + headerObj.BatteryStatus.ToString();
                                        dataString += csvListSeparator + headerObj.ReaderID.ToString();

                                        sw.WriteLine(dataString);

                                        // The last entry holds the count n of samples this value
                                        // stands for. Rows 1 to n-1 repeat the first value with
                                        // ±T_CompressBand at LogTime plus k sample times. E.g. a
                                        // sample time of 00:00:10 and n = 3 give two extra rows at
                                        // +10 s and +20 s; n of 1 or less adds none. A
                                        // T_SampleTime that TimeSpan.Parse rejects throws, and
                                        // SaveCSV then returns false.
                                        TimeSpan sampleTime = TimeSpan.Parse(_logContents.T_SampleTime);
                                        for(int i =1; i < value.Values[value.Values.Count - 1].value; i++)
                                        {
                                            dataString = String.Format("{0}", headerObj.DatasetNumber);
                                            dataString += csvListSeparator +
                                                            StringHelper.GetCsvFieldText(value.LogTime.Add(sampleTime).ToLocalTime().ToString(m_LogSettings.CsvDate_StrFormat 
                                                            + m_LogSettings.CsvSeparator_Date_Time + m_LogSettings.CsvTime_StrFormat + csvDecimalSeparator
                                                            + m_LogSettings.CsvMillis_StrFormat), csvListSeparator);
                                            
                                            if(value.Values[0].value == Double.MaxValue)
                                            {
                                                dataString += csvListSeparator;
                                            }
                                            else
                                            {
                                                dataString += csvListSeparator +
                                                                ValueStrConvert.GetValueStrForCsv(value.Values[0].value, csvDecimalSeparator, csvListSeparator);
                                            }
                                            dataString += csvListSeparator +
                                                                StringHelper.GetCsvFieldText(value.Values[0].unit, csvListSeparator) +
                                                                csvListSeparator +
                                                                StringHelper.GetCsvFieldText("±" + _logContents.T_CompressBand.ToString(), csvListSeparator);

                                            // Each remaining measurement gets two separators, an
                                            // empty value and an empty unit, so the status fields
                                            // stay in the same columns as on the first row.
                                            for (int j = 1; j < value.Values.Count - 1; j++)
                                            {
                                                dataString += csvListSeparator 
                                                                + csvListSeparator;
                                            }

                                            dataString += csvListSeparator + headerObj.Status.ToString();
                                            dataString += csvListSeparator + headerObj.BatteryStatus.ToString();
                                            dataString += csvListSeparator + headerObj.ReaderID.ToString();

                                            sw.WriteLine(dataString);

                                            // The offset grows by one sample time per row; the
                                            // sample time string is parsed again each time.
                                            sampleTime = sampleTime.Add(TimeSpan.Parse(_logContents.T_SampleTime));
                                        }
                                        break;
                                    // Every logged value gets its own row with all of its
                                    // value/unit pairs. The row width follows that entry, not the
                                    // header template.
                                    default:
                                        foreach (TELIDValue loggedValue in headerObj.LoggedValues)
                                        {
                                            dataString = String.Format("{0}", headerObj.DatasetNumber);
                                            dataString += csvListSeparator +
                                                            StringHelper.GetCsvFieldText(loggedValue.LogTime.ToLocalTime().ToString(m_LogSettings.CsvDate_StrFormat 
                                                            + m_LogSettings.CsvSeparator_Date_Time + m_LogSettings.CsvTime_StrFormat + csvDecimalSeparator
                                                            + m_LogSettings.CsvMillis_StrFormat), csvListSeparator);

                                            foreach (Value logValue in loggedValue.Values)
                                            {
                                                if (logValue.value == Double.MaxValue)
                                                {
                                                    dataString += csvListSeparator;
                                                }
                                                else
                                                {
                                                    dataString += csvListSeparator +
                                                                    ValueStrConvert.GetValueStrForCsv(logValue.value, csvDecimalSeparator, csvListSeparator);
                                                }

                                                dataString += csvListSeparator +
                                                                StringHelper.GetCsvFieldText(logValue.unit, csvListSeparator);
                                            }

                                            dataString += csvListSeparator + headerObj.Status.ToString();
                                            dataString += csvListSeparator + headerObj.BatteryStatus.ToString();
                                            dataString += csvListSeparator + headerObj.ReaderID.ToString();

                                            sw.WriteLine(dataString);
                                        }
                                        break;
                                }
                            }
                            else
                            {
                                // A header without logged values still gives a row. For
                                // MeasurementsProDataset m above 0 it writes m pairs of a "-"
                                // value and an empty unit; with ";" and m = 2 that is ;-;;-;
                                // before the status. Otherwise a single "-" fills the event
                                // column.
                                dataString = String.Format("{0}", headerObj.DatasetNumber);
                                dataString += csvListSeparator +
                                            StringHelper.GetCsvFieldText(headerObj.Time.ToLocalTime().ToString(m_LogSettings.CsvDate_StrFormat 
                                                    + m_LogSettings.CsvSeparator_Date_Time + m_LogSettings.CsvTime_StrFormat + csvDecimalSeparator
                                                    + m_LogSettings.CsvMillis_StrFormat), csvListSeparator);

                                if (headerObj.MeasurementsProDataset > 0)
                                {
                                    for (int i = 0; i < headerObj.MeasurementsProDataset; i++)
                                    {
                                        dataString += csvListSeparator +
                                            StringHelper.GetCsvFieldText("-", csvListSeparator) + csvListSeparator;
                                    }
                                }
                                else
                                    dataString += csvListSeparator +
                                                StringHelper.GetCsvFieldText("-", csvListSeparator);

                                dataString += csvListSeparator + headerObj.Status.ToString();
                                dataString += csvListSeparator + headerObj.BatteryStatus.ToString();
                                dataString += csvListSeparator + headerObj.ReaderID.ToString();

                                sw.WriteLine(dataString);
                            }

                            Tracer.WriteLine($"Dataset {headerObj.DatasetNumber} written");
                        }

                        sw.Close();
                    }
                }
                catch (Exception e)
                {
                    // Any exception while writing, including the TimeSpan parsing above, is traced
                    // and reported as false.
                    Tracer.WriteLine(e.ToString());
                    Tracer.WriteLine(e.StackTrace);
                    return false;
                } 

                Tracer.WriteLine("File write completed. StreamWriter closed.");
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Returns the largest MeasurementsProDataset in the list, e.g. 2, 3, 1 gives 3; an empty
        /// list or only values up to 0 give 0.
        /// </summary>
        private int GetNumValuesProMeas(List<TELIDHeader> _headers)
        {
            int num = 0;
            foreach(TELIDHeader header in _headers)
            {
                if(header.MeasurementsProDataset > num)
                {
                    num = header.MeasurementsProDataset;
                }
            }
            return num;
        }

        /// <summary>
        /// For each line, the first colon after the first closing parenthesis becomes the list
        /// separator, so colons inside a parenthesised unit stay. E.g. with ";", Sample time
        /// (hh:mm:ss): 00:01:00 becomes Sample time (hh:mm:ss); 00:01:00. Lines are joined back
        /// with a newline after every piece.
        /// </summary>
        private string ReplaceFirstLineSeparators(string _text, string _csvListSeparator)
        {
            string[] tmp;

            tmp = _text.Split(new char[] { '\n' });

            int index;

            //replace ":" with csvListSeparator
            for (int i = 0; i < tmp.Length; i++)
            {
                index = tmp[i].IndexOf(")");

                // Without a closing parenthesis the search starts at the line's beginning, so the
                // first colon anywhere is used.
                if (index < 0) index = 0;

                index = tmp[i].IndexOf(":", index);

                // A line with no colon after that point, or whose colon is its first character, is
                // left unchanged.
                if (index > 0)
                {
                    tmp[i] = tmp[i].Remove(index, 1);
                    tmp[i] = tmp[i].Insert(index, _csvListSeparator);
                }
            }

            string result = "";

            // The last piece also gets a newline, so a text ending in a newline gains one empty
            // line.
            foreach (string str in tmp)
                result += str + "\n";

            return result;
        }

        /// <summary>
        /// Does the same colon replacement as ReplaceFirstLineSeparators. Lines that also contain a
        /// date and time matching the regex get split further, into label, date and time columns.
        /// </summary>
        private string ReplaceLineSeparatorSensor(string _text, string _csvListSeparator)
        {
            string[] tmp;

            tmp = _text.Split(new char[] { '\n' });

            int index;

            //replace ":" with csvListSeparator
            for (int i = 0; i < tmp.Length; i++)
            {
                index = tmp[i].IndexOf(")");

                if (index < 0) index = 0;

                index = tmp[i].IndexOf(":", index);

                if (index > 0)
                {
                    tmp[i] = tmp[i].Remove(index, 1);
                    tmp[i] = tmp[i].Insert(index, _csvListSeparator);
                }

                //replace last " " with csvListSeparator
                Regex regexDataTimeInOneLine = new Regex(@"\b\d{4}\-\d{2}\-\d{2}\s?\d{2}\:\d{2}\:\d{2}\b");
                // For such a line, the space after the separator is removed and the last space
                // becomes a separator. With ";", Label: <date> <time> turns into Label; <date>
                // <time>, then Label;<date> <time>, then Label;<date>;<time>.
                if (regexDataTimeInOneLine.IsMatch(tmp[i]))
                {
                    tmp[i] = tmp[i].Replace(_csvListSeparator + " ", _csvListSeparator);

                    index = tmp[i].LastIndexOf(" ");

                    if (index > 0)
                    {
                        tmp[i] = tmp[i].Remove(index, 1);
                        tmp[i] = tmp[i].Insert(index, _csvListSeparator);
                    }
                }
            }

            string result = "";

            // Trailing carriage returns are trimmed, so every line ends with a single newline.
            foreach (string str in tmp)
                result += str.TrimEnd(new char[] { '\r' }) + "\n";

            return result;
        }

        /// <summary>
        /// Adds a product-number row as the second line of the general info, e.g. lines A and B
        /// become A, the product number row, then B. The trailing newline from joining is removed
        /// because the caller writes the result with WriteLine.
        /// </summary>
        private string InsertProdNum(string _text, string _prodNum, string _csvListSeparator)
        {
            List<string> tmp = new List<string>();
            tmp.AddRange(_text.Split(new char[] { '\n' }));

            // Split always returns at least one element, so index 1 is valid; for one-line text
            // the new row is appended at the end.
            tmp.Insert(1, FindResource("strCSV_ProductNumber").ToString() + _csvListSeparator + _prodNum);

            string result = "";
            foreach (string str in tmp)
                result += str + "\n";

            if (result.EndsWith("\n"))
                result = result.Substring(0, result.Length - 1);

            return result;
        }
    }
}
