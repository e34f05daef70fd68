/*
 * Handles the reader events that take a found tag through reading its settings and then starting
 * or stopping logging. The three search handlers (pro, UHF and NFC) check that the tag is
 * supported, build m_TelidInfo from its serial, add rows to m_loggingForm, raise the progress bar
 * and queue read commands on m_RFIDReader. TELID_ParametersRead then uses the decoded m_TelidInfo
 * to decide between cancelling, restarting, starting and stopping. TELID_NfcSetPwdCompleted
 * continues the NFC authentication, and TELID_SleepCheck reports whether a stop took effect. All
 * of them share m_TelidInfo, m_NfcTlvDecoder, m_loggingForm and Cmds.SearchFailCounter, and they
 * pass their work to the reader through StartSendingCommands.
 */
using caltatra.DevTools.Communication.InterfaceControl;
using caltatra.DevTools.Converter;
using caltatra.DevTools.DataStructures.ISO15459;
using caltatra.DevTools.DataStructures.NFC;
using caltatra.DevTools.DataStructures.NFC.TLV_Blocks;
using static caltatra.DevTools.DataStructures.NFC.TLV_Blocks.NdefMessageTlv;
using System;
using System.Collections.Generic;
using System.Windows;
using TELIDProtocol;
using TELIDProtocol.Communication;
using TELIDProtocol.TELID;
using TELIDProtocol.TELID.MemMapNfc;
using EldeNex.WorkFlowControl_WPF;
using GlobalSettings;

