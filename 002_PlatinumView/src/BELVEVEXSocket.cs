/*
 * Manages one UDP link to the BELVEVEX workstation: it binds a local endpoint, re-arms an
 * asynchronous receive as each datagram completes, splits the received bytes into framed packets
 * and turns each packet type into one of the public events. Outgoing packets are queued by
 * SendToBELVEVEX and drained by a background loop that also adds periodic pings and SID
 * acknowledge events, and that restarts the link when nothing has arrived for six seconds while
 * connected. restartSocket recovers in two steps: while the send loop runs it only asks the loop
 * to stop, and the loop's completion handler calls restartSocket again to close the socket, clear
 * the queue and reconnect. When the multiconsole setting is non-zero, packets can be relayed to or
 * from the other console through OtherConsoleManager, depending on whether the local table is
 * active.
 */
using System.Threading;
using System.Dynamic;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Net;
using System.ComponentModel;
using System.Timers;
using System.Windows;

namespace PlatinumView
{
    /// <summary>
    /// Reached only through Instance, since the constructor is private; Dispose releases the socket
    /// and the send-loop worker.
    /// </summary>
    public class BELVEVEXSocket : System.IDisposable
    {
        /// <summary>
        /// The handlers all take the sender plus an args object; handlers for lists of one-byte
        /// codes get HashSetArgs&lt;ushort&gt;, and handlers for packets parsed by
        /// SocketConnectionAsync.extractMultipleData get HashSetArgs&lt;Data&gt;.
        /// </summary>
        public delegate void AckReceivedHandler(object sender, EventArgs e);
        public delegate void AllThreadsEndedHandler(object sender, BoolEventArgs e);
        public delegate void AnswerReceivedHandler(object sender, EventArgs e);
        public delegate void DeviceInfoReceivedHandler(object sender, HashSetArgs<ushort> e);
        public delegate void DistantConsoleCommunicationErrorHandler(object sender, EventArgs e);
        public delegate void ErrorEventHandler(object sender, IntEventArgs e);
        public delegate void GetCollimatorPositionsReceivedHandler(object sender, HashSetArgs<ushort> e);
        public delegate void GetGridPositionHandler(Object sender, EventArgs e);
        public delegate void GetImageFlipsHandler(object sender, EventArgs e);
        public delegate void GetPositionReceivedHandler(object sender, HashSetArgs<ushort> e);
        public delegate void NackReceivedHandler(object sender, EventArgs e);
        public delegate void PlanPacketReceivedHandler(object sender, HashSetArgs<Data> e);
        private delegate void Refresh();
        public delegate void SetCollimatorReceivedHandler(object sender, HashSetArgs<Data> e);
        public delegate void SetGridPositionReceivedHandler(object sender, HashSetArgs<Data> e);
        public delegate void SetIRMReceivedHandler(object sender, HashSetArgs<Data> e);
        public delegate void SetPositionReceivedHandler(object sender, HashSetArgs<Data> e);
        public delegate void SubscriptionEventReceivedHandler(object sender, HashSetArgs<Data> e);
        /// <summary>
        /// Raised synchronously from decryptEntirePacket, so on the receive callback thread or on
        /// whichever thread called processBruteData, and only when the event has subscribers.
        /// </summary>
        public event AckReceivedHandler AckReceivedEvent;
        public event DistantConsoleCommunicationErrorHandler DistantConsoleCommunicationError;
        public event NackReceivedHandler NackReceivedEvent;
        public event GetCollimatorPositionsReceivedHandler GetCollimatorPositionsReceivedEvent;
        public event ErrorEventHandler ErrorEvent;
        public event AnswerReceivedHandler AnswerReceived;
        public event GetImageFlipsHandler GetImageFlips;
        public event GetPositionReceivedHandler GetPositionReceived;
        public event SetPositionReceivedHandler SetPositionReceived;
        public event PlanPacketReceivedHandler PlanPacketReceived;
        public event SetCollimatorReceivedHandler SetCollimatorReceived;
        public event SetIRMReceivedHandler SetIRMReceived;
        public event SubscriptionEventReceivedHandler SubscriptionEventReceived;
        public event SetGridPositionReceivedHandler SetGridPositionReceived;
        public event DeviceInfoReceivedHandler DeviceInfoReceived;
        public event GetGridPositionHandler GetGridPosition;

        /// <summary>
        /// Raised with false by restartSocket after the socket is closed and the state reset, just
        /// before a possible reconnect.
        /// </summary>
        public event AllThreadsEndedHandler AllThreadsEnded;

        /// <summary>
        /// Created lazily by Instance under locker.
        /// </summary>
        private static BELVEVEXSocket theInstance = null;
        /// <summary>
        /// The UDP socket, recreated by each BELVEVEXConnect; null until the first connect.
        /// </summary>
        private Socket myStream = null;
        private App myApp = (App)System.Windows.Application.Current;
        private Logs myLogs = Logs.Instance;
        /// <summary>
        /// Signalled by SendToBELVEVEX so the send loop wakes before its wait expires; reset by
        /// restartSocket and after every wait in the loop.
        /// </summary>
        private static AutoResetEvent askedToSend = new AutoResetEvent(false);
        private static Object locker = new Object();
        /// <summary>
        /// Guards messagesToSend, which SendToBELVEVEX and the send loop append to, and which the
        /// loop and restartSocket empty.
        /// </summary>
        private static Object messageSentLock = new Object();
        /// <summary>
        /// Packet type set by waitingForType; cleared by answerIsReceived when a packet of that
        /// type is dispatched or when decoding fails.
        /// </summary>
        private int? waitingForTypeAnswer = null;

