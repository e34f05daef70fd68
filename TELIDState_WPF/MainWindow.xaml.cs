/*
 * Runs a WPF window that reads a sensor tag's status through an RFID reader and shows it on a
 * form. On load the window opens the reader, starts its communication thread and queues
 * reader-detection commands. The Read Status button queues a search that PreCommandExecute rotates
 * through the UHF, pro, LED-blink, NFC and HF variants. IntControl_CommandResultChanged receives
 * each command result by operation name. It identifies the tag, queues the block reads for its
 * technology and stores each block in m_TelidInfo; at the name-only FILL UI WITH PARAMETERS
 * command it fills the form and queues the follow-up commands. A WorkFlowWindow next to this
 * window tracks every step by a string ID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

using System.Threading;
using System.Diagnostics;
using GlobalSettings;

using caltatra.DevTools;
using caltatra.DevTools.Communication;
using caltatra.DevTools.Communication.InterfaceControl;
using CommandInfo = caltatra.DevTools.Communication.InterfaceControl.CommandInfo;
using Protocols = caltatra.DevTools.Communication.Protocols;
using caltatra.DevTools.Converter;
using caltatra.DevTools.DataStructures;
using caltatra.DevTools.DataStructures.NFC;
using caltatra.DevTools.DataStructures.NFC.TLV_Blocks;
using caltatra.DevTools.DataStructures.ISO15459;

using TELIDProtocol;
using TELIDProtocol.TELID;
using TELIDProtocol.TELID.Helpers;
using TELIDProtocol.Communication;


using EldeNex.WorkFlowControl_WPF;
using EldeNex.TELIDSensorInit_WPF.SecondaryWindows;
using TELIDProtocol.TELID.MemMapNfc;
using System.Windows.Shell;
using System.ComponentModel;
using TELIDProtocol.TELID.MemMapPRO;


namespace EldeNex.TELIDState_WPF
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Localized texts for the running, success and waiting step states. They are read from
        /// resources at the end of the constructor and passed to almost every WorkFlowWindow call
        /// as the status text of a step.
        /// </summary>
        readonly string sRunning;
        readonly string sSuccess;
        readonly string sWaiting;

        
        //Reader Communication
        InterfaceControl m_RFIDReader;

        /// <summary>
        /// Step log window placed to the right of this one. Window_Loaded creates it once, and each
        /// Read Status click clears it. Its steps are addressed by string IDs such as TELID_SEARCH,
        /// TELID_GENERAL or SW_FILL_UI, so a step must be added before the result handler can mark
        /// it.
        /// </summary>
        WorkFlowWindow m_loggingForm;

        /// <summary>
        /// Description of the tag now being read. Each successful search result replaces it with a
        /// new instance. The result handler then stores each block into it, and the FILL UI WITH
        /// PARAMETERS case reads all of them back, so blocks from an earlier tag never mix with the
        /// current one.
        /// </summary>
        TelidInfo m_TelidInfo;
        /// <summary>
        /// Armed by failure paths instead of sending commands at once. When a later result arrives
        /// with code 0xFE while it is set, the result handler calls TurnOffAntennaAndLED, which
        /// clears it again.
        /// </summary>
        bool m_turnLEDOff;

        /// <summary>
        /// Total remarks blocks and blocks received so far. They are used only to compute the
        /// percentage shown on the TELID_REMARKS step, and both are set when a v2 or UHF remarks
        /// read is queued.
        /// </summary>
        int m_numRemarksBlocks;
        int m_currentRemarksBlock;

        /// <summary>
        /// Collects NDEF bytes across several paged reads. It is recreated on every NFC search hit
        /// and cleared before each new NDEF exchange. It stays null until the first NFC tag is
        /// found, so the code touches it only for NFC operation names.
        /// </summary>
        NfcTlvDecoder m_NfcTlvDecoder;

        /// <summary>
        /// True after the AutoOff = 0xFF command of a charging session succeeds, and false again
        /// after Reset AutoOff to default succeeds. The result handler writes it and the Read
        /// Status click reads it, which is why it is volatile; while it is true, the next click
        /// first queues the reset.
        /// </summary>
        volatile bool m_AutoOffToFF;
        /// <summary>
        /// UID bytes returned by the NFC search. The Turn on field to charge command compares the
        /// reader's reply against them.
        /// </summary>
        byte[] m_T300nfcUid;
        
        /// <summary>
        /// Time of the last Read Status click. The search gives up only when more than 40 failures
        /// have piled up and more than 10 seconds have passed since this moment.
        /// </summary>
        DateTime m_StartSearchTime;
        /// <summary>
        /// Result code of the latest error that was not 0xFF, possibly replaced by 0x24 for search
        /// replies. When a 0xFF result ends an operation that the error switch does not list, this
        /// older code is the one shown in the failure text.
        /// </summary>
        byte m_LastErrorCode;

        /// <summary>
        /// Settings loaded in the constructor, each replaced by defaults if loading throws. The
        /// used-tag list is saved in Window_Closing. The unit settings set the global temperature
        /// and pressure units. The user settings decide whether T343_HTK tags get extra
        /// initialization reads.
        /// </summary>
        readonly UsedTELIDSettings m_UsedTelidSettings;
        readonly UnitSettings m_UnitSettings;
        readonly UserSettings m_UserSettings;

        /// <summary>
        /// Sets up tracing, then loads the language, used-tag, unit and user settings. Each load
        /// has its own try block, so one unreadable file only puts that one setting back to
        /// defaults. The readonly settings fields can be assigned only in the constructor, which is
        /// why both the load and the fallback assign them here.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();

            Tracer.Initialize(@"TELID®soft 6\TELIDStatus");
            Tracer.WriteLine("App version: " + App.Version);
            WrongBlockErrorLogger.Initialize(@"TELID®soft 6\TELIDStatus", App.Version);

            //******************************************

            try
            {
                //Load saved Settings
                GlobalSettings.LanguageSettings lSettings = GlobalSettings.LanguageSettings.Load();
                // Any failure while loading the language falls back to English. The three status
                // strings at the end of the constructor are fetched only after a culture has been
                // selected.
                App.SelectCulture(lSettings.Language);
                Tracer.WriteLine("Settings load culture: " + lSettings.Language);
            }
            catch (System.Exception ex)
            {
                App.SelectCulture("en");
                Tracer.WriteLine("Load Language Settings Exception. Default: english");
                Tracer.WriteLine(ex.ToString());
                Tracer.WriteLine(ex.StackTrace + "");

            } 
            
            try
            {
                //Load saved Settings   
                m_UsedTelidSettings = UsedTELIDSettings.Load();
                Tracer.WriteLine("Settings Used TELIDs load");
            }
            catch (System.Exception ex)
            {
                m_UsedTelidSettings = new UsedTELIDSettings();
                Tracer.WriteLine("Load Used TELIDs Settings Exception. Default loaded");
                Tracer.WriteLine(ex.ToString());
                Tracer.WriteLine(ex.StackTrace + "");

            }
            
            try
            {
                m_UnitSettings = UnitSettings.Load();
                Tracer.WriteLine("Settings Unit load");
            }
            catch (System.Exception ex)
            {
                m_UnitSettings = new UnitSettings();
                Tracer.WriteLine("Load Unit Settings Exception. Default loaded");
                Tracer.WriteLine(ex.ToString());
                Tracer.WriteLine(ex.StackTrace + "");

            }

            // These are static properties of Calculations, so the units apply to every value
            // converted afterwards anywhere in the process, not only in this window.
            TELIDProtocol.TELID.Helpers.Calculations.ConfiguredUnit_Temperature = m_UnitSettings.TemperatureUnit;
            TELIDProtocol.TELID.Helpers.Calculations.ConfiguredUnit_Pressure = m_UnitSettings.PressureUnit;
            
            try
            {
                m_UserSettings = UserSettings.Load();
            }
            catch (System.Exception ex)
            {
                m_UserSettings = new UserSettings();
                Tracer.WriteLine("Load User Settings Exception. Default loaded");
                Tracer.WriteLine(ex.ToString());
                Tracer.WriteLine(ex.StackTrace + "");

            }
            //******************************************

            rowDef_Mode3.Height = new GridLength(0, GridUnitType.Pixel);
            // Starts the mode slider in its three-position layout with the third row hidden. The
            // v2 and pro fill methods later show that row and rename the labels, and the v1 and
            // NFC fill methods set this layout again.
            textBlock_Mode2.Text = "Roll Over";

            // FindResource throws if a key is missing. Because this runs in the constructor, a
            // missing key would stop the window from being created at all.
            sRunning = FindResource("strLF_StateRunning").ToString();
            sSuccess = FindResource("strLF_Success").ToString();
            sWaiting = FindResource("strLF_StateWaiting").ToString();
        }

        /// <summary>
        /// Opens the reader and starts reader detection. If the port does not open, the method
        /// returns after marking the step log failed: no commands are queued and nothing more
        /// happens. The start button is enabled later, by the READER READY result.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ClearForm();

            // Reuses the step window if it already exists. Otherwise it is created with this
            // window as Owner, so WPF closes and minimizes it together with this one.
            if (m_loggingForm != null)
            {
                m_loggingForm.ClearControls();
            }
            else
            {
                m_loggingForm = new WorkFlowWindow() { Owner = this };
                SetLoggingWindowLocation(m_loggingForm);
                m_loggingForm.Show();
            }


            //Load saved Settings
            ReaderConnectionSettings readerConSettings;
            // Without saved reader settings, fixed default values are used. The numbers go to
            // InterfaceControl unchanged.
            if (ReaderConnectionSettings.ExistReaderConnectionSettings())
            {
                readerConSettings = ReaderConnectionSettings.Load();
            }
            else
            {
                readerConSettings = new ReaderConnectionSettings()
                {
                    InterfaceType = 1356,
                    PortType = 4,
                    ProtocolType = 3
                };
            }

            Tracer.WriteLine("ReaderConnection Settings loaded");
            Tracer.WriteLine(string.Format("Values-- Frequency: {0}, ProtocolType: {1}, AutoOff: {2:X}, TagSystem: {3:X}",
                                    readerConSettings.InterfaceType, readerConSettings.ProtocolType, readerConSettings.AutoOff, readerConSettings.TagSystem));

            //try to dispose old one
            if (m_RFIDReader != null) m_RFIDReader.Dispose();
            
            //Reset the StatusLEDs for the TELID300 commands
            Cmds.LastStatusLED = 1;

            //create real interface
            m_RFIDReader = new InterfaceControl(readerConSettings);
            Tracer.WriteLine("InterfaceControl initialized");

            // Both handlers are attached before any command is queued. PreCommandExecute rewrites
            // search commands just before they are sent, and CommandResultChanged drives each next
            // step, so commands queued without them would run without either.
            m_RFIDReader.CommandResultChanged += IntControl_CommandResultChanged;
            m_RFIDReader.PreCommandExecute += IntControl_PreCommandExecute;


            m_loggingForm.AddControl("OPEN_PORT", FindResource("strLF_DescriptionOpenPort").ToString(), WorkFlowControl.OperationStates.RUNNING, sRunning, false);

            // If opening fails, the communication thread is never started and no detection
            // commands are queued.
            if (!m_RFIDReader.OpenPort())
            {
                m_loggingForm.SetOperationFailed(FindResource("strLF_OpenFailed").ToString());
                Tracer.WriteLine("Error opening port");
                return;
            }
            else
            {
                label_Status.Text = string.Format(FindResource("strLF_OpenSuccess").ToString());
                m_loggingForm.SetStepOKAY_NextRUNNING("OPEN_PORT", FindResource("strLF_OpenSuccess").ToString(), "", "");
                Tracer.WriteLine("Port opened");
            }


            //Control the InterfaceControl Communication Thread by itself
            m_RFIDReader.StartCommunicationThread(false);
            Tracer.WriteLine("InterfaceControl Communication Thread started");

            Tracer.WriteLine(string.Format("AutoOff set: {0}", m_RFIDReader.SetAutoOffBeforeStart));

            m_loggingForm.AddControl("READER_CHECK", FindResource("strLF_DescriptionCheckReader").ToString(), WorkFlowControl.OperationStates.RUNNING, sRunning, false);

            // Queues the reader detection commands. Results named READER-ID, EEPROM 0xE0/0xEF,
            // READER GET HW INFO, EEPROM 0x00-0x3F and READER READY are handled by name in the
            // result handler.
            m_RFIDReader.StartSendingCommands(Cmds.Get_ReaderDetect(m_RFIDReader));
            Tracer.WriteLine("Commands to Check Reader and TELID Freishaltung added");
            Tracer.WriteLine("Window Loaded");

        }

        /// <summary>
        /// Saves the used-tag list and, if a reader exists, queues the reader's dispose commands,
        /// built from the scan-on-key and SPC flags. In that case the tracer is left open; the
        /// result handler closes it in its DISPOSE case. Without a reader, the tracer is closed
        /// here at once.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            Tracer.WriteLine("Closing EventHandler");

            //Shutting down reader object

            WrongBlockErrorLogger.Dispose();
            Owner = null;

            // Saved here instead of on every change, so tag types recorded by
            // SetLastUsedTELIDAndAddList during the session are written once, on close.
            m_UsedTelidSettings.Save();
            Tracer.WriteLine("Settings saved");


            if (m_RFIDReader != null)
            {
                    m_RFIDReader.StartSendingCommands(Cmds.Get_DisposeCommands(m_RFIDReader, TELIDProtocol.ReaderID.IsScanOnlyOnKeyEnabled, TELIDProtocol.ReaderID.IsSpcMode  ));
                
                Tracer.WriteLine("Closed");
            }
            else
            {
                Tracer.WriteLine("Closed");
                Tracer.Dispose();
            }
        }


      
        /// <summary>
        /// Escape closes the window, which in turn runs Window_Closing and its reader shutdown.
        /// </summary>
        private void Window_PreviewKeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                this.Close();
            }
        }


        /// <summary>
        /// Keeps the step window next to the right edge of this window whenever it moves.
        /// </summary>
        private void Window_LocationChanged(object sender, EventArgs e)
        {
            if (m_loggingForm != null)
            {
                SetLoggingWindowLocation(m_loggingForm);
            }
        }


        /// <summary>
        /// Closing goes through the same Window_Closing path as Escape or the title bar.
        /// </summary>
        private void Button_BackToMain_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Queues the block reads for an HF tag once its option bits have arrived, picking the
        /// sequence by TelidTechno (v1 or v2). An Unknown type ends the read with a message and an
        /// LED-off command. Each workflow step is added in the order its command runs. The list
        /// ends with the name-only FILL UI WITH PARAMETERS command, whose result fills the form
        /// from the stored blocks.
        /// </summary>
        void TELID_PcVcRead001()
        {
            Tracer.WriteLine("PCVCRead EventHandler");
            // m_TelidInfo was built from the serial number on search and completed by the PCPV
            // result. Unknown here means it did not resolve to a supported type.
            if (m_TelidInfo.EnumType == SupportedTELIDConstants.SupportedTELID_Enum.Unknown)
            {
                Tracer.WriteLine("TELID not supported");
                m_loggingForm.SetOperationFailed(FindResource("strLF_TELIDNotSupported").ToString());
                List<Command> switchOffLEDCommand = new List<Command>();
                switchOffLEDCommand.AddRange(Cmds.Get_ReaderTurnOffLED(m_RFIDReader).ToArray());
                m_RFIDReader.StartSendingCommands(switchOffLEDCommand);

                this.SetProgressBarIndeterminate(false);
                // The message box goes through Dispatcher.Invoke because this runs on the reader's
                // result thread. The button is re-enabled here because no COMPLETED result will
                // follow on this path.
                this.Dispatcher.Invoke(new Action(() => { MessageBox.Show(this, FindResource("strMessageBox_TelidNotSupported").ToString(), "", MessageBoxButton.OK, MessageBoxImage.Information); }));

                SetButtonEnabled(true);

                return;
            }

            //m_TelidInfo has now all Constant assigned
            UpdateTelidProduct(m_TelidInfo.ProductName);
            // Records the type in the used-tag list, which Window_Closing writes to disk.
            m_UsedTelidSettings.SetLastUsedTELIDAndAddList(m_TelidInfo.EnumType);
            
            List<Command> lstReaderCommands = new List<Command>();
            try
            {
                lstReaderCommands.AddRange(Cmds.Get_ReaderTurnOnLED(m_RFIDReader).ToArray());


            //Request device specific details like Unit, Channel Count and Measurement Mode

                switch (m_TelidInfo.TelidTechno)
                {
                    // v1 tags: the EEPROM address and I2C setting come first, then calibration or
                    // offset blocks depending on the type, then general block 0 and the status
                    // block.
                    case TelidTechnologyType.Hf001_v1:
                        Tracer.WriteLine("Is OLD TELID");

                        m_loggingForm.AddControl("TELID_EEPROM_ADDR_SET", FindResource("strLF_DescriptionSetEEPROMAddress").ToString(), WorkFlowControl.OperationStates.RUNNING, sRunning, false);

                        //Set TELID EEPROM & I2C speed in standard
                        switch (m_TelidInfo.EnumType)
                        {
                            // The two 1024 variants get different address and flag values from
                            // every other v1 type. The result handler also ignores a failed Set
                            // TELID EEPROM Address for exactly these two.
                            case SupportedTELIDConstants.SupportedTELID_Enum.T341_1024:
                            case SupportedTELIDConstants.SupportedTELID_Enum.T343_1024:
                                lstReaderCommands.AddRange(Cmds.Get_ReaderSetI2C(m_RFIDReader, 164, false));
                                break;
                            default:
                                lstReaderCommands.AddRange(Cmds.Get_ReaderSetI2C(m_RFIDReader, 160, true));
                                break;
                        }

                        switch (m_TelidInfo.EnumType)
                        {
                            case SupportedTELIDConstants.SupportedTELID_Enum.T311:
                            case SupportedTELIDConstants.SupportedTELID_Enum.T311_ac:
                            case SupportedTELIDConstants.SupportedTELID_Enum.T311_ac2:
                            case SupportedTELIDConstants.SupportedTELID_Enum.T314_ac2:
                            case SupportedTELIDConstants.SupportedTELID_Enum.T314_ac:
                            case SupportedTELIDConstants.SupportedTELID_Enum.T311_ext:
                                //+Read Block 236+237 Calibration
                                lstReaderCommands.AddRange(Cmds.Get_TELID64_ReadBlock(m_RFIDReader, 236, "TELID read calibration block "));
                                // Both calibration blocks share one operation name. The result
                                // handler therefore cannot tell them apart and passes each to
                                // AddCalibrationBytes in the order received, 236 first.
                                lstReaderCommands.AddRange(Cmds.Get_TELID64_ReadBlock(m_RFIDReader, 237, "TELID read calibration block "));
                                break;
                            case SupportedTELIDConstants.SupportedTELID_Enum.T311_ace:
                                // T311_ace also reads three initialization blocks with raw command
                                // 0xA3 before its calibration blocks. All three share one name, so
                                // AddInitBytes gets blocks 3, 4 and 5 told apart only by their
                                // order.
                                lstReaderCommands.Add(new Command("TELID read initialization block (iID-L)", m_RFIDReader.get3000Command(0xA3, new byte[] { 3 })));
                                lstReaderCommands.Add(new Command("TELID read initialization block (iID-L)", m_RFIDReader.get3000Command(0xA3, new byte[] { 4 })));
                                lstReaderCommands.Add(new Command("TELID read initialization block (iID-L)", m_RFIDReader.get3000Command(0xA3, new byte[] { 5 })));


                                //+Read Block 236+237 Calibration
                                lstReaderCommands.AddRange(Cmds.Get_TELID64_ReadBlock(m_RFIDReader, 236, "TELID read calibration block "));
                                lstReaderCommands.AddRange(Cmds.Get_TELID64_ReadBlock(m_RFIDReader, 237, "TELID read calibration block "));
                                break;
                            // These types read only block 254 as offset data, under the same
                            // calibration operation name, so it also ends up in
                            // AddCalibrationBytes.
                            case TELIDProtocol.SupportedTELIDConstants.SupportedTELID_Enum.T343:
                            case TELIDProtocol.SupportedTELIDConstants.SupportedTELID_Enum.T341_512:
                            case TELIDProtocol.SupportedTELIDConstants.SupportedTELID_Enum.T341_256:
                            case SupportedTELIDConstants.SupportedTELID_Enum.T341_1024:
                            case SupportedTELIDConstants.SupportedTELID_Enum.T343_1024:
                                //+Read Block 254 Offset
                                lstReaderCommands.AddRange(Cmds.Get_TELID64_ReadBlock(m_RFIDReader, 254, "TELID read calibration block "));
                                break;
                            default:
                                break;
                        }

                        // General block 0 and the status block are queued after the calibration
                        // reads and before the fill command, which needs both of them in
                        // m_TelidInfo.
                        lstReaderCommands.AddRange(Cmds.Get_TELID64_ReadBlock(m_RFIDReader, 0, "Read Block: TELIDv1 general block"));
                        m_loggingForm.AddControl("TELID_GENERAL", FindResource("strLF_DescriptionReadProgramParameters").ToString(), WorkFlowControl.OperationStates.WAITING, sWaiting, false);

                        lstReaderCommands.AddRange(Cmds.Get_TELID64_ReadBlock(m_RFIDReader, Const001.STATUS_BLOCK_NUMBER, "Read Block: TELIDv1 status block"));
                        m_loggingForm.AddControl("TELID_STATE", FindResource("strLF_DescriptionReadTELIDState").ToString(), WorkFlowControl.OperationStates.WAITING, sWaiting, false);
                        break;

                    // v2 tags: a fixed address setting, optional extra initialization blocks, then
                    // general block 0, calibration block 3, offset block 4, the status block and
                    // the sensor block.
                    case TelidTechnologyType.Hf001_v2:
                        Tracer.WriteLine("Is NEW TELID");

                        //Set TELID EEPROM & I2C speed in standard

                        m_loggingForm.AddControl("TELID_EEPROM_ADDR_SET", FindResource("strLF_DescriptionSetEEPROMAddress").ToString(), WorkFlowControl.OperationStates.RUNNING, sRunning, false);
                        lstReaderCommands.AddRange(Cmds.Get_ReaderSetI2C(m_RFIDReader, 160, true));

                        //Workaround: Zusätzliche Initialization Blöcke auslesen
                        if ((m_TelidInfo.EnumType == SupportedTELIDConstants.SupportedTELID_Enum.T343_HTK) && m_UserSettings.T343_UseAmplificationOffset)
                        {
                            // Four initialization blocks (3 to 6) are read only for T343_HTK, and
                            // only while the user setting T343_UseAmplificationOffset is on.
                            lstReaderCommands.Add(new Command("TELID read initialization block (iID-L)", m_RFIDReader.get3000Command(0xA3, new byte[] { 3 })));
                            lstReaderCommands.Add(new Command("TELID read initialization block (iID-L)", m_RFIDReader.get3000Command(0xA3, new byte[] { 4 })));
                            lstReaderCommands.Add(new Command("TELID read initialization block (iID-L)", m_RFIDReader.get3000Command(0xA3, new byte[] { 5 })));
                            lstReaderCommands.Add(new Command("TELID read initialization block (iID-L)", m_RFIDReader.get3000Command(0xA3, new byte[] { 6 })));
                        }


                        //Read out General Block 0
                        lstReaderCommands.AddRange(Cmds.Get_TELID128_ReadBlock(m_RFIDReader, m_TelidInfo, 0, "Read Block: TELIDv2 general block"));
                        m_loggingForm.AddControl("TELID_GENERAL", FindResource("strLF_DescriptionReadProgramParameters").ToString(), WorkFlowControl.OperationStates.WAITING, sWaiting, false);

                            //+Read Block 3 Calibration
                            lstReaderCommands.AddRange(Cmds.Get_TELID128_ReadBlock(m_RFIDReader, m_TelidInfo, 3, "TELID read calibration block "));

                            //+Read Block 4 Offset
                            lstReaderCommands.AddRange(Cmds.Get_TELID128_ReadBlock(m_RFIDReader, m_TelidInfo, 4, "TELID read calibration block "));
                        
                        
                        //Read out status block
                        lstReaderCommands.AddRange(Cmds.Get_TELID128_ReadBlock(m_RFIDReader, m_TelidInfo, Const001v2.STATUS_BLOCK_NUMBER, "Read Block: TELIDv2 status block"));
                        m_loggingForm.AddControl("TELID_STATE", FindResource("strLF_DescriptionReadTELIDState").ToString(), WorkFlowControl.OperationStates.WAITING, sWaiting, false);

                        //Read out sensor block
                        lstReaderCommands.AddRange(Cmds.Get_TELID128_ReadBlock(m_RFIDReader, m_TelidInfo, Const001v2.SENSOR_BLOCK_NUMBER, "Read Block: TELIDv2 sensor block"));
                        m_loggingForm.AddControl("TELID_SENSOR", FindResource("strLF_DescriptionReadSensorParameters").ToString(), WorkFlowControl.OperationStates.WAITING, sWaiting, false);
                        break;

                    default: break;
                }


                if (lstReaderCommands.Count > 0)
                {

                    // FILL UI WITH PARAMETERS carries no bytes. Its result tells the handler to
                    // fill the form, and it comes after every block queued above it in this list.
                    lstReaderCommands.Add(new Command("FILL UI WITH PARAMETERS"));
                    m_loggingForm.AddControl("SW_FILL_UI", FindResource("strLF_DescriptionFillingUI").ToString(), WorkFlowControl.OperationStates.WAITING, sWaiting, false);

                    //Update Step ID String in Status Bar
                    m_loggingForm.AddControl("TELID_WRITE_READER_ID", FindResource("strLF_DescriptionWriteReaderID").ToString(), WorkFlowControl.OperationStates.WAITING, sWaiting, false);
                    // From here on, each result arrives in IntControl_CommandResultChanged. The
                    // SW_FILL_UI and TELID_WRITE_READER_ID steps added just before are marked
                    // there.
                    m_RFIDReader.StartSendingCommands(lstReaderCommands);

                }
                Tracer.WriteLine("Start reading TELID parameters");
            }
            catch (Exception ex)
            {
                // Errors while building the list are traced and shown as a failed operation. The
                // inner try keeps a failure of the step window itself from leaving this method.
                try { m_loggingForm.SetOperationFailed(FindResource("strLF_EventHandlerException").ToString()); }
                catch { }
                Tracer.WriteLine(ex.ToString());
                Tracer.WriteLine(ex.StackTrace + "");
            }
        }
        

        /// <summary>
        /// Handles a pro tag found by the pro search. It builds m_TelidInfo from the tag's UID and
        /// checks that the type is supported and that ReaderID.IsTproActivated is set (by the
        /// FREISCHALTUNG Tpro result). It then queues the enable process for that UID, five
        /// consecutive block reads from block 0, the fill step, and antenna/LED off followed by
        /// COMPLETED.
        /// </summary>
        void TELID_PcVcReadPro(UID_QCMICS _tag)
        {
            bool isSupported = false;

            m_TelidInfo = TelidInfo.InitFromTelidDinSerial(_tag);

            if (m_TelidInfo.EnumType != SupportedTELIDConstants.SupportedTELID_Enum.Unknown)
            {
                isSupported = true;
            }

            if (!isSupported)
            {
                // When the tag is unsupported or not activated, the user is told and the failure
                // counts toward the 40-failure search cutoff. A fresh search is queued so scanning
                // goes on.
                this.Dispatcher.Invoke(new Action(() => { MessageBox.Show(this, FindResource("strMessageBox_TelidNotSupported").ToString(), "", MessageBoxButton.OK, MessageBoxImage.Information); }));
                Cmds.SearchFailCounter++;
                this.m_RFIDReader.StartSendingCommands(Cmds.Get_TELID_Search(m_RFIDReader));
                return;
            }

            if (!ReaderID.IsTproActivated)
            {
                this.Dispatcher.Invoke(new Action(() => { MessageBox.Show(this, FindResource("strMessageBox_TelidProActivationMissing").ToString(), "", MessageBoxButton.OK, MessageBoxImage.Information); }));
                Cmds.SearchFailCounter++;
                this.m_RFIDReader.StartSendingCommands(Cmds.Get_TELID_Search(m_RFIDReader));
                return;
            }

            UpdateTelidSerialNumber(m_TelidInfo.SerialNumberString);
            UpdateTelidProduct(m_TelidInfo.ProductName);
            m_UsedTelidSettings.SetLastUsedTELIDAndAddList(m_TelidInfo.EnumType);

            // The search and product-info steps are both completed here because a pro tag's type
            // comes from its UID alone; this path sends no separate PCPV read.
            m_loggingForm.SetStepOKAY_NextRUNNING("TELID_SEARCH", string.Format(FindResource("strLF_TELIDUIDFoundStringFormat").ToString(), m_TelidInfo.SerialNumberString), sRunning, "");
            m_loggingForm.SetStepOKAY_NextRUNNING("TELID_PRODUCT_INFO", m_TelidInfo.ProductInfo_Logging, sRunning, "");

            List<Command> cmdCollection = new List<Command>();
            try
            {
                Tracer.WriteLine("Is PRO TELID");
                

                cmdCollection.AddRange(Cmds.Get_ReaderTurnOffAntenna(m_RFIDReader));
                cmdCollection.AddRange(Cmds.Get_ReaderTurnOnLED(m_RFIDReader));

                cmdCollection.AddRange(Cmds.Get_TELIDpro_EnableProcess(m_RFIDReader, _tag.UIDString, false, null));

                m_loggingForm.AddControl("TELID_REMARKS", FindResource("strLF_DescriptionReadRemarks").ToString(), WorkFlowControl.OperationStates.RUNNING, sRunning, false);

                // The five names are given to blocks 0 to 4 in order. Each name has its own result
                // case with a header compare and its own setter on m_TelidInfo.
                cmdCollection.AddRange(Cmds.Get_TELID128_ReadBlocks(m_RFIDReader, m_TelidInfo, 0x00, 5,
                       "Read Block: TELIDpro general block",
                       "Read Block: TELIDpro programming data",
                       "Read Block: TELIDpro sensor block",
                       "Read Block: TELIDpro status block",
                       "Read Block: TELID limit data"));

                cmdCollection.Add(new Command("FILL UI WITH PARAMETERS"));

                //Update Step ID String in Status Bar
                m_loggingForm.AddControl("TELID_GENERAL", FindResource("strLF_DescriptionReadProgramParameters").ToString(), WorkFlowControl.OperationStates.WAITING, sWaiting, false);
                m_loggingForm.AddControl("TELID_SENSOR", FindResource("strLF_DescriptionReadSensorParameters").ToString(), WorkFlowControl.OperationStates.WAITING, sWaiting, false);
                m_loggingForm.AddControl("TELID_STATE", FindResource("strLF_DescriptionReadTELIDState").ToString(), WorkFlowControl.OperationStates.WAITING, sWaiting, false);

                m_loggingForm.AddControl("SW_FILL_UI", FindResource("strLF_DescriptionFillingUI").ToString(), WorkFlowControl.OperationStates.WAITING, sWaiting, false);

                // Antenna and LED are switched off before COMPLETED, whose result is what
                // re-enables the Read Status button.
                cmdCollection.AddRange(Cmds.Get_ReaderTurnOffAntennaAndLED(m_RFIDReader));
                cmdCollection.Add(new Command("COMPLETED"));

                m_RFIDReader.StartSendingCommands(cmdCollection);
                Tracer.WriteLine("Start reading UHF TELID parameters");
            }
            catch (Exception ex)
            {
                try { m_loggingForm.SetOperationFailed(FindResource("strLF_EventHandlerException").ToString()); }
                catch { }
                Tracer.WriteLine(ex.ToString());
                Tracer.WriteLine(ex.StackTrace + "");
            }
        }


        /// <summary>
        /// Handles a UHF tag chosen by GetSelectedUhfTelid. It does the same support check as the
        /// pro path, then queues the transfer-session wake-up for Cmds.EpcBytes (set just before by
        /// GetSelectedUhfTelid), calibration blocks 3 and 4, the sensor block, general block 0,
        /// status block 5 and the fill step.
        /// </summary>
        void TELID_PcVcReadUhf(UID_QCMICS _tag)
        {
            bool isSupported = false;

            m_TelidInfo = TelidInfo.InitFromTelidDinSerial(_tag);

            if (m_TelidInfo.EnumType != SupportedTELIDConstants.SupportedTELID_Enum.Unknown)
            {
                isSupported = true;
            }

            if (!isSupported)
            {
                this.Dispatcher.Invoke(new Action(() => { MessageBox.Show(this, FindResource("strMessageBox_TelidNotSupported").ToString(), "", MessageBoxButton.OK, MessageBoxImage.Information); }));
                Cmds.SearchFailCounter++;
                this.m_RFIDReader.StartSendingCommands(Cmds.Get_TELID_Search(m_RFIDReader));
                return;
            }

            UpdateTelidSerialNumber(m_TelidInfo.SerialNumberString);
            UpdateTelidProduct(m_TelidInfo.ProductName);
            m_UsedTelidSettings.SetLastUsedTELIDAndAddList(m_TelidInfo.EnumType);

            m_loggingForm.SetStepOKAY_NextRUNNING("TELID_SEARCH", string.Format(FindResource("strLF_TELIDUIDFoundStringFormat").ToString(), m_TelidInfo.SerialNumberString), sRunning, "");
            m_loggingForm.SetStepOKAY_NextRUNNING("TELID_PRODUCT_INFO", m_TelidInfo.ProductInfo_Logging, sRunning, "");

            List<Command> cmdCollection = new List<Command>();
            try
            {
                Tracer.WriteLine("Is UHF TELID");

                //Request device specific details like Unit, Channel Count and Measurement Mode
                cmdCollection.AddRange(Cmds.Get_ReaderTurnOnLED(m_RFIDReader).ToArray());

                //TRNSF-Start Session
                cmdCollection.AddRange(UhfTransferCmds.GetDownloadRegisterWakeUpAndCheckCommands(m_RFIDReader, Cmds.EpcBytes));

                // Blocks 3 and 4 share the calibration operation name and reach
                // AddCalibrationBytes in this order.
                cmdCollection.AddRange(Cmds.Get_TELID128_ReadBlock(m_RFIDReader, m_TelidInfo, 3, "TELID read calibration block "));
                cmdCollection.AddRange(Cmds.Get_TELID128_ReadBlock(m_RFIDReader, m_TelidInfo, 4, "TELID read calibration block "));

                // Here the sensor block is read before the general block, unlike on HF v2. Each
                // block has its own operation name, though, so the result cases do not depend on
                // the order.
                cmdCollection.AddRange(Cmds.Get_TELID128_ReadBlock(m_RFIDReader, m_TelidInfo, Const001v2.SENSOR_BLOCK_NUMBER, "Read Block: TELIDv2 sensor block"));
                m_loggingForm.AddControl("TELID_SENSOR", FindResource("strLF_DescriptionReadSensorParameters").ToString(), WorkFlowControl.OperationStates.WAITING, sWaiting, false);

                cmdCollection.AddRange(Cmds.Get_TELID128_ReadBlock(m_RFIDReader, m_TelidInfo, 0, "Read Block: TELIDv2 general block"));
                m_loggingForm.AddControl("TELID_GENERAL", FindResource("strLF_DescriptionReadProgramParameters").ToString(), WorkFlowControl.OperationStates.WAITING, sWaiting, false);

                cmdCollection.AddRange(Cmds.Get_TELID128_ReadBlock(m_RFIDReader, m_TelidInfo, 5, "Read Block: TELIDv2 status block"));
                m_loggingForm.AddControl("TELID_STATE", FindResource("strLF_DescriptionReadTELIDState").ToString(), WorkFlowControl.OperationStates.WAITING, sWaiting, false);
               
                cmdCollection.Add(new Command("FILL UI WITH PARAMETERS"));

                //Update Step ID String in Status Bar
                m_loggingForm.AddControl("SW_FILL_UI", FindResource("strLF_DescriptionFillingUI").ToString(), WorkFlowControl.OperationStates.WAITING, sWaiting, false);

                m_loggingForm.AddControl("TELID_WRITE_READER_ID", FindResource("strLF_DescriptionWriteReaderID").ToString(), WorkFlowControl.OperationStates.WAITING, sWaiting, false);

                // The sensor step is set running at once because it is the first step marked by a
                // result on this path.
                m_loggingForm.SetStepRUNNING("TELID_SENSOR", sRunning, "----");

                m_RFIDReader.StartSendingCommands(cmdCollection);
                Tracer.WriteLine("Start reading UHF TELID parameters");
            }
            catch (Exception ex)
            {
                try { m_loggingForm.SetOperationFailed(FindResource("strLF_EventHandlerException").ToString()); }
                catch { }
                Tracer.WriteLine(ex.ToString());
                Tracer.WriteLine(ex.StackTrace + "");
            }
        }

        
        /// <summary>
        /// Checks the first NDEF record of an NFC tag as a serial-number string and, if it is
        /// supported, queues the NDEF status read. It returns false when the records are null,
        /// there are not one or two of them, the payload lacks either prefix, or the type is
        /// Unknown; a new search is already queued in that case. It also returns false if queuing
        /// throws, after the antenna and LED are switched off.
        /// </summary>
        bool TELID_PcVcReadNfc(NdefMessageTlv.NDEF_Record[] _NDEFrecords)
        {
            bool isSupported = false;
            string serNum = "";

            if (_NDEFrecords != null)
            {
                if (_NDEFrecords.Length == 1 || _NDEFrecords.Length == 2)
                {
                    // The payload is read as ASCII. The text UID=25SQCMICS… becomes 25SQCMICS…
                    // once UID= is removed, and only then is it handed to InitFromTelidDinSerial.
                    serNum = ASCII.FromByteArray(_NDEFrecords[0].PayloadBytes);
                    if (serNum.StartsWith("UID="))
                    {
                        serNum = serNum.Replace("UID=", "");

                        if (serNum.StartsWith("25SQCMICS"))
                        {
                            m_TelidInfo = TelidInfo.InitFromTelidDinSerial(serNum);
                            if (m_TelidInfo.EnumType != SupportedTELIDConstants.SupportedTELID_Enum.Unknown)
                            {
                                isSupported = true;
                            }
                        }
                    }
                }
            }

            if (!isSupported)
            {
                this.Dispatcher.Invoke(new Action(() => { MessageBox.Show(this, FindResource("strMessageBox_TelidNotSupported").ToString(), "", MessageBoxButton.OK, MessageBoxImage.Information); }));
                Cmds.SearchFailCounter++;
                this.m_RFIDReader.StartSendingCommands(Cmds.Get_TELID_Search(m_RFIDReader));
                return isSupported;
            }

            UpdateTelidSerialNumber(m_TelidInfo.SerialNumberString);
            UpdateTelidProduct(m_TelidInfo.ProductName);
            m_UsedTelidSettings.SetLastUsedTELIDAndAddList(m_TelidInfo.EnumType);

            m_loggingForm.SetStepOKAY_NextRUNNING("TELID_SEARCH", string.Format(FindResource("strLF_TELIDUIDFoundStringFormat").ToString(), m_TelidInfo.SerialNumberString), sRunning, "");
            m_loggingForm.SetStepOKAY_NextRUNNING("TELID_PRODUCT_INFO", m_TelidInfo.ProductInfo_Logging, sRunning, "");

            // The decoder is cleared so that NextBlockToRead and StillToRead, passed below,
            // describe a fresh read rather than the tail of the serial-number message.
            m_NfcTlvDecoder.Clear();
            List<Command> lstReaderCommands = new List<Command>();
            try
            {
                Tracer.WriteLine("Is NFC TELID");

                //Request device specific details like Unit, Channel Count and Measurement Mode
                lstReaderCommands.AddRange(Cmds.Get_ReaderTurnOnLED(m_RFIDReader).ToArray());
                // The status read's name starts with TELIDnfc_NDEF. The result handler therefore
                // queues it again in chunks until the decoder has nothing left to read, and only
                // then runs the status case.
                lstReaderCommands.AddRange(Cmds.Get_TELIDnfc_StartReadNdef(m_RFIDReader, false, m_NfcTlvDecoder.NextBlockToRead, m_NfcTlvDecoder.StillToRead, "TELIDnfc_NDEF Read TELID.nfc Status", ReaderID.SupportsNewTransparent));
                m_loggingForm.AddControl("TELID_STATE", FindResource("strLF_DescriptionReadTELIDState").ToString(), WorkFlowControl.OperationStates.RUNNING, sRunning, false);

                lstReaderCommands.Add(new Command("FILL UI WITH PARAMETERS"));

                //Update Step ID String in Status Bar
                m_loggingForm.AddControl("SW_FILL_UI", FindResource("strLF_DescriptionFillingUI").ToString(), WorkFlowControl.OperationStates.WAITING, sWaiting, false);


                if (lstReaderCommands.Count > 0)
                {
                    m_RFIDReader.StartSendingCommands(lstReaderCommands);
                }
                Tracer.WriteLine("Start reading NFC TELID parameters");
                return isSupported;
            }
            catch (Exception ex)
            {
                try { m_loggingForm.SetOperationFailed(FindResource("strLF_EventHandlerException").ToString()); }
                catch { }
                TurnOffAntennaAndLED();
                Tracer.WriteLine(ex.ToString());
                Tracer.WriteLine(ex.StackTrace + "");
            }
            return false;
        }

        /// <summary>
        /// Interprets the tag's reply to the shock-event request. Only a first record of response
        /// type GET_SHOCK_EVENTS is accepted. With at least one event, the alarm text and last
        /// timestamp are appended to the status label; then antenna and LED off and COMPLETED are
        /// queued. Any other reply marks the operation failed. Null or empty records throw into the
        /// catch, which marks the operation failed as well.
        /// </summary>
        void TELID_NfcShockEventInfoRead(NdefMessageTlv.NDEF_Record[] _NDEFrecords)
        {
            try
            {

                if (_NDEFrecords == null)
                {
                    throw new Exception("No NDEF Record found");
                }

                if (_NDEFrecords.Length >= 1)
                {
                    if (HfNfc_ResponseFunctions.GetResponseType(_NDEFrecords[0].PayloadBytes) == HfNfc_ResponseType.GET_SHOCK_EVENTS)
                    {
                        HfNfc_ShockEvent shockEventInfo = new HfNfc_ShockEvent(_NDEFrecords[0].PayloadBytes);
                        if (shockEventInfo.NumberShockEvents > 0)
                        {
                            this.Dispatcher.Invoke(new Action(() =>
                            {
                                label_TELIDStatus.Text += FindResource("strShockAlarm").ToString() + "\n";
                                label_TELIDStatus.Text += "\t" + shockEventInfo.LastTimestamp.ToString("yyyy-MM-dd HH:mm:ss");
                            }));
                        }

                        m_loggingForm.SetStepOKAY_NextRUNNING("READ TELID392.nfc SHOCK", sSuccess, sRunning, "");

                        List<Command> lstReaderCommands = new List<Command>();
                        lstReaderCommands.AddRange(Cmds.Get_ReaderTurnOffAntennaAndLED(m_RFIDReader));
                        lstReaderCommands.Add(new Command("COMPLETED"));

                        m_RFIDReader.StartSendingCommands(lstReaderCommands);
                        Tracer.WriteLine("Start Writing Acces ReaderID and Reading Remarks (if any)");

                    }
                    else
                    {
                        m_loggingForm.SetOperationFailed(FindResource("strLF_ErrorParameters").ToString());
                        this.SetProgressBarIndeterminate(false);
                        SetButtonEnabled(true);
                        // No LED-off command is queued here; the flag defers it to the next result
                        // that reports 0xFE.
                        m_turnLEDOff = true;
                    }
                }
                else
                {
                    throw new Exception("Not enough NDEF Records found");
                }
            }
            catch (Exception ex)
            {
                try { m_loggingForm.SetOperationFailed(FindResource("strLF_ErrorParameters").ToString()); }
                catch { }
                Tracer.WriteLine("Exception");
                Tracer.WriteLine(ex.ToString());
                Tracer.WriteLine(ex.StackTrace + "");

                try
                {
                    this.SetProgressBarIndeterminate(false);
                    SetButtonEnabled(true);
                }
                catch { }
            }
        }


        /// <summary>
        /// Called just before each command is sent, and edits the command in place. The five search
        /// names form a cycle: a command named Search for TELID is sent as the UHF EPC read, and if
        /// the same command runs again it becomes the pro search, then an LED toggle, then the NFC
        /// search, then the HF search, and so on. While Cmds.SkipWriteCommands is set, write-phase
        /// commands are also neutralized here.
        /// </summary>
        void IntControl_PreCommandExecute(Command _cmd)
        {
            try
            {
                switch (_cmd.Name)
                {
                    case "Search for TELID":
                        _cmd.Name = "Search for TELID UHF";
                        _cmd.Bytes.Clear();
                        _cmd.Bytes.AddRange(m_RFIDReader.getv4Command(0x30, Protocols.iIDv4.UHF_CMDs.ReadEPCCode, new byte[] { Protocols.iIDv4.StdParams.GET_byte, 1 }));
                        // Each rewrite installs a new ErrorHandling, so a probe does not keep the
                        // error settings of the probe before it.
                        _cmd.Error = new CommandInfo.ErrorHandling(false, false, false);
                        break;

                    case "Search for TELID UHF":
                        _cmd.Name = "Search for TELID300pro";
                        _cmd.Bytes.Clear();
                        _cmd.Bytes.AddRange(m_RFIDReader.get3000Command(0xBD, new byte[] { 0xFE, 0x00 }));
                        _cmd.Error = new CommandInfo.ErrorHandling(false, false, false);
                        break;

                    case "Search for TELID300pro":
                        _cmd.Name = "switch LED";

                        // The byte list may be null here; a new list is created instead of
                        // clearing it.
                        if (_cmd.Bytes != null) _cmd.Bytes.Clear();
                        else _cmd.Bytes = new List<byte>();

                        // Sends the current LED state and then flips it, so successive passes send
                        // 1, 0, 1, …. Window_Loaded resets it to 1.
                        _cmd.Bytes.AddRange(m_RFIDReader.get3000Command(0xF4, new byte[] { Cmds.LastStatusLED }));

                        if (Cmds.LastStatusLED == 0) Cmds.LastStatusLED = 1;
                        else Cmds.LastStatusLED = 0;

                        _cmd.Error = new CommandInfo.ErrorHandling(false, false, false);
                        break;

                    case "switch LED":
                        _cmd.Name = "Search for TELID.nfc";
                        _cmd.Bytes.Clear();
                        _cmd.Bytes.AddRange(m_RFIDReader.get3000Command(0xC8, null));
                        _cmd.Error = new CommandInfo.ErrorHandling(false, false, false);
                        break;

                    case "Search for TELID.nfc":
                        _cmd.Name = "Search for TELID";
                        _cmd.Bytes.Clear();
                        _cmd.Bytes.AddRange(m_RFIDReader.get3000Command(0xA1, null));
                        _cmd.Error = new CommandInfo.ErrorHandling(false, false, false);
                        break;

                    // While a skip is pending, the general-block write is renamed so its result
                    // reaches the failed-variant case, which records the failure and continues.
                    // The flag is cleared here whether or not it was set, so at most one write is
                    // renamed.
                    case "Write Block: TELID general":
                        if (Cmds.SkipWriteCommands) _cmd.Name = "Write Block: TELID general failed";
                        Cmds.SkipWriteCommands = false;
                        break;

                    // While skipping, these transfer and check commands lose their bytes: the list
                    // is cleared and set to null.
                    case "TELID UHF TRNSF_WriteDownloadRegister":
                        if (Cmds.SkipWriteCommands)
                        {
                            _cmd.Bytes.Clear();
                            _cmd.Bytes = null;
                        }
                        break;

                    case "TELID UHF Check data uploaded":
                        if (Cmds.SkipWriteCommands)
                        {
                            _cmd.Bytes.Clear();
                            _cmd.Bytes = null;
                        }
                        break;

                    case "TELID UHF TRNSF_ReadDownloadRegister":
                        if (Cmds.SkipWriteCommands)
                        {
                            _cmd.Bytes.Clear();
                            _cmd.Bytes = null;
                        }
                        break;

                    default:
                        // Transfer block writes are matched by prefix because the word address is
                        // part of the name.
                        if (_cmd.Name.StartsWith("TELID UHF Write Transfer Block. Word: 0x"))
                        {
                            if (Cmds.SkipWriteCommands)
                            {
                                _cmd.Bytes.Clear();
                                _cmd.Bytes = null;
                            }
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                Tracer.WriteLine(ex.ToString());
                Tracer.WriteLine(ex.StackTrace + "");
            }
        }
        
        /// <summary>
        /// Central state machine driven by the reader; each command result is dispatched by
        /// operation name. Result 0 runs the success case, which stores data, updates steps and may
        /// queue the next command list. A non-zero result, or a success whose block header failed
        /// the compare, sets doStop and goes to the shared error path: an optional delay, the
        /// search-failure cutoff, 0xFF handling, then error codes per operation. Any exception is
        /// traced and unlocks the UI.
        /// </summary>
        void IntControl_CommandResultChanged(object sender, CommandResultEventArgs e)
        {
            try
            {
                Tracer.WriteCMD_Result((byte)e.Result, e.OperationName);

                bool doStop = false;
                UID_QCMICS pVcUid;




                if (e.Result == 0)
                {
                    // NDEF reads arrive in chunks. While the decoder still expects bytes, the same
                    // read is queued again from NextBlockToRead under the same name, and the
                    // switch below runs only once nothing is left to read.
                    if (e.OperationName.StartsWith("TELIDnfc_NDEF ") && m_NfcTlvDecoder.StillToRead > 0)
                    {
                        m_RFIDReader.StartSendingCommands(Cmds.Get_TELIDnfc_StartReadNdef(m_RFIDReader, false, m_NfcTlvDecoder.NextBlockToRead, m_NfcTlvDecoder.StillToRead, e.OperationName, ReaderID.SupportsNewTransparent));
                        return;
                    }

                    switch (e.OperationName)
                    {
                        case "turn LED on":
                        case "turn LED off":
                        case "switch LED":
                            //No message needed
                            break;

                        // Stores the reader ID. ReaderIDInt is later passed to the general block's
                        // ToArray when the block is written back.
                        case "READER-ID":
                            ReaderID.UpdateReaderInformation_ReaderID(e.Data.ToArray());
                            m_loggingForm.SetStepOKAY_NextRUNNING("READER_CHECK", string.Format(FindResource("strLF_ReaderConnected").ToString(), ReaderID.ReaderIDInt), "", "");
                            Tracer.WriteLine(string.Format("ReaderID: {0}", ReaderID.ReaderIDInt));
                            this.Dispatcher.Invoke(new Action(() => { label_Status.Text = string.Format(FindResource("strLF_ReaderConnected").ToString(), ReaderID.ReaderIDInt); }));
                            break;

                        // A compare mismatch on either EEPROM check cancels the running operation,
                        // shows a warning and ends the process with exit code 0.
                        case "EEPROM 0xE0":
                        case "EEPROM 0xEF":
                            if (!e.CompareOK)
                            {
                                Tracer.WriteLine("Reader Freischaltung!");
                                m_RFIDReader.CancelOperation();

                                this.Dispatcher.Invoke(new Action(() =>
                                {
                                    MessageBox.Show(this, FindResource("strMessageBox_ReaderFreischaltung").ToString(), FindResource("strMessageBox_WarningCaption").ToString(),
                                                        MessageBoxButton.OK, MessageBoxImage.Warning);
                                }));
                                System.Environment.Exit(0);
                            }
                            break;
                        // Records pro activation from the result code. TELID_PcVcReadPro refuses
                        // pro tags until this is set.
                        case "FREISCHALTUNG Tpro":
                            ReaderID.UpdateReaderInformation_TproActivation(e.Result);
                            break;

                        case "READER GET HW INFO":
                            ReaderID.UpdateReaderInformation_GetHwInfo(e.Data.ToArray());
                            break;

                        // In SPC mode, a stop-script command is sent after the configuration bytes
                        // are stored.
                        case "EEPROM 0x00-0x3F":
                            ReaderID.UpdateReaderInformation_GeneralConfigBytes(e.Data.ToArray());

                            if (ReaderID.IsSpcMode)
                            {
                                m_RFIDReader.StartSendingCommands(Cmds.Get_ReaderStopScript(m_RFIDReader));
                            }
                            break;

                        // End of reader detection: this unlocks Read Status. The 0xFF error path
                        // also checks ReaderDetectCompleted before it re-enables the button.
                        case "READER READY":
                            ReaderID.ReaderDetectCompleted = true;
                            SetButtonEnabled(true);
                            break;


                        case "Set TELID EEPROM Address":
                            m_loggingForm.SetStepOKAY_NextRUNNING("TELID_EEPROM_ADDR_SET", sSuccess, sRunning, "");
                            Tracer.WriteLine("TELID EEPROM Address set");
                            break;

                        // The first three data bytes form the serial number, most significant byte
                        // first: bytes 01 02 03 give 3 + 2·256 + 1·65536 = 66051. The counter
                        // reset marks the search as successful. The product-info commands queued
                        // below continue the HF flow in the PCPV and option-bit cases.
                        case "Search for TELID":
                            m_loggingForm.SetStepOKAY_NextRUNNING("TELID_SEARCH", string.Format(FindResource("strLF_TELIDUIDFoundStringFormat").ToString(), (e.Data[2] + e.Data[1] * 256 + e.Data[0] * 65536)), sRunning, "");
                            Tracer.WriteLine(string.Format("TELID {0} found.", (e.Data[2] + e.Data[1] * 256 + e.Data[0] * 65536)));
                            Cmds.SearchFailCounter = 0;

                            if (e.Data != null)
                            {
                                m_TelidInfo = TelidInfo.InitFromTelid001(e.Data[2] + e.Data[1] * 256 + e.Data[0] * 65536);

                                UpdateTelidSerialNumber(m_TelidInfo.SerialNumberString);

                                m_loggingForm.AddControl("TELID_iID-L_SETTINGS", FindResource("strLF_DescriptionSearchingTELIDSettings").ToString(), WorkFlowControl.OperationStates.WAITING, sWaiting, false);

                                m_RFIDReader.StartSendingCommands(Cmds.Get_TELID_HfProductInfo(m_RFIDReader, true, true));

                            }
                            break;

                        case "Read TELID PCPV":
                            m_TelidInfo.SetPcPv001(e.Data[0], e.Data[1], e.Data[2]);

                            m_loggingForm.SetStepOKAY_NextRUNNING("TELID_PRODUCT_INFO", m_TelidInfo.ProductInfo_Logging, sRunning, "");
                            Tracer.WriteLine(m_TelidInfo.ToString());
                            break;

                        // On the option-bits result, HF identification is treated as done, and
                        // TELID_PcVcRead001 queues the block reads for the type now known.
                        case "Read TELID OptionBits":
                            m_loggingForm.SetStepOKAY_NextRUNNING("TELID_iID-L_SETTINGS", string.Format(FindResource("strLF_DescriptionOptionBit").ToString(), e.Data[2]), sRunning, "");
                            Tracer.WriteLine(string.Format("OptionBit: 0x{0:X}", e.Data[2]));

                            
                            TELID_PcVcRead001();
                            
                            break;

                        // v1 blocks have no header compare; they are stored straight into
                        // m_TelidInfo for the fill step.
                        case "Read Block: TELIDv1 general block":
                            m_loggingForm.SetStepOKAY_NextRUNNING("TELID_GENERAL", sSuccess, sRunning, "");
                            Tracer.WriteLine("General block read");

                            m_TelidInfo.SetHfv1_Block0General(e.Data);
                            break;

                        case "Read Block: TELIDv1 status block":
                            m_loggingForm.SetStepOKAY_NextRUNNING("TELID_STATE", sSuccess, sRunning, "");
                            Tracer.WriteLine("Status block read");

                            m_TelidInfo.SetHfv1_BlockFEStatus(e.Data);
                            break;

                        // v2 and pro block reads compare a header in the reply. On a mismatch, the
                        // step shows the first bytes received, the expected header is traced and
                        // logged to WrongBlockErrorLogger, doStop is set and the block is not
                        // stored. The error path below then runs even though the result was 0.
                        case "Read Block: TELIDv2 sensor block":
                            if (!e.CompareOK)
                            {
                                doStop = true;
                                m_loggingForm.UpdateStep("TELID_SENSOR", string.Format(FindResource("strLF_WrongBlockStringFormat").ToString(), HEXString.FromByteArray(e.Data.GetRange(0, 3).ToArray(), " ")));
                                Tracer.WriteLine("Wrong block: " + HEXString.FromByteArray(e.Data.GetRange(0, 3).ToArray(), " ") + ", Expected: 00 06 06");
                                WrongBlockErrorLogger.LogError(m_TelidInfo.ProductName, HEXString.FromByteArray(e.Data.GetRange(0, 3).ToArray(), " "), "00 06 06");
                                break;
                            }
                            else
                            {
                                m_loggingForm.SetStepOKAY_NextRUNNING("TELID_SENSOR", sSuccess, sRunning, "");
                                Tracer.WriteLine("Sensor block read");
                            }

                            m_TelidInfo.SetHfv2_Block6Sensor(e.Data);
                            break;

                        case "Read Block: TELIDv2 general block":
                            if (!e.CompareOK)
                            {
                                doStop = true;
                                m_loggingForm.UpdateStep("TELID_GENERAL", string.Format(FindResource("strLF_WrongBlockStringFormat").ToString(), HEXString.FromByteArray(e.Data.GetRange(0, 3).ToArray(), " ")));
                                Tracer.WriteLine("Wrong block: " + HEXString.FromByteArray(e.Data.GetRange(0, 3).ToArray(), " ") + ", Expected: 00 00 01");
                                WrongBlockErrorLogger.LogError(m_TelidInfo.ProductName, HEXString.FromByteArray(e.Data.GetRange(0, 3).ToArray(), " "), "00 00 01");
                                break;
                            }
                            else
                            {
                                m_loggingForm.SetStepOKAY_NextRUNNING("TELID_GENERAL", sSuccess, sRunning, "");
                                Tracer.WriteLine("General block read");
                            }

                            m_TelidInfo.SetHfv2_Block0General(e.Data);
                            break;

                        case "Read Block: TELIDv2 status block":
                            if (!e.CompareOK)
                            {
                                doStop = true;
                                m_loggingForm.UpdateStep("TELID_STATE", string.Format(FindResource("strLF_WrongBlockStringFormat").ToString(), HEXString.FromByteArray(e.Data.GetRange(0, 3).ToArray(), " ")));
                                Tracer.WriteLine("Wrong block: " + HEXString.FromByteArray(e.Data.GetRange(0, 3).ToArray(), " ") + ", Expected: 00 05 05");
                                WrongBlockErrorLogger.LogError(m_TelidInfo.ProductName, HEXString.FromByteArray(e.Data.GetRange(0, 3).ToArray(), " "), "00 05 05");
                                break;
                            }
                            else
                            {
                                m_loggingForm.SetStepOKAY_NextRUNNING("TELID_STATE", sSuccess, sRunning, "");
                                Tracer.WriteLine("Status block read");
                            }

                            m_TelidInfo.SetHfv2_Block5Status(e.Data);
                            break;

                        // The UID string is the reply read as ASCII, without its first two bytes
                        // and its last byte, so a 20-byte reply gives 17 characters. A match
                        // resets the failure counter and hands over to TELID_PcVcReadPro.
                        case "Search for TELID300pro":
                            if (e.Data != null)
                            {
                                pVcUid = new UID_QCMICS(ASCII.FromByteArray(e.Data.GetRange(2, e.Data.Count - 3)));
                                if (pVcUid != null)
                                {
                                    Cmds.SearchFailCounter = 0;
                                    TELID_PcVcReadPro(pVcUid);
                                }
                                else
                                {
                                    Cmds.SearchFailCounter++;
                                }
                            }
                            break;

                        // Status NDEF from a pro tag: it is stored and shown at once. Any parse or
                        // display error is swallowed, so the remaining block reads still proceed.
                        case "TELID300pro Status NDEF":
                            try
                            {
                                m_TelidInfo.Hfpro_NdefStatus = new Hfpro_NdefStatus(e.Data.ToArray());
                                FillDialogWithParametersProNdefStatus(m_TelidInfo.Hfpro_NdefStatus);
                                m_loggingForm.SetStepOKAY_NextRUNNING("TELID_REMARKS", sSuccess, sRunning, "");
                            }
                            catch
                            {

                            }
                            break;


                        case "Read Block: TELIDpro general block":
                            if (!e.CompareOK)
                            {
                                doStop = true;
                                m_loggingForm.UpdateStep("TELID_GENERAL", string.Format(FindResource("strLF_WrongBlockStringFormat").ToString(), HEXString.FromByteArray(e.Data.GetRange(0, 3).ToArray(), " ")));
                                Tracer.WriteLine("Wrong block: " + HEXString.FromByteArray(e.Data.GetRange(0, 3).ToArray(), " ") + ", Expected: 00 00 00 00");
                                WrongBlockErrorLogger.LogError(m_TelidInfo.ProductName, HEXString.FromByteArray(e.Data.GetRange(0, 4).ToArray(), " "), "00 00 00 00");
                                break;
                            }
                            else
                            {
                                m_loggingForm.SetStepOKAY_NextRUNNING("TELID_GENERAL", sSuccess, sRunning, "");
                                Tracer.WriteLine("General block read");
                            }

                            m_TelidInfo.SetHfpro_Block0General(e.Data);
                            break;

                        // Programming data has no step of its own. A mismatch therefore updates
                        // only the running step, and success only writes a trace line.
                        case "Read Block: TELIDpro programming data":
                            if (!e.CompareOK)
                            {
                                doStop = true;
                                m_loggingForm.UpdateRunning(string.Format(FindResource("strLF_WrongBlockStringFormat").ToString(), HEXString.FromByteArray(e.Data.GetRange(0, 3).ToArray(), " ")));
                                Tracer.WriteLine("Wrong block: " + HEXString.FromByteArray(e.Data.GetRange(0, 3).ToArray(), " ") + ", Expected: 00 00 00 01");
                                WrongBlockErrorLogger.LogError(m_TelidInfo.ProductName, HEXString.FromByteArray(e.Data.GetRange(0, 4).ToArray(), " "), "00 00 00 01");
                                break;
                            }
                            else
                            {
                                Tracer.WriteLine("General block read");
                            }

                            m_TelidInfo.SetHfpro_Block1Program(e.Data);
                            break;



                        case "Read Block: TELIDpro sensor block":
                            if (!e.CompareOK)
                            {
                                doStop = true;
                                m_loggingForm.UpdateStep("TELID_SENSOR", string.Format(FindResource("strLF_WrongBlockStringFormat").ToString(), HEXString.FromByteArray(e.Data.GetRange(0, 3).ToArray(), " ")));
                                Tracer.WriteLine("Wrong block: " + HEXString.FromByteArray(e.Data.GetRange(0, 4).ToArray(), " ") + ", Expected: 00 00 00 02");
                                WrongBlockErrorLogger.LogError(m_TelidInfo.ProductName, HEXString.FromByteArray(e.Data.GetRange(0, 4).ToArray(), " "), "00 00 00 02");
                                break;
                            }
                            else
                            {
                                m_loggingForm.SetStepOKAY_NextRUNNING("TELID_SENSOR", sSuccess, sRunning, "");
                                Tracer.WriteLine("Sensor block read");
                            }

                            m_TelidInfo.SetHfpro_Block2Sensor(e.Data);
                            break;



                        case "Read Block: TELIDpro status block":
                            if (!e.CompareOK)
                            {
                                doStop = true;
                                m_loggingForm.UpdateStep("TELID_STATE", string.Format(FindResource("strLF_WrongBlockStringFormat").ToString(), HEXString.FromByteArray(e.Data.GetRange(0, 3).ToArray(), " ")));
                                Tracer.WriteLine("Wrong block: " + HEXString.FromByteArray(e.Data.GetRange(0, 4).ToArray(), " ") + ", Expected: 00 00 00 03");
                                WrongBlockErrorLogger.LogError(m_TelidInfo.ProductName, HEXString.FromByteArray(e.Data.GetRange(0, 4).ToArray(), " "), "00 00 00 03");
                                break;
                            }
                            else
                            {
                                m_loggingForm.SetStepOKAY_NextRUNNING("TELID_STATE", sSuccess, sRunning, "");
                                Tracer.WriteLine("Status block read");
                            }

                            m_TelidInfo.SetHfpro_Block3Status(e.Data);
                            break;


                        case "Read Block: TELID limit data":
                            if (!e.CompareOK)
                            {
                                doStop = true;
                                m_loggingForm.UpdateRunning(string.Format(FindResource("strLF_WrongBlockStringFormat").ToString(), HEXString.FromByteArray(e.Data.GetRange(0, 3).ToArray(), " ")));
                                Tracer.WriteLine("Wrong block: " + HEXString.FromByteArray(e.Data.GetRange(0, 4).ToArray(), " ") + ", Expected: 00 00 00 04");
                                WrongBlockErrorLogger.LogError(m_TelidInfo.ProductName, HEXString.FromByteArray(e.Data.GetRange(0, 4).ToArray(), " "), "00 00 00 04");
                                break;
                            }
                            else
                            {
                                m_loggingForm.SetStepOKAY_NextRUNNING("TELID_STATE", sSuccess, sRunning, "");
                                Tracer.WriteLine("Status block read");
                            }

                            m_TelidInfo.SetHfpro_Block4Limits(e.Data);
                            break;




                        // Switches the stored connection settings to protocol 4 before the UHF
                        // reads. GetSelectedUhfTelid picks one tag from the EPC list, possibly by
                        // asking the user, and stores its EPC in Cmds.EpcBytes. A null pick counts
                        // as a search failure.
                        case "Search for TELID UHF":
                            m_RFIDReader.ConnectionSettings.ProtocolType = 4;

                            pVcUid = GetSelectedUhfTelid(e.Data.ToArray());
                            if (pVcUid != null)
                            {
                                Cmds.SearchFailCounter = 0;
                                TELID_PcVcReadUhf(pVcUid);
                            }
                            else
                            {
                                Cmds.SearchFailCounter++;
                            }
                            break;



                        // When the download-register compare fails, the first two data bytes are
                        // combined into a 16-bit value. For example, 80 00 gives 0x8000, which
                        // passes -2 to SetModifyCommandPointer; 0x0000 and every other value pass
                        // -3. The commands this re-runs depend on the transfer sequence built by
                        // UhfTransferCmds.
                        case "TELID UHF TRNSF_ReadDownloadRegister":
                            if (!e.CompareOK) //Sistema in wakeup = skip all commands
                            {
                                if (e.Data != null)
                                {
                                    switch ((e.Data[0] << 8) + e.Data[1])
                                    {
                                        case 0x0000: //(ComAndResetState)
                                            // repeat the check once + rewrite download register + wake up TELID
                                            m_RFIDReader.SetModifyCommandPointer(-3);
                                            break;

                                        case 0x8000: //wrong ComAndResetState: user command failed
                                            // check done! then -> re-write download register & wake up TELID
                                            m_RFIDReader.SetModifyCommandPointer(-2);
                                            break;

                                        default:
                                            //re-check
                                            m_RFIDReader.SetModifyCommandPointer(-3);
                                            break;
                                    }
                                }
                            }
                            break;

                        case "TELID.nfc Transparent Select":
                            m_loggingForm.UpdateRunning(FindResource("strLF_TELIDnfcFound").ToString());
                            break;

                        // Starts a fresh decoder for each NFC tag and keeps the UID for the later
                        // charging compare. The handler thread sleeps 300 ms before the first NDEF
                        // read is queued.
                        case "Search for TELID.nfc":
                            m_NfcTlvDecoder = new NfcTlvDecoder(2);
                            m_T300nfcUid = e.Data.ToArray();
                            Thread.Sleep(300);
                            m_RFIDReader.StartSendingCommands(Cmds.Get_TELIDnfc_StartReadNdef(m_RFIDReader, false, m_NfcTlvDecoder.NextBlockToRead, m_NfcTlvDecoder.StillToRead, "TELIDnfc_NDEF Read PC+PV+SerNo", ReaderID.SupportsNewTransparent));
                            break;

                        // Runs only once the whole serial-number message has been decoded. If the
                        // tag is rejected, the result is overwritten with ENDING_BYTE_24 and
                        // doStop is set, so the error path works with that code instead of 0.
                        case "TELIDnfc_NDEF Read PC+PV+SerNo":
                            if (m_NfcTlvDecoder.StillToRead == 0)
                            {
                                if (!TELID_PcVcReadNfc(m_NfcTlvDecoder.GetNdefRecordsOfFirstNdefMessage()))
                                {
                                    doStop = true;
                                    e.Result = (int)Protocols.iIDv4.Return_Byte.ENDING_BYTE_24;
                                }
                            }
                            break;

                        // The status message must contain at least three records. Fewer throws
                        // into the outer catch, which marks the operation failed and unlocks the
                        // UI. With enough records, the status is stored and a lone fill command is
                        // queued.
                        case "TELIDnfc_NDEF Read TELID.nfc Status":
                            if (m_NfcTlvDecoder.StillToRead == 0)
                            {
                                var ndefRecords = m_NfcTlvDecoder.GetNdefRecordsOfFirstNdefMessage();
                                if (ndefRecords.Length >= 3)
                                {
                                    m_loggingForm.SetStepOKAY_NextRUNNING("TELID_STATE", sSuccess, sRunning, "");

                                    m_TelidInfo.SetHfnfc_Status(ndefRecords);

                                    m_RFIDReader.StartSendingCommands(new List<Command>(){new Command("FILL UI WITH PARAMETERS")});
                                }
                                else
                                {
                                    throw new Exception("Not enough NDEF Records found");
                                }

                            }
                            break;

                        // The reply is handed to TELID_NfcShockEventInfoRead only once the decoder
                        // has the complete message.
                        case "Get T392.nfc SHOCK EVENTS":
                            if (m_NfcTlvDecoder.StillToRead == 0)
                            {
                                TELID_NfcShockEventInfoRead(m_NfcTlvDecoder.GetNdefRecordsOfFirstNdefMessage());
                            }
                            break;


                        // The trailing space belongs to the operation name and must match,
                        // character for character, the name used when queuing the calibration
                        // reads.
                        case "TELID read calibration block ":
                            m_TelidInfo.AddCalibrationBytes(e.Data.ToArray());
                            Tracer.WriteLine("Calibration read");
                            break;

                        case "TELID read initialization block (iID-L)":
                            m_TelidInfo.AddInitBytes(e.Data.ToArray());
                            Tracer.WriteLine("Initialization read");
                            break;



                        // The fill command is queued after every block read of its list, so
                        // m_TelidInfo now holds the blocks the fill method needs. Each technology
                        // fills the form and then queues its own follow-up: write-back, remarks,
                        // charging or shock events.
                        case "FILL UI WITH PARAMETERS":
                            switch (m_TelidInfo.TelidTechno)
                            {
                                case TelidTechnologyType.Hf001_v1:
                                        // A failed v1 fill ends the read with antenna and LED
                                        // switched off. On success, the remarks step is added
                                        // already running.
                                        if (!FillDialogWithParameters_Hf001v1(m_TelidInfo.Hfv1_Block0General, m_TelidInfo.Hfv1_BlockFEStatus))
                                        {
                                            m_loggingForm.SetOperationFailed(FindResource("strLF_ErrorParameters").ToString());
                                            TurnOffAntennaAndLED();
                                            break;
                                        }
                                        m_loggingForm.SetStepOKAY_NextRUNNING("SW_FILL_UI", sSuccess, sRunning, "");
                                        m_loggingForm.AddControl("TELID_REMARKS", FindResource("strLF_DescriptionReadRemarks").ToString(), WorkFlowControl.OperationStates.RUNNING, sRunning, true);

                                        List<Command> CommandsReadRemarks  = new List<Command>();
                                        // Only a v1 tag that is logging gets its general block
                                        // written back with ReaderIDInt, after the antenna is
                                        // switched off and a 100 ms wait. Otherwise a name-only
                                        // command with the same name keeps the Write Block result
                                        // case, and its TELID_WRITE_READER_ID step, in the flow.
                                        if (m_TelidInfo.Hfv1_BlockFEStatus.IsLogging)
                                        {
                                            CommandsReadRemarks .AddRange(Cmds.Get_ReaderTurnOffAntenna(m_RFIDReader));
                                            CommandsReadRemarks .Add(new Command("WAIT", new CommandInfo.FixedWaitTime(100)));
                                            CommandsReadRemarks.AddRange(Cmds.Get_TELID64_WriteBlock(m_RFIDReader, 0, m_TelidInfo.Hfv1_Block0General.ToArray(ReaderID.ReaderIDInt), "Write Block: TELID general", true));
                                        }
                                        else
                                        {
                                            CommandsReadRemarks .Add(new Command("Write Block: TELID general"));
                                        }
                                        // Reads one remarks block starting at block 241. Results
                                        // whose names begin with Read Block: 0x are collected by
                                        // AddRemarksBytes in the default branch.
                                        CommandsReadRemarks.AddRange(Cmds.Get_TELID64_ReadBlocks(m_RFIDReader, 241, 1));
                                        CommandsReadRemarks.Add(new Command("REMARKS read Completed"));
                                        CommandsReadRemarks.AddRange(Cmds.Get_ReaderTurnOffAntennaAndLED(m_RFIDReader));
                                        CommandsReadRemarks.Add(new Command("COMPLETED"));
                                        m_RFIDReader.StartSendingCommands(CommandsReadRemarks);

                                        break;

                                // v2 HF and UHF tags share the same fill method and the same
                                // follow-up list.
                                case TelidTechnologyType.Hf001_v2:
                                case TelidTechnologyType.Uhf:
                                        if (!FillDialogWithParameters_Hf001v2(m_TelidInfo.Hfv2_Block0General, m_TelidInfo.Hfv2_Block5Status, m_TelidInfo.Hfv2_Block6Sensor))
                                        {
                                            m_loggingForm.SetOperationFailed(FindResource("strLF_ErrorParameters").ToString());
                                            break;
                                        }
                                        m_loggingForm.SetStepOKAY_NextRUNNING("SW_FILL_UI", sSuccess, sRunning, "");
                                     
                                        //Read out General Status Blocks
                                        List<Command> CommandsReadRemarks_v2 = new List<Command>();
                                        // As with v1, the general block is written back only while
                                        // the tag is running; otherwise the name-only placeholder
                                        // is queued.
                                        if (m_TelidInfo.Hfv2_Block5Status.IsRunEnabled)
                                        {
                                            CommandsReadRemarks_v2.AddRange(Cmds.Get_ReaderTurnOffAntenna(m_RFIDReader).ToArray());
                                            CommandsReadRemarks_v2.Add(new Command("WAIT", new CommandInfo.FixedWaitTime(100)));
                                            CommandsReadRemarks_v2.AddRange(Cmds.Get_TELID128_WriteBlock(m_RFIDReader, m_TelidInfo, 0, m_TelidInfo.Hfv2_Block0General.ToArray(ReaderID.ReaderIDInt), "Write Block: TELID general", true, true));
                                        }
                                        else { CommandsReadRemarks_v2.Add(new Command("Write Block: TELID general")); }

                                        // Remarks exist only when the general block reports user
                                        // memory. Memory_UserSize blocks are read starting at the
                                        // status block's user start address, and the counters set
                                        // here drive the percentage shown on the remarks step.
                                        if (m_TelidInfo.Hfv2_Block0General.Memory_UserSize > 0)
                                        {
                                            //Read remarks if they are there
                                            m_loggingForm.AddControl("TELID_REMARKS", FindResource("strLF_DescriptionReadRemarks").ToString(), WorkFlowControl.OperationStates.RUNNING, sRunning, true);

                                            m_TelidInfo.UserStartAddress = m_TelidInfo.Hfv2_Block5Status.Memory_UserStartAddress;
                                            m_numRemarksBlocks = m_TelidInfo.Hfv2_Block0General.Memory_UserSize;
                                            m_currentRemarksBlock = 0;

                                            CommandsReadRemarks_v2.AddRange(Cmds.Get_TELID128_ReadBlocks(m_RFIDReader, m_TelidInfo, m_TelidInfo.Hfv2_Block5Status.Memory_UserStartAddress, m_TelidInfo.Hfv2_Block0General.Memory_UserSize));
                                            CommandsReadRemarks_v2.Add(new Command("REMARKS read Completed"));
                                        }

                                        CommandsReadRemarks_v2.AddRange(Cmds.Get_ReaderTurnOffAntennaAndLED(m_RFIDReader));
                                        CommandsReadRemarks_v2.Add(new Command("COMPLETED"));
                                        m_RFIDReader.StartSendingCommands(CommandsReadRemarks_v2);
                                        break;

                                case TelidTechnologyType.Nfc:
                                        if (!FillDialogWithParametersNfc(m_TelidInfo.Hfnfc_Status))
                                        {
                                            m_loggingForm.SetOperationFailed(FindResource("strLF_ErrorParameters").ToString());
                                            TurnOffAntennaAndLED();
                                            break;
                                        }
                                        m_loggingForm.SetStepOKAY_NextRUNNING("SW_FILL_UI", sSuccess, sRunning, "");

                                        // For tags not at firmware version 01, RemarksText is
                                        // shown at once and the remarks step is added as already
                                        // successful.
                                        if (!m_TelidInfo.HfNfc_IsFwVersion01)
                                        {
                                            SetRemarksText(m_TelidInfo.RemarksText);
                                            m_loggingForm.AddControl("TELID_REMARKS", FindResource("strLF_DescriptionReadRemarks").ToString(), WorkFlowControl.OperationStates.SUCCESS, sSuccess, false);
                                        }
                
                                        List<Command> CommandsReadRemarks_nfc = new List<Command>();
                                        switch (m_TelidInfo.EnumType)
                                        {
                                            // T315mini_p: sets AutoOff to 0xFF and switches the
                                            // field on with the stored UID as the expected reply.
                                            // COMPLETED with FIELD ON then starts the presence
                                            // loop in StartCheckT315minipPresent.
                                            case SupportedTELIDConstants.SupportedTELID_Enum.T315mini_p:
                                                CommandsReadRemarks_nfc.Add(new Command("AutoOff = 0xFF", m_RFIDReader.get3000Command(0xF5, new byte[] { 0xFF })));
                                                CommandsReadRemarks_nfc.Add(new Command("Turn on field to charge", m_RFIDReader.get3000Command(0xC8, null), null, null, new CommandInfo.Compare(m_T300nfcUid)));
                                                CommandsReadRemarks_nfc.Add(new Command("COMPLETED with FIELD ON"));
                                                m_loggingForm.AddControl("CHARGE TELID315.mini", FindResource("strLF_DescriptionChargingBat").ToString(), WorkFlowControl.OperationStates.WAITING, sWaiting, false);
                                                break;

                                            case SupportedTELIDConstants.SupportedTELID_Enum.T392nfc:
                                                // A start year of 2099 is treated as no recording
                                                // started: no shock request is sent and the read
                                                // simply finishes.
                                                DateTime startTime = m_TelidInfo.TimeStart;
                                                if (startTime.Year == 2099)
                                                {
                                                    CommandsReadRemarks_nfc.AddRange(Cmds.Get_ReaderTurnOffAntennaAndLED(m_RFIDReader).ToArray());
                                                    CommandsReadRemarks_nfc.Add(new Command("COMPLETED"));
                                                }
                                                else
                                                {
                                                    //For TELID322 request ShockEvents!
                                                    var shockRecord = new NdefMessageTlv();
                                                    // Otherwise the shock-event request is written as an
                                                    // external-type NDEF record. The decoder is cleared
                                                    // so that the reply is decoded from scratch, and the
                                                    // reply read carries the name handled by the Get
                                                    // T392.nfc SHOCK EVENTS case.
                                                    shockRecord.AddRecord(NdefMessageTlv.NDEF_Record.GetExternalTypeRecord("caltatra.de:25SQCMICSN", HfNfc_ShockEvent.Get_GetShockEventsPayloadBytes()));
                                                    CommandsReadRemarks_nfc.AddRange(Cmds.Get_TELIDnfc_StartWriteNdef(m_RFIDReader, m_NfcTlvDecoder, shockRecord, "Request T392.nfc SHOCK EVENTS", ReaderID.SupportsNewTransparent));
                                                    m_NfcTlvDecoder.Clear();

                                                    CommandsReadRemarks_nfc.AddRange(Cmds.Get_TELIDnfc_StartReadNdef(m_RFIDReader, true, m_NfcTlvDecoder.NextBlockToRead, m_NfcTlvDecoder.StillToRead, "Get T392.nfc SHOCK EVENTS", ReaderID.SupportsNewTransparent));
                                                    m_loggingForm.AddControl("READ TELID392.nfc SHOCK", FindResource("strLF_DescriptionReadingShockEvents").ToString(), WorkFlowControl.OperationStates.WAITING, sWaiting, false);
                                                } 
                                                break;

                                            default:
                                                CommandsReadRemarks_nfc.AddRange(Cmds.Get_ReaderTurnOffAntennaAndLED(m_RFIDReader).ToArray());
                                                CommandsReadRemarks_nfc.Add(new Command("COMPLETED"));
                                                break;
                                        }
                                        m_RFIDReader.StartSendingCommands(CommandsReadRemarks_nfc);
                                        break;

                                // Pro tags already have antenna/LED off and COMPLETED queued after
                                // the fill command in TELID_PcVcReadPro, so nothing more is sent
                                // here.
                                case TelidTechnologyType.HfPro:
                                    if (!FillDialogWithParameters_Hfpro(m_TelidInfo.Hfpro_NdefStatus, m_TelidInfo.Hfpro_Block0General, m_TelidInfo.Hfpro_Block1Program, m_TelidInfo.Hfpro_Block2Sensor, m_TelidInfo.Hfpro_Block3Status, m_TelidInfo.Hfpro_Block4Limits))
                                    {
                                        m_loggingForm.SetOperationFailed(FindResource("strLF_ErrorParameters").ToString());
                                        break;
                                    }
                                    m_loggingForm.SetStepOKAY_NextRUNNING("SW_FILL_UI", sSuccess, sRunning, "");
                                    break;

                                default: break;
                            }
                            break;


                        //parameters filled
                        case "Write Block: TELID general":
                            m_loggingForm.SetStepOKAY_NextRUNNING("TELID_WRITE_READER_ID", sSuccess, sRunning, "");
                            Tracer.WriteLine("General block written");
                            break;

                        // Reached when PreCommandExecute renamed the write because a UHF transfer
                        // write had failed. The step shows the ENDING_BYTE_24 code and the flow
                        // continues.
                        case "Write Block: TELID general failed":
                            m_loggingForm.SetStepOKAY_NextRUNNING("TELID_WRITE_READER_ID", string.Format(FindResource("strLF_OperationFailedStringFormat").ToString(),(int)caltatra.DevTools.Communication.Protocols.iIDv4.Return_Byte.ENDING_BYTE_24), sRunning, "");
                            Tracer.WriteLine(string.Format("General block write failed. Error: {0}. Continue anyway", e.Result));
                            break;

                        case "REMARKS read Completed":
                            m_loggingForm.SetStepOKAY_NextRUNNING("TELID_REMARKS", sSuccess, sRunning, "");
                            SetRemarksText(m_TelidInfo.RemarksText);
                            break;

                        // COMPLETED only unlocks the button; the successful fill methods have
                        // already stopped the progress bar.
                        case "COMPLETED":
                            this.SetButtonEnabled(true);
                            break;

                        // Each pass ends by starting the next presence check, so the charging loop
                        // keeps going as long as these results keep arriving. A 0xFF failure of
                        // the field command is handled in the error switch below.
                        case "COMPLETED with FIELD ON":
                            this.SetButtonEnabled(true);
                            StartCheckT315minipPresent();
                            break;

                        case "DISPOSE":
                            Tracer.Dispose();
                            break;



                        // These two flag updates tell the next Read Status click whether a reset
                        // of the AutoOff value still has to be queued.
                        case "AutoOff = 0xFF":
                            m_AutoOffToFF = true;
                            break;

                        case "Reset AutoOff to default":
                            m_AutoOffToFF = false;
                            break;

                        case "Turn on field to charge":
                            this.Dispatcher.Invoke(new Action(() => { label_TELIDStatus.Text = FindResource("strCharging").ToString(); }));
                            break;

                        default:
                            // Remarks block reads. When PerformBlockNumberCheck is on and the
                            // compare fails, the first two reply bytes are traced against the
                            // expected address, taken from the text after the last 0x in the name.
                            // Otherwise the bytes are appended and, for more than one block,
                            // progress = done·100/total with integer division: block 3 of 8 shows
                            // 37 %.
                            if (e.OperationName.StartsWith("Read Block: 0x"))
                            {
                                if (m_TelidInfo.PerformBlockNumberCheck && !e.CompareOK)
                                {
                                    doStop = true;
                                    m_loggingForm.UpdateStep("TELID_REMARKS", string.Format(FindResource("strLF_WrongBlockStringFormat").ToString(), HEXString.FromByteArray(e.Data.GetRange(0, 2).ToArray(), " ")));
                                    Tracer.WriteLine("Wrong block: " + HEXString.FromByteArray(e.Data.GetRange(0, 2).ToArray(), " "));
                                    WrongBlockErrorLogger.LogError(m_TelidInfo.ProductName, HEXString.FromByteArray(e.Data.GetRange(0, 2).ToArray(), " "), e.OperationName.Substring(e.OperationName.LastIndexOf("0x") + 2));
                                    break;
                                }

                                m_TelidInfo.AddRemarksBytes(e.Data.ToArray());

                                m_currentRemarksBlock++;
                                if (m_numRemarksBlocks > 1)
                                {
                                    int progressPercentage = m_currentRemarksBlock * 100 / m_numRemarksBlocks;
                                    m_loggingForm.UpdateStepWithProgressBar("TELID_REMARKS", progressPercentage + " %", progressPercentage, 100);
                                }
                            }

                            if (e.OperationName.StartsWith("TELID UHF Write Transfer Block. Word: 0x"))
                            {
                                m_loggingForm.UpdateRunning("");
                            }

                            // Page reads of an NDEF message are added to the decoder. The named
                            // NDEF cases decode only once the decoder reports nothing left to
                            // read.
                            if (e.OperationName.StartsWith("TELID.nfc Read NDEF Bytes. Page: 0x") && e.Data != null)
                            {
                                m_NfcTlvDecoder.AddReadBytes(e.Data.ToArray());
                            }
                            break;
                    }
                }
                else
                {
                    // Any non-zero result takes the error path.
                    doStop = true;
                }

                // A success without a compare failure ends here; everything below is error
                // handling.
                if (!doStop) return;

                //Prevent too much repeats (only for old TELIDs with sensor on board)
                if (!ReaderID.IsNot700Reader && m_TelidInfo != null)
                {
                    // A short pause on the handler thread before a failure is handled further: 70
                    // ms for v1 tags and 40 ms for v2 and UHF tags. Other technologies, and
                    // readers with ReaderID.IsNot700Reader set, do not wait.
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

                //Prevent Search spam!
                if (Cmds.SearchFailCounter > 40)
                {
                    // Both conditions must hold: 41 failures within 8 seconds keep searching until
                    // the 10 seconds are up. The search codes ENDING_BYTE_54, 56 and 26 are then
                    // reported as ENDING_BYTE_24, the operation is cancelled, the LED-off is armed
                    // and the counter is reset.
                    if ((DateTime.Now - m_StartSearchTime).TotalSeconds > 10)
                    {
                        if ((e.Result == (int)Protocols.iIDv4.Return_Byte.ENDING_BYTE_54) || (e.Result == (int)Protocols.iIDv4.Return_Byte.ENDING_BYTE_56) || (e.Result == (int)Protocols.iIDv4.Return_Byte.ENDING_BYTE_26))
                        {
                            e.Result = (int)caltatra.DevTools.Communication.Protocols.iIDv4.Return_Byte.ENDING_BYTE_24;
                        }

                        m_loggingForm.SetOperationFailed(string.Format(FindResource("strLF_OperationFailedStringFormat").ToString(), (int)e.Result));
                        Tracer.WriteLine("TELID not found");

                        m_RFIDReader.CancelOperation();
                        m_turnLEDOff = true;
                        SetProgressBarIndeterminate(false);
                        SetButtonEnabled(true);

                        Cmds.SearchFailCounter = 0;
                        return;
                    }
                }

                //error handling
                if (e.Result == 0xFF)
                {
                    // 0xFF ends the operation. Failures of the parameter blocks and of the NFC
                    // status read get a blocking message box as well as the failed step. A failing
                    // charge command just ends charging. Other operations report m_LastErrorCode,
                    // which still holds the code of an earlier error, not 0xFF.
                    switch (e.OperationName)
                    {
                    //Final warning if read error in general parameters
                        case "Read Block: TELIDv1 general block":
                        case "Read Block: TELIDv2 general block":
                        case "Read Block: TELIDpro sensor block":
                        case "Read Block: TELIDpro status block":
                        case "Read Block: TELIDv1 status block":
                        case "Read Block: TELIDv2 sensor block":
                        case "Read Block: TELIDv2 status block":
                        case "Read Block: TELIDpro general block":
                        case "Read Block: TELIDpro programming data":
                        case "Read Block: TELID limit data":
                        case "TELIDnfc_NDEF Read TELID.nfc Status":
                            this.ShowError(FindResource("strMessageBox_ErrorReadingParameters").ToString());
                            m_loggingForm.SetOperationFailed(FindResource("strMessageBox_ErrorReadingParameters").ToString());
                            break;

                        case "Turn on field to charge":
                            this.Dispatcher.Invoke(new Action(() => { label_TELIDStatus.Text = "---"; }));
                            m_loggingForm.SetStepOKAY("CHARGE TELID315.mini", "");
                            break;
                        default:
                            m_loggingForm.SetOperationFailed(string.Format(FindResource("strLF_OperationFailedStringFormat").ToString(), (int)m_LastErrorCode));
                            break;
                    }
                    this.SetProgressBarIndeterminate(false);
                    // The button stays locked if reader detection never completed.
                    if (ReaderID.ReaderDetectCompleted)
                    {
                        SetButtonEnabled(true);
                    }
                    // This only arms the LED-off. The commands are sent when a later result
                    // reports 0xFE.
                    m_turnLEDOff = true;
                    Tracer.WriteLine("Operation failed");
                    return;
                }

                //keep last errorcode
                m_LastErrorCode = (byte)e.Result;

                // Remaining errors that are not 0xFF. Searches count toward the cutoff, while some
                // known codes are handled quietly.
                switch (e.OperationName)
                {
                    case "Search for TELID":
                    case "Search for TELID300pro":
                    case "Search for TELID.nfc":
                        // With scan-on-key, 0x26 is ignored and 0x5C shows that the reader is
                        // waiting for its trigger key. Neither counts as a failure, so waiting for
                        // the key never reaches the 40-failure cutoff. Other codes count and are
                        // recorded as 0x24.
                        if (ReaderID.IsScanOnlyOnKeyEnabled)
                        {
                            switch (e.Result)
                            {
                                case 0x26:
                                    break;
                                case 0x5C:
                                    m_loggingForm.UpdateStep("TELID_SEARCH", FindResource("strLF_WaitingForTriggerKey").ToString());
                                    break;
                                default:
                                    m_LastErrorCode = 0x24;
                                    Cmds.SearchFailCounter++;
                                    break;
                            }
                        }
                        else
                        {
                            // Without scan-on-key, every search reply counts. 0x26 is recorded as
                            // 0x24 without any display; other codes are shown on the search step.
                            if (e.Result == 0x26)
                            {
                                m_LastErrorCode = 0x24;
                            }
                            else
                            {
                                m_loggingForm.UpdateStep("TELID_SEARCH", string.Format(FindResource("strLF_OperationRunningErrorStringFormat").ToString(), e.Result));
                            }

                            Cmds.SearchFailCounter++;
                        }
                        break;

                    // Same rules for the UHF search, with 0x54 and 0x56 in place of 0x26.
                    case "Search for TELID UHF":
                        if (ReaderID.IsScanOnlyOnKeyEnabled)
                        {
                            switch (e.Result)
                            {
                                case 0x54:
                                    break;
                                case 0x56:
                                    break;
                                case 0x5C:
                                    m_loggingForm.UpdateStep("TELID_SEARCH", FindResource("strLF_WaitingForTriggerKey").ToString());
                                    break;
                                default:
                                    m_LastErrorCode = 0x24;
                                    Cmds.SearchFailCounter++;
                                    break;
                            }
                        }
                        else
                        {
                            if (e.Result == 0x54 || e.Result == 0x56)
                            {
                                m_LastErrorCode = 0x24;
                            }
                            else
                            {
                                m_loggingForm.UpdateStep("TELID_SEARCH", string.Format(FindResource("strLF_OperationRunningErrorStringFormat").ToString(), e.Result));
                            }

                            Cmds.SearchFailCounter++;
                        }
                        break;


                    // A failed write-back is reported on its step and skipped. The return also
                    // skips the generic running-error text and the LED check below.
                    case "Write Block: TELID general":
                        m_loggingForm.SetStepOKAY_NextRUNNING("TELID_WRITE_READER_ID", string.Format(FindResource("strLF_OperationFailedStringFormat").ToString(), e.Result), sRunning, "");
                        Tracer.WriteLine(string.Format("General block write failed. Error: {0}. Continue anyway", e.Result));
                        return;

                    // For the two 1024 variants, a failed address setting is ignored and the read
                    // continues; for every other type the step shows the error code.
                    case "Set TELID EEPROM Address":
                        switch (m_TelidInfo.EnumType)
                        {
                            case SupportedTELIDConstants.SupportedTELID_Enum.T341_1024:
                            case SupportedTELIDConstants.SupportedTELID_Enum.T343_1024:
                                break;
                            default:
                                m_loggingForm.SetStepOKAY_NextRUNNING("TELID_EEPROM_ADDR_SET", string.Format(FindResource("strLF_OperationFailedStringFormat").ToString(), e.Result), sRunning, "");
                                return;
                        }
                        break;

                    // The sixth failure since the last reset (counter above 5) passes -2 to
                    // SetModifyCommandPointer and restarts the count. The counter is also cleared
                    // on each Read Status click.
                    case "TELID UHF Check data uploaded":
                        UhfTransferCmds.DataNotUploadedCounter++;
                        if (UhfTransferCmds.DataNotUploadedCounter > 5)
                        {
                            m_RFIDReader.SetModifyCommandPointer(-2);
                            UhfTransferCmds.DataNotUploadedCounter = 0;
                        }
                        break;

                    case "switch LED":
                    case "turn LED off":
                    case "turn LED on":
                    case "Set Display":
                    case "Clear Display":
                    case "TELID300pro CLOSE":
                        break;

                    default:
                        
                        //cheat TELID UHF on error
                        if (e.OperationName.StartsWith("TELID UHF Write Transfer Block. Word: 0x"))
                        {
                            // A failed transfer block write sets SkipWriteCommands.
                            // PreCommandExecute then empties the following transfer commands and
                            // renames the next general-block write. The failure itself is not
                            // shown.
                            Cmds.SkipWriteCommands = true;
                            return;
                        }


                        try { m_loggingForm.UpdateRunning(string.Format(FindResource("strLF_OperationRunningErrorStringFormat").ToString(), e.Result)); }
                        catch { }

                        break;
                }


                //In Error case ALWAYS TURN LED OFF
                if (m_turnLEDOff && e.Result == 0xFE) TurnOffAntennaAndLED();
            }
            catch (Exception ex)
            {
                // Any exception in the handler is traced and unlocks the UI; the nested tries keep
                // a broken window from throwing again.
                try { m_loggingForm.SetOperationFailed(FindResource("strLF_EventHandlerException").ToString()); }
                catch { }
                Tracer.WriteLine(ex.ToString());
                Tracer.WriteLine(ex.StackTrace + "");

                try
                {
                    this.SetProgressBarIndeterminate(false);
                    SetButtonEnabled(true);
                }
                catch { }
            }
        }

        /// <summary>
        /// Queues antenna off, the AutoOff reset (whose success clears m_AutoOffToFF) and LED off.
        /// It clears m_turnLEDOff at once, before these commands have run.
        /// </summary>
        void TurnOffAntennaAndLED()
        {
            List<Command> switchOffAntCommand = new List<Command>();
            switchOffAntCommand.AddRange(Cmds.Get_ReaderTurnOffAntenna(m_RFIDReader));
            switchOffAntCommand.Add(new Command("Reset AutoOff to default", m_RFIDReader.get3000Command(0xF5, new byte[] { 0x67 }), null, new CommandInfo.ErrorHandling(true, true)));
            switchOffAntCommand.AddRange(Cmds.Get_ReaderTurnOffLED(m_RFIDReader));
            m_RFIDReader.StartSendingCommands(switchOffAntCommand);
            m_turnLEDOff = false;
        }

        /// <summary>
        /// Waits 50 × 100 ms = 5 s, then sends the field command named Turn on field to charge and
        /// ends with COMPLETED with FIELD ON, whose result calls this method again. A successful
        /// field command sets the charging text again; a 0xFF failure resets the label and closes
        /// the charging step.
        /// </summary>
        void StartCheckT315minipPresent()
        {
            List<Command> cmdColl = new List<Command>();

            //send wait x00 read UID to check if module is still present
            for (int i = 0; i < 50; i++)
            {
                cmdColl.Add(new Command("WAIT", new CommandInfo.FixedWaitTime(100)));
            }

            cmdColl.Add(new Command("Turn on field to charge", m_RFIDReader.get3000Command(0x7D, new byte[] { 0x02, 0x02, 0x02, 0x02, 0x00, 0x0A, 0x00, 0x00, 0x30, 0x00 })));
            cmdColl.Add(new Command("COMPLETED with FIELD ON"));


            m_RFIDReader.StartSendingCommands(cmdColl);
        }

        /// <summary>
        /// Sets the serial-number label on the UI thread, because callers run on the reader's
        /// result thread. Display errors are traced and shown in the step log.
        /// </summary>
        void UpdateTelidSerialNumber(string _serialNum)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                try { label_SerialNumber.Text = _serialNum; }
                catch (Exception ex)
                {
                    try { m_loggingForm.SetOperationFailed(FindResource("strLF_EventHandlerException").ToString()); }
                    catch { }
                    Tracer.WriteLine(ex.ToString());
                    Tracer.WriteLine(ex.StackTrace + "");
                }
            }));
        }

        /// <summary>
        /// Same pattern as UpdateTelidSerialNumber, for the product label.
        /// </summary>
        void UpdateTelidProduct(string _productName)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                try { label_Model.Text = _productName; }
                catch (Exception ex)
                {
                    try { m_loggingForm.SetOperationFailed(FindResource("strLF_EventHandlerException").ToString()); }
                    catch { }
                    Tracer.WriteLine(ex.ToString());
                    Tracer.WriteLine(ex.StackTrace + "");
                }
            }));
        }

        /// <summary>
        /// Starts one status read. It resets the search failure counter, the write-skip flag and
        /// the UHF upload counter, clears the form and the step log, and adds the search and
        /// product-info steps. It then queues an optional AutoOff reset, an optional press-scan
        /// display prompt and the search commands that PreCommandExecute rotates.
        /// </summary>
        private void Button_StartReadStatus_Click(object sender, RoutedEventArgs e)
        {
            Tracer.WriteLine("Read Status button pressed");
            (sender as Button).IsEnabled = false;
            SetProgressBarIndeterminate(true);

            //Reset Fail Counter
            TELIDProtocol.Communication.Cmds.SearchFailCounter = 0;
            TELIDProtocol.Communication.Cmds.SkipWriteCommands = false;
            TELIDProtocol.Communication.UhfTransferCmds.DataNotUploadedCounter = 0;


            ClearForm();
            m_loggingForm.ClearControls(2);

            //Update Step ID String in Status Bar
            m_loggingForm.AddControl("TELID_SEARCH", FindResource("strLF_DescriptionTELIDSearch").ToString(), WorkFlowControl.OperationStates.RUNNING, sRunning, false);
            m_loggingForm.AddControl("TELID_PRODUCT_INFO", FindResource("strLF_DescriptionSearchingPC").ToString(), WorkFlowControl.OperationStates.WAITING, sWaiting, false);
            Tracer.WriteLine("Steps added into logging [WorkFlowWindow]");

            List<Command> commands = new List<Command>();
            // Undoes the AutoOff = 0xFF left behind by an earlier charging session before the new
            // search starts.
            if (m_AutoOffToFF)
            {
                commands.Add(new Command("Reset AutoOff to default", m_RFIDReader.get3000Command(0xF5, new byte[] { 0x67 })));
            }


            if (ReaderID.IsScanOnlyOnKeyEnabled) 
            {
                commands.Add(new Command("Set Display", m_RFIDReader.getv4Command(0x10, Protocols.iIDv4.Reader_CMDs.Display, Cmds.ParamsSetDisplay_PressScan), null, new CommandInfo.ErrorHandling(true, true)));
            }

            commands.AddRange(Cmds.Get_TELID_Search(m_RFIDReader));
            // The start time is taken right before sending, for the 10-second half of the failure
            // cutoff.
            m_StartSearchTime = DateTime.Now;

            m_RFIDReader.StartSendingCommands(commands);
            Tracer.WriteLine("Starting searching TELID procedure");
        }

        /// <summary>
        /// If a fill method has already put an MNR line in the remarks box, a notes heading and the
        /// remarks are appended below it; otherwise the remarks replace the box. It must therefore
        /// run after the fill method, as the flows above arrange.
        /// </summary>
        void SetRemarksText(string _text)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                Tracer.WriteLine("RemarksRead EventHandler");
                
                try
                {
                    if (textBox_Remarks.Text.StartsWith("MNR:"))
                    {
                        textBox_Remarks.Text += FindResource("GroupBox_Notes").ToString() + ":" + Environment.NewLine;
                        textBox_Remarks.Text += _text;
                    }
                    else
                    {
                        textBox_Remarks.Text = _text;
                    }

                    Tracer.WriteLine("Remarks converted");
                }
                catch (Exception ex)
                {
                    try { m_loggingForm.SetOperationFailed(FindResource("strLF_EventHandlerException").ToString()); }
                    catch { }
                    Tracer.WriteLine(ex.ToString());
                    Tracer.WriteLine(ex.StackTrace + "");
                }
            }));
        }


        /// <summary>
        /// Fills the form from the v1 general and status blocks on the UI thread and returns
        /// whether that worked. An exception inside the dispatcher call sets false and marks the
        /// step log failed; an exception in Invoke itself leaves false as well.
        /// </summary>
        bool FillDialogWithParameters_Hf001v1(TELIDProtocol.TELID.MemMapHf001v1.Hf001v1_Block0General _v1General, TELIDProtocol.TELID.MemMapHf001v1.Hf001v1_BlockFEStatus _v1Status)
        {
            Tracer.WriteLine("FillDialogWithParameters_Hf001v1");

            bool allParamsfound = false;
            try
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    try
                    {

                        SetProgressBarIndeterminate(false);
                        Tracer.WriteLine("Writing Memory parameters into UI");
                        trackBar_Memory.Minimum = 0;
                        label_MinDatasets.Text = trackBar_Memory.Minimum.ToString();

                        trackBar_Memory.Maximum = _v1Status.MaxLogBytePointer;
                        label_MaxDatasets.Text = trackBar_Memory.Maximum.ToString();
                        textBox_Remarks.MaxLength = 64;

                        double percentageUsed;
                        // A memory overrun shows the bar full at 100 %. Otherwise percent =
                        // ByteCounter·100 / MaxLogBytePointer, capped at 100: 1500 of 6000 gives
                        // 25.
                        if (_v1Status.MemOverruns > 0)
                        {
                            trackBar_Memory.Value = trackBar_Memory.Maximum;
                            percentageUsed = 100d;
                        }
                        else
                        {
                            trackBar_Memory.Value = _v1Status.ByteCounter;

                            percentageUsed = _v1Status.ByteCounter;
                            percentageUsed = 100 * percentageUsed / _v1Status.MaxLogBytePointer;
                            if (percentageUsed > 100) percentageUsed = 100;
                        }


                        label_DatasetCount.Text = string.Format(FindResource("strMeasurements_percentageUsedStringFormat").ToString(), _v1Status.DataSets_TotalNumber, percentageUsed);



                        Tracer.WriteLine("Writing Time parameters into UI");
                        // Stop times outside the open range 1900 to 2099 are shown as dashes.
                        if (_v1Status.TimeStop.Year > 1900 && _v1Status.TimeStop.Year < 2099)
                        {
                            label_EndTime.Text = _v1Status.TimeStop.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss");
                        }
                        else
                        {
                            label_EndTime.Text = "----.--.-- --:--:--";
                        }

                        label_StartTime.Text = _v1Status.TimeStart.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss");
                        label_ProgramTime.Text = _v1General.TimeProgram.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss");

                        if (!_v1Status.IsLogging)
                        {
                            if (_v1General.TimeProgram.CompareTo(_v1Status.TimeStart) == 1) //Programmzeit > Startzeit
                                label_EndTime.Text = _v1General.TimeProgram.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss");

                        }

                        Tracer.WriteLine("Writing Sensor parameters into UI");
                        textBox_SensorInfo.Text = _v1Status.SensorParameters.ToString();

                        Tracer.WriteLine("Writing Remarks into UI");
                        textBox_Remarks.Text = "---";
                        // For tags with T343_02_Initial data that has an MNR string, the remarks
                        // box starts with an MNR line, which SetRemarksText later keeps.
                        if (m_TelidInfo.T343_02_Initial != null && !string.IsNullOrEmpty(m_TelidInfo.T343_02_Initial.MnrString))
                        {
                            textBox_Remarks.Text = "MNR: " + m_TelidInfo.T343_02_Initial.MnrString + Environment.NewLine;
                        }

                        Tracer.WriteLine("Writing Mode parameters into UI");
                        rowDef_Mode3.Height = new GridLength(0, GridUnitType.Pixel);
                        textBlock_Mode2.Text = "Roll Over";
                        trackBar_Mode.Maximum = 2;

                        // Mode slider positions: 0 sleep, 1 normal logging (the Mode1 text), 2
                        // roll-over. A tag that is not logging also has its end time cleared.
                        if (_v1Status.IsLogging)
                        {
                            if (_v1Status.Mode_IsRollOverEnabled)
                            {
                                trackBar_Mode.Value = 2;
                                label_Mode.Text = textBlock_Mode2.Text;
                            }
                            else
                            {
                                trackBar_Mode.Value = 1;
                                label_Mode.Text = textBlock_Mode1.Text;
                            }
                        }
                        else
                        {
                            trackBar_Mode.Value = 0;
                            label_Mode.Text = "Sleep";
                            label_EndTime.Text = "----.--.-- --:--:--";
                        }

                        Tracer.WriteLine("Setting battery status into UI");
                        // PERFECT and OK get their own icons; any other state gets the one-quarter
                        // icon.
                        switch (_v1Status.BatteryState)
                        {
                            case BatteryState.PERFECT:
                                pictureBox_Bat.Source = (ImageSource)FindResource("Bat_4_4");
                                break;
                            case BatteryState.OK:
                                pictureBox_Bat.Source = (ImageSource)FindResource("Bat_3_4");
                                break;
                            default:
                                pictureBox_Bat.Source = (ImageSource)FindResource("Bat_1_4");
                                break;
                        }

                        label_SampleTime.Text = _v1Status.SampleTime.ToString();

                        allParamsfound = true;
                    }
                    catch (Exception ex)
                    {
                        try { m_loggingForm.SetOperationFailed(FindResource("strLF_EventHandlerException").ToString()); }
                        catch { }
                        Tracer.WriteLine(ex.ToString());
                        Tracer.WriteLine(ex.StackTrace + "");
                        allParamsfound = false;
                    }
                }));
            }
            catch (Exception ex)
            {
                try { m_loggingForm.SetOperationFailed(FindResource("strLF_EventHandlerException").ToString()); }
                catch { }
                Tracer.WriteLine(ex.ToString());
                Tracer.WriteLine(ex.StackTrace + "");
            }

            return allParamsfound;
        }





        /// <summary>
        /// Fills the form from v2 general, status and sensor data; UHF tags use it as well. Returns
        /// false if anything inside the dispatcher call throws.
        /// </summary>
        bool FillDialogWithParameters_Hf001v2(TELIDProtocol.TELID.MemMapHf001v2.Hf001v2_Block0General _v2General, TELIDProtocol.TELID.MemMapHf001v2.Hf001v2_Block5Status _v2Status, TELIDProtocol.TELIDSensor.ITELID_Parameters _v2Sensor)
        {
            bool allParamsfound = false;

            Tracer.WriteLine("FillDialogWithParameters_Hf001v2");
            try
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    try
                    {
                        SetProgressBarIndeterminate(false);
                        Tracer.WriteLine("Writing Memory parameters into UI");
                        trackBar_Memory.Minimum = 0;
                        label_MinDatasets.Text = trackBar_Memory.Minimum.ToString();
                        // Example: a log size of 16 gives a bar maximum of 2048 bytes, so a
                        // ByteCounter of 1024 shows 50 %.
                        trackBar_Memory.Maximum = _v2General.Memory_LogSize * 128; //One measurement block is 128 Bytes long
                        label_MaxDatasets.Text = trackBar_Memory.Maximum.ToString();

                        trackBar_Memory.Value = _v2Status.ByteCounter;
                        textBox_Remarks.MaxLength = _v2General.Memory_UserSize;

                        double percentageUsed = _v2Status.ByteCounter;
                        percentageUsed = 100 * percentageUsed / (_v2General.Memory_LogSize * 128);

                        if (percentageUsed > 100) percentageUsed = 100;

                        label_DatasetCount.Text = string.Format(FindResource("strMeasurementBlocks_percentageUsedStringFormat").ToString(), _v2Status.DataSets_TotalNumber, percentageUsed);

                        // A stopped tag above 95 % is shown full, at 100 %.
                        if (percentageUsed  > 95 && !_v2Status.IsRunEnabled)
                        {
                            Tracer.WriteLine(string.Format("TELID stopped & mem used={0}%. Show 100% + stopped", percentageUsed));
                            trackBar_Memory.Value = trackBar_Memory.Maximum;
                            label_DatasetCount.Text = string.Format(FindResource("strMeasurementBlocks_percentageUsedStringFormat").ToString(), _v2Status.DataSets_TotalNumber, 100);
                        }



                        Tracer.WriteLine("Writing Time parameters into UI");
                        if (_v2Status.TimeStop.Year > 1900 && _v2Status.TimeStop.Year < 2099)
                        {
                            label_EndTime.Text = _v2Status.TimeStop.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss");
                        }
                        else
                        {
                            label_EndTime.Text = "----.--.-- --:--:--";
                        }

                        label_StartTime.Text = _v2Status.TimeStart.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss");
                        label_ProgramTime.Text = _v2Status.TimeProgram.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss");

                        if (!_v2Status.IsRunEnabled)
                        {
                            if (_v2Status.TimeProgram.CompareTo(_v2Status.TimeStart) == 1) //Programmzeit > Startzeit
                                label_EndTime.Text = _v2Status.TimeProgram.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss");

                        }

                        Tracer.WriteLine("Writing Sensor parameters into UI");
                        String timeValue = "--";
                        int temp = 0;

                        // For these types, the rate comes as an index from the sensor parameters,
                        // and T382i is fixed to index 3. All other types show SampleTime directly.
                        switch (m_TelidInfo.EnumType)
                        {
                            
                            case SupportedTELIDConstants.SupportedTELID_Enum.T382_LT:
                            case SupportedTELIDConstants.SupportedTELID_Enum.T521:
                            case SupportedTELIDConstants.SupportedTELID_Enum.T_BAST:
                                temp = ((TELIDProtocol.TELIDSensor.TELID322_Parameters)_v2Sensor).Abtastrate;
                                break;
                            case SupportedTELIDConstants.SupportedTELID_Enum.T322_BE:
                                temp = ((TELIDProtocol.TELIDSensor.TELID322_BE_Parameters)_v2Sensor).Abtastrate;
                                break;
                            case TELIDProtocol.SupportedTELIDConstants.SupportedTELID_Enum.T382i:
                                temp = 3;
                                break;
                            default:
                                timeValue = _v2Sensor.SampleTime.ToString();
                                break;
                        }

                        if (timeValue == "--")
                        {
                            // Each index doubles the rate from 12.5 Hz, so 0 gives 12.5, 3 gives
                            // 100 and 5 gives 400 Hz. An index above 5 leaves "--".
                            switch (temp)
                            {
                                case 0:
                                    timeValue = "12.5 Hz";
                                    break;
                                case 1:
                                    timeValue = "25 Hz";
                                    break;
                                case 2:
                                    timeValue = "50 Hz";
                                    break;
                                case 3:
                                    timeValue = "100 Hz";
                                    break;
                                case 4:
                                    timeValue = "200 Hz";
                                    break;
                                case 5:
                                    timeValue = "400 Hz";
                                    break;
                                default:
                                    break;
                            }
                        }

                        label_SampleTime.Text = timeValue;
                        textBox_SensorInfo.Text = _v2Sensor.ToString();

                        Tracer.WriteLine("Writing Remarks into UI");
                        textBox_Remarks.Text = "---";
                        if (m_TelidInfo.T343_02_Initial != null && !string.IsNullOrEmpty(m_TelidInfo.T343_02_Initial.MnrString))
                        {
                            textBox_Remarks.Text = "MNR: " + m_TelidInfo.T343_02_Initial.MnrString + Environment.NewLine;
                        }

                        Tracer.WriteLine("Writing Mode parameters into UI");
                        rowDef_Mode3.Height = new GridLength(1, GridUnitType.Star);
                        trackBar_Mode.Maximum = 3;
                        textBlock_Mode2.Text = "Compressed";
                        textBlock_Mode3.Text = "Out of Limits";

                        // The mode slider now has four positions. If compressed and out-of-limit
                        // logging are both enabled, compressed wins because it is checked last.
                        if (_v2Status.IsRunEnabled)
                        {
                            trackBar_Mode.Value = 1;
                            label_Mode.Text = textBlock_Mode1.Text;
                            if (_v2Status.IsLoggingOnlyOverLimitEnabled)
                            {
                                trackBar_Mode.Value = 3;
                                label_Mode.Text = textBlock_Mode3.Text;
                            }

                            if (_v2Status.IsLoggingCompressedEnabled)
                            {
                                trackBar_Mode.Value = 2;
                                label_Mode.Text = textBlock_Mode2.Text;
                            }
                        }
                        else
                        {
                            trackBar_Mode.Value = 0;
                            label_Mode.Text = "Sleep";
                        }
                            
                        Tracer.WriteLine("Setting battery status into UI");
                        switch (_v2Status.BatteryState)
                        {
                            case BatteryState.PERFECT:
                                pictureBox_Bat.Source = (ImageSource)FindResource("Bat_4_4");
                                break;
                            case BatteryState.OK:
                                pictureBox_Bat.Source = (ImageSource)FindResource("Bat_3_4");
                                break;
                            default:
                                pictureBox_Bat.Source = (ImageSource)FindResource("Bat_1_4");
                                break;
                        }

                        // Each limit flag replaces the --- placeholder from ClearForm, or adds a
                        // new line below text that is already there.
                        if (_v2Status.Status_LimitOverflow)
                        {
                            if (label_TELIDStatus.Text == "---")
                            {
                                label_TELIDStatus.Text = FindResource("strLimitOverflow").ToString();
                            }
                            else
                            {
                                label_TELIDStatus.Text += Environment.NewLine + FindResource("strLimitOverflow").ToString();
                            }
                        }

                        if (_v2Status.Status_LimitUnderflow)
                        {
                            if (label_TELIDStatus.Text == "---")
                            {
                                label_TELIDStatus.Text = FindResource("strLimitUnderflow").ToString();
                            }
                            else
                            {
                                label_TELIDStatus.Text += Environment.NewLine + FindResource("strLimitUnderflow").ToString();
                            }
                        }

                        if (caltatra.DevTools.Platform.IsLORREVEXComputer)
                        {
                            label_TELIDStatus.Text += string.Format("\nBat: {0}V ({1}V)", _v2Status.V_Bat / 1000, _v2Status.V_Ref / 1000);
                        }

                        allParamsfound = true;
                    }
                    catch (Exception ex)
                    {
                        try { m_loggingForm.SetOperationFailed(FindResource("strLF_EventHandlerException").ToString()); }
                        catch { }
                        Tracer.WriteLine(ex.ToString());
                        Tracer.WriteLine(ex.StackTrace + "");
                        allParamsfound = false;
                    }
                }));
            }
            catch (Exception ex)
            {
                try { m_loggingForm.SetOperationFailed(FindResource("strLF_EventHandlerException").ToString()); }
                catch { }
                Tracer.WriteLine(ex.ToString());
                Tracer.WriteLine(ex.StackTrace + "");
            }

            return allParamsfound;
        }

        /// <summary>
        /// Fills the form from the NFC status message. A start year of 2099 means there is no
        /// status data: the label says so and false is returned, which the fill case treats as a
        /// failed fill.
        /// </summary>
        bool FillDialogWithParametersNfc(HfNfc_Status _tNfcParams)
        {
            bool isSuccess = false;
            try
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    try
                    {
                        if (_tNfcParams.TimeStart.Year == 2099)
                        {
                            label_TELIDStatus.Text = FindResource("strNoStatusDataAvailable").ToString();
                            isSuccess = false;
                            return;
                        }

                        SetProgressBarIndeterminate(false);
                        Tracer.WriteLine("Writing Memory parameters into UI");
                        trackBar_Memory.Minimum = 0;
                        label_MinDatasets.Text = trackBar_Memory.Minimum.ToString();

                        trackBar_Memory.Value = _tNfcParams.DataSets_TotalNumber;

                        double percentageUsed = 0;
                        // Tags that report their capacity in data sets use it directly. Otherwise
                        // a built-in estimate of 2224 sets is used, divided with integer division
                        // by 3 (741) or 2 (1112) for the types listed.
                        if (_tNfcParams.MaxNumDatasets > 0)
                        {
                            trackBar_Memory.Maximum = _tNfcParams.MaxNumDatasets;

                            percentageUsed = _tNfcParams.DataSets_TotalNumber;
                            percentageUsed = 100 * percentageUsed / _tNfcParams.MaxNumDatasets;
                        }

                        //else simulate it with old build-in estimations
                        else
                        {
                            int MaxMeasures = 2224;
                            switch (m_TelidInfo.EnumType)
                            {
                                case SupportedTELIDConstants.SupportedTELID_Enum.T312nfc_3T:
                                case SupportedTELIDConstants.SupportedTELID_Enum.T392nfc_ADXL:
                                case SupportedTELIDConstants.SupportedTELID_Enum.T391_l_nfc:
                                    MaxMeasures = 2224 / 3;
                                    break;

                                case SupportedTELIDConstants.SupportedTELID_Enum.T332nfc:
                                    MaxMeasures = 2224 / 2;
                                    break;
                                default:
                                    break;
                            }
                            
                            trackBar_Memory.Maximum = MaxMeasures;
                            percentageUsed = _tNfcParams.DataSets_TotalNumber;
                            percentageUsed = 100 * percentageUsed / MaxMeasures;
                        }

                        if (percentageUsed > 100) percentageUsed = 100;

                        label_MaxDatasets.Text = trackBar_Memory.Maximum.ToString();

                        // As in the v2 fill, a stopped tag above 95 % is shown as full.
                        if (percentageUsed > 95 && !_tNfcParams.IsLogging)
                        {
                            Tracer.WriteLine(string.Format("TELID stopped & mem used={0}%. Show 100% + stopped", percentageUsed));
                            trackBar_Memory.Value = trackBar_Memory.Maximum;
                            percentageUsed = 100;
                        }

                        label_DatasetCount.Text = string.Format(FindResource("strMeasurements_percentageUsedStringFormat").ToString(), _tNfcParams.DataSets_TotalNumber, percentageUsed);

                        Tracer.WriteLine("Writing Time parameters into UI");
                        if (_tNfcParams.TimeStop.Year > 1900 && _tNfcParams.TimeStop.Year < 2099)
                        {
                            label_EndTime.Text = _tNfcParams.TimeStop.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss");
                        }
                        else
                        {
                            label_EndTime.Text = "----.--.-- --:--:--";
                        }

                        if (_tNfcParams.TimeProgram.Year > 1900 && _tNfcParams.TimeProgram.Year < 2099)
                        {
                            label_ProgramTime.Text = _tNfcParams.TimeProgram.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss");
                        }
                        else
                        {
                            label_ProgramTime.Text = "----.--.-- --:--:--";
                        }
                        label_StartTime.Text = _tNfcParams.TimeStart.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss");


                        Tracer.WriteLine("Writing Sensor parameters into UI");
                        textBox_SensorInfo.Text = _tNfcParams.ToSensorParamString();

                        textBox_Remarks.Text = "---";

                        Tracer.WriteLine("Writing Mode parameters into UI");
                        rowDef_Mode3.Height = new GridLength(0, GridUnitType.Pixel);
                        textBlock_Mode2.Text = "Roll Over";
                        trackBar_Mode.Maximum = 2;
                        if (_tNfcParams.IsLogging)
                        {
                            trackBar_Mode.Value = 1;
                            label_Mode.Text = textBlock_Mode1.Text;
                        }
                        else
                        {
                            trackBar_Mode.Value = 0;
                            label_Mode.Text = "Sleep";
                        }

                        Tracer.WriteLine("Setting battery status into UI");
                        // Unlike the other fill methods, an unrecognized battery state shows no
                        // icon at all.
                        switch (_tNfcParams.GetBatteryState())
                        {
                            case BatteryState.PERFECT:
                                pictureBox_Bat.Source = (ImageSource)FindResource("Bat_4_4");
                                break;
                            case BatteryState.OK:
                                pictureBox_Bat.Source = (ImageSource)FindResource("Bat_3_4");
                                break;
                            case BatteryState.EMTPY:
                                pictureBox_Bat.Source = (ImageSource)FindResource("Bat_1_4");
                                break;
                            default:
                                pictureBox_Bat.Source = null;
                                break;
                        }

                        label_SampleTime.Text = _tNfcParams.SampleTime.ToString();


                        if (caltatra.DevTools.Platform.IsLORREVEXComputer)
                        {
                            label_TELIDStatus.Text += string.Format("\nBat: {0}V ({1}V)", _tNfcParams.BatteryVolts, _tNfcParams.BatteryRefVolts);
                        }
                        isSuccess = true;
                    }
                    catch (Exception ex)
                    {
                        try { m_loggingForm.SetOperationFailed(FindResource("strLF_EventHandlerException").ToString()); }
                        catch { }
                        Tracer.WriteLine(ex.ToString());
                        Tracer.WriteLine(ex.StackTrace + "");
                        isSuccess = false;
                    }
                }));
            }
            catch (Exception ex)
            {
                try { m_loggingForm.SetOperationFailed(FindResource("strLF_EventHandlerException").ToString()); }
                catch { }
                Tracer.WriteLine(ex.ToString());
                Tracer.WriteLine(ex.StackTrace + "");
            }

            return isSuccess;
        }

        /// <summary>
        /// Fills the form from a pro tag's NDEF status, which already gives memory use as a
        /// percentage. The bar therefore runs from 0 to 100 and shows that value directly.
        /// </summary>
        bool FillDialogWithParametersProNdefStatus(Hfpro_NdefStatus _ndefStatus)
        {
            bool isSuccess = false;
            Tracer.WriteLine("FillDialogWithParameters_Hf001v2");
            try
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    try
                    {
                        SetProgressBarIndeterminate(false);
                        Tracer.WriteLine("Writing Memory parameters into UI");
                        trackBar_Memory.Minimum = 0;
                        label_MinDatasets.Text = trackBar_Memory.Minimum.ToString();
                        trackBar_Memory.Maximum = 100;
                        label_MaxDatasets.Text = trackBar_Memory.Maximum.ToString();

                        trackBar_Memory.Value = _ndefStatus.MemUsage;
                        // The remarks box is limited to the length of the remarks that are there
                        // now.
                        textBox_Remarks.MaxLength = _ndefStatus.Remarks.Length;

                        label_DatasetCount.Text = string.Format(FindResource("strMeasurements_percentageUsedStringFormat").ToString(), _ndefStatus.NumMeasurements, _ndefStatus.MemUsage);

                        Tracer.WriteLine("Writing Time parameters into UI");
                        if (_ndefStatus.TimeStop.Year > 1900 && _ndefStatus.TimeStop.Year < 2099)
                        {
                            label_EndTime.Text = _ndefStatus.TimeStop.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss");
                        }
                        else
                        {
                            label_EndTime.Text = "----.--.-- --:--:--";
                        }

                        if (_ndefStatus.TimeStart.Year > 1900 && _ndefStatus.TimeStart.Year < 2099)
                        {
                            label_StartTime.Text = _ndefStatus.TimeStart.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss");
                        }
                        else
                        {
                            label_StartTime.Text = "----.--.-- --:--:--";
                        }


                        if (_ndefStatus.TimeProgram.Year > 1900 && _ndefStatus.TimeProgram.Year < 2099)
                        {
                            label_ProgramTime.Text = _ndefStatus.TimeProgram.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss");
                        }
                        else
                        {
                            label_ProgramTime.Text = "----.--.-- --:--:--";
                        }


                        Tracer.WriteLine("Writing Sensor parameters into UI");
                        // A zero sample time leaves both sample fields at their previous text.
                        if (_ndefStatus.SampleTime.TotalMilliseconds > 0)
                        {
                            label_SampleTime.Text = _ndefStatus.SampleTime.ToString();
                            textBox_SensorInfo.Text = "SampleRate: " + _ndefStatus.SampleTime.ToString();
                        }


                        Tracer.WriteLine("Writing Remarks into UI");
                        textBox_Remarks.Text = _ndefStatus.Remarks;

                        Tracer.WriteLine("Writing Mode parameters into UI");
                        rowDef_Mode3.Height = new GridLength(1, GridUnitType.Star);
                        trackBar_Mode.Maximum = 3;
                        textBlock_Mode2.Text = "Compressed";
                        textBlock_Mode3.Text = "Out of Limits";

                        if (_ndefStatus.IsLogging)
                        {
                            trackBar_Mode.Value = 1;
                            label_Mode.Text = textBlock_Mode1.Text;
                            if (_ndefStatus.IsLoggingOnlyOverLimitEnabled)
                            {
                                trackBar_Mode.Value = 3;
                                label_Mode.Text = textBlock_Mode3.Text;
                            }

                            if (_ndefStatus.IsLoggingCompressedEnabled)
                            {
                                trackBar_Mode.Value = 2;
                                label_Mode.Text = textBlock_Mode2.Text;
                            }
                        }
                        else
                        {
                            trackBar_Mode.Value = 0;
                            label_Mode.Text = "Sleep";
                        }

                        Tracer.WriteLine("Setting battery status into UI");
                        switch (_ndefStatus.BatteryState)
                        {
                            case BatteryState.PERFECT:
                                pictureBox_Bat.Source = (ImageSource)FindResource("Bat_4_4");
                                break;
                            case BatteryState.OK:
                                pictureBox_Bat.Source = (ImageSource)FindResource("Bat_3_4");
                                break;
                            default:
                                pictureBox_Bat.Source = (ImageSource)FindResource("Bat_1_4");
                                break;
                        }
                        label_TELIDStatus.Text = "Bat: " + _ndefStatus.BatteryPercentage;
                        isSuccess = true;
                    }
                    catch (Exception ex)
                    {
                        try { m_loggingForm.SetOperationFailed(FindResource("strLF_EventHandlerException").ToString()); }
                        catch { }
                        Tracer.WriteLine(ex.ToString());
                        Tracer.WriteLine(ex.StackTrace + "");
                        isSuccess = false;
                    }
                }));
            }
            catch (Exception ex)
            {
                try { m_loggingForm.SetOperationFailed(FindResource("strLF_EventHandlerException").ToString()); }
                catch { }
                Tracer.WriteLine(ex.ToString());
                Tracer.WriteLine(ex.StackTrace + "");
            }

            return isSuccess;
        }

        /// <summary>
        /// Adds block-based details for a pro tag to what the NDEF status fill has already shown.
        /// Memory comes from the log size, but only when the total memory is below 65535, and
        /// sensor text is appended after a line break.
        /// </summary>
        bool FillDialogWithParameters_Hfpro(Hfpro_NdefStatus _proNdef, Hfpro_Block0General _proGeneral, Hfpro_Block1Program _proProgram, Hfpro_Block2Sensor _proSensor, Hfpro_Block3Status _proStatus, Hfpro_Block4Limits _proLimits)
        {
            bool isSuccess = false;

            Tracer.WriteLine("FillDialogWithParameters_Hf001v2");
            try
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    try
                    {
                        SetProgressBarIndeterminate(false);
                        Tracer.WriteLine("Writing Memory parameters into UI");

                        string tempString;

                        if (_proGeneral.Memory_TotalSize < 65535)
                        {
                            trackBar_Memory.Minimum = 0;
                            label_MinDatasets.Text = trackBar_Memory.Minimum.ToString();
                            trackBar_Memory.Maximum = _proGeneral.Memory_LogSize * 128; //One measurement block is 128 Bytes long
                            label_MaxDatasets.Text = trackBar_Memory.Maximum.ToString();

                            trackBar_Memory.Value = _proStatus.ByteCounter;
                            

                            double percentageUsed = _proStatus.ByteCounter;
                            percentageUsed = 100 * percentageUsed / (_proGeneral.Memory_LogSize * 128);

                            if (percentageUsed > 100) percentageUsed = 100;

                            label_DatasetCount.Text = string.Format(FindResource("strMeasurements_percentageUsedStringFormat").ToString(), _proNdef.NumMeasurements, percentageUsed);

                            
                        }

                        Tracer.WriteLine("Writing Time parameters into UI");

                        Tracer.WriteLine("Writing Sensor parameters into UI");
                        tempString = _proSensor.ToString();
                        // Cuts the sensor text before the first occurrence of Sample, so "Temp …
                        // Sample time 60s" keeps only "Temp …".
                        if(tempString.IndexOf("Sample")>=0)tempString = tempString.Substring(0, tempString.IndexOf("Sample"));
                        textBox_SensorInfo.Text += "\n" + tempString;


                        Tracer.WriteLine("Writing Mode parameters into UI");
                        rowDef_Mode3.Height = new GridLength(1, GridUnitType.Star);
                        trackBar_Mode.Maximum = 3;
                        textBlock_Mode2.Text = "Compressed";
                        textBlock_Mode3.Text = "Out of Limits";

                        isSuccess = true;
                    }
                    catch (Exception ex)
                    {
                        try { m_loggingForm.SetOperationFailed(FindResource("strLF_EventHandlerException").ToString()); }
                        catch { }
                        Tracer.WriteLine(ex.ToString());
                        Tracer.WriteLine(ex.StackTrace + "");
                        isSuccess = false;
                    }
                }));
            }
            catch (Exception ex)
            {
                try { m_loggingForm.SetOperationFailed(FindResource("strLF_EventHandlerException").ToString()); }
                catch { }
                Tracer.WriteLine(ex.ToString());
                Tracer.WriteLine(ex.StackTrace + "");
            }

            return isSuccess;
        }

        /// <summary>
        /// Resets every field to placeholders. The --- in label_TELIDStatus matters, because the v2
        /// fill compares against it before adding limit messages.
        /// </summary>
        private void ClearForm()
        {
            label_MinDatasets.Text = "0";
            label_MaxDatasets.Text = "0";
            trackBar_Memory.Value = trackBar_Memory.Minimum;
            trackBar_Mode.Value = trackBar_Mode.Minimum;
            label_DatasetCount.Text = "--- " + FindResource("strMeasurements").ToString();
            label_EndTime.Text = "----.--.-- --:--:--";
            label_StartTime.Text = "----.--.-- --:--:--";
            label_ProgramTime.Text = "----.--.-- --:--:--";

            label_SerialNumber.Text = "---";
            label_Model.Text = "---";

            label_TELIDStatus.Text = "---";
            textBox_SensorInfo.Text = "---";
            textBox_Remarks.Text = "---";
            label_Mode.Text = "---";
            label_SampleTime.Text = "---";

            pictureBox_Bat.Source = null;
        }


        /// <summary>
        /// Aligns the step window's top with this window and leaves a 10-pixel gap to the right of
        /// it.
        /// </summary>
        private void SetLoggingWindowLocation(WorkFlowWindow m_loggingForm)
        {
            m_loggingForm.Top = this.Top;
            m_loggingForm.Left = this.Left + this.ActualWidth + 10;
        }

        /// <summary>
        /// Shows a blocking message box on the UI thread and waits for it before returning, then
        /// calls RefreshControls unless told not to.
        /// </summary>
        private void ShowError(string _text, bool _refreshControls = true)
        {
            this.Dispatcher.Invoke(new Func<MessageBoxResult>(() => { return MessageBox.Show(this, _text); }));
            if(_refreshControls)RefreshControls();
        }


        /// <summary>
        /// Switches both the in-window bar and the taskbar progress, and writes the taskbar state
        /// only when it actually changes.
        /// </summary>
        void SetProgressBarIndeterminate(bool _value)
        {
            this.Dispatcher.Invoke(new Action(() => { 
                progressBar.IsIndeterminate = _value;

                if (_value)
                {
                    if (taskBarItemInfo.ProgressState != TaskbarItemProgressState.Indeterminate) 
                        taskBarItemInfo.ProgressState = TaskbarItemProgressState.Indeterminate;
                }
                else
                {
                    if (taskBarItemInfo.ProgressState != TaskbarItemProgressState.None) 
                        taskBarItemInfo.ProgressState = TaskbarItemProgressState.None;
                }
            }));
        }

        /// <summary>
        /// When the button is enabled it also gets keyboard focus.
        /// </summary>
        void SetButtonEnabled(bool _value)
        {
            this.Dispatcher.Invoke(new Action(() => {
                button_StartReadStatus.IsEnabled = _value;
                if (_value) button_StartReadStatus.Focus();
            }));
        }


        void RefreshControls()
        {
            DrawStateIcon(System.Windows.Media.Brushes.DodgerBlue, "warte...");
        }

        void DrawStateIcon(System.Windows.Media.Brush brush, string Text)
        {
        }

        /// <summary>
        /// Parses an EPC read reply into candidate tags and returns the one to read, or null. The
        /// first byte is skipped; after that, each entry is a length byte followed by that many UII
        /// bytes, so 00 03 a b c 02 d e gives two entries. A length longer than the remaining bytes
        /// throws and ends parsing. Only tags that UHF_TagUII accepts are kept.
        /// </summary>
        private UID_QCMICS GetSelectedUhfTelid(byte[] _readEpcBytes)
        {
            
            if (_readEpcBytes != null)
            {
                List<UHF_TagUII> tagList = new List<UHF_TagUII>();

                List<byte> lstTempEpcBytes = new List<byte>();
                lstTempEpcBytes.AddRange(_readEpcBytes);
                lstTempEpcBytes.RemoveAt(0);

                while (lstTempEpcBytes.Count > 0)
                {
                    byte uisLen = lstTempEpcBytes[0];
                    lstTempEpcBytes.RemoveAt(0);
                    try {

                        UHF_TagUII tempUid = new UHF_TagUII(lstTempEpcBytes.GetRange(0, uisLen).ToArray());
                        if (tempUid.IsLorrevexUID) tagList.Add(tempUid);

                        lstTempEpcBytes.RemoveRange(0, uisLen);
                    }
                    catch
                    {
                        lstTempEpcBytes.Clear();
                    }
                }

                // With exactly one tag, its UII bytes are stored in Cmds.EpcBytes for the transfer
                // commands, then its UID is returned.
                switch (tagList.Count)
                {
                    case 0: 
                        return null;

                    case 1: 
                        TELIDProtocol.Communication.Cmds.EpcBytes = tagList[0].GetUIIBytes();
                        return tagList[0].Get_UID_QCMICS();

                    default:
                        UHF_TagUII selected = null;

                        //remove no LORREVEX-Tags and there multiple occurences
                        try
                        {
                            // With several tags, those whose product group is not M are removed
                            // one at a time. An exception while reading a UID stops this filtering
                            // without an error.
                            UHF_TagUII uidTemp = tagList.Find(x => x.Get_UID_QCMICS().ProductGroup != 'M');

                            while (uidTemp != null)
                            {
                                tagList.Remove(uidTemp);
                                uidTemp = tagList.Find(x => x.Get_UID_QCMICS().ProductGroup != 'M');
                            }
                        }
                        catch { }//If nothing is found ignore here

                        if (tagList.Count == 0) return null;
                        else if (tagList.Count == 1)
                        {
                            TELIDProtocol.Communication.Cmds.EpcBytes = tagList[0].GetUIIBytes();
                            return tagList[0].Get_UID_QCMICS();
                        }

                        //Sort again
                        tagList.Sort(delegate(UHF_TagUII x, UHF_TagUII y)
                        {
                            return x.Get_UID_QCMICS().UIDString.CompareTo(y.Get_UID_QCMICS().UIDString);
                        }
                        );


                        // If several tags are still left, they are sorted by UID string and the
                        // user picks one in a modal dialog on the UI thread. Cancelling returns
                        // null, which the caller counts as a search failure.
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            SelectEpcWindow select = new SelectEpcWindow(tagList.ToArray()) { Owner = this };
                            if (select.ShowDialog().Value) selected = select.SelectedTag;
                        }));

                        if (selected != null)
                        {
                            TELIDProtocol.Communication.Cmds.EpcBytes = selected.GetUIIBytes();
                            return selected.Get_UID_QCMICS();
                        }

                        break;
                }
            }

            return null;
        }

    }
}
