/*
 * Runs the page shown while this console is asleep. A button sends a request to the other console
 * through the OtherConsoleManager singleton, and a 10-second one-shot timer watches for the
 * answer. A success with method id 0 clears the error text and starts the timer; a
 * SleepAnswerReceived answer stops it. If the timer elapses first, the page logs a timeout and
 * shows ET102. Callbacks from the other console and the timer are posted to the page's Dispatcher
 * before they touch controls, and DisplayLoading tells the owner when to show or hide a loading
 * indicator.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System;
using System.Timers;

namespace PlatinumView
{
    /// <summary>
    /// Logique d'interaction pour SleepingConsolePage.xaml
    /// </summary>
    public partial class SleepingConsolePage : Page, INotifyPropertyChanged
    {

        #region attributes
        private App myApp = (App)Application.Current;
        private Logs myLogs = Logs.Instance;

        private OtherConsoleManager distantConsole = OtherConsoleManager.Instance;

        private PlatinumTimer waitTimer = new PlatinumTimer();

        /// <summary>
        /// Parameterless delegate type that wraps the lambdas passed to Dispatcher.BeginInvoke,
        /// which takes a Delegate rather than a lambda.
        /// </summary>
        private delegate void Refresh();

        #endregion
        #region constructor
        public SleepingConsolePage(Window1 mainWindow)
        {
            try
            {
                if (mainWindow == null)
                    throw new Exception("The APRSelectionPage page can't find the main window");

                // The constructor replaces the field's timer with one set up as a 10-second
                // one-shot. With AutoReset false it fires once per Start and must be started again
                // for the next wait.
                this.waitTimer = new PlatinumTimer();
                this.waitTimer.Interval = 10000;// in ms
                this.waitTimer.AutoReset = false;
                this.waitTimer.Elapsed += new ElapsedEventHandler(this.waitTimerEnded);
                
                InitializeComponent();

                //setting update
                this.myApp.SettingsChanged += new App.SettingsChangedHandler(this.widgetsDependance_Settings);

                this.distantConsole.DistantConsoleError += new OtherConsoleManager.DistantConsoleErrorHandler(this.distantConsoleError);
                this.distantConsole.DistantConsoleSuccess += new OtherConsoleManager.DistantConsoleSuccessHandler(this.distantConsoleSuccess);
                // The other console's answer to the wake request: true while it waits for its
                // joysticks to be released, false once it has answered (the wake follows).
                this.distantConsole.SleepAnswerReceived += (s, answer) => this.wakeReceived(answer.myParam);
                // Applies the current language once at construction; later changes arrive through
                // SettingsChanged.
                this.synchrone_Settings();

            }
            catch (Exception ex)
            {
                this.myLogs.addLogEntry("Unable to initialize SleepingConsolePage - " + PlatinumTools.getEntireExceptionMessage(ex), EventTypes.error);
            }
        }
        private void widgetsDependance_Settings(object sender, EventArgs e)
        {
            // The refresh is routed through UIThreadExecution so that statusLabel is updated on
            // the UI thread, whatever thread raised SettingsChanged.
            PlatinumTools.UIThreadExecution(DispatcherPriority.Normal,
                new Refresh(delegate
                {
                    synchrone_Settings();
                }));
        }
        private void synchrone_Settings()
        {
            this.updateUILang();
        }
        #endregion
        #region distantConsoleStatus
        /// <summary>
        /// String dependency property; its setter also writes a trace line through
        /// onPropertyChanged when there is a listener.
        /// </summary>
        public static readonly DependencyProperty openedPopupProperty = DependencyProperty.Register("openedPopup",
                typeof(string), typeof(SleepingConsolePage));
        public string openedPopup
        {
            get { return (string)GetValue(openedPopupProperty); }
            set
            {
                this.SetValue(openedPopupProperty, value);
                this.onPropertyChanged("openedPopup", value);
            }
        }
        #endregion
        #region distantConsole

        private void distantConsoleError(object sender, ObjectEventArgs<WCFServiceException> e)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Refresh(() =>
            {
                // Only service method id 0 is handled; errors for other ids are ignored here.
                switch (e.myParam.serviceMethodID)
                {
                    case 0:
                        this.myLogs.addLogEntry("Unable to open distantConsole proxy - " + PlatinumTools.getEntireExceptionMessage(e.myParam.e), EventTypes.error);
                        // Hides the loading indicator that the button click showed, before
                        // displaying ET101.
                        if (this.DisplayLoading != null)
                            this.DisplayLoading(this, new BoolEventArgs(false));
                        setTextBlockContent(errorLabel, "ET101 : " + this.myApp.myLanguageSettings.traductions.distantConsoleCommunicationError);

                        break;
                }
            }));
        }

        /// <summary>
        /// Static, so any handler can use it. Each text change is also written to the UI trace with
        /// a millisecond timestamp, the page name and the control's Name.
        /// </summary>
        private static void setTextBlockContent(TextBlock display, string message)
        {
            display.Text = message;
            Logs.Instance.writeUITrace(System.DateTime.Now.ToString("HH:mm:ss.fff") + " | SleepingConsolePage | View | " + display.Name + ".Text = " + display.Text);
        }

        private void distantConsoleSuccess(object sender, IntEventArgs e)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Refresh(() =>
            {
                switch (e.myParam)
                {
                    case 0:
                        setTextBlockContent(this.errorLabel, "");

                        // No Start is issued while the timer runs, so a second success does not
                        // extend the wait; the 10 seconds count from the first one.
                        if (!this.waitTimer.Enabled)
                            this.waitTimer.Start();
                        break;
                }
            }));
        }
        #endregion

        #region UI
        private void updateUILang()
        {
            this.statusLabel.Text = this.myApp.myLanguageSettings.traductions.sleepingConsoleExplanations;
        }
        public void wakeReceived(bool waitingForJoysticksReleased)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Refresh(() =>
            {
                // Stopping first means an answer that arrives in time cancels the pending ET102
                // timeout.
                if (this.waitTimer.Enabled)
                    this.waitTimer.Stop();

                // True shows the joystick message and false clears the label; neither branch hides
                // the loading indicator.
                if (waitingForJoysticksReleased)
                {
                    setTextBlockContent(this.errorLabel, this.myApp.myLanguageSettings.traductions.sleepingConsoleJoysticks);
                }
                else
                {
                    setTextBlockContent(this.errorLabel, "");
                }

            }));
        }
        #endregion
        #region timerFunctions

        private void waitTimerEnded(object sender, EventArgs eArgs)
        {
            // Posted to the Dispatcher like the other callbacks, since it updates errorLabel.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Refresh(() =>
            {
                this.myLogs.addLogEntry("distantConsole answer timeout", EventTypes.error);
                if (this.DisplayLoading != null)
                    this.DisplayLoading(this, new BoolEventArgs(false));
                setTextBlockContent(this.errorLabel, "ET102 : " + this.myApp.myLanguageSettings.traductions.distantConsoleTimeoutError);
            }));
        }
        #endregion

        #region WindowsCallbacks
        public delegate void DisplayLoadingHandler(object sender, BoolEventArgs e);
        public event DisplayLoadingHandler DisplayLoading;

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Shows the loading indicator, then calls sleep(false) on the other console. The
            // outcome returns through the success or error handlers wired in the constructor.
            Logs.Instance.writeUITrace(System.DateTime.Now.ToString("HH:mm:ss.fff") + " | SleepingConsolePage | Control | Button_Click");
            if (this.DisplayLoading != null)
                this.DisplayLoading(this, new BoolEventArgs(true));
            this.distantConsole.sleep(false);
        }
        private void pageUnloaded(object sender, RoutedEventArgs e)
        {
            // Leaving the page clears the loading indicator so it does not stay on screen when no
            // answer came.
            if (this.DisplayLoading != null)
                this.DisplayLoading(this, new BoolEventArgs(false));
        }

        private void pageLoaded(object sender, RoutedEventArgs e)
        {

        }

        #endregion

        #region INotifyPropertyChanged Members
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Propriété modifiée
        /// </summary>
        /// <param name="name">Nom de la propriété modifiée</param>
        private void onPropertyChanged(string name, object value)
        {
            // Copied to a local so an unsubscribe between the check and the call cannot leave it
            // null. The trace line is written only when there is a subscriber.
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
                Logs.Instance.writeUITrace(System.DateTime.Now.ToString("HH:mm:ss.fff") + " | SleepingConsolePage | View | " + name + "=" + value);
            }
        }

        #endregion
    }
}
