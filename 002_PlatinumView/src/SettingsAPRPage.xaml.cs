/*
 * Backs a settings page with five dependency properties: the aprEnabled, BypassCMTAPR,
 * BypassBELVEVEXColliAPR and protocolsAutoProgress flags and the ProtocolTimer value. The
 * constructor fills two combo boxes with fixed coded items, subscribes to App.DatabaseFound and
 * then builds the patient selector once through synchrone_BDDConnection. Each later DatabaseFound
 * event queues the same rebuild on the UI thread. The rebuild swaps the database connection and
 * hands the patient types to patientSelector. Clicks on text boxes are passed on through
 * TextBoxClicked, and any failure during construction is logged rather than thrown.
 */
#region Using directives

using System.ComponentModel;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using System.Collections.Generic;

#endregion

namespace PlatinumView
{
    public partial class SettingsAPRPage : Page, INotifyPropertyChanged
    {
        #region Events

        /// <summary>
        /// Raised again with the original sender and mouse arguments each time a settings text box
        /// reports a click, so the hosting code can react to it.
        /// </summary>
        public event RoutedEventHandler TextBoxClicked;
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The handler is copied to a local first, so a subscriber that detaches between the null
        /// check and the call cannot cause a call on null.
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
        /// Each wrapper stores through SetValue and then raises PropertyChanged itself. WPF
        /// bindings that write the dependency property skip this setter, so PropertyChanged fires
        /// only when code assigns through the wrapper.
        /// </summary>
        public bool aprEnabled
        {
            get
            {
                return (bool)this.GetValue(SettingsAPRPage.aprEnabledProperty);
            }
            set
            {
                this.SetValue(SettingsAPRPage.aprEnabledProperty, value);
                onPropertyChanged("aprEnabled");
            }
        }

        public bool BypassCMTAPR
        {
            get
            {
                return (bool)this.GetValue(SettingsAPRPage.BypassCMTAPRProperty);
            }
            set
            {
                this.SetValue(SettingsAPRPage.BypassCMTAPRProperty, value);
                onPropertyChanged("BypassCMTAPR");
            }
        }

        public bool BypassBELVEVEXColliAPR
        {
            get
            {
                return (bool)this.GetValue(SettingsAPRPage.BypassBELVEVEXColliAPRProperty);
            }
            set
            {
                this.SetValue(SettingsAPRPage.BypassBELVEVEXColliAPRProperty, value);
                onPropertyChanged("BypassBELVEVEXColliAPR");
            }
        }

        public bool protocolsAutoProgress
        {
            get
            {
                return (bool)this.GetValue(SettingsAPRPage.protocolsAutoProgressProperty);
            }
            set
            {
                this.SetValue(SettingsAPRPage.protocolsAutoProgressProperty, value);
                onPropertyChanged("protocolsAutoProgress");
            }
        }

        /// <summary>
        /// The value is unboxed as ushort, which matches the type ProtocolTimerProperty is
        /// registered with.
        /// </summary>
        public ushort ProtocolTimer
        {
            get
            {
                return (ushort)this.GetValue(SettingsAPRPage.ProtocolTimerProperty);
            }
            set
            {
                this.SetValue(SettingsAPRPage.ProtocolTimerProperty, value);
                onPropertyChanged("ProtocolTimer");
            }
        }

        #region Dependency Properties Declarations

        /// <summary>
        /// These are registered without metadata, so each flag starts as false and ProtocolTimer as
        /// 0, with no change callbacks or coercion.
        /// </summary>
        public static readonly DependencyProperty aprEnabledProperty = DependencyProperty.Register("aprEnabled", typeof(bool), typeof(SettingsAPRPage));
        public static readonly DependencyProperty BypassCMTAPRProperty = DependencyProperty.Register("BypassCMTAPR", typeof(bool), typeof(SettingsAPRPage));
        public static readonly DependencyProperty BypassBELVEVEXColliAPRProperty = DependencyProperty.Register("BypassBELVEVEXColliAPR", typeof(bool), typeof(SettingsAPRPage));

        public static readonly DependencyProperty protocolsAutoProgressProperty = DependencyProperty.Register("protocolsAutoProgress", typeof(bool), typeof(SettingsAPRPage));
        public static readonly DependencyProperty ProtocolTimerProperty = DependencyProperty.Register("ProtocolTimer", typeof(ushort), typeof(SettingsAPRPage));

        #endregion

        #endregion

        #region Private locals

        /// <summary>
        /// Field initializers run before the constructor body, so myApp and myLogs are ready for
        /// the constructor and its catch block.
        /// </summary>
        private App myApp = (App)Application.Current;
        private Logs myLogs = Logs.Instance;
        /// <summary>
        /// This starts as a fresh object, so the first synchrone_BDDConnection call closes it
        /// through DatabaseManager before it asks for a real connection.
        /// </summary>
        private PlatinumDataConnection dbConn = new PlatinumDataConnection();   // Read-only database connection

        /// <summary>
        /// Wraps the anonymous method given to Dispatcher.BeginInvoke, which needs a concrete
        /// delegate type.
        /// </summary>
        private delegate void Refresh();

        #endregion

        #region Page constructor

