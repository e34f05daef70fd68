/*
 * Runs a reader conversation over a serial, Bluetooth, PCAN, UDP or TCP port, either as queued
 * command lists on a background thread or as single synchronous calls. StartSendingCommands hands
 * a list to the worker, which copies it, sends each command and collects bytes until a protocol
 * checker returns a complete answer or the wait runs out. The worker then raises
 * CommandResultChanged and chooses the next index from the command's error rules. When no list is
 * queued it can poll the reader ID and raise ReaderInformationChanged. The worker and
 * SendAndReceive share m_CommLock, so only one of them talks to the port at a time.
 */
using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO.Ports;
using System.Net;
using System.Net.Sockets;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Threading;
using caltatra.DevTools;
using caltatra.DevTools.Communication;
using caltatra.DevTools.Communication.InterfaceControl;
using caltatra.DevTools.Communication.Protocols;
using caltatra.DevTools.Communication.SerialPort;

namespace caltatra.DevTools.Communication.InterfaceControl
{
	/// <summary>
	/// Builds on PortControl, which supplies OpenPort, ClosePort, SendData, ReceiveData,
	/// ClearBuffer and BytesToRead. Every frame passes through the framing helpers here, which wrap
	/// it for the configured transport and update its sequence number before it is sent.
	/// </summary>
	public class InterfaceControl : PortControl
	{
		public delegate void CommandResultEventHandler(object sender, CommandResultEventArgs e);

		public delegate void ReaderInformationEventHandler(object sender, ReaderInformationEventArgs e);

		/// <summary>
		/// The handler receives the same Command object that is addressed and sent next, so it sees
		/// the command before its bytes go out.
		/// </summary>
		public delegate void PreCommandSendEventHandler(Command _cmd);

		/// <summary>
		/// Raised on the worker thread, or on the caller's thread through CheckingReader, with the
		/// reader state and, when connected, the reader ID data and optional battery data.
		/// </summary>
		public event ReaderInformationEventHandler ReaderInformationChanged;

		/// <summary>
		/// Raised only by the worker, once for each processed command and for cancellation;
		/// SendAndReceive returns its result instead of raising this.
		/// </summary>
		public event CommandResultEventHandler CommandResultChanged;

		public event PreCommandSendEventHandler PreCommandExecute;

		/// <summary>
		/// int.MaxValue is the marker for "no pending jump"; any other value is added to the
		/// command index once and the field is then reset to the marker.
		/// </summary>
		private volatile int m_NextCmdPointerModification = int.MaxValue;

		/// <summary>
		/// Ends the worker loop when set; the loop checks it at the top of each pass, so an
		/// exchange already under way finishes first.
		/// </summary>
		private volatile bool m_dispose;

		/// <summary>
		/// Set by CancelOperation and read by the worker on its next pass, which drops its copied
		/// list, reports STOPPED and clears the flag.
		/// </summary>
		private volatile bool m_cancel;

		/// <summary>
		/// Serialises port access between the worker (TryEnter, backs off when busy) and
		/// InternalSendAndReceive (Enter, blocks until free).
		/// </summary>
		private readonly object m_CommLock = new object();

		/// <summary>
		/// True from the first line of the worker until after it has closed the port on exit.
		/// </summary>
		private volatile bool m_threadRunning;

		/// <summary>
		/// True from the moment the worker picks up a list until the list is finished or cancelled;
		/// exposed as ThreadStatusActive.
		/// </summary>
		private volatile bool m_sendingActive;

		/// <summary>
		/// Enables the reader-ID poll while no list is queued; set from StartCommunicationThread.
		/// </summary>
		private volatile bool m_checkReader;

		/// <summary>
		/// When true, the worker sends the auto-off command at start and keeps retrying on each
		/// pass until one attempt succeeds.
		/// </summary>
		private volatile bool m_setAutoOff;

		/// <summary>
		/// When true, CheckingReader follows a successful reader-ID answer with a second query and
		/// adds its data to the connected event.
		/// </summary>
		private volatile bool m_getBatStatus;

		/// <summary>
		/// Replaced by the settings value in the constructor, so the initializer only matters
		/// before construction completes.
		/// </summary>
		private byte m_autoOffValue = 103;

		/// <summary>
		/// A command or an idle check may fail this many times in a row; the failure after that,
		/// e.g. the 21st with the default 20, triggers cancel or error handling.
		/// </summary>
		private volatile int m_maxFailCounter = 20;

		/// <summary>
		/// Local address written into UDP/TCP frames and passed to the UDP answer checker; stays
		/// null for other port types.
		/// </summary>
		private readonly IPAddress m_localIP;

		/// <summary>
		/// For UDP this comes from the settings; for TCP it is filled in by OpenPort from the
		/// connection's local endpoint.
		/// </summary>
		private int m_localUdpTcpPort;

		public byte AutoOffValue
		{
			get
			{
				return m_autoOffValue;
			}
			set
			{
				m_autoOffValue = value;
			}
		}

		public bool SetAutoOffBeforeStart
		{
			get
			{
				return m_setAutoOff;
			}
			set
			{
				m_setAutoOff = value;
			}
		}

		public int MaxFailCounter
		{
			get
			{
				return m_maxFailCounter;
			}
			set
			{
				m_maxFailCounter = value;
			}
		}

		public ReaderConnectionSettings ConnectionSettings => m_ConnSettings;

		/// <summary>
		/// PortType 2 marks a Bluetooth connection; the serial framing helpers pass this flag to
		/// choose the Bluetooth form of a command.
		/// </summary>
		public bool IsBTDevice => m_ConnSettings.PortType == 2;

		public bool IsPCanDevice => m_ConnSettings.IsPCanReader;

		public bool IsUdpTcpDevice
		{
			get
			{
				if (!m_ConnSettings.IsTcpReader)
				{
					return m_ConnSettings.IsUdpReader;
				}
				return true;
			}
		}

		/// <summary>
		/// Sleep in milliseconds between receive polls in the network and PCAN paths and in every
		/// path of CheckingReader and SetAutoOff; values below 1 are stored as 1.
		/// </summary>
		public int ReceiveLoopSleep
		{
			get
			{
				return m_receiveSleep;
			}
			set
			{
				if (value < 1)
				{
					m_receiveSleep = 1;
				}
				else
				{
					m_receiveSleep = value;
				}
			}
		}

		private int m_receiveSleep = 10;

		/// <summary>
		/// Values below 1 are stored as 1, e.g. setting 0 leaves 1.
		/// </summary>
		public int DefaultMaxTimeout
		{
			get
			{
				return m_defaultMaxTimeout;
			}
			set
			{
				if (value < 1)
				{
					m_defaultMaxTimeout = 1;
				}
				else
				{
					m_defaultMaxTimeout = value;
				}
			}
		}

		private int m_defaultMaxTimeout = 500;

		public bool LogExceptionEnabled
		{
			get
			{
				return m_logException;
			}
			set
			{
				m_logException = value;
			}
		}

		/// <summary>
		/// Pending list handed over from other threads; it is also the lock object guarding itself,
		/// shared by StartSendingCommands, CancelOperation and the worker's pick-up step.
		/// </summary>
		private readonly List<Command> m_commandsToSend = new List<Command>();

		private readonly ReaderConnectionSettings m_ConnSettings;

		private bool m_logException;

		private Thread m_PortCommunicationThread;

		/// <summary>
		/// Network readers need a local IP for frame addressing: an empty LocalIpAddr means the
		/// address is discovered, otherwise it is parsed from the settings.
		/// </summary>
		public InterfaceControl(ReaderConnectionSettings _settings)
			: base(_settings)
		{
			m_ConnSettings = _settings;
			if (_settings.IsUdpReader || _settings.IsTcpReader)
			{
				if (string.IsNullOrEmpty(_settings.LocalIpAddr))
				{
					m_localIP = IPTools.GetLocalAddress();
				}
				else
				{
					// If the text does not parse, the exception is swallowed and m_localIP stays
					// null.
					try
					{
						m_localIP = IPAddress.Parse(_settings.LocalIpAddr);
					}
					catch
					{
					}
				}
			}
			// Only UDP takes its local port from the settings here; a TCP port is known only after
			// OpenPort connects.
			if (_settings.IsUdpReader)
			{
				m_localUdpTcpPort = _settings.LocalPort;
			}
			m_dispose = false;
			m_cancel = false;
			// The configured auto-off value replaces the field default, so SetAutoOffBeforeStart
			// uses the settings value unless AutoOffValue is set later.
			m_autoOffValue = _settings.AutoOff;
		}

		/// <summary>
		/// Sets the same stop flag as Dispose and drops all event subscribers.
		/// </summary>
		~InterfaceControl()
		{
			m_dispose = true;
			this.PreCommandExecute = null;
			this.CommandResultChanged = null;
			this.ReaderInformationChanged = null;
		}

		/// <summary>
		/// Does not close the port itself: it sets m_dispose so the worker leaves its loop and
		/// closes the port, and clears the events so no further callbacks reach subscribers.
		/// </summary>
		public void Dispose()
		{
			m_dispose = true;
			this.PreCommandExecute = null;
			this.CommandResultChanged = null;
			this.ReaderInformationChanged = null;
		}

		public bool IsThreadRunning => m_threadRunning;

		/// <summary>
		/// Hides the base OpenPort so that, for TCP, the local port the connection received is
		/// recorded and written into later frames.
		/// </summary>
		public new bool OpenPort()
		{
			bool result = base.OpenPort();
			if (m_ConnSettings.IsTcpReader && result)
			{
				m_localUdpTcpPort = TcpLocalEndPoint.Port;
			}
			return result;
		}

		public bool StartCommunicationThread(bool _checkReaderWhenIdle)
		{
			return StartCommunicationThread(_checkReaderWhenIdle, _getBatStatusWhenIdle: false);
		}

