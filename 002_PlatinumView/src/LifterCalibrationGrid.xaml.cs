/*
 * Edits a brushless lifter calibration. The minimum, maximum, default and minimum-ground-distance
 * heights in millimetres, plus an auto-calibration flag, are held as dependency properties on this
 * control; motion values live in the nested genericCalibrationGrid and a centre offset lives in
 * centerAdjust. setCalibration spreads an incoming BrushlessLifterCalibration over these fields,
 * and getCalibration builds a new one from them once hasErrors passes. Both skip acceleration,
 * deceleration and automatic jog speed when the PositiveTiltingClockwise setting is true.
 * setCurrentValue supplies the live axis position, which recordCenterPosition copies into
 * ReferenceValue and reports through CenterValueRecorded.
 */
namespace PlatinumView
{
	using System;
	using System.ComponentModel;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Data;

	/// <summary>
	/// Interaction logic for LifterCalibrationGrid.xaml
	/// </summary>
	public partial class LifterCalibrationGrid : UserControl, INotifyPropertyChanged
	{
		/// <summary>
		/// Raised by recordCenterPosition; the argument carries the recorded reference as a
		/// millimetre UnitValue.
		/// </summary>
		public delegate void CenterValueRecordedHandler(object sender, ObjectEventArgs<UnitValue> e);
		public event CenterValueRecordedHandler CenterValueRecorded;

		new public event PropertyChangedEventHandler PropertyChanged;
		private void onPropertyChanged(string name)
		{
			if (PropertyChanged != null) this.PropertyChanged(this, new PropertyChangedEventArgs(name));
		}

		public static readonly DependencyProperty MaxValueProperty = DependencyProperty.Register("MaxValue", typeof(uint), typeof(LifterCalibrationGrid));
		public uint MaxValue
		{
			get { return (uint)GetValue(MaxValueProperty); }
			set { SetValue(MaxValueProperty, value); onPropertyChanged("MaxValue"); }
		}

		public static readonly DependencyProperty MinValueProperty = DependencyProperty.Register("MinValue", typeof(uint), typeof(LifterCalibrationGrid));
		public uint MinValue
		{
			get { return (uint)GetValue(MinValueProperty); }
			set { SetValue(MinValueProperty, value); onPropertyChanged("MinValue"); }
		}

		public static readonly DependencyProperty ReferenceValueProperty = DependencyProperty.Register("ReferenceValue", typeof(int), typeof(LifterCalibrationGrid));
		public int ReferenceValue
		{
			get { return (int)GetValue(ReferenceValueProperty); }
			set { SetValue(ReferenceValueProperty, value); onPropertyChanged("ReferenceValue"); }
		}

		public static readonly DependencyProperty DefaultHeightProperty = DependencyProperty.Register("DefaultHeight", typeof(uint), typeof(LifterCalibrationGrid));
		public uint DefaultHeight
		{
			get { return (uint)GetValue(DefaultHeightProperty); }
			set { SetValue(DefaultHeightProperty, value); onPropertyChanged("DefaultHeight"); }
		}
		 
		public static readonly DependencyProperty HMinValueProperty = DependencyProperty.Register("HMinValue", typeof(uint), typeof(LifterCalibrationGrid));
		public uint HMinValue
		{
			get { return (uint)GetValue(HMinValueProperty); }
			set { SetValue(HMinValueProperty, value); onPropertyChanged("HMinValue"); }
		}

		public static readonly DependencyProperty CurrentValueProperty = DependencyProperty.Register("CurrentValue", typeof(double), typeof(LifterCalibrationGrid));
		public double CurrentValue
		{
			get { return (double)GetValue(CurrentValueProperty); }
			set { SetValue(CurrentValueProperty, value); onPropertyChanged("CurrentValue"); }
		}

		public static readonly DependencyProperty LifterAutoCalibrationProperty = DependencyProperty.Register("LifterAutoCalibration", typeof(System.Boolean), typeof(LifterCalibrationGrid));
		public System.Boolean LifterAutoCalibration
		{
            get { return (bool)GetValue(LifterAutoCalibrationProperty); }
            set { SetValue(LifterAutoCalibrationProperty, value); onPropertyChanged("LifterAutoCalibration"); }
		}

        private App myApp = ((App)(System.Windows.Application.Current));


		public LifterCalibrationGrid()
		{
			InitializeComponent();

            // Replaces the XAML validation on the minimum-ground-distance box with a
            // SupValidationRule built from 80, regardless of settings.
            Binding b = BindingOperations.GetBinding(hminLabel, TextBox.TextProperty);
            b.ValidationRules.Clear();
            b.ValidationRules.Add(new SupValidationRule(Convert.ToInt32(80)));
		}

