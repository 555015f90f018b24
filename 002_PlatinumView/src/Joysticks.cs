using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Xml;
using System.ComponentModel;
using System.Threading;
using System.Reflection;
using System.Windows.Threading;
using System.Runtime.InteropServices;

namespace PlatinumView
{
    /// <summary>
    /// Singleton class managing connection/data exchange with the Impasse joysticks board
    /// Manages also the joysticks calibration
    /// Also controls the buzzer
    /// </summary>
    public class Joysticks : PlatinumProcess
    {
        public static object thisLock = new Object();
        private static Object locker = new Object();
        private App myApp = (App)Application.Current;

        private JoysticksCalibration myJoysticksCalibration;

        public CommandsPosition lastCommandsStatus;

        // Indicates if the class is ready/observing joysticks information
        private bool IsSimulatorInitialized;

        // Path of joysticks calibration XML file
        private string myCalibrationPath;

        // Indicates if the process of establishing connection with the board is ongoing
        private bool openingConnexions;

        // Parametrized PollingService/Sintesy stuff (joysticks)
        private JoysticksPolling myThread;

        // LUT button
        private LUT myLUT;

        // Object to communicate with the Rennoto board
        private RennotoJoysticksProtocol myRennotoJoysticks = RennotoJoysticksProtocol.Instance;

        // Indicates if the was a problem during the last polling
        private bool endedWithErrors;

        // Indicates if the buzzer is currently buzzing or not
        public bool isBuzzing;

        // Last buzz query (used when receiving Rennoto acknowledgment)
        private bool lastBuzzQuery;

        // Ref to Logs
        private Logs myLogs;

        // Unique instance creation
        private static Joysticks instance;

        // Are the hardware communications closed
        private bool areCommunicationsClosed = true;

        // Is the amplifier currently activated
        private bool currentlyAmplified = true;

        // Dll locker both Rennoto and Synthesy
        public static object dll = new Object();

        #region Public Events

        public event joysticksHardwareCommunicationsFailedHandler JoysticksHardwareCommunicationsFailed;
        public delegate void joysticksHardwareCommunicationsFailedHandler(object sender, BoolEventArgs e);

        public event joysticksHardwareCommunicationsEstablishedHandler JoysticksHardwareCommunicationsEstablished;
        public delegate void joysticksHardwareCommunicationsEstablishedHandler(object sender, EventArgs e);

        public event setCommandsPositionEventHandler SetCommandsPositionEvent;
        public delegate void setCommandsPositionEventHandler(object sender, CommandsPositionEventArgs e);

        public event JoysticksConfigurationReceivedHandler JoysticksConfigurationReceived;
        public delegate void JoysticksConfigurationReceivedHandler(object sender, StringEventArgs e);

        public event JoysticksConnectingHandler JoysticksConnecting;
        public delegate void JoysticksConnectingHandler(object sender, EventArgs e);

        public event BuzzingQueryHandler BuzzingQuery;
        public delegate void BuzzingQueryHandler(object sender, BoolEventArgs e);

        public event COMPortChangedHandler COMPortChanged;
        public delegate void COMPortChangedHandler(object sender, IntEventArgs e);

        #endregion Public Events

        #region Constructor and properties

        /// <summary>
        /// The Rennoto events are wired to the same handlers as the Synthesy polling events, so
        /// callers see one set of events whatever the board.
        /// </summary>
        private Joysticks()
            : base(false)
        {
            myApp.SettingsChanged += new App.SettingsChangedHandler(widgetsDependance_Settings);
            myApp.ServiceSubscriptionOK += new App.ServiceSubscriptionOKHandler(widgetsDependance_InitInstanciations);
            myRennotoJoysticks.CommunicationClosed += new RennotoJoysticksProtocol.CommunicationClosedHandler(rennotoCommunicationsClosed);
            myRennotoJoysticks.CommunicationEstablished += new RennotoJoysticksProtocol.CommunicationEstablishedHandler(joysticksHardwareCommunicationsEstablished);
            myRennotoJoysticks.FireCommandsPosition += new RennotoJoysticksProtocol.FireCommandsPositionHandler(FireCommandsPosition);
            myRennotoJoysticks.RevisionReceived += new RennotoJoysticksProtocol.RevisionReceivedHandler(rennotoRevisionReceived);
            myRennotoJoysticks.JoysticksAckReceived += new RennotoJoysticksProtocol.JoysticksAckReceivedHandler(rennotoAckReceived);
            // To update when COM elements are changed (COM open / close...)
            string currentDirectory = PlatinumTools.getCurrentDirectory();
            myCalibrationPath = currentDirectory + "\\joysticksCalibration.xml";
        }

