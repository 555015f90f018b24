using System;
using System.Collections.Generic;
using CSharpTools;
using System.Windows;

namespace PlatinumView
{
    public partial class GeneratorService : IDisposable
    {
        /// <summary>
        /// Watchdog period in milliseconds (10000 ms, or 10 s).
        /// </summary>
        private const int watchdogTime = 10000;
        /// <summary>
        /// Timeout for an APR load in milliseconds (3000 ms, or 3 s).
        /// </summary>
        private const int aprTimeout = 3000;
        /// <summary>
        /// postMasQuery marks that a post-exposure mAs reading has been requested, which is what
        /// PostMASReceived reports.
        /// </summary>
        private bool hasToRefreshAll, postMasQuery;
        private int myRefreshThreadID;
        private bool isScopyPressed, isPrepPressed, wasECReceived;
        private int myState;
        private Logs myLogs;
        private TableService myTableManager;
        private OtherConsoleManager myDistantConsole;

        private bool IsSimulatorInitialized, endedWithErrors, scopyOn, radOn;
        private BackgroundWorkerTimerChecked scopyTimer;
        private double scopyTime;
        private bool openingConnexions, dapEnabled, hasToSendDAP, hasToSendRadio,
                    hasToSendFluoro, hasToSendSystem, hasToSendInformation;

        private bool hmiWaitsForDAPData, runningDAPTest;

        private GeneWorkstations myWorkstations;
        private FluoroModes myFluoroscopyModes;
        private ExposureTechniques myExposureTechniques;
        private FilmScreens myFilmScreens;
        private FocalSpots myFocalSpots;
        private FluoroABS myFluoroscopyABS;
        private FluoroCurve myFluoroscopyABSCurve;
        private FluoroCurve myFluoroscopyToRADCurve;
        private FluoroDose myFluoroscopyDoseLevel;
        private Magnifications myMagnifications;
        private GeneratorWorkstationsConfiguration myGeneratorConfiguration;
        /// <summary>
        /// These enumerators walk lists of test commands, workstations and fluoroscopy modes one
        /// step at a time. Each is a struct copy of its enumerator, so it must be advanced in place
        /// on this field and not through a local copy, or the position is lost.
        /// </summary>
        private LinkedList<String>.Enumerator workstationTestCommands;
        private LinkedList<String>.Enumerator fluoroModesTestCommands;
        private LinkedList<String>.Enumerator selectablesModes;
        private LinkedList<String>.Enumerator toTestModes;
        private LinkedList<String>.Enumerator selectablesWS;
        private LinkedList<String>.Enumerator toTestWS;
        private WorkstationParameters WorkstationParameters;


        private BackgroundWorkerTimerChecked myRefreshWorker;
        private bool IsGeneratorInitialized;
        private BackgroundWorkerTimerChecked myPingWaiter;
        /// <summary>
        /// Holds the name of the latching error whose acknowledgement from the operator console is
        /// still pending.
        /// </summary>
        private String waitingForLatchingHMIAck;
        /// <summary>
        /// Public so other parts of the program can see that X-ray emission is currently blocked.
        /// </summary>
        public bool areXRBlocked;
        private bool APRForbidden;
        public bool runningProtocolsTest;


        /// <summary>
        /// The single shared service instance.
        /// </summary>
        private static GeneratorService instance;
        /// <summary>
        /// Shared completion callback for locking commands: any answer other than true, including a
        /// null one, raises the locking alarm instead of being ignored.
        /// </summary>
        private static PlatinumProcess.BoolExecute goodCommandLock = (answer) =>
            {
                if (answer != true)
                {
                    SendLockingAlarm();
                }
            },
            goodCommandCallback = (answer) =>
            {
            },
            commandWasSentCallback = (answer) =>
            {
                // Any answer other than true means the parameter command did not reach the
                // generator, so the operator gets a no-communication alarm telling them to restart
                // the system.
                if (answer != true)
                {
                    SendNoComAlarm("Commande d'envoi de paramètres, essayez de redémarrer le système", String.Empty);
                }
            };

