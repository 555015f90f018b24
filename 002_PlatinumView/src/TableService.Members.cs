/*
 * Holds the shared state of TableService, a lazily created singleton reached through Instance,
 * whose constructor is private. Field initializers run before the constructor body, so myApp and
 * the process objects already exist when the constructor registers five processes with
 * myProcessManager and attaches handlers to application and CorrespondanceTables events. The many
 * nullable fields start as null and stay so until a value is assigned, which lets code tell "not
 * yet set" from a real value. The public events let other parts of the program react to table,
 * generator, APR test and workstation activity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Net.Sockets;
using System.Windows.Threading;
using System.Windows.Media.Media3D;
using System.Collections;
using System.Runtime.CompilerServices;
using System.ServiceModel;

namespace PlatinumView
{
	public partial class TableService
    {
        #region members

        /// <summary>
        /// Double-checked locking: the outer null test skips the lock once the instance exists, and
        /// the inner test stops a second thread that waited on locker from building another
        /// TableService.
        /// </summary>
        public static TableService Instance
        {
            get
            {
                if (instance == null)
                    lock (locker)
                        if (instance == null)
                            instance = new TableService();
                return instance;
            }
        }
        /// <summary>
        /// Created together with the service, so it is available before any handler can run.
        /// </summary>
        private PlatinumTimer prepReleasedTimer = new PlatinumTimer();
        private bool contextLoaded = true;
		private bool cassetteFormatOk = true;
        private bool? gridInserted = null;
		private bool? isInCollimatorAutoMode = null;
		PlatinumDataConnection myConn = new PlatinumDataConnection();
		private double? previousExosureTime = null; 
        private byte? previousGeneratorStatus = null;
        private byte? lastRealGeneratorStatus = null;
        private bool askForMovePress = true;
		WorkstationRevisions myWorkstationRevisions = new WorkstationRevisions();
        // -1 => Collimator filter not found, == null Undefined
        public int? myCollimatorFilterID = null;
        /// <summary>
        /// Starts at 1 rather than 0; code comparing against it must treat 1 as the initial state.
        /// </summary>
        private int myAPRTestStatus = 1;
        private Random randomTime = new Random();
        private Random randomAction = new Random();
        /// <summary>
        /// Starts at -1, outside the non-negative range a Random.Next call with a positive bound
        /// can return.
        /// </summary>
        private int nextAPRTestAction = -1;
        private int? requiredNextAction = null;
        /// <summary>
        /// The cast throws InvalidCastException if the running application object is not an App, so
        /// the singleton can only be built inside this application.
        /// </summary>
        private App myApp = (App)App.Current;
        public MovementsForbidden myForbiddenMovements = new MovementsForbidden();
        /// <summary>
        /// The PlatinumLinkedList keeps the stored table configurations in a fixed order.
        /// </summary>
        private PlatinumLinkedList<TableConfiguration> testAPRSequence = new PlatinumLinkedList<TableConfiguration>();

        private bool? isActive = null;

        public bool? lightStatus = null;

        DetectorInformation myDetectorInformation = new DetectorInformation();
        TablePositions myLastTablePositions = new TablePositions();
        TableCalibration myTableCalibration = new TableCalibration();

        /// <summary>
        /// myProcessManager holds each PlatinumProcess added to it in the constructor below;
        /// processes are not added where they are declared.
        /// </summary>
        PlatinumProcessManager myProcessManager = new PlatinumProcessManager();
        PlatinumProcess mySocketProcessManager = new PlatinumProcess(false);
        PlatinumProcess myContextLoadingProcess = new PlatinumProcess(false);
        PlatinumProcess myAPRTestProcessManager = new PlatinumProcess(false);
        PlatinumProcess myRennotoWSProcessManager = new PlatinumProcess(false);
        PlatinumProcess myRestartProcess = new PlatinumProcess(false);

        private bool areCommunicationsClosed = true;
        private bool areProcessCommunicationsClosed = true;
        private bool _areBELVEVEXCommunicationsClosed = true;
        private bool _areRennotoCommunicationsClosed = true;

        // Trigger/Collimator status and other states from BELVEVEX, in two bytes.
        public ushort? currentMoverStatus = null;
        /// <summary>
        /// Compared with detectorTypeEnum values after a cast, because the enum has the same
        /// underlying ushort type.
        /// </summary>
        public ushort? currentImagerType = null;
        /// <summary>
        /// Values of currentImagerType, those of PlatinumIDs.PlatinumImagers (stitchingpage2 names them here).
        /// </summary>
        public enum detectorTypeEnum : ushort
        {
            /// <summary>
            /// Enum members take their values from PlatinumIDs.PlatinumImagers, so those values
            /// must be compile-time constants that fit in a ushort.
            /// </summary>
            WITH_CASSETTE = PlatinumIDs.PlatinumImagers.drfCRCassettes,
            DR = PlatinumIDs.PlatinumImagers.wifi
        }

        private int? statusToRestoreIfAPRCanceled = null;
        /// <summary>
        /// A FIFO queue, so startup commands come out in the same order they were queued.
        /// </summary>
        private Queue<PlatinumProcess.Execute> startupCommands = new Queue<PlatinumProcess.Execute>();

		#endregion

        #region Constructor
        /// <summary>
        /// Private, so Instance is the only way to obtain the object. The handlers stay attached to
        /// myApp and to CorrespondanceTables.Instance, which keeps this service referenced by them.
        /// </summary>
        private TableService()
        {
            myProcessManager.Add(mySocketProcessManager);
            myProcessManager.Add(myContextLoadingProcess);
            myProcessManager.Add(myAPRTestProcessManager);
            myProcessManager.Add(myRennotoWSProcessManager);
            myProcessManager.Add(myRestartProcess);

            myApp.SettingsChanged += widgetsDependance_Settings;
            myApp.ServiceSubscriptionOK += widgetsDependance_InitInstanciations;
            myApp.MainPageInitialized += initialize;
            myApp.DatabaseContentChanged += widgetsDependance_BDDContent;
            myApp.DatabaseFound += widgetsDependance_BDDConnection;
            CorrespondanceTables.Instance.SelectablesUpdated += widgetsDependance_CorrespondanceTables;

            // For example, multiconsoleMode 2 gives isActive false, and any other value such as 0
            // or 1 gives true.
            this.isActive = (myApp.settings.multiconsoleMode != 2);
        }
        #endregion
        #region Events

		/// <summary>
		/// Each event is null until something subscribes, so the code that raises it must check for
		/// null first.
		/// </summary>
		public event CassetteInformationReceivedHandler CassetteInformationReceived;
		public event TomographyInformationReceivedHandler TomographyInformationReceived;
		
		public event BELVEVEXStartsStitchingHandler BELVEVEXStartsStitching;

		public event BELVEVEXAbortsStitchingHandler BELVEVEXAbortsStitching;

		public event BELVEVEXIsReadyForNextStitchingStepHandler BELVEVEXIsReadyForNextStitchingStep;

		public event TableAnsweredHandler TableAnswered;

		public event WaitingForMovePressedHandler WaitingForMovePressed;

		public event MovementsInhibitedHandler MovementsInhibited;

		public event WorkstationInformationPacketReceivedHandler WorkstationInformationPacketReceived;

		public event ContextLoadedEventHandler ContextLoadedEvent;

        public event SwitchToDirectModeHandler SwitchToDirectMode;

        public event RestoreCMTAPRHandler RestoreCMTAPR;

        public event PrepPressedHandler PrepPressed;

        public event ScopyPressedHandler ScopyPressed;

        public event JoysticksReleasedHandler JoysticksReleased;

        public event APRTestStatusEventHandler APRTestStatusEvent;

        public event WorkstationLoadingCancelledHandler WorkstationLoadingCancelled;

        public event TableAPRCancelledHandler TableAPRCancelled;

        public event UsesWirelessDetectorHandler UsesWirelessDetector;

        public event NewPatientProcessedHandler NewPatientProcessed;

        public event ProcessInterruptionHandler ProcessInterruption;
		
        public event TableAPRModifiedHandler TableAPRModified;

        public event UROPresetFailedHandler UROPresetFailed;

        public event UnableDownloadingMetadataHandler UnableDownloadingMetadata;

        public event ProcessingTomosynthesisHandler ProcessingTomosynthesis;

        #endregion

        /// <summary>
        /// Null until alignment has been reported, which is separate from a reported false.
        /// </summary>
        private bool? isTableAligned = null;
        ImageFlips myImageFlips = new ImageFlips();
        public int? myGridSupportState = null;
        public int? myGridInformation = null;
    }
}
