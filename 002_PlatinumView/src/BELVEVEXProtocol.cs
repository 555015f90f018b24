/*
 * Holds the numeric and string codes of the BELVEVEX message protocol as compile-time constants,
 * grouped into nested static classes that have no behaviour of their own. PacketTypes gives the
 * top-level packet numbers, and many other classes are named after a packet type and list the
 * codes used with it. PacketTypesSize pairs many packet names with a size value. Every member is
 * const, so C# copies each value into any assembly that references it when that assembly is
 * compiled, and a changed number reaches other projects only after they are rebuilt. Several
 * tables share one numbering for the same axes or quantities, but others reuse names with
 * different numbers, so matches must be checked value by value.
 */
using System;

namespace PlatinumView
{
    /// <summary>
    /// Being static, it cannot be instantiated and serves only as a container, so members are
    /// reached as BELVEVEXProtocol.PacketTypes.GetPosition and so on. Values are not unique across
    /// tables: 0 appears in almost every class, so a bare number has meaning only together with the
    /// table it came from.
    /// </summary>
    public static class BELVEVEXProtocol
    {
        /// <summary>
        /// Held as a string rather than a number, so any comparison made with it is a text
        /// comparison unless the caller parses it; as a const it is fixed into each referencing
        /// assembly at that assembly's compile time.
        /// </summary>
        public const string currentProtocolRevision = "1.16";
        /// <summary>
        /// Axis indices typed UInt16, unlike most tables here, which use int. A UInt16 constant
        /// widens to int implicitly, while an int constant converts to UInt16 implicitly only when
        /// it is a constant between 0 and 65535. The values cover 0 to 16 with no gaps despite the
        /// unordered listing, and indices 0 to 11 line up with JogMovements: 0 longitudinal panel,
        /// 5 tube, 9 collimator cross, and so on.
        /// </summary>
        public class IHMAxis
        {
            public const UInt16 collimatorCross = 9;
            public const UInt16 collimatorLong = 10;
            public const UInt16 collimatorLamp = 11;
            public const UInt16 tube = 5;
            public const UInt16 SID = 6;
            public const UInt16 sfd = 7;
            public const UInt16 lifter = 2;
            public const UInt16 tilting = 3;
            public const UInt16 transversalPanel = 1;
            public const UInt16 longitudinalPanel = 0;
            /// <summary>
            /// realSID is 13 and SID is 6; they are separate indices and not interchangeable.
            /// </summary>
            public const UInt16 realSID = 13;
            public const UInt16 compressor = 8;
            public const UInt16 compressorStraingage = 12;
            /// <summary>
            /// Equal to collimatorLamp, since both are 11. C# rejects two case labels with the same
            /// constant value, so a switch over these constants can list only one of the two, and a
            /// received 11 matches both names.
            /// </summary>
            public const UInt16 collimatorIris = 11;
            public const UInt16 column = 4;
            /// <summary>
            /// Extract and insert are two axis indices here, 14 and 15, while SetGridPosition
            /// expresses the same pair as the data values 0 and 1.
            /// </summary>
            public const UInt16 gridExtract = 14;
            public const UInt16 gridInsert = 15;
            /// <summary>
            /// The highest index in this table. SetPosition has its own TrackingEnabled code, 19,
            /// so the two constants are not interchangeable.
            /// </summary>
            public const UInt16 TrackingEnabled = 16;
        }
        /// <summary>
        /// Codes for the Acknowledge packet. The int members hold a category number or a bare
        /// sub-code, and the string members spell codes as six hexadecimal digits. The first pair,
        /// 80, is 128, which is PacketTypes.Acknowledge. The middle pair is the category: 00, 01,
        /// 02, 32 for Platinum_Event = 50, or FF for Error = 255. The last pair is the sub-code.
        /// For example, Event_20 is "800114": 80, then 01 for Event, then hex 14, which is 20.
        /// </summary>
        public static class Acknowledge
        {
            /// <summary>
            /// Category 0. Its sub-codes mix string forms (0 to 5 and 255) with bare int forms (20,
            /// 21 and 50). The int members hold only the sub-code, without the 80 and category
            /// prefix, so they cannot be compared directly with the six-digit strings.
            /// </summary>
            public const int CommunicationAcknowledge = 0;
            public const string CommunicationAcknowledge___0 = "800000";
            public const string CommunicationAcknowledge___1 = "800001";
            public const string CommunicationAcknowledge___2 = "800002";
            public const string CommunicationAcknowledge___3 = "800003";
            public const string CommunicationAcknowledge___4 = "800004";
            public const string CommunicationAcknowledge___5 = "800005";
            public const int CommunicationAcknowledge__20 = 20;
            public const int CommunicationAcknowledge__21 = 21;
            public const int CommunicationAcknowledge__50 = 50;
            /// <summary>
            /// The final FF is 255, the same number as AcknowledgeAcks.nack and as the Error
            /// category.
            /// </summary>
            public const string CommunicationAcknowledge_255 = "8000FF";
            /// <summary>
            /// Category 1. Its sub-codes partly match AcknowledgeEvents: 0 positionReached, 10
            /// longitudinalPanelMoved, 12 lifterMoved, 13 tiltingMoved, 15 columnMoved, 20
            /// tubeMoved and 24 SIDMoved share their numbers. Sub-codes 1, 30, 31 and 40 to 44 have
            /// no entry there.
            /// </summary>
            public const int Event = 1;
            public const string Event__0 = "800100";
            public const string Event__1 = "800101";
            /// <summary>
            /// Hex 0A is 10, so the name and the string agree. From 10 upward the last pair is
            /// hexadecimal, not decimal, which is why Event_20 ends in 14 rather than 20.
            /// </summary>
            public const string Event_10 = "80010A";
            /// <summary>
            /// Sub-codes kept as int (11, 14, 16 to 19, 21 to 23, 25 to 27 and 50) exist only as
            /// bare numbers here. In the layout of the strings, 11 would take the final pair 0B.
            /// </summary>
            public const int Event_11 = 11;
            public const string Event_12 = "80010C";
            public const string Event_13 = "80010D";
            public const int Event_14 = 14;
            public const string Event_15 = "80010F";
            public const int Event_16 = 16;
            public const int Event_17 = 17;
            public const int Event_18 = 18;
            public const int Event_19 = 19;
            public const string Event_20 = "800114";
            public const int Event_21 = 21;
            public const int Event_22 = 22;
            public const int Event_23 = 23;
            public const string Event_24 = "800118";
            public const int Event_25 = 25;
            public const int Event_26 = 26;
            public const int Event_27 = 27;
            public const string Event_30 = "80011E";
            public const string Event_31 = "80011F";
            public const string Event_40 = "800128";
            public const string Event_41 = "800129";
            public const string Event_42 = "80012A";
            public const string Event_43 = "80012B";
            public const string Event_44 = "80012C";
            public const int Event_50 = 50;
            /// <summary>
            /// Category 2. Only sub-codes 0 and 1 have string forms, while 2 to 5, 10 to 12 and 20
            /// to 23 exist as bare ints. AcknowledgeWarnings names 0 gridInserted and 1
            /// gridEjected, the two numbers that have strings here.
            /// </summary>
            public const int Warning = 2;
            public const string Warning___0 = "800200";
            public const string Warning___1 = "800201";
            public const int Warning___2 = 2;
            public const int Warning___3 = 3;
            public const int Warning___4 = 4;
            public const int Warning___5 = 5;
            public const int Warning__10 = 10;
            public const int Warning__11 = 11;
            public const int Warning__12 = 12;
            public const int Warning__20 = 20;
            public const int Warning__21 = 21;
            public const int Warning__22 = 22;
            public const int Warning__23 = 23;
            /// <summary>
            /// Category 50, written as hex 32 in Platinum_Event___0 = "803200". The number 50 is
            /// also CommunicationAcknowledge__50 and Event_50, so the number alone does not
            /// identify the category.
            /// </summary>
            public const int Platinum_Event = 50;
            public const string Platinum_Event___0 = "803200";
            /// <summary>
            /// Category 255, written FF in the strings. Error__10 is a bare sub-code with no string
            /// form, and AcknowledgeError has no entry with the value 10.
            /// </summary>
            public const int Error = 255;
            public const string Error___0 = "80FF00";
            public const string Error___1 = "80FF01";
            public const string Error___2 = "80FF02";
            public const int Error__10 = 10;
        }
        /// <summary>
        /// Result codes for an acknowledgement: ack 0, busy 1, outOfRange 2 and nack 255. Any other
        /// value has no name in this table.
        /// </summary>
        public static class AcknowledgeAcks
        {
            public const int ack = 0;
            public const int nack = 255;
            public const int busy = 1;
            public const int outOfRange = 2;
        }
        /// <summary>
        /// Error sub-codes. Values 0 to 4 are contiguous, then the table jumps to 11, 20 and 21.
        /// Acknowledge.Error___0 to Error___2 are the prefixed string forms of the first three
        /// numbers.
        /// </summary>
        public static class AcknowledgeError
        {
            public const int positionNotReached = 0;
            public const int BELVEVEXAbortedItsmission = 1;
            public const int parametersOutOfRange = 2;
            public const int trackingForbidden = 3;
            public const int setPositionImpossible = 4;
            /// <summary>
            /// The jump from 4 to 11 leaves 5 to 10 and 12 to 19 without an error name in this
            /// table.
            /// </summary>
            public const int generalError = 11;
            public const int compressionOut = 20;
            public const int FPinStitching = 21;
        }
        /// <summary>
        /// Event sub-codes in ascending order with gaps: 1, 14, 16 to 18, 21 to 23, 25 to 27, 29 to
        /// 31 and 39 to 48 have no name. Each value is a number that follows the Event category, so
        /// positionReached = 0 shares its number with Acknowledge.Event__0 = "800100".
        /// </summary>
        public static class AcknowledgeEvents
        {
            public const int positionReached = 0;
            public const int radioAxisAligned = 2;
            public const int tiltingAligned = 3;
            public const int axisReleased = 4;
            public const int transversalAligned = 5;
            public const int longitudinalAligned = 6;
            public const int aprLoaded = 7;
            public const int aprCancelled = 8;
            public const int errorResetQuery = 9;
            public const int longitudinalPanelMoved = 10;
            public const int transversalPanelMoved = 11;
            public const int lifterMoved = 12;
            public const int tiltingMoved = 13;
            public const int columnMoved = 15;
            public const int focalMoved = 19;
            public const int tubeMoved = 20;
            public const int SIDMoved = 24;
            public const int flatPanelMoved = 28;
            /// <summary>
            /// Collimator events run 32 to 37 in the same order (cross, long, light, iris, filter,
            /// mode) as SetParameters codes 42 to 47. Each event here is that set code minus 10.
            /// </summary>
            public const int collimatorCrossMoved = 32;
            public const int collimatorLongMoved = 33;
            public const int collimatorLightChanged = 34;
            public const int collimatorIrisMoved = 35;
            public const int collimatorFilterChanged = 36;
            public const int collimatorModeChanged = 37;
            public const int planResetQuery = 38;
            public const int tomosFileCreated = 49;
        }
        /// <summary>
        /// Warning sub-codes: grid states at 0, 1, 6 and 7 and compressor states at 8 and 9.
        /// Numbers 2 to 5 have no name.
        /// </summary>
        public static class AcknowledgeWarnings
        {
            public const int gridInserted = 0;
            public const int gridEjected = 1;
            public const int gridOscillating = 6;
            public const int gridMoving = 7;
            public const int compressorOnField = 8;
            public const int compressorInPark = 9;
        }
        /// <summary>
        /// Cassette states, including None = -1, the only negative value in any table here, so an
        /// unsigned type cannot hold None. DetectorPositionData maps the same words differently (0
        /// Ejected, 1 Inserted, 2 None), so values from the two tables must not be mixed.
        /// </summary>
        public static class CassettePositionValues
        {
            public const int None = -1;
            public const int Out = 0;
            public const int In = 1;
            public const int Parking = 2;
        }
        /// <summary>
        /// Collimator command codes grouped by tens: cross blades 10 to 15, long blades 20 to 25,
        /// filter 30, mode 35, lamp, laser marker and button lock 40 to 42, field-of-view sizes 50
        /// to 53, and iris 60. The cross and long groups run in parallel, with each long code equal
        /// to the cross code plus 10: halt is 10 and 20, and blade position is 15 and 25.
        /// </summary>
        public static class CollimatorCommands
        {
            public const int MoveCollimatorMagPosition = 0;
            public const int MoveCollimatorCrossHalt = 10;
            public const int MoveCollimatorCrossOpenVelocity = 11;
            public const int MoveCollimatorCrossCloseVelocity = 12;
            public const int MoveCollimatorCrossAnalogOpenVelocity = 13;
            public const int MoveCollimatorCrossAnalogCloseVelocity = 14;
            public const int SetCollimatorBladesCrossPosition = 15;
            /// <summary>
            /// Listed among the cross codes but valued 60, the only code in the 60 range. Source
            /// order here does not follow numeric order.
            /// </summary>
            public const int SetCollimatorBladesIrisPosition = 60;
            public const int MoveCollimatorLongHalt = 20;
            public const int MoveCollimatorLongOpenVelocity = 21;
            public const int MoveCollimatorLongCloseVelocity = 22;
            public const int MoveCollimatorLongAnalogOpenVelocity = 23;
            public const int MoveCollimatorLongAnalogCloseVelocity = 24;
            public const int SetCollimatorBladesLongPosition = 25;
            public const int BeamHardeningFilter = 30;
            public const int Lamp = 40;
            public const int LaserMarker = 41;
            public const int LockUnlockMagButtons = 42;
            public const int SetCollimatorMode = 35;
            /// <summary>
            /// The field-of-view codes 50 to 53 carry the same numbers as
            /// SetParameters.SetNormalFovEvent through SetM3FovEvent.
            /// </summary>
            public const int SetNormalFovSize = 50;
            public const int SetM1FovSize = 51;
            public const int SetM2FovSize = 52;
            public const int SetM3FovSize = 53;
        }
        /// <summary>
        /// Filter IDs typed UInt16. The listing is not in numeric order: _AlCu is 3 and _Al2Cu is
        /// 2. An array indexed by these IDs therefore needs four slots, 0 to 3.
        /// </summary>
        public static class CollimatorFilterStaticIDS
        {
            public const UInt16 _none = 0;
            public const UInt16 _2Al = 1;
            public const UInt16 _AlCu = 3;
            public const UInt16 _Al2Cu = 2;
        }
        /// <summary>
        /// Collimator query codes 0 to 5, plus GetCollimatorMode = 35, the same number as
        /// CollimatorCommands.SetCollimatorMode. The read code and the set code for mode therefore
        /// share one value.
        /// </summary>
        public static class CollimatorStatus
        {
            public const int GetCollimatorInfoCrossPosition = 0;
            public const int GetCollimatorInfoLongPosition = 1;
            public const int GetCollimatorInfoBeamHardeningFilter = 2;
            public const int GetCollimatorInfoLamp = 3;
            public const int GetCollimatorInfoSwivelAngle = 4;
            public const int GetCollimatorInfoIrisPosition = 5;
            public const int GetCollimatorMode = 35;
        }
        /// <summary>
        /// Portrait is 0 and Landscape is 1. Both getDetectorInformation.DetectorOrientation and
        /// setDetectorInformation.DetectorOrientation are 0, which belongs to a separate numbering
        /// from these values.
        /// </summary>
        public static class DetectorOrientationData
        {
            public const int Portrait = 0;
            public const int Landscape = 1;
        }
        /// <summary>
        /// Detector support positions. None is 2 here, whereas CassettePositionValues uses -1 for
        /// None.
        /// </summary>
        public static class DetectorPositionData
        {
            public const int Ejected = 0;
            public const int Inserted = 1;
            public const int None = 2;
        }
        /// <summary>
        /// Absent is 0 and Present is 1. getDetectorInformation.DetectorPresence is 2, and
        /// setDetectorInformation has no code for presence.
        /// </summary>
        public static class DetectorPresenceData
        {
            public const int Absent = 0;
            public const int Present = 1;
        }
        /// <summary>
        /// DeviceInfo query codes. Codes 1 to 6 cover vendor, gantry and protocol identification,
        /// 10 to 16 name sub-systems, and 19 onward are capability flags and per-axis firmware and
        /// application entries. Codes 0, 7 to 9, 17, 18 and 22 are unnamed. Firmware and
        /// application codes alternate per axis from 24 to 35: lifter 24/25, column 26/27, tilting
        /// 28/29, flat panel 30/31, tube 32/33, longitudinal panel 34/35.
        /// </summary>
        public static class DeviceInfo
        {
            public const int VendorName = 1;
            public const int GantryName = 2;
            public const int GantryVersion = 3;
            public const int GantrySoftwareVersion = 4;
            public const int GantryFirmwareVersion = 5;
            public const int GantryProtocolVersion = 6;
            public const int mover = 10;
            public const int m32 = 11;
            public const int keyboard = 12;
            public const int RX = 13;
            /// <summary>
            /// This SID is a DeviceInfo code, 14, while IHMAxis.SID is 6 and
            /// GetPosition.GetCurrentSidPosition is 14, so equal names across tables do not imply
            /// equal values.
            /// </summary>
            public const int SID = 14;
            public const int Compressor = 15;
            public const int Panel = 16;
            /// <summary>
            /// hasLongitudinalPanel is 20 and hasCompression is 19, so the listing reverses their
            /// numeric order.
            /// </summary>
            public const int hasLongitudinalPanel = 20;
            public const int hasCompression = 19;
            public const int machineType = 21;
            public const int TID = 23;
            public const int lifterFirmware = 24;
            public const int lifterApplication = 25;
            public const int columnFirmware = 26;
            public const int columnApplication = 27;
            public const int tiltingFirmware = 28;
            public const int tiltingApplication = 29;
            public const int flatPanelFirmware = 30;
            public const int flatPanelApplication = 31;
            public const int tubeFirmware = 32;
            public const int tubeApplication = 33;
            public const int longitudinalPanelFirmware = 34;
            public const int longitudinalPanelApplication = 35;
            public const int isOptima = 36;
            public const int usesConventionalGridSupport = 37;
        }
        /// <summary>
        /// A UInt16 pair: expandAxis 0 and repairAxis 1. SetCalibrationParametersPositions has an
        /// ExpandsOrRepairsLimits code per axis (5, 13, 19, 25, 31, 37, 42, 48 and 65) whose names
        /// the get table lacks. In the get table, 19 is LifterMinPosition instead.
        /// </summary>
        public static class ExpandRepairValues
        {
            public const UInt16 expandAxis = 0;
            public const UInt16 repairAxis = 1;
        }
        /// <summary>
        /// Generic commands start at 1, and 0 has no name. Alignment commands are spread across 1,
        /// 2, 3, 10 and 11, with releaseAlignments at 4.
        /// </summary>
        public static class GenericPacket
        {
            public const int alignThreeRadioAxis = 1;
            public const int alignTiltingAxis = 2;
            public const int alignTransversalPanel = 3;
            public const int releaseAlignments = 4;
            public const int collimatorLamp = 5;
            public const int setGridExpelledMode2SwitchMode1 = 6;
            public const int setGridLoaded = 7;
            public const int setGridEnabled = 8;
            public const int stitching = 9;
            public const int alignLongitudinalPanel = 10;
            public const int alignTubeAxis = 11;
        }
        /// <summary>
        /// Position-calibration codes under a name matching
        /// PacketTypes.GetCalibrationParametersPositions (57). Values 3, 5 to 7, 13, 21, 25 to 27,
        /// 31 to 33, 37, 39, 42, 48, 51 to 58, 64, 65 and 100 are unnamed. Names shared with
        /// SetCalibrationParametersPositions keep equal values up to 102, but they diverge from 104
        /// onward.
        /// </summary>
        public static class GetCalibrationParametersPositions
        {
            public const int LongitudinalPanelMinPosition = 0;
            public const int LongitudinalPanelCenterPosition = 1;
            public const int LongitudinalPanelMaxPosition = 2;
            public const int LongitudinalPanelPresent = 4;
            public const int TransversalPanelMinPosition = 8;
            public const int TransversalPanelCenterPosition = 9;
            public const int TransversalPanelMaxPosition = 10;
            public const int TransversalPanelMinInterval = 11;
            public const int TransversalPanelMaxInterval = 12;
            public const int TransversalPanelHeightOffset = 14;
            public const int LifterDefaultHeight = 15;
            public const int LifterReferenceMinPosition = 16;
            public const int LifterMaxPosition = 17;
            public const int LifterDistanceBetweenGroundAndMin = 18;
            public const int LifterMinPosition = 19;
            public const int LifterReferencePosition = 20;
            /// <summary>
            /// Listed among the lifter codes but valued 106, between CollimatorManualSpeed 105 and
            /// N23_DNR 107. The set table uses 104 for the same name.
            /// </summary>
            public const int LifterAutoCalibration = 106;
            public const int TiltingMinPosition = 22;
            public const int TiltingCenterPosition = 23;
            public const int TiltingMaxPosition = 24;
            public const int ColumnMinPosition = 28;
            public const int ColumnCenterPosition = 29;
            public const int ColumnMaxPosition = 30;
            public const int TubeMinPosition = 34;
            public const int TubeCenterPosition = 35;
            public const int TubeMaxPosition = 36;
            public const int FocalStop = 38;
            public const int FocalMinADCPosition = 40;
            public const int FocalMaxADCPosition = 41;
            public const int FocalMinPosition = 43;
            public const int FocalMaxPosition = 44;
            public const int FlatPanelMinPosition = 45;
            public const int FlatPanelCenterPosition = 46;
            public const int FlatPanelMaxPosition = 47;
            public const int CollimatorCrossOffset = 49;
            public const int CollimatorLongOffset = 50;
            public const int CollimatorFilters = 59;
            public const int CollimatorIris = 60;
            public const int CompressionMinPosition = 61;
            public const int CompressionEjectPosition = 62;
            public const int CompressionMaxPosition = 63;
            public const int CompressionMinForce = 66;
            public const int CompressionMaxForce = 67;
            public const int CompressionMinForceCorresp = 68;
            public const int CompressionMaxForceCorresp = 69;
            public const int CompressionDirectPosition = 70;
            public const int DynamicAnticollision = 71;
            public const int CompressionEnabled = 72;
            public const int CeilingHeight = 73;
            public const int MinCeilingBandWidth = 74;
            public const int CeilingAnticollisionBandwidth = 75;
            public const int MinDistanceBetweenGroundII = 76;
            public const int StartupCassetteType = 77;
            public const int MachineType = 78;
            public const int ImageIntensifierType = 79;
            public const int DefaultVerticalImageFlip = 80;
            public const int DefaultHorizontalImageFlip = 81;
            public const int CarriageLongCassetteOffset = 82;
            public const int CarriageCrossCassetteOffset = 83;
            public const int CarriageCassetteDistanceBetweenParkingEject = 84;
            public const int CarriageShuttersMaxAperture = 85;
            public const int CarriageUnit = 86;
            public const int CarriageDistanceBetweenParkXRays = 99;
            public const int CanonLongDimension = 87;
            public const int CanonCrossDimension = 88;
            public const int CollimatorVerticalCrossOffset = 89;
            public const int CollimatorVerticalLongOffset = 90;
            public const int CollimatorMAG0Aperture = 91;
            public const int CollimatorMAG1Aperture = 92;
            public const int CollimatorMAG2Aperture = 93;
            public const int CollimatorMAG3Aperture = 94;
            public const int GridOscillationInterval = 95;
            public const int GridOscillationPosition = 96;
            public const int GridXRaysAllowedDistance = 97;
            public const int ExpackManagement = 98;
            public const int GridSecurityEnabled = 101;
            public const int SuspensionManagement = 102;
            public const int CollimatorLampTimer = 103;
            public const int CollimatorAutoSpeed = 104;
            public const int CollimatorManualSpeed = 105;
            /// <summary>
            /// From here to V2GridSupport, each value is two above the same name in
            /// SetCalibrationParametersPositions: N23_DNR is 107 here and 105 there, and
            /// V2GridSupport is 120 here and 118 there. A get code therefore cannot be reused as
            /// the set code for these names.
            /// </summary>
            public const int N23_DNR = 107;
            public const int N23_MotionDetection = 108;
            public const int FocalMaxCurrent = 109;
            public const int GridMaxCurrent = 110;
            public const int PanelIOMaxCurrent = 111;
            public const int CompressionMaxCurrent = 112;
            public const int IRSecurityBypassed = 113;
            public const int OTCSecurityBypassed = 114;
            public const int DefaultColour = 115;
            public const int ScopyColour = 116;
            public const int PrepColour = 117;
            public const int ExposureColour = 118;
            public const int ReadyColour = 119;
            public const int V2GridSupport = 120;
        }
        /// <summary>
        /// Ramp and speed codes under a name matching
        /// PacketTypes.GetCalibrationParametersRampsSpeeds (58). Most axes use a block of joystick
        /// max speed, automatic max speed, acceleration time and deceleration time, with the
        /// keyboard max speed further on; the lifter, for example, uses 19, 20, 21, 22 and 27.
        /// Every name here has the same value in SetCalibrationParametersRampsSpeed.
        /// </summary>
        public static class GetCalibrationParametersRampsSpeeds
        {
            public const int LongitudinalPanelJoysticksMaxSpeed = 0;
            public const int LongitudinalPanelAutomaticMaxSpeed = 1;
            public const int LongitudinalPanelTimeAcceleration = 2;
            public const int LongitudinalPanelTimeDeceleration = 3;
            public const int LongitudinalPanelKeyboardMaxSpeed = 8;
            /// <summary>
            /// The transversal panel has a single max speed at 10. Code 11 is unnamed, and
            /// acceleration and deceleration follow at 12 and 13.
            /// </summary>
            public const int TransversalPanelMaxSpeed = 10;
            public const int TransversalPanelTimeAcceleration = 12;
            public const int TransversalPanelTimeDeceleration = 13;
            public const int TransversalPanelKeyboardMaxSpeed = 14;
            public const int LifterJoysticksMaxSpeed = 19;
            public const int LifterAutomaticMaxSpeed = 20;
            public const int LifterTimeAcceleration = 21;
            public const int LifterTimeDeceleration = 22;
            public const int LifterKeyboardMaxSpeed = 27;
            public const int TiltingJoysticksMaxSpeed = 28;
            public const int TiltingAutomaticMaxSpeed = 29;
            public const int TiltingTimeAcceleration = 30;
            public const int TiltingTimeDeceleration = 31;
            public const int TiltingKeyboardMaxSpeed = 36;
            public const int ColumnJoysticksMaxSpeed = 38;
            public const int ColumnAutomaticMaxSpeed = 39;
            public const int ColumnTimeAcceleration = 40;
            public const int ColumnTimeDeceleration = 41;
            public const int ColumnKeyboardMaxSpeed = 46;
            public const int TubeJoysticksMaxSpeed = 48;
            public const int TubeAutomaticMaxSpeed = 49;
            public const int TubeTimeAcceleration = 50;
            public const int TubeTimeDeceleration = 51;
            public const int TubeKeyboardMaxSpeed = 56;
            public const int FocalMaxSpeed = 58;
            public const int FocalTimeAcceleration = 60;
            public const int FocalTimeDeceleration = 61;
            public const int FocalKeyboardMaxSpeed = 62;
            public const int FlatPanelJoysticksMaxSpeed = 67;
            public const int FlatPanelAutomaticMaxSpeed = 68;
            public const int FlatPanelTimeAcceleration = 69;
            public const int FlatPanelTimeDeceleration = 70;
            public const int CompressionMaxUpSpeed = 75;
            public const int CompressionMaxDownSpeed = 76;
            public const int CompressionMaxSpeed = 77;
            public const int CompressionAccelerationTime = 79;
            public const int CompressionDecelerationTime = 80;
            public const int GridOscillationSpeed = 83;
            public const int TomoAccelerationTime = 84;
        }
        /// <summary>
        /// Console information codes: IPAddress 0 and MACAddress 1, the same values as in
        /// SetConsoleInformation. The matching PacketTypes entries are 48 and 49.
        /// </summary>
        public static class GetConsoleInformation
        {
            public const int IPAddress = 0;
            public const int MACAddress = 1;
        }
        /// <summary>
        /// Error-info codes 0 to 6. The digit in each name is not its value: Various6 is 1,
        /// Various2 is 2 and Various7 is 6. Callers must use the constants, not the numeral in the
        /// name.
        /// </summary>
        public static class GetErrorInfo
        {
            public const int Various1 = 0;
            public const int Various6 = 1;
            public const int Various2 = 2;
            public const int Various3 = 3;
            public const int Various4 = 4;
            public const int Various5 = 5;
            public const int Various7 = 6;
        }
        /// <summary>
        /// A single code, 0, for the station 1 grid state. The matching packet number is
        /// PacketTypes.GetGridPosition = 23.
        /// </summary>
        public static class GetGridPosition
        {
            public const int GetStation_1_GridState = 0;
        }
        /// <summary>
        /// Two codes, 2 and 3, each naming a group of axes; 0 and 1 are unnamed. PacketTypes lists
        /// GetKEBInfo as 62 and GetKEBInfo_S6 as 63.
        /// </summary>
        public static class GetKEBInfoInfo
        {
            public const int TubeColumnFlatPanel = 2;
            public const int LifterTiltingLongPanel = 3;
        }
        /// <summary>
        /// Mover status values 0 to 10 with no gaps. SetMoVerStatus repeats each of them with the
        /// same number except MoVerErrorStatus = 2.
        /// </summary>
        public static class GetMoverStatus
        {
            public const int MoVerInitStatus = 0;
            public const int MoVerReadyStatus = 1;
            public const int MoVerErrorStatus = 2;
            public const int MoVerCalibrationStatus = 3;
            public const int MoVerRadioStatus = 4;
            public const int MoVerTomoStatus = 5;
            public const int MoVerStitchingStatus = 6;
            public const int MoVerAPRStatus = 7;
            public const int MoVerSuspensionStatus = 8;
            public const int URO = 9;
            public const int MoVerTomosynthesisStatus = 10;
        }
        /// <summary>
        /// Codes in four blocks of 20 over the same eighteen quantities: minimum position or angle
        /// 0 to 17, maximum 20 to 37, minimum speed 40 to 57 and maximum speed 60 to 77. For one
        /// quantity the four codes differ by 20 each; SID, for example, gives 14, 34, 54 and 74.
        /// Codes 18, 19, 38, 39, 58, 59 and 78 to 89 are unnamed.
        /// </summary>
        public static class GetParameters
        {
            /// <summary>
            /// The quantity order 0 to 17 matches GetPosition's current-value codes, SetPosition's
            /// MoveAbs codes and SetParameters' speed codes. For example, 9 is tube height in all
            /// four tables.
            /// </summary>
            public const int GetTableLongMinPosition = 0;
            public const int GetTableLatMinPosition = 1;
            public const int GetTableHeightMinPosition = 2;
            public const int GetTableLongTiltMinAngle = 3;
            public const int GetTableLatTiltMinAngle = 4;
            public const int GetArmLongMinPosition = 5;
            public const int GetArmLatMinPosition = 6;
            public const int GetArmLongTiltMinAngle = 7;
            public const int GetArmLatMinAngle = 8;
            public const int GetTubeHeightMinPosition = 9;
            public const int GetTubeLongTiltMinAngle = 10;
            public const int GetTubeLatMinAngle = 11;
            public const int GetTubeRotateMinAngle = 12;
            public const int GetFPDNearAwayMinPosition = 13;
            public const int GetSidMinPosition = 14;
            public const int GetSodMinPosition = 15;
            public const int GetCARMCRACAUMinAngle = 16;
            public const int GetCARMLAORAOMinAngle = 17;
            public const int GetTableLongMaxPosition = 20;
            public const int GetTableLatMaxPosition = 21;
            public const int GetTableHeightMaxPosition = 22;
            public const int GetTableLongTiltMaxAngle = 23;
            public const int GetTableLatTiltMaxAngle = 24;
            public const int GetArmLongMaxPosition = 25;
            public const int GetArmLatMaxPosition = 26;
            public const int GetArmLongTiltMaxAngle = 27;
            public const int GetArmLatMaxAngle = 28;
            public const int GetTubeHeightMaxPosition = 29;
            public const int GetTubeLongTiltMaxAngle = 30;
            public const int GetTubeLatMaxAngle = 31;
            public const int GetTubeRotateMaxAngle = 32;
            public const int GetFPDNearAwayMaxPosition = 33;
            public const int GetSidMaxPosition = 34;
            public const int GetSodMaxPosition = 35;
            public const int GetCARMCRACAUMaxAngle = 36;
            public const int GetCARMLAORAOMaxAngle = 37;
            public const int GetTableLongMinSpeed = 40;
            public const int GetTableLatMinSpeed = 41;
            public const int GetTableHeightMinSpeed = 42;
            public const int GetTableLongTiltMinSpeed = 43;
            public const int GetTableLatTiltMinSpeed = 44;
            public const int GetArmLongMinSpeed = 45;
            public const int GetArmLatMinSpeed = 46;
            public const int GetArmLongTiltMinSpeed = 47;
            public const int GetArmLatTiltMinSpeed = 48;
            public const int GetTubeHeightMinSpeed = 49;
            public const int GetTubeLongTiltMinSpeed = 50;
            public const int GetTubeLatMinSpeed = 51;
            public const int GetTubeRotateMinSpeed = 52;
            public const int GetFPDNearAwayMinSpeed = 53;
            public const int GetSidMinSpeed = 54;
            public const int GetSodMinSpeed = 55;
            public const int GetCARMCRACAUMinSpeed = 56;
            public const int GetCARMLAORAOMinSpeed = 57;
            public const int GetTableLongMaxSpeed = 60;
            public const int GetTableLatMaxSpeed = 61;
            public const int GetTableHeightMaxSpeed = 62;
            public const int GetTableLongTiltMaxSpeed = 63;
            public const int GetTableLatTiltMaxSpeed = 64;
            public const int GetArmLongMaxSpeed = 65;
            public const int GetArmLatMaxSpeed = 66;
            public const int GetArmLongTiltMaxSpeed = 67;
            public const int GetArmLatTiltMaxSpeed = 68;
            public const int GetTubeHeightMaxSpeed = 69;
            public const int GetTubeLongTiltMaxSpeed = 70;
            public const int GetTubeLatMaxSpeed = 71;
            public const int GetTubeRotateMaxSpeed = 72;
            public const int GetFPDNearAwayMaxSpeed = 73;
            public const int GetSidMaxSpeed = 74;
            public const int GetSodMaxSpeed = 75;
            public const int GetCARMCRACAUMaxSpeed = 76;
            public const int GetCARMLAORAOMaxSpeed = 77;
            /// <summary>
            /// Stands outside the four blocks at 90, after the unnamed range that follows the last
            /// max-speed code, 77.
            /// </summary>
            public const int GetStitchMaxAllowedSteps = 90;
        }
        /// <summary>
        /// Codes 0 to 17 read the current value of the same quantities that GetParameters 0 to 17
        /// bound. Codes 18 to 26 are status queries such as alignment, MAG status, detector,
        /// emergency button and compression force, followed by state and register reads at 30, 31
        /// and 40 to 43. Codes 27 to 29 and 32 to 39 are unnamed.
        /// </summary>
        public static class GetPosition
        {
            public const int GetCurrentTableLongPosition = 0;
            public const int GetCurrentTableLatPosition = 1;
            public const int GetCurrentTableHeightPosition = 2;
            public const int GetCurrentTableLongTiltAngle = 3;
            public const int GetCurrentTableLatTiltAngle = 4;
            public const int GetCurrentArmLongPosition = 5;
            public const int GetCurrentArmLatPosition = 6;
            public const int GetCurrentArmLongTiltAngle = 7;
            public const int GetCurrentArmLatAngle = 8;
            public const int GetCurrentTubeHeightPosition = 9;
            public const int GetCurrentTubeLongTiltPosition = 10;
            public const int GetCurrentTubeLatAngle = 11;
            public const int GetCurrentTubeRotateAngle = 12;
            public const int GetCurrentFPDNearAwayPosition = 13;
            public const int GetCurrentSidPosition = 14;
            public const int GetCurrentSodPosition = 15;
            public const int GetCurrentAngleCARMCRACAUPosition = 16;
            public const int GetCurrentAngleCARMLAORAOPosition = 17;
            public const int areAxisAligned = 18;
            public const int getStatusMAG = 19;
            public const int GetDetectororientation = 20;
            public const int GetDetectorcenteroffsetposition = 21;
            public const int GetActiveDetectorStationNumber = 22;
            public const int isEmergencyButtonPressed = 23;
            /// <summary>
            /// 24 is also TableState.GetCompressionForce, and 25 below matches
            /// TableState.GetFlatPanelPosition. TableState uses its own numbering otherwise.
            /// </summary>
            public const int getCompressionForce = 24;
            public const int GetCurrentFlatPanelPosition = 25;
            public const int GetInputStatus = 26;
            public const int GetMotionImmobilizerstate = 30;
            public const int GetProximitySwitchstate = 31;
            public const int GetCMTHWinputregister = 40;
            public const int GetCMTHWoutputregister = 41;
            public const int GetOutputs1 = 42;
            public const int GetOutputs2 = 43;
        }
        /// <summary>
        /// SFD information read codes 0 to 4. SetSFDInformation also uses 0 for cassette position,
        /// but its codes 1 to 5 carry different names, so only 0 lines up by name.
        /// </summary>
        public static class GetSFDInformation
        {
            public const int GetCassettePosition = 0;
            public const int GetCassetteFormat = 1;
            public const int MaximumCassetteCuts = 2;
            public const int SelectedCassetteCuts = 3;
            public const int finishedCuts = 4;
        }
        /// <summary>
        /// Named for both the get and set IRM image packets (PacketTypes 10 and 11). flipsHCode and
        /// brightnessHCode are codes 0 and 1. The remaining members form two value sets, four flip
        /// aspects from 0 to 3 and decrease/increase as 0 and 1. Because every set starts at 0, one
        /// number means different things depending on which set it is read against.
        /// </summary>
        public static class GetSetIRMImageInformation
        {
            public const int flipsHCode = 0;
            public const int brightnessHCode = 1;
            public const int SetIRMImageInformationNormalAspect = 0;
            public const int SetIRMImageInformationReversalRightToLeft = 1;
            public const int SetIRMImageInformationInvertedTopToBottom = 2;
            /// <summary>
            /// 3 equals the bitwise OR of ReversalRightToLeft (1) and InvertedTopToBottom (2),
            /// which matches a name combining both.
            /// </summary>
            public const int SetIRMImageInformationInvertedTopToBottomAndReversalRightToLeft = 3;
            public const int decrease = 0;
            public const int increase = 1;
        }
        /// <summary>
        /// Warning-info codes 0 to 7. The anticollision names run one behind their values:
        /// SetPositionAnticol1 is 2 and SetPositionAnticol6 is 7.
        /// </summary>
        public static class GetWarningInfo
        {
            public const int Various = 0;
            public const int Various2 = 1;
            public const int SetPositionAnticol1 = 2;
            public const int SetPositionAnticol2 = 3;
            public const int SetPositionAnticol3 = 4;
            public const int SetPositionAnticol4 = 5;
            public const int SetPositionAnticol5 = 6;
            public const int SetPositionAnticol6 = 7;
        }
        /// <summary>
        /// Grid information codes 0 to 6. Codes 0 to 5 are named for the active station, and 6 is
        /// generic. The matching packet number is PacketTypes.GridInfo = 7.
        /// </summary>
        public static class GridInfo
        {
            public const int GetActiveStationGridType = 0;
            public const int GetActiveStationGridOSCFreq = 1;
            public const int GetActiveStationGridFocus = 2;
            public const int GetActiveStationGridRatio = 3;
            public const int GetActiveStationGridMaterial = 4;
            public const int GetActiveStationGridOSCTravel = 5;
            public const int GetGenericGridInformation = 6;
        }
        /// <summary>
        /// flipsHCode is 0 here, as in GetSetIRMImageInformation, but code 1 is saveLIH here and
        /// brightnessHCode there, so the two tables diverge from 1.
        /// </summary>
        public static class IRMImageEvent
        {
            public const int flipsHCode = 0;
            public const int saveLIH = 1;
        }
        /// <summary>
        /// Only the values 0 to 2 are named; any other number has no entry.
        /// </summary>
        public static class ImagerStatusData
        {
            public const int Base = 0;
            public const int flash = 1;
            public const int eol = 2;
        }
        /// <summary>
        /// Jog targets 0 to 11 follow the IHMAxis numbering index for index, with JOGFlatPanel at 7
        /// where IHMAxis has sfd. Codes 12 to 22 are unnamed, and 23 and 24 are button commands.
        /// </summary>
        public static class JogMovements
        {
            public const int JOGLongitudinalPanel = 0;
            public const int JOGTransversalPanel = 1;
            public const int JOGLifter = 2;
            public const int JOGTilting = 3;
            public const int JOGColumn = 4;
            public const int JOGTube = 5;
            public const int JOGSID = 6;
            public const int JOGFlatPanel = 7;
            public const int JOGCompressor = 8;
            public const int JOGCollimatorCross = 9;
            public const int JOGCollimatorLong = 10;
            public const int JOGCollimatorIris = 11;
            public const int ButtonsCommands = 23;
            public const int movePushed = 24;
        }
        /// <summary>
        /// Top-level packet numbers. Get and set pairs are usually adjacent (GetParameters 1 and
        /// SetParameters 2, GetPosition 3 and SetPosition 4), but the calibration set codes 51 and
        /// 52 sit apart from the get codes 57 and 58. Console and mover-drive collimator packets
        /// differ by 16 (5 and 21, 6 and 22). PingType 127 and Acknowledge 128 are the highest; 128
        /// is the leading 80 in every Acknowledge string.
        /// </summary>
        public static class PacketTypes
        {
            public const int DeviceInfo = 0;
            public const int GetParameters = 1;
            public const int SetParameters = 2;
            public const int GetPosition = 3;
            public const int SetPosition = 4;
            public const int ConsolCollimatorCommand = 5;
            public const int MoverDriveCollimatorCommand = 21;
            public const int ConsolRegCollimatorStatus = 6;
            public const int MoverDriveRegCollimatorStatus = 22;
            public const int GridInfo = 7;
            public const int GetGridPosition = 23;
            public const int SetGridPosition = 24;
            public const int GetSFDInformation = 25;
            /// <summary>
            /// The listing puts 27 before 26, so source order is not numeric here.
            /// </summary>
            public const int SFDInformationEvent = 27;
            public const int SetSFDInformation = 26;
            public const int DetectorInformationEvent = 28;
            public const int getDetectorInformation = 29;
            public const int setDetectorPosition = 30;
            public const int Plan = 8;
            public const int IRMImage = 9;
            public const int GetIRMImageInformation = 10;
            public const int SetIRMImageInformation = 11;
            public const int GetPlanInformation = 12;
            public const int PlanInformationEvent = 13;
            public const int SetURO = 14;
            public const int GetConsoleInformation = 48;
            public const int SetConsoleInformation = 49;
            public const int SetCalibrationParametersPositions = 51;
            public const int SetCalibrationParametersRampsSpeeds = 52;
            public const int GetCalibrationParametersPositions = 57;
            public const int GetCalibrationParametersRampsSpeeds = 58;
            public const int GetPlatinumStatus = 53;
            public const int SetPlatinumStatus = 54;
            public const int JogMovements = 55;
            public const int GenericPacket = 56;
            public const int TableManualCommands = 59;
            public const int GetErrorInfo = 60;
            public const int GetWarningInfo = 61;
            public const int GetKEBInfo = 62;
            public const int GetKEBInfo_S6 = 63;
            /// <summary>
            /// 72 also equals SetParameters.TableStateEvent.
            /// </summary>
            public const int TableState = 72;
            public const int TableEncoderValues = 73;
            public const int PingType = 127;
            public const int Acknowledge = 128;
        }
        /// <summary>
        /// Size values keyed by packet name. Names only partly match PacketTypes. Four names carry
        /// a Received suffix, and two use Workstation where PacketTypes says MoverDrive. One
        /// CalibrationParameters entry stands where PacketTypes has four calibration packets, and
        /// URO appears where PacketTypes has SetURO. GetConsoleInformation, GetPlanInformation,
        /// PlanInformationEvent, SFDInformationEvent and GetKEBInfo have no entry. Values are only
        /// 1, 3, 6 or 8: 6 belongs only to SetConsoleInformation, and 8 only to PingType.
        /// </summary>
        public static class PacketTypesSize
        {
            public const int GetParametersReceived = 3;
            public const int SetParameters = 3;
            public const int GetPositionReceived = 3;
            public const int SetPosition = 3;
            public const int SetConsoleInformation = 6;
            public const int DetectorInformationEvent = 1;
            public const int getDetectorInformation = 1;
            public const int setDetectorPosition = 1;
            public const int ConsolCollimatorCommand = 3;
            public const int WorkstationCollimatorCommandReceived = 3;
            public const int ConsolregCollimatorStatus = 3;
            public const int WorkstationregCollimatorStatusReceived = 3;
            public const int TableManualCommands = 1;
            public const int GridInfo = 3;
            public const int GetGridPositionReceived = 3;
            public const int SetGridPosition = 3;
            public const int Plan = 3;
            public const int IRMImage = 3;
            public const int GetIRMImageInformation = 3;
            public const int SetIRMImageInformation = 3;
            public const int CalibrationParameters = 3;
            public const int GetPlatinumStatus = 1;
            public const int SetPlatinumStatus = 1;
            public const int JogMovements = 1;
            public const int GenericPacket = 1;
            public const int GetErrorInfo = 3;
            public const int GetWarningInfo = 3;
            public const int URO = 3;
            public const int PingType = 8;
            public const int AcknowledgeReceived = 1;
            public const int GetSFDInformation = 3;
            public const int SetSFDInformation = 3;
            public const int TableState = 3;
            public const int TableEncoderValues = 3;
            public const int DeviceInfo = 3;
        }
        /// <summary>
        /// Ping roles: responder_ready 0, responder_busy 1 and initiator 2. The ping packet itself
        /// is PacketTypes.PingType = 127, with a size of 8 in PacketTypesSize.
        /// </summary>
        public static class Ping
        {
            public const int responder_ready = 0;
            public const int responder_busy = 1;
            public const int initiator = 2;
        }
        /// <summary>
        /// Plan codes fall into two groups, stitching 0 to 4 and tomography 30 to 38, plus Abort at
        /// 127. StartTomography 30 comes before the tomography parameters 31 to 37, and StartExam
        /// 38 closes the group.
        /// </summary>
        public static class Plan
        {
            public const int StitchingStepDistance = 0;
            public const int StitchingSpeed = 1;
            public const int StitchingNumberSteps = 2;
            public const int StitchingWorkstationReady = 3;
            public const int StitchingTOD = 4;
            public const int StartTomography = 30;
            public const int Abort = 127;
            public const int Focal = 31;
            public const int TOD = 32;
            public const int Step = 33;
            public const int NbSlice = 34;
            public const int ScanAngle = 35;
            public const int ScanSpeed = 36;
            public const int Symetric = 37;
            public const int StartExam = 38;
        }
        /// <summary>
        /// Plan information codes 0 to 6. The PacketTypes entries with matching names are
        /// GetPlanInformation 12 and PlanInformationEvent 13.
        /// </summary>
        public static class PlanInformationEvent
        {
            public const int initialTOD = 0;
            public const int sliceInterval = 1;
            public const int numberOfSlices = 2;
            public const int sliceAngle = 3;
            public const int sliceDuration = 4;
            public const int finishedSlices = 5;
            public const int ParametersValidity = 6;
        }
        /// <summary>
        /// Four codes, 0 to 3. The PacketTypes entries with matching names are GetPlatinumStatus 53
        /// and SetPlatinumStatus 54, each with a size of 1 in PacketTypesSize.
        /// </summary>
        public static class PlatinumStatus
        {
            public const int MoVerStatus = 0;
            public const int ImagerType = 1;
            public const int MovementsBannings1 = 2;
            public const int MovementsBannings2 = 3;
        }
        /// <summary>
        /// Besides each axis's min, center and max codes, this table adds ExpandsOrRepairsLimits
        /// and CenterPositionOffset codes, such as 5 and 6 for the longitudinal panel, 21
        /// LifterReferencePositionOffset, 33 TubeCenterPositionOffset and 100
        /// FlatPanelCenterPositionOffset. Most of these occupy numbers the get table leaves
        /// unnamed. The exception is 19, which is LifterExpandsOrRepairsLimits here but
        /// LifterMinPosition in the get table; LifterMinPosition has no set code.
        /// </summary>
        public static class SetCalibrationParametersPositions
        {
            public const int LongitudinalPanelMinPosition = 0;
            public const int LongitudinalPanelCenterPosition = 1;
            public const int LongitudinalPanelMaxPosition = 2;
            public const int LongitudinalPanelPresent = 4;
            public const int LongitudinalPanelExpandsOrRepairsLimits = 5;
            public const int LongitudinalPanelCenterPositionOffset = 6;
            public const int TransversalPanelMinPosition = 8;
            public const int TransversalPanelCenterPosition = 9;
            public const int TransversalPanelMaxPosition = 10;
            public const int TransversalPanelMinInterval = 11;
            public const int TransversalPanelMaxInterval = 12;
            public const int TransversalPanelExpandsOrRepairsLimits = 13;
            public const int TransversalPanelHeightOffset = 14;
            public const int LifterDefaultHeight = 15;
            public const int LifterReferenceMinPosition = 16;
            public const int LifterMaxPosition = 17;
            public const int LifterDistanceBetweenGroundAndMin = 18;
            public const int LifterExpandsOrRepairsLimits = 19;
            public const int LifterReferencePosition = 20;
            public const int LifterReferencePositionOffset = 21;
            /// <summary>
            /// 104 here and 106 in the get table, so this name's get and set codes differ.
            /// </summary>
            public const int LifterAutoCalibration = 104;
            public const int TiltingMinPosition = 22;
            public const int TiltingCenterPosition = 23;
            public const int TiltingMaxPosition = 24;
            public const int TiltingExpandsOrRepairsLimits = 25;
            public const int TiltingCenterPositionOffset = 26;
            public const int ColumnMinPosition = 28;
            public const int ColumnCenterPosition = 29;
            public const int ColumnMaxPosition = 30;
            public const int ColumnExpandsOrRepairsLimits = 31;
            public const int ColumnCenterPositionOffset = 32;
            public const int TubeCenterPositionOffset = 33;
            public const int TubeMinPosition = 34;
            public const int TubeCenterPosition = 35;
            public const int TubeMaxPosition = 36;
            public const int TubeExpandsOrRepairsLimits = 37;
            public const int FocalStop = 38;
            public const int FocalMinADCPosition = 40;
            public const int FocalMaxADCPosition = 41;
            public const int FocalExpandsOrRepairsLimits = 42;
            public const int FocalMinPosition = 43;
            public const int FocalMaxPosition = 44;
            public const int FlatPanelMinPosition = 45;
            public const int FlatPanelCenterPosition = 46;
            public const int FlatPanelMaxPosition = 47;
            public const int FlatPanelExpandsOrRepairsLimits = 48;
            public const int CollimatorCrossOffset = 49;
            public const int CollimatorLongOffset = 50;
            public const int CollimatorFilters = 59;
            public const int CollimatorIris = 60;
            public const int CompressionMinPosition = 61;
            public const int CompressionEjectPosition = 62;
            public const int CompressionMaxPosition = 63;
            public const int CompressionExpandsOrRepairsLimits = 65;
            public const int CompressionMinForce = 66;
            public const int CompressionMaxForce = 67;
            public const int CompressionMinForceCorresp = 68;
            public const int CompressionMaxForceCorresp = 69;
            public const int CompressionDirectPosition = 70;
            public const int DynamicAnticollision = 71;
            public const int CompressionEnabled = 72;
            public const int CeilingHeight = 73;
            public const int MinCeilingBandWidth = 74;
            public const int CeilingAnticollisionBandwidth = 75;
            public const int MinDistanceBetweenGroundII = 76;
            public const int StartupCassetteType = 77;
            public const int MachineType = 78;
            public const int ImageIntensifierType = 79;
            public const int DefaultVerticalImageFlip = 80;
            public const int DefaultHorizontalImageFlip = 81;
            public const int CarriageLongCassetteOffset = 82;
            public const int CarriageCrossCassetteOffset = 83;
            public const int CarriageCassetteDistanceBetweenParkingEject = 84;
            public const int CarriageShuttersMaxAperture = 85;
            public const int CarriageUnit = 86;
            public const int CanonLongDimension = 87;
            public const int CanonCrossDimension = 88;
            public const int CollimatorVerticalCrossOffset = 89;
            public const int CollimatorVerticalLongOffset = 90;
            public const int CollimatorMAG0Aperture = 91;
            public const int CollimatorMAG1Aperture = 92;
            public const int CollimatorMAG2Aperture = 93;
            public const int CollimatorMAG3Aperture = 94;
            public const int GridOscillationInterval = 95;
            public const int GridOscillationPosition = 96;
            public const int GridXRaysAllowedDistance = 97;
            public const int ExpackManagement = 98;
            public const int CarriageDistanceBetweenParkXRays = 99;
            public const int FlatPanelCenterPositionOffset = 100;
            public const int GridSecurityEnabled = 101;
            public const int SuspensionManagement = 102;
            /// <summary>
            /// The same number, 103, as GetCalibrationParametersPositions.CollimatorLampTimer,
            /// under a name with the words swapped.
            /// </summary>
            public const int CollimatorTimerLamp = 103;
            /// <summary>
            /// From here to V2GridSupport, each code is two below the get table's value for the
            /// same name. The get table fills 104 to 106 with three codes (two collimator speeds
            /// and LifterAutoCalibration), while this table uses only 104.
            /// </summary>
            public const int N23_DNR = 105;
            public const int N23_MotionDetection = 106;
            public const int FocalMaxCurrent = 107;
            public const int GridMaxCurrent = 108;
            public const int PanelIOMaxCurrent = 109;
            public const int CompressionMaxCurrent = 110;
            public const int IRSecurityBypassed = 111;
            public const int OTCSecurityBypassed = 112;
            public const int DefaultColour = 113;
            public const int ScopyColour = 114;
            public const int PrepColour = 115;
            public const int ExposureColour = 116;
            public const int ReadyColour = 117;
            public const int V2GridSupport = 118;
        }
        /// <summary>
        /// Identical to GetCalibrationParametersRampsSpeeds for every shared name, plus the two
        /// collimator speeds at 81 and 82.
        /// </summary>
        public static class SetCalibrationParametersRampsSpeed
        {
            public const int LongitudinalPanelJoysticksMaxSpeed = 0;
            public const int LongitudinalPanelAutomaticMaxSpeed = 1;
            public const int LongitudinalPanelTimeAcceleration = 2;
            public const int LongitudinalPanelTimeDeceleration = 3;
            public const int LongitudinalPanelKeyboardMaxSpeed = 8;
            public const int TransversalPanelMaxSpeed = 10;
            public const int TransversalPanelTimeAcceleration = 12;
            public const int TransversalPanelTimeDeceleration = 13;
            public const int TransversalPanelKeyboardMaxSpeed = 14;
            public const int LifterJoysticksMaxSpeed = 19;
            public const int LifterAutomaticMaxSpeed = 20;
            public const int LifterTimeAcceleration = 21;
            public const int LifterTimeDeceleration = 22;
            public const int LifterKeyboardMaxSpeed = 27;
            public const int TiltingJoysticksMaxSpeed = 28;
            public const int TiltingAutomaticMaxSpeed = 29;
            public const int TiltingTimeAcceleration = 30;
            public const int TiltingTimeDeceleration = 31;
            public const int TiltingKeyboardMaxSpeed = 36;
            public const int ColumnJoysticksMaxSpeed = 38;
            public const int ColumnAutomaticMaxSpeed = 39;
            public const int ColumnTimeAcceleration = 40;
            public const int ColumnTimeDeceleration = 41;
            public const int ColumnKeyboardMaxSpeed = 46;
            public const int TubeJoysticksMaxSpeed = 48;
            public const int TubeAutomaticMaxSpeed = 49;
            public const int TubeTimeAcceleration = 50;
            public const int TubeTimeDeceleration = 51;
            public const int TubeKeyboardMaxSpeed = 56;
            public const int FocalMaxSpeed = 58;
            public const int FocalTimeAcceleration = 60;
            public const int FocalTimeDeceleration = 61;
            public const int FocalKeyboardMaxSpeed = 62;
            public const int FlatPanelJoysticksMaxSpeed = 67;
            public const int FlatPanelAutomaticMaxSpeed = 68;
            public const int FlatPanelTimeAcceleration = 69;
            public const int FlatPanelTimeDeceleration = 70;
            public const int CompressionMaxUpSpeed = 75;
            public const int CompressionMaxDownSpeed = 76;
            public const int CompressionMaxSpeed = 77;
            public const int CompressionAccelerationTime = 79;
            public const int CompressionDecelerationTime = 80;
            /// <summary>
            /// 81 and 82 are unnamed in the get ramps table. On the get side, collimator speeds
            /// appear in GetCalibrationParametersPositions as CollimatorAutoSpeed 104 and
            /// CollimatorManualSpeed 105.
            /// </summary>
            public const int CollimatorAutomaticSpeed = 81;
            public const int CollimatorManualSpeed = 82;
            public const int GridOscillationSpeed = 83;
            public const int TomoAccelerationTime = 84;
        }
        public static class SetConsoleInformation
        {
            public const int IPAddress = 0;
            public const int MACAddress = 1;
        }
        /// <summary>
        /// uniqueHCode and dataValueExtract are both 0; by name, the first is a code and the others
        /// are data values, with insert at 1. IHMAxis instead gives grid extract and insert as axis
        /// numbers 14 and 15.
        /// </summary>
        public static class SetGridPosition
        {
            public const int uniqueHCode = 0;
            public const int dataValueExtract = 0;
            public const int dataValueInsert = 1;
        }
        /// <summary>
        /// Every name present here has the same number as in GetMoverStatus. The value 2,
        /// MoVerErrorStatus in that table, has no name in this one.
        /// </summary>
        public static class SetMoVerStatus
        {
            public const int MoVerInitStatus = 0;
            public const int MoVerReadyStatus = 1;
            public const int MoVerCalibrationStatus = 3;
            public const int MoVerRadioStatus = 4;
            public const int MoVerTomoStatus = 5;
            public const int MoVerStitchingStatus = 6;
            public const int MoVerAPRStatus = 7;
            public const int MoVerSuspensionStatus = 8;
            public const int URO = 9;
            public const int MoVerTomosynthesisStatus = 10;
        }
        /// <summary>
        /// Speed settings 0 to 17 follow the GetParameters quantity order, and delta-motion events
        /// 20 to 37 are each the speed code plus 20. After them come flat panel 39, compression 40
        /// and 41, collimator 42 to 47, field of view 50 to 53, event subscriptions 55 and 56, and
        /// TableStateEvent 72.
        /// </summary>
        public static class SetParameters
        {
            public const int SetTableLongSpeed = 0;
            public const int SetTableLatSpeed = 1;
            public const int SetTableHeightSpeed = 2;
            public const int SetTableLongTiltSpeed = 3;
            public const int SetTableLatTiltSpeed = 4;
            public const int SetArmLongSpeed = 5;
            public const int SetArmLatSpeed = 6;
            public const int SetArmLongTiltSpeed = 7;
            public const int SetArmLatTiltSpeed = 8;
            public const int SetTubeHeightSpeed = 9;
            public const int SetTubeLongTiltSpeed = 10;
            public const int SetTubeLatMaxSpeed = 11;
            public const int SetTubeRotateSpeed = 12;
            public const int SetFPDNearAwaySpeed = 13;
            public const int SetSidSpeed = 14;
            public const int SetSodSpeed = 15;
            public const int SetCARMCRACAUSpeed = 16;
            public const int SetCARMLAORAOSpeed = 17;
            public const int SetTableLongDeltaMotionEvent = 20;
            public const int SetTableLatDeltaMotionEvent = 21;
            public const int SetTableHeightDeltaMotionEvent = 22;
            public const int SetTableLongTiltDeltaMotionEvent = 23;
            public const int SetTableLatTiltDeltaMotionEvent = 24;
            public const int SetArmLongDeltaMotionEvent = 25;
            public const int SetArmLatDeltaMotionEvent = 26;
            public const int SetArmLongTiltDeltaMotionEvent = 27;
            public const int SetArmLatTiltDeltaMotionEvent = 28;
            public const int SetTubeHeightDeltaMotionEvent = 29;
            public const int SetTubeLongTiltDeltaMotionEvent = 30;
            public const int SetTubeLatMaxDeltaMotionEvent = 31;
            public const int SetTubeRotateDeltaMotionEvent = 32;
            public const int SetFPDNearAwayDeltaMotionEvent = 33;
            public const int SetSidDeltaMotionEvent = 34;
            public const int SetSodDeltaMotionEvent = 35;
            public const int SetCARMCRACAUDeltaMotionEvent = 36;
            public const int SetCARMLAORAODeltaMotionEvent = 37;
            /// <summary>
            /// 39 has no speed partner at 19; the flat panel appears only as an event code in this
            /// table.
            /// </summary>
            public const int SetFlatPanelDeltaMotionEvent = 39;
            public const int SetCompressionConePressureOffEvent = 40;
            public const int SetCompressionConePressureOnEvent = 41;
            public const int SetCollimatorCrossEvent = 42;
            public const int SetCollimatorLongEvent = 43;
            public const int SetCollimatorLightEvent = 44;
            public const int SetCollimatorIrisEvent = 45;
            public const int SetCollimatorFilterEvent = 46;
            public const int SetCollimatorModeEvent = 47;
            public const int SetNormalFovEvent = 50;
            public const int SetM1FovEvent = 51;
            public const int SetM2FovEvent = 52;
            public const int SetM3FovEvent = 53;
            public const int SubscribeWarningEvents = 55;
            public const int SubscribeErrorEvents = 56;
            /// <summary>
            /// 72 also equals PacketTypes.TableState. Codes 57 to 71 are unnamed here.
            /// </summary>
            public const int TableStateEvent = 72;
        }
        /// <summary>
        /// Movement codes 0 to 17 follow the GetPosition quantity order. MoveFlatPanel 18,
        /// TrackingEnabled 19, MovePlanNextStep 20 and loadTablePresetID 22 follow, with 21
        /// unnamed. The listing puts 18 before 16 and 17.
        /// </summary>
        public static class SetPosition
        {
            public const int MoveAbsTableLong = 0;
            public const int MoveAbsTableLat = 1;
            public const int MoveAbsTableHeight = 2;
            public const int MoveAbsTableLongTilt = 3;
            public const int MoveAbsTableLatTilt = 4;
            public const int MoveAbsArmLong = 5;
            public const int MoveAbsArmLat = 6;
            public const int MoveAbsArmLongTilt = 7;
            public const int MoveAbsArmLatTilt = 8;
            public const int MoveAbsTubeHeight = 9;
            public const int MoveAbsTubeLongTilt = 10;
            public const int MoveAbsTubeLatTilt = 11;
            public const int MoveAbsTubeRotate = 12;
            public const int MoveAbsFPDNearAway = 13;
            public const int MoveAbsSid = 14;
            public const int MoveAbsSod = 15;
            public const int MoveFlatPanel = 18;
            public const int MoveAbsCARMCRACAU = 16;
            public const int MoveAbsCARMLAORAO = 17;
            public const int MovePlanNextStep = 20;
            public const int TrackingEnabled = 19;
            public const int loadTablePresetID = 22;
        }
        /// <summary>
        /// SFD settings 0 to 5. The PacketTypes entry with a matching name is SetSFDInformation 26.
        /// </summary>
        public static class SetSFDInformation
        {
            public const int SetCassettePosition = 0;
            public const int SetAutomaticCassetteEjectionAfterExposure = 1;
            public const int SetNumberCut = 2;
            public const int SetBurstMode = 3;
            public const int SetParallaxCorrection = 4;
            public const int SetNextCut = 5;
        }
        /// <summary>
        /// Encoder value indices 0 to 10. Their axis order differs from IHMAxis: lifter is 1 and
        /// column 2 here, while IHMAxis has lifter 2 and column 4, so the two indexings cannot be
        /// used in place of each other.
        /// </summary>
        public static class TableEncoderValues
        {
            public const int longPanelPosition = 0;
            public const int lifterlPosition = 1;
            public const int columnPosition = 2;
            public const int tiltingPosition = 3;
            public const int flatPanelPosition = 4;
            public const int tubePosition = 5;
            public const int focalEncoderValue = 6;
            public const int transPanelEncoderValue = 7;
            public const int compressionForceEncoderValue = 8;
            public const int compressionPositionEncoderValue = 9;
            public const int moverStatus = 10;
        }
        /// <summary>
        /// Two codes, 1 and 2; 0 has no name.
        /// </summary>
        public static class TableManualCommands
        {
            public const int preparationOutput = 1;
            public const int fluoroscopyOutput = 2;
        }
        /// <summary>
        /// Table state fields from 0 to 38, with 4, 6 to 8, 11 to 13 and 15 to 23 unnamed. Some
        /// numbers match GetPosition (SID 14, compression force 24, flat panel 25), but 9 is the
        /// focal position here and tube height in GetPosition. Fields 26 to 38 cover collimator,
        /// grid, mover, tracking, imager and movement-inhibition state.
        /// </summary>
        public static class TableState
        {
            public const int GetLongitudinalPanelPosition = 0;
            public const int GetTransversalPanelPosition = 1;
            public const int GetLifterPosition = 2;
            public const int GetTiltingPosition = 3;
            public const int GetColumnPosition = 5;
            public const int GetFocalPosition = 9;
            public const int GetTubePosition = 10;
            public const int GetSIDValue = 14;
            public const int GetCompressionForce = 24;
            public const int GetFlatPanelPosition = 25;
            public const int GetCollimatorCrossPosition = 26;
            public const int GetCollimatorLongPosition = 27;
            public const int GetCollimatorIrisPosition = 28;
            public const int GetCollimatorLightState = 29;
            public const int GetCollimatorFilter = 30;
            public const int GetGridType = 31;
            public const int GetMoverStatus = 32;
            public const int IsTrackingActivated = 33;
            public const int GetCollimatorMode = 34;
            public const int GetGridSupportPosition = 35;
            public const int GetImagerType = 36;
            public const int MovementsInhibition1 = 37;
            public const int MovementsInhibition2 = 38;
        }
        /// <summary>
        /// speed is 0 and centerPosition is 1. PacketTypes.SetURO is 14 and SetMoVerStatus.URO is
        /// 9, both separate from these codes.
        /// </summary>
        public static class URO
        {
            public const int speed = 0;
            public const int centerPosition = 1;
        }
        /// <summary>
        /// A UInt16 unit selector: cm 0 and inches 1. Any other number has no name.
        /// </summary>
        public static class Units
        {
            public const UInt16 cm = 0;
            public const UInt16 inches = 1;
        }
        /// <summary>
        /// Detector information codes 0 to 2. setDetectorInformation repeats 0 and 1 with the same
        /// names and values but has no DetectorPresence code.
        /// </summary>
        public static class getDetectorInformation
        {
            public const int DetectorOrientation = 0;
            public const int DetectorSupportPosition = 1;
            public const int DetectorPresence = 2;
        }
        public static class setDetectorInformation
        {
            public const int DetectorOrientation = 0;
            public const int DetectorSupportPosition = 1;
        }
    }
}
