/*
 * Runs a window that loads language, unit, user, product and reader-connection settings, opens an
 * InterfaceControl reader, and reacts to found tags by queuing reader command lists. The
 * constructor loads settings and falls back to defaults when a load fails; Window_Loaded then
 * fills the product combo box and creates the reader, wiring its CommandResultChanged and
 * PreCommandExecute events. The three TELID_PcVcRead handlers first set up tag data in
 * m_TelidInfo, then call GetIsUnknownTELID and GetIsWrongProductSelected in that order, and only
 * after both pass do they build a read sequence, add matching steps to m_loggingForm and start
 * sending. Window_Closing saves settings and, when a reader exists, queues its dispose commands.
 */
using GlobalSettings;
using caltatra.DevTools;
using caltatra.DevTools.Communication;
using caltatra.DevTools.Communication.InterfaceControl;
using caltatra.DevTools.DataStructures.ISO15459;
using caltatra.DevTools.DataStructures.NFC;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using TELIDProtocol;
using TELIDProtocol.Communication;
using TELIDProtocol.TELID;
using TELIDProtocol.TELID.Helpers;
using EldeNex.WorkFlowControl_WPF;
using static caltatra.DevTools.Communication.InterfaceControl.InterfaceControl;
using static caltatra.DevTools.DataStructures.ISO15459.UID_QCMICS;
using static caltatra.DevTools.DataStructures.NFC.NfcTlvDecoder;
using static TELIDProtocol.SupportedTELIDConstants;
using static EldeNex.WorkFlowControl_WPF.WorkFlowControl;
using static EldeNex.WorkFlowControl_WPF.WorkFlowWindow;
using Cmds = TELIDProtocol.Communication.Cmds;
using Command = caltatra.DevTools.Communication.InterfaceControl.Command;