        public static Joysticks Instance
        {
            get
            {
                // This uses double-checked locking on locker, so the constructor, and with it the
                // event subscriptions, runs at most once.
                if (instance == null)
                {
                    lock (locker)
                    {
                        if (instance == null)
                        {
                            instance = new Joysticks();
                        }
                    }
                }

                return instance;
            }
        }

        #endregion Constructor and properties

        #region Init

        /// <summary>
        /// Dependance on the settings : the joysticks service must be restarted when
        /// the COM port is changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void widgetsDependance_Settings(object sender, EventArgs e)
        {
            // The link is restarted only when the COM port setting actually changes.
            if (myApp.settings.comPort != myApp.oldSettings.comPort)
            {
                restartCommunications();
            }
        }

        private void widgetsDependance_InitInstanciations(object sender, EventArgs e)
        {
            // Methods that log through myLogs assume that ServiceSubscriptionOK has already fired.
            myLogs = Logs.Instance;
        }

        #endregion Init

        #region Calibration

        /// <summary>
        /// Gets Joysticks calibration parameters from XML file
        /// </summary>
        /// <param name="path">path of joysticks calibration XML file</param>
        /// <returns>calibration structure</returns>
        public static JoysticksCalibration getCalibration(string path)
        {
            // Missing files, bad XML and values outside 0..65535 make this method throw. No
            // defaults are applied.
            XmlDocument xmlReader = new XmlDocument();
            xmlReader.Load(path);
            JoysticksCalibration newCalibration = new JoysticksCalibration();
            TwoAxisJoysticksCalibration t1 = new TwoAxisJoysticksCalibration();
            t1.bottomMargin = Convert.ToUInt16(PlatinumTools.getXMLUShortParameter("J1bottomMargin", xmlReader));
            t1.centerDeadzone = Convert.ToUInt16(PlatinumTools.getXMLUShortParameter("J1centerDeadzone", xmlReader));
            t1.leftMargin = Convert.ToUInt16(PlatinumTools.getXMLUShortParameter("J1leftMargin", xmlReader));
            t1.rightMargin = Convert.ToUInt16(PlatinumTools.getXMLUShortParameter("J1rightMargin", xmlReader));
            t1.topMargin = Convert.ToUInt16(PlatinumTools.getXMLUShortParameter("J1topMargin", xmlReader));

            TwoAxisJoysticksCalibration t2 = new TwoAxisJoysticksCalibration();
            t2.bottomMargin = Convert.ToUInt16(PlatinumTools.getXMLUShortParameter("J2bottomMargin", xmlReader));
            t2.centerDeadzone = Convert.ToUInt16(PlatinumTools.getXMLUShortParameter("J2centerDeadzone", xmlReader));
            t2.leftMargin = Convert.ToUInt16(PlatinumTools.getXMLUShortParameter("J2leftMargin", xmlReader));
            t2.rightMargin = Convert.ToUInt16(PlatinumTools.getXMLUShortParameter("J2rightMargin", xmlReader));
            t2.topMargin = Convert.ToUInt16(PlatinumTools.getXMLUShortParameter("J2topMargin", xmlReader));

            // Joystick 3 is the only one with rotation margins (clockwise and anticlockwise) in
            // addition to the four edge margins and the dead zone.
            ThreeAxisJoysticksCalibration t3 = new ThreeAxisJoysticksCalibration();
            t3.bottomMargin = Convert.ToUInt16(PlatinumTools.getXMLUShortParameter("J3bottomMargin", xmlReader));
            t3.centerDeadzone = Convert.ToUInt16(PlatinumTools.getXMLUShortParameter("J3centerDeadzone", xmlReader));
            t3.leftMargin = Convert.ToUInt16(PlatinumTools.getXMLUShortParameter("J3leftMargin", xmlReader));
            t3.rightMargin = Convert.ToUInt16(PlatinumTools.getXMLUShortParameter("J3rightMargin", xmlReader));
            t3.topMargin = Convert.ToUInt16(PlatinumTools.getXMLUShortParameter("J3topMargin", xmlReader));
            t3.clockwiseMargin = Convert.ToUInt16(PlatinumTools.getXMLUShortParameter("J3clockwiseMargin", xmlReader));
            t3.anticlockwiseMargin = Convert.ToUInt16(PlatinumTools.getXMLUShortParameter("J3anticlockwiseMargin", xmlReader));

            TwoAxisJoysticksCalibration t4 = new TwoAxisJoysticksCalibration();
            t4.bottomMargin = Convert.ToUInt16(PlatinumTools.getXMLUShortParameter("J4bottomMargin", xmlReader));
            t4.centerDeadzone = Convert.ToUInt16(PlatinumTools.getXMLUShortParameter("J4centerDeadzone", xmlReader));
            t4.leftMargin = Convert.ToUInt16(PlatinumTools.getXMLUShortParameter("J4leftMargin", xmlReader));
            t4.rightMargin = Convert.ToUInt16(PlatinumTools.getXMLUShortParameter("J4rightMargin", xmlReader));
            t4.topMargin = Convert.ToUInt16(PlatinumTools.getXMLUShortParameter("J4topMargin", xmlReader));

            newCalibration.maximumPercentageJog = Convert.ToUInt16(PlatinumTools.getXMLUShortParameter("maximumPercentageJog", xmlReader));

            newCalibration.J1Calibration = t1;
            newCalibration.J2Calibration = t2;
            newCalibration.J3Calibration = t3;
            newCalibration.J4Calibration = t4;

            return newCalibration;
        }

