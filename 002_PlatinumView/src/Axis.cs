/*
 * Plain holder of one ushort value for each table axis or device named by its fields, with no
 * logic; the empty constructor leaves every field at zero until callers assign them.
 */
namespace PlatinumView
{
    public class Axis
    {
        public ushort collimatorCross;
        public ushort collimatorLong;
        public ushort tube;
        public ushort SID;
        public ushort sfd;
        public ushort lifter;
        public ushort tilting;
        public ushort transversalPanel;
        public ushort longitudinalPanel;
        public ushort realSID;
        public ushort TrackingEnabled;
        public ushort compressor; // HMI only
        public ushort compressorStraingage; // HMI only
        public ushort collimatorIris;
        public ushort column;
        public ushort gridExtract;
        public ushort gridInsert;

        public Axis() { }
    }
}
