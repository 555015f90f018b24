/*
 * Runs the generator's configuration discovery over the serial link and manages the connection
 * lifecycle around it. runConfigurationTest starts defineConfiguration on a background worker.
 * That method queues steps for myProcessManager that try each workstation command from WS1 to WS6,
 * then hands the accepted ones to startProcessForEachSelectableWS, which in turn nests
 * startProcessForEachSelectableFluoroModes. Each nested process ends by reporting STATE_GENE to
 * the process one level up, which registered that answer as expected when it started the nested
 * one. Each test compares lastValueReceived with the value sent and records the result as
 * canBeSelected on shared option objects, which are gathered into GeneratorID and FluoroModesID
 * entries in myGeneratorConfiguration.
 */
using System;
using System.Timers;
using System.Threading;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Remoting.Messaging;
using System.Collections;
using System.Linq;
using System.Security.Cryptography;

namespace PlatinumView
{
    public partial class GeneratorService : IDisposable
    {

        /// <summary>
        /// Timer handler that closes communications when the generator stops answering. It passes
        /// false, so endedWithErrors ends up false, unlike communicationLost, which passes true.
        /// </summary>
        private void pollFailed(object sender, ElapsedEventArgs e)
        {
            myLogs.addLogEntry("Generator doesn't answer to ST, closing communications...", EventTypes.error);

            this.generatorHardwareCommunicationsFailed(false);
        }

        /// <summary>
        /// Watchdog timer handler. It differs from pollFailed only in passing true, which
        /// generatorHardwareCommunicationsFailed stores in endedWithErrors.
        /// </summary>
        private void communicationLost(object sender, ElapsedEventArgs e)
        {
            myLogs.addLogEntry("Watchdog will close generator communications now (10s)", EventTypes.error);

            this.generatorHardwareCommunicationsFailed(true);
        }


        #region XRay Forbid state

        /// <summary>
        /// Sets both the service flag and the SystemParameters copy so that both places hold the
        /// same forbid state, then raises GeneratorBlockedXrays with the new value. The event is
        /// raised even when the value did not change.
        /// </summary>
        public void forbidXRays(bool forbid)
        {
            areXRBlocked = forbid;
            SystemParameters.forbidXR = forbid;

            if (GeneratorBlockedXrays != null)
            {
                this.GeneratorBlockedXrays(this, new BoolEventArgs(forbid));
            }


        }
        #endregion

        /// <summary>
        /// Timer handler that sends the ST request. If sending throws, the error is logged and
        /// initTimer is stopped so the failing send is not repeated on every tick; the timer must
        /// be started again to retry.
        /// </summary>
        private void sendST(object sender, ElapsedEventArgs e)
        {
            try
            {
                _serialPortObject.SendCompositeCommand("ST");
            }
            catch (Exception ex)
            {
                myLogs.addLogEntry("GeneratorService cannot initialize generator communications (ST) - " + PlatinumTools.getEntireExceptionMessage(ex), EventTypes.error);

                if (this.initTimer.Enabled)
                {
                    this.initTimer.Stop();
                }
            }
        }


