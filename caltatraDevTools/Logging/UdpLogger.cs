using caltatra.DevTools.Converter;
using caltatra.DevTools.DataStructures;
using caltatra.DevTools.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
namespace caltatra.DevTools.Logging
{
    /// <summary>
    /// Class to log data via UDP.
    /// Uses the <b>read efficient lock free pattern</b> by passing from a temporal list to a result list.
    /// </summary>
    public class UdpLogger
    {
        /// <summary>
        /// Determines after how many lost UDP packages the log failing event should be fired.
        /// </summary>
        private const int NumErrors_RaiseLogFailingEvent = 15;
        /// <summary>
        /// Saves the local address which is used to send UDP packets.
        /// </summary>
        private IPAddress m_localAddress;
        /// <summary>
        /// Saves the remote address and further remote host information.
        /// </summary>
        private RemoteHostInfo[] m_remoteAddresses;
        /// <summary>
        /// Main UDP socket used to send packets.
        /// </summary>
        private UdpClient m_udpClient;

        /// <summary>
        /// Thread used to transmit the strings via UDP.
        /// </summary>
        private Thread m_SendingThread;
        /// <summary>
        /// Indicates whether the <see cref="UdpLogger"/> has been disposed.
        /// </summary>
        internal volatile bool m_dispose;
        /// <summary>
        /// Indicates whether threads have been started.
        /// </summary>
        private bool m_started;

        /// <summary>
        /// A struct to contain various information about each message to send.
        /// </summary>
        private struct MessageToSend
        {
            /// <summary>
            /// Command which is used for LORREVEX messages in front of all parameter values. Empty string for compatibility mode.
            /// </summary>
            public string UdpCmd;
            /// <summary>
            /// A log string.
            /// </summary>
            public string Text;
            /// <summary>
            /// A value indicating wether this is a full LORREVEX message or just a log string without the "LORREVEX01..."-structure.
            /// </summary>
            public bool IsLORREVEX;
            /// <summary>
            /// The time the message was added.
            /// </summary>
            public DateTime TimeAdded;

            /// <summary>
            /// Creates a new <see cref="MessageToSend"/> object.
            /// </summary>
            /// <param name="_text">The log string.</param>
            public MessageToSend(string _text)
            {
                // A plain message has no command and no time, because it is sent exactly as given.
                this.Text = _text;
                this.IsLORREVEX = false;
                this.TimeAdded = default(DateTime);
                this.UdpCmd = string.Empty;
            }
            /// <summary>
            /// Creates a new <see cref="MessageToSend"/> object.
            /// </summary>
            /// <param name="_udpCmd">The LORREVEX UDP command.</param>
            /// <param name="_text">The value string of the LORREVEX command.</param>
            /// <param name="_added">The time the message was added.</param>
            public MessageToSend(string _udpCmd, string _text, DateTime _added)
            {
                this.UdpCmd = _udpCmd;
                this.Text = _text;
                this.IsLORREVEX = true;
                this.TimeAdded = _added;
            }
        }
        /// <summary>
        /// This struct saves all information necessary for a packet to be sent to a remote host.
        /// </summary>
        private struct RemoteHostInfo
        {
            /// <summary>
            /// The host name as entered in the <see cref="RemoteHostToSend"/>.
            /// </summary>
            internal string HostName;
            /// <summary>
            /// The IP Address of the remote host.
            /// </summary>
            internal IPAddress Addr;
            /// <summary>
            /// The destination port to reach the remote host.
            /// </summary>
            internal int Port;
            /// <summary>
            /// Default constructor.
            /// </summary>
            /// <param name="_hostName">The name a user can enter in the UI.</param>
            /// <param name="_addr">The resolved IP address of the host name.</param>
            /// <param name="_port">The destination port.</param>
            public RemoteHostInfo(string _hostName, IPAddress _addr, int _port)
            {
                this.HostName = _hostName;
                this.Addr = _addr;
                this.Port = _port;
            }
        }

