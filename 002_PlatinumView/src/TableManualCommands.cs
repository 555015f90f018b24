using System;
namespace PlatinumView
{
    /// <summary>
    /// Describe the state of the table movements
    /// </summary>
    public class TableManualCommands
    {
        /// <summary>
        /// True if the preparation is enabled
        /// </summary>
        public Boolean? preparationEnabled = null;
        /// <summary>
        /// True if the fluoroscopy is enabled
        /// </summary>
        public Boolean? fluoroscopyEnabled = null;
    }
}