        #region Configurations
        /// <summary>
        /// Runs on the background worker started by runConfigurationTest. The whole step queue is
        /// built first and then handed to myProcessManager, which runs the steps in order and calls
        /// the completion delegate. Every option set is first reset with setValues(false), so any
        /// option this run does not confirm stays unselectable.
        /// </summary>
        private void defineConfiguration(DoWorkEventArgs e)
        {
            myExposureTechniques.setValues(false);
            myFilmScreens.setValues(false);

            myFluoroscopyABS.setValues(false);
            myFluoroscopyModes.setValues(false);
            myFocalSpots.setValues(false);
            myMagnifications.setValues(false);

            myFluoroscopyABSCurve.setValues(false);
            myFluoroscopyDoseLevel.setValues(false);
            myFluoroscopyToRADCurve.setValues(false);

            // Three steps are queued per workstation: send the command, judge the reply, then
            // either wait for a poll after a communication error or move on. Six candidates give
            // 18 steps, plus the two final ones.
            Queue<PlatinumProcess.Execute> workstations = new Queue<PlatinumProcess.Execute>();

            this.toTestWS = getToTestWorkstationsEnumerator();

            // currentWS is declared inside the loop, so each queued delegate captures its own
            // workstation string rather than the enumerator's last value.
            while (this.toTestWS.MoveNext())
            {
                String currentWS = this.toTestWS.Current;

                workstations.Enqueue(delegate
                {
                    this.myState = 7;

                    // Clears the timer and the expected answers left by the previous step before
                    // the new command goes out.
                    this.myProcessManager.resetProcessTimer();
                    this.myProcessManager.resetPossibleAnswers();

                    // The possible replies to the WS command (echo, communication error,
                    // rejection) are registered before the command is sent.
                    this.myProcessManager.addPossibleAnswer(LATCHING_WSIN);
                    this.myProcessManager.addPossibleAnswer(LATCHING_COMERROR);
                    this.myProcessManager.addPossibleAnswer(LATCHING_BAD);

                    _serialPortObject.SendCompositeCommand(currentWS);
                });

                workstations.Enqueue(delegate
                {
                    this.myProcessManager.resetPossibleAnswers();
                    this.myProcessManager.addPossibleAnswer(STATE_POLLING);
                    this.myProcessManager.addPossibleAnswer(LATCHING_COMERROR);

                    // Step two allows up to 1000 ms for a poll or communication error before the
                    // next step, and meanwhile judges the first reply.
                    this.myProcessManager.startProcessTimeout(1000);

                    Boolean canBeSelected = false;

                    // A workstation is selectable only when LATCHING_WSIN was received and the
                    // echoed value equals the sent command. For example, sending "WS3" and
                    // receiving "WS3" sets the flag; any other reply, or none, leaves it false.
                    if (this.myProcessManager.getAnswer(LATCHING_WSIN))
                    {
                        canBeSelected = this.lastValueReceived.Equals(currentWS);
                    }

                    // Finds the slot whose "WS" + value equals the sent string. The early returns
                    // stop at the first match, and a string that matches no slot changes nothing.
                    if (currentWS.Equals("WS" + myWorkstations.WS1.value))
                    {
                        myWorkstations.WS1.canBeSelected = canBeSelected;
                        return;
                    }

                    if (currentWS.Equals("WS" + myWorkstations.WS2.value))
                    {
                        myWorkstations.WS2.canBeSelected = canBeSelected;
                        return;
                    }

                    if (currentWS.Equals("WS" + myWorkstations.WS3.value))
                    {
                        myWorkstations.WS3.canBeSelected = canBeSelected;
                        return;
                    }

                    if (currentWS.Equals("WS" + myWorkstations.WS4.value))
                    {
                        myWorkstations.WS4.canBeSelected = canBeSelected;
                        return;
                    }

                    if (currentWS.Equals("WS" + myWorkstations.WS5.value))
                    {
                        myWorkstations.WS5.canBeSelected = canBeSelected;
                        return;
                    }

                    if (currentWS.Equals("WS" + myWorkstations.WS6.value))
                    {
                        myWorkstations.WS6.canBeSelected = canBeSelected;
                        return;
                    }

                });
                workstations.Enqueue(delegate
                {
                    // Step three: after a communication error, the workstation is forced
                    // unselectable and the step waits for a poll instead of advancing. Otherwise
                    // it calls next() to move straight on.
                    if (this.myProcessManager.getAnswer(LATCHING_COMERROR))
                    {
                        if (currentWS.Equals("WS" + myWorkstations.WS1.value))
                        {
                            myWorkstations.WS1.canBeSelected = false;
                        }
                        else if (currentWS.Equals("WS" + myWorkstations.WS2.value))
                        {
                            myWorkstations.WS2.canBeSelected = false;
                        }
                        else if (currentWS.Equals("WS" + myWorkstations.WS3.value))
                        {
                            myWorkstations.WS3.canBeSelected = false;
                        }
                        else if (currentWS.Equals("WS" + myWorkstations.WS4.value))
                        {
                            myWorkstations.WS4.canBeSelected = false;
                        }
                        else if (currentWS.Equals("WS" + myWorkstations.WS5.value))
                        {
                            myWorkstations.WS5.canBeSelected = false;
                        }
                        else if (currentWS.Equals("WS" + myWorkstations.WS6.value))
                        {
                            myWorkstations.WS6.canBeSelected = false;
                        }

                        this.myProcessManager.resetPossibleAnswers();
                        this.myProcessManager.addPossibleAnswer(STATE_POLLING);
                    }
                    else
                    {
                        this.myProcessManager.resetProcessTimer();
                        this.myProcessManager.next();
                    }
                });

            }

            // Runs after every workstation has been tried. STATE_GENE is registered before the
            // nested process starts, because startProcessForEachSelectableWS reports STATE_GENE to
            // myProcessManager when it finishes.
            workstations.Enqueue(delegate
                {
                    this.myProcessManager.resetProcessTimer();
                    this.myProcessManager.resetPossibleAnswers();
                    this.myProcessManager.addPossibleAnswer(STATE_GENE);

                    // Keeps the fixed order WS1 to WS6 and only the flags set true above. With an
                    // empty list, the nested queue holds only its final step, which reports
                    // STATE_GENE at once.
                    LinkedList<String> availableConfigurations = new LinkedList<String>();

                    if (myWorkstations.WS1.canBeSelected)
                    {
                        availableConfigurations.AddLast("WS1");
                    }
                    if (myWorkstations.WS2.canBeSelected)
                    {
                        availableConfigurations.AddLast("WS2");
                    }
                    if (myWorkstations.WS3.canBeSelected)
                    {
                        availableConfigurations.AddLast("WS3");
                    }
                    if (myWorkstations.WS4.canBeSelected)
                    {
                        availableConfigurations.AddLast("WS4");
                    }
                    if (myWorkstations.WS5.canBeSelected)
                    {
                        availableConfigurations.AddLast("WS5");
                    }
                    if (myWorkstations.WS6.canBeSelected)
                    {
                        availableConfigurations.AddLast("WS6");
                    }

                    // selectablesWS is a field, so the nested method can read and advance this
                    // enumerator.
                    this.selectablesWS = availableConfigurations.GetEnumerator();

                    this.startProcessForEachSelectableWS();

                });

            // Last step: ends the process and publishes myGeneratorConfiguration, to which the
            // nested process added one GeneratorID per selectable workstation.
            workstations.Enqueue(delegate
            {
                this.myProcessManager.endOfProcess();

                if (AvailableWorkstations != null)
                {
                    AvailableWorkstations(this, new ObjectEventArgs<GeneratorWorkstationsConfiguration>(myGeneratorConfiguration));
                }
            });


            // The completion delegate does not check cancelled. It marks communications
            // established without requesting the configuration, resets myState to 0 and makes sure
            // the watchdog runs.
            this.myProcessManager.executeCompositeCommands(workstations, "defineConfiguration (Gene)",
            delegate(Boolean cancelled)
            {
                this.generatorHardwareCommunicationsEstablished(false);

                this.myState = 0;

                if (!this.watchdogTimer.Enabled)
                {
                    this.watchdogTimer.Start();
                }
            });
        }



