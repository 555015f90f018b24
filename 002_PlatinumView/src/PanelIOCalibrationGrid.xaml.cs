/*
 * Edits a transversal panel calibration that pairs raw ADC readings for the minimum, center and
 * maximum positions with measured distances in millimetres. Motion limits such as ramps and speeds
 * are held by an embedded generic calibration grid. Each value is a dependency property whose CLR
 * setter also raises PropertyChanged. setCalibration copies a stored calibration into these
 * properties and the inner grid, then refreshes each text binding; getCalibration reads them back
 * only after hasErrors finds no failed validation. The live readouts are fed separately, through
 * setCurrentValue in millimetres and setCurrentADCValue in raw ADC units.
 */
using System;
using System.Windows.Controls;
using System.Windows;

namespace PlatinumView
{
    public partial class TransversalPanelCalibrationGrid : UserControl, System.ComponentModel.INotifyPropertyChanged 
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        private void onPropertyChanged(string name){
            if (PropertyChanged != null)
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// Registered without metadata, so the uint properties default to 0 and the double ones to
        /// 0.0. Bindings write through SetValue and bypass the CLR setters, so PropertyChanged
        /// fires only for assignments made in code through the properties.
        /// </summary>
        public static readonly DependencyProperty MaxValueProperty = DependencyProperty.Register("MaxValue", typeof(uint), typeof(TransversalPanelCalibrationGrid));
        public static readonly DependencyProperty MinValueProperty = DependencyProperty.Register("MinValue", typeof(uint), typeof(TransversalPanelCalibrationGrid));
        public static readonly DependencyProperty MinDistanceCorrespValueProperty = DependencyProperty.Register("MinDistanceCorrespValue", typeof(uint), typeof(TransversalPanelCalibrationGrid));
        public static readonly DependencyProperty MaxDistanceCorrespValueProperty = DependencyProperty.Register("MaxDistanceCorrespValue", typeof(uint), typeof(TransversalPanelCalibrationGrid));
        public static readonly DependencyProperty CenterValueProperty = DependencyProperty.Register("CenterValue", typeof(uint), typeof(TransversalPanelCalibrationGrid));
        public static readonly DependencyProperty CurrentValueProperty = DependencyProperty.Register("CurrentValue", typeof(double), typeof(TransversalPanelCalibrationGrid));
        public static readonly DependencyProperty CurrentADCValueProperty = DependencyProperty.Register("CurrentADCValue", typeof(double), typeof(TransversalPanelCalibrationGrid));


        public uint MaxValue
        {
            get { return (uint)GetValue(MaxValueProperty); }
            set { 
                SetValue(MaxValueProperty, value);
                onPropertyChanged("MaxValue");
            }
        }

        public uint MinValue
        {
            get { return (uint)GetValue(MinValueProperty); }
            set { 
                SetValue(MinValueProperty, value);
                onPropertyChanged("MinValue");
            }
        }

        public uint MinDistanceCorrespValue
        {
            get { return (uint)GetValue(MinDistanceCorrespValueProperty); }
            set { 
                SetValue(MinDistanceCorrespValueProperty, value);
                onPropertyChanged("MinDistanceCorrespValue");
            }
        }

        public uint MaxDistanceCorrespValue
        {
            get { return (uint)GetValue(MaxDistanceCorrespValueProperty); }
            set { 
                SetValue(MaxDistanceCorrespValueProperty, value);
                onPropertyChanged("MaxDistanceCorrespValue");
            }
        }

        public uint CenterValue
        {
            get { return (uint)GetValue(CenterValueProperty); }
            set { 
                SetValue(CenterValueProperty, value);
                onPropertyChanged("CenterValue");
            }
        }

        public double CurrentValue
        {
            get { return (double)GetValue(CurrentValueProperty); }
            set { 
                SetValue(CurrentValueProperty, value);
                onPropertyChanged("CurrentValue");
            }
        }

        public double CurrentADCValue
        {
            get { return (double)GetValue(CurrentADCValueProperty); }
            set { 
                SetValue(CurrentADCValueProperty, value);
                onPropertyChanged("CurrentADCValue");
            }
        }

        // The main app instance
        App myApp = (App)System.Windows.Application.Current;

        public TransversalPanelCalibrationGrid() {
            // InitializeComponent creates the named labels and genericCalibrationGrid that every
            // other method reads.
            InitializeComponent();
        }

        public TransversalPanelCalibration getCalibration() {
            // Any failed binding validation aborts with a bare Exception, so no partial
            // calibration is returned.
            if (hasErrors())
                throw new Exception();

            TransversalPanelCalibration calib = new TransversalPanelCalibration();
            calib.accelerationTime = new UnitValue(genericCalibrationGrid.AccelerationValue, Units.Instance._01s);
            // ADC positions are copied as raw counts. The two measured distances are wrapped as
            // millimetres and the ramp times in the _01s unit.
            calib.minADCPosition = MinValue;
            calib.maxADCPosition = MaxValue;
            calib.decelerationTime = new UnitValue(genericCalibrationGrid.DecelerationValue, Units.Instance._01s);
            calib.centerADCPosition = CenterValue;
            calib.centerMaxMeasuredPosition = new UnitValue(MaxDistanceCorrespValue, Units.Instance.mm);
            calib.centerMinMeasuredPosition = new UnitValue(MinDistanceCorrespValue, Units.Instance.mm);
            // Maximum speed and keyboard speed are copied without units.
            calib.maxSpeed = genericCalibrationGrid.MaxSpeedValue;
            calib.maxKeyboardSpeedAuto = genericCalibrationGrid.SpeedKeyboardValue;
            // MaxCurrent is filled in only when the setting is true; otherwise it keeps whatever a
            // new TransversalPanelCalibration holds. This is the reverse of the longitudinal grid,
            // where the true case leaves out the ramp fields.
            if (Convert.ToBoolean(myApp.settings.PositiveTiltingClockwise))
            {
                calib.MaxCurrent = new UnitValue(genericCalibrationGrid.MaxCurrent, Units.Instance.A);
            }
            return calib;
        }


        public void setCalibration(TransversalPanelCalibration calib) {
            try {
                // Assignments are not rolled back: if a conversion throws partway, earlier
                // properties keep their new values and the catch logs and rethrows.
                CenterValue = calib.centerADCPosition;
                genericCalibrationGrid.AccelerationValue = Convert.ToUInt32(PlatinumTools.ConvertToUnit(calib.accelerationTime, Units.Instance._01s));
                MinValue = calib.minADCPosition;
                MaxValue = calib.maxADCPosition;
                genericCalibrationGrid.DecelerationValue = Convert.ToUInt32(PlatinumTools.ConvertToUnit(calib.decelerationTime, Units.Instance._01s));
                // Convert.ToUInt32 rounds to the nearest integer with ties to even, so a measured
                // 10.5 mm is stored as 10 and 11.5 mm as 12. A negative distance throws
                // OverflowException.
                MaxDistanceCorrespValue = Convert.ToUInt32(PlatinumTools.ConvertToUnit(calib.centerMaxMeasuredPosition, Units.Instance.mm));
                MinDistanceCorrespValue = Convert.ToUInt32(PlatinumTools.ConvertToUnit(calib.centerMinMeasuredPosition, Units.Instance.mm));
                genericCalibrationGrid.MaxSpeedValue = calib.maxSpeed;
                genericCalibrationGrid.SpeedKeyboardValue = calib.maxKeyboardSpeedAuto;
                if (Convert.ToBoolean(myApp.settings.PositiveTiltingClockwise))
                {
                    // Convert.ToUInt16 accepts only 0 to 65535 after rounding; anything outside
                    // that range throws OverflowException.
                    genericCalibrationGrid.MaxCurrent = Convert.ToUInt16(PlatinumTools.ConvertToUnit(calib.MaxCurrent, Units.Instance.A));
                    // Refreshed only in the same branch as the assignment, so with the setting
                    // false the max current field keeps its previous text.
                    var bmcl = genericCalibrationGrid.maxCurrentLabel.GetBindingExpression(TextBox.TextProperty);
                    bmcl.UpdateSource();
                }

                // UpdateSource pushes each text box's current text back to its bound source and
                // runs its validation. hasErrors then reflects the freshly loaded values rather
                // than earlier edit state.
                var b1 = genericCalibrationGrid.Acceleration.GetBindingExpression(TextBox.TextProperty);
                b1.UpdateSource();
                var b2 = genericCalibrationGrid.Deceleration.GetBindingExpression(TextBox.TextProperty);
                b2.UpdateSource();
                var b3 = minLabel.GetBindingExpression(TextBox.TextProperty);
                b3.UpdateSource();
                var b4 = centerLabel.GetBindingExpression(TextBox.TextProperty);
                b4.UpdateSource();
                var b5 = maxLabel.GetBindingExpression(TextBox.TextProperty);
                b5.UpdateSource();
                var b6 = genericCalibrationGrid.MaxSpeed.GetBindingExpression(TextBox.TextProperty);
                b6.UpdateSource();
                var b7 = genericCalibrationGrid.SpeedKeyboard.GetBindingExpression(TextBox.TextProperty);
                b7.UpdateSource();
                var b8 = minDistanceCorrespLabel.GetBindingExpression(TextBox.TextProperty);
                b8.UpdateSource();
                var b9 = maxDistanceCorrespLabel.GetBindingExpression(TextBox.TextProperty);
                b9.UpdateSource();
            }
            catch (Exception e)
            {
                Logs.Instance.addLogEntry("Unable to set transversal panel calibration - " + PlatinumTools.getEntireExceptionMessage(e), EventTypes.error);
                throw; //throw error to user
            }
        }

        public void setCurrentValue(AxisPositions pos){
            // The AxisPositions value goes through an explicit cast to UnitValue and is then
            // expressed in millimetres for the CurrentValue readout.
            this.CurrentValue = PlatinumTools.ConvertToUnit((UnitValue)pos, Units.Instance.mm);
        }

        public void setCurrentADCValue(AxisPositions pos){
            // The raw axisPosition is shown unchanged, with no unit conversion.
            this.CurrentADCValue = pos.axisPosition;
        }

        public bool hasErrors() {
            bool result = false;

            // The || chain stops at the first failing check. It tests the inner grid before the
            // five panel-specific text fields.
            if (genericCalibrationGrid.hasErrors() || 
                minLabel.GetBindingExpression(TextBox.TextProperty).HasError ||
                maxLabel.GetBindingExpression(TextBox.TextProperty).HasError ||
                centerLabel.GetBindingExpression(TextBox.TextProperty).HasError ||
                minDistanceCorrespLabel.GetBindingExpression(TextBox.TextProperty).HasError ||
                maxDistanceCorrespLabel.GetBindingExpression(TextBox.TextProperty).HasError)
            {
                result = true;
            }
            return result;
        }
    }
}
