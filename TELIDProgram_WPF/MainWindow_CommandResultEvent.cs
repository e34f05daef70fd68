/*
 * Handles the completion event for each reader command and drives the programming run from it.
 * Every result is traced first. A zero result is routed by operation name: the handler stores the
 * returned block data, advances the logging form and progress bar, or queues the next commands on
 * the reader. A failed result, or a successful one rejected by a check, goes to a shared error
 * path instead. That path applies tag-specific delays, counts search failures, gives up after
 * repeated misses and reports the error code. The handler shares state with the rest of the
 * window: the tag info, the NDEF decoder, the search fail counter, the last error code and the
 * LED-off flag.
 */
using System;
using System.Windows;
using System.Diagnostics;
using System.Threading;

using System.Collections.Generic;


using System.Windows.Media.Animation;

using caltatra.DevTools;
using caltatra.DevTools.Converter;
using caltatra.DevTools.Communication.InterfaceControl;

using caltatra.DevTools.DataStructures;
using caltatra.DevTools.DataStructures.ISO15459;
using caltatra.DevTools.DataStructures.NFC;


using TELIDProtocol.TELID.MemMapPRO;
using TELIDProtocol.TELID.MemMapNfc;
using caltatra.DevTools.DataStructures.NFC.TLV_Blocks;
using static caltatra.DevTools.DataStructures.NFC.TLV_Blocks.NdefMessageTlv;

namespace EldeNex.TELIDProgram_WPF
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>


	public partial class MainWindow : Window
{
		#region Event handler

