/*
 * Holds five int values with no logic; each starts at zero.
 */
namespace PlatinumView
{
    public class AxisAlignments
    {
        public int normal;
        public int direct;
        public int tiltingAlign;
        public int panelAlign;
        public int stitching;

        public AxisAlignments() { }
    }
}