        /// <summary>
        /// Builds and runs the per-workstation queue on forEachSelectableWS, consuming
        /// selectablesWS while building. For each workstation it selects it, tests every
        /// radiography option command, tests the four fluoroscopy modes, runs the nested mode
        /// process, then stores the results as a GeneratorID.
        /// </summary>
        private void startProcessForEachSelectableWS()
        {

            Queue<PlatinumProcess.Execute> forEachConfiguration = new Queue<PlatinumProcess.Execute>();

            // These two shared steps capture no loop variable and read fields only when they run.
            // One instance of each is therefore created on first use and enqueued again for every
            // workstation.
            PlatinumProcess.Execute forEachConfiguration_RaisePollStart = null,
                forEachConfiguration_RaisePollStart2 = null;

            while (this.selectablesWS.MoveNext())
            {
                String currentConfiguration = this.selectablesWS.Current;

                forEachConfiguration.Enqueue(delegate
                {
                    this.forEachSelectableWS.resetProcessTimer();

                    this.forEachSelectableWS.resetPossibleAnswers();
                    this.forEachSelectableWS.addPossibleAnswer(STATE_POLLING);
                    this.forEachSelectableWS.addPossibleAnswer(LATCHING_COMERROR);

                    // Selects the workstation and allows 1000 ms for a poll or communication
                    // error.
                    this.forEachSelectableWS.startProcessTimeout(1000);

                    _serialPortObject.SendCompositeCommand(currentConfiguration);
                });

                if (forEachConfiguration_RaisePollStart == null)
                {
                    forEachConfiguration_RaisePollStart = delegate
                    {
                        this.forEachSelectableWS.resetProcessTimer();

                        // After a communication error it waits for a poll instead of advancing;
                        // otherwise next() moves on to the option tests.
                        if (this.forEachSelectableWS.getAnswer(LATCHING_COMERROR))
                        {
                            this.forEachSelectableWS.resetPossibleAnswers();
                            this.forEachSelectableWS.addPossibleAnswer(STATE_POLLING);
                        }
                        else
                        {
                            this.forEachSelectableWS.next();
                        }
                    };
                }


                forEachConfiguration.Enqueue(forEachConfiguration_RaisePollStart);


                // A fresh enumerator is taken for each workstation, so each one is tested against
                // all 13 commands.
                this.workstationTestCommands = getWorkstationTestCommandsEnumerator();
                while (this.workstationTestCommands.MoveNext())
                {
                    // Declared inside the loop so each pair of delegates keeps its own command.
                    String currentWorkstationCommand = this.workstationTestCommands.Current;

                    forEachConfiguration.Enqueue(delegate
                    {
                        this.forEachSelectableWS.resetProcessTimer();

                        this.forEachSelectableWS.resetPossibleAnswers();
                        // This one step serves FO, ET, FLZ and FS commands, so every reply kind is
                        // registered. The next step decides from the command text which kind
                        // counts.
                        this.forEachSelectableWS.addPossibleAnswer(43);
                        this.forEachSelectableWS.addPossibleAnswer(LATCHING_FLE);
                        this.forEachSelectableWS.addPossibleAnswer(LATCHING_FLZ);
                        this.forEachSelectableWS.addPossibleAnswer(LATCHING_FSC);
                        this.forEachSelectableWS.addPossibleAnswer(LATCHING_COMERROR);
                        this.forEachSelectableWS.addPossibleAnswer(LATCHING_BAD);


                        _serialPortObject.SendCompositeCommand(currentWorkstationCommand);
                    });

                    forEachConfiguration.Enqueue(delegate
                    {
                        this.forEachSelectableWS.resetPossibleAnswers();
                        this.forEachSelectableWS.addPossibleAnswer(STATE_POLLING);

                        // Allows up to 500 ms for the poll while the reply to the option command
                        // is judged.
                        this.forEachSelectableWS.startProcessTimeout(500);

                        Boolean is_conforming = false;

                        String assumedParameter = "";

                        // The expected value comes from the sent command itself: FLZ through
                        // GetCharValue, FO and ET through GetDataValue, and FS through
                        // GetDataValue converted to a byte and passed through
                        // getFilmScreensConversion.
                        if (currentWorkstationCommand.Contains("FLZ"))
                        {
                            assumedParameter = "" + GetCharValue(currentWorkstationCommand) + "";
                        }
                        else if (currentWorkstationCommand.Contains("FO") || currentWorkstationCommand.Contains("ET"))
                        {
                            assumedParameter = "" + this.GetDataValue(currentWorkstationCommand) + "";
                        }
                        else if (currentWorkstationCommand.Contains("FS"))
                        {
                            // Convert.ToByte throws if the data part is not a byte number, and
                            // nothing in this step catches the exception.
                            Byte testValue = Convert.ToByte(this.GetDataValue(currentWorkstationCommand));
                            assumedParameter = "" + GeneratorTools.getFilmScreensConversion(testValue);
                        }

                        // A communication error or a rejection leaves is_conforming false.
                        // Otherwise the reply is parsed the same way as the command and must match
                        // it exactly, and the answer kind for that command must have been
                        // received.
                        if (!this.forEachSelectableWS.getAnswer(LATCHING_COMERROR) &&
                            !this.forEachSelectableWS.getAnswer(LATCHING_BAD))
                        {
                            if (currentWorkstationCommand.Contains("FLZ"))
                            {
                                String answeredZoom = "" + GetCharValue(this.lastValueReceived);
                                if (this.forEachSelectableWS.getAnswer(LATCHING_FLZ))
                                {
                                    is_conforming = answeredZoom.Equals(assumedParameter);
                                }
                            }
                            else if (currentWorkstationCommand.Contains("FO"))
                            {
                                String answeredFocal = "" + this.GetDataValue(this.lastValueReceived);
                                if (this.forEachSelectableWS.getAnswer(43))
                                {
                                    is_conforming = answeredFocal.Equals(assumedParameter);
                                }
                            }
                            else if (currentWorkstationCommand.Contains("ET"))
                            {
                                String answeredExpo = "" + this.GetDataValue(this.lastValueReceived);

                                if (this.forEachSelectableWS.getAnswer(LATCHING_FLE))
                                {
                                    is_conforming = answeredExpo.Equals(assumedParameter);
                                }
                            }
                            else if (currentWorkstationCommand.Contains("FS"))
                            {
                                // The reply goes through the same byte conversion as the sent
                                // value, so for "FS010" both sides are compared in converted form,
                                // not as raw digits.
                                Byte valueReceived = Convert.ToByte(this.GetDataValue(this.lastValueReceived));
                                Byte convertedReceived = GeneratorTools.getFilmScreensConversion(valueReceived);

                                String answeredScreen = "" + convertedReceived;

                                if (this.forEachSelectableWS.getAnswer(LATCHING_FSC))
                                {
                                    is_conforming = answeredScreen.Equals(assumedParameter);
                                }
                            }
                        }

                        // The result goes to the option whose value equals the expected parameter,
                        // and a failed test writes false. If the parameter matches no option,
                        // nothing is written.
                        if (currentWorkstationCommand.Contains("FLZ"))
                        {
                            if (assumedParameter.Equals(this.myMagnifications.bigSize.value))
                            {
                                this.myMagnifications.bigSize.canBeSelected = is_conforming;
                            }
                            else if (assumedParameter.Equals(this.myMagnifications.entireSize.value))
                            {
                                this.myMagnifications.entireSize.canBeSelected = is_conforming;
                            }
                            else if (assumedParameter.Equals(this.myMagnifications.mediumSize.value))
                            {
                                this.myMagnifications.mediumSize.canBeSelected = is_conforming;
                            }
                            else if (assumedParameter.Equals(this.myMagnifications.smallSize.value))
                            {
                                this.myMagnifications.smallSize.canBeSelected = is_conforming;
                            }
                        }
                        else if (currentWorkstationCommand.Contains("FO"))
                        {
                            if (assumedParameter.Equals(this.myFocalSpots.large.value))
                            {
                                this.myFocalSpots.large.canBeSelected = is_conforming;
                            }
                            else if (assumedParameter.Equals(this.myFocalSpots.micro.value))
                            {
                                this.myFocalSpots.micro.canBeSelected = is_conforming;
                            }
                            else if (assumedParameter.Equals(this.myFocalSpots.small.value))
                            {
                                this.myFocalSpots.small.canBeSelected = is_conforming;
                            }
                        }
                        else if (currentWorkstationCommand.Contains("ET"))
                        {
                            if (assumedParameter.Equals(this.myExposureTechniques.AECAuto.value))
                            {
                                this.myExposureTechniques.AECAuto.canBeSelected = is_conforming;
                            }
                            else if (assumedParameter.Equals(this.myExposureTechniques.AECmA.value))
                            {
                                this.myExposureTechniques.AECmA.canBeSelected = is_conforming;
                            }
                            else if (assumedParameter.Equals(this.myExposureTechniques.mAmS.value))
                            {
                                this.myExposureTechniques.mAmS.canBeSelected = is_conforming;
                            }
                            else if (assumedParameter.Equals(this.myExposureTechniques.mAs.value))
                            {
                                this.myExposureTechniques.mAs.canBeSelected = is_conforming;
                            }
                        }
                        else if (currentWorkstationCommand.Contains("FS"))
                        {
                            if (assumedParameter.Equals(this.myFilmScreens.FS1.value))
                            {
                                this.myFilmScreens.FS1.canBeSelected = is_conforming;
                            }
                            else if (assumedParameter.Equals(this.myFilmScreens.FS2.value))
                            {
                                this.myFilmScreens.FS2.canBeSelected = is_conforming;
                            }
                            else if (assumedParameter.Equals(this.myFilmScreens.FS3.value))
                            {
                                this.myFilmScreens.FS3.canBeSelected = is_conforming;
                            }
                        }
                    });
                }


                // Each of the four modes FLF1 to FLF4 is sent and checked the same way, with a
                // fresh enumerator per workstation.
                this.toTestModes = getToTestModesEnumerator();
                while (this.toTestModes.MoveNext())
                {
                    String currentMode = this.toTestModes.Current;

                    forEachConfiguration.Enqueue(delegate
                    {
                        this.forEachSelectableWS.resetProcessTimer();

                        this.forEachSelectableWS.resetPossibleAnswers();
                        this.forEachSelectableWS.addPossibleAnswer(LATCHING_FLF);
                        this.forEachSelectableWS.addPossibleAnswer(LATCHING_COMERROR);
                        this.forEachSelectableWS.addPossibleAnswer(LATCHING_BAD);

                        _serialPortObject.SendCompositeCommand(currentMode);
                    });

                    forEachConfiguration.Enqueue(delegate
                    {
                        this.forEachSelectableWS.resetPossibleAnswers();
                        this.forEachSelectableWS.addPossibleAnswer(STATE_POLLING);

                        // Allows up to 500 ms for the poll. The mode is selectable when
                        // LATCHING_FLF was received and the reply's data part equals the sent one.
                        this.forEachSelectableWS.startProcessTimeout(500);

                        String sentValue = "" + this.GetDataValue(currentMode);
                        Boolean canBeSelected = false;

                        if (this.forEachSelectableWS.getAnswer(LATCHING_FLF))
                        {
                            String answeredValue = "" + this.GetDataValue(this.lastValueReceived);
                            if (this.forEachSelectableWS.getAnswer(LATCHING_FLF))
                            {
                                canBeSelected = answeredValue.Equals(sentValue);
                            }
                        }

                        // Matches the sent value against the four mode slots; the first match is
                        // set and the step returns.
                        if (sentValue.Equals(this.myFluoroscopyModes.continuous.value))
                        {
                            this.myFluoroscopyModes.continuous.canBeSelected = canBeSelected;
                            return;
                        }

                        if (sentValue.Equals(this.myFluoroscopyModes.HLContinuous.value))
                        {
                            this.myFluoroscopyModes.HLContinuous.canBeSelected = canBeSelected;
                            return;
                        }

                        if (sentValue.Equals(this.myFluoroscopyModes.HLPulsed.value))
                        {
                            this.myFluoroscopyModes.HLPulsed.canBeSelected = canBeSelected;
                            return;
                        }

                        if (sentValue.Equals(this.myFluoroscopyModes.pulsed.value))
                        {
                            this.myFluoroscopyModes.pulsed.canBeSelected = canBeSelected;
                            return;
                        }


                    });

                }

                if (forEachConfiguration_RaisePollStart2 == null)
                {
                    // Runs after the mode tests. It lists the modes this workstation accepted in
                    // FLF1 to FLF4 order and starts the nested per-mode process, after registering
                    // STATE_GENE, which that process reports when it ends.
                    forEachConfiguration_RaisePollStart2 = delegate
                    {
                        this.forEachSelectableWS.resetProcessTimer();

                        this.forEachSelectableWS.resetPossibleAnswers();
                        this.forEachSelectableWS.addPossibleAnswer(STATE_GENE);

                        LinkedList<String> availableModes = new LinkedList<String>();

                        // Mapping used here: continuous to FLF1, pulsed to FLF2, HLContinuous to
                        // FLF3 and HLPulsed to FLF4.
                        if (myFluoroscopyModes.continuous.canBeSelected)
                        {
                            availableModes.AddLast("FLF1");
                        }
                        if (myFluoroscopyModes.pulsed.canBeSelected)
                        {
                            availableModes.AddLast("FLF2");
                        }
                        if (myFluoroscopyModes.HLContinuous.canBeSelected)
                        {
                            availableModes.AddLast("FLF3");
                        }
                        if (myFluoroscopyModes.HLPulsed.canBeSelected)
                        {
                            availableModes.AddLast("FLF4");
                        }

                        // Stored in a field because startProcessForEachSelectableFluoroModes reads
                        // selectablesModes from there.
                        this.selectablesModes = availableModes.GetEnumerator();

                        this.startProcessForEachSelectableFluoroModes();
                    };
                }

                forEachConfiguration.Enqueue(forEachConfiguration_RaisePollStart2);

                // Closes one workstation. It names the entry after the data part of the WS
                // command, bundles the current option sets with the FluoroModesID entries from the
                // nested process, and adds the entry to myGeneratorConfiguration.
                forEachConfiguration.Enqueue(delegate
                {
                    String configurationName = "" + GetDataValue(currentConfiguration);

                    GeneratorID tmpID = new GeneratorID(
                        myFocalSpots, myExposureTechniques,
                        myMagnifications, myFilmScreens, myFluoroscopyModes, configurationName);

                    tmpID.myFluoroModes = myFluoroscopyModes;

                    foreach (FluoroModesID fmId in myModesConfiguration)
                    {
                        tmpID.Add(fmId);
                    }
                    myGeneratorConfiguration.Add(tmpID);
                    myGeneratorConfiguration.isDAPEnabled = this.dapEnabled;

                    // The option objects and the mode set are replaced with new instances before
                    // next(), so the next workstation's results go to objects that were not passed
                    // to this GeneratorID.
                    this.myFluoroscopyModes = new FluoroModes();
                    this.myFluoroscopyModes.setValues(false);

                    this.myFocalSpots = new FocalSpots(); 
                    this.myExposureTechniques = new ExposureTechniques(); 
                    this.myFilmScreens = new FilmScreens(); 
                    this.myMagnifications = new Magnifications();

                    this.myModesConfiguration = new HashSet<FluoroModesID>();

                    this.forEachSelectableWS.next();
                });
            }

            // Final step: ends this process and reports STATE_GENE to myProcessManager, which
            // registered that answer before starting this one.
            forEachConfiguration.Enqueue(delegate
                {
                    this.forEachSelectableWS.endOfProcess();

                    this.myProcessManager.newAnswerReceived(STATE_GENE, true);
                });

            // The completion delegate is empty; the outer process continues through the STATE_GENE
            // report in the final step.
            forEachSelectableWS.executeCompositeCommands(forEachConfiguration, "startProcessForEachSelectable (Gene)",
               delegate(Boolean cancelled)
                {

                });
        }




