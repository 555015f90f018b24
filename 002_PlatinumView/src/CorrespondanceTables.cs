/*
 * Keeps, per workstation and fluoroscopy mode, tables that pair each database ID (focal spot,
 * exposure technique, fluoro mode, film screen, magnification, ABS, ABS curve,
 * fluoro-to-radiography curve, dose level) with the matching generator ID, and uses them to
 * translate in both directions. The tables are built only once both a generator configuration and
 * the database part are present, and whichever arrives second triggers the build. Generator events
 * are turned into database-ID updates that are stored as the last known parameters and re-raised,
 * and they also switch the current table when the workstation or fluoro mode changes. UI change
 * requests go the other way, mapped to generator IDs and sent only while the generator is
 * connected. A background loop compares the last parameters with a pending APR and reports when
 * the match result flips.
 */
using System;
using System.Windows;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace PlatinumView
{
    /// <summary>
    /// Holds the correspondence tables and the current selection. The constructor is public, but
    /// Instance creates at most one object through it. Most lookups read myCurrentTable, so they
    /// need at least one completed build before they are called.
    /// </summary>
    public class CorrespondanceTables     
    {
        /// <summary>
        /// Replaced as a whole by each successful buildCurrentSelectables and returned as is by
        /// getCurrentSelectables. It is null until the first build.
        /// </summary>
        private GeneratorSelectables myCurrentSelectables;
        /// <summary>
        /// Set true at the start of each build and false by default. Until then
        /// raiseCurrentSelectablesEvent does nothing and the change queries that map IDs are
        /// skipped.
        /// </summary>
        private bool complete;
        private Logs myLogs;
        /// <summary>
        /// Three states: null until the first FLA2Enabled event, then that event's value.
        /// Convert.ToBoolean treats null as false, so buildCurrentSelectables handles "unknown"
        /// like "kV-mA off". getABSGeneID skips its remapping entirely while this is null.
        /// </summary>
        private bool? isKvMaEnabled = null;
        /// <summary>
        /// Copied from the generator configuration in updateGeneratorPart.
        /// </summary>
        public bool isDAPEnabled;
        private App myApp = (App)(Application.Current);
        /// <summary>
        /// Starts true. CurrentSettingsSameAsGeneAPR is raised only when a new comparison differs
        /// from this value, and APRLoaded reports it after an APR load.
        /// </summary>
        public bool lastAPRComparisonSucceeded = true;
        /// <summary>
        /// Drives the wait for DAP answers after X-rays end. The DAP handler reports answers to it.
        /// </summary>
        private PlatinumProcess myProcessManager = new PlatinumProcess(false);
        /// <summary>
        /// The APR last sent by restoreAPR. While it is null, the updateLast... methods store
        /// values without comparing, and generateParametersChanged does nothing.
        /// </summary>
        private GeneratorAPR myAPRToRestore = null;
        /// <summary>
        /// True from restoreAPR until the generator confirms the load. While it is true,
        /// generateParametersChanged computes a result but raises no event.
        /// </summary>
        private bool loadingAPR = false;
        /// <summary>
        /// Cleared by generatorAPRLoaded while it replays the comparisons, so the polling loop
        /// skips its own evaluation during that time.
        /// </summary>
        private bool hasToCompareParameters = true;
        /// <summary>
        /// Runs generateParametersChangedEvent in the background. It is started from the
        /// constructor.
        /// </summary>
        private BackgroundWorkerTimerChecked myRefreshWorker;
        private GeneratorService myGeneratorManager;
        private TableService myTableService;
        /// <summary>
        /// Every table built by the last build: one per fluoro mode of each workstation, or one
        /// with a null mode for a workstation without modes.
        /// </summary>
        private HashSet<PlatinumWSCorrespondanceTable> myCalculatedTables = new HashSet<PlatinumWSCorrespondanceTable>();

        /// <summary>
        /// Lazily created instance behind Instance.
        /// </summary>
        private static CorrespondanceTables theInstance;
        /// <summary>
        /// Serializes the creation of the instance.
        /// </summary>
        private static object locker = new object();

        /// <summary>
        /// Double-checked lookup. The outer null test avoids the lock once the instance exists, and
        /// the inner test stops two threads that both passed the outer test from creating two
        /// instances.
        /// </summary>
        public static CorrespondanceTables Instance
        {
            get
            {
                if (theInstance == null)
                {
                    lock (locker)
                    {
                        if (theInstance == null)
                        {
                            theInstance = new CorrespondanceTables();
                        }
                    }
                }
                return theInstance;
            }
        }

        /// <summary>
        /// Starts the parameter comparison loop at once and defers the rest of the setup to
        /// application events. Generator subscriptions wait for ServiceSubscriptionOK, and the
        /// database part waits for DatabaseFound.
        /// </summary>
        public CorrespondanceTables()
        {
            this.myRefreshWorker = new BackgroundWorkerTimerChecked(5000, this.generateParametersChangedEvent, null, o => { this.myLogs.addLogEntry("Unable to start generator parameters changed check thread", EventTypes.error); });
            this.myRefreshWorker.start();
            myApp.ServiceSubscriptionOK += new App.ServiceSubscriptionOKHandler(this.widgetsDependance_InitInstanciations);
            myApp.DatabaseFound += new App.DatabaseFoundHandler(this.widgetsDependance_BDDConnection);
        }

        /// <summary>
        /// Runs on ServiceSubscriptionOK. It hooks every generator event this class translates,
        /// then seeds the generator part from the saved configuration so the tables can be built
        /// before the generator itself reports its workstations.
        /// </summary>
        private void widgetsDependance_InitInstanciations(object sender, EventArgs e)
        {
            myGeneratorManager = GeneratorService.Instance;
            myGeneratorManager.EventUpdateFluoroscopyParameters += new GeneratorService.EventUpdateFluoroscopyParametersHandler(EventUpdateFluoroscopyParameters);
            myGeneratorManager.EventUpdateRadiographyParameters += new GeneratorService.EventUpdateRadiographyParametersHandler(EventUpdateRadiographyParameters);
            myGeneratorManager.EventUpdateSystemParameters += new GeneratorService.EventUpdateSystemParametersHandler(EventUpdateSystemParameters);
            myGeneratorManager.EventUpdateDAPParameters += new GeneratorService.EventUpdateDAPParametersHandler(EventUpdateDAPParapeters);
            myGeneratorManager.FLA2Enabled += new GeneratorService.FLA2EnabledHandler(changeABSMode);
            myGeneratorManager.AvailableWorkstations += new GeneratorService.AvailableWorkstationsHandler(setGeneratorCorrespondanceIDs);
            myGeneratorManager.PostMASReceived += new GeneratorService.PostMASReceivedHandler(postMASReceived);
            myGeneratorManager.APRLoaded += new GeneratorService.APRLoadedHandler(generatorAPRLoaded);
            myGeneratorManager.FluoroTimerEvent += new GeneratorService.FluoroTimerEventHandler(updateFluoroTimer);
            myGeneratorManager.SetDetectorOrientation += new GeneratorService.SetDetectorOrientationHandler(setDetectorOrientation);
            myGeneratorManager.GetDetectorOrientation += new GeneratorService.GetDetectorOrientationHandler(getDetectorOrientation);
            myGeneratorManager.XRaysEnded += new GeneratorService.XRaysEndedHandler(XREnded);
            // Both singletons are fetched here, so the log and the table service are null until
            // this handler has run.
            myLogs = Logs.Instance;
            myTableService = TableService.Instance;
            // The generator part at start is the configuration the last generator test saved in generatorConfiguration.xml.
            try
            {
                this.setGeneratorCorrespondanceIDs(this, new ObjectEventArgs<GeneratorWorkstationsConfiguration>(new GeneratorConfigurationSettings().getParameters()));
            }
            catch (Exception e2)
            {
                // A missing or unreadable saved configuration is logged only. The tables then wait
                // for the generator's AvailableWorkstations event.
                this.myLogs.addLogEntry("Couldn't read the generator configuration - " + PlatinumTools.getEntireExceptionMessage(e2), EventTypes.error);
            }
        }

        /// <summary>
        /// The database part of the tables is built once the database is found.
        /// </summary>
        private void widgetsDependance_BDDConnection(object sender, EventArgs e)
        {
            // The event can fire when the database is not actually available, so this is checked
            // again before opening a connection.
            if (myApp.isDatabaseFound())
            {
                PlatinumDataConnection dataBase = DatabaseManager.Instance.getDatabaseConnection(false);
                try
                {
                    // Only the workstations come from this connection. The other database IDs come
                    // from PlatinumDataConnection's static getters the first time
                    // setDatabaseCorrespondanceIDs runs.
                    this.setDatabaseCorrespondanceIDs(dataBase.getWorkstations());
                }
                finally
                {
                    // Runs even when reading or building throws, so the connection is returned to
                    // DatabaseManager in every case.
                    DatabaseManager.Instance.closeDatabaseConnection(dataBase);
                }
            }
        }

        /// <summary>
        /// Stores the generator half of the pairing. It builds only when the database half is
        /// already present; otherwise updateDatabasePart will build later.
        /// </summary>
        public void updateGeneratorPart(GeneratorWorkstationsConfiguration config)
        {
            this.isDAPEnabled = config.isDAPEnabled;
            this.generatorIDs = config;
            if (this.databaseIDs != null)
            {
                this.buildCorrespondanceTables();
            }
        }

        /// <summary>
        /// Called when the generator confirms an APR load. It replays the last radio, fluoro and
        /// system values through the comparison methods so the flags reflect the new APR, then
        /// evaluates once with loadingAPR cleared, which may raise CurrentSettingsSameAsGeneAPR.
        /// Finally it reports the result through APRLoaded. The replay happens only when all three
        /// last-parameter sets exist; otherwise the flags keep their earlier values.
        /// </summary>
        private void generatorAPRLoaded(object sender, BoolEventArgs e)
        {
            this.hasToCompareParameters = false;
            if ((this.lastFluoroParameters != null) && (this.lastRadioParameters != null) && (this.lastSystemParameters != null))
            {
                this.updateLastFluoroParameters(this.lastFluoroParameters);
                this.updateLastRadioParameters(this.lastRadioParameters);
                this.updateLastSystemParameters(this.lastSystemParameters);
            }
            this.loadingAPR = false;
            this.generateParametersChanged();
            this.hasToCompareParameters = true;
            if (this.APRLoaded != null)
            {
                this.APRLoaded(this, new BoolEventArgs(lastAPRComparisonSucceeded));
            }
        }

        /// <summary>
        /// Raised when the match between the current generator settings and the APR being restored
        /// flips.
        /// </summary>
        public delegate void CurrentSettingsSameAsGeneAPRHandler(object sender, BoolEventArgs e);

        public event CurrentSettingsSameAsGeneAPRHandler CurrentSettingsSameAsGeneAPR;

        /// <summary>
        /// Combines the three comparison flags. An APR without a fluoro mode needs only radio and
        /// system to match, and one with a mode needs all three. Example: mode null, radio true,
        /// system true gives a match; if lastAPRComparisonSucceeded was false, it becomes true and
        /// the event is raised. A repeated identical result raises nothing.
        /// </summary>
        private void generateParametersChanged()
        {
            if (myAPRToRestore != null)
            {
                bool parametersSame = false;

                if (myAPRToRestore.mode == null)
                {
                    if ((radioSettingsAPRCompareIsSame == true) && (systemSettingsAPRCompareIsSame == true))
                    {
                        parametersSame = true;
                    }
                }
                else
                {
                    if ((fluoroSettingsAPRCompareIsSame == true) && (radioSettingsAPRCompareIsSame == true) && (systemSettingsAPRCompareIsSame == true))
                    {
                        parametersSame = true;
                    }
                }


                // No event while an APR is still loading or when nobody listens.
                // lastAPRComparisonSucceeded is also left untouched in those cases, so the first
                // evaluation after loading can still report a change.
                if ((loadingAPR == false) && (CurrentSettingsSameAsGeneAPR != null))
                {
                    if (parametersSame != lastAPRComparisonSucceeded)
                    {
                        lastAPRComparisonSucceeded = parametersSame;
                        CurrentSettingsSameAsGeneAPR(this, new BoolEventArgs(lastAPRComparisonSucceeded));
                    }
                }
            }
        }

        /// <summary>
        /// Endless polling body run by myRefreshWorker. Each pass evaluates the comparison unless
        /// generatorAPRLoaded is doing it, then sleeps for whatever remains of GeneRefreshTime.
        /// Example: a refresh time of 200 and a pass taking 30 ms gives a 170 ms sleep; a pass
        /// longer than the refresh time starts the next pass immediately.
        /// </summary>
        void generateParametersChangedEvent(DoWorkEventArgs e)
        {
            while (true)
            {
                try
                {
                    DateTime startDate = DateTime.Now;
                    if (this.hasToCompareParameters)
                    {
                        this.generateParametersChanged();
                    }
                    DateTime finishDate = DateTime.Now;
                    TimeSpan operationTime = finishDate.Subtract(startDate);
                    if (operationTime.TotalMilliseconds < myApp.settings.GeneRefreshTime)
                    {
                        Thread.Sleep(Convert.ToInt32(myApp.settings.GeneRefreshTime - operationTime.TotalMilliseconds));
                    }
                }
                catch (Exception e2)
                {
                    this.myLogs.addLogEntry("Refresh protocol loaded exception : " + PlatinumTools.getEntireExceptionMessage(e2), (int)(EventTypes.error));
                }
            }
        }

        /// <summary>
        /// Gets the current selectable options related to the current generator parameters
        /// </summary>
        /// <returns>The current selectable options</returns>
        public GeneratorSelectables getCurrentSelectables()
        {
            return this.myCurrentSelectables;
        }

         /// <summary>
         /// Keeps the IDs of the given workstations that appear in the current workstation
         /// selectables. getCurrentSelectables returns null before the first build, so this needs a
         /// completed build. Duplicate IDs collapse in the returned set.
         /// </summary>
         public HashSet<WorkstationID> getSelectableWS(Workstations from)
        {
            HashSet<WorkstationID> retour = new HashSet<WorkstationID>();
            foreach (Workstation ws in from)
            {
                if (WorkstationID.Contains(this.getCurrentSelectables().workstationsSelectables,ws.myID))
                {
                    retour.Add(ws.myID);
                }
            }
            return retour;
        }

        /// <summary>
        /// Same filter as the overload above, reading the ID from each resource entry.
        /// </summary>
        public HashSet<WorkstationID> getSelectableWS(WorkstationIDResources from)
        {
            HashSet<WorkstationID> retour = new HashSet<WorkstationID>();
            foreach (WorkstationIDResource idr in from)
            {
                if (WorkstationID.Contains(this.getCurrentSelectables().workstationsSelectables, idr.myId))
                {
                    retour.Add(idr.myId);
                }
            }
            return retour;
        }

        /// <summary>
        /// method which build the current selectables depending on the current table
        /// </summary>
        private void buildCurrentSelectables()
        {
            try
            {
                GeneratorSelectables newSelectables = new GeneratorSelectables();
                newSelectables.absSelectables = this.getABSSelectables();
                newSelectables.magSelectables = this.getMagnificationsSelectables();
                newSelectables.scopyModesSelectables = this.getScopyModesSelectables();
                newSelectables.absCurveSelectables = this.getABSCurveSelectables();
                newSelectables.doseLevelSelectables = this.getDoseLevelSelectables();
                newSelectables.exposureTechniqueSelectables = this.getExposureTechniquesSelectables();
                newSelectables.filmScreensSelectables = this.getFilmScreensSelectables();
                newSelectables.focalSpotsSelectables = this.getFocalSpotsSelectables();
                newSelectables.toRadCurveSelectables = this.getToRadCurveSelectables();
                // This is the workstation set computed by buildCorrespondanceTables, not one
                // derived from the current table.
                newSelectables.workstationsSelectables = this.getWorkstationsSelectables();
                newSelectables.scopyActive = false;
                if ((newSelectables.scopyModesSelectables.Count() > 0) && (!newSelectables.scopyModesSelectables.First().Equals("OFF")))
                {
                    newSelectables.scopyActive = true;
                }

                // With kV-mA enabled, "ON_KV" is dropped. Otherwise, including while the state is
                // still unknown, "ON_KVMA" is dropped.
                if (Convert.ToBoolean(isKvMaEnabled) == true)
                {
                    if (newSelectables.absSelectables.Contains("ON_KV") == true)
                    {
                        newSelectables.absSelectables.Remove("ON_KV");
                    }
                }
                else
                {
                    if (newSelectables.absSelectables.Contains("ON_KVMA") == true)
                    {
                        newSelectables.absSelectables.Remove("ON_KVMA");
                    }
                }

                this.myCurrentSelectables = newSelectables;
                if (this.SelectablesUpdated != null)
                {
                    this.SelectablesUpdated(this, new EventArgs());
                }
            }
            catch (Exception e)
            {
                this.myLogs.addLogEntry("Unable to build selectables - " + PlatinumTools.getEntireExceptionMessage(e), EventTypes.error);
            }
        }

        /// <summary>
        /// The table used by every lookup and selectable getter. It is chosen by selectGoodTable,
        /// selectTempTable, or the first table after a build.
        /// </summary>
        PlatinumWSCorrespondanceTable myCurrentTable;
        /// <summary>
        /// Generator half of the pairing, set by updateGeneratorPart.
        /// </summary>
        GeneratorWorkstationsConfiguration generatorIDs;
        /// <summary>
        /// Database half of the pairing, set by updateDatabasePart. Later workstation lists replace
        /// only its myWS.
        /// </summary>
        DatabaseID databaseIDs;


        /// <summary>
        /// Stores the database half and builds the tables if the generator half is already present.
        /// </summary>
        public void updateDatabasePart(FocalSpots dbSpots, ExposureTechniques dbExpos, FluoroABS dbABS, FluoroModes dbFModes, Magnifications dbMAG, FilmScreens dbFS, Workstations dbWS, FluoroCurve dbABSCurve, FluoroCurve dbToRadCurve, FluoroDose dbDose)
        {
            databaseIDs = new DatabaseID(dbSpots, dbExpos, dbABS, dbFModes, dbMAG, dbFS, dbWS, dbABSCurve, dbToRadCurve, dbDose);
            if (generatorIDs != null)
                this.buildCorrespondanceTables();
        }


        /// <summary>
        /// Rebuilds every table from the two halves. It then collects the database workstations
        /// whose generator counterpart, matched by geneID 1 to 6, can be selected; a workstation
        /// with any other geneID is never selectable. The current table is reset to the first built
        /// table, and the selectables are recomputed from it. Enumerable.First throws when no table
        /// was built, and callers such as setGeneratorCorrespondanceIDs log that exception.
        /// </summary>
        private void buildCorrespondanceTables()
        {
            this.complete = true;
            myCalculatedTables = new HashSet<PlatinumWSCorrespondanceTable>();
            foreach (var item in generatorIDs)
            {
                this.buildCorrespondanceTable(databaseIDs, item);
            }
            PlatinumHashSet<WorkstationID> wsSelectables = new PlatinumHashSet<WorkstationID>();
            GeneWorkstations gwss = generatorIDs.getWorkstationsList();
            if (complete == true)
            {
                foreach (Workstation bdWs in databaseIDs.myWS)
                {
                    // Example: a database workstation with geneID 3 is added only if the
                    // generator's WS3 reports canBeSelected.
                    if (bdWs.myID.geneID == 1)
                    {
                        if (gwss.WS1.canBeSelected == true)
                        {
                            wsSelectables.Add(bdWs.myID);
                        }
                    }
                    else
                        if (bdWs.myID.geneID == 2)
                        {
                            if (gwss.WS2.canBeSelected == true)
                            {
                                wsSelectables.Add(bdWs.myID);
                            }
                        }
                        else
                            if (bdWs.myID.geneID == 3)
                            {
                                if (gwss.WS3.canBeSelected == true)
                                {
                                    wsSelectables.Add(bdWs.myID);
                                }
                            }
                            else
                                if (bdWs.myID.geneID == 4)
                                {
                                    if (gwss.WS4.canBeSelected == true)
                                    {
                                        wsSelectables.Add(bdWs.myID);
                                    }
                                }
                                else
                                    if (bdWs.myID.geneID == 5)
                                    {
                                        if (gwss.WS5.canBeSelected == true)
                                        {
                                            wsSelectables.Add(bdWs.myID);
                                        }
                                    }
                                    else
                                        if (bdWs.myID.geneID == 6)
                                        {
                                            if (gwss.WS6.canBeSelected == true)
                                            {
                                                wsSelectables.Add(bdWs.myID);
                                            }
                                        }

                }
            }
            // Replaced whether or not the build was complete, so it can end up empty.
            myWorkstationSelectables = wsSelectables;
            myCurrentTable = myCalculatedTables.First();
            this.buildCurrentSelectables();
        }

        /// <summary>
        /// Builds the tables of one workstation. Focal spots, exposure techniques, fluoro modes,
        /// film screens and magnifications pair the same way for every mode, so those sets are
        /// built once and shared by all of this workstation's tables. ABS, ABS curve,
        /// fluoro-to-radiography curve and dose depend on the mode and are built per mode. Each
        /// tuple pairs a database value with the generator entry, which carries the generator value
        /// and whether it can be selected.
        /// </summary>
        void buildCorrespondanceTable(DatabaseID datab, GeneratorID geneb)
        {
            CorrespondanceEnabled focalSpots = new CorrespondanceEnabled();
            focalSpots.Add(new IDTuple { BDDID = datab.myFocalSpots.large.value, GeneID =  geneb.myFocalSpots.large});

            focalSpots.Add(new IDTuple { BDDID = datab.myFocalSpots.micro.value, GeneID = geneb.myFocalSpots.micro });

            focalSpots.Add(new IDTuple { BDDID = datab.myFocalSpots.small.value, GeneID = geneb.myFocalSpots.small });

            CorrespondanceEnabled expoTechs = new CorrespondanceEnabled();
            expoTechs.Add(new IDTuple { BDDID = datab.myExposureTechniques.AECmA.value, GeneID = geneb.myExposureTechniques.AECmA });

            expoTechs.Add(new IDTuple { BDDID = datab.myExposureTechniques.mAmS.value, GeneID = geneb.myExposureTechniques.mAmS });

            expoTechs.Add(new IDTuple { BDDID = datab.myExposureTechniques.mAs.value, GeneID = geneb.myExposureTechniques.mAs});

            expoTechs.Add(new IDTuple { BDDID = datab.myExposureTechniques.AECAuto.value, GeneID = geneb.myExposureTechniques.AECAuto});

            CorrespondanceEnabled fluroModes = new CorrespondanceEnabled();
            fluroModes.isEnabled = geneb.myFluoroModes.isEnabled;
                fluroModes.Add(new IDTuple { BDDID = datab.myFluoroModes.continuous.value, GeneID = geneb.myFluoroModes.continuous });
             
                fluroModes.Add(new IDTuple { BDDID = datab.myFluoroModes.disabled.value, GeneID = geneb.myFluoroModes.disabled });

                fluroModes.Add(new IDTuple { BDDID = datab.myFluoroModes.pulsed.value, GeneID = geneb.myFluoroModes.pulsed});

                fluroModes.Add(new IDTuple { BDDID = datab.myFluoroModes.HLContinuous.value, GeneID = geneb.myFluoroModes.HLContinuous });

                fluroModes.Add(new IDTuple { BDDID = datab.myFluoroModes.HLPulsed.value, GeneID = geneb.myFluoroModes.HLPulsed});

            CorrespondanceEnabled filmScreens = new CorrespondanceEnabled();
            filmScreens.isEnabled = geneb.myFS.isEnabled;
            filmScreens.Add(new IDTuple { BDDID = datab.myFS.FS1.value, GeneID = geneb.myFS.FS1 });

            filmScreens.Add(new IDTuple { BDDID = datab.myFS.FS2.value, GeneID = geneb.myFS.FS2 });

            filmScreens.Add(new IDTuple { BDDID = datab.myFS.FS3.value, GeneID = geneb.myFS.FS3 });

                CorrespondanceEnabled mags = new CorrespondanceEnabled();
            mags.isEnabled = geneb.myMag.isEnabled;
                mags.Add(new IDTuple { BDDID = datab.myMag.bigSize.value, GeneID = geneb.myMag.bigSize});

                mags.Add(new IDTuple { BDDID = datab.myMag.entireSize.value, GeneID = geneb.myMag.entireSize});

                mags.Add(new IDTuple { BDDID = datab.myMag.mediumSize.value, GeneID = geneb.myMag.mediumSize});

                mags.Add(new IDTuple { BDDID = datab.myMag.smallSize.value, GeneID = geneb.myMag.smallSize});

            // A workstation without fluoro modes gets one table whose mode-dependent sets are
            // disabled. Its null MODEid makes selectGoodTable match it for any mode.
            if (geneb.Count()==0)
            {
                CorrespondanceEnabled absEnable = new CorrespondanceEnabled();
                absEnable.isEnabled = false;

                CorrespondanceEnabled currentAbsCurves = new CorrespondanceEnabled();
                currentAbsCurves.isEnabled = false;

                CorrespondanceEnabled currentDoses = new CorrespondanceEnabled();
                currentDoses.isEnabled = false;

                CorrespondanceEnabled currentToRadCurves = new CorrespondanceEnabled();
                currentToRadCurves.isEnabled = false;

                PlatinumWSCorrespondanceTable newTable = new PlatinumWSCorrespondanceTable();
                newTable.myABSCorrespondances = absEnable;
                newTable.myExposureTechniquesCorrespondances = expoTechs;
                newTable.myFilmScreenCorrespondances = filmScreens;
                newTable.myFluoroModeCorrespondances = fluroModes;
                newTable.myFocalSpotCorrespondances = focalSpots;
                newTable.myMagnificationCorrespondances = mags;
                newTable.myABSCurvesCorrespondances = currentAbsCurves;
                newTable.myFluoroDoseCorrespondances = currentDoses;
                newTable.myFluoroToRadCurvesCorrespondances = currentToRadCurves;
                newTable.WSid = geneb.myWSid;
                newTable.MODEid = null;
                myCalculatedTables.Add(newTable);
                return;
            }
// One table per fluoro mode, tagged with that mode's generator ID so selectGoodTable can find it.
foreach (FluoroModesID mode in geneb)
{
            CorrespondanceEnabled absEnable = new CorrespondanceEnabled();
            absEnable.isEnabled = mode.myFluoroABS.isEnabled;
                absEnable.Add(new IDTuple { BDDID = datab.myFluoroABS.inactive.value , GeneID= mode.myFluoroABS.inactive});

                absEnable.Add(new IDTuple { BDDID = datab.myFluoroABS.kv.value, GeneID = mode.myFluoroABS.kv });

                absEnable.Add(new IDTuple { BDDID = datab.myFluoroABS.kvMa.value, GeneID = mode.myFluoroABS.kvMa});


            CorrespondanceEnabled currentAbsCurves = new CorrespondanceEnabled();
            currentAbsCurves.isEnabled = mode.myFluoroABSCurve.isEnabled;
                currentAbsCurves.Add(new IDTuple { BDDID = datab.myABSCurve.disabled.value, GeneID = mode.myFluoroABSCurve.disabled });

                currentAbsCurves.Add(new IDTuple { BDDID = datab.myABSCurve.one.value, GeneID = mode.myFluoroABSCurve.one});

                currentAbsCurves.Add(new IDTuple { BDDID = datab.myABSCurve.two.value, GeneID = mode.myFluoroABSCurve.two});

                currentAbsCurves.Add(new IDTuple { BDDID = datab.myABSCurve.three.value, GeneID = mode.myFluoroABSCurve.three});


                CorrespondanceEnabled  currentToRadCurves = new CorrespondanceEnabled();
                currentToRadCurves.isEnabled = mode.myFluoroToRadCurve.isEnabled;
                currentToRadCurves.Add(new IDTuple { BDDID = datab.myToRadCurve.disabled.value, GeneID = mode.myFluoroToRadCurve.disabled });

                currentToRadCurves.Add(new IDTuple { BDDID = datab.myToRadCurve.one.value, GeneID = mode.myFluoroToRadCurve.one});

                currentToRadCurves.Add(new IDTuple { BDDID = datab.myToRadCurve.two.value, GeneID = mode.myFluoroToRadCurve.two});

                currentToRadCurves.Add(new IDTuple { BDDID = datab.myToRadCurve.three.value, GeneID = mode.myFluoroToRadCurve.three});
            

                CorrespondanceEnabled currentDoses = new CorrespondanceEnabled();
            currentDoses.isEnabled = mode.myFluoroDose.isEnabled;
                currentDoses.Add(new IDTuple { BDDID = datab.myDoseLevel.disabled.value, GeneID = mode.myFluoroDose.disabled});

                currentDoses.Add(new IDTuple { BDDID = datab.myDoseLevel.one.value, GeneID = mode.myFluoroDose.one });

                currentDoses.Add(new IDTuple { BDDID = datab.myDoseLevel.two.value, GeneID = mode.myFluoroDose.two});
            
                PlatinumWSCorrespondanceTable newTable = new PlatinumWSCorrespondanceTable();
                newTable.myABSCorrespondances = absEnable;
                newTable.myExposureTechniquesCorrespondances = expoTechs;
                newTable.myFilmScreenCorrespondances = filmScreens;
                newTable.myFluoroModeCorrespondances = fluroModes;
                newTable.myFocalSpotCorrespondances = focalSpots;
                newTable.myMagnificationCorrespondances = mags;
                newTable.myABSCurvesCorrespondances = currentAbsCurves;
                newTable.myFluoroDoseCorrespondances = currentDoses;
                newTable.myFluoroToRadCurvesCorrespondances = currentToRadCurves;
                newTable.WSid = geneb.myWSid;
                newTable.MODEid = mode.myFMid;
                myCalculatedTables.Add(newTable);
}
        }

        /// <summary>
        /// Returns the table the lookups currently use. It is null before the first build.
        /// </summary>
        public PlatinumWSCorrespondanceTable getCurrentTable()
        {
            return this.myCurrentTable;
        }

        /// <summary>
        /// Picks the first table of the workstation, whatever its mode, and leaves the selectables
        /// unchanged. restoreAPR uses it for conversions before the generator switches. Because the
        /// mode-independent sets are shared, focal spot, exposure technique, film screen,
        /// magnification and fluoro mode lookups give the same result for any of that workstation's
        /// tables. If no table matches, the current table stays.
        /// </summary>
        public void selectTempTable(string ws)
        {
            foreach (var entry in this.myCalculatedTables)
            {
                if (entry.WSid.Equals(ws))
                {
                    myCurrentTable = entry;                 
                    break;
                }
            }
        }

        /// <summary>
        /// Chooses the table for a workstation and a generator mode ID, then rebuilds the
        /// selectables, which raises SelectablesUpdated. A table without a mode matches any mode.
        /// The scan does not stop early, so a later match replaces an earlier one. With no match,
        /// the current table is kept but the selectables are still rebuilt. Example: ws "2", mode
        /// "1" selects the table with WSid "2" and MODEid "1".
        /// </summary>
        public void selectGoodTable(string ws, string mode)
        {
            foreach (var entry in this.myCalculatedTables)
            {
                if (entry.WSid.Equals(ws))
                {
                    if (entry.MODEid == null)
                    {
                        myCurrentTable = entry;
                    }
                    else
                        if ((entry.MODEid.Equals(mode)))
                        {
                            myCurrentTable = entry;
                        }
                }
            }
            this.buildCurrentSelectables();
        }

        /// <summary>
        /// Linear scan from database ID to generator value. If several tuples match, the last one
        /// seen wins. It returns null when nothing matches or when the matching generator entry has
        /// no value.
        /// </summary>
        private static string getGeneID(string BDID, HashSet<IDTuple> set)
        {
            string geneID = null;
            foreach (var item in set)
                if (item.BDDID.Equals(BDID))
                    geneID = item.GeneID.value;
            return geneID;
        }

        /// <summary>
        /// Reverse of getGeneID. Generator entries without a value are skipped, the last match
        /// wins, and it returns null when none matches. Example: tuples ("A","0") and ("B","1")
        /// with geneID "1" give "B".
        /// </summary>
        private static string getBDID(string geneID, HashSet<IDTuple> set)
        {
            string BDID = null;
            string geneIDaccess;
            foreach (var item in set)
            {
                geneIDaccess = item.GeneID.value;
                if ((geneIDaccess != null) && (geneIDaccess.Equals(geneID)))
                    BDID = item.BDDID;
            }
            return BDID;
        }

        /// <summary>
        /// Database IDs the UI may offer. A null or disabled set gives an empty result, and a tuple
        /// counts only if both sides have a value and the generator entry can be selected.
        /// </summary>
        private static HashSet<string> getSelectables(CorrespondanceEnabled set)
        {
            HashSet<string> selectables = new HashSet<string>();
            if ((set != null) && (set.isEnabled == true))
            {
                foreach (var item in set)
                {
                    if ((item.BDDID != null) && (item.GeneID.value != null) && (item.GeneID.canBeSelected == true))
                        selectables.Add(item.BDDID);
                }
            }
            return selectables;
        }

        /// <summary>
        /// True once a build has started.
        /// </summary>
        public bool isComplete()
        {
            return this.complete;
        }

        /// <summary>
        /// Gets the generator ID corresponding to a database focal spot ID, according to the generator configuration
        /// </summary>
        /// <param name="BDID">The focal spot ID in the database</param>
        /// <returns>The focal spot ID on the generator</returns>
        public string getFocalSpotGeneID(string BDID)
        {
            return getGeneID(BDID, this.myCurrentTable.myFocalSpotCorrespondances);
        }

        /// <summary>
        /// Gets the generator ID corresponding to a database exposure technique ID, according to the generator configuration
        /// </summary>
        /// <param name="BDID">The exposure technique ID in the database</param>
        /// <returns>The exposure technique ID on the generator</returns>
        public string getExposureTechniqueGeneID(string BDID)
        {
            return getGeneID(BDID, this.myCurrentTable.myExposureTechniquesCorrespondances);
        }

        /// <summary>
        /// Gets the database exposure technique ID corresponding to a generator ID, according to the generator configuration
        /// </summary>
        /// <param name="geneID">The exposure technique ID in the generator</param>
        /// <returns>The exposure technique ID in the database</returns>
        public string getExposureTechniqueBDID(string geneID)
        {
            return getBDID(geneID, this.myCurrentTable.myExposureTechniquesCorrespondances);
        }

        /// <summary>
        /// Gets the database focal spot ID corresponding to a generator ID, according to the generator configuration
        /// </summary>
        /// <param name="geneID">The focal spot ID in the generator</param>
        /// <returns>The focal spot ID in the database</returns>
        public string getFocalSpotBDID(string geneID)
        {
            return getBDID(geneID, this.myCurrentTable.myFocalSpotCorrespondances);
        }

        /// <summary>
        /// Gets the database ABS ID corresponding to a generator ID, according to the generator configuration
        /// </summary>
        /// <param name="geneID">The ABS ID in the generator</param>
        /// <returns>The ABS ID in the database</returns>
        public string getABSBDID(string geneID)
        {
            return getBDID(geneID, this.myCurrentTable.myABSCorrespondances);
        }

        /// <summary>
        /// Gets the database fluoro mode ID corresponding to a generator ID, according to the generator configuration
        /// </summary>
        /// <param name="geneID">The fluoro mode ID in the generator</param>
        /// <returns>The fluoro mode ID in the database</returns>
        public string getFluoroModeBDID(string geneID)
        {
            return getBDID(geneID, this.myCurrentTable.myFluoroModeCorrespondances);
        }

        /// <summary>
        /// Gets the database magnification ID corresponding to a generator ID, according to the generator configuration
        /// </summary>
        /// <param name="geneID">The magnification ID in the generator</param>
        /// <returns>The magnification ID in the database</returns>
        public string getMagnificationBDID(string geneID)
        {
            return getBDID(geneID, this.myCurrentTable.myMagnificationCorrespondances);
        }

        /// <summary>
        /// Gets the database film screen ID corresponding to a generator ID, according to the generator configuration
        /// </summary>
        /// <param name="geneID">The film screen ID in the generator</param>
        /// <returns>The film screen ID in the database</returns>
        public string getFilmScreenBDID(string geneID)
        {
            return getBDID(geneID, this.myCurrentTable.myFilmScreenCorrespondances);
        }

        /// <summary>
        /// Gets the generator ABS ID corresponding to a database ID, according to the generator configuration
        /// </summary>
        /// <param name="BDID">The ABS ID in the database</param>
        /// <returns>The ABS ID in the generator</returns>
        public string getABSGeneID(string BDID)
        {
            string geneID = getGeneID(BDID, this.myCurrentTable.myABSCorrespondances);
            if (geneID != null)
            {
                if (isKvMaEnabled != null)
                {
                    if ((Convert.ToBoolean(isKvMaEnabled) == true) && (geneID.Equals("0") == false))
                    {
                        return "2";
                    }
                    return geneID;
                }
                return geneID;
            }
            return "0";
        }

        /// <summary>
        /// Raised after the generator confirms an APR load, carrying whether the settings matched.
        /// </summary>
        public delegate void APRLoadedHandler(object sender, BoolEventArgs e);

        public event APRLoadedHandler APRLoaded;

        /// <summary>
        /// Sends a stored APR to the generator, only while it is connected. It records the APR for
        /// later comparison, marks loading so no mismatch is reported meanwhile, and picks a table
        /// of the APR's workstation so database IDs convert to generator IDs. Loading finishes in
        /// generatorAPRLoaded when the generator confirms.
        /// </summary>
        public void restoreAPR(APR geneAPR, ImagerExamID contextID)
        {
            if (this.myGeneratorManager.isConnected())
            {
                this.myAPRToRestore = new GeneratorAPR(geneAPR, contextID);
                loadingAPR = true;
                this.selectTempTable(contextID.geneID + "");

                RadiographyParameters radioParameters = new RadiographyParameters();
                radioParameters.AECDensity = Convert.ToSByte(this.myAPRToRestore.opacityDensity);
                AECFields fields = new AECFields();
                fields.centerAEC = this.myAPRToRestore.centerAECEnabled;
                fields.rightAEC = this.myAPRToRestore.rightAECEnabled;
                fields.leftAEC = this.myAPRToRestore.leftAECEnabled;
                radioParameters.AECFieldSelection = fields;
                radioParameters.kVp = Convert.ToByte(this.myAPRToRestore.kV);
                radioParameters.mA = Convert.ToDouble(this.myAPRToRestore.mA);
                radioParameters.mAs = Convert.ToDouble(this.myAPRToRestore.mas);
                radioParameters.ms = Convert.ToDouble(this.myAPRToRestore.ms);
                // Convert.ToByte returns 0 for a null string, so a database ID with no generator
                // counterpart is sent as 0.
                String geneID = getExposureTechniqueGeneID(this.myAPRToRestore.exposureTechnique);
                radioParameters.ExposureTechnic = Convert.ToByte(geneID);
                geneID = getFilmScreenGeneID(this.myAPRToRestore.filmScreen);
                radioParameters.AECFilmscreen = Convert.ToByte(geneID);
                geneID = getFocalSpotGeneID(this.myAPRToRestore.focalSpot);
                radioParameters.FocusSelection = Convert.ToByte(geneID);
                // Fluoro parameters are sent only for an APR whose mode is set and is not "OFF";
                // otherwise only radiography is sent.
                bool useFluoroMode = true;
                if (this.myAPRToRestore.mode == null)
                    useFluoroMode = false;
                else
                    if (this.myAPRToRestore.mode.Equals("OFF"))
                        useFluoroMode = false;
                if (useFluoroMode)
                {
                    FluoroscopyParameters fluoroParameters = new FluoroscopyParameters();
                    fluoroParameters.kVp = Convert.ToByte(this.myAPRToRestore.fKv);
                    fluoroParameters.mA = Convert.ToDouble(this.myAPRToRestore.fMa);
                    fluoroParameters.PPS = Convert.ToDouble(this.myAPRToRestore.PPS);
                    fluoroParameters.DoseLevel = Convert.ToByte(this.myAPRToRestore.doseLevel);
                    String geneIDF = getMagnificationGeneID(this.myAPRToRestore.mag);
                    fluoroParameters.Magnification = Convert.ToChar(geneIDF);
                    geneIDF = getFluoroModeGeneID(this.myAPRToRestore.mode);
                    fluoroParameters.Mode = Convert.ToByte(geneIDF);
                    // ABS is looked up directly in the table here, so getABSGeneID's kV-mA
                    // remapping is not applied. The two curves below are sent as stored, without a
                    // table lookup.
                    geneIDF = getGeneID(this.myAPRToRestore.ABS, this.myCurrentTable.myABSCorrespondances);
                    fluoroParameters.ABS = Convert.ToByte(geneIDF);
                    fluoroParameters.ABSCurve = Convert.ToByte(this.myAPRToRestore.curveABS);
                    fluoroParameters.FluoroToRadkVCurveTransfert = Convert.ToByte(this.myAPRToRestore.curveRAD);

                    // The workstation goes to the generator as the APR context's generator ID.
                    this.myGeneratorManager.SetFluoroAPR(fluoroParameters,radioParameters,Convert.ToByte(contextID.geneID));
                }
                else
                {
                    this.myGeneratorManager.SetRadioAPR(radioParameters, Convert.ToByte(contextID.geneID));
                }
            }
        }

        /// <summary>
        /// Database fluoro mode ID to generator value in the current table, or null when unmapped.
        /// </summary>
        public String getFluoroModeGeneID(String BDID)
        {
            return getGeneID(BDID, this.myCurrentTable.myFluoroModeCorrespondances);
        }


        /// <summary>
        /// Database magnification ID to generator value in the current table, or null when
        /// unmapped.
        /// </summary>
        public String getMagnificationGeneID(String BDID)
        {
            return getGeneID(BDID, this.myCurrentTable.myMagnificationCorrespondances);
        }


        /// <summary>
        /// Database film screen ID to generator value in the current table, or null when unmapped.
        /// </summary>
        public String getFilmScreenGeneID(String BDID)
        {
            return getGeneID(BDID, this.myCurrentTable.myFilmScreenCorrespondances);
        }


        private HashSet<string> getFocalSpotsSelectables()
        {
            return getSelectables(this.myCurrentTable.myFocalSpotCorrespondances);
        }

        private HashSet<string> getMagnificationsSelectables()
        {
            return getSelectables(this.myCurrentTable.myMagnificationCorrespondances);
        }

        private HashSet<string> getABSSelectables()
        {
            return getSelectables(this.myCurrentTable.myABSCorrespondances);
        }

        private HashSet<string> getToRadCurveSelectables()
        {

            return getSelectables(this.myCurrentTable.myFluoroToRadCurvesCorrespondances);
        }

        private HashSet<string> getDoseLevelSelectables()
        {
            return getSelectables(this.myCurrentTable.myFluoroDoseCorrespondances);
        }

        private HashSet<string> getABSCurveSelectables()
        {

            return getSelectables(this.myCurrentTable.myABSCurvesCorrespondances);
        }

        private HashSet<string> getScopyModesSelectables()
        {
            return getSelectables(this.myCurrentTable.myFluoroModeCorrespondances);
        }

        private HashSet<string> getFilmScreensSelectables()
        {
            return getSelectables(this.myCurrentTable.myFilmScreenCorrespondances);
        }

        private HashSet<string> getExposureTechniquesSelectables()
        {
            return getSelectables(this.myCurrentTable.myExposureTechniquesCorrespondances);
        }

        /// <summary>
        /// Database workstation IDs whose generator workstation can be selected. It is set by
        /// buildCorrespondanceTables and also guards workstationChangeQuery.
        /// </summary>
        private PlatinumHashSet<WorkstationID> myWorkstationSelectables = new PlatinumHashSet<WorkstationID>();

        public PlatinumHashSet<WorkstationID> getWorkstationsSelectables()
        {
            return this.myWorkstationSelectables;
        }

        public delegate void RadioParametersUpdatedHandler(object sender, ObjectEventArgs<RadioSettingsUpdates> e);
        public event RadioParametersUpdatedHandler RadioParametersUpdated;
        /// <summary>
        /// Turns a generator radiography report into database terms. ms and mAs are rounded to
        /// whole numbers when their text form has five or more characters. IDs are mapped back
        /// through the current table, and unmapped ones become null. The result is compared with
        /// any pending APR before it is stored and raised.
        /// </summary>
        private void EventUpdateRadiographyParameters(object sender, ObjectEventArgs<RadiographyParameters> e)
        {
            RadiographyParameters radioParams = e.myParam;
            RadioSettingsUpdates updates = new RadioSettingsUpdates();

            String valuetmp = "" + radioParams.ms;
            double rounddedmsvalue = Convert.ToDouble(radioParams.ms);
            // Example: 12.5 is "12.5", four characters, and is kept; 1250.5 is six characters and
            // Math.Round's to-even rule makes it 1250.
            if (valuetmp.Count() >= 5)
                rounddedmsvalue = Math.Round(rounddedmsvalue);
            updates.ms = rounddedmsvalue;
            valuetmp = "" + radioParams.mAs;
            double roundedMasValue = Convert.ToDouble(radioParams.mAs);
            if (valuetmp.Count() >= 5)
                roundedMasValue = Math.Round(roundedMasValue);
            updates.mAs = roundedMasValue;
            updates.kVp = Convert.ToDouble(radioParams.kVp);
            updates.mA = Convert.ToDouble(radioParams.mA);
            updates.AECDensity = Convert.ToDouble(radioParams.AECDensity);
            updates.ExposureTechnic = this.getExposureTechniqueBDID("" + Convert.ToByte(radioParams.ExposureTechnic));
            updates.FocusSelection = this.getFocalSpotBDID("" + Convert.ToByte(radioParams.FocusSelection));
            updates.AECLock = radioParams.AECLock;
            updates.AECFilmscreen = this.getFilmScreenBDID("" + radioParams.AECFilmscreen);
            updates.AECFieldSelection = radioParams.AECFieldSelection;

            this.updateLastRadioParameters(updates);
            if (this.RadioParametersUpdated != null)
            {
                this.RadioParametersUpdated(this, new ObjectEventArgs<RadioSettingsUpdates>(updates));
            }
        }

        public delegate void SelectablesUpdatedHandler(object sender, EventArgs e);

        public event SelectablesUpdatedHandler SelectablesUpdated;

        /// <summary>
        /// Replays the current state to subscribers, for example after one subscribes late. Nothing
        /// is raised before a build, and each parameter event is raised only if a value has been
        /// stored.
        /// </summary>
        public void raiseCurrentSelectablesEvent()
        {
            if (this.isComplete())
            {
                if (this.SelectablesUpdated != null)
                {
                    this.SelectablesUpdated(this, new EventArgs());
                }
                if ((this.RadioParametersUpdated != null) && (lastRadioParameters != null))
                    this.RadioParametersUpdated(this, new ObjectEventArgs<RadioSettingsUpdates>(lastRadioParameters));

                if ((this.FluoroParametersUpdated != null) && (lastFluoroParameters != null))
                    this.FluoroParametersUpdated(this, new ObjectEventArgs<FluoroSettingsUpdates>(lastFluoroParameters));

                if ((this.SystemParametersUpdated != null) && (lastSystemParameters != null))
                    this.SystemParametersUpdated(this, new ObjectEventArgs<SystemSettingsUpdates>(lastSystemParameters));
            }
        }

        /// <summary>
        /// Per-area results of comparing the last generator values with myAPRToRestore. They are
        /// set by the updateLast... methods and combined by generateParametersChanged. Branches
        /// that match no known technique or ABS leave a flag unchanged.
        /// </summary>
        private bool fluoroSettingsAPRCompareIsSame = false;
        private bool radioSettingsAPRCompareIsSame = false;
        private bool systemSettingsAPRCompareIsSame = false;

        /// <summary>
        /// Latest translated values, replaced on each generator event. lastFluoroParameters is also
        /// changed in place by updateFluoroTimer.
        /// </summary>
        public FluoroSettingsUpdates lastFluoroParameters;
        public SystemSettingsUpdates lastSystemParameters;
        public RadioSettingsUpdates lastRadioParameters;
        public DAPSettingsUpdates lastDAPParameters;

        public delegate void FluoroParametersUpdatedHandler(object sender, ObjectEventArgs<FluoroSettingsUpdates> e);
        public event FluoroParametersUpdatedHandler FluoroParametersUpdated;

        public delegate void UpdateFluoroTimerHandler(object sender, ObjectEventArgs<FluoroSettingsUpdates> e);
        public event UpdateFluoroTimerHandler UpdateFluoroTimer;


        /// <summary>
        /// Turns a generator fluoroscopy report into database terms. The mode is mapped first
        /// because a mode change can switch tables. The table switch happens only once the
        /// workstation is known from a system report. ABS and magnification are mapped after any
        /// switch, so they use the new mode's table.
        /// </summary>
        private void EventUpdateFluoroscopyParameters(object sender, ObjectEventArgs<FluoroscopyParameters> e)
        {
            FluoroscopyParameters FluoroParams = e.myParam;
            FluoroSettingsUpdates updates = new FluoroSettingsUpdates();

            updates.Mode = this.getFluoroModeBDID(FluoroParams.Mode + "");
            if (this.lastSystemParameters != null)
            {
                // updates.Mode is null when the generator code is unmapped; it then differs
                // from a known last mode.
                if (this.lastFluoroParameters == null || Equals(updates.Mode, this.lastFluoroParameters.Mode) == false)
                {
                    string newWSID = this.lastSystemParameters.Workstation;
                    // The generator's own mode number is passed, since table MODEid values are
                    // generator IDs.
                    this.selectGoodTable(newWSID , FluoroParams.Mode+"");
                    if (this.SelectablesUpdated != null)
                        this.SelectablesUpdated(this, new EventArgs());
                }
            }
            updates.ABS = this.getABSBDID(FluoroParams.ABS + "");

            updates.Magnification = this.getMagnificationBDID(FluoroParams.Magnification + "");

            updates.PPS = Convert.ToDouble(FluoroParams.PPS);

            updates.kVp = Convert.ToDouble(FluoroParams.kVp);

            updates.mA = Convert.ToDouble(FluoroParams.mA);

            // IntervalTimer is split as seconds: example 135 gives 2 in currentMn and 15 in
            // currentSec. AccumulativeTimer is split as minutes with a fraction: 2.5 gives cumulMn
            // 2 and cumulSec 30. Convert.ToByte throws on results above 255.
            double secTotal = Convert.ToDouble(FluoroParams.AccumulativeTimer);
            double localtimerMn = Convert.ToDouble(FluoroParams.IntervalTimer);
            byte localcurrentSecTimer = Convert.ToByte(Math.Truncate(localtimerMn / 60));
            byte localcurrentMnTimer = Convert.ToByte((localtimerMn) - ((localcurrentSecTimer) * 60));

            byte localcumulMnTimer = Convert.ToByte(Math.Truncate(secTotal));
            double localcumulSec = (secTotal) - (localcumulMnTimer);
            byte localcumulSecTimer = Convert.ToByte(Math.Truncate(localcumulSec*60));

            updates.cumulMn = localcumulMnTimer ;
            updates.cumulSec = localcumulSecTimer ;
            updates.currentMn = localcurrentSecTimer;
            updates.currentSec = localcurrentMnTimer ;


            // Curves and dose level are kept as the generator's numbers, not mapped to database
            // IDs.
            updates.ABSCurve = FluoroParams.ABSCurve + "";
            updates.FluoroToRadkVCurveTransfert = FluoroParams.FluoroToRadkVCurveTransfert + "";
            updates.DoseLevel = FluoroParams.DoseLevel + "";


            this.updateLastFluoroParameters(updates);

            if (this.FluoroParametersUpdated != null)
            {
                this.FluoroParametersUpdated(this, new ObjectEventArgs<FluoroSettingsUpdates>(updates));
            }
        }

        public delegate void SetDetectorOrientationHandler(object sender, IntEventArgs e);

        public event SetDetectorOrientationHandler SetDetectorOrientation;

        /// <summary>
        /// Forwards only orientation 0 or 1. Any other value is dropped without raising the event.
        /// </summary>
        private void setDetectorOrientation(object sender, IntEventArgs e)
        {
            if (e.myParam == 0)
            {
                if (this.SetDetectorOrientation != null)
                {
                    this.SetDetectorOrientation(this, new IntEventArgs(0));
                }
            }
            else if (e.myParam == 1)
            {
                if (this.SetDetectorOrientation != null)
                {
                    this.SetDetectorOrientation(this, new IntEventArgs(1));
                }
            }
        }

        /// <summary>
        /// Answers the generator's orientation request. Real detector data is sent only when
        /// MachineType is 3; otherwise sendDetectorUpdate receives null and reports an unknown
        /// orientation.
        /// </summary>
        private void getDetectorOrientation(Object sender, EventArgs e)
        {
            DetectorInformation infos = myTableService.getDetectorInformation();
            if (myApp.settings.MachineType == 3)
            {
                    sendDetectorUpdate(infos);
            }
            else
            {
                sendDetectorUpdate(null);
            }
        }

        public delegate void CanFirePostExposureEventHandler(object sender, System.EventArgs e);
        public event CanFirePostExposureEventHandler CanFirePostExposureEvent;

        /// <summary>
        /// After X-rays end, queues two steps for the process manager. The first step either starts
        /// waiting, with a 3000 timeout, for an exposure or fluoro DAP answer when DAP is enabled,
        /// or finishes at once and allows the post-exposure event. The second step clears the
        /// timer, ends the process and allows the event. The DAP handler reports fluoroDAP answers
        /// through newAnswerReceived. The cancellation callback does nothing.
        /// </summary>
        private void XREnded(object sender, System.EventArgs e)
        {
            var processTimeoutOK = new Queue<PlatinumProcess.Execute>();

            processTimeoutOK.Enqueue(() =>
            {
                if (myGeneratorManager.isDAPEnabled())
                {
                    myProcessManager.resetPossibleAnswers();
                    myProcessManager.addPossibleAnswer((int)GeneratorService.readingValueConstants.exDap);
                    myProcessManager.addPossibleAnswer((int)GeneratorService.readingValueConstants.fluoroDAP);
                    myProcessManager.startProcessTimeout(3000);
                }
                else
                {
                    myProcessManager.endOfProcess();
                    if (CanFirePostExposureEvent != null)
                    {
                        CanFirePostExposureEvent(this, new System.EventArgs());
                    }
                }

            });
            processTimeoutOK.Enqueue(() =>
            {
                myProcessManager.resetProcessTimer();
                myProcessManager.endOfProcess();
                if (CanFirePostExposureEvent != null)
                {
                    CanFirePostExposureEvent(this, new System.EventArgs());
                }
            });

            this.myProcessManager.executeCompositeCommands(processTimeoutOK, "XREnded (CorrespondanceTables)", cancelled =>
            {
            });
        }

        /// <summary>
        /// Updates only the current fluoro timer, from a total in seconds. Example: 75 gives 1 in
        /// currentMn and 15 in currentSec. A null total converts to 0. If no fluoro report has
        /// arrived yet, an empty one is created so the timer can still be shown. Subscribers
        /// receive the shared lastFluoroParameters object.
        /// </summary>
        private void updateFluoroTimer(object sender, ObjectEventArgs<double?> e)
        {
            if (this.lastFluoroParameters == null)
                this.lastFluoroParameters = new FluoroSettingsUpdates();
            double totalTimer = Convert.ToDouble(e.myParam);
            byte localcurrentSecTimer = Convert.ToByte(Math.Truncate(totalTimer / 60));
            byte localcurrentMnTimer = Convert.ToByte((totalTimer) - localcurrentSecTimer * 60);

            this.lastFluoroParameters.currentMn = localcurrentSecTimer;
            this.lastFluoroParameters.currentSec = localcurrentMnTimer;

            if (this.UpdateFluoroTimer != null)
            {
                this.UpdateFluoroTimer(this, new ObjectEventArgs<FluoroSettingsUpdates>(this.lastFluoroParameters));
            }
        }

        /// <summary>
        /// The system part of an APR matches when the reported workstation equals the APR context's
        /// generator ID as text. The new values are stored in every case.
        /// </summary>
        private void updateLastSystemParameters(SystemSettingsUpdates updates)
        {
            if (this.myAPRToRestore != null)
            {
                string apr = this.myAPRToRestore.myContext.geneID + "";
                if (apr.Equals(updates.Workstation) == false)
                {
                    this.systemSettingsAPRCompareIsSame = false;
                }
                else
                {
                    this.systemSettingsAPRCompareIsSame = true;
                }
            }
            this.lastSystemParameters = updates;
        }

        /// <summary>
        /// Compares fluoro values only for an APR whose mode is set and differs from the database
        /// ID of generator mode 0. Mode, fluoro-to-radiography curve, magnification and ABS must
        /// all match; generator modes 2 and 4 also require the same PPS. The ABS-specific checks in
        /// compareABSValues then decide the result. For other APRs the flag is left as it was.
        /// </summary>
        private void updateLastFluoroParameters(FluoroSettingsUpdates updates)
        {
            if ((this.myAPRToRestore != null) && (this.myAPRToRestore.mode != null) && (this.myAPRToRestore.mode.Equals(this.getFluoroModeBDID("" + 0)) == false))
            {
                if (this.myAPRToRestore.mode.Equals(updates.Mode) == false || this.myAPRToRestore.curveRAD.Equals(updates.FluoroToRadkVCurveTransfert) == false || this.myAPRToRestore.mag.Equals(updates.Magnification) == false || this.myAPRToRestore.ABS.Equals(updates.ABS) == false)
                {
                    this.fluoroSettingsAPRCompareIsSame = false;
                }
                else
                {
                    if (this.myAPRToRestore.mode.Equals(this.getFluoroModeBDID("" + 2)) == true || this.myAPRToRestore.mode.Equals(this.getFluoroModeBDID("" + 4)) == true)
                    {
                        if (this.myAPRToRestore.PPS != updates.PPS)
                        {
                            this.fluoroSettingsAPRCompareIsSame = false;
                        }
                        else
                        {
                            this.compareABSValues(updates);
                        }
                    }
                    else
                    {
                        this.compareABSValues(updates);
                    }
                }
            }
            this.lastFluoroParameters = updates;
        }

        /// <summary>
        /// Compares what the APR's ABS setting fixes. Generator ABS 0 needs equal fluoro kV and mA,
        /// 2 needs equal ABS curve and dose level, and 1 needs curve, dose and mA. Any other ABS
        /// leaves the flag unchanged. The database IDs are found through getABSBDID on the current
        /// table.
        /// </summary>
        private void compareABSValues(FluoroSettingsUpdates updates)
        {
            if (this.myAPRToRestore.ABS.Equals(this.getABSBDID("" + 0)))
            {
                if ((this.myAPRToRestore.fKv != updates.kVp) || (this.myAPRToRestore.fMa != updates.mA))
                {
                    this.fluoroSettingsAPRCompareIsSame = false;
                }
                else
                {
                    this.fluoroSettingsAPRCompareIsSame = true;
                }
            }
            else
            {
                if (this.myAPRToRestore.ABS.Equals(this.getABSBDID("" + 2)))
                {
                    if ((this.myAPRToRestore.curveABS.Equals(updates.ABSCurve) == false) || (this.myAPRToRestore.doseLevel.Equals(updates.DoseLevel) == false))
                    {
                        this.fluoroSettingsAPRCompareIsSame = false;
                    }
                    else
                    {
                        this.fluoroSettingsAPRCompareIsSame = true;
                    }
                }
                else
                {
                    if (this.myAPRToRestore.ABS.Equals(this.getABSBDID("" + 1)))
                    {
                        if ((this.myAPRToRestore.curveABS.Equals(updates.ABSCurve) == false) || (this.myAPRToRestore.doseLevel.Equals(updates.DoseLevel) == false) || (this.myAPRToRestore.fMa != updates.mA))
                        {
                            this.fluoroSettingsAPRCompareIsSame = false;
                        }
                        else
                        {
                            this.fluoroSettingsAPRCompareIsSame = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Technique, kV and focal spot must match first. Then generator technique 0 compares mA
        /// and ms, 1 compares mAs, and 2 compares AEC density, mA, film screen and the three AEC
        /// fields. When the first three match but the technique is none of these, the flag is
        /// unchanged. The new values are stored in every case.
        /// </summary>
        private void updateLastRadioParameters(RadioSettingsUpdates updates)
        {
            if (this.myAPRToRestore != null)
            {
                if ((this.myAPRToRestore.exposureTechnique.Equals(updates.ExposureTechnic) == false) || (this.myAPRToRestore.kV != updates.kVp) || (this.myAPRToRestore.focalSpot.Equals(updates.FocusSelection) == false))
                {
                    this.radioSettingsAPRCompareIsSame = false;
                }
                else
                {
                    if (updates.ExposureTechnic.Equals(this.getExposureTechniqueBDID("" + 0)))
                    {
                        if ((this.myAPRToRestore.mA != updates.mA) || (this.myAPRToRestore.ms != updates.ms))
                        {
                            this.radioSettingsAPRCompareIsSame = false;
                        }
                        else
                        {
                            this.radioSettingsAPRCompareIsSame = true;
                        }
                    }
                    else
                    {
                        if (updates.ExposureTechnic.Equals(this.getExposureTechniqueBDID("" + 1)))
                        {
                            if (this.myAPRToRestore.mas != updates.mAs)
                            {
                                this.radioSettingsAPRCompareIsSame = false;
                            }
                            else
                            {
                                this.radioSettingsAPRCompareIsSame = true;
                            }
                        }
                        else
                        {
                            if (updates.ExposureTechnic.Equals(this.getExposureTechniqueBDID("" + 2)))
                            {
                                if ((this.myAPRToRestore.opacityDensity != updates.AECDensity) || (this.myAPRToRestore.mA != updates.mA) || (this.myAPRToRestore.filmScreen.Equals(updates.AECFilmscreen) == false) || (this.myAPRToRestore.centerAECEnabled != updates.AECFieldSelection.centerAEC) || (this.myAPRToRestore.leftAECEnabled != updates.AECFieldSelection.leftAEC) || (this.myAPRToRestore.rightAECEnabled != updates.AECFieldSelection.rightAEC))
                                {
                                    this.radioSettingsAPRCompareIsSame = false;
                                }
                                else
                                {
                                    this.radioSettingsAPRCompareIsSame = true;
                                }
                            }
                        }
                    }
                }
            }
            this.lastRadioParameters = updates;
        }


        public delegate void SystemParametersUpdatedHandler(object sender, ObjectEventArgs<SystemSettingsUpdates> e);
        public event SystemParametersUpdatedHandler SystemParametersUpdated;

        /// <summary>
        /// Turns a generator system report into database terms. When the workstation changes, or on
        /// the first report, the table for the new workstation and the last fluoro mode is
        /// selected. That mode is converted to a generator ID with the table still current before
        /// the switch. This runs only after a fluoro report exists, and before
        /// updateLastSystemParameters overwrites the previous workstation.
        /// </summary>
        private void EventUpdateSystemParameters(object sender, ObjectEventArgs<SystemParameter> e)
        {

             SystemParameter genSysParams = e.myParam;
             SystemSettingsUpdates updates = new SystemSettingsUpdates();

             updates.HousingHUPercentage = Convert.ToInt32(genSysParams.HousingHUPercentage);
            updates.AnodeHUPercentage = Convert.ToInt32(genSysParams.AnodeHUPercentage);
            updates.Workstation = genSysParams.Workstation + "";
            updates.XRaysForbidden = genSysParams.forbidXR;
            if (this.lastFluoroParameters != null)
            {
                if (this.lastSystemParameters == null || updates.Workstation.Equals(this.lastSystemParameters.Workstation) == false)
                {
                    string newWSID = updates.Workstation;
                    string newGeneModeID = this.getFluoroModeGeneID(this.lastFluoroParameters.Mode);
                    this.selectGoodTable(newWSID, newGeneModeID);
                    if (this.SelectablesUpdated != null)
                        this.SelectablesUpdated(this, new EventArgs());
                }
            }

            this.updateLastSystemParameters(updates);

            if (this.SystemParametersUpdated != null)
            {
                this.SystemParametersUpdated(this, new ObjectEventArgs<SystemSettingsUpdates>(updates));
            }
        }


        /// <summary>
        /// A report carrying a rate only raises DAPRateValue and stores nothing. A report carrying
        /// an accumulated value derives the last exposure from the previous accumulated value,
        /// stores both, tells the process manager a fluoroDAP answer arrived, and raises
        /// DAPParametersUpdated. A report with neither does nothing.
        /// </summary>
        private void EventUpdateDAPParapeters(object sender, ObjectEventArgs<DapParameters> e)
        {
            Unit mSecOfAirKRP = Units.Instance.none;
            Unit cm2 = Units.Instance.cm2;
            Unit AirKSurface = Units.Instance.mGy;

            DAPSettingsUpdates updates = new DAPSettingsUpdates();
            updates.DapTestValue = e.myParam.DapTestValue;
            updates.DapStatus = e.myParam.DapStatus;
            updates.DapTestResult = e.myParam.DapTestResult;
            if (e.myParam.DapRate != null)
            {
                double dapRate = Convert.ToDouble(e.myParam.DapRate);
                if (DAPRateValue != null)
                    DAPRateValue(this, new ObjectEventArgs<DoseValue>(new DoseValue(Units.Instance.mGy, Units.Instance.s, Units.Instance.cm2, dapRate)));
            }
            else
                if (e.myParam.DapAccumulated != null)
                {
                    int dapValue = Convert.ToInt32(e.myParam.DapAccumulated);
                    updates.DapAccumulated = new DoseValue(AirKSurface, mSecOfAirKRP, cm2, dapValue);
                    // Example: previous 120 and new 150 give a last exposure of 30. With no
                    // previous value, or a difference of zero or less such as after a reset, the
                    // whole accumulated value is used.
                    if (this.lastDAPParameters == null || this.lastDAPParameters.DapAccumulated == null)
                    {
                        updates.DapLastExposure = new DoseValue(AirKSurface, mSecOfAirKRP, cm2, dapValue);
                    }
                    else
                    {
                        int lastDose = dapValue - Convert.ToInt32(this.lastDAPParameters.DapAccumulated.value);

                        if (lastDose <= 0)
                        {
                            updates.DapLastExposure = new DoseValue(AirKSurface, mSecOfAirKRP, cm2, dapValue);
                        }
                        else
                        {
                            updates.DapLastExposure = new DoseValue(AirKSurface, mSecOfAirKRP, cm2, lastDose);
                        }
                    }
                    this.lastDAPParameters = updates;
                    myProcessManager.newAnswerReceived((int)GeneratorService.readingValueConstants.fluoroDAP, true);

                    
                    if (this.DAPParametersUpdated != null)
                    {
                        this.DAPParametersUpdated(this, new ObjectEventArgs<DAPSettingsUpdates>(this.lastDAPParameters));
                    }
                }
        }

        public delegate void DAPParametersUpdatedHandler(object sender, ObjectEventArgs<DAPSettingsUpdates> e);

        public event DAPParametersUpdatedHandler DAPParametersUpdated;

        public delegate void DAPRateValueHandler(object sender, ObjectEventArgs<DoseValue> e);

        public event DAPRateValueHandler DAPRateValue;

        /// <summary>
        /// Rebuilds the selectables only when the kV-mA state changes. The first event always
        /// counts as a change because the stored state starts as null.
        /// </summary>
        private void changeABSMode(object sender, BoolEventArgs e)
        {
            bool currentMode = e.myParam;

            if (currentMode != isKvMaEnabled)
            {
                this.isKvMaEnabled = e.myParam;
                this.buildCurrentSelectables();
            }
        }

        public delegate void displayPostMASHandler(object sender, ObjectEventArgs<double> e);
        public event displayPostMASHandler displayPostMAS;

        /// <summary>
        /// Rounds post-exposure mAs with the same five-character text rule as the radiography
        /// handler before raising it.
        /// </summary>
        private void postMASReceived(object sender, ObjectEventArgs<double> e)
        {

            double genePostMAS = e.myParam;
            String valuetmp = "" + genePostMAS;
            if (valuetmp.Count() >= 5)
            {
                genePostMAS = Math.Round(genePostMAS);
            }
            if (this.displayPostMAS != null)
            {
                this.displayPostMAS(this, new ObjectEventArgs<double>(genePostMAS));
            }
        }

        /// <summary>
        /// Handles the generator's workstation configuration and the saved one read at start-up.
        /// Any failure, such as a missing database half or a configuration that yields no tables,
        /// is logged rather than thrown. SelectablesUpdated is raised again here once the tables
        /// are complete.
        /// </summary>
        private void setGeneratorCorrespondanceIDs(object sender, ObjectEventArgs<GeneratorWorkstationsConfiguration> e)
        {
            GeneratorWorkstationsConfiguration result = e.myParam;
            try
            {
                this.updateGeneratorPart(result);
                if ((this.isComplete()) && (SelectablesUpdated != null))
                {
                    this.SelectablesUpdated(this, new EventArgs());
                }
            }
            catch (Exception e2)
            {
                this.myLogs.addLogEntry("Couldn't fill correspondance tables - Database or generator not ready" + PlatinumTools.getEntireExceptionMessage(e2), EventTypes.error);
            }
        }

        /// <summary>
        /// Updates the database workstations and rebuilds the correspondance tables
        /// </summary>
        /// <param name="ws">The workstations from the database</param>
        public void setDatabaseCorrespondanceIDs(Workstations ws)
        {
            if (this.databaseIDs != null)
            {
                this.databaseIDs.myWS = ws;
            }
            else
            {
                this.updateDatabasePart(PlatinumDataConnection.getGenFocalSpots(), PlatinumDataConnection.getGenExposureTechniques(), PlatinumDataConnection.getGenFluoroscopyABS(), PlatinumDataConnection.getGenFluoroscopyModes(), PlatinumDataConnection.getGenMagnifications(), PlatinumTools.getFilmScreensInstance(), ws, PlatinumDataConnection.getGenCurves(), PlatinumDataConnection.getGenCurves(), PlatinumDataConnection.getGenDoses());
            }
            if (this.generatorIDs != null)
            {
                this.buildCorrespondanceTables();
            }
            if (this.isComplete() && (this.SelectablesUpdated != null))
            {
                this.SelectablesUpdated(this, new EventArgs());
            }
        }

        /// <summary>
        /// Send the detector update to the generator
        /// </summary>
        /// <param name="infos">The detector informations</param>
        public void sendDetectorUpdate(DetectorInformation infos)
        {
            if (myGeneratorManager.isConnected())
            {
                if (infos == null)
                {
                    myGeneratorManager.sendDetectorUpdate((int)(Indico100Protocol.ReceptorOrientation.Unknown));
                    return;
                }
                if ((infos.position != (int)(BELVEVEXProtocol.DetectorPositionData.Inserted)) || (infos.presence != true))
                {
                    myGeneratorManager.sendDetectorUpdate((int)(Indico100Protocol.ReceptorOrientation.Unknown));
                    return;
                }
                else
                    if (infos.orientation == (int)(Indico100Protocol.ReceptorOrientation.Portrait))
                    {
                        myGeneratorManager.sendDetectorUpdate((int)(Indico100Protocol.ReceptorOrientation.Portrait));
                        return;
                    }
                    else
                        if (infos.orientation == (int)(Indico100Protocol.ReceptorOrientation.Landscape))
                        {
                            myGeneratorManager.sendDetectorUpdate((int)(Indico100Protocol.ReceptorOrientation.Landscape));
                            return;
                        }
            }
        }

        /// <summary>
        /// Increase or decrease the selected technique kVp
        /// </summary>
        /// <param name="fast">True if fast increasement</param>
        public void increaseKv(bool fast)
        {
            // Like the other step commands below, this is sent only while the generator is
            // connected and is silently ignored otherwise.
            if (this.myGeneratorManager.isConnected())
            {
                GeneratorService.SetkVpPlus(fast);
            }
        }

        public void decreaseKv(bool fast)
        {
            if (this.myGeneratorManager.isConnected())
            {
                GeneratorService.SetkVpMinus(fast);
            }
        }

        /// <summary>
        /// Increase or decrease the fluoroscopy kVp
        /// </summary>
        /// <param name="fast">True if fast increasement</param>
        public void increaseFKv(bool fast)
        {
            if (myGeneratorManager.isConnected())
            {
                GeneratorService.SetFluorokVpPlus(fast);
            }
        }

        public void decreaseFKv(bool fast)
        {
            if (myGeneratorManager.isConnected())
            {
                GeneratorService.SetFluorokVpMinus(fast);
            }
        }

        /// <summary>
        /// Increase or decrease the selected technique mA
        /// </summary>
        /// <param name="fast">True if fast increasement</param>
        public void increaseMa(bool fast)
        {
            if (myGeneratorManager.isConnected())
            {
                myGeneratorManager.SetmAPlus(fast);
            }
        }
        public void decreaseMa(bool fast)
        {
            if (myGeneratorManager.isConnected())
            {
                myGeneratorManager.SetmAMinus(fast);
            }
        }
        /// <summary>
        /// Increase or decrease the fluoroscopy mA
        /// </summary>
        /// <param name="fast">True if fast increasement</param>
        public void increaseFMa(bool fast)
        {
            if (myGeneratorManager.isConnected())
            {
                GeneratorService.SetFluoromAPlus(fast);
            }
        }
        public void decreaseFMa(bool fast)
        {
            if (myGeneratorManager.isConnected())
            {
                GeneratorService.SetFluoromAMinus(fast);
            }
        }
        /// <summary>
        /// Increase or decrease the selected technique mAs
        /// </summary>
        /// <param name="fast">True if fast increasement</param>
        public void increaseMas(bool fast)
        {
            if (myGeneratorManager.isConnected())
            {
                myGeneratorManager.SetmAsPlus(fast);
            }
        }
        public void decreaseMas(bool fast)
        {
            if (myGeneratorManager.isConnected())
            {
                myGeneratorManager.SetmAsMinus(fast);
            }
        }
        /// <summary>
        /// Increase or decrease the selected technique ms
        /// </summary>
        /// <param name="fast">True if fast increasement</param>
        public void increaseMs(bool fast)
        {
            if (myGeneratorManager.isConnected())
            {
                myGeneratorManager.SetmsPlus(fast);
            }
        }
        public void decreaseMs(bool fast)
        {
            if (myGeneratorManager.isConnected())
            {
                myGeneratorManager.SetmsMinus(fast);
            }
        }

        /// <summary>
        /// Increase or decrease the optical density in AEC
        /// </summary>
        /// <param name="current">The current optical density</param>
        public void increaseOD(double current)
        {
            // Steps AEC density up by one within -8 to 8. Example: 7 sends 8, while 8 sends
            // nothing. The current value is first converted to sbyte, which rounds a fractional
            // input.
            if (myGeneratorManager.isConnected())
            {
                sbyte testVal = Convert.ToSByte(current);
                if (testVal < 8)
                {
                    testVal++;
                    GeneratorService.SetAECDensity(testVal);
                }
            }
        }

        /// <summary>
        /// Steps AEC density down by one within -8 to 8. At -8 nothing is sent.
        /// </summary>
        public void decreaseOD(double current)
        {
            if (myGeneratorManager.isConnected())
            {
                sbyte testVal = Convert.ToSByte(current);
                if (testVal > -8)
                {
                    testVal--;
                    GeneratorService.SetAECDensity(testVal);
                }
            }
        }

        /// <summary>
        /// Increase or decrease the fluoro pulse rate per second
        /// </summary>
        public void increasePPS()
        {
            if (myGeneratorManager.isConnected())
            {
                GeneratorService.SetFluoroPPSPlus();
            }
        }

        public void decreasePPS()
        {
            if (this.myGeneratorManager.isConnected())
            {
                GeneratorService.SetFluoroPPSMinus();
            }
        }

        /// <summary>
        /// Change the current fluoro dose level
        /// </summary>
        /// <param name="args">The event args which contains the new current dose level</param>
        public void fluoroDoseChangeQuery(StringEventArgs args)
        {
            // The dose level is sent as given, as a generator number, with no table lookup; the
            // two curve queries below work the same way.
            if (this.myGeneratorManager.isConnected())
            {
                byte newDoseLevel = Convert.ToByte(args.myParam);
                GeneratorService.SetFluoroDoseLevel(newDoseLevel);
            }
        }

        /// <summary>
        /// Change the current exposure technique
        /// </summary>
        /// <param name="args">The event args which contains the new current exposure technique</param>
        public void exposureTechniqueChangeQuery(StringEventArgs args)
        {
            // Needs a built table. The database ID is mapped to the generator value, and an
            // unmapped ID becomes null, which Convert.ToByte turns into 0.
            if (isComplete() == true && this.myGeneratorManager.isConnected())
            {
                string geneID = this.getExposureTechniqueGeneID(args.myParam);
                byte geneExposureTechnique = Convert.ToByte(geneID);
                GeneratorService.SetExposureTechnic(geneExposureTechnique);
            }
        }

        /// <summary>
        /// Change the workstation
        /// </summary>
        /// <param name="geneID">The generator ID of the new workstation</param>
        public void workstationChangeQuery(byte geneID)
        {
            // Only workstations in the selectable set can be requested. Others are ignored.
            if (this.myGeneratorManager.isConnected() && selectable(geneID))
            {
                myGeneratorManager.SetWorkstation(geneID);
            }
        }

        /// <summary>
        /// Linear search of the selectable workstations by generator ID.
        /// </summary>
        private bool selectable(byte geneID)
        {
            foreach (var wsID in myWorkstationSelectables)
            {
                if (wsID.geneID == geneID)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Change the current ABS curve 
        /// </summary>
        /// <param name="args">The event args which contains the new ABS curve</param>
        public void absCurveChangeQuery(StringEventArgs args)
        {
            if ((this.myGeneratorManager.isConnected()))
            {
                byte geneABSCurve = Convert.ToByte(args.myParam);
                GeneratorService.SetFluoroABSCurve(geneABSCurve);
            }
        }

        /// <summary>
        /// Change the current fluoro to radiography transfer curve
        /// </summary>
        /// <param name="args">The event args which contains the new curve transfer</param>
        public void fluoroToRadCurveChangeQuery(StringEventArgs args)
        {
            if ((this.myGeneratorManager.isConnected()))
            {
                byte geneABSToRadCurve = Convert.ToByte(args.myParam);
                GeneratorService.SetFluoroToRadTransferCurve(geneABSToRadCurve);
            }
        }

        /// <summary>
        /// Change the current film screen
        /// </summary>
        /// <param name="args">The event args which contains the new film screen</param>
        public void filmScreenChangeQuery(StringEventArgs args)
        {
            if (isComplete() == true && (this.myGeneratorManager.isConnected()))
            {
                string geneFilmScreenID = this.getFilmScreenGeneID(args.myParam);
                byte geneFilmScreen = Convert.ToByte(geneFilmScreenID);
                GeneratorService.SetAECFilmScreen(geneFilmScreen);
            }
        }

        /// <summary>
        /// Change the current focal spot
        /// </summary>
        /// <param name="args">The event args which contains the new focal spot</param>
        public void focalSpotChangeQuery(StringEventArgs args)
        {
            if (isComplete() == true && (this.myGeneratorManager.isConnected()))
            {
                string geneFocalSpotID = this.getFocalSpotGeneID(args.myParam);
                byte geneFocalSpot = Convert.ToByte(geneFocalSpotID);
                myGeneratorManager.SetFocalSpot(geneFocalSpot);
            }
        }

        /// <summary>
        /// Change the current AEC fields
        /// </summary>
        /// <param name="args">The event args which contains the new field</param>
        public void AECFieldsChangeQuery(AECEventArgs args)
        {
            if ((this.myGeneratorManager.isConnected()))
            {
                GeneratorService.SetAECFields(args.myParam);
            }
        }

        /// <summary>
        /// Change the current magnification
        /// </summary>
        /// <param name="args">The event args which contains the new magnification</param>
        public void magnificationChangeQuery(StringEventArgs args)
        {
            if (isComplete() == true && (this.myGeneratorManager.isConnected()))
            {
                string geneMagnificationID = this.getMagnificationGeneID(args.myParam);
                // Convert.ToChar needs a string of exactly one character; a null or longer mapping
                // throws.
                char geneMagnification = Convert.ToChar(geneMagnificationID);
                GeneratorService.SetFluoroMag(geneMagnification);
            }
        }

        /// <summary>
        /// Change the current ABS
        /// </summary>
        /// <param name="args">The event args which contains the new ABS</param>
        public void absChangeQuery(StringEventArgs args)
        {
            if (isComplete() == true && (this.myGeneratorManager.isConnected()))
            {
                // Goes through getABSGeneID, so with kV-mA enabled any ABS other than "0" is sent
                // as 2.
                string geneID = getABSGeneID(args.myParam);
                byte geneABS = Convert.ToByte(geneID);
                GeneratorService.SetFluoroABS(geneABS);
            }
        }

        /// <summary>
        /// Change the current fluoro mode
        /// </summary>
        /// <param name="args">The event args which contains the new fluoro mode</param>
        public void pulseChangeQuery(StringEventArgs args)
        {
            if (isComplete() == true && (this.myGeneratorManager.isConnected()))
            {
                string geneFluoroModeID = this.getFluoroModeGeneID(args.myParam);
                byte geneFluoroMode = Convert.ToByte(geneFluoroModeID);
                GeneratorService.SetFluoroMode(geneFluoroMode);
            }
        }

        /// <summary>
        /// Change the AEC lock
        /// </summary>
        /// <param name="args">The event args which contains the lock state</param>
        public void lockChangeQuery(BoolEventArgs args)
        {
            if ((this.myGeneratorManager.isConnected()))
            {
                GeneratorService.SetAECLock(args.myParam);
            }
        }

        private delegate void Refresh();

        /// <summary>
        /// Reset the fluoro timer value
        /// </summary>
        public void fluoroResetQuery()
        {
            if (this.myGeneratorManager.isConnected())
            {
                GeneratorService.SetFluoroTimeReset();
            }
        }


        /// <summary>
        /// Reset the DAP value
        /// </summary>
        public void DAPResetQuery()
        {
            // Zeroes the stored accumulated and last-exposure values before requesting the reset.
            // The next accumulated reading is then measured against 0, so its full value counts as
            // the last exposure. DapLastExposure is always set together with DapAccumulated by the
            // DAP handler.
            if (this.myGeneratorManager.isConnected())
            {
                if ((this.lastDAPParameters != null) && (this.lastDAPParameters.DapAccumulated != null))
                {
                    this.lastDAPParameters.DapAccumulated.value = 0;
                    this.lastDAPParameters.DapLastExposure.value = 0;
                }
                myGeneratorManager.SetDAPReset();
            }
        }
    }
}
