using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows;
using System.ComponentModel;
 
namespace PlatinumView
{
    /// <summary>
    /// Allows to handle a WS socket connexion
    /// </summary>
    public class WSSocket
    {
        /// <summary>
        /// Stream between PlatinumView and controller
        /// </summary>
        private Socket myStream;
 
        /// <summary>
        /// Allows specific display when controller displays a specific message
        /// </summary>
        private HashSet<RequiredAnswer> waitingForAnswer;
 
        /// <summary>
        /// Signal that allows to wake the sending thread when messages are queued
        /// </summary>
        private static AutoResetEvent askedToSend = new AutoResetEvent(false);
 
        /// <summary>
        /// Locker that allows to wait controller's answser
        /// </summary>
        private static object waitedAnswer = new object();
 
        /// <summary>
        /// Locker that allows to wait before sending any packet
        /// </summary>
        private static object messageSentLock = new object();
 
        /// <summary>
        /// Locker that allows to avoid override the singleton
        /// </summary>
        private static object locker = new object();
 
        /// <summary>
        /// Flag that allows to tell if a connexion attempt is ongoing or not
        /// </summary>
        private bool isConnecting;
 
        /// <summary>
        /// Flag that allows to tell if the socket is being restarted or not
        /// </summary>
        private bool isRestarting;
 
        /// <summary>
        /// Private variable to load instance's settings
        /// </summary>
        private App myApp = (App)App.Current;
 
        /// <summary>
        /// Access to app's Logs (to store exceptions)
        /// </summary>
        private Logs myLogs = Logs.Instance;
        
        /// <summary>
        /// Flag that allows to know socket connexion state
        /// </summary>
        private bool _connexionEstablished;
 
        /// <summary>
        /// Flag that allows to know socket connexion state
        /// </summary>
        private bool connexionEstablished
        {
            get
            {
                return _connexionEstablished;
            }
            set
            {
                // Setting the same value again raises no event.
                if (_connexionEstablished != value)
                {
                    _connexionEstablished = value;
 
                    // Raise the event
                    if (HardwareCommunicationEstablished != null)
                        HardwareCommunicationEstablished(this, new BoolEventArgs(_connexionEstablished));
                }
            }
        }
 
        /// <summary>
        /// Thread ID for log ID
        /// </summary>
        private string myReceiveThreadID = "";
 
        /// <summary>
        /// Thread ID for log ID
        /// </summary>
        private string mySendThreadID = "";
 
        /// <summary>
        /// Access to distant console communications
        /// </summary>
        private OtherConsoleManager distantConsole = OtherConsoleManager.Instance;
        
        /// <summary>
        /// Endpoint to connect to the WS
        /// </summary>
        private EndPoint originalWSEndpoint;
 
        /// <summary>
        /// Asynchronous handler to read socket
        /// </summary>
        private AsyncCallback myReceiveCallback;
 
        /// <summary>
        /// Last message sent to WS
        /// </summary>
        public byte[] myLastSentMessage;
 
        /// <summary>
        /// Handles a timer that allows to get data from WS if the packet is lost
        /// </summary>
        private PlatinumTimer myWatchdogTimer = new PlatinumTimer();
 
        /// <summary>
        /// Variable that allows to manage the queue stack of messages to send
        /// </summary>
        private LinkedList<byte[]> messagesToSend = new LinkedList<byte[]>();
 
        /// <summary>
        /// Thread with access to WS socket
        /// </summary>
        private BackgroundWorkerTimerChecked mySocketReader;
 
        /// <summary>
        /// Allows to access and connect to TableService
        /// </summary>
        private TableService myInterface = TableService.Instance;
 
        /// <summary>
        /// Private declaration of the instance
        /// </summary>
        private static WSSocket theInstance = null;
 
        /// <summary>
        /// Handles an event when a new packet is received
        /// </summary>
        public event NewPacketReceivedEventHandler NewPacketReceivedEvent;
 
        /// <summary>
        /// Handles an event when the connexion is broken down
        /// </summary>
        public event DistantConsoleCommunicationErrorHandler DistantConsoleCommunicationError;
 
        /// <summary>
        /// Handles an event when the controller's answers to a request
        /// </summary>
        public event AnswerReceivedHandler AnswerReceived;
 
