/*
 * Shows the live state of the joystick hardware on a WPF page and mutes sound while the page is
 * open. When the page loads it subscribes to three events of the Joysticks singleton; when it
 * unloads it removes them. Each position report is copied, on the page's dispatcher thread, into
 * dependency properties whose setters also raise PropertyChanged, so the XAML can bind to either.
 * Separate established and failed events set myComAccessFailed, which starts from whether the
 * hardware connection was already initiated. Loaded and Unloaded must stay paired so that the
 * subscriptions and the mute are always undone.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Windows.Threading;

namespace PlatinumView
{
    /// <summary>
    /// Interaction logic for CommunicationTests.xaml
    /// </summary>
    public partial class CommunicationTests : Page, INotifyPropertyChanged
    {
        /// <summary>
        /// Obtained from the main window in the constructor and used only to mute sound while the
        /// page is shown and to unmute it afterwards.
        /// </summary>
        Main myInterface;
        /// <summary>
        /// Kept so the click handlers can ask the main window to switch frames; this page does no
        /// navigation itself.
        /// </summary>
        private Window1 myMainWindow;
        /// <summary>
        /// Shared singleton; its events drive every displayed value, and its buzzer is toggled from
        /// this page.
        /// </summary>
        private Joysticks myJoysticksManager = Joysticks.Instance;
        private Logs myLogs = Logs.Instance;

        /// <summary>
        /// Needs the main window both for navigation and to reach the interface used for muting.
        /// </summary>
        public CommunicationTests(Window1 mainWindow)
        {
            // Any exception thrown here, including the null check below, is logged instead of
            // rethrown, so construction completes even when it fails.
            try
            {
                if (mainWindow == null)
                {
                    // Thrown before InitializeComponent, so on a null window the page's controls
                    // are never created.
                    throw new Exception("The CommunicationTests page can't find the main window");
                }
                myMainWindow = mainWindow;
                // Read before InitializeComponent so myInterface is already set when the XAML is
                // built.
                myInterface = mainWindow.getInterface();
                this.InitializeComponent();
                // Reads the same Joysticks.Instance the field initializer already stored.
                myJoysticksManager = Joysticks.Instance;
            }
            catch (Exception excep)
            {
                // The full text from PlatinumTools.getEntireExceptionMessage is appended so the
                // log records the whole exception and not only its top message.
                myLogs.addLogEntry("CommunicationTests page cannot initialize! - " + PlatinumTools.getEntireExceptionMessage(excep), 1);
            }

        }

        /// <summary>
        /// Subscriptions are made on Loaded rather than in the constructor so that each one has a
        /// matching removal in PageUnloaded.
        /// </summary>
        private void PageLoaded(object sender, RoutedEventArgs e)
        {
            myJoysticksManager.JoysticksHardwareCommunicationsEstablished += new Joysticks.joysticksHardwareCommunicationsEstablishedHandler(joysticksHardwareCommunicationsEstablished);
            myJoysticksManager.JoysticksHardwareCommunicationsFailed += new Joysticks.joysticksHardwareCommunicationsFailedHandler(joysticksHardwareCommunicationsFailed);
            myJoysticksManager.SetCommandsPositionEvent += new Joysticks.setCommandsPositionEventHandler(setCommandsPositionEvent);
            // Sound stays muted until PageUnloaded turns it back on.
            myInterface.setTotalMute(true); // block any sound
            // Sets the starting value: if the hardware connection has not been initiated, the page
            // shows a failure until JoysticksHardwareCommunicationsEstablished arrives. Because
            // the setter is queued on the dispatcher, the new value is not readable until that
            // queued work runs.
            myComAccessFailed = !myJoysticksManager.isHardwareConnectionInitiated();
        }

        private void PageUnloaded(object sender, RoutedEventArgs e)
        {
            // Removal works with a new delegate instance because C# delegate equality compares
            // target and method, so it matches the handler added in PageLoaded.
            myJoysticksManager.JoysticksHardwareCommunicationsEstablished -= new Joysticks.joysticksHardwareCommunicationsEstablishedHandler(joysticksHardwareCommunicationsEstablished);
            myJoysticksManager.JoysticksHardwareCommunicationsFailed -= new Joysticks.joysticksHardwareCommunicationsFailedHandler(joysticksHardwareCommunicationsFailed);
            myJoysticksManager.SetCommandsPositionEvent -= new Joysticks.setCommandsPositionEventHandler(setCommandsPositionEvent);
            // Undoes the mute set in PageLoaded.
            myInterface.setTotalMute(false); // allow any sound
        }

        /// <summary>
        /// Click handler that returns to the admin frame through the main window.
        /// </summary>
        private void back_Click(object sender, RoutedEventArgs e)
        {
            myMainWindow.ShowAdminFrame();
        }

        /// <summary>
        /// Click handler that opens the joystick calibration frame through the main window.
        /// </summary>
        private void calibrationDisplay_Click(object sender, RoutedEventArgs e)
        {
            myMainWindow.ShowJoystickCalibrationFrame();
        }

        /// <summary>
        /// Dependency properties can only be set on the thread that owns the page, so the copy is
        /// queued on its dispatcher. BeginInvoke returns at once, so this handler never waits for
        /// the UI to update.
        /// </summary>
        private void setCommandsPositionEvent(object sender, CommandsPositionEventArgs pos)
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Refresh)(() =>
            {
                // pos is captured by the lambda, so the values are read when the queued work runs,
                // not when the event was raised.
                CommandsPosition param = pos.myParam;

                // Each setter raises its own PropertyChanged, so one report can raise a
                // notification for every property below, even for values that did not change.
                ColMaxPressed = param.colMaxPressed;
                ColMedPressed = param.colMedPressed;
                ColMinPressed = param.colMinPressed;
                compDownPressed = param.compressorDownPressed;
                compUpPressed = param.compressorUpPressed;
                // The source fields J1_DM to J4_DM feed the J1EnabledPressed to J4EnabledPressed
                // properties; the names differ, but each is copied one to one.
                J1EnabledPressed = param.J1_DM;
                J2EnabledPressed = param.J2_DM;
                J3EnabledPressed = param.J3_DM;
                J4EnabledPressed = param.J4_DM;
                // Joysticks 1, 2 and 4 report x and y; only joystick 3 also reports z.
                J1x = param.J1x;
                J1y = param.J1y;

                J2x = param.J2x;
                J2y = param.J2y;

                J3x = param.J3x;
                J3y = param.J3y;
                J3z = param.J3z;

                J4x = param.J4x;
                J4y = param.J4y;
                movePressed = param.movePressed;
                prepPressed = param.prepPressed;
                radPressed = param.radPressed;
                scopyPressed = param.scopyPressed;
                MicroPressed = param.microPressed;
                LIHPressed = param.LIHPressed;
                CenterPanelPressed = param.centerPanelPressed;
                CenterTiltingPressed = param.centerTiltingPressed;
                CenterTubePressed = param.centerTubePressed;
            }));
        }

        /// <summary>
        /// Can be called from any thread, because the myComAccessFailed setter queues its work on
        /// the dispatcher itself.
        /// </summary>
        private void joysticksHardwareCommunicationsFailed(object sender, EventArgs pos)
        {
            myComAccessFailed = true;
        }

        /// <summary>
        /// Clears the failure flag; in a sequence failed, established, failed the page ends up
        /// showing a failure.
        /// </summary>
        private void joysticksHardwareCommunicationsEstablished(object sender, EventArgs pos)
        {
            myComAccessFailed = false;
        }

        /// <summary>
        /// Raised by every property setter below as well as by the dependency property system, so
        /// bindings that listen to either see updates.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Registered without metadata, so each Int32 property starts at 0 and each bool property
        /// below starts at false until the first position report arrives.
        /// </summary>
        public static readonly DependencyProperty J1xProperty = DependencyProperty.Register("J1x", typeof(Int32), typeof(CommunicationTests));
        public static readonly DependencyProperty J1yProperty = DependencyProperty.Register("J1y", typeof(Int32), typeof(CommunicationTests));
        public static readonly DependencyProperty J2xProperty = DependencyProperty.Register("J2x", typeof(Int32), typeof(CommunicationTests));
        public static readonly DependencyProperty J2yProperty = DependencyProperty.Register("J2y", typeof(Int32), typeof(CommunicationTests));
        public static readonly DependencyProperty J3xProperty = DependencyProperty.Register("J3x", typeof(Int32), typeof(CommunicationTests));
        public static readonly DependencyProperty J3yProperty = DependencyProperty.Register("J3y", typeof(Int32), typeof(CommunicationTests));
        public static readonly DependencyProperty J3zProperty = DependencyProperty.Register("J3z", typeof(Int32), typeof(CommunicationTests));
        public static readonly DependencyProperty J4xProperty = DependencyProperty.Register("J4x", typeof(Int32), typeof(CommunicationTests));
        public static readonly DependencyProperty J4yProperty = DependencyProperty.Register("J4y", typeof(Int32), typeof(CommunicationTests));
        public static readonly DependencyProperty compUpPressedProperty = DependencyProperty.Register("compUpPressed", typeof(bool), typeof(CommunicationTests));
        public static readonly DependencyProperty compDownPressedProperty = DependencyProperty.Register("compDownPressed", typeof(bool), typeof(CommunicationTests));
        public static readonly DependencyProperty radPressedProperty = DependencyProperty.Register("radPressed", typeof(bool), typeof(CommunicationTests));
        public static readonly DependencyProperty scopyPressedProperty = DependencyProperty.Register("scopyPressed", typeof(bool), typeof(CommunicationTests));
        public static readonly DependencyProperty prepPressedProperty = DependencyProperty.Register("prepPressed", typeof(bool), typeof(CommunicationTests));
        public static readonly DependencyProperty movePressedProperty = DependencyProperty.Register("movePressed", typeof(bool), typeof(CommunicationTests));
        public static readonly DependencyProperty J3EnabledPressedProperty = DependencyProperty.Register("J3EnabledPressed", typeof(bool), typeof(CommunicationTests));
        public static readonly DependencyProperty J2EnabledPressedProperty = DependencyProperty.Register("J2EnabledPressed", typeof(bool), typeof(CommunicationTests));
        public static readonly DependencyProperty J1EnabledPressedProperty = DependencyProperty.Register("J1EnabledPressed", typeof(bool), typeof(CommunicationTests));
        public static readonly DependencyProperty J4EnabledPressedProperty = DependencyProperty.Register("J4EnabledPressed", typeof(bool), typeof(CommunicationTests));
        public static readonly DependencyProperty ColMaxPressedProperty = DependencyProperty.Register("ColMaxPressed", typeof(bool), typeof(CommunicationTests));
        public static readonly DependencyProperty ColMedPressedProperty = DependencyProperty.Register("ColMedPressed", typeof(bool), typeof(CommunicationTests));
        public static readonly DependencyProperty ColMinPressedProperty = DependencyProperty.Register("ColMinPressed", typeof(bool), typeof(CommunicationTests));
        public static readonly DependencyProperty CenterPanelPressedProperty = DependencyProperty.Register("CenterPanelPressed", typeof(bool), typeof(CommunicationTests));
        public static readonly DependencyProperty CenterTubePressedProperty = DependencyProperty.Register("CenterTubePressed", typeof(bool), typeof(CommunicationTests));
        public static readonly DependencyProperty CenterTiltingPressedProperty = DependencyProperty.Register("CenterTiltingPressed", typeof(bool), typeof(CommunicationTests));
        public static readonly DependencyProperty MicroPressedProperty = DependencyProperty.Register("MicroPressed", typeof(bool), typeof(CommunicationTests));
        public static readonly DependencyProperty LIHPressedProperty = DependencyProperty.Register("LIHPressed", typeof(bool), typeof(CommunicationTests));
        /// <summary>
        /// Backs the connection-failure flag, which has its own setter that defers the write to the
        /// dispatcher.
        /// </summary>
        public static readonly DependencyProperty myComAccessFailedProperty = DependencyProperty.Register("myComAccessFailed", typeof(bool), typeof(CommunicationTests));

        /// <summary>
        /// Raises PropertyChanged for the given name; the caller passes the same string used to
        /// register the matching dependency property.
        /// </summary>
        private void onPropertyChanged(String name)
        {
            // The handler is copied to a local so that an unsubscribe between the null check and
            // the call cannot lead to invoking null.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                // Sends this page as the sender so that listeners can read the new value back
                // through the getter.
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// Every property here follows one pattern: the getter reads the dependency property and
        /// the setter writes it, then raises PropertyChanged with no equality check. Setting J1x to
        /// 5 twice raises two notifications.
        /// </summary>
        public Int32 J1x
        {
            get { return (Int32)GetValue(J1xProperty); }
            set
            {
                SetValue(J1xProperty, value);
                onPropertyChanged("J1x");
            }
        }

        public Int32 J1y
        {
            get { return (Int32)GetValue(J1yProperty); }
            set
            {
                SetValue(J1yProperty, value);
                onPropertyChanged("J1y");
            }
        }

        public Int32 J2x
        {
            get { return (Int32)GetValue(J2xProperty); }
            set
            {
                SetValue(J2xProperty, value);
                onPropertyChanged("J2x");
            }
        }

        public Int32 J2y
        {
            get { return (Int32)GetValue(J2yProperty); }
            set
            {
                SetValue(J2yProperty, value);
                onPropertyChanged("J2y");
            }
        }

        public Int32 J3x
        {
            get { return (Int32)GetValue(J3xProperty); }
            set
            {
                SetValue(J3xProperty, value);
                onPropertyChanged("J3x");
            }
        }

        public Int32 J3y
        {
            get { return (Int32)GetValue(J3yProperty); }
            set
            {
                SetValue(J3yProperty, value);
                onPropertyChanged("J3y");
            }
        }
        /// <summary>
        /// The third axis, which exists only for joystick 3.
        /// </summary>
        public Int32 J3z
        {
            get { return (Int32)GetValue(J3zProperty); }
            set
            {
                SetValue(J3zProperty, value);
                onPropertyChanged("J3z");
            }
        }

        public Int32 J4x
        {
            get { return (Int32)GetValue(J4xProperty); }
            set
            {
                SetValue(J4xProperty, value);
                onPropertyChanged("J4x");
            }
        }
        public Int32 J4y
        {
            get { return (Int32)GetValue(J4yProperty); }
            set
            {
                SetValue(J4yProperty, value);
                onPropertyChanged("J4y");
            }
        }

        /// <summary>
        /// The bool properties from here down use the same pattern; each reflects one pressed or
        /// held state copied from CommandsPosition.
        /// </summary>
        public bool compUpPressed
        {
            get { return (bool)GetValue(compUpPressedProperty); }
            set
            {
                SetValue(compUpPressedProperty, value);
                onPropertyChanged("compUpPressed");
            }
        }
        public bool compDownPressed
        {
            get { return (bool)GetValue(compDownPressedProperty); }
            set
            {
                SetValue(compDownPressedProperty, value);
                onPropertyChanged("compDownPressed");
            }
        }
        public bool radPressed
        {
            get { return (bool)GetValue(radPressedProperty); }
            set
            {
                SetValue(radPressedProperty, value);
                onPropertyChanged("radPressed");
            }
        }
        public bool scopyPressed
        {
            get { return (bool)GetValue(scopyPressedProperty); }
            set
            {
                SetValue(scopyPressedProperty, value);
                onPropertyChanged("scopyPressed");
            }
        }
        public bool prepPressed
        {
            get { return (bool)GetValue(prepPressedProperty); }
            set
            {
                SetValue(prepPressedProperty, value);
                onPropertyChanged("prepPressed");
            }
        }
        public bool movePressed
        {
            get { return (bool)GetValue(movePressedProperty); }
            set
            {
                SetValue(movePressedProperty, value);
                onPropertyChanged("movePressed");
            }
        }
        /// <summary>
        /// Filled from param.J3_DM in setCommandsPositionEvent.
        /// </summary>
        public bool J3EnabledPressed
        {
            get { return (bool)GetValue(J3EnabledPressedProperty); }
            set
            {
                SetValue(J3EnabledPressedProperty, value);
                onPropertyChanged("J3EnabledPressed");
            }
        }
        public bool J2EnabledPressed
        {
            get { return (bool)GetValue(J2EnabledPressedProperty); }
            set
            {
                SetValue(J2EnabledPressedProperty, value);
                onPropertyChanged("J2EnabledPressed");
            }
        }
        public bool J1EnabledPressed
        {
            get { return (bool)GetValue(J1EnabledPressedProperty); }
            set
            {
                SetValue(J1EnabledPressedProperty, value);
                onPropertyChanged("J1EnabledPressed");
            }
        }
        public bool J4EnabledPressed
        {
            get { return (bool)GetValue(J4EnabledPressedProperty); }
            set
            {
                SetValue(J4EnabledPressedProperty, value);
                onPropertyChanged("J4EnabledPressed");
            }
        }
        /// <summary>
        /// The three Col properties are copied separately, so any combination of them can be true
        /// at the same time.
        /// </summary>
        public bool ColMaxPressed
        {
            get { return (bool)GetValue(ColMaxPressedProperty); }
            set
            {
                SetValue(ColMaxPressedProperty, value);
                onPropertyChanged("ColMaxPressed");
            }
        }
        public bool ColMedPressed
        {
            get { return (bool)GetValue(ColMedPressedProperty); }
            set
            {
                SetValue(ColMedPressedProperty, value);
                onPropertyChanged("ColMedPressed");
            }
        }
        public bool ColMinPressed
        {
            get { return (bool)GetValue(ColMinPressedProperty); }
            set
            {
                SetValue(ColMinPressedProperty, value);
                onPropertyChanged("ColMinPressed");
            }
        }
        /// <summary>
        /// The three Center properties are filled from the matching center fields of
        /// CommandsPosition.
        /// </summary>
        public bool CenterPanelPressed
        {
            get { return (bool)GetValue(CenterPanelPressedProperty); }
            set
            {
                SetValue(CenterPanelPressedProperty, value);
                onPropertyChanged("CenterPanelPressed");
            }
        }
        public bool CenterTubePressed
        {
            get { return (bool)GetValue(CenterTubePressedProperty); }
            set
            {
                SetValue(CenterTubePressedProperty, value);
                onPropertyChanged("CenterTubePressed");
            }
        }
        public bool CenterTiltingPressed
        {
            get { return (bool)GetValue(CenterTiltingPressedProperty); }
            set
            {
                SetValue(CenterTiltingPressedProperty, value);
                onPropertyChanged("CenterTiltingPressed");
            }
        }
        /// <summary>
        /// Filled from param.microPressed; only the first letter's case differs.
        /// </summary>
        public bool MicroPressed
        {
            get { return (bool)GetValue(MicroPressedProperty); }
            set
            {
                SetValue(MicroPressedProperty, value);
                onPropertyChanged("MicroPressed");
            }
        }
        public bool LIHPressed
        {
            get { return (bool)GetValue(LIHPressedProperty); }
            set
            {
                SetValue(LIHPressedProperty, value);
                onPropertyChanged("LIHPressed");
            }
        }

        /// <summary>
        /// Unlike the other properties, the setter defers both the write and the notification to
        /// the dispatcher, so it can be called from event handlers on any thread.
        /// </summary>
        public bool myComAccessFailed
        {
            // The getter reads at once, so right after a set it can still return the previous
            // value until the queued delegate runs.
            get { return (bool)GetValue(myComAccessFailedProperty); }
            set
            {
                // Send is the highest dispatcher priority, so this update runs before queued
                // position refreshes that use Normal priority.
                Dispatcher.BeginInvoke(DispatcherPriority.Send, (Refresh)(() =>
               {
                   SetValue(myComAccessFailedProperty, value);
                   onPropertyChanged("myComAccessFailed");
               }));
            }
        }

        /// <summary>
        /// A parameterless delegate type; BeginInvoke takes a Delegate, so each lambda is cast to
        /// Refresh to give it a concrete type.
        /// </summary>
        private delegate void Refresh();

        /// <summary>
        /// Toggles the buzzer through the Joysticks singleton; the page keeps no record of the
        /// buzzer state, so each click only switches it.
        /// </summary>
        private void switchBuzzerStatus(object sender, RoutedEventArgs e)
        {
            myJoysticksManager.switchBuzzer();
        }

    }
}
