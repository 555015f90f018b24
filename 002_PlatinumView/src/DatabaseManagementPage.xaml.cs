/*
 * Runs the database maintenance page: it shows schema and script versions, colors step indicators
 * from database manager results, and lets the user back up the database cluster or restore the
 * database from script. The constructor subscribes handlers to events on the shared
 * DatabaseManager, and every handler posts its UI change through Dispatcher.BeginInvoke. Backup,
 * restore and script-test actions each run a work method through BackgroundWorkerTimerChecked,
 * then a completion method that writes restoreStatus and re-enables the main window that the
 * action disabled. Backup stops the database service, copies the cluster directory into a
 * databaseBackup folder under the application root, and starts the service again.
 */
namespace PlatinumView {
    using System;
    using System.ComponentModel;
    using System.IO;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Threading;

    // Page in charge to handle the layout for database management

    public partial class DatabaseManagementPage : Page {

        // Fields

        private App myApp = (App)App.Current;    // Reference to the program's manager (App.cs)
        private Window1 myMainWindow;   // Reference to the main windows
        private Logs myLogs = Logs.Instance; // Reference to the logs manager
        /// <summary>
        /// Shared manager whose events feed the version fields and indicator buttons, and which
        /// hands out and closes connections.
        /// </summary>
        private DatabaseManager myDatabaseManager = DatabaseManager.Instance;
        /// <summary>
        /// Both backupDBButton_Click and backupDatabase set this to the same folder under the
        /// application root, so the confirmation closure and the worker agree on what is deleted
        /// and what is filled.
        /// </summary>
        private string backupTargetPath;
        /// <summary>
        /// Cluster folder to copy, built in backupDatabase from the pgsql folder under the root
        /// plus the configured cluster directory name.
        /// </summary>
        private string backupSourcePath;

        // Constructor
        public DatabaseManagementPage(Window1 mainWindow) {
            // Exceptions are logged and not rethrown, so a null main window leaves the page built
            // with no handler subscribed and InitializeComponent not run.
            try {
                if (mainWindow == null) {
                    throw new Exception("The DatabaseManagementPage can't find the main window");
                }
                myMainWindow = mainWindow;
                // The handlers subscribed here do not touch controls directly; each posts its
                // change through the dispatcher.
                myDatabaseManager.CurrentDatabaseVersion += this.currentDatabaseVersion;
                myDatabaseManager.CurrentScriptVersion += this.currentScriptVersion;
                myDatabaseManager.CurrentTestDatabaseVersion += this.currentTestDatabaseVersion;
                myDatabaseManager.DatabaseDropped += this.databaseDropped;
                myDatabaseManager.InitialScriptSuccessfulOnDatabase += this.initialScriptSuccessfulOnDatabase;
                myDatabaseManager.InitialScriptSuccessfulOnTestDatabase += this.initialScriptSuccessfulOnTestDatabase;
                myDatabaseManager.ModifiedScriptRecreationSucceeded += this.modifiedScriptRecreationSucceeded;
                myDatabaseManager.OriginalScriptRecreationSucceeded += this.originalScriptRecreationSucceeded;
                myDatabaseManager.ScriptTestSucceeded += this.scriptTestSucceeded;
                myDatabaseManager.SequenceTestSucceeded += this.sequenceTestSucceeded;
                myDatabaseManager.TestDatabaseDropped += this.testDatabaseDropped;
                myDatabaseManager.UpdateScriptSuccessfulOnDatabase += this.updateScriptSuccessfulOnDatabase;
                myDatabaseManager.UpdateScriptSuccessfulOnTestDatabase += this.updateScriptSuccessfulOnTestDatabase;
                InitializeComponent();
            } catch (Exception e) {
                myLogs.addLogEntry(
                    "DatabaseManagementPage cannot initialize! - " + PlatinumTools.getEntireExceptionMessage(e),
                    EventTypes.error
                );
            }
        }

        // Restore calls

