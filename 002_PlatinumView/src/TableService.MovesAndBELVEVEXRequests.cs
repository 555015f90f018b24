/*
 * Builds the step queues that jog each table axis to both of its limits and back, and handles
 * BELVEVEX protocol requests. moveToLimits picks a recipe per axis number. Simple axes get fixed
 * command steps, and jogged axes go through getAxisLimitsMoveProcess, which centres the axis, jogs
 * it one way and then the other, and nests each phase as an inner process of the caller's
 * PlatinumProcess. Each step clears and re-registers the answer kinds its process accepts before
 * it sends the command. getCorrectCommandsPosition turns a control-axis number into a joystick
 * packet, and the timer handlers replay random joystick commands. The BELVEVEX handlers answer
 * each request with ack, busy or out-of-range, and some of them raise events for the exam layer.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Net.Sockets;
using System.Net.NetworkInformation;

namespace PlatinumView
{
    public partial class TableService
    {
        #region Moves

        /// <summary>
        /// Returns the queue for one axis number. Numbers not handled by the switch return an empty
        /// queue and leave toUse.nextProcessEnd untouched. Axes moved through
        /// getAxisLimitsMoveProcess get a queue that replaces the local one. The other axes fill
        /// the local queue directly and set their own end handler on toUse.
        /// </summary>
        private Queue<PlatinumProcess.Execute> moveToLimits(ushort axis, PlatinumProcess toUse)
        {
            // Starts empty, so an unmatched axis, or a case 6 machine type other than 2 or 3,
            // gives the caller a queue with no steps at all.
            Queue<PlatinumProcess.Execute> myQueue = new Queue<PlatinumProcess.Execute>();

            switch (axis)
            {
                case 0: //moving carriage axis
                    if (TestAPRStatusMessage != null)
                    {
                        TestAPRStatusMessage( this, new StringEventArgs( "Moving carriage axis..." ) );
                    }
                    Console.WriteLine("Moving carriage axis...");
                    // The centring target for this axis sets only column 0 in non-direct mode. The
                    // jog axis, calibration bounds and live position passed below are the ones
                    // this call uses to detect the limit.
                    TableConfiguration betweenLimitsFlat = new TableConfiguration();
                    betweenLimitsFlat.directMode = false;
                    betweenLimitsFlat.column = 0;
                    myQueue = getAxisLimitsMoveProcess(toUse, 96, 103, myApp.settings.ColumnControlAxis, myTableCalibration.flatPanelCalibration.minPosition, myTableCalibration.flatPanelCalibration.maxPosition, myLastTablePositions.flapPanel, Units.Instance.cm, betweenLimitsFlat);
                    break;
                case 8: //moving column axis
                    if (TestAPRStatusMessage != null)
                    {
                        TestAPRStatusMessage( this, new StringEventArgs( "Moving column axis..." ) );
                    }
                    Console.WriteLine("Moving column axis...");
                    // Unlike the carriage case, this centring target uses direct mode and also
                    // zeroes the tube field before the column axis is jogged.
                    TableConfiguration betweenLimitsColumn = new TableConfiguration();
                    betweenLimitsColumn.directMode = true;
                    betweenLimitsColumn.column = 0;
                    betweenLimitsColumn.tube = 0;
                    myQueue = getAxisLimitsMoveProcess(toUse, 91, 98, myApp.settings.ColumnControlAxis, myTableCalibration.columnCalibration.minPosition, myTableCalibration.columnCalibration.maxPosition, myLastTablePositions.Column, Units.Instance.cm, betweenLimitsColumn);
                    break;
                case 6: //moving detector support axis
                    // MachineType selects between two fixed two-position sequences. With any value
                    // other than 3 or 2, nothing is enqueued for this axis.
                    if (myApp.settings.MachineType == 3)
                    {
                        if (TestAPRStatusMessage != null)
                        {
                            TestAPRStatusMessage( this, new StringEventArgs( "Moving detector support axis..." ) );
                        }
                        Console.WriteLine("Moving detector axis...");
                        // Each position step clears the expected answers and registers only the
                        // one this command should produce, first for position 0 and then for
                        // position 1.
                        myQueue.Enqueue( delegate {
                            toUse.resetPossibleAnswers();
                            toUse.addPossibleAnswer(89);
                            this.setDetectorPosition(0);
                        } );
                        myQueue.Enqueue( delegate {
                            toUse.resetPossibleAnswers();
                            toUse.addPossibleAnswer(90);
                            this.setDetectorPosition(1);
                        } );
                        myQueue.Enqueue(delegate
                        {
                            toUse.endOfProcess(false);
                        });
                        // An empty end handler, so nothing is sent to the table when this sequence
                        // finishes or is cancelled.
                        toUse.nextProcessEnd = delegate(bool cancelled) {
                            //nothing
                        };
                    }
                    else if (myApp.settings.MachineType == 2)
                    {
                        if (TestAPRStatusMessage != null)
                        {
                            TestAPRStatusMessage( this, new StringEventArgs( "Moving cassette axis..." ) );
                        }
                        Console.WriteLine("Moving cassette axis...");
                        // Calls sendSFDInformation with null for both object arguments and only
                        // the last value changing, 0 and then 2, each with its own expected answer
                        // kind.
                        myQueue.Enqueue( delegate {
                            toUse.resetPossibleAnswers();
                            toUse.addPossibleAnswer(87);
                            this.sendSFDInformation(null, null, 0);
                        } );
                        myQueue.Enqueue( delegate {
                            toUse.resetPossibleAnswers();
                            toUse.addPossibleAnswer(88);
                            this.sendSFDInformation(null, null, 2);
                        } );
                        myQueue.Enqueue(delegate
                        {
                            toUse.endOfProcess(false);
                        });
                        toUse.nextProcessEnd = delegate(bool cancelled) {
                            //nothing
                        };
                    }
                    break;
                case 1: //moving compression axis
                    // The compression sequence runs only when the last known tilting position is
                    // exactly 0. Otherwise the queue holds a single step that ends the process at
                    // once, without setting an end handler.
                    if (this.myLastTablePositions.tilting.axisPosition == 0)
                    {
                        if (TestAPRStatusMessage != null)
                        {
                            TestAPRStatusMessage( this, new StringEventArgs( "Moving compression axis..." ) );
                        }
                        Console.WriteLine("Moving compression axis...");
                        // The six steps press down for up to 12000 ms, release with 1000 ms, press
                        // up for 7000 ms, release with 1000 ms, then press up for 7000 ms again.
                        // Each step except the last waits for answer kind 12.
                        myQueue.Enqueue( delegate {
                            toUse.resetPossibleAnswers();
                            toUse.addPossibleAnswer(12);
                            toUse.startProcessTimeout(12000);
                            this.myProtocol.compressionDownPressed(true);
                        } );
                        myQueue.Enqueue( delegate {
                            toUse.resetPossibleAnswers();
                            toUse.addPossibleAnswer(12);
                            toUse.startProcessTimeout(1000);
                            this.myProtocol.compressionDownPressed(false);
                        } );
                        myQueue.Enqueue( delegate {
                            toUse.resetPossibleAnswers();
                            toUse.addPossibleAnswer(12);
                            toUse.startProcessTimeout(7000);
                            this.myProtocol.compressionUpPressed(true);
                        } );
                        myQueue.Enqueue( delegate {
                            toUse.resetPossibleAnswers();
                            toUse.addPossibleAnswer(12);
                            toUse.startProcessTimeout(1000);
                            this.myProtocol.compressionUpPressed(false);
                        } );
                        myQueue.Enqueue( delegate {
                            toUse.resetPossibleAnswers();
                            toUse.addPossibleAnswer(12);
                            toUse.startProcessTimeout(7000);
                            this.myProtocol.compressionUpPressed(true);
                        } );
                        // The last step registers no answer. It releases the up command and ends
                        // the process in the same step.
                        myQueue.Enqueue( delegate {
                            toUse.resetPossibleAnswers();
                            this.myProtocol.compressionUpPressed(false);
                            toUse.endOfProcess(false);
                        } );
                        // Sends an all-empty jog packet when the process ends, whether or not it
                        // was cancelled, so no compression or jog command stays active.
                        toUse.nextProcessEnd = delegate(bool cancelled) {
                            this.myProtocol.sendJogMovementsPacket(ProtocolImplementation.getEmptyJogsCommands());
                        };
                    }
                    else
                    {
                        myQueue.Enqueue(delegate
                        {
                            toUse.endOfProcess(false);
                        });
                    }
                    break;
                case 5: //moving detector rotation axis
                    if (TestAPRStatusMessage != null)
                    {
                        TestAPRStatusMessage( this, new StringEventArgs( "Moving detector rotation axis..." ) );
                    }
                    Console.WriteLine("Moving detector rotate axis...");
                    // Moves to orientation 0 and then 1. Each step accepts only its own answer
                    // kind, 86 and then 85.
                    myQueue.Enqueue( delegate {
                        toUse.resetPossibleAnswers();
                        toUse.addPossibleAnswer(86);
                        this.setDetectorOrientation(0);
                    } );
                    myQueue.Enqueue( delegate {
                        toUse.resetPossibleAnswers();
                        toUse.addPossibleAnswer(85);
                        this.setDetectorOrientation(1);
                    } );
                    myQueue.Enqueue(delegate
                    {
                        toUse.endOfProcess(false);
                    });
                    toUse.nextProcessEnd = delegate(bool cancelled) {
                        //nothing
                    };
                    break;
                case 3: //moving focal axis
                    if (TestAPRStatusMessage != null)
                    {
                        TestAPRStatusMessage( this, new StringEventArgs( "Moving focal axis..." ) );
                    }
                    Console.WriteLine("Moving focal axis...");
                    // The focal axis is centred on a focal value of 1500.0 before its jog phases.
                    TableConfiguration betweenLimitsFocal = new TableConfiguration();
                    betweenLimitsFocal.directMode = false;
                    betweenLimitsFocal.focal = 1500.0;
                    myQueue = getAxisLimitsMoveProcess(toUse, 92, 99, myApp.settings.FocalControlAxis, myTableCalibration.sidCalibration.minPosition, myTableCalibration.sidCalibration.maxPosition, myLastTablePositions.focal, Units.Instance.cm, betweenLimitsFocal);
                    break;
                case 4: //moving grid support axis
                    if (TestAPRStatusMessage != null)
                    {
                        TestAPRStatusMessage( this, new StringEventArgs( "Moving grid support axis..." ) );
                    }
                    Console.WriteLine("Moving grid axis...");
                    // Each grid step also resets the process timer. The first two steps accept
                    // either of two answer kinds, so either reply lets the sequence go on.
                    myQueue.Enqueue( delegate {
                        toUse.resetProcessTimer();
                        toUse.resetPossibleAnswers();
                        toUse.addPossibleAnswer(82);
                        toUse.addPossibleAnswer(83);
                        this.setGridPosition(14);
                    } );
                    myQueue.Enqueue( delegate {
                        toUse.resetProcessTimer();
                        toUse.resetPossibleAnswers();
                        toUse.addPossibleAnswer(81);
                        toUse.addPossibleAnswer(84);
                        this.setGridPosition(15);
                    } );
                    // The third step sends a jog packet with only prepPressed set and waits up to
                    // 10000 ms for answer kind 12.
                    myQueue.Enqueue( delegate {
                        toUse.resetProcessTimer();
                        toUse.resetPossibleAnswers();
                        toUse.addPossibleAnswer(12);
                        toUse.startProcessTimeout(10000);
                        CommandsPosition prepCommand = ProtocolImplementation.getEmptyJogsCommands();
                        prepCommand.prepPressed = true;
                        this.myProtocol.sendJogMovementsPacket(prepCommand);
                    } );
                    myQueue.Enqueue(delegate
                    {
                        toUse.endOfProcess(false);
                    });
                    // Clears all jog commands on end, which also drops the prepPressed flag sent
                    // by the third step.
                    toUse.nextProcessEnd = delegate(bool cancelled) {
                        this.myProtocol.sendJogMovementsPacket(ProtocolImplementation.getEmptyJogsCommands());
                    };
                    break;
                case 2: //moving lifter axis
                    // Like compression, the lifter is moved only when tilting is exactly 0.
                    // Otherwise the process ends at once.
                    if (this.myLastTablePositions.tilting.axisPosition == 0)
                    {
                        if (TestAPRStatusMessage != null)
                        {
                            TestAPRStatusMessage( this, new StringEventArgs( "Moving lifter axis..." ) );
                        }
                        Console.WriteLine("Moving lifter axis...");
                        TableConfiguration betweenLimitsLifter = new TableConfiguration();
                        betweenLimitsLifter.directMode = false;
                        // The centring target is the midpoint of the calibrated range in mm. For
                        // example, with min 100 mm and max 300 mm, lifterLift is 200 and
                        // lifterValue is round(100 + 200 / 2.0) = 200.
                        double lifterLift = PlatinumTools.ConvertToUnit(this.myTableCalibration.lifterCalibration.maxPosition, Units.Instance.mm) - PlatinumTools.ConvertToUnit(this.myTableCalibration.lifterCalibration.minPosition, Units.Instance.mm);
                        betweenLimitsLifter.lifterValue = Math.Round(PlatinumTools.ConvertToUnit(this.myTableCalibration.lifterCalibration.minPosition, Units.Instance.mm, (ushort)1) + lifterLift / 2.0);
                        myQueue = getAxisLimitsMoveProcess(toUse, 93, 100, myApp.settings.LifterControlAxis, myTableCalibration.lifterCalibration.minPosition, myTableCalibration.lifterCalibration.maxPosition, myLastTablePositions.lifter, Units.Instance.cm, betweenLimitsLifter);
                    }
                    else
                    {
                        myQueue.Enqueue(delegate
                        {
                            toUse.endOfProcess(false);
                        });
                    }
                    break;
                case 7: //moving tube axis
                    if (TestAPRStatusMessage != null)
                    {
                        TestAPRStatusMessage( this, new StringEventArgs( "Moving tube axis..." ) );
                    }
                    Console.WriteLine("Moving tube axis...");
                    // The tube is compared in degrees rather than cm, and is centred at 0 in
                    // direct mode.
                    TableConfiguration betweenLimitsTube = new TableConfiguration();
                    betweenLimitsTube.directMode = true;
                    betweenLimitsTube.tube = 0;
                    myQueue = getAxisLimitsMoveProcess(toUse, 97, 104, myApp.settings.TubeControlAxis, myTableCalibration.tubeCalibration.minPosition, myTableCalibration.tubeCalibration.maxPosition, myLastTablePositions.tube, Units.Instance.degrees, betweenLimitsTube);
                    break;
                case 9: //moving longitudinale panel axis
                    if (TestAPRStatusMessage != null)
                    {
                        TestAPRStatusMessage( this, new StringEventArgs( "Moving longitudinal panel axis..." ) );
                    }
                    Console.WriteLine("Moving long panel axis...");
                    TableConfiguration betweenLimitsLongPanel = new TableConfiguration();
                    betweenLimitsLongPanel.directMode = false;
                    // Centres the longitudinal panel at 0 before jogging it between its calibrated
                    // limits.
                    betweenLimitsLongPanel.panelHF = 0;
                    myQueue = getAxisLimitsMoveProcess(toUse, 94, 101, myApp.settings.LongitudinalControlAxis, myTableCalibration.panelHFCalibration.minPosition, myTableCalibration.panelHFCalibration.maxPosition, myLastTablePositions.panelHF, Units.Instance.cm, betweenLimitsLongPanel);
                    break;

                case 10: //moving transversal panel axis
                    if (TestAPRStatusMessage != null)
                    {
                        TestAPRStatusMessage( this, new StringEventArgs( "Moving transversal panel axis..." ) );
                    }
                    Console.WriteLine("Moving trans axis...");
                    TableConfiguration betweenLimitsPanelIO = new TableConfiguration();
                    betweenLimitsPanelIO.directMode = false;
                    betweenLimitsPanelIO.panelIO = 0;
                    // The lower bound is the centre-minimum measured position with its sign
                    // flipped. A stored axisPosition of 20 becomes -20, and the upper bound is the
                    // centre-maximum as stored.
                    UnitValue centerMinMeasuredPosition = new UnitValue(myTableCalibration.panelIOCalibration.centerMinMeasuredPosition);
                    centerMinMeasuredPosition.axisPosition = -centerMinMeasuredPosition.axisPosition;
                    myQueue = getAxisLimitsMoveProcess(toUse, 95, 102, myApp.settings.TransversalControlAxis, centerMinMeasuredPosition, myTableCalibration.panelIOCalibration.centerMaxMeasuredPosition, myLastTablePositions.panelIO, Units.Instance.cm, betweenLimitsPanelIO);
                    break;
            } 
            return myQueue;
        }

        /// <summary>
        /// Builds the generic limits test as six steps on toUse: centre the axis, jog it in the
        /// increasing direction, wait for answer 12, jog it in the decreasing direction, wait
        /// again, and end. stopAnswerKind and didntMoveAnswerKind are the two replies each jog
        /// phase reacts to. min, max and compareUnit define when a stop counts as reaching a limit.
        /// current is read only when a stop answer is being checked.
        /// </summary>
        private Queue<PlatinumProcess.Execute> getAxisLimitsMoveProcess(PlatinumProcess toUse, int stopAnswerKind, int didntMoveAnswerKind, ushort? controlAxis, UnitValue min, UnitValue max, AxisPositions current, Unit compareUnit, TableConfiguration centeredAxisPosition)
        {
            Queue<PlatinumProcess.Execute> toSend = new Queue<PlatinumProcess.Execute>();
            //centering axis
            toSend.Enqueue( delegate {
                // Turns the centring configuration into the set of axis targets and hands it to
                // completeSetPositionProcess, which fills a new queue for a separate waiting
                // process.
                HashSet<AxisPositions> finalVariableHashSet = PlatinumTools.getPositionHashset(centeredAxisPosition);
                AxisPositions[] variablePositionArray = finalVariableHashSet.ToArray();
                Console.WriteLine("Centering : " + stopAnswerKind);
                PlatinumProcess waitingProcess = new PlatinumProcess(false);
                Queue<PlatinumProcess.Execute> centeringProcessQueue = new Queue<PlatinumProcess.Execute>();
                Queue<PlatinumProcess.Execute> centeringMoveRequest = completeSetPositionProcess(centeringProcessQueue, variablePositionArray, 0, waitingProcess, false);
                // Runs the centring as an inner process whose parent is toUse, so the outer queue
                // does not go on to the first move from inside this step.
                myProcessManager.executeInnerProcess(centeringMoveRequest, waitingProcess, "getAxisLimitsMoveProcess - inner process", toUse, false, waitingProcess.getEndProcess());
            } );
            //first move
            toSend.Enqueue( delegate {
                PlatinumProcess firstMove = new PlatinumProcess(false);
                Queue<PlatinumProcess.Execute> firstMoveQueue = new Queue<PlatinumProcess.Execute>();
                // The single step branches on the answer already received. With neither answer
                // yet, it starts the jog. On a stop, it checks whether the limit was reached. On
                // the didn't-move answer, it ends the phase.
                firstMoveQueue.Enqueue( delegate {
                    if (firstMove.getAnswer(stopAnswerKind))
                    {
                        int actualValue = PlatinumTools.ConvertToUnit(current, compareUnit);
                        int minimumValue = PlatinumTools.ConvertToUnit(min, compareUnit);
                        int maximumValue = PlatinumTools.ConvertToUnit(max, compareUnit);
                        Console.WriteLine("Comparing values for " + stopAnswerKind + " : min = " + minimumValue + " ; max = " + maximumValue + " ; current = " + actualValue);
                        // Counts a stop within one unit of either bound as reaching the limit.
                        // With min 10, max 80 and current 79, 79 >= 79 ends the phase. With
                        // current 50, an empty jog is sent and answer 12 is awaited for 1000 ms.
                        if (actualValue <= minimumValue + 1 || actualValue >= maximumValue - 1) //can't move anymore
                        {
                            firstMove.endOfProcess(false);
                        }
                        else
                        {
                            firstMove.resetPossibleAnswers();
                            firstMove.resetGetAnswers();
                            firstMove.addPossibleAnswer(12);
                            firstMove.startProcessTimeout(1000);
                            this.myProtocol.sendJogMovementsPacket(ProtocolImplementation.getEmptyJogsCommands());
                        }
                    }
                    else if (firstMove.getAnswer(didntMoveAnswerKind))
                    {
                        firstMove.endOfProcess(false);
                    }
                    else
                    {
                        Console.WriteLine("Sending next (true) jog command for " + stopAnswerKind);
                        // The answer flags are cleared before both replies are registered again,
                        // so a stale stop or didn't-move answer cannot end the next check early.
                        firstMove.resetPossibleAnswers();
                        firstMove.resetGetAnswers();
                        firstMove.addPossibleAnswer(stopAnswerKind);
                        firstMove.addPossibleAnswer(didntMoveAnswerKind);
                        // The position snapshot is taken just before the jog is sent, so any later
                        // comparison starts from the position at the jog's start.
                        startWatchForMovements();
                        // true makes getCorrectCommandsPosition use +100 on the mapped joystick
                        // field, so this phase drives the axis in the increasing direction.
                        CommandsPosition commandToUse = getCorrectCommandsPosition(controlAxis, true);
                        this.myProtocol.sendJogMovementsPacket(commandToUse);
                    }
                } );
                // Sends an empty jog whenever this inner phase ends or is cancelled, so the axis
                // never keeps moving after the phase is over.
                firstMove.nextProcessEnd = delegate(bool cancelled) {
                    this.myProtocol.sendJogMovementsPacket(ProtocolImplementation.getEmptyJogsCommands());
                };
                myProcessManager.executeInnerProcess(firstMoveQueue, firstMove, "moveToLimits - inner process", toUse, true, firstMove.getEndProcess());
            } );
            // A pause between the two phases: the parent waits for answer kind 12 with a 1000 ms
            // timeout before the second jog starts.
            toSend.Enqueue( delegate {
                toUse.resetPossibleAnswers();
                toUse.addPossibleAnswer(12);
                toUse.startProcessTimeout(1000);
            } );
            //second move
            toSend.Enqueue( delegate {
                PlatinumProcess secondMove = new PlatinumProcess(false);
                Queue<PlatinumProcess.Execute> secondMoveQueue = new Queue<PlatinumProcess.Execute>();
                // Same logic as the first move, but with false passed below, so the jog value is
                // -100 and the axis travels towards the opposite limit.
                secondMoveQueue.Enqueue( delegate {
                    if (secondMove.getAnswer(stopAnswerKind))
                    {
                        int actualValue = PlatinumTools.ConvertToUnit(current, compareUnit);
                        int minimumValue = PlatinumTools.ConvertToUnit(min, compareUnit);
                        int maximumValue = PlatinumTools.ConvertToUnit(max, compareUnit);
                        Console.WriteLine("Comparing values for " + stopAnswerKind + " : min = " + minimumValue + " ; max = " + maximumValue + " ; current = " + actualValue);
                        if (actualValue <= minimumValue + 1 || actualValue >= maximumValue - 1) //can't move anymore
                        {
                            secondMove.endOfProcess(false);
                        }
                        else
                        {
                            secondMove.resetPossibleAnswers();
                            secondMove.resetGetAnswers();
                            secondMove.addPossibleAnswer(12);
                            secondMove.startProcessTimeout(1000);
                            this.myProtocol.sendJogMovementsPacket(ProtocolImplementation.getEmptyJogsCommands());
                        }
                    }
                    else if (secondMove.getAnswer(didntMoveAnswerKind))
                    {
                        secondMove.endOfProcess(false);
                    }
                    else
                    {
                        Console.WriteLine("Sending next (false) jog command for " + stopAnswerKind);
                        secondMove.resetPossibleAnswers();
                        secondMove.resetGetAnswers();
                        secondMove.addPossibleAnswer(stopAnswerKind);
                        secondMove.addPossibleAnswer(didntMoveAnswerKind);
                        startWatchForMovements();
                        CommandsPosition commandToUse = getCorrectCommandsPosition(controlAxis, false);
                        this.myProtocol.sendJogMovementsPacket(commandToUse);
                    }
                } );
                secondMove.nextProcessEnd = delegate(bool cancelled) {
                    this.myProtocol.sendJogMovementsPacket(ProtocolImplementation.getEmptyJogsCommands());
                };
                myProcessManager.executeInnerProcess(secondMoveQueue, secondMove, "moveToLimits - inner process", toUse, true, secondMove.getEndProcess());
            } );
            toSend.Enqueue( delegate {
                toUse.resetPossibleAnswers();
                toUse.addPossibleAnswer(12);
                toUse.startProcessTimeout(1000);
            } );
            toSend.Enqueue( delegate {
                toUse.endOfProcess(false);
            } );
            // The parent's end handler does nothing, because each jog phase already clears the jog
            // commands in its own end handler.
            toUse.nextProcessEnd = delegate(bool cancelled) {
                //nothing
            };
            return toSend;
        }

        /// <summary>
        /// Stores the current positions together with the current time and turns on movement
        /// watching. Each jog phase calls it right before sending a jog packet.
        /// </summary>
        private void startWatchForMovements()
        {
            this.initialTablePositions = new TablePositionsInTime( this.myLastTablePositions, System.DateTime.Now );
            this.watchForMovements = true;
        }

        #endregion

        /// <summary>
        /// Builds the start position for the ageing test from the requested tilt and loads it
        /// through loadTablePresetAutomatically. setTracking chooses between tracking and direct
        /// mode and is also passed on to the loader.
        /// </summary>
        private Queue<PlatinumProcess.Execute> setAgeingTestStartPosition( bool setTracking, UnitValue tiltingPosition, PlatinumProcess process )
        {
            TableConfiguration startAgeingConfig = new TableConfiguration();
            startAgeingConfig.tiltingValue = PlatinumTools.ConvertToUnit( tiltingPosition, Units.Instance.degrees, ( ushort ) 1 );
            // The lifter target is set only for a flat tilt of exactly 0.0 on machines that are
            // not Optima. It is then the calibrated lifter minimum in mm.
            if ( tiltingPosition.axisPosition == 0.0 && !Convert.ToBoolean( this.myApp.settings.isOptima ) )
            {
                startAgeingConfig.lifterValue = ( double ) ( PlatinumTools.ConvertToUnit( this.myTableCalibration.lifterCalibration.minPosition, Units.Instance.mm ) );
            }
            startAgeingConfig.directMode = !setTracking;
            // On Optima machines whose requested tilt equals the calibrated tilting minimum, after
            // both are converted to degrees the same way, the other axes are left unset and only
            // tilt, plus lifter where set, are loaded.
            if ( Convert.ToBoolean( this.myApp.settings.isOptima ) && (PlatinumTools.ConvertToUnit(tiltingPosition, Units.Instance.degrees, (ushort)1) == (PlatinumTools.ConvertToUnit(this.myTableCalibration.tiltingCalibration.minPosition, Units.Instance.degrees, (ushort)1))) ) {}
            else
            {
                // Every other case also sends column, tube and transversal panel to 0 and focal to
                // 1500.0. The longitudinal panel is added only when its calibration reports it
                // present.
                startAgeingConfig.column = 0.0;
                startAgeingConfig.focal = 1500.0;
                startAgeingConfig.tube = 0.0;
                if ( this.myTableCalibration.panelHFCalibration.isPresent )
                {
                    startAgeingConfig.panelHF = 0.0;
                }
                startAgeingConfig.panelIO = 0.0;
            }
            HashSet<AxisPositions> variableHasset = PlatinumTools.getPositionHashset(startAgeingConfig);
            return loadTablePresetAutomatically(variableHasset.ToArray(), process, true, setTracking, true);
        }


        /// <summary>
        /// Maps a control-axis number to one joystick field and sets it to +100 or -100. A null
        /// requiredAxis converts to 0 and so maps to J1x. Numbers not listed return a packet with
        /// none of these fields assigned.
        /// </summary>
        private static CommandsPosition getCorrectCommandsPosition(ushort? requiredAxis, bool increaseValue)
        {
            CommandsPosition requestToSend = new CommandsPosition();
            ushort axis = Convert.ToUInt16(requiredAxis);
            int value = -100;
            if (increaseValue)
            {
                value = 100;
            }
            switch (axis)
            {
                // Axis numbers come in pairs that drive the same field: 0/2, 1/3, 4/6, 5/7, 8/11
                // and 9/12. The second number of each pair also sets that joystick's _DM flag. 10,
                // 13 and 14 have no flagged variant.
                case 0:
                    requestToSend.J1x = value;
                    break;
                case 2:
                    requestToSend.J1x = value;
                    requestToSend.J1_DM = true;
                    break;
                case 1:
                    requestToSend.J1y = value;
                    break;
                case 3:
                    requestToSend.J1y = value;
                    requestToSend.J1_DM = true;
                    break;
                case 4:
                    requestToSend.J2x = value;
                    break;
                case 6:
                    requestToSend.J2x = value;
                    requestToSend.J2_DM = true;
                    break;
                case 5:
                    requestToSend.J2y = value;
                    break;
                case 7:
                    requestToSend.J2y = value;
                    requestToSend.J2_DM = true;
                    break;
                case 8:
                    requestToSend.J3x = value;
                    break;
                case 11:
                    requestToSend.J3x = value;
                    requestToSend.J3_DM = true;
                    break;
                case 9:
                    requestToSend.J3y = value;
                    break;
                case 12:
                    requestToSend.J3y = value;
                    requestToSend.J3_DM = true;
                    break;
                case 10:
                    requestToSend.J3z = value;
                    break;
                case 13:
                    requestToSend.J4x = value;
                    break;
                case 14:
                    requestToSend.J4y = value;
                    break;
            }
            return requestToSend;
        }

        /// <summary>
        /// Timer handler that sends the joystick commands assigned for slot 0 and re-arms itself.
        /// When rightHandUse is 8 the next tick comes after 10000 ms. Otherwise it comes after a
        /// random 1000 to 9999 ms, since Random.Next excludes the upper bound.
        /// </summary>
        private void rightHandProcess(Object sender, EventArgs e)
        {
            this.availableJoysticksCommands.assign(0);
            this.myProtocol.sendJogMovementsPacket(this.availableJoysticksCommands.getJoysticksPosition());
            if (this.availableJoysticksCommands.rightHandUse == 8)
            { //full request
                this.rightHandTimer.Interval = 10000;
            }
            else
            {
                this.rightHandTimer.Interval = this.randomTime.Next(1000, 10000);
            }
            this.rightHandTimer.Start();
        }

        /// <summary>
        /// Same as the right-hand handler, but for slot 1, with its own timer and leftHandUse
        /// check.
        /// </summary>
        private void leftHandProcess(Object sender, EventArgs e)
        {
            this.availableJoysticksCommands.assign(1);
            this.myProtocol.sendJogMovementsPacket(this.availableJoysticksCommands.getJoysticksPosition());
            if (this.availableJoysticksCommands.leftHandUse == 8)
            { //full request
                this.leftHandTimer.Interval = 10000;
            }
            else
            {
                this.leftHandTimer.Interval = this.randomTime.Next(1000, 10000);
            }
            this.leftHandTimer.Start();
        }

        /// <summary>
        /// Foot handler for slot 2. It has no full-request case, so its interval is always random
        /// between 1000 and 9999 ms.
        /// </summary>
        private void footProcess(Object sender, EventArgs e)
        {
            this.availableJoysticksCommands.assign(2);
            this.myProtocol.sendJogMovementsPacket(this.availableJoysticksCommands.getJoysticksPosition());
            this.footTimer.Interval = this.randomTime.Next(1000, 10000);
            this.footTimer.Start();
        }


        /// <summary>
        /// Only raises the flag. Whatever reads hasToSleepForALongTime decides what happens next.
        /// </summary>
        private void tableMustSleepNow(Object sender, EventArgs e)
        {
            this.hasToSleepForALongTime = true;
        }

        public void compressionDownPressed(bool pressed)
        {
            this.myProtocol.compressionDownPressed(pressed);
        }

        public void compressionUpPressed(bool pressed)
        {
            this.myProtocol.compressionUpPressed(pressed);
        }

        /// <summary>
        /// Ends the running process through the process manager with true, the value the queues in
        /// this class never pass when they finish normally.
        /// </summary>
        public void stopAPRTest()
        {
            myProcessManager.endOfProcess(true);
        }

        #region BELVEVEX Requests

        /// <summary>
        /// Handles a set-position-by-ID request. Nothing is reset unless canProcessTableAPR allows
        /// it, and any exception is answered with busy and logged.
        /// </summary>
        private void BELVEVEXSetPositionByID(object sender, IntEventArgs e)
        {
            try
            {
                if (canProcessTableAPR())
                {
                    resetProcesses();
                    TableConfiguration APRLoaded = myConn.getTableAPRByID(Convert.ToString(e.myParam));
                    // An unknown ID gets an out-of-range reply plus an unresettable error event
                    // with code ET163.
                    if (APRLoaded == null) //not existing
                    {
                        myBELVEVEXProtocol.sendOutOfRange();
                        if (unresettableErrorHandlers != null)
                        {
                            unresettableErrorHandlers( this, new StringEventArgs( "ET163 : " + this.myApp.myLanguageSettings.traductions.wrongWSProtocolID ) );
                        }
                    }
                    else if ( !this.isAlreadyInPosition( APRLoaded ) )
                    {
                        // The loaded position is stored in lastCMTAPR and only acknowledged here.
                        // The set-position result is not sent by this handler.
                        lastCMTAPR = APRLoaded;
                        myBELVEVEXProtocol.sendAck();
                    }
                    else
                    {
                        // When the table is already at the target, the success result is sent
                        // right after the ack, since no movement follows.
                        myBELVEVEXProtocol.sendAck();
                        myBELVEVEXProtocol.sendSetPositionResult(true);
                    }
                }
                else
                {
                    myBELVEVEXProtocol.sendBusy();

                }
            }
            catch (Exception ex)
            {
                myBELVEVEXProtocol.sendBusy();
                myLogs.addLogEntry("Unknown BELVEVEX set ID position error - " + PlatinumTools.getEntireExceptionMessage(ex), EventTypes.error);
            }
        }

        private void BELVEVEXSetsStitching(object sender, ObjectEventArgs<BELVEVEXStitching> e)
        {
            // resetProcesses runs before any checks, so processes are reset even when the request
            // is then answered with busy.
            resetProcesses();
            ImagerExamContexts existingStitchingContexts = myConn.getContextsByModeImager(2, 0);
            // Requires exactly one context from getContextsByModeImager(2, 0) whose ID is among
            // the current workstation selectables. Zero or several matches give busy and a log
            // entry with the count.
            if (existingStitchingContexts.Count() == 1 && WorkstationID.Contains(myCorrespondanceTables.getCurrentSelectables().workstationsSelectables, existingStitchingContexts.First().myID))
            {
                if (canProcessBELVEVEXSpecialExams())
                {
                    // The chosen context is attached to the incoming request object before the
                    // event is raised, so handlers receive it through e.myParam.
                    e.myParam.toLoad = existingStitchingContexts.First();
                    if (this.BELVEVEXStartsStitching != null)
                    {
                        this.BELVEVEXStartsStitching( this, e );
                    }
                    this.myBELVEVEXProtocol.sendAck();
                }
                else 
                {
                    this.myBELVEVEXProtocol.sendBusy();
                }
            }
            else
            {
                myBELVEVEXProtocol.sendBusy();
                myLogs.addLogEntry("BELVEVEX is unable to start a stitching exam : there are " + existingStitchingContexts.Count() + " different stitching contexts that could be loaded!", EventTypes.error);
            }
        }

        private void BELVEVEXAbortsPlan(object sender, EventArgs e)
        {
            // As with stitching, processes are reset and contexts are queried before
            // currentMoverStatus is checked.
            resetProcesses();
            ImagerExamContexts existingTrackingContext = myConn.getContextsByModeImager(0, 0);
            // An abort has an effect only while currentMoverStatus is 6. In any other status the
            // request is simply acknowledged.
            if (currentMoverStatus == 6)
            {
                // Needs exactly one context from getContextsByModeImager(0, 0) that belongs to the
                // current workstation selectables before the abort event is raised.
                if (existingTrackingContext.Count() == 1 && WorkstationID.Contains(myCorrespondanceTables.getCurrentSelectables().workstationsSelectables, existingTrackingContext.First().myID))
                {
                    if (canProcessBELVEVEXSpecialExams())
                    {
                        if (this.BELVEVEXAbortsStitching != null)
                        {
                            this.BELVEVEXAbortsStitching( this, new ObjectEventArgs<ImagerExamContext>( existingTrackingContext.First() ) );
                        }
                        myBELVEVEXProtocol.sendAck();
                    }
                    else
                    {
                        myBELVEVEXProtocol.sendBusy();
                    }
                }
                else
                {
                    myBELVEVEXProtocol.sendBusy();
                    myLogs.addLogEntry("BELVEVEX is unable to abort plan : there are " + existingTrackingContext.Count() + " different tracking contexts that could be loaded!", EventTypes.error);
                }
            }
            else
            {
                myBELVEVEXProtocol.sendAck();
            }
        }

        private void BELVEVEXNextStitchingStep(object sender, EventArgs e)
        {
            // While a table position is still loading, the request is acknowledged and
            // BELVEVEXWaitsForStitchingPositionLoaded is set, so the result is left for later.
            // Otherwise success is reported at once.
            if (isLoadingTableAPR)
            {
                this.BELVEVEXWaitsForStitchingPositionLoaded = true;
                this.myBELVEVEXProtocol.sendAck();
            }
            else
            {
                myBELVEVEXProtocol.sendAck();
                myBELVEVEXProtocol.sendSetPositionResult(true);
            }
        }

        private void BELVEVEXReadyForNextStitchingStep(object sender, EventArgs e)
        {
            // Relays the request to subscribers with the original event arguments, and does
            // nothing when there are none.
            if (this.BELVEVEXIsReadyForNextStitchingStep != null)
            {
                this.BELVEVEXIsReadyForNextStitchingStep( this, e );
            }
        }

        #endregion

    }
}