        /// <summary>
        /// Holds information about a remote host the UDP packet shall be sent to.
        /// </summary>
        public class RemoteHostToSend
        {
            /// <summary>
            /// Indicates whether the packet should be send to this host(true) or not(false).
            /// </summary>
            public bool Enabled;
            /// <summary>
            /// The address of the remote host. Can be a valid IP Address or host name.
            /// </summary>
            public string Address;
            /// <summary>
            /// The destination port for the UDP packet.
            /// </summary>
            public int Port;
            /// <summary>
            /// Default constructor of the <see cref="RemoteHostToSend"/> class.
            /// </summary>
            public RemoteHostToSend()
            {
                // New hosts are off until enabled. The default port is the same as the logger's
                // default local port.
                Enabled = false;
                Address = "127.0.0.1";
                Port = 11000;
            }
        }

        #region EventDefinitions

        public delegate void UdpPacketSentEventHandler(object source, string _udpPacketDataString, IPEndPoint _destination);
        /// <summary>
        /// Is fired each time a UPD packet has been sent.
        /// </summary>
        public event UdpPacketSentEventHandler UdpPacketSentEvent;
        /// <summary>
        /// Is fired after logger has been disposed.
        /// </summary>
        public event LoggingEventHandlerDefinition.LoggerDispossedEventHandler LoggerDisposedEvent;
        /// <summary>
        /// Is fired when the UDP-file-logger is idle.
        /// </summary>
        public event LoggingEventHandlerDefinition.LoggerIdleEventHandler LoggerIdleEvent;
        /// <summary>
        /// Is fired when logging (UDP-packets send) has failed.
        /// </summary>
        public event LoggingEventHandlerDefinition.LogFailingEventHandler LogFailingEvent;
        /// <summary>
        /// Is fired when logging (UDP-packets send) was failing but succeeds again.
        /// </summary>
        public event LoggingEventHandlerDefinition.LogFailingEventHandler LogFailingResolvedEvent;
        #endregion EventDefinitions

        #region Logger: main routines

        /// <summary>
        /// Creates an event per logging class that shall take over collection new data which has to be logged.
        /// The logging itself is performed using a low priority thread.
        /// To ensure best possible time stamps we avoid locks and collect data with low priority.
        /// The result list is used to pass the collected data to the low priority thread which performs logging.
        /// </summary>
        private List<MessageToSend> m_resultList = new List<MessageToSend>();
        /// <summary>
        /// Object to lock temp list access in case data has to be detached.
        /// </summary>
        private readonly object lockObjectTempList = new object();
        /// <summary>
        /// Object to lock result list access in case data has to be detached.
        /// </summary>
        private readonly object lockObjectResultList = new object();

        /// <summary>
        /// Thread used to take data from the temporal list and move them to the result list.
        /// </summary>
        private Thread m_CopyThread;
        /// <summary>
        /// Callers add here under lockObjectTempList. Only the copy thread moves the content on to
        /// m_resultList.
        /// </summary>
        private List<MessageToSend> m_tempList = new List<MessageToSend>();

        #region MoveToPublicClass
        /// <summary>
        /// Port on local machine which is used to send UDP packets.
        /// </summary>
        public int LocalPort;
        /// <summary>
        /// Remote host to which all packets shall be send.
        /// </summary>
        public List<RemoteHostToSend> RemoteHostList;
        #endregion MoveToPublicClass

        /// <summary>
        /// Sleep time of Thread_SendLogging when no data is to send.
        /// </summary>
        public int ThreadIdleTime_ms;

