namespace PlatinumView
{
    /// <summary>
    /// Current and needed versions of the database.
    /// </summary>
    public class DatabaseInformation
    {
        /// <summary>
        /// Both versions read "Unknown" until assigned, so a comparison before loading sees two
        /// equal strings.
        /// </summary>
        public string currentVersion = "Unknown";
        public string neededVersion = "Unknown";
    }
}
