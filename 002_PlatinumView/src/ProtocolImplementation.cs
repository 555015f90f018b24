/*
 * Declares the value sets the class exchanges with the table: enums for collimator, trajectory,
 * grid and calibration settings, and nested static classes holding byte enums tied to protocol
 * constants. It also declares the events the class exposes to subscribers, and the private fields
 * that hold button, calibration, timer and grid state between calls. A single static reference to
 * an instance is kept alongside this instance state.
 */
using System;
using System.Timers;
using System.Runtime.Remoting.Messaging;
using System.Windows.Controls;
using System.Windows;

namespace PlatinumView
{
    public partial class ProtocolImplementation
    {
		#region enums
		private const ushort maxQueueSize = 8;
		/// <summary>
		/// Every flag here starts false and the counters and iris value start at 0 on construction.
		/// moveWhenPrepPressed has no initializer, so it also starts false by default.
		/// </summary>
		private bool waitingForTableAvailability = false;
		private bool moveWhenPrepPressed;	// used when joystick are moved before prep has been pressed
		private bool inCalibrationMode = false;
		private bool muteJogPackets = false;
		private ushort calibratedAxis = 0;
		private int irisValue = 0;
		private bool forbidPrep = false;
		private bool forbidGraphy = false;
		private bool blockAllXRaysDuringAlignement = false;
		private CassetteInformation currentCassetteInfos;
		private TomographyInformation currentTomographyInfos;
		private bool lastMovePressedStatusSent = false;
		private bool compressionUpUIPressed = false;
		private bool compressionDownUIPressed = false;

		/// <summary>
		/// With no explicit base type or values, members number from 0, so WaitForChange is 0 and
		/// WaitFixedDelay is 1. The same holds for the enums down to TrajectorsMode.
		/// </summary>
		public enum BeContinuousOrFixedDelay
		{
			WaitForChange,
			WaitFixedDelay
		};
		public enum EventType
		{
			LowYLimitReached,
			HighYLimitReached
		};
		public enum CalibrationType
		{
			CalibrationPosition,
			CalibrationRampsSpeeds
		};
		public enum RoundArcResetType
		{
			RoundArcResetTypeCollision,
			RoundArcResetTypeStandBy
		};
		/// <summary>
		/// Implicit numbering gives AllowXrayAxis 0 through FilterAxis 4, so an axis index outside
		/// 0..4 has no named member.
		/// </summary>
		public enum CollimatorAxis
		{
			AllowXrayAxis,
			LsfAxis,
			LsdAxis,
			RotationAxis,
			FilterAxis
		};
		/// <summary>
		/// Video is 0 and is therefore the default value of a new CarmVideoMode.
		/// </summary>
		public enum CarmVideoMode : int
		{
			Video,
			CardioGating
		};
		/// <summary>
		/// TrajectoryModeSample is 0 and TrajectoryModeFree is 4.
		/// </summary>
		public enum TrajectorsMode
		{
			TrajectoryModeSample,
			TrajectoryModeHomogene,
			TrajectoryModeMinDose,
			TrajectoryModeMinDoseFleur,
			TrajectoryModeFree
		};
		public enum CollimatorMode : int
		{
			/// <summary>
			/// Only the first value is explicit, so the rest count up: SpeedLightMode is 1,
			/// RightMovementMode is 2 and settingModeStatus is 3.
			/// </summary>
			NormalMode = 0,
			SpeedLightMode,
			RightMovementMode,
			settingModeStatus
		};
		public enum CollimatorValues : int
		{
			/// <summary>
			/// On is 0, so default(CollimatorValues) reads as On rather than Off; Off is 1 and
			/// Blink is 2.
			/// </summary>
			CollimatorModeValueOn = 0,
			CollimatorModeValueOff,
			CollimatorModeValueBlink
		};
		public enum CollimatorFilter : int
		{
			/// <summary>
			/// Mode1 is 0 and Neutral is 2, so an unset CollimatorFilter is Mode1, not Neutral.
			/// </summary>
			CollimatorFilterMode1 = 0,
			CollimatorFilterMode2,
			CollimatorFilterModeNeutral
		};
		public enum TrajectorsFilter : int
		{
			/// <summary>
			/// Ten members numbered 0 to 9: for example FilterModeCardioHiQStd is 4 and
			/// FilterModeMammoCu is 9.
			/// </summary>
			FilterModeHiQ = 0,
			FilterModeHiDose,
			FilterModeNeuroHiQ,
			FilterModeNeuroHiDose,
			FilterModeCardioHiQStd,
			FilterModeCardioHiDoseStd,
			FilterModeCardioHiQPO,
			FilterModeCardioHiDosePO,
			FilterModeMammoStd,
			FilterModeMammoCu
		};
		public enum TrajectorsTarget : int
		{
			/// <summary>
			/// TargetW is 0 and TargetAl is 4.
			/// </summary>
			TargetW = 0,
			TargetMo,
			TargetRh,
			TargetAg,
			TargetAl
		};
		public enum TrajectorsThickness : int
		{
			/// <summary>
			/// The digits in the names are not the values: Thickness02 is 0, Thickness03 is 1 and
			/// Thickness04 is 2, so casting to int yields 0 to 2.
			/// </summary>
			Thickness02 = 0,
			Thickness03,
			Thickness04
		};
		public enum TrajectorsGrid : int
		{
			/// <summary>
			/// GridOff, ScopyB and SFDOff are each 0, so each is the default of its enum.
			/// </summary>
			GridOff = 0,
			GridOn
		};