        /// <summary>
        /// Same pattern one level deeper, run on forEachSelectableFluoroMode for the modes in
        /// selectablesModes. It selects each mode, tests 13 fluoroscopy parameter commands, stores
        /// a FluoroModesID, and finally reports STATE_GENE back to forEachSelectableWS.
        /// </summary>
        private void startProcessForEachSelectableFluoroModes()
        {

            Queue<PlatinumProcess.Execute> forEachConfiguration = new Queue<PlatinumProcess.Execute>();

            while (this.selectablesModes.MoveNext())
            {
                String currentConfiguration = this.selectablesModes.Current;

                forEachConfiguration.Enqueue(delegate
                {
                    this.forEachSelectableFluoroMode.resetProcessTimer();

                    this.forEachSelectableFluoroMode.resetPossibleAnswers();
                    this.forEachSelectableFluoroMode.addPossibleAnswer(STATE_POLLING);

                    // Selecting a mode only waits up to 500 ms for a poll; no reply to the mode
                    // command itself is checked.
                    this.forEachSelectableFluoroMode.startProcessTimeout(500);

                    _serialPortObject.SendCompositeCommand(currentConfiguration);
                });


                this.fluoroModesTestCommands = getFluoroModesTestCommandsEnumerator();
                while (this.fluoroModesTestCommands.MoveNext())
                {
                    String currentFluoroModesCommand = this.fluoroModesTestCommands.Current;

                    forEachConfiguration.Enqueue(delegate
                    {
                        this.forEachSelectableFluoroMode.resetProcessTimer();

                        this.forEachSelectableFluoroMode.resetPossibleAnswers();

                        // One step handles FLO, FLA, FLC and FLD commands, so every reply kind is
                        // registered. The next step picks the kind that matters from the command
                        // text.
                        this.forEachSelectableFluoroMode.addPossibleAnswer(41);
                        this.forEachSelectableFluoroMode.addPossibleAnswer(LATCHING_FLA);
                        this.forEachSelectableFluoroMode.addPossibleAnswer(LATCHING_FLC);
                        this.forEachSelectableFluoroMode.addPossibleAnswer(LATCHING_FLD);
                        this.forEachSelectableFluoroMode.addPossibleAnswer(LATCHING_BAD);
                        this.forEachSelectableFluoroMode.addPossibleAnswer(LATCHING_COMERROR);

                        _serialPortObject.SendCompositeCommand(currentFluoroModesCommand);
                    });

                    forEachConfiguration.Enqueue(delegate
                    {
                        this.forEachSelectableFluoroMode.resetPossibleAnswers();
                        this.forEachSelectableFluoroMode.addPossibleAnswer(STATE_POLLING);

                        this.forEachSelectableFluoroMode.startProcessTimeout(500);

                        // Expected and answered values are both data parts from GetDataValue, one
                        // taken from the sent command and one from lastValueReceived. They must be
                        // equal, and the matching answer kind must have been received.
                        String assumedParameter = "" + this.GetDataValue(currentFluoroModesCommand);
                        Boolean is_conforming = false;

                        if (!this.forEachSelectableFluoroMode.getAnswer(LATCHING_BAD) &&
                            !this.forEachSelectableFluoroMode.getAnswer(LATCHING_COMERROR))
                        {
                            String answeredParameter = "" + this.GetDataValue(this.lastValueReceived);

                            if (currentFluoroModesCommand.Contains("FLO"))
                            {
                                if (this.forEachSelectableFluoroMode.getAnswer(41))
                                {
                                    is_conforming = answeredParameter.Equals(assumedParameter);
                                }
                            }
                            else if (currentFluoroModesCommand.Contains("FLA"))
                            {
                                if (this.forEachSelectableFluoroMode.getAnswer(LATCHING_FLA))
                                {
                                    is_conforming = answeredParameter.Equals(assumedParameter);
                                }
                            }
                            else if (currentFluoroModesCommand.Contains("FLC"))
                            {
                                if (this.forEachSelectableFluoroMode.getAnswer(LATCHING_FLC))
                                {
                                    is_conforming = answeredParameter.Equals(assumedParameter);
                                }
                            }
                            else if (currentFluoroModesCommand.Contains("FLD"))
                            {
                                if (this.forEachSelectableFluoroMode.getAnswer(LATCHING_FLD))
                                {
                                    is_conforming = answeredParameter.Equals(assumedParameter);
                                }
                            }
                        }


                        // Results go to the option with the expected value. For FLA, a match on kv
                        // also sets kvMa, so both follow the same test.
                        if (currentFluoroModesCommand.Contains("FLO"))
                        {
                            if (assumedParameter.Equals(this.myFluoroscopyABSCurve.disabled.value))
                            {
                                this.myFluoroscopyABSCurve.disabled.canBeSelected = is_conforming;
                            }
                            else if (assumedParameter.Equals(this.myFluoroscopyABSCurve.one.value))
                            {
                                this.myFluoroscopyABSCurve.one.canBeSelected = is_conforming;
                            }

                            else if (assumedParameter.Equals(this.myFluoroscopyABSCurve.two.value))
                            {
                                this.myFluoroscopyABSCurve.two.canBeSelected = is_conforming;
                            }

                            else if (assumedParameter.Equals(this.myFluoroscopyABSCurve.three.value))
                            {
                                this.myFluoroscopyABSCurve.three.canBeSelected = is_conforming;
                            }
                        }
                        else if (currentFluoroModesCommand.Contains("FLA"))
                        {
                            if (assumedParameter.Equals(this.myFluoroscopyABS.kv.value))
                            {
                                this.myFluoroscopyABS.kv.canBeSelected = is_conforming;
                                this.myFluoroscopyABS.kvMa.canBeSelected = is_conforming;
                            }

                            else if (assumedParameter.Equals(this.myFluoroscopyABS.inactive.value))
                            {
                                this.myFluoroscopyABS.inactive.canBeSelected = is_conforming;
                            }
                        }
                        else if (currentFluoroModesCommand.Contains("FLC"))
                        {
                            if (assumedParameter.Equals(this.myFluoroscopyToRADCurve.disabled.value))
                            {
                                this.myFluoroscopyToRADCurve.disabled.canBeSelected = is_conforming;
                            }

                            else if (assumedParameter.Equals(this.myFluoroscopyToRADCurve.one.value))
                            {
                                this.myFluoroscopyToRADCurve.one.canBeSelected = is_conforming;
                            }

                            else if (assumedParameter.Equals(this.myFluoroscopyToRADCurve.two.value))
                            {
                                this.myFluoroscopyToRADCurve.two.canBeSelected = is_conforming;
                            }

                            else if (assumedParameter.Equals(this.myFluoroscopyToRADCurve.three.value))
                            {
                                this.myFluoroscopyToRADCurve.three.canBeSelected = is_conforming;
                            }
                        }
                        else if (currentFluoroModesCommand.Contains("FLD"))
                        {
                            if (assumedParameter.Equals(this.myFluoroscopyDoseLevel.disabled.value))
                            {
                                this.myFluoroscopyDoseLevel.disabled.canBeSelected = is_conforming;
                            }

                            else if (assumedParameter.Equals(this.myFluoroscopyDoseLevel.one.value))
                            {
                                this.myFluoroscopyDoseLevel.one.canBeSelected = is_conforming;
                            }

                            else if (assumedParameter.Equals(this.myFluoroscopyDoseLevel.two.value))
                            {
                                this.myFluoroscopyDoseLevel.two.canBeSelected = is_conforming;
                            }
                        }
                    });
                }


                // Closes one mode. It names the mode after the data part of its FLF command and
                // stores the four option sets as a FluoroModesID in myModesConfiguration. It then
                // replaces those sets with new instances reset by setValues(false) before moving
                // on.
                forEachConfiguration.Enqueue(delegate
                {
                    this.forEachSelectableFluoroMode.resetProcessTimer();

                    String configurationName = "" + GetDataValue(currentConfiguration);

                    FluoroModesID tmpFluoroMode = new FluoroModesID(
                        myFluoroscopyABS, myFluoroscopyABSCurve, myFluoroscopyToRADCurve, myFluoroscopyDoseLevel, configurationName);

                    this.myModesConfiguration.Add(tmpFluoroMode);

                    this.myFluoroscopyABS = new FluoroABS();
                    this.myFluoroscopyABS.setValues(false);
                    this.myFluoroscopyABSCurve = new FluoroCurve(); 
                    this.myFluoroscopyABSCurve.setValues(false);
                    this.myFluoroscopyToRADCurve = new FluoroCurve();
                    this.myFluoroscopyToRADCurve.setValues(false);
                    this.myFluoroscopyDoseLevel = new FluoroDose();
                    this.myFluoroscopyDoseLevel.setValues(false);

                    this.forEachSelectableFluoroMode.next();
                });
            }


            // Reports STATE_GENE to forEachSelectableWS, which registered it just before starting
            // this process.
            forEachConfiguration.Enqueue(delegate
            {
                this.forEachSelectableFluoroMode.endOfProcess();

                this.forEachSelectableWS.newAnswerReceived(STATE_GENE, true);
            });


            forEachSelectableFluoroMode.executeCompositeCommands(forEachConfiguration, "startProcessForEachSelectableFluoroModes (Gene)",
               delegate(Boolean cancelled)
               {

               });
        }



