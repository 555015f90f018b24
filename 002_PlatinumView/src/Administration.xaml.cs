/*
 * Serves as the administration page: it opens other frames on the main window, enables controls by
 * user level, generator connection and database presence, and runs two generator tests and a
 * joystick test mode. It also shows the read-only filter state and asks to change it. Generator
 * and correspondence-table events come from shared singletons and are queued onto the page's
 * Dispatcher through the Refresh delegate before any control is touched. Each generator test locks
 * the whole main window and arms a 30 s one-shot timer. The lock is lifted either by the reply
 * handler, which stops the timer, or by the timer's failure handler.
 */
namespace PlatinumView {
    using System;
    using System.ComponentModel;
    using System.Timers;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Threading;

    using FBWF_Class.SJJEMS;


    /// <summary>Interaction logic for Administration.xaml</summary>
    public partial class Administration: Page, IDisposable {

        /// <summary>
        /// Registered without metadata, so the property starts as null and has no change callback;
        /// only the DapTest setter adds change notification.
        /// </summary>
        public static readonly DependencyProperty DapTestProperty = DependencyProperty.Register("DapTest", typeof(string), typeof(Administration));

        /// <summary>
        /// Holds, as text, the last non-null DAP test value delivered to EventUpdateDAPParameters;
        /// the setter writes the dependency property and then raises PropertyChanged.
        /// </summary>
        public string DapTest {
            get {
                return (string)GetValue(DapTestProperty);
            }

            set {
                SetValue(DapTestProperty, value);
                onPropertyChanged("DapTest", value);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged and writes a trace line in the form "HH:mm:ss.fff |
        /// Administration | View | name=value". When no handler is attached, neither the event nor
        /// the trace happens.
        /// </summary>
        private void onPropertyChanged(string name, object value) {
            if (PropertyChanged != null) {
                this.PropertyChanged(this, new PropertyChangedEventArgs(name));
                Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Administration | View | " + name + "=" + value);
            }
        }

        private Logs myLogs = Logs.Instance;
        private Window1 myMainWindow;
        private Main myInterface;
        /// <summary>
        /// Status code read from FBWFAPI in the constructor. It stays null if that call throws, and
        /// filterSwitch then does nothing.
        /// </summary>
        private String myFilterStatus;
        /// <summary>
        /// Shared singleton instances; the constructor subscribes this page to events on the
        /// generator service and correspondence tables.
        /// </summary>
        private GeneratorService myGeneratorManager = GeneratorService.Instance;
        private CorrespondanceTables myCorrespondanceTables = CorrespondanceTables.Instance;
        private Joysticks myJoysticksManager = Joysticks.Instance;

        private App myApp;
        /// <summary>
        /// Deadline for the DAP test; the constructor replaces this instance and configures it.
        /// </summary>
        private PlatinumTimer dapTestTimer = new PlatinumTimer();
        private PlatinumTimer generatorTestTimer = new PlatinumTimer();


        /// <summary>
        /// Any exception, including the null main-window check, is caught by the outer handler and
        /// logged at level 1. Construction then stops at that point, so later steps such as
        /// InitializeComponent or the event subscriptions may not have run.
        /// </summary>
        public Administration(Window1 mainWindow){
            try {
                if (mainWindow == null) {
                    throw new Exception("The CommunicationTests page can't find the main window");
                }
                myMainWindow = mainWindow;
                myInterface = myMainWindow.getInterface();
                myApp = (App)Application.Current;
                // Must run before the named controls below are used, because XAML creates them
                // here.
                InitializeComponent();

                myGeneratorManager.AvailableWorkstations += new GeneratorService.AvailableWorkstationsHandler(setGeneratorCorrespondanceIDs);
                myGeneratorManager.GeneratorHardwareCommunicationsEstablished += new GeneratorService.GeneratorHardwareCommunicationsEstablishedHandler(geneComWorks);
                myGeneratorManager.GeneratorHardwareCommunicationsFailed += new GeneratorService.GeneratorHardwareCommunicationsFailedHandler(geneComFailed);
                myCorrespondanceTables.DAPParametersUpdated += new CorrespondanceTables.DAPParametersUpdatedHandler(EventUpdateDAPParameters);
                // Initial state follows only the current connection. Later, geneComWorks and page
                // load set dapTest from myInterface.isDAPEnabled instead.
                Boolean genereComIsEnabled = myGeneratorManager.isConnected();
                defineGeneratorConfigurationButton.IsEnabled = genereComIsEnabled;
                dapTest.IsEnabled = genereComIsEnabled;
                Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Administration | View | defineGeneratorConfigurationButton.IsEnabled = " + genereComIsEnabled);
                Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Administration | View | dapTest.IsEnabled = " + genereComIsEnabled);

                // AutoReset false with a 30000 ms interval makes dapTestFailed fire once, 30 s
                // after Start, unless it is stopped first.
                dapTestTimer = new PlatinumTimer();
                dapTestTimer.AutoReset = false;
                dapTestTimer.Interval = 30000;
                dapTestTimer.Elapsed += new System.Timers.ElapsedEventHandler(dapTestFailed);
                // Same one-shot 30 s deadline for the generator configuration test: without a
                // reply the window is unlocked and the test reported as failed.
                generatorTestTimer.AutoReset = false;
                generatorTestTimer.Interval = 30000;
                generatorTestTimer.Elapsed += new System.Timers.ElapsedEventHandler(generatorTestFailed);

                // Inner try, so a failing filter query only disables the indicator and does not
                // abort the rest of construction.
                try {
                    // White with "UNKNOWN" remains the display when the returned code is none of
                    // the four handled below.
                    this.filterIndicator.Background = new SolidColorBrush(Colors.White);
                    this.filterStatus.Text = "UNKNOWN";
                    this.myFilterStatus = FBWFAPI.FBWFStatus();
                    // "00" and "01" use the redColor resource, and "10" and "11" use
                    // greenColorDynamic. The text for each is the label shown below it.
                    if (this.myFilterStatus.Equals("00")) {
                        this.filterIndicator.SetResourceReference(Button.BackgroundProperty, "redColor");
                        this.filterStatus.Text = "NON PROTECTED";
                    } else if (this.myFilterStatus.Equals("01")) {
                        this.filterIndicator.SetResourceReference(Button.BackgroundProperty, "redColor");
                        this.filterStatus.Text = "PROTECTED AFTER REBOOT";
                    } else if (this.myFilterStatus.Equals("10")) {
                        this.filterIndicator.SetResourceReference(Button.BackgroundProperty, "greenColorDynamic");
                        this.filterStatus.Text = "NON PROTECTED AFTER REBOOT";
                    } else if (this.myFilterStatus.Equals("11")) {
                        this.filterIndicator.SetResourceReference(Button.BackgroundProperty, "greenColorDynamic");
                        this.filterStatus.Text = "PROTECTED";
                    }
                    // Reached whenever FBWFStatus returns without throwing, including an
                    // unrecognised code. With such a code, clicking the indicator then has no
                    // effect in filterSwitch.
                    this.filterIndicator.IsEnabled = true;
                    Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Administration | View | filterIndicator.IsEnabled = true");
                } catch (Exception) {
                    this.filterIndicator.IsEnabled = false;
                    Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Administration | View | filterIndicator.IsEnabled = false");
                }
            } catch (Exception exc){
                myLogs.addLogEntry("Administration page cannot initialize! - " + PlatinumTools.getEntireExceptionMessage(exc), 1);
            }

        }

        /// <summary>
        /// Runs when generator communication is established. It is queued at Send priority, so it
        /// runs ahead of normal-priority UI work. The DAP button follows the interface's DAP flag
        /// rather than being forced on.
        /// </summary>
        private void geneComWorks(object sender, EventArgs e) {
            this.Dispatcher.BeginInvoke(
                DispatcherPriority.Send,
                new Refresh(() => {
                    defineGeneratorConfigurationButton.IsEnabled = true;
                    Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Administration | View | defineGeneratorConfigurationButton.IsEnabled = true");
                    dapTest.IsEnabled = myInterface.isDAPEnabled;
                    Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Administration | View | dapTest.IsEnabled = " + myInterface.isDAPEnabled);
                })
            );
        }

        /// <summary>
        /// On communication failure, both generator test buttons are disabled until geneComWorks or
        /// a page reload enables them again.
        /// </summary>
        private void geneComFailed(object sender, BoolEventArgs e) {
            this.Dispatcher.BeginInvoke(
            DispatcherPriority.Send,
            new Refresh(() => {
                defineGeneratorConfigurationButton.IsEnabled = false;
                dapTest.IsEnabled = false;
                Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Administration | View | defineGeneratorConfigurationButton.IsEnabled = false");
                Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Administration | View | dapTest.IsEnabled = false");
            })
            );
        }

        /// <summary>
        /// Starts the DAP test, then locks the main window. It is unlocked by
        /// EventUpdateDAPParameters when the posted value changes, or by dapTestFailed after 30 s.
        /// </summary>
        private void dapTestButton_Click(object sender, RoutedEventArgs e) {
            Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Administration | Control | dapTestButton_Click");
            myGeneratorManager.StartDAPTest();
            // The Enabled check means a repeated click does not start the timer a second time; the
            // deadline counts from the first click.
            if (!dapTestTimer.Enabled) {
                dapTestTimer.Start();
            }
            setTextBlockContent(restoreStatus, "Testing DAP configuration, please wait...");
            myMainWindow.IsEnabled = false;
            Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Administration | View | myMainWindow.IsEnabled = false");
        }

        /// <summary>
        /// Handles DAP parameter updates from the correspondence tables. A null DapTestValue is
        /// ignored. Any other value is shown through DapTest first, then compared with the
        /// "testing" value returned by GeneratorService.getDAPTestValues.
        /// </summary>
        public void EventUpdateDAPParameters(object sender, ObjectEventArgs<DAPSettingsUpdates> e) {
            this.Dispatcher.BeginInvoke(
                DispatcherPriority.Normal,
                new Refresh(() => {
                    DAPSettingsUpdates updateInfo = e.myParam;
                    if (updateInfo.DapTestValue != null) {
                        DapTest = updateInfo.DapTestValue.ToString();
                        DAPTest dapTest = GeneratorService.getDAPTestValues();
                        string dapTestPostedValue = updateInfo.DapTestValue.ToString();
                        // A posted value that is not equal, as a string, to testing.value is taken
                        // as the end of the test. An equal value leaves the window locked and the
                        // timer running.
                        if (!dapTestPostedValue.Equals(dapTest.testing.value)) {
                            if (dapTestTimer.Enabled) {
                                dapTestTimer.Stop();
                            }
                            // The status text is only cleared here. Success is reported through
                            // the DapTest value, not through a message.
                            setTextBlockContent(restoreStatus, "");
                            myMainWindow.IsEnabled = true;
                            Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Administration | View | myMainWindow.IsEnabled = true");
                        }
                    }
                })
            );
        }

        private void tableCalibrationButton_Click(object sender, RoutedEventArgs e) {
            myMainWindow.ShowTableCalibrationFrame();
        }

        private void joystickCalibrationButton_Click(object sender, RoutedEventArgs e) {
            myMainWindow.ShowJoystickCalibrationFrame();
        }

        /// <summary>
        /// logged is false only after logClicked has toggled it and before the next page load. In
        /// that case level 3 is set again before returning to the main frame.
        /// </summary>
        private void back_Click(object sender, RoutedEventArgs e) {
            if (!logged) {
                myApp.loggedAs(3);
            }
            myMainWindow.ShowMainFrame();
        }

        private void backup_Click(object sender, RoutedEventArgs e) {
            myMainWindow.ShowBackupFrame();
        }

        private void settings_Click(object sender, RoutedEventArgs e) {
            myMainWindow.ShowSettingsFrame();
        }
        private void visual_Click(object sender, RoutedEventArgs e) {
            myMainWindow.ShowVisualCustomsFrame();
        }

        private void prepoButton_Click(object sender, RoutedEventArgs e) {
            myMainWindow.ShowPrepositionsFrame();
        }

        /// <summary>
        /// Runs on every Loaded event, so permissions are recomputed each time the page is shown.
        /// dbPresent requires multiconsoleMode other than 2 and a database found by the
        /// application.
        /// </summary>
        private void administrationPageLoaded(object sender, RoutedEventArgs e) {
            Boolean dbPresent = false;
            if ((myApp.settings.multiconsoleMode != 2) && myApp.isDatabaseFound()) { // NO 2M
                dbPresent = true;
            }
            setTextBlockContent(restoreStatus, "");
            if (myGeneratorManager.isConnected()) {
                dapTest.IsEnabled = myInterface.isDAPEnabled;
                Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Administration | View | dapTest.IsEnabled = " + myInterface.isDAPEnabled);
            }

            // Resets the logout toggle and the log image, and hides the extra group box until the
            // level-2 check below.
            logged = true;
            logImage.Opacity = 0.5;
            othersGroupBox.Visibility = Visibility.Hidden;


            // Level 0 gets a restricted page; levels 1 and 2 get the full page. Any other level
            // leaves these controls as they were from XAML or from the previous load.
            if (myApp.currentUserIdentification == 0){  // opérateur
                tableCalibrationButton.IsEnabled = false;
                joystickCalibrationButton.IsEnabled = false;
                tests.IsEnabled = false;
                settings.IsEnabled = false;
                visual.IsEnabled = false;
                systemInfosButton.IsEnabled = true;
                UserAccounts.IsEnabled = false;

                AgeingTest.IsEnabled = false;

                techOnlyPanel.Visibility = Visibility.Hidden;
                prepoButton.IsEnabled = false;
                databaseManagement.IsEnabled = false;

                minimizeButton.Visibility = Visibility.Collapsed;
                exitButton.Visibility = Visibility.Collapsed;
            } else if (myApp.currentUserIdentification == 1 || myApp.currentUserIdentification == 2) { // admin ou TT
                tableCalibrationButton.IsEnabled = true;
                joystickCalibrationButton.IsEnabled = true;
                tests.IsEnabled = true;
                settings.IsEnabled = true;
                visual.IsEnabled = true;
                systemInfosButton.IsEnabled = true;
                UserAccounts.IsEnabled = true;

                techOnlyPanel.Visibility = Visibility.Visible;
                // Stop starts disabled; only startTest(true) enables it.
                stopParasiteTest.IsEnabled = false;

                // For levels 1 and 2, database-dependent actions follow dbPresent. For example, in
                // multiconsole mode 2 they stay disabled even when a database exists.
                AgeingTest.IsEnabled = dbPresent;

                prepoButton.IsEnabled = dbPresent;
                databaseManagement.IsEnabled = dbPresent;

                minimizeButton.Visibility = Visibility.Visible;
                exitButton.Visibility = Visibility.Visible;
            }
            if (myApp.currentUserIdentification == 2) { // TT 
                othersGroupBox.Visibility = Visibility.Visible;
            }
            // Applied for every user level, after the level-specific settings.
            generatorAPRButton.IsEnabled = dbPresent;
            Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Administration | View | generatorAPRButton.IsEnabled = " + dbPresent);
        }

        /// <summary>
        /// Reply to runConfigurationTest, but it runs for every AvailableWorkstations event the
        /// service raises. Success means setParameters returned without throwing. Any exception
        /// produces the error message and a level-1 log entry.
        /// </summary>
        private void setGeneratorCorrespondanceIDs(object sender, ObjectEventArgs<GeneratorWorkstationsConfiguration> e) {
            this.Dispatcher.BeginInvoke(
                DispatcherPriority.Send,
                new Refresh(() => {
                    GeneratorWorkstationsConfiguration generatorConfigurationReply = e.myParam;
                    try {
                        try {
                            GeneratorConfigurationSettings generatorConfiguration = new GeneratorConfigurationSettings();
                            generatorConfiguration.setParameters(generatorConfigurationReply);
                            setTextBlockContent(restoreStatus, "Generator configuration test successfully passed.");
                        } catch (Exception exc) {
                            setTextBlockContent(restoreStatus, "Error running generator configuration test!");
                            myLogs.addLogEntry("Couldn't register generator test results in a XML file" + PlatinumTools.getEntireExceptionMessage(exc), 1);
                        }
                    } finally {
                        generatorTestTimer.Stop();
                        myMainWindow.IsEnabled = true;
                        Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Administration | View | myMainWindow.IsEnabled = true");
                    }
                })
            );
        }

        /// <summary>
        /// Static helper that sets a Label's content and traces the label's name with its new
        /// content.
        /// </summary>
        private static void setTextBlockContent(Label display, string message) {
            display.Content = message;
            Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Administration | View | " + display.Name + ".Text = " + display.Content);
        }

        /// <summary>
        /// Fired by the 30 s generator deadline. It unlocks the window and reports failure on the
        /// page; it sends nothing to the generator service.
        /// </summary>
        private void generatorTestFailed(object sender, ElapsedEventArgs e) {
            this.Dispatcher.BeginInvoke(
                DispatcherPriority.Send,
                new Refresh(() => {
                    myMainWindow.IsEnabled = true;
                    Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Administration | View | myMainWindow.IsEnabled = true");
                    setTextBlockContent(restoreStatus, "Error running generator configuration test!");
                })
            );
        }

        /// <summary>
        /// Fired by the DAP deadline when no differing value arrived in time. It only unlocks the
        /// window and shows the timeout message.
        /// </summary>
        private void dapTestFailed(object sender, ElapsedEventArgs e) {
            this.Dispatcher.BeginInvoke(
                DispatcherPriority.Send,
                new Refresh(() => {
                    myMainWindow.IsEnabled = true;
                    Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Administration | View | myMainWindow.IsEnabled = true");
                    setTextBlockContent(restoreStatus, "Generator DAP test timeout failure.");
                })
            );
        }

        private void exitButton_Click(object sender, RoutedEventArgs e) {
            Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Administration | Control | exitButton_Click");
            // The message is set before Shutdown is called, so it is traced.
            setTextBlockContent(restoreStatus, "Closing application, please wait...");
            Application.Current.Shutdown();
        }

        private void generatorAPRButton_Click(object sender, RoutedEventArgs e) {
            this.myMainWindow.ShowAPRFrame();
        }

        /// <summary>
        /// Pressing No or closing the dialog without Yes leaves the page unchanged; nothing is
        /// locked or sent.
        /// </summary>
        private void defineGeneratorConfigurationButton_Click(object sender, RoutedEventArgs e) {
            Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Administration | Control | defineGeneratorConfigurationButton_Click");
            // The test runs only after OK. The window is locked before the request and unlocked
            // when the AvailableWorkstations reply is handled or the timeout fires.
            ErrorWindow win = new ErrorWindow(ErrorWindow.Buttons.YesNo, ErrorWindow.Icons.Attention, "Please close each generator client software now. Regular generator errors or warnings that may occur must also be fixed before running this test, otherwise results could be wrong. Continue?", "Warning", ErrorWindow.PopupKinds.Modal);
            win.ResultAvailable += new ErrorWindow.ResultAvailableHandler((object winsender, IntEventArgs result) => {
                if (result.myParam == ErrorWindow.Results.Yes) {
                    setTextBlockContent(restoreStatus, "Testing generator configuration, please wait...");
                    myMainWindow.IsEnabled = false;
                    Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Administration | View | myMainWindow.IsEnabled = false");
                    myGeneratorManager.runConfigurationTest();
                    // The timer starts after the request is issued; its 30 s count begins here.
                    generatorTestTimer.Start();
                }
            });
            PopupWindowsManager.Instance.displayWindow(win);
        }

        private void administrationPageUnloaded(object sender, RoutedEventArgs e) {

        }

        private void systemInfosButton_Click(object sender, RoutedEventArgs e) {
            this.myMainWindow.ShowInformationFrame();
        }
        private void userAccounts_clicked(object sender, RoutedEventArgs e) {
            this.myMainWindow.ShowUsersAccountsFrame();
        }
        private void tableAPR_Click(object sender, RoutedEventArgs e) {
            this.myMainWindow.ShowTableAPRFrame(false);
        }

        /// <summary>
        /// Logout toggle. It is flipped by logClicked, reset to true on every page load, and read
        /// by back_Click.
        /// </summary>
        private Boolean logged = true;
        /// <summary>
        /// Drops the application to level 3 and shows the password frame. The toggle means a second
        /// click before reload sets logged back to true.
        /// </summary>
        private void logClicked(object sender, MouseButtonEventArgs e) {
            Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Administration | Control | Unlogging...");
            logged = !logged;
            this.myApp.loggedAs(3);
            this.myMainWindow.ShowPasswordFrame();
        }

        /// <summary>
        /// Start and Stop both go through startTest, which switches the joysticks and the enabled
        /// state of the controls together.
        /// </summary>
        private void startParasiteTest_Click(object sender, RoutedEventArgs e) {
            Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Administration | Control | startParasiteTest_Click");
            startTest(true);
        }

        private void stopParasiteTest_Click(object sender, RoutedEventArgs e) {
            Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Administration | Control | stopParasiteTest_Click");
            startTest(false);
        }

        /// <summary>
        /// Start reopens the Synthesy board with the test driver, Stop reopens the joysticks with
        /// the normal one. While a test runs, navigation, exit, logout and the generator actions
        /// are disabled, and Stop stays available.
        /// </summary>
        private void startTest(bool start) {
            if (start) myJoysticksManager.startParasiteTest();
            else myJoysticksManager.restartCommunications();
            // These are set from the flag alone, so Stop enables them regardless of user level or
            // dbPresent. For example, prepoButton becomes enabled after Stop even when no database
            // was found at load. UserAccounts and AgeingTest are not touched here.
            tableCalibrationButton.IsEnabled = !start;
            joystickCalibrationButton.IsEnabled = !start;
            tests.IsEnabled = !start;
            settings.IsEnabled = !start;
            visual.IsEnabled = !start;
            prepoButton.IsEnabled = !start;
            generatorAPRButton.IsEnabled = !start;
            systemInfosButton.IsEnabled = !start;
            databaseManagement.IsEnabled = !start;
            minimizeButton.IsEnabled = !start;
            exitButton.IsEnabled = !start;
            startParasiteTest.IsEnabled = !start;
            stopParasiteTest.IsEnabled = start;
            defineGeneratorConfigurationButton.IsEnabled = !start;
            dapTest.IsEnabled = !start;
            back.IsEnabled = !start;
            logImage.IsEnabled = !start;
        }

        /// <summary>
        /// Generator communications are closed before the window is minimized.
        /// </summary>
        private void minimizeButton_Click(object sender, RoutedEventArgs e) {
            Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Administration | Control | minimizeButton_Click");
            this.myGeneratorManager.closeCommunications();
            this.myMainWindow.WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// Codes "00" and "10" lead to a request to set the filter; "11" and "01" lead to a request
        /// to remove it. A null or other code does nothing.
        /// </summary>
        private void filterSwitch(object sender, RoutedEventArgs e) {
            if (this.myFilterStatus != null) {
                if (this.myFilterStatus.Equals("00") || (this.myFilterStatus.Equals("10"))) {
                    Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Administration | Control | filterSwitch(hasToprotect=True)");
                    this.changeFilterStatus(true);
                } else if (this.myFilterStatus.Equals("11") || this.myFilterStatus.Equals("01")) {
                    Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Administration | Control | filterSwitch(hasToprotect=False)");
                    this.changeFilterStatus(false);
                }
            }
        }

        /// <summary>
        /// Only asks for confirmation and raises ChangeFilterStatus with the chosen direction.
        /// Setting the filter and restarting are left to the subscriber; with no subscriber, Yes
        /// has no effect.
        /// </summary>
        private void changeFilterStatus(bool hasToProtect) {
            String message = "Remove readonly filter and restart the console?";
            if (hasToProtect) {
                message = "Set readonly filter and restart the console?";
            }
            ErrorWindow win = new ErrorWindow(ErrorWindow.Buttons.YesNo, ErrorWindow.Icons.Attention, message, "Console readonly filter", ErrorWindow.PopupKinds.Modal);
            win.ResultAvailable += new ErrorWindow.ResultAvailableHandler((object winsender, IntEventArgs result) => {
                if (result.myParam == ErrorWindow.Results.Yes) {
                    if (this.ChangeFilterStatus != null) {
                        this.ChangeFilterStatus(this, new BoolEventArgs(hasToProtect));
                    }
                }
            });
            PopupWindowsManager.Instance.displayWindow(win);
        }

        private void databaseManagement_Click(object sender, RoutedEventArgs e)	{
            myMainWindow.ShowDatabaseManagementFrame();
        }

        private void AgeingTest_Click(object sender, RoutedEventArgs e) {
            myMainWindow.ShowAgeingTestFrame();
        }

        /// <summary>
        /// Only the timers are released, and only on the disposing path. Failures are logged and not
        /// thrown.
        /// </summary>
        protected virtual void Dispose(bool disposing) {
            try {
                if (disposing) {
                    if (dapTestTimer != null) {
                        dapTestTimer.Dispose();
                    }
                    // dapTestTimer is checked for null before disposal; generatorTestTimer is
                    // disposed directly.
                    generatorTestTimer.Dispose();
                }
            } catch (Exception e) {
                Logs.Instance.addLogEntry("Unable to dispose (Administration) - " + PlatinumTools.getEntireExceptionMessage(e), 1);
            }
        }

        /// <summary>
        /// Standard dispose pattern: managed release through Dispose(true), then the finalizer is
        /// suppressed.
        /// </summary>
        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The finalizer passes false, so no timer is touched from the finalizer thread.
        /// </summary>
        ~Administration() {
            Dispose(false);
        }

        /// <summary>
        /// Each click opens a new non-modal window; earlier instances stay open.
        /// </summary>
        private void collimatorUI_Click(object sender, RoutedEventArgs e) {
            Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Administration | Control | collimatorUI_Click");
            CollimatorUIWindow col = new CollimatorUIWindow();
            col.Show();
        }

        /// <summary>
        /// Each click creates and shows a new non-modal window.
        /// </summary>
        private void Automated_Tests_Clicked(object sender, RoutedEventArgs e) {
            Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Administration | Control | Automated_Tests_Clicked");
            AutomatedTests win = new AutomatedTests();
            win.Show();
        }
        private void tomosClicked(object sender, RoutedEventArgs e) {
            this.myMainWindow.ShowTomosTestsFrame();
        }

        /// <summary>
        /// Each click creates and shows a new non-modal window.
        /// </summary>
        private void uroTestsClicked(object sender, RoutedEventArgs e) {
            UroTests win = new UroTests();
            win.Show();
        }

        /// <summary>
        /// Parameterless delegate used to wrap the lambdas passed to Dispatcher.BeginInvoke.
        /// </summary>
        private delegate void Refresh();
        public delegate void ChangeFilterStatusHandler(object sender, BoolEventArgs e);
        /// <summary>
        /// Raised after a confirmed filter change; a true argument means the filter should be set,
        /// and false means removed.
        /// </summary>
        public event ChangeFilterStatusHandler ChangeFilterStatus;
    }
}
