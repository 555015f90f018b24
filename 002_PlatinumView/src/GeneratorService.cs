/*
 * Holds the shared state, answer codes and events of the generator service, a partial class that
 * implements IDisposable. Flags, workers and configuration objects keep between calls the progress
 * of the link, the startup DAP test, the fluoroscopy timing and the probes of workstations and
 * fluoroscopy modes. The probes walk LinkedList<String> collections through enumerators kept in
 * fields. Integer constants and AcksEnum give the codes of answers posted to the process managers.
 * Public events report generator status, parameters, X-ray emission, errors and configuration to
 * subscribers.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace PlatinumView
{
    public partial class GeneratorService : IDisposable
    {
        /// <summary>
        /// Both limits are const, so their values are compiled into every place that reads them and
        /// cannot be changed at run time; the APR limit is the shorter of the two.
        /// </summary>
        private const int watchdogTime = 10000;
        private const int aprTimeout = 3000;
        private bool hasToRefreshAll, postMasQuery;
        private int myRefreshThreadID;
        private bool isScopyPressed, isPrepPressed, wasECReceived;
        /// <summary>
        /// Parameter events and the EC answer go through only in 0 (operational) and 6 (workstation
        /// or APR being loaded); 5 is the DAP test at start, 7 the capability probe.
        /// </summary>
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
        /// LinkedList&lt;T&gt;.Enumerator is a mutable struct. MoveNext on these non-readonly
        /// fields advances them in place, but copying one into a local or parameter copies its
        /// position, so advancing the copy leaves the field where it was. Any change to the
        /// underlying list makes a later MoveNext on these fields throw InvalidOperationException,
        /// so the lists must stay unchanged while a probe walks them.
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
        private String waitingForLatchingHMIAck;
        /// <summary>
        /// Unlike the other flags, these two are public fields: any caller can read or overwrite
        /// them directly, and no event is raised when they change.
        /// </summary>
        public bool areXRBlocked;
        private bool APRForbidden;
        public bool runningProtocolsTest;


        /// <summary>
        /// Static, so this single reference is shared by all code in the process and not held per
        /// object.
        /// </summary>
        private static GeneratorService instance;

        #region Process answers and states
        /// <summary>
        /// Answers posted to the process managers: 12 is the PlatinumProcess timeout, 18 and 19 the link
        /// opened and closed, 39..50 the generator replies passed to verifyNextCommandProcess (ProcessReceivedData),
        /// 55 the EC echo.
        /// </summary>
        private const int STATE_POLLING = 12;
        private const int STATE_COMINIT = 18;
        private const int STATE_NOCOM = 19;
        private const int LATCHING_FLE = 39;
        private const int LATCHING_FSC = 40;
        private const int LATCHING_FLA = 42;
        private const int LATCHING_BAD = 44;
        private const int LATCHING_WSIN = 45;
        private const int LATCHING_FLZ = 46;
        private const int LATCHING_COMERROR = 47;
        private const int LATCHING_FLF = 48;
        private const int LATCHING_FLC = 49;
        private const int LATCHING_FLD = 50;
        /// <summary>
        /// Posted by a nested probe process (per workstation, per fluoroscopy mode) when it ends.
        /// </summary>
        private const int STATE_GENE = 56;
        /// <summary>
        /// The values match STATE_POLLING, STATE_COMINIT, STATE_NOCOM and the EC echo code, so an
        /// int answer can be cast to this enum to name it. For example, a posted 18 reads as
        /// ConfigComAck, and a posted 55 reads as EchoAck. The 12 and 56 of readingValueConstants
        /// also equal STATE_POLLING and STATE_GENE. The meaning of a posted number therefore
        /// depends on which wait receives it.
        /// </summary>
        private enum AcksEnum { GeneratorTimeoutAck = 12, ConfigComAck = 18, CloseComAck = 19, EchoAck = 55 }
        /// <summary>
        /// Answers of the post-exposure DAP wait (CorrespondanceTables): the timeout or the DAP reading.
        /// </summary>
        public enum readingValueConstants { exDap = 12, fluoroDAP = 56 }

        #endregion
        #region Internal PlatinumView Events
        /// <summary>
        /// Events of the generator service; their delegates (sender, args) are declared in
        /// GeneratorService.DelegatesAndSetters.cs.
        /// </summary>
        public event GeneratorIsInErrorHandler GeneratorIsInError;
        /// <summary>
        /// Like every field-like event declared here, it stays null until a handler subscribes.
        /// Raising it needs a null check or ?.Invoke, or the call throws NullReferenceException
        /// when nobody listens.
        /// </summary>
        public event GeneratorEnglishErrorHandler GeneratorEnglishError;
        public event MaxScopyDurationReachedHandler MaxScopyDurationReached;
        public event FluoroTimerEventHandler FluoroTimerEvent;
        public event FluoroWarningExceededHandler FluoroWarningExceeded;
        public event StartupDAPTestProcessingHandler StartupDAPTestProcessing;
        #endregion

        #region Generator Server Events
        /// <summary>
        /// Generator status byte received (ST).
        /// </summary>
        public event EventUpdateGeneratorStatusHandler EventUpdateGeneratorStatus;

        public event EventUpdateSystemParametersHandler EventUpdateSystemParameters;

        public event EventUpdateRadiographyParametersHandler EventUpdateRadiographyParameters;

        public event EventUpdateDAPParametersHandler EventUpdateDAPParameters;

        public event EventUpdateFluoroscopyParametersHandler EventUpdateFluoroscopyParameters;

        /// <summary>
        /// The hardware link events are separate members, so a subscriber must attach to each of
        /// opening, established and failed to follow the whole connection attempt.
        /// </summary>
        public event GeneratorHardwareCommunicationsEstablishedHandler GeneratorHardwareCommunicationsEstablished;
        public event GeneratorUnresettableErrorHandler GeneratorUnresettableError;
        public event GeneratorHardwareCommunicationsFailedHandler GeneratorHardwareCommunicationsFailed;
        public event GeneratorHardwareCommunicationsOpeningHandler GeneratorHardwareCommunicationsOpening;
        public event AvailableWorkstationsHandler AvailableWorkstations;
        public event FLA2EnabledHandler FLA2Enabled;
        public event XRaysEndedHandler XRaysEnded;
        public event XRaysStartedHandler XRaysStarted;
        public event GraphyScopyEmittedHandler GraphyScopyEmitted;
        public event ScopyEmittedHandler ScopyEmitted;
        public event XRaysBlockedHandler XRaysBlocked;
        public event GeneratorBlockedXRaysHandler GeneratorBlockedXrays;
        public event GeneratorConfigurationReceivedHandler GeneratorConfigurationReceived;
        /// <summary>
        /// Reports the post-exposure mAs.
        /// </summary>
        public event PostMASReceivedHandler PostMASReceived;
        public event APRLoadedHandler APRLoaded;
        public event SetDetectorOrientationHandler SetDetectorOrientation;
        public event COMPortChangedHandler COMPortChanged;
        public event GetDetectorOrientationHandler GetDetectorOrientation;
        public event LatchingErrorResetHandler LatchingErrorReset;
        #endregion
    }
}
