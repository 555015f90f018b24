/*
 * Drives a step-by-step tomography acquisition test from a WPF page, converting the operator's
 * total sweep angle, table-object distance and image count into a list of focal/column/tube
 * positions. Start builds a queue of steps that the shared PlatinumProcess runs in order. Each
 * step first resets and registers the answer codes it accepts, then sends a table command. Table
 * and generator service events are posted back through the page dispatcher as those answer codes,
 * which the following step reads with getAnswer. stopExam is the single teardown path, used by the
 * constructor, failures, the Stop and Back buttons and the last queued step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.ServiceProcess;
using System.Runtime.Remoting;
using System.Windows.Threading;


namespace PlatinumView
{
    /// <summary>
    /// Pairs a drawn Line with its index.
    /// </summary>
    public class SliceLine
    {
        public UInt32 lineIndex;
        public Line line;

        public SliceLine(Line l, UInt32 index)
        {
            lineIndex = index;
            line = l;
        }
    }

    /// <summary>
    /// Logique d'interaction pour TomosTests.xaml
    /// </summary>
    public partial class TomosTests : Page
    {
        /// <summary>
        /// Parameterless delegate type used to wrap the anonymous handlers, since
        /// Dispatcher.BeginInvoke takes a Delegate rather than a bare anonymous method.
        /// </summary>
        private delegate void Refresh();

        /// <summary>
        /// Process object that runs the queued steps and records the answer codes that arrive; the
        /// service events below feed it.
        /// </summary>
        PlatinumProcess myMainProcess = new PlatinumProcess(true);
        App myApp = (App)Application.Current;
        TableService myTableManager = TableService.Instance;
        GeneratorService myGeneratorService = GeneratorService.Instance;
        Logs myLogs = Logs.Instance;
        HashSet<AxisPositions> currentPosition; //last position to be sent, possible to resend it to reload in current position if the hardware was moved

        /// <summary>
        /// Handlers are attached before stopExam runs, so the page starts with Start enabled, Stop
        /// and Reload disabled, and table movement restrictions cleared.
        /// </summary>
        public TomosTests()
        {
            InitializeComponent();

            myTableManager.TableAPRCancelled += tableAPRCancelled;
            myTableManager.TableAPRSucceeded += tableAPREnded;
            myTableManager.TableAPRModified += tableAPRModified;
            myTableManager.SocketConnexionFailed += tableConnexionLost;
            // Both a failed socket and a socket that is reopening are reported as the same answer
            // code, 19, so either one reaches the process as a lost connection.
            myTableManager.SocketIsOpening += tableConnexionLost;
            myTableManager.TableAckReceived += ackReceived;

            myGeneratorService.XRaysEnded += exposureDone;
            myGeneratorService.GeneratorHardwareCommunicationsFailed += generatorCommunicationsLost;
            // As on the table side, a failure and a reopening both post answer code 65.
            myGeneratorService.GeneratorHardwareCommunicationsOpening += generatorCommunicationsLost;

            stopExam();
        }

        void tableAPRCancelled(Object sender, EventArgs e)
        {
            // The answer is posted to the page's dispatcher, so newAnswerReceived always runs on
            // the UI thread. Posts at the same priority run in the order they were made.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Refresh(delegate()
            {
                    myMainProcess.newAnswerReceived(36, true);
            }));
        }

        void tableAPRModified(Object sender, EventArgs e)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Refresh(delegate()
            {
                myMainProcess.newAnswerReceived(66, true);
            }));
        }

        void ackReceived(Object sender, EventArgs e)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Refresh(delegate()
            {
                myMainProcess.newAnswerReceived(23, true);
            }));
        }

        void tableAPREnded(Object sender, BoolEventArgs e)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Refresh(delegate()
            {
                // The event's boolean picks the code: true posts 24 and false posts 25. The queued
                // steps only treat getAnswer(24) as success.
                if (e.myParam) myMainProcess.newAnswerReceived(24, true);
                else myMainProcess.newAnswerReceived(25, true);
            }));
        }

        void tableConnexionLost(Object sender, EventArgs e)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Refresh(delegate()
            {
                myMainProcess.newAnswerReceived(19, true);
            }));
        }

        void exposureDone(Object sender, EventArgs e)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Refresh(delegate()
            {
                myMainProcess.newAnswerReceived(57, true);
            }));
        }

        /// <summary>
        /// Like the other handlers, this one posts through the dispatcher.
        /// </summary>
        void generatorCommunicationsLost(Object sender, EventArgs e)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Refresh(delegate()
            {
                this.myMainProcess.newAnswerReceived(65, true);
            }));
        }


        /// <summary>
        /// Default instructions shown when idle. stopExam and startProcedure both restore this
        /// text.
        /// </summary>
        private void resetStatusLabel()
        {
            statusLabel.Text = "Please set the column to the correct position, and the tube to 0°."
                + Environment.NewLine + "Set generator exposure settings (disable AEC, and the Duet RAD protocols for this test) before to start the exam.";
        }

        private void examFailed(string message)
        {
            // stopExam resets the status label, so the failure message must be written after it or
            // it would be overwritten.
            stopExam();
            statusLabel.Text = message;
        }

        private void startProcedure(object sender, RoutedEventArgs e)
        {
            resetStatusLabel();

            // Both connections are checked before the inputs are parsed, so a missing connection
            // is reported even when the fields are empty.
            if (myTableManager.isProcessConnectionInitiated() && myGeneratorService.isHardwareConnectionInitiated())
            {
                if (!String.IsNullOrEmpty(angleField.Text) && !String.IsNullOrEmpty(todField.Text) && !String.IsNullOrEmpty(nbImagesField.Text))
                {
                    try
                    {
                        // Convert.ToUInt16 throws FormatException on text that is not a number and
                        // OverflowException on values above 65535. Both are caught below with the
                        // same message, and the range checks throw FormatException to reach it.
                        UInt16 angle = Convert.ToUInt16(angleField.Text);
                        // The sweep angle must be 10 to 80 inclusive. For example, "5" or "90"
                        // both end in the same "valid values" message as non-numeric text.
                        if (angle < 10 || angle > 80) throw new FormatException();

                        UInt16 tod = Convert.ToUInt16(todField.Text);
                        if (tod > 1000) throw new FormatException();

                        UInt16 nbImages = Convert.ToUInt16(nbImagesField.Text);
                        if (nbImages == 0) throw new FormatException();

                        // Buttons change only after all three values pass, so rejected input
                        // leaves the page as it was.
                        reloadButton.IsEnabled = false;
                        startButton.IsEnabled = false;
                        stopButton.IsEnabled = true;

                        // Positions are computed once, from the table position read at this
                        // moment, and every queued step below closes over this same list.
                        LinkedList<TableConfiguration> positions = getPositionsSet(angle, tod, nbImages);
                        Queue<PlatinumProcess.Execute> cq = new Queue<PlatinumProcess.Execute>();

                        /*
                         * Preparation
                         */
                        cq.Enqueue(() =>
                        {
                            // Marks the application as busy until stopExam clears the flag. Only
                            // answer code 23, posted by the table acknowledgement handler, is
                            // accepted for the command this step sends.
                            myApp.isProcessingSomething = true;
                            statusLabel.Text = "Disabling manual movements...";

                            myMainProcess.resetPossibleAnswers();
                            myMainProcess.addPossibleAnswer(23);


                            // Every flag the shown code knows of is set, so all manual axis
                            // movements are blocked while the exam runs. stopExam sends a new
                            // instance with none of these set.
                            MovementsForbidden mf = new MovementsForbidden();
                            mf.tubeForbidden = true;
                            mf.colLongForbidden = true;
                            mf.compressionForbidden = true;
                            mf.cassetteEjectForbidden = true;
                            mf.colCrossForbidden = true;
                            mf.columnForbidden = true;
                            mf.detEjectForbidden = true;
                            mf.detRotateForbidden = true;
                            mf.focalForbidden = true;
                            mf.gridEjectForbidden = true;
                            mf.irisForbidden = true;
                            mf.lifterForbidden = true;
                            mf.longPanelForbidden = true;
                            mf.tiltingForbidden = true;
                            mf.transPanelForbidden = true;

                            myTableManager.forbidTableMovements(mf);
                        });

                        cq.Enqueue(() =>
                        {
                            statusLabel.Text = "Checking if first and last positions are correct...";
                            // The first and last positions are tried before any exposure so that
                            // an unreachable extreme of the sweep fails the exam early. Codes 24,
                            // 25, 66, 36 and 19 cover success, failure, modification, cancellation
                            // and connection loss as posted by the table handlers.
                            HashSet<AxisPositions> positionHashSet = PlatinumTools.getPositionHashset(positions.First());
                            myMainProcess.resetPossibleAnswers();
                            myMainProcess.addPossibleAnswer(24);
                            myMainProcess.addPossibleAnswer(25);
                            myMainProcess.addPossibleAnswer(66);
                            myMainProcess.addPossibleAnswer(36);
                            myMainProcess.addPossibleAnswer(19);

                            myTableManager.setAPR(positionHashSet.ToArray());
                        });
                        cq.Enqueue(() =>
                        {
                            // Reads the answer to the first-position move sent by the previous
                            // step. Anything other than 24 ends the exam.
                            if (myMainProcess.getAnswer(24))
                            {
                                HashSet<AxisPositions> positionHashSetBis = PlatinumTools.getPositionHashset(positions.Last());
                                myMainProcess.resetPossibleAnswers();
                                myMainProcess.addPossibleAnswer(24);
                                myMainProcess.addPossibleAnswer(25);
                                myMainProcess.addPossibleAnswer(36);
                                myMainProcess.addPossibleAnswer(66);
                                myMainProcess.addPossibleAnswer(19);
                                // This check also accepts 65, the generator connection code, which
                                // the first-position check does not.
                                myMainProcess.addPossibleAnswer(65);

                                myTableManager.setAPR(positionHashSetBis.ToArray());
                            }
                            else
                            {
                                examFailed("Unable to reach first position, please retry with different settings...");
                            }
                        });

                        cq.Enqueue(() =>
                        {
                            if (myMainProcess.getAnswer(24))
                            {
                                // Reload becomes usable only once both extremes are confirmed. A
                                // new log file is opened here, so it holds only exams that passed
                                // both checks.
                                reloadButton.IsEnabled = true;
                                myLogs.newTomosFile();
                                myTableManager.allowMoveSimulationWhenPrepPressed(true);
                                // This step sends no hardware command and calls next() directly.
                                myMainProcess.next();
                            }
                            else
                            {
                                examFailed("Unable to reach last position, please retry with different settings...");
                            }
                        });

                        /*
                         * Images processing
                         */
                        for (int i = 0; i < positions.Count(); i++)
                        {
                            // The loop variable is copied because C# for-loop closures share one
                            // variable. Without the copy, every step would read i after the loop,
                            // equal to positions.Count().
                            int currentNb = i;

                            cq.Enqueue(() =>
                            {
                                statusLabel.Text = "Sending position " + (currentNb + 1) + "/" + positions.Count() + "...";
                                TableConfiguration currentConf = positions.ElementAt(currentNb);
                                Console.WriteLine("Loading focal = " + currentConf.focal);

                                // Stored in the field so reloadLastPosition can resend the
                                // position if the hardware is moved during the exposure.
                                currentPosition = PlatinumTools.getPositionHashset(currentConf);
                                myMainProcess.resetPossibleAnswers();
                                myMainProcess.addPossibleAnswer(24);

                                // Exposure preparation is blocked while the table moves to the
                                // position and is released by the next step, after the move is
                                // answered.
                                myTableManager.forbidExamsPrepPressTomo(true);

                                myTableManager.setAPR(currentPosition.ToArray());
                            });

                            cq.Enqueue(() =>
                            {
                                // Only code 57, posted when the generator reports X-rays ended,
                                // lets the sequence continue past this exposure.
                                myTableManager.resetMoveCommands();
                                myTableManager.forbidExamsPrepPressTomo(false);
                                statusLabel.Text = "Please process the exposure " + (currentNb + 1) + "/" + positions.Count() + "...";
                                //set possible answers for the hardware
                                myMainProcess.resetPossibleAnswers();
                                myMainProcess.addPossibleAnswer(57);
                            });

                            cq.Enqueue(() =>
                            {
                                // Logged with a 1-based index, so image 1 of N is logged as 1.
                                myLogs.writeCurrentTomosInfos(Convert.ToUInt16(currentNb + 1));
                                myMainProcess.next();
                            });
                        }

                        /*
                         * Final cleaning
                         */
                        cq.Enqueue(() =>
                        {
                            // Teardown is itself the last queued step, so a successful run ends in
                            // the same state as Stop.
                            stopExam();
                        });

                        // Starts the queue. The completion callback is empty, so stopping depends
                        // on the last step or on the Stop and Back buttons.
                        myMainProcess.executeCompositeCommands(cq, "startProcedure (TomosTests)", (bool cancelled) =>
                        {
                        });
                    }
                    catch (FormatException)
                    {
                        statusLabel.Text = "Please fill with valid values...";
                    }
                    catch (OverflowException)
                    {
                        statusLabel.Text = "Please fill with valid values...";
                    }
                }
                else
                {
                    statusLabel.Text = "Please fill each required field before to start the exam...";
                }
            }
            else
            {
                statusLabel.Text = "Please open table and generator communications before processing this exam...";
            }
        }

        /// <summary>
        /// Produces nbImages positions, starting at +half the angle and stepping down by
        /// (totalAngle + 1) / nbImages. For 20° and 5 images: half = 10, step = 21 / 5 = 4.2,
        /// giving tube angles 10, 5.8, 1.6, -2.6 and -6.8.
        /// </summary>
        private LinkedList<TableConfiguration> getPositionsSet(UInt16 totalAngle, UInt16 tod, UInt16 nbImages)
        {
            TablePositions conf = myTableManager.getCurrentTablePositions();
            // Raw axis positions are divided by their unit factor to get working values. Focal is
            // reused unchanged for every position.
            double focal = conf.focal.axisPosition / (conf.focal.unit.myMultiplyFactor);
            double currentColumn = conf.Column.axisPosition / (conf.Column.unit.myMultiplyFactor);
            double halfAngle = Convert.ToDouble(totalAngle) / 2;
            double angleSlots = Convert.ToDouble(totalAngle + 1) / Convert.ToDouble(nbImages);

            LinkedList<TableConfiguration> positions = new LinkedList<TableConfiguration>();

            for (int i = 0; i < nbImages; i++)
            {
                double currentAngle = halfAngle - (angleSlots * i);

                double angleFromCenter = 90 - Math.Abs(currentAngle);
                // These two subtractions cancel out, so the tangent is taken of |currentAngle|
                // itself.
                double angleFromSingleCone = 90 - angleFromCenter;
                double tangente = Math.Tan(PlatinumTools.degreesToRadians(angleFromSingleCone));
                // Column shift = tan(|angle|) × (focal − distanceST setting − tod). For example,
                // at 10° with that distance equal to 500, the shift is 0.1763 × 500 ≈ 88.2.
                double deltaColumn = tangente * (focal - Convert.ToDouble(myApp.settings.distanceST) - tod);

                double newColumn;
                // Positive angles move the column down by the shift and others move it up. At
                // exactly 0°, the tangent is 0 and the column stays where it is.
                if (currentAngle > 0)
                {
                    newColumn = currentColumn - deltaColumn;
                }
                else
                {
                    newColumn = currentColumn + deltaColumn;
                }

                TableConfiguration position = new TableConfiguration();
                // All three values are rounded to one decimal before they are sent.
                position.focal = Math.Round(focal, 1);
                position.column = Math.Round(newColumn, 1);
                position.tube = Math.Round(currentAngle, 1);
                positions.AddLast(position);
            }

            return positions;
        }

        private void reloadLastPosition(object sender, RoutedEventArgs e)
        {
            // currentPosition stays null until the first position step of an exam has run, so
            // Reload does nothing before then.
            if (currentPosition != null)
            {
                myTableManager.setAPR(currentPosition.ToArray());
            }
        }

        private void pageLoaded(object sender, RoutedEventArgs e)
        {
        }

        private void stopProcedure(object sender, RoutedEventArgs e)
        {
            stopExam();
        }

        /// <summary>
        /// Safe to call when nothing is running, as the constructor does. It ends the process,
        /// releases the prep-press restrictions and sends an empty movement restriction so manual
        /// movements are allowed again.
        /// </summary>
        private void stopExam()
        {
            resetStatusLabel();
            reloadButton.IsEnabled = false;
            startButton.IsEnabled = true;
            stopButton.IsEnabled = false;
            myApp.isProcessingSomething = false;
            myMainProcess.endOfProcess();

            myTableManager.forbidExamsPrepPressTomo(false);
            myTableManager.allowMoveSimulationWhenPrepPressed(false);

            MovementsForbidden mf = new MovementsForbidden();
            myTableManager.forbidTableMovements(mf);
        }

        private void backClicked(object sender, RoutedEventArgs e)
        {
            // The exam is stopped before leaving, so table restrictions do not persist after the
            // page is closed.
            stopExam();
            myApp.getMainWindow().ShowAdminFrame();
        }
    }
}
