/*
 * Wraps a generic calibration grid for the longitudinal panel axis. It converts between the grid's
 * edited values and a LongitudinalPanelCalibration. The constructor configures the inner grid and
 * forwards its center recordings as this control's own CenterValueRecorded event. setCalibration
 * pushes a stored calibration into the grid's fields and refreshes their bindings, and
 * getCalibration reads them back only after hasErrors passes. The app's PositiveTiltingClockwise
 * setting is read on every call and decides whether acceleration, deceleration and automatic jog
 * speed take part, in both directions.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace PlatinumView
{
    public partial class LongitudinalPanelCalibrationGrid : UserControl, System.ComponentModel.INotifyPropertyChanged 
    {
        public delegate void CenterValueRecordedHandler(object sender, ObjectEventArgs<UnitValue> e);
        public event CenterValueRecordedHandler CenterValueRecorded;
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        private void onPropertyChanged(string name){
            if (PropertyChanged != null)
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// Registered without metadata, so LongEnabled is false until a calibration or a binding
        /// sets it. Bindings write through SetValue directly, so only assignments made through the
        /// LongEnabled property raise PropertyChanged.
        /// </summary>
        public static readonly DependencyProperty LongEnabledProperty = DependencyProperty.Register("LongEnabled", typeof(bool), typeof(LongitudinalPanelCalibrationGrid));

        public bool LongEnabled
        {
            get { return (bool)GetValue(LongEnabledProperty); }
            set
            {
                SetValue(LongEnabledProperty, value);
                onPropertyChanged("LongEnabled");
            }
        }

        // The main app instance
        App myApp = (App)System.Windows.Application.Current;

        public LongitudinalPanelCalibrationGrid() {
            // InitializeComponent must run first, because the named genericCalibrationGrid element
            // does not exist before it.
            InitializeComponent();
            genericCalibrationGrid.setUnitCathegory(AngleCalibrationGrid.UnitCathegory.LONGITUDINALPANEL_SCALES);
            genericCalibrationGrid.setLimitsRules(-800,800,null,-800,800);
            genericCalibrationGrid.adjustRightIncreasesTheValue = false;
            // The handler re-raises each center recording with this control as sender and passes
            // the event args on as received.
            genericCalibrationGrid.CenterValueRecorded += recordCenterPosition;
        }

        private void recordCenterPosition(object sender, ObjectEventArgs<UnitValue> e){
            if (CenterValueRecorded != null)
                CenterValueRecorded(this, e);
        }

        public void setCurrentValue(AxisPositions pos){
            genericCalibrationGrid.setCurrentValue(pos);
        }

        public LongitudinalPanelCalibration getCalibration() {
            // No calibration is built while any bound field fails validation, and callers get a
            // bare Exception with no message.
            if (hasErrors())
                throw new Exception();

            LongitudinalPanelCalibration calib = new LongitudinalPanelCalibration();
            calib.isPresent = LongEnabled;

            // When the setting is true, acceleration, deceleration and automatic jog speed are not
            // assigned here. They keep whatever a new LongitudinalPanelCalibration holds.
            if (!Convert.ToBoolean(myApp.settings.PositiveTiltingClockwise))
            {
                calib.accelerationTime = new UnitValue(genericCalibrationGrid.genericCalibrationGrid.AccelerationValue, Units.Instance._01s);
                calib.decelerationTime = new UnitValue(genericCalibrationGrid.genericCalibrationGrid.DecelerationValue, Units.Instance._01s);
                calib.maxJogSpeedAuto = new UnitValue(genericCalibrationGrid.genericCalibrationGrid.SpeedAutoValue, Units.Instance.mmPs);
            }

            calib.minPosition = new UnitValue(genericCalibrationGrid.MinValue, Units.Instance.mm);
            calib.maxPosition = new UnitValue(genericCalibrationGrid.MaxValue, Units.Instance.mm);
            calib.maxJogSpeedManual = new UnitValue(genericCalibrationGrid.genericCalibrationGrid.SpeedManualValue, Units.Instance.mmPs);
            // Copied as a raw value with no unit conversion, unlike the other fields.
            calib.maxKeyboardSpeedAuto = genericCalibrationGrid.genericCalibrationGrid.SpeedKeyboardValue;
            // The offset is whatever centerAdjust currently shows, which setCalibration resets to
            // 0.
            calib.offsetCenterValue = new UnitValue(Convert.ToDouble(genericCalibrationGrid.centerAdjust.Current), Units.Instance.mm);
            return calib;
        }


        public void setCalibration(LongitudinalPanelCalibration calib)
        {
            try
            {
                // Steps run in order and are not rolled back: if a later conversion throws, the
                // fields already assigned keep their new values.
                LongEnabled = calib.isPresent;

                if (!Convert.ToBoolean(myApp.settings.PositiveTiltingClockwise))
                {
                    // Convert.ToUInt32 rounds to the nearest integer with ties to even, so 12.5
                    // becomes 12. A negative or too-large value throws OverflowException, which
                    // the catch logs and rethrows.
                    genericCalibrationGrid.genericCalibrationGrid.AccelerationValue = Convert.ToUInt32(PlatinumTools.ConvertToUnit(calib.accelerationTime, Units.Instance._01s));
                    genericCalibrationGrid.genericCalibrationGrid.DecelerationValue = Convert.ToUInt32(PlatinumTools.ConvertToUnit(calib.decelerationTime, Units.Instance._01s));
                    genericCalibrationGrid.genericCalibrationGrid.SpeedAutoValue = Convert.ToUInt32(PlatinumTools.ConvertToUnit(calib.maxJogSpeedAuto, Units.Instance.mmPs));
                    // UpdateSource pushes each text box's current text back to its source and runs
                    // that binding's validation, so hasErrors reflects the loaded values.
                    var b = genericCalibrationGrid.genericCalibrationGrid.SpeedAuto.GetBindingExpression(TextBox.TextProperty);
                    b.UpdateSource();
                    var be = genericCalibrationGrid.genericCalibrationGrid.Acceleration.GetBindingExpression(TextBox.TextProperty);
                    be.UpdateSource();
                    var bd = genericCalibrationGrid.genericCalibrationGrid.Deceleration.GetBindingExpression(TextBox.TextProperty);
                    bd.UpdateSource();
                }

                genericCalibrationGrid.MinValue = PlatinumTools.ConvertToUnit(calib.minPosition, Units.Instance.mm);
                genericCalibrationGrid.MaxValue = PlatinumTools.ConvertToUnit(calib.maxPosition, Units.Instance.mm);
                genericCalibrationGrid.genericCalibrationGrid.SpeedManualValue = Convert.ToUInt32(PlatinumTools.ConvertToUnit(calib.maxJogSpeedManual, Units.Instance.mmPs));
                genericCalibrationGrid.genericCalibrationGrid.SpeedKeyboardValue = calib.maxKeyboardSpeedAuto;
                // Loading a calibration discards any pending center adjustment, so getCalibration
                // reports an offset of 0 until the user adjusts it again.
                genericCalibrationGrid.centerAdjust.Current = 0;

                var b1 = genericCalibrationGrid.minLabel.GetBindingExpression(TextBox.TextProperty);
                b1.UpdateSource();
                var b2 = genericCalibrationGrid.maxLabel.GetBindingExpression(TextBox.TextProperty);
                b2.UpdateSource();
                var b4 = genericCalibrationGrid.genericCalibrationGrid.SpeedManual.GetBindingExpression(TextBox.TextProperty);
                b4.UpdateSource();
                var b5 = genericCalibrationGrid.genericCalibrationGrid.SpeedKeyboard.GetBindingExpression(TextBox.TextProperty);
                b5.UpdateSource();
            }
            catch (Exception e)
            {
                Logs.Instance.addLogEntry("Unable to set long panel calibration - " + PlatinumTools.getEntireExceptionMessage(e), EventTypes.error);
                // A bare throw keeps the original stack trace for the caller.
                throw; //throw error to user
            }
        }

        public bool hasErrors() {
            return genericCalibrationGrid.hasErrors();
        }
    }
}
