/*
 * Defines calibration records for the table's moving parts and gathers them in TableCalibration,
 * which creates one record per part when it is constructed. Two abstract bases hold the shared
 * motion settings. GenericTableCalibration uses UnitValue jog speeds. S1000TableCalibration uses a
 * ushort maximum speed and a maximum current. Derived classes add position limits, as UnitValue
 * readings or raw uint ADC counts. No class has logic, so every UnitValue field starts null and
 * every number starts at zero until filled in.
 */
namespace PlatinumView
{
    /// Generic calibration
    public abstract class GenericTableCalibration
    {
        /// <summary>
        /// UnitValue members here and in every derived class start null, so reading axisPosition
        /// before assignment throws NullReferenceException.
        /// </summary>
        public UnitValue maxJogSpeedManual;
        public UnitValue maxJogSpeedAuto;
        public ushort maxKeyboardSpeedAuto;
        public UnitValue decelerationTime;
        public UnitValue accelerationTime;
    }

    /// <summary>
    /// Shares the speed, timing and keyboard fields with GenericTableCalibration but is not related
    /// to it by inheritance, so code written against one base cannot take the other.
    /// </summary>
    public abstract class S1000TableCalibration
    {
        public ushort maxSpeed;
        public ushort maxKeyboardSpeedAuto;
        public UnitValue decelerationTime;
        public UnitValue accelerationTime;

        public UnitValue MaxCurrent;
    }

    /// <summary>
    /// TableCalibration uses this type for the tube, tilting, column and flat panel axes; it adds
    /// min, centre and max positions plus a centre offset.
    /// </summary>
    public class BrushlessCalibration : GenericTableCalibration
    {
        public UnitValue maxPosition;
        public UnitValue centerPosition;
        public UnitValue minPosition;
        public UnitValue offsetCenterValue;
    }

    public class LongitudinalPanelCalibration : BrushlessCalibration
    {
        
        public bool isPresent;
    }

    /// <summary>
    /// Derives from GenericTableCalibration directly, not from BrushlessCalibration, so it repeats
    /// minPosition, maxPosition and offsetCenterValue instead of inheriting them.
    /// </summary>
    public class BrushlessLifterCalibration : GenericTableCalibration
    {
        public UnitValue maxPosition;
        public UnitValue referencePosition;
        public UnitValue referenceMinPosition;
        public UnitValue minPosition;
        public UnitValue defaultHeight;
        public UnitValue MinDistanceToGround;
        public UnitValue offsetCenterValue;

        public bool LifterAutoCalibration;
    }


    public class TransversalPanelCalibration : S1000TableCalibration
    {
        /// <summary>
        /// Raw ADC counts for the minimum, centre and maximum, kept apart from the UnitValue
        /// measurements below, which carry a unit.
        /// </summary>
        public uint minADCPosition;
        public uint centerADCPosition;
        public uint maxADCPosition;
        public UnitValue centerMinMeasuredPosition;
        public UnitValue centerMaxMeasuredPosition;
    }

    /// <summary>
    /// TableCalibration uses this type for the SID axis; it holds both raw ADC limits and matching
    /// UnitValue limits.
    /// </summary>
    public class FocalCalibration : S1000TableCalibration
    {
        public uint minADCPosition;
        public uint maxADCPosition;
        public UnitValue minPosition;
        public UnitValue maxPosition;
        public bool stopEnabled; // indicates if the FDO mode is present
    }

    /// <summary>
    /// Stands alone with no base class; its speeds are UnitValue rather than ushort.
    /// </summary>
    public class CollimatorCalibration
    {
        public UnitValue CrossOffset;
        public UnitValue LongOffset;
        public UnitValue AutoSpeed;
        public UnitValue ManualSpeed;
        public bool FiltersEnabled;
        public bool IrisEnabled;
    }

    /// <summary>
    /// Has no base class, yet repeats the timing and MaxCurrent fields of the S1000 base while
    /// mixing raw ushort and uint settings with UnitValue ones.
    /// </summary>
    public class CompressionCalibration
    {
        public ushort CompressionMaxDownSpeed;
        public ushort CompressionMaxUpSpeed;
        public UnitValue CompressionAccelerationTime;
        public UnitValue CompressionDecelerationTime;
        public uint CompressionMinPosition;   // No calibration - ADC step units
        public uint CompressionMaxPosition;
        public uint CompressionEjectPosition;
        public uint CompressionDirectPosition;
        /// <summary>
        /// Raw ADC force bounds; each has a Corresp field below that holds a value in newtons.
        /// </summary>
        public uint CompressionMinADCForce;
        public uint CompressionMaxADCForce;
        public UnitValue CompressionMinForceCorresp;   // Unit = Newton
        public UnitValue CompressionMaxForceCorresp;   // Unit = Newton
        public ushort CompressionMaxSpeed;
        public bool CompressionEnabled;
        public UnitValue MaxCurrent;
    }