        #region Internal PlatinumView Events
        /// <summary>
        /// The blockedrx flag is passed by reference so a subscriber can tell the caller whether
        /// X-rays must stay blocked for this error.
        /// </summary>
        public delegate void GeneratorIsInErrorHandler(String message, ref bool blockedrx);
        public event GeneratorIsInErrorHandler GeneratorIsInError;
        public delegate void GeneratorEnglishErrorHandler(String message);
        public event GeneratorEnglishErrorHandler GeneratorEnglishError;
        public delegate void MaxScopyDurationReachedHandler();
        public event MaxScopyDurationReachedHandler MaxScopyDurationReached;
        public delegate void FluoroTimerEventHandler(Double value, String message);
        public event FluoroTimerEventHandler FluoroTimerEvent;
        public delegate void FluoroWarningExceededHandler(Double value, String message);
        public event FluoroWarningExceededHandler FluoroWarningExceeded;
        public delegate void StartupDAPTestProcessingHandler();
        public event StartupDAPTestProcessingHandler StartupDAPTestProcessing;
        #endregion

        #region Generator Server Events
        /// <summary>
        /// Full generator status for the operator console: the focal spot pairs for the two focal
        /// spot channels, readiness per workstation, and the error lists split into active,
        /// blocked, warning and inactive entries.
        /// </summary>
        public delegate void EventUpdateGeneratorStatusHandler(
            String message,
            Tuple<double, double> fLAFocalSpot,
            Tuple<double, double> fRAFocalSpot,
            bool isGeneratorReadyForQuadra,
            bool isGeneratorReadyForArcade,
            LinkedList<Tuple<int, string>> activeErrors,
            LinkedList<Tuple<int, string>> blockedErrors,
            LinkedList<Tuple<int, string>> warningErrors,
            LinkedList<Tuple<int, string>> inactiveErrors,
            bool areDisqueMagGenerator);
        public event EventUpdateGeneratorStatusHandler EventUpdateGeneratorStatus;

        /// <summary>
        /// tabletData comes from the panel; the arrow, SID and detector position come from the
        /// generator.
        /// </summary>
        public delegate void EventUpdateSystemParametersHandler(
            String tabletData, //From Panel
            Int32 generatorarrow,
            Double SID,
            Tuple<UInt32, UInt32> detectorPosition); //From Generator
        public event EventUpdateSystemParametersHandler EventUpdateSystemParameters;

        /// <summary>
        /// Radiography parameters are grouped into tuples by topic: options, balance, techniques,
        /// filtration and free-text manual information.
        /// </summary>
        public delegate void EventUpdateRadiographyParametersHandler(
            Tuple<Double, ExposureTechniques.ECCommute, UInt32, UInt32> radioOptions,
            Tuple<Double, Tuple<Int32, Int32>, Tuple<Int32, Int32>> radioBalance,
            Tuple<Byte, UInt32, UInt32, UInt32, Double, UInt32, UInt32, Magnifications.MAGCommute> radioTechniques,
            Tuple<string, Double, Double> radioFiltration,
            LinkedList<String> manualInfo);
        public event EventUpdateRadiographyParametersHandler EventUpdateRadiographyParameters;

        public delegate void EventUpdateDAPParametersHandler(
            Double dapMeasurementValue,
            String dapMeasurementUnity,
            Int32 dapMeasurementPrecision,
            UInt32 dapCalibrationFactor);
        public event EventUpdateDAPParametersHandler EventUpdateDAPParameters;