        /// <summary>
        /// Handles an event when all threads are ended
        /// </summary>
        public event AllThreadsEndedHandler AllThreadsEnded;
 
        /// <summary>
        /// Handles an event when the controller establish the connexion
        /// </summary>
        public event HardwareCommunicationEstablishedHandler HardwareCommunicationEstablished;
 
        /// <summary>
        /// Declares a singleton of WSSocket.
        /// </summary>
        public static WSSocket Instance
        {
            get
            {
                // Double-checked creation under locker ensures that only one instance is ever
                // built.
                if (theInstance == null)
                {
                    lock (locker)
                    {
                        if (theInstance == null)
                        {
                            theInstance = new WSSocket();
                        }
                    }
                }
                return theInstance;
            }
        }
 
        /// <summary>
        /// Constructor of WSSocket
        /// </summary>
        private WSSocket()
        {
            // The reader worker runs the sending loop (socketReceive). The 5000 value is passed on
            // to BackgroundWorkerTimerChecked.
            mySocketReader = new BackgroundWorkerTimerChecked(5000, new BackgroundWorkerTimerChecked.DoWorkDelegate(this.socketReceive)
                , new BackgroundWorkerTimerChecked.WorkEndedDelegate(this.socketReceiveEnded),
                delegate(Object o) { myLogs.addLogEntry("Unable to start WS write thread", EventTypes.error); });
 
            //Propertize the linked timer
            myWatchdogTimer = new PlatinumTimer();
            myWatchdogTimer.Interval = RennotoProtocol.WatchdogDelay;
            myWatchdogTimer.AutoReset = false;
            myWatchdogTimer.Elapsed += new System.Timers.ElapsedEventHandler(watchdogEnded);
            myReceiveCallback = new AsyncCallback(ReceiveCallback);
            distantConsole.DistantConsoleError += new OtherConsoleManager.DistantConsoleErrorHandler(distantConsoleError);
            myApp.SettingsChanged += new App.SettingsChangedHandler(widgetsDependance_Settings);
 
            originalWSEndpoint = TableTools.getEndPointFrom(myApp.settings.belvevexIP, myApp.settings.belvevexPort);
 
        }
 
        /// <summary>
        /// Method to react to any change on main settings
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void widgetsDependance_Settings(object sender, EventArgs e)
        {
            // The endpoint is rebuilt only when the controller IP or port really changed.
            if (myApp.settings.belvevexIP != myApp.oldSettings.belvevexIP || myApp.settings.belvevexPort != myApp.oldSettings.belvevexPort)
            {
                originalWSEndpoint = TableTools.getEndPointFrom(myApp.settings.belvevexIP, myApp.settings.belvevexPort);
            }
        }
 
        /// <summary>
        /// Trigger the connexion to the WS serverr
        /// </summary>
        public void connect()
        {
            using (BackgroundWorkerTimerChecked connectInstance = new BackgroundWorkerTimerChecked(5000, new BackgroundWorkerTimerChecked.DoWorkDelegate(this.WSConnect)
                , new BackgroundWorkerTimerChecked.WorkEndedDelegate(this.WSConnectEnded),
                delegate(Object o) { myLogs.addLogEntry("Unable to start WS connect thread", EventTypes.error); }))
            {
                connectInstance.start();
            }
        }
 
        /// <summary>
        /// Sends a packet to controller
        /// </summary>
        /// <param name="msg"></param>
        public void SendToWS(byte[] msg)
        {
            // Must be directed to distant console
            if (!connexionEstablished)
            {
                // Without a controller link, a message is forwarded only in multiconsole mode with
                // the distant console in state 3. Otherwise it is dropped.
                if (Convert.ToUInt16(myApp.settings.multiconsoleMode) != 0)
                    if (OtherConsoleManager.Instance.OtherConsoleCommunicationsEstablished == 3)
                        distantConsole.answerToBELVEVEX(msg);
            }
            else
            {
                lock (messageSentLock)
                {
                    // Access to messagesToSend is guarded by messageSentLock; it is shared with
                    // the sending thread.
                    messagesToSend.AddLast(msg);
                }
                askedToSend.Set();
            }
        }
 
