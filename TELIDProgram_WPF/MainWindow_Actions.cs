/*
 * Builds the ordered list of reader commands that programs a TELID logger to start logging, with
 * one branch for each technology type: Hf001 v1, Hf001 v2 and Uhf together, NFC, and HfPro. Each
 * branch queues remark writes, program-parameter writes and read-backs, and adds matching entries
 * to m_loggingForm while raising the progress-bar maximum. It also appends the written program
 * bytes to m_programBytesToCompare and rebuilds m_progStringTitles and m_progStringValues as two
 * parallel texts for the report. For password-protected NFC devices, a first call with
 * _isNfcSetPwdOk false queues only the password and status sequence and returns early. Any
 * exception marks the logging form and the taskbar as failed, and the commands built up to that
 * point are still returned.
 */
namespace EldeNex.TELIDProgram_WPF
{
    using caltatra.DevTools;
    using caltatra.DevTools.Communication.InterfaceControl;
    using caltatra.DevTools.Communication.InterfaceControl.CommandInfo;
    using caltatra.DevTools.DataStructures.NFC.TLV_Blocks;
    using Microsoft.Win32;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Windows;
    using System.Windows.Controls;
    using TELIDProtocol;
    using TELIDProtocol.Communication;
    using TELIDProtocol.TELID;
    using TELIDProtocol.TELID.MemMapHf001v1;
    using TELIDProtocol.TELID.MemMapHf001v2;
    using TELIDProtocol.TELID.MemMapNfc;
    using TELIDProtocol.TELID.MemMapPRO;
    using EldeNex.TELIDProgram_WPF.SecondaryWindows;
    using EldeNex.WorkFlowControl_WPF;
    using Xceed.Wpf.Toolkit;
    using OperationStates = EldeNex.WorkFlowControl_WPF.WorkFlowControl.OperationStates;

    public partial class MainWindow
    {