        /// <summary>
        /// Gets Joysticks calibration thresholds stored in a XML file in the PlatinumView directory
        /// Can throw exception
        /// </summary>
        /// <returns>calibration structure</returns>
        public JoysticksCalibration getCalibration()
        {
            return getCalibration(myCalibrationPath);
        }

        /// <summary>
        /// Gets the currently used joysticks calibration
        /// </summary>
        /// <returns>calibration structure</returns>
        public JoysticksCalibration getCurrentJoysticksCalibration()
        {
            return myJoysticksCalibration;
        }

        /// <summary>
        /// Modifies the calibration LUT parameters according to the board type
        /// </summary>
        /// <param name="calibration">calibration</param>
        private void buildLUT(JoysticksCalibration calibration)
        {
            // The LUT maps raw stick values for each board. The Synthesy board uses 0..1023 with
            // centre 512, and the Rennoto board uses 3..240 with centre 122. Any other board value
            // leaves myLUT unchanged.
            if (myApp.settings.JoysticksBoard == 0) // Synthesy board
            {
                uint maxValue = 1023;
                uint minValue = 0;
                uint optimal = 512;
                myLUT = new LUT(calibration, maxValue, minValue, optimal);
            }
            else if (myApp.settings.JoysticksBoard == 1) // Rennoto board
            {
                uint maxValue = 240;
                uint minValue = 3;
                uint optimal = 122;
                myLUT = new LUT(calibration, maxValue, minValue, optimal);
                // Only the Rennoto protocol receives the LUT here. The Synthesy polling object
                // receives it when it is created in joysticksConnect.
                myRennotoJoysticks.setLUT(myLUT);
            }
        }

        private void rennotoRevisionReceived(object sender, ObjectEventArgs<string> e)
        {
            if (JoysticksConfigurationReceived != null)
            {
                // The board label is appended so listeners can tell the Rennoto revision apart
                // from a Synthesy firmware version.
                JoysticksConfigurationReceived(this, new StringEventArgs(e.myParam + " (Rennoto board)"));
            }
        }

        private void rennotoAckReceived(object sender, StringEventArgs e)
        {
            // LED acknowledgments need no action. Only the beep acknowledgment changes state.
            if (e.myParam.Equals(JoysticksProtocol.setLED))
            {
                return;
            }
            else if (e.myParam.Equals(JoysticksProtocol.setBeep))
            {
                // The buzzer state and BuzzingQuery follow the board's acknowledgment, not the
                // request. Because of that, lastBuzzQuery must be set before the beep command is
                // sent.
                isBuzzing = lastBuzzQuery;
                if (BuzzingQuery != null)
                {
                    BuzzingQuery(this, new BoolEventArgs(isBuzzing));
                }
            }
        }

        /// <summary>
        /// Used to differentiate calibration structures containing different data from identical data
        /// </summary>
        private static void checkDifferences(object oldStructure, object newStructure)
        {
            // Only public fields are compared, and each changed field is logged with its new
            // value. A null field value in the old structure throws.
            foreach (FieldInfo fieldInfo in oldStructure.GetType().GetFields())
            {
                object value1 = fieldInfo.GetValue(newStructure);
                object value2 = fieldInfo.GetValue(oldStructure);
                if (!value2.Equals(value1))
                {
                    Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Joysticks | Control | The following setting was changed : " + fieldInfo.Name + "=" + fieldInfo.GetValue(newStructure));
                }
            }
        }

