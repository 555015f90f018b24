/*
 * A WPF user control for editing the calibration of one two-axis joystick as five UInt16 margins:
 * right, left, top, bottom and center. Each margin is a dependency property that the control's
 * XAML text boxes bind to. setConfiguration loads a TwoAxisJoysticksCalibration into these
 * properties. getConfiguration first asks hasErrors whether any of the five text-box bindings is
 * failing validation, and only then builds a new calibration from the property values.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace PlatinumView
{
    /// <summary>
    /// Interaktionslogik für GenericCalibrationJoystickGrid.xaml
    /// </summary>
    public partial class GenericCalibrationJoystickGrid : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Raised only when a CLR setter below runs from code, such as in setConfiguration; WPF
        /// bindings write the dependency property directly, bypassing those setters.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        //propertychanged event handeling method
        private void onPropertyChanged(String name)
        {
            // The handler is copied to a local first, so the null check and the call use the same
            // delegate even if the last subscriber detaches in between.
            PropertyChangedEventHandler pch = PropertyChanged;

            if (pch != null)
            {
                pch(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// Registered without metadata, so the default is 0. Because the type is UInt16, any bound
        /// text outside 0 to 65535 or not numeric cannot be stored and leaves the binding in error.
        /// </summary>
        public static readonly DependencyProperty RightMarginProperty = DependencyProperty.Register("RightMargin", typeof(UInt16), typeof(GenericCalibrationJoystickGrid));

        public UInt16 RightMargin
        {
            get
            {
                return (UInt16)GetValue(RightMarginProperty);
            }
            set
            {
                // The value is stored before PropertyChanged is raised, so listeners reading
                // RightMargin in their handler see the new value.
                SetValue(RightMarginProperty, value);
                onPropertyChanged("RightMargin");
            }
        }

        public static readonly DependencyProperty LeftMarginProperty = DependencyProperty.Register("LeftMargin", typeof(UInt16), typeof(GenericCalibrationJoystickGrid));

        public UInt16 LeftMargin
        {
            get
            {
                return (UInt16)GetValue(LeftMarginProperty);
            }
            set
            {
                SetValue(LeftMarginProperty, value);
                onPropertyChanged("LeftMargin");
            }
        }

        public static readonly DependencyProperty TopMarginProperty = DependencyProperty.Register("TopMargin", typeof(UInt16), typeof(GenericCalibrationJoystickGrid));

        public UInt16 TopMargin
        {
            get
            {
                return (UInt16)GetValue(TopMarginProperty);
            }
            set
            {
                SetValue(TopMarginProperty, value);
                onPropertyChanged("TopMargin");
            }
        }

        public static readonly DependencyProperty BottomMarginProperty = DependencyProperty.Register("BottomMargin", typeof(UInt16), typeof(GenericCalibrationJoystickGrid));

        public UInt16 BottomMargin
        {
            get
            {
                return (UInt16)GetValue(BottomMarginProperty);
            }
            set
            {
                SetValue(BottomMarginProperty, value);
                onPropertyChanged("BottomMargin");
            }
        }
        public static readonly DependencyProperty CenterMarginProperty = DependencyProperty.Register("CenterMargin", typeof(UInt16), typeof(GenericCalibrationJoystickGrid));

        public UInt16 CenterMargin
        {
            get
            {
                return (UInt16)GetValue(CenterMarginProperty);
            }
            set
            {
                SetValue(CenterMarginProperty, value);
                onPropertyChanged("CenterMargin");
            }
        }

        public GenericCalibrationJoystickGrid()
        {

            
            InitializeComponent();

            
        }

        /// <summary>
        /// Throws instead of returning a partial result. While a binding is in error, WPF keeps the
        /// last valid value in the property, so reading the margins without this check would
        /// silently save stale numbers.
        /// </summary>
        public TwoAxisJoysticksCalibration getConfiguration()
        {
            // Check for validation errors on joystick margins
            if (hasErrors())
            {
                throw new Exception("Invalid calibration value");
            }
            else
            {
                TwoAxisJoysticksCalibration calibration = new TwoAxisJoysticksCalibration();
                // The center margin is written to the centerDeadzone field; the other four map by
                // name.
                calibration.centerDeadzone = this.CenterMargin;
                calibration.rightMargin = this.RightMargin;
                calibration.leftMargin = this.LeftMargin;
                calibration.topMargin = this.TopMargin;
                calibration.bottomMargin = this.BottomMargin;
                return calibration;
            }
        }

        /// <summary>
        /// True if at least one of the five margin text boxes currently has a failed validation on
        /// its Text binding. Each of these boxes must have Text bound, since GetBindingExpression
        /// is used directly without a null check.
        /// </summary>
        public Boolean hasErrors()
        {
            Boolean isValidationError = false;

            if (centerMargin.GetBindingExpression(TextBox.TextProperty).HasError ||
                leftMargin.GetBindingExpression(TextBox.TextProperty).HasError ||
                rightMargin.GetBindingExpression(TextBox.TextProperty).HasError ||
                bottomMargin.GetBindingExpression(TextBox.TextProperty).HasError ||
                topMargin.GetBindingExpression(TextBox.TextProperty).HasError
               )
            {
                isValidationError = true;
            }
            return isValidationError;
        }


        /// <summary>
        /// The argument must not be null. Each assignment goes through the CLR setter, so
        /// PropertyChanged fires once per margin, five times in all.
        /// </summary>
        public void setConfiguration(TwoAxisJoysticksCalibration calibration)
        {
            this.CenterMargin = calibration.centerDeadzone;
            this.RightMargin = calibration.rightMargin;
            this.LeftMargin = calibration.leftMargin;
            this.TopMargin = calibration.topMargin;
            this.BottomMargin = calibration.bottomMargin;
        }
    }
}
