/*
 * Settings page for touch-screen values: ten unsigned 16-bit settings (a deadzone, a scroll
 * factor, two times and six speeds) are exposed as WPF dependency properties. Their CLR wrappers
 * store the value and then raise PropertyChanged under the same name. The constructor only checks
 * for the main window and builds the page from XAML; it adds no items to any control. Text box
 * clicks are forwarded through TextBoxClicked so an owner can react to which box was picked, and
 * clearAllBindings releases the bindings on mainPanel. Construction errors are logged rather than
 * propagated.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace PlatinumView
{
    /// <summary>
    /// TactileSettings Page
    /// </summary>
    public partial class SettingsTactilePage : Page, INotifyPropertyChanged
    {
        /// <summary>
        /// Subscribers receive the original sender and mouse arguments from settingsTextBoxClicked;
        /// nothing is raised when no one has subscribed.
        /// </summary>
        public event RoutedEventHandler TextBoxClicked;
        public event PropertyChangedEventHandler PropertyChanged;
        private void onPropertyChanged(string name)
        {
            // Reading the event into a local before the null check keeps a concurrent unsubscribe
            // from turning the call into a null dereference.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler.Invoke(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// No PropertyMetadata is given, so the value starts at 0 and no change callback or
        /// coercion runs; the page accepts the full UInt16 span from 0 to 65535.
        /// </summary>
        public static readonly DependencyProperty TouchScreenDeadzoneProperty =
            DependencyProperty.Register("TouchScreenDeadzone", typeof(UInt16), typeof(SettingsTactilePage));
        /// <summary>
        /// The setter's PropertyChanged fires only for assignments through this wrapper; a binding
        /// or XAML setter writes through SetValue on the dependency property and skips it.
        /// </summary>
        public UInt16 TouchScreenDeadzone
        {
            get
            {
                return (UInt16)GetValue(TouchScreenDeadzoneProperty);
            }
            set
            {
                SetValue(TouchScreenDeadzoneProperty, value);
                this.onPropertyChanged("TouchScreenDeadzone");
            }
        }
        public static readonly DependencyProperty TouchScreenScrollFactorProperty =
            DependencyProperty.Register("TouchScreenScrollFactor", typeof(UInt16), typeof(SettingsTactilePage));
        public UInt16 TouchScreenScrollFactor
        {
            get
            {
                return (UInt16)GetValue(TouchScreenScrollFactorProperty);
            }
            set
            {
                SetValue(TouchScreenScrollFactorProperty, value);
                this.onPropertyChanged("TouchScreenScrollFactor"); ;
            }
        }
        /// <summary>
        /// The lowercase registered name matches the wrapper exactly, which is what bindings and
        /// XAML rely on to resolve it.
        /// </summary>
        public static readonly DependencyProperty tactileLockTimeProperty =
            DependencyProperty.Register("tactileLockTime", typeof(UInt16), typeof(SettingsTactilePage));
        public UInt16 tactileLockTime
        {
            get
            {
                return (UInt16)GetValue(tactileLockTimeProperty);
            }
            set
            {
                SetValue(tactileLockTimeProperty, value);
                this.onPropertyChanged("tactileLockTime"); ;
            }
        }
        public static readonly DependencyProperty DirectModeTimeProperty =
            DependencyProperty.Register("DirectModeTime", typeof(UInt16), typeof(SettingsTactilePage));
        public UInt16 DirectModeTime
        {
            get
            {
                return (UInt16)GetValue(DirectModeTimeProperty);
            }
            set
            {
                SetValue(DirectModeTimeProperty, value);
                this.onPropertyChanged("DirectModeTime");
            }
        }
        /// <summary>
        /// The six speed settings from here to TouchColumnSpeed share the same pattern: a UInt16
        /// defaulting to 0 with no validation, so the page itself accepts every value from 0 to
        /// 65535.
        /// </summary>
        public static readonly DependencyProperty TouchLongSpeedProperty =
            DependencyProperty.Register("TouchLongSpeed", typeof(UInt16), typeof(SettingsTactilePage));
        public UInt16 TouchLongSpeed
        {
            get
            {
                return (UInt16)GetValue(TouchLongSpeedProperty);
            }
            set
            {
                SetValue(TouchLongSpeedProperty, value);
                this.onPropertyChanged("TouchLongSpeed"); ;
            }
        }
        public static readonly DependencyProperty TouchTransSpeedProperty =
            DependencyProperty.Register("TouchTransSpeed", typeof(UInt16), typeof(SettingsTactilePage));
        public UInt16 TouchTransSpeed
        {
            get
            {
                return (UInt16)GetValue(TouchTransSpeedProperty);
            }
            set
            {
                SetValue(TouchTransSpeedProperty, value);
                this.onPropertyChanged("TouchTransSpeed"); ;
            }
        }
        public static readonly DependencyProperty TouchFocalSpeedProperty =
            DependencyProperty.Register("TouchFocalSpeed", typeof(UInt16), typeof(SettingsTactilePage));
        public UInt16 TouchFocalSpeed
        {
            get
            {
                return (UInt16)GetValue(TouchFocalSpeedProperty);
            }
            set
            {
                SetValue(TouchFocalSpeedProperty, value);
                this.onPropertyChanged("TouchFocalSpeed"); ;
            }
        }
        public static readonly DependencyProperty TouchLifterSpeedProperty =
            DependencyProperty.Register("TouchLifterSpeed", typeof(UInt16), typeof(SettingsTactilePage));
        public UInt16 TouchLifterSpeed
        {
            get
            {
                return (UInt16)GetValue(TouchLifterSpeedProperty);
            }
            set
            {
                SetValue(TouchLifterSpeedProperty, value);
                this.onPropertyChanged("TouchLifterSpeed"); ;
            }
        }
        public static readonly DependencyProperty TouchTubeSpeedProperty =
            DependencyProperty.Register("TouchTubeSpeed", typeof(UInt16), typeof(SettingsTactilePage));
        public UInt16 TouchTubeSpeed
        {
            get
            {
                return (UInt16)GetValue(TouchTubeSpeedProperty);
            }
            set
            {
                SetValue(TouchTubeSpeedProperty, value);
                this.onPropertyChanged("TouchTubeSpeed"); ;
            }
        }
        public static readonly DependencyProperty TouchColumnSpeedProperty =
            DependencyProperty.Register("TouchColumnSpeed", typeof(UInt16), typeof(SettingsTactilePage));
        public UInt16 TouchColumnSpeed
        {
            get
            {
                return (UInt16)GetValue(TouchColumnSpeedProperty);
            }
            set
            {
                SetValue(TouchColumnSpeedProperty, value);
                this.onPropertyChanged("TouchColumnSpeed"); ;
            }
        }


        /// <summary>
        /// Field initializers run before the constructor body, so this shared logger from
        /// Logs.Instance is already available inside the constructor's catch block.
        /// </summary>
        private Logs myLogs = Logs.Instance;

        public SettingsTactilePage(Window1 mainWindow)
        {
            try
            {
                // A null window is turned into an exception so the same catch path logs it;
                // InitializeComponent is then skipped and named parts such as mainPanel stay
                // unset.
                if (mainWindow == null)
                {
                    throw new Exception("The SettingsTactilePage can't find the main window");
                }

                InitializeComponent();
            }
            catch (Exception ex)
            {
                // Recorded at level 1 with the text from getEntireExceptionMessage; the
                // constructor returns normally either way.
                myLogs.addLogEntry("SettingsTactilePage cannot initialize! - " + PlatinumTools.getEntireExceptionMessage(ex), 1);
            }
        }

        /// <summary>
        /// setting text box trigger to set selected container to this box
        /// </summary>
        private void settingsTextBoxClicked(object sender, MouseButtonEventArgs e)
        {
            // Forwarded unchanged so the listener sees the actual text box as sender.
            if (TextBoxClicked != null)
                TextBoxClicked(sender, e);
        }

        /// <summary>
        /// Resets all bindings for all components in the grid
        /// </summary>
        public void clearAllBindings()
        {
            // Delegates the walk over mainPanel's children to PlatinumTools.
            PlatinumTools.clearAllBindings(mainPanel);
        }

    }
}