        /// <summary>
        /// Thread descriptions reported by getThreadsID for diagnostics.
        /// </summary>
        private string myReceiveThreadID = "";
        private string mySendThreadID = "";
        /// <summary>
        /// Set by restartSocket to end the send loop; cleared when the loop starts.
        /// </summary>
        private bool RWStopPlease = false;
        /// <summary>
        /// While true, ReceiveCallback drops completed receives without posting a new one, so the
        /// closing socket is not read again.
        /// </summary>
        private bool isRestarting = false;
        /// <summary>
        /// True from the first accepted non-empty datagram until restartSocket; while false,
        /// SendToBELVEVEX queues nothing and the silence watchdog is off.
        /// </summary>
        private bool connexionEstablished = false;
        private OtherConsoleManager distantConsole = OtherConsoleManager.Instance;
        private BELVEVEXWorkstationProtocolImplementation myProtocol = BELVEVEXWorkstationProtocolImplementation.Instance;
        /// <summary>
        /// Destination of every SendTo and reference address for isFromBELVEVEX; rebuilt when the
        /// IP or port setting changes.
        /// </summary>
        private EndPoint originalBELVEVEXEndpoint = null;
        /// <summary>
        /// Scaled SID last reported through acknowledge event 24; null until the first report.
        /// </summary>
        private double? lastSIDSent = null;
        /// <summary>
        /// Updated by every accepted datagram; the send loop restarts the link once this is 6
        /// seconds old or more while connected.
        /// </summary>
        private DateTime lastPacketReceived = DateTime.Now;
        private DateTime lastPingSent = DateTime.Now;
        /// <summary>
        /// Bytes of a packet split across datagrams, kept until nbMissingBytes more bytes arrive.
        /// </summary>
        private LinkedList<byte> toTreatPacket = new LinkedList<byte>();
        private AsyncCallback myReceiveCallback = null;
        private bool RWRunning = false;
        private bool isConnecting = false;
        /// <summary>
        /// Bytes still needed to complete toTreatPacket; 0 when no packet is pending.
        /// </summary>
        private int nbMissingBytes = 0;
        /// <summary>
        /// Worker running socketReceive, the loop that drains the send queue, adds pings and
        /// watches for silence.
        /// </summary>
        private BackgroundWorkerTimerChecked mySocketReader = null;
        /// <summary>
        /// Longest wait in milliseconds between two passes of the send loop when askedToSend is not
        /// signalled.
        /// </summary>
        private Int32 myWriteFreq = 100;
        /// <summary>
        /// Queue of complete packets, sent in insertion order by the send loop.
        /// </summary>
        private LinkedList<byte[]> messagesToSend = new LinkedList<byte[]>();
        private TableService myInterface = TableService.Instance;

        /// <summary>
        /// Double-checked locking: the outer test skips the lock once the instance exists, and the
        /// inner test stops two threads that both saw null from each creating an instance.
        /// </summary>
        public static BELVEVEXSocket Instance
        {
            get
            {
                if (theInstance == null)
                {
                    lock (locker)
                    {
                        if (theInstance == null)
                            theInstance = new BELVEVEXSocket();
                    }
                }
                return theInstance;
            }
        }

        /// <summary>
        /// Creates the send-loop worker without starting it (BELVEVEXConnect starts it), prepares
        /// the callback reused by every BeginReceiveFrom, and subscribes to distant-console errors
        /// and settings changes; the endpoint computed here is refreshed only by
        /// widgetsDependance_Settings.
        /// </summary>
        private BELVEVEXSocket()
        {
            mySocketReader = new BackgroundWorkerTimerChecked(5000, socketReceive, socketReceiveEnded, delegate { myLogs.addLogEntry("Unable to start BELVEVEX write thread", 1); });
            myReceiveCallback = new AsyncCallback(ReceiveCallback);
            distantConsole.DistantConsoleError += new OtherConsoleManager.DistantConsoleErrorHandler(distantConsoleError);
            myApp.SettingsChanged += new App.SettingsChangedHandler(widgetsDependance_Settings);
            originalBELVEVEXEndpoint = TableTools.getEndPointFrom(myApp.settings.belvevexIP, myApp.settings.belvevexPort);
        }

        /// <summary>
        /// Rebuilds the destination endpoint only when the IP or port really changed; the local
        /// bind of an open socket is not touched.
        /// </summary>
        void widgetsDependance_Settings(object sender, EventArgs e)
        {
            if (myApp.settings.belvevexIP != myApp.oldSettings.belvevexIP || myApp.settings.belvevexPort != myApp.oldSettings.belvevexPort)
                originalBELVEVEXEndpoint = TableTools.getEndPointFrom(myApp.settings.belvevexIP, myApp.settings.belvevexPort);
        }

        /// <summary>
        /// Runs BELVEVEXConnect on a BackgroundWorkerTimerChecked; a failure there reaches
        /// BELVEVEXConnectEnded, which schedules a restart.
        /// </summary>
        public void connect()
        {
            using (BackgroundWorkerTimerChecked myAttempt = new BackgroundWorkerTimerChecked(5000, BELVEVEXConnect, BELVEVEXConnectEnded, delegate { myLogs.addLogEntry("Unable to start BELVEVEX connect thread", 1); }))
                myAttempt.start();
        }
    