    public class SFDCalibration
    {
        public UnitValue LongCassetteOffset;
        public UnitValue CrossCassetteOffset;
        public UnitValue CassetteDistanceBetweenParkEject;
        public UnitValue CassetteDistanceBetweenParkXRays;
        public UnitValue ShuttersMaxAperture;
        public ushort CarriageUnit;
        public UnitValue GridOscillationInterval;
        public UnitValue GridOscillationPosition;
        public ushort GridOscillationSpeed;
        public UnitValue GridXRays;
        public UnitValue MaxCurrent;
        public bool V2GridSupport;
    }

    public class VariousCalibration
    {
        public ushort StartupCassetteType;
        public ushort MachineType;
        public UnitValue MinDistanceBetweenGroundII;
        public UnitValue CeilingAnticollisionBandwidth;
        public UnitValue CeilingHeight;
        public UnitValue MinCeilingBandwidth;
        public ushort IIType;
        public bool DefaultVerticalImageFlip;
        public bool DefaultHorizontalImageFlip;
        public UnitValue CanonCrossDimension;
        public UnitValue CanonLongDimension;
        public bool ExpackLowStateActivation;
        public UnitValue TomoRampSpeed;
        public UnitValue VerticalCrossOffset;
        public UnitValue VerticalLongOffset;
        public UnitValue MAG0Aperture;
        public UnitValue MAG1Aperture;
        public UnitValue MAG2Aperture;
        public UnitValue MAG3Aperture;
    }

    /// <summary>
    /// The IP and MAC addresses are stored one byte per field, four fields and six fields
    /// respectively.
    /// </summary>
    public class VariousCalibration2
    {
        public byte IPAddress1;
        public byte IPAddress2;
        public byte IPAddress3;
        public byte IPAddress4;
        public byte MACAddress1;
        public byte MACAddress2;
        public byte MACAddress3;
        public byte MACAddress4;
        public byte MACAddress5;
        public byte MACAddress6;
        public UnitValue PanelHeightOffset;
        public bool SuspensionLowStateActivation;
        public bool GridSecurityEnabled;
        public UnitValue LampTimer;
        public bool N23MotionDetectionEnabled;
        public ushort N23DNR;
        public bool bypassIR;
        public bool bypassOTC;
    }

    public class LEDCalibration
    {
        public ushort DefaultColour;
        public ushort PrepColour;
        public ushort ReadyColour;
        public ushort ExposureColour;
        public ushort FluoroColour;
    }

    /// <summary>
    /// Aggregates every calibration record; the field initialisers allocate each one, so the nested
    /// objects are not null right after construction, but their UnitValue fields still are.
    /// </summary>
    public class TableCalibration
    {
        /// <summary>
        /// The tube, tilting, column and flat panel fields are separate instances of the same type,
        /// so writing to one never changes another.
        /// </summary>
        public BrushlessCalibration tubeCalibration = new BrushlessCalibration();
        public BrushlessCalibration tiltingCalibration = new BrushlessCalibration();
        public BrushlessLifterCalibration lifterCalibration = new BrushlessLifterCalibration();
        public BrushlessCalibration columnCalibration = new BrushlessCalibration();
        public BrushlessCalibration flatPanelCalibration = new BrushlessCalibration();
        public LongitudinalPanelCalibration panelHFCalibration = new LongitudinalPanelCalibration();
        /// <summary>
        /// SID and panel IO use the S1000-based types, so their records carry raw ADC limits
        /// instead of GenericTableCalibration jog speeds.
        /// </summary>
        public FocalCalibration sidCalibration = new FocalCalibration();
        public TransversalPanelCalibration panelIOCalibration = new TransversalPanelCalibration();
        public CompressionCalibration compressionCalibration = new CompressionCalibration();
        public SFDCalibration SFDCalibration = new SFDCalibration();
        public VariousCalibration variousCalibration = new VariousCalibration();
        public VariousCalibration2 variousCalibration2 = new VariousCalibration2();
        public CollimatorCalibration collimatorCalibration = new CollimatorCalibration();
        public LEDCalibration LEDCalibration = new LEDCalibration();
    }
}
