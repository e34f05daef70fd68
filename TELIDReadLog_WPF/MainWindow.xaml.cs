/*
 * Runs one read of a data-logger tag through an RFID reader, from reader check and tag search to
 * saved XML and CSV files. Each stage queues a batch of named commands on m_RFIDReader.
 * IntControl_CommandResultChanged gets each result by its operation name and either stores the
 * bytes (in m_TelidInfo, m_logDataRead or the NFC decoder) or queues the next batch.
 * IntControl_PreCommandExecute can rewrite a command just before it is sent. Name-only marker
 * commands such as "decode status parameters" and "Start conversion" are queued behind the reads
 * they follow, and their results start the next stage. Conversion and saving then run on
 * background threads that update the UI through Dispatcher calls and poll m_cancelSave.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Drawing;

using caltatra.DevTools;
using caltatra.DevTools.Converter;
using caltatra.DevTools.Communication;
using caltatra.DevTools.Communication.SerialPort;
using caltatra.DevTools.Communication.InterfaceControl;
using CommandInfo = caltatra.DevTools.Communication.InterfaceControl.CommandInfo;
using caltatra.DevTools.Communication.Protocols.iIDv4;
using caltatra.DevTools.Serializer;
using caltatra.DevTools.DataStructures;
using caltatra.DevTools.DataStructures.ISO15459;
using caltatra.DevTools.DataStructures.NFC;
using caltatra.DevTools.DataStructures.NFC.TLV_Blocks;
using static caltatra.DevTools.DataStructures.NFC.TLV_Blocks.NdefMessageTlv;

using TELIDProtocol;
using TELIDProtocol.Helpers;
using TELIDProtocol.TELID;
using TELIDProtocol.TELID.DataStructures;
using TELIDProtocol.TELID.MemMapNfc;
using TELIDProtocol.TELID.MemMapPRO;
using TELIDProtocol.TELID.Helpers;

using GlobalSettings;
using EldeNex.WorkFlowControl_WPF;
using Communication = TELIDProtocol.Communication;
using MemMapPRO = TELIDProtocol.TELID.MemMapPRO;
using System.Windows.Shell;

namespace EldeNex.TELIDReadLog_WPF
{
    public partial class MainWindow : Window
    {
        #region Members

        /// <summary>
        /// Reader connection created in Window_Loaded. Every command batch in this class is sent
        /// through its StartSendingCommands, and its two events feed IntControl_PreCommandExecute
        /// and IntControl_CommandResultChanged.
        /// </summary>
        private InterfaceControl m_RFIDReader;

        /// <summary>
        /// Workflow window with one step row per stage, looked up by keys such as TELID_SEARCH or
        /// SW_SAVE. It is created on the first Start click and cleared on later ones. The result
        /// handler and the worker threads update it, so the keys passed to AddControl must match
        /// the keys used in later SetStepOKAY_NextRUNNING and UpdateStep calls.
        /// </summary>
        private WorkFlowWindow m_loggingForm;
        /// <summary>
        /// Log settings loaded in Window_Loaded and saved again in Window_Closing. They hold the
        /// output format, databank and CSV paths, CSV separators and date formats, and the
        /// post-read program choice. SaveCSV overwrites SavePath with the folder the user picks in
        /// the dialog.
        /// </summary>
        private LogSettings m_settings;
        /// <summary>
        /// Temperature and pressure units, loaded once in the constructor (defaults on failure).
        /// They are copied into Calculations and passed to TELIDLogging.GetValues for every
        /// conversion.
        /// </summary>
        private readonly UnitSettings m_UnitSettings;
        /// <summary>
        /// User options. Only T343_UseAmplificationOffset is read here; it decides whether a
        /// T343_HTK read also fetches four initialization blocks.
        /// </summary>
        private readonly UserSettings m_UserSettings;
        /// <summary>
        /// Raw log bytes gathered during one read. Block and pass-through results are appended;
        /// chunks on the NFC no-request path are inserted at the front. The list is cleared on each
        /// Start, and ConvertData may rotate it in place for Hf001_v1 tags.
        /// </summary>
        private readonly List<byte> m_logDataRead = new List<byte>();
        /// <summary>
        /// Shock event payload for T392nfc tags. It stays null until the first shock event read is
        /// queued, is emptied before each later one, and is filled by the 'TELIDnfc_NDEF Shock
        /// events read' result.
        /// </summary>
        private List<byte> m_shockEventBytes;

        /// <summary>
        /// Number of remark blocks received in the current read. TELID_ParametersRead resets it,
        /// and the remarks progress percentage is computed from it.
        /// </summary>
        private int m_currentRemarkBlock;
        /// <summary>
        /// Number of log blocks received so far. It is divided by NumberOfDataBlocksToRead to give
        /// the log progress percentage.
        /// </summary>
        private int m_logBlockCounter;
        /// <summary>
        /// Measurement offset reported by the previous chunk on the NFC no-request path. A value of
        /// 0 means no earlier chunk was received. It is reset on each Start.
        /// </summary>
        private int m_nfcLastReadOffset;
        /// <summary>
        /// Datasets from the last successful ConvertData. The XML databank writer and the CSV
        /// writer both read this list.
        /// </summary>
        private List<TELIDHeader> m_headerList;

        /// <summary>
        /// Time stamp taken once per save. The XML read time, the CSV read time and the default CSV
        /// file name therefore all show the same moment.
        /// </summary>
        private DateTime m_SaveFileTime;
        /// <summary>
        /// Set by the Cancel button or by a cancelled CSV dialog. It is volatile because the
        /// convert and save threads poll it while the UI thread writes it.
        /// </summary>
        private volatile bool m_cancelSave = false;
        /// <summary>
        /// Output choices copied from the radio buttons at Start, so the save thread never has to
        /// read WPF controls.
        /// </summary>
        private volatile bool m_IsCSVSelected = false;
        private volatile bool m_IsXMLSelected = false;
        /// <summary>
        /// Program to launch after a successful save. It is rebuilt on each Start from the
        /// post-read options, or set to null when that option is off. SaveXMLToDatabank sets its
        /// arguments, and SaveCompleted fills its placeholders and starts it.
        /// </summary>
        private Process m_PostReadProcess = null;
        /// <summary>
        /// Name of the worker thread started last, or "CANCEL". ThreadFailed chooses its failure
        /// text from this value, so the name must be set before each thread starts.
        /// </summary>
        private volatile string m_ThreadRunningName = "";
        /// <summary>
        /// Record of tag types used; every supported tag found is added, and the record is saved on
        /// close.
        /// </summary>
        private readonly UsedTELIDSettings m_UsedTelidSettings;

        /// <summary>
        /// Collects NDEF bytes that arrive page by page from an NFC tag. A new one (argument 2) is
        /// created on each NFC search hit. Clear() runs before each new NDEF read so
        /// NextBlockToRead and StillToRead start over for that read.
        /// </summary>
        private NfcTlvDecoder m_NfcTlvDecoder;

        /// <summary>
        /// Time of the last Start click. Together with SearchFailCounter it ends a search that has
        /// counted more than 40 failures and has run for more than 10 seconds.
        /// </summary>
        private DateTime m_StartSearchTime;

        /// <summary>
        /// Parsed description of the tag being read: type, technology, the blocks read so far and
        /// the counts derived from them. Each search hit replaces it, and the block result handlers
        /// fill it.
        /// </summary>
        private TelidInfo m_TelidInfo;

        /// <summary>
        /// Localized step texts read once in the constructor, because nearly every workflow update
        /// passes one of them.
        /// </summary>
        private readonly string sRunning;
        private readonly string sSuccess;
        private readonly string sWaiting;

        #endregion

        #region Constructors

        /// <summary>
        /// initialize main windows
        /// start read and convert thread
        /// </summary>
        public MainWindow()
        {
            // XAML controls are built first, since textBlock_AppVersion and the resource lookups
            // below need them.
            InitializeComponent();

            // Tracing and the wrong-block logger start before any settings file is read, so load
            // failures below can be written to the trace.
            Tracer.Initialize("TELID®soft 6\\TELIDReadLog");
            Tracer.WriteLine("App version: " + GlobalSettings.Version.AppVersion);

            GlobalSettings.WrongBlockErrorLogger.Initialize("TELID®soft 6\\TELIDReadLog", GlobalSettings.Version.AppVersion);

            // Each settings file is loaded in its own try block. A failure traces the exception
            // and falls back to defaults: English culture, a new used-tags list, default units or
            // default user settings. One unreadable file therefore does not stop the others from
            // loading.
            try
            {
                LanguageSettings ls = LanguageSettings.Load();
                App.SelectCulture(ls.Language);
                Tracer.WriteLine("Settings load culture: " + ls.Language);
            }
            catch (Exception ex)
            {
                App.SelectCulture("en");

                Tracer.WriteLine("Load Language Settings Exception. Default: english");
                Tracer.WriteLine(ex.ToString());
                Tracer.WriteLine(ex.StackTrace);
            }

            try
            {
                m_UsedTelidSettings = UsedTELIDSettings.Load();
                Tracer.WriteLine("Settings Used TELIDs load");
            }
            catch (Exception ex)
            {
                m_UsedTelidSettings = new UsedTELIDSettings();

                Tracer.WriteLine("Load Used TELIDs Settings Exception. Default loaded");
                Tracer.WriteLine(ex.ToString());
                Tracer.WriteLine(ex.StackTrace);
            }

            try
            {
                m_UnitSettings = UnitSettings.Load();
                Tracer.WriteLine("Settings Unit load");
            }
            catch(Exception ex)
            {
                m_UnitSettings = new UnitSettings();

                Tracer.WriteLine("Load Unit Settings Exception. Default loaded");
                Tracer.WriteLine(ex.ToString());
                Tracer.WriteLine(ex.StackTrace);
            }

            // These are static settings on Calculations, so every later conversion in this process
            // uses the units loaded here.
            Calculations.ConfiguredUnit_Temperature = m_UnitSettings.TemperatureUnit;
            Calculations.ConfiguredUnit_Pressure = m_UnitSettings.PressureUnit;

            try
            {
                m_UserSettings = UserSettings.Load();
            }
            catch (Exception ex)
            {
                m_UserSettings = new UserSettings();

                Tracer.WriteLine("Load User Settings Exception. Default loaded");
                Tracer.WriteLine(ex.ToString());
                Tracer.WriteLine(ex.StackTrace);
            }

            textBlock_AppVersion.Text = "TELID®soft V " + GlobalSettings.Version.AppVersion;

            // FindResource throws when a key is missing, so these three keys must exist in the
            // application resources or the window cannot be built.
            sRunning = FindResource("strLF_StateRunning").ToString();
            sSuccess = FindResource("strLF_Success").ToString();
            sWaiting = FindResource("strLF_StateWaiting").ToString();
        }

        #endregion

        #region Form Events

        /// <summary>
        /// load the last reader-freq settting
        /// highlight selected radio buttons
        /// init tracer
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Reader settings are read from file when that file exists. Otherwise fixed values are
            // set for interface, port and protocol type, and all other settings keep the defaults
            // of a new ReaderConnectionSettings.
            ReaderConnectionSettings m_ReaderConnectionSettings;

            if (ReaderConnectionSettings.ExistReaderConnectionSettings())
            {
                m_ReaderConnectionSettings = ReaderConnectionSettings.Load();
            }
            else
            {
                m_ReaderConnectionSettings = new ReaderConnectionSettings();
                m_ReaderConnectionSettings.InterfaceType = 1356;
                m_ReaderConnectionSettings.PortType = 4;
                m_ReaderConnectionSettings.ProtocolType = 3;
            }
            Tracer.WriteLine("ReaderConnection Settings loaded");
            Tracer.WriteLine(string.Format("Values-- Frequency: {0}, ProtocolType: {1}, AutoOff: {2:X}, TagSystem: {3:X}",
                m_ReaderConnectionSettings.InterfaceType,
                m_ReaderConnectionSettings.ProtocolType,
                m_ReaderConnectionSettings.AutoOff,
                m_ReaderConnectionSettings.TagSystem));

            // A reader left from an earlier load is disposed before a new one replaces it, so only
            // one InterfaceControl holds the connection.
            if (!(m_RFIDReader is null))
            {
                m_RFIDReader.Dispose();
            }
            // The LED value is set to 1 before the reader exists. The 'switch LED' step of the
            // search cycle in IntControl_PreCommandExecute sends this value and then flips it.
            Communication.Cmds.LastStatusLED = 0x01;
            m_RFIDReader = new InterfaceControl(m_ReaderConnectionSettings);
            Tracer.WriteLine("InterfaceControl initialized");

            // Both handlers must be attached before any command is sent, because every later stage
            // of a read is started from them.
            m_RFIDReader.CommandResultChanged += new InterfaceControl.CommandResultEventHandler(IntControl_CommandResultChanged);
            m_RFIDReader.PreCommandExecute += IntControl_PreCommandExecute;
            Tracer.WriteLine(string.Format("New AutoOff value: {0}", m_RFIDReader.AutoOffValue));

            m_settings = LogSettings.Load();
            m_settings.CheckPathStrings();
            Tracer.WriteLine("Settings initialized");

            // Restores the last output format. Any other string leaves the radio buttons as they
            // are defined in XAML.
            switch (m_settings.OutputFileFormat)
            {
                case "Databank":
                    radioButton_OnlyDatabank.IsChecked = true;
                    break;
                case "CSV":
                    radioButton_CSV.IsChecked = true;
                    break;
                case "XML":
                    radioButton_XML.IsChecked = true;
                    break;
            }

            checkBox_EnablePostExecute.IsChecked = m_settings.PostReadEnabled;
            radioButton_StartReport.IsChecked = m_settings.PostRead_Report;
            radioButton_StartOther.IsChecked = m_settings.PostRead_Other;
            textBox_StartOtherPath.Text = m_settings.PostRead_OtherParam;

            button_StartRead.Focus();

            Tracer.WriteLine("Window Loaded");
        }

        /// <summary>
        /// settings saving on application closing
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Order on close: stop the wrong-block logger, detach the owner, queue the reader's
            // dispose commands, copy the current UI choices into m_settings, save both settings
            // files, then end a post-read program that is still running.
            Tracer.WriteLine("Closing EventHandler");

            GlobalSettings.WrongBlockErrorLogger.Dispose();

            Owner = null;

            if (!(m_RFIDReader is null))
            {
                // Dispose commands depend on the reader's scan-on-key and SPC flags. Their
                // 'DISPOSE' result later closes the tracer in the result handler.
                m_RFIDReader.StartSendingCommands(Communication.Cmds.Get_DisposeCommands(m_RFIDReader, ReaderID.IsScanOnlyOnKeyEnabled, ReaderID.IsSpcMode));
                Tracer.WriteLine("Closed");
            }


            // Only CSV and XML are written back. With neither checked, the stored format stays as
            // last set; a Start click sets it to "Databank" before checking the radios.
            if ((bool)radioButton_CSV.IsChecked)
            {
                m_settings.OutputFileFormat = "CSV";
            }
            if ((bool)radioButton_XML.IsChecked)
            {
                m_settings.OutputFileFormat = "XML";
            }

            m_settings.PostReadEnabled = (bool)checkBox_EnablePostExecute.IsChecked;
            m_settings.PostRead_Report = (bool)radioButton_StartReport.IsChecked;
            m_settings.PostRead_Other = (bool)radioButton_StartOther.IsChecked;
            m_settings.PostRead_OtherParam = textBox_StartOtherPath.Text;

            m_settings.Save();
            m_UsedTelidSettings.Save();

            Tracer.WriteLine("Settings saved");

            // Kill can throw if the program exits between the HasExited check and the Kill call;
            // such an error is only traced.
            if (m_PostReadProcess != null)
            {
                try
                {
                    if (!m_PostReadProcess.HasExited)
                    {
                        m_PostReadProcess.Kill();
                    }
                }
                catch (Exception ex)
                {
                    Tracer.WriteLine(ex.ToString());
                    Tracer.WriteLine(ex.StackTrace);
                }
            }
            Tracer.WriteLine("Closed");
        }

        /// <summary>
        /// Keeps the workflow window beside the main window while the main window is moved.
        /// </summary>
        private void Window_LocationChanged(object sender, EventArgs e)
        {
            if (m_loggingForm != null)
            {
                SetLoggingWindowLocation(m_loggingForm);
            }
        }

        /// <summary>
        /// Escape closes the window, which runs Window_Closing and therefore saves the settings.
        /// </summary>
        private void Window_PreviewKeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Escape)
            {
                this.Close();
            }
        }

        private void Button_BackToMain_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        #endregion

        #region TELID TRW

        /// <summary>
        /// Handles the product code, version and sub-version bytes of an Hf001 tag, passed in from
        /// the 'Read TELID PCPV' result, and queues the parameter reads for the tag's generation.
        /// An unsupported type fails the workflow, cancels and shows a message. For Hf001_v1 both
        /// the I2C address and the calibration blocks depend on the model; Hf001_v2 reads blocks 3
        /// and 4 plus optional initialization blocks. The batch ends with the 'decode status
        /// parameters' marker, whose result calls TELID_ParametersRead.
        /// </summary>
        private void TELID_PcVcRead001(byte _PC, byte _VC, byte _SVC)
        {
            Tracer.WriteLine("TELID_PCVCRead EventHandler");

            try
            {
                // SetPcPv001 sets EnumType and TelidTechno, and these two values select every
                // branch below.
                m_TelidInfo.SetPcPv001(_PC, _VC, _SVC);

                if(m_TelidInfo.EnumType == SupportedTELIDConstants.SupportedTELID_Enum.Unknown)
                {
                    Tracer.WriteLine("TELID not supported");

                    m_loggingForm.SetOperationFailed(m_TelidInfo.ProductInfo_Logging + FindResource("strLF_TELIDNotSupported").ToString());

                    SetTaskbarProgressBar_Error();

                    // CancelComm(false) queues antenna and LED off followed by the CANCELLED_ERROR
                    // marker. When that marker's result arrives, the workflow shows the stop and
                    // the UI is reset.
                    CancelComm(false);

                    // Dispatcher.Invoke makes the message box run on the UI thread, whichever
                    // thread raised the result event.
                    Dispatcher.Invoke(
                        new Action(() =>
                        {
                            MessageBox.Show(this,
                                FindResource("strMessageBox_TelidNotSupported").ToString(),
                                "",
                                MessageBoxButton.OK,
                                MessageBoxImage.Information);
                        }));

                    return;
                }

                m_loggingForm.SetStepOKAY_NextRUNNING("TELID_PRODUCT_INFO", m_TelidInfo.ProductInfo_Logging, sRunning);

                Tracer.WriteLine(string.Format("PC: {0:X}, VC: {1:X}", _PC, _VC));

                // Only supported tags are recorded in the used-tags list.
                m_UsedTelidSettings.SetLastUsedTELIDAndAddList(m_TelidInfo.EnumType);

                List<Command> cmds = new List<Command>();

                // Every batch in this method starts by turning the reader LED on, before any tag
                // access.
                cmds.AddRange(Communication.Cmds.Get_ReaderTurnOnLED(m_RFIDReader));

                switch (m_TelidInfo.TelidTechno)
                {
                    case TelidTechnologyType.Hf001_v1:

                        Tracer.WriteLine("Is OLD TELID");

                        // T341_1024 and T343_1024 set I2C address 0xA4 with false as the last
                        // argument; all other v1 models use 0xA0 with true.
                        switch (m_TelidInfo.EnumType)
                        {
                            case SupportedTELIDConstants.SupportedTELID_Enum.T341_1024:
                            case SupportedTELIDConstants.SupportedTELID_Enum.T343_1024:
                                cmds.AddRange(Communication.Cmds.Get_ReaderSetI2C(m_RFIDReader, 0xA4, false));
                                break;
                            default:
                                cmds.AddRange(Communication.Cmds.Get_ReaderSetI2C(m_RFIDReader, 0xA0, true));
                                break;
                        }
                        // Adds a WAITING row keyed TELID_EEPROM_ADDR_SET. The 'Set TELID EEPROM
                        // Address' result marks it done, and a failure marks it with the error
                        // code except on the two 1024 models.
                        m_loggingForm.AddControl("TELID_EEPROM_ADDR_SET", FindResource("strLF_DescriptionSetEEPROMAddress").ToString(), WorkFlowControl.OperationStates.WAITING, sWaiting, false);

                        // Calibration source per v1 model. Most models read blocks 0xEC and 0xED.
                        // T311_ace also reads three initialization blocks through command 0xA3.
                        // The 1024, 256, 512 and T343 variants read block 0xFE. A model not listed
                        // reads nothing here, so the calibration step reports that no calibration
                        // was found.
                        switch (m_TelidInfo.EnumType)
                        {
                            case SupportedTELIDConstants.SupportedTELID_Enum.T311:
                            case SupportedTELIDConstants.SupportedTELID_Enum.T311_ac:
                            case SupportedTELIDConstants.SupportedTELID_Enum.T311_ac2:
                            case SupportedTELIDConstants.SupportedTELID_Enum.T311_ext:
                            case SupportedTELIDConstants.SupportedTELID_Enum.T314_ac:
                            case SupportedTELIDConstants.SupportedTELID_Enum.T314_ac2:
                            case SupportedTELIDConstants.SupportedTELID_Enum.Tempin:
                                // The name 'TELID read calibration block ' ends in a space and
                                // must match the case label in the result handler exactly. Each
                                // result is appended to CalibrationBytes in the order the commands
                                // were queued.
                                cmds.AddRange(Communication.Cmds.Get_TELID64_ReadBlock(m_RFIDReader, 0xEC, "TELID read calibration block "));
                                cmds.AddRange(Communication.Cmds.Get_TELID64_ReadBlock(m_RFIDReader, 0xED, "TELID read calibration block "));
                                break;
                            case SupportedTELIDConstants.SupportedTELID_Enum.T311_ace:
                                // All three commands share one name, so every result lands in the
                                // 'TELID read initialization block (iID-L)' case and is appended
                                // in order to InitBytes.
                                cmds.Add(new Command("TELID read initialization block (iID-L)", m_RFIDReader.get3000Command(0xA3, new byte[] { 0x03 })));
                                cmds.Add(new Command("TELID read initialization block (iID-L)", m_RFIDReader.get3000Command(0xA3, new byte[] { 0x04 })));
                                cmds.Add(new Command("TELID read initialization block (iID-L)", m_RFIDReader.get3000Command(0xA3, new byte[] { 0x05 })));
                                cmds.AddRange(Communication.Cmds.Get_TELID64_ReadBlock(m_RFIDReader, 0xEC, "TELID read calibration block "));
                                cmds.AddRange(Communication.Cmds.Get_TELID64_ReadBlock(m_RFIDReader, 0xED, "TELID read calibration block "));
                                break;
                            case SupportedTELIDConstants.SupportedTELID_Enum.T343_1024:
                            case SupportedTELIDConstants.SupportedTELID_Enum.T341_1024:
                            case SupportedTELIDConstants.SupportedTELID_Enum.T341_256:
                            case SupportedTELIDConstants.SupportedTELID_Enum.T341_512:
                            case SupportedTELIDConstants.SupportedTELID_Enum.T343:
                                cmds.AddRange(Communication.Cmds.Get_TELID64_ReadBlock(m_RFIDReader, 0xFE, "TELID read calibration block "));
                                break;
                        }
                        // Name-only marker. Its result marks the calibration row as done, or as
                        // 'no calibration' when neither initialization nor calibration bytes were
                        // gathered.
                        cmds.Add(new Command("calibration/initialization read"));
                        m_loggingForm.AddControl("TELID_CALIBRATION and/or INIT", FindResource("strLF_DescriptionReadCalib_Init").ToString(), WorkFlowControl.OperationStates.WAITING, sWaiting, false);

                        // General block 0x00 and then status block 0xFE. Their handlers store both
                        // in m_TelidInfo, where TELID_ParametersRead reads them.
                        cmds.AddRange(Communication.Cmds.Get_TELID64_ReadBlock(m_RFIDReader, 0x00, "Read Block: TELIDv1 general block"));
                        m_loggingForm.AddControl("TELID_GENERAL", FindResource("strLF_DescriptionReadGeneralParameters").ToString(), WorkFlowControl.OperationStates.WAITING, sWaiting, false);

                        cmds.AddRange(Communication.Cmds.Get_TELID64_ReadBlock(m_RFIDReader, 0xFE, "Read Block: TELIDv1 status block"));
                        m_loggingForm.AddControl("TELID_STATE", FindResource("strLF_DescriptionReadTELIDState").ToString(), WorkFlowControl.OperationStates.WAITING, sWaiting, false);

                        break;
                    case TelidTechnologyType.Hf001_v2:

                        Tracer.WriteLine("Is NEW TELID");

                        // All v2 tags use address 0xA0 with true, whatever the model.
                        cmds.AddRange(Communication.Cmds.Get_ReaderSetI2C(m_RFIDReader, 0xA0, true));
                        m_loggingForm.AddControl("TELID_EEPROM_ADDR_SET", FindResource("strLF_DescriptionSetEEPROMAddress").ToString(), WorkFlowControl.OperationStates.WAITING, sWaiting, false);

                        // Calibration blocks 3 and 4 are read through the 128-bit block helper,
                        // which also takes m_TelidInfo.
                        cmds.AddRange(Communication.Cmds.Get_TELID128_ReadBlock(m_RFIDReader, m_TelidInfo, 3, "TELID read calibration block "));
                        cmds.AddRange(Communication.Cmds.Get_TELID128_ReadBlock(m_RFIDReader, m_TelidInfo, 4, "TELID read calibration block "));


                        switch (m_TelidInfo.EnumType)
                        {
                            case SupportedTELIDConstants.SupportedTELID_Enum.T343_HTK:

                                // For T343_HTK, initialization blocks 3 to 6 are read only when
                                // the user setting T343_UseAmplificationOffset is on. T382i always
                                // reads blocks 3 and 4, and all other v2 models read none.
                                if (m_UserSettings.T343_UseAmplificationOffset)
                                {
                                    cmds.Add(new Command("TELID read initialization block (iID-L)", m_RFIDReader.get3000Command(0xA3, new byte[] { 0x03 })));
                                    cmds.Add(new Command("TELID read initialization block (iID-L)", m_RFIDReader.get3000Command(0xA3, new byte[] { 0x04 })));
                                    cmds.Add(new Command("TELID read initialization block (iID-L)", m_RFIDReader.get3000Command(0xA3, new byte[] { 0x05 })));
                                    cmds.Add(new Command("TELID read initialization block (iID-L)", m_RFIDReader.get3000Command(0xA3, new byte[] { 0x06 })));
                                }
                                break;
                            case SupportedTELIDConstants.SupportedTELID_Enum.T382i:

                                cmds.Add(new Command("TELID read initialization block (iID-L)", m_RFIDReader.get3000Command(0xA3, new byte[] { 0x03 })));
                                cmds.Add(new Command("TELID read initialization block (iID-L)", m_RFIDReader.get3000Command(0xA3, new byte[] { 0x04 })));
                                break;
                            default:
                                break;
                        }

                        cmds.Add(new Command("calibration/initialization read"));
                        m_loggingForm.AddControl("TELID_CALIBRATION and/or INIT", FindResource("strLF_DescriptionReadCalib_Init").ToString(), WorkFlowControl.OperationStates.WAITING, sWaiting, false);

                        // For v2 tags the result handler checks the header of each block. On a
                        // mismatch it writes the received bytes into the step row and sets aFailed
                        // instead of storing the block.
                        cmds.AddRange(Communication.Cmds.Get_TELID128_ReadBlock(m_RFIDReader, m_TelidInfo, TELID128_Blocks.Hfv2_Block0General, "Read Block: TELIDv2 general block"));
                        m_loggingForm.AddControl("TELID_GENERAL", FindResource("strLF_DescriptionReadGeneralParameters").ToString(), WorkFlowControl.OperationStates.WAITING, sWaiting, false);

                        cmds.AddRange(Communication.Cmds.Get_TELID128_ReadBlock(m_RFIDReader, m_TelidInfo, TELID128_Blocks.Hfv2_Block5Status, "Read Block: TELIDv2 status block"));
                        m_loggingForm.AddControl("TELID_STATE", FindResource("strLF_DescriptionReadTELIDState").ToString(), WorkFlowControl.OperationStates.WAITING, sWaiting, false);

                        cmds.AddRange(Communication.Cmds.Get_TELID128_ReadBlock(m_RFIDReader, m_TelidInfo, TELID128_Blocks.Hfv2_Block6Sensor, "Read Block: TELIDv2 sensor block"));
                        m_loggingForm.AddControl("TELID_SENSOR", FindResource("strLF_DescriptionReadSensorParameters").ToString(), WorkFlowControl.OperationStates.WAITING, sWaiting, false);

                        break;
                }

                // Last marker for both generations; its result calls TELID_ParametersRead.
                cmds.Add(new Command("decode status parameters"));
                m_loggingForm.AddControl("SW_DECODE_STATUS", FindResource("strLF_DescriptionDecodeStatus").ToString(), WorkFlowControl.OperationStates.WAITING, sWaiting, false);

                // The whole batch is queued in one call, and the results come back one at a time
                // through IntControl_CommandResultChanged.
                m_RFIDReader.StartSendingCommands(cmds);
                Tracer.WriteLine("Start reading TELID Parameters");
            }
            catch (Exception ex)
            {
                // The workflow update has its own guard, so a failure there cannot hide the
                // original exception, which is traced next.
                try
                {
                    m_loggingForm.SetOperationFailed(FindResource("strLF_EventHandlerException").ToString());
                }
                catch { }

                SetTaskbarProgressBar_Error();

                Tracer.WriteLine(ex.ToString());
                Tracer.WriteLine(ex.StackTrace);
            }
        }

        #endregion

        #region TELID PRO

        /// <summary>
        /// Handles a pro tag found by the 'Search for TELID300pro' result. The UID gives the type.
        /// An unsupported type, or a reader without pro activation, shows a message and counts a
        /// failed search. Otherwise both search rows are marked done and one batch enables the tag
        /// and reads its five pro blocks.
        /// </summary>
        private void TELID_PcVcReadPro(UID_QCMICS _tag)
        {
            bool aFoundTelid = false;
            m_TelidInfo = TelidInfo.InitFromTelidDinSerial(_tag);

            if (m_TelidInfo.EnumType != SupportedTELIDConstants.SupportedTELID_Enum.Unknown) { aFoundTelid = true; }
            if (!aFoundTelid)
            {
                Dispatcher.Invoke(
                new Action(() =>
                {
                    MessageBox.Show(this,
                        FindResource("strMessageBox_TelidNotSupported").ToString(),
                        "",
                        MessageBoxButton.OK,
                        MessageBoxImage.Information);
                }));
                // The counter feeds the stop rule in IntControl_CommandResultChanged: more than 40
                // failures and more than 10 seconds since Start.
                Communication.Cmds.SearchFailCounter++;
                return;
            }
            // ReaderID.IsTproActivated is set by the 'FREISCHALTUNG Tpro' result during the reader
            // check. Without it the tag is not read.
            if (!ReaderID.IsTproActivated)
            {
                Dispatcher.Invoke(
                new Action(() =>
                {
                    MessageBox.Show(this,
                        FindResource("strMessageBox_TelidProActivationMissing").ToString(),
                        "",
                        MessageBoxButton.OK,
                        MessageBoxImage.Information);
                }));
                Communication.Cmds.SearchFailCounter++;
                return;
            }

            m_UsedTelidSettings.SetLastUsedTELIDAndAddList(m_TelidInfo.EnumType);

            m_loggingForm.SetStepOKAY_NextRUNNING("TELID_SEARCH", string.Format(FindResource("strLF_TELIDUIDFoundStringFormat").ToString(), m_TelidInfo.SerialNumberString), sRunning);
            m_loggingForm.SetStepOKAY_NextRUNNING("TELID_PRODUCT_INFO", m_TelidInfo.ProductInfo_Logging, sRunning);

            List<Command> cmds = new List<Command>();

            try
            {
                Tracer.WriteLine("Is PRO TELID");

                // Antenna off, LED on, then the enable process for this UID. The REMARKS row
                // starts as RUNNING and is marked done once the 'TELID300pro Status NDEF' result
                // is stored.
                cmds.AddRange(Communication.Cmds.Get_ReaderTurnOffAntenna(m_RFIDReader));
                cmds.AddRange(Communication.Cmds.Get_ReaderTurnOnLED(m_RFIDReader));
                cmds.AddRange(Communication.Cmds.Get_TELIDpro_EnableProcess(m_RFIDReader, _tag.UIDString, false, null));
                m_loggingForm.AddControl("TELID_REMARKS", FindResource("strLF_DescriptionReadRemarks").ToString(), WorkFlowControl.OperationStates.RUNNING, sRunning, false);

                // Five consecutive blocks starting at Hfpro_Block0General, with one command name
                // each, in this order: general, programming, sensor, status and limit data. Each
                // name has its own case in the result handler.
                cmds.AddRange(Communication.Cmds.Get_TELID128_ReadBlocks(m_RFIDReader, m_TelidInfo, TELID128_Blocks.Hfpro_Block0General, 5,
                    "Read Block: TELIDpro general block", "Read Block: TELIDpro programming data", "Read Block: TELIDpro sensor block", "Read Block: TELIDpro status block", "Read Block: TELID limit data"));
                m_loggingForm.AddControl("TELID_GENERAL", FindResource("strLF_DescriptionReadGeneralParameters").ToString(), WorkFlowControl.OperationStates.WAITING, sWaiting, false);
                m_loggingForm.AddControl("TELID_SENSOR", FindResource("strLF_DescriptionReadSensorParameters").ToString(), WorkFlowControl.OperationStates.WAITING, sWaiting, false);
                m_loggingForm.AddControl("TELID_STATE", FindResource("strLF_DescriptionReadTELIDState").ToString(), WorkFlowControl.OperationStates.WAITING, sWaiting, false);


                cmds.Add(new Command("decode status parameters"));
                m_loggingForm.AddControl("SW_DECODE_STATUS", FindResource("strLF_DescriptionDecodeStatus").ToString(), WorkFlowControl.OperationStates.WAITING, sWaiting, false);

                m_RFIDReader.StartSendingCommands(cmds);
                Tracer.WriteLine("Start reading UHF TELID parameters");
            }
            catch (Exception ex)
            {
                try
                {
                    m_loggingForm.SetOperationFailed(FindResource("strLF_EventHandlerException").ToString());
                }
                catch { }

                Tracer.WriteLine(ex.ToString());
                Tracer.WriteLine(ex.StackTrace);
            }
        }


        /// <summary>
        /// Handles a UHF tag chosen by GetSelectedUhfTelid. Only product group "M" with a supported
        /// type is read; any other tag shows a message, counts a failure and queues a new search. A
        /// supported tag gets the wake-up and check commands for the EPC held in
        /// Communication.Cmds.EpcBytes, then the same calibration, general, status and sensor reads
        /// as an Hf001_v2 tag.
        /// </summary>
        private void TELID_PcVcReadUhf(UID_QCMICS _tagUID)
        {
            Tracer.WriteLine("TELID_UhfPcVcRead EventHandler");

            try
            {
                bool aFoundTelid = false;
                // ProductGroup is compared as text, so only a group whose ToString() is "M" is
                // accepted.
                if (_tagUID.ProductGroup.ToString() == "M")
                {
                    m_TelidInfo = TelidInfo.InitFromTelidDinSerial(_tagUID);
                    if (m_TelidInfo.EnumType != SupportedTELIDConstants.SupportedTELID_Enum.Unknown) { aFoundTelid = true; }
                }
                if (!aFoundTelid)
                {
                    Dispatcher.Invoke(
                        new Action(() =>
                        {
                            MessageBox.Show(this,
                                FindResource("strMessageBox_TelidNotSupported").ToString(),
                                "",
                                MessageBoxButton.OK,
                                MessageBoxImage.Information);
                        }));
                    Communication.Cmds.SearchFailCounter++;
                    // A rejected UHF or NFC tag queues Get_TELID_Search again here, so the search
                    // continues.
                    m_RFIDReader.StartSendingCommands(Communication.Cmds.Get_TELID_Search(m_RFIDReader));
                    return;
                }
                else
                {
                    m_loggingForm.SetStepOKAY_NextRUNNING("TELID_SEARCH", string.Format(FindResource("strLF_TELIDUIDFoundStringFormat").ToString(), m_TelidInfo.SerialNumberString), sRunning);
                }

                List<Command> cmds = new List<Command>();

                if (m_TelidInfo.EnumType == SupportedTELIDConstants.SupportedTELID_Enum.Unknown)
                {
                    Tracer.WriteLine("TELID not supported");

                    m_loggingForm.SetOperationFailed(m_TelidInfo.ProductInfo_Logging + FindResource("strLF_TELIDNotSupported").ToString());

                    SetTaskbarProgressBar_Error();

                    cmds.AddRange(Communication.Cmds.Get_ReaderTurnOffLED(m_RFIDReader).ToArray());

                    m_RFIDReader.StartSendingCommands(cmds);
                    return;
                }
                else
                {
                    m_loggingForm.SetStepOKAY_NextRUNNING("TELID_PRODUCT_INFO", m_TelidInfo.ProductInfo_Logging, sRunning);
                }

                Tracer.WriteLine("Is UHF TELID");

                m_UsedTelidSettings.SetLastUsedTELIDAndAddList(m_TelidInfo.EnumType);

                cmds.AddRange(Communication.Cmds.Get_ReaderTurnOnLED(m_RFIDReader).ToArray());
                // GetSelectedUhfTelid stored EpcBytes for the chosen tag, so these commands
                // address that tag. Failed transfer writes are steered by the SkipWriteCommands
                // handling in IntControl_PreCommandExecute.
                cmds.AddRange(Communication.UhfTransferCmds.GetDownloadRegisterWakeUpAndCheckCommands(m_RFIDReader, Communication.Cmds.EpcBytes));

                cmds.AddRange(Communication.Cmds.Get_TELID128_ReadBlock(m_RFIDReader, m_TelidInfo, 3, "TELID read calibration block "));
                cmds.AddRange(Communication.Cmds.Get_TELID128_ReadBlock(m_RFIDReader, m_TelidInfo, 4, "TELID read calibration block "));

                cmds.Add(new Command("calibration/initialization read"));
                m_loggingForm.AddControl("TELID_CALIBRATION and/or INIT", FindResource("strLF_DescriptionReadCalib_Init").ToString(), WorkFlowControl.OperationStates.WAITING, sWaiting, false);

                cmds.AddRange(Communication.Cmds.Get_TELID128_ReadBlock(m_RFIDReader, m_TelidInfo, TELID128_Blocks.Hfv2_Block0General, "Read Block: TELIDv2 general block"));
                m_loggingForm.AddControl("TELID_GENERAL", FindResource("strLF_DescriptionReadGeneralParameters").ToString(), WorkFlowControl.OperationStates.WAITING, sWaiting, false);

                cmds.AddRange(Communication.Cmds.Get_TELID128_ReadBlock(m_RFIDReader, m_TelidInfo, TELID128_Blocks.Hfv2_Block5Status, "Read Block: TELIDv2 status block"));
                m_loggingForm.AddControl("TELID_STATE", FindResource("strLF_DescriptionReadTELIDState").ToString(), WorkFlowControl.OperationStates.WAITING, sWaiting, false);

                cmds.AddRange(Communication.Cmds.Get_TELID128_ReadBlock(m_RFIDReader, m_TelidInfo, TELID128_Blocks.Hfv2_Block6Sensor, "Read Block: TELIDv2 sensor block"));
                m_loggingForm.AddControl("TELID_SENSOR", FindResource("strLF_DescriptionReadSensorParameters").ToString(), WorkFlowControl.OperationStates.WAITING, sWaiting, false);

                cmds.Add(new Command("decode status parameters"));
                m_loggingForm.AddControl("SW_DECODE_STATUS", FindResource("strLF_DescriptionDecodeStatus").ToString(), WorkFlowControl.OperationStates.WAITING, sWaiting, false);


                m_RFIDReader.StartSendingCommands(cmds);
                Tracer.WriteLine("Start reading TELID Parameters");
            }
            catch (Exception ex)
            {
                try
                {
                    m_loggingForm.SetOperationFailed(FindResource("strLF_EventHandlerException").ToString());
                }
                catch { }

                SetTaskbarProgressBar_Error();

                Tracer.WriteLine(ex.ToString());
                Tracer.WriteLine(ex.StackTrace);
            }
        }

        #endregion

        #region TELID NFC

        // bool ONLY Returns "found tag" true or false

        private bool TELID_PcVcReadNfc(NDEF_Record[] _NDEFrecords)
        {
            // A tag is accepted only when the first NDEF message holds one or two records and the
            // first record's ASCII payload is "UID=" followed by text starting with "25SQCMICS"
            // that maps to a supported type. A rejected tag shows a message, counts a failed
            // search, requeues the search and returns false; the caller then marks the result as
            // failed.
            bool aFoundTelid = false;
            string aReceivedUID = "";

            if (_NDEFrecords != null)
            {
                if (_NDEFrecords.Length == 1 || _NDEFrecords.Length == 2)
                {
                    aReceivedUID = ASCII.FromByteArray(_NDEFrecords[0].PayloadBytes);
                    if (aReceivedUID.StartsWith("UID="))
                    {
                        aReceivedUID = aReceivedUID.Replace("UID=", "");
                        if (aReceivedUID.StartsWith("25SQCMICS"))
                        {
                            UID_QCMICS uid = new UID_QCMICS(aReceivedUID);

                            m_TelidInfo = TelidInfo.InitFromTelidDinSerial(uid);
                            if (m_TelidInfo.EnumType != SupportedTELIDConstants.SupportedTELID_Enum.Unknown) { aFoundTelid = true; }
                        }
                    }
                }
            }

            if (!aFoundTelid)
            {
                Dispatcher.Invoke(
                new Action(() =>
                {
                    MessageBox.Show(this,
                        FindResource("strMessageBox_TelidNotSupported").ToString(),
                        "",
                        MessageBoxButton.OK,
                        MessageBoxImage.Information);
                }));

                Communication.Cmds.SearchFailCounter++;
                m_RFIDReader.StartSendingCommands(Communication.Cmds.Get_TELID_Search(m_RFIDReader));
                return aFoundTelid;
            }
            else
            {
                m_loggingForm.SetStepOKAY_NextRUNNING("TELID_SEARCH", string.Format(FindResource("strLF_TELIDUIDFoundStringFormat").ToString(), m_TelidInfo.SerialNumberString), sRunning);
            }

            Tracer.WriteLine(string.Format("TELID {0} found.", m_TelidInfo.SerialNumberString));

            List<Command> cmds = new List<Command>();

            if (m_TelidInfo.EnumType == SupportedTELIDConstants.SupportedTELID_Enum.Unknown)
            {
                Tracer.WriteLine("TELID not supported");

                m_loggingForm.SetOperationFailed(m_TelidInfo.ProductInfo_Logging + FindResource("strLF_TELIDNotSupported").ToString());

                SetTaskbarProgressBar_Error();

                cmds.AddRange(Communication.Cmds.Get_ReaderTurnOffLED(m_RFIDReader).ToArray());

                m_RFIDReader.StartSendingCommands(cmds);
                return false;
            }
            else
            {
                m_loggingForm.SetStepOKAY_NextRUNNING("TELID_PRODUCT_INFO", m_TelidInfo.ProductInfo_Logging, sRunning);
            }

            Tracer.WriteLine("Is NFC TELID");

            m_UsedTelidSettings.SetLastUsedTELIDAndAddList(m_TelidInfo.EnumType);

            // Clear resets the decoder so the status read below starts from the first block of the
            // NDEF area.
            m_NfcTlvDecoder.Clear();
            try
            {
                Tracer.WriteLine("Is NFC TELID");

                cmds.AddRange(Communication.Cmds.Get_ReaderTurnOnLED(m_RFIDReader).ToArray());
                // The read is named 'TELIDnfc_NDEF Read TELID.nfc Status'. While bytes are still
                // expected it is repeated under that name; once complete, its case stores the NFC
                // status and queues 'decode status parameters'.
                cmds.AddRange(Communication.Cmds.Get_TELIDnfc_StartReadNdef(m_RFIDReader, false,
                    m_NfcTlvDecoder.NextBlockToRead, m_NfcTlvDecoder.StillToRead, "TELIDnfc_NDEF Read TELID.nfc Status", ReaderID.SupportsNewTransparent));

                m_loggingForm.AddControl("TELID_STATE", FindResource("strLF_DescriptionReadTELIDState").ToString(), WorkFlowControl.OperationStates.WAITING, sWaiting, false);

                cmds.Add(new Command("decode status parameters"));
                m_loggingForm.AddControl("SW_DECODE_STATUS", FindResource("strLF_DescriptionDecodeStatus").ToString(), WorkFlowControl.OperationStates.WAITING, sWaiting, false);

                if (cmds.Count > 0)
                {
                    m_RFIDReader.StartSendingCommands(cmds);
                }

                Tracer.WriteLine("Start reading NFC TELID parameters");
                return aFoundTelid;
            }
            catch (Exception ex)
            {
                try
                {
                    m_loggingForm.SetOperationFailed(FindResource("strLF_EventHandlerException").ToString());
                }
                catch { }

                SetTaskbarProgressBar_Error();

                Tracer.WriteLine(ex.ToString());
                Tracer.WriteLine(ex.StackTrace);
            }

            return false;
        }


        /// <summary>
        /// Runs once the authenticate status NDEF has been read completely. A response record with
        /// an OK result starts the log read at measurement 0. A response with any other result
        /// cancels. A message that is not a response yet is read again after clearing the decoder,
        /// and this repeats until the tag answers.
        /// </summary>
        private void TELID_NfcSetPwdCompleted(NfcTlvDecoder _nfcTlvDecoder)
        {
            NDEF_Record[] _records = _nfcTlvDecoder.GetNdefRecordsOfFirstNdefMessage();

            if (HfNfc_ResponseFunctions.IsResponseResult(_records))
            {
                if (HfNfc_ResponseFunctions.IsResponseResultOk(_records))
                {
                    m_RFIDReader.StartSendingCommands(new List<Command>(GetTnfcReadLogCommands(_nfcTlvDecoder, 0)));
                }
                else
                {
                    CancelComm(false);
                }
            }
            else
            {
                _nfcTlvDecoder.Clear();
                m_RFIDReader.StartSendingCommands(Communication.Cmds.Get_TELIDnfc_StartReadNdef(m_RFIDReader, true,
                    _nfcTlvDecoder.NextBlockToRead, _nfcTlvDecoder.StillToRead, "TELIDnfc_NDEF UPDATE AUTHENTICATE STATUS", ReaderID.SupportsNewTransparent));
            }
        }

        /// <summary>
        /// Handles one GETMEASUREMENTS answer. Its read count drives the progress display and the
        /// next request, and its measurement bytes are appended to m_logDataRead. Below the tag's
        /// dataset total, another request starts at that count. At or above the total, the log read
        /// ends; T392nfc tags first write a GETSHOCKEVENTS request and read its answer before
        /// conversion.
        /// </summary>
        private void TELID_NfcMeasurementRead(NfcTlvDecoder _nfcTlvDecoder)
        {
            NDEF_Record[] _records = _nfcTlvDecoder.GetNdefRecordsOfFirstNdefMessage();

            List<Command> cmds = new List<Command>();

            int resultCount = -1;
            // An answer that cannot be parsed yet is treated as not ready: the same progress read
            // is queued again, and the decoder is cleared.
            try
            {
                resultCount = HfNfc_LoggingFunctions.GetRawMeasurementsReadCount(_records);
            }
            catch
            {
                cmds.AddRange(Communication.Cmds.Get_TELIDnfc_StartReadNdef(m_RFIDReader, true,
                _nfcTlvDecoder.NextBlockToRead, _nfcTlvDecoder.StillToRead, "TELIDnfc_NDEF UPDATE T3xx.nfc ReadLog progress", ReaderID.SupportsNewTransparent));

                _nfcTlvDecoder.Clear();
                m_RFIDReader.StartSendingCommands(cmds);
                return;
            }

            if (resultCount > 0)
            {
                // Example: 120 of 500 datasets gives 24, shown as 24 % in the row and as 0.24 on
                // the taskbar. Values above 100 are capped at 100.
                double aValue = ((resultCount * 100) / m_TelidInfo.DataSets_TotalNumber);

                if (aValue > 100) aValue = 100;

                m_loggingForm.UpdateStepWithProgressBar("TELID_LOG_DATA", string.Format(FindResource("strLF_ReadLogStringFormat").ToString(),aValue), Convert.ToInt32(aValue), 100);
                SetTaskbarProgressBar_Progress(aValue / 100);
                m_logDataRead.AddRange(HfNfc_LoggingFunctions.GetMeasurementBytes(_records[0].PayloadBytes));
            }
            else
            {
                // A count of 0 or less queues nothing more, so the read sequence stops here.
                return;
            }

            if (resultCount < m_TelidInfo.DataSets_TotalNumber)
            {
                // The next request asks from the count already read, for example 120, so each
                // answer supplies the following chunk.
                cmds.AddRange(GetTnfcReadLogCommands(_nfcTlvDecoder, resultCount));
            }
            else
            {
                // For T392nfc tags, progress is held at 99 % while the shock events are requested
                // and read.
                if (m_TelidInfo.EnumType == SupportedTELIDConstants.SupportedTELID_Enum.T392nfc)
                {
                    m_loggingForm.UpdateStepWithProgressBar("TELID_LOG_DATA", string.Format(FindResource("strLF_ReadLogStringFormat").ToString(),99), 99, 100);
                    SetTaskbarProgressBar_Progress(0.99);

                    // The loop copies the TLVs that come before the first NDEF message TLV into
                    // aNewDecoder, and the request message TLV is appended after them.
                    NfcTlvDecoder aNewDecoder = new NfcTlvDecoder(2);

                    for (int i = 0; i < _nfcTlvDecoder.NfcTlvList.Count; i++)
                    {
                        if (_nfcTlvDecoder.NfcTlvList[i].IsNdefMessageTLV)
                        {
                            break;
                        }
                        else
                        {
                            aNewDecoder.NfcTlvList.Add(_nfcTlvDecoder.NfcTlvList[i]);
                        }
                    }

                    NdefMessageTlv shockEventsRequestNdefMessageTlv = new NdefMessageTlv();

                    shockEventsRequestNdefMessageTlv.AddRecord(NDEF_Record.GetExternalTypeRecord("caltatra.de:25SQCMICSN", HfNfc_ShockEvent.Get_GetShockEventsPayloadBytes()));
                    aNewDecoder.NfcTlvList.Add(new NFC_TLV(shockEventsRequestNdefMessageTlv));

                    // The request is written, the decoder is cleared, and a read named
                    // 'TELIDnfc_NDEF Shock events read' is queued; that result appends its payload
                    // to m_shockEventBytes.
                    cmds.AddRange(Communication.Cmds.Get_TELIDnfc_StartWriteNdef(m_RFIDReader, _nfcTlvDecoder,
                        shockEventsRequestNdefMessageTlv, "Info_TELID.nfc GETSHOCKEVENTS written", ReaderID.SupportsNewTransparent));

                    _nfcTlvDecoder.Clear();

                    cmds.AddRange(Communication.Cmds.Get_TELIDnfc_StartReadNdef(m_RFIDReader, true,
                        _nfcTlvDecoder.NextBlockToRead, _nfcTlvDecoder.StillToRead, "TELIDnfc_NDEF Shock events read", ReaderID.SupportsNewTransparent));

                    cmds.Add(new Command("LOG read completed"));
                    cmds.AddRange(Communication.Cmds.Get_ReaderTurnOffAntenna(m_RFIDReader));

                    // Name-only marker. Its result marks the reader-ID row with the failed text
                    // and code 36, since this batch writes no general block.
                    cmds.Add(new Command("Write Block: TELID general failed"));

                    cmds.AddRange(Communication.Cmds.Get_ReaderTurnOffLED(m_RFIDReader));
                    cmds.Add(new Command("Start conversion"));

                    // The buffer is emptied now, before the queued shock read can deliver its
                    // payload.
                    if (m_shockEventBytes != null)
                    {
                        m_shockEventBytes.Clear();
                    }
                    else
                    {
                        m_shockEventBytes = new List<byte>();
                    }

                    Tracer.WriteLine("Read shock events. Then convert");
                }
                else
                {
                    cmds.Add(new Command("LOG read completed"));
                    cmds.AddRange(Communication.Cmds.Get_ReaderTurnOffAntenna(m_RFIDReader));

                    cmds.Add(new Command("Write Block: TELID general failed"));

                    cmds.AddRange(Communication.Cmds.Get_ReaderTurnOffLED(m_RFIDReader));
                    cmds.Add(new Command("Start conversion"));
                }
            }

            if (cmds.Count > 0)
            {
                m_RFIDReader.StartSendingCommands(cmds);

                Tracer.WriteLine("Starting next steps");
            }
        }


        /// <summary>
        /// Handles one log chunk from an NFC tag that delivers measurements without a request. Each
        /// answer carries a read count and a measurement offset. Chunks are inserted at the front,
        /// so later chunks end up before earlier ones in m_logDataRead. A positive offset is stored
        /// and the read is repeated; offset 0 ends the log read, with the shock-event step for
        /// T392nfc tags.
        /// </summary>
        private void TELID_NfcMeasurementRead_NoRequest(NfcTlvDecoder _nfcTlvDecoder)
        {
            NDEF_Record[] _records = _nfcTlvDecoder.GetNdefRecordsOfFirstNdefMessage();

            List<Command> cmds = new List<Command>();

            int resultCount = -1;
            int measurementOffset = -1;
            try
            {
                resultCount = HfNfc_LoggingFunctions.GetRawMeasurementsReadCount(_records);
                measurementOffset = HfNfc_LoggingFunctions.GetMeasurementsOffset(_records);
            }
            catch
            {
                cmds.AddRange(Communication.Cmds.Get_TELIDnfc_StartReadNdef(m_RFIDReader, true,
                _nfcTlvDecoder.NextBlockToRead, _nfcTlvDecoder.StillToRead, "TELIDnfc_NDEF UPDATE T3xx.nfc ReadLog progress_NoRequest", ReaderID.SupportsNewTransparent));

                _nfcTlvDecoder.Clear();
                m_RFIDReader.StartSendingCommands(cmds);
                return;
            }

            if (resultCount > 0)
            {
                // Progress is based on how far the offset has fallen. Example: a total of 200 and
                // an offset of 150 give 50 read, which is 25 %.
                long currentIndex = m_TelidInfo.DataSets_TotalNumber - measurementOffset;
                double aValue = (currentIndex * 100) / m_TelidInfo.DataSets_TotalNumber;

                if (aValue > 100) aValue = 100;

                m_loggingForm.UpdateStepWithProgressBar("TELID_LOG_DATA", string.Format(FindResource("strLF_ReadLogStringFormat").ToString(),aValue), Convert.ToInt32(aValue), 100);
                SetTaskbarProgressBar_Progress(aValue / 100);

                if (measurementOffset > 0)
                {
                    m_logDataRead.InsertRange(0, HfNfc_LoggingFunctions.GetMeasurementBytes(_records[0].PayloadBytes));
                    m_nfcLastReadOffset = measurementOffset;
                }
                else if (m_nfcLastReadOffset > 0)
                {
                    // Final chunk after earlier ones. Only the range starting at index 3 with
                    // length oldOffset*2+3 is kept from its measurement bytes, and then the three
                    // bytes 00 00 oldOffset are placed in front. Example: oldOffset 5 keeps bytes
                    // 3 to 15 (13 bytes) and prefixes 00 00 05.
                    int oldOffset = m_nfcLastReadOffset;

                    List<byte> xx = new List<byte>();
                    xx.AddRange(HfNfc_LoggingFunctions.GetMeasurementBytes(_records[0].PayloadBytes));

                    m_logDataRead.InsertRange(0, xx.GetRange(3, (oldOffset * 2) + 3).ToArray());
                    m_logDataRead.InsertRange(0, new byte[] { 0x00, 0x00, (byte)oldOffset });
                }
                else
                {
                    // A single chunk with offset 0 and no earlier offset is taken whole.
                    m_logDataRead.InsertRange(0, HfNfc_LoggingFunctions.GetMeasurementBytes(_records[0].PayloadBytes));
                }
            }
            else
            {
                return;
            }

            // A positive offset means more data remains: the decoder is cleared and the same
            // no-request read is queued again.
            if (measurementOffset > 0)
            {
                _nfcTlvDecoder.Clear();
                cmds.AddRange(Communication.Cmds.Get_TELIDnfc_StartReadNdef(m_RFIDReader, true, 
                _nfcTlvDecoder.NextBlockToRead, _nfcTlvDecoder.StillToRead, "TELIDnfc_NDEF UPDATE T3xx.nfc ReadLog progress_NoRequest",ReaderID.SupportsNewTransparent));
            }
            else
            {
                if (m_TelidInfo.EnumType == SupportedTELIDConstants.SupportedTELID_Enum.T392nfc)
                {
                    m_loggingForm.UpdateStepWithProgressBar("TELID_LOG_DATA", string.Format(FindResource("strLF_ReadLogStringFormat").ToString(),99), 99, 100);
                    SetTaskbarProgressBar_Progress(0.99);

                    NfcTlvDecoder aNewDecoder = new NfcTlvDecoder(2);

                    for (int i = 0; i < _nfcTlvDecoder.NfcTlvList.Count; i++)
                    {
                        if (_nfcTlvDecoder.NfcTlvList[i].IsNdefMessageTLV)
                        {
                            break;
                        }
                        else
                        {
                            aNewDecoder.NfcTlvList.Add(_nfcTlvDecoder.NfcTlvList[i]);
                        }
                    }

                    NdefMessageTlv shockEventsRequestNdefMessageTlv = new NdefMessageTlv();

                    shockEventsRequestNdefMessageTlv.AddRecord(NDEF_Record.GetExternalTypeRecord("caltatra.de:25SQCMICSN", HfNfc_ShockEvent.Get_GetShockEventsPayloadBytes()));
                    aNewDecoder.NfcTlvList.Add(new NFC_TLV(shockEventsRequestNdefMessageTlv));

                    cmds.AddRange(Communication.Cmds.Get_TELIDnfc_StartWriteNdef(m_RFIDReader, _nfcTlvDecoder,
                        shockEventsRequestNdefMessageTlv, "Info_TELID.nfc GETSHOCKEVENTS written", ReaderID.SupportsNewTransparent));

                    _nfcTlvDecoder.Clear();

                    cmds.AddRange(Communication.Cmds.Get_TELIDnfc_StartReadNdef(m_RFIDReader, true,
                        _nfcTlvDecoder.NextBlockToRead, _nfcTlvDecoder.StillToRead, "TELIDnfc_NDEF Shock events read", ReaderID.SupportsNewTransparent));

                    cmds.Add(new Command("LOG read completed"));
                    // On this path antenna and LED go off in one step, and no reader-ID marker is
                    // queued.
                    cmds.AddRange(Communication.Cmds.Get_ReaderTurnOffAntennaAndLED(m_RFIDReader));

                    cmds.Add(new Command("Start conversion"));

                    if (m_shockEventBytes != null)
                    {
                        m_shockEventBytes.Clear();
                    }
                    else
                    {
                        m_shockEventBytes = new List<byte>();
                    }

                    Tracer.WriteLine("Read shock events. Then convert");
                }
                else
                {
                    cmds.Add(new Command("LOG read completed"));
                    cmds.AddRange(Communication.Cmds.Get_ReaderTurnOffAntennaAndLED(m_RFIDReader));
                    cmds.Add(new Command("Start conversion"));
                }
            }

            if (cmds.Count > 0)
            {
                m_RFIDReader.StartSendingCommands(cmds);

                Tracer.WriteLine("Starting next steps");
            }
        }

        #endregion

        #region COMMON FUNCTIONS

        /// <summary>
        /// Runs on the 'decode status parameters' result, after the general and status data are
        /// stored in m_TelidInfo. With no datasets it only writes the reader ID back into the
        /// general block (HF and UHF), powers down and ends with NO_DATA. Otherwise it queues, by
        /// technology, the remarks read, the log blocks, the reader-ID write and the power-down,
        /// then the 'Start conversion' marker, and adds the matching workflow rows.
        /// </summary>
        private void TELID_ParametersRead()
        {
            Tracer.WriteLine("TELID_ParametersRead EventHandler");

            try
            {
                m_loggingForm.UpdateRunning(FindResource("strLF_Started").ToString());

                // Reset here because the 'get remarks' results counted below compute their
                // percentage from it.
                m_currentRemarkBlock = 0;

                Tracer.WriteLine(string.Format("ByteCounter: {0}, BlocksToRead: {1}, DatasetCounter: {2}", m_TelidInfo.ByteCounter, m_TelidInfo.NumberOfDataBlocksToRead, m_TelidInfo.DataSets_TotalNumber));

                List<Command> cmds = new List<Command>();

                // A DataSets_TotalNumber of 0 or less is treated as the no-data case.
                if (m_TelidInfo.DataSets_TotalNumber <= 0)
                {
                    Dispatcher.Invoke(
                        new Action(() =>
                        {
                            MessageBox.Show(this,
                                            FindResource("strMessageBox_NoDataLogged").ToString());
                        })
                    );

                    Tracer.WriteLine("No data logged!!");

                    m_loggingForm.AddControl("TELID_WRITE_READER_ID", FindResource("strLF_DescriptionWriteReaderID").ToString(), WorkFlowControl.OperationStates.RUNNING, sRunning, false);

                    switch (m_TelidInfo.TelidTechno)
                    {
                        case TelidTechnologyType.Hf001_v1:
                            cmds.AddRange(Communication.Cmds.Get_ReaderTurnOffAntenna(m_RFIDReader));

                            // A fixed 100 ms wait follows antenna off, before the general block is
                            // written; the normal path uses the same order.
                            cmds.Add(new Command("WAIT", new CommandInfo.FixedWaitTime(100)));
                            cmds.AddRange(Communication.Cmds.Get_TELID64_WriteBlock(m_RFIDReader, 0x00, m_TelidInfo.Hfv1_Block0General.ToArray(ReaderID.ReaderIDInt), "Write Block: TELID general"));
                            break;
                        case TelidTechnologyType.Hf001_v2:
                        case TelidTechnologyType.Uhf:

                            cmds.AddRange(Communication.Cmds.Get_ReaderTurnOffAntenna(m_RFIDReader));
                            cmds.Add(new Command("WAIT", new CommandInfo.FixedWaitTime(100)));
                            cmds.AddRange(Communication.Cmds.Get_TELID128_WriteBlock(m_RFIDReader, m_TelidInfo, TELID128_Blocks.Hfv2_Block0General, m_TelidInfo.Hfv2_Block0General.ToArray(ReaderID.ReaderIDInt), "Write Block: TELID general"));

                            break;
                        // NFC and unlisted technologies write nothing here; only the power-down
                        // and NO_DATA follow.
                        case TelidTechnologyType.Nfc:
                        default:
                            break;
                    }

                    cmds.AddRange(Communication.Cmds.Get_ReaderTurnOffAntennaAndLED(m_RFIDReader));
                    // The NO_DATA result calls ResetUI and ends the read without conversion.
                    cmds.Add(new Command("NO_DATA"));

                    m_RFIDReader.StartSendingCommands(cmds);
                    Tracer.WriteLine("Start writing General block and closing port");
                    m_loggingForm.SetStepOKAY_NextRUNNING("SW_DECODE_STATUS", FindResource("strLF_NoDataLogged").ToString(), sRunning);

                    return;
                }

                m_loggingForm.SetStepOKAY_NextRUNNING("SW_DECODE_STATUS", string.Format(FindResource("strLF_DatasetFoundStringFormat").ToString(), m_TelidInfo.DataSets_TotalNumber), sRunning);
                // The log progress count starts at zero for this read.
                m_logBlockCounter = 0;

                switch (m_TelidInfo.TelidTechno)
                {
                    case TelidTechnologyType.Hf001_v1:
                        Tracer.WriteLine("Remarks present!");
                        // v1 tags read remarks from block 0xF1 without checking a user size.
                        cmds.AddRange(Communication.Cmds.Get_TELID64_ReadBlock(m_RFIDReader, 0xF1, "get remarks"));

                        cmds.Add(new Command("REMARKS read Completed"));
                        m_loggingForm.AddControl("TELID_REMARKS", FindResource("strLF_DescriptionReadRemarks").ToString(), WorkFlowControl.OperationStates.RUNNING, sRunning, true);


                        // Log blocks run from LoggingStartAddress up to MaxLogBytePointer/64 +
                        // 0x100 and continue at 0x100. Example: a start of 0xF0 (240) and a
                        // MaxLogBytePointer of 640 give 10 + 256 - 240 = 26 blocks in the first
                        // run. With 30 blocks to read, 26 come from 0xF0 and 4 from 0x100; with 20
                        // to read, all 20 come from 0xF0.
                        int currentBlockNumber = m_TelidInfo.Hfv1_BlockFEStatus.LoggingStartAddress;
                        int blocksToRead0100 = (m_TelidInfo.Hfv1_BlockFEStatus.MaxLogBytePointer / 64) + 0x100 - currentBlockNumber;
                        int blocksToRead1000 = (int)m_TelidInfo.NumberOfDataBlocksToRead - blocksToRead0100;

                        if (m_TelidInfo.NumberOfDataBlocksToRead < blocksToRead0100)
                        {
                            cmds.AddRange(Communication.Cmds.Get_TELID64_ReadBlocks(m_RFIDReader, currentBlockNumber, (int)m_TelidInfo.NumberOfDataBlocksToRead));
                        }
                        else
                        {
                            cmds.AddRange(Communication.Cmds.Get_TELID64_ReadBlocks(m_RFIDReader, currentBlockNumber, blocksToRead0100));

                            if (blocksToRead1000 > 0)
                            {
                                cmds.AddRange(Communication.Cmds.Get_TELID64_ReadBlocks(m_RFIDReader, 0x100, blocksToRead1000).ToArray());
                            }
                        }

                        // Marker: its result marks the log row as complete.
                        cmds.Add(new Command("LOG read completed"));

                        m_loggingForm.AddControl("TELID_LOG_DATA", FindResource("strLF_DescriptionReadLogData").ToString(), WorkFlowControl.OperationStates.WAITING, sWaiting, true);


                        // Antenna off, a 100 ms wait, the reader ID written into general block
                        // 0x00, then antenna and LED off.
                        cmds.AddRange(Communication.Cmds.Get_ReaderTurnOffAntenna(m_RFIDReader));

                        cmds.Add(new Command("WAIT", new CommandInfo.FixedWaitTime(100)));
                        cmds.AddRange(Communication.Cmds.Get_TELID64_WriteBlock(m_RFIDReader, 0x00, m_TelidInfo.Hfv1_Block0General.ToArray(ReaderID.ReaderIDInt), "Write Block: TELID general"));

                        m_loggingForm.AddControl("TELID_WRITE_READER_ID", FindResource("strLF_DescriptionWriteReaderID").ToString(), WorkFlowControl.OperationStates.WAITING, sWaiting, false);

                        cmds.AddRange(Communication.Cmds.Get_ReaderTurnOffAntennaAndLED(m_RFIDReader));

                        break;
                    case TelidTechnologyType.Hf001_v2:
                    case TelidTechnologyType.Uhf:

                        // Remarks exist only when Memory_UserSize is above 0. One 'get remarks'
                        // name is created per user block, so every block result lands in that
                        // case.
                        if (m_TelidInfo.Hfv2_Block0General.Memory_UserSize > 0)
                        {
                            Tracer.WriteLine("Remarks present!");
                            m_TelidInfo.UserStartAddress = m_TelidInfo.Hfv2_Block5Status.Memory_UserStartAddress;

                            string[] commandNames = new string[m_TelidInfo.Hfv2_Block0General.Memory_UserSize];
                            for (int i = 0; i < commandNames.Length; i++)
                            {
                                commandNames[i] = "get remarks";
                            }

                            cmds.AddRange(Communication.Cmds.Get_TELID128_ReadBlocks(m_RFIDReader, m_TelidInfo,
                                m_TelidInfo.Hfv2_Block5Status.Memory_UserStartAddress,
                                m_TelidInfo.Hfv2_Block0General.Memory_UserSize,
                                commandNames));

                            cmds.Add(new Command("REMARKS read Completed"));

                            m_loggingForm.AddControl("TELID_REMARKS", FindResource("strLF_DescriptionReadRemarks").ToString(), WorkFlowControl.OperationStates.RUNNING, sRunning, true);
                        }

                        // Log blocks start at the address GetLoggingStartAddress derives from the
                        // user and history sizes, and NumberOfDataBlocksToRead blocks are read.
                        cmds.AddRange(Communication.Cmds.Get_TELID128_ReadBlocks(m_RFIDReader, m_TelidInfo,
                            m_TelidInfo.Hfv2_Block5Status.GetLoggingStartAddress(m_TelidInfo.Hfv2_Block0General.Memory_UserSize,m_TelidInfo.Hfv2_Block0General.Memory_HistSize), 
                            (int)m_TelidInfo.NumberOfDataBlocksToRead));

                        cmds.Add(new Command("LOG read completed"));
                        // The log row starts as RUNNING when there is no remarks row before it,
                        // otherwise as WAITING.
                        m_loggingForm.AddControl("TELID_LOG_DATA", FindResource("strLF_DescriptionReadLogData").ToString(), m_TelidInfo.Hfv2_Block0General.Memory_UserSize > 0 ? WorkFlowControl.OperationStates.WAITING : WorkFlowControl.OperationStates.RUNNING, sWaiting, true);

                        cmds.AddRange(Communication.Cmds.Get_ReaderTurnOffAntenna(m_RFIDReader));
                        cmds.Add(new Command("WAIT", new CommandInfo.FixedWaitTime(100)));
                        // The v2 general block is written back with ToArray(0, 0, reader ID).
                        cmds.AddRange(Communication.Cmds.Get_TELID128_WriteBlock(m_RFIDReader, m_TelidInfo, TELID128_Blocks.Hfv2_Block0General, m_TelidInfo.Hfv2_Block0General.ToArray(0, 0, ReaderID.ReaderIDInt), "Write Block: TELID general"));

                        m_loggingForm.AddControl("TELID_WRITE_READER_ID", FindResource("strLF_DescriptionWriteReaderID").ToString(), WorkFlowControl.OperationStates.WAITING, sWaiting, false);

                        cmds.AddRange(Communication.Cmds.Get_ReaderTurnOffAntennaAndLED(m_RFIDReader));

                        break;
                    case TelidTechnologyType.Nfc:
                        m_logBlockCounter = 0;

                        // Tags without firmware 01 get a remarks row that is already marked
                        // success, since no separate remarks read is queued for NFC.
                        if (!m_TelidInfo.HfNfc_IsFwVersion01)
                        {
                            m_loggingForm.AddControl("TELID_REMARKS", FindResource("strLF_DescriptionReadRemarks").ToString(), WorkFlowControl.OperationStates.SUCCESS, sSuccess, false);
                        }

                        // Firmware 05 tags that are password protected first write a SETPWD
                        // request built from DefaultPwdBytes, wait 200 ms and read the
                        // authenticate status, which TELID_NfcSetPwdCompleted evaluates.
                        // Unprotected firmware 05 tags use the no-request read. All other firmware
                        // uses GETMEASUREMENTS requests starting at 0.
                        if (m_TelidInfo.HfNfc_IsFwVersion05)
                        {
                            if (m_TelidInfo.HfNfc_IsFwPasswordProtected)
                            {
                                NdefMessageTlv setPwdNdefMessageTlv = new NdefMessageTlv();

                                setPwdNdefMessageTlv.AddRecord(NDEF_Record.GetExternalTypeRecord("caltatra.de:25SQCMICSN", HfNfc_ProgramParams.GetSetPwdPayloadBytes(HfNfc_Constants.DefaultPwdBytes)));

                                cmds.AddRange(Communication.Cmds.Get_TELIDnfc_StartWriteNdef(m_RFIDReader, m_NfcTlvDecoder, 
                                    setPwdNdefMessageTlv, "Info_TELID.nfc SETPWD written", ReaderID.SupportsNewTransparent));

                                cmds.Add(new Command("WAIT", new CommandInfo.FixedWaitTime(200)));

                                m_NfcTlvDecoder.Clear();
                                cmds.AddRange(Communication.Cmds.Get_TELIDnfc_StartReadNdef(m_RFIDReader, true,
                                    m_NfcTlvDecoder.NextBlockToRead, m_NfcTlvDecoder.StillToRead, "TELIDnfc_NDEF UPDATE AUTHENTICATE STATUS", ReaderID.SupportsNewTransparent));
                            }
                            else
                            {
                                m_NfcTlvDecoder.Clear();
                                cmds.AddRange(Communication.Cmds.Get_TELIDnfc_StartReadNdef(m_RFIDReader, true,
                                m_NfcTlvDecoder.NextBlockToRead, m_NfcTlvDecoder.StillToRead, "TELIDnfc_NDEF UPDATE T3xx.nfc ReadLog progress_NoRequest", ReaderID.SupportsNewTransparent));
                            }
                        }
                        else
                        {
                            cmds.AddRange(GetTnfcReadLogCommands(m_NfcTlvDecoder, 0));
                        }

                        m_loggingForm.AddControl("TELID_LOG_DATA", FindResource("strLF_DescriptionReadLogData").ToString(), WorkFlowControl.OperationStates.RUNNING, sRunning, true);
                        break;
                    case TelidTechnologyType.HfPro:
                        // Pro tags queue a block read starting at Hfv2_Block5Status with a count
                        // of 0, then the log-complete marker and power-down.
                        cmds.AddRange(Communication.Cmds.Get_TELID128_ReadBlocks(m_RFIDReader, m_TelidInfo, 
                            TELID128_Blocks.Hfv2_Block5Status, 0));

                        cmds.Add(new Command("LOG read completed"));

                        m_loggingForm.AddControl("TELID_LOG_DATA", FindResource("strLF_DescriptionReadLogData").ToString(), WorkFlowControl.OperationStates.RUNNING, sRunning, true);


                        cmds.AddRange(Communication.Cmds.Get_ReaderTurnOffAntennaAndLED(m_RFIDReader));
                        break;
                    default:
                        break;
                }

                // In this path 'Start conversion' is queued last for every technology. The convert
                // and save rows stay WAITING until the worker threads update them.
                cmds.Add(new Command("Start conversion"));
                m_loggingForm.AddControl("SW_CONVERT", FindResource("strLF_DescriptionConvertData").ToString(), WorkFlowControl.OperationStates.WAITING, sWaiting, true);
                m_loggingForm.AddControl("SW_SAVE", FindResource("strLF_DescriptionSaveDataToFile").ToString(), WorkFlowControl.OperationStates.WAITING, sWaiting, false);

                if (cmds.Count > 0)
                {
                    m_RFIDReader.StartSendingCommands(cmds);

                    Tracer.WriteLine("Start reading Remarks (if any) and Logged values. Then convert");
                }
            }
            catch (Exception ex)
            {
                try
                {
                    m_loggingForm.SetOperationFailed(FindResource("strLF_ErrorParameters").ToString());
                }
                catch { }

                SetTaskbarProgressBar_Error();

                Tracer.WriteLine(ex.ToString());
                Tracer.WriteLine(ex.StackTrace);
            }
        }

        /// <summary>
        /// Starts conversion on a background thread once log bytes exist. With no log bytes it
        /// returns without a message, and the workflow stays at its last step. m_ThreadRunningName
        /// is set before Start so that ThreadFailed can name the failing stage.
        /// </summary>
        private void StartConvertion()
        {
            Tracer.WriteLine("StartConversion EventHandler");

            if (m_logDataRead.Count <= 0)
            {
                Tracer.WriteLine("No data read -> return");
                return;
            }

            Thread LoggingThread = new Thread(() => ConverterThreadFunction()) { Name = "Convert Thread" };
            m_ThreadRunningName = "Convert Thread";

            try
            {
                Tracer.WriteLine("Starting convert Thread");
                LoggingThread.Start();
            }
            catch (Exception ex)
            {
                try
                {
                    m_loggingForm.SetOperationFailed(FindResource("strLF_ErrorConverting").ToString());
                }
                catch { }

                SetTaskbarProgressBar_Error();

                Tracer.WriteLine(ex.ToString());
                Tracer.WriteLine(ex.StackTrace);
            }
        }

        /// <summary>
        /// Shows the failure text for the stage named in m_ThreadRunningName ("CANCEL" shows the
        /// stopped text), turns the taskbar to error and resets the Start button. Any other name
        /// shows no text but still resets.
        /// </summary>
        private void ThreadFailed()
        {
            switch (m_ThreadRunningName)
            {
                case "Convert Thread":
                    m_loggingForm.SetOperationFailed(FindResource("strLF_ErrorConverting").ToString());
                    break;
                case "Save Thread":
                    m_loggingForm.SetOperationFailed(FindResource("strLF_ErrorSaving").ToString());
                    break;
                case "CANCEL":
                    m_loggingForm.SetOperationFailed(FindResource("strLF_Stopped").ToString());
                    break;
            }

            SetTaskbarProgressBar_Error();

            ResetUI();
        }

        #endregion

        #region Function Return-Handler

        /// <summary>
        /// Runs just before each command is sent and may change it in place. The search commands
        /// form a cycle: when a command with one of these names is about to go out, it is renamed
        /// and given the bytes of the next step, in the order TELID, UHF, pro, LED toggle, NFC and
        /// back to TELID. A repeated search command therefore tries every tag family in turn, and
        /// each result arrives under the new name.
        /// </summary>
        private void IntControl_PreCommandExecute(Command _cmd)
        {
            try
            {
                switch (_cmd.Name)
                {
                    case "Search for TELID":
                        _cmd.Name = "Search for TELID UHF";

                        _cmd.Bytes.Clear();
                        _cmd.Bytes.AddRange(m_RFIDReader.getv4Command(0x30, UHF_CMDs.ReadEPCCode, new byte[] { StdParams.GET_byte, 0x01 }));
                        _cmd.Error = new CommandInfo.ErrorHandling(false, false, false);
                        break;
                    case "Search for TELID UHF":
                        _cmd.Name = "Search for TELID300pro";

                        _cmd.Bytes.Clear();
                        _cmd.Bytes.AddRange(m_RFIDReader.get3000Command(0xBD, new byte[] { 0xFE, 0x00 })); // Pro TELID Search
                        _cmd.Error = new CommandInfo.ErrorHandling(false, false, false);
                        break;
                    case "Search for TELID300pro":

                        _cmd.Name = "switch LED";

                        if (_cmd.Bytes != null)
                        {
                            _cmd.Bytes.Clear();
                        }
                        else
                        {
                            _cmd.Bytes = new List<byte>();
                        }

                        // Sends the current LED value and then flips it between 0 and 1, so the
                        // LED changes state on each pass through the cycle.
                        _cmd.Bytes.AddRange(m_RFIDReader.get3000Command(0xF4, new byte[] { Communication.Cmds.LastStatusLED }));
                        if (Communication.Cmds.LastStatusLED == 0x00)
                        {
                            Communication.Cmds.LastStatusLED = 1;
                        }
                        else
                        {
                            Communication.Cmds.LastStatusLED = 0;
                        }

                        _cmd.Error = new CommandInfo.ErrorHandling(false, false, false);
                        break;
                    case "switch LED":

                        _cmd.Name = "Search for TELID.nfc";

                        _cmd.Bytes.Clear();
                        _cmd.Bytes.AddRange(m_RFIDReader.get3000Command(0xC8));
                        _cmd.Error = new CommandInfo.ErrorHandling(false, false, false);
                        break;
                    case "Search for TELID.nfc":

                        _cmd.Name = "Search for TELID";

                        _cmd.Bytes.Clear();
                        _cmd.Bytes.AddRange(m_RFIDReader.get3000Command(0xA1));
                        _cmd.Error = new CommandInfo.ErrorHandling(false, false, false);
                        break;
                    case "Write Block: TELID general":

                        // After a failed UHF transfer write has set SkipWriteCommands, the next
                        // general block write is renamed to its failed marker, which logs the row
                        // as failed with code 36, and the flag is cleared.
                        if (Communication.Cmds.SkipWriteCommands)
                        {
                            _cmd.Name = "Write Block: TELID general failed";
                            Communication.Cmds.SkipWriteCommands = false;
                        }
                        break;
                    case "TELID UHF TRNSF_WriteDownloadRegister":
                        // While the flag is set, the UHF transfer register commands have their
                        // byte lists cleared and set to null.
                        if (Communication.Cmds.SkipWriteCommands)
                        {
                            _cmd.Bytes.Clear();
                            _cmd.Bytes = null;
                        }
                        break;
                    case "TELID UHF Check data uploaded":
                        if (Communication.Cmds.SkipWriteCommands)
                        {
                            _cmd.Bytes.Clear();
                            _cmd.Bytes = null;
                        }
                        break;
                    case "TELID UHF TRNSF_ReadDownloadRegister":
                        if (Communication.Cmds.SkipWriteCommands)
                        {
                            _cmd.Bytes.Clear();
                            _cmd.Bytes = null;
                        }
                        break;
                    default:
                        // Transfer block writes are matched by name prefix, because each name ends
                        // with its word address.
                        if (_cmd.Name.StartsWith("TELID UHF Write Transfer Block. Word: 0x") && Communication.Cmds.SkipWriteCommands)
                        {
                            _cmd.Bytes.Clear();
                            _cmd.Bytes = null;
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                Tracer.WriteLine(ex.ToString());
                Tracer.WriteLine(ex.StackTrace);
            }
        }

        /// <summary>
        /// Central result handler; every command result arrives here keyed by operation name. OK
        /// results store data or start the next stage. Non-OK results, and OK results that set
        /// aFailed, go to the error section, which applies reader waits, the search timeout, stop
        /// codes and per-command error display. Any exception marks the operation failed.
        /// </summary>
        private void IntControl_CommandResultChanged(object sender, CommandResultEventArgs e)
        {
            try
            {
                Tracer.WriteCMD_Result((byte)e.Result, e.OperationName);


                bool aFailed = false;

                if (e.Result == PortCommunication.Result_OK)
                {
                    // NfcData ReadLogs
                    if (e.OperationName.StartsWith("TELIDnfc_NDEF ") && m_NfcTlvDecoder.StillToRead > 0)
                    {
                        // Reading an NDEF message takes several chunks. While the decoder still
                        // expects bytes, any OK result whose name starts with "TELIDnfc_NDEF "
                        // queues the next chunk under the same name and returns, so the named
                        // cases below run only when nothing more is expected.
                        m_RFIDReader.StartSendingCommands(Communication.Cmds.Get_TELIDnfc_StartReadNdef(m_RFIDReader, false,
                        m_NfcTlvDecoder.NextBlockToRead, m_NfcTlvDecoder.StillToRead, e.OperationName, ReaderID.SupportsNewTransparent));

                        return;
                    }

                    switch (e.OperationName)
                    {
                        case "switch LED":
                            break;
                        case "turn LED off":
                            break;
                        case "turn LED on":
                            break;
                        case "READER-ID":
                            ReaderID.UpdateReaderInformation_ReaderID(e.Data.ToArray());
                            break;
                        case "EEPROM 0xE0":

                            // A failed compare on EEPROM 0xE0 or 0xEF shows a warning and ends the
                            // process with Environment.Exit(0). A passed 0xEF check also marks the
                            // reader check done and sets the taskbar to indeterminate.
                            if (e.CompareOK)
                            {
                                break;
                            }
                            else
                            {
                                SetTaskbarProgressBar_Error();

                                this.Dispatcher.Invoke(new Action(() =>
                                {
                                    MessageBox.Show(this,
                                        FindResource("strMessageBox_ReaderFreischaltung").ToString(),
                                        FindResource("strMessageBox_WarningCaption").ToString(),
                                        MessageBoxButton.OK,
                                        MessageBoxImage.Warning);
                                }));

                                m_loggingForm.SetOperationFailed(FindResource("strLF_ReaderFreischaltung").ToString());

                                Environment.Exit(0);
                            }
                            break;
                        case "EEPROM 0xEF":
                            if (e.CompareOK)
                            {
                                m_loggingForm.SetStepOKAY_NextRUNNING("READER_CHECK", string.Format(FindResource("strLF_ReaderConnected").ToString(), ReaderID.ReaderIDInt), sRunning);
                                SetTaskbarProgressBar_Indeterminate();
                            }
                            else
                            {
                                SetTaskbarProgressBar_Error();

                                this.Dispatcher.Invoke(new Action(() =>
                                {
                                    MessageBox.Show(this,
                                        FindResource("strMessageBox_ReaderFreischaltung").ToString(),
                                        FindResource("strMessageBox_WarningCaption").ToString(),
                                        MessageBoxButton.OK,
                                        MessageBoxImage.Warning);
                                }));

                                m_loggingForm.SetOperationFailed(FindResource("strLF_ReaderFreischaltung").ToString());

                                Environment.Exit(0);
                            }
                            break;
                        case "FREISCHALTUNG Tpro":
                            ReaderID.UpdateReaderInformation_TproActivation(e.Result);
                            break;
                        case "READER GET HW INFO":
                            ReaderID.UpdateReaderInformation_GetHwInfo(e.Data.ToArray());
                            break;
                        case "EEPROM 0x00-0x3F":

                            // The general config bytes decide how searching starts. In SPC mode
                            // the reader script is stopped first. With scan-on-key a display
                            // prompt is sent. Then the search batch is queued.
                            ReaderID.UpdateReaderInformation_GeneralConfigBytes(e.Data.ToArray());

                            bool aIsScanButton = ReaderID.IsScanOnlyOnKeyEnabled;

                            if (ReaderID.IsSpcMode)
                            {
                                List<Command> spcCmds = new List<Command>();
                                spcCmds.AddRange(Communication.Cmds.Get_ReaderStopScript(m_RFIDReader).ToArray());

                                if(aIsScanButton)
                                {
                                    spcCmds.Add(new Command("Set Display", m_RFIDReader.getv4Command(0x10, Reader_CMDs.Display, Communication.Cmds.ParamsSetDisplay_PressScan), null, new CommandInfo.ErrorHandling(true, true)));
                                }
                                spcCmds.AddRange(Communication.Cmds.Get_TELID_Search(m_RFIDReader).ToArray());

                                m_RFIDReader.StartSendingCommands(spcCmds);
                            }
                            else
                            {
                                List<Command> noSpcCmds = new List<Command>();

                                if (ReaderID.IsScanOnlyOnKeyEnabled)
                                {
                                    noSpcCmds.Add(new Command("Set Display", m_RFIDReader.getv4Command(0x10, Reader_CMDs.Display, Communication.Cmds.ParamsSetDisplay_PressScan), null, new CommandInfo.ErrorHandling(true, true)));
                                }
                                noSpcCmds.AddRange(Communication.Cmds.Get_TELID_Search(m_RFIDReader));

                                m_RFIDReader.StartSendingCommands(noSpcCmds);
                            }

                            break;
                        case "Set TELID EEPROM Address":
                            m_loggingForm.SetStepOKAY_NextRUNNING("TELID_EEPROM_ADDR_SET", sSuccess, sRunning);
                            break;
                        case "READER READY":
                            ReaderID.ReaderDetectCompleted = true;
                            break;
                        case "Search for TELID":

                            // The three bytes form the serial number, most significant first: 01
                            // 02 03 gives 65536 + 512 + 3 = 66051. The fail counter is reset, and
                            // the product info query follows; its 'Read TELID PCPV' result calls
                            // TELID_PcVcRead001.
                            Communication.Cmds.SearchFailCounter = 0;
                            m_TelidInfo = TelidInfo.InitFromTelid001((int)(e.Data[2] + e.Data[1] * 256 + e.Data[0] * 65536));
                            m_loggingForm.SetStepOKAY_NextRUNNING("TELID_SEARCH", string.Format(FindResource("strLF_TELIDUIDFoundStringFormat").ToString(), m_TelidInfo.SerialNumberString), sRunning);
                            Tracer.WriteLine(string.Format("TELID {0} found.", m_TelidInfo.SerialNumberString));

                            m_RFIDReader.StartSendingCommands(Communication.Cmds.Get_TELID_HfProductInfo(m_RFIDReader, true, false));

                            break;
                        case "Read TELID PCPV":
                            Tracer.WriteLine(string.Format("PC: {0:X}, VC: {1:X}", e.Data[0], e.Data[1]));

                            TELID_PcVcRead001(e.Data[0], e.Data[1], e.Data[2]);
                            break;
                        case "Read Block: TELIDv1 general block":
                            m_loggingForm.SetStepOKAY_NextRUNNING("TELID_GENERAL", sSuccess, sRunning);
                            Tracer.WriteLine("General block read");

                            m_TelidInfo.SetHfv1_Block0General(e.Data);
                            break;
                        case "Read Block: TELIDv1 status block":
                            m_loggingForm.SetStepOKAY_NextRUNNING("TELID_STATE", sSuccess, sRunning);
                            Tracer.WriteLine("Status block read");

                            m_TelidInfo.SetHfv1_BlockFEStatus(e.Data);
                            break;
                        case "Read Block: TELIDv2 sensor block":

                            if (!e.CompareOK)
                            {
                                aFailed = true;
                                // GetRange(0, 3) needs at least three data bytes. The expected
                                // header text goes only to the trace and to the wrong-block log.
                                m_loggingForm.UpdateStep("TELID_SENSOR", string.Format(FindResource("strLF_WrongBlockStringFormat").ToString(), HEXString.FromByteArray(e.Data.GetRange(0, 3).ToArray())));
                                Tracer.WriteLine("Wrong block: " + HEXString.FromByteArray(e.Data.GetRange(0, 3).ToArray()) + ", Expected: 00 06 06");

                                WrongBlockErrorLogger.LogError(m_TelidInfo.ProductName, HEXString.FromByteArray(e.Data.GetRange(0, 3).ToArray()), "00 06 06");
                            }
                            else
                            {
                                m_loggingForm.SetStepOKAY_NextRUNNING("TELID_SENSOR", sSuccess, sRunning);
                                Tracer.WriteLine("Sensor block read");

                                m_TelidInfo.SetHfv2_Block6Sensor(e.Data);
                            }
                            break;
                        case "Read Block: TELIDv2 general block":
                            if (!e.CompareOK)
                            {
                                aFailed = true;
                                m_loggingForm.UpdateStep("TELID_GENERAL", string.Format(FindResource("strLF_WrongBlockStringFormat").ToString(), HEXString.FromByteArray(e.Data.GetRange(0, 3).ToArray())));
                                Tracer.WriteLine("Wrong block: " + HEXString.FromByteArray(e.Data.GetRange(0, 3).ToArray()) + ", Expected: 00 00 01");

                                WrongBlockErrorLogger.LogError(m_TelidInfo.ProductName, HEXString.FromByteArray(e.Data.GetRange(0, 3).ToArray()), "00 00 01");
                            }
                            else
                            {
                                m_loggingForm.SetStepOKAY_NextRUNNING("TELID_GENERAL", sSuccess, sRunning);
                                Tracer.WriteLine("General block read");

                                m_TelidInfo.SetHfv2_Block0General(e.Data);
                            }
                            break;
                        case "Read Block: TELIDv2 status block":

                            if (!e.CompareOK)
                            {
                                aFailed = true;
                                m_loggingForm.UpdateStep("TELID_STATE", string.Format(FindResource("strLF_WrongBlockStringFormat").ToString(), HEXString.FromByteArray(e.Data.GetRange(0, 3).ToArray())));
                                Tracer.WriteLine("Wrong block: " + HEXString.FromByteArray(e.Data.GetRange(0, 3).ToArray()) + ", Expected: 00 05 05");

                                WrongBlockErrorLogger.LogError(m_TelidInfo.ProductName, HEXString.FromByteArray(e.Data.GetRange(0, 3).ToArray()), "00 05 05");
                            }
                            else
                            {
                                m_loggingForm.SetStepOKAY_NextRUNNING("TELID_STATE", sSuccess, sRunning);
                                Tracer.WriteLine("Status block read");

                                m_TelidInfo.SetHfv2_Block5Status(e.Data);
                            }
                            break;
                        case "Search for TELID300pro":
                            if (e.Data != null)
                            {
                                // Bytes from index 2 up to the second-to-last byte are read as
                                // ASCII UID text. With 20 bytes, that is 17 bytes starting at
                                // index 2.
                                UID_QCMICS aTelidUID = new UID_QCMICS(ASCII.FromByteArray(e.Data.GetRange(2, e.Data.Count - 3)));
                                if (aTelidUID != null)
                                {
                                    Communication.Cmds.SearchFailCounter = 0;
                                    TELID_PcVcReadPro(aTelidUID);
                                }
                                else
                                {
                                    Communication.Cmds.SearchFailCounter++;
                                }
                            }
                            break;
                        case "TELID300pro Status NDEF":
                            try
                            {
                                // A status that cannot be parsed is ignored, and the remarks row
                                // then stays RUNNING.
                                m_TelidInfo.Hfpro_NdefStatus = new Hfpro_NdefStatus(e.Data.ToArray());
                                m_loggingForm.SetStepOKAY_NextRUNNING("TELID_REMARKS", sSuccess, sRunning);
                            }
                            catch
                            {
                            }
                            break;
                        case "Read Block: TELIDpro general block":

                            if (!e.CompareOK)
                            {
                                aFailed = true;
                                m_loggingForm.UpdateStep("TELID_GENERAL", string.Format(FindResource("strLF_WrongBlockStringFormat").ToString(), HEXString.FromByteArray(e.Data.GetRange(0, 3).ToArray())));
                                Tracer.WriteLine("Wrong block: " + HEXString.FromByteArray(e.Data.GetRange(0, 3).ToArray()) + ", Expected: 00 00 00 00");

                                // For pro blocks the wrong-block log records four header bytes,
                                // while the workflow row shows three.
                                WrongBlockErrorLogger.LogError(m_TelidInfo.ProductName, HEXString.FromByteArray(e.Data.GetRange(0, 4).ToArray()), "00 00 00 00");
                            }
                            else
                            {
                                m_loggingForm.SetStepOKAY_NextRUNNING("TELID_GENERAL", sSuccess, sRunning);
                                Tracer.WriteLine("General block read");
   
                                m_TelidInfo.SetHfpro_Block0General(e.Data);
                            }
                            break;
                        case "Read Block: TELIDpro programming data":

                            if (!e.CompareOK)
                            {
                                aFailed = true;
                                m_loggingForm.UpdateRunning(string.Format(FindResource("strLF_WrongBlockStringFormat").ToString(), HEXString.FromByteArray(e.Data.GetRange(0, 3).ToArray())));
                                Tracer.WriteLine("Wrong block: " + HEXString.FromByteArray(e.Data.GetRange(0, 3).ToArray()) + ", Expected: 00 00 00 01");

                                WrongBlockErrorLogger.LogError(m_TelidInfo.ProductName, HEXString.FromByteArray(e.Data.GetRange(0, 4).ToArray()), "00 00 00 01");
                            }
                            else
                            {
                                Tracer.WriteLine("General block read");

                                m_TelidInfo.SetHfpro_Block1Program(e.Data);
                            }
                            break;
                        case "Read Block: TELIDpro sensor block":

                            if (!e.CompareOK)
                            {
                                aFailed = true;
                                m_loggingForm.UpdateStep("TELID_SENSOR", string.Format(FindResource("strLF_WrongBlockStringFormat").ToString(), HEXString.FromByteArray(e.Data.GetRange(0, 3).ToArray())));
                                Tracer.WriteLine("Wrong block: " + HEXString.FromByteArray(e.Data.GetRange(0, 4).ToArray()) + ", Expected: 00 00 00 02");

                                WrongBlockErrorLogger.LogError(m_TelidInfo.ProductName, HEXString.FromByteArray(e.Data.GetRange(0, 4).ToArray()), "00 00 00 02");
                            }
                            else
                            {
                                m_loggingForm.SetStepOKAY_NextRUNNING("TELID_SENSOR", sSuccess, sRunning);
                                Tracer.WriteLine("Sensor block read");

                                m_TelidInfo.SetHfpro_Block2Sensor(e.Data);
                            }
                            break;
                        case "Read Block: TELIDpro status block":

                            if (!e.CompareOK)
                            {
                                aFailed = true;
                                m_loggingForm.UpdateStep("TELID_STATE", string.Format(FindResource("strLF_WrongBlockStringFormat").ToString(), HEXString.FromByteArray(e.Data.GetRange(0, 3).ToArray())));
                                Tracer.WriteLine("Wrong block: " + HEXString.FromByteArray(e.Data.GetRange(0, 4).ToArray()) + ", Expected: 00 00 00 03");

                                WrongBlockErrorLogger.LogError(m_TelidInfo.ProductName, HEXString.FromByteArray(e.Data.GetRange(0, 4).ToArray()), "00 00 00 03");
                            }
                            else
                            {
                                m_loggingForm.SetStepOKAY_NextRUNNING("TELID_STATE", sSuccess, sRunning);
                                Tracer.WriteLine("Status block read");

                                m_TelidInfo.SetHfpro_Block3Status(e.Data);
                            }
                            break;
                        case "Read Block: TELID limit data":
                            if (!e.CompareOK)
                            {
                                aFailed = true;
                                m_loggingForm.UpdateRunning(string.Format(FindResource("strLF_WrongBlockStringFormat").ToString(), HEXString.FromByteArray(e.Data.GetRange(0, 3).ToArray())));
                                Tracer.WriteLine("Wrong block: " + HEXString.FromByteArray(e.Data.GetRange(0, 4).ToArray()) + ", Expected: 00 00 00 04");

                                WrongBlockErrorLogger.LogError(m_TelidInfo.ProductName, HEXString.FromByteArray(e.Data.GetRange(0, 4).ToArray()), "00 00 00 04");
                            }
                            else
                            {
                                // Limit data also marks the TELID_STATE row, the same row the
                                // status block marks.
                                m_loggingForm.SetStepOKAY_NextRUNNING("TELID_STATE", sSuccess, sRunning);
                                Tracer.WriteLine("Status block read");

                                m_TelidInfo.SetHfpro_Block4Limits(e.Data);
                            }
                            break;
                        case "Search for TELID UHF":
                            // Sets ProtocolType to 4 on the live connection settings before the
                            // UHF tag is selected and read.
                            m_RFIDReader.ConnectionSettings.ProtocolType = 4;
                            UID_QCMICS aTelidTagUID = GetSelectedUhfTelid(e.Data.ToArray());
                            if (aTelidTagUID != null)
                            {
                                Communication.Cmds.SearchFailCounter = 0;
                                Tracer.WriteLine(string.Format("TELID {0} found.", aTelidTagUID.UIDString));
                                TELID_PcVcReadUhf(aTelidTagUID);
                            }
                            else
                            {
                                Communication.Cmds.SearchFailCounter++;
                            }
                            break;
                        case "TELID UHF TRNSF_ReadDownloadRegister":
                            if (!e.CompareOK)
                            {
                                if (e.Data != null)
                                {
                                    // Status word from the first two bytes, high byte first: 80 00
                                    // gives 0x8000. This is evaluated only when the compare
                                    // failed. 0x8000 passes -2 to SetModifyCommandPointer; any
                                    // other value passes -3.
                                    int aEpcVerifyStatusCode = e.Data[0] * 256 + e.Data[1];
                                    switch (aEpcVerifyStatusCode)
                                    {
                                        case 0x0000: // no error
                                            m_RFIDReader.SetModifyCommandPointer(-3);
                                            break;
                                        case 0x8000: // EPC_VERIFY_NO_EPC_UPLOADED
                                            m_RFIDReader.SetModifyCommandPointer(-2);
                                            break;
                                        default:
                                            m_RFIDReader.SetModifyCommandPointer(-3);
                                            break;
                                    }
                                }
                            }
                            break;
                        case "TELID.nfc Transparent Select":
                            m_loggingForm.UpdateRunning(FindResource("strLF_TELIDnfcFound").ToString());

                            break;
                        case "Search for TELID.nfc":
                            // A new decoder is created for each NFC hit. The 300 ms sleep blocks
                            // this handler's thread before the first NDEF read is queued.
                            m_NfcTlvDecoder = new NfcTlvDecoder(2);

                            System.Threading.Thread.Sleep(300);
                            m_RFIDReader.StartSendingCommands(Communication.Cmds.Get_TELIDnfc_StartReadNdef(m_RFIDReader, false,
                                m_NfcTlvDecoder.NextBlockToRead, m_NfcTlvDecoder.StillToRead, "TELIDnfc_NDEF Read PC+PV+SerNo", ReaderID.SupportsNewTransparent));

                            break;
                        case "TELIDnfc_NDEF Read PC+PV+SerNo":

                            if (m_NfcTlvDecoder.StillToRead > 0)
                            {
                                break;
                            }
                            else
                            {
                                if (!TELID_PcVcReadNfc(m_NfcTlvDecoder.GetNdefRecordsOfFirstNdefMessage()))
                                {
                                    // A rejected NFC tag sets aFailed and result 36, so the error
                                    // section handles it like a failed search command.
                                    aFailed = true;
                                    e.Result = 36;
                                }
                            }
                            break;
                        case "TELIDnfc_NDEF Read TELID.nfc Status":
                            if (m_NfcTlvDecoder.StillToRead > 0)
                            {
                                break;
                            }

                            // The status is stored, and then the decode marker is queued on its
                            // own.
                            m_TelidInfo.SetHfnfc_Status(m_NfcTlvDecoder.GetNdefRecordsOfFirstNdefMessage());

                            m_loggingForm.SetStepOKAY_NextRUNNING("TELID_STATE", sSuccess, sRunning);
                            m_RFIDReader.StartSendingCommands(new List<Command>() { new Command("decode status parameters") } );
                            break;
                        case "TELIDnfc_NDEF UPDATE AUTHENTICATE STATUS":
                            if (m_NfcTlvDecoder.StillToRead > 0)
                            {
                                break;
                            }

                            TELID_NfcSetPwdCompleted(m_NfcTlvDecoder); 

                            break;
                        case "TELIDnfc_NDEF UPDATE T3xx.nfc ReadLog progress":
                            if (m_NfcTlvDecoder.StillToRead > 0)
                            {
                                break;
                            }

                            TELID_NfcMeasurementRead(m_NfcTlvDecoder);

                            break;
                        case "TELIDnfc_NDEF UPDATE T3xx.nfc ReadLog progress_NoRequest":
                            if (m_NfcTlvDecoder.StillToRead > 0)
                            {
                                break;
                            }

                            TELID_NfcMeasurementRead_NoRequest(m_NfcTlvDecoder);

                            break;
                        case "TELIDnfc_NDEF Shock events read":
                            if (m_NfcTlvDecoder.StillToRead > 0)
                            {
                                break;
                            }

                            m_loggingForm.UpdateStepWithProgressBar("TELID_LOG_DATA", string.Format(FindResource("strLF_ReadLogStringFormat").ToString(), 100), 100, 100);
                            SetTaskbarProgressBar_Progress(1);
                            try
                            {
                                // The shock payload is the first record of the first NDEF message.
                                // An empty or unreadable message is ignored, and conversion goes
                                // on without shock events.
                                m_shockEventBytes.AddRange(m_NfcTlvDecoder.GetNdefRecordsOfFirstNdefMessage()[0].PayloadBytes);
                            }
                            catch { }

                            // Completion batch after the shock events: log row done, antenna off,
                            // a name-only 'Write Block: TELID general' marker whose result marks
                            // the reader-ID row success, then conversion.
                            List<Command> cmds = new List<Command>();

                            cmds.Add(new Command("LOG read completed"));

                            cmds.AddRange(Communication.Cmds.Get_ReaderTurnOffAntenna(m_RFIDReader).ToArray());
                            cmds.Add(new Command("Write Block: TELID general"));
                            cmds.Add(new Command("Start conversion"));

                            if (cmds.Count > 0)
                            {
                                m_RFIDReader.StartSendingCommands(cmds);

                                Tracer.WriteLine("Start reading Logged values. Then convert");
                            }

                            break;
                        case "decode status parameters":

                            Tracer.WriteLine("Start parameter decoding");
                            TELID_ParametersRead();
                            break;
                        case "Write Block: TELID general":
                            m_loggingForm.SetStepOKAY_NextRUNNING("TELID_WRITE_READER_ID", sSuccess, sRunning);
                            Tracer.WriteLine("General block written");
                            break;
                        case "Write Block: TELID general failed":
                            // The failed marker always reports code 36, and the read continues.
                            m_loggingForm.SetStepOKAY_NextRUNNING("TELID_WRITE_READER_ID", string.Format(FindResource("strLF_OperationFailedStringFormat").ToString(), 36), sRunning);
                            Tracer.WriteLine(string.Format("General block write failed. Error: {0}. Continue anyway", e.Result));
                            break;
                        case "NO_DATA":
                            Tracer.WriteLine("No logged data -> Comm completed");
                            ResetUI();
                            break;
                        case "CANCELLED_USER":

                            m_loggingForm.SetOperationFailed(FindResource("strLF_StoppedByUser").ToString());
                            Tracer.WriteLine("Cancelled by user -> Comm completed");

                            SetTaskbarProgressBar_None();

                            ResetUI();
                            break;
                        case "CANCELLED_ERROR":

                            m_loggingForm.SetOperationFailed(FindResource("strLF_Stopped").ToString());
                            Tracer.WriteLine("Cancelled because of error-> Comm completed");

                            SetTaskbarProgressBar_Error();

                            ResetUI();
                            break;
                        case "Start conversion":
                            StartConvertion();
                            break;
                        case "get remarks":
                            // With block checking on, a remarks block that fails the compare is
                            // reported and not stored. Otherwise it is appended, and for v2 and
                            // UHF tags with more than one user block progress is shown: block 2 of
                            // 4 gives 50 %.
                            if (m_TelidInfo.PerformBlockNumberCheck && !e.CompareOK)
                            {
                                aFailed = true;
                                m_loggingForm.UpdateRunning(string.Format(FindResource("strLF_WrongBlockStringFormat").ToString(), HEXString.FromByteArray(e.Data.GetRange(0, 2).ToArray())));
                                Tracer.WriteLine("Wrong block: " + HEXString.FromByteArray(e.Data.GetRange(0, 2).ToArray()));

                                WrongBlockErrorLogger.LogError(m_TelidInfo.ProductName, HEXString.FromByteArray(e.Data.GetRange(0, 2).ToArray()), "Remarks");
                            }
                            else
                            {
                                m_TelidInfo.AddRemarksBytes(e.Data.ToArray());
                                m_currentRemarkBlock++;

                                switch(m_TelidInfo.TelidTechno)
                                {
                                    case TelidTechnologyType.Hf001_v2:
                                    case TelidTechnologyType.Uhf:

                                        if (m_TelidInfo.Hfv2_Block0General.Memory_UserSize > 1)
                                        {
                                            int value = (m_currentRemarkBlock * 100) / m_TelidInfo.Hfv2_Block0General.Memory_UserSize;
                                            m_loggingForm.UpdateStepWithProgressBar("TELID_REMARKS", string.Format("{0} %", value), value, 100);
                                            SetTaskbarProgressBar_Progress(value / 100d);
                                        }
                                        else
                                        {
                                            m_loggingForm.UpdateRunning(sRunning);
                                        }

                                        break;
                                }
                            }
                            break;
                        case "REMARKS read Completed":
                            m_loggingForm.SetStepOKAY_NextRUNNING("TELID_REMARKS", sSuccess, sRunning);
                            Tracer.WriteLine("Remarks successfully read");
                            break;
                        case "TELID read calibration block ":
                            m_TelidInfo.AddCalibrationBytes(e.Data.ToArray());
                            Tracer.WriteLine("Calibration read");
                            break;
                        case "TELID read initialization block (iID-L)":
                            m_TelidInfo.AddInitBytes(e.Data.ToArray());
                            Tracer.WriteLine("Initialization read");
                            break;
                        case "calibration/initialization read":
                            // Decides between success and the 'no calibration' text by whether any
                            // initialization or calibration bytes were stored.
                            if (m_TelidInfo.InitBytes.Count > 0 || m_TelidInfo.CalibrationBytes.Count > 0)
                            {
                                m_loggingForm.SetStepOKAY_NextRUNNING("TELID_CALIBRATION and/or INIT", sSuccess, sRunning);
                            }
                            else
                            {
                                m_loggingForm.SetStepOKAY_NextRUNNING("TELID_CALIBRATION and/or INIT", FindResource("strLF_NoCalib_Init").ToString(), sRunning);
                            }
                            break;
                        case "LOG read completed":
                            m_loggingForm.SetStepOKAY_NextRUNNING("TELID_LOG_DATA", FindResource("strLF_ReadLogComplete").ToString(), sRunning);
                            Tracer.WriteLine("Last Log block. TELID read successfull.");
                            break;
                        case "DISPOSE":
                            Tracer.Dispose();
                            break;
                        case "TELID300pro PassThrough Auto":

                            // Pass-through data is appended. When IsLastPassThrough reports the
                            // last chunk, SetModifyCommandPointer(1) is called. Progress example:
                            // 45 of 90 blocks gives 50.
                            m_logDataRead.AddRange(e.Data);

                            if (Hfpro_BlockFunctions.IsLastPassThrough(e.Data.ToArray()))
                            {
                                m_RFIDReader.SetModifyCommandPointer(1);
                            }

                            m_logBlockCounter++;
                            double aProgress = (m_logBlockCounter * 100) / m_TelidInfo.NumberOfDataBlocksToRead;

                            m_loggingForm.UpdateStepWithProgressBar("TELID_LOG_DATA", string.Format(FindResource("strLF_ReadLogStringFormat").ToString(), aProgress).PadRight(40), Convert.ToInt32(aProgress), 100);

                            SetTaskbarProgressBar_Progress(aProgress / 100);
                            break;
                        default:

                            // Log blocks are recognised by the "Read Block: 0x" prefix. A block
                            // that fails the check is logged with the number after the last "0x"
                            // in its name. Good blocks are appended in arrival order and update
                            // progress the same way as pass-through data.
                            if (e.OperationName.StartsWith("Read Block: 0x"))
                            {
                                if (m_TelidInfo.PerformBlockNumberCheck && !e.CompareOK)
                                {
                                    aFailed = true;
                                    m_loggingForm.UpdateRunning(string.Format(FindResource("strLF_WrongBlockStringFormat").ToString(), HEXString.FromByteArray(e.Data.GetRange(0, 2).ToArray())));
                                    
                                    switch(m_TelidInfo.TelidTechno)
                                    {
                                        case TelidTechnologyType.Hf001_v2:
                                        case TelidTechnologyType.Uhf:
                                            Tracer.WriteLine("Wrong block read. First bytes: " + HEXString.FromByteArray(e.Data.GetRange(0, 2).ToArray()));
                                            WrongBlockErrorLogger.LogError(m_TelidInfo.ProductName, HEXString.FromByteArray(e.Data.GetRange(0, 2).ToArray()), e.OperationName.Substring(e.OperationName.LastIndexOf("0x") + 2));
                                            break;
                                        case TelidTechnologyType.HfPro:
                                            Tracer.WriteLine("Wrong block read. First bytes: " + HEXString.FromByteArray(e.Data.GetRange(0, 4).ToArray()));
                                            WrongBlockErrorLogger.LogError(m_TelidInfo.ProductName, HEXString.FromByteArray(e.Data.GetRange(0, 4).ToArray()), e.OperationName.Substring(e.OperationName.LastIndexOf("0x") + 2));
                                            break;
                                    }
                                }
                                else
                                {
                                    m_logDataRead.AddRange(e.Data);
                                    m_logBlockCounter++;
                                    double aProgress2 = (m_logBlockCounter * 100) / m_TelidInfo.NumberOfDataBlocksToRead;
                                    m_loggingForm.UpdateStepWithProgressBar("TELID_LOG_DATA", string.Format(FindResource("strLF_ReadLogStringFormat").ToString(), aProgress2).PadRight(40), Convert.ToInt32(aProgress2), 100);

                                    SetTaskbarProgressBar_Progress(aProgress2 / 100);
                                }
                            }

                            if (e.OperationName.StartsWith("TELID UHF Write Transfer Block. Word: 0x"))
                            {
                                m_loggingForm.UpdateRunning("");
                            }

                            // This is the only place in this class where bytes are fed into
                            // m_NfcTlvDecoder.
                            if (e.OperationName.StartsWith("TELID.nfc Read NDEF Bytes. Page: 0x") && e.Data != null)
                            {
                                m_NfcTlvDecoder.AddReadBytes(e.Data.ToArray());
                            }
                            break;
                    }
                }
                else
                {
                    // Any non-OK result counts as a failure; the section below decides how to
                    // react.
                    aFailed = true;
                }

                if (aFailed)
                {
                    // When ReaderID.IsNot700Reader is false, a failure is followed by a fixed
                    // pause: 70 ms for Hf001_v1, 40 ms for Hf001_v2 and UHF, and none for other
                    // technologies.
                    if (!ReaderID.IsNot700Reader && m_TelidInfo != null)
                    {
                        switch (m_TelidInfo.TelidTechno)
                        {
                            case TelidTechnologyType.Hf001_v1:
                                Tracer.WriteLine("Waiting 70ms");
                                Thread.Sleep(70);
                                break;
                            case TelidTechnologyType.Hf001_v2:
                            case TelidTechnologyType.Uhf:
                                Tracer.WriteLine("Waiting 40ms");
                                Thread.Sleep(40);
                                break;
                        }
                    }

                    // The search gives up only when both limits are exceeded: more than 40 counted
                    // failures and more than 10 s since Start. It then cancels with an error and
                    // resets the counter.
                    if (Communication.Cmds.SearchFailCounter > 40)
                    {
                        if ((DateTime.Now - m_StartSearchTime).TotalSeconds > 10)
                        {
                            Tracer.WriteLine("TELID not found");
                            CancelComm(false);
                            Communication.Cmds.SearchFailCounter = 0;
                            return;
                        }
                    }

                    // Result 254 stops the read at once.
                    if (e.Result == 254)
                    {
                        m_loggingForm.SetOperationFailed(FindResource("strLF_Stopped").ToString());
                        Tracer.WriteLine("Cancelled because of error-> Comm completed");

                        CancelComm(false);
                        return;
                    }

                    // Errors from LED, display and pro close commands are ignored.
                    if (
                        e.OperationName == "switch LED"
                        || e.OperationName == "turn LED off"
                        || e.OperationName == "turn LED on"
                        || e.OperationName == "Set Display"
                        || e.OperationName == "Clear Display"
                        || e.OperationName == "TELID300pro CLOSE")
                    {
                        // Ignore Error
                    }
                    else if (e.OperationName == "Search for TELID"
                            || e.OperationName == "Search for TELID.nfc"
                            || e.OperationName == "Search for TELID300pro")
                    {
                        // For the HF, NFC and pro search steps: with scan-on-key, result 38 passes
                        // silently, 92 shows the waiting-for-trigger text and any other code
                        // counts as a failure. Without scan-on-key every failure counts, and all
                        // codes except 38 are shown.
                        if (ReaderID.IsScanOnlyOnKeyEnabled)
                        {
                            switch (e.Result)
                            {
                                case 38: break;
                                case 92:
                                    m_loggingForm.UpdateRunning(FindResource("strLF_WaitingForTriggerKey").ToString());
                                    break;
                                default:
                                    Communication.Cmds.SearchFailCounter++;
                                    break;
                            }
                        }
                        else
                        {
                            if (e.Result != 38)
                            {
                                m_loggingForm.UpdateRunning(string.Format(FindResource("strLF_OperationRunningErrorStringFormat").ToString(), e.Result));
                            }

                            Communication.Cmds.SearchFailCounter++;
                        }
                    }
                    else if (e.OperationName == "Search for TELID UHF")
                    {
                        // The UHF search treats results 84 and 86 the way the other searches treat
                        // 38.
                        if (ReaderID.IsScanOnlyOnKeyEnabled)
                        {
                            switch (e.Result)
                            {
                                case 84: break;
                                case 86: break;
                                case 92:
                                    m_loggingForm.UpdateRunning(FindResource("strLF_WaitingForTriggerKey").ToString());
                                    break;
                                default:
                                    Communication.Cmds.SearchFailCounter++;
                                    break;
                            }
                        }
                        else
                        {
                            if (e.Result != 84 && e.Result != 86)
                            {
                                m_loggingForm.UpdateRunning(string.Format(FindResource("strLF_OperationRunningErrorStringFormat").ToString(), e.Result));
                            }

                            Communication.Cmds.SearchFailCounter++;
                        }
                    }
                    else if (e.OperationName == "Write Block: TELID general")
                    {
                        // A failed general block write is shown with its code, but the read
                        // continues.
                        m_loggingForm.SetStepOKAY_NextRUNNING("TELID_WRITE_READER_ID", string.Format(FindResource("strLF_OperationFailedStringFormat").ToString(), e.Result), sRunning);
                        Tracer.WriteLine(string.Format("General block write failed. Error: {0}. Continue anyway", e.Result));
                    }
                    else if (e.OperationName == "Set TELID EEPROM Address")
                    {
                        // For T341_1024 and T343_1024 an address-set failure is not shown, and the
                        // row keeps its current state.
                        switch (m_TelidInfo.EnumType)
                        {
                            case SupportedTELIDConstants.SupportedTELID_Enum.T341_1024:
                            case SupportedTELIDConstants.SupportedTELID_Enum.T343_1024:
                                break;
                            default:
                                m_loggingForm.SetStepOKAY_NextRUNNING("TELID_EEPROM_ADDR_SET", string.Format(FindResource("strLF_OperationFailedStringFormat").ToString(), e.Result), sRunning);
                                break;
                        }
                    }
                    else if (e.OperationName == "TELID UHF Check data uploaded")
                    {
                        // The sixth 'Check data uploaded' failure since the last reset passes -2
                        // to SetModifyCommandPointer and resets the count. Start also resets the
                        // count.
                        Communication.UhfTransferCmds.DataNotUploadedCounter++;

                        if (Communication.UhfTransferCmds.DataNotUploadedCounter > 5)
                        {
                            m_RFIDReader.SetModifyCommandPointer(-2);
                            Communication.UhfTransferCmds.DataNotUploadedCounter = 0;
                        }
                    }
                    else if (e.OperationName.StartsWith("TELID UHF Write Transfer Block. Word: 0x"))
                    {
                        // A failed transfer block write sets SkipWriteCommands.
                        // IntControl_PreCommandExecute then nulls the following transfer commands
                        // and turns the next general block write into its failed marker.
                        Communication.Cmds.SkipWriteCommands = true;
                    }
                    else if (e.OperationName.StartsWith("Read Block: 0x"))
                    {
                        // On a failed log block, progress stays at the number of blocks received
                        // so far and is shown together with the error code.
                        double aProgress = (m_logBlockCounter * 100) / m_TelidInfo.NumberOfDataBlocksToRead;
                        m_loggingForm.UpdateStepWithProgressBar("TELID_LOG_DATA", string.Format(FindResource("strLF_ReadLogRunningErrorStringFormat").ToString(), aProgress, e.Result).PadRight(40), Convert.ToInt32(aProgress), 100);

                        SetTaskbarProgressBar_Progress(aProgress / 100);
                    }
                    else
                    {
                        m_loggingForm.UpdateRunning(string.Format(FindResource("strLF_OperationRunningErrorStringFormat").ToString(), e.Result));
                    }
                }
            }
            catch (Exception ex)
            {
                try
                {
                    m_loggingForm.SetOperationFailed(FindResource("strLF_EventHandlerException").ToString());
                }
                catch { }

                SetTaskbarProgressBar_Error();

                Tracer.WriteLine(ex.ToString());
                Tracer.WriteLine(ex.StackTrace);
            }
        }

        #endregion

        #region Convert/Save Thread

        /// <summary>
        /// Body of the convert thread. It subscribes to conversion progress and converts
        /// m_logDataRead. On success it calls DataConversionCompleted, which starts the save thread
        /// from this thread. A false result is labelled CANCEL when the user cancelled, and
        /// ThreadFailed reports it.
        /// </summary>
        public void ConverterThreadFunction()
        {
            try
            {
                TELIDLogging.ConvertingProgressEvent += new TELIDLogging.ConvertingEventHandler(TELIDLogging_ConvertingProgressEvent);

                Tracer.WriteLine("Starting converting");

                if (!ConvertData(m_logDataRead))
                {
                    if (m_cancelSave)
                    {
                        m_ThreadRunningName = "CANCEL";
                        Tracer.WriteLine("Convert cancelled");
                    }
                    else
                    {
                        Tracer.WriteLine("Error converting (false returned)");
                    }

                    ThreadFailed();
                    return;
                }

                DataConversionCompleted();
            }
            catch (Exception ex)
            {
                ThreadFailed();

                Tracer.WriteLine("Error converting (Exception)");
                Tracer.WriteLine(ex.ToString());
                Tracer.WriteLine(ex.StackTrace);
            }
        }

        //called by convert thread
        private bool ConvertData(List<byte> _dataToConvert)
        {
            // Converts the raw log bytes into dataset headers and stores them in m_headerList. For
            // T392nfc tags with shock bytes, the static T392nfc_ShockEvents list is refilled
            // first, and shock parse errors are ignored. It returns false on cancel (an
            // ArgumentNullException from GetValues is treated as cancel) or when the result is
            // empty.
            List<TELIDHeader> headerList1 = new List<TELIDHeader>();

            if (m_TelidInfo.EnumType == SupportedTELIDConstants.SupportedTELID_Enum.T392nfc 
                && m_shockEventBytes != null && m_shockEventBytes.Count > 0)
            {
                try
                {
                    if (TELIDLogging.T392nfc_ShockEvents != null)
                    {
                        TELIDLogging.T392nfc_ShockEvents.Clear();
                    }
                    else
                    {
                        TELIDLogging.T392nfc_ShockEvents = new List<TELIDHeader>();
                    }

                    TELIDLogging.T392nfc_ShockEvents.AddRange(new HfNfc_ShockEvent(m_shockEventBytes.ToArray()).GetEvents(ReaderID.ReaderIDInt));
                }
                catch { }
            }

            DateTime aStartTime = m_TelidInfo.TimeStart;
            if (m_TelidInfo.TelidTechno == TelidTechnologyType.Hf001_v1)
            {
                if (m_TelidInfo.Hfv1_BlockFEStatus.MemOffset > 0)
                {
                    // v1 log memory wraps around: the first MemOffset bytes are moved to the end.
                    // Example: A B C D E with MemOffset 2 becomes C D E A B. This changes the list
                    // passed in, which is m_logDataRead itself.
                    _dataToConvert.AddRange(_dataToConvert.GetRange(0, m_TelidInfo.Hfv1_BlockFEStatus.MemOffset));
                    _dataToConvert.RemoveRange(0, m_TelidInfo.Hfv1_BlockFEStatus.MemOffset);
                }

                // After a memory overrun, the start time is moved forward by MemOverrunSpan.
                if (m_TelidInfo.Hfv1_BlockFEStatus.MemOverrunSpan.TotalSeconds > 0)
                {
                    aStartTime = aStartTime.Add(m_TelidInfo.Hfv1_BlockFEStatus.MemOverrunSpan);
                }
            }

            Tracer.WriteLine("Starting \"getValues\"");

            try
            {
                headerList1.AddRange(TELIDLogging.GetValues(m_TelidInfo, m_UnitSettings.TemperatureUnit, m_UnitSettings.PressureUnit, _dataToConvert.ToArray(), aStartTime));
            }
            catch (ArgumentNullException)
            {
                Tracer.WriteLine("Operation cancelled or ArgumentNullException");

                m_ThreadRunningName = "CANCEL";

                return false;
            }

            if (headerList1.Count <= 0)
            {
                Tracer.WriteLine("Function returned empty");
                return false;
            }

            // m_headerList is replaced only after a non-empty result, so a failed conversion
            // leaves the previous list in place.
            if (m_headerList != null)
            {
                m_headerList.Clear();
            }
            else
            {
                m_headerList = new List<TELIDHeader>();
            }

            m_headerList.AddRange(headerList1);

            Tracer.WriteLine("Data converted and saved in List");

            return true;
        }

        private delegate void DelegateProgressInfo(object sender, ProgressEventArgs e);

        /// <summary>
        /// Raised by TELIDLogging during conversion. Progress from 0 to 100 goes to the SW_CONVERT
        /// row and, divided by 100, to the taskbar.
        /// </summary>
        private void TELIDLogging_ConvertingProgressEvent(object sender, ProgressEventArgs e)
        {
            try
            {
                m_loggingForm.UpdateStepWithProgressBar("SW_CONVERT", string.Format(FindResource("strLF_ConvertingStringFormat").ToString(),e.Progress), e.Progress, 100);
                SetTaskbarProgressBar_Progress(e.Progress / 100d);
            }
            catch (Exception ex)
            {
                Tracer.WriteLine("TELIDLogging_ConvertingProgressEvent");
                Tracer.WriteLine(ex.ToString());
                Tracer.WriteLine(ex.StackTrace);
            }
        }

        /// <summary>
        /// Counts measurements for the convert row: a header with values adds its value count, and
        /// a header without values adds 1. Example: headers with 10 and 5 values plus one empty
        /// header give 16. It then starts the save thread.
        /// </summary>
        private void DataConversionCompleted()
        {
            Tracer.WriteLine("DataConversionCompleted EventHandler");

            // Removing with a new delegate instance works, because delegates compare equal by
            // target and method.
            TELIDLogging.ConvertingProgressEvent -= new TELIDLogging.ConvertingEventHandler(TELIDLogging_ConvertingProgressEvent);

            int measurementsCount = 0;

            foreach (TELIDHeader aHeader in m_headerList)
            {
                if (aHeader.LoggedValues != null)
                {
                    measurementsCount += aHeader.LoggedValues.Count;
                }
                else
                {
                    measurementsCount += 1;
                }
            }

            m_loggingForm.SetStepOKAY_NextRUNNING("SW_CONVERT", string.Format(FindResource("strLF_ConvertedStringFormat").ToString(), measurementsCount), sRunning);
            Tracer.WriteLine(string.Format("Measurements converted: {0}", measurementsCount));

            Thread LoggingThread = new Thread(() => SaveThreadFunction()) { Name = "Save Thread" };
            m_ThreadRunningName = "Save Thread";

            try
            {
                Tracer.WriteLine("Starting Save Thread");
                LoggingThread.Start();
            }
            catch (Exception ex)
            {
                try
                {
                    m_loggingForm.SetOperationFailed(FindResource("strLF_ErrorConverting").ToString());
                }
                catch { }

                SetTaskbarProgressBar_Error();

                Tracer.WriteLine(ex.ToString());
                Tracer.WriteLine(ex.StackTrace);
            }
        }

        /// <summary>
        /// Body of the save thread. It always writes the XML file and writes the CSV when chosen.
        /// Success goes to SaveCompleted; failure goes to ThreadFailed, labelled CANCEL when the
        /// user cancelled.
        /// </summary>
        public void SaveThreadFunction()
        {
            try
            {
                Tracer.WriteLine("Starting saving");

                string aXMLPath;
                string aCSVFilename;

                if (!SaveFile(out aXMLPath, out aCSVFilename))
                {
                    if (m_cancelSave)
                    {
                        m_ThreadRunningName = "CANCEL";
                        Tracer.WriteLine("Saving cancelled");
                    }
                    else
                    {
                        Tracer.WriteLine("Error saving (false returned)");
                    }

                    ThreadFailed();
                    return;
                }

                SaveCompleted(aXMLPath, aCSVFilename);
            }
            catch (Exception ex)
            {
                ThreadFailed();

                Tracer.WriteLine("Error saving (Exception)");
                Tracer.WriteLine(ex.ToString());
                Tracer.WriteLine(ex.StackTrace);
            }
        }

        /// <summary>
        /// Writes the XML to the databank first, and that write must succeed. The CSV is written
        /// only when m_IsCSVSelected; its file name (empty otherwise) is returned for the final
        /// message. m_SaveFileTime is fixed here for both files.
        /// </summary>
        private bool SaveFile(out string _xmlFileAndPath, out string _csvFileName)
        {
            m_SaveFileTime = DateTime.Now;

            Tracer.WriteLine("Saving to XML Databank");

            if (!SaveXMLToDatabank(out _xmlFileAndPath))
            {
                Tracer.WriteLine("XML Save failed!");

                _csvFileName = "";
                return false;
            }

            if (m_IsCSVSelected)
            {
                Tracer.WriteLine("Saving to CSV");

                string aCsvSavedInFilename;

                if (SaveCSV(m_settings.SavePath, m_headerList, out aCsvSavedInFilename))
                {
                    _csvFileName = aCsvSavedInFilename;
                    return true;
                }
                else
                {
                    _csvFileName = "";
                    return false;
                }
            }
            else
            {
                _csvFileName = "";
                return true;
            }
        }

        #region Save XML

        /// <summary>
        /// Builds the databank record for this read and writes it as XML into a folder per tag
        /// under DatabankPath, named TELID_&lt;serial&gt; or TELID_&lt;serial&gt;_&lt;product&gt;.
        /// An earlier file of the same measurement is deleted first, so a re-read replaces it.
        /// Returns false when the user cancelled or the XML write fails. On success the post-read
        /// program gets the folder name as its argument.
        /// </summary>
        private bool SaveXMLToDatabank(out string _xmlFileAndPath)
        {
            string productCode = "";
            productCode = m_TelidInfo.ProductNumberString;

            if (!Folder.Exists(m_settings.DatabankPath))
            {
                Folder.Create(m_settings.DatabankPath);
            }

            string aDir;
            if (productCode.Equals(""))
            {
                aDir = "TELID_" + Convert.ToString(m_TelidInfo.SerialNumberString);
            }
            else
            {
                aDir = "TELID_" + Convert.ToString(m_TelidInfo.SerialNumberString) + "_" + productCode;
            }

            // DatabankPath is joined to the folder name by plain concatenation, so it has to end
            // with a separator.
            string aPath = m_settings.DatabankPath + aDir + "\\";

            if (!Folder.Exists(aPath))
            {
                Folder.Create(aPath);
            }
            Tracer.WriteLine("Folder exists or created: " + aPath);

            TELIDLogContents aTELIDLogContents = new TELIDLogContents();
            string aSeparator = CultureInfo.CurrentCulture.TextInfo.ListSeparator;

            // A configured CSV list separator overrides the culture's separator.
            if (!string.IsNullOrEmpty(m_settings.CsvSeparator_List)){ aSeparator = m_settings.CsvSeparator_List; }

            string aGeneralInfo = "";
            aGeneralInfo += FindResource("strCSV_SerNumber").ToString() + aSeparator + string.Format("{0}", m_TelidInfo.SerialNumberString) + "\n";
            aGeneralInfo += FindResource("strCSV_ProductCode").ToString() + aSeparator + string.Format("{0:X}", m_TelidInfo.PcText) + "\n";
            aGeneralInfo += FindResource("strCSV_VersionCode").ToString() + aSeparator + string.Format("{0:X}", m_TelidInfo.PvText) + "\n";
            aGeneralInfo += FindResource("strCSV_ReadTime").ToString() + aSeparator + m_SaveFileTime.ToString("yyyy-MM-dd HH:mm:ss") + "\n";
            aGeneralInfo += FindResource("strCSV_ReaderID").ToString() + aSeparator + ReaderID.ReaderIDInt + "\n";
            Tracer.WriteLine("General info saved into Variable");

            uint aNUM = 0;
            // For T322_BE, T382_LT, T382_TT, T521 and T_BAST the measurement number is the header
            // count. For all other types it is the sum of logged values, and headers without
            // values add nothing. Example: headers with 10 and 5 values give 15.
            switch (m_TelidInfo.EnumType)
            {
                case TELIDProtocol.SupportedTELIDConstants.SupportedTELID_Enum.T322_BE:
                case SupportedTELIDConstants.SupportedTELID_Enum.T382_LT:
                case SupportedTELIDConstants.SupportedTELID_Enum.T382_TT:
                case SupportedTELIDConstants.SupportedTELID_Enum.T521:
                case SupportedTELIDConstants.SupportedTELID_Enum.T_BAST:
                    aNUM = (uint)m_headerList.Count;
                    break;
                default:
                    foreach (var header in m_headerList)
                    {
                        if (header.LoggedValues != null)
                            aNUM += (uint)header.LoggedValues.Count;
                    }
                    break;
            }

            // The logger type is the product code prefixed by a fixed label, except for the
            // product "Tempin", which is kept as it is.
            if (productCode.Equals("Tempin")) aTELIDLogContents.T_LoggerType = productCode;
            else aTELIDLogContents.T_LoggerType = "TELID® " + productCode;

            aTELIDLogContents.T_NumMeas = aNUM.ToString();
            aTELIDLogContents.T_SerialNum = m_TelidInfo.SerialNumberString;
            aTELIDLogContents.T_TimeRead = m_SaveFileTime.ToString("yyyy-MM-dd HH:mm:ss");
            aTELIDLogContents.T_TimeProg = m_TelidInfo.TimeProgram.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss");
            aTELIDLogContents.T_TimeStart = m_TelidInfo.TimeStart.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss");
            // The stop time is written only for years 1901 to 2098; otherwise T_TimeStop is left
            // unset.
            if (m_TelidInfo.TimeStop.Year > 1900 && m_TelidInfo.TimeStop.Year < 2099)
            {
                aTELIDLogContents.T_TimeStop = m_TelidInfo.TimeStop.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss");
            }

            aTELIDLogContents.T_CompressBand = m_TelidInfo.CompressSpan;
            aTELIDLogContents.T_SampleTime = m_TelidInfo.SampleTime.ToString();

            switch (m_TelidInfo.TelidTechno)
            {
                case TelidTechnologyType.Hf001_v1:
                    aTELIDLogContents.T_BatStatus = m_TelidInfo.Hfv1_BlockFEStatus.BatteryState.ToString();
                    break;
                case TelidTechnologyType.Hf001_v2:
                case TelidTechnologyType.Uhf:
                    aTELIDLogContents.T_BatStatus = m_TelidInfo.Hfv2_Block5Status.BatteryState.ToString();
                    break;
                case TelidTechnologyType.Nfc:
                    aTELIDLogContents.T_BatStatus = m_TelidInfo.Hfnfc_Status.GetBatteryState().ToString();
                    break;
                case TelidTechnologyType.HfPro:
                    aTELIDLogContents.T_BatStatus = m_TelidInfo.Hfpro_NdefStatus.BatteryState.ToString();
                    break;
                default:
                    aTELIDLogContents.T_BatStatus = BatteryState.UNKNOWN.ToString();
                    break;
            }

            Tracer.WriteLine("Saved parameters needed by Report App");

            aTELIDLogContents.ReaderID = ReaderID.ReaderIDInt;
            aTELIDLogContents.TELIDGeneralInfo = aGeneralInfo;
            aTELIDLogContents.ProgramParams = StringHelper.GetProgramStringInfos(m_TelidInfo);
            aTELIDLogContents.SensorParams = StringHelper.GetSensorStringInfos(m_TelidInfo);
            // With T343 initial data, the remarks become "MNR: <mnr> / Notes: <remarks>", or " /
            // Notes: <remarks>" when there is no MNR.
            if (m_TelidInfo.T343_02_Initial != null)
            {
                aTELIDLogContents.Remarks = "";
                if (!string.IsNullOrEmpty(m_TelidInfo.T343_02_Initial.MnrString))
                {
                    aTELIDLogContents.Remarks += "MNR: " + m_TelidInfo.T343_02_Initial.MnrString;
                }
                aTELIDLogContents.Remarks += " / Notes: ";
                aTELIDLogContents.Remarks += m_TelidInfo.RemarksText;
            }
            else
            {
                aTELIDLogContents.Remarks = m_TelidInfo.RemarksText;
            }

            Tracer.WriteLine("Parameters saved into Variable");

            aTELIDLogContents.Headers = m_headerList;
            Tracer.WriteLine("Logged info saved into Variable");

            // The file name is TELID_<serial>_<start>.<count>.xml_new. Stripping the last two dot
            // parts gives the prefix before the count, and lastIndexOfPoint then holds the prefix
            // length. Example: saving "TELID_7_T.40.xml_new" gives the prefix "TELID_7_T" with
            // length 9.
            string aFilename = "TELID_" + m_TelidInfo.SerialNumberString + "_" + m_TelidInfo.TimeStart.ToLocalTime().ToString("yyyy_MM_dd__HH_mm_ss") + "." + aNUM + ".xml_new";

            int lastIndexOfPoint = aFilename.LastIndexOf(".");
            string NotLastFilenameString = aFilename.Substring(0, lastIndexOfPoint);
            lastIndexOfPoint = NotLastFilenameString.LastIndexOf(".");
            NotLastFilenameString = NotLastFilenameString.Substring(0, lastIndexOfPoint);

            List<string> aFilesInPath = caltatra.DevTools.File.GetFileNames(aPath, false);
            Tracer.WriteLine("Search for previous saved file of this measurement");
            // Each file in the folder first loses its last extension. If the rest is shorter than
            // the prefix, the file counts as an old format and is deleted. Otherwise, if its
            // leading characters equal the prefix, it is deleted and the loop stops. Example:
            // "TELID_7_T.35.xml_new" becomes "TELID_7_T.35"; its first 9 characters match, so it
            // is deleted.
            foreach (string file in aFilesInPath)
            {
                int lastIndexOfPoint2 = file.LastIndexOf(".");
                string NotLastFilenameString2 = file.Substring(0, lastIndexOfPoint2);

                if (NotLastFilenameString2.Length < lastIndexOfPoint)
                {
                    try
                    {
                        System.IO.File.Delete(aPath + file);
                        Tracer.WriteLine("OldFormatFile " + file + " deleted");
                        continue;
                    }
                    catch (Exception ex)
                    {
                        Tracer.WriteLine(ex.ToString());
                        Tracer.WriteLine(ex.StackTrace);
                        continue;
                    }
                }

                if (NotLastFilenameString.CompareTo(NotLastFilenameString2.Substring(0, lastIndexOfPoint)) == 0)
                {
                    try
                    {
                        System.IO.File.Delete(aPath + file);
                        Tracer.WriteLine("File " + file + " deleted");
                        break;
                    }
                    catch (Exception ex)
                    {
                        Tracer.WriteLine(ex.ToString());
                        Tracer.WriteLine(ex.StackTrace);
                        break;
                    }
                }
            }

            // A cancel detected here ends the save before the XML file is written.
            if (m_cancelSave)
            {
                _xmlFileAndPath = "";
                return false;
            }

            Tracer.WriteLine("FileName: " + aFilename);

            _xmlFileAndPath = aPath + aFilename;

            Tracer.WriteLine("FilePath+Name: " + _xmlFileAndPath);

            string errorstring = "";

            // SaveToXML returns false along with an error string. The user sees a message, and the
            // error text goes to the trace.
            if (!XML.SaveToXML<TELIDLogContents>(aPath + aFilename, aTELIDLogContents, true, out errorstring))
            {
                Dispatcher.Invoke(
                    new Action(() =>
                    {
                        MessageBox.Show(this,
                             "Database file could not be saved");
                    })
                );

                Tracer.WriteLine("XML file not saved");
                Tracer.WriteLine("XML save error: " + errorstring);
                return false;
            }

            Tracer.WriteLine("XML file saved: " + aPath + aFilename);

            // The post-read program receives the quoted tag folder name, for example "TELID_7_X",
            // as its argument.
            if (m_PostReadProcess != null)
            {
                m_PostReadProcess.StartInfo.Arguments = string.Format("\"{0}\"", aDir);
            }

            return true;
        }

        #endregion

        #region Save CSV
        /// <summary>
        /// Returns _count tab characters; for example, 3 gives three tabs. A count of 0 or less
        /// gives an empty string.
        /// </summary>
        private static string GetIntents(int _count)
        {
            string result = "";
            while (result.Length < _count)
            {
                result += "\t";
            }
            return result;
        }

        /// <summary>
        /// Writes the CSV export. It asks for the target file on the UI thread, then writes general
        /// info, parameters, remarks, a column header and one line per measurement. Compressed
        /// formats expand into one line per repeated sample. Returns false when the dialog is
        /// cancelled or when m_cancelSave is set during the write.
        /// </summary>
        private bool SaveCSV(string _path, List<TELIDHeader> _headers, out string _filename)
        {
            try
            {
                LanguageSettings ls = LanguageSettings.Load();
                // The save thread takes the language setting's culture, so the culture-based
                // separators and number formats below follow it. A failed load keeps the thread's
                // current culture.
                Thread.CurrentThread.CurrentCulture = CultureInfo.CreateSpecificCulture(ls.Language);
            }
            catch
            {
            }

            if (!Folder.Exists(_path))
            {
                Folder.Create(_path);
            }

            Tracer.WriteLine("Path exists or created");

            string selectedFileName = "TELID_" + m_TelidInfo.SerialNumberString + "_" + m_SaveFileTime.ToString("yyyy_MM_dd__HH_mm_ss") + ".csv";

            // The taskbar shows paused while the dialog waits for the user.
            SetTaskbarProgressBar_Paused();

            // The dialog runs synchronously on the UI thread through Dispatcher.Invoke. The lambda
            // writes _path, selectedFileName and m_cancelSave back for this thread.
            this.Dispatcher.Invoke(new Action(() =>
                {
                    Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog();
                    saveFileDialog.Filter = "CSV |*.csv";

                    if (!Folder.Exists(_path))
                    {
                        // If the folder does not exist, the dialog starts in the Personal special
                        // folder.
                        _path = Folder.SpecialFolders.Personal;
                    }

                    saveFileDialog.InitialDirectory = _path;
                    saveFileDialog.FileName = selectedFileName;

                    if (!saveFileDialog.ShowDialog(this).Value)
                    {
                        m_cancelSave = true;
                        return;
                    }
                    else
                    {
                        // The folder is the full name up to the first occurrence of the bare file
                        // name. Example: "D:\out\a.csv" with "a.csv" gives "D:\out\", which also
                        // becomes the saved default path.
                        int index = saveFileDialog.FileName.IndexOf(saveFileDialog.SafeFileName);
                        
                        m_settings.SavePath = saveFileDialog.FileName.Substring(0, index);
                        
                        _path = m_settings.SavePath;
                        selectedFileName = saveFileDialog.SafeFileName;
                    }
                }));

            _filename = selectedFileName;

            if (m_cancelSave)
            {
                return false;
            }

            // FileMode.Create replaces an existing file, and AutoFlush writes each line out at
            // once.
            using (StreamWriter sw = new StreamWriter(System.IO.File.Open(_path + _filename, FileMode.Create), Encoding.UTF8))
            {
                sw.AutoFlush = true;

                Tracer.WriteLine("StreamWriter initialized: " + _path + _filename);

                string actualCsvSeparator = CultureInfo.CurrentCulture.TextInfo.ListSeparator;
                if (!string.IsNullOrEmpty(m_settings.CsvSeparator_List))
                {
                    actualCsvSeparator = m_settings.CsvSeparator_List;
                }

                // The decimal separator comes from the culture unless one is configured. It also
                // joins seconds and milliseconds in the time stamps below.
                string actualCsvDecimalSeparator = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
                if (!string.IsNullOrEmpty(m_settings.CsvSeparator_Decimal))
                {
                    actualCsvDecimalSeparator = m_settings.CsvSeparator_Decimal;
                }

                string aGeneralInfo = "";
                aGeneralInfo += FindResource("strCSV_SerNumber").ToString() + actualCsvSeparator + StringHelper.GetCsvFieldText(m_TelidInfo.SerialNumberString,actualCsvSeparator) + "\n";
                aGeneralInfo += FindResource("strCSV_ProductNumber").ToString() + actualCsvSeparator + StringHelper.GetCsvFieldText(string.Format("{0}", m_TelidInfo.ProductNumberString), actualCsvSeparator) + "\n"; // PROD. NUMBER
                aGeneralInfo += actualCsvSeparator + FindResource("strCSV_ProductCode").ToString() + actualCsvSeparator + StringHelper.GetCsvFieldText(string.Format("{0}", m_TelidInfo.PcText), actualCsvSeparator) + "\n";
                aGeneralInfo += actualCsvSeparator + FindResource("strCSV_VersionCode").ToString() + actualCsvSeparator + StringHelper.GetCsvFieldText(string.Format("{0}", m_TelidInfo.PvText), actualCsvSeparator) + "\n";
                aGeneralInfo += FindResource("strCSV_ReadTime").ToString() + actualCsvSeparator + StringHelper.GetCsvFieldText(m_SaveFileTime.ToString("yyyy-MM-dd HH:mm:ss"), actualCsvSeparator) + "\n";
                aGeneralInfo += FindResource("strCSV_ReaderID").ToString() + actualCsvSeparator + ReaderID.ReaderIDInt + "\n";

                sw.WriteLine(StringHelper.GetCsvFieldText(FindResource("strCSV_GeneralInfo").ToString()+":",actualCsvSeparator));
                sw.WriteLine(aGeneralInfo);
                Tracer.WriteLine("General info written");

                sw.WriteLine(StringHelper.GetCsvFieldText(FindResource("strCSV_GeneralParameters").ToString() + ":", actualCsvSeparator));
                sw.WriteLine(StringHelper.GetGeneralCsvString(m_TelidInfo, actualCsvSeparator));
                sw.WriteLine(StringHelper.GetProgramCsvString(m_TelidInfo, actualCsvSeparator));

                sw.WriteLine(StringHelper.GetCsvFieldText(FindResource("strCSV_SensorParameters").ToString() + ":", actualCsvSeparator));
                sw.WriteLine(StringHelper.GetSensorCsvString(m_TelidInfo, actualCsvSeparator));

                Tracer.WriteLine("TELID parameters written");

                if (m_TelidInfo.T343_02_Initial != null && !string.IsNullOrEmpty(m_TelidInfo.T343_02_Initial.MnrString))
                {
                    sw.WriteLine("MNR" + actualCsvSeparator + StringHelper.GetCsvFieldText(m_TelidInfo.T343_02_Initial.MnrString, actualCsvSeparator));
                    Tracer.WriteLine("MNR string written");
                }

                sw.WriteLine(StringHelper.GetCsvFieldText(FindResource("strCSV_Remarks").ToString() + ":", actualCsvSeparator));
                sw.WriteLine(StringHelper.GetCsvFieldText(m_TelidInfo.RemarksText, actualCsvSeparator));
                sw.WriteLine("\n\n");
                Tracer.WriteLine("TELID remarks written");

                // The column count comes from the header with the most measurements per dataset. A
                // value of 0 means event-only data, which gets a single event column.
                int NumberValuesProMeasurement = GetNumValuesProMeas(_headers);

                string aLogHeaderString = FindResource("strCSV_HeaderDataset").ToString() + actualCsvSeparator + FindResource("strCSV_HeaderTimestamp").ToString();

                if (NumberValuesProMeasurement > 0)
                {
                    foreach (TELIDHeader aHeader in _headers)
                    {
                        // The first header with that maximum and a DataFormat up to 0xFE defines
                        // the value columns. For compressed formats 0xA6, 0xA7, 0xA8, 0xAC, 0xAE,
                        // 0xAF and 0xB0, the last entry of Values is a repeat count, not a column,
                        // and a compress-band column follows the first value/unit pair. Example: 3
                        // entries give Value0, Unit0, band, Value1, Unit1.
                        if (aHeader.MeasurementsProDataset == NumberValuesProMeasurement && aHeader.DataFormat <= 0xFE)
                        {
                            switch (aHeader.DataFormat)
                            {
                                case 0xA6:
                                case 0xA7:
                                case 0xA8:
                                case 0xAC:
                                case 0xAE:
                                case 0xAF:
                                case 0xB0:
                                    for (int i = 0; i < aHeader.LoggedValues[0].Values.Count - 1; i++)
                                    {
                                        aLogHeaderString += actualCsvSeparator + StringHelper.GetCsvFieldText(FindResource("strCSV_HeaderValue").ToString() + i.ToString(), actualCsvSeparator) + actualCsvSeparator + StringHelper.GetCsvFieldText(FindResource("strCSV_HeaderUnit").ToString() + i.ToString(), actualCsvSeparator);
                                        if (i == 0)
                                        {
                                            aLogHeaderString += actualCsvSeparator + StringHelper.GetCsvFieldText(FindResource("strCSV_HeaderCompressBand").ToString(), actualCsvSeparator);
                                        }
                                    }
                                    break;
                                default:
                                    for (int i = 0; i < aHeader.LoggedValues[0].Values.Count; i++)
                                    {
                                        aLogHeaderString += actualCsvSeparator + StringHelper.GetCsvFieldText(FindResource("strCSV_HeaderValue").ToString() + i.ToString(), actualCsvSeparator) + actualCsvSeparator + StringHelper.GetCsvFieldText(FindResource("strCSV_HeaderUnit").ToString() + i.ToString(), actualCsvSeparator);
                                    }
                                    break;
                            }

                            break;
                        }
                    }
                }
                else
                {
                    aLogHeaderString += actualCsvSeparator + StringHelper.GetCsvFieldText(FindResource("strCSV_HeaderEvent").ToString(), actualCsvSeparator);
                }

                // Every header line ends with status, battery and reader ID columns, matching the
                // last three cells of each data line.
                aLogHeaderString += actualCsvSeparator + StringHelper.GetCsvFieldText(FindResource("strCSV_HeaderStatus").ToString(),actualCsvSeparator) +
                actualCsvSeparator+StringHelper.GetCsvFieldText(FindResource("strCSV_HeaderBattery").ToString(),actualCsvSeparator) + actualCsvSeparator +
                StringHelper.GetCsvFieldText(FindResource("strCSV_ReaderID").ToString(), actualCsvSeparator);

                sw.WriteLine(aLogHeaderString);

                Tracer.WriteLine("Log header written");

                string aLogLineString = "";

                foreach (TELIDHeader aHeader in _headers)
                {
                    // Cancel is checked for each header and, for compressed data, for each
                    // expanded line, and it returns false.
                    if (m_cancelSave) return false;

                    if (aHeader.LoggedValues != null)
                    {
                        switch (aHeader.DataFormat)
                        {
                            case 0xA6:
                            case 0xA7:
                            case 0xA8:
                            case 0xAC:
                            case 0xAE:
                            case 0xAF:
                            case 0xB0:

                                // Compressed dataset: only LoggedValues[0] is used. Its line holds
                                // every pair except the last entry, with "±0" after the first
                                // pair. A value equal to Double.MaxValue leaves its cell empty.
                                TELIDValue aValue = aHeader.LoggedValues[0];

                                aLogLineString = string.Format("{0}", aHeader.DatasetNumber) + actualCsvSeparator + StringHelper.GetCsvFieldText(aValue.LogTime.ToLocalTime().ToString(m_settings.CsvDate_StrFormat + m_settings.CsvSeparator_Date_Time + m_settings.CsvTime_StrFormat + actualCsvDecimalSeparator + m_settings.CsvMillis_StrFormat), actualCsvSeparator);

                                for (int j = 0; j < aValue.Values.Count - 1; j++)
                                {
                                    if (aValue.Values[j].value == Double.MaxValue)
                                    {
                                            aLogLineString += actualCsvSeparator;
                                    }
                                    else
                                    {
                                        aLogLineString += actualCsvSeparator + ValueStrConvert.GetValueStrForCsv(aValue.Values[j].value, actualCsvDecimalSeparator, actualCsvSeparator);
                                    }

                                    aLogLineString += actualCsvSeparator + StringHelper.GetCsvFieldText(aValue.Values[j].unit, actualCsvSeparator);

                                    if (j == 0)
                                    {
                                        aLogLineString += actualCsvSeparator + StringHelper.GetCsvFieldText("±0",actualCsvSeparator);
                                    }
                                }

                                aLogLineString += actualCsvSeparator + aHeader.Status.ToString();
                                aLogLineString += actualCsvSeparator + aHeader.BatteryStatus.ToString();
                                aLogLineString += actualCsvSeparator + aHeader.ReaderID.ToString();

                                sw.WriteLine(aLogLineString);

                                TimeSpan aSampleTime = m_TelidInfo.SampleTime;

                                // The last entry gives the number of lines for this sample.
                                // Example: a value of 3 adds lines for i = 1 and 2, at LogTime
                                // plus 1× and 2× SampleTime. Each holds only the first value with
                                // "±CompressSpan", and empty pairs for the others.
                                for (int i = 1; i < aValue.Values[aValue.Values.Count - 1].value; i++)
                                {
                                    if (m_cancelSave) return false;

                                    aLogLineString = string.Format("{0}", aHeader.DatasetNumber) + actualCsvSeparator + StringHelper.GetCsvFieldText(aValue.LogTime.Add(aSampleTime).ToLocalTime().ToString(m_settings.CsvDate_StrFormat + m_settings.CsvSeparator_Date_Time + m_settings.CsvTime_StrFormat + actualCsvDecimalSeparator + m_settings.CsvMillis_StrFormat), actualCsvSeparator);
                                    if (aValue.Values[0].value == Double.MaxValue)
                                    {
                                        aLogLineString += actualCsvSeparator;
                                    }
                                    else
                                    {
                                        aLogLineString += actualCsvSeparator +ValueStrConvert.GetValueStrForCsv(aValue.Values[0].value, actualCsvDecimalSeparator, actualCsvSeparator);
                                    }

                                    aLogLineString += actualCsvSeparator + StringHelper.GetCsvFieldText(aValue.Values[0].unit, actualCsvSeparator) +
                                        actualCsvSeparator + StringHelper.GetCsvFieldText("±" + m_TelidInfo.CompressSpan.ToString(),actualCsvSeparator);

                                    
                                    for (int j = 1; j < aValue.Values.Count - 1; j++)
                                    {
                                        aLogLineString += actualCsvSeparator + actualCsvSeparator;
                                    }

                                    aLogLineString += actualCsvSeparator+ aHeader.Status.ToString();
                                    aLogLineString += actualCsvSeparator + aHeader.BatteryStatus.ToString();
                                    aLogLineString += actualCsvSeparator + aHeader.ReaderID.ToString();

                                    sw.WriteLine(aLogLineString);

                                    aSampleTime = aSampleTime.Add(m_TelidInfo.SampleTime);
                                }

                                break;
                            default:

                                // Other formats write one line per logged value, with every
                                // value/unit pair.
                                foreach (var aFullValue in aHeader.LoggedValues)
                                {
                                    if (m_cancelSave) return false;

                                    aLogLineString = string.Format("{0}", aHeader.DatasetNumber) + actualCsvSeparator + StringHelper.GetCsvFieldText(aFullValue.LogTime.ToLocalTime().ToString(m_settings.CsvDate_StrFormat + m_settings.CsvSeparator_Date_Time + m_settings.CsvTime_StrFormat + actualCsvDecimalSeparator + m_settings.CsvMillis_StrFormat), actualCsvSeparator);

                                    foreach (var aSingleValue in aFullValue.Values)
                                    {
                                        if (aSingleValue.value == Double.MaxValue)
                                        {
                                            aLogLineString += actualCsvSeparator;
                                        }
                                        else
                                        {
                                            aLogLineString += actualCsvSeparator + ValueStrConvert.GetValueStrForCsv(aSingleValue.value, actualCsvDecimalSeparator, actualCsvSeparator);
                                        }

                                        aLogLineString += actualCsvSeparator + StringHelper.GetCsvFieldText(aSingleValue.unit, actualCsvSeparator);
                                    }

                                    aLogLineString += actualCsvSeparator+ aHeader.Status.ToString();
                                    aLogLineString += actualCsvSeparator + aHeader.BatteryStatus.ToString();
                                    aLogLineString += actualCsvSeparator + aHeader.ReaderID.ToString();

                                    sw.WriteLine(aLogLineString);
                                }
                                break;
                        }
                    }
                    else
                    {
                        // A header without values writes "-" placeholders: one value/unit slot per
                        // measurement, or a single cell for events, then status, battery and
                        // reader ID.
                        aLogLineString = string.Format("{0}", aHeader.DatasetNumber) + actualCsvSeparator + StringHelper.GetCsvFieldText(aHeader.Time.ToLocalTime().ToString(m_settings.CsvDate_StrFormat + m_settings.CsvSeparator_Date_Time + m_settings.CsvTime_StrFormat + actualCsvDecimalSeparator + m_settings.CsvMillis_StrFormat), actualCsvSeparator);


                        if (aHeader.MeasurementsProDataset > 0)
                        {
                            for (int i = 0; i < aHeader.MeasurementsProDataset; i++)
                            {
                                aLogLineString += actualCsvSeparator + StringHelper.GetCsvFieldText("-",actualCsvSeparator) + actualCsvSeparator;
                            }
                        }
                        else
                        {
                            aLogLineString += actualCsvSeparator + StringHelper.GetCsvFieldText("-",actualCsvSeparator);
                        }

                        aLogLineString += actualCsvSeparator+ aHeader.Status.ToString();
                        aLogLineString += actualCsvSeparator + aHeader.BatteryStatus.ToString();
                        aLogLineString += actualCsvSeparator + aHeader.ReaderID.ToString();

                        sw.WriteLine(aLogLineString);
                    }

                Tracer.WriteLine(String.Format("Dataset {0} written", aHeader.DatasetNumber));
                }

                sw.Close();
            }

            Tracer.WriteLine("File write completed. StreamWriter closed.");

            return true;
        }

        /// <summary>
        /// Largest MeasurementsProDataset over all headers. Returns 0 for an empty list or when
        /// every value is 0 or less.
        /// </summary>
        private int GetNumValuesProMeas(List<TELIDHeader> _headers)
        {
            int retMax = 0;
            foreach (TELIDHeader aHeader in _headers)
            {
                if (aHeader.MeasurementsProDataset > retMax)
                {
                    retMax = aHeader.MeasurementsProDataset;
                }
            }
            return retMax;
        }
        #endregion

        /// <summary>
        /// Final step on the save thread. It marks the save row with the CSV name or the databank
        /// text, shows where the CSV went, sets the taskbar to complete, starts the post-read
        /// program and then resets the UI.
        /// </summary>
        private void SaveCompleted(string _xmlFileAndPath, string _csvFileName)
        {
            Tracer.WriteLine("SaveCompleted EventHandler");

            if (_csvFileName != "")
            {
                m_loggingForm.SetStepOKAY_NextRUNNING("SW_SAVE", string.Format(FindResource("strLF_FileSavedStringFormat").ToString(), _csvFileName), "");

                Dispatcher.Invoke(
                    new Action(() =>
                    {
                        MessageBox.Show(this,
                         string.Format(FindResource("strMessageBox_FileSavedInStringFormat").ToString(), _csvFileName, m_settings.SavePath),
                         FindResource("strMessageBox_FileSavedInCaption").ToString(),
                         MessageBoxButton.OK,
                         MessageBoxImage.Information);
                    })
                );

                Tracer.WriteLine(string.Format("File: {0} saved in {1}", _csvFileName, m_settings.SavePath));
            }
            else
            {
                m_loggingForm.SetStepOKAY_NextRUNNING("SW_SAVE", FindResource("strLF_FileSaved").ToString(), "");
                Tracer.WriteLine("Only in database saved");
            }

            SetTaskbarProgressBar_Completed();

            try
            {
                // In the program's file name or working directory, "%csv%" becomes SavePath plus
                // the CSV name, and "%db%" becomes the full XML path. An empty CSV name leaves
                // SavePath alone. A start failure is only traced.
                if (m_PostReadProcess != null)
                {
                    if (m_PostReadProcess.StartInfo.FileName.Contains("%csv%"))
                    {
                        m_PostReadProcess.StartInfo.FileName = m_PostReadProcess.StartInfo.FileName.Replace("%csv%", m_settings.SavePath + _csvFileName);
                    }
                    if (m_PostReadProcess.StartInfo.WorkingDirectory.Contains("%csv%"))
                    {
                        m_PostReadProcess.StartInfo.WorkingDirectory = m_PostReadProcess.StartInfo.WorkingDirectory.Replace("%csv%", m_settings.SavePath + _csvFileName);
                    }

                    if (m_PostReadProcess.StartInfo.FileName.Contains("%db%"))
                    {
                        m_PostReadProcess.StartInfo.FileName = m_PostReadProcess.StartInfo.FileName.Replace("%db%", _xmlFileAndPath);
                    }
                    if (m_PostReadProcess.StartInfo.WorkingDirectory.Contains("%db%"))
                    {
                        m_PostReadProcess.StartInfo.WorkingDirectory = m_PostReadProcess.StartInfo.WorkingDirectory.Replace("%db%", _xmlFileAndPath);
                    }

                    m_PostReadProcess.Start();
                }
            }
            catch (Exception ex)
            {
                Tracer.WriteLine(ex.ToString());
                Tracer.WriteLine(ex.StackTrace);
            }

            ResetUI();
        }
        #endregion

        #region Functions

        /// <summary>
        /// Puts the Start button back to 'Read' in blue and re-enables the format and post-read
        /// groups. Button_StartRead_Click tests this button text to tell Start from Cancel.
        /// </summary>
        private void ResetUI()
        {
            Dispatcher.Invoke(
                new Action(() =>
                {
                    label_ButtonStart.Text = FindResource("Button_Read").ToString();
                    label_ButtonStart.Foreground = System.Windows.Media.Brushes.DodgerBlue;
                    groupBox_Format.IsEnabled = true;
                    groupBox_PostReadExecute.IsEnabled = true;
                })
            );
        }

        /// <summary>
        /// Queues antenna and LED off, followed by CANCELLED_USER or CANCELLED_ERROR. That marker's
        /// result shows the stop reason and resets the UI, so cancelling finishes only after the
        /// power-down commands.
        /// </summary>
        private void CancelComm(bool _userInput)
        {
            List<Command> cmds = new List<Command>();
            cmds.AddRange(Communication.Cmds.Get_ReaderTurnOffAntennaAndLED(m_RFIDReader));

            if (_userInput)
            {
                cmds.Add(new Command("CANCELLED_USER"));
            }
            else
            {
                cmds.Add(new Command("CANCELLED_ERROR"));
            }

            m_RFIDReader.StartSendingCommands(cmds);
        }

        /// <summary>
        /// Acts as Start or Cancel depending on the button text. Cancel queues the user cancel and
        /// sets the flags the convert and save threads poll. Start resets the workflow rows, opens
        /// the port and communication thread if needed, sets up the post-read program, clears the
        /// log buffer, queues reader detection and search, and then turns the button into Cancel.
        /// </summary>
        private void Button_StartRead_Click(object sender, RoutedEventArgs e)
        {
            // The search counter, the UHF transfer counter and the skip flag are reset on every
            // click, before the cancel check.
            Communication.Cmds.SearchFailCounter = 0;
            Communication.Cmds.SkipWriteCommands = false;
            Communication.UhfTransferCmds.DataNotUploadedCounter = 0;

            if (label_ButtonStart.Text.IndexOf(FindResource("Button_Cancel").ToString()) != -1)
            {
                Tracer.WriteLine("Cancel pressed");

                CancelComm(true);
                // Both flags are polled by the worker threads; CancelComm handles a read that is
                // still talking to the tag.
                m_cancelSave = true;
                TELIDLogging.StopConverting = true;

                Tracer.WriteLine("Set cancel variables: Stop Save and Convert threads");

                return;
            }

            Tracer.WriteLine("Start read pressed");

            if (m_loggingForm != null)
            {
                m_loggingForm.ClearControls();
            }
            else
            {
                m_loggingForm = new WorkFlowWindow();

                m_loggingForm.Owner = this;
                SetLoggingWindowLocation(m_loggingForm);
                m_loggingForm.Show();

                Tracer.WriteLine("WorkFlowWindow showed");
            }

            SetTaskbarProgressBar_None();

            m_cancelSave = false;
            TELIDLogging.StopConverting = false;

            Tracer.WriteLine("Reset cancell variables");

            // The format is reset to Databank and then overridden by CSV or XML when one is
            // chosen.
            m_settings.OutputFileFormat = "Databank";

            m_IsCSVSelected = (bool)this.radioButton_CSV.IsChecked;
            m_IsXMLSelected = (bool)this.radioButton_XML.IsChecked;

            Tracer.WriteLine(string.Format("Output Format selected: CSV: {0}, XML: {1}", m_IsCSVSelected, m_IsXMLSelected));

            if (m_IsCSVSelected)
            {
                m_settings.OutputFileFormat = "CSV";
            }
            if (m_IsXMLSelected)
            {
                m_settings.OutputFileFormat = "XML";
            }

            Tracer.WriteLine(string.Format("Selected Output path: {0}", m_settings.SavePath));

            m_loggingForm.AddControl("OPEN_PORT", FindResource("strLF_DescriptionOpenPort").ToString(), WorkFlowControl.OperationStates.RUNNING, FindResource("strLF_OpeningPort").ToString(), false);
            m_loggingForm.AddControl("READER_CHECK", FindResource("strLF_DescriptionCheckReader").ToString(), WorkFlowControl.OperationStates.WAITING, sWaiting, false);
            m_loggingForm.AddControl("TELID_SEARCH", FindResource("strLF_DescriptionTELIDSearch").ToString(), WorkFlowControl.OperationStates.WAITING, sWaiting, false);
            m_loggingForm.AddControl("TELID_PRODUCT_INFO", FindResource("strLF_DescriptionSearchingPC").ToString(), WorkFlowControl.OperationStates.WAITING, sWaiting, false);

            // A failed port open shows a message, marks the row failed and returns with the button
            // still showing Read.
            if (!m_RFIDReader.IsOpen)
            {
                if (!m_RFIDReader.OpenPort())
                {
                    SetTaskbarProgressBar_Error();

                    MessageBox.Show(FindResource("strLF_OpenFailed").ToString());

                    m_loggingForm.SetOperationFailed(FindResource("strLF_OpenFailed").ToString());

                    Tracer.WriteLine("Error opening port");
                    return;
                }

                Tracer.WriteLine("Port opened");
            }

            if (!m_RFIDReader.IsThreadRunning)
            {
                m_RFIDReader.StartCommunicationThread(false);
                Tracer.WriteLine("InterfaceControl Communication Thread started");
                Tracer.WriteLine(string.Format("AutoOff set: {0}", m_RFIDReader.SetAutoOffBeforeStart));
            }

            m_loggingForm.SetStepOKAY_NextRUNNING("OPEN_PORT", FindResource("strLF_OpenSuccess").ToString(),sRunning);

            // A post-read program still running from the previous read is ended.
            if (m_PostReadProcess != null)
            {
                try
                {
                    if (!m_PostReadProcess.HasExited)
                    {
                        m_PostReadProcess.Kill();
                    }
                }
                catch (Exception ex)
                {
                    Tracer.WriteLine(ex.ToString());
                    Tracer.WriteLine(ex.StackTrace);
                }
            }

            if (checkBox_EnablePostExecute.IsChecked.Value)
            {
                Tracer.WriteLine("Post execute enabled");

                if (radioButton_StartReport.IsChecked.Value)
                {
                    Tracer.WriteLine("Report selected enabled");

                    // Report program path. From a Debug or Release folder the path is rebuilt
                    // three levels up; otherwise the app folder is used. Example:
                    // X:\a\Sol\App\bin\Debug splits into 6 parts, parts 0 to 2 give X:\a\Sol, and
                    // the result is X:\a\Sol\TELIDReport_WPF\bin\Debug\.
                    List<string> aPathSplit = new List<string>();
                    aPathSplit.AddRange(Environment.CurrentDirectory.Split('\\'));

                    // A trailing backslash leaves an empty last part, which is removed before the
                    // folder name is checked.
                    if (aPathSplit[aPathSplit.Count - 1] == "")
                    {
                        aPathSplit.RemoveAt(aPathSplit.Count - 1);
                    }

                    m_PostReadProcess = new Process();
                    m_PostReadProcess.StartInfo.UseShellExecute = true;
                    m_PostReadProcess.StartInfo.FileName = "TELIDReport.exe";

                    if (aPathSplit[aPathSplit.Count - 1] == "Debug" || aPathSplit[aPathSplit.Count - 1] == "Release")
                    {
                        string aFilePath = aPathSplit[0];
                        for (int i = 1; i < aPathSplit.Count - 3; i++)
                        {
                            aFilePath += @"\" + aPathSplit[i];
                        }

                        aFilePath += @"\TELIDReport_WPF\bin\";
                        aFilePath += aPathSplit[aPathSplit.Count - 1];
                        aFilePath += @"\";

                        m_PostReadProcess.StartInfo.WorkingDirectory = aFilePath;

                        Tracer.WriteLine("Initialized Report path Debug/Release");
                    }
                    else
                    {
                        m_PostReadProcess.StartInfo.WorkingDirectory = AppContext.BaseDirectory;

                        Tracer.WriteLine("Initialized Report path");
                    }
                }
                else
                {
                    m_PostReadProcess = new Process();
                    m_PostReadProcess.StartInfo.UseShellExecute = true;
                    // The path is split at the last backslash: "D:\tools\run.exe" gives the file
                    // "run.exe" and the folder "D:\tools\". With no backslash, the whole text is
                    // the file name and the folder is empty.
                    int aLastIndexOf = textBox_StartOtherPath.Text.LastIndexOf(@"\");
                    m_PostReadProcess.StartInfo.FileName = textBox_StartOtherPath.Text.Substring(aLastIndexOf + 1);
                    m_PostReadProcess.StartInfo.WorkingDirectory = textBox_StartOtherPath.Text.Substring(0, aLastIndexOf + 1);
                    Tracer.WriteLine("Initialized run string ");
                }
            }
            else
            {
                // With the option off, no program runs after saving.
                m_PostReadProcess = null;
            }

            button_StartRead.Focus();
            // Start time for the 10 s search limit. The buffer and the NFC offset are cleared for
            // the new read.
            m_StartSearchTime = DateTime.Now;
            m_logDataRead.Clear();
            m_nfcLastReadOffset = 0;

            Start_GetDataCommands();

            // The button turns into Cancel only after the commands are queued.
            label_ButtonStart.Text = FindResource("Button_Cancel").ToString();
            label_ButtonStart.Foreground = System.Windows.Media.Brushes.Red;

            groupBox_Format.IsEnabled = false;
            groupBox_PostReadExecute.IsEnabled = false;
        }

        /// <summary>
        /// Reader detection first, then the search. The detection results (EEPROM checks, config
        /// bytes) queue further search commands themselves.
        /// </summary>
        private void Start_GetDataCommands()
        {
            List<Command> cmds = new List<Command>();
            cmds.AddRange(Communication.Cmds.Get_ReaderDetect(m_RFIDReader).ToArray());
            cmds.AddRange(Communication.Cmds.Get_TELID_Search(m_RFIDReader).ToArray());
            m_RFIDReader.StartSendingCommands(cmds);

            Tracer.WriteLine("Starting check Reader and searching TELID procedure");
        }

        /// <summary>
        /// Places the workflow window top-aligned, 10 px to the right of this window's right edge.
        /// The parameter hides the field of the same name.
        /// </summary>
        private void SetLoggingWindowLocation(WorkFlowWindow m_loggingForm)
        {
            m_loggingForm.Top = Top;
            m_loggingForm.Left = Left + ActualWidth + 10;
        }

        #endregion

        #region Navigation Tasks

        /// <summary>
        /// The post-read options follow the checkbox. The path box is enabled only while 'other' is
        /// also chosen.
        /// </summary>
        private void CheckBox_EnablePostExecute_Checked(object sender, RoutedEventArgs e)
        {
            if ((sender as CheckBox).IsChecked.Value)
            {
                radioButton_StartReport.IsEnabled = true;
                radioButton_StartOther.IsEnabled = true;

                if ((bool)radioButton_StartOther.IsChecked)
                {
                    textBox_StartOtherPath.IsEnabled = true;
                }
            }
            else
            {
                radioButton_StartReport.IsEnabled = false;
                radioButton_StartOther.IsEnabled = false;
                if (textBox_StartOtherPath.IsEnabled)
                {
                    textBox_StartOtherPath.IsEnabled = false;
                }
            }
        }

        #endregion

        #region Task LF

        /// <summary>
        /// The path box is editable only while 'start other program' is selected.
        /// </summary>
        private void RadioButton_StartOther_Checked(object sender, RoutedEventArgs e)
        {
            textBox_StartOtherPath.IsEnabled = (sender as RadioButton).IsChecked.Value;
        }

        #endregion

        #region Taskbar icon

        /// <summary>
        /// Called from worker threads and the result handler, so each taskbar helper goes through
        /// Dispatcher.Invoke and swallows any error. _value is a fraction from 0 to 1.
        /// </summary>
        private void SetTaskbarProgressBar_Progress(double _value)
        {
            try
            {
                Dispatcher.Invoke(
                    new Action(() =>
                    {
                        if (taskBarItemInfo.ProgressState != System.Windows.Shell.TaskbarItemProgressState.Normal)
                        {
                            taskBarItemInfo.ProgressState = System.Windows.Shell.TaskbarItemProgressState.Normal;
                        }
                        taskBarItemInfo.ProgressValue = _value;
                    })
                );
            }
            catch { }
        }

        /// <summary>
        /// Error, paused and completed all fill the bar to 1 and only change the state.
        /// </summary>
        private void SetTaskbarProgressBar_Error()
        {
            try
            {
                Dispatcher.Invoke(
                    new Action(() =>
                    {
                        taskBarItemInfo.ProgressValue = 1;
                        if (taskBarItemInfo.ProgressState != System.Windows.Shell.TaskbarItemProgressState.Error)
                        {
                            taskBarItemInfo.ProgressState = System.Windows.Shell.TaskbarItemProgressState.Error;
                        }
                    })
                );
            }
            catch { }
        }

        /// <summary>
        /// Clears the bar to 0 with no state, used at each Start and after a user cancel.
        /// </summary>
        private void SetTaskbarProgressBar_None()
        {
            try
            {
                Dispatcher.Invoke(
                    new Action(() =>
                    {
                        taskBarItemInfo.ProgressValue = 0;
                        if (taskBarItemInfo.ProgressState != System.Windows.Shell.TaskbarItemProgressState.None)
                        {
                            taskBarItemInfo.ProgressState = System.Windows.Shell.TaskbarItemProgressState.None;
                        }
                    })
                );
            }
            catch { }
        }

        private void SetTaskbarProgressBar_Paused()
        {
            try
            {
                Dispatcher.Invoke(
                    new Action(() =>
                    {
                        taskBarItemInfo.ProgressValue = 1;
                        if (taskBarItemInfo.ProgressState != System.Windows.Shell.TaskbarItemProgressState.Paused)
                        {
                            taskBarItemInfo.ProgressState = System.Windows.Shell.TaskbarItemProgressState.Paused;
                        }
                    })
                );
            }
            catch { }
        }

        private void SetTaskbarProgressBar_Completed()
        {
            try
            {
                Dispatcher.Invoke(
                    new Action(() =>
                    {
                        taskBarItemInfo.ProgressValue = 1;
                        if (taskBarItemInfo.ProgressState != System.Windows.Shell.TaskbarItemProgressState.Normal)
                        {
                            taskBarItemInfo.ProgressState = System.Windows.Shell.TaskbarItemProgressState.Normal;
                        }
                    })
                );
            }
            catch { }
        }

        /// <summary>
        /// Indeterminate keeps the current value and changes only the state.
        /// </summary>
        private void SetTaskbarProgressBar_Indeterminate()
        {
            try
            {
                Dispatcher.Invoke(
                    new Action(() =>
                    {
                        if (taskBarItemInfo.ProgressState != System.Windows.Shell.TaskbarItemProgressState.Indeterminate)
                        {
                            taskBarItemInfo.ProgressState = System.Windows.Shell.TaskbarItemProgressState.Indeterminate;
                        }
                    })
                );
            }
            catch { }
        }

        #endregion

        #region NfcData
        /// <summary>
        /// Builds the commands for one GETMEASUREMENTS round. A request record asking from
        /// _measReadCount is written as NDEF through the current decoder. The decoder is then
        /// cleared, and a read named 'TELIDnfc_NDEF UPDATE T3xx.nfc ReadLog progress' is queued;
        /// its complete answer reaches TELID_NfcMeasurementRead.
        /// </summary>
        private Command[] GetTnfcReadLogCommands(NfcTlvDecoder _nfcTlvDecoder, int _measReadCount)
        {
            List<Command> cmds = new List<Command>();

            NfcTlvDecoder aNewDecoder = new NfcTlvDecoder(2);
            for (int i = 0; i < _nfcTlvDecoder.NfcTlvList.Count; i++)
            {
                if (_nfcTlvDecoder.NfcTlvList[i].IsNdefMessageTLV)
                {
                    break;
                }
                else
                {
                    aNewDecoder.NfcTlvList.Add(_nfcTlvDecoder.NfcTlvList[i]);
                }
            }

            NdefMessageTlv getMeasurementsNdefMessageTlv = new NdefMessageTlv();
            getMeasurementsNdefMessageTlv.AddRecord(NDEF_Record.GetExternalTypeRecord("caltatra.de:25SQCMICSN", HfNfc_LoggingFunctions.GetRequestPayloadBytes(_measReadCount)));

            aNewDecoder.NfcTlvList.Add(new NFC_TLV(getMeasurementsNdefMessageTlv));

            cmds.AddRange(Communication.Cmds.Get_TELIDnfc_StartWriteNdef(m_RFIDReader, _nfcTlvDecoder,
                getMeasurementsNdefMessageTlv, "Info_TELID.nfc GETMEASUREMENTS written", ReaderID.SupportsNewTransparent));

            // Clear comes after the write commands are built and before NextBlockToRead and
            // StillToRead are taken for the new read.
            _nfcTlvDecoder.Clear();

            cmds.AddRange(Communication.Cmds.Get_TELIDnfc_StartReadNdef(m_RFIDReader, true,
                _nfcTlvDecoder.NextBlockToRead, _nfcTlvDecoder.StillToRead, "TELIDnfc_NDEF UPDATE T3xx.nfc ReadLog progress", ReaderID.SupportsNewTransparent));

            return cmds.ToArray();
        }
        #endregion

        #region UHF package

        /// <summary>
        /// Picks one UHF tag from the bytes of a 'Search for TELID UHF' result. It returns null
        /// when none qualifies or the user cancels the selection. The chosen tag's UII bytes are
        /// stored in Communication.Cmds.EpcBytes for the UHF read commands that follow.
        /// </summary>
        private UID_QCMICS GetSelectedUhfTelid(byte[] _readEpcBytes)
        {
            if (_readEpcBytes != null)
            {
                List<UHF_TagUII> tagList = new List<UHF_TagUII>();

                List<byte> aUhfTagsReadBytes = new List<byte>();
                aUhfTagsReadBytes.AddRange(_readEpcBytes);
                // The first byte is dropped, and the rest is a list of length-prefixed UIIs.
                // Example: x 3 a b c 2 d e gives the UIIs a b c and d e.
                aUhfTagsReadBytes.RemoveAt(0);
                while (aUhfTagsReadBytes.Count > 0)
                {
                    byte aUID = aUhfTagsReadBytes[0];
                    aUhfTagsReadBytes.RemoveAt(0);

                    try
                    {
                        // A length that runs past the end, or an invalid UII, throws; the rest is
                        // then cleared, and the tags already found are kept.
                        UHF_TagUII aTagUII = new UHF_TagUII(aUhfTagsReadBytes.GetRange(0, aUID).ToArray());

                        // Only tags that pass the UII's own check are kept.
                        if (aTagUII.IsLorrevexUID)
                        {
                            tagList.Add(aTagUII);
                        }

                        aUhfTagsReadBytes.RemoveRange(0, aUID);
                    }
                    catch
                    {
                        aUhfTagsReadBytes.Clear();
                    }
                }

                switch (tagList.Count)
                {
                    case 0: return null;
                    case 1:
                        Communication.Cmds.EpcBytes = tagList[0].GetUIIBytes();
                        return tagList[0].Get_UID_QCMICS();
                    default:

                        UHF_TagUII aSelected = null;

                        try
                        {
                            // With several tags, those whose product group is not 'M' are removed
                            // one at a time. An error during removal keeps the list as it stands.
                            UHF_TagUII aRemove = tagList.Find(x => x.Get_UID_QCMICS().ProductGroup != 'M');
                            while (aRemove != null)
                            {
                                tagList.Remove(aRemove);
                                aRemove = tagList.Find(x => x.Get_UID_QCMICS().ProductGroup != 'M');
                            }
                        }
                        catch { }

                        if (tagList.Count == 0)
                        {
                            return null;
                        }
                        else if (tagList.Count == 1)
                        {
                            Communication.Cmds.EpcBytes = tagList[0].GetUIIBytes();
                            return tagList[0].Get_UID_QCMICS();
                        }

                        // If more than one tag is left, the list is sorted by UID text and offered
                        // in a selection dialog on the UI thread. A cancelled dialog returns null.
                        tagList.Sort((x, y) => x.Get_UID_QCMICS().UIDString.CompareTo(y.Get_UID_QCMICS().UIDString));

                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            TELIDSensorInit_WPF.SecondaryWindows.SelectEpcWindow aDialog = new TELIDSensorInit_WPF.SecondaryWindows.SelectEpcWindow(tagList.ToArray());
                            aDialog.Owner = this;

                            if(aDialog.ShowDialog().Value)
                            {
                                aSelected = aDialog.SelectedTag;
                            }
                        }));

                        if (aSelected != null)
                        {
                            Communication.Cmds.EpcBytes = aSelected.GetUIIBytes();
                            return aSelected.Get_UID_QCMICS();
                        }

                        break;
                }
            }
            return null;
        }
        #endregion
    }
}
