/*
 * Page that hosts the backup settings frame and runs a full system backup when the inner page asks
 * for one. backupSystem records revision details and asks for confirmation. It then queues two
 * commands on a PlatinumProcess: the first closes table communications, and the second checks
 * which answer arrived. On answer 19, reported by the socket-failure handler, a background worker
 * downloads files over FTP from the mover and, depending on a setting, from the axis controller.
 * Once the log thread reports it has stopped, the worker copies local files, writes a version
 * report, zips, cleans up and prunes old backup directories. Status text is pushed through the
 * Dispatcher because most of this runs off the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Management;
using System.IO;

namespace PlatinumView
{
    public partial class BackupPage : Page
    {
        /// <summary>
        /// Set once in the constructor; cancel_Click uses it to return to the admin frame.
        /// </summary>
        private Window1 myMainWindow;
        /// <summary>
        /// Shared application object; its settings supply FTP addresses and credentials, and its
        /// systemRevisions is filled here and written to the version report.
        /// </summary>
        private App myApp = (App)(System.Windows.Application.Current);
        private SettingsConnexion myConn = new SettingsConnexion();
        /// <summary>
        /// Collects answers for the two-step backup command; socketConnexionFailed feeds answer 19
        /// into it.
        /// </summary>
        private PlatinumProcess myRestartProcess = new PlatinumProcess(true);
        private Logs myLogs = Logs.Instance;

        /// <summary>
        /// Inner settings page shown in settingsFrame; it raises the backup request and supplies
        /// the user site and the entered backup date fields.
        /// </summary>
        private SettingsBackupPage myBackupPage;

        /// <summary>
        /// Signature used for the one-shot LogsStopped handler built in backupFiles.
        /// </summary>
        private delegate void LogsDelegate(object sender, EventArgs e);
        /// <summary>
        /// Concrete parameterless delegate type used to wrap lambdas passed to
        /// Dispatcher.BeginInvoke.
        /// </summary>
        private delegate void Refresh();

        /// <summary>
        /// Any failure here is only logged, so the steps after the failing one, including
        /// InitializeComponent, are skipped.
        /// </summary>
        public BackupPage(Window1 mainWindow)
        {
            try
            {
                if (mainWindow == null)
                {
                    throw new Exception("The Backup page can't find the main window");
                }
                myMainWindow = mainWindow;

                myBackupPage = new SettingsBackupPage(myMainWindow);

                myBackupPage.SystemBackupAsked += backupSystem;
                myBackupPage.TextBoxClicked += settingsTextBoxClicked;

                // The table service's socket failure event is how answer 19 reaches
                // myRestartProcess after communications are closed.
                TableService.Instance.SocketConnexionFailed += socketConnexionFailed;

                InitializeComponent();
                // Navigation must follow InitializeComponent, because settingsFrame exists only
                // once the markup is loaded.
                settingsFrame.Navigate(myBackupPage);
            }
            catch (Exception e)
            {
                myLogs.addLogEntry("Backup page cannot initialize! - " + PlatinumTools.getEntireExceptionMessage(e), 1);
            }

        }

        /// <summary>
        /// Clears any message left from an earlier backup each time the page is loaded.
        /// </summary>
        private void onPageLoaded(object sender, RoutedEventArgs e)
        {
            statusLabel.Text = "";
        }

        private void cancel_Click(object sender, RoutedEventArgs e)
        {
            myMainWindow.ShowAdminFrame();
        }

        private void settingsTextBoxClicked(object sender, RoutedEventArgs e)
        {
            // The sender must be a TextBox; any other sender throws InvalidCastException.
            TextBox myTextBox = (TextBox)sender;

            TextBoxFillWindow textBoxFillWindow = new TextBoxFillWindow(myTextBox, false, false);
            textBoxFillWindow.ShowDialog();
        }

        public void socketConnexionFailed(object sender, BoolEventArgs e)
        {
            // Records answer 19 as received, which secondCommand takes as the signal to start
            // downloading.
            myRestartProcess.newAnswerReceived(19, true);
        }

        private void backupSystem(object sender, EventArgs e)
        {
            // Queries WMI for the motherboard; if several boards are returned the last one wins,
            // and with none the previous value is kept.
            using (ManagementObjectSearcher baseboardSearcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_BaseBoard"))
            {
                foreach (ManagementObject queryObj in baseboardSearcher.Get())
                {
                    myApp.systemRevisions.motherboardManufacturer = queryObj["Manufacturer"] + " - " + queryObj["Model"] + " - " + queryObj["Name"] + " - " + queryObj["Product"];
                }
            }

            System.DateTime now = System.DateTime.Now;
            // Fields are not zero-padded, so a time of 9 h 5 min is written as "9:5".
            myApp.systemRevisions.consoleBackupDate = now.Hour + ":" + now.Minute + " - " + now.Day + "_" + now.Month + "_" + now.Year;
            myApp.systemRevisions.userSite = myBackupPage.userSiteField.Text;
            // Same layout as the console date, but built from the values typed into the inner
            // page.
            myApp.systemRevisions.realBackupDate = myBackupPage.hours + ":" + myBackupPage.minutes + " - " + myBackupPage.day + "_" + myBackupPage.month + "_" + myBackupPage.year;

            ErrorWindow errorWin = new ErrorWindow(2, 0, "Please check that the console is correctly connected with the table switch before to download backup files. Continue?", "Warning", 5);
            errorWin.ResultAvailable += (win, result) =>
            {
                // Only a result whose myParam is 2 starts the backup; any other result leaves the
                // page untouched.
                if (result.myParam == 2)
                {
                    // The page is disabled for the whole backup; it is re-enabled on answer 12 or
                    // in backupFilesEnded.
                    this.IsEnabled = false;
                    PlatinumProcess.Execute firstCommand = () =>
                    {
                        myRestartProcess.resetPossibleAnswers();
                        // Answers 19 and 12 are the only ones this step accepts.
                        myRestartProcess.addPossibleAnswer(19);
                        myRestartProcess.addPossibleAnswer(12);

                        // The timeout is armed before communications are closed, so the wait
                        // covers the close itself.
                        myRestartProcess.startProcessTimeout(10 * 1000);

                        TableService.Instance.closeCommunications();
                    };
                    PlatinumProcess.Execute secondCommand = () =>
                    {
                        // The timer is reset and the accepted answers cleared before the recorded
                        // answers are read.
                        myRestartProcess.resetProcessTimer();
                        myRestartProcess.resetPossibleAnswers();

                        // Answer 19 starts the file backup on a worker; answer 12 reopens what the
                        // first command closed and re-enables the page, and nothing is backed up.
                        if (myRestartProcess.getAnswer(19))
                        {
                            BackgroundWorkerTimerChecked backupThread = new BackgroundWorkerTimerChecked(5 * 1000, new BackgroundWorkerTimerChecked.DoWorkDelegate(backupFiles), new BackgroundWorkerTimerChecked.WorkEndedDelegate(backupFilesEnded), (o) =>
                            {
                                myLogs.addLogEntry("Unable to start backup thread", 1);
                            });
                            using (backupThread)
                            {
                                backupThread.start();
                            }
                        }
                        else if (myRestartProcess.getAnswer(12))
                        {
                            TableService.Instance.openCommunications();
                            this.IsEnabled = true;
                        }

                        // Runs on either branch, and also when neither answer arrived.
                        myRestartProcess.endOfProcess();
                    };


                    // The queue order matters: the close-and-wait step must run before the step
                    // that reads the answers. The completion callback ignores the cancelled flag.
                    Queue<PlatinumProcess.Execute> queue = new Queue<PlatinumProcess.Execute>();
                    queue.Enqueue(firstCommand);
                    queue.Enqueue(secondCommand);

                    myRestartProcess.executeCompositeCommands(queue, "backupSystem", (cancelled) => { });
                }
            };
            // Everything above runs only from the dialog's ResultAvailable handler; this call just
            // shows the confirmation.
            PopupWindowsManager.Instance.displayWindow(errorWin);
        }

        /// <summary>
        /// Returns backups\Y_M_D_n under the current directory, with the lowest n from 1 that does
        /// not exist yet. For example, if _1 and _2 exist it returns _3. The directory is not
        /// created here.
        /// </summary>
        private static string getBackupDirectory()
        {
            int i = 1;
            string middle = System.DateTime.Now.Year + "_" + System.DateTime.Now.Month + "_" + System.DateTime.Now.Day;
            string backupDirectory = PlatinumTools.getCurrentDirectory() + "\\backups\\" + middle;

            string resultDir = "";

            do
            {
                resultDir = backupDirectory + "_" + i;
                i++;
            } while (Directory.Exists(resultDir));

            return resultDir;
        }

        /// <summary>
        /// Runs when the worker completes; an error is logged and shown on the label. In every case
        /// communications are reopened and the page is re-enabled.
        /// </summary>
        private void backupFilesEnded(RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                myLogs.addLogEntry("Backup failed - " + PlatinumTools.getEntireExceptionMessage(e.Error), 1);
                this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Refresh(() =>
                {
                    statusLabel.Text = e.Error.Message;
                }));
            }

            TableService.Instance.openCommunications();
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Refresh(() =>
            {
                this.IsEnabled = true;
            }));
        }

        /// <summary>
        /// Runs on the worker thread, which is why every label update goes through the Dispatcher.
        /// </summary>
        private void backupFiles(System.ComponentModel.DoWorkEventArgs e)
        {
            // Computed once and shared by every step below and by the LogsStopped closure, so all
            // output lands in the same directory.
            string backupDirectory = getBackupDirectory();
            string m32FirmwareVersion = "";

            string userName = PlatinumTools.getAnonymousLoginTranslation(myApp.settings.FTPmoverLogin);
            string password = PlatinumTools.getAnonymousPasswordTranslation(myApp.settings.FTPmoverPassword);

            try
            {
                // Top-level directory names on the mover that are neither listed nor downloaded.
                HashSet<string> toExclude = new HashSet<string>();
                toExclude.Add("BWEBDIR");
                toExclude.Add("FWDIR");
                toExclude.Add("System Volume Information");

                // A mover failure is only logged, so the axis controller and local steps still
                // run.
                getDistantFiles(myApp.settings.moverIP, Convert.ToUInt16(myApp.settings.FTPmoverPort), userName, password, backupDirectory + "\\Mover", toExclude, Convert.ToBoolean(myApp.settings.FTPmoverPassive), Convert.ToBoolean(myApp.settings.FTPmoverUsesSSL));
            }
            catch (Exception ex)
            {
                myLogs.addLogEntry("Unable to retrieve mover files - " + PlatinumTools.getEntireExceptionMessage(ex), 1);
            }
            finally
            {
                PlatinumTools.closeFTPConnection(myApp.settings.moverIP, Convert.ToUInt16(myApp.settings.FTPmoverPort), userName, password, Convert.ToBoolean(myApp.settings.FTPmoverPassive), Convert.ToBoolean(myApp.settings.FTPmoverUsesSSL));
            }

            // The axis controller files are fetched only when PositiveTiltingClockwise is false.
            if (!Convert.ToBoolean(myApp.settings.PositiveTiltingClockwise)) 
            {
                try
                {
                    try
                    {
                        // The bm32 account is listed only to read the firmware file name into
                        // m32FirmwareVersion; the version stays empty if this fails.
                        FTPDirectory distantRootDir = fillDirectoryContent("bm32", "bm32", myApp.settings.FTPaxisControllerIP, Convert.ToUInt16(myApp.settings.FTPaxisControllerPort), new HashSet<string>(), Convert.ToBoolean(myApp.settings.FTPaxisControllerPassive), Convert.ToBoolean(myApp.settings.FTPaxisControllerUsesSSL));
                        m32FirmwareVersion = PlatinumTools.findFileName("m32", distantRootDir);
                    }
                    finally
                    {
                        PlatinumTools.closeFTPConnection(myApp.settings.FTPaxisControllerIP, Convert.ToUInt16(myApp.settings.FTPaxisControllerPort), "bm32", "bm32", Convert.ToBoolean(myApp.settings.FTPaxisControllerPassive), Convert.ToBoolean(myApp.settings.FTPaxisControllerUsesSSL));
                    }
                    // Each account's connection is closed in its own finally, but they share one
                    // outer catch. A failure in one step therefore skips the remaining axis
                    // controller steps.
                    try 
                    {
                        HashSet<string> toExclude = new HashSet<string>();
                        // Written with '/' because downloadDirectoryFiles compares exclusions
                        // against relative paths built with '/'.
                        toExclude.Add("cnc/PLC");

                        getDistantFiles(myApp.settings.FTPaxisControllerIP, Convert.ToUInt16(myApp.settings.FTPaxisControllerPort), "cm32", "cm32", backupDirectory + "\\PLC\\C", toExclude, Convert.ToBoolean(myApp.settings.FTPaxisControllerPassive), Convert.ToBoolean(myApp.settings.FTPaxisControllerUsesSSL));
                    }
                    finally
                    {
                        PlatinumTools.closeFTPConnection(myApp.settings.FTPaxisControllerIP, Convert.ToUInt16(myApp.settings.FTPaxisControllerPort), "cm32", "cm32", Convert.ToBoolean(myApp.settings.FTPaxisControllerPassive), Convert.ToBoolean(myApp.settings.FTPaxisControllerUsesSSL));
                    }
                    try
                    {
                        // A null exclusion set is replaced by an empty one in getDistantFiles.
                        getDistantFiles(myApp.settings.FTPaxisControllerIP, Convert.ToUInt16(myApp.settings.FTPaxisControllerPort), "sm32", "sm32", backupDirectory + "\\PLC\\S", null, Convert.ToBoolean(myApp.settings.FTPaxisControllerPassive), Convert.ToBoolean(myApp.settings.FTPaxisControllerUsesSSL));
                    }
                    finally
                    {
                        PlatinumTools.closeFTPConnection(myApp.settings.FTPaxisControllerIP, Convert.ToUInt16(myApp.settings.FTPaxisControllerPort), "sm32", "sm32", Convert.ToBoolean(myApp.settings.FTPaxisControllerPassive), Convert.ToBoolean(myApp.settings.FTPaxisControllerUsesSSL));
                    }
                }
                catch (Exception ex)
                {
                    myLogs.addLogEntry("Unable to retrieve M32 files - " + PlatinumTools.getEntireExceptionMessage(ex), 1);
                }
            }

            try
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Refresh(() =>
                {
                    statusLabel.Text = "Copying PlatinumView files...";
                }));

                // Declared first and then assigned, so the lambda can refer to itself and
                // unsubscribe.
                LogsDelegate logsStopped = null;
                // The local copy runs only when LogsStopped fires after stopLogThread below. It
                // restarts the logs itself before zipping.
                logsStopped = (ss, ee) =>
                    {
                        try
                        {
                            string platinumPath = backupDirectory + "\\PlatinumView";

                            PlatinumTools.createDirectory(platinumPath);

                            string current = PlatinumTools.getCurrentDirectory();

                            PlatinumTools.copyFileToIfExists(new FileInfo(current + "\\emergencyWorkstations.xml"), new DirectoryInfo(platinumPath), true);
                            PlatinumTools.copyFileToIfExists(new FileInfo(current + "\\emergencyWorkstations2.xml"), new DirectoryInfo(platinumPath), true);
                            PlatinumTools.copyFileToIfExists(new FileInfo(current + "\\generatorConfiguration.xml"), new DirectoryInfo(platinumPath), true);
                            PlatinumTools.copyFileToIfExists(new FileInfo(current + "\\joysticksCalibration.xml"), new DirectoryInfo(platinumPath), true);
                            PlatinumTools.copyFileToIfExists(new FileInfo(current + "\\lang.xml"), new DirectoryInfo(platinumPath), true);
                            PlatinumTools.copyFileToIfExists(new FileInfo(current + "\\settings.xml"), new DirectoryInfo(platinumPath), true);
                            PlatinumTools.copyFileToIfExists(new FileInfo(current + "\\visuals.xml"), new DirectoryInfo(platinumPath), true);
                            PlatinumTools.copyFileToIfExists(new FileInfo(current + "\\tableAPRimports.xml"), new DirectoryInfo(platinumPath), true);
                            PlatinumTools.copyFileToIfExists(new FileInfo(current + "\\tomosSettings.xml"), new DirectoryInfo(platinumPath), true);

                            // The match is a substring test on the full file path, not just the
                            // file name.
                            foreach (string s in Directory.EnumerateFiles(current)) 
                            {
                                if ((s.Contains("tomosMalformed_")) || (s.Contains("PlatinumAPRDataScript")) || (s.Contains("trace_")) || (s.Contains("geneTrace_") || (s.Contains("joysticksTrace_")) || (s.Contains("protocolsTestResult")) || (s.Contains("perfs_")) || (s.Contains("tableAPRTestResult")) || (s.Contains("PlatinumDataScript")) ))
                                {
                                    PlatinumTools.copyFileTo(new FileInfo(s), new DirectoryInfo(platinumPath), true);
                                }
                            }


                            PlatinumTools.copyDirectoryContentIfExists(new DirectoryInfo(current + "\\PlatinumLogs"), new DirectoryInfo(platinumPath + "\\PlatinumLogs"));
                            PlatinumTools.copyDirectoryContentIfExists(new DirectoryInfo(current + "\\Img"), new DirectoryInfo(platinumPath + "\\Img"));
                            PlatinumTools.copyDirectoryContentIfExists(new DirectoryInfo(current + "\\databaseBackup"), new DirectoryInfo(platinumPath + "\\databaseBackup"));

                            // Filled partly in backupSystem just before this worker started.
                            SoftwareRevisions swVersions = myApp.systemRevisions;

                            string totalVersionning = "USER SITE : " + swVersions.userSite + "\nREAL BACKUP DATE : " + swVersions.realBackupDate + "\nCONSOLE BACKUP DATE : " + swVersions.consoleBackupDate
                                + "\n\n============================TABLE=====================================\n\nPLATINUM VIEW : " + swVersions.PlatinumViewInfos + "\nPLATINUM VIEW DATABASE : " + swVersions.databaseCurrent + " (NEEDED : " + swVersions.databaseNeeded + ")" + "\nMOVER : " + swVersions.tableInfos.moverVersion + "\nAXIS CONTROLLER : " + swVersions.tableInfos.m32Version + "\nM32 FIRMWARE : " + m32FirmwareVersion + "\nKEYBOARD : "
                                + swVersions.tableInfos.SFDkeyboardVersion + "\nI/O BOARD : " + swVersions.tableInfos.interfaceRXVersion + "\nJOYSTICKS BOARD : " + swVersions.joysticksFirmware + "\nCONSOLE MOTHERBOARD : " + swVersions.motherboardManufacturer
                                + "\n\n============================DRIVERS=====================================\n\nFOCAL DRIVER : " + swVersions.tableInfos.driverSIDVersion + "\nTRANS. PANEL DRIVER : " + swVersions.tableInfos.driverPanelVersion + "\nCOMPRESSION DRIVER : " + swVersions.tableInfos.driverCompressorVersion
                                + "\nTUBE DRIVER : " + swVersions.tableInfos.tubeFirmware + " (FIRMWARE), " + swVersions.tableInfos.tubeApplication + " (APP)"
                                + "\nCOLUMN DRIVER : " + swVersions.tableInfos.columnFirmware + " (FIRMWARE), " + swVersions.tableInfos.columnApplication + " (APP)"
                                + "\nFLAT PANEL DRIVER : " + swVersions.tableInfos.flatPanelFirmware + " (FIRMWARE), " + swVersions.tableInfos.flatPanelApplication + " (APP)"
                                + "\nLONG. PANEL DRIVER : " + swVersions.tableInfos.longitudinalPanelFirmware + " (FIRMWARE), " + swVersions.tableInfos.longitudinalPanelApplication + " (APP)"
                                + "\nLIFTER DRIVER : " + swVersions.tableInfos.lifterFirmware + " (FIRMWARE), " + swVersions.tableInfos.lifterApplication + " (APP)"
                                + "\nTILTING DRIVER : " + swVersions.tableInfos.tiltingFirmware + " (FIRMWARE), " + swVersions.tableInfos.tiltingApplication + " (APP)"
                                + "\n\n============================GENERATOR=====================================\n\nSET FACTORY DEFAULT : " + swVersions.geneInfos.SetFactoryDefault
                                + "\nFILAMENT TYPE : " + swVersions.geneInfos.FilamentType + "\nKW MAX : " + swVersions.geneInfos.KiloWattMax + " kW" + "\nKW RATING : " + swVersions.geneInfos.KiloWattRating + "\nKVP MAX : " + swVersions.geneInfos.kVMax + " kV" + "\nMA MAX : " + swVersions.geneInfos.mAMax + " mA" + "\nNUMBER OF TUBES : " + swVersions.geneInfos.NumberOfTube
                                + "\nSOFTWARE REVISION : " + swVersions.geneInfos.SoftwareRevision + "\nDUAL SPEED : " + swVersions.geneInfos.DualSpeed;

                            // The report sits at the backup root, beside the downloaded folders,
                            // so it ends up in the zip.
                            File.WriteAllText(backupDirectory + "\\versionning.txt", totalVersionning);
                        }
                        catch (Exception logError)
                        {
                            myLogs.addLogEntry("Unexpected error when saving PlatinumView files - " + PlatinumTools.getEntireExceptionMessage(logError), 1);
                        }
                        // Removes the same Invoke method group added below, so the handler runs
                        // once. The logs restart whether or not copying succeeded.
                        myLogs.LogsStopped -= logsStopped.Invoke;
                        myLogs.restartLogs();
                        try
                        {
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Refresh(() =>
                            {
                                statusLabel.Text = "Zipping files...";
                            }));
                            // The archive is written inside the directory it zips; its name joins
                            // the user site and the current year, month and day.
                            string zipPath = backupDirectory + "\\backupPlatinum_" + myApp.systemRevisions.userSite + "_" + DateTime.Now.Year + "_" + DateTime.Now.Month + "_" + DateTime.Now.Day + ".zip";

                            PlatinumTools.zipFiles(zipPath, backupDirectory);
                        }
                        catch (Exception zipError)
                        {
                            myLogs.addLogEntry("Unable to zip backup files - " + PlatinumTools.getEntireExceptionMessage(zipError), 1);
                            // Shown on the status label, since this runs inside the LogsStopped
                            // handler rather than the catch below.
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Refresh(() =>
                            {
                                statusLabel.Text = "Unable to zip backup files, please pick them manually";
                            }));
                            // Returning here skips the cleanup, so the downloaded files stay on
                            // disk for manual recovery.
                            return;
                        }

                        try
                        {
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Refresh(() =>
                            {
                                statusLabel.Text = "Cleaning backup directory...";
                            }));
                            HashSet<string> toExclude = new HashSet<string>();
                            // Must match zipPath exactly, so that the recursive delete keeps the
                            // archive and removes everything else.
                            toExclude.Add(backupDirectory + "\\backupPlatinum_" + myApp.systemRevisions.userSite + "_" + DateTime.Now.Year + "_" + DateTime.Now.Month + "_" + DateTime.Now.Day + ".zip");

                            PlatinumTools.deleteDirectoryRecursively(backupDirectory, toExclude);

                            // Pruning keeps the three most recently written directories under
                            // backups, the current one included. Each directory is added in turn;
                            // whenever the list passes three, the one with the oldest
                            // LastWriteTime is deleted. For example, ages of 1, 5, 2, 8 and 3
                            // hours delete 8 and then 5, keeping 1, 2 and 3.
                            string parentDir = PlatinumTools.getCurrentDirectory() + "\\backups\\";
                            string[] dirs = Directory.GetDirectories(parentDir);
                            LinkedList<DirectoryInfo> backupDirs = new LinkedList<DirectoryInfo>();

                            foreach (string dirPath in dirs)
                            {
                                DirectoryInfo dirInfo = new DirectoryInfo(dirPath);

                                backupDirs.AddLast(dirInfo);

                                DirectoryInfo toDelete = null;

                                if (backupDirs.Count() > 3)
                                {
                                    // Starts from the newly added directory; the strict comparison
                                    // means an equally old one does not replace it.
                                    toDelete = dirInfo;
                                    double dif = System.DateTime.Now.Subtract(dirInfo.LastWriteTime).TotalHours;

                                    foreach (DirectoryInfo backupDir in backupDirs)
                                    {
                                        if (System.DateTime.Now.Subtract(backupDir.LastWriteTime).TotalHours > dif)
                                        {
                                            toDelete = backupDir;
                                            dif = System.DateTime.Now.Subtract(backupDir.LastWriteTime).TotalHours;
                                        }
                                    }

                                    PlatinumTools.deleteDirectoryRecursively(toDelete.FullName);
                                }

                                // toDelete is non-null only when a directory was actually deleted
                                // on this pass.
                                if (toDelete != null)
                                {
                                    backupDirs.Remove(toDelete);
                                }
                            }
                        }
                        catch (Exception deleteError)
                        {
                            myLogs.addLogEntry("Unable to delete downloaded files - " + PlatinumTools.getEntireExceptionMessage(deleteError), 1);
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Refresh(() =>
                            {
                                statusLabel.Text = "Files zipped correctly, but couldn't be deleted then. Please proceed manually.";
                            }));
                            // The zip exists at this point; returning keeps the failure message
                            // instead of the success message.
                            return;
                        }

                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Refresh(() =>
                        {
                            statusLabel.Text = "Backup files succesfully zipped in " + backupDirectory;
                        }));
                    };
                // The handler is subscribed before stopLogThread is called, so the stop event
                // cannot be missed.
                myLogs.LogsStopped += logsStopped.Invoke;
                myLogs.stopLogThread();
            }
            catch (Exception copyError)
            {
                myLogs.addLogEntry("Unable to copy PlatinumView backup files - " + PlatinumTools.getEntireExceptionMessage(copyError), 1);
                // Rethrown so that the worker reports it as e.Error, which backupFilesEnded then
                // shows on the label.
                throw new Exception("Unable to copy PlatinumView backup files");
            }             
        }

        /// <summary>
        /// Lists the whole remote tree, then downloads it into destinationDirectory; the same
        /// exclusion set applies to both steps.
        /// </summary>
        private void getDistantFiles(string ftpServerIP, ushort ftpPort, string ftpUserID, string ftpPassword, string destinationDirectory, HashSet<string> directoriesToExclude, bool passive, bool usesSSL)
        {
            if (directoriesToExclude == null)
            {
                directoriesToExclude = new HashSet<string>();
            }
            FTPDirectory rootDir = fillDirectoryContent(ftpUserID, ftpPassword, ftpServerIP, ftpPort, directoriesToExclude, passive, usesSSL);

            downloadDirectoryFiles(rootDir, "", ftpServerIP, ftpPort, ftpUserID, ftpPassword, destinationDirectory, directoriesToExclude, passive, usesSSL);
        }

        /// <summary>
        /// Builds each directory's path relative to the FTP root, joined with '/'. For example, a
        /// root with an empty name gives "", its child "cnc" gives "cnc", and the grandchild gives
        /// "cnc/PLC". An excluded path skips both its files and all of its subdirectories.
        /// </summary>
        private void downloadDirectoryFiles(FTPDirectory dir, string currentDir, string ftpServerIP, ushort ftpPort, string ftpUserID, string ftpPassword, string destinationDirectory, HashSet<string> directoriesToExclude, bool passive, bool usesSSL)
        {
            string currDir = "";

            if (string.IsNullOrEmpty(currentDir))
            {
                if (!string.IsNullOrEmpty(dir.directoryName))
                {
                    currDir = dir.directoryName;
                }
            }
            else
            {
                currDir = currentDir + "/" + dir.directoryName;
            }


            if (!directoriesToExclude.Contains(currDir))
            {

                foreach (string file in dir.fileNames)
                {
                    string fileComplete = file;
                    string localDir = destinationDirectory;

                    if (!string.IsNullOrEmpty(currDir))
                    {
                        fileComplete = currDir + "/" + file;
                        // The local folder mirrors the remote path with '\' separators; it is
                        // created only for directories that hold files.
                        localDir = destinationDirectory + "\\" + currDir.Replace('/', '\\');
                    }

                    PlatinumTools.createDirectory(localDir);

                    download(fileComplete, ftpServerIP, ftpPort, ftpUserID, ftpPassword, localDir, passive, usesSSL);

                }

                foreach (FTPDirectory subDir in dir.subDirectories)
                {
                    downloadDirectoryFiles(subDir, currDir, ftpServerIP, ftpPort, ftpUserID, ftpPassword, destinationDirectory, directoriesToExclude, passive, usesSSL);
                }
            }
        }

        /// <summary>
        /// The parameter order differs from getDistantFiles, with credentials first. Listing starts
        /// at the FTP root "".
        /// </summary>
        private FTPDirectory fillDirectoryContent(string ftpUserID, string ftpPassword, string ftpServerIP, ushort ftpPort, HashSet<string> directoriesToExclude, bool passive, bool usesSSL)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Refresh(() =>
            {
                statusLabel.Text = "Listing files in " + ftpServerIP + ":" + ftpPort;
            }));

            return PlatinumTools.getDirectoryTree(ftpUserID, ftpPassword, ftpServerIP, "", ftpPort, directoriesToExclude, passive, usesSSL, true);
        }

        /// <summary>
        /// Updates the status text, then downloads one file into the given local directory.
        /// </summary>
        private void download(string file, string ftpServerIP, ushort ftpPort, string ftpUserID, string ftpPassword, string destinationDirectory, bool passive, bool usesSSL)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Refresh(() =>
            {
                statusLabel.Text = "Downloading " + file + "...";
            }));

            PlatinumTools.downloadFTPFile(file, ftpServerIP, ftpPort, ftpUserID, ftpPassword, destinationDirectory, passive, usesSSL);
        }
    }
}
