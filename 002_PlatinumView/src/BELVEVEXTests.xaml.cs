/*
 * Provides a WPF test page that plays the BELVEVEX side of the protocol against PlatinumView
 * through BELVEVEXMock, injecting hand-built byte packets and waiting for PlatinumView's replies.
 * Incoming packets reach packetReceived, which sorts them by their leading bytes and signals one
 * AutoResetEvent per reply kind. The senders reset the matching event, send, and then block on it
 * with a timeout. Connecting first opens the mock and runs a fixed handshake on a background
 * thread. After that, each test button runs executeTest on its own BackgroundWorker, keyed by the
 * button's name, and executeTestEnded colours that button from the TestResult; run-all queues the
 * buttons found in the layout through PlatinumProcess.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using System.Timers;

namespace PlatinumView
{
    /// <summary>
    /// Tests for BELVEVEX
    /// </summary>
    public partial class BELVEVEXTests : Page, IDisposable
    {
        /// <summary>
        /// Runs the run-all queue. After each test, executeTestEnded reports answer 0 to it, which
        /// is the answer each queued step registers before starting its worker.
        /// </summary>
        private PlatinumProcess myTestsProcess = new PlatinumProcess(true);
        public App myApp = (App)Application.Current;
        private TableService myTableService = TableService.Instance;
        /// <summary>
        /// Shared mover simulator. initializeTest sets its next preset result and its emergency and
        /// suspension flags, and HourglassReset toggles its lazy mode.
        /// </summary>
        private MoverMock mover = MoverMock.Instance;
        /// <summary>
        /// Plays the device. SendToPlatinumView injects packets into PlatinumView, and
        /// NewPacketReceivedEvent hands PlatinumView's packets to packetReceived. Its lazy flag
        /// makes packetReceived answer some 128-coded packets with an acknowledge.
        /// </summary>
        private BELVEVEXMock mock = new BELVEVEXMock();

        /// <summary>
        /// Button backgrounds for a failed, passed or inconclusive result. The constructor sets
        /// them, taking green and red from the application resources.
        /// </summary>
        private SolidColorBrush green;
        private SolidColorBrush red;
        private SolidColorBrush white;

        /// <summary>
        /// One auto-reset flag per reply kind, set only by packetReceived. An AutoResetEvent stays
        /// signalled until one wait consumes it, so every sender resets its flag before sending;
        /// otherwise a reply left over from an earlier exchange could satisfy the new wait.
        /// </summary>
        private AutoResetEvent deviceInfoReceived = new AutoResetEvent(false);
        private AutoResetEvent ackReceived = new AutoResetEvent(false);
        private AutoResetEvent getPositionsReceived = new AutoResetEvent(false);
        private AutoResetEvent getGridPositionReceived = new AutoResetEvent(false);
        private AutoResetEvent getFlipsReceived = new AutoResetEvent(false);
        private AutoResetEvent flipsEventReceived = new AutoResetEvent(false);
        private AutoResetEvent positionNotReachedReceived = new AutoResetEvent(false);
        private AutoResetEvent positionReachedReceived = new AutoResetEvent(false);
        private AutoResetEvent outOfRangeReceived = new AutoResetEvent(false);
        private AutoResetEvent busyReceived = new AutoResetEvent(false);

        /// <summary>
        /// Database connection read by getHighestTableID. It is replaced whenever the application
        /// reports that the database was found.
        /// </summary>
        private PlatinumDataConnection myConn = new PlatinumDataConnection();

        /// <summary>
        ///  handle communications with BELVEVEX 
        /// </summary>
        private static object packetLocker = new object();
        /// <summary>
        /// Classifies each packet from PlatinumView by its first one to three bytes, then signals
        /// the matching flag or replies directly. A packet matching no branch is ignored. The
        /// static lock serialises handling across all instances of the page. A packet shorter than
        /// the bytes a branch reads makes ElementAt throw, and the catch logs it and drops the
        /// packet.
        /// </summary>
        private void packetReceived(object sender, ObjectEventArgs<LinkedList<byte>> e)
        {
            try
            {
                lock (packetLocker)
                {
                    if (myApp.BELVEVEXSocketVerboseMessages)
                    {
                        Console.WriteLine("Received : " + TableTools.toString(e.myParam.ToArray(), e.myParam.Count()));
                    }
                    // This is checked before the other 128 branches. So 128/1/x with x not 0, and
                    // every 128/2/x, only get an acknowledge in lazy mode and signal nothing;
                    // 128/1/0 falls through to positionReached below.
                    if (e.myParam.ElementAt(0) == 128 && ((e.myParam.ElementAt(1) == 1 && e.myParam.ElementAt(2) != 0) || e.myParam.ElementAt(1) == 2))
                    {
                        if (mock.isLazy) sendAck(0);
                    }
                    else if (e.myParam.ElementAt(0) == 127)
                    {
                        // An incoming ping is answered with a ping built by sendPing.
                        sendPing();
                    }
                    else if (e.myParam.ElementAt(0) == 0)
                    {
                        deviceInfoReceived.Set();
                    }
                    else if (e.myParam.ElementAt(0) == 128 && e.myParam.ElementAt(1) == 0 && e.myParam.ElementAt(2) == 0)
                    {
                        ackReceived.Set();
                    }
                    else if (e.myParam.ElementAt(0) == 128 && e.myParam.ElementAt(1) == 0 && e.myParam.ElementAt(2) == 1)
                    {
                        busyReceived.Set();
                    }
                    else if (e.myParam.ElementAt(0) == 3)
                    {
                        getPositionsReceived.Set();
                    }
                    else if (e.myParam.ElementAt(0) == 23)
                    {
                        getGridPositionReceived.Set();
                    }
                    else if (e.myParam.ElementAt(0) == 10)
                    {
                        getFlipsReceived.Set();
                    }
                    else if (e.myParam.ElementAt(0) == 9)
                    {
                        flipsEventReceived.Set();
                    }
                    else if (e.myParam.ElementAt(0) == 128 && e.myParam.ElementAt(1) == 1 && e.myParam.ElementAt(2) == 0)
                    {
                        positionReachedReceived.Set();
                    }
                    else if (e.myParam.ElementAt(0) == 128 && e.myParam.ElementAt(1) == 255 && e.myParam.ElementAt(2) == 0)
                    {
                        positionNotReachedReceived.Set();
                    }
                    else if (e.myParam.ElementAt(0) == 128 && e.myParam.ElementAt(1) == 255 && e.myParam.ElementAt(2) == 2)
                    {
                        outOfRangeReceived.Set();
                    }
                }
            }
            catch (Exception o)
            {
                Console.WriteLine("Unexpected : " + PlatinumTools.getEntireExceptionMessage(o));
            }
        }
        /// <summary>
        /// Closes the current connection and opens a new one with getDatabaseConnection(false), but
        /// only if the application reports a database. When none is found, the field keeps the
        /// connection just closed.
        /// </summary>
        private void widgetsDependance_BDDConnection(object sender, EventArgs e)
        {
            if(myConn != null)
            {
                DatabaseManager.Instance.closeDatabaseConnection(myConn);
            }
            if(myApp.isDatabaseFound())
            {
                myConn = DatabaseManager.Instance.getDatabaseConnection(false);
            }
        }
        /// <summary>
        /// FindResource throws if a brush key is absent. The handler is subscribed to DatabaseFound
        /// and also called once directly, so the page holds a connection even when the database was
        /// found before the page was built.
        /// </summary>
        public BELVEVEXTests()
        {
            InitializeComponent();
            green = (SolidColorBrush)myApp.FindResource("greenColorDynamic");
            red = (SolidColorBrush)myApp.FindResource("redErrors");
            white = new SolidColorBrush(Colors.White);
            myApp.DatabaseFound += new App.DatabaseFoundHandler(widgetsDependance_BDDConnection);
            widgetsDependance_BDDConnection(this, new EventArgs());
        }

        /// <summary>
        /// Establish connexion with BELVEVEX
        /// </summary>
        private void BELVEVEXClientEstablishesConnexion()
        {
            // Mover communications are opened first (nothing happens if they are already open),
            // then the BELVEVEX handshake is played.
            Console.WriteLine("Establishing connexion with BELVEVEX...");
            connectToMover(true); 
            connectToBELVEVEX();
        }
        /// <summary>
        /// Plays the handshake as six request/reply steps: reset the flag, send, wait up to 1 s.
        /// The WaitOne results are not checked, so a missing reply only delays the next step, and
        /// the final assertion on TableService decides the outcome.
        /// </summary>
        private void connectToBELVEVEX()
        {
            deviceInfoReceived.Reset();
            sendDeviceInfoPacket();
            deviceInfoReceived.WaitOne(1000);

            ackReceived.Reset();
            sendSubscriptionPacket();
            ackReceived.WaitOne(1000);

            // The set holds codes 3 and 14. A HashSet keeps each code once, so the count byte
            // written by sendGetPositions matches the codes that follow it.
            HashSet<byte> positions = new HashSet<byte>();
            positions.Add(3);
            positions.Add(14);            
            getPositionsReceived.Reset();
            sendGetPositions(positions);
            getPositionsReceived.WaitOne(1000);

            getGridPositionReceived.Reset();
            sendGetGridPosition();
            getGridPositionReceived.WaitOne(1000);

            getFlipsReceived.Reset();
            sendGetImageFlips();
            getFlipsReceived.WaitOne(1000);

            // ackReceived is reset again because an acknowledge to the subscription that came
            // after its 1 s wait would otherwise still be signalled here.
            ackReceived.Reset();
            sendMAGEnabled(false);
            ackReceived.WaitOne(1000);

            // If this assertion throws, the exception leaves connectInit on the background worker.
            Assert.IsTrue(TableService.Instance.isBELVEVEXHardwareConnectionInitiated());
            Console.WriteLine("Connexion with BELVEVEX established");
        }
        /// <summary>
        /// Builds 3, count, then each code. For codes {3, 14} the packet is 3, 2, 3, 14.
        /// Convert.ToByte throws OverflowException for more than 255 codes.
        /// </summary>
        private void sendGetPositions(HashSet<byte> HCodes)
        {
            LinkedList<byte> data = new LinkedList<byte>();
            data.AddLast(3); //GetPositions

            data.AddLast(Convert.ToByte(HCodes.Count()));
            foreach(byte type in HCodes)
            {
                data.AddLast(type); //1<->183 la valeur de l'enum HomogeneEntry
            }
            mock.SendToPlatinumView(data.ToArray());
        }
        /// <summary>
        /// Code 0, then 6, then six payload bytes. In these packets byte 1 is the number of bytes
        /// after the two header bytes, as sendOldTablePresetPacket computes explicitly.
        /// </summary>
        private void sendDeviceInfoPacket()
        {
            byte[] buffer = new byte[8]{0, 6, 1, 2, 3, 4, 5, 6};
            mock.SendToPlatinumView(buffer);
        }
        /// <summary>
        /// 11 bytes, zero apart from the code and the length 9. sendInitiatorPing differs only in
        /// its last byte.
        /// </summary>
        private void sendPing()
        {
            byte[] buffer = new byte[11];
            buffer[0] = 127; //ping
            buffer[1] = 9; //commonHeaderLen

            mock.SendToPlatinumView(buffer);
        }
        private void sendInitiatorPing()
        {
            byte[] buffer = new byte[11];
            buffer[0] = 127; //ping
            buffer[1] = 9; //commonHeaderLen
            buffer[10] = 2; //cause = initiator = 2

            mock.SendToPlatinumView(buffer);
        }
        /// <summary>
        /// A single 4-byte entry whose last byte carries the flag. For true the packet is 24, 4, 0,
        /// 0, 0, 1.
        /// </summary>
        private void setGridPosition(bool required)
        {
            byte[] buffer = new byte[6];
            buffer[0] = 24;//itemCode IsGridPresent
            buffer[1] = 4;
            buffer[5] = System.Convert.ToByte(required);
            mock.SendToPlatinumView(buffer);
        }
        private void sendGetGridPosition()
        {
            byte[] buffer = new byte[3];
            buffer[0] = 23; //itemCode GetIsGridPresent
            buffer[1] = 1;

            mock.SendToPlatinumView(buffer);
        }
        /// <summary>
        /// Same shape as setGridPosition, with code 21 and parameter byte 42. For false the packet
        /// is 21, 4, 42, 0, 0, 0.
        /// </summary>
        private void sendMAGEnabled(bool enabled)
        {
            byte[] buffer = new byte[6]{21, 4, 42, 0, 0, 0};
            buffer[5] = System.Convert.ToByte(enabled);

            mock.SendToPlatinumView(buffer);
        }
        private void sendGetImageFlips()
        {
            byte[] buffer = new byte[3];
            buffer[0] = 10; //itemCode BELVEVEX_GET_IMAGE_FLIPS
            buffer[1] = 1;

            mock.SendToPlatinumView(buffer);
        }
        /// <summary>
        /// Subscription request with a fixed 8-byte body and no variable part.
        /// </summary>
        private void sendSubscriptionPacket()
        {
            byte[] buffer = new byte[10];
            buffer[0] = 2; //itemCode BELVEVEX_SUBSCRIBE_WITH_OPTIONS
            buffer[1] = 8;
            buffer[2] = 34;
            buffer[3] = 0;
            buffer[4] = 0;
            buffer[5] = 100;
            buffer[6] = 23;
            buffer[7] = 0;
            buffer[8] = 0;
            buffer[9] = 10;

            mock.SendToPlatinumView(buffer);
        }
        /// <summary>
        /// The acknowledge bytes come from
        /// BELVEVEXWorkstationProtocolImplementation.getAcknowledge, with lastByte passed through.
        /// Every caller here passes 0.
        /// </summary>
        private void sendAck(byte lastByte)
        {
            byte[] buffer = BELVEVEXWorkstationProtocolImplementation.getAcknowledge(lastByte);

            mock.SendToPlatinumView(buffer);
        }

        /// <summary>
        /// Changes the mover link only when it differs from the requested state; otherwise it
        /// returns at once. Each change waits a fixed 6 s before asserting the new state, so a
        /// connect or disconnect adds at least 6 s to a test.
        /// </summary>
        private void connectToMover(bool connect)
        {
            if(connect && !myTableService.isHardwareConnectionInitiated())
            {
                myTableService.openCommunications();
                Thread.Sleep(6000);
                Assert.IsTrue(myTableService.isHardwareConnectionInitiated());
                Console.WriteLine("Connected to the mover!");
            }
            else if(!connect && myTableService.isHardwareConnectionInitiated())
            {
                myTableService.closeCommunications();
                Thread.Sleep(6000);
                Assert.IsFalse(myTableService.isHardwareConnectionInitiated());
                Console.WriteLine("Disconnected from the mover!");
            }
        }
        /// <summary>
        /// Same pattern for the generator simulator. After starting, it waits GeneRefreshTime plus
        /// 500 ms before checking isConnected (a setting of 1000 gives 1500 ms). Stopping waits 500
        /// ms.
        /// </summary>
        private void connectToGenerator(bool connect)
        {
            if(connect && !GeneratorService.Instance.isConnected())
            {
                GeneratorService.Instance.StartSimulation();
                Thread.Sleep(System.Convert.ToInt32(myApp.settings.GeneRefreshTime) + 500);
                Assert.IsTrue(GeneratorService.Instance.isConnected());
                Console.WriteLine("Connected to the generator!");
            }
            else if(!connect && GeneratorService.Instance.isConnected())
            {
                GeneratorService.Instance.StopSimulation();
                Thread.Sleep(500);
                Assert.IsFalse(GeneratorService.Instance.isConnected());
                Console.WriteLine("Disconnected from the generator!");
            }
        }

        /// <summary>
        /// Returns the largest id among all stored table APR configurations, or 0 when there are
        /// none; ids 3, 7 and 5 give 7. Callers treat 0 as inconclusive, and the wrong-preset tests
        /// use id + 1, which is larger than every stored id.
        /// </summary>
        private uint getHighestTableID()
        {
            uint id = 0;
            uint oneID;
            foreach(TableConfiguration table in myConn.getAllTableAPR())
            {
                oneID = Convert.ToUInt32(table.id);
                if(oneID > id)
                {
                    id = oneID;
                }
            }
            return id;
        }

        /// <summary>
        /// Code 8 with one entry: parameter 3 and a 3-byte value of 0. This is the same entry
        /// startStitchingExam appends when withReadyEvent is true.
        /// </summary>
        private void sendBELVEVEXReadyForNextStep()
        {
            byte[] buffer = new byte[6];//containing trajectoryPosition
            buffer[0] = 8;//containing trajectoryPosition
            buffer[1] = 4;
            buffer[2] = 3;
            byte[] tmp = TableTools.toSignedBytes(0, 3);
            int j = 0;
            for (int i = 3; i < 6; i++)
            {
                buffer[i] = tmp[j];
                j++;
            }
            mock.SendToPlatinumView(buffer);
        }
        /// <summary>
        /// Builds a code-8 packet of 4-byte entries, each a parameter byte followed by a 3-byte
        /// value from TableTools.toSignedBytes: 0/stepLength, 1/1687, 2/nbSteps, 4/TOD, and 3/0
        /// when withReadyEvent is set. Four entries give 2 + 16 = 18 bytes with length byte 16;
        /// five give 22 bytes and 20.
        /// </summary>
        private void startStitchingExam(int TOD, int stepLength, int nbSteps, bool withReadyEvent)
        {
            byte[] buffer;
            if (withReadyEvent)
            {
                buffer = new byte[22];
            }
            else
            {
                buffer = new byte[18];
            }

            buffer[0] = 8;
            if (withReadyEvent)
            {
                buffer[1] = 20;
            }
            else
            {
                buffer[1] = 16;
            }
            buffer[2] = 0;
            // Each loop copies the first three bytes of tmp into an entry's value slot. The slots
            // start at 3, 7, 11, 15 and 19, stepping by 4 to skip each parameter byte.
            byte[] tmp = TableTools.toSignedBytes(stepLength, 3);
            int j = 0;
            for (int i = 3; i < 6; i++)
            {
                buffer[i] = tmp[j];
                j++;
            }
            buffer[6] = 1;
            tmp = TableTools.toSignedBytes(Convert.ToInt32(1687), 3);
            j = 0;
            for (int i = 7; i < 10; i++)
            {
                buffer[i] = tmp[j];
                j++;
            }
            buffer[10] = 2;
            tmp = TableTools.toSignedBytes(nbSteps, 3);
            j = 0;
            for (int i = 11; i < 14; i++)
            {
                buffer[i] = tmp[j];
                j++;
            }
            buffer[14] = 4;
            tmp = TableTools.toSignedBytes(TOD, 3);
            j = 0;
            for (int i = 15; i < 18; i++)
            {
                buffer[i] = tmp[j];
                j++;
            }
            if (withReadyEvent)
            {
                buffer[18] = 3;
                tmp = TableTools.toSignedBytes(0, 3);
                j = 0;
                for (int i = 19; i < 22; i++)
                {
                    buffer[i] = tmp[j];
                    j++;
                }
            }
            mock.SendToPlatinumView(buffer);
        }
        /// <summary>
        /// Code 4, length 4, parameter 22, then the id as a 3-byte signed value. Convert.ToInt32
        /// throws OverflowException for ids above int.MaxValue.
        /// </summary>
        private void sendTablePresetPacket(uint id)
        {
            byte[] buffer = new byte[6];//containing trajectoryPosition
            buffer[0] = 4;//containing trajectoryPosition
            buffer[1] = 4;
            buffer[2] = 22;
            byte[] tmp = TableTools.toSignedBytes(Convert.ToInt32(id), 3);
            int j = 0;
            for (int i = 3; i < 6; i++)
            {
                buffer[i] = tmp[j];
                j++;
            }
            mock.SendToPlatinumView(buffer);
        }
        /// <summary>
        /// Builds a code-4 preset from the optional values. The size is two header bytes plus one
        /// INT32_SIZE-long entry per value present. Each entry is a parameter byte (3 for tilt, 14
        /// for sidMm) followed by the value times ten in 3 bytes, so 90 and 1100 are written as 900
        /// and 11000. With both values present, byte 1 is 2 × INT32_SIZE.
        /// </summary>
        private void sendOldTablePresetPacket(uint? tiltingDegrees, uint? sidMm)
        {
            byte size = 2;
            if (tiltingDegrees.HasValue) size += BELVEVEXWorkstationProtocolImplementation.INT32_SIZE;
            if (sidMm.HasValue) size += BELVEVEXWorkstationProtocolImplementation.INT32_SIZE;
            byte[] buffer = new byte[size];//containing trajectoryPosition
            buffer[0] = 4;//containing trajectoryPosition
            buffer[1] = System.Convert.ToByte(size - 2);
            if (tiltingDegrees.HasValue)
            {
                buffer[2] = 3;
                TableTools.fill(ref buffer, 3, Convert.ToInt32(tiltingDegrees * 10), 3);
            }
            if (sidMm.HasValue)
            {
                buffer[2 + BELVEVEXWorkstationProtocolImplementation.INT32_SIZE] = 14;
                TableTools.fill(ref buffer, 3 + BELVEVEXWorkstationProtocolImplementation.INT32_SIZE, Convert.ToInt32(sidMm * 10), 3);
            }
            mock.SendToPlatinumView(buffer);
        }

        /// <summary>
        /// Delegates for code run on the UI thread: Refresh for actions and RefreshReturn for
        /// reading control values. The worker thread needs them because WPF controls may only be
        /// touched on their dispatcher thread.
        /// </summary>
        private delegate void Refresh();
        private delegate object RefreshReturn();

    #region tests
        /// <summary>
        /// bacicstart tests
        /// </summary>
        private void executeTest(object sender, DoWorkEventArgs e)
        {
            // This runs on a BackgroundWorker thread, so the page is disabled through the UI
            // dispatcher; executeTestEnded re-enables it.
            PlatinumTools.UIThreadExecution(DispatcherPriority.Send, new Refresh(delegate() { this.IsEnabled = false; }));
            
            // The worker argument is the clicked button's Name, and it selects the scenario by
            // exact string match. A name that matches no branch sends nothing and is reported as
            // passed.
            string testname = Convert.ToString(e.Argument);
            try
            {
            bool isInconclusive = false;
            Console.WriteLine(testname + " :");

            #region TablePresetWithoutCom
            // No InitialConditions field is set here. Lazy mode acknowledges PlatinumView's
            // position packets, and the preset for the highest stored id must be answered busy
            // within 500 ms.
            if (testname.Equals("CheckCorrectTablePresetWithoutCommunication"))
            {
                InitialConditions init = new InitialConditions();
                initializeTest(init);
                mock.setLazy(true);
                uint id = getHighestTableID();
                if(id == 0)
                {
                    isInconclusive = true;
                }
                else
                {
                    busyReceived.Reset();
                    sendTablePresetPacket(id);
                    if (busyReceived.WaitOne(500) == false) Assert.Fail("Nothing received");
                }
            }
            #endregion
            else if (testname.Equals("CheckCorrectTablePresetWithCommunication1"))
            {
                // Reading the delay box may fail. The swallowed exception leaves the value null,
                // which sends at once, just like an empty or 0 delay.
                string presetIDDelay = null;
                try { presetIDDelay = PlatinumTools.SynchronousUIThreadExecution<string>(new RefreshReturn(delegate() { return (this.presetIDDelay.Text); }), ""); }
                catch (Exception) { }
                if (string.IsNullOrEmpty(presetIDDelay) || presetIDDelay.Equals("0"))
                {
                    sendTablePresetID();
                }
                else
                {
                    // The delay box holds seconds: 5 gives a one-shot 5000 ms timer whose Elapsed
                    // handler runs the preset sequence. A non-numeric value makes Convert.ToInt32
                    // throw, and the test is recorded with that error.
                    int timerInterval = System.Convert.ToInt32(presetIDDelay) * 1000;
                    PlatinumTimer d1 = new PlatinumTimer();
                    d1.Interval = timerInterval;
                    d1.AutoReset = false;
                    d1.Elapsed += delegate(object sender2, ElapsedEventArgs e2)
                    {
                        sendTablePresetID();
                    };
                    d1.Start();
                }
            }
            else if (testname.Equals("CheckCorrectTablePresetWithCommunication2"))
            {
                #region TablePresetWithCom/with tableAPR/
                // Same as the first preset test but with the mover connected and table APR
                // bypassed; busy is still the expected reply.
                InitialConditions init = new InitialConditions();
                init.moverConnected = true;
                init.bypassTableAPR = true;
                initializeTest(init);
                mock.setLazy(true);
                uint id = getHighestTableID();
                if(id == 0)
                {
                    isInconclusive = true;
                }
                else
                {
                    busyReceived.Reset();
                    sendTablePresetPacket(id);
                    if (busyReceived.WaitOne(500) == false) Assert.Fail("Nothing received");
                }
                #endregion
            }
            #region wrongTablePresetWithoutCom
            else if (testname.Equals("CheckWrongTablePresetWithoutCommunication"))
            {
                InitialConditions init = new InitialConditions();
                initializeTest(init);
                mock.setLazy(true);
                uint id = getHighestTableID();
                if(id == 0)
                {
                    isInconclusive = true;
                }
                else
                {
                    busyReceived.Reset();
                    // id + 1 is above every stored id, so the preset names no table. Without the
                    // mover the expected reply is busy.
                    sendTablePresetPacket(id + 1);
                    if (busyReceived.WaitOne(500) == false) Assert.Fail("Nothing received");
                }
            }
            #endregion
            #region wrongTablePresetWithCom
            else if (testname.Equals("CheckWrongTablePresetWithCommunication"))
            {
                InitialConditions init = new InitialConditions();
                init.moverConnected = true;
                initializeTest(init);
                mock.setLazy(true);
                uint id = getHighestTableID();
                if(id == 0)
                {
                    isInconclusive = true;
                }
                else
                {
                    // With the mover connected, the same unknown id must instead be answered out
                    // of range.
                    outOfRangeReceived.Reset();
                    sendTablePresetPacket(id + 1);
                    if (outOfRangeReceived.WaitOne(500) == false) Assert.Fail("Nothing received");
                }
            }
            #endregion

            #region ......
            else if (testname.Equals("CheckSuspension"))
            {
                // The suspension and emergency cases connect the mover and generator and set the
                // matching flag on the mover simulator through initializeTest. They then expect
                // busy for a valid preset.
                InitialConditions init = new InitialConditions();
                init.moverConnected = true;
                init.generatorConnected = true;
                init.suspensionUsed = true;
                initializeTest(init);
                mock.setLazy(true);
                uint id = getHighestTableID();
                if(id == 0)
                {
                    isInconclusive = true;
                }
                else
                {
                    busyReceived.Reset();
                    sendTablePresetPacket(id);
                    if (busyReceived.WaitOne(500) == false) Assert.Fail("Nothing received");
                }
            }
            else if (testname.Equals("CheckEmergency"))
            {
                InitialConditions init = new InitialConditions();
                init.moverConnected = true;
                init.generatorConnected = true;
                init.emergencyButton = true;
                initializeTest(init);
                mock.setLazy(true);
                uint id = getHighestTableID();
                if(id == 0)
                {
                    isInconclusive = true;
                }
                else
                {
                    busyReceived.Reset();
                    sendTablePresetPacket(id);
                    if (busyReceived.WaitOne(500) == false) Assert.Fail("Nothing received");
                }
            }
            else if (testname.Equals("CheckStitchingStartup"))
            {
                #region TablePresetWithCom

                // Any failure here, whether reading the delay box or parsing it, falls back to
                // sending the stitching startup immediately.
                try
                {

                    string presetIDDelay = PlatinumTools.SynchronousUIThreadExecution<string>(new RefreshReturn(delegate() { return (this.stitchingStartupDelay.Text); }), "");
                    if (string.IsNullOrEmpty(presetIDDelay) || presetIDDelay.Equals("0"))
                    {
                        sendStitchingStartup();
                    }
                    else
                    {
                        int timerInterval = System.Convert.ToInt32(presetIDDelay) * 1000;
                        PlatinumTimer d1 = new PlatinumTimer();
                        d1.Interval = timerInterval;
                        d1.AutoReset = false;
                        d1.Elapsed += delegate(object sender2, ElapsedEventArgs e2)
                        {
                            sendStitchingStartup();
                        };
                        d1.Start();
                    }
                }
                catch (Exception)
                {
                    sendStitchingStartup();
                }
                #endregion
            }
            else if (testname.Equals("CheckStitchingProcess"))
            {
                // These three send a single packet and check no reply.
                sendBELVEVEXReadyForNextStep();               
            }
            else if (testname.Equals("CheckNextStitchingStep"))
            {
                sendBELVEVEXNextStitchingStep();
            }
            else if (testname.Equals("CheckTomoStart"))
            {
                sendBELVEVEXTomoStart();
            }
            else if (testname.Equals("CheckAbort"))
            {
                // Same delay-or-immediate pattern as stitching startup, driven by the abortDelay
                // box.
                try
                {
                    string presetIDDelay = PlatinumTools.SynchronousUIThreadExecution<string>(new RefreshReturn(delegate() { return (this.abortDelay.Text); }), "");
                    if (string.IsNullOrEmpty(presetIDDelay) || presetIDDelay.Equals("0"))
                    {
                        sendBELVEVEXPlanAbort();
                    }
                    else
                    {
                        int timerInterval = System.Convert.ToInt32(presetIDDelay) * 1000;
                        PlatinumTimer d1 = new PlatinumTimer();
                        d1.Interval = timerInterval;
                        d1.AutoReset = false;
                        d1.Elapsed += delegate(object sender2, ElapsedEventArgs e2)
                        {
                            sendBELVEVEXPlanAbort();
                        };
                        d1.Start();
                    }
                }
                catch (Exception)
                {
                    sendBELVEVEXPlanAbort();
                }
            }
            else if (testname.Equals("Ping"))
            {
                sendInitiatorPing();
            }
            else if (testname.Equals("ClassicTableAPR"))
            {
                // Classic preset with 90 and 1100 and the grid flag from the check box;
                // sendTablePreset asserts the replies.
                mock.setLazy(true);
                bool gridRequired = PlatinumTools.SynchronousUIThreadExecution<bool>(new RefreshReturn(delegate() { return (System.Convert.ToBoolean(this.gridRequiredClassic.IsChecked)); }), "");
                sendTablePreset(gridRequired, 90u, 1100u);
            }
            else if (testname.Equals("TableAPROverload"))
            {
                // The first sendTablePreset returns after up to 1.5 s of waits, and only then is
                // the timer created. The second preset therefore goes out 3 s after that.
                mock.setLazy(true);
                sendTablePreset(true, 90u, 1100u);
                PlatinumTimer d1 = new PlatinumTimer();
                d1.Interval = 3000;
                d1.AutoReset = false;
                d1.Elapsed += delegate(object sender2, ElapsedEventArgs e2)
                {
                    sendTablePreset(true, 20u, 1300u);
                };
                d1.Start();
            }
            else if (testname.Equals("HourglassReset"))
            {
                // Orders three events with the mover simulator in lazy mode: an old-style preset
                // now, the grid flag at 500 ms, and at 3000 ms a full preset sequence followed by
                // taking the mover out of lazy mode. Unlike sendTablePreset, the replies to the
                // first preset are not awaited.
                mock.setLazy(true);
                MoverMock.Instance.setLazy(true);
                ackReceived.Reset();
                busyReceived.Reset();
                sendOldTablePresetPacket(90u, 1100u);
                PlatinumTimer d1 = new PlatinumTimer();
                d1.Interval = 500;
                d1.AutoReset = false;
                d1.Elapsed += delegate(object sender2, ElapsedEventArgs e2)
                {
                    setGridPosition(true);
                };
                d1.Start();
                PlatinumTimer d2 = new PlatinumTimer();
                d2.Interval = 3000;
                d2.AutoReset = false;
                d2.Elapsed += delegate(object sender2, ElapsedEventArgs e2)
                {
                    sendTablePreset(true, 20u, 1300u);
                    MoverMock.Instance.setLazy(false);
                };
                d2.Start();
            }
            else if (testname.Equals("SendLIH"))
            {
                // Simulates the LIH input on TableService. If PlatinumView's flips event (code 9)
                // arrives within 500 ms it is acknowledged; no reply is not counted as a failure.
                flipsEventReceived.Reset();
                myTableService.lihPressed(this, new BoolEventArgs(true));
                if (flipsEventReceived.WaitOne(500)) sendAck(0);
            }
            else if (testname.Equals("SendCollimatorFilter"))
            {
                // The array starts at 14 bytes for three entries. Without blades only the filter
                // entry is written and the array is cut to 6 bytes, so the length byte is 12 or 4.
                // The blade entries carry the value 4000.
                byte[] buffer = new byte[14];
                buffer[0] = 21;//Collimator filter positions
                bool bladesChecked = PlatinumTools.SynchronousUIThreadExecution<bool>(new RefreshReturn(delegate() { return (System.Convert.ToBoolean(this.withBladesPosition.IsChecked)); }), "");
                int filterNumber = PlatinumTools.SynchronousUIThreadExecution<int>(new RefreshReturn(delegate() { return (System.Convert.ToInt32(this.FilterNumber.Text)); }), "");
                if(bladesChecked)
                {
                    buffer[1] = 12;//len
                    buffer[2] = 30;//Param type is BEAMFILTERSELECT
                    TableTools.fill(ref buffer, 3, filterNumber, 3);
                    buffer[6] = 15;//Param type is COLL_BLADES_X_DELTA1_MM
                    TableTools.fill(ref buffer, 7, 4000, 3);
                    buffer[10] = 25;//Param type is COLL_BLADES_X_DELTA2_MM
                    TableTools.fill(ref buffer, 11, 4000, 3);
                }
                else
                {
                    buffer[1] = 4;//len
                    buffer[2] = 30;//Param type is BEAMFILTERSELECT
                    TableTools.fill(ref buffer, 3, filterNumber, 3);
                    Array.Resize(ref buffer, 6);
                }
                mock.SendToPlatinumView(buffer);
            }
            else if (testname.Equals("GetCollimatorFilter"))
            {
                // Fixed 5-byte request whose length byte, 3, covers bytes 2 to 4.
                byte[] buffer = new byte[5];
                buffer[0] = 22;//BELVEVEX_TABLE_GET_PARAM_SET_ACK
                buffer[1] = 3;
                buffer[2] = 2;
                buffer[3] = 0;
                buffer[4] = 1;
                mock.SendToPlatinumView(buffer);
            }
            else if (testname.Equals("GreaterSize"))
            {
                InitialConditions init = new InitialConditions();
                init.moverConnected = true;
                init.generatorConnected = true;
                initializeTest(init);
                mock.setLazy(true);
                // The length byte is 255, the largest a byte can hold, yet 256 value bytes follow
                // it. The packet is first passed to the protocol's sendSETPacket, then injected
                // through the mock 6 s later.
                byte[] packet = new byte[258];
                packet[0] = 25;//BELVEVEX_SEND_PATIENT_MEASURES
                packet[1] = 255;
                for(int i = 2; i < 258; i++)
                {
                    packet[i] = 3;//Thickness
                }
                BELVEVEXWorkstationProtocolImplementation.Instance.sendSETPacket(packet, null, false);
                Thread.Sleep(6000);
                mock.SendToPlatinumView(packet);
            }
            else if (testname.Equals("SwitchGrid"))
            {
                // required is false when myGridSupportState is 0 or 4 and true for any other
                // state. It is written as 0 or 1 into the 3-byte value at offset 3.
                bool required = true;
                if(myTableService.myGridSupportState == 0
                    || myTableService.myGridSupportState == 4)
                {
                    required = false;
                }
                int required1 = Convert.ToInt32(required);
                Console.WriteLine("required = " + required1);
                
                byte[] buffer = new byte[6];
                buffer[0] = 24;//IsGridPresent
                buffer[1] = 4;
                buffer[2] = 0;//SetGridPresentPacket
                TableTools.fill(ref buffer, 3, required1, 3);
                mock.SendToPlatinumView(buffer);
            }
            #endregion
            
            // Reached only when no exception escaped the scenario. The result carries no error,
            // plus the inconclusive flag set when no table id was found.
            TestResult result = new TestResult(Convert.ToString(e.Argument), null, isInconclusive);
            e.Result = result;
            }
            catch(Exception err)
            {
                // Any exception escaping the scenario becomes the test's error and turns its
                // button red.
                TestResult result = new TestResult(Convert.ToString(e.Argument), err, false);
                e.Result = result;
            }
            finally
            {
                // Lazy mode is switched off after every scenario, including failed ones.
                // sendTablePresetID and sendStitchingStartup can run later from a timer, so they
                // set it again themselves.
                mock.setLazy(false);
            }
        }
        /// <summary>
        /// BackgroundWorker raises this on the thread that started it, which is the UI thread when
        /// the test was started from a click. It colours the button named in the result: red with
        /// an error, white when inconclusive, green otherwise. It then re-enables the page and
        /// reports answer 0, matching the answer each run-all step registers.
        /// </summary>
        private void executeTestEnded(object sender, RunWorkerCompletedEventArgs e)
        {
            TestResult test = (TestResult)e.Result;
            Button clickedButton = (Button)mainLayout.FindName(test.button);
            if (test.Error != null)
            {
                Console.WriteLine(PlatinumTools.getEntireExceptionMessage(test.Error));
                clickedButton.Background = red;
            }
            else if (test.isInconclusive)
            {
                clickedButton.Background = white;
            }
            else
            {
                clickedButton.Background = green;
            }
            this.IsEnabled = true;
            myTestsProcess.newAnswerReceived(0, true, true);
        }


        
        /// <summary>
        /// The || waits for busy only after the ack wait times out, so up to 1 s passes before
        /// failing. Busy was reset before sending, so a busy that arrived during the ack wait is
        /// still caught. After either reply, the grid flag must be acknowledged within 500 ms.
        /// </summary>
        private void sendTablePreset(bool gridReqd, uint? tiltingDegrees, uint? sidMm)
        {
            ackReceived.Reset();
            busyReceived.Reset();
            sendOldTablePresetPacket(tiltingDegrees, sidMm);
            if (ackReceived.WaitOne(500) || busyReceived.WaitOne(500))
            {
                ackReceived.Reset();
                setGridPosition(gridReqd);
                if (ackReceived.WaitOne(500) == false) Assert.Fail("Nothing received");
            }
            else
            {
                Assert.Fail("Nothing received");
            }
        }
        /// <summary>
        /// Code 8, length 8: parameter 30 with a zero value, then parameter 4 with value 1000.
        /// </summary>
        private void sendBELVEVEXTomoStart()
        {
            byte[] buffer = new byte[10];
            buffer[0] = 8;//containing trajectoryPosition
            buffer[1] = 8;
            buffer[2] = 30;//TOMO_START
            buffer[3] = 0;
            buffer[4] = 0;
            buffer[5] = 0;
            buffer[6] = 4;//PARAM_SET_END_MARKER
            byte[] tmp = TableTools.toSignedBytes(1000, 3);
            int j = 0;
            for (int i = 7; i < 10; i++)
            {
                buffer[i] = tmp[j];
                j++;
            }
            mock.SendToPlatinumView(buffer);
        }
        /// <summary>
        /// Sets lazy mode itself because it can run from a timer after executeTest has cleared it.
        /// It sends a stitching exam with TOD 1000, step 2 and two steps, without the ready entry,
        /// and requires an acknowledge.
        /// </summary>
        private void sendStitchingStartup()
        {
            mock.setLazy(true);
            ackReceived.Reset();
            startStitchingExam(1000, 2, 2, false);
            if (ackReceived.WaitOne(500) == false) Assert.Fail("Nothing received");
        }
        /// <summary>
        /// Reads the preset id and the two check boxes on the UI thread, then starts with a plan
        /// abort. If the abort is not acknowledged within 500 ms, nothing more is sent and no
        /// failure is raised.
        /// </summary>
        private void sendTablePresetID()
        {
            mock.setLazy(true);
            uint presetIDValue = PlatinumTools.SynchronousUIThreadExecution<uint>(new RefreshReturn(delegate(){ return (System.Convert.ToUInt32(presetID.Text));}), "");
            bool gridRequired = PlatinumTools.SynchronousUIThreadExecution<bool>(new RefreshReturn(delegate() { return (System.Convert.ToBoolean(this.gridRequired.IsChecked)); }), "");
            bool stitchingAfter = PlatinumTools.SynchronousUIThreadExecution<bool>(new RefreshReturn(delegate() { return (System.Convert.ToBoolean(this.stitchingAfter.IsChecked)); }), "");
            ackReceived.Reset();
            sendBELVEVEXPlanAbort();
            if (ackReceived.WaitOne(500))
            {
                ackReceived.Reset();                
                busyReceived.Reset();
                // Both flags were reset before sending, so whichever reply comes is kept. An ack
                // leads to the full move sequence; busy leads only to the grid flag.
                sendTablePresetPacket(presetIDValue);
                if (ackReceived.WaitOne(500))
                {
                    ackReceived.Reset();
                    setGridPosition(gridRequired);//ack
                    if (ackReceived.WaitOne(500) == false) Assert.Fail("Nothing received");

                    // After the grid ack, the move button is simulated, and PlatinumView must
                    // report position reached (128/1/0) within 10 s. That report is then
                    // acknowledged.
                    positionReachedReceived.Reset();
                    myTableService.simulateMovePressed();
                    if (positionReachedReceived.WaitOne(10000) == false) Assert.Fail("Nothing received");
                    sendAck(0);

                    if(stitchingAfter)
                    {
                        Thread.Sleep(1);
                        sendStitchingStartup();
                    }
                }
                else if (busyReceived.WaitOne(500))
                {
                    ackReceived.Reset();
                    setGridPosition(gridRequired);//ack
                    if (ackReceived.WaitOne(500) == false) Assert.Fail("Nothing received");
                }
                else
                {
                    Assert.Fail("Nothing received");
                }
            }
        }
        /// <summary>
        /// Code 8, length 4: parameter 127 with a zero value.
        /// </summary>
        private void sendBELVEVEXPlanAbort()
        {
            byte[] buffer = new byte[6];//containing trajectoryPosition
            buffer[0] = 8;//containing trajectoryPosition
            buffer[1] = 4;
            buffer[2] = 127;
            buffer[3] = 0;
            buffer[4] = 0;
            buffer[5] = 0;
            mock.SendToPlatinumView(buffer);
        }
        /// <summary>
        /// Same layout as sendTablePresetPacket, but with parameter 20 and a zero value.
        /// </summary>
        private void sendBELVEVEXNextStitchingStep()
        {
            byte[] buffer = new byte[6];
            buffer[0] = 4;//containing trajectoryPosition
            buffer[1] = 4;
            buffer[2] = 20;
            byte[] tmp = TableTools.toSignedBytes(0, 3);
            int j = 0;
            for (int i = 3; i < 6; i++)
            {
                buffer[i] = tmp[j];
                j++;
            }
            mock.SendToPlatinumView(buffer);
        }
    #endregion
        /// <summary>
        /// Each click starts its own worker with the button's Name as argument, after clearing the
        /// status label.
        /// </summary>
        private void testClicked(object sender, RoutedEventArgs e)
        {
            statusLabel.Text = "";
            using (BackgroundWorker r = new BackgroundWorker())
            {
                r.DoWork += new DoWorkEventHandler(executeTest);
                r.RunWorkerCompleted += new RunWorkerCompletedEventHandler(executeTestEnded);
                r.RunWorkerAsync(((Button)(sender)).Name);
            }
        }

        /// <summary>
        /// Order matters: link states first, then the bypass settings, then the simulators' next
        /// results and flags. The simulator settings are applied only when the matching device is
        /// connected.
        /// </summary>
        private void initializeTest(InitialConditions init)
        {
            connectToMover(init.moverConnected);
            connectToGenerator(init.generatorConnected);
            myApp.settings.BypassCMTAPR = init.bypassTableAPR;
            myApp.settings.BypassBELVEVEXColliAPR = init.bypassCollimator;
            if (init.moverConnected)
            {
                mover.nextTablePresetResult(init.nextTablePresetFailure);
                myTableService.resetMoveCommands();
                mover.myTablePositions.isEmergencyButtonPressed = init.emergencyButton;
                mover.myTablePositions.suspensionUsed = init.suspensionUsed;
            }
            if (init.generatorConnected)
            {
                GeneratorSimulator.Instance.nextGeneratorPresetResult(init.nextGeneratorPresetFailure);
            }
        }
        private void pageLoaded(object s, RoutedEventArgs z)
        {

        }
        /// <summary>
        /// Routes the mock's packets to packetReceived, connects the mock and runs the handshake on
        /// a background worker, so the 1 s waits and the mover's 6 s wait do not block the UI. A
        /// workstation type other than 1 only shows a warning; the connection still proceeds.
        /// </summary>
        private void ToggleButton_Click(object sender, RoutedEventArgs e)
        {
            mock.NewPacketReceivedEvent += new BELVEVEXMock.NewPacketReceivedEventHandler(packetReceived);
            if (myApp.settings.workstationType == null || myApp.settings.workstationType != 1)
            {
                statusLabel.Text = "Set workstation type = BELVEVEX before running the tests!";
            }
            mock.connect();
            using (BackgroundWorker b = new BackgroundWorker())
            {
                b.DoWork += new DoWorkEventHandler(connectInit);
                b.RunWorkerAsync();
            }
            connectButton.IsEnabled = false;
        }
        private void connectInit(object sender, DoWorkEventArgs e)
        {
            BELVEVEXClientEstablishesConnexion();
        }

        private void pageUnloaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Queues one step per Button found in mainLayout and hands the queue to myTestsProcess
        /// with an empty completion callback.
        /// </summary>
        private void runAllClicked(object sender, RoutedEventArgs e)
        {
            Queue<PlatinumProcess.Execute> allTestBoutton = new Queue<PlatinumProcess.Execute>();
            addRecursively(ref allTestBoutton, mainLayout.Children); myTestsProcess.executeCompositeCommands(allTestBoutton, "runAllClicked (BELVEVEX tests)", delegate(bool cancelled) { });
        }
        /// <summary>
        /// Walks the elements depth first in child order, descending only into Panels; other
        /// elements are skipped together with their content. Each Button becomes a step that
        /// registers answer 0 and starts executeTest for it. The foreach variable is fresh on each
        /// iteration, so every delegate keeps its own button.
        /// </summary>
        private void addRecursively(ref Queue<PlatinumProcess.Execute> cmd, UIElementCollection children)
        {
            foreach (UIElement elmt in children)
            {
                PlatinumProcess.Execute method = null;
                if (elmt is Button)
                {
                    cmd.Enqueue(method = delegate()
                    {
                        myTestsProcess.resetPossibleAnswers();
                        myTestsProcess.addPossibleAnswer(0);
                        using (BackgroundWorker worker = new BackgroundWorker())
                        {
                            worker.DoWork += new DoWorkEventHandler(executeTest);
                            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(executeTestEnded);
                            worker.RunWorkerAsync(((Button)elmt).Name);
                        }
                    });
                }
                else if (elmt is Panel)
                {
                    Panel panel = (Panel)elmt;
                    addRecursively(ref cmd, panel.Children);
                }
            }
        }

        #region IDisposable Members
        /// <summary>
        /// With disposing true, releases the wait handles, the process and the database connection,
        /// and logs any exception instead of throwing it. With false, as called from the finalizer,
        /// nothing is released.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    if (positionReachedReceived != null) positionReachedReceived.Dispose();
                    if (positionNotReachedReceived != null) positionNotReachedReceived.Dispose();
                    if (getGridPositionReceived != null) getGridPositionReceived.Dispose();
                    if (getPositionsReceived != null) getPositionsReceived.Dispose();
                    if (myTestsProcess != null) myTestsProcess.Dispose();
                    if (outOfRangeReceived != null) outOfRangeReceived.Dispose();
                    if (myConn != null) myConn.Dispose();
                    if (flipsEventReceived != null) flipsEventReceived.Dispose();
                    if (getFlipsReceived != null) getFlipsReceived.Dispose();
                    if (deviceInfoReceived != null) deviceInfoReceived.Dispose();
                    if (busyReceived != null) busyReceived.Dispose();
                    if (ackReceived != null) ackReceived.Dispose();
                }
            }
            catch(Exception e)
            {
                Logs.Instance.addLogEntry("Unable to dispose (BELVEVEXTests) - " + PlatinumTools.getEntireExceptionMessage(e), 1);
            }
        }
        /// <summary>
        /// SuppressFinalize keeps the finalizer from running after an explicit Dispose.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
        ~BELVEVEXTests()
        {
            this.Dispose(false);
        }
        #endregion
    }
}