        /// <summary>
        /// Creates a new default <see cref=”UdpLogger”/> object.
        /// </summary>
        public UdpLogger()
        {
            // No threads are started here. StartLogging or the first AddString or
            // AddLorrevexString starts them.
            LocalPort = 11000;
            RemoteHostList = new List<RemoteHostToSend>();
            ThreadIdleTime_ms = 500;
        }
        /// <summary>
        /// Creates a new default <see cref=”UdpLogger”/> object.
        /// </summary>
        public UdpLogger(int _localPort, RemoteHostToSend[] _hostToSend)
            : this()
        {
            LocalPort = _localPort;
            // Hosts are added before the threads start, so the sending thread sees them when it
            // first resolves the list.
            RemoteHostList.AddRange(_hostToSend);
            StartLogging();
        }

        public void Dispose()
        {
            // Only sets the flag. Both threads see it on their next check and leave their loops,
            // and the sending thread then raises LoggerDisposedEvent.
            m_dispose = true;
        }

        /// <summary>
        /// Starts UDP logging (threads). There is no stop function. Instead, the logger must be disposed.
        /// </summary>
        public void StartLogging()
        {
            // Once disposed, the logger can't be started again.
            if (m_dispose == false && m_started == false)
            {
                this.StartThreads();
            }
        }

        /// <summary>
        /// Adds data to the list which will be send via UDP as LORREVEX formatted string.
        /// </summary>
        /// <param name="_udpCmd">The LORREVEX UDP command type which will be send.</param>
        /// <param name="_text">The value string of the LORREVEX command.</param>
        public void AddLorrevexString(string _udpCmd, string _text)
        {
            if (m_dispose == false)
            {
                // Threads start lazily on the first message.
                if (m_started == false)
                {
                    StartThreads();
                }

                try
                {
                    // The lock is held only for the Add. The copy thread takes the same lock with
                    // TryEnter, so it gives way to callers rather than making them wait.
                    Monitor.Enter(lockObjectTempList);
                    try
                    {
                        // A null text is sent as a single space. The time is taken when the
                        // message is added, not when it is sent.
                        if (_text != null)
                        {
                            m_tempList.Add(
                                new MessageToSend(_udpCmd, _text, DateTime.Now));
                        }
                        else
                        {
                            m_tempList.Add(
                                new MessageToSend(_udpCmd, " ", DateTime.Now));
                        }
                    }
                    catch
                    {
                    }
                    Monitor.Exit(lockObjectTempList);
                }
                catch
                {
                }
            }
        }
        /// <summary>
        /// Adds data to the list which will be send via UDP without any other formatting.
        /// </summary>
        /// <param name="_text">The string which will be send via UDP.</param>
        public void AddString(string _text)
        {
            if (m_dispose == false)
            {
                if (m_started == false)
                {
                    StartThreads();
                }
                try
                {
                    Monitor.Enter(lockObjectTempList);
                    try
                    {
                        // Sent as it stands, without the LORREVEX frame.
                        m_tempList.Add(new MessageToSend(_text));
                    }
                    catch
                    {
                    }
                    Monitor.Exit(lockObjectTempList);
                }
                catch
                {
                }
            }
        }
        #endregion Logger: main routines

