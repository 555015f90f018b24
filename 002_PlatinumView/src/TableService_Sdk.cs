using PlatinumView;

// Mover protocol names used by the mover integration tests (MoverTests). The numbers are the
// ones of BELVEVEXProtocol and of the mover simulator (MoverMock), which answers them.
namespace TableService_Sdk
{
    public static class MoverStatus
    {
        public static class Status
        {
            /// <summary>Calibration state: the axis limits are expanded and must be repaired.</summary>
            public const int ExtendedStop = BELVEVEXProtocol.GetMoverStatus.MoVerCalibrationStatus;
            public const int Stop = BELVEVEXProtocol.GetMoverStatus.MoVerRadioStatus;
            public const int SynchroTomo = BELVEVEXProtocol.GetMoverStatus.MoVerTomoStatus;
            public const int Aligned = BELVEVEXProtocol.GetMoverStatus.MoVerStitchingStatus;
            public const int APR = BELVEVEXProtocol.GetMoverStatus.MoVerAPRStatus;
            public const int Suspension = BELVEVEXProtocol.GetMoverStatus.MoVerSuspensionStatus;
        }
    }

    public static class Definitions
    {
        /// <summary>Packet types the console sends at startup.</summary>
        public static class CommandCodes
        {
            public const int Q_GET_AXIS_POSITION_PROP = BELVEVEXProtocol.PacketTypes.GetPosition;
            public const int Q_GET_COUNTER_RT = BELVEVEXProtocol.PacketTypes.SetCalibrationParametersPositions;
            public const int Q_GET_LIGHT_CENTER = BELVEVEXProtocol.PacketTypes.GetCalibrationParametersRampsSpeeds;
            public const int Q_GET_LUT_INDEX = BELVEVEXProtocol.PacketTypes.SetIRMImageInformation;
            public const int Q_GET_MOVER_STATUS = BELVEVEXProtocol.PacketTypes.GetPlatinumStatus;
        }

        /// <summary>Length byte of a mover status answer: one H-code and its value.</summary>
        public static class PacketParameters
        {
            public const int Ok = 2;
        }

        public static class PacketStructure
        {
            /// <summary>H-code of the mover status in a mover status answer.</summary>
            public const int Height = 0;
            /// <summary>Value bytes after each H-code of a calibration positions packet.</summary>
            public const int Counters = BELVEVEXProtocol.PacketTypesSize.CalibrationParameters;
        }
    }

    public static class PacketErrors
    {
        public static class Index
        {
            /// <summary>Flag set in the middle value byte of error record 2.</summary>
            public const int GENERATOR_ERRORS = 1;
        }
    }

    /// <summary>Machine types of settings.MachineType / the simulator's machineType.</summary>
    public static class MachineType
    {
        public static class Type
        {
            public const int NORLENEX = 1;
            public const int SURROUND = 2;
            public const int LITE = 3;
        }
    }
}
