/*
 * Holds the date, time and site for a system backup as dependency properties. It also gathers
 * revision information for the hardware, the application and the database into
 * myApp.systemRevisions. The constructor gets the Main interface from the window, replaces the
 * validation rules on the six text box bindings and subscribes to the table, generator and
 * joysticks services. pageLoaded sends requests to those services, and their replies arrive
 * through the three handlers. Button_Click pushes every field's text to its source and raises
 * SystemBackupAsked only when no binding reports an error.
 */
#region Using directives

using System.ComponentModel;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

#endregion

namespace PlatinumView
{
    public partial class SettingsBackupPage : Page, INotifyPropertyChanged
    {
        #region Events

        /// <summary>
        /// Raised again with the original sender and mouse arguments whenever a settings text box
        /// reports a click.
        /// </summary>
        public event RoutedEventHandler TextBoxClicked;

        public delegate void SystemBackupAskedHandler(object sender, EventArgs e);
        /// <summary>
        /// Raised only from Button_Click, after all six bindings pass validation. It carries plain
        /// EventArgs and no field values.
        /// </summary>
        public event SystemBackupAskedHandler SystemBackupAsked;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The handler is copied to a local before the null check, so a subscriber that detaches in
        /// between cannot cause a call on null.
        /// </summary>
        private void onPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
        
        #endregion

        #region Quick property manipulation
        /// <summary>
        /// Each wrapper stores through SetValue and then raises PropertyChanged. Bindings that
        /// write the dependency property directly skip this notification.
        /// </summary>
        public ushort year
        {
            get
            {
                return (ushort)this.GetValue(SettingsBackupPage.yearProperty);
            }
            set
            {
                this.SetValue(SettingsBackupPage.yearProperty, value);
                onPropertyChanged("year");
            }
        }
        public ushort day
        {
            get
            {
                return (ushort)this.GetValue(SettingsBackupPage.dayProperty);
            }
            set
            {
                this.SetValue(SettingsBackupPage.dayProperty, value);
                onPropertyChanged("day");
            }
        }

        public ushort month
        {
            get
            {
                return (ushort)this.GetValue(SettingsBackupPage.monthProperty);
            }
            set
            {
                this.SetValue(SettingsBackupPage.monthProperty, value);
                onPropertyChanged("month");
            }
        }

        public ushort hours
        {
            get
            {
                return (ushort)this.GetValue(SettingsBackupPage.hoursProperty);
            }
            set
            {
                this.SetValue(SettingsBackupPage.hoursProperty, value);
                onPropertyChanged("hours");
            }
        }

        public ushort minutes
        {
            get
            {
                return (ushort)this.GetValue(SettingsBackupPage.minutesProperty);
            }
            set
            {
                this.SetValue(SettingsBackupPage.minutesProperty, value);
                onPropertyChanged("minutes");
            }
        }

        /// <summary>
        /// The only string property here; it is unboxed with a cast, so an unset value reads as
        /// null.
        /// </summary>
        public string site
        {
            get
            {
                return (string)this.GetValue(SettingsBackupPage.siteProperty);
            }
            set
            {
                this.SetValue(SettingsBackupPage.siteProperty, value);
                onPropertyChanged("site");
            }
        }

        #region Dependency Properties Declarations
        /// <summary>
        /// These are registered without metadata, so year, day, month, hours and minutes start at 0
        /// and site at null.
        /// </summary>
        public static readonly DependencyProperty yearProperty = DependencyProperty.Register("year", typeof(ushort), typeof(SettingsBackupPage));
        public static readonly DependencyProperty dayProperty = DependencyProperty.Register("day", typeof(ushort), typeof(SettingsBackupPage));
        public static readonly DependencyProperty monthProperty = DependencyProperty.Register("month", typeof(ushort), typeof(SettingsBackupPage));
        public static readonly DependencyProperty hoursProperty = DependencyProperty.Register("hours", typeof(ushort), typeof(SettingsBackupPage));
        public static readonly DependencyProperty minutesProperty = DependencyProperty.Register("minutes", typeof(ushort), typeof(SettingsBackupPage));
        public static readonly DependencyProperty siteProperty = DependencyProperty.Register("site", typeof(string), typeof(SettingsBackupPage));
        #endregion
        #endregion

