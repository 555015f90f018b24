/*
 * Sends table commands through myProtocol and, for multi-step operations, builds queues of
 * PlatinumProcess.Execute steps that a process manager runs in order. In most steps the code
 * clears and registers the answer codes it expects, starts a timeout and sends one request. The
 * next step then resets the timer, treats answer 12 as failure and otherwise sends the following
 * request, so only one exchange is outstanding at a time. Results go out through events such as
 * CalibrationParametersSet, CalibrationModeSet, UnsetCalibrationMode and AlignmentSucceeded, and a
 * completion callback handles cancellation. Shared fields such as currentMoverStatus,
 * tableAligning and isLoadingWorkstation decide which steps send and which events fire, while the
 * simple commands are thin wrappers that mostly log protocol exceptions.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;
using System.ServiceModel;
using System.Windows.Controls;
using System.Windows.Media.Effects;


using System.Net.Sockets;
using System.Timers;

namespace PlatinumView
{
    public partial class TableService
    {
        /// <summary>
        /// Uploads one axis's calibration in two exchanges, positions first and then ramps and
        /// speeds, and raises CalibrationParametersSet once with the overall result. The runtime type of calib must
        /// match the axis index, or the cast in the switch throws inside the queued step.
        /// </summary>
        public void setAxisCalibration(object calib, int axisIndex)
        {
            Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Calibration | Control | Recording calibration for Axis=" + axisIndex);
            // Steps run one at a time in queue order, and each later step reads the answers
            // gathered for the request the step before it sent. The order of the Enqueue calls is
            // therefore the protocol order.
            Queue<PlatinumProcess.Execute> newProcesses = new Queue<PlatinumProcess.Execute>();
            newProcesses.Enqueue(delegate
            {
                //Set Calibration
                mySocketProcessManager.resetPossibleAnswers();
                // Later steps test answer 23 as acceptance and 12 as refusal, so both are
                // registered before the positions upload is sent.
                mySocketProcessManager.addPossibleAnswer(23);
                mySocketProcessManager.addPossibleAnswer(12);
                // The timeout is started before the request goes out, and the next step stops it
                // with resetProcessTimer before it looks at the answers.
                mySocketProcessManager.startProcessTimeout(5000);

                // Both switches accept the same thirteen indices, 1 to 8 and 12 to 16, and pair
                // each with one calibration type. Axes 1, 2, 4 and 5 share BrushlessCalibration,
                // so index 2 with any BrushlessCalibration is sent as tube positions, while index
                // 2 with a BrushlessLifterCalibration fails the cast.
                switch(axisIndex)
                {
                    case 1: myProtocol.setTiltingPositionsCalibration((BrushlessCalibration)calib); break;
                    case 2: myProtocol.setTubePositionsCalibration((BrushlessCalibration)calib); break;
                    case 4: myProtocol.setColumnPositionsCalibration((BrushlessCalibration)calib); break;
                    case 5: myProtocol.setFlatPanelPositionsCalibration((BrushlessCalibration)calib); break;
                    case 3: myProtocol.setLifterPositionsCalibration((BrushlessLifterCalibration)calib); break;
                    case 6: myProtocol.setLongitudinalPanelPositionsCalibration((LongitudinalPanelCalibration)calib); break;
                    case 8: myProtocol.setTransversalPanelPositionsCalibration((TransversalPanelCalibration)calib); break;
                    case 7: myProtocol.setFocalPositionsCalibration((FocalCalibration)calib); break;
                    case 13: myProtocol.setSFDPositionsCalibration((SFDCalibration)calib); break;
                    case 14: myProtocol.setCompressionPositionsCalibration((CompressionCalibration)calib); break;
                    case 12: myProtocol.setVariousPositionsCalibration((VariousCalibration)calib); break;
                    case 15: myProtocol.setVariousPositionsCalibration2((VariousCalibration2)calib); break;
                    case 16: myProtocol.setLEDCalibration((LEDCalibration)calib); break;
                    // Any other index, for example 9, reports failure and ends the process without
                    // sending anything.
                    default: if (CalibrationParametersSet != null) CalibrationParametersSet(this, new BoolEventArgs(false)); mySocketProcessManager.endOfProcess(); break;
                }
            });

            newProcesses.Enqueue(delegate
            {
                // Stops the timeout started by the previous step before the answers are examined.
                mySocketProcessManager.resetProcessTimer();
                // A refusal of the positions aborts the whole upload, so ramps and speeds are
                // never sent for an axis whose positions were refused.
                if (mySocketProcessManager.getAnswer(12))
                {
                    myLogs.addLogEntry("Unable to load position calibration", EventTypes.error);
                    if (CalibrationParametersSet != null)
                        CalibrationParametersSet(this, new BoolEventArgs(false));
                    mySocketProcessManager.endOfProcess();
                    return;
                }

                if (mySocketProcessManager.getAnswer(23))
                {
                    // The second exchange registers the same two codes afresh and starts its own
                    // timeout before ramps and speeds are sent.
                    mySocketProcessManager.resetPossibleAnswers();
                    mySocketProcessManager.addPossibleAnswer(23);
                    mySocketProcessManager.addPossibleAnswer(12);
                    mySocketProcessManager.startProcessTimeout(5000);

                    switch (axisIndex)
                    {
                        case 1: myProtocol.setTiltingRampsSpeedsCalibration((BrushlessCalibration)calib); break;
                        case 2: myProtocol.setTubeRampsSpeedsCalibration((BrushlessCalibration)calib); break;
                        case 4: myProtocol.setColumnRampsSpeedsCalibration((BrushlessCalibration)calib); break;
                        case 5: myProtocol.setFlatPanelRampsSpeedsCalibration((BrushlessCalibration)calib); break;
                        case 3: myProtocol.setLifterRampsSpeedsCalibration((BrushlessLifterCalibration)calib); break;
                        case 6: myProtocol.setLongitudinalPanelRampsSpeedsCalibration((LongitudinalPanelCalibration)calib); break;
                        case 8: myProtocol.setTransversalPanelRampsSpeedsCalibration((TransversalPanelCalibration)calib); break;
                        case 7: myProtocol.setFocalRampsSpeedsCalibration((FocalCalibration)calib); break;
                        case 13: myProtocol.setSFDRampsSpeedsCalibration((SFDCalibration)calib); break;
                        case 14: myProtocol.setCompressionRampsSpeedsCalibration((CompressionCalibration)calib); break;
                        case 12: myProtocol.setVariousRampsSpeedsCalibration((VariousCalibration)calib); break;
                        // In this second exchange axis 15 sends setVariousPositionsCalibration3
                        // rather than a ramps-and-speeds call, so its upload consists of two
                        // position blocks.
                        case 15: myProtocol.setVariousPositionsCalibration3((VariousCalibration2)calib); break;
                        // For LEDs, next() moves on to the final step without sending a second
                        // request, so the LED upload is a single exchange.
                        case 16: mySocketProcessManager.next(); break; //No ramps & speeds parameters for LEDs
                        default: if (CalibrationParametersSet != null) CalibrationParametersSet(this, new BoolEventArgs(false)); mySocketProcessManager.endOfProcess(); break;
                    }
                }
            });

            newProcesses.Enqueue(delegate
            {
                mySocketProcessManager.resetProcessTimer();
                // A refusal here comes after the positions were accepted, yet the failure event is
                // still raised and the process ends.
                if (mySocketProcessManager.getAnswer(12))
                {
                    myLogs.addLogEntry("Unable to load ramps & speeds calibration", EventTypes.error);
                    if (CalibrationParametersSet != null)
                        CalibrationParametersSet(this, new BoolEventArgs(false));
                    mySocketProcessManager.endOfProcess();
                    return;
                }

                // Answer 15 is accepted here along with 23. The mover-status step of
                // setCalibrationMode accepts 15 in the same way alongside its own code.
                if (mySocketProcessManager.getAnswer(23) || mySocketProcessManager.getAnswer(15))
                {
                    if (CalibrationParametersSet != null)
                        CalibrationParametersSet(this, new BoolEventArgs(true));
                    mySocketProcessManager.endOfProcess();
                }
            });

            // The completion callback reports failure only on cancellation, because every normal
            // outcome has already raised CalibrationParametersSet inside the steps. The label
            // string names this sequence to the process manager.
            mySocketProcessManager.executeCompositeCommands(newProcesses, "setAxisCalibration (Table)", (cancelled) =>
            {
                if (cancelled && CalibrationParametersSet != null)
                    CalibrationParametersSet(this, new BoolEventArgs(false));
            });
        }

        /// <summary>
        /// Like the two wrappers after it, this has no try/catch. An exception from myProtocol
        /// reaches the caller, whereas setInDirectMode and the later wrappers log it instead.
        /// </summary>
        public void switchCollimatorLight()
        {
            myProtocol.lightCollimator();
        }

        public void lightCollimatorIfSwitchedOff()
        {
            myProtocol.checkAutoCollimatorLight();
        }

        public void releaseAllAlignments()
        {
            myProtocol.releaseAllAlignments();
        }

        /// <summary>
        /// Sends axis alignment 4 at once, whereas getAlignmentProcess sends alignment 1 only while
        /// the move button is held. A failure is logged, not thrown.
        /// </summary>
        public void setInDirectMode()
        {
            try
            {
                myProtocol.setAxisAlignment(4);
            }
            catch (Exception e)
            {
                myLogs.addLogEntry("TableService setAxisAlignment - " + PlatinumTools.getEntireExceptionMessage(e), EventTypes.error);
            }
        }

        public void restartCommunications()
        {
            myLogs.addLogEntry("Trying to force table hardware communications restart", EventTypes.error);
            // The restart runs on its own process manager, myRestartProcess, and not on
            // mySocketProcessManager.
            Queue<PlatinumProcess.Execute> newProcesses = new Queue<PlatinumProcess.Execute>();
            
            //Close
            newProcesses.Enqueue(delegate
            {
                // Answers 18, 19 and 12 are registered for the close, but no later step tests
                // which one arrived. The sequence goes on to reopen whatever the close returned.
                myRestartProcess.resetPossibleAnswers();
                myRestartProcess.addPossibleAnswer(18);
                myRestartProcess.addPossibleAnswer(19);
                myRestartProcess.addPossibleAnswer(12);
                // The close gets the longer window, 10000 against 5000 for the reopen.
                myRestartProcess.startProcessTimeout(10000);

                closeCommunications();
            });

            newProcesses.Enqueue(delegate
            {
                myRestartProcess.resetProcessTimer();
                myRestartProcess.resetPossibleAnswers();
                myRestartProcess.addPossibleAnswer(18);
                myRestartProcess.addPossibleAnswer(19);
                myRestartProcess.addPossibleAnswer(12);
                myRestartProcess.startProcessTimeout(5000);

                // The reopen is sent from the step after the close, so it is issued only after the
                // close step has been answered.
                openCommunications();
            });

            newProcesses.Enqueue(delegate
            {
                myRestartProcess.resetProcessTimer();
                // The outcome of the reopen is not checked. This step only stops the timer and
                // ends the process.
                myRestartProcess.endOfProcess();
            });

            // The completion callback is empty, so a cancelled restart raises no event.
            myRestartProcess.executeCompositeCommands(newProcesses, "restartCommunications (Table)", (cancelled) => { });
        }

        public void simulateGraphyButtonsRelease()
        {
            try
            {
                // Errors while starting the simulation are logged rather than passed to the
                // caller.
                myProtocol.startGraphyButtonsReleaseSimulation(500);
            }
            catch (Exception e)
            {
                myLogs.addLogEntry("TableService simulateGraphyButtonsRelease - " + PlatinumTools.getEntireExceptionMessage(e), EventTypes.error);
            }
        }

        public void allowMoveSimulationWhenPrepPressed(bool allow)
        {
            // askForMovePress is stored as the inverse of allow, so allow=true sets it false. It
            // is updated before the protocol call, so it changes even if that call throws.
            askForMovePress = !allow;
            myProtocol.allowMoveSimulationWhenPrepPressed(allow);
        }

        public void generatePrepRadReleasedWarning(bool check)
        {
            try
            {
                myProtocol.generatePrepRadReleasedWarning(check);
            }
            catch (Exception e)
            {
                myLogs.addLogEntry("TableService generatePrepRadReleasedWarning - " + PlatinumTools.getEntireExceptionMessage(e), EventTypes.error);
            }
        }

        public void sendSFDInformation(bool? autoEject, ushort? nbCuts, int? cassettePosition)
        {
            // The first argument is fixed to true. The three nullable values are passed on
            // unchanged, null included.
            myProtocol.sendSFDInformation(true, autoEject, nbCuts, cassettePosition);
        }

        public void sendNextCassetteCutEvent()
        {
            myProtocol.sendNextCassetteCutEvent();
        }

        public void setMoverStatus(ushort status)
        {
            try
            {
                // The second argument is always null. Exceptions are logged and not rethrown, so
                // the calibration steps that call this after starting a timeout do not see a
                // failed send as an exception.
                myProtocol.SetPlatinumStatus(status, null);
            }
            catch (Exception e)
            {
                myLogs.addLogEntry("TableService setMoverStatus - " + PlatinumTools.getEntireExceptionMessage(e), EventTypes.error);
            }
        }

        public void forbidTableMovements(MovementsForbidden structure)
        {
            try
            {
                // A null structure changes nothing: no JOG movement is allowed or forbidden, and
                // the structure is not sent.
                if (structure != null)
                {
                    // All JOG movements are allowed first, so each call replaces the previous set
                    // instead of adding to it. For example, a structure with only lifterForbidden
                    // and tubeForbidden set ends with movements 2 and 5 forbidden and all others
                    // allowed.
                    myProtocol.allowAllJOGMovements();

                    // Each flag maps to a fixed JOG index: long panel 0, trans panel 1, lifter 2,
                    // tilting 3, column 4, tube 5, focal 6, compression 8, col cross 9, col long
                    // 10 and iris 11. Index 7 is not forbidden by any flag here.
                    if (structure.colCrossForbidden)
                        myProtocol.forbidJOGMovement(9);

                    if (structure.colLongForbidden)
                        myProtocol.forbidJOGMovement(10);

                    if (structure.columnForbidden)
                        myProtocol.forbidJOGMovement(4);

                    if (structure.compressionForbidden)
                        myProtocol.forbidJOGMovement(8);

                    if (structure.focalForbidden)
                        myProtocol.forbidJOGMovement(6);

                    if (structure.irisForbidden)
                        myProtocol.forbidJOGMovement(11);

                    if (structure.lifterForbidden)
                        myProtocol.forbidJOGMovement(2);

                    if (structure.longPanelForbidden)
                        myProtocol.forbidJOGMovement(0);

                    if (structure.tiltingForbidden)
                        myProtocol.forbidJOGMovement(3);

                    if (structure.transPanelForbidden)
                        myProtocol.forbidJOGMovement(1);

                    if (structure.tubeForbidden)
                        myProtocol.forbidJOGMovement(5);

                    // After the individual JOG calls, the whole structure is also passed to
                    // myProtocol.forbidTableMovements.
                    myProtocol.forbidTableMovements(structure);
                }
            }
            catch (Exception e)
            {
                myLogs.addLogEntry("TableService forbidTableMovements - " + PlatinumTools.getEntireExceptionMessage(e), EventTypes.error);
            }
        }

        /// <summary>
        /// Entering calibration mode waits for a refresh, switches the mover status to 3, then
        /// reads positions 1 and 2, ramps and speeds 1 and 2 and the console information in that
        /// order, and raises CurrentCalibrationParameters with myTableCalibration. Leaving it restores axis limits and mover
        /// status 4 and raises UnsetCalibrationMode. Each step aborts on answer 12.
        /// </summary>
        public void setCalibrationMode(bool calib)
        {
            try
            {
                // One queue is built for either entering or leaving calibration mode, and the
                // single executeCompositeCommands call below runs it.
                Queue<PlatinumProcess.Execute> newProcesses = new Queue<PlatinumProcess.Execute>();

                if (calib)
                {
                    newProcesses.Enqueue(delegate
                    {
                        // This first step sends nothing. It registers ten codes and waits up to
                        // the timeout, and the next step goes on with any of them except 12, which
                        // the log describes as missing refresh info.
                        mySocketProcessManager.resetPossibleAnswers();
                        mySocketProcessManager.addPossibleAnswer(13);
                        mySocketProcessManager.addPossibleAnswer(3);
                        mySocketProcessManager.addPossibleAnswer(20);
                        mySocketProcessManager.addPossibleAnswer(9);
                        mySocketProcessManager.addPossibleAnswer(10);
                        mySocketProcessManager.addPossibleAnswer(8);
                        mySocketProcessManager.addPossibleAnswer(68);
                        mySocketProcessManager.addPossibleAnswer(73);
                        mySocketProcessManager.addPossibleAnswer(30);
                        mySocketProcessManager.addPossibleAnswer(12);

                        mySocketProcessManager.startProcessTimeout(6000);
                    });

                    newProcesses.Enqueue(delegate
                    {
                        mySocketProcessManager.resetProcessTimer();

                        if (mySocketProcessManager.getAnswer(12))
                        {
                            myLogs.addLogEntry("Could not set in calibration status because of missing refresh info", EventTypes.error);
                            if (CalibrationModeSet != null)
                                CalibrationModeSet(this, new BoolEventArgs(false));
                            mySocketProcessManager.endOfProcess();
                            return;
                        }

                        //Refresh ok
                        if(currentMoverStatus == null || currentMoverStatus != 3)
                        {
                            // The status request is sent only when the known mover status is
                            // unknown or differs from 3. Otherwise next() moves on without
                            // sending, and the following step looks for answer 30 or 15.
                            mySocketProcessManager.resetPossibleAnswers();
                            mySocketProcessManager.addPossibleAnswer(30);
                            mySocketProcessManager.addPossibleAnswer(12);
                            mySocketProcessManager.startProcessTimeout(3000);

                            // setMoverStatus catches its own exceptions, so a failed send does not
                            // leave this step through an exception; the step keeps waiting on the
                            // 30 or 12 registered above.
                            setMoverStatus(3);
                        }
                        else
                            mySocketProcessManager.next();
                    });

                    newProcesses.Enqueue(delegate
                    {
                        mySocketProcessManager.resetProcessTimer();

                        if (mySocketProcessManager.getAnswer(12))
                        {
                            myLogs.addLogEntry("Impossible to change mover status - calibration process", EventTypes.error);
                            if (CalibrationModeSet != null)
                                CalibrationModeSet(this, new BoolEventArgs(false));
                            mySocketProcessManager.endOfProcess();
                            return;
                        }

                        // CalibrationModeSet success is raised as soon as the status is set, before the
                        // calibration parameters are read, so a later read failure raises CalibrationModeSet a
                        // second time with false.
                        if (mySocketProcessManager.getAnswer(30) || mySocketProcessManager.getAnswer(15))
                        {
                            //Changed status
                            if (CalibrationModeSet != null)
                                CalibrationModeSet(this, new BoolEventArgs(true));

                            //Get current table parameters
                            mySocketProcessManager.resetPossibleAnswers();
                            // From here each read registers answer 7 as its reply and 12 as its
                            // failure, each with a 3000 timeout, and only one read is outstanding
                            // at a time.
                            mySocketProcessManager.addPossibleAnswer(7);
                            mySocketProcessManager.addPossibleAnswer(12);
                            mySocketProcessManager.startProcessTimeout(3000);

                            myProtocol.askForCalibrationParametersPositions1();
                        }
                    });

                    newProcesses.Enqueue(delegate
                    {
                        mySocketProcessManager.resetProcessTimer();

                        if (mySocketProcessManager.getAnswer(12))
                        {
                            myLogs.addLogEntry("Impossible to get calibration positions 1", EventTypes.error);
                            if (CalibrationModeSet != null)
                                CalibrationModeSet(this, new BoolEventArgs(false));
                            mySocketProcessManager.endOfProcess();
                            return;
                        }

                        // Steps four to seven check only for 12. Any other answer that lets the
                        // step run is taken as success of the previous read, and the next read is
                        // sent.
                        mySocketProcessManager.resetPossibleAnswers();
                        mySocketProcessManager.addPossibleAnswer(7);
                        mySocketProcessManager.addPossibleAnswer(12);
                        mySocketProcessManager.startProcessTimeout(3000);
                        myProtocol.askForCalibrationParametersPositions2();
                    });

                    newProcesses.Enqueue(delegate
                    {
                        mySocketProcessManager.resetProcessTimer();

                        if (mySocketProcessManager.getAnswer(12))
                        {
                            myLogs.addLogEntry("Impossible to get calibration positions 2", EventTypes.error);
                            if (CalibrationModeSet != null)
                                CalibrationModeSet(this, new BoolEventArgs(false));
                            mySocketProcessManager.endOfProcess();
                            return;
                        }

                        mySocketProcessManager.resetPossibleAnswers();
                        mySocketProcessManager.addPossibleAnswer(7);
                        mySocketProcessManager.addPossibleAnswer(12);
                        mySocketProcessManager.startProcessTimeout(3000);
                        myProtocol.askForCalibrationParametersRampsAndSpeeds1();
                    });

                    newProcesses.Enqueue(delegate
                    {
                        mySocketProcessManager.resetProcessTimer();

                        if (mySocketProcessManager.getAnswer(12))
                        {
                            myLogs.addLogEntry("Impossible to get calibration ramps and speeds 1", EventTypes.error);
                            if (CalibrationModeSet != null)
                                CalibrationModeSet(this, new BoolEventArgs(false));
                            mySocketProcessManager.endOfProcess();
                            return;
                        }

                        mySocketProcessManager.resetPossibleAnswers();
                        mySocketProcessManager.addPossibleAnswer(7);
                        mySocketProcessManager.addPossibleAnswer(12);
                        mySocketProcessManager.startProcessTimeout(3000);
                        myProtocol.askForCalibrationParametersRampsAndSpeeds2();
                    });

                    newProcesses.Enqueue(delegate
                    {
                        mySocketProcessManager.resetProcessTimer();

                        if (mySocketProcessManager.getAnswer(12))
                        {
                            myLogs.addLogEntry("Impossible to get calibration ramps and speeds 2", EventTypes.error);
                            if (CalibrationModeSet != null)
                                CalibrationModeSet(this, new BoolEventArgs(false));
                            mySocketProcessManager.endOfProcess();
                            return;
                        }

                        mySocketProcessManager.resetPossibleAnswers();
                        mySocketProcessManager.addPossibleAnswer(7);
                        mySocketProcessManager.addPossibleAnswer(12);
                        mySocketProcessManager.startProcessTimeout(3000);
                        // Console information is the fifth and last read before the calibration
                        // object is published.
                        myProtocol.askForConsoleInformation();
                    });

                    newProcesses.Enqueue(delegate
                    {
                        mySocketProcessManager.resetProcessTimer();

                        if (mySocketProcessManager.getAnswer(12))
                        {
                            myLogs.addLogEntry("Impossible to get console information (calibration)", EventTypes.error);
                            if (CalibrationModeSet != null)
                                CalibrationModeSet(this, new BoolEventArgs(false));
                            mySocketProcessManager.endOfProcess();
                            return;
                        }

                        // CurrentCalibrationParameters carries the myTableCalibration object as filled by the answers to
                        // the reads above.
                        if (CurrentCalibrationParameters != null)
                            CurrentCalibrationParameters(this, new ObjectEventArgs<TableCalibration>(myTableCalibration));

                        // endOfProcess here completes a successful entry. The completion callback
                        // below then calls unsetCalibratedAxis.
                        mySocketProcessManager.endOfProcess();
                    });
                }
                else
                {
                    //Unset calibration mode
                    newProcesses.Enqueue(delegate
                    {
                        // These are the same ten codes as in the entering branch, registered in a
                        // different order, with the same 6000 timeout and nothing sent.
                        mySocketProcessManager.resetPossibleAnswers();
                        mySocketProcessManager.addPossibleAnswer(13);
                        mySocketProcessManager.addPossibleAnswer(3);
                        mySocketProcessManager.addPossibleAnswer(20);
                        mySocketProcessManager.addPossibleAnswer(9);
                        mySocketProcessManager.addPossibleAnswer(68);
                        mySocketProcessManager.addPossibleAnswer(73);
                        mySocketProcessManager.addPossibleAnswer(10);
                        mySocketProcessManager.addPossibleAnswer(8);
                        mySocketProcessManager.addPossibleAnswer(12);
                        mySocketProcessManager.addPossibleAnswer(30);

                        mySocketProcessManager.startProcessTimeout(6000);
                    });

                    newProcesses.Enqueue(delegate
                    {
                        mySocketProcessManager.resetProcessTimer();

                        if (mySocketProcessManager.getAnswer(12))
                        {
                            myLogs.addLogEntry("Could not unset calibration status because of missing refresh info", EventTypes.error);
                            if (UnsetCalibrationMode != null)
                                UnsetCalibrationMode(this, new BoolEventArgs(false));
                            mySocketProcessManager.endOfProcess();
                            return;
                        }

                        //Restore all axis limits
                        mySocketProcessManager.resetPossibleAnswers();
                        mySocketProcessManager.addPossibleAnswer(0);
                        mySocketProcessManager.addPossibleAnswer(12);
                        mySocketProcessManager.startProcessTimeout(3000);
                        // Axis limits are restored with ExpandRepairAllAxisLimits(1), and the next
                        // step treats only answer 0 as done. While calibrating, setCalibratedAxis
                        // calls ExpandAxisLimits for a single axis.
                        myProtocol.ExpandRepairAllAxisLimits(1);
                    });

                    newProcesses.Enqueue(delegate
                    {
                        mySocketProcessManager.resetProcessTimer();

                        if (mySocketProcessManager.getAnswer(12))
                        {
                            myLogs.addLogEntry("Impossible to restore axis extension - unset calibration process", EventTypes.error);
                            if (UnsetCalibrationMode != null)
                                UnsetCalibrationMode(this, new BoolEventArgs(false));
                            mySocketProcessManager.endOfProcess();
                            return;
                        }

                        //We really reinitialized limits
                        if (mySocketProcessManager.getAnswer(0))
                        {
                            //Restore previous mover status
                            if (currentMoverStatus == null || currentMoverStatus != 4)
                            {
                                // Mover status 4 is sent only if the known status is unknown or
                                // differs from 4. This exchange expects answer 3, not the 30 used
                                // when status 3 is set.
                                mySocketProcessManager.resetPossibleAnswers();
                                mySocketProcessManager.addPossibleAnswer(3);
                                mySocketProcessManager.addPossibleAnswer(12);
                                mySocketProcessManager.startProcessTimeout(3000);

                                setMoverStatus(4);
                            }
                            else
                                mySocketProcessManager.next();
                        }
                    });

                    newProcesses.Enqueue(delegate
                    {
                        mySocketProcessManager.resetProcessTimer();

                        // This final step raises UnsetCalibrationMode once, with false on 12 and
                        // true otherwise, and ends the process in both cases.
                        if (mySocketProcessManager.getAnswer(12))
                        {
                            myLogs.addLogEntry("Impossible to restore mover status - unset calibration process", EventTypes.error);
                            if (UnsetCalibrationMode != null)
                                UnsetCalibrationMode(this, new BoolEventArgs(false));
                        }
                        else
                        {
                            if (UnsetCalibrationMode != null)
                                UnsetCalibrationMode(this, new BoolEventArgs(true));
                        }
                        mySocketProcessManager.endOfProcess();
                    });
                }

                // The calibrated axis is cleared on every completion, whether entering or leaving
                // calibration mode and whether cancelled or not. Cancellation raises UnsetCalibrationMode even when
                // the mode was being entered.
                mySocketProcessManager.executeCompositeCommands(newProcesses, "setCalibrationMode (Table)", (cancelled) =>
                {
                    myProtocol.unsetCalibratedAxis();

                    if (cancelled)
                    {
                        if (UnsetCalibrationMode != null)
                            UnsetCalibrationMode(this, new BoolEventArgs(false));
                    }
                });
            }
            catch (Exception e)
            {
                myLogs.addLogEntry("TableService setCalibrationMode - " + PlatinumTools.getEntireExceptionMessage(e), EventTypes.error);
            }
        }

        public void setCalibratedAxis(ushort axis)
        {
            try
            {
                // One HMI axis number is converted twice, and each protocol call gets the number
                // from its own conversion. fromIHMToSetJogMovements feeds setCalibratedAxis, and
                // fromIHMToSetCalibrationAxis feeds ExpandAxisLimits.
                ushort limitsAxis = ProtocolImplementation.fromIHMToSetJogMovements(axis);
                myProtocol.setCalibratedAxis(limitsAxis);

                ushort calibAxis = ProtocolImplementation.fromIHMToSetCalibrationAxis(axis);
                myProtocol.ExpandAxisLimits(calibAxis);
            }
            catch (Exception e)
            {
                myLogs.addLogEntry("TableService setCalibratedAxis - " + PlatinumTools.getEntireExceptionMessage(e), EventTypes.error);
            }
        }

        public void setMutedJogMode(bool muted)
        {
            try
            {
                // Like the other logging wrappers, this prefixes the logged message with the
                // method name so the entry shows which command failed.
                myProtocol.setMutedJogMode(muted);
            }
            catch (Exception e)
            {
                myLogs.addLogEntry("TableService setMutedJogMode - " + PlatinumTools.getEntireExceptionMessage(e), EventTypes.error);
            }
        }

        public void setCollimatorMaxLongPosition()
        {
            try
            {
                myProtocol.setCollimatorMaxLongPosition();
            }
            catch(Exception e)
            {
                myLogs.addLogEntry("TableService setCollimatorMaxLongPosition - " + PlatinumTools.getEntireExceptionMessage(e), EventTypes.error);
            }
        }

        public void setCollimatorPosition(AxisPositions[] set)
        {
            try
            {
                // The array is passed to myProtocol as given, and errors are logged rather than
                // thrown.
                myProtocol.setCollimatorPosition(set);
            }
            catch (Exception e)
            {
                myLogs.addLogEntry("TableService setCollimatorPosition - " + PlatinumTools.getEntireExceptionMessage(e), EventTypes.error);
            }
        }

        public void HMICancelledLastQuery()
        {
            // Posts answer 4 to myProcessManager as if it had been received, with true as the
            // second argument. A running step on that manager that registered 4, such as the one
            // getAlignmentProcess builds when given myProcessManager, then takes the loading as
            // cancelled.
            myProcessManager.newAnswerReceived(4, true);
        }

        public void tablePresetLoadingComplete()
        {
            // Turns completion of table preset loading into answer 105 on myProcessManager, for a
            // step that waits on that code.
            myProcessManager.newAnswerReceived(105, true);
        }

        public void HMIRetriesMetadataDownload()
        {
            // Turns the HMI's retry of the metadata download into answer 75 on myProcessManager.
            myProcessManager.newAnswerReceived(75, true);
        }

        public void HMICancelsTomosynthesis()
        {
            // Turns the HMI's tomosynthesis cancellation into answer 74 on myProcessManager.
            myProcessManager.newAnswerReceived(74, true);
        }

        /// <summary>
        /// Builds, but does not start, a three-step alignment or workstation-loading sequence on
        /// toUse, and assigns toUse.nextProcessEnd at build time. Building another sequence on the
        /// same manager before this one finishes therefore replaces that handler.
        /// alignmentProcessOnly chooses the reporting events: AlignmentSucceeded for alignment
        /// only, and WorkstationLoadingCancelled or ContextLoadedEvent for loading.
        /// </summary>
        private Queue<PlatinumProcess.Execute> getAlignmentProcess(bool alignmentProcessOnly, bool loadImager, PlatinumProcess toUse)
        {
            Queue<PlatinumProcess.Execute> newProcesses = new Queue<PlatinumProcess.Execute>();
            newProcesses.Enqueue(delegate
            {
                //Set in alignement mode, and wait for a move press to allow movements
                isLoadingWorkstation = true;
                // Unlike the socket sequences, this step starts no timeout before it waits for
                // answer 4, 1 or 16.
                toUse.resetPossibleAnswers();

                toUse.addPossibleAnswer(4);
                toUse.addPossibleAnswer(1);
                toUse.addPossibleAnswer(16);

                tableAligning = true;
                myProtocol.tableIsAligning(tableAligning);

                // If move is already held when the step starts, alignment 1 is sent at once. The
                // two delegates installed below then follow later presses and releases.
                if (isMovePressed)
                {
                    myProtocol.setAxisAlignment(1);
                }
                myProtocol.toDoWhenMovePressed = delegate { myProtocol.setAxisAlignment(1); };
                myProtocol.toDoWhenMoveReleased = delegate { myProtocol.releaseAllAlignments(); };

                // WaitingForMovePressed(true) is raised only after the press and release delegates
                // are installed, so a press that follows the event is handled.
                if (WaitingForMovePressed != null)
                    WaitingForMovePressed(this, new BoolEventArgs(true), true);
            });

            newProcesses.Enqueue(delegate
            {
                //Need to clean and wait for end of alignment/loading
                if (toUse.getAnswer(16))
                {
                    if (alignmentProcessOnly)
                    {
                        if (AlignmentSucceeded != null)
                            AlignmentSucceeded(this, new BoolEventArgs(true));
                        isLoadingWorkstation = false;
                    }
                }
                else
                {
                    // Without answer 16, alignment only reports failure, and in every branch
                    // isLoadingWorkstation is cleared whichever code arrived.
                    if (alignmentProcessOnly)
                    {
                        if (AlignmentSucceeded != null)
                            AlignmentSucceeded(this, new BoolEventArgs(false));
                    }
                    else if (toUse.getAnswer(4))
                    {
                        if (WorkstationLoadingCancelled != null)
                            WorkstationLoadingCancelled(this, new EventArgs());
                    }
                    else if (toUse.getAnswer(1) && ContextLoadedEvent != null)
                        ContextLoadedEvent(this, new ObjectEventArgs<ImagerExamID>(null));

                    // With answer 4 the loading is reported cancelled through WorkstationLoadingCancelled; with answer 1
                    // it is reported through ContextLoadedEvent with a null exam ID.
                    isLoadingWorkstation = false;
                }
                // This cleanup runs whatever answer arrived: aligning is switched off, the wait
                // event is withdrawn, the move commands are reset and all alignments are released.
                tableAligning = false;
                myProtocol.tableIsAligning(tableAligning);

                if (WaitingForMovePressed != null)
                    WaitingForMovePressed(this, new BoolEventArgs(false), true);

                //Restore
                resetMoveCommands();
                // Only answer 0 is registered for the last step, which does not test it.
                toUse.resetPossibleAnswers();
                toUse.addPossibleAnswer(0);
                myProtocol.releaseAllAlignments();
            });

            newProcesses.Enqueue(delegate
            {
                // endOfProcess gets true unless answer 16 arrived in loading mode. For example,
                // alignment only with 16 passes true, loading with 16 passes false, and loading
                // with 4 passes true.
                toUse.endOfProcess(!isLoadingWorkstation);
            });

            // The completion handler repeats the aligning and move-command reset, so they also
            // happen when the sequence is cancelled before the second step runs. On cancellation
            // it also withdraws the wait, releases alignments, clears isLoadingWorkstation and
            // reports failure or cancellation according to the mode.
            toUse.nextProcessEnd = delegate(bool cancelled)
            {
                tableAligning = false;
                myProtocol.tableIsAligning(tableAligning);

                resetMoveCommands();

                if (cancelled)
                {
                    if (WaitingForMovePressed != null)
                        WaitingForMovePressed(this, new BoolEventArgs(false), true);

                    myProtocol.releaseAllAlignments();
                    isLoadingWorkstation = false;

                    if (alignmentProcessOnly)
                    {
                        if (AlignmentSucceeded != null)
                            AlignmentSucceeded(this, new BoolEventArgs(false));
                    }
                    else
                    {
                        if (WorkstationLoadingCancelled != null)
                            WorkstationLoadingCancelled(this, new EventArgs());
                    }
                }
            };

            // The queue is returned unstarted. The caller has to run it on toUse, because every
            // step and the completion handler refer to that manager.
            return newProcesses;
        }
    }
}
