/*
 * Drives the window's response to tag events and to the user's choice of tag type. A read of the
 * tag's NDEF records fills m_TelidInfo from the serial in the first record. An unsupported serial
 * shows a message and restarts the search; otherwise the workflow log moves on and the antenna is
 * switched off. A later parameter-read event either completes a detect run, rejects a tag that is
 * already logging, or queues reader commands that write the values in m_settings into the tag's
 * parameter block. The write is prepared only when Compare_Enum_Info accepts the detected type
 * against m_UsedTelidSettings.LastUsedTELID, which the combo box handler sets while it swaps the
 * matching settings control into grid_Control.
 */
using GlobalSettings;
using caltatra.DevTools;
using static caltatra.DevTools.DataStructures.NFC.TLV_Blocks.NdefMessageTlv;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using Microsoft.Win32;

using caltatra.DevTools.Communication.InterfaceControl;
using caltatra.DevTools.DataStructures.ISO15459;

using caltatra.DevTools.Converter;

using TELIDProtocol;
using TELIDProtocol.TELIDSensor;
using EldeNex.SensorParameterControls_WPF;
using EldeNex.WorkFlowControl_WPF;
using System.Windows.Threading;
using System.Windows.Shell;
using TELIDProtocol.Communication;
using TELIDProtocol.TELID;
using static TELIDProtocol.SupportedTELIDConstants;
using TELIDProtocol.TELID.Helpers;