		public enum TrajectorsControlScope : int
		{
			ScopyB = 0,
			ScopyC
		};

        public enum TrajectorsSFD : int
        {
            SFDOff = 0,
            SFDOn
        }

        /// <summary>
        /// Grid support state handed on in GridStatus.position (TableService reads 0 and 1 as the
        /// secure board out/in, 4 and 5 as the ULR slots).
        /// </summary>
        public enum GridPositions : byte
        {
            /// <summary>
            /// NO_GRID_MOUNTED is 0 and therefore the default of a GridPositions field.
            /// </summary>
            NO_GRID_MOUNTED = 0,
            EXTERNAL_GRID = 1,
            INTERNAL_GRID = 2,
            FWS_GRID = 3,
            SLOT_1 = 4,
            SLOT_2 = 5
        }

        /// <summary>
        /// Grid support position byte as the table state reports it (item GetGridSupportPosition),
        /// in the values of TableStateGridSupportStatus.
        /// </summary>
        public enum HardwareGridPositions : byte
        {
            /// <summary>
            /// Member names repeat some GridPositions names, but the values come from
            /// TableStateGridSupportStatus. Equal names therefore do not mean equal bytes; for
            /// example GridPositions.SLOT_1 is fixed at 4 while this SLOT_1 takes the
            /// gridInPositionForXRays constant. Each constant must fit in a byte for the enum to
            /// compile.
            /// </summary>
            EXTERNAL_GRID = TableStateGridSupportStatus.gridOut,
            SLOT_1 = TableStateGridSupportStatus.gridInPositionForXRays,
            FILTER = TableStateGridSupportStatus.waitGridInPositionForXRays,
            SLOT_2 = TableStateGridSupportStatus.gridParked
        }

        /// <summary>
        /// Nibble value of a pressed test or edition button in the table state.
        /// </summary>
        public enum ButtonStatus : byte
        {
            IS_DOWN = 1
        }

        /// <summary>
        /// First byte (packet type) of the alignment queries (GenericPacket), as the mover tests match it.
        /// </summary>
        public static class Query21Data
        {
            /// <summary>
            /// Parameter is the enum's only member, so any other byte cast to Index has no name.
            /// </summary>
            public enum Index : byte
            {
                Parameter = BELVEVEXProtocol.PacketTypes.GenericPacket
            }
        }

        /// <summary>
        /// Values of the MachineType setting that the grid decoding tells apart.
        /// </summary>
        public static class ProGmaxSettings
        {
            public enum ProGmaxMachineTypes : byte
            {
                /// <summary>
                /// Only these two MachineType values are named; any other setting value matches
                /// neither member.
                /// </summary>
                PROGMAX_SPACIUM = 1,
                PROGMAX_4FWS = 2
            }
        }

		#endregion

		#region Delegates and Events definition

