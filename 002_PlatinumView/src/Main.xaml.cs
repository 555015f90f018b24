/*
 * Drives the console's main screen: a WPF page whose status flags feed its XAML bindings, which
 * swaps the exam page shown in its frame and turns table, generator, database and other-console
 * events into displayed state and popups. Service events arrive on other threads, so most handlers
 * hop to the UI thread through PlatinumTools.UIThreadExecution before touching properties or
 * controls. Construction takes two steps. The constructor subscribes to the service singletons and
 * shows the APR selection page. endOfInitialization, queued on the dispatcher, then builds the
 * other exam pages, raises MainInitialized and opens the table, generator and joystick links.
 * showExamPage alone records which page is shown, and its APRFrameStatus write, together with
 * tableReady, decides through setCorrectAPRSelectionEnabled whether APR mode selection is enabled.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using System.Windows.Forms.Integration;
using System.ComponentModel;
using System.ServiceModel;
using FBWF_Class;
using System.Linq;
using System.Windows.Threading;

namespace PlatinumView
{
    [CallbackBehavior(UseSynchronizationContext = false)]
    public partial class Main : Page, INotifyPropertyChanged
    {
        public bool areXRForbidden = false, areMAGForbidden = false;
        /// <summary>
        /// limitAlreadyReached limits the max-fluoroscopy popup to one per run.
        /// isDAPTestBeingProcessedUsed holds the last startup DAP test report and decides whether
        /// the DAP display is enabled.
        /// </summary>
        private bool fluoroTimerBlinking = false, fluoroDoseExceeded = false, limitAlreadyReached = false, isServiceKeyUsed, isDAPTestBeingProcessedUsed = false;
        private BackgroundWorkerTimerChecked buzzThread;
        private int gridFormatType;
        private bool generatorStatusIsLocked = false;
        private int gridSupportStatus = 0;
        private DateTime startToBuzzAt;
        private OtherConsoleManager distantConsole;
        private bool consoleMicroPressed = false;
        private RTSPPlayer ipCamera;
        private CommunicationsChain myComPage;
        private Window1 myMainWindow;
        private bool videoZoomed = false;
        /// <summary>
        /// One object reused by getWidgetsVisibility: each call refills it with the current set
        /// references and returns this same instance.
        /// </summary>
        private AvailabilityParameters myWidgetsVisibility;
        private bool blinkingAlignments, blinkingErrors, blinkingGrid, blinkingEmergency;
        private CassetteInformation lastCassetteInfo;
        private bool scopyXR = false, emergencyButtonEmergency = false, scopyHLF = false;
        /// <summary>
        /// Must exist before any showExamPage call or tableReady write, because
        /// setCorrectAPRSelectionEnabled calls this page directly without a null check.
        /// </summary>
        private APRSelectionPage myAPRSelectionPage;
        /// <summary>
        /// Null until endOfInitialization runs, like the stitching, sleeping and urology pages.
        /// BELVEVEXStartsStitching, BELVEVEXAbortsStitching, isStitchingRunning and
        /// canInterruptTomography each test for that.
        /// </summary>
        public TomographyForm myTomographyPage;
        public StitchingPage2 myStitchingPage;
        private SleepingConsolePage mySleepingConsolePage;
        private UrologyPage myUrologyPage;
        /// <summary>
        /// Each holds the latest window of its kind. A new table error or warning replaces the
        /// reference without closing the popup shown before.
        /// </summary>
        ErrorWindow warningErrorWindow, errorErrorWindow;
        /// <summary>
        /// Non-modal info popups kept so that the next report of the same kind can close them
        /// first, leaving at most one of each on screen.
        /// </summary>
        private ErrorWindow dapWarmupWindow, movePressWindow;
        /// <summary>
        /// These singletons are captured by field initializers, which run before the constructor
        /// body, so they exist when the constructor subscribes to their events.
        /// </summary>
        private App myApp = (App)Application.Current;
        private Logs myLogs = Logs.Instance;
        private TableService myTableManager = TableService.Instance;
        private GeneratorService myGeneratorManager = GeneratorService.Instance;
        private CorrespondanceTables myCorrespondanceTables = CorrespondanceTables.Instance;
        /// <summary>
        /// Receives the numeric answers reported by contextIsLoaded, workstationLoadingCancelled
        /// and generatorAPRLoaded.
        /// </summary>
        private PlatinumProcess myMainProcess = new PlatinumProcess(true);

        /// <summary>
        /// What the exam frame shows, as getStatus reports it: the other console's service and the
        /// table service refuse workstation presets while this console sleeps, and the other
        /// console may not take over while a stitching runs.
        /// </summary>
        private const int APR_SELECTION_DISPLAYED = 0, STITCHING_DISPLAYED = 1, TOMOGRAPHY_DISPLAYED = 2, UROLOGY_DISPLAYED = 3, SLEEPING_DISPLAYED = 6;
        /// <summary>
        /// Written only by showExamPage and returned by getStatus. It starts at the APR selection
        /// value, which matches the first page the constructor shows.
        /// </summary>
        private int currentStatus = APR_SELECTION_DISPLAYED;

        /// <summary>
        /// Raised once, from endOfInitialization, even when building the exam pages failed and was
        /// only logged.
        /// </summary>
        public event MainInitializedHandler MainInitialized;
        /// <summary>
        /// Raised on the UI thread each time the table reports a loaded context with a non-null ID.
        /// </summary>
        public event WorkstationLoadedHandler WorkstationLoaded;
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged with the name only. The value serves the UI trace line, formatted
        /// as time (HH:mm:ss.fff) | Main | View | name=value, for example "... | Main | View |
        /// tableReady=True". With no subscriber, neither the event nor the trace happens.
        /// </summary>
        void onPropertyChanged(string name, object value)
        {
            // Copied to a local so that a handler removed on another thread between the null check
            // and the call cannot leave the call on a null delegate.
            PropertyChangedEventHandler h = PropertyChanged;
            if (h != null)
            {
                h(this, new PropertyChangedEventArgs(name));
                Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Main | View | " + name + "=" + value);
            }
        }

        /// <summary>
        /// Each wrapper below first stores into its dependency property, so WPF bindings update,
        /// then raises PropertyChanged and traces the change. The getters read the dependency
        /// property back, not a field.
        /// </summary>
        public bool generatorReady
        {
            get { return (bool)GetValue(generatorReadyProperty); }
            set
            {
                SetValue(generatorReadyProperty, value); onPropertyChanged("generatorReady", value);
            }
        }

        /// <summary>
        /// Name of the popup element the APR selection page reports open, or an empty string. It is
        /// null until the first popup event because the property has no default metadata.
        /// </summary>
        public string openedPopup
        {
            get { return (string)GetValue(openedPopupProperty); }
            set
            {
                SetValue(openedPopupProperty, value); onPropertyChanged("openedPopup", value);
            }
        }

        public bool enableDetectorMovements
        {
            get { return (bool)GetValue(enableDetectorMovementsProperty); }
            set
            {
                SetValue(enableDetectorMovementsProperty, value);
                onPropertyChanged("enableDetectorMovements", value);
            }
        }

        public bool forbidCassetteEjection
        {
            get { return (bool)GetValue(forbidCassetteEjectionProperty); }
            set
            {
                SetValue(forbidCassetteEjectionProperty, value);
                onPropertyChanged("forbidCassetteEjection", value);
            }
        }

        public bool enableCollimatorModeChange
        {
            get { return (bool)GetValue(enableCollimatorModeChangeProperty); }
            set
            {
                SetValue(enableCollimatorModeChangeProperty, value);
                onPropertyChanged("enableCollimatorModeChange", value);
            }
        }

        public bool tableAutoKeyCollimatorMode
        {
            get { return (bool)GetValue(tableAutoKeyCollimatorModeProperty); }
            set
            {
                SetValue(tableAutoKeyCollimatorModeProperty, value);
                onPropertyChanged("tableAutoKeyCollimatorMode", value);
            }
        }

        public bool isScopyActive
        {
            get { return (bool)GetValue(isScopyActiveProperty); }
            set
            {
                SetValue(isScopyActiveProperty, value);
                onPropertyChanged("isScopyActive", value);
            }
        }

        public bool detectorPresent
        {
            get { return (bool)GetValue(detectorPresentProperty); }
            set
            {
                SetValue(detectorPresentProperty, value);
                onPropertyChanged("detectorPresent", value);
            }
        }

        public bool directModeEmergency
        {
            get { return (bool)GetValue(directModeEmergencyProperty); }
            set
            {
                SetValue(directModeEmergencyProperty, value);
                onPropertyChanged("directModeEmergency", value);
            }
        }

        public bool cassettePresent
        {
            get { return (bool)GetValue(cassettePresentProperty); }
            set
            {
                SetValue(cassettePresentProperty, value);
                onPropertyChanged("cassettePresent", value);
            }
        }

        public UInt16 currentCassetteCut
        {
            get { return (UInt16)GetValue(currentCassetteCutProperty); }
            set { SetValue(currentCassetteCutProperty, value); onPropertyChanged("currentCassetteCut", value); }
        }

        public UInt16 selectedNbCuts
        {
            get { return (UInt16)GetValue(selectedNbCutsProperty); }
            set { SetValue(selectedNbCutsProperty, value); onPropertyChanged("selectedNbCuts", value); }
        }

        /// <summary>
        /// Stays null until the table sends an imager type, since the property is registered
        /// without a default value.
        /// </summary>
        public Nullable<int> myImagerType
        {
            get { return (Nullable<int>)GetValue(myImagerTypeProperty); }
            set { SetValue(myImagerTypeProperty, value); onPropertyChanged("myImagerType", value); }
        }

        public bool lockScopyXR
        {
            get { return (bool)GetValue(lockScopyXRProperty); }
            set { SetValue(lockScopyXRProperty, value); onPropertyChanged("lockScopyXR", value); }
        }

        public bool BELVEVEX_MAGLocked
        {
            get { return (bool)GetValue(BELVEVEX_MAGLockedProperty); }
            set { SetValue(BELVEVEX_MAGLockedProperty, value); onPropertyChanged("BELVEVEX_MAGLocked", value); }
        }

        public bool graphyXR
        {
            get { return (bool)GetValue(graphyXRProperty); }
            set { SetValue(graphyXRProperty, value); onPropertyChanged("graphyXR", value); }
        }

        public bool tableReady
        {
            get { return (bool)GetValue(tableReadyProperty); }
            // The value is stored before setCorrectAPRSelectionEnabled runs, so its check reads
            // the new state. With the APR selection page shown (copy at 1), true enables mode
            // selection and false disables it.
            set { SetValue(tableReadyProperty, value); onPropertyChanged("tableReady", value); setCorrectAPRSelectionEnabled(); }
        }

        public bool isDAPEnabled
        {
            get { return (bool)GetValue(isDAPEnabledProperty); }
            set { SetValue(isDAPEnabledProperty, value); onPropertyChanged("isDAPEnabled", value); }
        }

        public bool IrisEnabled
        {
            get { return (bool)GetValue(IrisEnabledProperty); }
            set { SetValue(IrisEnabledProperty, value); onPropertyChanged("IrisEnabled", value); }
        }

        public int APRFrameStatus
        {
            get { return (int)GetValue(APRFrameStatusProperty); }
            // After storing, the value is mirrored into APRFrameStatusCopy and the selection state
            // is recomputed. showExamPage writes 1 for the APR selection page and 0 for any other
            // page; showing tomography, for example, gives 0 and disables mode selection.
            set { SetValue(APRFrameStatusProperty, value); onPropertyChanged("APRFrameStatus", value); APRFrameStatusCopy = APRFrameStatus; setCorrectAPRSelectionEnabled(); }
        }
        /// <summary>
        /// Plain-field mirror of APRFrameStatus, read by setCorrectAPRSelectionEnabled. Only the
        /// APRFrameStatus setter writes it, so it stays 0 until the first showExamPage call.
        /// </summary>
        private int APRFrameStatusCopy;

        /// <summary>
        /// What the stitching page and the sleeping console page ask the main screen to show: the
        /// focal position warning during a stitching, the grid information of the loaded step, and
        /// the wait for the other console's answer.
        /// </summary>
        public bool stitchingFocalWarning
        {
            get { return (bool)GetValue(stitchingFocalWarningProperty); }
            set { SetValue(stitchingFocalWarningProperty, value); onPropertyChanged("stitchingFocalWarning", value); }
        }

        public bool gridInformationDisplayed
        {
            get { return (bool)GetValue(gridInformationDisplayedProperty); }
            set { SetValue(gridInformationDisplayedProperty, value); onPropertyChanged("gridInformationDisplayed", value); }
        }

        public bool loadingDisplayed
        {
            get { return (bool)GetValue(loadingDisplayedProperty); }
            set { SetValue(loadingDisplayedProperty, value); onPropertyChanged("loadingDisplayed", value); }
        }

        /// <summary>
        /// These set properties store the value without raising PropertyChanged or tracing.
        /// Bindings still see a replaced set through the dependency property, but adding or
        /// removing items in place notifies nothing, since HashSet raises no change events.
        /// </summary>
        public HashSet<string> PPSAvailability
        {
            get { return (HashSet<string>)GetValue(PPSAvailabilityProperty); }
            set { SetValue(PPSAvailabilityProperty, value); }
        }

        public HashSet<string> MasAvailability
        {
            get { return (HashSet<string>)GetValue(MasAvailabilityProperty); }
            set { SetValue(MasAvailabilityProperty, value); }
        }

        public HashSet<string> FKvAvailability
        {
            get { return (HashSet<string>)GetValue(FKvAvailabilityProperty); }
            set { SetValue(FKvAvailabilityProperty, value); }
        }

        public HashSet<string> MaAvailability
        {
            get { return (HashSet<string>)GetValue(MaAvailabilityProperty); }
            set { SetValue(MaAvailabilityProperty, value); }
        }

        public HashSet<string> FMaAvailability
        {
            get { return (HashSet<string>)GetValue(FMaAvailabilityProperty); }
            set
            {
                SetValue(FMaAvailabilityProperty, value);
                // Unlike the other sets, this one is traced, with PlatinumTools.toString of the
                // set passed as the logged value.
                onPropertyChanged("FMaAvailability", PlatinumTools.toString(value));
            }
        }

        public HashSet<string> ABSCurveAvailability
        {
            get { return (HashSet<string>)GetValue(ABSCurveAvailabilityProperty); }
            set { SetValue(ABSCurveAvailabilityProperty, value); }
        }

        public HashSet<string> MsAvailability
        {
            get { return (HashSet<string>)GetValue(MsAvailabilityProperty); }
            set { SetValue(MsAvailabilityProperty, value); }
        }

        public HashSet<string> OdAvailability
        {
            get { return (HashSet<string>)GetValue(OdAvailabilityProperty); }
            set { SetValue(OdAvailabilityProperty, value); }
        }

        public HashSet<string> OdVisibility
        {
            get { return (HashSet<string>)GetValue(OdVisibilityProperty); }
            set { SetValue(OdVisibilityProperty, value); }
        }

        public HashSet<string> MaVisibility
        {
            get { return (HashSet<string>)GetValue(MaVisibilityProperty); }
            set { SetValue(MaVisibilityProperty, value); }
        }

        public HashSet<string> MsMasVisibility
        {
            get { return (HashSet<string>)GetValue(MsMasVisibilityProperty); }
            set { SetValue(MsMasVisibilityProperty, value); }
        }

        #region dependency properties
        /// <summary>
        /// Registered without metadata, so each property starts at its type's default: false for
        /// bool, 0 for int and UInt16, and null for string, int? and the HashSet properties. The
        /// constructor then replaces the HashSet nulls with empty sets.
        /// </summary>
        public static readonly DependencyProperty generatorReadyProperty = DependencyProperty.Register("generatorReady", typeof(bool), typeof(Main));
        public static readonly DependencyProperty openedPopupProperty = DependencyProperty.Register("openedPopup", typeof(string), typeof(Main));
        public static readonly DependencyProperty enableDetectorMovementsProperty = DependencyProperty.Register("enableDetectorMovements", typeof(bool), typeof(Main));
        public static readonly DependencyProperty forbidCassetteEjectionProperty = DependencyProperty.Register("forbidCassetteEjection", typeof(bool), typeof(Main));
        public static readonly DependencyProperty enableCollimatorModeChangeProperty = DependencyProperty.Register("enableCollimatorModeChange", typeof(bool), typeof(Main));
        public static readonly DependencyProperty tableAutoKeyCollimatorModeProperty = DependencyProperty.Register("tableAutoKeyCollimatorMode", typeof(bool), typeof(Main));
        public static readonly DependencyProperty isScopyActiveProperty = DependencyProperty.Register("isScopyActive", typeof(bool), typeof(Main));
        public static readonly DependencyProperty detectorPresentProperty = DependencyProperty.Register("detectorPresent", typeof(bool), typeof(Main));
        public static readonly DependencyProperty directModeEmergencyProperty = DependencyProperty.Register("directModeEmergency", typeof(bool), typeof(Main));
        public static readonly DependencyProperty cassettePresentProperty = DependencyProperty.Register("cassettePresent", typeof(bool), typeof(Main));
        public static readonly DependencyProperty currentCassetteCutProperty = DependencyProperty.Register("currentCassetteCut", typeof(UInt16), typeof(Main));
        public static readonly DependencyProperty selectedNbCutsProperty = DependencyProperty.Register("selectedNbCuts", typeof(UInt16), typeof(Main));
        public static readonly DependencyProperty myImagerTypeProperty = DependencyProperty.Register("myImagerType", typeof(Nullable<int>), typeof(Main));
        public static readonly DependencyProperty lockScopyXRProperty = DependencyProperty.Register("lockScopyXR", typeof(bool), typeof(Main));
        public static readonly DependencyProperty BELVEVEX_MAGLockedProperty = DependencyProperty.Register("BELVEVEX_MAGLocked", typeof(bool), typeof(Main));
        public static readonly DependencyProperty graphyXRProperty = DependencyProperty.Register("graphyXR", typeof(bool), typeof(Main));
        public static readonly DependencyProperty tableReadyProperty = DependencyProperty.Register("tableReady", typeof(bool), typeof(Main));
        public static readonly DependencyProperty isDAPEnabledProperty = DependencyProperty.Register("isDAPEnabled", typeof(bool), typeof(Main));
        public static readonly DependencyProperty IrisEnabledProperty = DependencyProperty.Register("IrisEnabled", typeof(bool), typeof(Main));
        public static readonly DependencyProperty APRFrameStatusProperty = DependencyProperty.Register("APRFrameStatus", typeof(int), typeof(Main));
        public static readonly DependencyProperty stitchingFocalWarningProperty = DependencyProperty.Register("stitchingFocalWarning", typeof(bool), typeof(Main));
        public static readonly DependencyProperty gridInformationDisplayedProperty = DependencyProperty.Register("gridInformationDisplayed", typeof(bool), typeof(Main));
        public static readonly DependencyProperty loadingDisplayedProperty = DependencyProperty.Register("loadingDisplayed", typeof(bool), typeof(Main));
        public static readonly DependencyProperty PPSAvailabilityProperty = DependencyProperty.Register("PPSAvailability", typeof(HashSet<string>), typeof(Main));
        public static readonly DependencyProperty MasAvailabilityProperty = DependencyProperty.Register("MasAvailability", typeof(HashSet<string>), typeof(Main));
        public static readonly DependencyProperty FKvAvailabilityProperty = DependencyProperty.Register("FKvAvailability", typeof(HashSet<string>), typeof(Main));
        public static readonly DependencyProperty MaAvailabilityProperty = DependencyProperty.Register("MaAvailability", typeof(HashSet<string>), typeof(Main));
        public static readonly DependencyProperty FMaAvailabilityProperty = DependencyProperty.Register("FMaAvailability", typeof(HashSet<string>), typeof(Main));
        public static readonly DependencyProperty ABSCurveAvailabilityProperty = DependencyProperty.Register("ABSCurveAvailability", typeof(HashSet<string>), typeof(Main));
        public static readonly DependencyProperty MsAvailabilityProperty = DependencyProperty.Register("MsAvailability", typeof(HashSet<string>), typeof(Main));
        public static readonly DependencyProperty OdAvailabilityProperty = DependencyProperty.Register("OdAvailability", typeof(HashSet<string>), typeof(Main));
        public static readonly DependencyProperty OdVisibilityProperty = DependencyProperty.Register("OdVisibility", typeof(HashSet<string>), typeof(Main));
        public static readonly DependencyProperty MaVisibilityProperty = DependencyProperty.Register("MaVisibility", typeof(HashSet<string>), typeof(Main));
        public static readonly DependencyProperty MsMasVisibilityProperty = DependencyProperty.Register("MsMasVisibility", typeof(HashSet<string>), typeof(Main));
        #endregion

        #region constructor
        /// <summary>
        /// Builds the page and joins it to the services. The exam pages that ask the main window
        /// for this page are built once the constructor has returned, then MainInitialized is
        /// raised.
        /// </summary>
        public Main(Window1 mainWindow)
        {
            try
            {
                // This throw lands in the catch below, so a null window is logged and the caller
                // still gets a page with no main window and no components.
                if (mainWindow == null)
                    throw new Exception("The Main page can't find the main window");
                myMainWindow = mainWindow;

                // Must run before any use of the XAML-named elements referenced below
                // (communicationsButton, cameraDisplayArea, examFrame).
                InitializeComponent();

                // Each set starts empty instead of at the dependency property's null default, so
                // getWidgetsVisibility hands out real sets from the start.
                PPSAvailability = new HashSet<string>();
                MasAvailability = new HashSet<string>();
                FKvAvailability = new HashSet<string>();
                MaAvailability = new HashSet<string>();
                FMaAvailability = new HashSet<string>();
                ABSCurveAvailability = new HashSet<string>();
                MsAvailability = new HashSet<string>();
                OdAvailability = new HashSet<string>();
                OdVisibility = new HashSet<string>();
                MaVisibility = new HashSet<string>();
                MsMasVisibility = new HashSet<string>();
                myWidgetsVisibility = new AvailabilityParameters();

                distantConsole = OtherConsoleManager.Instance;
                myComPage = mainWindow.getComPage();
                // The button that opens the communications page is red while one of its links is in error, green when all are OK.
                myComPage.CommunicationsInError += (s, a) => communicationsButton.SetResourceReference(Button.BackgroundProperty, a.myParam ? "redColor" : "greenColorDynamic");

                // Built before showExamPage and before any tableReady write, since both reach
                // setCorrectAPRSelectionEnabled, which calls this page.
                myAPRSelectionPage = new APRSelectionPage();
                // RestoreAPR and RestoreTableAPR leave this page in the frame. The tomography,
                // urology and stitching events switch the frame to their own exam page before
                // loading it.
                myAPRSelectionPage.RestoreAPR += aprRestoreQuery;
                myAPRSelectionPage.RestoreTableAPR += tableAPRRestoreQuery;
                myAPRSelectionPage.RestoreTomographyAPR += tomographyAPRRestoreQuery;
                myAPRSelectionPage.RestoreUrologyAPR += urologyAPRRestoreQuery;
                myAPRSelectionPage.StartStitchingAPRExam += stitchingAPRRestoreQuery;
                myAPRSelectionPage.popupOpens += popupOpened;
                myAPRSelectionPage.popupCloses += popupClosed;

                // Finding the database, a change in its content and newly updated selectables all
                // rebuild the detector and workstation lists, marshalled to the UI thread.
                myApp.DatabaseFound += widgetsDependance_BDDContent;
                myApp.DatabaseContentChanged += widgetsDependance_BDDContent;
                myCorrespondanceTables.SelectablesUpdated += widgetsDependance_BDDContent;
                myCorrespondanceTables.APRLoaded += generatorAPRLoaded;
                myTableManager.SocketConnexionEstablished += socketConnexionEstablished;
                myTableManager.SocketConnexionFailed += socketConnexionFailed;
                myTableManager.ContextLoadedEvent += contextIsLoaded;
                myTableManager.WorkstationLoadingCancelled += workstationLoadingCancelled;
                // Both events bind to the same method name. Overload resolution at each += picks
                // the workstationTableAPRQuery overload whose argument type fits that event's
                // delegate.
                myTableManager.RestoreCMTAPR += workstationTableAPRQuery;
                myTableManager.RestoreWSAPR += workstationTableAPRQuery;
                myTableManager.UnableDownloadingMetadata += metadataDownloadFailed;
                // The generator hardware link drives generatorReady and, on success, isDAPEnabled.
                myGeneratorManager.GeneratorHardwareCommunicationsEstablished += generatorHardwareCommunicationsEstablished;
                myGeneratorManager.GeneratorHardwareCommunicationsFailed += generatorHardwareCommunicationsFailed;
                // True shows the sleeping page, false goes back to APR selection.
                distantConsole.IsSleeping += consoleSleeping;
                // What the table, the generator and the other console report for the main screen
                myTableManager.BELVEVEXStartsStitching += BELVEVEXStartsStitching;
                myTableManager.BELVEVEXAbortsStitching += BELVEVEXAbortsStitching;
                // switchToDirectMode, like XRLocked, runs on the raising thread. Most other report
                // handlers marshal to the UI thread first.
                myTableManager.SwitchToDirectMode += switchToDirectMode;
                myTableManager.WaitingForMovePressed += waitingForMovePressed;
                myTableManager.TableError += tableError;
                myTableManager.UnresettableError += tableUnresettableError;
                myTableManager.TableWarning += tableWarning;
                myTableManager.ImagerTypeReceived += imagerTypeReceived;
                myTableManager.DetectorSupportPresenceChanged += detectorSupportPresenceChanged;
                myTableManager.CollimatorAutoKeyMode += collimatorAutoKeyMode;
                myGeneratorManager.GeneratorIsInError += generatorIsInError;
                myGeneratorManager.MaxScopyDurationReached += maxScopyDurationReached;
                myGeneratorManager.ScopyEmitted += scopyEmitted;
                myGeneratorManager.StartupDAPTestProcessing += startupDAPTestProcessing;
                // Both fluoroscopy events feed the same timer update, while DAPParametersUpdated
                // and DAPRateValue both write the DAP display's current value.
                myCorrespondanceTables.UpdateFluoroTimer += updateFluoroTimer;
                myCorrespondanceTables.FluoroParametersUpdated += updateFluoroTimer;
                myCorrespondanceTables.DAPParametersUpdated += DAPParametersUpdated;
                myCorrespondanceTables.DAPRateValue += DAPRateValue;
                distantConsole.MulticonsoleConfigurationProblem += multiconsoleConfigurationProblem;
                distantConsole.distantConsoleInitializationEnded += distantConsoleInitializationEnded;
                distantConsole.forbiddenMAGEvent += forbiddenMAG;
                distantConsole.XRLockedEvent += XRLocked;
                // The other console reports this one active against its configuration: it behaves as asleep.
                distantConsole.SimulateCurrentConsoleSleep += (s, a) => consoleSleeping(s, new BoolEventArgs(true));

                // The camera player draws into cameraDisplayArea and starts reading its stream
                // here, before the other exam pages exist.
                ipCamera = new RTSPPlayer(cameraDisplayArea, videoZoomed);
                ipCamera.readStream();

                // Sets APRFrameStatus to 1. tableReady is still false at this point, so mode
                // selection starts disabled until the table socket connects.
                showExamPage(myAPRSelectionPage, APR_SELECTION_DISPLAYED);

                // Queued: Window1 keeps this page (getInterface) only once the constructor returns.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Refresh(endOfInitialization));
            }
            catch (Exception ex)
            {
                // Failures are logged and not rethrown. Subscriptions made before the failing step
                // stay in place. The BeginInvoke above is the last step, so a failure anywhere
                // earlier leaves endOfInitialization unqueued: MainInitialized is not raised and
                // the links are not opened.
                myLogs.addLogEntry("Main page cannot initialize! - " + PlatinumTools.getEntireExceptionMessage(ex), EventTypes.error);
            }
        }

        /// <summary>
        /// Runs on the UI thread at Loaded priority. The tomography and urology pages' RestoreAPR
        /// events share the APR selection page's handler. The stitching and sleeping pages' flag
        /// events are marshalled before they set the display properties.
        /// </summary>
        private void endOfInitialization()
        {
            try
            {
                myTomographyPage = new TomographyForm();
                myTomographyPage.RestoreAPR += aprRestoreQuery;
                myTomographyPage.RestoreTomographyAPR += tomographyAPRRestoreQuery;
                myUrologyPage = new UrologyPage();
                myUrologyPage.RestoreAPR += aprRestoreQuery;
                myUrologyPage.RestoreUrologyAPR += urologyAPRRestoreQuery;
                myStitchingPage = new StitchingPage2(myMainWindow);
                myStitchingPage.StartStitchingAPRExam += stitchingAPRRestoreQuery;
                // These page events may be raised off the UI thread, so each flag is set inside a
                // UI-thread call before bindings read it.
                myStitchingPage.StitchingFocalWarning += (s, a) => PlatinumTools.UIThreadExecution(DispatcherPriority.Normal, new Refresh(() => { stitchingFocalWarning = a.myParam; }));
                myStitchingPage.DisplayGridInformation += (s, a) => PlatinumTools.UIThreadExecution(DispatcherPriority.Normal, new Refresh(() => { gridInformationDisplayed = a.myParam; }));
                mySleepingConsolePage = new SleepingConsolePage(myMainWindow);
                mySleepingConsolePage.DisplayLoading += (s, a) => PlatinumTools.UIThreadExecution(DispatcherPriority.Normal, new Refresh(() => { loadingDisplayed = a.myParam; }));

                // Fills the selectors now that the pages exist. It changes nothing while the
                // database is missing or the tables are incomplete; the later database events fill
                // them then.
                synchrone_BDDContent();
                // A console that starts inactive (multiconsoleMode 2) shows the sleeping page and its wake button.
                if (!myTableManager.isTableActive())
                    showExamPage(mySleepingConsolePage, SLEEPING_DISPLAYED);
            }
            catch (Exception ex)
            {
                myLogs.addLogEntry("Main page exam pages cannot initialize! - " + PlatinumTools.getEntireExceptionMessage(ex), EventTypes.error);
            }

            // Raised whatever happened in the try above, so subscribers may find some exam pages
            // still null.
            if (MainInitialized != null)
            {
                MainInitialized(this, new EventArgs());
            }

            // The handshake with the other console starts once this page listens to its answers.
            if (myApp.settings.multiconsoleMode != 0)
                distantConsole.startDistantConsoleCommunication();
            // The table, generator and joysticks links open as the communications page's buttons open them.
            myTableManager.openCommunications();
            // Opened after MainInitialized subscribers have run and after the constructor attached
            // its table and generator handlers, so the first connection reports reach this page.
            myGeneratorManager.InitializeGeneratorServiceConnexion();
            Joysticks.Instance.openPort();
        }
        #endregion

        #region exam pages
        /// <summary>
        /// Records the status before navigating, then writes APRFrameStatus, whose setter
        /// recomputes whether APR mode selection is enabled. Example: stitchingAPRRestoreQuery
        /// stores 1 here, writes 0 to APRFrameStatus, and mode selection turns off.
        /// </summary>
        private void showExamPage(Page page, int status)
        {
            currentStatus = status;
            examFrame.Navigate(page);
            // 1 while the frame shows the APR selection page
            APRFrameStatus = (status == APR_SELECTION_DISPLAYED) ? 1 : 0;
        }

        /// <summary>
        /// Hands the APR to restoreAPR without changing the shown page. The tomography and urology
        /// pages' RestoreAPR events end here as well.
        /// </summary>
        private void aprRestoreQuery(object sender, ObjectEventArgs<GeneratorAPR> e)
        {
            restoreAPR(e.myParam);
        }

        /// <summary>
        /// Applies a table configuration with no stated grid requirement (null), through the public
        /// restoreTableAPR.
        /// </summary>
        private void tableAPRRestoreQuery(object sender, ObjectEventArgs<TableConfiguration> e)
        {
            restoreTableAPR(e.myParam);
        }

        /// <summary>
        /// The frame switches to the tomography page first, then the page receives the protocol.
        /// Urology and stitching follow the same order.
        /// </summary>
        private void tomographyAPRRestoreQuery(object sender, ObjectEventArgs<Protocol> e)
        {
            showExamPage(myTomographyPage, TOMOGRAPHY_DISPLAYED);
            myTomographyPage.loadTomographyProtocol(e.myParam);
        }

        private void urologyAPRRestoreQuery(object sender, ObjectEventArgs<Protocol> e)
        {
            showExamPage(myUrologyPage, UROLOGY_DISPLAYED);
            myUrologyPage.loadUrologyProtocol(e.myParam);
        }

        private void stitchingAPRRestoreQuery(object sender, ObjectEventArgs<Procedure> e)
        {
            showExamPage(myStitchingPage, STITCHING_DISPLAYED);
            myStitchingPage.loadStitchingAPR(e.myParam);
        }

        private void popupOpened(object sender, RoutedEventArgs e)
        {
            // Keeps the name of the element that reported the popup, or an empty string when the
            // sender is not a FrameworkElement. Only one name is tracked, so popupClosed from any
            // popup clears it.
            openedPopup = (sender as FrameworkElement) != null ? ((FrameworkElement)sender).Name : "";
        }

        private void popupClosed(object sender, RoutedEventArgs e)
        {
            openedPopup = "";
        }

        private void consoleSleeping(object sender, BoolEventArgs e)
        {
            // The flag may arrive on another thread. On the UI thread, true shows the sleeping
            // page and false returns to APR selection, whatever exam page was shown before.
            // SimulateCurrentConsoleSleep also lands here, with true.
            PlatinumTools.UIThreadExecution(DispatcherPriority.Normal, new Refresh(() =>
            {
                if (e.myParam)
                    showExamPage(mySleepingConsolePage, SLEEPING_DISPLAYED);
                else
                    showExamPage(myAPRSelectionPage, APR_SELECTION_DISPLAYED);
            }));
        }

        /// <summary>
        /// The pages reached from the main screen: each one's back button shows Main again.
        /// Administration is entered through the password page.
        /// </summary>
        private void administrationButton_Click(object sender, RoutedEventArgs e)
        {
            myMainWindow.ShowPasswordFrame();
        }

        private void communicationsButton_Click(object sender, RoutedEventArgs e)
        {
            myMainWindow.ShowComChainFrame();
        }

        private void playerButton_Click(object sender, RoutedEventArgs e)
        {
            myMainWindow.ShowPlayerFrame();
        }
        #endregion

        #region workstation and detector selection
        private void widgetsDependance_BDDContent(object sender, EventArgs e)
        {
            // Service events arrive off the UI thread. The rebuild runs on it because it fills
            // selector controls.
            PlatinumTools.UIThreadExecution(DispatcherPriority.Normal, new Refresh(synchrone_BDDContent));
        }

        /// <summary>
        /// Lists the detectors of the database, then the selectable workstations of the selected
        /// detector.
        /// </summary>
        private void synchrone_BDDContent()
        {
            // Nothing is listed until the database is found and the correspondence tables are
            // complete. A later DatabaseFound, DatabaseContentChanged or SelectablesUpdated event
            // tries again.
            if (!myApp.isDatabaseFound() || !myCorrespondanceTables.isComplete())
                return;
            // The connection is closed in the finally, so a failed listing is logged and still
            // releases it.
            PlatinumDataConnection myConn = DatabaseManager.Instance.getDatabaseConnection(false);
            try
            {
                detectorSelector.connectToDB(PlatinumIDs.PlatinumImagers.getDBResources(myConn.getImagers()));
                // With no detector selected, the workstation list is left as it was. The
                // detector's myId goes through Convert.ToInt32, and the workstations are offered
                // together with the subset the correspondence tables mark selectable.
                if (detectorSelector.Selection != null)
                {
                    Workstations workstations = myConn.getWorkstationsByImager(Convert.ToInt32(detectorSelector.Selection.myId), false);
                    workstationSelector.connectToDB(workstations, myCorrespondanceTables.getSelectableWS(workstations));
                }
            }
            catch (Exception ex)
            {
                myLogs.addLogEntry("Unable to handle BDD update (main page) - " + PlatinumTools.getEntireExceptionMessage(ex), EventTypes.error);
            }
            finally
            {
                DatabaseManager.Instance.closeDatabaseConnection(myConn);
            }
        }

        private void detectorSelectionChanged(object sender, RoutedEventArgs e)
        {
            // A new detector rebuilds both lists, so the workstation list follows the selected
            // detector.
            synchrone_BDDContent();
        }

        /// <summary>
        /// Loads the context of the selected workstation and detector on the table.
        /// </summary>
        private void workstationSelectionChanged(object sender, RoutedEventArgs e)
        {
            // Both selections are needed to build the ImagerExamID, and a missing one ends the
            // call without a message.
            if (workstationSelector.Selection == null || detectorSelector.Selection == null)
                return;
            PlatinumDataConnection myConn = DatabaseManager.Instance.getDatabaseConnection(false);
            try
            {
                ImagerExamID selected = new ImagerExamID(workstationSelector.Selection.myId, Convert.ToInt32(detectorSelector.Selection.myId));
                // A context that is not found or not selectable is dropped by
                // tryLoadingUniqueContext without any message. The load result arrives later,
                // through contextIsLoaded.
                tryLoadingUniqueContext(myConn.getContextByID(selected));
            }
            catch (Exception ex)
            {
                myLogs.addLogEntry("Unable to load the selected workstation - " + PlatinumTools.getEntireExceptionMessage(ex), EventTypes.error);
            }
            finally
            {
                DatabaseManager.Instance.closeDatabaseConnection(myConn);
            }
        }

        /// <summary>
        /// Asks the table to load the context when it exists and its workstation can be selected.
        /// Returns the context asked for, or null when nothing was asked.
        /// </summary>
        public ImagerExamContext tryLoadingUniqueContext(ImagerExamContext uniqueContext)
        {
            // Refuses a null context, and any context whose workstation ID is absent from the
            // selectable workstations. The return value only says that a load was asked for;
            // success or failure arrives later through ContextLoadedEvent.
            if (uniqueContext == null || !WorkstationID.Contains(myCorrespondanceTables.getWorkstationsSelectables(), uniqueContext.myID))
                return null;
            myTableManager.loadContext(uniqueContext.myID);
            return uniqueContext;
        }
        #endregion

        #region services events
        private void contextIsLoaded(object sender, ObjectEventArgs<ImagerExamID> e)
        {
            PlatinumTools.UIThreadExecution(DispatcherPriority.Normal, new Refresh(() =>
            {
                // A non-null ID reports answer 5 and then raises WorkstationLoaded. A null ID
                // reports 58 and raises nothing.
                if (e.myParam != null)
                {
                    myMainProcess.newAnswerReceived(5, true);
                    if (WorkstationLoaded != null)
                        WorkstationLoaded(this, new EventArgs());
                }
                else
                {
                    myMainProcess.newAnswerReceived(58, true);
                }
            }));
        }

        private void workstationLoadingCancelled(object sender, EventArgs e)
        {
            // Reports answer 35 to myMainProcess, on the UI thread like the other answers.
            PlatinumTools.UIThreadExecution(DispatcherPriority.Normal, new Refresh(() => { myMainProcess.newAnswerReceived(35, true); }));
        }

        private void generatorAPRLoaded(object sender, BoolEventArgs e)
        {
            // A loaded generator APR (true) reports 33; a failed one (false) reports 34.
            PlatinumTools.UIThreadExecution(DispatcherPriority.Normal, new Refresh(() => { myMainProcess.newAnswerReceived(e.myParam ? 33 : 34, true); }));
        }

        /// <summary>
        /// A workstation asks for a table position: it is applied as a table APR.
        /// </summary>
        private void workstationTableAPRQuery(object sender, ObjectEventArgs<TableConfiguration> e)
        {
            PlatinumTools.UIThreadExecution(DispatcherPriority.Normal, new Refresh(() => { restoreTableAPR(e.myParam); }));
        }

        private void workstationTableAPRQuery(object sender, ObjectEventArgs<CMTAPR> e)
        {
            // A CMTAPR without apr is ignored, and this check runs on the raising thread before
            // any marshalling. The grid requirement travels with the configuration into
            // restoreTableAPR.
            if (e.myParam.apr != null)
                PlatinumTools.UIThreadExecution(DispatcherPriority.Normal, new Refresh(() => { restoreTableAPR(e.myParam.apr, e.myParam.gridIsNeeded); }));
        }

        /// <summary>
        /// The tomosynthesis metadata could not be downloaded: the operator retries or cancels.
        /// </summary>
        private void metadataDownloadFailed(object sender, StringEventArgs e)
        {
            PlatinumTools.UIThreadExecution(DispatcherPriority.Normal, new Refresh(() =>
            {
                ErrorWindow retry = new ErrorWindow(ErrorWindow.Buttons.YesNo, ErrorWindow.Icons.Attention, e.myParam, myApp.myLanguageSettings.traductions.TomosynthesisGroupBox, ErrorWindow.PopupKinds.Modal);
                retry.ResultAvailable += (win, result) =>
                {
                    // Only Yes retries the download. Any other result the window reports cancels
                    // the tomosynthesis.
                    if (result.myParam == ErrorWindow.Results.Yes)
                        myTableManager.HMIRetriesMetadataDownload();
                    else
                        myTableManager.HMICancelsTomosynthesis();
                };
                PopupWindowsManager.Instance.displayWindow(retry);
            }));
        }

        private void socketConnexionEstablished(object sender, EventArgs e)
        {
            // The tableReady setter also re-evaluates APR mode selection, so a connection enables
            // it while the APR page shows and a failure disables it.
            PlatinumTools.UIThreadExecution(DispatcherPriority.Normal, new Refresh(() => { tableReady = true; }));
        }

        private void socketConnexionFailed(object sender, EventArgs e)
        {
            PlatinumTools.UIThreadExecution(DispatcherPriority.Normal, new Refresh(() => { tableReady = false; }));
        }

        private void generatorHardwareCommunicationsEstablished(object sender, EventArgs e)
        {
            // DAP availability is read again on every successful connect. A failure clears
            // generatorReady but leaves isDAPEnabled as it was.
            PlatinumTools.UIThreadExecution(DispatcherPriority.Normal, new Refresh(() => { generatorReady = true; isDAPEnabled = myGeneratorManager.isDAPEnabled(); }));
        }

        private void generatorHardwareCommunicationsFailed(object sender, BoolEventArgs e)
        {
            PlatinumTools.UIThreadExecution(DispatcherPriority.Normal, new Refresh(() => { generatorReady = false; }));
        }
        #endregion

        #region table, generator and other console reports
        /// <summary>
        /// The BELVEVEX starts a stitching exam: the stitching page takes its steps, direction and
        /// TOD, and the stitching context TableService chose for it (toLoad) is loaded.
        /// </summary>
        private void BELVEVEXStartsStitching(object sender, ObjectEventArgs<BELVEVEXStitching> e)
        {
            PlatinumTools.UIThreadExecution(DispatcherPriority.Normal, new Refresh(() =>
            {
                // Until endOfInitialization has built the stitching page, the report is dropped
                // without any message.
                if (myStitchingPage == null)
                    return;
                showExamPage(myStitchingPage, STITCHING_DISPLAYED);
                myStitchingPage.loadStitchingAPR(e.myParam);
                // The context is asked for only after the page holds the stitching. A null or
                // unselectable toLoad leaves the current context.
                tryLoadingUniqueContext(e.myParam.toLoad);
            }));
        }

        /// <summary>
        /// The BELVEVEX aborts its plan: the stitching is cancelled and the tracking context
        /// TableService gives is loaded again.
        /// </summary>
        private void BELVEVEXAbortsStitching(object sender, ObjectEventArgs<ImagerExamContext> e)
        {
            PlatinumTools.UIThreadExecution(DispatcherPriority.Normal, new Refresh(() =>
            {
                // Cancelling is skipped while the page does not exist, but the frame still returns
                // to APR selection and the context is still asked for.
                if (myStitchingPage != null)
                    myStitchingPage.cancelExam();
                showExamPage(myAPRSelectionPage, APR_SELECTION_DISPLAYED);
                // A null context from the table is turned into no load by tryLoadingUniqueContext.
                tryLoadingUniqueContext(e.myParam);
            }));
        }

        /// <summary>
        /// A direct mode context is loaded on an aligned table: the alignments are released, as
        /// loadDirectModeContextImmediatly does, and the table's alignment report ends the wait.
        /// </summary>
        private void switchToDirectMode(object sender, EventArgs e)
        {
            // Runs on the raising thread and touches no UI element.
            myTableManager.setInDirectMode();
        }

        /// <summary>
        /// Shows, while the table waits for the move press, how to go on: the alignments
        /// instructions when the press aligns the axes, the table APR ones otherwise.
        /// </summary>
        private void waitingForMovePressed(object sender, BoolEventArgs e, bool concernsAlignment)
        {
            PlatinumTools.UIThreadExecution(DispatcherPriority.Normal, new Refresh(() =>
            {
                // The previous instructions window, if any, is closed first, so at most one stays
                // open. A false flag only closes it.
                if (movePressWindow != null)
                    PopupWindowsManager.Instance.tryClosePopup(movePressWindow);
                movePressWindow = null;
                if (!e.myParam)
                    return;
                LangModel lang = myApp.myLanguageSettings.traductions;
                // The extra concernsAlignment argument picks the text pair: the alignment
                // instructions when true, the table APR instructions when false.
                movePressWindow = concernsAlignment
                    ? new ErrorWindow(ErrorWindow.Buttons.None, ErrorWindow.Icons.Info, lang.tableAlignmentsInstructions, lang.tableAlignmentsInstructionsTitle, ErrorWindow.PopupKinds.NonModal)
                    : new ErrorWindow(ErrorWindow.Buttons.None, ErrorWindow.Icons.Info, lang.tableAPRInstructions, lang.tableAPRInstructionsTitle, ErrorWindow.PopupKinds.NonModal);
                PopupWindowsManager.Instance.displayWindow(movePressWindow);
            }));
        }

        /// <summary>
        /// A table error the operator resets: until the OK, TableService keeps reporting the table
        /// in error to the generator (tableErrorDisplayed).
        /// </summary>
        private void tableError(object sender, StringEventArgs e)
        {
            PlatinumTools.UIThreadExecution(DispatcherPriority.Normal, new Refresh(() =>
            {
                errorErrorWindow = new ErrorWindow(ErrorWindow.Buttons.OK, ErrorWindow.Icons.Attention, e.myParam, myApp.myLanguageSettings.traductions.tableErrorMessageTitle, ErrorWindow.PopupKinds.Modal);
                // Whatever result this window reports calls resetError. Each window keeps its own
                // handler, so every table error popup shown sends its own reset.
                errorErrorWindow.ResultAvailable += (win, result) => { myTableManager.resetError(); };
                PopupWindowsManager.Instance.displayWindow(errorErrorWindow);
            }));
        }

        /// <summary>
        /// A table error the operator cannot reset from here (ETxxx : text).
        /// </summary>
        private void tableUnresettableError(object sender, StringEventArgs e)
        {
            PlatinumTools.UIThreadExecution(DispatcherPriority.Normal, new Refresh(() =>
            {
                // Same window as tableError but with no result handler, so closing it resets
                // nothing. It also replaces errorErrorWindow's reference.
                errorErrorWindow = new ErrorWindow(ErrorWindow.Buttons.OK, ErrorWindow.Icons.Attention, e.myParam, myApp.myLanguageSettings.traductions.tableErrorMessageTitle, ErrorWindow.PopupKinds.Modal);
                PopupWindowsManager.Instance.displayWindow(errorErrorWindow);
            }));
        }

        /// <summary>
        /// Why the table refuses what was asked (WTxxx : text).
        /// </summary>
        private void tableWarning(object sender, StringEventArgs e)
        {
            PlatinumTools.UIThreadExecution(DispatcherPriority.Normal, new Refresh(() =>
            {
                // Info icon instead of attention, and closing it sends nothing back to the table.
                warningErrorWindow = new ErrorWindow(ErrorWindow.Buttons.OK, ErrorWindow.Icons.Info, e.myParam, myApp.myLanguageSettings.traductions.tableErrorMessageTitle, ErrorWindow.PopupKinds.Modal);
                PopupWindowsManager.Instance.displayWindow(warningErrorWindow);
            }));
        }

        /// <summary>
        /// A generator error. A latching one holds the generator until the operator acknowledges
        /// it: the OK of the popup sends the acknowledge (GeneratorService.fatalErrorAcknowledge).
        /// </summary>
        private void generatorIsInError(object sender, GeneratorErrorArgs e)
        {
            PlatinumTools.UIThreadExecution(DispatcherPriority.Normal, new Refresh(() =>
            {
                ErrorWindow geneError = new ErrorWindow(ErrorWindow.Buttons.OK, ErrorWindow.Icons.Attention, e.message, myApp.myLanguageSettings.traductions.geneErrorMessageTitle, ErrorWindow.PopupKinds.Modal);
                // A non-latching error gets no handler, so its OK only closes the popup.
                if (e.latching)
                    geneError.ResultAvailable += (win, result) => { myGeneratorManager.fatalErrorAcknowledge(); };
                PopupWindowsManager.Instance.displayWindow(geneError);
            }));
        }

        private void imagerTypeReceived(object sender, IntEventArgs e)
        {
            PlatinumTools.UIThreadExecution(DispatcherPriority.Normal, new Refresh(() => { myImagerType = e.myParam; }));
        }

        private void detectorSupportPresenceChanged(object sender, BoolEventArgs e)
        {
            PlatinumTools.UIThreadExecution(DispatcherPriority.Normal, new Refresh(() => { detectorPresent = e.myParam; }));
        }

        private void collimatorAutoKeyMode(object sender, BoolEventArgs e)
        {
            PlatinumTools.UIThreadExecution(DispatcherPriority.Normal, new Refresh(() => { tableAutoKeyCollimatorMode = e.myParam; }));
        }

        /// <summary>
        /// Both consoles are set up the same way (both in control, or both on the same
        /// workstation).
        /// </summary>
        private void multiconsoleConfigurationProblem(object sender, EventArgs e)
        {
            PlatinumTools.UIThreadExecution(DispatcherPriority.Normal, new Refresh(() =>
            {
                // The window title is a fixed string; only the message text comes from the
                // language settings.
                PopupWindowsManager.Instance.displayWindow(new ErrorWindow(ErrorWindow.Buttons.OK, ErrorWindow.Icons.Attention, myApp.myLanguageSettings.traductions.distantConsoleConfigurationError, "PlatinumView encountered a problem", ErrorWindow.PopupKinds.Modal));
            }));
        }

        /// <summary>
        /// Once the first handshake with the other console has ended, its workstation link, MAG
        /// and X-ray locks are asked for (each sender does nothing when the link is not up).
        /// </summary>
        private void distantConsoleInitializationEnded(object sender, EventArgs e)
        {
            // Runs on the raising thread and touches no UI element.
            distantConsole.askIfWorkstationCommunicationEstablished();
            distantConsole.askIfMAGForbidden();
            distantConsole.askForXRLocked();
        }

        private void forbiddenMAG(object sender, BoolEventArgs e)
        {
            PlatinumTools.UIThreadExecution(DispatcherPriority.Normal, new Refresh(() => { BELVEVEX_MAGLocked = e.myParam; }));
        }

        /// <summary>
        /// The other console locks (or frees) the X-rays of this one.
        /// </summary>
        private void XRLocked(object sender, BoolEventArgs e)
        {
            // Runs on the raising thread and passes the flag straight to forbidXRays.
            myGeneratorManager.forbidXRays(e.myParam);
        }

        /// <summary>
        /// The fluoroscopy times: the current run and the cumulated time, in minutes and seconds.
        /// </summary>
        private void updateFluoroTimer(object sender, ObjectEventArgs<FluoroSettingsUpdates> e)
        {
            PlatinumTools.UIThreadExecution(DispatcherPriority.Normal, new Refresh(() =>
            {
                // Serves both UpdateFluoroTimer and FluoroParametersUpdated. The four counters are
                // copied as received, for example currentMn 2 and currentSec 5 for the current
                // run.
                fluoroTimer.CurrentMn = e.myParam.currentMn;
                fluoroTimer.CurrentS = e.myParam.currentSec;
                fluoroTimer.CumulMn = e.myParam.cumulMn;
                fluoroTimer.CumulS = e.myParam.cumulSec;
            }));
        }

        private void fluoroTimer_resetPushed(object sender, RoutedEventArgs e)
        {
            // Only the reset query is sent. Unlike the DAP reset, the timer display is not cleared
            // here.
            myCorrespondanceTables.fluoroResetQuery();
        }

        /// <summary>
        /// The last exposure's DAP and the DAP accumulated by the generator.
        /// </summary>
        private void DAPParametersUpdated(object sender, ObjectEventArgs<DAPSettingsUpdates> e)
        {
            PlatinumTools.UIThreadExecution(DispatcherPriority.Normal, new Refresh(() =>
            {
                // This handler and DAPRateValue both write the current value, so the display shows
                // whichever report came last.
                dapDisplay.displayCurrentValue(e.myParam.DapLastExposure);
                dapDisplay.displayCumulativeValue(e.myParam.DapAccumulated);
            }));
        }

        /// <summary>
        /// The DAP rate during fluoroscopy.
        /// </summary>
        private void DAPRateValue(object sender, ObjectEventArgs<DoseValue> e)
        {
            PlatinumTools.UIThreadExecution(DispatcherPriority.Normal, new Refresh(() => { dapDisplay.displayCurrentValue(e.myParam); }));
        }

        private void dapDisplay_resetPushed(object sender, RoutedEventArgs e)
        {
            // The query goes out first, then the display is cleared without waiting for an answer.
            myCorrespondanceTables.DAPResetQuery();
            dapDisplay.resetDisplay();
        }

        /// <summary>
        /// Past the longest fluoroscopy run the generator reports it on every refresh until the
        /// fluoroscopy stops: the operator is told once a run.
        /// </summary>
        private void maxScopyDurationReached(object sender, EventArgs e)
        {
            PlatinumTools.UIThreadExecution(DispatcherPriority.Normal, new Refresh(() =>
            {
                // Example: the limit is reached during a run, so the popup shows and the flag
                // becomes true. The repeated reports of that run are dropped here. The next
                // scopyEmitted(true) clears the flag, so the next run's limit shows the popup
                // again.
                if (limitAlreadyReached)
                    return;
                limitAlreadyReached = true;
                PopupWindowsManager.Instance.displayWindow(new ErrorWindow(ErrorWindow.Buttons.OK, ErrorWindow.Icons.Attention, myApp.myLanguageSettings.traductions.maxFluoroDurationReached, myApp.myLanguageSettings.traductions.fluoroTimerTitle, ErrorWindow.PopupKinds.Modal));
            }));
        }

        private void scopyEmitted(object sender, BoolEventArgs e)
        {
            PlatinumTools.UIThreadExecution(DispatcherPriority.Normal, new Refresh(() =>
            {
                // Only the start of an emission (true) re-arms the popup; a false report leaves
                // the flag as it is.
                if (e.myParam)
                    limitAlreadyReached = false;
            }));
        }

        /// <summary>
        /// While the generator tests its DAP at start, the DAP cannot be reset and the operator is
        /// told the DAP warms up.
        /// </summary>
        private void startupDAPTestProcessing(object sender, BoolEventArgs e)
        {
            PlatinumTools.UIThreadExecution(DispatcherPriority.Normal, new Refresh(() =>
            {
                isDAPTestBeingProcessedUsed = e.myParam;
                // While the test runs, the DAP display is disabled, and with it its reset button.
                dapDisplay.IsEnabled = !isDAPTestBeingProcessedUsed;
                // Any earlier warm-up window is closed before a new one opens, so true after true
                // replaces the window, and false only closes it.
                if (dapWarmupWindow != null)
                    PopupWindowsManager.Instance.tryClosePopup(dapWarmupWindow);
                dapWarmupWindow = null;
                if (!isDAPTestBeingProcessedUsed)
                    return;
                dapWarmupWindow = new ErrorWindow(ErrorWindow.Buttons.None, ErrorWindow.Icons.Info, myApp.myLanguageSettings.traductions.dapWarmup, myApp.myLanguageSettings.traductions.dapWarmupTitle, ErrorWindow.PopupKinds.NonModal);
                PopupWindowsManager.Instance.displayWindow(dapWarmupWindow);
            }));
        }
        #endregion

        #region members other pages call
        public void restoreTableAPR(TableConfiguration toRestore)
        {
            // Public entry for other pages. It applies a table configuration with no stated grid
            // requirement (null).
            restoreTableAPR(toRestore, null);
        }

        private void restoreTableAPR(TableConfiguration toRestore, bool? gridIsNeeded)
        {
            // The configuration's positions are gathered into a set by
            // PlatinumTools.getPositionHashset and sent as an array, with toRestore.colfilter and
            // the grid flag. The other arguments are fixed to null, null and false.
            myTableManager.setTableAPR(PlatinumTools.getPositionHashset(toRestore).ToArray(), null, null, toRestore.colfilter, gridIsNeeded, false);
        }

        public int getStatus()
        {
            // Example: 6 while the sleeping page shows, 1 during a stitching.
            return currentStatus;
        }

        public bool isStitchingRunning()
        {
            // False before endOfInitialization has built the stitching page.
            return myStitchingPage != null && myStitchingPage.isStitchingRunning;
        }

        public bool canInterruptTomography()
        {
            // True while the tomography page does not exist, so nothing blocks an interruption
            // before initialization ends.
            return myTomographyPage == null || myTomographyPage.canCancelImmediatly();
        }

        public AvailabilityParameters getWidgetsVisibility()
        {
            // The set references are assigned, not copied, so a caller sees later in-place changes
            // to the sets. Every call returns the same object.
            myWidgetsVisibility.OdAvailability = OdAvailability;
            myWidgetsVisibility.MaAvailability = MaAvailability;
            myWidgetsVisibility.MsAvailability = MsAvailability;
            myWidgetsVisibility.MasAvailability = MasAvailability;
            myWidgetsVisibility.FMaAvailability = FMaAvailability;
            myWidgetsVisibility.FKvAvailability = FKvAvailability;
            myWidgetsVisibility.PPSAvailability = PPSAvailability;
            myWidgetsVisibility.ABSCurveAvailability = ABSCurveAvailability;
            myWidgetsVisibility.OdVisibility = OdVisibility;
            myWidgetsVisibility.MaVisibility = MaVisibility;
            myWidgetsVisibility.MsMasVisibility = MsMasVisibility;
            return myWidgetsVisibility;
        }

        /// <summary>
        /// While a stitching runs, the workstation and the detector cannot be changed.
        /// </summary>
        public void setStitchingRestrictions(bool restricted)
        {
            // Passing false re-enables both selectors, whatever else may have disabled them.
            workstationSelector.IsEnabled = !restricted;
            detectorSelector.IsEnabled = !restricted;
        }

        /// <summary>
        /// Silences (or gives back) every sound of the console: the mixer's temporary mute, which
        /// restores the operator's own mute setting afterwards.
        /// </summary>
        public void setTotalMute(bool mute)
        {
            if (mute)
                PlatinumVolumeMixer.Instance.playerMute();
            else
                PlatinumVolumeMixer.Instance.restoreWavMute();
        }

        public DatabaseInformation getDatabaseInformation()
        {
            DatabaseInformation info = new DatabaseInformation();
            info.neededVersion = PlatinumDataConnection.getDatabaseNeededVersion();
            // The needed version is always filled. The current version is filled only when the
            // database is found; otherwise it keeps DatabaseInformation's default.
            if (myApp.isDatabaseFound())
            {
                PlatinumDataConnection myConn = DatabaseManager.Instance.getDatabaseConnection(false);
                try
                {
                    // Concatenating with an empty string turns the version into text. There is no
                    // catch: a read failure reaches the caller after the finally has closed the
                    // connection.
                    info.currentVersion = myConn.getDatabaseVersion() + "";
                }
                finally
                {
                    DatabaseManager.Instance.closeDatabaseConnection(myConn);
                }
            }
            return info;
        }

        public string getThreadsID()
        {
            // Dispatcher.Thread is the thread that created this page, which is the UI thread.
            return "Main (UI) thread ID : " + this.Dispatcher.Thread.ManagedThreadId;
        }
        #endregion
    }
}
