using System;

namespace PlatinumView
{
    /// <summary>
    /// Describe the current state of the grid support
    /// </summary>
    public class GridStatus
    {
        /// <summary>
        /// Constant evaluated from protocolGridSupportStatus
        /// </summary>
        public Int32 position;
        /// <summary>
        /// Constant evaluated from protocolGridTypes
        /// </summary>
        public Int32 type;
    }
}
