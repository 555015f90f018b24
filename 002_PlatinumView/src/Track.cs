namespace PlatinumView
{
    /// <summary>
    /// An audio file of the music player: its full path and the name shown in the list
    /// </summary>
    public class Track
    {
        public string path;
        public string displayName;
    }
}