        private void restoreAndRecreateDatabase(DoWorkEventArgs e) {
            // Restores with the first flag true, the "recreate in the case of errors" choice;
            // restoreDatabase passes false and testScriptSanity passes true only as the second
            // flag, so the three workers differ only in these two arguments.
            PlatinumDataConnection myTempConnection = DatabaseManager.Instance.getDatabaseConnection(false);
            try
            {
                 myTempConnection.restoreDatabaseFromModifiedScript(true, false);
                DatabaseManager.Instance.closeDatabaseConnection(myTempConnection);
            }
            catch (Exception)
            {
                // The connection is closed on both paths. The exception is rethrown so the
                // completion method can show it as the error message.
                DatabaseManager.Instance.closeDatabaseConnection(myTempConnection);
                throw;
            }
        }

        /// <summary>
        /// Worker for the plain restore chosen through restoreDBButton; its result goes to
        /// databaseRestored.
        /// </summary>
        private void restoreDatabase(DoWorkEventArgs e) {
            PlatinumDataConnection myTempConnection = DatabaseManager.Instance.getDatabaseConnection(false);
            try
            {
                myTempConnection.restoreDatabaseFromModifiedScript(false, false);
                DatabaseManager.Instance.closeDatabaseConnection(myTempConnection);
            }
            catch (Exception)
            {
                DatabaseManager.Instance.closeDatabaseConnection(myTempConnection);
                throw;
            }
        }

        /// <summary>
        /// Worker for the script sanity check; any exception is rethrown and shown by
        /// scriptTestEnded.
        /// </summary>
        private void testScriptSanity(DoWorkEventArgs e) {
            PlatinumDataConnection myTempConnection = DatabaseManager.Instance.getDatabaseConnection(false);
            try {
                myTempConnection.restoreDatabaseFromModifiedScript(false, true);
                DatabaseManager.Instance.closeDatabaseConnection(myTempConnection);
            } catch (Exception) {
                DatabaseManager.Instance.closeDatabaseConnection(myTempConnection);
                throw;
            }
        }

        /// <summary>
        /// Completion of the sanity test: shows the error message or clears the status, then
        /// re-enables the main window that testScriptButton_Click_1 disabled.
        /// </summary>
        private void scriptTestEnded(RunWorkerCompletedEventArgs e) {
            if (e.Error != null) {
                restoreStatus.Text = e.Error.Message;
            } else {
                restoreStatus.Text = "";
            }
            myMainWindow.IsEnabled = true;
            Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff")+ " | DatabaseManagementPage | View | myMainWindow.IsEnabled = true (scriptTestEnded)");
        }

        /// <summary>
        /// Completion of both restore variants. Only on success does the application reload its
        /// database, and on either path the main window is enabled again.
        /// </summary>
        private void databaseRestored(RunWorkerCompletedEventArgs e) {
            if (e.Error != null) {
                restoreStatus.Text = e.Error.Message;

            } else {
                myApp.reloadDatabase(false, false);
                restoreStatus.Text = "Database successfully restored!";
            }
            myMainWindow.IsEnabled = true;
            Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff")+ " | DatabaseManagementPage | View | myMainWindow.IsEnabled = true (databaseRestored)");
        }

