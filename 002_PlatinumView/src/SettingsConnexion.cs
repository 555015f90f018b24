/*
 * Loads and saves the application's settings as named elements of one XML file, and maps them to
 * and from a VariousSettings object. The static getParameters reads each element through the typed
 * PlatinumTools getters and turns any failure into a DBException. The three-argument setParameters
 * does the reverse: it loads the same file, passes each property back through
 * PlatinumTools.writeParameter and saves the document once at the end. The update methods for
 * player volume, table information and resolution each reload the file, rewrite a few elements and
 * save it. setParameters(VariousSettings), updateTableInformation and updateResolution then call
 * App.updateSettings, so the save has to finish before the running application rereads its
 * settings.
 */
namespace PlatinumView {
    using System;
    using System.Windows;
    using System.Xml;
    using Microsoft.Win32;
    using System.IO;
    
    /// <summary>
    /// Instance methods work on mySettingsPath and myApp. getParameters(string) is static and uses
    /// neither, so a file at any other path can be read without creating an instance.
    /// </summary>
    public class SettingsConnexion {

        /// <summary>
        /// Set once in the constructor. updatePlayerVolume and updateTableInformation compare
        /// against myApp.settings before writing. setParameters(VariousSettings),
        /// updateTableInformation and updateResolution call myApp.updateSettings() after saving.
        /// </summary>
        private App myApp;
        /// <summary>
        /// The file used by every instance method that touches the disk: getParameters(),
        /// setParameters(VariousSettings) and the three update methods. The constructor replaces
        /// this initial value before any of them can run.
        /// </summary>
        private string mySettingsPath = "C:\\Platinum\\settings.xml";
        /// <summary>
        /// Directory part of mySettingsPath. The constructor overwrites it as well and builds the
        /// path from it.
        /// </summary>
        private string mySettingsDirectory = "C:\\Platinum";

        /// <summary>
        /// Default constructor : Get settings directory and path where they should be
        /// Create a new application object
        /// </summary>
        public SettingsConnexion() {
            // Resolved once per instance from PlatinumTools.getCurrentDirectory(). Later calls on
            // this instance do not recompute the path.
            mySettingsDirectory = PlatinumTools.getCurrentDirectory();
            // The file name is appended with a leading backslash, so a directory of C:\Platinum
            // gives C:\Platinum\settings.xml.
            mySettingsPath = mySettingsDirectory + "\\settings.xml";
            // The cast needs Application.Current to be of type App. If it is another Application
            // type, this line throws InvalidCastException. If no application is running, myApp
            // becomes null and the later calls to myApp members fail.
            myApp = (App) Application.Current;
        }

        /// <summary>
        /// Reads the current parameters from the settings file.
        /// </summary>
        /// <returns>VariousSettings : The parameters read</returns>
        public VariousSettings getParameters() {
            // Same reading and error handling as the static overload, applied to the path fixed in
            // the constructor. Each call reloads the file from disk, so a value saved by the
            // writers below shows up on the next call.
            return getParameters(mySettingsPath);
        }

