/*
 * Builds the generator service singleton and exposes its generator configuration objects. The
 * constructor hooks application events, reads a DAP flag from an XML file next to the program,
 * creates the configuration collections, arms a watchdog and serial-port handlers, and starts two
 * background refresh workers. Links to the log, table and remote-console services are made later,
 * in the ServiceSubscriptionOK handler. The getters hand out the instances built in the
 * constructor, while getBaseIds assembles a fresh six-entry configuration. Field initializers run
 * before the constructor body, so myApp and the timers already exist when it starts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using PlatinumView;
using System.Timers;
using System.Windows;
using System.Xml;
using System.Windows.Threading;
namespace PlatinumView{
    /// <summary>
    /// Singleton Manage the serial connection with the Generator and call the concerned functions from the other services
    /// </summary>
    public partial class GeneratorService : IDisposable{
        #region PrivateMembersDeclaration
        /// <summary>
        /// Five space-separated tokens, kept exactly as written.
        /// </summary>
        private String myRefreshKind = "ST RR RF RS FLO?";
        private Boolean hasToRefreshFluoro = true;
        #endregion

        #region PublicMembersDeclaration
        /* Singleton implementation */
        private GeneratorService() {
            // myApp is set by its field initializer before this body runs; if Application.Current
            // is not an App the cast throws, and if it is null this line throws.
            myApp.SettingsChanged += widgetsDependance_Settings;
            myApp.ServiceSubscriptionOK += widgetsDependance_InitInstanciations;
            String currentDir = PlatinumTools.getCurrentDirectory();
            // Replaces the timer created by the field initializer; AutoReset false makes DAPQuery
            // fire once, 1000 ms after each Start.
            myDAPQueryTimer = new PlatinumTimer();
            myDAPQueryTimer.AutoReset = false;
            myDAPQueryTimer.Interval = 1000;
            myDAPQueryTimer.Elapsed += DAPQuery;
            // Any failure here, such as a missing file or bad XML, is swallowed, so
            // hmiWaitsForDAPData keeps the value it already had.
            try {
                String generatorConfigurationFile = currentDir + @"\generatorConfiguration.xml";
                XmlDocument tryGeneConfigurationFile = new XmlDocument();
                tryGeneConfigurationFile.Load(generatorConfigurationFile);
                Boolean? DAPIsEnabled = PlatinumTools.getXMLBoolParameter("isDAPEnabled", tryGeneConfigurationFile);
                // A null result (parameter absent) is boxed as null, and Convert.ToBoolean(null)
                // returns false, so DAP waiting is off.
                hmiWaitsForDAPData = Convert.ToBoolean(DAPIsEnabled);
            } catch (Exception ) {
                //Use default values
            }
            myWorkstations = new GeneWorkstations();
            myFluoroscopyModes = new FluoroModes();
            myExposureTechniques = new ExposureTechniques();
            myFilmScreens = new FilmScreens();
            myFluoroscopyABS = new FluoroABS();
            myFluoroscopyABSCurve = new FluoroCurve();
            myFluoroscopyDoseLevel = new FluoroDose();
            myFluoroscopyToRADCurve = new FluoroCurve();
            myFocalSpots = new FocalSpots();
            myMagnifications = new Magnifications();
            myGeneratorConfiguration = new GeneratorWorkstationsConfiguration(myWorkstations);

            /* Pour la communication */
            watchdogTimer.AutoReset = false; watchdogTimer.Interval = 10000;
            watchdogTimer.Elapsed += communicationLost;

            // Received serial data goes to InterpretationBis, bad frames to invalidDataReceived,
            // and closing to allIsClosed.
            _serialPortObject.CommunicationClosed += allIsClosed;
            _serialPortObject.CallbackBis += InterpretationBis;
            _serialPortObject.InvalidDataReceived += invalidDataReceived;
            // The failure lambda reads myLogs when it runs, and myLogs is assigned only in
            // widgetsDependance_InitInstanciations.
            myRefreshWorker = new BackgroundWorkerTimerChecked(
                5000,
                askForRefresh,
                null,
                (o) => myLogs.addLogEntry("Unable to start generator refreshes", 1));
            // Starting here means askForRefresh can run before the ServiceSubscriptionOK handler
            // has linked the other services.
            myRefreshWorker.start(); // Launch the refresh timer !

            // A second worker with the same shape, driving askForFluoroRefresh.
            scopyTimer = new BackgroundWorkerTimerChecked(
                5000,
                askForFluoroRefresh,
                null,
                (o) => myLogs.addLogEntry("Unable to start generator scopy timer", 1));
            scopyTimer.start();//Launch the fluoro refresh timer !

        }

        /// <summary>
        /// Only a changed GeneRefreshTime or geneComPort restarts communications; any other
        /// settings change is ignored here.
        /// </summary>
        void widgetsDependance_Settings(object sender, EventArgs e) {
            if ((myApp.settings.GeneRefreshTime != myApp.oldSettings.GeneRefreshTime)
                || (myApp.settings.geneComPort != myApp.oldSettings.geneComPort))
            {
                restartCommunications();
            }
        }

        /// <summary>
        /// Each raise of ServiceSubscriptionOK adds these table and console handlers again, so a
        /// second raise makes them run twice per event.
        /// </summary>
        void widgetsDependance_InitInstanciations(object sender, EventArgs e) {
            myLogs = Logs.Instance;
            myTableManager = TableService.Instance;
            myTableManager.PrepPressed += prepPressed;
            myTableManager.ScopyPressed += scopyPressed;
            // Starting a new patient resets the accumulated DAP.
            myTableManager.NewPatientProcessed += resetDAP;
            myDistantConsole = OtherConsoleManager.Instance;
            myDistantConsole.GeneratorMasterEvent += generatorMasterEventReceived;
        }

        /* Expose les technique d'exposition */
        public ExposureTechniques getExposureTechniques() {
            // Returns the shared instance built in the constructor, so changes made by a caller
            // are seen by every other user; the getters below work the same way.
            return myExposureTechniques;
        }

        /* Retourne les valeurs des modes test, passed, failed */
        static public DAPTest getDAPTestValues() {
            // A new object on each call; the nested initializers set fields on the testing, passed
            // and failed members that DAPTest already holds, giving the values 2, 1 and 0, none
            // selectable.
            return new DAPTest() {
                testing = { value = "2", canBeSelected = false },
                passed = { value = "1", canBeSelected = false },
                failed = { value = "0", canBeSelected = false }
            };
        }

        /// <summary>
        /// A new object on each call, with the accumulative timer as 1 and the interval timer as 0.
        /// </summary>
        static public FluoroTimeResetModes getFluoroTimeResetModes() {
            return new FluoroTimeResetModes() {
                accumulativeTimer = 1,
                intervalTimer = 0
            };
        }
        

        /* Retourne l'objet FilmScreens utilisé dans la configuration du régénérateur */
        public FilmScreens getFilmScreens() {
            return myFilmScreens;
        }

        /* Retourne l'objet FocalSpots utilisé dans la configuration du régénérateur */
        public FocalSpots getFocalSpots() {
            return myFocalSpots;
        }

        /* Retourne l'objet FluoroModes utilisé dans la configuration du régénérateur */
        public FluoroModes getFluoroscopyModes() {
            return myFluoroscopyModes;
        }

        /* Retourne l'objet FluoroABS utilisé dans la configuration du régénérateur */
        public FluoroABS getFluoroscopyABS() {
            return myFluoroscopyABS;
        }

        /* Retourne l'objet FluoroCurve utilisé dans la configuration du régénérateur */
        public FluoroCurve getFluoroscopyABSCurve() {
            return myFluoroscopyABSCurve;
        }

        /* Retourne l'objet FluoroDose utilisé dans la configuration du régénérateur */
        public FluoroDose getFluoroscopyDoseLevel() {
            return myFluoroscopyDoseLevel;
        }

        /* Retourne l'objet FluoroCurve utilisé dans la configuration du régénérateur */
        public FluoroCurve getFluoroscopyToRADCurve() {
            return myFluoroscopyToRADCurve;
        }

       

        /* Retourne l'objet Magnifications utilisé dans la configuration du régénérateur */
        public Magnifications getMagnifications() {
            return myMagnifications;
        }

        /* Retourne l'objet Generator Configuration */
        public GeneratorWorkstationsConfiguration getConfiguration() {
            // The live configuration built in the constructor, not the one getBaseIds builds.
            return myGeneratorConfiguration;
        }

        /* Retourne la liste des Ids de base des protocoles selectionnables sur le générateur */
        public GeneratorWorkstationsConfiguration getBaseIds() {
            // One fluoro mode ID "1" is built from the four fluoro objects and added to all six
            // generator IDs, so the six share that single instance and a change through one shows
            // in all.
            FluoroModesID id1 = new FluoroModesID(myFluoroscopyABS,
                                                    myFluoroscopyABSCurve,
                                                    myFluoroscopyToRADCurve,
                                                    myFluoroscopyDoseLevel,
                                                    "1");

            // Generator IDs "1" to "6" differ only in their ID string; each wraps the same shared
            // collections.
            GeneratorID gID1 = new GeneratorID(myFocalSpots,
                                                myExposureTechniques,
                                                myMagnifications,
                                                myFilmScreens,
                                                myFluoroscopyModes,
                                                "1");
            gID1.Add(id1);

            GeneratorID gID2 = new GeneratorID(myFocalSpots,
                                                myExposureTechniques,
                                                myMagnifications,
                                                myFilmScreens,
                                                myFluoroscopyModes,
                                                "2");
            gID2.Add(id1);

            GeneratorID gID3 = new GeneratorID(myFocalSpots,
                                                myExposureTechniques,
                                                myMagnifications,
                                                myFilmScreens,
                                                myFluoroscopyModes,
                                                "3");
            gID3.Add(id1);

            GeneratorID gID4 = new GeneratorID(myFocalSpots,
                                                myExposureTechniques,
                                                myMagnifications,
                                                myFilmScreens,
                                                myFluoroscopyModes,
                                                "4");
            gID4.Add(id1);

            GeneratorID gID5 = new GeneratorID(myFocalSpots,
                                                myExposureTechniques,
                                                myMagnifications,
                                                myFilmScreens,
                                                myFluoroscopyModes,
                                                "5");
            gID5.Add(id1);

            GeneratorID gID6 = new GeneratorID(myFocalSpots,
                                                myExposureTechniques,
                                                myMagnifications,
                                                myFilmScreens,
                                                myFluoroscopyModes,
                                                "6");
            gID6.Add(id1);

            // The collection initializer calls Add for each of the six IDs in order; every call
            // returns a new configuration holding the same shared objects.
            return new GeneratorWorkstationsConfiguration(myWorkstations) { gID1, gID2, gID3, gID4, gID5, gID6 };
        }
        #endregion

        #region Singleton
        /// <summary>
        /// Double-checked locking: the outer test skips the lock once the instance exists.
        /// </summary>
        public static GeneratorService Instance {

            get {
                if (instance == null) {
                    lock (locker) // for simulatenous call of this instruction
                    {
                        // Rechecked inside the lock so that two threads which both saw null before
                        // locking do not each build a service.
                        if (instance == null) {
                            instance = new GeneratorService();
                        }
                    }
                }
                return instance;
            }
        }
        #endregion

        /// <summary>
        /// The three process managers are each created with false.
        /// </summary>
        private PlatinumProcess myProcessManager = new PlatinumProcess(false);
        private PlatinumProcess forEachSelectableFluoroMode = new PlatinumProcess(false);
        private PlatinumProcess forEachSelectableWS = new PlatinumProcess(false);

        /// <summary>
        /// A HashSet, so a mode ID equal to one already held is not added twice.
        /// </summary>
        private HashSet<FluoroModesID> myModesConfiguration = new HashSet<FluoroModesID>();
        /// <summary>
        /// Nullable, so "nothing received yet" is kept apart from every byte value.
        /// </summary>
        Byte? lastWSReceived = null;
        /// <summary>
        /// Starts as an empty string.
        /// </summary>
        String lastValueReceived = "";

        /// <summary>
        /// One parameter object per area, created with the service and held for its lifetime.
        /// </summary>
        RadiographyParameters RadParameters = new RadiographyParameters();
        FluoroscopyParameters FluoroParameters = new FluoroscopyParameters();
        SystemParameter SystemParameters = new SystemParameter();
        DapParameters DAPParameters = new DapParameters();
        GeneratorConfiguration GeneratorConfiguration = new GeneratorConfiguration();

        /// <summary>
        /// Field initializers run before the constructor body, which is why watchdogTimer can be
        /// configured there without being created first.
        /// </summary>
        private PlatinumTimer initTimer = new PlatinumTimer();
        private PlatinumTimer tempTimer = new PlatinumTimer();
        private PlatinumTimer watchdogTimer = new PlatinumTimer();
        private PlatinumTimer myDAPQueryTimer = new PlatinumTimer();
        /// <summary>
        /// Read at construction, so the service must be built after the WPF Application exists.
        /// </summary>
        private App myApp = (App)Application.Current;
    }
}