        /// <summary>
        /// Returns the commands in execution order, and the caller's command runner sends them in
        /// that order. The list is built in full before anything is sent, so every decoder value
        /// read here is taken at build time. A branch that throws partway through leaves cmds,
        /// m_programBytesToCompare and the report strings partly filled.
        /// </summary>
        private Command[] GetStartLoggingCommands(TelidInfo _product, Boolean _isNfcSetPwdOk = false)
        {
            // Both remark counters are reset on every call. Only the Hf001 v2 and Uhf branch sets
            // the total again, so every other type leaves it at 0.
            m_TotalnumRemarksBlocks = 0;
            m_currentRemarksBlock = 0;
            List<Command> cmds = new List<Command>();
            try
            {
                TelidTechnologyType type = _product.TelidTechno;
                switch (type)
                {
                    case TelidTechnologyType.Hf001_v1:
                    {
                        Tracer.WriteLine("OLD TELID START");
                        cmds.AddRange(Cmds.Get_ReaderTurnOffAntenna(m_RFIDReader));
                        cmds.Add(new Command("WAIT", null, new FixedWaitTime(200))); //Wait some ms before start

                        //Write remarks Hfv1 as user memory
                        TELIDUserMem userMem = new TELIDUserMem(_product, 1, 128, Remarks); //[Update TELID CLASSIC]: 1 block always reserved
                        Tracer.WriteLine("Remarks class initialized");
                        List<byte[]> userBlocks;
                        // If building the user-memory blocks throws, the list is left empty and
                        // only traced. The remark step is then skipped, but programming continues.
                        try { userBlocks = userMem.ToArrays(0); }
                        catch (Exception ex)
                        { userBlocks = new List<byte[]>(); Tracer.WriteLine("Exception obtaining Remarks"); Tracer.WriteLine(ex.ToString()); Tracer.WriteLine(ex.StackTrace); }
                        // Only userBlocks[0] is used, and it is written to block 241. Any further
                        // blocks produced are not written for this type.
                        if (userBlocks.Count > 0)
                        {
                            m_loggingForm.AddControl("TELID WRITE_REMARKS", this.FindResource("strLF_RemarksWriting").ToString());
                            ProgressBarIncrementMax(1);
                            cmds.AddRange(Cmds.Get_TELID64_WriteBlock(m_RFIDReader, 241, userBlocks[0], "TELID write remarks"));
                            cmds.Add(new Command("TELID write remarks COMPLETED"));
                            Tracer.WriteLine("Write remarks CMDs added");
                        }

                        //Write Hfv1 (block0-9) and wait
                        Hf001v1_Block0General hfv1Block0General = _product.Hfv1_Block0General;
                        // The general block is filled from the start time, the roll-over setting,
                        // the selected log size and the reader id before it is serialized, so the
                        // two steps must stay in this order.
                        hfv1Block0General.SetProgramParameters(true, StartTime, m_settings.RollOver, false, true, m_selectedLogSize, ReaderID.ReaderIDInt);
                        // The bytes are appended to m_programBytesToCompare, and the whole
                        // accumulated list is then written to block 0. Any bytes already in the
                        // list are therefore written ahead of this block.
                        m_programBytesToCompare.AddRange(hfv1Block0General.ToArray(ReaderID.ReaderIDInt));
                        cmds.AddRange(Cmds.Get_TELID64_WriteBlock(m_RFIDReader, 0, m_programBytesToCompare.ToArray(), "Write Block: TELID program"));
                        Tracer.WriteLine("Program write CMD added");

                        //Check programmed status
                        Tracer.WriteLine("Add check program CMDs");
                        // The check commands are queued after the program write, so they read the
                        // device state the write has just produced.
                        cmds.AddRange(GetCheckProgramCommands(_product));

                        //Turn off antenna & LED
                        cmds.AddRange(Cmds.Get_ReaderTurnOffAntennaAndLED(m_RFIDReader));

                        //Add Logging Forms entries
                        m_loggingForm.AddControl("TELID WRITE_NEW_PARAMETERS", this.FindResource("strLF_DescriptionWriteProgramParameters").ToString());
                        // The two entries added here are matched by the +2 on the progress maximum
                        // below. The remark entry was counted on its own with +1.
                        m_loggingForm.AddControl("TELID CHECK_PROGRAMMED OK", this.FindResource("strLF_DescriptionCheckProgramming").ToString());
                        this.ProgressBarIncrementMax(2);

                        //Create program & parameters for PDF report
                        m_progStringTitles =  this.FindResource("strParameters").ToString() + ":\n";
                        // Titles and values are built line for line in the same order, so each
                        // value lines up with its title. The values text starts with a bare
                        // newline to pair with the "Parameters:" heading line.
                        m_progStringTitles += "  " + this.FindResource("Label_StartTime").ToString() + "\n";
                        m_progStringTitles += "  " + this.FindResource("strProgram").ToString() + ":\n";
                        m_progStringTitles += "  " + this.FindResource("GroupBox_Mode").ToString() + ":\n";
                        m_progStringTitles += "  " + this.FindResource("GroupBox_Remarks").ToString() + ":\n";
                        m_progStringTitles += "  " + this.FindResource("GroupBox_LoggingMemory").ToString() + ":\n";
                        String mode = "";
                        // For this type the mode text depends only on the roll-over flag of block
                        // 0.
                        if (hfv1Block0General.Mode_IsRollOverEnabled)
                            { mode = "Roll Over"; }
                        else
                            { mode = "Stop Full"; }
                        m_progStringValues =  "\n";
                        m_progStringValues += hfv1Block0General.TimeStart                  .ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss") + "\n";
                        m_progStringValues += hfv1Block0General.TimeProgram                .ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss") + "\n";
                        m_progStringValues += mode                                                                                    + "\n";
                        m_progStringValues += RemarksLengthCounter                                                                    + "\n";
                        // The logging-memory line shows the maximum number of measurements the
                        // general block reports for this product.
                        m_progStringValues += String.Format("{0} Meas\n",hfv1Block0General.GetMaxNumMeasurements(_product));
                    } break;
                    // Hf001 v2 and Uhf share one path and are written with the 128-block write
                    // commands.
                    case TelidTechnologyType.Hf001_v2:
                    case TelidTechnologyType.Uhf:
                    {
                        cmds.AddRange(Cmds.Get_ReaderTurnOffAntenna(m_RFIDReader));
                        cmds.Add(new Command("WAIT", null, new FixedWaitTime(200))); //Wait some ms before start
                        Tracer.WriteLine("NEW TELID START");
                        //Register always defined, base for user mem & program params
                        Hf001v2_Block5Status register = _product.Hfv2_Block5Status;
                        // The status register is set up first because its user-memory start
                        // address and its serialized bytes are used by the steps that follow.
                        register.SetProgramParameters(_product, true,
                            StartTime, StopTime,
                            m_settings.CompressedMode, m_settings.OutOfLimitsMode, m_settings.LogEventWithCurve,
                            m_settings.LEDSettings);

                        //General Config
                        Hf001v2_Block0General generalCfg = _product.Hfv2_Block0General;
                        // Both update flags are set to 1 and the history size to 0. The log and
                        // user sizes come from the selected log size and the settings.
                        generalCfg.UpdateFlag       = (byte)0x01;
                        generalCfg.UpdateFlagRTCC   = (byte)0x01;
                        generalCfg.Memory_LogSize   = m_selectedLogSize;
                        generalCfg.Memory_UserSize  = m_settings.UserMemorySize;
                        generalCfg.Memory_HistSize  = 0;
                        // The trigger flag is set only for the T371use product. Every other
                        // product gets 0.
                        if (_product.EnumType == SupportedTELIDConstants.SupportedTELID_Enum.T371use)
                            { generalCfg.TriggerFlag = 0x01; }
                        else
                            { generalCfg.TriggerFlag = 0x00; }
                        Tracer.WriteLine("General parameters initialized");

                        //Write remarks Hfv2 as user memory (from addrProgram)
                        if (generalCfg.Memory_UserSize > 0)
                        {
                            Tracer.WriteLine("Write remarks");
                            // Remarks are only prepared when a user-memory size is configured. The
                            // size given in the settings decides how many blocks TELIDUserMem can
                            // produce.
                            TELIDUserMem userMem = new TELIDUserMem(_product, generalCfg.Memory_UserSize, 160, Remarks);
                            Tracer.WriteLine("Remarks class initialized");
                            List<byte[]> userBlocks;
                            // Block addresses start at the register's user-memory start address.
                            // As with v1, a failure here leaves an empty list and skips the remark
                            // writes.
                            try { userBlocks = userMem.ToArrays(register.Memory_UserStartAddress); }
                            catch (Exception ex)
                            { userBlocks = new List<byte[]>(); Tracer.WriteLine("Exception obtaining Remarks"); Tracer.WriteLine(ex.ToString()); Tracer.WriteLine(ex.StackTrace); }
                            if (userBlocks.Count > 0)
                            {
                                // The block count is saved before the loop below empties
                                // userBlocks, because after the loop Count is 0.
                                m_TotalnumRemarksBlocks = userBlocks.Count;
                                // The progress maximum is raised once per block and then once more
                                // for the logging entry. For example, 3 blocks raise it by 4.
                                ProgressBarIncrementMax(userBlocks.Count);
                                Int32 addr = register.Memory_UserStartAddress;
                                m_loggingForm.AddControl("TELID WRITE_REMARKS", this.FindResource("strLF_RemarksWriting").ToString(), default(OperationStates), "", true);
                                ProgressBarIncrementMax(1);
                                // Each pass writes the first remaining block to addr and then
                                // removes it. Starting at address 20 with 3 blocks, the writes go
                                // to 20, 21 and 22.
                                while (userBlocks.Count > 0)
                                {
                                    cmds.AddRange(Cmds.Get_TELID128_WriteBlock(m_RFIDReader, _product, addr, userBlocks[0], "TELID write remarks"));
                                    addr++;
                                    userBlocks.RemoveAt(0);
                                }
                                cmds.Add(new Command("TELID write remarks COMPLETED"));
                                Tracer.WriteLine("Write remarks CMDs added");
                            }
                        }
                        //Write Hfv2 (memMapRegisters) and prog flags (general setup)
                        {
                            m_loggingForm.AddControl("TELID WRITE_NEW_PARAMETERS", this.FindResource("strLF_DescriptionWriteProgramParameters").ToString());
                            ProgressBarIncrementMax(1);
                            Tracer.WriteLine("Program parameters initialized");

                            //Write program params
                            m_programBytesToCompare.AddRange(register.ToArray());
                            // The program register, holding the whole accumulated compare list, is
                            // written to block 1 first. The general configuration follows in its
                            // own block.
                            cmds.AddRange(Cmds.Get_TELID128_WriteBlock(m_RFIDReader, _product, 1, m_programBytesToCompare.ToArray(), "Write Block: TELID program"));
                            Tracer.WriteLine("Program write CMD added");

                            //Write general TELID configuration
                            m_loggingForm.AddControl("TELID WRITE_GENERAL", this.FindResource("strLF_DescriptionWriteGeneralParameters").ToString());
                            ProgressBarIncrementMax(1);
                            // The general configuration is serialized with the reader id and
                            // written to the general block after the program block.
                            cmds.AddRange(Cmds.Get_TELID128_WriteBlock(m_RFIDReader, _product, TELID128_Blocks.Hfv2_Block0General, generalCfg.ToArray(ReaderID.ReaderIDInt), "Write Block: TELID general", false, true));
                            Tracer.WriteLine("General write CMD added");
                        }

                        //Check programmed status
                        m_loggingForm.AddControl("TELID CHECK_PROGRAMMED OK", this.FindResource("strLF_DescriptionCheckProgramming").ToString());
                        ProgressBarIncrementMax(1);
                        Tracer.WriteLine("Add check program CMDs");
                        cmds.AddRange(GetCheckProgramCommands(_product));

                        //Turn off antenna & LED
                        cmds.AddRange(Cmds.Get_ReaderTurnOffAntennaAndLED(m_RFIDReader));

                        //Create program & parameters for PDF report
                        m_progStringTitles =  this.FindResource("strParameters").ToString() + ":\n";
                        m_progStringTitles += "  " + this.FindResource("Label_StartTime").ToString() + "\n";
                        m_progStringTitles += "  " + this.FindResource("strProgram").ToString() + ":\n";

                        // The stop-time title is added only when the stop year is from 1901 to
                        // 2098. The same test guards the value below, so titles and values stay
                        // aligned.
                        if (register.TimeStop.Year > 1900 && register.TimeStop.Year < 2099)
                            { m_progStringTitles += "  " + this.FindResource("Label_StopTime").ToString() + "\n"; }

                        m_progStringTitles += "  " + this.FindResource("GroupBox_Mode").ToString() + ":\n";
                        m_progStringTitles += "  " + this.FindResource("GroupBox_Remarks").ToString() + ":\n";
                        m_progStringTitles += "  " + this.FindResource("GroupBox_LoggingMemory").ToString() + ":\n";
                        String mode = "";
                        // Later checks overwrite earlier ones, so Compressed wins over Out of
                        // Limits, which wins over Stop Full. With roll-over enabled and neither
                        // flag set, the mode text stays empty.
                        if (!register.IsRollOverEnabled)
                            { mode = "Stop Full"; }
                        if (register.IsLoggingOnlyOverLimitEnabled)
                            { mode = "Out of Limits"; }
                        if (register.IsLoggingCompressedEnabled)
                            { mode = "Compressed"; }
                        m_progStringValues =  "\n";
                        m_progStringValues += register.TimeStart  .ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss") + "\n";
                        m_progStringValues += register.TimeProgram.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss") + "\n";

                        if (register.TimeStop.Year > 1900 && register.TimeStop.Year < 2099)
                            { m_progStringValues += register.TimeStop.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss") + "\n"; }

                        m_progStringValues += mode                                                                + "\n";
                        m_progStringValues += RemarksLengthCounter                                                + "\n";
                        // The logging-memory text is derived from the product type, the configured
                        // log size and the compressed flag.
                        m_progStringValues += AdvancedWindow.GetLoggingMemoryText(_product.EnumType, generalCfg.Memory_LogSize, register.IsLoggingCompressedEnabled) + "\n";
                    } break;
                    case TelidTechnologyType.Nfc:
                    {
                        // auth stuff if needed
                        if (_product.HfNfc_IsFwVersion05 && _product.HfNfc_IsFwPasswordProtected && !_isNfcSetPwdOk)
                        {
                            // With FW 05, a password set and _isNfcSetPwdOk false, only a SETPWD
                            // record built from the default password bytes is written. The status
                            // is then read back and the method returns.
                            NdefMessageTlv message = new NdefMessageTlv();
                            message.AddRecord(NdefMessageTlv.NDEF_Record.GetExternalTypeRecord("caltatra.de:25SQCMICSN", HfNfc_ProgramParams.GetSetPwdPayloadBytes(HfNfc_Constants.DefaultPwdBytes)));
                            cmds.AddRange(Cmds.Get_TELIDnfc_StartWriteNdef(m_RFIDReader, m_NfcTlvDecoder, message, "Info_TELID.nfc SETPWD written", ReaderID.SupportsNewTransparent));
                            cmds.Add(new Command("WAIT", new FixedWaitTime(200))); //Wait some ms before start
                            // The decoder is cleared after the write is queued. The status read
                            // below therefore takes its start block and remaining length from the
                            // emptied decoder.
                            m_NfcTlvDecoder.Clear();
                            // drop known blocks to have new read

                            // Get status
                            cmds.AddRange(Cmds.Get_TELIDnfc_StartReadNdef(m_RFIDReader, true, m_NfcTlvDecoder.NextBlockToRead, m_NfcTlvDecoder.StillToRead, "TELIDnfc_NDEF AUTHENTICATE STATUS for Start", ReaderID.SupportsNewTransparent));

                            // The authenticating entry is added already in the RUNNING state, and
                            // one progress step is counted for it.
                            m_loggingForm.AddControl("TELID.nfc AUTHENTICATING", this.FindResource("strLF_DescriptionAuthenticating").ToString(), OperationStates.RUNNING);
                            ProgressBarIncrementMax(1);
                            Tracer.WriteLine("Set PWD CMDs added");
                            // This early return leaves m_programBytesToCompare and the report
                            // strings untouched by this call.
                            return cmds.ToArray();
                        }

                        // only set remarks
                        List<byte[]> mailboxBlocks = null;
                        // The remark blocks for NFC are built from m_TelidInfo with one 128-byte
                        // block. Only the first block is sent, inside an NDEF record.
                        TELIDUserMem userMem = new TELIDUserMem(m_TelidInfo, 1, 128, Remarks); //[Update TELID NFC]: 1 block always reserved
                        Tracer.WriteLine("Remarks class initialized");
                        try { mailboxBlocks = userMem.ToArrays(0); }
                        catch (Exception ex)
                        { mailboxBlocks = new List<byte[]>(); Tracer.WriteLine("Exception obtaining Remarks"); Tracer.WriteLine(ex.ToString()); Tracer.WriteLine(ex.StackTrace); }
                        // FW 01 devices cannot take remarks. Their entry is recorded as FAILED and
                        // mailboxBlocks is set to null. That makes the write-parameters entry
                        // below start as RUNNING instead of the default state.
                        if (mailboxBlocks.Count > 0)
                        {
                            if (!_product.HfNfc_IsFwVersion01)
                            {
                                m_loggingForm.AddControl("TELID WRITE_REMARKS", this.FindResource("strLF_RemarksWriting").ToString(), OperationStates.RUNNING);
                                ProgressBarIncrementMax(1);
                                NdefMessageTlv message = new NdefMessageTlv();
                                // The remark payload is wrapped in an external-type NDEF record
                                // and written, followed by a 200 wait.
                                message.AddRecord(NdefMessageTlv.NDEF_Record.GetExternalTypeRecord("caltatra.de:25SQCMICSN", HfNfc_ProgramParams.GetSetRemarksPayloadBytes(mailboxBlocks[0])));
                                cmds.AddRange(Cmds.Get_TELIDnfc_StartWriteNdef(m_RFIDReader, m_NfcTlvDecoder, message, "TELID write remarks COMPLETED", ReaderID.SupportsNewTransparent));
                                cmds.Add(new Command("WAIT", new FixedWaitTime(200))); //Wait some ms before start
                                Tracer.WriteLine("Write remarks CMDs added");
                            }
                            else
                            { // not supported by device
                                Tracer.WriteLine("REMARKS prensent & TELID doesn't support this!");
                                m_loggingForm.AddControl("TELID WRITE_REMARKS", this.FindResource("strLF_RemarksWriting").ToString(), OperationStates.FAILED, this.FindResource("strLF_RemarksNotSupported").ToString());
                                mailboxBlocks = null;
                            }
                        }

                        //Add Register fkts to cmds list (setup & start programming)
                        HfNfc_ProgramParams register = new HfNfc_ProgramParams(m_TelidInfo)
                        {
                            SampleTime = new TimeSpan(m_settings.T3xxNfcSampleTimeHours, m_settings.T3xxNfcSampleTimeMinutes, m_settings.T3xxNfcSampleTimeSeconds),
                            LimitMin = m_settings.T3xxNfcLimitMin,
                            LimitMax = m_settings.T3xxNfcLimitMax,
                            TimeStart = StartTime,
                            TimeStop = StopTime,
                            SelectedPhysicalSizes = 0xFFFF
                        };
                        // Offset to future if in past and not right now
                        if (register.TimeStart.CompareTo(DateTime.UtcNow.AddMinutes(1)) <= 0)
                        {
                            // A start time no more than one minute ahead is moved two minutes
                            // ahead, and its whole seconds are then removed. For example, at
                            // 10:00:30 UTC a start of 10:01:00 becomes 10:02:30 and then 10:02:00.
                            register.TimeStart = DateTime.UtcNow.AddMinutes(2); // set to two minutes ahead, seconds remove
                            if (register.TimeStart.Second > 0) { register.TimeStart = register.TimeStart.AddSeconds(-register.TimeStart.Second); }
                        }
                        if (register.TimeStop.CompareTo(register.TimeStart) <= 0)
                        {
                            // A stop time at or before the start is moved to one minute after the
                            // start. For example, a start of 10:02:00 gives a stop of 10:03:00.
                            register.TimeStop = register.TimeStart.AddMinutes(1);
                        }
                        // show error if offset bigger 5 min & old fw
                        if (register.TimeStart.CompareTo(DateTime.UtcNow.AddMinutes(5)) > 0 && m_TelidInfo.HfNfc_IsFwVersion01)
                        {
                            // FW 01 devices reject a start more than five minutes ahead. The throw
                            // is caught by the outer handler, which marks the operation failed and
                            // returns the commands queued so far, including any remark write.
                            Tracer.WriteLine("START with delay selected & TELID doesn't support this!");
                            throw new Exception("START with delay not supported by TELID FW!");
                        }

                        // The payload is appended to m_programBytesToCompare, and the entire list
                        // becomes the payload of the program NDEF record.
                        m_programBytesToCompare.AddRange(register.GetPayloadBytes());
                        {
                            NdefMessageTlv message = new NdefMessageTlv();
                            message.AddRecord(NdefMessageTlv.NDEF_Record.GetExternalTypeRecord("caltatra.de:25SQCMICSN", m_programBytesToCompare.ToArray()));
                            cmds.AddRange(Cmds.Get_TELIDnfc_StartWriteNdef(m_RFIDReader, m_NfcTlvDecoder, message, "Write Block: TELID program", ReaderID.SupportsNewTransparent));
                            cmds.Add(new Command("WAIT", new FixedWaitTime(200))); //Wait some ms before start
                            Tracer.WriteLine("Program write CMD added");
                        }

                        //Add read fkt to cmds list (check if feedback matches)
                        {
                            // The read-back command is built from the decoder state after Clear,
                            // so it starts reading from the decoder's initial position.
                            m_NfcTlvDecoder.Clear();
                            // drop known blocks to have new Setup read back
                            cmds.AddRange(Cmds.Get_TELIDnfc_StartReadNdef(m_RFIDReader, true, m_NfcTlvDecoder.NextBlockToRead, m_NfcTlvDecoder.StillToRead, "TELIDnfc_NDEF SET_CONFIG read feedback", ReaderID.SupportsNewTransparent));
                        }

                        //Add Logging Forms entries
                        m_loggingForm.AddControl("TELID WRITE_NEW_PARAMETERS", this.FindResource("strLF_DescriptionWriteProgramParameters").ToString(),
                            (mailboxBlocks != null && mailboxBlocks.Count > 0) ? default(OperationStates) : OperationStates.RUNNING);
                        // The check entry starts in the default state. The +2 below covers it and
                        // the write-parameters entry.
                        m_loggingForm.AddControl("TELID CHECK_PROGRAMMED OK", this.FindResource("strLF_DescriptionCheckProgramming").ToString());
                        this.ProgressBarIncrementMax(2);
                        //Create program & parameters for PDF report
                        m_progStringTitles  = this.FindResource("strParameters").ToString() + ":\n";
                        m_progStringTitles += "  " + this.FindResource("Label_StartTime").ToString() + "\n";
                        m_progStringTitles += "  " + this.FindResource("strProgram").ToString() + ":\n";
                        if (register.TimeStop.Year > 1900 && register.TimeStop.Year < 2099)
                            { m_progStringTitles += "  " + this.FindResource("Label_StopTime").ToString() + "\n"; }
                        m_progStringTitles += "  " + this.FindResource("GroupBox_Mode").ToString() + ":\n";
                        m_progStringTitles += "  " + this.FindResource("GroupBox_Remarks").ToString() + ":\n";
                        m_progStringTitles += "  " + this.FindResource("GroupBox_LoggingMemory").ToString() + ":\n";
                        // NFC always reports Stop Full as its mode.
                        String mode = "Stop Full"; // Default Mode for NFC
                        m_progStringValues  = "\n";
                        m_progStringValues += register.TimeStart                                            .ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss") + "\n";
                        // The program time shown in the report is decoded from the payload bytes
                        // that were written, not taken from the register object.
                        m_progStringValues += HfNfc_ProgramParams.GetTimeProgram(m_programBytesToCompare.ToArray()).ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss") + "\n";
                        if (register.TimeStop.Year > 1900 && register.TimeStop.Year < 2099)
                            { m_progStringValues += register.TimeStop.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss") + "\n"; }
                        m_progStringValues += mode                                                                + "\n";
                        m_progStringValues += RemarksLengthCounter                                                + "\n";
                        // The measurement count comes from the status that has already been read
                        // into m_TelidInfo.
                        m_progStringValues += String.Format("{0} Meas\n", m_TelidInfo.Hfnfc_Status.MaxNumDatasets);
                        // The sensor title is appended before the sensor text is built. If
                        // ToSensorParamString throws, the exception is swallowed and the title
                        // stays without a value.
                        try
                        {
                            m_progStringTitles += "Sensor: \n";
                            m_progStringValues += "\n" + register.ToSensorParamString();
                        }
                        catch { }
                    } break;
                    case TelidTechnologyType.HfPro:
                    {
                        //Write remarks with NDEF (from addrProgram is done after configure if flags are correct)
                        {
                            // HfPro writes its remarks through NDEF text commands rather than
                            // block writes.
                            m_loggingForm.AddControl("TELID WRITE_REMARKS", this.FindResource("strLF_RemarksWriting").ToString(), default(OperationStates), "", true);
                            ProgressBarIncrementMax(1);
                            // The stored UserMemorySize setting itself is capped at 255.
                            if (m_settings.UserMemorySize > 255) { m_settings.UserMemorySize = 255; }
                            String remarksStr = this.Remarks;
                            // Remarks are cut to 255 characters so the length fits the three-digit
                            // field. For example, "abc" gives the command CMD_WRREMARK_003_abc.
                            if (remarksStr.Length > 255) { remarksStr = remarksStr.Substring(0, 255); }
                            cmds.AddRange(Cmds.Get_TELIDpro_WriteNdefCommand(m_RFIDReader, String.Format("CMD_WRREMARK_{0:D3}_{1}", remarksStr.Length, remarksStr), "TELID write remarks"));
                            // The wait grows with the remark length, at 5 per character. For
                            // example, 100 characters wait 500, and empty remarks wait 0. The
                            // response is then read to confirm it.
                            cmds.Add(new Command("WAIT", new FixedWaitTime(remarksStr.Length * 5 /* TIMEOUT per character */)));
                            cmds.AddRange(Cmds.Get_TELIDpro_ReadNdef(m_RFIDReader, "TELIDpro_NDEF read RES_OK"));
                            cmds.Add(new Command("TELID write remarks COMPLETED"));
                        }

                        //Set Program flags (new programing)
                        Hfpro_Block1Program register = _product.Hfpro_Block1Program;
                        // Only the compressed and out-of-limits flags are set in program block 1
                        // before it is written.
                        register.SetProgramParameters(m_settings.CompressedMode, m_settings.OutOfLimitsMode);
                        cmds.AddRange(Cmds.Get_TELID128_WriteBlock(m_RFIDReader, _product, 1, register.ToArray(), "TELIDpro write program flags"));

                        //Add Logging Forms entries
                        m_loggingForm.AddControl("TELID WRITE_NEW_PARAMETERS", this.FindResource("strLF_DescriptionWriteProgramParameters").ToString());
                        m_loggingForm.AddControl("TELID CHECK_PROGRAMMED OK", this.FindResource("strLF_DescriptionCheckProgramming").ToString());
                        this.ProgressBarIncrementMax(2);

                        //Write SET_LOG command
                        string ProgCmd = Hfpro_HelperFunctions.GetStartLogCmd(StartTime, StopTime);

                        //Create program & parameters for PDF report
                        string progInfoStr = Hfpro_HelperFunctions.GetProgrammedStatusInfo(m_TelidInfo.Hfpro_NdefStatus.RawString, 
                            true, 
                            m_settings.CompressedMode, m_settings.OutOfLimitsMode, 
                            ProgCmd);

                        // The compare list receives the ASCII bytes of the status-info text, while
                        // the command actually sent is ProgCmd.
                        m_programBytesToCompare.AddRange(caltatra.DevTools.Converter.ASCII.ToByteArray(progInfoStr));
                        cmds.AddRange(Cmds.Get_TELIDpro_WriteNdefCommand(m_RFIDReader, ProgCmd, "Write Block: TELID program"));

                        //Read to check on missing acknowledge
                        cmds.AddRange(Cmds.Get_TELIDpro_ReadNdef(m_RFIDReader, "TELIDpro_NDEF read RES_OK"));

                        //Before CHECK PROGRAM
                        cmds.AddRange(GetCheckProgramCommands(_product));

                        //Turn off antenna & LED
                        cmds.AddRange(Cmds.Get_ReaderTurnOffAntennaAndLED(m_RFIDReader));

                        //Read out current values for logging form entry
                        string[] displayInfo = progInfoStr.Split(';');
                        // The status-info text is split on ';', and fields 9 and 10 are parsed as
                        // the start and stop times. Too few fields or text that cannot be parsed
                        // throws, and the outer handler then catches it.
                        DateTime currStart   = DateTime.Parse(displayInfo[9 ]);
                        DateTime currStop    = DateTime.Parse(displayInfo[10]);
                        // After removing the "CMD_STARTLOG_" prefix, the first 10 characters are
                        // joined with the 9 characters that start at index 13, skipping indexes 10
                        // to 12, and the result is parsed as the program time.
                        DateTime currProgram = DateTime.Parse(ProgCmd.Replace("CMD_STARTLOG_", "").Substring(0, 10) + ProgCmd.Replace("CMD_STARTLOG_", "").Substring(13, 9));
                        //Create program & parameters for PDF report
                        m_progStringTitles =  this.FindResource("strParameters").ToString() + ":\n";
                        m_progStringTitles += "  " + this.FindResource("Label_StartTime").ToString() + "\n";
                        m_progStringTitles += "  " + this.FindResource("strProgram").ToString() + ":\n";

                        // The stop time is shown only for years from 1901 to 2098. The same test
                        // is used for the matching value below.
                        if (currStop.Year < 2099 && currStop.Year > 1900)
                            { m_progStringTitles += "  " + this.FindResource("Label_StopTime").ToString() + "\n"; }

                        m_progStringTitles += "  " + this.FindResource("GroupBox_Mode").ToString() + ":\n";
                        m_progStringTitles += "  " + this.FindResource("GroupBox_Remarks").ToString() + ":\n";
                        m_progStringTitles += "  " + this.FindResource("GroupBox_LoggingMemory").ToString() + ":\n";
                        m_progStringValues =  "\n";
                        m_progStringValues += currStart           .ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss") + "\n";
                        m_progStringValues += currProgram         .ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss") + "\n";

                        if (currStop.Year < 2099 && currStop.Year > 1900)
                            { m_progStringValues += currStop      .ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss") + "\n"; }

                        // The mode text is field 3 of the status info, with surrounding spaces
                        // trimmed.
                        m_progStringValues += displayInfo[3].Trim()                                               + "\n";
                        // A mode of Continuous is shown as Stop Full. Replace works on the whole
                        // values string, not only on its last line.
                        if (m_progStringValues.EndsWith("Continuous\n")) { m_progStringValues = m_progStringValues.Replace("Continuous", "Stop Full");} // TELID PRO change to not needed T3xx overview
                        m_progStringValues += RemarksLengthCounter                                                + "\n";
                        // The logging-memory text always uses 507 blocks with compression off,
                        // whatever the settings say.
                        m_progStringValues += AdvancedWindow.GetLoggingMemoryText(_product.EnumType, 0x01FB /* = 507 */, false) + "\n";
                    } break;
                }
            }
            catch (Exception ex)
            {
                // The failure report is wrapped in its own try, so a missing resource or a
                // logging-form error cannot escape the handler.
                try { m_loggingForm.SetOperationFailed(this.FindResource("strLF_EventHandlerException").ToString()); } catch {}
                this.SetTaskbarProgressBar_Error();
                Tracer.WriteLine(ex.ToString()); Tracer.WriteLine(ex.StackTrace);
            }
            // On success this is the full sequence. After an exception it holds whatever was
            // queued before the failure.
            return (cmds.ToArray());
        }


    }
}
