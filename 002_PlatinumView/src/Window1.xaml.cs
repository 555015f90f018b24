/*
 * Hosts the application's main window: it swaps pages inside mainFrame, keeps a second-screen
 * collimator window in place, and runs database startup. The constructor wires keyboard, display
 * and settings events, sizes the window from settings and shows the splash page.
 * splashScreenLoaded then checks the write filter, starts or reaches the PostgreSQL service (with
 * recovery and restore steps on failure), and builds the communications, player and main pages.
 * Main's MainInitialized event calls mainPageInitialized, which shows the main frame and the
 * collimator window. Pages are cached in fields, and each navigation queues a flush of pending
 * mouse messages for when the page loads.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Drawing;
using System.IO;
using System.Resources;
using System.Windows.Threading;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Windows.Input;
using System.Management;
using Npgsql;
using Microsoft.Win32;
using System.Windows.Interop;

namespace PlatinumView
{
    /// <summary>
    /// Logique d'interaction pour Window1.xaml
    /// </summary>
    /// 
    public partial class Window1 : Window
    {
        /// <summary>
        /// Created on first need by displayCollimatorWindow and afterwards only moved, shown or
        /// hidden, so one instance serves every later display or settings change. It stays null
        /// until the setting and a second screen both allow it.
        /// </summary>
        private CollimatorUIWindow collimatorWindow;

        /// <summary>
        /// The running application cast to App. Its settings, oldSettings, user level and
        /// database-found flag are the state shared by the handlers below.
        /// </summary>
        private App myApp = (App)Application.Current;
        private Logs myLogs = Logs.Instance;


        /// <summary>
        /// Parameterless delegate type used to pass lambdas and methods to
        /// PlatinumTools.UIThreadExecution, so handlers that can run off the UI thread, such as the
        /// timer callback, do their UI work through the dispatcher.
        /// </summary>
        private delegate void Refresh();


        /// <summary>
        /// Page cache. Most fields are filled on first navigation and reused afterwards, so page
        /// state survives leaving a page and coming back. The communications, player, main and
        /// database management pages are built in splashScreenLoaded instead.
        /// </summary>
        private Administration myAdministrationPage;
        public Main myMainPage;
        /// <summary>
        /// Set only in splashScreenLoaded, on the slave path or when the local database connection
        /// is attempted. reconnectSlaveDatabase uses it, so it must not run before then.
        /// </summary>
        private DatabaseManager manager;
        public PasswordPage myPasswordPage;
        private Calibration myTableCalibrationPage;
        private JoystickCalibration2 myJoysticksCalibrationPage;
        private CommunicationTests myCommunicationTestsPage;
        private DatabaseManagementPage myDatabaseManagementPage;
        private BackupPage myBackupPage;
        private TomosTests myTomosTests;
        private AgeingPage myAgeingPage;
        private Settings mySettingsPage;
        private Player myPlayerPage;
        private CommunicationsChain myComChainPage;
        private VisualCustomization myVisualCustomsPage;
        private TableAPR myTableAPRPage;
        /// <summary>
        /// The resolution the user last accepted. It is updated only at construction and on a Yes
        /// answer, and it is written back to settings when a change is refused.
        /// </summary>
        private ushort initialWidth;
        private ushort initialHeight;
        private Prepositions myPrepositionsPage;
        public APRPage myAPRPage;
        public InformationPage myInformationPage;
        public UserAccountsPage myUserAccountsPage;
        public ProcedurePage myProcedureAPRPage;
        public SplashScreenPage mySplashScreenFrame;

        /// <summary>
        /// Order matters here: the window is sized from settings before the splash page is shown.
        /// An exception at any step ends construction at that point without being reported, so the
        /// steps after it are skipped.
        /// </summary>
        public Window1()
        {
            try
            {
                InitializeComponent();
				
		
		
		/************** Sound Initializing ****************/
		

        if (myApp.settings.PlayerVolume != null)
        {
            // The conversion runs only when the setting exists. MediaElement.Volume expects a
            // value between 0 and 1, and the stored value is passed on unchanged, so it must
            // already be on that scale.
            mediaElement.Volume = Convert.ToDouble(myApp.settings.PlayerVolume);
        }



		
		
		// Key presses and releases are forwarded unchanged to the JoysticksSimulator2 singleton.
		// Both handlers are static and hold no reference to this window.
		KeyDown += new KeyEventHandler(KeyboardPress);
           
		KeyUp += new KeyEventHandler(KeyboardRelease);

		// Static system event raised when the display configuration changes, such as a monitor
		// being added or removed. displayChanged re-places or hides the collimator window.
		Microsoft.Win32.SystemEvents.DisplaySettingsChanged += new EventHandler(displayChanged);

		// The handler compares settings with oldSettings, so it relies on oldSettings still
		// holding the previous values when it runs.
		myApp.SettingsChanged += widgetsDependance_Settings;
		
		/****************** RESOLUTION *******************/
		initialWidth = Convert.ToUInt16(myApp.settings.resolutionWidth);
		// The starting resolution becomes the accepted baseline that a later resolution prompt can
		// roll back to.
		initialHeight = Convert.ToUInt16(myApp.settings.resolutionHeight);
		
		//Applying resolution values to window
		initResolution();
		/*************************************************/

        this.PreviouseWindowState = this.WindowState;

        // LayoutUpdated fires after layout passes, so PreviouseWindowState keeps tracking the
        // current state, and Activate reads the last value recorded.
        LayoutUpdated += new EventHandler(Window_LayoutUpdated);

        // Technician-level users get the automated test window opened next to the main window.
        // This check runs only here, at construction.
        if (myApp.currentUserIdentification == PlatinumIDs.UserIdentification.TECHNICIAN)
        {
            AutomatedTests tests = new AutomatedTests();
            tests.Show();
        }

        // The splash page is the first content shown. The main page replaces it only when
        // mainPageInitialized runs.
        ShowSplashScreenFrame();

			}
			
			catch  (Exception e)
			{

			}
        }
        
        /// <summary>
        /// Runs on a settings change, sent to the UI thread. It applies the resolution at once. If
        /// the new size differs from the accepted baseline, it asks for confirmation: Yes stops the
        /// timer and makes the new size the baseline, while any other result writes the baseline
        /// back through SettingsConnexion. With no answer, after 10000 ms the timer asks
        /// PopupWindowsManager to close the popup. Example: baseline 1280x1024 and new settings
        /// 1920x1080 produce the prompt.
        /// </summary>
        private void widgetsDependance_Settings(object sender, EventArgs e)
        {

            PlatinumTools.UIThreadExecution(DispatcherPriority.Normal, (Refresh)(() =>
                                                                               {

                                                                                   
                // Applied before asking, so the user sees the new size while deciding.
                initResolution();

                // The comparison uses the accepted baseline, not oldSettings. When the settings
                // equal the baseline, as after a rollback, no prompt appears.
                if(initialWidth != myApp.settings.resolutionWidth || initialHeight != myApp.settings.resolutionHeight)
                {
                    ErrorWindow resolution = new ErrorWindow(ErrorWindow.Buttons.YesNo, ErrorWindow.Icons.Attention, "Keep this new resolution? (Without answer after 10s, previous resolution will be restored)", "Screen resolution changed", ErrorWindow.PopupKinds.Modal);
                    PlatinumTimer timer = new PlatinumTimer();
                    // 10000 ms matches the 10 s stated in the prompt. With AutoReset false, the
                    // timer fires at most once.
                    timer.Interval = 10000;
                    timer.AutoReset = false;
                    // Elapsed is raised on a timer thread, so closing the popup is sent back
                    // through UIThreadExecution.
                    timer.Elapsed += new System.Timers.ElapsedEventHandler(delegate(object s, System.Timers.ElapsedEventArgs z)
                                                                               {
                                                                                   PlatinumTools.UIThreadExecution(DispatcherPriority.Normal, (Refresh)(() =>
                                                                                                                                                  {
                                                                                                                                                      PopupWindowsManager.Instance.tryClosePopup(resolution);
                                                                                                                                                  }));

                                                                               });

                    timer.Start();

                    resolution.ResultAvailable += delegate(Object popup, IntEventArgs result)
                                                      {
                                                          if (result.myParam == ErrorWindow.Results.Yes)
                                                          {
                                                              // Stopping the timer on Yes keeps it from closing
                                                              // the popup later. The baseline then takes the new
                                                              // size.
                                                              timer.Stop();
                                                              initialWidth = Convert.ToUInt16(myApp.settings.resolutionWidth);
                                                              initialHeight = Convert.ToUInt16(myApp.settings.resolutionHeight);	
                                                          }
                                                          else
                                                          {       
                                                              SettingsConnexion settConnexion = new SettingsConnexion();
                                                              // Rolls the stored resolution back to the baseline
                                                              // width and height.
                                                              settConnexion.updateResolution(initialWidth, initialHeight);
                                                          }
                                                      };
													  
				    PopupWindowsManager.Instance.displayWindow(resolution);
                }

                // The collimator window is re-evaluated only when this boolean setting actually
                // changed from oldSettings. displayCollimatorWindow then shows or hides the
                // window.
                if (Convert.ToBoolean(myApp.settings.CollimatorDisplaysSecondScreen) != Convert.ToBoolean(myApp.oldSettings.CollimatorDisplaysSecondScreen))
                {
                    displayCollimatorWindow();
                }
                                           }));//THREAD
            
        }
        
		////////////// INTERFACE RESOLUTION ADJUSTEMENT PART ///////////////////
        protected override void OnSourceInitialized(EventArgs e)
        {
            // The window's HwndSource exists only once the native window has been created, so
            // device-change registration waits for OnSourceInitialized rather than running in the
            // constructor.
            base.OnSourceInitialized(e);
            HwndSource source = PresentationSource.FromVisual(this) as HwndSource;
            DriveDetector.Instance.registerForDeviceChange(source);
        }


        /// <summary>
        /// Sizes both the inner resolutionStretcher element and the window to the configured
        /// resolution. Convert.ToUInt16 throws on values outside 0 to 65535, so a bad setting stops
        /// the caller's work at this call.
        /// </summary>
        private void initResolution()
        {
            ushort width = Convert.ToUInt16(myApp.settings.resolutionWidth);
            ushort height = Convert.ToUInt16(myApp.settings.resolutionHeight);

            resolutionStretcher.Width = width;
            resolutionStretcher.Height = height;

            this.Width = width;
            this.Height = height;
        }

        #region SGBD Startup

        /// <summary>
        /// Refreshes the status, then stops the configured database service unless it is already
        /// Stopped or StopPending, and blocks for up to 3 minutes until it reaches Stopped.
        /// WaitForStatus throws System.ServiceProcess.TimeoutException when that time runs out. A
        /// service already in StopPending returns at once without waiting, so callers may still
        /// find it not yet Stopped.
        /// </summary>
        private void stopPostgresService()
        {
            using (ServiceController svc = new ServiceController(myApp.settings.DatabaseServiceName))
            {
                svc.Refresh();
                if (svc.Status != ServiceControllerStatus.Stopped && svc.Status != ServiceControllerStatus.StopPending)
                {
                    svc.Stop();
                    svc.WaitForStatus(ServiceControllerStatus.Stopped, new TimeSpan(0, 3, 0));
                }
            }
        }

        /// <summary>
        /// Ends every process whose name contains "postgres" or "pg_ctl" and waits up to 6 s for
        /// each to exit. Errors are ignored per process, so one process that cannot be ended does
        /// not stop the loop. Each kill is logged at error level.
        /// </summary>
        private void tryKillPostgresInstances()
        {
            myLogs.addLogEntry("Trying to kill postgres processes...", EventTypes.information);
            System.Diagnostics.Process[] procs = System.Diagnostics.Process.GetProcesses();
            foreach (System.Diagnostics.Process proc in procs)
            {
                if (proc.ProcessName.Contains("postgres") || proc.ProcessName.Contains("pg_ctl"))
                {
                    try
                    {
                        proc.Kill();
                        proc.WaitForExit(6000);

                        myLogs.addLogEntry("A postgres process was killed at application startup!", EventTypes.error);
                    }
                    catch (Exception) { }
                }
            }
        }

        #endregion
        /// <summary>
        /// Handler for DatabaseManager.DatabaseFailedToConnect. It only moves databaseFailure onto
        /// the UI thread, because that method shows a popup.
        /// </summary>
        private void databaseConnectionFailure(object sender, EventArgs e)
        {
            PlatinumTools.UIThreadExecution(DispatcherPriority.Normal, (Refresh)(databaseFailure));
        }

        /// <summary>
        /// The ET111 popup appears only while the database is still marked as found. Acknowledging
        /// it clears the flag and returns to the main page. When the flag is already false, it is
        /// just cleared again, so failures after the flag is cleared show no popup.
        /// </summary>
        private void databaseFailure()
        {
            if (myApp.isDatabaseFound())
            {
                myLogs.addLogEntry("ET111 : " + myApp.myLanguageSettings.traductions.tableError111, EventTypes.error);
                ErrorWindow popup = new ErrorWindow(ErrorWindow.Buttons.OK, ErrorWindow.Icons.UnableToStart, "ET111 : " + myApp.myLanguageSettings.traductions.tableError111, "PlatinumView encountered a problem", ErrorWindow.PopupKinds.Modal);

                popup.ResultAvailable += delegate(Object win, IntEventArgs result)
                {
                    myApp.setDatabaseFound(false);
                    ShowMainFrame();
                };

                PopupWindowsManager.Instance.displayWindow(popup);
            }
            else
            {
                myApp.setDatabaseFound(false);
            }
        }

        #region keys events handling
        static void KeyboardPress(object sender, System.Windows.Input.KeyEventArgs e)
        {
            JoysticksSimulator2.Instance.KeyboardPress(sender, e);
        }



        static void KeyboardRelease(object sender, System.Windows.Input.KeyEventArgs e)
        {
            JoysticksSimulator2.Instance.KeyboardRelease(sender, e);
        }
        #endregion
        #region Window management

        /// <summary>
        /// Called when Main raises MainInitialized. The main page replaces the splash and the
        /// collimator window is placed before the application is handed the page.
        /// </summary>
        public void mainPageInitialized(object sender, EventArgs e)
        {
            ShowMainFrame();
            displayCollimatorWindow();
            myApp.mainPageInitialized(myMainPage);
        }

        /// <summary>
        /// Shows the collimator window at the top-left corner of a non-primary screen's working
        /// area when the setting is on and at least two screens exist. Otherwise it hides the
        /// window if it was ever created. With three screens the loop visits both non-primary
        /// screens, so the window ends on the last one listed. Setting Owner to this window makes
        /// it stay above the main window and close with it.
        /// </summary>
        private void displayCollimatorWindow()
        {
            if (Convert.ToBoolean(myApp.settings.CollimatorDisplaysSecondScreen) && System.Windows.Forms.Screen.AllScreens.Count() >= 2)
            {
                foreach (System.Windows.Forms.Screen s in System.Windows.Forms.Screen.AllScreens)
                {
                    if (!s.Primary)
                    {
                        if (this.collimatorWindow == null)
                        {
                            this.collimatorWindow = new CollimatorUIWindow();
                        }

                        Rectangle r = s.WorkingArea;

                        collimatorWindow.Top = r.Top;
                        collimatorWindow.Left = r.Left;
                        collimatorWindow.Show();
                        collimatorWindow.Owner = this;
                    }
                }
            }
            else
            {
                if (this.collimatorWindow != null)
                {
                    this.collimatorWindow.Hide();
                }
            }
        }

        /// <summary>
        /// The work is dispatched because the system event can arrive off the UI thread. Unlike
        /// displayCollimatorWindow, this never creates the window. It re-places an existing window
        /// when the setting is on and two or more screens exist, and hides it when fewer than two
        /// screens remain. With the setting off and two screens present, the window is left as it
        /// is.
        /// </summary>
        private void displayChanged(object sender, EventArgs e)
        {
            PlatinumTools.UIThreadExecution(DispatcherPriority.Normal, (Refresh)(() =>
            {
                myLogs.addLogEntry("Display changed! Detected connected screens : " + System.Windows.Forms.Screen.AllScreens.Count(), EventTypes.information);
                if (Convert.ToBoolean(myApp.settings.CollimatorDisplaysSecondScreen) && System.Windows.Forms.Screen.AllScreens.Count() >= 2 && this.collimatorWindow != null)
                {
                    foreach (System.Windows.Forms.Screen s in System.Windows.Forms.Screen.AllScreens)
                    {
                        if (!s.Primary)
                        {
                            Rectangle r = s.WorkingArea;
                            collimatorWindow.Top = r.Top;
                            collimatorWindow.Left = r.Left;
                            collimatorWindow.Show();
                        }
                    }
                }
                else if (System.Windows.Forms.Screen.AllScreens.Count() < 2 && this.collimatorWindow != null)
                {
                    this.collimatorWindow.Hide();
                }
            }));
        }

        /// <summary>
        /// Window state recorded at the last layout pass. Activate uses it to choose between Normal
        /// and Maximized when restoring.
        /// </summary>
        public System.Windows.WindowState PreviouseWindowState { get; private set; }

        void Window_LayoutUpdated(object sender, EventArgs e)
        {
            this.PreviouseWindowState = this.WindowState;
        }

        /// <summary>
        /// Hides Window.Activate with an overload that can first restore a minimised window. A
        /// remembered Normal state gives Normal, and any other remembered state gives Maximized.
        /// The result is whatever base Activate returns.
        /// </summary>
        public new bool Activate(bool restoreIfMinimized)
        {
            if (restoreIfMinimized && this.WindowState == System.Windows.WindowState.Minimized)
                this.WindowState = this.PreviouseWindowState == System.Windows.WindowState.Normal ? System.Windows.WindowState.Normal : System.Windows.WindowState.Maximized;

            return base.Activate();
        }


        /// <summary>
        /// Acts on the command-line arguments of this start or of a later start handed on by the
        /// single-instance manager: "debug" gives the technician level, as at the first start.
        /// </summary>
        static public void ApendArgs(string[] args)
        {
            App app = (App)Application.Current;
            // A null array is treated as empty. Only the exact, case-sensitive "debug" counts, and
            // a user already at technician level or above is left unchanged, so repeated arguments
            // do not log in again.
            foreach (string s in args ?? new string[0])
            {
                if (s.Equals("debug") && app.currentUserIdentification < PlatinumIDs.UserIdentification.TECHNICIAN)
                {
                    app.loggedAs(PlatinumIDs.UserIdentification.TECHNICIAN);
                }
            }
        }

        #endregion
        #region managing frames
        /// <summary>
        /// Throws instead of returning null, so callers get an error until splashScreenLoaded has
        /// built the Main page.
        /// </summary>
        public Main getInterface()
        {
            if ((this.myMainPage != null))
            {
                return this.myMainPage;
            }
            else
            {
                throw new Exception("Main page isn't instanciated - Window1 cannot return it!");
            }
        }

        public CommunicationsChain getComPage()
        {
            if (myComChainPage != null)
            {
                return this.myComChainPage;
            }
            else
            {
                throw new Exception("CommunicationsChain page isn't instanciated - Window1 cannot return it!");
            }
        }

        /// <summary>
        /// This creates nothing; it relies on splashScreenLoaded having built myComChainPage. The
        /// same holds for the main, database management and player frames.
        /// </summary>
        public void ShowComChainFrame()
        {
            this.mainFrame.Navigate(myComChainPage);
            disableMouseEvents(myComChainPage);
        }

        public void ShowAdminFrame()
        {
            // The filter-status subscription is added only when the page is created, so it is
            // attached once no matter how often the page is shown.
            if (myAdministrationPage == null)
            {
                myAdministrationPage = new Administration(this);
                myAdministrationPage.ChangeFilterStatus += new Administration.ChangeFilterStatusHandler(changeFilterStatus);
            }

            this.mainFrame.Navigate(myAdministrationPage);
            disableMouseEvents(myAdministrationPage);
        }

        public void ShowTableAPRFrame(bool linkToGeneratorAPR)
        {
            if (myTableAPRPage == null)
            {
                myTableAPRPage = new TableAPR(this);
            }
            // The link's visibility is applied on every visit, including to the cached page, so
            // each caller decides it afresh.
            myTableAPRPage.setGeneratorAPRLinkVisible(linkToGeneratorAPR);
            this.mainFrame.Navigate(myTableAPRPage);
            disableMouseEvents(myTableAPRPage);
        }

        public void ShowProcedureAPRFrame()
        {
            if (myProcedureAPRPage == null)
            {
                myProcedureAPRPage = new ProcedurePage(this);
            }
         
            this.mainFrame.Navigate(myProcedureAPRPage);
            disableMouseEvents(myProcedureAPRPage);
        }

        public void ShowMainFrame()
        {
            this.mainFrame.Navigate(myMainPage);
            disableMouseEvents(myMainPage);
        }

        /// <summary>
        /// One-shot Loaded handler. Once the page has loaded, it discards queued mouse messages and
        /// then unsubscribes itself, so mouse input queued before the page appeared is dropped
        /// instead of reaching it.
        /// </summary>
        private static void flushMouseEvents(object o, RoutedEventArgs e)
        {
            PeekMessages.FlushMouseMessages();
            Page p = o as Page;
            if (p != null)
            {
                p.Loaded -= flushMouseEvents;
            }
        }

        /// <summary>
        /// Removes pending mouse events. To be called only when page is in front
        /// </summary>
        /// <param name="page"></param>
        private static void disableMouseEvents(Page page)
        {
            // Each Show call adds this handler again. Because flushMouseEvents removes itself on
            // Loaded, a cached page revisited many times does not keep collecting handlers.
            page.Loaded += flushMouseEvents;
        }

        public void ShowPrepositionsFrame()
        {
            if (this.myPrepositionsPage == null)
            {
                myPrepositionsPage = new Prepositions(this);
            }
            this.mainFrame.Navigate(myPrepositionsPage);
            disableMouseEvents(myPrepositionsPage);
        }



        public void ShowTableCalibrationFrame()
        {
            if (this.myTableCalibrationPage == null)
            {
                myTableCalibrationPage = new Calibration(this);
            }
            this.mainFrame.Navigate(myTableCalibrationPage);
            disableMouseEvents(myTableCalibrationPage);
        }

        public void ShowAPRFrame()
        {
            if (this.myAPRPage == null)
            {
                myAPRPage = new APRPage(this);
            }
            this.mainFrame.Navigate(myAPRPage);
            disableMouseEvents(myAPRPage);
        }

        public void ShowInformationFrame()
        {
            if (this.myInformationPage == null)
            {
                myInformationPage = new InformationPage(this);
            }
            this.mainFrame.Navigate(myInformationPage);
            disableMouseEvents(myInformationPage);
        }

        public void ShowUsersAccountsFrame()
        {
            if (this.myUserAccountsPage == null)
            {
                myUserAccountsPage = new UserAccountsPage(this);
            }
            this.mainFrame.Navigate(myUserAccountsPage);
            disableMouseEvents(myUserAccountsPage);
        }


        public void ShowJoystickCalibrationFrame()
        {
	    if (this.myJoysticksCalibrationPage == null)
            {
                myJoysticksCalibrationPage = new JoystickCalibration2(this);
            }

            this.mainFrame.Navigate(myJoysticksCalibrationPage);
            disableMouseEvents(myJoysticksCalibrationPage);
	}

        public void ShowVisualCustomsFrame()
        {
            if (this.myVisualCustomsPage == null)
            {
                this.myVisualCustomsPage = new VisualCustomization(this);
            }
            this.mainFrame.Navigate(myVisualCustomsPage);
            disableMouseEvents(myVisualCustomsPage);
        }

        public void ShowTestFrame()
        {
            if (this.myCommunicationTestsPage == null)
            {
                myCommunicationTestsPage = new CommunicationTests(this);
            }
            this.mainFrame.Navigate(myCommunicationTestsPage);
            disableMouseEvents(myCommunicationTestsPage);
        }

        public void ShowDatabaseManagementFrame()
        {
            this.mainFrame.Navigate(myDatabaseManagementPage);
            disableMouseEvents(myDatabaseManagementPage);
        }

        public void ShowTomosTestsFrame()
        {
            if (this.myTomosTests == null)
            {
                // TomosTests is built without a reference to this window, unlike the other cached
                // pages apart from the splash page.
                myTomosTests = new TomosTests();
            }
            this.mainFrame.Navigate(myTomosTests);
            disableMouseEvents(myTomosTests);
        }

        public void ShowAgeingTestFrame()
        {
            if (this.myAgeingPage == null)
            {
                myAgeingPage = new AgeingPage(this);
            }
            this.mainFrame.Navigate(myAgeingPage);
            disableMouseEvents(myAgeingPage);
        }

        public void ShowPlayerFrame()
        {
            this.mainFrame.Navigate(myPlayerPage);
            disableMouseEvents(myPlayerPage);
        }

        public void ShowSettingsFrame()
        {
            if (this.mySettingsPage == null)
            {
                mySettingsPage = new Settings(this);
            }
            this.mainFrame.Navigate(mySettingsPage);
            disableMouseEvents(mySettingsPage);
        }

        public void ShowBackupFrame()
        {
            if (this.myBackupPage == null)
            {
                myBackupPage = new BackupPage(this);
            }
            this.mainFrame.Navigate(myBackupPage);
            disableMouseEvents(myBackupPage);
        }

        public void ShowPasswordFrame()
        {
            if (this.myPasswordPage == null)
            {
                myPasswordPage = new PasswordPage(this);
            }
            this.mainFrame.Navigate(myPasswordPage);
            disableMouseEvents(myPasswordPage);
        }

        public void ShowSplashScreenFrame()
        {
            if (this.mySplashScreenFrame == null)
            {
                mySplashScreenFrame = new SplashScreenPage();
            }
            this.mainFrame.Navigate(mySplashScreenFrame);
            disableMouseEvents(mySplashScreenFrame);
        }

        #endregion

        public CommunicationsChain getCommunicationsState()
        {
            // Returns myComChainPage.Clone() cast back to CommunicationsChain. The page must
            // already exist, which happens in splashScreenLoaded.
            return (CommunicationsChain)myComChainPage.Clone();
        }//METHODE
        
        /// <summary>
        /// The failure handler is detached during the retry loop, so any DatabaseFailedToConnect
        /// raised meanwhile does not reach databaseConnectionFailure. It is reattached afterwards.
        /// </summary>
        public void reconnectSlaveDatabase()
       {
                manager.DatabaseFailedToConnect -= databaseConnectionFailure;
                databaseSlaveConnection();
                manager.DatabaseFailedToConnect += databaseConnectionFailure;
		}

        /// <summary>
        /// Polls the master database. It first marks the database as found with the given flags,
        /// then tries a connection every 3 s until one reports isConnected or DatabasePollTimeout
        /// seconds have passed. Example: with a timeout of 30 and instant attempts, tries happen at
        /// about 0, 3, and so on up to 30 s, eleven in all, because the check uses &lt;=. On
        /// failure, ET85 is logged and shown, and acknowledging it clears the flag. The calling
        /// thread is blocked the whole time.
        /// </summary>
        private void databaseSlaveConnection()
        {
             myApp.setDatabaseFound(true, false, true);
                bool connectionSucceed = false;
                DateTime begin = DateTime.Now;
                DateTime end = DateTime.Now;
                TimeSpan diff = end.Subtract(begin);

                while (diff.TotalSeconds <= myApp.settings.DatabasePollTimeout && !connectionSucceed)
                {
                    try
                    {
                        // Each attempt's connection is closed whether it connected or not.
                        // Exceptions are logged and the loop goes on.
                        PlatinumDataConnection Conn = DatabaseManager.Instance.getDatabaseConnection(false);

                        if (Conn.isConnected)
                        {
                            manager.closeDatabaseConnection(Conn);
                            connectionSucceed = true;
                        }
                        else
                        {
                            manager.closeDatabaseConnection(Conn);
                        }
                    }
                    catch (Exception ex)
                    {
                        myLogs.addLogEntry("Unable to reach postgres distant windows service - Unable to start software! - " + PlatinumTools.getEntireExceptionMessage(ex), EventTypes.error);
                    }

                    // The sleep also runs after a success, so even a first-try success costs 3 s
                    // before the loop condition ends it.
                    System.Threading.Thread.Sleep(3000);
                    end = DateTime.Now;
                    diff = end.Subtract(begin);
                }

                if (!connectionSucceed)
                {
                    myLogs.addLogEntry("ET85 : " + myApp.myLanguageSettings.traductions.tableError85, EventTypes.error);
                    ErrorWindow popup = new ErrorWindow(ErrorWindow.Buttons.OK, ErrorWindow.Icons.UnableToStart, "ET85 : " + myApp.myLanguageSettings.traductions.tableError85, "PlatinumView encountered an error", ErrorWindow.PopupKinds.Modal);

                    popup.ResultAvailable += delegate(Object win, IntEventArgs result)
                    {
                        myApp.setDatabaseFound(false);
                    };

                    PopupWindowsManager.Instance.displayWindow(popup);//for popup to be the first displayed window one has to call display method in windows loading event                
                }
                else
                {
                    myApp.setDatabaseFound(true, true, false);
                }
        }

        /// <summary>
        /// Runs a script from the root directory that switches the write filter off (false) or on
        /// (true), then restarts the machine with shutdown /r /t 0 once the script exits. Turning
        /// the filter on first runs dskcache.exe with -w and the drive part of rootDirectory,
        /// waiting up to 10 s. A failure there is logged and the script still runs. Example:
        /// rootDirectory C:\App splits to C:, giving the argument "-w C:".
        /// </summary>
        private void changeFilterStatus(object sender, BoolEventArgs hasToProtect)
        {
            PlatinumTools.UIThreadExecution(DispatcherPriority.Normal, (Refresh)(() =>
            {
                try
                {
                    System.Diagnostics.ProcessStartInfo info = new System.Diagnostics.ProcessStartInfo();
                    info.FileName = "disableWriteFilter.cmd";
                    if (hasToProtect.myParam)
                    {
                        try
                        {
                            //We clear the flash memory cache
                            String[] splittedRootDirectory = myApp.rootDirectory.Split('\\');
                            System.Diagnostics.ProcessStartInfo cachingInfo = new System.Diagnostics.ProcessStartInfo();
                            cachingInfo.WorkingDirectory = myApp.rootDirectory;
                            cachingInfo.FileName = "dskcache.exe";
                            cachingInfo.Arguments = "-w " + splittedRootDirectory[0];
                            System.Diagnostics.Process cachingFlush = new System.Diagnostics.Process();
                            cachingFlush.StartInfo = cachingInfo;
                            cachingFlush.Start();
                            cachingFlush.WaitForExit(10000);
                        }
                        catch (Exception ex)
                        {
                            myLogs.addLogEntry("Unable to change CF writting cache setting - " + PlatinumTools.getEntireExceptionMessage(ex), EventTypes.error);
                        }

                        info.FileName = "enableWriteFilter.cmd";
                    }
                    info.WorkingDirectory = myApp.rootDirectory;
                    System.Diagnostics.Process EFProc = System.Diagnostics.Process.Start(info);
                    // EnableRaisingEvents must be true for Exited to fire, so the restart waits
                    // for the script to finish, not just to start.
                    EFProc.EnableRaisingEvents = true;
                    EFProc.Exited += (sdr, e) =>
                    {
                        try
                        {
                            System.Diagnostics.Process.Start("ShutDown", "/r /t 0");
                        }
                        catch (Exception ex)
                        {
                            myLogs.addLogEntry("Could not restart console after filter update - " + PlatinumTools.getEntireExceptionMessage(ex), EventTypes.error);
                        }
                    };
                }
                catch (Exception ex)
                {
                    myLogs.addLogEntry("Could not modify console filter status - " + PlatinumTools.getEntireExceptionMessage(ex), EventTypes.error);
                }
            }));
        }

        /// <summary>
        /// Startup sequence. It first queries the write filter status; for any value other than
        /// "11" it shows ET159, and a Yes calls changeFilterStatus(true), which leads to a restart.
        /// It then prepares the database: slave consoles poll the master, and other consoles check,
        /// start and if needed repair the local service. Finally it builds the communications,
        /// player and main pages. A ShutdownException in this second part shuts the application
        /// down.
        /// </summary>
        public void splashScreenLoaded(object sender, EventArgs e)
        {
            try
            {
                //Ask for write filter status
                string fbwfStatus = FBWF_Class.SJJEMS.FBWFAPI.FBWFStatus(null);
                // A failing status query, or a null result, is ignored so startup carries on.
                if (!fbwfStatus.Equals("11"))
                {
                    ErrorWindow sgbdStatus = new ErrorWindow(ErrorWindow.Buttons.YesNo, ErrorWindow.Icons.Info, "ET159 : " + myApp.myLanguageSettings.traductions.tableError159, myApp.myLanguageSettings.traductions.Information, ErrorWindow.PopupKinds.Modal);

                    sgbdStatus.ResultAvailable += delegate(Object win, IntEventArgs result)
                    {
                        if (result.myParam == ErrorWindow.Results.Yes)
                        {
                            changeFilterStatus(this, new BoolEventArgs(true));
                        }
                    };

                    PopupWindowsManager.Instance.displayWindow(sgbdStatus);
                }
            }
            catch (Exception)
            {
            }

            try
            {

            #region SGBD startup

            //if the software bundles a sgbd, then start it
            myDatabaseManagementPage = new DatabaseManagementPage(this);
            // The database management page is created just before this, ahead of any database
            // step, so it exists even if those steps fail.
            string serviceName = myApp.settings.DatabaseServiceName;

            //Mode esclave : connexion au serveur maître
            if (myApp.settings.multiconsoleMode == PlatinumIDs.MulticlientsModes.SlaveConsole)
            {
                // Slave consoles skip all local service handling. The failure handler is attached
                // only after the first poll, so that poll's own failure is reported through ET85
                // alone.
                this.manager = DatabaseManager.Instance;
                databaseSlaveConnection();
                manager.DatabaseFailedToConnect += databaseConnectionFailure;
            }
            else//Every console except multiconsole treatment console must have a local postgres running
            {
                //First check if postgres is declared as a service. If not, start with no db support
                RegistryKey postgresSVC = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\" + myApp.settings.DatabaseServiceName, false);
                // No key under the registry Services branch means there is no local database
                // service, and startup goes on without a database.
                if (postgresSVC == null)
                {
                    databaseFailure();
                }
                else
                {
                    // Check if service is declared as auto, manual or disabled
                    ushort startupType = Convert.ToUInt16(postgresSVC.GetValue("Start"));
                    // A Start value of 4 is the Windows disabled start type, handled like a
                    // missing service.
                    if (startupType == 4)
                    {
                        databaseFailure();
                    }
                    else
                    {
                        // Non-modal notice shown only while waiting for the service. It is created
                        // up front so both the normal path and the timeout handler can close it.
                        ErrorWindow sgbdWorking = new ErrorWindow(ErrorWindow.Buttons.None, ErrorWindow.Icons.Info, "ET86 : " + myApp.myLanguageSettings.traductions.tableError86, "PlatinumView is starting...", ErrorWindow.PopupKinds.NonModal);

                        try
                        {
                            //If the service is found and not manual, then try to start service
                            using (ServiceController svc = new ServiceController(serviceName))
                            {
                                svc.Refresh();
                                if (svc.Status != ServiceControllerStatus.Running)
                                {
                                    myLogs.addLogEntry("ET86 : " + myApp.myLanguageSettings.traductions.tableError86, EventTypes.error);

                                    PopupWindowsManager.Instance.displayWindow(sgbdWorking);
                                    // This only waits for up to 20 s; no Start is issued here. A
                                    // stopped service that nothing starts will therefore reach the
                                    // timeout branch below.
                                    svc.WaitForStatus(ServiceControllerStatus.Running, new TimeSpan(0, 0, 20));
                                    PopupWindowsManager.Instance.tryClosePopup(sgbdWorking);
                                }
                            }
                        }
                        catch (System.ServiceProcess.TimeoutException)
                        {
                            // Recovery for a service that did not reach Running: stop it, delete a
                            // leftover postmaster.pid from the cluster directory, end stray
                            // postgres processes, then start the service again and wait up to 30
                            // s.
                            PopupWindowsManager.Instance.tryClosePopup(sgbdWorking);
                            myLogs.addLogEntry("ET87 : " + myApp.myLanguageSettings.traductions.tableError87 + "Postgres service failed to start", EventTypes.error);

                            ErrorWindow sgbdProblem = new ErrorWindow(ErrorWindow.Buttons.None, ErrorWindow.Icons.UnableToStart, "ET87 : " + myApp.myLanguageSettings.traductions.tableError87, "PlatinumView encountered an error", ErrorWindow.PopupKinds.NonModal);
                            PopupWindowsManager.Instance.displayWindow(sgbdProblem);


                            try
                            {
                                stopPostgresService();

                                // Example: root C:\App and cluster directory data give
                                // C:\App\pgsql\data\postmaster.pid.
                                string pidFile = myApp.rootDirectory + @"\pgsql\" + myApp.settings.DatabaseClusterDirectory + @"\postmaster.pid";
                                if (File.Exists(pidFile))
                                {
                                    PlatinumTools.deleteFile(pidFile);
                                    myLogs.addLogEntry("PID file deleted!", EventTypes.error);
                                }

                                tryKillPostgresInstances();


                                using (ServiceController svc2 = new ServiceController(myApp.settings.DatabaseServiceName))
                                {
                                    svc2.Start();
                                    svc2.WaitForStatus(ServiceControllerStatus.Running, new TimeSpan(0, 0, 30));
                                    PopupWindowsManager.Instance.tryClosePopup(sgbdProblem);
                                }
                            }
                            catch (Exception ex)
                            {
								myLogs.addLogEntry("PlatinumView failed to load database - " + PlatinumTools.getEntireExceptionMessage(ex), EventTypes.error);
                                PopupWindowsManager.Instance.tryClosePopup(sgbdProblem);
                                // Last resort. When recovery fails and both the backup directory
                                // and the cluster exist, ET88 asks whether to restore. Otherwise
                                // startup continues without a database.
                                string backupPath = myApp.rootDirectory + @"\databaseBackup";
                                string originalDataPath = myApp.rootDirectory + @"\pgsql\" + myApp.settings.DatabaseClusterDirectory;
                                // The current cluster is kept beside the original under a name
                                // ending in _corrupted_ plus Logs.getDay(). An earlier copy with
                                // the same name is deleted before the new one is made.
                                string corruptedDataPath = myApp.rootDirectory + @"\pgsql\" + myApp.settings.DatabaseClusterDirectory + "_corrupted_" + Logs.getDay();

                                if (Directory.Exists(backupPath) && Directory.Exists(originalDataPath))
                                {
                                    myLogs.addLogEntry("ET88 : " + myApp.myLanguageSettings.traductions.tableError88, EventTypes.error);
                                    ErrorWindow restore = new ErrorWindow(ErrorWindow.Buttons.YesNo, ErrorWindow.Icons.Attention, "ET88 : " + myApp.myLanguageSettings.traductions.tableError88, "Database restore", ErrorWindow.PopupKinds.Modal);
                                    restore.ResultAvailable += delegate(Object pop, IntEventArgs result)
                                    {
                                        if (result.myParam == ErrorWindow.Results.Yes)
                                        {
                                            try
                                            {
                                                myLogs.addLogEntry("SGBD Failure : restoring from cluster backup...", EventTypes.error);
                                                stopPostgresService();
                                                using (ServiceController restoreSvc = new ServiceController(myApp.settings.DatabaseServiceName))
                                                {

                                                    restoreSvc.Refresh();
                                                    // The restore proceeds only if the service is
                                                    // actually Stopped. If stopPostgresService returned
                                                    // while the service was still stopping, nothing
                                                    // changes and no further popup follows.
                                                    if (restoreSvc.Status == ServiceControllerStatus.Stopped)
                                                    {
                                                        //We don't clear the cluster, we rename, just in case restore goes wrong
                                                        if (Directory.Exists(corruptedDataPath))
                                                        {
                                                            PlatinumTools.deleteDirectoryRecursively(corruptedDataPath);
                                                        }
                                                        // Copy out, delete, recreate, copy in: the cluster
                                                        // is saved to the corrupted folder before it is
                                                        // deleted, then the directory is rebuilt from
                                                        // databaseBackup.
                                                        DirectoryInfo dataSource = PlatinumTools.createDirectory(corruptedDataPath);
                                                        
                                                        // Current cluster content is saved in the corrupted folder
                                                        DirectoryInfo results = new DirectoryInfo(originalDataPath);
                                                        PlatinumTools.copyDirectoryContent(results, dataSource);

                                                        PlatinumTools.deleteDirectoryRecursively(originalDataPath);
                                                        dataSource = PlatinumTools.createDirectory(originalDataPath);

                                                        // We use the backup cluster if possible
                                                        results = new DirectoryInfo(backupPath);
                                                        PlatinumTools.copyDirectoryContent(results, dataSource);
                                                        
                                                        //Restarting service
                                                        restoreSvc.Start();
                                                        // If the service is not Running after 15 s, the
                                                        // timeout exception falls to the outer catch, which
                                                        // logs it and calls databaseFailure.
                                                        restoreSvc.WaitForStatus(ServiceControllerStatus.Running, new TimeSpan(0, 0, 15));
                                                        try
                                                        {
                                                            myLogs.addLogEntry("SGBD cluster succesfully restored! Restoring from scripts now...", EventTypes.error);
                                                            // Second stage: reload data from script on top of
                                                            // the restored cluster. The connection is closed on
                                                            // both paths. A failure in this stage is ignored,
                                                            // leaving the restored cluster as it is.
                                                            PlatinumDataConnection restoreConnection = DatabaseManager.Instance.getDatabaseConnection(false);
                                                            try
                                                            {
                                                                restoreConnection.restoreDatabaseFromModifiedScript(true, false);
                                                                DatabaseManager.Instance.closeDatabaseConnection(restoreConnection);
                                                            }
                                                            catch (Exception)
                                                            {
                                                                DatabaseManager.Instance.closeDatabaseConnection(restoreConnection);
                                                                throw;
                                                            }
                                                        }
                                                        catch (Exception)
                                                        {
                                                        }
                                                    }
                                                }
                                            }
                                            catch (Exception ex2)
                                            {
                                                myLogs.addLogEntry("Could not restore postgres database : " + PlatinumTools.getEntireExceptionMessage(ex2), EventTypes.error);
                                                databaseFailure();
                                            }
                                        }
                                        else
                                        {
                                                databaseFailure();
                                        }
                                    };

                                    PopupWindowsManager.Instance.displayWindow(restore);
                                }
                                else
                                {
                                    databaseFailure();
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // In case postgres service is not existing
                            myLogs.addLogEntry("ET89 : " + myApp.myLanguageSettings.traductions.tableError89 + " - Could not find postgres service : " + myApp.settings.DatabaseServiceName + " - Starting without database now", EventTypes.error);

                            // Reached for any other exception from the service check, for instance
                            // when the service cannot be queried. Acknowledging the popup clears
                            // the database flag.
                            ErrorWindow noSGBD = new ErrorWindow(ErrorWindow.Buttons.OK, ErrorWindow.Icons.UnableToStart, "ET89 : " + myApp.myLanguageSettings.traductions.tableError89, "PlatinumView encountered an error", ErrorWindow.PopupKinds.Modal);

                            noSGBD.ResultAvailable += delegate(Object win, IntEventArgs result)
                            {
                                myApp.setDatabaseFound(false);
                            };

                            PopupWindowsManager.Instance.displayWindow(noSGBD);//for popup to be the first displayed window one has to call display method in windows loading event                                           
                        }//CATCH
                        finally
                        {
                            //now trying to connect to database : create database if not existing
                            if ((myApp.getDatabaseStatus() == null) || Convert.ToBoolean(myApp.getDatabaseStatus()))
                            {
                                try
                                {
                                    // This runs as soon as the service handling ends, which can be
                                    // before a popup shown above has been answered. It connects
                                    // only when the database status is still unknown (null) or
                                    // true. The flag is set to true only after tryCreateDatabase
                                    // succeeds and a check connection opened with true has been
                                    // closed again.
                                    this.manager = DatabaseManager.Instance;
                                    manager.DatabaseFailedToConnect += databaseConnectionFailure;
                                    if (manager.tryCreateDatabase())
                                    {
                                        PlatinumDataConnection checkConnection = manager.getDatabaseConnection(true);
                                        DatabaseManager.Instance.closeDatabaseConnection(checkConnection);
                                        myApp.setDatabaseFound(true);
                                    }
                                }
                                catch (ShutdownException)
                                {
                                    // ShutdownException is passed on so the outer handler can shut
                                    // the application down. Any other exception here becomes a
                                    // database failure.
                                    throw;
                                }
                                catch (Exception ex)
                                {
                                    myLogs.addLogEntry("Unable to check database is up-to-date - " + PlatinumTools.getEntireExceptionMessage(ex), EventTypes.error);
                                    databaseFailure();
                                }
                            }
                        }
                    }
                }
            }

            #endregion

                // These pages are built after database setup, whatever its outcome.
                myComChainPage = new CommunicationsChain(this);
                myPlayerPage = new Player(this);
                myPlayerPage.KeepAlive = true;
                myMainPage = new Main(this);
                // Subscribed as soon as Main is constructed, so its MainInitialized event leads to
                // mainPageInitialized, the main frame and the collimator window.
                myMainPage.MainInitialized += mainPageInitialized;

                if (Convert.ToBoolean(myApp.settings.MusicAuto))
                {
                    myPlayerPage.playFirstSong();
                }
            }
            catch (ShutdownException)
            {
                // A ShutdownException from the database or page setup ends the application here.
                // The write-filter step above has its own catch, so its errors never reach this
                // handler.
                Application.Current.Shutdown();
            }
        }
    }//CLASSE
  }//NAMESPACE
