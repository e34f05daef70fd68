/*
 * Reacts to reader commands for a TELID sensor: it rewrites search commands before they are sent
 * and handles each command's result afterwards. IntControl_PreCommandExecute moves a search
 * command one step through a fixed cycle of five names and frames: UHF, 300pro, LED switch, NFC,
 * plain search, then back to UHF. IntControl_CommandResultChanged picks a branch by operation name
 * when a command completes. It stores decoded bytes in m_TelidInfo or ReaderID, updates the
 * workflow window and queues follow-up command lists on m_RFIDReader. Failed results go through a
 * shared retry-or-abort path that uses Cmds.SearchFailCounter, m_StartSearchTime, m_LastErrorCode
 * and m_turnLEDOff. DoReaderCheck prepares the workflow window before the reader check starts.
 */
using caltatra.DevTools.Communication.InterfaceControl;
using caltatra.DevTools.Communication.Protocols.iIDv4;
using caltatra.DevTools.DataStructures.ISO15459;
using caltatra.DevTools.DataStructures.NFC;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using TELIDProtocol;
using TELIDProtocol.Communication;
using static TELIDProtocol.SupportedTELIDConstants;
using TELIDProtocol.TELID;
using TELIDProtocol.TELID.MemMapPRO;
using EldeNex.WorkFlowControl_WPF;


using GlobalSettings;