        /// <summary>
        /// Candidate workstation commands, tried in this order by defineConfiguration.
        /// </summary>
        private static LinkedList<String>.Enumerator getToTestWorkstationsEnumerator()
        {
            String[] toTest = new String[] { "WS1", "WS2", "WS3", "WS4", "WS5", "WS6" };
            LinkedList<String> activesWS = new LinkedList<String>(toTest);

            return activesWS.GetEnumerator();
        }

        /// <summary>
        /// Option commands sent to each selectable workstation. The checks apply FO to
        /// myFocalSpots, ET to myExposureTechniques, FLZ to myMagnifications and FS to
        /// myFilmScreens.
        /// </summary>
        private static LinkedList<String>.Enumerator getWorkstationTestCommandsEnumerator()
        {
            String[] toTest = new String[] 
            { "FO0", "FO1", "FO2", 
                "ET0", "ET1", "ET2", 
                "FLZ0", "FLZ1", "FLZ2", "FLZ3", 
                "FS001", "FS010", "FS100" 
            };
            LinkedList<String> activesWSS = new LinkedList<String>(toTest);

            return activesWSS.GetEnumerator();
        }

        /// <summary>
        /// Parameter commands sent per fluoroscopy mode. The checks apply FLO to
        /// myFluoroscopyABSCurve, FLA to myFluoroscopyABS, FLC to myFluoroscopyToRADCurve and FLD
        /// to myFluoroscopyDoseLevel.
        /// </summary>
        private static LinkedList<String>.Enumerator getFluoroModesTestCommandsEnumerator()
        {
            String[] toTest = new String[] 
            { "FLO1", "FLO2", "FLO3", "FLO0",
              "FLA0", "FLA1",
              "FLC0", "FLC1", "FLC2", "FLC3",
              "FLD0", "FLD1", "FLD2"
            };
            LinkedList<String> activesFMS = new LinkedList<String>(toTest);

            return activesFMS.GetEnumerator();
        }

