/*
 * Edits a caller's TextBox in a dialog with an on-screen keyboard. The constructor copies the
 * caller's text into the dialog's own box, and only the OK button writes it back. If a main window
 * exists, it becomes the owner and is dimmed while the dialog is open when animations are enabled.
 */
using System;
using System.Windows;
using System.Windows.Controls;
 
namespace PlatinumView
{
    /// <summary>
    /// Interaction logic for TextBoxFillWindow.xaml
    /// </summary>
    public partial class TextBoxFillWindow : Window
    {
        /// <summary>
        /// Private variable to load instance's settings
        /// </summary>
        private App myApp = (App)App.Current;
 
        /// <summary>
        /// Allows to access main window back texture in order to change opacity according to settings
        /// </summary>
        public Window1 myBackgroundWindow;
 
        /// <summary>
        /// TextBox to set on
        /// </summary>
        private TextBox toFillTextBox;
 
        /// <summary>
        /// Constructor of TextBoxFillWindow
        /// </summary>
        public TextBoxFillWindow(TextBox toFill, bool numericOnly, bool setDefaultCapsLock)
        {
            toFillTextBox = toFill;
            if (myApp.getMainWindow() != null)
            {
                myBackgroundWindow = myApp.getMainWindow();
                if (Convert.ToBoolean(myApp.settings.ShowAnimations))
                    myBackgroundWindow.Opacity = 0.7;
                this.Owner = myApp.getMainWindow();
            }
            // InitializeComponent must run before stretcher, myTextBox, okButton and myKeyboard
            // are touched, since those named XAML elements are assigned there.
            this.InitializeComponent();
            // For example, a resolutionWidth of 1920 gives 1920 / 1.28 = 1500.
            stretcher.Width = Convert.ToInt32(myApp.settings.resolutionWidth / 1.28);
            myTextBox.Text = toFillTextBox.Text;
            this.Title = myApp.myLanguageSettings.traductions.fillTheField;
            okButton.Content = myApp.myLanguageSettings.traductions.okButton;
            myKeyboard.NumericOnly = numericOnly;
            myKeyboard.setFocusOn(myTextBox);
            // Caps lock is switched only for a non-numeric keyboard and only when
            // setDefaultCapsLock is true.
            if (!numericOnly)
                if (setDefaultCapsLock)
                    myKeyboard.switchCapsLock();
        }
 
        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            // Closing the window any other way leaves the caller's text unchanged.
            toFillTextBox.Text = myTextBox.Text;
            this.Close();
        }
 
        private void windowClosed(object sender, EventArgs e)
        {
            // Restores the opacity that the constructor lowered to 0.7 under the same
            // ShowAnimations check.
            if (myBackgroundWindow != null && Convert.ToBoolean(myApp.settings.ShowAnimations))
                myBackgroundWindow.Opacity = 1;
        }
 
        private void windowLoaded(object sender, RoutedEventArgs e)
        {
            myTextBox.Focus();
            myTextBox.SelectAll();
        }
    }
}
