/*
 * A WPF page that holds communication and database settings: two serial port numbers, database
 * name, login, password, service name, cluster directory, console service port and poll timeout.
 * Each setting is a dependency property, so XAML bindings can target it, and its CLR setter also
 * raises PropertyChanged for code that observes the page through INotifyPropertyChanged. The
 * constructor loads the XAML and logs any failure instead of throwing it. settingsTextBoxClicked
 * relays its mouse event to TextBoxClicked subscribers, and clearAllBindings hands mainGrid to
 * PlatinumTools so the bindings beneath it can be cleared.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel;


namespace PlatinumView
{
    /// <summary>
    /// Interaction logic for SettingsCommunicationsPage.xaml
    /// </summary>
    public partial class SettingsCommunicationsPage : Page, INotifyPropertyChanged
    {
        /// <summary>
        /// None of these registrations supply metadata, so the UInt16 properties start at 0 and the
        /// String properties start at null until something sets them.
        /// </summary>
        public static readonly DependencyProperty comPortProperty = DependencyProperty.Register("comPort", typeof(UInt16), typeof(SettingsCommunicationsPage));
        public static readonly DependencyProperty GeneCOMportProperty = DependencyProperty.Register("GeneCOMport", typeof(UInt16), typeof(SettingsCommunicationsPage));
        public static readonly DependencyProperty DBNameProperty = DependencyProperty.Register("DBName", typeof(String), typeof(SettingsCommunicationsPage));
        public static readonly DependencyProperty DBPasswordProperty = DependencyProperty.Register("DBPassword", typeof(String), typeof(SettingsCommunicationsPage));
        public static readonly DependencyProperty DBLoginProperty = DependencyProperty.Register("DBLogin", typeof(String), typeof(SettingsCommunicationsPage));
        public static readonly DependencyProperty DatabaseServiceNameProperty = DependencyProperty.Register("DatabaseServiceName", typeof(String), typeof(SettingsCommunicationsPage));
        public static readonly DependencyProperty DatabaseClusterDirectoryProperty = DependencyProperty.Register("DatabaseClusterDirectory", typeof(String), typeof(SettingsCommunicationsPage));
        public static readonly DependencyProperty ConsoleServicePortProperty = DependencyProperty.Register("ConsoleServicePort", typeof(UInt16), typeof(SettingsCommunicationsPage));
        public static readonly DependencyProperty DatabasePollTimeoutProperty = DependencyProperty.Register("DatabasePollTimeout", typeof(UInt16), typeof(SettingsCommunicationsPage));

        /// <summary>
        /// Shared logger taken from Logs.Instance, used only by the constructor's catch block.
        /// </summary>
        private Logs myLogs = Logs.Instance;

        /// <summary>
        /// Raised by settingsTextBoxClicked with the original sender and mouse arguments, so a
        /// subscriber can tell which text box was clicked.
        /// </summary>
        public event RoutedEventHandler TextBoxClicked;

        //----------setters and getters----------
        #region Getters/Setters
        public UInt16 comPort
        {
            get
            {
                // The unboxing cast holds because the property was registered as UInt16, and WPF
                // rejects values of any other type.
                return (UInt16)GetValue(comPortProperty);
            }
            set
            {
                // WPF bindings and styles write through SetValue directly and bypass this wrapper,
                // so PropertyChanged below fires only when code calls the CLR setter. It also
                // fires when the new value equals the old one.
                SetValue(comPortProperty, value);
                onPropertyChanged("comPort");
            }
        }

        public UInt16 GeneCOMport
        {
            get
            {
                return (UInt16)GetValue(GeneCOMportProperty);
            }
            set
            {
                SetValue(GeneCOMportProperty, value);
                onPropertyChanged("GeneCOMport");
            }
        }

        public String DBName
        {
            get
            {
                return (String)GetValue(DBNameProperty);
            }
            set
            {
                SetValue(DBNameProperty, value);
                onPropertyChanged("DBName");
            }
        }

        public String DBPassword
        {
            get
            {
                return (String)GetValue(DBPasswordProperty);
            }
            set
            {
                SetValue(DBPasswordProperty, value);
                onPropertyChanged("DBPassword");
            }
        }

        public String DBLogin
        {
            get
            {
                return (String)GetValue(DBLoginProperty);
            }
            set
            {
                SetValue(DBLoginProperty, value);
                onPropertyChanged("DBLogin");
            }
        }

        public String DatabaseServiceName
        {
            get
            {
                return (String)GetValue(DatabaseServiceNameProperty);
            }
            set
            {
                SetValue(DatabaseServiceNameProperty, value);
                onPropertyChanged("DatabaseServiceName");
            }
        }

        public String DatabaseClusterDirectory
        {
            get
            {
                return (String)GetValue(DatabaseClusterDirectoryProperty);
            }
            set
            {
                SetValue(DatabaseClusterDirectoryProperty, value);
                onPropertyChanged("DatabaseClusterDirectory");
            }
        }

        public UInt16 ConsoleServicePort
        {
            get
            {
                return (UInt16)GetValue(ConsoleServicePortProperty);
            }
            set
            {
                SetValue(ConsoleServicePortProperty, value);
                onPropertyChanged("ConsoleServicePort");
            }
        }

        public UInt16 DatabasePollTimeout
        {
            get
            {
                return (UInt16)GetValue(DatabasePollTimeoutProperty);
            }
            set
            {
                SetValue(DatabasePollTimeoutProperty, value);
                onPropertyChanged("DatabasePollTimeout");
            }
        }
        #endregion

        #region PropertyChanged stuff
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Every setter in the region above funnels its change notification through this method,
        /// passing the property name as a literal string.
        /// </summary>
        void onPropertyChanged(String name)
        {
            // The delegate is copied to a local first, so a handler removed between the null check
            // and the call cannot leave a null delegate to invoke.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
        #endregion
        //---------------------------------------
        public SettingsCommunicationsPage(Window1 mainWindow)
        {
            try
            {
                // A null window is turned into an exception so it reaches the catch below. In that
                // case InitializeComponent never runs, and the page is returned with its XAML
                // content not loaded.
                if (mainWindow == null) { throw new Exception("The Settings page can't find the main window"); }
                InitializeComponent();
            }
            catch (Exception error)
            {
                // Construction still completes after a failure; this log entry is the only trace
                // the failure leaves.
                myLogs.addLogEntry("Communication Settings page cannot initialize! - " + PlatinumTools.getEntireExceptionMessage(error), 1);
            }
        }
        private void settingsTextBoxClicked(object sender, MouseButtonEventArgs e)
        {
            // The event is null when it has no subscribers, so the click is dropped in that case.
            if (TextBoxClicked != null)
            {
                TextBoxClicked(sender, e);
            }
        }

        public void clearAllBindings()
        {
            // mainGrid is a named element created by InitializeComponent, so this call depends on
            // the constructor having loaded the XAML.
            PlatinumTools.clearAllBindings(mainGrid);
        }
    }
}
