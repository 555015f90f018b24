/*
 * Keeps a UDP link to the table mover through one lazily created instance. It binds a local
 * socket, listens asynchronously for datagrams, splits them into protocol packets and raises one
 * event per packet type, while a background loop sends queued packets or, when idle, the latest
 * joystick state. connect runs moverConnect on a worker. Until the first datagram arrives, the
 * ping timer makes the loop send an axis-positions query once per second, and the first reply
 * marks the link established. A one-shot watchdog is re-armed on every datagram and re-sends a
 * subscription packet up to three times before closing. Closing stops the loop; threadsEnded then
 * closes the socket, clears the queues and either schedules a retry (first start) or raises
 * AllThreadsEnded.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.ComponentModel;
using System.Threading;
using System.Net;
using System.Timers;

namespace PlatinumView
{
    public class SocketConnectionAsync
    {
          /// <summary>
          /// Static auto-reset event that sendImmediatly sets to wake the sending loop before its
          /// socketWriteFreq wait runs out.
          /// </summary>
          private static AutoResetEvent askedToSend = new AutoResetEvent(false);
          /// <summary>
          /// Guards only the creation of the single instance in Instance.
          /// </summary>
          private static object locker = new object();
          /// <summary>
          /// Guards messagesToSend; taken by sendImmediatly, by the sending loop while it drains
          /// the queue, and by resetSocketVariables.
          /// </summary>
          private static object messageSentLock = new object();

          /// <summary>
          /// Guards substituteJOGMovement and the updates to nbJoysticksReleasedSendings made
          /// inside the sending loop.
          /// </summary>
          private static object queueLock = new object();
          /// <summary>
          /// Guards waitingForTypeAnswers between waitingForType (caller thread) and
          /// decryptEntirePacket (receive thread).
          /// </summary>
          private static object waitedAnswer = new object();

          /// <summary>
          /// Most events below are raised synchronously from decryptEntirePacket, so handlers run
          /// on the thread that completes the asynchronous receive. The exceptions are
          /// JoysticksReleased (sending loop), TableIsBusyPopup (retry timer),
          /// WatchdogProcedureStarted and AllThreadsEnded.
          /// </summary>
          public delegate void AckReceivedHandler(object sender, EventArgs e);
        public event AckReceivedHandler AckReceivedEvent;
        public delegate void NackReceivedHandler(object sender, EventArgs e);
        public event NackReceivedHandler NackReceivedEvent;
        public delegate void ServerIsBusyHandler(object sender, EventArgs e);
        public event ServerIsBusyHandler ServerIsBusy;
        public delegate void TableIsBusyPopupHandler(object sender, EventArgs e);
        public event TableIsBusyPopupHandler TableIsBusyPopup;
        public delegate void GetPositionsReceivedHandler(object sender, HashSetArgs<Data> e);
          public event GetPositionsReceivedHandler GetPositionsReceivedEvent;
          public delegate void TableStateReceivedEventHandler(object sender, ObjectEventArgs<LinkedList<byte>> e);
        public event TableStateReceivedEventHandler TableStateReceivedEvent;
        public delegate void TableEncoderValuesReceivedHandler(object sender, HashSetArgs<Data> e);
        public event TableEncoderValuesReceivedHandler TableEncoderValuesReceived;
        public delegate void PlatinumStatusReceivedEventHandler(object sender, HashSetArgs<Data> e);
        public event PlatinumStatusReceivedEventHandler PlatinumStatusReceivedEvent;
        /// <summary>
        /// getAnswer is true when the data came as packet 29 and false for packet 28, which is also
        /// acknowledged.
        /// </summary>
        public delegate void DetectorInformationReceivedEventHandler(object sender, HashSetArgs<Data> e, bool getAnswer);
        public event DetectorInformationReceivedEventHandler DetectorInformationReceivedEvent;
        public delegate void TableManualCommandsEventHandler(object sender, HashSetArgs<Data> e);
        public event TableManualCommandsEventHandler TableManualCommandsEvent;
        public delegate void GetCollimatorPositionsReceivedHandler(object sender, HashSetArgs<Data> e);
        public event GetCollimatorPositionsReceivedHandler GetCollimatorPositionsReceivedEvent;
        public delegate void GetPositionCalibrationParametersReceivedHandler(object sender, HashSetArgs<Data> e);
        public event GetPositionCalibrationParametersReceivedHandler GetPositionCalibrationParametersReceived;
        public delegate void GetRampsSpeedsCalibrationParametersReceivedHandler(object sender, HashSetArgs<Data> e);
        public event GetRampsSpeedsCalibrationParametersReceivedHandler GetRampsSpeedsCalibrationParametersReceived;
        public delegate void GetConsoleInformationReceivedHandler(object sender, HashSetArgs<BytesData> e);
        public event GetConsoleInformationReceivedHandler GetConsoleInformationReceived;
        /// <summary>
        /// getAnswer is true for packet 10 and false for packet 9; only packet 9 is acknowledged.
        /// </summary>
        public delegate void ImageFlipChangedHandler(object sender, HashSetArgs<Data> e, bool getAnswer);
        public event ImageFlipChangedHandler ImageFlipChanged;
        public delegate void ErrorEventHandler(object sender, IntEventArgs e);
        public event ErrorEventHandler ErrorEvent;
        public delegate void ErrorTranslationEventHandler(object sender, ObjectEventArgs<HashSet<StringData>> e);
        public event ErrorTranslationEventHandler ErrorTranslationEvent;
        public delegate void WarningTranslationEventHandler(object sender, ObjectEventArgs<HashSet<StringData>> e);
        public event WarningTranslationEventHandler WarningTranslationEvent;
        /// <summary>
        /// packetType is the code of the packet the bytes came from, 62 or 63.
        /// </summary>
        public delegate void KEBTranslationEventHandler(object sender, ObjectEventArgs<LinkedList<byte>> e, ushort packetType);
        public event KEBTranslationEventHandler KEBTranslationEvent;
        public delegate void WarningEventHandler(object sender, IntEventArgs e);
        public event WarningEventHandler WarningEvent;
        public delegate void PositionReachedEventHandler(object sender, EventArgs e);
        public event PositionReachedEventHandler PositionReachedEvent;
        public delegate void AnswerReceivedHandler(object sender, EventArgs e);
        public event AnswerReceivedHandler AnswerReceived;
        public delegate void DeviceInfoReceivedHandler(object sender, HashSetArgs<StringData> e);
        public event DeviceInfoReceivedHandler DeviceInfoReceived;
        /// <summary>
        /// getAnswer is true for packet 25 and false for packet 27; only packet 27 is acknowledged.
        /// </summary>
        public delegate void SFDInformationReceivedEventHandler(object sender, HashSetArgs<Data> e,bool getAnswer);
        public event SFDInformationReceivedEventHandler SFDInformationReceivedEvent;
        public delegate void PlanInformationReceivedEventHandler(object sender, HashSetArgs<Data> e);
        public event PlanInformationReceivedEventHandler PlanInformationReceivedEvent;
        /// <summary>
        /// The BoolEventArgs carries the error flag the close was requested with (endsWithErrors),
        /// or true when the sending loop ended with an exception.
        /// </summary>
        public delegate void AllThreadsEndedHandler(object sender, BoolEventArgs e);
        public event AllThreadsEndedHandler AllThreadsEnded;
        /// <summary>
        /// Raised with true each time the watchdog re-sends a subscription, and with false on the
        /// first datagram received afterwards.
        /// </summary>
        public delegate void WatchdogProcedureStartedHandler(object sender, BoolEventArgs e);
        public event WatchdogProcedureStartedHandler WatchdogProcedureStarted;
        public delegate void APRCancelledEventHandler(object sender, EventArgs e);
        public event APRCancelledEventHandler APRCancelledEvent;
        public delegate void APRLoadedEventHandler(object sender, EventArgs e);
        public event APRLoadedEventHandler APRLoadedEvent;
        public delegate void TomosFileCreatedHandler(object sender, EventArgs e);
        public event TomosFileCreatedHandler TomosFileCreated;
        public delegate void JoysticksReleasedHandler(object sender, EventArgs e);
        public event JoysticksReleasedHandler JoysticksReleased;

        /// <summary>
        /// Static, raised in moverConnect with the local endpoint just before the socket is bound
        /// to it.
        /// </summary>
        public static event LocalEndpointBindingHandler LocalEndpointBinding;

        public delegate void LocalEndpointBindingHandler(object sender, ObjectEventArgs<IPEndPoint> e);

        /// <summary>
        /// Static, raised in trySend before every SendTo with the destination endpoint.
        /// </summary>
        public static event SendingEndpointHandler SendingEndpoint;

        public delegate void SendingEndpointHandler(object sender, ObjectEventArgs<EndPoint> e);

        private delegate void Refresh();

        /// <summary>
        /// UDP socket, created anew by each moverConnect; null until the first connection attempt
        /// runs.
        /// </summary>
        private Socket myStream;

        /// <summary>
        /// Set by closeSocket to make the sending loop exit; the loop clears it when it starts.
        /// </summary>
        private bool RWStopPlease;

        /// <summary>
        /// While true, ReceiveCallback does not post a new receive, so the receive chain ends;
        /// threadsEnded clears it after closing the socket.
        /// </summary>
        private bool closingSocket;

        /// <summary>
        /// Backing field of tryingToOpen; true while an open or close is in progress, which makes
        /// connect, closeSocket and tryAgain refuse to start another.
        /// </summary>
        private bool _tryingToOpen;

        /// <summary>
        /// Latest joystick state given to changeJogValues; the sending loop re-sends it whenever a
        /// round has nothing else sent.
        /// </summary>
        private JogsStructure substituteJOGMovement = new JogsStructure();

        private AsyncCallback myReceiveCallback;

        /// <summary>
        /// Number of "mover busy" answers received for the current last packet; retryLastPacket
        /// stops resending once it reaches 4.
        /// </summary>
        private ushort nbRetryBusy;

        /// <summary>
        /// While true, a received packet that matches an awaited type does not raise
        /// AnswerReceived, so a pending busy retry is not taken as answered.
        /// </summary>
        private bool hideAnswerReceived;

        /// <summary>
        /// Packet codes whose arrival counts as the answer a caller waits for; replaced as a whole
        /// by waitingForType, null means none.
        /// </summary>
        private HashSet<int> waitingForTypeAnswers;

        /// <summary>
        /// Number of consecutive rounds in which a released joystick state was sent; above 2 the
        /// loop sends myEmptyJogCommand instead.
        /// </summary>
        private ushort nbJoysticksReleasedSendings;

        private Logs myLogs = Logs.Instance;

        /// <summary>
        /// One-shot 5 s timer that drives reconnection attempts while firstSoftwareStart is true.
        /// </summary>
        private PlatinumTimer myTryAgainTimer;

        public bool tableIsSleeping;

        /// <summary>
        /// null before the first connect, false while connecting or closed, true once a datagram
        /// has been received. Packets are only queued and sent while it is true.
        /// </summary>
        private bool? connexionEstablished = null;

        /// <summary>
        /// Set each second by the ping timer; the sending loop consumes it to send one ping per
        /// second during the connecting phase.
        /// </summary>
        private bool hasToPing = true;

        /// <summary>
        /// Set when changeJogValues queues a jog packet, so the next round that sends something
        /// checks whether the joysticks are now released.
        /// </summary>
        private bool analyzeJoysticksContents;

        private string myReceiveThreadID = "";

        private string mySendThreadID = "";

        /// <summary>
        /// Destination of every send and the address incoming datagrams are compared against;
        /// rebuilt when the mover IP or port setting changes.
        /// </summary>
        private System.Net.EndPoint originalTableEndpoint;

        /// <summary>
        /// Error flag remembered from closeSocket and passed on to AllThreadsEnded.
        /// </summary>
        private bool endsWithErrors;

        /// <summary>
        /// Start of a packet that was cut across datagrams; completed with the first nbMissingBytes
        /// bytes of the next datagram.
        /// </summary>
        private LinkedList<byte> toTreatPacket = new LinkedList<byte>();

        /// <summary>
        /// Runs only during the connecting phase; the sending loop and the receive callback use its
        /// Enabled state to tell that phase apart. The constructor replaces this instance.
        /// </summary>
        private PlatinumTimer myPingTimer = new PlatinumTimer();

        /// <summary>
        /// One-shot timer re-armed on each datagram; its expiry means nothing was received for
        /// TableRefresh + 500 ms.
        /// </summary>
        private PlatinumTimer myWatchdogTimer = new PlatinumTimer();

        /// <summary>
        /// True while the sending loop's worker runs; closeSocket uses it to decide between ending
        /// immediately and asking the loop to stop.
        /// </summary>
        private bool RWRunning;

        /// <summary>
        /// True until a first datagram arrives or a close is requested; while true, connection
        /// failures lead to retries instead of a closed notification.
        /// </summary>
        private bool firstSoftwareStart = true;

        private App myApp = ((App)(System.Windows.Application.Current));

        /// <summary>
        /// Outgoing packets queued by sendImmediatly; the sending loop takes the whole list each
        /// round.
        /// </summary>
        private LinkedList<MoverPacketType> messagesToSend = new LinkedList<MoverPacketType>();

        /// <summary>
        /// Last sent packet flagged needsToBeDelivered; it is resent on a "mover busy" answer and
        /// cleared by answerIsReceived.
        /// </summary>
        private byte[] myLastSentMessage;

        /// <summary>
        /// Consecutive watchdog expiries without any datagram; reset to 0 on each datagram, on
        /// close and after the third retry.
        /// </summary>
        private ushort nbWatchdogRetries;

        /// <summary>
        /// Cleared by the 60 s timer started on the first connect; after that tryAgain stops
        /// retrying and reports the socket closed.
        /// </summary>
        private bool hasToTryAgain = true;

        /// <summary>
        /// How many bytes are still missing from the packet in toTreatPacket; 0 means no partial
        /// packet is pending.
        /// </summary>
        private int nbMissingBytes;

        private bool watchdogProcedureStarted;

        /// <summary>
        /// Worker that runs socketReceive, which is the sending loop, with socketReceiveEnded and
        /// socketReceiveFailed as its completion and start-failure handlers.
        /// </summary>
        private BackgroundWorkerTimerChecked mySocketReader;

        private TableService myInterface = TableService.Instance;

        /// <summary>
        /// Filled in connect from the table service; sent in place of the joystick state once a
        /// released state has been repeated more than twice.
        /// </summary>
        private byte[] myEmptyJogCommand;

        /// <summary>
        /// Wraps _tryingToOpen so that a log entry is written only when the value actually changes.
        /// </summary>
        bool tryingToOpen
        {
            get { return _tryingToOpen; }
            set
            {
                if (_tryingToOpen != value)
                {
                    _tryingToOpen = value;
                    myLogs.addLogEntry("mover socket operation in progress = " + value, 6);
                }
            }
        }

          /// <summary>
          /// Private so that instances only come from Instance. It builds the sending-loop worker
          /// and three timers: a one-shot watchdog of TableRefresh + 500 ms (a TableRefresh of 200
          /// gives 700 ms), a repeating 1 s ping, and a one-shot 5 s retry. It also computes the
          /// table endpoint and subscribes to settings changes.
          /// </summary>
          private SocketConnectionAsync()
        {
            //write thread
            myReceiveCallback = new AsyncCallback(ReceiveCallback);
            mySocketReader = new BackgroundWorkerTimerChecked(5000, socketReceive, socketReceiveEnded, socketReceiveFailed);

            //socket config
            myApp.SettingsChanged += new App.SettingsChangedHandler(widgetsDependance_Settings);

            //WATCHDOG TIMER
            myWatchdogTimer = new PlatinumTimer();
            myWatchdogTimer.Interval = Convert.ToUInt16(myApp.settings.TableRefresh) + 500; ;
            myWatchdogTimer.AutoReset = false;
            myWatchdogTimer.Elapsed += new ElapsedEventHandler(watchdogEnded);
            //PING TIMER
            myPingTimer = new PlatinumTimer();
            myPingTimer.Interval = 1000;
            myPingTimer.AutoReset = true;
            myPingTimer.Elapsed += new ElapsedEventHandler(pingPlease);
            //TRYAGAIN TIMER
            myTryAgainTimer = new PlatinumTimer();
            myTryAgainTimer.Interval = 5000;
            myTryAgainTimer.AutoReset = false;
            myTryAgainTimer.Elapsed += new ElapsedEventHandler(tryAgain);          
            //variables
            firstSoftwareStart = true;
            originalTableEndpoint = TableTools.getEndPointFrom(myApp.settings.moverIP, myApp.settings.port);

        }

        /// <summary>
        /// Called on settings changes. When the watchdog is running it is stopped, given the new
        /// interval and started again, so the new interval counts from now. A new endpoint is built
        /// only if the IP or port differs from the old settings. The local bind address is read
        /// again on the next moverConnect only.
        /// </summary>
        private void widgetsDependance_Settings(object sender, EventArgs e)
        {
            if(myWatchdogTimer != null)
            {
                if (myWatchdogTimer.Enabled)
                {
                    myWatchdogTimer.Stop();
                    myWatchdogTimer.Interval = Convert.ToUInt16(myApp.settings.TableRefresh) + 500;
                    myWatchdogTimer.Start();
                }
                else
                {
                    myWatchdogTimer.Interval = Convert.ToUInt16(myApp.settings.TableRefresh) + 500;
                }
            }

            if (myApp.settings.moverIP != myApp.oldSettings.moverIP || myApp.settings.port != myApp.oldSettings.port)
            {
                originalTableEndpoint = TableTools.getEndPointFrom(myApp.settings.moverIP, myApp.settings.port);
            }
        }

        /// <summary>
        /// Stores the table service and its empty jog packet, then starts moverConnect on a worker
        /// unless an open or close is already in progress, in which case it only tells the service
        /// again that opening is under way. On the first start it also arms a 60 s one-shot timer
        /// that ends the retry window by clearing hasToTryAgain.
        /// </summary>
        public void connect(TableService interfc)
        {
            myInterface = interfc;
            myEmptyJogCommand = myInterface.getEmptyMoveJogPacket();

            if (!tryingToOpen)
            {
                myLogs.addLogEntry("Running socket open thread", 6);
                tryingToOpen = true;
                myInterface.socketConnexionOpening();

                //reset old values
                if (connexionEstablished == null)
                {
                    connexionEstablished = false;
                }

                //first try, should always end ok, or the app should crash
                if (firstSoftwareStart)
                {
                    myLogs.addLogEntry("Running first mover communications timer", 6);

                    PlatinumTimer toStop = new PlatinumTimer();
                    toStop.Interval = 60000;
                    toStop.AutoReset = false;
                    toStop.Elapsed += new ElapsedEventHandler(stopRetries);
                    toStop.Start();
                }

                // If the worker cannot start, there is no sending loop to stop, so the failure
                // handler marks the socket as closing and finishes the shutdown directly through
                // threadsEnded, which may schedule a retry.
                using (BackgroundWorkerTimerChecked mySocketOpener = new BackgroundWorkerTimerChecked(5000,moverConnect, moverConnectEnded, (object o) =>
                {
                    myLogs.addLogEntry("Unable to create moverConnect thread", 1);
                    //no socket yet, don't stop/close. The "firstSoftwareStart" timer will retry and close
                    closingSocket = true;
                    threadsEnded();
                }))
                {
                    mySocketOpener.start();
                }
            }
            else
            {
                if (myApp.PlatinumViewSocketVerboseMessages)
                {
                    Console.WriteLine("socket is opening...");
                }
                myLogs.addLogEntry("Won't open mover socket (trying to open)", 6);
                myInterface.socketConnexionOpening();
            }
        }

        private void stopRetries(object sender, EventArgs e)
        {
            hasToTryAgain = false;
        }

        /// <summary>
        /// The joystick state is always stored, even when disconnected, so the sending loop picks
        /// it up once connected. A packet is queued right away only when connected and the state
        /// has bytes; analyzeJoysticksContents then asks the loop to check for a release after
        /// sending.
        /// </summary>
        public void changeJogValues(JogsStructure jogs)
        {
            lock (queueLock)
            {
                substituteJOGMovement = jogs;
            }
            if (Convert.ToBoolean(connexionEstablished) && myStream != null && jogs.jogsWithButtons.Length > 0)
            {
                try
                {
                    analyzeJoysticksContents = true;
                    MoverPacketType packet = new MoverPacketType(jogs.jogsWithButtons, false);

                    sendImmediatly(packet);
                }
                catch (Exception ffs)
                {
                    myLogs.addLogEntry("Unable to change jog values - " + PlatinumTools.getEntireExceptionMessage(ffs), 1);
                }
            }
        }

        /// <summary>
        /// Reads the released flag of the latest stored joystick state under queueLock.
        /// </summary>
        public bool areJoysticksReleased()
        {
            lock (queueLock)
            {
                return substituteJOGMovement.isReleased;
            }
        }

        /// <summary>
        /// Closes only an established connection that is not already opening or closing; during the
        /// connecting phase, failures are left to the retry logic and this call does nothing but
        /// optionally print.
        /// </summary>
        private void internalClose()
        {
            if (!tryingToOpen && connexionEstablished != null && Convert.ToBoolean(connexionEstablished))
            {
                closeSocket(true);
            }
            else
            {
                if (myApp.PlatinumViewSocketVerboseMessages)
                {
                    Console.WriteLine("closing/opening?!...");
                }
            }
        }

          /// <summary>
          /// Ignored while an open or close is already in progress. Otherwise it stops new receives
          /// (closingSocket), blocks reentry (tryingToOpen) and clears firstSoftwareStart so that
          /// threadsEnded reports a close instead of retrying. If the sending loop is running, it
          /// is only asked to stop; its completion handler then calls threadsEnded.
          /// </summary>
          public void closeSocket(bool inError)
          {
              if (!tryingToOpen)
              {
                  closingSocket = true;
                  tryingToOpen = true;
                  firstSoftwareStart = false;
                  myInterface.socketConnexionOpening();
                  
                  endsWithErrors = inError;
                  if (!RWRunning)
                  {
                      if (myApp.PlatinumViewSocketVerboseMessages)
                      {
                          Console.WriteLine("threads stopped.");
                      }
                      threadsEnded();
                  }
                  else
                  {
                      if (myApp.PlatinumViewSocketVerboseMessages)
                      {
                          Console.WriteLine("stopping running thread...");
                      }
                      RWStopPlease = true;
                  }
              }
          }

          /// <summary>
          /// Final step of every shutdown path. It closes the socket and calls
          /// TableTools.waitForSocketReleased with the local bind address and port, then clears the
          /// connection state and queues. Close errors are logged and do not stop the remaining
          /// steps.
          /// </summary>
          private void threadsEnded()
        {
            //close socket
            try
            {
                if (myStream != null)
                {
                    myStream.Close();
                    TableTools.waitForSocketReleased(myApp.settings.LocalBindIP, myApp.settings.LocalMoverPort);
                }
            }
            catch(Exception ffs)
            {
                if (myApp.PlatinumViewSocketVerboseMessages)
                {
                    Console.WriteLine("unable to close the socket...");
                }
                myLogs.addLogEntry("Table service is unable to end socket threads - " + ffs.Message, 1);
            }
            closingSocket = false;

            resetSocketVariables();
            
            // During the first start, a failed or closed connection schedules a new attempt in 5
            // s; tryingToOpen is cleared first so tryAgain is allowed to run. Otherwise the close
            // is reported through sendSocketClosed.
            if (!myTryAgainTimer.Enabled && firstSoftwareStart)
            {
                if (myApp.PlatinumViewSocketVerboseMessages)
                {
                    Console.WriteLine("retrying connection...");
                }
                tryingToOpen = false;
                myTryAgainTimer.Start();
            }
            else
            {
                myLogs.addLogEntry("Socket threads ended - closing the socket", 6);
                sendSocketClosed(endsWithErrors);
            }
        }

        /// <summary>
        /// Runs on a worker. It creates a fresh UDP socket, binds it to the configured local
        /// endpoint, posts the first asynchronous receive, starts the ping timer that marks the
        /// connecting phase, and starts the sending loop. An exception, for example from Bind, ends
        /// the worker and reaches moverConnectEnded as e.Error.
        /// </summary>
        private void moverConnect(DoWorkEventArgs e)
        {
            myLogs.addLogEntry("Running moverConnect thread...", 6);
            if (myApp.PlatinumViewSocketVerboseMessages)
            {
                Console.WriteLine("myStream.connect()...");
            }

            // UDP has no handshake, so "connected" here only means that the table has answered
            // with a datagram.
            myStream = new System.Net.Sockets.Socket(System.Net.Sockets.AddressFamily.InterNetwork, System.Net.Sockets.SocketType.Dgram, System.Net.Sockets.ProtocolType.Udp);
            // These timeouts bound the synchronous SendTo in trySend; receiving is asynchronous
            // through BeginReceiveFrom.
            myStream.SendTimeout = 1000;
            myStream.ReceiveTimeout = 1000;

            var localip = new IPEndPoint(IPAddress.Parse(myApp.settings.LocalBindIP), Convert.ToInt32(myApp.settings.LocalMoverPort));
            if (LocalEndpointBinding != null)
            {
                LocalEndpointBinding(this, new ObjectEventArgs<IPEndPoint>(localip));
            }
            myStream.Bind(localip);

            try
            {
                listenTheSocket();
            }
            catch (Exception ffs)
            {
                throw new Exception("Table Socket is unable to read or decrypt data! - " + PlatinumTools.getEntireExceptionMessage(ffs));
            }

            // While this timer is enabled, the sending loop pings instead of draining the queue,
            // and the first datagram received switches both off.
            if (!myPingTimer.Enabled)
            {
                myPingTimer.Start();
            }

            // A sending loop left running from an earlier attempt is reused instead of starting a
            // second one.
            if (mySocketReader != null && !mySocketReader.isBusy())
            {
                mySocketReader.start();
            }
            else
            {
                myLogs.addLogEntry("Mover write thread is already running", 6);
                Console.WriteLine("mySocketReader is busy!");

            }
        }

        /// <summary>
        /// The sending loop could not start; handled like a failed connect, with threadsEnded
        /// deciding between a retry and a close.
        /// </summary>
        private void socketReceiveFailed(object o)
        {
            myLogs.addLogEntry("Failed to start mySocketReader thread", 1);
            //no socket yet, don't stop/close. The "firstSoftwareStart" timer will retry and close
            closingSocket = true;
            threadsEnded();
        }

        /// <summary>
        /// Only failures need handling here; on success the sending loop and the receive callback
        /// take over.
        /// </summary>
        private void moverConnectEnded(RunWorkerCompletedEventArgs e)
        {
            if(e.Error != null)
            {
                myLogs.addLogEntry("Failed to open socket - " + e.Error.Message, 1);
                //no socket yet, don't stop/close. The "firstSoftwareStart" timer will retry and close
                closingSocket = true;
                threadsEnded();
            }
        }

        private void pingPlease(object sender, EventArgs e)
        {
            hasToPing = true;
        }

        /// <summary>
        /// Runs 5 s after a failed first-start attempt. It retries only while the first start is
        /// still on, the table service reports the table active, the 60 s window is open and no
        /// open or close is in progress. If the window has closed, it ends the first start and
        /// reports the socket closed; if the table is inactive, it only reports the socket closed.
        /// </summary>
        private void tryAgain(object sender, EventArgs e)
        {
            if (firstSoftwareStart && myInterface.isTableActive())
            {
                if (hasToTryAgain)
                {
                    if (!tryingToOpen)
                    {
                        tryingToOpen = true;
                        myLogs.addLogEntry("Connot establish socket connexion - Retrying (first start)", 1);

                        using(BackgroundWorkerTimerChecked mySocketOpener = new BackgroundWorkerTimerChecked(5000, moverConnect, moverConnectEnded, (object o) =>
                        {
                            myLogs.addLogEntry("Unable to create moverConnect retry", 1);
                            //no socket yet, don't stop/close. The "firstSoftwareStart" timer will retry and close
                            closingSocket = true;
                            threadsEnded();
                        }))
                        {
                            mySocketOpener.start();
                        }
                    }
                    else
                    {
                        myLogs.addLogEntry("Won't try again to open mover communications (operation in progress)", 6);
                    }
                }
                else
                {
                    myLogs.addLogEntry("Connot established socket connexion", 1);
                    firstSoftwareStart = false;
                    sendSocketClosed(endsWithErrors);
                }
            }
            else
            {
                myLogs.addLogEntry("Stopping mover connexion retry queries - Closing socket", 6);
                sendSocketClosed(endsWithErrors);
            }
        }

        /// <summary>
        /// Raises WatchdogProcedureStarted before storing the flag, so handlers still see the
        /// previous value in watchdogProcedureStarted.
        /// </summary>
        private void sendWatchdogState(bool started)
        {
            if (WatchdogProcedureStarted != null)
            {
                WatchdogProcedureStarted(this, new BoolEventArgs(started));
            }
            watchdogProcedureStarted = started;
        }

        /// <summary>
        /// Runs when no datagram came within the watchdog interval. The first three expiries re-arm
        /// the timer and re-send a subscription; the fourth closes the connection. With 700 ms: 700
        /// → retry 1, 1400 → retry 2, 2100 → retry 3, 2800 → close. The subscription goes through
        /// sendImmediatly, so it is only queued while connexionEstablished is true.
        /// </summary>
        private void watchdogEnded(object sender, ElapsedEventArgs e)
        {
            if(!watchdogProcedureStarted)
            {
                myLogs.addLogEntry("Table Service watchdog - Nothing received from " + myWatchdogTimer.Interval + "ms... sending subscription packet for the first time", 6);
            }
            if(nbWatchdogRetries >= 3)
            {
                nbWatchdogRetries = 0;
                // During the first start the loss is not logged, and internalClose does nothing
                // there anyway unless the connection is established.
                if (!firstSoftwareStart)
                {
                    myLogs.addLogEntry("Table Service watchdog - Socket connexion lost, closing threads...", 1);
                }
                internalClose();
            }
            else
            {
                // AutoReset is false, so the timer must be restarted by hand for the next expiry.
                if (!myWatchdogTimer.Enabled)
                {
                    myWatchdogTimer.Start();
                }
                nbWatchdogRetries++;
                sendWatchdogState(true);

                //need to re-subscribe, and be in the connection process otherwise a packet is never sent to the table
                MoverPacketType packet = new MoverPacketType(ProtocolImplementation.getSubscriptionPacket(true,Convert.ToUInt16(myApp.settings.TableRefresh)), false);
                sendImmediatly(packet);
            }
        }

        /// <summary>
        /// Returns the managed thread IDs last recorded by the receive callback and the sending
        /// loop, one per line.
        /// </summary>
        public string getThreadsID()
        {
            return myReceiveThreadID + Environment.NewLine + mySendThreadID;
        }

          /// <summary>
          /// Posts one asynchronous receive of up to 257 bytes into a new StateObject buffer.
          /// Remote is only a placeholder; EndReceiveFrom returns the real sender. Each callback
          /// posts the next receive, which keeps the chain going until closingSocket is set.
          /// </summary>
          private void listenTheSocket()
        {
            //receive asynchronously
              StateObject state = new StateObject();
              state.Socket = myStream;
              EndPoint Remote = TableTools.getEndPointFrom(myApp.settings.moverIP, myApp.settings.port);
              myStream.BeginReceiveFrom(state.buffer, 0, 257, SocketFlags.None, ref Remote, myReceiveCallback, state);
        }
        /// <summary>
        /// Completes a receive. The next receive is posted before EndReceiveFrom, each with its own
        /// state buffer, so the bytes of this datagram are not overwritten. A datagram from the
        /// expected address re-arms the watchdog (once the service has started the connection
        /// process), is parsed, and during the connecting phase marks the link established. A
        /// zero-byte datagram or any receive error closes the connection through internalClose.
        /// </summary>
        private void ReceiveCallback(IAsyncResult ar)
        {
            try
            {
                StateObject state = (StateObject)ar.AsyncState;

                myReceiveThreadID = "Mover socket (Read) thread ID : " + Thread.CurrentThread.ManagedThreadId;

                // Once closing has started, no new receive is posted and EndReceiveFrom is not
                // called, which ends the receive chain.
                if (!closingSocket)
                {
                    try
                    {
                        EndPoint Remote = TableTools.getEndPointFrom(myApp.settings.moverIP, myApp.settings.port);
                        listenTheSocket();
                        try
                        {
                            int bytesRead = myStream.EndReceiveFrom(ar, ref Remote);
                            // Datagrams from any other address are logged and dropped; only the IP
                            // address is compared, not the port.
                            if (!isFromTable(Remote))
                            {
                                myLogs.addLogEntry("Ignoring packet received from unexpected endpoint " + Remote, 6);
                                myLogs.writeTrace("MOVER : IGNORED PACKET FROM " + Remote + " | " + DateTime.Now.ToString("HH:mm:ss.fff"));
                            }
                            else if (bytesRead > 0)
                            {
                                if (myApp.PlatinumViewSocketVerboseMessages)
                                {
                                    Console.WriteLine("PlatinumView received : " + TableTools.toString(state.buffer, bytesRead));
                                }

                                myLogs.writeTrace("received | " + DateTime.Now.ToString("HH:mm:ss.fff") + " | " + TableTools.toString(state.buffer, bytesRead));

                                // Any datagram counts as the table answering the watchdog's
                                // subscription, and the watchdog state is cleared.
                                if (watchdogProcedureStarted)
                                {
                                    sendWatchdogState(false);
                                    myLogs.addLogEntry("Table answered to query packet", 6);
                                }

                                // The watchdog is stopped and started again so that its full
                                // interval counts from this datagram; before the service initiates
                                // the connection process, the watchdog is not armed here.
                                if (myInterface.isProcessConnectionInitiated())
                                {
                                    if (myWatchdogTimer.Enabled)
                                    {
                                        myWatchdogTimer.Stop();
                                    }
                                    nbWatchdogRetries = 0;
                                    myWatchdogTimer.Start();
                                }

                                // Parsing happens before connexionEstablished becomes true, so
                                // events from the very first datagram run while the link still
                                // counts as not established, and any sendAck during that parse is
                                // not queued.
                                decrypt(state.buffer, bytesRead);

                                //will open the port on first packet reception
                                if (myPingTimer.Enabled)
                                {
                                    connexionEstablished = true;
                                    myInterface.socketConnexionOpened();
                                    myLogs.addLogEntry("Socket connexion established", 6);
                                    firstSoftwareStart = false;
                                    myPingTimer.Stop();
                                }
                            }
                            else
                            {
                                myLogs.addLogEntry("Socket was closed by the mover, closing communications.", 6);
                                internalClose();
                            }
                        }
                        catch (Exception ffs)
                        {
                            myLogs.addLogEntry("Unable to end reception, closing the socket - " + PlatinumTools.getEntireExceptionMessage(ffs), 1);
                            myLogs.writeTrace("MOVER : CANNOT END RECEIVE | " + DateTime.Now.ToString("HH:mm:ss.fff"));
                            internalClose();
                        }
                    }
                    catch (Exception ffs)
                    {
                        myLogs.addLogEntry("Unable to listen the mover socket anymore, closing the socket - " + PlatinumTools.getEntireExceptionMessage(ffs), 1);
                        internalClose();
                        myLogs.writeTrace("MOVER : CANNOT BEGIN RECEIVE | " + DateTime.Now.ToString("HH:mm:ss.fff"));
                    }
                }
            }catch(Exception ffs)
            {
                myLogs.addLogEntry("PlatinumView crash handled (SocketConnectionAsync) - " + PlatinumTools.getEntireExceptionMessage(ffs), 1);
            }   
        }

        /// <summary>
        /// Compares only the IP addresses when both endpoints are IPEndPoints, so a reply from the
        /// table's address on a different port is accepted. In any other case, it falls back to a
        /// full Equals against the configured endpoint.
        /// </summary>
        private bool isFromTable(EndPoint source)
        {
            IPEndPoint expected = originalTableEndpoint as IPEndPoint;
            IPEndPoint actual = source as IPEndPoint;
            if (expected == null || actual == null)
            {
                return source != null && source.Equals(originalTableEndpoint);
            }
            return expected.Address.Equals(actual.Address);
        }

        /// <summary>
        /// Sending loop, run on mySocketReader's worker until RWStopPlease is set. While the ping
        /// timer is enabled, it sends one axis-positions query per second. After that, each round
        /// sends everything queued; if nothing was sent, it sends the latest joystick state or an
        /// empty jog command. It then waits socketWriteFreq ms or until sendImmediatly signals.
        /// </summary>
        private void socketReceive(DoWorkEventArgs e)
        {
            RWRunning = true;
            mySendThreadID = "Mover socket (Write) thread ID : " + Thread.CurrentThread.ManagedThreadId;

            RWStopPlease = false;
            myLogs.addLogEntry("mover write thread started", 6);
            //keep alive and ping
            MoverPacketType ping = new MoverPacketType(ProtocolImplementation.getAxisPositionsPacket(), false);

            while (!RWStopPlease)
            {
                // Connecting phase: the ping is sent only when the 1 s timer has set hasToPing,
                // otherwise the loop sleeps socketWriteFreq ms. Clearing tryingToOpen here lets a
                // later close request proceed once the loop is running.
                if (myPingTimer.Enabled)
                {
                    myLogs.addLogEntry("Mover ping started", 6);
                    if (hasToPing)
                    {
                        hasToPing = false;

                        #region "ping"

                        if (myStream != null)
                        {
                            trySend(ping);
                        }

                        #endregion

                    }
                    else
                    {
                        Thread.Sleep(Convert.ToInt32(myApp.settings.socketWriteFreq));
                    }
                    tryingToOpen = false;
                }
                else
                {

                    #region "answers"
                    //treat messages in queue
                    bool messageSentLock_taken_tlf = false;
                    LinkedList<MoverPacketType> messagesNotSent;
                    try
                    {
                        Monitor.Enter(messageSentLock, ref messageSentLock_taken_tlf);
                        messagesNotSent = new LinkedList<MoverPacketType>(messagesToSend);
                        messagesToSend.Clear();

                    }
                    finally
                    {
                        if (messageSentLock_taken_tlf)
                        {
                            Monitor.Exit(messageSentLock);
                        }
                    }
                    //send
                    bool sent = false;
                    foreach (MoverPacketType toSend in messagesNotSent)
                    {
                        #region "send a packet"

                        if (myStream != null && toSend.packet.Length > 0)
                        {
                            // Queued packets are dropped, not re-queued, if the connection is not
                            // established when the round runs.
                            if (connexionEstablished != null && Convert.ToBoolean(connexionEstablished))
                            {
                                sent = trySend(toSend);
                            }
                            else
                            {
                                sent = false;
                            }
                        }
                        #endregion

                    }

                    if (!sent)
                    {
                        #region "send the last joystick position"
                        //no more packets to send, send latest joystick position
                        if (myStream != null)
                        {
                            // After more than two consecutive released states, the empty jog
                            // command is sent instead. Trace: released rounds 1, 2 and 3 send the
                            // state and raise the counter to 1, 2, 3; from round 4 on, 3 > 2
                            // selects the empty command. In this branch the counter is no longer
                            // updated.
                            if (nbJoysticksReleasedSendings > 2)
                            {
                                MoverPacketType toSend = new MoverPacketType(myEmptyJogCommand, false);

                                if (connexionEstablished != null && Convert.ToBoolean(connexionEstablished))
                                {
                                    trySend(toSend);
                                }
                            }
                            else
                            {
                                #region "repeat for force"
                                // The state is read under queueLock and sent outside it, so
                                // changeJogValues is not blocked during the send.
                                bool lock_taken_tlf = false;
                                byte[] latestMove;
                                try
                                {
                                    Monitor.Enter(queueLock, ref lock_taken_tlf);
                                    latestMove = substituteJOGMovement.jogsWithButtons;
                                }
                                finally
                                {
                                    if (lock_taken_tlf)
                                    {
                                        Monitor.Exit(queueLock);
                                    }
                                }

                                MoverPacketType toSend = new MoverPacketType(latestMove, false);

                                if (connexionEstablished != null && Convert.ToBoolean(connexionEstablished))
                                {
                                    trySend(toSend);
                                }

                                // The counter grows only while the latest state is released and
                                // restarts at 0 on any non-released state.
                                bool lock_taken_tlf2 = false;
                                try
                                {
                                    Monitor.Enter(queueLock, ref lock_taken_tlf2);
                                    if (substituteJOGMovement.isReleased)
                                    {
                                        //sending joystick release multiple times in a row
                                        nbJoysticksReleasedSendings++;
                                    }
                                    else
                                    {
                                        nbJoysticksReleasedSendings = 0;
                                    }
                                }
                                finally
                                {
                                    if (lock_taken_tlf2)
                                    {
                                        Monitor.Exit(queueLock);
                                    }
                                }
                                #endregion
                            }
                        }
                        #endregion
                    }
                    else
                    {
                        //last packet was a value change packet ? did the joystick reach 0 ?
                        if (analyzeJoysticksContents)
                        {
                            analyzeJoysticksContents = false;
                            bool joysticksReleased = false;

                            bool lock_taken_tlf = false;
                            try
                            {
                                Monitor.Enter(queueLock, ref lock_taken_tlf);
                                if (substituteJOGMovement.isReleased)
                                {
                                    //sending joystick release multiple times in a row
                                    nbJoysticksReleasedSendings++;
                                    joysticksReleased = true;
                                }
                                else
                                {
                                    nbJoysticksReleasedSendings = 0;
                                }
                            }
                            finally
                            {
                                if (lock_taken_tlf)
                                {
                                    Monitor.Exit(queueLock);
                                }
                            }

                            if(joysticksReleased && JoysticksReleased != null)
                            {
                                JoysticksReleased(this,new EventArgs());
                            }
                        }
                    }
                    #endregion

                    // Waits up to socketWriteFreq ms or until sendImmediatly sets askedToSend. A
                    // signal that arrives between the wait and Reset is cleared, so its packet
                    // goes out on the next round after a full wait.
                    int timeToWait = Convert.ToInt32(myApp.settings.socketWriteFreq);
                    askedToSend.WaitOne(timeToWait);
                    askedToSend.Reset();
                }
            }
        }

        /// <summary>
        /// Completion handler of the sending loop. It marks an operation in progress and stops the
        /// watchdog. If the loop threw, it retries during the first start, or otherwise resets the
        /// state and reports an error close. A normal exit caused by RWStopPlease finishes the
        /// shutdown through threadsEnded; a cancelled run does nothing more.
        /// </summary>
        private void socketReceiveEnded(RunWorkerCompletedEventArgs e)
        {
            myLogs.addLogEntry("Mover write thread ended", 6);
            RWRunning = false;
            tryingToOpen = true;
            nbWatchdogRetries = 0;
            if (myWatchdogTimer.Enabled)
            {
                myWatchdogTimer.Stop();
            }
            if (e.Error != null)
            {
                //if launched at initial connect, should try to connect again
                if (firstSoftwareStart)
                {
                    if (!myTryAgainTimer.Enabled)
                    {
                        myTryAgainTimer.Start();
                    }
                }
                else
                {
                    myLogs.addLogEntry("Socket reader thread stopped - " + PlatinumTools.getEntireExceptionMessage(e.Error), 6);
                    resetSocketVariables();
                    sendSocketClosed(true);
                }
            }
            else if (!e.Cancelled)
            {
                threadsEnded();
            }
        }

        /// <summary>
        /// Last step of a close: stops pinging, allows new connects, marks the link down and raises
        /// AllThreadsEnded with the error flag.
        /// </summary>
        private void sendSocketClosed(bool withErrors)
        {
            myLogs.addLogEntry("Socket closed successfully", 6);
            if (myPingTimer.Enabled)
            {
                myPingTimer.Stop();
            }
            tryingToOpen = false;
            connexionEstablished = false;
            if (AllThreadsEnded != null)
            {
                AllThreadsEnded(this, new BoolEventArgs(withErrors));
            }
        }

        /// <summary>
        /// Drops everything tied to the old connection: the established flag, the watchdog state,
        /// any pending wake-up signal, the stored joystick state and all queued packets, each under
        /// its own lock.
        /// </summary>
        private void resetSocketVariables()
        {
            connexionEstablished = false;
            watchdogProcedureStarted = false;
            askedToSend.Reset();
            //remove previous values values
            bool lock_taken_tlf = false;
            try
            {
                Monitor.Enter(queueLock, ref lock_taken_tlf);
                substituteJOGMovement = new JogsStructure();
            }
            finally
            {
                if (lock_taken_tlf)
                {
                    Monitor.Exit(queueLock);
                }
            }

            bool messageSentLock_taken_tlf = false;
            try
            {
                Monitor.Enter(messageSentLock, ref messageSentLock_taken_tlf);
                messagesToSend.Clear();
            }
            finally
            {
                if (messageSentLock_taken_tlf)
                {
                    Monitor.Exit(messageSentLock);
                }
            }
        }

        /// <summary>
        /// Queues an acknowledgement, but only while the connection is established; otherwise
        /// nothing is sent.
        /// </summary>
        private void sendAck()
        {
            if (Convert.ToBoolean(connexionEstablished) && myStream != null)
            {
                MoverPacketType ack = new MoverPacketType(ProtocolImplementation.getAckPacket(), false);
                sendImmediatly(ack);
            }
        }

        /// <summary>
        /// Only queues the packet and wakes the sending loop; the actual send happens on the loop's
        /// next round. A null packet or null bytes, or a link that is not established, is dropped
        /// silently.
        /// </summary>
        public void sendImmediatly(MoverPacketType packet)
        {
            bool messageSentLock_taken_tlf = false;
            try
            {
                Monitor.Enter(messageSentLock, ref messageSentLock_taken_tlf);
                if (Convert.ToBoolean(connexionEstablished) && packet != null && packet.packet != null)
                {
                    messagesToSend.AddLast(packet);
                    askedToSend.Set();
                }
            }
            finally
            {
                if (messageSentLock_taken_tlf)
                {
                    Monitor.Exit(messageSentLock);
                }
            }
        }

        /// <summary>
        /// Sends directly through trySend, bypassing the queue and the established check.
        /// </summary>
        public bool TESTS_trySend(MoverPacketType message)
        {
            return trySend(message);
        }

        /// <summary>
        /// Sends one datagram to the table endpoint. Packets longer than 257 bytes, the size of the
        /// receive buffer, are refused and logged. Packets flagged needsToBeDelivered are kept for
        /// a busy retry. Returns true on success and false on refusal or on any exception, which is
        /// logged and not rethrown, including when the socket is still null.
        /// </summary>
        private bool trySend(MoverPacketType message)
        {
            try
            {
                if (message.packet.Count() > 257)
                {
                    myLogs.addLogEntry("Unable to send "+TableTools.toString(message.packet, message.packet.Count())+" - Packet exceeds the maximum allowed size!", 1);
                    myLogs.writeTrace("MOVER : SIZE EXCEEDED, IGNORING | " + DateTime.Now.ToString("HH:mm:ss.fff") + " | " + TableTools.toString(message.packet, message.packet.Count()));
                    return false;
                }
                if (SendingEndpoint != null)
                {
                    SendingEndpoint(this, new ObjectEventArgs<EndPoint>(originalTableEndpoint));
                }
                int bytesWritten = myStream.SendTo(message.packet, 0, message.packet.Length, SocketFlags.None, originalTableEndpoint);
                if (message.needsToBeDelivered)
                {
                    myLastSentMessage = message.packet;
                }
                myLogs.writeTrace("sent  | " + DateTime.Now.ToString("HH:mm:ss.fff") + " | " + TableTools.toString(message.packet, bytesWritten));

                if (myApp.PlatinumViewSocketVerboseMessages)
                {
                    Console.WriteLine("PlatinumView sent : " + TableTools.toString(message.packet, bytesWritten));
                }

                return true;
            }
            catch (Exception ffs)
            {
                myLogs.addLogEntry("Table socket send failed with error code " + PlatinumTools.getEntireExceptionMessage(ffs), 1);
                if (message != null && message.packet != null)
                {
                    myLogs.writeTrace("MOVER : UNABLE TO SEND | " + DateTime.Now.ToString("HH:mm:ss.fff") + " | " + TableTools.toString(message.packet, message.packet.Count()));
                }
                else
                {
                    myLogs.writeTrace("MOVER : UNABLE TO SEND | " + DateTime.Now.ToString("HH:mm:ss.fff"));
                }
                Console.WriteLine(DateTime.Now.ToString("HH:mm:ss.fff") + " | PV unable to send to the mover!");
                return false;
            }
        }

        /// <summary>
        /// Runs on a 500 ms one-shot timer after a "mover busy" answer. Busy answers 1 to 3 each
        /// lead to a resend of the last packet through the queue. After the 4th, nbRetryBusy is 4,
        /// so the counter is reset, TableIsBusyPopup is raised and answerIsReceived releases
        /// whoever waits for an answer.
        /// </summary>
        private void retryLastPacket(object sender, EventArgs e)
        {
            if (nbRetryBusy < 4)
            {
                hideAnswerReceived = false;
                if (myLastSentMessage != null)
                {
                    MoverPacketType packet = new MoverPacketType(myLastSentMessage, false);
                    sendImmediatly(packet);
                }
            }
            else
            {
                nbRetryBusy = 0;
                if (TableIsBusyPopup != null)
                {
                    TableIsBusyPopup(this, new EventArgs());
                }
                answerIsReceived();
            }
        }

        /// <summary>
        /// True when the packet's first byte, its code, is one of the awaited types; a null or
        /// empty set gives false.
        /// </summary>
        private static bool isNeededPacketReceived(HashSet<int> waitingForAnswers, byte[] original)
        {
            if (waitingForAnswers == null)
            {
                return false;
            }
            foreach (int val in waitingForAnswers)
            {
                if (val == original[0])
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Handles one complete packet whose code is in byte 0 and whose payload length is in byte
        /// 1 (code 128 instead carries an answer value and an original type). It raises the event
        /// for the code, acknowledging the codes that require it. Afterwards, if the code is
        /// awaited and no busy retry is pending, it raises AnswerReceived, so ignored codes such as
        /// 7, 12 and 23 can still count as answers.
        /// </summary>
        private void decryptEntirePacket(byte[] original, int totalSize)
        {
            int index = 0;
            string intString = original[index].ToString();
            int packetCode = System.Convert.ToInt32(intString);
            switch (packetCode)
            {
                #region "getter"

                // Device information uses variable-width entries; 7 is the width of entries whose
                // type has no fixed size.
                case 0:
                    {
                        //device infos
                        HashSet<StringData> deviceInfos = extractDeviceInfos(original, index, 7);

                        if (DeviceInfoReceived != null)
                        {
                            DeviceInfoReceived(this, new HashSetArgs<StringData>(deviceInfos));
                            }
                    }
                    break;
                // Packets 25 and 27 carry the same layout and go to the same event; only 27 is
                // acknowledged, and the flag tells the two apart.
                case 25:
                    {
                        //defaults speeds
                        HashSet<Data> speeds = extractMultipleStickedData(original, index,3);

                        if (SFDInformationReceivedEvent != null)
                        {
                            SFDInformationReceivedEvent(this, new HashSetArgs<Data>(speeds), true);
                        }
                    }
                    break;
                case 27:
                    {
                        //all speeds
                        sendAck();
                        HashSet<Data> speeds = extractMultipleStickedData(original, index,3);

                        if (SFDInformationReceivedEvent != null)
                        {
                            SFDInformationReceivedEvent(this, new HashSetArgs<Data>(speeds), false);
                        }
                    }
                    break;
                case 13:
                    {
                        //plan info
                        sendAck();
                        HashSet<Data> plan_stuff = extractMultipleData(original, index, 3);

                        if (PlanInformationReceivedEvent != null)
                        {
                            PlanInformationReceivedEvent(this, new HashSetArgs<Data>(plan_stuff));
                        }
                    }
                    break;
                // Positions use the three-byte overload, each value decoded by TableTools.toInt32.
                case 3:
                    {
                        //positions
                        HashSet<Data> positions = extractMultipleData(original, index);

                        if (GetPositionsReceivedEvent != null)
                        {
                            GetPositionsReceivedEvent(this, new HashSetArgs<Data>(positions));
                        }
                    }
                    break;
                case 22:
                    {
                        //collimator
                        HashSet<Data> collims = extractMultipleData(original, index);

                        if (GetCollimatorPositionsReceivedEvent != null)
                        {
                            GetCollimatorPositionsReceivedEvent(this, new HashSetArgs<Data>(collims));
                        }
                    }
                    break;
                case 57:
                    {
                        //get calibration parameters
                        HashSet<Data> calibrations = extractMultipleData(original, index);

                        if (GetPositionCalibrationParametersReceived != null)
                        {
                            GetPositionCalibrationParametersReceived(this, new HashSetArgs<Data>(calibrations));
                        }
                    }
                    break;
                case 58:
                    {
                        //get calibration speeds
                        HashSet<Data> calibrations = extractMultipleData(original, index);

                        if (GetRampsSpeedsCalibrationParametersReceived != null)
                        {
                            GetRampsSpeedsCalibrationParametersReceived(this, new HashSetArgs<Data>(calibrations));
                        }
                    }
                    break;
                // Console versions keep their 6 raw bytes per entry instead of decoding them to a
                // number.
                case 48:
                    {
                        //console version
                        HashSet<BytesData> versions = extractMultipleBytesData(original, index, 6);

                        if (GetConsoleInformationReceived != null)
                        {
                            GetConsoleInformationReceived(this, new HashSetArgs<BytesData>(versions));
                        }
                    }
                    break;

                #endregion

                #region "data received"

                case 53:
                    {
                        //platinum status
                        HashSet<Data> val = extractMultipleStickedData(original, index,1);

                        if (PlatinumStatusReceivedEvent != null)
                        {
                            PlatinumStatusReceivedEvent(this, new HashSetArgs<Data>(val));
                        }
                    }
                    break;
                case 59:
                    {
                        sendAck();
                        HashSet<Data> detectorPositions = extractMultipleStickedData(original, index,1);

                        if (TableManualCommandsEvent != null)
                        {
                            TableManualCommandsEvent(this, new HashSetArgs<Data>(detectorPositions));
                        }
                    }
                    break;
                // The table state is passed on as the raw code, length and payload bytes, without
                // decoding.
                case 72:
                    {
                        LinkedList<byte> positions = getOriginalBytes(original, index);

                        if (TableStateReceivedEvent != null)
                        {
                            TableStateReceivedEvent(this, new ObjectEventArgs<LinkedList<byte>>(positions));
                        }
                    }
                    break;
                case 73:
                    {
                        HashSet<Data> treated = extractMultipleData(original, index, 3);

                        if (TableEncoderValuesReceived != null)
                        {
                            TableEncoderValuesReceived(this, new HashSetArgs<Data>(treated));
                        }
                    }
                    break;

                case 60:
                    {
                        //error translation
                        sendAck();
                        HashSet<StringData> errortranslation = extractMultipleStringData(original, index, 3);
                        if (ErrorTranslationEvent != null)
                        {
                            ErrorTranslationEvent(this, new ObjectEventArgs<HashSet<StringData>>(errortranslation));
                        }
                    }
                    break;
                case 62:
                    {
                        //error translation
                        sendAck();
                        LinkedList<byte> errorTranslationIds = getOriginalBytes(original, index);
                        if (KEBTranslationEvent != null)
                        {
                            KEBTranslationEvent(this, new ObjectEventArgs<LinkedList<byte>>(errorTranslationIds),62);
                        }
                    }
                    break;
                case 63:
                    {
                        //error translation
                        sendAck();
                        LinkedList<byte> errorTranslationIds = getOriginalBytes(original, index);
                        if (KEBTranslationEvent != null)
                        {
                            KEBTranslationEvent(this, new ObjectEventArgs<LinkedList<byte>>(errorTranslationIds),63);
                        }
                    }
                    break;
                case 61:
                    {
                        //warning translation
                        sendAck();
                        HashSet<StringData> warning = extractMultipleStringData(original, index, 3);
                        if (WarningTranslationEvent != null)
                        {
                            WarningTranslationEvent(this, new ObjectEventArgs<HashSet<StringData>>(warning));
                        }
                    }
                    break;
                case 9:
                    {
                        //__CCD image flip
                        sendAck();
                        HashSet<Data> imageFlip = extractMultipleData(original, index);

                        if (ImageFlipChanged != null)
                        {
                            ImageFlipChanged(this, new HashSetArgs<Data>(imageFlip), false);
                        }
                    }
                    break;                
                case 10:
                    {
                        //__CCD image flip
                        HashSet<Data> imageFlip = extractMultipleData(original, index);

                        if (ImageFlipChanged != null)
                        {
                            ImageFlipChanged(this, new HashSetArgs<Data>(imageFlip), true);
                        }
                    }
                    break;
                case 28:
                    {
                        //detector information
                        sendAck();
                        HashSet<Data> detectorInfos = extractMultipleStickedData(original, index,1);

                        if (DetectorInformationReceivedEvent != null)
                        {
                            DetectorInformationReceivedEvent(this, new HashSetArgs<Data>(detectorInfos), false);
                        }
                    }
                    break;
                case 29:
                    {
                        //detector information
                        HashSet<Data> detectorInfos = extractMultipleStickedData(original, index,1);

                        if (DetectorInformationReceivedEvent != null)
                        {
                            DetectorInformationReceivedEvent(this, new HashSetArgs<Data>(detectorInfos),true);
                        }
                    }
                    break;
                // Accepted without any action, but these codes still go through the awaited-answer
                // check below.
                case 7:
                case 12:
                case 23:
                    break;

                #endregion

                #region "events"

                // Answerable packets are always 3 bytes: the code, an answer value in byte 1 and
                // the type of the packet being answered in byte 2.
                case 128:
                    {
                        //answerable communication
                        string toSendIntString = original[index + 1].ToString();
                        int answerValue = System.Convert.ToInt32(toSendIntString);
                        string originalPacketIntString = original[index + 2].ToString();
                        int originalPacketType = System.Convert.ToInt32(originalPacketIntString);

                        // 255 reports an error, 2 a warning, 1 a confirmation depending on the
                        // original type, and 0 an ack, nack or busy reply; any other answer value
                        // is ignored.
                        switch (answerValue)
                        {
                            case 255:
                                {
                                    sendAck();
                                    if (ErrorEvent != null)
                                    {
                                        ErrorEvent(this, new IntEventArgs(originalPacketType));
                                    }
                                }
                                break;
                            case 2:
                                {
                                    sendAck();
                                    if (WarningEvent != null)
                                    {
                                        WarningEvent(this, new IntEventArgs(originalPacketType));
                                    }
                                }
                                break;
                            case 1:
                                {
                                    sendAck();
                                    // Confirmations of types 2 to 6, 36 and 37 are acknowledged
                                    // but raise no event.
                                    if (originalPacketType == 0)
                                    {
                                        //{ CONFIRMED } - packet received, processed and acknowledged by the Mover.  
                                        if (PositionReachedEvent != null)
                                        {
                                            PositionReachedEvent(this, new EventArgs());
                                        }
                                    }
                                    else if (originalPacketType == 4 || originalPacketType == 3 || originalPacketType == 2 || originalPacketType == 5 || originalPacketType == 6 || originalPacketType == 36 || originalPacketType == 37)
                                    {
                                        //{ CONFIRMED } - packet received, processed and acknowledged by the Mover.  
                                    }
                                    else if (originalPacketType == 8)
                                    {
                                        if (APRCancelledEvent != null)
                                        {
                                            APRCancelledEvent(this, new EventArgs());
                                        }
                                    }
                                    else if (originalPacketType == 7)
                                    {
                                        if (APRLoadedEvent != null)
                                        {
                                            APRLoadedEvent(this, new EventArgs());
                                        }
                                    }
                                    else if (originalPacketType == 49)
                                    {
                                        //{ CONFIRMED } - packet received, processed and acknowledged by the Mover.  
                                        if (TomosFileCreated != null)
                                        {
                                            TomosFileCreated(this, new EventArgs());
                                        }
                                    }
                                }
                                break;
                            case 0:
                                {
                                    if(originalPacketType == 0)
                                    {
                                        if (AckReceivedEvent != null)
                                        {
                                            AckReceivedEvent(this, new EventArgs());
                                        }
                                    }
                                    else if(originalPacketType == 255)
                                    {
                                        if (NackReceivedEvent != null)
                                        {
                                            NackReceivedEvent(this, new EventArgs());
                                        }
                                    }
                                    else if(originalPacketType == 1)                                    
                                    {
                                        //If the Mover is BUSY, the answer sent is an “Answerable Message 
                                        //Mover is Busy” message type (128, 0, 1). MConsole should automatically retry the 
                                        //operation up to 4 times. This must be done for any “Post” command except Acknowledge. 
                                        //Each retry should be attempted 2 times per second.
                                        if (myLastSentMessage == null)
                                        {
                                            myLogs.addLogEntry("Mover is busy, and there is no retry packet to send ?!",1);
                                            break;
                                        }

                                        // Keeps this busy reply from being taken as the awaited
                                        // answer by the check after the switch.
                                        hideAnswerReceived = true;

                                        // ServerIsBusy is raised only for the first busy reply of
                                        // a series, not for each retry.
                                        if(nbRetryBusy == 0)
                                        {
                                            if(ServerIsBusy != null)
                                            {
                                                ServerIsBusy(this, new EventArgs());
                                            }
                                        }

                                        nbRetryBusy++;
                                        // Each busy reply creates its own one-shot 500 ms timer,
                                        // giving the two retries per second asked for above.
                                        PlatinumTimer retryPacket = new PlatinumTimer();
                                        retryPacket.Interval = 500;
                                        retryPacket.AutoReset = false;
                                        retryPacket.Elapsed += new ElapsedEventHandler(retryLastPacket);
                                        retryPacket.Start();
                                    }
                                }
                                break;
                        }
                    }
                    break;

                #endregion

                // Unknown codes are only logged; the datagram is still checked against the awaited
                // types below.
                default:
                    {
                        myLogs.addLogEntry("Unknown packet received (often happens when RJ45 is deconnected or socket communication is lost) : " + TableTools.toString(original, totalSize), 1);
                        break;
                    }
            }

            if (myApp.PlatinumViewSocketVerboseMessages)
            {
                Console.WriteLine("PlatinumView - Waiting for answers : " + waitingForTypeAnswers);
            }

            bool waitingForLock_taken_tlf = false;
            bool isNeeded = false;
            try
            {
                Monitor.Enter(waitedAnswer, ref waitingForLock_taken_tlf);
                isNeeded = isNeededPacketReceived(waitingForTypeAnswers, original);
            }
            finally
            {
                if (waitingForLock_taken_tlf)
                {
                    Monitor.Exit(waitedAnswer);
                }
            }

            if (isNeeded && !hideAnswerReceived)
            {
                answerIsReceived();
            }
        }

        /// <summary>
        /// Ends any busy-retry series and forgets the last sent packet before raising
        /// AnswerReceived. It is also called when parsing fails, so a waiting caller is not left
        /// without an answer.
        /// </summary>
        private void answerIsReceived()
        {
            hideAnswerReceived = false;
            nbRetryBusy = 0;
            myLastSentMessage = null;
            if (AnswerReceived != null)
            {
                AnswerReceived(this, new EventArgs());
            }
        }


        /// <summary>
        /// Splits a datagram into packets. A packet is 3 bytes for code 128, otherwise its length
        /// byte plus 2. Example: an 11-byte datagram starting 3, 6 gives an 8-byte packet that is
        /// handled, and the remaining 3 bytes are parsed again recursively. A packet cut at the end
        /// of a datagram is stored and completed from the next datagram.
        /// </summary>
        private void decrypt(byte[] original, int totalSize)
        {
            try
            {
                #region "multiple"
                // Continuation of a cut packet: the first nbMissingBytes bytes of this datagram
                // complete it, and the rest is parsed as a new datagram. Example: 5 of 8 bytes
                // stored, 3 missing; a 10-byte datagram gives 3 bytes to the stored packet and 7
                // to the recursive call.
                if (nbMissingBytes > 0)
                {
                    LinkedList<byte> nextPacket = new LinkedList<byte>();
                    //need more bytes to treat the packet
                    for (int x = 0; x < totalSize; x++)
                    {
                        nextPacket.AddLast(original[x]);
                    }

                    //take from the old packet
                    int z = 0;
                    while (nbMissingBytes > 0)
                    {
                        toTreatPacket.AddLast(original[z]);
                        nextPacket.RemoveFirst();
                        z++;
                        nbMissingBytes--;
                    }

                    //treat the packet now
                    decryptEntirePacket(toTreatPacket.ToArray(), toTreatPacket.Count());

                    //recall for the next packet
                    decrypt(nextPacket.ToArray(), nextPacket.Count());
                }
                #endregion

                #region "single"
                else
                {
                    string intString = original[0].ToString();
                    int packetCode = System.Convert.ToInt32(intString);

                    int size = totalSize;
                    int packetSize;
                    if (packetCode == 128)
                    {
                        packetSize = 3;
                    }
                    else
                    {
                        string sizeString = original[1].ToString();
                        int sizePacket = System.Convert.ToInt32(sizeString);
                        // A zero length byte is rejected as an illegal packet; the exception ends
                        // in the catch below.
                        if (sizePacket == 0)
                        {
                            throw new Exception("Illegal packet received" + TableTools.toString(original, totalSize));
                        }
                        packetSize = sizePacket + 2;
                    }

                    // The datagram ends inside this packet, so its bytes are kept and the
                    // shortfall is recorded for the next datagram.
                    if (size < packetSize)
                    {
                        byte[] broken = new byte[totalSize];
                        for (int x = 0; x < totalSize; x++)
                        {
                            broken[x] = original[x];
                        }
                        //need more bytes to treat the packet
                        toTreatPacket = new LinkedList<byte>(broken);
                        nbMissingBytes = packetSize - totalSize;
                    }
                    else
                    {
                        nbMissingBytes = 0;
                        // Scratch buffers of 512 bytes, larger than any datagram the 257-byte
                        // receive can deliver.
                        byte[] arrayToTreat = new byte[512];
                        byte[] nextBytes = new byte[512];

                        //take the correct size
                        int a = 0;
                        int z = 0;

                        while (a < packetSize)
                        {
                            arrayToTreat[z] = original[a];
                            a++;
                            z++;
                        }

                        // Only the first packetSize bytes of the 512-byte buffer belong to the
                        // packet, so that length is passed along.
                        decryptEntirePacket(arrayToTreat, packetSize);

                        //treatSingle packet, check if enough packets
                        if (packetSize < totalSize)
                        {
                            z = 0;
                            while (a < totalSize)
                            {
                                nextBytes[z] = original[a];
                                a++;
                                z++;
                            }
                            decrypt(nextBytes, z);
                        }
                    }
                }
                #endregion
            }
            catch (Exception ffs)
            {
                // Any parsing error drops the rest of the datagram, logs its bytes and releases an
                // awaiting caller through answerIsReceived.
                myLogs.addLogEntry("TableService is unable to decrypt packet : " + TableTools.toString(original, totalSize) + " - " + PlatinumTools.getEntireExceptionMessage(ffs), 1);
                answerIsReceived();
            }
        }

        /// <summary>
        /// Three-byte form used for positions, collimators, calibration parameters and image flip.
        /// </summary>
        public static HashSet<Data> extractMultipleData(byte[] original, int startIndex)
        {
            return extractMultipleData(original, startIndex, 3);

        }

        /// <summary>
        /// Copies the code byte, the length byte and that many payload bytes. Example: a packet 72,
        /// 2, a, b gives a 4-byte list.
        /// </summary>
        private static LinkedList<byte> getOriginalBytes(byte[] original, int startIndex)
        {
            LinkedList<byte> toReturn = new LinkedList<byte>();
            toReturn.AddLast(original[startIndex]);
            //packet size
            startIndex++;

            byte packetSize = original[startIndex];
            toReturn.AddLast(packetSize);
            startIndex++;

            for (int r = 0; r < packetSize; r++)
            {
                toReturn.AddLast(original[startIndex]);
                startIndex++;
            }

            return toReturn;
        }

        /// <summary>
        /// Reads entries starting at byte 2, each being one type byte followed by nb value bytes
        /// converted by TableTools.ToAssembledBinaryString. The length byte is reduced by 1 + nb
        /// per entry, so a length of 8 with nb = 3 yields two entries.
        /// </summary>
        private static HashSet<StringData> extractMultipleStringData(byte[] original, int startIndex, int nb)
        {
            HashSet<StringData> toReturn = new HashSet<StringData>();

            int index = startIndex;
            //size
            string intSizeString = original[index + 1].ToString();
            int size = System.Convert.ToInt32(intSizeString);

            ushort type;
            string result = "";

            index = 2;
            //treat variables
            while (size > 0)
            {
                string intTypeString = original[index].ToString();
                index++;

                byte[] array = new byte[nb];
                int x = 0;
                for (int z = index; z < index + nb; z++)
                {
                    array[x] = original[z];
                    x++;
                }

                type = System.Convert.ToUInt16(intTypeString);
                result = TableTools.ToAssembledBinaryString(array);

                size -= 1 + nb;
                index += nb;
                toReturn.Add(new StringData(type, result));
            }
            return toReturn;
        }

        /// <summary>
        /// Reads entries whose width depends on their type. Types 19 to 21, 23, 36 and 37 carry one
        /// value byte and reduce the length by 1. Types 24 to 35 carry two bytes decoded by
        /// TableTools.toInt32 and divided by 100, so 12345 becomes "123.45", and reduce it by 2.
        /// All other types take nb bytes through TableTools.ToDataString and reduce it by 1 + nb.
        /// </summary>
        private static HashSet<StringData> extractDeviceInfos(byte[] original, int startIndex, int nb)
        {
            HashSet<StringData> toReturn = new HashSet<StringData>();

            int index = startIndex;
            //size
            string intSizeString = original[index + 1].ToString();
            int size = System.Convert.ToInt32(intSizeString);

            ushort type;
            string result = "";

            index = 2;
            //treat variables
            while (size > 0)
            {
                string intTypeString = original[index].ToString();
                type = System.Convert.ToUInt16(intTypeString);
                index++;
                if (type == 21 || type == 20 || type == 19 || type == 37 || type == 23 || type == 36)
                {
                    byte value = original[index];
                    result = "" + value;
                    size -= 1;
                    index++;
                }
                else if (type == 32 || type == 34 || type == 24 || type == 28 || type == 26 || type == 30 || type == 33 || type == 35 || type == 25 || type==29 || type ==27 || type==31)
                {
                    //big numbers with 2 decimals. Divide by 100 before sending
                    byte[] array = new byte[2];
                    array[0] = original[index];
                    index++;
                    array[1] = original[index];
                    index++;
                    size -= 2;
                    double got = System.Convert.ToDouble(TableTools.toInt32(array));
                    result = "" + (got / 100);
                }
                else
                {
                    byte[] array = new byte[nb];
                    int x = 0;
                    for (int z = index; z < index + nb; z++)
                    {
                        array[x] = original[z];
                        x++;
                    }

                    type = System.Convert.ToUInt16(intTypeString);
                    result = TableTools.ToDataString(array); //to preserve leading zeroes

                    size -= 1 + nb;
                    index += nb;
                }
                toReturn.Add(new StringData(type, result));
            }
            return toReturn;
        }

        /// <summary>
        /// Builds each value by joining the decimal text of its bytes and parsing the result, not
        /// by weighting them as base-256 digits. Example: bytes 1, 20, 5 give "1205", so 1205. With
        /// nb = 1, the value is simply the byte itself.
        /// </summary>
        private static HashSet<Data> extractMultipleStickedData(byte[] original, int startIndex, int nb)
        {
            HashSet<Data> toReturn = new HashSet<Data>();

            int index = startIndex;
            //size
            string intSizeString = original[index + 1].ToString();
            int size = System.Convert.ToInt32(intSizeString);

            ushort type;
            int resultInt = 0;

            index = 2;
            //treat variables
            while (size > 0)
            {
                string intTypeString = original[index].ToString();
                index++;

                byte[] array = new byte[nb];
                int x = 0;
                String resultString = "";
                for (int z = index; z < index + nb; z++)
                {
                    array[x] = original[z];
                    resultString += System.Convert.ToString(array[x]);
                    x++;
                }

                type = System.Convert.ToUInt16(intTypeString);
                resultInt = System.Convert.ToInt32(resultString);

                size -= 1 + nb;
                index += nb;
                toReturn.Add(new Data(type, resultInt));
            }
            return toReturn;
        }

        /// <summary>
        /// Same entry layout as the other extractors (type byte, then nb bytes from byte 2 on),
        /// with each value decoded by TableTools.toInt32.
        /// </summary>
        public static HashSet<Data> extractMultipleData(byte[] original, int startIndex, int nb)
        {
            HashSet<Data> toReturn = new HashSet<Data>();

            int index = startIndex;
            //size
            string intSizeString = original[index + 1].ToString();
            int size = System.Convert.ToInt32(intSizeString);

            ushort type;
            int resultInt = 0;

            index = 2;
            //treat variables
            while (size > 0)
            {
                string intTypeString = original[index].ToString();
                index++;

                byte[] array = new byte[nb];
                int x = 0;
                for (int z = index; z < index + nb; z++)
                {
                    array[x] = original[z];
                    x++;
                }

                type = System.Convert.ToUInt16(intTypeString);
                resultInt = TableTools.toInt32(array);

                size -= 1 + nb;
                index += nb;
                toReturn.Add(new Data(type, resultInt));
            }
            return toReturn;
        }

        /// <summary>
        /// Same entry layout, but each value is kept as its nb raw bytes in a linked list, paired
        /// with its type.
        /// </summary>
        public static HashSet<BytesData> extractMultipleBytesData(byte[] original, int startIndex, int nb)
        {
            HashSet<BytesData> toReturn = new HashSet<BytesData>();

            int index = startIndex;
            //size
            string intSizeString = original[index + 1].ToString();
            int size = System.Convert.ToInt32(intSizeString);
            index = 2;
            //treat variables
            while (size > 0)
            {
                LinkedList<byte> toAdd = new LinkedList<byte>();
                string intTypeString = original[index].ToString();
                index++;

                byte[] array = new byte[nb];
                int x = 0;
                for (int z = index; z < index + nb; z++)
                {
                    array[x] = original[z];
                    x++;
                }

                ushort type = System.Convert.ToUInt16(intTypeString);
                foreach (Byte i in array)
                {
                    toAdd.AddLast(i);
                }

                size -= 1 + nb;
                index += nb;
                toReturn.Add(new BytesData(type, toAdd));
            }
            return toReturn;
        }

          /// <summary>
          /// Replaces the set of awaited packet codes under the lock. The set itself is stored, not
          /// copied, so later changes by the caller are seen by decryptEntirePacket; passing null
          /// means that no packet counts as an answer.
          /// </summary>
          public void waitingForType(HashSet<int> types)
        {
            bool waitingForLock_taken_tlf = false;
            try
            {
                Monitor.Enter(waitedAnswer, ref waitingForLock_taken_tlf);
                waitingForTypeAnswers = types;
            }
            finally
            {
                if (waitingForLock_taken_tlf)
                {
                    Monitor.Exit(waitedAnswer);
                }
            }
        }

        private static SocketConnectionAsync theInstance;

          /// <summary>
          /// Double-checked lazy creation under locker. The first access runs the private
          /// constructor, which reads the application settings and subscribes to their changes, so
          /// the current application must already be an App with its settings loaded.
          /// </summary>
          public static SocketConnectionAsync Instance
          {
              get
              {
                  if (theInstance == null)
                  {
                      lock (locker)
                      {
                          if (theInstance == null)
                          {
                              theInstance = new SocketConnectionAsync();
                          }
                      }
                  }
                  return theInstance;
              }
          }
    }
}
