/*
 * Drives the table side of the mover link with queued step lists that a PlatinumProcess runs in
 * order. One list moves the table to a stored APR position, and the other is the startup sequence
 * sent each time the table socket opens. Most steps reset the answers they expect, send one
 * request through myProtocol and return. NOK or SERVER_ABORT leads to setPositionError or
 * moverCommunicationEstablishmentFailed. The position steps share a local result code and the
 * statusToRestoreIfAPRCanceled field, which holds the mover status to put back after the move or
 * on cancellation. Socket callbacks keep the areCommunicationsClosed family of flags and raise
 * events, and wrappers forward grid, anticollision, panel, touch-screen, joystick and URO
 * commands, logging exceptions instead of rethrowing them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using System.Net.Sockets;
using System.Collections.Concurrent;
using System.Windows.Controls;
using System.Xml.Serialization;

using System.Windows.Forms;
using System.Windows.Forms.Integration;
using System.Management;
using NAudio.Wave;
using NAudio.Wave.SampleProviders;
using NAudio.Dsp;
using NAudio.CoreAudioApi;

namespace PlatinumView
{
    public partial class TableService
    {
        #region Table startup

        /// <summary>
        /// Builds the steps that move the table to a stored position and appends them to cmd. Each
        /// step runs when the process gets one of the answers the step before registered, so every
        /// step ends by registering answers, calling next(), or ending the process. A step that
        /// returns without doing any of these leaves the process waiting until its timeout or
        /// cancellation. sender decides which workstation gets the result in the last step: 1
        /// reports to the BELVEVEX side, 3 to the WS side, and 0 is what setTableAPR passes.
        /// </summary>
        Queue<PlatinumProcess.Execute> completeSetPositionProcess(Queue<PlatinumProcess.Execute> cmd, AxisPositions[] prepo, int sender, PlatinumProcess toUse, bool withWorkspaceCorrection)
        {
            // Result code shared through the closures, with a fresh variable for each call. Step 7
            // sets 24 when the position was reached, 25 on NOK and 36 on MOVER_STATUS_ERROR. Step
            // 11 turns 25 or 36 into setPositionError and 24 into success.
            int lastResult = 15;
            // Set while the steps are built, not when they run, so it names toUse from the moment
            // this method returns.
            currentSetPositionProcess = toUse;

            // Step 1 flags the APR load, tells loadingAPRHandlers listeners that it started and
            // asks for the mover status with a 6000 ms timeout. Step 2 tests only SERVER_ABORT and
            // reads currentMoverStatus, so it makes no difference which of the eight MOVER_STATUS
            // answers wakes it.
            cmd.Enqueue(new PlatinumProcess.Execute(() =>
            {
                toUse.resetProcessTimer();
                isLoadingTableAPR = true;

                if (loadingAPRHandlers != null)
                    loadingAPRHandlers(this, new BoolEventArgs(true));

                toUse.resetPossibleAnswers();
                toUse.addPossibleAnswer((int)msgID.MOVER_STATUS_3);
                toUse.addPossibleAnswer((int)msgID.MOVER_STATUS_4);
                toUse.addPossibleAnswer((int)msgID.MOVER_STATUS_5);
                toUse.addPossibleAnswer((int)msgID.MOVER_STATUS_6);

                toUse.addPossibleAnswer((int)msgID.MOVER_STATUS_8);
                toUse.addPossibleAnswer((int)msgID.MOVER_STATUS_7);
                toUse.addPossibleAnswer((int)msgID.MOVER_STATUS_11);
                toUse.addPossibleAnswer((int)msgID.MOVER_STATUS_10);

                toUse.addPossibleAnswer((int)msgID.SERVER_ABORT);

                askForMoverStatus();

                toUse.startProcessTimeout(6000);
            }));

            cmd.Enqueue(new PlatinumProcess.Execute(() =>
            {
                toUse.resetProcessTimer();

                if (toUse.getAnswer((int)msgID.SERVER_ABORT))
                {
                    myLogs.addLogEntry("Could not load APR because of missing refresh info", EventTypes.error);

                    if (loadingAPRHandlers != null)
                        loadingAPRHandlers(this, new BoolEventArgs(false));

                    // Every failing step passes false here; only nextProcessEnd passes true.
                    setPositionError(sender, false, withWorkspaceCorrection, toUse);
                    return;
                }

                // Picks the status to put back after the move or on cancel. Any status other than
                // Stitching, Suspension, URO, Tomosynthesis and Tomo, APR included, gives Radio.
                // Suspension, Stitching and URO give themselves, and Tomosynthesis gives APR. Tomo
                // leaves null, so no switch back follows. Example: a mover in Radio status returns
                // to Radio after the move.
                statusToRestoreIfAPRCanceled = null;
                if (currentMoverStatus != (ushort)BELVEVEXProtocol.SetMoVerStatus.MoVerStitchingStatus
                    && currentMoverStatus != (ushort)BELVEVEXProtocol.SetMoVerStatus.MoVerSuspensionStatus
                    && currentMoverStatus != (ushort)BELVEVEXProtocol.SetMoVerStatus.URO
                    && currentMoverStatus != (ushort)BELVEVEXProtocol.SetMoVerStatus.MoVerTomosynthesisStatus
                    && currentMoverStatus != (ushort)BELVEVEXProtocol.SetMoVerStatus.MoVerTomoStatus)
                {
                    statusToRestoreIfAPRCanceled = (int)BELVEVEXProtocol.SetMoVerStatus.MoVerRadioStatus;
                }
                else if (currentMoverStatus == (ushort)BELVEVEXProtocol.SetMoVerStatus.MoVerSuspensionStatus)
                {
                    statusToRestoreIfAPRCanceled = (int)BELVEVEXProtocol.SetMoVerStatus.MoVerSuspensionStatus;
                }
                else if (currentMoverStatus == (ushort)BELVEVEXProtocol.SetMoVerStatus.MoVerStitchingStatus)
                {
                    statusToRestoreIfAPRCanceled = (int)BELVEVEXProtocol.SetMoVerStatus.MoVerStitchingStatus;
                }
                else if (currentMoverStatus == (ushort)BELVEVEXProtocol.SetMoVerStatus.URO)
                {
                    statusToRestoreIfAPRCanceled = (int)BELVEVEXProtocol.SetMoVerStatus.URO;
                }
                else if (currentMoverStatus == (ushort)BELVEVEXProtocol.SetMoVerStatus.MoVerTomosynthesisStatus)
                {
                    statusToRestoreIfAPRCanceled = (int)BELVEVEXProtocol.SetMoVerStatus.MoVerAPRStatus;
                }

                // Answers are reset before branching so that each branch registers only what its
                // own switch can produce. From APR, the mover is first switched to Radio (awaiting
                // MOVER_STATUS_4) and step 3 switches it back to APR. From Tomo, no switch is
                // sent. From any other status, the mover is switched straight to APR (awaiting
                // MOVER_STATUS_7).
                toUse.resetPossibleAnswers();
                if (currentMoverStatus == (ushort)BELVEVEXProtocol.SetMoVerStatus.MoVerAPRStatus)
                {
                    toUse.addPossibleAnswer((int)msgID.MOVER_STATUS_4);
                    toUse.addPossibleAnswer((int)msgID.NOK);

                    setMoverStatus((ushort)BELVEVEXProtocol.SetMoVerStatus.MoVerRadioStatus);
                }
                else if (currentMoverStatus == (ushort)BELVEVEXProtocol.SetMoVerStatus.MoVerTomoStatus)
                {
                    toUse.next();
                }
                else
                {
                    toUse.addPossibleAnswer((int)msgID.MOVER_STATUS_7);
                    toUse.addPossibleAnswer((int)msgID.NOK);

                    setMoverStatus((ushort)BELVEVEXProtocol.SetMoVerStatus.MoVerAPRStatus);
                }
            }));

            // Step 3 completes the switch into APR status. NOK fails the process, MOVER_STATUS_4
            // after the Radio detour sends the switch to APR, and MOVER_STATUS_7 moves on.
            cmd.Enqueue(new PlatinumProcess.Execute(() =>
            {
                if (toUse.getAnswer((int)msgID.NOK))
                {
                    myLogs.addLogEntry("Impossble to change mover status - APR process", EventTypes.error);

                    if (loadingAPRHandlers != null)
                        loadingAPRHandlers(this, new BoolEventArgs(false));

                    setPositionError(sender, false, withWorkspaceCorrection, toUse);
                    return;
                }

                // MOVER_STATUS_PENDING is the answer of the step before's next(): SpecialExam
                // needs no status switch.
                if (toUse.getAnswer((int)msgID.MOVER_STATUS_PENDING))
                {
                    toUse.next();
                    return;
                }

                if (toUse.getAnswer((int)msgID.MOVER_STATUS_4))
                {
                    // There is no reset here, so MOVER_STATUS_4 and NOK from step 2 stay
                    // registered beside MOVER_STATUS_7.
                    toUse.addPossibleAnswer((int)msgID.MOVER_STATUS_7);
                    toUse.addPossibleAnswer((int)msgID.NOK);

                    setMoverStatus((ushort)BELVEVEXProtocol.SetMoVerStatus.MoVerAPRStatus);
                    return;
                }

                // MOVER_STATUS_7 confirms the APR switch sent directly by step 2.
                if (toUse.getAnswer((int)msgID.MOVER_STATUS_7))
                    toUse.next();
            }));

            // Step 4 runs with the mover in APR status. NOK here answers the APR switch sent by
            // step 3. Otherwise the stored positions go out through setTablePosition after a
            // simulated move release, and NOK, JOYSTICK_NO_MOVEMENT_ALLOWED or SERVER_ABORT within
            // 5000 ms starts step 5.
            cmd.Enqueue(new PlatinumProcess.Execute(() =>
            {
                if (toUse.getAnswer((int)msgID.NOK))
                {
                    myLogs.addLogEntry("Impossible to change mover status - APR process", EventTypes.error);

                    if (loadingAPRHandlers != null)
                        loadingAPRHandlers(this, new BoolEventArgs(false));

                    setPositionError(sender, false, withWorkspaceCorrection, toUse);
                    return;
                }
                toUse.resetPossibleAnswers();
                toUse.addPossibleAnswer((int)msgID.NOK);
                toUse.addPossibleAnswer((int)msgID.JOYSTICK_NO_MOVEMENT_ALLOWED);
                toUse.addPossibleAnswer((int)msgID.SERVER_ABORT);
                toUse.startProcessTimeout(5000);

                myProtocol.simulateMoveReleased(true);
                setTablePosition(prepo);
            }));

            // Step 5 ends the simulated release and the loading indication, whatever the answer
            // was.
            cmd.Enqueue(new PlatinumProcess.Execute(() =>
            {
                toUse.resetProcessTimer();
                myProtocol.simulateMoveReleased(false);

                if (loadingAPRHandlers != null)
                    loadingAPRHandlers(this, new BoolEventArgs(false));

                // When a status was saved, the restore is sent and this step returns. Its
                // confirmation then reaches step 6, which reports the error unless that answer is
                // MOVER_STATUS_PENDING. When nothing was saved, the error is reported at once.
                if (toUse.getAnswer((int)msgID.SERVER_ABORT) || toUse.getAnswer((int)msgID.NOK))
                {
                    if (statusToRestoreIfAPRCanceled != null)
                    {
                        // Appropriate mode cancel
                        ushort toRestore = Convert.ToUInt16(statusToRestoreIfAPRCanceled);
                        toUse.resetPossibleAnswers();
                        toUse.addPossibleAnswer(TableTools.getMoverStatusAnswer(toRestore));
                        toUse.addPossibleAnswer((int)msgID.NOK);
                        setMoverStatus(toRestore);
                        statusToRestoreIfAPRCanceled = null;
                        return;
                    }

                    // Cancel the process
                    setPositionError(sender, false, withWorkspaceCorrection, toUse);
                    return;
                }

                // Of the three answers step 4 registered, only JOYSTICK_NO_MOVEMENT_ALLOWED
                // reaches this line.
                toUse.next();
            }));

            cmd.Enqueue(new PlatinumProcess.Execute(() =>
            {
                // Step 6 arms the move. It clears earlier move commands and waits for
                // TABLE_POSITION_REACHED, NOK or MOVER_STATUS_ERROR. With myAPRTestStatus 0 the
                // move press is simulated. With any other test status, WaitingForMovePressed
                // listeners are asked for a press, and only when askForMovePress is set.
                if (toUse.getAnswer((int)msgID.MOVER_STATUS_PENDING))
                {
                    myProtocol.resetMoveCommands();
                    toUse.resetPossibleAnswers();
                    toUse.addPossibleAnswer((int)msgID.TABLE_POSITION_REACHED);
                    toUse.addPossibleAnswer((int)msgID.NOK);
                    toUse.addPossibleAnswer((int)msgID.MOVER_STATUS_ERROR);

                    if (myAPRTestStatus == 0)
                    {
                        myProtocol.simulateMovePressed();
                    }
                    else if (WaitingForMovePressed != null && askForMovePress)
                       WaitingForMovePressed(this, new BoolEventArgs(true), false);
                    return;
                }

                // Any other answer, such as a restore confirmation from step 5, ends in the error.
                setPositionError(sender, false, withWorkspaceCorrection, toUse);
            }));

            cmd.Enqueue(new PlatinumProcess.Execute(() =>
            {
                // Step 7 first withdraws the press request from step 6 and then turns the answer
                // into lastResult.
                if(WaitingForMovePressed != null && askForMovePress)
                    WaitingForMovePressed(this, new BoolEventArgs(false), false);

                if (toUse.getAnswer((int)msgID.MOVER_STATUS_ERROR))
                {
                    lastResult = 36;

                    // When no status is saved, a MOVER_STATUS_ERROR does not call next(). Instead
                    // the process waits for the ACK of resetSpecialExam, and step 8 runs on that
                    // ACK.
                    if (statusToRestoreIfAPRCanceled == null)
                    {
                        toUse.resetPossibleAnswers();
                        toUse.addPossibleAnswer((int)msgID.ACK);
                        myProtocol.resetSpecialExam();
                        return;
                    }

                    toUse.next();
                    return;
                }

                if (toUse.getAnswer((int)msgID.NOK))
                {
                    lastResult = 25;
                    toUse.next();
                    return;
                }

                // The remaining registered answer, TABLE_POSITION_REACHED, counts as success.
                lastResult = 24;
                toUse.next();
            }));

            cmd.Enqueue(new PlatinumProcess.Execute(() =>
            {
                // If the user is still physically pressing move, the step waits for its release
                // (APR_FORBIDDEN) instead of advancing. A simulated press is cleared right away.
                if (isMovePressed && !myProtocol.moveSimulated)
                {
                    toUse.resetPossibleAnswers();
                    toUse.addPossibleAnswer((int)msgID.APR_FORBIDDEN);
                }
                else
                {
                    resetMoveCommands();
                    toUse.next();
                }
            }));

            // Step 9 puts back the saved status on success and failure alike. It clears the field
            // so that nextProcessEnd does not restore it a second time. Step 10 runs on either the
            // status answer or NOK, since it reads neither.
            cmd.Enqueue(new PlatinumProcess.Execute(() =>
            {
                if (statusToRestoreIfAPRCanceled != null)
                {
                    ushort toRestore = Convert.ToUInt16(statusToRestoreIfAPRCanceled);
                    toUse.resetPossibleAnswers();
                    toUse.addPossibleAnswer(TableTools.getMoverStatusAnswer(toRestore));
                    toUse.addPossibleAnswer((int)msgID.NOK);
                    setMoverStatus(toRestore);
                    statusToRestoreIfAPRCanceled = null;
                    return;
                }

                toUse.next();
            }));

            // Step 10 refreshes the table positions after the move, and TABLE_POSITIONS starts
            // step 11.
            cmd.Enqueue(new PlatinumProcess.Execute(() =>
            {
                toUse.resetPossibleAnswers();
                toUse.addPossibleAnswer((int)msgID.TABLE_POSITIONS);
                askForTablePositions();
            }));

            cmd.Enqueue(new PlatinumProcess.Execute(() =>
            {
                toUse.resetPossibleAnswers();
                // Error codes are acted on only here, after the restore and the position refresh,
                // so a saved status is already back when the error is reported.
                if (lastResult == 25 || lastResult == 36)
                {
                    setPositionError(sender, false, withWorkspaceCorrection, toUse);
                    return;
                }

                if (lastResult == 24)
                {
                    // With workspace correction the process stays open until OAC_LOADING_DONE
                    // arrives. TableAPRSucceeded is raised on both paths, so with correction its
                    // listeners run while that answer is still pending.
                    if (withWorkspaceCorrection)
                        toUse.addPossibleAnswer((int)msgID.OAC_LOADING_DONE);

                    if (TableAPRSucceeded != null)
                        TableAPRSucceeded(this, new BoolEventArgs(true));
                    if (!withWorkspaceCorrection)
                        toUse.next();
                }
            }));
            // Step 12 reports the success. For sender 0, as passed by setTableAPR, no result
            // packet is sent unless a stitching load is pending; only APR_SUCCESS and the end of
            // the process follow.
            cmd.Enqueue(new PlatinumProcess.Execute(() =>
            {
                toUse.resetPossibleAnswers();
                // A pending stitching request from BELVEVEX is answered here even when sender is not 1,
                // and the flag is cleared so that it is answered only once.
                if (sender == 1 || BELVEVEXWaitsForStitchingPositionLoaded)
                {
                    BELVEVEXWaitsForStitchingPositionLoaded = false;
                    if (isAllowedToInitiateBELVEVEXPacket() && (myBELVEVEXProtocol != null))
                        myBELVEVEXProtocol.sendSetPositionResult(true);
                }
                else if (sender == 3 && isAllowedToInitiateWSPacket() && myRennotoProtocol != null)
                    myRennotoProtocol.sendSetPositionResult(false, null);
                // APR_SUCCESS goes to myProcessManager, not to toUse, before toUse is ended.
                myProcessManager.newAnswerReceived((int)msgID.APR_SUCCESS);
                toUse.endOfProcess(false);
            }));

            // End handler: every end clears isLoadingTableAPR. Only a cancelled end undoes the
            // move state (move commands, simulated release, press request). It then restores the
            // saved status, or resets the special exam when none was saved, and reports the error
            // with true.
            toUse.nextProcessEnd = new PlatinumProcess.BoolExecute((cancelled) =>
            {
                isLoadingTableAPR = false;
                if (cancelled)
                {
                    if (loadingAPRHandlers != null)
                        loadingAPRHandlers(this, new BoolEventArgs(false));
                    myProtocol.resetMoveCommands();
                    myProtocol.simulateMoveReleased(false);
                    if (WaitingForMovePressed != null)
                        WaitingForMovePressed(this, new BoolEventArgs(false), false);

                    if(statusToRestoreIfAPRCanceled == null)
                        myProtocol.resetSpecialExam();
                    else
                    {
                        ushort toRestore = Convert.ToUInt16(statusToRestoreIfAPRCanceled);
                        setMoverStatus(toRestore);
                    }

                    setPositionError(sender, true, withWorkspaceCorrection, toUse);
                }

                // Cleared on every end so that the next position process starts without a stale
                // status.
                statusToRestoreIfAPRCanceled = null;
            });

            // Returns the same queue that was passed in, now holding twelve steps after whatever
            // the caller had queued.
            return cmd;
        }

        #region ICP events
 
        /// <summary>
        /// Forwards to myProtocol. An exception is logged with its full message and not rethrown,
        /// so the caller gets no failure signal. The next three wrappers work the same way.
        /// </summary>
        public void setGridPosition(ushort action)
        {

            try
            {
                myProtocol.setGridPosition(action);
            }
            catch (Exception ex)
            {
                myLogs.addLogEntry("TableService setGridPosition - " + PlatinumTools.getEntireExceptionMessage(ex), EventTypes.error);
            }
        }

        public void setDynamicAnticollision(bool active)
        {

            try
            {
                myProtocol.setDynamicAnticollision(active);
            }
            catch (Exception ex)
            {
                myLogs.addLogEntry("TableService setDynamicAnticollision - " + PlatinumTools.getEntireExceptionMessage(ex), EventTypes.error);
            }
        }

        public void centerPanel(bool move)
        {

            try
            {
                myProtocol.centerPanel(move);
            }
            catch (Exception ex)
            {
                myLogs.addLogEntry("TableService centerPanel - " + PlatinumTools.getEntireExceptionMessage(ex), EventTypes.error);
            }
        }

        public void setTouchScreenCommands(TouchScreenTableCommands pos)
        {

            try
            {
                myProtocol.setTouchScreenCommands(pos);
            }
            catch (Exception ex)
            {
                myLogs.addLogEntry("TableService setTouchScreenCommands - " + PlatinumTools.getEntireExceptionMessage(ex), EventTypes.error);
            }
        }

        public void setCommandsPositionEvent(object sender, CommandsPositionEventArgs pos)
        {
            // Joystick positions reach the protocol only while myAPRTestStatus is 1; with any
            // other test status the event is dropped.
            if (myAPRTestStatus == 1)
            {
                CommandsPosition myPos = pos.myParam;

                try
                {
                    myProtocol.sendJogMovementsPacket(myPos);
                }
                catch (Exception ex)
                {
                    myLogs.addLogEntry("TableService joystick setCommandsPositionEvent callback - " + PlatinumTools.getEntireExceptionMessage(ex), EventTypes.error);
                }
            }
        }

        #endregion

        #endregion 

        #region connexion

        /// <summary> 
        /// Manages socket communication closing.
        /// </summary>
        public void socketConnexionFailed(bool inError)
        {

            // Both flags are set first, so the handlers raised below already see the link as
            // closed.
            areCommunicationsClosed = true;
            areProcessCommunicationsClosed = true;

            // With myAPRTestStatus 0, the APR test is stopped along with the link.
            if (myAPRTestStatus == 0)
                stopAPRTest();

            resetMoveCommands();
            isLoadingTableAPR = false;

            if (socketConnexionFailedHandlers != null) 
                socketConnexionFailedHandlers(this, new BoolEventArgs(inError));

            // The generator status is refreshed, and the scopy and prep presses are set to
            // released.
            updateDRXGeneratorStatus();
            scopyPressedChanged(false, false);
            prepPressedChanged(false, false);
            // SOCKET_CLOSED is passed last, so a process waiting for it finds the state already
            // reset.
            myProcessManager.newAnswerReceived((int)msgID.SOCKET_CLOSED);
        }

        /// <summary> 
        /// Manages BELVEVEX socket communication closing.
        /// </summary>
        /// 
        public void BELVEVEXSocketConnexionFailed(bool inError)
        {
            areBELVEVEXCommunicationsClosed = true;

            if (belvevexSocketConnexionFailedEventHandlers != null) belvevexSocketConnexionFailedEventHandlers(this, new BoolEventArgs(inError));
        }

        /// <summary>
        /// Manages socket communication opening.
        /// </summary>
        public void socketConnexionOpening()
        {
            // Opening also marks the link closed. areCommunicationsClosed clears only in
            // socketConnexionOpened, and areProcessCommunicationsClosed only at the end of the
            // startup sequence.
            areCommunicationsClosed = true;
            areProcessCommunicationsClosed = true;

            if (socketIsOpeningHandlers != null) socketIsOpeningHandlers(this, EventArgs.Empty);

            updateDRXGeneratorStatus();
        }

        /// <summary>
        /// Manages BELVEVEX socket communication opening.
        /// </summary>
        public void BELVEVEXSocketConnexionOpening()
        {
            // The BELVEVEX link counts as closed while it opens; BELVEVEXSocketConnexionOpened
            // clears the flag.
            areBELVEVEXCommunicationsClosed = true;

            if (belvevexSocketIsOpeningHandlers != null) belvevexSocketIsOpeningHandlers(this, EventArgs.Empty);
        }

        private void WSHardwareCommunicationChanged(object sender, BoolEventArgs e)
        {
            // The WS hardware flag follows the event value directly. A true value does not clear
            // areRennotoCommunicationsClosed here.
            areRennotoHardwareCommunicationsEstablished = e.myParam;

            if (e.myParam == false)
            {
                areRennotoCommunicationsClosed = true;
                Console.WriteLine("WS process communication closed");
                // A WS link loss raises the BELVEVEX opening event, not a WS one.
                if (belvevexSocketIsOpeningHandlers != null) belvevexSocketIsOpeningHandlers(this, EventArgs.Empty);
            }
        }
        /// <summary>
        /// Manages socket communication opened.
        /// </summary>
        public void socketConnexionOpened()
        {

            // Opening clears only areCommunicationsClosed. startupCommands must already be built
            // by buildStartupCommands. The end callback clears isSendingStartupSequence on any
            // end, cancelled or not.
            myProcessManager.newAnswerReceived((int)msgID.SOCKET_OPENED);
            areCommunicationsClosed = false;
            mySocketProcessManager.executeCompositeCommands(startupCommands, "sendStartupCommands (Table)", (cancelled) => isSendingStartupSequence = false);
        }

        /// <summary>
        /// Manages BELVEVEX socket communication opened.
        /// </summary>
        public void BELVEVEXSocketConnexionOpened()
        {
            areBELVEVEXCommunicationsClosed = false;

            if (belvevexSocketConnexionEstablishedHandlers != null) belvevexSocketConnexionEstablishedHandlers(this, EventArgs.Empty);
        }
        #endregion

        #region Commands building

        /// <summary>
        /// Builds one composite process on mySocketProcessManager: an optional collimator filter,
        /// an optional image flip, the grid park preset, then the position steps with sender 0. A
        /// null argument skips its step.
        /// </summary>
        public void setTableAPR(AxisPositions[] set, bool? horizontalFlip, bool? verticalFlip, int? collimatorFilter, bool? gridNeeded, bool withWorkspaceCorrection = false)
        {
            Queue<PlatinumProcess.Execute> commandQueue;

            commandQueue = new Queue<PlatinumProcess.Execute>();
            // These steps wait only for ACK, with no timeout and no NOK check, and the next queued
            // step runs on that ACK.
            if (collimatorFilter != null)
                commandQueue.Enqueue(() => {
                    mySocketProcessManager.resetPossibleAnswers();
                    mySocketProcessManager.addPossibleAnswer((int)msgID.ACK);
                    setCollimatorFilter(Convert.ToInt32(collimatorFilter)); });
            // The flip is sent only when both flips are given; one null value skips it entirely.
            if (horizontalFlip != null && verticalFlip != null)
                commandQueue.Enqueue(() => {
                    mySocketProcessManager.resetPossibleAnswers();
                    mySocketProcessManager.addPossibleAnswer((int)msgID.ACK);
                    myProtocol.setImageFlip(Convert.ToBoolean(horizontalFlip), Convert.ToBoolean(verticalFlip)); });
            addGridParkPreset(gridNeeded, mySocketProcessManager, ref commandQueue);

            // filterTableAPR gets set by ref and may change it. When it returns false, no move is
            // made and the queue ends with endOfProcess, but the filter, flip and grid steps
            // before it still run.
            if (filterTableAPR(ref set))
                commandQueue = completeSetPositionProcess(commandQueue, set, 0, mySocketProcessManager, withWorkspaceCorrection);
            else commandQueue.Enqueue(() => mySocketProcessManager.endOfProcess());

            
            if (commandQueue.Count() > 0)
            {
                mySocketProcessManager.executeCompositeCommands(commandQueue, "setTableAPR (Table)", mySocketProcessManager.getEndProcess());
            }
            
        }

        #endregion

        #region Socket procedures

        /// <summary>
        /// Shared failure path of the startup steps: it clears the sequence flag, ends the process
        /// and closes the table link.
        /// </summary>
        private void moverCommunicationEstablishmentFailed()
        {
            isSendingStartupSequence = false;
            myLogs.addLogEntry("Unable to complete table startup sequence, closing communications now...", EventTypes.error);
            mySocketProcessManager.endOfProcess();
            myProtocol.closeCommunications();
        }

        #region Startup

        /// <summary>
        /// Builds the startup sequence without running it; socketConnexionOpened runs it each time
        /// the table link opens. Every step after the first resets the timer and fails through
        /// moverCommunicationEstablishmentFailed on NOK. It then registers its answers and a 3000
        /// ms timeout before sending its request, or calls next() when the request does not apply.
        /// </summary>
        private void buildStartupCommands()
        {

            startupCommands = new Queue<PlatinumProcess.Execute>();

            startupCommands.Enqueue(new PlatinumProcess.Execute(() => 
            { 
                isSendingStartupSequence = true;
                mySocketProcessManager.resetPossibleAnswers();
                // All four calibration requests wait for the same TABLE_CALIBRATION_PARAMETERS_1
                // answer id.
                mySocketProcessManager.addPossibleAnswer((int)msgID.TABLE_CALIBRATION_PARAMETERS_1);
                mySocketProcessManager.addPossibleAnswer((int)msgID.NOK);
                mySocketProcessManager.startProcessTimeout(3000);

                myProtocol.askForCalibrationParametersPositions1(); 
            }));

            startupCommands.Enqueue(new PlatinumProcess.Execute(() => 
            {
                mySocketProcessManager.resetProcessTimer();

                if (mySocketProcessManager.getAnswer((int)msgID.NOK))
                {
                    moverCommunicationEstablishmentFailed();
                    return;
                }

                mySocketProcessManager.resetPossibleAnswers();
                mySocketProcessManager.addPossibleAnswer((int)msgID.TABLE_CALIBRATION_PARAMETERS_1);
                mySocketProcessManager.addPossibleAnswer((int)msgID.NOK);
                mySocketProcessManager.startProcessTimeout(3000);

                myProtocol.askForCalibrationParametersPositions2(); 
            }));

            startupCommands.Enqueue(new PlatinumProcess.Execute(() => 
            {
                mySocketProcessManager.resetProcessTimer();

                if (mySocketProcessManager.getAnswer((int)msgID.NOK))
                {
                    moverCommunicationEstablishmentFailed();
                    return;
                }

                mySocketProcessManager.resetPossibleAnswers();
                mySocketProcessManager.addPossibleAnswer((int)msgID.TABLE_CALIBRATION_PARAMETERS_1);
                mySocketProcessManager.addPossibleAnswer((int)msgID.NOK);
                mySocketProcessManager.startProcessTimeout(3000);
                myProtocol.askForCalibrationParametersRampsAndSpeeds1(); 
            }));

            startupCommands.Enqueue(new PlatinumProcess.Execute(() =>
            {
                mySocketProcessManager.resetProcessTimer();

                if (mySocketProcessManager.getAnswer((int)msgID.NOK))
                {
                    moverCommunicationEstablishmentFailed();
                    return;
                }

                mySocketProcessManager.resetPossibleAnswers();
                mySocketProcessManager.addPossibleAnswer((int)msgID.TABLE_CALIBRATION_PARAMETERS_1);
                mySocketProcessManager.addPossibleAnswer((int)msgID.NOK);
                mySocketProcessManager.startProcessTimeout(3000);
                myProtocol.askForCalibrationParametersRampsAndSpeeds2(); 
            }));

            startupCommands.Enqueue(new PlatinumProcess.Execute(() =>
            {
                mySocketProcessManager.resetProcessTimer();

                if (mySocketProcessManager.getAnswer((int)msgID.NOK))
                {
                    moverCommunicationEstablishmentFailed();
                    return;
                }

                mySocketProcessManager.resetPossibleAnswers();
                // The next three steps branch on initialMoverStatus once this status request is
                // answered.
                mySocketProcessManager.addPossibleAnswer((int)msgID.MOVER_STATUS_START);
                mySocketProcessManager.addPossibleAnswer((int)msgID.NOK);
                mySocketProcessManager.startProcessTimeout(3000);

                myProtocol.AskForMoverStatus();
            }));

            startupCommands.Enqueue(new PlatinumProcess.Execute(() =>
            {
                mySocketProcessManager.resetProcessTimer();

                if (mySocketProcessManager.getAnswer((int)msgID.NOK))
                {
                    moverCommunicationEstablishmentFailed();
                    return;
                }

                myProtocol.unsetCalibratedAxis();

                // APR, Stitching and Tomo statuses left from before are switched to Radio at
                // startup; other statuses are kept.
                if (initialMoverStatus == (ushort)BELVEVEXProtocol.SetMoVerStatus.MoVerAPRStatus
                    || initialMoverStatus == (ushort)BELVEVEXProtocol.SetMoVerStatus.MoVerStitchingStatus
                    || initialMoverStatus == (ushort)BELVEVEXProtocol.SetMoVerStatus.MoVerTomoStatus)
                {
                    mySocketProcessManager.resetPossibleAnswers();
                    mySocketProcessManager.addPossibleAnswer((int)msgID.ACK);
                    mySocketProcessManager.addPossibleAnswer((int)msgID.NOK);
                    mySocketProcessManager.startProcessTimeout(3000);
                    setMoverStatus((ushort)BELVEVEXProtocol.SetMoVerStatus.MoVerRadioStatus);
                }
                else
                    mySocketProcessManager.next();
            }));

            startupCommands.Enqueue(new PlatinumProcess.Execute(() =>
            {
                mySocketProcessManager.resetProcessTimer();

                if (mySocketProcessManager.getAnswer((int)msgID.NOK))
                {
                    moverCommunicationEstablishmentFailed();
                    return;
                }

                // Only a mover in Calibration status gets its axis limits expanded, with argument
                // 1.
                if (initialMoverStatus == (ushort)BELVEVEXProtocol.SetMoVerStatus.MoVerCalibrationStatus)
                {
                    mySocketProcessManager.resetPossibleAnswers();
                    mySocketProcessManager.addPossibleAnswer((int)msgID.ACK);
                    mySocketProcessManager.addPossibleAnswer((int)msgID.NOK);
                    mySocketProcessManager.startProcessTimeout(3000);
                    myProtocol.ExpandRepairAllAxisLimits(1);
                }
                else
                    mySocketProcessManager.next();
            }));

            startupCommands.Enqueue(new PlatinumProcess.Execute(() =>
            {
                mySocketProcessManager.resetProcessTimer();

                if (mySocketProcessManager.getAnswer((int)msgID.NOK))
                {
                    moverCommunicationEstablishmentFailed();
                    return;
                }

                // When the answer that reached this step is ACK, the mover is switched to Radio
                // status; in the Calibration case that ACK answers the limit expansion.
                if (mySocketProcessManager.getAnswer((int)msgID.ACK))
                {
                    mySocketProcessManager.resetPossibleAnswers();
                    mySocketProcessManager.addPossibleAnswer((int)msgID.ACK);
                    mySocketProcessManager.addPossibleAnswer((int)msgID.NOK);
                    mySocketProcessManager.startProcessTimeout(3000);
                    
                    setMoverStatus((ushort)BELVEVEXProtocol.SetMoVerStatus.MoVerRadioStatus);
                }
                else
                    mySocketProcessManager.next();
            }));

            startupCommands.Enqueue(new PlatinumProcess.Execute(() =>
            {
                mySocketProcessManager.resetProcessTimer();

                if (mySocketProcessManager.getAnswer((int)msgID.NOK))
                {
                    moverCommunicationEstablishmentFailed();
                    return;
                }
                mySocketProcessManager.resetPossibleAnswers();
                mySocketProcessManager.addPossibleAnswer((int)msgID.ACK);
                mySocketProcessManager.addPossibleAnswer((int)msgID.NOK);
                mySocketProcessManager.startProcessTimeout(3000);
                // Anticollision is set from the TableAnticol setting.
                setDynamicAnticollision(Convert.ToBoolean(myApp.settings.TableAnticol));
            }));

            startupCommands.Enqueue(new PlatinumProcess.Execute(() =>
            {
                mySocketProcessManager.resetProcessTimer();

                if (mySocketProcessManager.getAnswer((int)msgID.NOK))
                {
                    moverCommunicationEstablishmentFailed();
                    return;
                }
                mySocketProcessManager.resetPossibleAnswers();
                mySocketProcessManager.addPossibleAnswer((int)msgID.ACK);
                mySocketProcessManager.addPossibleAnswer((int)msgID.NOK);
                mySocketProcessManager.startProcessTimeout(3000);
                // flipMode 0 flips both ways, 1 only horizontally and 2 only vertically. Any other
                // value, such as 3, leaves both false, and the command is still sent.
                int flipMode = Convert.ToInt32(myApp.settings.flipMode);

                bool horizontal = false;
                bool vertical = false;

                if (flipMode == 0 || flipMode == 1)
                    horizontal = true;
                
                if (flipMode == 0 || flipMode == 2)
                    vertical = true;

                myProtocol.setImageFlip(horizontal, vertical);
            }));

            startupCommands.Enqueue(new PlatinumProcess.Execute(() =>
            {
                mySocketProcessManager.resetProcessTimer();

                if (mySocketProcessManager.getAnswer((int)msgID.NOK))
                {
                    moverCommunicationEstablishmentFailed();
                    return;
                }

                // A stored 0 skips the command. A null setting still sends a filter, as 0, because
                // Convert.ToInt32 maps null to zero.
                if (myApp.settings.defaultCollimatorFilter == null || myApp.settings.defaultCollimatorFilter != 0)
                {
                    mySocketProcessManager.resetPossibleAnswers();
                    mySocketProcessManager.addPossibleAnswer((int)msgID.ACK);
                    mySocketProcessManager.addPossibleAnswer((int)msgID.NOK);
                    mySocketProcessManager.startProcessTimeout(3000);
                    setCollimatorFilter(Convert.ToInt32(myApp.settings.defaultCollimatorFilter));

                }
                else mySocketProcessManager.next();
            }));

            startupCommands.Enqueue(new PlatinumProcess.Execute(() =>
            {
                mySocketProcessManager.resetProcessTimer();

                if (mySocketProcessManager.getAnswer((int)msgID.NOK))
                {
                    moverCommunicationEstablishmentFailed();
                    return;
                }

                mySocketProcessManager.resetPossibleAnswers();
                mySocketProcessManager.addPossibleAnswer((int)msgID.TABLE_POSITIONS);
                mySocketProcessManager.addPossibleAnswer((int)msgID.NOK);
                mySocketProcessManager.startProcessTimeout(3000);
                // askForStartupInformations is answered with TABLE_POSITIONS.
                askForStartupInformations();
            }));
            startupCommands.Enqueue(new PlatinumProcess.Execute(() =>
            {
                mySocketProcessManager.resetProcessTimer();

                if (mySocketProcessManager.getAnswer((int)msgID.NOK))
                {
                    moverCommunicationEstablishmentFailed();
                    return;
                }

                mySocketProcessManager.resetPossibleAnswers();
                mySocketProcessManager.addPossibleAnswer((int)msgID.DEVICE_INFORMATION);
                mySocketProcessManager.addPossibleAnswer((int)msgID.NOK);
                mySocketProcessManager.startProcessTimeout(3000);
                askForDeviceInformationPacket();
            }));
            startupCommands.Enqueue(new PlatinumProcess.Execute(() =>
            {
                mySocketProcessManager.resetProcessTimer();

                if (mySocketProcessManager.getAnswer((int)msgID.NOK))
                {
                    moverCommunicationEstablishmentFailed();
                    return;
                }

                mySocketProcessManager.resetPossibleAnswers();
                mySocketProcessManager.addPossibleAnswer((int)msgID.ACK);
                mySocketProcessManager.addPossibleAnswer((int)msgID.NOK);
                mySocketProcessManager.startProcessTimeout(3000);

                sendTrackingForbidden();
            }));
            startupCommands.Enqueue(new PlatinumProcess.Execute(() =>
            {
                mySocketProcessManager.resetProcessTimer();

                if (mySocketProcessManager.getAnswer((int)msgID.NOK))
                {
                    moverCommunicationEstablishmentFailed();
                    return;
                }

                // Only MachineType 2 gets the SFD information, with the cassette auto-eject
                // setting; other types pass on.
                if(Convert.ToUInt16(myApp.settings.MachineType) == 2)
                {
                    mySocketProcessManager.resetPossibleAnswers();
                    mySocketProcessManager.addPossibleAnswer((int)msgID.ACK);
                    mySocketProcessManager.addPossibleAnswer((int)msgID.NOK);
                    mySocketProcessManager.startProcessTimeout(3000);

                    bool eject = Convert.ToBoolean(myApp.settings.CassetteAutoeject);

                    sendSFDInformation(eject, null, null);
                }
                else mySocketProcessManager.next();
            }));
            startupCommands.Enqueue(new PlatinumProcess.Execute(() =>
            {
                mySocketProcessManager.resetProcessTimer();

                if (mySocketProcessManager.getAnswer((int)msgID.NOK))
                {
                    moverCommunicationEstablishmentFailed();
                    return;
                }

                // MachineType 2 asks for cassette and 3 for detector information, both answered by
                // CASSETE_INFORMATION; other types pass on.
                if (Convert.ToUInt16(myApp.settings.MachineType) == 2)
                {
                    mySocketProcessManager.resetPossibleAnswers();
                    mySocketProcessManager.addPossibleAnswer((int)msgID.CASSETE_INFORMATION);
                    mySocketProcessManager.addPossibleAnswer((int)msgID.NOK);
                    mySocketProcessManager.startProcessTimeout(3000);
                    askForCassetteInformation();
                }
                else if(Convert.ToUInt16(myApp.settings.MachineType) == 3)
                {
                    mySocketProcessManager.resetPossibleAnswers();
                    mySocketProcessManager.addPossibleAnswer((int)msgID.CASSETE_INFORMATION);
                    mySocketProcessManager.addPossibleAnswer((int)msgID.NOK);
                    mySocketProcessManager.startProcessTimeout(3000);
                    askForDetectorInformation();
                }
                else mySocketProcessManager.next();
            }));
            startupCommands.Enqueue(new PlatinumProcess.Execute(() => 
            {
                mySocketProcessManager.resetProcessTimer();

                if (mySocketProcessManager.getAnswer((int)msgID.NOK))
                {
                    moverCommunicationEstablishmentFailed();
                    return;
                }

                mySocketProcessManager.resetPossibleAnswers();
                mySocketProcessManager.addPossibleAnswer((int)msgID.EVENT_SUBSCRIPTION_CONFIRMATION);
                mySocketProcessManager.addPossibleAnswer((int)msgID.NOK);
                mySocketProcessManager.startProcessTimeout(3000);
                // Events are subscribed with the TableRefresh setting as the second argument.
                myProtocol.subscribeToPlatinumEvents(true, Convert.ToUInt16(myApp.settings.TableRefresh));
            }));

            startupCommands.Enqueue(new PlatinumProcess.Execute(() =>
            {
                mySocketProcessManager.resetProcessTimer();

                if (mySocketProcessManager.getAnswer((int)msgID.NOK))
                {
                    moverCommunicationEstablishmentFailed();
                    return;
                }

                // Only at this point does areProcessCommunicationsClosed clear and
                // socketConnexionEstablishedHandlers fire, so listeners see a usable link only
                // after every startup request was answered.
                mySocketProcessManager.endOfProcess();
                isSendingStartupSequence = false;
                areProcessCommunicationsClosed = false;

                if (socketConnexionEstablishedHandlers != null) socketConnexionEstablishedHandlers(this, EventArgs.Empty);

                updateDRXGeneratorStatus();
            }));
        }

        #endregion

        #endregion

        #region Callback events

        private void tablePositionReached(object sender, EventArgs ca)
        {
            // TABLE_POSITION_REACHED goes to myProcessManager before tablePositionReachedHandlers
            // are raised.
            myProcessManager.newAnswerReceived((int)msgID.TABLE_POSITION_REACHED);
            if (tablePositionReachedHandlers != null) tablePositionReachedHandlers(this, EventArgs.Empty);
        }

        public void simulateMovePressed()
        {
            myProtocol.simulateMovePressed();
            return;
        }

        #endregion

        #region Ask for msg procedures

        public void askForCassetteInformation()
        {
            myProtocol.askForCassetteInformation();
        }

        public void askForDetectorInformation()
        {
            myProtocol.askForDetectorInformation();
        }

        public void askForMoverStatus()
        {
            myProtocol.AskForMoverStatus();
        }

        #endregion

        void askForTablePositions()
        {
            myProtocol.askForTablePositions();
        }

        public void askForStartupInformations()
        {
            myProtocol.askForStartupInformations();
        }

        public void detectorSupportOrientationChanged(int orientation, bool getAnswer)
        {
            // Acts only on a first or changed orientation, so a repeat raises nothing.
            if (myDetectorInformation.orientation == null || (myDetectorInformation.orientation != orientation ))
            {
                myDetectorInformation.orientation = orientation;
                // Portrait is passed on as DETECTOR_SUPPORT_ORIENTATION_HORIZONTAL and Landscape
                // as DETECTOR_SUPPORT_ORIENTATION_VERTICAL. Any other value is stored and raised
                // without an answer.
                if (myDetectorInformation.orientation == ((ushort)BELVEVEXProtocol.DetectorOrientationData.Portrait)) myProcessManager.newAnswerReceived((int)msgID.DETECTOR_SUPPORT_ORIENTATION_HORIZONTAL);
                else if (myDetectorInformation.orientation == ((ushort)BELVEVEXProtocol.DetectorOrientationData.Landscape)) myProcessManager.newAnswerReceived((int)msgID.DETECTOR_SUPPORT_ORIENTATION_VERTICAL);

                if (DetectorSupportOrientationChanged != null) DetectorSupportOrientationChanged(this, new IntEventArgs(orientation));
            }

        }

        public void startUROExam(ushort speed, UnitValue centerPosition)
        {
            // Same pattern as the other wrappers: exceptions are logged, not rethrown.
            try
            {
                myProtocol.startUROExam(speed, centerPosition);
            }
            catch (Exception ex)
            {
                myLogs.addLogEntry("TableService startUROExam - " + PlatinumTools.getEntireExceptionMessage(ex), EventTypes.error);
            }
        }

        void graphyExposureEnded(object sender, EventArgs e)
        {
            // After an exposure, the last radio values and DAP go to the WS side, but only when
            // that side may get a packet and its protocol exists.
            if(isAllowedToInitiateWSPacket() && myRennotoProtocol != null)
            {
                //Radio
                RadioSettingsUpdates currentRadioParam = CorrespondanceTables.Instance.lastRadioParameters;

                DAPSettingsUpdates currentDAPParam = CorrespondanceTables.Instance.lastDAPParameters;

                // A missing DAP record or a missing last-exposure value is sent as 0.0 in uGy, s
                // and m2 units rather than skipped.
                DoseValue dapValue;
                if (currentDAPParam == null || currentDAPParam.DapLastExposure == null)
                    dapValue = new DoseValue(Units.Instance.uGy, Units.Instance.s, Units.Instance.m2, 0.0);
                else dapValue = currentDAPParam.DapLastExposure;

                myRennotoProtocol.sendLastExposureParameters(currentRadioParam.kVp, currentRadioParam.mA, currentRadioParam.mAs,currentRadioParam.ms, dapValue);
            }
        }
    }
}