        /// <summary>
        /// The four fluoroscopy mode commands tested for each workstation.
        /// </summary>
        private static LinkedList<String>.Enumerator getToTestModesEnumerator()
        {
            String[] toTest = new String[] { "FLF1", "FLF2", "FLF3", "FLF4" };

            LinkedList<String> activeModesList = new LinkedList<String>(toTest);

            return activeModesList.GetEnumerator();

        }
        #endregion

        #region Methods
        /// <summary>
        /// Stops the running timers and raises the communications-failed event with false before
        /// the test. The test runs on a BackgroundWorkerTimerChecked with defineConfiguration as
        /// its work. defineConfigurationEnded logs any error, and the third delegate logs a failure
        /// to start.
        /// </summary>
        public void runConfigurationTest()
        {

            this.stopEachTimers();

            if (GeneratorHardwareCommunicationsFailed != null)
            {
                this.GeneratorHardwareCommunicationsFailed(this, new BoolEventArgs(false));
            }


            this.myPingWaiter = new BackgroundWorkerTimerChecked(5000, defineConfiguration,
            defineConfigurationEnded, delegate(Object o)
            {
                myLogs.addLogEntry("Unable to start generator test thread", EventTypes.error);
            });

            this.myPingWaiter.start();
        }

        /// <summary>
        /// Forwards the receptor data to the serial port only when the UseARO setting converts to
        /// true; otherwise the call does nothing.
        /// </summary>
        public void sendDetectorUpdate(Int32 receptorData)
        {
            if (Convert.ToBoolean(myApp.settings.UseARO))
            {
                _serialPortObject.sendDetectorUpdate(receptorData);
            }
        }


