/*
 * Edits a VariousCalibration in a form. setCalibration spreads its values over dependency
 * properties, holding lengths as whole millimetres and the tomography ramp as whole milliseconds.
 * getCalibration gathers them back into a new VariousCalibration, wrapping each number with its
 * unit again. The sixteen numeric values sit in text boxes whose Text bindings carry validation
 * state; hasErrors reads that state, and getCalibration refuses to build a result while any box is
 * in error. The three flags have no box in that list, so they never block getCalibration.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace PlatinumView
{
    /// <summary>
    /// Table-wide calibration values (machine, ceiling, II, collimator offsets and apertures, tomography ramp).
    /// Distances are shown in millimetres and the tomography ramp in milliseconds.
    /// </summary>
    public partial class VariousCalibrationGrid : UserControl
    {
        /// <summary>
        /// Registered with no metadata, so until setCalibration runs the value is the type's
        /// default, 0 here; the three ushort type codes are copied unchanged in both directions,
        /// with no unit attached.
        /// </summary>
        public static readonly DependencyProperty StartupCassetteTypeProperty = DependencyProperty.Register("StartupCassetteType", typeof(ushort), typeof(VariousCalibrationGrid));
        public ushort StartupCassetteType { get { return (ushort)GetValue(StartupCassetteTypeProperty); } set { SetValue(StartupCassetteTypeProperty, value); } }
        public static readonly DependencyProperty MachineTypeProperty = DependencyProperty.Register("MachineType", typeof(ushort), typeof(VariousCalibrationGrid));
        public ushort MachineType { get { return (ushort)GetValue(MachineTypeProperty); } set { SetValue(MachineTypeProperty, value); } }
        public static readonly DependencyProperty IITypeProperty = DependencyProperty.Register("IIType", typeof(ushort), typeof(VariousCalibrationGrid));
        public ushort IIType { get { return (ushort)GetValue(IITypeProperty); } set { SetValue(IITypeProperty, value); } }
        /// <summary>
        /// This length, the ones down to VerticalLongOffset and the four apertures hold whole
        /// millimetres: setCalibration converts into mm and getCalibration tags the number with mm.
        /// </summary>
        public static readonly DependencyProperty MinDistanceBetweenGroundIIProperty = DependencyProperty.Register("MinDistanceBetweenGroundII", typeof(int), typeof(VariousCalibrationGrid));
        public int MinDistanceBetweenGroundII { get { return (int)GetValue(MinDistanceBetweenGroundIIProperty); } set { SetValue(MinDistanceBetweenGroundIIProperty, value); } }
        public static readonly DependencyProperty CeilingAnticollisionBandwidthProperty = DependencyProperty.Register("CeilingAnticollisionBandwidth", typeof(int), typeof(VariousCalibrationGrid));
        public int CeilingAnticollisionBandwidth { get { return (int)GetValue(CeilingAnticollisionBandwidthProperty); } set { SetValue(CeilingAnticollisionBandwidthProperty, value); } }
        public static readonly DependencyProperty CeilingHeightProperty = DependencyProperty.Register("CeilingHeight", typeof(int), typeof(VariousCalibrationGrid));
        public int CeilingHeight { get { return (int)GetValue(CeilingHeightProperty); } set { SetValue(CeilingHeightProperty, value); } }
        public static readonly DependencyProperty MinCeilingBandwidthProperty = DependencyProperty.Register("MinCeilingBandwidth", typeof(int), typeof(VariousCalibrationGrid));
        public int MinCeilingBandwidth { get { return (int)GetValue(MinCeilingBandwidthProperty); } set { SetValue(MinCeilingBandwidthProperty, value); } }
        public static readonly DependencyProperty CanonCrossDimensionProperty = DependencyProperty.Register("CanonCrossDimension", typeof(int), typeof(VariousCalibrationGrid));
        public int CanonCrossDimension { get { return (int)GetValue(CanonCrossDimensionProperty); } set { SetValue(CanonCrossDimensionProperty, value); } }
        public static readonly DependencyProperty CanonLongDimensionProperty = DependencyProperty.Register("CanonLongDimension", typeof(int), typeof(VariousCalibrationGrid));
        public int CanonLongDimension { get { return (int)GetValue(CanonLongDimensionProperty); } set { SetValue(CanonLongDimensionProperty, value); } }
        public static readonly DependencyProperty VerticalCrossOffsetProperty = DependencyProperty.Register("VerticalCrossOffset", typeof(int), typeof(VariousCalibrationGrid));
        public int VerticalCrossOffset { get { return (int)GetValue(VerticalCrossOffsetProperty); } set { SetValue(VerticalCrossOffsetProperty, value); } }
        public static readonly DependencyProperty VerticalLongOffsetProperty = DependencyProperty.Register("VerticalLongOffset", typeof(int), typeof(VariousCalibrationGrid));
        public int VerticalLongOffset { get { return (int)GetValue(VerticalLongOffsetProperty); } set { SetValue(VerticalLongOffsetProperty, value); } }
        public static readonly DependencyProperty MAG0ApertureProperty = DependencyProperty.Register("MAG0Aperture", typeof(int), typeof(VariousCalibrationGrid));
        public int MAG0Aperture { get { return (int)GetValue(MAG0ApertureProperty); } set { SetValue(MAG0ApertureProperty, value); } }
        public static readonly DependencyProperty MAG1ApertureProperty = DependencyProperty.Register("MAG1Aperture", typeof(int), typeof(VariousCalibrationGrid));
        public int MAG1Aperture { get { return (int)GetValue(MAG1ApertureProperty); } set { SetValue(MAG1ApertureProperty, value); } }
        public static readonly DependencyProperty MAG2ApertureProperty = DependencyProperty.Register("MAG2Aperture", typeof(int), typeof(VariousCalibrationGrid));
        public int MAG2Aperture { get { return (int)GetValue(MAG2ApertureProperty); } set { SetValue(MAG2ApertureProperty, value); } }
        public static readonly DependencyProperty MAG3ApertureProperty = DependencyProperty.Register("MAG3Aperture", typeof(int), typeof(VariousCalibrationGrid));
        public int MAG3Aperture { get { return (int)GetValue(MAG3ApertureProperty); } set { SetValue(MAG3ApertureProperty, value); } }
        /// <summary>
        /// Held in whole milliseconds, the only property converted with Units.Instance.ms rather
        /// than mm.
        /// </summary>
        public static readonly DependencyProperty TomoRampSpeedProperty = DependencyProperty.Register("TomoRampSpeed", typeof(int), typeof(VariousCalibrationGrid));
        public int TomoRampSpeed { get { return (int)GetValue(TomoRampSpeedProperty); } set { SetValue(TomoRampSpeedProperty, value); } }
        /// <summary>
        /// The three bool flags default to false, are copied unchanged in both directions and have
        /// no entry in boxes(), so hasErrors never looks at them.
        /// </summary>
        public static readonly DependencyProperty DefaultVerticalImageFlipProperty = DependencyProperty.Register("DefaultVerticalImageFlip", typeof(bool), typeof(VariousCalibrationGrid));
        public bool DefaultVerticalImageFlip { get { return (bool)GetValue(DefaultVerticalImageFlipProperty); } set { SetValue(DefaultVerticalImageFlipProperty, value); } }
        public static readonly DependencyProperty DefaultHorizontalImageFlipProperty = DependencyProperty.Register("DefaultHorizontalImageFlip", typeof(bool), typeof(VariousCalibrationGrid));
        public bool DefaultHorizontalImageFlip { get { return (bool)GetValue(DefaultHorizontalImageFlipProperty); } set { SetValue(DefaultHorizontalImageFlipProperty, value); } }
        public static readonly DependencyProperty ExpackLowStateActivationProperty = DependencyProperty.Register("ExpackLowStateActivation", typeof(bool), typeof(VariousCalibrationGrid));
        public bool ExpackLowStateActivation { get { return (bool)GetValue(ExpackLowStateActivationProperty); } set { SetValue(ExpackLowStateActivationProperty, value); } }

        public VariousCalibrationGrid()
        {
            // Creates the named boxes that boxes() returns, so it has to run before hasErrors or
            // setCalibration touch them.
            InitializeComponent();
        }

        /// <summary>
        /// The sixteen boxes of the numeric properties, the set hasErrors checks and setCalibration
        /// refreshes; a numeric box left out of this array takes part in neither.
        /// </summary>
        private TextBox[] boxes()
        {
            return new TextBox[] { StartupCassetteTypeBox, MachineTypeBox, IITypeBox, MinDistanceBetweenGroundIIBox, CeilingAnticollisionBandwidthBox, CeilingHeightBox, MinCeilingBandwidthBox, CanonCrossDimensionBox, CanonLongDimensionBox, VerticalCrossOffsetBox, VerticalLongOffsetBox, MAG0ApertureBox, MAG1ApertureBox, MAG2ApertureBox, MAG3ApertureBox, TomoRampSpeedBox };
        }

        public bool hasErrors()
        {
            // True as soon as any listed box's Text binding reports a validation error; Any stops
            // at the first one.
            return boxes().Any(b => b.GetBindingExpression(TextBox.TextProperty).HasError);
        }

        /// <summary>
        /// Builds a fresh VariousCalibration from the current property values; nothing is shared
        /// with the object last passed to setCalibration.
        /// </summary>
        public VariousCalibration getCalibration()
        {
            // Any box in error makes this throw a plain Exception with no message; callers can
            // test hasErrors beforehand to avoid it.
            if (hasErrors())
                throw new Exception();
            VariousCalibration calibration = new VariousCalibration();
            calibration.StartupCassetteType = StartupCassetteType;
            calibration.MachineType = MachineType;
            calibration.IIType = IIType;
            calibration.DefaultVerticalImageFlip = DefaultVerticalImageFlip;
            calibration.DefaultHorizontalImageFlip = DefaultHorizontalImageFlip;
            calibration.ExpackLowStateActivation = ExpackLowStateActivation;
            // Each int is wrapped with its unit, e.g. CeilingHeight 2800 becomes a UnitValue of
            // 2800 mm; no range check happens here beyond the boxes' own validation.
            calibration.MinDistanceBetweenGroundII = new UnitValue(MinDistanceBetweenGroundII, Units.Instance.mm);
            calibration.CeilingAnticollisionBandwidth = new UnitValue(CeilingAnticollisionBandwidth, Units.Instance.mm);
            calibration.CeilingHeight = new UnitValue(CeilingHeight, Units.Instance.mm);
            calibration.MinCeilingBandwidth = new UnitValue(MinCeilingBandwidth, Units.Instance.mm);
            calibration.CanonCrossDimension = new UnitValue(CanonCrossDimension, Units.Instance.mm);
            calibration.CanonLongDimension = new UnitValue(CanonLongDimension, Units.Instance.mm);
            calibration.VerticalCrossOffset = new UnitValue(VerticalCrossOffset, Units.Instance.mm);
            calibration.VerticalLongOffset = new UnitValue(VerticalLongOffset, Units.Instance.mm);
            calibration.MAG0Aperture = new UnitValue(MAG0Aperture, Units.Instance.mm);
            calibration.MAG1Aperture = new UnitValue(MAG1Aperture, Units.Instance.mm);
            calibration.MAG2Aperture = new UnitValue(MAG2Aperture, Units.Instance.mm);
            calibration.MAG3Aperture = new UnitValue(MAG3Aperture, Units.Instance.mm);
            // The ramp is tagged with ms, matching its conversion in setCalibration.
            calibration.TomoRampSpeed = new UnitValue(TomoRampSpeed, Units.Instance.ms);
            return calibration;
        }

        /// <summary>
        /// Loads a stored calibration into the form; on any failure the error is logged and
        /// rethrown, and properties already assigned keep their new values, so the form can be left
        /// partly old and partly new.
        /// </summary>
        public void setCalibration(VariousCalibration calib)
        {
            try
            {
                StartupCassetteType = calib.StartupCassetteType;
                MachineType = calib.MachineType;
                IIType = calib.IIType;
                DefaultVerticalImageFlip = calib.DefaultVerticalImageFlip;
                DefaultHorizontalImageFlip = calib.DefaultHorizontalImageFlip;
                ExpackLowStateActivation = calib.ExpackLowStateActivation;
                // ConvertToUnit yields the stored UnitValue as a number in the unit asked for, mm
                // here, which the int property then holds.
                MinDistanceBetweenGroundII = PlatinumTools.ConvertToUnit(calib.MinDistanceBetweenGroundII, Units.Instance.mm);
                CeilingAnticollisionBandwidth = PlatinumTools.ConvertToUnit(calib.CeilingAnticollisionBandwidth, Units.Instance.mm);
                CeilingHeight = PlatinumTools.ConvertToUnit(calib.CeilingHeight, Units.Instance.mm);
                MinCeilingBandwidth = PlatinumTools.ConvertToUnit(calib.MinCeilingBandwidth, Units.Instance.mm);
                CanonCrossDimension = PlatinumTools.ConvertToUnit(calib.CanonCrossDimension, Units.Instance.mm);
                CanonLongDimension = PlatinumTools.ConvertToUnit(calib.CanonLongDimension, Units.Instance.mm);
                VerticalCrossOffset = PlatinumTools.ConvertToUnit(calib.VerticalCrossOffset, Units.Instance.mm);
                VerticalLongOffset = PlatinumTools.ConvertToUnit(calib.VerticalLongOffset, Units.Instance.mm);
                MAG0Aperture = PlatinumTools.ConvertToUnit(calib.MAG0Aperture, Units.Instance.mm);
                MAG1Aperture = PlatinumTools.ConvertToUnit(calib.MAG1Aperture, Units.Instance.mm);
                MAG2Aperture = PlatinumTools.ConvertToUnit(calib.MAG2Aperture, Units.Instance.mm);
                MAG3Aperture = PlatinumTools.ConvertToUnit(calib.MAG3Aperture, Units.Instance.mm);
                TomoRampSpeed = PlatinumTools.ConvertToUnit(calib.TomoRampSpeed, Units.Instance.ms);
                // Runs only after every property is set: UpdateSource sends each box's Text back
                // through its binding, which runs that binding's validation again, so the HasError
                // read by hasErrors matches the loaded values rather than an earlier edit.
                foreach (TextBox b in boxes())
                    b.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            }
            catch (Exception e)
            {
                // The entry carries the whole exception chain text from getEntireExceptionMessage
                // and is marked as an error.
                Logs.Instance.addLogEntry("Unable to set various calibration - " + PlatinumTools.getEntireExceptionMessage(e), EventTypes.error);
                // A bare throw rethrows the same exception with its stack trace, so the caller
                // still sees the failure after it is logged.
                throw;
            }
        }
    }
}
