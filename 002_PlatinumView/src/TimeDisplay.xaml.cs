/*
 * A WPF user control that shows a current and a cumulative time as minutes and seconds, plus an
 * Active flag, all as dependency properties its XAML parts bind to. It keeps no time itself:
 * callers write the four values. It reports user actions through resetPushed for the reset control
 * and timesPushed from the timesClicked mouse handler.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace PlatinumView
{
    /// <summary>
    /// Logique d'interaction pour TimeDisplay.xaml
    /// </summary>
    public partial class TimeDisplay : UserControl, INotifyPropertyChanged
    {
        #region events and properties
        /// <summary>
        /// These are plain CLR events with the RoutedEventHandler type. They are called directly on
        /// subscribers and are not routed through the element tree, so the empty RoutedEventArgs
        /// carry no routed event.
        /// </summary>
        public event RoutedEventHandler resetPushed;
        public event RoutedEventHandler timesPushed;
        public event PropertyChangedEventHandler PropertyChanged;
        private void onPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
        public static readonly DependencyProperty ActiveProperty = DependencyProperty.Register("Active", typeof(bool),
                typeof(TimeDisplay));
        public bool Active
        {
            get
            {
                return (bool)GetValue(ActiveProperty);
            }
            set
            {
                SetValue(ActiveProperty, value);
                onPropertyChanged("Active");
            }
        }

        /// <summary>
        /// Each value is a byte, so it ranges from 0 to 255 and defaults to 0. No other range check
        /// is made, so nothing here keeps seconds below 60.
        /// </summary>
        public static readonly DependencyProperty CurrentMnProperty = DependencyProperty.Register("CurrentMn", typeof(byte), typeof(TimeDisplay));
        public static readonly DependencyProperty CurrentSProperty = DependencyProperty.Register("CurrentS", typeof(byte), typeof(TimeDisplay));
        public static readonly DependencyProperty CumulMnProperty = DependencyProperty.Register("CumulMn", typeof(byte), typeof(TimeDisplay));
        public static readonly DependencyProperty CumulSProperty = DependencyProperty.Register("CumulS", typeof(byte), typeof(TimeDisplay));

        public byte CurrentMn
        {
            get
            {
                return (byte)GetValue(CurrentMnProperty);
            }
            set
            {
                SetValue(CurrentMnProperty, value);
                onPropertyChanged("CurrentMn");
            }
        }

        public byte CurrentS
        {
            get
            {
                return (byte)GetValue(CurrentSProperty);
            }
            set
            {
                SetValue(CurrentSProperty, value);
                onPropertyChanged("CurrentS");
            }
        }

        public byte CumulMn
        {
            get
            {
                return (byte)GetValue(CumulMnProperty);
            }
            set
            {
                SetValue(CumulMnProperty, value);
                onPropertyChanged("CumulMn");
            }
        }

        public byte CumulS
        {
            get
            {
                return (byte)GetValue(CumulSProperty);
            }
            set
            {
                SetValue(CumulSProperty, value);
                onPropertyChanged("CumulS");
            }
        }

        #endregion
        /// <summary>
        /// The control sets itself as the DataContext of its named XAML parts so their bindings
        /// resolve against the properties above.
        /// </summary>
        public TimeDisplay()
        {
            InitializeComponent();
            currentMn.DataContext = this;
            cumulativeMn.DataContext = this;
            currentS.DataContext = this;
            cumulativeS.DataContext = this;
            reset.DataContext = this;
        }

        private void reset_Clicked(object sender, RoutedEventArgs e)
        {
            if (resetPushed != null)
            {
                resetPushed(this, new RoutedEventArgs());
            }
        }
        /// <summary>
        /// Raised from a mouse-button event rather than a Click. e.Handled is left unset, so the
        /// mouse event keeps routing after timesPushed fires.
        /// </summary>
        private void timesClicked(object sender, MouseButtonEventArgs e)
        {
            if (timesPushed != null)
            {
                timesPushed(this, new RoutedEventArgs());
            }
        }
    }
}
