/*
 * Turns mouse presses and releases on its parts into plus and minus events for the tube, the
 * column and the lifter, and holds five bool dependency properties that also raise
 * PropertyChanged. Each private mouse handler only checks its matching event for subscribers and
 * raises it with this control as sender and an empty RoutedEventArgs. The handlers keep no state,
 * so each press and each release is passed on separately. The public controlsLifter method sets
 * IsControllingLifter and moves the canvas and two buttons into or out of a lifter layout.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace PlatinumView
{
    public partial class tubeTactileControl : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// None of the five flags is registered with metadata, so each one starts as false.
        /// </summary>
        public static readonly DependencyProperty FocalEnabledProperty =
            DependencyProperty.Register("FocalEnabled",
                                            typeof(bool),
                                            typeof(tubeTactileControl));

        public static readonly DependencyProperty ColumnEnabledProperty =
            DependencyProperty.Register("ColumnEnabled",
                                            typeof(bool),
                                            typeof(tubeTactileControl));

        public static readonly DependencyProperty LifterEnabledProperty =
            DependencyProperty.Register("LifterEnabled",
                                            typeof(bool),
                                            typeof(tubeTactileControl));

        public static readonly DependencyProperty TubeEnabledProperty =
            DependencyProperty.Register("TubeEnabled",
                                            typeof(bool),
                                            typeof(tubeTactileControl));


        public static readonly DependencyProperty IsControllingLifterProperty =
            DependencyProperty.Register("IsControllingLifter",
                                            typeof(bool),
                                            typeof(tubeTactileControl));

        // Declare the event 
        public event RoutedEventHandler lifter_SID_Plus_Pushed;
        /// <summary>
        /// Each action has a Pushed and a Released event. A subscriber can treat the time between
        /// the two as the span in which the button is held.
        /// </summary>
        public event RoutedEventHandler lifter_SID_Plus_Released;
        public event RoutedEventHandler lifter_SID_Minus_Pushed;
        public event RoutedEventHandler lifter_SID_Minus_Released;

        public event RoutedEventHandler column_Plus_Pushed;
        public event RoutedEventHandler column_Plus_Released;

        public event RoutedEventHandler column_Minus_Pushed;
        public event RoutedEventHandler column_Minus_Released;

        public event RoutedEventHandler tube_Plus_Pushed;
        public event RoutedEventHandler tube_Plus_Released;

        public event RoutedEventHandler tube_Minus_Pushed;
        public event RoutedEventHandler tube_Minus_Released;


        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The delegate is copied to a local so that it cannot turn null between the test and the
        /// call.
        /// </summary>
        private void onPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }


        public bool FocalEnabled
        {
            get { return (bool)GetValue(FocalEnabledProperty); }
            set 
            {
                // The equality test means that writing the current value again raises no
                // PropertyChanged. The same guard is used on all five flags.
                if (value != FocalEnabled)
                {
                    SetValue(FocalEnabledProperty, value);
                    onPropertyChanged("FocalEnabled");
                }
            }
        }

        public bool ColumnEnabled
        {
            get { return (bool)GetValue(ColumnEnabledProperty); }
            set 
            {
                if (value != ColumnEnabled)
                {
                    SetValue(ColumnEnabledProperty, value);
                    onPropertyChanged("ColumnEnabled");
                }
            }
        }
        public bool LifterEnabled
        {
            get { return (bool)GetValue(LifterEnabledProperty); }
            set
            {
                if (value != LifterEnabled)
                {
                    SetValue(LifterEnabledProperty, value);
                    onPropertyChanged("LifterEnabled");
                }
            }
        }

        public bool TubeEnabled
        {
            get { return (bool)GetValue(TubeEnabledProperty); }
            set 
            {
                if (value != TubeEnabled)
                {
                    SetValue(TubeEnabledProperty, value);
                    onPropertyChanged("TubeEnabled");
                }
            }
        }

        /// <summary>
        /// Changed by controlsLifter, and can also be set directly, but only controlsLifter moves
        /// the layout to match.
        /// </summary>
        public bool IsControllingLifter
        {
            get { return (bool)GetValue(IsControllingLifterProperty); }
            set 
            {
                if (value != IsControllingLifter)
                {
                    SetValue(IsControllingLifterProperty, value);
                    onPropertyChanged("IsControllingLifter");
                }
            }
        }

        public tubeTactileControl()
        {
            // Creates the named elements, among them the three translate transforms that
            // controlsLifter changes later.
            InitializeComponent();
       }

        /// <summary>
        /// Raises the Plus pair of lifter events; lifterSIDMinus_pressed and
        /// lifterSIDMinus_released raise the Minus pair.
        /// </summary>
        private void lifter_SID_Pressed(object sender, MouseButtonEventArgs e)
        {
            // The event field is tested and then called without being copied to a local first.
            // Each new RoutedEventArgs has no RoutedEvent set, so the event is a plain delegate
            // call and does not route through the element tree.
            if (lifter_SID_Plus_Pushed != null)
                lifter_SID_Plus_Pushed(this, new RoutedEventArgs());
        }
        private void lifter_SID_released(object sender, MouseButtonEventArgs e)
        {
            if (lifter_SID_Plus_Released != null)
                lifter_SID_Plus_Released(this, new RoutedEventArgs());
        }

        private void tubeMinus_pressed(object sender, MouseButtonEventArgs e)
        {
            if (tube_Minus_Pushed != null)
                tube_Minus_Pushed(this, new RoutedEventArgs());
        }
        private void tubeMinus_released(object sender, MouseButtonEventArgs e)
        {
            if (tube_Minus_Released != null)
                tube_Minus_Released(this, new RoutedEventArgs());
        }

        private void tubePlus_pressed(object sender, MouseButtonEventArgs e)
        {
            if (tube_Plus_Pushed != null)
                tube_Plus_Pushed(this, new RoutedEventArgs());
        }
        private void tubePlus_released(object sender, MouseButtonEventArgs e)
        {
            if (tube_Plus_Released != null)
                tube_Plus_Released(this, new RoutedEventArgs());
        }

        private void lifterSIDMinus_pressed(object sender, MouseButtonEventArgs e)
        {
            if (lifter_SID_Minus_Pushed != null)
                lifter_SID_Minus_Pushed(this, new RoutedEventArgs());
        }
        private void lifterSIDMinus_released(object sender, MouseButtonEventArgs e)
        {
            if (lifter_SID_Minus_Released != null)
                lifter_SID_Minus_Released(this, new RoutedEventArgs());
        }
        private void columnMinus_pressed(object sender, MouseButtonEventArgs e)
        {
            if (column_Minus_Pushed != null)
                column_Minus_Pushed(this, new RoutedEventArgs());
        }
        private void columnMinus_released(object sender, MouseButtonEventArgs e)
        {
            if (column_Minus_Released != null)
                column_Minus_Released(this, new RoutedEventArgs());
        }

        private void columnPlus_pressed(object sender, MouseButtonEventArgs e)
        {
            if (column_Plus_Pushed != null)
                column_Plus_Pushed(this, new RoutedEventArgs());
        }
        private void columnPlus_released(object sender, MouseButtonEventArgs e)
        {
            if (column_Plus_Released != null)
                column_Plus_Released(this, new RoutedEventArgs());
        }

        /// <summary>
        /// The flag is set first, so anything listening for IsControllingLifter is notified before
        /// the transforms change.
        /// </summary>
        public void controlsLifter(bool controlsLifter)
        {
            IsControllingLifter = controlsLifter;
            if (controlsLifter)
            {
                // In lifter mode the canvas moves up by 75 units, the up button moves down by 162
                // and the bottom button moves down by 110.
                this.canvastranslation.Y = -75;
                this.upButtonTranslation.Y = 162;
                this.bottomButtonTranslation.Y = 110;
            }
            else 
            {
                // All three offsets go back to 0, which puts the elements back in their XAML
                // positions as long as the XAML itself leaves these transforms at zero.
                this.canvastranslation.Y = 0;
                this.upButtonTranslation.Y = 0;
                this.bottomButtonTranslation.Y = 0;
            }
        }

    }
}
