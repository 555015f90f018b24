/*
 * A WPF page for viewing and saving the calibration of four joysticks plus a maximum jog
 * percentage. On load, it takes the manager's current calibration, or the stored one if there is
 * none, and spreads it over four calibration grids. Saving collects the grids into one
 * JoysticksCalibration held in cali, disables Back and Save, subscribes to the manager's
 * JoysticksHardwareCommunicationsFailed event and closes the COM link. When that event arrives,
 * the handler moves to the UI thread, unsubscribes, writes cali, reopens the port, returns to the
 * admin frame and re-enables the buttons.
 */
using System;
using System.ComponentModel;
using System.Windows;

using System.Windows.Controls;

using System.Windows.Threading;
using System.ServiceModel;


namespace PlatinumView
{
    /// <summary>
    /// Page to configure Joysticks calibration parameters
    /// </summary>
    [CallbackBehavior(UseSynchronizationContext = false)]
    public partial class JoystickCalibration2 : Page, INotifyPropertyChanged
    {

        //window handler
        private Window1 myMainWindow;
        /// <summary>
        /// The calibration shown on load; it is read only by setCurrentConfiguration.
        /// </summary>
        private JoysticksCalibration defaultCalibration;
        /// <summary>
        /// Holds the calibration built in save_Click until updateCalibration writes it, after the
        /// hardware event fires.
        /// </summary>
        private JoysticksCalibration cali;
        /// <summary>
        /// Gives the lambda in updateCalibration a concrete delegate type, which
        /// Dispatcher.BeginInvoke needs.
        /// </summary>
        delegate void Refresh();
        //Joysicks Mangement
        private Joysticks myJoysticksManager = Joysticks.Instance;
        private Logs myLogs = Logs.Instance;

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


        //dependency properties
        public static readonly DependencyProperty MaximumPercentageProperty = DependencyProperty.Register("MaximumPercentage", typeof(UInt16), typeof(JoystickCalibration2));

        public UInt16 MaximumPercentage
        {
            get
            {
                return (UInt16)GetValue(MaximumPercentageProperty);
            }
            set
            {
                SetValue(MaximumPercentageProperty, value);
                onPropertyChanged("MaximumPercentage");
            }
        }

        /// <summary>
        /// A null mainWindow is only logged. The exception is caught below, InitializeComponent is
        /// skipped, and the page is returned without its controls built.
        /// </summary>
        public JoystickCalibration2(Window1 mainWindow)
        {
            try
            {
                if (mainWindow == null)
                {
                    Exception initializationException = new Exception("The JoysticksCalibration page can't find the main window");
                    throw initializationException;
                }
                else
                {
                    this.myMainWindow = mainWindow;


                    InitializeComponent();
                    myJoysticksManager = Joysticks.Instance;
                }
            }
            catch (Exception exp)
            {
                this.myLogs.addLogEntry("Joysticks calibration page cannot initialize! - " + PlatinumTools.getEntireExceptionMessage(exp), EventTypes.error);
            }
        }

        /// <summary>
        /// Runs each time the page loads, so the status text is cleared and the grids are refilled
        /// on every visit. If both calibration sources return null, setCurrentConfiguration throws,
        /// and the error is logged here.
        /// </summary>
        private void onPageLoaded(object sender, RoutedEventArgs e)
        {
            try
            {
                this.statusLabel.Content="";
                this.myLogs.addLogEntry("User entered joysticks calibration page", EventTypes.information);
                // Until the joysticks link has loaded a calibration, the one in joysticksCalibration.xml is shown.
                defaultCalibration =  myJoysticksManager.getCurrentJoysticksCalibration() ?? myJoysticksManager.getCalibration();
                this.setCurrentConfiguration();
            }
            catch (Exception exp)
            {
                myLogs.addLogEntry("Unable to load joysticks calibration page - " + PlatinumTools.getEntireExceptionMessage(exp), EventTypes.error);
            }
            
        }

        

        