namespace EldeNex.TELIDSensorInit_WPF
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        #region Events

        /// <summary>
        /// Handles the NFC read of the tag. The tag counts as supported only when four things hold:
        /// there are one or two records, the first record's payload decoded as ASCII starts with
        /// "UID=", the rest starts with "25SQCMICS", and TelidInfo.InitFromTelidDinSerial yields a
        /// type other than Unknown. Every other outcome, including null records, takes the
        /// unsupported path.
        /// </summary>
        private void TELID_PcVcReadNfc (NDEF_Record[] _NDEFrecords)
        {
            try
            {
                // Stays false unless every check in the nested ifs passes. It is the one switch
                // between the retry path and the success path below.
                bool isTELIDSupported = false;
                // Declared outside the checks so the trace line further down can read the UID
                // text. With null records it stays empty.
                string data = "";
                if (_NDEFrecords != null)
                {
                    // Only the first record is read. A second record is allowed but ignored, and
                    // three or more records fall through as unsupported.
                    if (_NDEFrecords.Length == 1 || _NDEFrecords.Length == 2)
                    {
                        data = ASCII.FromByteArray(_NDEFrecords[0].PayloadBytes);
                        if (data.StartsWith("UID="))
                        {
                            // For example, a payload "UID=25SQCMICS..." leaves "25SQCMICS..." for
                            // the prefix check and the UID_QCMICS constructor.
                            data = data.Replace("UID=",""); //take only the UID
                            if (data.StartsWith("25SQCMICS"))
                            {
                                
                                UID_QCMICS newUid = new UID_QCMICS(data);
                                // m_TelidInfo is replaced here even if the type later turns out to
                                // be Unknown, so the rest of the window sees the newly parsed tag.
                                m_TelidInfo = TelidInfo.InitFromTelidDinSerial(newUid);
                                if (m_TelidInfo.EnumType != SupportedTELID_Enum.Unknown)
                                {
                                    isTELIDSupported = true;
                                }
                            }
                        }
                    }
                }

                if (!isTELIDSupported)
                {
                    // Dispatcher.Invoke runs the message box on the UI thread and blocks this
                    // handler until the user closes it. The renewed search below therefore starts
                    // only after the dialog is dismissed.
                    this.Dispatcher.Invoke(() =>
                    {
                        MessageBox.Show(this, FindResource("strMessageBox_TelidNotSupported").ToString(), "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    });

                    // The fail counter is raised before the search commands are queued, and the
                    // method then returns so none of the success steps run.
                    Cmds.SearchFailCounter++;
                    m_RFIDReader.StartSendingCommands(Cmds.Get_TELID_Search(m_RFIDReader));
                    return;
                }

                // Both helper checks below end the handler early when they return true.
                if (GetIsUnknownTELID())
                {
                    return;
                }

                // Marks the search step done with the serial text and starts the next step as
                // running, before the product check.
                m_loggingForm.SetStepOKAY_NextRUNNING("TELID_SEARCH", String.Format(FindResource("strLF_TELIDUIDFoundStringFormat").ToString(), m_TelidInfo.SerialNumberString), sRunning);


                // Traces the first three characters of the UID text. This line is reached only
                // when the text starts with the nine-character prefix, so indexing up to 2 stays
                // in range.
                Tracer.WriteLine($"PG: {data[0]}, PC: {data[1]}, VC: {data[2]}");


                if (GetIsWrongProductSelected())
                {
                    return;
                }

                // The antenna is switched off only after both the serial check and the product
                // check have passed.
                TurnOffAntennaAndLED();

                // Closes the product-info step and marks the following step as running. The
                // parameter write itself is built in TELID_ParametersRead.
                m_loggingForm.SetStepOKAY_NextRUNNING("TELID_PRODUCT_INFO", FindResource("strLF_TELIDNotSupported").ToString(), sRunning);


                // Clears the taskbar progress indicator at the end of a successful read.
                SetTaskbarProgressBar_None();


            }
            catch (Exception ex)

            {

                // Reporting the failure to the log is itself guarded, so a second exception cannot
                // stop the taskbar reset and trace output that follow.
                try
                {
                    m_loggingForm.SetOperationFailed(FindResource("strLF_EventHandlerException").ToString());
                }
                catch { }
                SetTaskbarProgressBar_None();

                // Both the full exception text and the stack trace go to the tracer.
                Tracer.WriteLine(ex.ToString());
                Tracer.WriteLine(ex.StackTrace);

            }

        }

        /// <summary>
        /// Chooses one of three outcomes from the current state: finish a detect run, refuse a tag
        /// that is already logging, or build and send the command list that writes m_settings into
        /// the tag. Apart from the paths that throw into the catch below, every path ends by
        /// handing the reader a list whose last command is "Completed". The two later branches
        /// dereference m_TelidInfo, so it must have been filled by an earlier read.
        /// </summary>
        private void TELID_ParametersRead () {

            try
            {
                // In detect mode nothing is written. The settings control is built from the tag
                // info, and the flag is cleared so the next read takes the write path. The reader
                // is then given only "Completed".
                if (m_detectPressed)
                {
                    InitializeSensorControl(m_TelidInfo);
                    m_detectPressed = false;
                    m_RFIDReader.StartSendingCommands(new List<Command>() { new Command("Completed") });
                    Tracer.WriteLine("Detect completed!");
                }
                else if (m_TelidInfo.IsLogging)
                {
                    // A tag whose info reports IsLogging is not reprogrammed. The failure is
                    // logged and shown, and the command sequence is closed with "Completed".
                    string errorMsg = this.FindResource("strLF_TelidStatusRunning").ToString();
                    m_loggingForm.SetOperationFailed(errorMsg);
                    ShowErrorMessageBox(errorMsg);
                    m_RFIDReader.StartSendingCommands(new List<Command>() { new Command("Completed") });
                }
                else
                {
                    // Starts empty. If the technology matches none of the cases, or
                    // Compare_Enum_Info rejects the selection, the list ends up holding only the
                    // "Completed" command added after the switch.
                    List<Command> listCmds = new List<Command>();

                    #region Write Parameters
                    //write parameters
                    switch (m_TelidInfo.TelidTechno)
                    {
                        // First-generation HF tags: the parameters come from the general block 0
                        // object and are written back as block 0 through Get_TELID64_WriteBlock.
                        case TelidTechnologyType.Hf001_v1:
                            // The write is prepared only when Compare_Enum_Info accepts the
                            // detected type against the type picked in the combo box. Otherwise
                            // this case adds no commands.
                            if (SupportedTELIDFunctions.Compare_Enum_Info(m_TelidInfo.EnumType, m_UsedTelidSettings.LastUsedTELID))
                            {

                                // sp holds the parameter object returned from m_TelidInfo.
                                // SetNewParameters is called on it, and its ToArray() supplies the
                                // bytes that are written.
                                ITELID_Parameters sp = m_TelidInfo.Hfv1_Block0General.SensorParameters;
                                #region Set Parameters
                                // Each case casts sp to the parameter class for that type using
                                // as. If the object belongs to another class, the cast yields null
                                // and the call throws, which the outer catch reports. Types not
                                // listed leave sp unchanged, so its current content is written.
                                switch (m_TelidInfo.EnumType)
                                {
                                    // These four types share one parameter class. It takes the
                                    // sample time as hours, minutes and seconds plus the
                                    // temperature limits, with max passed before min.
                                    case SupportedTELID_Enum.T311:
                                    case SupportedTELID_Enum.T311_ac:
                                    case SupportedTELID_Enum.T311_ext:
                                    case SupportedTELID_Enum.Tempin:
                                        (sp as TELID311_Parameters).SetNewParameters(m_settings.SampleTimeHours, m_settings.SampleTimeMinutes, m_settings.SampleTimeSeconds, m_settings.TempLimitMax, m_settings.TempLimitMin);
                                        break;
                                    case SupportedTELID_Enum.T311_ace:
                                        (sp as TELID311_pt1000_Parameters).SetNewParameters(m_settings.SampleTimeHours, m_settings.SampleTimeMinutes, m_settings.SampleTimeSeconds, m_settings.TempLimitMax, m_settings.TempLimitMin);
                                        break;
                                    case SupportedTELID_Enum.T314_ac:
                                        (sp as TELID310ac_Parameters).SetNewParameters(m_settings.SampleTimeHours, m_settings.SampleTimeMinutes, m_settings.SampleTimeSeconds, m_settings.TempLimitMax, m_settings.TempLimitMin);
                                        break;

                                    case SupportedTELID_Enum.T311_ac2:
                                    case SupportedTELID_Enum.T314_ac2:
                                        (sp as TELID310ac2_Parameters).SetNewParameters(m_settings.SampleTimeHours, m_settings.SampleTimeMinutes, m_settings.SampleTimeSeconds, m_settings.TempLimitMax, m_settings.TempLimitMin);
                                        break;
                                    // The 341 and 343 variants take only the sample time, with no
                                    // limit values.
                                    case SupportedTELID_Enum.T341_256:
                                    case SupportedTELID_Enum.T341_512:
                                    case SupportedTELID_Enum.T341_1024:

                                        (sp as TELID341_Parameters).SetNewParameters(m_settings.SampleTimeHours, m_settings.SampleTimeMinutes, m_settings.SampleTimeSeconds);

                                        break;

                                    case SupportedTELID_Enum.T343:
                                    case SupportedTELID_Enum.T343_1024:
                                        (sp as TELID343_Parameters).SetNewParameters(m_settings.SampleTimeHours, m_settings.SampleTimeMinutes, m_settings.SampleTimeSeconds);

                                        break;
                                }
                                #endregion

                                // The antenna-off commands come first, then a WAIT command with
                                // FixedWaitTime(100), and only then the block write.
                                listCmds.AddRange(Cmds.Get_ReaderTurnOffAntenna(m_RFIDReader));
                                listCmds.Add(new Command("WAIT", new caltatra.DevTools.Communication.InterfaceControl.CommandInfo.FixedWaitTime(100)));
                                // Block 0 receives the bytes from sp.ToArray().
                                listCmds.AddRange(Cmds.Get_TELID64_WriteBlock(m_RFIDReader, 0, sp.ToArray(), "Write Block: TELID sensor", false));
                            }
                            
                            break;

                        // Second-generation HF and UHF tags share one path. Parameters come from
                        // the block 6 sensor object and are written as block 2 through
                        // Get_TELID128_WriteBlock, which also receives m_TelidInfo.
                        case TelidTechnologyType.Hf001_v2:
                        case TelidTechnologyType.Uhf:
                            if (SupportedTELIDFunctions.Compare_Enum_Info(m_TelidInfo.EnumType, m_UsedTelidSettings.LastUsedTELID))
                            {

                                ITELID_Parameters sp = m_TelidInfo.Hfv2_Block6Sensor;
                                #region Set Parameters
                                switch (m_TelidInfo.EnumType)
                                {
                                    // Before the parameters are set, requested features are
                                    // checked against the block 5 status flags. A missing feature
                                    // logs and shows the same error, sends "Completed" and returns
                                    // without writing anything. For these two types, an enabled
                                    // min or max temperature limit requires
                                    // Feature_IsLimitsCheckSupported.
                                    case SupportedTELID_Enum.T312:
                                    case SupportedTELID_Enum.T511:
                                        if (m_settings.TempLimitMaxEnabled || m_settings.TempLimitMinEnabled)
                                        {
                                            if (!m_TelidInfo.Hfv2_Block5Status.Feature_IsLimitsCheckSupported)
                                            {
                                                string err = this.FindResource("strLF_FeatureNotSupported").ToString();
                                                m_loggingForm.SetOperationFailed(err);
                                                ShowErrorMessageBox(err);
                                                m_RFIDReader.StartSendingCommands(new List<Command>() { new Command("Completed") });
                                                return;
                                            }
                                        }
                                        // Any non-zero hours or seconds part requires
                                        // Feature_IsSecondsSampleTimeSupported. For example, 0 h
                                        // 15 min 0 s passes without the check, while 1 h 0 min 0 s
                                        // and 0 h 0 min 30 s both need the flag.
                                        if (m_settings.SampleTimeHours != 0 || m_settings.SampleTimeSeconds != 0)
                                        {
                                            if (!m_TelidInfo.Hfv2_Block5Status.Feature_IsSecondsSampleTimeSupported)
                                            {
                                                string err = this.FindResource("strLF_FeatureNotSupported").ToString();
                                                m_loggingForm.SetOperationFailed(err);
                                                ShowErrorMessageBox(err);
                                                m_RFIDReader.StartSendingCommands(new List<Command>() { new Command("Completed") });
                                                return;
                                            }
                                        }
                                        (sp as TELID312_Parameters).SetNewParameters(m_settings.SampleTimeHours, m_settings.SampleTimeMinutes, m_settings.SampleTimeSeconds, m_settings.TempLimitMin, m_settings.TempLimitMinEnabled, m_settings.TempLimitMax, m_settings.TempLimitMaxEnabled, m_settings.CompressModeBand);
                                        break;
                                    // These three types share the TELID322 parameter class. It is
                                    // set from sample rate, range, bandwidth, threshold, event and
                                    // repetition settings rather than from a sample time.
                                    case SupportedTELID_Enum.T382_LT:
                                    case SupportedTELID_Enum.T521:
                                    case SupportedTELID_Enum.T_BAST:
                                        (sp as TELID322_Parameters).SetNewParameters(m_settings.SampleRate, m_settings.Range, m_settings.Bandwith, m_settings.Threshold, m_settings.TimeOverBound, m_settings.EventType, m_settings.Presamples, m_settings.RepetitionTime);
                                        break;
                                    // Takes three delay pairs of hours and minutes alongside rate,
                                    // range and bandwidth.
                                    case SupportedTELID_Enum.T322_BE:
                                        (sp as TELID322_BE_Parameters).SetNewParameters(m_settings.SampleRate, m_settings.Range, m_settings.Bandwith, m_settings.Delay1Hours, m_settings.Delay1Min, m_settings.Delay2Hours, m_settings.Delay2Min, m_settings.Delay3Hours, m_settings.Delay3Min);
                                        break;
                                    // Uses the same gating as the 312 case, but the limit check is
                                    // triggered by the humidity limits. TempEnable is passed
                                    // through as set.
                                    case SupportedTELID_Enum.T332:
                                        if (m_settings.HumidLimitMaxEnabled || m_settings.HumidLimitMinEnabled)
                                        {
                                            if (!m_TelidInfo.Hfv2_Block5Status.Feature_IsLimitsCheckSupported)
                                            {
                                                string err = this.FindResource("strLF_FeatureNotSupported").ToString();
                                                m_loggingForm.SetOperationFailed(err);
                                                ShowErrorMessageBox(err);
                                                m_RFIDReader.StartSendingCommands(new List<Command>() { new Command("Completed") });
                                                return;
                                            }
                                        }
                                        if (m_settings.SampleTimeHours != 0 || m_settings.SampleTimeSeconds != 0)
                                        {
                                            if (!m_TelidInfo.Hfv2_Block5Status.Feature_IsSecondsSampleTimeSupported)
                                            {
                                                string err = this.FindResource("strLF_FeatureNotSupported").ToString();
                                                m_loggingForm.SetOperationFailed(err);
                                                ShowErrorMessageBox(err);
                                                m_RFIDReader.StartSendingCommands(new List<Command>() { new Command("Completed") });
                                                return;
                                            }
                                        }
                                        (sp as TELID332_Parameters).SetNewParameters(m_settings.SampleTimeHours, m_settings.SampleTimeMinutes, m_settings.SampleTimeSeconds, m_settings.TempEnable, m_settings.HumidLimitMin, m_settings.HumidLimitMinEnabled, m_settings.HumidLimitMax, m_settings.HumidLimitMaxEnabled, m_settings.CompressModeBand);

                                        break;
                                    // Takes only the minutes part of the sample time; the hours
                                    // and seconds in the settings are not used.
                                    case SupportedTELID_Enum.T342:

                                        (sp as TELID342_Parameters).SetNewParameters(m_settings.SampleTimeMinutes);

                                        break;

                                    // T343_HTK has three gates. Pressure limits require
                                    // limit-check support. A total sample time under 60 seconds
                                    // requires Feature_IsSecondsSampleTimeSupported. The time must
                                    // also not be below the minimum that TELID343_02_Parameters
                                    // reports for this tag's PcPvText.
                                    case SupportedTELID_Enum.T343_HTK:

                                        if (m_settings.PressLimitMaxEnabled || m_settings.PressLimitMinEnabled)
                                        {
                                            if (!m_TelidInfo.Hfv2_Block5Status.Feature_IsLimitsCheckSupported)
                                            {
                                                string err = this.FindResource("strLF_FeatureNotSupported").ToString();
                                                m_loggingForm.SetOperationFailed(err);
                                                ShowErrorMessageBox(err);
                                                m_RFIDReader.StartSendingCommands(new List<Command>() { new Command("Completed") });
                                                return;
                                            }
                                        }
                                        // Unlike the other cases, the whole duration is compared
                                        // here. For example, 0 h 0 min 45 s gives 45 and needs the
                                        // seconds flag, while 0 h 1 min 30 s gives 90 and does
                                        // not, even though its seconds part is non-zero.
                                        TimeSpan sampleTs = new TimeSpan(m_settings.SampleTimeHours, m_settings.SampleTimeMinutes, m_settings.SampleTimeSeconds);
                                        if (sampleTs.TotalSeconds < 60)
                                        {
                                            if (!m_TelidInfo.Hfv2_Block5Status.Feature_IsSecondsSampleTimeSupported)
                                            {
                                                string err = this.FindResource("strLF_FeatureNotSupported").ToString();
                                                m_loggingForm.SetOperationFailed(err);
                                                ShowErrorMessageBox(err);
                                                m_RFIDReader.StartSendingCommands(new List<Command>() { new Command("Completed") });
                                                return;
                                            }
                                        }
                                        // A duration below the minimum is handled on the UI
                                        // thread. The error is logged, and the taskbar shows a
                                        // full, paused bar while the message box is open. The
                                        // progress state is cleared once the box closes.
                                        if (sampleTs.TotalSeconds < TELID343_02_Parameters.GetMinAllowedSampleTime_Seconds(m_TelidInfo.PcPvText))
                                        {
                                            m_loggingForm.SetOperationFailed(this.FindResource("strLF_FeatureNotSupported").ToString());
                                            this.Dispatcher.Invoke(() =>
                                            {
                                                taskBarItemInfo.ProgressValue = 1;
                                                if (taskBarItemInfo.ProgressState != TaskbarItemProgressState.Paused)
                                                {
                                                    taskBarItemInfo.ProgressState = TaskbarItemProgressState.Paused;
                                                }
                                                MessageBox.Show(this, FindResource("strMessageBox_SampleTimeNotSupported").ToString(), FindResource("strMessageBox_ErrorParameters").ToString());
                                                if (taskBarItemInfo.ProgressState != TaskbarItemProgressState.None)
                                                {
                                                    taskBarItemInfo.ProgressState = TaskbarItemProgressState.None;
                                                }
                                                // The control in grid_Control.Children[0] is set
                                                // back to the minimum allowed sample time. If the
                                                // first child is not a TELID343_02Control, the cast
                                                // throws and the exception is ignored.
                                                try
                                                {
                                                    ((TELID343_02Control)grid_Control.Children[0]).SampleTime = TimeSpan.FromSeconds(TELID343_02_Parameters.GetMinAllowedSampleTime_Seconds(m_TelidInfo.PcPvText));
                                                }
                                                catch { }


                                            });
                                            // Runs after Dispatcher.Invoke returns, that is, after
                                            // the message box closes. The sequence ends with
                                            // "Completed" and no parameters are written.
                                            m_RFIDReader.StartSendingCommands(new List<Command>() { new Command("Completed") });
                                            return;
                                        }
                                        (sp as TELID343_02_Parameters).SetNewParameters(m_settings.SampleTimeHours, m_settings.SampleTimeMinutes, m_settings.SampleTimeSeconds, m_settings.PressLimitMin, m_settings.PressLimitMinEnabled, m_settings.PressLimitMax, m_settings.PressLimitMaxEnabled, m_settings.CompressModeBand);

                                        break;

                                    // Minutes only, as in the T342 case.
                                    case SupportedTELID_Enum.T352:

                                        (sp as TELID352_Parameters).SetNewParameters(m_settings.SampleTimeMinutes);

                                        break;

                                    // Takes the temperature limits with their enable flags, the
                                    // compress band, and TempEnable as the last argument.
                                    case SupportedTELID_Enum.T354:

                                        (sp as TELID354_Parameters).SetNewParameters(m_settings.SampleTimeHours, m_settings.SampleTimeMinutes, m_settings.SampleTimeSeconds, m_settings.TempLimitMin, m_settings.TempLimitMinEnabled, m_settings.TempLimitMax, m_settings.TempLimitMaxEnabled, m_settings.CompressModeBand, m_settings.TempEnable);

                                        break;

                                    // Takes its own threshold value together with the minutes part
                                    // of the sample time.
                                    case SupportedTELID_Enum.T371use:

                                        (sp as TELID371use_Parameters).SetNewParameters(m_settings.Threshold_371, m_settings.SampleTimeMinutes);

                                        break;

                                    // Only the hours-or-seconds check applies here. There is no
                                    // limit check before rate, range, bandwidth and the sample
                                    // time are set.
                                    case SupportedTELID_Enum.T382_TT:

                                        if (m_settings.SampleTimeHours != 0 || m_settings.SampleTimeSeconds != 0)
                                        {
                                            if (!m_TelidInfo.Hfv2_Block5Status.Feature_IsSecondsSampleTimeSupported)
                                            {
                                                string err = this.FindResource("strLF_FeatureNotSupported").ToString();
                                                m_loggingForm.SetOperationFailed(err);
                                                ShowErrorMessageBox(err);
                                                m_RFIDReader.StartSendingCommands(new List<Command>() { new Command("Completed") });
                                                return;
                                            }
                                        }
                                        (sp as TELID382_Parameters).SetNewParameters(m_settings.SampleRate, m_settings.Range, m_settings.Bandwith, m_settings.SampleTimeHours, m_settings.SampleTimeMinutes, m_settings.SampleTimeSeconds);
                                        break;

                                   // Sample time only; no feature flags are checked for this type.
                                   case SupportedTELID_Enum.T382i:

                                        (sp as TELID382i_Parameters).SetNewParameters(m_settings.SampleTimeHours, m_settings.SampleTimeMinutes, m_settings.SampleTimeSeconds);
                                        break;
                                }
                                #endregion

                                // Uses the same antenna-off and WAIT sequence as the block 0 path,
                                // then writes block 2 from sp.
                                listCmds.AddRange(Cmds.Get_ReaderTurnOffAntenna(m_RFIDReader));
                                listCmds.Add(new Command("WAIT", new caltatra.DevTools.Communication.InterfaceControl.CommandInfo.FixedWaitTime(100)));
                                listCmds.AddRange(Cmds.Get_TELID128_WriteBlock(m_RFIDReader, m_TelidInfo, 2, sp.ToArray(), "Write Block: TELID sensor", false, true));
                            }
                            break;


                        // Pro and eco HF tags are updated through Hfpro_Block2Sensor directly.
                        // There is no cast, and none of the antenna-off and WAIT commands that the
                        // other technologies queue.
                        case TelidTechnologyType.HfPro:
                            if (SupportedTELIDFunctions.Compare_Enum_Info(m_TelidInfo.EnumType, m_UsedTelidSettings.LastUsedTELID))
                            {
                                switch (m_TelidInfo.EnumType)
                                {
                                    // Temperature types pass the temperature limits with their
                                    // enable flags, then three literal values, then the
                                    // temperature and pressure units from m_UnitSettings.
                                    case SupportedTELID_Enum.T311pro:
                                    case SupportedTELID_Enum.T311eco:
                                    case SupportedTELID_Enum.T314eco:
                                    case SupportedTELID_Enum.T311pro_ac:
                                    case SupportedTELID_Enum.T311eco_ac:
                                    case SupportedTELID_Enum.T314eco_ac:
                                        m_TelidInfo.Hfpro_Block2Sensor.SetNewParameters(m_settings.SampleTimeHours, m_settings.SampleTimeMinutes, m_settings.SampleTimeSeconds, m_settings.TempLimitMin, m_settings.TempLimitMinEnabled, m_settings.TempLimitMax, m_settings.TempLimitMaxEnabled, m_settings.CompressModeBand, 1, 0, 0, m_UnitSettings.TemperatureUnit, m_UnitSettings.PressureUnit);
                                        break;

                                    // The pressure type passes the pressure limits cast to short
                                    // and a different set of the three literal values. No feature
                                    // flags are checked here.
                                    case SupportedTELID_Enum.T343eco:
                                        m_TelidInfo.Hfpro_Block2Sensor.SetNewParameters(m_settings.SampleTimeHours, m_settings.SampleTimeMinutes, m_settings.SampleTimeSeconds, (short)m_settings.PressLimitMin, m_settings.PressLimitMinEnabled, (short)m_settings.PressLimitMax, m_settings.PressLimitMaxEnabled, m_settings.CompressModeBand, 0, 1, 0, m_UnitSettings.TemperatureUnit, m_UnitSettings.PressureUnit);
                                        break;
                                    // Any other HfPro type throws NotSupportedException. The outer
                                    // catch turns this into a logged failure, and no commands are
                                    // sent.
                                    default:
                                        throw new NotSupportedException();
                                }
                                // Block 2 is written with the bytes of the updated
                                // Hfpro_Block2Sensor.
                                listCmds.AddRange(Cmds.Get_TELID128_WriteBlock(m_RFIDReader, m_TelidInfo, 2, m_TelidInfo.Hfpro_Block2Sensor.ToArray(), "Write Block: TELID sensor", false, true));
                            }
                            break;
                    }
                    #endregion

                    // In this branch "Completed" is appended last, so the reader gets a closing
                    // command even when no write was queued.
                    listCmds.Add(new Command("Completed"));
                    //add new step on log file
                    m_loggingForm.AddControl("TELID_NEW_SENSOR_PARAMETERS", FindResource("strLF_WriteSensorParameters").ToString(), WorkFlowControl.OperationStates.RUNNING, sRunning);

                    // The running log step for the new parameters is added just before the list is
                    // sent. It is added even when the list holds only "Completed".
                    m_RFIDReader.StartSendingCommands(listCmds);
                }
            }
            catch (Exception ex)
            {
                // Uses the same failure handling as the NFC read handler: a guarded log update, a
                // taskbar reset, then trace output.
                try
                {
                    m_loggingForm.SetOperationFailed(FindResource("strLF_EventHandlerException").ToString());
                }
                catch { }
                SetTaskbarProgressBar_None();

                Tracer.WriteLine(ex.ToString());
                Tracer.WriteLine(ex.StackTrace);

            }

        }

        /// <summary>
        /// Turns the Tag of the selected combo box item into a SupportedTELID_Enum and stores it as
        /// LastUsedTELID. It then replaces the settings control shown in grid_Control with one that
        /// matches that type; several types share one control class, as the grouped cases show.
        /// </summary>
        private void ComboBox_TELIDSelection_SelectionChanged (object sender, SelectionChangedEventArgs e)
        {
            // Remains Unknown if the selected item is not a ComboBoxItem, has no Tag, or has a Tag
            // that cannot be cast. The catch swallows a failed cast.
            SupportedTELID_Enum tag = SupportedTELID_Enum.Unknown;
            try
            {
                if ((sender as ComboBox).SelectedItem is ComboBoxItem)
                {
                    if (((sender as ComboBox).SelectedItem as ComboBoxItem).Tag != null)
                    {
                        tag = (SupportedTELID_Enum)((sender as ComboBox).SelectedItem as ComboBoxItem).Tag;
                    }
                }
            }
            catch { }

            // Stored before the control switch. TELID_ParametersRead compares the detected tag
            // with this value to decide whether to write.
            m_UsedTelidSettings.LastUsedTELID = tag;



            // Unknown, and any type without a case, leave m_sensorControl as it was. A control
            // from an earlier selection therefore stays and is initialized again below with the
            // new value.
            switch (m_UsedTelidSettings.LastUsedTELID)
            {
                case SupportedTELID_Enum.T311:
                case SupportedTELID_Enum.T311_ext:
                case SupportedTELID_Enum.T311_ace:
                case SupportedTELID_Enum.Tempin:
                case SupportedTELID_Enum.T311_ac:
                    m_sensorControl = new TELID311Control();
                    break;
                case SupportedTELID_Enum.T312:
                    m_sensorControl = new TELID312Control();
                    break;
                case SupportedTELID_Enum.T314_ac:
                case SupportedTELID_Enum.T311_ac2:
                case SupportedTELID_Enum.T314_ac2:
                    m_sensorControl = new TELID314Control();
                    break;
                case SupportedTELID_Enum.T382_LT:
                    m_sensorControl = new TELID322LTControl();
                    break;
                case SupportedTELID_Enum.T322_BE:
                    m_sensorControl = new TELID322beControl();
                    break;
                case SupportedTELID_Enum.T332:
                    m_sensorControl = new TELID332Control();
                    break;
                case SupportedTELID_Enum.T341_256:
                case SupportedTELID_Enum.T341_512:
                case SupportedTELID_Enum.T341_1024:
                    m_sensorControl = new TELID341Control();
                    break;
                case SupportedTELID_Enum.T342:
                    m_sensorControl = new TELID342Control();
                    break;
                case SupportedTELID_Enum.T343:
                case SupportedTELID_Enum.T343_1024:
                    m_sensorControl = new TELID343Control();
                    break;
                case SupportedTELID_Enum.T343_HTK:
                    m_sensorControl = new TELID343_02Control();
                    break;
                case SupportedTELID_Enum.T352:
                    m_sensorControl = new TELID352Control();
                    break;
                case SupportedTELID_Enum.T354:
                    m_sensorControl = new TELID354Control();
                    break;
                case SupportedTELID_Enum.T371use:
                    m_sensorControl = new TELID371useControl();
                    break;
                case SupportedTELID_Enum.T382_TT:
                    m_sensorControl = new TELID382TTControl();
                    break;
                case SupportedTELID_Enum.T382i:
                    m_sensorControl = new TELID382iControl();
                    break;
                case SupportedTELID_Enum.T311pro:
                    m_sensorControl = new TELID310proControl();
                    break;

                case SupportedTELID_Enum.T311eco:
                case SupportedTELID_Enum.T314eco:
                    m_sensorControl = new TELID310ecoControl();
                    break;
                case SupportedTELID_Enum.T311pro_ac:
                    m_sensorControl = new TELID310acproControl();
                    break;
                case SupportedTELID_Enum.T311eco_ac:
                case SupportedTELID_Enum.T314eco_ac:
                    m_sensorControl = new TELID310acecoControl();
                    break;
                case SupportedTELID_Enum.T343eco:
                    m_sensorControl = new TELID343proControl();
                    break;

                case SupportedTELID_Enum.T511:
                    m_sensorControl = new TELID511Control();
                    break;

                case SupportedTELID_Enum.T521:
                    m_sensorControl = new TELID521Control();
                    break;
                case SupportedTELID_Enum.T_BAST:
                    m_sensorControl = new TELIDBastControl();
                    break;

                // These NFC types all use the shared TELID3xxnfcControl.
                case SupportedTELID_Enum.T312nfc:
                case SupportedTELID_Enum.T312nfc_3T:
                case SupportedTELID_Enum.T332nfc:
                case SupportedTELID_Enum.T315mini_p:
                case SupportedTELID_Enum.T392nfc:
                case SupportedTELID_Enum.T391_l_nfc:
                    m_sensorControl = new TELID3xxnfcControl();
                    break;

            }
            // The control's settings are initialized for the selected type before the control is
            // shown.
            if (m_sensorControl != null)
            {
                InitializeSensorControlSettings(m_UsedTelidSettings.LastUsedTELID, m_sensorControl);
                // Clearing first leaves exactly one child in the grid, which the T343_HTK path in
                // TELID_ParametersRead relies on when it reads Children[0].
                grid_Control.Children.Clear();
                grid_Control.Children.Add(m_sensorControl);
            }

            // The combo box index is saved in m_settings alongside the enum value.
            m_settings.SelectedTELID = ((ComboBox)sender).SelectedIndex;

        }




        #endregion
    }
}
