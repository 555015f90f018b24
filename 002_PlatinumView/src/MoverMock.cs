/*
 * Simulates the mover end of a UDP link with PlatinumView and answers its requests from a
 * simulated table state held in myTablePositions. The singleton binds a datagram socket to the
 * configured mover IP and port, splits each received datagram into packets, and handles them in
 * decryptEntirePacket. No reply is sent directly: SendToPlatinumView queues it and signals
 * askedToSend, and the send loop drains the queue to a fixed endpoint built from LocalBindIP and
 * LocalMoverPort. A second worker queues a full position refresh every TableRefresh milliseconds
 * once PlatinumView subscribes, and one-shot timers delay event packets and run table presets that
 * only progress while the move input is held. A watchdog restarts the socket when datagrams stop,
 * and restartSocket, connect, WSConnect and the send loop coordinate through tryingToOpen,
 * RWRunning and RWStopPlease, so a restart waits for the send loop to end before reopening.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Linq;
using System.Windows;
using System.Threading;
using System.ComponentModel;
using System.Timers;

namespace PlatinumView
{
    /// <summary>
    /// Created only through Instance. The constructor blocks until the refresh worker has started,
    /// so the first caller of Instance, on whatever thread, pays that wait.
    /// </summary>
    public class MoverMock
    {
        #region Singleton Management

        /// <summary>
        /// When false, a state request for hcode 37 is echoed with no value byte, even if
        /// gridSupportType has a value.
        /// </summary>
        public bool knowsGridSupportHCode = true;
        /// <summary>
        /// Callback run when a registered ConditionEvaluation matches an incoming packet. Running
        /// it replaces the built-in reply for that packet.
        /// </summary>
        public delegate void Refresh();
        /// <summary>
        /// Every packet is tested against every key in enumeration order, and each matching key
        /// runs its Refresh. The keys are delegates, so registering an equal delegate twice makes
        /// Dictionary.Add throw.
        /// </summary>
        private Dictionary<ConditionEvaluation, Refresh> myAutomaticAnswersMap = new Dictionary<ConditionEvaluation, Refresh>();
        /// <summary>
        /// Receives the packet as rebuilt by
        /// BELVEVEXWorkstationProtocolImplementation.getOriginalBytes, not the raw 512-byte working
        /// buffer.
        /// </summary>
        public delegate bool ConditionEvaluation(LinkedList<byte> packet);
        /// <summary>
        /// Static wake-up signal for the send loop. SendToPlatinumView sets it after queueing, so
        /// the loop runs before its wait times out.
        /// </summary>
        private static AutoResetEvent askedToSend = new AutoResetEvent(false);
        /// <summary>
        /// Handshake shared by both workers. The constructor waits for sendRefresh to set it, and
        /// WSConnect waits for socketReceive. Because it is auto-reset, each Set releases exactly
        /// one waiter.
        /// </summary>
        private static AutoResetEvent threadsStarted = new AutoResetEvent(false);

        /// <summary>
        /// Time the move input must be held, in total, before a table preset completes.
        /// </summary>
        private const int presetExecutionMs = 3000;
        /// <summary>
        /// Counts down across separate presses of the move input. tablePresetEnded restores it to
        /// presetExecutionMs once a preset completes.
        /// </summary>
        private int remainingPresetTime = presetExecutionMs;
        /// <summary>
        /// Derived by updateRefreshesStatus: true only while PlatinumView is subscribed and the
        /// mock is not inactive. The refresh loop reads it without a lock.
        /// </summary>
        private bool hasToRefresh = false;
        /// <summary>
        /// Simulated table state. The refresh loop and every request answer read it, and packet
        /// handlers and timer callbacks write it on different threads.
        /// </summary>
        public CompleteTablePositions myTablePositions = new CompleteTablePositions();
        /// <summary>
        /// While true, both send paths drop messages and ReceiveCallback ignores completions.
        /// connect and restartSocket refuse to start a second open during that time.
        /// </summary>
        private bool tryingToOpen = false;
        /// <summary>
        /// Runs the endless sendRefresh loop for as long as the singleton exists.
        /// </summary>
        private BackgroundWorker myRefreshTimer = new BackgroundWorker();
        /// <summary>
        /// One-shot timer that only ReceiveCallback arms. It stays idle until the first datagram
        /// arrives, then fires if the next one is late.
        /// </summary>
        private PlatinumTimer myWatchdog = new PlatinumTimer();
        /// <summary>
        /// One-shot timer that completes a preset. Each press of the move input reloads its
        /// interval from remainingPresetTime.
        /// </summary>
        private PlatinumTimer myTablePreset = new PlatinumTimer();
        /// <summary>
        /// Most settings are read through it at each use. The watchdog interval and the reply
        /// endpoint are fixed in the constructor.
        /// </summary>
        private App myApp = (App)Application.Current;
        /// <summary>
        /// Only appears in the watchdog's log line, which shows how long the link was silent.
        /// </summary>
        private DateTime lastPacketReceived = DateTime.Now;
        /// <summary>
        /// True while socketReceive's loop runs. While it is set, restartSocket only asks the loop
        /// to stop and does not reopen.
        /// </summary>
        private bool RWRunning = false;
        public int myWriteFreq = 20;
        /// <summary>
        /// Runs socketReceive, which sends queued messages. Receiving itself is driven by
        /// BeginReceiveFrom callbacks.
        /// </summary>
        private BackgroundWorker mySocketReader = new BackgroundWorker();
        /// <summary>
        /// Set only by setInactive. It switches refreshes off even while PlatinumView is
        /// subscribed.
        /// </summary>
        private bool isInactive = false;
        /// <summary>
        /// Set when a code-2 packet arrives and cleared on every socket reset, so a client must
        /// subscribe again after each reconnect.
        /// </summary>
        private bool refreshesSubscripted = false;
        /// <summary>
        /// Outgoing queue guarded by messageSentLock. Any thread may append to it, and only
        /// socketReceive drains it.
        /// </summary>
        LinkedList<byte[]> messagesToSend = new LinkedList<byte[]>();
        /// <summary>
        /// Each of these centering flags is set by a code-56 packet. Every later code-55 packet
        /// then moves the flagged axes one step toward zero through centerAnAxis.
        /// </summary>
        private bool isCenteringLongitudinalPanel = false;
        private bool isCenteringTransversalPanel = false;
        private bool isCenteringTube = false;
        private bool isCenteringTilting = false;
        private bool isAligningAxis = false;
        private static object messageSentLock = new object();
        private Logs myLogs = Logs.Instance;
        /// <summary>
        /// Time of the last move press that started the preset timer. On release, the held duration
        /// is subtracted from remainingPresetTime.
        /// </summary>
        private DateTime movePressedTime = DateTime.Now;
        /// <summary>
        /// Copied from the application setting at each connect, so messages logged before the first
        /// connect are not printed.
        /// </summary>
        private bool verboseDebug = false;
        private GeneratorService myGenerator = GeneratorService.Instance;
        /// <summary>
        /// When armed, the next move press on a ready preset answers with a failure packet instead
        /// of running the preset.
        /// </summary>
        private bool nextResultFailure = false;
        /// <summary>
        /// Set 500 ms after a preset or tomography start is accepted, unless the mock is lazy then.
        /// While it is true, the move input drives myTablePreset.
        /// </summary>
        private bool executeTableAPRWhenMovePressed = false;

        /// <summary>
        /// Targets of the pending preset, or null when none is pending. A nullable target with no
        /// value leaves its axis untouched when the preset completes.
        /// </summary>
        TableConfiguration positionsToReach;

        /// <summary>
        /// Replaced by WSConnect on each connect. The ack helpers treat null as "no socket created
        /// yet".
        /// </summary>
        private Socket myStream;
        /// <summary>
        /// Stop request for the send loop. The loop checks it once per pass, after each wait.
        /// </summary>
        private bool RWStopPlease = false;
        /// <summary>
        /// Destination of every outgoing datagram, fixed in the constructor. Replies do not go to
        /// the address a request came from.
        /// </summary>
        private EndPoint originalPlatinumViewEndpoint;
        /// <summary>
        /// Built once, so every re-posted receive reuses the same delegate.
        /// </summary>
        private AsyncCallback myReceiveCallback;

        public delegate void NewPacketReceivedEventHandler(object sender, ObjectEventArgs<LinkedList<byte>> e);
        public delegate void NewPacketSentEventHandler(object sender, ObjectEventArgs<LinkedList<byte>> e);
        /// <summary>
        /// Raised on the receiving thread for each packet before substitute or built-in answers
        /// run, including when the mock is lazy.
        /// </summary>
        public event NewPacketReceivedEventHandler NewPacketReceivedEvent;
        /// <summary>
        /// Raised on the send-loop thread after each datagram leaves the socket, carrying the bytes
        /// rebuilt by getOriginalBytes.
        /// </summary>
        public event NewPacketSentEventHandler NewPacketSentEvent;
        /// <summary>
        /// Last array passed to SendTo. The send loop writes it.
        /// </summary>
        public byte[] myLastSentMessage;

        /// <summary>
        /// Private, so Instance is the only way to create one. Timers and handlers are wired before
        /// the refresh worker starts, and the final wait keeps the constructor from returning
        /// before that worker runs.
        /// </summary>
        private MoverMock()
        {
            myWatchdog = new PlatinumTimer();
            // The watchdog window is the write frequency plus 100 ms, so with socketWriteFreq set
            // to 20 it fires 120 ms after the last datagram. Convert.ToUInt16 throws for settings
            // outside 0 to 65535.
            myWatchdog.Interval = Convert.ToUInt16(myApp.settings.socketWriteFreq) + 100;
            myWatchdog.AutoReset = false;
            myWatchdog.Elapsed += watchdogEnded;
            myTablePreset = new PlatinumTimer();
            myTablePreset.Interval = presetExecutionMs;
            myTablePreset.AutoReset = false;
            myTablePreset.Elapsed += tablePresetEnded;

            // Every exposure end reported by the generator may advance a running tomography by one
            // slice.
            this.myGenerator.XRaysEnded += exposureEnds;

            // Initial simulated positions. Each axis keeps its unit until a preset, collimator
            // command or tube update replaces it. Every reader divides by unit.myMultiplyFactor,
            // so the stored unit decides how the value is scaled.
            this.myTablePositions.ColCross.axisPosition = 43;
            this.myTablePositions.ColCross.unit = Units.Instance.cm;

            this.myTablePositions.ColLong.axisPosition = 43;
            this.myTablePositions.ColLong.unit = Units.Instance.cm;

            this.myTablePositions.ColIris.axisPosition = 63;
            this.myTablePositions.ColIris.unit = Units.Instance.cm;

            this.myTablePositions.Column.axisPosition = 0;
            this.myTablePositions.Column.unit = Units.Instance.cm;

            this.myTablePositions.compressionForce.axisPosition = 0;
            this.myTablePositions.compressionForce.unit = Units.Instance.Kg;

            this.myTablePositions.flapPanel.axisPosition = 0;
            this.myTablePositions.flapPanel.unit = Units.Instance.cm;

            this.myTablePositions.focal.axisPosition = 120;
            this.myTablePositions.focal.unit = Units.Instance.cm;

            this.myTablePositions.lifter.axisPosition = 100;
            this.myTablePositions.lifter.unit = Units.Instance.cm;

            this.myTablePositions.panelHF.axisPosition = 0;
            this.myTablePositions.panelHF.unit = Units.Instance.cm;

            this.myTablePositions.panelIO.axisPosition = 20;
            this.myTablePositions.panelIO.unit = Units.Instance.cm;

            this.myTablePositions.SID.axisPosition = 120;
            this.myTablePositions.SID.unit = Units.Instance.cm;

            this.myTablePositions.tilting.axisPosition = 0;
            this.myTablePositions.tilting.unit = Units.Instance.degrees;

            this.myTablePositions.tube.axisPosition = 0;
            this.myTablePositions.tube.unit = Units.Instance.degrees;

            // The mock starts in tracking mode. In this mode, column and tube movements also move
            // the flap panel.
            this.myTablePositions.inTracking = true;

            // The send loop is wired here but started only by WSConnect, once per successful
            // reopen path.
            this.mySocketReader = new BackgroundWorker();
            this.mySocketReader.DoWork += socketReceive;
            this.mySocketReader.RunWorkerCompleted += socketReceiveEnded;
            this.myReceiveCallback = new AsyncCallback(this.ReceiveCallback);

            // Will need it further
            this.originalPlatinumViewEndpoint = TableTools.getEndPointFrom(this.myApp.settings.LocalBindIP, this.myApp.settings.LocalMoverPort);

            // The refresh worker starts now and never stops. Its first action sets threadsStarted,
            // which the wait below consumes.
            this.myRefreshTimer = new BackgroundWorker();
            this.myRefreshTimer.DoWork += sendRefresh;
            this.myRefreshTimer.RunWorkerCompleted += sendRefreshEnded;
            this.myRefreshTimer.RunWorkerAsync();

            // Waits with no timeout, so if the refresh worker never runs, Instance never returns.
            threadsStarted.WaitOne(-1);
        }

        private static object locker = new object();
        /// <summary>
        /// Double-checked lock. The outer test skips locking once the instance exists, and the
        /// inner test stops two racing first callers from building two instances.
        /// </summary>
        public static MoverMock Instance
        {
            get
            {
                if (theInstance == null)
                {
                    lock (locker)
                    {
                        if (theInstance == null)
                            theInstance = new MoverMock();
                    }
                }

                return theInstance;
            }
        }
        private static MoverMock theInstance;

        #endregion
        /// <summary>
        /// Runs on a timer thread. restartSocket either reopens at once or, while the send loop
        /// runs, only asks the loop to stop and leaves the reopen to socketReceiveEnded.
        /// </summary>
        private void watchdogEnded(object sender, ElapsedEventArgs e)
        {
            Console.WriteLine("Mover simulator watchdog - Restarting socket. Last received (ms) : " + DateTime.Now.Subtract(this.lastPacketReceived).TotalMilliseconds);
            this.restartSocket();
        }

        /// <summary>
        /// Runs once the move input has been held for the full preset time. Each target present in
        /// positionsToReach replaces its axis value, tagged with the _01mm or _01degrees unit. Then
        /// a completion packet is queued and the preset state is cleared. If positionsToReach was
        /// cleared before the timer fired, the first access throws, the catch absorbs it, and no
        /// completion packet is sent.
        /// </summary>
        private void tablePresetEnded(object sender, ElapsedEventArgs e)
        {
            try
            {
                if (positionsToReach.transversalCollimator.HasValue)
                {
                    this.myTablePositions.ColCross.axisPosition = Convert.ToDouble(positionsToReach.transversalCollimator);
                    this.myTablePositions.ColCross.unit = Units.Instance._01mm;
                }

                if (positionsToReach.longitudinalCollimator.HasValue)
                {
                    this.myTablePositions.ColLong.axisPosition = Convert.ToDouble(positionsToReach.longitudinalCollimator);
                    this.myTablePositions.ColLong.unit = Units.Instance._01mm;
                }

                if (positionsToReach.column.HasValue)
                {
                    this.myTablePositions.Column.axisPosition = Convert.ToDouble(positionsToReach.column);
                    this.myTablePositions.Column.unit = Units.Instance._01mm;
                }

                if (positionsToReach.focal.HasValue)
                {
                    this.myTablePositions.focal.axisPosition = Convert.ToDouble(positionsToReach.focal);
                    this.myTablePositions.focal.unit = Units.Instance._01mm;
                }

                // Tracking is turned off only for a direct-mode preset. Otherwise it is switched
                // back on, whatever it was before.
                this.myTablePositions.inTracking = !positionsToReach.directMode;

                if (positionsToReach.lifterValue.HasValue)
                {
                    this.myTablePositions.lifter.axisPosition = Convert.ToDouble(positionsToReach.lifterValue);
                    this.myTablePositions.lifter.unit = Units.Instance._01mm;
                }

                if (positionsToReach.panelHF.HasValue)
                {
                    this.myTablePositions.panelHF.axisPosition = Convert.ToDouble(positionsToReach.panelHF);
                    this.myTablePositions.panelHF.unit = Units.Instance._01mm;
                }

                if (positionsToReach.panelIO.HasValue)
                {
                    this.myTablePositions.panelIO.axisPosition = Convert.ToDouble(positionsToReach.panelIO);
                    this.myTablePositions.panelIO.unit = Units.Instance._01mm;
                }

                if (positionsToReach.tiltingValue.HasValue)
                {
                    this.myTablePositions.tilting.axisPosition = Convert.ToDouble(positionsToReach.tiltingValue);
                    this.myTablePositions.tilting.unit = Units.Instance._01degrees;
                }

                if (positionsToReach.tube.HasValue)
                {
                    this.myTablePositions.tube.axisPosition = Convert.ToDouble(positionsToReach.tube);
                    this.myTablePositions.tube.unit = Units.Instance._01degrees;
                }

                // This is the only place that sends 128, 1, 0. A ready preset is announced with
                // 128, 1, 7 instead.
                byte[] msg = new byte[3];
                msg[0] = 128; // PLATINUM VIEW tests if we are connected
                msg[1] = 0x01; // ONLY ONE HCODE
                msg[2] = 0x00; // SUCCESS
                this.SendToPlatinumView(msg);
                // Clearing the flag and the targets and restoring the full time means the next
                // preset starts from scratch.
                this.executeTableAPRWhenMovePressed = false;
                this.positionsToReach = null;
                this.remainingPresetTime = presetExecutionMs;
            }
            catch (Exception ex)
            {
                if (this.verboseDebug)
                    Console.WriteLine(PlatinumTools.getEntireExceptionMessage(ex));
            }
        }

        /// <summary>
        /// Counts slices only while a tomography exam runs and slices remain. With numberOfSlices
        /// set to 3, three exposures take finishedSlices to 1, 2 and then 3, each sending an
        /// update; later exposures change nothing.
        /// </summary>
        private void exposureEnds(object sender, EventArgs e)
        {
            if (this.myTablePositions.isRunningTomographyExam && this.myTablePositions.myTomographyInformation.numberOfSlices > this.myTablePositions.myTomographyInformation.finishedSlices)
            {
                this.myTablePositions.myTomographyInformation.finishedSlices++;
                this.sendCurrentTomographyInfos();
            }
        }

        /// <summary>
        /// Starts WSConnect on a background worker unless an open is already in progress or the
        /// previous send loop still runs. The caller gets no result: failures show only in logs and
        /// in WSConnectEnded. tryingToOpen is set before the worker starts, so a second call in
        /// between is ignored.
        /// </summary>
        public void connect()
        {
            if (!this.tryingToOpen && !RWRunning)
            {
                if (this.verboseDebug)
                    Console.WriteLine("moverMock - trying to open - connect");
                this.tryingToOpen = true;
                // The verbose flag is refreshed on each connect, so changing the application
                // setting takes effect at the next reconnect.
                this.verboseDebug = this.myApp.MoverSimulatorVerboseMessages;

                using (BackgroundWorker bw = new BackgroundWorker())
                {
                    bw.DoWork += WSConnect;
                    bw.RunWorkerCompleted += WSConnectEnded;
                    bw.RunWorkerAsync();
                }
            }
        }

        /// <summary>
        /// When true, built-in answers and every delayed timer send are suppressed. Substitute
        /// answers, the received event and periodic refreshes still run.
        /// </summary>
        private bool isLazy = false;
        public void setLazy(bool lazy)
        {
            this.isLazy = lazy;
        }

        /// <summary>
        /// Inactive implies lazy and also stops refreshes. Calling it with false clears both flags,
        /// which also undoes an earlier setLazy(true).
        /// </summary>
        public void setInactive(bool inactive)
        {
            this.isLazy = inactive;
            this.isInactive = inactive;
            this.updateRefreshesStatus();
        }

        /// <summary>
        /// Refreshes run only when subscribed and not inactive. Called after either input changes
        /// so hasToRefresh stays consistent.
        /// </summary>
        private void updateRefreshesStatus()
        {
            if (this.isInactive || !this.refreshesSubscripted)
                this.hasToRefresh = false;
            else
                this.hasToRefresh = true;
        }

        /// <summary>
        /// Swaps in a new dictionary instead of clearing the old one. A decryptEntirePacket already
        /// looping over the old dictionary finishes on it unaffected.
        /// </summary>
        public void resetSubstituteAnswers()
        {
            this.myAutomaticAnswersMap = new Dictionary<ConditionEvaluation, Refresh>();
        }
        /// <summary>
        /// Adds to the live dictionary. If a Refresh calls this while a packet is being handled, it
        /// changes the collection under enumeration, which throws and ends that packet's handling.
        /// </summary>
        public void addSubstituteAnswer(ConditionEvaluation key, Refresh val)
        {
            this.myAutomaticAnswersMap.Add(key, val);
        }
        /// <summary>
        /// Queueing entry used by every answer. The message is appended under the lock and the send
        /// loop is woken. Messages passed while an open is in progress are discarded, not deferred.
        /// </summary>
        public void SendToPlatinumView(byte[] msg)
        {
            if (!this.tryingToOpen)
            {
                lock (messageSentLock)
                {
                    this.messagesToSend.AddLast(msg);
                }
                askedToSend.Set();
            }
        }

        /// <summary>
        /// Endless refresh loop on its own worker. On each pass, if refreshes are on, it builds one
        /// code-72 packet of hcode and value pairs from myTablePositions and queues it. It then
        /// sleeps TableRefresh milliseconds whether it sent or not.
        /// </summary>
        private void sendRefresh(object sender, DoWorkEventArgs e)
        {
            // Releases the constructor, which is blocked on threadsStarted.
            threadsStarted.Set();
            while (true)
            {
                if (this.hasToRefresh)
                {
                    // Built as a linked list so the code and length can be put in front once the
                    // body size is known.
                    LinkedList<byte> msg = new LinkedList<byte>();
                    int refreshValue = 0;

                    // C'est en 01mm chez PlatinumView
                    msg.AddLast((byte)26);
                    // A position goes out as the axis value divided by its unit factor, times ten,
                    // rounded, in two signed bytes. For a factor of 1, a ColCross of 43 sends 430.
                    // Math.Round rounds halves to even by default, so 42.5 gives 42.
                    refreshValue = Convert.ToInt32(Math.Round(this.myTablePositions.ColCross.axisPosition / this.myTablePositions.ColCross.unit.myMultiplyFactor * 10));
                    foreach (byte b in TableTools.toSignedBytes(refreshValue, 2))
                    {
                        msg.AddLast(b);
                    }

                    msg.AddLast((byte)30);
                    // Single-byte fields use Convert.ToByte, which gives 0 or 1 for a bool and
                    // throws for numbers outside 0 to 255. An exception here leaves the loop and
                    // ends the worker.
                    msg.AddLast(Convert.ToByte(this.myTablePositions.collimatorFilter));

                    msg.AddLast((byte)28);
                    refreshValue = Convert.ToInt32(Math.Round(this.myTablePositions.ColIris.axisPosition / this.myTablePositions.ColIris.unit.myMultiplyFactor * 10));
                    foreach (byte b in TableTools.toSignedBytes(refreshValue, 2))
                    {
                        msg.AddLast(b);
                    }

                    msg.AddLast((byte)29);
                    msg.AddLast(Convert.ToByte(this.myTablePositions.collimatorLight));

                    // C'est en 01mm chez PlatinumView
                    msg.AddLast((byte)27);
                    refreshValue = Convert.ToInt32(Math.Round(this.myTablePositions.ColLong.axisPosition / this.myTablePositions.ColLong.unit.myMultiplyFactor * 10));
                    foreach (byte b in TableTools.toSignedBytes(refreshValue, 2))
                    {
                        msg.AddLast(b);
                    }

                    msg.AddLast((byte)34);
                    // Builds an eight-character binary string. Bit 4 carries collimatorManualKey
                    // and bit 0 carries the inverse of collimatorAuto. With the manual key on and
                    // automatic mode off, the string is 00010001 and the byte sent is 17.
                    string collByte = "000";
                    collByte += Convert.ToByte(this.myTablePositions.collimatorManualKey);
                    collByte += "000";
                    collByte += Convert.ToByte(!this.myTablePositions.collimatorAuto);
                    msg.AddLast(Convert.ToByte(collByte, 2));

                    // C'est en 01mm chez PlatinumView
                    msg.AddLast((byte)5);
                    refreshValue = Convert.ToInt32(Math.Round(this.myTablePositions.Column.axisPosition / this.myTablePositions.Column.unit.myMultiplyFactor * 10));
                    foreach (byte b in TableTools.toSignedBytes(refreshValue, 2))
                    {
                        msg.AddLast(b);
                    }

                    msg.AddLast((byte)24);
                    refreshValue = Convert.ToInt32(Math.Round(this.myTablePositions.compressionForce.axisPosition / this.myTablePositions.compressionForce.unit.myMultiplyFactor * 10));
                    foreach (byte b in TableTools.toSignedBytes(refreshValue, 2))
                    {
                        msg.AddLast(b);
                    }

                    msg.AddLast((byte)25);
                    refreshValue = Convert.ToInt32(Math.Round(this.myTablePositions.flapPanel.axisPosition / this.myTablePositions.flapPanel.unit.myMultiplyFactor * 10));
                    foreach (byte b in TableTools.toSignedBytes(refreshValue, 2))
                    {
                        msg.AddLast(b);
                    }

                    msg.AddLast((byte)9);
                    refreshValue = Convert.ToInt32(Math.Round(this.myTablePositions.focal.axisPosition / this.myTablePositions.focal.unit.myMultiplyFactor * 10));
                    foreach (byte b in TableTools.toSignedBytes(refreshValue, 2))
                    {
                        msg.AddLast(b);
                    }

                    msg.AddLast((byte)35);
                    msg.AddLast(Convert.ToByte(this.myTablePositions.gridSupportPosition));

                    msg.AddLast((byte)31);
                    msg.AddLast(Convert.ToByte(this.myTablePositions.gridFormat));

                    msg.AddLast((byte)36);
                    msg.AddLast(Convert.ToByte(this.myTablePositions.imagerType));

                    // Hcodes 2, 0, 14, 3, 1 and 10 follow, for lifter, panelHF, SID, tilting,
                    // panelIO and tube. Each uses the same two-byte scaled value as the collimator
                    // fields.
                    msg.AddLast((byte)2);

                    refreshValue = Convert.ToInt32(Math.Round(this.myTablePositions.lifter.axisPosition / this.myTablePositions.lifter.unit.myMultiplyFactor * 10));
                    foreach (byte b in TableTools.toSignedBytes(refreshValue, 2))
                    {
                        msg.AddLast(b);
                    }

                    msg.AddLast((byte)0);

                    refreshValue = Convert.ToInt32(Math.Round(this.myTablePositions.panelHF.axisPosition / this.myTablePositions.panelHF.unit.myMultiplyFactor * 10));
                    foreach (byte b in TableTools.toSignedBytes(refreshValue, 2))
                    {
                        msg.AddLast(b);
                    }

                    msg.AddLast((byte)32);
                    msg.AddLast(Convert.ToByte(this.myTablePositions.moverStatus));

                    msg.AddLast((byte)14);

                    refreshValue = Convert.ToInt32(Math.Round(this.myTablePositions.SID.axisPosition / this.myTablePositions.SID.unit.myMultiplyFactor * 10));
                    foreach (byte b in TableTools.toSignedBytes(refreshValue, 2))
                    {
                        msg.AddLast(b);
                    }

                    msg.AddLast((byte)3);

                    refreshValue = Convert.ToInt32(Math.Round(this.myTablePositions.tilting.axisPosition / this.myTablePositions.tilting.unit.myMultiplyFactor * 10));
                    foreach (byte b in TableTools.toSignedBytes(refreshValue, 2))
                    {
                        msg.AddLast(b);
                    }

                    msg.AddLast((byte)1);

                    refreshValue = Convert.ToInt32(Math.Round(this.myTablePositions.panelIO.axisPosition / this.myTablePositions.panelIO.unit.myMultiplyFactor * 10));
                    foreach (byte b in TableTools.toSignedBytes(refreshValue, 2))
                    {
                        msg.AddLast(b);
                    }

                    msg.AddLast((byte)10);

                    refreshValue = Convert.ToInt32(Math.Round(this.myTablePositions.tube.axisPosition / this.myTablePositions.tube.unit.myMultiplyFactor * 10));
                    foreach (byte b in TableTools.toSignedBytes(refreshValue, 2))
                    {
                        msg.AddLast(b);
                    }

                    msg.AddLast((byte)33);
                    // Tracking state and the two inhibition fields close the packet, one byte
                    // each.
                    msg.AddLast(Convert.ToByte(this.myTablePositions.inTracking));

                    msg.AddLast((byte)37);
                    msg.AddLast(Convert.ToByte(this.myTablePositions.movementsInhibition1));

                    msg.AddLast((byte)38);
                    msg.AddLast(Convert.ToByte(this.myTablePositions.movementsInhibition2));

                    // Count is taken before the code goes in front, so the length byte covers only
                    // the body. Thirteen three-byte fields and ten two-byte fields give 59, making
                    // a 61-byte datagram.
                    msg.AddFirst(Convert.ToByte(msg.Count()));
                    msg.AddFirst((byte)72);
                    this.SendToPlatinumView(msg.ToArray());
                }
                else
                {
                    if (this.verboseDebug)
                        Console.WriteLine("Refresh not sent");
                }

                // The sleep is read from the settings on every pass, so a changed TableRefresh
                // takes effect on the next cycle.
                Thread.Sleep(Convert.ToUInt16(this.myApp.settings.TableRefresh));
            }
        }

        /// <summary>
        /// The loop has no exit, so this runs only after an exception has ended it, and e.Error
        /// holds that exception.
        /// </summary>
        private void sendRefreshEnded(object sender, RunWorkerCompletedEventArgs e)
        {
            Console.WriteLine(PlatinumTools.getEntireExceptionMessage(e.Error));
        }

        /// <summary>
        /// Queues a code-28 packet with hcodes 0, 1 and 2 followed by detector orientation,
        /// position and presence. The values are read when this is called; the send happens 500 ms
        /// later.
        /// </summary>
        public void fireDetectorEvent()
        {
            byte[] detectEvent = new byte[8];

            detectEvent[0] = (byte)28;
            detectEvent[1] = 0x06; // SIX HCODES
            detectEvent[2] = (byte)0; // Hcode Orientation
            detectEvent[3] = Convert.ToByte(this.myTablePositions.detectorOrientation);
            detectEvent[4] = (byte)1; // Hcode Position
            detectEvent[5] = Convert.ToByte(this.myTablePositions.detectorPosition);
            detectEvent[6] = (byte)2; // Hcode Presence
            detectEvent[7] = Convert.ToByte(this.myTablePositions.detectorPresent);

            // Each call gets its own one-shot timer. The lazy check runs when the timer fires, so
            // setting lazy within the 500 ms cancels this send.
            PlatinumTimer myTimer = new PlatinumTimer();
            myTimer.Interval = 500;
            myTimer.AutoReset = false;
            myTimer.Elapsed += (sender, e) =>
            {
                if (!this.isLazy)
                    this.SendToPlatinumView(detectEvent);
            };
            myTimer.Start();
        }

        /// <summary>
        /// Builds a code-61 packet carrying two 24-bit masks, under hcode 0 and hcode 1. Each mask
        /// is written as three bytes taken from a string of 0s and 1s, most significant bit first.
        /// </summary>
        public void fireWarning()
        {
            LinkedList<byte> msg = new LinkedList<byte>();

            msg.AddLast((byte)0);

            string tmpWarning = "";

            // GENERATOR EMERGENCY
            for (int i = 0; i < 24; i++)
            {
                // Position 7 is the lowest bit of the first byte and position 6 the next one.
                // Emergency alone gives a first byte of 1, the service key alone gives 2, and both
                // give 3.
                if (this.myTablePositions.isEmergencyButtonPressed && i == 7)
                    tmpWarning += "1";
                else if (this.myTablePositions.serviceKeyUsed && i == 6)
                    tmpWarning += "1";
                else
                    tmpWarning += "0";
            }

            // Each eight-character slice is parsed in base 2, so slice 0 becomes the first mask
            // byte sent.
            for (int i = 0; i < 3; i++)
            {
                byte b = Convert.ToByte(tmpWarning.Substring(i * 8, 8), 2);
                msg.AddLast(b);
            }

            msg.AddLast((byte)1);
            tmpWarning = "";
            // PLATINUM VIEW WARNINGS
            for (int i = 0; i < 24; i++)
            {
                // Position 0 is the top bit, so an active suspension sets the first byte of this
                // mask to 128.
                if (this.myTablePositions.suspensionUsed && i == 0)
                    tmpWarning += "1";
                else
                    tmpWarning += "0";
            }

            for (int i = 0; i < 3; i++)
            {
                byte b = Convert.ToByte(tmpWarning.Substring(i * 8, 8), 2);
                msg.AddLast(b);
            }

            // The body is 8 bytes: two hcodes and six mask bytes. The datagram is therefore 61, 8,
            // then the body.
            msg.AddFirst(Convert.ToByte(msg.Count()));
            msg.AddFirst((byte)61);
            this.SendToPlatinumView(msg.ToArray());
        }

        /// <summary>
        /// Records the state so that movement hcode 23 only reports changes. Then queues 59, 2, 1,
        /// enabled. The AddFirst calls build the list back to front, so enabled true gives 59, 2,
        /// 1, 1.
        /// </summary>
        public void preparationOutputEnabled(bool enabled)
        {
            this.myTablePositions.lastPrepOutputEnabled = enabled;
            LinkedList<byte> msg = new LinkedList<byte>();
            msg.AddFirst(Convert.ToByte(enabled));
            msg.AddFirst((byte)1);
            msg.AddFirst(Convert.ToByte(msg.Count()));
            msg.AddFirst((byte)59);
            this.SendToPlatinumView(msg.ToArray());
        }

        /// <summary>
        /// Same layout as preparationOutputEnabled but with hcode 2, so enabling gives 59, 2, 2, 1.
        /// </summary>
        public void scopyOutputEnabled(bool enabled)
        {
            this.myTablePositions.lastScopyOutputEnabled = enabled;
            LinkedList<byte> msg = new LinkedList<byte>();
            msg.AddFirst(Convert.ToByte(enabled));
            msg.AddFirst((byte)2);
            msg.AddFirst(Convert.ToByte(msg.Count()));
            msg.AddFirst((byte)59);
            this.SendToPlatinumView(msg.ToArray());
        }

        /// <summary>
        /// Posts one asynchronous receive of up to 257 bytes into a fresh StateObject.
        /// BeginReceiveFrom writes the sender's address into the endpoint passed by ref, but
        /// replies still go to originalPlatinumViewEndpoint.
        /// </summary>
        private void listenTheSocket()
        {
            StateObject so = new StateObject();
            EndPoint aPointTmp = TableTools.getEndPointFrom(myApp.settings.LocalBindIP, myApp.settings.LocalMoverPort);
            this.myStream.BeginReceiveFrom(so.buffer, 0, 257, SocketFlags.None, ref aPointTmp, myReceiveCallback, so);
        }

        /// <summary>
        /// Runs on the worker started by connect. It will not reopen while the previous send loop
        /// is still busy. Otherwise it creates a fresh UDP socket with one-second timeouts, starts
        /// the send loop, waits for it, binds to moverIP:port and posts the first receive. Every
        /// path clears tryingToOpen, which lets sends through again.
        /// </summary>
        private void WSConnect(object sender, DoWorkEventArgs e)
        {
            if (!mySocketReader.IsBusy)
            {
                myStream = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                myStream.ReceiveTimeout = 1000;
                myStream.SendTimeout = 1000;
                try
                {
                    // The send loop starts before Bind. Messages queued during binding are still
                    // dropped, because tryingToOpen is still set.
                    this.mySocketReader.RunWorkerAsync();
                    // Waits with no timeout for socketReceive to signal. This wait shares
                    // threadsStarted with the constructor.
                    threadsStarted.WaitOne(-1);
                    myStream.Bind(new IPEndPoint(IPAddress.Parse(this.myApp.settings.moverIP), Convert.ToUInt16(this.myApp.settings.port)));

                    if (verboseDebug)
                        Console.WriteLine("MoverMock bind OK");
                    // Must be cleared before the receive is posted, because ReceiveCallback
                    // ignores completions and both send paths drop messages while it is set.
                    tryingToOpen = false;
                    // At the connection - do not forget to listen the socket
                    listenTheSocket();
                }
                catch (Exception ex)
                {
                    // Bind failures are logged at level 1 and absorbed here, so WSConnectEnded
                    // does not see them as errors.
                    tryingToOpen = false;
                    myLogs.addLogEntry("Unable to bind mover mock to localhost IP : " + PlatinumTools.getEntireExceptionMessage(ex), 1);
                    if (verboseDebug)
                        Console.WriteLine(ex.ToString());
                }
            }
            else
            {
                // A busy send loop means the previous one has not yet finished. Its exit calls
                // restartSocket, which retries the open.
                tryingToOpen = false;
                if (verboseDebug)
                    Console.WriteLine("Connot reconnect : mySocketReader is busy!");
            }
        }

        /// <summary>
        /// Arms or disarms the failure answer used on the next move press of a ready preset.
        /// resetTablePreset and a sent failure disarm it.
        /// </summary>
        public void nextTablePresetResult(bool failure)
        {
            nextResultFailure = failure;
        }

        /// <summary>
        /// e.Error is set only by exceptions outside WSConnect's try block, such as socket
        /// creation. In that case a restart is tried once, after 1000 ms, on a timer thread.
        /// </summary>
        private void WSConnectEnded(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                PlatinumTimer timerRestart = new PlatinumTimer();
                timerRestart.Interval = 1000;
                timerRestart.AutoReset = false;
                timerRestart.Elapsed += (s, z) =>
                {
                    restartSocket();
                };
                timerRestart.Start();
            }
        }

        /// <summary>
        /// Runs on an I/O thread for each completed receive. The next receive is posted before this
        /// one is ended and decoded, so datagrams arriving during decoding are still collected.
        /// Completions that arrive during an open are ignored and not re-posted; WSConnect posts a
        /// new one.
        /// </summary>
        private void ReceiveCallback(IAsyncResult ar)
        {
            if (!this.tryingToOpen)
            {
                StateObject so = (StateObject)ar.AsyncState;

                try
                {
                    this.listenTheSocket();

                    try
                    {
                        EndPoint aPointTmp = TableTools.getEndPointFrom(myApp.settings.LocalBindIP, myApp.settings.LocalMoverPort);
                        // EndReceiveFrom rethrows receive errors. The inner catch only logs them,
                        // and the receive posted just before keeps listening.
                        int byteReceived = myStream.EndReceiveFrom(ar, ref aPointTmp);
                        if (byteReceived > 0)
                        {
                            // Stopping and then starting the one-shot timer restarts its window
                            // from now.
                            if (this.myWatchdog.Enabled)
                                this.myWatchdog.Stop();
                            this.myWatchdog.Start();
                            this.lastPacketReceived = DateTime.Now;

                            if (this.verboseDebug)
                                Console.WriteLine(DateTime.Now.ToString("HH:mm:ss.fff") + " | Mover received : " + TableTools.toString(so.buffer, byteReceived));

                            // Handles every packet in the datagram on this I/O thread before the
                            // method returns.
                            decrypt(so.buffer, byteReceived);
                        }
                        else
                        {
                            if (this.verboseDebug)
                                Console.WriteLine("Socket fermé par le client - MoverMock");
                            // A zero-byte datagram is treated as the peer closing the link, and
                            // the socket is restarted.
                            restartSocket();
                        }
                    }
                    catch (Exception ex)
                    {
                        if (this.verboseDebug)
                            Console.WriteLine("Mover mock is unable to end receive..." + PlatinumTools.getEntireExceptionMessage(ex));
                    }
                }
                catch (Exception ex)
                {
                    if (this.verboseDebug)
                        Console.WriteLine("Mover mock is unable to listen again! Restarting the socket..." + PlatinumTools.getEntireExceptionMessage(ex));
                    // Reached when re-posting the receive fails, for example on a closed socket,
                    // so the socket is rebuilt.
                    this.restartSocket();
                }
            }
        }

        /// <summary>
        /// Restarts in two phases. If the send loop is stopped and no open runs, it clears the
        /// queue and subscription, closes the socket, waits for the port to be released and calls
        /// connect. Otherwise it only sets RWStopPlease. The loop then exits after its current
        /// wait, socketReceiveEnded clears RWRunning and calls this again, and the second call
        /// reopens.
        /// </summary>
        public void restartSocket()
        {
            if (this.verboseDebug)
                Console.WriteLine("Mover Mock restarting socket - RWRunning = " + RWRunning + " - tryingToOpen = " + this.tryingToOpen);
            if (!RWRunning && !this.tryingToOpen)
            {
                this.tryingToOpen = true;
                this.resetSocketVariables();
                try
                {
                    if (myStream != null)
                    {
                        myStream.Close();
                        TableTools.waitForSocketReleased(this.myApp.settings.moverIP, this.myApp.settings.port);
                        if (this.verboseDebug)
                            Console.WriteLine("Mover simulator socket closed");
                    }
                }
                catch (Exception e)
                {
                    if (this.verboseDebug)
                        Console.WriteLine("Mover Mock is unable to dispose socket threads - " + e.Message);
                }
                // Cleared so that connect accepts the call; connect sets it again straight away.
                this.tryingToOpen = false;
                if (this.verboseDebug)
                    Console.WriteLine("MoverMock Socket closed successfully - Restarting connection");
                this.connect();
            }
            else
            {
                // socketReceive clears RWStopPlease when it starts, so a stop request made before
                // the loop begins has no effect.
                RWStopPlease = true;
                if (this.verboseDebug)
                    Console.WriteLine("MoverMock waits for threads ending...");
            }
        }

        /// <summary>
        /// Reported as a single byte by state hcode 23, so a TID above 255 makes that answer throw.
        /// </summary>
        public void setTID(ushort TID)
        {
            this.myTablePositions.TID = TID;
        }

        /// <summary>
        /// Stores the flip value and, 600 ms later unless lazy, queues 9, 4, hcode 0 and the value
        /// in three bytes written by TableTools.fill. The array is built now, so later changes are
        /// not sent.
        /// </summary>
        public void setNewFlipsValue(int v)
        {
            this.myTablePositions.imageFlips = v;
            byte[] msg = new byte[6];
            msg[0] = (byte)9;
            msg[1] = 0x04; // FOUR HCODES
            msg[2] = (byte)0;
            TableTools.fill(ref msg, 3, this.myTablePositions.imageFlips, 3);

            PlatinumTimer myTimer = new PlatinumTimer();
            myTimer.Interval = 600;
            myTimer.AutoReset = false;
            myTimer.Elapsed += (sender, e) =>
            {
                if (!this.isLazy)
                    this.SendToPlatinumView(msg);
            };
            myTimer.Start();
        }
        /// <summary>
        /// Send loop. On each pass it copies the queue and clears it under the lock, so producers
        /// are not blocked while datagrams go out, and it skips empty arrays. It then waits for
        /// askedToSend or for the watchdog interval plus 500 ms, which also bounds how long a stop
        /// request can go unnoticed.
        /// </summary>
        private void socketReceive(object sender, DoWorkEventArgs e)
        {
            threadsStarted.Set();
            this.RWRunning = true;
            if (this.verboseDebug)
                Console.WriteLine("The mock send thread is running...");
            // Cleared on entry, so each new loop starts running even if an earlier stop request is
            // still recorded.
            this.RWStopPlease = false;
            while (!RWStopPlease)
            {
                try
                {
                    LinkedList<byte[]> pendingMessages;
                    // Copying and clearing in one locked step means every message is sent exactly
                    // once by this loop.
                    lock (messageSentLock)
                    {
                        pendingMessages = new LinkedList<byte[]>(this.messagesToSend);
                        this.messagesToSend.Clear();
                    }
                    foreach (byte[] b in pendingMessages)
                    {
                        if (b.Length > 0)
                            sendToPlatinumView(b);
                    }
                    // With socketWriteFreq at 20 the wait lasts at most 620 ms. A message queued
                    // between the copy and the Reset loses its signal but stays queued, and goes
                    // out on the next pass.
                    askedToSend.WaitOne(Convert.ToInt32(this.myWatchdog.Interval + 500));
                    askedToSend.Reset();
                }
                catch (Exception ex)
                {
                    if (this.verboseDebug)
                        Console.WriteLine("Mover mock is unable to send! Restarting the socket..." + PlatinumTools.getEntireExceptionMessage(ex));
                    // From this thread, restartSocket finds RWRunning true and only sets
                    // RWStopPlease, so the loop ends after its next wait.
                    this.restartSocket();
                }
            }
        }

        /// <summary>
        /// Runs when the send loop exits. RWRunning is cleared first so that the following
        /// restartSocket call goes on to reopen.
        /// </summary>
        private void socketReceiveEnded(object sender, RunWorkerCompletedEventArgs e)
        {
            this.RWRunning = false;
            if (this.verboseDebug)
                Console.WriteLine("Threads ended!");
            this.restartSocket();
        }

        /// <summary>
        /// Drops queued messages and the refresh subscription so the new socket starts clean.
        /// PlatinumView must subscribe again.
        /// </summary>
        private void resetSocketVariables()
        {
            askedToSend.Reset();
            lock (messageSentLock)
            {
                this.messagesToSend.Clear();
            }
            this.refreshesSubscripted = false;
            this.updateRefreshesStatus();
        }



        /// <summary>
        /// Called only from the send loop. Sends one datagram to the fixed endpoint, records it,
        /// and raises NewPacketSentEvent with the rebuilt original bytes. A send failure calls
        /// restartSocket, which from this thread only requests the loop to stop.
        /// </summary>
        private void sendToPlatinumView(byte[] msg)
        {
            if (!this.tryingToOpen)
            {
                try
                {
                    int sent = myStream.SendTo(msg, 0, msg.Length, SocketFlags.None, originalPlatinumViewEndpoint);
                    if (this.verboseDebug)
                        Console.WriteLine("Mover sent : " + TableTools.toString(msg, sent));
                    this.myLastSentMessage = msg;
                    LinkedList<byte> originalSentMessage = BELVEVEXWorkstationProtocolImplementation.getOriginalBytes(this.myLastSentMessage);
                    if (this.NewPacketSentEvent != null)
                        this.NewPacketSentEvent(this, new ObjectEventArgs<LinkedList<byte>>(originalSentMessage));
                }
                catch (Exception e)
                {
                    if (this.verboseDebug)
                        Console.WriteLine("Mover mock is unable to send! Restarting the socket..." + PlatinumTools.getEntireExceptionMessage(e));
                    this.restartSocket();
                }
            }
        }

        /// <summary>
        /// The myStream check only skips calls made before the first connect. Queued acks are still
        /// dropped by SendToPlatinumView while an open is in progress.
        /// </summary>
        public void sendAck()
        {
            if (this.myStream != null)
            {
                byte[] moverMessage = ProtocolImplementation.getAckPacket(); // ACK code
                this.SendToPlatinumView(moverMessage);
            }
        }

        public void sendBusy()
        {
            if (this.myStream != null)
            {
                // Acknowledge packet with the values 0 and 1, as built by
                // ProtocolImplementation.getAcknowledgePacket.
                byte[] moverMessage = ProtocolImplementation.getAcknowledgePacket(0, 1); // Acknowledge busy code
                SendToPlatinumView(moverMessage);
            }
        }

        public void sendAcknowledgeError(int errorData)
        {
            if (this.myStream != null)
            {
                // Acknowledge packet with 255 and the caller's error data.
                byte[] moverMessage = ProtocolImplementation.getAcknowledgePacket(255, errorData);
                SendToPlatinumView(moverMessage);
            }
        }

        /// <summary>
        /// Also abandons any pending preset and stops its timer before queueing the caller's error
        /// packet unchanged.
        /// </summary>
        public void sendError(byte[] errorMsg)
        {
            if (this.myStream != null)
            {
                this.resetTablePreset();
                this.SendToPlatinumView(errorMsg);
            }
        }

        public void sendAck(int errorData)
        {
            if (this.myStream != null)
            {
                // Acknowledge packet with 0 and the caller's data, unlike the parameterless
                // sendAck, which uses getAckPacket.
                byte[] moverMessage = ProtocolImplementation.getAcknowledgePacket(0, errorData); // ACK code
                SendToPlatinumView(moverMessage);
            }
        }

        /// <summary>
        /// Clears the pending preset, the ready flag and any armed failure, and stops the timer.
        /// remainingPresetTime is left as it is.
        /// </summary>
        private void resetTablePreset()
        {
            this.executeTableAPRWhenMovePressed = false;
            this.positionsToReach = null;
            this.nextResultFailure = false;
            if (myTablePreset.Enabled)
                myTablePreset.Stop();
        }

        /// <summary>
        /// Builds a 30-byte packet: code 0x0D, body length 0x1C (28 bytes), then seven four-byte
        /// entries for hcodes 5, 0, 2, 6, 3, 4 and 1. These carry finished slices, initial TOD,
        /// slice count, start allowed, slice angle, slice duration and slice interval. Unit values
        /// are converted to _01mm, _01degrees or _01s before TableTools.fill writes them in three
        /// bytes.
        /// </summary>
        private void sendCurrentTomographyInfos()
        {
            byte[] msg = new byte[30];
            msg[0] = (byte)0x0D;
            msg[1] = (byte)0x1C;
            msg[2] = (byte)5;

            TableTools.fill(ref msg, 3, this.myTablePositions.myTomographyInformation.finishedSlices, 3);
            msg[6] = (byte)0;

            TableTools.fill(ref msg, 7, PlatinumTools.ConvertToUnit(this.myTablePositions.myTomographyInformation.initialTOD, Units.Instance._01mm), 3);

            msg[10] = (byte)2;
            TableTools.fill(ref msg, 11, this.myTablePositions.myTomographyInformation.numberOfSlices, 3);
            msg[14] = (byte)6;
            // Hcode 6 carries its flag in the last of its three bytes; the first two stay zero.
            msg[15] = (byte)0;
            msg[16] = (byte)0;
            msg[17] = Convert.ToByte(this.myTablePositions.tomoStartAllowed);
            msg[18] = (byte)3;
            TableTools.fill(ref msg, 19, PlatinumTools.ConvertToUnit(this.myTablePositions.myTomographyInformation.sliceAngle, Units.Instance._01degrees), 3);
            msg[22] = (byte)4;
            TableTools.fill(ref msg, 23, PlatinumTools.ConvertToUnit(this.myTablePositions.myTomographyInformation.sliceDuration, Units.Instance._01s), 3);
            msg[26] = (byte)1;
            TableTools.fill(ref msg, 27, PlatinumTools.ConvertToUnit(this.myTablePositions.myTomographyInformation.sliceInterval, Units.Instance._01mm), 3);
            // A 40 ms delay, checked against isLazy when it fires. The array is already filled, so
            // the values are those at call time.
            PlatinumTimer myTimer = new PlatinumTimer();
            myTimer.Interval = 40;
            myTimer.AutoReset = false;
            myTimer.Elapsed += (sender, e) =>
            {
                if (!this.isLazy)
                    this.SendToPlatinumView(msg);
            };
            myTimer.Start();
        }


        /// <summary>
        /// Handles one packet whose byte 0 is its code and byte 1 its body length, or for code 128
        /// its hcode. The packet is first reported through NewPacketReceivedEvent and offered to
        /// the substitute answers. The built-in handling runs only if no substitute matched and the
        /// mock is not lazy.
        /// </summary>
        private void decryptEntirePacket(byte[] original)
        {
            // Log the transaction
            LinkedList<byte> originalPacket = BELVEVEXWorkstationProtocolImplementation.getOriginalBytes(original);
            if (this.NewPacketReceivedEvent != null)
                this.NewPacketReceivedEvent(this, new ObjectEventArgs<LinkedList<byte>>(originalPacket));

            // Stays true only when no substitute answer matched. Any match runs its Refresh and
            // turns off the built-in reply.
            bool automaticAnswerHasBeenSet = true;
            Refresh myRefresh;

            foreach (ConditionEvaluation ce in this.myAutomaticAnswersMap.Keys)
            {
                if (ce(originalPacket))
                {
                    this.myAutomaticAnswersMap.TryGetValue(ce, out myRefresh);
                    myRefresh();
                    automaticAnswerHasBeenSet = false;
                }
            }

            if (!this.isLazy)
            {

                if (automaticAnswerHasBeenSet)
                {
                    // original is the 512-byte copy made by decrypt, so reads past the end of the
                    // packet see zeros instead of failing.
                    int i = 0;
                    string codeHexadecimalForString = original[i].ToString();
                    int codeHexadecimal = Convert.ToInt32(codeHexadecimalForString);
                    // On passe à l'élément suivant - la valeur de la longueur du champs de données qui est interessante
                    string nextString = null;
                    // Body length. The entry loops below run while j is less than hCodeLength + 2.
                    int hCodeLength = original[i + 1];
                    int codeTmp = 0;

                    switch (codeHexadecimal)
                    {
                        case 0: // State request
                            // State answer: each requested HCode is echoed and followed by its
                            // value. Codes in 24..35 answer with 2 placeholder '?' bytes, and
                            // codes 10..16 with 7. Any code not listed gets no value bytes, and HCode
                            // 37 gets none unless the grid support HCode is known and a type is
                            // set.
                            LinkedList<byte> moverEtat = new LinkedList<byte>();
                            // Gathers the requested hcodes into a set, so a code requested twice
                            // is answered once.
                            HashSet<byte> hetCodes = getGETHCodes(original);
                            foreach (byte b in hetCodes)
                            {
                                moverEtat.AddLast(b);
                                switch (b)
                                {
                                    case 24:
                                    case 25:
                                    case 26:
                                    case 27:
                                    case 28:
                                    case 29:
                                    case 30:
                                    case 31:
                                    case 32:
                                    case 33:
                                    case 34:
                                    case 35:
                                        moverEtat.AddLast((byte)'?');
                                        moverEtat.AddLast((byte)'?');
                                        break;
                                    case 10:
                                    case 11:
                                    case 12:
                                    case 13:
                                    case 14:
                                    case 15:
                                    case 16:
                                        for (int m = 0; m < 7; m++)
                                        {
                                            moverEtat.AddLast((byte)'?');
                                        }
                                        break;
                                    case 19:
                                        moverEtat.AddLast(Convert.ToByte(this.myTablePositions.hasCompression));
                                        break;
                                    case 20:
                                        moverEtat.AddLast(Convert.ToByte(this.myTablePositions.hasLongPanel));
                                        break;
                                    case 23:
                                        // TID is a ushort written as one byte. Above 255,
                                        // Convert.ToByte throws, and decrypt's catch drops this
                                        // answer and the rest of the datagram.
                                        moverEtat.AddLast(Convert.ToByte(this.myTablePositions.TID));
                                        break;
                                    case 21:
                                        moverEtat.AddLast(Convert.ToByte(this.myTablePositions.machineType));
                                        break;
                                    case 37:
                                        if (knowsGridSupportHCode && myTablePositions.gridSupportType.HasValue)
                                            moverEtat.AddLast(Convert.ToByte(myTablePositions.gridSupportType));
                                        break;
                                    case 36:
                                        moverEtat.AddLast(Convert.ToByte(this.myTablePositions.isOptima));
                                        break;
                                    default:
                                        break;
                                }
                            }

                            // The count covers the echoed hcodes and their value bytes. Code 0
                            // then goes in front of it.
                            moverEtat.AddFirst(Convert.ToByte(moverEtat.Count()));
                            moverEtat.AddFirst((byte)0);
                            this.SendToPlatinumView(moverEtat.ToArray());
                            break;

                        // Acknowledges, then turns refreshes on unless the mock is inactive. The
                        // first refresh goes out on the refresh loop's next pass.
                        case 2: // Refresh subscription
                            this.sendAck();
                            this.refreshesSubscripted = true;
                            this.updateRefreshesStatus();
                            break;

                        // Echoes each requested hcode followed by its value in three signed bytes.
                        // Positions use the same scaling as the refresh packet. Unlike most
                        // requests, this one gets no ack.
                        case 3: // Positions request
                            LinkedList<byte> positionsAnswer = new LinkedList<byte>();
                            HashSet<byte> hPosCodes = getGETHCodes(original);

                            foreach (byte b in hPosCodes)
                            {
                                positionsAnswer.AddLast(b);
                                bool alreadyFilled = false;
                                switch (b)
                                {
                                    case 18:
                                        // Tracking is reported as 0 or 1 under hcode 18.
                                        codeTmp = Convert.ToInt32(myTablePositions.inTracking);
                                        break;
                                    case 24:
                                        codeTmp = Convert.ToInt32(Math.Round(myTablePositions.compressionForce.axisPosition / myTablePositions.compressionForce.unit.myMultiplyFactor * 10));
                                        break;
                                    case 5:
                                        codeTmp = Convert.ToInt32(Math.Round(myTablePositions.Column.axisPosition / myTablePositions.Column.unit.myMultiplyFactor * 10));
                                        break;
                                    case 25:
                                        codeTmp = Convert.ToInt32(Math.Round(myTablePositions.flapPanel.axisPosition / myTablePositions.flapPanel.unit.myMultiplyFactor * 10));
                                        break;
                                    case 14:
                                        codeTmp = Convert.ToInt32(Math.Round(myTablePositions.SID.axisPosition / myTablePositions.SID.unit.myMultiplyFactor * 10));
                                        break;
                                    case 2:
                                        codeTmp = Convert.ToInt32(Math.Round(myTablePositions.lifter.axisPosition / myTablePositions.lifter.unit.myMultiplyFactor * 10));
                                        break;
                                    case 1:
                                        codeTmp = Convert.ToInt32(Math.Round(myTablePositions.panelIO.axisPosition / myTablePositions.panelIO.unit.myMultiplyFactor * 10));
                                        break;
                                    case 0:
                                        codeTmp = Convert.ToInt32(Math.Round(myTablePositions.panelHF.axisPosition / myTablePositions.panelHF.unit.myMultiplyFactor * 10));
                                        break;
                                    case 3:
                                        codeTmp = Convert.ToInt32(Math.Round(myTablePositions.tilting.axisPosition / myTablePositions.tilting.unit.myMultiplyFactor * 10));
                                        break;
                                    case 9:
                                        codeTmp = Convert.ToInt32(Math.Round(myTablePositions.focal.axisPosition / myTablePositions.focal.unit.myMultiplyFactor * 10));
                                        break;
                                    case 10:
                                        codeTmp = Convert.ToInt32(Math.Round(myTablePositions.tube.axisPosition / myTablePositions.tube.unit.myMultiplyFactor * 10));
                                        break;
                                    case 20:
                                        codeTmp = Convert.ToInt32(myTablePositions.detectorOrientation);
                                        break;
                                    case 26:
                                        // Inputs are reported as 24 bits, all set except position
                                        // 1 when the service key is used and position 14 when
                                        // suspension is used. With only the service key, the first
                                        // byte is 191; with only suspension, the second byte is
                                        // 253.
                                        string inputsState = "";
                                        for (int k = 0; k < 24; k++)
                                        {
                                            if (myTablePositions.serviceKeyUsed && k == 1)
                                                inputsState += "0";
                                            else if (myTablePositions.suspensionUsed && k == 14)
                                                inputsState += "0";
                                            else
                                                inputsState += "1";
                                        }
                                        for (int k = 0; k < 3; k++)
                                        {
                                            positionsAnswer.AddLast(Convert.ToByte(inputsState.Substring(k * 8, 8), 2));
                                        }
                                        alreadyFilled = true;
                                        break;
                                    case 23:
                                        codeTmp = Convert.ToInt32(myTablePositions.isEmergencyButtonPressed);
                                        break;
                                    default:
                                        break;
                                }
                                // An hcode not matched above reuses codeTmp from the previous
                                // hcode, or 0 for the first one. If toSignedBytes throws, the
                                // hcode is echoed with no value bytes.
                                if (!alreadyFilled)
                                {
                                    try
                                    {
                                        foreach (byte b2 in TableTools.toSignedBytes(codeTmp, 3))
                                            positionsAnswer.AddLast(b2);
                                    }
                                    catch (Exception) { }
                                }
                            }

                            positionsAnswer.AddFirst(Convert.ToByte(positionsAnswer.Count()));
                            positionsAnswer.AddFirst((byte)3);
                            this.SendToPlatinumView(positionsAnswer.ToArray());
                            break;

                        // Acknowledges at once, then parses the targets into a new
                        // positionsToReach. 500 ms later it marks the preset ready and queues 128,
                        // 1, 7. A preset received while lazy is stored but never becomes ready.
                        case 4: // Table preset
                            this.sendAck();
                            this.positionsToReach = new TableConfiguration();
                            // Entries are four bytes: hcode at j, value at j+1 to j+3, next hcode
                            // at j+4, through the j++ inside plus j += 3. A body length of 8 puts
                            // entries at offsets 2 and 6.
                            for (int j = 2; j < hCodeLength + 2; j += 3)
                            {
                                byte tmpHcode = original[j];
                                j++;
                                switch (tmpHcode)
                                {
                                    case 5:
                                        this.positionsToReach.column = TableTools.toInt32(original, Convert.ToUInt32(j), 3);
                                        break;
                                    case 2:
                                        this.positionsToReach.lifterValue = TableTools.toInt32(original, Convert.ToUInt32(j), 3);
                                        break;
                                    case 1:
                                        this.positionsToReach.panelIO = TableTools.toInt32(original, Convert.ToUInt32(j), 3);
                                        break;
                                    case 0:
                                        this.positionsToReach.panelHF = TableTools.toInt32(original, Convert.ToUInt32(j), 3);
                                        break;
                                    case 3:
                                        this.positionsToReach.tiltingValue = TableTools.toInt32(original, Convert.ToUInt32(j), 3);
                                        break;
                                    case 9:
                                        this.positionsToReach.focal = TableTools.toInt32(original, Convert.ToUInt32(j), 3);
                                        break;
                                    case 10:
                                        this.positionsToReach.tube = TableTools.toInt32(original, Convert.ToUInt32(j), 3);
                                        break;
                                    case 19:
                                        // A value of 0 for hcode 19 selects direct mode; any other
                                        // value keeps tracking.
                                        this.positionsToReach.directMode = !Convert.ToBoolean(TableTools.toInt32(original, Convert.ToUInt32(j), 3));
                                        break;
                                    default:
                                        break;
                                }
                            }
                            PlatinumTimer pt = new PlatinumTimer();
                            pt.Interval = 500;
                            pt.AutoReset = false;
                            pt.Elapsed += (sender, e) =>
                                {
                                    if (!this.isLazy)
                                    {
                                        this.executeTableAPRWhenMovePressed = true;
                                        byte[] presetReady = new byte[3];
                                        presetReady[0] = 128;
                                        presetReady[1] = 0x01;
                                        presetReady[2] = 0x07;
                                        this.SendToPlatinumView(presetReady);
                                    }
                                };
                            pt.Start();
                            break;

                        // Acknowledges, stores the tomography parameters, then either reports the
                        // description back or prepares a start, depending on hcode 38.
                        case 8: // Tomography description
                            this.sendAck();

                            bool descriptionChanged = false;
                            bool startTomography = false;

                            // Same four-byte entry layout as the table preset.
                            for (int j = 2; j < hCodeLength + 2; j += 3)
                            {
                                byte tmpHcode = original[j];
                                j++;
                                switch (tmpHcode)
                                {
                                    case 38:
                                        // A value of 0 means the description changed; any other
                                        // value asks to start.
                                        if (!Convert.ToBoolean(TableTools.toInt32(original, Convert.ToUInt32(j), 3)))
                                            descriptionChanged = true;
                                        else
                                            startTomography = true;
                                        break;
                                    case 31:
                                        // Values arrive as three-byte integers and are stored as
                                        // UnitValue in _01mm, _01degrees or _01s.
                                        // sendCurrentTomographyInfos converts them back the same
                                        // way.
                                        this.myTablePositions.myTomographyInformation.focal = new UnitValue(TableTools.toInt32(original, Convert.ToUInt32(j), 3), Units.Instance._01mm);
                                        break;
                                    case 34:
                                        this.myTablePositions.myTomographyInformation.numberOfSlices = TableTools.toInt32(original, Convert.ToUInt32(j), 3);
                                        break;
                                    case 35:
                                        this.myTablePositions.myTomographyInformation.sliceAngle = new UnitValue(TableTools.toInt32(original, Convert.ToUInt32(j), 3), Units.Instance._01degrees);
                                        break;
                                    case 36:
                                        this.myTablePositions.myTomographyInformation.sliceDuration = new UnitValue(TableTools.toInt32(original, Convert.ToUInt32(j), 3), Units.Instance._01s);
                                        break;
                                    case 32:
                                        this.myTablePositions.myTomographyInformation.initialTOD = new UnitValue(TableTools.toInt32(original, Convert.ToUInt32(j), 3), Units.Instance._01mm);
                                        break;
                                    case 33:
                                        this.myTablePositions.myTomographyInformation.sliceInterval = new UnitValue(TableTools.toInt32(original, Convert.ToUInt32(j), 3), Units.Instance._01mm);
                                        break;
                                    default:
                                        break;
                                }
                            }
                            // Every description packet restarts the slice count, whether it starts
                            // an exam or not.
                            this.myTablePositions.myTomographyInformation.finishedSlices = 0;
                            // When a packet carries both kinds of hcode 38, the description report
                            // takes priority over the start.
                            if (descriptionChanged)
                            {
                                this.sendCurrentTomographyInfos();
                            }
                            else if (startTomography)
                            {
                                // A start builds a preset from the tomography focal with the tube
                                // set to -4. It then runs through the same move-held path as a
                                // table preset.
                                this.positionsToReach = new TableConfiguration();
                                this.positionsToReach.focal = this.myTablePositions.myTomographyInformation.focal.axisPosition;
                                this.positionsToReach.tube = -4;
                                this.positionsToReach.column += this.myTablePositions.Column.unit.myMultiplyFactor * 10;

                                PlatinumTimer tomoTimer = new PlatinumTimer();
                                tomoTimer.Interval = 500;
                                tomoTimer.AutoReset = false;
                                tomoTimer.Elapsed += (sender, e) =>
                                {
                                    if (!this.isLazy)
                                    {
                                        this.executeTableAPRWhenMovePressed = true;
                                        byte[] tomoReady = new byte[3];
                                        tomoReady[0] = 128;
                                        tomoReady[1] = 0x01;
                                        tomoReady[2] = 0x07;
                                        // The exam counts as running only once the ready packet is
                                        // queued. exposureEnds counts slices from then on.
                                        this.myTablePositions.isRunningTomographyExam = true;
                                        this.SendToPlatinumView(tomoReady);
                                    }
                                };
                                tomoTimer.Start();
                            }
                            break;

                        // Acknowledges, then applies any hcode 0 value as the new flip setting,
                        // which is echoed 600 ms later.
                        case 11: // Image rotation
                            this.sendAck();
                            for (int j = 2; j < hCodeLength + 2; j += 3)
                            {
                                byte tmpHcode = original[j];
                                j++;
                                if (tmpHcode == 0)
                                    this.setNewFlipsValue(TableTools.toInt32(original, Convert.ToUInt32(j), 3));
                            }
                            break;

                        case 14:
                        case 49: // Console information
                        case 60: // Error details request
                            // Acknowledged with no other effect.
                            this.sendAck();
                            break;

                        // Acknowledges, then applies collimator settings from four-byte entries.
                        case 21: // Collimator
                            this.sendAck();
                            for (int j = 2; j < hCodeLength + 2; j += 3)
                            {
                                byte tmpHcode = original[j];
                                j++;
                                switch (tmpHcode)
                                {
                                    case 40:
                                        // Hcode 40 toggles the light whatever its value is.
                                        this.myTablePositions.collimatorLight = !myTablePositions.collimatorLight;
                                        break;
                                    case 15:
                                        // Collimator sizes from this packet are stored in the mm
                                        // unit, while tablePresetEnded uses _01mm. The stored unit
                                        // decides how refreshes scale the value.
                                        this.myTablePositions.ColCross.axisPosition = TableTools.toInt32(original, Convert.ToUInt32(j), 3);
                                        this.myTablePositions.ColCross.unit = Units.Instance.mm;
                                        break;
                                    case 60:
                                        this.myTablePositions.ColIris.axisPosition = TableTools.toInt32(original, Convert.ToUInt32(j), 3);
                                        this.myTablePositions.ColIris.unit = Units.Instance.mm;
                                        break;
                                    case 25:
                                        this.myTablePositions.ColLong.axisPosition = TableTools.toInt32(original, Convert.ToUInt32(j), 3);
                                        this.myTablePositions.ColLong.unit = Units.Instance.mm;
                                        break;
                                    case 35:
                                        int manualColl = TableTools.toInt32(original, Convert.ToUInt32(j), 3);
                                        // A nonzero value selects manual collimation.
                                        this.myTablePositions.collimatorAuto = !Convert.ToBoolean(manualColl);
                                        break;
                                    case 30:
                                        // Received indexes 0 to 3 pick one of four configured
                                        // filters. Any other index leaves decodedFilter at 0
                                        // before conversion.
                                        ushort decodedFilter = 0;
                                        int receivedFilter = TableTools.toInt32(original, Convert.ToUInt32(j), 3);
                                        if (receivedFilter == 0)
                                            decodedFilter = Convert.ToUInt16(this.myApp.settings.zeroColFilter);
                                        else if (receivedFilter == 1)
                                            decodedFilter = Convert.ToUInt16(this.myApp.settings.oneColFilter);
                                        else if (receivedFilter == 2)
                                            decodedFilter = Convert.ToUInt16(this.myApp.settings.twoColFilter);
                                        else if (receivedFilter == 3)
                                            decodedFilter = Convert.ToUInt16(this.myApp.settings.threeColFilter);

                                        this.myTablePositions.collimatorFilter = ProtocolImplementation.fromIHMToGetCollimatorFilter(decodedFilter);

                                        break;
                                    default:
                                        break;
                                }
                            }
                            break;

                        // Acknowledges, then moves the grid support when hcode 0 is present.
                        case 24: // Grid support movement
                            this.sendAck();
                            for (int j = 2; j < hCodeLength + 2; j += 3)
                            {
                                byte tmpHcode = original[j];
                                j++;
                                if (tmpHcode == 0)
                                {
                                    // A value of 0 means the grid goes out.
                                    bool gridOut = TableTools.toInt32(original, Convert.ToUInt32(j), 3) == 0;
                                    // The support counts as motorized for machineType 2, or for
                                    // machineType 1 when gridSupportType is true.
                                    bool motorizedSupport = this.myTablePositions.machineType == 2
                                        || (this.myTablePositions.machineType == 1 && this.myTablePositions.gridSupportType == true);

                                    if (motorizedSupport)
                                    {
                                        // Motorized supports report 9 at once and settle after
                                        // 3000 ms on 14 when going out or 0 when coming in. Manual
                                        // supports jump straight to 3 or 0. The refresh packet
                                        // reports the value under hcode 35.
                                        this.myTablePositions.gridSupportPosition = 9;
                                        PlatinumTimer gridTimer = new PlatinumTimer();
                                        gridTimer.Interval = 3000;
                                        gridTimer.AutoReset = false;
                                        if (gridOut)
                                            gridTimer.Elapsed += (sender, e) => { this.myTablePositions.gridSupportPosition = 14; };
                                        else
                                            gridTimer.Elapsed += (sender, e) => { this.myTablePositions.gridSupportPosition = 0; };
                                        gridTimer.Start();
                                    }
                                    else if (gridOut)
                                    {
                                        this.myTablePositions.gridSupportPosition = 3;
                                    }
                                    else
                                    {
                                        this.myTablePositions.gridSupportPosition = 0;
                                    }
                                }
                            }
                            break;

                        // Answers each requested cassette hcode with a three-byte value and no
                        // ack. An unknown hcode repeats the previous value.
                        case 25: // Cassette request
                            LinkedList<byte> toSend = new LinkedList<byte>();
                            HashSet<byte> hMdCodes = getGETHCodes(original);

                            foreach (byte b in hMdCodes)
                            {
                                toSend.AddLast(b);
                                switch (b)
                                {
                                    case 4:
                                        // The current cut is reported zero-based.
                                        codeTmp = this.myTablePositions.currentCut - 1;
                                        break;
                                    case 2:
                                        codeTmp = this.myTablePositions.maxCuts;
                                        break;
                                    case 3:
                                        codeTmp = this.myTablePositions.selectedCuts;
                                        break;
                                    case 1:
                                        // Cross goes in the low byte and long times 256 above it,
                                        // so 24 and 30 give 24 + 7680 = 7704.
                                        codeTmp = this.myTablePositions.cassetteCross + this.myTablePositions.cassetteLong * 256;
                                        break;
                                    case 0:
                                        codeTmp = this.myTablePositions.cassettePosition;
                                        break;
                                }
                                try
                                {
                                    foreach (byte tmp in TableTools.toSignedBytes(codeTmp, 3))
                                    {
                                        toSend.AddLast(tmp);
                                    }
                                }
                                catch (Exception) { }
                            }
                            toSend.AddFirst(Convert.ToByte(toSend.Count()));
                            toSend.AddFirst((byte)25);
                            this.SendToPlatinumView(toSend.ToArray());
                            break;

                        // Acknowledges. Cassette holder changes apply only for machineType 2, and
                        // any change sends an update 500 ms later.
                        case 26: // Cassette holder
                            this.sendAck();
                            if (this.myTablePositions.machineType == 2)
                            {
                                bool automaticCassetteHolderDetectionHasBeenRefreshed = false;
                                for (int j = 2; j < hCodeLength + 2; j += 3)
                                {
                                    byte tmpHcode = original[j];
                                    j++;
                                    switch (tmpHcode)
                                    {
                                        case 0:
                                            // A new cassette position resets both the current and
                                            // the selected cuts to 1.
                                            this.myTablePositions.currentCut = 1;
                                            this.myTablePositions.selectedCuts = 1;
                                            this.myTablePositions.cassettePosition = TableTools.toInt32(original, Convert.ToUInt32(j), 3);
                                            automaticCassetteHolderDetectionHasBeenRefreshed = true;
                                            break;
                                        case 5:
                                            // Advances while currentCut is at most selectedCuts,
                                            // so with 2 selected it goes 1, 2, 3 and then stays at
                                            // 3.
                                            if (this.myTablePositions.currentCut <= this.myTablePositions.selectedCuts)
                                            {
                                                this.myTablePositions.currentCut++;
                                                automaticCassetteHolderDetectionHasBeenRefreshed = true;
                                            }
                                            break;
                                        case 2:
                                            this.myTablePositions.selectedCuts = TableTools.toInt32(original, Convert.ToUInt32(j), 3);
                                            automaticCassetteHolderDetectionHasBeenRefreshed = true;
                                            break;
                                        default:
                                            break;
                                    }
                                }

                                if (automaticCassetteHolderDetectionHasBeenRefreshed)
                                    this.sendSFDUpdate();
                            }
                            break;

                        // Answers with one byte per value and no ack. An unknown hcode repeats the
                        // previous value, and values above 255 throw in Convert.ToByte.
                        case 29: // Detector request
                            LinkedList<byte> detectorRequestAnswer = new LinkedList<byte>();
                            HashSet<byte> hDecCodes = getGETHCodes(original);

                            foreach (byte b in hDecCodes)
                            {
                                detectorRequestAnswer.AddLast(b);
                                switch (b)
                                {
                                    case 0:
                                        codeTmp = myTablePositions.detectorOrientation;
                                        break;
                                    case 2:
                                        codeTmp = myTablePositions.detectorPresent;
                                        break;
                                    case 1:
                                        codeTmp = myTablePositions.detectorPosition;
                                        break;
                                    default:
                                        break;
                                }
                                detectorRequestAnswer.AddLast(Convert.ToByte(codeTmp));
                            }

                            detectorRequestAnswer.AddFirst(Convert.ToByte(detectorRequestAnswer.Count()));
                            detectorRequestAnswer.AddFirst((byte)29);
                            this.SendToPlatinumView(detectorRequestAnswer.ToArray());

                            break;

                        // Acknowledges. Detector settings apply only for machineType 3. Entries
                        // here are two bytes, an hcode and a one-byte value, hence j++ in both
                        // places.
                        case 30: // Detector settings
                            this.sendAck();
                            if (this.myTablePositions.machineType == 3)
                            {
                                bool changedDetectorInfos = false;
                                for (int j = 2; j < hCodeLength + 2; j++)
                                {
                                    byte tmpHcode = original[j];
                                    j++;
                                    switch (tmpHcode)
                                    {
                                        case 0:
                                            this.myTablePositions.detectorOrientation = TableTools.toInt32(original, Convert.ToUInt32(j), 1);
                                            changedDetectorInfos = true;
                                            break;
                                        case 1:
                                            this.myTablePositions.detectorPosition = TableTools.toInt32(original, Convert.ToUInt32(j), 1);
                                            changedDetectorInfos = true;
                                            break;
                                        default:
                                            break;
                                    }
                                }
                                if (changedDetectorInfos)
                                {
                                    // Echoes the new detector state 500 ms later through the same
                                    // packet as fireDetectorEvent.
                                    this.fireDetectorEvent();
                                }
                            }
                            break;

                        // Always answers 48, 7, hcode 1 and the value 100 in six bytes, whatever
                        // the request holds, and sends no ack.
                        case 48: // Cassette carousel
                            LinkedList<byte> carouselAnswer = new LinkedList<byte>();
                            carouselAnswer.AddLast((byte)1);
                            foreach (byte b in TableTools.toSignedBytes(100, 6))
                                carouselAnswer.AddLast(b);
                            carouselAnswer.AddFirst(Convert.ToByte(carouselAnswer.Count()));
                            carouselAnswer.AddFirst((byte)48);
                            this.SendToPlatinumView(carouselAnswer.ToArray());
                            break;

                        // Acknowledges, then stores calibration limits from four-byte entries.
                        // Movement and the configuration request read these limits.
                        case 51: // Calibration values
                            this.sendAck();
                            for (int j = 2; j < hCodeLength + 2; j += 3)
                            {
                                byte tmpHcode = original[j];
                                j++;
                                switch (tmpHcode)
                                {
                                    case 30:
                                        this.myTablePositions.myTableCalibration.columnMax = TableTools.toInt32(original, Convert.ToUInt32(j), 3);
                                        break;
                                    case 28:
                                        this.myTablePositions.myTableCalibration.columnMin = TableTools.toInt32(original, Convert.ToUInt32(j), 3);
                                        break;
                                    case 47:
                                        this.myTablePositions.myTableCalibration.flatPanelMax = TableTools.toInt32(original, Convert.ToUInt32(j), 3);
                                        break;
                                    case 45:
                                        this.myTablePositions.myTableCalibration.flatPanelMin = TableTools.toInt32(original, Convert.ToUInt32(j), 3);
                                        break;
                                    case 118:
                                        // Any nonzero value sets gridSupportType to true, which
                                        // also decides whether a machineType 1 grid support is
                                        // motorized.
                                        this.myTablePositions.gridSupportType = Convert.ToBoolean(TableTools.toInt32(original, Convert.ToUInt32(j), 3));
                                        break;
                                    default:
                                        break;
                                }
                            }
                            break;

                        // Acknowledges and stores hcode 84, which the tomography configuration
                        // request reports back.
                        case 52: // Tomography calibration
                            this.sendAck();
                            for (int j = 2; j < hCodeLength + 2; j += 3)
                            {
                                byte tmpHcode = original[j];
                                j++;
                                if (tmpHcode == 84)
                                    this.myTablePositions.myTableCalibration.tomoAccelerationTime = TableTools.toInt32(original, Convert.ToUInt32(j), 3);
                            }
                            break;

                        // Answers imager type and mover status, one byte each, with no ack.
                        // Unknown hcodes repeat the previous value.
                        case 53: // Mover request
                            LinkedList<byte> moverMessageback = new LinkedList<byte>();
                            HashSet<byte> hCodesGEHT = getGETHCodes(original);

                            foreach (byte b in hCodesGEHT)
                            {
                                moverMessageback.AddLast(b);
                                switch (b)
                                {
                                    case 1:
                                        codeTmp = myTablePositions.imagerType;
                                        break;
                                    case 0:
                                        codeTmp = myTablePositions.moverStatus;
                                        break;
                                    default:
                                        break;
                                }
                                moverMessageback.AddLast(Convert.ToByte(codeTmp));
                            }

                            moverMessageback.AddFirst(Convert.ToByte(moverMessageback.Count()));
                            moverMessageback.AddFirst((byte)53);
                            this.SendToPlatinumView(moverMessageback.ToArray());
                            break;

                        // Acknowledges, then reads two-byte entries, each an hcode followed by one
                        // raw byte.
                        case 54: // Mover mode
                            this.sendAck();
                            for (int j = 2; j < hCodeLength + 2; j++)
                            {
                                byte tmpHcode = original[j];
                                j++;
                                switch (tmpHcode)
                                {
                                    case 1:
                                        this.myTablePositions.imagerType = original[j];
                                        break;
                                    case 2:
                                        this.myTablePositions.movementsInhibition1 = original[j];
                                        break;
                                    case 3:
                                        this.myTablePositions.movementsInhibition2 = original[j];
                                        break;
                                    case 0:
                                        this.myTablePositions.moverStatus = original[j];

                                        // Any status other than 5 ends a running tomography exam.
                                        if (this.myTablePositions.moverStatus != 5)
                                            this.myTablePositions.isRunningTomographyExam = false;

                                        // A pending preset survives only statuses 6 and 7; any
                                        // other status cancels it.
                                        if (this.positionsToReach != null && this.myTablePositions.moverStatus != 7 && this.myTablePositions.moverStatus != 6)
                                            this.resetTablePreset();
                                        break;
                                    default:
                                        break;
                                }
                            }
                            break;

                        // Movement packets get no ack. Each two-byte entry names an axis or input
                        // and gives one byte. For an axis, that byte sets the direction of one
                        // step per packet, of ten in position-over-factor terms, within the axis
                        // limits. The centering flags are applied after all entries.
                        case 55: // Movement
                            for (int j = 2; j < hCodeLength + 2; j++)
                            {
                                byte tmpHcode = original[j];
                                j++;
                                byte[] moveValue = new byte[1];
                                moveValue[0] = original[j];
                                // Only the sign matters for axes; for hcode 24, any nonzero value
                                // means pressed.
                                int direction = TableTools.toInt32(moveValue);
                                switch (tmpHcode)
                                {
                                    case 9:
                                        // Collimator axes use fixed limits: ColCross and ColLong
                                        // up to 430 and ColIris up to 630, in position-over-factor
                                        // terms. The lower test looks at the raw position and the
                                        // upper test at the scaled one.
                                        if (myTablePositions.ColCross.axisPosition > 0 && direction < 0)
                                            myTablePositions.ColCross.axisPosition -= myTablePositions.ColCross.unit.myMultiplyFactor * 10;
                                        else if (myTablePositions.ColCross.axisPosition / myTablePositions.ColCross.unit.myMultiplyFactor < 430 && direction > 0)
                                            myTablePositions.ColCross.axisPosition += myTablePositions.ColCross.unit.myMultiplyFactor * 10;
                                        break;
                                    case 11:
                                        if (myTablePositions.ColIris.axisPosition > 0 && direction < 0)
                                            myTablePositions.ColIris.axisPosition -= myTablePositions.ColIris.unit.myMultiplyFactor * 10;
                                        else if (myTablePositions.ColIris.axisPosition / myTablePositions.ColIris.unit.myMultiplyFactor < 630 && direction > 0)
                                            myTablePositions.ColIris.axisPosition += myTablePositions.ColIris.unit.myMultiplyFactor * 10;
                                        break;
                                    case 10:
                                        if (myTablePositions.ColLong.axisPosition > 0 && direction < 0)
                                            myTablePositions.ColLong.axisPosition -= myTablePositions.ColLong.unit.myMultiplyFactor * 10;
                                        else if (myTablePositions.ColLong.axisPosition / myTablePositions.ColLong.unit.myMultiplyFactor < 430 && direction > 0)
                                            myTablePositions.ColLong.axisPosition += myTablePositions.ColLong.unit.myMultiplyFactor * 10;
                                        break;
                                    case 4:
                                        // Calibration limits are stored ten times larger, hence
                                        // the / 10.0: a columnMin of 100 stops downward steps at
                                        // 10. In tracking mode, column and flap panel move
                                        // together, and only while the flap panel is inside its
                                        // own limits.
                                        if (myTablePositions.Column.axisPosition / myTablePositions.Column.unit.myMultiplyFactor > myTablePositions.myTableCalibration.columnMin / 10.0 && direction < 0)
                                        {
                                            if (myTablePositions.inTracking)
                                            {
                                                if (myTablePositions.flapPanel.axisPosition / myTablePositions.flapPanel.unit.myMultiplyFactor > myTablePositions.myTableCalibration.flatPanelMin / 10.0)
                                                {
                                                    myTablePositions.Column.axisPosition -= myTablePositions.Column.unit.myMultiplyFactor * 10;
                                                    myTablePositions.flapPanel.axisPosition -= myTablePositions.flapPanel.unit.myMultiplyFactor * 10;
                                                }
                                            }
                                            else
                                                myTablePositions.Column.axisPosition -= myTablePositions.Column.unit.myMultiplyFactor * 10;
                                        }
                                        else if (myTablePositions.Column.axisPosition / myTablePositions.Column.unit.myMultiplyFactor < myTablePositions.myTableCalibration.columnMax / 10.0 && direction > 0)
                                        {
                                            if (myTablePositions.inTracking)
                                            {
                                                if (myTablePositions.flapPanel.axisPosition / myTablePositions.flapPanel.unit.myMultiplyFactor < myTablePositions.myTableCalibration.flatPanelMax / 10.0)
                                                {
                                                    myTablePositions.Column.axisPosition += myTablePositions.Column.unit.myMultiplyFactor * 10;
                                                    myTablePositions.flapPanel.axisPosition += myTablePositions.flapPanel.unit.myMultiplyFactor * 10;
                                                }
                                            }
                                            else
                                                myTablePositions.Column.axisPosition += myTablePositions.Column.unit.myMultiplyFactor * 10;
                                        }
                                        break;
                                    case 2:
                                        // Lifter, panelHF, focal, tilting and panelIO follow the
                                        // same pattern: one step in the requested direction while
                                        // inside the calibrated range.
                                        if (myTablePositions.lifter.axisPosition / myTablePositions.lifter.unit.myMultiplyFactor > myTablePositions.myTableCalibration.lifterMin / 10.0 && direction < 0)
                                            myTablePositions.lifter.axisPosition -= myTablePositions.lifter.unit.myMultiplyFactor * 10;
                                        else if (myTablePositions.lifter.axisPosition / myTablePositions.lifter.unit.myMultiplyFactor < myTablePositions.myTableCalibration.lifterMax / 10.0 && direction > 0)
                                            myTablePositions.lifter.axisPosition += myTablePositions.lifter.unit.myMultiplyFactor * 10;
                                        break;
                                    case 0:
                                        if (myTablePositions.panelHF.axisPosition / myTablePositions.panelHF.unit.myMultiplyFactor > myTablePositions.myTableCalibration.panelHFMin / 10.0 && direction < 0)
                                            myTablePositions.panelHF.axisPosition -= myTablePositions.panelHF.unit.myMultiplyFactor * 10;
                                        else if (myTablePositions.panelHF.axisPosition / myTablePositions.panelHF.unit.myMultiplyFactor < myTablePositions.myTableCalibration.panelHFMax / 10.0 && direction > 0)
                                            myTablePositions.panelHF.axisPosition += myTablePositions.panelHF.unit.myMultiplyFactor * 10;
                                        break;
                                    case 6:
                                        if (myTablePositions.focal.axisPosition / myTablePositions.focal.unit.myMultiplyFactor > myTablePositions.myTableCalibration.focalMin / 10.0 && direction < 0)
                                            myTablePositions.focal.axisPosition -= myTablePositions.focal.unit.myMultiplyFactor * 10;
                                        else if (myTablePositions.focal.axisPosition / myTablePositions.focal.unit.myMultiplyFactor < myTablePositions.myTableCalibration.focalMax / 10.0 && direction > 0)
                                            myTablePositions.focal.axisPosition += myTablePositions.focal.unit.myMultiplyFactor * 10;
                                        // A focal change alters SID, so it is recomputed after
                                        // every focal entry, moved or not.
                                        this.updateSID();
                                        break;
                                    case 3:
                                        if (myTablePositions.tilting.axisPosition / myTablePositions.tilting.unit.myMultiplyFactor > myTablePositions.myTableCalibration.tiltingMin / 10.0 && direction < 0)
                                            myTablePositions.tilting.axisPosition -= myTablePositions.tilting.unit.myMultiplyFactor * 10;
                                        else if (myTablePositions.tilting.axisPosition / myTablePositions.tilting.unit.myMultiplyFactor < myTablePositions.myTableCalibration.tiltingMax / 10.0 && direction > 0)
                                            myTablePositions.tilting.axisPosition += myTablePositions.tilting.unit.myMultiplyFactor * 10;
                                        break;
                                    case 1:
                                        if (myTablePositions.panelIO.axisPosition / myTablePositions.panelIO.unit.myMultiplyFactor > myTablePositions.myTableCalibration.panelIOMin / 10.0 && direction < 0)
                                            myTablePositions.panelIO.axisPosition -= myTablePositions.panelIO.unit.myMultiplyFactor * 10;
                                        else if (myTablePositions.panelIO.axisPosition / myTablePositions.panelIO.unit.myMultiplyFactor < myTablePositions.myTableCalibration.panelIOMax / 10.0 && direction > 0)
                                            myTablePositions.panelIO.axisPosition += myTablePositions.panelIO.unit.myMultiplyFactor * 10;
                                        break;
                                    case 5:
                                        // In tracking mode, the flap panel moves opposite to the
                                        // tube, and the step is blocked when the flap panel is at
                                        // the limit it would move toward.
                                        if (myTablePositions.tube.axisPosition / myTablePositions.tube.unit.myMultiplyFactor > myTablePositions.myTableCalibration.tubeMin / 10.0 && direction < 0)
                                        {
                                            if (myTablePositions.inTracking)
                                            {
                                                if (myTablePositions.flapPanel.axisPosition / myTablePositions.flapPanel.unit.myMultiplyFactor < myTablePositions.myTableCalibration.flatPanelMax / 10.0)
                                                {
                                                    myTablePositions.tube.axisPosition -= myTablePositions.tube.unit.myMultiplyFactor * 10;
                                                    myTablePositions.flapPanel.axisPosition += myTablePositions.flapPanel.unit.myMultiplyFactor * 10;
                                                }
                                            }
                                            else
                                                myTablePositions.tube.axisPosition -= myTablePositions.tube.unit.myMultiplyFactor * 10;
                                        }
                                        else if (myTablePositions.tube.axisPosition / myTablePositions.tube.unit.myMultiplyFactor < myTablePositions.myTableCalibration.tubeMax / 10.0 && direction > 0)
                                        {
                                            if (myTablePositions.inTracking)
                                            {
                                                if (myTablePositions.flapPanel.axisPosition / myTablePositions.flapPanel.unit.myMultiplyFactor > myTablePositions.myTableCalibration.flatPanelMin / 10.0)
                                                {
                                                    myTablePositions.tube.axisPosition += myTablePositions.tube.unit.myMultiplyFactor * 10;
                                                    myTablePositions.flapPanel.axisPosition -= myTablePositions.flapPanel.unit.myMultiplyFactor * 10;
                                                }
                                            }
                                            else
                                                myTablePositions.tube.axisPosition += myTablePositions.tube.unit.myMultiplyFactor * 10;
                                        }
                                        this.updateSID();
                                        break;
                                    case 23:
                                        // The byte is written in binary and padded on the left
                                        // with 1s to eight characters, so index 7 is bit 0 and
                                        // index 5 is bit 2. Value 4 gives 11111100: bit 0 clear
                                        // enables preparation and bit 2 set disables scopy. A
                                        // packet is sent only when the state differs from the last
                                        // one reported.
                                        string inputBits = Convert.ToString(moveValue[0], 2);
                                        while (inputBits.Count() < 8)
                                            inputBits = "1" + inputBits;

                                        if (inputBits.Substring(7, 1).Equals("1") && myTablePositions.lastPrepOutputEnabled)
                                            this.preparationOutputEnabled(false);
                                        else if (inputBits.Substring(7, 1).Equals("0") && !myTablePositions.lastPrepOutputEnabled)
                                            this.preparationOutputEnabled(true);

                                        if (inputBits.Substring(5, 1).Equals("1") && myTablePositions.lastScopyOutputEnabled)
                                            this.scopyOutputEnabled(false);
                                        else if (inputBits.Substring(5, 1).Equals("0") && !myTablePositions.lastScopyOutputEnabled)
                                            this.scopyOutputEnabled(true);
                                        break;
                                    case 24:
                                        // Hcode 24 is the move input. Pressed with a ready preset
                                        // and an armed failure, it sends 128, 255, 0 and drops the
                                        // preset. Pressed otherwise, it starts the preset timer
                                        // with the time left. Released while the timer runs, it
                                        // stops the timer and keeps the remainder.
                                        bool movePressed = Convert.ToBoolean(direction);
                                        if (this.executeTableAPRWhenMovePressed && this.nextResultFailure && movePressed)
                                        {
                                            byte[] failureMsg = new byte[3];
                                            failureMsg[0] = 128;
                                            failureMsg[1] = 0xFF; // Error
                                            failureMsg[2] = 0x00;
                                            this.SendToPlatinumView(failureMsg);
                                            this.executeTableAPRWhenMovePressed = false;
                                            this.positionsToReach = null;
                                            this.nextResultFailure = false;
                                        }
                                        else if (this.executeTableAPRWhenMovePressed && movePressed && !this.myTablePreset.Enabled)
                                        {
                                            // Pressing again while the timer already runs does not
                                            // restart it.
                                            this.movePressedTime = DateTime.Now;
                                            this.myTablePreset.Interval = this.remainingPresetTime;
                                            this.myTablePreset.Start();
                                        }
                                        else if (this.executeTableAPRWhenMovePressed && !movePressed && this.myTablePreset.Enabled)
                                        {
                                            TimeSpan pressedDuration = DateTime.Now.Subtract(this.movePressedTime);
                                            // Holding for 1200 ms and releasing leaves 1800 ms, so
                                            // the next press completes the preset 1800 ms later.
                                            this.remainingPresetTime -= Convert.ToInt32(pressedDuration.TotalMilliseconds);
                                            this.myTablePreset.Stop();
                                        }
                                        break;
                                    default:
                                        break;
                                }
                            }

                            // Each movement packet moves every flagged axis one step closer to
                            // zero, whatever axes the packet itself named.
                            if (this.isCenteringLongitudinalPanel)
                                centerAnAxis(ref this.myTablePositions.panelHF);
                            if (this.isCenteringTransversalPanel)
                                centerAnAxis(ref this.myTablePositions.panelIO);
                            if (this.isCenteringTube)
                                centerAnAxis(ref this.myTablePositions.tube);
                            if (this.isCenteringTilting)
                                centerAnAxis(ref this.myTablePositions.tilting);
                            if (this.isAligningAxis)
                            {
                                centerAnAxis(ref this.myTablePositions.tube);
                                centerAnAxis(ref this.myTablePositions.Column);
                                centerAnAxis(ref this.myTablePositions.flapPanel);
                                // Alignment ends only when all three values are exactly zero,
                                // which centerAnAxis reaches by snapping values within five factor
                                // units to 0. Tracking is then switched back on.
                                if (this.myTablePositions.tube.axisPosition == 0 && this.myTablePositions.Column.axisPosition == 0 && this.myTablePositions.flapPanel.axisPosition == 0)
                                {
                                    this.isAligningAxis = false;
                                    this.myTablePositions.inTracking = true;
                                }
                                this.updateSID();
                            }
                            break;

                        // Acknowledges, then sets tracking, light and centering flags from
                        // two-byte entries. Axes only move on later movement packets.
                        case 56: // Centering
                            this.sendAck();
                            for (int j = 2; j < hCodeLength + 2; j++)
                            {
                                byte tmpHcode = original[j];
                                j++;
                                switch (tmpHcode)
                                {
                                    case 4:
                                        // Hcode 4 turns tracking off whatever its value.
                                        myTablePositions.inTracking = false;
                                        break;
                                    case 5:
                                        myTablePositions.collimatorLight = Convert.ToBoolean(original[j]);
                                        break;
                                    case 1:
                                        this.isAligningAxis = Convert.ToBoolean(original[j]);
                                        break;
                                    case 10:
                                        this.isCenteringLongitudinalPanel = Convert.ToBoolean(original[j]);
                                        break;
                                    case 3:
                                        this.isCenteringTransversalPanel = Convert.ToBoolean(original[j]);
                                        break;
                                    case 11:
                                        this.isCenteringTube = Convert.ToBoolean(original[j]);
                                        break;
                                    case 2:
                                        this.isCenteringTilting = Convert.ToBoolean(original[j]);
                                        break;
                                    default:
                                        break;
                                }
                            }
                            break;

                        // Answers each requested hcode with three signed bytes and no ack. It
                        // reports calibration limits, fixed constants for several hcodes, and 3600
                        // for any hcode not listed.
                        case 57: // Configuration request
                            LinkedList<byte> configurationAnswer = new LinkedList<byte>();
                            HashSet<byte> hConfCodes = getGETHCodes(original);

                            foreach (byte b in hConfCodes)
                            {
                                configurationAnswer.AddLast(b);
                                switch (b)
                                {
                                    case 0:
                                        codeTmp = myTablePositions.myTableCalibration.panelHFMin;
                                        break;
                                    case 2:
                                        codeTmp = myTablePositions.myTableCalibration.panelHFMax;
                                        break;
                                    case 4:
                                        codeTmp = Convert.ToInt32(myTablePositions.hasLongPanel);
                                        break;
                                    case 8:
                                        codeTmp = myTablePositions.myTableCalibration.panelIOMin;
                                        break;
                                    case 10:
                                        codeTmp = myTablePositions.myTableCalibration.panelIOMax;
                                        break;
                                    case 17:
                                        codeTmp = myTablePositions.myTableCalibration.lifterMax;
                                        break;
                                    case 19:
                                        codeTmp = myTablePositions.myTableCalibration.lifterMin;
                                        break;
                                    case 22:
                                        codeTmp = myTablePositions.myTableCalibration.tiltingMin;
                                        break;
                                    case 24:
                                        codeTmp = myTablePositions.myTableCalibration.tiltingMax;
                                        break;
                                    case 28:
                                        codeTmp = myTablePositions.myTableCalibration.columnMin;
                                        break;
                                    case 30:
                                        codeTmp = myTablePositions.myTableCalibration.columnMax;
                                        break;
                                    case 34:
                                        codeTmp = myTablePositions.myTableCalibration.tubeMin;
                                        break;
                                    case 36:
                                        codeTmp = myTablePositions.myTableCalibration.tubeMax;
                                        break;
                                    case 43:
                                        codeTmp = myTablePositions.myTableCalibration.focalMin;
                                        break;
                                    case 44:
                                        codeTmp = myTablePositions.myTableCalibration.focalMax;
                                        break;
                                    case 45:
                                        codeTmp = myTablePositions.myTableCalibration.flatPanelMin;
                                        break;
                                    case 47:
                                        codeTmp = myTablePositions.myTableCalibration.flatPanelMax;
                                        break;
                                    case 38:
                                    case 59:
                                    case 60:
                                    case 71:
                                    case 79:
                                    case 80:
                                    case 81:
                                    case 98:
                                    case 101:
                                    case 102:
                                    case 106:
                                    case 107:
                                    case 108:
                                    case 113:
                                    case 114:
                                    case 115:
                                    case 116:
                                    case 117:
                                    case 118:
                                    case 119:
                                        codeTmp = 1;
                                        break;
                                    case 49:
                                    case 50:
                                    case 109:
                                    case 110:
                                    case 111:
                                    case 112:
                                        codeTmp = 2;
                                        break;
                                    case 72:
                                        codeTmp = Convert.ToInt32(myTablePositions.hasCompression);
                                        break;
                                    case 77:
                                        codeTmp = Convert.ToInt32(myTablePositions.startupCassetteType);
                                        break;
                                    case 78:
                                        codeTmp = Convert.ToInt32(myTablePositions.machineType);
                                        break;
                                    case 86:
                                        codeTmp = 0;
                                        break;
                                    case 120:
                                        if (myTablePositions.gridSupportType.HasValue)
                                            codeTmp = Convert.ToInt32(myTablePositions.gridSupportType.Value);
                                        else
                                            codeTmp = Convert.ToInt32(false);
                                        break;
                                    default:
                                        codeTmp = 3600;
                                        break;
                                }
                                try
                                {
                                    foreach (byte b2 in TableTools.toSignedBytes(codeTmp, 3))
                                        configurationAnswer.AddLast(b2);
                                }
                                catch (Exception) { }
                            }

                            configurationAnswer.AddFirst(Convert.ToByte(configurationAnswer.Count()));
                            configurationAnswer.AddFirst((byte)57);
                            this.SendToPlatinumView(configurationAnswer.ToArray());
                            break;

                        // Answers with three-byte values and no ack. Hcodes not listed have no
                        // default, so they repeat the previous value, or 0 for the first.
                        case 58: // Tomography configuration request
                            LinkedList<byte> tomoConfigurationAnswer = new LinkedList<byte>();
                            HashSet<byte> hTomoCodes = getGETHCodes(original);

                            foreach (byte b in hTomoCodes)
                            {
                                tomoConfigurationAnswer.AddLast(b);
                                switch (b)
                                {
                                    case 0:
                                    case 1:
                                    case 8:
                                    case 10:
                                    case 14:
                                    case 19:
                                    case 20:
                                    case 27:
                                    case 28:
                                    case 29:
                                    case 36:
                                    case 38:
                                    case 39:
                                    case 46:
                                    case 48:
                                    case 49:
                                    case 56:
                                    case 58:
                                    case 62:
                                    case 67:
                                    case 68:
                                    case 75:
                                    case 76:
                                    case 77:
                                    case 83:
                                        codeTmp = 100;
                                        break;
                                    case 2:
                                    case 3:
                                    case 12:
                                    case 13:
                                    case 21:
                                    case 22:
                                    case 30:
                                    case 31:
                                    case 40:
                                    case 41:
                                    case 50:
                                    case 51:
                                    case 60:
                                    case 61:
                                    case 69:
                                    case 70:
                                    case 79:
                                    case 80:
                                        codeTmp = 1;
                                        break;
                                    case 84:
                                        codeTmp = myTablePositions.myTableCalibration.tomoAccelerationTime;
                                        break;
                                }
                                try
                                {
                                    foreach (byte b2 in TableTools.toSignedBytes(codeTmp, 3))
                                        tomoConfigurationAnswer.AddLast(b2);
                                }
                                catch (Exception) { }
                            }

                            tomoConfigurationAnswer.AddFirst(Convert.ToByte(tomoConfigurationAnswer.Count()));
                            tomoConfigurationAnswer.AddFirst((byte)58);
                            this.SendToPlatinumView(tomoConfigurationAnswer.ToArray());
                            break;

                        // Fixed three-byte packets: byte 1 is the hcode and byte 2 its value,
                        // matching the length of 3 that decrypt uses for this code.
                        case 128:
                            nextString = original[i + 1].ToString();
                            int codeTmp2 = Convert.ToInt32(nextString); // this is the HCODE
                            nextString = original[i + 2].ToString();
                            int codeTmp3 = Convert.ToInt32(nextString); // this is the value

                            switch (codeTmp2)
                            {
                                case 0x01: // DATA CODE
                                    this.sendAck(); // ACK
                                    // Value 38 ends a running tomography and cancels any pending
                                    // preset.
                                    if (codeTmp3 == 38)
                                    {
                                        this.myTablePositions.isRunningTomographyExam = false;
                                        this.resetTablePreset();
                                    }
                                    break;
                            }
                            break;

                        default:
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Moves an axis toward zero by five factor units per call and snaps it to 0 once it is
        /// within that distance. With a factor of 1, 12 becomes 7, then 2, then 0.
        /// </summary>
        private static void centerAnAxis(ref AxisPositions toMove)
        {
            if (toMove.axisPosition > -toMove.unit.myMultiplyFactor * 5 && toMove.axisPosition < toMove.unit.myMultiplyFactor * 5)
                toMove.axisPosition = 0;
            else if (toMove.axisPosition > 0)
                toMove.axisPosition -= toMove.unit.myMultiplyFactor * 5;
            else if (toMove.axisPosition < 0)
                toMove.axisPosition += toMove.unit.myMultiplyFactor * 5;
        }

        /// <summary>
        /// Reads the hcode list of a request: byte 1 is the count and the hcodes follow from byte
        /// 2, one byte each. Duplicates collapse in the set. A count of 0 gives an empty set, and
        /// the answer then holds only its code and a zero length.
        /// </summary>
        private static HashSet<byte> getGETHCodes(byte[] original)
        {
            HashSet<byte> hCodes = new HashSet<byte>();
            int i = 2;
            byte howManyHCodes = original[1];
            while (howManyHCodes > 0)
            {
                hCodes.Add(original[i]);
                howManyHCodes--;
                i++;
            }
            return hCodes;
        }

        /// <summary>
        /// Same packet and 500 ms delay as fireDetectorEvent, with values read at call time and the
        /// lazy check made when the timer fires.
        /// </summary>
        public void sendDetectorUpdate()
        {
            byte[] detectEvent = new byte[8];

            detectEvent[0] = (byte)28;
            detectEvent[1] = 0x06; // SIX HCODES
            detectEvent[2] = (byte)0; // Hcode Orientation
            detectEvent[3] = Convert.ToByte(this.myTablePositions.detectorOrientation);
            detectEvent[4] = (byte)1; // Hcode Position
            detectEvent[5] = Convert.ToByte(this.myTablePositions.detectorPosition);
            detectEvent[6] = (byte)2; // Hcode Presence
            detectEvent[7] = Convert.ToByte(this.myTablePositions.detectorPresent);

            PlatinumTimer myTimer = new PlatinumTimer();
            myTimer.Interval = 500;
            myTimer.AutoReset = false;
            myTimer.Elapsed += (sender, e) =>
            {
                if (!this.isLazy)
                    this.SendToPlatinumView(detectEvent);
            };
            myTimer.Start();
        }

        /// <summary>
        /// Queues, 500 ms later unless lazy, a 22-byte code-27 packet with body length 20. The body
        /// is five four-byte entries: hcodes 4 (current cut, zero-based), 1 (cassette cross and
        /// long in the last two bytes), 0 (cassette position), 2 (max cuts) and 3 (selected cuts).
        /// Each value must fit in one byte, or Convert.ToByte throws before the timer starts.
        /// </summary>
        public void sendSFDUpdate()
        {
            byte[] msg = new byte[22];
            msg[0] = 27;
            msg[1] = 20;
            msg[2] = 4;
            msg[3] = 0;
            msg[4] = 0;
            msg[5] = Convert.ToByte(this.myTablePositions.currentCut - 1);
            msg[6] = 1;
            msg[7] = 0;
            msg[8] = Convert.ToByte(this.myTablePositions.cassetteCross);
            msg[9] = Convert.ToByte(this.myTablePositions.cassetteLong);
            msg[10] = 0;
            msg[11] = 0;
            msg[12] = 0;
            msg[13] = Convert.ToByte(this.myTablePositions.cassettePosition);
            msg[14] = 2;
            msg[15] = 0;
            msg[16] = 0;
            msg[17] = Convert.ToByte(this.myTablePositions.maxCuts);
            msg[18] = 3;
            msg[19] = 0;
            msg[20] = 0;
            msg[21] = Convert.ToByte(this.myTablePositions.selectedCuts);

            PlatinumTimer myTimer = new PlatinumTimer();
            myTimer.Interval = 500;
            myTimer.AutoReset = false;
            myTimer.Elapsed += (sender, e) =>
            {
                if (!this.isLazy)
                    this.SendToPlatinumView(msg);
            };
            myTimer.Start();
        }

        /// <summary>
        /// Splits a datagram into packets and handles them in order. Code 0x80 packets are three
        /// bytes; others are two header bytes plus the body length from byte 1. A datagram 2, 0,
        /// 128, 1, 38 is handled as a refresh subscription followed by a code-128 packet. A packet
        /// longer than the bytes left is logged when verbose and dropped, together with everything
        /// after it.
        /// </summary>
        private void decrypt(byte[] original, int totalSize)
        {
            try
            {
                string codeHexadecimalForString = original[0].ToString();
                int codeHexadecimal = Convert.ToInt32(codeHexadecimalForString);
                int eom;

                if (codeHexadecimal == 0x80)
                {
                    eom = 3;
                }
                else
                {
                    // On passe à l'élément suivant - la valeur de la longueur du champs de données qui est interessante
                    codeHexadecimalForString = original[1].ToString();
                    int hCodeLength = Convert.ToInt32(codeHexadecimalForString);
                    // A zero body length is logged when verbose but still handled, as a two-byte
                    // packet.
                    if (hCodeLength == 0 && this.verboseDebug)
                        Console.WriteLine("Illegal packet received" + TableTools.toString(original, totalSize));
                    eom = hCodeLength + 2;
                }
                if (totalSize < eom)
                {
                    if (this.verboseDebug)
                        Console.WriteLine("Packet trop court - MoverMock");
                }
                else
                {
                    // Fixed 512-byte copies. Packets and remainders come from a receive of at most
                    // 257 bytes, so they fit, and the unused tail reads as zeros.
                    byte[] buffer = new byte[512];
                    byte[] remain = new byte[512];
                    int i = 0;
                    int j = 0;
                    while (i < eom)
                    {
                        buffer[j] = original[i];
                        i++;
                        j++;
                    }
                    // An exception from the handler goes to the catch below and skips the rest of
                    // the datagram.
                    decryptEntirePacket(buffer);
                    if (eom < totalSize)
                    {
                        j = 0;
                        while (i < totalSize)
                        {
                            remain[j] = original[i];
                            i++;
                            j++;
                        }
                        // Recurses on the bytes after this packet, with j as their count, until
                        // the datagram is used up.
                        this.decrypt(remain, j);
                    }
                }
            }
            catch (Exception e)
            {
                if (this.verboseDebug)
                    Console.WriteLine(PlatinumTools.getEntireExceptionMessage(e));
            }
        }

        /// <summary>
        /// A new grid support type also resets the reported support position to 0.
        /// </summary>
        public void setGridSupportType(bool? type)
        {
            this.myTablePositions.gridSupportType = type;
            this.myTablePositions.gridSupportPosition = 0;
        }

        /// <summary>
        /// Expects "cross x long", such as 24x30, which gives cassetteCross 24 and cassetteLong 30.
        /// A string without 'x' throws on dimensions[1], and a part that is not a number throws
        /// FormatException.
        /// </summary>
        public void setCassetteFormat(string format)
        {
            string[] dimensions = format.Split(new char[] { 'x' });
            this.myTablePositions.cassetteCross = Convert.ToInt32(dimensions[0]);
            this.myTablePositions.cassetteLong = Convert.ToInt32(dimensions[1]);
        }

        /// <summary>
        /// Replaces the tube axis with a new AxisPositions in the given unit, then recomputes SID
        /// from it.
        /// </summary>
        public void setTubePosition(UnitValue v)
        {
            this.myTablePositions.tube = new AxisPositions(v.axisPosition, v.unit, 0);
            this.updateSID();
        }

        /// <summary>
        /// Recomputes SID from focal and tube angle only while the tube is within ±50 in
        /// position-over-factor terms, treated as degrees. Outside that range SID keeps its last
        /// value. Focal 1000 and tube 45 give 1000 / cos 45° ≈ 1414.2, stored in the mm unit.
        /// </summary>
        private void updateSID()
        {
            double currentTubePosition = this.myTablePositions.tube.axisPosition / this.myTablePositions.tube.unit.myMultiplyFactor;
            if (currentTubePosition > -50 && currentTubePosition < 50)
            {
                this.myTablePositions.SID.axisPosition = this.myTablePositions.focal.axisPosition / this.myTablePositions.focal.unit.myMultiplyFactor / Math.Cos(PlatinumTools.degreesToRadians(this.myTablePositions.tube.axisPosition / this.myTablePositions.tube.unit.myMultiplyFactor));
                this.myTablePositions.SID.unit = Units.Instance.mm;
            }
        }
    }
}