namespace EldeNex.TELIDProgram_WPF
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        #region Event handlers

        /// <summary>
        /// Handles a pro tag found by the search. The tag must pass two gates: the product group
        /// letter must be "O" and the reader must report pro activation. If either gate fails, a
        /// message is shown, the failure is counted and the method returns without queuing any
        /// commands. If both pass, three workflow rows are added and the reader is given this
        /// sequence: antenna off, LED on, enable the process for the tag's UID, read the
        /// configuration blocks, and finish with a status-read marker.
        /// </summary>
        void TELID_PcVcReadPro(caltatra.DevTools.DataStructures.ISO15459.UID_QCMICS t300pro)
        {
            caltatra.DevTools.Tracer.WriteLine("PCVCRead EventHandler");

            try
            {

                {
                    bool isCorrectProductGroupType = false;

                    // The product group is compared through its string form, so only a ToString
                    // result of exactly "O" is accepted. The UHF handler accepts "M" instead.
                    if (t300pro.ProductGroup.ToString() == "O")
                    {
                        isCorrectProductGroupType = true;
                    }

                    if (!isCorrectProductGroupType)
                    {
                        // Dispatcher.Invoke runs the message box on the window's UI thread and
                        // waits until it is closed, so the counter is only raised after the user
                        // has dismissed it.
                        this.Dispatcher.Invoke(new System.Action(() => { System.Windows.MessageBox.Show(this, this.FindResource("strMessageBox_TelidNotSupported").ToString(), "", MessageBoxButton.OK, MessageBoxImage.Asterisk); }));
                        // Each rejected tag adds one to the shared SearchFailCounter. The counter
                        // goes back to zero only once a tag passes every gate.
                        Cmds.SearchFailCounter++;
                        // Unlike the UHF and NFC handlers, this path does not queue a new search.
                        return; // just wait for next telid
                    }
                }

                // This second gate depends on the reader, not the tag. A reader without pro
                // activation rejects every pro tag and counts it the same way as a wrong product
                // group.
                if (!ReaderID.IsTproActivated)
                {
                    this.Dispatcher.Invoke(new System.Action(() => { System.Windows.MessageBox.Show(this, this.FindResource("strMessageBox_TelidProActivationMissing").ToString(), "", MessageBoxButton.OK, MessageBoxImage.Asterisk); }));
                    Cmds.SearchFailCounter++;
                    return; // just wait for next telid
                }

                // This point is reached only when both gates have passed, so the failure count for
                // this search is cleared.
                Cmds.SearchFailCounter = 0;

                // read TELID commands:

                #region create corresponding super class and print it out

                // create corresponding super class and print it out

                m_TelidInfo = TelidInfo.InitFromTelidDinSerial(t300pro);

                // Closes the search row and marks it OK, putting the tag's serial number into the
                // localized format string.
                m_loggingForm.SetStepOKAY_NextRUNNING("TELID_SEARCH", string.Format(this.FindResource("strLF_TELIDUIDFoundStringFormat").ToString(), m_TelidInfo.SerialNumberString), "", "");

                this.ProgressBarIncrementValue(+1);

                // If either check is true, the handler returns before any rows or commands are
                // added, so the progress maximum is never raised for this tag.
                if (this.GetIsUnknownTELID()) return; // !!!!!!!!!!!!!!!!!!!!!!!!!! --------------------------------------------------------------------------------

                if (this.GetIsWrongProductSelected()) return; // !!!!!!!!!!!!!!!!!!!!!!!!!! -----------------------------------------------------------------------

                #endregion

                // next step

                var cmds = new List<Command>();

                // Three rows are added, and only the first starts as RUNNING.
                // ProgressBarIncrementMax(+3) matches these three rows, and each later step that
                // marks a row OK adds one to the value.
                m_loggingForm.AddControl("TELID_GENERAL", this.FindResource("strLF_DescriptionReadGeneralParameters").ToString(), WorkFlowControl.OperationStates.RUNNING, "");
                m_loggingForm.AddControl("TELID_STATE", this.FindResource("strLF_DescriptionReadProgramParameters").ToString(), WorkFlowControl.OperationStates.WAITING, "");
                m_loggingForm.AddControl("DECODING...", this.FindResource("strLF_MessageConverting").ToString(), WorkFlowControl.OperationStates.WAITING, ""); // WAIT for press start logging or read parameters
                this.ProgressBarIncrementMax(+3);

                // turn off antenna
                cmds.AddRange(Cmds.Get_ReaderTurnOffAntenna(m_RFIDReader));

                // turn on led
                cmds.AddRange(Cmds.Get_ReaderTurnOnLED(m_RFIDReader));

                // enable
                cmds.AddRange(Cmds.Get_TELIDpro_EnableProcess(m_RFIDReader, t300pro.UIDString, false, null));

                // get General and Program Block
                cmds.AddRange(Cmds.Get_TELID128_ReadBlocks(m_RFIDReader, m_TelidInfo, 0, 5, new string[]{ "Read Block: TELIDpro general block", // Block 0
                                                                                                "Read Block: TELIDpro programming data", // Block 1
                                                                                                "Read Block: TELIDpro sensor block", // Block 2
                                                                                                "Read Block: TELIDpro status block", // Block 3
                                                                                                "Read Block: TELID limit data"})); // Block 5
               
                // Get TELID status 
                cmds.Add(new Command("TELID status read"));

                // Start process commands
                m_RFIDReader.StartSendingCommands(cmds);
                // Only traces the start; the commands themselves are already queued on the reader.
                caltatra.DevTools.Tracer.WriteLine("Start reading TELID configuration blocks: General + Program");
            }
            catch (System.Exception ae)
            {
                // The inner try with an empty catch keeps a failure in the logging form or the
                // resource lookup from skipping the taskbar error and the antenna and LED shutdown
                // below.
                try
                {
                    m_loggingForm.SetOperationFailed(this.FindResource("strLF_EventHandlerException").ToString());
                }
                catch { }
                SetTaskbarProgressBar_Error();

                // Switches the antenna and LED off, so the reader is not left active after an
                // exception.
                TurnOffAntennaAndLED();

                // Both the exception text and its stack trace go to the tracer; nothing is
                // rethrown, so the caller gets no sign of the failure.
                caltatra.DevTools.Tracer.WriteLine(ae.ToString());
                caltatra.DevTools.Tracer.WriteLine(ae.StackTrace);
            }
        } // TELID_PcVcRead()

        /// <summary>
        /// Handles a UHF tag found by the search, accepting only product group "M". There is no
        /// reader activation gate here. On rejection it queues the search commands again, so the
        /// reader keeps looking for another tag. On success it sets up the same three workflow rows
        /// as the pro handler, but it queues only LED on, a read of block 0 and a read of block 5,
        /// followed by the status-read marker.
        /// </summary>
        void TELID_PcVcReadUhf(caltatra.DevTools.DataStructures.ISO15459.UID_QCMICS _tagUID)
        {
            caltatra.DevTools.Tracer.WriteLine("PCVCRead EventHandler");

            try
            {

                {
                    bool isCorrectProductGroupType = false;

                    // Only the exact string "M" passes; every other group, including "O", is
                    // rejected here.
                    if (_tagUID.ProductGroup.ToString() == "M")
                    {
                        isCorrectProductGroupType = true;
                    }

                    if (!isCorrectProductGroupType)
                    {
                        this.Dispatcher.Invoke(new System.Action(() => { System.Windows.MessageBox.Show(this, this.FindResource("strMessageBox_TelidNotSupported").ToString(), "", MessageBoxButton.OK, MessageBoxImage.Asterisk); }));
                        Cmds.SearchFailCounter++;
                        // Queuing the search commands again keeps the search loop going after a
                        // rejection, instead of leaving the reader idle.
                        m_RFIDReader.StartSendingCommands(Cmds.Get_TELID_Search(m_RFIDReader)); // !!!!!!!!!!!!
                        return; 
                    }
                }


                // Cleared only after the product group check has passed.
                Cmds.SearchFailCounter = 0;

                // read TELID commands:

                #region create corresponding super class and print it out

                // create corresponding super class and print it out

                m_TelidInfo = TelidInfo.InitFromTelidDinSerial(_tagUID);

                // Marks the search row OK, putting the serial number into the localized format
                // string.
                m_loggingForm.SetStepOKAY_NextRUNNING("TELID_SEARCH", string.Format(this.FindResource("strLF_TELIDUIDFoundStringFormat").ToString(), m_TelidInfo.SerialNumberString), "", "");

                this.ProgressBarIncrementValue(+1);

                // Both checks return before any rows or commands are added, so the progress
                // maximum stays unchanged.
                if (this.GetIsUnknownTELID()) return; // !!!!!!!!!!!!!!!!!!!!!!!!!! --------------------------------------------------------------------------------

                if (this.GetIsWrongProductSelected()) return; // !!!!!!!!!!!!!!!!!!!!!!!!!! -----------------------------------------------------------------------

                #endregion

                // next step

                var cmds = new List<Command>();

                // Same three rows and +3 maximum as the pro handler, so the later steps advance
                // the bar in the same way.
                m_loggingForm.AddControl("TELID_GENERAL", this.FindResource("strLF_DescriptionReadGeneralParameters").ToString(), WorkFlowControl.OperationStates.RUNNING, "");
                m_loggingForm.AddControl("TELID_STATE", this.FindResource("strLF_DescriptionReadProgramParameters").ToString(), WorkFlowControl.OperationStates.WAITING, "");
                m_loggingForm.AddControl("DECODING...", this.FindResource("strLF_MessageConverting").ToString(), WorkFlowControl.OperationStates.WAITING, ""); // WAIT for press start logging or read parameters
                this.ProgressBarIncrementMax(+3);

                // turn on led
                cmds.AddRange(Cmds.Get_ReaderTurnOnLED(m_RFIDReader));

                // get General Block
                cmds.AddRange(Cmds.Get_TELID128_ReadBlock(m_RFIDReader, m_TelidInfo, 0, "Read Block: TELIDv2 general block"));

                // get Status Block
                cmds.AddRange(Cmds.Get_TELID128_ReadBlock(m_RFIDReader, m_TelidInfo, 5, "Read Block: TELIDv2 status block"));

                // Get TELID status 
                cmds.Add(new Command("TELID status read"));

                // Start process commands
                m_RFIDReader.StartSendingCommands(cmds);
                // Traces the start; the reader already holds the LED, block 0, block 5 and marker
                // commands.
                caltatra.DevTools.Tracer.WriteLine("Start reading TELID configuration blocks: General + Program");
            }
            catch (System.Exception ae)
            {
                // The empty inner catch keeps the error reporting below running even if the
                // logging form or resource lookup throws.
                try
                {
                    m_loggingForm.SetOperationFailed(this.FindResource("strLF_EventHandlerException").ToString());
                }
                catch { }

                // Shows the error state on the taskbar before the antenna and LED are switched
                // off.
                SetTaskbarProgressBar_Error();

                TurnOffAntennaAndLED();

                caltatra.DevTools.Tracer.WriteLine(ae.ToString());
                caltatra.DevTools.Tracer.WriteLine(ae.StackTrace);
            }
        } // TELID_PcVcRead()

        /// <summary>
        /// Handles an NFC tag whose NDEF records were read during the search. It returns true only
        /// when the tag is accepted, or when it leaves through the wrong-product check. The first
        /// record's payload is read as ASCII and must start with "UID=" followed by a serial
        /// starting with "25SQCMICS". For example, a payload "UID=25SQCMICS…" becomes "25SQCMICS…"
        /// and is parsed into a UID_QCMICS. Acceptance rests on TelidInfo resolving to a known
        /// type, not on a product group letter.
        /// </summary>
        bool TELID_PcVcReadNfc(NDEF_Record[] _NDEFrecords)
        {
            caltatra.DevTools.Tracer.WriteLine("TELID_NfcPcVcRead EventHandler");

            try
            {
                var isCorrectProductGroupType = false;

                // create corresponding super class and print it out

                if (_NDEFrecords != null)
                {
                    // A null array, an empty array and three or more records all fall through to
                    // the rejection below, because only the first record is ever parsed.
                    if (_NDEFrecords.Length == 1 || _NDEFrecords.Length == 2)
                    {
                        string textRecord = ASCII.FromByteArray(_NDEFrecords[0].PayloadBytes);

                        if (textRecord.StartsWith("UID="))
                        {
                            textRecord = textRecord.Replace("UID=", "");

                            if (textRecord.StartsWith("25SQCMICS"))
                            {
                                var _telidser = new UID_QCMICS(textRecord);

                                m_TelidInfo = TelidInfo.InitFromTelidDinSerial(_telidser);

                                // m_TelidInfo is assigned even when its type is Unknown; such a
                                // tag is then rejected below.
                                if (m_TelidInfo.EnumType != SupportedTELIDConstants.SupportedTELID_Enum.Unknown)
                                {
                                    isCorrectProductGroupType = true;
                                }
                            }
                        }
                    }
                }

                // On rejection the user is told, the failure is counted and the search is queued
                // again. The method returns false here.
                if (!isCorrectProductGroupType)
                {
                    this.Dispatcher.Invoke(new System.Action(() => { System.Windows.MessageBox.Show(this, this.FindResource("strMessageBox_TelidNotSupported").ToString(), "", MessageBoxButton.OK, MessageBoxImage.Asterisk); }));
                    Cmds.SearchFailCounter++;
                    m_RFIDReader.StartSendingCommands(Cmds.Get_TELID_Search(m_RFIDReader)); // !!!!!!!!!!!!
                    return isCorrectProductGroupType; // just wait for next telid
                }

                // Unlike the other search handlers, this row is marked OK before SearchFailCounter
                // is reset.
                m_loggingForm.SetStepOKAY_NextRUNNING("TELID_SEARCH", string.Format(this.FindResource("strLF_TELIDUIDFoundStringFormat").ToString(), m_TelidInfo.SerialNumberString), "", "");

                this.ProgressBarIncrementValue(+1);

                // read TELID commands:

                Cmds.SearchFailCounter = 0;

                // The list is created before the checks, but nothing is added to it when either
                // check returns.
                var cmds = new List<Command>();

                // The unknown-tag exit returns false. The wrong-product exit returns
                // isCorrectProductGroupType, which is always true at that point.
                if (this.GetIsUnknownTELID()) return false; // !!!!!!!!!!!!!!!!!!!!!!!!!! --------------------------------------------------------------------------------

                if (this.GetIsWrongProductSelected()) return isCorrectProductGroupType;   // !!!!!!!!!!!!!!!!!!!!!!!!!! -----------------------------------------------------------------------

                // next step

                cmds.Clear();

                // turn on led
                cmds.AddRange(Cmds.Get_ReaderTurnOnLED(m_RFIDReader));

                // No general-parameters row is added for NFC, so only two rows are added and the
                // maximum rises by 2.
                m_loggingForm.AddControl("TELID_STATE", this.FindResource("strLF_DescriptionReadProgramParameters").ToString(), WorkFlowControl.OperationStates.RUNNING, "");
                m_loggingForm.AddControl("DECODING...", this.FindResource("strLF_MessageConverting").ToString(), WorkFlowControl.OperationStates.WAITING, ""); // WAIT for press start logging or read parameters
                this.ProgressBarIncrementMax(+2);

                {// Read TELIDnfc.Status-Block and TELIDnfc.Serial-Block
                    // The shared decoder is cleared first, so NextBlockToRead and StillToRead
                    // describe a fresh NDEF read. Their values are taken when the command list is
                    // built. The false argument differs from the true used for the authentication
                    // reads.
                    m_NfcTlvDecoder.Clear();
                    cmds.AddRange(Cmds.Get_TELIDnfc_StartReadNdef(m_RFIDReader, false, m_NfcTlvDecoder.NextBlockToRead, m_NfcTlvDecoder.StillToRead, "TELIDnfc_NDEF Read TELID.nfc Status", ReaderID.SupportsNewTransparent));
                }

                // Start process commands
                if (cmds.Count > 0)
                {
                    // The list always holds at least the LED and NDEF read commands here, unless
                    // those helpers return empty lists.
                    m_RFIDReader.StartSendingCommands(cmds);
                }
                caltatra.DevTools.Tracer.WriteLine("Start reading TELID configuration blocks: General + Program");

                // Reached only on the accepted path, so this always returns true.
                return isCorrectProductGroupType;
            }
            catch (System.Exception ae)
            {
                try
                {
                    m_loggingForm.SetOperationFailed(this.FindResource("strLF_EventHandlerException").ToString());
                }
                catch { }
                SetTaskbarProgressBar_Error();

                TurnOffAntennaAndLED();

                caltatra.DevTools.Tracer.WriteLine(ae.ToString());
                caltatra.DevTools.Tracer.WriteLine(ae.StackTrace);
            }
            // Reached only after an exception has been caught and reported.
            return false;
        } // TELID_NfcPcVcRead()

        /// <summary>
        /// Continues NFC authentication after an NDEF read completes. If the first NDEF message
        /// holds a response result, an OK response queues the start or stop logging commands
        /// (chosen by _performingStart), and a failed response throws. If there is no response
        /// result yet, the shared decoder is reset and another authentication status read is
        /// queued. This repeats until a result arrives. The records are read from the
        /// _nfcTlvDecoder parameter, while the retry resets the m_NfcTlvDecoder field.
        /// </summary>
        void TELID_NfcSetPwdCompleted(NfcTlvDecoder _nfcTlvDecoder, bool _performingStart)
        {
            var _NDEFrecords = _nfcTlvDecoder.GetNdefRecordsOfFirstNdefMessage(); // use the first NDEF message (the one with the TELID.nfc debug information)

            if (HfNfc_ResponseFunctions.IsResponseResult(_NDEFrecords))
            {
                bool isResponseOk = HfNfc_ResponseFunctions.IsResponseResultOk(_NDEFrecords);

                if (isResponseOk)
                {
                    if (_performingStart)
                    {
                        // The true argument is passed here, whereas TELID_ParametersRead passes
                        // false for the same start and stop commands.
                        this.m_RFIDReader.StartSendingCommands(new List<Command>(this.GetStartLoggingCommands(m_TelidInfo, true)));
                    }
                    else
                    {
                        this.m_RFIDReader.StartSendingCommands(new List<Command>(this.GetStopLoggingCommands(m_TelidInfo, true)));
                    }
                }
                else
                {
                    // There is no try here, so the exception goes to this method's caller, and the
                    // step and progress updates below are skipped.
                    throw new System.Exception("Wrong TELID300.nfc Password");
                }

                // Reached only for an OK response, because every other result throws. The row is
                // marked OK after the logging commands have been queued.
                m_loggingForm.SetStepOKAY_NextRUNNING("TELID.nfc AUTHENTICATING", sSuccess, "", "");
                this.ProgressBarIncrementValue(+1);
            }
            else
            {
                // Clearing the decoder resets its read position before the next status read, so
                // the new read starts from the beginning again.
                m_NfcTlvDecoder.Clear();
                this.m_RFIDReader.StartSendingCommands(Cmds.Get_TELIDnfc_StartReadNdef(m_RFIDReader, true, m_NfcTlvDecoder.NextBlockToRead, m_NfcTlvDecoder.StillToRead, _performingStart ? "TELIDnfc_NDEF AUTHENTICATE STATUS for Start" : "TELIDnfc_NDEF AUTHENTICATE STATUS for Stop", ReaderID.SupportsNewTransparent));
            }
        } // TELID_NfcSetPwdCompleted()

        /// <summary>
        /// Runs once the tag's parameters have been decoded. It branches on IsStartChecked: a start
        /// first deals with any logging that is still running, then checks that the selected log
        /// modes are supported. It then adds preparation commands for the tag technology and the
        /// start logging commands. A stop checks firmware support and adds the stop commands. Every
        /// path that continues ends with a "Completed." marker; every cancel path sends a lone
        /// "Cancelled." command instead.
        /// </summary>
        void TELID_ParametersRead()
        {
            caltatra.DevTools.Tracer.WriteLine("ParametersRead EventHandler");

            try
            {
                // create commands

                var cmds = new List<Command>();

                // IsStartChecked selects the start path; otherwise the stop path runs.
                if (IsStartChecked)
                {
                    #region check for running logging

                    // TELID running logging

                    if (m_TelidInfo.IsLogging)
                    {
                        // cancel is captured by the lambda. Because Dispatcher.Invoke waits, the
                        // user's answer is stored before it is read on the next line.
                        bool cancel = false;
                        // The taskbar shows paused while the user is asked whether to stop and
                        // restart.
                        SetTaskbarProgressBar_Paused();
                        this.Dispatcher.Invoke(new System.Action(() => { if (System.Windows.MessageBox.Show(this.FindResource("strMessageBox_StopAndRestart").ToString(), this.FindResource("strMessageBox_WarningCaption").ToString(), MessageBoxButton.YesNo) == MessageBoxResult.No) { cancel = true; } }));
                        // Answering No adds a FAILED row and sends only "Cancelled.". Answering
                        // Yes either restarts an NFC tag below or, for other technologies, goes on
                        // to build new start commands.
                        if (cancel) // !!!!!!!!!!!!!!!!!!!!!!!!!!! ----------------------------------------------------------------------------------------
                        {
                            caltatra.DevTools.Tracer.WriteLine("TELID still logging - CANCEL procedure");
                            m_loggingForm.SetStepOKAY_NextRUNNING("DECODING...", sSuccess, "", "");
                            m_loggingForm.AddControl("TELID WRITE_NEW_PARAMETERS", this.FindResource("strLF_DescriptionCancelOperation").ToString(), WorkFlowControl.OperationStates.FAILED, this.FindResource("strLF_TELIDStillLogging").ToString());
                            m_RFIDReader.StartSendingCommands(new List<Command>(){new Command("Cancelled.")});
                            return;
                        }

                        // NFC restart: the antenna is switched off, the reader waits a fixed time,
                        // searches again and reads the UID NDEF with a fresh decoder. The method
                        // returns without adding start logging commands.
                        if (m_TelidInfo.TelidTechno == TelidTechnologyType.Nfc) // !!!!!!!!!!!!!!!!!!!!!!!!!!!RESTART!!! ----------------------------------------------------------------------------------------
                        {
                            caltatra.DevTools.Tracer.WriteLine("TELID.nfc still logging - RESTART");
                            m_loggingForm.AddControl("TELID.nfc RESTARTING", this.FindResource("strLF_DescriptionPreparingRestart").ToString(), WorkFlowControl.OperationStates.RUNNING, "");
                            this.ProgressBarIncrementMax(+1);

                            cmds.AddRange(Cmds.Get_ReaderTurnOffAntenna(m_RFIDReader));

                            // The fixed wait separates the antenna-off commands from the new
                            // search.
                            cmds.Add(new Command("WAIT", new caltatra.DevTools.Communication.InterfaceControl.CommandInfo.FixedWaitTime(2000)));

                            cmds.Add(new Command("Info_TELID.nfc search for RESTART (because of MessageBox)", m_RFIDReader.get3000Command(200, null))); // unknown TELID
													 
                            m_NfcTlvDecoder.Clear();
                            // The decoder is cleared on the line before, so this read starts with
                            // a reset read position, the same as the first NFC search.
                            cmds.AddRange(Cmds.Get_TELIDnfc_StartReadNdef(m_RFIDReader, false, m_NfcTlvDecoder.NextBlockToRead, m_NfcTlvDecoder.StillToRead, "TELIDnfc_NDEF read UID NDEF for RESTART (because of MessageBox)", ReaderID.SupportsNewTransparent)); // first read only UID
                            m_RFIDReader.StartSendingCommands(cmds);
                            m_loggingForm.SetStepOKAY_NextRUNNING("DECODING...", sSuccess, "", "");
                            this.ProgressBarIncrementValue(+1);
                            return;
                        }
                    }

                    // For some older TELID the LC & OM checkBox are not available

                    // VERSION < 1.2 Block 3
                    // VERSION 1.2 and above Block 5

                    switch (this.m_TelidInfo.TelidTechno)
                    {
                        // For v2 and UHF tags, the feature flags come from the decoded block 5
                        // status.
                        case TelidTechnologyType.Hf001_v2:
                        case TelidTechnologyType.Uhf:
                            {
                                // Example: if CompressedMode is true and
                                // Feature_IsLogCompressedSupported is false, the result is true
                                // and the start is cancelled. If both modes are off, the result is
                                // false whatever the flags say.
                                bool isLogMethodTypeNotSupported =
                                  ((m_settings.CompressedMode == true && this.m_TelidInfo.Hfv2_Block5Status.Feature_IsLogCompressedSupported == false) ||
                                   (m_settings.OutOfLimitsMode == true && this.m_TelidInfo.Hfv2_Block5Status.Feature_IsLogOutOfLimitsSupported == false)); // !!!!!!!!!!!!!!!!!!!!

                                if (isLogMethodTypeNotSupported) // !!!!!!!!!!!!!!!!!!!!!!!!!!! ----------------------------------------------------------------------------------------
                                {
                                    caltatra.DevTools.Tracer.WriteLine("Compressed mode not supported - CANCEL procedure");
                                    m_loggingForm.SetStepOKAY_NextRUNNING("DECODING...", sSuccess, "", "");
                                    m_loggingForm.AddControl("TELID WRITE_NEW_PARAMETERS", this.FindResource("strLF_DescriptionCancelOperation").ToString(), WorkFlowControl.OperationStates.FAILED, this.FindResource("strLF_TELIDFeatureNotSupported").ToString());
                                    // Unlike the user-cancel path, this cancel also shows the
                                    // error state on the taskbar.
                                    this.SetTaskbarProgressBar_Error();
                                    m_RFIDReader.StartSendingCommands(new List<Command>() { new Command("Cancelled.") });
                                    return;
                                }
                            }
                            break;
                        // Pro tags take the same flags from the decoded general block 0 instead.
                        case TelidTechnologyType.HfPro:
                            {
                                bool isLogMethodTypeNotSupported =
                                  ((m_settings.CompressedMode == true && this.m_TelidInfo.Hfpro_Block0General.Feature_IsLogCompressedSupported == false) ||
                                   (m_settings.OutOfLimitsMode == true && this.m_TelidInfo.Hfpro_Block0General.Feature_IsLogOutOfLimitsSupported == false)); // !!!!!!!!!!!!!!!!!!!!

                                if (isLogMethodTypeNotSupported) // !!!!!!!!!!!!!!!!!!!!!!!!!!! ----------------------------------------------------------------------------------------
                                {
                                    caltatra.DevTools.Tracer.WriteLine("Compressed mode not supported - CANCEL procedure");
                                    m_loggingForm.SetStepOKAY_NextRUNNING("DECODING...", sSuccess, "", "");
                                    m_loggingForm.AddControl("TELID WRITE_NEW_PARAMETERS", this.FindResource("strLF_DescriptionCancelOperation").ToString(), WorkFlowControl.OperationStates.FAILED, this.FindResource("strLF_TELIDFeatureNotSupported").ToString());
                                    this.SetTaskbarProgressBar_Error();
                                    m_RFIDReader.StartSendingCommands(new List<Command>() { new Command("Cancelled.") });
                                    return;
                                }
                            }
                            break;
                        // Hf001_v1, Nfc and any other type fall here, and no feature flags are
                        // checked. Any enabled compressed or out-of-limits mode cancels the start.
                        default:
                            {
                                bool isLogMethodTypeNotSupported =
                                    (m_settings.CompressedMode == true) ||
                                    (m_settings.OutOfLimitsMode == true);

                                if (isLogMethodTypeNotSupported) // !!!!!!!!!!!!!!!!!!!!!!!!!!! ----------------------------------------------------------------------------------------
                                {
                                    caltatra.DevTools.Tracer.WriteLine("Compressed mode not supported - CANCEL procedure");
                                    m_loggingForm.SetStepOKAY_NextRUNNING("DECODING...", sSuccess, "", "");
                                    m_loggingForm.AddControl("TELID WRITE_NEW_PARAMETERS", this.FindResource("strLF_DescriptionCancelOperation").ToString(), WorkFlowControl.OperationStates.FAILED, this.FindResource("strLF_TELIDFeatureNotSupported").ToString());
                                    this.SetTaskbarProgressBar_Error();
                                    m_RFIDReader.StartSendingCommands(new List<Command>() { new Command("Cancelled.") });
                                    return;
                                }
                            }
                            break;
                    }

                    #endregion

                    // Builds the preparation commands for each technology; they are placed ahead
                    // of the start logging commands.
                    switch (this.m_TelidInfo.TelidTechno)
                    {
                        case TelidTechnologyType.Hf001_v1:
                            {
                                caltatra.DevTools.Tracer.WriteLine("Add set sleep CMDs");
                                // For v1 tags, the sleep commands come first. T311_ace tags then
                                // get three extra reads with arguments 3, 4 and 5, and finally
                                // block 0 is read.
                                cmds.AddRange(GetSetSleepCommands(m_TelidInfo)); // add turn of antenna and change sleep counter to 0
                                if (m_TelidInfo.EnumType == SupportedTELIDConstants.SupportedTELID_Enum.T311_ace)
                                {
                                    cmds.Add(new Command("TELID read initialization block (iID-L)", m_RFIDReader.get3000Command(163, new byte[] { 3 })));
                                    cmds.Add(new Command("TELID read initialization block (iID-L)", m_RFIDReader.get3000Command(163, new byte[] { 4 })));
                                    cmds.Add(new Command("TELID read initialization block (iID-L)", m_RFIDReader.get3000Command(163, new byte[] { 5 })));
                                }
                                cmds.AddRange(Cmds.Get_TELID64_ReadBlock(m_RFIDReader, 0, "get sensor programmed parameters"));
                            }
                            break;
                        case TelidTechnologyType.Hf001_v2:
                        case TelidTechnologyType.Uhf:
                            {
                                caltatra.DevTools.Tracer.WriteLine("Add set sleep CMDs");
                                cmds.AddRange(GetSetSleepCommands(m_TelidInfo)); // add turn of antenna and change sleep counter to 0

                                // The four extra reads, with arguments 3 to 6, are added only for
                                // T343_HTK and only when the user setting
                                // T343_UseAmplificationOffset is enabled.
                                if (m_TelidInfo.EnumType == SupportedTELIDConstants.SupportedTELID_Enum.T343_HTK && m_UserSettings.T343_UseAmplificationOffset)
                                {
                                    cmds.Add(new Command("TELID read initialization block (iID-L)", m_RFIDReader.get3000Command(163, new byte[] { 3 })));
                                    cmds.Add(new Command("TELID read initialization block (iID-L)", m_RFIDReader.get3000Command(163, new byte[] { 4 })));
                                    cmds.Add(new Command("TELID read initialization block (iID-L)", m_RFIDReader.get3000Command(163, new byte[] { 5 })));
                                    cmds.Add(new Command("TELID read initialization block (iID-L)", m_RFIDReader.get3000Command(163, new byte[] { 6 })));
                                }


                                // Blocks are read in the order 3, 4, then 2, after the sleep
                                // commands.
                                cmds.AddRange(Cmds.Get_TELID128_ReadBlock(m_RFIDReader, m_TelidInfo, 3, "TELID read calibration block ")); // Block 3
                                cmds.AddRange(Cmds.Get_TELID128_ReadBlock(m_RFIDReader, m_TelidInfo, 4, "TELID read calibration block ")); // Block 4
                                cmds.AddRange(Cmds.Get_TELID128_ReadBlock(m_RFIDReader, m_TelidInfo, 2, "get sensor programmed parameters")); // Block 2
                            }
                            break;
                        // HfPro and Nfc tags get no preparation commands; the start logging
                        // commands are added directly.
                        default:
                            break;
                    }

                    // Add start logging commands
                    caltatra.DevTools.Tracer.WriteLine("Add start logging CMDs");
                    // The false argument differs from the true passed when the start follows NFC
                    // password authentication.
                    cmds.AddRange(GetStartLoggingCommands(m_TelidInfo, false));
                }
                else
                {
                    // On NFC tags with version 01 firmware, stop is refused. The reader operation
                    // is cancelled, and the exception thrown is caught below and reported with
                    // strLF_ErrorParameters.
                    if (m_TelidInfo.TelidTechno == TelidTechnologyType.Nfc && m_TelidInfo.HfNfc_IsFwVersion01)
                    {
                        caltatra.DevTools.Tracer.WriteLine("STOP selected & TELID doesn't support this!");
                        m_RFIDReader.CancelOperation();
                        throw new Exception("Stop not supported by FW!");
                    }

                    // Add stop logging commands
                    caltatra.DevTools.Tracer.WriteLine("Add stop logging CMDs");
                    // Stop needs no preparation commands; only the stop logging list is added.
                    cmds.AddRange(GetStopLoggingCommands(m_TelidInfo, false));
                }

                // Start and stop both close the decoding row before anything is sent.
                m_loggingForm.SetStepOKAY_NextRUNNING("DECODING...", sSuccess, "", "");
                this.ProgressBarIncrementValue(+1);

                // If the chosen helpers return no commands, nothing is sent and no "Completed."
                // marker is added.
                if (cmds.Count > 0)
                {
                    // Appended last, so it follows every start or stop command in the queue.
                    cmds.Add(new Command("Completed."));


                    // Start process commands
                    m_RFIDReader.StartSendingCommands(cmds);
                    caltatra.DevTools.Tracer.WriteLine("Start sending commands to Start/Stop logging");
                }
            }
            catch (System.Exception ae)
            {
                // Same reporting as the search handlers, but with the parameter error message.
                try
                {
                    m_loggingForm.SetOperationFailed(this.FindResource("strLF_ErrorParameters").ToString());
                }
                catch { }

                // Shows the error state on the taskbar before the antenna and LED are switched
                // off.
                SetTaskbarProgressBar_Error();

                TurnOffAntennaAndLED();

                caltatra.DevTools.Tracer.WriteLine(ae.ToString());
                caltatra.DevTools.Tracer.WriteLine(ae.StackTrace);
            }
        } // TELID_ParametersRead()

        /// <summary>
        /// Runs after the status block has been read again to confirm a stop. If m_TelidInfo still
        /// reports logging, the operation is marked failed and a lone "Check failed" command is
        /// sent. Otherwise the sleep row is marked OK.
        /// </summary>
        void TELID_SleepCheck()
        {
            caltatra.DevTools.Tracer.WriteLine("SleepCheck EventHandler");

            // If we're here it's because we read the status block to check
            //  if the TELiD is still logging.

            if (m_TelidInfo.IsLogging)
            {
                // The TELiD is still logging (stop failed)

                // Update state
                m_loggingForm.SetOperationFailed("");
                // The failed state is shown on both the logging form and the taskbar.
                this.SetTaskbarProgressBar_Error();

                // Only this marker command is sent; nothing tries the stop again.
                this.m_RFIDReader.StartSendingCommands(new List<Command>() { new Command("Check failed") });
            }
            else
            {
                // The TELiD is not logging (aka stop complete)
                // Update state
                m_loggingForm.SetStepOKAY_NextRUNNING("TELID SET_SLEEP", sSuccess, "", "");
                // No commands are queued in this branch; only the row and the progress value
                // change.
                this.ProgressBarIncrementValue(+1);
            }
        } // TELID_sleepCheck()

        #endregion
    } // class
} // namespace
