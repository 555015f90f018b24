/*
 * Starts and stops two long-running table tests through the shared TableService and shows their
 * progress on this page. Button clicks call into TableService; the monkey-test path first reads
 * the visible table configurations from the database. TableService events (test status, socket
 * state, errors, status messages, assigned actions and cycle ends) arrive in handlers that each
 * queue their UI change on the page's dispatcher. The status handler and the start/stop paths both
 * set which buttons are enabled and reset the cycle counter. While the status is running, a
 * one-second timer shows the elapsed test time.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System;
using System.Collections.Generic;
using PlatinumView;

namespace PlatinumView
{
    /// <summary>
    /// Interaction logic for AgeingPage.xaml
    /// </summary>
    public partial class AgeingPage : Page, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Status codes compared against the IntEventArgs value in updateTestStatus; a value other
        /// than these two takes neither branch there.
        /// </summary>
        private const int APR_TEST_RUNNING = 0;
        private const int APR_TEST_STOP = 1;

        private Window1 myMainWindow;
        /// <summary>
        /// Shared singleton: every table command and every event this page reacts to goes through
        /// this one instance.
        /// </summary>
        private TableService myTableManager = TableService.Instance;

        /// <summary>
        /// Replaced on each RUNNING status and stopped on STOP; null until the first RUNNING status
        /// arrives.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer testTimer;
        /// <summary>
        /// Counts AgeingTestCycleEnd events since the last resetCycles; only touched on the
        /// dispatcher thread.
        /// </summary>
        private uint nbCyclesEnded = 0;

        /// <summary>
        /// Parameterless delegate type used to wrap the anonymous UI updates passed to
        /// Dispatcher.BeginInvoke.
        /// </summary>
        private delegate void Refresh();

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The event is raised, and the trace written, only when at least one handler is attached;
        /// value is used only in the trace text.
        /// </summary>
        private void onPropertyChanged(string name, object value)
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
                Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | AgeingPage | View | " + name + "=" + value);
            }
        }

        /// <summary>
        /// Registered with a default of true, but the constructor overwrites it with the real
        /// connection state at once.
        /// </summary>
        public static readonly DependencyProperty tableAvailableProperty = DependencyProperty.Register("tableAvailable", typeof(bool), typeof(AgeingPage), new FrameworkPropertyMetadata(true));
        public bool tableAvailable
        {
            get { return (bool)GetValue(tableAvailableProperty); }
            // The setter writes the dependency property and also raises PropertyChanged, so the
            // same value reaches both WPF bindings and INotifyPropertyChanged listeners.
            set { SetValue(tableAvailableProperty, value); onPropertyChanged("tableAvailable", value); }
        }

        public AgeingPage(Window1 mainWindow)
        {
            // Checked before InitializeComponent, so a null window fails before any control is
            // built.
            if (mainWindow == null)
            {
                throw new Exception("Information page can't find the main window");
            }
            myMainWindow = mainWindow;
            InitializeComponent();
            // Stop stays disabled until a test is reported running or started from this page.
            stopAPRTest.IsEnabled = false;
            Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Administration | View | stopAPRTest.IsEnabled = false");

            // Initial availability comes from TableService; afterwards only the socket handlers
            // below change it.
            tableAvailable = myTableManager.isHardwareConnectionInitiated();

            myTableManager.APRTestStatusEvent += updateTestStatus;
            myTableManager.SocketConnexionEstablished += socketEstablished;
            myTableManager.SocketConnexionFailed += socketClosed;
            // A socket that is opening is handled like a closed one: the table is shown
            // unavailable and the start buttons are enabled again.
            myTableManager.SocketIsOpening += socketClosed;
            myTableManager.TestAPRErrorReceived += addAnError;
            myTableManager.TestAPRStatusMessage += changeStatus;
            myTableManager.NewAssignedAction += newAssignedAction;

            myTableManager.AgeingTestCycleEnd += newCycleEnded;
        }

        void newCycleEnded(Object sender, EventArgs e)
        {
            // BeginInvoke only queues the update, so this handler returns at once on the raising
            // thread and the counter changes on the dispatcher thread.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Refresh(delegate()
            {
                nbCyclesEnded++;
                // For example, the third cycle end after a reset shows "(3 cycle(s))".
                cyclesCount.Content = "(" + nbCyclesEnded + " cycle(s))";
            }
            ));
        }

        void newAssignedAction(Object sender, ObjectEventArgs<ActionAssigned> e)
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Refresh(delegate()
            {
                // operatorHand 2 goes to the foot label, 1 to the left hand, 0 to the right hand;
                // any other value changes no label.
                if (e.myParam.operatorHand == 2)
                {
                    footLabel.Content = e.myParam.action;
                }
                else if (e.myParam.operatorHand == 1)
                {
                    leftHandLabel.Content = e.myParam.action;
                }
                else if (e.myParam.operatorHand == 0)
                {
                    rightHandLabel.Content = e.myParam.action;
                }
            }
            ));
        }


        public void socketEstablished(Object sender, EventArgs e)
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Refresh(delegate()
            {
                // Only availability changes here; button states are left as they are.
                tableAvailable = true;
            }
            ));
        }

        public void socketClosed(Object sender, EventArgs e)
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Refresh(delegate()
            {
                // Back and both start buttons are enabled and Stop is disabled, whatever test
                // state the page showed before.
                tableAvailable = false;
                back.IsEnabled = true;
                stopAPRTest.IsEnabled = false;
                startMonkeyTest.IsEnabled = true;
                startAgeingTest.IsEnabled = true;
            }
            ));
        }

        public void addAnError(Object sender, StringEventArgs e)
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Refresh(delegate()
            {
                // Each error is appended on its own timestamped line; nothing on this page clears
                // the field.
                errorsField.Text = errorsField.Text + DateTime.Now.ToString("HH:mm:ss.fff") + " | " + e.myParam + "\n";
            }
            ));
        }

        public void changeStatus(Object sender, StringEventArgs e)
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Refresh(delegate()
            {
                // Replaces the previous status text; a STOP status later blanks it.
                statusField.Content = e.myParam;
            }
            ));
        }

        private void updateTestStatus(Object sender, IntEventArgs e)
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Refresh(delegate()
            {
                // The timer shows the elapsed time read from TableService on each tick, e.g. a
                // TimeSpan of 1.02:03:04 shows "1 Days, 2 Hours, 3 Minutes, 4 Seconds".
                if (e.myParam == APR_TEST_RUNNING)
                {
                    testStatus.Content = "Test is running";
                    // This DispatcherTimer constructor starts the timer at once, ticking every
                    // second on the page's dispatcher so testTime can be set directly. The timer of
                    // an earlier RUNNING status is stopped first.
                    if (testTimer != null)
                        testTimer.Stop();
                    testTimer = new System.Windows.Threading.DispatcherTimer(new TimeSpan(0, 0, 1), System.Windows.Threading.DispatcherPriority.Normal, 
                                                                             delegate(object param0, EventArgs param1)
                                                                                {
                                                                                    TimeSpan testDuration = myTableManager.getAPRTestDuration();
                                                                                    testTime.Content = testDuration.Days + " Days, " + testDuration.Hours + " Hours, " + testDuration.Minutes + " Minutes, " + testDuration.Seconds + " Seconds";
                                                                                },
                                                                              this.Dispatcher);
                }
                else if (e.myParam == APR_TEST_STOP)
                {
                    // Clears the status and the three action labels so the last assigned actions
                    // are not left on screen after the test ends.
                    testStatus.Content = "Test stopped";
                    statusField.Content = "";
                    leftHandLabel.Content = "";
                    rightHandLabel.Content = "";
                    footLabel.Content = "";
                    if (testTimer != null)
                        testTimer.Stop();
                }
                // With RUNNING only Stop is enabled; with STOP only Back and the two start buttons
                // are; with any other code all four are disabled.
                back.IsEnabled = e.myParam == APR_TEST_STOP;
                stopAPRTest.IsEnabled = e.myParam == APR_TEST_RUNNING;
                startAgeingTest.IsEnabled = e.myParam == APR_TEST_STOP;
                startMonkeyTest.IsEnabled = e.myParam == APR_TEST_STOP;
                // Every status change, running or stopped, restarts the cycle display from zero.
                resetCycles();
            }
            ));
        }


        private void back_Click(object sender, RoutedEventArgs e)
        {
            // Navigation is delegated to the main window passed to the constructor.
            myMainWindow.ShowAdminFrame();
        }

        private void startMonkeyTest_Click(object sender, RoutedEventArgs e)
        {
            Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | AgeingPage | Control | startMonkeyTest_Click");
            testExplanations.Text = "Monkey test consists in a combination of 3 actions : " + System.Environment.NewLine + System.Environment.NewLine +
                                    "- Processing a series of manual movements during 3mn. Random times between 1s and 10s are used for hands and feet random actions. " + System.Environment.NewLine +
                                    "- Table automatic positionnings " + System.Environment.NewLine +
                                    "- Short table sleep random times (between 10s and 30s) " + System.Environment.NewLine + System.Environment.NewLine +
                                    "After 1h of such operations, a longer random sleep time is processed (between 1 and 5mn), and the process restarts, until the test is stopped. ";
            // The explanation text is set before the test starts, so it still shows if starting
            // throws.
            runMonkeyTest(true);
        }

        private void startAgeingTest_Click(object sender, RoutedEventArgs e)
        {
            Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | AgeingPage | Control | startAgeingTest_Click");
            testExplanations.Text = "Ageing test consists in a combination of 2 actions : " + System.Environment.NewLine + System.Environment.NewLine +
                                    "- Sending the carriage, longitudinal panel, transversal panel, focal, compression (0° only), lifter (0° only), grid support, rotary detector and cassette support (when applicable) to min and max positions (tracking mode). " + System.Environment.NewLine +
                                    "- Sending the tube and the column to min and max positions (direct mode). " + System.Environment.NewLine + System.Environment.NewLine +
                                    "Those actions will be processed at +/- 90° tilting, and at 0° tilting. Then the process restarts, until the test is stopped.";
            runAgeingTest(true);
        }

        private void stopAPRTest_Click(object sender, RoutedEventArgs e)
        {
            Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | AgeingPage | Control | stopAPRTest_Click");
            // Both stop calls reach myTableManager.stopAPRTest, so Stop works whichever test is
            // running; the button states come from runMonkeyTest(false).
            runMonkeyTest(false);
            runAgeingTest(false);
        }

        private void runMonkeyTest(bool start)
        {
            // Taken before the try block, so the catch can close it on any failure inside.
            PlatinumDataConnection myConnection = DatabaseManager.Instance.getDatabaseConnection(false);
            try
            {
                HashSet<TableConfiguration> visibleRuns = myConnection.getVisibleTableAPR();
                // The connection is closed right after the read, before the test starts or stops;
                // on an exception the catch closes it and rethrows the original error.
                DatabaseManager.Instance.closeDatabaseConnection(myConnection);
                if (start)
                {
                    // The visible configurations read above are passed in only on start; stopping
                    // does not use them.
                    myTableManager.startMonkeyTest(visibleRuns);
                }
                else
                {
                    myTableManager.stopAPRTest();
                }                
                // Set at once rather than waiting for a status event: starting enables only Stop,
                // stopping enables only Back and the start buttons.
                back.IsEnabled = !start;
                stopAPRTest.IsEnabled = start;
                startAgeingTest.IsEnabled = !start;
                startMonkeyTest.IsEnabled = !start;
                resetCycles();
            }
            catch (Exception)
            {
                DatabaseManager.Instance.closeDatabaseConnection(myConnection);
                throw;
            }
        }

        private void runAgeingTest(bool start)
        {
            // Unlike runMonkeyTest, this reads no database data and changes no button; on start
            // the buttons change only when updateTestStatus receives a status.
            if (start)
            {
                myTableManager.startAgeingTest();
            }
            else
            {
                myTableManager.stopAPRTest();
            }
        }

        private void resetCycles()
        {
            // The label is blanked rather than set to "(0 cycle(s))", so nothing shows until the
            // first cycle end.
            nbCyclesEnded = 0;
            cyclesCount.Content = "";
        }
    }

}
