using System.Runtime.Serialization;

namespace PlatinumView
{
    /// <summary>
    /// Information to be forwarded to the web service, for Detector Board control.
    /// </summary>
    [DataContract]
    public class WSForwardingInfos
    {
        /// <summary>
        /// Has positions to be forwarded?
        /// </summary>
        [DataMember]
        public bool hasToForwardPositions;
        
        /// <summary>
        /// Has line integration histogram to be forwarded?
        /// </summary>
        [DataMember]
        public bool hasToForwardLIH;

        /// <summary>
        /// Has detector selection to be forwarded?
        /// </summary>
        [DataMember]
        public bool hasToForwardDetectorSelection;

        /// <summary>
        /// Has flips to be forwarded?
        /// </summary>
        [DataMember]
        public bool hasToForwardFlips;

        /// <summary>
        /// Has generator presets result to be forwarded?
        /// </summary>
        [DataMember]
        public bool hasToForwardGeneratorPresetsResults;

        /// <summary>
        /// Has generator errors to be forwarded?
        /// </summary>
        [DataMember]
        public bool hasToForwardGeneratorErrors;

        /// <summary>
        /// Has generator information (time -> end of exposure) to be forwarded?
        /// </summary>
        [DataMember]
        public bool hasToForwardGeneratorInfos;

        /// <summary>
        /// Has table side presets results to be forwarded?
        /// </summary>
        [DataMember]
        public bool hasToForwardTablePresetsResults;

        /// <summary>
        /// Has post exposure settings to be forwarded?
        /// </summary>
        [DataMember]
        public bool hasToForwardPostExposureSettings;

        /// <summary>
        /// Has database update query to be forwarded?
        /// </summary>
        [DataMember]
        public bool hasToForwardDatabaseUpdateQuery;

        /// <summary>
        /// Can query exposures.
        /// </summary>
        [DataMember]
        public bool canQueryExposuresAllowed;

        /// <summary>
        /// Builds the type generated for the other console service so these flags can go over WCF.
        /// fillWith must not be null, or reading its first field throws NullReferenceException. The
        /// field names match one to one. A flag added to one class and not to this copy is silently
        /// sent as false.
        /// </summary>
        public static PlatinumView.OtherConsoleServiceClient.WSForwardingInfos ConvertToServiceType(WSForwardingInfos fillWith)
        {
            // A new object is returned on each call, so editing it never changes fillWith.
            return new PlatinumView.OtherConsoleServiceClient.WSForwardingInfos
            {
                hasToForwardPositions = fillWith.hasToForwardPositions,
                hasToForwardLIH = fillWith.hasToForwardLIH,
                hasToForwardDetectorSelection = fillWith.hasToForwardDetectorSelection,
                hasToForwardFlips = fillWith.hasToForwardFlips,
                hasToForwardGeneratorPresetsResults = fillWith.hasToForwardGeneratorPresetsResults,
                hasToForwardGeneratorErrors = fillWith.hasToForwardGeneratorErrors,
                hasToForwardGeneratorInfos = fillWith.hasToForwardGeneratorInfos,
                hasToForwardTablePresetsResults = fillWith.hasToForwardTablePresetsResults,
                hasToForwardPostExposureSettings = fillWith.hasToForwardPostExposureSettings,
                hasToForwardDatabaseUpdateQuery = fillWith.hasToForwardDatabaseUpdateQuery,
                canQueryExposuresAllowed = fillWith.canQueryExposuresAllowed,
            };
        }

        /// <summary>
        /// Turns a reply from the other console service back into the local type. This method
        /// accepts null, unlike ConvertToServiceType. Every flag is copied.
        /// </summary>
        public static WSForwardingInfos ConvertFromServiceType(PlatinumView.OtherConsoleServiceClient.WSForwardingInfos fillWith)
        {
            // The service call can give back a null object. Checking here avoids a
            // NullReferenceException and passes the null on to the caller.
            if (fillWith != null)
            {
                return new WSForwardingInfos
                {
                    hasToForwardPositions = fillWith.hasToForwardPositions,
                    hasToForwardLIH = fillWith.hasToForwardLIH,
                    hasToForwardDetectorSelection = fillWith.hasToForwardDetectorSelection,
                    hasToForwardFlips = fillWith.hasToForwardFlips,
                    hasToForwardGeneratorPresetsResults = fillWith.hasToForwardGeneratorPresetsResults,
                    hasToForwardGeneratorErrors = fillWith.hasToForwardGeneratorErrors,
                    hasToForwardGeneratorInfos = fillWith.hasToForwardGeneratorInfos,
                    hasToForwardTablePresetsResults = fillWith.hasToForwardTablePresetsResults,
                    hasToForwardPostExposureSettings = fillWith.hasToForwardPostExposureSettings,
                    hasToForwardDatabaseUpdateQuery = fillWith.hasToForwardDatabaseUpdateQuery,
                    canQueryExposuresAllowed = fillWith.canQueryExposuresAllowed,
                };
            }
            // Callers must handle a null result, which means no forwarding settings were received.
            // Null is not the same as all flags being false.
            return null;
        }
    }
}