		/// <summary>
		/// Throws a plain Exception with no message whenever any field fails validation, so callers
		/// need to check hasErrors first or catch the exception. Integer fields become millimetre
		/// UnitValues; for example, a MinValue of 120 gives UnitValue(120.0, mm).
		/// </summary>
		public BrushlessLifterCalibration getCalibration()
		{
            if (hasErrors())
            {
                throw new Exception();
            }
			BrushlessLifterCalibration calib = new BrushlessLifterCalibration();
			calib.minPosition = new UnitValue((double)MinValue, Units.Instance.mm);
			calib.maxPosition = new UnitValue((double)MaxValue, Units.Instance.mm);
			calib.defaultHeight = new UnitValue((double)DefaultHeight, Units.Instance.mm);
			calib.MinDistanceToGround = new UnitValue((double)HMinValue, Units.Instance.mm);
			// setCalibration never reads offsetCenterValue back and instead resets centerAdjust to
			// 0, so the value written here is only the nudge made since the last setCalibration.
			calib.offsetCenterValue = new UnitValue(Convert.ToDouble(centerAdjust.Current), Units.Instance.mm);
            // When the setting is true, these three members of the new calibration are not
            // assigned here.
            if (!Convert.ToBoolean(myApp.settings.PositiveTiltingClockwise))
            {
                calib.accelerationTime = new UnitValue((double)genericCalibrationGrid.AccelerationValue, Units.Instance._01s);
                calib.decelerationTime = new UnitValue((double)genericCalibrationGrid.DecelerationValue, Units.Instance._01s);
                calib.maxJogSpeedAuto = new UnitValue((double)genericCalibrationGrid.SpeedAutoValue, Units.Instance.mmPs);
            }
			calib.maxJogSpeedManual = new UnitValue((double)genericCalibrationGrid.SpeedManualValue, Units.Instance.mmPs);
			// Keyboard speed is copied as a raw number, without a UnitValue or unit conversion.
			calib.maxKeyboardSpeedAuto = genericCalibrationGrid.SpeedKeyboardValue;
            calib.LifterAutoCalibration = LifterAutoCalibration;
			return calib;
		}

		/// <summary>
		/// Each UnitValue is converted to mm, 0.1 s or mm/s and then to uint; Convert.ToUInt32
		/// throws for negative or too-large results, so, for example, a minPosition of -5 mm fails
		/// at the first line.
		/// </summary>
		public void setCalibration(BrushlessLifterCalibration calib)
		{
            try
            {
                MinValue = Convert.ToUInt32(PlatinumTools.ConvertToUnit(calib.minPosition, Units.Instance.mm));
                MaxValue = Convert.ToUInt32(PlatinumTools.ConvertToUnit(calib.maxPosition, Units.Instance.mm));
                DefaultHeight = Convert.ToUInt32(PlatinumTools.ConvertToUnit(calib.defaultHeight, Units.Instance.mm));
                HMinValue = Convert.ToUInt32(PlatinumTools.ConvertToUnit(calib.MinDistanceToGround, Units.Instance.mm));
                
                LifterAutoCalibration = calib.LifterAutoCalibration;
                if (!Convert.ToBoolean(myApp.settings.PositiveTiltingClockwise))
                {
                    genericCalibrationGrid.AccelerationValue = Convert.ToUInt32(PlatinumTools.ConvertToUnit(calib.accelerationTime, Units.Instance._01s));
                    genericCalibrationGrid.DecelerationValue = Convert.ToUInt32(PlatinumTools.ConvertToUnit(calib.decelerationTime, Units.Instance._01s));
                    genericCalibrationGrid.SpeedAutoValue = Convert.ToUInt32(PlatinumTools.ConvertToUnit(calib.maxJogSpeedAuto, Units.Instance.mmPs));
                }
                genericCalibrationGrid.SpeedManualValue = Convert.ToUInt32(PlatinumTools.ConvertToUnit(calib.maxJogSpeedManual, Units.Instance.mmPs));
                genericCalibrationGrid.SpeedKeyboardValue = calib.maxKeyboardSpeedAuto;

                // Clears any manual centre nudge so that the offset for the loaded calibration
                // starts at zero.
                centerAdjust.Current = 0;
            }
            catch (Exception e)
            {
                // Logs the full exception message and rethrows; fields assigned before the failing
                // conversion keep their new values.
                Logs.Instance.addLogEntry("Unable to set lifter calibration - " + PlatinumTools.getEntireExceptionMessage(e), 1);
                
				throw;
            }
			
		}

		/// <summary>
		/// Combines the nested grid's own check with the four height boxes; the centre offset and
		/// the auto-calibration flag are not validated.
		/// </summary>
		public bool hasErrors()
		{
			bool foundErr = false;
			if ((genericCalibrationGrid).hasErrors()
			   || maxLabel.GetBindingExpression(TextBox.TextProperty).HasError
			   || minLabel.GetBindingExpression(TextBox.TextProperty).HasError
			   || hminLabel.GetBindingExpression(TextBox.TextProperty).HasError
			   || defaultHeightWhenHorizontalLabel.GetBindingExpression(TextBox.TextProperty).HasError)
			{
				foundErr = true;
			}
			
			return foundErr;
		}

		private void recordCenterPosition(object sender, RoutedEventArgs e)
		{
            // Convert.ToInt32 rounds the double position to the nearest integer and sends halves
            // to the even neighbour, so 12.5 mm records 12 and 13.5 mm records 14.
            ReferenceValue = Convert.ToInt32(CurrentValue);
			if (CenterValueRecorded != null) CenterValueRecorded(this, new ObjectEventArgs<UnitValue>(new UnitValue(ReferenceValue, Units.Instance.mm)));
		}

		public void setCurrentValue(AxisPositions pos)
		{
			// Only updates the displayed live position; nothing is recorded until
			// recordCenterPosition runs.
			CurrentValue = PlatinumTools.ConvertToUnit(pos, Units.Instance.mm);
		}

		private void downCenterOffset(object sender, RoutedEventArgs e)
		{
			// The down handler increments the offset and the up handler decrements it, so the sign
			// of centerAdjust.Current is the opposite of the direction in the handler name.
			centerAdjust.Current++;
		}

		private void upCenterOffset(object sender, RoutedEventArgs e)
		{
			centerAdjust.Current--;
		}
		}
}
