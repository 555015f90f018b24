namespace PlatinumView
{
    // Answer codes posted to PlatinumProcess.newAnswerReceived and waited for with addPossibleAnswer /
    // getAnswer. Codes of one meaning share a value (ACK, CASSETE_INFORMATION and
    // EVENT_SUBSCRIPTION_CONFIRMATION are 0; NOK, SERVER_ABORT and Sender.PlugControl are 12, what a
    // process timeout posts); codes one process waits for together must not overlap.

    /// <summary>
    /// Answers of the stitching page's processes coming from the table (23, 24 and 25 as in
    /// TomosTests: acknowledge, APR loaded, APR failed).
    /// </summary>
    public static class TableAnswers
    {
        public const int ACKNOWLEDGE = 23;
        public const int STITCHING_APR_SUCCEEDED = 24;
        public const int STITCHING_APR_FAILED = 25;
        public const int STITCHING_INCORRECT_COLLIMATOR = 201;
        public const int STITCHING_RTC_BEGINS = 202;
        public const int STITCHING_USER_VALIDATION = 203;
        public const int STITCHING_PALLIER_MANUALLY_SELECTED = 204;
    }

    /// <summary>
    /// Answers of the stitching page's processes coming from the generator (57: X-rays ended, as in
    /// TomosTests).
    /// </summary>
    public static class GeneratorAnswers
    {
        public const int STITCHING_XB_ENDED = 57;
        public const int STITCHING_APR_SUCCESS = 205;
        public const int STITCHING_APR_FAILED = 206;
    }

    public partial class PlatinumTools
    {
        /// <summary>
        /// Answers TableService posts for the mover's messages (the numbers its other processes
        /// wait for: 23 command ack, 12 process timeout (a table error posts 1), 7 calibration
        /// parameters, 61 collimator filter, 87/88 cassette in/out, 16 alignment, 29 tomography
        /// done, 32 error reset).
        /// </summary>
        public static class ProtocolMessages
        {
            public const byte COMMAND_ACK = 23;
            public const byte COMMAND_ERROR = 12;
            public const byte RECORD_TABLE_RAMPS_SPEEDS = 7;
            public const byte COLLIMATOR_FILTER = 61;
            public const byte CASSETTE_INSERTED = 87;
            public const byte CASSETTE_REMOVED = 88;
            public const byte TABLE_ALIGNMENT = 16;
            public const byte TOMOGRAPHY_FINISHED = 29;
            // Table error reset by the operator (a running tomography is cancelled on it)
            public const byte RESET_ERROR = 32;
            // Reply to a positions request (packet 3)
            public const byte GET_POSITION = 208;
        }
    }
}