        /// <summary>
        /// Sets the Joysticks calibration structure.
        /// </summary>
        public void setJoysticksCalibration(JoysticksCalibration calibration)
        {
            try
            {
                // Calibration is only applied and saved while the hardware link is not initiated.
                // Otherwise the call does nothing.
                if (!isHardwareConnectionInitiated())
                {
                    // If it fails this does not mean that callibration will not be updated
                    // Comparison ensures that a change is actually made
                    try
                    {
                        checkDifferences(myJoysticksCalibration.J1Calibration, calibration.J1Calibration);
                        checkDifferences(myJoysticksCalibration.J2Calibration, calibration.J2Calibration);
                        checkDifferences(myJoysticksCalibration.J3Calibration, calibration.J3Calibration);
                        checkDifferences(myJoysticksCalibration.J4Calibration, calibration.J4Calibration);
                        if (calibration.maximumPercentageJog != myJoysticksCalibration.maximumPercentageJog)
                        {
                            Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Joysticks | Control | The following calibration was changed : maximumPercentageJog=" + calibration.maximumPercentageJog);
                        }
                    }
                    catch (Exception) { }

                    myJoysticksCalibration = calibration;
                    // The XML file is written before the LUT is rebuilt. The file must already
                    // exist, because setCalibration loads it before writing.
                    setCalibration(calibration, true);
                    buildLUT(calibration);
                }
            }
            catch (Exception e)
            {
                myLogs.addLogEntry("JoysticksService setJoysticksCalibration - " + PlatinumTools.getEntireExceptionMessage(e), 1);
            }
        }

        /// <summary>
        /// Sets the calibration parameters in the XML file
        /// </summary>
        /// <param name="calibration">calibration</param>
        /// <param name="eraseOld">erase the old parameters (true)/leaves unchanged the parameters not specified in the new calibration</param>
        public void setCalibration(JoysticksCalibration calibration, bool eraseOld)
        {
            // The existing file is loaded so that eraseOld decides, inside writeParameter, whether
            // keys not named here are kept.
            XmlDocument xmlReader = new XmlDocument();
            xmlReader.Load(myCalibrationPath);

            PlatinumTools.writeParameter("J1bottomMargin", calibration.J1Calibration.bottomMargin, xmlReader, eraseOld);
            PlatinumTools.writeParameter("J1leftMargin", calibration.J1Calibration.leftMargin, xmlReader, eraseOld);
            PlatinumTools.writeParameter("J1rightMargin", calibration.J1Calibration.rightMargin, xmlReader, eraseOld);
            PlatinumTools.writeParameter("J1topMargin", calibration.J1Calibration.topMargin, xmlReader, eraseOld);
            PlatinumTools.writeParameter("J1centerDeadzone", calibration.J1Calibration.centerDeadzone, xmlReader, eraseOld);

            PlatinumTools.writeParameter("J2bottomMargin", calibration.J2Calibration.bottomMargin, xmlReader, eraseOld);
            PlatinumTools.writeParameter("J2leftMargin", calibration.J2Calibration.leftMargin, xmlReader, eraseOld);
            PlatinumTools.writeParameter("J2rightMargin", calibration.J2Calibration.rightMargin, xmlReader, eraseOld);
            PlatinumTools.writeParameter("J2topMargin", calibration.J2Calibration.topMargin, xmlReader, eraseOld);
            PlatinumTools.writeParameter("J2centerDeadzone", calibration.J2Calibration.centerDeadzone, xmlReader, eraseOld);

            PlatinumTools.writeParameter("J3bottomMargin", calibration.J3Calibration.bottomMargin, xmlReader, eraseOld);
            PlatinumTools.writeParameter("J3leftMargin", calibration.J3Calibration.leftMargin, xmlReader, eraseOld);
            PlatinumTools.writeParameter("J3rightMargin", calibration.J3Calibration.rightMargin, xmlReader, eraseOld);
            PlatinumTools.writeParameter("J3topMargin", calibration.J3Calibration.topMargin, xmlReader, eraseOld);
            PlatinumTools.writeParameter("J3centerDeadzone", calibration.J3Calibration.centerDeadzone, xmlReader, eraseOld);
            PlatinumTools.writeParameter("J3clockwiseMargin", calibration.J3Calibration.clockwiseMargin, xmlReader, eraseOld);
            PlatinumTools.writeParameter("J3anticlockwiseMargin", calibration.J3Calibration.anticlockwiseMargin, xmlReader, eraseOld);

            PlatinumTools.writeParameter("J4bottomMargin", calibration.J4Calibration.bottomMargin, xmlReader, eraseOld);
            PlatinumTools.writeParameter("J4leftMargin", calibration.J4Calibration.leftMargin, xmlReader, eraseOld);
            PlatinumTools.writeParameter("J4rightMargin", calibration.J4Calibration.rightMargin, xmlReader, eraseOld);
            PlatinumTools.writeParameter("J4topMargin", calibration.J4Calibration.topMargin, xmlReader, eraseOld);
            PlatinumTools.writeParameter("J4centerDeadzone", calibration.J4Calibration.centerDeadzone, xmlReader, eraseOld);

            PlatinumTools.writeParameter("maximumPercentageJog", calibration.maximumPercentageJog, xmlReader, eraseOld);

            PlatinumTools.saveXML(xmlReader, myCalibrationPath);
        }

        #endregion Calibration

        #region Connexion management

