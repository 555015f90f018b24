/*
 * Runs diagnostic tests from a page of buttons, each test picked by the clicked button's name. A
 * click starts a BackgroundWorker whose executeTest disables the page, runs the branch matching
 * the name on a pool thread and returns a TestResult. executeTestEnded then colours the button and
 * re-enables the page. Run All walks the layout into a queue of commands for myTestsProcess; each
 * command waits for answer 0, which executeTestEnded reports. Protocol presets are sent at once or
 * held in hasToSendPreset until the prep button is released, following the checkbox state in
 * sendPresetWhenPrepReleased.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Diagnostics;
using System.ServiceProcess;
using System.Windows.Threading;
using System.Timers;
using System.ComponentModel;


namespace PlatinumView
{
	/// <summary>
	/// Page UI bouchons
	/// </summary>
    public partial class PlatinumViewTests : Page
    {        
        #region variables     
               
        // Generals attributes
        private PlatinumProcess myTestsProcess = new PlatinumProcess(true);
        /// <summary>
        /// Application object, used for brush resources, the DatabaseFound event and the main
        /// window queried by the GetThreadsID test.
        /// </summary>
        public App myApp = (App)App.Current;
        /// <summary>
        /// Shared table service: it raises PrepPressed and reports whether the hardware connection
        /// is initiated.
        /// </summary>
        private TableService myTableService = TableService.Instance;        
        /// <summary>
        /// The field initializer sets a connection before any database check;
        /// widgetsDependance_BDDConnection closes it and may replace it, and sendProtocolPreset
        /// reads protocols through it.
        /// </summary>
        private PlatinumDataConnection myConn = new PlatinumDataConnection();        

        // Attributes
        private SolidColorBrush green;
        /// <summary>
        /// Button backgrounds set by executeTestEnded: green for a pass, red for an exception,
        /// white for an inconclusive result.
        /// </summary>
        private SolidColorBrush red;
        private SolidColorBrush white;
        /// <summary>
        /// Mirrors the checkbox; when true, the SendProtocol test defers the send until the prep
        /// button is released.
        /// </summary>
        private bool sendPresetWhenPrepReleased = false;
        /// <summary>
        /// Set when a send was deferred; prepPressedChanged acts on it and sendProtocolPreset
        /// clears it.
        /// </summary>
        private bool hasToSendPreset = false;
        /// <summary>
        /// Static, so every instance of the page shares it; the TestProcessManager completion
        /// callback sets it and that test waits on it.
        /// </summary>
        private static AutoResetEvent processEnded = new AutoResetEvent(false);
        #endregion

        #region attributes
        #endregion

        #region page init
        /// <summary>
		/// Constructor
		/// </summary> 
		public PlatinumViewTests()
		{
            InitializeComponent();                       
            
            // init var        
            green = (SolidColorBrush)myApp.FindResource("greenColorDynamic");
            // FindResource throws if the key is missing, and the cast fails if the resource is not
            // a SolidColorBrush.
            red = (SolidColorBrush)myApp.FindResource("redErrors");
            white = new SolidColorBrush(Colors.White); 
            
            // Subscribing covers a database found after the page is built; the direct call just
            // below covers one found before.
            myApp.DatabaseFound += new App.DatabaseFoundHandler(widgetsDependance_BDDConnection);
            widgetsDependance_BDDConnection(this, new EventArgs());
            // prepPressedChanged sends a deferred preset when the prep button is released.
            myTableService.PrepPressed += new TableService.PrepPressedHandler(prepPressedChanged);                                 
		}

        /// <summary>
        /// Parameterless delegate type used to wrap the anonymous blocks handed to the
        /// PlatinumTools UI-thread helpers.
        /// </summary>
        private delegate void Refresh();
        private void prepPressedChanged(Object sender, BoolEventArgs e)
        {            
            // The check and the send run through PlatinumTools.UIThreadExecution, so
            // sendProtocolPreset reads GeneratorPresetField the same way as in the SendProtocol
            // test.
            PlatinumTools.UIThreadExecution(DispatcherPriority.Normal, new Refresh(delegate
            {
                // A false parameter is treated as release. A preset goes out only if one is
                // pending and deferral is on, so a release with nothing pending does nothing.
                if (e.myParam == false && hasToSendPreset && sendPresetWhenPrepReleased)
                {
                    sendProtocolPreset();
                }
            }));
        }
                
        /// <summary>
        /// Called when the connection is found.
		/// </summary>         
        private void widgetsDependance_BDDConnection(Object sender, EventArgs e)
        {
            // On the first call this closes the connection made by the field initializer; on later
            // DatabaseFound events it closes the previous connection before replacing it.
            if (myConn != null)
            {
                DatabaseManager.Instance.closeDatabaseConnection(myConn);
            }
            if (myApp.isDatabaseFound())
            {
                // A new connection is taken only while the application reports the database as
                // found.
                myConn = DatabaseManager.Instance.getDatabaseConnection(false);                                
            }
        }

        /// <summary>
        /// Called when the page is loaded
        /// </summary>
        private void pageLoaded(object s, RoutedEventArgs z)
        {          
            Console.WriteLine("Init() :");            
        }    
        #endregion

        #region page listeners                   
        /// <summary>
        /// Called when the page is unloaded
        /// </summary>
        private void pageUnloaded(object sender, RoutedEventArgs e)
        {            
        }
        #endregion       

        #region tests
        /// <summary>
        /// BackgroundWorker DoWork handler, so it runs on a pool thread; e.Argument carries the
        /// clicked button's name. Any exception from a branch, including Assert.Fail, ends in a
        /// TestResult carrying that exception; otherwise the result carries no error.
        /// </summary>
        private void executeTest(object sender, DoWorkEventArgs e)
        {                                    
            // Priority Send disables the whole page so no other test can start; executeTestEnded
            // enables it again.
            PlatinumTools.UIThreadExecution(DispatcherPriority.Send, new Refresh(delegate
            {
                this.IsEnabled = false;
            }));

            // A name that matches no branch below runs nothing and still produces a passing
            // result.
            string currentButtonClicked = Convert.ToString(e.Argument);                        

            try
            {
                bool inconclusive = false;                

                Console.WriteLine(currentButtonClicked + " :");
                if (currentButtonClicked.Equals("FastPackets"))
                {
                    // Without an initiated hardware connection nothing is sent and the test
                    // passes.
                    if (myTableService.isHardwareConnectionInitiated())
                    {
                        SetPacket setPacket = new SetPacket(55, 1);
                        // Every jog movement key is added with value 0; the cast to ushort keeps
                        // only the low 16 bits of each key.
                        foreach (int key in ProtocolImplementation.getJogMovementsSet())
                        {
                            ushort ushortKey = (ushort)key;
                            setPacket.Add(new Data(ushortKey, 0));
                        }
                        // Parses "11111" in base 2, giving 31, the five low bits set.
                        int control = Convert.ToInt32("11111", 2);
                        setPacket.Add(new Data((ushort)23, control));
                        setPacket.Add(new Data((ushort)24, 0));

                        // The acknowledge packet is sent before the SET packet; both go through
                        // the socket's TESTS_trySend entry point.
                        MoverPacketType packetCMD = new MoverPacketType(ProtocolImplementation.getAckPacket(), false);
                        SocketConnectionAsync.Instance.TESTS_trySend(packetCMD);

                        MoverPacketType packetSET = new MoverPacketType(setPacket.getBytes(), false);
                        SocketConnectionAsync.Instance.TESTS_trySend(packetSET);
                    }
                }                
                else if (currentButtonClicked.Equals("GetThreadsID"))
                {
                    // Cast to DispatcherPriority, 10 is Send, the highest regular priority.
                    int priority = 10;                    
                    PlatinumTools.UIThreadExecution((DispatcherPriority)priority, new Refresh(delegate
                    {
                        // One line per service: joysticks, table, generator, logs, then the main
                        // window interface.
                        this.resultsListBox.Text = Joysticks.Instance.getThreadsID() + Environment.NewLine +
                                                    TableService.Instance.getThreadsID() + Environment.NewLine +
                                                    GeneratorService.Instance.getThreadsID() + Environment.NewLine +
                                                    Logs.Instance.getThreadsID() + Environment.NewLine +
                                                    myApp.getMainWindow().getInterface().getThreadsID();
                    }));
                }
                else if (currentButtonClicked.Equals("FillTracesBuffer"))
                {                                        
                    // 1100 iterations over six trace writers give 6600 written lines, each tagged
                    // with its iteration number.
                    for (int i = 0; i < 1100; i++)
                    {
                        Logs.Instance.writeGeneratorTrace("test " + i + Environment.NewLine);
                        Logs.Instance.writeTrace("test " + i + Environment.NewLine);
                        Logs.Instance.writeJoysticksTrace("test " + i + Environment.NewLine);
                        Logs.Instance.writeMulticonsoleTrace("test " + i + Environment.NewLine);
                        Logs.Instance.writeUITrace("test " + i + Environment.NewLine);
                        Logs.Instance.writeWorkstationTrace("test " + i + Environment.NewLine);
                    }
                }
                else if (currentButtonClicked.Equals("SetLazy"))
                {
                    // Turns lazy mode on and a one-shot 10000 ms timer turns it off. The test
                    // reports its result at once, before the timer fires.
                    PlatinumViewTestsInterface.setLazyWS(true);
                    PlatinumTimer lazyTimer = new PlatinumTimer();
                    lazyTimer.AutoReset = false;
                    lazyTimer.Interval = 10000;
                    lazyTimer.Elapsed += delegate (object s, ElapsedEventArgs z)
                    {
                        PlatinumViewTestsInterface.setLazyWS(false);
                    };
                    lazyTimer.Start();
                }
                else if (currentButtonClicked.Equals("WrongWSProtocolRevision"))
                {
                    // The wrong revision stays in place for 60000 ms (one minute) before the
                    // one-shot timer restores it.
                    PlatinumViewTestsInterface.setWrongWSProtocolRevision();
                    PlatinumTimer wsProtocolRevisionTimer = new PlatinumTimer();
                    wsProtocolRevisionTimer.AutoReset = false;
                    wsProtocolRevisionTimer.Interval = 60000;
                    wsProtocolRevisionTimer.Elapsed += delegate (object s, ElapsedEventArgs z)
                    {
                        PlatinumViewTestsInterface.restoreWSProtocolRevision();
                    };
                    wsProtocolRevisionTimer.Start();
                }
                else if (currentButtonClicked.Equals("SendForcedDetectorChanged"))
                {
                    PlatinumViewTestsInterface.sendForcedDetectorEvent();
                }
                else if (currentButtonClicked.Equals("NoAnswerToProtocolPresets"))
                {
                    // Answers to protocol presets stay off for 10000 ms, then the one-shot timer
                    // turns them back on.
                    PlatinumViewTestsInterface.answersToWSProtocols(false);
                    PlatinumTimer preTimer = new PlatinumTimer();
                    preTimer.AutoReset = false;
                    preTimer.Interval = 10000;
                    preTimer.Elapsed += delegate (object s, ElapsedEventArgs z)
                    {
                        PlatinumViewTestsInterface.answersToWSProtocols(true);
                    };
                    preTimer.Start();
                }
                else if (currentButtonClicked.Equals("SendOversizedGET"))
                {
                    // A GET packet for receiver 57 built from the fixed list of 91 identifiers
                    // added below, in that order.
                    GetPacket getPacket = new GetPacket(57);
                    getPacket.Add((ushort)29);
                    getPacket.Add((ushort)30);
                    getPacket.Add((ushort)28);
                    getPacket.Add((ushort)46);
                    getPacket.Add((ushort)47);
                    getPacket.Add((ushort)45);
                    getPacket.Add((ushort)18);
                    getPacket.Add((ushort)17);
                    getPacket.Add((ushort)19);
                    getPacket.Add((ushort)15);
                    getPacket.Add((ushort)20);
                    getPacket.Add((ushort)16);
                    getPacket.Add((ushort)106);
                    getPacket.Add((ushort)40);
                    getPacket.Add((ushort)43);
                    getPacket.Add((ushort)41);
                    getPacket.Add((ushort)44);
                    getPacket.Add((ushort)38);
                    getPacket.Add((ushort)109);
                    getPacket.Add((ushort)23);
                    getPacket.Add((ushort)24);
                    getPacket.Add((ushort)22);
                    getPacket.Add((ushort)9);
                    getPacket.Add((ushort)14);
                    getPacket.Add((ushort)12);
                    getPacket.Add((ushort)10);
                    getPacket.Add((ushort)11);
                    getPacket.Add((ushort)8);
                    getPacket.Add((ushort)111);
                    getPacket.Add((ushort)35);
                    getPacket.Add((ushort)36);
                    getPacket.Add((ushort)34);
                    getPacket.Add((ushort)1);
                    getPacket.Add((ushort)2);
                    getPacket.Add((ushort)0);
                    getPacket.Add((ushort)4);
                    getPacket.Add((ushort)101);
                    getPacket.Add((ushort)102);
                    getPacket.Add((ushort)107);
                    getPacket.Add((ushort)108);
                    getPacket.Add((ushort)113);
                    getPacket.Add((ushort)114);
                    getPacket.Add((ushort)115);
                    getPacket.Add((ushort)118);
                    getPacket.Add((ushort)117);
                    getPacket.Add((ushort)119);
                    getPacket.Add((ushort)116);
                    getPacket.Add((ushort)88);
                    getPacket.Add((ushort)87);
                    getPacket.Add((ushort)75);
                    getPacket.Add((ushort)73);
                    getPacket.Add((ushort)81);
                    getPacket.Add((ushort)80);
                    getPacket.Add((ushort)98);
                    getPacket.Add((ushort)95);
                    getPacket.Add((ushort)96);
                    getPacket.Add((ushort)97);
                    getPacket.Add((ushort)79);
                    getPacket.Add((ushort)78);
                    getPacket.Add((ushort)74);
                    getPacket.Add((ushort)76);
                    getPacket.Add((ushort)77);
                    getPacket.Add((ushort)70);
                    getPacket.Add((ushort)62);
                    getPacket.Add((ushort)72);
                    getPacket.Add((ushort)67);
                    getPacket.Add((ushort)69);
                    getPacket.Add((ushort)63);
                    getPacket.Add((ushort)66);
                    getPacket.Add((ushort)68);
                    getPacket.Add((ushort)61);
                    getPacket.Add((ushort)112);
                    getPacket.Add((ushort)84);
                    getPacket.Add((ushort)83);
                    getPacket.Add((ushort)99);
                    getPacket.Add((ushort)82);
                    getPacket.Add((ushort)85);
                    getPacket.Add((ushort)86);
                    getPacket.Add((ushort)110);
                    getPacket.Add((ushort)49);
                    getPacket.Add((ushort)59);
                    getPacket.Add((ushort)60);
                    getPacket.Add((ushort)50);
                    getPacket.Add((ushort)91);
                    getPacket.Add((ushort)92);
                    getPacket.Add((ushort)93);
                    getPacket.Add((ushort)94);
                    getPacket.Add((ushort)89);
                    getPacket.Add((ushort)90);
                    getPacket.Add((ushort)103);
                    getPacket.Add((ushort)104);
                    getPacket.Add((ushort)105);

                    // The packet is addressed to both receivers 128 and 57; being a HashSet, a
                    // repeated receiver would count once.
                    HashSet<int> receiversList = new HashSet<int>();
                    receiversList.Add(128);
                    receiversList.Add(57);
                    ProtocolImplementation.Instance.sendPacket(getPacket.getBytes(), receiversList);
                }
                else if (currentButtonClicked.Equals("SendOversizedPacket"))
                {                    
                    GetPacket getPacket = new GetPacket(57);                    
                    // Adds identifiers 1 through 269, so 269 entries in all.
                    for (ushort i = 1; i < 270; i++)
                    {
                        getPacket.Add(i);
                    }

                    HashSet<int> receiversList = new HashSet<int>();
                    receiversList.Add(128);
                    receiversList.Add(57);                   
                    ProtocolImplementation.Instance.sendPacket(getPacket.getBytes(), receiversList);
                }
                else if (currentButtonClicked.Equals("SendProtocol"))
                {
                    // Cast to DispatcherPriority, 9 is Normal.
                    int priority = 9;
                    PlatinumTools.UIThreadExecution((DispatcherPriority)priority, new Refresh(delegate
                    {
                        // Sends now when deferral is off; otherwise only marks the preset as
                        // pending for prepPressedChanged to send on prep release.
                        if (!sendPresetWhenPrepReleased)
                        {
                            sendProtocolPreset();
                        }
                        else
                        {
                            hasToSendPreset = true;
                        }                        
                    }));                    
                }
                else if (currentButtonClicked.Equals("TestProcessManager"))
                {                    
                    // A process local to this test, separate from myTestsProcess, so this check
                    // does not disturb Run All.
                    PlatinumProcess process = new PlatinumProcess(false);

                    Queue<PlatinumProcess.Execute> commande = new Queue<PlatinumProcess.Execute>();

                    // First step: accept only answers 0 and 23.
                    commande.Enqueue(delegate
                    {
                        process.resetPossibleAnswers();
                        process.addPossibleAnswer(0);
                        process.addPossibleAnswer(23);
                    });
                    
                    // Second step: fails unless answer 23 arrived, then ends the process.
                    commande.Enqueue(delegate
                    {
                        if (!process.getAnswer(23))
                        {
                            Assert.Fail("State 2 reached");
                        }
                        process.endOfProcess();
                    });

                    // The completion callback sets processEnded whether or not the run was
                    // cancelled.
                    process.executeCompositeCommands(commande, "Tests", delegate (bool cancelled)
                    {
                        processEnded.Set();
                    });


                    // Three one-shot timers feed answers at 1000, 2000 and 3000 ms: 0, then 38
                    // (not among the possible answers), then 23.
                    System.Timers.Timer t1 = new System.Timers.Timer();
                    t1.AutoReset = false;
                    t1.Interval = 1000;
                    t1.Elapsed += delegate (object s, ElapsedEventArgs z)
                    {
                        process.newAnswerReceived(0, false);                        
                    };
                    t1.Start();

                    System.Timers.Timer t2 = new System.Timers.Timer();
                    t2.AutoReset = false;
                    t2.Interval = 2000;
                    t2.Elapsed += delegate (object s, ElapsedEventArgs z)
                    {
                        process.newAnswerReceived(38, true);
                    };
                    t2.Start();

                    System.Timers.Timer t3 = new System.Timers.Timer();
                    t3.AutoReset = false;
                    t3.Interval = 3000;
                    t3.Elapsed += delegate (object s, ElapsedEventArgs z)
                    {
                        process.newAnswerReceived(23, true);
                    };
                    t3.Start();                    
                    processEnded.Reset();
                    // Waits up to 10000 ms for the completion callback; on timeout it ends the
                    // process itself and fails.
                    if (!processEnded.WaitOne(10000))
                    {
                        process.endOfProcess();

                        Assert.Fail("Process blocked...");
                    }
                }
                else if(currentButtonClicked.Equals("TestPlatinumTimer"))
                {
                    // Counters captured by the timer handlers below and read from this thread
                    // after each sleep.
                    int nbT1Ended = 0;
                    int nbT2Ended = 0;
                    int nbT3Ended = 0;


                    PlatinumTimer t1 = new PlatinumTimer();
                    t1.Interval = 500;
                    t1.AutoReset = true;
                    t1.Elapsed += delegate (object s, ElapsedEventArgs z)
                    {
                        nbT1Ended++;
                    };
                    // Two handlers on t1, so each tick adds 2 to nbT1Ended.
                    t1.Elapsed += delegate (object s, ElapsedEventArgs z)
                    {                        
                        nbT1Ended++;
                    };
                    t1.Start();

                    // With a 500 ms interval, 800 ms gives one tick, so 2. The 500 ms sleep after
                    // Stop checks that no tick follows.
                    Thread.Sleep(800);

                    t1.Stop();

                    Thread.Sleep(500);

                    if (nbT1Ended != 2)
                    {
                        Assert.Fail("t1 Stop() failed (" + nbT1Ended + " != 2)");
                    }

                    // After the restart, 4800 ms at 500 ms gives 9 more ticks, 18 more counts, so
                    // 20 in total.
                    t1.Start();

                    Thread.Sleep(4800);

                    if (nbT1Ended != 20)
                    {
                        Assert.Fail("t1 elapsed count failed (" + nbT1Ended + " != 20)");
                    }

                    // Start on a disposed timer is expected to throw.
                    t1.Dispose();

                    try
                    {
                        t1.Start();

                        Assert.Fail("Dispose failed");
                    }
                    catch(Exception)
                    {

                    }

                    PlatinumTimer t2 = new PlatinumTimer(1000);
                    t2.AutoReset = false;
                    t2.Elapsed += delegate (object s, ElapsedEventArgs z)
                    {
                        nbT2Ended++;
                    };
                    
                    // Enabled for 500 ms, under the 1000 ms interval, then disabled for 800 ms: no
                    // tick is expected.
                    t2.Enabled = true;

                    Thread.Sleep(500);

                    t2.Enabled = false;

                    Thread.Sleep(800);

                    if (nbT2Ended > 0)
                    {
                        Assert.Fail("t2 Enabled=False failed");
                    }

                    // Re-enabled, one tick is expected within 1300 ms. The further 1300 ms checks
                    // that AutoReset false gives no second tick.
                    t2.Enabled = true;

                    Thread.Sleep(1300);

                    if (nbT2Ended != 1)
                    {
                        Assert.Fail("t2 continue failed");
                    }

                    Thread.Sleep(1300);

                    if (nbT2Ended != 1)
                    {
                        Assert.Fail("t2 Autoreset=False failed");
                    }

                    // AutoReset is left at its default; 2 ticks within 1300 ms at 500 ms show the
                    // default repeats.
                    PlatinumTimer t3 = new PlatinumTimer(500);
                    t3.Elapsed += delegate (object s, ElapsedEventArgs z)
                    {
                        nbT3Ended++;
                    };

                    t3.Start();

                    Thread.Sleep(1300);

                    if (nbT3Ended != 2)
                    {
                        Assert.Fail("t3 default autoreset failed");
                    }
                }
                else if (currentButtonClicked.Equals("TestPlatinumBackgroundWorker"))
                {
                    int tempMin = 0;
                    int tempMax = 0;

                    try
                    {
                        // Fills the maximum worker and I/O completion thread counts, which the
                        // finally block restores.
                        ThreadPool.GetMaxThreads(out tempMin, out tempMax);

                        // Caps pool worker threads at 30; SetMaxThreads returns false without
                        // change if the value is below the processor count.
                        ThreadPool.SetMaxThreads(30, tempMax);

                        int tempAva = 0;
                        int tempComp = 0;
                        ThreadPool.GetAvailableThreads(out tempAva, out tempComp);

                        AutoResetEvent synch = new AutoResetEvent(false);
                        int cancelledID = 0;

                        bool workerCodeExecutes = false;
                        bool endCodeExecutes = false;

                        int timeout = 10000;

                        double avgUITime = 0;

                        int i;
                        // Starts tempAva + 3 workers, three more than the free pool threads, so
                        // some cannot start before their timeout.
                        for (i = 1; i <= tempAva + 3; i++)
                        {
                            // Once a cancellation has been seen, each remaining iteration only
                            // sleeps 5000 ms.
                            if (cancelledID != 0)
                            {
                                Thread.Sleep(5000);
                                continue;
                            }

                            DateTime before = DateTime.Now;

                            int timeo = timeout;

                            // Each worker marks that worker code ran and checks whether its own ID
                            // was cancelled. It then blocks on synch and sets it again, so each
                            // release passes the signal to the next waiting worker.
                            BackgroundWorkerTimerChecked.DoWorkDelegate workc = delegate (DoWorkEventArgs e2)
                            {
                                workerCodeExecutes = true;
                                int currentID = Convert.ToInt32(e2.Argument);
                                if (cancelledID == currentID)
                                {
                                    PlatinumTools.SynchronousUIThreadExecution(new Refresh(delegate
                                    {
                                        throw new Exception("Thread code executed while cancelled...");
                                    }));
                                }
                                synch.WaitOne();
                                synch.Set();
                            };

                            // Records that the completion code of at least one worker ran.
                            BackgroundWorkerTimerChecked.WorkEndedDelegate wend = delegate (RunWorkerCompletedEventArgs e3)
                            {
                                endCodeExecutes = true;
                            };

                            // The cancellation callback records the cancelled ID, checks the
                            // timing, then sets synch to release the blocked workers.
                            BackgroundWorkerTimerChecked threadV2 = new BackgroundWorkerTimerChecked(timeo, workc, wend, new BackgroundWorkerTimerChecked.CancellationDelegate(delegate (Object e4)
                            {
                                cancelledID = Convert.ToInt32(e4);
                                System.Console.WriteLine("Thread " + cancelledID + " failed to run!!!");
                                DateTime after = DateTime.Now;
                                double elapsed = after.Subtract(before).TotalMilliseconds;
                                // Compares whole seconds: with a 10000 ms timeout, 9600 ms rounds
                                // to 10 and passes, while 9400 ms rounds to 9 and throws.
                                if (Math.Round(elapsed / 1000, 0) < Math.Round(timeout / 1000d, 0))
                                {
                                    throw new Exception("Cancellation occured out of the bounds");
                                }
                                synch.Set();
                            }));

                            // The loop index is the worker's argument, so IDs run from 1 upward
                            // and 0 means no cancellation yet.
                            threadV2.start(i);

                            DateTime after2 = DateTime.Now;
                            // Sums the time this thread spent creating and starting each worker.
                            avgUITime += after2.Subtract(before).TotalMilliseconds;
                        }

                        // After the loop i equals tempAva + 4, and the sum is divided by that; an
                        // average of 2 ms or less counts as a failure.
                        avgUITime = avgUITime / i;
                        if (avgUITime <= 2)
                        {
                            throw new Exception("UI thread did not wait thread creation");
                        }

                        if (cancelledID == 0)
                        {
                            throw new Exception("Cancel code not executed...");
                        }

                        if (!endCodeExecutes || !workerCodeExecutes)
                        {
                            throw new Exception("thread start/end code not executed...");
                        }
                    }                    
                    finally
                    {
                        // Runs even when a check above throws, so the pool limits are put back.
                        ThreadPool.SetMaxThreads(tempMin, tempMax);
                    }
                }
                
                // The button name travels in the result so executeTestEnded can find the button
                // again.
                TestResult r = new TestResult((string)e.Argument, null, inconclusive);                              
                e.Result = r;
            }
            catch (Exception ex)
            {                
                TestResult r = new TestResult((string)e.Argument, ex, false);                                
                e.Result = r;
            }            
        }

        /// <summary>
        /// Send a the selected protocol
        /// </summary> 
        private void sendProtocolPreset()
        {
            // Cleared first, so a later prep release does not send the same preset again.
            hasToSendPreset = false;
            // Convert.ToInt32 throws on a non-numeric field; First() below throws if a set is
            // empty.
            Protocol protocol = myConn.getProtocolByID(Convert.ToInt32(GeneratorPresetField.Text));
            HashSet<APRProtocol> aprProtocols = myConn.getProtocolSettings(protocol);
            // Takes the first element of each HashSet; a HashSet gives no guaranteed order.
            APR aprToSend = aprProtocols.First().settings.First();
            GeneratorAPR generatorAPR = new GeneratorAPR(aprToSend, protocol.myContext);
            // The generator APR is built from the chosen settings and the protocol's context, then
            // restored through the correspondance tables.
            CorrespondanceTables.Instance.restoreAPR(generatorAPR, generatorAPR.myContext);
        }

        /// <summary>
        /// Called when a send preset is asked after the release of the prep button
        /// </summary> 
        private void sendPresetWhenPrepReleased_Checked(object sender, RoutedEventArgs e)
        {
            // Checkbox handler; the flag it sets is read by the SendProtocol test and by
            // prepPressedChanged.
            sendPresetWhenPrepReleased = true;
        }

        /// <summary>
        /// Called when a send preset not is asked after the release of the prep button
        /// </summary> 
        private void sendPresetWhenPrepReleased_Unchecked(object sender, RoutedEventArgs e)
        {
            sendPresetWhenPrepReleased = false;
        }

        /// <summary>
        /// RunWorkerCompleted handler; BackgroundWorker raises it on the synchronization context
        /// that started the work, here the UI thread.
        /// </summary>
        private void executeTestEnded(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {                      
            TestResult r = (TestResult)e.Result;
            // The button is found by the name passed as the worker's argument.
            Button b = (Button)mainLayout.FindName(r.button);
            // Error takes precedence over inconclusive, which takes precedence over a pass.
            if (r.Error != null)
            {
                Console.WriteLine(PlatinumTools.getEntireExceptionMessage(r.Error));
                b.Background = red;
            }
            else if (r.isInconclusive)
            {
                b.Background = white;
            }
            else
            {
                b.Background = green;
            }         
            this.IsEnabled = true;
            // Reports answer 0, which each Run All command registers, so the next queued test can
            // start.
            myTestsProcess.newAnswerReceived(0, true, true);         
        }

        private void testClicked(object sender, RoutedEventArgs e)
        {
            statusLabel.Text = "";
            // Disposing the worker at the end of the using block does not stop the started work;
            // completion still raises executeTestEnded.
            using (BackgroundWorker worker = new BackgroundWorker())
            {
                worker.DoWork += new System.ComponentModel.DoWorkEventHandler(executeTest);
                worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(executeTestEnded);
                worker.RunWorkerAsync(((Button)sender).Name);
            }
        }

        /// <summary>
        /// Queues one command per button found in mainLayout, depth first in layout order, and runs
        /// them in sequence on myTestsProcess.
        /// </summary>
        private void runAllClicked(object sender, RoutedEventArgs e)
        {
            Queue<PlatinumProcess.Execute> commands = new Queue<PlatinumProcess.Execute>();
            addRecursively(ref commands, mainLayout.Children);
            
            myTestsProcess.executeCompositeCommands(commands, "runAllClicked (PlatinumViewTests)", delegate (bool cancelled)
            {
                
            });
        }

        /// <summary>
        /// Buttons become commands and Panels are searched recursively; any other element is
        /// skipped, including buttons placed inside it.
        /// </summary>
        private void addRecursively(ref Queue<PlatinumProcess.Execute> cmd, UIElementCollection children)
        {
            foreach (UIElement elmt in children)
            {                
                if (elmt is Button)
                {
                    // Each command accepts only answer 0, then starts the same worker a click
                    // would start; executeTestEnded answers 0 when the test ends.
                    cmd.Enqueue(delegate
                    {
                        myTestsProcess.resetPossibleAnswers();
                        myTestsProcess.addPossibleAnswer(0);
                        using (BackgroundWorker worker = new BackgroundWorker())
                        {
                            worker.DoWork += new System.ComponentModel.DoWorkEventHandler(executeTest);
                            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(executeTestEnded);
                            worker.RunWorkerAsync(((Button)elmt).Name);
                        }
                    });
                }
                else if (elmt is Panel)
                {
                    Panel p = (Panel)elmt;                    
                    addRecursively(ref cmd, p.Children);
                }
            }
        }
        #endregion
    }
}
