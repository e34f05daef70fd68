using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using GlobalSettings;
using TELIDProtocol;
using TELIDProtocol.TELID;

namespace TELIDMain_WPF.SecondaryWindows
{
    /// <summary>
    /// The layout of the settings dialogs: their fields, OK and Cancel. OK takes the values and closes with DialogResult true.
    /// </summary>
    internal static class SettingsDialogLayout
    {
        public static void Set(Window _window, string _title, Panel _fields, Action _accept)
        {
            _window.Title = _title;
            _window.SizeToContent = SizeToContent.WidthAndHeight;
            _window.ResizeMode = ResizeMode.NoResize;
            _window.WindowStartupLocation = WindowStartupLocation.CenterOwner;

            Button ok = new Button() { Content = "OK", IsDefault = true, MinWidth = 80, Margin = new Thickness(0, 8, 8, 0) };
            ok.Click += (s, e) => { _accept(); _window.DialogResult = true; };
            Button cancel = new Button() { Content = "Cancel", IsCancel = true, MinWidth = 80, Margin = new Thickness(0, 8, 0, 0) };
            StackPanel buttons = new StackPanel() { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            buttons.Children.Add(ok);
            buttons.Children.Add(cancel);

            StackPanel root = new StackPanel() { Margin = new Thickness(8) };
            root.Children.Add(_fields);
            root.Children.Add(buttons);
            _window.Content = root;
        }

        /// <summary>One labelled field</summary>
        public static T AddRow<T>(Panel _fields, string _label, T _element) where T : FrameworkElement
        {
            _element.MinWidth = 200;
            StackPanel row = new StackPanel() { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 2, 0, 2) };
            row.Children.Add(new TextBlock() { Text = _label, Width = 160, VerticalAlignment = VerticalAlignment.Center });
            row.Children.Add(_element);
            _fields.Children.Add(row);
            return _element;
        }

        public static double ParseDouble(TextBox _box, double _default)
        {
            return double.TryParse(_box.Text, NumberStyles.Float, CultureInfo.CurrentCulture, out double value) ? value : _default;
        }
    }

    /// <summary>Choice of the program language</summary>
    public class SettingsLanguageWindow : Window
    {
        private static readonly string[] Languages = { "en", "de" };
        private readonly ComboBox m_languages = new ComboBox();

        public string SelectedLanguage { get; private set; }

        public SettingsLanguageWindow(string _language)
        {
            StackPanel fields = new StackPanel();
            foreach (string code in Languages)
            {
                m_languages.Items.Add(new ComboBoxItem() { Content = TryFindResource("Settings_Language_" + code) ?? code, Tag = code });
            }
            m_languages.SelectedIndex = Math.Max(0, Array.IndexOf(Languages, _language));
            SettingsDialogLayout.AddRow(fields, "Language", m_languages);
            SelectedLanguage = _language;
            SettingsDialogLayout.Set(this, "Language", fields, () => SelectedLanguage = (string)((ComboBoxItem)m_languages.SelectedItem).Tag);
        }
    }

    /// <summary>The folders of the log databank, the reports and the saved files (LogSettings)</summary>
    public class SettingsPathWindow : Window
    {
        public SettingsPathWindow()
        {
            LogSettings settings = LogSettings.Load();
            StackPanel fields = new StackPanel();
            TextBox databank = SettingsDialogLayout.AddRow(fields, "Databank", new TextBox() { Text = settings.DatabankPath });
            TextBox report = SettingsDialogLayout.AddRow(fields, "Reports", new TextBox() { Text = settings.ReportPath });
            TextBox save = SettingsDialogLayout.AddRow(fields, "Saved files", new TextBox() { Text = settings.SavePath });
            SettingsDialogLayout.Set(this, "Folders", fields, () =>
            {
                settings.DatabankPath = databank.Text;
                settings.ReportPath = report.Text;
                settings.SavePath = save.Text;
                settings.Save();
            });
        }
    }

    /// <summary>Choice of the temperature and pressure units</summary>
    public class SettingsUnitWindow : Window
    {
        public UnitSettings UnitSettings { get; }

