/*
 * Reads the memory of a sensor tag through an RFID reader and saves it as a password-protected zip
 * of XML plus log files. The Start button builds an InterfaceControl from the saved or default
 * connection settings, opens its port, starts its communication thread and queues reader-detect
 * commands. Each reply comes back through IntControl_CommandResultChanged, which dispatches on the
 * operation name. Search replies fill m_TelidInfo and m_ReadData, then StartReadingContents queues
 * a block-read sequence ending in a READ_LOG_COMPLETED marker. Each block reply is appended and
 * advances the progress bar, and the marker triggers ProcessDataAndExit.
 * IntControl_PreCommandExecute rewrites search commands before they are sent, so repeated searches
 * rotate through tag variants.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Shell;
using Ionic.Zip;
using caltatra.DevTools;
using caltatra.DevTools.Communication;
using caltatra.DevTools.Communication.InterfaceControl;
using caltatra.DevTools.Communication.Protocols.iIDv4;
using caltatra.DevTools.DataStructures;
using caltatra.DevTools.DataStructures.ISO15459;
using SpecialFolders = caltatra.DevTools.Folder.SpecialFolders;
using EldeNex.TELIDSensorInit_WPF.SecondaryWindows;
using GlobalSettings;
using TELIDProtocol;
using TELIDProtocol.TELID;

namespace TELIDMain_WPF.SecondaryWindows
{
	/// <summary>
	/// Logica di interazione per ReadMemoryWindow.xaml
	/// </summary>
	public partial class ReadMemoryWindow : Window
	{
		/// <summary>
		/// Replaced on every Start click, and the previous instance is disposed first; it stays
		/// null until the first click, which Window_Closing checks.
		/// </summary>
		private InterfaceControl m_RFIDReader;
		/// <summary>
		/// Number of commands queued by StartReadingContents, used as the denominator of the
		/// progress percentage; zero until a read is queued.
		/// </summary>
		private int m_TotalReadOperations;
		/// <summary>
		/// Set only by the search-result handlers, so it stays null until a tag is found; the wait
		/// section of the result handler checks for null before using it.
		/// </summary>
		private TelidInfo m_TelidInfo;
		/// <summary>
		/// Collects the header values and every accepted block; ProcessDataAndExit writes nothing
		/// while it is null or holds no blocks.
		/// </summary>
		private MemContents m_ReadData;
		/// <summary>
		/// Builds the info text from four resources: a blank line between the first three and a
		/// single line break before the fourth. It starts with the progress column hidden and
		/// initializes the wrong-block logger that Window_Closing disposes.
		/// </summary>
		public ReadMemoryWindow()
		{
			this.InitializeComponent();

			this.label_Info.Text = "";

			this.label_Info.Text += this.FindResource("ReadMemory_Info1").ToString();
			this.label_Info.Text += "\n\n";
			this.label_Info.Text += this.FindResource("ReadMemory_Info2").ToString();
			this.label_Info.Text += "\n\n";
			this.label_Info.Text += this.FindResource("ReadMemory_Info3").ToString();
			this.label_Info.Text += "\n";
			this.label_Info.Text += this.FindResource("ReadMemory_Info4").ToString();

			this.HideProgress();

			Tracer.WriteLine("ReadMemoryWindow Initialized");

			WrongBlockErrorLogger.Initialize(@"TELID®soft 6\TELIDMain", "6.0.2");
		}

		#region "Progress"

		/// <summary>
		/// Removes the right column definition so the remaining column fills the window. The count
		/// check keeps a second call from removing it again.
		/// </summary>
		private void HideProgress()
		{
			this.grid_Rigth.Visibility = Visibility.Collapsed;

			if (grid_root.ColumnDefinitions.Count == 2)
			{
				grid_root.ColumnDefinitions.Remove(definition_Rigth);
			}

			if (taskBarItemInfo.ProgressState != TaskbarItemProgressState.None)
			{
				taskBarItemInfo.ProgressState = TaskbarItemProgressState.None;
			}
		}

		/// <summary>
		/// Re-adds the same column definition object that HideProgress removed, only when it is
		/// missing, then shows the taskbar progress in the normal state.
		/// </summary>
		private void ShowProgress()
		{
			if (grid_root.ColumnDefinitions.Count < 2)
			{
				grid_root.ColumnDefinitions.Add(definition_Rigth);
			}

			this.grid_Rigth.Visibility = Visibility.Visible;

			if (taskBarItemInfo.ProgressState != TaskbarItemProgressState.Normal)
			{
				taskBarItemInfo.ProgressState = TaskbarItemProgressState.Normal;
			}
		}

		#endregion "Progress"

		#region "Window Events Handler"

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			this.button_StartRead.Focus();
			Tracer.WriteLine("ReadMemoryWindow Loaded");
		}

		/// <summary>
		/// With a reader, only dispose commands are queued here; the tracer is then disposed in the
		/// result handler when an operation named DISPOSE succeeds. Without a reader, the tracer is
		/// disposed at once.
		/// </summary>
		private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			Tracer.WriteLine("Closing EventHandler");
			WrongBlockErrorLogger.Dispose();
			if (m_RFIDReader != null)
			{
				this.m_RFIDReader.StartSendingCommands(TELIDProtocol.Communication.Cmds.Get_DisposeCommands(this.m_RFIDReader, ReaderID.IsScanOnlyOnKeyEnabled, ReaderID.IsSpcMode));
				Tracer.WriteLine("ReadMemoryWindow Disposed");
			}
			else
			{
				Tracer.WriteLine("ReadMemoryWindow Disposed");
				Tracer.Dispose();
			}
		}

		/// <summary>
		/// Uses the saved connection settings or a fixed default set. It creates a new
		/// InterfaceControl, hooks both events, opens the port if needed and starts the thread.
		/// Every later step runs in the result handler, driven by replies to the reader-detect
		/// commands.
		/// </summary>
		private void Button_StartRead_Click(object sender, RoutedEventArgs e)
		{
			ReaderConnectionSettings conSettings;
			if (ReaderConnectionSettings.ExistReaderConnectionSettings())
			{
				conSettings = ReaderConnectionSettings.Load();
			}
			else
			{
				conSettings = new ReaderConnectionSettings
				{
					InterfaceType = 1356,
					PortType = 4,
					ProtocolType = 3
				};
			}
			Tracer.WriteLine("ReaderConnection Settings loaded");
			Tracer.WriteLine(string.Format("Values-- Frequency: {0}, ProtocolType: {1}, AutoOff: {2:X}, TagSystem: {3:X}", conSettings.InterfaceType, conSettings.ProtocolType, conSettings.AutoOff, conSettings.TagSystem));

			// Dispose the old controller so a second click does not leave an earlier port and
			// thread behind the new one.
			if (this.m_RFIDReader != null)
			{
				this.m_RFIDReader.Dispose();
			}
			this.m_RFIDReader = new InterfaceControl(conSettings);
			Tracer.WriteLine("InterfaceControl initialized");

			// Subscribe before any command is queued so that no result or pre-send rewrite is
			// missed.
			this.m_RFIDReader.CommandResultChanged += new InterfaceControl.CommandResultEventHandler(this.IntControl_CommandResultChanged);
			this.m_RFIDReader.PreCommandExecute += new InterfaceControl.PreCommandSendEventHandler(this.IntControl_PreCommandExecute);

			Tracer.WriteLine(string.Format("New AutoOff value: {0}", this.m_RFIDReader.AutoOffValue));

			if (!this.m_RFIDReader.IsOpen)
			{
				// If the port fails to open, the method returns before the thread starts or
				// commands are queued, and the progress panel stays hidden.
				if (this.m_RFIDReader.OpenPort() == false)
				{
					MessageBox.Show("Communication port could not be opened");
					Tracer.WriteLine("Error opening port");
					return;
				}
				else
				{
					Tracer.WriteLine("Port opened");
				}
			}

			if (!this.m_RFIDReader.IsThreadRunning)
			{
				this.m_RFIDReader.StartCommunicationThread(false);
				Tracer.WriteLine("InterfaceControl Communication Thread started");
				Tracer.WriteLine(string.Format("AutoOff set: {0}", this.m_RFIDReader.SetAutoOffBeforeStart));
			}

			// Reset the counter that the "TELID UHF Check data uploaded" branch of the result
			// handler increments, so a previous run's count does not carry over.
			TELIDProtocol.Communication.UhfTransferCmds.DataNotUploadedCounter = 0;
			this.m_RFIDReader.StartSendingCommands(TELIDProtocol.Communication.Cmds.Get_ReaderDetect(this.m_RFIDReader));

			ShowProgress();
			// Disabled so that a second click cannot start a parallel read while commands are
			// running.
			this.button_StartRead.IsEnabled = false;
		}

		/// <summary>
		/// Integer percentage of (_index + 1) out of m_TotalReadOperations. For example, with 120
		/// commands and index 59 the result is 60 * 100 / 120 = 50. The completion call passes the
		/// total itself, which gives more than 100, so the value is clamped to 100.
		/// </summary>
		private void UpdateReadProgressBar(int _index)
		{
			int percentage;

			if (this.m_TotalReadOperations == 0)
			{
				percentage = 0;
			}
			else
			{
				percentage = (_index + 1) * 100 / this.m_TotalReadOperations;
			}

			if (percentage > 100)
			{
				percentage = 100;
			}

			// The bar, the taskbar value (a fraction from 0 to 1) and the label are set inside
			// Dispatcher.Invoke, since this method is called from the result handler.
			this.Dispatcher.Invoke(new Action(() =>
			{
				if (percentage > this.progressBar.Maximum)
				{
					this.progressBar.Value = this.progressBar.Maximum;
					this.taskBarItemInfo.ProgressValue = 1.0F;
				}
				else
				{
					progressBar.Value = percentage;
					this.taskBarItemInfo.ProgressValue = (percentage / 100F);
				}

				this.label_Progress.Text = string.Format("{0} %", this.progressBar.Value);
			}));
		}

		/// <summary>
		/// Writes m_ReadData as XML into a temp folder and packs it into a zip with a password
		/// built by the MD5 helper. Free log files go into a Logging folder inside the zip, and the
		/// zip is saved to the documents folder. The window closes only when the zip save
		/// succeeded; otherwise an error message is shown and the window stays open.
		/// </summary>
		private void ProcessDataAndExit()
		{
			if (this.m_ReadData == null || this.m_ReadData.BlockList.Count <= 0)
			{
				return;
			}

			// Both folders are created on demand so the XML and zip writes do not fail on a first
			// run.
			string tempFolder = SpecialFolders.CaltatraSettings + @"TELID®soft_6\Temp\";
			string outFolder = SpecialFolders.getCaltatraDocumentsFolder("TELID®soft 6");

			if (!Folder.Exists(tempFolder))
			{
				Folder.Create(tempFolder);
			}
			if (!Folder.Exists(outFolder))
			{
				Folder.Create(outFolder);
			}

			// File names are the tag serial number followed by a sortable local timestamp.
			string xmlFilename = string.Format("{0}__{1}.xml", this.m_TelidInfo.SerialNumberString, DateTime.Now.ToString("yyyy_MM_dd__HH_mm_ss"));
			string zipFilename = string.Format("{0}__{1}.zip", this.m_TelidInfo.SerialNumberString, DateTime.Now.ToString("yyyy_MM_dd__HH_mm_ss"));

			// Becomes true only after zip.Save succeeds; an XML serialization failure leaves it
			// false.
			bool saved = false;

			if (caltatra.DevTools.Serializer.XML.SaveToXML<MemContents>((tempFolder + xmlFilename), this.m_ReadData))
			{
				Tracer.WriteLine("XML file saved");
				ZipFile zip = new ZipFile();
				zip.Password = caltatra.DevTools.Cryptography.MD5.Encrypt("lorrevex").ToUpper();
				zip.AddFile((tempFolder + xmlFilename), @"\");
				Tracer.WriteLine("Temp file packed into Zip");

				try
				{
					// Each log is added only when AddFileToZip can open it exclusively. Its own
					// empty catch means one missing or locked log skips just that file.
					if(AddFileToZip(SpecialFolders.CaltatraSettings + @"Logging\TELID®soft 6\TELIDProgram.log")) { zip.AddFile(SpecialFolders.CaltatraSettings + @"Logging\TELID®soft 6\TELIDProgram.log", @"\Logging"); } 
				}
				catch
				{}

				try
				{
					if (AddFileToZip(SpecialFolders.CaltatraSettings + @"Logging\TELID®soft 6\TELIDReadLog.log")) { zip.AddFile(SpecialFolders.CaltatraSettings + @"Logging\TELID®soft 6\TELIDReadLog.log", @"\Logging"); }
				}
				catch
				{}

				try
				{
					if (AddFileToZip(SpecialFolders.CaltatraSettings + @"Logging\TELID®soft 6\TELIDReport.log")) { zip.AddFile(SpecialFolders.CaltatraSettings + @"Logging\TELID®soft 6\TELIDReport.log", @"\Logging"); }
				}
				catch
				{}

				try
				{
					if (AddFileToZip(SpecialFolders.CaltatraSettings + @"Logging\TELID®soft 6\TELIDSensorInit.log")) { zip.AddFile(SpecialFolders.CaltatraSettings + @"Logging\TELID®soft 6\TELIDSensorInit.log", @"\Logging"); }
				}
				catch
				{}

				try
				{
					if (AddFileToZip(SpecialFolders.CaltatraSettings + @"Logging\TELID®soft 6\TELIDStatus.log")) { zip.AddFile(SpecialFolders.CaltatraSettings + @"Logging\TELID®soft 6\TELIDStatus.log", @"\Logging"); }
				}
				catch
				{}

				try
				{
					if (AddFileToZip(SpecialFolders.CaltatraSettings + @"Logging\TELID®soft 6\TELIDUploadCloud.log")) { zip.AddFile(SpecialFolders.CaltatraSettings + @"Logging\TELID®soft 6\TELIDUploadCloud.log", @"\Logging"); }
				}
				catch
				{}

				try
				{

					zip.Save(outFolder + zipFilename);
					Tracer.WriteLine("ZIP file saved");
					saved = true;
				}
				catch
				{
				}

				// The temp XML is deleted whether or not the zip was saved, and a delete failure
				// is ignored.
				try
				{
					System.IO.File.Delete(tempFolder + xmlFilename);
					Tracer.WriteLine("XML file deleted");
				}
				catch
				{
				}
			}

			// Marshalled to the UI thread because this runs from the result handler; the message
			// box is owned by this window.
			this.Dispatcher.Invoke(new Action(() =>
			{
				if (saved)
				{
					MessageBox.Show(this, "File saved: " + outFolder + zipFilename);
					this.Close();
				}
				else
				{
					MessageBox.Show(this, "Error saving");
				}
			}));
		}

		/// <summary>
		/// Returns true only if the file exists and can be opened with FileShare.None, meaning no
		/// other handle holds it. The stream is closed immediately by the using block. An
		/// IOException yields false, while other exceptions reach the caller.
		/// </summary>
		public bool AddFileToZip(string filePath)
		{
			try
			{
				if (caltatra.DevTools.File.Exists(filePath))
				{
					using (FileStream inputStream = new FileStream(filePath, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
					{
						return true;
					}
				} 
			}
			catch (IOException )
			{
			}

			return false;
		}

		#endregion "Window Events Handler"

		#region "Event Handlers"

		/// <summary>
		/// Runs just before a command is sent. A command carrying one of five search-related names
		/// is renamed and rebuilt as the next one in a fixed cycle: Search for TELID, UHF,
		/// TELID300pro, switch LED, TELID.nfc, then back to Search for TELID. Resending the same
		/// command therefore tries each variant in turn.
		/// </summary>
		private void IntControl_PreCommandExecute(caltatra.DevTools.Communication.InterfaceControl.Command _cmd)
		{
			try
			{
				switch (_cmd.Name)
				{
					case "Search for TELID":
						_cmd.Name = "Search for TELID UHF";
						_cmd.Bytes.Clear();
						_cmd.Bytes.AddRange(m_RFIDReader.getv4Command((byte)0x30, UHF_CMDs.ReadEPCCode, new byte[] { StdParams.GET_byte, 0x01 }));
						_cmd.Error = new caltatra.DevTools.Communication.InterfaceControl.CommandInfo.ErrorHandling(false, false, false);
						_cmd.Wait = null;
						break;
					case "Search for TELID UHF":
						_cmd.Name = "Search for TELID300pro";
						_cmd.Bytes.Clear();
						_cmd.Bytes.AddRange(m_RFIDReader.get3000Command((byte)0xBD, new byte[] { 0xFE, 0x00 }));
						_cmd.Error = new caltatra.DevTools.Communication.InterfaceControl.CommandInfo.ErrorHandling(false, false, false);
						break;
					case "Search for TELID300pro":
						_cmd.Name = "switch LED";
						_cmd.Bytes.Clear();
						// The LED command carries the current LastStatusLED value, and the toggle
						// after it makes the next pass send the other state.
						_cmd.Bytes.AddRange(m_RFIDReader.get3000Command((byte)0xF4, new byte[] { TELIDProtocol.Communication.Cmds.LastStatusLED }));

						if (TELIDProtocol.Communication.Cmds.LastStatusLED == 0)		// Wenn AUS --> AN
						{
							TELIDProtocol.Communication.Cmds.LastStatusLED = 1;
						}
						else							// Wenn EIN --> AUS
						{
							TELIDProtocol.Communication.Cmds.LastStatusLED = 0;
						}

						_cmd.Error = new caltatra.DevTools.Communication.InterfaceControl.CommandInfo.ErrorHandling(false, false);
						_cmd.Wait = null;
						break;
					case "switch LED":
						_cmd.Name = "Search for TELID.nfc";
						_cmd.Bytes.Clear();
						_cmd.Bytes.AddRange(m_RFIDReader.get3000Command((byte)0xC8, null));
						_cmd.Error = new caltatra.DevTools.Communication.InterfaceControl.CommandInfo.ErrorHandling(false, false);
						_cmd.Wait = null;
						break;
					case "Search for TELID.nfc":
						_cmd.Name = "Search for TELID";
						_cmd.Bytes.Clear();
						_cmd.Bytes.AddRange(m_RFIDReader.get3000Command((byte)0xA1, null));
						_cmd.Error = new caltatra.DevTools.Communication.InterfaceControl.CommandInfo.ErrorHandling(false, false);
						_cmd.Wait = null;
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
		/// Success replies (result 0) are dispatched by operation name. The wait, upload-counter
		/// and 0xFE sections after that switch run for every result code. Any exception shows a
		/// message and closes the window.
		/// </summary>
		private void IntControl_CommandResultChanged(object sender, caltatra.DevTools.Communication.InterfaceControl.CommandResultEventArgs e)
		{
			try
			{
				Tracer.WriteCMD_Result((byte)e.Result, e.OperationName);

				if (e.Result == 0x00)
				{
					#region OK

					switch (e.OperationName)
					{
						case "DISPOSE":
							Tracer.Dispose();
							break;

						#region Info
						case "READER-ID":
							ReaderID.UpdateReaderInformation_ReaderID(e.Data.ToArray());
							break;
						case "EEPROM 0xE0":
						case "EEPROM 0xEF":						// Output disabled wenn Code falsch !!
							// A failed compare on these EEPROM reads cancels the running operation
							// and ends the whole process with exit code 0.
							if (e.CompareOK == false)
							{
								Tracer.WriteLine("Reader Freischaltung!");
								m_RFIDReader.CancelOperation();
								Environment.Exit(0);
							}
							break;
						case "READER GET HW INFO":
							ReaderID.UpdateReaderInformation_GetHwInfo(e.Data.ToArray());
							break;
						case "EEPROM 0x00-0x3F":
							ReaderID.UpdateReaderInformation_GeneralConfigBytes(e.Data.ToArray());
							// In this mode the reader's stop script is queued straight after the
							// configuration bytes are read.
							if (ReaderID.IsSpcMode)
							{
								List<caltatra.DevTools.Communication.InterfaceControl.Command> cmds = new List<caltatra.DevTools.Communication.InterfaceControl.Command>();
								cmds.AddRange(TELIDProtocol.Communication.Cmds.Get_ReaderStopScript(m_RFIDReader));

								m_RFIDReader.StartSendingCommands(cmds);
							}
							break;

						case "READER READY":
							// Reader detection is finished, so the tag search sequence is queued.
							m_RFIDReader.StartSendingCommands(TELIDProtocol.Communication.Cmds.Get_TELID_Search(this.m_RFIDReader));
							break;
						#endregion Info

						#region ReadData
						case "Search for TELID":
							// The first three data bytes form a big-endian number; for example,
							// bytes 01 02 03 give 3 + 2*256 + 1*65536 = 66051.
							m_TelidInfo = TelidInfo.InitFromTelid001((e.Data[2] + (e.Data[1] * 256) + (e.Data[0] * 65536)));
							m_RFIDReader.StartSendingCommands(TELIDProtocol.Communication.Cmds.Get_TELID_HfProductInfo(m_RFIDReader, true, false));
							break;
						case "Read TELID PCPV":
							// The PC and VC bytes are stored both as a hex string, for example
							// 0x1A and 0x05 as "1A_05", and as raw values, before reading starts.
							m_TelidInfo.SetPcPv001(e.Data[0], e.Data[1], e.Data[2]);
							m_ReadData = new MemContents
							{
								ReaderID = ReaderID.ReaderIDInt,
								TELIDPCVC = string.Format("{0:X2}_{1:X2}", e.Data[0], e.Data[1])
							};
							m_ReadData.TELIDSerNumStr = m_TelidInfo.SerialNumberString;
							m_ReadData.TELID_PC = e.Data[0];
							m_ReadData.TELID_VC = e.Data[1];
							StartReadingContents();
							break;

						case "Search for TELID UHF":
							// Later commands use protocol type 4. GetSelectedUhfTelid may show a
							// selection dialog, and a null result (no matching tag, or the dialog
							// was cancelled) queues no reading.
							m_RFIDReader.ConnectionSettings.ProtocolType = 4;
							UID_QCMICS uhfTelidUID;

							uhfTelidUID = this.GetSelectedUhfTelid(e.Data.ToArray());
							if (uhfTelidUID == null)
							{
								// Nothing to do
							}
							else
							{
								m_TelidInfo = TelidInfo.InitFromTelidDinSerial(uhfTelidUID);
								m_ReadData = new MemContents
								{
									ReaderID = ReaderID.ReaderIDInt,
									TELIDPCVC = string.Format("{0}{1}{2}", uhfTelidUID.ProductGroup, uhfTelidUID.ProductCode, uhfTelidUID.ProductVersion)
								};
								m_ReadData.TELIDSerNumStr = m_TelidInfo.SerialNumberString;
								m_ReadData.TELID_PC = e.Data[0];
								m_ReadData.TELID_VC = e.Data[1];
								m_ReadData.TELID_UhfPc = uhfTelidUID.ProductCode;
								m_ReadData.TELID_UhfVc = uhfTelidUID.ProductVersion;
								this.StartReadingContents();
							}
							break;
						case "Search for TELID300pro":
							// The ASCII UID is taken from data byte 2 up to, but not including,
							// the last byte; for example, with 20 bytes it uses bytes 2 to 18
							// (Count - 3 = 17 bytes).
							UID_QCMICS uidqcmics300 = new UID_QCMICS(caltatra.DevTools.Converter.ASCII.FromByteArray(e.Data.GetRange(2, (e.Data.Count - 3))));

							if (uidqcmics300 == null)
							{
								// Nothing to do!
							}
							else
							{
								m_TelidInfo = TelidInfo.InitFromTelidDinSerial(uidqcmics300);
								m_ReadData = new MemContents
								{
									ReaderID = ReaderID.ReaderIDInt,
									TELIDPCVC = string.Format("{0}{1}{2}", uidqcmics300.ProductGroup, uidqcmics300.ProductCode, uidqcmics300.ProductVersion)
								};
								m_ReadData.TELIDSerNumStr = m_TelidInfo.SerialNumberString;
								m_ReadData.TELID_PC = e.Data[0];
								m_ReadData.TELID_VC = e.Data[1];
								m_ReadData.TELID_UhfPc = uidqcmics300.ProductCode;
								m_ReadData.TELID_UhfVc = uidqcmics300.ProductVersion;
								// The UID string is passed through because this read path needs it
								// to enable the process on the tag.
								this.StartReadingContents(uidqcmics300.UIDString);
							}
							break;
						case "TELID UHF TRNSF_ReadDownloadRegister":
							if (!e.CompareOK && e.Data != null)
							{
								// Only a failed compare with data present is handled. The first
								// two bytes form a big-endian status: 0x8000 moves the command
								// pointer by -2, and any other value moves it by -3.
								int transferStatus = (e.Data[0] * 256) + e.Data[1];

								switch (transferStatus)
								{
									#region No Data Available

									case 0x0000:
										this.m_RFIDReader.SetModifyCommandPointer(-3);
										break;

									#endregion

									case 0x8000:
										this.m_RFIDReader.SetModifyCommandPointer(-2);
										break;
									default:
										this.m_RFIDReader.SetModifyCommandPointer(-3);
										break;
								}
							}
							break;

						#endregion ReadData

						#region Read Complete

						case "READ_LOG_COMPLETED":
							// Passing the total forces the bar to 100 % before the data is saved.
							this.UpdateReadProgressBar(this.m_TotalReadOperations);
							this.ProcessDataAndExit();
							break;

						#endregion Read Complete

						#region "Error"

						// This marker is queued by the 0xFE branch below, after the antenna and
						// LED off commands.
						case "REPEATED_ERRORS":
							Tracer.WriteLine("Repeated errors -> EXIT");
							this.Dispatcher.Invoke(new Action(() =>
							{
								MessageBox.Show(this, this.FindResource("sEventHandlerException").ToString());
								this.Close();
							}));
							break;

						#endregion "Error"

						default:
							#region Read Block

							// Only operations named "Read Block: 0x..." are handled here; any
							// other name in the default case is ignored.
							if (e.OperationName.StartsWith("Read Block: 0x") == false)
							{
								break;	// OK
							}
							if (this.m_TelidInfo.PerformBlockNumberCheck)
							{
								// When block-number checking is enabled and the compare fails, the
								// first two bytes are logged and the block is not stored.
								if (e.CompareOK == false)
								{
									Tracer.WriteLine("Wrong block read. First bytes: " + caltatra.DevTools.Converter.HEXString.FromByteArray(e.Data.GetRange(0, 2).ToArray(), " "));
									WrongBlockErrorLogger.LogError(
										m_TelidInfo.ProductName,
										caltatra.DevTools.Converter.HEXString.FromByteArray(e.Data.GetRange(0, 2).ToArray(), " "),
										e.OperationName.Substring((e.OperationName.LastIndexOf("0x") + 1)));
									break;
								}
							}
							// The block index is the hex text after the last "0x"; for example,
							// "Read Block: 0x1F" gives 31.
							int idx = Convert.ToInt32(e.OperationName.Substring((e.OperationName.LastIndexOf("0x") + 2)), 16);

							if (m_TelidInfo.TelidTechno == TelidTechnologyType.HfPro)
							{
								// Für TELID_pro:
								e.Data.RemoveRange(0, 6);
							}

							// Blocks are stored in arrival order, each with its index. Progress
							// uses the command's own index within the queue, not the block number.
							this.m_ReadData.BlockList.Add(new MemContents.BlockInfo(idx, e.Data.ToArray()));
							this.UpdateReadProgressBar(e.index);
							break;

						#endregion
					}

					#endregion
				}

				#region Wait - Werden gebraucht, wenn der Telid700 nicht iO ist

				// Applies only when IsNot700Reader is false and a tag is known. The thread running
				// this handler sleeps 70 ms or 40 ms depending on the tag technology; other
				// technologies do not wait.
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

				#endregion

				#region Check if data is uploaded

				// Counts every result of this operation, whatever its code. The sixth one pushes
				// the counter past 5, moves the command pointer by -2 and resets the counter.
				if (e.OperationName == "TELID UHF Check data uploaded")
				{
					TELIDProtocol.Communication.UhfTransferCmds.DataNotUploadedCounter++;
					if (TELIDProtocol.Communication.UhfTransferCmds.DataNotUploadedCounter > 5)
					{
						this.m_RFIDReader.SetModifyCommandPointer(-2);
						TELIDProtocol.Communication.UhfTransferCmds.DataNotUploadedCounter = 0;
					}
				}

				#endregion Check if data is uploaded

				#region Repeated errors

				// Queues antenna off, LED off and a REPEATED_ERRORS marker; when the marker
				// succeeds, the switch above closes the window with a message.
				if (e.Result == 0xFE)
				{
					Tracer.WriteLine("Repeated errors --> Turn off LED before exit");
					List<caltatra.DevTools.Communication.InterfaceControl.Command> cmds = new List<caltatra.DevTools.Communication.InterfaceControl.Command>();
					cmds.AddRange(TELIDProtocol.Communication.Cmds.Get_ReaderTurnOffAntenna(m_RFIDReader));
					cmds.AddRange(TELIDProtocol.Communication.Cmds.Get_ReaderTurnOffLED(m_RFIDReader));
					cmds.Add(new caltatra.DevTools.Communication.InterfaceControl.Command("REPEATED_ERRORS"));

					m_RFIDReader.StartSendingCommands(cmds);
				}

				#endregion
			}
			catch (Exception ex)
			{
				// This message box has no owner. The close is wrapped in its own try so a failure
				// there does not escape the handler.
				MessageBox.Show(this.FindResource("sEventHandlerException").ToString());
				Tracer.WriteLine(ex.ToString());
				Tracer.WriteLine(ex.StackTrace);

				try
				{
					this.Dispatcher.Invoke(new Action(() =>
					{
						this.Close();
					}));
				}
				catch
				{ }
			}
		}

		/// <summary>
		/// Builds one command list: LED on, an optional I2C selection, the block reads for the
		/// tag's memory size, then antenna off, LED off and the READ_LOG_COMPLETED marker. All of
		/// it is sent as a single batch.
		/// </summary>
		private void StartReadingContents(string _uidStr = null)
		{
			List<caltatra.DevTools.Communication.InterfaceControl.Command> cmds = new List<caltatra.DevTools.Communication.InterfaceControl.Command>();
			cmds.AddRange(TELIDProtocol.Communication.Cmds.Get_ReaderTurnOnLED(m_RFIDReader).ToArray());

			int memSize;
			switch (m_TelidInfo.EnumType)
			{
				case SupportedTELIDConstants.SupportedTELID_Enum.T311:
				case SupportedTELIDConstants.SupportedTELID_Enum.T311_ac:
				case SupportedTELIDConstants.SupportedTELID_Enum.T311_ac2:
				case SupportedTELIDConstants.SupportedTELID_Enum.T311_ace:
				case SupportedTELIDConstants.SupportedTELID_Enum.T311_ext:
				case SupportedTELIDConstants.SupportedTELID_Enum.T314_ac:
				case SupportedTELIDConstants.SupportedTELID_Enum.T314_ac2:
				case SupportedTELIDConstants.SupportedTELID_Enum.Tempin:
					// Nur den OBERE C12 Chip auslesen!
					memSize = 512;
					cmds.AddRange(TELIDProtocol.Communication.Cmds.Get_ReaderSetI2C(m_RFIDReader, 0xA0, true).ToArray());
					break;

				case SupportedTELIDConstants.SupportedTELID_Enum.T341_512:
					// Nur den OBERE C12 Chip auslesen!
					memSize = 1024;
					cmds.AddRange(TELIDProtocol.Communication.Cmds.Get_ReaderSetI2C(m_RFIDReader, 0xA0, true).ToArray());
					break;
				case SupportedTELIDConstants.SupportedTELID_Enum.T341_1024:
				case SupportedTELIDConstants.SupportedTELID_Enum.T343_1024:
					memSize = 2048;
					cmds.AddRange(TELIDProtocol.Communication.Cmds.Get_ReaderSetI2C(m_RFIDReader, 0xA4, false).ToArray());
					break;
				case SupportedTELIDConstants.SupportedTELID_Enum.T312:
				case SupportedTELIDConstants.SupportedTELID_Enum.T332:
				case SupportedTELIDConstants.SupportedTELID_Enum.T343:
				case SupportedTELIDConstants.SupportedTELID_Enum.T341_256:
				case SupportedTELIDConstants.SupportedTELID_Enum.T342:
				case SupportedTELIDConstants.SupportedTELID_Enum.T343_HTK:
				default:
					// Enum values 35 through 41 use 512 without an I2C command; every other type
					// reaching the default uses 1024 and selects 0xA0.
					if ((int)m_TelidInfo.EnumType >= 35 && (int)m_TelidInfo.EnumType <= 41)
					{
						memSize = 512;
					}
					else
					{
						memSize = 1024;
						cmds.AddRange(TELIDProtocol.Communication.Cmds.Get_ReaderSetI2C(m_RFIDReader, 0xA0, true).ToArray());
					}
					break;
			}

			switch (m_TelidInfo.TelidTechno)
			{
				case TelidTechnologyType.Hf001_v1:
					cmds.AddRange(TELIDProtocol.Communication.Cmds.Get_TELID64_ReadBlocks(m_RFIDReader, 0, memSize));
					break;
				// This path switches the antenna off and enables the tag's process with _uidStr
				// before reading; _uidStr is supplied only by the TELID300pro search.
				case TelidTechnologyType.HfPro:
					cmds.AddRange(TELIDProtocol.Communication.Cmds.Get_ReaderTurnOffAntenna(m_RFIDReader));
					cmds.AddRange
						(TELIDProtocol.Communication.Cmds.Get_TELIDpro_EnableProcess
							(m_RFIDReader, 
							_uidStr, 
							true, 
							null)
						);
					cmds.AddRange
						(TELIDProtocol.Communication.Cmds.Get_TELID128_ReadBlocks
							(	m_RFIDReader,
								this.m_TelidInfo,
								0, 
								memSize));
					
					break;
				default:
					cmds.AddRange(TELIDProtocol.Communication.Cmds.Get_TELID128_ReadBlocks(m_RFIDReader, this.m_TelidInfo, 0, memSize));
					break;
			}

			cmds.AddRange(TELIDProtocol.Communication.Cmds.Get_ReaderTurnOffAntenna(m_RFIDReader));
			cmds.AddRange(TELIDProtocol.Communication.Cmds.Get_ReaderTurnOffLED(m_RFIDReader).ToArray());
			cmds.Add(new caltatra.DevTools.Communication.InterfaceControl.Command("READ_LOG_COMPLETED"));

			// The total includes the LED, I2C, antenna and marker commands, so progress runs over
			// the whole batch, not just the block reads.
			this.m_TotalReadOperations = cmds.Count;
			this.m_RFIDReader.StartSendingCommands(cmds);
			Tracer.WriteLine(string.Format("Start sending: {0} cmds", cmds.Count));
		}

		/// <summary>
		/// Drops the first byte, then reads length-prefixed records. For example, [x, 3, a, b, c,
		/// 2, d, e] gives a 3-byte and a 2-byte tag. Only tags that pass the UID check with product
		/// group 'M' are kept. One match is returned directly; several are sorted and offered in a
		/// dialog.
		/// </summary>
		private caltatra.DevTools.DataStructures.ISO15459.UID_QCMICS GetSelectedUhfTelid(byte[] _readEpcBytes)
		{
			if (_readEpcBytes != null)
			{
				List<UHF_TagUII> tagList = new List<UHF_TagUII>();
				List<byte> readEpcBytes = new List<byte>();
				readEpcBytes.AddRange(_readEpcBytes);
				readEpcBytes.RemoveAt(0);

				while (readEpcBytes.Count > 0)
				{
					byte read_TagIdBytes = readEpcBytes[0];
					readEpcBytes.RemoveAt(0);
					try
					{
						UHF_TagUII currentTag = new UHF_TagUII(readEpcBytes.GetRange(0, read_TagIdBytes).ToArray());
						if (currentTag.IsLorrevexUID)
						{
							if (currentTag.Get_UID_QCMICS().ProductGroup == 'M')
							{
								tagList.Add(currentTag);
							}
						}
						// The record is consumed only after parsing succeeds. A length beyond the
						// remaining bytes, or a parse error, clears the buffer and ends the loop,
						// while tags found so far are kept.
						readEpcBytes.RemoveRange(0, read_TagIdBytes);
					}
					catch
					{
						readEpcBytes.Clear();		// Ungültig
					}
				}

				switch (tagList.Count)
				{
					case 0:
						{
							return null;
						}
					case 1:
						{
							// The chosen tag's EPC bytes are stored in Cmds.EpcBytes before
							// returning.
							TELIDProtocol.Communication.Cmds.EpcBytes = tagList[0].GetUIIBytes();
							return tagList[0].Get_UID_QCMICS();
						}
					default:
						{
							#region Select a tag

							caltatra.DevTools.DataStructures.UHF_TagUII selected = null;
							// Sorting by UID string gives the dialog a stable order.
							tagList.Sort(delegate (UHF_TagUII x, UHF_TagUII y)
							{
								return x.Get_UID_QCMICS().UIDString.CompareTo(y.Get_UID_QCMICS().UIDString);
							});

							// Invoke blocks until the modal dialog closes, so selected is set
							// before it is checked. A cancelled dialog leaves it null, and the
							// method returns null.
							this.Dispatcher.Invoke(new Action(() =>
								{
									SelectEpcWindow w = new SelectEpcWindow(tagList.ToArray());
									w.Owner = this;
									bool dialogResult = w.ShowDialog().Value;

									if (dialogResult)
									{
										selected = w.SelectedTag;
									}
								}));

							if (selected != null)
							{
								TELIDProtocol.Communication.Cmds.EpcBytes = selected.GetUIIBytes();
								return selected.Get_UID_QCMICS();
							}

							#endregion
							break;
						}
				}
			}

			return null;
		}

		#endregion "Event Handlers"
	}
}