        /// <summary>
        /// Logs the full exception message when defineConfiguration threw; a normal completion adds
        /// nothing.
        /// </summary>
        private void defineConfigurationEnded(RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                myLogs.addLogEntry(PlatinumTools.getEntireExceptionMessage(e.Error), EventTypes.error);
            }
        }

        #endregion

        public Boolean isHardwareConnectionInitiated()
        {
            return this.IsGeneratorInitialized;
        }

        /// <summary>
        /// True when the hardware link is initialized or the simulator is running.
        /// </summary>
        public Boolean isConnected()
        {
            return this.isHardwareConnectionInitiated() || this.isSimulatorRunning();
        }

        /// <summary>
        /// Called once a link is confirmed and again after a configuration run. It resets the
        /// state, clears any pending latching acknowledgement, reopens sending, and logs and
        /// requests the configuration only when hasToAskForConfig is true. The flags are updated
        /// before the event is raised, then STATE_COMINIT is reported to myProcessManager.
        /// </summary>
        public void generatorHardwareCommunicationsEstablished(Boolean hasToAskForConfig)
        {

            this.hasToRefreshAll = true;

            if (!watchdogTimer.Enabled)
            {
                this.watchdogTimer.Start();
            }
            this.myState = 0;

            this.waitingForLatchingHMIAck = null;



            _serialPortObject.forbidSendings = false;

            if (hasToAskForConfig)
            {
                myLogs.addLogEntry("Generator connection opened successfully", EventTypes.information);

                getGeneratorConfiguration();
            }

            this.IsGeneratorInitialized = true;
            this.openingConnexions = false;

            if (GeneratorHardwareCommunicationsEstablished != null)
            {
                GeneratorHardwareCommunicationsEstablished(this, new EventArgs());
            }

            this.myProcessManager.newAnswerReceived(GeneratorService.STATE_COMINIT, true);

        }

        /// <summary>
        /// Records whether the loss came with errors, stops every timer so no further polls are
        /// sent, then closes the port.
        /// </summary>
        public void generatorHardwareCommunicationsFailed(Boolean withErrors)
        {
            this.endedWithErrors = withErrors;

            this.stopEachTimers();
            _serialPortObject.CloseCOM();
        }

        /// <summary>
        /// Does nothing unless a latching acknowledgement is pending. The acknowledgement is sent
        /// only from a console allowed to acknowledge. The reset event and the return to the
        /// established state happen either way, and that return clears waitingForLatchingHMIAck.
        /// </summary>
        public void fatalErrorAcknowledge()
        {
            if (this.waitingForLatchingHMIAck != null)
            {
                if (this.canAcknowledge())
                {
                    _serialPortObject.SendImmediateCommand(this.waitingForLatchingHMIAck);
                }

                if (LatchingErrorReset != null)
                {
                    LatchingErrorReset(this, new EventArgs());
                }
                generatorHardwareCommunicationsEstablished(false);
            }
        }