        #region Logger: basic inner mechanisms
        /// <summary>
        /// Start Threads
        /// </summary>
        private bool StartThreads()
        {
            if (m_dispose == false)
            {
                // Second guard against starting twice, since m_SendingThread is set before
                // m_started.
                if (m_SendingThread != null)
                {
                    return false;
                }
                try
                {
                    // The sender starts first. It waits for a local address and resolves the hosts
                    // before it takes any messages.
                    m_SendingThread = new Thread(() =>
                    {
                        this.Thread_SendLogging();
                    });
                    m_SendingThread.Priority = ThreadPriority.Normal;
                    m_SendingThread.Name = "UDPLoggingThread";
                    m_SendingThread.Start();

                    m_CopyThread = new Thread(() =>
                    {
                        this.Thread_CopyLists();
                    });
                    m_CopyThread.Priority = ThreadPriority.Normal;
                    m_CopyThread.Name = "UDPCopyListsThread";
                    m_CopyThread.Start(); ;
                    this.m_started = true;
                }
                catch
                {
                    return false;
                }
                return true;
            }
            return false;
        }
        /// <summary>
        /// Thread that copies temp into result list using a double lock technique.
        /// </summary>
        private void Thread_CopyLists()
        {
            bool exitThread = false;
            bool listCopied = false;

            while (exitThread == false)
            {
                if (m_dispose == true)
                {
                    exitThread = true;
                }
                else
                {
                    listCopied = false;

                    // TryEnter: if a caller holds the temp list, this round is skipped instead of
                    // blocking.
                    bool result = Monitor.TryEnter(this.lockObjectTempList);
                    if (result == true)
                    {
                        try
                        {
                            // See if there is anything to do
                            if (m_tempList.Count > 0)
                            {
                                // Only now ask for lock to result list
                                bool innerResult = Monitor.TryEnter(this.lockObjectResultList);
                                if (innerResult == true)
                                {
                                    try
                                    {
                                        // The items are copied before Clear, and TrimExcess frees
                                        // the memory a burst of messages left behind.
                                        m_resultList.AddRange(m_tempList.ToArray());

                                        m_tempList.Clear();
                                        m_tempList.TrimExcess();

                                        listCopied = true;
                                    }
                                    catch
                                    {
                                    }
                                    Monitor.Exit(this.lockObjectResultList);
                                }
                            }
                        }
                        catch
                        {

                        }
                        Monitor.Exit(this.lockObjectTempList);

                        // Exit: kill the thread
                        if (exitThread == true)
                        {
                            break;
                        }
                        // Rounds are spaced out more after a copy so that the temp list can fill
                        // up.
                        if (listCopied == true)
                        {
                            // Lowest priority thread sleeps due to reduce counter running time index in steady state
                            Thread.Sleep(400);
                        }
                        else
                        {
                            Thread.Sleep(100);
                        }                        
                    }
                    // Runs on every round. With the sleeps above, a round takes about 500 ms after
                    // a copy, 200 ms without one, and 100 ms when the temp lock was busy.
                    Thread.Sleep(100);
                }
            }
        }