        /// <summary>
        /// Assigned from mainWindow.getInterface() in the constructor and later used by pageLoaded
        /// to read the database versions.
        /// </summary>
        private Main myInterface;
        private Logs myLogs = Logs.Instance;
        private TableService myTableManager = TableService.Instance;
        private GeneratorService myGeneratorService = GeneratorService.Instance;
        private Joysticks myJoysticksService = Joysticks.Instance;
        /// <summary>
        /// Its systemRevisions object receives the table, generator, joysticks, application and
        /// database revision values gathered by this page.
        /// </summary>
        private App myApp = (App)(Application.Current);

        public SettingsBackupPage(Window1 mainWindow)
        {
            try
            {
                // A null window throws straight into the catch below, so InitializeComponent and
                // the later setup are skipped and only a log entry remains.
                if (mainWindow == null) throw new Exception("The Settings page can't find the main window");
                else myInterface = mainWindow.getInterface();

                InitializeComponent();

                #region Code behind bind management

                // Each field's binding from the markup loses its existing rules and gets one rule
                // built here. Day has bounds 1 and 31, month 1 and 12, hours 0 and 23 and minutes
                // 0 and 59. Year gets a SupValidationRule with 2010, and the site gets
                // StringNotNullValidationRule.
                Binding binding = BindingOperations.GetBinding(dayField, TextBox.TextProperty);
                binding.ValidationRules.Clear();
                binding.ValidationRules.Add(new CustomValidationRule(1, 31));

                binding = BindingOperations.GetBinding(yearField, TextBox.TextProperty);
                binding.ValidationRules.Clear();
                binding.ValidationRules.Add(new SupValidationRule(2010));

                binding = BindingOperations.GetBinding(monthField, TextBox.TextProperty);
                binding.ValidationRules.Clear();
                binding.ValidationRules.Add(new CustomValidationRule(1, 12));

                binding = BindingOperations.GetBinding(hoursField, TextBox.TextProperty);
                binding.ValidationRules.Clear();
                binding.ValidationRules.Add(new CustomValidationRule(0, 23));
                
                binding = BindingOperations.GetBinding(minutesField, TextBox.TextProperty);
                binding.ValidationRules.Clear();
                binding.ValidationRules.Add(new CustomValidationRule(0, 59));
                
                binding = BindingOperations.GetBinding(userSiteField, TextBox.TextProperty);
                binding.ValidationRules.Clear();
                binding.ValidationRules.Add(new StringNotNullValidationRule());

                #endregion

                // Events setting

                myTableManager.InformationPacketReceived += new TableService.InformationPacketReceivedHandler(informationReceived);
                // These three subscriptions, along with the table one above, receive the replies
                // to the requests that pageLoaded sends.
                myGeneratorService.GeneratorConfigurationReceived += new GeneratorService.GeneratorConfigurationReceivedHandler(generatorInformationReceived);
                myJoysticksService.JoysticksConfigurationReceived += new Joysticks.JoysticksConfigurationReceivedHandler(joysticksInformationReceived);
            }
            catch (Exception e)
            {
                // Any failure in the setup is logged as an error instead of being thrown, so the
                // page can still be created.
                myLogs.addLogEntry("Special exams Settings page cannot initialize! - " + PlatinumTools.getEntireExceptionMessage(e), EventTypes.error);
            }
        }

        #region Initialization events
        
        private void informationReceived(object sender, ObjectEventArgs<TableInformation> e)
        {
            // Each reply replaces the previous value, so systemRevisions holds the latest
            // information received.
            myApp.systemRevisions.tableInfos = e.myParam;
        }

        private void generatorInformationReceived(object sender, ObjectEventArgs<GeneratorConfiguration> e)
        {
            myApp.systemRevisions.geneInfos = e.myParam;
        }

