/*
 * Holds the compression calibration values as dependency properties, and each property setter also
 * raises PropertyChanged. getCalibration packs these properties into a CompressionCalibration,
 * wrapping time and force values in UnitValue with their units. setCalibration does the reverse,
 * then pushes every TextBox binding back to its source so the validation state matches the loaded
 * values. The app-wide PositiveTiltingClockwise setting decides whether the max-current field is
 * shown, validated, read and written. The constructor applies that setting once and the
 * SettingsChanged handler re-applies it. getCalibration refuses to build a result while hasErrors
 * finds any bound TextBox in error.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Data;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace PlatinumView
{
    /// <summary>
    /// Logique d'interaction pour CompressionCalibrationGrid.xaml
    /// </summary>
    public partial class CompressionCalibrationGrid : UserControl
    {
        /// <summary>
        /// Raised by onPropertyChanged from the CLR setters only; a binding that writes the
        /// dependency property directly goes through SetValue and does not raise it.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Registered without metadata, so each property starts at its type's default: 0 for the
        /// integer ones, false for CompressionEnabled, 0.0 for the doubles.
        /// </summary>
        public static readonly DependencyProperty MaxSpeedValueProperty = DependencyProperty.Register("MaxSpeedValue", typeof(UInt16), typeof(CompressionCalibrationGrid));
        public static readonly DependencyProperty MaxCurrentProperty = DependencyProperty.Register("MaxCurrent", typeof(UInt16), typeof(CompressionCalibrationGrid));
        public static readonly DependencyProperty MaxDownSpeedValueProperty = DependencyProperty.Register("MaxDownSpeedValue", typeof(UInt16), typeof(CompressionCalibrationGrid));
        public static readonly DependencyProperty MaxUpSpeedValueProperty = DependencyProperty.Register("MaxUpSpeedValue", typeof(UInt16), typeof(CompressionCalibrationGrid));
        public static readonly DependencyProperty AccelerationValueProperty = DependencyProperty.Register("AccelerationValue", typeof(UInt16), typeof(CompressionCalibrationGrid));
        public static readonly DependencyProperty DecelerationValueProperty = DependencyProperty.Register("DecelerationValue", typeof(UInt16), typeof(CompressionCalibrationGrid));
        /// <summary>
        /// Positions and forces are UInt32 while speeds, times and current are UInt16.
        /// setCalibration narrows converted values to these widths with Convert, which throws
        /// OverflowException on values out of range.
        /// </summary>
        public static readonly DependencyProperty DirectPositionProperty = DependencyProperty.Register("DirectPosition", typeof(UInt32), typeof(CompressionCalibrationGrid));
        public static readonly DependencyProperty EjectPositionProperty = DependencyProperty.Register("EjectPosition", typeof(UInt32), typeof(CompressionCalibrationGrid));
        public static readonly DependencyProperty MaxPositionProperty = DependencyProperty.Register("MaxPosition", typeof(UInt32), typeof(CompressionCalibrationGrid));
        public static readonly DependencyProperty MinPositionProperty = DependencyProperty.Register("MinPosition", typeof(UInt32), typeof(CompressionCalibrationGrid));
        public static readonly DependencyProperty MinForceProperty = DependencyProperty.Register("MinForce", typeof(UInt32), typeof(CompressionCalibrationGrid));
        public static readonly DependencyProperty MaxForceProperty = DependencyProperty.Register("MaxForce", typeof(UInt32), typeof(CompressionCalibrationGrid));
        public static readonly DependencyProperty MaxForceCorrespValueProperty = DependencyProperty.Register("MaxForceCorrespValue", typeof(UInt32), typeof(CompressionCalibrationGrid));
        public static readonly DependencyProperty MinForceCorrespValueProperty = DependencyProperty.Register("MinForceCorrespValue", typeof(UInt32), typeof(CompressionCalibrationGrid));

        public static readonly DependencyProperty CompressionEnabledProperty = DependencyProperty.Register("CompressionEnabled", typeof(bool), typeof(CompressionCalibrationGrid));

        /// <summary>
        /// Live readouts, written only by the setCurrent methods at the end of the class, not by
        /// setCalibration or getCalibration.
        /// </summary>
        public static readonly DependencyProperty CurrentValueProperty = DependencyProperty.Register("CurrentValue", typeof(double), typeof(CompressionCalibrationGrid));
        public static readonly DependencyProperty CurrentForceValueProperty = DependencyProperty.Register("CurrentForceValue", typeof(double), typeof(CompressionCalibrationGrid));
        public static readonly DependencyProperty CurrentPositionValueProperty = DependencyProperty.Register("CurrentPositionValue", typeof(double), typeof(CompressionCalibrationGrid));

        /// <summary>
        /// The null check skips raising the event when nothing has subscribed.
        /// </summary>
        private void onPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }


        public UInt16 MaxSpeedValue
        {
            get { return (UInt16)this.GetValue(MaxSpeedValueProperty); }
            set
            {
                this.SetValue(MaxSpeedValueProperty, value);
                onPropertyChanged("MaxSpeedValue");
            }
        }

        public UInt16 MaxCurrent
        {
            get { return (UInt16)this.GetValue(MaxCurrentProperty); }
            set
            {
                this.SetValue(MaxCurrentProperty, value);
                onPropertyChanged("MaxCurrent");
            }
        }
        public UInt16 MaxDownSpeedValue
        {
            get { return (UInt16)this.GetValue(MaxDownSpeedValueProperty); }
            set
            {
                this.SetValue(MaxDownSpeedValueProperty, value);
                onPropertyChanged("MaxDownSpeedValue");
            }
        }

        public UInt16 MaxUpSpeedValue
        {
            get { return (UInt16)this.GetValue(MaxUpSpeedValueProperty); }
            set
            {
                this.SetValue(MaxUpSpeedValueProperty, value);
                onPropertyChanged("MaxUpSpeedValue");
            }
        }

        public UInt16 AccelerationValue
        {
            get { return (UInt16)this.GetValue(AccelerationValueProperty); }
            set
            {
                this.SetValue(AccelerationValueProperty, value);
                onPropertyChanged("AccelerationValue");
            }
        }

        public UInt16 DecelerationValue
        {
            get { return (UInt16)this.GetValue(DecelerationValueProperty); }
            set
            {
                this.SetValue(DecelerationValueProperty, value);
                onPropertyChanged("DecelerationValue");
            }
        }

        public UInt32 DirectPosition
        {
            get { return (UInt32)this.GetValue(DirectPositionProperty); }
            set
            {
                this.SetValue(DirectPositionProperty, value);
                onPropertyChanged("DirectPosition");
            }
        }
        public UInt32 EjectPosition
        {
            get { return (UInt32)this.GetValue(EjectPositionProperty); }
            set
            {
                this.SetValue(EjectPositionProperty, value);
                onPropertyChanged("EjectPosition");
            }
        }

        public UInt32 MaxPosition
        {
            get { return (UInt32)this.GetValue(MaxPositionProperty); }
            set
            {
                this.SetValue(MaxPositionProperty, value);
                onPropertyChanged("MaxPosition");
            }
        }

        public UInt32 MinPosition
        {
            get { return (UInt32)this.GetValue(MinPositionProperty); }
            set
            {
                this.SetValue(MinPositionProperty, value);
                onPropertyChanged("MinPosition");
            }
        }

        public UInt32 MinForce
        {
            get { return (UInt32)this.GetValue(MinForceProperty); }
            set
            {
                this.SetValue(MinForceProperty, value);
                onPropertyChanged("MinForce");
            }
        }

        public UInt32 MaxForce
        {
            get { return (UInt32)this.GetValue(MaxForceProperty); }
            set
            {
                this.SetValue(MaxForceProperty, value);
                onPropertyChanged("MaxForce");
            }
        }

        public UInt32 MaxForceCorrespValue
        {
            get { return (UInt32)this.GetValue(MaxForceCorrespValueProperty); }
            set
            {
                this.SetValue(MaxForceCorrespValueProperty, value);
                onPropertyChanged("MaxForceCorrespValue");
            }
        }

        public UInt32 MinForceCorrespValue
        {
            get { return (UInt32)this.GetValue(MinForceCorrespValueProperty); }
            set
            {
                this.SetValue(MinForceCorrespValueProperty, value);
                onPropertyChanged("MinForceCorrespValue");
            }
        }


        public bool CompressionEnabled
        {
            get { return (bool)this.GetValue(CompressionEnabledProperty); }
            set
            {
                this.SetValue(CompressionEnabledProperty, value);
                onPropertyChanged("CompressionEnabled");
            }
        }

        public double CurrentValue
        {
            get { return (double)this.GetValue(CurrentValueProperty); }
            set
            {
                this.SetValue(CurrentValueProperty, value);
                onPropertyChanged("CurrentValue");
            }
        }

        public double CurrentForceValue
        {
            get { return (double)this.GetValue(CurrentForceValueProperty); }
            set
            {
                this.SetValue(CurrentForceValueProperty, value);
                onPropertyChanged("CurrentForceValue");
            }
        }

        public double CurrentPositionValue
        {
            get { return (double)this.GetValue(CurrentPositionValueProperty); }
            set
            {
                this.SetValue(CurrentPositionValueProperty, value);
                onPropertyChanged("CurrentPositionValue");
            }
        }
        /// <summary>
        /// A field initializer, so it runs before the constructor body and the settings are
        /// reachable there and in every later method.
        /// </summary>
        App myApp = (App)Application.Current;
        public CompressionCalibrationGrid()
        {
            InitializeComponent();

            // Re-applies the field layout whenever the app reports changed settings; the handler
            // marshals the work to the UI thread.
            myApp.SettingsChanged += new App.SettingsChangedHandler(widgetsDependance_Settings);

            // Replaces whatever validation rules the XAML binding declared with one
            // CustomValidationRule built with 0 and 15000; GetBinding needs the binding to exist,
            // otherwise b is null.
            Binding b = BindingOperations.GetBinding(minForceCorrespLabel, TextBox.TextProperty);
            b.ValidationRules.Clear();
            b.ValidationRules.Add(new CustomValidationRule(0, 15000));

            // Same treatment for the max force correspondence box, so both gram values share
            // identical bounds.
            b = BindingOperations.GetBinding(maxForceCorrespLabel, TextBox.TextProperty);
            b.ValidationRules.Clear();
            b.ValidationRules.Add(new CustomValidationRule(0, 15000));

            // Only when the setting is true is the max current rule replaced, here with bounds 1
            // and 20; otherwise the rules from XAML stay as they are.
            if (Convert.ToBoolean(myApp.settings.PositiveTiltingClockwise))
            {
                b = BindingOperations.GetBinding(maxCurrentLabel, TextBox.TextProperty);
                b.ValidationRules.Clear();
                b.ValidationRules.Add(new CustomValidationRule(1, 20));
            }

            // Applies the current setting right away rather than waiting for a SettingsChanged
            // event.
            synchrone_Settings();
        }

        public CompressionCalibration getCalibration()
        {
            // Throws a bare Exception with no message when any field is invalid, so callers must
            // check hasErrors first or catch it.
            if (this.hasErrors())
            {
                throw new Exception();
            }

            CompressionCalibration calib = new CompressionCalibration();
            // The typed number is taken as already being in the _01s unit, e.g. 25 becomes
            // UnitValue(25, _01s); setCalibration converts back into the same unit.
            calib.CompressionAccelerationTime = new UnitValue(this.AccelerationValue, Units.Instance._01s);
            calib.CompressionDecelerationTime = new UnitValue(this.DecelerationValue, Units.Instance._01s);
            calib.CompressionDirectPosition = this.DirectPosition;
            calib.CompressionEjectPosition = this.EjectPosition;
            calib.CompressionEnabled = this.CompressionEnabled;
            // Raw MaxForce and MinForce go into the ADC force fields as plain numbers, while their
            // Corresp partners are wrapped in grams.
            calib.CompressionMaxADCForce = this.MaxForce;
            calib.CompressionMaxDownSpeed = this.MaxDownSpeedValue;
            calib.CompressionMaxForceCorresp = new UnitValue(this.MaxForceCorrespValue, Units.Instance.g);
            calib.CompressionMaxPosition = this.MaxPosition;
            calib.CompressionMaxSpeed = this.MaxSpeedValue;
            calib.CompressionMaxUpSpeed = this.MaxUpSpeedValue;
            calib.CompressionMinADCForce = this.MinForce;
            calib.CompressionMinForceCorresp = new UnitValue(this.MinForceCorrespValue, Units.Instance.g);
            calib.CompressionMinPosition = this.MinPosition;

            // MaxCurrent is filled only under the setting; otherwise calib.MaxCurrent keeps
            // whatever value the new CompressionCalibration starts with.
            if (Convert.ToBoolean(myApp.settings.PositiveTiltingClockwise))
            {
                calib.MaxCurrent = new UnitValue(this.MaxCurrent, Units.Instance.A);
            }
            return calib;
        }

        /// <summary>
        /// Loads a calibration into the properties, converting unit values into the units
        /// getCalibration writes, then revalidates the text boxes.
        /// </summary>
        public void setCalibration(CompressionCalibration calib)
        {
            try
            {
                // Convert.ToUInt16 throws OverflowException for a converted value below 0 or above
                // 65535; the catch logs that and rethrows, and any properties already assigned
                // keep their new values.
                this.AccelerationValue = Convert.ToUInt16(PlatinumTools.ConvertToUnit(calib.CompressionAccelerationTime, Units.Instance._01s));
                this.DecelerationValue = Convert.ToUInt16(PlatinumTools.ConvertToUnit(calib.CompressionDecelerationTime, Units.Instance._01s));
                this.DirectPosition = calib.CompressionDirectPosition;
                this.EjectPosition = calib.CompressionEjectPosition;
                this.CompressionEnabled = calib.CompressionEnabled;
                this.MaxForce = calib.CompressionMaxADCForce;
                this.MaxDownSpeedValue = calib.CompressionMaxDownSpeed;
                this.MaxForceCorrespValue = Convert.ToUInt32(PlatinumTools.ConvertToUnit(calib.CompressionMaxForceCorresp, Units.Instance.g));
                this.MaxPosition = calib.CompressionMaxPosition;
                this.MaxSpeedValue = calib.CompressionMaxSpeed;
                this.MaxUpSpeedValue = calib.CompressionMaxUpSpeed;
                this.MinForce = calib.CompressionMinADCForce;
                this.MinForceCorrespValue = Convert.ToUInt32(PlatinumTools.ConvertToUnit(calib.CompressionMinForceCorresp, Units.Instance.g));
                this.MinPosition = calib.CompressionMinPosition;
                // Max current is read only when the setting is true, matching getCalibration and
                // hasErrors.
                if (Convert.ToBoolean(myApp.settings.PositiveTiltingClockwise))
                {
                    this.MaxCurrent = Convert.ToUInt16(PlatinumTools.ConvertToUnit(calib.MaxCurrent, Units.Instance.A));
                    // Pushes the max current box back to its source so its validation runs against
                    // the loaded value.
                    BindingExpression e = this.maxCurrentLabel.GetBindingExpression(TextBox.TextProperty);
                    e.UpdateSource();
                }

                // force UI to take current values
                BindingExpression be1 = this.Acceleration.GetBindingExpression(TextBox.TextProperty);
                // UpdateSource writes each TextBox's text back to its source and re-runs that
                // binding's validation rules, so HasError, read by hasErrors, reflects the loaded
                // values. The thirteen calls cover the same thirteen boxes that hasErrors always
                // checks.
                be1.UpdateSource();

                BindingExpression be2 = this.Deceleration.GetBindingExpression(TextBox.TextProperty);
                be2.UpdateSource();

                BindingExpression be3 = this.directPositionLabel.GetBindingExpression(TextBox.TextProperty);
                be3.UpdateSource();

                BindingExpression be4 = this.ejectPositionLabel.GetBindingExpression(TextBox.TextProperty);
                be4.UpdateSource();

                BindingExpression be5 = this.MaxDownSpeed.GetBindingExpression(TextBox.TextProperty);
                be5.UpdateSource();

                BindingExpression be6 = this.maxForceCorrespLabel.GetBindingExpression(TextBox.TextProperty);
                be6.UpdateSource();

                BindingExpression be8 = this.minForceCorrespLabel.GetBindingExpression(TextBox.TextProperty);
                be8.UpdateSource();

                BindingExpression be9 = this.minForceLabel.GetBindingExpression(TextBox.TextProperty);
                be9.UpdateSource();

                BindingExpression be10 = this.MaxUpSpeed.GetBindingExpression(TextBox.TextProperty);
                be10.UpdateSource();

                BindingExpression be11 = this.minPositionLabel.GetBindingExpression(TextBox.TextProperty);
                be11.UpdateSource();

                BindingExpression be12 = this.maxPositionLabel.GetBindingExpression(TextBox.TextProperty);
                be12.UpdateSource();

                BindingExpression be13 = this.MaxSpeed.GetBindingExpression(TextBox.TextProperty);
                be13.UpdateSource();

                BindingExpression be14 = this.maxForceLabel.GetBindingExpression(TextBox.TextProperty);
                be14.UpdateSource();
            }
            catch (Exception e)
            {
                // Logs the full exception chain text, then uses a bare throw so the caller still
                // receives the original exception and stack trace.
                Logs.Instance.addLogEntry("Unable to set compression calibration - " + PlatinumTools.getEntireExceptionMessage(e), EventTypes.error);
                throw;
            }
        }


        /// <summary>
        /// synchrone_Settings changes row heights and visibilities, which WPF allows only on the
        /// dispatcher thread. It is therefore queued through PlatinumTools.UIThreadExecution at
        /// Normal priority.
        /// </summary>
        private void widgetsDependance_Settings(object sender, EventArgs e)
        {
            PlatinumTools.UIThreadExecution(System.Windows.Threading.DispatcherPriority.Normal, new Refresh(() => synchrone_Settings()));
        }
        /// <summary>
        /// Delegate type used only to wrap the lambda passed to UIThreadExecution.
        /// </summary>
        private delegate void Refresh();
        /// <summary>
        /// When the setting is true, the max current label and box become visible and the row gets
        /// a fixed 50-unit height. Otherwise both are collapsed and the row is set to Auto, so it
        /// shrinks to its remaining content.
        /// </summary>
        private void synchrone_Settings()
        {
            Visibility vis = Visibility.Collapsed;

            if (Convert.ToBoolean(myApp.settings.PositiveTiltingClockwise))
            {
                vis = Visibility.Visible;
                specialFieldsRow.Height = new GridLength(50);
            }
            else
            {
                specialFieldsRow.Height = GridLength.Auto;
            }

            maxCurrentLabel.Visibility = vis;
            maxCurrentLabelField.Visibility = vis;
        }
        /// <summary>
        /// Converts the axis reading into the _01Kg unit through ConvertToUnit, while the two
        /// setters below copy axisPosition unconverted.
        /// </summary>
        public void setCurrentValue(AxisPositions pos)
        {
            this.CurrentValue = PlatinumTools.ConvertToUnit(pos, Units.Instance._01Kg);
        }
        public void setCurrentPositionValue(AxisPositions pos)
        {
            this.CurrentPositionValue = pos.axisPosition;
        }
        public void setCurrentForceValue(AxisPositions pos)
        {
            this.CurrentForceValue = pos.axisPosition;
        }




        /// <summary>
        /// Returns true if any of the thirteen always-visible boxes holds a validation error. The
        /// max current box counts only when the setting shows it.
        /// </summary>
        public bool hasErrors()
        {
            bool res = false;
            if (this.MaxSpeed.GetBindingExpression(TextBox.TextProperty).HasError ||
                this.MaxDownSpeed.GetBindingExpression(TextBox.TextProperty).HasError||
                this.MaxUpSpeed.GetBindingExpression(TextBox.TextProperty).HasError||
                this.Deceleration.GetBindingExpression(TextBox.TextProperty).HasError||
                this.Acceleration.GetBindingExpression(TextBox.TextProperty).HasError|| 
                this.directPositionLabel.GetBindingExpression(TextBox.TextProperty).HasError||
                this.ejectPositionLabel.GetBindingExpression(TextBox.TextProperty).HasError || 
                this.minPositionLabel.GetBindingExpression(TextBox.TextProperty).HasError|| 
                this.maxPositionLabel.GetBindingExpression(TextBox.TextProperty).HasError||
                this.maxForceLabel.GetBindingExpression(TextBox.TextProperty).HasError ||
                this.maxForceCorrespLabel.GetBindingExpression(TextBox.TextProperty).HasError || 
                this.minForceLabel.GetBindingExpression(TextBox.TextProperty).HasError||
                this.minForceCorrespLabel.GetBindingExpression(TextBox.TextProperty).HasError)
            {
                res = true;
            }
            // When the setting is false, maxCurrentLabel is collapsed and getCalibration ignores
            // it, so its errors are not counted.
            if (Convert.ToBoolean(myApp.settings.PositiveTiltingClockwise))
            {
                if (this.maxCurrentLabel.GetBindingExpression(TextBox.TextProperty).HasError)
                {
                    res = true;
                }
            }
            return res;
        }
    }
}
