/*
 * Runs generator and table test scenarios against simulators from a WPF page, one scenario per
 * button. Clicking a button hands its name to a BackgroundWorker, whose executeTest disables the
 * page, brings the mover and generator links to the needed state through initializeTest and drives
 * the simulators. executeTest packs the outcome into a TestResult, and executeTestEnded then
 * colours the button and enables the page again. For a full run, runAllClicked walks the layout
 * tree, queues one closure per button into myTestsProcess, and each finished test reports answer 0
 * so the next one can start. The database connection is replaced each time the application raises
 * DatabaseFound.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using System.ComponentModel;
using System.Timers;
using PlatinumView;
using Npgsql;

namespace PlatinumView
{
    /// <summary>
    /// Logique d'interaction pour generatortests.xaml
    /// </summary>
    public partial class GeneratorTests : Page,IDisposable
    {
        /// <summary>
        /// Supplies the colour resources, the generator refresh setting, the verbose-message
        /// switches and the DatabaseFound event used by this page.
        /// </summary>
        public App myApp = (App)Application.Current;
        /// <summary>
        /// Shared instance; connectToMover opens or closes its communications, which changes
        /// hardware state for the rest of the application as well.
        /// </summary>
        TableService myTableService = TableService.Instance;
        MoverMock mover = MoverMock.Instance;

        /// <summary>
        /// Replaced by widgetsDependance_BDDConnection, which first closes whatever connection is
        /// held here.
        /// </summary>
        PlatinumDataConnection myConn = new PlatinumDataConnection();

        /// <summary>
        /// Runs the queued tests of a full run; executeTestEnded reports answer 0 to it after each
        /// test.
        /// </summary>
        PlatinumProcess myTestsProcess = new PlatinumProcess(true);

        /// <summary>
        /// Button colours for the outcome: green for success, red for an exception, white for an
        /// inconclusive result.
        /// </summary>
        SolidColorBrush green;
        SolidColorBrush red;
        SolidColorBrush white;

        /// <summary>
        /// Never started on this page; it is only released in Dispose.
        /// </summary>
        PlatinumTimer pingTimer = new PlatinumTimer();

        public GeneratorTests()
        {
            InitializeComponent();

            green = (SolidColorBrush)myApp.FindResource("greenColorDynamic");
            red = (SolidColorBrush)myApp.FindResource("redErrors");
            white = new SolidColorBrush(Colors.White);

            // Subscribes first and then calls the handler directly, so a database that was already
            // found before this page was built still gets a connection.
            myApp.DatabaseFound += new App.DatabaseFoundHandler(widgetsDependance_BDDConnection);
            widgetsDependance_BDDConnection(this, new EventArgs());
        }

        private void widgetsDependance_BDDConnection(object sender, EventArgs e)
        {
            // Flush last connection
            if (myConn != null)
            {
                // Releases the previous connection before a new one is requested. If no database
                // is found, myConn keeps the connection that was just closed.
                DatabaseManager.Instance.closeDatabaseConnection(myConn);
            }

            // Make new connection
            if (myApp.isDatabaseFound() == true)
            {
                myConn = DatabaseManager.Instance.getDatabaseConnection(false);
            }
        }

        /// <summary>
        /// Acts only when the current state differs from the requested one, then blocks the calling
        /// thread for 6 s before it checks the new state. When it is reached through
        /// initializeTest, any exception here, including one from the check, lands in executeTest's
        /// catch and turns the button red.
        /// </summary>
        private void connectToMover(bool connect)
        {
            if (connect == true)
            {
                if (myTableService.isHardwareConnectionInitiated() == false)
                {
                    myTableService.openCommunications();

                    System.Threading.Thread.Sleep(6000);

                    Assert.IsTrue(myTableService.isHardwareConnectionInitiated());
                }
            }
            else
            {
                if (myTableService.isHardwareConnectionInitiated() == true)
                {
                    myTableService.closeCommunications();

                    System.Threading.Thread.Sleep(6000);

                    Assert.IsFalse(myTableService.isHardwareConnectionInitiated());
                }
            }
        }

        /// <summary>
        /// Works like connectToMover, but for the simulated generator. The wait after starting is
        /// the configured refresh time plus 500 ms. For example, a GeneRefreshTime of 1000 gives a
        /// 1500 ms sleep before the connection is checked.
        /// </summary>
        private void connectToGenerator(bool connect)
        {
            if (connect == true)
            {
                if (GeneratorService.Instance.isConnected() == false)
                {
                    GeneratorService.Instance.StartSimulation();

                    // Let me time to recognize the generator
                    System.Threading.Thread.Sleep(System.Convert.ToInt32(myApp.settings.GeneRefreshTime) + 500);

                    Assert.IsTrue(GeneratorService.Instance.isConnected());
                }
            }
            else
            {
                if (GeneratorService.Instance.isConnected() == true)
                {
                    GeneratorService.Instance.StopSimulation();

                    System.Threading.Thread.Sleep(500);

                    Assert.IsFalse(GeneratorService.Instance.isConnected());
                }
            }
        }

        #region work
        /// <summary>
        /// Wraps the lambda passed to PlatinumTools.UIThreadExecution, because the page can only be
        /// changed from the UI thread.
        /// </summary>
        private delegate void Refresh();

        /// <summary>
        /// Runs on a BackgroundWorker thread. The argument is the clicked button's name, and it
        /// chooses the branch by exact string match, so a button name that matches no branch does
        /// nothing and is still reported as a success. The page stays disabled until
        /// executeTestEnded runs.
        /// </summary>
        private void executeTest(object sender, DoWorkEventArgs e)
        {
            PlatinumTools.UIThreadExecution(DispatcherPriority.Send,
                new Refresh(() => { this.IsEnabled = false; }));

            // Convert.ToString turns a null argument into an empty string, so the Equals calls
            // below do not throw on it.
            string arg = System.Convert.ToString(e.Argument);

            try
            {
                bool isInconclusiveResult = false;

                Console.WriteLine(arg + " :");

                // Generator tests
                if (arg.Equals("DataConcatenation"))
                {
                    // Only the generator has to be connected here; a default InitialConditions
                    // leaves the mover flag false, so initializeTest closes any open mover
                    // communications.
                    InitialConditions myInitialConditions = new InitialConditions();
                    myInitialConditions.generatorConnected = true;
                    initializeTest(myInitialConditions);

                    string firstPart = "KV? MA? MS? MX? ET? FO? FN? FI? FS? AP? FLK? FLM? FLS? FLF? FLA? FLZ? FLR FLD? FLC? FLO? GC GR WS1";
                    string secondPart = "DA DR DS MA? GR";
                    // The first two pairs must together exceed 97 characters and the last two must
                    // stay within 97, so these checks guard the test data itself. Each pair is
                    // sent as two separate enqueued commands, with 550 ms between pairs.
                    Assert.IsTrue((firstPart + secondPart).Count() > 97);
                    GeneratorService.SendEnqueuedCommand(firstPart);
                    GeneratorService.SendEnqueuedCommand(secondPart);
                    System.Threading.Thread.Sleep(550);

                    firstPart = "KV? MA? MS? MX? ET? FO? FN? FI? FS? AP? FLK? FLM? FLS? FLF? FLA? FLZ?";
                    secondPart = "DA DR DS MA? GR KV? MA? MS? MX? ET? FO? FN? FI? FS?";
                    Assert.IsTrue((firstPart + secondPart).Count() > 97);
                    GeneratorService.SendEnqueuedCommand(firstPart);
                    GeneratorService.SendEnqueuedCommand(secondPart);
                    System.Threading.Thread.Sleep(550);

                    firstPart = "SA KV? MA? MS? MX? ET? FO? FN? FI? FS? AP? FLK? FLM? FLS? FLF? FLA? FLZ?";
                    secondPart = "DA DR DS";
                    Assert.IsTrue((firstPart + secondPart).Count() <= 97);
                    GeneratorService.SendEnqueuedCommand(firstPart);
                    GeneratorService.SendEnqueuedCommand(secondPart);
                    System.Threading.Thread.Sleep(550);

                    firstPart = "SA KV? MA? MS? MX? ET? FO? FN? FI? FS? AP? FLK? FLM? FLS? FLF? FLA? FLZ?";
                    secondPart = "DA DR DS MA? KV?";
                    Assert.IsTrue((firstPart + secondPart).Count() <= 97);
                    GeneratorService.SendEnqueuedCommand(firstPart);
                    GeneratorService.SendEnqueuedCommand(secondPart);
                }
                // Générateur normal ?
                //
                // au déclenchement d’un FLN et fin par generator end request
                //
                // appropriate data with proper case
                //
                // nominal exposure is in progress
                //
                // KV + 2 except last exam
                else if (arg.Equals("ErrorStatus"))
                {
                    InitialConditions myInitialConditions = new InitialConditions();
                    myInitialConditions.generatorConnected = true;
                    initializeTest(myInitialConditions);

                    // The test returns as soon as the two timers are started, so its button result
                    // reflects only the setup. EL027 is sent 5 s later and the status changes to 2
                    // after 15 s, both on timer threads.
                    GeneratorSimulator.Instance.setStatus(9);

                    PlatinumTimer waitingTimerCheckEL027 = new PlatinumTimer();
                    waitingTimerCheckEL027.Interval = 5000;
                    waitingTimerCheckEL027.AutoReset = false;
                    waitingTimerCheckEL027.Elapsed += (s, z) =>
                    {
                        GeneratorSimulator.Instance.send("EL027");
                    };
                    waitingTimerCheckEL027.Start();

                    PlatinumTimer waitingTimerRemoveError = new PlatinumTimer();
                    waitingTimerRemoveError.Interval = 15000;
                    waitingTimerRemoveError.AutoReset = false;
                    waitingTimerRemoveError.Elapsed += (s, z) =>
                    {
                        GeneratorSimulator.Instance.setStatus(2);
                    };
                    waitingTimerRemoveError.Start();
                }
                // Attention à ide_connexype et ide_connexmsg ("ER10004" et "EL10004")
                else if (arg.Equals("ErrorsHighNumbers"))
                {
                    InitialConditions myInitialConditions = new InitialConditions();
                    myInitialConditions.generatorConnected = true;
                    initializeTest(myInitialConditions);

                    // Sends the two high-numbered codes 550 ms apart through the simulator.
                    GeneratorSimulator.Instance.send("ER10004");
                    System.Threading.Thread.Sleep(550);
                    GeneratorSimulator.Instance.send("EL10004");
                }
                // Générateur normal ?
                //
                // 3 liste de 2 exams list3exams (une stitching)
                //
                // no DA -> list1exam traité une fois
                //
                // une fois la liste 3exams obtenu changer wid dans mon simulateur ->
                // ignoré car plus la dernière liste contenant de la station ayant fait un changement d'id ?
                else if (arg.Equals("UniqueStitchingWSID"))
                {
                    InitialConditions myInitialConditions = new InitialConditions();
                    myInitialConditions.generatorConnected = true;
                    myInitialConditions.moverConnected = true;
                    initializeTest(myInitialConditions);

                    // Takes each context with mode 2 and counts the contexts that share its
                    // geneID. The first geneID owning exactly one context gets a simulated
                    // workstation change. If none qualifies, nothing is sent and the test still
                    // passes. Convert.ToByte throws for values above 255, which makes the button
                    // red.
                    ImagerExamContexts examsMode2 = myConn.getContextsByMode(2);

                    foreach (ImagerExamContext element in examsMode2)
                    {
                        ImagerExamContexts examsOfTheWorkstation = myConn.getContextsByGeneID(System.Convert.ToByte(element.myID.geneID));

                        if (examsOfTheWorkstation.Count() == 1)
                        {
                            GeneratorSimulator.Instance.simulateWorkstationChange(System.Convert.ToByte(element.myID.geneID));
                            break;
                        }
                    }
                }
                // pas une unique station ID
                else if (arg.Equals("FirstStitchingWSID"))
                {
                    InitialConditions myInitialConditions = new InitialConditions();
                    myInitialConditions.generatorConnected = true;
                    myInitialConditions.moverConnected = true;
                    initializeTest(myInitialConditions);

                    ImagerExamContexts examsMode2 = myConn.getContextsByMode(2);

                    foreach (ImagerExamContext element in examsMode2)
                    {
                        ImagerExamContexts examsOfTheWorkstation = myConn.getContextsByGeneID(System.Convert.ToByte(element.myID.geneID));

                        // Same scan as UniqueStitchingWSID, but here the first geneID shared by
                        // more than one context is chosen.
                        if (examsOfTheWorkstation.Count() > 1) // liste des 3 avec encore des "00" dans le wsID pour les deux premières
                        {
                            GeneratorSimulator.Instance.simulateWorkstationChange(System.Convert.ToByte(element.myID.geneID));
                            break;
                        }
                    }
                }
                // Générateur normal ?
                //
                // émission d’un DA
                else if (arg.Equals("DAPReset"))
                {
                    InitialConditions myInitialConditions = new InitialConditions();
                    myInitialConditions.generatorConnected = true;
                    initializeTest(myInitialConditions);

                    // Only the simulator's resetDAP call is made after the setup; the result is
                    // judged by watching the application.
                    GeneratorSimulator.Instance.resetDAP();
                }
                // timer à 10 secondes pour voir si le statut devient KO à l’issue du timer
                else if (arg.Equals("WSWithoutEC"))
                {
                    InitialConditions myInitialConditions = new InitialConditions();
                    myInitialConditions.generatorConnected = true;
                    myInitialConditions.moverConnected = true;
                    initializeTest(myInitialConditions);

                    // EC handling is switched off by passing false here and switched back on by
                    // passing true after 10 s; the test is reported before that timer fires.
                    GeneratorSimulator.Instance.setMissingEC(false);

                    PlatinumTimer waitingTimer = new PlatinumTimer();
                    waitingTimer.Interval = 10000;
                    waitingTimer.AutoReset = false;
                    waitingTimer.Elapsed += (s, z) =>
                    {
                        GeneratorSimulator.Instance.setMissingEC(true);
                    };
                    waitingTimer.Start();
                }
                else if (arg.Equals("WSWithEL"))
                {
                    InitialConditions myInitialConditions = new InitialConditions();
                    myInitialConditions.generatorConnected = true;
                    myInitialConditions.moverConnected = true;
                    initializeTest(myInitialConditions);

                    // The EL-instead-of-EC mode stays on for 10 s and is then turned off from the
                    // timer thread.
                    GeneratorSimulator.Instance.setELInsteadEC(true);

                    PlatinumTimer waitingTimer = new PlatinumTimer();
                    waitingTimer.Interval = 10000;
                    waitingTimer.AutoReset = false;
                    waitingTimer.Elapsed += (s, z) =>
                    {
                        GeneratorSimulator.Instance.setELInsteadEC(false);
                    };
                    waitingTimer.Start();
                }
                else if (arg.Equals("BadChecksum"))
                {
                    InitialConditions myInitialConditions = new InitialConditions();
                    myInitialConditions.generatorConnected = true;
                    initializeTest(myInitialConditions);

                    // Asks the simulator to corrupt the checksum of upcoming refreshes, with 40 as
                    // the argument.
                    GeneratorSimulator.Instance.nextRefreshBadChecksum(40);
                }
                else if (arg.Equals("SendNAK"))
                {
                    InitialConditions myInitialConditions = new InitialConditions();
                    myInitialConditions.generatorConnected = true;
                    initializeTest(myInitialConditions);

                    // Sends character code 21, the ASCII NAK control character, as a one-character
                    // string.
                    GeneratorSimulator.Instance.send(Convert.ToChar(21) + "");
                }
                else if (arg.Equals("ignorePresets"))
                {
                    // Unlike the other branches, this one skips initializeTest, so it runs with
                    // whatever mover and generator state is already present. Presets are ignored
                    // for 10 s.
                    GeneratorSimulator.Instance.ignorePresets = true;

                    PlatinumTimer waitingTimer = new PlatinumTimer();
                    waitingTimer.Interval = 10000;
                    waitingTimer.AutoReset = false;
                    waitingTimer.Elapsed += (s, z) =>
                    {
                        GeneratorSimulator.Instance.ignorePresets = false;
                    };
                    waitingTimer.Start();
                }

                // Casts the argument back to the button name so that executeTestEnded can find the
                // button again.
                TestResult result = new TestResult((string)e.Argument, null, isInconclusiveResult);
                e.Result = result;
            }
            catch (Exception err)
            {
                // Any exception in setup or in a branch is kept with the result instead of ending
                // the worker, and it is never marked inconclusive.
                TestResult result = new TestResult((string)e.Argument, err, false);
                e.Result = result;
            }
        }

        /// <summary>
        /// Runs after the worker finishes, raised by BackgroundWorker on the thread that started
        /// it, here the UI thread, which is why it can change brushes and IsEnabled. The button is
        /// found by the name carried in the TestResult.
        /// </summary>
        private void executeTestEnded(object sender, RunWorkerCompletedEventArgs e)
        {
            TestResult result = (TestResult)e.Result;
            Button clickedButton = (Button)this.mainLayout.FindName(result.button);

            if (result.Error != null)
            {
                // Logs the complete exception message chain to the console before the button is
                // coloured red.
                Console.WriteLine(PlatinumTools.getEntireExceptionMessage(result.Error));
                clickedButton.Background = red;
            }
            else if (result.isInconclusive == true)
            {
                clickedButton.Background = white;
            }
            else { clickedButton.Background = green; }

            IsEnabled = true;
            // Answer 0 is the one each queued closure registers, so this call lets a full run go
            // on to the next button; single clicks send it too.
            myTestsProcess.newAnswerReceived(0, true, true);
        }

        private void testClicked(object sender, RoutedEventArgs e)
        {
            // Clears the status text. The button's Name is the test selector, so it has to equal
            // one of executeTest's branch strings.
            statusLabel.Text = "";

            using (BackgroundWorker bw = new BackgroundWorker())
            {
                bw.DoWork += new DoWorkEventHandler(executeTest);
                bw.RunWorkerCompleted +=
                new RunWorkerCompletedEventHandler(executeTestEnded);
                bw.RunWorkerAsync(((Button)sender).Name);
            }
        }

        /// <summary>
        /// Sets up the mover before the generator. A false flag actively disconnects that device.
        /// Simulator presets and table state are reset only for devices that the test requires.
        /// </summary>
        private void initializeTest(InitialConditions init)
        {
            connectToMover(init.moverConnected);
            connectToGenerator(init.generatorConnected);

            if (init.moverConnected == true)
            {
                mover.nextTablePresetResult(false);
                myTableService.resetMoveCommands();
                // Copies the emergency button and suspension flags from the initial conditions
                // into the mock table positions before the test runs.
                mover.myTablePositions.isEmergencyButtonPressed = init.emergencyButton;
                mover.myTablePositions.suspensionUsed = init.suspensionUsed;
            }

            if (init.generatorConnected == true)
            {
                // Tells the simulator whether its next generator preset should fail, using the
                // flag from the initial conditions.
                GeneratorSimulator.Instance.nextGeneratorPresetResult(init.nextGeneratorPresetFailure);
            }
        }
        #endregion

        private void pageUnloaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Turns off the three verbose message streams, then connects the generator on a worker
        /// thread so the long sleep in connectToGenerator does not freeze the page.
        /// </summary>
        private void pageLoaded(object sender, RoutedEventArgs e)
        {
            myApp.MoverSimulatorVerboseMessages = false;
            myApp.PlatinumViewSocketVerboseMessages = false;
            myApp.WSSocketVerboseMessages = false;

            using (BackgroundWorker bw = new BackgroundWorker())
            {
                bw.DoWork += new DoWorkEventHandler(connectInit);
                bw.RunWorkerAsync();
            }
        }

        private void connectInit(object sender, DoWorkEventArgs e)
        {
            connectToGenerator(true);
        }

        /// <summary>
        /// Queues the tests in layout order and hands the queue to myTestsProcess, which runs them
        /// one after another.
        /// </summary>
        private void runAllClicked(object sender, RoutedEventArgs e)
        {
            Queue<PlatinumProcess.Execute> work = new Queue<PlatinumProcess.Execute>();
            addRecursively(ref work, mainLayout.Children);

            myTestsProcess.executeCompositeCommands(work, "runAllClicked (GeneTests)",
                (bool cancelled) =>
                {
                    return;
                }
            );
        }

        /// <summary>
        /// Walks the tree depth-first: each Button adds one command, each Panel is searched, and
        /// any other element is skipped. The order of buttons in the layout therefore sets the run
        /// order.
        /// </summary>
        private void addRecursively(ref Queue<PlatinumProcess.Execute> cmd, UIElementCollection children)
        {
            foreach (UIElement elmt in children)
            {
                Panel panel = null;
                PlatinumProcess.Execute sendThis = null;

                if (elmt is Button)
                {
                     if (sendThis == null)
                     {
                         // Since C# 5 each foreach iteration has its own elmt, so every closure
                         // starts the test of its own button.
                         sendThis = () =>
                         {
                             // Clears the expected answers and expects only 0, the value that
                             // executeTestEnded sends back.
                             myTestsProcess.resetPossibleAnswers();
                             myTestsProcess.addPossibleAnswer(0);

                             using (BackgroundWorker bw = new BackgroundWorker())
                             {
                                 bw.DoWork += new DoWorkEventHandler(executeTest);
                                 bw.RunWorkerCompleted +=
                                 new RunWorkerCompletedEventHandler(executeTestEnded);
                                 bw.RunWorkerAsync(((Button)elmt).Name);
                             }
                         };
                     }
                    cmd.Enqueue(sendThis);
                }
                else if (elmt is Panel) { panel = (Panel)elmt; }

                if (panel != null)
                {
                    addRecursively(ref cmd, panel.Children);
                }
            }
        }
        #region dispose
        // Protected implementation of Dispose pattern. 
        protected virtual void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    if (this.pingTimer != null) { this.pingTimer.Dispose(); }
                    if (myTestsProcess != null) { myTestsProcess.Dispose(); }
                    if (myConn != null) { myConn.Dispose(); }
                }
            }
            catch (Exception e)
            {
                Logs.Instance.addLogEntry("Unable to dispose (GeneratorTests) - " + PlatinumTools.getEntireExceptionMessage(e), 1);
            }
        }

        public void Dispose()
        {
            Dispose(true);
            // Everything is already released by Dispose(true), so the finalizer does not need to
            // run.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Calls Dispose(false), which releases nothing, because the managed members may already
        /// have been finalized.
        /// </summary>
        ~GeneratorTests()
        {
            Dispose(false);
        }
        #endregion
    }
}