        private void setCurrentConfiguration()
        {
            // Each grid receives its own joystick's section; joystick 3's section is passed to a
            // grid that accepts a three-axis calibration.
            this.genericCalibrationJoystickGrid1.setConfiguration(defaultCalibration.J1Calibration);
            this.genericCalibrationJoystickGrid2.setConfiguration(defaultCalibration.J2Calibration);
            this.genericCalibrationJoystickGrid3.setConfiguration(defaultCalibration.J3Calibration);
            this.genericCalibrationJoystickGrid4.setConfiguration(defaultCalibration.J4Calibration);
            this.MaximumPercentage = defaultCalibration.maximumPercentageJog;
        }

        /*
         * 
         * Back to admin menu
         */
        private void back_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            myMainWindow.ShowAdminFrame();
        }

        private void communicationTestsDisplay_Click(object sender, RoutedEventArgs e)
        {
            //load the test page
            myMainWindow.ShowTestFrame();

        }

        /// <summary>
        /// If any grid is invalid, getConfiguration throws before the buttons are disabled, so the
        /// catch returns with the page still editable and nothing sent.
        /// </summary>
        private void save_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | JoystickCalibration2 | Control | save_Click");
                // Get the calibration parameters to write to the hardware
                TwoAxisJoysticksCalibration J1Calibration = genericCalibrationJoystickGrid1.getConfiguration();
                TwoAxisJoysticksCalibration J2Calibration = genericCalibrationJoystickGrid2.getConfiguration();
                ThreeAxisJoysticksCalibration J3Calibration = genericCalibrationJoystickGrid3.getConfiguration();                
                TwoAxisJoysticksCalibration J4Calibration = genericCalibrationJoystickGrid4.getConfiguration();

                // A new object is built on every save, so a later save cannot change what an
                // earlier pending write refers to.
                cali = new JoysticksCalibration();
                cali.J1Calibration= J1Calibration;
                cali.J2Calibration = J2Calibration;
                cali.J3Calibration = J3Calibration;
                cali.J4Calibration = J4Calibration;
                cali.maximumPercentageJog = this.MaximumPercentage;

                
                Back.IsEnabled = false;
                this.saveButton.IsEnabled = false;
                // The subscription is made before closeCOM, so an event raised during that call is
                // not missed. The calibration is written only when this event arrives, not here.
                myJoysticksManager.JoysticksHardwareCommunicationsFailed +=
                    new Joysticks.joysticksHardwareCommunicationsFailedHandler(updateCalibration);
                this.statusLabel.Content = "Saving calibration parameters, please wait...";
                myJoysticksManager.closeCOM();

            }
            catch (Exception)
            {
                return;
            }
        }

        private void updateCalibration(object sender, EventArgs e)
        {           
            // The event may be raised off the UI thread, so the handler queues its work on the
            // page's Dispatcher before touching controls.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Refresh)(() =>
                   {
                     
                       // Removing a new delegate works because delegates compare equal by target
                       // and method. Without this, each save would add another handler, and one
                       // event would write the calibration several times.
                       this.myJoysticksManager.JoysticksHardwareCommunicationsFailed -=
                    new Joysticks.joysticksHardwareCommunicationsFailedHandler(updateCalibration);
                       // The order is write first, then reopen the port, then leave for the admin
                       // frame.
                       this.updateCalibration();
                       myJoysticksManager.openPort();
                       myMainWindow.ShowAdminFrame();
                       Back.IsEnabled = true;
                       this.saveButton.IsEnabled = true;
                       Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | JoystickCalibration2 | View | Back.IsEnabled = true");
                       Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | JoystickCalibration2 | View | saveButton.IsEnabled = true");
                   }));
        }

        private void updateCalibration()
        {
            myJoysticksManager.setJoysticksCalibration(cali);
        }
      
    }
}
