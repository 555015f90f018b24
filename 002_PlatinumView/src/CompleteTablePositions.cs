/*
 * Holds the simulated state of the table. TablePositions keeps one AxisPositions per movable axis,
 * each built with a start value of 0, a unit from Units.Instance and its BELVEVEXProtocol.IHMAxis
 * tag. CompleteTablePositions adds status flags, counters and a MockTableCalibration of min/max
 * limits. The parameterless constructor fills in those limits, while the copy constructor copies
 * only the axes and leaves every limit at zero. Creating any CompleteTablePositions reads the
 * simulator type from the running App's settings.
 */
using System;
using System.Windows;

namespace PlatinumView
{
    /// <summary>
    /// Plain container of axis limits. Every field is 0 until a caller assigns it. The
    /// CompleteTablePositions default constructor sets all pairs except tomoAccelerationTime, which
    /// stays 0.
    /// </summary>
    public class MockTableCalibration
    {
        public int columnMax;
        public int columnMin;
        public int flatPanelMax;
        public int flatPanelMin;
        public int tomoAccelerationTime;
        public int focalMax;
        public int focalMin;
        public int lifterMax;
        public int lifterMin;
        public int tiltingMax;
        public int tiltingMin;
        public int panelIOMax;
        public int panelIOMin;
        public int panelHFMax;
        public int panelHFMin;
        public int tubeMax;
        public int tubeMin;

        public MockTableCalibration()
        {
        }
    }


    public class TablePositions
    {
        /// <summary>
        /// Each axis carries its own unit: tilting and tube use _01degrees, compressionForce uses
        /// _01Kg, and the rest use _01mm.
        /// </summary>
        public AxisPositions tilting = new AxisPositions(0, PlatinumView.Units.Instance._01degrees, BELVEVEXProtocol.IHMAxis.tilting);
        public AxisPositions lifter = new AxisPositions(0, PlatinumView.Units.Instance._01mm, BELVEVEXProtocol.IHMAxis.lifter);
        public AxisPositions panelIO = new AxisPositions(0, PlatinumView.Units.Instance._01mm, BELVEVEXProtocol.IHMAxis.transversalPanel);
        public AxisPositions panelHF = new AxisPositions(0, PlatinumView.Units.Instance._01mm, BELVEVEXProtocol.IHMAxis.longitudinalPanel);
        public AxisPositions tube = new AxisPositions(0, PlatinumView.Units.Instance._01degrees, BELVEVEXProtocol.IHMAxis.tube);
        public AxisPositions compressionForce = new AxisPositions(0, PlatinumView.Units.Instance._01Kg, BELVEVEXProtocol.IHMAxis.compressor);
        public AxisPositions flapPanel = new AxisPositions(0, PlatinumView.Units.Instance._01mm, BELVEVEXProtocol.IHMAxis.sfd);
        /// <summary>
        /// focal is tagged IHMAxis.SID and SID is tagged IHMAxis.realSID, so code that routes
        /// protocol values must match on the tag rather than the field name.
        /// </summary>
        public AxisPositions focal = new AxisPositions(0, PlatinumView.Units.Instance._01mm, BELVEVEXProtocol.IHMAxis.SID);
        public AxisPositions SID = new AxisPositions(0, PlatinumView.Units.Instance._01mm, BELVEVEXProtocol.IHMAxis.realSID);
        public AxisPositions ColCross = new AxisPositions(0, PlatinumView.Units.Instance._01mm, BELVEVEXProtocol.IHMAxis.collimatorCross);
        public AxisPositions ColLong = new AxisPositions(0, PlatinumView.Units.Instance._01mm, BELVEVEXProtocol.IHMAxis.collimatorLong);
        public AxisPositions ColIris = new AxisPositions(0, PlatinumView.Units.Instance._01mm, BELVEVEXProtocol.IHMAxis.collimatorIris);
        public AxisPositions Column = new AxisPositions(0, PlatinumView.Units.Instance._01mm, BELVEVEXProtocol.IHMAxis.column);
        public TablePositions()
        {
        }