        private void joysticksInformationReceived(object sender, StringEventArgs e)
        {
            myApp.systemRevisions.joysticksFirmware = e.myParam;
        }

        #endregion

        #region Text box management

        private void settingsTextBoxClicked(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (this.TextBoxClicked != null)
            {
                this.TextBoxClicked(sender, e);
            }
        }
        
        #endregion

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // The timestamp uses 24-hour time with milliseconds, for example "14:05:09.123 |
            // BackupPage | Control | Button_Click".
            Logs.Instance.writeUITrace(System.DateTime.Now.ToString("HH:mm:ss.fff") + " | BackupPage | Control | Button_Click");
            
            // Force page binding to update with UI data

            #region GetBindingExpression & UpdateSource

            BindingExpression bindingExpKVMin = yearField.GetBindingExpression(TextBox.TextProperty);
            // UpdateSource pushes the current text to the source and runs the validation rules
            // right away, so HasError below reflects what is on screen whatever the binding's
            // update trigger is.
            bindingExpKVMin.UpdateSource();

            BindingExpression bindingExpKVMax = dayField.GetBindingExpression(TextBox.TextProperty);
            bindingExpKVMax.UpdateSource();

            BindingExpression bindingExpKVStep = monthField.GetBindingExpression(TextBox.TextProperty);
            bindingExpKVStep.UpdateSource();

            BindingExpression bindingExpmAsMin = hoursField.GetBindingExpression(TextBox.TextProperty);
            bindingExpmAsMin.UpdateSource();

            BindingExpression bindingExpmAsMax = minutesField.GetBindingExpression(TextBox.TextProperty);
            bindingExpmAsMax.UpdateSource();

            BindingExpression bindingExpmAsStep = userSiteField.GetBindingExpression(TextBox.TextProperty);
            // The site field is updated last, so all six expressions have been validated before
            // the check that follows.
            bindingExpmAsStep.UpdateSource();

            #endregion

            // Need to check every binding expressions before raising system backup event
            if (!dayField.GetBindingExpression(TextBox.TextProperty).HasError
                && !monthField.GetBindingExpression(TextBox.TextProperty).HasError
                && !hoursField.GetBindingExpression(TextBox.TextProperty).HasError
                && !minutesField.GetBindingExpression(TextBox.TextProperty).HasError
                && !userSiteField.GetBindingExpression(TextBox.TextProperty).HasError
                && !yearField.GetBindingExpression(TextBox.TextProperty).HasError)
            {
                // When any field fails, nothing is raised and the errors stay on the bindings. A
                // single invalid value, such as month 13, is enough to block the backup request.
                if (this.SystemBackupAsked != null)
                {
                    this.SystemBackupAsked(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// Requests are sent only to services whose connection is already set up. Their answers
        /// arrive later through the handlers subscribed in the constructor.
        /// </summary>
        private void pageLoaded(object sender, RoutedEventArgs e)
        {
            // A tableInfos packet is always asked when mouting the page, it allows to refresh info displayed in AboutPage
            if (myTableManager.isProcessConnectionInitiated())
            {
                myTableManager.askForDeviceInformationPacket();
            }

            // A geneInfos packet is always asked when mouting the page, it allows to refresh info displayed in AboutPage
            if (myGeneratorService.isConnected())
            {
                GeneratorService.getGeneratorConfiguration();
            }

            if (myJoysticksService.isHardwareConnectionInitiated())
            {
                // The joystick board's reply comes back through joysticksInformationReceived and
                // is stored as joysticksFirmware.
                myJoysticksService.askForJoysticksBoardInformation();
            }

            // Unlike the three hardware replies, the application version and the current and
            // needed database versions are written synchronously here.
            DatabaseInformation databaseInfo = myInterface.getDatabaseInformation();
            myApp.systemRevisions.PlatinumViewInfos = myApp.Version;
            myApp.systemRevisions.databaseCurrent = databaseInfo.currentVersion;
            myApp.systemRevisions.databaseNeeded = databaseInfo.neededVersion;
        }
    }
}