        /// <summary>
        /// Carries the complete fluoroscopy setup in one event, so subscribers always receive a
        /// consistent set of values rather than separate partial updates.
        /// </summary>
        public delegate void EventUpdateFluoroscopyParametersHandler(
            FluoroModes.FluoroModeSymbol fluoroMode,
            ExposureTechniques.ECCommute fluoroEN16728Mode,
            FluoroABS.FluoroABSOption fluoroABSOption,
            Tuple<Int32, Int32, Int32, Int32> fluoroABSRegion,
            FluoroCurve.FluoroCurveLevel fluoroCurveABSLevel,
            Double fluoroScanSpeed,
            Int32 fluoroGridPosition,
            FilmScreens.NameSymbol fluoroFilmScreen,
            FocalSpots.FocalSpotSymbol fluoroFocalSpot,
            Magnifications.MAGCommute fluoroMagnification,
            LinkedList<String> manualInfo);
        public event EventUpdateFluoroscopyParametersHandler EventUpdateFluoroscopyParameters;

        public delegate void GeneratorHardwareCommunicationsEstablishedHandler();
        public event GeneratorHardwareCommunicationsEstablishedHandler GeneratorHardwareCommunicationsEstablished;
        public delegate void GeneratorUnresettableErrorHandler(String message);
        public event GeneratorUnresettableErrorHandler GeneratorUnresettableError;
        public delegate void GeneratorHardwareCommunicationsFailedHandler();
        public event GeneratorHardwareCommunicationsFailedHandler GeneratorHardwareCommunicationsFailed;
        public delegate void GeneratorHardwareCommunicationsOpeningHandler();
        public event GeneratorHardwareCommunicationsOpeningHandler GeneratorHardwareCommunicationsOpening;
        public delegate void AvailableWorkstationsHandler(String availableworkstations);
        public event AvailableWorkstationsHandler AvailableWorkstations;
        /// <summary>
        /// One flag per entry, reporting which FLA2 positions are enabled.
        /// </summary>
        public delegate void FLA2EnabledHandler(bool[] enabled);
        public event FLA2EnabledHandler FLA2Enabled;
        public delegate void XRaysEndedHandler();
        public event XRaysEndedHandler XRaysEnded;
        /// <summary>
        /// Raised when exposure starts and carries the geometry in effect at that moment: the SID
        /// plus the grid and detector positions.
        /// </summary>
        public delegate void XRaysStartedHandler(double sid, Tuple<ushort, ushort> gridPosition, Tuple<ushort, ushort> detectorPosition);
        public event XRaysStartedHandler XRaysStarted;
        public delegate void GraphyScopyEmittedHandler();
        public event GraphyScopyEmittedHandler GraphyScopyEmitted;
        public delegate void ScopyEmittedHandler();
        public event ScopyEmittedHandler ScopyEmitted;
        public delegate void XRaysBlockedHandler();
        public event XRaysBlockedHandler XRaysBlocked;
        public delegate void GeneratorBlockedXRaysHandler();
        public event GeneratorBlockedXRaysHandler GeneratorBlockedXrays;
        public delegate void GeneratorConfigurationReceivedHandler(String message);
        public event GeneratorConfigurationReceivedHandler GeneratorConfigurationReceived;
        /// <summary>
        /// Reports the post-exposure mAs and kV measured for the given workstation.
        /// </summary>
        public delegate void PostMASReceivedHandler(uint workstation,uint mas, double kV);
        public event PostMASReceivedHandler PostMASReceived;
        /// <summary>
        /// Gives both the program that was awaited and the one the generator actually loaded, so
        /// subscribers can compare them.
        /// </summary>
        public delegate void APRLoadedHandler(String waitingProgram, String loaded);
        public event APRLoadedHandler APRLoaded;
        public delegate void SetDetectorOrientationHandler(ushort detectorOrientation);
        public event SetDetectorOrientationHandler SetDetectorOrientation;
        public delegate void COMPortChangedHandler(String newPortName);
        public event COMPortChangedHandler COMPortChanged;
        public delegate void GetDetectorOrientationHandler();
        public event GetDetectorOrientationHandler GetDetectorOrientation;
        public delegate void LatchingErrorResetHandler(String blockedError);
        public event LatchingErrorResetHandler LatchingErrorReset;
        #endregion
    }
}
