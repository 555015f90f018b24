/*
 * Turns socket traffic from the table into events and sends operator commands back to it as
 * packets. The constructor subscribes handlers to the shared socket connection's events. Those
 * handlers decode incoming data sets, keyed by numeric codes, into information objects and
 * re-raise them as this class's own events. The command methods build SetPacket or GetPacket
 * objects and pass their bytes to sendPacket with one or more packet types. Waiting for an answer
 * is handled by a one-second ack timer that connect creates; startAckTimer, ackTimerEnded, the
 * watchdog handler, socketClosed and closeCommunications coordinate it and the pending packet
 * under the atomicSendings lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace PlatinumView
{
    public partial class ProtocolImplementation
    {
        private HashSet<UInt16> forbiddenAxis = new HashSet<UInt16>();
        private MovementsForbidden lastForbiddenStructure = new MovementsForbidden();
        /// <summary>
        /// Starts as true, so the tracking switch counts as forbidden until something in the class
        /// changes it.
        /// </summary>
        private bool lastTrackingSwitchForbidden = true;
        private string causePrepForbidden = "";
        private string causeScopyForbidden = "";
        /// <summary>
        /// Starts as true: exposures count as allowed until changed.
        /// </summary>
        private bool wsAllowsExposures = true;
        /// <summary>
        /// Has three states: null as initialised here, then true or false once assigned.
        /// </summary>
        private Nullable<bool> canLightCollimator = null;

        /// <summary>
        /// Shared singleton. The constructor subscribes to its events, and every outgoing resend
        /// and close goes through it.
        /// </summary>
        private SocketConnectionAsync mySocketConnection = SocketConnectionAsync.Instance;
        /// <summary>
        /// The cast throws InvalidCastException if the running application is not an App. Language
        /// texts and settings are read through this reference.
        /// </summary>
        private App myApp = (App)App.Current;
        /// <summary>
        /// A single instance that tableManualCommandsReceived updates in place. Every
        /// TableManualCommandsReceived event passes this same object, so subscribers that keep it
        /// will see later updates.
        /// </summary>
        private TableManualCommands myTableManualCommands = new TableManualCommands();
        private PlatinumTimer myReleaseSimulatorTimer = new PlatinumTimer();

        private Queue<MoverPacket> toSendWhenAvailable = new Queue<MoverPacket>();

        /// <summary>
        /// Starts as the TableService singleton; connect replaces it with the service it is given.
        /// </summary>
        private TableService myInterface = TableService.Instance;

        /// <summary>
        /// Subscribes only and opens nothing; connect opens the socket. Each new instance adds its
        /// own handlers to the shared connection, and nothing here removes them, so every
        /// constructed instance keeps receiving socket events.
        /// </summary>
        public ProtocolImplementation()
        {
            this.mySocketConnection.AckReceivedEvent += new SocketConnectionAsync.AckReceivedHandler(this.ackReceived);
            this.mySocketConnection.NackReceivedEvent += new SocketConnectionAsync.NackReceivedHandler(this.nackReceived);

            this.mySocketConnection.GetPositionsReceivedEvent += new SocketConnectionAsync.GetPositionsReceivedHandler(this.getPositionsReceived);
            this.mySocketConnection.GetCollimatorPositionsReceivedEvent += new SocketConnectionAsync.GetCollimatorPositionsReceivedHandler(this.getCollimatorPositionsReceived);

            this.mySocketConnection.GetPositionCalibrationParametersReceived += new SocketConnectionAsync.GetPositionCalibrationParametersReceivedHandler(this.currentCalibrationPositionsReceived);
            this.mySocketConnection.GetRampsSpeedsCalibrationParametersReceived += new SocketConnectionAsync.GetRampsSpeedsCalibrationParametersReceivedHandler(this.currentCalibrationSpeedsReceived);

            this.mySocketConnection.ErrorEvent += new SocketConnectionAsync.ErrorEventHandler(this.tableErrorReceived);
            this.mySocketConnection.WarningEvent += new SocketConnectionAsync.WarningEventHandler(this.tableWarningReceived);
            this.mySocketConnection.PositionReachedEvent += new SocketConnectionAsync.PositionReachedEventHandler(this.positionReachedReceived);
            this.mySocketConnection.AnswerReceived += new SocketConnectionAsync.AnswerReceivedHandler(this.tableIsAvailable);

            this.mySocketConnection.ErrorTranslationEvent += new SocketConnectionAsync.ErrorTranslationEventHandler(this.throwAnError);
            this.mySocketConnection.WarningTranslationEvent += new SocketConnectionAsync.WarningTranslationEventHandler(this.throwAWarning);

            this.mySocketConnection.KEBTranslationEvent += new SocketConnectionAsync.KEBTranslationEventHandler(this.KEBInfoAnalysis);
            this.mySocketConnection.DeviceInfoReceived += new SocketConnectionAsync.DeviceInfoReceivedHandler(this.deviceInfoReceived);

            this.mySocketConnection.SFDInformationReceivedEvent += new SocketConnectionAsync.SFDInformationReceivedEventHandler(this.sfdInformationReceived);
            this.mySocketConnection.PlanInformationReceivedEvent += new SocketConnectionAsync.PlanInformationReceivedEventHandler(this.planInformationReceived);


            this.mySocketConnection.AllThreadsEnded += new SocketConnectionAsync.AllThreadsEndedHandler(this.socketClosed);
            this.mySocketConnection.ImageFlipChanged += new SocketConnectionAsync.ImageFlipChangedHandler(this.imageFlipChanged);
            this.mySocketConnection.WatchdogProcedureStarted += new SocketConnectionAsync.WatchdogProcedureStartedHandler(this.socketWatchdogStarted);

            this.mySocketConnection.TableIsBusyPopup += new SocketConnectionAsync.TableIsBusyPopupHandler(this.showTableIsBusy);
            this.mySocketConnection.ServerIsBusy += new SocketConnectionAsync.ServerIsBusyHandler(this.serverIsBusy);
            this.mySocketConnection.APRLoadedEvent += new SocketConnectionAsync.APRLoadedEventHandler(this.aprIsLoaded);
            this.mySocketConnection.APRCancelledEvent += new SocketConnectionAsync.APRCancelledEventHandler(this.aprCancelled);
            this.mySocketConnection.TableStateReceivedEvent += new SocketConnectionAsync.TableStateReceivedEventHandler(this.tableStateReceived);

            this.mySocketConnection.JoysticksReleased += new SocketConnectionAsync.JoysticksReleasedHandler(this.joysticksWereReleased);
            this.mySocketConnection.PlatinumStatusReceivedEvent += new SocketConnectionAsync.PlatinumStatusReceivedEventHandler(this.tableDynamicStatusChanged);
            this.mySocketConnection.DetectorInformationReceivedEvent += new SocketConnectionAsync.DetectorInformationReceivedEventHandler(this.detectorInformationReceived);
            this.mySocketConnection.GetConsoleInformationReceived += new SocketConnectionAsync.GetConsoleInformationReceivedHandler(this.consoleInformationReceived);
            this.mySocketConnection.TableEncoderValuesReceived += new SocketConnectionAsync.TableEncoderValuesReceivedHandler(this.tableEncoderValuesReceived);

            this.mySocketConnection.TableManualCommandsEvent += new SocketConnectionAsync.TableManualCommandsEventHandler(this.tableManualCommandsReceived);

            this.mySocketConnection.TomosFileCreated += new SocketConnectionAsync.TomosFileCreatedHandler(this.tomosFileCreated);
        }

        /// <summary>
        /// Forwards the socket's APR-loaded notification as TableAPRLoaded, with this instance as
        /// sender.
        /// </summary>
        private void aprIsLoaded(object sender, EventArgs e)
        {
            if (this.TableAPRLoaded != null)
            {
                this.TableAPRLoaded(this, new EventArgs());
            }
        }

        /// <summary>
        /// Reports an APR cancellation through TableError with a non-resettable ErrorInformation.
        /// No message is set, so errorMessage keeps the default of ErrorInformation.
        /// </summary>
        private void aprCancelled(object sender, EventArgs e)
        {
            ErrorInformation errors = new ErrorInformation();
            errors.resettable = false;
            if (this.TableError != null)
            {
                this.TableError(this, new ObjectEventArgs<ErrorInformation>(errors));
            }
        }

        /// <summary>
        /// Passes the server-busy notification on as TableWaiting, the same event ackTimerEnded
        /// raises while waiting for an answer.
        /// </summary>
        private void serverIsBusy(object sender, EventArgs e)
        {
            if (this.TableWaiting != null)
            {
                this.TableWaiting(this, new EventArgs());
            }
        }

        /// <summary>
        /// Raises a non-resettable error whose text is the code ET105 followed by the tableBusy
        /// translation of the current language.
        /// </summary>
        private void showTableIsBusy(object sender, EventArgs e)
        {
            ErrorInformation errors = new ErrorInformation();
            errors.errorMessage = "ET105 : " + this.myApp.myLanguageSettings.traductions.tableBusy;
            errors.resettable = false;
            if (this.TableError != null)
            {
                this.TableError(this, new ObjectEventArgs<ErrorInformation>(errors));
            }
        }

        /// <summary>
        /// Creates a new ack timer on every call. The timer fires once, 1000 ms after Start,
        /// because AutoReset is false; ackTimerEnded restarts it explicitly when it resends. The
        /// socket is opened last, with the given service.
        /// </summary>
        public void connect(TableService interfc)
        {
            this.myInterface = interfc;
            this.myAckTimer = new PlatinumTimer();
            this.myAckTimer.Interval = 1000;
            this.myAckTimer.AutoReset = false;
            this.myAckTimer.Elapsed += new System.Timers.ElapsedEventHandler(this.ackTimerEnded);

            if (this.myApp.PlatinumViewSocketVerboseMessages) Console.WriteLine("opening protocol connexions...");
            this.mySocketConnection.connect(this.myInterface);
        }

        public void resetJogMovements()
        {
            if (this.myInterface != null)
            {
                // Stops every jog first. The axis-released packet follows only once the hardware
                // connection has been initiated.
                this.sendJogMovementsPacket(ProtocolImplementation.getEmptyJogsCommands());
                if (this.myInterface.isHardwareConnectionInitiated())
                {
                    // The same axis-released packet that releaseAllAlignments sends.
                    this.sendPacket(ProtocolImplementation.getAxisReleasedPacket(), 128);
                }
            }
        }

        /// <summary>
        /// Sends an acknowledge packet built from the codes 1 and 9. The second argument of
        /// sendPacket is the packet type, as in every other 128 send here.
        /// </summary>
        public void resetError()
        {
            Byte[] bytes = ProtocolImplementation.getAcknowledgePacket(1, 9);
            this.sendPacket(bytes, 128);
        }

        /// <summary>
        /// Same pattern as resetError, built with code 38 instead of 9.
        /// </summary>
        public void resetSpecialExam()
        {
            Byte[] bytes = ProtocolImplementation.getAcknowledgePacket(1, 38);
            this.sendPacket(bytes, 128);
        }

        /// <summary>
        /// All parameters are sent unconverted, in the order shown. Code 37 is always 1. The bool
        /// startExam goes out as 1 for true and 0 for false, through Convert.ToInt32.
        /// </summary>
        public void startTomographyExam(int NbSlices, int ScanAngle, int ScanSpeed, int StepInterval, int TOD, int focalValue, bool startExam)
        {
            SetPacket pack = new SetPacket(8, 3);
            pack.Add(new Data(31, focalValue));
            pack.Add(new Data(34, NbSlices));
            pack.Add(new Data(35, ScanAngle));
            pack.Add(new Data(36, ScanSpeed));
            pack.Add(new Data(33, StepInterval));
            pack.Add(new Data(32, TOD));
            pack.Add(new Data(37, 1));
            pack.Add(new Data(38, Convert.ToInt32(startExam)));
            this.sendPacket(pack.getBytes(), 128);
        }

        /// <summary>
        /// Speed is sent as is. The centre position is converted to the _01mm unit before being
        /// added under code 1.
        /// </summary>
        public void startUROExam(ushort speed, UnitValue centerPosition)
        {
            SetPacket pack = new SetPacket(14, 3);
            pack.Add(new Data(0, speed));
            pack.Add(new Data(1, PlatinumTools.ConvertToUnit(centerPosition, Units.Instance._01mm)));
            this.sendPacket(pack.getBytes(), 128);
        }

        /// <summary>
        /// Re-raises the socket's tomography-file notification without data.
        /// </summary>
        private void tomosFileCreated(object sender, EventArgs e)
        {
            if (this.TomosFileCreated != null)
            {
                this.TomosFileCreated(this, new EventArgs());
            }
        }

        /// <summary>
        /// Only codes 1 and 2 are read; any other code is ignored. Convert.ToBoolean on the integer
        /// field gives true for any non-zero value. If an exception is thrown partway through the
        /// loop, the fields already updated stay changed, and the event is skipped and logged at
        /// level 1.
        /// </summary>
        private void tableManualCommandsReceived(object sender, HashSetArgs<Data> e)
        {
            try
            {
                foreach (Data dat in e.myParam)
                {
                    switch (dat.GetHCode())
                    {
                        case 1:
                            this.myTableManualCommands.preparationEnabled = Convert.ToBoolean(dat.GetField());
                            break;
                        case 2:
                            this.myTableManualCommands.fluoroscopyEnabled = Convert.ToBoolean(dat.GetField());
                            break;
                    }
                }
                if (this.TableManualCommandsReceived != null)
                {
                    this.TableManualCommandsReceived(this, new ObjectEventArgs<TableManualCommands>(this.myTableManualCommands));
                }
            }
            catch (Exception ex)
            {
                myLogs.addLogEntry(
                    "Unable to decrypt table manual commands - " + PlatinumTools.getEntireExceptionMessage(ex),
                    1);
            }
        }

        /// <summary>
        /// Asks for item 2 of group 22. The expected type is the single value 22, without the 128
        /// that askForCollimatorMode adds.
        /// </summary>
        public void askForCollimatorFilter()
        {
            GetPacket pack = new GetPacket(22);
            pack.Add((ushort)2);
            this.sendPacket(pack.getBytes(), 22);
        }

        /**
         * Quand on reçoit les informations sur le SFD
         */
        private void sfdInformationReceived(object sender, HashSetArgs<Data> e, Boolean getAnswer)
        {
            try
            {
                CassetteInformation infos = new CassetteInformation();
                if (this.currentCassetteInfos == null)
                {
                    this.currentCassetteInfos = infos;
                }

                foreach (Data dat in e.myParam)
                {
                    switch (dat.GetHCode())
                    {
                        case 1:
                            int field = dat.GetField();
                            string number = field.ToString();
                            // A zero field, or one with fewer than three decimal digits, means
                            // that no cassette is present, and both sizes are cleared.
                            if (field == 0 || number.Count() < 3)
                            {
                                this.currentCassetteInfos.cassetteXSize = null;
                                this.currentCassetteInfos.cassetteYSize = null;
                                this.currentCassetteInfos.cassettePresent = false;
                            }
                            else
                            {
                                try
                                {
                                    // The field is split as decimal text: the first two digits
                                    // give the Y size and the next two give the X size. For
                                    // example, 2430 gives Y = 24 and X = 30.
                                    string firstBytes = number.Substring(0, 2);
                                    string secondBytes = number.Substring(2, 2);
                                    this.currentCassetteInfos.cassetteXSize = Convert.ToUInt16(secondBytes);
                                    this.currentCassetteInfos.cassetteYSize = Convert.ToUInt16(firstBytes);
                                    this.currentCassetteInfos.cassettePresent = true;
                                }
                                catch (Exception)
                                {
                                    myLogs.addLogEntry(
                                        "Unable to decrypt cassette format - " + number,
                                        1);
                                    this.currentCassetteInfos.cassetteXSize = null;
                                    this.currentCassetteInfos.cassetteYSize = null;
                                    this.currentCassetteInfos.cassettePresent = false;
                                }
                            }
                            break;
                        case 0:
                            int position = dat.GetField();
                            // This one literal value is stored as -1; every other value is copied
                            // as is.
                            if (position == 255255255)
                            {
                                this.currentCassetteInfos.cassettePosition = -1;
                            }
                            else
                            {
                                this.currentCassetteInfos.cassettePosition = position;
                            }
                            break;
                        case 2:
                            int maximumCuts = dat.GetField();
                            this.currentCassetteInfos.maximumCuts = maximumCuts;
                            break;
                        case 4:
                            int finishedCuts = dat.GetField();
                            this.currentCassetteInfos.finishedCuts = finishedCuts;
                            break;
                        case 3:
                            int selectedCutsNumber = dat.GetField();
                            this.currentCassetteInfos.selectedCutsNumber = selectedCutsNumber;
                            break;
                    }
                }

                if (this.CassetteInformationReceived != null)
                {
                    this.CassetteInformationReceived(this, new ObjectEventArgs<CassetteInformation>(this.currentCassetteInfos), getAnswer);
                }
            }
            catch (Exception ex)
            {
                myLogs.addLogEntry(
                    "Unable to decrypt cassette information - " + PlatinumTools.getEntireExceptionMessage(ex),
                    1);
            }
        }

        /// <summary>
        /// Follows the same cache-and-update pattern as the cassette handler. The tomography object
        /// is created once, codes absent from a packet keep their previous values, and the same
        /// instance is raised each time. Lengths are wrapped in the _01mm unit, angle in _01degrees
        /// and duration in _01s, from the raw integer.
        /// </summary>
        private void planInformationReceived(object sender, HashSetArgs<Data> e)
        {
            try
            {
                TomographyInformation infos = new TomographyInformation();
                if (this.currentTomographyInfos == null)
                {
                    this.currentTomographyInfos = infos;
                }

                foreach (Data dat in e.myParam)
                {
                    switch (dat.GetHCode())
                    {
                        case 0:
                            int field = dat.GetField();
                            this.currentTomographyInfos.initialTOD = new UnitValue((double)field, Units.Instance._01mm);
                            break;
                        case 5:
                            this.currentTomographyInfos.finishedSlices = dat.GetField();
                            break;
                        case 2:
                            this.currentTomographyInfos.numberOfSlices = dat.GetField();
                            break;
                        case 3:
                            int ms = dat.GetField();
                            this.currentTomographyInfos.sliceAngle = new UnitValue((double)ms, Units.Instance._01degrees);
                            break;
                        case 4:
                            int value = dat.GetField();
                            this.currentTomographyInfos.sliceDuration = new UnitValue((double)value, Units.Instance._01s);
                            break;
                        case 1:
                            int value2 = dat.GetField();
                            this.currentTomographyInfos.sliceInterval = new UnitValue((double)value2, Units.Instance._01mm);
                            break;
                        case 6:
                            // A non-zero field marks the whole tomography set as valid.
                            Boolean allDatas = Convert.ToBoolean(dat.GetField());
                            this.currentTomographyInfos.isSetValid = allDatas;
                            break;
                    }
                }

                if (this.TomographyInformationReceived != null)
                {
                    this.TomographyInformationReceived(this, new ObjectEventArgs<TomographyInformation>(this.currentTomographyInfos));
                }
            }
            catch (Exception ex)
            {
                myLogs.addLogEntry(
                    "Unable to decrypt plan information - " + PlatinumTools.getEntireExceptionMessage(ex),
                    1);
            }
        }

        /// <summary>
        /// Unlike the cassette and tomography handlers, this builds a fresh TableInformation for
        /// every packet, so codes that are absent keep their defaults. There is no try/catch: a
        /// non-numeric or out-of-range text for codes 21 or 23 makes ToUInt16 throw, and
        /// DeviceInfoReceived is not raised.
        /// </summary>
        private void deviceInfoReceived(object sender, HashSetArgs<StringData> e)
        {
            TableInformation info = new TableInformation();
            foreach (StringData dat in e.myParam)
            {
                String field = dat.GetField();
                switch (dat.GetHCode())
                {
                    case 10:
                        info.moverVersion = field;
                        break;
                    case 11:
                        info.m32Version = field;
                        break;
                    case 12:
                        info.SFDkeyboardVersion = field;
                        break;
                    case 16:
                        info.driverPanelVersion = field;
                        break;
                    case 14:
                        info.driverSIDVersion = field;
                        break;
                    case 13:
                        info.interfaceRXVersion = field;
                        break;
                    case 15:
                        info.driverCompressorVersion = field;
                        break;
                    case 19:
                        // Flags are true only for the exact text "1"; any other text, such as
                        // "true" or "01", gives false.
                        info.hasCompression = field.Equals("1");
                        break;
                    case 36:
                        info.isOptima = field.Equals("1");
                        break;
                    case 20:
                        info.hasLongitudinalPanel = field.Equals("1");
                        break;
                    case 21:
                        info.machineType = Convert.ToUInt16(field);
                        break;
                    case 23:
                        info.TID = Convert.ToUInt16(field);
                        break;
                    case 34:
                        // Commas in version texts become dots, so "1,05" is stored as "1.05".
                        info.longitudinalPanelFirmware = field.Replace(',', '.');
                        break;
                    case 24:
                        info.lifterFirmware = field.Replace(',', '.');
                        break;
                    case 28:
                        info.tiltingFirmware = field.Replace(',', '.');
                        break;
                    case 26:
                        info.columnFirmware = field.Replace(',', '.');
                        break;
                    case 30:
                        info.flatPanelFirmware = field.Replace(',', '.');
                        break;
                    case 32:
                        info.tubeFirmware = field.Replace(',', '.');
                        break;
                    case 31:
                        info.flatPanelApplication = field.Replace(',', '.');
                        break;
                    case 33:
                        info.tubeApplication = field.Replace(',', '.');
                        break;
                    case 35:
                        info.longitudinalPanelApplication = field.Replace(',', '.');
                        break;
                    case 25:
                        info.lifterApplication = field.Replace(',', '.');
                        break;
                    case 29:
                        info.tiltingApplication = field.Replace(',', '.');
                        break;
                    case 27:
                        info.columnApplication = field.Replace(',', '.');
                        break;
                    case 37 :
                        info.usesConventionalGridSupport = field.Equals("1");
                        break;
                }
            }
            if (this.DeviceInfoReceived != null)
            {
                this.DeviceInfoReceived(this, new ObjectEventArgs<TableInformation>(info));
            }
        }

        /// <summary>
        /// Acts only once per armed simulation: the flag is cleared before the last jog packet is
        /// resent, so a second call does nothing.
        /// </summary>
        private void stopGraphyReleaseSimulation(object sender, EventArgs e)
        {
            if (this.hasToSimulateRelease)
            {
                this.hasToSimulateRelease = false;
                this.sendJogMovementsPacket(this.myLastJogPacket);
            }
        }

        /// <summary>
        /// The last jog packet is resent only when the block state actually changes. The cause text
        /// is stored on every call, even when the state is unchanged.
        /// </summary>
        public void forbidScopyPress(bool forbid, string cause)
        {
            if (this.blockScopy != forbid)
            {
                this.blockScopy = forbid;
                this.sendJogMovementsPacket(this.myLastJogPacket);
            }
            this.causeScopyForbidden = cause;
        }

        /// <summary>
        /// Runs each time the one-shot ack timer fires and raises TableWaiting every time. On the
        /// first three firings, a stored packet is resent and the timer restarted. With no stored
        /// packet, the table is marked available unless the watchdog is running. From the fourth
        /// firing on, an error is reported and the timer is not restarted. Nothing in this method
        /// resets the count.
        /// </summary>
        private void ackTimerEnded(object sender, EventArgs e)
        {
            try
            {
                this.nbAckTimerEnded++;
                if (this.TableWaiting != null)
                {
                    this.TableWaiting(this, new EventArgs());
                }
                // With a stored packet this gives resends at about 1, 2 and 3 seconds after
                // startAckTimer, then the ET97 error at about 4 seconds.
                if (this.nbAckTimerEnded > 3)
                {
                    lock (ProtocolImplementation.atomicSendings)
                    {
                        if (this.toSendIfTimerFails != null)
                        {
                            myLogs.addLogEntry(
                                "No answer received to : " + PlatinumView.TableTools.toString(
                                    this.toSendIfTimerFails,
                                    this.toSendIfTimerFails.Count<byte>())
                                + " - Sending an error to the user",
                                1);
                        }
                        else
                        {
                            myLogs.addLogEntry(
                                "No answer received - Sending an error to the user",
                                1);
                        }
                    }
                    // The table is released while the watchdog is not running, so the operator is
                    // not left waiting after the error.
                    if (!this.watchdogProcedureStarted
                        && this.myInterface.isHardwareConnectionInitiated())
                    {
                        tableIsAvailable(this, new EventArgs());
                    }
                    ErrorInformation errors = new ErrorInformation();
                    errors.errorMessage = "ET97 : " + this.myApp.myLanguageSettings.traductions.tableNotResponding;
                    errors.resettable = false;
                    if (this.TableError != null)
                    {
                        this.TableError(this, new ObjectEventArgs<ErrorInformation>(errors));
                    }
                }
                else
                {
                    lock (ProtocolImplementation.atomicSendings)
                    {
                        if (this.toSendIfTimerFails != null)
                        {
                            myLogs.addLogEntry(
                                "Ack timer ended - waiting an answer to : " + PlatinumView.TableTools.toString(
                                    this.toSendIfTimerFails,
                                    this.toSendIfTimerFails.Count<byte>()),
                                1);
                            // The timer is restarted before the resend, so the next one-second
                            // window covers the resent packet.
                            this.myAckTimer.Start();
                            // The false flag is passed to MoverPacketType for resends;
                            // sendImmediatly bypasses any queue step that sendPacket may use.
                            MoverPacketType moverPacket = new MoverPacketType(this.toSendIfTimerFails, false);
                            this.mySocketConnection.sendImmediatly(moverPacket);
                        }
                        else
                        {
                            myLogs.addLogEntry(
                                "Ack timer ended, command is lost and will not be asked again",
                                1);
                            if (!this.watchdogProcedureStarted
                                && this.myInterface.isHardwareConnectionInitiated())
                            {
                                tableIsAvailable(this, new EventArgs());
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                myLogs.addLogEntry(
                    "Ack timer ended, and encountered a problem - "
                    + PlatinumTools.getEntireExceptionMessage(ex),
                    1);
            }
        }

        /// <summary>
        /// The timer is stopped under the lock so that it cannot fire a resend while the watchdog
        /// state changes. A true parameter marks the table unavailable. A false one marks it
        /// available, which also ends any wait that the stopped timer would have handled.
        /// </summary>
        private void socketWatchdogStarted(object sender, BoolEventArgs e)
        {
            lock (ProtocolImplementation.atomicSendings)
            {
                if (this.myAckTimer.Enabled)
                {
                    this.myAckTimer.Stop();
                }
            }
            this.watchdogProcedureStarted = e.myParam;
            if (this.watchdogProcedureStarted)
            {
                this.tableIsNotAvailable();
            }
            else
            {
                this.tableIsAvailable(this, new EventArgs());
            }
        }

        /// <summary>
        /// Asks for items 18, 23 and 26 of group 3 in one packet, waiting for the types 128 and 3.
        /// </summary>
        public void askForStartupInformations()
        {
            GetPacket pack = new GetPacket(3);
            pack.Add((ushort)18);
            pack.Add((ushort)23);
            pack.Add((ushort)26);
            HashSet<int> types = new HashSet<int>();
            types.Add(128);
            types.Add(3);
            this.sendPacket(pack.getBytes(), types);
        }

        /// <summary>
        /// Requests device information. The answer arrives through deviceInfoReceived via the
        /// socket's DeviceInfoReceived event.
        /// </summary>
        public void askForDeviceInformationPacket()
        {
            HashSet<int> types = new HashSet<int>();
            types.Add(128);
            types.Add(0);
            this.sendPacket(ProtocolImplementation.getDeviceInformationPacket(), types);
        }

        public void askForErrorDetails()
        {
            HashSet<int> types = new HashSet<int>();
            types.Add(128);
            types.Add(60);
            this.sendPacket(ProtocolImplementation.getErrorInformationPacket(), types);
        }

        /// <summary>
        /// Logs the change at level 6. The log text joins the words without a space, such as
        /// "setMuted jog mode". The jog packet is then resent, so a fresh packet follows the new
        /// mute state.
        /// </summary>
        public void setMutedJogMode(bool muted)
        {
            String message = "";
            if (muted)
            {
                message = "set";
            }
            else
            {
                message = "unset";
            }

            myLogs.addLogEntry(
                "TableService " + message + "Muted jog mode",
                6);
            this.muteJogPackets = muted;
            this.sendJogMovementsPacket(this.myLastJogPacket);
        }

        /// <summary>
        /// Only the most recent packet is kept for resending; a later call overwrites an earlier
        /// one. The timer is started only if it is idle, so a call during a running window does not
        /// extend it. The expected types are handed to the socket outside the lock.
        /// </summary>
        private void startAckTimer(Byte[] pack, HashSet<int> types)
        {
            if (this.myApp.PlatinumViewSocketVerboseMessages) Console.WriteLine("PlatinumView - Table is not available!");
            lock (ProtocolImplementation.atomicSendings)
            {
                this.waitingForTableAvailability = true;
                this.toSendIfTimerFails = pack;
                if (!this.myAckTimer.Enabled)
                {
                    this.myAckTimer.Start();
                }
            }
            this.mySocketConnection.waitingForType(types);
        }

        /// <summary>
        /// The pressed and released callbacks are cleared first. A jog resend follows only when a
        /// simulated move was active, and that flag is cleared before the resend.
        /// </summary>
        public void resetMoveCommands()
        {
            this.toDoWhenMovePressed = null;
            this.toDoWhenMoveReleased = null;
            if (this.moveSimulated
                && this.mySocketConnection != null)
            {
                this.moveSimulated = false;
                this.sendJogMovementsPacket(this.myLastJogPacket);
            }
        }

        public void releaseAllAlignments()
        {
            this.sendPacket(ProtocolImplementation.getAxisReleasedPacket(), 128);
        }

        /// <summary>
        /// Sends a single item in group 56 with value 1. Convert.ToUInt16 throws OverflowException
        /// for a negative value or one above 65535.
        /// </summary>
        public void setAxisAlignment(int align)
        {
            SetPacket pack = new SetPacket(56, 1);
            ushort index = Convert.ToUInt16(align);
            int value = 1;
            pack.Add(new Data(index, value));
            this.sendPacket(pack.getBytes(), 128);
        }

        /// <summary>
        /// Sends only on a real change. The packet carries the state of all three centring flags,
        /// not just the panel's.
        /// </summary>
        public void centerPanel(bool move)
        {
            if (this.isCenterPanelPressed != move)
            {
                this.isCenterPanelPressed = move;
                this.sendCenterAlignmentsPacket();
            }
        }

        /// <summary>
        /// Asks for item 35 of group 22 and waits for the types 128 and 22.
        /// </summary>
        public void askForCollimatorMode()
        {
            GetPacket pack = new GetPacket(22);
            pack.Add((ushort)35);
            HashSet<int> types = new HashSet<int>();
            types.Add(128);
            types.Add(22);
            this.sendPacket(pack.getBytes(), types);
        }

        /// <summary>
        /// The stored callback runs only if one is set and the socket connection exists. The
        /// interface is told about the press in every case.
        /// </summary>
        public void onMovePressed()
        {
            if (this.toDoWhenMovePressed != null && this.mySocketConnection != null)
            {
                this.toDoWhenMovePressed();
            }
            this.myInterface.sendMovePressedEvent(true);
        }

        /// <summary>
        /// Mirror of onMovePressed for the release, with false sent to the interface.
        /// </summary>
        public void onMoveReleased()
        {
            if (this.toDoWhenMoveReleased != null && this.mySocketConnection != null)
            {
                this.toDoWhenMoveReleased();
            }
            this.myInterface.sendMovePressedEvent(false);
        }

        /// <summary>
        /// Acts only once until resetMoveCommands clears moveSimulated. If no jog packet has been
        /// sent yet, an empty jog set is sent instead.
        /// </summary>
        public void simulateMovePressed()
        {
            if (!this.moveSimulated)
            {
                this.moveSimulated = true;
                if (this.myLastJogPacket != null)
                {
                    this.sendJogMovementsPacket(this.myLastJogPacket);
                }
                else
                {
                    this.sendJogMovementsPacket(ProtocolImplementation.getEmptyJogsCommands());
                }
            }
        }

        /// <summary>
        /// Resends the jog packet only when the allow flag actually changes.
        /// </summary>
        public void allowMoveSimulationWhenPrepPressed(bool allow)
        {
            if (this.moveWhenPrepPressed != allow)
            {
                this.moveWhenPrepPressed = allow;
                this.sendJogMovementsPacket(this.myLastJogPacket);
            }
        }

        /// <summary>
        /// Same change-only pattern as allowMoveSimulationWhenPrepPressed.
        /// </summary>
        public void simulateMoveReleased(bool simulate)
        {
            if (this.moveReleasedSimulated != simulate)
            {
                this.moveReleasedSimulated = simulate;
                this.sendJogMovementsPacket(this.myLastJogPacket);
            }
        }

        /// <summary>
        /// Builds a group 55 packet with value 0 for every id returned by getJogMovementsSet,
        /// stopping all jog axes in one packet.
        /// </summary>
        public static byte[] getEmptyJogsPacket()
        {
            SetPacket pack = new SetPacket(55, 1);
            foreach (int jog in getJogMovementsSet())
            {
                ushort index = (ushort)jog;
                pack.Add(new Data(index, 0));
            }
            return pack.getBytes();
        }

        /// <summary>
        /// Sends only code 24 of group 55. It keeps the move-pressed state last sent, 1 if
        /// lastMovePressedStatusSent is true and 0 otherwise, instead of clearing it.
        /// </summary>
        public byte[] getEmptyMoveJogPacket()
        {
            int value = 0;
            if (this.lastMovePressedStatusSent)
            {
                value = 1;
            }
            return new SetPacket(55, 1) { new Data(24, value) }.getBytes();
        }

        /// <summary>
        /// Codes 3 and 10 both follow the panel flag, code 11 the tube flag and code 2 the tilting
        /// flag. All four go out together in one group 56 packet.
        /// </summary>
        private void sendCenterAlignmentsPacket()
        {
            SetPacket pack = new SetPacket(56, 1);
            pack.Add(new Data(3, Convert.ToInt32(this.isCenterPanelPressed)));

            ushort index = Convert.ToUInt16(10);
            int value = Convert.ToInt32(this.isCenterPanelPressed);
            pack.Add(new Data(index, value));

            index = Convert.ToUInt16(11);
            value = Convert.ToInt32(this.isCenterTubePressed);
            pack.Add(new Data(index, value));

            index = Convert.ToUInt16(2);
            value = Convert.ToInt32(this.isCenterTiltingPressed);
            pack.Add(new Data(index, value));

            this.sendPacket(pack.getBytes(), 128);
        }

        /// <summary>
        /// Stops the timer under the lock and then closes the socket with false. The pending packet
        /// is not cleared here; socketClosed clears it when AllThreadsEnded arrives.
        /// </summary>
        public void closeCommunications()
        {
            lock (ProtocolImplementation.atomicSendings)
            {
                if (myAckTimer.Enabled)
                {
                    myAckTimer.Stop();
                }
            }
            this.mySocketConnection.closeSocket(false);
        }

        /// <summary>
        /// Only code 0 is read. Its value gives: 1 for horizontal, 2 for vertical, 3 for both, and
        /// any other value for neither. The event is raised once for each code 0 item, with
        /// getAnswer passed through.
        /// </summary>
        private void imageFlipChanged(object sender, HashSetArgs<Data> e, Boolean getAnswer)
        {
            HashSet<Data> data = e.myParam;
            foreach (Data elem in data)
            {
                if (elem.GetHCode() == 0)
                {
                    int state = elem.GetField();
                    bool horizontalInversion = false;
                    bool verticalInversion = false;
                    if (state == 2 || state == 3)
                    {
                        verticalInversion = true;
                    }
                    if (state == 1 || state == 3)
                    {
                        horizontalInversion = true;
                    }
                    ImageFlips flips = new ImageFlips();
                    flips.horizontalInversion = horizontalInversion;
                    flips.verticalInversion = verticalInversion;
                    if (this.ImageFlipChangedEvent != null)
                    {
                        this.ImageFlipChangedEvent(this, new ObjectEventArgs<ImageFlips>(flips), getAnswer);
                    }
                }
            }
        }

        /// <summary>
        /// Runs on the socket's AllThreadsEnded event. It stops the timer, clears the wait flag and
        /// drops the pending packet, all under the lock, so ackTimerEnded finds nothing to resend.
        /// It then forwards the event's bool to the interface.
        /// </summary>
        private void socketClosed(object sender, BoolEventArgs e)
        {
            lock (ProtocolImplementation.atomicSendings)
            {
                if (this.myAckTimer.Enabled)
                {
                    this.myAckTimer.Stop();
                }
                this.waitingForTableAvailability = false;
                this.toSendIfTimerFails = null;
            }
            this.myInterface.socketConnexionFailed(e.myParam);
        }

        public static void restoreCalibrationParameters()
        {
        }

        /// <summary>
        /// Every change of calibration mode is followed by a jog resend, even when the mode is
        /// unchanged.
        /// </summary>
        private void setCalibrationMode(bool cal)
        {
            this.inCalibrationMode = cal;
            this.sendJogMovementsPacket(this.myLastJogPacket);
        }

        /// <summary>
        /// The axis must be stored before the mode is turned on, because the jog resend in
        /// setCalibrationMode follows immediately.
        /// </summary>
        public void setCalibratedAxis(UInt16 h)
        {
            this.calibratedAxis = h;
            this.setCalibrationMode(true);
        }

        /// <summary>
        /// Only turns the mode off; calibratedAxis keeps its last value.
        /// </summary>
        public void unsetCalibratedAxis()
        {
            this.setCalibrationMode(false);
        }

        public bool areJoysticksReleased()
        {
            return this.mySocketConnection.areJoysticksReleased();
        }

        /// <summary>
        /// Every ramp setter below sends group 52 with type 3, using its own codes for each axis.
        /// The keyboard speed is sent unconverted. The automatic speed, acceleration time and
        /// deceleration time are added only when the PositiveTiltingClockwise setting converts to
        /// false. Tube and tilting speeds use _01degPs.
        /// </summary>
        public void setTubeRampsSpeedsCalibration(BrushlessCalibration calibration)
        {
            SetPacket pack = new SetPacket(52, 3);

            pack.Add(new Data(48, PlatinumTools.ConvertToUnit(calibration.maxJogSpeedManual, Units.Instance._01degPs)));
            pack.Add(new Data(56, calibration.maxKeyboardSpeedAuto));
            if (!Convert.ToBoolean(this.myApp.settings.PositiveTiltingClockwise))
            {
                pack.Add(new Data(49, PlatinumTools.ConvertToUnit(calibration.maxJogSpeedAuto, Units.Instance._01degPs)));
                pack.Add(new Data(50, PlatinumTools.ConvertToUnit(calibration.accelerationTime, Units.Instance._01s)));
                pack.Add(new Data(51, PlatinumTools.ConvertToUnit(calibration.decelerationTime, Units.Instance._01s)));
            }
            this.sendPacket(pack.getBytes(), 128);
        }
        /// <summary>
        /// Uses the lifter codes 19 to 22 and 27, with speeds in _01mmPs.
        /// </summary>
        public void setLifterRampsSpeedsCalibration(BrushlessLifterCalibration calibration)
        {
            SetPacket pack = new SetPacket(52, 3);

            pack.Add(new Data(19, PlatinumTools.ConvertToUnit(calibration.maxJogSpeedManual, Units.Instance._01mmPs)));
            pack.Add(new Data(27, calibration.maxKeyboardSpeedAuto));
            if (!Convert.ToBoolean(this.myApp.settings.PositiveTiltingClockwise))
            {
                pack.Add(new Data(20, PlatinumTools.ConvertToUnit(calibration.maxJogSpeedAuto, Units.Instance._01mmPs)));
                pack.Add(new Data(21, PlatinumTools.ConvertToUnit(calibration.accelerationTime, Units.Instance._01s)));
                pack.Add(new Data(22, PlatinumTools.ConvertToUnit(calibration.decelerationTime, Units.Instance._01s)));
            }
            this.sendPacket(pack.getBytes(), 128);
        }
        /// <summary>
        /// Uses the tilting codes 28 to 31 and 36.
        /// </summary>
        public void setTiltingRampsSpeedsCalibration(BrushlessCalibration calibration)
        {
            SetPacket pack = new SetPacket(52, 3);

            pack.Add(new Data(28, PlatinumTools.ConvertToUnit(calibration.maxJogSpeedManual, Units.Instance._01degPs)));
            pack.Add(new Data(36, calibration.maxKeyboardSpeedAuto));
            if (!Convert.ToBoolean(this.myApp.settings.PositiveTiltingClockwise))
            {
                pack.Add(new Data(29, PlatinumTools.ConvertToUnit(calibration.maxJogSpeedAuto, Units.Instance._01degPs)));
                pack.Add(new Data(30, PlatinumTools.ConvertToUnit(calibration.accelerationTime, Units.Instance._01s)));
                pack.Add(new Data(31, PlatinumTools.ConvertToUnit(calibration.decelerationTime, Units.Instance._01s)));
            }
            this.sendPacket(pack.getBytes(), 128);
        }
        /// <summary>
        /// Sends no keyboard speed; the flat panel uses only codes 67 to 70.
        /// </summary>
        public void setFlatPanelRampsSpeedsCalibration(BrushlessCalibration calibration)
        {
            SetPacket pack = new SetPacket(52, 3);

            pack.Add(new Data(67, PlatinumTools.ConvertToUnit(calibration.maxJogSpeedManual, Units.Instance._01mmPs)));
            if (!Convert.ToBoolean(this.myApp.settings.PositiveTiltingClockwise))
            {
                pack.Add(new Data(68, PlatinumTools.ConvertToUnit(calibration.maxJogSpeedAuto, Units.Instance._01mmPs)));
                pack.Add(new Data(69, PlatinumTools.ConvertToUnit(calibration.accelerationTime, Units.Instance._01s)));
                pack.Add(new Data(70, PlatinumTools.ConvertToUnit(calibration.decelerationTime, Units.Instance._01s)));
            }
            this.sendPacket(pack.getBytes(), 128);
        }
        /// <summary>
        /// The keyboard speed, code 8, is added before the manual speed, code 0. The automatic
        /// values use codes 1 to 3.
        /// </summary>
        public void setLongitudinalPanelRampsSpeedsCalibration(LongitudinalPanelCalibration calibration)
        {
            SetPacket pack = new SetPacket(52, 3);

            pack.Add(new Data(8, calibration.maxKeyboardSpeedAuto));
            pack.Add(new Data(0, PlatinumTools.ConvertToUnit(calibration.maxJogSpeedManual, Units.Instance._01mmPs)));
            if (!Convert.ToBoolean(this.myApp.settings.PositiveTiltingClockwise))
            {
                pack.Add(new Data(1, PlatinumTools.ConvertToUnit(calibration.maxJogSpeedAuto, Units.Instance._01mmPs)));
                pack.Add(new Data(2, PlatinumTools.ConvertToUnit(calibration.accelerationTime, Units.Instance._01s)));
                pack.Add(new Data(3, PlatinumTools.ConvertToUnit(calibration.decelerationTime, Units.Instance._01s)));
            }
            this.sendPacket(pack.getBytes(), 128);
        }
    }

}