        /// <summary>
        /// Reads the current parameters from the settings file located at the given path.
        /// </summary>
        /// <param name="path">The path to the settings file</param>
        /// <returns>VariousSettings : The parameters read</returns>
        /// <exception cref="DBException">
        /// Thrown when the settings file or its directory could not be found,
        /// or when anything else happens. e.g. malformation of the settings file.
        /// </exception>
        public static VariousSettings getParameters(string path) {
            // Reads no instance field, so it reads whatever file the caller names. Every element
            // is fetched by name from one loaded document, and every failure leaves as a
            // DBException, so callers need only one catch type. A partly filled VariousSettings is
            // never returned, because the object is handed back only after the whole initializer
            // has run.
            try {
                // A fresh document on each call. Nothing is cached between calls, so each call
                // sees the file as it is on disk at that moment.
                XmlDocument xmlDoc = new XmlDocument();
                // With the resolver set to null, Load does not fetch external DTDs or entities
                // that the file refers to.
                xmlDoc.XmlResolver = null;
                // A missing file or folder raises FileNotFoundException or
                // DirectoryNotFoundException here, and malformed XML raises XmlException. The
                // catch blocks below convert each of these.
                xmlDoc.Load(path);

                // Fills the structure with the parameters read in the file.
                VariousSettings settings = new VariousSettings() {
                    customButtonFunction = PlatinumTools.getXMLUShortParameter("customButtonFunction", xmlDoc),
                    dosimetryMode = PlatinumTools.getXMLUShortParameter("dosimetryMode", xmlDoc),
                    J1Exclusive = PlatinumTools.getXMLBoolParameter("J1Exclusive", xmlDoc),
                    J2Exclusive = PlatinumTools.getXMLBoolParameter("J2Exclusive", xmlDoc),
                    J3Exclusive = PlatinumTools.getXMLBoolParameter("J3Exclusive", xmlDoc),
                    J4Exclusive = PlatinumTools.getXMLBoolParameter("J4Exclusive", xmlDoc),
                    comPort = PlatinumTools.getXMLUShortParameter("joysticksComPort", xmlDoc),
                    geneComPort = PlatinumTools.getXMLUShortParameter("geneComPort", xmlDoc),
                    moverIP = PlatinumTools.getXMLStringParameter("moverIP", xmlDoc),
                    port = PlatinumTools.getXMLUShortParameter("moverPort", xmlDoc),
                    freq = PlatinumTools.getXMLUShortParameter("joysticksPollingFrequency", xmlDoc),
                    delta = PlatinumTools.getXMLUShortParameter("joysticksDeltaGeneratingEvents", xmlDoc),
                    DBName = PlatinumTools.getXMLStringParameter("DBName", xmlDoc),
                    DBPassword = PlatinumTools.getXMLStringParameter("DBPassword", xmlDoc),
                    DBLogin = PlatinumTools.getXMLStringParameter("DBLogin", xmlDoc),
                    DBServerIP = PlatinumTools.getXMLStringParameter("DBServerIP", xmlDoc),
                    DBPort = PlatinumTools.getXMLUShortParameter("DBPort", xmlDoc),
                    DatabaseServiceName = PlatinumTools.getXMLStringParameter("DatabaseServiceName", xmlDoc),
                    DatabaseClusterDirectory = PlatinumTools.getXMLStringParameter("DatabaseClusterDirectory", xmlDoc),          
                    socketReadFreq = PlatinumTools.getXMLUShortParameter("socketReadFrequency", xmlDoc),
                    socketWriteFreq = PlatinumTools.getXMLUShortParameter("socketWriteFrequency", xmlDoc),
                    lampAuto = PlatinumTools.getXMLBoolParameter("lampAuto", xmlDoc),                    
                    hashedAdministrationPassword = PlatinumTools.getXMLStringParameter("hashedAdministrationPassword", xmlDoc),
                    hashedTechnicianPassword = PlatinumTools.getXMLStringParameter("hashedTechnicianPassword", xmlDoc), 
                    camIPAddress = PlatinumTools.getXMLStringParameter("camIPAddress", xmlDoc),
                    camPassword = PlatinumTools.getXMLStringParameter("camPassword", xmlDoc),
                    language = PlatinumTools.getXMLStringParameter("language", xmlDoc),
                    CollimatMaxX = PlatinumTools.getXMLUShortParameter("CollimatMaxX", xmlDoc),
                    CollimatMedX = PlatinumTools.getXMLUShortParameter("CollimatMedX", xmlDoc),
                    CollimatMinX = PlatinumTools.getXMLUShortParameter("CollimatMinX", xmlDoc),
                    CollimatMaxY = PlatinumTools.getXMLUShortParameter("CollimatMaxY", xmlDoc),
                    CollimatMedY = PlatinumTools.getXMLUShortParameter("CollimatMedY", xmlDoc),
                    CollimatMinY = PlatinumTools.getXMLUShortParameter("CollimatMinY", xmlDoc),
                    resolutionWidth = PlatinumTools.getXMLUShortParameter("ResolutionWidth", xmlDoc),
                    resolutionHeight = PlatinumTools.getXMLUShortParameter("ResolutionHeight", xmlDoc),
                    TubeInversion = PlatinumTools.getXMLBoolParameter("TubeInversion", xmlDoc),
                    distanceST = PlatinumTools.getXMLUShortParameter("distanceST", xmlDoc),
                    offset = PlatinumTools.getXMLUShortParameter("offset", xmlDoc),
                    defaultTOD = PlatinumTools.getXMLUShortParameter("defaultTOD", xmlDoc),
                    InvertColumn = PlatinumTools.getXMLBoolParameter("InvertColumn", xmlDoc),
                    GroupColPos = PlatinumTools.getXMLBoolParameter("GroupColPos", xmlDoc),
                    ShowAnimations = PlatinumTools.getXMLBoolParameter("ShowAnimations", xmlDoc),
                    aprEnabled = PlatinumTools.getXMLBoolParameter("aprEnabled", xmlDoc),
                    protocolsAutoProgress = PlatinumTools.getXMLBoolParameter("protocolsAutoProgress", xmlDoc),
                    defaultTomoTOD = PlatinumTools.getXMLUShortParameter("defaultTomoTOD", xmlDoc),
                    bodyPartsSelectionMode = PlatinumTools.getXMLUShortParameter("bodyPartsSelectionMode", xmlDoc),
                    MusicAuto = PlatinumTools.getXMLBoolParameter("MusicAuto", xmlDoc),
                    GeneRefreshTime = PlatinumTools.getXMLUShortParameter("GeneRefreshTime", xmlDoc),
                    AECFixedBackupTime = PlatinumTools.getXMLUShortParameter("AECFixedBackupTime", xmlDoc),
                    lightMode = PlatinumTools.getXMLUShortParameter("LightMode", xmlDoc),
                    multiconsoleMode = PlatinumTools.getXMLUShortParameter("multiconsoleMode", xmlDoc),
                    GeneTomoMode = PlatinumTools.getXMLBoolParameter("GeneTomoMode", xmlDoc),
                    TableAnticol = PlatinumTools.getXMLBoolParameter("TableAnticol", xmlDoc),
                    MachineType = PlatinumTools.getXMLUShortParameter("MachineType", xmlDoc),
                    CassetteAutoeject = PlatinumTools.getXMLBoolParameter("CassetteAutoeject", xmlDoc),
                    InvertLongitudinal = PlatinumTools.getXMLBoolParameter("InvertLongitudinal", xmlDoc),
                    flipMode = PlatinumTools.getXMLUShortParameter("flipMode", xmlDoc),
                    scopyBipsModes = PlatinumTools.getXMLUShortParameter("scopyBipsModes", xmlDoc),
                    zeroColFilter = PlatinumTools.getXMLUShortParameter("zeroColFilter", xmlDoc),
                    oneColFilter = PlatinumTools.getXMLUShortParameter("oneColFilter", xmlDoc),
                    twoColFilter = PlatinumTools.getXMLUShortParameter("twoColFilter", xmlDoc),
                    threeColFilter = PlatinumTools.getXMLUShortParameter("threeColFilter", xmlDoc),
                    defaultCollimatorFilter = PlatinumTools.getXMLUShortParameter("defaultCollimatorFilter", xmlDoc),
                    defaultPatient = PlatinumTools.getXMLStringParameter("defaultPatient", xmlDoc),
                    MicroToggle = PlatinumTools.getXMLBoolParameter("MicroToggle", xmlDoc),
                    MaximumDetectorIntegrationTime = PlatinumTools.getXMLUIntParameter("MaximumDetectorIntegrationTime", xmlDoc),
                    hasCompression = PlatinumTools.getXMLBoolParameter("hasCompression", xmlDoc),
                    hasLongitudinal = PlatinumTools.getXMLBoolParameter("hasLongitudinal", xmlDoc),
                    ConsolePort = PlatinumTools.getXMLUShortParameter("ConsolePort", xmlDoc),
                    belvevexPort = PlatinumTools.getXMLUShortParameter("belvevexPort", xmlDoc),
                    belvevexIP = PlatinumTools.getXMLStringParameter("belvevexIP", xmlDoc),
                    consoleIP = PlatinumTools.getXMLStringParameter("consoleIP", xmlDoc),
                    GeneMinGraphyBipTime = PlatinumTools.getXMLUShortParameter("GeneMinGraphyBipTime", xmlDoc),
                    TubeControlAxis = PlatinumTools.getXMLUShortParameter("TubeControlAxis", xmlDoc),
                    ColumnControlAxis = PlatinumTools.getXMLUShortParameter("ColumnControlAxis", xmlDoc),
                    FocalControlAxis = PlatinumTools.getXMLUShortParameter("FocalControlAxis", xmlDoc),
                    CrossControlAxis = PlatinumTools.getXMLUShortParameter("CrossControlAxis", xmlDoc),
                    LongControlAxis = PlatinumTools.getXMLUShortParameter("LongControlAxis", xmlDoc),
                    TransversalControlAxis = PlatinumTools.getXMLUShortParameter("TransversalControlAxis", xmlDoc),
                    LongitudinalControlAxis = PlatinumTools.getXMLUShortParameter("LongitudinalControlAxis", xmlDoc),
                    LifterControlAxis = PlatinumTools.getXMLUShortParameter("LifterControlAxis", xmlDoc),
                    TiltingControlAxis = PlatinumTools.getXMLUShortParameter("TiltingControlAxis", xmlDoc),
                    LongInversion = PlatinumTools.getXMLBoolParameter("LongInversion", xmlDoc),
                    LifterInversion = PlatinumTools.getXMLBoolParameter("LifterInversion", xmlDoc),
                    TiltingInversion = PlatinumTools.getXMLBoolParameter("TiltingInversion", xmlDoc),
                    CrossInversion = PlatinumTools.getXMLBoolParameter("CrossInversion", xmlDoc),
                    TransversalInversion = PlatinumTools.getXMLBoolParameter("TransversalInversion", xmlDoc),
                    FocalInversion = PlatinumTools.getXMLBoolParameter("FocalInversion", xmlDoc),
                    ColumnInversion = PlatinumTools.getXMLBoolParameter("ColumnInversion", xmlDoc),
                    TableRefresh = PlatinumTools.getXMLUShortParameter("TableRefresh", xmlDoc),
                    PerformanceTests = PlatinumTools.getXMLBoolParameter("PerformanceTests", xmlDoc),                    
                    BypassCMTAPR = PlatinumTools.getXMLBoolParameter("BypassCMTAPR", xmlDoc),
                    BypassBELVEVEXColliAPR = PlatinumTools.getXMLBoolParameter("BypassBELVEVEXColliAPR", xmlDoc),
                    referentPassword = PlatinumTools.getXMLStringParameter("referentPassword", xmlDoc),
                    technicianPassword = PlatinumTools.getXMLStringParameter("technicianPassword", xmlDoc),
                    workstationType = PlatinumTools.getXMLUShortParameter("workstationType", xmlDoc),
                    dosimetryTimeUnit = PlatinumTools.getXMLStringParameter("dosimetryTimeUnit", xmlDoc),
                    dosimetryAreaUnit = PlatinumTools.getXMLStringParameter("dosimetryAreaUnit", xmlDoc),
                    dosimetryDoseUnit = PlatinumTools.getXMLStringParameter("dosimetryDoseUnit", xmlDoc),
                    UseARO = PlatinumTools.getXMLBoolParameter("UseARO", xmlDoc),
                    StitchingTimer = PlatinumTools.getXMLUShortParameter("StitchingTimer", xmlDoc),
                    ProtocolTimer = PlatinumTools.getXMLUShortParameter("ProtocolTimer", xmlDoc),
                    USBMicro = PlatinumTools.getXMLBoolParameter("USBMicro", xmlDoc),
                    FromFeetToHead = PlatinumTools.getXMLBoolParameter("FromFeetToHead", xmlDoc),
                    tactileLockTime = PlatinumTools.getXMLUShortParameter("tactileLockTime", xmlDoc),
                    SoftwareOnly = PlatinumTools.getXMLBoolParameter("SoftwareOnly", xmlDoc),
                    DesiredFramerate = PlatinumTools.getXMLUShortParameter("DesiredFramerate", xmlDoc),
                    ResolutionSecondaryHeight = PlatinumTools.getXMLUShortParameter("ResolutionSecondaryHeight", xmlDoc),
                    ResolutionSecondaryWidth = PlatinumTools.getXMLUShortParameter("ResolutionSecondaryWidth", xmlDoc),
                    PositiveTiltingClockwise = PlatinumTools.getXMLBoolParameter("PositiveTiltingClockwise", xmlDoc),
                    TouchScreenDeadzone = PlatinumTools.getXMLUShortParameter("TouchScreenDeadzone", xmlDoc),
                    TouchScreenScrollFactor = PlatinumTools.getXMLUShortParameter("TouchScreenScrollFactor", xmlDoc),
                    DirectModeTime = PlatinumTools.getXMLUShortParameter("DirectModeTime", xmlDoc),
                    CollimatorDisplaysSecondScreen = PlatinumTools.getXMLBoolParameter("CollimatorDisplaysSecondScreen", xmlDoc),
                    TouchLongSpeed = PlatinumTools.getXMLUShortParameter("TouchLongSpeed", xmlDoc),
                    TouchTransSpeed = PlatinumTools.getXMLUShortParameter("TouchTransSpeed", xmlDoc),
                    TouchTubeSpeed = PlatinumTools.getXMLUShortParameter("TouchTubeSpeed", xmlDoc),
                    TouchColumnSpeed = PlatinumTools.getXMLUShortParameter("TouchColumnSpeed", xmlDoc),
                    TouchFocalSpeed = PlatinumTools.getXMLUShortParameter("TouchFocalSpeed", xmlDoc),
                    TouchLifterSpeed = PlatinumTools.getXMLUShortParameter("TouchLifterSpeed", xmlDoc),
                    GeneratorType = PlatinumTools.getXMLUShortParameter("GeneratorType", xmlDoc),
                    LocalBindPort = PlatinumTools.getXMLUShortParameter("LocalBindPort", xmlDoc),
                    LocalBindIP = PlatinumTools.getXMLStringParameter("LocalBindIP", xmlDoc),
                    CameraPort = PlatinumTools.getXMLUShortParameter("CameraPort", xmlDoc),
                    CameraDisplayDelay = PlatinumTools.getXMLUShortParameter("CameraDisplayDelay", xmlDoc),
                    CameraEndConnectString = PlatinumTools.getXMLStringParameter("CameraEndConnectString", xmlDoc),
                    CameraEndConnectZoomString = PlatinumTools.getXMLStringParameter("CameraEndConnectZoomString", xmlDoc),
                    CameraLogin = PlatinumTools.getXMLStringParameter("CameraLogin", xmlDoc),
                    SimulatorPlatinumType = PlatinumTools.getXMLUShortParameter("SimulatorPlatinumType", xmlDoc),
                    Skin = PlatinumTools.getXMLUShortParameter("Skin", xmlDoc),
                    JoysticksBoard = PlatinumTools.getXMLUShortParameter("JoysticksBoard", xmlDoc),
                    ShowMouseCursor = PlatinumTools.getXMLBoolParameter("ShowMouseCursor", xmlDoc),
                    PlayerVolume = PlatinumTools.getXMLDoubleParameter("PlayerVolume", xmlDoc),
                    MaxColumnSpeed = PlatinumTools.getXMLUShortParameter("MaxColumnSpeed", xmlDoc),
                    LocalMoverPort = PlatinumTools.getXMLUShortParameter("LocalMoverPort", xmlDoc),
                    CameraDirectShowFPS = PlatinumTools.getXMLUShortParameter("CameraDirectShowFPS", xmlDoc),
                    CameraDirectShowChroma = PlatinumTools.getXMLStringParameter("CameraDirectShowChroma", xmlDoc),
                    CameraDirectShowResolutionHeight = PlatinumTools.getXMLUShortParameter("CameraDirectShowResolutionHeight", xmlDoc),
                    CameraDirectShowResolutionWidth = PlatinumTools.getXMLUShortParameter("CameraDirectShowResolutionWidth", xmlDoc),
                    CameraDirectShowID = PlatinumTools.getXMLStringParameter("CameraDirectShowID", xmlDoc),
                    CameraWindowsID = PlatinumTools.getXMLStringParameter("CameraWindowsID", xmlDoc), 
                    CameraDisplayMode = PlatinumTools.getXMLUShortParameter("CameraDisplayMode", xmlDoc),
                    ConsoleServicePort = PlatinumTools.getXMLUShortParameter("ConsoleServicePort", xmlDoc),
                    LocalWorkstationBindIP = PlatinumTools.getXMLStringParameter("LocalWorkstationBindIP", xmlDoc),
                    CameraRotation = PlatinumTools.getXMLUShortParameter("CameraRotation", xmlDoc),
                    CameraCrop = PlatinumTools.getXMLUShortParameter("CameraCrop", xmlDoc),
                    UROTiltingSpeed = PlatinumTools.getXMLUShortParameter("UROTiltingSpeed", xmlDoc),
                    UROStandingRightPreset = PlatinumTools.getXMLUShortParameter("UROStandingRightPreset", xmlDoc),
                    UROStandingLeftPreset = PlatinumTools.getXMLUShortParameter("UROStandingLeftPreset", xmlDoc),
                    UROSeatedRightPreset = PlatinumTools.getXMLUShortParameter("UROSeatedRightPreset", xmlDoc),
                    UROSeatedLeftPreset = PlatinumTools.getXMLUShortParameter("UROSeatedLeftPreset", xmlDoc),
                    DefaultUROSeated = PlatinumTools.getXMLBoolParameter("DefaultUROSeated", xmlDoc),
                    DefaultUROLeft = PlatinumTools.getXMLBoolParameter("DefaultUROLeft", xmlDoc),
                    URORotationPoint = PlatinumTools.getXMLUShortParameter("URORotationPoint", xmlDoc),
                    DatabasePollTimeout = PlatinumTools.getXMLUShortParameter("DatabasePollTimeout", xmlDoc),
                
                    usesConventionalGridSupport = PlatinumTools.getXMLBoolParameter("usesConventionalGridSupport", xmlDoc),
                    isOptima = PlatinumTools.getXMLBoolParameter("isOptima", xmlDoc)
                    , FTPaxisControllerPassive = PlatinumTools.getXMLBoolParameter("FTPaxisControllerPassive", xmlDoc)
                    , FTPaxisControllerUsesSSL = PlatinumTools.getXMLBoolParameter("FTPaxisControllerUsesSSL", xmlDoc)
                    , FTPaxisControllerLogin = PlatinumTools.getXMLStringParameter("FTPaxisControllerLogin", xmlDoc)
                    , FTPaxisControllerPassword = PlatinumTools.getXMLStringParameter("FTPaxisControllerPassword", xmlDoc)
                    , FTPaxisControllerIP = PlatinumTools.getXMLStringParameter("FTPaxisControllerIP", xmlDoc)
                    , FTPaxisControllerPort = PlatinumTools.getXMLUShortParameter("FTPaxisControllerPort", xmlDoc)
                    , FTPmoverPassive = PlatinumTools.getXMLBoolParameter("FTPmoverPassive", xmlDoc)
                    , FTPmoverUsesSSL = PlatinumTools.getXMLBoolParameter("FTPmoverUsesSSL", xmlDoc)
                    , FTPmoverLogin = PlatinumTools.getXMLStringParameter("FTPmoverLogin", xmlDoc)
                    , FTPmoverPassword = PlatinumTools.getXMLStringParameter("FTPmoverPassword", xmlDoc)
                    , FTPmoverPort = PlatinumTools.getXMLUShortParameter("FTPmoverPort", xmlDoc)
                    , CanAcknowledgeGenerator = PlatinumTools.getXMLBoolParameter("CanAcknowledgeGenerator", xmlDoc)
                    , FTPimagingWorkstationPassive = PlatinumTools.getXMLBoolParameter("FTPimagingWorkstationPassive", xmlDoc)
                    , FTPimagingWorkstationUsesSSL = PlatinumTools.getXMLBoolParameter("FTPimagingWorkstationUsesSSL", xmlDoc)
                    , FTPimagingWorkstationLogin = PlatinumTools.getXMLStringParameter("FTPimagingWorkstationLogin", xmlDoc)
                    , FTPimagingWorkstationPassword = PlatinumTools.getXMLStringParameter("FTPimagingWorkstationPassword", xmlDoc)
                    , FTPimagingWorkstationIP = PlatinumTools.getXMLStringParameter("FTPimagingWorkstationIP", xmlDoc)
                    , FTPimagingWorkstationPort = PlatinumTools.getXMLUShortParameter("FTPimagingWorkstationPort", xmlDoc)
                };

                // Element names in the initializer do not always match the property names. comPort
                // reads joysticksComPort, port reads moverPort, freq reads
                // joysticksPollingFrequency and lightMode reads LightMode. setParameters writes
                // the same element names, so a rename on one side has to be made on the other, or
                // a saved value is read back from a different element.
                return settings;

            } catch (System.IO.FileNotFoundException) {
                // Catch clauses are tried in order, so each of the two file-system cases gets its
                // own message and only other exceptions reach the general handler. The message
                // includes the path so it names the file that was looked for.
                throw new DBException("Settings file not found in " + path);
            } catch (System.IO.DirectoryNotFoundException) {
                // Raised when a folder in the path does not exist. The message still names the
                // full file path, not the missing folder.
                throw new DBException("Settings file not found in directory " + path);
            } catch (Exception e) {
                // Covers XmlException from Load and anything thrown by the PlatinumTools getters
                // while the object is filled. DBException receives only a string: the fixed text,
                // the path, a dash, then the text from getEntireExceptionMessage, e.g. "Unable to
                // read settings file C:\Platinum\settings.xml - " followed by that text. The
                // caught exception object is not passed along.
                throw new DBException("Unable to read settings file " + path + " - " + PlatinumTools.getEntireExceptionMessage(e));
            }
        }