        /// <summary>
        /// Gets the ID of the threads
        /// </summary>
        /// <returns></returns>
        public string getThreadsID()
        {
            return myReceiveThreadID + Environment.NewLine + mySendThreadID;
        }
        
        /// <summary>
        /// Handles a distance console communication loss
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void distantConsoleError(object sender, ObjectEventArgs<WCFServiceException> e)
        {
            //Service layer
            WCFServiceException ex = e.myParam;
 
            //No more communication with remote console and attemps to communicate with controller
            if (ex.serviceMethodID == 2 || ex.serviceMethodID == 3)
                // --> Distant console is off or wifi crazy
                if (DistantConsoleCommunicationError != null)
                    DistantConsoleCommunicationError(this, new EventArgs());
        }
 
        /// <summary>
        /// Restart the whole socket connexion and communications
        /// </summary>
        public void restartSocket()
        {
            // The isConnecting flag prevents nested restarts. Watchdog, send-failure and
            // receive-failure paths can all land here, and only the first one does the work.
            if (!isConnecting)
            {
                isRestarting = true;
                isConnecting = true;
                Console.WriteLine("Restarting WS socket...");
                //Lose connexion
                connexionEstablished = false;
 
                // Any pending wake-up is cancelled so the sender does not run against a socket
                // that is being closed.
                askedToSend.Reset();
 
                //Stop the watchdog because it will be restarted on the next reception
                if (myWatchdogTimer.Enabled)
                    myWatchdogTimer.Stop();
 
                //Clear the stacks of message
                lock (messageSentLock)
                {
                    // Messages queued for the old connection are discarded, not replayed after
                    // reconnecting.
                    messagesToSend.Clear();
                }
 
                //If the socket is still open, close it (this will probably end the pending reception)
                if (myStream != null)
                {
                    myStream.Close();
                    // Waits until the local bind port is free, so that the Bind in WSConnect does
                    // not fail on a port that is still held.
                    TableTools.waitForSocketReleased(myApp.settings.LocalWorkstationBindIP, myApp.settings.LocalBindPort);
                }
                if (myApp.WSSocketVerboseMessages)
                    Console.WriteLine("PlatinumView WS server socket closed.");
                myLogs.addLogEntry("WS Socket closed successfully - restarting...", EventTypes.information);
 
                //Raise the event to inform other threads
                if (AllThreadsEnded != null)
                    AllThreadsEnded(this, new BoolEventArgs(false));
 
                isConnecting = false;
                isRestarting = false;
                Console.WriteLine("Reconnecting automatically to WS, releasing the lock...");
                // Only the RENNOTO workstation type reconnects by itself. Other types stay
                // disconnected until connect is called again.
                if (myApp.settings.workstationType == WorkstationTypes.Wandong) // RENNOTO automatically restarts the WS after a disconnection
                    connect();
            }
        }
        
        /// <summary>
        /// Connect to the WS
        /// </summary>
        /// <param name="e"></param>
        private void WSConnect(DoWorkEventArgs e)
        {
            // Skipped when already connected or while a connect or restart is in progress. In that
            // case the call does nothing.
            if (!connexionEstablished && !isConnecting)
            {
                Console.WriteLine("Trying to reconnect WS...");
                isConnecting = true;
                myStream = new System.Net.Sockets.Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                myStream.ReceiveTimeout = 1000;
                myStream.SendTimeout = 1000;
 
                // Needed for PV reception
                if (mySocketReader != null && !mySocketReader.isBusy())
                {
                    if (myApp.WSSocketVerboseMessages)
                        Console.WriteLine("Running WS writing thread...");
                    mySocketReader.start();
                }
 
                // The socket binds to the configured local address and port. The controller sends
                // to this fixed endpoint, not to an ephemeral port.
                myStream.Bind(new IPEndPoint(IPAddress.Parse(myApp.settings.LocalWorkstationBindIP), Convert.ToInt32(myApp.settings.LocalBindPort)));
                Console.WriteLine("Listening for the first WS packet, releasing the lock...");
                try
                {
                    listenTheSocket();
                    if (myApp.WSSocketVerboseMessages)
                        Console.WriteLine("PlatinumView WS server socket is listening...");
                }
                catch (Exception ex)
                {
                    // The inner exception is wrapped here, so WSConnectEnded receives it through
                    // e.Error and schedules a retry.
                    throw new Exception("WS Socket is unable to read or decrypt data! - " + PlatinumTools.getEntireExceptionMessage(ex));
                }
                finally
                {
                    isConnecting = false;
                }
            }
        }
 
