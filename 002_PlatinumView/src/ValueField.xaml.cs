/*
 * A WPF user control that shows a value with its unit and an image between a minus and a plus
 * button, and turns presses on those buttons into events with auto-repeat. A press raises the
 * pushed event at once and starts a one-shot 700 ms timer. When that timer fires, a 140 ms
 * repeating timer starts, and each of its ticks raises the stayed-pushed event on the control's
 * dispatcher. Losing mouse capture on a button stops both of that button's timers and raises its
 * released event. A change of the enabled state stops all four timers.
 */
using System;
using System.Windows.Input;
using System.Windows.Controls;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Timers;
using System.Windows.Media.Imaging;

namespace PlatinumView
{
    public partial class ValueField : UserControl, INotifyPropertyChanged
    {

        #region Public

        /// <summary>
        /// Registered with no metadata, so each property starts at its type's default (false or
        /// null) and has no change callback; only the wrapper setters below raise PropertyChanged.
        /// </summary>
        public static readonly DependencyProperty ActiveProperty =
         DependencyProperty.Register("Active",
               typeof(Boolean), //Type
               typeof(ValueField) //Owner
            );

        public static readonly DependencyProperty CurrentProperty =
         DependencyProperty.Register("Current",
               typeof(Nullable<Double>), //Type
               typeof(ValueField) //Owner
            );

        public static readonly DependencyProperty ImageResourceProperty =
         DependencyProperty.Register("ImageResource",
               typeof(BitmapImage), //Type
               typeof(ValueField) //Owner
            );

        public static readonly DependencyProperty RightButtonImageProperty =
         DependencyProperty.Register("RightButtonImage",
               typeof(BitmapImage), //Type
               typeof(ValueField) //Owner
            );

        public static readonly DependencyProperty LeftButtonImageProperty =
         DependencyProperty.Register("LeftButtonImage",
               typeof(BitmapImage), //Type
               typeof(ValueField) //Owner
            );

        public static readonly DependencyProperty UnitProperty =
         DependencyProperty.Register("Unit",
               typeof(String), //Type
               typeof(ValueField) //Owner
            );

        // Declare the event
        public event RoutedEventHandler plusPushed;
        public event RoutedEventHandler minusPushed;
        public event RoutedEventHandler plusReleased;
        public event RoutedEventHandler minusReleased;
        public event RoutedEventHandler plusStayedPushed;
        public event RoutedEventHandler minusStayedPushed;
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The handler is copied to a local first, so an unsubscribe between the null check and the
        /// call cannot leave a null delegate to invoke.
        /// </summary>
        void onPropertyChanged(String name)
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        public bool Active
        {
            get { return (Boolean)GetValue(ActiveProperty); }
            // PropertyChanged fires only when this wrapper is used; bindings and styles call
            // SetValue directly and bypass it.
            set { SetValue(ActiveProperty, value); onPropertyChanged("Active"); }
        }

        public Double? Current
        {
            get { return (Double?)GetValue(CurrentProperty); }
            set { SetValue(CurrentProperty, value); onPropertyChanged("Current"); }
        }

        public BitmapImage ImageResource
        {
            get { return (BitmapImage)GetValue(ImageResourceProperty); }
            set { SetValue(ImageResourceProperty, value); onPropertyChanged("ImageResource"); }
        }

        public BitmapImage RightButtonImage
        {
            get { return (BitmapImage)GetValue(RightButtonImageProperty); }
            set { SetValue(RightButtonImageProperty, value); onPropertyChanged("RightButtonImage"); }
        }

        public BitmapImage LeftButtonImage
        {
            get { return (BitmapImage)GetValue(LeftButtonImageProperty); }
            set { SetValue(LeftButtonImageProperty, value); onPropertyChanged("LeftButtonImage"); }
        }

        public String Unit
        {
            get { return (String)GetValue(UnitProperty); }
            set { SetValue(UnitProperty, value); onPropertyChanged("Unit"); }
        }
        #endregion
        #region Private
        private delegate void Refresh();

        /// <summary>
        /// The constructor replaces these four initial instances with new timers of the same
        /// intervals, and only those new instances get Elapsed handlers.
        /// </summary>
        private PlatinumTimer shortPlusTimer = new PlatinumTimer(140);
        private PlatinumTimer initPlusTimer = new PlatinumTimer(700);
        private PlatinumTimer shortMinusTimer = new PlatinumTimer(140);
        private PlatinumTimer initMinusTimer = new PlatinumTimer(700);