        /// <summary>
        /// Starting resets the fluoroscopy time to 0 and wakes askForFluoroRefresh. Stopping clears
        /// hasToRefreshFluoro, which ends that loop's inner polling, and sets hasToRefreshAll
        /// again.
        /// </summary>
        private void startFluoroRefresh(Boolean start)
        {
           
               
                if (start)
                {
                    scopyTime = 0;

                    hasToRefreshAll = false;
                    wakeFluoroRefreshes.Set();
                }
                else
                {
                    this.hasToRefreshFluoro = false;
                    this.hasToRefreshAll = true;
                }
            
        }
        /// <summary>
        /// Long-running worker loop. It sleeps on wakeFluoroRefreshes until startFluoroRefresh
        /// signals, waits 500 ms, then polls every half second until hasToRefreshFluoro is cleared,
        /// and goes back to waiting.
        /// </summary>
        private void askForFluoroRefresh(DoWorkEventArgs e)
        {
            while (true)
            {
                wakeFluoroRefreshes.WaitOne();

                this.hasToRefreshFluoro = true;

                Thread.Sleep(500);

                while (this.hasToRefreshFluoro)
                {
                    DateTime startQuery = DateTime.Now;

                    if (this.hasToRefreshFluoro)
                    {
                        // Time advances by 0.5 per tick, not by the clock: after 5 ticks,
                        // scopyTime is 2.5 and IntervalTimer is 2. IntervalTimer first exceeds 600
                        // at tick 1202 (scopyTime 601.0). From then on, MaxScopyDurationReached is
                        // raised on every tick on a console that can acknowledge.
                        this.scopyTime += 0.5;
                        this.FluoroParameters.IntervalTimer = Math.Truncate(this.scopyTime);

                        if (this.FluoroParameters.IntervalTimer > 600 &&
                            this.canAcknowledge())
                        {
                            if (MaxScopyDurationReached != null)
                            {
                                MaxScopyDurationReached(this, new EventArgs());
                            }
                        }

                        // A failing event handler is logged and does not stop polling, because the
                        // finally block sends the query in every case.
                        try
                        {
                            if (FluoroTimerEvent != null)
                            {
                                FluoroTimerEvent(this, new ObjectEventArgs<Nullable<Double>>(this.FluoroParameters.IntervalTimer));
                            }
                        }
                        catch (Exception ex)
                        {
                            myLogs.addLogEntry("GeneratorService cannot refresh parameters - " + PlatinumTools.getEntireExceptionMessage(ex), EventTypes.error);
                        }
                        finally
                        {
                            String fluoroCommand = "";

                            // With DAP enabled, the poll also requests DR.
                            if (this.dapEnabled)
                            {
                                fluoroCommand = "ST FLK? FLM? FLT? DR";
                            }
                            else
                            {
                                fluoroCommand = "ST FLK? FLM? FLT?";
                            }

                            _serialPortObject.SendCompositeCommand(fluoroCommand);
                        }
                    }

                    // Sleeps only for the rest of the 500 ms period. A tick that took 120 ms
                    // sleeps 380 ms; one that took 500 ms or more starts the next tick at once.
                    DateTime endQuery = DateTime.Now;

                    TimeSpan delta = endQuery.Subtract(startQuery);
                    if (delta.TotalMilliseconds < 500)
                    {
                        Thread.Sleep(Convert.ToInt32(500 - delta.TotalMilliseconds));
                    }
                }

                
            }
        }


        /// <summary>
        /// Acknowledging is allowed only on a console not in SlaveConsole mode, and only when the
        /// CanAcknowledgeGenerator setting converts to true.
        /// </summary>
        private Boolean canAcknowledge()
        {
            return (this.myApp.settings.multiconsoleMode != PlatinumIDs.MulticlientsModes.SlaveConsole)
                && Convert.ToBoolean(myApp.settings.CanAcknowledgeGenerator);
        }


        /// <summary>
        /// Sends the command built by getRefreshCommand with loadingWS false. A false return is
        /// only written to the console, and an exception is logged without reaching the caller.
        /// </summary>
        private void RefreshParameters(String fresh)
        {
            try
            {
                String theCommand = getRefreshCommand(fresh, false);

                if (!_serialPortObject.SendCompositeCommand(theCommand))
                {
                    Console.WriteLine("Unable to send : " + theCommand);
                }


            }
            catch (Exception e)
            {
                myLogs.addLogEntry("GeneratorService cannot refresh parameters - " + PlatinumTools.getEntireExceptionMessage(e), EventTypes.error);
            }

        }

        /// <summary>
        /// Appends " DA" only to the exact string "ST RR RF RS FLO?", and only with DAP enabled, no
        /// DAP test running and no workstation loading. That string then becomes "ST RR RF RS FLO?
        /// DA"; any other string is returned unchanged.
        /// </summary>
        public String getRefreshCommand(String fresh, Boolean loadingWS)
        {

            String temp = fresh;
            if (fresh.Equals("ST RR RF RS FLO?") && this.dapEnabled && !this.runningDAPTest && !loadingWS)
            {
                temp += " DA";
            }
            return temp;
        }

        /// <summary>
        /// Does nothing while a DAP test runs. Otherwise it calls Stop then Start, so the timer is
        /// restarted whether or not it was running.
        /// </summary>
        private void DAPQueryTimer()
        {
            if (!this.runningDAPTest)
            {
                if (this.myDAPQueryTimer.Enabled)
                {
                    this.myDAPQueryTimer.Stop();
                }

                this.myDAPQueryTimer.Start();
            }
        }





        /// <summary>
        /// Initialize the serial port with the right port and other parameters.
        /// </summary>
        private void InitializeSerialPort(UInt16 portNumber, Boolean simulate)
        {
            // The port object is given this service as its interface before the port is opened.
            _serialPortObject.myInterface = this;

            // OpenCOM's result is treated as a failure flag. False raises COMPortChanged with the
            // port number and calls startPingWaiting; true closes communications as failed without
            // errors.
            Boolean openFailed = _serialPortObject.OpenCOM(portNumber, simulate);

            if (!openFailed)
            {
                if (COMPortChanged != null)
                {
                    COMPortChanged(this, new IntEventArgs(portNumber));
                }

                this.startPingWaiting();
            }
            else
            {
                this.generatorHardwareCommunicationsFailed(false);
            }
        }


        /// <summary>
        /// Without an initialized link, it reports STATE_NOCOM to myProcessManager and raises the
        /// failed event. With a link, it raises the opening event once and sets openingConnexions
        /// so repeated calls do nothing, then closes through generatorHardwareCommunicationsFailed.
        /// openingConnexions is cleared again in generatorHardwareCommunicationsEstablished.
        /// </summary>
        public void closeCommunications()
        {
            if (!IsGeneratorInitialized)
            {
                this.myProcessManager.newAnswerReceived(GeneratorService.STATE_NOCOM, true);

                if (GeneratorHardwareCommunicationsFailed != null)
                {
                    GeneratorHardwareCommunicationsFailed(this, new BoolEventArgs(false));
                }
            }
            else if (!openingConnexions)
            {
                this.openingConnexions = true;


                if (GeneratorHardwareCommunicationsOpening != null)
                {
                    GeneratorHardwareCommunicationsOpening(this, new EventArgs());
                }

                this.generatorHardwareCommunicationsFailed(false);
            }
        }

    }
}
