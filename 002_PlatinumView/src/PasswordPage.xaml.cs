using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;

namespace PlatinumView
{
    /// <summary>
    /// Interaction logic for passwordpage.xaml
    /// </summary>
    public partial class PasswordPage : Page
    {
        /// <summary>
        /// Application reference
        /// </summary>
        App myApp = (App)App.Current;
        /// <summary>
        /// Logs singleton
        /// </summary>
        Logs myLogs = Logs.Instance;
        /// <summary>
        /// Main window reference
        /// </summary>
        Window1 myMainWindow;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="mainWindow">Main window reference</param>
        public PasswordPage(Window1 mainWindow)
        {
            try
            {
                if (mainWindow == null)
                    throw new Exception("The password page can't find the main window");
                myMainWindow = mainWindow;
                InitializeComponent();

                // Create an timer to have the current Time
                DispatcherTimer clockTimer = new DispatcherTimer(DispatcherPriority.Normal);
                clockTimer.Tick += new EventHandler(increaseTime);
                clockTimer.Interval = new TimeSpan(0, 0, 1);
                clockTimer.Start();
            }
            catch (Exception e)
            {
                myLogs.addLogEntry("Password page cannot initialize! - " + PlatinumTools.getEntireExceptionMessage(e), EventTypes.error);
            }
        }

        /// <summary>
        /// Increase the time to know the current time
        /// </summary>
        /// <param name="sender">Object that send the event</param>
        /// <param name="e">Event parameters</param>
        private void increaseTime(object sender, EventArgs e)
        {
            timeLabel.Content = DateTime.Now.ToString("HH:mm:ss");
        }

        /// <summary>
        /// Event that is fired when the page is loaded
        /// </summary>
        /// <param name="sender">Object that send the event</param>
        /// <param name="e">Event parameters</param>
        private void onPageLoaded(object sender, RoutedEventArgs e)
        {
            // hide the error message
            passwordError.Visibility = Visibility.Hidden;
            this.myKeyboard.Visibility = Visibility.Hidden;

            //checks if a password has been set up for the referent user
            string actualPassword = myApp.settings.referentPassword;

            // user can not be referent if no password has been set: the user is technician
            if (string.IsNullOrEmpty(actualPassword))
            {
                referentPanel.Visibility = Visibility.Collapsed;
                this.ingeID.IsChecked = false;
                this.techID.IsChecked = true;
            }
            else
            {
                referentPanel.Visibility = Visibility.Visible;
                this.ingeID.IsChecked = true;
                this.techID.IsChecked = false;
            }
        }

        /// <summary>
        /// Event on OK button press
        /// </summary>
        /// <param name="sender">Object that send the event</param>
        /// <param name="e">Event parameters</param>
        private void ok_Click(object sender, RoutedEventArgs e)
        {
            string passwordTyped = passwordBox.Password;
            string hashedPasswordTyped = PlatinumTools.getMD5Hash(passwordTyped);
            // developer password: its hash is the administration hash of the settings; an empty one keeps this login closed
            if (!String.IsNullOrEmpty(myApp.settings.hashedAdministrationPassword) && hashedPasswordTyped.Equals(myApp.settings.hashedAdministrationPassword))
            {
                Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | PasswordPage | Control | Logged as a developper");
                myApp.loggedAs(2);
                myMainWindow.ShowAdminFrame();
                return;
            }

            string actualPassword = null;

            if (Convert.ToBoolean(this.ingeID.IsChecked))
            {
                actualPassword = myApp.settings.referentPassword;
                // Password hashed concatenated with an other String (hashed too)
                string a = PlatinumTools.getMD5Hash("hashedAdministrationPassword");
                hashedPasswordTyped = a + hashedPasswordTyped;
                hashedPasswordTyped = PlatinumTools.getMD5Hash(hashedPasswordTyped);
            }
            else if (Convert.ToBoolean(this.techID.IsChecked))
            {
                actualPassword = myApp.settings.technicianPassword;
                string a = PlatinumTools.getMD5Hash("hashedTechnicianPassword");
                hashedPasswordTyped = a + hashedPasswordTyped;
                hashedPasswordTyped = PlatinumTools.getMD5Hash(hashedPasswordTyped);
            }

            if (actualPassword == null || !actualPassword.Equals(hashedPasswordTyped))
            {
                passwordError.Visibility = Visibility.Visible;
                return;
            }

            if (Convert.ToBoolean(this.ingeID.IsChecked))
            {
                myApp.loggedAs(0);
                Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | PasswordPage | Control | Logged as a referent user");
            }
            else if (Convert.ToBoolean(this.techID.IsChecked))
            {
                myApp.loggedAs(1);
                Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | PasswordPage | Control | Logged as a technician");
            }

            myMainWindow.ShowAdminFrame();
        }

        /// <summary>
        /// Event on cancel button press
        /// </summary>
        /// <param name="sender">Object that send the event</param>
        /// <param name="e">Event parameters</param>
        private void cancel_Click(object sender, RoutedEventArgs e)
        {
            myMainWindow.ShowMainFrame();
        }

        /// <summary>
        /// Event when the password box has the cursor on it
        /// </summary>
        /// <param name="sender">Object that send the event</param>
        /// <param name="e">Event parameters</param>
        private void passwordBox_GotFocus(object sender, RoutedEventArgs e)
        {
            passwordError.Visibility = Visibility.Hidden;
            this.myKeyboard.setFocusOn(passwordBox);
        }

        private void idQuery(object sender, MouseButtonEventArgs e)
        {
            ToggleButton tog = sender as ToggleButton;

            if (tog.Equals(this.techID))
            {
                this.techID.IsChecked = true;
                this.ingeID.IsChecked = false;
            }

            else if (tog.Equals(this.ingeID))
            {
                this.techID.IsChecked = false;
                this.ingeID.IsChecked = true;
            }

            passwordError.Visibility = Visibility.Hidden;
            e.Handled = true;
        }
    }
}