namespace EldeNex.TELIDSensorInit_WPF
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Localized status texts for logging-form steps, looked up once in the constructor after
        /// App.SelectCulture has run.
        /// </summary>
        private readonly string sSuccess;
        private readonly string sRunning;
        private readonly string sWaiting;

        private UIElement m_sensorControl;

        // Logging Form for Operation States
        private WorkFlowWindow m_loggingForm;

        // Sensor Configuration
        private SensorSettings m_settings;

        // TELID Reader (Communication)
        private InterfaceControl m_RFIDReader;

        // TELID Informationen
        private TelidInfo m_TelidInfo;

        // Tag List
        private UsedTELIDSettings m_UsedTelidSettings;
        /// <summary>
        /// When true, GetIsWrongProductSelected skips the comparison with the last used product, so
        /// any found type is accepted.
        /// </summary>
        private bool m_detectPressed = false;
        private bool m_turnLEDOff = false;

        // Unit Settings
        private readonly UnitSettings m_UnitSettings;
        //User Settings
        private readonly UserSettings m_UserSettings;

        private NfcTlvDecoder m_NfcTlvDecoder;

        private DateTime m_StartSearchTime;
        private byte m_LastErrorCode;

        public MainWindow()
        {
            // Tracer and WrongBlockErrorLogger are set up before any settings load, so the catch
            // blocks below can already write their failures to the trace.
            this.InitializeComponent();
            Tracer.Initialize("TELID®soft 6\\TELIDSensorInit");
            Tracer.WriteLine("App version: 6.0.2");
            WrongBlockErrorLogger.Initialize("TELID®soft 6\\TELIDSensorInit", "6.0.2");
            // A failed language load does not abort construction; the culture falls back to
            // English.
            try
            {
                LanguageSettings lang = LanguageSettings.Load();
                App.SelectCulture(lang.Language);
                Tracer.WriteLine($"Settings load culture: {lang.Language}");
            }
            catch (Exception exc)
            {
                App.SelectCulture("en");
                Tracer.WriteLine("Load Language Settings Exception. Default: english");
                Tracer.WriteLine(exc.ToString());
                Tracer.WriteLine(exc.StackTrace);
            }


            // These lookups come after the culture is chosen; FindResource throws when a key is
            // missing, which would abort the constructor because these lines are outside any try.
            sSuccess = FindResource("strLF_Success").ToString();
            sRunning = FindResource("strLF_StateRunning").ToString();
            sWaiting = FindResource("strLF_StateWaiting").ToString();


            try
            {
                //Unit Settings Load
                m_UnitSettings = UnitSettings.Load();
                Tracer.WriteLine("Settings Unit load");
            }
            catch (Exception exc)
            {
                m_UnitSettings = new UnitSettings();
                Tracer.WriteLine("Load Unit Settings Exception. Default loaded");
                Tracer.WriteLine(exc.ToString());
                Tracer.WriteLine(exc.StackTrace);
            }
            // The loaded or default units are written to static Calculations properties, so they
            // hold for every user of that class in the process.
            Calculations.ConfiguredUnit_Temperature = m_UnitSettings.TemperatureUnit;
            Calculations.ConfiguredUnit_Pressure = m_UnitSettings.PressureUnit;
            // Same pattern as the unit settings: any load exception leaves a freshly constructed
            // default object, so m_UserSettings is never null after the constructor.
            try
            {
                //User Settings Load
                m_UserSettings = UserSettings.Load();
            }
            catch (Exception exc)
            {
                m_UserSettings = new UserSettings();
                Tracer.WriteLine("Load User Settings Exception. Default loaded");
                Tracer.WriteLine(exc.ToString());
                Tracer.WriteLine(exc.StackTrace);
            }
        }

        /// <summary>
        /// Loads sensor and product settings, rebuilds the product list and creates a new reader
        /// connection. SensorSettings.Load is outside any try, so an exception from it leaves this
        /// handler before the reader is created.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            //Load Sensor Settings
            m_settings = SensorSettings.Load();
            try
            {
                //Used TELID Settings (list of Product Codes)
                m_UsedTelidSettings = UsedTELIDSettings.Load();
                Tracer.WriteLine("Settings Used TELIDs load");
            }
            catch (Exception exc)
            {
                m_UsedTelidSettings = new UsedTELIDSettings();
                Tracer.WriteLine("Load Used TELIDs Settings Exception. Default loaded");
                Tracer.WriteLine(exc.ToString());
                Tracer.WriteLine(exc.StackTrace);
            }
            //load List of used TELID´s (Product Codes)
            if (m_UsedTelidSettings.ListUsedTELIDs.Count > 0)
            {
                // The existing items are replaced only when the saved list is non-empty; with an
                // empty list they stay as they are and only the selection below is applied.
                this.comboBox_TELIDSelection.Items.Clear();
                foreach (SupportedTELID_Enum _el in m_UsedTelidSettings.ListUsedTELIDs)
                {
                    // The second argument marks the entry equal to LastUsedTELID, so exactly the
                    // saved entry is flagged while the list is rebuilt.
                    this.AddComboBoxItem(_el, _el == m_UsedTelidSettings.LastUsedTELID);
                }
            }
            // Runs for both an empty and a non-empty saved list, so the saved product is selected
            // either way.
            this.SetComboBoxSelectedItem(m_UsedTelidSettings.LastUsedTELID);

            Tracer.WriteLine("Settings loaded");

            //Etc. Settings for Serial Port Connection  
            ReaderConnectionSettings connectionInformation;
            // Without saved connection settings, fixed values for InterfaceType, PortType and
            // ProtocolType are used; AutoOff and TagSystem keep whatever the class sets by
            // default.
            if (ReaderConnectionSettings.ExistReaderConnectionSettings())
            {
                connectionInformation = ReaderConnectionSettings.Load();
            }
            else
            {
                connectionInformation = new ReaderConnectionSettings() { InterfaceType = 1356, PortType = 4, ProtocolType = 3 };
            }
          
            Tracer.WriteLine("ReaderConnection Settings loaded");
            // AutoOff and TagSystem are written in hexadecimal.
            Tracer.WriteLine($"Values-- Frequency: {connectionInformation.InterfaceType}, ProtocolType: {connectionInformation.ProtocolType}, AutoOff: {connectionInformation.AutoOff:X}, TagSystem: {connectionInformation.TagSystem:X}");
            // Disposes a reader left from an earlier Loaded event before replacing it; on the
            // first load the field is null and the call is skipped.
            m_RFIDReader?.Dispose();

            // The static LastStatusLED on Cmds is reset before the new reader exists, so the value
            // does not carry over from a previous reader.
            Cmds.LastStatusLED = 0x01;
            m_RFIDReader = new InterfaceControl(connectionInformation);

            Tracer.WriteLine("InterfaceControl initialized");
            //prepare for sending commands
            this.m_RFIDReader.CommandResultChanged += IntControl_CommandResultChanged;
            this.m_RFIDReader.PreCommandExecute += IntControl_PreCommandExecute;

            Tracer.WriteLine("Window Loaded");
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The order is: error logger disposed, owner released, settings saved, then the reader
            // shutdown is queued.
            Tracer.WriteLine("Closing EventHandler");

            WrongBlockErrorLogger.Dispose();

            // release main window parent
            this.Owner = null;

            //Save Settings
            this.m_settings.Save();
            // Both settings objects are saved on every close, so the product list changed by
            // GetIsWrongProductSelected persists.
            this.m_UsedTelidSettings.Save();
            Tracer.WriteLine("Settings saved");

            if (m_RFIDReader != null)
            {
                // The dispose command list depends on the ReaderID scan-only-on-key and SPC flags.
                // In this branch Tracer is not disposed here, unlike the branch below.
                this.m_RFIDReader.StartSendingCommands(Cmds.Get_DisposeCommands(m_RFIDReader, ReaderID.IsScanOnlyOnKeyEnabled, ReaderID.IsSpcMode));
                Tracer.WriteLine("Closed");
            }
            else
            {
                Tracer.WriteLine("Closed");
                // Without a reader there are no shutdown commands to send, so the trace is closed
                // right away.
                Tracer.Dispose();
            }
        }

        /// <summary>
        /// Key for close window = ESC
        /// </summary>
        private void Window_PreviewKeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Escape goes through Close, so Window_Closing runs and settings are saved just as
            // with the back button.
            if (e.Key == Key.Escape) { this.Close(); }
        }

        /// <summary>
        /// Keeps the logging window positioned relative to this window whenever it moves; nothing
        /// happens while no logging form exists.
        /// </summary>
        private void Window_LocationChanged(object sender, EventArgs e)
        {
            if (m_loggingForm != null)
            {
                this.SetLoggingWindowLocation(m_loggingForm);
            }
        }

        private void Button_BackToMain_Click(object sender, RoutedEventArgs e)
        {
            // Takes the same path as Escape: Close triggers Window_Closing, which saves settings
            // and shuts the reader down.
            this.Close();
        }

        /// <summary>
        /// Checks whether the found TELID matches the selected product and cancels the procedure if not
        /// </summary>
        private bool GetIsWrongProductSelected()
        {
            // Starts as not wrong; only the comparison below can set it, and only when
            // m_detectPressed is false.
            bool wrongProduct = false;
            if (!m_detectPressed)
            {
                wrongProduct = !SupportedTELIDFunctions.Compare_Enum_Info(m_UsedTelidSettings.LastUsedTELID, m_TelidInfo.EnumType);
            }

            // The found type becomes LastUsedTELID and is added to the list even on a mismatch.
            // Example: T311 selected, T343 found: wrongProduct is true, LastUsedTELID becomes
            // T343, the combo box shows T343, then the cancel path runs and true is returned.
            m_UsedTelidSettings.SetLastUsedTELIDAndAddList(m_TelidInfo.EnumType);
            this.LoggingForm_SetTelidFound(m_UsedTelidSettings.LastUsedTELID, m_TelidInfo);
            this.SetComboBoxSelectedItem(m_UsedTelidSettings.LastUsedTELID);

            if (wrongProduct)
            {
                Tracer.WriteLine("Wrong product selected - CANCEL procedure");
                // The taskbar shows paused, not cleared, for a wrong product; GetIsUnknownTELID
                // leaves the taskbar alone.
                this.SetTaskbarProgressBar_Paused();

                // Dispatcher.Invoke waits until the message box on the window's thread is closed,
                // so the failure state and the command below follow the user's acknowledgement.
                this.Dispatcher.Invoke((Action)(() =>
                {
                    _ = MessageBox.Show(this, FindResource("strLF_WrongSensorParams").ToString());
                }));

                this.m_loggingForm.SetOperationFailed(FindResource("strLF_WrongSensorParams").ToString());
                // A one-entry list with a label-only Command is sent instead of a read sequence;
                // callers return on true, so no read list is started for this tag.
                m_RFIDReader.StartSendingCommands(new List<Command>() { new Command("wrong sensor selected") });
            }
            return wrongProduct;
        }

        /// <summary>
        /// Checks whether the found TELID is not supported and cancels the procedure if so
        /// </summary>
        private bool GetIsUnknownTELID()
        {
            // The enum's default (zero) value marks a type that was not recognized.
            if (m_TelidInfo.EnumType == default(SupportedTELID_Enum))
            {
                Tracer.WriteLine("TELID not supported");
                // Unlike the wrong-product path, the failure state and the command are set before
                // the message box, and LastUsedTELID is not changed.
                this.m_loggingForm.SetOperationFailed(FindResource("strLF_TELIDNotSupported").ToString());
                m_RFIDReader.StartSendingCommands(new List<Command>() { new Command("NOT SUPPORTED") });

                this.Dispatcher.Invoke((Action)(() =>
                {
                    _ = MessageBox.Show(this, FindResource("strMessageBox_TelidNotSupported").ToString(), "", MessageBoxButton.OK, MessageBoxImage.Information);
                }));
                return true;
            }
            return false;
        }

        #region EventHandler Processing

        /// <summary>
        /// Creates and fills the LoggingFrom on EventHandler UID search TELID Reader
        /// </summary>
        private void TELID_PcVcRead001(byte _PC, byte _VC, byte _SVC)
        {
            // Updates the existing m_TelidInfo from PC, VC and SVC instead of creating a new one,
            // so m_TelidInfo and m_loggingForm must already be set; a null there ends in the catch
            // below. The read sequence is chosen by TelidTechno and then by EnumType.
            Tracer.WriteLine("PCVCRead EventHandler");

            try
            {
                // Only PC and VC are traced; SVC goes into m_TelidInfo but not into the log.
                Tracer.WriteLine($"PC: {((byte)_PC):X}, VC:{((byte)_VC):X}");
                m_TelidInfo.SetPcPv001(_PC, _VC, _SVC);

                // The unknown check comes first, so an unsupported tag never changes LastUsedTELID
                // or the combo box.
                if (GetIsUnknownTELID()) return;
                if (GetIsWrongProductSelected()) return;

                List<Command> cmdList = new List<Command>();

                // Every sequence built here starts with the LED-on commands.
                cmdList.AddRange(Cmds.Get_ReaderTurnOnLED(m_RFIDReader));

                switch (m_TelidInfo.TelidTechno)
                {
                    // For v1 tags, T341_1024 and T343_1024 use I2C address 0xA4 with the flag
                    // false; every other v1 type uses 0xA0 with the flag true.
                    case TelidTechnologyType.Hf001_v1:
                        Tracer.WriteLine("Is OLD TELID");
                        if (m_TelidInfo.EnumType == SupportedTELID_Enum.T341_1024 ||
                           m_TelidInfo.EnumType == SupportedTELID_Enum.T343_1024)
                        {
                            cmdList.AddRange(Cmds.Get_ReaderSetI2C(m_RFIDReader, 0xA4, false));
                        }
                        else
                        {
                            cmdList.AddRange(Cmds.Get_ReaderSetI2C(m_RFIDReader, 0xA0, true));//Address = A0  => 160 is 64 kBit Address
                        }
                        
                        // The address step is added as RUNNING, while the sensor and status steps
                        // added below start as WAITING.
                        this.m_loggingForm.AddControl("TELID_EEPROM_ADDR_SET", FindResource("strLF_DescriptionSetEEPROMAddress").ToString(), OperationStates.RUNNING, this.sRunning, false);


                        // Chooses the calibration reads by type. Example: T311_ace gets three
                        // iID-L init reads (0xA3 with 3, 4, 5) plus blocks 0xEC and 0xED; the
                        // T341/T343 group reads only 0xFE; any other type reads no calibration
                        // block.
                        switch (m_TelidInfo.EnumType)
                        {
                            case SupportedTELID_Enum.T311:
                            case SupportedTELID_Enum.T311_ac:
                            case SupportedTELID_Enum.T311_ac2:
                            case SupportedTELID_Enum.T311_ext:
                            case SupportedTELID_Enum.T314_ac:
                            case SupportedTELID_Enum.T314_ac2:
                            case SupportedTELID_Enum.Tempin:
                                cmdList.AddRange(Cmds.Get_TELID64_ReadBlock(m_RFIDReader, 0xEC, "TELID read calibration block "));//Adress to high 
                                cmdList.AddRange(Cmds.Get_TELID64_ReadBlock(m_RFIDReader, 0xED, "TELID read calibration block "));//Adress to high 
                                break;
                            case SupportedTELID_Enum.T311_ace:
                                cmdList.Add(new Command("TELID read initialization block (iID-L)", m_RFIDReader.get3000Command((byte)0xA3, new byte[] { 3 })));
                                cmdList.Add(new Command("TELID read initialization block (iID-L)", m_RFIDReader.get3000Command((byte)0xA3, new byte[] { 4 })));
                                cmdList.Add(new Command("TELID read initialization block (iID-L)", m_RFIDReader.get3000Command((byte)0xA3, new byte[] { 5 })));
                                cmdList.AddRange(Cmds.Get_TELID64_ReadBlock(m_RFIDReader, 0xEC, "TELID read calibration block "));//Adress to high 
                                cmdList.AddRange(Cmds.Get_TELID64_ReadBlock(m_RFIDReader, 0xED, "TELID read calibration block "));//Adress to high 
                                break;
                            case SupportedTELID_Enum.T341_256:
                            case SupportedTELID_Enum.T341_512:
                            case SupportedTELID_Enum.T341_1024:
                            case SupportedTELID_Enum.T343:
                            case SupportedTELID_Enum.T343_1024:
                                // Block 0xFE is also read as the status block below, so this group
                                // reads it twice in one sequence.
                                cmdList.AddRange(Cmds.Get_TELID64_ReadBlock(m_RFIDReader, 0xFE, "TELID read calibration block "));//Adress to high
                                break;
                            default:
                                break;
                        }

                        // Every v1 type reads general block 0 and status block 0xFE after the
                        // type-specific reads.
                        cmdList.AddRange(Cmds.Get_TELID64_ReadBlock(m_RFIDReader, 0, "Read Block: TELIDv1 general block"));
                        cmdList.AddRange(Cmds.Get_TELID64_ReadBlock(m_RFIDReader, 0xFE, "Read Block: TELIDv1 status block"));
                        
                        // A label-only Command ends the v1 list, just as in the other read
                        // sequences.
                        cmdList.Add(new Command("current parameters & status read"));

                        // In the v1 branch TELID_SENSOR is added before TELID_STATE; the v2 branch
                        // adds them in the opposite order.
                        this.m_loggingForm.AddControl("TELID_SENSOR", FindResource("strLF_ReadSensorParameters").ToString(), WorkFlowControl.OperationStates.WAITING, this.sWaiting, false);
                        this.m_loggingForm.AddControl("TELID_STATE", FindResource("strLF_ReadStatusParameters").ToString(), WorkFlowControl.OperationStates.WAITING, this.sWaiting, false);
                        break;

                    // v2 always uses address 0xA0 and reads blocks 3 and 4, then status 5 and
                    // sensor 6; unlike v1, it passes m_TelidInfo to each block read.
                    case TelidTechnologyType.Hf001_v2:
                        cmdList.AddRange(Cmds.Get_ReaderSetI2C(m_RFIDReader, 0xA0, true));//Address = A0  => 160 is 64 kBit Address

                        this.m_loggingForm.AddControl("TELID_EEPROM_ADDR_SET", FindResource("strLF_DescriptionSetEEPROMAddress").ToString(), OperationStates.RUNNING, this.sRunning, false);

                        cmdList.AddRange(Cmds.Get_TELID128_ReadBlock(m_RFIDReader, m_TelidInfo, 3, "TELID read calibration block "));
                        cmdList.AddRange(Cmds.Get_TELID128_ReadBlock(m_RFIDReader, m_TelidInfo, 4, "TELID read calibration block "));

                        // The four extra iID-L init reads (0xA3 with 3 to 6) happen only for
                        // T343_HTK when T343_UseAmplificationOffset is enabled in the user
                        // settings.
                        if (m_TelidInfo.EnumType == SupportedTELID_Enum.T343_HTK && m_UserSettings.T343_UseAmplificationOffset)
                        {
                            cmdList.Add(new Command("TELID read initialization block (iID-L)", m_RFIDReader.get3000Command((byte)0xA3, new byte[] { 3 })));
                            cmdList.Add(new Command("TELID read initialization block (iID-L)", m_RFIDReader.get3000Command((byte)0xA3, new byte[] { 4 })));
                            cmdList.Add(new Command("TELID read initialization block (iID-L)", m_RFIDReader.get3000Command((byte)0xA3, new byte[] { 5 })));
                            cmdList.Add(new Command("TELID read initialization block (iID-L)", m_RFIDReader.get3000Command((byte)0xA3, new byte[] { 6 })));
                        }

                        cmdList.AddRange(Cmds.Get_TELID128_ReadBlock(m_RFIDReader, m_TelidInfo, 5, "Read Block: TELIDv2 status block"));
                        cmdList.AddRange(Cmds.Get_TELID128_ReadBlock(m_RFIDReader, m_TelidInfo, 6, "Read Block: TELIDv2 sensor block"));

                        cmdList.Add(new Command("current parameters & status read"));

                        this.m_loggingForm.AddControl("TELID_STATE", FindResource("strLF_ReadStatusParameters").ToString(), WorkFlowControl.OperationStates.WAITING, this.sWaiting, false);
                        this.m_loggingForm.AddControl("TELID_SENSOR", FindResource("strLF_ReadSensorParameters").ToString(), WorkFlowControl.OperationStates.WAITING, this.sWaiting, false);
                        break;
                }
                // When TelidTechno matches neither case, the list holds only the LED-on commands
                // and no logging steps are added.
                m_RFIDReader.StartSendingCommands(cmdList);
                Tracer.WriteLine("Start reading Sensor Parameters");
            }
            catch (Exception exc)
            {
                // The inner try swallows a second failure from the logging form, so the taskbar
                // reset and the trace below still run and nothing leaves the event handler.
                try { this.m_loggingForm.SetOperationFailed(FindResource("strLF_EventHandlerException").ToString()); } catch { }
                this.SetTaskbarProgressBar_None();

                Tracer.WriteLine(exc.ToString());
                Tracer.WriteLine(exc.StackTrace);
            }
        }

        /// <summary>
        /// Handles a tag reported as UID_QCMICS: m_TelidInfo is rebuilt from it, the search step is
        /// marked done with the serial number, and the same unknown and wrong-product checks run
        /// before any read.
        /// </summary>
        private void TELID_PcVcReadPro(UID_QCMICS t300pro)
        {
            Tracer.WriteLine("PCVCRead EventHandler");
            try
            {
                // Replaces any earlier m_TelidInfo, so data from a previous tag is not reused
                // here, unlike TELID_PcVcRead001.
                m_TelidInfo = TelidInfo.InitFromTelidDinSerial(t300pro);
                this.m_loggingForm.SetStepOKAY_NextRUNNING("TELID_SEARCH", string.Format(FindResource("strLF_TELIDUIDFoundStringFormat").ToString(), m_TelidInfo.SerialNumberString), this.sRunning);

                Tracer.WriteLine(t300pro.ToString());

                if (GetIsUnknownTELID()) return;
                if (GetIsWrongProductSelected()) return;

                // Reading is gated on ReaderID.IsTproActivated; without it no read sequence is
                // started at all.
                if (ReaderID.IsTproActivated)
                {
                    List<Command> cmdList = new List<Command>();

                    // The sequence turns the antenna off and the LED on, enables the process for
                    // this UID with the flag false, then reads four blocks with one label each,
                    // and ends with the label-only entry.
                    cmdList.AddRange(Cmds.Get_ReaderTurnOffAntenna(m_RFIDReader));
                    cmdList.AddRange(Cmds.Get_ReaderTurnOnLED(m_RFIDReader));
                    cmdList.AddRange(Cmds.Get_TELIDpro_EnableProcess(m_RFIDReader, t300pro.UIDString, false));

                    cmdList.AddRange(Cmds.Get_TELID128_ReadBlocks(m_RFIDReader, m_TelidInfo, 0, 4,
                        new string[] {
                        "Read Block: TELIDpro general block",
                        "Read Block: TELIDpro programming data",
                        "Read Block: TELIDpro sensor block",
                        "Read Block: TELIDpro status block"
                        }));

                    cmdList.Add(new Command("current parameters & status read"));
                    // Here TELID_SENSOR starts as RUNNING, while in the v1 and v2 branches of
                    // TELID_PcVcRead001 it starts as WAITING.
                    this.m_loggingForm.AddControl("TELID_SENSOR", FindResource("strLF_ReadSensorParameters").ToString(), OperationStates.RUNNING, this.sRunning, false);
                    this.m_loggingForm.AddControl("TELID_STATE", FindResource("strLF_ReadStatusParameters").ToString(), OperationStates.WAITING, this.sWaiting, false);

                    m_RFIDReader.StartSendingCommands(cmdList);
                    Tracer.WriteLine("Start reading TELID configuration blocks: General + Program");
                }
                else
                {
                    // Without activation the procedure fails: the taskbar is cleared, antenna and
                    // LED are switched off, and the message box is shown after the failure state
                    // is set.
                    Tracer.WriteLine("TELID.pro activation missing");
                    this.m_loggingForm.SetOperationFailed(FindResource("strLF_NotActivatedForTELIDpro").ToString());
                    this.SetTaskbarProgressBar_None();

                    this.TurnOffAntennaAndLED();
                    //Application is still running
                    this.Dispatcher.Invoke((Action)(() =>
                    {
                        _ = MessageBox.Show(this, FindResource("strMessageBox_TelidProActivationMissing").ToString(), "", MessageBoxButton.OK, MessageBoxImage.Information);
                    }));
                }
            }
            catch (Exception exc)
            {
                try { this.m_loggingForm.SetOperationFailed(FindResource("strLF_EventHandlerException").ToString()); } catch { }
                this.SetTaskbarProgressBar_None();

                Tracer.WriteLine(exc.ToString());
                Tracer.WriteLine(exc.StackTrace);
            }
        }
        /// <summary>
        /// Handles a UHF tag report. Only product group "M" goes on to reading; any other group
        /// shows a message and restarts the search, leaving m_TelidInfo unchanged.
        /// </summary>
        private void TELID_PcVcReadUhf(UID_QCMICS _tagUID)
        {
            Tracer.WriteLine("PCVCRead EventHandler");
            try
            {
                // The group is compared as a string, so only a value whose ToString() is exactly
                // "M" passes.
                if(_tagUID.ProductGroup.ToString() != "M")
                {
                         //Application is still running
                    this.Dispatcher.Invoke((Action)(() =>
                    {
                        _ = MessageBox.Show(this, FindResource("strMessageBox_TelidNotSupported").ToString(), "", MessageBoxButton.OK, MessageBoxImage.Information);
                    }));
                      //do nothing and search again
                m_RFIDReader.StartSendingCommands(Cmds.Get_TELID_Search(m_RFIDReader));
                // The message box blocks until closed, so the new search starts only after the
                // user has acknowledged it.
                return ;
                }

                // Like the pro path, m_TelidInfo is rebuilt from the UID before the two checks
                // run.
                m_TelidInfo = TelidInfo.InitFromTelidDinSerial(_tagUID);
                this.m_loggingForm.SetStepOKAY_NextRUNNING("TELID_SEARCH", string.Format(FindResource("strLF_TELIDUIDFoundStringFormat").ToString(), m_TelidInfo.SerialNumberString), this.sRunning);

                Tracer.WriteLine(_tagUID.ToString());

                if (GetIsUnknownTELID()) return;
                if (GetIsWrongProductSelected()) return;

                List<Command> cmdList = new List<Command>();

                // Same block reads as the v2 branch (address 0xA0, blocks 3, 4, 5, 6), but with no
                // technology switch and no iID-L init reads.
                cmdList.AddRange(Cmds.Get_ReaderTurnOnLED(m_RFIDReader));
                cmdList.AddRange(Cmds.Get_ReaderSetI2C(m_RFIDReader, 0xA0, true));//Address = A0  => 160 is 64 kBit Address

                cmdList.AddRange(Cmds.Get_TELID128_ReadBlock(m_RFIDReader, m_TelidInfo, 3, "TELID read calibration block "));
                cmdList.AddRange(Cmds.Get_TELID128_ReadBlock(m_RFIDReader, m_TelidInfo, 4, "TELID read calibration block "));
            
                cmdList.AddRange(Cmds.Get_TELID128_ReadBlock(m_RFIDReader, m_TelidInfo, 5, "Read Block: TELIDv2 status block"));
                cmdList.AddRange(Cmds.Get_TELID128_ReadBlock(m_RFIDReader, m_TelidInfo, 6, "Read Block: TELIDv2 sensor block"));

                cmdList.Add(new Command("current parameters & status read"));

                // TELID_SENSOR starts as RUNNING and TELID_STATE as WAITING, matching the pro
                // path.
                this.m_loggingForm.AddControl("TELID_SENSOR", FindResource("strLF_ReadSensorParameters").ToString(), WorkFlowControl.OperationStates.RUNNING, this.sRunning, false);
                this.m_loggingForm.AddControl("TELID_STATE", FindResource("strLF_ReadStatusParameters").ToString(), WorkFlowControl.OperationStates.WAITING, this.sWaiting, false);
                
                m_RFIDReader.StartSendingCommands(cmdList);
                Tracer.WriteLine("Start reading Sensor Parameters");

            }
            catch (Exception exc)
            {
                // Same failure handling as the other handlers: a logging-form error is swallowed,
                // the taskbar is cleared and the exception is traced.
                try { this.m_loggingForm.SetOperationFailed(FindResource("strLF_EventHandlerException").ToString()); } catch { }
                this.SetTaskbarProgressBar_None();

                Tracer.WriteLine(exc.ToString());
                Tracer.WriteLine(exc.StackTrace);
            }
        }
        #endregion

    }
}