        /// <summary>
        /// While the local link is up, msg is appended under messageSentLock and askedToSend wakes
        /// the send loop, so packets leave in call order. Otherwise, in multiconsole mode with the
        /// other console holding the BELVEVEX link, msg is handed to the other console; in every
        /// other case it is dropped.
        /// </summary>
        public void SendToBELVEVEX(byte[] msg)
        {
            if (connexionEstablished && msg != null)
            {
                lock (messageSentLock)
                {
                    messagesToSend.AddLast(msg);
                }
                askedToSend.Set();
            }
            else if (Convert.ToUInt16(myApp.settings.multiconsoleMode) != 0 && OtherConsoleManager.Instance.OtherConsoleCommunicationsEstablished == WorkstationTypes.BELVEVEX)
                distantConsole.answerToBELVEVEX(msg);
        }

        /// <summary>
        /// Only failures of service methods 2 and 3 become DistantConsoleCommunicationError; others
        /// are ignored here.
        /// </summary>
        private void distantConsoleError(object sender, ObjectEventArgs<WCFServiceException> e)
        {
            WCFServiceException ex = e.myParam;

            if (ex.serviceMethodID == 2 || ex.serviceMethodID == 3)
            {
                if (DistantConsoleCommunicationError != null)
                    DistantConsoleCommunicationError(this, new EventArgs());
            }
        }

        /// <summary>
        /// Returns the receive and send thread descriptions on separate lines.
        /// </summary>
        public string getThreadsID()
        {
            return myReceiveThreadID + Environment.NewLine + mySendThreadID;
        }

        /// <summary>
        /// Does nothing while isConnecting is set. If the send loop is still running it only sets
        /// RWStopPlease; the loop exits, socketReceiveEnded clears RWRunning and calls this method
        /// again, which then takes the close-and-reconnect branch.
        /// </summary>
        public void restartSocket()
        {
            if (!isConnecting)
            {
                isConnecting = true;
                isRestarting = true;

                // With the loop stopped, the socket is closed and TableTools.waitForSocketReleased
                // is called for the local bind address before a new socket is bound to it.
                if (!RWRunning)
                {
                    try
                    {
                        if (myStream != null)
                        {
                            myStream.Close();
                            TableTools.waitForSocketReleased(myApp.settings.LocalWorkstationBindIP, myApp.settings.LocalBindPort);
                        }
                    }
                    catch (Exception ex)
                    {
                        myLogs.addLogEntry("Table service is unable to dispose BELVEVEX socket threads - " + ex.Message, 1);
                    }

                    // Queued packets are discarded rather than sent on the new socket, and a
                    // pending wake-up signal is dropped.
                    lock (messageSentLock)
                    {
                        messagesToSend.Clear();
                    }
                    askedToSend.Reset();
                    myLogs.addLogEntry("BELVEVEX Socket closed successfully - Restarting connection", 6);
                    // connexionEstablished is cleared before the interface is told, so
                    // SendToBELVEVEX stops queueing; isConnecting and isRestarting are cleared
                    // only after the close, so both guards hold while it runs.
                    connexionEstablished = false;
                    myInterface.BELVEVEXSocketConnexionOpening();
                    isConnecting = false;
                    isRestarting = false;
                    if (AllThreadsEnded != null)
                        AllThreadsEnded(this, new BoolEventArgs(false));

                    // Only workstation type 1 reconnects automatically; otherwise the socket stays
                    // closed until connect is called.
                    if (myApp.settings.workstationType == 1)
                        connect();
                }
                else
                {
                    // isConnecting is cleared so the second call, from socketReceiveEnded, passes
                    // the guard above.
                    isConnecting = false;
                    RWStopPlease = true;
                }
            }
        }

        /// <summary>
        /// Skipped when a connect is already running or the link is up. Creates a fresh UDP socket
        /// with 1-second send and receive timeouts, starts the send loop if idle, binds the
        /// configured local IP and port and posts the first receive. Errors reach
        /// BELVEVEXConnectEnded through e.Error; isConnecting is cleared by the finally block, or
        /// by BELVEVEXConnectEnded when Bind throws before the try.
        /// </summary>
        private void BELVEVEXConnect(DoWorkEventArgs e)
        {
            if (!isConnecting && !connexionEstablished)
            {
                isConnecting = true;

                myStream = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                myStream.ReceiveTimeout = 1000;
                myStream.SendTimeout = 1000;

                // Started here, so pings go out before any datagram has been received; the loop's
                // silence watchdog only acts once connexionEstablished is true.
                if (mySocketReader != null && !mySocketReader.isBusy())
                    mySocketReader.start();

                myStream.Bind(new IPEndPoint(IPAddress.Parse(myApp.settings.LocalWorkstationBindIP), Convert.ToInt32(myApp.settings.LocalBindPort)));

                try
                {
                    listenTheSocket();
                }
                catch (Exception ex)
                {
                    throw new Exception("BELVEVEX Socket is unable to read or decrypt data! - " + PlatinumTools.getEntireExceptionMessage(ex));
                }
                finally
                {
                    isConnecting = false;
                }
            }
        }

        /// <summary>
        /// On error, clears isConnecting and calls restartSocket one second later from a one-shot
        /// timer, which leads back to connect when the workstation type is 1.
        /// </summary>
        private void BELVEVEXConnectEnded(RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                isConnecting = false;
                myLogs.addLogEntry("Failed to create BELVEVEX socket - " + e.Error.Message, 1);
                if (myApp.BELVEVEXSocketVerboseMessages)
                    Console.WriteLine("Failed to create BELVEVEX socket - " + e.Error.Message, 1);

                PlatinumTimer myTimer = new PlatinumTimer();
                myTimer.Interval = 1000;
                myTimer.AutoReset = false;
                myTimer.Elapsed += new ElapsedEventHandler(delegate(object s, ElapsedEventArgs z)
                {
                    restartSocket();
                });
                myTimer.Start();
            }
        }

