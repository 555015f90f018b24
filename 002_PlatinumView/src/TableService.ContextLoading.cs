/*
 * Loads a table working context (direct mode, urology or another workstation mode) as a queue of
 * steps run on the shared myContextLoadingProcess. Each step registers the answers it expects, and
 * the next step reads them to decide whether to go on or fail. Success and failure are reported
 * through ContextLoadedEvent, carrying the exam ID or null. Some steps run nested processes under
 * the loading process: an APR move, a direct-mode switch or an alignment. The same partial class
 * also recomputes the prep and scopy press locks from stored flags, and sends axis commands that
 * are clamped to the calibration range or filtered before they go to the protocol.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceProcess;
using System.Windows.Forms;
using System.Net.Cache;

namespace PlatinumView
{
    /// <summary>
    /// Classe Singleton
    /// </summary>
    public partial class TableService
    {
        /// <summary>
        /// Switches to direct mode right away. It does nothing unless the table is aligned. Every
        /// exit reports to ContextLoadedEvent: the exam ID on success, null on cancel.
        /// </summary>
        public void loadDirectModeContextImmediatly(ImagerExamID w)
        {
            // Convert.ToBoolean on a null value gives false, so an unknown alignment state is
            // treated like a misaligned table and nothing is queued.
            if (Convert.ToBoolean(isTableAligned))
            {
                // Pending move commands are cleared before the loading sequence claims the table.
                resetMoveCommands();
                // The commands are queued in run order, and each later step reads the answers that
                // the step before it registered.
                Queue<PlatinumProcess.Execute> myProcessCommands = new Queue<PlatinumProcess.Execute>();

                //Starting
                myProcessCommands.Enqueue(() =>
                {
                    isLoadingWorkstation = true;

                    // Answers left over from an earlier process are dropped so that getAnswer in
                    // the next step only sees replies to this sequence.
                    myContextLoadingProcess.resetPossibleAnswers();
                    myContextLoadingProcess.addPossibleAnswer((int)Sender.Table); //Shortcut
                    myContextLoadingProcess.addPossibleAnswer((int)Sender.Arm);   //Process canceled
                    setMoverStatus(4); //MOVING
                });

                //Wait for alignment complete
                myProcessCommands.Enqueue(() =>
                {
                    // An Arm answer here means the loading was cancelled. Otherwise it releases
                    // the alignments and waits for the direct mode confirmation.
                    if (myContextLoadingProcess.getAnswer((int)Sender.Arm)) //Process canceled
                    {
                        //eventhandler process canceled
                        if (ContextLoadedEvent != null)
                        {
                            ContextLoadedEvent(this, new ObjectEventArgs<ImagerExamID>(null));
                        }

                        myContextLoadingProcess.endOfProcess();
                    }
                    else
                    {
                        // The answer set is rebuilt before the alignment release, so the next step
                        // can tell a cancel (Arm) from a confirmed switch (PlugControlReplay).
                        myContextLoadingProcess.resetPossibleAnswers();
                        myContextLoadingProcess.addPossibleAnswer((int)Sender.Arm); // Process canceled
                        myContextLoadingProcess.addPossibleAnswer((int)Sender.PlugControlReplay); // Direct Mode Loading
                        myProtocol.setAxisAlignment(BELVEVEXProtocol.GenericPacket.releaseAlignments);
                    }
                });

                //Switch To Direct Mode
                myProcessCommands.Enqueue(() =>
                {
                    // If neither answer is set, no event is raised here, but the process is still
                    // ended.
                    if (myContextLoadingProcess.getAnswer((int)Sender.PlugControlReplay))
                    {
                        if (ContextLoadedEvent != null)
                        {
                            ContextLoadedEvent(this, new ObjectEventArgs<ImagerExamID>(w));
                        }
                    }
                    else if (myContextLoadingProcess.getAnswer((int)Sender.Arm)
                        && ContextLoadedEvent != null)
                    {
                        ContextLoadedEvent(this, new ObjectEventArgs<ImagerExamID>(null));
                    }
                    myContextLoadingProcess.endOfProcess();
                });

                // The end handler clears the loading flag. On cancellation it also reports null,
                // so ContextLoadedEvent may be raised twice on one cancel.
                myContextLoadingProcess.executeCompositeCommands(myProcessCommands, "loadDirectModeContextImmediatly (Table)", toExecuteWhenEnded:
                new PlatinumProcess.BoolExecute((cancelled) =>
                {
                    // The flag is cleared on every end, cancelled or not, because it was set in
                    // the first step.
                    isLoadingWorkstation = false;

                    if (cancelled
                        && ContextLoadedEvent != null)
                    {
                        ContextLoadedEvent(this, new ObjectEventArgs<ImagerExamID>(null));
                    }
                }));
            }
        }

        public void loadWorkstation(WorkstationID w)
        {
            // Imager 0 is passed with loadImager false, so the workstation step uses
            // currentImagerType instead of this ID's imager. If currentImagerType is null, the
            // load fails.
            loadContext(new ImagerExamID(w, 0), false);
        }

        public void loadContext(ImagerExamID w)
        {
            // Loads the imager given in the exam ID and leaves the urology side and preset to the
            // settings defaults.
            loadContext(w, true, null, null, false, null);
        }

        public void loadUrologyContext(ImagerExamID w, string urologyPresetID)
        {
            // The preset ID is used only when w.tableMode is 5. It is converted with
            // Convert.ToUInt16 before anything is queued, so a non-numeric or out-of-range string
            // throws to the caller.
            loadContext(w, true, null, null, false, urologyPresetID);
        }

        public void loadUROPreset(bool leftColumnPosition, bool seatedPreset)
        {
            try
            {
                // The workstation is rebuilt from the last system parameters and the current table
                // mode, so the urology branch of loadContext runs only when that mode is 5.
                WorkstationID ws = new WorkstationID(Convert.ToInt32(myCorrespondanceTables.lastSystemParameters.Workstation), Convert.ToInt32(getCurrentTableMode()));
                ImagerExamID iw = new ImagerExamID(ws, Convert.ToInt32(currentImagerType));
                // Passing restoreIfUROPresetExecutionFails as true is what makes the urology check
                // step raise UROPresetFailed when the table does not reach a urology position.
                loadContext(iw, true, seatedPreset, leftColumnPosition, true);
            }
            catch(Exception eee)
            {
                // Exceptions from building the IDs or from queuing the load are logged here and
                // not rethrown.
                myLogs.addLogEntry("Unable to load URO preset - " + PlatinumTools.getEntireExceptionMessage(eee), EventTypes.error);
            }
        }

        private bool isInUrologyCompatiblePosition()
        {
            // Tilting must be exactly 0, so any non-zero position fails the check, however small.
            return areAxisAligned()
                && myLastTablePositions.tilting.axisPosition == 0;
        }

        private static bool isUrologyCompatiblePreset(TableConfiguration tc)
        {
            // A preset whose tilting value is null is rejected, just like one in direct mode.
            return !tc.directMode 
                && tc.tiltingValue != null
                && tc.tiltingValue == 0;
        }

        private void contextLoadingFailure()
        {
            //The loading fails but the IT needs to be reactivated
            if (ContextLoadedEvent != null)
            {
                // A null exam ID tells listeners that the load did not complete. The process is
                // ended after that, so no later queued step runs for this load.
                ContextLoadedEvent(this, new ObjectEventArgs<ImagerExamID>(null));
            }

            myContextLoadingProcess.endOfProcess();
        }

        private void loadContext(ImagerExamID w, bool loadImager = true, bool? uroSeated = null, bool? uroLeft = null, bool restoreIfUROPresetExecutionFails = false, string urologyPresetID = null)
        {
            // A null alignment state means the table state is unknown. The else branch then
            // reports null at once and queues nothing.
            if (isTableAligned != null)
            {
                Queue<PlatinumProcess.Execute> myProcessCommands = new Queue<PlatinumProcess.Execute>();

                if (w.tableMode == 5) //UROLOGY
                {
                    ushort uroDefaultPreset = 0;
                    bool seated = false;
                    bool left = false;

                    // Both overrides must be given for them to apply. If only one is set, both
                    // side and posture come from the settings.
                    if (uroSeated != null && uroLeft != null)
                    {
                        seated = Convert.ToBoolean(uroSeated);
                        left = Convert.ToBoolean(uroLeft);
                    }
                    else
                    {
                        seated = Convert.ToBoolean(myApp.settings.DefaultUROSeated);
                        left = Convert.ToBoolean(myApp.settings.DefaultUROLeft);
                    }

                    // An explicit preset ID wins over the side and posture choice. For example,
                    // with no ID, left true and seated false, UROStandingLeftPreset is used.
                    if (!string.IsNullOrEmpty(urologyPresetID))
                    {
                        uroDefaultPreset = Convert.ToUInt16(urologyPresetID);
                    }
                    else
                    {

                    if (left && seated)
                    {
                        uroDefaultPreset = Convert.ToUInt16(myApp.settings.UROSeatedLeftPreset);
                    }
                    else if (left && !seated)
                    {
                        uroDefaultPreset = Convert.ToUInt16(myApp.settings.UROStandingLeftPreset);
                    }
                    else if (!left && seated)
                    {
                        uroDefaultPreset = Convert.ToUInt16(myApp.settings.UROSeatedRightPreset);
                    }
                    else if (!left && !seated)
                    {
                        uroDefaultPreset = Convert.ToUInt16(myApp.settings.UROStandingRightPreset);
                    }
                    }

                    myProcessCommands.Enqueue(() =>
                    {
                        //Starting
                        isLoadingWorkstation = true;
                        // The preset is looked up by its number as a string. The uroDefaultPreset
                        // value captured here is the one chosen when loadContext was called.
                        TableConfiguration tableConfig = myConn.getTableAPRByID(uroDefaultPreset.ToString());

                        if (tableConfig == null)
                        {
                            contextLoadingFailure();
                            
                            if (unresettableErrorHandlers != null)
                            {
                                // contextLoadingFailure runs first, so listeners get the null
                                // ContextLoadedEvent before this error is raised.
                                unresettableErrorHandlers(this, new StringEventArgs("ET165 : " + myApp.myLanguageSettings.traductions.wrongUROPreset));
                            }
                        }
                        else
                        {
                            if (!isUrologyCompatiblePreset(tableConfig))
                            {
                                contextLoadingFailure();
                                
                                if (unresettableErrorHandlers != null)
                                {
                                    unresettableErrorHandlers(this, new StringEventArgs("ET165: " + myApp.myLanguageSettings.traductions.wrongUROPreset));
                                }
                            }
                            else
                            {
                                // Answers are cleared before the nested APR process starts. If the
                                // table already matches the preset, the step goes straight on with
                                // next().
                                if (!isAlreadyInPosition(tableConfig))
                                {
                                    //Reset responses
                                    myContextLoadingProcess.resetPossibleAnswers();

                                    //Table APR TÃ´
                                    HashSet<AxisPositions> myPositionsSet = PlatinumTools.getPositionHashset(tableConfig);
                                    PlatinumProcess myProcessInner = new PlatinumProcess(false);

                                    // The APR queue is built for myProcessInner and run as an
                                    // inner process of myContextLoadingProcess, so the outer queue
                                    // resumes when it ends.
                                    Queue<PlatinumProcess.Execute> aprCommands = getAPRProcess(myPositionsSet.ToArray(), tableConfig.colfilter, null, 0, myProcessInner, false);

                                    myProcessManager.executeInnerProcess
                                    (
                                        aprCommands,
                                        myProcessInner,
                                        "loadContext inner process getAPRProcess URO (TableService)",
                                        myContextLoadingProcess, false,
                                        toExecuteWhenEnded: myProcessInner.getEndProcess()
                                    );
                                }
                                else
                                {
                                    myContextLoadingProcess.next();
                                }
                            }
                        }
                    });

                    //Checking context
                    myProcessCommands.Enqueue(() =>
                    {
                        // This step checks the actual table position after the preset move, not
                        // the preset values.
                        if (isInUrologyCompatiblePosition())
                        {
                            // The setting is converted with Convert.ToUInt16, so it must lie in
                            // 0..65535. The left side negates it; for example, 150 becomes -150
                            // mm.
                            int rotationPoint = Convert.ToUInt16(myApp.settings.URORotationPoint);

                            if (left)
                            {
                                rotationPoint = -rotationPoint;
                            }

                            UnitValue rpUV = new UnitValue(rotationPoint, Units.Instance.mm);
                            ushort tiltingSpeed = Convert.ToUInt16(myApp.settings.UROTiltingSpeed);
                            myContextLoadingProcess.resetPossibleAnswers();
                            // UROExamStarted is the only answer that lets the next step continue.
                            // Arm and PlugControl are registered so that either one ends the wait
                            // and fails there.
                            myContextLoadingProcess.addPossibleAnswer((int)Sender.UROExamStarted);
                            myContextLoadingProcess.addPossibleAnswer((int)Sender.Arm);
                            myContextLoadingProcess.addPossibleAnswer((int)Sender.PlugControl);
                            myContextLoadingProcess.startProcessTimeout(3000);
                            startUROExam(tiltingSpeed, rpUV);
                        }
                        else
                        {
                            //The URO preset was not fit for a context - eventhandler
                            if (unresettableErrorHandlers != null)
                            {
                                // On this path the error is raised before contextLoadingFailure,
                                // the reverse of the order used in the preset step.
                                unresettableErrorHandlers(this, new StringEventArgs("ET164 : " + myApp.myLanguageSettings.traductions.notInUrologyPosition));
                            }

                            contextLoadingFailure();

                            //The URO preset could not even be executed
                            if (restoreIfUROPresetExecutionFails
                                && UROPresetFailed != null)
                            {
                                // UROPresetFailed is raised only for loads started from
                                // loadUROPreset, the only caller that sets the restore flag.
                                UROPresetFailed(this, new EventArgs());
                            }
                        }
                    });

                    //Wait for table position
                    myProcessCommands.Enqueue(() =>
                    {
                        // The timer started in the previous step is reset before the answer is
                        // read.
                        myContextLoadingProcess.resetProcessTimer();

                        // Any answer other than UROExamStarted, including Arm or PlugControl, ends
                        // in failure with ET165.
                        if (myContextLoadingProcess.getAnswer((int)Sender.UROExamStarted))
                        {
                            myContextLoadingProcess.next();
                        }
                        else
                        {
                            contextLoadingFailure();
                            
                            //Urology Preset incompatible with calibration - eventhandler
                            if (unresettableErrorHandlers != null)
                            {
                                unresettableErrorHandlers(this, new StringEventArgs("ET165 : " + myApp.myLanguageSettings.traductions.wrongUROPreset));
                            }
                        }
                    });
                }
                else
                {
                    //Starting
                    myProcessCommands.Enqueue(() =>
                    {
                        isLoadingWorkstation = true;

                        //Load Direct Mode
                        if (w.tableMode == 1 && Convert.ToBoolean(isTableAligned))
                        {
                            PlatinumProcess myProcessInner = new PlatinumProcess(false);
                            Queue<PlatinumProcess.Execute> innerCommands = new Queue<PlatinumProcess.Execute>();

                            //Switch direct mode
                            innerCommands.Enqueue(() =>
                            {
                                // These answers are registered on the inner process, not on
                                // myContextLoadingProcess, so they are read only by the inner step
                                // that follows.
                                myProcessInner.resetPossibleAnswers();
                                myProcessInner.addPossibleAnswer((int)Sender.LoadingCancelled);    // Process canceled
                                myProcessInner.addPossibleAnswer((int)Sender.Arm);                 // Machine not allowed to move
                                myProcessInner.addPossibleAnswer((int)Sender.PlugControlReplay);   // Direct Mode Loading

                                if (SwitchToDirectMode != null)
                                {
                                    SwitchToDirectMode(this, new EventArgs());
                                }
                            });

                            //Wait for alignment complete
                            innerCommands.Enqueue(() =>
                            {
                                if (myProcessInner.getAnswer((int)Sender.LoadingCancelled))             // Process canceled
                                {
                                    //eventhandler process canceled
                                    if (WorkstationLoadingCancelled != null)
                                    {
                                        WorkstationLoadingCancelled(this, new EventArgs());
                                    }

                                    // endOfProcess(true) marks the inner process as cancelled,
                                    // while the PlugControlReplay branch ends it with false.
                                    myProcessInner.endOfProcess(true);
                                }
                                else if (myProcessInner.getAnswer((int)Sender.Arm))                     // Machine not allowed to move
                                {
                                    if (ContextLoadedEvent != null)
                                    {
                                        //eventhandler machine not allowed to move
                                        ContextLoadedEvent(this, new ObjectEventArgs<ImagerExamID>(null));
                                    }

                                    myProcessInner.endOfProcess(true);
                                }
                                else if (myProcessInner.getAnswer((int)Sender.PlugControlReplay))       // Direct Mode Loading
                                {
                                    myProcessInner.endOfProcess(false);
                                }
                            });

                            // The flag is cleared as soon as the direct-mode inner process ends,
                            // before the outer queue goes on.
                            myProcessInner.nextProcessEnd = (cancelled) =>
                            {
                                isLoadingWorkstation = false;
                            };

                            myProcessManager.executeInnerProcess(
                                innerCommands,
                                myProcessInner,
                                "loadContext inner process - switch direct mode (TableService)",
                                myContextLoadingProcess, false,
                                toExecuteWhenEnded: myProcessInner.getEndProcess()
                            );
                        }
                        //Load Other Mode - from direct mode
                        else if (w.tableMode != 1 && !Convert.ToBoolean(isTableAligned) && w.tableMode != 4)
                        {
                            //Alignment needed
                            PlatinumProcess myProcessInner = new PlatinumProcess(false);
                            Queue<PlatinumProcess.Execute> innerCommands = new Queue<PlatinumProcess.Execute>();
                            // The alignment queue is built for myProcessInner, and loadImager is
                            // passed through to it.
                            innerCommands = getAlignmentProcess(false, loadImager, myProcessInner);

                            myProcessManager.executeInnerProcess(
                                innerCommands,
                                myProcessInner,
                                "loadContext inner process - alignment (TableService)",
                                myContextLoadingProcess, false,
                                toExecuteWhenEnded: myProcessInner.getEndProcess()
                            );
                        }
                        else
                        {
                            myContextLoadingProcess.next();
                        }
                    });
                }

                //Set Platinum Workstation
                myProcessCommands.Enqueue(() =>
                {
                    // The timer is reset so that the previous step's time does not count against
                    // waiting for the workstation answer.
                    myContextLoadingProcess.resetProcessTimer();

                    // With loadImager false the current cassette imager is kept. If no imager type
                    // is known, the load fails instead of sending a status.
                    if (loadImager)
                    {
                        //Loading standard context including cassette
                        processWorkstationMode(w.tableMode, w.myImager);
                    }
                    else if (currentImagerType != null)
                    {
                        //Loading Panel Context only - keeping cassette
                        processWorkstationMode(w.tableMode, Convert.ToUInt16(currentImagerType));
                    }
                    else
                    {
                        contextLoadingFailure();
                    }
                });

                //cassette check or panel check
                myProcessCommands.Enqueue(() =>
                {
                    // An Arm answer registered by processWorkstationMode means the workstation
                    // switch was cancelled.
                    if (myContextLoadingProcess.getAnswer((int)Sender.Arm))
                    {
                        contextLoadingFailure();
                    }
                    else
                    {
                        myContextLoadingProcess.resetPossibleAnswers();
                        myContextLoadingProcess.addPossibleAnswer((int)Sender.Arm);                             // Process canceled
                        myContextLoadingProcess.addPossibleAnswer((int)Sender.ImagerLoaded);                    // Workstation loaded
                    }
                });

                //End of Process
                myProcessCommands.Enqueue(() =>
                {
                    // Any answer other than Arm, normally ImagerLoaded, completes the load, and
                    // the exam ID is reported.
                    if (myContextLoadingProcess.getAnswer((int)Sender.Arm))     //Process canceled
                    {
                        contextLoadingFailure();
                    }
                    else
                    {
                        //eventhandler clÃ´ture chargement contexte
                        if (ContextLoadedEvent != null)
                        {
                            ContextLoadedEvent(this, new ObjectEventArgs<ImagerExamID>(w));
                        }
                        myContextLoadingProcess.endOfProcess();
                    }
                });

                myContextLoadingProcess.executeCompositeCommands(myProcessCommands, "loadContext (Table)", toExecuteWhenEnded:
                new PlatinumProcess.BoolExecute((cancelled) =>
                {
                    // On cancellation the null report here can follow one already sent by
                    // contextLoadingFailure.
                    isLoadingWorkstation = false;
                    if (cancelled
                    && ContextLoadedEvent != null)
                    {
                        ContextLoadedEvent(this, new ObjectEventArgs<ImagerExamID>(null));
                    }
                }));
            }
            else
            {
                //eventhandler not aligned report
                if (ContextLoadedEvent != null)
                {
                    // A null alignment state is reported as a failed load without starting any
                    // process.
                    ContextLoadedEvent(this, new ObjectEventArgs<ImagerExamID>(null));
                }
            }
        }

        private void updatePrepForbidden()
        {
            // The reasons are checked in priority order, and only the first one that applies is
            // shown: cassette format, then stitching or tomo, then context not loaded.
            if (!cassetteFormatOk)
            {
                myProtocol.forbidPrepPress(true, "WT108 : " + myApp.myLanguageSettings.traductions.stitchingCassetteFormatError);
            }
            else if (forbidPrepStitching || forbidPrepTomo)
            {
                myProtocol.forbidPrepPress(true, myApp.myLanguageSettings.traductions.prepForbiddenStitchTomo);
            }
            else if (!contextLoaded
                && myApp.currentUserIdentification != PlatinumIDs.UserIdentification.DEVELOPER)
            {
                myProtocol.forbidPrepPress(true, myApp.myLanguageSettings.traductions.prepForbiddenContextNotLoaded);
            }
            else
            {
                // An empty message comes with the unlock.
                myProtocol.forbidPrepPress(false, "");
            }
        }

        private void updateScopyForbidden()
        {
            // Scopy depends only on the loaded context and the X-ray lock. The cassette format and
            // stitching or tomo flags do not affect it.
            if (!contextLoaded
                && myApp.currentUserIdentification != PlatinumIDs.UserIdentification.DEVELOPER)
            {
                myProtocol.forbidScopyPress(true, myApp.myLanguageSettings.traductions.prepForbiddenContextNotLoaded);
            }
            else if (XRaysLockEnabled)
            {
                myProtocol.forbidScopyPress(true, "WT103 : " + myApp.myLanguageSettings.traductions.forbiddenXRays);
            }
            else
            {
                myProtocol.forbidScopyPress(false, "");
            }
        }

        public void loggedAs()
        {
            // Both locks are recomputed because the user identification decides the developer
            // exemption.
            updatePrepForbidden();
            updateScopyForbidden();
        }

        public void stitchingCassetteExposuresAllowed(bool allowed)
        {
            // Each setter stores its flag and then recomputes the locks, so the locks always
            // follow the latest set of flags.
            cassetteFormatOk = allowed;
            updatePrepForbidden();
        }

        public void contextSuccesfullyLoaded(bool ok)
        {
            contextLoaded = ok;
            updatePrepForbidden();
            updateScopyForbidden();
        }

        public void allowStitchingPreparations(bool allow)
        {
            // The flag is inverted, so allowing preparations clears the stitching lock.
            forbidExamsPrepPressStitching(!allow);
        }

        public void allowExposures(bool allow)
        {
            // This lock is sent straight to the protocol. No flag is stored, so the update methods
            // never recompute it.
            myProtocol.forbidGraphyPress(!allow);
        }

        public void forbidExamsPrepPressStitching(bool forbid)
        {
            forbidPrepStitching = forbid;
            updatePrepForbidden();
        }

        public void forbidExamsPrepPressTomo(bool forbid)
        {
            forbidPrepTomo = forbid;
            updatePrepForbidden();
        }
        /// <summary>
        /// Tilting is set to 0 degrees. The column moves only if it is outside the flat panel
        /// calibration range, and then only to the nearest limit, in mm.
        /// </summary>
        public void setVerticalAlignment()
        {
            HashSet<AxisPositions> myCommands = new HashSet<AxisPositions>();
            myCommands.Add(new AxisPositions(0, Units.Instance.degrees, BELVEVEXProtocol.IHMAxis.tilting));
            // The column is compared with the flat panel range in mm. For example, at 1900 mm with
            // a maximum of 1800 mm, the column is commanded to 1800 mm; within the range only
            // tilting is sent.
            if (PlatinumTools.ConvertToUnit(myLastTablePositions.Column, Units.Instance.mm) > PlatinumTools.ConvertToUnit(myTableCalibration.flatPanelCalibration.maxPosition, Units.Instance.mm))
            {
                myCommands.Add(new AxisPositions(PlatinumTools.ConvertToUnit(myTableCalibration.flatPanelCalibration.maxPosition, Units.Instance.mm), Units.Instance.mm, BELVEVEXProtocol.IHMAxis.column));
            }
            else if (PlatinumTools.ConvertToUnit(myLastTablePositions.Column, Units.Instance.mm) < PlatinumTools.ConvertToUnit(myTableCalibration.flatPanelCalibration.minPosition, Units.Instance.mm))
            {
                myCommands.Add(new AxisPositions(PlatinumTools.ConvertToUnit(myTableCalibration.flatPanelCalibration.minPosition, Units.Instance.mm), Units.Instance.mm, BELVEVEXProtocol.IHMAxis.column));
            }
            
            // The null arguments are passed on to setTableAPR, whose handling of them is not shown
            // here.
            setTableAPR(myCommands.ToArray(), null, null, null, null);
        }

        public void setVerticalAlignment(AxisPositions column)
        {
            HashSet<AxisPositions> myCommands = new HashSet<AxisPositions>();
            myCommands.Add(new AxisPositions(0, Units.Instance.degrees, BELVEVEXProtocol.IHMAxis.tilting));
            // The column target is sent as given, in its own unit, without checking it against the
            // calibration range.
            myCommands.Add(new AxisPositions(column.axisPosition, column.unit, BELVEVEXProtocol.IHMAxis.column));
            
            setTableAPR(myCommands.ToArray(), null, null, null, null);
        }

        private void processWorkstationMode(int mode, int imager)
        {
            // Every mode waits for Arm as a cancel plus one mode-specific loaded answer, which the
            // next steps of loadContext read.
            myContextLoadingProcess.resetPossibleAnswers();
            myContextLoadingProcess.addPossibleAnswer((int)Sender.Arm);                             // Process canceled
            switch (mode)
            {
                // Tracking and Direct send the same radio status and wait for the same Table
                // answer.
                case (int)PlatinumIDs.PlatinumModes.Tracking:
                    myContextLoadingProcess.addPossibleAnswer((int)Sender.Table);                   // Workstation loaded
                    myProtocol.SetPlatinumStatus(BELVEVEXProtocol.SetMoVerStatus.MoVerRadioStatus, imager);
                    break;
                case (int)PlatinumIDs.PlatinumModes.Direct:
                    myContextLoadingProcess.addPossibleAnswer((int)Sender.Table);                   // Workstation loaded
                    myProtocol.SetPlatinumStatus(BELVEVEXProtocol.SetMoVerStatus.MoVerRadioStatus, imager);
                    break;
                case (int)PlatinumIDs.PlatinumModes.Stitching:
                    myContextLoadingProcess.addPossibleAnswer((int)Sender.ScopyLoaded);             // Workstation loaded
                    myProtocol.SetPlatinumStatus(BELVEVEXProtocol.SetMoVerStatus.MoVerStitchingStatus, imager);
                    break;
                case (int)PlatinumIDs.PlatinumModes.Tomography:
                    myContextLoadingProcess.addPossibleAnswer((int)Sender.ScopyVascularLoaded);     // Workstation loaded
                    myProtocol.SetPlatinumStatus(BELVEVEXProtocol.SetMoVerStatus.MoVerTomoStatus, imager);
                    break;
                case (int)PlatinumIDs.PlatinumModes.None:
                    myContextLoadingProcess.addPossibleAnswer((int)Sender.VerticalLoaded);          // Workstation loaded
                    myProtocol.SetPlatinumStatus(BELVEVEXProtocol.SetMoVerStatus.MoVerSuspensionStatus, imager);
                    break;
                case (int)PlatinumIDs.PlatinumModes.Urology:
                    myContextLoadingProcess.addPossibleAnswer((int)Sender.UrologyLoaded);           // Workstation loaded
                    myProtocol.SetPlatinumStatus(BELVEVEXProtocol.SetMoVerStatus.URO, imager);
                    break;
                case (int)PlatinumIDs.PlatinumModes.Tomosynthesis:
                    myContextLoadingProcess.addPossibleAnswer((int)Sender.TomoLoaded);              // Workstation loaded
                    myProtocol.SetPlatinumStatus(BELVEVEXProtocol.SetMoVerStatus.MoVerTomosynthesisStatus, imager);
                    break;
                // An unknown mode registers only Arm and sends no status to the protocol.
                default:
                    break;
            }
        }
        private void setTablePosition(AxisPositions[] set)
        {
            try
            {
                // A set with a single element whose IHMhCode is 16 and whose position is 0 is not
                // sent. Any other non-empty set is sent.
                if (!((set.Count() == 1) && set.ElementAt(0).IHMhCode == 16 && set.ElementAt(0).axisPosition == 0))
                {
                    // An empty array sends nothing. A null array throws inside the try and is only
                    // logged.
                    if (set.Count() > 0)
                    {
                        myProtocol.setTablePosition(set);
                    }
                }
            }
            catch (Exception t)
            {
                myLogs.addLogEntry("TableService setTablePosition - " + PlatinumTools.getEntireExceptionMessage(t), EventTypes.error);
            }
        }

        private static double checkTableCalibrationValue(UnitValue axis, UnitValue axisMinCalibration, UnitValue axisMaxCalibration)
        {
            // Returns the limit that was crossed, scaled into the unit of axis. Example: axis in
            // mm, max 1.2 in a unit with factor 1, mm factor 1000: 1.2 * (1000 / 1) = 1200 mm. The
            // min branch scales with the min limit's own factor.
            if (axis.axisPosition / axis.unit.myMultiplyFactor > axisMaxCalibration.axisPosition / axisMaxCalibration.unit.myMultiplyFactor)
            {
                return axisMaxCalibration.axisPosition * (axis.unit.myMultiplyFactor / axisMaxCalibration.unit.myMultiplyFactor);
            }
            else if (axis.axisPosition / axis.unit.myMultiplyFactor < axisMinCalibration.axisPosition / axisMinCalibration.unit.myMultiplyFactor)
            {
                return axisMinCalibration.axisPosition * (axis.unit.myMultiplyFactor / axisMinCalibration.unit.myMultiplyFactor);
            }
            return axis.axisPosition;
        }

        private static int isPossibleToSetPosition(UnitValue axis, UnitValue axisMinCalibration, UnitValue axisMaxCalibration)
        {
            // Null inputs throw instead of returning a code. The result is 1 above the maximum, 2
            // below the minimum, and 3 inside the range, limits included; for example, 500 mm with
            // a range of 0 to 400 mm gives 1.
            if (axis == null
                || axisMinCalibration == null
                || axisMaxCalibration == null)
            {
                throw new Exception("isPossibleToSetPosition null value!");
            }
            else if (axis.axisPosition / axis.unit.myMultiplyFactor > axisMaxCalibration.axisPosition / axisMaxCalibration.unit.myMultiplyFactor)
            {
                return 1;
            }
            else if (axis.axisPosition / axis.unit.myMultiplyFactor < axisMinCalibration.axisPosition / axisMinCalibration.unit.myMultiplyFactor)
            {
                return 2;
            }
            return 3;
        }

        public void setAPR(AxisPositions[] set, int? collimatorFilter = null, int sender = 0, bool? gridIsNeeded = null, bool withWorkspaceCorrection = false)
        {
            // The APR queue is built for mySocketProcessManager and runs there with its own end
            // process, separately from myContextLoadingProcess.
            Queue<PlatinumProcess.Execute> myCommands = getAPRProcess(set, collimatorFilter, gridIsNeeded, sender, mySocketProcessManager, withWorkspaceCorrection);

            mySocketProcessManager.executeCompositeCommands(myCommands, "setAPR (Table)", mySocketProcessManager.getEndProcess());
        }
    }
}
