/*
 * Edits a focal axis calibration in a WPF control, pairing position limits in millimetres with raw
 * ADC limits, a stop flag, and speed and timing values held in a nested generic grid.
 * setCalibration copies a FocalCalibration into those properties and then pushes each text box's
 * binding through validation. getCalibration builds a new FocalCalibration from them once
 * hasErrors reports no failing box. The PositiveTiltingClockwise setting decides whether the
 * maximum current, in amperes, is read and written. The constructor fixes the rules of the min and
 * max boxes, and two setters feed the live position as millimetres and as a raw ADC reading.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace PlatinumView
{
    /// <summary>
    /// Logique d'interaction pour FocalCalibrationGrid.xaml
    /// </summary>
    public partial class FocalCalibrationGrid : UserControl, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Application instance, read only for the PositiveTiltingClockwise setting.
        /// </summary>
        App myApp = (App)App.Current;

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged from the setters below only; a binding that writes a dependency
        /// property calls SetValue and skips them.
        /// </summary>
        void onPropertyChanged(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// Position limits are unsigned whole millimetres; setCalibration converts with
        /// Convert.ToUInt32, which throws OverflowException on a negative value.
        /// </summary>
        public static readonly DependencyProperty MaxValueProperty = DependencyProperty.Register("MaxValue", typeof(uint), typeof(FocalCalibrationGrid));
        public uint MaxValue
        {
            get { return (uint)GetValue(MaxValueProperty); }
            set
            {
                SetValue(MaxValueProperty, value);
                onPropertyChanged("MaxValue");
            }
        }

        public static readonly DependencyProperty MinValueProperty = DependencyProperty.Register("MinValue", typeof(uint), typeof(FocalCalibrationGrid));
        public uint MinValue
        {
            get { return (uint)GetValue(MinValueProperty); }
            set
            {
                SetValue(MinValueProperty, value);
                onPropertyChanged("MinValue");
            }
        }

        /// <summary>
        /// ADC limits are stored and returned as raw numbers, with no unit conversion in either
        /// direction.
        /// </summary>
        public static readonly DependencyProperty MinADCValueProperty = DependencyProperty.Register("MinADCValue", typeof(uint), typeof(FocalCalibrationGrid));
        public uint MinADCValue
        {
            get { return (uint)GetValue(MinADCValueProperty); }
            set
            {
                SetValue(MinADCValueProperty, value);
                onPropertyChanged("MinADCValue");
            }
        }

        public static readonly DependencyProperty MaxADCValueProperty = DependencyProperty.Register("MaxADCValue", typeof(uint), typeof(FocalCalibrationGrid));
        public uint MaxADCValue
        {
            get { return (uint)GetValue(MaxADCValueProperty); }
            set
            {
                SetValue(MaxADCValueProperty, value);
                onPropertyChanged("MaxADCValue");
            }
        }

        public static readonly DependencyProperty CurrentValueProperty = DependencyProperty.Register("CurrentValue", typeof(double), typeof(FocalCalibrationGrid));
        public double CurrentValue
        {
            get { return (double)GetValue(CurrentValueProperty); }
            set
            {
                SetValue(CurrentValueProperty, value);
                onPropertyChanged("CurrentValue");
            }
        }

        /// <summary>
        /// Raw ADC reading of the live position, set by setCurrentADCValue and kept as a double.
        /// </summary>
        public static readonly DependencyProperty CurrentADCValueProperty = DependencyProperty.Register("CurrentADCValue", typeof(double), typeof(FocalCalibrationGrid));
        public double CurrentADCValue
        {
            get { return (double)GetValue(CurrentADCValueProperty); }
            set
            {
                SetValue(CurrentADCValueProperty, value);
                onPropertyChanged("CurrentADCValue");
            }
        }

        /// <summary>
        /// Copied straight into stopEnabled on both load and save; hasErrors does not check it.
        /// </summary>
        public static readonly DependencyProperty FocalStopEnabledProperty = DependencyProperty.Register("FocalStopEnabled", typeof(bool), typeof(FocalCalibrationGrid));
        public bool FocalStopEnabled
        {
            get { return (bool)GetValue(FocalStopEnabledProperty); }
            set
            {
                SetValue(FocalStopEnabledProperty, value);
                onPropertyChanged("FocalStopEnabled");
            }
        }

        public FocalCalibrationGrid()
        {
            InitializeComponent();

            // Bindings exist only after InitializeComponent, so the rules are replaced here: both
            // boxes lose their XAML rules and get the same CustomValidationRule with arguments
            // 1100 and 1820.
            Binding minL = BindingOperations.GetBinding(this.minLabel, TextBox.TextProperty);

            minL.ValidationRules.Clear();
            minL.ValidationRules.Add(new CustomValidationRule(1100, 1820));


            Binding maxL = BindingOperations.GetBinding(this.maxLabel, TextBox.TextProperty);

            maxL.ValidationRules.Clear();
            maxL.ValidationRules.Add(new CustomValidationRule(1100, 1820));
        }

        public void setCurrentValue(AxisPositions pos)
        {
            CurrentValue = PlatinumTools.ConvertToUnit(pos, Units.Instance.mm);
        }

        /// <summary>
        /// Unlike setCurrentValue, no conversion to millimetres is done; axisPosition is used as
        /// is.
        /// </summary>
        public void setCurrentADCValue(AxisPositions pos)
        {
            CurrentADCValue = pos.axisPosition;
        }

        /// <summary>
        /// Throws a bare Exception when any box fails validation, so callers should test hasErrors
        /// first. Max speed and keyboard speed are copied as plain numbers while times and
        /// positions are wrapped in UnitValues, and MaxCurrent stays unset when
        /// PositiveTiltingClockwise is false.
        /// </summary>
        public FocalCalibration getCalibration()
        {
            if (hasErrors())
                throw new Exception();

            FocalCalibration calibration = new FocalCalibration();
            calibration.accelerationTime = new UnitValue(genericCalibrationGrid.AccelerationValue, Units.Instance._01s);
            calibration.minADCPosition = MinADCValue;
            calibration.maxADCPosition = MaxADCValue;
            calibration.stopEnabled = FocalStopEnabled;
            calibration.decelerationTime = new UnitValue(genericCalibrationGrid.DecelerationValue, Units.Instance._01s);
            calibration.maxPosition = new UnitValue(MaxValue, Units.Instance.mm);
            calibration.minPosition = new UnitValue(MinValue, Units.Instance.mm);
            calibration.maxSpeed = genericCalibrationGrid.MaxSpeedValue;
            calibration.maxKeyboardSpeedAuto = genericCalibrationGrid.SpeedKeyboardValue;

            if (Convert.ToBoolean(myApp.settings.PositiveTiltingClockwise) == true)
            {
                calibration.MaxCurrent = new UnitValue(genericCalibrationGrid.MaxCurrent, Units.Instance.A);
            }

            return calibration;
        }

        /// <summary>
        /// Failures are logged and rethrown; properties assigned before the failing step keep their
        /// new values, so the grid can then hold a mix of old and loaded data.
        /// </summary>
        public void setCalibration(FocalCalibration calib)
        {

            try
            {
                FocalStopEnabled = calib.stopEnabled;


                genericCalibrationGrid.AccelerationValue = Convert.ToUInt32(PlatinumTools.ConvertToUnit(calib.accelerationTime, Units.Instance._01s));
                MinADCValue = calib.minADCPosition;
                MaxADCValue = calib.maxADCPosition;

                genericCalibrationGrid.DecelerationValue = Convert.ToUInt32(PlatinumTools.ConvertToUnit(calib.decelerationTime, Units.Instance._01s));
                MaxValue = Convert.ToUInt32(PlatinumTools.ConvertToUnit(calib.maxPosition, Units.Instance.mm));
                MinValue = Convert.ToUInt32(PlatinumTools.ConvertToUnit(calib.minPosition, Units.Instance.mm));

                genericCalibrationGrid.MaxSpeedValue = calib.maxSpeed;
                genericCalibrationGrid.SpeedKeyboardValue = calib.maxKeyboardSpeedAuto;

                if (Convert.ToBoolean(myApp.settings.PositiveTiltingClockwise) == true)
                {
                    // Convert.ToUInt16 throws OverflowException for a value above 65535 or below
                    // 0, which ends the method through the catch below.
                    genericCalibrationGrid.MaxCurrent = Convert.ToUInt16(PlatinumTools.ConvertToUnit(calib.MaxCurrent, Units.Instance.A));
                    BindingExpression maxCurrentExp = genericCalibrationGrid.maxCurrentLabel.GetBindingExpression(TextBox.TextProperty);
                    maxCurrentExp.UpdateSource();
                }
                // UpdateSource runs each box's validation rules on its current text, so hasErrors
                // reflects the values just loaded; a box without a Text binding makes
                // GetBindingExpression return null and the call throws.
                BindingExpression accelerationExp = this.genericCalibrationGrid.Acceleration.GetBindingExpression(TextBox.TextProperty);
                accelerationExp.UpdateSource();

                BindingExpression decelerationExp = this.genericCalibrationGrid.Deceleration.GetBindingExpression(TextBox.TextProperty);
                decelerationExp.UpdateSource();

                BindingExpression minADCExpression = this.minADCLabel.GetBindingExpression(TextBox.TextProperty);
                minADCExpression.UpdateSource();

                BindingExpression minExpression = this.minLabel.GetBindingExpression(TextBox.TextProperty);
                minExpression.UpdateSource();

                BindingExpression maxADCExpression = this.maxADCLabel.GetBindingExpression(TextBox.TextProperty);
                maxADCExpression.UpdateSource();

                BindingExpression maxExpression = this.maxLabel.GetBindingExpression(TextBox.TextProperty);
                maxExpression.UpdateSource();

                BindingExpression maxSpeedExp = this.genericCalibrationGrid.MaxSpeed.GetBindingExpression(TextBox.TextProperty);
                maxSpeedExp.UpdateSource();

                BindingExpression speedKeyboardExp = this.genericCalibrationGrid.SpeedKeyboard.GetBindingExpression(TextBox.TextProperty);
                speedKeyboardExp.UpdateSource();
            }

            catch(Exception e)
            {
                Logs.Instance.addLogEntry("Unable to set focal calibration - " + PlatinumTools.getEntireExceptionMessage(e), EventTypes.error);
                throw;
            }
        }

        /// <summary>
        /// True if the generic grid or any of the four limit boxes has a binding validation error;
        /// FocalStopEnabled and the current values are not checked.
        /// </summary>
        public bool hasErrors()
        {
            bool res = false;

            if (genericCalibrationGrid.hasErrors() || minLabel.GetBindingExpression(TextBox.TextProperty).HasError ||
                maxLabel.GetBindingExpression(TextBox.TextProperty).HasError ||
                minADCLabel.GetBindingExpression(TextBox.TextProperty).HasError ||
                maxADCLabel.GetBindingExpression(TextBox.TextProperty).HasError)
                res = true;

            return res;
        }
    }
}