        /// <summary>
        /// Used to inform connect thread
        /// </summary>
        /// <param name="e"></param>
        private void WSConnectEnded(RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                isConnecting = false;
                myLogs.addLogEntry("Failed to create WS socket - " + PlatinumTools.getEntireExceptionMessage(e.Error), EventTypes.error);
                if (myApp.WSSocketVerboseMessages)
                    Console.WriteLine("Failed to create WS socket - " + PlatinumTools.getEntireExceptionMessage(e.Error), EventTypes.error);
 
                // Trying to reconnect the WS if it's Rennoto
                PlatinumTimer reconnectTimer = new PlatinumTimer();
                reconnectTimer.Interval = 1000;
                reconnectTimer.AutoReset = false;
                reconnectTimer.Elapsed += delegate(object s, System.Timers.ElapsedEventArgs z)
                {
                    restartSocket();
                };
                reconnectTimer.Start();
            }
 
        }
 
        /// <summary>
        /// Handler when a socket reception ends
        /// </summary>
        /// <param name="ar"></param>
        private void ReceiveCallback(IAsyncResult ar)
        {
            try
            {
                StateObject myState = (StateObject)ar.AsyncState;
                myReceiveThreadID = "WS socket (Read) thread ID : " + Thread.CurrentThread.ManagedThreadId;
                // During a restart the socket is being closed, so this completion is only logged
                // and no new receive is posted.
                if (!isRestarting)
                {
                    try
                    {
                        //RELAUNCH SOCKET - AT FIRST TO SPEED IT UP
                        listenTheSocket();
                        try
                        {
                            // Needed to for multicast purpose
                            EndPoint endpoint = TableTools.getEndPointFrom(myApp.settings.belvevexIP, myApp.settings.belvevexPort);
                            // A non-positive byte count is treated as a closed socket and restarts
                            // the connection.
                            int read = myStream.EndReceiveFrom(ar, ref endpoint);
                            if (read > 0)
                            {
                                try
                                {
                                    // The link counts as established only after the first
                                    // non-empty datagram. The setter raises
                                    // HardwareCommunicationEstablished only when the value
                                    // changes.
                                    connexionEstablished = true;
                                    // Relaunch the watchdog and disable the old one
                                    if (myWatchdogTimer.Enabled)
                                        myWatchdogTimer.Stop();
                                    // The watchdog is one-shot (AutoReset false), so restarting it
                                    // on every datagram means it only fires after WatchdogDelay
                                    // with nothing received.
                                    myWatchdogTimer.Start();
                                    myLogs.writeWorkstationTrace("WS sends | " + DateTime.Now.ToString("HH:mm:ss.fff") + " | " + TableTools.toString(myState.buffer, read));
                                    decrypt(myState.buffer, read);
                                }
                                catch (Exception ex)
                                {
                                    myLogs.addLogEntry("WS Socket is unable to start listener! - " + PlatinumTools.getEntireExceptionMessage(ex), EventTypes.error);
                                    if (myApp.WSSocketVerboseMessages)
                                        Console.WriteLine("WS Socket is unable to start listener! - " + PlatinumTools.getEntireExceptionMessage(ex));
                                    restartSocket();
                                }
                            }
                            else //Socket has been closed !
                            {
                                myLogs.addLogEntry("PV : Socket has been closed by the WS", EventTypes.information);
                                if (myApp.WSSocketVerboseMessages)
                                    Console.WriteLine("PV WS : Socket has been closed by the WS");
                                // Socket error must handle a restart
                                restartSocket();
                            }
                        }
                        catch (Exception ex)
                        {
                            myLogs.addLogEntry("WS - Unable to end reception - " + PlatinumTools.getEntireExceptionMessage(ex), EventTypes.error);
                            myLogs.writeWorkstationTrace("PV WS : CANNOT END RECEIVE | " + DateTime.Now.ToString("HH:mm:ss.fff"));
                        }
                    }
                    catch (Exception ex)
                    {
                        myLogs.writeWorkstationTrace("PV WS : CANNOT BEGIN RECEIVE | " + DateTime.Now.ToString("HH:mm:ss.fff"));
                        if (myApp.WSSocketVerboseMessages)
                            Console.WriteLine("PV WS : CANNOT BEGIN RECEIVE" + PlatinumTools.getEntireExceptionMessage(ex));
                        restartSocket();
                    }
                }
                else
                    if (myApp.WSSocketVerboseMessages)
                    Console.WriteLine("PV WS : Abandonning receive callback...");
            }
            catch (Exception ex)
            {
                // This exception is called when the window is closed, the socket is closed essentialy
                myLogs.addLogEntry("PlatinumView crash handled (WSSocket) - " + PlatinumTools.getEntireExceptionMessage(ex), EventTypes.error);
            }
 
        }
        
