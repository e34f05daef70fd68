using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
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
        private readonly UploadSettings m_settings;
        private string m_token;
        private TokenDetails m_tokenDetails;
        private bool m_seriesShown = false;

        public MainWindow()
        {
            InitializeComponent();
            Tracer.Initialize("TELID®soft 6\\TELIDUploadCloud");
            UploadTimeLogger.Initialize(GlobalSettings.Version.AppVersion);
            App.SelectCulture(LanguageSettings.Load().Language);

            m_settings = UploadSettings.Load();
            CloudFunctions.BaseURL = m_settings.BaseURL;
            textBox_User.Text = m_settings.LastUser;
            passwordBox.Password = m_settings.LastPasswordDecoded;
            checkBox_HideUploaded.IsChecked = m_settings.HideUploaded;
        }

        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(textBox_User.Text) && !string.IsNullOrEmpty(passwordBox.Password))
            {
                await LogInAsync();
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            m_settings.HideUploaded = checkBox_HideUploaded.IsChecked == true;
            m_settings.Save();
            UploadTimeLogger.Dispose();
            Tracer.Dispose();
        }

        private async void Button_LogIn_Click(object sender, RoutedEventArgs e)
        {
            await LogInAsync();
        }

        /// <summary>
        /// Logs in, keeps the user and password, and shows the orders of all devices and the saved logs
        /// </summary>
        private async System.Threading.Tasks.Task LogInAsync()
        {
            try
            {
                m_token = (await CloudFunctions.CloudPerformLogInAsync(textBox_User.Text, passwordBox.Password)).Trim().Trim('"');
                m_tokenDetails = new TokenDetails(m_token);
                textBlock_Token.Text = string.Format(FindResource("Upload_TokenStringFormat").ToString(), m_tokenDetails.FirstName, m_tokenDetails.LastName, m_tokenDetails.ValidUntil.ToLocalTime());
                m_settings.LastUser = textBox_User.Text;
                m_settings.LastPasswordDecoded = passwordBox.Password;
                m_settings.LastToken = m_token;
                m_settings.Save();

                List<Location> structure = JsonSerializer.Deserialize<List<Location>>(await CloudFunctions.CloudPerformGetStructure(m_token));
                orderPanel.AddOrders(structure);
                List<Device> devices = structure.SelectMany(l => l.places).SelectMany(p => p.devices).ToList();
                comboBox_Device.ItemsSource = devices;
                comboBox_Device.SelectedIndex = devices.Count > 0 ? 0 : -1;
                button_Upload.IsEnabled = devices.Count > 0;

                if (!m_seriesShown)
                {
                    List<OrderShort> orders = devices.SelectMany(d => d.orders).ToList();
                    string databankPath = LogSettings.Load().DatabankPath;
                    foreach (string folder in Folder.GetDirectoryNames(databankPath))
                    {
                        seriesPanel.AddMeasurements(databankPath + folder, m_settings.UploadedList, orders);
                    }
                    seriesPanel.ShowMeasurements(m_settings.HideUploaded);
                    m_seriesShown = true;
                }
            }
            catch (Exception exc)
            {
                Tracer.WriteLine(exc.ToString());
                MessageBox.Show(this, FindResource("Upload_LogInFailed").ToString());
            }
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
            List<SelectedSeries> selected = seriesPanel.GetSelectedSeries();
            if (selected.Count == 0) { return; }

            long now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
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
                order.series.AddRange(series.GetUploadSeries());
            }

            try
            {
                UploadResponse response = JsonSerializer.Deserialize<UploadResponse>(await CloudFunctions.CloudPerformPostUploadData(m_token, JsonSerializer.Serialize(order)));
                m_settings.UpdateUploadedList(selected.Select(s => s.FullFilePath + "&" + response.orderId).ToList());
                m_settings.Save();
                MessageBox.Show(this, FindResource("Upload_Done").ToString());
            }
            catch (Exception exc)
            {
                Tracer.WriteLine(exc.ToString());
                MessageBox.Show(this, FindResource("Upload_Failed").ToString());
            }
        }
    }
}