        /// <summary>
        /// Sets the current parameters to the settings file.
        /// </summary>
        /// <param name="parameters">The parameters to be applied</param>
        /// <exception cref="System.Exception">
        /// Thrown when anything happens.
        /// </exception>
        public void setParameters(VariousSettings parameters) {
            // Uses the instance's file path and eraseOld set to true. The save happens before the
            // reload, so updateSettings reads the new values.
            setParameters(parameters, mySettingsPath, true);
            // Reached only when the save returned normally. The three-argument overload handles
            // DirectoryNotFoundException alone, so any other failure propagates from the call
            // above, skips this reload and leaves myApp.settings with its earlier values.
            myApp.updateSettings();
        }

        /// <summary>
        /// Sets the current player volume to the settings file.
        /// </summary>
        /// <param name="volume">The volume to be applied</param>
        /// <exception cref="System.Exception">
        /// Thrown when anything happens.
        /// </exception>
        public void updatePlayerVolume(double volume) {
            // test to avoid useless wear
            if (Math.Round(Convert.ToDouble(myApp.settings.PlayerVolume), 2) != Math.Round(volume, 2)) {
                // Entered only when the two values differ after rounding to two decimals. A stored
                // 0.5 and a requested 0.501 both round to 0.5, so the file is left untouched. 0.5
                // against 0.52 causes a load, one write and a save.
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                // There is no try block here. A missing file, a missing folder or malformed XML
                // reaches the caller unchanged, whereas getParameters wraps such errors in
                // DBException.
                xmlDoc.Load(mySettingsPath);
                // Only the PlayerVolume element is passed to writeParameter, with eraseOld set to
                // true as in the other partial updates.
                PlatinumTools.writeParameter<double?>("PlayerVolume", volume, xmlDoc, true);
                // Unlike the other update methods, no myApp.updateSettings() call follows.
                // myApp.settings.PlayerVolume therefore keeps its previous value, and the next
                // call compares against that value rather than the one just saved.
                PlatinumTools.saveXML(xmlDoc, mySettingsPath);
            }
        }