        /// <summary>
        /// Runs the sequence ID test before any backup. If that test or anything after it throws,
        /// the backup is not started and the status reports an unstable state.
        /// </summary>
        private void backupDBButton_Click(object sender, RoutedEventArgs e) {
            Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | DatabaseManagementPage | Control | backupDBButton_Click");
            PlatinumDataConnection myTempConnection = DatabaseManager.Instance.getDatabaseConnection(false);
            try {
                myTempConnection.runAutomaticSequenceIDTest(true);
                // The test connection is closed before the backup starts. The catch below closes
                // it again for the failure path.
                DatabaseManager.Instance.closeDatabaseConnection(myTempConnection);
                backupTargetPath = myApp.rootDirectory + @"\databaseBackup";
                // An existing backup folder needs confirmation: Yes deletes it and then backs up,
                // No only clears the status.
                if (Directory.Exists(backupTargetPath)) {
                    ErrorWindow myWindow = new ErrorWindow(
                        ErrorWindow.Buttons.YesNo,
                        0,
                        "Backup has already been done. Overwrite? ",
                        "Warning",
                        ErrorWindow.PopupKinds.Modal
                    );
                    myWindow.ResultAvailable += delegate(Object win, IntEventArgs result) {
                        if (result.myParam == ErrorWindow.Results.Yes) {
                            PlatinumTools.deleteDirectoryRecursively(backupTargetPath);
                            this.eraseAndBackupCluster();
                        } else {
                            restoreStatus.Text = "";
                        }
                    };
                    PopupWindowsManager.Instance.displayWindow(myWindow);
                } else {
                    this.eraseAndBackupCluster();
                }
            } catch (Exception e2) {
                myLogs.addLogEntry(
                    "Unable to backup database - " + PlatinumTools.getEntireExceptionMessage(e2),
                    EventTypes.error
                );
                DatabaseManager.Instance.closeDatabaseConnection(myTempConnection);
                restoreStatus.Text = "Unable to backup current database : UNSTABLE STATE DETECTED.";
            }
        }

        /// <summary>
        /// Marks all connections with status true for the length of the backup.
        /// backupDatabaseEnded, or the catch here if starting fails, sets them back to false and
        /// re-enables the main window.
        /// </summary>
        private void eraseAndBackupCluster() {
            try {
                DatabaseManager.Instance.setAllConnectionsStatus(true);
                restoreStatus.Text = "Saving database cluster...";
                myMainWindow.IsEnabled = false;
                Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff")+ " | DatabaseManagementPage | View | myMainWindow.IsEnabled = false (eraseAndBackupCluster)");
                using (BackgroundWorkerTimerChecked myBackupWork = new BackgroundWorkerTimerChecked(
                    5000,
                    new BackgroundWorkerTimerChecked.DoWorkDelegate(backupDatabase),
                    new BackgroundWorkerTimerChecked.WorkEndedDelegate(backupDatabaseEnded),
                    (o) => { myLogs.addLogEntry("Unable to start database backup thread", EventTypes.error); }
                )) {
                    // The completion callback is backupDatabaseEnded, and a start failure is only
                    // logged through the last delegate.
                    myBackupWork.start(); // Start backup in a separate thread
                }
            } catch (Exception) {
                restoreStatus.Text = "Cluster backup failed";
                myMainWindow.IsEnabled = true;
                Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff")+ " | DatabaseManagementPage | View | myMainWindow.IsEnabled = true (eraseAndBackupCluster exception)");
                DatabaseManager.Instance.setAllConnectionsStatus(false);
            }
        }

        /// <summary>
        /// Both outcomes reset the connection status and re-enable the window. Only success
        /// refreshes the backup indicator through checkDatabaseBackups.
        /// </summary>
        private void backupDatabaseEnded(RunWorkerCompletedEventArgs e) {
            if (e.Error != null) {
                myLogs.addLogEntry(
                    "Database backup failed : " + PlatinumTools.getEntireExceptionMessage(e.Error),
                    EventTypes.error
                );
                restoreStatus.Text = "Backup failed - " + e.Error.Message;
            } else {
                restoreStatus.Text = "Backup successful";
                myLogs.addLogEntry("Database backup succesfull", EventTypes.information);
                this.checkDatabaseBackups();
            }
            DatabaseManager.Instance.setAllConnectionsStatus(false);
            myMainWindow.IsEnabled = true;
            Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff")+ " | DatabaseManagementPage | View | myMainWindow.IsEnabled = true (backupDatabaseEnded)");
        }

