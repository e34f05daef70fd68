/*
 * Holds the state and helpers that the other parts of this window share for starting and stopping
 * logging on a tag. The constructor sets up tracing and the language. Window_Loaded loads the
 * settings, fills the type list, creates the reader object, hooks its events and, after the port
 * opens, queues the reader check while the controls stay disabled. Command lists are built on the
 * reader's thread, so helpers that touch controls go through Dispatcher.Invoke. When a tag
 * answers, the found-tag helpers stop on unknown or mismatched types and otherwise queue block
 * reads. Each queued step is also added to the workflow window and to the progress maximum.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Shell;
using System.Windows.Threading;

using caltatra.DevTools;
using caltatra.DevTools.Communication;
using caltatra.DevTools.Communication.InterfaceControl;
using caltatra.DevTools.Communication.InterfaceControl.CommandInfo;
using caltatra.DevTools.DataStructures;
using caltatra.DevTools.DataStructures.ISO15459;
using caltatra.DevTools.DataStructures.NFC;
using caltatra.DevTools.DataStructures.NFC.TLV_Blocks;

using EldeNex.WorkFlowControl_WPF;
using EldeNex.TELIDProgram_WPF.SecondaryWindows;
using GlobalSettings;
using TELIDProtocol;
using TELIDProtocol.Communication;
using TELIDProtocol.TELID;
using TELIDProtocol.TELID.Helpers;
using TELIDProtocol.TELID.MemMapNfc;
using static TELIDProtocol.SupportedTELIDConstants;
using static EldeNex.WorkFlowControl_WPF.WorkFlowControl;

namespace EldeNex.TELIDProgram_WPF
{
    /// <summary>
    /// TELIDProgram: starts and stops the logging of a TELID. This piece holds the fields, the start of the window
    /// and the reader, and the helpers the other pieces of the class call.
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Set once in the constructor, after the culture is selected.
        /// </summary>
        private readonly string sSuccess;

        // Logging Form for Operation States
        private WorkFlowWindow m_loggingForm;

        // Program settings (memory split, mode, LED, TELID.nfc parameters)
        private ProgSettings m_settings;

        // TELID Reader (Communication)
        private InterfaceControl m_RFIDReader;

        // TELID found
        private TelidInfo m_TelidInfo;
        /// <summary>
        /// Shared by the NFC write and read command builders. It is cleared before a read list is
        /// built, because its next block and remaining count are read when the commands are
        /// created.
        /// </summary>
        private NfcTlvDecoder m_NfcTlvDecoder = new NfcTlvDecoder(2);

        private UsedTELIDSettings m_UsedTelidSettings;
        private UserSettings m_UserSettings;

        // Program report (summary of the work flow window)
        private string m_progStringTitles = "";
        private string m_progStringValues = "";

        /// <summary>
        /// The logging memory size chosen in the advanced window for the current type. It is also
        /// the fallback for types without their own size slot.
        /// </summary>
        private int m_selectedLogSize;
        /// <summary>
        /// The bytes a programmed tag is expected to report. The stop path fills it for HfPro and
        /// leaves it empty for NFC.
        /// </summary>
        private readonly List<byte> m_programBytesToCompare = new List<byte>();
        private int m_TotalnumRemarksBlocks;
        private int m_currentRemarksBlock;

        /// <summary>
        /// When set, a found tag is only identified and its type selected;
        /// GetIsWrongProductSelected then ends the job.
        /// </summary>
        private bool m_detectPressed = false;
        private bool m_turnLEDOff = false;
        private DateTime m_StartSearchTime;
        private byte m_LastErrorCode;

        // Keeps the start time ahead of now until the user edits it
        private readonly DispatcherTimer dateTimeUpdater = new DispatcherTimer() { Interval = TimeSpan.FromSeconds(1) };

        /// <summary>
        /// The culture is selected before the first FindResource, so sSuccess is read after the
        /// language is set. If loading the language settings throws, the program falls back to "en"
        /// and traces the exception.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            Tracer.Initialize("TELID®soft 6\\TELIDProgram");
            Tracer.WriteLine("App version: " + GlobalSettings.Version.AppVersion);
            WrongBlockErrorLogger.Initialize("TELID®soft 6\\TELIDProgram", GlobalSettings.Version.AppVersion);
            try
            {
                App.SelectCulture(LanguageSettings.Load().Language);
            }
            catch (Exception exc)
            {
                App.SelectCulture("en");
                Tracer.WriteLine(exc.ToString());
            }

            sSuccess = FindResource("strLF_Success").ToString();
            dateTimeUpdater.Tick += DateTimeUpdater_Tick;
        }

        #region Properties read by the command lists

        // The command lists are built on the reader's thread: the controls are read through the dispatcher

        /// <summary>Start of the logging (UTC)</summary>
        private DateTime StartTime => Dispatcher.Invoke(() => dateTimeUpDown_StartTime.Value.Value.ToUniversalTime());

        /// <summary>Stop of the logging (UTC); 31.12.2099 when no stop time is set</summary>
        private DateTime StopTime => Dispatcher.Invoke(() => (checkBox_StopTimeEnable.IsChecked == true && dateTimeUpDown_StopTime.Value != null)
            ? dateTimeUpDown_StopTime.Value.Value.ToUniversalTime() : new DateTime(2099, 12, 31));

        /// <summary>
        /// Each property runs on the UI thread through Dispatcher.Invoke and blocks the calling
        /// reader thread until the control's value comes back.
        /// </summary>
        private string Remarks => Dispatcher.Invoke(() => textBox_Remarks.Text);

        private string RemarksLengthCounter => Dispatcher.Invoke(() => label_CharCounter.Text);

        private bool IsStartChecked => Dispatcher.Invoke(() => radioButton_Start.IsChecked == true);

        #endregion

        #region Window

        /// <summary>
        /// The settings are loaded before the combo box is filled, because the used types and the
        /// last-used type come from them.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            m_settings = ProgSettings.Load();
            m_UserSettings = UserSettings.Load();
            m_UsedTelidSettings = UsedTELIDSettings.Load();

            // One item per used type, with the enum value in Tag so the selection can be matched
            // later.
            foreach (SupportedTELID_Enum telid in m_UsedTelidSettings.ListUsedTELIDs)
            {
                comboBox_SelectedTELID.Items.Add(new ComboBoxItem() { Content = ProductNames.GetProductName(telid), Tag = telid });
            }
            SetComboBoxSelectedItem(m_UsedTelidSettings.LastUsedTELID);
            radioButton_Start.IsChecked = true;

            // The start time begins one minute ahead and the stop time one day ahead. The timer
            // then keeps the start ahead.
            dateTimeUpDown_StartTime.Value = DateTime.Now.AddMinutes(1);
            dateTimeUpDown_StopTime.Value = DateTime.Now.AddDays(1);
            dateTimeUpdater.Start();
            Tracer.WriteLine("Settings loaded");

            // Without saved connection settings, fixed interface, port and protocol values are
            // used.
            ReaderConnectionSettings connectionInformation = ReaderConnectionSettings.ExistReaderConnectionSettings()
                ? ReaderConnectionSettings.Load()
                : new ReaderConnectionSettings() { InterfaceType = 1356, PortType = 4, ProtocolType = 3 };

            Cmds.LastStatusLED = 0x01;
            m_RFIDReader = new InterfaceControl(connectionInformation);
            // The events are hooked before the port opens and commands are queued, so no reader
            // answer is missed.
            m_RFIDReader.CommandResultChanged += IntControl_CommandResultChanged;
            m_RFIDReader.PreCommandExecute += IntControl_PreCommandExecute;
            m_RFIDReader.ReaderInformationChanged += IntControl_ReaderInformationChanged;
            Tracer.WriteLine("InterfaceControl initialized");

            // Reader check: the controls stay disabled until the reader is ready
            DisableAllControls();
            // The workflow window is placed next to this one before it is shown. Every later step
            // is reported in it.
            m_loggingForm = new WorkFlowWindow() { Owner = this };
            SetLoggingWindowLocation();
            m_loggingForm.Show();
            m_loggingForm.AddControl("OPEN_PORT", FindResource("strLF_DescriptionOpenPort").ToString(), OperationStates.RUNNING);
            m_loggingForm.AddControl("READER_CHECK", FindResource("strLF_DescriptionCheckReader").ToString());

            // If the port fails, the method returns with the controls still disabled and the
            // taskbar showing an error. No commands are queued.
            if (!m_RFIDReader.OpenPort())
            {
                m_loggingForm.SetOperationFailed(FindResource("strLF_OpenFailed").ToString());
                SetTaskbarProgressBar_Error();
                return;
            }
            // The communication thread is started before the first command list is queued.
            m_RFIDReader.StartCommunicationThread(false);
            m_loggingForm.SetStepOKAY_NextRUNNING("OPEN_PORT", FindResource("strLF_OpenSuccess").ToString());
            m_RFIDReader.StartSendingCommands(Cmds.Get_ReaderDetect(m_RFIDReader));
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Tracer.WriteLine("Closing EventHandler");
            dateTimeUpdater.Stop();
            WrongBlockErrorLogger.Dispose();
            // The null checks cover a close before Window_Loaded created the settings.
            m_settings?.Save();
            m_UsedTelidSettings?.Save();

            if (m_RFIDReader != null)
            {
                // With a reader, the close ends by queuing its dispose commands. The tracer is
                // disposed here only when no reader was created.
                m_RFIDReader.StartSendingCommands(Cmds.Get_DisposeCommands(m_RFIDReader, ReaderID.IsScanOnlyOnKeyEnabled, ReaderID.IsSpcMode));
            }
            else
            {
                Tracer.Dispose();
            }
        }

        /// <summary>
        /// Key for close window = ESC
        /// </summary>
        private void Window_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            // Close goes through Window_Closing, so settings are saved and the reader is disposed
            // there too.
            if (e.Key == Key.Escape) { Close(); }
        }

        private void Window_LocationChanged(object sender, EventArgs e)
        {
            // LocationChanged can fire before Window_Loaded has created the workflow window.
            if (m_loggingForm != null) { SetLoggingWindowLocation(); }
        }

        private void SetLoggingWindowLocation()
        {
            m_loggingForm.Top = Top;
            // Top edges are aligned, and the workflow window starts 10 pixels right of this
            // window's right edge, using its rendered width.
            m_loggingForm.Left = Left + ActualWidth + 10;
        }

        private void Button_Advanced_Click(object sender, RoutedEventArgs e)
        {
            // The TELID's size: the largest log of its type (Log_Sizes), the memory that log and user memory share
            SupportedTELID_Enum telid = m_UsedTelidSettings.LastUsedTELID;
            // For types with a size slot, this start value is replaced by that slot's value in a
            // fresh TELIDTypeSizes. For other types the ref points back at this local, so the
            // current m_selectedLogSize stays.
            int maxSize = m_selectedLogSize;
            maxSize = LoggingMemSize(new TELIDTypeSizes(), telid, ref maxSize);

            AdvancedWindow window = new AdvancedWindow(m_settings, telid, maxSize) { Owner = this };
            // Only OK copies the choices into m_settings; cancelling leaves everything unchanged.
            if (window.ShowDialog() != true) { return; }

            m_settings.RollOver = window.IsRollOverMode;
            m_settings.CompressedMode = window.IsCompressedMode;
            m_settings.OutOfLimitsMode = window.IsOutOfLimitsMode;
            m_settings.UserMemorySize = window.UserMemoryBlocks;
            m_settings.HistogramMemorySize = window.HistogramMemoryBlocks;
            m_selectedLogSize = window.LoggingMemoryBlocks;
            // The returned ref points into m_settings.LoggingMemSizes, so this stores the chosen
            // size in the slot for this type. For a type without a slot the ref is
            // m_selectedLogSize itself, so nothing is stored in the settings.
            LoggingMemSize(m_settings.LoggingMemSizes, telid, ref m_selectedLogSize) = m_selectedLogSize;
            // More than one log per event turns on logging the event with its curve.
            m_settings.LogEventWithCurve = window.LogsPerEvent > 1;
            m_settings.LEDSettings = window.LEDSettings;
            // The sample time is stored as separate hour, minute and second components of the
            // TimeSpan.
            m_settings.T3xxNfcSampleTimeHours = window.T3xxNfc_SampleTime.Hours;
            m_settings.T3xxNfcSampleTimeMinutes = window.T3xxNfc_SampleTime.Minutes;
            m_settings.T3xxNfcSampleTimeSeconds = window.T3xxNfc_SampleTime.Seconds;
            m_settings.T3xxNfcLimitMin = window.T3xxNfc_LimitMin;
            m_settings.T3xxNfcLimitMax = window.T3xxNfc_LimitMax;
            // The user memory size may have changed, so whether remarks can be written is decided
            // again.
            UpdateRemarks();
        }

        /// <summary>
        /// The logging memory size <paramref name="_sizes"/> keeps for the type, as the type combo reads it (in a
        /// new TELIDTypeSizes: the largest, Log_Sizes); the types it keeps none for answer <paramref name="_none"/>.
        /// </summary>
        private static ref int LoggingMemSize(TELIDTypeSizes _sizes, SupportedTELID_Enum _telid, ref int _none)
        {
            // Several T311 and T314 variants and Tempin share the T311 slot. T382_LT uses T322,
            // and T343_HTK uses T343_02. The slot is returned by ref, so callers can read it or
            // assign through it.
            switch (_telid)
            {
                case SupportedTELID_Enum.T311:
                case SupportedTELID_Enum.T311_ac:
                case SupportedTELID_Enum.T311_ac2:
                case SupportedTELID_Enum.T311_ace:
                case SupportedTELID_Enum.T311_ext:
                case SupportedTELID_Enum.T314_ac:
                case SupportedTELID_Enum.T314_ac2:
                case SupportedTELID_Enum.Tempin: return ref _sizes.T311;
                case SupportedTELID_Enum.T312: return ref _sizes.T312;
                case SupportedTELID_Enum.T382_LT: return ref _sizes.T322;
                case SupportedTELID_Enum.T332: return ref _sizes.T332;
                case SupportedTELID_Enum.T341_256: return ref _sizes.T341_256;
                case SupportedTELID_Enum.T341_512: return ref _sizes.T341_512;
                case SupportedTELID_Enum.T341_1024: return ref _sizes.T341_1024;
                case SupportedTELID_Enum.T342: return ref _sizes.T342;
                case SupportedTELID_Enum.T343: return ref _sizes.T343;
                case SupportedTELID_Enum.T343_1024: return ref _sizes.T343_1024;
                case SupportedTELID_Enum.T343_HTK: return ref _sizes.T343_02;
                case SupportedTELID_Enum.T352: return ref _sizes.T352;
                case SupportedTELID_Enum.T354: return ref _sizes.T354;
                case SupportedTELID_Enum.T371use: return ref _sizes.T371;
                case SupportedTELID_Enum.T382_TT: return ref _sizes.T382;
                case SupportedTELID_Enum.T382i: return ref _sizes.T382i;
                case SupportedTELID_Enum.T511: return ref _sizes.T511;
                case SupportedTELID_Enum.T521: return ref _sizes.T521;
                case SupportedTELID_Enum.T_BAST: return ref _sizes.TBast;
                // Types without a slot get back the caller's own variable, so reading it returns
                // the caller's value and writing it changes only that variable.
                default: return ref _none;
            }
        }

        #endregion

        #region Controls

        private void EnableControls()
        {
            // Disabling the single stack panel disables every control inside it. Invoke lets the
            // reader thread call this.
            Dispatcher.Invoke(() => stackPanel_Main.IsEnabled = true);
        }

        private void DisableAllControls()
        {
            Dispatcher.Invoke(() => stackPanel_Main.IsEnabled = false);
        }

        /// <summary>
        /// Nothing in the settings asks to close the program after a job: the window stays open for the next TELID.
        /// </summary>
        private void PerformAutoClose()
        {
            Tracer.WriteLine("Job completed");
        }

        /// <summary>
        /// Remarks are written to the user memory (TELID.pro: its remark): enabled while starting a TELID that has room for them.
        /// </summary>
        private void UpdateRemarks()
        {
            TelidTechnologyType techno = SupportedTELIDFunctions.GetTechnoFromEnum(m_UsedTelidSettings.LastUsedTELID);
            // Example: starting with UserMemorySize 0 leaves remarks enabled only for HfPro.
            // Choosing Stop disables them for every type.
            groupBox_Remarks.IsEnabled = radioButton_Start.IsChecked == true && (m_settings.UserMemorySize > 0 || techno == TelidTechnologyType.HfPro);
            // The text-changed handler is called directly, with null event args, after the enabled
            // state changes.
            TextBox_Remarks_TextChanged(textBox_Remarks, null);
        }

        /// <summary>
        /// The stop time stays after the start time.
        /// </summary>
        private void CheckStartEndTime()
        {
            if (dateTimeUpDown_StartTime.Value == null) { return; }
            // Example: a start at 10:00 with a stop at 09:30, at 10:00, or with no stop moves the
            // stop to 11:00.
            if (dateTimeUpDown_StopTime.Value == null || dateTimeUpDown_StopTime.Value <= dateTimeUpDown_StartTime.Value)
            {
                dateTimeUpDown_StopTime.Value = dateTimeUpDown_StartTime.Value.Value.AddHours(1);
            }
        }

        private void SetComboBoxSelectedItem(SupportedTELID_Enum _telid)
        {
            // Unknown is never added or selected, so the current selection stays.
            if (_telid == SupportedTELID_Enum.Unknown) { return; }

            Dispatcher.Invoke(() =>
            {
                // Items are matched with Compare_Enum_Info rather than plain equality. A found
                // type with no matching item is appended and selected.
                ComboBoxItem item = comboBox_SelectedTELID.Items.OfType<ComboBoxItem>()
                    .FirstOrDefault(x => x.Tag != null && SupportedTELIDFunctions.Compare_Enum_Info((SupportedTELID_Enum)x.Tag, _telid));
                if (item == null)
                {
                    item = new ComboBoxItem() { Content = ProductNames.GetProductName(_telid), Tag = _telid };
                    comboBox_SelectedTELID.Items.Add(item);
                }
                comboBox_SelectedTELID.SelectedItem = item;
            });
        }

        private void ShowMessageBox(string _text, string _caption, MessageBoxButton _button, MessageBoxImage _image)
        {
            // The taskbar shows paused while the box is open. Invoke blocks the reader thread
            // until the user closes the modal box.
            SetTaskbarProgressBar_Paused();
            Dispatcher.Invoke(() => MessageBox.Show(this, _text, _caption, _button, _image));
        }

        #endregion

        #region Progress bar and taskbar

        private void ProgressBarIncrementValue(int _steps)
        {
            Dispatcher.Invoke(() =>
            {
                progressBar.Value += _steps;
                taskBarItemInfo.ProgressState = TaskbarItemProgressState.Normal;
                // The taskbar takes a fraction from 0 to 1. For example, Value 3 with Maximum 4
                // gives 0.75, and a Maximum of 0 gives 0.
                taskBarItemInfo.ProgressValue = progressBar.Maximum > 0 ? progressBar.Value / progressBar.Maximum : 0.0d;
            });
        }

        private void ProgressBarIncrementMax(int _steps)
        {
            Dispatcher.Invoke(() => progressBar.Maximum += _steps);
        }

        private void ProgressBarReset()
        {
            Dispatcher.Invoke(() =>
            {
                progressBar.Value = 0.0;
                // The maximum is reset to 0 because each job adds its own step count through
                // ProgressBarIncrementMax.
                progressBar.Maximum = 0.0;
                taskBarItemInfo.ProgressValue = 0.0d;
                taskBarItemInfo.ProgressState = TaskbarItemProgressState.None;
            });
        }

        private void SetTaskbarProgressBar_Error()
        {
            Dispatcher.Invoke(() =>
            {
                taskBarItemInfo.ProgressValue = 1.0d;
                taskBarItemInfo.ProgressState = TaskbarItemProgressState.Error;
            });
        }

        private void SetTaskbarProgressBar_Indeterminate()
        {
            Dispatcher.Invoke(() => taskBarItemInfo.ProgressState = TaskbarItemProgressState.Indeterminate);
        }

        private void SetTaskbarProgressBar_Paused()
        {
            Dispatcher.Invoke(() =>
            {
                taskBarItemInfo.ProgressValue = 1.0d;
                taskBarItemInfo.ProgressState = TaskbarItemProgressState.Paused;
            });
        }

        #endregion

        #region TELID found

        private void TurnOffAntennaAndLED()
        {
            m_RFIDReader.StartSendingCommands(Cmds.Get_ReaderTurnOffAntennaAndLED(m_RFIDReader));
            // The flag is cleared once the off commands are queued.
            m_turnLEDOff = false;
        }

        /// <summary>
        /// Checks whether the found TELID is not supported and cancels the procedure if so
        /// </summary>
        private bool GetIsUnknownTELID()
        {
            // Returns true when the caller must stop. In that case the failure is shown, a
            // one-command list is queued and the user is told.
            if (m_TelidInfo.EnumType != SupportedTELID_Enum.Unknown) { return false; }

            Tracer.WriteLine("TELID not supported");
            m_loggingForm.SetOperationFailed(FindResource("strLF_TELIDNotSupported").ToString());
            SetTaskbarProgressBar_Error();
            m_RFIDReader.StartSendingCommands(new List<Command>() { new Command("NOT SUPPORTED") });
            ShowMessageBox(FindResource("strMessageBox_TelidNotSupported").ToString(), "", MessageBoxButton.OK, MessageBoxImage.Information);
            return true;
        }

        /// <summary>
        /// Selects the type of the found TELID. Detect ends here; a start is cancelled when another type was selected.
        /// </summary>
        private bool GetIsWrongProductSelected()
        {
            // The mismatch is computed before the last-used type is overwritten below. Afterwards
            // LastUsedTELID would already equal the found type, and the check could never fail.
            // Detect and Stop never count as a wrong product.
            bool wrongProduct = !m_detectPressed && IsStartChecked && !SupportedTELIDFunctions.Compare_Enum_Info(m_UsedTelidSettings.LastUsedTELID, m_TelidInfo.EnumType);

            m_loggingForm.SetStepOKAY_NextRUNNING("TELID_PRODUCT_INFO", m_TelidInfo.ProductInfo_Logging);
            ProgressBarIncrementValue(1);
            // The found type becomes the last-used type and is selected in the combo box, even
            // when the start is then cancelled.
            m_UsedTelidSettings.SetLastUsedTELIDAndAddList(m_TelidInfo.EnumType);
            SetComboBoxSelectedItem(m_UsedTelidSettings.LastUsedTELID);

            // Detect takes precedence: the method returns true so the caller stops, even if the
            // types differ.
            if (m_detectPressed)
            {
                Tracer.WriteLine("TELID detected");
                m_RFIDReader.StartSendingCommands(new List<Command>() { new Command("Cancelled.") });
                return true;
            }
            if (wrongProduct)
            {
                Tracer.WriteLine("Wrong product selected - CANCEL procedure");
                m_loggingForm.SetOperationFailed(FindResource("strLF_WrongSensorParams").ToString());
                SetTaskbarProgressBar_Error();
                m_RFIDReader.StartSendingCommands(new List<Command>() { new Command("Wrong sensor parameters") });
                ShowMessageBox(FindResource("strLF_WrongSensorParams").ToString(), "", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            // True tells the caller to stop; false lets the start continue.
            return wrongProduct;
        }

        /// <summary>
        /// A TELID001 (HF v1/v2) told its product code: read its calibration, general and status blocks
        /// </summary>
        private void TELID_PcVcRead001(byte _PC, byte _VC, byte _SVC)
        {
            Tracer.WriteLine($"PCVCRead EventHandler PC: {_PC:X}, VC: {_VC:X}");
            try
            {
                // The product code is stored first, because the unknown-type and wrong-product
                // checks read m_TelidInfo.
                m_TelidInfo.SetPcPv001(_PC, _VC, _SVC);

                if (GetIsUnknownTELID()) return;
                if (GetIsWrongProductSelected()) return;

                // The four steps added here match the four added to the progress maximum.
                List<Command> cmds = new List<Command>();
                cmds.AddRange(Cmds.Get_ReaderTurnOnLED(m_RFIDReader));
                m_loggingForm.AddControl("TELID_EEPROM_ADDR_SET", FindResource("strLF_DescriptionSetEEPROMAddress").ToString(), OperationStates.RUNNING);
                m_loggingForm.AddControl("TELID_GENERAL", FindResource("strLF_DescriptionReadGeneralParameters").ToString());
                m_loggingForm.AddControl("TELID_STATE", FindResource("strLF_DescriptionReadProgramParameters").ToString());
                m_loggingForm.AddControl("DECODING...", FindResource("strLF_MessageConverting").ToString());
                ProgressBarIncrementMax(4);

                // The v1 branch selects the I2C parameters and calibration blocks by type:
                // T341_1024 and T343_1024 use their own I2C setting, and T311_ace first reads
                // three extra initialization blocks. The T341 and T343 types read one calibration
                // block, and all other types read two.
                if (m_TelidInfo.TelidTechno == TelidTechnologyType.Hf001_v1)
                {
                    switch (m_TelidInfo.EnumType)
                    {
                        case SupportedTELID_Enum.T341_1024:
                        case SupportedTELID_Enum.T343_1024:
                            cmds.AddRange(Cmds.Get_ReaderSetI2C(m_RFIDReader, 0xA4, false));
                            break;
                        default:
                            cmds.AddRange(Cmds.Get_ReaderSetI2C(m_RFIDReader, 0xA0, true));
                            break;
                    }
                    if (m_TelidInfo.EnumType == SupportedTELID_Enum.T311_ace)
                    {
                        cmds.Add(new Command("TELID read initialization block (iID-L)", m_RFIDReader.get3000Command((byte)0xA3, new byte[] { 3 })));
                        cmds.Add(new Command("TELID read initialization block (iID-L)", m_RFIDReader.get3000Command((byte)0xA3, new byte[] { 4 })));
                        cmds.Add(new Command("TELID read initialization block (iID-L)", m_RFIDReader.get3000Command((byte)0xA3, new byte[] { 5 })));
                    }
                    switch (m_TelidInfo.EnumType)
                    {
                        case SupportedTELID_Enum.T341_256:
                        case SupportedTELID_Enum.T341_512:
                        case SupportedTELID_Enum.T341_1024:
                        case SupportedTELID_Enum.T343:
                        case SupportedTELID_Enum.T343_1024:
                            cmds.AddRange(Cmds.Get_TELID64_ReadBlock(m_RFIDReader, 0xFE, "TELID read calibration block "));
                            break;
                        default:
                            cmds.AddRange(Cmds.Get_TELID64_ReadBlock(m_RFIDReader, 0xEC, "TELID read calibration block "));
                            cmds.AddRange(Cmds.Get_TELID64_ReadBlock(m_RFIDReader, 0xED, "TELID read calibration block "));
                            break;
                    }
                    cmds.AddRange(Cmds.Get_TELID64_ReadBlock(m_RFIDReader, 0x00, "Read Block: TELIDv1 general block"));
                    cmds.AddRange(Cmds.Get_TELID64_ReadBlock(m_RFIDReader, Const001.STATUS_BLOCK_NUMBER, "Read Block: TELIDv1 status block"));
                }
                else
                {
                    cmds.AddRange(Cmds.Get_ReaderSetI2C(m_RFIDReader, 0xA0, true));
                    cmds.AddRange(Cmds.Get_TELID128_ReadBlock(m_RFIDReader, m_TelidInfo, TELID128_Blocks.Hfv2_Block0General, "Read Block: TELIDv2 general block"));
                    cmds.AddRange(Cmds.Get_TELID128_ReadBlock(m_RFIDReader, m_TelidInfo, TELID128_Blocks.Hfv2_Block5Status, "Read Block: TELIDv2 status block"));
                }
                // The list ends with a label-only command after the block reads.
                cmds.Add(new Command("TELID status read"));

                m_RFIDReader.StartSendingCommands(cmds);
                Tracer.WriteLine("Start reading TELID configuration blocks: General + Status");
            }
            catch (Exception exc)
            {
                // The nested try lets the taskbar error and the antenna shutdown run even if the
                // workflow window cannot show the failure.
                try { m_loggingForm.SetOperationFailed(FindResource("strLF_EventHandlerException").ToString()); } catch { }
                SetTaskbarProgressBar_Error();
                TurnOffAntennaAndLED();
                Tracer.WriteLine(exc.ToString());
            }
        }

        /// <summary>
        /// The UHF TELIDs in the field: one is taken, several are offered to choose from
        /// </summary>
        private UID_QCMICS GetSelectedUhfTelid(byte[] _readEpcBytes)
        {
            // Returns null when no bytes were read, no tag qualifies, or the user cancels the
            // choice.
            if (_readEpcBytes == null) { return null; }

            List<UHF_TagUII> tagList = new List<UHF_TagUII>();
            List<byte> bList = new List<byte>(_readEpcBytes);
            // The first byte is skipped. The rest are records, each a length byte followed by that
            // many bytes. Example: [x, 3, a, b, c, 2, d, e] gives a 3-byte record and a 2-byte
            // record.
            bList.RemoveAt(0);
            while (bList.Count > 0)
            {
                byte subLength = bList[0];
                bList.RemoveAt(0);
                try
                {
                    UHF_TagUII tag = new UHF_TagUII(bList.GetRange(0, subLength).ToArray());
                    if (tag.IsLorrevexUID) { tagList.Add(tag); }
                    bList.RemoveRange(0, subLength);
                }
                catch
                {
                    // A length past the end or an unparsable record ends the parsing. Tags parsed
                    // before it are kept.
                    bList.Clear();
                }
            }

            // Among several tags, only products of group 'M' are offered
            if (tagList.Count > 1) { tagList.RemoveAll(x => x.Get_UID_QCMICS().ProductGroup != 'M'); }

            // A single tag is taken without asking. If the 'M' filter leaves one, that one is
            // taken too, and if it leaves none, the result is null.
            UHF_TagUII selectedTag = tagList.Count == 1 ? tagList[0] : null;
            if (tagList.Count > 1)
            {
                // Candidates are sorted by UID string, and the choice window is shown on the UI
                // thread while the reader thread waits.
                tagList.Sort((x, y) => x.Get_UID_QCMICS().UIDString.CompareTo(y.Get_UID_QCMICS().UIDString));
                Dispatcher.Invoke(() =>
                {
                    SelectEpcWindow window = new SelectEpcWindow(tagList.ToArray()) { Owner = this };
                    if (window.ShowDialog() == true) { selectedTag = window.SelectedTag; }
                });
            }
            if (selectedTag == null) { return null; }

            // The chosen tag's bytes are stored in the shared Cmds.EpcBytes for the command
            // builders, before its UID is returned.
            Cmds.EpcBytes = selectedTag.GetUIIBytes();
            return selectedTag.Get_UID_QCMICS();
        }

        #endregion

        #region Stop logging

        /// <summary>
        /// Stops the logging: HF v1/v2 and UHF are set to sleep; a TELID.nfc gets the STOP request (after its password, when
        /// it has one); a TELID.pro gets the stop command. Each is read back and checked.
        /// </summary>
        private Command[] GetStopLoggingCommands(TelidInfo _product, bool _isNfcSetPwdOk)
        {
            List<Command> cmds = new List<Command>();
            switch (_product.TelidTechno)
            {
                case TelidTechnologyType.Nfc:
                {
                    NdefMessageTlv message = new NdefMessageTlv();
                    // A password-protected tag with firmware 05 whose password is not yet set gets
                    // only the password write and the status read. The list returns early, and the
                    // stop is built when this is called with _isNfcSetPwdOk true.
                    if (_product.HfNfc_IsFwVersion05 && _product.HfNfc_IsFwPasswordProtected && !_isNfcSetPwdOk)
                    {
                        message.AddRecord(NdefMessageTlv.NDEF_Record.GetExternalTypeRecord("caltatra.de:25SQCMICSN", HfNfc_ProgramParams.GetSetPwdPayloadBytes(HfNfc_Constants.DefaultPwdBytes)));
                        cmds.AddRange(Cmds.Get_TELIDnfc_StartWriteNdef(m_RFIDReader, m_NfcTlvDecoder, message, "Info_TELID.nfc SETPWD written", ReaderID.SupportsNewTransparent));
                        cmds.Add(new Command("WAIT", new FixedWaitTime(200)));
                        // The decoder is cleared before its next block and remaining count are
                        // passed, so the read starts from a fresh state.
                        m_NfcTlvDecoder.Clear();
                        cmds.AddRange(Cmds.Get_TELIDnfc_StartReadNdef(m_RFIDReader, true, m_NfcTlvDecoder.NextBlockToRead, m_NfcTlvDecoder.StillToRead, "TELIDnfc_NDEF AUTHENTICATE STATUS for Stop", ReaderID.SupportsNewTransparent));
                        m_loggingForm.AddControl("TELID.nfc AUTHENTICATING", FindResource("strLF_DescriptionAuthenticating").ToString(), OperationStates.RUNNING);
                        ProgressBarIncrementMax(1);
                        return cmds.ToArray();
                    }

                    m_loggingForm.AddControl("TELID SET_SLEEP", FindResource("strLF_DescriptionSetToSleep").ToString());
                    m_loggingForm.AddControl("TELID CHECK_PROGRAMMED OK", FindResource("strLF_DescriptionCheckProgramming").ToString());
                    ProgressBarIncrementMax(2);
                    // NFC leaves the compare list empty; only HfPro fills it below.
                    m_programBytesToCompare.Clear();
                    message.AddRecord(NdefMessageTlv.NDEF_Record.GetExternalTypeRecord("caltatra.de:25SQCMICSN", HfNfc_ProgramParams.GetStopPayloadBytes()));
                    cmds.AddRange(Cmds.Get_TELIDnfc_StartWriteNdef(m_RFIDReader, m_NfcTlvDecoder, message, "TELID set to sleep", ReaderID.SupportsNewTransparent));
                    cmds.Add(new Command("WAIT", new FixedWaitTime(200)));
                    m_NfcTlvDecoder.Clear();
                    cmds.AddRange(Cmds.Get_TELIDnfc_StartReadNdef(m_RFIDReader, true, m_NfcTlvDecoder.NextBlockToRead, m_NfcTlvDecoder.StillToRead, "TELIDnfc_NDEF STOP read feedback", ReaderID.SupportsNewTransparent));
                    break;
                }
                case TelidTechnologyType.HfPro:
                {
                    m_loggingForm.AddControl("TELID SET_SLEEP", FindResource("strLF_DescriptionSetToSleep").ToString());
                    m_loggingForm.AddControl("TELID CHECK_PROGRAMMED OK", FindResource("strLF_DescriptionCheckProgramming").ToString());
                    ProgressBarIncrementMax(2);
                    m_programBytesToCompare.Clear();
                    // The expected status is built from the tag's current NDEF status string and
                    // stored as ASCII bytes for the later check.
                    m_programBytesToCompare.AddRange(caltatra.DevTools.Converter.ASCII.ToByteArray(
                        TELIDProtocol.TELID.MemMapPRO.Hfpro_HelperFunctions.GetProgrammedStatusInfo(_product.Hfpro_NdefStatus.RawString, false)));
                    cmds.AddRange(Cmds.Get_TELIDpro_WriteNdefCommand(m_RFIDReader, "CMD_STOPLOG", "TELID set to sleep"));
                    cmds.AddRange(Cmds.Get_TELIDpro_ReadNdef(m_RFIDReader, "TELIDpro_NDEF read RES_OK"));
                    cmds.AddRange(GetCheckProgramCommands(_product));
                    break;
                }
                default:
                    // All other technologies use the shared set-sleep sequence.
                    cmds.AddRange(GetSetSleepCommands(_product));
                    break;
            }
            return cmds.ToArray();
        }

        private static bool CompareBytes(byte[] _first, byte[] _second)
        {
            // True only when both arrays have the same length and the same bytes in order.
            // SequenceEqual throws on a null argument.
            return _first.SequenceEqual(_second);
        }

        #endregion
    }
}
