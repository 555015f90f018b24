/*
 * Turns device events into three outputs: numeric answers for myProcessManager, packets sent
 * through myRennotoProtocol, and events for listeners. The device events cover generator exposure
 * time, status and errors, detector presence and position, mover and imager status, and table
 * acknowledgements. Generator data is cached in previousExosureTime, previousGeneratorStatus and
 * myLastGeneratorInformation, so a packet goes out only when a value has changed and both halves
 * are known. startTomographyExam builds a queue of steps that mySocketProcessManager runs in
 * order. In it, each step declares the answer codes it will accept, and the following step reads
 * which code arrived to continue, cancel through an inner process, or download the tomos file.
 * tomoRunning is set while that sequence runs, and cancelTomography reads it to decide whether
 * there is anything to interrupt.
 */
using System;
using System.Windows;
using System.Net.Sockets;
using System.Collections.Generic;
using MathNet.Numerics.LinearAlgebra.Single;

namespace PlatinumView
{
    public partial class TableService
    {
        /// <summary>
        /// Works out the effective exposure time, caches it when it changes, and sends the combined
        /// generator record only when the time changed and both exposure time and generator status
        /// are known.
        /// </summary>
        private void updateGeneratorExposureTime(Object sender, ObjectEventArgs<RadioSettingsUpdates> e)
        {
            bool shouldNotifyTables = false;
            double exposureTime = e.myParam.ms;
            // With the AEC_ODMA technique the configured backup time replaces the event's ms
            // value. For example, an AECFixedBackupTime setting of "200" yields 200 whatever
            // e.myParam.ms holds.
            if (e.myParam.ExposureTechnic.Equals("AEC_ODMA"))
            {
                exposureTime = Convert.ToDouble(myApp.settings.AECFixedBackupTime);
            }
            // The nullable comparison makes the first call always count as a change, because a
            // null previous time never equals a value.
            if (this.previousExosureTime == null || this.previousExosureTime != exposureTime)
            {
                this.previousExosureTime = exposureTime;
                shouldNotifyTables = true;

                // The combined record needs a status as well. Until sendGeneratorStatus has stored
                // one, only the time is cached, and no packet goes out while
                // myLastGeneratorInformation is still null.
                if (previousGeneratorStatus != null)
                {
                    // lastPreparationButtonPressed is read only when the record is rebuilt, so a
                    // change to that flag alone does not refresh the record.
                    myLastGeneratorInformation = new WSGeneratorInformation(Convert.ToDouble(this.previousExosureTime), Convert.ToByte(this.previousGeneratorStatus), this.lastPreparationButtonPressed);
                }
            }
            if (isAllowedToInitiateWSPacket() && myRennotoProtocol != null && e.myParam != null)
            {
                // A repeated, unchanged exposure time leaves shouldNotifyTables false, so
                // identical values never produce duplicate packets.
                if (shouldNotifyTables && myLastGeneratorInformation != null)
                {
                    myRennotoProtocol.sendGeneratorInformation(myLastGeneratorInformation.exposureTime, myLastGeneratorInformation.generatorStatus, myLastGeneratorInformation.prepPressed);
                }
            }
        }

        /// <summary>
        /// Mirrors updateGeneratorExposureTime for the status half of the record. A new status is
        /// cached, and the record is rebuilt only once an exposure time is already known.
        /// </summary>
        private void sendGeneratorStatus(byte status)
        {
            bool shouldNotifyTables = false;
            if (this.previousGeneratorStatus == null || this.previousGeneratorStatus != status)
            {
                this.previousGeneratorStatus = status;
                shouldNotifyTables = true;

                if (previousExosureTime != null)
                {
                    myLastGeneratorInformation = new WSGeneratorInformation(Convert.ToDouble(this.previousExosureTime), Convert.ToByte(this.previousGeneratorStatus), this.lastPreparationButtonPressed);
                }
            }
            // This is sent only when the WS side is reachable and the table is active. A change
            // that arrives while that gate is closed is still cached, but it is not sent again
            // later unless the status changes once more.
            if (isAllowedToInitiateWSPacket() && myRennotoProtocol != null)
            {
                if (shouldNotifyTables && myLastGeneratorInformation != null)
                {
                    myRennotoProtocol.sendGeneratorInformation(myLastGeneratorInformation.exposureTime, myLastGeneratorInformation.generatorStatus, myLastGeneratorInformation.prepPressed);
                }
            }
        }

