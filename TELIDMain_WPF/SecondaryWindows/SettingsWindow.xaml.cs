/*
 * Hosts the settings screen, where language, measurement units and upload URL are held in memory
 * while the user edits them through modal sub-dialogs, and are written back only when the window
 * closes. Language settings come from the caller. Unit and upload settings are loaded here and
 * fall back to fresh defaults if loading throws, so the window can still open. Report settings are
 * read on load only to set the checkbox, and are re-read and compared on close. Each button opens
 * a child dialog owned by this window; where a dialog returns a value, it is copied into the held
 * settings and the matching label on OK.
 */
using GlobalSettings;
using caltatra.DevTools;
using System;
using System.Windows;
using System.Windows.Input;
using TELIDProtocol.TELID.Helpers;

namespace TELIDMain_WPF.SecondaryWindows
{
    /// <summary>
    /// Interaction logic for SettingsWindow.xaml
    /// </summary>
    public partial class SettingsWindow : Window
    {
        /// <summary>
        /// Supplied by the caller and saved on close; picking a language changes the caller's
        /// instance in place.
        /// </summary>
        private readonly LanguageSettings m_LangSettings;
        private String m_selectedLanguage;
        /// <summary>
        /// Setting this also refreshes the label by looking up a resource named after the value,
        /// e.g. "de" gives the key Settings_Language_de. FindResource throws when no such key
        /// exists, so an unknown code leaves the label blank and logs the error instead of failing.
        /// </summary>
        private String SelectedLanguage
        {
            get
            {
                return m_selectedLanguage;
            }
            set
            {
                m_selectedLanguage = value;

                String langText = "Settings_Language_" + m_selectedLanguage;
                try
                {
                    label_SelectedLanguage.Text = this.FindResource(langText).ToString();
                }
                catch (Exception trace)
                {
                    label_SelectedLanguage.Text = "";
                    Tracer.WriteLine(trace.ToString());
                    Tracer.WriteLine(trace.Message);
                }
            }
        }
        /// <summary>
        /// Not readonly because the unit dialog hands back a settings object that replaces this
        /// one.
        /// </summary>
        private UnitSettings m_UnitSettings;
        private String SelectedTemperatureUnit
        {
            set
            {
                textBlock_SelectedUnitTemp.Text = value;
            }
        }
        private String SelectedPressureUnit
        {
            set
            {
                textBlock_SelectedUnitPress.Text = value;
            }
        }
        private readonly UploadSettings m_UploadSettings;
        private String SelectedUploadUrl
        {
            set
            {
                textBlock_SelectedUploadUrl.Text = value;
            }
        }

        /// <summary>
        /// Kept so Window_Loaded can open the unit dialog straight away when the caller asks for
        /// it.
        /// </summary>
        private readonly bool m_StartupAutoShowUnitSelection;

        public SettingsWindow(LanguageSettings _langSettings,
                              bool _autoShowUnitSelection)
        {
            InitializeComponent();

            this.m_LangSettings = _langSettings;
            // Goes through the setter, so the label shows the current language before the window
            // appears.
            SelectedLanguage = _langSettings.Language;
            try
            {
                this.m_UnitSettings = UnitSettings.Load();
                Tracer.WriteLine("Settings Unit load");
            }
            catch (Exception trace)
            {
                this.m_UnitSettings = new UnitSettings();
                Tracer.WriteLine("Load Unit Settings Exception. Default loaded");
                Tracer.WriteLine(trace.ToString());
                Tracer.WriteLine(trace.StackTrace);
            }

            this.SelectedTemperatureUnit = Calculations.GetTempUnitString(this.m_UnitSettings.TemperatureUnit);
            this.SelectedPressureUnit = this.m_UnitSettings.PressureUnit.ToString();
            try
            {
                this.m_UploadSettings = UploadSettings.Load();
                Tracer.WriteLine("Settings Upload load");
            }
            catch (Exception trace)
            {
                this.m_UploadSettings = new UploadSettings();
                Tracer.WriteLine("Load Upload Settings Exception. Default loaded");
                Tracer.WriteLine(trace.ToString());
                Tracer.WriteLine(trace.StackTrace);
            }

            this.SelectedUploadUrl = this.m_UploadSettings.BaseURL;
            m_StartupAutoShowUnitSelection = _autoShowUnitSelection;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                ReportSettings _repSettings = ReportSettings.Load();
                this.checkBox_ReportEachDatasetNewPage.IsChecked = _repSettings.Report_DatasetsInNewPage;
            }
            catch (Exception trace)
            {
                Tracer.WriteLine("Load Report Settings (to update checkbox) Exception --> Not updated");
                Tracer.WriteLine(trace.ToString());
                Tracer.WriteLine(trace.StackTrace);
            }

