namespace PlatinumView
{
    /// <summary>
    /// Describe the horizontale and vertical inversion need by the camera
    /// </summary>
    public class ImageFlips
    {
        /// <summary>
        /// True if image is miror on horizontal 
        /// </summary>
        public bool horizontalInversion;
        /// <summary>
        /// True if image is miror on vertical 
        /// </summary>
        public bool verticalInversion;

        /// <summary>
        /// Basic constructor
        /// </summary>
        public ImageFlips() { }
        /// <summary>
        /// Basic constructor
        /// </summary>
        public ImageFlips(bool horizontal, bool vertical)
        {
            horizontalInversion = horizontal;
            verticalInversion = vertical;
        }
    }
}