        /// <summary>
        /// A change in generator communications only triggers a recomputation of the DRX generator
        /// status from the current flags.
        /// </summary>
        private void generatorCommunicationsChanged(Object sender, System.EventArgs e)
        {
            this.updateDRXGeneratorStatus();
        }

        /// <summary>
        /// Forwards every generator error text to the WS side when it is reachable. Latching errors
        /// also set latchingErrorDisplayed, which stays set until latchingErrorIsReset clears it.
        /// </summary>
        public void generatorIsInError(Object sender, GeneratorErrorArgs e)
        {
            if (isAllowedToInitiateWSPacket() && myRennotoProtocol != null)
            {
                myRennotoProtocol.sendGeneratorErrorMessage(e.message);
            }
            if (e.latching)
            {
                latchingErrorDisplayed = true;
                this.updateDRXGeneratorStatus();
            }
        }

        /// <summary>
        /// Reports answer 77. Step seven of the tomography sequence waits for this code after prep
        /// press is unblocked.
        /// </summary>
        private void XRStarted(Object sender, EventArgs e)
        {
            myProcessManager.newAnswerReceived(77);
        }

        /// <summary>
        /// Clears the latching flag set by generatorIsInError and recomputes the DRX status so the
        /// change takes effect.
        /// </summary>
        public void latchingErrorIsReset(Object sender, System.EventArgs e)
        {
            latchingErrorDisplayed = false;
            this.updateDRXGeneratorStatus();
        }

        /// <summary>
        /// Null statuses are ignored, so lastRealGeneratorStatus keeps its previous value and no
        /// recomputation happens.
        /// </summary>
        private void updateGeneratorStatus(Object sender, ObjectEventArgs<byte?> e)
        {
            if (e.myParam != null)
            {
                lastRealGeneratorStatus = e.myParam;
                this.updateDRXGeneratorStatus();
            }
        }

        /// <summary>
        /// Stores the presence and raises DetectorSupportPresenceChanged only when the value
        /// differs from the stored one. While the stored presence is null, any value counts as a
        /// change. getAnswer is not read here.
        /// </summary>
        public void detectorPresenceChanged(bool present, bool getAnswer)
        {
            if (this.myDetectorInformation.presence == null || this.myDetectorInformation.presence != present)
            {
                this.myDetectorInformation.presence = present;
                if (DetectorSupportPresenceChanged != null)
                {
                    DetectorSupportPresenceChanged(this, new BoolEventArgs(present));
                }
            }
        }

        /// <summary>
        /// Stores a changed support position, reports a process answer for positions 0 and 1, and
        /// then notifies listeners.
        /// </summary>
        public void detectorSupportPositionChanged(int position, bool getAnswer)
        {
            if (this.myDetectorInformation.position == null || this.myDetectorInformation.position != position)
            {
                this.myDetectorInformation.position = position;
                // Position 0 reports answer 89 and position 1 reports answer 90. Any other
                // position is still stored and announced, but it gives no answer to the process
                // manager.
                if (this.myDetectorInformation.position == 0)
                {
                    myProcessManager.newAnswerReceived(89);
                }
                else if (this.myDetectorInformation.position == 1)
                {
                    myProcessManager.newAnswerReceived(90);
                }

                if (DetectorSupportPositionChanged != null)
                {
                    DetectorSupportPositionChanged(this, new IntEventArgs(position));
                }
            }
        }

        public DetectorInformation getDetectorInformation()
        {
            return this.myDetectorInformation;
        }

        /// <summary>
        /// Orientation and position requests are passed straight to myProtocol without checking or
        /// caching. Updates come back later through detectorSupportPositionChanged.
        /// </summary>
        public void setDetectorOrientation(int orientation)
        {
            myProtocol.setDetectorOrientation(orientation);
        }