		/// <summary>
		/// Each call creates and starts a new worker thread and clears m_cancel and m_dispose, so a
		/// controller that was disposed can be restarted; returns false only if Thread.Start
		/// throws.
		/// </summary>
		public bool StartCommunicationThread(bool _checkReaderWhenIdle, bool _getBatStatusWhenIdle)
		{
			m_checkReader = _checkReaderWhenIdle;
			m_getBatStatus = _getBatStatusWhenIdle;
			m_PortCommunicationThread = new Thread(ThreadFunction_PortCommunication);
			m_PortCommunicationThread.Priority = ThreadPriority.Normal;
			m_PortCommunicationThread.Name = "PortCommunicationThread";
			m_cancel = false;
			m_dispose = false;
			try
			{
				m_PortCommunicationThread.Start();
			}
			catch
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Taking the list lock makes sure a list queued at the same moment is dropped rather than
		/// picked up after the cancel.
		/// </summary>
		public void CancelOperation()
		{
			lock (m_commandsToSend)
			{
				m_cancel = true;
				m_commandsToSend.Clear();
			}
		}

		public bool ThreadStatusActive => m_sendingActive;

		/// <summary>
		/// Replaces any list the worker has not yet picked up; a list already being processed keeps
		/// running until the worker's next pick-up, which swaps it for this one and restarts at
		/// index 0.
		/// </summary>
		public void StartSendingCommands(List<Command> _commands)
		{
			lock (m_commandsToSend)
			{
				m_commandsToSend.Clear();
				m_commandsToSend.AddRange(_commands);
			}
		}

		/// <summary>
		/// The offset is applied once after the current command's result is handled, e.g. index 2
		/// advanced to 3 with a value of -2 becomes 1; a result below 0 is clamped to 0.
		/// </summary>
		public void SetModifyCommandPointer(int _valueToAdd)
		{
			m_NextCmdPointerModification = _valueToAdd;
		}

		/// <summary>
		/// Worker loop: each pass picks up a new list, handles cancel, takes m_CommLock without
		/// blocking, makes sure the port is open, then either polls the reader while idle or runs
		/// one command and moves the index. Commands whose send fails leave the pass before the
		/// index rules, so they are retried at the same index.
		/// </summary>
		private void ThreadFunction_PortCommunication()
		{
			m_threadRunning = true;
			int failCounter = 0;
			int commandIndex = 0;
			bool autoOffSet = false;
			int resultCode = 255;
			bool commandSucceeded = false;
			List<byte> received = new List<byte>();
			int bytesReceived = 0;
			byte[] answer = null;
			bool receiveOnly = false;
			DateTime startTime;
			DateTime endTime;
			bool lockReleased = true;
			List<Command> commands = new List<Command>();
			try
			{
				// After a 500 ms pause the reader is checked once whether or not idle polling is
				// on, and auto-off is sent if requested; failures here are ignored and auto-off is
				// retried in the loop.
				Thread.Sleep(500);
				if (base.IsOpen)
				{
					CheckingReader();
				}
				if (m_setAutoOff)
				{
					autoOffSet = SetAutoOff(m_autoOffValue);
				}
			}
			catch
			{
			}
			// m_dispose can be set by Dispose, by a DISPOSE command, by a DISPOSE found while the
			// port is closed, or by too many failed idle checks.
			while (!m_dispose)
			{
				try
				{
					// A newly queued list is copied out under the lock, so callers can queue again
					// while this copy runs; counters start fresh for it.
					lock (m_commandsToSend)
					{
						if (m_commandsToSend.Count > 0)
						{
							commands.Clear();
							commands.AddRange(m_commandsToSend);
							m_commandsToSend.Clear();
							commandIndex = 0;
							failCounter = 0;
							m_sendingActive = true;
						}
					}
					// Cancel clears the working copy and reports index 0 named STOPPED with result
					// 254 and zero elapsed time.
					if (m_cancel)
					{
						commands.Clear();
						m_sendingActive = false;
						m_cancel = false;
						failCounter = 0;
						try
						{
							this.CommandResultChanged?.Invoke(this, new CommandResultEventArgs(0, "STOPPED", 254, TimeSpan.FromMilliseconds(0.0)));
						}
						catch
						{
						}
					}
					// While the flag says this thread still holds m_CommLock, the pass is skipped
					// rather than entering the lock again.
					if (!lockReleased)
					{
						continue;
					}
					Thread.Sleep(10);
					// A synchronous SendAndReceive holds the lock for its whole exchange; the
					// worker waits 10 ms and tries again on the next pass instead of blocking.
					if (!Monitor.TryEnter(m_CommLock))
					{
						Thread.Sleep(10);
						lockReleased = true;
						continue;
					}
					lockReleased = false;
					// Retries auto-off on each pass until a success is recorded, so a reader that
					// was not answering at start still gets the setting once reachable.
					if (m_setAutoOff & !autoOffSet && base.IsOpen)
					{
						autoOffSet = SetAutoOff(m_autoOffValue);
					}
					ReaderInformationEventHandler readerInformationChanged;
					CommandResultEventHandler commandResultChanged;
					// With a closed port only a list whose first entry is PORT OPEN makes
					// progress; any other list, or no list, reports PORT_NOT_VALID every 500 ms.
					if (!base.IsOpen)
					{
						if (commands.Count > 0)
						{
							// PORT OPEN is handled by opening the port, not by sending: its bytes
							// are dropped so that once the port opens it falls through as a
							// byte-less command and is reported with result 0.
							if (commands[0].Name.Equals("PORT OPEN", StringComparison.OrdinalIgnoreCase))
							{
								if (commands[0].Bytes != null)
								{
									commands[0].Bytes.Clear();
									commands[0].Bytes = null;
								}
								startTime = DateTime.Now;
								if (!base.IsOpen && !OpenPort())
								{
									// On a failed open the command's minimum or fixed wait is
									// slept before reporting 63; the failure counter is not
									// increased, so opening is retried on each later pass until
									// cancelled.
									if (commands[0].Wait is CommandInfo.MinMaxWaitTime && (commands[0].Wait as CommandInfo.MinMaxWaitTime).MinValue > 0)
									{
										Thread.Sleep((commands[0].Wait as CommandInfo.MinMaxWaitTime).MinValue);
									}
									if (commands[0].Wait is CommandInfo.FixedWaitTime && (commands[0].Wait as CommandInfo.FixedWaitTime).Value > 0)
									{
										Thread.Sleep((commands[0].Wait as CommandInfo.FixedWaitTime).Value);
									}
									endTime = DateTime.Now;
									try
									{
										commandResultChanged = this.CommandResultChanged;
										commandResultChanged?.Invoke(this, new CommandResultEventArgs(0, commands[0].Name, 63, endTime - startTime));
									}
									catch
									{
									}
									Monitor.Exit(m_CommLock);
									lockReleased = true;
									continue;
								}
							}
							else
							{
								// A DISPOSE anywhere in the list stops the loop even though the
								// port is closed; PORT_NOT_VALID is still reported before leaving.
								foreach (Command item in commands)
								{
									if (item.Name.CompareTo("DISPOSE") == 0)
									{
										m_dispose = true;
										break;
									}
								}
								try
								{
									readerInformationChanged = this.ReaderInformationChanged;
									readerInformationChanged?.Invoke(this, new ReaderInformationEventArgs(ReaderState.PORT_NOT_VALID));
								}
								catch
								{
								}
								Monitor.Exit(m_CommLock);
								lockReleased = true;
								Thread.Sleep(500);
								continue;
							}
						}
						else
						{
							try
							{
								readerInformationChanged = this.ReaderInformationChanged;
								readerInformationChanged?.Invoke(this, new ReaderInformationEventArgs(ReaderState.PORT_NOT_VALID));
							}
							catch
							{
							}
							Monitor.Exit(m_CommLock);
							lockReleased = true;
							Thread.Sleep(500);
							continue;
						}
					}
					// Idle branch: with polling on, a successful check resets the counter and
					// waits 750 ms; a failed one waits 200 ms and counts towards m_maxFailCounter.
					if (commands.Count <= 0)
					{
						commandIndex = 0;
						if (m_checkReader)
						{
							if (CheckingReader())
							{
								failCounter = 0;
								Monitor.Exit(m_CommLock);
								lockReleased = true;
								Thread.Sleep(750);
								continue;
							}
							failCounter++;
							// After more than m_maxFailCounter failed checks in a row, e.g. 21
							// with the default, ERROR is reported and Dispose ends the worker.
							if (failCounter > m_maxFailCounter)
							{
								try
								{
									readerInformationChanged = this.ReaderInformationChanged;
									readerInformationChanged?.Invoke(this, new ReaderInformationEventArgs(ReaderState.ERROR));
								}
								catch
								{
								}
								Dispose();
								failCounter = 0;
							}
							Monitor.Exit(m_CommLock);
							lockReleased = true;
							Thread.Sleep(200);
							continue;
						}
						Monitor.Exit(m_CommLock);
						lockReleased = true;
						Thread.Sleep(750);
						continue;
					}
					// commandIndex always points into commands here, because the end-of-list check
					// below clears the list once the index runs past its end.
					Command commandInfo = commands[commandIndex];
					if (failCounter > m_maxFailCounter)
					{
						// A command without error rules always cancels after too many failures;
						// one with rules cancels only if CancelOnRepeatedErrors is set, otherwise
						// it keeps retrying.
						bool cancelOnRepeatedErrors = commandInfo.Error == null || commandInfo.Error.CancelOnRepeatedErrors;
						if (cancelOnRepeatedErrors)
						{
							try
							{
								commandResultChanged = this.CommandResultChanged;
								commandResultChanged?.Invoke(this, new CommandResultEventArgs(commandIndex, commandInfo.Name, 255, TimeSpan.FromMilliseconds(0.0)));
							}
							catch
							{
							}
							CancelOperation();
							failCounter = 0;
							Monitor.Exit(m_CommLock);
							lockReleased = true;
							continue;
						}
					}
					// PORT CLOSE closes the port and drops its bytes, so it continues as a
					// byte-less step reported with result 0.
					if (commandInfo.Name.Equals("PORT CLOSE", StringComparison.OrdinalIgnoreCase))
					{
						if (commandInfo.Bytes != null)
						{
							commandInfo.Bytes.Clear();
							commandInfo.Bytes = null;
						}
						ClosePort();
					}
					// DISPOSE reports result 0 before Dispose clears the event subscribers, so
					// this report is the last event delivered.
					if (commandInfo.Name.Equals("DISPOSE", StringComparison.OrdinalIgnoreCase))
					{
						try
						{
							commandResultChanged = this.CommandResultChanged;
							commandResultChanged?.Invoke(this, new CommandResultEventArgs(commandIndex, commandInfo.Name, 0, TimeSpan.FromMilliseconds(0.0)));
						}
						catch
						{
						}
						Dispose();
						Monitor.Exit(m_CommLock);
						lockReleased = true;
						continue;
					}
					bool sent = false;
					try
					{
						// Raised before addressing and sending, so a handler sees the command
						// before its bytes are updated for this transfer.
						this.PreCommandExecute?.Invoke(commandInfo);
					}
					catch
					{
					}
					commandSucceeded = false;
					try
					{
						if (commandInfo.Bytes != null)
						{
							receiveOnly = false;
							if (base.IsOpen)
							{
								// Sequence number and addressing are rewritten on every send, so a
								// command repeated or rerun through REPEAT_ALL always carries a
								// new sequence number.
								Update_SeqNum_PcanAddress_IPs_I2CAddr(commandInfo, ConnectionSettings.RemotePCanAddr, ConnectionSettings.LocalPCanAddr, ConnectionSettings.RemoteIpAddr, m_localIP, ConnectionSettings.RemotePort.ToString(), m_localUdpTcpPort.ToString(), ConnectionSettings.I2C_Address);
								ClearBuffer();
								sent = SendData(commandInfo.Bytes.ToArray());
								// A failed send reports 63, counts a failure and, if it was a
								// reader-ID request, marks the port as not valid; the index stays,
								// so the same command is retried.
								if (!sent)
								{
									try
									{
										commandResultChanged = this.CommandResultChanged;
										commandResultChanged?.Invoke(this, new CommandResultEventArgs(commandIndex, commandInfo.Name, 63, TimeSpan.FromMilliseconds(0.0)));
									}
									catch
									{
									}
									failCounter++;
									if (IsReaderIdCommand(commandInfo.Bytes))
									{
										try
										{
											readerInformationChanged = this.ReaderInformationChanged;
											readerInformationChanged?.Invoke(this, new ReaderInformationEventArgs(ReaderState.PORT_NOT_VALID));
										}
										catch
										{
										}
									}
									Monitor.Exit(m_CommLock);
									lockReleased = true;
									continue;
								}
								// On a plain PCAN connection the transmitted frame must be read
								// back unchanged before the answer is awaited; a missing or
								// different echo is treated like a failed send.
								if (m_ConnSettings.IsPCanReader && !m_ConnSettings.IsTcpReader && !m_ConnSettings.IsUdpReader && !ReceiveEcho(commandInfo.Bytes.ToArray()))
								{
									failCounter++;
									if (IsReaderIdCommand(commandInfo.Bytes))
									{
										try
										{
											readerInformationChanged = this.ReaderInformationChanged;
											readerInformationChanged?.Invoke(this, new ReaderInformationEventArgs(ReaderState.READER_DISCONNECTED));
										}
										catch
										{
										}
									}
									try
									{
										commandResultChanged = this.CommandResultChanged;
										commandResultChanged?.Invoke(this, new CommandResultEventArgs(commandIndex, commandInfo.Name, 63, TimeSpan.FromMilliseconds(0.0)));
									}
									catch
									{
									}
									Monitor.Exit(m_CommLock);
									lockReleased = true;
									continue;
								}
							}
							else
							{
								try
								{
									commandResultChanged = this.CommandResultChanged;
									commandResultChanged?.Invoke(this, new CommandResultEventArgs(commandIndex, commandInfo.Name, 63, TimeSpan.FromMilliseconds(0.0)));
								}
								catch
								{
								}
								failCounter++;
								Monitor.Exit(m_CommLock);
								lockReleased = true;
								continue;
							}
						}
						else
						{
							// A command without bytes only receives if it is named RECEIVE ONLY;
							// any other byte-less command is just a timed step reported with
							// result 0.
							receiveOnly = commandInfo.Name.Equals("RECEIVE ONLY", StringComparison.OrdinalIgnoreCase);
						}
						startTime = DateTime.Now;
						// Without a Wait the receive window is 500 ms. MinMax sleeps MinValue then
						// waits up to MaxValue more; Fixed sleeps Value and sets the window to 0,
						// so only one receive pass runs; Max sets the window only. startTime is
						// taken before these sleeps, so reported durations include them.
						int maxWait = 500;
						if (commandInfo.Wait != null)
						{
							if (commandInfo.Wait is CommandInfo.MinMaxWaitTime)
							{
								if ((commandInfo.Wait as CommandInfo.MinMaxWaitTime).MinValue > 0)
								{
									Thread.Sleep((commandInfo.Wait as CommandInfo.MinMaxWaitTime).MinValue);
									endTime = DateTime.Now;
								}
								maxWait = (commandInfo.Wait as CommandInfo.MinMaxWaitTime).MaxValue;
							}
							if (commandInfo.Wait is CommandInfo.FixedWaitTime)
							{
								if ((commandInfo.Wait as CommandInfo.FixedWaitTime).Value > 0)
								{
									Thread.Sleep((commandInfo.Wait as CommandInfo.FixedWaitTime).Value);
									endTime = DateTime.Now;
								}
								maxWait = 0;
							}
							if (commandInfo.Wait is CommandInfo.MaxWaitTime)
							{
								maxWait = (commandInfo.Wait as CommandInfo.MaxWaitTime).Value;
							}
						}
						// The do-while always reads at least once, even with a window of 0 from a
						// FixedWaitTime.
						if (sent | receiveOnly)
						{
							received.Clear();
							bytesReceived = 0;
							answer = null;
							byte[] chunk = null;
							DateTime receiveStart = DateTime.Now;
							do
							{
								chunk = ReceiveData(ref bytesReceived);
								if (bytesReceived > 0)
								{
									// Only the first count bytes are kept when ReceiveData returns
									// a larger array; an array shorter than the count adds
									// nothing.
									if (chunk.Length != bytesReceived)
									{
										if (chunk.Length > bytesReceived)
										{
											for (int i = 0; i < bytesReceived; i++)
											{
												received.Add(chunk[i]);
											}
										}
									}
									else
									{
										received.AddRange(chunk);
									}
								}
								// The checker is chosen by transport; receiveOnly is passed as
								// answerIsEcho and ProtocolType -1 as echoInAnswer, and a non-null
								// result means a complete answer is in the buffer.
								if (ConnectionSettings.IsUdpReader || ConnectionSettings.IsTcpReader)
								{
									answer = ProtocolCheckUdp.GetAnswer(received.ToArray(), receiveOnly, ConnectionSettings.ProtocolType == -1, m_localIP.ToString(), m_localUdpTcpPort, ConnectionSettings.RemoteIpAddr, ConnectionSettings.RemotePort, ConnectionSettings.LocalPCanAddr, ConnectionSettings.RemotePCanAddr);
									if (answer != null)
									{
										endTime = DateTime.Now;
										break;
									}
									Thread.Sleep(m_receiveSleep);
									endTime = DateTime.Now;
								}
								else if (ConnectionSettings.IsPCanReader)
								{
									answer = ProtocolCheckPCan.GetAnswer(received.ToArray(), receiveOnly, ConnectionSettings.ProtocolType == -1, ConnectionSettings.LocalPCanAddr, ConnectionSettings.RemotePCanAddr);
									if (answer != null)
									{
										endTime = DateTime.Now;
										break;
									}
									Thread.Sleep(m_receiveSleep);
									endTime = DateTime.Now;
								}
								else
								{
									answer = ProtocolCheck.GetAnswer(received.ToArray(), receiveOnly, ConnectionSettings.ProtocolType == -1);
									if (answer != null)
									{
										endTime = DateTime.Now;
										break;
									}
									Thread.Sleep(10);
									endTime = DateTime.Now;
								}
							}
							while ((DateTime.Now - receiveStart).TotalMilliseconds < maxWait);
							// No answer within the window gives result 63; an answer's own result
							// code decides between the error and success paths.
							if (answer != null)
							{
								// A non-zero code is reported with the payload when it can be
								// extracted, and a reader-ID request also marks the reader as
								// disconnected.
								resultCode = ProtocolCheck.GetResultInAnswer(answer);
								if (resultCode != 0)
								{
									if (IsReaderIdCommand(commandInfo.Bytes))
									{
										try
										{
											readerInformationChanged = this.ReaderInformationChanged;
											readerInformationChanged?.Invoke(this, new ReaderInformationEventArgs(ReaderState.READER_DISCONNECTED));
										}
										catch
										{
										}
									}
									byte[] errorData;
									try
									{
										errorData = ProtocolCheck.GetDataInAnswer(answer, ConnectionSettings.ProtocolType == -1);
									}
									catch
									{
										errorData = null;
									}
									try
									{
										commandResultChanged = this.CommandResultChanged;
										commandResultChanged?.Invoke(this, new CommandResultEventArgs(commandIndex, commandInfo.Name, resultCode, errorData, answer, compareSuccessful: false, endTime - startTime));
									}
									catch
									{
									}
								}
								else
								{
									byte[] dataInAnswer = ProtocolCheck.GetDataInAnswer(answer, ConnectionSettings.ProtocolType == -1);
									if (dataInAnswer != null)
									{
										if (IsReaderIdCommand(commandInfo.Bytes))
										{
											try
											{
												readerInformationChanged = this.ReaderInformationChanged;
												if (readerInformationChanged != null)
												{
													// For protocol 4098 the first two bytes of the
													// answer data are removed before the rest is
													// reported as the reader ID.
													if (m_ConnSettings.ProtocolType == 4098)
													{
														List<byte> readerId = new List<byte>();
														readerId.AddRange(dataInAnswer);
														readerId.RemoveRange(0, 2);
														readerInformationChanged(this, new ReaderInformationEventArgs(ReaderState.READER_CONNECTED, readerId.ToArray()));
													}
													else
													{
														readerInformationChanged(this, new ReaderInformationEventArgs(ReaderState.READER_CONNECTED, dataInAnswer));
													}
												}
											}
											catch
											{
											}
										}
										// With a Compare, success means the expected bytes occur
										// in the answer data at AnswerPointer; without one, any
										// answer with data counts as success.
										if (commandInfo.Compare != null)
										{
											commandSucceeded = CompareData(dataInAnswer, commandInfo.Compare.ToCompare, commandInfo.Compare.AnswerPointer);
											try
											{
												commandResultChanged = this.CommandResultChanged;
												commandResultChanged?.Invoke(this, new CommandResultEventArgs(commandIndex, commandInfo.Name, resultCode, dataInAnswer, answer, commandSucceeded, endTime - startTime));
											}
											catch
											{
											}
										}
										else
										{
											try
											{
												commandResultChanged = this.CommandResultChanged;
												commandResultChanged?.Invoke(this, new CommandResultEventArgs(commandIndex, commandInfo.Name, resultCode, dataInAnswer, answer, compareSuccessful: false, endTime - startTime));
											}
											catch
											{
											}
											commandSucceeded = true;
										}
									}
									else
									{
										if (IsReaderIdCommand(commandInfo.Bytes))
										{
											try
											{
												readerInformationChanged = this.ReaderInformationChanged;
												readerInformationChanged?.Invoke(this, new ReaderInformationEventArgs(ReaderState.READER_DISCONNECTED));
											}
											catch
											{
											}
										}
										// An answer with result 0 but no data fails a non-empty
										// Compare with 63, but passes an empty Compare or no
										// Compare.
										if (commandInfo.Compare != null)
										{
											if (commandInfo.Compare.ToCompare.Length != 0)
											{
												try
												{
													commandResultChanged = this.CommandResultChanged;
													commandResultChanged?.Invoke(this, new CommandResultEventArgs(commandIndex, commandInfo.Name, 63, endTime - startTime));
												}
												catch
												{
												}
												commandSucceeded = false;
											}
											else
											{
												try
												{
													commandResultChanged = this.CommandResultChanged;
													commandResultChanged?.Invoke(this, new CommandResultEventArgs(commandIndex, commandInfo.Name, resultCode, null, answer, compareSuccessful: false, endTime - startTime));
												}
												catch
												{
												}
												commandSucceeded = true;
											}
										}
										else
										{
											try
											{
												commandResultChanged = this.CommandResultChanged;
												commandResultChanged?.Invoke(this, new CommandResultEventArgs(commandIndex, commandInfo.Name, resultCode, null, answer, compareSuccessful: false, endTime - startTime));
											}
											catch
											{
											}
											commandSucceeded = true;
										}
									}
								}
							}
							else
							{
								// resultCode is set to 63 here so the index rules below count this
								// as a failure.
								resultCode = 63;
								if (IsReaderIdCommand(commandInfo.Bytes))
								{
									try
									{
										readerInformationChanged = this.ReaderInformationChanged;
										readerInformationChanged?.Invoke(this, new ReaderInformationEventArgs(ReaderState.READER_DISCONNECTED));
									}
									catch
									{
									}
								}
								try
								{
									commandResultChanged = this.CommandResultChanged;
									commandResultChanged?.Invoke(this, new CommandResultEventArgs(commandIndex, commandInfo.Name, 63, endTime - startTime));
								}
								catch
								{
								}
							}
						}
						else
						{
							// Byte-less steps report success with the elapsed wait time.
							endTime = DateTime.Now;
							try
							{
								commandResultChanged = this.CommandResultChanged;
								commandResultChanged?.Invoke(this, new CommandResultEventArgs(commandIndex, commandInfo.Name, 0, endTime - startTime));
							}
							catch
							{
							}
							resultCode = 0;
							commandSucceeded = true;
							// REPEAT_ALL restarts at the first command and skips the index rules,
							// so the list runs again and again until cancelled or replaced.
							if (commandInfo.Name.Equals("REPEAT_ALL", StringComparison.OrdinalIgnoreCase))
							{
								commandIndex = 0;
								Monitor.Exit(m_CommLock);
								lockReleased = true;
								continue;
							}
						}
					}
					catch (Exception ex)
					{
						// Any exception during the exchange is reported as 63 for the current
						// command and then goes through the normal index rules as a failure.
						resultCode = 63;
						try
						{
							commandResultChanged = this.CommandResultChanged;
							commandResultChanged?.Invoke(this, new CommandResultEventArgs(commandIndex, commandInfo.Name, 63, TimeSpan.FromMilliseconds(0.0)));
						}
						catch
						{
						}
						if (m_logException)
						{
							Tracer.WriteLine("InterfaceControl: EXCEPTION");
							Tracer.WriteLine("InterfaceControl: " + ex.ToString());
							Tracer.WriteLine("InterfaceControl: " + ex.StackTrace);
						}
					}
					// With error rules, a failed command moves on only if NextOnFail is set,
					// otherwise it repeats; a success resets the counter and moves on only if
					// NextOnSuccess is set, so without it the same command repeats after success.
					if (commandInfo.Error != null)
					{
						if (resultCode != 0)
						{
							if (commandInfo.Error.NextOnFail)
							{
								commandIndex++;
							}
							else
							{
								failCounter++;
							}
						}
						else
						{
							if (commandSucceeded)
							{
								failCounter = 0;
								if (commandInfo.Error.NextOnSuccess)
								{
									commandIndex++;
								}
							}
							else if (commandInfo.Error.NextOnFail)
							{
								commandIndex++;
							}
							else
							{
								failCounter++;
							}
						}
					}
					else if (resultCode == 0)
					{
						// Without error rules a command moves on only when its result is 0 and its
						// check succeeded; any other outcome repeats it.
						if (commandSucceeded)
						{
							failCounter = 0;
							commandIndex++;
						}
						else
						{
							failCounter++;
						}
					}
					else
					{
						failCounter++;
					}
					// A jump requested through SetModifyCommandPointer is added after the normal
					// step, e.g. index 4 stepped to 5 with +3 becomes 8, which ends a list of 6
					// commands.
					if (m_NextCmdPointerModification != int.MaxValue)
					{
						commandIndex += m_NextCmdPointerModification;
						m_NextCmdPointerModification = int.MaxValue;
						if (commandIndex < 0)
						{
							commandIndex = 0;
						}
					}
					// Running past the end finishes the list; the worker then goes back to idle
					// polling.
					if (commandIndex >= commands.Count)
					{
						commands.Clear();
						commandIndex = 0;
						m_sendingActive = false;
					}
				}
				catch (Exception ex3)
				{
					if (m_logException)
					{
						Tracer.WriteLine("InterfaceControl: EXCEPTION");
						Tracer.WriteLine("InterfaceControl: " + ex3.ToString());
						Tracer.WriteLine("InterfaceControl: " + ex3.StackTrace);
					}
				}
				finally
				{
					try
					{
						// Frees m_CommLock on any path that left the try while still holding it,
						// including exceptions thrown after TryEnter.
						if (!lockReleased)
						{
							Monitor.Exit(m_CommLock);
							lockReleased = true;
						}
					}
					catch
					{
					}
				}
			}
			// On exit the port is closed; if auto-off was set by this worker, auto-off value 8 is
			// sent first.
			if (base.IsOpen)
			{
				if (autoOffSet)
				{
					SetAutoOff(8);
				}
				ClosePort();
			}
			m_threadRunning = false;
		}

		/// <summary>
		/// Tests whether _fromUser appears in _data starting at _startIndex, e.g. data of 4 bytes,
		/// expected 2 bytes and start 2 compares data[2] and data[3]; start 3 gives 2 + 3 = 5 &gt;
		/// 4 and returns false.
		/// </summary>
		private bool CompareData(byte[] _data, byte[] _fromUser, int _startIndex)
		{
			if (_fromUser.Length + _startIndex > _data.Length)
			{
				return false;
			}
			int dataIndex = _startIndex;
			for (int i = 0; i < _fromUser.Length; i++)
			{
				if (_fromUser[i] != _data[dataIndex])
				{
					return false;
				}
				dataIndex++;
			}
			return true;
		}

		/// <summary>
		/// Sends the reader-ID request for the current protocol and waits up to 500 ms for a
		/// complete answer; any complete answer, whatever its result code, is reported as
		/// READER_CONNECTED and returns true.
		/// </summary>
		private bool CheckingReader()
		{
			try
			{
				int _bytesReceived = 0;
				List<byte> request = new List<byte>();
				request.AddRange(GetReaderIdCommand());
				// Protocols without a reader-ID command produce an empty request, so the check
				// fails without touching the port.
				if (request.Count <= 0)
				{
					return false;
				}
				Update_SeqNum_PcanAddress_IPs_I2CAddr(request, ConnectionSettings.RemotePCanAddr, ConnectionSettings.LocalPCanAddr, ConnectionSettings.RemoteIpAddr, m_localIP, ConnectionSettings.RemotePort.ToString(), m_localUdpTcpPort.ToString(), ConnectionSettings.I2C_Address);
				ClearBuffer();
				if (!SendData(request.ToArray()))
				{
					return false;
				}
				if (m_ConnSettings.IsPCanReader && !m_ConnSettings.IsTcpReader && !m_ConnSettings.IsUdpReader && !ReceiveEcho(request.ToArray()))
				{
					return false;
				}
				List<byte> received = new List<byte>();
				byte[] answer = null;
				byte[] chunk = null;
				DateTime now = DateTime.Now;
				// The receive window is measured from the moment after the send and, for PCAN,
				// after the echo.
				while ((DateTime.Now - now).TotalMilliseconds < 500.0)
				{
					chunk = ReceiveData(ref _bytesReceived);
					if (_bytesReceived > 0)
					{
						if (chunk.Length != _bytesReceived)
						{
							if (chunk.Length > _bytesReceived)
							{
								for (int i = 0; i < _bytesReceived; i++)
								{
									received.Add(chunk[i]);
								}
							}
						}
						else
						{
							received.AddRange(chunk);
						}
					}
					if (ConnectionSettings.IsUdpReader || ConnectionSettings.IsTcpReader)
					{
						answer = ProtocolCheckUdp.GetAnswer(received.ToArray(), answerIsEcho: false, echoInAnswer: false, m_localIP.ToString(), m_localUdpTcpPort, ConnectionSettings.RemoteIpAddr, ConnectionSettings.RemotePort, ConnectionSettings.LocalPCanAddr, ConnectionSettings.RemotePCanAddr);
						if (answer != null)
						{
							break;
						}
						Thread.Sleep(m_receiveSleep);
					}
					else if (ConnectionSettings.IsPCanReader)
					{
						answer = ProtocolCheckPCan.GetAnswer(received.ToArray(), answerIsEcho: false, echoInAnswer: false, ConnectionSettings.LocalPCanAddr, ConnectionSettings.RemotePCanAddr);
						if (answer != null)
						{
							break;
						}
						Thread.Sleep(m_receiveSleep);
					}
					else
					{
						answer = ProtocolCheck.GetAnswer(received.ToArray(), answerIsEcho: false, echoInAnswer: false);
						if (answer != null)
						{
							break;
						}
						Thread.Sleep(m_receiveSleep);
					}
				}
				if (answer != null)
				{
					// Protocol 4098 drops the first two data bytes before reporting; the battery
					// query is not made for this protocol.
					if (m_ConnSettings.ProtocolType == 4098)
					{
						List<byte> readerId = new List<byte>();
						readerId.AddRange(ProtocolCheck.GetDataInAnswer(answer, answerContainsEcho: false));
						readerId.RemoveRange(0, 2);
						try
						{
							this.ReaderInformationChanged?.Invoke(this, new ReaderInformationEventArgs(ReaderState.READER_CONNECTED, readerId.ToArray()));
						}
						catch
						{
						}
					}
					else if (m_getBatStatus)
					{
						// The ID answer is kept because the buffer and answer are reused for the
						// second query, and both payloads go into the event.
						byte[] readerIdAnswer = answer;
						request.Clear();
						// The second query is built with the 3000 command helper and waited on for
						// up to 1000 ms; a failed send or echo returns false without any event.
						request.AddRange(get3000Command(229, new byte[1] { 16 }));
						try
						{
							Update_SeqNum_PcanAddress_IPs_I2CAddr(request, ConnectionSettings.RemotePCanAddr, ConnectionSettings.LocalPCanAddr, ConnectionSettings.RemoteIpAddr, m_localIP, ConnectionSettings.RemotePort.ToString(), m_localUdpTcpPort.ToString(), ConnectionSettings.I2C_Address);
							ClearBuffer();
							if (!SendData(request.ToArray()))
							{
								return false;
							}
							if (m_ConnSettings.IsPCanReader && !m_ConnSettings.IsTcpReader && !m_ConnSettings.IsUdpReader && !ReceiveEcho(request.ToArray()))
							{
								return false;
							}
							received.Clear();
							answer = null;
							chunk = null;
							now = DateTime.Now;
							do
							{
								chunk = ReceiveData(ref _bytesReceived);
								if (_bytesReceived > 0)
								{
									if (chunk.Length != _bytesReceived)
									{
										if (chunk.Length > _bytesReceived)
										{
											for (int j = 0; j < _bytesReceived; j++)
											{
												received.Add(chunk[j]);
											}
										}
									}
									else
									{
										received.AddRange(chunk);
									}
								}
								if (ConnectionSettings.IsUdpReader || ConnectionSettings.IsTcpReader)
								{
									answer = ProtocolCheckUdp.GetAnswer(received.ToArray(), answerIsEcho: false, echoInAnswer: false, m_localIP.ToString(), m_localUdpTcpPort, ConnectionSettings.RemoteIpAddr, ConnectionSettings.RemotePort, ConnectionSettings.LocalPCanAddr, ConnectionSettings.RemotePCanAddr);
									if (answer != null)
									{
										break;
									}
									Thread.Sleep(m_receiveSleep);
								}
								else if (ConnectionSettings.IsPCanReader)
								{
									answer = ProtocolCheckPCan.GetAnswer(received.ToArray(), answerIsEcho: false, echoInAnswer: false, ConnectionSettings.LocalPCanAddr, ConnectionSettings.RemotePCanAddr);
									if (answer != null)
									{
										break;
									}
									Thread.Sleep(m_receiveSleep);
								}
								else
								{
									answer = ProtocolCheck.GetAnswer(received.ToArray(), answerIsEcho: false, echoInAnswer: false);
									if (answer != null)
									{
										break;
									}
									Thread.Sleep(m_receiveSleep);
								}
							}
							while ((DateTime.Now - now).TotalMilliseconds < 1000.0);
							if (answer != null)
							{
								// Battery data is added only when the second answer has result 0;
								// otherwise, or with no second answer, only the ID data is
								// reported.
								if (ProtocolCheck.GetResultInAnswer(answer) == 0)
								{
									try
									{
										this.ReaderInformationChanged?.Invoke(this, new ReaderInformationEventArgs(ReaderState.READER_CONNECTED, ProtocolCheck.GetDataInAnswer(readerIdAnswer, ConnectionSettings.ProtocolType == -1), ProtocolCheck.GetDataInAnswer(answer, ConnectionSettings.ProtocolType == -1)));
									}
									catch
									{
									}
								}
								else
								{
									try
									{
										this.ReaderInformationChanged?.Invoke(this, new ReaderInformationEventArgs(ReaderState.READER_CONNECTED, ProtocolCheck.GetDataInAnswer(readerIdAnswer, ConnectionSettings.ProtocolType == -1)));
									}
									catch
									{
									}
								}
							}
						}
						catch
						{
							// An exception during the second query still reports the reader as
							// connected with the ID data already received.
							try
							{
								this.ReaderInformationChanged?.Invoke(this, new ReaderInformationEventArgs(ReaderState.READER_CONNECTED, ProtocolCheck.GetDataInAnswer(readerIdAnswer, ConnectionSettings.ProtocolType == -1)));
							}
							catch
							{
							}
						}
					}
					else
					{
						try
						{
							this.ReaderInformationChanged?.Invoke(this, new ReaderInformationEventArgs(ReaderState.READER_CONNECTED, ProtocolCheck.GetDataInAnswer(answer, ConnectionSettings.ProtocolType == -1)));
						}
						catch
						{
						}
					}
				}
				else
				{
					// No answer in time reports READER_DISCONNECTED and counts as a failed check
					// for the worker.
					try
					{
						this.ReaderInformationChanged?.Invoke(this, new ReaderInformationEventArgs(ReaderState.READER_DISCONNECTED));
					}
					catch
					{
					}
					return false;
				}
				return true;
			}
			catch (Exception ex)
			{
				// An exception, e.g. from a closed port, is logged if enabled and reported as
				// PORT_NOT_VALID.
				if (m_logException)
				{
					Tracer.WriteLine("InterfaceControl: EXCEPTION");
					Tracer.WriteLine("InterfaceControl: " + ex.ToString());
					Tracer.WriteLine("InterfaceControl: " + ex.StackTrace);
				}
				try
				{
					this.ReaderInformationChanged?.Invoke(this, new ReaderInformationEventArgs(ReaderState.PORT_NOT_VALID));
				}
				catch (Exception ex2)
				{
					if (m_logException)
					{
						Tracer.WriteLine("InterfaceControl: EXCEPTION");
						Tracer.WriteLine("InterfaceControl: " + ex2.ToString());
						Tracer.WriteLine("InterfaceControl: " + ex2.StackTrace);
					}
				}
				return false;
			}
		}

		/// <summary>
		/// Sends the auto-off value and returns true on any complete answer within 500 ms; its
		/// result code is not inspected.
		/// </summary>
		private bool SetAutoOff(byte _value)
		{
			try
			{
				// Protocols 4 and 4098 are treated as already done, so nothing is sent and the
				// worker stops retrying.
				switch (m_ConnSettings.ProtocolType)
				{
				case 4:
				case 4098:
					return true;
				}
				int _bytesReceived = 0;
				List<byte> request = new List<byte>();
				request.AddRange(GetSetAutoOffCommand(_value));
				if (request.Count <= 0)
				{
					return false;
				}
				Update_SeqNum_PcanAddress_IPs_I2CAddr(request, ConnectionSettings.RemotePCanAddr, ConnectionSettings.LocalPCanAddr, ConnectionSettings.RemoteIpAddr, m_localIP, ConnectionSettings.RemotePort.ToString(), m_localUdpTcpPort.ToString(), ConnectionSettings.I2C_Address);
				ClearBuffer();
				if (!SendData(request.ToArray()))
				{
					return false;
				}
				if (m_ConnSettings.IsPCanReader && !m_ConnSettings.IsTcpReader && !m_ConnSettings.IsUdpReader && !ReceiveEcho(request.ToArray()))
				{
					return false;
				}
				List<byte> received = new List<byte>();
				byte[] answer = null;
				byte[] chunk = null;
				DateTime now = DateTime.Now;
				while ((DateTime.Now - now).TotalMilliseconds < 500.0)
				{
					chunk = ReceiveData(ref _bytesReceived);
					if (_bytesReceived > 0)
					{
						if (chunk.Length != _bytesReceived)
						{
							if (chunk.Length > _bytesReceived)
							{
								for (int i = 0; i < _bytesReceived; i++)
								{
									received.Add(chunk[i]);
								}
							}
						}
						else
						{
							received.AddRange(chunk);
						}
					}
					if (ConnectionSettings.IsUdpReader || ConnectionSettings.IsTcpReader)
					{
						answer = ProtocolCheckUdp.GetAnswer(received.ToArray(), answerIsEcho: false, echoInAnswer: false, m_localIP.ToString(), m_localUdpTcpPort, ConnectionSettings.RemoteIpAddr, ConnectionSettings.RemotePort, ConnectionSettings.LocalPCanAddr, ConnectionSettings.RemotePCanAddr);
						if (answer != null)
						{
							break;
						}
						Thread.Sleep(m_receiveSleep);
					}
					else if (ConnectionSettings.IsPCanReader)
					{
						answer = ProtocolCheckPCan.GetAnswer(received.ToArray(), answerIsEcho: false, echoInAnswer: false, ConnectionSettings.LocalPCanAddr, ConnectionSettings.RemotePCanAddr);
						if (answer != null)
						{
							break;
						}
						Thread.Sleep(m_receiveSleep);
					}
					else
					{
						answer = ProtocolCheck.GetAnswer(received.ToArray(), answerIsEcho: false, echoInAnswer: false);
						if (answer != null)
						{
							break;
						}
						Thread.Sleep(m_receiveSleep);
					}
				}
				// Protocols other than 2 and 3 get an empty command above and end with false, so
				// the worker retries on every pass while SetAutoOffBeforeStart is on.
				if (answer != null)
				{
					return true;
				}
				return false;
			}
			catch (Exception ex)
			{
				if (m_logException)
				{
					Tracer.WriteLine("InterfaceControl: EXCEPTION");
					Tracer.WriteLine("InterfaceControl: " + ex.ToString());
					Tracer.WriteLine("InterfaceControl: " + ex.StackTrace);
				}
			}
			return false;
		}

		/// <summary>
		/// Synchronous exchange using the configured remote addresses; results carry index -1 and
		/// no events are raised.
		/// </summary>
		public CommandResultEventArgs SendAndReceive(Command _cmdToSend)
		{
			return InternalSendAndReceive(_cmdToSend, ConnectionSettings.RemotePCanAddr, ConnectionSettings.RemoteIpAddr, ConnectionSettings.RemotePort);
		}

		public CommandResultEventArgs SendAndReceive(Command _cmdToSend, uint _remotePCanAddr)
		{
			return InternalSendAndReceive(_cmdToSend, _remotePCanAddr, ConnectionSettings.RemoteIpAddr, ConnectionSettings.RemotePort);
		}

		/// <summary>
		/// Returns null without touching the port when no remote IP is given.
		/// </summary>
		public CommandResultEventArgs SendAndReceive(Command _cmdToSend, uint _remotePCanAddr, string _remoteIp, int _remotePort)
		{
			if (_remoteIp != null)
			{
				return InternalSendAndReceive(_cmdToSend, _remotePCanAddr, _remoteIp, _remotePort);
			}
			return null;
		}

		/// <summary>
		/// Same send, wait and receive steps as the worker, returning a CommandResultEventArgs
		/// instead of raising an event; returns null for a null command and, after an exception,
		/// whatever result was built so far.
		/// </summary>
		private CommandResultEventArgs InternalSendAndReceive(Command _cmdToSend, uint _remotePCanAddr, string _remoteIp, int _remotePort)
		{
			if (_cmdToSend == null)
			{
				return null;
			}
			CommandResultEventArgs result = null;
			try
			{
				// Blocks until the worker has finished its current exchange; while held, the
				// worker's TryEnter fails and it stays idle.
				Monitor.Enter(m_CommLock);
				ClearBuffer();
				bool sent = false;
				bool receiveOnly = false;
				bool failed = false;
				if (_cmdToSend.Bytes != null)
				{
					if (base.IsOpen)
					{
						Update_SeqNum_PcanAddress_IPs_I2CAddr(_cmdToSend, _remotePCanAddr, ConnectionSettings.LocalPCanAddr, _remoteIp, m_localIP, _remotePort.ToString(), m_localUdpTcpPort.ToString(), ConnectionSettings.I2C_Address);
						ClearBuffer();
						sent = SendData(_cmdToSend.Bytes.ToArray());
						if (!sent)
						{
							result = new CommandResultEventArgs(-1, _cmdToSend.Name, 63, TimeSpan.FromMilliseconds(0.0));
							failed = true;
						}
						else if (ConnectionSettings.IsPCanReader && !ConnectionSettings.IsTcpReader && !ConnectionSettings.IsUdpReader && !ReceiveEcho(_cmdToSend.Bytes.ToArray()))
						{
							result = new CommandResultEventArgs(-1, _cmdToSend.Name, 63, TimeSpan.FromMilliseconds(0.0));
							failed = true;
						}
					}
					else
					{
						result = new CommandResultEventArgs(-1, _cmdToSend.Name, 63, TimeSpan.FromMilliseconds(0.0));
						failed = true;
					}
				}
				else
				{
					receiveOnly = _cmdToSend.Name.Equals("RECEIVE ONLY", StringComparison.OrdinalIgnoreCase);
				}
				// Send and echo failures return result 63 at once, without applying the command's
				// wait.
				if (failed)
				{
					Monitor.Exit(m_CommLock);
					return result;
				}
				DateTime startTime = DateTime.Now;
				DateTime endTime;
				// Wait types act as in the worker: MinMax sleeps then widens the window, Fixed
				// sleeps and allows one receive pass, Max sets the window.
				int maxWait = 500;
				if (_cmdToSend.Wait != null)
				{
					if (_cmdToSend.Wait is CommandInfo.MinMaxWaitTime)
					{
						if ((_cmdToSend.Wait as CommandInfo.MinMaxWaitTime).MinValue > 0)
						{
							Thread.Sleep((_cmdToSend.Wait as CommandInfo.MinMaxWaitTime).MinValue);
							endTime = DateTime.Now;
						}
						maxWait = (_cmdToSend.Wait as CommandInfo.MinMaxWaitTime).MaxValue;
					}
					if (_cmdToSend.Wait is CommandInfo.FixedWaitTime)
					{
						if ((_cmdToSend.Wait as CommandInfo.FixedWaitTime).Value > 0)
						{
							Thread.Sleep((_cmdToSend.Wait as CommandInfo.FixedWaitTime).Value);
							endTime = DateTime.Now;
						}
						maxWait = 0;
					}
					if (_cmdToSend.Wait is CommandInfo.MaxWaitTime)
					{
						maxWait = (_cmdToSend.Wait as CommandInfo.MaxWaitTime).Value;
					}
				}
				// Addresses passed to the checker are the call's own remote values, so an answer
				// from a different remote is not taken as complete.
				if (sent | receiveOnly)
				{
					List<byte> received = new List<byte>();
					byte[] answer = null;
					byte[] chunk = null;
					int _bytesReceived = 0;
					DateTime receiveStart = DateTime.Now;
					do
					{
						chunk = ReceiveData(ref _bytesReceived);
						if (_bytesReceived > 0)
						{
							if (chunk.Length != _bytesReceived)
							{
								if (chunk.Length > _bytesReceived)
								{
									for (int i = 0; i < _bytesReceived; i++)
									{
										received.Add(chunk[i]);
									}
								}
							}
							else
							{
								received.AddRange(chunk);
							}
						}
						if (ConnectionSettings.IsUdpReader || ConnectionSettings.IsTcpReader)
						{
							answer = ProtocolCheckUdp.GetAnswer(received.ToArray(), receiveOnly, ConnectionSettings.ProtocolType == -1, m_localIP.ToString(), m_localUdpTcpPort, _remoteIp, _remotePort, ConnectionSettings.LocalPCanAddr, _remotePCanAddr);
							if (answer != null)
							{
								endTime = DateTime.Now;
								break;
							}
							Thread.Sleep(m_receiveSleep);
							endTime = DateTime.Now;
						}
						else if (ConnectionSettings.IsPCanReader)
						{
							answer = ProtocolCheckPCan.GetAnswer(received.ToArray(), receiveOnly, ConnectionSettings.ProtocolType == -1, ConnectionSettings.LocalPCanAddr, _remotePCanAddr);
							if (answer != null)
							{
								endTime = DateTime.Now;
								break;
							}
							Thread.Sleep(m_receiveSleep);
							endTime = DateTime.Now;
						}
						else
						{
							answer = ProtocolCheck.GetAnswer(received.ToArray(), receiveOnly, ConnectionSettings.ProtocolType == -1);
							if (answer != null)
							{
								endTime = DateTime.Now;
								break;
							}
							Thread.Sleep(10);
							endTime = DateTime.Now;
						}
					}
					while ((DateTime.Now - receiveStart).TotalMilliseconds < maxWait);
					// Unlike the worker, a non-zero result code is returned without the payload,
					// and reader-ID requests do not raise ReaderInformationChanged.
					if (answer != null)
					{
						int resultCode = ProtocolCheck.GetResultInAnswer(answer);
						if (resultCode != 0)
						{
							result = new CommandResultEventArgs(-1, _cmdToSend.Name, resultCode, null, answer, compareSuccessful: false, endTime - startTime);
						}
						else
						{
							byte[] dataInAnswer = ProtocolCheck.GetDataInAnswer(answer, ConnectionSettings.ProtocolType == -1);
							if (dataInAnswer != null)
							{
								if (_cmdToSend.Compare != null)
								{
									bool compareSuccessful = CompareData(dataInAnswer, _cmdToSend.Compare.ToCompare, _cmdToSend.Compare.AnswerPointer);
									result = new CommandResultEventArgs(-1, _cmdToSend.Name, resultCode, dataInAnswer, answer, compareSuccessful, endTime - startTime);
								}
								else
								{
									result = new CommandResultEventArgs(-1, _cmdToSend.Name, resultCode, dataInAnswer, answer, compareSuccessful: false, endTime - startTime);
								}
							}
							else if (_cmdToSend.Compare != null)
							{
								if (_cmdToSend.Compare.ToCompare.Length != 0)
								{
									result = new CommandResultEventArgs(-1, _cmdToSend.Name, 63, endTime - startTime);
								}
								else
								{
									result = new CommandResultEventArgs(-1, _cmdToSend.Name, resultCode, null, answer, compareSuccessful: false, endTime - startTime);
								}
							}
							else
							{
								result = new CommandResultEventArgs(-1, _cmdToSend.Name, resultCode, null, answer, compareSuccessful: false, endTime - startTime);
							}
						}
					}
					else
					{
						// endTime is always assigned here, because the do-while runs at least once
						// and sets it on every pass.
						result = new CommandResultEventArgs(-1, _cmdToSend.Name, 63, endTime - startTime);
					}
				}
				else
				{
					// A byte-less command that is not RECEIVE ONLY only applies its wait and
					// returns result 0.
					result = new CommandResultEventArgs(-1, _cmdToSend.Name, 0, DateTime.Now - startTime);
				}
				return result;
			}
			catch (Exception ex)
			{
				if (m_logException)
				{
					Tracer.WriteLine("InterfaceControl: EXCEPTION");
					Tracer.WriteLine("InterfaceControl: " + ex.ToString());
					Tracer.WriteLine("InterfaceControl: " + ex.StackTrace);
				}
				// The lock is released in finally, so a caller still gets a return value, possibly
				// null, after an exception.
				return result;
			}
			finally
			{
				try
				{
					// The release is wrapped in its own try, since this path can be reached after
					// the early Monitor.Exit above has already released the lock.
					Monitor.Exit(m_CommLock);
				}
				catch
				{
				}
			}
		}

		/// <summary>
		/// Prepares a Command for sending: network frames get sequence, PCAN addresses, IPs and
		/// ports; PCAN frames get sequence and addresses; serial frames only get a new sequence
		/// number.
		/// </summary>
		private void Update_SeqNum_PcanAddress_IPs_I2CAddr(Command _cmd, uint _pCanDestination, uint _pCanSender, string _ipDestination, IPAddress _ipSender, string _portDestination, string _portSender, byte _I2CAddr)
		{
			if (ConnectionSettings.IsUdpReader || ConnectionSettings.IsTcpReader)
			{
				ProtocolCheckUdp.Update_SeqNum_PcanAddr_IPs(_cmd, _pCanDestination, _pCanSender, _ipDestination, _ipSender.ToString(), _portDestination, _portSender);
			}
			else if (ConnectionSettings.IsPCanReader)
			{
				ProtocolCheckPCan.Update_SeqNum_PcanAddr(_cmd, _pCanDestination, _pCanSender);
			}
			else
			{
				// PortType 16 is an I2C port, whose target address is set on the port object
				// before each send rather than in the frame.
				ProtocolCheck.IncrementSeqNum(_cmd);
				if (ConnectionSettings.PortType == 16)
				{
					((I2CSerialPort)SerialPortInstance).I2C_Address = _I2CAddr;
				}
			}
		}

		/// <summary>
		/// Same updates as the Command overload, applied to a raw byte list for the internally
		/// built check and auto-off requests.
		/// </summary>
		private void Update_SeqNum_PcanAddress_IPs_I2CAddr(List<byte> _cmdBytes, uint _pCanDestination, uint _pCanSender, string _ipDestination, IPAddress _ipSender, string _portDestination, string _portSender, byte _I2CAddr)
		{
			if (ConnectionSettings.IsUdpReader || ConnectionSettings.IsTcpReader)
			{
				ProtocolCheckUdp.Update_SeqNum_PcanAddr_IPs(_cmdBytes, _pCanDestination, _pCanSender, _ipDestination, _ipSender.ToString(), _portDestination, _portSender);
			}
			else if (ConnectionSettings.IsPCanReader)
			{
				ProtocolCheckPCan.Update_SeqNum_PcanAddr(_cmdBytes, _pCanDestination, _pCanSender);
			}
			else
			{
				ProtocolCheck.IncrementSeqNum(_cmdBytes);
				if (ConnectionSettings.PortType == 16)
				{
					((I2CSerialPort)SerialPortInstance).I2C_Address = _I2CAddr;
				}
			}
		}

		/// <summary>
		/// Strips the UDP and PCAN wrappers to reach the inner command bytes, then tests them
		/// against the reader-ID patterns, so the check works for every transport.
		/// </summary>
		private bool IsReaderIdCommand(List<byte> _cmdSent)
		{
			if (_cmdSent != null)
			{
				byte[] commandBytes = _cmdSent.ToArray();
				if (ConnectionSettings.IsUdpReader || ConnectionSettings.IsTcpReader)
				{
					commandBytes = ProtocolCheckPCan.GetCommandBytes(ProtocolCheckUdp.GetPCanCommandBytes(_cmdSent.ToArray()));
				}
				else if (ConnectionSettings.IsPCanReader)
				{
					commandBytes = ProtocolCheckPCan.GetCommandBytes(_cmdSent.ToArray());
				}
				// Matches when the first byte is 1 with a second byte of 153 or 246, when it is 2
				// with bytes 4 to 7 equal to 16, 16, 255, 1, or when it is 10 with a second byte
				// of 2 under protocol 4098. Commands of 2 bytes or fewer never match.
				if (commandBytes.Length > 2)
				{
					byte firstByte = commandBytes[0];
					switch (firstByte)
					{
					case 1:
						switch (commandBytes[1])
						{
						case 153:
							return true;
						case 246:
							return true;
						}
						break;
					case 2:
						if (commandBytes.Length >= 8 && commandBytes[4] == 16 && commandBytes[5] == 16 && commandBytes[6] == 255 && commandBytes[7] == 1)
						{
							return true;
						}
						break;
					case 10:
						if (m_ConnSettings.ProtocolType == 4098 && commandBytes[1] == 2)
						{
							return true;
						}
						break;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Polls every 10 ms for up to 400 ms until at least as many bytes as were sent are
		/// waiting, then reads exactly that many and requires a byte-for-byte match.
		/// </summary>
		private bool ReceiveEcho(byte[] _requestSent)
		{
			DateTime now = DateTime.Now;
			while ((BytesToRead < _requestSent.Length) & ((DateTime.Now - now).TotalMilliseconds < 400.0))
			{
				Thread.Sleep(10);
			}
			bool result = false;
			if (BytesToRead >= _requestSent.Length)
			{
				int _bytesRead = 0;
				// Only the echo length is read, so answer bytes that arrived behind it stay in the
				// buffer for the receive loop.
				byte[] echo = ReceiveData(_requestSent.Length, out _bytesRead);
				result = _bytesRead == _requestSent.Length;
				if (result)
				{
					for (int i = 0; i < _bytesRead; i++)
					{
						if (echo[i] != _requestSent[i])
						{
							result = false;
							break;
						}
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Network readers get the inner command wrapped first in a PCAN frame, then in a UDP
		/// frame; network and PCAN builds always use the Bluetooth form.
		/// </summary>
		public byte[] get2000Command(byte _CMDbyte, byte[] _params)
		{
			if (ConnectionSettings.IsUdpReader || ConnectionSettings.IsTcpReader)
			{
				return ProtocolCommands.getUdpCommand(ConnectionSettings.RemoteIpAddr, m_localIP.ToString(), m_localUdpTcpPort.ToString(), ConnectionSettings.RemotePort.ToString(), null, ProtocolCommands.getPCanCommand(ConnectionSettings.RemotePCanAddr, ConnectionSettings.LocalPCanAddr, ProtocolCommands.get2000Command(_CMDbyte, _params, isBtReader: true)));
			}
			if (ConnectionSettings.IsPCanReader)
			{
				return ProtocolCommands.getPCanCommand(ConnectionSettings.RemotePCanAddr, ConnectionSettings.LocalPCanAddr, ProtocolCommands.get2000Command(_CMDbyte, _params, isBtReader: true));
			}
			// A plain serial link uses the Bluetooth form only when the port type is Bluetooth.
			return ProtocolCommands.get2000Command(_CMDbyte, _params, IsBTDevice);
		}

		public byte[] get3000Command(byte _CMDbyte, params byte[] _params)
		{
			if (ConnectionSettings.IsUdpReader || ConnectionSettings.IsTcpReader)
			{
				return ProtocolCommands.getUdpCommand(ConnectionSettings.RemoteIpAddr, m_localIP.ToString(), m_localUdpTcpPort.ToString(), ConnectionSettings.RemotePort.ToString(), null, ProtocolCommands.getPCanCommand(ConnectionSettings.RemotePCanAddr, ConnectionSettings.LocalPCanAddr, ProtocolCommands.get3000Command(_CMDbyte, _params, isBtReader: true)));
			}
			if (ConnectionSettings.IsPCanReader)
			{
				return ProtocolCommands.getPCanCommand(ConnectionSettings.RemotePCanAddr, ConnectionSettings.LocalPCanAddr, ProtocolCommands.get3000Command(_CMDbyte, _params, isBtReader: true));
			}
			return ProtocolCommands.get3000Command(_CMDbyte, _params, IsBTDevice);
		}

		/// <summary>
		/// Same layering as get2000Command; this command family takes no Bluetooth flag.
		/// </summary>
		public byte[] getv4Command(byte _CMDgroup, byte[] _CMDs, byte[] _params)
		{
			if (ConnectionSettings.IsUdpReader || ConnectionSettings.IsTcpReader)
			{
				return ProtocolCommands.getUdpCommand(ConnectionSettings.RemoteIpAddr, m_localIP.ToString(), m_localUdpTcpPort.ToString(), ConnectionSettings.RemotePort.ToString(), null, ProtocolCommands.getPCanCommand(ConnectionSettings.RemotePCanAddr, ConnectionSettings.LocalPCanAddr, ProtocolCommands.getv4Command(_CMDgroup, _CMDs, _params)));
			}
			if (ConnectionSettings.IsPCanReader)
			{
				return ProtocolCommands.getPCanCommand(ConnectionSettings.RemotePCanAddr, ConnectionSettings.LocalPCanAddr, ProtocolCommands.getv4Command(_CMDgroup, _CMDs, _params));
			}
			return ProtocolCommands.getv4Command(_CMDgroup, _CMDs, _params);
		}

		public byte[] getLegicCommand(byte _CMD, byte[] _params)
		{
			if (ConnectionSettings.IsUdpReader || ConnectionSettings.IsTcpReader)
			{
				return ProtocolCommands.getUdpCommand(ConnectionSettings.RemoteIpAddr, m_localIP.ToString(), m_localUdpTcpPort.ToString(), ConnectionSettings.RemotePort.ToString(), null, ProtocolCommands.getPCanCommand(ConnectionSettings.RemotePCanAddr, ConnectionSettings.LocalPCanAddr, ProtocolCommands.getLegicCommand(_CMD, _params)));
			}
			if (ConnectionSettings.IsPCanReader)
			{
				return ProtocolCommands.getPCanCommand(ConnectionSettings.RemotePCanAddr, ConnectionSettings.LocalPCanAddr, ProtocolCommands.getLegicCommand(_CMD, _params));
			}
			return ProtocolCommands.getLegicCommand(_CMD, _params);
		}

		/// <summary>
		/// Builds the reader-ID request used by CheckingReader, in the same transport layering as
		/// the command helpers; protocols other than 2, 3, 4 and 4098 return an empty array.
		/// </summary>
		public byte[] GetReaderIdCommand()
		{
			switch (m_ConnSettings.ProtocolType)
			{
			case 2:
				if (ConnectionSettings.IsUdpReader || ConnectionSettings.IsTcpReader)
				{
					return ProtocolCommands.getUdpCommand(ConnectionSettings.RemoteIpAddr, m_localIP.ToString(), m_localUdpTcpPort.ToString(), ConnectionSettings.RemotePort.ToString(), null, ProtocolCommands.getPCanCommand(ConnectionSettings.RemotePCanAddr, ConnectionSettings.LocalPCanAddr, caltatra.DevTools.Communication.Protocols.iID2000.CMDs.Reader_ReadReaderID(isBtCommand: true)));
				}
				if (ConnectionSettings.IsPCanReader)
				{
					return ProtocolCommands.getPCanCommand(ConnectionSettings.RemotePCanAddr, ConnectionSettings.LocalPCanAddr, caltatra.DevTools.Communication.Protocols.iID2000.CMDs.Reader_ReadReaderID(isBtCommand: true));
				}
				return caltatra.DevTools.Communication.Protocols.iID2000.CMDs.Reader_ReadReaderID(IsBTDevice);
			case 3:
				if (ConnectionSettings.IsUdpReader || ConnectionSettings.IsTcpReader)
				{
					return ProtocolCommands.getUdpCommand(ConnectionSettings.RemoteIpAddr, m_localIP.ToString(), m_localUdpTcpPort.ToString(), ConnectionSettings.RemotePort.ToString(), null, ProtocolCommands.getPCanCommand(ConnectionSettings.RemotePCanAddr, ConnectionSettings.LocalPCanAddr, caltatra.DevTools.Communication.Protocols.iID3000Pro.CMDs.Reader_ReadReaderID(isBtCommand: true)));
				}
				if (ConnectionSettings.IsPCanReader)
				{
					return ProtocolCommands.getPCanCommand(ConnectionSettings.RemotePCanAddr, ConnectionSettings.LocalPCanAddr, caltatra.DevTools.Communication.Protocols.iID3000Pro.CMDs.Reader_ReadReaderID(isBtCommand: true));
				}
				return caltatra.DevTools.Communication.Protocols.iID3000Pro.CMDs.Reader_ReadReaderID(IsBTDevice);
			case 4:
				if (ConnectionSettings.IsUdpReader || ConnectionSettings.IsTcpReader)
				{
					return ProtocolCommands.getUdpCommand(ConnectionSettings.RemoteIpAddr, m_localIP.ToString(), m_localUdpTcpPort.ToString(), ConnectionSettings.RemotePort.ToString(), null, ProtocolCommands.getPCanCommand(ConnectionSettings.RemotePCanAddr, ConnectionSettings.LocalPCanAddr, caltatra.DevTools.Communication.Protocols.iIDv4.CMDs.Reader_ReadReaderID()));
				}
				if (ConnectionSettings.IsPCanReader)
				{
					return ProtocolCommands.getPCanCommand(ConnectionSettings.RemotePCanAddr, ConnectionSettings.LocalPCanAddr, caltatra.DevTools.Communication.Protocols.iIDv4.CMDs.Reader_ReadReaderID());
				}
				return caltatra.DevTools.Communication.Protocols.iIDv4.CMDs.Reader_ReadReaderID();
			case 4098:
				if (ConnectionSettings.IsUdpReader || ConnectionSettings.IsTcpReader)
				{
					return ProtocolCommands.getUdpCommand(ConnectionSettings.RemoteIpAddr, m_localIP.ToString(), m_localUdpTcpPort.ToString(), ConnectionSettings.RemotePort.ToString(), null, ProtocolCommands.getPCanCommand(ConnectionSettings.RemotePCanAddr, ConnectionSettings.LocalPCanAddr, getLegicCommand(10, new byte[1] { 2 })));
				}
				if (ConnectionSettings.IsPCanReader)
				{
					return ProtocolCommands.getPCanCommand(ConnectionSettings.RemotePCanAddr, ConnectionSettings.LocalPCanAddr, getLegicCommand(10, new byte[1] { 2 }));
				}
				return getLegicCommand(10, new byte[1] { 2 });
			// An empty request makes CheckingReader return false without sending.
			default:
				return new byte[0];
			}
		}

		/// <summary>
		/// Builds the auto-off command for protocols 2 and 3 in the transport's layering; any other
		/// protocol returns an empty array, which SetAutoOff treats as failure.
		/// </summary>
		public byte[] GetSetAutoOffCommand(byte _value)
		{
			switch (m_ConnSettings.ProtocolType)
			{
			case 2:
				if (ConnectionSettings.IsUdpReader || ConnectionSettings.IsTcpReader)
				{
					return ProtocolCommands.getUdpCommand(ConnectionSettings.RemoteIpAddr, m_localIP.ToString(), m_localUdpTcpPort.ToString(), ConnectionSettings.RemotePort.ToString(), null, ProtocolCommands.getPCanCommand(ConnectionSettings.RemotePCanAddr, ConnectionSettings.LocalPCanAddr, caltatra.DevTools.Communication.Protocols.iID2000.CMDs.Reader_SetAutoOff(_value, isBtCommand: true)));
				}
				if (ConnectionSettings.IsPCanReader)
				{
					return ProtocolCommands.getPCanCommand(ConnectionSettings.RemotePCanAddr, ConnectionSettings.LocalPCanAddr, caltatra.DevTools.Communication.Protocols.iID2000.CMDs.Reader_SetAutoOff(_value, isBtCommand: true));
				}
				return caltatra.DevTools.Communication.Protocols.iID2000.CMDs.Reader_SetAutoOff(_value, IsBTDevice);
			case 3:
				if (ConnectionSettings.IsUdpReader || ConnectionSettings.IsTcpReader)
				{
					return ProtocolCommands.getUdpCommand(ConnectionSettings.RemoteIpAddr, m_localIP.ToString(), m_localUdpTcpPort.ToString(), ConnectionSettings.RemotePort.ToString(), null, ProtocolCommands.getPCanCommand(ConnectionSettings.RemotePCanAddr, ConnectionSettings.LocalPCanAddr, caltatra.DevTools.Communication.Protocols.iID3000Pro.CMDs.Reader_SetAutoOff(_value, isBtCommand: true)));
				}
				if (ConnectionSettings.IsPCanReader)
				{
					return ProtocolCommands.getPCanCommand(ConnectionSettings.RemotePCanAddr, ConnectionSettings.LocalPCanAddr, caltatra.DevTools.Communication.Protocols.iID3000Pro.CMDs.Reader_SetAutoOff(_value, isBtCommand: true));
				}
				return caltatra.DevTools.Communication.Protocols.iID3000Pro.CMDs.Reader_SetAutoOff(_value, IsBTDevice);
			default:
				return new byte[0];
			}
		}
	}
}
