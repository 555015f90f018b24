/*
 * These helpers run PlatinumView against the MoverMock table simulator and check the packets,
 * popups and connection events that follow. Each scenario fills an InitialConditions, calls
 * initializeTest, changes the mock's status, positions or machine type, and then waits on the
 * class's shared signal events (setPositionReceived, forbiddenMovementsPacketReceived,
 * newPopupDisplayQueryReceived and others). It reads the matching last* fields to inspect packet
 * contents. Events are reset just before the action whose effect they must catch, so signals left
 * over from setup are not counted. Substitute answers and lazy mode set on the mock are undone in
 * finally blocks, so the next scenario starts from the mock's default answers.
 */
namespace PlatinumView
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Threading;



    /// <summary>
    /// Interactions logic for MoverTests.xaml.
    /// </summary>
    public partial class MoverTests : System.Windows.Controls.Page
    {
        #region Core tests

        /// <summary>
        /// Test the behaviour while the mover is performing a stitching, using the chosen parameters
        /// </summary>
        /// <param name="machineType">The value machine type to be set before opening communication</param>
        private void initialStitchingSequence(ushort machineType, double tubePosition, bool hasToExecuteTubePreset,
            double columnValue, LinkedList<AxisPositions> waitedInThePreset, int? presetBehavior = null, int? modeBehavior = null,
            int imager = 0, int? forbiddenBehavior = null)
        {
            try
            {
                InitialConditions cond = new InitialConditions();
                cond.generatorConnected = true;
                cond.moverConnected = true;

                // The mover's machine type is changed, and the connection reopened, only on a
                // mismatch, so repeated calls with the same machineType skip the reconnection.
                if (mover.myTablePositions.machineType != machineType)
                {
                    mover.myTablePositions.machineType = machineType;
                    connectToMover(false);
                }

                initializeTest(cond);

                // The mock starts in status 4 and is switched to 6 further down; the HMI's
                // reaction to that switch is what the rest of the method checks.
                MoverMock.Instance.myTablePositions.moverStatus = 4;
                MoverMock.Instance.myTablePositions.imagerType = imager;

                // Waits one table refresh period plus 500 ms while the mock sits in status 4, then
                // clears the events so only packets that follow the status change below are
                // counted.
                Thread.Sleep(Convert.ToInt32(myApp.settings.TableRefresh + 500));
                forbiddenMovementsPacketReceived.Reset();
                setPositionReceived.Reset();
                collimatorModeReceived.Reset();
                setSFDInfoPacketReceived.Reset();

                MoverMock.Refresh emptyFunc, ackFunc;

                // With modeBehavior set, the mock intercepts packets whose first byte is 21 and
                // that pass containsHCode(pack, 3, 35). Value 1 answers them with ack 255, and any
                // other value swallows them with no reply.
                if (modeBehavior != null)
                {
                    emptyFunc = () => { };
                    if (modeBehavior == 1)
                    {
                        ackFunc = () =>
                        {
                            MoverMock.Instance.sendAck(255);
                        };
                    }
                    else
                    {
                        ackFunc = emptyFunc;
                    }
                    MoverMock.Instance.resetSubstituteAnswers();
                    MoverMock.Instance.addSubstituteAnswer(pack =>
                        {
                            return ((pack.ElementAt(0) == 21)
                                && containsHCode(pack, 3, 35));
                        }, ackFunc);
                }

                // Same interception for packets whose first byte is 54 and that contain both hCode
                // 2 and hCode 3. Because resetSubstituteAnswers runs again here, passing both
                // modeBehavior and forbiddenBehavior leaves only this substitute active.
                if (forbiddenBehavior != null)
                {
                    emptyFunc = () => { };
                    if (forbiddenBehavior == 1)
                    {
                        ackFunc = () =>
                        {
                            MoverMock.Instance.sendAck(255);
                        };
                    }
                    else
                    {
                        ackFunc = emptyFunc;
                    }
                    MoverMock.Instance.resetSubstituteAnswers();
                    MoverMock.Instance.addSubstituteAnswer(pack =>
                    {
                        return ((pack.ElementAt(0) == 54)
                            && containsHCode(pack, 1, 2)
                            && containsHCode(pack, 1, 3));
                    }, ackFunc);
                }

                // Column and tube are placed before moverStatus becomes 6, and the popup event is
                // cleared right after the switch, so a popup raised by the status change is the
                // one caught below.
                MoverMock.Instance.myTablePositions.Column.axisPosition = columnValue;
                MoverMock.Instance.setTubePosition(new UnitValue(tubePosition, Units.Instance.degrees));
                MoverMock.Instance.myTablePositions.moverStatus = 6;
                newPopupDisplayQueryReceived.Reset();

                // A non-null presetBehavior means a popup must appear within 3 s, and null means
                // none may appear within 3 s. The values 36, 25 and 24 choose how the popup is
                // answered; any other non-null value only checks that it appeared.
                if (presetBehavior != null)
                {
                    if (!newPopupDisplayQueryReceived.WaitOne(3000))
                    {
                        Assert.Fail("Move press not required!");
                    }

                    if (presetBehavior == 36)
                    {
                        PlatinumViewTestsInterface.cancelMoveQuery();
                    }
                    else if (presetBehavior == 25)
                    {
                        // Builds an error packet from getErrorBase with byte 12 set to 4 and sends
                        // it straight to the HMI, gives it 1 s to be handled, then acknowledges
                        // the popup it raises.
                        byte[] datas = getErrorBase();
                        datas[12] = 4;
                        MoverMock.Instance.SendToPlatinumView(datas);
                        Thread.Sleep(1000);
                        PlatinumViewTestsInterface.OKPopup();
                    }
                    else if (presetBehavior == 24)
                    {
                        // Cleared before the press so only a position-reached signal caused by
                        // this press satisfies the 6 s wait; the move button is then released.
                        positionReachedSent.Reset();
                        PlatinumViewTestsInterface.simulateMovePressed();
                        if (!positionReachedSent.WaitOne(6000, false))
                        {
                            Assert.Fail("No position reached received?!");
                        }
                        PlatinumViewTestsInterface.simulateMoveRelease();
                    }
                }
                else
                {
                    if (newPopupDisplayQueryReceived.WaitOne(3000))
                    {
                        Assert.Fail("Move press was required!");
                    }
                }

                // The forbidden-movements wait is 1 s, raised to 5 s when modeBehavior is 12, the
                // case where the intercepted mode packet receives no ack.
                int timeout = 1000;
                if (modeBehavior == 12)
                {
                    timeout = 5000;
                }
                // The string test fails only when neither hCode matches: hCode 2 equal to
                // "00100000" alone, or hCode 3 equal to "00001010" alone, is accepted.
                if (!forbiddenMovementsPacketReceived.WaitOne(timeout)
                    || (!lastForbiddenMovementsHCode2.Equals("00100000") && !lastForbiddenMovementsHCode3.Equals("00001010")))
                {
                    Assert.Fail("Movements restrictions not released!");
                }

                // The zero-timeout waits only read whether the event is already signalled. A
                // collimator mode request is required in every case, and a set position only when
                // hasToExecuteTubePreset is true.
                if ((!setPositionReceived.WaitOne(0) && hasToExecuteTubePreset)
                    || !collimatorModeReceived.WaitOne(0))
                {
                    Assert.Fail("Something was not asked!");
                }

                if (setPositionReceived.WaitOne(0) && !hasToExecuteTubePreset)
                {
                    Assert.Fail("Preset received!");
                }

                // When sent, the collimator mode must carry value 0; a null last value also fails.
                if (collimatorModeReceived.WaitOne(0))
                {
                    if(lastCollimatorMode != 0 || !lastCollimatorMode.HasValue)
                    {
                        Assert.Fail("Wrong collimator mode set");
                    }
                }

                // Contents are compared only when a preset was both expected and received;
                // isCorrectPreset demands exactly the expected axis entries.
                if (setPositionReceived.WaitOne(0))
                {
                    if (hasToExecuteTubePreset)
                    {
                        if (!isCorrectPreset(lastSetPosition, waitedInThePreset))
                        {
                            Assert.Fail("Wrong set position contents");
                        }
                    }
                }

                // With forbiddenBehavior 12 the intercepted forbidden-movements packet gets no
                // ack, and the SFD waits below grow to 5 s.
                timeout = 1000;
                if (forbiddenBehavior == 12)
                {
                    timeout = 5000;
                }
                // The SFD checks apply only to machine type 2, and && short-circuits, so other
                // types never wait here. On type 2 each of the three checks waits again, so a
                // missing packet can cost up to three timeouts.
                if (machineType == 2 && !setSFDInfoPacketReceived.WaitOne(timeout) && imager == 0)
                {
                    Assert.Fail("set SFD not received!");
                }

                // On type 2 with imager 0, the SFD packet must carry exactly one cut.
                if (machineType == 2 && setSFDInfoPacketReceived.WaitOne(timeout) && imager == 0)
                {
                    if (lastNumberCutsReceived != 1 || !lastNumberCutsReceived.HasValue)
                    {
                        Assert.Fail("Wrong number of cuts received!");
                    }
                }

                // With a non-zero imager on type 2, no SFD packet may be sent at all.
                if (machineType == 2 && setSFDInfoPacketReceived.WaitOne(timeout) && imager != 0)
                {
                    Assert.Fail("set SFD received!");
                }
            }
            finally
            {
                // Runs whether the body finishes or leaves early, so no held move button,
                // substitute answer or open popup carries into the next test.
                PlatinumViewTestsInterface.simulateMoveRelease();
                MoverMock.Instance.resetSubstituteAnswers();
                PlatinumViewTestsInterface.OKPopup();
            }
        }

        /// <summary>
        /// Test the behaviour while the mover is performing a tomography, using the specified step
        /// </summary>
        private void tomoError(int step)
        {
            try
            {
                InitialConditions cond = new InitialConditions();
                cond.generatorConnected = true;
                cond.moverConnected = true;

                initializeTest(cond);

                // Starts from status 4 with the tube at 0 degrees; the switch to status 5 below
                // must produce a movement-restrictions packet within 3 s.
                MoverMock.Instance.myTablePositions.moverStatus = 4;
                MoverMock.Instance.setTubePosition(new UnitValue(0, Units.Instance.degrees));
                // The column is set to 7 scaled by the column unit's myMultiplyFactor; with a
                // factor of 10 this gives 70.
                MoverMock.Instance.myTablePositions.Column.axisPosition =
                    0L + 7 * MoverMock.Instance.myTablePositions.Column.unit.myMultiplyFactor;

                // One refresh period plus 500 ms passes in status 4 before the restrictions event
                // is cleared, so only the packet following the status-5 switch counts.
                Thread.Sleep(Convert.ToInt32(myApp.settings.TableRefresh + 500));
                forbiddenMovementsPacketReceived.Reset();

                MoverMock.Instance.myTablePositions.moverStatus = 5;
                if (!forbiddenMovementsPacketReceived.WaitOne(3000))
                {
                    Assert.Fail("Movements restrictions not received! - Step " + step);
                }

                // Only step 1 makes the mock answer, with ack 255, a packet whose first byte is 8
                // and whose hCode 38 has value 1. Other hCode 38 values keep the default handling.
                if (step == 1)
                {
                    MoverMock.Refresh ackFunc =
                        () =>
                        {
                            MoverMock.Instance.sendAck(255);
                        };

                    MoverMock.Instance.addSubstituteAnswer(pack =>
                        {
                            int? answer;
                            if ((pack.ElementAt(0) == 8)
                                && containsHCode(pack, 3, 38, out answer))
                            {
                                return (answer == 1);
                            }
                            return false;
                        }, ackFunc);
                }

                // All three events are cleared before startTomoExam, so exam reset, restriction
                // and popup signals are tied to this exam start.
                examResetReceived.Reset();
                forbiddenMovementsPacketReceived.Reset();
                newPopupDisplayQueryReceived.Reset();

                PlatinumViewTestsInterface.Instance.startTomoExam();

                // First error : nominal
                if (step == 1)
                {
                    if (!newPopupDisplayQueryReceived.WaitOne(3000))
                    {
                        Assert.Fail("No error popup displayed! - Step " + step);
                    }
                    else
                    {
                        PlatinumViewTestsInterface.OKPopup();
                    }
                }
                // Need to move first test : HMI cancels the move
                else if (step == 2)
                {
                    if (!newPopupDisplayQueryReceived.WaitOne(3000))
                    {
                        Assert.Fail("No move popup displayed! - Step " + step);
                    }
                    else
                    {
                        // Cleared before cancelling so the final restrictions check only accepts a
                        // packet sent after the cancel.
                        forbiddenMovementsPacketReceived.Reset();
                        PlatinumViewTestsInterface.cancelMoveQuery();
                    }
                }
                // Need to move second test : error while the table wants to start moving
                else if (step == 3)
                {
                    if (!newPopupDisplayQueryReceived.WaitOne(3000))
                    {
                        Assert.Fail("No move popup displayed! - Step " + step);
                    }
                    else
                    {
                        // Both events are cleared before the error is sent, so the second popup
                        // wait below catches the error popup and not the move popup already seen.
                        newPopupDisplayQueryReceived.Reset();
                        forbiddenMovementsPacketReceived.Reset();

                        // Uses DebugMover.getErrorBase with byte 11 set to 255 and sends it
                        // through sendError, not through the raw SendToPlatinumView used by the
                        // sequence helpers.
                        byte[] datas = DebugMover.getErrorBase();
                        datas[11] = 255;

                        MoverMock.Instance.sendError(datas);
                    }
                    if (!newPopupDisplayQueryReceived.WaitOne(3000))
                    {
                        Assert.Fail("No error popup displayed! - Step " + step);
                    }
                    else
                    {
                        PlatinumViewTestsInterface.OKPopup();
                    }
                }
                // Need to move third test : table has started the move
                else if (step == 4 || step == 5)
                {
                    if (!newPopupDisplayQueryReceived.WaitOne(3000))
                    {
                        Assert.Fail("No move popup displayed! - Step " + step);
                    }
                    else
                    {
                        // Both events are cleared before the press, so the 5 s and 3 s waits only
                        // accept signals that follow this press and release.
                        positionReachedSent.Reset();
                        popupClosedReceived.Reset();
                        PlatinumViewTestsInterface.simulateMovePressed();
                        if (!positionReachedSent.WaitOne(5000, false))
                        {
                            Assert.Fail("No position reached received?! - Step " + step);
                        }
                        PlatinumViewTestsInterface.simulateMoveRelease();

                        if (!popupClosedReceived.WaitOne(3000, false))
                        {
                            Assert.Fail("Move popup didn't closed?! - Step " + step);
                        }
                    }
                }
                // Need to move fourth test : emergency button is pressed during the move
                if (step == 4)
                {
                    // The popup event is reset just before the error is sent, so the 3 s wait only
                    // matches the popup this error raises after the position-reached wait.
                    byte[] datas = DebugMover.getErrorBase();
                    datas[11] = 255;

                    newPopupDisplayQueryReceived.Reset();
                    MoverMock.Instance.sendError(datas);
                    if (!newPopupDisplayQueryReceived.WaitOne(3000))
                    {
                        Assert.Fail("No error popup displayed! - Step " + step);
                    }
                    else
                    {
                        PlatinumViewTestsInterface.OKPopup();
                    }
                }
                // Need to move fifth test : the table doesn't answer the success of the move, but is asked the current pos
                else if (step == 5)
                {
                    // Step 5 tells TableService directly that the HMI cancelled its last query,
                    // without any error packet from the mock.
                    TableService.Instance.HMICancelledLastQuery();
                }

                // Every step except 1 must lead to an exam reset within 3 s. setPositionReceived
                // is cleared first, so the rescan check below only sees a set position sent from
                // this point on.
                if (step != 1)
                {
                    setPositionReceived.Reset();
                    if (!examResetReceived.WaitOne(3000))
                    {
                        Assert.Fail("Exam reset not received! - Step " + step);
                    }
                }

                // Rescan
                if (step == 4 || step == 5)
                {
                    // A set position within 3 s is optional here: when none arrives the rescan
                    // block is skipped. When one arrives it must hold exactly the three listed
                    // entries, and a move press must then reach position within 5 s.
                    if (setPositionReceived.WaitOne(3000, false))
                    {
                        LinkedList<AxisPositions> pos = new LinkedList<AxisPositions>();
                        pos.AddLast(new AxisPositions(0, Units.Instance._01degrees, 10));
                        pos.AddLast(new AxisPositions(1, Units.Instance.none, 19));
                        pos.AddLast(new AxisPositions(70, Units.Instance._01mm, 5));

                        if (!isCorrectPreset(lastSetPosition, pos))
                        {
                            Assert.Fail("Wrong setPosition - Step " + step);
                        }

                        forbiddenMovementsPacketReceived.Reset();
                        positionReachedSent.Reset();
                        PlatinumViewTestsInterface.simulateMovePressed();
                        if (!positionReachedSent.WaitOne(5000, false))
                        {
                            Assert.Fail("No position reached received?! - Step " + step);
                        }
                        PlatinumViewTestsInterface.simulateMoveRelease();
                    }
                }

                // Final check for every step: restrictions within 3 s, accepted when hCode 2 reads
                // "00100000" or hCode 3 reads "00001000". The hCode 3 value differs from the one
                // the stitching helper accepts.
                if (!forbiddenMovementsPacketReceived.WaitOne(3000)
                    || (!lastForbiddenMovementsHCode2.Equals("00100000") && !lastForbiddenMovementsHCode3.Equals("00001000")))
                {
                    Assert.Fail("Movements restrictions not received! - Step " + step);
                }

                // Gives the HMI 1 s to settle before checking that the tomography form is shown.
                Thread.Sleep(1000);
                if (!PlatinumViewTestsInterface.Instance.isTomographyFormDisplayed())
                {
                    Assert.Fail("Tomo form not displayed! - Step " + step);
                }
            }
            finally
            {
                // Clears the mock's substitute answers and releases the move button, but unlike
                // the sequence helpers it does not press OK on any popup.
                MoverMock.Instance.resetSubstituteAnswers();
                PlatinumViewTestsInterface.simulateMoveRelease();
            }
        }

        /// <summary>
        /// Test the behaviour while the mover is performing a tomography, using the specified parameters
        /// </summary>
        private void initialTomoSequence(double tubePosition, bool hasToExecuteTubePreset,
            double columnValue, LinkedList<AxisPositions> waitedInThePreset, int? presetBehavior = null)
        {
            try
            {
                InitialConditions cond = new InitialConditions();
                cond.generatorConnected = true;
                cond.moverConnected = true;

                initializeTest(cond);

                // The mock is placed in status 4 with the given column and tube; the switch to
                // status 5 below is the change whose effects are checked.
                MoverMock.Instance.myTablePositions.moverStatus = 4;
                MoverMock.Instance.myTablePositions.Column.axisPosition = columnValue;
                MoverMock.Instance.setTubePosition(new UnitValue(tubePosition, Units.Instance.degrees));

                Thread.Sleep(Convert.ToInt32(myApp.settings.TableRefresh + 500));
                forbiddenMovementsPacketReceived.Reset();
                setPositionReceived.Reset();

                MoverMock.Instance.myTablePositions.moverStatus = 5;
                newPopupDisplayQueryReceived.Reset();

                // Popup handling matches initialStitchingSequence: 36 cancels, 25 sends an error
                // with byte 12 set to 4 and presses OK, and 24 presses move and waits 6 s for
                // position reached.
                if (presetBehavior != null)
                {
                    if (!newPopupDisplayQueryReceived.WaitOne(3000))
                    {
                        Assert.Fail("Move press not required!");
                    }

                    if (presetBehavior == 36)
                    {
                        PlatinumViewTestsInterface.cancelMoveQuery();
                    }
                    else if (presetBehavior == 25)
                    {
                        byte[] datas = getErrorBase();
                        datas[12] = 4;
                        MoverMock.Instance.SendToPlatinumView(datas);
                        Thread.Sleep(1000);
                        PlatinumViewTestsInterface.OKPopup();
                    }
                    else if (presetBehavior == 24)
                    {
                        positionReachedSent.Reset();
                        PlatinumViewTestsInterface.simulateMovePressed();
                        if (!positionReachedSent.WaitOne(6000, false))
                        {
                            Assert.Fail("No position reached received?!");
                        }
                        PlatinumViewTestsInterface.simulateMoveRelease();
                    }
                }
                else
                {
                    // With no presetBehavior but a preset expected, the table must reach position
                    // on its own within 6 s, with no move press. The event is reset only after the
                    // status switch, so a signal fired before this line is missed.
                    if (hasToExecuteTubePreset)
                    {
                        positionReachedSent.Reset();
                        if (!positionReachedSent.WaitOne(6000, false))
                        {
                            Assert.Fail("No position reached received?!");
                        }
                    }

                    // After the 6 s wait above the popup has had time to appear, so a zero timeout
                    // is enough. Otherwise the popup is given 3 s to appear.
                    if (newPopupDisplayQueryReceived.WaitOne(hasToExecuteTubePreset ? 0 : 3000))
                    {
                        Assert.Fail("Move press was required!");
                    }
                }

                // Same restriction test as the stitching helper, with a fixed 1 s timeout and
                // "00001000" as the accepted hCode 3 value.
                int timeout = 1000;
                if (!forbiddenMovementsPacketReceived.WaitOne(timeout)
                    || (!lastForbiddenMovementsHCode2.Equals("00100000") && !lastForbiddenMovementsHCode3.Equals("00001000")))
                {
                    Assert.Fail("Movements restrictions not released!");
                }

                // No collimator mode request is required in the tomography case; only the presence
                // of a preset is checked against hasToExecuteTubePreset.
                if (!setPositionReceived.WaitOne(0))
                {
                    if (hasToExecuteTubePreset)
                    {
                        Assert.Fail("Something was not asked!");
                    }
                }

                if (setPositionReceived.WaitOne(0) && !hasToExecuteTubePreset)
                {
                    Assert.Fail("Preset received!");
                }

                if (setPositionReceived.WaitOne(0))
                {
                    if (hasToExecuteTubePreset)
                    {
                        if (!isCorrectPreset(lastSetPosition, waitedInThePreset))
                        {
                            Assert.Fail("Wrong set position contents");
                        }
                    }
                }
            }
            finally
            {
                PlatinumViewTestsInterface.simulateMoveRelease();
                MoverMock.Instance.resetSubstituteAnswers();
                PlatinumViewTestsInterface.OKPopup();
            }
        }
        #endregion

        #region Connection tests

        /// <summary>
        /// Check that the set position packet holds exactly the expected axis positions, with the expected values
        /// </summary>
        private static Boolean isCorrectPreset(LinkedList<byte> lastSetPos, LinkedList<AxisPositions> waitedInThePreset)
        {
            // Collects every hCode that getHCodes finds in the packet with argument 3; this list
            // is used only for the count comparison below.
            LinkedList<int> allPositions = getHCodes(lastSetPos, 3);
            bool anotherPositionExpected = false;
            // Each expected entry must be found through containsHCode with a value equal to its
            // axisPosition; the first miss or wrong value stops the loop.
            foreach (AxisPositions pos in waitedInThePreset)
            {
                int? val;
                if (!containsHCode(lastSetPos, 3, (int)pos.IHMhCode, out val) || val != pos.axisPosition)
                {
                    anotherPositionExpected = true;
                    break;
                }
            }

            // Example: expecting three entries, a packet holding exactly those three with matching
            // values returns true. A fourth entry fails the count (4 against 3), and a wrong value
            // fails the loop. An empty expected list passes only when getHCodes finds no entries.
            return ((allPositions.Count() == waitedInThePreset.Count()) && !anotherPositionExpected);
        }

        /// <summary>
        /// Check that the HMI is not able to connect to the table
        /// </summary>
        private void checkFailsToConnect()
        {
            tableConnectionEstablishedReceived.Reset();
            tableConnectionFailureReceived.Reset();

            // No connection may be signalled within 5 s, and by then the failure event must
            // already be set, which is read with a zero timeout.
            myTableService.openCommunications();
            if (tableConnectionEstablishedReceived.WaitOne(5000))
            {
                Assert.Fail("Connected with an error!");
            }
            if (!tableConnectionFailureReceived.WaitOne(0))
            {
                Assert.Fail("Still not disconnected...");
            }
        }

        /// <summary>
        /// Check that the HMI does not connect to the table
        /// </summary>
        private void checkWontConnect()
        {
            tableConnectionEstablishedReceived.Reset();
            tableConnectionFailureReceived.Reset();

            // Only requires that no connection is signalled within 5 s; unlike
            // checkFailsToConnect, a failure event is not required.
            myTableService.openCommunications();
            if (tableConnectionEstablishedReceived.WaitOne(5000))
            {
                Assert.Fail("Should not be connected!");
            }
        }

        /// <summary>
        /// Check that, after starting to communicate with the mover, several on start sequence are launched or not.
        /// </summary>
        private void checkBaseStartupSequence()
        {
            int? anticolSetting;
            Refresh trackingRestrictionAssertion = null;

            // Every startup request event is cleared before opening, so each check below only
            // counts requests from this connection attempt.
            tableConnectionEstablishedReceived.Reset();
            anticollisionReceived.Reset();
            imageFlipsReceived.Reset();
            collimatorFilterReceived.Reset();
            calibrationParametersReceived.Reset();
            subscriptionQueryReceived.Reset();
            tableInformationReceived.Reset();
            getEmergencyButtonReceived.Reset();
            getAlignmentReceived.Reset();
            getInputsReceived.Reset();
            getMoverStatusReceived.Reset();
            setTrackingRestriction.Reset();

            Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | opening communications...");
            myTableService.openCommunications();

            // The first calibration request is awaited on its own and then cleared, so the later
            // zero-timeout check needs a second calibration request by the time the connection is
            // established.
            if (!calibrationParametersReceived.WaitOne(3000))
            {
                Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | get calibration missing...");
                Assert.Fail("Get Calibration 1 missing");
            }
            else
            {
                calibrationParametersReceived.Reset();
            }

            if (!tableConnectionEstablishedReceived.WaitOne(5000))
            {
                Assert.Fail("Unable to connect to the table!");
            }
            else
            {
                // Once connected, all ten startup requests listed here must already be signalled;
                // the collimator filter is left out because its absence is valid when the default
                // filter is 0.
                if (!anticollisionReceived.WaitOne(0) || !imageFlipsReceived.WaitOne(0)
                    || !calibrationParametersReceived.WaitOne(0) || !subscriptionQueryReceived.WaitOne(0)
                    || !tableInformationReceived.WaitOne(0) || !getEmergencyButtonReceived.WaitOne(0)
                    || !getAlignmentReceived.WaitOne(0) || !getMoverStatusReceived.WaitOne(0)
                    || !getInputsReceived.WaitOne(0) || !setTrackingRestriction.WaitOne(0))
                {
                    Assert.Fail("Something was not asked (2)!");
                }

                // The last tracking restriction value is only written to statusLabel on the UI
                // thread at Normal priority; it is not asserted.
                Int32 priority = Convert.ToInt32(DispatcherPriority.Normal);
                if (trackingRestrictionAssertion == null)
                {
                    trackingRestrictionAssertion = () =>
                    {
                        statusLabel.Text = "Tracking restricted : " + lastTrackingRestriction;
                    };
                }
                PlatinumView.PlatinumTools.UIThreadExecution((DispatcherPriority)priority, trackingRestrictionAssertion);


                // The anticollision value received must be 1 when settings TableAnticol is true,
                // and anything but 1 when it is false.
                anticolSetting = lastAnticollisionReceived;
                if ((anticolSetting != 1
                    && Convert.ToBoolean(myApp.settings.TableAnticol))
                    || (anticolSetting == 1
                    && !Convert.ToBoolean(myApp.settings.TableAnticol)))
                {
                    Assert.Fail("Wrong anticollision management!");
                }

                // Expected flip value for each flipMode: 0 gives 3, 1 gives 1, 2 gives 2 and 3
                // gives 0. Other flipMode values are not checked.
                if ((lastImageFlips != 0 && myApp.settings.flipMode == 3)
                    || (lastImageFlips != 3 && myApp.settings.flipMode == 0)
                    || (lastImageFlips != 1 && myApp.settings.flipMode == 1)
                    || (lastImageFlips != 2 && myApp.settings.flipMode == 2))
                {
                    Assert.Fail("Wrong default flips management!");
                }

                // When a filter was received, it is converted to the HMI numbering before being
                // compared with defaultCollimatorFilter; otherwise compareIHM stays null.
                int? compareIHM = null;
                if (lastCollimatorFilter != null)
                {
                    compareIHM = ProtocolImplementation.fromGetCollimatorFilterToIHM(Convert.ToInt32(lastCollimatorFilter));
                }
                // With a non-zero default, a filter packet must have been sent and must convert to
                // that default; with default 0, none may have been sent. Example: default 2 passes
                // with a packet converting to 2 and fails with one converting to 1.
                if ((!(collimatorFilterReceived.WaitOne(0) && compareIHM == myApp.settings.defaultCollimatorFilter)
                    && myApp.settings.defaultCollimatorFilter != 0)
                    || (collimatorFilterReceived.WaitOne(0) && myApp.settings.defaultCollimatorFilter == 0))
                {
                    Assert.Fail("Wrong default filter management!");
                }
            }
        }

        /// <summary>
        /// Create a query to automatically load user preferences from a context, used for
        /// our automatic calling scenarios
        /// </summary>
        /// <param name="geneID">The ID of the generator</param>
        /// <param name="mode">The query mode</param>
        /// <param name="imager">The ID of the imager to load</param>
        /// <returns>True if the loading process succeed ; false otherwise</returns>
        private static Boolean autoLoadContextSynchronously(int geneID, int mode, int imager)
        {
            // Read before the call, because the load may change the mock's state; a mock in status
            // 6 skips the follow-up packet checks.
            Boolean presetPositionRefused = (MoverMock.Instance.myTablePositions.moverStatus == 6) ? true : false;
            // Cleared before the synchronous load so packets it triggers are caught by the waits
            // below.
            forbiddenMovementsPacketReceived.Reset();
            setSFDInfoPacketReceived.Reset();
            Boolean result = PlatinumViewTestsInterface.Instance.autoLoadContextSynchronously(geneID, mode, imager);

            // Follow-up checks run only for mode 2 with a successful load. Machine type 2 with
            // imager 0 expects a set SFD query within 3 s, and any other type or imager expects a
            // forbidden movements packet.
            if(mode == 2 && !presetPositionRefused)
            {
                if (result)
                {
                    if (MoverMock.Instance.myTablePositions.machineType == 2
                        && MoverMock.Instance.myTablePositions.imagerType == 0)
                    {
                        if (!setSFDInfoPacketReceived.WaitOne(3000, false))
                        {
                            Assert.Fail("Missing set SFD query...");
                        }
                    }
                    else if (!forbiddenMovementsPacketReceived.WaitOne(3000, false))
                    {
                        Assert.Fail("Missing forbidden movements...");
                    }
                }
            }

            // The load result is returned unchanged, including the cases where no follow-up check
            // ran.
            return result;
        }

        /// <summary>
        /// Set the table configuration
        /// </summary>
        /// <param name="config">The ID of the machine type to use</param>
        private void setTableConfiguration(ushort config)
        {
            // The comparison uses the HMI settings, not the mock, so nothing is restarted when
            // settings already hold the requested type.
            if (myApp.settings.MachineType != config)
            {
                // Cleared before the mock's type is changed and communications restart, so the 5 s
                // wait only counts the new connection.
                tableConnectionEstablishedReceived.Reset();
                mover.myTablePositions.machineType = config;
                myTableService.restartCommunications();

                if (!tableConnectionEstablishedReceived.WaitOne(5000))
                {
                    Assert.Fail("Unable to reconnect to the table!");
                }

                // The restart must carry the mock's new machine type into
                // myApp.settings.MachineType; otherwise the switch is reported as failed.
                if (myApp.settings.MachineType != config)
                {
                    Assert.Fail("Unable to switch machine type!");
                }
            }
        }
        #endregion

        #region Robustness tests

        /// <summary>
        /// Check that a retry to send a set position query is sent if no answer from mover within 3s
        /// </summary>
        /// <param name="nbretries">The number of retries we expect</param>
        private void noAnswerNb(ushort nbretries)
        {
            try
            {
                InitialConditions cond = new InitialConditions();
                cond.moverConnected = true;

                initializeTest(cond);

                // Lazy mode on the mock stays on for the whole test and is turned off in finally,
                // even when a wait fails.
                mover.setLazy(true);

                setCollimatorReceived.Reset();

                Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Sending first set collimator packet...");
                LinkedList<AxisPositions> pos = new LinkedList<AxisPositions>();
                pos.AddLast(new AxisPositions(33, Units.Instance.cm, 9));

                // Sends a single set collimator query with one axis entry; the loop below counts
                // how often it reaches the mock.
                myTableService.setCollimatorPosition(pos.ToArray());

                // Each pass waits up to 3 s for a set collimator packet and then clears the event.
                // The first pass matches the initial send, so nbretries counts it too: 3 means the
                // initial packet plus two repeats.
                for (int i = 0; i < nbretries; i++)
                {
                    if(setCollimatorReceived.WaitOne(3000))
                    {
                        Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Received! Returning no answer now...");
                        setCollimatorReceived.Reset();
                    }
                    else
                    {
                        Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | No set position received?");
                        Assert.Fail("No set position received?!");
                    }
                }
            }
            finally
            {
                mover.setLazy(false);
            }
        }

        /// <summary>
        /// Check that for each set position query sent, the mover sends us a busy packet
        /// and the query is sent again.
        /// </summary>
        private void returnNbBusy(ushort nbRetries)
        {
            try
            {
                InitialConditions cond = new InitialConditions();
                cond.moverConnected = true;

                initializeTest(cond);
                mover.setLazy(true);

                setCollimatorReceived.Reset();

                Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Sending first set collimator packet...");
                LinkedList<AxisPositions> pos = new LinkedList<AxisPositions>();
                pos.AddLast(new AxisPositions(33, Units.Instance.cm, 9));

                myTableService.setCollimatorPosition(pos.ToArray());

                // Each reception within 1 s is answered with a busy packet and the event cleared,
                // so the next pass needs a fresh resend. As in noAnswerNb, the first pass matches
                // the initial send.
                for (int i = 0; i < nbRetries; i++)
                {
                    if(setCollimatorReceived.WaitOne(1000))
                    {
                        Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Received! Returning busy now...");
                        mover.sendBusy();
                        setCollimatorReceived.Reset();
                    }
                    else
                    {
                        Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | No set position received?");
                        Assert.Fail("No set position received?!");
                    }
                }
            }
            finally
            {
                Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Test ended, turning off lazy behavior...");
                // Lazy mode is switched off whatever the outcome, so later tests get the mock's
                // normal answers.
                mover.setLazy(false);
            }
        }
        #endregion
    }
}