        /// <summary>
        /// Starts the listening callback
        /// </summary>
        private void listenTheSocket()
        {
            StateObject myStateBis = new StateObject();
            EndPoint endpoint = TableTools.getEndPointFrom(myApp.settings.belvevexIP, myApp.settings.belvevexPort);
            // The whole receive buffer is requested. sendToWS uses the same limit for
            // outgoing packets.
            myStream.BeginReceiveFrom(myStateBis.buffer, 0, StateObject.BufferSize, SocketFlags.None, ref endpoint, myReceiveCallback, myStateBis);
        }
         
        /// <summary>
        /// The main thread that handles WS sending
        /// </summary>
        /// <param name="e"></param>
        private void socketReceive(DoWorkEventArgs e)
        {
            mySendThreadID = "WS socket (Write) thread ID : " + Thread.CurrentThread.ManagedThreadId;
            LinkedList<byte[]> myMessageQueue;
 
            // Send unsent messages
            while (true)
            {
                try
                {
                    // The queue is copied and emptied under the lock, and sending happens outside
                    // it, so SendToWS callers never block on a slow SendTo.
                    lock (messageSentLock)
                    {
                        myMessageQueue = new LinkedList<byte[]>(messagesToSend);
                        messagesToSend.Clear();
                    }
                    foreach (byte[] message in myMessageQueue)
                    {
                        // Zero-length messages are dropped without being sent.
                        if (message.Length > 0)
                            sendToWS(message);
                    }
                    // The loop sleeps until SendToWS signals. Messages queued between the copy and
                    // this wait are still sent, because the event stays set until WaitOne.
                    askedToSend.WaitOne();
                    askedToSend.Reset();
                }
                catch (Exception ex)
                {
                    if (myApp.WSSocketVerboseMessages)
                        Console.WriteLine("Unknown WS error - " + PlatinumTools.getEntireExceptionMessage(ex));
                    // After an error the loop keeps running and waits for the next signal. The
                    // thread itself never ends.
                    restartSocket();
                }
            }
        }
 
        /// <summary>
        /// Handler to inform thread exited
        /// </summary>
        /// <param name="e"></param>
        private void socketReceiveEnded(RunWorkerCompletedEventArgs e)
        {
            if (myApp.WSSocketVerboseMessages)
                Console.WriteLine("WS Socket receive thread ended");
            restartSocket();
        }
 
        /// <summary>
        /// Directly sends a packet to controller (TO BE TESTED ONLY)
        /// </summary>
        public void TESTS_sendPacket(byte[] msg)
        {
            sendToWS(msg);
        }
 
