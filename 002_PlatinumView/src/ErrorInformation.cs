namespace PlatinumView
{
    /// <summary>
    /// Describe the error raised by the table
    /// </summary>
    public class ErrorInformation
    {
        /// <summary>
        /// Error message if given
        /// </summary>
        public string errorMessage = "";
        /// <summary>
        /// True if error can be reset
        /// </summary>
        public bool resettable = true;
    }
}