        public void closeCOM()
        {
            if (areCommunicationsClosed)
            {
                // If the port is already closed, the closed answer (19) and the failure event are
                // raised at once. Without this, the close step of restartCommunications would wait
                // until its 5000 ms timeout. While an open or close is in progress, the call does
                // nothing.
                newAnswerReceived(19, true);
                if (JoysticksHardwareCommunicationsFailed != null)
                {
                    JoysticksHardwareCommunicationsFailed(this, new BoolEventArgs(false));
                }
            }
            else if (!openingConnexions)
            {
                joysticksHardwareCommunicationsCloseQuery(this, new BoolEventArgs(false));
            }
        }

        public void restartCommunications()
        {
            restartCommunications(false);
        }

        /// <summary>
        /// test selects the STS00721_Test library instead of STS00721 when the Synthesy port is
        /// reopened.
        /// </summary>
        private void restartCommunications(bool test)
        {
            myLogs.addLogEntry("Trying to force joysticks hardware communications restart", 6);
            Queue<Execute> myQueue = new Queue<Execute>();

            myQueue.Enqueue(() =>
            {
                resetPossibleAnswers();
                // Each step accepts the answers 18, 19 and 12. Within this file, 18 is raised when
                // the connection is established and 19 when it is closed or fails.
                addPossibleAnswer(18);
                addPossibleAnswer(19);
                addPossibleAnswer(12);

                // First close the port
                startProcessTimeout(5000);
                closeCOM();
            });

            // The open step runs only after the close step has received an answer. The timer is
            // reset first so that the timeout from the close step cannot fire during the open.
            myQueue.Enqueue(() =>
            {
                resetProcessTimer();
                resetPossibleAnswers();
                addPossibleAnswer(18);
                addPossibleAnswer(19);
                addPossibleAnswer(12);

                // Now open it
                startProcessTimeout(5000);
                openPort(test, false);
            });

            // Final step
            myQueue.Enqueue(() =>
            {
                resetProcessTimer();
                endOfProcess();
            });

            executeCompositeCommands(myQueue, "restartCommunications (Joysticks)", (bool cancelled) => { });
        }

        /// <summary>
        /// Parasite test is not performed for the Impasse board
        /// </summary>
        public void startParasiteTest()
        {
            // The parasite test only applies to the Synthesy board. For other boards this call
            // does nothing.
            if (myApp.settings.JoysticksBoard == 0) // Synthesy board
            {
                myLogs.addLogEntry("Starting joysticks parasite test", 6);
                restartCommunications(true);
            }
        }

        #endregion Connexion management

        #region Interactions

        public void StartSimulation()
        {
            IsSimulatorInitialized = true;
            // The simulating flag is only used by the Rennoto open. A Synthesy board opens its
            // port normally.
            openPort(false, true);
        }

        public void StopSimulation()
        {
            IsSimulatorInitialized = false;
            closeCOM();
        }

        /// <summary>
        /// Ask for the Joysticks firmware information by specific command
        /// </summary>
        public void askForJoysticksBoardInformation()
        {
            if (myApp.settings.JoysticksBoard == 0) // Synthesy board
            {
                if (isHardwareConnectionInitiated() && myThread != null)
                {
                    string jSoftware = "Unknown";
                    InformationTDC firmwareInfo = new InformationTDC();
                    // All calls into STS00721 and STS00721_Test go through the shared dll lock, so
                    // polling and command calls never enter the native library at the same time.
                    lock (dll)
                    {
                        // The structure is copied into unmanaged memory so the native call can
                        // fill it. It is then copied back and the memory freed before the version
                        // is read.
                        IntPtr pF = Marshal.AllocHGlobal(Marshal.SizeOf(firmwareInfo));
                        Marshal.StructureToPtr(firmwareInfo, pF, false);

                        int result;
                        if (myThread.isTesting)
                        {
                            result = STS00721_Test.readFirmwareInformation(pF);
                        }
                        else
                        {
                            result = STS00721.readFirmwareInformation(pF);
                        }

                        Marshal.PtrToStructure(pF, firmwareInfo);
                        Marshal.FreeHGlobal(pF);

                        // A non-zero result leaves the version reported as "Unknown".
                        if (result == 0)
                        {
                            jSoftware = firmwareInfo.version;
                        }
                    }
                    if (JoysticksConfigurationReceived != null)
                    {
                        JoysticksConfigurationReceived(this, new StringEventArgs(jSoftware));
                    }
                }
            }
            else if (myApp.settings.JoysticksBoard == 1) // Rennoto board
            {
                if (isHardwareConnectionInitiated())
                {
                    myRennotoJoysticks.askForFirmwareInformation();
                }
            }
        }

