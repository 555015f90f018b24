/*
 * Provides a WPF user control for editing collimator calibration: auto and manual speeds, cross
 * and long offsets, and the iris and filter flags. Each value is held in a dependency property
 * whose CLR setter also raises PropertyChanged. The constructor replaces the validation rules on
 * the four text box bindings with range checks. setCalibration converts an incoming calibration
 * into cm and mm/s, assigns the properties, then calls UpdateSource on each text box binding.
 * getCalibration builds a new calibration from the current values unless any of those bindings
 * holds an error.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.ComponentModel;

namespace PlatinumView
{
    /// <summary>
    /// Interaction logic for CollimatorCalibrationGrid.xaml
    /// </summary>
    public partial class CollimatorCalibrationGrid : UserControl
    {
        /// <summary>
        /// Registered with no metadata, so until a value is set the getter returns 0.
        /// </summary>
        public static readonly DependencyProperty SpeedAutoValueProperty = DependencyProperty.Register("SpeedAutoValue", typeof(UInt16), typeof(CollimatorCalibrationGrid));

        public ushort SpeedAutoValue
        {
            set
            {
                SetValue(SpeedAutoValueProperty, value);
                // WPF bindings and SetValue calls do not go through this CLR setter, so
                // PropertyChanged fires only when code assigns the property directly, as
                // setCalibration does.
                onPropertyChanged("SpeedAutoValue");
            }
            get
            {
                // The property was registered as UInt16, the same type as ushort, so this unboxing
                // cast succeeds.
                return (ushort)GetValue(SpeedAutoValueProperty);
            }
        }

        public static readonly DependencyProperty SpeedManualValueProperty = DependencyProperty.Register("SpeedManualValue", typeof(UInt16), typeof(CollimatorCalibrationGrid));

        public ushort SpeedManualValue
        {
            set
            {
                SetValue(SpeedManualValueProperty, value);
                onPropertyChanged("SpeedManualValue");
            }
            get
            {
                return (ushort)GetValue(SpeedManualValueProperty);
            }
        }

        /// <summary>
        /// The offsets are signed shorts, while both speeds are unsigned.
        /// </summary>
        public static readonly DependencyProperty CrossOffsetValueProperty = DependencyProperty.Register("CrossOffsetValue", typeof(short), typeof(CollimatorCalibrationGrid));

        public short CrossOffsetValue
        {
            set
            {
                SetValue(CrossOffsetValueProperty, value);
                onPropertyChanged("CrossOffsetValue");
            }
            get
            {
                return (short)GetValue(CrossOffsetValueProperty);
            }
        }

        public static readonly DependencyProperty LongOffsetValueProperty = DependencyProperty.Register("LongOffsetValue", typeof(short), typeof(CollimatorCalibrationGrid));

        public short LongOffsetValue
        {
            set
            {
                SetValue(LongOffsetValueProperty, value);
                onPropertyChanged("LongOffsetValue");
            }
            get
            {
                return (short)GetValue(LongOffsetValueProperty);
            }
        }

        public static readonly DependencyProperty IrisEnabledProperty = DependencyProperty.Register("IrisEnabled", typeof(bool), typeof(CollimatorCalibrationGrid));

        public bool IrisEnabled
        {
            set
            {
                SetValue(IrisEnabledProperty, value);
                onPropertyChanged("IrisEnabled");
            }
            get
            {
                return (bool)GetValue(IrisEnabledProperty);
            }
        }

        public static readonly DependencyProperty FiltersEnabledProperty = DependencyProperty.Register("FiltersEnabled", typeof(bool), typeof(CollimatorCalibrationGrid));

        public bool FiltersEnabled
        {
            set
            {
                SetValue(FiltersEnabledProperty, value);
                onPropertyChanged("FiltersEnabled");
            }
            get
            {
                return (bool)GetValue(FiltersEnabledProperty);
            }
        }

        #region INotifyPropertyChanged Members

        /// <summary>
        /// Raised by every property setter above, using the property's own name.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        void onPropertyChanged(string name)
        {
            // Copying the delegate to a local first means a handler removed between the null check
            // and the call cannot cause a null invocation.
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        #endregion

        public CollimatorCalibrationGrid()
        {
            InitializeComponent();

            // Runs after InitializeComponent so the binding declared in XAML exists; clearing
            // first discards any rules the XAML added, leaving only this range check (here -250 to
            // 250).
            Binding crossOffsetBinding = BindingOperations.GetBinding(CrossOffset, TextBox.TextProperty);
            crossOffsetBinding.ValidationRules.Clear();
            crossOffsetBinding.ValidationRules.Add(new CustomValidationRule((int)-250, (int)250));

            Binding rightOffsetBinding = BindingOperations.GetBinding(LongOffset, TextBox.TextProperty);
            rightOffsetBinding.ValidationRules.Clear();
            rightOffsetBinding.ValidationRules.Add(new CustomValidationRule((int)-250, (int)250));
             
            Binding speednBinding = BindingOperations.GetBinding(SpeedManual, TextBox.TextProperty);
            speednBinding.ValidationRules.Clear();
            // Both speed fields share the same 500 to 7000 bounds, so typing 8000 leaves the
            // binding in error.
            speednBinding.ValidationRules.Add(new CustomValidationRule(500, 7000));

            Binding speedaBinding = BindingOperations.GetBinding(SpeedAuto, TextBox.TextProperty);
            speedaBinding.ValidationRules.Clear();
            speedaBinding.ValidationRules.Add(new CustomValidationRule(500, 7000));
        }

        /// <summary>
        /// Checks only the four validated text boxes; the iris and filter flags cannot make this
        /// return true.
        /// </summary>
        public bool hasErrors()
        {
            bool ret = false;

            if (CrossOffset.GetBindingExpression(TextBox.TextProperty).HasError ||
                LongOffset.GetBindingExpression(TextBox.TextProperty).HasError ||
                SpeedAuto.GetBindingExpression(TextBox.TextProperty).HasError ||
                SpeedManual.GetBindingExpression(TextBox.TextProperty).HasError)
            {
                ret = true;
            }

            return ret;
        }

        public CollimatorCalibration getCalibration()
        {
            if (hasErrors())
            {
                // The exception carries no message, so callers that want to avoid it should test
                // hasErrors first.
                throw new Exception();
            }

            // Speeds are wrapped in mm/s and offsets in cm, matching the units setCalibration
            // converts into.
            CollimatorCalibration collimatorCalibration = new CollimatorCalibration
            {
                AutoSpeed = new UnitValue(SpeedAutoValue,Units.Instance.mmPs),
                ManualSpeed = new UnitValue(SpeedManualValue,Units.Instance.mmPs),
                CrossOffset = new UnitValue(CrossOffsetValue,Units.Instance.cm),
                LongOffset = new UnitValue(LongOffsetValue,Units.Instance.cm),
                FiltersEnabled = FiltersEnabled,
                IrisEnabled = IrisEnabled
            };

            return collimatorCalibration;
        }

        public void setCalibration(CollimatorCalibration calib)
        {
            try
            {
                // Convert.ToInt16 throws OverflowException when the converted value is outside the
                // short range, for example 40000 cm; properties assigned before the failure keep
                // their new values.
                CrossOffsetValue = Convert.ToInt16(PlatinumTools.ConvertToUnit(calib.CrossOffset, Units.Instance.cm));
                LongOffsetValue = Convert.ToInt16(PlatinumTools.ConvertToUnit(calib.LongOffset, Units.Instance.cm));
                FiltersEnabled = calib.FiltersEnabled;
                IrisEnabled = calib.IrisEnabled;
                // Convert.ToUInt16 also throws for negative speeds, so a stored speed of -5 mm/s
                // ends up in the catch block.
                SpeedAutoValue = Convert.ToUInt16(PlatinumTools.ConvertToUnit(calib.AutoSpeed, Units.Instance.mmPs));
                SpeedManualValue = Convert.ToUInt16(PlatinumTools.ConvertToUnit(calib.ManualSpeed, Units.Instance.mmPs));

                // UpdateSource re-runs the binding's validation rules, so HasError reflects the
                // loaded values; for example, an AutoSpeed of 8000 mm/s is flagged because it
                // exceeds 7000.
                BindingExpression be = SpeedAuto.GetBindingExpression(TextBox.TextProperty);
                be.UpdateSource();

                be = SpeedManual.GetBindingExpression(TextBox.TextProperty);
                be.UpdateSource();

                be = LongOffset.GetBindingExpression(TextBox.TextProperty);
                be.UpdateSource();

                be = CrossOffset.GetBindingExpression(TextBox.TextProperty);
                be.UpdateSource();
            }
            catch (Exception ex)
            {
                // Logs the full exception chain, then the bare throw rethrows the original
                // exception with its stack trace intact.
                Logs.Instance.addLogEntry("Unable to set collimator calibration - " + PlatinumTools.getEntireExceptionMessage(ex), EventTypes.error);
                throw;
            }
        }

        #region events

        public delegate void RecordCollimatorOffsetsSpeedsHandler(object sender, EventArgs e);
        /// <summary>
        /// Starting with an empty delegate lets the handlers below invoke the event without a null
        /// check.
        /// </summary>
        public event RecordCollimatorOffsetsSpeedsHandler RecordCollimatorOffsetsSpeeds = delegate { };

        private void recordOffsetsSpeedsButton_Click(object sender, RoutedEventArgs e)
        {
            // Carries no calibration data; subscribers read the values from the control itself,
            // for example through getCalibration.
            RecordCollimatorOffsetsSpeeds(this, new EventArgs());
        }

        public delegate void RecordCollimatorOptionsHandler(object sender, EventArgs e);
        public event RecordCollimatorOptionsHandler RecordCollimatorOptions = delegate { };

        private void recordOptionsButton_Click(object sender, RoutedEventArgs e)
        {
            // Raised in the same way as the offsets-and-speeds event, but for the options button,
            // again with empty EventArgs.
            RecordCollimatorOptions(this, new EventArgs());
        }

        #endregion
    }
}
