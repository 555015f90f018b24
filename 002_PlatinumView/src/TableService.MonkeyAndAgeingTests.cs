/*
 * Runs two long-running table exercise routines and the joystick handlers used by one of them. The
 * monkey test and the ageing test each queue a single delegate on myAPRTestProcessManager. Each
 * call of that delegate reads state kept in fields and list cursors to choose the next step,
 * launches it, and arms a process timeout or an inner process. The monkey test rotates between
 * manual joystick commands, a random APR move and a short random pause, and takes a long sleep
 * when hasToSleepForALongTime is set. The ageing test walks tilt positions, tracking axes and
 * direct axes in a fixed loop. Each routine's end callback resets the shared state and raises
 * APRTestStatusEvent with status 1; the private handlers serve the monkey test's manual phase.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PlatinumView
{
    public partial class TableService
    {
        /// <summary>
        /// The configurations in sequence become the pool for the random moves of the "move table"
        /// step. The hand and foot timers and the sleep timer are created here, so they must exist
        /// before the queued delegate or the end callback touches them.
        /// </summary>
        public void startMonkeyTest(HashSet<TableConfiguration> sequence)
        {
            // An empty set is allowed: the action chooser then skips the move step and sleeps
            // instead.
            testAPRSequence = new PlatinumLinkedList<TableConfiguration>(sequence);

            // The three timers are one-shot (AutoReset false), so each elapsed handler runs once
            // per Start; they are stopped at the top of every step and again in the end callback.
            leftHandTimer = new PlatinumTimer();
            leftHandTimer.AutoReset = false;
            leftHandTimer.Elapsed += new System.Timers.ElapsedEventHandler(leftHandProcess);

            rightHandTimer = new PlatinumTimer();
            rightHandTimer.AutoReset = false;
            rightHandTimer.Elapsed += new System.Timers.ElapsedEventHandler(rightHandProcess);

            footTimer = new PlatinumTimer();
            footTimer.AutoReset = false;
            footTimer.Elapsed += new System.Timers.ElapsedEventHandler(footProcess);

            testStartTime = DateTime.Now;

            myLogs.writeTrace("");
            myLogs.writeTrace("MONKEY TEST STARTED ======================================================================");
            myLogs.writeTrace("");

            // Status 0 tells listeners a test is running; the end callback sets it back to 1.
            myAPRTestStatus = 0;
            if (APRTestStatusEvent != null)
            {
                APRTestStatusEvent(this, new IntEventArgs(myAPRTestStatus));
            }

            // One-shot timer of 1,800,000 ms (30 minutes). It is restarted only by the wake-up
            // branch below, after a long sleep has been taken.
            APRTestSleepTimer = new PlatinumTimer();
            APRTestSleepTimer.AutoReset = false;
            APRTestSleepTimer.Elapsed += new System.Timers.ElapsedEventHandler(tableMustSleepNow);
            APRTestSleepTimer.Interval = 1800000;
            APRTestSleepTimer.Start();

            // Step chooser, re-entered by the process manager. Stopping the hand and foot timers
            // first ends any manual joystick phase still running before a new step starts.
            PlatinumProcess.Execute executeCommands = delegate()
            {
                if (rightHandTimer.Enabled)
                {
                    rightHandTimer.Stop();
                }
                if (leftHandTimer.Enabled)
                {
                    leftHandTimer.Stop();
                }
                if (footTimer.Enabled)
                {
                    footTimer.Stop();
                }

                myAPRTestProcessManager.resetProcessTimer();

	            // Long sleep has priority over every other action. Only the cassette and
	            // table-reset answers are registered here, so other replies are not among the
	            // expected answers while the table sleeps.
	            if (hasToSleepForALongTime)
                {
		            hasToSleepForALongTime = false;

		            myAPRTestProcessManager.resetPossibleAnswers();
		            myAPRTestProcessManager.resetGetAnswers();
		            myAPRTestProcessManager.addPossibleAnswer(12); //CASSETTE STATUS
		            myAPRTestProcessManager.addPossibleAnswer(0x13); //TABLE RESET STATUS

		            // Random.Next excludes its upper bound, so the sleep lasts 60,000 to 299,999
		            // ms, about 1 to 5 minutes.
		            uint sleepTime = Convert.ToUInt32(randomTime.Next(60000, 300000));

		            myLogs.writeTrace("");
		            myLogs.writeTrace("SLEEPING FOR " + sleepTime + "ms ======================================================================");
		            myLogs.writeTrace("");

                    if (TestAPRStatusMessage != null)
                    {
                        TestAPRStatusMessage(this, new StringEventArgs("Sleeping for " + sleepTime + "ms..."));
                    }

		            //Timer process
		            myAPRTestProcessManager.startProcessTimeout(sleepTime);
                }
	            else
                {
                    // The sleep timer is stopped only after it has fired, so finding it disabled
                    // marks the first step after a long sleep; restarting it begins the next
                    // 30-minute period.
                    if (!APRTestSleepTimer.Enabled)
                    {
		                APRTestSleepTimer.Start(); //restart sleep timer

		                myLogs.writeTrace("");
		                myLogs.writeTrace("TABLE WAKES UP ======================================================================");
		                myLogs.writeTrace("");
	                }

                    // The table's mover status must be 4 before any test action runs. Otherwise
                    // this step only requests status 4 and waits for answer 3, and the next call
                    // checks again.
                    if (currentMoverStatus != 4 || !currentMoverStatus.HasValue)
                    {
		                //Write status = 3
		                myAPRTestProcessManager.resetPossibleAnswers();
                        myAPRTestProcessManager.resetGetAnswers();
		                myAPRTestProcessManager.addPossibleAnswer(0x3); //Status 3

		                setMoverStatus(4);
	                }
                    else
                    {
		                // Without a forced action, the order rotates 0 → 1 → 2 → 0 (manual, move,
		                // sleep). The -1 left by a previous run's end callback also leads to 0
		                // first.
		                if (requiredNextAction == null)
                        {
			                if (nextAPRTestAction >= 2)
                            {
				                nextAPRTestAction = 0;
			                }
			                else
			                {
				                nextAPRTestAction++;

				                // Example: with an empty sequence, 0 becomes 1 and then is forced
				                // to 2, so the rotation is just manual → sleep.
				                if (nextAPRTestAction == 1 && testAPRSequence.Count() == 0)
				                {
					                nextAPRTestAction = 2; //nothing to move, so sleep
				                }
			                }
		                }
		                else
		                {
			                // A forced action is used once and then cleared, so the normal
			                // rotation resumes on the following call from whatever value is stored
			                // here.
			                nextAPRTestAction = Convert.ToInt32(requiredNextAction);

			                requiredNextAction = null;
		                }

		                switch (nextAPRTestAction)
		                {
			                case 1: //Move table
				                #region MONKEY_TEST_MOVE_TABLE
				                // An empty jog packet with only movePressed set is sent before the
				                // APR request.
				                CommandsPosition cPos = ProtocolImplementation.getEmptyJogsCommands();
				                cPos.movePressed = true;
				                myProtocol.sendJogMovementsPacket(cPos);

				                // randomMove repositions the list cursor, and getCurrent reads the
				                // chosen configuration that setAPR receives below.
				                testAPRSequence.randomMove();
				                TableConfiguration taskSequence = testAPRSequence.getCurrent();

				                myAPRTestProcessManager.resetPossibleAnswers();
                                myAPRTestProcessManager.resetGetAnswers();

				                // Random.Next(0, 2) yields 0 or 1, giving each branch even odds.
				                bool doInterruptTaskByGamePad = Convert.ToBoolean(randomAction.Next(0, 2));

				                if (doInterruptTaskByGamePad)
                                {
                                    if (TestAPRStatusMessage != null)
                                    {
                                        TestAPRStatusMessage(this, new StringEventArgs("Sending table APR (joysticks interruption)..."));
                                    }

					                myLogs.writeTrace("");
					                myLogs.writeTrace("Sending table APR (joysticks interruption) ======================================================================");
					                myLogs.writeTrace("");


					                myAPRTestProcessManager.addPossibleAnswer(12); //CASSETTE STATUS
					                myAPRTestProcessManager.addPossibleAnswer(36); //Forced to gamepad
					                myAPRTestProcessManager.addPossibleAnswer(25);
					                myAPRTestProcessManager.addPossibleAnswer(24); //Slave motion status
					                myAPRTestProcessManager.addPossibleAnswer(0x13); //TABLE RESET STATUS

					                // A short random window of 3,000 to 9,999 ms ends the APR wait
					                // early, ahead of the switch to manual control.
					                myAPRTestProcessManager.startProcessTimeout(Convert.ToUInt32(randomTime.Next(3000, 10000)));

					                // Forces case 0 on the next call, overriding the rotation so
					                // the APR is followed by joystick commands.
					                requiredNextAction = 0; //Manual control
				                }
				                else
				                {
                                    if (TestAPRStatusMessage != null)
                                    {
                                        TestAPRStatusMessage(this, new StringEventArgs("Sending table APR (normal end)..."));
                                    }

					                myLogs.writeTrace("");
					                myLogs.writeTrace("Sending table APR (normal ended process) ======================================================================");
					                myLogs.writeTrace("");


					                myAPRTestProcessManager.addPossibleAnswer(36); //Forced to gamepad
					                myAPRTestProcessManager.addPossibleAnswer(25);
					                myAPRTestProcessManager.addPossibleAnswer(24); //Slave motion status
					                myAPRTestProcessManager.addPossibleAnswer(0x13); //TABLE RESET STATUS
					                myAPRTestProcessManager.addPossibleAnswer(12); //CASSETTE STATUS
					                myAPRTestProcessManager.startProcessTimeout(30000); //so we forbid multiple APR subprocesses
				                }

                                // The chosen configuration is turned into a position array for
                                // setAPR. This request is sent after the expected answers and the
                                // timeout are armed.
                                setAPR(PlatinumTools.getPositionHashset(taskSequence).ToArray(), null, 0, null, false);
				                break;
				                #endregion

			                case 0: //Battery
                                {
                                    if (TestAPRStatusMessage != null)
                                    {
                                        TestAPRStatusMessage(this, new StringEventArgs("Sending manual commands for 3mn..."));
                                    }

                                    myLogs.writeTrace("");
                                    myLogs.writeTrace("Sending manual commands for 3mn ======================================================================");
                                    myLogs.writeTrace("");

                                    //Init joysticks commands object
                                    this.availableJoysticksCommands = new AvailableJoysticksCommands();

                                    //Override events
                                    this.availableJoysticksCommands.GridMovementAsked += testAsksGridEjection;
                                    // These handlers are attached to the new instance only. The
                                    // end callback replaces the instance, which detaches them all
                                    // at once.
                                    this.availableJoysticksCommands.TrackingModeAsked += testAsksTrackingSwitch;
                                    this.availableJoysticksCommands.CassetteMovementAsked += testAsksCassetteEjection;
                                    this.availableJoysticksCommands.NewAssignedAction += newAssignedAction;

                                    //Reset moves, start joysticks
                                    leftHandProcess(this, new EventArgs());
                                    // Calling the elapsed handlers directly runs the first hand
                                    // and foot commands now instead of waiting for a timer
                                    // interval.
                                    rightHandProcess(this, new EventArgs());
                                    footProcess(this, new EventArgs());

                                    myAPRTestProcessManager.resetPossibleAnswers();
                                    myAPRTestProcessManager.resetGetAnswers();
                                    myAPRTestProcessManager.addPossibleAnswer(12); //CASSETTE STATUS
                                    myAPRTestProcessManager.addPossibleAnswer(19); //Alert answer

                                    myAPRTestProcessManager.startProcessTimeout(180000); //180 seconds timeout

                                    break;
                                }

			                case 2: //Sleep for a random time between 10 and 30s

				                myAPRTestProcessManager.resetPossibleAnswers();
                                myAPRTestProcessManager.resetGetAnswers();
				                myAPRTestProcessManager.addPossibleAnswer(12); //CASSETTE STATUS
                                myAPRTestProcessManager.addPossibleAnswer(19); //Alert answer

				                // Random.Next excludes the upper bound: 10,000 to 29,999 ms.
				                uint realSleepTime = Convert.ToUInt32(randomTime.Next(10000, 30000));

				                myLogs.writeTrace("");
				                myLogs.writeTrace("SLEEPING FOR " + realSleepTime + "ms ======================================================================");
				                myLogs.writeTrace("");

                                if (TestAPRStatusMessage != null)
                                {
                                    TestAPRStatusMessage(this, new StringEventArgs("Sleeping for " + realSleepTime + "ms..."));
                                }

				                //Timer process
				                myAPRTestProcessManager.startProcessTimeout(realSleepTime); //Sleep for a random time between 10 and 30s

				                break;
		                }
	                }
                }
            };

            // Only one delegate is queued. Repetition comes from the process manager running it
            // again, with all progress carried in fields rather than in the queue.
            Queue<PlatinumProcess.Execute> commands = new Queue<PlatinumProcess.Execute>();
            commands.Enqueue(executeCommands);
            // The end callback does the same cleanup whether or not the test was cancelled.
            myAPRTestProcessManager.executeCompositeCommands(commands, true, "startMonkeyTest (Table)", delegate(bool cancelled)
                {
                    // Resetting these fields makes the next startMonkeyTest begin with the manual
                    // step and no pending long sleep.
                    nextAPRTestAction = -1;
                    requiredNextAction = null;
                    hasToSleepForALongTime = false;

                    if (rightHandTimer.Enabled)
                    {
                        rightHandTimer.Stop();
                    }
                    if (leftHandTimer.Enabled)
                    {
                        leftHandTimer.Stop();
                    }
                    if (footTimer.Enabled)
                    {
                        footTimer.Stop();
                    }
                    if (APRTestSleepTimer.Enabled)
                    {
                        APRTestSleepTimer.Stop();
                    }

                    //Unset overrided events
                    availableJoysticksCommands = new AvailableJoysticksCommands();

                    // Clearing the stored move commands and sending an empty jog packet leaves no
                    // joystick motion active after the test.
                    resetMoveCommands();
                    myProtocol.sendJogMovementsPacket(ProtocolImplementation.getEmptyJogsCommands());
                    
                    myLogs.writeTrace("");
                    myLogs.writeTrace("MONKEY TEST ENDED ======================================================================");
                    myLogs.writeTrace("");

                    //Reset monkey test state
                    myAPRTestStatus = 1;
                    if (APRTestStatusEvent != null)
                    {
                        APRTestStatusEvent(this, new IntEventArgs(myAPRTestStatus));
                    }
                }
            );
        }

        /// <summary>
        /// Builds the axis and tilt lists once, then queues a step delegate that runs a state
        /// machine. States 3/4 set a start position for the tracking/direct row, 5 moves one
        /// tracking axis to its limits, and 6 moves one direct axis to its limits.
        /// </summary>
        public void startAgeingTest()
        {
            // Marks the application busy for the whole test; only the end callback clears it.
            myApp.isProcessingSomething = true;

            testStartTime = DateTime.Now;
            
            myLogs.writeTrace("");
            myLogs.writeTrace("AGEING TEST STARTED ======================================================================");
            myLogs.writeTrace("");

            myAPRTestStatus = 0;
            if (APRTestStatusEvent != null)
            {
                APRTestStatusEvent(this, new IntEventArgs(myAPRTestStatus));
            }

            //Begin 
            nextAPRTestAction = 3;

            // Tracking axes are visited in insertion order, one per step: 0, then 9 if the HF
            // panel is present, 10, 3, then 1 with compression enabled, 2 on non-Optima machines,
            // and 4, 5 or 6 by MachineType. Example: MachineType 3, not Optima, no options gives
            // 0, 10, 3, 2, 5, 6.
            PlatinumLinkedList<ushort> trackingAxisToMove = new PlatinumLinkedList<ushort>();
            trackingAxisToMove.AddLast(0);

            if (myTableCalibration.panelHFCalibration.isPresent)
            {
                trackingAxisToMove.AddLast(9);
            }

            trackingAxisToMove.AddLast(10);
            trackingAxisToMove.AddLast(3);

            if (myTableCalibration.compressionCalibration.CompressionEnabled)
            {
                trackingAxisToMove.AddLast(1);
            }

            if (!Convert.ToBoolean(myApp.settings.isOptima))
            {
                trackingAxisToMove.AddLast(2);
            }

            if (myApp.settings.MachineType != 3)
            {
                trackingAxisToMove.AddLast(4);
            }

            // For MachineType 3, axis 5 replaces axis 4; MachineType 1 also drops axis 6.
            if (myApp.settings.MachineType == 3)
            {
                trackingAxisToMove.AddLast(5);
            }

            if (myApp.settings.MachineType != 1)
            {
                trackingAxisToMove.AddLast(6);
            }

            PlatinumLinkedList<ushort> directAxisToMove = new PlatinumLinkedList<ushort>();
            directAxisToMove.AddLast(7);
            directAxisToMove.AddLast(8);

            // Tilt positions are tried in order 0°, calibrated max, calibrated min. Each full pass
            // over the tracking and direct rows uses one tilt.
            PlatinumLinkedList<UnitValue> currentTilting = new PlatinumLinkedList<UnitValue>();
            currentTilting.AddLast(new UnitValue(0, Units.Instance.degrees));
            currentTilting.AddLast(myTableCalibration.tiltingCalibration.maxPosition);
            currentTilting.AddLast(myTableCalibration.tiltingCalibration.minPosition);

            // Each call runs one step and moves the state forward; the inner process it starts
            // reports back to myAPRTestProcessManager.
            PlatinumProcess.Execute executeCommands = delegate()
            {
                myAPRTestProcessManager.resetProcessTimer();

                switch (nextAPRTestAction)
                {
                    case 3: //Set initial position for tracking row
                    case 4: //Set initial position for direct row

                        // Leaving the state at 3 is the Optima case at minimum tilt. Only the
                        // start position is applied, the tracking row is skipped, and the next
                        // call returns to state 3.
                        if (nextAPRTestAction == 3)
                        {
                            if (TestAPRStatusMessage != null)
                            {
                                TestAPRStatusMessage(this, new StringEventArgs("Loading initial tracking table preset..."));
                            }

                            // Tilts are compared after converting both sides with the same
                            // ConvertToUnit call, not by object reference.
                            if (!Convert.ToBoolean(myApp.settings.isOptima) || PlatinumTools.ConvertToUnit(currentTilting.getCurrent(), Units.Instance.degrees, 1) != PlatinumTools.ConvertToUnit(myTableCalibration.tiltingCalibration.minPosition, Units.Instance.degrees, 1))
                            {
                                nextAPRTestAction = 5; //Go directly to tracking row
                            }
                        }
                        else
                        {
                            if (TestAPRStatusMessage != null)
                            {
                                TestAPRStatusMessage(this, new StringEventArgs("Loading initial direct table preset..."));
                            }

                            nextAPRTestAction = 6; //Go directly to direct row
                        }

                        // True in state 3 in every case (the state becomes 5 or stays 3), false in
                        // state 4, so the grid is set only before tracking rows.
                        bool setGrid = nextAPRTestAction == 5 || nextAPRTestAction == 3;
                        PlatinumProcess innerSetAgeingTestStartPosition = new PlatinumProcess(false);
                        // A copy is taken before the cursor moves below, so the start position
                        // uses the tilt selected for this row.
                        UnitValue currentTiltingPosition = new UnitValue(currentTilting.getCurrent());
                        Queue<PlatinumProcess.Execute> setAgeingTestStartPosition = this.setAgeingTestStartPosition(setGrid, currentTiltingPosition, innerSetAgeingTestStartPosition);

                        // The tilt advances only when leaving state 4 and wraps to 0° after min.
                        // Example, not Optima: 0° → max → min → 0°, and the wrap is what state 6
                        // later sees as a finished loop.
                        if (nextAPRTestAction == 6 && !currentTilting.moveNext())
                        {
                            currentTilting.moveFirst();
                        }
                        else if (Convert.ToBoolean(myApp.settings.isOptima) && PlatinumTools.ConvertToUnit(currentTiltingPosition, Units.Instance.degrees, 1) == PlatinumTools.ConvertToUnit(myTableCalibration.tiltingCalibration.minPosition, Units.Instance.degrees, 1))
                        {
                            // Optima at minimum tilt: the loop is complete here, so the tilt
                            // resets to 0° and the cycle-end event is raised from this state
                            // instead of state 6.
                            currentTilting.moveFirst();

                            if (AgeingTestCycleEnd != null)
                            {
                                AgeingTestCycleEnd(this, new EventArgs());
                            }
                        }

                        // The inner process gets its own end process, and its steps run under the
                        // APR test manager.
                        myProcessManager.executeInnerProcess(setAgeingTestStartPosition, innerSetAgeingTestStartPosition, "startAgeingTest - inner setAgeingTestStartPosition process", myAPRTestProcessManager, false, innerSetAgeingTestStartPosition.getEndProcess());

                        break;

                    case 5: //Test tracking mode

                        // One axis is handled per call. The cursor moves on at once, so the next
                        // call picks the following axis.
                        PlatinumProcess innerTrackingMoveToLimit = new PlatinumProcess(false);
                        Queue<PlatinumProcess.Execute> testTrackingMode = this.moveToLimits(trackingAxisToMove.getCurrent(), innerTrackingMoveToLimit);
                        // Running past the last tracking axis rewinds the list and sends the
                        // machine to the direct-row start position (state 4).
                        if (!trackingAxisToMove.moveNext())
                        {
                            trackingAxisToMove.moveFirst();
                            nextAPRTestAction = 4; //switch to direct mode
                        }

                        myProcessManager.executeInnerProcess(testTrackingMode, innerTrackingMoveToLimit, "startAgeingTest - inner moveToLimits process", myAPRTestProcessManager, false, innerTrackingMoveToLimit.getEndProcess());

                        break;

                    case 6: //Test direct mode

                        PlatinumProcess innerDirectMoveToLimit = new PlatinumProcess(false);
                        Queue<PlatinumProcess.Execute> testDirectMode = this.moveToLimits(directAxisToMove.getCurrent(), innerDirectMoveToLimit);
                        // After the last direct axis, the list rewinds and the next call starts a
                        // new tracking row at the tilt chosen in state 4.
                        if (!directAxisToMove.moveNext())
                        {
                            directAxisToMove.moveFirst();

                            nextAPRTestAction = 3; //switch to tracking mode

                            // The tilt advanced in state 4, so being back on the first entry means
                            // all three tilts have been covered. AgeingTestCycleEnd signals one complete loop.
                            if (ReferenceEquals(currentTilting.getCurrent(), currentTilting.First())) //Test loop finished
                            {
                                if (AgeingTestCycleEnd != null)
                                {
                                    AgeingTestCycleEnd(this, new EventArgs());
                                }
                            }

                        }

                        myProcessManager.executeInnerProcess(testDirectMode, innerDirectMoveToLimit, "startAgeingTest - inner moveToLimits process", myAPRTestProcessManager, false, innerDirectMoveToLimit.getEndProcess());

                        break;
                }
            };

            Queue<PlatinumProcess.Execute> commands = new Queue<PlatinumProcess.Execute>();
            commands.Enqueue(executeCommands);
            // The cancelled flag is not read; the same reset runs either way.
            myAPRTestProcessManager.executeCompositeCommands(commands, true, "startAgeingTest (Table)", delegate(bool cancelled)
            {
                nextAPRTestAction = -1;

                //Reset monkey test state
                myAPRTestStatus = 1;

                // Clears the busy flag set at the start, before status 1 is announced.
                myApp.isProcessingSomething = false;

                if (APRTestStatusEvent != null)
                {
                    APRTestStatusEvent(this, new IntEventArgs(myAPRTestStatus));
                }

                myLogs.writeTrace("");
                myLogs.writeTrace("AGEING TEST ENDED ======================================================================");
                myLogs.writeTrace("");

                if (TestAPRStatusMessage != null)
                {
                    TestAPRStatusMessage(this, new StringEventArgs(""));
                }
            });
        }

        /// <summary>
        /// Toggles the grid. When myGridSupportState is 5 or 1 it requests position 0x0F, and any
        /// other state (including unknown values) requests 0x0E.
        /// </summary>
        private void testAsksGridEjection(object sender, EventArgs e)
        {
            if (myGridSupportState == 5 || myGridSupportState == 1)
            {
                setGridPosition(0x0F);
            }
            else
            {
                setGridPosition(0x0E);
            }
        }

        /// <summary>
        /// Requests an SFD status chosen from the cassette position: 0 or -1 map to 0x02, and 1 or
        /// 2 map to 0x00.
        /// </summary>
        private void testAsksCassetteEjection(object sender, EventArgs e)
        {
            int? desiredSFDStatus = null;

            if (myCassetteInformation != null && myCassetteInformation.cassettePosition.HasValue)
            {
                if (myCassetteInformation.cassettePosition == 0 || myCassetteInformation.cassettePosition == -1)
                {
                    desiredSFDStatus = 0x02;
                }
                else if (myCassetteInformation.cassettePosition == 1 || myCassetteInformation.cassettePosition == 2)
                {
                    desiredSFDStatus = 0x00;
                }
            }

            // With no cassette information, no position, or a position outside -1..2, the status
            // stays null and nothing is sent.
            if (desiredSFDStatus != null)
            {
                sendSFDInformation(null, null, desiredSFDStatus);
            }
        }

        /// <summary>
        /// Relays the joystick command object's event to this service's subscribers, with this
        /// service as sender and the same arguments.
        /// </summary>
        private void newAssignedAction(object sender, ObjectEventArgs<ActionAssigned> e)
        {
            if (NewAssignedAction != null)
            {
                NewAssignedAction(this, e);
            }
        }

        /// <summary>
        /// Handles a joystick tracking-mode request. When isTableAligned converts to false it runs
        /// an alignment process; otherwise it switches the table to direct mode.
        /// </summary>
        private void testAsksTrackingSwitch(object sender, EventArgs e)
        {
            if (!Convert.ToBoolean(isTableAligned)) //Already aligned ? skip
            {
                // Two steps run in order. The first arms a 15 s timeout with the accepted answers
                // and starts axis alignment; the second releases every alignment and ends the
                // process.
                Queue<PlatinumProcess.Execute> alignCommands = new Queue<PlatinumProcess.Execute>();
                alignCommands.Enqueue(delegate()
                {
                    mySocketProcessManager.resetPossibleAnswers();
                    mySocketProcessManager.addPossibleAnswer(4); //Forced to gamepad
                    mySocketProcessManager.addPossibleAnswer(1); //Not forced to gamepad
                    mySocketProcessManager.addPossibleAnswer(16); //Sleep
                    mySocketProcessManager.addPossibleAnswer(12); //CASSETTE STATUS
                    mySocketProcessManager.startProcessTimeout(15000);

                    // The protocol is told about alignment before setAxisAlignment is sent, and
                    // again after release, so both stay in step with the tableAligning field.
                    tableAligning = true;
                    myProtocol.tableIsAligning(tableAligning);
                    myProtocol.setAxisAlignment(0x01);
                });
                alignCommands.Enqueue(delegate()
                {
                    mySocketProcessManager.resetProcessTimer();

                    myProtocol.releaseAllAlignments();

                    tableAligning = false;
                    myProtocol.tableIsAligning(tableAligning);

                    mySocketProcessManager.endOfProcess();
                });

                // The end callback repeats the release, so a timeout or cancel between the two
                // steps still leaves no alignment held and tableAligning false.
                mySocketProcessManager.executeCompositeCommands(alignCommands, "testAsksTrackingSwitch (TableService)", delegate(bool cancelled)
                {
                    myProtocol.releaseAllAlignments();

                    tableAligning = false;
                    myProtocol.tableIsAligning(tableAligning);
                });
            }
            else
            {
                setInDirectMode();
            }
        }
    }
}