        public void setAmplifier(bool activate)
        {
            currentlyAmplified = activate;
            if (myApp.settings.JoysticksBoard == 0) // Synthesy board
            {
                OutputTDC joystickOut = new OutputTDC();
                joystickOut.uc_Dout1 = 0;
                joystickOut.uc_Dout2 = 0;
                if (activate)
                {
                    if (isBuzzing)
                    {
                        // Bit 0 of uc_Dout3 drives the buzzer and bit 1 the amplifier, so 3 means
                        // both are on, 2 amplifier only, 1 buzzer only and 0 neither. setBuzzer
                        // uses the same encoding, and the two methods must stay in step.
                        joystickOut.uc_Dout3 = 3;
                    }
                    else
                    {
                        joystickOut.uc_Dout3 = 2;
                    }
                }
                else
                {
                    if (isBuzzing)
                    {
                        joystickOut.uc_Dout3 = 1;
                    }
                    else
                    {
                        joystickOut.uc_Dout3 = 0;
                    }
                }

                if (myThread != null)
                {
                    myThread.setWriteState(joystickOut);
                }
            }
        }

        #endregion Interactions

        #region Communication device with the Impasse

        /// <summary>
        /// Tries to open the Impasse COM port
        /// </summary>
        public void openPort()
        {
            openPort(false, false);
        }

        /// <summary>
        /// Can be used only with Rennoto joysticks board
        /// Enables or disables micro mode
        /// </summary>
        public void microEnabled(bool enabled)
        {
            if (myApp.settings.JoysticksBoard == 1) // Rennoto board
            {
                myRennotoJoysticks.setMicroEnabled(enabled);
            }
        }

        /// <summary>
        /// Check if the simulation is running
        /// </summary>
        /// <returns></returns>
        public bool isSimulatorRunning()
        {
            return IsSimulatorInitialized;
        }

        private void openPort(bool runTest, bool simulating)
        {

            // A new connection is started only when the port is closed and no open or close is in
            // progress. Otherwise the call does nothing.
            if (areCommunicationsClosed)
            {
                if (!openingConnexions)
                {
                    using (BackgroundWorkerTimerChecked worker = new BackgroundWorkerTimerChecked(5000,
                        joysticksConnect,
                        joysticksConnectEnded,
                        (object o) =>
                        {
                            myLogs.addLogEntry("Unable to start joysticks connect thread", 1);
                        }))
                    {
                        worker.start(new object[] { runTest, simulating });
                    }
                }
            }
            else
            {
                // If the port is already open, established is reported again so that any composite
                // step waiting for answer 18 completes.
                if (JoysticksHardwareCommunicationsEstablished != null)
                {
                    JoysticksHardwareCommunicationsEstablished(this, new EventArgs());
                }
                newAnswerReceived(18, true);
            }
        }