        public SettingsUnitWindow(UnitSettings _settings)
        {
            UnitSettings = _settings;
            StackPanel fields = new StackPanel();
            ComboBox temperature = SettingsDialogLayout.AddRow(fields, "Temperature", new ComboBox());
            foreach (TemperatureUnits unit in Enum.GetValues(typeof(TemperatureUnits)))
            {
                temperature.Items.Add(new ComboBoxItem() { Content = GetTempUnitString(unit), Tag = unit });
            }
            temperature.SelectedIndex = Array.IndexOf(Enum.GetValues(typeof(TemperatureUnits)), _settings.TemperatureUnit);
            ComboBox pressure = SettingsDialogLayout.AddRow(fields, "Pressure", new ComboBox() { ItemsSource = Enum.GetValues(typeof(PressureUnits)), SelectedItem = _settings.PressureUnit });
            SettingsDialogLayout.Set(this, "Units", fields, () =>
            {
                UnitSettings.TemperatureUnit = (TemperatureUnits)((ComboBoxItem)temperature.SelectedItem).Tag;
                UnitSettings.PressureUnit = (PressureUnits)pressure.SelectedItem;
            });
        }

        public static string GetTempUnitString(TemperatureUnits _unit)
        {
            switch (_unit)
            {
                case TemperatureUnits.GradFahrenheit: return "°F";
                case TemperatureUnits.GradRankine: return "°R";
                case TemperatureUnits.Kelvin: return "K";
                default: return "°C";
            }
        }
    }

    /// <summary>The parameters of the A0, F0, F93.3 and custom equivalent times in the reports (ReportSettings)</summary>
    public class SettingsEquivalentTime : Window
    {
        public SettingsEquivalentTime()
        {
            ReportSettings settings = ReportSettings.Load();
            StackPanel fields = new StackPanel();
            Action accept = null;
            foreach ((string name, EquivalentTimeCalculation parameters) in new[] { ("A0", settings.EquivalentA0_Params), ("F0", settings.EquivalentF0_Params),
                                                                                   ("F93.3", settings.EquivalentF933_Params), ("Custom", settings.EquivalentCustom_Params) })
            {
                TextBox z = SettingsDialogLayout.AddRow(fields, name + ": z", new TextBox() { Text = parameters.z.ToString() });
                TextBox minTemp = SettingsDialogLayout.AddRow(fields, name + ": min. temperature", new TextBox() { Text = parameters.MinTempValue.ToString() });
                CheckBox seconds = SettingsDialogLayout.AddRow(fields, name + ": in seconds", new CheckBox() { IsChecked = parameters.UnitSeconds });
                accept += () =>
                {
                    parameters.z = int.TryParse(z.Text, out int value) ? value : parameters.z;
                    parameters.MinTempValue = SettingsDialogLayout.ParseDouble(minTemp, parameters.MinTempValue);
                    parameters.UnitSeconds = seconds.IsChecked == true;
                };
            }
            EquivalentTimeCustomCalculation custom = settings.EquivalentCustom_Params;
            TextBox target = SettingsDialogLayout.AddRow(fields, "Custom: target temperature", new TextBox() { Text = custom.TargetTemp.ToString() });
            TextBox maxTemp = SettingsDialogLayout.AddRow(fields, "Custom: max. temperature", new TextBox() { Text = custom.MaxTempValue.ToString() });
            CheckBox enabled = SettingsDialogLayout.AddRow(fields, "Custom: enabled", new CheckBox() { IsChecked = custom.Enabled });
            SettingsDialogLayout.Set(this, "Equivalent times", fields, () =>
            {
                accept();
                custom.TargetTemp = SettingsDialogLayout.ParseDouble(target, custom.TargetTemp);
                custom.MaxTempValue = SettingsDialogLayout.ParseDouble(maxTemp, custom.MaxTempValue);
                custom.Enabled = enabled.IsChecked == true;
                settings.Save();
            });
        }
    }

    /// <summary>The address of the upload server</summary>
    public class SettingsUrlWindow : Window
    {
        public string Url { get; private set; }

        public SettingsUrlWindow()
        {
            StackPanel fields = new StackPanel();
            TextBox url = SettingsDialogLayout.AddRow(fields, "Upload URL", new TextBox() { Text = UploadSettings.Load().BaseURL });
            SettingsDialogLayout.Set(this, "Upload", fields, () => Url = url.Text);
        }
    }
}
