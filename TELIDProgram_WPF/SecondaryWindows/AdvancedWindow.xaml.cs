/*
 * Runs a modal dialog where the user sets a device's memory split, recording mode, logs per event,
 * LED flag and NFC sample time and limits, all pre-filled from a ProgSettings object. The
 * parameterised constructor configures the controls first per product and then per technology type
 * from SupportedTELIDFunctions.GetTechnoFromEnum, trims the logging size where that technology
 * needs it, loads the sliders, and only then attaches the slider handlers and calls RefreshLabels.
 * From then on, the slider handlers keep the two block fields in step with the sliders.
 * RefreshLabels and the static GetLoggingMemoryText turn block counts into capacity text using
 * format strings from the resources. Callers read the properties after the window closes with
 * DialogResult true from OK or false from Escape.
 */
using GlobalSettings;
using caltatra.DevTools;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using static TELIDProtocol.SupportedTELIDConstants;
using TELIDProtocol.TELID;
using TELIDProtocol.TELID.Helpers;

namespace EldeNex.TELIDProgram_WPF.SecondaryWindows
{
    /// <summary>
    /// Logique d'interaction pour AdvancedWindow.xaml
    /// </summary>
    public partial class AdvancedWindow : Window
    {
        #region Constructor
        /// <summary>
        /// Builds the XAML tree and fills the two limit titles. The parameterised constructor
        /// chains here through this(), so every control exists before any setting is applied to it.
        /// </summary>
        public AdvancedWindow()
        {
            InitializeComponent();
            // Binding not possible because we need multiple values
            try
            {
                // Each title format gets the temperature unit text from
                // Calculations.GetTempUnitString as its placeholder. The empty catch means a
                // missing resource or a failing call leaves the titles with their XAML text
                // instead of stopping the window from opening.
                textBlock_limitTitleMax.Text = string.Format((this.FindResource("strFormat_Max").ToString()), Calculations.GetTempUnitString());
                textBlock_limitTitleMin.Text = string.Format((this.FindResource("strFormat_Min").ToString()), Calculations.GetTempUnitString());
            }
            catch { }
        }
        /// <summary>
        /// Escape ends the dialog as a cancel. DialogResult false tells the caller not to read the
        /// settings, and marking the key handled stops it from reaching other handlers.
        /// </summary>
        private void Window_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                e.Handled = true;
                this.DialogResult = false;
                Close();
            }
        }

        /// <summary>
        /// Runs in a fixed order: product-specific control setup, user memory from settings,
        /// technology-specific setup and trimming, slider values, then handler wiring and one label
        /// refresh. The ValueChanged handlers are attached last, so the initial slider assignments
        /// do not run the cross-slider trimming or overwrite the fields.
        /// </summary>
        public AdvancedWindow(ProgSettings _settings, SupportedTELID_Enum _product, int _maxSize)
            : this()
        {
            Tracer.WriteLine("AdvancedWindow constructor");

            // The LED group is hidden unless one of the two Platform flags is set. Product cases
            // below still load LEDSettings into the checkbox, so LEDSettings returns the loaded
            // value even when the group is not shown.
            if (!Platform.IsLORREVEXAdvanced && !Platform.IsLORREVEXComputer)
            {
                this.groupBox_LEDSettings.Visibility = Visibility.Hidden;
            }

            m_ProductEnum = _product;
            m_EEPROMSize_Blocks = _maxSize;
            // Temporary maximum value, can be refreshed later (see switch statement after and m_EEPROMSize_Blocks)
            trackBar_LoggingMemory.Maximum = m_EEPROMSize_Blocks;
            // The sample time and both limits are loaded before the product switch, so even
            // Unknown gets them. The limit setters drop values outside the up-down controls'
            // range.
            T3xxNfc_SampleTime = new TimeSpan(_settings.T3xxNfcSampleTimeHours, _settings.T3xxNfcSampleTimeMinutes, _settings.T3xxNfcSampleTimeSeconds);
            T3xxNfc_LimitMin = (short)_settings.T3xxNfcLimitMin;
            T3xxNfc_LimitMax = (short)_settings.T3xxNfcLimitMax;

            // This first pass by product sets slider bounds, the max/min captions and which groups
            // are visible or editable. It also sets LogsPerEvent and LEDSettings and picks this
            // product's stored logging size from LoggingMemSizes. A product with no case here
            // leaves m_loggingMemSize_Blocks at 0.
            switch (m_ProductEnum)
            {
                // Unknown hides all three grids and returns at once. The user, logging and
                // histogram sizes stay at 0, and the slider values, handlers and labels are never
                // set up.
                case SupportedTELID_Enum.Unknown:
                    this.grid_Bottom.Visibility = Visibility.Hidden;
                    this.grid_T3xxnfcParams.Visibility = Visibility.Hidden;
                    this.grid_Top.Visibility = Visibility.Hidden;
                    return;

                case SupportedTELID_Enum.T311:
                case SupportedTELID_Enum.T311_ac:
                case SupportedTELID_Enum.T311_ace:
                case SupportedTELID_Enum.T311_ac2:
                case SupportedTELID_Enum.T311_ext:
                case SupportedTELID_Enum.T314_ac:
                case SupportedTELID_Enum.T314_ac2:
                case SupportedTELID_Enum.Tempin:
                    // The slider Maximum is a double, so this caption is computed in floating
                    // point. With a maximum of 64 blocks, 64 * 64 / 2 gives 2048, the same
                    // temperature-only count that GetLoggingMemoryText shows for these products.
                    this.label_MaxLoggingMemory.Text = Convert.ToString(Math.Round((trackBar_LoggingMemory.Maximum) * 64 / 2, 0));
                    this.label_MinLoggingMemory.Text = "128";
                    m_loggingMemSize_Blocks = _settings.LoggingMemSizes.T311;
                    Tracer.WriteLine("OLD TELID parameters load");
                    break;

                case SupportedTELID_Enum.T312:
                    // Block-based products share this pattern. The user slider tops out at 505
                    // blocks, and both captions convert blocks to kilobytes at 126 bytes per
                    // block: 505 * 126 / 1024 = 62.14, shown as 62KB. Minimum 1 keeps the logging
                    // slider off zero.
                    this.trackBar_UserMemory.Maximum = 505;
                    this.label_MaxUserMemory.Text = Convert.ToString(Math.Round(trackBar_UserMemory.Maximum * 126 / 1024, 0)) + "KB";
                    this.label_MaxLoggingMemory.Text = Convert.ToString(Math.Round((trackBar_LoggingMemory.Maximum) * 126 / 1024, 0)) + "KB";
                    this.label_MinLoggingMemory.Text = "128";
                    trackBar_LoggingMemory.Minimum = 1;
                    // With the logs-per-event group disabled and hidden, LogsPerEvent reads 0 for
                    // this product.
                    this.groupBox_LogsPerEvent.IsEnabled = false;
                    this.groupBox_LEDSettings.IsEnabled = false;
                    this.groupBox_LogsPerEvent.Visibility = Visibility.Hidden;
                    LEDSettings = _settings.LEDSettings;
                    m_loggingMemSize_Blocks = _settings.LoggingMemSizes.T312;
                    Tracer.WriteLine("TELID312 parameters load");
                    break;

                case SupportedTELID_Enum.T382_LT:
                    this.trackBar_UserMemory.Maximum = 505;
                    this.label_MaxUserMemory.Text = Convert.ToString(Math.Round(trackBar_UserMemory.Maximum * 126 / 1024, 0)) + "KB";
                    this.label_MaxLoggingMemory.Text = Convert.ToString(Math.Round((trackBar_LoggingMemory.Maximum) * 126 / 1024, 0)) + "KB";
                    this.label_MinLoggingMemory.Text = "128";
                    trackBar_LoggingMemory.Minimum = 1;
                    this.groupBox_LogsPerEvent.IsEnabled = true;
                    // LogEventWithCurve picks the combo entry through the LogsPerEvent setter. 170
                    // selects index 0 and 0 selects index 1, and the getter maps these back to 170
                    // or 0 for this product.
                    if (_settings.LogEventWithCurve)
                    {
                        LogsPerEvent = 170;
                    }
                    else
                    {
                        LogsPerEvent = 0;
                    }
                    LEDSettings = _settings.LEDSettings;
                    m_loggingMemSize_Blocks = _settings.LoggingMemSizes.T322;
                    Tracer.WriteLine("TELID322 parameters load");
                    break;

                // T322_BE is fixed: 1023 logging blocks whatever the settings say, and 170 logs
                // per event. The logging memory, user memory, LED and logs-per-event groups are
                // all disabled, so none of them can be changed here.
                case SupportedTELID_Enum.T322_BE:
                    this.trackBar_UserMemory.Maximum = 505;
                    this.label_MaxUserMemory.Text = Convert.ToString(Math.Round(trackBar_UserMemory.Maximum * 126 / 1024, 0)) + "KB";
                    this.label_MaxLoggingMemory.Text = Convert.ToString(Math.Round((trackBar_LoggingMemory.Maximum) * 126 / 1024, 0)) + "KB";
                    this.label_MinLoggingMemory.Text = "128";
                    trackBar_LoggingMemory.Minimum = 1;
                    this.groupBox_LogsPerEvent.IsEnabled = false;
                    LogsPerEvent = 170;
                    LEDSettings = _settings.LEDSettings;
                    m_loggingMemSize_Blocks = 1023;
                    checkBox_LoggingLED.IsChecked = false;  // no LED on TELID322b-BE
                    this.groupBox_LoggingMemory.IsEnabled = false;
                    this.groupBox_UserMemory.IsEnabled = false;
                    this.groupBox_LEDSettings.IsEnabled = false;
                    Tracer.WriteLine("TELID322 BE parameters load");
                    break;

                case SupportedTELID_Enum.T332:
                    this.trackBar_UserMemory.Maximum = 505;
                    this.label_MaxUserMemory.Text = Convert.ToString(Math.Round(trackBar_UserMemory.Maximum * 126 / 1024, 0)) + "KB";
                    this.label_MaxLoggingMemory.Text = Convert.ToString(Math.Round((trackBar_LoggingMemory.Maximum) * 126 / 1024, 0)) + "KB";
                    this.label_MinLoggingMemory.Text = "128";
                    trackBar_LoggingMemory.Minimum = 1;
                    this.groupBox_LogsPerEvent.IsEnabled = false;
                    this.groupBox_LogsPerEvent.Visibility = Visibility.Hidden;
                    LEDSettings = _settings.LEDSettings;
                    m_loggingMemSize_Blocks = _settings.LoggingMemSizes.T332;
                    Tracer.WriteLine("TELID332 parameters load");
                    break;

                case SupportedTELID_Enum.T341_256:
                    // These products show the maximum as a count of 8-byte measurements, e.g. 256
                    // blocks * 64 / 8 = 2048, with a fixed minimum caption of 32.
                    this.label_MaxLoggingMemory.Text = Convert.ToString(Math.Round((trackBar_LoggingMemory.Maximum) * 64 / 8, 0));
                    this.label_MinLoggingMemory.Text = "32";
                    m_loggingMemSize_Blocks = _settings.LoggingMemSizes.T341_256;
                    Tracer.WriteLine("OLD TELID parameters load");
                    break;
                case SupportedTELID_Enum.T341_512:
                    this.label_MaxLoggingMemory.Text = Convert.ToString(Math.Round((trackBar_LoggingMemory.Maximum) * 64 / 8, 0));
                    this.label_MinLoggingMemory.Text = "32";
                    m_loggingMemSize_Blocks = _settings.LoggingMemSizes.T341_512;
                    Tracer.WriteLine("OLD TELID parameters load");
                    break;
                case SupportedTELID_Enum.T341_1024:
                    this.label_MaxLoggingMemory.Text = Convert.ToString(Math.Round((trackBar_LoggingMemory.Maximum) * 64 / 8, 0));
                    this.label_MinLoggingMemory.Text = "32";
                    m_loggingMemSize_Blocks = _settings.LoggingMemSizes.T341_1024;
                    Tracer.WriteLine("OLD TELID parameters load");
                    break;

                case SupportedTELID_Enum.T342:
                    this.trackBar_UserMemory.Maximum = 505;
                    this.label_MaxUserMemory.Text = Convert.ToString(Math.Round(trackBar_UserMemory.Maximum * 126 / 1024, 0)) + "KB";
                    this.label_MaxLoggingMemory.Text = Convert.ToString(Math.Round((trackBar_LoggingMemory.Maximum) * 126 / 1024, 0)) + "KB";
                    this.label_MinLoggingMemory.Text = "128";
                    trackBar_LoggingMemory.Minimum = 1;
                    this.groupBox_LogsPerEvent.IsEnabled = false;
                    this.groupBox_LEDSettings.IsEnabled = false;
                    this.groupBox_LogsPerEvent.Visibility = Visibility.Hidden;
                    LEDSettings = _settings.LEDSettings;
                    m_loggingMemSize_Blocks = _settings.LoggingMemSizes.T342;
                    Tracer.WriteLine("TELID342 parameters load");
                    break;
                case SupportedTELID_Enum.T343:
                    this.label_MaxLoggingMemory.Text = Convert.ToString(Math.Round((trackBar_LoggingMemory.Maximum) * 64 / 8, 0));
                    this.label_MinLoggingMemory.Text = "32";
                    m_loggingMemSize_Blocks = _settings.LoggingMemSizes.T343;
                    Tracer.WriteLine("OLD TELID parameters load");
                    break;
                case SupportedTELID_Enum.T343_1024:
                    this.label_MaxLoggingMemory.Text = Convert.ToString(Math.Round((trackBar_LoggingMemory.Maximum) * 64 / 8, 0));
                    this.label_MinLoggingMemory.Text = "32";
                    m_loggingMemSize_Blocks = _settings.LoggingMemSizes.T343_1024;
                    Tracer.WriteLine("OLD TELID parameters load");
                    break;

                case SupportedTELID_Enum.T343_HTK:
                    this.trackBar_UserMemory.Maximum = 505;
                    this.label_MaxUserMemory.Text = Convert.ToString(Math.Round(trackBar_UserMemory.Maximum * 126 / 1024, 0)) + "KB";
                    this.label_MaxLoggingMemory.Text = Convert.ToString(Math.Round((trackBar_LoggingMemory.Maximum) * 126 / 1024, 0)) + "KB";
                    this.label_MinLoggingMemory.Text = "128";
                    trackBar_LoggingMemory.Minimum = 1;
                    this.groupBox_LogsPerEvent.IsEnabled = false;
                    this.groupBox_LEDSettings.IsEnabled = false;
                    this.groupBox_LogsPerEvent.Visibility = Visibility.Hidden;
                    LEDSettings = _settings.LEDSettings;
                    m_loggingMemSize_Blocks = _settings.LoggingMemSizes.T343_02;
                    Tracer.WriteLine("TELID343.02 parameters load");
                    break;

                case SupportedTELID_Enum.T352:
                    this.trackBar_UserMemory.Maximum = 505;
                    this.label_MaxUserMemory.Text = Convert.ToString(Math.Round(trackBar_UserMemory.Maximum * 126 / 1024, 0)) + "KB";
                    this.label_MaxLoggingMemory.Text = Convert.ToString(Math.Round((trackBar_LoggingMemory.Maximum) * 126 / 1024, 0)) + "KB";
                    this.label_MinLoggingMemory.Text = "128";
                    trackBar_LoggingMemory.Minimum = 1;
                    this.groupBox_LogsPerEvent.IsEnabled = false;
                    this.groupBox_LEDSettings.IsEnabled = false;
                    this.groupBox_LogsPerEvent.Visibility = Visibility.Hidden;
                    LEDSettings = _settings.LEDSettings;
                    m_loggingMemSize_Blocks = _settings.LoggingMemSizes.T352;
                    Tracer.WriteLine("TELID352 parameters load");
                    break;

                case SupportedTELID_Enum.T354:
                    this.trackBar_UserMemory.Maximum = 505;
                    this.label_MaxUserMemory.Text = Convert.ToString(Math.Round(trackBar_UserMemory.Maximum * 126 / 1024, 0)) + "KB";
                    this.label_MaxLoggingMemory.Text = Convert.ToString(Math.Round((trackBar_LoggingMemory.Maximum) * 126 / 1024, 0)) + "KB";
                    this.label_MinLoggingMemory.Text = "128";
                    trackBar_LoggingMemory.Minimum = 1;
                    this.groupBox_LogsPerEvent.IsEnabled = false;
                    this.groupBox_LEDSettings.IsEnabled = false;
                    this.groupBox_LogsPerEvent.Visibility = Visibility.Hidden;
                    LEDSettings = _settings.LEDSettings;
                    m_loggingMemSize_Blocks = _settings.LoggingMemSizes.T354;
                    Tracer.WriteLine("TELID354 parameters load");
                    break;

                case SupportedTELID_Enum.T371use:
                    this.trackBar_UserMemory.Maximum = 505;
                    this.label_MaxUserMemory.Text = Convert.ToString(Math.Round(trackBar_UserMemory.Maximum * 126 / 1024, 0)) + "KB";
                    this.label_MaxLoggingMemory.Text = Convert.ToString(Math.Round((trackBar_LoggingMemory.Maximum) * 126 / 1024, 0)) + "KB";
                    this.label_MinLoggingMemory.Text = "128";
                    trackBar_LoggingMemory.Minimum = 1;
                    this.groupBox_LogsPerEvent.IsEnabled = false;
                    this.groupBox_LEDSettings.IsEnabled = false;
                    this.groupBox_LogsPerEvent.Visibility = Visibility.Hidden;
                    LEDSettings = _settings.LEDSettings;
                    m_loggingMemSize_Blocks = _settings.LoggingMemSizes.T371;
                    Tracer.WriteLine("TELID371use parameters load");
                    break;
                case SupportedTELID_Enum.T382_TT:
                    this.trackBar_UserMemory.Maximum = 505;
                    this.label_MaxUserMemory.Text = Convert.ToString(Math.Round(trackBar_UserMemory.Maximum * 126 / 1024, 0)) + "KB";
                    this.label_MaxLoggingMemory.Text = Convert.ToString(Math.Round((trackBar_LoggingMemory.Maximum) * 126 / 1024, 0)) + "KB";
                    this.label_MinLoggingMemory.Text = "128";
                    trackBar_LoggingMemory.Minimum = 1;
                    this.groupBox_LogsPerEvent.IsEnabled = true;
                    // Unlike T382_LT, the non-curve choice here stores 1. The setter maps both 0
                    // and 1 to index 1, and the getter returns 1 for T382_TT. LEDSettings is not
                    // loaded for this product, so the checkbox keeps its XAML state.
                    if (_settings.LogEventWithCurve)
                    {
                        LogsPerEvent = 170;
                    }
                    else
                    {
                        LogsPerEvent = 1;
                    }
                    this.groupBox_LEDSettings.IsEnabled = false;
                    m_loggingMemSize_Blocks = _settings.LoggingMemSizes.T382;
                    Tracer.WriteLine("TELID382 parameters load");
                    break;
                case SupportedTELID_Enum.T382i:
                    this.trackBar_UserMemory.Maximum = 505;
                    this.label_MaxUserMemory.Text = Convert.ToString(Math.Round(trackBar_UserMemory.Maximum * 126 / 1024, 0)) + "KB";
                    this.label_MaxLoggingMemory.Text = Convert.ToString(Math.Round((trackBar_LoggingMemory.Maximum) * 126 / 1024, 0)) + "KB";
                    this.label_MinLoggingMemory.Text = "128";
                    trackBar_LoggingMemory.Minimum = 1;
                    this.groupBox_LogsPerEvent.IsEnabled = false;
                    this.groupBox_LogsPerEvent.Visibility = Visibility.Hidden;
                    LEDSettings = _settings.LEDSettings;
                    m_loggingMemSize_Blocks = _settings.LoggingMemSizes.T382i;
                    Tracer.WriteLine("TELID382i parameters load");
                    break;

                case SupportedTELID_Enum.T511:
                    this.trackBar_UserMemory.Maximum = 505;
                    this.label_MaxUserMemory.Text = Convert.ToString(Math.Round(trackBar_UserMemory.Maximum * 126 / 1024, 0)) + "KB";
                    this.label_MaxLoggingMemory.Text = Convert.ToString(Math.Round((trackBar_LoggingMemory.Maximum) * 126 / 1024, 0)) + "KB";
                    this.label_MinLoggingMemory.Text = "128";
                    trackBar_LoggingMemory.Minimum = 1;
                    this.groupBox_LogsPerEvent.IsEnabled = false;
                    this.groupBox_LEDSettings.IsEnabled = false;
                    this.groupBox_LogsPerEvent.Visibility = Visibility.Hidden;
                    LEDSettings = _settings.LEDSettings;
                    m_loggingMemSize_Blocks = _settings.LoggingMemSizes.T511;
                    Tracer.WriteLine("TELID511 parameters load");
                    break;
                case SupportedTELID_Enum.T521:
                    this.trackBar_UserMemory.Maximum = 505;
                    this.label_MaxUserMemory.Text = Convert.ToString(Math.Round(trackBar_UserMemory.Maximum * 126 / 1024, 0)) + "KB";
                    this.label_MaxLoggingMemory.Text = Convert.ToString(Math.Round((trackBar_LoggingMemory.Maximum) * 126 / 1024, 0)) + "KB";
                    this.label_MinLoggingMemory.Text = "128";
                    trackBar_LoggingMemory.Minimum = 1;
                    this.groupBox_LogsPerEvent.IsEnabled = true;
                    if (_settings.LogEventWithCurve)
                    {
                        LogsPerEvent = 170;
                    }
                    else
                    {
                        LogsPerEvent = 0;
                    }
                    LEDSettings = _settings.LEDSettings;
                    m_loggingMemSize_Blocks = _settings.LoggingMemSizes.T521;
                    Tracer.WriteLine("TELID521 parameters load");
                    break;
                case SupportedTELID_Enum.T_BAST:
                    this.trackBar_UserMemory.Maximum = 505;
                    this.label_MaxUserMemory.Text = Convert.ToString(Math.Round(trackBar_UserMemory.Maximum * 126 / 1024, 0)) + "KB";
                    this.label_MaxLoggingMemory.Text = Convert.ToString(Math.Round((trackBar_LoggingMemory.Maximum) * 126 / 1024, 0)) + "KB";
                    this.label_MinLoggingMemory.Text = "128";
                    trackBar_LoggingMemory.Minimum = 1;
                    this.groupBox_LogsPerEvent.IsEnabled = true;
                    if (_settings.LogEventWithCurve)
                    {
                        LogsPerEvent = 170;
                    }
                    else
                    {
                        LogsPerEvent = 0;
                    }
                    LEDSettings = _settings.LEDSettings;
                    m_loggingMemSize_Blocks = _settings.LoggingMemSizes.TBast;
                    Tracer.WriteLine("TELID BAST parameters load");
                    break;
                // These products show the raw slider maximum with a B suffix and take the whole
                // EEPROM size as the logging size. Their user memory and editability are set later
                // in the technology switch.
                case SupportedTELID_Enum.T312nfc:
                case SupportedTELID_Enum.T315mini_p:
                    this.label_MaxLoggingMemory.Text = Convert.ToString(trackBar_LoggingMemory.Maximum) + "B";
                    this.label_MinLoggingMemory.Text = "0";
                    trackBar_LoggingMemory.Minimum = 1;
                    m_loggingMemSize_Blocks = m_EEPROMSize_Blocks;
                    break;
                // These four also collapse the min/max limit titles and inputs, so the sample time
                // is the only NFC parameter left visible.
                case SupportedTELID_Enum.T312nfc_3T:
                case SupportedTELID_Enum.T332nfc:
                case SupportedTELID_Enum.T392nfc:
                case SupportedTELID_Enum.T391_l_nfc:
                    this.label_MaxLoggingMemory.Text = Convert.ToString(trackBar_LoggingMemory.Maximum) + "B";
                    this.label_MinLoggingMemory.Text = "0";
                    trackBar_LoggingMemory.Minimum = 1;
                    m_loggingMemSize_Blocks = m_EEPROMSize_Blocks;
                    this.textBlock_limitTitleMax.Visibility = Visibility.Collapsed;
                    this.textBlock_limitTitleMin.Visibility = Visibility.Collapsed;
                    this.integerUpDown_T3xxnfcMax.Visibility = Visibility.Collapsed;
                    this.integerUpDown_T3xxnfcMin.Visibility = Visibility.Collapsed;
                    break;
                // These products also take the whole EEPROM size as the logging size and hide the
                // logs-per-event group. The technology switch below decides what else stays
                // editable.
                case SupportedTELID_Enum.T311pro:
                case SupportedTELID_Enum.T311pro_ac:
                case SupportedTELID_Enum.T311eco_ac:
                case SupportedTELID_Enum.T314eco_ac:
                case SupportedTELID_Enum.T311eco:
                case SupportedTELID_Enum.T314eco:
                case SupportedTELID_Enum.T343eco:
                    this.label_MaxLoggingMemory.Text = Convert.ToString(trackBar_LoggingMemory.Maximum) + "B";
                    this.label_MinLoggingMemory.Text = "128";
                    trackBar_LoggingMemory.Minimum = 1;
                    m_loggingMemSize_Blocks = m_EEPROMSize_Blocks;
                    this.groupBox_LogsPerEvent.IsEnabled = false;
                    this.groupBox_LEDSettings.IsEnabled = false;
                    this.groupBox_LogsPerEvent.Visibility = Visibility.Hidden;
                    break;
            }

            // The stored user size is loaded for every product that reaches this point. The
            // Hf001_v1 branch below overrides it with 1 block.
            m_userMemSize_Blocks = _settings.UserMemorySize;

            // mode sliding, at launch to prepare 3rd mode, activating it as necessary
            this.SetTrackBarMode(m_ProductEnum, 0);

            // This second pass works by technology type. Every branch except Nfc collapses the NFC
            // parameter row to zero height and reduces the window height by 50, so the dialog
            // loses the space that row took.
            switch (SupportedTELIDFunctions.GetTechnoFromEnum(m_ProductEnum))
            {
                // Hf001_v1 uses a two-position mode slider where 1 means roll-over, a single
                // 64-byte user block, and a logging slider with tick marks every 16 and a floor of
                // 4 blocks. A stored logging size larger than _maxSize is cut to it, e.g. 300 with
                // _maxSize 256 becomes 256.
                case TelidTechnologyType.Hf001_v1:
                    this.rowDef_T3xxParams.Height = new GridLength(0, GridUnitType.Pixel);
                    this.Height -= 50;
                    this.groupBox_Mode.IsEnabled = true;
                    this.groupBox_UserMemory.IsEnabled = false;
                    this.trackBar_LoggingMemory.TickFrequency = 16;
                    if (_settings.RollOver)
                    {
                        this.SetTrackBarMode(m_ProductEnum, 1);
                    }
                    // The value 4 is only temporary. The stored size is assigned at the later
                    // slider value assignment, where WPF coerces it into the new Minimum..Maximum
                    // range.
                    trackBar_LoggingMemory.Value = 4;
                    trackBar_LoggingMemory.Minimum = 4;
                    trackBar_UserMemory.Maximum = 1;
                    this.label_MaxUserMemory.Text = "64 B";
                    this.groupBox_LogsPerEvent.IsEnabled = false;
                    this.groupBox_LEDSettings.IsEnabled = false;
                    this.groupBox_LogsPerEvent.Visibility = Visibility.Hidden;
                    m_userMemSize_Blocks = 1;
                    if (this.m_loggingMemSize_Blocks > _maxSize)
                    {
                        m_loggingMemSize_Blocks = _maxSize;
                    }
                    break;

                // Here logging and user memory share the EEPROM. CompressedMode and then
                // OutOfLimitsMode are applied in that order, so when both are set the slider ends
                // at 2; for products without a third mode, SetTrackBarMode forces 0 anyway.
                // Logging is shrunk to fit beside user memory: with EEPROM 1000, user 300 and
                // logging 800, logging becomes 700.
                case TelidTechnologyType.Hf001_v2:
                case TelidTechnologyType.Uhf:
                    this.rowDef_T3xxParams.Height = new GridLength(0, GridUnitType.Pixel);
                    this.Height -= 50;
                    if (_settings.CompressedMode)
                    {
                        SetTrackBarMode(m_ProductEnum, 1);
                    }
                    if (_settings.OutOfLimitsMode)
                    {
                        SetTrackBarMode(m_ProductEnum, 2);
                    }
                    if (m_loggingMemSize_Blocks + m_userMemSize_Blocks > m_EEPROMSize_Blocks)
                    {
                        m_loggingMemSize_Blocks = m_EEPROMSize_Blocks - m_userMemSize_Blocks;
                    }
                    break;

                // Nfc disables the top and bottom grids, so the memory sizes and mode cannot be
                // edited here. It limits the user slider to one block labelled 64 B and caps
                // logging at _maxSize. SetTrackBarMode has no Nfc case, so the mode slider keeps
                // its XAML setup.
                case TelidTechnologyType.Nfc:
                    this.grid_Top.IsEnabled = false;
                    this.grid_Bottom.IsEnabled = false;
                    trackBar_UserMemory.Maximum = 1;
                    this.label_MaxUserMemory.Text = "64 B";
                    if (m_loggingMemSize_Blocks > _maxSize)
                    {
                        m_loggingMemSize_Blocks = _maxSize;
                    }
                    this.groupBox_LogsPerEvent.Visibility = Visibility.Hidden;
                    break;
                // HfPro applies the modes like Hf001_v2, with the later call winning. It disables
                // the top grid, limits the user slider to one block, and caps logging at _maxSize
                // instead of fitting it beside user memory.
                case TelidTechnologyType.HfPro:
                    this.rowDef_T3xxParams.Height = new GridLength(0, GridUnitType.Pixel);
                    this.Height -= 50;
                    this.grid_Top.IsEnabled = false;
                    trackBar_UserMemory.Maximum = 1;
                    this.label_MaxUserMemory.Text = "64 B";
                    if (_settings.CompressedMode)
                    {
                        SetTrackBarMode(m_ProductEnum, 1);
                    }
                    if (_settings.OutOfLimitsMode)
                    {
                        SetTrackBarMode(m_ProductEnum, 2);
                    }
                    if (m_loggingMemSize_Blocks > _maxSize)
                    {
                        m_loggingMemSize_Blocks = _maxSize;
                    }
                    this.groupBox_LogsPerEvent.Visibility = Visibility.Hidden;
                    break;
            }

            // The histogram size only passes from settings to HistogramMemoryBlocks; nothing in
            // the window edits it.
            m_histogramMemSize_Blocks = _settings.HistogramMemorySize;

            // These assignments run before the handlers are attached, so they do not trigger the
            // handlers' trimming or field updates.
            trackBar_LoggingMemory.Value = m_loggingMemSize_Blocks;
            trackBar_UserMemory.Value = m_userMemSize_Blocks;

            Tracer.WriteLine("Add trackbar EventHandlers");
            // From here on every slider move goes through these handlers, which keep the fields in
            // step with the sliders and refresh the captions.
            this.trackBar_LoggingMemory.ValueChanged += new RoutedPropertyChangedEventHandler<double>(TrackBar_LoggingMemory_ValueChanged);
            this.trackBar_UserMemory.ValueChanged += new RoutedPropertyChangedEventHandler<double>(TrackBar_UserMemory_ValueChanged);
            // One explicit refresh is needed because no ValueChanged handler has run yet to fill
            // the captions.
            RefreshLabels();
        }

        /// <summary>
        /// Mode:
        /// 0=STOP_FULL (13.56MHz or Out of limits)
        /// 1=Rollover (13.56MHz), Compressed (UHF)
        /// 2=Out Of Limits (UHF)
        /// </summary>
        /// <param name="_productEnum"></param>
        /// <param name="_index"></param>
        private void SetTrackBarMode(SupportedTELID_Enum _productEnum, int _index)
        {
            // Sets the mode slider's number of positions, its captions and the height of the
            // third-mode row, then moves it to _index. Assigning trackBar_Mode.Value can raise the
            // mode slider's ValueChanged.
            switch (SupportedTELIDFunctions.GetTechnoFromEnum(m_ProductEnum))
            {
                case TelidTechnologyType.Hf001_v1:
                    this.textBlock_Mode1.Text = "Roll Over";
                    rowDef_ThirdMode.Height = new GridLength(0, GridUnitType.Pixel);
                    trackBar_Mode.Maximum = 1;
                    trackBar_Mode.Value = _index;
                    break;

                case TelidTechnologyType.Hf001_v2:
                case TelidTechnologyType.Uhf:
                    // Only these four products get the three-position compressed/out-of-limits
                    // slider. Any other Hf001_v2 or Uhf product gets a disabled two-position
                    // slider pinned at 0, so _index is ignored and IsStopFull reads true.
                    switch (_productEnum)
                    {
                        case SupportedTELID_Enum.T312:
                        case SupportedTELID_Enum.T332:
                        case SupportedTELID_Enum.T343_HTK:
                        case SupportedTELID_Enum.T354:
                            this.textBlock_Mode1.Text = "Compressed";
                            this.textBlock_Mode2.Text = "Out of Limits";
                            rowDef_ThirdMode.Height = new GridLength(1, GridUnitType.Star);
                            trackBar_Mode.Maximum = 2;
                            trackBar_Mode.Value = _index;
                            break;

                        default:
                            this.textBlock_Mode1.Text = "Roll Over";
                            rowDef_ThirdMode.Height = new GridLength(0, GridUnitType.Pixel);
                            trackBar_Mode.Maximum = 1;
                            trackBar_Mode.IsEnabled = false;
                            trackBar_Mode.Value = 0;
                            break;

                    }
                    break;
                // HfPro always gets the three-position slider at the requested index.
                case TelidTechnologyType.HfPro:
                    this.textBlock_Mode1.Text = "Compressed";
                    this.textBlock_Mode2.Text = "Out of Limits";
                    rowDef_ThirdMode.Height = new GridLength(1, GridUnitType.Star);
                    trackBar_Mode.Maximum = 2;
                    trackBar_Mode.Value = _index;
                    break;

            }
        }

        /// <summary>
        /// Rebuilds both memory captions from the fields; it runs after construction and whenever a
        /// slider moves. User memory is blocks times bytes per block: 64 for Hf001_v1, Nfc and
        /// HfPro, and 126 for Hf001_v2 and Uhf. For example, 4 blocks on Uhf shows 504.
        /// </summary>
        private void RefreshLabels()
        {
            switch (SupportedTELIDFunctions.GetTechnoFromEnum(m_ProductEnum))
            {
                case TelidTechnologyType.Hf001_v1:
                    this.label_UserMemory.Text = string.Format((this.FindResource("Label_UserMemory").ToString()), m_userMemSize_Blocks * 64);
                    break;

                case TelidTechnologyType.Hf001_v2:
                case TelidTechnologyType.Uhf:
                    this.label_UserMemory.Text = string.Format((this.FindResource("Label_UserMemory").ToString()), m_userMemSize_Blocks * 126);
                    break;
                case TelidTechnologyType.Nfc:
                case TelidTechnologyType.HfPro:
                    this.label_UserMemory.Text = string.Format((this.FindResource("Label_UserMemory").ToString()), m_userMemSize_Blocks * 64);
                    break;
            }
            // The logging caption depends on the current compression mode, which is why the mode
            // slider handler also calls this method.
            this.label_LoggingMemory.Text = GetLoggingMemoryText(m_ProductEnum, m_loggingMemSize_Blocks, IsCompressedMode);
        }

        /// <summary>
        /// Static, and reads its format strings from Application.Current resources, so it can run
        /// without a window instance. Every division below is integer division and truncates. A
        /// technology with no case here returns an empty string.
        /// </summary>
        public static string GetLoggingMemoryText(SupportedTELID_Enum _telidProductEnum, int _numBlocks, bool _compressModeEnabled)
        {
            TelidTechnologyType tel = SupportedTELIDFunctions.GetTechnoFromEnum(_telidProductEnum);
            switch (tel)
            {
                case TelidTechnologyType.Hf001_v1:
                    // Temperature-only products count 2 bytes per value, so 64 blocks gives 64 *
                    // 64 / 2 = 2048 measurements. Other Hf001_v1 products give 64 * 64 / 8 = 512.
                    switch (_telidProductEnum)
                    {
                        case SupportedTELID_Enum.T311:
                        case SupportedTELID_Enum.T311_ac:
                        case SupportedTELID_Enum.T311_ac2:
                        case SupportedTELID_Enum.T311_ext:
                        case SupportedTELID_Enum.T314_ac:
                        case SupportedTELID_Enum.Tempin:
                            // LoggingMemory on 13.56MHz is recovered from number of blocks, /2 as measurements are temperature only, 64 as block size is 64 bytes
                            return string.Format((Application.Current.FindResource("Label_LoggingMemoryMeasurements").ToString()), _numBlocks * 64 / 2);
                        default:
                            // LoggingMemory on 13.56MHz is recovered from number of blocks, /8 as measurements need 8 Bytes, 64 as block size is 64 bytes
                            return string.Format((Application.Current.FindResource("Label_LoggingMemoryMeasurements").ToString()), _numBlocks * 64 / 8);
                    }

                // Only Hf001_v2 has a case here; Uhf falls to the outer default and gets an empty
                // string.
                case TelidTechnologyType.Hf001_v2:
                    // LoggingMemory in UHF/SHF is recovered from number of blocks, 126 is for block size is 126 bytes
                    int numBytes = _numBlocks * 126;
                    int x, y, nbEventMin, nbEventMax;
                    // Each product divides the byte count by its own constants. The min/max format
                    // receives x, the smaller count, first and y second.
                    switch (_telidProductEnum)
                    {
                        case SupportedTELID_Enum.T322_BE:
                        case SupportedTELID_Enum.T382_LT:
                        case SupportedTELID_Enum.T521:
                        case SupportedTELID_Enum.T_BAST:
                            // number min and max with a curve event as entry
                            nbEventMin = numBytes / 1041;
                            nbEventMax = numBytes / 21;

                            return string.Format((Application.Current.FindResource("Label_LoggingMemoryEvents").ToString()), nbEventMax, nbEventMin);

                        case SupportedTELID_Enum.T371use:
                            return string.Format((Application.Current.FindResource("Label_LoggingMemoryEventsTimestamp").ToString()), numBytes / 22);

                        case SupportedTELID_Enum.T312:
                        case SupportedTELID_Enum.T354:
                            // Compressed mode switches to a single timestamped-event count, e.g.
                            // 63000 / 27 = 2333 for 500 blocks.
                            if (_compressModeEnabled)
                            {
                                return string.Format((Application.Current.FindResource("Label_LoggingMemoryEventsTimestamp").ToString()), numBytes / 27);
                            }
                            // Uncompressed mode gives a range. For 63000 bytes, x = 63000 / 23 =
                            // 2739 and y = (63000 - 21) / 2 = 31489.
                            y = (numBytes - 21) / 2;
                            x = (numBytes) / 23;
                            return string.Format((Application.Current.FindResource("Label_LoggingMemoryMeasurementsMinMax").ToString()), x, y);

                        // T511 uses the same uncompressed formula as T312 but has no compressed
                        // branch, so the mode flag does not change its text.
                        case SupportedTELID_Enum.T511:
                            y = (numBytes - 21) / 2;
                            x = (numBytes) / 23;
                            return string.Format((Application.Current.FindResource("Label_LoggingMemoryMeasurementsMinMax").ToString()), x, y);

                        // Same shape as T312 with larger divisors. For 63000 bytes, compressed
                        // gives 63000 / 30 = 2100; otherwise x = 63000 / 25 = 2520 and y = 62979 /
                        // 4 = 15744.
                        case SupportedTELID_Enum.T332:
                        case SupportedTELID_Enum.T343_HTK:
                            if (_compressModeEnabled)
                            {
                                return string.Format((Application.Current.FindResource("Label_LoggingMemoryEventsTimestamp").ToString()), numBytes / 30);
                            }
                            y = (numBytes - 21) / 4;
                            x = (numBytes) / 25;
                            return string.Format((Application.Current.FindResource("Label_LoggingMemoryMeasurementsMinMax").ToString()), x, y);

                        // No compressed branch. For 63000 bytes, x = 63000 / 27 = 2333 and y =
                        // 62979 / 6 = 10496.
                        case SupportedTELID_Enum.T342:
                        case SupportedTELID_Enum.T382i:
                            y = (numBytes - 21) / 6;
                            x = (numBytes) / 27;
                            return string.Format((Application.Current.FindResource("Label_LoggingMemoryMeasurementsMinMax").ToString()), x, y);

                        // For 63000 bytes, x = 63000 / 31 = 2032 and y = 62979 / 10 = 6297.
                        case SupportedTELID_Enum.T352:
                            y = (numBytes - 21) / 10;
                            x = (numBytes) / 31;
                            return string.Format((Application.Current.FindResource("Label_LoggingMemoryMeasurementsMinMax").ToString()), x, y);

                        // Same range form as the event products above, but 27 is the divisor for
                        // the maximum: at most 63000 / 27 = 2333 events and at least 60.
                        case SupportedTELID_Enum.T382_TT:
                            nbEventMin = numBytes / 1041;
                            nbEventMax = numBytes / 27;

                            return string.Format((Application.Current.FindResource("Label_LoggingMemoryEvents").ToString()), nbEventMax, nbEventMin);

                        // Other Hf001_v2 products use blocks * 126 / 10, so 500 blocks gives 6300.
                        default:
                            return string.Format((Application.Current.FindResource("Label_LoggingMemoryMeasurements").ToString()), _numBlocks * 126 / 10);
                    }

                // The count is used with no block-size factor: it is halved, then divided by 3 or
                // 2 for the listed products. A count of 600 gives 100, 150 for T332nfc, and 300
                // for any other product.
                case TelidTechnologyType.Nfc:
                    switch (_telidProductEnum)
                    {
                        case SupportedTELID_Enum.T312nfc_3T:
                        case SupportedTELID_Enum.T392nfc:
                        case SupportedTELID_Enum.T391_l_nfc:
                            return string.Format((Application.Current.FindResource("Label_LoggingMemoryMeasurements").ToString()), _numBlocks / 2 / 3);
                        case SupportedTELID_Enum.T332nfc:
                            return string.Format((Application.Current.FindResource("Label_LoggingMemoryMeasurements").ToString()), _numBlocks / 2 / 2);
                        default:
                            return string.Format((Application.Current.FindResource("Label_LoggingMemoryMeasurements").ToString()), _numBlocks / 2);
                    }
                // HfPro counts 128 bytes per block. 10 blocks gives 1280 bytes, x2 = 1280 / 29 =
                // 44 and y2 = (1280 - 27) / 2 = 626. The compression flag is not used here.
                case TelidTechnologyType.HfPro:
                    int numBytes2 = _numBlocks * 128;
                    int y2 = (numBytes2 - 27) / 2;
                    int x2 = (numBytes2) / 29;
                    return string.Format((Application.Current.FindResource("Label_LoggingMemoryMeasurementsMinMax").ToString()), x2, y2);
                default:
                    return "";
            }
        }


        #endregion

        #region PROPERTIES
        /// <summary>
        /// By default, no highcurve mode.
        /// Roll Over or Stop Full mode
        /// </summary>
        public bool IsStopFull
        {
            get
            {
                // Position 0 is stop-when-full for every technology, including the disabled slider
                // pinned at 0.
                return (trackBar_Mode.Value == 0);
            }
        }
        /// <summary>
        /// Roll Over mode on 13.56MHz TELIDs
        /// </summary>
        public bool IsRollOverMode
        {
            get
            {
                // Position 1 means roll-over only on Hf001_v1; on the other slider technologies
                // the same position is compressed mode.
                return (SupportedTELIDFunctions.GetTechnoFromEnum(m_ProductEnum) == TelidTechnologyType.Hf001_v1 &&
                    trackBar_Mode.Value == 1);
            }
        }
        /// <summary>
        /// Compressed mode on all UHF older TELIDs
        /// </summary>
        public bool IsCompressedMode
        {
            get
            {
                // Nfc is excluded, so it never reports compressed mode, even with the slider at 1.
                return ((SupportedTELIDFunctions.GetTechnoFromEnum(m_ProductEnum) == TelidTechnologyType.Hf001_v2 ||
                    SupportedTELIDFunctions.GetTechnoFromEnum(m_ProductEnum) == TelidTechnologyType.Uhf ||
                    SupportedTELIDFunctions.GetTechnoFromEnum(m_ProductEnum) == TelidTechnologyType.HfPro) &&
                    trackBar_Mode.Value == 1);
            }
        }

        public bool IsOutOfLimitsMode
        {
            get
            {
                // True only at position 2, which exists only where SetTrackBarMode set a maximum
                // of 2. Two-position sliders therefore always read false here.
                return ((SupportedTELIDFunctions.GetTechnoFromEnum(m_ProductEnum) == TelidTechnologyType.Hf001_v2 ||
                    SupportedTELIDFunctions.GetTechnoFromEnum(m_ProductEnum) == TelidTechnologyType.Uhf ||
                    SupportedTELIDFunctions.GetTechnoFromEnum(m_ProductEnum) == TelidTechnologyType.HfPro) &&
                    trackBar_Mode.Value == 2);
            }
        }

        /// <summary>
        /// Daughter reads/writes this value
        /// </summary>
        public int UserMemoryBlocks { get { return m_userMemSize_Blocks; } }
        /// <summary>
        /// Daughter reads/writes this value
        /// </summary>
        public int LoggingMemoryBlocks { get { return m_loggingMemSize_Blocks; } }
        /// <summary>
        /// Daughter reads/writes this value
        /// </summary>
        public int HistogramMemoryBlocks { get { return m_histogramMemSize_Blocks; } }
        /// <summary>
        /// Daughter reads/writes this value
        /// </summary>
        public int LogsPerEvent
        {
            // Index 0 reads as 170 for the event-capable products, and any other index as 0, or 1
            // for T382_TT. T322_BE always reports 170, and every other product reports 0 whatever
            // the combo shows.
            get
            {
                switch (m_ProductEnum)
                {
                    case SupportedTELID_Enum.T382_LT:
                    case SupportedTELID_Enum.T521:
                    case SupportedTELID_Enum.T_BAST:
                        if (this.comboBox_LogsPerEvent.SelectedIndex == 0)
                        {
                            return 170;
                        }
                        return 0;
                    case SupportedTELID_Enum.T322_BE:
                        return 170;
                    case SupportedTELID_Enum.T382_TT:
                        if (this.comboBox_LogsPerEvent.SelectedIndex == 0)
                        {
                            return 170;
                        }
                        return 1;
                }
                return 0;
            }
            set
            {
                // Any value above 1 selects index 0, while 0, 1 and negatives select index 1. Only
                // which side of 1 the value falls on is kept, not the number itself.
                if (value > 1)
                {
                    this.comboBox_LogsPerEvent.SelectedIndex = 0;
                    return;
                }
                this.comboBox_LogsPerEvent.SelectedIndex = 1;
            }
        }
        /// <summary>
        /// Daughter reads/writes this value
        /// </summary>
        public byte LEDSettings
        {
            get
            {
                // Returns 1 when the box is checked and 0 otherwise. Reading IsChecked.Value
                // requires the checkbox to hold true or false, not null.
                if (this.checkBox_LoggingLED.IsChecked.Value)
                {
                    return 1;
                }
                return 0;
            }
            set
            {
                // Only exactly 1 checks the box; 0 and every other byte clear it.
                if (value == 1)
                {
                    this.checkBox_LoggingLED.IsChecked = true;
                    return;
                }
                this.checkBox_LoggingLED.IsChecked = false;
            }
        }

        /// <summary>
        /// T31x NFC feature, iButton sample time (stored in the iButton, values overwritten by the PC to the iButton)
        /// </summary>
        public TimeSpan T3xxNfc_SampleTime
        {
            get
            {
                // An empty picker reads as zero, which the ValueChanged handler then raises to 10
                // seconds. Only the time of day is read, so the result is at most 23:59:59.
                if (!dateTimeUpDown_T3xxnfcSampleTime.Value.HasValue)
                {
                    return TimeSpan.Zero;
                }
                return new TimeSpan(dateTimeUpDown_T3xxnfcSampleTime.Value.Value.Hour,
                        dateTimeUpDown_T3xxnfcSampleTime.Value.Value.Minute,
                        dateTimeUpDown_T3xxnfcSampleTime.Value.Value.Second);
            }
            set
            {
                // The date part is never read back. Only Hours, Minutes and Seconds are copied, so
                // any Days in the span are lost, e.g. 1.02:00:00 shows as 02:00:00.
                this.dateTimeUpDown_T3xxnfcSampleTime.Value = new DateTime(2017, 1, 1, value.Hours, value.Minutes, value.Seconds);
            }
        }

        /// <summary>
        /// T31x NFC feature, limit used by the iButton to wake up
        /// </summary>
        public short T3xxNfc_LimitMin
        {
            get
            {
                // Casts the control's int to short. Value.Value is read directly, so the control
                // must hold a value.
                return (short)integerUpDown_T3xxnfcMin.Value.Value;
            }
            set
            {
                // A value outside the control's Minimum..Maximum is ignored rather than clamped,
                // and the previous value stays.
                if (value >= integerUpDown_T3xxnfcMin.Minimum && value <= integerUpDown_T3xxnfcMin.Maximum)
                {
                    integerUpDown_T3xxnfcMin.Value = value;
                }
            }
        }
        /// <summary>
        /// T31x NFC feature, limit used by the iButton to wake up
        /// </summary>
        public short T3xxNfc_LimitMax
        {
            get
            {
                return (short)integerUpDown_T3xxnfcMax.Value.Value;
            }
            set
            {
                // Same range rule as the minimum limit: out-of-range values are dropped and the
                // control keeps what it had.
                if (value >= integerUpDown_T3xxnfcMax.Minimum && value <= integerUpDown_T3xxnfcMax.Maximum)
                {
                    integerUpDown_T3xxnfcMax.Value = value;
                }
            }
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// DialogResult true tells the caller to read the properties; the slider handlers have
        /// already kept the fields current.
        /// </summary>
        private void Button_OK_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            Close();
        }

        private void TrackBar_Mode_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The slider value is truncated to int and the caption copied from the matching mode
            // text; values other than 0, 1 or 2 leave the caption as it was. RefreshLabels follows
            // because the logging text depends on compression mode.
            switch ((int)(sender as Slider).Value)
            {
                case 0:
                    this.label_Mode.Text = this.textBlock_Mode0.Text;
                    break;
                case 1:
                    this.label_Mode.Text = this.textBlock_Mode1.Text;
                    break;
                case 2:
                    this.label_Mode.Text = this.textBlock_Mode2.Text;
                    break;
            }
            RefreshLabels();
        }

        private void TrackBar_UserMemory_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Raising user memory past the free space pushes logging down. With EEPROM 1000 and
            // logging 800, moving user to 300 sets logging to 700. That assignment re-enters the
            // logging handler before this method stores its own fields.
            if (trackBar_LoggingMemory.Value + trackBar_UserMemory.Value > m_EEPROMSize_Blocks)
            {
                trackBar_LoggingMemory.Value = m_EEPROMSize_Blocks - trackBar_UserMemory.Value;
            }
            try
            {
                // Convert.ToInt32 rounds a fractional slider value to the nearest integer, with
                // ties going to even. An exception is only logged, and any field not yet assigned
                // keeps its previous value.
                m_userMemSize_Blocks = Convert.ToInt32(trackBar_UserMemory.Value);
                m_loggingMemSize_Blocks = Convert.ToInt32(trackBar_LoggingMemory.Value);
            }
            catch (Exception ex)
            {
                Tracer.WriteLine("trackBar_UserMemory convert to Int Exception");
                Tracer.WriteLine(ex.ToString());
                Tracer.WriteLine(ex.Message);
            }
            RefreshLabels();
        }

        private void TrackBar_LoggingMemory_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // On Hf001_v2 and Uhf the two sizes share the EEPROM, so growing logging shrinks user
            // memory. With EEPROM 1000 and user 300, moving logging to 900 sets user to 100. Other
            // technologies instead force an even logging count.
            TelidTechnologyType techno = SupportedTELIDFunctions.GetTechnoFromEnum(m_ProductEnum);
            if (techno == TelidTechnologyType.Hf001_v2 || techno == TelidTechnologyType.Uhf)
            {
                if (trackBar_LoggingMemory.Value + trackBar_UserMemory.Value > m_EEPROMSize_Blocks)
                {
                    trackBar_UserMemory.Value = m_EEPROMSize_Blocks - trackBar_LoggingMemory.Value;
                }
            }
            else if (trackBar_LoggingMemory.Value % 2 != 0)
            {
                // Incrementing re-raises this handler, which sees the even value and stores it;
                // the outer call then stores the same values again. For example, 7 becomes 8.
                trackBar_LoggingMemory.Value++;
            }
            try
            {
                m_userMemSize_Blocks = Convert.ToInt32(trackBar_UserMemory.Value);
                m_loggingMemSize_Blocks = Convert.ToInt32(trackBar_LoggingMemory.Value);
            }
            catch (Exception ex)
            {
                Tracer.WriteLine("trackBar_LoggingMemory convert to Int Exception");
                Tracer.WriteLine(ex.ToString());
                Tracer.WriteLine(ex.Message);
            }
            RefreshLabels();
        }

        private void DateTimeUpDown_T3xxnfcSampleTime_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Any sample time under 10 seconds, including an empty picker, is raised to 10
            // seconds. The assignment re-raises this handler, which finds 10 and stops.
            if (T3xxNfc_SampleTime.TotalSeconds < 10)
            {
                T3xxNfc_SampleTime = TimeSpan.FromSeconds(10);
            }
        }
        #endregion

        #region Private Members
        /// <summary>
        /// EEPROM capacity in blocks, as the caller passed it. It sets the logging slider's initial
        /// maximum and bounds logging plus user memory on Hf001_v2 and Uhf.
        /// </summary>
        private readonly int m_EEPROMSize_Blocks;
        /// <summary>
        /// Current user memory size, exposed by UserMemoryBlocks and updated by both slider
        /// handlers.
        /// </summary>
        private int m_userMemSize_Blocks;
        /// <summary>
        /// Current logging memory size, exposed by LoggingMemoryBlocks. Products whose case copies
        /// m_EEPROMSize_Blocks take the whole EEPROM size here.
        /// </summary>
        private int m_loggingMemSize_Blocks;
        /// <summary>
        /// Set once from settings and only passed through to HistogramMemoryBlocks.
        /// </summary>
        private readonly int m_histogramMemSize_Blocks;
        /// <summary>
        /// Product fixed at construction; every technology lookup and per-product switch in the
        /// window reads it.
        /// </summary>
        private readonly SupportedTELID_Enum m_ProductEnum;
        #endregion
    }
}
