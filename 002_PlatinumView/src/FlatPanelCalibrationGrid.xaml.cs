using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace PlatinumView
{
    /// <summary>
    /// Logique d'interaction pour FlatPanelCalibrationGrid.xaml
    /// </summary>
    public partial class FlatPanelCalibrationGrid : UserControl, System.ComponentModel.INotifyPropertyChanged
    {

        /// <summary>
        /// The tilt setting is read through this on every call rather than being cached in the
        /// control.
        /// </summary>
        App myApp = (App)App.Current;

        public event CenterValueRecordedHandler CenterValueRecorded;
        

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        void onPropertyChanged(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// WPF bindings write the dependency property directly and skip this CLR setter.
        /// PropertyChanged is therefore raised only when code assigns MaxValue, MinValue or
        /// CurrentValue.
        /// </summary>
        public static readonly DependencyProperty MaxValueProperty = DependencyProperty.Register("MaxValue", typeof(int), typeof(FlatPanelCalibrationGrid));
        public int MaxValue
        {
            get { return (int)GetValue(MaxValueProperty); }
            set{
                SetValue(MaxValueProperty, value);
                onPropertyChanged("MaxValue");}
        }

        public static readonly DependencyProperty MinValueProperty = DependencyProperty.Register("MinValue", typeof(int), typeof(FlatPanelCalibrationGrid));
        public int MinValue
        {
            get { return (int)GetValue(MinValueProperty); }
            set{
                SetValue(MinValueProperty, value);
                onPropertyChanged("MinValue");}
        }

        public static readonly DependencyProperty CurrentValueProperty = DependencyProperty.Register("CurrentValue", typeof(double), typeof(FlatPanelCalibrationGrid));
        public double CurrentValue
        {
            get { return (double)GetValue(CurrentValueProperty); }
            set{
                SetValue(CurrentValueProperty, value);
                onPropertyChanged("CurrentValue");
            }
        }

        public FlatPanelCalibrationGrid()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Throws a bare Exception when any field fails validation, so call hasErrors first to show
        /// the problem instead. Acceleration, deceleration and auto speed are filled only when
        /// PositiveTiltingClockwise is false. Otherwise they keep whatever a new
        /// BrushlessCalibration holds.
        /// </summary>
        public BrushlessCalibration getCalibration()
        {
            if (hasErrors())
                throw new Exception();

            BrushlessCalibration calibration = new BrushlessCalibration();
            calibration.minPosition = new UnitValue(MinValue, Units.Instance.mm);
            calibration.maxPosition = new UnitValue(MaxValue, Units.Instance.mm);

            if(Convert.ToBoolean(myApp.settings.PositiveTiltingClockwise) == false)
            {
                calibration.accelerationTime = new UnitValue(genericCalibrationGrid.AccelerationValue, Units.Instance._01s);
                calibration.decelerationTime = new UnitValue(genericCalibrationGrid.DecelerationValue, Units.Instance._01s);
                calibration.maxJogSpeedAuto = new UnitValue(genericCalibrationGrid.SpeedAutoValue, Units.Instance.mmPs);
            }

            calibration.maxJogSpeedManual = new UnitValue(genericCalibrationGrid.SpeedManualValue, Units.Instance.mmPs);
            // The offset comes from the left/right buttons and is reset to 0 by setCalibration.
            // Just after a load it stays 0 until a button is clicked.
            calibration.offsetCenterValue = new UnitValue(Convert.ToDouble(centerAdjust.Current), Units.Instance.mm);
            return calibration;
        }

        /// <summary>
        /// Every value is assigned first. Each bound text box is then pushed back to its source, so
        /// the validation rules run on the loaded values and hasErrors reflects them. A failure is
        /// logged and rethrown, and values assigned before it stay in place.
        /// </summary>
        public void setCalibration(BrushlessCalibration calib)
        {

            try
            {
                MinValue = PlatinumTools.ConvertToUnit(calib.minPosition, Units.Instance.mm);
                MaxValue = PlatinumTools.ConvertToUnit(calib.maxPosition, Units.Instance.mm);

                if(Convert.ToBoolean(myApp.settings.PositiveTiltingClockwise) == false)
                {
                    genericCalibrationGrid.AccelerationValue = Convert.ToUInt32(PlatinumTools.ConvertToUnit(calib.accelerationTime, Units.Instance._01s));
                    genericCalibrationGrid.DecelerationValue = Convert.ToUInt32(PlatinumTools.ConvertToUnit(calib.decelerationTime, Units.Instance._01s));
                    genericCalibrationGrid.SpeedAutoValue = Convert.ToUInt32(PlatinumTools.ConvertToUnit(calib.maxJogSpeedAuto, Units.Instance.mmPs));
                    // Only the boxes filled in this branch are revalidated. When the setting is
                    // true, these boxes keep their earlier validation state.
                    BindingExpression expression4 = this.genericCalibrationGrid.SpeedAuto.GetBindingExpression(TextBox.TextProperty);
                    expression4.UpdateSource();
                    BindingExpression expression5 = this.genericCalibrationGrid.Acceleration.GetBindingExpression(TextBox.TextProperty);
                    expression5.UpdateSource();
                    BindingExpression expression6 = this.genericCalibrationGrid.Deceleration.GetBindingExpression(TextBox.TextProperty);
                    expression6.UpdateSource();
                }
                
                genericCalibrationGrid.SpeedManualValue = Convert.ToUInt32(PlatinumTools.ConvertToUnit(calib.maxJogSpeedManual, Units.Instance.mmPs));
                this.centerAdjust.Current = 0;
                BindingExpression expression = this.minLabel.GetBindingExpression(TextBox.TextProperty);
                expression.UpdateSource();
                BindingExpression expression1 = this.maxLabel.GetBindingExpression(TextBox.TextProperty);
                expression1.UpdateSource();
                BindingExpression expression2 = this.genericCalibrationGrid.SpeedManual.GetBindingExpression(TextBox.TextProperty);
                expression2.UpdateSource();
            }
            catch(Exception e)
            {
                Logs.Instance.addLogEntry("Unable to set calibration - " + PlatinumTools.getEntireExceptionMessage(e), EventTypes.error);
                throw;
            }
        }


        /// <summary>
        /// Replaces, rather than adds to, the rules on both limit boxes. A null bound adds no check
        /// on that side. minMin, minMax and centerMax all apply to the min box; maxMin and maxMax
        /// apply to the max box. New rules run only at the next validation, so call this before
        /// setCalibration if loaded values are to be checked against them.
        /// </summary>
        public void setLimitsRules(int? minMin, int? minMax, int? centerMax, int? maxMin, int? maxMax)
        {
            Binding minL = BindingOperations.GetBinding(this.minLabel, TextBox.TextProperty);

            minL.ValidationRules.Clear();

            if(minMin!=null)
                minL.ValidationRules.Add(new SupValidationRule(Convert.ToInt32(minMin)));
            
            if(minMax!=null)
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

        /// <summary>
        /// Reports only the state left by the last validation. Throws NullReferenceException if
        /// either limit box has no binding.
        /// </summary>
        public bool hasErrors()
        {
            bool res = false;

            if (genericCalibrationGrid.hasErrors() || 
                minLabel.GetBindingExpression(TextBox.TextProperty).HasError || 
                maxLabel.GetBindingExpression(TextBox.TextProperty).HasError)
                res = true;

            return res;
        }

        public delegate void CenterValueRecordedHandler(object sender, ObjectEventArgs<UnitValue> e);

        /// <summary>
        /// Convert.ToInt32 rounds half to even, so the recorded centre is in whole millimetres:
        /// 12.5 gives 12 and 13.5 gives 14.
        /// </summary>
        private void recordCenterPosition(object sender, RoutedEventArgs e)
        {
            if (CenterValueRecorded != null)
                CenterValueRecorded(this, new ObjectEventArgs<UnitValue>(new UnitValue(Convert.ToInt32(CurrentValue), Units.Instance.mm)));
        }

        public void setCurrentValue(AxisPositions pos)
        {
            CurrentValue = PlatinumTools.ConvertToUnit(pos, Units.Instance.mm);
        }

        /// <summary>
        /// Left raises and right lowers the offset by 1 per click, which getCalibration reads as
        /// millimetres.
        /// </summary>
        private void leftCenterOffset(object sender, RoutedEventArgs e)
        {
            this.centerAdjust.Current += 1;
        }

        private void rightCenterOffset(object sender, RoutedEventArgs e)
        {
            this.centerAdjust.Current -= 1;
        }

    }
}
