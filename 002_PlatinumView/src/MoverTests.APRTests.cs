namespace PlatinumView
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Logique d'interaction pour MoverTests.xaml
    /// </summary>
    public partial class MoverTests : Page
    {
        #region Tests CancellationComeAndGoAPR

        /// <summary>
        /// Executes the test that :
        /// When sending a move request (PositionReached (not stationary)), the joystick is pressed, but not left long enough, so it cancels.
        /// The status is switched to APRRunning while newpopupdisplayquery is still received.
        /// A new Prep is sent causing a futur command to enter as the same opcode as the one cancelled
        /// </summary>
        /// <param name="statusToRestore">The status the mover should be in once the test is over</param>
        /// <param name="geneID">The id of the gene</param>
        /// <param name="mode">The Exam mode</param>
        /// <param name="imager">The id of the imager</param>
        private void aprResultJoysticksCancellation(int statusToRestore, int geneID, int mode, int imager)
        {
            // The finally below replaces myAutomaticAnswersMap with an empty map whether the test
            // passes, fails or is inconclusive, because Assert.Fail and Assert.Inconclusive leave
            // the method by throwing; auto-answers registered here would otherwise keep acking
            // packets during the next test.
            try
            {
                // Each trace line starts with the wall-clock time in HH:mm:ss.fff form, for
                // example 14:03:07.125 | Loading context (8), so the order of the steps can be
                // read back from the log.
                Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Loading context (8)");
                // A false result from loadContextSynchronously sends the test to the inconclusive
                // branch at the bottom rather than to a failure, because the workstation setup is
                // what is missing.
                if (PlatinumViewTestsInterface.Instance.loadContextSynchronously(geneID, mode, imager))
                {
                    Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Context loaded, loading table APR");
                    // Both handles are reset before the table APR is loaded, not after it, so a
                    // signal raised while the load runs is kept instead of wiped, and the 5000 ms
                    // wait below can still see it.
                    newPopupDisplayQueryReceived.Reset();
                    positionReachedSent.Reset();
                    if (PlatinumViewTestsInterface.Instance.loadATableAPRFromTableService())
                    {
                        Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Table APR loading, setting lazy behavior...");
                        // A fresh map for this run; LinkedList keys compare by reference, so each
                        // list added here is a distinct key even if another list holds the same
                        // values.
                        myAutomaticAnswersMap = new Dictionary<LinkedList<int>, Refresh>();
                        // Only in mode 3 is the single-value sequence 8 given an automatic answer,
                        // whose lambda makes the mock reply with sendAck(0) without the test
                        // waiting for it.
                        if (mode == 3)
                        {
                            LinkedList<int> positionReachToWaitFor = new LinkedList<int>();
                            positionReachToWaitFor.AddLast(8);
                            myAutomaticAnswersMap.Add(positionReachToWaitFor, () =>
                            {
                                MoverMock.Instance.sendAck(0);
                            });
                        }

                        // Waits up to 5000 ms for the view's move popup query; on timeout
                        // Assert.Fail throws, so the cancellation packet is never sent.
                        if (!newPopupDisplayQueryReceived.WaitOne(5000))
                        {
                            Assert.Fail("No move query received?!");
                        }
                        else
                        {
                            Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Move query displayed, cancelling with the joysticks...");
                            // The 1000 ms pause leaves the popup displayed for a moment before the
                            // three-byte packet is pushed to PlatinumView.
                            Thread.Sleep(1000);
                            


                            // The packet bytes are 128, 0x01 and 0x08; the same 128 is put into
                            // the exclusion set below in every mode, and 8 as well in mode 3.
                            Byte[] toSend = new Byte[3];
                            toSend[0] = 128;
                            toSend[1] = 0x01;
                            toSend[2] = 0x08;
                            // Reset just before the cancellation so that only a status sent after it
                            // satisfies the 1000 ms wait.
                            statusReceived.Reset();
                            MoverMock.Instance.SendToPlatinumView(toSend);
                        }

                        // The exclusion set is replaced as a whole while ExcludeLock is held, so
                        // code reading it under the same lock sees either the previous set or the
                        // complete new one, never a half-filled set.
                        lock (ExcludeLock)
                        {
                            toExcludeFromSpecialPackets = new HashSet<int>();
                            toExcludeFromSpecialPackets.Add(128);
                            if (mode == 3)
                            {
                                toExcludeFromSpecialPackets.Add(8);
                            }
                        }

                        // Only 1000 ms are allowed for the view to send a status after the
                        // cancellation; checkStatusReceived then parses the shared packet and
                        // asserts that its status entry equals statusToRestore.
                        if (!statusReceived.WaitOne(1000))
                        {
                            Assert.Fail("No status reset received?!");
                        }
                        else
                        {
                            checkStatusReceived(statusToRestore);
                            Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Right status restored!");
                            // The mock's own table status is set to the restored value before it
                            // acknowledges with sendAck(0), keeping the simulator in step with
                            // what the view just reported.
                            MoverMock.Instance.myTablePositions.moverStatus = statusToRestore;
                            MoverMock.Instance.sendAck(0);
                        }

                        // Final quiet check: specialPacketReceived is reset, and if it is
                        // signalled within the next 5000 ms the test fails, so the view must send
                        // no further special packet once the status is restored.
                        specialPacketReceived.Reset();
                        if (specialPacketReceived.WaitOne(5000))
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
                        // Inconclusive rather than failed: without a stored table preset the
                        // scenario cannot begin.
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
           }

        #endregion Tests CancellationComeAndGoAPR

        #region Tests CancellationAPR

        /// <summary>
        /// Executes the test that :
        /// When sending a move request (PositionReached (not stationary)), a cancel is sent
        /// The status is switched to APRRunning while newpopupdisplayquery is still received.
        /// A new Prep is sent causing a futur command to enter as the same opcode as the one cancelled
        /// </summary>
        /// <param name="statusToRestore">The status the mover should be in once the test is over</param>
        /// <param name="geneID">The id of the gene</param>
        /// <param name="mode">The Exam mode</param>
        /// <param name="imager">The id of the imager</param>
        private void aprResultCancellation(int statusToRestore, int geneID, int mode, int imager)
        {
            try
            {
                // Same shape as aprResultJoysticksCancellation, except that the cancel goes
                // through the view's cancelMoveQuery instead of a raw packet sent by the mock.
                Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Loading context (7)");
                if (PlatinumViewTestsInterface.Instance.loadContextSynchronously(geneID, mode, imager))
                {
                    Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Context loaded, loading table APR");
                    // Reset before the table APR load for the same reason as in the joystick
                    // variant: a popup query raised during the load must not be lost.
                    newPopupDisplayQueryReceived.Reset();
                    positionReachedSent.Reset();
                    if (PlatinumViewTestsInterface.Instance.loadATableAPRFromTableService())
                    {
                        Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Table APR loading, setting lazy behavior...");
                        myAutomaticAnswersMap = new Dictionary<LinkedList<int>, Refresh>();
                        if (mode == 3)
                        {
                            LinkedList<int> positionReachToWaitFor = new LinkedList<int>();
                            positionReachToWaitFor.AddLast(8);
                            myAutomaticAnswersMap.Add(positionReachToWaitFor, () =>
                            {
                                MoverMock.Instance.sendAck(0);
                            });
                        }

                        // On timeout Assert.Fail throws, so neither the cancel nor the status
                        // reset below is reached.
                        if (!newPopupDisplayQueryReceived.WaitOne(5000))
                        {
                            Assert.Fail("No move query received?!");
                        }
                        else
                        {
                            Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Move query displayed, cancelling...");
                            // The popup stays up for 1000 ms; statusReceived is then reset just
                            // before cancelMoveQuery, so the 1000 ms wait below accepts only a
                            // status sent after the cancel.
                            Thread.Sleep(1000);
                            statusReceived.Reset();
                            PlatinumViewTestsInterface.cancelMoveQuery();
                            
                        }

                        // Unlike the joystick variant, 128 is excluded only in mode 3, together
                        // with 8; in other modes the set stays empty, so any special packet in the
                        // final window fails the test.
                        lock (ExcludeLock)
                        {
                            toExcludeFromSpecialPackets = new HashSet<int>();
                            if (mode == 3)
                            {
                                toExcludeFromSpecialPackets.Add(8);
                                toExcludeFromSpecialPackets.Add(128);
                            }
                        }

                        // 1000 ms for the status that follows the cancel; a missing one fails with
                        // the status-reset message before the mock is touched.
                        if (!statusReceived.WaitOne(1000))
                        {
                            Assert.Fail("No status reset received?!");
                        }
                        else
                        {
                            checkStatusReceived(statusToRestore);
                            Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Right status restored!");
                            MoverMock.Instance.myTablePositions.moverStatus = statusToRestore;
                            // The ack goes out only after the mock's status has been aligned with
                            // statusToRestore, so the acknowledged state matches the checked one.
                            MoverMock.Instance.sendAck(0);
                        }

                        specialPacketReceived.Reset();
                        if (specialPacketReceived.WaitOne(5000))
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
        }

        #endregion Tests CancellationAPR

        #region Tests CancellationError

        /// <summary>
        /// Executes the test that :
        /// When sending a move request (PositionReached (not stationary)), an error is sent afterwards to finally be cancelled
        /// The status is switched to APRDone while newpopupdisplayquery and mover error are still received.
        /// A new Prep is sent causing a futur command to exit as the same opcode as the one cancelled
        /// </summary>
        /// <param name="statusToRestore">The status the mover should be in once the test is over</param>
        /// <param name="geneID">The id of the gene</param>
        /// <param name="mode">The Exam mode</param>
        /// <param name="imager">The id of the imager</param>
        private void aprResultError(int statusToRestore, int geneID, int mode, int imager)
        {
            // The finally releases the simulated move press and turns lazy mode off as well as
            // emptying the answer map, because this scenario switches both on and an early
            // assertion would otherwise leave them active for the next test.
            try
            {
                Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Loading context (6)");
                if (PlatinumViewTestsInterface.Instance.loadContextSynchronously(geneID, mode, imager))
                {
                    Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Context loaded, loading table APR");
                    // Reset before the load so a popup query raised during it is still seen by the
                    // 5000 ms wait.
                    newPopupDisplayQueryReceived.Reset();
                    positionReachedSent.Reset();
                    if (PlatinumViewTestsInterface.Instance.loadATableAPRFromTableService())
                    {
                        Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Table APR loading, setting lazy behavior...");
                        myAutomaticAnswersMap = new Dictionary<LinkedList<int>, Refresh>();
                        if (mode == 3)
                        {
                            LinkedList<int> positionReachToWaitFor = new LinkedList<int>();
                            positionReachToWaitFor.AddLast(8);
                            myAutomaticAnswersMap.Add(positionReachToWaitFor, () =>
                            {
                                MoverMock.Instance.sendAck(0);
                            });
                        }

                        if (!newPopupDisplayQueryReceived.WaitOne(5000))
                        {
                            Assert.Fail("No move query received?!");
                        }
                        else
                        {
                            Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Move query displayed, setting lazy behavior, simulating move press...");
                            // Lazy mode is switched on before the press is simulated, and the
                            // press is held through the error, the timer and the 1000 ms quiet
                            // window; it is released only afterwards.
                            MoverMock.Instance.setLazy(true);
                            PlatinumViewTestsInterface.simulateMovePressed();
                            Thread.Sleep(1000);

                            // getErrorBase supplies the rest of the error packet; only byte 12 is
                            // overwritten here.
                            Byte[] toSend = getErrorBase();
                            toSend[12] = 4; //error 4 : WaitMovementTimeOutReached. Set the "canceled" bool
                            MoverMock.Instance.SendToPlatinumView(toSend);

                            // After the error is sent, the sequence 128 followed by 0x01 gets an
                            // automatic sendAck(0), in addition to the single-value 8 answer added
                            // above in mode 3.
                            LinkedList<int> popupAndMoveComplete = new LinkedList<int>();
                            popupAndMoveComplete.AddLast(128);
                            popupAndMoveComplete.AddLast(0x01);
                            myAutomaticAnswersMap.Add(popupAndMoveComplete, () =>
                            {
                                MoverMock.Instance.sendAck(0);
                            });

                            // One-shot timer: AutoReset is false, so closeErrorPopup runs once,
                            // about 1000 ms after Start, from the Elapsed handler, while this
                            // method goes on to the checks below.
                            PlatinumTimer myTimer = new PlatinumTimer();
                            myTimer.Interval = 1000;
                            myTimer.AutoReset = false;
                            myTimer.Elapsed += new System.Timers.ElapsedEventHandler((s, z) =>
                            {
                                PlatinumViewTestsInterface.closeErrorPopup();
                            });
                            myTimer.Start();
                        }

                        // 128 is excluded in every mode and 8 also in mode 3, replaced under
                        // ExcludeLock as in the other scenarios.
                        lock (ExcludeLock)
                        {
                            toExcludeFromSpecialPackets = new HashSet<int>();
                            toExcludeFromSpecialPackets.Add(128);
                            if (mode == 3)
                            {
                                toExcludeFromSpecialPackets.Add(8);
                            }
                        }

                        // A 1000 ms window that must stay silent while the press is still held; it
                        // roughly spans the timer's delay before the error popup is closed.
                        specialPacketReceived.Reset();
                        if (specialPacketReceived.WaitOne(1000))
                        {
                            Assert.Fail("Something was received...");
                        }

                        Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Releasing move press");
                        // statusReceived is reset before the release so only a status sent after
                        // it satisfies the 3000 ms wait.
                        statusReceived.Reset();
                        PlatinumViewTestsInterface.simulateMoveRelease();
                        if (!statusReceived.WaitOne(3000))
                        {
                            Assert.Fail("No status reset received?!");
                        }
                        else
                        {
                            checkStatusReceived(statusToRestore);
                            Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Right status restored!");
                            // As in the cancellation scenarios, the mock takes the restored status
                            // before acknowledging with sendAck(0).
                            MoverMock.Instance.myTablePositions.moverStatus = statusToRestore;
                            MoverMock.Instance.sendAck(0);
                        }

                        specialPacketReceived.Reset();
                        if (specialPacketReceived.WaitOne(5000))
                        {
                            Assert.Fail("Something was received...");
                        }
                        else
                        {
                            Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Test completed (6)");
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
                PlatinumViewTestsInterface.simulateMoveRelease();
                MoverMock.Instance.setLazy(false);
                myAutomaticAnswersMap = new Dictionary<LinkedList<int>, Refresh>();
            }
        }

        #endregion Tests CancellationError

        #region Tests Success

        /// <summary>
        /// Executes the test that :
        /// When sending a move request (PositionReached (not stationary)), everything is done right
        /// The reset status is radio-capable
        /// </summary>
        /// <param name="statusToRestore">The status the mover should be in once the test is over</param>
        /// <param name="geneID">The id of the gene</param>
        /// <param name="mode">The Exam mode</param>
        /// <param name="imager">The id of the imager</param>
        private void aprResultSuccess(int statusToRestore, int geneID, int mode, int imager)
        {
            // This scenario registers no automatic answers, but the finally still releases the
            // move press and empties the map so a failed assertion cannot leave the press held.
            try
            {
                Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Loading context (2)");
                if (PlatinumViewTestsInterface.Instance.loadContextSynchronously(geneID, mode, imager))
                {
                    Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Context loaded, loading table APR");
                    // Both handles are reset before the load; positionReachedSent is waited on
                    // later, after the press.
                    newPopupDisplayQueryReceived.Reset();
                    positionReachedSent.Reset();
                    if (PlatinumViewTestsInterface.Instance.loadATableAPRFromTableService())
                    {
                        Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Table APR loading...");
                        if (!newPopupDisplayQueryReceived.WaitOne(5000))
                        {
                            Assert.Fail("No move query received?!");
                        }
                        else
                        {
                            Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Move query displayed, simulating move press...");
                            // The press is simulated only once the popup query has arrived; on a
                            // timeout Assert.Fail throws before it.
                            PlatinumViewTestsInterface.simulateMovePressed();
                            
                        }

                        // Because positionReachedSent was reset before the table APR load, any
                        // position reached sent since then, up to 3000 ms after the press,
                        // satisfies this wait.
                        if (!positionReachedSent.WaitOne(3000))
                        {
                            Assert.Fail("No position reached received?!");
                        }
                        else
                        {
                            Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Position reached received...");
                        }

                        // 128 is excluded in all modes; in mode 3, 8 is added as well, and the
                        // repeated 128 leaves the set unchanged.
                        lock (ExcludeLock)
                        {
                            toExcludeFromSpecialPackets = new HashSet<int>();
                            toExcludeFromSpecialPackets.Add(128);
                            if (mode == 3)
                            {
                                toExcludeFromSpecialPackets.Add(8);
                                toExcludeFromSpecialPackets.Add(128);
                            }
                        }

                        // The press is still held during this 1000 ms window, which must pass
                        // without a special packet.
                        specialPacketReceived.Reset();
                        if (specialPacketReceived.WaitOne(1000))
                        {
                            Assert.Fail("Something was received...");
                        }

                        Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Releasing move press");
                        // Reset just before the release so the 3000 ms wait accepts only the
                        // status that follows it.
                        statusReceived.Reset();
                        PlatinumViewTestsInterface.simulateMoveRelease();
                        if (!statusReceived.WaitOne(3000))
                        {
                            Assert.Fail("No status reset received?!");
                        }
                        else
                        {
                            // Unlike the cancellation scenarios, the mock's status is not
                            // overwritten and no ack is sent after the check.
                            checkStatusReceived(statusToRestore);
                            Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Radio status restored!");
                        }

                        specialPacketReceived.Reset();
                        if (specialPacketReceived.WaitOne(5000))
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
                PlatinumViewTestsInterface.simulateMoveRelease();
                myAutomaticAnswersMap = new Dictionary<LinkedList<int>, Refresh>();
            }
        }

        #endregion Tests Success

        #region Tests CancellationInit

        /// <summary>
        /// Executes the test that:
        /// Preparation to a move request where the mover stays stationary, the move times out
        /// </summary>
        /// <param name="statusToRestore">The status the mover should be in once the test is over</param>
        /// <param name="geneID">The id of the gene</param>
        /// <param name="mode">The Exam mode</param>
        /// <param name="imager">The id of the imager</param>
        private void checkTimeoutAPRInit(int statusToRestore, int geneID, int mode, int imager)
        {
            // This scenario drives the preparation step, so it resets setPositionReceived and
            // statusReceived before the load instead of the popup and position-reached handles.
            try
            {
                Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Loading context");
                if (PlatinumViewTestsInterface.Instance.loadContextSynchronously(geneID, mode, imager))
                {
                    Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Context loaded, loading table APR");
                    setPositionReceived.Reset();
                    statusReceived.Reset();
                    if (PlatinumViewTestsInterface.Instance.loadATableAPRFromTableService())
                    {
                        Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Table APR loading, lazy behavior...");
                        myAutomaticAnswersMap = new Dictionary<LinkedList<int>, Refresh>();
                        // In mode 3 the single-value sequence 8 is answered with sendAck(0), as in
                        // the result scenarios.
                        if (mode == 3)
                        {
                            LinkedList<int> positionReachToWaitFor = new LinkedList<int>();
                            positionReachToWaitFor.AddLast(8);
                            myAutomaticAnswersMap.Add(positionReachToWaitFor, () =>
                            {
                                MoverMock.Instance.sendAck(0);
                            });
                        }

                        // Lazy mode is turned on before the first status is awaited and stays on
                        // until the 3500 ms pause ends.
                        MoverMock.Instance.setLazy(true);

                        // The boolean from this 5000 ms wait is not used; checkStatusReceived(7)
                        // reads the shared packet either way and asserts that its status entry is
                        // 7.
                        statusReceived.WaitOne(5000);
                        checkStatusReceived(7);

                        Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Status received, setting APR status");
                        // The mock takes status 7 itself and acknowledges with sendAck(0),
                        // matching the value the view was just checked to have sent.
                        MoverMock.Instance.myTablePositions.moverStatus = 7;
                        MoverMock.Instance.sendAck(0);

                        // setPositionReceived was reset before the load, so a set position sent at
                        // any point since then passes this wait.
                        if (!setPositionReceived.WaitOne(5000))
                        {
                            Assert.Fail("No set position received?!");
                        }

                        Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Set position received, waiting 3500ms");
                        // The mock stays lazy for a fixed 3500 ms after the set position arrives;
                        // only then is lazy mode turned off and a fresh status awaited.
                        Thread.Sleep(3500);
                        Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Turning off lazy behavior...");
                        MoverMock.Instance.setLazy(false);

                        // statusReceived is reset after lazy mode is turned off and then given
                        // 2000 ms, so the status has to come after that point.
                        statusReceived.Reset();
                        if (!statusReceived.WaitOne(2000))
                        {
                            Assert.Fail("Initial status not restored!");
                        }
                        else
                        {
                            checkStatusReceived(statusToRestore);
                            Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Right status restored");
                        }

                        // The exclusion set is empty outside mode 3, so any special packet in the
                        // final 5000 ms fails the test there; in mode 3, 8 and 128 are excluded.
                        lock (ExcludeLock)
                        {
                            toExcludeFromSpecialPackets = new HashSet<int>();
                            if (mode == 3)
                            {
                                toExcludeFromSpecialPackets.Add(8);
                                toExcludeFromSpecialPackets.Add(128);
                            }
                        }

                        specialPacketReceived.Reset();
                        if (specialPacketReceived.WaitOne(5000))
                        {
                            Assert.Fail("Something was received...");
                        }
                        else
                        {
                            Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Test completed");
                        }

                    }
                    else
                    {
                        Assert.Inconclusive("Please register a table preset before running the 'TableAPRinit' test.");
                    }
                }
                else
                {
                    // This message names the gene, mode and imager actually passed in, unlike the
                    // result scenarios whose message is fixed text.
                    Assert.Inconclusive("Please create the following workstation before running the 'TableAPRinit' test : (" + geneID + " ; " + mode + " ; " + imager + "). Set the table in digital configuration.");
                }
            }
            finally
            {
                MoverMock.Instance.setLazy(false);
                myAutomaticAnswersMap = new Dictionary<LinkedList<int>, Refresh>();
            }
        }

        /// <summary>
        /// Executes the test that:
        /// Preparation to a move request where the mover stays stationary, the move fails on MoverError
        /// </summary>
        /// <param name="statusToRestore">The status the mover should be in once the test is over</param>
        /// <param name="geneID">The id of the gene</param>
        /// <param name="mode">The Exam mode</param>
        /// <param name="imager">The id of the imager</param>
        private void checkErrorAPRInit(int statusToRestore, int geneID, int mode, int imager)
        {
            // Follows checkTimeoutAPRInit step for step up to the set position; the difference is
            // the ending: instead of a 3500 ms pause, the mock answers with sendAck(0xff) and lazy
            // mode is turned off at once.
            try
            {
                Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Loading context");
                if (PlatinumViewTestsInterface.Instance.loadContextSynchronously(geneID, mode, imager))
                {
                    Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Context loaded, loading table APR");
                    setPositionReceived.Reset();
                    statusReceived.Reset();
                    if (PlatinumViewTestsInterface.Instance.loadATableAPRFromTableService())
                    {
                        Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Table APR loading, lazy behavior...");
                        myAutomaticAnswersMap = new Dictionary<LinkedList<int>, Refresh>();
                        if (mode == 3)
                        {
                            LinkedList<int> positionReachToWaitFor = new LinkedList<int>();
                            positionReachToWaitFor.AddLast(8);
                            myAutomaticAnswersMap.Add(positionReachToWaitFor, () =>
                            {
                                MoverMock.Instance.sendAck(0);
                            });
                        }

                        MoverMock.Instance.setLazy(true);

                        // As in checkTimeoutAPRInit, the wait's result is not used and the status
                        // entry of the shared packet must be 7.
                        statusReceived.WaitOne(5000);
                        checkStatusReceived(7);
                        
                        Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Status received, setting APR status");
                        MoverMock.Instance.myTablePositions.moverStatus = 7;
                        MoverMock.Instance.sendAck(0);

                        if (!setPositionReceived.WaitOne(5000))
                        {
                            Assert.Fail("No set position received?!");
                        }

                        Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Set position received, sending error and turning off lazy behavior...");
                        // Reset before the error ack so that only the status sent in reaction to it
                        // is checked.
                        statusReceived.Reset();
                        // The 0xff ack goes out while the mock is still lazy; lazy mode is turned
                        // off only on the next line.
                        MoverMock.Instance.sendAck(0xff);
                        MoverMock.Instance.setLazy(false);

                        // 2000 ms for the status that follows the error ack, which must equal
                        // statusToRestore.
                        if (!statusReceived.WaitOne(2000))
                        {
                            Assert.Fail("Initial status not restored!");
                        }
                        else
                        {
                            checkStatusReceived(statusToRestore);
                            Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Right status restored");
                        }

                        lock (ExcludeLock)
                        {
                            toExcludeFromSpecialPackets = new HashSet<int>();
                            if (mode == 3)
                            {
                                toExcludeFromSpecialPackets.Add(8);
                                toExcludeFromSpecialPackets.Add(128);
                            }
                        }

                        specialPacketReceived.Reset();
                        if (specialPacketReceived.WaitOne(5000))
                        {
                            Assert.Fail("Something was received...");
                        }
                        else
                        {
                            Logs.Instance.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Test completed");
                        }

                    }
                    else
                    {
                        Assert.Inconclusive("Please register a table preset before running the 'TableAPRinit' test.");
                    }

                }
                else
                {
                    Assert.Inconclusive("Please create the following workstation before running the 'TableAPRinit' test : (" + geneID + " ; " + mode + " ; " + imager + "). Set the table in digital configuration.");
                }
            }
            finally
            {
                MoverMock.Instance.setLazy(false);
                myAutomaticAnswersMap = new Dictionary<LinkedList<int>, Refresh>();
            }
        }

        #endregion Tests CancellationInit

        #region CheckInitialConditions

        /// <summary>
        /// Called at the end of each test to initialize the next one with the desired test conditions
        /// </summary>
        /// <param name="init">The initial test conditions that must be prepared from a test to the next</param>
        private void initializeTest(InitialConditions init)
        {
            // Connection state is set first, because the device setup below runs only for the
            // devices that init leaves connected.
            connectToMover(init.moverConnected);
            connectToGenerator(init.generatorConnected);

            if (init.moverConnected)
            {
                // nextTablePresetResult(false) and resetMoveCommands prepare the mover and the
                // table service; the emergency button and suspension flags from init are copied
                // straight into the mock's table positions.
                mover.nextTablePresetResult(false);
                //tableAPR
                myTableService.resetMoveCommands();
                mover.myTablePositions.isEmergencyButtonPressed = init.emergencyButton;
                mover.myTablePositions.suspensionUsed = init.suspensionUsed;
            }

            if (init.generatorConnected)
            {
                // The generator simulator's next preset result takes its failure flag from init,
                // so a test can ask for the next preset to fail.
                GeneratorSimulator.Instance.nextGeneratorPresetResult(init.nextGeneratorPresetFailure);
            }
        }

        /// <summary>
        /// Passes only when a context is selected and its gene, imager and table mode all match;
        /// for example an expected (1, 3, 2) against a selected context whose imager is 4 fails
        /// with the wrong-selection message.
        /// </summary>
        private static void checkContextSelection(int gene, int mode, int imager)
        {
            ImagerExamID context = PlatinumViewTestsInterface.Instance.getSelectedContext();
            if (context != null)
            {
                if ((context.geneID != gene) || (context.myImager != imager) || (context.tableMode != mode))
                {
                    Assert.Fail("Wrong workstation selection!");
                }
            }
            else
            {
                // A null context gives a separate message from a mismatched one, so the two cases
                // can be told apart in the result.
                Assert.Fail("No workstation selectionned!");
            }
        }

        /// <summary>
        /// Opposite check: passes only when getSelectedContext returns null.
        /// </summary>
        private static void checkNoContextSelected()
        {
            ImagerExamID context = PlatinumViewTestsInterface.Instance.getSelectedContext();
            if (context != null)
            {
                Assert.Fail("A workstation is selected!");
            }
        }

        #endregion CheckInitialConditions

        /// <summary>
        /// Parses the shared packet under packetLocker so code taking the same lock cannot replace
        /// it mid-read. Byte 0 must be 0x36, byte 1 gives the size of the entry area, and entries
        /// are key/value byte pairs starting at index 2. For example [0x36, 4, 1, 5, 0, 7]: at i =
        /// 2 the key is 1 and is skipped, at i = 4 the key is 0, so the value at index 5, 7, is
        /// compared with required. The first key 0 ends the search; with none, the test fails.
        /// </summary>
        private void checkStatusReceived(int required)
        {
            lock (packetLocker)
            {
                Assert.IsNotNull(packet);
                Assert.AreEqual(0x36, packet.ElementAt(0)); //opcode = status

                // end counts bytes, not pairs, which is why the loop stops at end + 2 and steps by
                // 2; an end pointing past the packet makes ElementAt throw.
                int end = packet.ElementAt(1);
                int propNum;
                for (int i = 2; i < (end + 2); i += 2)
                {
                    if (packet.ElementAt(i) == 0) //if it is status
                    {
                        // TableTools.toInt32 is given the offset just after the key and a length
                        // of 1; Convert.ToUInt32 turns the int index into the unsigned offset it
                        // takes.
                        propNum = TableTools.toInt32(packet, Convert.ToUInt32(i + 1), 1);
                        Assert.AreEqual(propNum, required);
                        return;
                    }
                }

                Assert.Fail("No status found");
            }
        }

        /// <summary>
        /// Same parse as checkStatusReceived, but it looks for the entry whose key is 1 and
        /// compares its value with required; with the example packet [0x36, 4, 1, 5, 0, 7] it would
        /// read 5.
        /// </summary>
        private void checkImagerReceived(int required)
        {
            lock (packetLocker)
            {
                Assert.IsNotNull(packet);
                Assert.AreEqual(0x36, packet.ElementAt(0)); //opcode = status

                int end = packet.ElementAt(1);
                int propNum;
                for (int i = 2; i < (end + 2); i += 2)
                {
                    if (packet.ElementAt(i) == 1) //if it is imager
                    {
                        propNum = TableTools.toInt32(packet, Convert.ToUInt32(i + 1), 1);
                        Assert.AreEqual(propNum, required);
                        return;
                    }
                }

                Assert.Fail("No imager found");
            }
        }

        #region Tests handling methods

        /// <summary>
        /// Called at the end of a test execution
        /// Alllows to color the button of the correct color and set up the used configuration for the next test
        /// </summary>
        /// <param name="sender">The object that called the method (usually the thread)</param>
        /// <param name="e">The packedt containing input parameters from the thread (already processed in this implementation)</param>
        private void executeTestEnded(object sender, RunWorkerCompletedEventArgs e)
        {
            // e.Result is the TestResult the worker set; its button field holds the name of the
            // test button, resolved back to the control through mainLayout.FindName.
            TestResult result = (TestResult)e.Result;
            Button button = (Button)this.mainLayout.FindName(result.button);
            // Error takes priority over inconclusive: an error turns the button red and shows the
            // full exception message in statusLabel, an inconclusive result turns it white,
            // anything else green.
            if (result.Error != null)
            {
                this.statusLabel.Text = PlatinumTools.getEntireExceptionMessage(result.Error);
                button.Background = this.red;
            }
            else if (result.isInconclusive)
            {
                button.Background = this.white;
            }
            else
            {
                button.Background = this.green;
            }

            // The page is re-enabled and myTestsProcess gets an answer after every test, whether
            // testClicked started it or it came from the runAllClicked queue.
            this.IsEnabled = true;
            myTestsProcess.newAnswerReceived(0x00, true, true);
        }

        /// <summary>
        /// Called when a test button is clicked
        /// </summary>
        /// <param name="sender">The object that sent the event (here, a button)</param>
        /// <param name="e">The event arguments</param>
        private void testClicked(object sender, RoutedEventArgs e)
        {
            // statusLabel is cleared so a message from an earlier failure does not stay beside a
            // new run; the button's Name is the argument executeTest receives.
            this.statusLabel.Text = "";
            using (BackgroundWorker executeTestWorker = new BackgroundWorker())
            {
                executeTestWorker.DoWork += new DoWorkEventHandler(this.executeTest);
                executeTestWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(executeTestEnded);
                executeTestWorker.RunWorkerAsync(((Button)sender).Name);
            }
        }

        /// <summary>
        /// Called when "Executes all tests" button is clicked, 
        /// it calls the executeTest method of the parent page for each test button
        /// </summary>
        /// <param name="sender">The object that sent the event (here, the "Execute" button)</param>
        /// <param name="e">The event arguments</param>
        private void runAllClicked(object sender, RoutedEventArgs e)
        {
            // Buttons are queued depth-first in the order they appear under mainLayout, then
            // handed to myTestsProcess.executeCompositeCommands with a label naming this page; the
            // completion callback ignores its cancelled flag.
            Queue<PlatinumProcess.Execute> addedRecursively = new Queue<PlatinumProcess.Execute>();
            this.addRecursively(ref addedRecursively, this.mainLayout.Children);

            myTestsProcess.executeCompositeCommands(addedRecursively, "runAllClicked (MoverTests)", (bool cancelled) =>
            {
                
            });
        }

        /// <summary>
        /// Recursively adds the content of a list of panels (and test-Buttons in them) into a queue of lambada functions
        /// </summary>
        /// <param name="cmd">The queue tha must contain the commands</param>
        /// <param name="children">The panels to add recursively</param>
        private void addRecursively(ref Queue<PlatinumProcess.Execute> cmd, UIElementCollection children)
        {
            // A Button becomes one queued command, a Panel is searched again through its Children,
            // and any other element is skipped, so a Button nested inside a non-Panel element is
            // not queued.
            foreach (UIElement elmt in children)
            {
                if (elmt is Button)
                {
                    cmd.Enqueue(() =>
                    {
                        // Each command narrows the accepted answers to done before starting its
                        // own BackgroundWorker; RunWorkerAsync returns at once, so the test runs
                        // in the background while the command returns.
                        myTestsProcess.resetPossibleAnswers();
                        myTestsProcess.addPossibleAnswer(PlatinumProcess.Answers.done);
                        using (BackgroundWorker executeTestWorker = new BackgroundWorker())
                        {
                            executeTestWorker.DoWork += new DoWorkEventHandler(this.executeTest);
                            executeTestWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(executeTestEnded);
                            // elmt is the foreach variable, which C# scopes per iteration, so each
                            // queued lambda starts the test of its own button rather than the last
                            // one visited.
                            executeTestWorker.RunWorkerAsync(((Button)elmt).Name);
                        }
                    });
                }
                else if (elmt is Panel)
                {
                    Panel grp = (Panel)elmt;
                    this.addRecursively(ref cmd, grp.Children);
                }
            }
        }

        #endregion
    }
}