        public SettingsAPRPage()
        {
            try
            {   
                // Window initialization:

                InitializeComponent();

                // The handler is subscribed before the first synchronous build, so a database that
                // turns up later still triggers a rebuild.
                myApp.DatabaseFound += new App.DatabaseFoundHandler(widgetsDependance_BDDConnection);
                
                #region Body parts combo box filling

                // Body parts

                HashSet<PlatinumComboBoxItem<int>> bodyParts = new HashSet<PlatinumComboBoxItem<int>>();

                // Each item carries its code in AttachedObject and its display text in Content.
                // Here the codes are 0, 1 and 2.
                PlatinumComboBoxItem<int> bodyPart1 = new PlatinumComboBoxItem<int>();
                bodyPart1.AttachedObject = 0;
                bodyPart1.Content = "Cumulative, single press";
                bodyParts.Add(bodyPart1);

                PlatinumComboBoxItem<int> bodyPart2 = new PlatinumComboBoxItem<int>();
                bodyPart2.AttachedObject = 1;
                bodyPart2.Content = "Non cumulative, single press";
                bodyParts.Add(bodyPart2);

                PlatinumComboBoxItem<int> bodyPart3 = new PlatinumComboBoxItem<int>();
                bodyPart3.AttachedObject = 2;
                bodyPart3.Content = "List composition";
                bodyParts.Add(bodyPart3);

                foreach (PlatinumComboBoxItem<int> bodyPart in bodyParts)
                {
                    bodyPartsSelections.Items.Add(bodyPart);
                }
                // The page starts with the first added item selected.
                bodyPartsSelections.SelectedIndex = 0;

                #endregion

                #region Workstation type combox box filling

                HashSet<PlatinumComboBoxItem<int>> workstations = new HashSet<PlatinumComboBoxItem<int>>();

                PlatinumComboBoxItem<int> workstation1 = new PlatinumComboBoxItem<int>();
                workstation1.AttachedObject = 0;
                workstation1.Content = "None";
                workstations.Add(workstation1);

                PlatinumComboBoxItem<int> workstation2 = new PlatinumComboBoxItem<int>();
                workstation2.AttachedObject = 1;
                workstation2.Content = "Alliance DRF43-2";
                workstations.Add(workstation2);

                PlatinumComboBoxItem<int> workstation3 = new PlatinumComboBoxItem<int>();
                // Codes are 0, 1 and 3, so "Rennoto protocol" sits at position 2 but carries code
                // 3; read AttachedObject, never SelectedIndex.
                workstation3.AttachedObject = 3;
                workstation3.Content = "Rennoto protocol";
                workstations.Add(workstation3);
                
                foreach (PlatinumComboBoxItem<int> workstation in workstations)
                {
                    workstationSelections.Items.Add(workstation);
                }
                workstationSelections.SelectedIndex = 0;

                #endregion

                // The first build runs synchronously during construction, so patientSelector gets
                // at least the "NONE" type even when no database is found.
                synchrone_BDDConnection();
            }
            catch (Exception exception)
            {
                // Any exception, including one from InitializeComponent, stops the rest of the
                // setup. It is logged as an error and the page is left partly built.
                myLogs.addLogEntry("SettingsAPRPage cannot initialize! - " + PlatinumTools.getEntireExceptionMessage(exception), EventTypes.error);
            }
        }

        #endregion

        #region Database connection

        /// <summary>
        /// Queues the rebuild on the page's Dispatcher at Normal priority. The rebuild therefore
        /// runs on the thread that owns patientSelector, whatever thread raised the event, and this
        /// method returns without waiting.
        /// </summary>
        private void widgetsDependance_BDDConnection(object sender, EventArgs e)
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new SettingsAPRPage.Refresh(delegate()
            {
                synchrone_BDDConnection();
            }));
        }

        // Connection in one step
        private void synchrone_BDDConnection()
        {
            #region Close database connection if needed

            // The previous connection is closed before a new one is requested. When no database is
            // found, dbConn keeps the closed object, and the next call closes it again.
            if (dbConn != null)
            {
                DatabaseManager.Instance.closeDatabaseConnection(dbConn);
            }

            #endregion

            // -----------------------------------------------

            #region Establish new database connection

            StringResources allTypes = new StringResources();

            // The list starts empty, so without a database it ends up holding only "NONE".
            ObservableCollection<string> allPatientTypes = new ObservableCollection<string>();

            if (myApp.isDatabaseFound())
            {
                dbConn = DatabaseManager.Instance.getDatabaseConnection(false);
                allPatientTypes = dbConn.getPatientTypes();
                // The selector is active only when a database was found and its patient types were
                // read.
                patientSelector.Active = true;
            }
            else
            {
                patientSelector.Active = false;
            }

            // "NONE" is appended in both branches and always comes last. For example, database
            // types [A, B] give [A, B, NONE], and no database gives [NONE].
            allPatientTypes.Add("NONE");

            // The list is converted to StringResources here, which replaces the empty object
            // created above before it is passed to connectToDB.
            allTypes = PlatinumIDs.PatientTypes.getDBResources(allPatientTypes);

            #endregion

            // -----------------------------------------------

            #region Connects to Database!
            patientSelector.connectToDB(allTypes);
            #endregion
        }
        #endregion

        #region User interface response methods
        /// <summary>
        /// Expects the routed arguments to be a StringEventArgs whose myParam holds a patient id,
        /// and asks patientSelector to select that id.
        /// </summary>
        private void patientChangeQuery(object sender, RoutedEventArgs e)
        {
            StringEventArgs stringEventArgs = (object)e as StringEventArgs;
            string targetPatientId = stringEventArgs.myParam;
            patientSelector.selectById(targetPatientId);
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

        // This method clears all the bindings on the additionnal layer not bound through (bindings with source AND target)
        public void clearAllBindings()
        {
            PlatinumTools.clearAllBindings(mainPanel);
        }
        #endregion
    }
}
