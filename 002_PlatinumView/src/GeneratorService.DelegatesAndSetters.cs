/*
 * Declares the event handler signatures of GeneratorService and the methods through which callers
 * change radiography, fluoroscopy, DAP and workstation settings on the generator. Most setters
 * forward straight to one shared serial object and are static. The mA, ms, mAs and focal spot
 * setters are instance methods because they read RadParameters.ExposureTechnic and then send query
 * strings to re-read the values that depend on the change. Multi-step operations, such as
 * restarting communications and loading a workstation, are built as queues of delegates run in
 * order by myProcessManager, and each step registers the acknowledgements it accepts and a
 * timeout. The file also holds the dispose pattern and two value structs that compare field by
 * field.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;

namespace PlatinumView
{
    #region GENERATOR SERVICE
    public partial class GeneratorService : IDisposable
    {
        #region EVENT FUNCTIONS
        #region XRAY EVENT FUNCTIONS
        /// <summary>
        /// Signatures for the events the service raises. Bool, int, string and object payloads
        /// travel in the matching EventArgs wrappers.
        /// </summary>
        public delegate void GraphyScopyEmittedHandler(object sender, BoolEventArgs e);

        public delegate void ScopyEmittedHandler(object sender, BoolEventArgs e);

        public delegate void FluoroWarningExceededHandler(object sender, EventArgs e);

        public delegate void MaxScopyDurationReachedHandler(object sender, EventArgs e);

        public delegate void APRLoadedHandler(object sender, BoolEventArgs e);

        public delegate void AvailableWorkstationsHandler(object sender, ObjectEventArgs<GeneratorWorkstationsConfiguration> e);

        public delegate void XRaysStartedHandler(object sender, EventArgs e);

        public delegate void XRaysEndedHandler(object sender, EventArgs e);

        public delegate void XRaysBlockedHandler(object sender, EventArgs e);

        public delegate void GeneratorBlockedXRaysHandler(object sender, BoolEventArgs e);

        public delegate void GeneratorIsInErrorHandler(object sender, GeneratorErrorArgs e);

        public delegate void GeneratorEnglishErrorHandler(object sender, GeneratorErrorArgs e);

        public delegate void GeneratorUnresettableErrorHandler(object sender, StringEventArgs e);

        public delegate void GeneratorHardwareCommunicationsEstablishedHandler(object sender, EventArgs e);

        public delegate void GeneratorHardwareCommunicationsOpeningHandler(object sender, EventArgs e);

        public delegate void GeneratorHardwareCommunicationsFailedHandler(object sender, BoolEventArgs e);

        public delegate void GeneratorConfigurationReceivedHandler(object sender, ObjectEventArgs<GeneratorConfiguration> e);

        public delegate void GetDetectorOrientationHandler(object sender, EventArgs e);

        public delegate void SetDetectorOrientationHandler(object sender,IntEventArgs e); //arg received:object which contains integer value

        /// <summary>
        /// The payload is a nullable double, so a handler can receive an event that carries no
        /// timer value.
        /// </summary>
        public delegate void FluoroTimerEventHandler(object sender, ObjectEventArgs<System.Nullable<double>> e);

        public delegate void FLA2EnabledHandler(object sender, BoolEventArgs e);

        public delegate void PostMASReceivedHandler(object sender, ObjectEventArgs<double>e);

        public delegate void COMPortChangedHandler(object sender, IntEventArgs e);

        public delegate void LatchingErrorResetHandler(object sender, EventArgs e);

        public delegate void StartupDAPTestProcessingHandler(object sender, BoolEventArgs e);

        public delegate void EventUpdateSystemParametersHandler(object sender, ObjectEventArgs<SystemParameter> e);

        public delegate void EventUpdateGeneratorStatusHandler(object sender, ObjectEventArgs<System.Nullable<byte>> e);

        public delegate void EventUpdateRadiographyParametersHandler(object sender, ObjectEventArgs<RadiographyParameters> e);

        public delegate void EventUpdateFluoroscopyParametersHandler(object sender, ObjectEventArgs<FluoroscopyParameters> e);

        public delegate void EventUpdateDAPParametersHandler(object sender, ObjectEventArgs<DapParameters> e);

        #endregion
        #endregion

        #region INIT OPENING
        /// <summary>
        /// Private delegate shapes: one returns whether an acknowledgement string was handled, the
        /// other returns an int result for a data string.
        /// </summary>
        private delegate bool SendAckDelegate(string Ack);
        private delegate int ProcessDataDelegate(string Data);

        /// <summary>
        /// Static, so these wait handles are shared by every GeneratorService instance. Both start
        /// unsignalled, and as AutoResetEvents each Set releases a single waiting thread.
        /// </summary>
        static AutoResetEvent wakeFluoroRefreshes = new AutoResetEvent(false);
        static AutoResetEvent threadsStarted = new AutoResetEvent(false);
        /// <summary>
        /// The serial object is read once from its Instance property when the type is initialised,
        /// and every static setter below goes through this one object.
        /// </summary>
        static GeneratorSerialClass_CPI_Indico100 _serialPortObject = GeneratorSerialClass_CPI_Indico100.Instance; 
        /// <summary>
        /// Static lock object, shared by all instances of the class.
        /// </summary>
        static object locker = new object();


        #region PRIVATE FUNCTIONS   //are called from single process functions

        /// <summary>
        /// True only when all nine listed fluoroscopy fields have values; if any one of them is
        /// null, the result is false.
        /// </summary>
        private static bool isComplete(FluoroscopyParameters toScan)
        {
             bool retValue = false;

             if (toScan.ABS != null &&
                 toScan.AccumulativeTimer != null &&
                 toScan.DoseLevel != null &&
                 toScan.IntervalTimer != null &&
                 toScan.kVp != null &&
                 toScan.mA != null &&
                 toScan.Magnification != null &&
                 toScan.Mode != null &&
                 toScan.PPS != null)
             {
                retValue = true;
             }
            return retValue; 
        }

        /// <summary>
        /// Forces a reconnection as three queued steps: close the port, initialise the connection
        /// again, then end the process. The completion callback ignores the cancelled flag and does
        /// nothing.
        /// </summary>
        public void restartCommunications()
        {       
            this.myLogs.addLogEntry("Trying to force generator hardware communications restart", 6);
            Queue<PlatinumProcess.Execute> closingCom = new Queue<PlatinumProcess.Execute>();
            closingCom.Enqueue(
                delegate
                {
                    // Clears any answers left over from earlier steps before registering close,
                    // config and timeout acknowledgements as the ones this step accepts.
                    this.myProcessManager.resetPossibleAnswers();
                    this.myProcessManager.addPossibleAnswer((int)AcksEnum.CloseComAck);
                    this.myProcessManager.addPossibleAnswer((int)AcksEnum.ConfigComAck);
                    this.myProcessManager.addPossibleAnswer((int)AcksEnum.GeneratorTimeoutAck);
                    // The timeout is armed before closeCommunications is called, so it is already
                    // running when a reply or a failure arrives.
                    this.myProcessManager.startProcessTimeout(5000);
                    closeCommunications();
                }
            );
            closingCom.Enqueue(
                delegate
                {
                    // The previous step's timer is reset and the answer set is rebuilt before the
                    // reconnect, so the same three acknowledgements with a fresh 5000 timeout
                    // cover InitializeGeneratorServiceConnexion.
                    this.myProcessManager.resetProcessTimer();
                    this.myProcessManager.resetPossibleAnswers();
                    this.myProcessManager.addPossibleAnswer((int)AcksEnum.CloseComAck);
                    this.myProcessManager.addPossibleAnswer((int)AcksEnum.ConfigComAck);
                    this.myProcessManager.addPossibleAnswer((int)AcksEnum.GeneratorTimeoutAck);
                    this.myProcessManager.startProcessTimeout(5000);
                    InitializeGeneratorServiceConnexion();
                }
            );
              closingCom.Enqueue(
                delegate
                {
                    // Last step: stops the timer and marks the composite process as finished.
                    this.myProcessManager.resetProcessTimer();
                    this.myProcessManager.endOfProcess();
                }
            );
            // Hands the whole queue to the process manager, which runs the steps in enqueue order.
            this.myProcessManager.executeCompositeCommands(closingCom, "restartCommunications (Gene)", delegate(bool cancelled) { });
        }

        /// <summary>
        /// True only when all eight listed radiography fields have values.
        /// </summary>
        private static bool isComplete(RadiographyParameters toScan)
        {
            bool retValue = false;

            if (toScan.AECDensity != null &&
                toScan.AECFieldSelection != null &&
                toScan.ExposureTechnic != null &&
                toScan.FocusSelection != null &&
                toScan.kVp != null &&
                toScan.mA != null &&
                toScan.mAs != null &&
                toScan.ms != null)
            {
                retValue = true;
            }
            return retValue;
        }

        /// <summary>
        /// A DAP parameter set counts as complete as soon as DapStatus has a value.
        /// </summary>
        private static bool isComplete(DapParameters toScan)
        {
            bool retValue = false;

            if (toScan.DapStatus != null)
            {
                retValue = true;
            }
            return retValue;
        }

        /// <summary>
        /// Complete only when both GeneratorStatus and Workstation have values.
        /// </summary>
        private static bool isComplete(SystemParameter toScan)
        {
            bool retValue = false;

            if (toScan.GeneratorStatus != null &&
                toScan.Workstation != null)
            {
                retValue = true;
            }
            return retValue;
        }

        /// <summary>
        /// Parses the number that follows a command prefix. The prefix is two characters, or three
        /// when the first two are "FL" or "AR". For example, "XY123" gives "123" and returns 123,
        /// and "FLx45" gives "45" and returns 45.
        /// </summary>
        private int GetDataValue(string DataToProcess)
        {
            int retValue = 0;
            string tmpBuffer = String.Empty;

            // Reads characters 0 and 1 before any length check, so input shorter than two
            // characters throws here, outside the try block.
            tmpBuffer += DataToProcess[0];
            tmpBuffer += DataToProcess[1];

            // The buffer holds exactly two characters, so Contains is in effect an equality test
            // on the prefix.
            if (tmpBuffer.Contains("FL") || tmpBuffer.Contains("AR")) //Fluoro, Graphy commands managed in the same functions
                tmpBuffer = DataToProcess.Substring(3, DataToProcess.Length - 3);
            else
                tmpBuffer = DataToProcess.Substring(2, DataToProcess.Length - 2);

            // Only the conversion is guarded. Non-numeric text is logged and the method returns 0,
            // so a caller cannot tell this case from a real value of 0.
            try
            {
                retValue = Convert.ToInt32(tmpBuffer);
            }
            catch (Exception)
            {
                 this.myLogs.addLogEntry("generatorService received strange data : " + DataToProcess, EventTypes.error);
            }
            return retValue;
        }

        /// <summary>
        /// Returns the single character after the prefix. Unlike GetDataValue, only "FL" takes the
        /// three-character prefix; "AR" is treated as a two-character prefix here.
        /// </summary>
        private static char GetCharValue(string DataToProcess)
        {
            char retValue = (char)0x66;
            string tmpBuffer = String.Empty;

            tmpBuffer += DataToProcess[0];
            tmpBuffer += DataToProcess[1];

            // Convert.ToChar(string) needs exactly one remaining character, otherwise it throws,
            // and nothing in this method catches the exception. The initial value of retValue is
            // overwritten in both branches.
            if (tmpBuffer.Contains("FL"))
            {
                tmpBuffer = DataToProcess.Substring(3, DataToProcess.Length - 3);
                retValue = Convert.ToChar(tmpBuffer);
            }
            else
            {
                tmpBuffer = DataToProcess.Substring(2, DataToProcess.Length - 2);
                retValue = Convert.ToChar(tmpBuffer);
            }
            return retValue;
        }

        #endregion

        #region GETTER/SETTER
        /* GETTER FUNCTIONS */
        public byte? GetkVp()
        {
            // These getters return the cached RadParameters values, which stay null until the
            // generator has reported them.
            return RadParameters.kVp;
        }
        public double? GetmA()
        {
            return RadParameters.mA;
        }
        public double? Getms()
        {
            return RadParameters.ms;
        }
        public double? GetmAs()
        {
            return RadParameters.mAs;
        }

        /* SETTER FUNCTIONS FOR RADIOGRAPHY */
        public static void SetkVp(byte kVp)
        {
            // Static setters like this one only forward the value to the serial object and request
            // no follow-up refresh.
            _serialPortObject.SetRad_kVp(kVp);
        }
        public static void SetkVpPlus(Boolean faster)
        {
            _serialPortObject.SetRad_kVpPlus(faster);
        }
        public static void SetkVpMinus(Boolean faster)
        {
            _serialPortObject.SetRad_kVpMinus(faster);
        }
        public static void SetmA(double mA)
        {
            _serialPortObject.SetRad_mA(mA);
        }
        /// <summary>
        /// After stepping mA, the dependent values for the current exposure technique are
        /// re-queried through maChanged.
        /// </summary>
        public void SetmAPlus(Boolean faster)
        {
            _serialPortObject.SetRad_mAPlus(faster);
            maChanged();
        }
        public void SetmAMinus(Boolean faster)
        {
            _serialPortObject.SetRad_mAMinus(faster);
            maChanged();
        }
        /// <summary>
        /// Chooses which values to re-read after an mA change. AECmA and mAs send "FO?", and mAmS
        /// sends "MX? FO?". When ExposureTechnic is null or matches no branch, nothing is sent.
        /// </summary>
        void maChanged()
        {
            if (RadParameters.ExposureTechnic == (byte)(Indico100Protocol.ExposureTechniques.AECmA)) 
                _serialPortObject.SendCompositeCommand("FO?");
            else if (RadParameters.ExposureTechnic == (byte)(Indico100Protocol.ExposureTechniques.mAmS))
                _serialPortObject.SendCompositeCommand("MX? FO?");
            else if (RadParameters.ExposureTechnic == (byte)(Indico100Protocol.ExposureTechniques.mAs)) 
                _serialPortObject.SendCompositeCommand("FO?");
        }
        public static void Setms(double ms)
        {
            _serialPortObject.SetRad_ms(ms);
        }
        public void SetmsPlus(Boolean faster)
        {
            _serialPortObject.SetRad_msPlus(faster);
            msChanged();
        }
        public void SetmsMinus(Boolean faster)
        {
            _serialPortObject.SetRad_msMinus(faster);
            msChanged();
        }
        /// <summary>
        /// After an ms change, only the mAmS technique sends a re-query ("MX?"); the other
        /// techniques return without sending anything.
        /// </summary>
        void msChanged()
        {
            if (RadParameters.ExposureTechnic == (byte)(Indico100Protocol.ExposureTechniques.AECmA)) 
                return;
            else if (RadParameters.ExposureTechnic == (byte)(Indico100Protocol.ExposureTechniques.mAmS))
                _serialPortObject.SendCompositeCommand("MX?");
            else if (RadParameters.ExposureTechnic == (byte)(Indico100Protocol.ExposureTechniques.mAs)) 
                return;
        }
        public static void SetmAs(double mAs)
        {
            _serialPortObject.SetRad_mAs(mAs);
        }
        public void SetmAsPlus(Boolean faster)
        {
            _serialPortObject.SetRad_mAsPlus(faster);
            masChanged();
        }
        /// <summary>
        /// Clears both refresh flags and stops the init and watchdog timers if they are running.
        /// Nothing in this method turns them back on.
        /// </summary>
        void stopEachTimers()
        {
            hasToRefreshAll = false;
            hasToRefreshFluoro = false;
            if(initTimer.Enabled)
                 initTimer.Stop();
            if(watchdogTimer.Enabled)
                watchdogTimer.Stop();
        }
        /// <summary>
        /// After an mAs change, AECmA and mAmS re-read "FO?", while the mAs technique re-reads "MA?
        /// MS? FO?". Unknown or null techniques send nothing.
        /// </summary>
        void masChanged()
        {
            if (RadParameters.ExposureTechnic == (byte)(Indico100Protocol.ExposureTechniques.AECmA)) 
                _serialPortObject.SendCompositeCommand("FO?");
            else if (RadParameters.ExposureTechnic == (byte)(Indico100Protocol.ExposureTechniques.mAmS))
                _serialPortObject.SendCompositeCommand("FO?");
            else if (RadParameters.ExposureTechnic == (byte)(Indico100Protocol.ExposureTechniques.mAs)) 
                _serialPortObject.SendCompositeCommand("MA? MS? FO?");                                    
        }
        /// <summary>
        /// Same flow as SetmAsPlus: step down, then re-query by technique.
        /// </summary>
        public void SetmAsMinus(Boolean faster)
        {
            _serialPortObject.SetRad_mAsMinus(faster);
            masChanged();
        }

        // exposure setter
        public static void switchToTomographyMode(bool on)
        {
            // Converts the flag with GeneratorTools.ToInt before sending, because the serial call
            // takes a byte.
            byte val = GeneratorTools.ToInt(on);
            _serialPortObject.switchToTomographyMode(val);
        }
        public static void SetExposureTechnic(byte ExposureTechnique)
        {
            _serialPortObject.SetExposureTechnic(ExposureTechnique);
            // Changing the technique is always followed by a query of "MA? MS? MX?", whatever the
            // new technique is.
            _serialPortObject.SendCompositeCommand("MA? MS? MX?");             
        }
        /// <summary>
        /// Sends a caller-built composite command string unchanged.
        /// </summary>
        public static void SendEnqueuedCommand(string composite)
        {
            _serialPortObject.SendCompositeCommand(composite);
        }

        /* SETTER FUNCTION FOR SYSTEM PARAMETERS */
        public void SetWorkstation(byte Workstation)
        {
            // While APRForbidden is true, the workstation change is refused and only logged.
            if (this.APRForbidden == false)
            {
                // Two-step process: send the workstation and, if it differs, a full refresh ended
                // by an echo marker; then the second step checks which acknowledgement arrived.
                Queue<PlatinumProcess.Execute> toExecute = new Queue<PlatinumProcess.Execute>();
                {
                    toExecute.Enqueue(
                        delegate
                        {
                            // The workstation command is sent even when the requested workstation
                            // is already the current one; the check below decides only whether the
                            // refresh sequence follows.
                            _serialPortObject.SetWorkstation(Workstation);
                            // A null current workstation counts as different, so the first load
                            // after start-up always triggers the refresh.
                            if ((SystemParameters.Workstation == null) || (SystemParameters.Workstation != Workstation))
                            {
                                myProcessManager.resetPossibleAnswers();
                                myProcessManager.addPossibleAnswer((int)AcksEnum.EchoAck);
                                myProcessManager.addPossibleAnswer((int)AcksEnum.GeneratorTimeoutAck);
                                // The timeout comes from aprTimeout. Convert.ToUInt32 throws if
                                // that value is negative or out of range.
                                myProcessManager.startProcessTimeout(Convert.ToUInt32(aprTimeout));
                                // The echo marker is appended after the refresh queries, so
                                // receipt of EchoAck implies the generator has worked through the
                                // queries sent before it.
                                String commands = getRefreshCommand("ST RR RF RS FLO?", true);
                                commands += " " + Indico100Protocol.echo + Indico100Protocol.echoWSEndChar;

                                hasToRefreshAll = false; /* speed optimisation, we don't need 2 flo command waiting to get processed */
                                hasToRefreshFluoro = false;

                                // Raising this event with false, together with myState = 6, marks
                                // communications as busy while the workstation loads. The
                                // completion callback undoes both by raising
                                // GeneratorHardwareCommunicationsEstablished and resetting myState
                                // to 0.
                                if (this.GeneratorHardwareCommunicationsFailed != null)
                                    this.GeneratorHardwareCommunicationsFailed(this, new BoolEventArgs(false));
                                this.myState = 6;
                                // If the send fails, next() moves straight to the second step
                                // instead of waiting for an acknowledgement or the timeout.
                                if (!_serialPortObject.SendCompositeCommand(commands))
                                    myProcessManager.next();
                            }
                            else
                                myProcessManager.endOfProcess();
                        }
                    );
                    toExecute.Enqueue(
                        delegate
                        {
                            // Ends the process first, then inspects which acknowledgement was
                            // recorded.
                            myProcessManager.resetProcessTimer();
                            myProcessManager.endOfProcess();
                            // An echo means the load succeeded and nothing is logged; only a
                            // generator timeout is reported as an error.
                            if (myProcessManager.getAnswer((int)AcksEnum.EchoAck))
                                return;
                            if (myProcessManager.getAnswer((int)AcksEnum.GeneratorTimeoutAck))
                                myLogs.addLogEntry("Generator timeout occured while loading a workstation!", EventTypes.error);
                        }
                    );
                    // The callback ignores the cancelled flag, so it always raises GeneratorHardwareCommunicationsEstablished, sets
                    // hasToRefreshAll back to true and returns myState to 0. It does not restore
                    // hasToRefreshFluoro.
                    this.myProcessManager.executeCompositeCommands(toExecute, "SetWorkstation (Gene)", delegate(bool cancelled)
                    {

                        if (this.GeneratorHardwareCommunicationsEstablished != null)
                        {
                            this.GeneratorHardwareCommunicationsEstablished(this, System.EventArgs.Empty);
                        }
                        hasToRefreshAll = true;
                        this.myState = 0;
                    }
                    );
                }
                
            }
            else
                this.myLogs.addLogEntry("The generator workstation was not loaded, because the preparation and/or scopy output was not released!", EventTypes.information); 
        }

        public static void SetAECFields(AECFields Fields)
        {
            _serialPortObject.SetAECFields(Fields);
        }
        public static void SetAECFilmScreen(byte b)
        {
            _serialPortObject.SetAECFimScreen(b);
        }
        public static void SetAECDensity(sbyte Density)
        {
            _serialPortObject.SetAECDensity(Density);
        }
        public void SetFocalSpot(byte focalSpot)
        {
            _serialPortObject.SetFocalSpot(focalSpot);
            // A focal spot change re-reads "MA?" under AECmA and "MA? MX?" under mAmS or mAs; any
            // other technique sends no query.
            if (RadParameters.ExposureTechnic == (byte)(Indico100Protocol.ExposureTechniques.AECmA)) 
                _serialPortObject.SendCompositeCommand("MA?");
            else if (RadParameters.ExposureTechnic == (byte)(Indico100Protocol.ExposureTechniques.mAmS))
                _serialPortObject.SendCompositeCommand("MA? MX?");
            else if (RadParameters.ExposureTechnic == (byte)(Indico100Protocol.ExposureTechniques.mAs)) 
                _serialPortObject.SendCompositeCommand("MA? MX?");   

        }
        public static void SetAECLock(bool locked)
        {
            _serialPortObject.SetAECLock(locked);
        }
        #endregion

        #region FLUORO
        /// <summary>
        /// The fluoroscopy setters are static pass-throughs to the serial object, mirroring the
        /// radiography ones. Only SetFluoroMode and SetFluoroABSCurve add a follow-up query.
        /// </summary>
        public static void SetFluorokVp(byte kVp)
        {
            _serialPortObject.SetFluoro_kVp(kVp);
        }
        public static void SetFluorokVpPlus(Boolean faster)
        {
            _serialPortObject.SetFluoro_kVpPlus(faster);
        }
        public static void SetFluorokVpMinus(Boolean faster)
        {
            _serialPortObject.SetFluoro_kVpMinus(faster);
        }
        public static void SetFluoromA(double mA)
        {
            _serialPortObject.SetFluoro_mA(mA);
        }
        public static void SetFluoromAPlus(Boolean faster)
        {
            _serialPortObject.SetFluoro_mAPlus(faster);
        }
        public static void SetFluoromAMinus(Boolean faster)
        {
            _serialPortObject.SetFluoro_mAMinus(faster);
        }
        public static void SetFluoroPPSPlus()
        {
            _serialPortObject.SetFluoro_PPSPlus();
        }
        public static void SetFluoroPPSMinus()
        {
            _serialPortObject.SetFluoro_PPSMinus();
        }
        public static void SetFluoroABS(byte ABS)
        {
            _serialPortObject.SetFluoro_ABS(ABS);
        }
        public static void SetFluoroMode(byte Mode)
        {
            _serialPortObject.SetFluoro_Mode(Mode);
            // Reads the mode back with "FLM?" right after setting it.
            _serialPortObject.SendCompositeCommand("FLM?");
        }
        public static void SetFluoroMag(char Mag)
        {
            _serialPortObject.SetFluoro_Mag(Mag);
        }
        public static void setNominalMAG()
        {
            _serialPortObject.setNominalMAG();
        }
        public static void SetFluoroTimeReset()
        {
            // The reset modes come from getFluoroTimeResetModes. The accumulative timer reset is
            // sent first, then the interval timer reset.
            FluoroTimeResetModes resetMode = getFluoroTimeResetModes();
            _serialPortObject.SetFluoroTimeReset(resetMode.accumulativeTimer);
            _serialPortObject.SetFluoroTimeReset(resetMode.intervalTimer);
        }
        /// <summary>
        /// Handler with event signature that polls DAP with "DA" while DAP is enabled. When
        /// postMasQuery is set and the technique is AECmA, it also queries "AP?".
        /// </summary>
        void DAPQuery(object sender, EventArgs e)
        {
            if (dapEnabled)
                _serialPortObject.SendCompositeCommand("DA");
            if (postMasQuery)
            {
                if (this.RadParameters.ExposureTechnic == (byte)Indico100Protocol.ExposureTechniques.AECmA)
                {
                    _serialPortObject.SendCompositeCommand("AP?");
                }
            }
        }
        /// <summary>
        /// Does nothing when DAP is disabled.
        /// </summary>
        public void SetDAPReset()
        {
            if (dapEnabled)
            {
                _serialPortObject.SetDAPReset();
            }
        }
        public bool isDAPEnabled()
        {
            return dapEnabled;
        }
        /// <summary>
        /// Only when DAP is enabled: flags the test as running, stops the periodic timers and
        /// refresh flags so that no polling overlaps the test, and announces communications as
        /// unavailable before starting it.
        /// </summary>
        public void StartDAPTest()
        {
            if (dapEnabled)
            {
                runningDAPTest = true;
                this.stopEachTimers();
                if (this.GeneratorHardwareCommunicationsFailed != null)
                    this.GeneratorHardwareCommunicationsFailed(this, new BoolEventArgs(false));
                _serialPortObject.StartDAPTest();
            }
        }
        public static void SetFluoroABSCurve(byte curve)
        {
            _serialPortObject.SetFluoroABSCurve(curve);
            // Reads the ABS curve back with "FLA?" after setting it.
            _serialPortObject.SendCompositeCommand("FLA?");
        }
        public static void SetFluoroDoseLevel(byte dose)
        {
            _serialPortObject.SetFluoroDoseLevel(dose);
        }
        public static void getGeneratorConfiguration()
        {
            _serialPortObject.getGeneratorInformation();
        }
        public static void SetFluoroToRadTransferCurve(byte curve)
        {
            _serialPortObject.SetFluoroToRadTransferCurve(curve);
        }
        #endregion
        #endregion

        #region Dispose
        /// <summary>
        /// Managed timers, workers and helpers are disposed only when disposing is true; the
        /// finaliser path (false) releases nothing here. Null checks let this run on a partly built
        /// instance.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // A single try block covers every member, so an exception from one Dispose call skips
            // the members after it and is only logged.
            try
            {
                if (disposing)
                {
                    if (this.initTimer != null)
                        this.initTimer.Dispose();
                    if (this.tempTimer != null)
                        this.tempTimer.Dispose();
                    if (this.watchdogTimer != null)
                        this.watchdogTimer.Dispose();
                    if (this.scopyTimer != null)
                        this.scopyTimer.Dispose();
                    if (this.myDAPQueryTimer != null)
                        this.myDAPQueryTimer.Dispose();
                    if (this.myPingWaiter != null)
                        this.myPingWaiter.Dispose();
                    if (this.myProcessManager != null)
                        this.myProcessManager.Dispose();
                    if (this.myRefreshWorker != null)
                        this.myRefreshWorker.Dispose();
                    if (this.forEachSelectableWS != null)
                        this.forEachSelectableWS.Dispose();
                    if (this.forEachSelectableFluoroMode != null)
                        this.forEachSelectableFluoroMode.Dispose();
                }
            }
            catch (Exception exception)
            {
                // Logs through the static Logs.Instance rather than myLogs, so logging here does
                // not depend on instance state.
                Logs.Instance.addLogEntry("Unable to dispose (GeneratorService) - " + PlatinumTools.getEntireExceptionMessage(exception), EventTypes.error);
            }
        }

        public void Dispose()
        {
            // Standard pattern: dispose managed members, then suppress the finaliser, since it
            // would have nothing left to do.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~GeneratorService()
        {
            Dispose(false);
        }
        #endregion
    }

    /// <summary>
    /// Value type describing a workstation's capabilities as plain flags and option bytes, compared
    /// field by field.
    /// </summary>
    public struct WorkstationParameters
    {
        public bool BuckyStatus;
        public bool TomoStatus;
        public bool FluoroStatus;
        public bool SerialExposureStatus;
        public bool AECStatus;
        public byte AECFieldsStatus;
        public byte AECFilmscreensStatus;
        public byte InterfaceOptions;
        public byte FunctionalOptions;

        /// <summary>
        /// Additive operators bind tighter than ^, so the expression evaluates as (xor of the four
        /// bytes + Bucky + Tomo) ^ (2 + Fluoro) ^ (4 + Serial) ^ 8. All false and zero gives 0 ^ 2
        /// ^ 4 ^ 8 = 14; Bucky alone gives 1 ^ 2 ^ 4 ^ 8 = 15. AECStatus takes part in equality but
        /// not in the hash.
        /// </summary>
        public override int GetHashCode()
        {
            return (AECFieldsStatus ^ AECFilmscreensStatus ^ InterfaceOptions ^ FunctionalOptions) +
                     Convert.ToInt32(BuckyStatus) +
                     Convert.ToInt32(TomoStatus) ^ 2 +
                     Convert.ToInt32(FluoroStatus) ^ 4 +
                     Convert.ToInt32(SerialExposureStatus) ^ 8;
        }

        public override bool Equals(object obj)
        {
            // Null and other types return false; a boxed WorkstationParameters is unboxed and
            // compared with the typed overload.
            if (!(obj is WorkstationParameters))
                return false;
            else
                return Equals((WorkstationParameters)obj);
        }

        /// <summary>
        /// Equal only when all nine fields match.
        /// </summary>
        public bool Equals(WorkstationParameters other)
        {
            return (BuckyStatus == other.BuckyStatus &&
                    TomoStatus == other.TomoStatus &&
                    FluoroStatus == other.FluoroStatus &&
                    SerialExposureStatus == other.SerialExposureStatus &&
                    AECStatus == other.AECStatus &&
                    AECFieldsStatus == other.AECFieldsStatus &&
                    AECFilmscreensStatus == other.AECFilmscreensStatus &&
                    InterfaceOptions == other.InterfaceOptions &&
                    FunctionalOptions == other.FunctionalOptions);
        }

        /// <summary>
        /// Both operators delegate to Equals, so they stay consistent with it.
        /// </summary>
        public static bool operator ==(WorkstationParameters w1, WorkstationParameters w2)
        {
            return w1.Equals(w2);
        }

        public static bool operator !=(WorkstationParameters w1, WorkstationParameters w2)
        {
            return !w1.Equals(w2);
        }
    }

    /// <summary>
    /// Value type holding the current and previous error code with their descriptions.
    /// </summary>
    public struct ErrorParameters
    {
        public byte ErrorCode;
        public String ErrorDescription;
        public byte LastErrorCode;
        public String LastErrorDescription;

        public override int GetHashCode()
        {
            // Evaluates as ((ErrorCode ^ LastErrorCode) + hash1 + hash2) ^ 2, with a null
            // description contributing 0. For example, codes 3 and 1 with both descriptions null
            // give (2 + 0 + 0) ^ 2 = 0.
            return (ErrorCode ^ LastErrorCode) + (ErrorDescription != null ? ErrorDescription.GetHashCode() : 0) + (LastErrorDescription != null ? LastErrorDescription.GetHashCode() : 0) ^ 2;
        }

        public override bool Equals(object obj)
        {
            if (!(obj is ErrorParameters))
                return false;
            else
                return Equals((ErrorParameters)obj);
        }

        public bool Equals(ErrorParameters other)
        {
            // The static String.Equals treats two null descriptions as equal and a null and a
            // non-null description as different. The comparison is ordinal and case-sensitive.
            return (ErrorCode == other.ErrorCode &&
                    String.Equals(ErrorDescription, other.ErrorDescription) &&
                    LastErrorCode == other.LastErrorCode &&
                    String.Equals(LastErrorDescription, other.LastErrorDescription));
        }

        /// <summary>
        /// Both operators delegate to Equals, so == and != agree with it.
        /// </summary>
        public static bool operator ==(ErrorParameters e1, ErrorParameters e2)
        {
            return e1.Equals(e2);
        }

        public static bool operator !=(ErrorParameters e1, ErrorParameters e2)
        {
            return !e1.Equals(e2);
        }
    }
    #endregion
}