        public void setDetectorPosition(int position)
        {
            myProtocol.setDetectorPosition(position);
        }

        /// <summary>
        /// During the startup sequence the status is recorded only as initialMoverStatus and answer
        /// 26 is reported. The early return leaves currentMoverStatus and its listeners untouched.
        /// </summary>
        private void moverStatusChanged(object sender, IntEventArgs status, bool getAnswer)
        {
            if (isSendingStartupSequence)
            {
                this.initialMoverStatus = Convert.ToUInt16(status.myParam);
                myProcessManager.newAnswerReceived(26);
                return;
            }

            // Listeners hear about the status only when it differs from currentMoverStatus. That
            // stored value decides which tomography branch startTomographyExam and
            // genericTomoError take, namely 5 or 10.
            if (this.currentMoverStatus == null || this.currentMoverStatus != Convert.ToUInt16(status.myParam))
            {
                this.currentMoverStatus = Convert.ToUInt16(status.myParam);
                if (moverStatusReceivedHandlers != null)
                {
                    moverStatusReceivedHandlers(this, status);
                }
            }

            // Unlike the listener notification, the derived answer is reported on every call, even
            // for a repeated status. When getAnswer is true the extra false argument is passed.
            int answer = TableTools.getMoverStatusAnswer(Convert.ToUInt16(status.myParam));
            if (getAnswer)
            {
                myProcessManager.newAnswerReceived(answer, false);
            }
            else
            {
                myProcessManager.newAnswerReceived(answer);
            }
        }

        /// <summary>
        /// The simulated path skips answer 67 and the MachineType check. It processes the type
        /// whenever it differs from the current one.
        /// </summary>
        public void imagerStatusChangedSimulated(int type)
        {
            if (this.currentImagerType == null || this.currentImagerType != type)
            {
                this.processImagerData(type);
            }
        }

        private void tomosFileCreated(Object sender, EventArgs e)
        {
            myProcessManager.newAnswerReceived(76);
        }

        /// <summary>
        /// Answer 67 is always reported first. The type is then processed the first time one
        /// arrives, and later changes are processed only when MachineType is 2, so other machine
        /// types keep their first imager type.
        /// </summary>
        private void imagerStatusChanged(object sender, IntEventArgs type, bool getAnswer)
        {
            if (getAnswer)
            {
                myProcessManager.newAnswerReceived(67, false);
            }
            else
            {
                myProcessManager.newAnswerReceived(67);
            }

            if (this.currentImagerType == null || (this.currentImagerType != type.myParam && Convert.ToUInt16(myApp.settings.MachineType) == 2))
            {
                processImagerData(type.myParam);
            }
        }

        /// <summary>
        /// Stores the type, tells the WS side whether the wireless detector is selected, and
        /// notifies listeners.
        /// </summary>
        private void processImagerData(int type)
        {
            this.currentImagerType = Convert.ToUInt16(type);
            if (isAllowedToInitiateWSPacket() && myRennotoProtocol != null)
            {
                // Only type 2 counts as wireless. Type 2 sends selectWirelessDetector(true), and
                // type 1 sends false.
                bool isWireless = this.currentImagerType == 2;
                myRennotoProtocol.selectWirelessDetector(isWireless);
            }
            if (imagerTypeReceivedHandlers != null)
            {
                imagerTypeReceivedHandlers(this, new IntEventArgs(type));
            }
        }

        /// <summary>
        /// Reports answer 0 with both flags true. Step three of the tomography sequence waits for
        /// this code once the table has acknowledged.
        /// </summary>
        private void nextAnswerReceived(Object sender, System.EventArgs ca)
        {
            myProcessManager.newAnswerReceived(0, true, true);
        }

        /// <summary>
        /// TableAnswered fires once per waiting period. After inWaitingState is cleared, further
        /// calls do nothing until it is set true again.
        /// </summary>
        private void tableIsAvailable(Object sender, System.EventArgs ca)
        {
            if (inWaitingState)
            {
                inWaitingState = false;
                if (TableAnswered != null)
                {
                    TableAnswered(this, new BoolEventArgs(true));
                }
            }
        }

