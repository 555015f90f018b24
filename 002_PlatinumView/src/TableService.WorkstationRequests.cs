/*
 * Handles requests from the two workstation links (BELVEVEX and the Rennoto/WS protocol) and turns
 * them into table actions. Incoming protocol events land in the private handlers here. Each
 * handler first checks one of the canProcess… gates, then acknowledges, refuses or answers, and
 * either moves the table through Restore… events or replies straight away. Answers that running
 * processes wait for are posted to myProcessManager by numeric code. Shared state (lastCMTAPR,
 * myLastTablePositions, grid state, cached WS snapshots) links a request to its later answer. The
 * file also builds the composite step queues for the workstation subscription handshake and the
 * tomosynthesis metadata retry.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;

namespace PlatinumView
{
    public partial class TableService
    {
        /// <summary>
        /// Ends the running process chain before a new positioning request takes over, re-enables
        /// the exam and stitching features that a running process may have disabled, and then
        /// raises ProcessInterruption. Any exception is only logged, so callers go on with their
        /// own handling even if the reset failed.
        /// </summary>
        private void resetProcesses()
        {
            try
            {
                List<PlatinumProcess> list = new List<PlatinumProcess>();
                list.Add(this.myAPRTestProcessManager);
                // The APR test process manager is passed in its own list together with the cancel
                // flag, so endOfProcess gets that manager alongside the main chain.
                this.myProcessManager.endOfProcess(true, list);
                this.forbidExamsPrepPressStitching(false);
                this.stitchingCassetteExposuresAllowed(true);
                if (this.ProcessInterruption != null)
                {
                    this.ProcessInterruption(this, new EventArgs());
                }
            }
            catch (Exception exception)
            {
                this.myLogs.addLogEntry("Unable to reset processes - " + PlatinumTools.getEntireExceptionMessage(exception), 1);
            }
        }

        /// <summary>
        /// Handles a BELVEVEX table positioning request. It refuses with busy when the table cannot
        /// take an APR. Otherwise it resets the running processes, normalises the tilt sign and
        /// then either stores the request for a later move or reports success at once.
        /// </summary>
        private void BELVEVEXSetsTablePosition(object sender, ObjectEventArgs<TableConfiguration> e)
        {
            try
            {
                if (!this.canProcessTableAPR())
                {
                    this.myBELVEVEXProtocol.sendBusy();
                }
                else
                {
                    this.resetProcesses();
                    // The tilt is forced negative when InvertColumn and PositiveTiltingClockwise
                    // are equal (both false or both true). For example, 15 becomes -15 and -15
                    // stays -15. When only one setting is true, the value is left as sent. A
                    // missing tilt is never touched.
                    if (e.myParam.tiltingValue.HasValue && ((!Convert.ToBoolean(this.myApp.settings.InvertColumn) && !Convert.ToBoolean(this.myApp.settings.PositiveTiltingClockwise)) || (Convert.ToBoolean(this.myApp.settings.InvertColumn) && Convert.ToBoolean(this.myApp.settings.PositiveTiltingClockwise))))
                    {
                        e.myParam.tiltingValue = new double?(-Math.Abs(Convert.ToDouble(e.myParam.tiltingValue)));
                    }
                    // When a move is needed, only an ack is sent here, and the request is kept in
                    // lastCMTAPR until the grid answer arrives in BELVEVEXRequiresAGrid. When no
                    // move is needed, the ack and a success result are sent together.
                    if (!this.isAlreadyInPosition(e.myParam))
                    {
                        this.lastCMTAPR = e.myParam;
                        this.myBELVEVEXProtocol.sendAck();
                    }
                    else
                    {
                        this.myBELVEVEXProtocol.sendAck();
                        this.myBELVEVEXProtocol.sendSetPositionResult(true);
                    }
                }
            }
            catch (Exception exception)
            {
                // Any failure still answers busy, so the BELVEVEX peer always gets a reply to its
                // request.
                this.myBELVEVEXProtocol.sendBusy();
                this.myLogs.addLogEntry("Unknown BELVEVEX set position error - " + PlatinumTools.getEntireExceptionMessage(exception), 1);
            }
        }

        /// <summary>
        /// Stores both revisions reported by the workstation and forwards the packet to
        /// subscribers. It then replies with this side's revisions, so each revision packet
        /// received is answered.
        /// </summary>
        private void WSFiredRevisions(object sender, ObjectEventArgs<WorkstationRevisions> e)
        {
            this.myWorkstationRevisions.ProtocolRevision = e.myParam.ProtocolRevision;
            this.myWorkstationRevisions.WorkstationRevision = e.myParam.WorkstationRevision;
            if (this.WorkstationInformationPacketReceived != null)
            {
                this.WorkstationInformationPacketReceived(this, e);
            }
            this.myRennotoProtocol.sendRevisions();
        }

        /// <summary>
        /// Runs the WS subscription handshake as a three-step composite process. Each step either
        /// sends one query and registers the single answer code it waits for, or skips ahead with
        /// next() when forwarding info says the query is not wanted.
        /// </summary>
        private void WSFiredSubscriptionPacket(object sender, EventArgs e)
        {
            Queue<PlatinumProcess.Execute> queue = new Queue<PlatinumProcess.Execute>();
            queue.Enqueue(delegate
            {
                // Step one asks for image flips only when flips are forwarded.
                // resetPossibleAnswers clears earlier expectations so that only answer 0x36 can
                // advance the process.
                if (this.myRennotoProtocol.myForwardingInfos.hasToForwardFlips)
                {
                    this.myRennotoWSProcessManager.resetPossibleAnswers();
                    this.myRennotoWSProcessManager.addPossibleAnswer(0x36);
                    this.myRennotoProtocol.sendGetIRM();
                }
                else
                {
                    this.myRennotoWSProcessManager.next();
                }
            });
            queue.Enqueue(delegate
            {
                // Step two asks whether exposures are allowed, expecting answer 0x35, and only
                // when forwarding info says that query can be made.
                if (this.myRennotoProtocol.myForwardingInfos.canQueryExposuresAllowed)
                {
                    this.myRennotoWSProcessManager.resetPossibleAnswers();
                    this.myRennotoWSProcessManager.addPossibleAnswer(0x35);
                    this.myRennotoProtocol.sendGetExposuresAllowed();
                }
                else
                {
                    this.myRennotoWSProcessManager.next();
                }
            });
            // The last step marks the Rennoto link open and raises the connection-established
            // event, but only on the first handshake, while isWSConnectionInitiated is still
            // false. It ends the process in every case.
            queue.Enqueue(delegate
            {
                if (!this.isWSConnectionInitiated())
                {
                    this.areRennotoCommunicationsClosed = false;
                    Console.WriteLine("WS process communication opened");
                    this.myLogs.addLogEntry("WS communication established (process)", 6);
                    if (this.belvevexSocketConnexionEstablishedHandlers != null)
                    {
                        this.belvevexSocketConnexionEstablishedHandlers(this, new EventArgs());
                    }
                }
                this.myRennotoWSProcessManager.endOfProcess();
            });
            // The completion callback is empty: whether the process is cancelled or finishes,
            // nothing else happens here.
            this.myRennotoWSProcessManager.executeCompositeCommands(queue, "WSFiredSubscriptionPacket (Table)", cancelled => { });
        }

        private void newPatientProcessed(object sender, EventArgs e)
        {
            if (this.NewPatientProcessed != null)
            {
                this.NewPatientProcessed(this, new EventArgs());
            }
        }

        /// <summary>
        /// Posts answer 0x35 so a process step that registered for it can continue.
        /// </summary>
        private void WSAnswerReceived(object sender, EventArgs e)
        {
            this.myProcessManager.newAnswerReceived(0x35, true, true);
        }

        /// <summary>
        /// Replies with the cached WS position snapshot only when one exists and the process
        /// connection is initiated. Otherwise it sends acknowledge code 2, as the other WS query
        /// handlers do when data is not available.
        /// </summary>
        private void WSAsksForpositions(object sender, EventArgs e)
        {
            if ((this.myLastWSTablePositions != null) && this.isProcessConnectionInitiated())
            {
                this.myRennotoProtocol.sendCurrentTablePositions(this.myLastWSTablePositions, true);
            }
            else
            {
                this.myRennotoProtocol.sendAcknowledge(2);
            }
        }

        /// <summary>
        /// Generator data is sent only when the generator is connected and a last reading is
        /// cached. Otherwise acknowledge code 2 is sent.
        /// </summary>
        private void WSAsksForGeneratorInformation(object sender, EventArgs e)
        {
            if (this.myGeneratorManager.isConnected() && (this.myLastGeneratorInformation != null))
            {
                this.myRennotoProtocol.sendLastGeneratorInformation(this.myLastGeneratorInformation.exposureTime, this.myLastGeneratorInformation.generatorStatus, this.myLastGeneratorInformation.prepPressed);
            }
            else
            {
                this.myRennotoProtocol.sendAcknowledge(2);
            }
        }

        /// <summary>
        /// Posts answer 0x48 before passing the exposure permission to the table protocol, so a
        /// waiting step is released whatever the flag value is.
        /// </summary>
        private void WSAllowsExposures(object sender, BoolEventArgs e)
        {
            this.myProcessManager.newAnswerReceived(0x48, false);
            this.myProtocol.WSAllowsExposures(e.myParam);
        }

        private void WSAsksForDetector(object sender, EventArgs e)
        {
            if (this.myGeneratorManager.isConnected() && this.isProcessConnectionInitiated() && this.currentImagerType.HasValue)
            {
                // The detector reply is a single flag: true only when currentImagerType is 2. A
                // null imager type never reaches this line because the guard above rejects it.
                bool param = this.currentImagerType == 2;
                this.myRennotoProtocol.sendLastDetectorInformation(param);
            }
            else
            {
                this.myRennotoProtocol.sendAcknowledge(2);
            }
        }

        /// <summary>
        /// Reports the outcome of a WS-driven protocol run, but only when this side may start WS
        /// packets and the Rennoto protocol exists. Otherwise the result is dropped without notice.
        /// </summary>
        public void sendProtocolExecutionResult(bool? tableHasFailed, bool geneHasFailed)
        {
            if (this.isAllowedToInitiateWSPacket() && (this.myRennotoProtocol != null))
            {
                this.myRennotoProtocol.sendSetPositionResult(tableHasFailed, new bool?(geneHasFailed));
            }
        }

        /// <summary>
        /// Handles a WS request to load an acquisition protocol. Acknowledge codes depend on how
        /// far it gets: 0 once the protocol is found, 1 when the lookup throws, 2 when the gate
        /// refuses or an unexpected error occurs. Each inner path returns early so the refusal code
        /// at the bottom runs only when canProcessWSProtocol is false.
        /// </summary>
        private void WSSetsProtocol(object sender, ObjectEventArgs<RequiredProtocolSettings> e)
        {
            try
            {
                if (this.canProcessWSProtocol())
                {
                    this.resetProcesses();
                    try
                    {
                        // A protocol ID that cannot be converted or found throws into the outer
                        // catch, which answers 1 and raises the ET163 unresettable error.
                        Protocol newProtocol = this.myConn.getProtocolByID(Convert.ToInt32(e.myParam.protocolID));
                        RequiredProtocol argument = new RequiredProtocol(newProtocol, e.myParam.patientType);
                        // The acknowledge goes out before RestoreWSProtocol is raised, so the
                        // workstation hears that the request was accepted even if restoring then
                        // fails.
                        this.myRennotoProtocol.sendAcknowledge(0);
                        try
                        {
                            if (this.RestoreWSProtocol != null)
                            {
                                this.RestoreWSProtocol(this, new ObjectEventArgs<RequiredProtocol>(argument));
                            }
                            return;
                        }
                        catch (Exception)
                        {
                            // A handler failure while restoring is reported as a set-position
                            // result with both flags true, and no second acknowledge is sent.
                            this.myRennotoProtocol.sendSetPositionResult(new bool?(true), new bool?(true));
                            return;
                        }
                    }
                    catch (Exception)
                    {
                        this.myRennotoProtocol.sendAcknowledge(1);
                        if (this.unresettableErrorHandlers != null)
                        {
                            this.unresettableErrorHandlers(this, new StringEventArgs("ET163 : " + this.myApp.myLanguageSettings.traductions.wrongWSProtocolID));
                        }
                        return;
                    }
                }
                // The refusal path answers 2 and raises a table warning so the operator sees why
                // the WS protocol was not applied.
                this.myRennotoProtocol.sendAcknowledge(2);
                if (this.tableWarningHandlers != null)
                {
                    this.tableWarningHandlers(this, new StringEventArgs("WT125 : " + this.myApp.myLanguageSettings.traductions.tableWarning117));
                }
            }
            catch (Exception ex)
            {
                this.myRennotoProtocol.sendAcknowledge(2);
                this.myLogs.addLogEntry("Unknown WS set position error - " + PlatinumTools.getEntireExceptionMessage(ex), 1);
            }
        }

        /// <summary>
        /// Handles a WS request to move the table to a stored APR, given by numeric ID. The ID is
        /// turned into a string for the lookup. An unknown ID answers 1 with the ET163 error. A
        /// known one answers 0 and then either reports the table already in place or asks for the
        /// move.
        /// </summary>
        private void WSSetsTablePosition(object sender, ObjectEventArgs<uint> e)
        {
            try
            {
                if (this.canProcessTableAPR())
                {
                    this.resetProcesses();
                    // A null result means no stored table APR has this ID. That path is reported
                    // rather than thrown.
                    TableConfiguration argument = this.myConn.getTableAPRByID(e.myParam.ToString());
                    if (argument == null)
                    {
                        this.myRennotoProtocol.sendAcknowledge(1);
                        if (this.unresettableErrorHandlers != null)
                        {
                            this.unresettableErrorHandlers(this, new StringEventArgs("ET163 : " + this.myApp.myLanguageSettings.traductions.wrongWSProtocolID));
                        }
                    }
                    else
                    {
                        this.myRennotoProtocol.sendAcknowledge(0);
                        if (this.isAlreadyInPosition(argument))
                        {
                            // When no move is needed, the result is sent at once with the first
                            // flag false and no second flag.
                            this.myRennotoProtocol.sendSetPositionResult(new bool?(false), null);
                        }
                        else if (this.RestoreWSAPR != null)
                        {
                            // The move itself is delegated to RestoreWSAPR, with 3 passed as the
                            // sender. If no handler is attached, nothing moves and no result is
                            // sent.
                            this.RestoreWSAPR(3, new ObjectEventArgs<TableConfiguration>(argument));
                        }
                    }
                }
                else
                {
                    this.myRennotoProtocol.sendAcknowledge(2);
                }
            }
            catch (Exception ex)
            {
                this.myRennotoProtocol.sendAcknowledge(2);
                this.myLogs.addLogEntry("Unknown WS set position error - " + PlatinumTools.getEntireExceptionMessage(ex), 1);
            }
        }

        /// <summary>
        /// Compares two axis values in a common unit with a tolerance below 1.0. Values of
        /// different unit categories never match. Category 1 is converted to
        /// Units.Instance._01degrees, and every other category to centimetres.
        /// </summary>
        private static bool isInSamePosition(UnitValue a, UnitValue b)
        {
            if (a.unit.myCathegory == b.unit.myCathegory)
            {
                double valueA;
                double valueB;
                if (a.unit.myCathegory == 1)
                {
                    valueA = PlatinumTools.ConvertToUnit(a, Units.Instance._01degrees, 1);
                    valueB = PlatinumTools.ConvertToUnit(b, Units.Instance._01degrees, 1);
                }
                else
                {
                    valueA = PlatinumTools.ConvertToUnit(a, Units.Instance.cm, 1);
                    valueB = PlatinumTools.ConvertToUnit(b, Units.Instance.cm, 1);
                }
                // For example, 100 mm and 105 mm become 10.0 and 10.5 cm. The difference of 0.5 is
                // below 1.0, so they count as the same position. 100 mm and 112 mm differ by 1.2
                // cm and do not match.
                return (Math.Abs(valueA - valueB) < 1.0);
            }
            return false;
        }

        /// <summary>
        /// Returns true only when every axis set in the request matches the last measured table
        /// positions within isInSamePosition's tolerance. Null fields are skipped, so a request
        /// with no axes set and unknown alignment counts as already in position. Lengths are read
        /// as millimetres, and tube and tilt as degrees.
        /// </summary>
        public bool isAlreadyInPosition(TableConfiguration tc)
        {
            bool inPosition = true;
            if (tc.column.HasValue && !isInSamePosition(this.myLastTablePositions.Column, new UnitValue(Convert.ToDouble(tc.column), Units.Instance.mm)))
            {
                inPosition = false;
            }
            if (tc.lifterValue.HasValue && !isInSamePosition(this.myLastTablePositions.lifter, new UnitValue(Convert.ToDouble(tc.lifterValue), Units.Instance.mm)))
            {
                inPosition = false;
            }
            if (tc.panelHF.HasValue && !isInSamePosition(this.myLastTablePositions.panelHF, new UnitValue(Convert.ToDouble(tc.panelHF), Units.Instance.mm)))
            {
                inPosition = false;
            }
            if (tc.focal.HasValue && !isInSamePosition(this.myLastTablePositions.focal, new UnitValue(Convert.ToDouble(tc.focal), Units.Instance.mm)))
            {
                inPosition = false;
            }
            if (tc.tube.HasValue && !isInSamePosition(this.myLastTablePositions.tube, new UnitValue(Convert.ToDouble(tc.tube), Units.Instance.degrees)))
            {
                inPosition = false;
            }
            if (tc.tiltingValue.HasValue && !isInSamePosition(this.myLastTablePositions.tilting, new UnitValue(Convert.ToDouble(tc.tiltingValue), Units.Instance.degrees)))
            {
                inPosition = false;
            }
            if (tc.panelIO.HasValue && !isInSamePosition(this.myLastTablePositions.panelIO, new UnitValue(Convert.ToDouble(tc.panelIO), Units.Instance.mm)))
            {
                inPosition = false;
            }
            if (tc.transversalCollimator.HasValue && !isInSamePosition(this.myLastTablePositions.ColCross, new UnitValue(Convert.ToDouble(tc.transversalCollimator), Units.Instance.mm)))
            {
                inPosition = false;
            }
            if (tc.longitudinalCollimator.HasValue && !isInSamePosition(this.myLastTablePositions.ColLong, new UnitValue(Convert.ToDouble(tc.longitudinalCollimator), Units.Instance.mm)))
            {
                inPosition = false;
            }
            // Alignment must disagree with the direct mode flag: a non-direct request needs the
            // table aligned, and a direct request needs it not aligned. When alignment is unknown,
            // this check is skipped.
            if (this.isTableAligned.HasValue && ((!tc.directMode && !Convert.ToBoolean(this.isTableAligned)) || (tc.directMode && Convert.ToBoolean(this.isTableAligned))))
            {
                inPosition = false;
            }
            return inPosition;
        }

        public bool isTableActive()
        {
            return Convert.ToBoolean(this.isActive);
        }

        /// <summary>
        /// Gate for table APR requests from either workstation. Besides the checks shared with the
        /// other gates, it also rejects requests while suspension is used, while BypassCMTAPR is
        /// set, or while tomography or stitching is running. A missing interface rejects
        /// everything.
        /// </summary>
        private bool canProcessTableAPR()
        {
            if (this.myInterface == null)
            {
                return false;
            }
            int status = this.myInterface.getStatus();
            // Every condition must hold. Interface status 6 alone is enough to refuse.
            return (((((((status != 6) && this.myInterface.IsVisible) && (!this.areCommunicationsClosed && !this.suspensionUsed)) && (!this.emergencyButtonPressed && !Convert.ToBoolean(this.myApp.settings.BypassCMTAPR))) && !this.isTomographyRunning()) && !this.myInterface.isStitchingRunning()) ? 1 : 0) != 0;
        }

        private bool canProcessBELVEVEXSpecialExams()
        {
            if (this.myInterface == null)
            {
                return false;
            }
            int status = this.myInterface.getStatus();
            return ((((status != 6) && this.myInterface.IsVisible) && (!this.areCommunicationsClosed && !this.suspensionUsed)) && !this.emergencyButtonPressed);
        }

        /// <summary>
        /// Unlike the APR gate, this one ignores suspension and BypassCMTAPR but requires the
        /// generator to be connected, since a protocol also configures exposures.
        /// </summary>
        private bool canProcessWSProtocol()
        {
            if (this.myInterface == null)
            {
                return false;
            }
            int status = this.myInterface.getStatus();
            return ((((((status != 6) && this.myInterface.IsVisible) && !this.areCommunicationsClosed) && (GeneratorService.Instance.isConnected() && !this.emergencyButtonPressed)) && !this.isTomographyRunning()) && !this.myInterface.isStitchingRunning());
        }

        /// <summary>
        /// Collimator APR requests are blocked by the BypassBELVEVEXColliAPR setting and by
        /// stitching, but not by tomography.
        /// </summary>
        public bool canProcessBELVEVEXCollimatorAPR()
        {
            if (this.myInterface == null)
            {
                return false;
            }
            int status = this.myInterface.getStatus();
            return ((((((status != 6) && this.myInterface.IsVisible) && !this.areCommunicationsClosed) && (!this.emergencyButtonPressed && !this.suspensionUsed)) && !Convert.ToBoolean(this.myApp.settings.BypassBELVEVEXColliAPR)) && !this.myInterface.isStitchingRunning());
        }

        /// <summary>
        /// The filter gate is the loosest of these checks: status, visibility, open communications,
        /// no emergency stop and no suspension.
        /// </summary>
        public bool canProcessBELVEVEXCollimatorFilter()
        {
            if (this.myInterface == null)
            {
                return false;
            }
            int status = this.myInterface.getStatus();
            return ((((status != 6) && this.myInterface.IsVisible) && !this.areCommunicationsClosed) && (!this.emergencyButtonPressed && !this.suspensionUsed));
        }

        /// <summary>
        /// The set of axis positions is copied to an array in the set's own enumeration order.
        /// Requests that fail the gate are dropped without any reply.
        /// </summary>
        private void BELVEVEXSetsCollimatorPosition(object sender, HashSetArgs<AxisPositions> e)
        {
            if (this.canProcessBELVEVEXCollimatorAPR())
            {
                this.setCollimatorPosition(e.myParam.ToArray<AxisPositions>());
            }
        }

        private void BELVEVEXSetsCollimatorFilter(object sender, IntEventArgs e)
        {
            if (this.canProcessBELVEVEXCollimatorFilter())
            {
                this.myProtocol.setCollimatorFilter(e.myParam);
            }
        }

        public bool areJoysticksReleased()
        {
            return this.myProtocol.areJoysticksReleased();
        }

        public bool isTomographyRunning()
        {
            return this.tomoRunning;
        }

        /// <summary>
        /// Completes a BELVEVEX positioning request that BELVEVEXSetsTablePosition left pending.
        /// The stored configuration is merged with the grid flag, RestoreCMTAPR is raised and the
        /// pending request is cleared, so each request is used once. With no pending request, or
        /// with communications closed, only the grid flag is sent on, with a null configuration.
        /// </summary>
        private void BELVEVEXRequiresAGrid(object sender, BoolEventArgs e)
        {
            if ((this.lastCMTAPR != null) && !this.areCommunicationsClosed)
            {
                // Overrides are cleared before the move is requested, and only on the path that
                // carries a stored position.
                this.myBELVEVEXProtocol.setOverrideGetValues(null, null);
                CMTAPR argument = new CMTAPR(this.lastCMTAPR, e.myParam);
                if (this.RestoreCMTAPR != null)
                {
                    this.RestoreCMTAPR(this, new ObjectEventArgs<CMTAPR>(argument));
                }
                this.lastCMTAPR = null;
            }
            else
            {
                CMTAPR cmta = new CMTAPR(null, e.myParam);
                if (this.RestoreCMTAPR != null)
                {
                    this.RestoreCMTAPR(this, new ObjectEventArgs<CMTAPR>(cmta));
                }
            }
            // An ack is sent on both paths, so every grid answer is acknowledged.
            this.myBELVEVEXProtocol.sendAck();
        }

        /// <summary>
        /// Flips from BELVEVEX are acknowledged and applied only while the table link is open.
        /// Otherwise the reply is busy and the flips are not applied.
        /// </summary>
        private void BELVEVEXSetsIRM(object sender, ObjectEventArgs<ImageFlips> e)
        {
            if (!this.areCommunicationsClosed)
            {
                this.myBELVEVEXProtocol.sendAck();
                ImageFlips param = e.myParam;
                this.myProtocol.setImageFlip(param.horizontalInversion, param.verticalInversion);
            }
            else
            {
                this.myBELVEVEXProtocol.sendBusy();
            }
        }

        private void WSSetsIRM(object sender, ObjectEventArgs<ImageFlips> e)
        {
            // Answer 0x36 is posted before anything else, even when communications are closed, so
            // a step waiting for it is always released.
            this.myProcessManager.newAnswerReceived(0x36, false);
            if (!this.areCommunicationsClosed)
            {
                // Acknowledges go out only while typeBeingProcessed is 1. For any other type, the
                // flips are applied without a reply.
                if (this.myRennotoProtocol.typeBeingProcessed == 1)
                {
                    this.myRennotoProtocol.sendAcknowledge(0);
                }
                ImageFlips param = e.myParam;
                this.myProtocol.setImageFlip(param.horizontalInversion, param.verticalInversion);
            }
            else
            {
                if (this.myRennotoProtocol.typeBeingProcessed == 1)
                {
                    this.myRennotoProtocol.sendAcknowledge(2);
                }
            }
        }

        public ImageFlips getCurrentImageFlips()
        {
            return this.myImageFlips;
        }

        /// <summary>
        /// The lock serialises reading the field with other code that locks CurrentPositionsLock.
        /// The returned object is what myLastTablePositions refers to at that moment.
        /// </summary>
        public TablePositions getCurrentTablePositions()
        {
            lock (TableService.CurrentPositionsLock)
            {
                return this.myLastTablePositions;
            }
        }

        /// <summary>
        /// Posts answer 11 when the table reports an APR as loaded.
        /// </summary>
        private void tableAPRLoaded(object sender, EventArgs e)
        {
            this.myProcessManager.newAnswerReceived(11, true);
        }

        public void interruptScopy(bool forbid)
        {
            this.XRaysLockEnabled = forbid;
            this.updateScopyForbidden();
        }

        /// <summary>
        /// BELVEVEX takes priority over the WS link. When neither link can take the query, or the WS
        /// protocol declines it, the flip is applied locally.
        /// </summary>
        public void imageFlipQuery(bool horizontalInversion, bool verticalInversion)
        {
            if (this.isAllowedToInitiateBELVEVEXPacket() && (this.myBELVEVEXProtocol != null))
            {
                this.myBELVEVEXProtocol.IRMChanged(new ImageFlips(horizontalInversion, verticalInversion));
            }
            else if (this.isAllowedToInitiateWSPacket() && (this.myRennotoProtocol != null))
            {
                if (!this.myRennotoProtocol.IRMChanged(new ImageFlips(horizontalInversion, verticalInversion)))
                {
                    this.myProtocol.setImageFlip(horizontalInversion, verticalInversion);
                }
            }
            else
            {
                this.myProtocol.setImageFlip(horizontalInversion, verticalInversion);
            }
        }

        public void setCollimatorAutomaticMode(bool automatic)
        {
            this.myProtocol.setCollimatorAutomaticMode(automatic);
        }

        /// <summary>
        /// Maps the screen filter value to a collimator filter index from 0 to 3 by comparing it
        /// with the four configured filter settings in order. The first match wins. For example,
        /// with zeroColFilter 5 and twoColFilter 7, an input of 7 sends index 2. A value matching
        /// no setting sends nothing.
        /// </summary>
        public void setCollimatorFilter(int IHMFilter)
        {
            int? nullable = null;
            if ((IHMFilter == this.myApp.settings.zeroColFilter) && (this.myApp.settings.zeroColFilter != null))
            {
                nullable = 0;
            }
            else if ((IHMFilter == this.myApp.settings.oneColFilter) && (this.myApp.settings.oneColFilter != null))
            {
                nullable = 1;
            }
            else if ((IHMFilter == this.myApp.settings.twoColFilter) && (this.myApp.settings.twoColFilter != null))
            {
                nullable = 2;
            }
            else if ((IHMFilter == this.myApp.settings.threeColFilter) && (this.myApp.settings.threeColFilter != null))
            {
                nullable = 3;
            }
            // Unset settings never match, so nullable stays null and no command goes out.
            if (nullable.HasValue)
            {
                this.myProtocol.setCollimatorFilter(Convert.ToInt32(nullable));
            }
        }

        public void setLuminosity(bool increase)
        {
            this.myProtocol.setLuminosity(increase);
        }

        public void resetJogMovements(object sender, BoolEventArgs e)
        {
            this.myProtocol.resetJogMovements();
        }

        private void initialize(object sender, ObjectEventArgs<Main> interfc)
        {
            this.myInterface = interfc.myParam;
        }

        /// <summary>
        /// Opens the mover link only while the console is active. Startup commands are built before
        /// the connect call so they are ready once the link comes up. An inactive console is
        /// reported as a failed connection with socketConnexionFailed(false), so listeners still
        /// get an outcome.
        /// </summary>
        public void openCommunications()
        {
            if (Convert.ToBoolean(this.isActive))
            {
                if (this.myApp.PlatinumViewSocketVerboseMessages)
                {
                    Console.WriteLine("opening tableService connexions...");
                }
                this.buildStartupCommands();
                if (this.areCommunicationsClosed)
                {
                    this.myProtocol.connect(this);
                }
                else
                {
                    this.myLogs.addLogEntry("Won't open mover communications (already opened)", 6);
                }
            }
            else
            {
                this.myLogs.addLogEntry("Cannot open mover communications when the console is not active", 6);
                // Calling this while the link is already open only logs and does nothing else.
                this.socketConnexionFailed(false);
            }
        }

        public void openWorkstationCommunications()
        {
            try
            {
                ushort? workstationType = this.myApp.settings.workstationType;
                // Only one workstation link is opened: type 1 means BELVEVEX and type 3 means
                // Rennoto. An unset type opens neither.
                if (Convert.ToBoolean((workstationType.GetValueOrDefault() == 1) && workstationType.HasValue) && this.areBELVEVEXCommunicationsClosed)
                {
                    this.myBELVEVEXProtocol.connect();
                }
                else
                {
                    workstationType = this.myApp.settings.workstationType;
                    // The setting is read again for the Rennoto test. This branch is reached when
                    // the type is not 1 or when the BELVEVEX link is already open.
                    if (Convert.ToBoolean((workstationType.GetValueOrDefault() == 3) && workstationType.HasValue) && !this.areRennotoHardwareCommunicationsEstablished)
                    {
                        this.myRennotoProtocol.connect();
                    }
                }
            }
            catch (Exception exception)
            {
                this.myLogs.addLogEntry("TableService Workstation openCommunications - " + PlatinumTools.getEntireExceptionMessage(exception), 1);
            }
        }

        public void askForDeviceInformationPacket()
        {
            this.myProtocol.askForDeviceInformationPacket();
        }

        /// <summary>
        /// Replays the revisions cached by WSFiredRevisions to subscribers without querying the
        /// workstation. Before any revision packet arrives, subscribers get whatever
        /// myWorkstationRevisions holds.
        /// </summary>
        public void askForWorkstationInformationPacket()
        {
            if (this.WorkstationInformationPacketReceived != null)
            {
                this.WorkstationInformationPacketReceived(this, new ObjectEventArgs<WorkstationRevisions>(this.myWorkstationRevisions));
            }
        }

        /// <summary>
        /// Posts answer 14 first so the process waiting for device information can continue. It
        /// then stores the reported table features in the settings and forwards the packet.
        /// </summary>
        private void deviceInfoReceived(object sender, ObjectEventArgs<TableInformation> e)
        {
            this.myProcessManager.newAnswerReceived(14, false);
            TableInformation argument = e.myParam;
            SettingsConnexion connexion = new SettingsConnexion();
            connexion.updateTableInformation(argument.hasCompression, argument.hasLongitudinalPanel, argument.machineType, argument.TID, argument.usesConventionalGridSupport, argument.isOptima);
            if (this.informationPacketReceivedHandlers != null)
            {
                this.informationPacketReceivedHandlers(this, e);
            }
        }

        public byte[] getEmptyMoveJogPacket()
        {
            return this.myProtocol.getEmptyMoveJogPacket();
        }

        /// <summary>
        /// Reacts only when the grid type or the support position changes. A repeated status
        /// returns early, so the answers, the BELVEVEX notification and the event fire once per
        /// change.
        /// </summary>
        private void gridStatusReceived(object sender, ObjectEventArgs<GridStatus> e)
        {
            int type = e.myParam.type;
            int position = e.myParam.position;

            bool changed = (type != myGridInformation) || (position != myGridSupportState);
            if (!changed)
            {
                return;
            }

            this.myGridInformation = type;
            this.myGridSupportState = position;

            // Which answer code a position posts depends on the machine. Type 1 without the
            // conventional support maps positions 0 and 1. Other machines, except type 3, map
            // positions 4 and 5. Type 3 posts no answer.
            if (Convert.ToUInt16(myApp.settings.MachineType) == 1 && !Convert.ToBoolean(myApp.settings.usesConventionalGridSupport))
            {
                if (myGridSupportState == 0)
                {
                    //secure board disinserted is 0
                    myProcessManager.newAnswerReceived(81, true);
                }
                else if (myGridSupportState == 1)
                {
                    //secure board inserted is 1
                    myProcessManager.newAnswerReceived(82, true);
                }
            }
            else if (Convert.ToUInt16(myApp.settings.MachineType) != 3)
            {
                if (myGridSupportState == 4)
                {
                    //ulr only is 4
                    myProcessManager.newAnswerReceived(83, true);
                }
                else if (myGridSupportState == 5)
                {
                    //ulr + grid is 5
                    myProcessManager.newAnswerReceived(84, true);
                }
            }
            // Positions 2 and 3 leave gridInserted at its previous value and raise no event.
            if (((myGridSupportState != 2) && (myGridSupportState != 3)))
            {
                gridInserted = false;
                // Grid presence is derived per machine. Type 2, and type 1 with the conventional
                // support, use position 4. Type 3 uses only a non-zero grid type. All other
                // machines need position 0 and a non-zero grid type. For example, type 3 with grid
                // type 2 at position 1 gives true.
                if ((Convert.ToUInt16(myApp.settings.MachineType) == 1 && Convert.ToBoolean(myApp.settings.usesConventionalGridSupport) || Convert.ToUInt16(myApp.settings.MachineType) == 2))
                {
                    gridInserted = (myGridSupportState == 4);
                }
                else if (Convert.ToUInt16(myApp.settings.MachineType) == 3)
                {
                    gridInserted = (myGridInformation != 0);
                }
                else
                {
                    gridInserted = ((myGridSupportState == 0) && (myGridInformation != 0));
                }
                // Only machine type 1 reports the grid state to BELVEVEX.
                if (Convert.ToUInt16(myApp.settings.MachineType) == 1)
                {
                    this.sendBELVEVEXGridStatus(Convert.ToBoolean(gridInserted));
                }
                if (this.gridStatusEventHandlers != null)
                {
                    this.gridStatusEventHandlers(this, e);
                }
            }
        }

        /// <summary>
        /// Throws when no grid status has yet set gridInserted. Callers must be ready for that
        /// before the first status arrives.
        /// </summary>
        public bool isGridUsed()
        {
            if (this.gridInserted.HasValue)
            {
                return Convert.ToBoolean(this.gridInserted);
            }
            throw new Exception();
        }

        /// <summary>
        /// Each table position update refreshes the WS snapshot that WSAsksForpositions replies
        /// with, while WS packets are allowed. It pushes the snapshot only when forwarding is
        /// requested. Answer 38 is posted in every case.
        /// </summary>
        private void TableInformationUpdated(object sender, EventArgs e)
        {
            if (this.isAllowedToInitiateWSPacket())
            {
                WSTablePositions currentPos = new WSTablePositions(this.myLastTablePositions);
                currentPos.ColFilter = Convert.ToUInt16(this.myCollimatorFilterID);
                // In this snapshot the grid counts as inserted only at support position 4,
                // whatever grid presence the machine-specific logic in gridStatusReceived
                // computed.
                currentPos.gridInserted = this.myGridSupportState == 4;
                this.myLastWSTablePositions = currentPos;
                if (this.myRennotoProtocol.myForwardingInfos.hasToForwardPositions)
                {
                    this.myRennotoProtocol.sendCurrentTablePositions(currentPos, false);
                }
            }

            this.myProcessManager.newAnswerReceived(38, true);
        }

        /// <summary>
        /// Builds the metadata retry steps run on toUse: download tomos.txt, convert it to XML,
        /// upload the XML, then end. Each transfer runs as an inner process under toUse, so it has
        /// its own step queue and answers.
        /// </summary>
        private Queue<PlatinumProcess.Execute> getTomosynthesisRetryProcess(PlatinumProcess toUse)
        {
            string currentDirectory = PlatinumTools.getCurrentDirectory();
            // Both paths are fixed once, when the queue is built, so every step and the final
            // cleanup use the same file names.
            string xmlFile = currentDirectory + @"\tomos_" + Logs.getTomosHour() + ".xml";
            string txtFile = currentDirectory + @"\tomos.txt";
            Queue<PlatinumProcess.Execute> queue = new Queue<PlatinumProcess.Execute>();
            queue.Enqueue(delegate
            {
                PlatinumProcess innerProcess = new PlatinumProcess(false);
                Queue<PlatinumProcess.Execute> innerProcess_innerQueue = this.getTomosynthesisRetryProcessDownload(innerProcess);
                this.myProcessManager.executeInnerProcess(innerProcess_innerQueue, innerProcess, "getTomosynthesisRetryProcess - inner download retry process", toUse, true, innerProcess.getEndProcess());
            });
            queue.Enqueue(delegate
            {
                toUse.resetPossibleAnswers();
                try
                {
                    //We create a usable XML file from the downloaded file
                    PlatinumTools.convertMetadataToXML(txtFile, xmlFile);
                    // Conversion succeeded, so the upload step can run.
                    toUse.next();
                }
                catch (Exception)
                {
                    //if the metadata file is malformed, end process
                    string newMetaFile = currentDirectory + @"\tomosMalformed_" + Logs.getHour() + ".txt";
                    Console.WriteLine("Unable to convert metadata to XML - The exam is now being cancelled...");
                    this.myLogs.addLogEntry("Unable to convert metadata to XML - The exam is now being cancelled... Saving metadata file to " + newMetaFile, 6);
                    // The unparsable text file is kept under a new name before the exam is
                    // cancelled, because the cleanup at the end of the process deletes tomos.txt.
                    FileInfo metaDataToFix = new FileInfo(txtFile);
                    if (metaDataToFix.Exists)
                    {
                        metaDataToFix.CopyTo(newMetaFile, true);
                    }
                    if (this.unresettableErrorHandlers != null)
                        this.unresettableErrorHandlers(this, new StringEventArgs("ET182 : " + this.myApp.myLanguageSettings.traductions.MetadataProcessingError));
                    // Ending with the cancel flag skips the upload step.
                    toUse.endOfProcess(true);
                }
            });
            queue.Enqueue(delegate
            {
                toUse.resetPossibleAnswers();
                PlatinumProcess innerProcess = new PlatinumProcess(false);
                Queue<PlatinumProcess.Execute> innerProcess_innerQueue = this.getTomosynthesisRetryProcessUpload(innerProcess, xmlFile);
                this.myProcessManager.executeInnerProcess(innerProcess_innerQueue, innerProcess, "getTomosynthesisRetryProcess - inner upload retry process", toUse, true, innerProcess.getEndProcess());
            });
            queue.Enqueue(delegate
            {
                toUse.endOfProcess();
            });
            // Cleanup runs when the process ends and ignores the cancel flag, so both temporary
            // files are deleted after success, after cancellation and after a failed conversion.
            toUse.nextProcessEnd = delegate(bool cancelled)
            {
                //we remove temporal files
                PlatinumTools.deleteFile(xmlFile);
                PlatinumTools.deleteFile(txtFile);
                Console.WriteLine("Temp tomos files succesfully deleted!");
            };
            return queue;
        }

        /// <summary>
        /// Single-step download process. A failed download does not advance: the step registers
        /// answers 75 and 74 and raises ET181, so what happens next depends on which answer the
        /// process manager receives.
        /// </summary>
        private Queue<PlatinumProcess.Execute> getTomosynthesisRetryProcessDownload(PlatinumProcess toUse)
        {
            Queue<PlatinumProcess.Execute> queue = new Queue<PlatinumProcess.Execute>();
            queue.Enqueue(delegate
            {
                toUse.resetPossibleAnswers();
                // Answer 74 is checked before any download attempt, so a stop request ends the
                // inner process cancelled without touching FTP.
                if (toUse.getAnswer(74)) //this one is asking to stop
                {
                    Console.WriteLine("User stopped tomosynthesis metadata download retries - The exam is now being cancelled...");
                    this.myLogs.addLogEntry("User stopped tomosynthesis metadata download retries - The exam is now being cancelled...", 6);
                    toUse.endOfProcess(true);
                }
                else
                {
                    try
                    {
                        // The file is saved in the current directory, where
                        // getTomosynthesisRetryProcess expects tomos.txt. The connection is closed
                        // only after a download succeeds.
                        PlatinumTools.downloadFTPFile("tomos.txt", this.myApp.settings.FTPaxisControllerIP, Convert.ToUInt16(this.myApp.settings.FTPaxisControllerPort), this.myApp.settings.FTPaxisControllerLogin, this.myApp.settings.FTPaxisControllerPassword, PlatinumTools.getCurrentDirectory(), Convert.ToBoolean(this.myApp.settings.FTPaxisControllerPassive), Convert.ToBoolean(this.myApp.settings.FTPaxisControllerUsesSSL));
                        PlatinumTools.closeFTPConnection(this.myApp.settings.FTPaxisControllerIP, Convert.ToUInt16(this.myApp.settings.FTPaxisControllerPort), this.myApp.settings.FTPaxisControllerLogin, this.myApp.settings.FTPaxisControllerPassword, Convert.ToBoolean(this.myApp.settings.FTPaxisControllerPassive), Convert.ToBoolean(this.myApp.settings.FTPaxisControllerUsesSSL));
                        Console.WriteLine("tomos.txt file succesfully downloaded!");
                        // Ending without the cancel flag lets the outer retry process go on to the
                        // conversion step.
                        toUse.endOfProcess(false);
                    }
                    catch (Exception e)
                    {
                        toUse.addPossibleAnswer(75);
                        toUse.addPossibleAnswer(74);
                        Console.WriteLine(PlatinumTools.getEntireExceptionMessage(e));
                        this.myLogs.addLogEntry("Unable to download tomosynthesis metadata file using FTP - " + PlatinumTools.getEntireExceptionMessage(e), 1);
                        if (this.UnableDownloadingMetadata != null)
                            this.UnableDownloadingMetadata(this, new StringEventArgs("ET181 : " + this.myApp.myLanguageSettings.traductions.RetryMetadataDownload));
                    }
                }
            });
            // The inner download process needs no cleanup of its own: the temporary files are
            // deleted by the outer process.
            toUse.nextProcessEnd = delegate
            {
            };
            return queue;
        }
    }
}
