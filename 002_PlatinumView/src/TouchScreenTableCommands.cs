/*
 * Holds one set of per-axis table speeds plus a panel-centering flag, with a constructor that
 * copies the speeds from another instance and a check for whether every axis is at zero.
 */
using System.Windows.Forms;
using System.Net.Sockets;

namespace PlatinumView
{
    public class TouchScreenTableCommands
    {
        /// <summary>
        /// Speeds are signed shorts; isReleased treats zero on an axis as that axis being idle.
        /// </summary>
        public short longitudinalSpeed = 0;
        public short transversalSpeed = 0;
        public short columnSpeed = 0;
        public short tubeSpeed = 0;
        public short focalSpeed = 0;
        public short lifterSpeed = 0;
        
        public bool panelCentering = false;

        public TouchScreenTableCommands()
        {
        }

        /// <summary>
        /// Copied fields are value types, so later edits to pos leave this copy unchanged; a null
        /// pos throws NullReferenceException.
        /// </summary>
        public TouchScreenTableCommands(TouchScreenTableCommands pos)
        {
            this.longitudinalSpeed = pos.longitudinalSpeed;
            this.transversalSpeed = pos.transversalSpeed;
            this.columnSpeed = pos.columnSpeed;
            this.tubeSpeed = pos.tubeSpeed;
            this.focalSpeed = pos.focalSpeed;
            this.lifterSpeed = pos.lifterSpeed;
        }
        /// <summary>
        /// True only when all six speeds are zero; for example, lifterSpeed of -1 with the rest
        /// zero gives false. panelCentering does not affect the result.
        /// </summary>
        public bool isReleased()
        {
            if ((this.longitudinalSpeed == 0) &&
                (this.transversalSpeed == 0) &&
                (this.columnSpeed == 0) &&
                (this.tubeSpeed == 0) &&
                (this.focalSpeed == 0) &&
                (this.lifterSpeed == 0))
            {
                return true;
            }
            else
            {
                return false;
            }
        }        
    }
}