            // The unit dialog is opened here rather than in the constructor because WPF only
            // accepts a window that has already been shown as Owner.
            if (m_StartupAutoShowUnitSelection)
            {
                // The handler never reads its event args, so null is passed.
                this.Button_SelectUnit_Click(this, null);
            }
        }

        /// <summary>
        /// Saves in a fixed order: language, units, report flag, upload URL. Only the report step
        /// catches its own exceptions.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            this.m_LangSettings.Save();

            this.m_UnitSettings.Save();

            UpdateReportSettings();

            this.m_UploadSettings.Save();

            Tracer.WriteLine("Settings saved");
        }

        /// <summary>
        /// Escape goes through Close(), so Window_Closing still runs and the edits are saved.
        /// </summary>
        private void Window_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Escape)
            {
                this.Close();
            }
        }

        private void Button_ChangeLanguage_Click(object sender, RoutedEventArgs e)
        {
            SettingsLanguageWindow selLangDialog = new SettingsLanguageWindow(this.SelectedLanguage);
            selLangDialog.Owner = this;
            Tracer.WriteLine("SelectLanguage Window open");
            selLangDialog.ShowDialog();
            Tracer.WriteLine("SelectLanguage Window closed");
            // ShowDialog sets DialogResult when the dialog closes. The language is taken only on a
            // true result, so cancelling keeps the old one.
            if (selLangDialog.DialogResult.Value)
            {
                this.m_LangSettings.Language = selLangDialog.SelectedLanguage;
                this.SelectedLanguage = selLangDialog.SelectedLanguage;
                Tracer.WriteLine("Selected language: " + selLangDialog.SelectedLanguage);
            }
        }

        private void Button_SettingsPath_Click(object sender, RoutedEventArgs e)
        {
            SettingsPathWindow selPathDialog = new SettingsPathWindow();
            selPathDialog.Owner = this;
            Tracer.WriteLine("SelectPath Window open");
            selPathDialog.ShowDialog();
            Tracer.WriteLine("SelectPath Window closed");
        }

        private void Button_SelectUnit_Click(object sender, RoutedEventArgs e)
        {
            SettingsUnitWindow selUnitDialog = new SettingsUnitWindow(this.m_UnitSettings);
            selUnitDialog.Owner = this;
            Tracer.WriteLine("SelectUnit Window open");
            selUnitDialog.ShowDialog();
            Tracer.WriteLine("SelectUnit Window closed");
            // On OK, the dialog's settings object replaces the held one, and both unit labels are
            // rebuilt from it.
            if (selUnitDialog.DialogResult.Value)
            {
                this.m_UnitSettings = selUnitDialog.UnitSettings;
                this.SelectedTemperatureUnit = Calculations.GetTempUnitString(this.m_UnitSettings.TemperatureUnit);
                this.SelectedPressureUnit = this.m_UnitSettings.PressureUnit.ToString();
            }
        }

        private void Button_SettingsEquivalentTimes_Click(object sender, RoutedEventArgs e)
        {
            SettingsEquivalentTime selEquTimeDialog = new SettingsEquivalentTime();
            selEquTimeDialog.Owner = this;
            Tracer.WriteLine("SelectEquivalentTimes Window open");
            selEquTimeDialog.ShowDialog();
            Tracer.WriteLine("SelectEquivalentTimes Window closed");
        }

        private void Button_ChangeUploadUrl_Click(object sender, RoutedEventArgs e)
        {
            SettingsUrlWindow urlDialog = new SettingsUrlWindow(this.m_UploadSettings.BaseURL);
            urlDialog.Owner = this;
            Tracer.WriteLine("SettingsUrlWindow Window open");
            urlDialog.ShowDialog();
            Tracer.WriteLine("SettingsUrlWindow Window closed");
            // The new URL goes into the held upload settings, which reach storage only in
            // Window_Closing.
            if (urlDialog.DialogResult.Value)
            {
                this.m_UploadSettings.BaseURL = urlDialog.Url;
                this.SelectedUploadUrl = urlDialog.Url;
            }
        }

        /// <summary>
        /// Reloads the stored report settings and writes them back only when the checkbox differs,
        /// so an unchanged flag causes no save. A load or save failure is logged, and the stored
        /// flag stays as it was.
        /// </summary>
        private void UpdateReportSettings()
        {
            try
            {
                ReportSettings _repSettings = ReportSettings.Load();
                if (_repSettings.Report_DatasetsInNewPage != this.checkBox_ReportEachDatasetNewPage.IsChecked.Value)
                {
                    _repSettings.Report_DatasetsInNewPage = this.checkBox_ReportEachDatasetNewPage.IsChecked.Value;
                    _repSettings.Save();
                }
            }
            catch (Exception trace)
            {
                Tracer.WriteLine("Load Report Settings (to update \"Report_DatasetsInNewPage\") Exception --> Not updated");
                Tracer.WriteLine(trace.ToString());
                Tracer.WriteLine(trace.StackTrace);
            }
        }
    }
}
