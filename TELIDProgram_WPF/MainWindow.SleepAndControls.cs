/*
 * Builds the reader command sequences that put a TELID logger to sleep and check its programmed
 * state, and handles the main window controls for choosing the TELID type, start and stop times
 * and remarks, and for starting a search. Each command builder fills a list for the reader to
 * send. If it throws, it marks the logging form as failed, switches the taskbar progress to error
 * and returns whatever commands it had already collected. Choosing a TELID sets
 * m_UsedTelidSettings.LastUsedTELID and m_selectedLogSize, which the remarks counter and the time
 * checks then read. Start Program and Auto Detect both clear the log, reset the search counter,
 * disable the controls and queue the search commands; they differ in m_detectPressed and in the
 * extra resets and time check that Start Program does.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

using caltatra.DevTools.Communication.InterfaceControl;
using caltatra.DevTools.Communication.Protocols.iIDv4;
using caltatra.DevTools.DataStructures.NFC;
using EldeNex.WorkFlowControl_WPF;
using TELIDProtocol;
using TELIDProtocol.Communication;
using TELIDProtocol.TELID;
using TELIDProtocol.TELID.Helpers;

using caltatra.DevTools.Communication.InterfaceControl.CommandInfo;

using Command = caltatra.DevTools.Communication.InterfaceControl.Command;
using DisplayType = caltatra.DevTools.Communication.Protocols.iIDv4.Reader_CMDs;
using System.Text;
using GlobalSettings;
using System.Windows.Media.Imaging;
using Decoder = System.Windows.Media.Imaging.BitmapDecoder;
using Encoder = System.Windows.Media.Imaging.BitmapEncoder;
using caltatra.DevTools;


namespace EldeNex.TELIDProgram_WPF
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : Window
	{
        #region private Methods

        /// <summary>
        /// The sleep sequence turns the antenna off, waits, writes the run-disabled state in a
        /// layout that depends on the technology, turns the antenna off again, waits longer, reads
        /// the status block back and ends with a name-only marker command. Any technology other
        /// than Hf001_v1, Hf001_v2 or Uhf throws NotSupportedException in the first switch. The
        /// catch below handles it, so the caller gets only the antenna-off and wait commands.
        /// </summary>
        private Command[] GetSetSleepCommands(TelidInfo _product)
		{
			List<Command> commands = new List<Command>();

			try
			{
				m_loggingForm.AddControl("TELID SET_SLEEP", this.FindResource("strLF_DescriptionSetToSleep").ToString());
				// Reserves one progress step for the logging control added just above.
				ProgressBarIncrementMax(1);

				commands.AddRange(Cmds.Get_ReaderTurnOffAntenna(m_RFIDReader));
				// The antenna is switched off and given a fixed wait before any block is written.
				commands.Add(new Command("WAIT", new FixedWaitTime(100)));

				switch (_product.TelidTechno)
				{
					case TelidTechnologyType.Hf001_v1:
					{
						// For v1 the run flag is cleared in general block 0 taken from _product,
						// and the whole block is written back as block 0 together with the reader
						// ID.
						TELIDProtocol.TELID.MemMapHf001v1.Hf001v1_Block0General general = _product.Hfv1_Block0General;
						general.Mode_IsRunEnabled = false;
						commands.AddRange(Cmds.Get_TELID64_WriteBlock(m_RFIDReader, 0,
																	  general.ToArray(ReaderID.ReaderIDInt),
																	  "TELID set to sleep"));
						Tracer.WriteLine("Program write CMD added");
						break;
					}
					case TelidTechnologyType.Hf001_v2:
					case TelidTechnologyType.Uhf:
					{
						// For v2 and UHF the run flag is cleared in status block 5, and that block
						// is queued first.
						TELIDProtocol.TELID.MemMapHf001v2.Hf001v2_Block5Status status = _product.Hfv2_Block5Status;
						status.IsRunEnabled = false;
						commands.AddRange(Cmds.Get_TELID128_WriteBlock(m_RFIDReader, _product, TELID128_Blocks.Hfv2_Block5Status,
																	   status.ToArray(),
																	   "TELID set to sleep"));
						Tracer.WriteLine("Program write CMD added");

						// Then general block 0 is written with both update flags set to 1, so the
						// tag picks up the new state. Its last two arguments differ from those of
						// the status write above.
						TELIDProtocol.TELID.MemMapHf001v2.Hf001v2_Block0General general = _product.Hfv2_Block0General;
						general.UpdateFlag = 1;
						general.UpdateFlagRTCC = 1;
						commands.AddRange(Cmds.Get_TELID128_WriteBlock(m_RFIDReader, _product, TELID128_Blocks.Hfv2_Block0General,
																	   general.ToArray(ReaderID.ReaderIDInt),
																	   "TELID set to sleep", false, true));
						Tracer.WriteLine("General write CMD added");
						break;
					}
					default:
						throw new NotSupportedException();
				}

				commands.AddRange(Cmds.Get_ReaderTurnOffAntenna(m_RFIDReader));
				// Uses a longer wait (800) than the one before writing, before the status block is
				// read back.
				commands.Add(new Command("WAIT", null, new FixedWaitTime(800)));

				// This switch needs no default case, because any other technology has already
				// thrown in the first switch.
				switch (_product.TelidTechno)
				{
					case TelidTechnologyType.Hf001_v1:
						commands.AddRange(Cmds.Get_TELID64_ReadBlock(m_RFIDReader, Const001.STATUS_BLOCK_NUMBER, "TELIDv1 status block sleep"));
						Tracer.WriteLine("OLD TELID read program (check sleep) CMD added");
						break;
					case TelidTechnologyType.Hf001_v2:
					case TelidTechnologyType.Uhf:
						commands.AddRange(Cmds.Get_TELID128_ReadBlock(m_RFIDReader, _product, TELID128_Blocks.Hfv2_Block5Status, "TELIDv2 status block sleep"));
						break;
				}

				// A name-only command placed after the read-back to close the sleep sequence.
				commands.Add(new Command("TELID check sleep"));
			}
			catch (Exception ex)
			{
				// The inner try keeps a failing resource lookup or logging call from skipping the
				// error progress state and the tracing below.
				try
				{
					m_loggingForm.SetOperationFailed(this.FindResource("strLF_EventHandlerException").ToString());
				}
				catch { }
				SetTaskbarProgressBar_Error();

				Tracer.WriteLine(ex.ToString());
				Tracer.WriteLine(ex.StackTrace);
			}

			return commands.ToArray();
		}

		/// <summary>
		/// Builds the read-back that checks whether programming took effect. v1 waits 1000 and
		/// reads the status block, v2 and UHF wait 800 and read block 5, and HfPro writes the NDEF
		/// command "CMD_UPDATESTATE" and then reads NDEF without turning the antenna off. Any other
		/// technology matches no case, so an empty array comes back without an error.
		/// </summary>
		private Command[] GetCheckProgramCommands(TelidInfo _product)
		{
			List<Command> commands = new List<Command>();

			try
			{
				switch (_product.TelidTechno)
				{
					case TelidTechnologyType.Hf001_v1:
						commands.AddRange(Cmds.Get_ReaderTurnOffAntenna(m_RFIDReader));
						commands.Add(new Command("WAIT", null, new FixedWaitTime(1000)));
						commands.AddRange(Cmds.Get_TELID64_ReadBlock(m_RFIDReader, Const001.STATUS_BLOCK_NUMBER, "TELIDv1 check programm"));
						Tracer.WriteLine("OLD TELID read program (check start) CMD added");
						break;
					case TelidTechnologyType.Hf001_v2:
					case TelidTechnologyType.Uhf:
						commands.AddRange(Cmds.Get_ReaderTurnOffAntenna(m_RFIDReader));
						commands.Add(new Command("WAIT", null, new FixedWaitTime(800)));
						commands.AddRange(Cmds.Get_TELID128_ReadBlock(m_RFIDReader, _product, TELID128_Blocks.Hfv2_Block5Status, "TELIDv2 check programm"));
						Tracer.WriteLine("NEW TELID read program (check start) CMD added");
						break;
					case TelidTechnologyType.HfPro:
						commands.AddRange(Cmds.Get_TELIDpro_WriteNdefCommand(m_RFIDReader, "CMD_UPDATESTATE"));
						commands.AddRange(Cmds.Get_TELIDpro_ReadNdef(m_RFIDReader, "TELIDpro check program"));
						break;
				}
			}
			catch (Exception ex)
			{
				try
				{
					m_loggingForm.SetOperationFailed(this.FindResource("strLF_EventHandlerException").ToString());
				}
				catch { } 
				SetTaskbarProgressBar_Error();

				Tracer.WriteLine(ex.ToString());
				Tracer.WriteLine(ex.StackTrace);
			}
			return commands.ToArray();
		}

		/// <summary>
		/// NFC variant: it turns the antenna off, waits 5000, searches for the tag UID and starts
		/// an NDEF read. It returns a List rather than an array, so callers can append further
		/// commands.
		/// </summary>
		private List<Command> GetCheckProgramCommands_NFC()
		{
			List<Command> commands = new List<Command>();
			try
			{
				commands.AddRange(Cmds.Get_ReaderTurnOffAntenna(m_RFIDReader));
				commands.Add(new Command("WAIT", new FixedWaitTime(5000)));
				// Get UID
				commands.Add(new Command("Info_TELID.nfc search for CheckProgram", m_RFIDReader.get3000Command(200, null)));
				// The decoder must be cleared before NextBlockToRead and StillToRead are read on
				// the next line, so that the NDEF read starts from the decoder's reset position
				// and not from what a previous read left.
				m_NfcTlvDecoder.Clear();
				commands.AddRange(Cmds.Get_TELIDnfc_StartReadNdef(m_RFIDReader, false, m_NfcTlvDecoder.NextBlockToRead, m_NfcTlvDecoder.StillToRead, "TELIDnfc_NDEF read UID for CheckProgram", ReaderID.SupportsNewTransparent));
			}
			catch (Exception ex)
			{
				try
				{
				    m_loggingForm.SetOperationFailed(this.FindResource("strLF_EventHandlerException").ToString());
				}
				catch { }
				SetTaskbarProgressBar_Error();

				Tracer.WriteLine(ex.ToString());
				Tracer.WriteLine(ex.StackTrace);
			}
			return commands;
		}
		#endregion

		#region Private Eventhandlers

		/// <summary>
		/// Records the chosen TELID and adjusts logging size, memory size and stop-time controls
		/// for it. If the item's Tag is null or the cast throws, SelectedTELID keeps its zero enum
		/// value, and that value is stored anyway.
		/// </summary>
		private void ComboBox_SelectedTELID_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			SupportedTELIDConstants.SupportedTELID_Enum SelectedTELID = 0;
			try
			{
				if ((((ComboBox)sender).SelectedItem as ComboBoxItem).Tag != null)
				{
					SelectedTELID = (SupportedTELIDConstants.SupportedTELID_Enum)(((ComboBox)sender).SelectedItem as ComboBoxItem).Tag;
				}
			}
			catch { }

			m_UsedTelidSettings.LastUsedTELID = SelectedTELID;

			// Both time controls are re-enabled first, because some cases below disable the stop
			// time again. Otherwise a previous selection would leave them locked.
			dateTimeUpDown_StartTime.IsEnabled = true;
			checkBox_StopTimeEnable.IsEnabled = true;

			// Some cases (T311 family, T341 sizes, T343, T343_1024) uncheck and disable the stop
			// time and force UserMemorySize to 1. T322_BE uses a fixed log size of 1023. The NFC,
			// pro and eco cases only force the memory size and leave m_selectedLogSize as the
			// previous selection set it, as do values with no case.
			switch (m_UsedTelidSettings.LastUsedTELID)
			{
				case SupportedTELIDConstants.SupportedTELID_Enum.T311:
				case SupportedTELIDConstants.SupportedTELID_Enum.T311_ac:
				case SupportedTELIDConstants.SupportedTELID_Enum.T311_ac2:
				case SupportedTELIDConstants.SupportedTELID_Enum.T311_ace:
				case SupportedTELIDConstants.SupportedTELID_Enum.T311_ext:
				case SupportedTELIDConstants.SupportedTELID_Enum.T314_ac:
				case SupportedTELIDConstants.SupportedTELID_Enum.T314_ac2:
				case SupportedTELIDConstants.SupportedTELID_Enum.Tempin:
				{
					checkBox_StopTimeEnable.IsChecked = false;
					checkBox_StopTimeEnable.IsEnabled = false;
					m_selectedLogSize = m_settings.LoggingMemSizes.T311;
					if (m_settings.UserMemorySize != 1)
					{
						m_settings.UserMemorySize = 1;
					}
					break;
				}
				case SupportedTELIDConstants.SupportedTELID_Enum.T312:
				{
                    m_selectedLogSize = m_settings.LoggingMemSizes.T312;
                    break;
				}
				case SupportedTELIDConstants.SupportedTELID_Enum.T382_LT:
				{
                    // T382_LT takes its size from the T322 entry, as written.
                    m_selectedLogSize = m_settings.LoggingMemSizes.T322;
                    break;
				}
				case SupportedTELIDConstants.SupportedTELID_Enum.T322_BE:
				{
                    m_selectedLogSize = 1023;
					if (m_settings.UserMemorySize != 1)
					{
						m_settings.UserMemorySize = 1;
					}
                    break;
				}
				case SupportedTELIDConstants.SupportedTELID_Enum.T332:
				{
                    m_selectedLogSize = m_settings.LoggingMemSizes.T332;
                    break;
				}

				case SupportedTELIDConstants.SupportedTELID_Enum.T341_256:
				{
					checkBox_StopTimeEnable.IsChecked = false;
					checkBox_StopTimeEnable.IsEnabled = false;
					m_selectedLogSize = m_settings.LoggingMemSizes.T341_256;
					if (m_settings.UserMemorySize != 1)
					{
						m_settings.UserMemorySize = 1;
					}
					break;
				}
				case SupportedTELIDConstants.SupportedTELID_Enum.T341_512:
				{
					checkBox_StopTimeEnable.IsChecked = false;
					checkBox_StopTimeEnable.IsEnabled = false;
					m_selectedLogSize = m_settings.LoggingMemSizes.T341_512;
					if (m_settings.UserMemorySize != 1)
					{
						m_settings.UserMemorySize = 1;
					}
					break;
				}
				case SupportedTELIDConstants.SupportedTELID_Enum.T341_1024:
				{
					checkBox_StopTimeEnable.IsChecked = false;
					checkBox_StopTimeEnable.IsEnabled = false;
					m_selectedLogSize = m_settings.LoggingMemSizes.T341_1024;
					if (m_settings.UserMemorySize != 1)
					{
						m_settings.UserMemorySize = 1;
					}
					break;
				}
				case SupportedTELIDConstants.SupportedTELID_Enum.T342:
				{
                    m_selectedLogSize = m_settings.LoggingMemSizes.T342;
                    break;
				}
				case SupportedTELIDConstants.SupportedTELID_Enum.T343:
				{
					checkBox_StopTimeEnable.IsChecked = false;
					checkBox_StopTimeEnable.IsEnabled = false;
					m_selectedLogSize = m_settings.LoggingMemSizes.T343;
					if (m_settings.UserMemorySize != 1)
					{
						m_settings.UserMemorySize = 1;
					}
					break;
				}
				case SupportedTELIDConstants.SupportedTELID_Enum.T343_1024:
				{
					checkBox_StopTimeEnable.IsChecked = false;
					checkBox_StopTimeEnable.IsEnabled = false;
					m_selectedLogSize = m_settings.LoggingMemSizes.T343_1024;
					if (m_settings.UserMemorySize != 1)
					{
						m_settings.UserMemorySize = 1;
					}
					break;
				}
				case SupportedTELIDConstants.SupportedTELID_Enum.T343_HTK:
				{
                    m_selectedLogSize = m_settings.LoggingMemSizes.T343_02;
                    break;
				}
				case SupportedTELIDConstants.SupportedTELID_Enum.T352:
				{
                    m_selectedLogSize = m_settings.LoggingMemSizes.T352;
                    break;
				}
				case SupportedTELIDConstants.SupportedTELID_Enum.T354:
				{
                    m_selectedLogSize = m_settings.LoggingMemSizes.T354;
                    break;
				}
				case SupportedTELIDConstants.SupportedTELID_Enum.T371use:
				{
                    m_selectedLogSize = m_settings.LoggingMemSizes.T371;
                    break;
				}
				case SupportedTELIDConstants.SupportedTELID_Enum.T382_TT:
				{
                    m_selectedLogSize = m_settings.LoggingMemSizes.T382;
                    break;
				}
				case SupportedTELIDConstants.SupportedTELID_Enum.T382i:
				{
                    m_selectedLogSize = m_settings.LoggingMemSizes.T382i;
                    break;
				}
				case SupportedTELIDConstants.SupportedTELID_Enum.T511:
				{
					m_selectedLogSize = m_settings.LoggingMemSizes.T511;
					break;
				}
				case SupportedTELIDConstants.SupportedTELID_Enum.T521:
				{
                    m_selectedLogSize = m_settings.LoggingMemSizes.T521;
                    break;
				}
				case SupportedTELIDConstants.SupportedTELID_Enum.T_BAST:
				{
					m_selectedLogSize = m_settings.LoggingMemSizes.TBast;
					break;
				}
				case SupportedTELIDConstants.SupportedTELID_Enum.T312nfc:
				case SupportedTELIDConstants.SupportedTELID_Enum.T312nfc_3T:
				case SupportedTELIDConstants.SupportedTELID_Enum.T315mini_p:
				case SupportedTELIDConstants.SupportedTELID_Enum.T332nfc:
				case SupportedTELIDConstants.SupportedTELID_Enum.T392nfc:
				case SupportedTELIDConstants.SupportedTELID_Enum.T391_l_nfc:
				{
					if (m_settings.UserMemorySize != 1)
					{
						m_settings.UserMemorySize = 1;
					}
					break;
				}
				case SupportedTELIDConstants.SupportedTELID_Enum.T311pro:
				case SupportedTELIDConstants.SupportedTELID_Enum.T311pro_ac:
				case SupportedTELIDConstants.SupportedTELID_Enum.T311eco_ac:
				case SupportedTELIDConstants.SupportedTELID_Enum.T314eco_ac:
				case SupportedTELIDConstants.SupportedTELID_Enum.T311eco:
				case SupportedTELIDConstants.SupportedTELID_Enum.T314eco:
				case SupportedTELIDConstants.SupportedTELID_Enum.T343eco:
				{
					if (m_settings.UserMemorySize != 1)
					{
						m_settings.UserMemorySize = 1;
					}
					break;
				}
			}

			// Runs after the settings change so that the remarks state and the time validation see
			// the new TELID and memory size.
			UpdateRemarks();
			CheckStartEndTime();
			Tracer.WriteLine(String.Format("{0} selected", m_TelidInfo));
		}

		/// <summary>
		/// Keeps the default start time ahead of the clock. Below second 45 it is now plus 1
		/// minute, otherwise now plus 2 minutes; at 10:00:50, for example, it becomes 10:02:50.
		/// </summary>
		private void DateTimeUpdater_Tick(object sender, EventArgs e)
		{
			if (DateTime.Now.Second < 45)
			{
				dateTimeUpDown_StartTime.Value = DateTime.Now.AddMinutes(1);
			}
			else
			{
				dateTimeUpDown_StartTime.Value = DateTime.Now.AddMinutes(2);
			}
		}

		private void DateTimeUpDown_StartTime_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
		{
			CheckStartEndTime();
		}

		private void DateTimeUpDown_StopTime_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
		{
			CheckStartEndTime();
		}

		/// <summary>
		/// Stops the automatic updates so they don't overwrite a time the user is editing.
		/// Button_StartProgram_Click starts them again only when it has to push the time forward.
		/// </summary>
		private void DateTimeUpDown_StartTime_GotFocus(object sender, RoutedEventArgs e)
		{
			dateTimeUpdater.Stop();
			Tracer.WriteLine("DateTimeUpdater stopped");
		}

		/// <summary>
		/// The character limit depends on the technology: 126 per UserMemorySize unit for v2 and
		/// UHF, a fixed 64 for HfPro, and 64 per unit for the rest. For example, a UserMemorySize
		/// of 2 on v2 shows "/252".
		/// </summary>
		private void TextBox_Remarks_TextChanged(object sender, TextChangedEventArgs e)
		{
			TelidTechnologyType techno = SupportedTELIDFunctions.GetTechnoFromEnum(m_UsedTelidSettings.LastUsedTELID);

			switch (techno)
			{
				case TelidTechnologyType.Hf001_v2:
				case TelidTechnologyType.Uhf:
				{
					label_CharCounter.Text = $"{((TextBox)sender).Text.Length}/{m_settings.UserMemorySize * 126}";
					break;
				}
				case TelidTechnologyType.HfPro:
				{
					label_CharCounter.Text = $"{((TextBox)sender).Text.Length}/{64}";
					break;
				}
				default:
				{
					label_CharCounter.Text = $"{((TextBox)sender).Text.Length}/{m_settings.UserMemorySize * 64}";
					break;
				}
			}
		}
		/// <summary>
		/// Handles both states by reading IsChecked and hides the stop-time picker with Hidden, so
		/// it keeps its layout space.
		/// </summary>
		private void CheckBox_StopTimeEnable_Checked(object sender, RoutedEventArgs e)
		{
			if (((CheckBox)sender).IsChecked.Value)
			{
				dateTimeUpDown_StopTime.Visibility = Visibility.Visible;
			}
			else
			{
				dateTimeUpDown_StopTime.Visibility = Visibility.Hidden;
			}
		}
		/// <summary>
		/// The Start radio state enables or disables the type, times and Advanced controls. When it
		/// is checked, UpdateRemarks decides the remarks group; when unchecked, the remarks group
		/// is disabled directly.
		/// </summary>
		private void RadioButton_Start_Checked(object sender, RoutedEventArgs e)
		{
			groupBox_TELIDType.IsEnabled = ((RadioButton)sender).IsChecked.Value;
			groupBox_Times.IsEnabled = ((RadioButton)sender).IsChecked.Value;
			button_Advanced.IsEnabled = ((RadioButton)sender).IsChecked.Value;

			if (((RadioButton)sender).IsChecked.Value)
			{
				UpdateRemarks();
			}
			else
			{
				groupBox_Remarks.IsEnabled = false;
			}
		}

		/// <summary>
		/// Starts a programming run by first searching for a TELID. The reader's later responses
		/// continue the workflow, and m_detectPressed stays false to mark this as a programming run
		/// and not a detection.
		/// </summary>
		private void Button_StartProgram_Click(object sender, RoutedEventArgs e)
		{
			Tracer.WriteLine("Start Program button pressed");

			List<Command> commands = new List<Command>();

			m_loggingForm.ClearControls(2);
			// Counters from a previous run are reset so that their limits count from zero again.
			Cmds.SearchFailCounter = 0;

            Cmds.SkipWriteCommands = false;
            UhfTransferCmds.DataNotUploadedCounter = 0;

			Tracer.WriteLine("Disable controls until process completed");
			m_detectPressed = false;
			DisableAllControls();
			// If the start time is less than 30 seconds ahead, it is moved to now plus 30 seconds,
			// the user is told, and the auto-updater is restarted.
			if (dateTimeUpDown_StartTime.Value.Value.CompareTo(DateTime.Now.AddSeconds(30)) < 0)
			{
				dateTimeUpDown_StartTime.Value = DateTime.Now.AddSeconds(30);
				MessageBox.Show("Time updated!!");
				dateTimeUpdater.Start();
			}

			progressBar.Value = 0.0;
			progressBar.Maximum = 0.0;
			// Clears the bytes kept from an earlier run so the new run's comparison does not mix
			// in old data.
			m_programBytesToCompare.Clear();

			m_loggingForm.AddControl("TELID_SEARCH", this.FindResource("strLF_DescriptionTELIDSearch").ToString(), WorkFlowControl.OperationStates.WAITING);
			m_loggingForm.AddControl("TELID_PRODUCT_INFO", this.FindResource("strLF_DescriptionSearchingPC").ToString());
			// Two progress steps, one for each logging control added above.
			ProgressBarIncrementMax(2);
			SetTaskbarProgressBar_Indeterminate();

			// When the reader scans only on a key press, a display command is queued before the
			// search.
			if (ReaderID.IsScanOnlyOnKeyEnabled)
			{
				commands.Add(new Command("Set Display", m_RFIDReader.getv4Command(16, Reader_CMDs.Display, Cmds.ParamsSetDisplay_PressScan), null, new ErrorHandling(true,true)));
			}
			commands.AddRange(Cmds.Get_TELID_Search(m_RFIDReader));

			// Sending starts before m_StartSearchTime is recorded; Auto Detect does these two in
			// the reverse order.
			m_RFIDReader.StartSendingCommands(commands);
			m_StartSearchTime = DateTime.Now;

			Tracer.WriteLine("Start sending detect CMDs");
		}

		/// <summary>
		/// Same search start as Start Program, but with m_detectPressed set to true. It skips the
		/// start-time check and the resets of SkipWriteCommands, DataNotUploadedCounter and
		/// m_programBytesToCompare.
		/// </summary>
		private void Button_AutoDetect_Click(object sender, RoutedEventArgs e)
		{
			Tracer.WriteLine("Detect button pressed");

			List<Command> commands = new List<Command>();

			m_loggingForm.ClearControls(2);
			Cmds.SearchFailCounter = 0;

			progressBar.Value = 0.0;
			progressBar.Maximum = 0.0;

			Tracer.WriteLine("Disable controls until process completed");
			DisableAllControls();
			m_detectPressed = true;

			m_loggingForm.AddControl("TELID_SEARCH", this.FindResource("strLF_DescriptionTELIDSearch").ToString(), WorkFlowControl.OperationStates.WAITING);
			m_loggingForm.AddControl("TELID_PRODUCT_INFO", this.FindResource("strLF_DescriptionSearchingPC").ToString());

			ProgressBarIncrementMax(2);
			SetTaskbarProgressBar_Indeterminate();

			if (ReaderID.IsScanOnlyOnKeyEnabled)
			{
				commands.Add(new Command("Set Display", m_RFIDReader.getv4Command(16, Reader_CMDs.Display, Cmds.ParamsSetDisplay_PressScan), null, new ErrorHandling(true, true)));
			}
			commands.AddRange(Cmds.Get_TELID_Search(m_RFIDReader));

			m_StartSearchTime = DateTime.Now;
			m_RFIDReader.StartSendingCommands(commands);
			Tracer.WriteLine("Start sending detect CMDs");
		}
        #endregion
    }
}
