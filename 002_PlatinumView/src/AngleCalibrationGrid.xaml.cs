using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace PlatinumView
{
    /// <summary>
    /// Calibration grid of a brushless axis (tube, tilting, column, and inside the longitudinal
    /// panel grid): limits, centre offset and the joystick speeds, in millimetres or degrees
    /// according to the unit category.
    /// </summary>
    public partial class AngleCalibrationGrid : UserControl, System.ComponentModel.INotifyPropertyChanged
    {
        public enum UnitCathegory { distance, angle, LONGITUDINALPANEL_SCALES }

        public delegate void CenterValueRecordedHandler(object sender, ObjectEventArgs<UnitValue> e);
        public event CenterValueRecordedHandler CenterValueRecorded;
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// When true the right button of the centre adjustment raises the offset, else it lowers it.
        /// </summary>
        public bool adjustRightIncreasesTheValue = true;

        App myApp = (App)App.Current;
        private UnitCathegory myCathegory = UnitCathegory.angle;

        void onPropertyChanged(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(name));
        }

        public static readonly DependencyProperty MaxValueProperty = DependencyProperty.Register("MaxValue", typeof(int), typeof(AngleCalibrationGrid));
        public int MaxValue
        {
            get { return (int)GetValue(MaxValueProperty); }
            set { SetValue(MaxValueProperty, value); onPropertyChanged("MaxValue"); }
        }

        public static readonly DependencyProperty MinValueProperty = DependencyProperty.Register("MinValue", typeof(int), typeof(AngleCalibrationGrid));
        public int MinValue
        {
            get { return (int)GetValue(MinValueProperty); }
            set { SetValue(MinValueProperty, value); onPropertyChanged("MinValue"); }
        }

        public static readonly DependencyProperty CurrentValueProperty = DependencyProperty.Register("CurrentValue", typeof(double), typeof(AngleCalibrationGrid));
        public double CurrentValue
        {
            get { return (double)GetValue(CurrentValueProperty); }
            set { SetValue(CurrentValueProperty, value); onPropertyChanged("CurrentValue"); }
        }

        public AngleCalibrationGrid()
        {
            InitializeComponent();
        }

        public void setUnitCathegory(UnitCathegory cathegory)
        {
            myCathegory = cathegory;
            centerAdjust.Unit = positionUnit().myID;
        }

        private Unit positionUnit()
        {
            return myCathegory == UnitCathegory.angle ? Units.Instance.degrees : Units.Instance.mm;
        }

        private Unit speedUnit()
        {
            return myCathegory == UnitCathegory.angle ? Units.Instance.degPs : Units.Instance.mmPs;
        }

        public BrushlessCalibration getCalibration()
        {
            if (hasErrors())
                throw new Exception();

            BrushlessCalibration calibration = new BrushlessCalibration();
            calibration.minPosition = new UnitValue(MinValue, positionUnit());
            calibration.maxPosition = new UnitValue(MaxValue, positionUnit());

            if (Convert.ToBoolean(myApp.settings.PositiveTiltingClockwise) == false)
            {
                calibration.accelerationTime = new UnitValue(genericCalibrationGrid.AccelerationValue, Units.Instance._01s);
                calibration.decelerationTime = new UnitValue(genericCalibrationGrid.DecelerationValue, Units.Instance._01s);
                calibration.maxJogSpeedAuto = new UnitValue(genericCalibrationGrid.SpeedAutoValue, speedUnit());
            }

            calibration.maxJogSpeedManual = new UnitValue(genericCalibrationGrid.SpeedManualValue, speedUnit());
            calibration.maxKeyboardSpeedAuto = genericCalibrationGrid.SpeedKeyboardValue;
            calibration.offsetCenterValue = new UnitValue(Convert.ToDouble(centerAdjust.Current), positionUnit());
            return calibration;
        }

        public void setCalibration(BrushlessCalibration calib)
        {
            try
            {
                MinValue = PlatinumTools.ConvertToUnit(calib.minPosition, positionUnit());
                MaxValue = PlatinumTools.ConvertToUnit(calib.maxPosition, positionUnit());

                if (Convert.ToBoolean(myApp.settings.PositiveTiltingClockwise) == false)
                {
                    genericCalibrationGrid.AccelerationValue = Convert.ToUInt32(PlatinumTools.ConvertToUnit(calib.accelerationTime, Units.Instance._01s));
                    genericCalibrationGrid.DecelerationValue = Convert.ToUInt32(PlatinumTools.ConvertToUnit(calib.decelerationTime, Units.Instance._01s));
                    genericCalibrationGrid.SpeedAutoValue = Convert.ToUInt32(PlatinumTools.ConvertToUnit(calib.maxJogSpeedAuto, speedUnit()));
                    genericCalibrationGrid.SpeedAuto.GetBindingExpression(TextBox.TextProperty).UpdateSource();
                    genericCalibrationGrid.Acceleration.GetBindingExpression(TextBox.TextProperty).UpdateSource();
                    genericCalibrationGrid.Deceleration.GetBindingExpression(TextBox.TextProperty).UpdateSource();
                }

                genericCalibrationGrid.SpeedManualValue = Convert.ToUInt32(PlatinumTools.ConvertToUnit(calib.maxJogSpeedManual, speedUnit()));
                genericCalibrationGrid.SpeedKeyboardValue = calib.maxKeyboardSpeedAuto;
                centerAdjust.Current = 0;
                minLabel.GetBindingExpression(TextBox.TextProperty).UpdateSource();
                maxLabel.GetBindingExpression(TextBox.TextProperty).UpdateSource();
                genericCalibrationGrid.SpeedManual.GetBindingExpression(TextBox.TextProperty).UpdateSource();
                genericCalibrationGrid.SpeedKeyboard.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            }
            catch (Exception e)
            {
                Logs.Instance.addLogEntry("Unable to set calibration - " + PlatinumTools.getEntireExceptionMessage(e), EventTypes.error);
                throw;
            }
        }

        /// <summary>
        /// Same rules as FlatPanelCalibrationGrid.setLimitsRules: minMin, minMax and centerMax
        /// apply to the min box, maxMin and maxMax to the max box; a null bound adds no check.
        /// </summary>
        public void setLimitsRules(int? minMin, int? minMax, int? centerMax, int? maxMin, int? maxMax)
        {
            Binding minL = BindingOperations.GetBinding(this.minLabel, TextBox.TextProperty);
            minL.ValidationRules.Clear();
            if (minMin != null)
                minL.ValidationRules.Add(new SupValidationRule(Convert.ToInt32(minMin)));
            if (minMax != null)
                minL.ValidationRules.Add(new InfValidationRule(Convert.ToInt32(minMax)));
            if (centerMax != null)
                minL.ValidationRules.Add(new InfValidationRule(Convert.ToInt32(centerMax)));

            Binding maxL = BindingOperations.GetBinding(this.maxLabel, TextBox.TextProperty);
            maxL.ValidationRules.Clear();
            if (maxMin != null)
                maxL.ValidationRules.Add(new SupValidationRule(Convert.ToInt32(maxMin)));
            if (maxMax != null)
                maxL.ValidationRules.Add(new InfValidationRule(Convert.ToInt32(maxMax)));
        }

        public bool hasErrors()
        {
            return genericCalibrationGrid.hasErrors() ||
                minLabel.GetBindingExpression(TextBox.TextProperty).HasError ||
                maxLabel.GetBindingExpression(TextBox.TextProperty).HasError;
        }

        public void setCurrentValue(AxisPositions pos)
        {
            CurrentValue = PlatinumTools.ConvertToUnit(pos, positionUnit());
        }

        private void recordCenterPosition(object sender, RoutedEventArgs e)
        {
            if (CenterValueRecorded != null)
                CenterValueRecorded(this, new ObjectEventArgs<UnitValue>(new UnitValue(Convert.ToInt32(CurrentValue), positionUnit())));
        }

        private void leftCenterOffset(object sender, RoutedEventArgs e)
        {
            this.centerAdjust.Current += adjustRightIncreasesTheValue ? -1 : 1;
        }

        private void rightCenterOffset(object sender, RoutedEventArgs e)
        {
            this.centerAdjust.Current += adjustRightIncreasesTheValue ? 1 : -1;
        }
    }
}
