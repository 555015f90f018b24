using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Windows;
using System.Net.NetworkInformation;
using System.Windows.Threading;

namespace PlatinumView
{
	// This class validates all the commands sent by the pedals and then send
	//  it to the Generator Service for real execution.
	public partial class TableService
	{
		private bool forbidPrepStitching = false;
		private bool forbidPrepTomo = false;
        private bool XRaysLockEnabled = false;
        private bool watchForMovements = false;
        
        private TablePositionsInTime initialTablePositions;

		private Joysticks myJoysticksManager = null;
		private OtherConsoleManager myDistantConsole = null;
		private bool forceSendPositions = false;
		private GeneratorService myGeneratorManager = null;
		private CorrespondanceTables myCorrespondanceTables = null;
		private Logs myLogs = null;
		public bool areXRBlocked = false;
		private ProtocolImplementation myProtocol = null;
        private BELVEVEXWorkstationProtocolImplementation myBELVEVEXProtocol = null;
        private RennotoProtocolImplementation myRennotoProtocol = null;

        //
        // if true, APR test to the BELVEVEX will still be sent
        //
        private bool BELVEVEXWaitsForStitchingPositionLoaded = false;

        //
        // to watch axis moves
        //
        private AxisPositionInTime lastMovedColumnPosition = null;
        /// <summary>
        /// Each watched axis pairs a last moved position with a flag that says whether that axis is
        /// being watched.
        /// </summary>
        private bool watchColumn = false;

        private AxisPositionInTime lastMovedFocalPosition = null;
        private bool watchFocal = false;

        private AxisPositionInTime lastMovedLifterPosition = null;
        private bool watchLifter = false;

        private AxisPositionInTime lastMovedLongitudinalPanelPosition = null;
        private bool watchLongitudinalPanel = false;

        private AxisPositionInTime lastMovedTransversalPanelPosition = null;
        private bool watchTransversalPanel = false;

        private AxisPositionInTime lastMovedFlatPanelPosition = null;
        private bool watchFlatPanel = false;

        private AxisPositionInTime lastMovedTubePosition = null;
        private bool watchTube = false;

        //
        // to monitor hardware messages
        //
        private bool areRennotoHardwareCommunicationsEstablished = false;
        /// <summary>
        /// Setting this property also reports the BELVEVEX link state to the other consoles when the
        /// multiconsole mode setting converts to 1. Unlike the Rennoto property, a failure here is
        /// not caught and reaches the caller.
        /// </summary>
        private bool areBELVEVEXCommunicationsClosed     // true if BELVEVEX workstation is not communicating any more
        {
            get
            {
                return _areBELVEVEXCommunicationsClosed;
            }
            set
            {
                // Only a real change of state goes further, so setting the same value again sends
                // nothing to the peer consoles.
                if (value != _areBELVEVEXCommunicationsClosed)
                {
                    _areBELVEVEXCommunicationsClosed = value;

                    // Synchronize with peers only in multi console mode
                    if (Convert.ToUInt16(myApp.settings.multiconsoleMode) == 1)
                    {
                        // The workstation type sent to peers is 0 when the BELVEVEX link is closed and
                        // 1 when it is open.
                        int myWorkstationMode = 0;
                        if (!value)
                            myWorkstationMode = 1;

                        OtherConsoleServiceClient.WorkstationCommunicationInfos myWorkstationCommunicationInfos = new OtherConsoleServiceClient.WorkstationCommunicationInfos();
                        // The BELVEVEX message carries only the Duet subscriptions and leaves the
                        // workstation subscriptions null, the reverse of the Rennoto message.
                        myWorkstationCommunicationInfos.myDuetSubscriptions = SubscriptionStatus.ConvertToServiceType(this.myBELVEVEXProtocol.mySubscriptions);
                        myWorkstationCommunicationInfos.myWorkstationSubscriptions = null;
                        myWorkstationCommunicationInfos.myWorkstationType = myWorkstationMode;
                        OtherConsoleManager.Instance.workstationCommunicationEstablished(myWorkstationCommunicationInfos);
                    }
                }
            }
        }

