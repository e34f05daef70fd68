/*
 * Shows one folder of logged XML files as an expandable entry. The folder name yields the product
 * type and serial number shown in the header, and each file in the folder becomes a ListViewData
 * row with its start time, save time and sample count. Setting FolderName drives the whole load
 * and in turn sets FileNames, which builds the rows, so the databank path must be set before the
 * folder name. Rows live in an observable collection bound to the list. SetSorting orders them and
 * ShowOnlyNew filters them; ShowOnlyNew can also collapse the whole control. The delete buttons
 * remove files or the whole folder from disk, selection and header clicks are passed out through
 * events, and static comparison methods let a container order several of these controls.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using caltatra.DevTools;

namespace TELIDReport.CustomControls
{
    /// <summary>
    /// Interaction logic for TELIDInfoUserControl.xaml
    /// </summary>
    public partial class TELIDInfoUserControl : UserControl
    {
        /// <summary>
        /// Signature for SelectionChanged; the args carry the full path, the file name and the
        /// folder of the chosen row.
        /// </summary>
        public delegate void SelectedFileChangedEventHandler(object sender, SelectedFileEventArgs e);

        /// <summary>
        /// Raised only when a row is actually selected, never when the selection is cleared.
        /// </summary>
        public event SelectedFileChangedEventHandler SelectionChanged;

        public delegate void ListViewColumnClickEventHandler(string tag);

        /// <summary>
        /// Raised with the Tag string of a clicked column header; this control does not re-sort on
        /// its own, so subscribers decide what to do with it, for example by calling SetSorting.
        /// </summary>
        public event ListViewColumnClickEventHandler ListViewColumnClick;

        /// <summary>
        /// Prefix that every path is built from by plain string concatenation: the folder is
        /// m_databankPath + m_FolderName and each file adds a backslash and its name, so this value
        /// must end with a path separator. Only the three-argument constructor sets it.
        /// </summary>
        private readonly string m_databankPath;
        /// <summary>
        /// Backs the list view: bound as ItemsSource in the constructor, filled by the FileNames
        /// setter and shrunk by the row delete button.
        /// </summary>
        private readonly ObservableCollection<ListViewData> m_dataCollection = new ObservableCollection<ListViewData>();
        private readonly List<string> m_FileNames = new List<string>();
        private bool m_ShowOnlyNew;
        private int m_NumOfEntries;
        private string m_FolderName;

        public TELIDInfoUserControl()
        {
            InitializeComponent();
            // Because the collection is bound here, later adds and removes on it show up in the
            // list without further calls.
            listView_Logs.ItemsSource = m_dataCollection;
            SetDefaults();
        }

        public TELIDInfoUserControl(string _databankPath, string _folderName, bool _showOnlyNew) : this()
        {
            m_databankPath = _databankPath;
            // FolderName is assigned after m_databankPath because its setter lists files under
            // that path. ShowOnlyNew comes after the load so its setter can push HideOld onto rows
            // that now exist; they were created with the previous value, which is false here.
            FolderName = _folderName;

            ShowOnlyNew = _showOnlyNew;
            // Starts with the newest save time on top.
            SetSorting(GlobalSettings.LV_Sortings.SaveTime_down);
        }

        public ObservableCollection<ListViewData> DataCollection { get { return m_dataCollection; } }
        public bool IsExpanded { get { return expander.IsExpanded; } set { expander.IsExpanded = value; } }

        public string TELIDType { get { return label_TELIDType.Text; } set { label_TELIDType.Text = value; } }
        public string SerNumber { get { return label_SerialNumber.Text; } set { label_SerialNumber.Text = value; } }

        public string LastRead { get { return label_LastRead.Text; } set { label_LastRead.Text = value; } }

        /// <summary>
        /// The setter also writes the count label, so a decrement after a delete updates the
        /// display at once.
        /// </summary>
        public int NumOfEntries
        {
            get { return m_NumOfEntries; }
            set
            {
                m_NumOfEntries = value;
                label_Cuantity.Text = string.Format("{0}", m_NumOfEntries);
            }
        }
        /// <summary>
        /// Informs that an error occured
        /// </summary>
        public bool CorrectIntialized = true;

        /// <summary>
        /// Contains the information about the containing folder name
        /// </summary>
        /// <example>PS1-1_Logger-DOX&lt;Option>_YYYY_MM_DD_HH_MM_SS_single file, string or array file</example>
        public string FolderName
        {
            get { return m_FolderName; }
            set
            {
                try
                {
                    // Stored first because the FileNames setter reads m_FolderName to build each
                    // file's path.
                    m_FolderName = value;

                    Tracer.WriteLine(string.Format("FolderName: {0}", m_FolderName));

                    TELIDType = GetProductNumberFromFolder(m_FolderName);
                    // GetSerialNumberFromFolder throws on folder names it cannot parse; that lands
                    // in the catch below, clears CorrectIntialized and skips the file listing.
                    SerNumber = GetSerialNumberFromFolder(m_FolderName);

                    //load the filesnames
                    List<string> templist = new List<string>();
                    // The pattern *.xml* takes any extension beginning with xml, so variants such
                    // as xml_new are listed next to plain xml files.
                    templist.AddRange(caltatra.DevTools.File.GetFileNames(m_databankPath + m_FolderName, "*.xml*", false).ToArray());
                    // Sorted so rows are added in name order; the order shown to the user still
                    // comes from SetSorting.
                    templist.Sort();
                    FileNames = templist.ToArray();

                    // The FileNames setter reports an outer failure only through this flag, so it
                    // is checked before the count and last-read values are filled in.
                    if (!CorrectIntialized) { return; }

                    NumOfEntries = FileNames.Length;

                    //get the last on for the teliid...
                    List<string> tempListLastRead = new List<string>();
                    // LastRead becomes the latest SaveTime among the rows. SaveTime uses the
                    // yyyy.MM.dd HH.mm.ss layout, whose fixed-width fields run from largest to
                    // smallest unit, so plain string sorting is chronological and the last element
                    // after Sort is the newest.
                    foreach (ListViewData item in m_dataCollection)
                    {
                        tempListLastRead.Add(item.SaveTime);
                    }

                    if (tempListLastRead.Count > 0)
                    {
                        tempListLastRead.Sort();
                        LastRead = tempListLastRead[tempListLastRead.Count - 1];
                    }
                    else
                    {
                        // With no rows, the folder's own last write time is used in the same
                        // layout, so LastRead values stay comparable in CompareBySavedTime.
                        LastRead = System.IO.Directory.GetLastWriteTime(m_databankPath + m_FolderName).ToString("yyyy.MM.dd HH.mm.ss");
                    }
                }
                catch (Exception e)
                {
                    // Nothing in this class sets the flag back to true.
                    CorrectIntialized = false;
                    Tracer.WriteLine(e.ToString());
                    Tracer.WriteLine(e.Message);
                }
            }
        }

        public string[] FileNames
        {
            // Returns a copy, so changing the returned array does not alter the stored names.
            get { return m_FileNames.ToArray(); }
            set
            {
                //update the filenames
                //the setter creates the ListViewData objects
                try
                {
                    // The name list is replaced, but rows are only appended here; m_dataCollection
                    // is not cleared, so any rows already present remain.
                    m_FileNames.Clear();
                    m_FileNames.AddRange(value);

                    Tracer.WriteLine(string.Format("Number of files: {0}", m_FileNames.Count));

                    foreach (string filename in m_FileNames)
                    {
                        // Each file is handled in its own try: a name that fails to parse gets no
                        // row, while the remaining files still load.
                        try
                        {
                            Tracer.WriteLine(string.Format("Filename: {0}", filename));

                            ListViewData dataClass = new ListViewData { Filename = filename };

                            //get the extension explicitly to have _new and _backup filtered out
                            int index = filename.LastIndexOf(".");
                            // Only the text after the last dot counts, e.g. log.42.xml_new gives
                            // xml_new.
                            dataClass.Extension = filename.Substring(index + 1);

                            //if file is a new file than expand the expander to inform the user
                            if (dataClass.Extension == "xml_new")
                            {
                                // A new file opens the expander so the user sees it without
                                // clicking.
                                expander.IsExpanded = true;
                            }

                            // StartTime comes from the file name text, SaveTime from the file
                            // system's last write time.
                            dataClass.StartTime = GetDateTimeFromFileName(filename);
                            dataClass.SaveTime = System.IO.File.GetLastWriteTime(m_databankPath + m_FolderName + "\\" + filename).ToString("yyyy.MM.dd HH.mm.ss");
                            // int.Parse throws when the text between the first and last dot is not
                            // a whole number, which drops that file through the catch below.
                            dataClass.NumOfSamples = int.Parse(GetNumberOfMeasFromFileName(filename));
                            // Uses the current ShowOnlyNew value; a later assignment to
                            // ShowOnlyNew updates every row.
                            dataClass.HideOld = ShowOnlyNew;

                            m_dataCollection.Add(dataClass);
                        }
                        catch (Exception) { }
                    }
                }
                catch (Exception e)
                {
                    CorrectIntialized = false;
                    Tracer.WriteLine(e.ToString());
                    Tracer.WriteLine(e.Message);
                }
            }
        }

        /// <summary>
        /// Blanks the header texts and count, so a control built with the parameterless constructor
        /// shows empty fields.
        /// </summary>
        private void SetDefaults()
        {
            NumOfEntries = 0;
            LastRead = "";
            SerNumber = "";
            TELIDType = "";
        }

        /// <summary>
        /// The button sits inside a row template, so its DataContext is that row's ListViewData.
        /// The file is deleted before the row is removed and the count lowered; if the delete
        /// throws, the row and count stay as they were.
        /// </summary>
        private void Button_DeleteListViewItemClick(object sender, RoutedEventArgs e)
        {
            Tracer.WriteLine("button Delete from ListView pressed");
            try
            {
                ListViewData data = ((Button)sender).DataContext as ListViewData;
                if (data != null)
                {
                    string filename = m_databankPath + m_FolderName + "\\" + data.Filename;
                    System.IO.File.Delete(filename);
                    Tracer.WriteLine("File deleted: " + filename);
                    m_dataCollection.Remove(data);
                    NumOfEntries--;
                }
                else
                {
                    Tracer.WriteLine("ListViewData null!");
                }
            }
            catch (Exception ex)
            {
                Tracer.WriteLine(ex.ToString());
                Tracer.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Asks for confirmation with texts taken from resources, then deletes the folder together
        /// with everything in it and removes this control from its parent, which must be a Panel
        /// for that step; failures are only traced.
        /// </summary>
        private void Button_DeleteTELID_Click(object sender, RoutedEventArgs e)
        {
            Tracer.WriteLine("Button DeleteTELID (User Control) pressed");
            try
            {
                MessageBoxResult result =
                    MessageBox.Show(
                        FindResource("MessageBoxDescription_SureToDelete").ToString(),
                        FindResource("MessageBoxCaption_SureToDelete").ToString(),
                        MessageBoxButton.YesNo,
                        MessageBoxImage.Warning);

                if (result == MessageBoxResult.Yes)
                {
                    string path = m_databankPath + m_FolderName;
                    System.IO.Directory.Delete(path, true);
                    Tracer.WriteLine("Directory deleted: " + path);
                    ((Panel)Parent).Children.Remove(this);
                }
            }
            catch (Exception ex)
            {
                Tracer.WriteLine(ex.ToString());
                Tracer.WriteLine(ex.Message);
            }
        }

        private void ListView_Logs_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A SelectedIndex of -1, as set by DeselectElements, raises nothing.
            if (((ListView)sender).SelectedIndex >= 0)
            {
                SelectionChanged?.Invoke(
                    this,
                    new SelectedFileEventArgs(
                        GetSelectedPath(),
                        (((ListView)sender).SelectedItem as ListViewData).Filename,
                        m_FolderName));
            }
        }

        private void ListView_Logs_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The width left after the delete column is split evenly over the three data columns,
            // less 10 each; e.g. a 610 wide list with a 100 wide delete column gives (610 - 100) /
            // 3 - 10 = 160.
            double newWidth = (((ListView)sender).ActualWidth - columnDelete.ActualWidth) / (3) - 10;
            columnStartTime.Width = newWidth;
            columnSaveTime.Width = newWidth;
            columnNumOfMeas.Width = newWidth;
        }

        /// <summary>
        /// Scrolls the surrounding container so the newly expanded list is in view; it is attached
        /// only through InitExpandedEventHandler.
        /// </summary>
        private void Expander_Expanded(object sender, RoutedEventArgs e)
        {
            BringIntoView();
        }

        public void DeselectElements()
        {
            // Clears the selection without raising SelectionChanged.
            listView_Logs.SelectedIndex = -1;
        }

        /// <summary>
        /// Returns an empty string when no row is selected.
        /// </summary>
        private string GetSelectedPath()
        {
            if (listView_Logs.SelectedIndex >= 0)
            {
                return m_databankPath + m_FolderName + "\\" + ((ListViewData)listView_Logs.SelectedItem).Filename;
            }

            return "";
        }

        /// <summary>
        /// Takes the text after the last underscore, removes backslashes and prefixes TELID® unless
        /// that text starts with Tempin. When the first and last underscore sit at the same
        /// position, meaning one underscore or none, it returns an empty string. E.g. a_b_C\ gives
        /// C, then TELID® C, while a_b_Tempin2 stays Tempin2.
        /// </summary>
        private string GetProductNumberFromFolder(string _folder)
        {
            //get only the last part of the path
            int index = _folder.LastIndexOf("_");
            string returnString;
            if (index != _folder.IndexOf("_"))
            {
                index++;
                returnString = _folder.Substring(index, _folder.Length - index);
            }
            else
            {
                return "";
            }

            //remove the rest if any
            if (returnString.IndexOf("\\") != -1)
            {
                returnString = returnString.Replace("\\", "");
            }

            // Only a Tempin at position 0 counts, so text containing it further in still gets the
            // prefix.
            if (returnString.IndexOf("Tempin") != 0)
            {
                return "TELID® " + returnString;
            }

            return returnString;
        }

        private string GetSerialNumberFromFolder(string _path)
        {
            string returnString;
            int index;
            returnString = _path;
            // Cuts after the first underscore at index 6 or later; e.g. ab_12_34_x has one at 8,
            // so ab_12_34_ remains. A name shorter than six characters makes IndexOf throw. With
            // no such underscore the index becomes 0 and the string becomes empty, which the
            // length check below rejects.
            index = returnString.IndexOf("_", 6) + 1;
            returnString = returnString.Remove(index);
            // Drops everything up to the first underscore: ab_12_34_ becomes 12_34_.
            index = returnString.IndexOf("_") + 1;
            returnString = returnString.Substring(index);

            if (returnString.Length <= 0)
            {
                throw new Exception("Wrong Length");
            }

            // Removes the trailing underscore kept by the first cut, then keeps the text before
            // the last remaining underscore: 12_34 becomes 12, while 1234 without one is returned
            // whole.
            returnString = returnString.Remove(returnString.Length - 1);
            index = returnString.LastIndexOf("_");

            string returnString_SerialNumber;

            if (index != -1)
            {
                returnString_SerialNumber = returnString.Remove(index);
            }
            else
            {
                returnString_SerialNumber = returnString;
            }

            return returnString_SerialNumber;
        }

        /// <summary>
        /// Needs at least two dots in the name; otherwise Remove(-1) throws and the caller skips
        /// the file. Trace for abcdef_X_Y__Z.42.xml: drop .xml, drop .42, cut after the underscore
        /// at index 6 to get X_Y__Z, turn __ into a space and _ into a dot, giving X.Y Z. With no
        /// underscore at index 6 or later, the whole base name is used.
        /// </summary>
        private string GetDateTimeFromFileName(string _filename)
        {
            int signPos = _filename.LastIndexOf(".");
            string returnString = _filename.Remove(signPos);

            signPos = returnString.IndexOf(".");
            string tempString = returnString.Remove(signPos);

            signPos = tempString.IndexOf("_", 6) + 1;
            string finalString;

            //file with measurement stammdaten
            finalString = tempString.Substring(signPos).Replace("__", " ").Replace("_", ".");

            return finalString;
        }

        /// <summary>
        /// Returns the text between the first and last dot, e.g. 42 for abcdef_X_Y__Z.42.xml. With
        /// a single dot, IndexOf gives -1 and +1 makes it 0, so the whole base name comes back and
        /// int.Parse in the caller decides whether it is accepted.
        /// </summary>
        private string GetNumberOfMeasFromFileName(string _filename)
        {

            int signPos = _filename.LastIndexOf(".");
            string returnString = _filename.Remove(signPos);

            signPos = returnString.IndexOf(".") + 1;
            string finalString = returnString.Substring(signPos);

            return finalString;
        }

        public static int CompareBySerialNumber(TELIDInfoUserControl _item1, TELIDInfoUserControl _item2)
        {
            // A dash in either serial number means plain case-insensitive ordinal text order.
            if (_item1.SerNumber.IndexOf("-") != -1 || _item2.SerNumber.IndexOf("-") != -1)
            {
                return string.Compare(_item1.SerNumber, _item2.SerNumber, StringComparison.OrdinalIgnoreCase);
            }

            try
            {
                int item1;
                int item2;

                // Types starting with TELID® 5 read the serial as hex, so A (10) sorts after 9.
                // Decimal serials compare numerically, which puts 9 before 10 where text order
                // would not.
                if (_item1.TELIDType.StartsWith("TELID® 5"))
                {
                    item1 = int.Parse(_item1.SerNumber, NumberStyles.HexNumber);
                }
                else
                {
                    item1 = int.Parse(_item1.SerNumber);
                }

                if (_item2.TELIDType.StartsWith("TELID® 5"))
                {
                    item2 = int.Parse(_item2.SerNumber, NumberStyles.HexNumber);
                }
                else
                {
                    item2 = int.Parse(_item2.SerNumber);
                }

                return item1.CompareTo(item2);
            }
            catch
            {
                // Any parse failure or overflow falls back to case-insensitive text order.
                return string.Compare(_item1.SerNumber, _item2.SerNumber, StringComparison.OrdinalIgnoreCase);
            }
        }

        public static int CompareBySerialNumberDesc(TELIDInfoUserControl _item1, TELIDInfoUserControl _item2)
        {
            // Negating reverses the order for descending sorts.
            return -1 * CompareBySerialNumber(_item1, _item2);
        }

        public static int CompareBySavedTime(TELIDInfoUserControl _item1, TELIDInfoUserControl _item2)
        {
            // LastRead text compares chronologically because of its fixed yyyy.MM.dd HH.mm.ss
            // layout.
            return string.Compare(_item1.LastRead, _item2.LastRead);
        }

        public static int CompareBySavedTimeDesc(TELIDInfoUserControl _item1, TELIDInfoUserControl _item2)
        {
            return -1 * string.Compare(_item1.LastRead, _item2.LastRead);
        }

        public static int CompareByTELIDType(TELIDInfoUserControl _item1, TELIDInfoUserControl _item2)
        {
            return string.Compare(_item1.TELIDType, _item2.TELIDType);
        }

        public static int CompareByTELIDTypeDesc(TELIDInfoUserControl _item1, TELIDInfoUserControl _item2)
        {
            return -1 * string.Compare(_item1.TELIDType, _item2.TELIDType);
        }



        /// <summary>
        /// Takes the file name without extension. When name.xml_new is found, it is renamed to
        /// name.xml on disk first, and only then are the matching rows updated, so a failed rename
        /// leaves the rows unchanged. Afterwards ShowOnlyNew is assigned to itself to rerun its
        /// setter, which refreshes HideOld and collapses the control when only new files are shown
        /// and none remain.
        /// </summary>
        internal void ResetExtensionOfFile(string _fileName)
        {
            try
            {
                //file must be _new to reset it to no extension
                if (caltatra.DevTools.File.Exists(m_databankPath + m_FolderName + "\\" + _fileName + ".xml_new"))
                {
                    //first change the filesystem
                    System.IO.File.Move(
                        m_databankPath + m_FolderName + "\\" + _fileName + ".xml_new",
                        m_databankPath + m_FolderName + "\\" + _fileName + ".xml");

                    //then change the properties
                    foreach (ListViewData data in m_dataCollection)
                    {
                        // Every row carrying the old name is updated, both its Filename and its
                        // Extension.
                        if (data.Filename == _fileName + ".xml_new")
                        {
                            data.Filename = _fileName + ".xml";
                            data.Extension = "xml";
                        }
                    }

                }

                //hide accoring to property
                ShowOnlyNew = ShowOnlyNew;

            }
            catch (Exception e)
            {
                Tracer.WriteLine(e.ToString());
                Tracer.WriteLine(e.Message);
            }
        }

        private void ListView_Logs_GotFocus(object sender, RoutedEventArgs e)
        {
            // Selecting the first row on focus raises SelectionChanged, so focusing the list, for
            // example through SetFocusToList, also reports a file.
            if (((ListView)sender).SelectedIndex < 0) ((ListView)sender).SelectedIndex = 0;
        }

        private void GridViewColumnHeader_Click(object sender, RoutedEventArgs e)
        {
            // Every header must carry a Tag; a null Tag makes ToString throw here.
            ListViewColumnClick?.Invoke(((GridViewColumnHeader)sender).Tag.ToString());
            return;
        }

        private void ListView_Logs_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // don't scroll if not scrollable!
            try
            {
                if (!e.Handled)
                {
                    bool passToParent = false;
                    // The list's first visual child is expected to hold the ScrollViewer as its
                    // own first child. GetChild throws if the template is not applied yet, and the
                    // catch below absorbs that.
                    DependencyObject parentGrid = VisualTreeHelper.GetChild(listView_Logs, 0);
                    if (parentGrid != null)
                    {
                        ScrollViewer scrollView = VisualTreeHelper.GetChild(parentGrid, 0) as ScrollViewer;
                        if (scrollView != null)
                        {
                            // The wheel is handed on when the list cannot scroll at all, when it
                            // is at the top and the wheel moves up (Delta > 0), or when it is at
                            // the bottom and the wheel moves down (Delta < 0).
                            if (scrollView.ScrollableHeight > 0)
                            {
                                if (scrollView.VerticalOffset == 0)
                                {
                                    if (e.Delta > 0)
                                        passToParent = true;
                                }
                                else if (scrollView.VerticalOffset == scrollView.ScrollableHeight)
                                {
                                    if (e.Delta < 0)
                                        passToParent = true;
                                }
                            }
                            else
                                passToParent = true;
                        }
                    }
                    if (passToParent)
                    {
                        // The original event is marked handled so the list does not consume it,
                        // and a fresh MouseWheelEvent is raised on the direct parent so an outer
                        // scroll container can scroll instead.
                        e.Handled = true;
                        MouseWheelEventArgs eventArg = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta);
                        eventArg.RoutedEvent = UIElement.MouseWheelEvent;
                        eventArg.Source = sender;
                        Control listView = (Control)sender;
                        (listView.Parent as UIElement)?.RaiseEvent(eventArg);
                    }
                }
            }
            catch { }
        }

        #region public helper

        internal void InitExpandedEventHandler()
        {
            // Not attached in the constructor: a caller must call this to get scroll-into-view on
            // expanding, and each further call attaches the handler again.
            expander.Expanded += Expander_Expanded;
        }

        public void SetSorting(GlobalSettings.LV_Sortings _sorting)
        {
            // Any exception, such as a missing image resource, is ignored and can leave the
            // sorting half applied.
            try
            {
                // All three header arrows are reset and the old sort descriptions cleared, so
                // afterwards exactly one column shows an arrow, or none for a value not handled
                // below.
                image_columnHeadNumOfMeas.Source = (ImageSource)(FindResource("none"));
                image_columnHeadSaveTime.Source = (ImageSource)(FindResource("none"));
                image_columnHeadStartTime.Source = (ImageSource)(FindResource("none"));

                listView_Logs.Items.SortDescriptions.Clear();

                switch (_sorting)
                {
                    case GlobalSettings.LV_Sortings.NumOfSamples_down:
                        image_columnHeadNumOfMeas.Source = (ImageSource)(FindResource("down"));
                        // Sort descriptions name ListViewData properties. NumOfSamples receives an
                        // int, while SaveTime and StartTime receive strings, so those two sort as
                        // text.
                        listView_Logs.Items.SortDescriptions.Add(new SortDescription("NumOfSamples", ListSortDirection.Descending));
                        break;
                    case GlobalSettings.LV_Sortings.NumOfSamples_up:
                        image_columnHeadNumOfMeas.Source = (ImageSource)(FindResource("up"));
                        listView_Logs.Items.SortDescriptions.Add(new SortDescription("NumOfSamples", ListSortDirection.Ascending));
                        break;
                    case GlobalSettings.LV_Sortings.SaveTime_down:
                        image_columnHeadSaveTime.Source = (ImageSource)(FindResource("down"));
                        listView_Logs.Items.SortDescriptions.Add(new SortDescription("SaveTime", ListSortDirection.Descending));
                        break;
                    case GlobalSettings.LV_Sortings.SaveTime_up:
                        image_columnHeadSaveTime.Source = (ImageSource)(FindResource("up"));
                        listView_Logs.Items.SortDescriptions.Add(new SortDescription("SaveTime", ListSortDirection.Ascending));
                        break;
                    case GlobalSettings.LV_Sortings.StartTime_down:
                        image_columnHeadStartTime.Source = (ImageSource)(FindResource("down"));
                        listView_Logs.Items.SortDescriptions.Add(new SortDescription("StartTime", ListSortDirection.Descending));
                        break;
                    case GlobalSettings.LV_Sortings.StartTime_up:
                        image_columnHeadStartTime.Source = (ImageSource)(FindResource("up"));
                        listView_Logs.Items.SortDescriptions.Add(new SortDescription("StartTime", ListSortDirection.Ascending));
                        break;
                }

            }
            catch { }
        }

        /// <summary>
        /// Shows only new xml logs if only_new logs are selected
        /// </summary>
        public bool ShowOnlyNew
        {
            get { return m_ShowOnlyNew; }
            set
            {
                // The loop below only runs once the list exists; the value is stored either way.
                if (listView_Logs != null)
                {
                    try
                    {
                        bool hasNewItem = false;
                        // Walks the view's items: each row's HideOld follows the new value, and
                        // any row with extension xml_new counts as new.
                        foreach (ListViewData data in listView_Logs.Items)
                        {
                            if (hasNewItem == false && data.Extension == "xml_new") hasNewItem = true;
                            if (data.HideOld != value) data.HideOld = value;
                        }

                        // In only-new mode with no new row, the whole control collapses; in every
                        // other case it is made visible.
                        if (hasNewItem == false && value == true)
                        {
                            if (Visibility != Visibility.Collapsed) Visibility = Visibility.Collapsed;
                        }
                        else
                        {
                            if (Visibility != Visibility.Visible) Visibility = Visibility.Visible;
                        }

                    }
                    catch { }
                }
                // Stored even when the list is missing or the update threw.
                m_ShowOnlyNew = value;
            }
        }

        internal void SetFocusToList()
        {
            // Focusing the list fires ListView_Logs_GotFocus, which selects the first row if none
            // is selected.
            listView_Logs.Focus();
        }

        #endregion
    }

    public class SelectedFileEventArgs : EventArgs
    {
        public string FileFolder;
        public string FileName;
        public string FileCompletePathAndName;

        /// <summary>
        /// for complete path
        /// </summary>
        /// <param name="_path"></param>
        public SelectedFileEventArgs(string _path)
        {
            FileCompletePathAndName = _path;
            // Folder and name are set to empty strings, not null, in the path-only form.
            FileFolder = "";
            FileName = "";
        }

        /// <summary>
        /// for complete path &amp; just filename
        /// </summary>
        /// <param name="_path"></param>
        /// <param name="_fileName"></param>
        /// <param name="_fileFolder"></param>
        public SelectedFileEventArgs(string _path, string _fileName, string _fileFolder)
        {
            FileCompletePathAndName = _path;
            FileFolder = _fileFolder;
            FileName = _fileName;
        }
    }
}
