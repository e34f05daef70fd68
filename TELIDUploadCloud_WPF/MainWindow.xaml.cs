/*
 * The constructor loads the saved settings and fills in the log-in fields, and the window logs in
 * on load when both fields are filled. Logging in gets a token and the orders of all devices, and,
 * only once per window, adds the saved logs found in the databank folders. Upload builds one order
 * from the selected logs and posts it as JSON with the token. It then records each uploaded file
 * path with the returned order id and reloads the orders. Closing saves the settings and disposes
 * the loggers.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using caltatra.DevTools;
using GlobalSettings;
using TELIDUploadCloud_WPF.Helpers;

namespace TELIDUploadCloud_WPF
{
    /// <summary>
    /// TELIDUploadCloud: logs in to the server of UploadSettings.BaseURL, shows its orders and the saved logs, and uploads the
    /// chosen logs as a new order of a device.
    /// </summary>
    public partial class MainWindow : Window
    {
        #region ATTRIBUTES

        /// <summary>
        /// Loaded once in the constructor and saved after each log-in, each upload and on close; it
        /// also holds the list of uploaded files.
        /// </summary>
        private readonly UploadSettings m_settings;
        /// <summary>
        /// Stays null until a log-in succeeds; LoadOrdersAsync and the upload both send it.
        /// </summary>
        private string m_token;
        private TokenDetails m_tokenDetails;
        /// <summary>
        /// Set once the saved logs have been added, so later log-ins refresh only the orders and do
        /// not add the logs to the panel a second time.
        /// </summary>
        private bool m_seriesShown = false;

        #endregion

        #region CONSTRUCTORS

        public MainWindow()
        {
            InitializeComponent();
            Tracer.Initialize("TELID®soft 6\\TELIDUploadCloud");
            Tracer.WriteLine("App version: " + GlobalSettings.Version.AppVersion);
            UploadTimeLogger.Initialize(GlobalSettings.Version.AppVersion);
            App.SelectCulture(LanguageSettings.Load().Language);

            m_settings = UploadSettings.Load();
            // Set before any cloud call, so every request goes to the saved server.
            CloudFunctions.BaseURL = m_settings.BaseURL;
            textBox_User.Text = m_settings.LastUser;
            passwordBox.Password = m_settings.LastPasswordDecoded;
            checkBox_HideUploaded.IsChecked = m_settings.HideUploaded;
            Tracer.WriteLine("Settings loaded, server: " + m_settings.BaseURL);
        }

        #endregion

        #region EVENTS

        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Logs in automatically only when both restored fields are non-empty.
            if (!string.IsNullOrEmpty(textBox_User.Text) && !string.IsNullOrEmpty(passwordBox.Password))
            {
                await LogInAsync();
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // IsChecked is a nullable bool; comparing it with true turns null into false.
            m_settings.HideUploaded = checkBox_HideUploaded.IsChecked == true;
            m_settings.Save();
            Tracer.WriteLine("Settings saved");
            UploadTimeLogger.Dispose();
            Tracer.Dispose();
        }

        private async void Button_LogIn_Click(object sender, RoutedEventArgs e)
        {
            Tracer.WriteLine("Log in button pressed");
            await LogInAsync();
        }

        private void CheckBox_HideUploaded_Changed(object sender, RoutedEventArgs e)
        {
            seriesPanel?.HideUploaded(checkBox_HideUploaded.IsChecked == true);
        }

        /// <summary>
        /// The chosen logs become the series of a new order of the chosen device
        /// </summary>
        private async void Button_Upload_Click(object sender, RoutedEventArgs e)
        {
            Tracer.WriteLine("Upload button pressed");
            List<SelectedSeries> selected = seriesPanel.GetSelectedSeries();
            // With nothing selected, no order is built or posted.
            if (selected.Count == 0) { return; }

            try
            {
                // Inspection and execution time get the same UTC Unix-millisecond timestamp.
                long now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
                // The reader serial number comes only from the first selected log, and inspector
                // names become empty strings when the token has none.
                UploadOrder order = new UploadOrder()
                {
                    deviceId = ((Device)comboBox_Device.SelectedItem).id,
                    name = textBox_OrderName.Text,
                    inspectorFirstname = m_tokenDetails.FirstName ?? "",
                    inspectorLastname = m_tokenDetails.LastName ?? "",
                    inspectionTime = now,
                    executionTime = now,
                    remarks = textBox_Remarks.Text,
                    readerSerialNumber = selected[0].LogContents.ReaderID.ToString()
                };
                foreach (SelectedSeries series in selected)
                {
                    // Each selected log can give several series, and all of them are appended to
                    // this one order.
                    order.series.AddRange(series.GetUploadSeries());
                }
                Tracer.WriteLine(string.Format("Order built: {0} logs, {1} series", selected.Count, order.series.Count));

                // If posting or parsing fails, the catch is reached before anything is marked as
                // uploaded.
                UploadResponse response = JsonSerializer.Deserialize<UploadResponse>(await CloudFunctions.CloudPerformPostUploadData(m_token, JsonSerializer.Serialize(order)));
                Tracer.WriteLine("Uploaded as order " + response.orderId);

                List<string> uploaded = new List<string>();
                foreach (SelectedSeries series in selected)
                {
                    // Each entry is the file path, '&', then the order id; for example, path
                    // D:\a.log with order 42 gives "D:\a.log&42".
                    uploaded.Add(series.FullFilePath + "&" + response.orderId);
                }
                // Stored and saved at once, and only after the server has returned an order id.
                m_settings.UpdateUploadedList(uploaded);
                m_settings.Save();
                seriesPanel.SetSelectedUploaded(response.orderId);

                MessageBox.Show(this, FindResource("Upload_Done").ToString());
                // Reloads the orders so the new one appears. Because this runs inside the try, a
                // reload failure shows the upload-failed message even though the post succeeded.
                await LoadOrdersAsync();
            }
            catch (Exception exc)
            {
                Tracer.WriteLine(exc.ToString());
                MessageBox.Show(this, FindResource("Upload_Failed").ToString());
            }
        }

        #endregion

        #region PRIVATE

        /// <summary>
        /// Logs in, keeps the user and password, and shows the orders of all devices and the saved logs
        /// </summary>
        private async Task LogInAsync()
        {
            try
            {
                // The reply is trimmed of whitespace and then of double quotes, so a quoted reply
                // such as "abc" becomes abc.
                m_token = (await CloudFunctions.CloudPerformLogInAsync(textBox_User.Text, passwordBox.Password)).Trim().Trim('"');
                m_tokenDetails = new TokenDetails(m_token);
                Tracer.WriteLine("Logged in: " + textBox_User.Text);
                textBlock_Token.Text = string.Format(FindResource("Upload_TokenStringFormat").ToString(), m_tokenDetails.FirstName, m_tokenDetails.LastName, m_tokenDetails.ValidUntil.ToLocalTime());
                // User and password are kept only after the log-in call has succeeded.
                m_settings.LastUser = textBox_User.Text;
                m_settings.LastPasswordDecoded = passwordBox.Password;
                m_settings.Save();

                // Orders are loaded first because AddMeasurements receives them together with the
                // uploaded list.
                List<OrderShort> orders = await LoadOrdersAsync();

                if (!m_seriesShown)
                {
                    LogSettings logSettings = LogSettings.Load();
                    logSettings.CheckPathStrings();
                    Tracer.WriteLine("Databank path: " + logSettings.DatabankPath);
                    foreach (string folder in Folder.GetDirectoryNames(logSettings.DatabankPath))
                    {
                        // The folder name is appended to DatabankPath with no separator added
                        // here.
                        seriesPanel.AddMeasurements(logSettings.DatabankPath + folder, m_settings.UploadedList, orders);
                    }
                    seriesPanel.ShowMeasurements(checkBox_HideUploaded.IsChecked == true);
                    m_seriesShown = true;
                    Tracer.WriteLine("Saved logs shown");
                }
            }
            catch (Exception exc)
            {
                Tracer.WriteLine(exc.ToString());
                MessageBox.Show(this, FindResource("Upload_LogInFailed").ToString());
            }
        }

        /// <summary>
        /// Shows the orders of all devices and offers the devices for a new order; returns the orders
        /// </summary>
        private async Task<List<OrderShort>> LoadOrdersAsync()
        {
            // Any request or parse failure propagates to the caller's catch block.
            List<Location> structure = JsonSerializer.Deserialize<List<Location>>(await CloudFunctions.CloudPerformGetStructure(m_token));
            orderPanel.AddOrders(structure);

            List<Device> devices = new List<Device>();
            List<OrderShort> orders = new List<OrderShort>();
            // Walks locations, then places, then devices, collecting every device and the orders
            // of each.
            foreach (Location location in structure)
            {
                foreach (Place place in location.places)
                {
                    foreach (Device device in place.devices)
                    {
                        devices.Add(device);
                        orders.AddRange(device.orders);
                    }
                }
            }
            comboBox_Device.ItemsSource = devices;
            // With no devices, nothing is selected and upload is disabled.
            comboBox_Device.SelectedIndex = devices.Count > 0 ? 0 : -1;
            button_Upload.IsEnabled = devices.Count > 0;
            Tracer.WriteLine(string.Format("Orders loaded: {0} devices, {1} orders", devices.Count, orders.Count));

            return orders;
        }

        #endregion
    }
}
