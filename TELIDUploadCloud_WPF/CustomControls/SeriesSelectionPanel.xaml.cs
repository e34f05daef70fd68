/*
 * Lists log files as selectable rows, newest first. AddMeasurements, called once per folder,
 * builds rows into m_Controls without showing them. ShowMeasurements then moves rows into the
 * panel until it meets one older than 14 days, and shows Show more, whose click adds the rest.
 * HideUploaded collapses rows with an upload mark, SetSelectedUploaded gives that mark to the
 * chosen rows, and GetSelectedSeries loads the XML of each chosen row.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using TELIDProtocol;
using System.Xml.Serialization;
using TELIDUploadCloud_WPF.Helpers;
using caltatra.DevTools;
using caltatra.DevTools.Converter;
using System.Net.NetworkInformation;

namespace TELIDUploadCloud_WPF.CustomControls
{
    /// <summary>
    /// Interaction logic for SeriesSelectionPanel.xaml
    /// </summary>
    public partial class SeriesSelectionPanel : UserControl
    {
        #region ATTRIBUTES

        /// <summary>
        /// Rows that are built but not yet shown. ShowMeasurements removes each row it places in
        /// the panel.
        /// </summary>
        readonly List<SeriesSelectionControl> m_Controls = new List<SeriesSelectionControl>();
        /// <summary>
        /// Last HideUploaded choice, applied again by Show more and SetSelectedUploaded.
        /// </summary>
        bool m_HideUploaded = false;
        #endregion

        #region CONSTRUCTORS

        public SeriesSelectionPanel()
        {
            InitializeComponent();

            Button_ShowMore.Visibility = Visibility.Collapsed;
        }

        #endregion

        #region PUBLIC

        public void AddMeasurements(string _fullPath, List<string> _measHistory, List<OrderShort> orderList)
        {
            // The measurement type is the text after the last underscore of the folder path, so
            // "X_Y" gives "Y".
            var deviceName = _fullPath.Split('_');
            var measType = deviceName[deviceName.Length - 1];

            var selectedDirFiles = new List<string>();
            // The pattern matches both ".xml" and ".xml_new" files. The entries are joined to
            // _fullPath below.
            selectedDirFiles.AddRange(caltatra.DevTools.File.GetFileNames(_fullPath, "*.xml*").ToArray());
            selectedDirFiles.Sort();

            foreach (var filename in selectedDirFiles)
            {
                // Looks for a history entry that starts with this file's path without its
                // extension; the first match wins.
                var history = _measHistory.Find(x => x.StartsWith(_fullPath + "\\" + filename.Replace(".xml_new", "").Replace(".xml", "")));
                // The order ID is the text after the first "&", so "C:\d\a&42" gives "42". With no
                // "&", IndexOf gives -1 and the whole entry is taken.
                var orderID = !string.IsNullOrEmpty(history) ? history.Substring(history.IndexOf("&") + 1) : "";

                var serverTime = "";
                // A server time is set only when the ID is also found in orderList; it is
                // converted from milliseconds as in OrderPanel.
                if (!string.IsNullOrEmpty(orderID))
                {
                    var order = orderList.Find(x => x.id == orderID);
                    if (order != null)
                    {
                        serverTime = UNIXTime.UnixTimeToDateTime((uint)(order.uploadTime / 1000)).ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss");
                    }
                }

                // The serial number is the second underscore-separated part, so "AB_12345_..."
                // gives "12345".
                var serialNum = filename.Split('_')[1];

                // An exception while building a row drops that file; only its name has been
                // traced.
                try
                {
                    Tracer.WriteLine(string.Format("Filename: {0}", filename));

                    var newControl = new SeriesSelectionControl
                    {
                        ReadoutTime = System.IO.File.GetLastWriteTime(_fullPath + "\\" + filename).ToString("yyyy-MM-dd HH:mm:ss"),
                        SerialNum = serialNum,
                        NumberMeas = GetNumberOfMeasFromFileName(filename),
                        StartTime = GetDateTimeFromFileName(filename),
                        MeasType = measType,
                        FullFilePath = _fullPath + "\\" + filename,
                        UploadedOrderTime = serverTime
                    };
                    m_Controls.Add(newControl);
                }
                catch
                {
                }
            }
        }

        internal void ShowMeasurements(bool value)
        {
            rootPanel.Children.Clear();
               
            // Sorts newest first. Comparing the strings works because all readout times share one
            // fixed format.
            m_Controls.Sort((x, y) => (y.ReadoutTime).CompareTo(x.ReadoutTime));
                
            // The cut-off, 14 days before now, is built in the same format so it compares as text.
            var dateRef = DateTime.Now.AddDays(-14).ToString("yyyy-MM-dd HH:mm:ss");
            while (m_Controls.Count > 0)
            {
                var workingControl = m_Controls[0] as SeriesSelectionControl;
                // The list is sorted newest first, so once one row is older than the cut-off, all
                // the rest are older too.
                if (workingControl.ReadoutTime.CompareTo(dateRef) < 0)
                {
                    Button_ShowMore.Visibility = Visibility.Visible;
                    break;
                }
                else
                {
                    rootPanel.Children.Add(workingControl);
                    m_Controls.RemoveAt(0);
                }
            }

            // If nothing is from the last 14 days, up to 10 of the newest rows are shown anyway.
            // For example, 25 old rows show 10 and leave 15 for Show more.
            if(rootPanel.Children.Count == 0)
            {
                while(rootPanel.Children.Count < 10)
                {
                    if(m_Controls.Count == 0)
                    {
                        break;
                    }
                    rootPanel.Children.Add(m_Controls[0]);
                    m_Controls.RemoveAt(0);
                }
            }

            // False leaves visibility and m_HideUploaded as they are.
            if (value)
            {
                HideUploaded(true);
            }
        }

        internal void HideUploaded(bool hide)
        {
            m_HideUploaded = hide;
            // Only rows already in the panel change; Show more applies m_HideUploaded to the rows
            // it adds later.
            foreach (var tmpControl in rootPanel.Children)
            {
                var workingControl = tmpControl as SeriesSelectionControl;
                if (workingControl != null)
                {
                    if (hide && workingControl.AlreadyUploaded)
                    {
                        workingControl.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        workingControl.Visibility = Visibility.Visible;
                    }
                }
            }
        }

        /// <summary>
        /// Marks the chosen logs as uploaded with the order: they are no longer chosen and can't be chosen again in this session
        /// </summary>
        internal void SetSelectedUploaded(string _orderID)
        {
            foreach (var tmpSeries in rootPanel.Children)
            {
                var series = tmpSeries as SeriesSelectionControl;
                if (series != null && series.IsSelected)
                {
                    // Unchecking runs the Unchecked handler, which clears the highlight. The order
                    // ID then fills the info text, so AlreadyUploaded turns true.
                    series.CheckBox_Selected.IsChecked = false;
                    series.EnabledCheckBox = false;
                    series.AssignedOrderID = _orderID;
                }
            }
            // Applies the current hide setting again, so rows just marked collapse when hiding is
            // on.
            HideUploaded(m_HideUploaded);
        }

        #endregion

        #region EVENTS

        private void Button_ShowMore_Click(object sender, RoutedEventArgs e)
        {
            // Adds the waiting rows after the shown ones, in their sorted order.
            foreach (var tmpControl in m_Controls)
            {
                if (m_HideUploaded && tmpControl.AlreadyUploaded)
                {
                    tmpControl.Visibility = Visibility.Collapsed;
                }

                rootPanel.Children.Add(tmpControl);
            }
            Button_ShowMore.Visibility = Visibility.Collapsed;
        }

        #endregion

        #region PRIVATE

        private string GetDateTimeFromFileName(string _filename)
        {
            int idx = _filename.LastIndexOf(".");
            var filePath = _filename.Remove(idx);
            idx = filePath.IndexOf(".");
            var fileName = filePath.Remove(idx);

            // The text after the first underscore at index 6 or later holds the date and time, so
            // that underscore must be the one after the serial number. For
            // "AB_12345_Y_M_D__h_m_s.N.xml", both extensions are dropped and "Y_M_D__h_m_s" is
            // left. The "__" splits date from time, giving "Y-M-D h:m:s".
            idx = fileName.IndexOf("_", 6) + 1;

            var pureDateTime = fileName.Substring(idx).Replace("__", " ").Replace("_", ".").Split(' ');
            return pureDateTime[0].Replace(".", "-") + " " + pureDateTime[1].Replace(".", ":");
        }

        string GetNumberOfMeasFromFileName(string _filename)
        {
            int idx = _filename.LastIndexOf(".");
            var filePath = _filename.Remove(idx);
            // Takes the text after the first dot once the last extension is gone, so "...s.N.xml"
            // gives "N". With no second dot, IndexOf gives -1 and the whole name is returned.
            idx = filePath.IndexOf(".") + 1;

            return filePath.Substring(idx);
        }

        #endregion

        internal List<SelectedSeries> GetSelectedSeries()
        {
            var result = new List<SelectedSeries>();
            foreach(var tmpSeries in rootPanel.Children)
            {
                var series = tmpSeries as SeriesSelectionControl;
                if(series != null)
                {
                    if(series.IsSelected)
                    {
                        // A file that fails to load is traced and skipped, so the result can hold
                        // fewer series than rows chosen.
                        if(!caltatra.DevTools.Serializer.XML.LoadFromXML(series.FullFilePath, out TELIDLogContents logContents))
                        {
                            Tracer.WriteLine("Error loading XML file");
                            continue;
                        }
                        Tracer.WriteLine("Log contents successfully loaded from XML");

                        // The path loses its extension, which is the same form AddMeasurements
                        // looks up in the history list.
                        result.Add(new SelectedSeries() { LogContents = logContents, ReadoutTime = series.ReadoutTime, FullFilePath = series.FullFilePath.Replace(".xml_new", "").Replace(".xml", "") });
                    }
                }
            }

            return result;
        }
    }
}
