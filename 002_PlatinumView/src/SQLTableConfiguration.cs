/*
 * Holds one table configuration as text fields, with no methods; callers set and read the fields
 * directly.
 */
using System.Linq;

namespace PlatinumView
{
    /// <summary>
    /// For fetching data from the SQL database.
    /// </summary>
    public class SQLTableConfiguration
    {
        public string englishName;
        public string id;
        public string directMode;
        public string isPositionVisible;
        /// <summary>
        /// These fields default to the text "null", whereas the four above default to a null
        /// reference.
        /// </summary>
        public string lifterValue = "null";
        public string tiltingValue = "null";
        public string tube = "null";
        public string focal = "null";
        public string sid = "null";
        public string panelHF = "null";
        public string panelIO = "null";
        public string transversalCollimator = "null";
        public string longitudinalCollimator = "null";
        public string column = "null";
        public string colfilter = "null";
        public string resourceIcon = "null";
    }
}