        /// <summary>
        /// Work method for the cluster backup. It stops the service named in settings, copies the
        /// cluster folder into the backup folder, then starts the service again. A missing source
        /// folder throws before the service is touched.
        /// </summary>
        private void backupDatabase(DoWorkEventArgs e) {
            // Recomputed here rather than taken from the click handler, so the worker builds both
            // paths from the current root and settings.
            backupTargetPath = myApp.rootDirectory + @"\databaseBackup";
            backupSourcePath = myApp.rootDirectory + @"\pgsql\" + myApp.settings.DatabaseClusterDirectory;
            if (Directory.Exists(backupSourcePath)) {
                try {
                    using (System.ServiceProcess.ServiceController myService = new System.ServiceProcess.ServiceController(myApp.settings.DatabaseServiceName)) {
                        myService.Refresh();
                        // The service is stopped only when it is neither stopped nor stopping,
                        // because Stop throws on a service that is already stopped. A stop that is
                        // already pending is only waited for.
                        if (myService.Status != System.ServiceProcess.ServiceControllerStatus.Stopped) {
                            if (myService.Status != System.ServiceProcess.ServiceControllerStatus.StopPending) {
                                myService.Stop();
                            }
                            // WaitForStatus throws a timeout exception if the service is not
                            // stopped within 15 seconds, and the catch below turns that into the
                            // "backup manually" error, so nothing is copied.
                            myService.WaitForStatus(System.ServiceProcess.ServiceControllerStatus.Stopped, new TimeSpan(0, 0, 15));
                        }
                    }
                } catch (Exception e2) {
                    myLogs.addLogEntry(
                        "Database backup - Could not stop postgres service : " + PlatinumTools.getEntireExceptionMessage(e2),
                        EventTypes.error
                    );
                    // The original exception is logged above; only this generic message reaches
                    // backupDatabaseEnded.
                    throw new Exception("Could not stop postgres service - Please backup database manually.");
                }
                // This runs only after the service is stopped. If the copy throws, the service is
                // still restarted below before the exception is passed on.
                try {
                    DirectoryInfo targetBackupDir = PlatinumTools.createDirectory(backupTargetPath);
                    DirectoryInfo sourceDbClusterDir = new DirectoryInfo(backupSourcePath);
                    PlatinumTools.copyDirectoryContent(sourceDbClusterDir, targetBackupDir);
                } finally {
                    // The restart waits up to 30 seconds for Running. If it fails, the application
                    // is marked as having no database, and the exception thrown here replaces any
                    // exception from the copy.
                    try {
                        using (System.ServiceProcess.ServiceController myService = new System.ServiceProcess.ServiceController(myApp.settings.DatabaseServiceName)) {
                            myService.Start();
                            myService.WaitForStatus(System.ServiceProcess.ServiceControllerStatus.Running, new TimeSpan(0, 0, 30));
                        }
                    } catch (Exception e2) {
                        myLogs.addLogEntry(
                            "Database backup - Could not restart postgres service : " + PlatinumTools.getEntireExceptionMessage(e2),
                            EventTypes.error
                        );
                        myApp.setDatabaseFound(false);
                        throw new Exception("Could not start postgres service. Application is running without database now.");
                    }
                }
            } else {
                // A missing cluster folder is reported with its full path so the user can check
                // the setting.
                throw new Exception("Database cluster location '" + backupSourcePath + "' could not be found. Backup is impossible - Please check cluster directory or copy manually.");
            }
        }

        /// <summary>
        /// Posted to the dispatcher, so it can be called from the page load handler or from
        /// backupDatabaseEnded. The indicator is green only when databaseBackup holds a base
        /// subfolder.
        /// </summary>
        private void checkDatabaseBackups() {
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Refresh(delegate() {
                String expectedDatabaseFile = myApp.rootDirectory + @"\databaseBackup\base";
                //Put the last backup time in the view
                if(Directory.Exists(expectedDatabaseFile)){
                    backupStatusButton.Background = (SolidColorBrush)Application.Current.FindResource("greenColorDynamic");
                    try {
                        String expectedBackupFile = myApp.rootDirectory + @"\databaseBackup";
                        // The shown date is the UTC last write time of the databaseBackup folder
                        // itself, not of base. Month and day are joined without zero padding.
                        DateTime fileDate = Directory.GetLastWriteTimeUtc(expectedBackupFile);
                        lastBackupLabel.Text = "Last cluster backup detected : ";
                        lastBackupDate.Text = fileDate.Year +"/"+ fileDate.Month  +"/"+ fileDate.Day;
                    } catch (Exception) { }
                }
                //If the backup directory is not present put it red.
                else{
                    // Red means no base subfolder was found, which includes the case of a backup
                    // folder that is present but holds no base subfolder.
                    backupStatusButton.Background = (SolidColorBrush)Application.Current.FindResource("redColor");
                    lastBackupLabel.Text = "No cluster backup detected";
                    lastBackupDate.Text = "";
                }
            }));

        }

