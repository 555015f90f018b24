using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Timers;
using System;

using System.Threading;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using TableService_Sdk;
using System.Windows.Threading;
using System.Management;
using System.Configuration;

namespace PlatinumView
{
    public partial class MoverTests : Page
    {
		/// <summary>
		/// BackgroundWorker DoWork handler. e.Argument names the test to run, and the matching
		/// branch drives the mover and generator simulators. The branch either returns normally or
		/// throws: any exception, including a failed Assert, is caught below and turned into a
		/// failed TestResult, so nothing escapes to the worker.
		/// </summary>
		private void executeTest(object sender, DoWorkEventArgs e)
		{
			// The page is disabled synchronously on the UI thread at Send priority, so the user
			// cannot start a second test while this one is being set up on the worker thread.
			PlatinumTools.UIThreadExecution(DispatcherPriority.Send, new Refresh(() => IsEnabled = false));
            // Convert.ToString turns a null argument into an empty string, so an unknown or
            // missing name falls through every branch and reports a result without running
            // anything.
            string
                testName = Convert.ToString(e.Argument)
            ;
            try
            {
                // Nothing in this method sets this flag to true, so a run that completes without
                // throwing is reported with result false.
                bool result = false;
                System.Console.WriteLine(testName + " :");
				if (testName.Equals("SendTableGeneratorErrors"))
				{
					// Both simulated devices must be connected before the error packets are sent,
					// because the generator simulator is used by the later timers.
					InitialConditions conditions = new InitialConditions {
						moverConnected = true,
						generatorConnected = true
					};
					initializeTest(conditions);
                    byte[] msgBase = getErrorBase();
                    // Byte 12 of the error packet selects the error group. The same base packet is
                    // reused by every delayed send below.
                    msgBase[12] = (byte)PacketErrors.Index.GENERATOR_ERRORS;
                    mover.SendToPlatinumView(msgBase);
					//Sends a second error 5 seconds later (to test if both are sent)
					PlatinumTimer timerMixedError = new PlatinumTimer();
					timerMixedError.Interval = 5000;
					timerMixedError.AutoReset = false;
					timerMixedError.Elapsed += (object s, ElapsedEventArgs z) =>
					{
						// A copy, so the doubled-error timer at 10 s resends the first packet unchanged.
						byte[] msgCollimator = (byte[])msgBase.Clone();
						msgCollimator[11] = 4;
						msgCollimator[12] = (byte)0;
						mover.SendToPlatinumView(msgCollimator);
					};
					// The timers fire at 5 s, 10 s, 15 s and 20 s on thread-pool threads after
					// this method has already returned. Each later step therefore runs after the
					// result has been reported.
					timerMixedError.Start();
					//sends a doubled error 10 seconds later (to test is no doubled error is received)
					PlatinumTimer timerDoubledError = new PlatinumTimer();
					timerDoubledError.Interval = 10000;
					timerDoubledError.AutoReset = false;
					timerDoubledError.Elapsed += (object s, ElapsedEventArgs z) =>
					{
						// Because of the shared array, this send carries the bytes written by the
						// 5 s callback, not the original bytes.
						mover.SendToPlatinumView(msgBase); // same message (must be non received)
					};
					timerDoubledError.Start();
					//sends multiple errors from generator and compensator
					PlatinumTimer timerMultipleErrorsGenerator = new PlatinumTimer();
					timerMultipleErrorsGenerator.Interval = 15000;
					timerMultipleErrorsGenerator.AutoReset = false;
					timerMultipleErrorsGenerator.Elapsed += (object s, ElapsedEventArgs z) =>
					{
						// The generator code strings are passed to the simulator as they stand.
						GeneratorSimulator.Instance.send("EL044");
					};
					timerMultipleErrorsGenerator.Start();
					PlatinumTimer timerMultipleErrorsGenerator2 = new PlatinumTimer();
					timerMultipleErrorsGenerator2.Interval = 20000;
					timerMultipleErrorsGenerator2.AutoReset = false;
					timerMultipleErrorsGenerator2.Elapsed += (object s, ElapsedEventArgs z) =>
					{
						GeneratorSimulator.Instance.send("EL027");
					};
					timerMultipleErrorsGenerator2.Start();
				}
				else if (testName.Equals("SendTableGeneratorWarnings"))
				{
					InitialConditions conditions = new InitialConditions {
						moverConnected = true,
						generatorConnected = true
					};
					initializeTest(conditions);
                    byte[] msgBase = getWarningBase();
                    msgBase[12] = (byte)PacketErrors.Index.GENERATOR_ERRORS;
                    mover.SendToPlatinumView(msgBase);
					//Sends a second error 5 seconds later (to test if both are sent)
					PlatinumTimer timerMixedError = new PlatinumTimer();
					timerMixedError.Interval = 5000;
					timerMixedError.AutoReset = false;
					timerMixedError.Elapsed += (object s, ElapsedEventArgs z) =>
					{
						byte[] msgCollimator = (byte[])msgBase.Clone();
						msgCollimator[11] = 4;
						msgCollimator[12] = (byte)0;
						mover.SendToPlatinumView(msgCollimator);
					};
					timerMixedError.Start();
					//sends multiple errors from generator and compensator
					PlatinumTimer timerMultipleErrorsGenerator = new PlatinumTimer();
					timerMultipleErrorsGenerator.Interval = 10000;
					timerMultipleErrorsGenerator.AutoReset = false;
					timerMultipleErrorsGenerator.Elapsed += (object s, ElapsedEventArgs z) =>
					{
						// This code is sent again at 20 s, so a repeat of a generator warning is
						// included in the sequence.
						GeneratorSimulator.Instance.send("ER204");
					};
					timerMultipleErrorsGenerator.Start();
					PlatinumTimer timerMultipleErrorsGenerator2 = new PlatinumTimer();
					timerMultipleErrorsGenerator2.Interval = 15000;
					timerMultipleErrorsGenerator2.AutoReset = false;
					timerMultipleErrorsGenerator2.Elapsed += (object s, ElapsedEventArgs z) =>
					{
						GeneratorSimulator.Instance.send("ER203");
					};
					timerMultipleErrorsGenerator2.Start();
					PlatinumTimer timerMultipleErrorsGenerator3 = new PlatinumTimer();
					timerMultipleErrorsGenerator3.Interval = 20000;
					timerMultipleErrorsGenerator3.AutoReset = false;
					timerMultipleErrorsGenerator3.Elapsed += (object s, ElapsedEventArgs z) =>
					{
						GeneratorSimulator.Instance.send("ER204");
					};
					timerMultipleErrorsGenerator3.Start();
				}
				else if (testName.Equals("ErrorAndServiceKeySwitch"))
				{
					InitialConditions conditions = new InitialConditions {
						moverConnected = true,
						generatorConnected = true
					};
					initializeTest(conditions);
					// disables a warning on generator 3 (EL027)
					GeneratorSimulator.Instance.send("EL027");
                    // The same array is modified by both timers. The 10 s callback clears byte 3,
                    // which the 5 s callback set.
                    byte[] msgServiceKeyOn = getWarningBase();
                    //send the service key on after 5 seconds
                    PlatinumTimer timerServiceKeyOn = new PlatinumTimer();
					timerServiceKeyOn.Interval = 5000;
					timerServiceKeyOn.AutoReset = false;
					timerServiceKeyOn.Elapsed += (object s, ElapsedEventArgs z) =>
					{
						// Bit 1 of byte 3 carries the service-key-on state in this packet.
						msgServiceKeyOn[3] = 0b00000010;
						mover.SendToPlatinumView(msgServiceKeyOn);
					};
					timerServiceKeyOn.Start();
					//Revert service key state 10 seconds later
					PlatinumTimer timerServiceKeyOff = new PlatinumTimer();
					timerServiceKeyOff.Interval = 10000;
					timerServiceKeyOff.AutoReset = false;
					timerServiceKeyOff.Elapsed += (object s, ElapsedEventArgs z) =>
					{
                        // Clearing byte 3 returns the service key to its off state on the same
                        // packet.
                        msgServiceKeyOn[3] = 0;
                        mover.SendToPlatinumView(msgServiceKeyOn); // right state
					};
					timerServiceKeyOff.Start();
				}
				else if (testName.Equals("ServiceKeySwitch"))
				{
					InitialConditions conditions = new InitialConditions {
						moverConnected = true,
						generatorConnected = true
					};
					initializeTest(conditions);
					// Here the key is turned on at once, the generator code follows at 5 s, and
					// the key turns off at 10 s. This is the reverse order from
					// ErrorAndServiceKeySwitch.
					byte[] msgServiceKeyOn = getWarningBase();
					msgServiceKeyOn[3] = 0b00000010;
					mover.SendToPlatinumView(msgServiceKeyOn);
					// Despite its name, this timer turns the key off; timerServiceKeyOff below
					// sends the generator code.
					PlatinumTimer timerServiceKeyOn = new PlatinumTimer();
					timerServiceKeyOn.Interval = 10000;
					timerServiceKeyOn.AutoReset = false;
                    //Revert service key state 10 seconds later
                    timerServiceKeyOn.Elapsed += (object s, ElapsedEventArgs z) =>
                    {
                        msgServiceKeyOn[3] = 0;
                        mover.SendToPlatinumView(msgServiceKeyOn); // right state
					};
					timerServiceKeyOn.Start();
					PlatinumTimer timerServiceKeyOff = new PlatinumTimer();
					timerServiceKeyOff.Interval = 5000;
					timerServiceKeyOff.AutoReset = false;
					timerServiceKeyOff.Elapsed += (object s, ElapsedEventArgs z) =>
					{
						// disables a warning on generator 3 (EL027)
						GeneratorSimulator.Instance.send("EL027");
					};
					timerServiceKeyOff.Start();
				}
				else if (testName.Equals("SendTableMoveErrors"))
				{
					InitialConditions conditions = new InitialConditions {
						moverConnected = true
					};
					initializeTest(conditions);
					// Enables the move query display before the error is sent, so the error
					// arrives while a move query can be shown.
					myTableService.TESTS_displayMoveQuery(true);
					byte[] msgBase = getErrorBase();
                    msgBase[12] = (byte)PacketErrors.Index.GENERATOR_ERRORS;
                    mover.SendToPlatinumView(msgBase);
				}
				else if (testName.Equals("NoAnswerPartial"))
				{
					// Runs the no-answer scenario with 3 instead of 4. Which count gives a partial
					// or a full lack of answer is decided inside noAnswerNb.
					noAnswerNb(3);
				}
				else if (testName.Equals("NoAnswer"))
				{
					noAnswerNb(4);
				}
				else if (testName.Equals("ErrorAndWarning"))
				{
					// Only the mover is connected here; the error is sent first and the warning
					// follows 5 s later.
					InitialConditions conditions = new InitialConditions {
						moverConnected = true
					};
					initializeTest(conditions);
					byte[] msg = getErrorBase();
                    msg[12] = (byte)PacketErrors.Index.GENERATOR_ERRORS;
                    mover.SendToPlatinumView(msg);
					PlatinumTimer timer = new PlatinumTimer();
					timer.Interval = 5000;
					timer.AutoReset = false;
					timer.Elapsed += (object s, ElapsedEventArgs z) =>
					{
						byte[] msgWarning = getWarningBase();
                        msgWarning[12] = (byte)PacketErrors.Index.GENERATOR_ERRORS;
                        mover.SendToPlatinumView(msgWarning);
					};
					timer.Start();
				}
				else if (testName.Equals("WarningAndError"))
				{
					// The mirror of ErrorAndWarning: the warning is sent first and the error
					// follows 5 s later.
					InitialConditions conditions = new InitialConditions {
						moverConnected = true
					};
					initializeTest(conditions);
					byte[] msg = getWarningBase();
                    msg[12] = (byte)PacketErrors.Index.GENERATOR_ERRORS;
                    mover.SendToPlatinumView(msg);
					PlatinumTimer timer = new PlatinumTimer();
					timer.Interval = 5000;
					timer.AutoReset = false;
					timer.Elapsed += (object s, ElapsedEventArgs z) =>
					{
						byte[] msgError = getErrorBase();
                        msgError[12] = (byte)PacketErrors.Index.GENERATOR_ERRORS;
                        mover.SendToPlatinumView(msgError);
					};
					timer.Start();
				}
				else if (testName.Equals("SuspensionInput"))
				{
					InitialConditions conditions = new InitialConditions {
						moverConnected = true,
						generatorConnected = true
					};
					initializeTest(conditions);
					byte[] msgBase = getWarningBase();
					// The top bit of byte 7 flags the suspension input. It is set here and cleared
					// 10 s later on the same array.
					msgBase[7] = 0b10000000;
					mover.SendToPlatinumView(msgBase);
					PlatinumTimer timer = new PlatinumTimer();
					timer.Interval = 10000;
					timer.AutoReset = false;
					timer.Elapsed += (object s, ElapsedEventArgs z) =>
					{
						byte[] msgBaseOff = msgBase;
						msgBaseOff[7] = 0;
						mover.SendToPlatinumView(msgBaseOff);
					};
					timer.Start();
				}
				else if (testName.Equals("MultipleMergeableErrors"))
				{
					InitialConditions conditions = new InitialConditions {
						moverConnected = true
					};
					initializeTest(conditions);
					// One packet accumulates set bytes: 11 at 200 ms, then 12 at 400 ms, then 13
					// at 600 ms. Each send therefore carries every error set before it, all
					// sharing the same array.
					byte[] msgBase = getErrorBase();
					//Send gradually more errors on bytes 11 to 13
					PlatinumTimer timer1 = new PlatinumTimer();
					timer1.Interval = 200;
					timer1.AutoReset = false;
					timer1.Elapsed += (object s, ElapsedEventArgs z) =>
					{
						msgBase[11] = 255;
						mover.SendToPlatinumView(msgBase);
					};
					timer1.Start();
					PlatinumTimer timer2 = new PlatinumTimer();
					timer2.Interval = 400;
					timer2.AutoReset = false;
					timer2.Elapsed += (object s, ElapsedEventArgs z) =>
					{
						msgBase[12] = 255;
						mover.SendToPlatinumView(msgBase);
					};
					timer2.Start();
					PlatinumTimer timer3 = new PlatinumTimer();
					timer3.Interval = 600;
					timer3.AutoReset = false;
					timer3.Elapsed += (object s, ElapsedEventArgs z) =>
					{
						msgBase[13] = 255;
						mover.SendToPlatinumView(msgBase);
					};
					timer3.Start();
					//Sends no errors
					PlatinumTimer timer4 = new PlatinumTimer();
					// At 10 s every error byte, 11 to 13 and 15 to 17, is cleared in the shared
					// array, which sends the no-error state.
					timer4.Interval = 10000;
					timer4.AutoReset = false;
					timer4.Elapsed += (object s, ElapsedEventArgs z) =>
					{
						msgBase[11] = 0;
						msgBase[12] = 0;
						msgBase[13] = 0;
						msgBase[15] = 0;
						msgBase[16] = 0;
						msgBase[17] = 0;
						mover.SendToPlatinumView(msgBase);
					};
					timer4.Start();
					
				}
				else if (testName.Equals("SwitchAlignment"))
				{
					InitialConditions conditions = new InitialConditions {
						moverConnected = true,
						generatorConnected = true
					};
					initializeTest(conditions);
					// Toggles tracking on the simulated table, so repeated runs alternate between
					// the two states.
					mover.myTablePositions.inTracking = !mover.myTablePositions.inTracking;
				}
				else if (testName.Equals("SetCassetteImager"))
				{
					InitialConditions conditions = new InitialConditions {
						moverConnected = true,
						generatorConnected = true
					};
					initializeTest(conditions);
					mover.myTablePositions.imagerType = 0;
				}
				else if (testName.Equals("returnBusy"))
				{
					// returnNbBusy receives 4 here and 3 in returnBusyAndAcknowledge. The effect
					// of the number is defined in that helper.
					returnNbBusy(4);
				}
				else if (testName.Equals("returnBusyAndAcknowledge"))
				{
					returnNbBusy(3);
				}
				else if (testName.Equals("SuspensionWired"))
				{
					InitialConditions conditions = new InitialConditions {
						moverConnected = true,
						generatorConnected = true
					};
					initializeTest(conditions);
					byte[] msgBase = getWarningBase();
					msgBase[7] = 0b10000000;
					mover.SendToPlatinumView(msgBase);
				}
				else if (testName.Equals("SuspensionNotWired"))
				{
					InitialConditions conditions = new InitialConditions {
						moverConnected = true,
						generatorConnected = true
					};
					initializeTest(conditions);
					byte[] msgBase = getWarningBase();
					msgBase[7] = 0;
					mover.SendToPlatinumView(msgBase);
				}
				else if (testName.Equals("DoubleConsecutiveQuery"))
				{
					InitialConditions conditions = new InitialConditions {
						moverConnected = true
					};
					initializeTest(conditions);

					// While lazy, the mock withholds its acknowledgement. Both commands below are
					// therefore sent with the first one still pending, and the only
					// acknowledgement comes from the timer.
					MoverMock.Instance.setLazy(true);
					HashSet<AxisPositions> list = new HashSet<AxisPositions>();
					// Axis 33 set to 10 cm.
					AxisPositions axis = new AxisPositions(33, Units.Instance.cm, 10);
					list.Add(axis);
					myTableService.setCollimatorPosition(list.ToArray());
					myTableService.setCollimatorAutomaticMode(true);
					PlatinumTimer sendAcknowledgement = new PlatinumTimer();
					// After 100 ms, exactly one acknowledgement is sent and lazy mode is dropped.
					sendAcknowledgement.Interval = 100; // 100 ms
					sendAcknowledgement.AutoReset = false;
					sendAcknowledgement.Elapsed += (object s, ElapsedEventArgs z) =>
					{
						MoverMock.Instance.sendAck();
						MoverMock.Instance.setLazy(false);
					};
					sendAcknowledgement.Start();
				}
				else if (testName.Equals("SeptConsecutiveQuery"))
				{
					InitialConditions conditions = new InitialConditions
					{
						moverConnected = true
					};
					initializeTest(conditions);
					// Seven position requests go to axes 33 to 39 while acknowledgements are
					// withheld, so six are queued behind the first.
					MoverMock.Instance.setLazy(true);
					// 7 consecutive position settings (6 in row!!)
					for (int i = 0; i < 7; ++i)
					{
						HashSet<AxisPositions> list = new HashSet<AxisPositions>();
						AxisPositions axis = new AxisPositions(33 + i, Units.Instance.cm, 10);
						list.Add(axis);
						// This uses TableService.Instance rather than myTableService, unlike the
						// neighbouring tests.
						TableService.Instance.setCollimatorPosition(list.ToArray());
					}
					// 6 sent ack in a row, 100ms apart each
					for (int i = 1; i < 7; ++i)
					{
						PlatinumTimer sendAcknowledgement = new PlatinumTimer();
						sendAcknowledgement.Interval = 100 * i; // 100 ms
						sendAcknowledgement.AutoReset = false;
						sendAcknowledgement.Elapsed += (object s, ElapsedEventArgs z) =>
						{
							MoverMock.Instance.sendAck();
						};
						sendAcknowledgement.Start();
					}
					PlatinumTimer dropLazy = new PlatinumTimer();
					// Lazy mode is dropped at 700 ms, after the last scheduled acknowledgement.
					dropLazy.Interval = 700;
					dropLazy.AutoReset = false;
					dropLazy.Elapsed += (object s, ElapsedEventArgs z) =>
					{
						MoverMock.Instance.setLazy(false);
					};
					dropLazy.Start();
				}
				else if (testName.Equals("TableDisable"))
				{
					InitialConditions conditions = new InitialConditions
					{
						moverConnected = true
					};
					initializeTest(conditions);
					MoverMock.Instance.setLazy(true);

					HashSet<AxisPositions> list = new HashSet<AxisPositions>();
					AxisPositions axis = new AxisPositions(33, Units.Instance.cm, 10);
					list.Add(axis);
					myTableService.setCollimatorPosition(list.ToArray());
					myTableService.setCollimatorAutomaticMode(true);
					PlatinumTimer sendAcknowledgement = new PlatinumTimer();
					// After 10 s lazy mode is dropped but no acknowledgement is sent, so the
					// pending command never receives one.
					sendAcknowledgement.Interval = 10000;
					sendAcknowledgement.AutoReset = false;
					sendAcknowledgement.Elapsed += (object s, ElapsedEventArgs z) =>
					{
						// do not send an acknowledgement, so it fails
						MoverMock.Instance.setLazy(false);
					};
					sendAcknowledgement.Start();
				}
				else if (testName.Equals("TableAPRinit"))
				{
					InitialConditions conditions = new InitialConditions
					{
						moverConnected = true,
						generatorConnected = true
					};
					initializeTest(conditions);
					// Table configuration 1 is used for all steps of this test.
					setTableConfiguration(1);
					try
					{
						// The three arguments select the workstation context. The run is
						// inconclusive, not failed, when the context cannot be loaded.
						if (PlatinumViewTestsInterface.Instance.loadContextSynchronously(
                            1, 0, 0))
						{
							MoverMock.Instance.setLazy(true);
							// The status event must be reset before the APR load starts, otherwise
							// a status left over from the earlier steps would satisfy the wait
							// below.
							statusReceived.Reset();
							if (PlatinumViewTestsInterface.Instance.loadATableAPRFromTableService())
							{
								// The timeout result is ignored here: the test continues to the
								// nack whether or not a status arrived.
								statusReceived.WaitOne(5000, false);
								// 255 is used throughout as the negative acknowledgement, while
								// sendAck(0) is used as the positive one.
								MoverMock.Instance.sendAck(255);
								// After the nack, any special packet within 5 s fails the test.
								specialPacketReceived.Reset();
								if (specialPacketReceived.WaitOne(5000, false))
								{
									Assert.Fail("Something was received (1)...");
								}
							}
							else
							{
								Assert.Inconclusive("Please register a table preset before running the 'TableAPRinit' test.");
							}
						}
						else
						{
							Assert.Inconclusive("Please create the following workstations before running the 'TableAPRinit' test : (1 ; tracking + stitching + tomo + suspension ; cassette). Set the table in digital configuration.");
						}
					}
					finally
					{
						MoverMock.Instance.setLazy(false);
						// Replacing the map drops every automatic answer registered during this
						// step, so none carries over into the next one.
						myAutomaticAnswersMap = new Dictionary<LinkedList<int>, Refresh>();
					}
					// The same timeout check is repeated for three context triples. The tube axis
					// is zeroed before the first and the third, so each of those starts from
					// position 0.
					checkTimeoutAPRInit(4, 1, 0, 0);
					MoverMock.Instance.myTablePositions.tube.axisPosition = 0;
					checkTimeoutAPRInit(5, 1, 3, 0);
					checkTimeoutAPRInit(8, 1, 4, 0);
					MoverMock.Instance.myTablePositions.tube.axisPosition = 0;
					try
					{
						Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Loading context (5)");
						if (PlatinumViewTestsInterface.Instance.loadContextSynchronously(
                            1, 2, 0))
						{
							Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Context loaded, loading table APR");
							// All three events are reset before the context load, so only packets
							// caused by this load can set them.
							setPositionReceived.Reset();
							statusReceived.Reset();
							forbiddenMovementsPacketReceived.Reset();
							//Signifies that while making this move, the forbidden movement packets were sent
							if (!forbiddenMovementsPacketReceived.WaitOne(3000, false))
							{
								Assert.Fail("Missing forbidden movements...");
							}
							if (PlatinumViewTestsInterface.Instance.loadATableAPRFromTableService())
							{
								Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Table APR loading, lazy behavior...");
								// Lazy mode is set after the APR request, so the set-position
								// command gets no automatic acknowledgement.
								MoverMock.Instance.setLazy(true);
								//Signifies that while making this move, set position packets are sent
								if (!setPositionReceived.WaitOne(5000, false))
								{
									Assert.Fail("No set position received?!");
								}
								Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Set position received.");
								// The exclusion set is replaced as a whole under ExcludeLock,
								// because the packet handler reads it from another thread. Here
								// packet code 4 is allowed through without counting as unexpected.
								lock (ExcludeLock)
								{
									toExcludeFromSpecialPackets = new HashSet<int>();
									toExcludeFromSpecialPackets.Add(4);
                                }
                                // Reset only after the exclusion set is in place, so an excluded
                                // packet arriving before the swap cannot count.
                                specialPacketReceived.Reset();
                                if (specialPacketReceived.WaitOne(5000, false))
                                {
                                    Assert.Fail("Something was received...");
                                }
                                else
                                {
                                    Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Test completed (5)");
                                }
                            }
                            else
                            {
                                Assert.Inconclusive("Please register a table preset before running the 'TableAPRinit' test.");
                            }
                        }
                        else
                        {
                            Assert.Inconclusive("Please create the following workstation before running the 'TableAPRinit' test : (1 ; stitching ; cassette). Set the table in digital configuration.");
                        }
                    }
                    finally
                    {
                        MoverMock.Instance.setLazy(false);
                        myAutomaticAnswersMap = new Dictionary<LinkedList<int>, Refresh>();
                    }
                    // The same three context cases as the timeout pass, now checked for the error
                    // outcome.
                    checkErrorAPRInit(4, 1, 0, 0);
					MoverMock.Instance.myTablePositions.tube.axisPosition = 0;
					checkErrorAPRInit(5, 1, 3, 0);
					checkErrorAPRInit(8, 1, 4, 0);
					MoverMock.Instance.myTablePositions.tube.axisPosition = 0;
					try
					{
						Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Loading context (5)");
						if (PlatinumViewTestsInterface.Instance.loadContextSynchronously(
                            1, 2, 0))
						{
							Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Context loaded, loading table APR");
							setPositionReceived.Reset();
							statusReceived.Reset();
							forbiddenMovementsPacketReceived.Reset();
							//Signifies that while making this move, the forbidden movement packets were sent
							if (!forbiddenMovementsPacketReceived.WaitOne(3000, false))
							{
								Assert.Fail("Missing forbidden movements...");
							}
							if (PlatinumViewTestsInterface.Instance.loadATableAPRFromTableService())
							{
								Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Table APR loading, lazy behavior...");
								MoverMock.Instance.setLazy(true);
								if (!setPositionReceived.WaitOne(5000, false))
								{
									Assert.Fail("No set position received?!");
								}
								Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Set position received, returning nack and removing lazy behavior...");
								// This step answers the set position with a nack, where the
								// previous step gave no answer at all.
								MoverMock.Instance.sendAck(255);
								MoverMock.Instance.setLazy(false);
								lock (ExcludeLock)
								{
									// An empty set means every special packet fails the step.
									toExcludeFromSpecialPackets = new HashSet<int>();
								}
                                specialPacketReceived.Reset();
                                if (specialPacketReceived.WaitOne(5000, false))
                                {
                                    Assert.Fail("Something was received...");
                                }
                                else
                                {
                                    Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Test completed (5)");
                                }
                            }
                            else
                            {
                                Assert.Inconclusive("Please register a table preset before running the 'TableAPRinit' test.");
                            }
                        }
                        else
                        {
                            Assert.Inconclusive("Please create the following workstation before running the 'TableAPRinit' test : (1 ; stitching ; cassette). Set the table in digital configuration.");
                        }
                    }
                    finally
                    {
                        MoverMock.Instance.setLazy(false);
                        myAutomaticAnswersMap = new Dictionary<LinkedList<int>, Refresh>();
                    }
                    try
                    {
                        Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Setting APR status (10)");
                        // The mover reports APR status before the preset is loaded. An APR load
                        // from that state is expected to send a status query first.
                        MoverMock.Instance.myTablePositions.moverStatus =
                        (byte)MoverStatus.Status.APR;
						statusReceived.Reset();
						if (PlatinumViewTestsInterface.Instance.loadATableAPRFromTableService())
						{
							Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Table APR loading, lazy behavior...");
							MoverMock.Instance.setLazy(true);
							if (!statusReceived.WaitOne(5000, false))
							{
								Assert.Fail("No P1 reset received?!");
							}
							else
							{
								// The status received must be Stop, and it is answered with a
								// nack.
								checkStatusReceived(MoverStatus.Status.Stop);
								Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Radio status restored, returning an error");
								MoverMock.Instance.sendAck(255);
							}
							lock (ExcludeLock)
							{
								toExcludeFromSpecialPackets = new HashSet<int>();
							}
							specialPacketReceived.Reset();
							if (specialPacketReceived.WaitOne(5000, false))
							{
								Assert.Fail("Something was received (10)...");
							}
							else
							{
								Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Test completed (10)");
							}
						}
						else
						{
							Assert.Inconclusive("Please register a table preset before running the 'TableAPRinit' test.");
						}
					}
					finally
					{
						MoverMock.Instance.setLazy(false);
						myAutomaticAnswersMap = new Dictionary<LinkedList<int>, Refresh>();
					}
					//11
					try
					{
						Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Setting APR status (10)");
						// Step 11 starts from the same APR status but answers positively.
						MoverMock.Instance.myTablePositions.moverStatus = (byte)MoverStatus.Status.APR;
						statusReceived.Reset();
						if (PlatinumViewTestsInterface.Instance.loadATableAPRFromTableService())
						{
							Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Table APR loading, lazy behavior...");
							MoverMock.Instance.setLazy(true);
							if (!statusReceived.WaitOne(5000, false))
							{
								Assert.Fail("No P1 reset received?!");
							}
							else
							{
								checkStatusReceived(MoverStatus.Status.Stop);
								Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Radio status restored, returning an error");
								// The simulated status is set to Stop before the acknowledgement,
								// so the status that follows reflects that value.
								MoverMock.Instance.myTablePositions.moverStatus = (byte)MoverStatus.Status.Stop;
								MoverMock.Instance.sendAck(0);
							}
							// The second status must be APR again.
							if (statusReceived.WaitOne(5000, false))
							{
								checkStatusReceived(MoverStatus.Status.APR);
							}
							else
							{
								Assert.Fail("No status reset received?!");
							}
                            Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Status received, setting APR status");
                            // APR status is restored before the acknowledgement that should lead
                            // to the set position.
                            MoverMock.Instance.myTablePositions.moverStatus =
                            (byte)MoverStatus.Status.APR;
							MoverMock.Instance.sendAck(0);
							// setPositionReceived was last reset before step 10 and is not reset
							// in this step, so a set position from an earlier step could already
							// satisfy this wait.
							if (!setPositionReceived.WaitOne(5000, false))
							{
								Assert.Fail("No set position received?!");
							}
							else
							{
								Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Test completed (11)");
							}
						}
						else
						{
							Assert.Inconclusive("Please register a table preset before running the 'TableAPRinit' test.");
						}
					}
					finally
					{
						MoverMock.Instance.setLazy(false);
						myAutomaticAnswersMap = new Dictionary<LinkedList<int>, Refresh>();
					}
				}
				else if (testName.Equals("TableAPRresultsConventional"))
				{
					InitialConditions conditions = new InitialConditions
					{
						moverConnected = true,
						generatorConnected = true
					};
					initializeTest(conditions);
					// Configuration 2 here; the table is put at tube axis 0 and Stop status before
					// the first step.
					setTableConfiguration(2);
					MoverMock.Instance.myTablePositions.tube.axisPosition = 0;
					MoverMock.Instance.myTablePositions.moverStatus = (byte)MoverStatus.Status.Stop;
					try
					{
						Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Loading context (1)");
						if (PlatinumViewTestsInterface.Instance.loadContextSynchronously(
                            1, 2, 0))
						{
							Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Context loaded, loading table APR");
							setPositionReceived.Reset();
							statusReceived.Reset();
							setSFDInfoPacketReceived.Reset();
							// The SFD information must come from the context load itself, before
							// the preset is requested.
							if (!setSFDInfoPacketReceived.WaitOne(3000, false))
							{
								Assert.Fail("Missing set SFD infos...");
							}
							newPopupDisplayQueryReceived.Reset();
							examResetReceived.Reset();
							if (PlatinumViewTestsInterface.Instance.loadATableAPRFromTableService())
							{
								Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Table APR loading...");
								if (!newPopupDisplayQueryReceived.WaitOne(5000, false))
								{
									Assert.Fail("No move query received?!");
								}
								else
								{
									Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Move query displayed, canceling...");
									// Cancelling the move query must lead to an exam reset within
									// 3 s.
									PlatinumViewTestsInterface.cancelMoveQuery();
								}
								if (!examResetReceived.WaitOne(3000, false))
								{
									Assert.Fail("No exam reset received?!");
								}
								else
								{
									Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Exam reset received.");
								}
								lock (ExcludeLock)
								{
									toExcludeFromSpecialPackets = new HashSet<int>();
								}
								specialPacketReceived.Reset();
								if (specialPacketReceived.WaitOne(5000, false))
								{
									Assert.Fail("Something was received...");
								}
								else
								{
									Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Test completed (1)");
								}
							}
							else
							{
								Assert.Inconclusive("Please register a table preset before running the 'TableAPRResultsConventionnal' test.");
							}
						}
						else
						{
							Assert.Inconclusive("Please create the following workstation before running the 'TableAPRResultsConventionnal' test : (1 ; stitching ; cassette). Set the table in digital configuration.");
						}
					}
					finally
					{
						// This test does not set lazy mode in its early steps, so only the
						// automatic answers need clearing.
						myAutomaticAnswersMap = new Dictionary<LinkedList<int>, Refresh>();
					}
					//Checks the outcome with OK, in different cases...
					MoverMock.Instance.myTablePositions.tube.axisPosition = 0;
					try
					{
						Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Loading context (2)");
						if (PlatinumViewTestsInterface.Instance.loadContextSynchronously(
                            1, 2, 0))
						{
							Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Context loaded, loading table APR");
							setPositionReceived.Reset();
							statusReceived.Reset();
							newPopupDisplayQueryReceived.Reset();
							positionReachedSent.Reset();
							if (PlatinumViewTestsInterface.Instance.loadATableAPRFromTableService())
							{
								Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Table APR loading...");
								if (!newPopupDisplayQueryReceived.WaitOne(5000, false))
								{
									Assert.Fail("No move query received?!");
								}
								else
								{
									Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Move query displayed, simulating move press...");
									// Holding move until position reached, then releasing it, is
									// the successful path for the preset.
									PlatinumViewTestsInterface.simulateMovePressed();
								}
								if (!positionReachedSent.WaitOne(3000, false))
								{
									Assert.Fail("No position reached received?!");
								}
								else
								{
									Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Position reached received, releasing simulation...");
									PlatinumViewTestsInterface.simulateMoveRelease();
								}
								lock (ExcludeLock)
								{
									toExcludeFromSpecialPackets = new HashSet<int>();
								}
								specialPacketReceived.Reset();
								if (specialPacketReceived.WaitOne(5000, false))
								{
									Assert.Fail("Something was received...");
								}
								else
								{
									Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Test completed (2)");
								}
							}
							else
							{
								Assert.Inconclusive("Please register a table preset before running the 'TableAPRResultsConventionnal' test.");
							}
						}
						else
						{
							Assert.Inconclusive("Please create the following workstation before running the 'TableAPRResultsConventionnal' test : (1 ; stitching ; cassette). Set the table in digital configuration.");
						}
					}
					finally
					{
						myAutomaticAnswersMap = new Dictionary<LinkedList<int>, Refresh>();
					}
					// The same successful outcome checked on the three context triples (4,1,0),
					// (5,1,3) and (8,1,4).
					aprResultSuccess(4, 1, 0, 0);
					aprResultSuccess(5, 1, 3, 0);
					aprResultSuccess(8, 1, 4, 0);
					// Checks the outcome with an error (move released)
					try
					{
						MoverMock.Instance.myTablePositions.tube.axisPosition = 0;
						Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Loading context (6)");
						if (PlatinumViewTestsInterface.Instance.loadContextSynchronously(
                            1, 2, 0))
						{
							Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Context loaded, loading table APR");
							setSFDInfoPacketReceived.Reset();
							if (!setSFDInfoPacketReceived.WaitOne(3000, false))
							{
								Assert.Fail("Missing set SFD infos...");
							}
							newPopupDisplayQueryReceived.Reset();
							positionReachedSent.Reset();
							if (PlatinumViewTestsInterface.Instance.loadATableAPRFromTableService())
							{
								Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Table APR loading, setting lazy behavior...");
								// Cleared after the load request so that the automatic answer
								// added below is the only one active.
								myAutomaticAnswersMap = new Dictionary<LinkedList<int>, Refresh>();
								if (!newPopupDisplayQueryReceived.WaitOne(5000, false))
								{
									Assert.Fail("No move query received?!");
								}
								else
								{
									Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Move query displayed, setting lazy behavior, simulating move press...");
									// Lazy mode makes the mock stop acknowledging while move is
									// held. The error packet then arrives during the move.
									MoverMock.Instance.setLazy(true);
									PlatinumViewTestsInterface.simulateMovePressed();
									Thread.Sleep(1000);
                                    byte[] msgBase = getErrorBase();
                                    msgBase[12] = (byte)PacketErrors.Index.GENERATOR_ERRORS;
                                    MoverMock.Instance.SendToPlatinumView(msgBase);
									// And released a bit after that
									LinkedList<int> list = new LinkedList<int>();
									// The key (128, 1) matches incoming packets starting with
									// those bytes. The registered answer acknowledges such a
									// packet with 0.
									list.AddLast(128);
									list.AddLast(1);
									myAutomaticAnswersMap.Add(list, () =>
								   {
										MoverMock.Instance.sendAck(0);
								   });
									// Then close the error popup
									PlatinumTimer timer = new PlatinumTimer();
									// The error popup is closed 1 s later from a timer thread
									// while the main thread continues.
									timer.Interval = 1000;
									timer.AutoReset = false;
									timer.Elapsed += (object s, ElapsedEventArgs z) =>
									{
										PlatinumViewTestsInterface.closeErrorPopup();
									};
									timer.Start();
								}
                                lock (ExcludeLock)
                                {
                                    toExcludeFromSpecialPackets = new HashSet<int>();
									// Packets starting with 128 are allowed during the rest of
									// this step, since the error path produces them.
									toExcludeFromSpecialPackets.Add(128);
                                }
                                specialPacketReceived.Reset();
                                // Only a 1 s window here, before the move release, which is
                                // checked separately with its own 5 s window.
                                if (specialPacketReceived.WaitOne(1000, false))
                                {
                                    Assert.Fail("Something was received...");
                                }
                                Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Releasing move press");
                                statusReceived.Reset();
                                PlatinumViewTestsInterface.simulateMoveRelease();
                                specialPacketReceived.Reset();
                                if (specialPacketReceived.WaitOne(5000, false))
                                {
                                    Assert.Fail("Something was received...");
                                }
                                else
                                {
                                    Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Test completed (3)");
                                }
                            }
                            else
                            {
                                Assert.Inconclusive("Please register a table preset before running the 'TableAPRResultsConventionnal' test.");
                            }
                        }
                        else
                        {
                            Assert.Inconclusive("Please create the following workstation before running the 'TableAPRResultsConventionnal' test : (1 ; stitching ; cassette). Set the table in digital configuration.");
                        }
                    }
                    finally
                    {
                        // Releasing move again in finally ensures no held button leaks into the
                        // next step if an assertion threw while it was pressed.
                        PlatinumViewTestsInterface.simulateMoveRelease();
                        MoverMock.Instance.setLazy(false);
                        myAutomaticAnswersMap = new Dictionary<LinkedList<int>, Refresh>();
                    }
                    aprResultError(4, 1, 0, 0);
					aprResultError(5, 1, 3, 0);
					aprResultError(8, 1, 4, 0);
					// Checks the outcome with a cancellation
					try
					{
						Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Loading context (7)");
						if (PlatinumViewTestsInterface.Instance.loadContextSynchronously(
                            1, 2, 0))
						{
							Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Context loaded, loading table APR");
							setSFDInfoPacketReceived.Reset();
							if (!setSFDInfoPacketReceived.WaitOne(3000, false))
							{
								Assert.Fail("Missing set SFD infos...");
							}
							newPopupDisplayQueryReceived.Reset();
							positionReachedSent.Reset();
							if (PlatinumViewTestsInterface.Instance.loadATableAPRFromTableService())
							{
								Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Table APR loading...");
								myAutomaticAnswersMap = new Dictionary<LinkedList<int>, Refresh>();
								if (!newPopupDisplayQueryReceived.WaitOne(5000, false))
								{
									Assert.Fail("No move query received?!");
								}
								else
								{
									Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Move query displayed, cancelling...");
									// The 1 s pause lets the move query settle before cancelling
									// it.
									Thread.Sleep(1000);
									PlatinumViewTestsInterface.cancelMoveQuery();
								}
								lock (ExcludeLock)
								{
									toExcludeFromSpecialPackets = new HashSet<int>();
									toExcludeFromSpecialPackets.Add(128);
								}
								specialPacketReceived.Reset();
                                if (specialPacketReceived.WaitOne(5000, false))
								{
									Assert.Fail("Something was received...");
								}
								else
								{
									Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Test completed (7)");
								}
							}
							else
							{
								Assert.Inconclusive("Please register a table preset before running the 'TableAPRResultsConventionnal' test.");
							}
						}
						else
						{
							Assert.Inconclusive("Please create the following workstation before running the 'TableAPRResultsConventionnal' test : (1 ; stitching ; cassette). Set the table in digital configuration.");
						}
					}
					finally
					{
						myAutomaticAnswersMap = new Dictionary<LinkedList<int>, Refresh>();
					}
					aprResultCancellation(4, 1, 0, 0);
					aprResultCancellation(5, 1, 3, 0);
					aprResultCancellation(8, 1, 4, 0);
					// Checks the outcome with the cancellation, but through packet
					// rather than the UI
					try
					{
						Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Loading context (7)");
						if (PlatinumViewTestsInterface.Instance.loadContextSynchronously(
                            1, 2, 0))
						{
							Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Context loaded, loading table APR");
							setSFDInfoPacketReceived.Reset();
							if (!setSFDInfoPacketReceived.WaitOne(3000, false))
							{
								Assert.Fail("Missing set SFD infos...");
							}
							newPopupDisplayQueryReceived.Reset();
							positionReachedSent.Reset();
							if (PlatinumViewTestsInterface.Instance.loadATableAPRFromTableService())
							{
								Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Table APR loading...");
								myAutomaticAnswersMap = new Dictionary<LinkedList<int>, Refresh>();
								if (!newPopupDisplayQueryReceived.WaitOne(5000, false))
								{
									Assert.Fail("No move query received?!");
								}
								else
								{
									Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Move query displayed, cancelling...");
									Thread.Sleep(1000);
									// Cancelled through packet
									byte[] packet = new byte[3];
									packet[0] = 128;
									packet[1] = 1;
									packet[2] = 8;
									MoverMock.Instance.SendToPlatinumView(packet);
								}
								lock (ExcludeLock)
								{
									toExcludeFromSpecialPackets = new HashSet<int>();
									toExcludeFromSpecialPackets.Add(128);
								}
								specialPacketReceived.Reset();
                                if (specialPacketReceived.WaitOne(5000, false))
								{
									Assert.Fail("Something was received...");
								}
								else
								{
									Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Test completed (7)");
								}
							}
							else
							{
								Assert.Inconclusive("Please register a table preset before running the 'TableAPRResultsConventionnal' test.");
							}
						}
						else
						{
							Assert.Inconclusive("Please create the following workstation before running the 'TableAPRResultsConventionnal' test : (1 ; stitching ; cassette). Set the table in digital configuration.");
						}
					}
					finally
					{
						myAutomaticAnswersMap = new Dictionary<LinkedList<int>, Refresh>();
					}
					aprResultJoysticksCancellation(4, 1, 0, 0);
					aprResultJoysticksCancellation(5, 1, 3, 0);
					aprResultJoysticksCancellation(8, 1, 4, 0);
				}
				else if (testName.Equals("TableAPRresultsDRF"))
				{
					InitialConditions conditions = new InitialConditions
					{
						moverConnected = true,
						generatorConnected = true
					};
					initializeTest(conditions);
					// Configuration 1; context (1,3,0) is loaded for the vertical alignment step.
					setTableConfiguration(1);
					try
					{
						Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Loading context (1)");
						if (PlatinumViewTestsInterface.Instance.loadContextSynchronously(
                            1, 3, 0))
						{
							Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Context loaded, loading tube table APR");
							// Column axis set to 0 before the alignment is requested, so a move is
							// needed to reach the target.
							MoverMock.Instance.myTablePositions.Column.axisPosition =
							0;
							movePressed.Reset();
							// The alignment load is expected to simulate the move press by itself,
							// which movePressed confirms.
							PlatinumViewTestsInterface.loadVerticalAlignmentFromTableService();
							if (!movePressed.WaitOne(3000, false))
							{
								Assert.Fail("Move not pressed (simulated)?!");
							}
							Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Move simulated...");
							positionReachedSent.Reset();
							if (!positionReachedSent.WaitOne(3000, false))
							{
								Assert.Fail("No position reached received?!");
							}
							else
							{
								Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Position reached received...");
							}
							lock (ExcludeLock)
							{
								toExcludeFromSpecialPackets = new HashSet<int>();
								toExcludeFromSpecialPackets.Add(128);
								// Both 128 and 8 are tolerated while waiting for the release in
								// this step.
								toExcludeFromSpecialPackets.Add(8);
							}
							moveReleased.Reset();
							if (!moveReleased.WaitOne(1000, false))
							{
								Assert.Fail("Move not released?!");
							}
							Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Move released...");
							statusReceived.Reset();
							if (!statusReceived.WaitOne(1000, false))
							{
								Assert.Fail("No status reset received?!");
							}
							else
							{
								// After the release, the status must return to SynchroTomo.
								checkStatusReceived(MoverStatus.Status.SynchroTomo);
								Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Tomo status restored!");
							}
							specialPacketReceived.Reset();
							if (specialPacketReceived.WaitOne(5000, false))
							{
								Assert.Fail("Something was received...");
							}
							else
							{
								Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Test completed (1)");
							}
						}
						else
						{
							Assert.Inconclusive("Please create the following workstation before running the 'TableAPRResultsConventionnal' test : (1 ; stitching ; cassette). Set the table in digital configuration.");
						}
					}
					finally
					{
						PlatinumViewTestsInterface.simulateMoveRelease();
						myAutomaticAnswersMap = new Dictionary<LinkedList<int>, Refresh>();
					}
					try
					{
						Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Loading context (2)");
						if (PlatinumViewTestsInterface.Instance.loadContextSynchronously(
                            1, 2, 0))
						{
							Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Context loaded, loading tube table APR");
							forbiddenMovementsPacketReceived.Reset();
							if (!forbiddenMovementsPacketReceived.WaitOne(3000, false))
							{
								Assert.Fail("Missing forbidden movements...");
							}
							MoverMock.Instance.myTablePositions.Column.axisPosition =
							0;
							movePressed.Reset();
							PlatinumViewTestsInterface.loadVerticalAlignmentFromTableService();
							if (!movePressed.WaitOne(3000, false))
							{
								Assert.Fail("Move not pressed (simulated)?!");
							}
							Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Move simulated...");
							positionReachedSent.Reset();
							if (!positionReachedSent.WaitOne(3000, false))
							{
								Assert.Fail("No position reached received?!");
							}
							else
							{
								Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Position reached received...");
							}
							lock (ExcludeLock)
							{
								toExcludeFromSpecialPackets = new HashSet<int>();
								toExcludeFromSpecialPackets.Add(128);
							}
							moveReleased.Reset();
							if (!moveReleased.WaitOne(1000, false))
							{
								Assert.Fail("Move not released?!");
							}
							Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Move released...");
							specialPacketReceived.Reset();
							if (specialPacketReceived.WaitOne(5000, false))
							{
								Assert.Fail("Something was received...");
							}
							else
							{
								Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Test completed (2)");
							}
						}
						else
						{
							Assert.Inconclusive("Please create the following workstation before running the 'TableAPRResultsConventionnal' test : (1 ; stitching ; cassette). Set the table in digital configuration.");
						}
					}
					finally
					{
						PlatinumViewTestsInterface.simulateMoveRelease();
						myAutomaticAnswersMap = new Dictionary<LinkedList<int>, Refresh>();
					}
				}
				else if (testName.Equals("WorkstationLoadingSequenceTrackingToDirect"))
				{
					InitialConditions conditions = new InitialConditions
					{
						moverConnected = true,
						generatorConnected = true
					};
					initializeTest(conditions);
					setTableConfiguration(1);
					//Tracking to direct
					//Presses Move first
					try
					{
						Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Loading context (3)");
						// Move is held before the first context loads and released once it is
						// loaded, so the test context starts from a position where move has
						// already been used.
						PlatinumViewTestsInterface.simulateMovePressed();
						if (autoLoadContextSynchronously(
                            1, 2, 0))
						{
							PlatinumViewTestsInterface.simulateMoveRelease();
							Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Init context loaded, loading test context...");
							if (PlatinumViewTestsInterface.Instance.loadContextAsynchronously(
                                2, 1, 0))
							{
								Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Test context loading, setting lazy bahavior...");
								newPopupDisplayQueryReceived.Reset();
								if (!newPopupDisplayQueryReceived.WaitOne(5000, false))
								{
									Assert.Fail("No move query received?!");
								}
								else
								{
									// Lazy mode is set just before OK, so the alignment-release
									// command can be answered by hand with a nack.
									MoverMock.Instance.setLazy(true);
									alignmentReleased.Reset();
									PlatinumViewTestsInterface.OKPopup();
								}
								if (!alignmentReleased.WaitOne(3000))
								{
									Assert.Fail("Alignment release not sent!");
								}
								else
								{
									Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Alignment release query received, returning an error...");
									MoverMock.Instance.sendAck(255);
								}
								MoverMock.Instance.setLazy(false);
								specialPacketReceived.Reset();
								if (specialPacketReceived.WaitOne(5000, false))
								{
									Assert.Fail("Something was received...");
								}
								else
								{
									// After the nack the first context (1,2,0) must still be
									// selected.
									checkContextSelection(1, 2, 0);
									Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Test completed (3)");
								}
							}
							else
							{
								Assert.Inconclusive("Please create the following workstation before running the 'WorkstationLoadingSequenceTrackingToDirect' test : (2 ; direct ; wifi). Set the table in digital configuration.");
							}
						}
						else
						{
							Assert.Inconclusive("Please create the following workstation before running the 'WorkstationLoadingSequenceTrackingToDirect' test : (1 ; tracking ; cassette). Set the table in digital configuration.");
						}
					}
					finally
					{
						myAutomaticAnswersMap = new Dictionary<LinkedList<int>, Refresh>();
						MoverMock.Instance.setLazy(false);
					}
					//No move press, NO pressed
					try
					{
						Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Loading context (6)");
						if (autoLoadContextSynchronously(
                            1, 2, 0))
						{
							Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Init context loaded, loading test context...");
							if (PlatinumViewTestsInterface.Instance.loadContextAsynchronously(
                                2, 1, 0))
							{
								Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Test context loading, setting lazy bahavior...");
								newPopupDisplayQueryReceived.Reset();
								if (!newPopupDisplayQueryReceived.WaitOne(3000, false))
								{
									Assert.Fail("No move query received?!");
								}
								else
								{
									// Both events are reset before NO, so the special-packet
									// window covers only what follows the refusal.
									alignmentReleased.Reset();
									specialPacketReceived.Reset();
									PlatinumViewTestsInterface.NOPopup();
								}
								if (specialPacketReceived.WaitOne(5000, false))
								{
									Assert.Fail("Something was received...");
								}
								else
								{
									// Answering NO keeps the first context.
									checkContextSelection(1, 2, 0);
									Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Test completed (6)");
								}
							}
							else
							{
								Assert.Inconclusive("Please create the following workstation before running the 'WorkstationLoadingSequenceTrackingToDirect' test : (2 ; direct ; wifi). Set the table in digital configuration.");
							}
						}
						else
						{
							Assert.Inconclusive("Please create the following workstation before running the 'WorkstationLoadingSequenceTrackingToDirect' test : (1 ; tracking ; cassette). Set the table in digital configuration.");
						}
					}
					finally
					{
						myAutomaticAnswersMap = new Dictionary<LinkedList<int>, Refresh>();
						MoverMock.Instance.setLazy(false);
					}
					// Move not pressed, OK pressed
					try
					{
						Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Loading context (7)");
						if (autoLoadContextSynchronously(
                            1, 2, 0))
						{
							Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Init context loaded, loading test context...");
							newPopupDisplayQueryReceived.Reset();
							if (PlatinumViewTestsInterface.Instance.loadContextAsynchronously(
                                2, 1, 0))
							{
								Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Test context loading, setting lazy bahavior...");
								if (!newPopupDisplayQueryReceived.WaitOne(3000, false))
								{
									Assert.Fail("No move query received?!");
								}
								else
								{
									alignmentReleased.Reset();
									PlatinumViewTestsInterface.OKPopup();
								}
								if (!alignmentReleased.WaitOne(3000))
								{
									Assert.Fail("No direct mode query?!");
								}
								else
								{
									Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Alignment released");
									statusReceived.Reset();
								}
								if (!statusReceived.WaitOne(3000))
								{
									Assert.Fail("No status received");
								}
								else
								{
									// Leaving alignment for a direct workstation is expected to
									// report Stop status.
									checkStatusReceived(MoverStatus.Status.Stop);
									Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Radio status received");
									//Check context workstation
									forbiddenMovementsPacketReceived.Reset();
									generatorWSReceived.Reset();
								}
								if (!generatorWSReceived.WaitOne(3000))
								{
									Assert.Fail("Generator workstation not received?!");
								}
								else
								{
									Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Generator WS received");
								}
								if (!forbiddenMovementsPacketReceived.WaitOne(3000))
								{
									Assert.Fail("Forbidden movements not received!");
								}
								else
								{
									Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Movements inhibition resetted...");
									specialPacketReceived.Reset();
								}
								if (specialPacketReceived.WaitOne(5000, false))
								{
									Assert.Fail("Something was received...");
								}
								else
								{
									// Answering OK switches the selection to (2,1,0).
									checkContextSelection(2, 1, 0);
									Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Test completed (7)");
								}
							}
							else
							{
								Assert.Inconclusive("Please create the following workstation before running the 'WorkstationLoadingSequenceTrackingToDirect' test : (2 ; direct ; wifi). Set the table in digital configuration.");
							}
						}
						else
						{
							Assert.Inconclusive("Please create the following workstation before running the 'WorkstationLoadingSequenceTrackingToDirect' test : (1 ; tracking ; cassette). Set the table in digital configuration.");
						}
					}
					finally
					{
						myAutomaticAnswersMap = new Dictionary<LinkedList<int>, Refresh>();
						MoverMock.Instance.setLazy(false);
					}
					// Move pressed then direct workstation, no imager sent
					try
					{
						Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Loading context (8)");
						PlatinumViewTestsInterface.simulateMovePressed();
						forbiddenMovementsPacketReceived.Reset();
						if (PlatinumViewTestsInterface.Instance.loadContextSynchronously(
                            1, 2, 0))
						{
							Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Init context loaded, loading test context...");
							PlatinumViewTestsInterface.simulateMoveRelease();
							if (!forbiddenMovementsPacketReceived.WaitOne(5000, false))
							{
								Assert.Fail("Missing forbidden movements...");
							}
							imagerReceived.Reset();
							newPopupDisplayQueryReceived.Reset();
							if (PlatinumViewTestsInterface.Instance.loadContextAsynchronously(
                                2, 1, 2))
							{
								Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Test context loading, setting lazy bahavior...");
								if (!newPopupDisplayQueryReceived.WaitOne(3000, false))
								{
									Assert.Fail("No move query received?!");
								}
								else
								{
									alignmentReleased.Reset();
									PlatinumViewTestsInterface.OKPopup();
								}
								if (!alignmentReleased.WaitOne(3000))
								{
									Assert.Fail("No direct mode query?!");
								}
								else
								{
									Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Alignment released");
									statusReceived.Reset();
								}
								if (!statusReceived.WaitOne(3000))
								{
									Assert.Fail("No status received");
								}
								else
								{
									checkStatusReceived(MoverStatus.Status.Stop);
									Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Radio status received");
									//Check context workstation
									forbiddenMovementsPacketReceived.Reset();
									generatorWSReceived.Reset();
								}
								if (!generatorWSReceived.WaitOne(3000))
								{
									Assert.Fail("Generator workstation not received?!");
								}
								else
								{
									Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Generator WS received");
								}
								if (!forbiddenMovementsPacketReceived.WaitOne(3000))
								{
									Assert.Fail("Forbidden movements not received!");
								}
								else
								{
									Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Movements inhibition resetted...");
									specialPacketReceived.Reset();
								}
								// WaitOne(0) only checks the current state, so this fails if an
								// imager packet arrived at any time since the reset before the
								// context load.
								if (imagerReceived.WaitOne(0))
								{
									Assert.Fail("Imager received!");
								}
								if (specialPacketReceived.WaitOne(5000, false))
								{
									Assert.Fail("Something was received...");
								}
								else
								{
									checkContextSelection(2, 1, 2);
									Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Test completed (8)");
								}
							}
							else
							{
								Assert.Inconclusive("Please create the following workstation before running the 'WorkstationLoadingSequenceTrackingToDirect' test : (2 ; direct ; wifi). Set the table in digital configuration.");
							}
						}
						else
						{
							Assert.Inconclusive("Please create the following workstation before running the 'WorkstationLoadingSequenceTrackingToDirect' test : (1 ; tracking ; cassette). Set the table in digital configuration.");
						}
					}
					finally
					{
						myAutomaticAnswersMap = new Dictionary<LinkedList<int>, Refresh>();
						MoverMock.Instance.setLazy(false);
					}
					// Configuration 2 from here on. In this configuration the imager is expected,
					// where it was absent under configuration 1.
					setTableConfiguration(2);
					// Normal, through OK
					try
					{
						Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Loading context (10)");
						PlatinumViewTestsInterface.simulateMovePressed();
						setSFDInfoPacketReceived.Reset();
						if (PlatinumViewTestsInterface.Instance.loadContextSynchronously(
                            1, 2, 0))
						{
							Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Init context loaded, loading test context...");
							PlatinumViewTestsInterface.simulateMoveRelease();
							if (!setSFDInfoPacketReceived.WaitOne(5000, false))
							{
								Assert.Fail("Missing set SFD infos...");
							}
							newPopupDisplayQueryReceived.Reset();
							if (PlatinumViewTestsInterface.Instance.loadContextAsynchronously(
                                2, 1, 2))
							{
								Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Test context loading, setting lazy bahavior...");
								if (!newPopupDisplayQueryReceived.WaitOne(3000, false))
								{
									Assert.Fail("No move query received?!");
								}
								else
								{
									alignmentReleased.Reset();
									PlatinumViewTestsInterface.OKPopup();
								}
								if (!alignmentReleased.WaitOne(3000))
								{
									Assert.Fail("No direct mode query?!");
								}
								else
								{
									Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Alignment released");
									statusReceived.Reset();
									imagerReceived.Reset();
								}
								if (!statusReceived.WaitOne(3000))
								{
									Assert.Fail("No status received");
								}
								else
								{
									checkStatusReceived(MoverStatus.Status.Stop);
									Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Radio status received");
								}
								if (!imagerReceived.WaitOne(3000))
								{
									Assert.Fail("Imager not received!");
								}
								else
								{
									// The imager must be 2, matching the third context value.
									checkImagerReceived(2);
									Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Right imager received");
									//Check context workstation
									forbiddenMovementsPacketReceived.Reset();
									generatorWSReceived.Reset();
								}
								if (!forbiddenMovementsPacketReceived.WaitOne(3000))
								{
									Assert.Fail("Forbidden movements not received!");
								}
								else
								{
									Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Movements inhibition resetted...");
								}
								if (!generatorWSReceived.WaitOne(3000))
								{
									Assert.Fail("Generator workstation not received?!");
								}
								else
								{
									Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Generator WS received");
									//The following packets should not be sent anymore
									specialPacketReceived.Reset();
								}
								if (specialPacketReceived.WaitOne(5000, false))
								{
									Assert.Fail("Something was received...");
								}
								else
								{
									checkContextSelection(2, 1, 2);
									Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Test completed (8)");
								}
							}
							else
							{
								Assert.Inconclusive("Please create the following workstation before running the 'WorkstationLoadingSequenceTrackingToDirect' test : (2 ; direct ; wifi). Set the table in digital configuration.");
							}
						}
						else
						{
							Assert.Inconclusive("Please create the following workstation before running the 'WorkstationLoadingSequenceTrackingToDirect' test : (1 ; tracking ; cassette). Set the table in digital configuration.");
						}
					}
					finally
					{
						myAutomaticAnswersMap = new Dictionary<LinkedList<int>, Refresh>();
						MoverMock.Instance.setLazy(false);
					}
				}
				else if (testName.Equals("WorkstationLoadingSequenceDirectToTracking"))
				{
					InitialConditions conditions = new InitialConditions
					{
						moverConnected = true,
						generatorConnected = true
					};
					initializeTest(conditions);
					// Configuration 1. Each step starts from context (1,1,0), confirming a popup
					// if one appears, then loads the tracking or stitching context.
					setTableConfiguration(1);
					//Direct to tracking
					// A normal change
					try
					{
						Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Loading context (3)");
						newPopupDisplayQueryReceived.Reset();
						if (autoLoadContextSynchronously(
                            1, 1, 0))
						{
							Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Init context loaded, loading test context...");
							if (newPopupDisplayQueryReceived.WaitOne(3000, false))
							{
								PlatinumViewTestsInterface.OKPopup();
							}
							newPopupDisplayQueryReceived.Reset();
							if (PlatinumViewTestsInterface.Instance.loadContextAsynchronously(
                                2, 2, 2))
							{
								Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Test context loading...");
								if (!newPopupDisplayQueryReceived.WaitOne(3000, false))
								{
									Assert.Fail("No move query received?!");
								}
								else
								{
									Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Move popup displayed, setting lazy, pressing move...");
									alignmentQueryEnabled.Reset();
									// Lazy mode, with a substitute answer for the parameter query,
									// replaces the normal replies for this step.
									MoverMock.Instance.setLazy(true);
									MoverMock.Instance.resetSubstituteAnswers();
									// Responds automatically to alignment query to simulate that the button
									// was pressed long enough (otherwise no stop query will be sent
									MoverMock.Instance.addSubstituteAnswer((packet) =>
									{
										// Acknowledges any parameter query at once. Without it no
										// stop query is sent, because the button would not count
										// as held long enough.
										return packet.ElementAt(0) == (byte)ProtocolImplementation.Query21Data.Index.Parameter;
									}, () =>
									{
										MoverMock.Instance.sendAck();
									});
									PlatinumViewTestsInterface.simulateMovePressed();
									if (!alignmentQueryEnabled.WaitOne(1000, false))
									{
										Assert.Fail("No alignment query received?!!");
									}
									else
									{
										MoverMock.Instance.sendAck();
									}
									//Sends an error
									Thread.Sleep(1000);
									alignmentQueryDisabled.Reset();
                                    byte[] msgBase = getErrorBase();
                                    msgBase[12] = (byte)PacketErrors.Index.GENERATOR_ERRORS;
                                    MoverMock.Instance.SendToPlatinumView(msgBase);
									lock (ExcludeLock)
									{
										toExcludeFromSpecialPackets = new HashSet<int>();
										toExcludeFromSpecialPackets.Add(128);
									}
                                }
                                if (!alignmentQueryDisabled.WaitOne(1000, false))
                                {
                                    Assert.Fail("No alignment stop received?!");
                                }
                                else
                                {
                                    MoverMock.Instance.sendAck();
									Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Alignment release received, turning off lazy behavior...");
									//Checks if excluded packets
									specialPacketReceived.Reset();
									MoverMock.Instance.setLazy(false);
									PlatinumViewTestsInterface.OKPopup();
									Thread.Sleep(1000);
									PlatinumViewTestsInterface.simulateMoveRelease();
								}
								// WaitOne(0) checks only whether something already arrived since
								// the reset; it does not wait.
								if (specialPacketReceived.WaitOne(0, false))
								{
									Assert.Fail("Something was received...");
								}
								else
								{
									// After the error the first context must remain selected.
									checkContextSelection(1, 1, 0);
									Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Test completed (3)");
								}
							}
							else
							{
								Assert.Inconclusive("Please create the following workstation before running the 'WorkstationLoadingSequenceTrackingToDirect' test : (2 ; stitching ; wifi). Set the table in digital configuration.");
							}
						}
						else
						{
							Assert.Inconclusive("Please create the following workstation before running the 'WorkstationLoadingSequenceTrackingToDirect' test : (1 ; direct ; cassette). Set the table in digital configuration.");
						}
					}
					finally
					{
						myAutomaticAnswersMap = new Dictionary<LinkedList<int>, Refresh>();
						PlatinumViewTestsInterface.simulateMoveRelease();
						MoverMock.Instance.setLazy(false);
						MoverMock.Instance.resetSubstituteAnswers();
					}
					// A normal change, but with the cancellation button
					try
					{
						Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Loading context (4)");
						newPopupDisplayQueryReceived.Reset();
						if (autoLoadContextSynchronously(
                            1, 1, 0))
						{
							if (newPopupDisplayQueryReceived.WaitOne(3000, false))
							{
								PlatinumViewTestsInterface.OKPopup();
							}
							Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Init context loaded, loading test context...");
							newPopupDisplayQueryReceived.Reset();
							if (PlatinumViewTestsInterface.Instance.loadContextAsynchronously(
                                2, 2, 2))
							{
								Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Test context loading...");
								if (!newPopupDisplayQueryReceived.WaitOne(3000, false))
								{
									Assert.Fail("No move query received?!");
								}
								else
								{
									Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Move popup displayed, cancelling move query...");
									alignmentQueryDisabled.Reset();
									PlatinumViewTestsInterface.cancelMoveQuery();
								}
								if (!alignmentQueryDisabled.WaitOne(1000, false))
								{
									Assert.Fail("No alignment stop received?!");
								}
								else
								{
									MoverMock.Instance.sendAck();
									Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Alignment release received...");
									specialPacketReceived.Reset();
								}
								if (specialPacketReceived.WaitOne(0, false))
								{
									Assert.Fail("Something was received...");
								}
								else
								{
									checkContextSelection(1, 1, 0);
									Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Test completed (4)");
								}
							}
							else
							{
								Assert.Inconclusive("Please create the following workstation before running the 'WorkstationLoadingSequenceTrackingToDirect' test : (2 ; stitching ; wifi). Set the table in digital configuration.");
							}
						}
						else
						{
							Assert.Inconclusive("Please create the following workstation before running the 'WorkstationLoadingSequenceTrackingToDirect' test : (1 ; direct ; cassette). Set the table in digital configuration.");
						}
					}
					finally
					{
						myAutomaticAnswersMap = new Dictionary<LinkedList<int>, Refresh>();
						// Removes protection for the next test
						toExcludeFromSpecialPackets = new HashSet<int>();
					}
					//Aligned for a while
					try
					{
						Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Loading context (5)");
						newPopupDisplayQueryReceived.Reset();
						if (autoLoadContextSynchronously(
                            1, 1, 0))
						{
							if (newPopupDisplayQueryReceived.WaitOne(3000, false))
							{
								PlatinumViewTestsInterface.OKPopup();
							}
							Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Init context loaded, loading test context...");
							Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Pressing move before loading the context...");
							// Move is held from before the context load, so the alignment query
							// should start as soon as the popup is shown.
							PlatinumViewTestsInterface.simulateMovePressed();
							alignmentQueryEnabled.Reset();
							newPopupDisplayQueryReceived.Reset();
							if (PlatinumViewTestsInterface.Instance.loadContextAsynchronously(
                                2, 2, 2))
							{
								Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Test context loading...");
								if (!newPopupDisplayQueryReceived.WaitOne(3000, false))
								{
									Assert.Fail("No move query received?!");
								}
								else
								{
									Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Move popup displayed, setting lazy...");
									MoverMock.Instance.setLazy(true);
									if (!alignmentQueryEnabled.WaitOne(1000, false))
									{
										Assert.Fail("No alignment query received (1)?!!");
									}
									else
									{
										Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Alignment query received...");
										MoverMock.Instance.sendAck();
										alignmentQueryEnabled.Reset();
									}
									//Waits for a bit ;-)
									Thread.Sleep(1000);
									Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Releasing move now...");
									alignmentQueryDisabled.Reset();
									PlatinumViewTestsInterface.simulateMoveRelease();
									if (!alignmentQueryDisabled.WaitOne(1000, false))
									{
										Assert.Fail("No alignment stop received (1)?!!");
									}
									else
									{
										Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Alignment stop received...");
										MoverMock.Instance.sendAck();
									}
									// Very little time to change status
									Thread.Sleep(1000);
									Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Pressing move again...");
									PlatinumViewTestsInterface.simulateMovePressed();
									if (!alignmentQueryEnabled.WaitOne(1000, false))
									{
										Assert.Fail("No alignment query received (2)?!!");
									}
									else
									{
										Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Alignment query received...");
										MoverMock.Instance.sendAck();
									}
								}
								// Simulate stitching status while waiting for the context change
								Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Switching to aligned status...");
								Thread.Sleep(1000);
								alignmentQueryDisabled.Reset();
								// Setting tracking on the table ends the alignment from the table
								// side, which must produce an alignment stop.
								MoverMock.Instance.myTablePositions.inTracking = true;
								if (!alignmentQueryDisabled.WaitOne(1000, false))
								{
									Assert.Fail("No alignment stop received (2)?!");
								}
								else
                                {
                                    statusReceived.Reset();
									MoverMock.Instance.sendAck();
									Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Alignment release received...");
                                }
                                if (!statusReceived.WaitOne(1000, false))
                                {
                                    Assert.Fail("No stitching status received?!");
                                }
                                else
                                {
                                    Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Status stitching received, sending nack, turningoff lazy behavior...");
                                    // The stitching status is answered with a nack, after which no
                                    // context should remain selected.
                                    MoverMock.Instance.sendAck(255);
                                    MoverMock.Instance.setLazy(false);
									specialPacketReceived.Reset();
								}
								Thread.Sleep(1000);
								PlatinumViewTestsInterface.simulateMoveRelease();
								if (specialPacketReceived.WaitOne(2000, false))
								{
									Assert.Fail("Something was received...");
								}
								else
								{
									checkNoContextSelected();
									Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Test completed (5)");
								}
							}
							else
							{
								Assert.Inconclusive("Please create the following workstation before running the 'WorkstationLoadingSequenceTrackingToDirect' test : (2 ; stitching ; wifi). Set the table in digital configuration.");
							}
						}
						else
						{
							Assert.Inconclusive("Please create the following workstation before running the 'WorkstationLoadingSequenceTrackingToDirect' test : (1 ; direct ; cassette). Set the table in digital configuration.");
						}
					}
					finally
					{
						myAutomaticAnswersMap = new Dictionary<LinkedList<int>, Refresh>();
						toExcludeFromSpecialPackets = new HashSet<int>();
						PlatinumViewTestsInterface.simulateMoveRelease();
						MoverMock.Instance.setLazy(false);
					}
					// Stitching wired imager query right away (it is skipped, rather)
					try
					{
						Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Loading context (6)");
						newPopupDisplayQueryReceived.Reset();
						if (autoLoadContextSynchronously(
                            1, 1, 0))
						{
							if (newPopupDisplayQueryReceived.WaitOne(3000, false))
							{
								PlatinumViewTestsInterface.OKPopup();
							}
							Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Init context loaded, loading test context...");
							//Context is loaded, but the status tracking is preset
							newPopupDisplayQueryReceived.Reset();
							imagerReceived.Reset();
							if (PlatinumViewTestsInterface.Instance.loadContextAsynchronously(
                                2, 2, 2))
							{
								Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Test context loading...");
								if (!newPopupDisplayQueryReceived.WaitOne(3000, false))
								{
									Assert.Fail("No move query received?!");
								}
								else
								{
									Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Move popup displayed...");
									alignmentQueryEnabled.Reset();
									Thread.Sleep(1000);
									Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Pressing move button...");
									PlatinumViewTestsInterface.simulateMovePressed();
									if (!alignmentQueryEnabled.WaitOne(1000, false))
									{
										Assert.Fail("No alignment query received?!!");
									}
									else
									{
										Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Alignment query received...");
										alignmentQueryDisabled.Reset();
									}
								}
								if (!alignmentQueryDisabled.WaitOne(3000, false))
								{
									Assert.Fail("No alignment stop received?!");
								}
								else
								{
                                    statusReceived.Reset();
									Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Alignment release received...");
                                }
                                if (!statusReceived.WaitOne(1000, false))
                                {
                                    Assert.Fail("No stitching status received?!");
                                }
                                else
                                {
									// A stitching workstation must lead to Aligned status.
									checkStatusReceived(MoverStatus.Status.Aligned);
                                    Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Status stitching received.");
								}
								generatorWSReceived.Reset();
								if (!generatorWSReceived.WaitOne(3000))
								{
									Assert.Fail("Generator workstation not received?!");
								}
								else
								{
									Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Generator WS received");
									//Releasing the move is not registered ;-)
									toExcludeFromSpecialPackets = new HashSet<int>();
									// Packets 21 and 54 are tolerated because releasing move after
									// the change is not registered as an event.
									toExcludeFromSpecialPackets.Add(21);
									toExcludeFromSpecialPackets.Add(54);
                                    specialPacketReceived.Reset();
									PlatinumViewTestsInterface.simulateMoveRelease();
								}
								if (imagerReceived.WaitOne(0, false))
								{
									Assert.Fail("Imager was received!");
								}
								if (specialPacketReceived.WaitOne(5000, false))
								{
									Assert.Fail("Something was received...");
								}
								else
								{
									checkContextSelection(2, 2, 2);
									Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Test completed (6)");
								}
							}
							else
							{
								Assert.Inconclusive("Please create the following workstation before running the 'WorkstationLoadingSequenceTrackingToDirect' test : (2 ; stitching ; wifi). Set the table in digital configuration.");
							}
						}
						else
						{
							Assert.Inconclusive("Please create the following workstation before running the 'WorkstationLoadingSequenceTrackingToDirect' test : (1 ; direct ; cassette). Set the table in digital configuration.");
						}
					}
					finally
					{
						myAutomaticAnswersMap = new Dictionary<LinkedList<int>, Refresh>();
						toExcludeFromSpecialPackets = new HashSet<int>();
						PlatinumViewTestsInterface.simulateMoveRelease();
					}
					//Tomo workstation
					try
					{
						Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Loading context (7)");
						newPopupDisplayQueryReceived.Reset();
						if (autoLoadContextSynchronously(
                            1, 1, 0))
						{
							if (newPopupDisplayQueryReceived.WaitOne(3000, false))
							{
								PlatinumViewTestsInterface.OKPopup();
							}
							Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Init context loaded, loading test context...");
							newPopupDisplayQueryReceived.Reset();
							if (PlatinumViewTestsInterface.Instance.loadContextAsynchronously(
                                1, 3, 0))
							{
								Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Test context loading...");
								if (!newPopupDisplayQueryReceived.WaitOne(3000, false))
								{
									Assert.Fail("No move query received?!");
								}
								else
								{
									Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Move popup displayed...");
									alignmentQueryEnabled.Reset();
									Thread.Sleep(1000);
									Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Pressing move button...");
									PlatinumViewTestsInterface.simulateMovePressed();
									if (!alignmentQueryEnabled.WaitOne(1000, false))
									{
										Assert.Fail("No alignment query received?!!");
									}
									else
									{
										Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Alignment query received...");
										alignmentQueryDisabled.Reset();
									}
								}
								if (!alignmentQueryDisabled.WaitOne(3000, false))
								{
									Assert.Fail("No alignment stop received?!");
								}
								else
								{
									statusReceived.Reset();
									Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Alignment release received...");
								}
								if (!statusReceived.WaitOne(1000, false))
								{
									Assert.Fail("No tomography status received?!");
								}
								else
								{
									checkStatusReceived(MoverStatus.Status.SynchroTomo);
									Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Status tomo received.");
									generatorWSReceived.Reset();
								}
								specialPacketReceived.Reset();
								// These writes happen without ExcludeLock, after the
								// special-packet event has already been reset.
								toExcludeFromSpecialPackets = new HashSet<int>();
								toExcludeFromSpecialPackets.Add(8);
								toExcludeFromSpecialPackets.Add(128);
								toExcludeFromSpecialPackets.Add(4);
								toExcludeFromSpecialPackets.Add(54);
                                // Here the generator workstation must not be sent; receiving it
                                // within 3 s fails the step. The else log line prints even though
                                // nothing was received.
                                if (generatorWSReceived.WaitOne(3000))
								{
									Assert.Fail("Gnerator workstation received?!");
								}
								else
								{
									Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Generator WS received");
									PlatinumViewTestsInterface.simulateMoveRelease();
								}
								if (specialPacketReceived.WaitOne(2000, false))
								{
									Assert.Fail("Something was received...");
								}
								else
								{
									// The tomography context (1,3,0) must end up selected.
									checkContextSelection(1, 3, 0);
									Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Test completed (7)");
								}
							}
							else
							{
								Assert.Inconclusive("Please create the following workstation before running the 'WorkstationLoadingSequenceTrackingToDirect' test : (1 ; tomography ; cassette). Set the table in digital configuration.");
							}
						}
						else
						{
							Assert.Inconclusive("Please create the following workstation before running the 'WorkstationLoadingSequenceTrackingToDirect' test : (1 ; direct ; cassette). Set the table in digital configuration.");
						}
					}
					finally
					{
						myAutomaticAnswersMap = new Dictionary<LinkedList<int>, Refresh>();
						toExcludeFromSpecialPackets = new HashSet<int>();
						PlatinumViewTestsInterface.simulateMoveRelease();
					}
					/*Stitching following tomo*/
					setTableConfiguration(2);
					try
					{
						Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Loading context (6)");
						newPopupDisplayQueryReceived.Reset();
						if (autoLoadContextSynchronously(
                            1, 1, 0))
						{
							if (newPopupDisplayQueryReceived.WaitOne(3000, false))
							{
								PlatinumViewTestsInterface.OKPopup();
							}
							Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Init context loaded, loading test context...");
							newPopupDisplayQueryReceived.Reset();
							if (PlatinumViewTestsInterface.Instance.loadContextAsynchronously(
                                2, 2, 2))
							{
								Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Test context loading...");
								if (!newPopupDisplayQueryReceived.WaitOne(3000, false))
								{
									Assert.Fail("No move query received?!");
								}
								else
								{
									Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Move popup displayed...");
									alignmentQueryEnabled.Reset();
									Thread.Sleep(1000);
									Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Pressing move button...");
									PlatinumViewTestsInterface.simulateMovePressed();
									if (!alignmentQueryEnabled.WaitOne(1000, false))
									{
										Assert.Fail("No alignment query received?!!");
									}
									else
									{
										Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Alignment query received...");
										alignmentQueryDisabled.Reset();
									}
								}
								if (!alignmentQueryDisabled.WaitOne(3000, false))
								{
									Assert.Fail("No alignment stop received?!");
								}
								else
								{
									statusReceived.Reset();
									imagerReceived.Reset();
									Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Alignment release received...");
								}
								if (!statusReceived.WaitOne(1000, false))
								{
									Assert.Fail("No stitching status received?!");
								}
								else
								{
									checkStatusReceived(MoverStatus.Status.Aligned);
									Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Status stitching received.");
								}
								if (!imagerReceived.WaitOne(1000, false))
								{
									Assert.Fail("No imager received?!");
								}
								else
								{
									checkImagerReceived(2);
									Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Wifi imager received.");
									// The generator's internal status is blocked until the step
									// ends, and is unblocked again in finally if the step throws.
									GeneratorSimulator.Instance.internalStatusBlocked(true);
								}
								generatorWSReceived.Reset();
								if (!generatorWSReceived.WaitOne(3000))
								{
									Assert.Fail("Generator workstation not received?!");
								}
								else
								{
									Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Generator WS received");
									//Releasing the move is not registered ;-)
									toExcludeFromSpecialPackets = new HashSet<int>();
									toExcludeFromSpecialPackets.Add(21);
									toExcludeFromSpecialPackets.Add(54);
                                    specialPacketReceived.Reset();
                                    PlatinumViewTestsInterface.simulateMoveRelease();
								}
								if (specialPacketReceived.WaitOne(5000, false))
								{
									Assert.Fail("Something was received...");
								}
								else
								{
									GeneratorSimulator.Instance.internalStatusBlocked(false);
									// With the generator status blocked, no context is expected to
									// end up selected.
									checkNoContextSelected();
									Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Test completed (6)");
								}
							}
							else
							{
								Assert.Inconclusive("Please create the following workstation before running the 'WorkstationLoadingSequenceTrackingToDirect' test : (2 ; stitching ; wifi). Set the table in digital configuration.");
							}
						}
						else
						{
							Assert.Inconclusive("Please create the following workstation before running the 'WorkstationLoadingSequenceTrackingToDirect' test : (1 ; direct ; cassette). Set the table in digital configuration.");
						}
					}
					finally
					{
						myAutomaticAnswersMap = new Dictionary<LinkedList<int>, Refresh>();
						toExcludeFromSpecialPackets = new HashSet<int>();
						PlatinumViewTestsInterface.simulateMoveRelease();
						GeneratorSimulator.Instance.internalStatusBlocked(false);
					}
				}
				else if (testName.Equals("WorkstationLoadingSequenceSameAlignment"))
				{
					InitialConditions conditions = new InitialConditions {
						moverConnected = true,
						generatorConnected = true
					};
					initializeTest(conditions);
					setTableConfiguration(1);
					// Step 1
					try
					{
						Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Loading context (3)");
						PlatinumViewTestsInterface.simulateMovePressed();
						if (autoLoadContextSynchronously(
                            1, 2, 0))
						{
							PlatinumViewTestsInterface.simulateMoveRelease();
							Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Init context loaded, loading test context...");
							statusReceived.Reset();
							// Context (2,0,2) keeps the same alignment. The status is answered
							// with a nack in step 1 and accepted in step 2.
							if (PlatinumViewTestsInterface.Instance.loadContextAsynchronously(
                                2, 0, 2))
							{
								Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Test context loading...");
								MoverMock.Instance.setLazy(true);
								if (!statusReceived.WaitOne(3000, false))
								{
									Assert.Fail("No status received?!");
								}
								else
								{
									Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | status received, sending nack...");
									MoverMock.Instance.sendAck(255);
									MoverMock.Instance.setLazy(false);
									specialPacketReceived.Reset();
								}
								if (specialPacketReceived.WaitOne(5000, false))
								{
									Assert.Fail("Something was received...");
								}
								else
								{
									// After the nack no context should remain selected.
									checkNoContextSelected();
									Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Test completed (3)");
								}
							}
							else
							{
								Assert.Inconclusive("Please create the following workstation before running the 'WorkstationLoadingSequenceTrackingToDirect' test : (2 ; tracking ; wifi). Set the table in digital configuration.");
							}
						}
						else
						{
							Assert.Inconclusive("Please create the following workstation before running the 'WorkstationLoadingSequenceTrackingToDirect' test : (1 ; stitching ; cassette). Set the table in digital configuration.");
						}
					}
					finally
					{
						myAutomaticAnswersMap = new Dictionary<LinkedList<int>, Refresh>();
						toExcludeFromSpecialPackets = new HashSet<int>();
						PlatinumViewTestsInterface.simulateMoveRelease();
						MoverMock.Instance.setLazy(false);
					}
					// Step 2
					try
					{
						Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Loading context (4)");
						if (autoLoadContextSynchronously(
                            1, 2, 0))
						{
							Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Init context loaded, loading test context...");
							statusReceived.Reset();
							if (PlatinumViewTestsInterface.Instance.loadContextAsynchronously(
                                2, 0, 2))
							{
								Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Test context loading...");
								if (!statusReceived.WaitOne(3000, false))
								{
									Assert.Fail("No status received?!");
								}
								else
								{
									checkStatusReceived(MoverStatus.Status.Stop);
									Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | right status received...");
									//Check context workstation
									forbiddenMovementsPacketReceived.Reset();
									generatorWSReceived.Reset();
								}
								if (!generatorWSReceived.WaitOne(3000))
								{
									Assert.Fail("Generator workstation not received?!");
								}
								else
								{
									Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Generator WS received");
								}
								if (!forbiddenMovementsPacketReceived.WaitOne(5000, false))
								{
									Assert.Fail("Missing forbidden movements...");
								}
								specialPacketReceived.Reset();
								if (specialPacketReceived.WaitOne(5000, false))
								{
									Assert.Fail("Something was received...");
								}
								else
								{
									checkContextSelection(2, 0, 2);
									Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Test completed (4)");
								}
							}
							else
							{
								Assert.Inconclusive("Please create the following workstation before running the 'WorkstationLoadingSequenceTrackingToDirect' test : (2 ; tracking ; wifi). Set the table in digital configuration.");
							}
						}
						else
						{
							Assert.Inconclusive("Please create the following workstation before running the 'WorkstationLoadingSequenceTrackingToDirect' test : (1 ; stitching ; cassette). Set the table in digital configuration.");
						}
					}
					finally
					{
						myAutomaticAnswersMap = new Dictionary<LinkedList<int>, Refresh>();
						toExcludeFromSpecialPackets = new HashSet<int>();
						PlatinumViewTestsInterface.simulateMoveRelease();
					}
					//Move to suspension
					try
					{
						Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Loading context (5)");
						if (autoLoadContextSynchronously(
                            1, 2, 0))
						{
							Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Init context loaded, loading test context...");
							statusReceived.Reset();
							// Context (2,4,0) moves to suspension and must report Suspension
							// status.
							if (PlatinumViewTestsInterface.Instance.loadContextAsynchronously(
                                2, 4, 0))
							{
								Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Test context loading...");
                                if (!statusReceived.WaitOne(3000, false))
								{
									Assert.Fail("No status received?!");
								}
								else
								{
									checkStatusReceived(MoverStatus.Status.Suspension);
									Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | right status received...");
									generatorWSReceived.Reset();
									forbiddenMovementsPacketReceived.Reset();
								}
								if (!generatorWSReceived.WaitOne(3000))
								{
									Assert.Fail("Generator workstation not received?!");
								}
								else
								{
									Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Generator WS received");
								}
								if (!forbiddenMovementsPacketReceived.WaitOne(3000, false))
								{
									Assert.Fail("Missing forbidden movements...");
								}
								specialPacketReceived.Reset();
								if (specialPacketReceived.WaitOne(5000, false))
								{
									Assert.Fail("Something was received...");
								}
								else
								{
									checkContextSelection(2, 4, 0);
									Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Test completed (5)");
								}
							}
							else
							{
								Assert.Inconclusive("Please create the following workstation before running the 'WorkstationLoadingSequenceTrackingToDirect' test : (2 ; suspension ; cassette). Set the table in digital configuration.");
							}
						}
						else
						{
							Assert.Inconclusive("Please create the following workstation before running the 'WorkstationLoadingSequenceTrackingToDirect' test : (1 ; stitching ; cassette). Set the table in digital configuration.");
						}
					}
					finally
					{
						myAutomaticAnswersMap = new Dictionary<LinkedList<int>, Refresh>();
						toExcludeFromSpecialPackets = new HashSet<int>();
						PlatinumViewTestsInterface.simulateMoveRelease();
					}
					//Move ??? : No move... at all, since the status is unknown
					try
					{
						Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Loading context (6)");
						// The first context has an unknown status here, so the second load is
						// expected to send no move at all and only the generator workstation.
						if (autoLoadContextSynchronously(
                            1, 0, 2))
						{
							Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Init context loaded, loading test context...");
							generatorWSReceived.Reset();
							if (PlatinumViewTestsInterface.Instance.loadContextSynchronously(
                                2, 0, 2))
							{
								specialPacketReceived.Reset();
								Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Test context loading...");
								if (!generatorWSReceived.WaitOne(1000))
								{
									Assert.Fail("Generator workstation not received?!");
								}
								else
								{
									Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Generator WS received");
								}
								if (specialPacketReceived.WaitOne(5000, false))
								{
									Assert.Fail("Something was received...");
								}
								else
								{
									checkContextSelection(2, 0, 2);
									Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Test completed (6)");
								}
							}
							else
							{
								Assert.Inconclusive("Please create the following workstation before running the 'WorkstationLoadingSequenceTrackingToDirect' test : (2 ; tracking ; wifi). Set the table in digital configuration.");
							}
						}
						else
						{
							Assert.Inconclusive("Please create the following workstation before running the 'WorkstationLoadingSequenceTrackingToDirect' test : (1 ; tracking ; wifi). Set the table in digital configuration.");
						}
					}
					finally
					{
						myAutomaticAnswersMap = new Dictionary<LinkedList<int>, Refresh>();
						toExcludeFromSpecialPackets = new HashSet<int>();
						PlatinumViewTestsInterface.simulateMoveRelease();
					}
					//Move right away, but no imager received
					setTableConfiguration(2); // Switching to WIFI...
					try
					{
						Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Loading context (8)");
						// Before loading the context that will load a move popup
						newPopupDisplayQueryReceived.Reset();
						if (autoLoadContextSynchronously(
                            1, 1, 0))
						{
							if (newPopupDisplayQueryReceived.WaitOne(3000, false))
							{
								PlatinumViewTestsInterface.OKPopup();
							}
							Console.WriteLine("Init context loaded, sending next...");
							Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Init context loaded, loading test context...");
							imagerReceived.Reset();
							if (PlatinumViewTestsInterface.Instance.loadContextAsynchronously(
                                2, 1, 2))
							{
								Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Test context loading, setting lazy behavior...");
								MoverMock.Instance.setLazy(true);
								// The imager is nacked, so the first context must remain selected.
								if (!imagerReceived.WaitOne(3000, false))
								{
									Assert.Fail("No imager received?!");
								}
								else
								{
									checkImagerReceived(2);
									Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | right imager received, sending nack, removing lazy behavior...");
									MoverMock.Instance.sendAck(255);
									MoverMock.Instance.setLazy(false);
									specialPacketReceived.Reset();
								}
								if (specialPacketReceived.WaitOne(5000, false))
								{
									Assert.Fail("Something was received...");
								}
								else
								{
									checkContextSelection(1, 1, 0); // First context should be loaded
																	// in cassette mode...
									Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Test completed (8)");
								}
							}
							else
							{
								Assert.Inconclusive("Please create the following workstation before running the 'WorkstationLoadingSequenceTrackingToDirect' test : (2 ; direct ; wifi). Set the table in digital configuration.");
							}
						}
						else
						{
							Assert.Inconclusive("Please create the following workstation before running the 'WorkstationLoadingSequenceTrackingToDirect' test : (1 ; stitching ; cassette). Set the table in digital configuration.");
						}
					}
					finally
					{
						myAutomaticAnswersMap = new Dictionary<LinkedList<int>, Refresh>();
						toExcludeFromSpecialPackets = new HashSet<int>();
						PlatinumViewTestsInterface.simulateMoveRelease();
					}
				}
				else if (testName.Equals("WorkstationLoadingSequenceUrology"))
				{
					InitialConditions conditions = new InitialConditions {
						moverConnected = true,
						generatorConnected = true
					};
					initializeTest(conditions);
					// Configuration 2. Each step tilts the table to 10° and waits for a refresh
					// before the urology context is loaded.
					setTableConfiguration(2);
					// No move whatosever => error
					try
					{
						Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Loading context (3)");
						// Simulate (with the imager) a tilting to 10°
						MoverMock.Instance.myTablePositions.tilting.axisPosition = 10 * MoverMock.Instance.myTablePositions.tilting.unit.myMultiplyFactor;
						// Wait for the calibrated refresh to be updated (+500ms)
                        Thread.Sleep(Convert.ToInt32(myApp.settings.TableRefresh +
                            500));
                        // Holding move across the first load, then releasing it, leaves the table
                        // settled before the urology load.
                        PlatinumViewTestsInterface.simulateMovePressed();
                        if (autoLoadContextSynchronously(
                            1, 0, 0))
                        {
                            PlatinumViewTestsInterface.simulateMoveRelease();
							Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Init context loaded, loading test context...");
							positionReachedSent.Reset();
							PlatinumViewTestsInterface.simulateMovePressed();
							if (PlatinumViewTestsInterface.Instance.loadContextAsynchronously(
                                2, 5, 2))
							{
								Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Test context loading...");
								// When position reached does not come within 5 s, this block is
								// skipped and the urology wait below fails for its own reason.
								if (positionReachedSent.WaitOne(5000, false))
								{
									getPositionSent.Reset();
									PlatinumViewTestsInterface.simulateMoveRelease();
									if (!getPositionSent.WaitOne(3000, false))
									{
										Assert.Fail("No getPosition returned?!");
									}
									else
									{
										urologyParametersReceived.Reset();
										MoverMock.Instance.setLazy(true);
									}
								}
								if (!urologyParametersReceived.WaitOne(3000, false))
								{
									Assert.Fail("No urology parameters received?!");
								}
								else
								{
									specialPacketReceived.Reset();
									newPopupDisplayQueryReceived.Reset();
									Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | uro params received, sending nack...");
									// The urology parameters are nacked, which must show an error
									// popup.
									MoverMock.Instance.sendAck(255);
									MoverMock.Instance.setLazy(false);
								}
								if (!newPopupDisplayQueryReceived.WaitOne(3000, false))
								{
									Assert.Fail("No error displayed?!");
								}
								else
								{
									PlatinumViewTestsInterface.OKPopup();
								}
								if (specialPacketReceived.WaitOne(5000, false))
								{
									Assert.Fail("Something was received...");
								}
								else
								{
									checkContextSelection(1, 0, 0);
									Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Test completed (3)");
								}
							}
							else
							{
								Assert.Inconclusive("Please create the following workstation before running the 'WorkstationLoadingSequenceUrology' test : (2 ; urology ; wifi).");
							}
						}
						else
						{
							Assert.Inconclusive("Please create the following workstation before running the 'WorkstationLoadingSequenceUrology' test : (1 ; tracking ; cassette).");
						}
					}
					finally
					{
						myAutomaticAnswersMap = new Dictionary<LinkedList<int>, Refresh>();
						toExcludeFromSpecialPackets = new HashSet<int>();
						PlatinumViewTestsInterface.simulateMoveRelease();
						MoverMock.Instance.setLazy(false);
					}
					// Step 2
					try
					{
						Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Loading context (4)");
						MoverMock.Instance.myTablePositions.tilting.axisPosition = 10 * MoverMock.Instance.myTablePositions.tilting.unit.myMultiplyFactor;
						Thread.Sleep(Convert.ToInt32(myApp.settings.TableRefresh +
                            500));
                        PlatinumViewTestsInterface.simulateMovePressed();
                        if (autoLoadContextSynchronously(
                            1, 0, 0))
                        {
                            PlatinumViewTestsInterface.simulateMoveRelease();
                            Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Init context loaded, loading test context...");
							positionReachedSent.Reset();
							PlatinumViewTestsInterface.simulateMovePressed();
							if (PlatinumViewTestsInterface.Instance.loadContextAsynchronously(
                                2, 5, 2))
							{
								Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Test context loading...");
								if (positionReachedSent.WaitOne(5000, false))
								{
									getPositionSent.Reset();
									PlatinumViewTestsInterface.simulateMoveRelease();
									if (!getPositionSent.WaitOne(3000, false))
									{
										Assert.Fail("No getPosition returned?!");
									}
									else
									{
										urologyParametersReceived.Reset();
										MoverMock.Instance.setLazy(true);
									}
								}
								if (!urologyParametersReceived.WaitOne(3000, false))
								{
									Assert.Fail("No urology parameters received?!");
								}
								else
								{
									// Here the parameters get no answer, so the error comes from
									// the timeout instead of a nack.
									Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | uro params received, processing timeout...");
									//Will answer after the timeout for parameters
									newPopupDisplayQueryReceived.Reset();
									specialPacketReceived.Reset();
								}
								lock (ExcludeLock)
								{
									toExcludeFromSpecialPackets = new HashSet<int>();
									// Packet 14 is tolerated during the timeout wait.
									toExcludeFromSpecialPackets.Add(14);
								}
								if (!newPopupDisplayQueryReceived.WaitOne(5000, false))
								{
									Assert.Fail("No error displayed?!");
								}
								else
								{
									PlatinumViewTestsInterface.OKPopup();
								}
								if (specialPacketReceived.WaitOne(3000, false))
								{
									Assert.Fail("Something was received...");
								}
								else
								{
									checkContextSelection(1, 0, 0);
									Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Test completed (4)");
								}
								// A second popup may still be pending and is confirmed so that it
								// does not affect the next step.
								if (newPopupDisplayQueryReceived.WaitOne(0, false))
								{
									PlatinumViewTestsInterface.OKPopup();
								}
							}
							else
							{
								Assert.Inconclusive("Please create the following workstation before running the 'WorkstationLoadingSequenceUrology' test : (2 ; urology ; wifi).");
							}
						}
						else
						{
							Assert.Inconclusive("Please create the following workstation before running the 'WorkstationLoadingSequenceUrology' test : (1 ; tracking ; cassette).");
						}
					}
					finally
					{
						myAutomaticAnswersMap = new Dictionary<LinkedList<int>, Refresh>();
						toExcludeFromSpecialPackets = new HashSet<int>();
						PlatinumViewTestsInterface.simulateMoveRelease();
						MoverMock.Instance.setLazy(false);
					}
					//Everything fine, it should be loaded...
					try
					{
						Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Loading context (5)");
						MoverMock.Instance.myTablePositions.tilting.axisPosition = 10 * MoverMock.Instance.myTablePositions.tilting.unit.myMultiplyFactor;
						Thread.Sleep(Convert.ToInt32(myApp.settings.TableRefresh +
                            500));
                        PlatinumViewTestsInterface.simulateMovePressed();
                        if (autoLoadContextSynchronously(
                            1, 0, 0))
                        {
                            PlatinumViewTestsInterface.simulateMoveRelease();
							Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Init context loaded, loading test context...");
							positionReachedSent.Reset();
							PlatinumViewTestsInterface.simulateMovePressed();
							if (PlatinumViewTestsInterface.Instance.loadContextAsynchronously(
                                2, 5, 2))
							{
								Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Test context loading...");
								if (positionReachedSent.WaitOne(5000, false))
								{
									getPositionSent.Reset();
									urologyParametersReceived.Reset();
									PlatinumViewTestsInterface.simulateMoveRelease();
								}
								if (!urologyParametersReceived.WaitOne(3000, false))
								{
									Assert.Fail("No urology parameters received?!");
								}
								else
								{
									imagerReceived.Reset();
									statusReceived.Reset();
									newPopupDisplayQueryReceived.Reset();
								}
								if (!statusReceived.WaitOne(3000, false))
								{
									Assert.Fail("No status received?!");
								}
								if (!imagerReceived.WaitOne(3000, false))
								{
									Assert.Fail("No imager received?!");
								}
								else
								{
									generatorWSReceived.Reset();
									forbiddenMovementsPacketReceived.Reset();
								}
								if (!forbiddenMovementsPacketReceived.WaitOne(3000, false))
								{
									Assert.Fail("No forbidden movements received received?!");
								}
								else
								{
									specialPacketReceived.Reset();
								}
								if (!generatorWSReceived.WaitOne(3000))
								{
									Assert.Fail("Generator workstation not received?!");
								}
								else
								{
									Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Generator WS received");
								}
								// On success no error popup may appear within 3 s.
								if (newPopupDisplayQueryReceived.WaitOne(3000, false))
								{
									Assert.Fail("Error displayed?!");
								}
								if (specialPacketReceived.WaitOne(5000, false))
								{
									Assert.Fail("Something was received...");
								}
								else
								{
									checkContextSelection(2, 5, 2);
									Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Test completed (5)");
								}
							}
							else
							{
								Assert.Inconclusive("Please create the following workstation before running the 'WorkstationLoadingSequenceUrology' test : (2 ; urology ; wifi).");
							}
						}
						else
						{
							Assert.Inconclusive("Please create the following workstation before running the 'WorkstationLoadingSequenceUrology' test : (1 ; tracking ; cassette).");
						}
					}
					finally
					{
						myAutomaticAnswersMap = new Dictionary<LinkedList<int>, Refresh>();
						toExcludeFromSpecialPackets = new HashSet<int>();
						PlatinumViewTestsInterface.simulateMoveRelease();
						MoverMock.Instance.setLazy(false);
					}
				}
				else if (testName.Equals("StartupSequence"))
				{
					try
					{
						InitialConditions conditions = new InitialConditions {
							generatorConnected = true
						};
						// The machine type is set before initialisation, because the startup
						// sequence depends on it.
						mover.myTablePositions.machineType =
						(byte)MachineType.Type.NORLENEX;
						initializeTest(conditions);
						// With the grid-support H-code unknown, startup must still ask for the
						// status and end with Stop.
						MoverMock.Instance.knowsGridSupportHCode = false;
						statusReceived.Reset();
						MoverMock.Instance.resetSubstituteAnswers();
						MoverMock.Instance.addSubstituteAnswer((packet) =>
						{
							// if the mover is asked for its status, it will return status (7, which is normally impossible)
							return packet.ElementAt(0) == (byte)Definitions.CommandCodes.Q_GET_MOVER_STATUS;
						}, () =>
						{
							byte[] answer = new byte[4];
							answer[0] = (byte)Definitions.CommandCodes.Q_GET_MOVER_STATUS;
							answer[1] = (byte)Definitions.PacketParameters.Ok;
							answer[2] = (byte)Definitions.PacketStructure.Height;
							answer[3] = (byte)MoverStatus.Status.APR;
							MoverMock.Instance.SendToPlatinumView(answer);
						});
						// Each block resets the mock, substitutes the status answer, runs the
						// startup checks, then checks the status sent back to the mover. Every
						// non-Stop reported status must lead to a Stop being sent.
						checkBaseStartupSequence();
						if (!statusReceived.WaitOne(0) ||
						   (lastMoverStatusReceived != (byte)MoverStatus.Status.Stop))
						{
							Assert.Fail("Correct mover status not asked!");
						}
						MoverMock.Instance.knowsGridSupportHCode = true;
						//Upon non acceptance, it should give the same...
						initializeTest(conditions);
						statusReceived.Reset();
						MoverMock.Instance.resetSubstituteAnswers();
						MoverMock.Instance.addSubstituteAnswer((packet) =>
						{
							return packet.ElementAt(0) == (byte)Definitions.CommandCodes.Q_GET_MOVER_STATUS;
						}, () =>
						{
							byte[] answer = new byte[4];
							answer[0] = (byte)Definitions.CommandCodes.Q_GET_MOVER_STATUS;
							answer[1] = (byte)Definitions.PacketParameters.Ok;
							answer[2] = (byte)Definitions.PacketStructure.Height;
							answer[3] = (byte)MoverStatus.Status.Aligned;
							MoverMock.Instance.SendToPlatinumView(answer);
						});
						checkBaseStartupSequence();
                        if (!statusReceived.WaitOne(0) ||
                           (lastMoverStatusReceived != (byte)MoverStatus.Status.Stop))
                        {
                            Assert.Fail("Correct mover status not asked!");
                        }
                        initializeTest(conditions);
						statusReceived.Reset();
						MoverMock.Instance.resetSubstituteAnswers();
						MoverMock.Instance.addSubstituteAnswer((packet) =>
						{
							return packet.ElementAt(0) == (byte)Definitions.CommandCodes.Q_GET_MOVER_STATUS;
						}, () =>
						{
							byte[] answer = new byte[4];
							answer[0] = (byte)Definitions.CommandCodes.Q_GET_MOVER_STATUS;
							answer[1] = (byte)Definitions.PacketParameters.Ok;
							answer[2] = (byte)Definitions.PacketStructure.Height;
							answer[3] = (byte)MoverStatus.Status.SynchroTomo;
							MoverMock.Instance.SendToPlatinumView(answer);
						});
						checkBaseStartupSequence();
						if (!statusReceived.WaitOne(0) ||
						   (lastMoverStatusReceived != (byte)MoverStatus.Status.Stop))
						{
							Assert.Fail("Correct mover status not asked!");
						}
                        initializeTest(conditions);
						statusReceived.Reset();
						axisExtendedReceived.Reset();
						axisRepairedReceived.Reset();
						MoverMock.Instance.resetSubstituteAnswers();
						MoverMock.Instance.addSubstituteAnswer((packet) =>
						{
							return packet.ElementAt(0) == (byte)Definitions.CommandCodes.Q_GET_MOVER_STATUS;
						}, () =>
						{
							byte[] answer = new byte[4];
							answer[0] = (byte)Definitions.CommandCodes.Q_GET_MOVER_STATUS;
							answer[1] = (byte)Definitions.PacketParameters.Ok;
							answer[2] = (byte)Definitions.PacketStructure.Height;
							answer[3] = (byte)MoverStatus.Status.ExtendedStop;
							MoverMock.Instance.SendToPlatinumView(answer);
						});
						checkBaseStartupSequence();
						if (!statusReceived.WaitOne(0) ||
						   (lastMoverStatusReceived != (byte)MoverStatus.Status.Stop))
						{
							Assert.Fail("Correct mover status not asked!");
						}
						// An ExtendedStop status must also lead to an axis repair.
						if (!axisRepairedReceived.WaitOne(0))
						{
							Assert.Fail("Axis not repaired!");
						}
						initializeTest(conditions);
						statusReceived.Reset();
						axisExtendedReceived.Reset();
						axisRepairedReceived.Reset();
						MoverMock.Instance.resetSubstituteAnswers();
						MoverMock.Instance.addSubstituteAnswer((packet) =>
						{
							return packet.ElementAt(0) == (byte)Definitions.CommandCodes.Q_GET_MOVER_STATUS;
						}, () =>
						{
							byte[] answer = new byte[4];
							answer[0] = (byte)Definitions.CommandCodes.Q_GET_MOVER_STATUS;
							answer[1] = (byte)Definitions.PacketParameters.Ok;
							answer[2] = (byte)Definitions.PacketStructure.Height;
							answer[3] = (byte)MoverStatus.Status.Stop;
							MoverMock.Instance.SendToPlatinumView(answer);
						});
						checkBaseStartupSequence();
						// When the mover already reports Stop, no status and no repair may be
						// sent.
						if (statusReceived.WaitOne(0))
						{
							Assert.Fail("Mover status received?!");
						}
						if (axisRepairedReceived.WaitOne(0))
						{
							Assert.Fail("Axis repaired?!");
						}
						MoverMock.Instance.resetSubstituteAnswers();
						mover.myTablePositions.machineType =
						(byte)MachineType.Type.LITE;
						initializeTest(conditions);
						getDetectorInfoReceived.Reset();
						checkBaseStartupSequence();
						// The LITE machine type must ask for detector information during startup.
						if (!getDetectorInfoReceived.WaitOne(0))
						{
							Assert.Fail("Detector info missing (4)");
						}
						// With another machine type, the imager and SFD
						// infos should be set
						mover.myTablePositions.machineType =
						(byte)MachineType.Type.SURROUND;
						initializeTest(conditions);
						setSFDInfoPacketReceived.Reset();
						getSFDInfoReceived.Reset();
						checkBaseStartupSequence();
						// SURROUND must both set and read the SFD information.
						if (!setSFDInfoPacketReceived.WaitOne(0) || !getSFDInfoReceived.WaitOne(0))
						{
							Assert.Fail("Something is missing (6)");
						}
						// The autoeject value sent must be 1 when the CassetteAutoeject setting is
						// true and 0 when it is false. Any other pairing fails.
						if ((lastAutoejectReceived != 1) ||
							!Convert.ToBoolean(myApp.settings.CassetteAutoeject))
						{
							if ((lastAutoejectReceived != 0) ||
								Convert.ToBoolean(myApp.settings.CassetteAutoeject))
							{
								Assert.Fail("Wrong autoeject value!");
							}
						}
						mover.myTablePositions.machineType =
						(byte)MachineType.Type.NORLENEX;
						initializeTest(conditions);
						tableConnectionEstablishedReceived.Reset();
						tableConnectionFailureReceived.Reset();
						MoverMock.Instance.resetSubstituteAnswers();
						// From here on, each block makes one startup query go unanswered, and the
						// connection must fail. The empty action means no reply is sent.
						MoverMock.Instance.addSubstituteAnswer((pack) =>
						{
							return pack.ElementAt(0) == (byte)Definitions.CommandCodes.Q_GET_COUNTER_RT &&
							 containsHCode(pack, (ushort)Definitions.PacketStructure.Counters, 71);
						}, () =>
						{
							//Will timeout
                        });
                        checkFailsToConnect();
						// The collimator filter query is only part of startup when a default
						// filter is configured, so this case is skipped otherwise.
						if (myApp.settings.defaultCollimatorFilter != 0)
						{
							initializeTest(conditions);
							tableConnectionEstablishedReceived.Reset();
							tableConnectionFailureReceived.Reset();
							MoverMock.Instance.resetSubstituteAnswers();
							MoverMock.Instance.addSubstituteAnswer((pack) =>
							{
								return pack.ElementAt(0) == 21 &&
								 containsHCode(pack, 3, 30);
							}, () =>
							{
								//Will timeout
							});
                            checkFailsToConnect();
						}
						initializeTest(conditions);
						tableConnectionEstablishedReceived.Reset();
						tableConnectionFailureReceived.Reset();
						MoverMock.Instance.resetSubstituteAnswers();
						MoverMock.Instance.addSubstituteAnswer((packet) =>
						{
							return packet.ElementAt(0) == 57;
						}, () =>
						{
                            //Will timeout
                        });
                        checkFailsToConnect();
						initializeTest(conditions);
						tableConnectionEstablishedReceived.Reset();
						tableConnectionFailureReceived.Reset();
						MoverMock.Instance.resetSubstituteAnswers();
						MoverMock.Instance.addSubstituteAnswer((packet) =>
						{
							return packet.ElementAt(0) == (byte)Definitions.CommandCodes.Q_GET_LIGHT_CENTER;
						}, () =>
						{
                            //Will timeout
                        });
                        checkFailsToConnect();
						initializeTest(conditions);
						MoverMock.Instance.resetSubstituteAnswers();
						MoverMock.Instance.addSubstituteAnswer((packet) =>
						{
							return packet.ElementAt(0) == (byte)Definitions.CommandCodes.Q_GET_MOVER_STATUS;
						}, () =>
						{
							//Will timeout
						});
						checkFailsToConnect();
						initializeTest(conditions);
						MoverMock.Instance.resetSubstituteAnswers();
						MoverMock.Instance.addSubstituteAnswer((packet) =>
						{
							// if the mover is asked for its status, it will return status (7, which is normally impossible)
							return packet.ElementAt(0) == (byte)Definitions.CommandCodes.Q_GET_MOVER_STATUS;
						}, () =>
						{
							byte[] answer = new byte[4];
							answer[0] = (byte)Definitions.CommandCodes.Q_GET_MOVER_STATUS;
							answer[1] = (byte)Definitions.PacketParameters.Ok;
							answer[2] = (byte)Definitions.PacketStructure.Height;
							answer[3] = (byte)MoverStatus.Status.APR;
							MoverMock.Instance.SendToPlatinumView(answer);
						});
						// The status is answered with a non-Stop value so the corrective command
						// is sent, and that command is left unanswered.
						MoverMock.Instance.addSubstituteAnswer((pack) =>
						{
							return pack.ElementAt(0) == 54 &&
							 containsHCode(pack, 1, 0);
						}, () =>
						{
							//Will timeout
						});
                        checkFailsToConnect();
                        initializeTest(conditions);
						MoverMock.Instance.resetSubstituteAnswers();
						MoverMock.Instance.addSubstituteAnswer((packet) =>
						{
							return packet.ElementAt(0) == (byte)Definitions.CommandCodes.Q_GET_MOVER_STATUS;
						}, () =>
						{
							byte[] answer = new byte[4];
							answer[0] = (byte)Definitions.CommandCodes.Q_GET_MOVER_STATUS;
							answer[1] = (byte)Definitions.PacketParameters.Ok;
							answer[2] = (byte)Definitions.PacketStructure.Height;
							answer[3] = (byte)MoverStatus.Status.ExtendedStop;
							MoverMock.Instance.SendToPlatinumView(answer);
						});
						MoverMock.Instance.addSubstituteAnswer((pack) =>
						{
							return pack.ElementAt(0) == 54 &&
							 containsHCode(pack, 1, 0);
						}, () =>
						{
							//Will timeout
						});
                        checkFailsToConnect();
                        initializeTest(conditions);
						MoverMock.Instance.resetSubstituteAnswers();
						MoverMock.Instance.addSubstituteAnswer((packet) =>
						{
							return packet.ElementAt(0) == (byte)Definitions.CommandCodes.Q_GET_MOVER_STATUS;
						}, () =>
						{
							byte[] answer = new byte[4];
							answer[0] = (byte)Definitions.CommandCodes.Q_GET_MOVER_STATUS;
							answer[1] = (byte)Definitions.PacketParameters.Ok;
							answer[2] = (byte)Definitions.PacketStructure.Height;
							answer[3] = (byte)MoverStatus.Status.ExtendedStop;
							MoverMock.Instance.SendToPlatinumView(answer);
						});
						MoverMock.Instance.addSubstituteAnswer((pack) =>
						{
							return pack.ElementAt(0) == (byte)Definitions.CommandCodes.Q_GET_COUNTER_RT &&
							 containsHCode(pack, (ushort)Definitions.PacketStructure.Counters, 31) &&
							 containsHCode(pack, (ushort)Definitions.PacketStructure.Counters, 65) &&
							 containsHCode(pack, (ushort)Definitions.PacketStructure.Counters, 48) &&
							 containsHCode(pack, (ushort)Definitions.PacketStructure.Counters, 42) &&
							 containsHCode(pack, (ushort)Definitions.PacketStructure.Counters, 19) &&
							 containsHCode(pack, (ushort)Definitions.PacketStructure.Counters, 5) &&
							 containsHCode(pack, (ushort)Definitions.PacketStructure.Counters, 25) &&
							 containsHCode(pack, (ushort)Definitions.PacketStructure.Counters, 13) &&
                             containsHCode(pack, (ushort)Definitions.PacketStructure.Counters, 37);
						}, () =>
						{
							//Will timeout
						});
                        checkFailsToConnect();
                        initializeTest(conditions);
						tableConnectionEstablishedReceived.Reset();
						tableConnectionFailureReceived.Reset();
						MoverMock.Instance.resetSubstituteAnswers();
						MoverMock.Instance.addSubstituteAnswer((packet) =>
						{
							return packet.ElementAt(0) == 2;
						}, () =>
						{ });
						checkFailsToConnect();
						initializeTest(conditions);
						tableConnectionEstablishedReceived.Reset();
						tableConnectionFailureReceived.Reset();
						MoverMock.Instance.resetSubstituteAnswers();
						MoverMock.Instance.addSubstituteAnswer((packet) =>
						{
							return packet.ElementAt(0) == 0;
						}, () =>
						{
						});
                        checkFailsToConnect();
						initializeTest(conditions);
						tableConnectionEstablishedReceived.Reset();
						tableConnectionFailureReceived.Reset();
						MoverMock.Instance.resetSubstituteAnswers();
						MoverMock.Instance.addSubstituteAnswer((packet) =>
						{
							return packet.ElementAt(0) == 3;
						}, () =>
						{ });
						// An unanswered query code 3 must stop the connection from being made at
						// all, which is a different outcome from failing during startup.
						checkWontConnect();
						myTableService.closeCommunications();
						// Waits 6 s for the other connections to close before checking that no
						// hardware connection is still initiated.
						Thread.Sleep(6000); // Waiting for the others to disconnect
						Assert.IsFalse(myTableService.isHardwareConnectionInitiated());
						Console.WriteLine("Disconnected from the mover!");
						initializeTest(conditions);
						MoverMock.Instance.resetSubstituteAnswers();
						MoverMock.Instance.addSubstituteAnswer((packet) =>
						{
							return packet.ElementAt(0) == (byte)Definitions.CommandCodes.Q_GET_LUT_INDEX;
						}, () =>
						{ });
						checkFailsToConnect();
						initializeTest(conditions);
						MoverMock.Instance.resetSubstituteAnswers();
						MoverMock.Instance.addSubstituteAnswer((packet) =>
						{
							return packet.ElementAt(0) == 54 &&
							containsHCode(packet, 1, 2);
						}, () =>
						{
							//Will timeout
						});
                        checkFailsToConnect();
                        // Codes 26 and 25 are only checked for SURROUND and 29 only for LITE,
                        // because those queries belong to those machine types.
                        mover.myTablePositions.machineType =
						(byte)MachineType.Type.SURROUND;
						initializeTest(conditions);
						MoverMock.Instance.resetSubstituteAnswers();
						MoverMock.Instance.addSubstituteAnswer((packet) =>
						{
							return packet.ElementAt(0) == 26;
						}, () =>
						{
							//Will timeout
						});
						checkFailsToConnect();
						initializeTest(conditions);
						MoverMock.Instance.resetSubstituteAnswers();
						MoverMock.Instance.addSubstituteAnswer((packet) =>
						{
							return packet.ElementAt(0) == 25;
						}, () =>
						{
							//Will timeout
						});
						checkFailsToConnect();
						mover.myTablePositions.machineType =
						(byte)MachineType.Type.LITE;
						initializeTest(conditions);
						MoverMock.Instance.resetSubstituteAnswers();
						MoverMock.Instance.addSubstituteAnswer((packet) =>
						{
							return packet.ElementAt(0) == 29;
						}, () =>
						{
							//Will timeout
						});
						checkFailsToConnect();
					}
					finally
					{
						MoverMock.Instance.resetSubstituteAnswers();
						// Restored to true in finally, because one step sets it to false and later
						// tests rely on the default.
						MoverMock.Instance.knowsGridSupportHCode = true;
					}
				}
				else if (testName.Equals("StitchingInitSequence"))
				{
					try
					{
						// Expected positioning attempts: axis 0 to 10° and axis 1 to 19°. The
						// collimator-reset variants add the flat-panel axis at its calibrated
						// minimum or maximum, converted to 0.1 mm units, with value 5.
						LinkedList<AxisPositions> positioningAttemptWithoutCollimatorAttempt =
						   new LinkedList<AxisPositions>();
						positioningAttemptWithoutCollimatorAttempt.AddLast(
						   new AxisPositions(0, Units.Instance.degrees, 10));
						positioningAttemptWithoutCollimatorAttempt.AddLast(
						   new AxisPositions(1, Units.Instance.degrees, 19));
						LinkedList<AxisPositions> positioningAttemptWithCollimatorReset =
						   new LinkedList<AxisPositions>();
						positioningAttemptWithCollimatorReset.AddLast(
						   new AxisPositions(0, Units.Instance.degrees, 10));
						positioningAttemptWithCollimatorReset.AddLast(
						   new AxisPositions(1, Units.Instance.degrees, 19));
						positioningAttemptWithCollimatorReset.AddLast(
						   new AxisPositions(PlatinumTools.ConvertToUnit(TableService.Instance.
						   getTableCalibration().flatPanelCalibration.minPosition, Units.Instance._01mm),
						   Units.Instance._01mm, 5));
						LinkedList<AxisPositions> positioningAttemptWithCollimatorResetMAX =
						   new LinkedList<AxisPositions>();
						positioningAttemptWithCollimatorResetMAX.AddLast(
						   new AxisPositions(0, Units.Instance.degrees, 10));
						positioningAttemptWithCollimatorResetMAX.AddLast(
						   new AxisPositions(1, Units.Instance.degrees, 19));
						positioningAttemptWithCollimatorResetMAX.AddLast(
						   new AxisPositions(PlatinumTools.ConvertToUnit(TableService.Instance.
						   getTableCalibration().flatPanelCalibration.maxPosition, Units.Instance._01mm),
						   Units.Instance._01mm, 5));
						initialStitchingSequence(1, 20, true, 0, positioningAttemptWithoutCollimatorAttempt);
						initialStitchingSequence(1, -20, true, 0,
						   positioningAttemptWithoutCollimatorAttempt, null, 12, 0, 12);
						// Just a little movement
						initialStitchingSequence(1, 0.1, false, 0,
						   positioningAttemptWithoutCollimatorAttempt, null, 1, 0, 1);
						// Same thing in opposite direction
						initialStitchingSequence(1, -0.1, false, 0,
						   positioningAttemptWithoutCollimatorAttempt);
						// Starting at the column minimum or maximum must include the flat-panel
						// reset. Each case is tried with the extra arguments 24, 25 and 36.
						initialStitchingSequence(1, 20, true,
						   myTableService.getTableCalibration().columnCalibration.minPosition.axisPosition,
						   positioningAttemptWithCollimatorReset, 24);
						initialStitchingSequence(1, -20, true,
						   myTableService.getTableCalibration().columnCalibration.maxPosition.axisPosition,
						   positioningAttemptWithCollimatorResetMAX, 24);
						initialStitchingSequence(1, 20, true,
						   myTableService.getTableCalibration().columnCalibration.minPosition.axisPosition,
						   positioningAttemptWithCollimatorReset, 25);
						initialStitchingSequence(1, -20, true,
						   myTableService.getTableCalibration().columnCalibration.maxPosition.axisPosition,
						   positioningAttemptWithCollimatorResetMAX, 25);
						initialStitchingSequence(1, 20, true,
						   myTableService.getTableCalibration().columnCalibration.minPosition.axisPosition,
						   positioningAttemptWithCollimatorReset, 36);
						initialStitchingSequence(1, -20, true,
						   myTableService.getTableCalibration().columnCalibration.maxPosition.axisPosition,
						   positioningAttemptWithCollimatorResetMAX, 36);
						// Now go to context 2
						initialStitchingSequence(2, 20, true, 0,
							positioningAttemptWithoutCollimatorAttempt, 24);
						// ... in the opposite direction too
						initialStitchingSequence(2, -20, true, 0,
							positioningAttemptWithoutCollimatorAttempt, 24, null, 1);
						initialStitchingSequence(2, 20, true, 0,
							positioningAttemptWithoutCollimatorAttempt, 24, null, 2);
					}
					finally
					{
						MoverMock.Instance.resetSubstituteAnswers();
					}
				}
				else if (testName.Equals("TomoInitSequence"))
				{
					try
					{
						LinkedList<AxisPositions> positioningAttemptWithoutCollimatorAttempt =
						   new LinkedList<AxisPositions>();
						positioningAttemptWithoutCollimatorAttempt.AddLast(
						   new AxisPositions(0, Units.Instance.degrees, 10));
						positioningAttemptWithoutCollimatorAttempt.AddLast(
						   new AxisPositions(1, Units.Instance.degrees, 19));
						LinkedList<AxisPositions> positioningAttemptWithCollimatorReset =
						   new LinkedList<AxisPositions>();
						positioningAttemptWithCollimatorReset.AddLast(
						   new AxisPositions(0, Units.Instance.degrees, 10));
						positioningAttemptWithCollimatorReset.AddLast(
						   new AxisPositions(1, Units.Instance.degrees, 19));
						positioningAttemptWithCollimatorReset.AddLast(
						   new AxisPositions(PlatinumTools.ConvertToUnit(TableService.Instance.
						   getTableCalibration().flatPanelCalibration.minPosition, Units.Instance._01mm),
						   Units.Instance._01mm, 5));
						LinkedList<AxisPositions> positioningAttemptWithCollimatorResetMAX =
						   new LinkedList<AxisPositions>();
						positioningAttemptWithCollimatorResetMAX.AddLast(
						   new AxisPositions(0, Units.Instance.degrees, 10));
						positioningAttemptWithCollimatorResetMAX.AddLast(
						   new AxisPositions(1, Units.Instance.degrees, 19));
						positioningAttemptWithCollimatorResetMAX.AddLast(
						   new AxisPositions(PlatinumTools.ConvertToUnit(TableService.Instance.
						   getTableCalibration().flatPanelCalibration.maxPosition, Units.Instance._01mm),
						   Units.Instance._01mm, 5));
						initialTomoSequence(20, true, 0, positioningAttemptWithoutCollimatorAttempt);
						initialTomoSequence(-20, true, 0,
						   positioningAttemptWithoutCollimatorAttempt);
						// Just a little movement
						initialTomoSequence(0.1, false, 0,
						   positioningAttemptWithoutCollimatorAttempt);
						// Same thing in opposite direction
						initialTomoSequence(-0.1, false, 0,
						   positioningAttemptWithoutCollimatorAttempt);
						initialTomoSequence(20, true, myTableService.getTableCalibration().
						   columnCalibration.minPosition.axisPosition,
						   positioningAttemptWithCollimatorReset, 24);
						initialTomoSequence(-20, true, myTableService.getTableCalibration().
						   columnCalibration.maxPosition.axisPosition,
						   positioningAttemptWithCollimatorResetMAX, 24);
						initialTomoSequence(20, true, myTableService.getTableCalibration().
						   columnCalibration.minPosition.axisPosition,
						   positioningAttemptWithCollimatorReset, 25);
						initialTomoSequence(-20, true, myTableService.getTableCalibration().
						   columnCalibration.maxPosition.axisPosition,
						   positioningAttemptWithCollimatorResetMAX, 25);
						initialTomoSequence(20, true, myTableService.getTableCalibration().
						   columnCalibration.minPosition.axisPosition,
						   positioningAttemptWithCollimatorReset, 36);
						initialTomoSequence(-20, true, myTableService.getTableCalibration().
						   columnCalibration.maxPosition.axisPosition,
						   positioningAttemptWithCollimatorResetMAX, 36);
					}
					finally
					{
						MoverMock.Instance.resetSubstituteAnswers();
					}
				}
				else if (testName.Equals("TomoErrorProcess"))
				{
					// Runs the tomo error scenario for cases 1 to 5.
					for (int i = 1; i <= 5; i++)
					{
						tomoError(i);
					}
				}
				else if (testName.Equals("TomosFileCreated"))
				{
	                // Three-byte packet (128, 1, 49) sent without initialising the test first.
	                byte[] packet = new byte[3];
	                packet[0] = 128;
	                packet[1] = 1;
	                packet[2] = 49;
					mover.SendToPlatinumView(packet);
				}
				else if (testName.Equals("SendBusy"))
				{
					InitialConditions conditions = new InitialConditions
					{
						moverConnected = true,
						generatorConnected = true
					};
					initializeTest(conditions);
					mover.sendBusy();
				}
				else if (testName.Equals("SendWrongAxisPositionsOnce"))
				{
					InitialConditions conditions = new InitialConditions {
						moverConnected = true,
						generatorConnected = true
					};
					initializeTest(conditions);
					// Writes an out-of-range tilting value for 600 ms, so about one 500 ms refresh
					// reads it before the value is restored.
					mover.myTablePositions.tilting.axisPosition = 65000;
					//The refresh of 500 ms should take place before 600ms, when the position is updated back
					Thread.Sleep(600);
					mover.myTablePositions.tilting.axisPosition = 0;
				}
				else if (testName.Equals("GreaterSize"))
				{
					InitialConditions conditions = new InitialConditions {
						moverConnected = true,
						generatorConnected = true
					};
					initializeTest(conditions);
					// 258 bytes: a command code, a length byte of 255, then 256 filler bytes. That
					// is one byte more than the length field announces.
					byte[] packet = new byte[258];
					packet[0] = ((byte)Definitions.CommandCodes.Q_GET_AXIS_POSITION_PROP);
					packet[1] = 255;
					for (int i = 2; i < 258; i++)
					{
						packet[i] = 3;
					}
					ProtocolImplementation.Instance.sendPacket(packet, 128);
					// The oversized packet is first sent through the protocol layer, and after 6 s
					// it is fed in as if from the mover.
					Thread.Sleep(6000);
					mover.SendToPlatinumView(packet);
				}
                // The cast, unlike Convert.ToString above, throws for a non-string argument. The
                // exception is then caught and reported as a failure.
                string resultTestName = (string)e.Argument;
                TestResult testResult = new TestResult(resultTestName, null, result);
                e.Result = testResult;
            }
            catch (Exception x)
            {
                // A failed Assert ends up here with the exception stored in the result.
                string resultTestName = (string)e.Argument;
                TestResult testResult = new TestResult(resultTestName, x, false);
                e.Result = testResult;
            }
        }
    }
}