        /// <summary>
        /// Modifie dynamiquement la config du site de la station.
        /// </summary>
        public void updateTableInformation(Boolean? hasCompression, Boolean? hasLongitudinalPanel, UInt16? machineType, UInt16? TID, Boolean? usesConventionalGridSupport, Boolean? isOptima) {
                // Each argument is compared with the value in myApp.settings using lifted nullable
                // comparison. A null argument against a stored non-null value counts as different,
                // so it can open the block even though nothing is written for it below. TID is
                // compared with distanceST.
                if (myApp.settings.hasCompression != hasCompression
                    || myApp.settings.hasLongitudinal != hasLongitudinalPanel
                    || myApp.settings.MachineType != machineType
                    || myApp.settings.distanceST != TID
                    || myApp.settings.isOptima != isOptima
                    || myApp.settings.usesConventionalGridSupport != usesConventionalGridSupport )
                { // Do something only if something changes
                // Load, writes, save and reload happen only inside this block, so a call that
                // matches the current settings does no file access at all.
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                // As in updatePlayerVolume, load errors are not caught in this method and reach
                // the caller.
                xmlDoc.Load(mySettingsPath);
                
                // Each element is written only for a non-null argument, so callers pass null for
                // any part of the table information they want to leave as it is.
                if (hasCompression != null)
                    PlatinumTools.writeParameter<Boolean?>("hasCompression", hasCompression, xmlDoc, true);
                // The argument is named hasLongitudinalPanel, but the element written is
                // hasLongitudinal, the same one getParameters reads into hasLongitudinal.
                if (hasLongitudinalPanel != null)
                    PlatinumTools.writeParameter<Boolean?>("hasLongitudinal", hasLongitudinalPanel, xmlDoc, true);
                // MachineType is written only when it is 1, 2 or 3. A value such as 0 or 4 is
                // skipped without error, while the other non-null arguments are still saved and
                // the reload still runs. The outer if has no braces, so it governs only the inner
                // if.
                if (machineType != null)
                    if (Convert.ToInt32(machineType) == 2 || Convert.ToInt32(machineType) == 3 || Convert.ToInt32(machineType) == 1)
                        PlatinumTools.writeParameter<UInt16?>("MachineType", machineType, xmlDoc, true);

                // TID is stored in the distanceST element, which getParameters reads back into
                // distanceST.
                if (TID != null)
                    PlatinumTools.writeParameter<UInt16?>("distanceST", TID, xmlDoc, true);
                if (usesConventionalGridSupport != null)
                    PlatinumTools.writeParameter<Boolean?>("usesConventionalGridSupport", usesConventionalGridSupport, xmlDoc, true);
                // isOptima and usesConventionalGridSupport are also part of the change test at the
                // top, so a change to either one alone is enough to rewrite the file.
                if (isOptima != null)
                    PlatinumTools.writeParameter<Boolean?>("isOptima", isOptima, xmlDoc, true);
                // Saved once, after every requested element has been passed to writeParameter, to
                // the same path it was loaded from.
                PlatinumTools.saveXML(xmlDoc, mySettingsPath);
                // The reload keeps myApp.settings in step with the file. The change test at the
                // top of this method depends on that for the next call.
                myApp.updateSettings();
            }                 
        }

        /// <summary>
        /// Modifie dynamiquement la résolution de l'écran PlatScan.
        /// </summary>
        public void updateResolution(UInt16 width, UInt16 height) {
            // Writes both dimensions on every call with no change test, unlike updatePlayerVolume
            // and updateTableInformation. Each call therefore costs a load, a save and a reload.
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            // Load errors reach the caller, because nothing in this method catches them.
            xmlDoc.Load(mySettingsPath);
            // The UInt16 arguments convert implicitly to UInt16? and can never be null, so both
            // elements are always passed to writeParameter.
            PlatinumTools.writeParameter<UInt16?>("ResolutionWidth", width, xmlDoc, true);
            PlatinumTools.writeParameter<UInt16?>("ResolutionHeight", height, xmlDoc, true);
            PlatinumTools.saveXML(xmlDoc, mySettingsPath);
            // ResolutionWidth and ResolutionHeight are the same elements the full setParameters
            // writes from resolutionWidth and resolutionHeight. A later full save with other
            // values replaces what this method stored.
            myApp.updateSettings();
        }