        /// <summary>
        /// This runs on the background worker. Any exception thrown here reaches
        /// joysticksConnectEnded as e.Error, and that turns it into a close query.
        /// </summary>
        private void joysticksConnect(DoWorkEventArgs e)
        {
            openingConnexions = true;

            if (JoysticksConnecting != null)
            {
                JoysticksConnecting(this, new EventArgs());
            }

            object[] parameters = e.Argument as object[];
            bool runTest = (bool)parameters[0];
            bool simulating = (bool)parameters[1];
            // If the calibration file is missing or unreadable, the error is only logged. The
            // connection then continues with whatever calibration and LUT were loaded before,
            // which may be none.
            try
            {
                myJoysticksCalibration = this.getCalibration();
                buildLUT(myJoysticksCalibration);
            }
            catch (System.IO.FileNotFoundException)
            {
                myLogs.addLogEntry("JoysticksService - Calibration file not found", 1);
            }
            catch (System.IO.DirectoryNotFoundException)
            {
                myLogs.addLogEntry("JoysticksService - Calibration file directory not found", 1);
            }
            catch (Exception)
            {
                myLogs.addLogEntry("JoysticksService - Unable to read calibration file", 1);
            }

            if (myApp.settings.JoysticksBoard == 0) // Synthesy board
            {
                if (runTest)
                {
                    ushort initResult;
                    lock (dll)
                    {
                        initResult = STS00721_Test.InitDll();
                    }
                    if (initResult == 0)
                    {
                        // The port is opened 6000 ms after the library initialises. Changing this
                        // delay changes how long a connection attempt takes.
                        Thread.Sleep(6000);
                        int comPort = Convert.ToInt32(myApp.settings.comPort);
                        lock (dll)
                        {
                            if (STS00721_Test.openCOM(comPort) != 0)
                            {
                                throw new Exception("JoysticksService can't open com port " + comPort + " with the Sintesy DLL!");
                            }
                            STS00721_Test.clearCOM();
                        }
                    }
                    else
                    {
                        throw new Exception("Unable to initialize synthesy joysticks DLL!");
                    }
                }
                else
                {
                    ushort initResult;
                    lock (dll)
                    {
                        initResult = STS00721.InitDll();
                    }
                    if (initResult == 0)
                    {
                        Thread.Sleep(6000);
                        lock (dll)
                        {
                            int comPort = Convert.ToInt32(myApp.settings.comPort);
                            if (COMPortChanged != null)
                            {
                                COMPortChanged(this, new IntEventArgs(comPort));
                            }
                            int connectResult = STS00721.openCOM(comPort);
                            if (connectResult != 0)
                            {
                                throw new Exception("JoysticksService can't open com port " + comPort + " with the Sintesy DLL! Return value = " + connectResult);
                            }
                            // Clear Udp Buffer
                            STS00721.clearCOM();
                        }
                    }
                    else
                    {
                        throw new Exception("Unable to initialize synthesy joysticks DLL!");
                    }
                }
                // A new polling object is created on every open. Its events are wired to the same
                // handlers that the Rennoto protocol uses in the constructor.
                myThread = new JoysticksPolling(myLUT, runTest);
                myThread.CommunicationCloseQuery += new JoysticksPolling.CommunicationCloseQueryHandler(joysticksHardwareCommunicationsCloseQuery);
                myThread.CommunicationEstablished += new JoysticksPolling.CommunicationEstablishedHandler(joysticksHardwareCommunicationsEstablished);
                myThread.FireCommandsPosition += new JoysticksPolling.FireCommandsPositionHandler(FireCommandsPosition);
                myThread.ZalmerelThreadEnded += new JoysticksPolling.ZalmerelThreadEndedHandler(threadEnded);
            }
            else if (myApp.settings.JoysticksBoard == 1) // Rennoto board
            {
                try
                {
                    myRennotoJoysticks.open(simulating);
                }
                catch (Exception ex)
                {
                    // A failed Rennoto open is reported directly here, because the exception is
                    // caught and so never reaches joysticksConnectEnded.
                    areCommunicationsClosed = true;
                    openingConnexions = false;
                    myLogs.addLogEntry("Unable to open Rennoto joysticks board serial port - " + PlatinumTools.getEntireExceptionMessage(ex), 1);
                    newAnswerReceived(19, true);
                    if (JoysticksHardwareCommunicationsFailed != null)
                    {
                        JoysticksHardwareCommunicationsFailed(this, new BoolEventArgs(false));
                    }
                }
            }
        }

        public void FireCommandsPosition(Object sender, ObjectEventArgs<CommandsPosition> e)
        {
            // The position is stored before it is forwarded, so lastCommandsStatus always holds
            // the most recent one even when nobody is subscribed.
            lastCommandsStatus = e.myParam;
            if (SetCommandsPositionEvent != null)
            {
                SetCommandsPositionEvent(this, new CommandsPositionEventArgs(e.myParam));
            }
        }

        private void joysticksConnectEnded(RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                myLogs.addLogEntry("JoysticksService openPort - " + PlatinumTools.getEntireExceptionMessage(e.Error), 1);
                // The close query clears the opening state and raises the failure event. For the
                // Synthesy board this happens through threadEnded when no polling thread is
                // running.
                joysticksHardwareCommunicationsCloseQuery(this, new BoolEventArgs(false));
            }
        }

        /// <summary>
        /// Check if Impasse USB COM link is opened
        /// </summary>
        /// <returns>COM link opened</returns>
        public bool isHardwareConnectionInitiated()
        {
            return !areCommunicationsClosed;
        }

        private void rennotoCommunicationsClosed(Object sender, EventArgs e)
        {
            if (myThread != null)
            {
                myThread.isConnected = false;
            }
            // The same closed state is applied as in threadEnded. endedWithErrors comes from the
            // last close query.
            areCommunicationsClosed = true;
            openingConnexions = false;
            if (JoysticksHardwareCommunicationsFailed != null)
            {
                JoysticksHardwareCommunicationsFailed(this, new BoolEventArgs(endedWithErrors));
            }
            newAnswerReceived(19, true);
        }

        /// <summary>
        /// Thread was closed following a close query : closes connexion and 
        /// warns master dispatcher that connexion was closed
        /// Shouldn't be called explicitly, write close query instead
        /// </summary>
        private void threadEnded(Object sender, EventArgs e)
        {
            // The port is closed with the library that matches the polling mode, test or normal.
            // Errors are logged, so the state below is reset in every case.
            lock (dll)
            {
                try
                {
                    if (myThread != null)
                    {
                        if (myThread.isTesting)
                        {
                            STS00721_Test.closeCOM();
                        }
                        else
                        {
                            STS00721.closeCOM();
                        }
                    }
                }
                catch (Exception ex)
                {
                    myLogs.addLogEntry("JoysticksService closeCOM - " + PlatinumTools.getEntireExceptionMessage(ex), 1);
                }
            }
            if (myThread != null)
            {
                myThread.isConnected = false;
            }

            areCommunicationsClosed = true;
            openingConnexions = false;
            if (JoysticksHardwareCommunicationsFailed != null)
            {
                JoysticksHardwareCommunicationsFailed(this, new BoolEventArgs(endedWithErrors));
            }
            newAnswerReceived(19, true);
        }