        /// <summary>
        /// Detaches data from result list and logs this data.
        /// </summary>
        private void Thread_SendLogging()
        {
            DateTime TimeStart;
            List<MessageToSend> messagesToSend = new List<MessageToSend>();
            #region Initialize
            string strToSend = "";
            int numLoggingErrors = 0;
            bool raisedLogFailingEvent = false;

            // Waits for a local address before anything else. GetLocalAddress returns loopback
            // when there is no other address, and null only on an error.
            while (m_localAddress == null)
            {
                m_localAddress = IPTools.GetLocalAddress();
            }
            // Resolved once at the start, and again before each batch.
            m_remoteAddresses = GetRemoteHostInfo(this.RemoteHostList);
            #endregion Initialize
            bool cancel = false;
            while (cancel == false)
            {
                if (m_dispose == true)
                {
                    cancel = true;
                }
                else
                {
                    // Strictly greater, so the 16th counted failure is the first to raise the
                    // event. It is then raised on every round until a batch goes through without a
                    // failure.
                    if (numLoggingErrors > NumErrors_RaiseLogFailingEvent)
                    {
                        #region LogFailingEvent
                        try
                        {
                            if (LogFailingEvent != null)
                            {
                                LogFailingEvent.Invoke(this);
                            }
                        }
                        catch
                        {
                        }
                        // Remembered so that LogFailingResolvedEvent only fires after a failure
                        // event.
                        if (raisedLogFailingEvent == false)
                        {
                            raisedLogFailingEvent = true;
                        }
                        #endregion LogFailingEvent
                    }
                    #region MainFor
                    // Copy lists
                    try
                    {
                        // A blocking Enter; the copy thread only holds this lock for the AddRange.
                        Monitor.Enter(this.lockObjectResultList);
                        try
                        {
                            if (m_resultList.Count > 0)
                            {
                                // Messages are appended to any left from a batch that wasn't sent,
                                // so the order is kept.
                                messagesToSend.AddRange(m_resultList.ToArray());

                                m_resultList.Clear();
                                m_resultList.TrimExcess();
                            }
                        }
                        catch
                        {

                        }
                        Monitor.Exit(this.lockObjectResultList);
                    }
                    catch
                    {
                    }
                    if (m_dispose == true)
                    {
                        cancel = true;
                    }
                    else
                    {
                        #region SendLogging
                        try
                        {
                            if (messagesToSend.Count > 0)
                            {
                                // GetEndpointIPAddress
                                m_remoteAddresses = GetRemoteHostInfo(RemoteHostList);
                                m_localAddress = IPTools.GetLocalAddress();
                                // Without a local address the batch stays in messagesToSend and is
                                // tried again next round.
                                if (m_localAddress != null)
                                {
                                    #region SendTextFile
                                    bool sendFailed = false;
                                    while (messagesToSend.Count > 0)
                                    {
                                        if (m_dispose == true)
                                        {
                                            break;
                                        }
                                        // Each message goes to every resolved host before the next
                                        // message. With no enabled or resolvable host, messages
                                        // are removed unsent.
                                        for (int i = 0; i < m_remoteAddresses.Length; i++)
                                        {
                                            // Send each to each remote host explizitly
                                            if (messagesToSend[0].IsLORREVEX)
                                            {
                                                // The frame names the host, local address and both
                                                // ports, so it is built for each host.
                                                strToSend = new LorrevexUdpMessage(m_remoteAddresses[i].HostName, this.m_localAddress.ToString(), LocalPort, m_remoteAddresses[i].Port, messagesToSend[0].UdpCmd, messagesToSend[0].Text, messagesToSend[0].TimeAdded).ToPacketString(); 
                                            }
                                            else
                                            {
                                                strToSend = messagesToSend[0].Text;
                                            }
                                            // Every failed host counts as one error, e.g. 3 hosts
                                            // failing for 6 messages gives 18, which raises the
                                            // failing event.
                                            if (Send(strToSend, m_remoteAddresses[i]) == false)
                                            {
                                                numLoggingErrors++;
                                                sendFailed = true;
                                            }

                                            try
                                            {
                                                    // Raised whether or not the send succeeded.
                                                    if (UdpPacketSentEvent != null)
                                                    {
                                                        UdpPacketSentEvent.Invoke(this, strToSend, new IPEndPoint(m_remoteAddresses[i].Addr, m_remoteAddresses[i].Port));
                                                    }
                                            }
                                            catch
                                            {
                                            }
                                        }
                                        // A message is removed only after every host has had its
                                        // turn. On dispose the rest stays unsent.
                                        messagesToSend.RemoveAt(0);
                                    }
                                    // Only a batch with no failure resets the count; a single
                                    // failure keeps the count growing across batches.
                                    if (sendFailed == false)
                                    {
                                        numLoggingErrors = 0;
                                    }
                                    if (raisedLogFailingEvent == true && sendFailed == false)
                                    {
                                        #region LogFailingEvent
                                        try
                                        {
                                            if (LogFailingResolvedEvent != null)
                                            {
                                                LogFailingResolvedEvent.Invoke(this);
                                            }
                                        }
                                        catch
                                        {
                                        }
                                        raisedLogFailingEvent = false;
                                        #endregion LogFailingEvent
                                    }
                                    messagesToSend.TrimExcess();
                                    // Give other threads time
                                    Thread.Sleep(10);
                                    #endregion SendTextFile
                                }
                            }
                            else
                            {
                                // Idle only when nothing was collected this round, so
                                // LoggerIdleEvent fires on every idle round.
                                TimeStart = DateTime.Now;
                                try
                                {
                                    if (LoggerIdleEvent != null)
                                    {
                                        LoggerIdleEvent.Invoke(this);
                                    }
                                }
                                catch
                                {
                                }
                                #region ThreadIdleStep
                                // Waits ThreadIdleTime_ms in steps of 100 ms while 500 ms or more
                                // remain, then in steps of 10 ms, and stops early on dispose. The
                                // default of 500 gives one 100 ms step, then about forty 10 ms
                                // steps.
                                while ((DateTime.Now - TimeStart).TotalMilliseconds < ThreadIdleTime_ms)
                                {
                                    if (m_dispose == false)
                                    {
                                        if (ThreadIdleTime_ms - (DateTime.Now - TimeStart).TotalMilliseconds >= 500)
                                        {
                                            Thread.Sleep(100);
                                        }
                                        else
                                        {
                                            Thread.Sleep(10);
                                        }
                                    }
                                    else 
                                    {
                                        break;
                                    }
                                }
                                #endregion ThreadIdleSteps
                            }
                        }
                        catch
                        {
                            // Any exception in the batch, e.g. during the host lookup, counts as
                            // one logging error.
                            numLoggingErrors++;
                        }
                        #endregion SendLogging
                    }
                    #endregion MainFor
                }
            }
            #region ThreadExiting
            try
            {
                // Raised on the sending thread after it leaves its loop, not by Dispose.
                if (LoggerDisposedEvent != null)
                {
                    LoggerDisposedEvent.Invoke(this);
                }
            }
            catch
            {
            }
            #endregion
        }
        /// <summary>
        /// Sends data as UDP packets.
        /// </summary>
        /// <param name="_toSend">The string to send.</param>
        /// <param name="_remoteInfo">The remote host the packet is sent to.</param>
        /// <returns>True if the packet has been sent, otherwise false.</returns>
        private bool Send(string _toSend, RemoteHostInfo _remoteInfo)
        {
            // The socket is created on the first send and then reused. If LocalPort can't be
            // bound, a port chosen by the system is used, so the source port differs from
            // LocalPort.
            if(m_udpClient == null)
            {
                try
                {
                    m_udpClient = new UdpClient(LocalPort);
                }
                catch
                {
                    try
                    {
                        //Create class with LocalPort = 0
                        m_udpClient = new UdpClient();
                    }
                    catch
                    {
                    }
                }
            }

            if (m_udpClient == null)
            {
                return false;
            }
            else
            {
                try
                {
                    byte[] sendJudp = ASCII.ToByteArray(_toSend);
                    // One datagram per message; any error while encoding or sending is returned as
                    // false and counted by the caller.
                    m_udpClient.Send(sendJudp, sendJudp.Length, new IPEndPoint(_remoteInfo.Addr, _remoteInfo.Port));
                }
                catch
                {
                    return false;
                }
            }

            return true;
        }
        #endregion helper functions
        #region Address manipulation

        /// <summary>
        /// Gives back an array of valid remote endpoints constisting of IP address plus port
        /// for all enabled hosts whose address could be resolved.
        /// </summary>
        /// <param name="RemoteHostList">List with remote hosts.</param>
        /// <returns>The resolved remote host information.</returns>
        private static RemoteHostInfo[] GetRemoteHostInfo(List<RemoteHostToSend> RemoteHostList)
        {
            List<RemoteHostInfo> remoteHosts = new List<RemoteHostInfo>();
            try
            {
                IPAddress remote;
                // Disabled hosts and names that don't resolve are left out without notice. An
                // exception while walking the list keeps the hosts found so far.
                foreach (RemoteHostToSend host in RemoteHostList)
                {
                    if (host.Enabled == true)
                    {
                        remote = IPTools.GetRemoteIPAddress(host.Address);
                        if (remote != null)
                        {
                            // HostName keeps the text as entered, which is what the LORREVEX frame
                            // names. Addr is the resolved address the packet goes to.
                            remoteHosts.Add(new RemoteHostInfo(host.Address, remote, host.Port));
                        }
                    }
                }
            }
            catch (Exception)
            {

            }
            return remoteHosts.ToArray();
        }
        #endregion Address manipulation
    }
}