		/// <summary>
		/// Events start with no handlers, so each is null until something subscribes, and raising
		/// one requires a null check.
		/// </summary>
		public event TableAvailableHandler TableAvailable;
		public event TableWaitingHandler TableWaiting;
		public event AckReceivedHandler AckReceived;
		public event APRSentToTableHandler APRSentToTable;
		public event TableAPRLoadedHandler TableAPRLoaded;
		public event ImageFlipChangedEventHandler ImageFlipChangedEvent;
		public event GetPositionsReceivedHandler GetPositionsReceivedEvent;
		public event ADCValuesReceivedEventHandler ADCValuesReceivedEvent;
		public event GetCollimatorPositionsReceivedHandler GetCollimatorPositionsReceivedEvent;
		public event CollimatorModeReceivedEventHandler CollimatorModeReceivedEvent;
		public event CollimatorKeyReceivedEventHandler CollimatorKeyReceivedEvent;
		public event CollimatorFilterReceivedEventHandler CollimatorFilterReceivedEvent;
		public event CollimatorLightEventHandler CollimatorLightEvent;
		public event PositionReachedHandler PositionReached;
		public event RADPressedHandler RADPressed;
		public event MicroPressedHandler MicroPressed;
		public event LIHPressedHandler LIHPressed;
		public event TableAlignmentEventHandler TableAlignmentEvent;
		public event EmergencyButtonEventHandler EmergencyButtonEvent;
		public event ServiceKeyHandler ServiceKey;
		public event TableErrorHandler TableError;
		public event NackReceivedHandler NackReceived;
		public event TableWarningHandler TableWarning;
		public event TableRampsSpeedsCalibrationReceivedHandler TableRampsSpeedsCalibrationReceived;
		public event TablePositionsCalibrationReceivedHandler TablePositionsCalibrationReceived;
		public event PrepPressedHandler PrepPressed;
		public event ScopyPressedHandler ScopyPressed;
		public event DeviceInfoReceivedHandler DeviceInfoReceived;
		public event MovementsInhibitedHandler MovementsInhibited;
		public event TableInformationProcessedHandler TableInformationProcessed;
		public event ConsoleInformationReceivedHandler ConsoleInformationReceived;
		public event JoysticksReleasedHandler JoysticksReleased;
		public event GridStatusHandler GridStatus;
		public event TomographyCancelledHandler TomographyCancelled;
		public event DirectModeInputEventHandler DirectModeInputEvent;
		public event TableIsSleepingHandler TableIsSleeping;
		public event CassetteInformationReceivedHandler CassetteInformationReceived;
		public event TableManualCommandsReceivedHandler TableManualCommandsReceived;
		public event TomographyInformationReceivedHandler TomographyInformationReceived;
		public event AnswerReceivedHandler AnswerReceived;
		public event GetPositionReceivedHandler GetPositionReceived;
		public event MoverStatusChangedHandler MoverStatusChanged;
		public event MoverImagerChangedHandler MoverImagerChanged;
		public event TomosFileCreatedHandler TomosFileCreated;


		#endregion

        /// <summary>
        /// Static, so this one reference is shared by every ProtocolImplementation in the process
        /// rather than held per instance.
        /// </summary>
        private static ProtocolImplementation theInstance;

        /// <summary>
        /// Both commands are public fields starting null, so any caller can replace them directly
        /// with no notification to the class.
        /// </summary>
        public Command toDoWhenMovePressed = null;
        public Command toDoWhenMoveReleased = null;

        /// <summary>
        /// Starts at 0 before any laser status has been saved.
        /// </summary>
        private byte lighted; // Last saved status of laser (On/Off)
        private bool ignoreNextLightStatusUntilChanged;

        private int nbAckTimerEnded = 0;
        private bool blockScopy = false;

		private CommandsPosition myLastJogPacket;
		private TouchScreenTableCommands myLastTouchControls;
		/// <summary>
		/// Timer that drives the acknowledgement wait. The expiry count is kept separately in
		/// nbAckTimerEnded. Replaced by each connect; this first instance is never started.
		/// </summary>
		private PlatinumTimer myAckTimer = new PlatinumTimer();
		private bool watchdogProcedureStarted = false;
		private bool hasToSimulateRelease = false;
		/// <summary>
		/// Starts null until a message to resend is stored.
		/// </summary>
		private byte[] toSendIfTimerFails;
		/// <summary>
		/// No initializer, so it starts false.
		/// </summary>
		private bool prepAndRadMustBePressed;
        private bool tableSleeps = false;

        /// <summary>
        /// Public, unlike its partner moveReleasedSimulated, so outside code can set it directly.
        /// </summary>
        public bool moveSimulated = false;
        private bool moveReleasedSimulated = false;

        /// <summary>
        /// Among these button flags only isPrepPressed and isScopyPressed are public and writable
        /// from outside the class. prepLastPressed and radLastPressed hold a second value beside
        /// isPrepPressed and isRadPressed.
        /// </summary>
        private bool isMovePressed = false;
        public bool isPrepPressed = false;
        private bool prepLastPressed = false;
        private bool isRadPressed = false;
        private bool radLastPressed = false;
        private bool isMicroPressed = false;
        public bool isScopyPressed = false;
        private bool isLIHPressed = false;
        private bool isCenterPanelPressed = false;
        private bool isCenterTiltingPressed = false;
        private bool isCenterTubePressed = false;
        private bool isCollimatorLightPressed = false;

        // Used for Iris value saving to database when released 
        private int myLastIrisValue = 0;
    }
}
