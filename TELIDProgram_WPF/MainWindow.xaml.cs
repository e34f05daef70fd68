/*
 * Handles events from the RFID reader during a TELID programming run. The sensor-read handler
 * turns the raw sensor bytes into a typed parameter object through GetSensorParametersHfv2. It
 * rejects settings whose compression span or limit flags don't fit the selected modes, then adds
 * the sensor text to the log strings. The program-check handler compares the status read back from
 * the tag with m_programBytesToCompare, using a different rule for each technology, and then
 * either advances the logging form and progress bar or fails the run and queues a restart command.
 * A pre-execute hook rewrites the search command in place so repeated searches cycle through a
 * fixed set of probes, and the reader-state handler reports port and disconnect problems. The
 * handlers share m_TelidInfo, m_settings, m_loggingForm and m_RFIDReader, and each event handler
 * wraps its body in a catch that traces the exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using caltatra.DevTools.Communication.InterfaceControl;
using CommandInfo = caltatra.DevTools.Communication.InterfaceControl.CommandInfo;
using caltatra.DevTools.Communication.Protocols.iIDv4;
using caltatra.DevTools.Converter;
using caltatra.DevTools.DataStructures.NFC.TLV_Blocks;
using System.Diagnostics;
using System.Windows.Shell;
using TELIDProtocol;
using TELIDProtocol.Communication;
using TELIDProtocol.TELID;
using TELIDProtocol.TELIDSensor;
using EldeNex.WorkFlowControl_WPF;
using GlobalSettings;
using System.Windows.Threading;
using System.Windows.Markup;
using System.Windows.Interop;
using Xceed.Wpf.Toolkit;
using System.Windows.Media.Effects;
using TELIDProtocol.TELID.MemMapNfc;
using TELIDProtocol.TELID.MemMapPRO;
using caltatra.DevTools.DataStructures.NFC;
using System.Net.NetworkInformation;
using caltatra.DevTools;

namespace EldeNex.TELIDProgram_WPF
{
    /// <summary>
    /// Interaktionslogik für MainWindow.xaml
    /// </summary>
    /// 
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Handles the sensor block read from the tag. For Hf001_v2 and Uhf tags it parses _sensor
        /// into a parameter object and checks it against the compressed and out-of-limits modes,
        /// and on a mismatch it fails the run and returns before anything reaches the log strings.
        /// Otherwise it appends the sensor title and values for logging. Any exception ends in the
        /// outer catch, which fails the step, flags the taskbar and turns off the antenna and LED.
        /// This includes the ArgumentException from GetSensorParametersHfv2 for a type it does not
        /// map.
        /// </summary>
        private void TELID_SensorConfiguredRead(byte[] _sensor)
        {
            Tracer.WriteLine("SensorRead EventHandler");
            try
            {

                // Display sensor parameters, if element available
                //
                // 2021-04-20
                // Had to change limits checking here, 
                // because older FW versions (Eg. TELID312MA v1.6) do not enable 
                // limit checking at every power on, even when those are setup and activated!
                // (therefore the EvCheckEnabled_before_start flag showed wrong and forced user to take an action)
                //
                // now: go back to the old checking the current settings vs sensor status (limits enabled or not)
                //

                ITELID_Parameters p_sens = null;

                // Hf001_v1, Nfc, HfPro and UNKNOWN tags are neither parsed nor checked here, so
                // p_sens stays null for them.
                switch (m_TelidInfo.TelidTechno)
                {
                    case TelidTechnologyType.Hf001_v1:
                        {
                            break;
                        }
                    case TelidTechnologyType.Hf001_v2:
                    case TelidTechnologyType.Uhf:
                        {
                            // Parsing happens before the type switch below, so p_sens is set for
                            // every Hf001_v2 or Uhf tag that the parser maps, including types that
                            // get no limits check.
                            p_sens = GetSensorParametersHfv2( m_TelidInfo, _sensor );

                            // now check limits enabled:
                            bool b_limitsError = false;
                            // Only T312, T511, T382_LT, T332 and T343_HTK are checked. T354,
                            // T382_TT, T_BAST and any type not listed leave b_limitsError false
                            // and go straight on to logging.
                            switch (m_TelidInfo.EnumType)
                            {
                                case SupportedTELIDConstants.SupportedTELID_Enum.T322_BE:
                                case SupportedTELIDConstants.SupportedTELID_Enum.T521:
                                    // This exception is caught by the outer catch, so for these
                                    // two types every sensor read ends in the generic
                                    // event-handler failure and never reaches a limits check.
                                    throw new NotImplementedException("WHAT !? No idea what this byte on Block 6 might mean, not defined in MemMap !?");
                                case SupportedTELIDConstants.SupportedTELID_Enum.T312:
                                case SupportedTELIDConstants.SupportedTELID_Enum.T511:
                                case SupportedTELIDConstants.SupportedTELID_Enum.T382_LT:
                                    {
                                        // The span comes from m_TelidInfo, while the limit flags
                                        // below come from the freshly parsed p_sens.
                                        if (m_settings.CompressedMode)
                                        {
                                            // For this group the span must lie within 0 to 200
                                            // inclusive: a span of 150 passes, while 201 or -1
                                            // sets the error.
                                            if (m_TelidInfo.CompressSpan < 0 || m_TelidInfo.CompressSpan > 200)
                                            {
                                                b_limitsError = true;
                                            }
                                        }
                                        if (m_settings.OutOfLimitsMode)
                                        {
                                            // If p_sens is not a TELID312_Parameters, the cast
                                            // yields null and the flag test is skipped, so no
                                            // limits error is raised from it.
                                            TELID312_Parameters sensorParams = p_sens as TELID312_Parameters;
                                            // Out-of-limits mode needs at least one limit enabled;
                                            // only the case where both the max and the min limit
                                            // are off counts as an error.
                                            if (sensorParams != null && !sensorParams.LimitMaxEnabled && !sensorParams.LimitMinEnabled)
                                            {
                                                b_limitsError = true;
                                            }
                                        }
                                        break;
                                    }
                                case SupportedTELIDConstants.SupportedTELID_Enum.T332:
                                    {
                                        if (m_settings.CompressedMode)
                                        {
                                            // T332 allows a narrower span, 0 to 80 inclusive, so
                                            // 81 already sets the error.
                                            if (m_TelidInfo.CompressSpan < 0 || m_TelidInfo.CompressSpan > 80)
                                            {
                                                b_limitsError = true;
                                            }
                                        }
                                        if (m_settings.OutOfLimitsMode)
                                        {
                                            TELID332_Parameters sensorParams = p_sens as TELID332_Parameters;
                                            if (!sensorParams.LimitMaxEnabled && !sensorParams.LimitMinEnabled)
                                            {
                                                b_limitsError = true;
                                            }
                                        }
                                        break;
                                    }
                                case SupportedTELIDConstants.SupportedTELID_Enum.T343_HTK:
                                    {
                                        if (m_settings.CompressedMode)
                                        {
                                            // For T343_HTK only a negative span is rejected; there
                                            // is no upper bound.
                                            if (m_TelidInfo.CompressSpan < 0)
                                            {
                                                b_limitsError = true;
                                            }
                                        }
                                        if (m_settings.OutOfLimitsMode)
                                        {
                                            TELID343_02_Parameters sensorParams = p_sens as TELID343_02_Parameters;
                                            if (!sensorParams.LimitMaxEnabled && !sensorParams.LimitMinEnabled)
                                            {
                                                b_limitsError = true;
                                            }
                                        }
                                        break;
                                    }
                                case SupportedTELIDConstants.SupportedTELID_Enum.T354:
                                    {
                                        break;
                                    }
                                case SupportedTELIDConstants.SupportedTELID_Enum.T382_TT:
                                    {
                                        break;
                                    }
                                case SupportedTELIDConstants.SupportedTELID_Enum.T_BAST:
                                    {
                                        break;
                                    }
                            }
                            // On an error the user is told, the logging form is marked failed and
                            // a single restart command goes to the reader. Returning here skips
                            // adding the sensor text to the log strings.
                            if (b_limitsError)
                            {
                                Tracer.WriteLine("Wrong sensor parameters");
                                SetTaskbarProgressBar_Error();

                                ShowMessageBox((string)FindResource("strLF_WrongSensorParams"), "", MessageBoxButton.OK, MessageBoxImage.None);

                                List<Command> restartList = new List<Command>() { new Command("Wrong sensor parameters") };
                                m_loggingForm.SetOperationFailed((string)FindResource("strLF_WrongSensorParams"));
                                m_RFIDReader.StartSendingCommands(restartList);
                                return;
                            }
                            break;
                        }
                    case TelidTechnologyType.Nfc:
                        {
                            break;
                        }
                    case TelidTechnologyType.HfPro:
                        {
                            break;
                        }
                    case TelidTechnologyType.UNKNOWN:
                        {
                            break;
                        }
                }

                // The log text is built inside its own try with an empty catch, so an exception
                // while formatting it is dropped and never reaches the outer catch that would fail
                // the run.
                try
                {
                    // The title is appended for every technology, even for Nfc, HfPro and UNKNOWN,
                    // which add no value text below.
                    m_progStringTitles += "Sensor:\n";
                    switch (m_TelidInfo.TelidTechno)
                    {
                        case TelidTechnologyType.Hf001_v1:
                            {
                                // For Hf001_v1 the raw bytes are first stored into m_TelidInfo.
                                // The log text is then read back from that stored block, because
                                // p_sens is null for this technology.
                                m_TelidInfo.SetHfv1_Block0General(new List<byte>(_sensor));

                                // store progStringValues for logging
                                m_progStringValues += "\n" + m_TelidInfo.Hfv1_Block0General.SensorParameters.ToString();
                                break;
                            }
                        // Reuses the object parsed in the first switch. Both switches select the
                        // same two technologies here, so p_sens has been set by the time this line
                        // runs.
                        case TelidTechnologyType.Hf001_v2:
                        case TelidTechnologyType.Uhf:
                            {
                                // store progStringValues for logging
                                m_progStringValues += "\n" + p_sens.ToString();
                                break;
                            }
                    }
                }
                catch
                {
                }
            }
            catch (Exception ex)
            {
                // SetOperationFailed is guarded on its own, so a failure in it or in the resource
                // lookup cannot stop the taskbar error and antenna shutdown that follow.
                try
                {
                    m_loggingForm.SetOperationFailed((string)FindResource("strLF_EventHandlerException"));
                }
                catch
                {
                }

                SetTaskbarProgressBar_Error();
                TurnOffAntennaAndLED();

                Tracer.WriteLine(ex.ToString());
                Tracer.WriteLine(ex.StackTrace);
            }
        }

        /// <summary>
        /// Picks the parameter class for an Hf001_v2 or Uhf tag from its TELID type and parses
        /// _readData into it. Several types share a class: T312 with T511, and T382_LT with T521
        /// and T_BAST. T343_HTK and T354 also receive _telidInfo. Any type not listed, for example
        /// T322 variants other than T322_BE, throws ArgumentException, and the caller's catch turns
        /// that into a failed run.
        /// </summary>
        public ITELID_Parameters GetSensorParametersHfv2( TelidInfo _telidInfo, byte[] _readData )
        {
            switch (_telidInfo.EnumType)
            {
                case SupportedTELIDConstants.SupportedTELID_Enum.T312:
                case SupportedTELIDConstants.SupportedTELID_Enum.T511:
                    return new TELID312_Parameters(_readData, true);
                case SupportedTELIDConstants.SupportedTELID_Enum.T382_LT:
                case SupportedTELIDConstants.SupportedTELID_Enum.T521:
                case SupportedTELIDConstants.SupportedTELID_Enum.T_BAST:
                    return new TELID322_Parameters(_readData, true);
                case SupportedTELIDConstants.SupportedTELID_Enum.T322_BE:
                    return new TELID322_BE_Parameters(_readData, true);
                case SupportedTELIDConstants.SupportedTELID_Enum.T332:
                    return new TELID332_Parameters(_readData, true);
                case SupportedTELIDConstants.SupportedTELID_Enum.T342:
                    return new TELID342_Parameters(_readData, true);
                case SupportedTELIDConstants.SupportedTELID_Enum.T343_HTK:
                    return new TELID343_02_Parameters(_readData, _telidInfo, true);
                case SupportedTELIDConstants.SupportedTELID_Enum.T352:
                    return new TELID352_Parameters(_readData, true);
                case SupportedTELIDConstants.SupportedTELID_Enum.T354:
                    return new TELID354_Parameters(_readData, _telidInfo, true);
                case SupportedTELIDConstants.SupportedTELID_Enum.T371use:
                    return new TELID371use_Parameters(_readData, true);
                case SupportedTELIDConstants.SupportedTELID_Enum.T382_TT:
                    return new TELID382_Parameters(_readData, true);
                case SupportedTELIDConstants.SupportedTELID_Enum.T382i:
                    return new TELID382i_Parameters(_readData, true);
                default:
                    throw new System.ArgumentException();
            }
        }

        /// <summary>
        /// Checks the status read back after programming against m_programBytesToCompare, with a
        /// different comparison for each technology. The first mismatch fails the run through the
        /// same sequence: mark the logging form failed, flag the taskbar, send one "Check failed"
        /// command to the reader and show an error box. A pass marks the check step OK and advances
        /// the progress bar by one.
        /// </summary>
        private void TELID_ProgramCheck(byte[] _statusBytesToCompare)
        {
            Tracer.WriteLine("ProgramCheck EventHandler");
            try
            {
                switch (m_TelidInfo.TelidTechno)
                {
                    case TelidTechnologyType.Hf001_v1:
                        {
                            Tracer.WriteLine("OLD TELID program check");
                            // Only the low three bits are compared, byte 30 of the written data
                            // against byte 19 of the status. For example, 0x0D and 0x05 match
                            // because both mask to 5.
                            if ((m_programBytesToCompare[30] & 0x07) == (_statusBytesToCompare[19] & 0x07))
                            {
                                // VALIDATION OKAY
                                Tracer.WriteLine("Programming OK");
                                m_loggingForm.SetStepOKAY_NextRUNNING("TELID CHECK_PROGRAMMED OK", sSuccess);
                                ProgressBarIncrementValue(1);
                            }
                            else
                            {
                                // This failure has no return, but the break right after it ends
                                // the handler just the same.
                                Tracer.WriteLine("Mode flag error!");
                                m_loggingForm.SetOperationFailed((string)FindResource("strLF_ProgrammingFailed"));
                                SetTaskbarProgressBar_Error();
                                List<Command> restartAntennaOnList = new List<Command>() { new Command("Check failed") };
                                m_RFIDReader.StartSendingCommands(restartAntennaOnList);

                                ShowMessageBox((string)FindResource("strMessageBox_ProgrammingWrongStatus"), (string)FindResource("strLF_ProgrammingFailed"), MessageBoxButton.OK, MessageBoxImage.Error);
                            }
                            break;
                        }
                    case TelidTechnologyType.Hf001_v2:
                    case TelidTechnologyType.Uhf:
                        {
                            Tracer.WriteLine("NEW TELID program check");
                            // The status is copied into a list so GetRange can slice it the same
                            // way as m_programBytesToCompare. The time check compares seven bytes
                            // starting at index 32, that is indices 32 to 38, so both sides need
                            // at least 39 bytes or GetRange throws into the outer catch.
                            List<Byte> statusBytesToCompare = new List<Byte>() { };
                            statusBytesToCompare.AddRange(_statusBytesToCompare);
                            //
                            // 2020-11-16: TelidProg64b BG/EN update for v2.9.3
                            //
                            // Check all relevant program status bytes:
                            // * format for x viewer, Starttime, Logging Mode (MANUAL/HW), etc.
                            //
                            // 2021-01-05:
                            // in v2.9.0 the ADR_?_BLOCK4_ADVANCED_ANTIDUP_VALUE_H_8 was not handled correctly (due to
                            // MemMapHfv3 v1.2 changes introduced in v2.9.1)
                            // 
                            // => check only 7 bytes time
                            //
                            if (!CompareBytes(m_programBytesToCompare.GetRange(32, 7).ToArray(),
                                                statusBytesToCompare.GetRange(32, 7).ToArray()))
                            {
                                Tracer.WriteLine("Program Time error!");
                                m_loggingForm.SetOperationFailed((string)FindResource("strLF_ProgrammingFailed"));
                                SetTaskbarProgressBar_Error();
                                List<Command> restartAntennaOnList = new List<Command>() { new Command("Check failed") };
                                m_RFIDReader.StartSendingCommands(restartAntennaOnList);

                                ShowMessageBox((string)FindResource("strMessageBox_ProgrammingWrongTime"), (string)FindResource("strLF_ProgrammingFailed"), MessageBoxButton.OK, MessageBoxImage.Error);
                                return;
                            }
                            // Byte 15 must match exactly. It is tested only after the time bytes
                            // agree, so a tag with both wrong reports the time error.
                            if (m_programBytesToCompare[15] != statusBytesToCompare[15])
                            {
                                Tracer.WriteLine("Mode flag error!");
                                m_loggingForm.SetOperationFailed((string)FindResource("strLF_ProgrammingFailed"));
                                SetTaskbarProgressBar_Error();
                                List<Command> restartAntennaOnList = new List<Command>() { new Command("Check failed") };
                                m_RFIDReader.StartSendingCommands(restartAntennaOnList);

                                ShowMessageBox((string)FindResource("strMessageBox_ProgrammingWrongStatus"), (string)FindResource("strLF_ProgrammingFailed"), MessageBoxButton.OK, MessageBoxImage.Error);
                                return;
                            }

                            // if up to here all values okay, it means okay!
                            Tracer.WriteLine("Programming OK");
                            // This pass sends no further command to the reader, unlike the Nfc
                            // pass below.
                            m_loggingForm.SetStepOKAY_NextRUNNING("TELID CHECK_PROGRAMMED OK", sSuccess);
                            ProgressBarIncrementValue(1);
                            break;
                        }
                    case TelidTechnologyType.Nfc:
                        {
                            Tracer.WriteLine("NFC TELID program check");
                            // Only a GET_CONFIG response is parsed. Any other response type fails
                            // with the parameters error and, unlike the other failures, shows no
                            // message box.
                            if (HfNfc_ResponseFunctions.GetResponseType(_statusBytesToCompare) == HfNfc_ResponseType.GET_CONFIG)
                            {
                                HfNfc_Status status = new HfNfc_Status(_statusBytesToCompare, m_TelidInfo);
                                // Firmware 01 tags must report zero stored data sets and a program
                                // time no earlier than the one written. Only the order of the two
                                // times is tested, so a later tag time still passes.
                                if( m_TelidInfo.HfNfc_IsFwVersion01 )
                                {
                                    // An empty or null list of written bytes is a failure on its
                                    // own for firmware 01, because the programmed time cannot be
                                    // read from it.
                                    if (m_programBytesToCompare != null && m_programBytesToCompare.Count > 0)
                                    {
                                        // For example, zero data sets with a tag time equal to or
                                        // after the written time passes. One stored data set fails
                                        // whatever the time, and so does a tag time before the
                                        // written one.
                                        if (status.DataSets_TotalNumber != 0 || status.TimeProgram.CompareTo(HfNfc_ProgramParams.GetTimeProgram(m_programBytesToCompare.ToArray())) < 0)
                                        {
                                            Tracer.WriteLine("Count != 0 --> error!");
                                            m_loggingForm.SetOperationFailed((string)FindResource("strLF_ProgrammingFailed"));
                                            SetTaskbarProgressBar_Error();
                                            List<Command> restartAntennaOnList = new List<Command>() { new Command("Check failed") };
                                            m_RFIDReader.StartSendingCommands(restartAntennaOnList);
                                            ShowMessageBox((string)FindResource("strMessageBox_ProgrammingWrongTime"), (string)FindResource("strLF_ProgrammingFailed"), MessageBoxButton.OK, MessageBoxImage.Error);
                                            return;
                                        }
                                    }
                                    else
                                    {
                                        Tracer.WriteLine("programBytesToCompare not initialized!");
                                        m_loggingForm.SetOperationFailed((string)FindResource("strLF_ProgrammingFailed"));
                                        SetTaskbarProgressBar_Error();
                                        List<Command> restartAntennaOnList = new List<Command>() { new Command("Check failed") };
                                        m_RFIDReader.StartSendingCommands(restartAntennaOnList);
                                        ShowMessageBox((string)FindResource("strMessageBox_ProgrammingWrongTime"), (string)FindResource("strLF_ProgrammingFailed"), MessageBoxButton.OK, MessageBoxImage.Error);
                                        return;
                                    }
                                }
                                else
                                {
                                    // Other firmware versions need the tag's program time to equal
                                    // the written time exactly when written bytes exist.
                                    if (m_programBytesToCompare != null && m_programBytesToCompare.Count > 0)
                                    {
                                        if (status.TimeProgram.CompareTo(HfNfc_ProgramParams.GetTimeProgram(m_programBytesToCompare.ToArray())) != 0)
                                        {
                                            Tracer.WriteLine("Programming time is not OK!");
                                            m_loggingForm.SetOperationFailed((string)FindResource("strLF_ProgrammingFailed"));
                                            SetTaskbarProgressBar_Error();
                                            List<Command> restartAntennaOnList = new List<Command>() { new Command("Check failed") };
                                            m_RFIDReader.StartSendingCommands(restartAntennaOnList);
                                            ShowMessageBox((string)FindResource("strMessageBox_ProgrammingWrongTime"), (string)FindResource("strLF_ProgrammingFailed"), MessageBoxButton.OK, MessageBoxImage.Error);
                                            return;
                                        }
                                    }
                                    else if (status.IsLogging)
                                    {
                                        // With no written bytes to compare, the check passes as
                                        // long as the tag reports that it is not logging. A tag
                                        // that is still logging fails here.
                                        Tracer.WriteLine("Tried to stop and still logging!");
                                        m_loggingForm.SetOperationFailed((string)FindResource("strLF_ProgrammingFailed"));
                                        SetTaskbarProgressBar_Error();
                                        List<Command> restartAntennaOnList = new List<Command>() { new Command("Check failed") };
                                        m_RFIDReader.StartSendingCommands(restartAntennaOnList);
                                        ShowMessageBox((string)FindResource("strMessageBox_ProgrammingWrongTime"), (string)FindResource("strLF_ProgrammingFailed"), MessageBoxButton.OK, MessageBoxImage.Error);
                                        return;
                                    }
                                }

                                // if up to here all values okay, it means okay!
                                Tracer.WriteLine("Programming OK");
                                m_loggingForm.SetStepOKAY_NextRUNNING("TELID CHECK_PROGRAMMED OK", sSuccess);
                                ProgressBarIncrementValue(1);

                                // Of all the branches, only the Nfc pass queues a command after
                                // success.
                                List<Command> restartList = new List<Command>() { new Command("Completed.") };
                                m_RFIDReader.StartSendingCommands(restartList);
                            }
                            else
                            {
                                m_loggingForm.SetOperationFailed((string)FindResource("strLF_ErrorParameters"));
                                SetTaskbarProgressBar_Error();
                                List<Command> restartAntennaOnList = new List<Command>() { new Command("Check failed") };
                                m_RFIDReader.StartSendingCommands(restartAntennaOnList);
                            }
                        }
                        break;
                    case TelidTechnologyType.HfPro:
                        {
                            Tracer.WriteLine("PRO TELID program check");
                            // At least one NDEF record is needed, because the status fields are
                            // taken from the payload of the first record only.
                            List<NdefMessageTlv.NDEF_Record> ndefRecords = Hfpro_HelperFunctions.DecodeNdefRecordsFromReadContents(_statusBytesToCompare);
                            if (ndefRecords.Count < 1)
                            {
                                Tracer.WriteLine("NOT enough NDEF records error!");
                                m_loggingForm.SetOperationFailed((string)FindResource("strLF_ProgrammingFailed"));
                                SetTaskbarProgressBar_Error();
                                List<Command> restartAntennaOnList = new List<Command>() { new Command("Check failed") };
                                m_RFIDReader.StartSendingCommands(restartAntennaOnList);

                                ShowMessageBox((string)FindResource("strMessageBox_ProgrammingWrongStatus"), (string)FindResource("strLF_ProgrammingFailed"), MessageBoxButton.OK, MessageBoxImage.Error);
                                return;
                            }

                            string[] NdefRecordSplit = ndefRecords[0].GetPayloadString().Split(';');
                            // Both the tag payload and the written bytes read as ASCII are split
                            // on ';' so fields can be compared by index. With the sample header
                            // below, field 0 is "T1//2", field 2 is "D2", field 3 is "D1" and
                            // field 9 is "0xCBDDAB02".
                            string[] programBytesToCompareSplit = ASCII.FromByteArray(m_programBytesToCompare).Split(';');

                            m_progStringTitles += "Sensor:\n";
                            // The sensor text is logged before the field checks, so it stays in
                            // the log strings even when a check below fails.
                            m_progStringValues += "\n" + m_TelidInfo.Hfpro_Block2Sensor.ToString( true ); //2020-11-19 // true = useShortFormat

                            // Headers: T1//2;2;D2;D1;0;2;0x00;0x00;0x16;0xCBDDAB02;0xCBDDB9A6;0x00CBDDAB;0x00CBDDB9;0x00CBDDAB;0x0050;0x01;0x78;0xA8;0x00;0xA43C;0xA93C;
                            if (NdefRecordSplit.Length != programBytesToCompareSplit.Length || NdefRecordSplit[0] != programBytesToCompareSplit[0])
                            {
                                // Both splits must have the same number of fields and an identical
                                // first field. After that, fields 2, 3 and 9 are compared with
                                // whitespace trimmed on both ends, and each mismatch traces its
                                // own message before failing.
                                Tracer.WriteLine("status NDEF record format error!");
                                m_loggingForm.SetOperationFailed((string)FindResource("strLF_ProgrammingFailed"));
                                SetTaskbarProgressBar_Error();
                                List<Command> restartAntennaOnList = new List<Command>() { new Command("Check failed") };
                                m_RFIDReader.StartSendingCommands(restartAntennaOnList);

                                ShowMessageBox((string)FindResource("strMessageBox_ProgrammingWrongStatus"), (string)FindResource("strLF_ProgrammingFailed"), MessageBoxButton.OK, MessageBoxImage.Error);
                                return;
                            }
                            else if (NdefRecordSplit[2].Trim().CompareTo(programBytesToCompareSplit[2].Trim()) != 0)
                            {
                                Tracer.WriteLine("Mode flag error!");
                                m_loggingForm.SetOperationFailed((string)FindResource("strLF_ProgrammingFailed"));
                                SetTaskbarProgressBar_Error();
                                List<Command> restartAntennaOnList = new List<Command>() { new Command("Check failed") };
                                m_RFIDReader.StartSendingCommands(restartAntennaOnList);

                                ShowMessageBox((string)FindResource("strMessageBox_ProgrammingWrongStatus"), (string)FindResource("strLF_ProgrammingFailed"), MessageBoxButton.OK, MessageBoxImage.Error);
                                return;
                            }
                            else if (NdefRecordSplit[3].Trim().CompareTo(programBytesToCompareSplit[3].Trim()) != 0)
                            {
                                Tracer.WriteLine("Logging Mode error!");
                                m_loggingForm.SetOperationFailed((string)FindResource("strLF_ProgrammingFailed"));
                                SetTaskbarProgressBar_Error();
                                List<Command> restartAntennaOnList = new List<Command>() { new Command("Check failed") };
                                m_RFIDReader.StartSendingCommands(restartAntennaOnList);

                                ShowMessageBox((string)FindResource("strMessageBox_ProgrammingWrongStatus"), (string)FindResource("strLF_ProgrammingFailed"), MessageBoxButton.OK, MessageBoxImage.Error);
                                return;
                            }
                            else if (NdefRecordSplit[9].Trim().CompareTo(programBytesToCompareSplit[9].Trim()) != 0)
                            {
                                Tracer.WriteLine("Start Time error!");
                                m_loggingForm.SetOperationFailed((string)FindResource("strLF_ProgrammingFailed"));
                                SetTaskbarProgressBar_Error();
                                List<Command> restartAntennaOnList = new List<Command>() { new Command("Check failed") };
                                m_RFIDReader.StartSendingCommands(restartAntennaOnList);

                                ShowMessageBox((string)FindResource("strMessageBox_ProgrammingWrongStatus"), (string)FindResource("strLF_ProgrammingFailed"), MessageBoxButton.OK, MessageBoxImage.Error);
                                return;
                            }

                            // if up to here all values okay, it means okay!
                            Tracer.WriteLine("Programming OK");
                            m_loggingForm.SetStepOKAY_NextRUNNING("TELID CHECK_PROGRAMMED OK", sSuccess);
                            ProgressBarIncrementValue(1);
                            break;
                        }
                    // An UNKNOWN technology neither passes nor fails the check, so the logging
                    // form and progress bar are left as they were.
                    case TelidTechnologyType.UNKNOWN:
                        {
                            break;
                        }
                }
            }
            catch (Exception ex)
            {
                try
                {
                    m_loggingForm.SetOperationFailed((string)FindResource("strLF_EventHandlerException"));
                }
                catch
                {
                }

                SetTaskbarProgressBar_Error();
                // After an unexpected error the antenna and LED are switched off, instead of the
                // restart command that the ordinary check failures send.
                TurnOffAntennaAndLED();

                Tracer.WriteLine(ex.ToString());
                Tracer.WriteLine(ex.StackTrace);
            }
        }

        /// <summary>
        /// Rewrites _cmd in place when it is one of the search steps, renaming it and refilling its
        /// bytes as the next step. Repeated searching therefore cycles from "Search for TELID" to
        /// the UHF probe, the 300pro probe, the LED switch, the .nfc probe and back to "Search for
        /// TELID". Every probe gets the same ErrorHandling(false, false, false) setting, and other
        /// commands pass through unchanged.
        /// </summary>
        private void IntControl_PreCommandExecute(Command _cmd)
        {
            try
            {
                switch (_cmd.Name)
                {
                    case "Search for TELID":
                        // UHF!
                        _cmd.Name = "Search for TELID UHF";
                        _cmd.Bytes.Clear();
                        // The UHF probe is built with getv4Command, while the following four steps
                        // use get3000Command.
                        _cmd.Bytes.AddRange(m_RFIDReader.getv4Command((byte)0x30, UHF_CMDs.ReadEPCCode, new byte[] { StdParams.GET_byte, 0x01 }));
                        _cmd.Error = new CommandInfo.ErrorHandling(false, false, false);
                        break;
                    case "Search for TELID UHF":
                        // 300Pro!
                        _cmd.Name = "Search for TELID300pro";
                        _cmd.Bytes.Clear();
                        _cmd.Bytes.AddRange(m_RFIDReader.get3000Command((byte)0xBD, new byte[] { 0xFE, 0x00 }));
                        _cmd.Error = new CommandInfo.ErrorHandling(false, false, false);
                        break;
                    case "Search for TELID300pro":
                        // Set LED
                        _cmd.Name = "switch LED";
                        // Bytes may be null at this step, so a new list is created instead of
                        // clearing it.
                        if (_cmd.Bytes != null)
                        {
                            _cmd.Bytes.Clear();
                        }
                        else
                        {
                            _cmd.Bytes = new List<byte>();
                        }
                        // The LED byte is sent with its value from before the toggle below. If 0
                        // is sent, 1 is stored for the next pass, and any non-zero value is
                        // replaced by 0, so the sent byte alternates between 0x00 and 0x01 across
                        // passes.
                        _cmd.Bytes.AddRange(m_RFIDReader.get3000Command((byte)0xF4, new byte[] { Cmds.LastStatusLED }));
                        if (Cmds.LastStatusLED == 0)
                        {
                            Cmds.LastStatusLED = 0x01;
                        }
                        else
                        {
                            Cmds.LastStatusLED = 0x00;
                        }
                        _cmd.Error = new CommandInfo.ErrorHandling(false, false, false);
                        break;
                    case "switch LED":
                        _cmd.Name = "Search for TELID.nfc";
                        _cmd.Bytes.Clear();
                        _cmd.Bytes.AddRange(m_RFIDReader.get3000Command((byte)0xC8, null));
                        _cmd.Error = new CommandInfo.ErrorHandling(false, false, false);
                        break;
                    case "Search for TELID.nfc":
                        // The name is set back to the starting step, so the next time this command
                        // comes through, the cycle begins again with the UHF probe.
                        _cmd.Name = "Search for TELID";
                        _cmd.Bytes.Clear();
                        _cmd.Bytes.AddRange(m_RFIDReader.get3000Command((byte)0xA1, null));
                        _cmd.Error = new CommandInfo.ErrorHandling(false, false, false);
                        break;
                    default:
                        //
                        // other comandos are fine
                        //
                        break;
                }
            }
            catch ( Exception ex )
            {
                // Only a trace is written, so the command keeps whatever name and bytes it had
                // when the exception was raised.
                Tracer.WriteLine( ex.ToString() );
                Tracer.WriteLine( ex.StackTrace );
            }
        }

        /// <summary>
        /// Every reader state is traced. The logging form gets a message only while
        /// ReaderID.ReaderIDInt is -1, and then only for PORT_NOT_VALID and READER_DISCONNECTED.
        /// </summary>
        private void IntControl_ReaderInformationChanged(object sender, ReaderInformationEventArgs e)
        {
            try
            {
                Tracer.WriteLine(e.readerState.ToString());
                if (ReaderID.ReaderIDInt == -1)
                {
                    switch (e.readerState)
                    {
                        case ReaderState.PORT_NOT_VALID:
                            m_loggingForm.UpdateRunning((string)FindResource("strLF_ReaderPortNotValid"));
                            break;
                        case ReaderState.READER_DISCONNECTED:
                            m_loggingForm.UpdateRunning((string)FindResource("strLF_ReaderDisconnected"));
                            break;
                        default:
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Here the taskbar error sits inside the guarded block, and the antenna and LED
                // are not turned off as they are in the other handlers' catches.
                try
                {
                    m_loggingForm.SetOperationFailed((string)FindResource("strLF_EventHandlerException"));
                    SetTaskbarProgressBar_Error();
                }
                catch
                {
                }

                Tracer.WriteLine(ex.ToString());
                Tracer.WriteLine(ex.StackTrace);
            }
        }
    }
}