        /// <summary>
        /// Sets the current parameters to the settings file at the given path.
        /// </summary>
        /// <param name="parameters">The parameters to be applied</param>
        /// <param name="path">The path to the settings file</param>
        /// <param name="eraseOld">Remove all the previous settings before writing the new ones</param>
        /// <exception cref="System.IO.FileNotFoundException">
        /// Thrown when the settings file could not be found at the specified place.
        /// </exception>
        /// <exception cref="System.Exception">
        /// Thrown when anything else happens. e.g. malformation of the settings file.
        /// </exception>
        public void setParameters(VariousSettings parameters, string path, bool eraseOld) {
            // Updates an existing file rather than creating one. Load needs the file to be
            // present, so a missing file ends in FileNotFoundException, which is not caught here.
            // A null parameters argument fails with NullReferenceException at the first property
            // read, and that also propagates. eraseOld is passed unchanged to every writeParameter
            // call; this method gives it no meaning of its own.
            try {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                // The path argument is used as given, so this overload can update a file other
                // than the instance's own settings file.
                xmlDoc.Load(path);

                // Write the values in the file if they are not null.
                // The eraseOld parameter defines if we keep the parameters not given in the arguments or not.
                
                PlatinumTools.writeParameter<string>("camPassword", parameters.camPassword, xmlDoc               // the admins password to unlock camera control
                    , eraseOld);
                // Each call pairs an element name with one property and that property's type as
                // the generic argument. The same name appears in getParameters, where the typed
                // getter has to match this generic argument.
                PlatinumTools.writeParameter<string>("camIPAddress", parameters.camIPAddress, xmlDoc             // the camera address
                    , eraseOld);
                // The property is comPort but the element is joysticksComPort. getParameters reads
                // the same element name back into comPort.
                PlatinumTools.writeParameter<UInt16?>("joysticksComPort", parameters.comPort, xmlDoc             // the com port to which the joysticks are connected
                    , eraseOld);
                // dosimetryMode uses its property name as the element name, as most entries here
                // do. A few, such as the joystick and mover entries, use different names.
                PlatinumTools.writeParameter<UInt16?>("dosimetryMode", parameters.dosimetryMode, xmlDoc          
                    , eraseOld);
                // DBLogin, DBName, DBPassword, DBPort and DBServerIP are stored under their
                // property names, matching the names used in getParameters.
                PlatinumTools.writeParameter<string>("DBLogin", parameters.DBLogin, xmlDoc                       // the login to connect to the database
                    , eraseOld);
                PlatinumTools.writeParameter<string>("DBName", parameters.DBName, xmlDoc                         // the name of the database to be used
                    , eraseOld);
                PlatinumTools.writeParameter<string>("DBPassword", parameters.DBPassword, xmlDoc                 // the password used to connect to the database
                    , eraseOld);
                PlatinumTools.writeParameter<UInt16?>("DBPort", parameters.DBPort, xmlDoc                        // the port to which the database communicates
                    , eraseOld);
                PlatinumTools.writeParameter<string>("DBServerIP", parameters.DBServerIP, xmlDoc                 // the IP address of the database server
                    , eraseOld);
                PlatinumTools.writeParameter<string>("DatabaseServiceName", parameters.DatabaseServiceName, xmlDoc 
                    , eraseOld);
                PlatinumTools.writeParameter<string>("DatabaseClusterDirectory", parameters.DatabaseClusterDirectory, xmlDoc
                    , eraseOld);
                // delta maps to joysticksDeltaGeneratingEvents, and freq on the next call maps to
                // joysticksPollingFrequency. Both are written as UInt16? and read back with
                // getXMLUShortParameter.
                PlatinumTools.writeParameter<UInt16?>("joysticksDeltaGeneratingEvents", parameters.delta, xmlDoc
                    , eraseOld);
                PlatinumTools.writeParameter<UInt16?>("joysticksPollingFrequency", parameters.freq, xmlDoc       
                    , eraseOld);
                PlatinumTools.writeParameter<UInt16?>("geneComPort", parameters.geneComPort, xmlDoc              // the com port to connect to the generator
                    , eraseOld);
                // The hashed passwords are stored exactly as passed in, because this class does
                // not compute them.
                PlatinumTools.writeParameter<string>("hashedAdministrationPassword", parameters.hashedAdministrationPassword, xmlDoc // the administration password (encoded and computed from the password)
                    , eraseOld);
                PlatinumTools.writeParameter<string>("hashedTechnicianPassword", parameters.hashedTechnicianPassword, xmlDoc         // the technician password (encoded and computed from the password)
                    , eraseOld);
                PlatinumTools.writeParameter<string>("referentPassword", parameters.referentPassword, xmlDoc                        // the referent password
                    , eraseOld);
                // technicianPassword and hashedTechnicianPassword are two separate elements, each
                // read back into its own property by getParameters.
                PlatinumTools.writeParameter<string>("technicianPassword", parameters.technicianPassword, xmlDoc
                    , eraseOld);
                PlatinumTools.writeParameter<Boolean?>("lampAuto", parameters.lampAuto, xmlDoc                  // wether to turn on the torch automatically when the patient is inserted or to require manual toggling
                    , eraseOld);
                PlatinumTools.writeParameter<string>("moverIP", parameters.moverIP, xmlDoc                      // the IP address of the gantry
                    , eraseOld);
                // port maps to moverPort, pairing with moverIP just above.
                PlatinumTools.writeParameter<UInt16?>("moverPort", parameters.port, xmlDoc                      // the port to which the gantry communicates
                    , eraseOld);
                // socketReadFreq maps to socketReadFrequency. socketWriteFreq further down maps to
                // socketWriteFrequency in the same way.
                PlatinumTools.writeParameter<UInt16?>("socketReadFrequency", parameters.socketReadFreq, xmlDoc  // Frequency at which platscan read data from server
                    , eraseOld);
                PlatinumTools.writeParameter<UInt16?>("CollimatMaxX", parameters.CollimatMaxX, xmlDoc           
                    , eraseOld);
                PlatinumTools.writeParameter<UInt16?>("CollimatMedX", parameters.CollimatMedX, xmlDoc
                    , eraseOld);
                PlatinumTools.writeParameter<UInt16?>("CollimatMinX", parameters.CollimatMinX, xmlDoc
                    , eraseOld);
                PlatinumTools.writeParameter<UInt16?>("CollimatMaxY", parameters.CollimatMaxY, xmlDoc
                    , eraseOld);
                PlatinumTools.writeParameter<UInt16?>("CollimatMedY", parameters.CollimatMedY, xmlDoc
                    , eraseOld);
                PlatinumTools.writeParameter<UInt16?>("CollimatMinY", parameters.CollimatMinY, xmlDoc
                    , eraseOld);
                // updateResolution writes these same two elements by itself, so both paths change
                // one stored resolution.
                PlatinumTools.writeParameter<UInt16?>("ResolutionWidth", parameters.resolutionWidth, xmlDoc     // Width of the display
                    , eraseOld);
                PlatinumTools.writeParameter<UInt16?>("ResolutionHeight", parameters.resolutionHeight, xmlDoc   // Height of the display
                    , eraseOld);
                PlatinumTools.writeParameter<UInt16?>("socketWriteFrequency", parameters.socketWriteFreq, xmlDoc// Frequency at which platscan writes data back to database
                    , eraseOld);
                PlatinumTools.writeParameter<string>("language", parameters.language, xmlDoc                    // Interface language
                    , eraseOld);
                PlatinumTools.writeParameter<Boolean?>("TubeInversion", parameters.TubeInversion, xmlDoc        // Invert the tube angle
                    , eraseOld);
                // distanceST is also rewritten by updateTableInformation from its TID argument.
                PlatinumTools.writeParameter<UInt16?>("distanceST", parameters.distanceST, xmlDoc               // Distance Source-Table
                    , eraseOld);
                PlatinumTools.writeParameter<UInt16?>("defaultTOD", parameters.defaultTOD, xmlDoc
                    , eraseOld);
                PlatinumTools.writeParameter<Boolean?>("InvertColumn", parameters.InvertColumn, xmlDoc           // Invert the center of the column (only UI)
                    , eraseOld);
                PlatinumTools.writeParameter<Boolean?>("GroupColPos", parameters.GroupColPos, xmlDoc             // Group the ranges of values into a range instead of giving one position for each value
                    , eraseOld);
                PlatinumTools.writeParameter<Boolean?>("ShowAnimations", parameters.ShowAnimations, xmlDoc
                    , eraseOld);
                PlatinumTools.writeParameter<UInt16?>("offset", parameters.offset, xmlDoc
                    , eraseOld);
                PlatinumTools.writeParameter<UInt16?>("defaultTomoTOD", parameters.defaultTomoTOD, xmlDoc
                    , eraseOld);
                PlatinumTools.writeParameter<Boolean?>("aprEnabled", parameters.aprEnabled, xmlDoc              // Display and parse the APR infos somewhere.
                    , eraseOld);
                PlatinumTools.writeParameter<Boolean?>("protocolsAutoProgress", parameters.protocolsAutoProgress, xmlDoc
                    , eraseOld);
                PlatinumTools.writeParameter<UInt16?>("bodyPartsSelectionMode", parameters.bodyPartsSelectionMode, xmlDoc
                    , eraseOld);
                PlatinumTools.writeParameter<Boolean?>("MusicAuto", parameters.MusicAuto, xmlDoc
                    , eraseOld);
                PlatinumTools.writeParameter<UInt16?>("GeneRefreshTime", parameters.GeneRefreshTime, xmlDoc
                    , eraseOld);
                PlatinumTools.writeParameter<UInt16?>("AECFixedBackupTime", parameters.AECFixedBackupTime, xmlDoc
                    , eraseOld);
                // The property lightMode is stored under LightMode with a capital L, and
                // getParameters reads that capitalised name.
                PlatinumTools.writeParameter<UInt16?>("LightMode", parameters.lightMode, xmlDoc
                    , eraseOld);
                PlatinumTools.writeParameter<UInt16?>("multiconsoleMode", parameters.multiconsoleMode, xmlDoc
                    , eraseOld);
                PlatinumTools.writeParameter<Boolean?>("GeneTomoMode", parameters.GeneTomoMode, xmlDoc
                    , eraseOld);
                PlatinumTools.writeParameter<Boolean?>("TableAnticol", parameters.TableAnticol, xmlDoc
                    , eraseOld);
                // Written here with whatever value the caller holds. The restriction to 1, 2 or 3
                // applies only in updateTableInformation.
                PlatinumTools.writeParameter<UInt16?>("MachineType", parameters.MachineType, xmlDoc
                    , eraseOld);
                PlatinumTools.writeParameter<Boolean?>("CassetteAutoeject", parameters.CassetteAutoeject, xmlDoc
                    , eraseOld);
                PlatinumTools.writeParameter<Boolean?>("InvertLongitudinal", parameters.InvertLongitudinal, xmlDoc
                    , eraseOld);
                PlatinumTools.writeParameter<UInt16?>("flipMode", parameters.flipMode, xmlDoc
                    , eraseOld);
                PlatinumTools.writeParameter<UInt16?>("scopyBipsModes", parameters.scopyBipsModes, xmlDoc
                    , eraseOld);
                PlatinumTools.writeParameter<UInt16?>("zeroColFilter", parameters.zeroColFilter, xmlDoc
                    , eraseOld);
                PlatinumTools.writeParameter<UInt16?>("oneColFilter", parameters.oneColFilter, xmlDoc
                    , eraseOld);
                PlatinumTools.writeParameter<UInt16?>("twoColFilter", parameters.twoColFilter, xmlDoc
                    , eraseOld);
                PlatinumTools.writeParameter<UInt16?>("threeColFilter", parameters.threeColFilter, xmlDoc
                    , eraseOld);
                PlatinumTools.writeParameter<UInt16?>("defaultCollimatorFilter", parameters.defaultCollimatorFilter, xmlDoc
                    , eraseOld);
                PlatinumTools.writeParameter<Boolean?>("MicroToggle", parameters.MicroToggle, xmlDoc
                    , eraseOld);
                PlatinumTools.writeParameter<string>("defaultPatient", parameters.defaultPatient, xmlDoc
                    , eraseOld);
                // The only UInt32 setting. The generic argument here is UInt32?, and getParameters
                // reads it with getXMLUIntParameter, so changing the type on one side needs the
                // other side changed too.
                PlatinumTools.writeParameter<UInt32?>("MaximumDetectorIntegrationTime", parameters.MaximumDetectorIntegrationTime, xmlDoc
                    , eraseOld);
                // hasCompression and hasLongitudinal are also written by updateTableInformation,
                // which skips them when its arguments are null.
                PlatinumTools.writeParameter<Boolean?>("hasCompression", parameters.hasCompression, xmlDoc
                    , eraseOld);
                PlatinumTools.writeParameter<Boolean?>("hasLongitudinal", parameters.hasLongitudinal, xmlDoc
                    , eraseOld);
                PlatinumTools.writeParameter<UInt16?>("ConsolePort", parameters.ConsolePort, xmlDoc
                    , eraseOld);
                PlatinumTools.writeParameter<UInt16?>("belvevexPort", parameters.belvevexPort, xmlDoc
                    , eraseOld);
                PlatinumTools.writeParameter<string>("belvevexIP", parameters.belvevexIP, xmlDoc
                    , eraseOld);
                PlatinumTools.writeParameter<string>("consoleIP", parameters.consoleIP, xmlDoc
                    , eraseOld);
                PlatinumTools.writeParameter<string>("dosimetryDoseUnit", parameters.dosimetryDoseUnit, xmlDoc
                    , eraseOld);
                PlatinumTools.writeParameter<string>("dosimetryTimeUnit", parameters.dosimetryTimeUnit, xmlDoc
                    , eraseOld);
                PlatinumTools.writeParameter<string>("dosimetryAreaUnit", parameters.dosimetryAreaUnit, xmlDoc
                    , eraseOld);
                PlatinumTools.writeParameter<UInt16?>("GeneMinGraphyBipTime", parameters.GeneMinGraphyBipTime, xmlDoc  // The duration of a single single X-Ray emission
                    , eraseOld);
                // The nine ControlAxis entries, Tube through Tilting, are all UInt16? and use
                // their property names as element names.
                PlatinumTools.writeParameter<UInt16?>("TubeControlAxis", parameters.TubeControlAxis, xmlDoc
                    , eraseOld);
                PlatinumTools.writeParameter<UInt16?>("ColumnControlAxis", parameters.ColumnControlAxis, xmlDoc
                    , eraseOld);
                PlatinumTools.writeParameter<UInt16?>("FocalControlAxis", parameters.FocalControlAxis, xmlDoc
                    , eraseOld);
                PlatinumTools.writeParameter<UInt16?>("CrossControlAxis", parameters.CrossControlAxis, xmlDoc
                    , eraseOld);
                PlatinumTools.writeParameter<UInt16?>("LongControlAxis", parameters.LongControlAxis, xmlDoc
                    , eraseOld);
                PlatinumTools.writeParameter<UInt16?>("TransversalControlAxis", parameters.TransversalControlAxis, xmlDoc
                    , eraseOld);
                PlatinumTools.writeParameter<UInt16?>("LongitudinalControlAxis", parameters.LongitudinalControlAxis, xmlDoc
                    , eraseOld);
                PlatinumTools.writeParameter<UInt16?>("LifterControlAxis", parameters.LifterControlAxis, xmlDoc
                    , eraseOld);
                PlatinumTools.writeParameter<UInt16?>("TiltingControlAxis", parameters.TiltingControlAxis, xmlDoc
                    , eraseOld);
                // Seven Inversion flags follow, each a Boolean? under its own property name.
                // TubeInversion is written separately, further up.
                PlatinumTools.writeParameter<Boolean?>("LongInversion", parameters.LongInversion, xmlDoc
                    , eraseOld);
                PlatinumTools.writeParameter<Boolean?>("LifterInversion", parameters.LifterInversion, xmlDoc
                    , eraseOld);
                PlatinumTools.writeParameter<Boolean?>("TiltingInversion", parameters.TiltingInversion, xmlDoc
                    , eraseOld);
                PlatinumTools.writeParameter<Boolean?>("CrossInversion", parameters.CrossInversion, xmlDoc
                    , eraseOld);
                PlatinumTools.writeParameter<Boolean?>("TransversalInversion", parameters.TransversalInversion, xmlDoc
                    , eraseOld);
                PlatinumTools.writeParameter<Boolean?>("FocalInversion", parameters.FocalInversion, xmlDoc
                    , eraseOld);
                PlatinumTools.writeParameter<Boolean?>("ColumnInversion", parameters.ColumnInversion, xmlDoc
                    , eraseOld);
                PlatinumTools.writeParameter<UInt16?>("TableRefresh", parameters.TableRefresh, xmlDoc
                    , eraseOld);
                PlatinumTools.writeParameter<Boolean?>("PerformanceTests", parameters.PerformanceTests, xmlDoc
                    , eraseOld);
                // J1Exclusive to J4Exclusive are four independent Boolean? elements, each read
                // back by getParameters under the same name.
                PlatinumTools.writeParameter<Boolean?>("J1Exclusive", parameters.J1Exclusive, xmlDoc               // Make button 1 of the joysticks move a single axis each
                    , eraseOld);
                PlatinumTools.writeParameter<Boolean?>("J2Exclusive", parameters.J2Exclusive, xmlDoc               // Make button 2
                    , eraseOld);
                PlatinumTools.writeParameter<Boolean?>("J3Exclusive", parameters.J3Exclusive, xmlDoc               // Make button 3
                    , eraseOld);
                PlatinumTools.writeParameter<Boolean?>("J4Exclusive", parameters.J4Exclusive, xmlDoc               // Make button 4
                    , eraseOld);
                PlatinumTools.writeParameter<Boolean?>("BypassCMTAPR", parameters.BypassCMTAPR, xmlDoc
                    , eraseOld);
                PlatinumTools.writeParameter<Boolean?>("BypassBELVEVEXColliAPR", parameters.BypassBELVEVEXColliAPR, xmlDoc
                    , eraseOld);
                PlatinumTools.writeParameter<UInt16?>("workstationType", parameters.workstationType, xmlDoc
                    , eraseOld);
                PlatinumTools.writeParameter<UInt16?>("customButtonFunction", parameters.customButtonFunction, xmlDoc
                    , eraseOld);
                PlatinumTools.writeParameter<Boolean?>("UseARO", parameters.UseARO, xmlDoc
                    , eraseOld);
                PlatinumTools.writeParameter<UInt16?>("StitchingTimer", parameters.StitchingTimer, xmlDoc   
                    , eraseOld);
                PlatinumTools.writeParameter<UInt16?>("ProtocolTimer", parameters.ProtocolTimer, xmlDoc
                    , eraseOld);  
                PlatinumTools.writeParameter<Boolean?>("USBMicro", parameters.USBMicro, xmlDoc
                    , eraseOld);            
                PlatinumTools.writeParameter<Boolean?>("FromFeetToHead", parameters.FromFeetToHead, xmlDoc
                    , eraseOld);
                PlatinumTools.writeParameter<UInt16?>("tactileLockTime", parameters.tactileLockTime, xmlDoc
                    , eraseOld);
                PlatinumTools.writeParameter<Boolean?>("SoftwareOnly", parameters.SoftwareOnly, xmlDoc
                    , eraseOld);    
                PlatinumTools.writeParameter<UInt16?>("DesiredFramerate", parameters.DesiredFramerate, xmlDoc  
                    , eraseOld);   
                PlatinumTools.writeParameter<UInt16?>("ResolutionSecondaryHeight", parameters.ResolutionSecondaryHeight, xmlDoc  
                    , eraseOld);  
                PlatinumTools.writeParameter<UInt16?>("ResolutionSecondaryWidth", parameters.ResolutionSecondaryWidth, xmlDoc 
                    , eraseOld); 
                PlatinumTools.writeParameter<Boolean?>("PositiveTiltingClockwise", parameters.PositiveTiltingClockwise, xmlDoc 
                    , eraseOld); 
                PlatinumTools.writeParameter<UInt16?>("TouchScreenDeadzone", parameters.TouchScreenDeadzone, xmlDoc 
                    , eraseOld); 
                PlatinumTools.writeParameter<UInt16?>("TouchScreenScrollFactor", parameters.TouchScreenScrollFactor, xmlDoc 
                    , eraseOld); 
                PlatinumTools.writeParameter<UInt16?>("DirectModeTime", parameters.DirectModeTime, xmlDoc 
                    , eraseOld); 
                PlatinumTools.writeParameter<Boolean?>("CollimatorDisplaysSecondScreen", parameters.CollimatorDisplaysSecondScreen, xmlDoc 
                    , eraseOld); 
                // The touch speeds are written in a different order than getParameters reads them,
                // with trans before long. Each call still targets the element of the same name.
                PlatinumTools.writeParameter<UInt16?>("TouchTransSpeed", parameters.TouchTransSpeed, xmlDoc
                    , eraseOld);
                PlatinumTools.writeParameter<UInt16?>("TouchLongSpeed", parameters.TouchLongSpeed, xmlDoc
                    , eraseOld);
                PlatinumTools.writeParameter<UInt16?>("TouchColumnSpeed", parameters.TouchColumnSpeed, xmlDoc
                    , eraseOld);
                PlatinumTools.writeParameter<UInt16?>("TouchLifterSpeed", parameters.TouchLifterSpeed, xmlDoc
                    , eraseOld);
                PlatinumTools.writeParameter<UInt16?>("TouchFocalSpeed", parameters.TouchFocalSpeed, xmlDoc
                    , eraseOld);
                PlatinumTools.writeParameter<UInt16?>("TouchTubeSpeed", parameters.TouchTubeSpeed, xmlDoc
                    , eraseOld);
                PlatinumTools.writeParameter<UInt16?>("GeneratorType", parameters.GeneratorType, xmlDoc
                    , eraseOld);
                PlatinumTools.writeParameter<UInt16?>("LocalBindPort", parameters.LocalBindPort, xmlDoc
                    , eraseOld);
                PlatinumTools.writeParameter<string>("LocalBindIP", parameters.LocalBindIP, xmlDoc
                    , eraseOld);
                PlatinumTools.writeParameter<UInt16?>("CameraPort", parameters.CameraPort, xmlDoc              // The camera port
                    , eraseOld);
                PlatinumTools.writeParameter<UInt16?>("CameraDisplayDelay", parameters.CameraDisplayDelay, xmlDoc
                    , eraseOld);
                PlatinumTools.writeParameter<string>("CameraEndConnectString", parameters.CameraEndConnectString, xmlDoc
                    , eraseOld);
                PlatinumTools.writeParameter<string>("CameraEndConnectZoomString", parameters.CameraEndConnectZoomString, xmlDoc
                    , eraseOld);
                PlatinumTools.writeParameter<string>("CameraLogin", parameters.CameraLogin, xmlDoc
                    , eraseOld);
                PlatinumTools.writeParameter<UInt16?>("SimulatorPlatinumType", parameters.SimulatorPlatinumType, xmlDoc
                    , eraseOld);
                PlatinumTools.writeParameter<UInt16?>("Skin", parameters.Skin, xmlDoc
                    , eraseOld);
                PlatinumTools.writeParameter<UInt16?>("JoysticksBoard", parameters.JoysticksBoard, xmlDoc
                    , eraseOld);
                PlatinumTools.writeParameter<Boolean?>("ShowMouseCursor", parameters.ShowMouseCursor, xmlDoc
                    , eraseOld);
                PlatinumTools.writeParameter<UInt16?>("MaxColumnSpeed", parameters.MaxColumnSpeed, xmlDoc
                    , eraseOld);
                // PlayerVolume is a double? element. updatePlayerVolume also writes it alone, and
                // skips the write when the two-decimal values match.
                PlatinumTools.writeParameter<double?>("PlayerVolume", parameters.PlayerVolume, xmlDoc
                    , eraseOld);
                PlatinumTools.writeParameter<UInt16?>("LocalMoverPort", parameters.LocalMoverPort, xmlDoc
                    , eraseOld);
                PlatinumTools.writeParameter<UInt16?>("CameraDirectShowFPS", parameters.CameraDirectShowFPS, xmlDoc
                    , eraseOld);
                PlatinumTools.writeParameter<string>("CameraDirectShowChroma", parameters.CameraDirectShowChroma, xmlDoc
                    , eraseOld);
                PlatinumTools.writeParameter<UInt16?>("CameraDirectShowResolutionHeight", parameters.CameraDirectShowResolutionHeight, xmlDoc
                    , eraseOld);
                PlatinumTools.writeParameter<UInt16?>("CameraDirectShowResolutionWidth", parameters.CameraDirectShowResolutionWidth, xmlDoc
                    , eraseOld);
                PlatinumTools.writeParameter<string>("CameraDirectShowID", parameters.CameraDirectShowID, xmlDoc
                    , eraseOld);
                PlatinumTools.writeParameter<string>("CameraWindowsID", parameters.CameraWindowsID, xmlDoc
                    , eraseOld);
                PlatinumTools.writeParameter<UInt16?>("CameraDisplayMode", parameters.CameraDisplayMode, xmlDoc
                    , eraseOld);
                PlatinumTools.writeParameter<string>("LocalWorkstationBindIP", parameters.LocalWorkstationBindIP, xmlDoc
                    , eraseOld);
                PlatinumTools.writeParameter<UInt16?>("ConsoleServicePort", parameters.ConsoleServicePort, xmlDoc
                    , eraseOld);
                PlatinumTools.writeParameter<UInt16?>("CameraRotation", parameters.CameraRotation, xmlDoc
                    , eraseOld);
                PlatinumTools.writeParameter<UInt16?>("CameraCrop", parameters.CameraCrop, xmlDoc
                    , eraseOld);
                PlatinumTools.writeParameter<UInt16?>("UROTiltingSpeed", parameters.UROTiltingSpeed, xmlDoc
                    , eraseOld);
                PlatinumTools.writeParameter<UInt16?>("UROStandingRightPreset", parameters.UROStandingRightPreset, xmlDoc
                    , eraseOld);
                PlatinumTools.writeParameter<UInt16?>("UROStandingLeftPreset", parameters.UROStandingLeftPreset, xmlDoc
                    , eraseOld);
                PlatinumTools.writeParameter<UInt16?>("UROSeatedRightPreset", parameters.UROSeatedRightPreset, xmlDoc
                    , eraseOld);
                PlatinumTools.writeParameter<UInt16?>("UROSeatedLeftPreset", parameters.UROSeatedLeftPreset, xmlDoc
                    , eraseOld);
                PlatinumTools.writeParameter<Boolean?>("DefaultUROSeated", parameters.DefaultUROSeated, xmlDoc
                    , eraseOld);
                PlatinumTools.writeParameter<Boolean?>("DefaultUROLeft", parameters.DefaultUROLeft, xmlDoc
                    , eraseOld);
                PlatinumTools.writeParameter<UInt16?>("URORotationPoint", parameters.URORotationPoint, xmlDoc
                    , eraseOld);
                PlatinumTools.writeParameter<UInt16?>("DatabasePollTimeout", parameters.DatabasePollTimeout, xmlDoc
                    , eraseOld);
                
                // usesConventionalGridSupport here and isOptima at the end of this list are also
                // written by updateTableInformation when its arguments for them are non-null.
                PlatinumTools.writeParameter<Boolean?>("usesConventionalGridSupport", parameters.usesConventionalGridSupport, xmlDoc
                    , eraseOld);

                // Three FTP groups follow, for the axis controller, the mover and the imaging
                // workstation. Each element name starts with FTP and the group name, matching the
                // names in getParameters.
                PlatinumTools.writeParameter<Boolean?>("FTPaxisControllerPassive", parameters.FTPaxisControllerPassive, xmlDoc
                    , eraseOld);
                PlatinumTools.writeParameter<Boolean?>("FTPaxisControllerUsesSSL", parameters.FTPaxisControllerUsesSSL, xmlDoc
                    , eraseOld);
                PlatinumTools.writeParameter<string>("FTPaxisControllerLogin", parameters.FTPaxisControllerLogin, xmlDoc
                    , eraseOld);
                // FTP passwords are stored as they appear in the settings object, like the other
                // passwords in this method.
                PlatinumTools.writeParameter<string>("FTPaxisControllerPassword", parameters.FTPaxisControllerPassword, xmlDoc
                    , eraseOld);
                PlatinumTools.writeParameter<string>("FTPaxisControllerIP", parameters.FTPaxisControllerIP, xmlDoc
                    , eraseOld);
                PlatinumTools.writeParameter<UInt16?>("FTPaxisControllerPort", parameters.FTPaxisControllerPort, xmlDoc
                    , eraseOld);
                PlatinumTools.writeParameter<Boolean?>("FTPmoverPassive", parameters.FTPmoverPassive, xmlDoc
                    , eraseOld);
                PlatinumTools.writeParameter<Boolean?>("FTPmoverUsesSSL", parameters.FTPmoverUsesSSL, xmlDoc
                    , eraseOld);
                PlatinumTools.writeParameter<string>("FTPmoverLogin", parameters.FTPmoverLogin, xmlDoc
                    , eraseOld);
                PlatinumTools.writeParameter<string>("FTPmoverPassword", parameters.FTPmoverPassword, xmlDoc
                    , eraseOld);
                PlatinumTools.writeParameter<UInt16?>("FTPmoverPort", parameters.FTPmoverPort, xmlDoc
                    , eraseOld);
                PlatinumTools.writeParameter<Boolean?>("FTPimagingWorkstationPassive", parameters.FTPimagingWorkstationPassive, xmlDoc
                    , eraseOld);
                PlatinumTools.writeParameter<Boolean?>("FTPimagingWorkstationUsesSSL", parameters.FTPimagingWorkstationUsesSSL, xmlDoc
                    , eraseOld);
                PlatinumTools.writeParameter<string>("FTPimagingWorkstationLogin", parameters.FTPimagingWorkstationLogin, xmlDoc
                    , eraseOld);
                PlatinumTools.writeParameter<string>("FTPimagingWorkstationPassword", parameters.FTPimagingWorkstationPassword, xmlDoc
                    , eraseOld);
                PlatinumTools.writeParameter<string>("FTPimagingWorkstationIP", parameters.FTPimagingWorkstationIP, xmlDoc
                    , eraseOld);
                PlatinumTools.writeParameter<UInt16?>("FTPimagingWorkstationPort", parameters.FTPimagingWorkstationPort, xmlDoc
                    , eraseOld);
                // CanAcknowledgeGenerator sits among the FTP entries in both methods, but it is a
                // separate Boolean? setting.
                PlatinumTools.writeParameter<Boolean?>("CanAcknowledgeGenerator", parameters.CanAcknowledgeGenerator, xmlDoc
                    , eraseOld);
                PlatinumTools.writeParameter<Boolean?>("isOptima", parameters.isOptima, xmlDoc
                    , eraseOld);
               
                
                // The document is saved once, after every element has been passed to
                // writeParameter, to the same path it was loaded from.
                PlatinumTools.saveXML(xmlDoc, path);
            }
            catch (DirectoryNotFoundException) {
                // The folder created is the directory of the path passed in.
                // The call then retries with the same arguments.
                PlatinumTools.createDirectory(Path.GetDirectoryName(path));
                // Once the folder exists, the retried Load fails with FileNotFoundException unless
                // a file has since been placed there. That exception leaves through the retried
                // call, since only DirectoryNotFoundException is handled.
                setParameters(parameters, path, eraseOld);
            }
        }
    }
}
