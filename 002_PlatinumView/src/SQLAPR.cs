/*
 * Holds one record of exposure and positioning settings as text, one public string field per
 * value, with no methods. Code elsewhere assigns the fields directly and reads them back as
 * strings, so numbers and flags such as the AEC enabled fields stay unparsed.
 */
using System.Linq;

namespace PlatinumView
{
    /// <summary>
    /// For fetching data from the SQL database.
    /// </summary>
    public class SQLAPR
    {
        public string patientType;
        public string kV;
        public string mA;
        public string ms;
        public string mas;
        public string opacityDensity;
        public string leftAECEnabled;
        public string rightAECEnabled;
        public string centerAECEnabled;
        public string focalSpot;
        public string filmScreen;
        public string exposureTechnique;
        public string fKv;
        public string fMa;
        public string mode;
        public string PPS;
        public string mag;
        public string ABS;
        public string curveABS;
        public string curveRAD;
        public string doseLevel;
        public string viewPosition;
        public string patientPosition;
        public string gridPresence;
        public string collimatorAutomaticMode;
        public string collimatorXAperture;
        public string collimatorYAperture;
        /// <summary>
        /// From here down, fields start as the four-letter text "null" rather than a null
        /// reference, so unset ones read as that string while the fields above read as null.
        /// </summary>
        public string patientPositionDetails = "null";
        public string tableAPRid = "null";
        public string collimatorFilter = "null";
        public string collimatorIris = "null";
        public string scanLength = "null";
        public string scanInterval = "null";
        public string scanAngle = "null";
        public string initialTOD = "null";
        public string nbScans = "null";
        public string tomofocal = "null";
    }
}
