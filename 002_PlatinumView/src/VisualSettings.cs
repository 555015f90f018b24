/*
 * Plain data holder of 32 nullable flags that VisualSettingsConnexion reads from and writes to an
 * XML file, one element per field under the field's own name.
 */
namespace PlatinumView
{
    public class VisualSettings
    {
        /// <summary>
        /// bool? lets each flag be null as well as true or false, and setParameters passes the
        /// nullable value on as it is.
        /// </summary>
        public bool? longitudinalPanelAvailable;
        public bool? transversalPanelAvailable;
        public bool? tubeAvailable;
        public bool? focalAvailable;
        public bool? columnAvailable;
        public bool? collimatorAvailable;
        public bool? sidAvailable;
        public bool? tiltingAvailable;
        public bool? lifterAvailable;
        public bool? loadingPosAvailable;
        public bool? verticalPosAvailable;
        public bool? compressionAvailable;
        public bool? CompressionMovementsAvailable;
        public bool? doseAvailable;
        public bool? absCurveAvailable;
        public bool? fluoroCurveAvailable;
        public bool? absAvailable;
        public bool? magAvailable;
        public bool? PopupMAG;
        public bool? BrightnessAvailable;
        public bool? IrisAvailable;
        public bool? FlipsAvailable;
        public bool? filmScreensAvailable;
        public bool? anodeAvailable;
        public bool? housingAvailable;
        public bool? tempTableModes;
        public bool? lightAvailable;
        public bool? gridFormatAvailable;
        public bool? gridAlarmAvailable;
        public bool? nextPatientAvailable;
        public bool? FluoroLevelWarningAvailable;
        public bool? DetectorsPopup;
    }
}
