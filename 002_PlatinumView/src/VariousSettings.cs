/*
 * Holds the program's configuration as one value type of optional settings, plus two groups of
 * named integer codes. Every setting is nullable, so a default VariousSettings has each field
 * null, which lets code tell a value that was never set apart from an explicit zero or false.
 * Because VariousSettings is a struct, assigning or passing it copies all of its fields, so a
 * change made to a copy does not reach the original. VideoThreadStates and WorkstationTypes hold
 * no state; they only name constant numbers that other code compares against.
 */
namespace PlatinumView
{
    /// <summary>
    /// Fields are public and mutable, with no validation. Numeric settings are mostly ushort?, so a
    /// value outside 0 to 65535 cannot be stored and has to be rejected or clamped before
    /// assignment. Reading .Value on a field that was never set throws InvalidOperationException.
    /// </summary>
    public struct VariousSettings
    {
        /// <summary>
        /// A ushort? port field covers exactly the TCP/UDP port range of 0 to 65535.
        /// </summary>
        public ushort? port;
        public ushort? customButtonFunction;
		/// <summary>
		/// IP addresses are kept as plain strings, so nothing here checks their format, and null
		/// means not configured.
		/// </summary>
		public string moverIP;
		public string belvevexIP;
		public string consoleIP;
		public ushort? ConsolePort;
		public ushort? belvevexPort;
		public ushort? delta;
		public ushort? freq;
		public ushort? dosimetryMode;
		public ushort? comPort;
		public string DBName;
		public string DBPassword;
		public string DBLogin ;
		public string DBServerIP;
		public ushort? DBPort;
        public ushort? socketReadFreq;
        public ushort? socketWriteFreq;
        public ushort? GeneRefreshTime;
        public ushort? AECFixedBackupTime;
        public bool? hasCompression;
        /// <summary>
        /// Two of these four credential fields carry a hashed prefix and two do not, but the struct
        /// treats all four the same way as plain strings and does no hashing itself.
        /// </summary>
        public string hashedAdministrationPassword;
        public string hashedTechnicianPassword;
        public string referentPassword;
        public string technicianPassword;
        public ushort? geneComPort;
        public ushort? GeneMinGraphyBipTime;
        public string camIPAddress;
        public string camPassword;
        public bool? lampAuto;
        public bool? CanAcknowledgeGenerator;
        public string language;
        /// <summary>
        /// Each of these two lines declares three separate ushort? fields in one statement. The X
        /// and Y triples are independent, and nothing here keeps Min below Med below Max.
        /// </summary>
        public ushort? CollimatMaxX, CollimatMedX, CollimatMinX;
        public ushort? CollimatMaxY, CollimatMedY, CollimatMinY;
        public ushort? tactileLockTime;
        public bool? TubeInversion;
        public bool? PerformanceTests;
        public bool? InvertLongitudinal;
        public bool? BypassBELVEVEXColliAPR;
        public bool? InvertColumn;
        public ushort? distanceST;
        public bool? isOptima;
        public ushort? defaultTOD;
        public bool? GroupColPos;
        public bool? ShowAnimations;
        public ushort? offset;
        public ushort? StitchingTimer;
        public ushort? ProtocolTimer;
        public ushort? resolutionWidth;
        public ushort? resolutionHeight;
        public bool? protocolsAutoProgress;
        public bool? aprEnabled;
        public ushort? MachineType;
        public ushort? defaultTomoTOD;
        public ushort? bodyPartsSelectionMode;
        public bool? MusicAuto;
        public ushort? lightMode;
        public ushort? multiconsoleMode;
        public bool? GeneTomoMode;
        public bool? TableAnticol;
        public bool? CassetteAutoeject;
        public bool? MicroToggle;
        public string defaultPatient;
        public ushort? flipMode;
        public ushort? scopyBipsModes;
        public ushort? zeroColFilter;
        public ushort? oneColFilter;
        public ushort? twoColFilter;
        public ushort? threeColFilter;
        public ushort? defaultCollimatorFilter;
        /// <summary>
        /// Unlike the other numeric settings, this one is uint?, so it can hold values up to
        /// 4294967295 rather than 65535.
        /// </summary>
        public uint? MaximumDetectorIntegrationTime;
        public string DatabaseServiceName;
        public string DatabaseClusterDirectory;
        public bool? hasLongitudinal;
        public ushort? TubeControlAxis;
        public ushort? ColumnControlAxis;
        public ushort? FocalControlAxis;
        public ushort? CrossControlAxis;
        public ushort? LongControlAxis;
        public ushort? TransversalControlAxis;
        public ushort? LongitudinalControlAxis;
        public ushort? LifterControlAxis;
        public ushort? TiltingControlAxis;
        /// <summary>
        /// This field is ushort? while the WorkstationTypes constants are int. A comparison such as
        /// workstationType == WorkstationTypes.BELVEVEX lifts both sides to int? and is false when
        /// the field is null.
        /// </summary>
        public ushort? workstationType;
        public bool? LongInversion;
        public bool? LifterInversion;
        public bool? TiltingInversion;
        public bool? CrossInversion;
        public bool? TransversalInversion;
        public bool? FocalInversion;
        public bool? ColumnInversion;
        public bool? J1Exclusive;
        public bool? J2Exclusive;
        public bool? J3Exclusive;
        public bool? J4Exclusive;
        public ushort? TableRefresh;
        public bool? BypassCMTAPR;
        /// <summary>
        /// Three string fields declared together, each of them null until set.
        /// </summary>
        public string dosimetryTimeUnit, dosimetryAreaUnit, dosimetryDoseUnit;
        public bool? UseARO;
        public bool? USBMicro;
        public bool? FromFeetToHead;
        public ushort? DesiredFramerate;
        public bool? SoftwareOnly;
        public ushort? ResolutionSecondaryHeight;
        public ushort? ResolutionSecondaryWidth;
        public bool? PositiveTiltingClockwise;
        public ushort? TouchScreenDeadzone;
        public ushort? TouchScreenScrollFactor;
        public ushort? DirectModeTime;
        public bool? CollimatorDisplaysSecondScreen;
        public ushort? TouchLongSpeed;
        public ushort? TouchColumnSpeed;
        public ushort? TouchFocalSpeed;
        public ushort? TouchTubeSpeed;
        public ushort? TouchTransSpeed;
        public ushort? TouchLifterSpeed;
        public ushort? GeneratorType;
        public string LocalBindIP;
        public ushort? LocalBindPort;
        public ushort? CameraPort;
        public ushort? CameraDisplayDelay;
        public string CameraEndConnectString;
        public string CameraEndConnectZoomString;
        public string CameraLogin;
        public ushort? SimulatorPlatinumType;
        public ushort? Skin;
        public ushort? JoysticksBoard;
        public bool? ShowMouseCursor;
        /// <summary>
        /// The only floating-point setting; double? allows fractional values here.
        /// </summary>
        public double? PlayerVolume;
        public ushort? MaxColumnSpeed;
        public ushort? LocalMoverPort;
        public ushort? CameraDirectShowFPS;
        public string CameraDirectShowChroma;
        public ushort? CameraDirectShowResolutionWidth;
        public ushort? CameraDirectShowResolutionHeight;
        public string CameraDirectShowID;
        public string CameraWindowsID;
        public ushort? CameraDisplayMode;
        public string LocalWorkstationBindIP;
        public ushort? ConsoleServicePort;
        public ushort? CameraRotation;
        public ushort? CameraCrop;
        public ushort? UROTiltingSpeed;
        public ushort? UROStandingRightPreset;
        public ushort? UROStandingLeftPreset;
        public ushort? UROSeatedRightPreset;
        public ushort? UROSeatedLeftPreset;
        public bool? DefaultUROSeated;
        public bool? DefaultUROLeft;
        public ushort? URORotationPoint;
        public ushort? DatabasePollTimeout;
        public bool? usesConventionalGridSupport;