        /// <summary>
        /// Method invoked by background worker to send WS data
        /// </summary>
        /// <param name="msg"></param>
        private void sendToWS(byte[] msg)
        {
            if (connexionEstablished)
            {
                try
                {
                    // Outgoing packets larger than the receive buffer size are logged and dropped
                    // rather than sent.
                    if (msg.Count() > StateObject.BufferSize)
                    {
                        myLogs.addLogEntry("WS - Unable to send " + TableTools.toString(msg, msg.Count())+ " - Packet exceeds the maximum allowed size!", EventTypes.error);
                        myLogs.writeWorkstationTrace("WS : SIZE EXCEEDED, IGNORING | " + DateTime.Now.ToString("HH:mm:ss.fff") + " | " + TableTools.toString(msg, msg.Count()));
                        return;
                    }
                    // Socket Sending, needed for multicast purpose
                    int result = myStream.SendTo(msg, 0, msg.Length, SocketFlags.None, originalWSEndpoint);
                    // Only recorded after SendTo returns. A failed send leaves the previous value
                    // in place.
                    myLastSentMessage = msg;
                    myLogs.writeWorkstationTrace("WS received  | " + DateTime.Now.ToString("HH:mm:ss.fff") + " | " + TableTools.toString(msg, result));
                }
                catch (Exception) { 
                    if (msg != null)
                        myLogs.writeWorkstationTrace("WS : CANNOT SEND | " + DateTime.Now.ToString("HH:mm:ss.fff") + " | " + TableTools.toString(msg, msg.Count()));
                    else
                        myLogs.writeWorkstationTrace("WS : CANNOT SEND | " + DateTime.Now.ToString("HH:mm:ss.fff"));
                    if (myApp.WSSocketVerboseMessages)
                        Console.WriteLine("WS : CANNOT SEND");
                    // Any send failure restarts the whole connection.
                    restartSocket(); 
                }
            }
            // Directly send to distant console (because this is a BELVEVEX reply)
            else
                if (Convert.ToUInt16(myApp.settings.multiconsoleMode) != 0 && OtherConsoleManager.Instance.OtherConsoleCommunicationsEstablished == 3)
                    distantConsole.answerToBELVEVEX(msg);
        }
        
        /// <summary>
        /// Technical method that allows to communicate with a distant PV and not a real BELVEVEX
        /// </summary>
        /// <param name="data"></param>
        public void processBruteData(byte[] data)
        {
            decryptEntirePacket(data);
        }
 
        /// <summary>
        /// Technical method that allows a BELVEVEX to communicate with this one or a distant PV
        /// </summary>
        /// <param name="data"></param>
        public void sendBruteBELVEVEXData(byte[] data)
        {
            SendToWS(data);
        }
 
        /// <summary>
        /// Allows to decrypt a whole given packet
        /// </summary>
        /// <param name="original"></param>
        private void decryptEntirePacket(byte[] original)
        {
            bool seekedAnswerReceived;
            // Specific PV comportment if an answer is required by another request
            lock (waitedAnswer)
            {
                // The match is checked before dispatch, under the same lock that waitingFor and
                // answerIsReceived use.
                seekedAnswerReceived = RennotoProtocolImplementation.isNeededPacketReceived(waitingForAnswer, original);
            }
 
            // Redirection - Must be directed to PlatinumView
            if (Convert.ToUInt16(myApp.settings.multiconsoleMode) != 0 && myInterface != null && !myInterface.isTableActive() && connexionEstablished)
            {
                LinkedList<byte> decryptedPacket = RennotoProtocolImplementation.getOriginalBytes(original);
                if (NewPacketReceivedEvent != null)
                    NewPacketReceivedEvent(this, new ObjectEventArgs<LinkedList<byte>>(decryptedPacket));
            }
            // Normal - Must be directly handled by this PV
            else if ((myInterface != null && myInterface.isTableActive() && connexionEstablished) 
                // Transmit - Transmit the packet back to the distant console (if needed)
                || ( Convert.ToUInt16(myApp.settings.multiconsoleMode) != 0 && myInterface != null && myInterface.isTableActive() && !connexionEstablished && OtherConsoleManager.Instance.OtherConsoleCommunicationsEstablished == 3))
            {
                LinkedList<byte> decryptedPacket = RennotoProtocolImplementation.getOriginalBytes(original);
                // Raising an event that a new packet has been received and return the original decoded packet
                if (NewPacketReceivedEvent != null)
                    NewPacketReceivedEvent(this, new ObjectEventArgs<LinkedList<byte>>(decryptedPacket));
 
                // To do after event, because we need the data to presets some parameters !
                if (seekedAnswerReceived)
                    answerIsReceived();
            }
        }
        
