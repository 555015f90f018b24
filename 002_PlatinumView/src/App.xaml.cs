/*
 * Starts the WPF application and holds the state that the rest of the program reads: settings,
 * visuals, languages, user level and database status. OnStartup enforces a single running instance
 * and applies any installer setting files. It then loads each configuration file, falling back to
 * the copy in filesBackup, obtains the services and sets StartupUri so the main window opens; any
 * failure shows a modal error that shuts the application down. Later changes go through
 * updateSettings, updateVisuals, reloadDatabase and setDatabaseFound, which reload their data and
 * then raise the matching event. perfsUpdate picks the render mode and rebuilds the skin-dependent
 * application resources.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.IO;
using System.Xml;

namespace PlatinumView
{

    /// <summary>
    ///  Point d'entrée de l'application
    /// </summary>
    public partial class App : Application
    {
        // délégués --------------------------------------------
        public delegate void VisualsChangedHandler(object sender, EventArgs e);
        public delegate void SettingsChangedHandler(object sender, EventArgs e);
        public delegate void DatabaseContentChangedHandler(object sender, EventArgs e);
        public delegate void DatabaseFoundHandler(object sender, EventArgs e);
        public delegate void ServiceSubscriptionOKHandler(object sender, EventArgs e);
        /// <summary>
        /// Of these handler types only MainPageInitializedHandler carries data: the Main page
        /// passed to mainPageInitialized, wrapped in ObjectEventArgs. The other handlers receive an
        /// empty EventArgs.
        /// </summary>
        public delegate void MainPageInitializedHandler(object sender, ObjectEventArgs<Main> e);
        /// <summary>
        /// Parameterless delegate that wraps the lambdas posted with Dispatcher.BeginInvoke in
        /// cursorUpdate, diskIsFullMessage and IOOperationFailed. That overload takes a Delegate,
        /// and a bare lambda has no delegate type of its own.
        /// </summary>
        private delegate void Refresh();
        
        // évènements ------------------------------------------
        public event VisualsChangedHandler VisualsChanged;
        /// <summary>
        /// Each event here is raised synchronously, after a null check for the no-subscriber case,
        /// on the thread that called the raising method. Handlers that touch WPF controls must
        /// therefore already be on the UI thread or go through the dispatcher themselves.
        /// </summary>
        public event SettingsChangedHandler SettingsChanged;
        public event DatabaseContentChangedHandler DatabaseContentChanged;
        public event DatabaseFoundHandler DatabaseFound;
        public event ServiceSubscriptionOKHandler ServiceSubscriptionOK;
        public event MainPageInitializedHandler MainPageInitialized;


        // Classes utiles --------------------------------------
        Logs myLogs;

        // Autres ----------------------------------------------
        public string Version = "3.0.4.18";
        public string TomosProtocolRevision = "G";
        /// <summary>
        /// Tri-state database status: null until setDatabaseFound is first called, then true or
        /// false. isDatabaseFound maps null to false, while getDatabaseStatus returns the raw value
        /// so a caller can tell "not known yet" apart from "not found".
        /// </summary>
        bool? databaseFound = null;
        public SoftwareRevisions systemRevisions = new SoftwareRevisions();
        /// <summary>
        /// Starts at the operator level. OnStartup raises it to the technician level when a debug
        /// argument is passed, and loggedAs replaces it with whatever value it receives.
        /// </summary>
        public int currentUserIdentification = PlatinumIDs.UserIdentification.OPERATOR;
        OtherConsoleManager distantConsole;
        /// <summary>
        /// Base folder for every settings, calibration, workstation and script path built in this
        /// class. Each path is this folder followed by a backslash and the file name, for example
        /// the folder plus \settings.xml.
        /// </summary>
        public string rootDirectory = PlatinumTools.getCurrentDirectory();
        public VariousSettings settings;
        public TomosSettings tomosSettings;
        /// <summary>
        /// Holds the settings object that was in use before the latest reload. updateSettings
        /// compares it field by field with settings, and perfsUpdate uses it to decide whether the
        /// skin-dependent resources must be rebuilt.
        /// </summary>
        public VariousSettings oldSettings;
        public VisualSettings visuals;
        public LanguageSettings myLanguageSettings;
        public LanguageSettings englishLanguageSettings;
        
        public bool isProcessingSomething = false;
        public bool MoverSimulatorVerboseMessages = false;
        public bool PlatinumViewSocketVerboseMessages = false;
        public bool WSSocketVerboseMessages = false;
        public bool BELVEVEXSocketVerboseMessages = false;

        /// <summary>
        /// Evènement de démarrage de l'application
        /// </summary>
        /// <param name="e"></param>
        protected override void OnStartup(StartupEventArgs e)
        {
            try
            {
                // The single-instance check is keyed on the assembly name, so copies of the same
                // executable share it. SingleInstanceCallback is registered here; it is what the
                // first instance runs when a later launch hands over its command line.
                bool isFirstInstance = ApplicationInstanceManager.CreateSingleInstance(System.Reflection.Assembly.GetExecutingAssembly().GetName().Name, SingleInstanceCallback);
                if (!isFirstInstance)
                {
                    // The arguments went to the first instance: this one ends here, and opens no
                    // window.
                    this.Shutdown();
                    return;
                }

                // Logs is obtained before anything else so that every later step, including the
                // recovery branches and the outer catch, can write to the log. If this line
                // throws, myLogs stays null and the catch below skips logging.
                myLogs = Logs.Instance;
                myLogs.addLogEntry("PlatinumView is starting... updating setting files.", EventTypes.information);
                // Marker written to each of the six trace files. A new run then starts after three
                // blank lines and a STARTING line, which separates runs when the files are read
                // later.
                String tramage = System.Environment.NewLine + System.Environment.NewLine + System.Environment.NewLine + "STARTING ----------------------------------" + System.Environment.NewLine;
                myLogs.writeGeneratorTrace(tramage);
                myLogs.writeJoysticksTrace(tramage);
                myLogs.writeMulticonsoleTrace(tramage);
                myLogs.writeTrace(tramage);
                myLogs.writeWorkstationTrace(tramage);
                myLogs.writeUITrace(tramage);
                // The disk's SMART attributes are written to the log once per start.
                SmartDataReader smartDataReader = SmartDataReader.Instance;

                //affectation des réglages par défaut issus d'un installeur - s'il y en a un
                updateSettingsFileAfterInstall();

                //on charge les settings
                string backupDirectory = rootDirectory + "\\filesBackup";
                //Settings généraux
                try
                {
                    // The main settings file is read after the installer step above, so any values
                    // that step just wrote are picked up. On any exception, the copy in
                    // filesBackup is used instead.
                    settings = PlatinumTools.getVariousSettings();
                    // Both fields now point to the same object. At startup the Skin and
                    // ShowAnimations comparisons in perfsUpdate are therefore equal, and the
                    // resource build depends only on whether variablePlatinumTextBox is already
                    // defined.
                    oldSettings = settings;
                }
                catch (Exception)
                {
                    myLogs.addLogEntry("Settings file is corrupted, trying to restore from copy file...", EventTypes.error);
                    string settingsSaveFile = backupDirectory + "\\settings.xml";
                    // The backup is parsed first and its result discarded. A corrupt backup
                    // therefore throws here, before it overwrites the main file, and that
                    // exception reaches the outer catch, which stops startup with the ET0 message.
                    SettingsConnexion.getParameters(settingsSaveFile);
                    PlatinumTools.copyFileTo(new FileInfo(settingsSaveFile), rootDirectory + "\\settings.xml", true);
                    // Reading again through the normal path after the copy means settings always
                    // ends up loaded from settings.xml, whichever file it was first parsed from.
                    settings = PlatinumTools.getVariousSettings();
                    oldSettings = settings;
                }

                //Settings Tomo
                try
                {
                    // Tomo settings have no backup to fall back on. A read failure is logged and
                    // rethrown, so the outer catch ends startup.
                    tomosSettings = PlatinumTools.getTomosSettings();
                }
                catch (Exception)
                {
                    myLogs.addLogEntry("Tomos settings file is not valid!", EventTypes.error);
                    throw;
                }

                //Réglages de la couleur du texte
                try
                {
                    visuals = PlatinumTools.getVisualSettings();
                }
                catch (Exception)
                {
                    myLogs.addLogEntry("Visuals file is corrupted, trying to restore from copy file...", EventTypes.error);
                    string visualsSaveFile = backupDirectory + "\\visuals.xml";
                    // Same recovery order as for settings: validate the backup visuals file, copy
                    // it over visuals.xml, then read visuals.xml again.
                    VisualSettingsConnexion.getParameters(visualsSaveFile);
                    PlatinumTools.copyFileTo(new FileInfo(visualsSaveFile), rootDirectory + "\\visuals.xml", true);
                    visuals = PlatinumTools.getVisualSettings();
                }
                //Joystick
                string joysticksCalibrationFile = rootDirectory + "\\joysticksCalibration.xml";
                try
                {
                    Joysticks.getCalibration(joysticksCalibrationFile);
                }
                catch (Exception)
                {
                    myLogs.addLogEntry("Joysticks calibration file is corrupted, trying to restore from copy file...", EventTypes.error);
                    string joysticksSaveFile = backupDirectory + "\\joysticksCalibration.xml";
                    // The backup calibration is read first, so a corrupt backup throws before the
                    // main file is overwritten. The values returned by these getCalibration calls
                    // are not kept in this method.
                    Joysticks.getCalibration(joysticksSaveFile);
                    PlatinumTools.copyFileTo(new FileInfo(joysticksSaveFile), joysticksCalibrationFile, true);
                    Joysticks.getCalibration(joysticksCalibrationFile);
                }

                //On définit la langue
                myLanguageSettings = new LanguageSettings(settings.language);
                // An English LanguageSettings is built alongside the configured language, whatever
                // settings.language holds. Only myLanguageSettings is rebuilt later, when settings
                // change.
                englishLanguageSettings = new LanguageSettings("EN");
                
                //On charge les workstations d'urgence
                string emergencyWorkstationsFile = rootDirectory + "\\emergencyWorkstations2.xml";
                try
                {
                    XmlDocument doc2 = new XmlDocument();
                    // With no resolver, DTDs and external entities referenced by the file are not
                    // fetched when it is loaded.
                    doc2.XmlResolver = null;
                    doc2.Load(emergencyWorkstationsFile);
                    // A load or parse failure of the workstation list jumps to the recovery
                    // branch. The same happens if getEmergencyWorkstations throws on the parsed
                    // document.
                    PlatinumTools.getEmergencyWorkstations(doc2);
                }
                catch (Exception)
                {
                    myLogs.addLogEntry("Emergency workstations file is corrupted, trying to restore from copy file...", EventTypes.error);
                    // Unlike the settings files, a failed workstation restore is only logged. The
                    // inner catch keeps startup going instead of reaching the outer catch.
                    try
                    {
                        string workstationsSaveFile = backupDirectory + "\\emergencyWorkstations2.xml";
                        XmlDocument doc2 = new XmlDocument();
                        doc2.XmlResolver = null;
                        doc2.Load(workstationsSaveFile);
                        PlatinumTools.getEmergencyWorkstations(doc2);
                        // The copy comes only after the backup has been parsed and read, so the
                        // main file is replaced only by a readable backup.
                        PlatinumTools.copyFileTo(new FileInfo(workstationsSaveFile), emergencyWorkstationsFile, true);
                    }
                    catch (Exception)
                    {
                        myLogs.addLogEntry("Emergency workstations - Unable to restore from copy file", EventTypes.error);
                    }
                }

                // On vérifit le script
                string databaseScriptFile = rootDirectory + "\\PlatinumAPRDataScript.sql";
                try
                {
                    XmlDocument doc2 = new XmlDocument();
                    doc2.XmlResolver = null;
                    // The script file is loaded as XML only to check that it parses; the document
                    // is then dropped. A parse failure starts the same restore-from-backup
                    // sequence, and a failure of that restore is only logged.
                    doc2.Load(databaseScriptFile);
                }
                catch (Exception)
                {
                    myLogs.addLogEntry("PlatinumAPRDataScript.sql file is corrupted, trying to restore from copy file...", EventTypes.error);
                    try
                    {
                        string databaseScriptSaveFile = backupDirectory + "\\PlatinumAPRDataScript.sql";
                        XmlDocument doc2 = new XmlDocument();
                        doc2.XmlResolver = null;
                        doc2.Load(databaseScriptSaveFile);
                        PlatinumTools.copyFileTo(new FileInfo(databaseScriptSaveFile), databaseScriptFile, true);
                    }
                    catch (Exception)
                    {
                        myLogs.addLogEntry("Database script - Unable to restore from copy file", EventTypes.error);
                    }
                }

                //Initialisation del'application
                TableService tableService = TableService.Instance;
                // These singletons are fetched in this order after every file above has been
                // loaded, and before ServiceSubscriptionOK is raised and communications are
                // opened. Apart from tableService, the local variables are not read again in this
                // method.
                Joysticks joysticks = Joysticks.Instance;
                CorrespondanceTables correspondanceTable = CorrespondanceTables.Instance;
                DatabaseManager databaseManager = DatabaseManager.Instance;
                GeneratorService generatorService = GeneratorService.Instance;

                // Raised only here, during startup. Only handlers already attached at this point
                // receive it, since OnStartup does not raise it again.
                if (ServiceSubscriptionOK != null)
                {
                    ServiceSubscriptionOK(this, new EventArgs());
                }

                // The handler is attached only after the services exist. An exception thrown
                // earlier in OnStartup goes to the catch at the end of this method, not to this
                // handler.
                DispatcherUnhandledException += new System.Windows.Threading.DispatcherUnhandledExceptionEventHandler(PlatinumDispatcherUnhandledException);

                // Communications open only after the unhandled-exception handler is in place, so
                // exceptions on the UI thread from this point on are logged instead of ending the
                // process.
                tableService.openWorkstationCommunications();

                // Synchronisation des heures
                // BELVEVEX ne reset plus lui-meme son heure apres un reset, il faut donc le synchroniser
                using (BackgroundWorker bg = new BackgroundWorker())
                {
                    // The time synchronisation runs on a BackgroundWorker, so startup carries on
                    // without waiting for the network call.
                    bg.DoWork += new DoWorkEventHandler(duetTimeSynchronisation);
                    // The BELVEVEX address is passed as the worker argument, and the worker skips the
                    // call when it is null.
                    bg.RunWorkerAsync(settings.belvevexIP);
                }

                // Logs raises NotEnoughHDDSpace only while it is being built (above), before this
                // handler exists, so a disk full at startup is reported by the check below.
                myLogs.NotEnoughHDDSpace += new Logs.NotEnoughHDDSpaceHandler(diskIsFullMessage);
                // Makes the desired frame rate the default for every Timeline. WPF accepts one
                // metadata override per type, so this call stays in OnStartup and is not part of
                // perfsUpdate. A changed DesiredFramerate setting therefore takes effect only at
                // the next start.
                System.Windows.Media.Animation.Timeline.DesiredFrameRateProperty.OverrideMetadata(typeof(System.Windows.Media.Animation.Timeline), new FrameworkPropertyMetadata { DefaultValue = Convert.ToInt32(settings.DesiredFramerate) });
                // First pass of render mode and resources. Because oldSettings and settings are
                // the same object here, the dynamic resources are built only if
                // variablePlatinumTextBox is not defined yet.
                perfsUpdate();

                // diskIsFullSynchrone is called directly because this code already runs on the UI
                // thread. diskIsFullMessage, by contrast, has to go through the dispatcher.
                if (myLogs.diskIsFull)
                {
                    diskIsFullSynchrone();
                }

                myLogs.addLogEntry("Showing the UI, now...", EventTypes.information);
                // distantConsole is used later by reloadDatabase, when multiconsole mode is 1, to
                // forward local reloads.
                distantConsole = OtherConsoleManager.Instance;

                foreach (string s in e.Args)
                {
                    // The comparison is exact and case-sensitive. Only an argument spelled debug
                    // switches to the technician level; Debug or -debug leave the operator level
                    // in place.
                    if (s.Equals("debug"))
                    {
                        currentUserIdentification = PlatinumIDs.UserIdentification.TECHNICIAN;
                    }
                }

                // Queued at Background priority, so the cursor change is applied after the
                // dispatcher's pending work.
                cursorUpdate();

                // WPF opens the StartupUri window after OnStartup returns; it is set only here, so
                // Window1 is only opened when every step above has succeeded.
                StartupUri = new Uri("Window1.xaml", UriKind.Relative);
                // base.OnStartup raises the Startup event for any handlers declared on the
                // application.
                base.OnStartup(e);
            }
            catch (Exception ex)
            {
                // myLogs is null when the failure happened while getting the Logs instance. The
                // log entry is then skipped, and only the window reports the error.
                if (myLogs != null)
                {
                    myLogs.addLogEntry("ET0 - Some settings files are corrupted, application cannot start - " + PlatinumTools.getEntireExceptionMessage(ex), EventTypes.error);
                }
                ErrorWindow errwin = new ErrorWindow(ErrorWindow.Buttons.OK, ErrorWindow.Icons.Attention, "ET0 - Some settings files are corrupted, application cannot start - Please contact technical service.", "PlatinumView is unable to run", ErrorWindow.PopupKinds.Modal);
                // The handler ignores which button was pressed: closing the error window always
                // shuts the application down. Because StartupUri was not set, no main window opens
                // in the meantime.
                errwin.ResultAvailable += (win, result) =>
                {
                    Shutdown();
                };
                PopupWindowsManager.Instance.displayWindow(errwin);
            }
        }

        /// <summary>
        /// Correction synchronisation heures : fonctionne en arrière plan pour ne pas alourdir le démarrage du logiciel
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void duetTimeSynchronisation(object sender, DoWorkEventArgs e)
        {
            // e.Argument is the address passed to RunWorkerAsync. The as-cast gives null when that
            // address is null or not a string, and then nothing is sent.
            string duetIP = e.Argument as string;
            if (duetIP != null)
            {
                // Runs on the worker's thread-pool thread, so any delay here never holds up the
                // UI. An exception thrown here is captured by the BackgroundWorker rather than
                // crashing the application.
                PlatinumTools.duetTimeSynchronisation(false, duetIP);
            }            
        }

        /// <summary>
        /// Evènement de désactivation de l'application
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void platinumViewClosing(object sender, System.Windows.ExitEventArgs e)
        {
            // Stop watchers
            DriveDetector.Instance.stopWatchers();
            
            // myLogs is still null when this process was a second instance that shut down before
            // the logs were created. Hence the check before stopping the log thread.
            if (myLogs != null)
            {
                myLogs.stopLogThread();
            }
        }

        /// <summary>
        /// Renvoie la fenêtre principale
        /// </summary>
        /// <returns></returns>
        public Window1 getMainWindow()
        {
            Window1 window1 = null;
            // The type test returns null both before the StartupUri window exists and when
            // MainWindow is some other window, so callers must check the result.
            if (MainWindow is Window1)
            {
                window1 = (Window1)MainWindow;
            }

            return window1;
        }

        public void mainPageInitialized(Main main)
        {
            // Relays the Main page to subscribers inside an ObjectEventArgs. Nothing is raised
            // when no one is subscribed.
            if (MainPageInitialized != null)
            {
                MainPageInitialized(this, new ObjectEventArgs<Main>(main));
            }
        }

        /// <summary>
        /// Met à jour les fichiers de réglages à partir des fichiers générés désormais par les installeurs
        /// </summary>
        private void updateSettingsFileAfterInstall()
        {
            // # Général #
            string installSettingsFile = rootDirectory + "\\install_settings.xml";
            // Each installer file, when present, is read, written to its regular counterpart and
            // then deleted, so its values apply once. Deletion comes last: if reading or writing
            // throws, the file stays for the next start, and the exception reaches OnStartup's
            // catch, which ends startup.
            if (File.Exists(installSettingsFile))
            {
                SettingsConnexion sc = new SettingsConnexion();
                VariousSettings sett = SettingsConnexion.getParameters(installSettingsFile);
                sc.setParameters(sett, rootDirectory + "\\settings.xml", false);
                PlatinumTools.deleteFile(installSettingsFile);
            }

            // # Tomo #
            string installTomosSettingsFile = rootDirectory + "\\install_tomosSettings.xml";
            if (File.Exists(installTomosSettingsFile))
            {
                TomosConnexion sc = new TomosConnexion();
                TomosSettings sett = TomosConnexion.getParameters(installTomosSettingsFile);
                sc.setParameters(sett, rootDirectory + "\\tomosSettings.xml", false);
                PlatinumTools.deleteFile(installTomosSettingsFile);
            }

            // # Visuels #
            string installVisualsFile = rootDirectory + "\\install_visuals.xml";
            if (File.Exists(installVisualsFile))
            {
                VisualSettingsConnexion sc = new VisualSettingsConnexion();
                VisualSettings sett = VisualSettingsConnexion.getParameters(installVisualsFile);
                sc.setParameters(sett, rootDirectory + "\\visuals.xml", false);
                PlatinumTools.deleteFile(installVisualsFile);
            }

            // # Joystick #
            string installJoystickFile = rootDirectory + "\\install_joysticksCalibration.xml";
            if (File.Exists(installJoystickFile))
            {
                Joysticks joys = Joysticks.Instance;
                JoysticksCalibration cal = Joysticks.getCalibration(installJoystickFile);
                // The joystick calibration is applied through the Joysticks instance instead of
                // being written to a path, as the other sections are. The second argument is false
                // here, as it is in every setParameters call above.
                joys.setCalibration(cal, false);
                PlatinumTools.deleteFile(installJoystickFile);
            }
        }

        /// <summary>
        /// Renvoie le lecteur média de la fenêtre principale
        /// </summary>
        /// <returns></returns>
        public System.Windows.Controls.MediaElement getMediaPlayer()
        {
            // getMainWindow is called twice, and both calls return either null or the same
            // Window1. The result is therefore null until the main window exists.
            if (getMainWindow() != null)
            {
                return getMainWindow().mediaElement;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Update workstations list on file and open database connection
        /// </summary>
        /// <param name="distantConsoleEvent"></param>
        public void reloadDatabase(bool distantConsoleEvent, bool workstationChanged)
        {
            // With workstationChanged set, the method rebuilds emergencyWorkstations2.xml from the
            // database and refreshes the ID correspondences. Otherwise it only notifies listeners
            // and, where it applies, the distant console.
            if (workstationChanged)
            {
                string emergencyWorkstationsFile = rootDirectory + "\\emergencyWorkstations2.xml";
                XmlDocument doc2 = new XmlDocument();
                doc2.XmlResolver = null;
                // The file is loaded before a connection is opened, so a missing or unreadable
                // file throws to the caller without touching the database.
                doc2.Load(emergencyWorkstationsFile);
                PlatinumDataConnection dataBase = DatabaseManager.Instance.getDatabaseConnection(false);
                // There is no catch here. A query failure propagates to the caller; the finally
                // only makes sure the connection goes back to the manager. In that case the file
                // is not saved and the event below is not raised.
                try
                {
                    HashSet<WorkstationsImagerPair> workstationsImagerPairSet = dataBase.getWorkstationsImagerPairs(true);
                    // Every table the emergency file needs is queried on this one connection and
                    // merged into the loaded document, which is then written back to the same
                    // path.
                    PlatinumTools.setEmergencyWorkstations(doc2, workstationsImagerPairSet, dataBase.getFocalSpots(), dataBase.getMagnifications(), dataBase.getDoseLevels(), dataBase.getPatientTypes(), dataBase.getBodyParts(), dataBase.getCollimatorFilters(), dataBase.getABS(), dataBase.getScopyModes(), dataBase.getFilmScreens(), dataBase.getPatientPositions(), dataBase.getViewPosition(), dataBase.getLateralities(), dataBase.getCurves(), dataBase.getExposureTechniques(), dataBase.getImagers());
                    PlatinumTools.saveXML(doc2, emergencyWorkstationsFile);
                    // Correspondence IDs are refreshed only after the file has been saved, from
                    // the same connection's workstation list.
                    CorrespondanceTables.Instance.setDatabaseCorrespondanceIDs(dataBase.getWorkstations());
                }
                finally
                {
                    DatabaseManager.Instance.closeDatabaseConnection(dataBase);
                }
            }

            // Listeners
            if (DatabaseContentChanged != null)
            {
                // DatabaseContentChanged fires for both kinds of reload, after any file update, so
                // listeners read the refreshed data.
                DatabaseContentChanged(this, new EventArgs());
            }

            // Update distant console
            if ((settings.multiconsoleMode == 1) && !distantConsoleEvent)
            {
                // Forwarding happens only in multiconsole mode 1 and only for local changes. A
                // reload that itself came from the distant console (distantConsoleEvent true) is
                // not sent back to it.
                distantConsole.reloadDatabase(workstationChanged);
            }
        }

        /// <summary>
        /// Update settings after modifications
        /// </summary>
        public void updateSettings()
        {
            // oldSettings keeps the object that was in use before the reload, so the loop below
            // and perfsUpdate can compare old and new values.
            oldSettings = settings;
            settings = PlatinumTools.getVariousSettings();

            try
            {
                // Reflection walks every public field of VariousSettings and writes one UI trace
                // line per changed field, shaped like "The following setting was changed :
                // Skin=...". Values are boxed, so value types compare by value and reference types
                // by their own Equals.
                foreach (System.Reflection.FieldInfo info in typeof(VariousSettings).GetFields())
                {
                    object mySetting = info.GetValue(settings);
                    object oldSetting = info.GetValue(oldSettings);
                    // A null old value throws here. The empty catch then ends the comparison at
                    // that field without stopping the rest of the update.
                    if (!oldSetting.Equals(mySetting))
                    {
                        Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | App | Control | The following setting was changed : " + info.Name + "=" + info.GetValue(settings));
                    }
                }
            }
            catch (Exception)
            {
            }

            // Only the user's language is rebuilt; englishLanguageSettings keeps the instance
            // built at startup.
            myLanguageSettings = new LanguageSettings(settings.language);

            // Graphic card handling + frame rate
            perfsUpdate();

            // curseur
            cursorUpdate();

            // SettingsChanged is raised last, after language, render mode, resources and cursor
            // have been updated, so listeners see the new state.
            if (SettingsChanged != null)
            {
                SettingsChanged(this, new EventArgs());
            }
        }


        /// <summary>
        /// Update cursor
        /// </summary>
        private void cursorUpdate()
        {
            // Mouse.OverrideCursor belongs to the UI thread, and posting through the dispatcher
            // lets updateSettings be called from any thread. Cursors.None hides the pointer over
            // the whole application when ShowMouseCursor is false.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Refresh(() => {
                if (Convert.ToBoolean(settings.ShowMouseCursor))
                {
                    System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
                }
                else
                {
                    System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.None;
                }
            }));
        }
        
        /// <summary>
        /// Update perfs
        /// </summary>
        private void perfsUpdate()
        {
            // Errors anywhere in the render-mode or resource setup are logged by the catch at the
            // end. Any resources added before the failure remain in place.
            try // Peut planter sur un matériel défectueux
            {
                // Graphic card handling
                int continueWithHardware = System.Windows.Media.RenderCapability.Tier >> 16;
                // ProcessRenderMode applies to the whole process. The SoftwareOnly setting forces
                // software rendering whatever the card reports; without it, software rendering is
                // used only when the tier is 0.
                if (Convert.ToBoolean(settings.SoftwareOnly))
                {
                    System.Windows.Media.RenderOptions.ProcessRenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;
                }
                else
                {
                    if (continueWithHardware == 0)
                    {
                        myLogs.addLogEntry("Graphic card won't be used - returning to software mode", EventTypes.information);
                        System.Windows.Media.RenderOptions.ProcessRenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;
                    }
                    else
                    {
                        myLogs.addLogEntry("Using graphic card (tiers : " + continueWithHardware + ")", EventTypes.information);
                        System.Windows.Media.RenderOptions.ProcessRenderMode = System.Windows.Interop.RenderMode.Default;
                    }
                }

                // Resources are rebuilt when they were never built, or when Skin or ShowAnimations
                // differ between oldSettings and settings; changes to other settings leave them
                // alone. variablePlatinumTextBox serves as the marker that a build has already
                // happened.
                if (!Application.Current.Resources.Contains("variablePlatinumTextBox")
                    || (oldSettings.Skin != settings.Skin)
                    || (oldSettings.ShowAnimations != settings.ShowAnimations))
                {
                    System.Windows.Media.ColorConverter converter = new System.Windows.Media.ColorConverter();
                    // ResourceDictionary.Add throws on a key that already exists, so every key
                    // added below is removed first. Any key added to the build must also be added
                    // to this list. Otherwise the next rebuild throws, the catch logs it, and the
                    // keys after that point stay missing.
                    if (Application.Current.Resources.Contains("variablePlatinumTextBox"))
                    {
                        Application.Current.Resources.Remove("variablePlatinumTextBox");
                        Application.Current.Resources.Remove("variableGlassButton");
                        Application.Current.Resources.Remove("popAnimation");
                        Application.Current.Resources.Remove("groupBoxColor");
                        Application.Current.Resources.Remove("toggleButtonActiveColor");
                        Application.Current.Resources.Remove("buttonActiveColor");
                        Application.Current.Resources.Remove("purpleBodyColorDynamic");
                        Application.Current.Resources.Remove("purpleLightBodyColorDynamic");
                        Application.Current.Resources.Remove("AECBackground");
                        Application.Current.Resources.Remove("purpleStrokeBodyColorDynamic");
                        Application.Current.Resources.Remove("tube");
                        Application.Current.Resources.Remove("sid");
                        Application.Current.Resources.Remove("tilting");
                        Application.Current.Resources.Remove("lifter");
                        Application.Current.Resources.Remove("panelHF");
                        Application.Current.Resources.Remove("panelIO");
                        Application.Current.Resources.Remove("sfd");
                        Application.Current.Resources.Remove("focal");
                        Application.Current.Resources.Remove("collimator");
                        Application.Current.Resources.Remove("noGridState");
                        Application.Current.Resources.Remove("grid110180State");
                        Application.Current.Resources.Remove("grid150180State");
                        Application.Current.Resources.Remove("grid110150State");
                        Application.Current.Resources.Remove("compression");
                        Application.Current.Resources.Remove("cut2_5");
                        Application.Current.Resources.Remove("cut3_5");
                        Application.Current.Resources.Remove("cut4_5");
                        Application.Current.Resources.Remove("cut5_5");
                        Application.Current.Resources.Remove("cut1_4");
                        Application.Current.Resources.Remove("cut2_4");
                        Application.Current.Resources.Remove("cut3_4");
                        Application.Current.Resources.Remove("cut4_4");
                        Application.Current.Resources.Remove("cut1_3");
                        Application.Current.Resources.Remove("cut2_3");
                        Application.Current.Resources.Remove("cut3_3");
                        Application.Current.Resources.Remove("cut1_2");
                        Application.Current.Resources.Remove("cut2_2");
                        Application.Current.Resources.Remove("cut1_1");
                        Application.Current.Resources.Remove("cut0_1");
                        Application.Current.Resources.Remove("cut0_2");
                        Application.Current.Resources.Remove("cut0_3");
                        Application.Current.Resources.Remove("cut0_4");
                        Application.Current.Resources.Remove("cut0_5");
                        Application.Current.Resources.Remove("cutNo");
                        Application.Current.Resources.Remove("cut1_5");
                        Application.Current.Resources.Remove("cassetteEjected");
                        Application.Current.Resources.Remove("detectorEjected");
                        Application.Current.Resources.Remove("noDetector");
                        Application.Current.Resources.Remove("verticalDetector");
                        Application.Current.Resources.Remove("irisImage");
                        Application.Current.Resources.Remove("luminosityImage");
                        Application.Current.Resources.Remove("infoIcon");
                        Application.Current.Resources.Remove("redColor");
                        Application.Current.Resources.Remove("greenColorDynamic");
                        Application.Current.Resources.Remove("grayColorDynamic");
                        Application.Current.Resources.Remove("glassButtonActiveColor");
                        Application.Current.Resources.Remove("APRLink");
                        Application.Current.Resources.Remove("pastilleButtonDynamic");
                        Application.Current.Resources.Remove("glassButtonActiveColorColor");
                        Application.Current.Resources.Remove("purpleBodyColorDynamicColor");
                        Application.Current.Resources.Remove("variableCollimatorInfo");
                        Application.Current.Resources.Remove("variableBidirCrossColor0Color");
                        Application.Current.Resources.Remove("variableBidirCrossColor1Color");
                        Application.Current.Resources.Remove("variableBidirCrossColor2Color");
                        Application.Current.Resources.Remove("AECButtonDynamic");
                        Application.Current.Resources.Remove("microPressedDynamicColor");
                        Application.Current.Resources.Remove("scrollSelectionDynamic");
                        Application.Current.Resources.Remove("tomoLinesDynamic");
                        Application.Current.Resources.Remove("tomoLinesDynamicColor");
                        Application.Current.Resources.Remove("textButtonSelectionDynamic");
                    }

                    // FindResource throws when a key is not defined, and every lookup below runs
                    // before the skin is chosen. The styles and brushes of every skin must
                    // therefore exist, whichever skin is active.
                    Style staticPlatinumTextBox = (Style)Application.Current.FindResource("simplePlatinumTextBox");
                    Style animatedPlatinumTextBox = (Style)Application.Current.FindResource("platinumTextBox");

                    // ShowAnimations chooses between the animated and plain text box styles, and
                    // between sliding and no popup animation.
                    if (Convert.ToBoolean(settings.ShowAnimations))
                    {
                        Application.Current.Resources.Add("variablePlatinumTextBox", animatedPlatinumTextBox);
                        Application.Current.Resources.Add("popAnimation", System.Windows.Controls.Primitives.PopupAnimation.Slide);
                    }
                    else
                    {
                        Application.Current.Resources.Add("variablePlatinumTextBox", staticPlatinumTextBox);
                        Application.Current.Resources.Add("popAnimation", System.Windows.Controls.Primitives.PopupAnimation.None);
                    }

                    Style OrangeAECButtonStyle = (Style)Application.Current.FindResource("OrangeAECButton");
                    Style OrangeCollimatorInfoStyle = (Style)Application.Current.FindResource("OrangeCollimatorInfo");
                    Style OrangeGlassButtonStyle = (Style)Application.Current.FindResource("OrangeGlassButton");
                    Style OrangeTextToggleButtonStyle = (Style)Application.Current.FindResource("OrangeTextToggleButton");
                    Style OrangeTextButtonStyle = (Style)Application.Current.FindResource("OrangeTextButton");
                    Style OrangeSimpleGlassButtonStyle = (Style)Application.Current.FindResource("OrangeSimpleGlassButton");
                    System.Windows.Media.SolidColorBrush orangeGroupBox = (System.Windows.Media.SolidColorBrush)Application.Current.FindResource("orangeGroupBox");
                    System.Windows.Media.SolidColorBrush ZALTERORed = (System.Windows.Media.SolidColorBrush)Application.Current.FindResource("ZALTERORed");
                    System.Windows.Media.SolidColorBrush OrangeGreen = (System.Windows.Media.SolidColorBrush)Application.Current.FindResource("OrangeGreen");
                    System.Windows.Media.SolidColorBrush lightGrayColor = (System.Windows.Media.SolidColorBrush)Application.Current.FindResource("lightGrayColor");
                    System.Windows.Media.SolidColorBrush zalteroOrangeColor = (System.Windows.Media.SolidColorBrush)Application.Current.FindResource("zalteroOrangeColor");
                    System.Windows.Media.SolidColorBrush zalteroPurpleBodyColor = (System.Windows.Media.SolidColorBrush)Application.Current.FindResource("zalteroPurpleBodyColor");
                    System.Windows.Media.SolidColorBrush zalteroPurpleLightBodyColor = (System.Windows.Media.SolidColorBrush)Application.Current.FindResource("zalteroPurpleLightBodyColor");
                    System.Windows.Media.SolidColorBrush zalteroPurpleStrokeBodyColor = (System.Windows.Media.SolidColorBrush)Application.Current.FindResource("zalteroPurpleStrokeBodyColor");
                    System.Windows.Media.SolidColorBrush zalteroBidirCrossColor0 = (System.Windows.Media.SolidColorBrush)Application.Current.FindResource("zalteroBidirCrossColor0");
                    System.Windows.Media.SolidColorBrush zalteroBidirCrossColor1 = (System.Windows.Media.SolidColorBrush)Application.Current.FindResource("zalteroBidirCrossColor1");
                    System.Windows.Media.SolidColorBrush zalteroBidirCrossColor2 = (System.Windows.Media.SolidColorBrush)Application.Current.FindResource("zalteroBidirCrossColor2");
                    // Colors given as #RRGGBB strings convert with full opacity. Brushes built
                    // here are new objects, while those from FindResource are the application's
                    // shared instances.
                    System.Windows.Media.SolidColorBrush orangeGlassButtonActive = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)converter.ConvertFrom("#fff000"));
                    Style OrangePastilleButtonStyle = (Style)Application.Current.FindResource("OrangePastilleButton");
                    System.Windows.Media.SolidColorBrush whiteOrangeGlassColor = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)converter.ConvertFrom("#ffe851"));
                    System.Windows.Media.SolidColorBrush orangeTomoLinesColor = (System.Windows.Media.SolidColorBrush)Application.Current.FindResource("orangeTomoLines");

                    // Resources for the Gold skin. Some of its lookups use the same keys as the
                    // Orange set, such as orangeGroupBox and orangeTomoLines, so the two skins
                    // share those brushes.
                    Style CSHAECButtonStyle = (Style)Application.Current.FindResource("AECButton");
                    Style ZALTEROCollimatorInfoStyle = (Style)Application.Current.FindResource("ZALTEROCollimatorInfo");
                    Style ZALTEROGlassButtonStyle = (Style)Application.Current.FindResource("ZALTEROGlassButton");
                    Style ZALTEROTextToggleButtonStyle = (Style)Application.Current.FindResource("ZALTEROTextToggleButton");
                    Style ZALTEROTextButtonStyle = (Style)Application.Current.FindResource("ZALTEROTextButton");
                    Style ZALTEROSimpleGlassButtonStyle = (Style)Application.Current.FindResource("ZALTEROSimpleGlassButton");
                    System.Windows.Media.SolidColorBrush GroupBoxColor = (System.Windows.Media.SolidColorBrush)Application.Current.FindResource("orangeGroupBox");
                    System.Windows.Media.SolidColorBrush RedColor = (System.Windows.Media.SolidColorBrush)Application.Current.FindResource("ZALTERORed");
                    System.Windows.Media.SolidColorBrush GreenColor = (System.Windows.Media.SolidColorBrush)Application.Current.FindResource("ZALTEROGreen");
                    System.Windows.Media.SolidColorBrush GrayColor = (System.Windows.Media.SolidColorBrush)Application.Current.FindResource("lightGrayColor");
                    System.Windows.Media.SolidColorBrush glassButtonActive = (System.Windows.Media.SolidColorBrush)Application.Current.FindResource("yellowColor");
                    System.Windows.Media.SolidColorBrush ZALTEROPurpleBodyColor = (System.Windows.Media.SolidColorBrush)Application.Current.FindResource("zalteroPurpleBodyColor");
                    System.Windows.Media.SolidColorBrush ZALTEROPurpleLightBodyColor = (System.Windows.Media.SolidColorBrush)Application.Current.FindResource("zalteroPurpleLightBodyColor");
                    System.Windows.Media.SolidColorBrush ZALTEROPurpleStrokeBodyColor = (System.Windows.Media.SolidColorBrush)Application.Current.FindResource("zalteroPurpleStrokeBodyColor");
                    System.Windows.Media.SolidColorBrush ZALTEROBidirCrossColor0 = (System.Windows.Media.SolidColorBrush)Application.Current.FindResource("zalteroBidirCrossColor0");
                    System.Windows.Media.SolidColorBrush ZALTEROBidirCrossColor1 = (System.Windows.Media.SolidColorBrush)Application.Current.FindResource("zalteroBidirCrossColor1");
                    System.Windows.Media.SolidColorBrush ZALTEROBidirCrossColor2 = (System.Windows.Media.SolidColorBrush)Application.Current.FindResource("zalteroBidirCrossColor2");
                    Style ZALTEROPastilleButtonStyle = (Style)Application.Current.FindResource("ZALTEROPastilleButton");
                    System.Windows.Media.SolidColorBrush whiteGlassColor = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)converter.ConvertFrom("#fff000"));
                    System.Windows.Media.SolidColorBrush ZALTEROWhiteGlassColor = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)converter.ConvertFrom("#ffe851"));
                    System.Windows.Media.SolidColorBrush ZALTEROTomoLinesColor = (System.Windows.Media.SolidColorBrush)Application.Current.FindResource("orangeTomoLines");

                    // Resources for the Original skin, plus plain Colors.Red and Colors.Orange
                    // brushes built in code.
                    Style AECButtonStyle = (Style)Application.Current.FindResource("AECButton");
                    Style CollimatorInfoStyle = (Style)Application.Current.FindResource("CollimatorInfo");
                    Style GlassButtonStyle = (Style)Application.Current.FindResource("GlassButton");
                    Style TextToggleButtonStyle = (Style)Application.Current.FindResource("TextToggleButton");
                    Style TextButtonStyle = (Style)Application.Current.FindResource("TextButton");
                    Style SimpleGlassButtonStyle = (Style)Application.Current.FindResource("SimpleGlassButton");
                    System.Windows.Media.SolidColorBrush lightPurpleColor = (System.Windows.Media.SolidColorBrush)Application.Current.FindResource("lightPurpleColor");
                    System.Windows.Media.SolidColorBrush strongRedColor = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Red);
                    System.Windows.Media.SolidColorBrush strongGreenColor = (System.Windows.Media.SolidColorBrush)Application.Current.FindResource("greenColor");
                    System.Windows.Media.SolidColorBrush strongGrayColor = (System.Windows.Media.SolidColorBrush)Application.Current.FindResource("grayColor");
                    System.Windows.Media.SolidColorBrush purpleGlassButtonActive = (System.Windows.Media.SolidColorBrush)Application.Current.FindResource("purpleColor");
                    System.Windows.Media.SolidColorBrush purpleBodyColor = (System.Windows.Media.SolidColorBrush)Application.Current.FindResource("purpleBodyColor");
                    System.Windows.Media.SolidColorBrush strongPurpleBodyColor = (System.Windows.Media.SolidColorBrush)Application.Current.FindResource("purpleBodyColor");
                    System.Windows.Media.SolidColorBrush purpleStrokeBodyColor = (System.Windows.Media.SolidColorBrush)Application.Current.FindResource("purpleStrokeBodyColor");
                    System.Windows.Media.SolidColorBrush bidirCross0Color = (System.Windows.Media.SolidColorBrush)Application.Current.FindResource("bidirCrossColor0");
                    System.Windows.Media.SolidColorBrush bidirCross1Color = (System.Windows.Media.SolidColorBrush)Application.Current.FindResource("bidirCrossColor1");
                    System.Windows.Media.SolidColorBrush bidirCross2Color = (System.Windows.Media.SolidColorBrush)Application.Current.FindResource("bidirCrossColor2");
                    Style PastilleButtonStyle = (Style)Application.Current.FindResource("PastilleButton");
                    System.Windows.Media.SolidColorBrush orangeColor = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Orange);
                    //scrollSelection
                    System.Windows.Media.SolidColorBrush orangeBodyColor = (System.Windows.Media.SolidColorBrush)Application.Current.FindResource("orangeBodyColor");
                    //tomoLines
                    System.Windows.Media.SolidColorBrush whiteColor = (System.Windows.Media.SolidColorBrush)Application.Current.FindResource("lightPurpleColor");


                    // This string is the prefix for the skin's bitmap files. It stays empty for
                    // the Platinium skin, so its images are loaded from the plain names. The
                    // Orange skin reuses the "ZALTERO_" prefix.
                    string platinumViewBitmapsDirectory = "";
                    // Each skin branch adds the same set of keys, and the removal list above
                    // mirrors that set. If Skin matches none of the three, none of these keys is
                    // added and the prefix stays empty. Only the text box, popup animation and
                    // image keys then exist.
                    if (settings.Skin == PlatinumIDs.Skins.Gold)
                    {
                        platinumViewBitmapsDirectory = "ZALTERO_";
                        Application.Current.Resources.Add("AECButtonDynamic", CSHAECButtonStyle);
                        Application.Current.Resources.Add("pastilleButtonDynamic", ZALTEROPastilleButtonStyle);
                        Application.Current.Resources.Add("groupBoxColor", GroupBoxColor);
                        Application.Current.Resources.Add("toggleButtonActiveColor", ZALTEROTextToggleButtonStyle);
                        Application.Current.Resources.Add("buttonActiveColor", ZALTEROTextButtonStyle);
                        Application.Current.Resources.Add("purpleBodyColorDynamic", ZALTEROPurpleBodyColor);
                        Application.Current.Resources.Add("purpleLightBodyColorDynamic", ZALTEROPurpleLightBodyColor);
                        // AECBackground and the keys ending in Color hold Color values rather than
                        // brushes, so any XAML that uses them must expect a Color.
                        Application.Current.Resources.Add("AECBackground", (System.Windows.Media.Color)converter.ConvertFrom("#FFffe9ba"));
                        Application.Current.Resources.Add("purpleStrokeBodyColorDynamic", ZALTEROPurpleStrokeBodyColor);
                        Application.Current.Resources.Add("redColor", RedColor);
                        Application.Current.Resources.Add("greenColorDynamic", GreenColor);
                        Application.Current.Resources.Add("grayColorDynamic", GrayColor);
                        Application.Current.Resources.Add("glassButtonActiveColor", glassButtonActive);
                        Application.Current.Resources.Add("glassButtonActiveColorColor", glassButtonActive.Color);
                        Application.Current.Resources.Add("purpleBodyColorDynamicColor", ZALTEROPurpleBodyColor.Color);
                        Application.Current.Resources.Add("variableCollimatorInfo", ZALTEROCollimatorInfoStyle);
                        Application.Current.Resources.Add("variableBidirCrossColor0Color", ZALTEROBidirCrossColor0.Color);
                        Application.Current.Resources.Add("variableBidirCrossColor1Color", ZALTEROBidirCrossColor1.Color);
                        Application.Current.Resources.Add("variableBidirCrossColor2Color", ZALTEROBidirCrossColor2.Color);
                        Application.Current.Resources.Add("microPressedDynamicColor", whiteGlassColor);
                        Application.Current.Resources.Add("scrollSelectionDynamic", ZALTEROWhiteGlassColor);
                        Application.Current.Resources.Add("tomoLinesDynamic", ZALTEROTomoLinesColor);
                        Application.Current.Resources.Add("tomoLinesDynamicColor", ZALTEROTomoLinesColor.Color);
                        Application.Current.Resources.Add("textButtonSelectionDynamic", new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)converter.ConvertFrom("#ffd200")));
                        // In every skin, the glass button style follows ShowAnimations, picking
                        // the animated or the simple variant.
                        if (Convert.ToBoolean(settings.ShowAnimations))
                        {
                            Application.Current.Resources.Add("variableGlassButton", ZALTEROGlassButtonStyle);
                        }
                        else
                        {
                            Application.Current.Resources.Add("variableGlassButton", ZALTEROSimpleGlassButtonStyle);
                        }
                    }
                    else if (settings.Skin == PlatinumIDs.Skins.Original)
                    {
                        // Original leaves the image prefix empty, so its bitmaps load from the
                        // plain file names.
                        Application.Current.Resources.Add("AECButtonDynamic", AECButtonStyle);
                        Application.Current.Resources.Add("AECBackground", (System.Windows.Media.Color)converter.ConvertFrom("#FFd7ccf0"));
                        Application.Current.Resources.Add("pastilleButtonDynamic", PastilleButtonStyle);
                        Application.Current.Resources.Add("groupBoxColor", lightPurpleColor);
                        Application.Current.Resources.Add("toggleButtonActiveColor", TextToggleButtonStyle);
                        Application.Current.Resources.Add("buttonActiveColor", TextButtonStyle);
                        Application.Current.Resources.Add("purpleBodyColorDynamic", strongPurpleBodyColor);
                        Application.Current.Resources.Add("purpleLightBodyColorDynamic", purpleBodyColor);
                        Application.Current.Resources.Add("purpleStrokeBodyColorDynamic", purpleStrokeBodyColor);
                        Application.Current.Resources.Add("redColor", strongRedColor);
                        Application.Current.Resources.Add("greenColorDynamic", strongGreenColor);
                        Application.Current.Resources.Add("grayColorDynamic", strongGrayColor);
                        Application.Current.Resources.Add("glassButtonActiveColor", purpleGlassButtonActive);
                        Application.Current.Resources.Add("glassButtonActiveColorColor", purpleGlassButtonActive.Color);
                        Application.Current.Resources.Add("purpleBodyColorDynamicColor", strongPurpleBodyColor.Color);
                        Application.Current.Resources.Add("variableCollimatorInfo", CollimatorInfoStyle);
                        Application.Current.Resources.Add("variableBidirCrossColor0Color", bidirCross0Color.Color);
                        Application.Current.Resources.Add("variableBidirCrossColor1Color", bidirCross1Color.Color);
                        Application.Current.Resources.Add("variableBidirCrossColor2Color", bidirCross2Color.Color);
                        Application.Current.Resources.Add("microPressedDynamicColor", orangeColor);
                        Application.Current.Resources.Add("scrollSelectionDynamic", orangeBodyColor);
                        Application.Current.Resources.Add("tomoLinesDynamic", whiteColor);
                        Application.Current.Resources.Add("tomoLinesDynamicColor", whiteColor.Color);
                        Application.Current.Resources.Add("textButtonSelectionDynamic", new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Orange));
                        if (Convert.ToBoolean(settings.ShowAnimations))
                        {
                            Application.Current.Resources.Add("variableGlassButton", GlassButtonStyle);
                        }
                        else
                        {
                            Application.Current.Resources.Add("variableGlassButton", SimpleGlassButtonStyle);
                        }
                    }
                    else if (settings.Skin == PlatinumIDs.Skins.Orange)
                    {
                        platinumViewBitmapsDirectory = "ZALTERO_";
                        Application.Current.Resources.Add("pastilleButtonDynamic", OrangePastilleButtonStyle);
                        Application.Current.Resources.Add("AECButtonDynamic", OrangeAECButtonStyle);
                        Application.Current.Resources.Add("groupBoxColor", orangeGroupBox);
                        Application.Current.Resources.Add("toggleButtonActiveColor", OrangeTextToggleButtonStyle);
                        Application.Current.Resources.Add("buttonActiveColor", OrangeTextButtonStyle);
                        Application.Current.Resources.Add("purpleBodyColorDynamic", zalteroPurpleBodyColor);
                        Application.Current.Resources.Add("purpleLightBodyColorDynamic", zalteroPurpleLightBodyColor);
                        Application.Current.Resources.Add("AECBackground", (System.Windows.Media.Color)converter.ConvertFrom("#FFffdea5"));
                        Application.Current.Resources.Add("purpleStrokeBodyColorDynamic", zalteroPurpleStrokeBodyColor);
                        Application.Current.Resources.Add("redColor", ZALTERORed);
                        Application.Current.Resources.Add("greenColorDynamic", OrangeGreen);
                        Application.Current.Resources.Add("grayColorDynamic", lightGrayColor);
                        Application.Current.Resources.Add("glassButtonActiveColor", zalteroOrangeColor);
                        Application.Current.Resources.Add("glassButtonActiveColorColor", zalteroOrangeColor.Color);
                        Application.Current.Resources.Add("purpleBodyColorDynamicColor", zalteroPurpleBodyColor.Color);
                        Application.Current.Resources.Add("variableCollimatorInfo", OrangeCollimatorInfoStyle);
                        Application.Current.Resources.Add("variableBidirCrossColor0Color", zalteroBidirCrossColor0.Color);
                        Application.Current.Resources.Add("variableBidirCrossColor1Color", zalteroBidirCrossColor1.Color);
                        Application.Current.Resources.Add("variableBidirCrossColor2Color", zalteroBidirCrossColor2.Color);
                        Application.Current.Resources.Add("microPressedDynamicColor", orangeGlassButtonActive);
                        Application.Current.Resources.Add("scrollSelectionDynamic", whiteOrangeGlassColor);
                        Application.Current.Resources.Add("tomoLinesDynamic", orangeTomoLinesColor);
                        Application.Current.Resources.Add("tomoLinesDynamicColor", orangeTomoLinesColor.Color);
                        Application.Current.Resources.Add("textButtonSelectionDynamic", new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)converter.ConvertFrom("#ffd200")));
                        if (Convert.ToBoolean(settings.ShowAnimations))
                        {
                            Application.Current.Resources.Add("variableGlassButton", OrangeGlassButtonStyle);
                        }
                        else
                        {
                            Application.Current.Resources.Add("variableGlassButton", OrangeSimpleGlassButtonStyle);
                        }
                    }
                    
                    Application.Current.Resources.Add("tube", new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Images/" + platinumViewBitmapsDirectory + "tubeAngle.png")));
                    Application.Current.Resources.Add("sid", new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Images/" + platinumViewBitmapsDirectory + "sid.png")));
                    Application.Current.Resources.Add("tilting", new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Images/" + platinumViewBitmapsDirectory + "tableRotation.png")));
                    Application.Current.Resources.Add("lifter", new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Images/" + platinumViewBitmapsDirectory + "tableHeight.png")));
                    Application.Current.Resources.Add("panelHF", new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Images/" + platinumViewBitmapsDirectory + "panelHF.png")));
                    Application.Current.Resources.Add("panelIO", new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Images/" + platinumViewBitmapsDirectory + "panelIO.png")));
                    Application.Current.Resources.Add("sfd", new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Images/" + platinumViewBitmapsDirectory + "sfd.png")));
                    Application.Current.Resources.Add("focal", new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Images/" + platinumViewBitmapsDirectory + "focale.png")));
                    Application.Current.Resources.Add("collimator", new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Images/" + platinumViewBitmapsDirectory + "colimateur.png")));
                    Application.Current.Resources.Add("noGridState", new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Images/" + platinumViewBitmapsDirectory + "noGrid.png")));
                    Application.Current.Resources.Add("grid110180State", new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Images/" + platinumViewBitmapsDirectory + "grid110180.png")));
                    Application.Current.Resources.Add("grid150180State", new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Images/" + platinumViewBitmapsDirectory + "grid150180.png")));
                    Application.Current.Resources.Add("grid110150State", new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Images/" + platinumViewBitmapsDirectory + "grid110150.png")));
                    Application.Current.Resources.Add("compression", new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Images/" + platinumViewBitmapsDirectory + "compressionForce.png")));
                    Application.Current.Resources.Add("cut2_5", new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Images/" + platinumViewBitmapsDirectory + "cut2_5.png")));
                    Application.Current.Resources.Add("cut3_5", new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Images/" + platinumViewBitmapsDirectory + "cut3_5.png")));
                    Application.Current.Resources.Add("cut4_5", new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Images/" + platinumViewBitmapsDirectory + "cut4_5.png")));
                    Application.Current.Resources.Add("cut5_5", new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Images/" + platinumViewBitmapsDirectory + "cut5_5.png")));
                    Application.Current.Resources.Add("cut1_4", new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Images/" + platinumViewBitmapsDirectory + "cut1_4.png")));
                    Application.Current.Resources.Add("cut2_4", new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Images/" + platinumViewBitmapsDirectory + "cut2_4.png")));
                    Application.Current.Resources.Add("cut3_4", new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Images/" + platinumViewBitmapsDirectory + "cut3_4.png")));
                    Application.Current.Resources.Add("cut4_4", new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Images/" + platinumViewBitmapsDirectory + "cut4_4.png")));
                    Application.Current.Resources.Add("cut1_3", new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Images/" + platinumViewBitmapsDirectory + "cut1_3.png")));
                    Application.Current.Resources.Add("cut2_3", new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Images/" + platinumViewBitmapsDirectory + "cut2_3.png")));
                    Application.Current.Resources.Add("cut3_3", new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Images/" + platinumViewBitmapsDirectory + "cut3_3.png")));
                    Application.Current.Resources.Add("cut1_2", new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Images/" + platinumViewBitmapsDirectory + "cut1_2.png")));
                    Application.Current.Resources.Add("cut2_2", new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Images/" + platinumViewBitmapsDirectory + "cut2_2.png")));
                    Application.Current.Resources.Add("cut1_1", new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Images/" + platinumViewBitmapsDirectory + "cut1_1.png")));
                    Application.Current.Resources.Add("cut0_1", new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Images/" + platinumViewBitmapsDirectory + "cut0_1.png")));
                    Application.Current.Resources.Add("cut0_2", new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Images/" + platinumViewBitmapsDirectory + "cut0_2.png")));
                    Application.Current.Resources.Add("cut0_3", new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Images/" + platinumViewBitmapsDirectory + "cut0_3.png")));
                    Application.Current.Resources.Add("cut0_4", new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Images/" + platinumViewBitmapsDirectory + "cut0_4.png")));
                    Application.Current.Resources.Add("cut0_5", new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Images/" + platinumViewBitmapsDirectory + "cut0_5.png")));
                    Application.Current.Resources.Add("cutNo", new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Images/" + platinumViewBitmapsDirectory + "cutNo.png")));
                    Application.Current.Resources.Add("cut1_5", new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Images/" + platinumViewBitmapsDirectory + "cut1_5.png")));
                    Application.Current.Resources.Add("cassetteEjected", new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Images/" + platinumViewBitmapsDirectory + "cassetteEjected.png")));
                    Application.Current.Resources.Add("detectorEjected", new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Images/" + platinumViewBitmapsDirectory + "detectorEjected.png")));
                    Application.Current.Resources.Add("noDetector", new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Images/" + platinumViewBitmapsDirectory + "noDetector.png")));
                    Application.Current.Resources.Add("verticalDetector", new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Images/" + platinumViewBitmapsDirectory + "detectorIconVertical.png")));
                    Application.Current.Resources.Add("irisImage", new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Images/" + platinumViewBitmapsDirectory + "irisImage.png")));
                    Application.Current.Resources.Add("luminosityImage", new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Images/" + platinumViewBitmapsDirectory + "luminosity.png")));
                    Application.Current.Resources.Add("infoIcon", new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Images/" + platinumViewBitmapsDirectory + "info.png")));
                    Application.Current.Resources.Add("APRLink", new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Images/" + platinumViewBitmapsDirectory + "APRLink.png")));

                }
            }
            catch (Exception e)
            {
                // variablePlatinumTextBox is added near the start of the build. A failure after
                // that point is therefore not retried on later calls unless Skin or ShowAnimations
                // changes.
                myLogs.addLogEntry("Error processing dynamic resources! - " + PlatinumTools.getEntireExceptionMessage(e), EventTypes.error);
            }
        }

        /// <summary>
        /// Met à jour l'état de la BDD
        /// </summary>
        /// <param name="found"></param>
        public void setDatabaseFound(bool found)
        {
            // Short form: raises DatabaseFound only when the state changes or is set for the first
            // time, never forcing and never suppressing the event.
            setDatabaseFound(found, false, false);
        }

        /// <summary>
        /// Met à jour l'état de la BDD
        /// </summary>
        public void setDatabaseFound(bool found, bool forceEventEvenIfNoChanges, bool noEvent)
        {
            // The event fires when the value differs, on the first call while the field is still
            // null, or when forced. noEvent still stores the value but raises nothing. Trace: null
            // then false stores false and raises; false again does nothing; false with the force
            // flag raises again.
            if ((databaseFound != found) || (!databaseFound.HasValue) || forceEventEvenIfNoChanges)
            {
                databaseFound = found;
                if (DatabaseFound != null && !noEvent)
                {
                    DatabaseFound(this, new EventArgs());
                }
            }
        }

        public bool isDatabaseFound()
        {
            // null, meaning the status was never set, counts as not found.
            return (databaseFound != null) && Convert.ToBoolean(databaseFound);
        }

        /// <summary>
        /// Renvoi l'état de la connexion à la BDD
        /// </summary>
        /// <returns></returns>
        public bool? getDatabaseStatus()
        {
            return databaseFound;
        }

        /// <summary>
        /// Update visuals after modifications
        /// </summary>
        public void updateVisuals()
        {
            // Unlike updateSettings, the previous visuals are not kept in a field. The freshly
            // read file is compared with the current visuals and then replaces them.
            VisualSettings newVisuals = PlatinumTools.getVisualSettings();

            try
            {
                foreach (System.Reflection.FieldInfo info in typeof(VisualSettings).GetFields())
                {
                    object newSetting = info.GetValue(newVisuals);
                    object oldSetting = info.GetValue(visuals);
                    // A null current value throws here, and the empty catch stops the logging at
                    // that field. The assignment below still happens.
                    if (!oldSetting.Equals(newSetting))
                    {
                        Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | App | Control | The following visual setting was changed : " + info.Name + "=" + info.GetValue(newVisuals));
                    }
                }
            }
            catch (Exception)
            {
            }

            visuals = newVisuals;

            // VisualsChanged fires after the new visuals are in place, so handlers read the new
            // values.
            if (VisualsChanged != null)
            {
                VisualsChanged(this, new EventArgs());
            }
        }

        /// <summary>
        /// Gestion des exceptions non gérées
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PlatinumDispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            // Marking the exception handled keeps the application running after any exception that
            // escapes a UI-thread handler. Exceptions on other threads do not come through this
            // event. The only record of the failure is the log entry, with message, stack trace,
            // target site and source.
            e.Handled = true;
            string exception = PlatinumTools.getEntireExceptionMessage(e.Exception) + " - Stack trace : " + e.Exception.StackTrace + " - Target site : " + e.Exception.TargetSite + " - Source : " + e.Exception.Source;
            myLogs.addLogEntry(exception, EventTypes.error);
        }

        private void diskIsFullMessage(object sender, EventArgs e)
        {
            // The disk-full event can be raised off the UI thread, so the error window is created
            // through the dispatcher at Normal priority.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Refresh(() => {
                diskIsFullSynchrone();
            }));
        }

        private void diskIsFullSynchrone()
        {
            ErrorWindow errwin;
            // If the language files are not loaded yet, or the DiskFull translation is missing, a
            // fixed English text is shown instead.
            if ((myLanguageSettings != null) && (myLanguageSettings.traductions.DiskFull != null))
            {
                errwin = new ErrorWindow(ErrorWindow.Buttons.OK, ErrorWindow.Icons.Attention, "ET114 : " + myLanguageSettings.traductions.DiskFull, myLanguageSettings.traductions.UnableToRun, ErrorWindow.PopupKinds.Modal);
            }
            else
            {
                errwin = new ErrorWindow(ErrorWindow.Buttons.OK, ErrorWindow.Icons.Attention, "Hard disk drive is nearly full - Application won't run because more space is needed. Please contact technical service.", "PlatinumView is unable to run", ErrorWindow.PopupKinds.Modal);
            }
            // Closing this window by any button shuts the application down, so a nearly full disk
            // always ends the run once the message is acknowledged.
            errwin.ResultAvailable += (win, result) =>
            {
                Current.Shutdown();
            };
            PopupWindowsManager.Instance.displayWindow(errwin);
        }

        /// <summary>
        /// Displays a message when changes cannot be writen on CF
        /// </summary>
        /// <param name="e"></param>
        public void IOOperationFailed(System.Exception e)
        {
            // Can be called from any thread; both the log entry and the window are made on the UI
            // thread. Unlike the disk-full case, dismissing this window does not shut the
            // application down.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Refresh(() => {
                if (myLogs != null)
                {
                    myLogs.addLogEntry("Unable to complete IO operation - " + PlatinumTools.getEntireExceptionMessage(e), EventTypes.error);
                }
                ErrorWindow errwin;
                if ((myLanguageSettings != null) && (myLanguageSettings.traductions.IOError != null))
                {
                    errwin = new ErrorWindow(ErrorWindow.Buttons.OK, ErrorWindow.Icons.Attention, "ET113 : " + myLanguageSettings.traductions.IOError, myLanguageSettings.traductions.UnableToRun, ErrorWindow.PopupKinds.Modal);
                }
                else
                {
                    errwin = new ErrorWindow(ErrorWindow.Buttons.OK, ErrorWindow.Icons.Attention, "Write operation failed. Please contact technical service so he can check compact flash health.", "I/O operation failure", ErrorWindow.PopupKinds.Modal);
                }
                PopupWindowsManager.Instance.displayWindow(errwin);
            }));
        }

        public void loggedAs(int person)
        {
            // The user level is stored before TableService is told, so code that reads
            // currentUserIdentification during TableService.loggedAs already sees the new value.
            currentUserIdentification = person;
            TableService.Instance.loggedAs();
        }

        protected override void OnActivated(EventArgs e)
        {
            // Each activation hands the process's own command line to Window1, but only once the
            // main window exists; earlier activations are ignored.
            base.OnActivated(e);

            Window1 window = this.MainWindow as Window1;
            if (window == null)
            {
                return;
            }

            Window1.ApendArgs(Environment.GetCommandLineArgs());
        }

        private void SingleInstanceCallback(object sender, InstanceCallbackEventArgs args)
        {
            // Nothing is done when the call brings no argument object or the application has no
            // dispatcher.
            if (args == null || this.Dispatcher == null)
            {
                return;
            }

            // Bring window to foreground
            Action<bool> a = delegate (bool x)
            {
                Window1 window = this.MainWindow as Window1;
                if (window == null)
                {
                    return;
                }

                // The later instance's arguments are appended the same way as in OnActivated, then
                // the window's Activate overload is called with the flag passed in below.
                Window1.ApendArgs(args.CommandLineArgs);
                window.Activate(x);
            };

            // Dispatcher.Invoke blocks the callback's thread until the delegate has run on the UI
            // thread, passing true as its bool argument.
            this.Dispatcher.Invoke(a, true);
        }
    }
}