        /// <summary>
        /// Completion of each BeginReceiveFrom. The next receive is posted before EndReceiveFrom,
        /// so the socket is listening again while this datagram is decoded. Completions are ignored
        /// while isRestarting. EndReceiveFrom overwrites rec with the sender's address, which
        /// isFromBELVEVEX then checks.
        /// </summary>
        private void ReceiveCallback(IAsyncResult ar)
        {
            try
            {
                StateObject SO = (StateObject)ar.AsyncState;
                myReceiveThreadID = "BELVEVEX socket (Write) thread ID : " + Thread.CurrentThread.ManagedThreadId;

                if (!isRestarting)
                {
                    try
                    {
                        EndPoint rec = TableTools.getEndPointFrom(myApp.settings.belvevexIP, myApp.settings.belvevexPort);
                        listenTheSocket();

                        try
                        {
                            Int32 bytes = myStream.EndReceiveFrom(ar, ref rec);

                            // Datagrams from other addresses are traced and dropped without
                            // refreshing the watchdog time.
                            if (!isFromBELVEVEX(rec))
                            {
                                myLogs.writeWorkstationTrace("BELVEVEX : IGNORING PACKET FROM " + Convert.ToString(rec) + " | " + DateTime.Now.ToString("HH:mm:ss.fff"));
                            }
                            else if (bytes > 0)
                            {
                                try
                                {
                                    // An accepted datagram refreshes the 6-second watchdog and
                                    // marks the link up; the interface is told about the opening
                                    // only while it reports the hardware connection as not yet
                                    // initiated.
                                    lastPacketReceived = DateTime.Now;
                                    connexionEstablished = true;

                                    if (!myInterface.isBELVEVEXHardwareConnectionInitiated())
                                        myInterface.BELVEVEXSocketConnexionOpened();

                                    if (myApp.BELVEVEXSocketVerboseMessages)
                                        Console.WriteLine("Received from BELVEVEX : " + TableTools.toString(SO.buffer, bytes));
                                    myLogs.writeWorkstationTrace("BELVEVEX sends | " + DateTime.Now.ToString("HH:mm:ss.fff") + " | " + TableTools.toString(SO.buffer, bytes));
                                    decrypt(SO.buffer, bytes);
                                }
                                catch (Exception ex)
                                {
                                    myLogs.addLogEntry("BELVEVEX Socket is unable to start listener! - " + PlatinumTools.getEntireExceptionMessage(ex), 1);
                                    restartSocket();
                                }
                            }
                            else
                            {
                                // A zero-length datagram counts as a close by the peer and
                                // restarts the link.
                                if (myApp.BELVEVEXSocketVerboseMessages)
                                    Console.WriteLine("Socket closed by BELVEVEX");
                                myLogs.addLogEntry("Socket has been closed by BELVEVEX", 6);
                                restartSocket();
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failed EndReceiveFrom is only logged; the receive already posted
                            // above keeps the link listening.
                            myLogs.addLogEntry("BELVEVEX - Unable to end reception - " + PlatinumTools.getEntireExceptionMessage(ex), 1);
                            myLogs.writeWorkstationTrace("BELVEVEX : CANNOT END RECEIVE 1 | " + DateTime.Now.ToString("HH:mm:ss.fff"));
                        }
                    }
                    catch (Exception)
                    {
                        // Failing to post the next receive restarts the link.
                        myLogs.writeWorkstationTrace("BELVEVEX : CANNOT END RECEIVE 2 | " + DateTime.Now.ToString("HH:mm:ss.fff"));
                        restartSocket();
                    }
                }
            }
            catch (Exception ex)
            {
                // Outer guard so no exception leaves the I/O callback.
                myLogs.addLogEntry("PlatinumView crash handled (BELVEVEXSocket) - " + PlatinumTools.getEntireExceptionMessage(ex), 1);
            }
        }

        /// <summary>
        /// Compares addresses only, never ports. Non-IP endpoints, and a configured address of Any
        /// or Broadcast, accept every sender; otherwise, with address A configured, a datagram from
        /// A on any port is accepted and one from any other address is not.
        /// </summary>
        private bool isFromBELVEVEX(EndPoint sender)
        {
            IPEndPoint expected = originalBELVEVEXEndpoint as IPEndPoint;
            IPEndPoint actual = sender as IPEndPoint;

            if (expected == null || actual == null)
                return true;
            if (expected.Address.Equals(IPAddress.Any) || expected.Address.Equals(IPAddress.Broadcast))
                return true;
            return expected.Address.Equals(actual.Address);
        }

        /// <summary>
        /// Posts one asynchronous receive of up to 257 bytes into a new StateObject buffer; rec
        /// only seeds the call, and the real sender is read in ReceiveCallback. 257 is the longest
        /// framed packet (count byte 255 plus type and count bytes) and the send size limit.
        /// </summary>
        private void listenTheSocket()
        {
            StateObject so = new StateObject();
            so.Socket = myStream;
            EndPoint rec = TableTools.getEndPointFrom(myApp.settings.belvevexIP, myApp.settings.belvevexPort);
            myStream.BeginReceiveFrom(so.buffer, 0, 257, SocketFlags.None, ref rec, myReceiveCallback, so);
        }

        /// <summary>
        /// Send loop run by mySocketReader until RWStopPlease. Each pass either requests a restart
        /// when connected and silent for 6 seconds or more, or tops up the queue with keep-alive
        /// packets, sends a snapshot of the queue outside the lock, then waits up to myWriteFreq ms
        /// or until SendToBELVEVEX signals.
        /// </summary>
        private void socketReceive(DoWorkEventArgs e)
        {
            RWRunning = true;
            RWStopPlease = false;
            mySendThreadID = "BELVEVEX socket (Write) thread ID : " + Thread.CurrentThread.ManagedThreadId;
            
            while (!RWStopPlease)
            {
                try
                {
                    // Because RWRunning is true here, restartSocket only sets RWStopPlease; the
                    // loop ends at its next check and socketReceiveEnded completes the restart.
                    if (DateTime.Now.Subtract(lastPacketReceived).TotalSeconds >= 6 && Convert.ToBoolean(connexionEstablished))
                        restartSocket();
                    else
                    {
                        bool sendPing = false;

                        // A ping is due 1000 ms after lastPingSent, which is also moved forward by
                        // any pass that finds queued traffic.
                        if (DateTime.Now.Subtract(lastPingSent).TotalMilliseconds >= 1000)
                            sendPing = true;

                        LinkedList<byte[]> messages;
                        lock (messageSentLock)
                        {
                            // Keep-alive packets are added only when nothing is queued, so
                            // ordinary traffic pushes the next ping back.
                            if (messagesToSend.Count() == 0)
                            {
                                if (sendPing && myInterface.isProcessConnectionInitiated())
                                {
                                    //We must keep in contact with BELVEVEX for him to send SID information and potentially avoid watchdog monkey of Platinum.
                                    AxisPositions SIDSent = myInterface.getCurrentTablePositions().focal;
                                    // The SID is divided by its unit factor. Event 24 is queued
                                    // when no value was reported yet or the value moved by 4 or
                                    // more, unless the protocol is waiting for BELVEVEX
                                    // availability; with 1000 reported, 1003 sends nothing and
                                    // 1004.5 is sent and becomes lastSIDSent.
                                    double currentMMSID = SIDSent.axisPosition / SIDSent.unit.myMultiplyFactor;
                                    double? difference = null;

                                    if (lastSIDSent != null)
                                        difference = Math.Abs(currentMMSID - Convert.ToDouble(lastSIDSent));

                                    if (lastSIDSent == null || (difference >= 4 && difference != null))
                                    {
                                        if (!myProtocol.waitingForBELVEVEXAvailability)
                                        {
                                            byte[] messageToSend = BELVEVEXWorkstationProtocolImplementation.getAcknowledgeEvent(24);
                                            messagesToSend.AddLast(messageToSend);
                                            lastPingSent = DateTime.Now;
                                            lastSIDSent = currentMMSID;
                                        }
                                    }
                                }

                                // A type 2 ping is queued whenever one is due, after any SID
                                // event, so both can leave in the same pass.
                                if (sendPing)
                                {
                                    lastPingSent = DateTime.Now;
                                    byte[] messageToSend = BELVEVEXWorkstationProtocolImplementation.getPingPacket(2);
                                    messagesToSend.AddLast(messageToSend);
                                }
                            }
                            else
                                lastPingSent = DateTime.Now;
                            // Copy and clear under the lock, then send outside it, so
                            // SendToBELVEVEX callers never wait on socket I/O.
                            messages = new LinkedList<byte[]>(messagesToSend);
                            messagesToSend.Clear();
                        }

                        foreach (byte[] packet in messages)
                        {
                            // Empty arrays are skipped.
                            if (packet.Length > 0)
                                sendToBELVEVEX(packet);
                        }

                        // Returns early when signalled; a signal dropped by the Reset loses
                        // nothing, because its packet stays queued and leaves on the next pass at
                        // most myWriteFreq ms later.
                        askedToSend.WaitOne(myWriteFreq);
                        askedToSend.Reset();
                    }
                }
                catch (Exception ex)
                {
                    // Any error in a pass is logged and leads to a restart request.
                    myLogs.addLogEntry("Unknown BELVEVEX send error : " + PlatinumTools.getEntireExceptionMessage(ex), 1);
                    restartSocket();
                }
            }
        }

        /// <summary>
        /// Called when the send loop ends for any reason; clearing RWRunning first makes the
        /// following restartSocket close and reconnect instead of only asking the loop to stop.
        /// </summary>
        private void socketReceiveEnded(RunWorkerCompletedEventArgs e)
        {
            RWRunning = false;
            if (e.Error != null)
                myLogs.addLogEntry("BELVEVEX Socket reader thread stopped - " + PlatinumTools.getEntireExceptionMessage(e.Error), 6);

            restartSocket();
        }

        /// <summary>
        /// Queues the protocol's generic ack, sent in reply to an error confirmation (type 128,
        /// confirmation 255).
        /// </summary>
        private void sendAck()
        {
            byte[] ack = ProtocolImplementation.getAckPacket();
            SendToBELVEVEX(ack);
        }

        /// <summary>
        /// Performs the real SendTo for the send loop. Nothing is sent while isConnecting; packets
        /// over 257 bytes are logged and dropped; a send error restarts the link. With no socket,
        /// in multiconsole mode with the other console holding the BELVEVEX link, the packet is
        /// relayed instead. The trace reads "received" from BELVEVEX's side.
        /// </summary>
        private void sendToBELVEVEX(byte[] msg)
        {
            if (!isConnecting)
            {
                if (myStream != null)
                {
                    try
                    {
                        if (msg.Count() > 257)
                        {
                            myLogs.addLogEntry("BELVEVEX - Unable to send " + TableTools.toString(msg, msg.Count()) + " - Packet exceeds the maximum allowed size!", 1);
                            myLogs.writeWorkstationTrace("BELVEVEX : SIZE EXCEEDED, IGNORING | " + DateTime.Now.ToString("HH:mm:ss.fff") + " | " + TableTools.toString(msg,msg.Count()));
                            return;
                        }

                        Int32 sent = myStream.SendTo(msg, 0, msg.Length, SocketFlags.None, originalBELVEVEXEndpoint);

                        if (myApp.BELVEVEXSocketVerboseMessages)
                            Console.WriteLine("Sent to BELVEVEX : " + TableTools.toString(msg, sent));
                        myLogs.writeWorkstationTrace("BELVEVEX received  | " + DateTime.Now.ToString("HH:mm:ss.fff") + " | " + TableTools.toString(msg, sent));
                    }
                    catch (Exception)
                    {
                        myLogs.writeWorkstationTrace("BELVEVEX : CANNOT SEND 3 | " + DateTime.Now.ToString("HH:mm:ss.fff") + " | " + TableTools.toString(msg,msg.Count()));
                        restartSocket();
                    }
                }
                else if (Convert.ToUInt16(myApp.settings.multiconsoleMode) != 0 && OtherConsoleManager.Instance.OtherConsoleCommunicationsEstablished == WorkstationTypes.BELVEVEX)
                    distantConsole.answerToBELVEVEX(msg);
            }
        }

        /// <summary>
        /// Reply of ping type 0 to a type 2 ping from BELVEVEX.
        /// </summary>
        private void sendPingReadyPacket()
        {
            byte[] ack = BELVEVEXWorkstationProtocolImplementation.getPingPacket(0);
            SendToBELVEVEX(ack);
        }

        /// <summary>
        /// Dispatches one complete packet given by the caller, skipping the reassembly done in
        /// decrypt.
        /// </summary>
        public void processBruteData(byte[] data)
        {
            decryptEntirePacket(data);
        }

        /// <summary>
        /// Queues raw bytes exactly as SendToBELVEVEX does.
        /// </summary>
        public void sendBruteBELVEVEXData(byte[] data)
        {
            SendToBELVEVEX(data);
        }

        /// <summary>
        /// Routes one complete packet whose first byte is its type. In multiconsole mode with the
        /// local table inactive but the link up, packets go to the other console, except pings
        /// whose content byte is 0. With the table active and either the link up or, in
        /// multiconsole mode, the other console holding the BELVEVEX link, the type selects the
        /// event to raise; in other states the packet is dropped.
        /// </summary>
        private void decryptEntirePacket(byte[] original)
        {
            //We retrieve the header
            int iterator = 0;
            string conversion = original[iterator].ToString();
            int type = Convert.ToInt32(conversion);
            string nbCodes = null;

            if (Convert.ToUInt16(myApp.settings.multiconsoleMode) != 0 && myInterface != null && !myInterface.isTableActive() && connexionEstablished)
            {
                if (type == 127)
                {
                    // Ping content sits at offset 10, so a shorter ping throws here; packets from
                    // decrypt's single-datagram path are 512-byte zero-filled arrays.
                    ushort pingType = extractPingContent(original, iterator);
                    if (pingType != 0)
                        distantConsole.BELVEVEXSends(original);
                }
                else
                    distantConsole.BELVEVEXSends(original);
            }
            else if ((myInterface != null && myInterface.isTableActive()) && connexionEstablished ||
                (Convert.ToUInt16(myApp.settings.multiconsoleMode) != 0 && myInterface != null && myInterface.isTableActive() && !connexionEstablished && OtherConsoleManager.Instance.OtherConsoleCommunicationsEstablished == WorkstationTypes.BELVEVEX))
            {
                switch (type)
                {
                    // Confirmation: byte 1 is the confirmation type and byte 2 the answer code.
                    // Type 0 with code 0 raises the ack event and with code 255 the nack event;
                    // other codes are ignored. Type 255 reports an error: it is acknowledged and
                    // its code passed on in ErrorEvent.
                    case 128:
                        nbCodes = original[iterator + 1].ToString();
                        int confirmType = Convert.ToInt32(nbCodes);
                        nbCodes = original[iterator + 2].ToString();
                        int answerCode = Convert.ToInt32(nbCodes);

                        switch (confirmType)
                        {
                            //on ACK
                            case 0:
                                
                                if (answerCode == 0)
                                {
                                    if (AckReceivedEvent != null)
                                        AckReceivedEvent(this, new EventArgs());
                                }
                                else if (answerCode == 255 && NackReceivedEvent != null)
                                    NackReceivedEvent(this, new EventArgs());
                                break;

                            case 255:

                                sendAck();

                                if (ErrorEvent != null)
                                    ErrorEvent(this, new IntEventArgs(answerCode));
                                break;
                        }
                    break;
                    
                    case 23: //0X17 - GET GRID POSITION

                        if (GetGridPosition != null)
                            GetGridPosition(this, new EventArgs());
                        break;

                    //0X16: ON GET COLLIMATOR POSITIONS
                    case 22:
                        // extractHCodes returns the distinct one-byte codes of the packet; the
                        // data cases below parse entries with
                        // SocketConnectionAsync.extractMultipleData instead.
                        HashSet<ushort> positions = extractHCodes(original, iterator);
                        if (GetCollimatorPositionsReceivedEvent != null)
                            GetCollimatorPositionsReceivedEvent(this, new HashSetArgs<ushort>(positions));
                        break;

                    //0X00: ON GET DEVICE INFO
                    case 0:
                        HashSet<ushort> deviceinfo = extractHCodes(original, iterator);
                        if (DeviceInfoReceived != null)
                            DeviceInfoReceived(this, new HashSetArgs<ushort>(deviceinfo));
                        break;

                    //0X0A: ON GET IMAGE FLIPS
                    case 10:

                        if (GetImageFlips != null)
                            GetImageFlips(this, new EventArgs());
                        break;

                    //0X03: ON GET POSITION
                    case 3:
                        HashSet<ushort> pos = extractHCodes(original, iterator);

                        if (GetPositionReceived != null)
                            GetPositionReceived(this, new HashSetArgs<ushort>(pos));
                        break;

                    case 4:
                        //0X04: On SET POSITION - MOVE COMMAND

                        HashSet<Data> set = SocketConnectionAsync.extractMultipleData(original, iterator);
                        if (SetPositionReceived != null)
                            SetPositionReceived(this, new HashSetArgs<Data>(set));
                        break;

                    //0X02: ON SUBSCRIPTION EVENT
                    case 2:
                        HashSet<Data> initSubscr = SocketConnectionAsync.extractMultipleData(original, iterator);

                        if (SubscriptionEventReceived != null)
                            SubscriptionEventReceived(this, new HashSetArgs<Data>(initSubscr));
                        break;

                    //0X15: ON SET COLLIMATOR POSITIONS
                    case 21:
                        HashSet<Data> setter = SocketConnectionAsync.extractMultipleData(original, iterator);

                        if (SetCollimatorReceived != null)
                            SetCollimatorReceived(this, new HashSetArgs<Data>(setter));
                        break;

                    //0X0B ON SET X-RAY FILTER
                    case 11:

                        HashSet<Data> setterIRM = SocketConnectionAsync.extractMultipleData(original, iterator);

                        if (SetIRMReceived != null)
                            SetIRMReceived(this, new HashSetArgs<Data>(setterIRM));
                        break;

                    //SET DEVICES PACKET (8)
                    case 8:
                        HashSet<Data> setterdev = SocketConnectionAsync.extractMultipleData(original, iterator);

                        if (PlanPacketReceived != null)
                            PlanPacketReceived(this, new HashSetArgs<Data>(setterdev));
                        break;

                    //0X18: ON SET GRID POSITION

                    case 24:
                        HashSet<Data> setterGrid = SocketConnectionAsync.extractMultipleData(original, iterator);

                        if (SetGridPositionReceived != null)
                            SetGridPositionReceived(this, new HashSetArgs<Data>(setterGrid));
                        break;


                    // Content 2 asks for a ready reply, 1 means BELVEVEX is busy and is only
                    // logged; 0 and other values need no action.
                    case 127:
                        ushort pingType = extractPingContent(original, iterator);

                        switch (pingType)
                        {
                            case 0:
                            break;

                            case 2:
                                sendPingReadyPacket();
                                break;

                            case 1:
                                myLogs.addLogEntry("BELVEVEX workstation is busy!", 6);
                                break;
                        }
                        break;
                }

                // Checked for every dispatched type, including types with no case above.
                if (waitingForTypeAnswer != null && waitingForTypeAnswer == type)
                    answerIsReceived();
            }
        }

        /// <summary>
        /// Clears the awaited type before raising AnswerReceived, so a handler can call
        /// waitingForType for its next request.
        /// </summary>
        private void answerIsReceived()
        {
            waitingForTypeAnswer = null;
            if (AnswerReceived != null)
                AnswerReceived(this, new EventArgs());
        }

        /// <summary>
        /// Splits one datagram into packets and carries a partial packet into the next datagram.
        /// Type 0x80 packets are 3 bytes; for other types byte 1 counts the bytes that follow, so
        /// the length is count + 2 and a count of 0 is rejected. For example [0x80,0,0,0x16,1,9]
        /// gives a 3-byte confirmation, then through the recursive call a 3-byte packet of type
        /// 0x16. Failures are logged and release any waitingForType through answerIsReceived.
        /// </summary>
        private void decrypt(byte[] original, int totalSize)
        {
            try
            {
                if (original.Count() > 0)
                {
                    //nous aggreg les packet pour finir de les dcoder lorsqu'il reste des octets manquant
                    if (nbMissingBytes > 0)
                    {
                        //Cette arrive est la suite d'un paquet prcdent
                        LinkedList<byte> missingPart = new LinkedList<byte>();
                        // The first nbMissingBytes bytes complete toTreatPacket, which is then
                        // dispatched; the rest, kept in missingPart after trimming its front, is
                        // decoded as new packets by the recursive call.
                        int iterator;
                        for (iterator = 0; iterator < totalSize; iterator++)
                            missingPart.AddLast(original[iterator]);

                        int i = 0;
                        while (nbMissingBytes > 0)
                        {
                            toTreatPacket.AddLast(original[i]);
                            missingPart.RemoveFirst();
                            i++;
                            nbMissingBytes--;
                        }

                        // Reassembled packets are dispatched at their exact size, not zero-filled
                        // to 512.
                        decryptEntirePacket(toTreatPacket.ToArray());
                        decrypt(missingPart.ToArray(), missingPart.Count());
                    }
                    else
                    {
                        string conversion = original[0].ToString();
                        int type = Convert.ToInt32(conversion);
                        int totalLength;

                        // 0x80 is 128, the confirmation type, whose length is fixed at 3.
                        if (type != 0x80)
                        {
                            //When we receive an answer, the header will be header of receiving packet + 2
                            string nbCodes = original[1].ToString();
                            int nbCode = Convert.ToInt32(nbCodes);

                            if (nbCode == 0)
                                throw new Exception("BELVEVEX Illegal packet received" + TableTools.toString(original, totalSize));
                            //we retrieve all codes packets
                            totalLength = (nbCode + 2);
                        }
                        else
                            totalLength = 3;

                        // Short packet: with totalSize 4 and a count of 5 the packet needs 7
                        // bytes, so the 4 are kept and nbMissingBytes becomes 3 for the next
                        // datagram; replacing toTreatPacket drops any earlier remains.
                        if (totalSize < totalLength)
                        {
                            toTreatPacket = new LinkedList<byte>();
                            for (int i = 0; i < totalSize; i++)
                                toTreatPacket.AddLast(original[i]);

                            nbMissingBytes = totalLength - totalSize;
                        }
                        else
                        {
                            nbMissingBytes = 0;

                            // The packet is copied into a zero-filled 512-byte array, longer than
                            // the largest framed packet of 257 bytes, and dispatched.
                            byte[] toDecrypt = new byte[512];
                            byte[] missingPart = new byte[512];
                            int readIterator = 0, writeIterator = 0;
                            while (readIterator < totalLength)
                            {
                                toDecrypt[writeIterator] = original[readIterator];
                                readIterator++;
                                writeIterator++;
                            }

                            decryptEntirePacket(toDecrypt);

                            //if the length of packets doesn't equals the total size of the array we still have to decode a part of the packet
                            if (totalLength < totalSize)
                            {
                                // Bytes after this packet are copied to the front of missingPart
                                // and decoded recursively; only the first writeIterator bytes of
                                // the 512-byte array count.
                                writeIterator = 0;

                                while (readIterator < totalSize)
                                {
                                    missingPart[writeIterator] = original[readIterator];
                                    readIterator++;
                                    writeIterator++;
                                }

                                decrypt(missingPart, writeIterator);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Logging here also ends any waitingForType wait, so a malformed reply does not
                // leave the awaited type set.
                myLogs.addLogEntry("TableService is unable to decrypt BELVEVEX packet : " + TableTools.toString(original, totalSize) + " - " + PlatinumTools.getEntireExceptionMessage(ex), 1);
                answerIsReceived();
            }
        }

        /// <summary>
        /// Byte startIndex + 1 gives the number of codes, which are read one byte each from index 2
        /// on, whatever startIndex is; the HashSet drops duplicates, so [3, 3, 5, 5, 9] yields {5,
        /// 9}.
        /// </summary>
        public static HashSet<ushort> extractHCodes(byte[] original, int startIndex)
        {
            HashSet<ushort> codes = new HashSet<ushort>();
            int iterator = startIndex;
            string conversion = original[iterator + 1].ToString();
            int nbOfCodes = Convert.ToInt32(conversion);
            iterator = 2;
            while (nbOfCodes > 0)
            {
                ushort value;
                string data = original[iterator].ToString();
                value = Convert.ToUInt16(data);
                iterator++;
                nbOfCodes--;
                codes.Add(value);
            }

            return codes;
        }

        /// <summary>
        /// Reads the byte 10 positions after startIndex and throws when the array is too short to
        /// hold it.
        /// </summary>
        public static ushort extractPingContent(byte[] original, int startIndex)
        {
            int position = startIndex + 10;

            if (original.Count() > position)
            {
                string data = original[position].ToString();
                return Convert.ToUInt16(data);
            }
            else
                throw new Exception("Unable to extract ping content - Overflow detected!");
        }

        /// <summary>
        /// Only one type can be awaited; a new call replaces the previous one, and the next
        /// dispatched packet of that type, or a decode failure, raises AnswerReceived and clears
        /// it.
        /// </summary>
        public void waitingForType(int type)
        {
            waitingForTypeAnswer = type;
        }

        #region IDisposable

        /// <summary>
        /// With true, disposes the socket and the send-loop worker; with false, as from the
        /// finalizer, nothing is released. Errors are logged, not thrown.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    if (myStream != null)
                        myStream.Dispose();
                    if (mySocketReader != null)
                        mySocketReader.Dispose();
                }
            }
            catch (Exception ex)
            {
                Logs.Instance.addLogEntry("Unable to dispose (BELVEVEXSocket) - " + PlatinumTools.getEntireExceptionMessage(ex), 1);
            }
        }

        public void Dispose()
        {
            Dispose(true);
            // This object will be cleaned up by the Dispose method.
            // Therefore, you should call GC.SupressFinalize to
            // take this object off the finalization queue
            // and prevent finalization code for this object
            // from executing a second time.
            GC.SuppressFinalize(this);
        }

        // Use C# destructor syntax for finalization code.
        // This destructor will run only if the Dispose method
        // does not get called.
        // It gives your base class the opportunity to finalize.
        // Do not provide destructors in types derived from this class.
        ~BELVEVEXSocket()
        {
            // Do not re-create Dispose clean-up code here.
            // Calling Dispose(false) is optimal in terms of
            // readability and maintainability.
            Dispose(false);
        }

        #endregion
    }
}
