using System;

namespace PlatinumView
{
    /// <summary>
    /// One MP3 of the player's list: its file path and the name shown in the scroll.
    /// </summary>
    public class Track
    {
        public String path;
        public String displayName;
    }
}