        /// <summary>
        /// Makes a deep copy. Each axis is rebuilt through AxisPositions' own copy constructor, so
        /// the new object holds no AxisPositions instance of the source. The field initializers
        /// above still run before this body, so each axis is created twice and the first one is
        /// discarded. A null argument throws on the first access.
        /// </summary>
        public TablePositions(TablePositions positions)
        {
            this.tilting = new AxisPositions(positions.tilting);
            this.lifter = new AxisPositions(positions.lifter);
            this.panelIO = new AxisPositions(positions.panelIO);
            this.panelHF = new AxisPositions(positions.panelHF);
            this.tube = new AxisPositions(positions.tube);
            this.compressionForce = new AxisPositions(positions.compressionForce);
            this.flapPanel = new AxisPositions(positions.flapPanel);
            this.focal = new AxisPositions(positions.focal);
            this.SID = new AxisPositions(positions.SID);
            this.ColCross = new AxisPositions(positions.ColCross);
            this.ColLong = new AxisPositions(positions.ColLong);
            this.ColIris = new AxisPositions(positions.ColIris);
            this.Column = new AxisPositions(positions.Column);
        }
    }

    public class CompleteTablePositions : TablePositions
    {
        public bool tomoStartAllowed = true;
        public bool inTracking = true;
        public int detectorOrientation = 1;
        public int detectorPosition = 1; //If it's in or out
        public int detectorPresent = 1;
        public bool hasCompression = true;
        public bool hasLongPanel = true;
        public bool? gridSupportType = null;
        public ushort TID = 82;
        /// <summary>
        /// The value is read once, when the object is created. The cast requires
        /// Application.Current to be the App instance, or construction fails. Convert.ToUInt16
        /// throws if the setting does not fit in a ushort.
        /// </summary>
        public ushort machineType = Convert.ToUInt16(((App)Application.Current).settings.SimulatorPlatinumType);
        public bool isRunningTomographyExam = false;
        public bool isEmergencyButtonPressed = false;
        public bool suspensionUsed = false;
        public bool serviceKeyUsed = false;
        public int collimatorFilter = 1;
        public bool collimatorAuto = true;
        public bool collimatorLight = false;
        public bool collimatorManualKey = false;
        public int gridFormat = 2;
        public int moverStatus = 4;
        public int gridSupportPosition = 0;
        public bool lastScopyOutputEnabled = false;
        public bool lastPrepOutputEnabled = false;
        public int cassettePosition = 2;
        public int imagerType = 0;
        public int cassetteCross = 36;
        public int cassetteLong = 36;
        public int currentCut = 1;
        public int selectedCuts = 1;
        public int maxCuts = 3;
        public int movementsInhibition1 = 0;
        public int movementsInhibition2 = 0;
        public int startupCassetteType = 0;
        public int imageFlips = 0;
        public bool isOptima = false;

        /// <summary>
        /// Limits are filled only by the parameterless constructor below. Objects built from an
        /// existing TablePositions keep every limit at 0.
        /// </summary>
        public MockTableCalibration myTableCalibration = new MockTableCalibration();

        // Tomography Info
        public TomographyInformation myTomographyInformation = new TomographyInformation();

        /// <summary>
        /// Each limit is set as a max/min pair, and every pair here has max greater than min. For
        /// example, lifter spans 5200 to 12700. This lets range checks assume a non-empty interval.
        /// </summary>
        public CompleteTablePositions()
        {
            // Initialization of table calibration
            myTableCalibration.columnMax = 8800;
            myTableCalibration.columnMin = -8800;
            myTableCalibration.flatPanelMax = 7800;
            myTableCalibration.flatPanelMin = -5400;
            myTableCalibration.focalMax = 18200;
            myTableCalibration.focalMin = 11000;
            myTableCalibration.lifterMax = 12700;
            myTableCalibration.lifterMin = 5200;
            myTableCalibration.tubeMax = 1800;
            myTableCalibration.tubeMin = -1800;
            myTableCalibration.tiltingMax = 900;
            myTableCalibration.tiltingMin = -900;
            myTableCalibration.panelHFMax = 5000;
            myTableCalibration.panelHFMin = -5000;
            myTableCalibration.panelIOMax = 25000;
            myTableCalibration.panelIOMin = 15000;
        }

        /// <summary>
        /// Only the axes come from the source. The status fields above still take their initializer
        /// defaults, and myTableCalibration is a new object whose limits all stay 0 because the
        /// parameterless constructor does not run.
        /// </summary>
        public CompleteTablePositions(TablePositions positions) : base(positions){}
    }
}
