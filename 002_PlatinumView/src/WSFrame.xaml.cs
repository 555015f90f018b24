/*
 * Runs protocol scenarios against the workstation link from a WPF page. Each button's Name selects
 * a scenario that `executeTest` runs on a BackgroundWorker. The send helpers build byte packets
 * laid out as function code, variable type, variable count, then data, and push them through
 * `mock`. `packetReceived` sorts each incoming packet and either answers it at once or sets an
 * AutoResetEvent that the scenario thread waits on. A one-second ping timer keeps the link alive,
 * and the `ignoreNextPacket` flag, guarded by `packetLocker`, stops each ping reply from counting
 * as a command acknowledgement.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Timers;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using PlatinumView;
using System.Windows;

namespace PlatinumView
{
    /// <summary>
    /// Logique d'interaction pour WSFrame.xaml
    /// </summary>
    public partial class WSFrame : System.Windows.Controls.Page
    {
        /// <summary>
        /// Sequencer for the "run all" queue; `executeTestEnded` reports answer 0 to it so the next
        /// queued scenario can start.
        /// </summary>
        private PlatinumProcess myTestsProcess = new PlatinumProcess(true);

        /// <summary>
        /// Static so the static packet predicates and the instance handlers share one monitor. The
        /// nested locks taken when a predicate runs inside `packetReceived` do not deadlock,
        /// because a Monitor is reentrant on the same thread.
        /// </summary>
        private static Object packetLocker = new Object();  

        /// <summary>
        /// Set just before a ping is sent. The next ping-acknowledge packet is then dropped instead
        /// of setting `ackReceived`, which a scenario may be waiting on for a different request.
        /// </summary>
        private bool ignoreNextPacket;

        /// <summary>
        /// Watchdog that pings once a second after the link is set up. Its `Enabled` state is also
        /// how `checkTableDisconnection` and the connect routines tell whether pinging is active.
        /// </summary>
        private PlatinumTimer pingTimer = new PlatinumTimer();

        public App myApp = (App)Application.Current;

        /// <summary>
        /// Button backgrounds for passed (green), failed (red) and inconclusive (white) results,
        /// set in the constructor and applied in `executeTestEnded`.
        /// </summary>
        SolidColorBrush green;
        SolidColorBrush red;
        SolidColorBrush white;

        /// <summary>
        /// Shared singletons the scenarios drive directly: the table service (move simulation,
        /// flips, LIH, connection state) and the mover that the next-preset-result and
        /// emergency/suspension flags are written to.
        /// </summary>
        TableService myTableService = TableService.Instance;
        MoverMock mover = MoverMock.Instance;

        /// <summary>
        /// Packet channel: outgoing packets go through `SendToPlatinumView`, and incoming ones
        /// arrive through `NewPacketReceivedEvent`, which is hooked to `packetReceived` when the
        /// connect button is clicked.
        /// </summary>
        RennotoWSMock mock = new RennotoWSMock();

        //Communication parameters events
        AutoResetEvent ackReceived = new AutoResetEvent(false);
         
        //Initiation events
        AutoResetEvent deviceInfoReceived = new AutoResetEvent(false);
        /// <summary>
        /// Replies to the generator-information and detector-status queries sent during connection.
        /// Each is matched on function code 10 or 11 with variable type 0.
        /// </summary>
        AutoResetEvent getDetectorReceived = new AutoResetEvent(false);
        AutoResetEvent getGeneratorInformationReceived = new AutoResetEvent(false);

        //Notifications events
        AutoResetEvent flipsReceived = new AutoResetEvent(false);
        /// <summary>
        /// The flips event is set by any packet whose function code is 5. The post-exposure event
        /// needs bytes 9, 1, 15 at the start.
        /// </summary>
        AutoResetEvent postExposureReceived = new AutoResetEvent(false);

        //Commands events
        AutoResetEvent positionNotReachedReceived = new AutoResetEvent(false);
        /// <summary>
        /// Results of a table or protocol preset move, matched on function code 103. Byte 3 holds 0
        /// for reached and 1 for not reached.
        /// </summary>
        AutoResetEvent positionReachedReceived = new AutoResetEvent(false);

        //GeneratorCommands events
        AutoResetEvent generatorNotReachedReceived = new AutoResetEvent(false);
        /// <summary>
        /// Generator preset results, function code 104, with the same reached (0) and not reached
        /// (1) encoding in byte 3.
        /// </summary>
        AutoResetEvent generatorReachedReceived = new AutoResetEvent(false);

        //GetCommands events
        AutoResetEvent LIHReceived = new AutoResetEvent(false);

        //Outputs events
        AutoResetEvent refreshReceived = new AutoResetEvent(false);

        //Disconnection events
        AutoResetEvent notProcessedReceived = new AutoResetEvent(false);
        /// <summary>
        /// The three answers to any request share function code 100 with 1 in byte 2. Byte 3 is 0
        /// for ack, 1 for nack and 2 for not processed, so one request can set just one of
        /// `ackReceived`, `nackReceived` and `notProcessedReceived`.
        /// </summary>
        AutoResetEvent nackReceived = new AutoResetEvent(false);

        /// <summary>
        /// Database connection used to look up table and protocol ids. It is replaced whenever the
        /// application reports a database.
        /// </summary>
        private PlatinumDataConnection myConn = new PlatinumDataConnection();

        /// <summary>
        /// Parameterless delegates used to marshal small lambdas onto the UI thread through
        /// PlatinumTools.
        /// </summary>
        private delegate void Refresh();
        private delegate object RefreshReturn();

        public WSFrame()
        {
            InitializeComponent();

            // FindResource throws if these keys are missing from the application resources, so the
            // page cannot be built without them.
            green = (SolidColorBrush)myApp.FindResource("greenColorDynamic");
            red = (SolidColorBrush)myApp.FindResource("redErrors");
            white = new SolidColorBrush(System.Windows.Media.Colors.White);

            // Hook the database-found event first, then call the handler once directly, so
            // `myConn` is set even if the database was already found before this page was built.
            myApp.DatabaseFound += new App.DatabaseFoundHandler(widgetsDependance_BDDConnection);
            widgetsDependance_BDDConnection(this, new EventArgs());
        }

        /// <summary>
        /// Runs on whichever thread `mock` raises its event on, serialised by `packetLocker`. The
        /// checks below run in order and the first match wins. Every ElementAt walks the LinkedList
        /// from its head. A packet too short for the index a check reads throws
        /// ArgumentOutOfRangeException, which the catch only logs. For example, a three-byte packet
        /// that passes the first three checks fails when the ack check reads index 3.
        /// </summary>
        private void packetReceived(Object sender, ObjectEventArgs<LinkedList<byte>> e)
        {
            lock (packetLocker)
            {
                try
                {
                    // Only a ping acknowledge clears the flag. Any other packet that arrives first
                    // is handled normally and the flag stays set for the next ping reply.
                    if (ignoreNextPacket && isPingAcknowledge(e.myParam))
                    {
                        Console.WriteLine("Received (and ignored) : " + TableTools.toString(e.myParam.ToArray(), e.myParam.Count));
                        ignoreNextPacket = false;

                    }
                    else
                    {
                        Console.WriteLine("Received : " + TableTools.toString(e.myParam.ToArray(), e.myParam.Count));

                        // Table refreshes (2,1) are acked with type 1. Because this check comes
                        // first, a packet starting 2,1 is acked here and never reaches the later
                        // `refreshReceived` check on byte 2 equal to 22.
                        if (isTableRefresh(e.myParam))
                        {
                            sendAck(1, 0);
                        }
                        else if(isDetectorQuery(e.myParam))
                        {
                            // Detector queries (11,2) get an ack of type 2, while refreshes and
                            // generator events (10,1) get type 1. Scenarios that answer LIH and
                            // flips queries also use type 2.
                            sendAck(2,0);
                        }
                        else if (isGeneratorEvent(e.myParam))
                        {
                            sendAck(1, 0);                            
                        }
                        else if (100 == e.myParam.ElementAt(0) && 1 == e.myParam.ElementAt(2) && 0 == e.myParam.ElementAt(3))
                        {
                            ackReceived.Set();                           
                        }
                        else if (100 == e.myParam.ElementAt(0) && 1 == e.myParam.ElementAt(2) && 2 == e.myParam.ElementAt(3))
                        {
                            notProcessedReceived.Set();
                        }
                        else if (100 == e.myParam.ElementAt(0) && 1 == e.myParam.ElementAt(2) && 1 == e.myParam.ElementAt(3))
                        {
                            nackReceived.Set();
                        }
                        else if (7 == e.myParam.ElementAt(0) && e.myParam.Count() - 3 == e.myParam.ElementAt(2)
                             && RennotoProtocol.getProtocolRevision() == e.myParam.ElementAt(3))
                        {
                            deviceInfoReceived.Set();
                        }
                        else if (11 == e.myParam.ElementAt(0) && 0 == e.myParam.ElementAt(1))
                        {
                            getDetectorReceived.Set();
                        }
                        else if (10 == e.myParam.ElementAt(0) && 0 == e.myParam.ElementAt(1))
                        {
                            getGeneratorInformationReceived.Set();
                        }
                        else if (5 == e.myParam.ElementAt(0))
                        {
                            flipsReceived.Set();
                        }
                        else if (9 == e.myParam.ElementAt(0) && 1 == e.myParam.ElementAt(1) && 15 == e.myParam.ElementAt(2))
                        {
                            postExposureReceived.Set();                            
                        }
                        else if (103 == e.myParam.ElementAt(0) && 1 == e.myParam.ElementAt(1) && 1 == e.myParam.ElementAt(2) && 0 == e.myParam.ElementAt(3))
                        {
                            positionReachedReceived.Set();
                        }
                        else if (103 == e.myParam.ElementAt(0) && 1 == e.myParam.ElementAt(1) && 1 == e.myParam.ElementAt(2) && 1 == e.myParam.ElementAt(3))
                        {
                            positionNotReachedReceived.Set();
                        }
                        else if (104 == e.myParam.ElementAt(0) && 1 == e.myParam.ElementAt(1) && 1 == e.myParam.ElementAt(2) && 0 == e.myParam.ElementAt(3))
                        {
                            generatorReachedReceived.Set();                            
                        }
                        else if (104 == e.myParam.ElementAt(0) && 1 == e.myParam.ElementAt(1) && 1 == e.myParam.ElementAt(2) && 1 == e.myParam.ElementAt(3))
                        {
                            generatorNotReachedReceived.Set();
                        }
                        else if (4 == e.myParam.ElementAt(0) && 2 == e.myParam.ElementAt(1) && e.myParam.Count() - 3 == e.myParam.ElementAt(2) && 0 == e.myParam.ElementAt(3))
                        {
                            LIHReceived.Set();
                        }
                        else if (2 == e.myParam.ElementAt(0) && 22 == e.myParam.ElementAt(2))
                        {
                            refreshReceived.Set();
                        }
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Unexpected : " + PlatinumTools.getEntireExceptionMessage(ex));
                }
            }
        }

        /// <summary>
        /// Closes any previous connection before opening a new one. If no database is found,
        /// `myConn` keeps the closed object, and later id lookups go through it.
        /// </summary>
        private void widgetsDependance_BDDConnection(Object sender, EventArgs e)
        {
            if (myConn != null)
                DatabaseManager.Instance.closeDatabaseConnection(myConn);            

            if (myApp.isDatabaseFound())
                myConn = DatabaseManager.Instance.getDatabaseConnection(false);            
        }

        /// <summary>
        /// Entry used by the connect button and by the watchdog's failure path. It asserts that the
        /// link is down before starting the full handshake.
        /// </summary>
        private void WSClientEstablishesConnexion()
        {
            Console.WriteLine("Establishing connexion with the WS...");
            Assert.IsFalse(TableService.Instance.isWSConnectionInitiated());
            connectToTheWS();
        }

        /// <summary>
        /// Full handshake, run only when the link is not yet initiated: device info, its ack and
        /// reply, a subscription, then generator and detector queries. Each step resets its event
        /// before sending, so a signal left over from an earlier packet cannot satisfy the wait.
        /// The final assertion after a 500 ms pause checks that the other side now counts the link
        /// as initiated.
        /// </summary>
        private void connectToTheWS()
        {
            if (!TableService.Instance.isWSConnectionInitiated())
            {
                ignoreNextPacket = false;
                //Communication parameters initialization
                ackReceived.Reset();

                //Initiations requests
                deviceInfoReceived.Reset();

                // The other side answers with an ack and then its own device-information packet.
                // Both must arrive, within 2 s and 1 s, and the second is then acked with type 1.
                sendDeviceInfoPacket(RennotoProtocol.getProtocolRevision());

                if (!ackReceived.WaitOne(2000))
                    Assert.Fail("Nothing received!");

                if (!deviceInfoReceived.WaitOne(1000))
                    Assert.Fail("Nothing received!");

                sendAck(1, 0);

                //Initiation requests
                ackReceived.Reset();
                flipsReceived.Reset();

                // Subscribes to the last seven features (generator results and refreshes, table
                // results, post-exposure, generator errors, detector selection, database updates).
                // Table refreshes, LIH and flips stay off.
                sendSubscriptionPacket(false, false, false, true, true, true, true, true, true, true); 

                if (!ackReceived.WaitOne(1000))
                    Assert.Fail("Nothing received!");


                getGeneratorInformationReceived.Reset();
                notProcessedReceived.Reset();

                sendGetGeneratorInformationPacket();

                // Either reply is accepted. Because `&&` short-circuits, the not-processed wait
                // runs only after the first wait has timed out, so this step can take up to 2 s in
                // total.
                if(!getGeneratorInformationReceived.WaitOne(1000) && !notProcessedReceived.WaitOne(1000))
                    Assert.Fail("Nothing received!");

                getDetectorReceived.Reset();
           
                sendGetDetectorStatus();

                if(!getDetectorReceived.WaitOne(1000) && !notProcessedReceived.WaitOne(1000))
                    Assert.Fail("Nothing received!");

                Thread.Sleep(500);
                Assert.IsTrue(TableService.Instance.isWSConnectionInitiated());
                Console.WriteLine("Connexion with the WS established");

                #region Watchdog

                // The watchdog is built only when no ping timer is running, so a reconnect from
                // its own failure path, which stops it first, makes a fresh timer. A repeat call
                // on a live link adds no second timer.
                if (!pingTimer.Enabled)
                {
                    pingTimer = new PlatinumTimer();
                    pingTimer.AutoReset = true;
                    pingTimer.Interval = 1000;

                    // Runs on a timer thread every 1000 ms. If sending a ping throws, pinging
                    // stops and a full reconnect is tried from this same timer callback.
                    pingTimer.Elapsed += (Object sender, ElapsedEventArgs e) =>
                    {
                        try
                        {
                            watchdogIntercept();
                        }
                        catch (Exception)
                        {
                            Console.WriteLine("Connexion with the WS lost");
                            pingTimer.Stop();
                            WSClientEstablishesConnexion();
                        }
                    };

                    pingTimer.Start();
                }

                #endregion
            }
        }

        /// <summary>
        /// Sets the ignore flag and sends the ping under the same lock as packet handling. This way
        /// the reply cannot be processed before the flag is set.
        /// </summary>
        private void watchdogIntercept()
        {
            lock (packetLocker)
            {
                byte[] data = RennotoProtocolImplementation.getPingPacket();
                ignoreNextPacket = true;
                mock.SendToPlatinumView(data);
            }
        }
        
        /// <summary>
        /// Builds function 7 with variable type 1. The variable count is the string length plus one
        /// for the revision byte. For the 20-character string this gives a 24-byte array with 21 in
        /// byte 2, which is the same length rule `packetReceived` applies to incoming device info.
        /// Convert.ToByte throws for any character above 255.
        /// </summary>
        private void sendDeviceInfoPacket(byte protocolRevision)
        {
            string myString = "JeSuisTallania2.0.3;";
            byte[] data = new byte[myString.Count() + 4];
            data[0] = 7;//Function code
            data[1] = 1;//Var type
            data[2] = Convert.ToByte(myString.Count()+1);//Var nb+1 for the revision
            data[3] = protocolRevision;//Protocol revision
            int i = 4;
            for (int j = 0; j < myString.Count(); j++)
            {
                char c = Convert.ToChar(myString.Substring(j, 1));
                data[i] = Convert.ToByte(c);
                i++;
            }        
            mock.SendToPlatinumView(data);
        }

        /// <summary>
        /// Matches exactly four bytes 100,1,1,0. Unlike the ack check in `packetReceived`, it also
        /// requires byte 1 to be 1 and the length to be 4.
        /// </summary>
        private static Boolean isPingAcknowledge(LinkedList<byte> msg)
        {
            lock (packetLocker)
            {
                return msg != null && msg.Count() == 4 && 100 == msg.ElementAt(0) && 1 == msg.ElementAt(1)
                    && 1 == msg.ElementAt(2) && 0 == msg.ElementAt(3);
            }
        }     

        /// <summary>
        /// Only bytes 0 and 1 are read, so any packet of two or more bytes is safe here. A non-null
        /// empty list would throw from ElementAt and be caught by the caller.
        /// </summary>
        private static Boolean isTableRefresh(LinkedList<byte> msg)
        {
            lock (packetLocker)
            {
                return msg != null && 2 == msg.ElementAt(0) && 1 == msg.ElementAt(1);

            }
        }

        private static Boolean isGeneratorEvent(LinkedList<byte> msg)
        {
            lock (packetLocker)
            {
                return msg != null && 10 == msg.ElementAt(0) && 1 == msg.ElementAt(1);
            }
        }

        private static Boolean isDetectorQuery(LinkedList<byte> msg)
        {
            lock (packetLocker)
            {
                return msg != null && 11 == msg.ElementAt(0) && 2 == msg.ElementAt(1);
            }
        }

        /// <summary>
        /// `type` and `data` go into an acknowledgement packet built by the protocol
        /// implementation. Scenarios pass (1,0) after position, generator and table-refresh results
        /// and (2,0) after LIH, flips and detector queries.
        /// </summary>
        private void sendAck(byte type, byte data)
        {
            byte[] myData = RennotoProtocolImplementation.getAcknowledgementPacket(type, data);
            mock.SendToPlatinumView(myData);
        }

        /// <summary>
        /// Opens or closes the mover link only when its state differs from the request. The 6 s
        /// pause gives the table service time to change state before the assertion checks it.
        /// </summary>
        private void connectToMover(Boolean connect)
        {
            if (connect && !myTableService.isHardwareConnectionInitiated())
            {
                myTableService.openCommunications();
                Thread.Sleep(6000);
                Assert.IsTrue(myTableService.isHardwareConnectionInitiated());
            }
            else if (!connect && myTableService.isHardwareConnectionInitiated())
            {
                myTableService.closeCommunications();
                Thread.Sleep(6000);
                Assert.IsFalse(myTableService.isHardwareConnectionInitiated());
            }
        }

        /// <summary>
        /// Starting the generator simulation waits one configured refresh period plus 500 ms before
        /// checking it is connected. For example, a GeneRefreshTime of 1000 gives a 1500 ms wait.
        /// Stopping waits a fixed 500 ms.
        /// </summary>
        private void connectToGenerator(Boolean connect)
        {
            if (connect && !GeneratorService.Instance.isConnected())
            {
                GeneratorService.Instance.StartSimulation();
                Thread.Sleep(Convert.ToInt32(myApp.settings.GeneRefreshTime)+500);
                Assert.IsTrue(GeneratorService.Instance.isConnected());
            }
            else if (!connect && GeneratorService.Instance.isConnected())
            {
                GeneratorService.Instance.StopSimulation();

                Thread.Sleep(500);
                Assert.IsFalse(GeneratorService.Instance.isConnected());
            }
        }     

        #region Functions
        /// <summary>
        /// Returns the first protocol with a setting whose table-APR id is empty when
        /// `embedsTableAPR` is false, or non-empty when it is true. Patient types BABY, THIN,
        /// NORMAL and FAT map to 1 to 4, and any other text throws. With no match, id stays 0,
        /// which callers treat as an inconclusive run.
        /// </summary>
        private ProtocolMap getAProtocolID(Boolean embedsTableAPR)
        {
            ProtocolMap myProtocolMap = new ProtocolMap();

            myProtocolMap.id = 0;
            myProtocolMap.patientType = 0;

            foreach (APRProtocol p in myConn.getAllProtocolsSettings())
            {
                foreach (APR settings in p.settings)
                {
                    if ((string.IsNullOrEmpty(settings.tableAPRid) && !embedsTableAPR)
                        || (!string.IsNullOrEmpty(settings.tableAPRid) && embedsTableAPR))
                    {
                        // Convert.ToUInt32 throws OverflowException for a negative protocol id.
                        myProtocolMap.id = Convert.ToUInt32(p.id);

                        if (settings.patientType.Equals("BABY"))
                        {
                            myProtocolMap.patientType = 1;
                        }
                        else if (settings.patientType.Equals("THIN"))
                        {
                            myProtocolMap.patientType = 2;
                        }
                        else if (settings.patientType.Equals("NORMAL"))
                        {
                            myProtocolMap.patientType = 3;
                        }
                        else if (settings.patientType.Equals("FAT"))
                        {
                            myProtocolMap.patientType = 4;
                        }
                        else
                        {
                            throw new Exception("Unknown patient type!");
                        }

                        return myProtocolMap;
                    }
                }
            }

            return myProtocolMap;
        } 

        /// <summary>
        /// Seven bytes: function 8, variable type 2, count 4 (three id bytes plus the patient
        /// type). Then come the id as three bytes from TableTools and the patient-type byte.
        /// Convert.ToInt32 throws for ids above int.MaxValue.
        /// </summary>
        private void sendProtocolPresetPacket(UInt32 id, byte patientType)
        {
            byte[] data = new byte[7];
            data[0] = 8;//Function code
            data[1] = 2;//Var type
            data[2] = 4;//Var number

            byte[] idData = TableTools.toSignedBytes(Convert.ToInt32(id), 3);

            int j = 0;
            // Copies idData[0..2] into data[3..5].
            for (int i = 3; i < 6 + 0; i++)
            {
                data[i] = idData[j];
                j++;
            }

            data[6] = patientType;

            mock.SendToPlatinumView(data);
        }

        private void sendFlipsPacket(byte flips, byte type)
        {
            sendFlipsPacket(flips, false, false, type);
        }

        /// <summary>
        /// Builds the flips packet, optionally malformed. With both flags false and flips 0x03,
        /// type 1, the result is {5,1,1,3}. `wrongSizeCheck` claims two variables while sending one
        /// byte. `wrongDataSize` adds a zero byte before the flags, giving five bytes with a count
        /// of 1.
        /// </summary>
        private void sendFlipsPacket(byte flips, Boolean wrongSizeCheck, Boolean wrongDataSize, byte type)
        {
            byte[] data;

            if (!wrongDataSize)
                data = new byte[4];
            else
                data = new byte[5];

            data[0] = 5;//Function code
            data[1] = type;//Var type
            if (wrongSizeCheck)
                data[2] = 2;//Var nb (wrong one)
            else
                data[2] = 1;//Var nb

            if (!wrongDataSize)
                data[3] = flips;//Flips
            else
            {
                data[3] = (byte)0;//Padding
                data[4] = flips;//Flips
            }

            mock.SendToPlatinumView(data);
        }

        /// <summary>
        /// Largest table-APR id in the database, or 0 when there are none. Scenarios treat 0 as
        /// inconclusive, and send id + 1 when they need an id that does not exist.
        /// </summary>
        private UInt32 getHighestTableID()
        {
            UInt32 highestID = 0;

            foreach (TableConfiguration aTable in myConn.getAllTableAPR())
            {
                UInt32 id = Convert.ToUInt32(aTable.id);
                if (id > highestID)
                    highestID = id;
            }

            return highestID;
        }

        /// <summary>
        /// Largest protocol id, starting from 0, so negative ids never win. Like the table lookup,
        /// it returns 0 for an empty list.
        /// </summary>
        private UInt32 getHighestProtocolID()
        {
            int highestID = 0;

            foreach (Protocol aProtocol in myConn.getProtocols())
                if (aProtocol.myId > highestID)
                    highestID = aProtocol.myId;

            return Convert.ToUInt32(highestID);
        }

        /// <summary>
        /// Thirteen bytes: function 1, variable type 2, count 10. Then come ten flags as 1 or 0 in
        /// bytes 3 to 12, in the same order as the parameters. Passing all false removes every
        /// subscription, which `checkTableDisconnection` relies on.
        /// </summary>
        private void sendSubscriptionPacket(Boolean refreshesTable, Boolean lih, Boolean flips, Boolean geneResults, Boolean refreshesGene, Boolean tableResults, Boolean postExpo, Boolean geneErrors, Boolean detectorSelect, Boolean databaseUpdates)
        {
            byte[] data = new byte[13];
            data[0] = 1;//Function code
            data[1] = 2;//Var type
            data[2] = 10;//Var number
            int i = 3;

            if (refreshesTable)
                data[i] = 1;
            else
                data[i] = 0;
            i++;

            if (lih)
                data[i] = 1;
            else
                data[i] = 0;
            i++;

            if (flips)
                data[i] = 1;
            else
                data[i] = 0;
            i++;

            if (geneResults)
                data[i] = 1;
            else
                data[i] = 0;
            i++;

            if (refreshesGene)
                data[i] = 1;
            else
                data[i] = 0;
            i++;

            if (tableResults)
                data[i] = 1;
            else
                data[i] = 0;
            i++;

            if (postExpo)
                data[i] = 1;
            else
                data[i] = 0;
            i++;

            if (geneErrors)
                data[i] = 1;
            else
                data[i] = 0;
            i++;

            if (detectorSelect)
                data[i] = 1;
            else
                data[i] = 0;
            i++;

            if (databaseUpdates)
                data[i] = 1;
            else
                data[i] = 0;

            mock.SendToPlatinumView(data);
        }

        /// <summary>
        /// Six bytes: function 3, variable type 2, count 3, then the table id as three bytes. Like
        /// the protocol preset, it throws for ids above int.MaxValue.
        /// </summary>
        private void sendTablePresetPacket(UInt32 id)
        {
            byte[] data = new byte[6];
            data[0] = 3;//Function code
            data[1] = 2;//Var type
            data[2] = 3;//Var number

            byte[] idData = TableTools.toSignedBytes(Convert.ToInt32(id), 3);

            int j = 0;
            for (int i = 3; i < 6; i++)
            {
                data[i] = idData[j];
                j++;
            }

            mock.SendToPlatinumView(data);
        }

        /// <summary>
        /// The three query packets below share the form {code, 0, 0}. Function 2 asks for positions
        /// and is answered by a refresh (byte 2 equal to 22) or by not processed.
        /// </summary>
        private void sendGetPositionsPacket()
        {
            byte[] data = new byte[3];
            data[0] = 2;//Function code
            data[1] = 0;//Var type
            data[2] = 0;//Zero var

            mock.SendToPlatinumView(data);
        }

        private void sendGetGeneratorInformationPacket()
        {
            byte[] data = new byte[3];
            data[0] = 10;//Function code
            data[1] = 0;//Var type
            data[2] = 0;//Zero var

            mock.SendToPlatinumView(data);
        }

        private void sendGetDetectorStatus()
        {
            byte[] data = new byte[3];
            data[0] = 11;//Function code
            data[1] = 0;//Var type
            data[2] = 0;//Zero var

            mock.SendToPlatinumView(data);
        }

        /// <summary>
        /// When pinging is active, drops every subscription, waits for its ack and stops the pings.
        /// It then waits the watchdog delay plus 500 ms so the other side times the link out, and
        /// asserts it is no longer initiated. Without an active ping timer, only the wait and the
        /// assertion run.
        /// </summary>
        private void checkTableDisconnection()
        {
            if (pingTimer.Enabled)
            {
                //Stop the table's subscription
                ackReceived.Reset();
                sendSubscriptionPacket(false, false, false, false, false, false, false, false, false, false);

                if (!ackReceived.WaitOne(1000))
                    Assert.Fail("Nothing received!");

                pingTimer.Stop(); 
            }

            Thread.Sleep(Convert.ToInt32(RennotoProtocol.WatchdogDelay + 500));
            Assert.IsFalse(TableService.Instance.isWSConnectionInitiated());
            Console.WriteLine("WS Connexion closed");
        }
        #endregion

        /// <summary>
        /// Wraps a given id with patient type 0 and no database lookup. The first scenario passes
        /// 20, so its id-zero check never marks it inconclusive.
        /// </summary>
        private static ProtocolMap getAProtocolID(uint id)
        {
            return new ProtocolMap() { patientType = 0, id = id };
        }

        #region Test part

        /// <summary>
        /// Runs on a BackgroundWorker thread. The page is disabled on the UI thread first, then the
        /// button name picks one branch. Any exception raised inside the try becomes a failed
        /// TestResult. A name that matches no branch runs nothing and still yields a passed result.
        /// `isInconclusive` is set when a needed database id is 0.
        /// </summary>
        private void executeTest(object sender, DoWorkEventArgs e)
        {
            Refresh myRefresh = () => { this.IsEnabled = false; };
            PlatinumTools.UIThreadExecution(DispatcherPriority.Send, myRefresh);

            string button = Convert.ToString(e.Argument);

            
            try
            {
                Boolean isInconclusive = false;
                Console.WriteLine(button + " :");

                // Protocol 20 is preset with the mover and generator connected. The expected order
                // is ack, position reached within 10 s, a position ack, then generator reached and
                // its ack.
                if (button.Equals("CheckCorrectProtocolWithCommunicationTest"))
                {
                    Console.WriteLine("(beware : to be properly loaded, protocols must be recorded with generator simulator!)");
                    #region CheckCorrectProtocolWithCommunicationTest

                    InitialConditions init = new InitialConditions();
                    init.moverConnected = true;
                    init.generatorConnected = true;
                    init.tableResults = true;
                    init.geneResults = true;

                    initializeTest(init);

                    ProtocolMap protocolMap = getAProtocolID((uint)20);

                    if (protocolMap.id == 0)
                    {
                        isInconclusive = true;
                    }
                    else
                    {
                        ackReceived.Reset();
                        positionReachedReceived.Reset();

                        sendProtocolPresetPacket(protocolMap.id, protocolMap.patientType);
                        
                        if (!ackReceived.WaitOne(1000))
                            Assert.Fail("Nothing received!");
                        
                        if (!positionReachedReceived.WaitOne(10000))
                            Assert.Fail("Nothing received!");
                               
                        // Reset before acking the position result, because the generator result is
                        // expected only after that ack is sent.
                        generatorReachedReceived.Reset();
                        sendAck(1, 0); 

                        if (!generatorReachedReceived.WaitOne(1000))
                            Assert.Fail("Nothing received!");

                        sendAck(1, 0);//Ack for the resulting query of the generator
                    }
                    #endregion
                }
                else if (button.Equals("CheckCorrectFlipsWSNotificationWithoutCommunication"))
                {
                    #region CheckCorrectFlipsWSNotificationWithoutCommunication
                    InitialConditions init = new InitialConditions();
                    initializeTest(init);

                    notProcessedReceived.Reset();
                    sendFlipsPacket(0x03,//North + West
                        1);//device type

                    if (!notProcessedReceived.WaitOne(500))
                        Assert.Fail("Nothing received!");
                    #endregion
                }
                else if (button.Equals("CheckCorrectFlipsWSNotificationWithCommunication"))
                {
                    #region CheckCorrectFlipsWSNotificationWithCommunication
                    InitialConditions init = new InitialConditions();
                    init.moverConnected = true;
                    initializeTest(init);

                    ackReceived.Reset();
                    sendFlipsPacket(0x03,//North + West
                        1);//device type

                    if (!ackReceived.WaitOne(500))
                        Assert.Fail("Nothing received!");

                    Thread.Sleep(500);

                    // After the ack and a 500 ms settle time, flips 0x03 must show up as both
                    // horizontal and vertical inversion in the table service.
                    ImageFlips aFlip = myTableService.getCurrentImageFlips();

                    Assert.AreEqual(aFlip.horizontalInversion, true);
                    Assert.AreEqual(aFlip.verticalInversion, true);                   
                    #endregion
                }
                else if (button.Equals("CheckWrongFlipsWSNotificationWithoutCommunication"))
                {
                    #region CheckWrongFlipsWSNotificationWithoutCommunication
                    InitialConditions init = new InitialConditions();
                    initializeTest(init);

                    nackReceived.Reset();
                    // The flag value 0x0A is expected to be refused with a nack.
                    sendFlipsPacket(0x0A,//East + South
                        1);//device type
  
                    if (!nackReceived.WaitOne(500))
                        Assert.Fail("Nothing received!");

                    #endregion
                }
                else if (button.Equals("CheckFlipsWSNotification_WrongDataSizeWithoutCommunication"))
                {
                    #region CheckFlipsWSNotification_WrongDataSizeWithoutCommunication
                    InitialConditions init = new InitialConditions();
                    initializeTest(init);

                    #region General function failure : wrong size
                    nackReceived.Reset();
                    sendFlipsPacket(0x03,//North + West
                        true,//Wrong var number
                        false,//Correct data = 1 byte
                        1);//device type
                    
                    if (!nackReceived.WaitOne(500))
                        Assert.Fail("Nothing received!");             
                    #endregion

                    #region Data failure : wrong size
                    // A packet with a correct variable count but two data bytes is expected to get
                    // two answers, not processed then nack. Both events are reset before the send
                    // so both can be checked.
                    notProcessedReceived.Reset();
                    nackReceived.Reset();

                    sendFlipsPacket(0x03,//North + West
                        false,//Correct var number
                        true,//Wrong data = 2 bytes
                        1);//device type

                    if (!notProcessedReceived.WaitOne(500))//The packet is read correctly
                        Assert.Fail("Nothing received!"); 
                    
                    if (!nackReceived.WaitOne(500))//But the data is bad and returns a NACK
                        Assert.Fail("Nothing received!");
                    #endregion

                    #region General & data failure : wrong size & size
                    nackReceived.Reset();

                    sendFlipsPacket(0x03,//North + West
                        true,//Wrong var number
                        true,//Wrong data size = 2 bytes
                        1);//device type

                    if (!nackReceived.WaitOne(500))//Returns a NACK
                        Assert.Fail("Nothing received!");
                    #endregion
                    #endregion
                }
                else if (button.Equals("CheckFlipsWSNotification_WrongDataSizeWithCommunication"))
                {
                    #region CheckFlipsWSNotification_WrongDataSizeWithCommunication
                    InitialConditions init = new InitialConditions();
                    init.moverConnected = true;
                    initializeTest(init);

                    #region General function failure : wrong size
                    nackReceived.Reset();
                    sendFlipsPacket(0x03,//North + West
                        true,//Wrong var number
                        false,//Correct data = 1 byte
                        1);//device type

                    if (!nackReceived.WaitOne(500))
                        Assert.Fail("Nothing received!");
                    #endregion

                    #region Data failure : wrong size
                    // With the mover connected, the same oversized packet is expected to be acked
                    // first and then nacked.
                    ackReceived.Reset();
                    nackReceived.Reset();                    

                    sendFlipsPacket(0x03,//North + West
                        false,//Correct var number
                        true,//Wrong data = 2 bytes
                        1);//device type

                    if (!ackReceived.WaitOne(500))//The packet is read correctly
                        Assert.Fail("Nothing received!");

                    if (!nackReceived.WaitOne(500))//But the data is bad and an answer NACK is received
                        Assert.Fail("Nothing received!");
                    #endregion

                    #region General & data failure : wrong size & size
                    nackReceived.Reset();

                    sendFlipsPacket(0x03, //North + West
                        true, //Wrong var number
                        true, //Wrong data size = 2 bytes
                        1);//device type

                    if (!nackReceived.WaitOne(500))
                        Assert.Fail("Nothing received!");
                    #endregion
                    #endregion
                }
                else if (button.Equals("ClickLIH"))
                {
                    #region ClickLIH
                    InitialConditions init = new InitialConditions();
                    initializeTest(init);                    

                    LIHReceived.Reset();
                    // Simulates the LIH button being pressed. The resulting LIH packet (function
                    // 4) must arrive within 500 ms and is acked with type 2.
                    myTableService.microPressed(this, new BoolEventArgs(true));

                    if (!LIHReceived.WaitOne(500))
                        Assert.Fail("Nothing received!");

                    sendAck(2, 0);
                    #endregion
                }
                else if (button.Equals("GetFlips"))
                {
                    #region GetFlips
                    InitialConditions init = new InitialConditions();
                    initializeTest(init);

                    flipsReceived.Reset();
                    // Asks the table service to send a flips query. The scenario answers with a
                    // flips packet of device type 0 rather than an ack.
                    myTableService.getWS_IRM();
                    
                    if (!flipsReceived.WaitOne(500))
                        Assert.Fail("Nothing received!");

                    sendFlipsPacket(0x03,//North + West
                        0);//preset device type
                    #endregion
                }
                else if (button.Equals("ClickFlips"))
                {
                    #region ClickFlips
                    InitialConditions init = new InitialConditions();
                    init.moverConnected = true;
                    initializeTest(init);

                    flipsReceived.Reset();
                    myTableService.imageFlipQuery(true, true);
                                     
                    if (!flipsReceived.WaitOne(500))
                        Assert.Fail("Nothing received!");

                    sendAck(2, 0);
                    #endregion
                }
                else if (button.Equals("CheckRetries"))
                {
                    #region CheckRetries
                    InitialConditions init = new InitialConditions();
                    initializeTest(init);

                    // Drops the link, then sends device info once and acks nothing. The other side
                    // is expected to send its device information three times, each within 1 s.
                    // Only a ping is sent after each copy.
                    checkTableDisconnection();

                    #region Establishing connexion with the WS

                    ackReceived.Reset();
                    deviceInfoReceived.Reset();

                    sendDeviceInfoPacket(RennotoProtocol.getProtocolRevision());
                    
                    if (!ackReceived.WaitOne(500))      
                        Assert.Fail("Nothing received!");

                    for (int i = 0; i < 3+0; i++)
                    {
                        if (!deviceInfoReceived.WaitOne(1000))
                            Assert.Fail("Nothing received!");
                        else
                            deviceInfoReceived.Reset();

                        watchdogIntercept();
                        
                    }
                    #endregion
                    #endregion
                }
                else if (button.Equals("CheckWatchdogDisconnection"))
                {
                    #region CheckWatchdogDisconnection
                    InitialConditions init = new InitialConditions();
                    initializeTest(init);

                    checkTableDisconnection();

                    #region Establishing connexion with the WS
                    // After the link times out, a full handshake must succeed again. This checks
                    // that reconnection after a watchdog timeout works.
                    connectToTheWS();
                    #endregion
                    #endregion
                }
                else if (button.Equals("CheckSubscriptionWithoutCommunication"))
                {
                    #region CheckSubscriptionWithoutCommunication
                    InitialConditions init = new InitialConditions();
                    initializeTest(init);

                    Thread.Sleep(2000);

                    ackReceived.Reset();                   
                    sendSubscriptionPacket(true, false, false, false, false, false, false, false, false,false);
                                       
                    if (!ackReceived.WaitOne(500))//Subscription
                        Assert.Fail("Nothing received!");
                    #endregion
                }
                else if (button.Equals("CheckSubscriptionWithCommunication"))
                {
                    #region CheckSubscriptionWithCommunication

                    // Drops any existing link before `initializeTest` reconnects. Only table
                    // refreshes are then subscribed, and a refresh packet must follow the ack
                    // within 1.5 s.
                    checkTableDisconnection();

                    InitialConditions init = new InitialConditions();
                    init.moverConnected = true;
                    initializeTest(init);

                    Thread.Sleep(2000);

                    ackReceived.Reset();
                    refreshReceived.Reset();

                    sendSubscriptionPacket(true, false, false, false, false, false, false, false, false, false);

                    if (!ackReceived.WaitOne(500))//Subscription
                        Assert.Fail("Nothing received!");

                    if (!refreshReceived.WaitOne(1500))//Device info + flips
                        Assert.Fail("Nothing received!");

                    #endregion
                }
                else if (button.Equals("CheckGetPositionsWithoutCommunication"))
                {
                    #region CheckGetPositionsWithoutCommunication
                    InitialConditions init = new InitialConditions();
                    initializeTest(init);

                    notProcessedReceived.Reset();
                    sendGetPositionsPacket();

                    if(!notProcessedReceived.WaitOne(500))
                        Assert.Fail("Nothing received!");

                    #endregion
                }
                else if (button.Equals("CheckGetPositionsWithCommunication"))
                {
                    #region CheckGetPositionsWithCommunication
                    InitialConditions init = new InitialConditions();
                    init.moverConnected = true;
                    initializeTest(init);

                    // The 1 s pause lets the table state be known before the positions query, so
                    // the reply is a refresh and not a not-processed answer.
                    Thread.Sleep(1000);//Table needs to be known when query arrives so that tests are nominal

                    refreshReceived.Reset();
                    sendGetPositionsPacket();

                    if(!refreshReceived.WaitOne(500))
                        Assert.Fail("Nothing received!");
                    #endregion
                }
                else if (button.Equals("CheckCorrectTablePresetWithoutCommunication"))
                {
                    #region CheckCorrectTablePresetWithoutCommunication
                    InitialConditions init = new InitialConditions();
                    initializeTest(init);

                    // Presets the highest existing table id. Without the mover it must be not
                    // processed. With the mover it is acked, a simulated move press yields
                    // position reached within 10 s, and that result is acked.
                    UInt32 id = getHighestTableID();

                    if (id == 0)
                    {
                        isInconclusive = true;
                    }
                    else
                    {
                        notProcessedReceived.Reset();
                        sendTablePresetPacket(id);
                        if (!notProcessedReceived.WaitOne(500))
                            Assert.Fail("Nothing received!");
                    }
                    #endregion
                }
                else if (button.Equals("CheckCorrectTablePresetWithCommunication1"))
                {
                    #region CheckCorrectTablePresetWithCommunication1
                    InitialConditions init = new InitialConditions();
                    init.moverConnected = true;
                    initializeTest(init);

                    UInt32 id = getHighestTableID();

                    if (id == 0)
                    {
                        isInconclusive = true;
                    }
                    else
                    {
                        ackReceived.Reset();
                        sendTablePresetPacket(id);

                        if (!ackReceived.WaitOne(500))
                            Assert.Fail("Nothing received!");

                        positionReachedReceived.Reset();
                        myTableService.simulateMovePressed();//Position reached                        

                        if (!positionReachedReceived.WaitOne(10000))
                            Assert.Fail("Nothing received!");

                        sendAck(1, 0);
                    }
                    #endregion
                }
                else if (button.Equals("CheckCorrectTablePresetWithCommunication2"))
                {
                    #region CheckCorrectTablePresetWithCommunication2
                    InitialConditions init = new InitialConditions();
                    init.moverConnected = true;
                    // Bypassing table APRs makes a valid table preset come back as not processed
                    // even with the mover connected.
                    init.bypassTableAPR = true;
                    initializeTest(init);

                    UInt32 id = getHighestTableID();

                    if (id == 0)
                    {
                        isInconclusive = true;
                    }
                    else
                    {
                        notProcessedReceived.Reset();
                        sendTablePresetPacket(id);

                        if(!notProcessedReceived.WaitOne(500))
                            Assert.Fail("Nothing received!");
                    }
                    #endregion
                }
                else if (button.Equals("CheckWrongTablePresetWithoutCommunication"))
                {
                    #region CheckWrongTablePresetWithoutCommunication
                    InitialConditions init = new InitialConditions();
                    initializeTest(init);

                    UInt32 id = getHighestTableID();

                    if (id == 0)
                    {
                        isInconclusive = true;
                    }
                    else
                    {
                        notProcessedReceived.Reset();
                        // id + 1 is beyond the highest known table id. It must be not processed
                        // without the mover and nacked with it.
                        sendTablePresetPacket(id + 1);

                        if(!notProcessedReceived.WaitOne(500))
                            Assert.Fail("Nothing received!");
                    }
                    #endregion
                }
                else if (button.Equals("CheckWrongTablePresetWithCommunication"))
                {
                    #region CheckWrongTablePresetWithCommunication
                    InitialConditions init = new InitialConditions();
                    init.moverConnected = true;
                    initializeTest(init);

                    UInt32 id = getHighestTableID();

                    if (id == 0)
                    {
                        isInconclusive = true;
                    }
                    else
                    {
                        nackReceived.Reset();
                        sendTablePresetPacket(id + 1);

                        if (!nackReceived.WaitOne(500))
                            Assert.Fail("Nothing received!");
                    }
                    #endregion
                }
                else if (button.Equals("CheckCorrectProtocolPresetWithoutCommunication"))
                {
                    #region CheckCorrectProtocolPresetWithoutCommunication
                    InitialConditions init = new InitialConditions();
                    initializeTest(init);

                    UInt32 id = getHighestProtocolID();

                    if (id == 0)
                    {
                        isInconclusive = true;
                    }
                    else
                    {
                        notProcessedReceived.Reset();
                        sendProtocolPresetPacket(id, 1);

                        if(!notProcessedReceived.WaitOne(500))
                            Assert.Fail("Nothing received!");
                    }
                    #endregion
                }
                else if (button.Equals("CheckCorrectProtocolPresetWithCommunication2"))
                {
                    #region CheckCorrectProtocolPresetWithCommunication2
                    InitialConditions init = new InitialConditions();
                    init.moverConnected = true;
                    init.generatorConnected = true;
                    init.bypassTableAPR = true;
                    initializeTest(init);                   

                    // With table APRs bypassed, a protocol that embeds a table APR must be refused
                    // as not processed.
                    ProtocolMap protocolMap = getAProtocolID(true);

                    if (protocolMap.id == 0)
                    {
                        isInconclusive = true;
                    }
                    else
                    {
                        notProcessedReceived.Reset();
                        sendProtocolPresetPacket(protocolMap.id, protocolMap.patientType);

                        if (!notProcessedReceived.WaitOne(1000))
                            Assert.Fail("Nothing received!");
                    }
                    #endregion
                }
                else if (button.Equals("CheckCorrectProtocolPresetWithCommunication3"))
                {
                    #region CheckCorrectProtocolPresetWithCommunication3
                    Console.WriteLine("(beware : to be properly loaded, protocols must be recorded with generator simulator!)");

                    InitialConditions init = new InitialConditions();
                    init.moverConnected = true;
                    init.generatorConnected = true;
                    initializeTest(init);

                    ProtocolMap protocolMap = getAProtocolID(true);

                    if (protocolMap.id == 0)
                    {
                        isInconclusive = true;
                    }
                    else
                    {
                        ackReceived.Reset();
                        sendProtocolPresetPacket(protocolMap.id, protocolMap.patientType);

                        if(!ackReceived.WaitOne(500))
                            Assert.Fail("Nothing received!");

                        // Here the move is triggered by a simulated move press after the ack, and
                        // position reached must follow within 1 s.
                        positionReachedReceived.Reset();
                        myTableService.simulateMovePressed();//Position reached

                        if (!positionReachedReceived.WaitOne(1000))
                            Assert.Fail("Nothing received!");

                        sendAck(1, 0);
                    }
                    #endregion
                }
                else if (button.Equals("CheckWrongProtocolPresetWithoutCommunication"))
                {
                    #region CheckWrongProtocolPresetWithoutCommunication
                    InitialConditions init = new InitialConditions();
                    initializeTest(init);

                    UInt32 id = getHighestProtocolID();

                    if (id == 0)
                    {
                        isInconclusive = true;
                    }
                    else
                    {
                        notProcessedReceived.Reset();
                        // A protocol id one past the highest must be not processed while the mover
                        // is disconnected.
                        sendProtocolPresetPacket(id + 1, 1);

                        if(!notProcessedReceived.WaitOne(500))
                            Assert.Fail("Nothing received!");
                    }
                    #endregion
                }
                else if (button.Equals("CheckSuspension"))
                {
                    #region CheckSuspension
                    Console.WriteLine("(beware : to be properly loaded, protocols must be recorded with generator simulator!)");
                    
                    InitialConditions init = new InitialConditions();
                    init.moverConnected = true;
                    init.generatorConnected = true;
                    // With suspension in use, both protocol presets (without and with an embedded
                    // table APR) are still acked and reach position within 1 s. A plain table
                    // preset must be not processed. Each stage that finds no id marks the run
                    // inconclusive but lets the next stage run.
                    init.suspensionUsed = true;
                    initializeTest(init);

                    #region Non embedded protocol
                    ProtocolMap protocolMap = getAProtocolID(false);

                    if (protocolMap.id == 0)
                    {
                        isInconclusive = true;
                    }
                    else
                    {
                        ackReceived.Reset();
                        positionReachedReceived.Reset();
                        sendProtocolPresetPacket(protocolMap.id, protocolMap.patientType);

                        if (!ackReceived.WaitOne(1000))
                            Assert.Fail("Nothing received!");

                        if (!positionReachedReceived.WaitOne(1000))
                            Assert.Fail("Nothing received!");

                        sendAck(1, 0);
                    }
                    #endregion

                    #region Embedded protocol
                    protocolMap = getAProtocolID(true);

                    if (protocolMap.id == 0)
                    {
                        isInconclusive = true;
                    }
                    else
                    {
                        ackReceived.Reset();
                        positionReachedReceived.Reset();
                        sendProtocolPresetPacket(protocolMap.id, protocolMap.patientType);

                        if (!ackReceived.WaitOne(1000))
                            Assert.Fail("Nothing received!");

                        if (!positionReachedReceived.WaitOne(1000))
                            Assert.Fail("Nothing received!");

                        sendAck(1, 0);
                    }
                    #endregion

                    #region Table
                    UInt32 id = getHighestTableID();

                    if (id == 0)
                    {
                        isInconclusive = true;
                    }
                    else
                    {
                        notProcessedReceived.Reset();
                        sendTablePresetPacket(id);

                        if (!notProcessedReceived.WaitOne(500))
                            Assert.Fail("Nothing received!");
                    }
                    #endregion
                    #endregion
                }
                else if (button.Equals("CheckEmergency"))
                {
                    #region CheckEmergency
                    InitialConditions init = new InitialConditions();
                    init.moverConnected = true;
                    init.generatorConnected = true;
                    // With the emergency button pressed on the mover, all three presets must be
                    // answered as not processed.
                    init.emergencyButton = true;
                    initializeTest(init);

                    #region Non embedded protocol
                    ProtocolMap protocolMap = getAProtocolID(false);

                    if (protocolMap.id == 0)
                    {
                        isInconclusive = true;
                    }
                    else
                    {
                        notProcessedReceived.Reset();
                        sendProtocolPresetPacket(protocolMap.id, protocolMap.patientType);

                        if (!notProcessedReceived.WaitOne(1000))
                            Assert.Fail("Nothing received!");
                    }
                    #endregion

                    #region Embedded protocol
                    protocolMap = getAProtocolID(true);

                    if (protocolMap.id == 0)
                    {
                        isInconclusive = true;
                    }
                    else
                    {
                        notProcessedReceived.Reset();
                        sendProtocolPresetPacket(protocolMap.id, protocolMap.patientType);

                        if (!notProcessedReceived.WaitOne(1000))
                            Assert.Fail("Nothing received!");
                    }
                    #endregion

                    #region Table
                    UInt32 id = getHighestTableID();

                    if (id == 0)
                    {
                        isInconclusive = true;
                    }
                    else
                    {
                        notProcessedReceived.Reset();
                        sendTablePresetPacket(id);

                        if (!notProcessedReceived.WaitOne(500))
                            Assert.Fail("Nothing received!");
                    }
                    #endregion
                    #endregion                   
                }
                else if (button.Equals("CheckCorrectProtocolPresetWithCommunicationLoadingFailure"))
                {
                    #region CheckCorrectProtocolPresetWithCommunicationLoadingFailure
                    InitialConditions init = new InitialConditions();
                    init.moverConnected = true;
                    init.generatorConnected = true;
                    initializeTest(init);                    

                    #region Table
                    ProtocolMap protocolMap = getAProtocolID(true);

                    if (protocolMap.id == 0)
                    {
                        isInconclusive = true;
                    }
                    else
                    {
                        ackReceived.Reset();
                        sendProtocolPresetPacket(protocolMap.id, protocolMap.patientType);

                        if (!ackReceived.WaitOne(1000))
                            Assert.Fail("Nothing received!");

                        // The mover is set to fail its next preset. After a 2 s pause a simulated
                        // move press must produce position not reached within 5 s, which is then
                        // acked.
                        mover.nextTablePresetResult(true);//Setting the next load to be a fail
                        Thread.Sleep(2000);
                        positionNotReachedReceived.Reset();
                        myTableService.simulateMovePressed();//Position reached (Fail)

                        if (!positionNotReachedReceived.WaitOne(5000))
                            Assert.Fail("Nothing received!");

                        sendAck(1, 0);
                    }
                    #endregion

                    // A 5 s gap separates the table failure from the generator stage. The
                    // generator failure is reported through the same position-not-reached event.
                    Thread.Sleep(5000);

                    #region Generator
                    protocolMap = getAProtocolID(false);

                    if (protocolMap.id == 0)
                    {
                        isInconclusive = true;
                    }
                    else
                    {
                        GeneratorSimulator.Instance.nextGeneratorPresetResult(true);//Setting the next load to be a fail
                        ackReceived.Reset();
                        positionNotReachedReceived.Reset();
                        sendProtocolPresetPacket(protocolMap.id, protocolMap.patientType);

                        if (!ackReceived.WaitOne(1000))
                            Assert.Fail("Nothing received!");

                        if (!positionNotReachedReceived.WaitOne(5000))
                            Assert.Fail("Nothing received!");

                        sendAck(1, 0);
                    }
                    #endregion 
                    #endregion
                }
                else if (button.Equals("PostExposureEvent"))
                {
                    #region PostExposureEvent
                    // Only sets up the connected state. Nothing is sent or awaited afterwards.
                    InitialConditions init = new InitialConditions();
                    init.moverConnected = true;
                    init.generatorConnected = true;
                    initializeTest(init);
                    #endregion                   
                }
                else if (button.Equals("DoubleConsecutiveQuery"))
                {
                    #region DoubleConsecutiveQuery
                    InitialConditions init = new InitialConditions();
                    init.moverConnected = true;
                    init.generatorConnected = true;
                    init.geneResults = true;
                    initializeTest(init);

                    generatorReachedReceived.Reset();

                    // Two execution results are pushed back to back. A one-shot timer then waits
                    // up to 1 s for each generator-reached packet and acks it, on the timer
                    // thread. `executeTest` does not wait for that timer, so the result is
                    // recorded before those acks happen.
                    for (int i = 0; i < 2; i++)
                    {
                        myTableService.sendProtocolExecutionResult(null, false);
                    }
                    PlatinumTimer myTimer = new PlatinumTimer();
                    myTimer.Interval = 100;
                    myTimer.AutoReset = false;

                    myTimer.Elapsed += (Object s, ElapsedEventArgs z) =>
                    {
                        for (int i = 0; i < 2; i++)
                        {
                            if (generatorReachedReceived.WaitOne(1000))
                            {
                                generatorReachedReceived.Reset();
                                sendAck(1, 0);
                            }
                        }
                    };

                    myTimer.Start();
                    #endregion                   
                }
                else if (button.Equals("SeptConsecutiveQuery"))
                {
                    #region SeptConsecutiveQuery
                    InitialConditions init = new InitialConditions();
                    init.moverConnected = true;
                    init.generatorConnected = true;
                    init.geneResults = true;
                    initializeTest(init);

                    generatorReachedReceived.Reset();

                    // Same pattern as the double query but with seven results. The timer callback
                    // can block for up to 7 s while the scenario itself has already finished.
                    for (int i = 0; i < 7; i++)
                    {
                        myTableService.sendProtocolExecutionResult(null, false);//Send 7 Xray query
                    }
                    PlatinumTimer myTimer = new PlatinumTimer();
                    myTimer.Interval = 100;
                    myTimer.AutoReset = false;

                    myTimer.Elapsed += (Object s, ElapsedEventArgs z) =>
                    {
                        for (int i = 0; i < 7; i++)
                        {
                            if (generatorReachedReceived.WaitOne(1000))
                            {
                                generatorReachedReceived.Reset();
                                sendAck(1, 0);
                            }
                        }
                    };                    

                    myTimer.Start();
                    #endregion                   
                }
                else if (button.Equals("IncompleteConnectSequence"))
                {
                    #region IncompleteConnectSequence
                    // Runs only the first handshake step (device info and its ack), then starts
                    // pings. After 2 s the link must still not count as initiated, because
                    // subscription and queries were never sent.
                    checkTableDisconnection();

                    #region Establishing connexion with the WS
                    ignoreNextPacket = false;
                    ackReceived.Reset();
                    deviceInfoReceived.Reset();

                    sendDeviceInfoPacket(RennotoProtocol.getProtocolRevision());
                    
                    if(!ackReceived.WaitOne(2000))
                        Assert.Fail("Nothing received!");

                    if (!deviceInfoReceived.WaitOne(1000))
                        Assert.Fail("Nothing received!");                    

                    sendAck(1, 0);

                    #region Watchdog

                    if (!pingTimer.Enabled)
                    {
                        pingTimer = new PlatinumTimer();
                        pingTimer.AutoReset = true;
                        pingTimer.Interval = 1000;

                        pingTimer.Elapsed += (Object s, ElapsedEventArgs z) =>
                        {
                            try
                            {
                                watchdogIntercept();
                            }
                            catch (Exception)
                            {
                                Console.WriteLine("Connexion with the WS lost");
                                pingTimer.Stop();
                                WSClientEstablishesConnexion();
                            }
                        };

                        pingTimer.Start();
                    }

                    #endregion

                    Thread.Sleep(Convert.ToInt32(2000));
                    Assert.IsFalse(TableService.Instance.isWSConnectionInitiated());
                    #endregion
                    #endregion                    
                }
                else if (button.Equals("BadCommunicationProtocol"))
                {
                    #region BadCommunicationProtocol
                    checkTableDisconnection();

                    #region Establishing connexion with the WS
                    ignoreNextPacket = false;
                    nackReceived.Reset();
                    // Revision 1 is sent as the protocol revision and must be nacked. A flips
                    // packet sent afterwards must also be nacked. After 2 s of pings, the full
                    // handshake must still succeed.
                    sendDeviceInfoPacket(1); //Bad version

                    if(!nackReceived.WaitOne(1000))
                        Assert.Fail("Nothing received!");

                    nackReceived.Reset();
                    sendFlipsPacket(0x03,//North + West
                        1);//device type

                    if (!nackReceived.WaitOne(1000))
                        Assert.Fail("Nothing received!");

                    #region Watchdog

                    if (!pingTimer.Enabled)
                    {
                        pingTimer = new PlatinumTimer();
                        pingTimer.AutoReset = true;
                        pingTimer.Interval = 1000;

                        pingTimer.Elapsed += (Object s, ElapsedEventArgs z) =>
                        {
                            try
                            {
                                watchdogIntercept();
                            }
                            catch (Exception)
                            {
                                Console.WriteLine("Connexion with the WS lost");
                                pingTimer.Stop();
                                WSClientEstablishesConnexion();
                            }
                        };

                        pingTimer.Start();
                    }

                    #endregion

                    Thread.Sleep(Convert.ToInt32(2000));
                    WSClientEstablishesConnexion();                   
                    #endregion
                    #endregion                    
                }
                else if (button.Equals("GreaterSize"))
                {
                    #region GreaterSize
                    byte[] bytes = null;

                    InitialConditions init = new InitialConditions();
                    init.moverConnected = true;
                    init.generatorConnected = true;
                    initializeTest(init);                  

                    // 258 bytes: a command byte, 0xFF in the length position, and 256 bytes of
                    // 0x03, one more than a byte can count. The array first goes through the
                    // protocol implementation's SET path. After 6 s the same bytes are sent raw
                    // through `mock`.
                    bytes = new byte[258];
                    bytes[0] = 0x19; // Command set hfr apr value
                    bytes[1] = 0xFF; // > size max

                    for (int i = 2; i < 258; i++)
                        bytes[i] = 0x03;                   

                    RennotoProtocolImplementation.Instance.sendSETPacket(bytes, null, false);

                    Thread.Sleep(6000);

                    mock.SendToPlatinumView(bytes);
                    #endregion                    
                }
                else if (button.Equals("SendProtocolID"))
                {
                    #region SendProtocolID
                    // The text box is read on the UI thread and converted there. Non-numeric text
                    // throws and ends the scenario as failed. The preset uses patient type 0 and
                    // expects ack, position reached within 10 s, then generator reached within 3
                    // s.
                    RefreshReturn myAssign = () => {  return Convert.ToUInt32(protocolID.Text); } ;

                    UInt32 id = PlatinumTools.SynchronousUIThreadExecution<UInt32>(myAssign,"");


                    ackReceived.Reset();
                    sendProtocolPresetPacket(id, 0);

                    if (!ackReceived.WaitOne(500))
                        Assert.Fail("Nothing received!");
                    
                    positionReachedReceived.Reset();

                    generatorReachedReceived.Reset();

                    if (!positionReachedReceived.WaitOne(10000))
                        Assert.Fail("Nothing received!");

                    sendAck(1, 0);

                    if (!generatorReachedReceived.WaitOne(1000 * 3))
                        Assert.Fail("Nothing received!");

                    sendAck(1, 0);//Ack for the resulting query of the generator

                    #endregion                    
                }

                // `e.Argument` is the button name, which `executeTestEnded` later uses to find the
                // button to colour.
                TestResult passed = new TestResult((string)e.Argument, null, isInconclusive);
                e.Result = passed;

            }
            catch (Exception err)
            {
                TestResult failed = new TestResult((string)e.Argument, err, false);
                e.Result = failed;
            }
        }

       /// <summary>
       /// Runs when the worker completes. It finds the button by the name carried in the result and
       /// shows red with the exception message, white for inconclusive, or green for passed. It
       /// then re-enables the page and reports answer 0 to the sequencer.
       /// </summary>
       private void executeTestEnded(object sender, RunWorkerCompletedEventArgs e)
        {
            TestResult result = (TestResult)e.Result;
            Button button = (Button)mainLayout.FindName(result.button);

            if (result.Error != null)
            {
                statusLabel.Text = PlatinumTools.getEntireExceptionMessage(result.Error);
                button.Background = red;
            }
            else if (result.isInconclusive)
            {
                button.Background = white;
            }
            else
            {
                button.Background = green;
            }

            this.IsEnabled = true;
            myTestsProcess.newAnswerReceived(0, true, true);
        }

        /// <summary>
        /// Clears the status, then runs the clicked button's scenario in the background. The
        /// button's Name must equal one of the strings tested in `executeTest`.
        /// </summary>
        private void testClicked(object sender, RoutedEventArgs e)
        {            
            statusLabel.Text = "";

            using (BackgroundWorker bw = new BackgroundWorker())
            {
                bw.DoWork += executeTest;
                bw.RunWorkerCompleted += executeTestEnded;

                string button = ((Button)sender).Name;
                bw.RunWorkerAsync(button);
            }
        }      

        /// <summary>
        /// Order matters: the link handshake comes first, then the mover and generator states,
        /// which each include their own waits. Next comes the scenario's subscription set, which
        /// must be acked within 500 ms. Then the bypass settings, and last the next-preset outcomes
        /// and the emergency/suspension flags, which are written only to devices that were
        /// connected.
        /// </summary>
        private void initializeTest(InitialConditions init)
        {
            connectToTheWS();

            connectToMover(init.moverConnected);

            connectToGenerator(init.generatorConnected);

            ackReceived.Reset();
            sendSubscriptionPacket(init.tableRefreshes, init.lih, init.flips, init.geneResults, init.refreshesGene,
                init.tableResults, init.postExpo, init.geneErrors, init.detectorSelect, init.databaseUpdates);

            if (!ackReceived.WaitOne(500)) 
                Assert.Fail("Nothing received!");

            myApp.settings.BypassCMTAPR = init.bypassTableAPR;
            myApp.settings.BypassBELVEVEXColliAPR = init.bypassCollimator;

            if (init.moverConnected)
            {
                mover.nextTablePresetResult(init.nextTablePresetFailure);
                // Move commands are reset before the emergency and suspension flags are applied,
                // so earlier scenarios do not carry queued moves into this one.
                myTableService.resetMoveCommands();
                mover.myTablePositions.isEmergencyButtonPressed = init.emergencyButton;
                mover.myTablePositions.suspensionUsed = init.suspensionUsed;
            }

            if (init.generatorConnected)
            {
                GeneratorSimulator.Instance.nextGeneratorPresetResult(init.nextGeneratorPresetFailure);
            }
        }
        #endregion

        private void pageLoaded(object s, RoutedEventArgs z)
        {
        }

        /// <summary>
        /// Background work for the connect button: performs the first full handshake off the UI
        /// thread.
        /// </summary>
        private void connectInit(object sender, DoWorkEventArgs e)
        {
            WSClientEstablishesConnexion();
        }

        private void pageUnloaded(object sender, RoutedEventArgs e)
        {

        }       

        /// <summary>
        /// Builds one queued command for every Button found under `mainLayout`, in child order, and
        /// hands the queue to the sequencer. Each command starts the same worker flow as a single
        /// click.
        /// </summary>
        private void runAllClicked(object sender, RoutedEventArgs e)
        {
            Queue<PlatinumProcess.Execute> cmd = new Queue<PlatinumProcess.Execute>();
            addRecursively(ref cmd, mainLayout.Children);
            myTestsProcess.executeCompositeCommands(cmd, "runAllClicked (WSFrame)", (bool cancelled) => { });            
        }

        /// <summary>
        /// Walks nested panels depth-first. Buttons become commands, panels are descended into, and
        /// other elements are skipped.
        /// </summary>
        private void addRecursively(ref Queue<PlatinumProcess.Execute> cmd, UIElementCollection children)
        {
            foreach (UIElement elmt in children)
            {
                PlatinumProcess.Execute exec=null;// limite la création d'objets inutiles

                if (elmt is Button)
                {
                    cmd.Enqueue(exec ?? (exec = () => 
                    {
                        // Each command registers answer 0 as the only expected answer before
                        // starting. `executeTestEnded` reports that answer when the scenario
                        // finishes.
                        myTestsProcess.resetPossibleAnswers();
                        myTestsProcess.addPossibleAnswer(0);
                        using (BackgroundWorker bw = new BackgroundWorker())
                        {
                            bw.DoWork += executeTest;
                            bw.RunWorkerCompleted += executeTestEnded;
                            bw.RunWorkerAsync(((Button)elmt).Name);
                        }
                    }));
                }
                else if (elmt is Panel)
                {
                    Panel p = (Panel)elmt;
                    addRecursively(ref cmd, p.Children);
                }
            }
        }

        private void ToggleButton_Click(object sender, RoutedEventArgs e)
        {
            // Packets start reaching `packetReceived` only from here on. The subscription is added
            // on every click, and the connect button is disabled at the end.
            mock.NewPacketReceivedEvent += new RennotoWSMock.NewPacketReceivedEventHandler(packetReceived);

            // The message is only shown. The connection still goes ahead when the workstation type
            // is not 3.
            if (myApp.settings.workstationType != 3 || !myApp.settings.workstationType.HasValue)
            {
                statusLabel.Text = "Set workstation type = Tallania before running the tests!";
            }

            mock.connect();

            // The handshake runs on a worker so the UI thread stays free. The packet handler
            // therefore runs away from the UI thread as well.
            using (BackgroundWorker bw = new BackgroundWorker())
            {
                bw.DoWork += connectInit;                
                bw.RunWorkerAsync();
            }
            connectButton.IsEnabled = false;
        }
    }
}