        #endregion
        public ValueField()
        {
            // InitializeComponent must run first so the named elements exist; setting their
            // DataContext to this control makes their bindings resolve against its Current, Unit,
            // Active and image properties.
            InitializeComponent();
            valueText.DataContext = this;
            unit.DataContext = this;
            plus.DataContext = this;
            minus.DataContext = this;
            img.DataContext = this;
            rightButtonImage.DataContext = this;
            leftButtonImage.DataContext = this;

            // AutoReset false makes the 700 ms hold delay fire once per press; the press handler
            // restarts it each time.
            initPlusTimer = new PlatinumTimer(700);
            initPlusTimer.Elapsed += new System.Timers.ElapsedEventHandler(OnPlusStayingPushed);
            initPlusTimer.AutoReset = false;

            initMinusTimer = new PlatinumTimer(700);
            initMinusTimer.Elapsed += new System.Timers.ElapsedEventHandler(OnMinusStayingPushed);
            initMinusTimer.AutoReset = false;

            // AutoReset true keeps this timer firing every 140 ms until capture loss or an enabled
            // change stops it. Example: a one-second hold raises pushed at 0 ms, starts the repeat
            // at 700 ms, then raises stayed-pushed at 840 and 980 ms.
            shortPlusTimer = new PlatinumTimer(140);
            shortPlusTimer.Elapsed += new System.Timers.ElapsedEventHandler(OnShortPlusTimerEvent);
            shortPlusTimer.AutoReset = true;

            shortMinusTimer = new PlatinumTimer(140);
            shortMinusTimer.Elapsed += new System.Timers.ElapsedEventHandler(OnShortMinusTimerEvent);
            shortMinusTimer.AutoReset = true;

            // These defaults are set after InitializeComponent, and FindResource throws if either
            // key is missing from the application resources. Callers can assign other images
            // afterwards.
            LeftButtonImage = (BitmapImage)Application.Current.FindResource("MinusImage");
            RightButtonImage = (BitmapImage)Application.Current.FindResource("PlusImage");
        }

        /// <summary>
        /// The pushed event runs before the hold timer starts, so subscribers see one step
        /// immediately and repeats only after the 700 ms delay.
        /// </summary>
        private void minus_Pushed(object sender, MouseButtonEventArgs e)
        {
            if (minusPushed != null)
            {
                minusPushed(this, new RoutedEventArgs());
            }
            initMinusTimer.Start();
        }

        private void plus_Pushed(object sender, MouseButtonEventArgs e)
        {
            if (plusPushed != null)
            {
                plusPushed(this, new RoutedEventArgs());
            }
            initPlusTimer.Start();
        }

        /// <summary>
        /// Only starts the repeat timer, whose first tick comes 140 ms later, so the hold delay
        /// plus one interval separates the pushed event from the first stayed-pushed event.
        /// </summary>
        private void OnPlusStayingPushed(object source, ElapsedEventArgs e)
        {
            shortPlusTimer.Start();
        }

        private void OnMinusStayingPushed(object source, ElapsedEventArgs e)
        {
            shortMinusTimer.Start();
        }

        /// <summary>
        /// Handlers are invoked through Dispatcher.BeginInvoke so that they run on the control's
        /// dispatcher thread, where WPF allows UI elements to be touched; BeginInvoke queues them
        /// without waiting.
        /// </summary>
        private void OnShortPlusTimerEvent(object source, ElapsedEventArgs e)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Refresh(() =>
            {
                if (plusStayedPushed != null)
                {
                    plusStayedPushed(this, new RoutedEventArgs());
                }
            }));
        }

        private void OnShortMinusTimerEvent(object source, ElapsedEventArgs e)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Refresh(() =>
            {
                if (minusStayedPushed != null)
                {
                    minusStayedPushed(this, new RoutedEventArgs());
                }
            }));
        }

        /// <summary>
        /// Stops every timer whichever way the enabled state changes, so an auto-repeat cannot keep
        /// running on a disabled control.
        /// </summary>
        private void enabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            shortMinusTimer.Stop();
            initMinusTimer.Stop();
            shortPlusTimer.Stop();
            initPlusTimer.Stop();
        }

        /// <summary>
        /// Release is detected as loss of mouse capture, which covers a button-up as well as any
        /// other loss of capture. The hold timer is also stopped, so a release before 700 ms means
        /// no repeat at all.
        /// </summary>
        private void minusMouseCaptureLost(object sender, MouseEventArgs e)
        {
            shortMinusTimer.Stop();
            initMinusTimer.Stop();
            if (minusReleased != null)
            {
                minusReleased(this, new RoutedEventArgs());
            }
        }

        private void plusMouseCaptureLost(object sender, MouseEventArgs e)
        {
            shortPlusTimer.Stop();
            initPlusTimer.Stop();
            if (plusReleased != null)
            {
                plusReleased(this, new RoutedEventArgs());
            }
        }

    }
}