        /// <summary>
        /// Query for COM port close to the Joysticks polling thread
        /// If the thread is not running, closes immediately the port
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void joysticksHardwareCommunicationsCloseQuery(object sender, BoolEventArgs e)
        {
            // Setting this flag first stops closeCOM and openPort from starting another open while
            // the close is under way. Only threadEnded, rennotoCommunicationsClosed, a completed
            // connection or a failed Rennoto open clear it again.
            openingConnexions = true;

            if (JoysticksConnecting != null)
            {
                JoysticksConnecting(this, new EventArgs());
            }

            endedWithErrors = e.myParam;
            if (myApp.settings.JoysticksBoard == 0) // Synthesy board
            {
                if (myThread == null || !myThread.isRunning)
                {
                    // Thread not started yet : no need to ask it to stop
                    threadEnded(this, new EventArgs());
                }
                else
                {
                    // The Synthesy port is not closed here: the running polling thread raises
                    // ZalmerelThreadEnded when it stops, and threadEnded then closes the port and
                    // reports the close.
                    myThread.tellWhenEnded = true;
                }
            }
            else if (myApp.settings.JoysticksBoard == 1) // Rennoto board
            {
                myRennotoJoysticks.askClose();
            }
        }

        /// <summary>
        /// The polling thread was able to establish a successful, friendly connexion with the joysticks
        /// Then asks the board for its firmware information
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void joysticksHardwareCommunicationsEstablished(object sender, EventArgs e)
        {
            if (myThread != null)
            {
                myThread.isConnected = true;
            }

            // Clearing both flags here ends the opening phase. After this, setJoysticksCalibration
            // is refused until the link closes again.
            areCommunicationsClosed = false;
            openingConnexions = false;
            if (JoysticksHardwareCommunicationsEstablished != null)
            {
                JoysticksHardwareCommunicationsEstablished(this, new EventArgs());
            }
            newAnswerReceived(18, true);
            // The firmware version is requested as soon as the connection is established.
            askForJoysticksBoardInformation();
        }

        #region Buzzing

        /// <summary>
        /// Activates the buzzer or deactivates it
        /// </summary>
        /// <returns></returns>
        public bool switchBuzzer()
        {
            // With the Synthesy board, isBuzzing is already updated by setBuzzer when this line
            // returns. With the Rennoto board it only changes later, on acknowledgment.
            bool newState = !isBuzzing;
            setBuzzer(newState);
            return newState;
        }

        public void setBuzzer(bool buzz)
        {
            if (myApp.settings.JoysticksBoard == 0) // Synthesy board
            {
                lastBuzzQuery = buzz;
                isBuzzing = buzz;
                if (BuzzingQuery != null)
                {
                    BuzzingQuery(this, new BoolEventArgs(buzz));
                }

                OutputTDC joystickOut = new OutputTDC();
                joystickOut.uc_Dout1 = 0;
                joystickOut.uc_Dout2 = 0;
                // This uses the same uc_Dout3 encoding as setAmplifier: bit 0 is the buzzer and
                // bit 1 the amplifier. For example, buzzing with the amplifier off gives 1.
                if (buzz)
                {
                    if (currentlyAmplified)
                    {
                        joystickOut.uc_Dout3 = 3;
                    }
                    else
                    {
                        joystickOut.uc_Dout3 = 1;
                    }
                }
                else
                {
                    if (currentlyAmplified)
                    {
                        joystickOut.uc_Dout3 = 2;
                    }
                    else
                    {
                        joystickOut.uc_Dout3 = 0;
                    }
                }

                if (myThread != null)
                {
                    myThread.setWriteState(joystickOut);
                }
            }

            // For the Rennoto board, isBuzzing is not changed here. It only takes the value of
            // lastBuzzQuery once the board acknowledges setBeep in rennotoAckReceived.
            if (myApp.settings.JoysticksBoard == 1) // Rennoto board
            {
                lastBuzzQuery = buzz;
                myRennotoJoysticks.setBuzzer(buzz, 1000);
            }
        }

        #endregion Buzzing

        public string getThreadsID()
        {
            if (myApp.settings.JoysticksBoard == 1)
            {
                return myRennotoJoysticks.getThreadsID();
            }

            if (myApp.settings.JoysticksBoard == 0 && myThread != null)
            {
                return myThread.getThreadsID();
            }

            // When no board or polling thread is active, an empty string is returned.
            return "";
        }

        #endregion Communication device with the Impasse
    }
}
