/*
 * Carries the workstation side of the BELVEVEX packet protocol as a lazily built singleton. Once
 * TableService raises ServiceSubscriptionOK, it binds to the BELVEVEXSocket singleton. Most get
 * queries are then answered at once with packets built from TableService state, or from fixed
 * values when there is no service, and set commands become events such as BELVEVEXSetPositions for
 * the rest of the application to act on. Outgoing events pass through sendSETPacket, which keeps
 * at most one packet awaiting an answer, queues up to five more and releases one per console
 * answer in BELVEVEXIsAvailable. A 500 ms single-shot timer resends the waiting packet and raises
 * ET98 after its fourth expiry, while subscription thresholds decide which moves
 * tablePositionChanged reports.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Collections;
using System.Windows.Controls;
namespace PlatinumView
{
    public class BELVEVEXWorkstationProtocolImplementation : IDisposable
    {


        #region event handlers
        /// <summary>
        /// Every event below is raised only after a null check, so raising one with no subscriber
        /// does nothing; handlers run synchronously on whichever thread called the method that
        /// raises them.
        /// </summary>
        public delegate void BELVEVEXErrorHandler(object sender, StringEventArgs e);
        public event BELVEVEXErrorHandler BELVEVEXError;
        public delegate void GridIsNeededByBELVEVEXHandler(object sender, BoolEventArgs e);
        public event GridIsNeededByBELVEVEXHandler GridIsNeededByBELVEVEX;
        public delegate void SetIRMValueHandler(object sender, ObjectEventArgs<ImageFlips> e);
        public event SetIRMValueHandler SetIRMValue;
        public delegate void BELVEVEXSetPositionsHandler(object sender, ObjectEventArgs<TableConfiguration> e);
        public event BELVEVEXSetPositionsHandler BELVEVEXSetPositions;
        public delegate void BELVEVEXSetCollimatorPositionsHandler(object sender, HashSetArgs<AxisPositions> e);
        public event BELVEVEXSetCollimatorPositionsHandler BELVEVEXSetCollimatorPositions;
        public delegate void BELVEVEXSetsCollimatorFilterHandler(object sender, IntEventArgs e);
        public event BELVEVEXSetsCollimatorFilterHandler BELVEVEXSetsCollimatorFilter;
        public delegate void BELVEVEXAckReceivedHandler(object sender, EventArgs e);
        public event BELVEVEXAckReceivedHandler BELVEVEXAckReceived;
        public delegate void BELVEVEXLocksMAGHandler(object sender, BoolEventArgs e);
        public event BELVEVEXLocksMAGHandler BELVEVEXLocksMAG;
        public delegate void BELVEVEXReadyForNextStitchingStepHandler(object sender, EventArgs e);
        public event BELVEVEXReadyForNextStitchingStepHandler BELVEVEXReadyForNextStitchingStep;
        public delegate void BELVEVEXSetsStitchingHandler(object sender, ObjectEventArgs<BELVEVEXStitching> e);
        public event BELVEVEXSetsStitchingHandler BELVEVEXSetsStitching;
        public delegate void BELVEVEXAbortsPlanHandler(object sender, EventArgs e);
        public event BELVEVEXAbortsPlanHandler BELVEVEXAbortsPlan;
        public delegate void BELVEVEXSetPositionIDHandler(object sender, IntEventArgs e);
        public event BELVEVEXSetPositionIDHandler BELVEVEXSetPositionID;
        public delegate void AnswerReceivedHandler(object sender, EventArgs e);
        public event AnswerReceivedHandler AnswerReceived;
        public delegate void BELVEVEXNextStitchingStepMoveQueryHandler(object sender, EventArgs e);
        public event BELVEVEXNextStitchingStepMoveQueryHandler BELVEVEXNextStitchingStepMoveQuery;
        #endregion

        #region incoming commands
        /// <summary>
        /// This is the only place the socket is bound and its handlers attached. Each run adds
        /// every handler again, so a second ServiceSubscriptionOK would answer each query twice and
        /// release two queued packets per answer.
        /// </summary>
        private void widgetsDependance_InitInstanciations(object sender, EventArgs e)
        {
            myBELVEVEXConnection = BELVEVEXSocket.Instance;
            // The handlers in this first group drive the send state: answers release the queue, a
            // closed socket clears the waiting flag, and acks, nacks and errors are only reported
            // or logged.
            myBELVEVEXConnection.AckReceivedEvent += ackReceived;
            myBELVEVEXConnection.AllThreadsEnded += socketClosed;
            myBELVEVEXConnection.AnswerReceived += BELVEVEXIsAvailable;

            myBELVEVEXConnection.ErrorEvent += BELVEVEXErrorReceived;
            myBELVEVEXConnection.NackReceivedEvent += nackReceived;
            myBELVEVEXConnection.DistantConsoleCommunicationError += distantConsoleCommunicationError;
            myBELVEVEXConnection.PlanPacketReceived += planReceived;

            // The get handlers in this group reply through SendToBELVEVEX directly, outside
            // sendSETPacket, so their replies are not held back by an event still awaiting its
            // answer.
            myBELVEVEXConnection.DeviceInfoReceived += askForTableInformation;
            myBELVEVEXConnection.GetCollimatorPositionsReceivedEvent += askForCollimatorPositions;
            myBELVEVEXConnection.GetGridPosition += askForGridPosition;
            myBELVEVEXConnection.GetImageFlips += askForImageFlips;
            myBELVEVEXConnection.GetPositionReceived += askForGetPositions;
            myBELVEVEXConnection.SetGridPositionReceived += gridIsNeeded;
            myBELVEVEXConnection.SetIRMReceived += setIRM;
            myBELVEVEXConnection.SetPositionReceived += setPositions;
            myBELVEVEXConnection.SetCollimatorReceived += setCollimator;
            myBELVEVEXConnection.SubscriptionEventReceived += subscriptionQuery;

        }

        /// <summary>
        /// Ask for collimator positions
        /// </summary>
        /// <param name="sender">The sender</param>
        /// <param name="ca">The parameters from BELVEVEX</param>
        private void askForCollimatorPositions(object sender, HashSetArgs<UInt16> ca)
        {
            TablePositions positions;
            Nullable<int> filter = null;
            // With a table service, the live positions and the current filter ID are read; without
            // one, the fixed values below in cm are used and the filter is reported as 0.
            if (myInterface != null)
            {
                positions = myInterface.getCurrentTablePositions();
                filter = myInterface.myCollimatorFilterID;
            }
            else
            {
                //Console demonstration responses
                positions = new TablePositions();
                positions.ColCross.axisPosition = 43;
                positions.ColCross.unit = Units.Instance.cm;
                positions.ColLong.axisPosition = 43;
                positions.ColLong.unit = Units.Instance.cm;
                positions.ColIris.axisPosition = 63;
                positions.ColIris.unit = Units.Instance.cm;
                positions.focal.axisPosition = 120;
                positions.focal.unit = Units.Instance.cm;
                positions.SID.axisPosition = 120;
                positions.SID.unit = Units.Instance.cm;
                positions.lifter.axisPosition = 110;
                positions.lifter.unit = Units.Instance.cm;
                filter = 0;
            }

            // One reply packet is filled with an entry per requested code, in the order the codes
            // are enumerated; codes with no case below are skipped without an entry.
            SetPacket packet = new SetPacket(22, 3);


            foreach (UInt16 temp in ca.myParam)
            {
                switch (temp)
                {

                    case (UInt16)BELVEVEXProtocol.CollimatorStatus.GetCollimatorInfoCrossPosition:
                        // A cross position that converts to 0 is reported as 10. The long position
                        // below gets the same treatment; the iris position is passed on as
                        // converted, zero included.
                        int crossPos = ProtocolImplementation.fromPositionToProtocolSetTablePosition(positions.ColCross);
                        if (crossPos == 0)
                        {
                            crossPos = 10;
                        }
                        packet.Add(new Data(temp, crossPos));
                        break;
                    case (UInt16)BELVEVEXProtocol.CollimatorStatus.GetCollimatorInfoIrisPosition:
                        packet.Add(new Data(temp, ProtocolImplementation.fromPositionToProtocolSetTablePosition(positions.ColIris)));
                        break;
                    case (UInt16)BELVEVEXProtocol.CollimatorStatus.GetCollimatorInfoLongPosition:
                        int longPos = ProtocolImplementation.fromPositionToProtocolSetTablePosition(positions.ColLong);
                        if (longPos == 0)
                        {
                            longPos = 10;
                        }
                        packet.Add(new Data(temp, longPos));
                        break;
                    case (UInt16)BELVEVEXProtocol.CollimatorStatus.GetCollimatorInfoBeamHardeningFilter:
                        // Convert.ToInt32 on a null nullable int gives 0, so a table service with
                        // no filter ID reports a filter of 0.
                        packet.Add(new Data(temp, Convert.ToInt32(filter)));
                        break;
                    default:
                        break;
                }
            }



            // The reply is sent even when no requested code matched, in which case the packet
            // carries no entries.
            myBELVEVEXConnection.SendToBELVEVEX(packet.getBytes());

        }

        /// <summary>
        /// Either override replaces the live tilt or SID in get-position replies until this is
        /// called again; passing null restores the live value for that axis. The objects are stored
        /// by reference, so later changes to them show up in replies.
        /// </summary>
        public void setOverrideGetValues(AxisPositions tiltRequired, AxisPositions sidRequired)
        {
            overriddenTilting = tiltRequired;
            overriddenSID = sidRequired;
        }

        /// <summary>
        /// Uses the same source choice as askForCollimatorPositions. In the fixed set only the
        /// collimator, focal, SID and lifter axes are filled; other axes keep whatever
        /// TablePositions starts with.
        /// </summary>
        private void askForGetPositions(object sender, HashSetArgs<UInt16> ca)
        {
            TablePositions positions;
            if (myInterface != null)
                positions = myInterface.getCurrentTablePositions();
            else
            {
                //Console demonstration responses
                positions = new TablePositions();
                positions.ColCross.axisPosition = 43;
                positions.ColCross.unit = Units.Instance.cm;
                positions.ColLong.axisPosition = 43;
                positions.ColLong.unit = Units.Instance.cm;
                positions.ColIris.axisPosition = 63;
                positions.ColIris.unit = Units.Instance.cm;
                positions.focal.axisPosition = 120;
                positions.focal.unit = Units.Instance.cm;
                positions.SID.axisPosition = 120;
                positions.SID.unit = Units.Instance.cm;
                positions.lifter.axisPosition = 110;
                positions.lifter.unit = Units.Instance.cm;
            }
            SetPacket packet = new SetPacket(3, 3);
            foreach (UInt16 temp in ca.myParam)
            {
                switch (temp)
                {
                    case (UInt16)BELVEVEXProtocol.GetPosition.GetCurrentArmLongPosition:
                        packet.Add(new Data(temp, ProtocolImplementation.fromPositionToProtocolSetTablePosition(positions.Column)));
                        break;
                    case (UInt16)BELVEVEXProtocol.GetPosition.GetCurrentFlatPanelPosition:
                        packet.Add(new Data(temp, ProtocolImplementation.fromPositionToProtocolSetTablePosition(positions.flapPanel)));
                        break;
                    case (UInt16)BELVEVEXProtocol.GetPosition.GetCurrentSidPosition:
                        // overriddenSID, set through setOverrideGetValues, takes precedence over
                        // the live focal value for this code only.
                        if (overriddenSID != null)
                            packet.Add(new Data(temp, ProtocolImplementation.fromPositionToProtocolSetTablePosition(overriddenSID)));
                        else
                            packet.Add(new Data(temp, ProtocolImplementation.fromPositionToProtocolSetTablePosition(positions.focal)));
                        break;
                    case (UInt16)BELVEVEXProtocol.GetPosition.GetCurrentTableHeightPosition:
                        packet.Add(new Data(temp, ProtocolImplementation.fromPositionToProtocolSetTablePosition(positions.lifter)));
                        break;
                    case (UInt16)BELVEVEXProtocol.GetPosition.GetCurrentTableLongPosition:
                        packet.Add(new Data(temp, ProtocolImplementation.fromPositionToProtocolSetTablePosition(positions.panelIO)));
                        break;
                    case (UInt16)BELVEVEXProtocol.GetPosition.GetCurrentTableLatPosition:
                        packet.Add(new Data(temp, ProtocolImplementation.fromPositionToProtocolSetTablePosition(positions.panelHF)));
                        break;
                    case (UInt16)BELVEVEXProtocol.GetPosition.GetCurrentTableLongTiltAngle:
                        // The tilt, live or overridden, is copied into a fresh AxisPositions with
                        // its value, unit and axis code before conversion.
                        AxisPositions data = null;
                        if (overriddenTilting != null)
                            data = new AxisPositions(overriddenTilting.axisPosition, overriddenTilting.unit, overriddenTilting.IHMhCode);
                        else
                            data = new AxisPositions(positions.tilting.axisPosition, positions.tilting.unit, positions.tilting.IHMhCode);
                        packet.Add(new Data(temp, ProtocolImplementation.fromPositionToProtocolSetTablePosition(data)));
                        break;
                    case (UInt16)BELVEVEXProtocol.GetPosition.GetCurrentTubeHeightPosition:
                        packet.Add(new Data(temp, ProtocolImplementation.fromPositionToProtocolSetTablePosition(positions.focal)));
                        break;
                    case (UInt16)BELVEVEXProtocol.GetPosition.GetCurrentTubeLongTiltPosition:
                        packet.Add(new Data(temp, ProtocolImplementation.fromPositionToProtocolSetTablePosition(positions.tube)));
                        break;
                    // These status codes add no entry; a request made only of them draws a reply
                    // with no entries.
                    case (UInt16)GetStatus.TableTiltingSelections:
                        //Should not appear
                        break;
                    case (UInt16)GetStatus.CurrentTubeFocus:
                        //Should not appear
                        break;
                    case (UInt16)GetStatus.FocalSpotSelection:
                        //Should not appear
                        break;
                    case (UInt16)GetStatus.ArmControlState:
                        //Should not appear
                        break;
                    case (UInt16)GetStatus.Generator:
                        //Should not appear
                        break;
                    case (UInt16)GetStatus.LockStates:
                        //Should not appear
                        break;
                    case (UInt16)GetStatus.Release:
                        //Should not appear
                        break;
                    default:
                        break;
                }
            }

            myBELVEVEXConnection.SendToBELVEVEX(packet.getBytes());

        }

        /// <summary>
        /// gridNeeded is reset to false on each call, so a packet without the grid code reports
        /// false. An entry with the code reports true only when its field equals dataValueInsert;
        /// with several such entries, the one enumerated last decides. No reply is sent here.
        /// </summary>
        private void gridIsNeeded(object sender, HashSetArgs<Data> ca)
        {
            gridNeeded = false;
            foreach (Data data in ca.myParam)
            {
                if (data.GetHCode() == (UInt16)BELVEVEXProtocol.SetGridPosition.uniqueHCode)
                    gridNeeded = data.GetField() == (Int32)BELVEVEXProtocol.SetGridPosition.dataValueInsert;
            }
            if (GridIsNeededByBELVEVEX != null)
                GridIsNeededByBELVEVEX(this, new BoolEventArgs(gridNeeded));
        }


        /// <summary>
        /// Before the socket is bound, the raw bytes are dropped without notice.
        /// </summary>
        public void processBruteData(byte[] data)
        {
            if (myBELVEVEXConnection != null)
                myBELVEVEXConnection.processBruteData(data);//direct et injecte au plus tot
        }

        /// <summary>
        /// Raw bytes bypass sendSETPacket, so they are neither queued nor watched by the ack timer.
        /// </summary>
        public void sendBruteBELVEVEXData(byte[] data)
        {
            if (myBELVEVEXConnection != null)
                myBELVEVEXConnection.sendBruteBELVEVEXData(data);
        }
        /// <summary>
        /// sendBusy, sendOutOfRange and sendAck use myBELVEVEXConnection with no null check and
        /// bypass sendSETPacket, so they go out even while another packet awaits its answer.
        /// </summary>
        public void sendBusy()
        {
            myBELVEVEXConnection.SendToBELVEVEX(getBusyEvent());
        }

        public void sendOutOfRange()
        {
            // The plain acknowledge form from getAcknowledge, carrying the outOfRange code as its
            // third byte.
            myBELVEVEXConnection.SendToBELVEVEX(getAcknowledge((byte)BELVEVEXProtocol.AcknowledgeAcks.outOfRange));
        }

        public void sendAck()
        {
            myBELVEVEXConnection.SendToBELVEVEX(ProtocolImplementation.getAckPacket());
        }

        /// <summary>
        /// Three bytes: 128, 2, then 0 when the grid is inserted and 1 otherwise; sendGridStatus
        /// sends it through the answer-awaiting path.
        /// </summary>
        private static byte[] getGridEvent(bool gridInserted)
        {
            byte[] result = new byte[3];
            result[0] = (byte)128;
            result[1] = (byte)2;
            if (gridInserted)
                result[2] = (byte)0;
            else
                result[2] = (byte)1;
            return result;
        }


        /// <summary>
        /// Only flip entries are read. ReversalRightToLeft sets Y, InvertedTopToBottom sets X, the
        /// combined value sets both, and any other value leaves both false. SetIRMValue fires once
        /// per flip entry, and no reply is sent.
        /// </summary>
        private void setIRM(object sender, HashSetArgs<Data> ca)
        {
            foreach (Data data in ca.myParam)
            {

                if (data.GetHCode() == (int)BELVEVEXProtocol.GetSetIRMImageInformation.flipsHCode)
                {
                    int value = data.GetField();
                    bool imageFlipY = false;
                    bool imageFlipX = false;
                    if (value == (int)BELVEVEXProtocol.GetSetIRMImageInformation.SetIRMImageInformationReversalRightToLeft || value == (int)BELVEVEXProtocol.GetSetIRMImageInformation.SetIRMImageInformationInvertedTopToBottomAndReversalRightToLeft)
                        imageFlipY = true;
                    if (value == (int)BELVEVEXProtocol.GetSetIRMImageInformation.SetIRMImageInformationInvertedTopToBottom || value == (int)BELVEVEXProtocol.GetSetIRMImageInformation.SetIRMImageInformationInvertedTopToBottomAndReversalRightToLeft)
                        imageFlipX = true;

                    ImageFlips flips = new ImageFlips(imageFlipX, imageFlipY);
                    if (SetIRMValue != null)
                        SetIRMValue(this, new ObjectEventArgs<ImageFlips>(flips));
                }
            }
        }

        public string getThreadsID()
        {
            return myBELVEVEXConnection.getThreadsID();
        }

        /// <summary>
        /// Entries are read in one pass. The ready and abort entries act during the pass, while the
        /// plan itself is checked only after the pass ends.
        /// </summary>
        private void planReceived(object sender, HashSetArgs<Data> ca)
        {
            try
            {
                BELVEVEXStitching step = new BELVEVEXStitching();
                bool stepReceived = false;
                bool possibleLoop = false;
                UnitValue Tod = null;
                foreach (Data data in ca.myParam)
                {
                    if (data.GetHCode() == (UInt16)BELVEVEXProtocol.Plan.StitchingNumberSteps)
                    {
                        stepReceived = true;
                        // The field counts steps from zero: a field of 4 gives numberSteps 5.
                        step.numberSteps = Convert.ToUInt16(data.GetField() + 1);
                    }
                    else if (data.GetHCode() == (UInt16)BELVEVEXProtocol.Plan.StitchingStepDistance)
                    {
                        stepReceived = true;
                        // Only the sign of the distance is kept: a negative field gives true, and
                        // zero or positive gives false.
                        step.fromFeetToHead = data.GetField() < 0;
                    }
                    else if (data.GetHCode() == (UInt16)BELVEVEXProtocol.Plan.StitchingTOD)
                        //we don't check value - must be compatible with stitching table supports
                        Tod = new UnitValue(Convert.ToUInt32(data.GetField()), Units.Instance._01mm);
                    else if (data.GetHCode() == (UInt16)BELVEVEXProtocol.Plan.StitchingWorkstationReady)
                    {
                        // Ready is signalled and acknowledged at once, inside the loop and apart
                        // from the plan check below, so the same packet can also draw the
                        // wrong-packet reply or a second ack afterwards.
                        if (BELVEVEXReadyForNextStitchingStep != null)
                            BELVEVEXReadyForNextStitchingStep(this, new EventArgs());
                        sendAck();
                    }
                    else if (data.GetHCode() == (UInt16)StitchingHCode.Movenow)
                        stepReceived = true;
                    else if (data.GetHCode() == (UInt16)StitchingHCode.NextMovePossible)
                        possibleLoop = true;
                    else if (data.GetHCode() == (UInt16)BELVEVEXProtocol.Plan.Abort && BELVEVEXAbortsPlan != null)
                        BELVEVEXAbortsPlan(this, new EventArgs());
                }

                // A plan needs the step count, direction and TOD together. If any step field
                // arrived but one of them is missing, the console gets getWrongPacketReceived
                // instead of an event. NextMovePossible alone is acked, but is ignored when step
                // fields are also present.
                if (stepReceived)
                {
                    //Trust BELVEVEX values that code shows all steps filled
                    if (step.numberSteps != null && step.fromFeetToHead != null && Tod != null)
                    {
                        step.TOD = Tod;
                        if (BELVEVEXSetsStitching != null)
                            BELVEVEXSetsStitching(this, new ObjectEventArgs<BELVEVEXStitching>(step));
                    }
                    else
                        myBELVEVEXConnection.SendToBELVEVEX(getWrongPacketReceived());
                }
                else if (possibleLoop)
                    sendAck();
            }
            catch (Exception e)
            {
                // Any exception is logged and answered with the busy packet. For example, a TOD
                // field of -5 makes Convert.ToUInt32 throw an OverflowException, and a step field
                // of 65535 overflows Convert.ToUInt16.
                myLogs.addLogEntry("Unable to process stitching BELVEVEX query - " + PlatinumTools.getEntireExceptionMessage(e), EventTypes.error);
                myBELVEVEXConnection.SendToBELVEVEX(getBusyEvent());
            }
        }

        
        /// <summary>
        /// Each field is in tenths, so a field of 1234 sets 123.4. If the same code appears twice,
        /// the last one wins. MovePosition and MoveNowPosition end processing at once: the rest of
        /// the packet is ignored and BELVEVEXSetPositions is not raised.
        /// </summary>
        private void setPositions(object sender, HashSetArgs<Data> ca)
        {

            // Axes absent from the packet keep the TableConfiguration defaults. loadTablePresetID
            // and MovePlanNextStep each end the handler at once: the remaining entries are
            // skipped, and BELVEVEXSetPositions is not raised even if axes were read before them.
            // No reply is sent from here.
            TableConfiguration toSet = new TableConfiguration();
            foreach (Data data in ca.myParam)
            {
                if (data.GetHCode() == (UInt16)BELVEVEXProtocol.SetPosition.loadTablePresetID)
                {
                    if (BELVEVEXSetPositionID != null)
                        BELVEVEXSetPositionID(this, new IntEventArgs(data.GetField()));
                    return;
                }
                else if (data.GetHCode() == (UInt16)BELVEVEXProtocol.SetPosition.MoveAbsSid)
                    toSet.sid = data.GetField() / 10.0;
                else if (data.GetHCode() == (UInt16)BELVEVEXProtocol.SetPosition.MoveAbsTubeHeight)
                    toSet.focal = data.GetField() / 10.0;
                else if (data.GetHCode() == (UInt16)BELVEVEXProtocol.SetPosition.MoveAbsTableHeight)
                    toSet.lifterValue = data.GetField() / 10.0;
                else if (data.GetHCode() == (UInt16)BELVEVEXProtocol.SetPosition.MoveAbsTableLong)
                    toSet.panelIO = data.GetField() / 10.0;
                else if (data.GetHCode() == (UInt16)BELVEVEXProtocol.SetPosition.MoveAbsTableLat)
                    toSet.panelHF = data.GetField() / 10.0;
                else if (data.GetHCode() == (UInt16)BELVEVEXProtocol.SetPosition.MoveAbsArmLong)
                    toSet.column = data.GetField() / 10.0;
                else if (data.GetHCode() == (UInt16)BELVEVEXProtocol.SetPosition.MoveAbsTableLongTilt)
                    toSet.tiltingValue = data.GetField() / 10.0;
                else if (data.GetHCode() == (UInt16)BELVEVEXProtocol.SetPosition.MoveAbsTubeLongTilt)
                    toSet.tube = data.GetField() / 10.0;
                else if (data.GetHCode() == (UInt16)BELVEVEXProtocol.SetPosition.MovePlanNextStep)
                {
                    if (BELVEVEXNextStitchingStepMoveQuery != null)
                        BELVEVEXNextStitchingStepMoveQuery(this, new EventArgs());
                    return;
                }
            }
            if (BELVEVEXSetPositions != null)
                BELVEVEXSetPositions(this, new ObjectEventArgs<TableConfiguration>(toSet));
        }
        #endregion

        /// <summary>
        /// The mode tested is SlaveConsole, and infos replaces the whole subscription object rather
        /// than merging thresholds into it.
        /// </summary>
        public void setSubscriptions(SubscriptionStatus infos)
        {
            // Subscriptions are stored only in the BELVEVEX multiconsole mode; in any other mode the
            // call is ignored.
            if (myApp.settings.multiconsoleMode == PlatinumIDs.MulticlientsModes.SlaveConsole && myApp.settings.multiconsoleMode != null)
            {
                mySubscriptions = infos;
            }
        }

        /// <summary>
        /// Subscription status
        /// </summary>

        public SubscriptionStatus mySubscriptions = new SubscriptionStatus();

        /// <summary>
        /// Each entry sets one threshold. A positive field becomes a threshold in _01mm for the
        /// collimator axes or in _01degrees for tilt, while zero or a negative value cancels that
        /// subscription by storing null. Other codes are ignored, and the query is acknowledged in
        /// every case.
        /// </summary>
        private void subscriptionQuery(object sender, HashSetArgs<Data> ca)
        {
            //only 3 supported columns position

            foreach (Data data in ca.myParam)
            {
                if (data.GetHCode() == (UInt16)BELVEVEXProtocol.SetParameters.SetCollimatorCrossEvent)
                {

                    int unscaled = data.GetField();

                    if (unscaled > 0)
                    {
                        // The field is stored unscaled: a field of 25 gives 25 in _01mm, which
                        // tablePositionChanged later divides by that unit's myMultiplyFactor
                        // before comparing.
                        AxisPositions positionIndicated = new AxisPositions(Convert.ToDouble(unscaled), Units.Instance._01mm, Convert.ToUInt16(BELVEVEXProtocol.IHMAxis.collimatorCross));
                        mySubscriptions.collimatorCross = positionIndicated;
                    }
                    else
                        mySubscriptions.collimatorCross = null;

                }
                else if (data.GetHCode() == (UInt16)BELVEVEXProtocol.SetParameters.SetCollimatorLongEvent)
                {
                    int unscaled = data.GetField();
                    if (unscaled > 0)
                    {
                        AxisPositions positionIndicated = new AxisPositions(Convert.ToDouble(unscaled), Units.Instance._01mm, Convert.ToUInt16(BELVEVEXProtocol.IHMAxis.collimatorLong));
                        mySubscriptions.collimatorLong = positionIndicated;
                    }
                    else
                        mySubscriptions.collimatorLong = null;
                }
                else if (data.GetHCode() == (UInt16)BELVEVEXProtocol.SetParameters.SetTableLongTiltDeltaMotionEvent)
                {
                    int unscaled = data.GetField();
                    if (unscaled > 0)
                    {
                        AxisPositions positionIndicated = new AxisPositions(Convert.ToDouble(unscaled), Units.Instance._01degrees, Convert.ToUInt16(BELVEVEXProtocol.IHMAxis.tilting));
                        mySubscriptions.tableTilting = positionIndicated;
                    }
                    else
                        mySubscriptions.tableTilting = null;


                }
            }
            sendAck();
        }

        /// <summary>
        /// Sends subscribed events when a position moved at least by its subscription threshold
        /// </summary>
        /// <param name="positions"></param>
        public void tablePositionChanged(TablePositions positions)
        {

            bool itemnsChanged = false;
            // The lock makes concurrent calls run one at a time, so two position updates cannot
            // both compare against the same snapshot and both replace it.
            lock (subscriptionsLock)
            {
                if (mySubscriptions.collimatorCross != null)
                {
                    // With no snapshot yet, the first update fires the event for every subscribed
                    // axis without comparing.
                    if (myLastSentTablePositions == null)
                    {
                        // A null answerType sends without arming the ack timer, or queues behind a
                        // pending packet. The result is ignored, so when the queue is full the
                        // event is dropped after logging.
                        sendSETPacket(getAcknowledgeEvent((byte)BELVEVEXProtocol.AcknowledgeEvents.collimatorCrossMoved), null, true);
                        itemnsChanged = true;
                    }
                    else
                    {
                        //we test in mm
                        double oldValue = myLastSentTablePositions.ColCross.axisPosition / (myLastSentTablePositions.ColCross.unit.myMultiplyFactor);
                        // Each value is divided by its own unit's myMultiplyFactor so that old,
                        // new and threshold share one scale. For example, old 10.0, new 12.5 and a
                        // threshold of 2.0 on that scale give a diff of 2.5, which fires; a diff
                        // equal to the threshold fires as well.
                        double newValue = positions.ColCross.axisPosition / (positions.ColCross.unit.myMultiplyFactor);
                        double diff = Math.Abs(oldValue - newValue);
                        double threshold = mySubscriptions.collimatorCross.axisPosition / (mySubscriptions.collimatorCross.unit.myMultiplyFactor);
                        if (diff >= threshold)
                        {
                            sendSETPacket(getAcknowledgeEvent((byte)BELVEVEXProtocol.AcknowledgeEvents.collimatorCrossMoved), null, true);
                            itemnsChanged = true;
                        }

                    }
                }
                if (mySubscriptions.collimatorLong != null)
                {
                    if (myLastSentTablePositions == null)
                    {
                        sendSETPacket(getAcknowledgeEvent((byte)BELVEVEXProtocol.AcknowledgeEvents.collimatorLongMoved), null, true);
                        itemnsChanged = true;
                    }
                    else
                    {
                        double oldValue = myLastSentTablePositions.ColLong.axisPosition / (myLastSentTablePositions.ColLong.unit.myMultiplyFactor);
                        double newValue = positions.ColLong.axisPosition / (positions.ColLong.unit.myMultiplyFactor);
                        double diff = Math.Abs(oldValue - newValue);
                        double threshold = mySubscriptions.collimatorLong.axisPosition / (mySubscriptions.collimatorLong.unit.myMultiplyFactor);
                        if (diff >= threshold)
                        {
                            sendSETPacket(getAcknowledgeEvent((byte)BELVEVEXProtocol.AcknowledgeEvents.collimatorLongMoved), null, true);

                            itemnsChanged = true;
                        }
                    }
                }
                if (mySubscriptions.tableTilting != null)
                {
                    if (myLastSentTablePositions == null)
                    {
                        sendSETPacket(getAcknowledgeEvent((byte)BELVEVEXProtocol.AcknowledgeEvents.tiltingMoved), null, true);
                        itemnsChanged = true;
                    }
                    else
                    {
                        double oldValue = myLastSentTablePositions.tilting.axisPosition / (myLastSentTablePositions.tilting.unit.myMultiplyFactor);
                        double newValue = positions.tilting.axisPosition / (positions.tilting.unit.myMultiplyFactor);
                        double diff = Math.Abs(oldValue - newValue);

                        double threshold = mySubscriptions.tableTilting.axisPosition / (mySubscriptions.tableTilting.unit.myMultiplyFactor);
                        if (diff >= threshold)
                        {
                            sendSETPacket(getAcknowledgeEvent((byte)BELVEVEXProtocol.AcknowledgeEvents.tiltingMoved), null, true);
                            itemnsChanged = true;
                        }
                    }
                }
                // The snapshot is replaced for all axes whenever any one axis fires. An axis that
                // did not fire is then measured from the new snapshot, not from its own last
                // event.
                if (itemnsChanged)
                    myLastSentTablePositions = new TablePositions(positions);

            }
        }




        #region outgoing commands

        private void setCollimator(object sender, HashSetArgs<Data> ca)
        {
            // The set holds the blade positions read from this packet; whether the positions event
            // fires and the busy check below run both depend on it being non-empty.
            HashSet<AxisPositions> positions = new HashSet<AxisPositions>();
            Nullable<int> filterID = null;//0 equals do not touch


            foreach (Data data in ca.myParam)
            {

                if (data.GetHCode() == (UInt16)BELVEVEXProtocol.CollimatorCommands.LockUnlockMagButtons)
                {
                    int input = data.GetField();
                    bool shouldUseCollimator = true;
                    // A field of 1 locks the MAG buttons and reports false; any other value
                    // reports true.
                    if (input == 1)
                        shouldUseCollimator = false;
                    if (BELVEVEXLocksMAG != null)
                        BELVEVEXLocksMAG(this, new BoolEventArgs(shouldUseCollimator));
                }
                else if (data.GetHCode() == (UInt16)BELVEVEXProtocol.CollimatorCommands.SetCollimatorBladesCrossPosition || data.GetHCode() == (UInt16)BELVEVEXProtocol.CollimatorCommands.SetCollimatorBladesLongPosition)
                {
                    // Cross and long blade codes are mapped to axis IDs, and the value stays
                    // unscaled: a field of 1500 becomes an AxisPositions of 1500 in _01mm.
                    ushort posID = ProtocolImplementation.fromSetCollimatorPositionsToIHM(data.GetHCode());
                    positions.Add(new AxisPositions((double)data.GetField(), Units.Instance._01mm, posID));
                }
                else if (data.GetHCode() == (UInt16)BELVEVEXProtocol.CollimatorCommands.BeamHardeningFilter)
                {
                    // The filter event fires once per filter entry, before the capability checks
                    // below.
                    filterID = data.GetField();
                    if (BELVEVEXSetsCollimatorFilter != null)
                        BELVEVEXSetsCollimatorFilter(this, new IntEventArgs(Convert.ToInt32(filterID)));
                }


            }
            // Positions are handed on before the capability checks, so a busy reply that follows
            // does not hold back the event.
            if (positions.Count() > 0 && BELVEVEXSetCollimatorPositions != null)
                BELVEVEXSetCollimatorPositions(this, new HashSetArgs<AxisPositions>(positions));

            // Busy replaces the ack when positions or a filter arrived that TableService cannot
            // process now. The blade check runs first and returns, so exactly one reply is sent; a
            // packet with only a MAG entry is simply acked.
            if (positions.Count() > 0 && !myInterface.canProcessBELVEVEXCollimatorAPR())
            {
                sendBusy();
                return;
            }
            if (filterID != null && !myInterface.canProcessBELVEVEXCollimatorFilter())
            {
                sendBusy();
                return;
            }
            sendAck();
        }



        /// <summary>
        /// Sends the result of a set position query
        /// </summary>
        /// <param name="succeeded"></param>
        public void sendSetPositionResult(bool succeeded)
        {
            // Both outcomes go through sendSETPacket with answer type 128 and queueing allowed, so
            // the result waits behind any packet still awaiting its answer and arms the ack timer
            // when sent. The two packets differ only in the second byte, 0x01 or 0xff.
            if (succeeded)
                sendSETPacket(getPositionReachedPacket(), 128, true);
            else
                sendSETPacket(getPositionNotReachedPacket(), 128, true);
        }


        /// <summary>
        /// Stopping the timer under atomicSendings ends resends of the pending packet; the waiting
        /// flag and the queue are left as they are. With no socket and workstationType 1,
        /// TableService is told the connection failed.
        /// </summary>
        public void closeCommunications()
        {
            lock (atomicSendings)
            {
                if (myAckTimer.Enabled)
                    myAckTimer.Stop();
            }
            if (myBELVEVEXConnection != null)
                myBELVEVEXConnection.restartSocket();
            else if (myInterface != null)
                if (myApp.settings.workstationType == 1)
                    myInterface.BELVEVEXSocketConnexionFailed(false);
        }


        private static byte[] getPositionReachedPacket()
        {
            return new byte[3] { (byte)128, (byte)(0x01), (byte)0x00 };
        }

        private static byte[] getPositionNotReachedPacket()
        {
            return new byte[3] { (byte)128, (byte)(0xff), (byte)0x00 };
        }

        private void askForImageFlips(object sender, EventArgs ca)
        {
            ImageFlips flips;
            // Without a table service, a default ImageFlips is reported.
            if (myInterface != null)
                flips = myInterface.getCurrentImageFlips();
            else
                flips = new ImageFlips();
            sendGetIRM(flips);
        }


        /// <summary>
        /// Sent directly, bypassing the queue and the ack timer, since it answers a query.
        /// IRMChanged sends the same flips entry under another packet code through sendSETPacket.
        /// </summary>
        public void sendGetIRM(ImageFlips flips)
        {
            SetPacket packet = new SetPacket(10, 3);
            packet.Add(new Data((UInt16)BELVEVEXProtocol.IRMImageEvent.flipsHCode, TableTools.getImageFlipsData(flips)));

            myBELVEVEXConnection.SendToBELVEVEX(packet.getBytes());
        }

        /// <summary>
        /// Waits for an Acknowledge answer and is queued when another packet is pending, which
        /// makes it the opposite of sendGetIRM.
        /// </summary>
        public void IRMChanged(ImageFlips flips)
        {
            SetPacket packet = new SetPacket(9, 3);
            packet.Add(new Data((UInt16)BELVEVEXProtocol.IRMImageEvent.flipsHCode, TableTools.getImageFlipsData(flips)));

            sendSETPacket(packet.getBytes(), BELVEVEXProtocol.PacketTypes.Acknowledge, true);
        }

        public void saveLIH()
        {
            SetPacket packet = new SetPacket(9, 3);
            // Convert.ToInt32(true) is 1, so the saveLIH entry always carries 1.
            packet.Add(new Data((UInt16)BELVEVEXProtocol.IRMImageEvent.saveLIH, Convert.ToInt32(true)));

            sendSETPacket(packet.getBytes(), BELVEVEXProtocol.PacketTypes.Acknowledge, true);
        }

        public void sendGridStatus(bool gridInserted)
        {
            sendSETPacket(getGridEvent(gridInserted), BELVEVEXProtocol.PacketTypes.Acknowledge, true);
        }

        private void askForGridPosition(object sender, EventArgs e)
        {
            SetPacket packet = new SetPacket(23, 3);
            // The value is 1 only when the support is inserted or oscillating and the grid
            // information is not NotAvailable (0). A null support state compares false and gives
            // 0. Without a table service, 1 is reported.
            int value = 0;
            if (myInterface != null)
            {
                Nullable<int> supportState = myInterface.myGridSupportState;
                Nullable<int> phantomConnected = myInterface.myGridInformation;
                // Nullable comparisons are lifted, so a null myGridInformation counts as unequal
                // to NotAvailable and passes the second test.
                if ((supportState == GridSupportStates.inserted || supportState == GridSupportStates.oscillating) &&
                    (phantomConnected != (int)GridInformation.NotAvailable))
                    value = 1;
            }
            else
                value = 1;



            packet.Add(new Data((UInt16)BELVEVEXProtocol.GetGridPosition.GetStation_1_GridState, value));
            myBELVEVEXConnection.SendToBELVEVEX(packet.getBytes());
        }

        private void askForTableInformation(object sender, HashSetArgs<UInt16> ca)
        {
            // Each known code gets a fixed string ending with a semicolon. Unknown codes are
            // skipped, and the packet is sent even when it has no entries.
            StringPacket packet = new StringPacket(0);
            string data;
            foreach (UInt16 temp in ca.myParam)
            {
                switch (temp)
                {
                    case (UInt16)BELVEVEXProtocol.DeviceInfo.VendorName:
                        data = "RENNOTO;";
                        packet.Add(new StringData(temp, data));
                        break;
                    case (UInt16)BELVEVEXProtocol.DeviceInfo.GantryName:
                        data = "BACCARA DRF43;";
                        packet.Add(new StringData(temp, data));
                        break;
                    case (UInt16)BELVEVEXProtocol.DeviceInfo.GantryVersion:
                        data = "90/25;";
                        packet.Add(new StringData(temp, data));
                        break;
                    case (UInt16)BELVEVEXProtocol.DeviceInfo.GantrySoftwareVersion:
                        data = "1.2.0.1655;";
                        packet.Add(new StringData(temp, data));
                        break;
                    case (UInt16)BELVEVEXProtocol.DeviceInfo.GantryFirmwareVersion:
                        data = "1.2.0.1655;";
                        packet.Add(new StringData(temp, data));
                        break;
                    case (UInt16)BELVEVEXProtocol.DeviceInfo.GantryProtocolVersion:
                        data = "1.16;";
                        packet.Add(new StringData(temp, data));
                        break;
                    default:
                        break;
                }
            }
            myBELVEVEXConnection.SendToBELVEVEX(packet.getBytes());

        }


        /// <summary>
        /// Static lock guarding waitingForBELVEVEXAvailability, the queue, toSendIfTimerFails and the
        /// ack timer.
        /// </summary>
        private static object atomicSendings = new object();
        /// <summary>
        /// Like atomicSendings, this lock is static and shared by every instance; only
        /// tablePositionChanged takes it.
        /// </summary>
        private static object subscriptionsLock = new object();
        /// <summary>
        /// send to BELVEVEX with automatic processing about waiting for BELVEVEX anwser mechanism - try to send and enqueue to resend when e6 becomes available. Set waitingForBELVEVEXAvailibility to true for ever if queue is full.
        /// </summary>
        /// <param name="b"></param>
        /// <param name="enqueue">Pass in queue to resend if a packet is waiting for an E6 answer</param>
        public bool sendSETPacket(byte[] b, Nullable<int> answerType, bool enqueue)
        {
            // Returns true only when b went out now. It returns false when b was queued, dropped
            // because the queue was full, dropped because enqueue was false while waiting, or when
            // TableService is missing or reports BELVEVEX unreachable, in which case nothing is
            // queued.
            lock (atomicSendings)
            {
                if (myInterface != null && myInterface.isBELVEVEXReachable())
                {
                    if (!waitingForBELVEVEXAvailability)
                    {
                        // The ack timer is armed before the send so that an answer arriving
                        // straight away finds waitingForBELVEVEXAvailability already set. A null
                        // answerType sends without waiting for any answer.
                        if (answerType != null)
                            startAckTimer(b, Convert.ToInt32(answerType));
                        myBELVEVEXConnection.SendToBELVEVEX(b);
                        return true;
                    }
                    else if (enqueue && toSendWhenAvailable.Count() < maxQueueSize)
                        toSendWhenAvailable.Enqueue(new BELVEVEXPacket(b, answerType));
                    else if (enqueue && toSendWhenAvailable.Count() >= maxQueueSize)
                    {
                        //all errors/ lost packets BELVEVEX side can result in a queue saturation !!!!
                        string printed = TableTools.toString(b, b.Count());
                        // Once maxQueueSize (five) packets are queued, the new one is logged,
                        // traced with a timestamp and discarded.
                        myLogs.addLogEntry("PlatinumView is unable to send to BELVEVEX (queue is full!). Packet will be ignored : " + printed, EventTypes.error);
                        myLogs.writeWorkstationTrace("IGNORED : BELVEVEX received  | " + DateTime.Now.ToString("HH:mm:ss.fff") + " | " + printed);

                    }
                }
                return false;
            }
        }

        /// <summary>
        /// A nack is only logged. It neither releases the queue nor stops the ack timer, so the
        /// pending packet is still resent on the next expiry.
        /// </summary>
        private void nackReceived(object sender, EventArgs ca)
        {
            myLogs.addLogEntry("BELVEVEX nack", EventTypes.error);
        }

        /// <summary>
        /// Only the aborted-mission type is logged and every other type is ignored; neither path
        /// touches the send state.
        /// </summary>
        private void BELVEVEXErrorReceived(object sender, IntEventArgs ca)
        {
            int type = ca.myParam;
            if (type == BELVEVEXProtocol.AcknowledgeError.BELVEVEXAbortedItsmission)
            {
                myLogs.addLogEntry("BELVEVEX aborted his task", EventTypes.error);
            }
            else
                return;
        }

        /// <summary>
        /// Shown to the user as an ET101 message in the current language; the send state is not
        /// reset.
        /// </summary>
        private void distantConsoleCommunicationError(object sender, EventArgs ca)
        {
            if (BELVEVEXError != null)
                BELVEVEXError(this, new StringEventArgs("ET101 : " + myApp.myLanguageSettings.traductions.distantConsoleCommunicationError));
        }

        /// <summary>
        /// Resets only the counter and the waiting flag. The queue and toSendIfTimerFails are kept,
        /// so the next sendSETPacket sends directly while queued packets still wait for an answer.
        /// </summary>
        private void reinitSynchroneMechanism()
        {
            lock (atomicSendings)
            {
                nbAckTimerEnded = 0;
                waitingForBELVEVEXAvailability = false;
            }
        }

        private void BELVEVEXIsAvailable(object sender, EventArgs e)
        {
            // A console answer releases exactly one queued packet. If that packet expects an
            // answer, the wait starts again and the rest of the queue waits for the next answer.
            // If it expects none, waitingForBELVEVEXAvailability stays false, and the next
            // sendSETPacket call sends directly while older packets are still queued.
            BELVEVEXPacket toSend;
            lock (atomicSendings)
            {
                waitingForBELVEVEXAvailability = false;
                if (myAckTimer.Enabled)
                    myAckTimer.Stop();
                nbAckTimerEnded = 0;
                if (myBELVEVEXConnection != null && toSendWhenAvailable.Count() > 0)
                {
                    toSend = toSendWhenAvailable.Dequeue();
                    if (toSend.myWaitedAnswerType != null)
                        startAckTimer(toSend.myToSendCmd, toSend.myWaitedAnswerType);
                    myBELVEVEXConnection.SendToBELVEVEX(toSend.myToSendCmd);
                }
            }
            // AnswerReceived is raised after the lock is released, so its handlers run without
            // holding atomicSendings.
            if (AnswerReceived != null)
                AnswerReceived(this, new EventArgs());
        }

        /// <summary>
        /// An ack only raises BELVEVEXAckReceived; it does not release the queue, which only
        /// BELVEVEXIsAvailable does.
        /// </summary>
        private void ackReceived(object sender, EventArgs e)
        {

            if (BELVEVEXAckReceived != null)
                BELVEVEXAckReceived(this, new EventArgs());
        }

        /// <summary>
        /// Callers such as sendSETPacket already hold atomicSendings; Monitor locks are re-entrant,
        /// so the nested lock does not block. toSendIfTimerFails is overwritten, so only the latest
        /// armed packet is resent. A running timer is not restarted: the problem is logged and the
        /// earlier countdown continues.
        /// </summary>
        private void startAckTimer(byte[] pack, Nullable<int> type)
        {
            lock (atomicSendings)
            {
                waitingForBELVEVEXAvailability = true;
                toSendIfTimerFails = pack;
                if (myBELVEVEXConnection != null && type != null)
                    myBELVEVEXConnection.waitingForType(Convert.ToInt32(type));
                if (!myAckTimer.Enabled)
                    myAckTimer.Start();
                else
                    myLogs.addLogEntry("pb de ack timer BELVEVEX", EventTypes.error);

            }

        }

        private int nbAckTimerEnded = 0;
        /// <summary>
        /// The timer runs once per Start (AutoReset is false), so each expiry restarts it by hand.
        /// Expiries 1 to 3 resend the stored packet. The fourth expiry, about 2 s after the first
        /// send, gives up, clears the waiting state and raises BELVEVEXError with ET98. Clearing the
        /// state does not empty toSendWhenAvailable; queued packets still go out one per later
        /// answer.
        /// </summary>
        private void ackTimerEnded(object sender, EventArgs e)
        {
            // Exceptions raised here, including one from a BELVEVEXError handler, are caught and
            // logged inside the timer callback.
            try
            {
                // The counter is reset only by reinitSynchroneMechanism and BELVEVEXIsAvailable, so it
                // counts expiries of the same outstanding packet.
                nbAckTimerEnded++;
                // The first send arms the timer, and expiries 1, 2 and 3 each restart it and
                // resend. Expiry 4 gives up, so the packet goes out four times in all.
                if (nbAckTimerEnded > 3)
                {
                    //time out X 4, we return a message to user.
                    lock (atomicSendings)
                    {
                        if (toSendIfTimerFails != null)
                            myLogs.addLogEntry("No BELVEVEX answer received to : " + TableTools.toString(toSendIfTimerFails, toSendIfTimerFails.Count()) + " - Sending an error to the user", EventTypes.error);
                        else
                            myLogs.addLogEntry("No BELVEVEX answer received - Sending an error to the user", EventTypes.error);
                    }
                    // reinitSynchroneMechanism takes atomicSendings itself. toSendIfTimerFails
                    // keeps the failed packet until the next startAckTimer or socketClosed.
                    reinitSynchroneMechanism();

                    if (BELVEVEXError != null)
                        BELVEVEXError(this, new StringEventArgs("ET98 : " + myApp.myLanguageSettings.traductions.belvevexNotResponding));

                }
                else
                {//submethod : restart timer and send again
                    lock (atomicSendings)
                    {
                        if (toSendIfTimerFails != null)
                        {
                            myLogs.addLogEntry("BELVEVEX Ack timer ended - waiting an answer to : " + TableTools.toString(toSendIfTimerFails, toSendIfTimerFails.Count()), EventTypes.error);
                            myAckTimer.Start();
                            if (myBELVEVEXConnection != null)
                                myBELVEVEXConnection.SendToBELVEVEX(toSendIfTimerFails);
                        }
                        else
                        {
                            // With no stored packet there is nothing to resend, so the wait is
                            // abandoned at once and the timer is left stopped.
                            myLogs.addLogEntry("Ack timer ended, command is lost and will not be asked again", EventTypes.error);
                            reinitSynchroneMechanism();
                        }

                    }
                }
            }
            catch (Exception exc)
            {
                myLogs.addLogEntry("Ack timer ended, and encountered a problem - " + PlatinumTools.getEntireExceptionMessage(exc), EventTypes.error);
            }
        }

        /// <summary>
        /// Clears the stored packet and the waiting flag but not the queue or the expiry counter;
        /// the counter is zeroed only by the next answer or by reinitSynchroneMechanism.
        /// </summary>
        private void socketClosed(object sender, BoolEventArgs e)
        {
            lock (atomicSendings)
            {
                if (myAckTimer.Enabled)
                    myAckTimer.Stop();
                waitingForBELVEVEXAvailability = false;
                toSendIfTimerFails = null;
            }
            // For workstationType 1, TableService is told the socket is opening again.
            if (myInterface != null)
                if (myApp.settings.workstationType == 1)
                    myInterface.BELVEVEXSocketConnexionOpening();
        }

        /// <summary>
        /// The packet is 11 bytes: 127, the PingSize length byte 9, eight zero bytes, and data
        /// last. For example, data 5 gives 127, 9, eight zeros, then 5.
        /// </summary>
        public static byte[] getPingPacket(byte data)
        {
            //Always answer with byte pattern is 0
            byte[] result = new byte[11];
            result[0] = (byte)127;
            result[1] = (byte)PacketSize.PingSize;
            for (int i = 2; i < 10; i++)
                result[i] = 0;
            result[10] = data;
            return result;
        }


        public static byte[] getBusyEvent()
        {
            // Busy, wrong-packet, acknowledge-event and acknowledge packets share the three-byte
            // form starting with 128 and differ only in the second and third bytes.
            return new byte[3] { (byte)128, (byte)(0x00), (byte)0x01 };
        }


        public static byte[] getWrongPacketReceived()
        {
            return new byte[3] { 128, (byte)(0xff), (byte)0x02 };
        }

        public static byte[] getAcknowledgeEvent(byte HCode)
        {
            //this is an event and acknowledge that must wait for BELVEVEX's previous answer
            return new byte[3] { (byte)128, (byte)(0x01), HCode };
        }

        public static byte[] getAcknowledge(byte HCode)
        {
            return new byte[3] { (byte)128, (byte)(0x00), HCode }; ;
        }

        #region base methods

        private static BELVEVEXWorkstationProtocolImplementation theInstance;

        /// <summary>
        /// The socket is wired only when the table service raises ServiceSubscriptionOK. Until then
        /// myBELVEVEXConnection is null, so sendBusy, sendAck, sendOutOfRange, getThreadsID, connect and
        /// the answer methods must not be called before that event.
        /// </summary>
        private BELVEVEXWorkstationProtocolImplementation()
        {
            // myLogs is static but assigned in the constructor, which Instance runs once.
            myLogs = Logs.Instance;
            myInterface = TableService.Instance;
            myInterface.ServiceSubscriptionOK += widgetsDependance_InitInstanciations;
            myAckTimer = new PlatinumTimer();
            myAckTimer.Interval = 500;
            myAckTimer.AutoReset = false;
            myAckTimer.Elapsed += ackTimerEnded;
        }



        ~BELVEVEXWorkstationProtocolImplementation()
        {
            // The finalizer passes false, so it releases nothing; the timer is disposed only
            // through Dispose(), which also suppresses this finalizer.
            Dispose(false);
        }
        protected virtual void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                    if (myAckTimer != null)
                        myAckTimer.Dispose();
            }
            catch (Exception e) { Logs.Instance.addLogEntry("Unable to dispose (BELVEVEXWorkstationProtocolImplementation) - " + PlatinumTools.getEntireExceptionMessage(e), EventTypes.error); }
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Every caller shares this one instance, and with it the queue, the timer, the
        /// subscriptions and the overrides.
        /// </summary>
        public static BELVEVEXWorkstationProtocolImplementation Instance
        {
            get
            {
                // Uses double-checked locking
                if (theInstance == null)
                {
                    lock (locker)
                    {
                        if (theInstance == null)
                            theInstance = new BELVEVEXWorkstationProtocolImplementation();
                    }
                }
                return theInstance;
            }
        }

        private static Object locker = new Object();

        private static Logs myLogs;
        private TableService myInterface;
        public void connect()
        {
            myBELVEVEXConnection.connect();
        }

        /// <summary>
        /// Copies the first byte and the length byte, then as many following bytes as the length
        /// byte gives; when the first byte is 128, only one byte follows. For example, 127, 9 and
        /// nine more bytes copy all 11, while 128, 2, x, y copies 128, 2, x. The array must hold
        /// that many bytes, or indexing throws.
        /// </summary>
        public static LinkedList<byte> getOriginalBytes(byte[] original)
        {
            LinkedList<byte> cheaked = new LinkedList<byte>();
            //anti-repetition
            //Taking first
            cheaked.AddLast(original[0]);
            //Taking the size
            byte size = original[1];
            cheaked.AddLast(size);
            //taking the command code
            if (original[0] == 128)
                size = 1;
            for (int i = 2; i < size + 2; i++)
                cheaked.AddLast(original[i]);
            return cheaked;
        }

        private BELVEVEXSocket myBELVEVEXConnection;
        private PlatinumTimer myAckTimer;
        /// <summary>
        /// sendSETPacket discards any new packet once five are queued.
        /// </summary>
        private const UInt16 maxQueueSize = 5;
        /// <summary>
        /// Set while a packet awaits its answer. This class writes it only under atomicSendings,
        /// though the field is public.
        /// </summary>
        public bool waitingForBELVEVEXAvailability;
        /// <summary>
        /// Filled only by sendSETPacket and drained one packet per BELVEVEXIsAvailable call;
        /// nothing here empties it otherwise.
        /// </summary>
        private Queue<BELVEVEXPacket> toSendWhenAvailable = new Queue<BELVEVEXPacket>();
        /// <summary>
        /// Holds the last packet armed by startAckTimer and is resent on timer expiry; only
        /// socketClosed sets it back to null.
        /// </summary>
        private byte[] toSendIfTimerFails;
        /// <summary>
        /// The initial true is replaced on the first gridIsNeeded call, which resets it to false
        /// before reading entries.
        /// </summary>
        private bool gridNeeded = true;

        /// <summary>
        /// BELVEVEX last set position call
        /// </summary>
        private TablePositions myLastSentTablePositions = null;

        /// <summary>
        /// Null means the live value is used; setOverrideGetValues sets both fields.
        /// </summary>
        private AxisPositions overriddenTilting = null;
        private AxisPositions overriddenSID = null;


        /// <summary>
        /// Taken from Application.Current when the instance is built; settings and language texts
        /// are read through it.
        /// </summary>
        private App myApp = (App)System.Windows.Application.Current;
        #endregion
        #endregion

        #region codes the BELVEVEXProtocol tables (rev 1.16) do not hold
        /// <summary>
        /// Size of one data entry of a packet: the code byte and a 3-byte value
        /// </summary>
        public const int INT32_SIZE = 4;
        /// <summary>
        /// Position queries that never come from BELVEVEX: outside the GetPosition table, left unanswered
        /// </summary>
        private static class GetStatus
        {
            public const UInt16 TableTiltingSelections = 50, CurrentTubeFocus = 51, FocalSpotSelection = 52, ArmControlState = 53, Generator = 54, LockStates = 55, Release = 56;
        }
        /// <summary>
        /// Stitching plan fields after those of the Plan table
        /// </summary>
        private static class StitchingHCode
        {
            /// <summary>
            /// Checked in planReceived after the Plan table codes: Movenow counts as a step field,
            /// and NextMovePossible only opens the ack-only path.
            /// </summary>
            public const UInt16 Movenow = 5, NextMovePossible = 6;
        }
        /// <summary>
        /// TableService.myGridInformation when no grid is reported
        /// </summary>
        private static class GridInformation
        {
            /// <summary>
            /// Compared with the nullable myGridInformation in askForGridPosition.
            /// </summary>
            public const int NotAvailable = 0;
        }
        /// <summary>
        /// Length byte of a ping packet: 8 header bytes and the cause byte
        /// </summary>
        private static class PacketSize
        {
            public const int PingSize = 9;
        }
        #endregion
    }
}
