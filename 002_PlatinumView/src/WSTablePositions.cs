/*
 * Adds a collimator filter value and a grid-inserted flag to the inherited table positions. It can
 * be built empty, from a plain TablePositions, or from another WSTablePositions.
 */
namespace PlatinumView
{
    using System;

    /// <summary>
    /// Class to manage workstation exposure positions
    /// </summary>
    public class WSTablePositions : TablePositions
    {
        public UInt16 ColFilter;
        public bool gridInserted;
        public WSTablePositions() : base()
        {
        }
        /// <summary>
        /// Builds each of the twelve axis fields as a new AxisPositions from the matching source
        /// axis. ColFilter and gridInserted are not set here, so they keep their defaults of 0 and
        /// false.
        /// </summary>
        public WSTablePositions(TablePositions positions)
            : base()
        {
            tilting = new AxisPositions(positions.tilting);
            lifter = new AxisPositions(positions.lifter);
            panelIO = new AxisPositions(positions.panelIO);
            panelHF = new AxisPositions(positions.panelHF);
            focal = new AxisPositions(positions.focal);
            tube = new AxisPositions(positions.tube);
            compressionForce = new AxisPositions(positions.compressionForce);
            flapPanel = new AxisPositions(positions.flapPanel);
            SID = new AxisPositions(positions.SID);
            ColCross = new AxisPositions(positions.ColCross);
            ColLong = new AxisPositions(positions.ColLong);
            Column = new AxisPositions(positions.Column);
        }

        /// <summary>
        /// Hands the source to the base constructor, then copies the two fields that exist only on
        /// this class.
        /// </summary>
        public WSTablePositions(WSTablePositions positions)
            : base(positions)
        {
            ColFilter = positions.ColFilter;
            gridInserted = positions.gridInserted;
        }
    }
}
