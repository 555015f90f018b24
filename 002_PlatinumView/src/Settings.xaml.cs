/*
 * Runs the administration settings screen. It builds eleven child setting pages once, fills them
 * from the stored parameters each time the page loads, and switches between them with a
 * toggle-button menu. On load, the parameters fetched through a SettingsConnexion are pushed into
 * each child page's properties, combo boxes are matched on the values attached to their items, and
 * three menu buttons are enabled or disabled by the current user level. On save, a long guard
 * checks every validated field and required selection, then copies the values back into a fresh
 * VariousSettings. That object is compared with the running settings to decide on a restart prompt
 * and a time synchronisation, then written and the page returns to the admin frame.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Collections.Generic;
using System.Management;
using System.ComponentModel;
using MathNet.Numerics.LinearAlgebra;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.ServiceModel;
using System.IO.Compression;
using Microsoft.Win32;
using System.Runtime.CompilerServices;

namespace PlatinumView
{
    /// <summary>
    /// Logique d'interaction pour Settings.xaml
    /// </summary>
    public partial class Settings : Page, INotifyPropertyChanged
    {
        // Dependency properties
        public static readonly DependencyProperty myComAccessFailedProperty = DependencyProperty.Register(
           "Has Commmunication Access",
            typeof(bool),
            typeof(Settings)
        );
        /// <summary>
        /// Raised by onPropertyChanged; in this class only the myComAccessFailed setter calls it.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Wraps the raise so callers pass only a name; that string is what listeners receive as
        /// PropertyName, so it must match what a binding or handler watches.
        /// </summary>
        private void onPropertyChanged(string name)
        {
            // With no subscribers the event field is null and nothing is raised.
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// CLR wrapper over myComAccessFailedProperty. onPageLoaded sets it to false once every
        /// stored value has been applied to the child pages, and to true when a DBException
        /// interrupts that work.
        /// </summary>
        public bool myComAccessFailed
        {
            // Reads from the dependency property system. The registration gives no metadata, so
            // the value is the bool default, false, until first assigned.
            get { return (bool)GetValue(myComAccessFailedProperty); }
            set
            {
                // Stores through SetValue, so bindings on the dependency property itself see the
                // change without the PropertyChanged event.
                SetValue(myComAccessFailedProperty, value);
                // Notification goes out under the name myComAccessIsOK rather than the property's
                // own name, so only INotifyPropertyChanged listeners watching that name are told.
                onPropertyChanged("myComAccessIsOK");
            }
        }
        
        // Local Application variables
        private App myApp = (App)App.Current;
        /// <summary>
        /// Both ends of the stored parameters: getParameters feeds onPageLoaded, and setParameters
        /// receives the object built in save_Click.
        /// </summary>
        private SettingsConnexion myConn = new SettingsConnexion();
        /// <summary>
        /// Set once in the constructor and handed to most child pages; save and cancel both call
        /// its ShowAdminFrame to leave this page.
        /// </summary>
        private Window1 myMainWindow;
        /// <summary>
        /// Replaced by a new VariousSettings on every successful save, so no value from an earlier
        /// save carries into the next one.
        /// </summary>
        private VariousSettings setts;
        /// <summary>
        /// Holds the hashed administration password read in onPageLoaded so save_Click can write it
        /// back unchanged; no control on this page edits it.
        /// </summary>
        private string hashPass = "";
        /// <summary>
        /// Shared log instance, used here only when the constructor fails.
        /// </summary>
        private Logs myLogs = Logs.Instance;
        /// <summary>
        /// Each child page below is created once in the constructor and reused for the life of this
        /// page, so values typed into one survive switching tabs until the next load reassigns
        /// them.
        /// </summary>
        private SettingsCollimatorPage myCollimatorPage;
        private SettingsAPRPage myAPRPage;
        private SettingsVariousPage myVariousPage;
        private SettingsCustomControlsPage myCustomControlsPage;
        private SettingsGeneratorPage myGeneratorPage;
        private SettingsTablePage myTablePage;
        private SettingsSpecialExamsPage mySpecialExamsPage;
        private SettingsCommunicationsPage myCommunicationsPage;
        /// <summary>
        /// Second communications page, holding the FTP endpoints for the axis controller, the mover
        /// and the imaging workstation.
        /// </summary>
        private SettingsCommunications2 myCommunicationsPage2;
        /// <summary>
        /// Tactile page, carrying touch-screen timings, deadzone, scroll factor and per-axis touch
        /// speeds.
        /// </summary>
        private SettingsTactilePage myTactilePage;
        /// <summary>
        /// Camera page, carrying the camera endpoint, credentials, DirectShow capture values, crop,
        /// rotation and display mode.
        /// </summary>
        private SettingsCameraPage myCameraPage;

       
        // Constructor
        public Settings(Window1 mainWindow)
        {
            // The whole constructor sits in one try block. If any child page constructor throws,
            // the later pages and InitializeComponent are skipped, those fields stay null, and
            // only a log entry remains.
            try
            {
                // A missing main window is rejected before any page is built, since most child
                // pages take it as a constructor argument.
                if (mainWindow == null) throw new Exception("The Settings page can't find the main window");
                myMainWindow = mainWindow;
                // create child pages
                   
                myCollimatorPage = new SettingsCollimatorPage(myMainWindow);
                // Every child page raises TextBoxClicked into the same handler, which opens a fill
                // window for the clicked text box; subscribing once here keeps it attached for the
                // page's lifetime.
                myCollimatorPage.TextBoxClicked += new RoutedEventHandler(settingsTextBoxClicked);
                
                // The APR page is the only child page constructed without the main window.
                myAPRPage = new SettingsAPRPage();
                myAPRPage.TextBoxClicked += new RoutedEventHandler(settingsTextBoxClicked);
                
                myCustomControlsPage = new SettingsCustomControlsPage(myMainWindow);
                myCustomControlsPage.TextBoxClicked += new RoutedEventHandler(settingsTextBoxClicked);
                
                myVariousPage = new SettingsVariousPage(myMainWindow);
                myVariousPage.TextBoxClicked += new RoutedEventHandler(settingsTextBoxClicked);
                
                myGeneratorPage = new SettingsGeneratorPage(myMainWindow);
                // Generator page: refresh and bip timings, AEC backup time, generator type,
                // dosimetry mode and units.
                myGeneratorPage.TextBoxClicked += new RoutedEventHandler(settingsTextBoxClicked);
                
                myTablePage = new SettingsTablePage(myMainWindow);
                myTablePage.TextBoxClicked += new RoutedEventHandler(settingsTextBoxClicked);
                
                mySpecialExamsPage = new SettingsSpecialExamsPage(myMainWindow);
                mySpecialExamsPage.TextBoxClicked += new RoutedEventHandler(settingsTextBoxClicked);
                
                myCommunicationsPage = new SettingsCommunicationsPage(myMainWindow);
                myCommunicationsPage.TextBoxClicked += new RoutedEventHandler(settingsTextBoxClicked);

                // Built after the first communications page and subscribed the same way; it has
                // its own bindings and menu button.
                myCommunicationsPage2 = new SettingsCommunications2(myMainWindow);
                myCommunicationsPage2.TextBoxClicked += new RoutedEventHandler(settingsTextBoxClicked);
                
                myTactilePage = new SettingsTactilePage(myMainWindow);
                myTactilePage.TextBoxClicked += new RoutedEventHandler(settingsTextBoxClicked);
                
                myCameraPage = new SettingsCameraPage(myMainWindow);
                myCameraPage.TextBoxClicked += new RoutedEventHandler(settingsTextBoxClicked);



                // Creates the named controls used by the handlers below (statusLabel, menu,
                // settingsFrame and the menu buttons); it runs only when every child page was
                // built without an exception.
                InitializeComponent();

            }
            catch (Exception x)
            {
                // Logged at level 1 with the full exception text from PlatinumTools. The exception
                // is swallowed, so the page object exists but may lack its controls and child
                // pages.
                myLogs.addLogEntry("Settings page cannot initialize! - " + PlatinumTools.getEntireExceptionMessage(x), 1);
            }
        }

        

        // Page Event Listeners
        private void onPageLoaded(object sender, RoutedEventArgs e)
        {
            // Clears any status text left by a previous save, since save_Click writes its saving
            // message there.
            statusLabel.Text = "";

            // Only DBException is caught below. Any other exception, for example from a
            // conversion, leaves the handler before the menu state is set up.
            try
            {
                // Remove bindings
                myCommunicationsPage.clearAllBindings();
                // Each of the eleven child pages clears its own bindings, one call each, before
                // the stored values are assigned to it.
                myCommunicationsPage2.clearAllBindings();
                myCustomControlsPage.clearAllBindings();
                myVariousPage.clearAllBindings();
                myTactilePage.clearAllBindings();
                myGeneratorPage.clearAllBindings();
                myTablePage.clearAllBindings();
                mySpecialExamsPage.clearAllBindings();
                myCollimatorPage.clearAllBindings();
                myAPRPage.clearAllBindings();
                myCameraPage.clearAllBindings();

                //Fetch parameters
                VariousSettings parameters = myConn.getParameters();
                // Fill text boxes with parameters
                myCommunicationsPage.otherConsoleIP.IPAddress = parameters.consoleIP;
                // From here each stored field is copied into the matching child page property.
                // Numeric fields pass through Convert.ToUInt16, which throws OverflowException for
                // a number below 0 or above 65535, and that exception is not caught as a
                // DBException.
                myCommunicationsPage.workstationIP.IPAddress = parameters.belvevexIP;
                // An endpoint's address and port are assigned separately; for example, a stored
                // workstation port of 8080 becomes the ushort 8080 on the workstationIP control.
                myCommunicationsPage.workstationIP.Port = Convert.ToUInt16(parameters.belvevexPort);
                myCommunicationsPage.moverIP.IPAddress = parameters.moverIP;
                myCommunicationsPage.databaseIP.IPAddress = parameters.DBServerIP;
                
                // The mover local binding takes its port from LocalMoverPort and the workstation
                // local binding from LocalBindPort; save_Click writes them back in the same
                // pairing.
                myCommunicationsPage.moverLocalBinding.IPAddress = parameters.LocalBindIP;
                myCommunicationsPage.moverLocalBinding.Port =Convert.ToUInt16(parameters.LocalMoverPort);
                myCommunicationsPage.workstationLocalBinding.IPAddress =parameters.LocalWorkstationBindIP;
                myCommunicationsPage.workstationLocalBinding.Port =Convert.ToUInt16(parameters.LocalBindPort);
                // The database poll timeout also goes through a 16-bit conversion, so it is
                // limited to 0 to 65535 like the ports.
                myCommunicationsPage.DatabasePollTimeout = Convert.ToUInt16(parameters.DatabasePollTimeout);

                // Each FTP endpoint gets its passive flag, SSL flag, login, password, server
                // address and port; the flags pass through Convert.ToBoolean.
                myCommunicationsPage2.axisControllerFTP.IsPassive = Convert.ToBoolean(parameters.FTPaxisControllerPassive);
                myCommunicationsPage2.axisControllerFTP.UsesSSL = Convert.ToBoolean(parameters.FTPaxisControllerUsesSSL);
                myCommunicationsPage2.axisControllerFTP.Login = parameters.FTPaxisControllerLogin;
                myCommunicationsPage2.axisControllerFTP.Password = parameters.FTPaxisControllerPassword;
                myCommunicationsPage2.axisControllerFTP.serverIP.IPAddress = parameters.FTPaxisControllerIP;
                myCommunicationsPage2.axisControllerFTP.serverIP.Port =Convert.ToUInt16(parameters.FTPaxisControllerPort);
                myCommunicationsPage2.moverFTP.IsPassive = Convert.ToBoolean(parameters.FTPmoverPassive);
                myCommunicationsPage2.moverFTP.UsesSSL = Convert.ToBoolean(parameters.FTPmoverUsesSSL);
                myCommunicationsPage2.moverFTP.Login = parameters.FTPmoverLogin;
                myCommunicationsPage2.moverFTP.Password = parameters.FTPmoverPassword;
                myCommunicationsPage2.moverFTP.serverIP.Port =Convert.ToUInt16(parameters.FTPmoverPort);
                myCommunicationsPage2.workstationFTP.IsPassive = Convert.ToBoolean(parameters.FTPimagingWorkstationPassive);
                myCommunicationsPage2.workstationFTP.UsesSSL = Convert.ToBoolean(parameters.FTPimagingWorkstationUsesSSL);
                myCommunicationsPage2.workstationFTP.Login = parameters.FTPimagingWorkstationLogin;
                myCommunicationsPage2.workstationFTP.Password = parameters.FTPimagingWorkstationPassword;
                myCommunicationsPage2.workstationFTP.serverIP.IPAddress = parameters.FTPimagingWorkstationIP;
                myCommunicationsPage2.workstationFTP.serverIP.Port =Convert.ToUInt16(parameters.FTPimagingWorkstationPort);

                // freq and delta feed the custom controls page; save_Click checks the pollingFreq
                // and deltaFreq text boxes for binding errors before reading them back.
                myCustomControlsPage.freq = Convert.ToUInt16(parameters.freq);
                myCustomControlsPage.delta = Convert.ToUInt16(parameters.delta);
                // The mover endpoint's port comes from the field named port, and save_Click writes
                // it back to that same field.
                myCommunicationsPage.moverIP.Port = Convert.ToUInt16(parameters.port);
                myCommunicationsPage.comPort = Convert.ToUInt16(parameters.comPort);
                myCommunicationsPage.otherConsoleIP.Port = Convert.ToUInt16(parameters.ConsolePort);
                myCommunicationsPage.ConsoleServicePort = Convert.ToUInt16(parameters.ConsoleServicePort);
                myCommunicationsPage.DatabaseClusterDirectory = parameters.DatabaseClusterDirectory;
                myCommunicationsPage.DatabaseServiceName = parameters.DatabaseServiceName;
                // Camera endpoint, credentials and DirectShow capture values follow; save_Click
                // reads each of them back under the same property names.
                myCameraPage.cameraIP.IPAddress = parameters.camIPAddress;
                myCameraPage.cameraIP.Port=Convert.ToUInt16(parameters.CameraPort);
                myCameraPage.CameraDisplayDelay=Convert.ToUInt16(parameters.CameraDisplayDelay);
                myCameraPage.CameraEndConnectString=parameters.CameraEndConnectString;
                myCameraPage.CameraEndConnectZoomString=parameters.CameraEndConnectZoomString;
                myCameraPage.CameraLogin=parameters.CameraLogin;
                // DirectShow frame rate and resolution are converted to 16 bits, so widths and
                // heights above 65535 cannot be represented.
                myCameraPage.CameraDirectShowFPS = Convert.ToUInt16(parameters.CameraDirectShowFPS);
                myCameraPage.CameraDirectShowChroma = parameters.CameraDirectShowChroma;
                myCameraPage.CameraDirectShowResolutionWidth = Convert.ToUInt16(parameters.CameraDirectShowResolutionWidth);
                myCameraPage.CameraDirectShowResolutionHeight = Convert.ToUInt16(parameters.CameraDirectShowResolutionHeight);
                myCameraPage.CameraDirectShowID = parameters.CameraDirectShowID;
                myCameraPage.CameraPassword = parameters.camPassword;
                myCameraPage.CameraCrop = Convert.ToUInt16(parameters.CameraCrop);
                myCameraPage.CameraWindowsID = parameters.CameraWindowsID;
                // The display mode is chosen by matching numbers. With no matching item the combo
                // keeps its previous selection, and save_Click refuses to save while displayMode
                // has none.
                setUInt16ComboBoxSelection(parameters.CameraDisplayMode, myCameraPage.displayMode);
                // Kept only in memory so the save path can carry it through untouched.
                hashPass = parameters.hashedAdministrationPassword;
                myCommunicationsPage.DBLogin = parameters.DBLogin;
                myCommunicationsPage.DBName = parameters.DBName;
                myCommunicationsPage.DBPassword = parameters.DBPassword;
                myCommunicationsPage.databaseIP.Port = Convert.ToUInt16(parameters.DBPort);
                myCommunicationsPage.GeneCOMport = Convert.ToUInt16(parameters.geneComPort);
                // Various-page flags and display values; the primary and secondary resolutions are
                // stored as separate width and height fields.
                myVariousPage.ShowAnimations = Convert.ToBoolean(parameters.ShowAnimations);
                myVariousPage.PerformanceTests= Convert.ToBoolean(parameters.PerformanceTests);
                myVariousPage.USBMicro= Convert.ToBoolean(parameters.USBMicro);
                myTactilePage.tactileLockTime = Convert.ToUInt16(parameters.tactileLockTime);
                myVariousPage.DesiredFramerate = Convert.ToUInt16(parameters.DesiredFramerate);
                myVariousPage.SoftwareOnly = Convert.ToBoolean(parameters.SoftwareOnly);
                myVariousPage.ResolutionSecondaryHeight = Convert.ToUInt16(parameters.ResolutionSecondaryHeight);
                myVariousPage.ResolutionSecondaryWidth = Convert.ToUInt16(parameters.ResolutionSecondaryWidth);
                myVariousPage.PositiveTiltingClockwise = Convert.ToBoolean(parameters.PositiveTiltingClockwise);
                myVariousPage.ShowMouseCursor = Convert.ToBoolean(parameters.ShowMouseCursor);
                // Touch-screen tuning: deadzone, scroll factor, direct mode time and the per-axis
                // touch speeds, all 16-bit values.
                myTactilePage.TouchScreenDeadzone = Convert.ToUInt16(parameters.TouchScreenDeadzone);
                myTactilePage.TouchScreenScrollFactor = Convert.ToUInt16(parameters.TouchScreenScrollFactor);
                myTactilePage.DirectModeTime = Convert.ToUInt16(parameters.DirectModeTime);
                myVariousPage.CollimatorDisplaysSecondScreen = Convert.ToBoolean(parameters.CollimatorDisplaysSecondScreen);
                myTactilePage.TouchLongSpeed= Convert.ToUInt16(parameters.TouchLongSpeed);
                myTactilePage.TouchTransSpeed = Convert.ToUInt16(parameters.TouchTransSpeed);
                myTactilePage.TouchColumnSpeed = Convert.ToUInt16(parameters.TouchColumnSpeed);
                myTactilePage.TouchTubeSpeed = Convert.ToUInt16(parameters.TouchTubeSpeed);
                myTactilePage.TouchFocalSpeed = Convert.ToUInt16(parameters.TouchFocalSpeed);
                myTactilePage.TouchLifterSpeed = Convert.ToUInt16(parameters.TouchLifterSpeed);
                // The socket read and write frequencies and the table refresh value live on the
                // table page.
                myTablePage.SocketWriteFrequency = Convert.ToUInt16(parameters.socketWriteFreq);
                myTablePage.SocketReadFrequency = Convert.ToUInt16(parameters.socketReadFreq);
                myGeneratorPage.UseARO = Convert.ToBoolean(parameters.UseARO);
                myGeneratorPage.CanAcknowledgeGenerator = Convert.ToBoolean(parameters.CanAcknowledgeGenerator);
                myGeneratorPage.GeneTomoMode=Convert.ToBoolean(parameters.GeneTomoMode);
                // The only value here converted to 32 bits, so the maximum detector integration
                // time may exceed 65535 where the other numeric fields may not.
                mySpecialExamsPage.MaximumDetectorIntegrationTime = Convert.ToUInt32(parameters.MaximumDetectorIntegrationTime);
                mySpecialExamsPage.StitchingTimer = Convert.ToUInt16(parameters.StitchingTimer);
                // Protocol timer on the APR page, validated through protocolTimerField before
                // saving.
                myAPRPage.ProtocolTimer = Convert.ToUInt16(parameters.ProtocolTimer);
                myTablePage.TableRefresh = Convert.ToUInt16(parameters.TableRefresh);
                myGeneratorPage.GeneMinGraphyBipTime = Convert.ToUInt16(parameters.GeneMinGraphyBipTime);
                myGeneratorPage.AECFixedBackupTime= Convert.ToUInt16(parameters.AECFixedBackupTime);
                myCollimatorPage.CollimatMaxX= Convert.ToUInt16(parameters.CollimatMaxX);
                myCollimatorPage.CollimatMedX=Convert.ToUInt16(parameters.CollimatMedX);
                myCollimatorPage.CollimatMinX=Convert.ToUInt16(parameters.CollimatMinX);
                myCollimatorPage.CollimatMaxY=Convert.ToUInt16(parameters.CollimatMaxY);
                myCollimatorPage.CollimatMedY= Convert.ToUInt16(parameters.CollimatMedY);
                myCollimatorPage.CollimatMinY= Convert.ToUInt16(parameters.CollimatMinY);
                // APR switches: auto progress, the two bypass flags and the enable flag are all
                // plain booleans.
                myAPRPage.protocolsAutoProgress=Convert.ToBoolean(parameters.protocolsAutoProgress);
                myAPRPage.BypassCMTAPR=Convert.ToBoolean(parameters.BypassCMTAPR);
                myAPRPage.BypassBELVEVEXColliAPR=Convert.ToBoolean(parameters.BypassBELVEVEXColliAPR);
                myTablePage.TableAnticol=Convert.ToBoolean(parameters.TableAnticol);
                myAPRPage.aprEnabled=Convert.ToBoolean(parameters.aprEnabled);
                // Special-exam defaults, speed limits and the four URO presets, each as a 16-bit
                // value.
                mySpecialExamsPage.defaultTomoTOD= Convert.ToUInt16(parameters.defaultTomoTOD);
                mySpecialExamsPage.MaxColumnSpeed=Convert.ToUInt16(parameters.MaxColumnSpeed);
                mySpecialExamsPage.DefaultUROLeft=Convert.ToBoolean(parameters.DefaultUROLeft);
                mySpecialExamsPage.DefaultUROSeated=Convert.ToBoolean(parameters.DefaultUROSeated);
                mySpecialExamsPage.UROSeatedLeftPreset= Convert.ToUInt16(parameters.UROSeatedLeftPreset);
                mySpecialExamsPage.UROSeatedRightPreset=Convert.ToUInt16(parameters.UROSeatedRightPreset);
                mySpecialExamsPage.UROStandingLeftPreset=Convert.ToUInt16(parameters.UROStandingLeftPreset);
                mySpecialExamsPage.UROStandingRightPreset=Convert.ToUInt16(parameters.UROStandingRightPreset);
                mySpecialExamsPage.UROTiltingSpeed=Convert.ToUInt16(parameters.UROTiltingSpeed);
                mySpecialExamsPage.URORotationPoint=Convert.ToUInt16(parameters.URORotationPoint);
                // Primary display resolution as height and width; save_Click validates the resoX
                // and resoY fields before reading them.
                myVariousPage.ResolutionHeight = Convert.ToUInt16(parameters.resolutionHeight);
                myVariousPage.ResolutionWidth= Convert.ToUInt16(parameters.resolutionWidth);
                myCollimatorPage.LampAuto= Convert.ToBoolean(parameters.lampAuto);
                myVariousPage.MicroToggle = Convert.ToBoolean(parameters.MicroToggle);
                myTablePage.GroupColPos = Convert.ToBoolean(parameters.GroupColPos);
                mySpecialExamsPage.offset=Convert.ToUInt16(parameters.offset);
                // Generator refresh time, validated through the geneRefreshTime field on save.
                myGeneratorPage.GeneRefreshTime= Convert.ToUInt16(parameters.GeneRefreshTime);
                mySpecialExamsPage.defaultTOD=Convert.ToUInt16(parameters.defaultTOD);
                mySpecialExamsPage.FromFeetToHead=Convert.ToBoolean(parameters.FromFeetToHead);
                myVariousPage.InvertColumn=Convert.ToBoolean(parameters.InvertColumn);
                myVariousPage.MusicAuto = Convert.ToBoolean(parameters.MusicAuto);
                myTablePage.CassetteAutoeject = Convert.ToBoolean(parameters.CassetteAutoeject);

                // Languages come from a LanguageSettings built with the running language;
                // getLanguages returns a HashSet, so each culture name occurs once in the set.
                LanguageSettings ls = new LanguageSettings(myApp.settings.language);
                HashSet<String> cultureList = ls.getLanguages();
                foreach (string culture in cultureList)
                {

                    // Entries already in the combo from an earlier load are skipped, so reopening
                    // the page does not duplicate them.
                    if (!myVariousPage.languageComboBox.Items.Contains(culture))
                    {
                        myVariousPage.languageComboBox.Items.Add(culture);
                    }
                }
                // Selection uses the language string itself, the same string that save_Click casts
                // back out of SelectedItem.
                myVariousPage.languageComboBox.SelectedItem = parameters.language;

                // These combos hold PlatinumComboBoxItem<int> entries and are matched on their
                // attached number.
                setUInt16ComboBoxSelection(parameters.multiconsoleMode, myVariousPage.multiclientsComboBox);
                setUInt16ComboBoxSelection(parameters.Skin, myVariousPage.skinComboBox);
                setUInt16ComboBoxSelection(parameters.JoysticksBoard, myVariousPage.joysticksComboBox);
                setUInt16ComboBoxSelection(parameters.customButtonFunction, myCustomControlsPage.customButtonComboBox);
                setUInt16ComboBoxSelection(parameters.bodyPartsSelectionMode, myAPRPage.bodyPartsSelections);
                // The workstation type chosen here decides in save_Click whether a time
                // synchronisation starts; type 1 is the case that triggers it.
                setUInt16ComboBoxSelection(parameters.workstationType, myAPRPage.workstationSelections);
                setUInt16ComboBoxSelection(parameters.CameraRotation, myCameraPage.cameraRotationComboBox);
                // Example: a stored lightMode of 1 selects the item whose attached value is 2.
                // Because save_Click reads lightModeSelection, the next save stores 2.
                if (Convert.ToUInt16(parameters.lightMode) == 1)
                {
                    // Hardware Light Alignment is no longer supported
                    // Automatically switch to Auto Light Mode
                    setUInt16ComboBoxSelection(2, myCollimatorPage.lightModeSelection);
                }
                else
                {
                    // Any other stored light mode, including one no item carries, goes through the
                    // normal matching and may leave the combo unchanged.
                    setUInt16ComboBoxSelection(parameters.lightMode, myCollimatorPage.lightModeSelection);
                }
                setUInt16ComboBoxSelection(parameters.flipMode, myTablePage.flipsSelection);
                // The default patient is matched only when the application reports a database.
                // Each StringResource's myId is compared with the stored id; if several match, the
                // last stays selected, and no match leaves Selection as it was.
                if (myApp.isDatabaseFound())
                {
                    foreach (StringResource sr in myAPRPage.patientSelector.Collection)
                    {
                        if (sr.myId.Equals(parameters.defaultPatient))
                        {
                            myAPRPage.patientSelector.Selection = sr;
                        }
                    }
                }
                // Generator combos: bip mode, generator type and dosimetry mode by number, then
                // the three dosimetry units by string.
                setUInt16ComboBoxSelection(parameters.scopyBipsModes, myGeneratorPage.scopyBipMode);
                setUInt16ComboBoxSelection(parameters.GeneratorType, myGeneratorPage.generatorType);
                setUInt16ComboBoxSelection(parameters.dosimetryMode, myGeneratorPage.dosiMode);
                setStringComboBoxSelection(parameters.dosimetryAreaUnit, myGeneratorPage.areaUnit);
                setStringComboBoxSelection(parameters.dosimetryDoseUnit, myGeneratorPage.doseUnit);
                setStringComboBoxSelection(parameters.dosimetryTimeUnit, myGeneratorPage.timeUnit);

                // Each of the four collimator filter slots and the default filter has its own
                // combo, matched independently.
                setUInt16ComboBoxSelection(parameters.zeroColFilter, myCollimatorPage.zeroFilterCombo);
                setUInt16ComboBoxSelection(parameters.oneColFilter, myCollimatorPage.oneFilterCombo);
                setUInt16ComboBoxSelection(parameters.twoColFilter, myCollimatorPage.twoFilterCombo);
                setUInt16ComboBoxSelection(parameters.threeColFilter, myCollimatorPage.threeFilterCombo);
                setUInt16ComboBoxSelection(parameters.defaultCollimatorFilter, myCollimatorPage.defaultFilterSelection);

                // Each machine axis maps to a joystick choice through its own combo; save_Click
                // requires all nine to have a selection.
                setUInt16ComboBoxSelection(parameters.TubeControlAxis, myCustomControlsPage.tubeJoystick);
                setUInt16ComboBoxSelection(parameters.ColumnControlAxis, myCustomControlsPage.columnJoystick);
                setUInt16ComboBoxSelection(parameters.FocalControlAxis, myCustomControlsPage.focalJoystick);
                setUInt16ComboBoxSelection(parameters.CrossControlAxis, myCustomControlsPage.crossJoystick);
                setUInt16ComboBoxSelection(parameters.LongControlAxis, myCustomControlsPage.longJoystick);
                setUInt16ComboBoxSelection(parameters.TransversalControlAxis, myCustomControlsPage.transversalJoystick);
                setUInt16ComboBoxSelection(parameters.LongitudinalControlAxis, myCustomControlsPage.longitudinalJoystick);
                setUInt16ComboBoxSelection(parameters.LifterControlAxis, myCustomControlsPage.lifterJoystick);
                setUInt16ComboBoxSelection(parameters.TiltingControlAxis, myCustomControlsPage.tiltingJoystick);
                // Per-axis inversion flags, converted to booleans and written back one by one in
                // save_Click.
                myCustomControlsPage.InvertLongitudinal = Convert.ToBoolean(parameters.InvertLongitudinal);
                myCustomControlsPage.LongInversion = Convert.ToBoolean(parameters.LongInversion);
                myCustomControlsPage.LifterInversion = Convert.ToBoolean(parameters.LifterInversion);
                myCustomControlsPage.TiltingInversion = Convert.ToBoolean(parameters.TiltingInversion);
                myCustomControlsPage.CrossInversion = Convert.ToBoolean(parameters.CrossInversion);
                myCustomControlsPage.TransversalInversion = Convert.ToBoolean(parameters.TransversalInversion);
                myCustomControlsPage.FocalInversion = Convert.ToBoolean(parameters.FocalInversion);
                myCustomControlsPage.TubeInversion = Convert.ToBoolean(parameters.TubeInversion);
                myCustomControlsPage.ColumnInversion = Convert.ToBoolean(parameters.ColumnInversion);

                // One exclusive flag per joystick, J1 to J4.
                myCustomControlsPage.J1Exclusive = Convert.ToBoolean(parameters.J1Exclusive);
                myCustomControlsPage.J2Exclusive = Convert.ToBoolean(parameters.J2Exclusive);
                myCustomControlsPage.J3Exclusive = Convert.ToBoolean(parameters.J3Exclusive);
                myCustomControlsPage.J4Exclusive = Convert.ToBoolean(parameters.J4Exclusive);

                // Reached only after every assignment above succeeds, so false means the whole
                // parameter set was applied.
                myComAccessFailed = false;
            }
            catch (DBException)
            {
                // A DBException at any step leaves the remaining fields unassigned. The pages keep
                // their earlier values or their own defaults, and the flag turns true.
                myComAccessFailed = true;
            }
            

            // Checking visibility and functionality of menu
            App app = (App)App.Current;
            // User level 1 unlocks the communications, table and generator tabs, and level 0 locks
            // them. Any other value leaves those buttons as they were.
            if (app.currentUserIdentification == 1)
            {
                communicationsButton.IsEnabled = true;
                tableButton.IsEnabled = true;
                generatorButton.IsEnabled = true;
            }
            else if (app.currentUserIdentification == 0)
            {
                communicationsButton.IsEnabled = false;
                // Unchecked here because menuClicked clears IsChecked only on enabled buttons, so
                // a disabled button left checked would keep its checked look.
                communicationsButton.IsChecked = false;
                
                tableButton.IsEnabled = false;
                tableButton.IsChecked = false;
                
                generatorButton.IsEnabled = false;
                generatorButton.IsChecked = false;
            }
            // Keeps the tab already open when it is still allowed; otherwise the first enabled
            // button in menu order is chosen.
            ToggleButton firstAvailableButton = null;
            foreach (ToggleButton child in menu.Children)
            {
                // For example, when the page is reopened with the camera tab checked and enabled,
                // the handler returns here and the frame stays on the camera page.
                if(Convert.ToBoolean(child.IsChecked) && child.IsEnabled)
                {
                    return;
                }
                else if(child.IsEnabled && firstAvailableButton==null)
                {
                    // Only the first enabled button is remembered, so the topmost available tab
                    // wins.
                    firstAvailableButton = child;
                }
            }
            // Called with null event args, which menuClicked allows by skipping e.Handled.
            menuClicked(firstAvailableButton, null);
        }


        // Supporting functions
        // combobox innitialisations
        private static void setUInt16ComboBoxSelection(ushort?val, ComboBox combo)
        {
            // Selects, in a combo whose items are all PlatinumComboBoxItem<int>, the item whose
            // attached number equals val. Each match overwrites the previous selection, so the
            // last match wins. A null val leaves the combo untouched, and so does a value no item
            // carries, for example 4 against items 0 to 3.
            int intVal;
            if (val!=null)
            {
                intVal = Convert.ToUInt16(val);
                // foreach casts every item; an item of another type throws InvalidCastException to
                // the caller.
                foreach(PlatinumComboBoxItem<int> item in combo.Items)
                {
                    if (item.AttachedObject == intVal)
                    {
                        // Setting SelectedItem here is the only change made; non-matching items
                        // are never deselected explicitly, since a single-selection combo replaces
                        // the previous selection.
                        combo.SelectedItem = item;
                    }
                }
            }
        }
        
        private static void setStringComboBoxSelection(string val, ComboBox combo)
        {
            // Same matching as the numeric version, but by string.Equals, which is ordinal and
            // case-sensitive: "s" does not match "S". A null val leaves the combo untouched.
            if (val!=null)
            {
                foreach (PlatinumComboBoxItem<string> item in combo.Items)
                {
                    if (item.AttachedObject.Equals(val))
                    {
                        combo.SelectedItem = item;
                    }
                }
            }
        }

        // SAVE/CANCEL Operations
        private void save_Click(object sender, RoutedEventArgs e)
        {
            // Guard for the whole save. Every listed text box must show no binding error, every
            // endpoint control must report no error, and every listed combo and the patient
            // selector must hold a selection. If any check fails, nothing is saved and no message
            // appears. The patient selection is required even when no database is found.
            if (!myCustomControlsPage.deltaFreq.GetBindingExpression(TextBox.TextProperty).HasError &&
                !myCustomControlsPage.pollingFreq.GetBindingExpression(TextBox.TextProperty).HasError &&
                !myCommunicationsPage.moverIP.HasError &&
                !myCameraPage.cameraIP.HasError &&
                !myCommunicationsPage2.axisControllerFTP.serverIP.HasError &&
                !myCommunicationsPage2.moverFTP.serverIP.HasError &&
                !myCommunicationsPage2.workstationFTP.serverIP.HasError &&
                !myCommunicationsPage.moverLocalBinding.HasError &&
                !myCommunicationsPage.workstationLocalBinding.HasError &&
                !myCommunicationsPage.comField.GetBindingExpression(TextBox.TextProperty).HasError &&
                !myCommunicationsPage.sgbdTimeoutField.GetBindingExpression(TextBox.TextProperty).HasError &&
                !myCommunicationsPage.dbCluster.GetBindingExpression(TextBox.TextProperty).HasError &&
                !myCommunicationsPage.dbServiceName.GetBindingExpression(TextBox.TextProperty).HasError &&
                !mySpecialExamsPage.maximumIntegrationTimeField.GetBindingExpression(TextBox.TextProperty).HasError &&
                !mySpecialExamsPage.stitchingTimerField.GetBindingExpression(TextBox.TextProperty).HasError &&
                !myAPRPage.protocolTimerField.GetBindingExpression(TextBox.TextProperty).HasError &&
                !mySpecialExamsPage.maxColumnSpeedField.GetBindingExpression(TextBox.TextProperty).HasError &&
                !myCommunicationsPage.geneComField.GetBindingExpression(TextBox.TextProperty).HasError &&
                !myCameraPage.camPassField.GetBindingExpression(TextBox.TextProperty).HasError &&
                !myCommunicationsPage.databaseIP.HasError &&
                !myCommunicationsPage.otherConsoleIP.HasError &&
                !myCommunicationsPage.workstationIP.HasError &&
                !myCommunicationsPage.consoleServicePortField.GetBindingExpression(TextBox.TextProperty).HasError &&
                !myCommunicationsPage.dbname.GetBindingExpression(TextBox.TextProperty).HasError &&
                !myCameraPage.camEndConnectStringField.GetBindingExpression(TextBox.TextProperty).HasError &&
                !myCameraPage.camEndConnectStringZoomedField.GetBindingExpression(TextBox.TextProperty).HasError &&
                !myCameraPage.camDirectShowID.GetBindingExpression(TextBox.TextProperty).HasError &&
                !myCameraPage.camWindowsID.GetBindingExpression(TextBox.TextProperty).HasError &&
                !myCameraPage.camDirectShowChroma.GetBindingExpression(TextBox.TextProperty).HasError &&
                !myCameraPage.camDirectShowFPS.GetBindingExpression(TextBox.TextProperty).HasError &&
                !myCameraPage.camDirectShowResolutionHeight.GetBindingExpression(TextBox.TextProperty).HasError &&
                !myCameraPage.camDirectShowResolutionWidth.GetBindingExpression(TextBox.TextProperty).HasError &&
                !myCameraPage.videoCropField.GetBindingExpression(TextBox.TextProperty).HasError &&
                myCameraPage.displayMode.SelectedItem!=null &&
                !myCommunicationsPage.dblogin.GetBindingExpression(TextBox.TextProperty).HasError &&
                !myCommunicationsPage.dbpassword.GetBindingExpression(TextBox.TextProperty).HasError &&
                !myTablePage.sockWriteFreq.GetBindingExpression(TextBox.TextProperty).HasError && 
                !myTablePage.tableRefreshField.GetBindingExpression(TextBox.TextProperty).HasError &&
                !myCollimatorPage.colMaxX.GetBindingExpression(TextBox.TextProperty).HasError &&
                !myCollimatorPage.colMedX.GetBindingExpression(TextBox.TextProperty).HasError &&
                !myCollimatorPage.colMinX.GetBindingExpression(TextBox.TextProperty).HasError &&
                !myCollimatorPage.colMaxY.GetBindingExpression(TextBox.TextProperty).HasError &&
                !myCollimatorPage.colMedY.GetBindingExpression(TextBox.TextProperty).HasError &&
                !myCollimatorPage.colMinY.GetBindingExpression(TextBox.TextProperty).HasError &&
                !myVariousPage.resoX.GetBindingExpression(TextBox.TextProperty).HasError &&
                !myVariousPage.resoY.GetBindingExpression(TextBox.TextProperty).HasError &&
                !myVariousPage.resoSecX .GetBindingExpression(TextBox.TextProperty).HasError &&
                !myVariousPage.resoSecY .GetBindingExpression(TextBox.TextProperty).HasError &&
                !myTactilePage.tactleLockTimeField.GetBindingExpression(TextBox.TextProperty).HasError &&
                !myVariousPage.desiredFramerateField.GetBindingExpression(TextBox.TextProperty).HasError &&
                !myTactilePage.touchScreenDeadzoneField.GetBindingExpression(TextBox.TextProperty).HasError && 
                !myTactilePage.tactleScrollFactorField.GetBindingExpression(TextBox.TextProperty).HasError &&
                !myTactilePage.directModeTimeField.GetBindingExpression(TextBox.TextProperty).HasError &&
                !mySpecialExamsPage.offsetField.GetBindingExpression(TextBox.TextProperty).HasError &&
                !mySpecialExamsPage.defaultTODField.GetBindingExpression(TextBox.TextProperty).HasError &&
                !mySpecialExamsPage.defaultTomoTODField.GetBindingExpression(TextBox.TextProperty).HasError && 
                !mySpecialExamsPage.UROStandingRightField.GetBindingExpression(TextBox.TextProperty).HasError &&
                !mySpecialExamsPage.UROStandingLeftField.GetBindingExpression(TextBox.TextProperty).HasError &&
                !mySpecialExamsPage.UROSeatedRightField.GetBindingExpression(TextBox.TextProperty).HasError &&
                !mySpecialExamsPage.UROSeatedLeftField.GetBindingExpression(TextBox.TextProperty).HasError &&
                !mySpecialExamsPage.UROSpeedField.GetBindingExpression(TextBox.TextProperty).HasError &&
                !mySpecialExamsPage.URORotationPointField.GetBindingExpression(TextBox.TextProperty).HasError &&
                !myGeneratorPage.geneRefreshTime.GetBindingExpression(TextBox.TextProperty).HasError &&
                !myGeneratorPage.geneMinBipTime.GetBindingExpression(TextBox.TextProperty).HasError &&
                !myGeneratorPage.AECFixedBackupTimeField.GetBindingExpression(TextBox.TextProperty).HasError &&
                myVariousPage.languageComboBox.SelectedItem!=null &&
                myVariousPage.multiclientsComboBox.SelectedItem!=null &&
                myVariousPage.skinComboBox.SelectedItem != null &&
                myVariousPage.joysticksComboBox.SelectedItem != null &&
                myCustomControlsPage.customButtonComboBox.SelectedItem != null &&
                myAPRPage.bodyPartsSelections.SelectedItem != null &&
                myAPRPage.workstationSelections.SelectedItem != null &&
                myTablePage.flipsSelection.SelectedItem != null &&
                myGeneratorPage.scopyBipMode.SelectedItem != null &&
                myGeneratorPage.dosiMode.SelectedItem != null &&
                myGeneratorPage.areaUnit.SelectedItem != null &&
                myGeneratorPage.doseUnit.SelectedItem != null &&
                myGeneratorPage.timeUnit.SelectedItem != null &&
                myGeneratorPage.generatorType.SelectedItem != null &&
                myCameraPage.cameraRotationComboBox.SelectedItem!=null &&
                myCollimatorPage.zeroFilterCombo.SelectedItem != null &&
                myCollimatorPage.oneFilterCombo.SelectedItem != null &&
                myCollimatorPage.twoFilterCombo.SelectedItem != null &&
                myCollimatorPage.threeFilterCombo.SelectedItem != null &&
                myCollimatorPage.defaultFilterSelection.SelectedItem != null &&
                myAPRPage.patientSelector.Selection != null &&
               myCustomControlsPage.tubeJoystick.SelectedItem != null &&
               myCustomControlsPage.columnJoystick.SelectedItem != null &&
               myCustomControlsPage.focalJoystick.SelectedItem != null &&
               myCustomControlsPage.crossJoystick.SelectedItem != null &&
               myCustomControlsPage.longJoystick.SelectedItem != null &&
               myCustomControlsPage.longitudinalJoystick.SelectedItem != null &&
               myCustomControlsPage.transversalJoystick.SelectedItem != null &&
               myCustomControlsPage.lifterJoystick.SelectedItem != null &&
               myCustomControlsPage.tiltingJoystick.SelectedItem != null
                )
            {
                // Fresh object for this save; any field not assigned below keeps the initial value
                // VariousSettings gives it.
                setts=new VariousSettings();
                setts.CameraPort = myCameraPage.cameraIP.Port;
                setts.CameraDisplayDelay = myCameraPage.CameraDisplayDelay;
                setts.CameraEndConnectString = myCameraPage.CameraEndConnectString;
                setts.CameraEndConnectZoomString = myCameraPage.CameraEndConnectZoomString;
                setts.CameraLogin = myCameraPage.CameraLogin;

                // Combo items carry an int that is narrowed to ushort; Convert.ToUInt16 throws
                // OverflowException for an int outside 0 to 65535.
                PlatinumComboBoxItem<int> display = (PlatinumComboBoxItem<int>)myCameraPage.displayMode.SelectedItem;
                setts.CameraDisplayMode = Convert.ToUInt16(display.AttachedObject);

                // The same local is reused for the rotation combo, which also holds
                // PlatinumComboBoxItem<int> entries.
                display = (PlatinumComboBoxItem<int>)myCameraPage.cameraRotationComboBox.SelectedItem;
                setts.CameraRotation = Convert.ToUInt16(display.AttachedObject);

                setts.CameraDirectShowChroma = myCameraPage.CameraDirectShowChroma;
                setts.CameraDirectShowFPS = myCameraPage.CameraDirectShowFPS;
                setts.CameraDirectShowID= myCameraPage.CameraDirectShowID;
                setts.CameraDirectShowResolutionWidth = myCameraPage.CameraDirectShowResolutionWidth;
                setts.CameraDirectShowResolutionHeight = myCameraPage.CameraDirectShowResolutionHeight;
                setts.CameraWindowsID = myCameraPage.CameraWindowsID;

                // Local bindings are copied back in the same pairing used on load: mover address
                // and port, then workstation port and address.
                setts.LocalBindIP = myCommunicationsPage.moverLocalBinding.IPAddress;
                setts.LocalMoverPort=myCommunicationsPage.moverLocalBinding.Port;
                setts.LocalBindPort =  myCommunicationsPage.workstationLocalBinding.Port;
                setts.LocalWorkstationBindIP = myCommunicationsPage.workstationLocalBinding.IPAddress;
                setts.DatabasePollTimeout = myCommunicationsPage.DatabasePollTimeout;

                // FTP endpoints are copied back field by field, with passive flag, SSL flag,
                // login, password, address and port.
                setts.FTPaxisControllerPassive = myCommunicationsPage2.axisControllerFTP.IsPassive;
                setts.FTPaxisControllerUsesSSL = myCommunicationsPage2.axisControllerFTP.UsesSSL;
                setts.FTPaxisControllerLogin = myCommunicationsPage2.axisControllerFTP.Login;
                setts.FTPaxisControllerPassword = myCommunicationsPage2.axisControllerFTP.Password;
                setts.FTPaxisControllerIP = myCommunicationsPage2.axisControllerFTP.serverIP.IPAddress;
                setts.FTPaxisControllerPort = myCommunicationsPage2.axisControllerFTP.serverIP.Port;
                setts.FTPmoverPassive = myCommunicationsPage2.moverFTP.IsPassive;
                setts.FTPmoverUsesSSL = myCommunicationsPage2.moverFTP.UsesSSL;
                setts.FTPmoverLogin = myCommunicationsPage2.moverFTP.Login;
                setts.FTPmoverPassword = myCommunicationsPage2.moverFTP.Password;
                setts.FTPmoverPort = myCommunicationsPage2.moverFTP.serverIP.Port;
                setts.FTPimagingWorkstationPassive = myCommunicationsPage2.workstationFTP.IsPassive;
                setts.FTPimagingWorkstationUsesSSL = myCommunicationsPage2.workstationFTP.UsesSSL;
                setts.FTPimagingWorkstationLogin = myCommunicationsPage2.workstationFTP.Login;
                setts.FTPimagingWorkstationPassword = myCommunicationsPage2.workstationFTP.Password;
                setts.FTPimagingWorkstationIP = myCommunicationsPage2.workstationFTP.serverIP.IPAddress;
                setts.FTPimagingWorkstationPort = myCommunicationsPage2.workstationFTP.serverIP.Port;

                // Main communication endpoints: each address and port comes from the endpoint
                // control that the load step filled.
                setts.ConsoleServicePort = myCommunicationsPage.ConsoleServicePort;
                setts.belvevexIP = myCommunicationsPage.workstationIP.IPAddress;
                setts.consoleIP = myCommunicationsPage.otherConsoleIP.IPAddress;
                setts.comPort = myCommunicationsPage.comPort;
                setts.ConsolePort = myCommunicationsPage.otherConsoleIP.Port;
                setts.belvevexPort = myCommunicationsPage.workstationIP.Port;
                setts.delta = myCustomControlsPage.delta;
                setts.freq = myCustomControlsPage.freq;
                setts.moverIP = myCommunicationsPage.moverIP.IPAddress;
                setts.port = myCommunicationsPage.moverIP.Port;
                setts.camIPAddress = myCameraPage.cameraIP.IPAddress;
                setts.camPassword = myCameraPage.CameraPassword;
                setts.CameraCrop = myCameraPage.CameraCrop;
                // Remaining scalar settings are copied from the child page properties, in an order
                // that has no effect on the result.
                setts.GeneRefreshTime = myGeneratorPage.GeneRefreshTime;
                setts.geneComPort = myCommunicationsPage.GeneCOMport;
                setts.tactileLockTime = myTactilePage.tactileLockTime;
                // Written back exactly as loaded, since no control on this page changes it.
                setts.hashedAdministrationPassword = hashPass;
                setts.DBServerIP = myCommunicationsPage.databaseIP.IPAddress;
                setts.DBLogin = myCommunicationsPage.DBLogin;
                setts.DBName = myCommunicationsPage.DBName;
                setts.DBPassword = myCommunicationsPage.DBPassword;
                setts.DBPort = myCommunicationsPage.databaseIP.Port;
                setts.GeneMinGraphyBipTime = myGeneratorPage.GeneMinGraphyBipTime;
                setts.AECFixedBackupTime = myGeneratorPage.AECFixedBackupTime;
                setts.TableRefresh = myTablePage.TableRefresh;
                setts.socketReadFreq = myTablePage.SocketReadFrequency;
                setts.socketWriteFreq = myTablePage.SocketWriteFrequency;
                setts.UseARO = myGeneratorPage.UseARO;
                setts.CanAcknowledgeGenerator = myGeneratorPage.CanAcknowledgeGenerator;
                setts.ShowAnimations = myVariousPage.ShowAnimations;
                setts.TouchScreenDeadzone = myTactilePage.TouchScreenDeadzone;
                setts.DatabaseClusterDirectory = myCommunicationsPage.DatabaseClusterDirectory;
                setts.DatabaseServiceName = myCommunicationsPage.DatabaseServiceName;
                setts.MaximumDetectorIntegrationTime = mySpecialExamsPage.MaximumDetectorIntegrationTime;
                setts.StitchingTimer = mySpecialExamsPage.StitchingTimer;
                // The protocol timer comes from the APR page, matching where it was loaded.
                setts.ProtocolTimer = myAPRPage.ProtocolTimer;
                setts.MaxColumnSpeed = mySpecialExamsPage.MaxColumnSpeed;
                setts.DefaultUROLeft = mySpecialExamsPage.DefaultUROLeft;
                setts.DefaultUROSeated = mySpecialExamsPage.DefaultUROSeated;
                setts.UROSeatedLeftPreset = mySpecialExamsPage.UROSeatedLeftPreset;
                setts.UROSeatedRightPreset = mySpecialExamsPage.UROSeatedRightPreset;
                setts.UROStandingLeftPreset = mySpecialExamsPage.UROStandingLeftPreset;
                setts.UROStandingRightPreset = mySpecialExamsPage.UROStandingRightPreset;
                setts.UROTiltingSpeed = mySpecialExamsPage.UROTiltingSpeed;
                setts.URORotationPoint = mySpecialExamsPage.URORotationPoint;
                // Collimator limits for X and Y (maximum, medium, minimum) are copied as loaded,
                // with no check here that they are ordered.
                setts.CollimatMaxX = myCollimatorPage.CollimatMaxX;
                setts.CollimatMedX = myCollimatorPage.CollimatMedX;
                setts.CollimatMinX = myCollimatorPage.CollimatMinX;
                setts.CollimatMaxY = myCollimatorPage.CollimatMaxY;
                setts.CollimatMedY = myCollimatorPage.CollimatMedY;
                setts.CollimatMinY = myCollimatorPage.CollimatMinY;
                setts.resolutionHeight = myVariousPage.ResolutionHeight;
                setts.resolutionWidth = myVariousPage.ResolutionWidth;
                setts.MusicAuto = myVariousPage.MusicAuto;
                setts.MicroToggle = myVariousPage.MicroToggle;
                setts.USBMicro = myVariousPage.USBMicro;
                setts.PositiveTiltingClockwise = myVariousPage.PositiveTiltingClockwise;
                // The patient id is copied only with a database present; otherwise defaultPatient
                // keeps the fresh object's initial value, even though the guard still required a
                // selection.
                if (myApp.isDatabaseFound())
                {
                    setts.defaultPatient = myAPRPage.patientSelector.Selection.myId;
                }
                
                setts.GeneTomoMode = myGeneratorPage.GeneTomoMode;
                setts.PerformanceTests = myVariousPage.PerformanceTests;
                setts.DesiredFramerate = myVariousPage.DesiredFramerate;
                setts.SoftwareOnly = myVariousPage.SoftwareOnly;
                setts.ShowMouseCursor = myVariousPage.ShowMouseCursor;
                setts.ResolutionSecondaryHeight = myVariousPage.ResolutionSecondaryHeight;
                setts.ResolutionSecondaryWidth = myVariousPage.ResolutionSecondaryWidth;
                // Touch-screen tuning values go back from the tactile page in the same grouping
                // they were loaded into.
                setts.TouchScreenScrollFactor = myTactilePage.TouchScreenScrollFactor;
                setts.DirectModeTime= myTactilePage.DirectModeTime;
                setts.CollimatorDisplaysSecondScreen= myVariousPage.CollimatorDisplaysSecondScreen;
                setts.TouchLongSpeed = myTactilePage.TouchLongSpeed;
                setts.TouchColumnSpeed = myTactilePage.TouchColumnSpeed;
                setts.TouchFocalSpeed= myTactilePage.TouchFocalSpeed;
                setts.TouchTubeSpeed = myTactilePage.TouchTubeSpeed;
                setts.TouchTransSpeed = myTactilePage.TouchTransSpeed;
                setts.TouchLifterSpeed = myTactilePage.TouchLifterSpeed;
                setts.offset = mySpecialExamsPage.offset;
                setts.defaultTOD = mySpecialExamsPage.defaultTOD;
                setts.FromFeetToHead = mySpecialExamsPage.FromFeetToHead;
                setts.lampAuto = myCollimatorPage.LampAuto;
                setts.InvertColumn = myVariousPage.InvertColumn;
                setts.GroupColPos = myTablePage.GroupColPos;
                setts.TableAnticol = myTablePage.TableAnticol;
                setts.CassetteAutoeject = myTablePage.CassetteAutoeject;
                // The language combo holds plain strings added in onPageLoaded, so this direct
                // cast works where the other combos need PlatinumComboBoxItem casts.
                setts.language = (string)myVariousPage.languageComboBox.SelectedItem;
                setts.defaultTomoTOD = mySpecialExamsPage.defaultTomoTOD;
                setts.aprEnabled = myAPRPage.aprEnabled;
                setts.protocolsAutoProgress = myAPRPage.protocolsAutoProgress;
                setts.BypassCMTAPR = myAPRPage.BypassCMTAPR;
                setts.BypassBELVEVEXColliAPR = myAPRPage.BypassBELVEVEXColliAPR;
                // One local is reused for every int combo; each step reads AttachedObject and
                // narrows it to ushort.
                PlatinumComboBoxItem<int> combo = (PlatinumComboBoxItem<int>)myAPRPage.bodyPartsSelections.SelectedItem;
                setts.bodyPartsSelectionMode = Convert.ToUInt16(combo.AttachedObject);
                combo = (PlatinumComboBoxItem<int>)myAPRPage.workstationSelections.SelectedItem;
                setts.workstationType = Convert.ToUInt16(combo.AttachedObject);
                combo = (PlatinumComboBoxItem<int>)myCollimatorPage.lightModeSelection.SelectedItem;
                // After the load-time remap, a stored light mode of 1 reaches this line as 2.
                setts.lightMode = Convert.ToUInt16(combo.AttachedObject);
                combo = (PlatinumComboBoxItem<int>)myTablePage.flipsSelection.SelectedItem;
                setts.flipMode = Convert.ToUInt16(combo.AttachedObject);
                combo = (PlatinumComboBoxItem<int>)myGeneratorPage.scopyBipMode.SelectedItem;
                setts.scopyBipsModes = Convert.ToUInt16(combo.AttachedObject);
                combo = (PlatinumComboBoxItem<int>)myGeneratorPage.generatorType.SelectedItem;
                setts.GeneratorType = Convert.ToUInt16(combo.AttachedObject);
                combo = (PlatinumComboBoxItem<int>)myGeneratorPage.dosiMode.SelectedItem;
                setts.dosimetryMode = Convert.ToUInt16(combo.AttachedObject);
                // The unit combos hold PlatinumComboBoxItem<string>, and their attached strings
                // are stored as they are.
                PlatinumComboBoxItem<string> stringCombo = (PlatinumComboBoxItem<string>)myGeneratorPage.areaUnit.SelectedItem;
                setts.dosimetryAreaUnit = stringCombo.AttachedObject;
                stringCombo = (PlatinumComboBoxItem<string>)myGeneratorPage.timeUnit.SelectedItem;
                setts.dosimetryTimeUnit = stringCombo.AttachedObject;
                stringCombo = (PlatinumComboBoxItem<string>)myGeneratorPage.doseUnit.SelectedItem;
                setts.dosimetryDoseUnit = stringCombo.AttachedObject;

                combo = (PlatinumComboBoxItem<int>)myVariousPage.multiclientsComboBox.SelectedItem;
                // Multiconsole mode is one of the values compared below for the restart prompt.
                setts.multiconsoleMode = Convert.ToUInt16(combo.AttachedObject);

                combo = (PlatinumComboBoxItem<int>)myVariousPage.skinComboBox.SelectedItem;
                setts.Skin = Convert.ToUInt16(combo.AttachedObject);

                combo = (PlatinumComboBoxItem<int>)myVariousPage.joysticksComboBox.SelectedItem;
                setts.JoysticksBoard = Convert.ToUInt16(combo.AttachedObject);

                combo = (PlatinumComboBoxItem<int>)myCustomControlsPage.customButtonComboBox.SelectedItem;
                setts.customButtonFunction = Convert.ToUInt16(combo.AttachedObject);

                combo = (PlatinumComboBoxItem<int>)myCollimatorPage.zeroFilterCombo.SelectedItem;
                // The four filter slots and the default filter are read in the same order they
                // were loaded.
                setts.zeroColFilter = Convert.ToUInt16(combo.AttachedObject);
                combo = (PlatinumComboBoxItem<int>)myCollimatorPage.oneFilterCombo.SelectedItem;
                setts.oneColFilter = Convert.ToUInt16(combo.AttachedObject);
                combo = (PlatinumComboBoxItem<int>)myCollimatorPage.twoFilterCombo.SelectedItem;
                setts.twoColFilter = Convert.ToUInt16(combo.AttachedObject);
                combo = (PlatinumComboBoxItem<int>)myCollimatorPage.threeFilterCombo.SelectedItem;
                setts.threeColFilter = Convert.ToUInt16(combo.AttachedObject);
                combo = (PlatinumComboBoxItem<int>)myCollimatorPage.defaultFilterSelection.SelectedItem;
                setts.defaultCollimatorFilter = Convert.ToUInt16(combo.AttachedObject);

                combo = (PlatinumComboBoxItem<int>)myCustomControlsPage.tubeJoystick.SelectedItem;
                // Axis assignments are read from the nine joystick combos, each checked for a
                // selection by the guard.
                setts.TubeControlAxis = Convert.ToUInt16(combo.AttachedObject);
                combo = (PlatinumComboBoxItem<int>)myCustomControlsPage.focalJoystick.SelectedItem;
                setts.FocalControlAxis = Convert.ToUInt16(combo.AttachedObject);
                combo = (PlatinumComboBoxItem<int>)myCustomControlsPage.columnJoystick.SelectedItem;
                setts.ColumnControlAxis = Convert.ToUInt16(combo.AttachedObject);
                combo = (PlatinumComboBoxItem<int>)myCustomControlsPage.crossJoystick.SelectedItem;
                setts.CrossControlAxis = Convert.ToUInt16(combo.AttachedObject);
                combo = (PlatinumComboBoxItem<int>)myCustomControlsPage.longJoystick.SelectedItem;
                setts.LongControlAxis = Convert.ToUInt16(combo.AttachedObject);
                combo = (PlatinumComboBoxItem<int>)myCustomControlsPage.longitudinalJoystick.SelectedItem;
                setts.LongitudinalControlAxis = Convert.ToUInt16(combo.AttachedObject);
                combo = (PlatinumComboBoxItem<int>)myCustomControlsPage.transversalJoystick.SelectedItem;
                setts.TransversalControlAxis = Convert.ToUInt16(combo.AttachedObject);
                combo = (PlatinumComboBoxItem<int>)myCustomControlsPage.lifterJoystick.SelectedItem;
                setts.LifterControlAxis = Convert.ToUInt16(combo.AttachedObject);
                combo = (PlatinumComboBoxItem<int>)myCustomControlsPage.tiltingJoystick.SelectedItem;
                setts.TiltingControlAxis = Convert.ToUInt16(combo.AttachedObject);


                // Exclusive flags and inversion flags need no conversion, since the page
                // properties are copied directly.
                setts.J1Exclusive = myCustomControlsPage.J1Exclusive;
                setts.J2Exclusive = myCustomControlsPage.J2Exclusive;
                setts.J3Exclusive = myCustomControlsPage.J3Exclusive;
                setts.J4Exclusive = myCustomControlsPage.J4Exclusive;
                setts.TubeInversion = myCustomControlsPage.TubeInversion;
                setts.InvertLongitudinal = myCustomControlsPage.InvertLongitudinal;
                setts.ColumnInversion = myCustomControlsPage.ColumnInversion;
                setts.FocalInversion = myCustomControlsPage.FocalInversion;
                setts.CrossInversion = myCustomControlsPage.CrossInversion;
                setts.LongInversion = myCustomControlsPage.LongInversion;
                setts.TransversalInversion = myCustomControlsPage.TransversalInversion;
                setts.LifterInversion = myCustomControlsPage.LifterInversion;
                setts.TiltingInversion = myCustomControlsPage.TiltingInversion;


                // The saving message comes from the current translations and is shown before the
                // writes below.
                statusLabel.Text = myApp.myLanguageSettings.traductions.savingSettings;

                // Compares each listed field with myApp.settings, the values the application is
                // running with. A single difference, for example only ConsolePort changing, is
                // enough to show the prompt, and the prompt does not stop the save.
                if (myApp.settings.USBMicro != setts.USBMicro ||
                    myApp.settings.DesiredFramerate!= setts.DesiredFramerate ||
                    myApp.settings.SoftwareOnly != setts.SoftwareOnly ||
                    myApp.settings.ShowAnimations != setts.ShowAnimations ||
                    myApp.settings.DBLogin != setts.DBLogin  ||
                    myApp.settings.DBName != setts.DBName  ||
                    myApp.settings.DBPassword != setts.DBPassword  ||
                    myApp.settings.DBPort != setts.DBPort  ||
                    myApp.settings.DBServerIP != setts.DBServerIP ||
                    myApp.settings.DatabaseClusterDirectory != setts.DatabaseClusterDirectory ||
                    myApp.settings.DatabaseServiceName != setts.DatabaseServiceName ||
                    myApp.settings.multiconsoleMode != setts.multiconsoleMode ||
                    myApp.settings.ConsoleServicePort != setts.ConsoleServicePort ||
                    myApp.settings.workstationType != setts.workstationType ||
                    myApp.settings.consoleIP != setts.consoleIP ||
                    myApp.settings.ConsolePort != setts.ConsolePort)
                {
                    // The restart notice is shown through the PopupWindowsManager instance, and
                    // its numeric arguments are passed to ErrorWindow unchanged.
                    ErrorWindow ew = new ErrorWindow(3, 0,
                       "Platinum View needs to be restarted in order some settings are applied.",
                           "Platinum View settings", 5);
                    PopupWindowsManager.Instance.displayWindow(ew);
                }

                // Time synchronisation starts only when the workstation address or type changed
                // and the new type is 1; changing just the address while the type stays 0 does
                // nothing here.
                if (myApp.settings.belvevexIP != setts.belvevexIP || myApp.settings.workstationType!= setts.workstationType)
                {
                    if (setts.workstationType == 1)
                    {
                        using (BackgroundWorker bg = new BackgroundWorker())
                        {
                            // The synchronisation runs on a BackgroundWorker with the new
                            // workstation address as its argument, so the save continues without
                            // waiting for it.
                            bg.DoWork += new DoWorkEventHandler(duetTimeSynchronisation);
                            bg.RunWorkerAsync(setts.belvevexIP);
                        }
                    }
                }
                // Writes the settings after the prompt and the synchronisation start, then leaves
                // the page; this method does not assign myApp.settings itself.
                myConn.setParameters(setts);
                myMainWindow.ShowAdminFrame();
            }
        }
        private void duetTimeSynchronisation(object sender, DoWorkEventArgs e)
        {
            // The argument is the address passed to RunWorkerAsync; a null or non-string argument
            // skips the call.
            string arg = e.Argument as String;
            if (arg != null)
            {
                PlatinumTools.duetTimeSynchronisation(true, arg);
            }
        }
        private void cancel_Click(object sender, RoutedEventArgs e)
        {
            // Leaves without writing anything; edits stay in the child pages until the next load
            // reassigns them from the stored parameters.
            myMainWindow.ShowAdminFrame();
        }

        private void settingsTextBoxClicked(object sender, RoutedEventArgs e)
        {
            // The sender is the text box raised through a child page's TextBoxClicked; the cast
            // throws if a page raises the event with anything else.
            TextBox tx = (TextBox)sender;
            TextBoxFillWindow fillWin = new TextBoxFillWindow(tx,false,false);
            // ShowDialog blocks until the fill window closes, so the next text box cannot be
            // opened before then.
            fillWin.ShowDialog();
        }

        private void menuClicked(object sender, MouseButtonEventArgs e)
        {
            // e is null when onPageLoaded calls this directly; on a real mouse event, marking it
            // handled stops further routing.
            if(e!=null)
            {
                e.Handled = true;
            }
            ToggleButton btn =(ToggleButton) sender;
            // Every enabled button is unchecked, then the one with the same Name as the sender is
            // checked, which leaves exactly one enabled tab checked.
            foreach(ToggleButton child in menu.Children)
            {
                if(child.IsEnabled)
                {
                    child.IsChecked = false;
                }

                if(child.Name.Equals(btn.Name))
                {
                    child.IsChecked = true;
                }
            }
            // Navigates settingsFrame to the cached child page for the clicked button's name, so
            // that page shows its current values; a name not listed leaves the frame where it is.
            switch (btn.Name)
            {
                case "communicationsButton":
                    settingsFrame.Navigate(myCommunicationsPage);
                    break;
                case "communicationsButton2":
                    settingsFrame.Navigate(myCommunicationsPage2);
                    break;
                case "variousButton":
                    settingsFrame.Navigate(myVariousPage);
                    break;
                case "generatorButton":
                    settingsFrame.Navigate(myGeneratorPage);
                    break;
                case "tableButton":
                    settingsFrame.Navigate(myTablePage);
                    break;
                case "aprButton":
                    settingsFrame.Navigate(myAPRPage);
                    break;
                case "specialExamsButton":
                    settingsFrame.Navigate(mySpecialExamsPage);
                    break;
                case "customControlsButton":
                    settingsFrame.Navigate(myCustomControlsPage);
                    break;
                case "collimatorButton":
                    settingsFrame.Navigate(myCollimatorPage);
                    break;
                case "tactileButton":
                    settingsFrame.Navigate(myTactilePage);
                    break;
                case "cameraButton":
                    settingsFrame.Navigate(myCameraPage);
                    break;
                default:
                    break;
            }
        }
    }
}
