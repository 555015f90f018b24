using System;
namespace PlatinumView
{
    /// <summary>
    /// Describe the tomography
    /// </summary>
    public class TomographyInformation
    {
        /// <summary>
        /// The initial tube outter distance
        /// </summary>
        public UnitValue initialTOD;
        /// <summary>
        /// The slice interval
        /// </summary>
        public UnitValue sliceInterval;
        /// <summary>
        /// The number of slices
        /// </summary>
        public Int32 numberOfSlices;
        /// <summary>
        /// The slice angle
        /// </summary>
        public UnitValue sliceAngle;
        /// <summary>
        /// The duration of one slice
        /// </summary>
        public UnitValue sliceDuration;
        /// <summary>
        /// The focal
        /// </summary>
        public UnitValue focal;
        /// <summary>
        /// True if the set is valid
        /// </summary>
        public Boolean? isSetValid = null;
        /// <summary>
        /// the number of finished slices
        /// </summary>
        public Int32 finishedSlices;

        /// <summary>
        /// Basic constructor
        /// </summary>
        public TomographyInformation() { }

        /// <summary>
        /// Copy constructor
        /// </summary>
        public TomographyInformation(TomographyInformation toCopy)
        {
            // The four UnitValue fields are deep-copied through the UnitValue copy constructor.
            // The source must have all four set.
            initialTOD = new UnitValue(toCopy.initialTOD);
            sliceInterval = new UnitValue(toCopy.sliceInterval);
            sliceAngle = new UnitValue(toCopy.sliceAngle);
            sliceDuration = new UnitValue(toCopy.sliceDuration);
            numberOfSlices = toCopy.numberOfSlices;
            finishedSlices = toCopy.finishedSlices;
            // Unlike the fields above, focal copies the reference, so the copy and the source
            // share the same UnitValue.
            focal = toCopy.focal;
            isSetValid = toCopy.isSetValid;
        }
    }
}
