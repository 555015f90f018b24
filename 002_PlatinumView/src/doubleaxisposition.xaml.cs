using System;
using System.Linq;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace PlatinumView
{
    public partial class DoubleAxisPosition : UserControl, INotifyPropertyChanged
    {
        //Creation of every DependencyProperty and OnPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        public static readonly DependencyProperty IconImageProperty = DependencyProperty.Register("IconImage", typeof(BitmapImage), typeof(DoubleAxisPosition));

        public static readonly DependencyProperty UnitProperty = DependencyProperty.Register("Unit", typeof(String), typeof(DoubleAxisPosition));

        public static readonly DependencyProperty CurrentFirstValueProperty = DependencyProperty.Register("CurrentFirstValue", typeof(String), typeof(DoubleAxisPosition));

        public static readonly DependencyProperty APRFirstValueProperty = DependencyProperty.Register("APRFirstValue", typeof(String), typeof(DoubleAxisPosition));

        public static readonly DependencyProperty CurrentSecondValueProperty = DependencyProperty.Register("CurrentSecondValue", typeof(String), typeof(DoubleAxisPosition));

        public static readonly DependencyProperty APRSecondValueProperty = DependencyProperty.Register("APRSecondValue", typeof(String), typeof(DoubleAxisPosition));

        /// <summary>
        /// The unit incoming raw values are expressed in. It stays null until defineUnit is called,
        /// and until then both set methods do nothing.
        /// </summary>
        private Unit myUnit;

        private void onPropertyChanged(String name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
        //binding pour le "iconImage"
        public BitmapImage IconImage
        {
            get { return (BitmapImage)GetValue(IconImageProperty); }
            set
            {
                SetValue(IconImageProperty, value);
                onPropertyChanged("IconImage");
            }
        }
        //binding pour le "Unit"
        public String Unit
        {
            get { return (String)GetValue(UnitProperty); }
            set
            {
                SetValue(UnitProperty, value);
                onPropertyChanged("Unit");
            }
        }
        //binding pour le "CurrentFirstValue"
        public String CurrentFirstValue
        {
            get { return (String)GetValue(CurrentFirstValueProperty); }
            set
            {
                SetValue(CurrentFirstValueProperty, value);
                onPropertyChanged("CurrentFirstValue");
            }
        }
        //binding pour le "APRFirstValue"
        public String APRFirstValue
        {
            get { return (String)GetValue(APRFirstValueProperty); }
            set
            {
                SetValue(APRFirstValueProperty, value);
                onPropertyChanged("APRFirstValue");
            }
        }
        //binding pour le "CurrentSecondValue"
        public String CurrentSecondValue
        {
            get { return (String)GetValue(CurrentSecondValueProperty); }
            set
            {
                SetValue(CurrentSecondValueProperty, value);
                onPropertyChanged("CurrentSecondValue");
            }
        }
        //binding pour le "APRSecondValue"
        public String APRSecondValue
        {
            get { return (String)GetValue(APRSecondValueProperty); }
            set
            {
                SetValue(APRSecondValueProperty, value);
                onPropertyChanged("APRSecondValue");
            }
        }

        //Constructors
        public DoubleAxisPosition() 
        {
            InitializeComponent();

            // Shows the "_" placeholders until a preset value arrives.
            resetAPRValue();
        }

        /// <summary>
        /// Changes the conversion source for later calls only; text already shown is not
        /// reconverted. When display is false, the Unit label keeps its old text. When display is
        /// true, unit must not be null.
        /// </summary>
        public void defineUnit(Unit unit, bool display)
        {
            myUnit = unit;
            if (display)
                this.Unit = unit.myID;
        }

        /// <summary>
        /// Set up the current value from the current parameter on the machine
        /// </summary>
        /// <param name="currentFirst">the first axis value to set</param>
        /// <param name="currentSecond">the second axis value to set</param>
        /// <param name="newUnit">the new unit that the current value will be converted to</param>
        /// <param name="rounded">boolean value informating either to display a rounded value on the axis or not</param>
        public void setCurrentValue(double? currentFirst, double? currentSecond, Unit newUnit, bool rounded)
        {
            // newUnit is dereferenced, so it must not be null. When the categories differ, nothing
            // is updated and the previous text stays.
            if (myUnit != null && newUnit.myCathegory == myUnit.myCathegory)
            {
                // The ratio of the two factors. For example, factors 10 and 1 give 10, so 2.34
                // becomes 23.4. Double division never throws, even when a factor is zero.
                double convertion = myUnit.myMultiplyFactor / newUnit.myMultiplyFactor;
                // A null axis keeps its previous text, so one axis can be updated alone.
                if (currentFirst != null)
                {
                    // Rounds to one decimal first, then to an integer when rounded is true.
                    // Math.Round uses banker's rounding, so 2.46 becomes 2.5 and then 2, while 3.5
                    // becomes 4. The text uses the current culture's decimal separator.
                    double tempValue = Math.Round(Convert.ToDouble(currentFirst) * convertion, 1);
                    if (rounded)
                        CurrentFirstValue = "" + Math.Round(tempValue);
                    else
                        CurrentFirstValue = "" + tempValue;
                }
                if (currentSecond != null)
                {
                    double tempValue = Math.Round(Convert.ToDouble(currentSecond) * convertion, 1);
                    if (rounded)
                        CurrentSecondValue = "" + Math.Round(tempValue);
                    else
                        CurrentSecondValue = "" + tempValue;
                }
            }   
        }

        /// <summary>
        /// Set up the APR value from the APR parameter on the machine
        /// </summary>
        /// <param name="aprFirst">the first axis value to set</param>
        /// <param name="aprSecond">the second axis value to set</param>
        /// <param name="newUnit">the new unit that the tempValue will be converted to</param>
        /// <param name="rounded">boolean value informating either to display a rounded value on the axis or not</param>
        public void setAPRValue(double? aprFirst, double? aprSecond, Unit newUnit, bool rounded)
        {
            // Same rules as setCurrentValue: newUnit must not be null, a different category leaves
            // the text unchanged, and a null axis keeps its previous value.
            if (myUnit != null && newUnit.myCathegory == myUnit.myCathegory)
            {
                double convertion = myUnit.myMultiplyFactor / newUnit.myMultiplyFactor;
                if (aprFirst != null)
                {
                    // Same two-step rounding as the current values. For example, 2.46 becomes 2.5,
                    // then 2 when rounded.
                    double tempValue = Math.Round(Convert.ToDouble(aprFirst) * convertion, 1);
                    if (rounded)
                        APRFirstValue = "" + Math.Round(tempValue);
                    else
                        APRFirstValue = "" + tempValue;
                }
                if (aprSecond != null)
                {
                    double tempValue = Math.Round(Convert.ToDouble(aprSecond) * convertion, 1);
                    if (rounded)
                        APRSecondValue = "" + Math.Round(tempValue);
                    else
                        APRSecondValue = "" + tempValue;
                }
            }
        }

        /// <summary>
        /// setAPRValue never clears a value, so call this to go back to the "_" placeholders.
        /// </summary>
        public void resetAPRValue()
        {
            APRFirstValue = "_";
            APRSecondValue = "_";
        }
    }
}