        /// <summary>
        /// Setting this property also reports the Rennoto link state to the other consoles when the
        /// multiconsole mode setting converts to 1. Errors while reporting are logged at level 1
        /// and not rethrown.
        /// </summary>
        private bool areRennotoCommunicationsClosed  // true if rennoto workstation is not communicating any more
        {
            get
            {
                return _areRennotoCommunicationsClosed;
            }
            set
            {
                // Only a real change of state goes further, so setting the same value again sends
                // nothing to the peer consoles.
                if (value != _areRennotoCommunicationsClosed)
                {
                    _areRennotoCommunicationsClosed = value;
                    // The backing field is already updated before this block, so a failure while
                    // informing peers is logged and the local state still changes.
                    try
                    {
                        // Synchronize with peers only in multi console mode
                        if (Convert.ToUInt16(myApp.settings.multiconsoleMode) == 1)
                        {
                            // The workstation type sent to peers is 0 when the Rennoto link is
                            // closed and 3 when it is open, which keeps it apart from the BELVEVEX
                            // value of 1.
                            int myWorkstationMode = 0;
                            if (!value)
                                myWorkstationMode = 3;

                            OtherConsoleServiceClient.WorkstationCommunicationInfos myWorkstationCommunicationInfos = new OtherConsoleServiceClient.WorkstationCommunicationInfos();
                            // The Rennoto message carries only the workstation forwarding infos
                            // and leaves the Duet subscriptions null.
                            myWorkstationCommunicationInfos.myDuetSubscriptions = null;
                            myWorkstationCommunicationInfos.myWorkstationSubscriptions = WSForwardingInfos.ConvertToServiceType(this.myRennotoProtocol.myForwardingInfos);
                            myWorkstationCommunicationInfos.myWorkstationType = myWorkstationMode;
                            OtherConsoleManager.Instance.workstationCommunicationEstablished(myWorkstationCommunicationInfos);
                        }
                    }
                    catch (Exception e)
                    {
                        myLogs.addLogEntry("Unable to fire workstation communications status - " + PlatinumTools.getEntireExceptionMessage(e), 1);
                    }
                }
            }
        }
        
		private bool inWaitingState = false;
		public ushort initialMoverStatus = 0;


/// <summary>
/// ***************************
/// *  PUBLIC EVENTS          *
/// ***************************
/// </summary>
		public event ServiceSubscriptionOKHandler ServiceSubscriptionOK;
		public event AgeingTestCycleEndHandler AgeingTestCycleEnd;
		public event DetectorSupportPresenceChangedHandler DetectorSupportPresenceChanged;
		public event DetectorSupportOrientationChangedHandler DetectorSupportOrientationChanged;
		public event DetectorSupportPositionChangedHandler DetectorSupportPositionChanged;
		public event TableAckReceivedHandler TableAckReceived;
		public event TestAPRErrorReceivedHandler TestAPRErrorReceived;
		public event TestAPRStatusMessageHandler TestAPRStatusMessage;
		public event NewAssignedActionHandler NewAssignedAction;
		public event RestoreWSAPRHandler RestoreWSAPR;
		public event RestoreWSProtocolHandler RestoreWSProtocol;
		public event tableAxisMovedHandler TableAxisMoved;
		public event ADCValuesReceivedHandler ADCValuesReceived;
		public event CollimatorLightEventHandler CollimatorLightEvent;
		public event TableAPRSucceededHandler TableAPRSucceeded;
		public event calibrationModeSetHandler CalibrationModeSet;
		public event UnsetCalibrationModeHandler UnsetCalibrationMode;
		public event AlignmentSucceededHandler AlignmentSucceeded;
        public event calibrationParametersSetHandler CalibrationParametersSet;

        public event currentCalibrationParametersHandler CurrentCalibrationParameters;
/// <summary>
/// *****************************
/// *   END OF PUBLIC EVENTS    *
/// *****************************
/// </summary>

		private WSGeneratorInformation myLastGeneratorInformation = null;
		private bool lastPreparationButtonPressed = false;
		private bool lastFluoroscopyButtonPressed = false;
		private bool tableErrorDisplayed = false;
		private bool latchingErrorDisplayed = false;
		/// <summary>
		/// The UI tomo settings start as exam type 0, no metal and a 0 mm thickness until real settings are stored.
		/// </summary>
		public UITomosSettings lastTomosUISettings = new UITomosSettings(0, false, new UnitValue(0, Units.Instance.mm));
		public bool emergencyButtonPressed = false;
		public bool suspensionUsed = false;
		private WSTablePositions myLastWSTablePositions = new WSTablePositions();
		private AvailableJoysticksCommands availableJoysticksCommands = null;
		private PlatinumTimer leftHandTimer = null;
		private PlatinumTimer rightHandTimer = null;
		private PlatinumTimer footTimer = null;
		private PlatinumTimer APRTestSleepTimer = null;
		/// <summary>
		/// This flag together with the start time and the duration fields serves the timed APR test
		/// driven by the APR test sleep timer.
		/// </summary>
		private bool hasToSleepForALongTime = false;
		private DateTime testStartTime;
		private TimeSpan APRTestDurationTime;
        /// <summary>
        /// To know if Move was pressed or not
        /// </summary>
        private bool isMovePressed = false;
		public CassetteInformation myCassetteInformation = new CassetteInformation();
		public TomographyInformation myTomographyInformation = new TomographyInformation();
        private TableConfiguration lastCMTAPR = null;
		private Main myInterface = null;
		private bool tableAligning = false;
		public bool isSendingStartupSequence = false;
		public bool isLoadingTableAPR = false;
        public bool isLoadingWorkstation = false;
		private bool tomoRunning = false;
		private PlatinumProcess currentSetPositionProcess = null;

        /// <summary>
        /// This is the single shared instance of the service.
        /// </summary>
        private static TableService instance = null;
	}
}