        /// <summary>
        /// FTP settings come in parallel sets for the axis controller, the imaging workstation and
        /// the mover: address, port, passive flag, SSL flag, login and password. The mover set has
        /// a port and credentials here but no IP field.
        /// </summary>
        public string FTPaxisControllerIP;
        public string FTPimagingWorkstationIP;
        public ushort? FTPaxisControllerPort;
        public ushort? FTPimagingWorkstationPort;
        public ushort? FTPmoverPort;

        public bool? FTPmoverPassive;
        public bool? FTPimagingWorkstationPassive;
        public bool? FTPaxisControllerPassive;

        public bool? FTPmoverUsesSSL;
        public bool? FTPimagingWorkstationUsesSSL;
        public bool? FTPaxisControllerUsesSSL;

        public string FTPaxisControllerPassword;
        public string FTPaxisControllerLogin;
        public string FTPmoverPassword;
        public string FTPmoverLogin;
        public string FTPimagingWorkstationPassword;
        public string FTPimagingWorkstationLogin;
    }

    /// <summary>
    /// These codes are compared for equality and are not meant to be tested as bit flags.
    /// HasToRetryConnexion is 5, which equals HasToConnect | HasToPlayStream, so masking with &amp;
    /// would confuse the two. No code has the value 3.
    /// </summary>
    public static class VideoThreadStates
    {
        public const uint
        None = 0,
        HasToConnect = 1,
        HasToUpdate = 2,
        HasToPlayStream = 4,
        HasToRetryConnexion = 5,
        HasToStopPlayer = 6,
        HasToRefresh = 7,
        HasToReinstanciate = 8;
    }
    /// <summary>
    /// These are int constants used for workstationType. The values are 0, 1 and 3, and 2 is not
    /// assigned.
    /// </summary>
    public static class WorkstationTypes
    {
        public const int
            None = 0,
            BELVEVEX = 1,
            Wandong = 3;
    }
}