namespace EldeNex.TELIDSensorInit_WPF
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Runs before a command is sent and rewrites it in place: its name, byte frame and error
        /// handling are replaced by those of the next search variant. Because each handled name
        /// maps to the next, calling this repeatedly on the same command cycles through all five
        /// variants. Names outside the switch pass through unchanged.
        /// </summary>
        private void IntControl_PreCommandExecute(Command _cmd)
        {
            try
            {


            // The case label is the name the command had when it was last sent, and the body sets
            // the name for this send. A completed result is therefore reported under the new name,
            // which selects the matching branch in IntControl_CommandResultChanged.
            switch (_cmd.Name)
            {
                //1. Try caltatra (UHF) command
                case "Search for TELID":
                    // A plain "Search for TELID" becomes the UHF search, which starts the cycle.
                    _cmd.Name = "Search for TELID UHF";
                    // AddRange appends, so the list must be emptied first; otherwise the new frame
                    // would follow the bytes of the previous variant.
                    _cmd.Bytes.Clear();
                    // The UHF variant is framed with getv4Command, while the other four variants
                    // use get3000Command.
                    _cmd.Bytes.AddRange(m_RFIDReader.getv4Command(0x30, UHF_CMDs.ReadEPCCode, new byte[] { StdParams.GET_byte, 1 }));
                    // Each variant gets a fresh ErrorHandling object built from three false flags,
                    // so no error settings carry over from the variant sent before it.
                    _cmd.Error = new caltatra.DevTools.Communication.InterfaceControl.CommandInfo.ErrorHandling(false, false, false);
                    break;
                //2. Try ST (HF) command
                case "Search for TELID UHF":
                    _cmd.Name = "Search for TELID300pro";
                    _cmd.Bytes.Clear();
                    // The 300pro variant sends a two-byte parameter array to get3000Command.
                    _cmd.Bytes.AddRange(m_RFIDReader.get3000Command(0xBD, new byte[] { 0xFE, 0x00 }));
                    _cmd.Error = new caltatra.DevTools.Communication.InterfaceControl.CommandInfo.ErrorHandling(false, false, false);
                    break;
                //3. Try ST (HF) command - blinky LED
                case "Search for TELID300pro":
                    // The LED step sits between the 300pro and NFC searches, so the LED changes
                    // state once per full cycle.
                    _cmd.Name = "switch LED";
                    // Only this branch creates a byte list when none is present; the other
                    // branches call Clear on the existing list directly.
                    if (_cmd.Bytes != null)
                        _cmd.Bytes.Clear();
                    else
                        _cmd.Bytes = new List<byte>();

                    // The frame carries the LED state from before the toggle below. For example,
                    // if LastStatusLED is 0, the byte 0 is sent and the field becomes 1, so the
                    // next pass sends 1 and sets it back to 0.
                    _cmd.Bytes.AddRange(m_RFIDReader.get3000Command(0xF4, new byte[] { Cmds.LastStatusLED }));

                    // The toggle must come after the frame is built; reversing the order would
                    // send the new state instead of the current one.
                    if (Cmds.LastStatusLED == 0)
                        Cmds.LastStatusLED = 1;
                    else
                        Cmds.LastStatusLED = 0;

                    _cmd.Error = new caltatra.DevTools.Communication.InterfaceControl.CommandInfo.ErrorHandling(false, false, false);
                    break;
                //4. Try NFC Forum command
                case "switch LED":
                    _cmd.Name = "Search for TELID.nfc";
                    _cmd.Bytes.Clear();
                    // The NFC variant and the plain search below pass null instead of a parameter
                    // array.
                    _cmd.Bytes.AddRange(m_RFIDReader.get3000Command(0xC8, null));
                    _cmd.Error = new caltatra.DevTools.Communication.InterfaceControl.CommandInfo.ErrorHandling(false, false, false);
                    break;
                //5. Try ST (HF) command
                case "Search for TELID.nfc":
                    // Setting the name back to the cycle's first name closes the loop, so the next
                    // call starts again with the UHF search.
                    _cmd.Name = "Search for TELID";
                    _cmd.Bytes.Clear();
                    _cmd.Bytes.AddRange(m_RFIDReader.get3000Command(0xA1, null));
                    _cmd.Error = new caltatra.DevTools.Communication.InterfaceControl.CommandInfo.ErrorHandling(false, false, false);
                    break;
            }
                    
            }
            catch (Exception ex)
            {
                // Any exception is traced and swallowed, so the command is sent in whatever state
                // it had when the exception was thrown.
                caltatra.DevTools.Tracer.WriteLine(ex.ToString());
                caltatra.DevTools.Tracer.WriteLine(ex.StackTrace);
            }
        }

        /// <summary>
        /// Handles every command result. A result equal to OPERATION_COMPLETE is dispatched by
        /// operation name to store data and queue follow-up commands. Any other result, and
        /// completed block reads whose CompareOK is false, set cmdFailed. The failure block then
        /// either aborts the search or updates the error display and counters. Exceptions anywhere
        /// are caught at the end, which reports a failed operation.
        /// </summary>
        private void IntControl_CommandResultChanged(object sender, CommandResultEventArgs e)
        {
            try
            {
                // The cast keeps only the low eight bits of the result for the trace entry.
                caltatra.DevTools.Tracer.WriteCMD_Result((byte)e.Result, e.OperationName);

            // Set either by a non-complete result or by a completed read whose content did not
            // match; it is the only way into the shared failure handling below.
            bool cmdFailed = false;

            // Only fully completed commands reach the name switch; every other result code skips
            // straight to the failure path.
            if (e.Result == (ushort)eStateCmdResult.OPERATION_COMPLETE)
            {
                switch (e.OperationName)
                {

                    // LED toggles and switches need no action when they succeed.
                    case "turn LED on":
                    case "turn LED off":
                    case "switch LED":
                        break;
                    // These three results end the run: antenna and LED are turned off and the
                    // taskbar progress indicator is cleared.
                    case "NOT SUPPORTED":
                    case "wrong sensor selected":
                    case "Completed":
                        this.TurnOffAntennaAndLED();
                        SetTaskbarProgressBar_None();
                        break;

                    case "READER-ID":
                        {
                            // The reader ID is parsed from the response bytes before ReaderIDInt
                            // is read for the trace and the log step.
                            ReaderID.UpdateReaderInformation_ReaderID(e.Data.ToArray());
                            caltatra.DevTools.Tracer.WriteLine(string.Format("ReaderID: {0}", ReaderID.ReaderIDInt));

                            m_loggingForm.SetStepOKAY_NextRUNNING("READER_CHECK", string.Format(this.FindResource("strLF_ReaderConnected").ToString(), ReaderID.ReaderIDInt), sRunning);
                        }
                        break;
                    case "EEPROM 0xE0":
                    case "EEPROM 0xEF":
                        {
                            // CompareOK is false when the EEPROM content did not match the
                            // expected value. In that case the program shows a warning and
                            // terminates.
                            if (!e.CompareOK)
                            {
                                //Reader wurde nicht für Live in HF freigeschalten wird Programmende

                                cmdFailed = true;

                                caltatra.DevTools.Tracer.WriteLine("Reader Freischaltung!");

                                SetTaskbarProgressBar_Paused();

                                // Dispatcher.Invoke runs the message box on the window's UI thread
                                // and blocks until the user closes it, so the process does not
                                // exit before the warning is acknowledged.
                                this.Dispatcher.Invoke(() =>
                                {
                                    System.Windows.MessageBox.Show(this, this.FindResource("strMessageBox_ReaderFreischaltung").ToString(),
                                    this.FindResource("strMessageBox_WarningCaption").ToString(),
                                    MessageBoxButton.OK, MessageBoxImage.Exclamation);
                                });

                                SetTaskbarProgressBar_None();

                                m_loggingForm.SetOperationFailed(this.FindResource("strLF_ReaderFreischaltung").ToString());

                                // The process ends with exit code 0 immediately after the failure
                                // is logged, and no code after this call runs.
                                Environment.Exit(0);
                            }
                        }
                        break;
                    case "FREISCHALTUNG Tpro":
                        {
                            // In this branch e.Result always equals OPERATION_COMPLETE, because
                            // only completed results reach this switch.
                            ReaderID.UpdateReaderInformation_TproActivation(e.Result);
                            break;
                        }
                    case "READER GET HW INFO":
                        {
                            ReaderID.UpdateReaderInformation_GetHwInfo(e.Data.ToArray());
                            break;
                        }
                    case "EEPROM 0x00-0x3F":
                        {
                            // The general configuration bytes are stored first, and the
                            // scan-on-key and SPC flags are read only after this update.
                            ReaderID.UpdateReaderInformation_GeneralConfigBytes(e.Data.ToArray());

                            bool scanOnlyOnKey = ReaderID.IsScanOnlyOnKeyEnabled;

                            // In SPC mode the reader stop script is queued before anything else.
                            // In both modes the optional "Set Display" command comes next and the
                            // TELID search commands come last.
                            if (ReaderID.IsSpcMode == true)
                            {
                                var temp = new List<Command>();
                                temp.AddRange(Cmds.Get_ReaderStopScript(m_RFIDReader).ToArray());

                                if (scanOnlyOnKey)
                                {
                                    // The display prompt is added only when scanning is triggered
                                    // by key, and it uses a two-flag ErrorHandling instead of the
                                    // three-flag form used for the search variants.
                                    temp.Add(new Command(
                                    "Set Display", m_RFIDReader.getv4Command(0x10, Reader_CMDs.Display, Cmds.ParamsSetDisplay_PressScan),
                                    null, new caltatra.DevTools.Communication.InterfaceControl.CommandInfo.ErrorHandling(true, true)));
                                }

                                temp.AddRange(Cmds.Get_TELID_Search(m_RFIDReader).ToArray());
                                // The whole list is handed to the reader at once, so the order
                                // built above is the order in which the commands are sent.
                                m_RFIDReader.StartSendingCommands(temp);
                            }
                            else
                            {
                                var temp = new List<Command>();

                                if (ReaderID.IsScanOnlyOnKeyEnabled)
                                {
                                    temp.Add(new Command(
                                    "Set Display", m_RFIDReader.getv4Command(0x10, Reader_CMDs.Display, Cmds.ParamsSetDisplay_PressScan),
                                    null, new caltatra.DevTools.Communication.InterfaceControl.CommandInfo.ErrorHandling(true, true)));
                                }

                                temp.AddRange(Cmds.Get_TELID_Search(m_RFIDReader));
                                m_RFIDReader.StartSendingCommands(temp);
                            }


                            break;
                        }
                    case "READER READY":
                        {
                            // This only sets the detection flag; no further commands are queued
                            // from this branch.
                            ReaderID.ReaderDetectCompleted = true;
                            break;
                        }
                    case "Search for TELID":
                        {

                            // The fail counter is reset as soon as a search completes, even before
                            // the data is checked.
                            Cmds.SearchFailCounter = 0;
                            if (e.Data != null)
                            {
                                // The first three data bytes are combined in big-endian order into
                                // one integer. For example, bytes 0x01 0x02 0x03 give 65536 + 512
                                // + 3 = 66051. Fewer than three bytes would throw, and that
                                // exception is handled by the outer catch.
                                m_TelidInfo = TelidInfo.InitFromTelid001((int)((e.Data[0] * 65536) + (e.Data[1] * 256) + e.Data[2]));

                                m_loggingForm.SetStepOKAY_NextRUNNING("TELID_SEARCH", string.Format(this.FindResource("strLF_TELIDUIDFoundStringFormat").ToString(), m_TelidInfo.SerialNumberString), sRunning);

                                // With the serial number known, the HF product information read is
                                // queued next.
                                m_RFIDReader.StartSendingCommands(Cmds.Get_TELID_HfProductInfo(m_RFIDReader, true, false));
                            }
                            else
                            {
                                // A completed search with no data is treated as a communication
                                // error. The running operation is cancelled and the reader object
                                // is disposed before the message is shown.
                                m_RFIDReader.CancelOperation();
                                m_RFIDReader.Dispose();

                                caltatra.DevTools.Tracer.WriteLine("Communication error");
                                System.Windows.MessageBox.Show(this.FindResource("strMessageBox_CommunicationError").ToString());

                                m_loggingForm.UpdateRunning(this.FindResource("strLF_CommunicationError").ToString());
                            }
                            break;
                        }
                    case "Read TELID PCPV":
                        {
                            // The first three response bytes are passed on as separate arguments.
                            TELID_PcVcRead001(e.Data[0], e.Data[1], e.Data[2]);
                            break;
                        }

                    //HF Apps Commands

                    case "Read Block: TELIDv1 general block":
                        {
                            caltatra.DevTools.Tracer.WriteLine("General block read");

                            // The raw block bytes are stored as received, with no content check in
                            // this v1 branch.
                            m_TelidInfo.SetHfv1_Block0General(e.Data);
                            break;
                        }

                    case "Read Block: TELIDv1 status block":
                        {
                            // The v1 status block marks both the sensor step and the state step as
                            // done. In the v2 and pro branches, separate blocks mark these steps.
                            m_loggingForm.SetStepOKAY_NextRUNNING("TELID_SENSOR", sSuccess, sRunning);
                            m_loggingForm.SetStepOKAY_NextRUNNING("TELID_STATE", sSuccess, sRunning);

                            caltatra.DevTools.Tracer.WriteLine("Status block read");

                            m_TelidInfo.SetHfv1_BlockFEStatus(e.Data);

                            break;
                        }
                    case "Read Block: TELIDv2 sensor block":
                        {
                            // A mismatch is reported with the first three received bytes next to
                            // the expected header 00 06 06. The break leaves cmdFailed set, so the
                            // shared failure handling still runs; at least three data bytes must
                            // be present for these messages.
                            if (!e.CompareOK)
                            {
                                cmdFailed = true;
                                m_loggingForm.UpdateStep("TELID_SENSOR",
                                    string.Format(this.FindResource("strLF_WrongBlockStringFormat").ToString(),
                                    caltatra.DevTools.Converter.HEXString.FromByteArray(e.Data.GetRange(0, 3).ToArray(), " ")));

                                caltatra.DevTools.Tracer.WriteLine("Wrong block: " + caltatra.DevTools.Converter.HEXString.FromByteArray(e.Data.GetRange(0, 3).ToArray(), " ") + ", Expected: 00 06 06");
                                GlobalSettings.WrongBlockErrorLogger.LogError(m_TelidInfo.ProductName, caltatra.DevTools.Converter.HEXString.FromByteArray(e.Data.GetRange(0, 3).ToArray(), " "), "00 06 06");
                                break;
                            }

                            // Only a block with a matching header marks the sensor step done and
                            // is stored.
                            m_loggingForm.SetStepOKAY_NextRUNNING("TELID_SENSOR", sSuccess, sRunning);

                            caltatra.DevTools.Tracer.WriteLine("Sensor block read");

                            m_TelidInfo.SetHfv2_Block6Sensor(e.Data);

                            break;
                        }
                    case "Read Block: TELIDv2 general block":
                        {
                            // For a mismatched v2 general block, only the trace and the
                            // wrong-block logger are written; the workflow window is not updated.
                            if (!e.CompareOK)
                            {
                                cmdFailed = true;

                                caltatra.DevTools.Tracer.WriteLine("Wrong block: " + caltatra.DevTools.Converter.HEXString.FromByteArray(e.Data.GetRange(0, 3).ToArray(), " ") + ", Expected: 00 00 01");
                                GlobalSettings.WrongBlockErrorLogger.LogError(m_TelidInfo.ProductName, caltatra.DevTools.Converter.HEXString.FromByteArray(e.Data.GetRange(0, 3).ToArray(), " "), "00 00 01");
                                break;
                            }

                            caltatra.DevTools.Tracer.WriteLine("General block read");

                            m_TelidInfo.SetHfv2_Block0General(e.Data);
                            break;
                        }
                    case "Read Block: TELIDv2 status block":
                        {
                            if (!e.CompareOK)
                            {
                                // A status block mismatch is shown on the TELID_STATE step with
                                // the received bytes, and logged against the expected header 00 05
                                // 05.
                                cmdFailed = true;
                                m_loggingForm.UpdateStep("TELID_STATE",
                                    string.Format(this.FindResource("strLF_WrongBlockStringFormat").ToString(),
                                    caltatra.DevTools.Converter.HEXString.FromByteArray(e.Data.GetRange(0, 3).ToArray(), " ")));

                                caltatra.DevTools.Tracer.WriteLine("Wrong block: " + caltatra.DevTools.Converter.HEXString.FromByteArray(e.Data.GetRange(0, 3).ToArray(), " ") + ", Expected: 00 05 05");
                                GlobalSettings.WrongBlockErrorLogger.LogError(m_TelidInfo.ProductName, caltatra.DevTools.Converter.HEXString.FromByteArray(e.Data.GetRange(0, 3).ToArray(), " "), "00 05 05");
                                break;
                            }

                            m_loggingForm.SetStepOKAY_NextRUNNING("TELID_STATE", sSuccess, sRunning);

                            caltatra.DevTools.Tracer.WriteLine("Status block read");

                            m_TelidInfo.SetHfv2_Block5Status(e.Data);

                            break;
                        }
                    case "Search for TELID300pro":
                        {
                            // When the search completes with null data, nothing happens here, and
                            // the fail counter keeps its current value.
                            if (e.Data != null)
                            {
                                // The UID text comes from the data bytes without the first two
                                // bytes and the last byte. For example, a 10-byte response uses
                                // GetRange(2, 7), which covers bytes 2 to 8. The response needs at
                                // least three bytes.
                                var uid = new UID_QCMICS(caltatra.DevTools.Converter.ASCII.FromByteArray(
                                    e.Data.GetRange(2, e.Data.Count - 3)));

                                if (uid != null)
                                {
                                    Cmds.SearchFailCounter = 0;
                                    // With a UID found, the fail counter is cleared and the 300pro
                                    // product read begins.
                                    TELID_PcVcReadPro(uid);
                                }
                                else
                                {
                                    Cmds.SearchFailCounter++;
                                }
                            }

                            break;
                        }
                    case "TELID300pro Status NDEF":
                        {
                            try
                            {
                                // If the NDEF status bytes cannot be parsed, the exception is
                                // discarded and Hfpro_NdefStatus keeps its earlier value.
                                m_TelidInfo.Hfpro_NdefStatus =
                                    new Hfpro_NdefStatus(e.Data.ToArray());
                            }
                            catch { }
                            break;
                        }

                    case "Read Block: TELIDpro general block":
                        {
                            // Pro blocks are checked against a four-byte expected header. The
                            // wrong-block logger is passed the first four received bytes.
                            if (!e.CompareOK)
                            {
                                cmdFailed = true;

                                caltatra.DevTools.Tracer.WriteLine("Wrong block: " + caltatra.DevTools.Converter.HEXString.FromByteArray(e.Data.GetRange(0, 3).ToArray(), " ") + ", Expected: 00 00 00 00");
                                GlobalSettings.WrongBlockErrorLogger.LogError(m_TelidInfo.ProductName, caltatra.DevTools.Converter.HEXString.FromByteArray(e.Data.GetRange(0, 4).ToArray(), " "), "00 00 00 00");
                                break;
                            }

                            caltatra.DevTools.Tracer.WriteLine("General block read");

                            m_TelidInfo.SetHfpro_Block0General(e.Data);
                            break;
                        }
                    case "Read Block: TELIDpro programming data":
                        {
                            if (!e.CompareOK)
                            {
                                cmdFailed = true;
                                // For a programming-data mismatch, the running text is updated
                                // instead of a named step.
                                m_loggingForm.UpdateRunning(
                                    string.Format(this.FindResource("strLF_WrongBlockStringFormat").ToString(),
                                    caltatra.DevTools.Converter.HEXString.FromByteArray(e.Data.GetRange(0, 3).ToArray(), " ")));

                                caltatra.DevTools.Tracer.WriteLine("Wrong block: " + caltatra.DevTools.Converter.HEXString.FromByteArray(e.Data.GetRange(0, 3).ToArray(), " ") + ", Expected: 00 00 00 01");
                                GlobalSettings.WrongBlockErrorLogger.LogError(m_TelidInfo.ProductName, caltatra.DevTools.Converter.HEXString.FromByteArray(e.Data.GetRange(0, 4).ToArray(), " "), "00 00 00 01");
                                break;
                            }

                            caltatra.DevTools.Tracer.WriteLine("General block read");

                            m_TelidInfo.SetHfpro_Block1Program(e.Data);
                            break;
                        }
                    case "Read Block: TELIDpro sensor block":
                        {
                            // The step text shows the first three received bytes, while the trace
                            // and the logger use the first four.
                            if (!e.CompareOK)
                            {
                                cmdFailed = true;
                                m_loggingForm.UpdateStep("TELID_SENSOR",
                                    string.Format(this.FindResource("strLF_WrongBlockStringFormat").ToString(),
                                    caltatra.DevTools.Converter.HEXString.FromByteArray(e.Data.GetRange(0, 3).ToArray(), " ")));

                                caltatra.DevTools.Tracer.WriteLine("Wrong block: " + caltatra.DevTools.Converter.HEXString.FromByteArray(e.Data.GetRange(0, 4).ToArray(), " ") + ", Expected: 00 00 00 02");
                                GlobalSettings.WrongBlockErrorLogger.LogError(m_TelidInfo.ProductName, caltatra.DevTools.Converter.HEXString.FromByteArray(e.Data.GetRange(0, 4).ToArray(), " "), "00 00 00 02");
                                break;
                            }

                            m_loggingForm.SetStepOKAY_NextRUNNING("TELID_SENSOR", sSuccess, sRunning);

                            caltatra.DevTools.Tracer.WriteLine("Sensor block read");

                            m_TelidInfo.SetHfpro_Block2Sensor(e.Data);
                            break;
                        }
                    case "Read Block: TELIDpro status block":
                        {
                            if (!e.CompareOK)
                            {
                                cmdFailed = true;
                                m_loggingForm.UpdateStep("TELID_STATE",
                                    string.Format(this.FindResource("strLF_WrongBlockStringFormat").ToString(),
                                    caltatra.DevTools.Converter.HEXString.FromByteArray(e.Data.GetRange(0, 3).ToArray(), " ")));

                                caltatra.DevTools.Tracer.WriteLine("Wrong block: " + caltatra.DevTools.Converter.HEXString.FromByteArray(e.Data.GetRange(0, 4).ToArray(), " ") + ", Expected: 00 00 00 03");
                                GlobalSettings.WrongBlockErrorLogger.LogError(m_TelidInfo.ProductName, caltatra.DevTools.Converter.HEXString.FromByteArray(e.Data.GetRange(0, 4).ToArray(), " "), "00 00 00 03");
                                break;
                            }

                            m_loggingForm.SetStepOKAY_NextRUNNING("TELID_STATE", sSuccess, sRunning);

                            caltatra.DevTools.Tracer.WriteLine("Status block read");

                            m_TelidInfo.SetHfpro_Block3Status(e.Data);

                            break;
                        }
                    // The limit block reports to the TELID_STATE step, the same step as the status
                    // block.
                    case "Read Block: TELID limit data":
                        {
                            if (!e.CompareOK)
                            {
                                cmdFailed = true;
                                m_loggingForm.UpdateRunning(
                                    string.Format(this.FindResource("strLF_WrongBlockStringFormat").ToString(),
                                    caltatra.DevTools.Converter.HEXString.FromByteArray(e.Data.GetRange(0, 3).ToArray(), " ")));

                                caltatra.DevTools.Tracer.WriteLine("Wrong block: " + caltatra.DevTools.Converter.HEXString.FromByteArray(e.Data.GetRange(0, 4).ToArray(), " ") + ", Expected: 00 00 00 04");
                                GlobalSettings.WrongBlockErrorLogger.LogError(m_TelidInfo.ProductName, caltatra.DevTools.Converter.HEXString.FromByteArray(e.Data.GetRange(0, 4).ToArray(), " "), "00 00 00 04");
                                break;
                            }

                            m_loggingForm.SetStepOKAY_NextRUNNING("TELID_STATE", sSuccess, sRunning);

                            caltatra.DevTools.Tracer.WriteLine("Status block read");

                            m_TelidInfo.SetHfpro_Block4Limits(e.Data);
                            break;
                        }

                    // UHF App Commands

                    case "Search for TELID UHF":
                        {
                            // The connection's protocol type is set to 4 before the UID is
                            // selected from the UHF response.
                            m_RFIDReader.ConnectionSettings.ProtocolType = 4;

                            // e.Data is used without a null check here. If GetSelectedUhfTelid
                            // returns null, the fail counter is incremented and the search keeps
                            // going.
                            caltatra.DevTools.DataStructures.ISO15459.UID_QCMICS uid = GetSelectedUhfTelid(e.Data.ToArray());
                            
                            if (uid != null)
                            {
                                Cmds.SearchFailCounter = 0;
                                TELID_PcVcReadUhf(uid);
                            }
                            else
                            {
                                Cmds.SearchFailCounter++;
                            }
                                
                           
                            break;
                        }
                    case "TELID UHF TRNSF_ReadDownloadRegister":
                        {
                            // The error word is read only when the compare failed and data is
                            // present; it is built big-endian from the first two bytes. For
                            // example, bytes 0x80 0x00 give 0x8000, which passes -2. The value
                            // 0x0000 and every other code pass -3.
                            if (!e.CompareOK && e.Data != null)
                            {
                                switch (e.Data[0] * 256 + e.Data[1])
                                {
                                    //Tagfehler, auf fehler 10180 beim letzten shreiben gehen
                                    case 0x0000:
                                        {
                                            m_RFIDReader.SetModifyCommandPointer(-3);
                                            break;
                                        }
                                    //Reader Timeout, nochmal schreibe-konfiguration
                                    case 0x8000:
                                        {
                                            m_RFIDReader.SetModifyCommandPointer(-2);
                                            break;
                                        }
                                    //bei sonstigen fehlern, auf fehler 10180 beim letzten shreiben gehen
                                    default:
                                        {
                                            m_RFIDReader.SetModifyCommandPointer(-3);
                                            break;
                                        }
                                }
                            }
                            break;
                        }

                    //NFC App Commands

                    case "TELID.nfc Transparent Select":
                        {
                            m_loggingForm.UpdateRunning(this.FindResource("strLF_TELIDnfcFound").ToString());
                            break;
                        }
                    case "Search for TELID.nfc":
                        {
                            // A new decoder is created for every NFC search, so NDEF bytes from an
                            // earlier tag are discarded.
                            m_NfcTlvDecoder = new NfcTlvDecoder(2);

                            // This blocks the handler's thread for 300 ms before the NDEF read is
                            // queued.
                            System.Threading.Thread.Sleep(300);
                            // The first read is queued under the name "TELIDnfc_NDEF Read
                            // PC+PV+SerNo", so its completion lands in the next case. The page
                            // bytes in between are fed to the decoder by the default case below.
                            m_RFIDReader.StartSendingCommands(Cmds.Get_TELIDnfc_StartReadNdef(m_RFIDReader, false, m_NfcTlvDecoder.NextBlockToRead, m_NfcTlvDecoder.StillToRead, "TELIDnfc_NDEF Read PC+PV+SerNo", ReaderID.SupportsNewTransparent));
                            break;
                        }

                    case "TELIDnfc_NDEF Read PC+PV+SerNo":
                        {
                            // Reads continue in chunks as long as the decoder reports remaining
                            // bytes. Each chunk reuses this operation name, so the loop comes back
                            // here until StillToRead reaches 0.
                            if (m_NfcTlvDecoder.StillToRead > 0)
                            {
                                m_RFIDReader.StartSendingCommands(Cmds.Get_TELIDnfc_StartReadNdef(m_RFIDReader, false, m_NfcTlvDecoder.NextBlockToRead, m_NfcTlvDecoder.StillToRead, e.OperationName, ReaderID.SupportsNewTransparent));
                            }
                            else
                            {
                                // Only the records of the first NDEF message are passed on to the
                                // product-code reader.
                                TELID_PcVcReadNfc(m_NfcTlvDecoder.GetNdefRecordsOfFirstNdefMessage());
                            }
                            break;
                        }

                    case "Set TELID EEPROM Address":
                        {
                            m_loggingForm.SetStepOKAY_NextRUNNING("TELID_EEPROM_ADDR_SET", sSuccess, sRunning);

                            break;
                        }
                    case "Write Block: TELID sensor":
                        {
                            m_loggingForm.SetStepOKAY_NextRUNNING("TELID_NEW_SENSOR_PARAMETERS", sSuccess, sRunning);

                            break;
                        }
                    case "TELID read initialization block (iID-L)":
                        {
                            // The initialization bytes are added to the TELID info; the existing
                            // comment shows a sample of them.
                            m_TelidInfo.AddInitBytes(e.Data.ToArray());

                            //e.g. 0x00, 0x23, 0x00, 0x22, 0x00, 0x0E, 0xfe, 0xa0
                            caltatra.DevTools.Tracer.WriteLine("Initialization read");

                            break;
                        }
                    // The case label ends with a space, and the operation name must match it
                    // exactly, trailing space included, or the result falls into the default case.
                    case "TELID read calibration block ":
                        {
                            //e.g. Replay 00 30 00 2F 01 6D 03 20 00 62 00
                            m_TelidInfo.AddCalibrationBytes(e.Data.ToArray());

                            caltatra.DevTools.Tracer.WriteLine("Calibration read");

                            break;
                        }
                    case "DISPOSE":
                        {
                            // Disposes the tracer, so trace calls made after this command depend
                            // on how Tracer handles a disposed state.
                            caltatra.DevTools.Tracer.Dispose();
                            break;
                        }
                    case "current parameters & status read":
                        {
                            TELID_ParametersRead();
                            break;
                        }
                    default:
                        // Operation names with per-word or per-page suffixes cannot be matched by
                        // case labels, so they are matched by prefix here. The two checks are
                        // independent of each other.
                        if (e.OperationName.StartsWith("TELID UHF Write Transfer Block. Word: 0x"))
                        {
                            // Each completed UHF transfer block clears the running text.
                            m_loggingForm.UpdateRunning("");
                        }

                        if (e.OperationName.StartsWith("TELID.nfc Read NDEF Bytes. Page: 0x") && e.Data != null)
                        {
                            // The NFC page bytes are collected by the decoder, which advances
                            // NextBlockToRead and StillToRead for the loop above.
                            m_NfcTlvDecoder.AddReadBytes(e.Data.ToArray());
                        }

                        break;
                }
                } else
                {
                    // Every result other than OPERATION_COMPLETE counts as a failure, whatever the
                    // operation was.
                    cmdFailed = true;
                }

                if (cmdFailed)
                {
                    // The 70 ms pause runs when IsNot700Reader is false, and it blocks the calling
                    // thread.
                    if (!ReaderID.IsNot700Reader)
                    {
                        caltatra.DevTools.Tracer.WriteLine("Waiting 70ms");
                        Thread.Sleep(70);
                    }

                    // The search is aborted only when both limits are passed: more than 40 counted
                    // failures and more than 10 seconds since m_StartSearchTime. For example, 41
                    // failures after 8 seconds keep retrying. The counter is incremented further
                    // down, so this check sees the count from earlier results.
                    if (Cmds.SearchFailCounter > 40)
                    {
                        if ((DateTime.Now - m_StartSearchTime).TotalSeconds > 10)
                        {
                            // The three no-tag results are reported as 36, the same value the
                            // search branches below store in m_LastErrorCode.
                            if(e.Result == (ushort)eStateCmdResult.READER_NO_TRANSPONDER_IN_FIELD || e.Result == (ushort)eStateCmdResult.UHF_NO_TAG_FOUND || e.Result == (ushort)eStateCmdResult.NO_TAG)
                            {
                                e.Result = 36;
                            }

                            m_loggingForm.SetOperationFailed(string.Format(
                                        this.FindResource("strLF_OperationFailedStringFormat").ToString(), e.Result));

                            SetTaskbarProgressBar_None();

                            caltatra.DevTools.Tracer.WriteLine("TELID not found");
                            // The abort cancels the operation and sets m_turnLEDOff so that a
                            // later DATA_NOT_WELLFORMED result turns off antenna and LED. It also
                            // resets the counter, then returns and skips the per-operation
                            // handling.
                            m_RFIDReader.CancelOperation();
                            m_turnLEDOff = true;
                            Cmds.SearchFailCounter = 0;
                            return;
                        }
                    }


                    // These two results stop handling here for every operation name, so they never
                    // update m_LastErrorCode.
                    switch (e.Result)
                    {
                        case (ushort)eStateCmdResult.DATA_NOT_WELLFORMED:
                            m_loggingForm.SetOperationFailed(this.FindResource("strLF_Stopped").ToString());

                            SetTaskbarProgressBar_None();

                            // Antenna and LED are switched off only if an earlier abort or
                            // cancellation set the flag; TurnOffAntennaAndLED clears the flag
                            // again.
                            if (m_turnLEDOff)
                            {
                                this.TurnOffAntennaAndLED();
                            }

                            return;
                        case (ushort)eStateCmdResult.COMMAND_CANCELED:
                            // The message shows m_LastErrorCode from the previous failure, because
                            // this cancellation returns before the assignment below.
                            m_loggingForm.SetOperationFailed(string.Format(
                                        this.FindResource("strLF_OperationFailedStringFormat").ToString(), m_LastErrorCode));

                            SetTaskbarProgressBar_None();

                            m_turnLEDOff = true;
                            return;
                    }

                    // The low byte of this failure is stored for a later COMMAND_CANCELED message.
                    m_LastErrorCode = (byte)e.Result;

                    switch (e.OperationName)
                    {
                        // Failures of LED and display commands are ignored.
                        case "switch LED":
                        case "turn LED off":
                        case "turn LED on":
                        case "Set Display":
                        case "Clear Display":
                            break;
                        case "Search for TELID":
                        case "Search for TELID.nfc":
                            // In scan-on-key mode, a plain NO_TAG is neither counted nor shown,
                            // and NO_TAG_SCAN_TO_RETRY shows the waiting-for-key prompt. Any other
                            // result is counted as a search failure.
                            if ((ReaderID.IsScanOnlyOnKeyEnabled))
                            {
                                switch (e.Result)
                                {
                                    case (ushort)eStateCmdResult.NO_TAG:
                                        break;
                                    case (ushort)eStateCmdResult.NO_TAG_SCAN_TO_RETRY:
                                        m_loggingForm.UpdateRunning(this.FindResource("strLF_WaitingForTriggerKey").ToString());
                                        break;
                                    default:
                                        m_LastErrorCode = 36;
                                        Cmds.SearchFailCounter++;
                                        break;
                                }
                            }
                            else
                            {
                                // Without scan-on-key, every failure is counted. NO_TAG stores 36
                                // quietly, and other results are shown in the running text.
                                if (e.Result == (ushort)eStateCmdResult.NO_TAG)
                                {
                                    m_LastErrorCode = 36;
                                }
                                else
                                {
                                    m_loggingForm.UpdateRunning(
                                        string.Format(this.FindResource("strLF_OperationRunningErrorStringFormat").ToString(),
                                        e.Result));
                                }
                                Cmds.SearchFailCounter++;
                                break;
                            }
                            break;
                        // The UHF search has the same rules as above, but it treats two different
                        // no-tag results as the quiet case.
                        case "Search for TELID UHF":
                            if ((ReaderID.IsScanOnlyOnKeyEnabled))
                            {
                                switch (e.Result)
                                {
                                    case (ushort)eStateCmdResult.READER_NO_TRANSPONDER_IN_FIELD:
                                        break;
                                    case (ushort)eStateCmdResult.UHF_NO_TAG_FOUND:
                                        break;
                                    case (ushort)eStateCmdResult.NO_TAG_SCAN_TO_RETRY:
                                        m_loggingForm.UpdateRunning(this.FindResource("strLF_WaitingForTriggerKey").ToString());
                                        break;
                                    default:
                                        m_LastErrorCode = 36;
                                        Cmds.SearchFailCounter++;
                                        break;
                                }
                            }
                            else
                            {
                                switch (e.Result)
                                {
                                    case (ushort)eStateCmdResult.READER_NO_TRANSPONDER_IN_FIELD:
                                    case (ushort)eStateCmdResult.UHF_NO_TAG_FOUND:
                                        m_LastErrorCode = 36;
                                        break;
                                    default:
                                        m_loggingForm.UpdateRunning(
                                        string.Format(this.FindResource("strLF_OperationRunningErrorStringFormat").ToString(),
                                        e.Result));
                                       break;
                                }
                                Cmds.SearchFailCounter++;
                                break;
                            }
                            break;
                        case "Set TELID EEPROM Address":
                            {
                                // For T341_1024 and T343_1024 a failed address set is ignored; for
                                // every other type the step shows the failure with its result.
                                switch (m_TelidInfo.EnumType)
                                {
                                    case SupportedTELID_Enum.T341_1024:
                                    case SupportedTELID_Enum.T343_1024:
                                        break;
                                    default:
                                        m_loggingForm.SetStepOKAY_NextRUNNING("TELID_EEPROM_ADDR_SET", string.Format(
                                        this.FindResource("strLF_OperationFailedStringFormat").ToString(), e.Result), sRunning);
                                        break;
                                }
                                break;
                            }
                        case "TELID UHF Check data uploaded":

                            // The pointer is moved back by 2 on the sixth consecutive count. For
                            // example, failures 1 to 5 do nothing, and failure 6 passes -2 and
                            // resets the counter to 0.
                            UhfTransferCmds.DataNotUploadedCounter++;
                            if (UhfTransferCmds.DataNotUploadedCounter > 5)
                            {
                                m_RFIDReader.SetModifyCommandPointer(-2);
                                UhfTransferCmds.DataNotUploadedCounter = 0;
                            }
                             
                            break;
                        default:
                            // Any other failed operation shows its result code in the running text
                            // without aborting.
                            m_loggingForm.UpdateRunning(
                                    string.Format(this.FindResource("strLF_OperationRunningErrorStringFormat").ToString(),
                                    e.Result));
                            break;
                    }

                }
            }
            catch (Exception ex)
            {
                // Reporting the failure may itself throw, for example if the workflow window is
                // missing. That inner exception is discarded so the original exception is still
                // traced.
                try
                {
                    m_loggingForm.SetOperationFailed(this.FindResource("strLF_EventHandlerException").ToString());

                    SetTaskbarProgressBar_None();
                }
                catch { }

                caltatra.DevTools.Tracer.WriteLine(ex.ToString());
                caltatra.DevTools.Tracer.WriteLine(ex.StackTrace);
            }
        }

        /// <summary>
        /// Queues the reader's antenna-and-LED-off commands and clears m_turnLEDOff, so the
        /// DATA_NOT_WELLFORMED branch does not switch them off a second time.
        /// </summary>
        private void TurnOffAntennaAndLED()
        {
            var temp = new List<Command>();
            temp.AddRange(Cmds.Get_ReaderTurnOffAntennaAndLED(m_RFIDReader));
            m_RFIDReader.StartSendingCommands(temp);
            m_turnLEDOff = false;
        }

        /// <summary>
        /// Reuses the existing workflow window by clearing it, or creates one owned by this window,
        /// positions it and shows it. Only then is the reader initialized and the given command
        /// list run, so log updates from the command results have a window to write to.
        /// </summary>
        public void DoReaderCheck(List<Command> _cmdList)
        {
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
            }

            InitializeReaderAndCheck(_cmdList);
        }
    }
}