        /// <summary>
        /// Resets the seven restore step indicators to white before a new run. scriptSanityButton
        /// and backupStatusButton keep their colors.
        /// </summary>
        private void reinitWayColors() {
            restaureInitTestDBButton.Background = new SolidColorBrush(Colors.White);
            restaureScriptTestDBButton.Background = new SolidColorBrush(Colors.White);
            sequenceTestButton.Background = new SolidColorBrush(Colors.White);
            isolateScriptButton.Background = new SolidColorBrush(Colors.White);
            regenerateScriptButton.Background = new SolidColorBrush(Colors.White);
            restaureInitDBButton.Background = new SolidColorBrush(Colors.White);
            restaureScriptDBButton.Background = new SolidColorBrush(Colors.White);
        }

        /// <summary>
        /// The emulated radio pair decides the action. If neither is checked, only the indicator
        /// reset happens.
        /// </summary>
        private void processButton_Click(object sender, RoutedEventArgs e) {
            Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff")+ " | DatabaseManagementPage | Control | processButton_Click(restoreDBButton.IsChecked="+restoreDBButton.IsChecked+", restoreAndRecreateButton.IsChecked="+restoreAndRecreateButton.IsChecked+")");
            reinitWayColors();
            if (Convert.ToBoolean(restoreDBButton.IsChecked)) {
                ErrorWindow errorWin = new ErrorWindow(
                        ErrorWindow.Buttons.YesNo,
                        0,
                        "Restore database from script? Warning : current configuration will be erased. Before to proceed, please check no other client software is using database.",
                        "Warning",
                        ErrorWindow.PopupKinds.Modal
                );
                // Declining changes nothing. Accepting disables the main window until
                // databaseRestored runs.
                errorWin.ResultAvailable += delegate(Object win, IntEventArgs result) {
                    if (result.myParam == ErrorWindow.Results.Yes) {
                        restoreStatus.Text = "Please wait, restoring database...";
                        myMainWindow.IsEnabled = false;
                        using (BackgroundWorkerTimerChecked myRestoreWork = new BackgroundWorkerTimerChecked(
                            5000,
                            this.restoreDatabase,
                            this.databaseRestored,
                            (o) => { myLogs.addLogEntry("Unable to start database restore thread", EventTypes.error); }
                        )) {
                            myRestoreWork.start();
                        }

                    }
                };
                PopupWindowsManager.Instance.displayWindow(errorWin);
            } else if (Convert.ToBoolean(restoreAndRecreateButton.IsChecked)) {
                // Same flow as above, but the worker is restoreAndRecreateDatabase.
                ErrorWindow errorWin = new ErrorWindow(
                        ErrorWindow.Buttons.YesNo,
                        0,
                        "Restore database from script and recreate in the case of errors? Warning : current configuration will be erased. Before to proceed, please check no other client software is using database.",
                        "Warning",
                        ErrorWindow.PopupKinds.Modal
                );
                errorWin.ResultAvailable += delegate(Object win, IntEventArgs result) {
                    if (result.myParam == ErrorWindow.Results.Yes) {
                        restoreStatus.Text = "Please wait, restoring database...";
                        myMainWindow.IsEnabled = false;
                        using (BackgroundWorkerTimerChecked myRestoreWork = new BackgroundWorkerTimerChecked(
                            5000,
                            this.restoreAndRecreateDatabase,
                            this.databaseRestored,
                            (o) => { myLogs.addLogEntry("Unable to start database restore and recreate thread", EventTypes.error); }
                        )) {
                            myRestoreWork.start();
                        }
                    }
                };
                PopupWindowsManager.Instance.displayWindow(errorWin);
            }
        }

