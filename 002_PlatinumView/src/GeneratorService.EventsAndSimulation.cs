/*
 * Turns generator error codes into localized and English messages, raises the matching events, and
 * loads APR settings into the generator through step sequences run by myProcessManager. Each step
 * clears and arms the answers it accepts and a timeout, then sends a command; the next step reads
 * which answer arrived. Prep and scopy handle states block APR loading and narrow the periodic
 * refresh. The rest forwards multiconsole commands, reacts to a closed link, drives the simulator
 * and opens the connection on a background worker. hasToRefreshAll and myState are paused by the
 * APR sequences and restored by their completion callbacks, while openingConnexions and initTimer
 * gate new connection attempts.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.ComponentModel;
using System.Threading;
using Microsoft.Win32.SafeHandles;
using System.Windows;
using System.Timers;

namespace PlatinumView
{
    public partial class GeneratorService : IDisposable
    {
        #region MRZ
        /// <summary>
        /// Builds "EG&lt;code&gt; : &lt;text&gt;" from the geneErrorN string of the chosen language
        /// table. For example, error 5 with inEnglish false gives "EG5 : " followed by
        /// myLanguageSettings.traductions.geneError5. Codes with no case fall to default: 68, 69,
        /// 76 to 99, 106 to 199, anything above 225 and anything below 1. Default logs the code and
        /// returns unknownGeneratorError with no EG prefix.
        /// </summary>
        private string get_Indico100_MessageFromErrorNumber(int error, bool inEnglish = false)
        {
            LangModel myTrad;
            // inEnglish selects the English table whatever the user's language is, so the same
            // code can be reported both in the user's language and in English.
            if (inEnglish)
                myTrad = myApp.englishLanguageSettings.traductions;
            else
                myTrad = myApp.myLanguageSettings.traductions;
            String errorMessage = "";
            switch (error)
            {
                case 1: errorMessage = "E" + "G" + error + " : " + myTrad.geneError1;
                    break;
                case 2: errorMessage = "E" + "G" + error + " : " + myTrad.geneError2;
                    break;
                case 3: errorMessage = "E" + "G" + error + " : " + myTrad.geneError3;
                    break;
                case 4: errorMessage = "E" + "G" + error + " : " + myTrad.geneError4;
                    break;
                case 5: errorMessage = "E" + "G" + error + " : " + myTrad.geneError5;
                    break;
                case 6: errorMessage = "E" + "G" + error + " : " + myTrad.geneError6;
                    break;
                case 7: errorMessage = "E" + "G" + error + " : " + myTrad.geneError7;
                    break;
                case 8: errorMessage = "E" + "G" + error + " : " + myTrad.geneError8;
                    break;
                case 9: errorMessage = "E" + "G" + error + " : " + myTrad.geneError9;
                    break;
                case 10: errorMessage = "E" + "G" + error + " : " + myTrad.geneError10;
                    break;
                case 11: errorMessage = "E" + "G" + error + " : " + myTrad.geneError11;
                    break;
                case 12: errorMessage = "E" + "G" + error + " : " + myTrad.geneError12;
                    break;
                case 13: errorMessage = "E" + "G" + error + " : " + myTrad.geneError13;
                    break;
                case 14: errorMessage = "E" + "G" + error + " : " + myTrad.geneError14;
                    break;
                case 15: errorMessage = "E" + "G" + error + " : " + myTrad.geneError15;
                    break;
                case 16: errorMessage = "E" + "G" + error + " : " + myTrad.geneError16;
                    break;
                case 17: errorMessage = "E" + "G" + error + " : " + myTrad.geneError17;
                    break;
                case 18: errorMessage = "E" + "G" + error + " : " + myTrad.geneError18;
                    break;
                case 19: errorMessage = "E" + "G" + error + " : " + myTrad.geneError19;
                    break;
                case 20: errorMessage = "E" + "G" + error + " : " + myTrad.geneError20;
                    break;
                case 21: errorMessage = "E" + "G" + error + " : " + myTrad.geneError21;
                    break;
                case 22: errorMessage = "E" + "G" + error + " : " + myTrad.geneError22;
                    break;
                case 23: errorMessage = "E" + "G" + error + " : " + myTrad.geneError23;
                    break;
                case 24: errorMessage = "E" + "G" + error + " : " + myTrad.geneError24;
                    break;
                case 25: errorMessage = "E" + "G" + error + " : " + myTrad.geneError25;
                    break;
                case 26: errorMessage = "E" + "G" + error + " : " + myTrad.geneError26;
                    break;
                case 27: errorMessage = "E" + "G" + error + " : " + myTrad.geneError27;
                    break;
                case 28: errorMessage = "E" + "G" + error + " : " + myTrad.geneError28;
                    break;
                case 29: errorMessage = "E" + "G" + error + " : " + myTrad.geneError29;
                    break;
                case 30: errorMessage = "E" + "G" + error + " : " + myTrad.geneError30;
                    break;
                case 31: errorMessage = "E" + "G" + error + " : " + myTrad.geneError31;
                    break;
                case 32: errorMessage = "E" + "G" + error + " : " + myTrad.geneError32;
                    break;
                case 33: errorMessage = "E" + "G" + error + " : " + myTrad.geneError33;
                    break;
                case 34: errorMessage = "E" + "G" + error + " : " + myTrad.geneError34;
                    break;
                case 35: errorMessage = "E" + "G" + error + " : " + myTrad.geneError35;
                    break;
                case 36: errorMessage = "E" + "G" + error + " : " + myTrad.geneError36;
                    break;
                case 37: errorMessage = "E" + "G" + error + " : " + myTrad.geneError37;
                    break;
                case 38: errorMessage = "E" + "G" + error + " : " + myTrad.geneError38;
                    break;
                case 39: errorMessage = "E" + "G" + error + " : " + myTrad.geneError39;
                    break;
                case 40: errorMessage = "E" + "G" + error + " : " + myTrad.geneError40;
                    break;
                case 41: errorMessage = "E" + "G" + error + " : " + myTrad.geneError41;
                    break;
                case 42: errorMessage = "E" + "G" + error + " : " + myTrad.geneError42;
                    break;
                case 43: errorMessage = "E" + "G" + error + " : " + myTrad.geneError43;
                    break;
                case 44: errorMessage = "E" + "G" + error + " : " + myTrad.geneError44;
                    break;
                case 45: errorMessage = "E" + "G" + error + " : " + myTrad.geneError45;
                    break;
                case 46: errorMessage = "E" + "G" + error + " : " + myTrad.geneError46;
                    break;
                case 47: errorMessage = "E" + "G" + error + " : " + myTrad.geneError47;
                    break;
                case 48: errorMessage = "E" + "G" + error + " : " + myTrad.geneError48;
                    break;
                case 49: errorMessage = "E" + "G" + error + " : " + myTrad.geneError49;
                    break;
                case 50: errorMessage = "E" + "G" + error + " : " + myTrad.geneError50;
                    break;
                case 51: errorMessage = "E" + "G" + error + " : " + myTrad.geneError51;
                    break;
                case 52: errorMessage = "E" + "G" + error + " : " + myTrad.geneError52;
                    break;
                case 53: errorMessage = "E" + "G" + error + " : " + myTrad.geneError53;
                    break;
                case 54: errorMessage = "E" + "G" + error + " : " + myTrad.geneError54;
                    break;
                case 55: errorMessage = "E" + "G" + error + " : " + myTrad.geneError55;
                    break;
                case 56: errorMessage = "E" + "G" + error + " : " + myTrad.geneError56;
                    break;
                case 57: errorMessage = "E" + "G" + error + " : " + myTrad.geneError57;
                    break;
                case 58: errorMessage = "E" + "G" + error + " : " + myTrad.geneError58;
                    break;
                case 59: errorMessage = "E" + "G" + error + " : " + myTrad.geneError59;
                    break;
                case 60: errorMessage = "E" + "G" + error + " : " + myTrad.geneError60;
                    break;
                case 61: errorMessage = "E" + "G" + error + " : " + myTrad.geneError61;
                    break;
                case 62: errorMessage = "E" + "G" + error + " : " + myTrad.geneError62;
                    break;
                case 63: errorMessage = "E" + "G" + error + " : " + myTrad.geneError63;
                    break;
                case 64: errorMessage = "E" + "G" + error + " : " + myTrad.geneError64;
                    break;
                case 65: errorMessage = "E" + "G" + error + " : " + myTrad.geneError65;
                    break;
                case 66: errorMessage = "E" + "G" + error + " : " + myTrad.geneError66;
                    break;
                case 67: errorMessage = "E" + "G" + error + " : " + myTrad.geneError67;
                    break;
                case 70: errorMessage = "E" + "G" + error + " : " + myTrad.geneError70;
                    break;
                case 71: errorMessage = "E" + "G" + error + " : " + myTrad.geneError71;
                    break;
                case 72: errorMessage = "E" + "G" + error + " : " + myTrad.geneError72;
                    break;
                case 73: errorMessage = "E" + "G" + error + " : " + myTrad.geneError73;
                    break;
                case 74: errorMessage = "E" + "G" + error + " : " + myTrad.geneError74;
                    break;
                case 75: errorMessage = "E" + "G" + error + " : " + myTrad.geneError75;
                    break;
                case 100: errorMessage = "E" + "G" + error + " : " + myTrad.geneError100;
                    break;
                case 101: errorMessage = "E" + "G" + error + " : " + myTrad.geneError101;
                    break;
                case 102: errorMessage = "E" + "G" + error + " : " + myTrad.geneError102;
                    break;
                case 103: errorMessage = "E" + "G" + error + " : " + myTrad.geneError103;
                    break;
                case 104: errorMessage = "E" + "G" + error + " : " + myTrad.geneError104;
                    break;
                case 105: errorMessage = "E" + "G" + error + " : " + myTrad.geneError105;
                    break;
                case 200: errorMessage = "E" + "G" + error + " : " + myTrad.geneError200;
                    break;
                case 201: errorMessage = "E" + "G" + error + " : " + myTrad.geneError201;
                    break;
                case 202: errorMessage = "E" + "G" + error + " : " + myTrad.geneError202;
                    break;
                case 203: errorMessage = "E" + "G" + error + " : " + myTrad.geneError203;
                    break;
                case 204: errorMessage = "E" + "G" + error + " : " + myTrad.geneError204;
                    break;
                case 205: errorMessage = "E" + "G" + error + " : " + myTrad.geneError205;
                    break;
                case 206: errorMessage = "E" + "G" + error + " : " + myTrad.geneError206;
                    break;
                case 207: errorMessage = "E" + "G" + error + " : " + myTrad.geneError207;
                    break;
                case 208: errorMessage = "E" + "G" + error + " : " + myTrad.geneError208;
                    break;
                case 209: errorMessage = "E" + "G" + error + " : " + myTrad.geneError209;
                    break;
                case 210: errorMessage = "E" + "G" + error + " : " + myTrad.geneError210;
                    break;
                case 211: errorMessage = "E" + "G" + error + " : " + myTrad.geneError211;
                    break;
                case 212: errorMessage = "E" + "G" + error + " : " + myTrad.geneError212;
                    break;
                case 213: errorMessage = "E" + "G" + error + " : " + myTrad.geneError213;
                    break;
                case 214: errorMessage = "E" + "G" + error + " : " + myTrad.geneError214;
                    break;
                case 215: errorMessage = "E" + "G" + error + " : " + myTrad.geneError215;
                    break;
                case 216: errorMessage = "E" + "G" + error + " : " + myTrad.geneError216;
                    break;
                case 217: errorMessage = "E" + "G" + error + " : " + myTrad.geneError217;
                    break;
                case 218: errorMessage = "E" + "G" + error + " : " + myTrad.geneError218;
                    break;
                case 219: errorMessage = "E" + "G" + error + " : " + myTrad.geneError219;
                    break;
                case 220: errorMessage = "E" + "G" + error + " : " + myTrad.geneError220;
                    break;
                case 221: errorMessage = "E" + "G" + error + " : " + myTrad.geneError221;
                    break;
                case 222: errorMessage = "E" + "G" + error + " : " + myTrad.geneError222;
                    break;
                case 223: errorMessage = "E" + "G" + error + " : " + myTrad.geneError223;
                    break;
                case 224: errorMessage = "E" + "G" + error + " : " + myTrad.geneError224;
                    break;
                case 225: errorMessage = "E" + "G" + error + " : " + myTrad.geneError225;
                    break;
                // Runs once per lookup. sendErrorEvent looks up a type-1 code twice, once
                // localized and once in English, so an unknown code produces two log entries.
                default: myLogs.addLogEntry("Generator sent an unknown error number : " + error, 1);
                    errorMessage = myTrad.unknownGeneratorError;
                    break;
            }
            return errorMessage;
        }

        /// <summary>
        /// Works only for GeneratorType 1 or 0; any other value leaves both messages empty, so
        /// neither error event fires. It makes two passes: the localized text goes to
        /// GeneratorIsInError and the English text to GeneratorEnglishError. Each event is raised
        /// only when its text is non-empty, and both carry the same latching flag.
        /// </summary>
        private void sendErrorEvent(int error, bool latching)
        {
            string errorMessage = "";
            if (myApp.settings.GeneratorType == 1)
            {
                if (error != 221 || latching)  //221 is masked for the Indico generator
                {
                    errorMessage = get_Indico100_MessageFromErrorNumber(error);
                }
                else
                    myLogs.addLogEntry("Generator masked error thrown : " + get_Indico100_MessageFromErrorNumber(error), 1);
            }
            else if (myApp.settings.GeneratorType == 0)
            {
                // Type 0 uses get_IQ_MessageFromErrorNumber with no masking, so every code reaches
                // the event step.
                errorMessage = get_IQ_MessageFromErrorNumber(error, false);
            }
            // Runs before the message events and ignores the 221 mask, so code-specific events
            // still fire for an error whose message is suppressed.
            raiseGeneratorEvents(error);
            if (!string.IsNullOrEmpty(errorMessage))
            {
                GeneratorIsInError?.Invoke(this, new GeneratorErrorArgs(errorMessage, latching));
            }

            // The English lookup does not apply the 221 mask. A non-latching 221 on type 1
            // therefore raises GeneratorEnglishError even though GeneratorIsInError stays silent.
            if (myApp.settings.GeneratorType == 1)
            {
                errorMessage = get_Indico100_MessageFromErrorNumber(error, true);
            }
            else if (myApp.settings.GeneratorType == 0)
            {
                errorMessage = get_IQ_MessageFromErrorNumber(error, true);
            }
            if (!string.IsNullOrEmpty(errorMessage))
            {
                GeneratorEnglishError?.Invoke(this, new GeneratorErrorArgs(errorMessage, latching));
            }
        }

        /// <summary>
        /// Maps single codes to dedicated events as the inner comment describes; every other code,
        /// and every other GeneratorType value, raises nothing here.
        /// </summary>
        private void raiseGeneratorEvents(int error)
        {
            if (myApp.settings.GeneratorType == 1)
            {
                // Code 201 on the Indico generator and code 959 on the other type both mean the
                // handle was pressed, so they raise FluoroWarningExceeded besides any error
                // message.
                if (error == 201)
                {
                    FluoroWarningExceeded?.Invoke(this, new EventArgs());
                }
            }else if(myApp.settings.GeneratorType == 0)
            {
                if (error == 959)
                {
                    FluoroWarningExceeded?.Invoke(this, new EventArgs());
                }
            }
        }

        private void sendGeneratorStatusEvent()
        {
            // Unlike the parameter senders below, this one publishes without a completeness check,
            // and the nullable status can be passed on as null.
            EventUpdateGeneratorStatus?.Invoke(this, new ObjectEventArgs<byte?>(SystemParameters.GeneratorStatus));
        }

        /// <summary>
        /// Each parameter event fires only when isComplete accepts the object. Until then an update
        /// is dropped rather than queued, and the next call tries again with the object as it is at
        /// that moment.
        /// </summary>
        private void sendSystemParametersEvent()
        {
            if (isComplete(SystemParameters))
            {
                EventUpdateSystemParameters?.Invoke(this, new ObjectEventArgs<SystemParameter>(SystemParameters));
            }
        }

        private void sendRadiologyParametersEvent()
        {
            if (isComplete(RadParameters))
            {
                EventUpdateRadiographyParameters?.Invoke(this, new ObjectEventArgs<RadiographyParameters>(RadParameters));
            }
        }

        private void sendDAPParametersEvent()
        {
            if (isComplete(DAPParameters))
            {
                EventUpdateDAPParameters?.Invoke(this, new ObjectEventArgs<DapParameters>(DAPParameters));
            }
        }

        private void sendFluoroscopyParametersEvent()
        {
            if (isComplete(FluoroParameters))
            {
                EventUpdateFluoroscopyParameters?.Invoke(this, new ObjectEventArgs<FluoroscopyParameters>(FluoroParameters));
            }
        }

        /// <summary>
        /// Loads the radiography APR first, then the fluoroscopy APR if one is needed, as three
        /// queued steps run by myProcessManager. When APRForbidden is set (prep or scopy pressed),
        /// nothing is sent: APRLoaded(false) and GeneratorUnresettableError are raised at once.
        /// Results reach callers only through APRLoaded, either from a step or from the completion
        /// callback when the sequence is cancelled.
        /// </summary>
        public void SetFluoroAPR(FluoroscopyParameters fluoro, RadiographyParameters radio, byte workstationID)
        {
            if (!APRForbidden)
            {
                // Both codes in this set count as one accepted answer for the radio step, so step
                // two succeeds on either 55 or 45. The fluoro step accepts only 55.
                HashSet<int> properAnswer = new HashSet<int>();
                properAnswer.Add(55); properAnswer.Add(45);

                Queue<PlatinumProcess.Execute> executes = new Queue<PlatinumProcess.Execute>();
                executes.Enqueue(() =>
                {
                    //The generator HAS TO show an APR error as it has received all the SET commands (a correct (0) status is proof).
                    //But it can show either a Performed APR correctly (55) message, or a W427 syntax error (12), because it hasn't received a REP command.
                    myProcessManager.resetPossibleAnswers();
                    // Answers armed for an earlier sequence are cleared first, so a leftover code
                    // cannot satisfy this step.
                    myProcessManager.addPossibleAnswer(properAnswer);
                    myProcessManager.addPossibleAnswer(12);
                    myProcessManager.addPossibleAnswer(44);
                    myProcessManager.addPossibleAnswer(47);
                    // Convert.ToUInt32 throws if aprTimeout is negative or too large, so
                    // aprTimeout must fit in an unsigned 32-bit value.
                    myProcessManager.startProcessTimeout(Convert.ToUInt32(aprTimeout));

                    // Pauses askForRefresh, which calls RefreshParameters only while
                    // hasToRefreshAll is true. The completion callback sets it back to true,
                    // whatever the outcome.
                    hasToRefreshAll = false;
                    hasToRefreshFluoro = false;

                    // For the length of the sequence, the code raises
                    // GeneratorHardwareCommunicationsFailed(false) and sets myState to 6. The
                    // completion callback undoes both by raising
                    // GeneratorHardwareCommunicationsEstablished and setting myState to 0.
                    GeneratorHardwareCommunicationsFailed?.Invoke(this, new BoolEventArgs(false));
                    myState = 6;
                    // When SetAPR returns false, next() is called directly from here, so the
                    // following step runs its answer check.
                    if (!_serialPortObject.SetAPR(radio, workstationID))
                    {
                        myProcessManager.next();
                    }
                });
                executes.Enqueue(() =>
                {
                    myProcessManager.resetProcessTimer();
                    // The timer is reset before the check so the armed timeout does not fire while
                    // this step is still deciding.
                    if (myProcessManager.getAnswer(properAnswer))
                    {
                        // The loaded protocol counts only if the workstation last reported by the
                        // generator equals the requested one. A null lastWSReceived fails the
                        // check the same way a different ID does.
                        if (lastWSReceived != null && lastWSReceived == workstationID)   //Sync check
                        {
                            // A null Mode also sends the fluoro APR. For example, Mode 0 with
                            // answer 45 and matching workstations ends the sequence here with
                            // APRLoaded(true), while Mode null or 2 goes on to send the fluoro APR
                            // and waits for step three.
                            if (fluoro.Mode == null || fluoro.Mode != 0)
                            {
                                myProcessManager.resetPossibleAnswers();
                                myProcessManager.addPossibleAnswer(55);
                                myProcessManager.addPossibleAnswer(12);
                                myProcessManager.addPossibleAnswer(44);
                                myProcessManager.addPossibleAnswer(47);
                                myProcessManager.startProcessTimeout(Convert.ToUInt32(aprTimeout));
                                // The radio call takes the workstation ID but the fluoro call does
                                // not, so the generator applies the fluoro settings to the
                                // workstation chosen in step one.
                                if (!_serialPortObject.SetAPR(fluoro))
                                {
                                    myProcessManager.next();
                                }
                            }
                            else//no fluoro parameters required
                            {
                                APRLoaded?.Invoke(this, new BoolEventArgs(true));
                                myProcessManager.endOfProcess();
                            }
                        }
                        else//Sync check
                        {
                            myLogs.addLogEntry("Generator could not load a protocol!", 1);
                            APRLoaded?.Invoke(this, new BoolEventArgs(false));
                            myProcessManager.endOfProcess();
                        }
                    }
                    else
                    {
                        myLogs.addLogEntry("Generator could not load a protocol!", 1);
                        APRLoaded?.Invoke(this, new BoolEventArgs(false));
                        myProcessManager.endOfProcess();
                    }

                });
                executes.Enqueue(() =>
                {
                    myProcessManager.resetProcessTimer();
                    // Only 55 counts as success here. Any other accepted code, such as 12, 44 or
                    // 47, is reported as a failure and logged.
                    if (myProcessManager.getAnswer(55))
                    {
                        APRLoaded?.Invoke(this, new BoolEventArgs(true));
                    }
                    else
                    {
                        myLogs.addLogEntry("Generator could not load a protocol!", 1);
                        APRLoaded?.Invoke(this, new BoolEventArgs(false));

                    }
                    myProcessManager.endOfProcess();
                });
                // The completion callback runs whether the sequence ended normally or was
                // cancelled; it always restores refresh and the offline state and raises
                // GeneratorHardwareCommunicationsEstablished, and reports failure only on cancel.
                myProcessManager.executeCompositeCommands(executes, "SetFluoroAPR (Gene)", (bool cancelled) =>
                {
                    GeneratorHardwareCommunicationsEstablished?.Invoke(this, new EventArgs());
                    if (cancelled)
                    {
                        APRLoaded?.Invoke(this, new BoolEventArgs(false));
                    }
                    hasToRefreshAll = true;
                    myState = 0;
                });
            }
            else
            {
                APRLoaded?.Invoke(this, new BoolEventArgs(false));
                GeneratorUnresettableError?.Invoke(this, new StringEventArgs(myApp.myLanguageSettings.traductions.geneProtocolFailure));
            }
        }

        /// <summary>
        /// prepPressed and scopyPressed each store their own flag and recompute from both, so APR
        /// stays forbidden while either is pressed. For example, prep on, then scopy on, then prep
        /// off leaves APR forbidden until scopy is released.
        /// </summary>
        private void prepPressed(object sender, BoolEventArgs e)
        {
            isPrepPressed = e.myParam;
            forbidAPR(isPrepPressed || isScopyPressed);
        }

        private void scopyPressed(object sender, BoolEventArgs e)
        {
            isScopyPressed = e.myParam;
            forbidAPR(isPrepPressed || isScopyPressed);
        }

        /// <summary>
        /// Besides the flag, it switches the command string that askForRefresh passes to
        /// RefreshParameters: only "ST" while forbidden, and the longer set once both handles are
        /// released.
        /// </summary>
        private void forbidAPR(bool forbid)
        {
            APRForbidden = forbid;
            if (forbid)
                myRefreshKind = "ST";
            else
                myRefreshKind = "ST RR RF RS FLO?";
        }

        /// <summary>
        /// Replays a command string received from another console through ProcessReceivedData, but
        /// only in multiconsole mode 2 and while connected. Otherwise the command is ignored.
        /// </summary>
        private void generatorMasterEventReceived(object sender, StringEventArgs e)
        {
            if (myApp.settings.multiconsoleMode == 2 && isConnected())
            {
                ProcessReceivedData(e.myParam, false);
            }
        }

	    /// <summary>
	    /// The counterpart of generatorMasterEventReceived: in multiconsole mode 1, commands are
	    /// forwarded through myDistantConsole, and in any other mode nothing is sent.
	    /// </summary>
	    private void fireGeneratorMasterEvent(string command)
        {
            if (myApp.settings.multiconsoleMode == 1)
            {
                myDistantConsole.fireMasterGeneratorEvent(command);
            }
        }

        /// <summary>
        /// Handler that resets DAP only when connected, so an event arriving while disconnected is
        /// dropped.
        /// </summary>
        private void resetDAP(object sender, EventArgs e)
        {
            if (isConnected())
            {
                SetDAPReset();
            }
        }

        /// <summary>
        /// Handler run when communications close. It clears both init flags, which lets
        /// InitializeGeneratorServiceConnexion start a new attempt.
        /// </summary>
        private void allIsClosed(object sender, EventArgs e)
        {
            myLogs.addLogEntry("Generator hardware communications closed", 6);
            IsGeneratorInitialized = false;
            openingConnexions = false;
            // An exposure in progress is closed out with GeneratorStatus set to 1 before the
            // matching end routine runs. Scopy and radiography are checked separately, so both end
            // routines run if both flags are set.
            if (scopyOn)
            {
                SystemParameters.GeneratorStatus = 1;
                simulateFluoroscopyEnded();
            }
            if (radOn)
            {
                SystemParameters.GeneratorStatus = 1;
                simulateRadiographyEnded();
            }
            // endedWithErrors decides what listeners of GeneratorHardwareCommunicationsFailed
            // receive.
            GeneratorHardwareCommunicationsFailed?.Invoke(this, new BoolEventArgs(endedWithErrors));
            // Feeds answer 19 to the process manager with the same true flag that
            // InitializeGeneratorServiceConnexion uses with 18.
            myProcessManager.newAnswerReceived(19, true);
        }

        /// <summary>
        /// A radio-only version of SetFluoroAPR: one send step and one check step, with the same
        /// refresh pause, myState 6 and completion callback, and the same refusal when APRForbidden
        /// is set. No workstation sync check is made here.
        /// </summary>
        public void SetRadioAPR(RadiographyParameters radio, byte workstationID)
        {
            if (!APRForbidden)
            {
                Queue<PlatinumProcess.Execute> executes = new Queue<PlatinumProcess.Execute>();
                executes.Enqueue(() => {

                    //The generator HAS TO show an APR error as it has received all the SET commands (a correct (0) status is proof).
                    //But it can show either a Performed APR correctly (55) message, or a W427 syntax error (12), because it hasn't received a REP command.
                    myProcessManager.resetPossibleAnswers();
                    myProcessManager.addPossibleAnswer(55);
                    myProcessManager.addPossibleAnswer(12);
                    myProcessManager.addPossibleAnswer(44);
                    myProcessManager.addPossibleAnswer(47);
                    myProcessManager.startProcessTimeout(Convert.ToUInt32(aprTimeout));

                    hasToRefreshAll = false;
                    hasToRefreshFluoro = false;

                    GeneratorHardwareCommunicationsFailed?.Invoke(this, new BoolEventArgs(false));
                    myState = 6;
                    if (!_serialPortObject.SetAPR(radio, workstationID))
                    {
                        myProcessManager.next();
                    }
                });
                executes.Enqueue(() =>
                {
                    myProcessManager.resetProcessTimer();
                    // Only 55 gives APRLoaded(true). Timeout handling is left to the process
                    // manager, and the callback reports failure if the sequence is cancelled.
                    if (myProcessManager.getAnswer(55))//No problem at all
                    {
                        APRLoaded?.Invoke(this, new BoolEventArgs(true));
                    }
                    else//there is an error
                    {
                        APRLoaded?.Invoke(this, new BoolEventArgs(false));
                    }
                    // Checked separately from the success test, so answer 12 both reports
                    // APRLoaded(false) and writes a log entry.
                    if (myProcessManager.getAnswer(12))
                    {
                        myLogs.addLogEntry("Generator timeout occured while loading a protocol (radio)!", 1);
                    }
                    myProcessManager.endOfProcess();
                });

                myProcessManager.executeCompositeCommands(executes, "SetRadioAPR (Gene)", (bool cancelled) =>
                {
                    GeneratorHardwareCommunicationsEstablished?.Invoke(this, new EventArgs());
                    if (cancelled)
                    {
                        APRLoaded?.Invoke(this, new BoolEventArgs(false));
                    }
                    hasToRefreshAll = true;
                    myState = 0;
                });
            }
            else
            {
                APRLoaded?.Invoke(this, new BoolEventArgs(false));
                GeneratorUnresettableError?.Invoke(this, new StringEventArgs(myApp.myLanguageSettings.traductions.geneProtocolFailure));
            }
        }

        /// <summary>
        /// Static and always returns true; it takes no generator state into account.
        /// </summary>
        public static bool ping()
        {
            return true;
        }

        /// <summary>
        /// The flag is set before connecting because every simulate method below does nothing
        /// unless it is true. The true argument passes the simulate flag on to geneConnect.
        /// </summary>
        public void StartSimulation() {
            IsSimulatorInitialized = true;
            InitializeGeneratorServiceConnexion(true);
        }

        /// <summary>
        /// The flag is cleared first, so simulate calls made while communications close are
        /// ignored.
        /// </summary>
        public void StopSimulation() {
            IsSimulatorInitialized = false;
            closeCommunications();
        }

        /// <summary>
        /// This and the following simulate calls forward to _serialPortObject only while the
        /// simulator is initialized; otherwise they do nothing.
        /// </summary>
        public void simulateScopy(bool start)
        {
            if (IsSimulatorInitialized)
            {
                _serialPortObject.simulateScopy(start);
            }
        }

        public void simulatePreparation()
        {
            if (IsSimulatorInitialized)
            {
                _serialPortObject.simulatePreparation();
            }
        }

        public void simulateGraphy(bool start)
        {
            if (IsSimulatorInitialized)
            {
                _serialPortObject.simulateGraphy(start);
            }
        }

        public void resetExposureSequence()
        {
            if (IsSimulatorInitialized)
            {
                _serialPortObject.resetExposureSequence();
            }
        }

        public void simulateLatchedError()
        {
            if (IsSimulatorInitialized)
            {
                _serialPortObject.simulateLatchedError();
            }
        }

        public void simulateWorkstationChange(UInt16 ws)
        {
            // Only workstations 1 to 6 are forwarded. For example, a ws of 0 or 7 is silently
            // ignored.
            if (IsSimulatorInitialized && ws > 0 && ws < 7)
            {
                _serialPortObject.simulateWorkstationChange(ws);
            }
        }

        /// <summary>
        /// Reports only the flag set by StartSimulation and StopSimulation, not whether the port
        /// object is actually connected.
        /// </summary>
        public bool isSimulatorRunning()
        {
            return IsSimulatorInitialized;
        }  

        #endregion

        #region IICProcessor

        /// <summary>
        /// The public entry point always opens a real connection; simulation goes through
        /// StartSimulation instead.
        /// </summary>
        public void InitializeGeneratorServiceConnexion()
        {
            InitializeGeneratorServiceConnexion(false);
        }

        private void InitializeGeneratorServiceConnexion(bool simulate)
        {
            // Nothing happens while a connection attempt is running or while initTimer is enabled.
            // That timer is started by startPingWaiting and repeats every second, so a new attempt
            // is refused while it runs.
            if (!(openingConnexions || initTimer.Enabled))
            {
                if (IsGeneratorInitialized)
                {
                    // If the link is already up, no new connection is opened. Answer 18 and the
                    // Established event are replayed so a waiting process and its listeners see
                    // success.
                    myProcessManager.newAnswerReceived(18, true);   //18 is because initGenerator succeeds
                    GeneratorHardwareCommunicationsEstablished?.Invoke(this, new EventArgs());
                }
                else
                {
                    // geneConnect runs on the worker with a 5000 ms limit, geneConnectEnded
                    // handles completion, and the last lambda only logs a failure to start the
                    // thread. jtcf is disposed when the using block ends, right after start
                    // returns.
                    using (BackgroundWorkerTimerChecked jtcf = new BackgroundWorkerTimerChecked(5000,
                              geneConnect,
                              geneConnectEnded,
                              (e) => { myLogs.addLogEntry("Unable to start generator connection thread", 1); }))
                    {
                        jtcf.start(simulate);
                    }
                }
            }
        }
        
        /// <summary>
        /// Combines the refresh thread ID recorded by askForRefresh with the serial port object's
        /// own thread list. It reads 0 or a stale value until askForRefresh has run.
        /// </summary>
        public string getThreadsID()
        {
            return "Generator refresh thread ID : " + myRefreshThreadID + Environment.NewLine + _serialPortObject.getThreadsID();
        }

        /// <summary>
        /// openingConnexions blocks new attempts while InitializeSerialPort runs. If that call
        /// throws, the flag stays true here and geneConnectEnded clears it.
        /// </summary>
        private void geneConnect(DoWorkEventArgs e)
        {
            openingConnexions = true;
            GeneratorHardwareCommunicationsOpening?.Invoke(this, new EventArgs());
            
            // e.Argument is the simulate flag passed to jtcf.start. Convert.ToUInt16 throws if the
            // configured COM port number is outside 0 to 65535.
            InitializeSerialPort(Convert.ToUInt16(myApp.settings.geneComPort),(bool)e.Argument);
            openingConnexions = false;
        }

        /// <summary>
        /// Acts only on a worker exception: it logs the full exception chain, unblocks new attempts
        /// and reports failure with false.
        /// </summary>
        private void geneConnectEnded(RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                myLogs.addLogEntry("generatorService initializeConnexions - Exception raised - " + PlatinumTools.getEntireExceptionMessage(e.Error), 1);
                openingConnexions = false;
                generatorHardwareCommunicationsFailed(false);
            }
        }

        /// <summary>
        /// The periodic refresh loop. It never returns, so it needs a dedicated worker thread.
        /// </summary>
        private void askForRefresh(DoWorkEventArgs e)
        {
            myRefreshThreadID = Thread.CurrentThread.ManagedThreadId;
            // Starts paused; refreshing begins only once hasToRefreshAll is set to true elsewhere,
            // such as by the APR completion callbacks.
            hasToRefreshAll = false;
            while (true)
            {
                try
                {
                    if (hasToRefreshAll)
                    {
                        RefreshParameters(myRefreshKind);
                    }
                    // The interval is GeneRefreshTime in milliseconds, converted to UInt16, so
                    // values above 65535 or below 0 throw. That exception is caught below, logged,
                    // and the loop carries on.
                    Thread.Sleep(Convert.ToUInt16(myApp.settings.GeneRefreshTime));
                }
                catch (Exception ex)
                {
                    myLogs.addLogEntry("Refresh exception : " + PlatinumTools.getEntireExceptionMessage(ex), 1);
                }
            }
        }
        #endregion

        /// <summary>
        /// Starts two timers: a one-shot 20-second tempTimer that calls pollFailed, and a 1-second
        /// repeating initTimer that calls sendST. Each call replaces the previous timer objects
        /// with new ones.
        /// </summary>
        private void startPingWaiting()
        {
            tempTimer = new PlatinumTimer();
            tempTimer.AutoReset = false;
            tempTimer.Interval = 20000;
            tempTimer.Elapsed += new ElapsedEventHandler(pollFailed);
            tempTimer.Start();
            initTimer = new PlatinumTimer();
            // AutoReset keeps initTimer enabled, so InitializeGeneratorServiceConnexion refuses to
            // start while it runs.
            initTimer.AutoReset = true;
            initTimer.Interval = 1000;
            initTimer.Elapsed += new ElapsedEventHandler(sendST);
            initTimer.Start();
        }
    }
}//end of namespace PlatinumView