        /// <summary>
        /// Answer 23 is the acknowledgement that step two of the tomography sequence accepts.
        /// TableAckReceived is raised for every ack.
        /// </summary>
        private void ackReceived(Object sender, System.EventArgs ca)
        {
            myProcessManager.newAnswerReceived(23, false);
            if (TableAckReceived != null)
            {
                TableAckReceived(this, new System.EventArgs());
            }
        }

        /// <summary>
        /// A critical table warning cancels a running tomography (ProtocolImplementation.TomographyCancelled).
        /// </summary>
        private void tableCancelsTomography(object sender, EventArgs e)
        {
            // Passing false interrupts the running socket process instead of going through the HMI
            // cancel path.
            cancelTomography(false);
        }

        /// <summary>
        /// Does nothing unless a tomography sequence is running. startNewExam chooses between
        /// cancelling the last HMI query and interrupting mySocketProcessManager, whose completion
        /// callback then runs.
        /// </summary>
        public void cancelTomography(bool startNewExam)
        {
            if (tomoRunning)
            {
                if (startNewExam)
                {
                    HMICancelledLastQuery();
                }
                else
                {
                    mySocketProcessManager.interruptProcess();
                }
            }
        }

        /// <summary>
        /// The reported error code depends on the stored mover status: ET180 for 10 and ET72 for 5.
        /// Any other status raises nothing.
        /// </summary>
        private void genericTomoError()
        {
            if (currentMoverStatus == 10)
            {
                if (tableErrorHandlers != null)
                {
                    tableErrorHandlers(this, new StringEventArgs("ET180 : " + myApp.myLanguageSettings.traductions.tableError180));
                }
            }
            else if (currentMoverStatus == 5)
            {
                if (tableErrorHandlers != null)
                {
                    tableErrorHandlers(this, new StringEventArgs("ET72 : " + myApp.myLanguageSettings.traductions.tableError72));
                }
            }
        }

        /// <summary>
        /// Validates the tomosynthesis settings before a status-10 exam. Each missing argument is
        /// logged and then thrown, so lastTomosUISettings is replaced only when every check passes.
        /// </summary>
        private void checkTomosynthesisExamTypeConstraints(int? tomosynthesisExamType, bool? hasMetal, UnitValue thickness)
        {
            if (tomosynthesisExamType == null)
            {
                myLogs.addLogEntry("Tomosynthesis exam type not set!", EventTypes.error);
                throw new Exception("Tomosynthesis exam type not set!");
            }
            if (hasMetal == null)
            {
                myLogs.addLogEntry("Tomosynthesis : has metal option not set!", EventTypes.error);
                throw new Exception("Tomosynthesis metal option not set!");
            }
            if (thickness == null)
            {
                myLogs.addLogEntry("Tomosynthesis : thickness not set!", EventTypes.error);
                throw new Exception("Tomosynthesis thickness not set!");
            }
            // A reference calibration also requires that kVp be accepted by isMultiple against
            // kvStep and that the collimator be in automatic mode. Otherwise it is logged with
            // both values and rejected.
            if (tomosynthesisExamType == PlatinumIDs.TomosExamTypes.ReferenceCalibration)
            {
                if (!PlatinumTools.isMultiple(CorrespondanceTables.Instance.lastRadioParameters.kVp, myApp.tomosSettings.kvStep) || isInCollimatorAutoMode == false)
                {
                    myLogs.addLogEntry("Unable to process the tomos reference calibration : incorrect kV (" + CorrespondanceTables.Instance.lastRadioParameters.kVp + " with kvStep = " + myApp.tomosSettings.kvStep + ") or collimator in manual mode!", EventTypes.error);
                    throw new Exception("Unable to process the tomos reference calibration");
                }
            }
            lastTomosUISettings = new UITomosSettings(Convert.ToInt32(tomosynthesisExamType), Convert.ToBoolean(hasMetal), thickness);
        }

