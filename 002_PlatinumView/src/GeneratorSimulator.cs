/*
 * Stands in for an X-ray generator on a serial link. The caller hands a framed text line to Write.
 * Write drops the two trailer bytes, raises NewPacketReceivedEvent and, unless muted, passes the
 * text to processMessage. processMessage answers each space-separated code from stored settings or
 * by stepping one of the value lists, and every answer is queued by send as bytes that the caller
 * drains through ReadByte while BytesToRead is positive. Button simulations and one-shot timers
 * walk the radiography sequence myRadioXR and the fluoro sequence myFluoroXR, and most steps pass
 * through updateGeneratorStatus before send so that ST replies follow them. Timer callbacks and
 * caller methods both reach this state, so the XR sequence is guarded by locking myRadioXR and the
 * byte queue by processLock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;

namespace PlatinumView
{
    /// <summary>
    /// Singleton reached through Instance; the private constructor only fills the value lists, and
    /// every other setting comes from its field initialiser.
    /// </summary>
    public class GeneratorSimulator
    {

        /// <summary>
        /// Current WPF application cast to App; its settings.GeneratorType decides which
        /// termination, error and revision codes are sent.
        /// </summary>
        private App myApp = (App)System.Windows.Application.Current;
        /// <summary>
        /// Event handler for the GeneratorSimulatorEvent
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public delegate void NewPacketReceivedEventHandler(object sender, ObjectEventArgs<string> e);

        /// <summary>
        /// Raised by Write with the decoded text of each incoming line, before any reply is built,
        /// and still raised while doNotAnswer is on.
        /// </summary>
        public event NewPacketReceivedEventHandler NewPacketReceivedEvent;

        /// <summary>
        /// Queue of bytes to treat as the generator response
        /// </summary>
        private Queue<int> bytesToSend = new Queue<int>();

        /// <summary>
        /// Number of queued reply bytes not yet read; send raises it and ReadByte lowers it, both
        /// under processLock, so it follows the length of bytesToSend.
        /// </summary>
        public int BytesToRead;

        /// <summary>
        /// Zero reference for the double check locking pattern
        /// </summary>
        static private object locker = new object();

        /// <summary>
        /// Lock for the proceesing of the command.
        /// </summary>
        static private object processLock = new object();

        /// <summary>
        /// Instance for the singleton pattern
        /// </summary>
        private static GeneratorSimulator instance = null;

        /// <summary>
        /// DO NOT USE ONLY USE Instance. Create or get the unique instance of the generator.
        /// </summary>
        private GeneratorSimulator()
        {
            // Lists are filled in the order they are stepped through: changeValue's + and - move
            // along this order, and any other value is picked by its exact text through
            // selectElement.
            myRadioKV.AddLast("002");
            myRadioKV.AddLast("005");
            myRadioKV.AddLast("010");
            myRadioKV.AddLast("020");
            myRadioKV.AddLast("040");
            myRadioKV.AddLast("115");

            myRadioMA.AddLast("00002");
            myRadioMA.AddLast("00005");
            myRadioMA.AddLast("00010");
            myRadioMA.AddLast("00020");
            myRadioMA.AddLast("00040");
            myRadioMA.AddLast("00800");

            myRadioMAS.AddLast("00002");
            myRadioMAS.AddLast("00005");
            myRadioMAS.AddLast("00010");
            myRadioMAS.AddLast("00020");
            myRadioMAS.AddLast("00040");

            myRadioMS.AddLast("00010");
            myRadioMS.AddLast("00012");
            myRadioMS.AddLast("00016");
            myRadioMS.AddLast("00020");
            myRadioMS.AddLast("00025");
            myRadioMS.AddLast("00032");
            myRadioMS.AddLast("00040");
            myRadioMS.AddLast("00050");
            myRadioMS.AddLast("00063");
            myRadioMS.AddLast("00080");
            myRadioMS.AddLast("00100");
            myRadioMS.AddLast("00125");
            myRadioMS.AddLast("00160");
            myRadioMS.AddLast("00200");
            myRadioMS.AddLast("00250");
            myRadioMS.AddLast("00320");
            myRadioMS.AddLast("00400");
            myRadioMS.AddLast("00500");
            myRadioMS.AddLast("00630");
            myRadioMS.AddLast("00800");
            myRadioMS.AddLast("01000");
            myRadioMS.AddLast("01250");
            myRadioMS.AddLast("02000");
            myRadioMS.AddLast("02500");
            myRadioMS.AddLast("03200");
            myRadioMS.AddLast("04000");
            myRadioMS.AddLast("05000");
            myRadioMS.AddLast("06300");
            myRadioMS.AddLast("08000");
            myRadioMS.AddLast("10000");
            myRadioMS.AddLast("12500");
            myRadioMS.AddLast("16000");
            myRadioMS.AddLast("20000");
            myRadioMS.AddLast("25000");
            myRadioMS.AddLast("32000");
            myRadioMS.AddLast("40000");
            myRadioMS.AddLast("50000");
            myRadioMS.AddLast("63000");

            // Density entries are signed, and zero carries a leading space so that every entry is
            // two characters wide.
            myRadioAECDensity.AddLast("-8");
            myRadioAECDensity.AddLast("-7");
            myRadioAECDensity.AddLast("-6");
            myRadioAECDensity.AddLast("-5");
            myRadioAECDensity.AddLast("-4");
            myRadioAECDensity.AddLast("-3");
            myRadioAECDensity.AddLast("-2");
            myRadioAECDensity.AddLast("-1");
            myRadioAECDensity.AddLast(" 0");
            myRadioAECDensity.AddLast("+1");
            myRadioAECDensity.AddLast("+2");
            myRadioAECDensity.AddLast("+3");
            myRadioAECDensity.AddLast("+4");
            myRadioAECDensity.AddLast("+5");
            myRadioAECDensity.AddLast("+6");
            myRadioAECDensity.AddLast("+7");
            myRadioAECDensity.AddLast("+8");

            myFluoroMA.AddLast("002");
            myFluoroMA.AddLast("004");
            myFluoroMA.AddLast("010");
            myFluoroMA.AddLast("020");
            myFluoroMA.AddLast("040");

            myFluoroKV.AddLast("002");
            myFluoroKV.AddLast("004");
            myFluoroKV.AddLast("010");
            myFluoroKV.AddLast("020");
            myFluoroKV.AddLast("040");
            myFluoroKV.AddLast("070");

            myFluoroPPS.AddLast("002");
            myFluoroPPS.AddLast("004");
            myFluoroPPS.AddLast("010");
            myFluoroPPS.AddLast("020");
            myFluoroPPS.AddLast("037");
            myFluoroPPS.AddLast("040");

            // Radiography sequence, in order PR0, PR1, PR2, XR1, XR0: simulatePreparation, the PR1
            // timer, checkExposureExecution and the XR1 timer step forward through it, and
            // resetExposureSequence jumps back.
            myRadioXR.AddLast("PR0");
            myRadioXR.AddLast("PR1");
            myRadioXR.AddLast("PR2");
            myRadioXR.AddLast("XR1");
            myRadioXR.AddLast("XR0");

            // Fluoro sequence: a scopy press and a received FLP1 each step forward, a received
            // FLX0 returns to the first entry, and a scopy release jumps to FLX0.
            myFluoroXR.AddLast("FLP0");
            myFluoroXR.AddLast("FLP1");
            myFluoroXR.AddLast("FLX1");
            myFluoroXR.AddLast("FLX0");
        }

        /// <summary>
        /// Get a unique instance of the generator.
        /// </summary>
        public static GeneratorSimulator Instance
        {
            get
            {
                // Double-checked locking: the outer test skips the lock once the instance exists,
                // and the inner test keeps two threads that both saw null from each building one.
                if (instance == null)
                {
                    lock (locker)
                    {
                        if (instance == null)
                            instance = new GeneratorSimulator();
                    }
                }
                return instance;
            }
        }

        // the status on 3 caracters
        private String myGeneratorStatus = "002";

        /// <summary>
        /// This is the normal active mode
        /// </summary>
        public bool allowedToFireManuallyTerminatedExposure = true;
        /// <summary>
        /// Only when true do the scopy, graphy, preparation and latched-error simulations send
        /// anything, and only then is the EL substitution for EC sent.
        /// </summary>
        private bool isMaster = true;
        private bool fluoroDisabled = false;
        /// <summary>
        /// Sent verbatim after DS and DT respectively; setDAPStatus and setDAPTestResult overwrite
        /// them.
        /// </summary>
        private String myDAPStatus = "1";
        private String myDAPTestResult = "" + 1;
        /// <summary>
        /// When false, a received EC code gets no reply unless hasToSendELInsteadOfEC is set, which
        /// takes precedence anyway.
        /// </summary>
        private bool hasToSendEC = true;
        /// <summary>
        /// One-shot: the next KV preset reports the entry after the requested one, then the flag
        /// clears itself.
        /// </summary>
        private bool nextPresetResultFailure = false;
        /// <summary>
        /// Pending kV for the next RR refresh; when non-null, that reply carries this value and a
        /// wrong checksum, and the field goes back to null.
        /// </summary>
        private int? badChecksumKV = null;
        
        /// <summary>
        /// The timer used to simulate the timeout
        /// </summary>
        private PlatinumTimer myOperationTimer = new PlatinumTimer();

        /// <summary>
        /// Some circular link lists for the XR
        /// </summary>
        private PlatinumLinkedList<String> myRadioKV = new PlatinumLinkedList<string>();
        private PlatinumLinkedList<String> myRadioMA = new PlatinumLinkedList<string>();
        private PlatinumLinkedList<String> myRadioMS = new PlatinumLinkedList<String>();
        private PlatinumLinkedList<String> myRadioMAS = new PlatinumLinkedList<String>();
        /// <summary>
        /// Plain-string settings: changeValue stores whatever text follows the code and leaves them
        /// unchanged only for "?", so no range check applies.
        /// </summary>
        private String myRadioExposureTechnique = "2";
        private String myRadioAECFilmScreens = "010";
        private String myRadioAECFields = "010";
        private PlatinumLinkedList<String> myRadioAECDensity = new PlatinumLinkedList<string>();

        /// <summary>
        /// Some circular link lists for the XF2
        /// </summary>
        private PlatinumLinkedList<String> myFluoroKV = new PlatinumLinkedList<string>();
        private PlatinumLinkedList<String> myFluoroMA = new PlatinumLinkedList<string>();
        private PlatinumLinkedList<String> myFluoroPPS = new PlatinumLinkedList<string>();
        private String myFluoroIntervalTimer = "000";
        private String myFluoroAccumulativeTimer = "000";
        private String myFluoroMode = "1"; //1 = NORMAL
        private String myFluoroABS = "2"; //ABS on
        private String myFluoroMAG = "0"; //No magnification
        private String myFluoroDoseLevel = "0"; //No Dose Reduction Mode
        private String myFluoroABSCurve = "1"; //Bestimage
        private String myFluoroTransfertCurve = "0";//Default

        /// <summary>
        /// System settings reported by RS; workstation and focal spot change through WS, FO or
        /// simulateWorkstationChange.
        /// </summary>
        private String mySystemTube = "1";
        private String mySystemWorkstation = "1";
        private String mySystemFocalSpot = "1";
        private String mySystemHousingHeat = "000";

        /// <summary>
        /// Flag for Internal Status blocking
        /// </summary>
        private bool isInternalStatusBlocked = false;

        /// <summary>
        /// A flag to tell if the generator has to answer
        /// </summary>
        private bool dontAnswer = false;

        /// <summary>
        /// A flag to ignore generator presets.
        /// </summary>
        public bool ignorePresets = false;

        /// <summary>
        /// A circular link list for the XR commands
        /// </summary>
        private PlatinumLinkedList<String> myRadioXR = new PlatinumLinkedList<string>();
        private PlatinumLinkedList<String> myFluoroXR = new PlatinumLinkedList<string>();

        /// <summary>
        /// Just simulate the dap
        /// </summary>
        private int myDAPRate = 0;
        /// <summary>
        /// Reported by DA as seven digits; set by setAccumulatedDAP and zeroed by resetDAP or by a
        /// DZ that arrives while internal status is not blocked.
        /// </summary>
        private int myDAPAccumulated = 0;
        /// <summary>
        /// When true, a received EC code is answered with an error line, on the master port only,
        /// instead of its echo.
        /// </summary>
        private bool hasToSendELInsteadOfEC = false;

        /// <summary>
        /// One-shot flag read and cleared by the next send, whatever that send carries.
        /// </summary>
        private bool hasToSendWrongChecksum = false;

        /// <summary>
        /// Raised by 10 on each XR1 while below 100, so it tops out at 100; getAnodeHeat sends it
        /// three digits wide.
        /// </summary>
        private ushort mySystemAnodeHeat = 000;
        private String myI100SoftwareRevision = "0666";
        private String myIQSoftwareRevision = "066666";
        private String myGeneratorConfiguration = "061";
        private String myKWMax = "065";

        /// <summary>
        /// isRadPressed lets checkExposureExecution go from PR2 to XR1, isPrepPressed sends an
        /// exposure end back to PR2 and makes SA draw an error, and areXREmitted marks an exposure
        /// in progress for manual termination.
        /// </summary>
        private bool isRadPressed = false;
        private bool isPrepPressed = false;
        private bool areXREmitted = false;

        /// <summary>
        /// Sets the value reported by DA.
        /// </summary>
        public void setAccumulatedDAP(uint dose)
        {
            // Convert.ToInt32 throws OverflowException for values above int.MaxValue.
            myDAPAccumulated = Convert.ToInt32(dose);
        }

        public void setDAPRate(uint dose)
        {
            // Stored as ten times the given value and printed seven digits wide, e.g. 5 becomes 50
            // and is sent as DR0000050.
            myDAPRate = Convert.ToInt32(dose)*10;
        }

        /// <summary>
        /// Simulate the scopy button
        /// </summary>
        /// <param name="start">True to simulate press, otherwise simulate release</param>
        public void simulateScopy(bool start)
        {
            // Press advances one step, e.g. FLP0 to FLP1, and sends it without updating the
            // generator status. Release jumps to FLX0, which updateGeneratorStatus maps to 002.
            if (this.isMaster)
            {
                if (start)
                {
                    myFluoroXR.moveNext();
                    send(myFluoroXR.getCurrent());
                }
                else
                {
                    myFluoroXR.selectElement("FLX0");
                    String toSend = myFluoroXR.getCurrent();
                    updateGeneratorStatus(toSend);
                    send(toSend);
                }
            }
        }

        /// <summary>
        /// Simulate the graphy button
        /// </summary>
        /// <param name="start">True to simulate press, otherwise simulate release</param>
        public void simulateGraphy(bool start)
        {
            if (this.isMaster)
            {
                // Recorded before the check so that checkExposureExecution, and any later timer
                // step, sees the button as held.
                this.isRadPressed = start;

                if (start)
                {
                    // Fires at once only if the sequence already sits at PR2; otherwise the PR1
                    // timer reaches PR2 later and checks the button again.
                    checkExposureExecution();
                }
                else
                {
                    // fire manual termination
                    if(areXREmitted && MoverMock.Instance.myTablePositions.moverStatus != 5 && allowedToFireManuallyTerminatedExposure)
                    {
                        // Manual termination needs an exposure in progress and moverStatus other
                        // than 5; fireManuallyTerminatedExposure tests
                        // allowedToFireManuallyTerminatedExposure once more.
                        fireManuallyTerminatedExposure();
                    }
                }
            }
        }

        /// <summary>
        /// Just return in the preparation status
        /// </summary>
        public void resetExposureSequence()
        {
            // exp button released, stop timer
            if (myOperationTimer.Enabled && allowedToFireManuallyTerminatedExposure)
            {
                // Stopping the pending timer keeps a scheduled sendRadioNextXRCommand from
                // stepping the sequence after this reset.
                myOperationTimer.Stop();
            }

            // The whole reset runs under the XR lock, so a timer step cannot slip in between
            // choosing the entry and sending it.
            lock (this.myRadioXR)
            {
                if (allowedToFireManuallyTerminatedExposure)
                {
                    // While exposing (status 004) the reset lands on XR0, otherwise on the first
                    // entry PR0; either way updateGeneratorStatus turns it into 002.
                    if (this.myGeneratorStatus.Equals("004"))
                    {
                        myRadioXR.selectElement("XR0");
                    }
                    else
                    {
                        myRadioXR.moveFirst();
                    }
                }

                // Pressed flags clear even when allowedToFireManuallyTerminatedExposure is false,
                // although the sequence and status then stay where they were.
                this.isRadPressed = false;
                this.isPrepPressed = false;

                // fire manual termination
                if (areXREmitted && MoverMock.Instance.myTablePositions.moverStatus != 5)
                {
                    // With allowedToFireManuallyTerminatedExposure false, the inner test means
                    // nothing is sent here.
                    fireManuallyTerminatedExposure();
                }

                if (allowedToFireManuallyTerminatedExposure)
                {
                    // Reports the new entry, XR0 or PR0, so the caller sees the sequence reset.
                    String toSend = myRadioXR.getCurrent();
                    updateGeneratorStatus(toSend);
                    send(toSend);
                }
            }
        }

        /// <summary>
        /// send manual termination for the generator
        /// </summary>
        private void fireManuallyTerminatedExposure()
        {
            if (allowedToFireManuallyTerminatedExposure)
            {
                // Each generator type has its own termination code; any other type sends nothing.
                if (myApp.settings.GeneratorType == PlatinumIDs.GeneratorTypes.CMPExtended_IQ)
                    send("EL901");
                else if (myApp.settings.GeneratorType == PlatinumIDs.GeneratorTypes.Indico100)
                    send("EL013");
            }
        }

        /// <summary>
        /// Just send the fake preparation status
        /// </summary>
        public void simulatePreparation()
        {
            if (this.isMaster)
            {
                // Stays set until resetExposureSequence, so an exposure end meanwhile returns the
                // sequence to PR2.
                this.isPrepPressed = true;
                lock (this.myRadioXR)
                {
                    // From PR0 this gives PR1 and status 003; a PR1 line received later through
                    // Write starts the one-second timer to PR2.
                    myRadioXR.moveNext();
                    String toSend = myRadioXR.getCurrent();
                    updateGeneratorStatus(toSend);
                    send(toSend);
                }
            }
        }

        /// <summary>
        /// Just simulate a emergency button latched
        /// </summary>
        public void simulateLatchedError()
        {
            if (this.isMaster)
            {
                send("EL044");
            }
        }

        /// <summary>
        /// Switch the EC state machine (Present absent)
        /// </summary>
        /// <param name="sendEC">If true use EC</param>
        public void setMissingEC(bool sendEC)
        {
            this.hasToSendEC = sendEC;
        }

        public void nextRefreshBadChecksum(int kv)
        {
            this.badChecksumKV = kv;
        }

        /// <summary>
        /// Set the result of the DAP TEST
        /// </summary>
        /// <param name="value"></param>
        public void setDAPTestResult(int value)
        {
            // Stored as text, so 0 is sent as DT0 and 12 as DT12.
            this.myDAPTestResult = "" + value;
        }

        /// <summary>
        /// Set the status of the DAP
        /// </summary>
        /// <param name="enabled">If true enable otherwise not</param>
        public void setDAPStatus(bool enabled)
        {
            this.myDAPStatus = "0";
            if (enabled)
            {
                this.myDAPStatus = "1";
            }
        }

        /// <summary>
        /// Configure the generator according to the fact Plateform is master or not.
        /// </summary>
        /// <param name="master">Set to true if the generator is with the master COM port.</param>
        public void isMasterCOMPort(bool master)
        {
            this.isMaster = master;
        }

        /// <summary>
        /// Tell the generator to send an error instead of the EC answer
        /// </summary>
        /// <param name="replace">Send an EL instead of the EC answer</param>
        public void setELInsteadEC(bool replace)
        {
            this.hasToSendELInsteadOfEC = replace;
        }

        /// <summary>
        /// Restore DAP to zero
        /// </summary>
        public void resetDAP()
        {
            myDAPAccumulated = 0;
        }

        public void simulateWorkstationChange(ushort ws)
        {
            // Stored without padding, e.g. 2 is reported as WS2.
            mySystemWorkstation = "" + ws;
        }

        /// <summary>
        /// Private method to send after a timeout
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void sendRadioNextXRCommand(object sender, EventArgs e)
        {
            // Timer callback; the lock serialises it with the button methods, and the nested
            // checkExposureExecution takes the same lock again, which Monitor allows on the thread
            // that already holds it.
            lock (this.myRadioXR)
            {
                // Sends only when moveNext returns true; from PR1 this sends PR2, and from XR1 it
                // sends XR0.
                if (myRadioXR.moveNext())
                {
                    String toSend = myRadioXR.getCurrent();
                    updateGeneratorStatus(toSend);
                    send(toSend);
                    
                    //go on with the exposure if the graphy button is pressed
                    checkExposureExecution();
                }

                
            }
        }

        /// <summary>
        /// Set the state of the state machine
        /// </summary>
        /// <param name="status">The new status</param>
        public void setStatus(ushort status)
        {
            // Prefixes two zeros without padding, so 3 gives 003 but 12 gives 0012.
            this.myGeneratorStatus = "00" + status;
        }

        /// <summary>
        /// Set the result of the next preset command
        /// </summary>
        /// <param name="failure">If true, the Failure is simulated</param>
        public void nextGeneratorPresetResult(bool failure)
        {
            this.nextPresetResultFailure = failure;
        }

        /// <summary>
        /// Update the generator State according to the given Xray command
        /// </summary>
        /// <param name="cmd">The command from a XRcir list</param>
        private void updateGeneratorStatus(string cmd)
        {
            // Only these three commands set a status other than 002; PR0, XR0, FLP0, FLP1 and FLX0
            // all fall through to 002.
            if (cmd.Equals("PR1") || cmd.Equals("PR2"))
            {
                this.myGeneratorStatus = "003";
            }
            else if (cmd.Equals("XR1"))
            {
                this.myGeneratorStatus = "004";
                if(mySystemAnodeHeat < 100)
                    mySystemAnodeHeat += 10;
            }
            else if (cmd.Equals("FLX1"))
            {
                this.myGeneratorStatus = "005";
            }
            else
            {
                this.myGeneratorStatus = "002";
            }
        }

        /// <summary>
        /// Flag to flush the Internal Status return line. If blocked, YOU HAVE TO SET IT OFF IN CASE OF EXPOSURE END !!!!!
        /// </summary>
        /// <param name="blocked">If true, blocks the answer</param>
        public void internalStatusBlocked(bool blocked)
        {
            this.isInternalStatusBlocked = blocked;
        }

        /// <summary>
        /// Make the generator mute. It will not answer to any generator message.
        /// </summary>
        /// <param name="mute"></param>
        public void doNotAnswer(bool mute)
        {
            this.dontAnswer = mute;
        }

        /// <summary>
        /// Disable fluoro scopy
        /// </summary>
        /// <param name="disable"></param>
        public void disableScopy(bool disable)
        {
            // Fluoro mode follows the flag, 0 when disabled and 1 otherwise, and FLF changes are
            // refused while disabled.
            this.fluoroDisabled = disable;
            if (this.fluoroDisabled)
            {
                this.myFluoroMode = "0";
            }
            else
            {
                this.myFluoroMode = "1";
            }
        }

        /// <summary>
        /// Check the status of the exposure
        /// </summary>
        private void checkExposureExecution()
        {
            lock (this.myRadioXR)
            {
                // Steps only when parked on PR2 with the graphy button held; moveNext then gives
                // XR1 and status 004.
                if (myRadioXR.getCurrent().Equals("PR2") && this.isRadPressed)
                {
                    myRadioXR.moveNext();
                    String toSend = myRadioXR.getCurrent();
                    updateGeneratorStatus(toSend);
                    send(toSend);
                }
            }
        }

        /// <summary>
        /// Tells if the generator can answer
        /// </summary>
        private bool canAnswer(string message)
        {
            // A preset is refused when ignorePresets is on and the whole line contains "SA ", and
            // at any time while internal status is blocked.
            return !(this.ignorePresets && message.Contains("SA ")) && !this.isInternalStatusBlocked;
        }

        /// <summary>
        /// Private method to send after a timeout
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void sendFluoroCurrentXRCommand(object sender, EventArgs e)
        {            
            // Runs one second after a received FLP1, by which point myFluoroXR has already moved
            // to FLX1, so this sends FLX1 and sets status 005.
            String toSend = myFluoroXR.getCurrent();
            updateGeneratorStatus(toSend);
            send(toSend);
        }

        /// <summary>
        /// Simulate the answer of the generator (That is the print)
        /// </summary>
        /// <param name="message">The sent message</param>
        private void processMessage(string message)
        {
            // Each space-separated token is one code, e.g. "ST RR" produces an ST reply followed
            // by an RR reply.
            string[] array = message.Split(' ');

            LinkedList<string> messages = new LinkedList<string>();

            for (int i = 0; i < array.Length; i++)
            {
                // FN is rejoined with the token after it, space included, so "FN +1" reaches the
                // FN branch as one entry whose value part is " +1".
                if (array[i].Equals("FN"))
                {
                    messages.AddLast(array[i] + " " + array[i + 1]);
                    ++i;
                }
                else
                {
                    messages.AddLast(array[i]);
                }
            }

            // Exact matches are tested first, then Contains matches in a fixed order where the
            // first hit wins, so a new code that contains an existing one must be placed above it.
            foreach (string m in messages)
            {
                if (m.Equals("ST"))
                {
                    // Reports the status kept by updateGeneratorStatus or setStatus.
                    this.send("ST" + this.myGeneratorStatus);
                }
                else if (m.Equals("DS"))
                {
                    this.send("DS" + this.myDAPStatus);
                }
                else if (m.Equals("DT"))
                {
                    this.send("DT" + this.myDAPTestResult);
                }
                else if (m.Equals("DV"))
                {
                    this.send("DV4567890");
                }
                else if (m.Equals("DR"))
                {
                    // DAP values are zero-padded to seven digits, e.g. 1234 becomes DR0001234.
                    this.send("DR" + string.Format("{0:0000000}", this.myDAPRate));
                }
                else if (m.Equals("DA"))
                {
                    this.send("DA" + string.Format("{0:0000000}", this.myDAPAccumulated));
                }
                else if (m.Equals("DZ"))
                {
                    // While internal status is blocked, DZ neither zeroes the dose nor replies.
                    if (!this.isInternalStatusBlocked)
                    {
                        this.myDAPAccumulated = 0;
                        this.send("DZ");
                    }
                }
                else if (m.Equals("RR"))
                {
                    //Add the Bad Checksum for the Next Refersh
                    if (this.badChecksumKV != null)
                    {
                        //Tool to convert kv
                        string kv = "" + this.badChecksumKV;
                        // Left-pads to three digits, e.g. 5 becomes 005.
                        while (kv.Count() < 3)
                        {
                            kv = "0" + kv;
                        }

                        this.badChecksumKV = null;
                        // Arms the wrong checksum for the very next send, which is this refresh
                        // reply.
                        this.hasToSendWrongChecksum = true;

                        // Only KV is replaced; MA, MS and MX still come from the stored lists
                        // through their string form.
                        this.send("KV" + kv + " MA" + this.myRadioMA + " MS" + this.myRadioMS + " MX" + this.myRadioMAS);
                    }
                    else
                    {
                        // Normal refresh: all four radiography values, each from its list's string
                        // form.
                        this.send("KV" + this.myRadioKV + " MA" + this.myRadioMA + " MS" + this.myRadioMS + " MX" + this.myRadioMAS);
                    }
                }
                else if (m.Equals("RF"))
                {
                    this.send("FLK" + this.myFluoroKV + " FLM" + this.myFluoroMA + " FLI" + this.myFluoroIntervalTimer + " FLT" + this.myFluoroAccumulativeTimer
                        + " FLF" + this.myFluoroMode + " FLA" + this.myFluoroABS + " FLS" + this.myFluoroPPS + " FLZ" + this.myFluoroMAG + " FLD" + this.myFluoroDoseLevel);
                }
                else if (m.Equals("RS"))
                {
                    // HE carries the three-digit anode heat from getAnodeHeat.
                    this.send("TU" + this.mySystemTube + " WS" + this.mySystemWorkstation + " FO" + this.mySystemFocalSpot + " ET" + this.myRadioExposureTechnique + " FI" + this.myRadioAECFields + " FS" + this.myRadioAECFilmScreens + " FN" + this.myRadioAECDensity + " HE" + getAnodeHeat());
                }
                else if (m.Equals("HH?"))
                {
                    this.send("HH" + mySystemHousingHeat);
                }
                else if (m.Equals("GR"))
                {
                    // Other generator types get no GR reply.
                    if (myApp.settings.GeneratorType == PlatinumIDs.GeneratorTypes.Indico100)
                        this.send("GR" + myI100SoftwareRevision);
                    else if (myApp.settings.GeneratorType == PlatinumIDs.GeneratorTypes.CMPExtended_IQ)
                        this.send("GR" + myIQSoftwareRevision);
                }
                else if (m.Equals("GC"))
                {
                    this.send("GC" + myGeneratorConfiguration);
                }
                else if (m.Equals("KW"))
                {
                    this.send("KW" + myKWMax);
                }
                else if (m.Contains("PR"))
                {
                    // Only PR1 starts a timer, while PR0 and PR2 are ignored; after 1000 ms
                    // sendRadioNextXRCommand steps to PR2 and fires at once if graphy is held.
                    if (m.Equals("PR1"))
                    {
                        this.myOperationTimer = new PlatinumTimer();
                        myOperationTimer.AutoReset = false;
                        myOperationTimer.Interval = 1000;
                        // A new timer is built for each PR1, and AutoReset false makes it fire
                        // once.
                        myOperationTimer.Elapsed += new ElapsedEventHandler(this.sendRadioNextXRCommand);
                        myOperationTimer.Start();
                    }
                }
                else if (m.Contains("XR"))
                {
                    //Simulate the exposure time of the exposition
                    this.myOperationTimer = new PlatinumTimer();
                    myOperationTimer.AutoReset = false;

                    
                    // The exposure lasts the current MS value divided by ten, in ms, rounded half
                    // to even: 00100 gives 10 ms and 00125 gives 12 ms. After that,
                    // sendRadioNextXRCommand sends XR0.
                    if (m.Equals("XR1"))
                    {
                        lock (this.myRadioXR)
                        {
                            areXREmitted = true;
                        
                            myOperationTimer.Interval = Math.Round(Convert.ToDouble(myRadioMS.getCurrent()) / 10);
                            myOperationTimer.Elapsed += new ElapsedEventHandler(this.sendRadioNextXRCommand);
                            myOperationTimer.Start();
                        }
                    }
                    else
                    {
                        // Any other XR code ends the exposure; if preparation is still held, the
                        // sequence jumps back to PR2 with status 003 and reports it.
                        areXREmitted = false;

                        if (this.isPrepPressed)
                        {
                            lock (this.myRadioXR)
                            {
                                myRadioXR.selectElement("PR2");
                                String toSend = myRadioXR.getCurrent();
                                updateGeneratorStatus(toSend);
                                send(toSend);
                            }
                        }
                    }
                }
                else if (m.Contains("FLP") || m.Contains("FLX"))
                {
                    // FLP0 is ignored, and FLX1 reaches this branch but matches neither case, so
                    // it gets no reply.
                    if (!m.Equals("FLP0"))
                    {
                        if (m.Equals("FLP1"))
                        {
                            //Go to next state
                            myFluoroXR.moveNext();

                            //Simulate the next state to happen after 1s
                            this.myOperationTimer = new PlatinumTimer();
                            myOperationTimer.AutoReset = false;
                            myOperationTimer.Interval = 1000;
                            myOperationTimer.Elapsed += new ElapsedEventHandler(this.sendFluoroCurrentXRCommand);
                            myOperationTimer.Start();
                        }
                        else if (m.Equals("FLX0"))
                        {
                            // FLX0 returns the sequence to FLP0 and reports it, status 002.
                            myFluoroXR.moveFirst();

                            String toSend = myFluoroXR.getCurrent();
                            updateGeneratorStatus(toSend);
                            send(toSend);
                        }
                    }
                }
                else if (m.Contains("WS"))
                {
                    // canAnswer looks at the whole line, so with ignorePresets on, one "SA "
                    // anywhere mutes every preset in that line.
                    if (canAnswer(message))
                    {
                        // Everything after the two letters becomes the value, e.g. WS3 stores 3,
                        // while WS? only reports.
                        String wsAdjust = m.Substring(2);
                        changeValue(ref this.mySystemWorkstation, wsAdjust);
                        this.send("WS" + this.mySystemWorkstation);
                    }
                }
                else if (m.Contains("EC"))
                {
                    // Same "SA " filter as canAnswer, but the internal-status block does not apply
                    // here; an accepted code is echoed unchanged.
                    if ((!this.ignorePresets || !message.Contains("SA ")))
                    {
                        if (this.hasToSendELInsteadOfEC)
                        {
                            if (this.isMaster)
                            {
                                this.send("EL027");
                            }
                        }
                        else if (this.hasToSendEC)
                        {
                            this.send(m);
                        }
                    }
                }
                else if (m.Contains("ET"))
                {
                    if (canAnswer(message))
                    {
                        string exposureTechniqueChange = m.Substring(2);
                        changeValue(ref this.myRadioExposureTechnique, exposureTechniqueChange);
                        this.send("ET" + this.myRadioExposureTechnique);
                    }
                }
                else if (m.Contains("KV"))
                {
                    if (canAnswer(message))
                    {
                        // Failure mode selects the requested kV and then moves next, e.g. KV010 is
                        // answered with KV020 in the listed order; the flag then clears.
                        if (this.nextPresetResultFailure)
                        {
                            String kvAdjust = m.Substring(2);
                            myRadioKV.selectElement(kvAdjust);
                            myRadioKV.moveNext();
                            this.send("KV" + this.myRadioKV);
                            this.nextPresetResultFailure = false;
                        }
                        else
                        {
                            string kvAdjust = m.Substring(2);
                            // Normal path: changeValue steps or selects the kV, and the resulting
                            // value is reported.
                            changeValue(this.myRadioKV, kvAdjust);
                            this.send("KV" + this.myRadioKV);
                        }
                    }
                }
                else if (m.Contains("MA"))
                {
                    if (canAnswer(message))
                    {
                        // The value follows the two letters, e.g. MA+ moves one entry and MA++
                        // two.
                        string maAdjust = m.Substring(2);
                        changeValue(myRadioMA, maAdjust);
                        this.send("MA" + this.myRadioMA);
                    }
                }
                else if (m.Contains("MX"))
                {
                    if (canAnswer(message))
                    {
                        string mxAdjust = m.Substring(2);
                        changeValue(myRadioMAS, mxAdjust);
                        this.send("MX" + this.myRadioMAS);
                    }
                }
                else if (m.Contains("MS"))
                {
                    if (canAnswer(message))
                    {
                        string msAdjust = m.Substring(2);
                        changeValue(myRadioMS, msAdjust);
                        this.send("MS" + this.myRadioMS);
                    }
                }
                else if (m.Contains("FI"))
                {
                    if (canAnswer(message))
                    {
                        string ficonesAdjust = m.Substring(2);
                        changeValue(ref this.myRadioAECFields, ficonesAdjust);
                        this.send("FI" + this.myRadioAECFields);
                    }
                }
                else if (m.Contains("FN"))
                {
                    if (canAnswer(message))
                    {
                        // The value keeps the leading space left when FN was rejoined with its
                        // token.
                        string desityAdjust = m.Substring(2);
                        changeValue(myRadioAECDensity, desityAdjust);
                        this.send("FN" + this.myRadioAECDensity);
                    }
                }
                else if (m.Contains("FS"))
                {
                    if (canAnswer(message))
                    {
                        string filmScreensAdjust = m.Substring(2);
                        changeValue(ref this.myRadioAECFilmScreens, filmScreensAdjust);
                        this.send("FS" + this.myRadioAECFilmScreens);
                    }
                }
                else if (m.Contains("FO"))
                {
                    if (canAnswer(message))
                    {
                        string focalSpotAdjust = m.Substring(2);
                        changeValue(ref this.mySystemFocalSpot, focalSpotAdjust);
                        this.send("FO" + this.mySystemFocalSpot);
                    }
                }
                else if (m.Contains("FLF"))
                {
                    if (canAnswer(message) && !this.fluoroDisabled)
                    {
                        // Three-letter fluoro codes take their value from index 3.
                        string fluoroModeAdjust = m.Substring(3);
                        changeValue(ref this.myFluoroMode, fluoroModeAdjust);
                        this.send("FLF" + this.myFluoroMode);
                    }
                }
                else if (m.Contains("FLO"))
                {
                    if (canAnswer(message))
                    {
                        string absImageCurveAdjust = m.Substring(3);
                        changeValue(ref this.myFluoroABSCurve, absImageCurveAdjust);
                        this.send("FLO" + this.myFluoroABSCurve);

                        // Curve 0 turns ABS from 2 to 1, and any other curve except "?" turns 1
                        // back to 2; the FLO reply is sent before this change.
                        if (absImageCurveAdjust.Equals("0"))
                        {
                            if (myFluoroABS.Equals("2"))
                            {
                                myFluoroABS = "1";
                            }
                        }
                        else if (!absImageCurveAdjust.Equals("?") && myFluoroABS.Equals("1"))
                        {
                            myFluoroABS = "2";
                        }
                    }
                }
                else if (m.Contains("FLA"))
                {
                    if (canAnswer(message))
                    {
                        string absAdjust = m.Substring(3);
                        changeValue(ref this.myFluoroABS, absAdjust);
                        this.send("FLA" + this.myFluoroABS);
                    }
                }
                else if (m.Contains("FLM"))
                {
                    if (canAnswer(message))
                    {
                        string fluoroKVAdjust = m.Substring(3);
                        changeValue(this.myFluoroMA, fluoroKVAdjust);
                        this.send("FLM" + this.myFluoroMA);
                    }
                }
                else if (m.Contains("FLK"))
                {
                    if (canAnswer(message))
                    {
                        string fluoroKVAdjust = m.Substring(3);
                        changeValue(this.myFluoroKV, fluoroKVAdjust);
                        this.send("FLK" + this.myFluoroKV);
                    }
                }
                else if (m.Contains("FLZ"))
                {
                    if (canAnswer(message))
                    {
                        string fluoroMAGAdjust = m.Substring(3);
                        changeValue(ref this.myFluoroMAG, fluoroMAGAdjust);
                        this.send("FLZ" + this.myFluoroMAG);
                    }
                }
                else if (m.Contains("FLD"))
                {
                    if (canAnswer(message))
                    {
                        string fluoroDoseLevel = m.Substring(3);
                        changeValue(ref this.myFluoroDoseLevel, fluoroDoseLevel);
                        this.send("FLD" + this.myFluoroDoseLevel);
                    }
                }
                else if (m.Contains("FLC"))
                {
                    if (canAnswer(message))
                    {
                        string ficFTC = m.Substring(3);
                        changeValue(ref this.myFluoroTransfertCurve, ficFTC);
                        this.send("FLC" + this.myFluoroTransfertCurve);
                    }
                }
                else if (m.Contains("FLS"))
                {
                    if (canAnswer(message))
                    {
                        string fluoroPPSAdjust = m.Substring(3);
                        changeValue(this.myFluoroPPS, fluoroPPSAdjust);
                        this.send("FLS" + this.myFluoroPPS);
                    }
                }
                else if (m.Contains("SA"))
                {
                    // SA while preparation is held draws an error code that depends on the
                    // generator type; otherwise it gets no reply.
                    if (this.isPrepPressed)
                    {
                        if (myApp.settings.GeneratorType == PlatinumIDs.GeneratorTypes.CMPExtended_IQ)
                            this.send("EL604");
                        else if (myApp.settings.GeneratorType == PlatinumIDs.GeneratorTypes.Indico100)
                            this.send("EL046");
                    }
                }
            }
        }

        /// <summary>
        /// Test if a command is to reset to present. Switch circular linked list.
        /// </summary>
        static private void changeValue(PlatinumLinkedList<String> toChange, string data)
        {
            // ++ and -- take two steps, "?" is a query that leaves the list alone, and any other
            // text is selected by exact match.
            if (data.Equals("+"))
            {
                toChange.moveNext();
            }
            else if (data.Equals("++"))
            {
                toChange.moveNext();
                toChange.moveNext();
            }
            else if (data.Equals("-"))
            {
                toChange.movePrevious();
            }
            else if (data.Equals("--"))
            {
                toChange.movePrevious();
                toChange.movePrevious();
            }
            else if (!data.Equals("?"))
            {
                toChange.selectElement(data);
            }
        }


        /// <summary>
        /// Any text other than "?" replaces the setting, e.g. ET7 stores 7.
        /// </summary>
        static private void changeValue(ref string toChange, string data)
        {
            if (!data.Equals("?"))
            {
                toChange = data;
            }

        }

        /// <summary>
        /// Public method to send.
        /// </summary>
        /// <param name="toSend">Data to send</param>
        public void send(string toSend)
        {
            int checkSum;

            // The wrong checksum sums the text with byte 4 instead of the ETX (3) that is actually
            // queued, so it comes out one higher, modulo 256.
            if (this.hasToSendWrongChecksum)
            {
                checkSum = getCheckSum((toSend) + Convert.ToChar(4));
                this.hasToSendWrongChecksum = false;
            }
            else
            {
                checkSum = getCheckSum((toSend) + Convert.ToChar(3));
            }

                // Frame layout is text bytes, ETX, checksum, all queued under processLock, so a
                // concurrent ReadByte sees either all of a frame's bytes queued or none.
                lock (processLock)
                {
                    foreach (char c in toSend)
                    {
                        // Each char is queued as its UTF-16 code value, which fits one byte only
                        // below 256.
                        bytesToSend.Enqueue(Convert.ToInt32(c));
                        this.BytesToRead++;
                    }

                    // ETX terminator; the checksum was computed over the text plus this byte, or
                    // plus byte 4 when the wrong checksum is armed.
                    bytesToSend.Enqueue(Convert.ToInt32(Convert.ToChar(3)));
                    this.BytesToRead++;

                    // Already reduced to 0–255 by getCheckSum, so it fits one byte.
                    bytesToSend.Enqueue(checkSum);
                    this.BytesToRead++;
                }
            

        }

        /// <summary>
        /// Computes the checksum of a string of message.
        /// </summary>
        /// <param name="data">The message to compute the check sum utile.</param>
        /// <returns></returns>
        private static int getCheckSum(String data)
        {
            // Sums the char codes of the text, terminator included, e.g. "ST002" plus ETX sums to
            // 316.
            int result = 0;

            for (int i = 0; i < data.Length; i++)
            {
                result += data[i];
            }

            // Keeps the result in 0 to 255, e.g. 316 gives 60.
            result = result % 256;

            return result;
        }

        /// <summary>
        /// Hands out one queued reply byte, oldest first, and keeps BytesToRead in step.
        /// </summary>
        public int ReadByte()
        {
            int a;
            lock (processLock)
            {
                // Queue.Dequeue throws InvalidOperationException when empty, so callers should
                // check BytesToRead first.
                a= bytesToSend.Dequeue();

                this.BytesToRead--;
                return a;
            }

        }

        /// <summary>
        /// Entry point for incoming lines; returns 0 whatever was received.
        /// </summary>
        public int Write(byte[] toWrite, int count)
        {
            String message = "";

            if (count >= int.MinValue + 2)
            {
                // The last two bytes, the same ETX and checksum trailer shape that send appends,
                // are dropped, and each remaining byte becomes one char.
                for (int i = 0; i < count - 2; ++i)
                {
                    message = message + System.Convert.ToChar(toWrite[i]);
                }
            }
                // Raised synchronously before processing, so subscribers see the request before
                // any reply bytes are queued.
                if (this.NewPacketReceivedEvent != null)
                {
                    ObjectEventArgs<String> eventArgs = new ObjectEventArgs<String>(message);
                    this.NewPacketReceivedEvent(this, eventArgs);
                }

                // When muted, the line is still reported through NewPacketReceivedEvent but gets
                // no reply.
                if (!this.dontAnswer)
                {
                    processMessage(message);
                }
            

            // Return value is defined if needed.
            return 0;
        }

        private string getAnodeHeat()
        {
            // Pads to three digits, e.g. 30 gives 030, while 100 is already three wide.
            string heat = "" + mySystemAnodeHeat;

            while (heat.Length < 3)
            {
                heat = "0" + heat;
            }

            return heat;
        }
    }
}
