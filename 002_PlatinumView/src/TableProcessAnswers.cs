namespace PlatinumView
{
    /// <summary>
    /// Answers TableService's processes wait for (see ProcessAnswers.cs). A mover status answer is
    /// the one TableService posts when the mover reports that status
    /// (TableTools.getMoverStatusAnswer); the numbers of the statuses are those of
    /// BELVEVEXProtocol.GetMoverStatus.
    /// </summary>
    public static class msgID
    {
        public const int ACK = 0;
        public const int NOK = PlatinumTools.ProtocolMessages.COMMAND_ERROR;
        public const int TABLE_CALIBRATION_PARAMETERS_1 = PlatinumTools.ProtocolMessages.RECORD_TABLE_RAMPS_SPEEDS;
        // Positioning ended on the position (setPositionError posts 25 failed, 36 cancelled)
        public const int APR_SUCCESS = TableAnswers.STITCHING_APR_SUCCEEDED;
        public const int DEVICE_INFORMATION = 14;
        public const int SOCKET_OPENED = 18;
        public const int SOCKET_CLOSED = 19;
        // Position reached by the held move (128, 1, 0)
        public const int TABLE_POSITION_REACHED = 6;
        public const int MOVER_STATUS_START = 26;
        // The answer of PlatinumProcess.next(): the step before passed the move on (no status
        // switch needed, or the preset armed)
        public const int MOVER_STATUS_PENDING = 15;
        // Reply to a positions request (packet 3)
        public const int TABLE_POSITIONS = PlatinumTools.ProtocolMessages.GET_POSITION;
        // Detector support orientation 0 (portrait) and 1 (landscape)
        public const int DETECTOR_SUPPORT_ORIENTATION_HORIZONTAL = 86;
        public const int DETECTOR_SUPPORT_ORIENTATION_VERTICAL = 85;
        public const int OAC_LOADING_DONE = 105;
        // No answer in time (process timeout)
        public const int SERVER_ABORT = NOK;
        // Preset armed by the mover (128, 1, 7): it waits for the move press
        public const int JOYSTICK_NO_MOVEMENT_ALLOWED = 11;
        // Move press pressed or released
        public const int APR_FORBIDDEN = 62;
        // Reply to the cassette (packet 25) or detector (packet 29) request, answered as any
        // awaited reply
        public const int CASSETE_INFORMATION = ACK;
        // Acknowledge of the event subscription (packet 2), answered as any awaited reply
        public const int EVENT_SUBSCRIPTION_CONFIRMATION = ACK;

        public static readonly int MOVER_STATUS_ERROR = TableTools.getMoverStatusAnswer(BELVEVEXProtocol.GetMoverStatus.MoVerErrorStatus);
        public static readonly int MOVER_STATUS_3 = TableTools.getMoverStatusAnswer(3);
        public static readonly int MOVER_STATUS_4 = TableTools.getMoverStatusAnswer(4);
        public static readonly int MOVER_STATUS_5 = TableTools.getMoverStatusAnswer(5);
        public static readonly int MOVER_STATUS_6 = TableTools.getMoverStatusAnswer(6);
        public static readonly int MOVER_STATUS_7 = TableTools.getMoverStatusAnswer(7);
        public static readonly int MOVER_STATUS_8 = TableTools.getMoverStatusAnswer(8);
        public static readonly int MOVER_STATUS_10 = TableTools.getMoverStatusAnswer(10);
        public static readonly int MOVER_STATUS_11 = TableTools.getMoverStatusAnswer(11);
    }

    /// <summary>
    /// Answers of the context loading processes (TableService.ContextLoading.cs). The "Loaded" answers are the
    /// mover status answers of the status each table mode asks for (as TableService.isInThisMode
    /// pairs them).
    /// </summary>
    public static class Sender
    {
        // Nack or error of the table
        public const int Arm = 1;
        public const int LoadingCancelled = 4;
        public const int ImagerLoaded = 67;
        // No answer in time (process timeout)
        public const int PlugControl = PlatinumTools.ProtocolMessages.COMMAND_ERROR;
        // The mover acknowledges the URO exam set (type 14) as any command
        public const int UROExamStarted = PlatinumTools.ProtocolMessages.COMMAND_ACK;
        // Direct mode reached: the table's alignment report, which comes once the alignments are
        // released (TableService.tableAlignmentReceived)
        public const int PlugControlReplay = PlatinumTools.ProtocolMessages.TABLE_ALIGNMENT;

        public static readonly int Table = TableTools.getMoverStatusAnswer(BELVEVEXProtocol.GetMoverStatus.MoVerRadioStatus);
        public static readonly int ScopyLoaded = TableTools.getMoverStatusAnswer(BELVEVEXProtocol.GetMoverStatus.MoVerStitchingStatus);
        public static readonly int ScopyVascularLoaded = TableTools.getMoverStatusAnswer(BELVEVEXProtocol.GetMoverStatus.MoVerTomoStatus);
        public static readonly int VerticalLoaded = TableTools.getMoverStatusAnswer(BELVEVEXProtocol.GetMoverStatus.MoVerSuspensionStatus);
        public static readonly int UrologyLoaded = TableTools.getMoverStatusAnswer(BELVEVEXProtocol.GetMoverStatus.URO);
        public static readonly int TomoLoaded = TableTools.getMoverStatusAnswer(BELVEVEXProtocol.GetMoverStatus.MoVerTomosynthesisStatus);
    }
}
