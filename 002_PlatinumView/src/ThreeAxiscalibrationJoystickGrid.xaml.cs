/*
 * A WPF user control for one three-axis joystick. It wraps an inner twoAxisCalibrationGrid that
 * holds the center, right, left, top and bottom margins, and adds clockwise and anticlockwise
 * margins as its own UInt16 dependency properties. setConfiguration splits a
 * ThreeAxisJoysticksCalibration between the inner grid and these two properties. getConfiguration
 * checks that neither the inner grid nor the two rotation text boxes has a binding error, then
 * merges all seven values into a new calibration.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;


namespace PlatinumView
{
    /// <summary>
    /// Interaktionslogik für ThreeAxisCalibrationJoystickGrid.xaml
    /// </summary>
    public partial class ThreeAxisCalibrationJoystickGrid : UserControl, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        //propertychanged event handeling method
        private void onPropertyChanged(String name)
        {
            PropertyChangedEventHandler pch = PropertyChanged;

            if (pch != null)
            {
                pch(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// Like the inner grid's margins, this has no metadata, so it defaults to 0 and accepts 0
        /// to 65535.
        /// </summary>
        public static readonly DependencyProperty ClockMarginProperty = DependencyProperty.Register("ClockMargin", typeof(UInt16), typeof(ThreeAxisCalibrationJoystickGrid));

        public UInt16 ClockMargin
        {
            get
            {
                return (UInt16)GetValue(ClockMarginProperty);
            }
            set
            {
                SetValue(ClockMarginProperty, value);
                onPropertyChanged("ClockMargin");
            }
        }

        public static readonly DependencyProperty AnticlockMarginProperty = DependencyProperty.Register("AnticlockMargin", typeof(UInt16), typeof(ThreeAxisCalibrationJoystickGrid));

        public UInt16 AnticlockMargin
        {
            get
            {
                return (UInt16)GetValue(AnticlockMarginProperty);
            }
            set
            {
                SetValue(AnticlockMarginProperty, value);
                onPropertyChanged("AnticlockMargin");
            }
        }

        public ThreeAxisCalibrationJoystickGrid()
        {
           

            // Required to initialize variables
            InitializeComponent();

            
        }

        /// <summary>
        /// Validation covers the inner grid's five boxes through its hasErrors, plus this control's
        /// two boxes. A failure in any of the seven throws, because an invalid box leaves its
        /// property holding the last valid value.
        /// </summary>
        public ThreeAxisJoysticksCalibration getConfiguration()
        {
            // Check for validation errors on joystick margins
            if (twoAxisCalibrationGrid.hasErrors() || 
                clockMargin.GetBindingExpression(TextBox.TextProperty).HasError ||
                anticlockMargin.GetBindingExpression(TextBox.TextProperty).HasError
                )
            {
                throw new Exception("Invalid calibration value");
            }
            else
            {
                ThreeAxisJoysticksCalibration calibration = new ThreeAxisJoysticksCalibration();
                // The five planar values are read from the inner grid's properties, not from this
                // control.
                calibration.centerDeadzone = twoAxisCalibrationGrid.CenterMargin;
                calibration.rightMargin = twoAxisCalibrationGrid.RightMargin;
                calibration.leftMargin = twoAxisCalibrationGrid.LeftMargin;
                calibration.topMargin = twoAxisCalibrationGrid.TopMargin;
                calibration.bottomMargin = twoAxisCalibrationGrid.BottomMargin;
                calibration.clockwiseMargin = this.ClockMargin;
                calibration.anticlockwiseMargin = this.AnticlockMargin;
                return calibration;
            }
        }

        /// <summary>
        /// The argument must not be null. The first five values go into the inner grid, which
        /// raises its own PropertyChanged events; only the last two raise this control's events.
        /// </summary>
        public void setConfiguration(ThreeAxisJoysticksCalibration calibration)
        {
            this.twoAxisCalibrationGrid.CenterMargin = calibration.centerDeadzone;
            this.twoAxisCalibrationGrid.RightMargin= calibration.rightMargin;
            this.twoAxisCalibrationGrid.LeftMargin= calibration.leftMargin;
            this.twoAxisCalibrationGrid.TopMargin= calibration.topMargin;
            this.twoAxisCalibrationGrid.BottomMargin= calibration.bottomMargin;
            this.ClockMargin = calibration.clockwiseMargin;
            this.AnticlockMargin= calibration.anticlockwiseMargin;
        }


    }
}
