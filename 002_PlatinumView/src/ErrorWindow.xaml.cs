/*
 * A popup window for errors, warnings and questions, built from integer codes for buttons, icon
 * and modality. The constructor looks up its icons in application resources, attaches itself to
 * the main window when there is one, and picks which buttons show. display() either shows it
 * non-modally, disabling the main window, or shows it as a dialog. In the dialog case it turns
 * DialogResult into a Results code and raises ResultAvailable. On close it restores the main
 * window and asks PopupWindowsManager for the next queued popup.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace PlatinumView
{
    public partial class ErrorWindow : Window, INotifyPropertyChanged
    {
        //buts = integer 0 to 4
        //0 -> Only OK button
        //1 -> CANCEL button
        //2 -> YES and NO buttons
        //3 -> Only OK button
        //4 -> no button

        //icon = integer 0 to 2
        //0 -> attention icon   1-> unableToStart Icon    2 -> info Icon

        //kindOfPopup 4 and 6 -> non modal popup
        public static class Buttons
        {
            public const int Cancel = 1;
            public const int YesNo = 2;
            public const int OK = 3;
            public const int None = 4;
        }

        public static class Icons
        {
            public const int Attention = 0;
            public const int UnableToStart = 1;
            public const int Info = 2;
        }

        public static class PopupKinds
        {
            public const int NonModal = 4;
            public const int Modal = 5;
        }

        // Codes sent by ResultAvailable (see display())
        public static class Results
        {
            public const int OK = 1;
            public const int Yes = 2;
            public const int No = 3;
            public const int Cancel = 4;
            public const int NotDisplayed = 5;
        }

        /// <summary>
        /// Holds the Buttons, Icons and PopupKinds codes as passed in; display() and Equals read
        /// them later.
        /// </summary>
        public int buttons;
        public int icon;
        public int popupKind;

        public delegate void ResultAvailableHandler(object sender, IntEventArgs e);
        public event ResultAvailableHandler ResultAvailable;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Starts at 0, and for button codes other than 1, 2 and 3 display() never assigns it, so
        /// ResultAvailable then carries 0.
        /// </summary>
        private int myResult;
        private BitmapImage error;
        private BitmapImage warning;
        private BitmapImage info;

        private App myApp = (App)App.Current;

        /// <summary>
        /// Resource lookup and Owner are set before InitializeComponent; the XAML-dependent parts
        /// (stretcher, buttons, image, labels) only after it.
        /// </summary>
        public ErrorWindow(int buts, int errorIcon, string message, string title, int kindOfPopup)
        {
            // FindResource throws when a key is missing; the empty catch leaves the remaining
            // images null, and the icon checks below then leave image1 without a source.
            try
            {
                error = (BitmapImage)Application.Current.FindResource("unableToStartImage");
                warning = (BitmapImage)Application.Current.FindResource("attentionImage");
                info = (BitmapImage)Application.Current.FindResource("infoIcon");
            }
            catch (Exception)
            {
            }



            // Without a main window there is no owner to centre on, so the popup is pinned to the
            // screen's top-left corner.
            if (myApp.getMainWindow() != null)
            {
                this.Owner = myApp.getMainWindow();
            }
            else
            {
                this.WindowStartupLocation = WindowStartupLocation.Manual;
                this.Top = 0.0;
                this.Left = 0.0;
            }

            InitializeComponent();
            // Makes the popup half the configured screen width, e.g. 1920 gives 960; with no width
            // setting the XAML width stays.
            if (myApp.settings.resolutionWidth != null)
            {
                this.stretcher.Width = Convert.ToInt32(myApp.settings.resolutionWidth / 2.0);
            }

            buttons = buts;
            icon = errorIcon;
            this.popupKind = kindOfPopup;
            this.ErrorText = message;
            this.Title = title;
            this.KeyDown += KeyboardPress;
            this.KeyUp += KeyboardRelease;

            // Codes 1 and 3 both show only okButton; updateUILang then relabels it Cancel for code
            // 1. Code 0 and unlisted codes leave the XAML default visibilities.
            if (buttons == 2)
            {
                yesButton.Visibility = Visibility.Visible;
                noButton.Visibility = Visibility.Visible;
                okButton.Visibility = Visibility.Hidden;
            }
            else if (buttons == 3 || buttons == 1)
            {
                yesButton.Visibility = Visibility.Hidden;
                noButton.Visibility = Visibility.Hidden;
                okButton.Visibility = Visibility.Visible;
            }
            else if (buttons == 4 )
            {
                yesButton.Visibility = Visibility.Hidden;
                noButton.Visibility = Visibility.Hidden;
                okButton.Visibility = Visibility.Hidden;
            }

            if (icon == 1 && error != null)
            {
                this.image1.Source = error;
            }
            else if (icon == 0 && warning != null)
            {
                this.image1.Source = warning;
            }
            else if (icon == 2 && info != null)
            {
                this.image1.Source = info;
            }

            // Passes the button code so that code 1's single button is relabelled as Cancel.
            updateUILang(buttons);
        }

        private void onPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        public void display()
        {
            //update UI 
            if (Convert.ToBoolean(myApp.settings.ShowAnimations) && myApp.MainWindow != null && myApp.MainWindow.GetType() == typeof(Window1))
            {
                // Dimming only happens when animations are on and the main window is a Window1;
                // windowClosed restores opacity 1.
                myApp.MainWindow.Opacity = 0.7;
            }

            //Show popup
            if (popupKind==4||popupKind==6)
            {
                // Non-modal kinds 4 and 6 return at once: no result code is computed and
                // ResultAvailable is not raised.
                if (myApp.MainWindow != null)
                    myApp.MainWindow.IsEnabled = false;
                Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | ErrorWindow | View | myApp.MainWindow.IsEnabled = false");
                this.Show();
            }
            else
            {
                // Blocks until the window closes; okButton_Click and yesButton_Click set true,
                // noButton_Click sets false.
                bool? dialogResult = this.ShowDialog();

                // Mapping to Results: YesNo gives true→2, false→3, null→5. OK gives true→1,
                // otherwise 5. Cancel gives true→4 because its button is okButton, otherwise 5.
                if (buttons == 2)
                {
                    if (dialogResult != null && Convert.ToBoolean(dialogResult) == true)
                    {
                        myResult = 2; //2 means YES chosen
                    }
                    else if (dialogResult != null && Convert.ToBoolean(dialogResult) == false)
                    {
                        myResult = 3; //3 means NO chosen
                    }
                    else
                    {
                        myResult = 5; //5 means - popup not displayed
                    }
                }
                else if (buttons == 3)
                {
                    if (dialogResult != null && Convert.ToBoolean(dialogResult) == true)
                    {
                        myResult = 1; //1 means OK chosen
                    }
                    else
                    {
                        myResult = 5; //5 means - popup not displayed
                    }
                }
                else if (buttons == 1)
                {
                    if (dialogResult != null && Convert.ToBoolean(dialogResult) == true)
                    {
                        myResult = 4; //4 means Cancel chosen
                    }
                    else
                    {
                        myResult = 5; //5 means - popup not displayed
                    }
                }

                Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | ErrorWindow | Control | ResultAvailable(" + myResult.ToString() + ")");
                if (ResultAvailable != null)
                {
                    ResultAvailable(this, new IntEventArgs(myResult));
                }
            }//end else
        }//end display

        /// <summary>
        /// Treats two popups as equal when modality, text, title, button code and icon code all
        /// match.
        /// </summary>
        public bool Equals(ErrorWindow w)
        {
            return
            (
                (w.popupKind == this.popupKind) &&
                (w.ErrorText == this.ErrorText) &&
                (w.Title == this.Title) &&
                (w.buttons == this.buttons) &&
                (w.icon == this.icon)
            );
        }

        /// <summary>
        /// Key events go to the JoysticksSimulator2 singleton, so keyboard input is handled there
        /// while this popup has focus.
        /// </summary>
        private static void KeyboardPress(object sender, KeyEventArgs e)
        {
            JoysticksSimulator2.Instance.KeyboardPress(sender, e);
        }

        private static void KeyboardRelease(object sender, KeyEventArgs e)
        {
            JoysticksSimulator2.Instance.KeyboardRelease(sender, e);
        }

        /// <summary>
        /// Takes button texts from the loaded language settings, falling back to fixed English
        /// labels when there are none.
        /// </summary>
        private void updateUILang(int buts)
        {
            if (myApp.myLanguageSettings != null)
            {
                this.yesButton.Content = myApp.myLanguageSettings.traductions.yesButton;
                this.noButton.Content = myApp.myLanguageSettings.traductions.noButton;
                this.okButton.Content = myApp.myLanguageSettings.traductions.okButton;
                if (buts == 1)
                {
                    this.okButton.Content = myApp.myLanguageSettings.traductions.cancelButton;
                }
            }
            else
            {
                this.yesButton.Content = "YES";
                this.noButton.Content = "NO";
                this.okButton.Content = "OK";
                if (buts == 1)
                {
                    this.okButton.Content = "CANCEL";
                }
            }
        }

        /// <summary>
        /// Closing with DialogResult true is what display() reads as OK for code 3 and as Cancel
        /// for code 1.
        /// </summary>
        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        private void yesButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        private void noButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        public static readonly DependencyProperty ErrorTextProperty =
            DependencyProperty.Register("ErrorText", typeof(String), typeof(ErrorWindow));

        /// <summary>
        /// The constructor sets this wrapper, so the message both reaches the dependency property
        /// and raises PropertyChanged.
        /// </summary>
        public String ErrorText
        {
            get { return (String)GetValue(ErrorTextProperty); }
            set
            {
                SetValue(ErrorTextProperty, value);
                onPropertyChanged("ErrorText");
            }
        }

        /// <summary>
        /// Runs for both modal and non-modal popups. It undoes the dimming, returns keyboard focus
        /// to the main window and then triggers the next queued popup.
        /// </summary>
        private void windowClosed ( object sender, EventArgs e )
        {
            if (myApp.MainWindow != null)
            {
                myApp.MainWindow.Opacity = 1;
                Keyboard.Focus(myApp.MainWindow);
            }
            PopupWindowsManager.Instance.displayNextPopup();
       
        }

        private void sizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (myApp.settings.resolutionHeight != null)
            {
                // Re-centres vertically whenever the size changes: a 1080 screen height and 300
                // actual height give Top = (1080 − 300) / 2 = 390.
                this.Top = Convert.ToInt32((Convert.ToInt32(myApp.settings.resolutionHeight) - this.ActualHeight) / 2);
            }
        }
    }
}
