/*
 * Defines the constants of a byte-level packet protocol: a revision number, packet IDs, packet
 * type codes, per-packet size values and, for several packets, the byte codes their fields may
 * carry. The nested classes share member names, so code building or parsing a packet can take the
 * ID from PacketIDs and the matching entry from PacketTotalSize and from the value class of the
 * same name. Only getProtocolRevision and the two public static fields carry runtime state, shared
 * by every caller in the process.
 */
namespace PlatinumView
{
    public static class RennotoProtocol
    {
        /// <summary>
        /// Read only through getProtocolRevision; it is private and never assigned in this class,
        /// so it stays 6.
        /// </summary>
        private static byte currentRevision = 6;

        /// <summary>
        /// Public and mutable, so setting it anywhere changes the revision that every later caller
        /// of getProtocolRevision sees.
        /// </summary>
        public static bool testing = false;

        /// <summary>
        /// Returns 1 while testing is true and 6 otherwise; the check runs on each call, so
        /// toggling testing takes effect at once.
        /// </summary>
        public static byte getProtocolRevision()
        {
            if (testing)
            {
                return (byte)1;
            }
            else
            {
                return currentRevision;
            }
        }

        /// <summary>
        /// Public, mutable and shared; this class does not fix its unit, so check where it is read
        /// before changing it.
        /// </summary>
        public static uint WatchdogDelay = 3000;

        /// <summary>
        /// IDs fall in three ranges: 0x01 to 0x0B, 0x64 (100) to 0x6A (106), and 0xC8 (200) for
        /// Ping.
        /// </summary>
        public static class PacketIDs
        {
            public const byte Subscription = 0x01;
            public const byte AxisPositions = 0x02;
            public const byte tablePresets = 0x03;
            public const byte LastImageHold = 0x04;
            public const byte PatientPosition = 0x05;
            public const byte DeviceInformation = 0x07;
            public const byte protocolPresets = 0x08;
            public const byte PostExposureParameters = 0x09;
            public const byte GeneratorInformation = 0x0A;
            public const byte Detector = 0x0B;

            public const byte Acknowledgement = 0x64;
            public const byte WorkstationExposureRestrictions = 0x65;
            public const byte GeneratorErrorMessages = 0x66;
            public const byte TablePresetsExecution = 0x67;
            public const byte GeneratorPresetExecution = 0x68;
            public const byte DatabaseUpdate = 0x69;
            public const byte PatientWorkflow = 0x6A;

            public const byte Ping = 0xC8;
        }

        public static class PacketTypes
        {
            public const byte Get = 0x00; // Caller -> Calee
            public const byte Set = 0x02; // Caller -> Calee
            public const byte Event = 0x01; //Calee -> caller
        }

        /// <summary>
        /// Each entry pairs by name with a PacketIDs entry, so a new packet needs a constant in
        /// both classes.
        /// </summary>
        public static class PacketTotalSize
        {
            public const byte Subscription = 0x0A;
            public const byte AxisPositions = 0x16;
            public const byte tablePresets = 0x03;
            public const byte LastImageHold = 0x01;
            public const byte PatientPosition = 0x01;
            public const byte DeviceInformation = 0x01;
            public const byte protocolPresets = 0x04;
            public const byte PostExposureParameters = 0x0F;
            public const byte GeneratorInformation = 0x04;
            public const byte Detector = 0x01;

            public const byte Acknowledgement = 0x01;
            public const byte WorkstationExposureRestrictions = 0x1;
            public const byte GeneratorErrorMessages = 0x0;
            public const byte TablePresetsExecution = 0x1;
            public const byte GeneratorPresetExecution = 0x1;
            public const byte DatabaseUpdate = 0x1;
            public const byte PatientWorkflow = 0x1;

            public const byte Ping = 0x01;
        }

        /// <summary>
        /// The value classes reuse the same bytes, such as 0x00 meaning Ack here but Executed in
        /// the execution classes, so a value can only be read together with its packet ID.
        /// </summary>
        public static class Acknowledgement
        {
            public const byte Ack = 0x00;
            public const byte Nack = 0x01;
            public const byte NotProcessed = 0x02;
        }

        /// <summary>
        /// Codes start at 0x01, so 0x00 matches none of these states.
        /// </summary>
        public static class GeneratorInformation
        {
            public const byte Standby = 0x01;
            public const byte GraphyPrep = 0x02;
            public const byte Ready = 0x03;
            public const byte RadioExposure = 0x04;
            public const byte FluoroExposure = 0x05;
            public const byte Error = 0x06;
            public const byte FluoroPrep = 0x07;
            public const byte Calibration = 0x08;
        }

        public static class GeneratorPresetsExecution
        {
            public const byte Executed = 0x00;
            public const byte ExecutionFailure = 0x01;
        }

        public static class TablePresetsExecution
        {
            public const byte Executed = 0x00;
            public const byte ExecutionFailure = 0x01;
        }

        public static class WorkstationExposureRestrictions
        {
            public const byte Forbidden = 0x00;
            public const byte Allowed = 0x01;
        }

        public static class AxisPositions
        {
            public const byte NoGrid = 0x00;
            public const byte GridInserted = 0x01;
        }

        public static class Subscription
        {
            public const byte Unsubscribe = 0x00;
            public const byte Subscribe = 0x01;
        }
        public static class Detector
        {
            public const byte Nodetector = 0x00;
            public const byte WirelessDetector = 0x01;
        }
        public static class protocolPresets
        {
            public const byte None = 0x00;
            public const byte Baby = 0x01;
            public const byte Thin = 0x02;
            public const byte Normal = 0x03;
            public const byte Big = 0x04;
        }

        /// <summary>
        /// Like Ping and LastImageHold, this class offers only the single value 0x00.
        /// </summary>
        public static class DatabaseUpdate
        {
            public const byte SingleValue = 0x00; // only one request that specifies the update to make

        }

        public static class Ping
        {
            public const byte SingleValue = 0x00; // no data, this is just a request//
        }

        public static class PatientWorkflow
        {
            public const byte PatientProcessingEnded = 0x00;
            public const byte NewPatientProcessed = 0x01;
        }

        /// <summary>
        /// The codes work as bit flags: horizontal is 0x01, vertical is 0x02, and ReversedBoth is
        /// 0x01 | 0x02 = 0x03.
        /// </summary>
        public static class PatientPosition
        {
            public const byte Original = 0x00;
            public const byte ReversedHorizontally = 0x01;
            public const byte ReversedVertically = 0x02;
            public const byte ReversedBoth = 0x03;
        }

        public static class LastImageHold
        {
            public const byte SingleValue = 0x00;
        }
    }
}