		/// <summary>
		/// Runs once for every finished reader command. The operation name given to the command
		/// when it was queued selects the branch here, so renaming a command string elsewhere
		/// silently skips its handling. Any exception is caught at the bottom and reported as a
		/// failed operation.
		/// </summary>
		private void IntControl_CommandResultChanged(object sender, CommandResultEventArgs e)
		{
			try
			{
				// Traces every result, including failures, before any branching.
				Tracer.WriteCMD_Result((byte)e.Result, e.OperationName);
				// Set by branches that reject returned data even though the reader reported
				// success, so those cases also run the error path below.
				bool exceptionResult = false;

				// Only a zero result is treated as success; any other code goes straight to the
				// error path.
				if (e.Result == 0)
                {
					// NDEF reads arrive in chunks. While the decoder still expects bytes, another
					// read is queued under the same operation name and the handler returns. The
					// named case below therefore acts only once StillToRead reaches zero, which is
					// why each NFC case checks it again.
					if (e.OperationName.StartsWith("TELIDnfc_NDEF ") && m_NfcTlvDecoder.StillToRead > 0)
                    {
						List<Command> commands = TELIDProtocol.Communication.Cmds.Get_TELIDnfc_StartReadNdef(m_RFIDReader,
							false, m_NfcTlvDecoder.NextBlockToRead, m_NfcTlvDecoder.StillToRead, e.OperationName, TELIDProtocol.ReaderID.SupportsNewTransparent);
						m_RFIDReader.StartSendingCommands(commands);
						return;
                    }
					string commandStr = e.OperationName;
					switch (commandStr)
					{
						// LED commands need no follow-up on success.
						case "turn LED off":
						case "switch LED":
						case "turn LED on":

							break;
						// Several branches below queue a bare Command named "Check failed". Its
						// completion lands here and ends the run: the antenna and LED are switched
						// off, progress is reset and the controls are enabled again.
						case "NOT SUPPORTED":
						case "Wrong sensor parameters":
						case "Check failed":
						case "Cancelled.":
							TurnOffAntennaAndLED();
							ProgressBarReset();
							EnableControls();
							break;
						case "Completed.":
							TurnOffAntennaAndLED();
							ProgressBarReset();
							EnableControls();
							// The program summary is written only when the start option is
							// checked; auto-close runs either way.
							if (IsStartChecked)
							{
								m_loggingForm.AddSummary2ColControl(m_TelidInfo.ProductName + " -- " + this.FindResource("strLF_ProgramCompleted").ToString(), m_progStringTitles, m_progStringValues);
							}
							PerformAutoClose();
							break;
						case "READER-ID":
							TELIDProtocol.ReaderID.UpdateReaderInformation_ReaderID(e.Data.ToArray());
							// This is the only branch that tests the logging form for null before
							// using it.
							if (m_loggingForm != null) m_loggingForm.SetStepOKAY_NextRUNNING("READER_CHECK", string.Format(this.FindResource("strLF_ReaderConnected").ToString(), TELIDProtocol.ReaderID.ReaderIDInt), "", "");
							break;
						case "EEPROM 0xE0":		// Activation Code
						case "EEPROM 0xEF":
							// On a failed compare, a warning is shown and Environment.Exit(0) ends
							// the process, so nothing after it in this call runs.
							if (!e.CompareOK)		// neuer Reader wird gefunden, kein benutzungsrechte vorhanden
							{
								exceptionResult = true;
								Tracer.WriteLine("Reader Freischaltung!");
								ShowMessageBox(this.FindResource("strMessageBox_ReaderFreischaltung").ToString(),
									this.FindResource("strMessageBox_WarningCaption").ToString(), MessageBoxButton.OK, MessageBoxImage.Warning);
								Environment.Exit(0);
							}
							break;
						case ("FREISCHALTUNG Tpro"):
							TELIDProtocol.ReaderID.UpdateReaderInformation_TproActivation(e.Result);
							break;
						case "READER GET HW INFO":
							TELIDProtocol.ReaderID.UpdateReaderInformation_GetHwInfo(e.Data.ToArray());
							break;
						case "EEPROM 0x00-0x3F":
							TELIDProtocol.ReaderID.UpdateReaderInformation_GeneralConfigBytes(e.Data.ToArray());
							bool scanOnlyOnKeyEnabled = TELIDProtocol.ReaderID.IsScanOnlyOnKeyEnabled;
							// In SPC mode, the reader's stop script is queued right after the
							// general config bytes are parsed.
							if (TELIDProtocol.ReaderID.IsSpcMode)
							{
								m_RFIDReader.StartSendingCommands(TELIDProtocol.Communication.Cmds.Get_ReaderStopScript(m_RFIDReader));
							}
							break;
						case "READER READY":
							// Sets the flag that the error path checks before enabling controls
							// for codes 0xfe and 0xff.
							TELIDProtocol.ReaderID.ReaderDetectCompleted = true;
							EnableControls();
							break;
						case "Set TELID EEPROM Address":

							m_loggingForm.SetStepOKAY_NextRUNNING("TELID_EEPROM_ADDR_SET", sSuccess, "", "");
							ProgressBarIncrementValue(1);
							Tracer.WriteLine("TELID EEPROM Address set");
							break;
						case "Search for TELID":
							// The first three data bytes form a big-endian number. For example, 01
							// 02 03 gives 3 + 2*256 + 1*65536 = 66051.
							m_TelidInfo = TELIDProtocol.TELID.TelidInfo.InitFromTelid001((int)e.Data[2] + (int)e.Data[1] * 256 + (int)e.Data[0] * 65536);
							m_loggingForm.SetStepOKAY_NextRUNNING("TELID_SEARCH", string.Format(this.FindResource("strLF_TELIDUIDFoundStringFormat").ToString(), m_TelidInfo.SerialNumberString), "", "");
							ProgressBarIncrementValue(1);
							// A found tag resets the miss counter that the error path uses to give
							// up the search.
							TELIDProtocol.Communication.Cmds.SearchFailCounter = 0;
							m_RFIDReader.StartSendingCommands(TELIDProtocol.Communication.Cmds.Get_TELID_HfProductInfo(m_RFIDReader, true, false));
							break;
						case "Read TELID PCPV":
							// Passes the first three data bytes on as separate values.
							TELID_PcVcRead001(e.Data[0], e.Data[1], e.Data[2]);
							break;
						case "Read Block: TELIDv1 general block":
							m_loggingForm.SetStepOKAY_NextRUNNING("TELID_GENERAL", sSuccess, "", "");
							ProgressBarIncrementValue(1);
							Tracer.WriteLine("General block read");
							// The v1 block steps mark the logged step OK and advance progress by
							// one before storing the data.
							m_TelidInfo.SetHfv1_Block0General(e.Data);
							break;
						case "Read Block: TELIDv1 status block":
							m_loggingForm.SetStepOKAY_NextRUNNING("TELID_STATE", sSuccess, "", "");
							ProgressBarIncrementValue(1);
							Tracer.WriteLine("Status block read");
							m_TelidInfo.SetHfv1_BlockFEStatus(e.Data);
							break;
						// The sleep variant stores the status block without touching the logging
						// steps or the progress bar.
						case "TELIDv1 status block sleep":
							Tracer.WriteLine("Status sleep block read");
							m_TelidInfo.SetHfv1_BlockFEStatus(e.Data);
							break;

						case "Read Block: TELIDv2 sensor block":
							// CompareOK false means the returned block header did not match. The
							// first three bytes are shown as hex, traced against the expected
							// sequence and written to the wrong-block log. The data is not stored,
							// and exceptionResult sends the call down the error path.
							if (!e.CompareOK)
							{
								exceptionResult = true;
								m_loggingForm.UpdateStep("TELID_SENSOR", string.Format(this.FindResource("strLF_WrongBlockStringFormat").ToString(), HEXString.FromByteArray(e.Data.GetRange(0, 3).ToArray(), " ")));
								Tracer.WriteLine("Wrong block: " + HEXString.FromByteArray(e.Data.GetRange(0, 3).ToArray(), " ") + ", Expected: 00 06 06");
								GlobalSettings.WrongBlockErrorLogger.LogError(m_TelidInfo.ProductName,
									HEXString.FromByteArray(e.Data.GetRange(0, 3).ToArray(), " "), "00 06 06");
							}
							else
							{
								m_loggingForm.SetStepOKAY_NextRUNNING("TELID_SENSOR", sSuccess, "", "");
								ProgressBarIncrementValue(1);
								Tracer.WriteLine("Sensor block read");
								m_TelidInfo.SetHfv2_Block6Sensor(e.Data);
							}
							break;
						case "Read Block: TELIDv2 general block":
							if (!e.CompareOK)
							{
								exceptionResult = true;
								m_loggingForm.UpdateStep("TELID_GENERAL", string.Format(this.FindResource("strLF_WrongBlockStringFormat").ToString(), HEXString.FromByteArray(e.Data.GetRange(0, 3).ToArray(), " ")));
								Tracer.WriteLine("Wrong block: " + HEXString.FromByteArray(e.Data.GetRange(0, 3).ToArray(), " ") + ", Expected: 00 00 01");
								GlobalSettings.WrongBlockErrorLogger.LogError(m_TelidInfo.ProductName,
									HEXString.FromByteArray(e.Data.GetRange(0, 3).ToArray(), " "), "00 00 01");
							}
							else
							{
								m_loggingForm.SetStepOKAY_NextRUNNING("TELID_GENERAL", sSuccess, "", "");
								ProgressBarIncrementValue(1);
								Tracer.WriteLine("General block read");
								m_TelidInfo.SetHfv2_Block0General(e.Data);
							}
							break;
						case "Read Block: TELIDv2 status block":
							if (!e.CompareOK)
							{
								exceptionResult = true;
								m_loggingForm.UpdateStep("TELID_STATE", string.Format(this.FindResource("strLF_WrongBlockStringFormat").ToString(), HEXString.FromByteArray(e.Data.GetRange(0, 3).ToArray(), " ")));
								Tracer.WriteLine("Wrong block: " + HEXString.FromByteArray(e.Data.GetRange(0, 3).ToArray(), " ") + ", Expected: 00 05 05");
								GlobalSettings.WrongBlockErrorLogger.LogError(m_TelidInfo.ProductName,
									HEXString.FromByteArray(e.Data.GetRange(0, 3).ToArray(), " "), "00 05 05");
							}
							else
							{
								m_loggingForm.SetStepOKAY_NextRUNNING("TELID_STATE", sSuccess, "", "");
								ProgressBarIncrementValue(1);
								Tracer.WriteLine("Status block read");
								m_TelidInfo.SetHfv2_Block5Status(e.Data);
							}
							break;
						// Same header check as the status block, but a successful read updates no
						// logging step.
						case "TELIDv2 status block sleep":
							if (!e.CompareOK)
							{
								exceptionResult = true;
								m_loggingForm.UpdateStep("TELID SET_SLEEP",string.Format(this.FindResource("strLF_WrongBlockStringFormat").ToString(), HEXString.FromByteArray(e.Data.GetRange(0, 3).ToArray(), " ")));
								Tracer.WriteLine("Wrong block: " + HEXString.FromByteArray(e.Data.GetRange(0, 3).ToArray(), " ") + ", Expected: 00 05 05");
								GlobalSettings.WrongBlockErrorLogger.LogError(m_TelidInfo.ProductName,
									HEXString.FromByteArray(e.Data.GetRange(0, 3).ToArray(), " "), "00 05 05");
							}
							else
							{
								Tracer.WriteLine("Status block read sleep");
								m_TelidInfo.SetHfv2_Block5Status(e.Data);
							}
							break;

						case "Search for TELID300pro":
							// A missing payload is ignored, without counting it as a miss.
							if (e.Data == null)	break;
							// Drops the first two bytes and the last byte before decoding the
							// ASCII UID. For example, a 10-byte payload keeps indices 2 to 8,
							// which is 7 characters.
							UID_QCMICS uidQC = new UID_QCMICS(ASCII.FromByteArray(e.Data.GetRange(2, e.Data.Count - 3)));
							if (uidQC != null)
							{
								TELIDProtocol.Communication.Cmds.SearchFailCounter = 0;
								TELID_PcVcReadPro(uidQC);
							}
							else
							{
								TELIDProtocol.Communication.Cmds.SearchFailCounter += 1;
							}
							break;
						case "TELID300pro Status NDEF":
							try
							{
								// A payload that fails to parse is swallowed, leaving the previous
								// NDEF status in place.
								m_TelidInfo.Hfpro_NdefStatus = new Hfpro_NdefStatus(e.Data.ToArray());
							}
							catch { }
							break;
						case "Read Block: TELIDpro general block":
							if (!e.CompareOK)
							{ 
								exceptionResult = true;
								m_loggingForm.UpdateStep("TELID_GENERAL", string.Format(this.FindResource("strLF_WrongBlockStringFormat").ToString(), HEXString.FromByteArray(e.Data.GetRange(0, 3).ToArray(), " ")));
								Tracer.WriteLine("Wrong block: " + HEXString.FromByteArray(e.Data.GetRange(0, 3).ToArray(), " ") + ", Expected: 00 00 00 00");
								GlobalSettings.WrongBlockErrorLogger.LogError(m_TelidInfo.ProductName,
									HEXString.FromByteArray(e.Data.GetRange(0, 4).ToArray(), " "), "00 00 00 00");
							}
							else
							{
								m_loggingForm.SetStepOKAY_NextRUNNING("TELID_GENERAL", sSuccess, "", "");
								ProgressBarIncrementValue(1);
								Tracer.WriteLine("General block read");
								m_TelidInfo.SetHfpro_Block0General(e.Data);
							}
							break;
						case "Read Block: TELIDpro programming data":
							if (!e.CompareOK) 
							{ 
								exceptionResult = true;
								// Programming data has no step of its own, so a mismatch only
								// updates the running step's text.
								m_loggingForm.UpdateRunning(string.Format(this.FindResource("strLF_WrongBlockStringFormat").ToString(), HEXString.FromByteArray(e.Data.GetRange(0, 3).ToArray(), " ")));
								Tracer.WriteLine("Wrong block: " + HEXString.FromByteArray(e.Data.GetRange(0, 3).ToArray(), " ") + ", Expected: 00 00 00 01");
								GlobalSettings.WrongBlockErrorLogger.LogError(m_TelidInfo.ProductName,
									HEXString.FromByteArray(e.Data.GetRange(0, 4).ToArray(), " "), "00 00 00 01");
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
								exceptionResult = true;
								m_loggingForm.UpdateStep("TELID_SENSOR", string.Format(this.FindResource("strLF_WrongBlockStringFormat").ToString(), HEXString.FromByteArray(e.Data.GetRange(0, 3).ToArray(), " ")));
								Tracer.WriteLine("Wrong block: " + HEXString.FromByteArray(e.Data.GetRange(0, 4).ToArray(), " ") + ", Expected: 00 00 00 02");
								GlobalSettings.WrongBlockErrorLogger.LogError(m_TelidInfo.ProductName,
									HEXString.FromByteArray(e.Data.GetRange(0, 4).ToArray(), " "), "00 00 00 02");
							}
							else
							{
								Tracer.WriteLine("Sensor block read");
								m_TelidInfo.SetHfpro_Block2Sensor(e.Data);
							}
							break;
						case "Read Block: TELIDpro status block":
							if (!e.CompareOK)
							{
								exceptionResult = true;
								m_loggingForm.UpdateStep("TELID_STATE", string.Format(this.FindResource("strLF_WrongBlockStringFormat").ToString(), HEXString.FromByteArray(e.Data.GetRange(0, 3).ToArray(), " ")));
								Tracer.WriteLine("Wrong block: " + HEXString.FromByteArray(e.Data.GetRange(0, 4).ToArray(), " ") + ", Expected: 00 00 00 03");
								GlobalSettings.WrongBlockErrorLogger.LogError(m_TelidInfo.ProductName,
									HEXString.FromByteArray(e.Data.GetRange(0, 4).ToArray(), " "), "00 00 00 03");
							}
							else
							{
								Tracer.WriteLine("Status block read");
								m_TelidInfo.SetHfpro_Block3Status(e.Data);
							}
							break;
						case "Read Block: TELID limit data":
							if (!e.CompareOK)
							{
								exceptionResult = true;
								m_loggingForm.UpdateRunning(string.Format(this.FindResource("strLF_WrongBlockStringFormat").ToString(), HEXString.FromByteArray(e.Data.GetRange(0, 3).ToArray(), " ")));
								Tracer.WriteLine("Wrong block: " + HEXString.FromByteArray(e.Data.GetRange(0, 4).ToArray(), " ") + ", Expected: 00 00 00 04");
								GlobalSettings.WrongBlockErrorLogger.LogError(m_TelidInfo.ProductName,
									HEXString.FromByteArray(e.Data.GetRange(0, 4).ToArray(), " "), "00 00 00 04");
							}
							else
							{
								// A successful limit block read marks the TELID_STATE step and
								// advances progress.
								m_loggingForm.SetStepOKAY_NextRUNNING("TELID_STATE", sSuccess, "", "");
								ProgressBarIncrementValue(1);
								Tracer.WriteLine("Status block read");
								m_TelidInfo.SetHfpro_Block4Limits(e.Data);
							}
							break;
						case "TELIDpro_NDEF read RES_OK":
							List<NDEF_Record> recordsRES = Hfpro_HelperFunctions.DecodeNdefRecordsFromReadContents(e.Data);
							// Fails only when exactly one record is decoded and its payload does
							// not start with "RES_OK". With zero or several records, the else
							// branch runs instead. On failure, a "Check failed" command is queued
							// to finish the run.
							if (recordsRES.Count == 1 && !recordsRES[0].GetPayloadString().StartsWith("RES_OK"))
							{
								m_loggingForm.SetOperationFailed(this.FindResource("strLF_ErrorParameters").ToString());
								SetTaskbarProgressBar_Error();
								List<Command> commands = new List<Command> { new Command("Check failed") };
								m_RFIDReader.StartSendingCommands(commands);
							}
							else if (!IsStartChecked)
							{
								m_loggingForm.SetStepOKAY_NextRUNNING("TELID SET_SLEEP", sSuccess, "", "");
								ProgressBarIncrementValue(1);
							}
							break;

						case "Search for TELID UHF":
							// The protocol type is set to 4 on the connection settings before the
							// UHF UID is selected from the reply.
							m_RFIDReader.ConnectionSettings.ProtocolType = 4;
							UID_QCMICS uid = GetSelectedUhfTelid(e.Data.ToArray());
							if (uid != null)
							{
								TELIDProtocol.Communication.Cmds.SearchFailCounter = 0;
								TELID_PcVcReadUhf(uid);
							}
							else
							{
								TELIDProtocol.Communication.Cmds.SearchFailCounter += 1;
							}
							break;
						case "TELID UHF TRNSF_ReadDownloadRegister":
							// Acts only when the compare fails and data is present. The first two
							// bytes are read big-endian, so 80 00 gives 0x8000 and selects -2,
							// while every other value selects -3.
							if (!e.CompareOK && e.Data != null)
							{
								int ret = e.Data[0] * 256 + e.Data[1];
								switch (ret)
								{
									case 0:
										m_RFIDReader.SetModifyCommandPointer(-3);
										break;
									case 0x8000:
										m_RFIDReader.SetModifyCommandPointer(-2);
										break;
									default:
										m_RFIDReader.SetModifyCommandPointer(-3);
										break;
								}
							}
							break;

						case "TELID.nfc Transparent Select":
							m_loggingForm.UpdateRunning(this.FindResource("strLF_TELIDnfcFound").ToString());
							break;
						case "Search for TELID.nfc":
							// A fresh decoder is created for each found tag, so no bytes from an
							// earlier tag are carried over. Thread.Sleep blocks this handler for
							// 300 ms before the next commands are queued.
							m_NfcTlvDecoder = new NfcTlvDecoder(2);
							System.Threading.Thread.Sleep(300);
							// The LED commands and the start of the NDEF read go into one list, so
							// the reader sends them in that order.
							List<Command> totalCommands = new List<Command>();
							totalCommands.AddRange(TELIDProtocol.Communication.Cmds.Get_ReaderTurnOnLED(m_RFIDReader));		// neuerdings erst NACH dem Transparent Select anschalten!
							totalCommands.AddRange(TELIDProtocol.Communication.Cmds.Get_TELIDnfc_StartReadNdef(m_RFIDReader,
								false, m_NfcTlvDecoder.NextBlockToRead, m_NfcTlvDecoder.StillToRead, "TELIDnfc_NDEF Read PC+PV+SerNo", TELIDProtocol.ReaderID.SupportsNewTransparent));
							m_RFIDReader.StartSendingCommands(totalCommands);
							break;
						case "TELIDnfc_NDEF Read PC+PV+SerNo":
							// This is true only when the whole NDEF message has been read and
							// TELID_PcVcReadNfc rejects its records. While chunks are still
							// pending, nothing happens.
							bool askTelidTypeAgain = ((m_NfcTlvDecoder.StillToRead <= 0) && !TELID_PcVcReadNfc(m_NfcTlvDecoder.GetNdefRecordsOfFirstNdefMessage()));
							if (askTelidTypeAgain)
							{
								exceptionResult = true;
								// Replaces the result code so the error path reports this value
								// instead of zero.
								e.Result = 36; // Problem with NFC Transparent Select, 38h is not really true as command CRC fails, but 24h would fit best
							}
							break;
						case "TELIDnfc_NDEF Read TELID.nfc Status":
							if (m_NfcTlvDecoder.StillToRead <= 0)
							{
								m_TelidInfo.SetHfnfc_Status(m_NfcTlvDecoder.GetNdefRecordsOfFirstNdefMessage());
								m_loggingForm.SetStepOKAY_NextRUNNING("TELID_STATE", sSuccess, "", "");
								ProgressBarIncrementValue(1);
								// Queues a bare "TELID status read" command, whose completion
								// calls TELID_ParametersRead in the case further down.
								m_RFIDReader.StartSendingCommands(new List<Command> { new Command("TELID status read") });
							}
							break;
						case "TELIDnfc_NDEF AUTHENTICATE STATUS for Start":
						case "TELIDnfc_NDEF AUTHENTICATE STATUS for Stop":
							if (m_NfcTlvDecoder.StillToRead <= 0)
							{
								// The flag is true for the "for Start" variant and false for "for
								// Stop".
								TELID_NfcSetPwdCompleted(m_NfcTlvDecoder, e.OperationName.CompareTo("TELIDnfc_NDEF AUTHENTICATE STATUS for Start")==0);
							}
							break;
						case "TELIDnfc_NDEF SET_CONFIG read feedback":
							if (m_NfcTlvDecoder.StillToRead <= 0)
							{
								NDEF_Record[] records = m_NfcTlvDecoder.GetNdefRecordsOfFirstNdefMessage();
								// Accepts the feedback only when the first record's payload is
								// exactly 6 bytes, starts with 'I' and has 1 as its second byte.
								// The check-program commands are then queued and the decoder is
								// cleared for that read.
								if(records.Length >= 1 && records[0].PayloadBytes != null && records[0].PayloadBytes.Length == 6 && records[0].PayloadBytes[0] == 'I' && records[0].PayloadBytes[1] == 1)
								{
									m_RFIDReader.StartSendingCommands(GetCheckProgramCommands_NFC());
									m_NfcTlvDecoder.Clear();
								}
								else
								{
									m_loggingForm.SetOperationFailed(this.FindResource("strLF_ErrorParameters").ToString());
									SetTaskbarProgressBar_Error();
									m_RFIDReader.StartSendingCommands(new List<Command> { new Command("Check failed") });
								}
							}
							break;
						case "TELIDnfc_NDEF STOP read feedback":
							if (m_NfcTlvDecoder.StillToRead <= 0)
							{
								// Same shape check as the SET_CONFIG feedback, but the first
								// payload byte must be 'Q'. On success, the sleep step is marked
								// OK before the check-program commands are queued.
								if (m_NfcTlvDecoder.GetNdefRecordsOfFirstNdefMessage().Length >= 1 && 
									m_NfcTlvDecoder.GetNdefRecordsOfFirstNdefMessage()[0].PayloadBytes != null && 
									m_NfcTlvDecoder.GetNdefRecordsOfFirstNdefMessage()[0].PayloadBytes.Length == 6 &&
									m_NfcTlvDecoder.GetNdefRecordsOfFirstNdefMessage()[0].PayloadBytes[0] == 'Q' && m_NfcTlvDecoder.GetNdefRecordsOfFirstNdefMessage()[0].PayloadBytes[1] == 1)
								{
									m_loggingForm.SetStepOKAY_NextRUNNING("TELID SET_SLEEP", sSuccess, "", "");
									ProgressBarIncrementValue(1);
									m_RFIDReader.StartSendingCommands(GetCheckProgramCommands_NFC());
									m_NfcTlvDecoder.Clear();
								}
								else
								{
									m_loggingForm.SetOperationFailed(this.FindResource("strLF_ErrorParameters").ToString());
									SetTaskbarProgressBar_Error();
									m_RFIDReader.StartSendingCommands(new List<Command> { new Command("Check failed") });
								}
							}
							break;
						case "TELIDnfc_NDEF read UID NDEF for RESTART (because of MessageBox)":
							if (m_NfcTlvDecoder.StillToRead <= 0)
							{
								// Clearing comes before NextBlockToRead and StillToRead are read
								// for the new command, so the status read is built from the
								// cleared decoder.
								m_NfcTlvDecoder.Clear();
								m_RFIDReader.StartSendingCommands(TELIDProtocol.Communication.Cmds.Get_TELIDnfc_StartReadNdef(m_RFIDReader,
										false, m_NfcTlvDecoder.NextBlockToRead, m_NfcTlvDecoder.StillToRead, "TELIDnfc_NDEF read Status for RESTART (because of MessageBox)", TELIDProtocol.ReaderID.SupportsNewTransparent));
							}
							break;
						case "TELIDnfc_NDEF read Status for RESTART (because of MessageBox)":
							if (m_NfcTlvDecoder.StillToRead <= 0)
							{
								bool telidnfcSleepFound = false;
								NDEF_Record[] records = m_NfcTlvDecoder.GetNdefRecordsOfFirstNdefMessage();
								// A restart is accepted only when at least three records are
								// present and the third one's response type is STOP_MEASURE.
								// Anything else is logged as a parameter error and ends the run
								// through "Check failed".
								if(records.Length>= 3 && HfNfc_ResponseFunctions.GetResponseType(records[2].PayloadBytes) == HfNfc_ResponseType.STOP_MEASURE)
								{
									m_loggingForm.SetStepOKAY_NextRUNNING("TELID.nfc RESTARTING", sSuccess, "", "");
									ProgressBarIncrementValue(1);
									m_RFIDReader.StartSendingCommands(new List<Command>(GetStartLoggingCommands(m_TelidInfo, false)));
									Tracer.WriteLine("Start sending commands to Start/Stop logging");
									telidnfcSleepFound = true;
								}
								if (!telidnfcSleepFound)
								{
									m_loggingForm.SetOperationFailed(this.FindResource("strLF_ErrorParameters").ToString());
									SetTaskbarProgressBar_Error();
									m_RFIDReader.StartSendingCommands(new List<Command> { new Command("Check failed") });
								}
							}
							break;
						case "TELIDnfc_NDEF read UID for CheckProgram":
							if (m_NfcTlvDecoder.StillToRead <= 0)
							{
								
								bool nfcRead = false;
								NDEF_Record[] records = m_NfcTlvDecoder.GetNdefRecordsOfFirstNdefMessage();
								// A null or empty record array counts as "not read".
								if (records != null && records.Length > 0)
								{
									nfcRead = true;
								}
								m_NfcTlvDecoder.Clear();
								// When records were found, the check-program read follows.
								// Otherwise the same read is queued again under this operation
								// name, so it repeats until the message has records.
								if (nfcRead)
								{
									m_RFIDReader.StartSendingCommands(TELIDProtocol.Communication.Cmds.Get_TELIDnfc_StartReadNdef(m_RFIDReader,
										false, m_NfcTlvDecoder.NextBlockToRead, m_NfcTlvDecoder.StillToRead, "TELIDnfc_NDEF TELIDnfc check programm", TELIDProtocol.ReaderID.SupportsNewTransparent));
								}
								else
								{
									m_RFIDReader.StartSendingCommands(TELIDProtocol.Communication.Cmds.Get_TELIDnfc_StartReadNdef(m_RFIDReader,
										false, m_NfcTlvDecoder.NextBlockToRead, m_NfcTlvDecoder.StillToRead, e.OperationName, TELIDProtocol.ReaderID.SupportsNewTransparent));
								}
							}
							break;
						case "TELIDv1 check programm":
							TELID_ProgramCheck(e.Data.ToArray());
							break;
						case "TELIDv2 check programm":
							if (!e.CompareOK)
							{
								exceptionResult = true;
								m_loggingForm.UpdateRunning(string.Format(this.FindResource("strLF_WrongBlockStringFormat").ToString(), HEXString.FromByteArray(e.Data.GetRange(0, 3).ToArray(), " ")));
								Tracer.WriteLine("Wrong block: " + HEXString.FromByteArray(e.Data.GetRange(0, 3).ToArray(), " ") + ", Expected: 00 05 05");
								GlobalSettings.WrongBlockErrorLogger.LogError(m_TelidInfo.ProductName,
									HEXString.FromByteArray(e.Data.GetRange(0, 3).ToArray(), " "), "00 05 05");
							}
							else
							{
								TELID_ProgramCheck(e.Data.ToArray());
							}
							break;
						case "TELIDnfc_NDEF TELIDnfc check programm":
							if (m_NfcTlvDecoder.StillToRead <= 0)
							{
								NDEF_Record[] records = m_NfcTlvDecoder.GetNdefRecordsOfFirstNdefMessage();
								// The program check uses the payload of the third record.
								TELID_ProgramCheck(records[2].PayloadBytes);
							}
							break;
						case "TELIDpro check program":
							TELID_ProgramCheck(e.Data.ToArray());
							break;
						case "TELID status read":
							TELID_ParametersRead();
							break;
						case "Write Block: TELID program":
							m_loggingForm.SetStepOKAY_NextRUNNING("TELID WRITE_NEW_PARAMETERS", sSuccess, "", "");
							ProgressBarIncrementValue(1);
							break;
						case "Write Block: TELID general":
							m_loggingForm.SetStepOKAY_NextRUNNING("TELID WRITE_GENERAL", sSuccess, "", "");
							ProgressBarIncrementValue(1);
							break;
						case "TELID write remarks COMPLETED":
							m_loggingForm.SetStepOKAY_NextRUNNING("TELID WRITE_REMARKS", sSuccess, "", "");
							ProgressBarIncrementValue(1);
							break;
						case "TELID write remarks":
							// The block counter advances on each written remarks block.
							m_currentRemarksBlock++;
							ProgressBarIncrementValue(1);
							// With more than one block, the step shows a percentage, computed with
							// integer division. For example, block 3 of 8 gives 300/8 = 37 %. A
							// single block just clears the running text.
							if (m_TotalnumRemarksBlocks > 1)
							{
								int remarksProgessPercent = (m_currentRemarksBlock * 100) / m_TotalnumRemarksBlocks;
								m_loggingForm.UpdateStepWithProgressBar("TELID WRITE_REMARKS"
									, string.Format("{0} %", remarksProgessPercent), remarksProgessPercent, 100);
							}
							else
							{
								m_loggingForm.UpdateRunning("");
							}
							break;
						case "TELID set to sleep":
							m_loggingForm.UpdateRunning("");
							break;
						case "TELID check sleep":
							TELID_SleepCheck();
							break;
						case "TELID read initialization block (iID-L)":
							m_TelidInfo.AddInitBytes(e.Data.ToArray());
							Tracer.WriteLine("Initialization read");
							break;
						case "TELID read calibration block ":
							m_TelidInfo.AddCalibrationBytes(e.Data.ToArray());
							Tracer.WriteLine("Calibration read");
							break;
						case "get sensor programmed parameters":
							// The header check runs only when PerformBlockNumberCheck is set.
							// Unlike the block reads above, the sensor values are still parsed
							// after a mismatch.
							if (m_TelidInfo.PerformBlockNumberCheck && !e.CompareOK)
							{
								exceptionResult = true;
								m_loggingForm.UpdateRunning(string.Format(this.FindResource("strLF_WrongBlockStringFormat").ToString(), HEXString.FromByteArray(e.Data.GetRange(0, 3).ToArray(), " ")));
								Tracer.WriteLine("Wrong block: " + HEXString.FromByteArray(e.Data.GetRange(0, 3).ToArray(), " ") + ", Expected: 00 06 06");
								GlobalSettings.WrongBlockErrorLogger.LogError(m_TelidInfo.ProductName,
									HEXString.FromByteArray(e.Data.GetRange(0, 3).ToArray(), " "), "00 06 06");
							}
							TELID_SensorConfiguredRead(e.Data.ToArray());
							break;
						case ("DISPOSE"):
							// Disposes the tracer; Tracer.WriteLine calls follow in the error and
							// exception paths.
							Tracer.Dispose();
							break;
						default:
							//UHF
							if (e.OperationName.StartsWith("TELID UHF Write Transfer Block. Word: 0x"))
							{
								m_loggingForm.UpdateRunning("");
							}

							//NFC
							if (e.OperationName.StartsWith("TELID.nfc Read NDEF Bytes. Page: 0x"))
							{
								// Each NDEF page read feeds its bytes into the decoder. This is
								// how StillToRead counts down for the named NDEF operations above.
								if (e.Data != null)
								{
									m_NfcTlvDecoder.AddReadBytes(e.Data.ToArray());
								}
							}
							break;
					}
				}
				else exceptionResult = true;

				if (exceptionResult)
				{
					// The extra wait applies only when IsNot700Reader is false and tag info
					// exists: 70 ms for v1 tags and 40 ms for v2 and UHF tags. Other tag types get
					// no delay.
					if (!TELIDProtocol.ReaderID.IsNot700Reader && m_TelidInfo != null)
					{
						switch (m_TelidInfo.TelidTechno)
						{
							case TELIDProtocol.TELID.TelidTechnologyType.Hf001_v1:
								Tracer.WriteLine("Waiting 70ms");
								Thread.Sleep(70);
								break;
							case TELIDProtocol.TELID.TelidTechnologyType.Hf001_v2:
							case TELIDProtocol.TELID.TelidTechnologyType.Uhf:
								Tracer.WriteLine("Waiting 40ms");
								Thread.Sleep(40);
								break;
						}
					}

					// The search is abandoned only when both limits are exceeded: more than 40
					// counted misses and more than 10 seconds since m_StartSearchTime.
					if ((TELIDProtocol.Communication.Cmds.SearchFailCounter > 40) && ((DateTime.Now - m_StartSearchTime).TotalSeconds > 10))
					{
						// 84 and 86 equal the 0x54 and 0x56 codes handled for the UHF search
						// below, and 38 equals 0x26. All three are reported as 36.
						if (e.Result == 84 || e.Result == 86 || e.Result == 38)
						{
							e.Result = 36;
						}
						m_loggingForm.SetOperationFailed(string.Format(this.FindResource("strLF_OperationFailedStringFormat").ToString(), e.Result));
						SetTaskbarProgressBar_Error();
						Tracer.WriteLine("TELID not found");
						// After cancelling, the fail counter is reset so a new search starts from
						// zero. The return skips the per-operation handling and the LED check
						// below.
						m_RFIDReader.CancelOperation();
						m_turnLEDOff = true;
						EnableControls();
						TELIDProtocol.Communication.Cmds.SearchFailCounter = 0;
						return;
					}

					else
					{
						// The result code is examined before the operation name. 0xfe only
						// re-enables controls once reader detection is done, and 0xff reports the
						// stored m_LastErrorCode and returns. Every other code is saved as the
						// last error code.
						switch (e.Result)
						{
							case 0xfe://EXIT_ON_ERROR_HIDE_LED:
								if (TELIDProtocol.ReaderID.ReaderDetectCompleted)
								{
									EnableControls();
								}
								break;
							case 0xff://OPERATION_COMPLETED:
								m_loggingForm.SetOperationFailed(string.Format(this.FindResource("strLF_OperationFailedStringFormat").ToString(), m_LastErrorCode));
								m_turnLEDOff = true;
								if (TELIDProtocol.ReaderID.ReaderDetectCompleted)
								{
									EnableControls();
								}
								return;
							default:
								m_LastErrorCode = (byte)e.Result;
								break;
						}

						string commandStr = e.OperationName;
						switch (commandStr)
						{
							case "Search for TELID":
							case "Search for TELID.nfc":
							case "Search for TELID300pro":
								// In scan-only-on-key mode, 0x26 is ignored without counting a
								// miss, and 0x5c shows the waiting-for-trigger text. Any other
								// code stores 0x24 and counts a miss.
								if (TELIDProtocol.ReaderID.IsScanOnlyOnKeyEnabled)
								{
									switch (e.Result)
									{
										case 0x26:
											break;
										case 0x5c://TRIGGER_SCAN:
											m_loggingForm.UpdateRunning(this.FindResource("strLF_WaitingForTriggerKey").ToString());
											break;
										default:
											m_LastErrorCode = 0x24;
											TELIDProtocol.Communication.Cmds.SearchFailCounter++;
											break;
									}
								}
								else
								{
									// Without key scanning, every failed search counts as a miss.
									// 0x26 is stored as 0x24, and other codes are shown in the
									// running step.
									if (e.Result == 0x26)
									{
										m_LastErrorCode = 0x24;
									}
									else
									{
										m_loggingForm.UpdateRunning(string.Format(this.FindResource("strLF_OperationRunningErrorStringFormat").ToString(), e.Result));
									}
									TELIDProtocol.Communication.Cmds.SearchFailCounter++;
								}
								break;
							case "Search for TELID UHF":
								// Same rules as the HF searches, with 0x54 and 0x56 taking the
								// role of 0x26.
								if (TELIDProtocol.ReaderID.IsScanOnlyOnKeyEnabled)
								{
									switch (e.Result)
									{
										case 0x54: //TIKUT_PROTOCOL_NO_REPLY
										case 0x56: //TIKUT_PROTOCOL_WRONG_LENGTH_PADFRAME:
											break;
										case 0x5c://TRIGGER_SCAN:
											m_loggingForm.UpdateRunning(this.FindResource("strLF_WaitingForTriggerKey").ToString());
											break;
										default:
											m_LastErrorCode = 0x24;
											TELIDProtocol.Communication.Cmds.SearchFailCounter++;
											break;
									}
								}
								else
								{
									switch (e.Result)
									{
										case 0x54: //TIKUT_PROTOCOL_NO_REPLY
										case 0x56: //TIKUT_PROTOCOL_WRONG_LENGTH_PADFRAME:
											m_LastErrorCode = 0x24;
											break;
										default:
											m_loggingForm.UpdateRunning(string.Format(this.FindResource("strLF_OperationRunningErrorStringFormat").ToString(), e.Result));
											break;
									}
									TELIDProtocol.Communication.Cmds.SearchFailCounter++;
								}
								break;
							case "Set TELID EEPROM Address":
								// For T341_1024 and T343_1024, a failed address set is tolerated
								// silently. For every other type, the step shows the failure,
								// progress advances and the handler returns.
								switch (m_TelidInfo.EnumType)
								{
									case TELIDProtocol.SupportedTELIDConstants.SupportedTELID_Enum.T341_1024:
										break;
									case TELIDProtocol.SupportedTELIDConstants.SupportedTELID_Enum.T343_1024:
										break;
									default:
										m_loggingForm.SetStepOKAY_NextRUNNING("TELID_EEPROM_ADDR_SET", string.Format(this.FindResource("strLF_OperationFailedStringFormat").ToString(), e.Result), "", "");
										ProgressBarIncrementValue(1);
										return;
								}
								break;
							case "TELID UHF Check data uploaded":
								TELIDProtocol.Communication.UhfTransferCmds.DataNotUploadedCounter++;
								// On the sixth counted failure, -2 is passed to
								// SetModifyCommandPointer and the counter starts over.
								if (TELIDProtocol.Communication.UhfTransferCmds.DataNotUploadedCounter > 5)
								{
									m_RFIDReader.SetModifyCommandPointer(-2);
									TELIDProtocol.Communication.UhfTransferCmds.DataNotUploadedCounter = 0;
								}
								break;
							// Failures of LED, display and close commands are not reported on the
							// logging form.
							case "switch LED":
							case "turn LED off":
							case "turn LED on":
							case "Set Display":
							case "Clear Display":
							case "TELID300pro CLOSE":
								break;
							default:
								// Reporting failures are swallowed so that one bad step cannot
								// throw from the error path.
								try
								{
									m_loggingForm.UpdateRunning(string.Format(this.FindResource("strLF_OperationRunningErrorStringFormat").ToString(), e.Result));
								}
								catch { }
								break;
						}
					}
					// Both places that set m_turnLEDOff in this handler return before reaching
					// this check. The flag therefore comes from an earlier call, and a later 0xfe
					// result switches the antenna and LED off.
					if (m_turnLEDOff && e.Result == 0xfe)
					{
						TurnOffAntennaAndLED();
					}
				}
			}
			catch (Exception ex)
			{
				// The failure report is wrapped in its own try so that switching off the antenna
				// and LED and tracing the exception still run if the logging form throws.
				try
				{
					m_loggingForm.SetOperationFailed(this.FindResource("strLF_EventHandlerException").ToString());
					SetTaskbarProgressBar_Error();
				}
				catch
				{ 
				}
				TurnOffAntennaAndLED();
				Tracer.WriteLine(ex.ToString());
				Tracer.WriteLine(ex.StackTrace);
			}
		}

		#endregion
	}
}