        /// <summary>
        /// Unlike the restore actions, the sanity test starts with no confirmation, and the main
        /// window is disabled at once.
        /// </summary>
        private void testScriptButton_Click_1(object sender, RoutedEventArgs e) {
            Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff")+ " | DatabaseManagementPage | Control | testScriptButton_Click_1");
            restoreStatus.Text = "Please wait, testing script sanity...";
            reinitWayColors();
            myMainWindow.IsEnabled = false;
            using (BackgroundWorkerTimerChecked myRestoreWork = new BackgroundWorkerTimerChecked(
                5000,
                this.testScriptSanity,
                this.scriptTestEnded,
                (o) => { myLogs.addLogEntry("Unable to start script sanity test thread", EventTypes.error); }
            )) {
                myRestoreWork.start();
            }
        }

        // Handle the return button click
        private void backButton_Click(object sender, RoutedEventArgs e) {
            // Returns to the admin frame. Event subscriptions made in the constructor stay on the
            // shared manager.
            myMainWindow.ShowAdminFrame();
        }

        /// <summary>
        /// Posted at Background priority. True paints the button with the greenColorDynamic
        /// resource and false with redColor.
        /// </summary>
        private void setIndicatorColor(Boolean success, Button applyTo) {
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Refresh(delegate() {
                if (success) {
                    applyTo.Background = (SolidColorBrush)Application.Current.FindResource("greenColorDynamic");
                } else {
                    applyTo.Background = (SolidColorBrush)Application.Current.FindResource("redColor");
                }
            }));
        }

        /// <summary>
        /// Each BoolEventArgs handler below maps one manager result to one indicator button through
        /// setIndicatorColor.
        /// </summary>
        private void scriptTestSucceeded(object sender, BoolEventArgs e) {
            this.setIndicatorColor(e.myParam, scriptSanityButton);
        }

        /// <summary>
        /// A reported version turns the database border white and shows the number, for example
        /// "Version : 12" for a value of 12. databaseDropped reverses both.
        /// </summary>
        private void currentDatabaseVersion(object sender, IntEventArgs e) {
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Refresh(delegate() {
                databaseBorder.Background = new SolidColorBrush(Colors.White);
                platinumDBRevisionField.Text = "Version : " + e.myParam;
            }));
        }

        private void originalScriptRecreationSucceeded(object sender, BoolEventArgs e) {
            this.setIndicatorColor(e.myParam, regenerateScriptButton);
        }

        private void modifiedScriptRecreationSucceeded(object sender, BoolEventArgs e) {
            this.setIndicatorColor(e.myParam, isolateScriptButton);
        }

        private void initialScriptSuccessfulOnTestDatabase(object sender, BoolEventArgs e) {
            this.setIndicatorColor(e.myParam, restaureInitTestDBButton);
        }

        private void sequenceTestSucceeded(object sender, BoolEventArgs e) {
            this.setIndicatorColor(e.myParam, sequenceTestButton);
        }

        private void updateScriptSuccessfulOnTestDatabase(object sender, BoolEventArgs e) {
            this.setIndicatorColor(e.myParam, restaureScriptTestDBButton);
        }

        private void updateScriptSuccessfulOnDatabase(object sender, BoolEventArgs e) {
            this.setIndicatorColor(e.myParam, restaureScriptDBButton);
        }

        private void initialScriptSuccessfulOnDatabase(object sender, BoolEventArgs e) {
            this.setIndicatorColor(e.myParam, restaureInitDBButton);
        }

        /// <summary>
        /// A dropped test database resets its border to the purple body color and clears its
        /// version text.
        /// </summary>
        private void testDatabaseDropped(object sender, EventArgs e) {
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Refresh(delegate() {
                testDBBorder.Background = (SolidColorBrush)Application.Current.FindResource("purpleBodyColor");
                testDBRevisionField.Text = "";
            }));
        }

        /// <summary>
        /// The update is queued twice at Background priority. If a version update is posted after
        /// the drop, the queue order is: outer drop, version, inner drop. The inner drop update
        /// then runs last, so the cleared state wins.
        /// </summary>
        private void databaseDropped(object sender, EventArgs e) {
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Refresh(delegate() {
                Dispatcher.BeginInvoke(DispatcherPriority.Background, new Refresh(delegate() {
                    databaseBorder.Background = (SolidColorBrush)Application.Current.FindResource("purpleBodyColor");
                    platinumDBRevisionField.Text = "";
                }));
            }));
        }

        /// <summary>
        /// Same as currentDatabaseVersion, but for the test database border and field.
        /// </summary>
        private void currentTestDatabaseVersion(object sender, IntEventArgs e) {
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Refresh(delegate() {
                testDBBorder.Background = new SolidColorBrush(Colors.White);
                testDBRevisionField.Text = "Version : " + e.myParam;
            }));
        }

        /// <summary>
        /// The script revision is shown as the bare number, with no "Version :" prefix.
        /// </summary>
        private void currentScriptVersion(object sender, IntEventArgs e) {
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Refresh(delegate() {
                scriptRevisionField.Text = ""+e.myParam;
            }));
        }

        /// <summary>
        /// Parameterless delegate type that wraps the anonymous methods passed to
        /// Dispatcher.BeginInvoke, which needs a concrete delegate type.
        /// </summary>
        private delegate void Refresh();

        /// <summary>
        /// Refreshes the backup indicator each time this handler runs.
        /// </summary>
        private void onPageLoaded(object sender, RoutedEventArgs e) {
            this.checkDatabaseBackups();
        }

        #region radio buttons emulation

        /// <summary>
        /// The mouse event is marked handled, and the checked state is set here instead, so the two
        /// toggle buttons act as one radio group. Clicking the one already checked changes nothing,
        /// so a choice can't be cleared.
        /// </summary>
        private void restoreAndRecreateChanged(object sender, MouseButtonEventArgs e) {
            e.Handled = true;
            // Send priority runs the state change ahead of other queued dispatcher work.
            Dispatcher.BeginInvoke(DispatcherPriority.Send, new Refresh(delegate() {
                if (!Convert.ToBoolean(restoreAndRecreateButton.IsChecked)) {
                    restoreAndRecreateButton.IsChecked = true;
                    if (Convert.ToBoolean(restoreDBButton.IsChecked)) {
                        restoreDBButton.IsChecked = false;
                    }
                    processButton.IsEnabled = true;
                    Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | DatabaseManagementPage | View | processButton.IsEnabled = true (restoreAndRecreateChanged)");
                    // Selecting restore-and-recreate shows the extra step markers and links that
                    // restoreChanged hides.
                    e1.Visibility = Visibility.Visible;
                    e2.Visibility = Visibility.Visible;
                    link1_E1.Visibility = Visibility.Visible;
                    link2_E1.Visibility = Visibility.Visible;
                    link3_E1.Visibility = Visibility.Visible;
                    linkE1_E2.Visibility = Visibility.Visible;
                }
            }));

        }

        /// <summary>
        /// Mirror of restoreAndRecreateChanged for the plain restore. Either choice enables
        /// processButton, which then reads these checked states.
        /// </summary>
        private void restoreChanged(object sender, MouseButtonEventArgs e) {
            e.Handled = true;
            Dispatcher.BeginInvoke(DispatcherPriority.Send, new Refresh(delegate() {
                if (!Convert.ToBoolean(restoreDBButton.IsChecked)) {
                    restoreDBButton.IsChecked = true;
                    if (Convert.ToBoolean(restoreAndRecreateButton.IsChecked)) {
                        restoreAndRecreateButton.IsChecked = false;
                    }
                    processButton.IsEnabled = true;
                    Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | DatabaseManagementPage | View | processButton.IsEnabled = true (restoreChanged)");
                    e1.Visibility = Visibility.Hidden;
                    e2.Visibility = Visibility.Hidden;
                    link1_E1.Visibility = Visibility.Hidden;
                    link2_E1.Visibility = Visibility.Hidden;
                    link3_E1.Visibility = Visibility.Hidden;
                    linkE1_E2.Visibility = Visibility.Hidden;
                }
            }));
        }

        #endregion
    }
}
