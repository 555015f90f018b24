using System;

namespace PlatinumView
{
    /// <summary>
    /// Describe the cassette in the film store
    /// </summary>
    public class CassetteInformation
    {
        /// <summary>
        /// Cassette X size
        /// </summary>
        public UInt16? cassetteXSize = null;
        /// <summary>
        /// Cassette Y size
        /// </summary>
        public UInt16? cassetteYSize = null;
        /// <summary>
        /// True if the cassette is present
        /// </summary>
        public Boolean? cassettePresent = null;
        /// <summary>
        /// Possible cassette position
        /// </summary>
        public Int32? cassettePosition = null;
        /// <summary>
        /// Maximum number of cassette usable
        /// </summary>
        public Int32? maximumCuts = null;
        /// <summary>
        /// Number of cassette used
        /// </summary>
        public Int32? selectedCutsNumber = null;
        /// <summary>
        /// Number of finished cuts
        /// </summary>
        public Int32? finishedCuts = null;

        /// <summary>
        /// Basic constructor
        /// </summary>
        public CassetteInformation() { }
        /// <summary>
        /// Copy constructor
        /// </summary>
        public CassetteInformation(CassetteInformation toCopy)
        {
            // Every field is a nullable value type, so this copy is fully independent of the
            // source.
            cassettePosition = toCopy.cassettePosition;
            cassettePresent = toCopy.cassettePresent;
            cassetteXSize = toCopy.cassetteXSize;
            cassetteYSize = toCopy.cassetteYSize;
            maximumCuts = toCopy.maximumCuts;
            finishedCuts = toCopy.finishedCuts;
            selectedCutsNumber = toCopy.selectedCutsNumber;
        }
    }
}
