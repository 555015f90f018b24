using System.Collections.Generic;

namespace PlatinumView
{
    /// <summary>
    /// Allowed and showable values are stored as text, so matching is exact string comparison: "10"
    /// and "10.0" are different entries. No field is initialised here, so each set is null until
    /// assigned. Ms and MAS share one visibility set.
    /// </summary>
    public class AvailabilityParameters
    {

        /// <summary>
        /// This attribute contains all OD values available
        /// </summary>
        public HashSet<string> OdAvailability;

        /// <summary>
        /// This attribute contains all MA values available
        /// </summary>
        public HashSet<string> MaAvailability;

        /// <summary>
        /// This attribute contains all mS values available
        /// </summary>
        public HashSet<string> MsAvailability;

        /// <summary>
        /// This attribute contains all MAS values available
        /// </summary>
        public HashSet<string> MasAvailability;

        /// <summary>
        /// This attribute contains all FMA values available
        /// </summary>
        public HashSet<string> FMaAvailability;

        /// <summary>
        /// This attribute contains all FKV values available
        /// </summary>
        public HashSet<string> FKvAvailability;

        /// <summary>
        /// This attribute contains all PPS values available
        /// </summary>
        public HashSet<string> PPSAvailability;

        /// <summary>
        /// This attribute contains all ABS Curve values available
        /// </summary>
        public HashSet<string> ABSCurveAvailability;

        /// <summary>
        /// This attribute contains all OD values that are able to be visible
        /// </summary>
        public HashSet<string> OdVisibility;

        /// <summary>
        /// This attribute contains all MA values that are able to be visible
        /// </summary>
        public HashSet<string> MaVisibility;

        /// <summary>
        /// This attribute contains all MS/MAS values that are able to be visible
        /// </summary>
        public HashSet<string> MsMasVisibility;
    }

}