        /// <summary>
        /// Method that allows to comeback online when a message has been received
        /// </summary>
        private void answerIsReceived()
        {
            lock (waitedAnswer)
            {
                // Clearing the awaited set makes later packets stop matching until waitingFor is
                // called again.
                waitingForAnswer = null;
            }
            // Raising an event that the awaited answer has been received
            if (AnswerReceived != null)
                AnswerReceived(this, new EventArgs());
        }
 
        /// <summary>
        /// Method that allows to decrypt a packet and eventually redecrypt again (if needed)
        /// </summary>
        /// <param name="original"></param>
        /// <param name="totalSize"></param>
        private void decrypt(byte[] original, int totalSize)
        {
            try
            {
                // Clamping to the buffer length keeps a reported size larger than the buffer from
                // reading past its end; parsing stops at the first byte not received.
                int available = Math.Min(totalSize, original.Length);
                int orgPos = 0;
                while (original.Count() > 0 && orgPos < available)
                {
                    int remaining = available - orgPos;
                    // Doesn't forget +3 (header, type and cs)
                    int thisPacketSize = remaining < 3 ? 3 : original[orgPos + 2] + 3;
                    // A truncated tail is not parsed: an acknowledgement built from (1, 1) is
                    // queued back and any bytes after this point in the datagram are dropped.
                    if (remaining < thisPacketSize)
                    {
                        myLogs.addLogEntry("WSSocket : A shorter packet than theorical data size was received and ignored", EventTypes.error);
                        SendToWS(RennotoProtocolImplementation.getAcknowledgementPacket(1, 1));
                        break;
                    }
                    // Get the current packet only
                    byte[] thisPacket = new byte[512];
                    // The largest size byte, 255, gives 258 bytes, which fits in the 512-byte
                    // copy. Bytes past thisPacketSize stay zero.
                    Array.Copy(original, orgPos, thisPacket, 0, thisPacketSize);
                    orgPos += thisPacketSize;
                    // Decrypt this packet, then continue with the next one, if it exists
                    decryptEntirePacket(thisPacket);
                }
            }
            catch (Exception ex)
            {
                // Any parsing failure also clears the awaited answer, so a caller waiting on
                // AnswerReceived is released instead of hanging on a datagram that could not be
                // split.
                myLogs.addLogEntry("TableService is unable to decrypt WS packet : " + TableTools.toString(original, totalSize) + " - " + PlatinumTools.getEntireExceptionMessage(ex), EventTypes.error);
 
                // Needed because perhaps there was the good message but with a bad thing, so perhaps the WS as a good message
                answerIsReceived();
            }
        }
        
        /// <summary>
        /// Handles a watchdog event on witdh WS connexion could be considered lost
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void watchdogEnded(object sender, EventArgs e)
        {
            myLogs.addLogEntry("Distant WS watchdog - Socket connexion lost, closing threads...", EventTypes.error);
            if (myApp.WSSocketVerboseMessages)
                Console.WriteLine("WS Watchdog ended");
            // The WS has been disconnected, we wait for packets sent by BELVEVEX (watchdog) to know if the BELVEVEX is ONLINE or ERROR mode
            restartSocket();
        }
 
        /// <summary>
        /// Allows to set a response
        /// </summary>
        /// <param name="required"></param>
        public void waitingFor(HashSet<RequiredAnswer> required)
        {
            lock (waitedAnswer)
            {
                // The set is copied, so later changes to the caller's set do not affect matching.
                waitingForAnswer = new HashSet<RequiredAnswer>(required);
            }
 
        }
 
        /// <summary>
        /// Event that allows to handle any new packet
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public delegate void NewPacketReceivedEventHandler(object sender, ObjectEventArgs<LinkedList<byte>> e);
 
        /// <summary>
        /// Event that allows to handle any loss in distant console connection
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public delegate void DistantConsoleCommunicationErrorHandler(object sender, EventArgs e);
 
        /// <summary>
        /// Event that allows to forward the controller's answer
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public delegate void AnswerReceivedHandler(object sender, EventArgs e);
 
        /// <summary>
        /// Event that allows to controller has been disconnected
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public delegate void AllThreadsEndedHandler(object sender, BoolEventArgs e);
 
        /// <summary>
        /// Event that allows to forward establishment of WS communication
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public delegate void HardwareCommunicationEstablishedHandler(object sender, BoolEventArgs e);
    }
}