        /// <summary>
        /// Runs only when the mover status is 5 or 10. With startExam true it queues the full
        /// interactive sequence. With startExam false it only sends the exam parameters to the
        /// table, without a final true flag. Any exception is logged and not rethrown.
        /// </summary>
        public void startTomographyExam(int NbSlices, int ScanAngle, int ScanSpeed, int StepInterval, int TOD, UnitValue focalValue, bool startExam, int? tomosynthesisExamType, bool? hasMetal, UnitValue thickness)
        {
            try
            {
                // With any other mover status, including null, the call does nothing and no error
                // is raised.
                if (currentMoverStatus == 5 || currentMoverStatus == 10)
                {
                    if (startExam)
                    {
                        Queue<PlatinumProcess.Execute> commandsQueue = new Queue<PlatinumProcess.Execute>();

                        // Step one marks the exam as running, blocks prep press and notifies
                        // listeners. For status 10 it also validates the settings and deletes
                        // tomos.txt on the FTP axis controller before the exam starts.
                        commandsQueue.Enqueue(delegate
                        {
                            mySocketProcessManager.resetPossibleAnswers();
                            tomoRunning = true;
                            forbidExamsPrepPressTomo(true);
                            if (tomographyExamStartedHandlers != null)
                            {
                                tomographyExamStartedHandlers(this, new EventArgs());
                            }
                            if (currentMoverStatus == 10)
                            {
                                try
                                {
                                    this.checkTomosynthesisExamTypeConstraints(tomosynthesisExamType, hasMetal, thickness);
                                    //Delete file after to avoid error during file creation at start and not during tomo
                                    PlatinumTools.deleteFTPFile("tomos.txt", myApp.settings.FTPaxisControllerIP, Convert.ToUInt16(myApp.settings.FTPaxisControllerPort), myApp.settings.FTPaxisControllerLogin, myApp.settings.FTPaxisControllerPassword, Convert.ToBoolean(myApp.settings.FTPaxisControllerPassive), Convert.ToBoolean(myApp.settings.FTPaxisControllerUsesSSL));
                                    //Deconnexion après suppression du fichier : permet de mettre à jour l'opendir lié au répertoire du FTP
                                    PlatinumTools.closeFTPConnection(myApp.settings.FTPaxisControllerIP, Convert.ToUInt16(myApp.settings.FTPaxisControllerPort), myApp.settings.FTPaxisControllerLogin, myApp.settings.FTPaxisControllerPassword, Convert.ToBoolean(myApp.settings.FTPaxisControllerPassive), Convert.ToBoolean(myApp.settings.FTPaxisControllerUsesSSL));
                                    // This step waits for no table answer, so it must advance the
                                    // queue itself.
                                    mySocketProcessManager.next();
                                }
                                catch (Exception ex)
                                {
                                    //Some errors can occur when deleting/disconnecting ftp file
                                    Console.WriteLine(PlatinumTools.getEntireExceptionMessage(ex));
                                    // Validation exceptions from
                                    // checkTomosynthesisExamTypeConstraints land here as well, so
                                    // invalid settings end the process with the status-10 error
                                    // instead of reaching the outer catch.
                                    genericTomoError();
                                    mySocketProcessManager.endOfProcess();
                                }
                            }
                            else
                            {
                                mySocketProcessManager.next();
                            }
                        });

                        // Step two sends the exam to the table and then waits for either the ack
                        // (23) or answer 1.
                        commandsQueue.Enqueue(delegate
                        {
                            mySocketProcessManager.resetPossibleAnswers();
                            mySocketProcessManager.addPossibleAnswer(23);
                            mySocketProcessManager.addPossibleAnswer(1);

                            //sid forced to be between [minPosition, maxPosition] boundaries
                            UnitValue sid = PlatinumTools.getCalibrationCompatibleValue(focalValue, getTableCalibration().sidCalibration.minPosition, getTableCalibration().sidCalibration.maxPosition);
                            myProtocol.startTomographyExam(NbSlices, ScanAngle, ScanSpeed, StepInterval, TOD, PlatinumTools.ConvertToUnit(sid, Units.Instance._01mm), true);
                        });

                        commandsQueue.Enqueue(delegate
                        {
                            mySocketProcessManager.resetPossibleAnswers();
                            // An ack leads to waiting for answer 0 with every movement forbidden.
                            // If answer 1 arrived instead, the error is reported and the sequence
                            // ends.
                            if (mySocketProcessManager.getAnswer(23))
                            {
                                mySocketProcessManager.addPossibleAnswer(0);
                                MovementsForbidden anErrorMovementsForbidden = new MovementsForbidden()
                                {
                                    columnForbidden = true,
                                    focalForbidden = true,
                                    tubeForbidden = true,
                                    compressionForbidden = true,
                                    colCrossForbidden = true,
                                    colLongForbidden = true,
                                    detEjectForbidden = true,
                                    detRotateForbidden = true,
                                    gridEjectForbidden = true,
                                    irisForbidden = true,
                                    lifterForbidden = true,
                                    longPanelForbidden = true,
                                    tiltingForbidden = true,
                                    transPanelForbidden = true
                                };
                                forbidTableMovements(anErrorMovementsForbidden);
                            }
                            else
                            {
                                genericTomoError();
                                mySocketProcessManager.endOfProcess();
                            }
                        });

                        commandsQueue.Enqueue(delegate
                        {
                            //Called only if table can begin tomo => need reset of possible answers
                            mySocketProcessManager.resetPossibleAnswers();
                            // Step four shows the move prompt and accepts 6 to continue, 4 to
                            // cancel, or 1.
                            mySocketProcessManager.addPossibleAnswer(6);
                            mySocketProcessManager.addPossibleAnswer(1);
                            mySocketProcessManager.addPossibleAnswer(4);
                            if (WaitingForMovePressed != null)
                            {
                                WaitingForMovePressed(this, new BoolEventArgs(true), false);
                            }
                        });

                        // The TomographyNewExamAvailable event is raised before the answers are read, so listeners are
                        // notified whichever branch follows. Any cancel here runs
                        // getCancelTomographyExam as an inner process of this one.
                        commandsQueue.Enqueue(delegate
                        {
                            if (tomographyNewExamAvailableHandlers != null)
                            {
                                tomographyNewExamAvailableHandlers(this, new EventArgs());
                            }
                            mySocketProcessManager.resetPossibleAnswers();

                            // Answer 6 continues at once. Answer 4 runs the cancel sequence as an
                            // inner process on a fresh PlatinumProcess. Answer 1 hides the prompt
                            // and waits for 32 without advancing, so step six runs only when 32
                            // arrives.
                            if (mySocketProcessManager.getAnswer(6))
                            {
                                mySocketProcessManager.next();
                            }
                            else if (mySocketProcessManager.getAnswer(4))
                            {
                                //Cancel tomo
                                PlatinumProcess localProcessManager = new PlatinumProcess();
                                // The fresh PlatinumProcess keeps the cancel commands' answers
                                // separate, and mySocketProcessManager is passed as the parent
                                // process.
                                Queue<PlatinumProcess.Execute> commandesEmbo = getCancelTomographyExam(localProcessManager);
                                myProcessManager.executeInnerProcess(commandesEmbo, localProcessManager, "startTomographyExam - inner process", mySocketProcessManager, false, localProcessManager.getEndProcess());
                            }
                            else if(mySocketProcessManager.getAnswer(1))
                            {
                                if (WaitingForMovePressed != null)
                                {
                                    WaitingForMovePressed(this, new BoolEventArgs(false), false);
                                }
                                mySocketProcessManager.addPossibleAnswer(32);
                            }
                        });

                        commandsQueue.Enqueue(delegate
                        {
                            // Step six runs either directly after answer 6 or after answer 32.
                            // Only 32 cancels. Otherwise prep press is unblocked, and the step
                            // waits for cancel (4) or X-ray start (77).
                            mySocketProcessManager.resetPossibleAnswers();
                            if (mySocketProcessManager.getAnswer(32))
                            {
                                //Cancel tomo
                                PlatinumProcess localProcessManager = new PlatinumProcess();
                                Queue<PlatinumProcess.Execute> commandesEmbo = getCancelTomographyExam(localProcessManager);
                                myProcessManager.executeInnerProcess(commandesEmbo, localProcessManager, "startTomographyExam - inner process", mySocketProcessManager, false, localProcessManager.getEndProcess());
                            }
                            else
                            {
                                mySocketProcessManager.addPossibleAnswer(4);
                                mySocketProcessManager.addPossibleAnswer(77);
                                // This is the only point in the sequence where prep press is
                                // allowed again. Step eight blocks it again.
                                forbidExamsPrepPressTomo(false);
                                if (WaitingForMovePressed != null)
                                {
                                    WaitingForMovePressed(this, new BoolEventArgs(false), false);
                                }
                            }
                        });

                        commandsQueue.Enqueue(delegate
                        {
                            mySocketProcessManager.resetPossibleAnswers();
                            // Answer 4 cancels through the inner process. Answer 77 means the
                            // exposure began, and the step then waits for 32, 29 or 4.
                            if (mySocketProcessManager.getAnswer(4))
                            {
                                //Cancel tomo
                                PlatinumProcess localProcessManager = new PlatinumProcess();
                                Queue<PlatinumProcess.Execute> commandesEmbo = getCancelTomographyExam(localProcessManager);
                                myProcessManager.executeInnerProcess(commandesEmbo, localProcessManager, "startTomographyExam - inner process", mySocketProcessManager, false, localProcessManager.getEndProcess());
                            }
                            else if (mySocketProcessManager.getAnswer(77))
                            {
                                mySocketProcessManager.addPossibleAnswer(32);
                                mySocketProcessManager.addPossibleAnswer(29);
                                mySocketProcessManager.addPossibleAnswer(4);
                            }
                        });

                        commandsQueue.Enqueue(delegate
                        {
                            // Step eight differs by mover status. For status 10 it waits up to
                            // 5000 for the file-created answer 76 or answer 12. Otherwise answer
                            // 29 continues, and 32 or 4 cancel.
                            mySocketProcessManager.resetPossibleAnswers();
                            //A timeout is needed in case of table answering too rapidly when tomos data is already correctly sent => createFile timeout is too long
                            forbidExamsPrepPressTomo(true);
                            if (currentMoverStatus == 10)
                            {
                                if (ProcessingTomosynthesis != null)
                                {
                                    ProcessingTomosynthesis(this, new EventArgs());
                                }
                                mySocketProcessManager.addPossibleAnswer(76);
                                mySocketProcessManager.addPossibleAnswer(12);
                                mySocketProcessManager.startProcessTimeout(5000);
                            }
                            else
                            {
                                if (mySocketProcessManager.getAnswer(29))
                                {
                                    mySocketProcessManager.next();
                                }
                                else if (mySocketProcessManager.getAnswer(32) || mySocketProcessManager.getAnswer(4))
                                {
                                    //Cancel tomo
                                    PlatinumProcess localProcessManager = new PlatinumProcess();
                                    Queue<PlatinumProcess.Execute> commandesEmbo = getCancelTomographyExam(localProcessManager);
                                    myProcessManager.executeInnerProcess(commandesEmbo, localProcessManager, "startTomographyExam - inner process", mySocketProcessManager, false, localProcessManager.getEndProcess());
                                }
                            }
                        });

                        commandsQueue.Enqueue(delegate
                        {
                            // Step nine stops the timer started in step eight. Both 12 and 76 lead
                            // to the download retry process, and 12 is also logged as a timeout.
                            // The status-5 path simply advances.
                            mySocketProcessManager.resetProcessTimer();
                            mySocketProcessManager.resetPossibleAnswers();
                            if (mySocketProcessManager.getAnswer(12) || mySocketProcessManager.getAnswer(76))
                            {
                                if(mySocketProcessManager.getAnswer(12))
                                {
                                    myLogs.addLogEntry("Tomos file creation timed out - trying to download even though", EventTypes.error);
                                }

                                //Retrieve tomos file
                                PlatinumProcess localProcessManager = new PlatinumProcess();
                                Queue<PlatinumProcess.Execute> commandesEmbo = getTomosynthesisRetryProcess(localProcessManager);
                                this.myProcessManager.executeInnerProcess(commandesEmbo, localProcessManager, "startTomographyExam - inner retry process", mySocketProcessManager, false, localProcessManager.getEndProcess());
                            }
                            else
                            {
                                mySocketProcessManager.next();
                            }
                        }); 
                        
                        // The final step ends the process, which triggers the completion callback
                        // with cancelled false.
                        commandsQueue.Enqueue(delegate
                        {
                            mySocketProcessManager.endOfProcess();
                        }); 

                        // The completion callback always clears tomoRunning and blocks prep press.
                        // A cancelled run also hides the prompt and resets the special exam on the
                        // table, and a normal run raises TomographyEnded.
                        mySocketProcessManager.executeCompositeCommands(commandsQueue, "startTomographyExam (Table)", delegate (Boolean cancelled)
                        {
                            tomoRunning = false;
                            forbidExamsPrepPressTomo(true);
                            if (tomographyNewExamAvailableHandlers != null)
                            {
                                tomographyNewExamAvailableHandlers(this, new EventArgs());
                            }
                            if (cancelled)
                            {
                                if (WaitingForMovePressed != null)
                                {
                                    WaitingForMovePressed(this, new BoolEventArgs(false), false);
                                }
                                // Only a cancelled run resets the special exam on the table, so
                                // the table is left out of exam mode.
                                myProtocol.resetSpecialExam();
                            }
                            else
                            {
                                if (tomographyEndedHandlers != null)
                                {
                                    tomographyEndedHandlers(this, new EventArgs());
                                }
                            }
                        });
                    }
                    else
                    {
                        // When process communications are closed, the parameter-only request is
                        // silently dropped.
                        if (!areProcessCommunicationsClosed)
                        {
                            // The same SID clamping as step two applies here before the parameters
                            // are sent.
                            UnitValue sid = PlatinumTools.getCalibrationCompatibleValue(focalValue, getTableCalibration().sidCalibration.minPosition, getTableCalibration().sidCalibration.maxPosition);
                            myProtocol.startTomographyExam(NbSlices, ScanAngle, ScanSpeed, StepInterval, TOD, PlatinumTools.ConvertToUnit(sid, Units.Instance._01mm), false);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // The caller is not told about the failure, and tomoRunning is left as it was at
                // the time of the exception.
                myLogs.addLogEntry("TableService startTomographyExam - " + PlatinumTools.getEntireExceptionMessage(e), EventTypes.error);
            }
        }

        /// <summary>
        /// Shows or hides the move prompt directly, outside any process sequence.
        /// </summary>
        public void TESTS_displayMoveQuery(bool display)
        {
            if (WaitingForMovePressed != null)
            {
                WaitingForMovePressed(this, new BoolEventArgs(display), false);
            }
        }

        /// <summary>
        /// Both the table activity check and the reachability check must pass.
        /// isAllowedToInitiateWSPacket applies the same rule to the WS side.
        /// </summary>
        public bool isAllowedToInitiateBELVEVEXPacket()
        {
            return isTableActive() && isBELVEVEXReachable();
        }

        public bool isAllowedToInitiateWSPacket()
        {
            return isTableActive() && isWSReachable();
        }

        public bool isBELVEVEXReachable()
        {
            // The BELVEVEX counts as reachable either through the other console, when multiconsole mode
            // is on and the link state is 1, or through a direct hardware link. isWSReachable uses
            // the same rule with state 3.
            return (Convert.ToUInt16(myApp.settings.multiconsoleMode) != 0 && OtherConsoleManager.Instance.OtherConsoleCommunicationsEstablished == 1) || isBELVEVEXHardwareConnectionInitiated();
        }

        public bool isWSReachable()
        {
            return (Convert.ToUInt16(myApp.settings.multiconsoleMode) != 0 && OtherConsoleManager.Instance.OtherConsoleCommunicationsEstablished == 3) || isWSConnectionInitiated();
        }

        /// <summary>
        /// Relays the received axis positions to ADCValuesReceived listeners unchanged, and drops
        /// them when there are no listeners.
        /// </summary>
        private void ADCReceived(object sender, HashSetArgs<AxisPositions> positions)
        {
            if (ADCValuesReceived != null)
            {
                ADCValuesReceived(this, positions);
            }
        }
    }
}
