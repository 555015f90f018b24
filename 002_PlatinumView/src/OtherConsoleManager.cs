/*
 * Links this console with a second console over WCF in both directions. It hosts an
 * OtherConsoleService that the peer calls and re-raises that service's notifications as the
 * manager's own events. It also holds a client that calls the peer. Outgoing calls are wrapped in
 * delegates, queued in toExecute under a lock and signalled through sendToDistantConsole, so one
 * worker loop (sendReceive) opens the client and runs them in order. Between batches the same loop
 * checks the link, by pinging the peer in mode 1 or by reading the hosted service's last ping time
 * in mode 2, and keeps communicationEstablished current. Most send methods queue work only while
 * that flag is true, and each reports through DistantConsoleSuccess or DistantConsoleError with a
 * per-method code.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Threading;
using System.Linq;
using System.ServiceModel;
using System.ComponentModel;
using System.Timers;
 
namespace PlatinumView
{
    /// <summary>
    /// Singleton: the private constructor is reached only through Instance, so there is one service
    /// host and one worker per process. State fields such as communicationEstablished,
    /// isMAGForbidden and isGeneratorLocked are written from the worker thread and from the hosted
    /// service's event handlers, and are public or read by callers on other threads.
    /// </summary>
    public class OtherConsoleManager
    {
        private OtherConsoleManager() //Execute in UI context
        {
            // Hosting and the worker are set up when the mode is anything but 0, including null. A
            // mode of 0 leaves the manager inert, with no host, no worker and no client, so
            // anything queued is never run.
            if (myApp.settings.multiconsoleMode != 0 || myApp.settings.multiconsoleMode == null)
            {
                // Subscribing before Open means every notification that arrives once the host
                // listens already reaches the forwarding handlers. A failure anywhere in this
                // block is only logged; the worker below still starts, so outgoing calls are still
                // attempted without a local endpoint.
                try
                {
                    multiconsoleService = new OtherConsoleService();
                    multiconsoleService.IsSleeping += showCurrentlySleeping;
                    multiconsoleService.SleepAnswerReceived += sleepAnswerReceived;
                    multiconsoleService.SleepCancelled += sleepCancelled;

                    multiconsoleService.PrepPressed += preparationPressed;
                    multiconsoleService.FluoroPressed += fluoroscopyPressed;
                    multiconsoleService.forbiddenMAGEvent += forbiddenMAG;
                    multiconsoleService.GeneratorMasterEvent += generatorMasterEvent;

                    multiconsoleService.XRLockedEvent += XRLocked;

                    serviceHost = new System.ServiceModel.ServiceHost(multiconsoleService);
                    // The host listens on LocalBindIP while openService dials consoleIP, both at
                    // ConsolePort. A pair of consoles therefore connects only when both use the
                    // same ConsolePort and each one's consoleIP points at the other.
                    serviceHost.AddServiceEndpoint(typeof(IOtherConsoleService), OtherConsoleServiceBinding.getServiceBinding(), OtherConsoleServiceBinding.getAddress(myApp.settings.LocalBindIP, myApp.settings.ConsolePort));
                    serviceHost.Open();


                }
                catch (Exception ex)
                {
                    myLogs.addLogEntry("Unable to run otherConsole service - " + PlatinumTools.getEntireExceptionMessage(ex), EventTypes.error);
                }

                // The worker runs sendReceive, and runs sendReceiveEnded once that stops; the
                // anonymous callback only logs when the thread cannot be created. Nothing else
                // starts the worker, so start() must follow construction.
                myConsoleThread = new BackgroundWorkerTimerChecked(5000, sendReceive, sendReceiveEnded, delegate(Object o) { myLogs.addLogEntry("Unable to create distant console thread", EventTypes.error); });
                myConsoleThread.start();
            }
        }

        /// <summary>
        /// Re-raises the hosted service's notification with the manager as sender, so subscribers
        /// only need Instance and never the service object. The three sleep notifications pass
        /// through unchanged and keep no state here.
        /// </summary>
        private void showCurrentlySleeping(object sender, BoolEventArgs e)
        {
            if (IsSleeping != null)
            {
                IsSleeping(this, e);
            }
        }

        private void sleepAnswerReceived(object sender, BoolEventArgs e)
        {
            if (SleepAnswerReceived != null)
            {
                SleepAnswerReceived(this, e);
            }
        }

        private void sleepCancelled(object sender, EventArgs e)
        {
            if (SleepCancelled != null)
            {
                SleepCancelled(this, e);
            }
        }

        private void preparationPressed(object sender, BoolEventArgs e)
        {
            // The peer's reported button state is stored before notifying, so a handler that reads
            // isPreparationButtonPressed already sees the new value. Among the members here only
            // this handler writes the field; firePreparationPressedEvent sends our own state
            // without touching it.
            isPreparationButtonPressed = e.myParam;

            if (PrepPressed != null)
            {
                PrepPressed(this, e);
            }
        }

        private void fluoroscopyPressed(object sender, BoolEventArgs e)
        {
            // Same order as the prep handler: store isFluoroscopyButtonPressed first, then notify.
            isFluoroscopyButtonPressed = e.myParam;

            if(FluoroPressed != null)
            {
                FluoroPressed(this, e);
            }
        }

        private void forbiddenMAG(object sender, BoolEventArgs e)
        {
            Boolean state = e.myParam;
            // Duplicates are dropped: the event fires only when the reported value differs from
            // isMAGForbidden. Example: true while the flag is false stores true and raises; a
            // second true raises nothing. askIfMAGForbidden applies the same rule to polled
            // answers, so both paths share one flag.
            if (state != isMAGForbidden)
            {
                isMAGForbidden = state;
                if (forbiddenMAGEvent != null)
                {
                    forbiddenMAGEvent(this, e);
                }                
            }
        }

        private void generatorMasterEvent(object sender, StringEventArgs e)
        {
            // Passed through on every report, with no stored state and no change filter, unlike
            // the MAG and XR notifications.
            if(GeneratorMasterEvent != null)
            {
                GeneratorMasterEvent(this, e);
            }
        }

        private void XRLocked(object sender, BoolEventArgs e)
        {
            Boolean state = e.myParam;
            // Same change-only rule as forbiddenMAG. The event carries a new BoolEventArgs built
            // from the stored flag rather than the incoming object; the value is the same.
            if (state != isGeneratorLocked)
            {
                isGeneratorLocked = state;
                if(XRLockedEvent != null)
                {
                    XRLockedEvent(this, new BoolEventArgs(isGeneratorLocked));
                }
            }            
        }

 
        /// <summary>
        /// Never returns on its own. Each pass drains the queue, waits, then checks the link
        /// according to multiconsoleMode. All queued delegates and every call to the peer run here,
        /// one at a time, so a slow or blocking delegate holds back everything queued after it.
        /// </summary>
        private void sendReceive(System.ComponentModel.DoWorkEventArgs e)//execute in dedicated thread
        {
            while (true)
            {
                //  Copy in dedicated queue
                //
                Queue<Refresh> toDoList;

                // The snapshot is taken under the lock, and the delegates run outside it, so
                // callers can keep enqueuing while a long remote call is in progress.
                lock (toExecute)
                {
                    toDoList = new Queue<Refresh>(toExecute);

                }

                //  We execute the dedicated queue instructions as long as they can be found double line behind
                //  The refresh queue. On another hand, in the event all of the instructions dedicated to the dedicated
                //  thread queue were executed, we remove them from the refresh queue.
                //
                while (toDoList.Count() > 0)
                {
                    try
                    {
                        // Callers only append and only this loop dequeues, so the head of
                        // toExecute is the same item as the head of the snapshot. Removing one
                        // live item per snapshot item keeps the two in step, and items added
                        // meanwhile stay for the next pass. The live item is removed before the
                        // delegate runs, so a throwing delegate is logged and dropped, never
                        // retried.
                        lock (toExecute)
                        {
                            toExecute.Dequeue();
                        }
                        (toDoList.Dequeue())();
                    }
                    catch (Exception ex)
                    {
                        myLogs.addLogEntry("Unable to execute distant console delegate from dedicated thread - " + PlatinumTools.getEntireExceptionMessage(ex), EventTypes.error);
                    }
                }

                //--- Last of all, in the event there is not any instructions to be executed stay idle for one second
                //-  Then ping if the MC is double line correctly initialized. This is done to avoid INRoom's Prep button and Fluoro push buttons blinking.
                //
                sendToDistantConsole.WaitOne(1000);
                // The wait above returns on a Set from a send method or after 1 s. Reset discards
                // any later Set, which loses no work: the queue, not the event, holds the calls,
                // and the next pass re-reads it.
                sendToDistantConsole.Reset();

                //-- Check MultiConsole connection
                if (myApp.settings.multiconsoleMode == 1)
                {
                    // Mode 1 pings actively, but at most once per second. Example: woken by a Set
                    // 300 ms after the last ping, ts is 300 < 1000, so the ping is skipped and the
                    // loop goes straight back to the queue. DateTime.MinValue marks that no ping
                    // has happened yet, so the first pass always pings.
                    if (lastPingTime != DateTime.MinValue)
                    {
                        DateTime now = DateTime.Now;
                        TimeSpan ts = now.Subtract(lastPingTime);
                        if (ts.TotalMilliseconds < 1000)
                        {
                            continue;
                        }
                    }
                    // The result flips communicationEstablished and logs only on a change, so a
                    // steady link or a steady outage writes no repeated entries. Any exception,
                    // whether from openService or from isActive, counts as a lost link.
                    try
                    {
                        openService();
                        distantConsole.isActive();

                        if (!communicationEstablished)
                        {
                            communicationEstablished = true;
                            myLogs.addLogEntry("Communication with the in room console established.", EventTypes.information);
                        }

                    }
                    catch (Exception)
                    {
                        if (communicationEstablished)
                        {
                            communicationEstablished = false;
                            myLogs.addLogEntry("Communication with the in room console lost.", EventTypes.information);
                        }
                    }
                    // Stamped after failures too, so a peer that is down is retried about once a
                    // second rather than on every wake-up.
                    lastPingTime = DateTime.Now;
                }
               
                else if(myApp.settings.multiconsoleMode == 2)
                {
                    //-- Handle the timer
                    if (DateTime.Now.Subtract(multiconsoleService.lastPingTime).TotalMilliseconds >= 3000)
                    {
                        // Mode 2 makes no call to the peer; it judges the link by how long ago
                        // multiconsoleService.lastPingTime was set. Example: 3200 ms is >= 3000,
                        // so the link is marked lost; 2500 ms marks it established. Modes other
                        // than 1 and 2 skip any check here.
                        if (communicationEstablished)
                        {
                            communicationEstablished = false;
                            myLogs.addLogEntry("Communication with the in control console lost.", EventTypes.information);
                        }
                        // In mode 2 one of these two console lines is written on every pass, about
                        // once per second while idle.
                        Console.WriteLine("Not pingged since 3s!");
                    }
                    else
                    {
                        if (!communicationEstablished)
                        {
                            communicationEstablished = true;
                            myLogs.addLogEntry("Communication with the control console established.", EventTypes.information);
                        }
                        Console.WriteLine("pingged");
                    }
                }
            }
        }
 
        private void sendReceiveEnded(System.ComponentModel.RunWorkerCompletedEventArgs e)//Executed in UI
        {
            // The loop in sendReceive has no exit, so this runs only when an exception escapes it.
            // The worker has then stopped, and nothing dequeues later calls; this log entry is the
            // only trace of that.
            if (e.Error != null)
            {
                myLogs.addLogEntry("Distant console manager - Send receive ended! - " + PlatinumTools.getEntireExceptionMessage(e.Error), EventTypes.error);
            }

        }

        #region Methods call

        public void sleep(Boolean force)
        {
            // Pattern shared by the send methods below. The flag is checked on the caller's
            // thread, the call is queued under the toExecute lock and run later by the worker, and
            // Set wakes the worker at once instead of after its 1 s wait. With the link down
            // nothing is queued and no event fires; only a console line records the dropped call.
            // Code 0 identifies sleep.
            if (communicationEstablished)
            {
                lock (toExecute)
                {
                    toExecute.Enqueue(delegate
                    {
                        try
                        {
                            // Inside each queued delegate the order is open, call, trace, success
                            // event. When the call throws, the trace and success event are skipped
                            // and the error event carries the exception with the same code. Both
                            // events are raised on the worker thread.
                            openService();
                            distantConsole.sleep(force);
                            Logs.Instance.writeMulticonsoleTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Sent | sleep(force=" + force + ")");
                            if (DistantConsoleSuccess != null)
                            {
                                DistantConsoleSuccess(this, new IntEventArgs(0));
                            }

                        }
                        catch (Exception ex)
                        {
                            if (DistantConsoleError != null)
                            {
                                DistantConsoleError(this, new ObjectEventArgs<WCFServiceException>(new WCFServiceException(ex, 0)));
                            }
                        }
                    });
                }

                sendToDistantConsole.Set();
            }
            else
            {
                Console.WriteLine("Unable to call 'sleep()' : communication closed");
            }
        }

        public void startDistantConsoleCommunication()
        {
            // Not gated by communicationEstablished, since its job is to establish it. A fresh
            // one-shot 15 s timer bounds the retry loop: when it fires, pingTimerEnded sets
            // stopToPing and the loop ends after its current attempt.
            pingTimer = new PlatinumTimer();
            pingTimer.Interval = 15000.0;
            pingTimer.AutoReset = false;

            pingTimer.Elapsed += pingTimerEnded;
            pingTimer.Start();

         
            lock (toExecute)
            {
                toExecute.Enqueue(delegate
                {
                    try
                    {
                        // Retries about once a second until an answer arrives or the timer gives
                        // up. The loop runs inside a queued delegate, so the worker does nothing
                        // else meanwhile, and later calls and the mode 1 ping wait behind it.
                        while (!stopToPing)
                        {
                            try
                            {
                                openService();
                                int state = distantConsole.isActive();
                                Logs.Instance.writeMulticonsoleTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Sent | isActive");
                                Logs.Instance.writeMulticonsoleTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Received | " + state);
                                //-- if a distantConsole is running!
                                lock (serviceInitLocker)
                                {
                                    // The answer only selects a warning. Answer 2
                                    // (yourConsoleIsActive) while this console is not configured
                                    // as master raises MulticonsoleConfigurationProblem and
                                    // SimulateCurrentConsoleSleep. Answer 1 (otherConsoleActive)
                                    // while it is master raises MulticonsoleConfigurationProblem
                                    // only. Answer 0 raises nothing.
                                    if (state == (int)DistantConsoleMessagesCodes.yourConsoleIsActive)
                                    {

                                        if (myApp.settings.multiconsoleMode != PlatinumIDs.MulticlientsModes.MasterConsole)
                                        {
                                            if (MulticonsoleConfigurationProblem != null)
                                            {
                                                MulticonsoleConfigurationProblem(this, new EventArgs());
                                            }
                                            if (SimulateCurrentConsoleSleep != null)
                                            {
                                                SimulateCurrentConsoleSleep(this, new EventArgs());
                                            }
                                        }
                                    }
                                    if (state == (int)DistantConsoleMessagesCodes.otherConsoleActive)
                                    {
                                        if (myApp.settings.multiconsoleMode == PlatinumIDs.MulticlientsModes.MasterConsole)
                                        {
                                            if (MulticonsoleConfigurationProblem != null)
                                            {
                                                MulticonsoleConfigurationProblem(this, new EventArgs());
                                            }
                                        }
                                    }

                                    // Reached for every answer value, including 0. Stopping the
                                    // timer makes waitingForPingAnswer return false, and setting
                                    // communicationEstablished opens the gate of the send methods.
                                    stopToPing = true;
                                    if (pingTimer.Enabled) pingTimer.Stop();
                                    communicationEstablished = true;
                                }

                            }
                            catch (Exception)
                            {
                                // Any failure, including a failed openService, waits 1 s on the
                                // worker thread before the next attempt.
                                Thread.Sleep(1000);
                            }
                        }
                        // Reached both after an answer and after the timer stopped the loop. In
                        // the timer case communicationEstablished is left as it was, so the send
                        // methods stay gated until sendReceive's own link check sets it.
                        // distantConsoleInitializationEnded fires on both paths and on the failure
                        // path below, so a waiter is released in each case.
                        myLogs.addLogEntry("Dual console communications succesfully initiated", EventTypes.information);
                        if (distantConsoleInitializationEnded != null)
                        {
                            distantConsoleInitializationEnded(this, new EventArgs());
                        }
                    }
                    catch (Exception ex)
                    {
                        myLogs.addLogEntry("Dual console communications cannot initiate - " + PlatinumTools.getEntireExceptionMessage(ex), EventTypes.error);
                        if (distantConsoleInitializationEnded != null)
                        {
                            distantConsoleInitializationEnded(this, new EventArgs());
                        }
                    }
                });
            }

            sendToDistantConsole.Set();
        }

        public Boolean waitingForPingAnswer()
        {
            // True from the start of the handshake timer until either the first answer or the 15 s
            // timeout, so callers can tell whether the initial handshake is still pending.
            return pingTimer.Enabled;
        }


        /// <summary>
        /// Runs on a timer thread. It only sets the flag, which the ping loop reads between
        /// attempts, so an attempt already in progress finishes first.
        /// </summary>
        private void pingTimerEnded(object sender, ElapsedEventArgs e)
        {
            stopToPing = true;
        }



        public void reloadDatabase(Boolean workstationChanged)
        {
            // Same queue-and-report pattern as sleep, with code 5.
            if (communicationEstablished)
            {
                lock (toExecute)
                {
                    toExecute.Enqueue(delegate
                    {
                        try
                        {
                            openService();
                            distantConsole.reloadDatabase(workstationChanged);
                            Logs.Instance.writeMulticonsoleTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Sent | reloadDatabase(" + workstationChanged + ")");
                            if (DistantConsoleSuccess != null)
                            {
                                DistantConsoleSuccess(this, new IntEventArgs(5));
                            }
                        }
                        catch (Exception ex)
                        {
                            if (DistantConsoleError != null)
                            {
                                DistantConsoleError(this, new ObjectEventArgs<WCFServiceException>(new WCFServiceException(ex, 5)));
                            }
                        }
                    });
                }

                sendToDistantConsole.Set();
            }
            else
            {
                Console.WriteLine("Unable to call 'reloadDatabase()' : communication closed");
            }
        }

        public void hasToWaitForJoysticksReleased()
        {
            // Same pattern, code 4; the call carries no arguments and returns nothing.
            if (communicationEstablished)
            {
                lock (toExecute)
                {
                    toExecute.Enqueue(delegate
                    {
                        try
                        {
                            openService();
                            distantConsole.hasToWaitForJoysticksReleased();
                            Logs.Instance.writeMulticonsoleTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Sent | hasToWaitForJoysticksReleased");
                            if(DistantConsoleSuccess != null)
                            {
                                DistantConsoleSuccess(this, new IntEventArgs(4));
                            }
                        }
                        catch(Exception ex)
                        {
                            if(DistantConsoleError != null)
                            {
                                DistantConsoleError(this, new ObjectEventArgs<WCFServiceException>(new WCFServiceException(ex, 4)));
                            }
                        }
                    });
                }

                sendToDistantConsole.Set();
            }
            else
            {
                Console.WriteLine("Unable to call 'hasToWaitForJoysticksReleased()' : communication closed");
            }
        }

        public void canActivate(Boolean ok)
        {
            // Code 1. This is the only send method that also logs its failure and calls
            // multiconsoleService.resetStatus() before raising DistantConsoleError.
            if (communicationEstablished)
            {
                lock (toExecute)
                {
                    toExecute.Enqueue(delegate
                    {
                        try
                        {
                            openService();
                            distantConsole.canActivate(ok);
                            Logs.Instance.writeMulticonsoleTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Sent | canActivate(" + ok + ")");
                            if(DistantConsoleSuccess != null)
                            {
                                DistantConsoleSuccess(this, new IntEventArgs(1));
                            }

                        }
                        catch (Exception ex)
                        {
                            myLogs.addLogEntry("Unable to answer distantConsole query - " + PlatinumTools.getEntireExceptionMessage(ex), EventTypes.error);
                            multiconsoleService.resetStatus();

                            if (DistantConsoleError != null)
                            {
                                DistantConsoleError(this, new ObjectEventArgs<WCFServiceException>(new WCFServiceException(ex, 1)));
                            }
                        }
                    });
                }

                sendToDistantConsole.Set();
            }
            else
            {
                Console.WriteLine("Unable to call 'canActivate()' : communication closed");
            }
        }

        /// <summary>
        /// Forwards a BELVEVEX query to the other console. Success and error code is 2. The whole array
        /// is always sent; only the trace is shortened.
        /// </summary>
        public void BELVEVEXSends(byte[] query)
        {
            if (communicationEstablished)
            {
                lock (toExecute)
                {
                    toExecute.Enqueue(delegate
                    {
                        try
                        {

                            openService();
                            //  3 Bytes BELVEVEX Query
                            int inBytesToProcess = 3;
                            //  Is not an init command
                            if (query[0] != 0x80)
                            {
                                // The trace length is 3 bytes when the first byte is 0x80, marked
                                // as an init command; any other query gives query[1] + 2. Example:
                                // a query starting 0x05, 0x04 traces 6 bytes. A null query, or one
                                // shorter than the computed length, throws here before the remote
                                // call, so nothing is sent and DistantConsoleError carries code 2.
                                inBytesToProcess = query[1] + 2;
                            }
                            //  Reduce the size of the Query to be shown in the trace window
                            //  Only the number of bytes send by the BELVEVEX will be of interest
                            byte[] answerSource = new byte[inBytesToProcess];
                            Array.Copy(query, 0, answerSource, 0, inBytesToProcess);

                            distantConsole.BELVEVEXSends(query);
                            Logs.Instance.writeMulticonsoleTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Sent | BELVEVEXSends : " + TableTools.toString(answerSource, answerSource.Count()));
                            if(DistantConsoleSuccess != null)
                            {
                                DistantConsoleSuccess(this, new IntEventArgs(2));
                            }
                        }
                        catch(Exception ex)
                        {
                            if(DistantConsoleError != null)
                            {
                                DistantConsoleError(this, new ObjectEventArgs<WCFServiceException>(new WCFServiceException(ex, 2)));
                            }
                        }
                    });
                }

                sendToDistantConsole.Set();
            }
            else
            {
                Console.WriteLine("Unable to call 'BELVEVEXSends()' : communication closed");
            }
        }

        public void workstationCommunicationEstablished(PlatinumView.OtherConsoleServiceClient.WorkstationCommunicationInfos infos)
        {
            if (communicationEstablished)
            {
                // Sends only when the type differs from the last one the peer accepted;
                // lastWorkstationType is null until a first send succeeds. Example: two calls with
                // type 3 send once, and a later call with type 4 sends again. The stored value
                // changes only after a successful call, so a failed send is repeated on the next
                // call. A second call made before the first queued send has run also queues again.
                if((lastWorkstationType == null) || (Convert.ToInt32(lastWorkstationType) != infos.myWorkstationType))
                {
                    lock (toExecute)
                    {

                        toExecute.Enqueue(delegate
                        {
                            try
                            {
                                openService();
                                distantConsole.workstationCommunicationEstablished(infos);
                                // ConvertFromServiceData may return null; the trace then shows
                                // null instead of failing.
                                WorkstationCommunicationInfos info = WorkstationCommunicationInfos.ConvertFromServiceData(infos);
                                if(info != null)
                                {
                                    Logs.Instance.writeMulticonsoleTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Sent | workstationCommunicationEstablished(" + info.ToString() + ")");
                                }else
                                {
                                    Logs.Instance.writeMulticonsoleTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Sent | workstationCommunicationEstablished(null)");
                                }
                                // Stored only after the peer accepted the call; this is the value
                                // the filter above compares with. Code 7 follows.
                                lastWorkstationType = infos.myWorkstationType;
                                if(DistantConsoleSuccess != null)
                                {
                                    DistantConsoleSuccess(this, new IntEventArgs(7));
                                }
                            }
                            catch(Exception ex)
                            {
                                if(DistantConsoleError != null)
                                {
                                    DistantConsoleError(this, new ObjectEventArgs<WCFServiceException>(new WCFServiceException(ex, 7)));
                                }
                            }
                        });
                    }

                    sendToDistantConsole.Set();
                }
            }
            else
            {
                Console.WriteLine("Unable to call 'workstationCommunicationEstablished()' : communication closed");
            }
        }

        public void askIfWorkstationCommunicationEstablished()
        {
            if (communicationEstablished)
            {
                lock (toExecute)
                {
                    toExecute.Enqueue(delegate
                    {
                        try
                        {
                            openService();
                            // Code 8. The success event is raised before the answer is stored, so
                            // its handlers still see the previous
                            // OtherConsoleCommunicationsEstablished.
                            PlatinumView.OtherConsoleServiceClient.WorkstationCommunicationInfos infos = distantConsole.isWorkstationCommunicationEstablished();
                            Logs.Instance.writeMulticonsoleTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Sent | isWorkstationCommunicationEstablished");
                            Logs.Instance.writeMulticonsoleTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Received | " + WorkstationCommunicationInfos.ConvertFromServiceData(infos).ToString());
                            if (DistantConsoleSuccess != null)
                            {
                                DistantConsoleSuccess(this, new IntEventArgs(8));
                            }
                            // Assigning runs the property setter's same-workstation check;
                            // TableService then gets the converted infos for its subscriptions.
                            OtherConsoleCommunicationsEstablished = infos.myWorkstationType;
                            TableService.Instance.setWorkstationSubscriptions(WorkstationCommunicationInfos.ConvertFromServiceData(infos));
                            myLogs.addLogEntry("Distant console workstation communication status (get) : " + OtherConsoleCommunicationsEstablished, EventTypes.information);
                        }
                        catch (Exception ex)
                        {                            
                            if (DistantConsoleError != null)
                            {
                                DistantConsoleError(this, new ObjectEventArgs<WCFServiceException>(new WCFServiceException(ex, 8)));
                            }
                        }
                    });
                }

                sendToDistantConsole.Set();
            }
            else
            {
                Console.WriteLine("Unable to call 'askIfWorkstationCommunicationEstablished()' : communication closed");
            }
        }

        public void askIfMAGForbidden()
        {
            if (communicationEstablished)
            {
                lock (toExecute)
                {
                    toExecute.Enqueue(delegate
                    {
                        try
                        {
                            openService();
                            // Polls the peer and updates isMAGForbidden with the change-only rule
                            // of forbiddenMAG. Code 16 is passed as a literal for success and as
                            // askIsMAGForbidden for errors.
                            Boolean state = distantConsole.askIfMAGForbidden();
                            Logs.Instance.writeMulticonsoleTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Sent | askIfMAGForbidden");
                            Logs.Instance.writeMulticonsoleTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Received | " + state);
                            if (DistantConsoleSuccess != null)
                            {
                                DistantConsoleSuccess(this, new IntEventArgs(16));
                            }
                            if (state != isMAGForbidden)
                            {
                                isMAGForbidden = state;
                                if (forbiddenMAGEvent != null)
                                {
                                    forbiddenMAGEvent(this, new BoolEventArgs(isMAGForbidden));
                                }

                            }
                        }
                        catch (Exception ex)
                        {
                            if (DistantConsoleError != null)
                            {
                                DistantConsoleError(this, new ObjectEventArgs<WCFServiceException>(new WCFServiceException(ex, (int)DistantConsoleMessagesCodes.askIsMAGForbidden)));
                            }
                        }
                    });
                }

                sendToDistantConsole.Set();
            }
            else
            {
                Console.WriteLine("Unable to call 'askIfMAGForbidden()' : communication closed");
            }
        }

        public void askForXRLocked()
        {
            if (communicationEstablished)
            {
                lock (toExecute)
                {
                    toExecute.Enqueue(delegate
                    {
                        try
                        {
                            openService();
                            // Polls the peer and updates isGeneratorLocked with the change-only
                            // rule of XRLocked. Both success and error carry code 9
                            // (askGeneratorLocked).
                            Boolean state = distantConsole.isXRLocked();
                            Logs.Instance.writeMulticonsoleTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Sent | isXRLocked");
                            Logs.Instance.writeMulticonsoleTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | received | " + state);
                            if(DistantConsoleSuccess != null)
                            {
                                DistantConsoleSuccess(this, new IntEventArgs((int)DistantConsoleMessagesCodes.askGeneratorLocked));
                            }
                            if (state != isGeneratorLocked)
                            {
                                isGeneratorLocked = state;
                                if(XRLockedEvent != null)
                                {
                                    XRLockedEvent(this, new BoolEventArgs(isGeneratorLocked));
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            if (DistantConsoleError != null)
                            {
                                DistantConsoleError(this, new ObjectEventArgs<WCFServiceException>(new WCFServiceException(ex, (int)DistantConsoleMessagesCodes.askGeneratorLocked)));
                            }
                        }
                    });
                }

                sendToDistantConsole.Set();
            }
            else
            {
                Console.WriteLine("Unable to call 'askForXRLocked()' : communication closed");
            }
        }

        public void fireMAGForbiddenEvent(Boolean forbidden)
        {
            // Only tells the peer; isMAGForbidden is left alone, since it tracks the peer's
            // reports and polled answers. Code 12 is a literal for success and MAGForbidden for
            // errors, which is the same value.
            if (communicationEstablished)
            {
                lock (toExecute)
                {
                    toExecute.Enqueue(delegate
                    {
                        try
                        {
                            openService();
                            distantConsole.forbiddenMAG(forbidden);
                            Logs.Instance.writeMulticonsoleTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Sent | forbiddenMAG(" + forbidden + ")");
                            if(DistantConsoleSuccess != null)
                            {
                                DistantConsoleSuccess(this, new IntEventArgs(12));
                            }
                        }
                        catch(Exception ex)
                        {
                            if(DistantConsoleError != null)
                            {
                                DistantConsoleError(this, new ObjectEventArgs<WCFServiceException>(new WCFServiceException(ex, (int)DistantConsoleMessagesCodes.MAGForbidden)));
                            }
                        }
                    });
                }

                sendToDistantConsole.Set();
            }
            else
            {
                Console.WriteLine("Unable to call 'fireMAGForbiddenEvent()' : communication closed");
            }
        }

        public void fireXRForbiddenEvent(Boolean forbidden)
        {
            // Sends the value through the peer's XRLocked operation, with code 10.
            // isGeneratorLocked is not changed here.
            if (communicationEstablished)
            {
                lock (toExecute)
                {
                    toExecute.Enqueue(delegate
                    {
                        try
                        {
                            openService();
                            distantConsole.XRLocked(forbidden);
                            Logs.Instance.writeMulticonsoleTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Sent | XRLocked(" + forbidden + ")");
                            if(DistantConsoleSuccess != null)
                            {
                                DistantConsoleSuccess(this, new IntEventArgs((int)DistantConsoleMessagesCodes.XRLocked));
                            }
                        }
                        catch (Exception ex)
                        {
                            if (DistantConsoleError != null)
                            {
                                DistantConsoleError(this, new ObjectEventArgs<WCFServiceException>(new WCFServiceException(ex, (int)DistantConsoleMessagesCodes.XRLocked)));
                            }
                        }
                    });
                }

                sendToDistantConsole.Set();
            }
            else
            {
                Console.WriteLine("Unable to call 'fireXRForbiddenEvent()' : communication closed");

            }
        }

        public void fireFluoroscopyPressedEvent(Boolean pressed)
        {
            // Code 11. isFluoroscopyButtonPressed is not updated, so it keeps showing the peer's
            // last report rather than this console's.
            if (communicationEstablished)
            {
                lock (toExecute)
                {
                    toExecute.Enqueue(delegate
                    {
                        try
                        {
                            openService();
                            distantConsole.fluoroscopyPressed(pressed);
                            Logs.Instance.writeMulticonsoleTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Sent | fluoroscopyPressed(" + pressed + ")");
                            if(DistantConsoleSuccess != null)
                            {
                                DistantConsoleSuccess(this, new IntEventArgs((int)DistantConsoleMessagesCodes.fluoroPressed));
                            }
                        }
                        catch (Exception ex)
                        {
                            if (DistantConsoleError != null)
                            {
                                DistantConsoleError(this, new ObjectEventArgs<WCFServiceException>(new WCFServiceException(ex, (int)DistantConsoleMessagesCodes.fluoroPressed)));
                            }
                        }
                    });
                }

                sendToDistantConsole.Set();
            }
            else
            {
                Console.WriteLine("Unable to call 'fireFluoroscopyPressedEvent()' : communication closed");

            }
        }

        public void firePreparationPressedEvent(Boolean pressed)
        {
            // Code 13. As with fluoro, isPreparationButtonPressed still reflects only the peer's
            // reports.
            if (communicationEstablished)
            {
                lock (toExecute)
                {
                    toExecute.Enqueue(delegate
                    {
                        try
                        {
                            openService();
                            distantConsole.preparationPressed(pressed);
                            Logs.Instance.writeMulticonsoleTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Sent | preparationPressed(" + pressed + ")");
                            if(DistantConsoleSuccess != null)
                            {
                                DistantConsoleSuccess(this, new IntEventArgs((int)DistantConsoleMessagesCodes.prepPressed));
                            }

                        }
                        catch (Exception ex)
                        {
                            if (DistantConsoleError != null)
                            {
                                DistantConsoleError(this, new ObjectEventArgs<WCFServiceException>(new WCFServiceException(ex, (int)DistantConsoleMessagesCodes.prepPressed)));
                            }
                        }
                    });
                }

                sendToDistantConsole.Set();
            }
            else
            {
                Console.WriteLine("Unable to call 'firePreparationPressedEvent()' : communication closed");

            }
        }

        public void fireMasterGeneratorEvent(String message)
        {
            // Code 14; the message text is passed to the peer and to the trace unchanged.
            if (communicationEstablished)
            {
                lock (toExecute)
                {
                    toExecute.Enqueue(delegate
                    {
                        try
                        {
                            openService();
                            distantConsole.masterGeneratorEvent(message);
                            Logs.Instance.writeMulticonsoleTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Sent | masterGeneratorEvent(" + message + ")");
                            if(DistantConsoleSuccess != null)
                            {
                                DistantConsoleSuccess(this, new IntEventArgs((int)DistantConsoleMessagesCodes.masterEvent));
                            }
                        }
                        catch (Exception ex)
                        {
                            if (DistantConsoleError != null)
                            {
                                DistantConsoleError(this, new ObjectEventArgs<WCFServiceException>(new WCFServiceException(ex, (int)DistantConsoleMessagesCodes.masterEvent)));
                            }
                        }
                    });
                }

                sendToDistantConsole.Set();
            }
            else
            {
                Console.WriteLine("Unable to call 'fireMasterGeneratorEvent()' : communication closed");

            }
        }

        /// <summary>
        /// Sends a BELVEVEX answer back. A null answer is still sent, and is traced as "null".
        /// </summary>
        public void answerToBELVEVEX(byte[] answer)
        {
            // Code 3 (BELVEVEXAnswerMessage). Unlike BELVEVEXSends, the whole answer goes to the
            // trace.
            if (communicationEstablished)
            {
                lock (toExecute)
                {
                    toExecute.Enqueue(delegate
                    {
                        try
                        {
                            openService();
                            distantConsole.answerToBELVEVEX(answer);
                            if (answer != null)
                            {
                                Logs.Instance.writeMulticonsoleTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Sent | answerToBELVEVEX : " + TableTools.toString(answer, answer.Count()));
                            }
                            else
                            {
                                Logs.Instance.writeMulticonsoleTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Sent | answerToBELVEVEX : null");
                            }

                            if (DistantConsoleSuccess != null)
                            {
                                DistantConsoleSuccess(this, new IntEventArgs((int)DistantConsoleMessagesCodes.BELVEVEXAnswerMessage));
                            }

                        }
                        catch (Exception ex)
                        {
                            if (DistantConsoleError != null)
                            {
                                DistantConsoleError(this, new ObjectEventArgs<WCFServiceException>(new WCFServiceException(ex, (int)DistantConsoleMessagesCodes.BELVEVEXAnswerMessage)));
                            }
                        }
                    });
                }

                sendToDistantConsole.Set();
            }
            else
            {
                Console.WriteLine("Unable to call 'answerToBELVEVEX()' : communication closed");

            }
        }

        #endregion
 
        /// <summary>
        /// Called at the start of every queued delegate and before each mode 1 ping, all on the
        /// worker thread, so distantConsole and openingService are only touched there.
        /// </summary>
        private void openService()//Execute in dedicated thread
        {
            // A faulted client (failed Open, lost peer) cannot be reopened: it is replaced
            if (distantConsole == null || distantConsole.State == CommunicationState.Faulted)
            {
                if (distantConsole != null)
                    distantConsole.Abort();
                openingService = false;
                // The address uses consoleIP, the peer, rather than LocalBindIP used by the local
                // host, with the same ConsolePort and binding.
                EndpointAddress endPoint = new EndpointAddress(OtherConsoleServiceBinding.getAddress(myApp.settings.consoleIP, myApp.settings.ConsolePort));
                distantConsole = new OtherConsoleServiceClient.OtherConsoleServiceClient(OtherConsoleServiceBinding.getServiceBinding(), endPoint);
            }
            // Opens the client only when it is not already opened. The openingService flag skips a
            // second Open while one is in progress.
            if (distantConsole.State != CommunicationState.Opened && !openingService)
            {
                openingService = true;
                // A failed Open leaves the client Faulted and the flag set. The exception reaches
                // the caller's catch, and the next call takes the replacement branch above, which
                // clears the flag.
                distantConsole.Open();
                openingService = false;
            }
        }

        /// <summary>
        /// Source of the settings read throughout. The cast requires Application.Current to be an
        /// App, otherwise it throws while the singleton is being built.
        /// </summary>
        private App myApp = (App)System.Windows.Application.Current;

        /// <summary>
        /// Static wake-up signal for the worker. Send methods Set it after queuing, and sendReceive
        /// waits on it for at most 1 s between passes.
        /// </summary>
        private static AutoResetEvent sendToDistantConsole = new AutoResetEvent(false);

        /// <summary>
        /// Guards only the creation of the singleton in Instance.
        /// </summary>
        private static Object locker = new Object();

        /// <summary>
        /// Held while the handshake delegate acts on the first ping answer. Because it is public
        /// and static, other code can take it to keep its own work apart from that step.
        /// </summary>
        public static Object serviceInitLocker = new Object(); 
 
        public Boolean isPreparationButtonPressed;
        public Boolean isFluoroscopyButtonPressed;

        /// <summary>
        /// Gate for the send methods. It is set by the handshake and by sendReceive's link check,
        /// and cleared only by that check. It is a plain field, read on caller threads and written
        /// on the worker.
        /// </summary>
        Boolean communicationEstablished = false;
 
        /// <summary>
        /// Time of the last mode 1 ping attempt, successful or not; MinValue until the first one.
        /// </summary>
        DateTime lastPingTime = DateTime.MinValue;
 
        public int OtherConsoleCommunicationsEstablished
        {
            get
            {
                return _OtherConsoleCommunicationsEstablished;
            }
            set
            {
                _OtherConsoleCommunicationsEstablished = value;

                // Works out which workstation this console actually drives. Its configured type
                // counts only if that connection is initiated, otherwise local stays 0. Example:
                // configured as BELVEVEX with its hardware connection up, and the peer also
                // reporting BELVEVEX, logs an error and raises MulticonsoleConfigurationProblem.
                // Every assignment runs the check, even when the value is unchanged.
                int local = 0;
 
                if (myApp.settings.workstationType == WorkstationTypes.BELVEVEX
                    && TableService.Instance.isBELVEVEXHardwareConnectionInitiated())
                {
                    local = WorkstationTypes.BELVEVEX;
                }
                else if (myApp.settings.workstationType == WorkstationTypes.Wandong
                    && TableService.Instance.isWSConnectionInitiated())
                {
                    local = WorkstationTypes.Wandong;
                }

                if (value == local && local != WorkstationTypes.None)
                {
                    myLogs.addLogEntry("Both consoles seem to communicate with the same workstation! - Configuration/Dev problem?!", EventTypes.error);
 
                    if (MulticonsoleConfigurationProblem != null)
                    {
                        MulticonsoleConfigurationProblem(this, new EventArgs());
                    }
                }
            }
        }
 
        /// <summary>
        /// myState values of OtherConsoleService
        /// </summary>
        public const int hasntTryToClose = 0, isAlreadyResponding = 1, alreadyForbidden = 2;

        /// <summary>
        /// isActive() answers of OtherConsoleService
        /// </summary>
        public const int stillProcessingPing = 0, remoteMachineIsActive = 1, remoteMachineIsSleeping = 2;

        private static OtherConsoleManager theInstance = null;

        public static OtherConsoleManager Instance
        {
            get
            {
                // Double-checked creation: the outer test skips the lock once the instance is
                // built, and the inner one stops two threads that both saw null from building two
                // managers. The first access runs the constructor, so whichever thread reads
                // Instance first does the hosting and starts the worker.
                if (theInstance == null)
                {
                    lock (locker)
                    {
                        if (theInstance == null)
                        {
                            theInstance = new OtherConsoleManager();
                        }
                    }
                }
                return theInstance;
            }
        }

        /// <summary>
        /// Codes by method: 0 sleep, 1 canActivate, 2 BELVEVEXSends, 3 answerToBELVEVEX, 4
        /// hasToWaitForJoysticksReleased, 5 reloadDatabase, 7 workstationCommunicationEstablished,
        /// 8 askIfWorkstationCommunicationEstablished, 9 askForXRLocked, 10 fireXRForbiddenEvent,
        /// 11 fluoro, 12 MAG, 13 prep, 14 master generator, 16 askIfMAGForbidden. Each success and
        /// error pair uses the same code.
        /// </summary>
        public event DistantConsoleErrorHandler DistantConsoleError;
        public event DistantConsoleSuccessHandler DistantConsoleSuccess;

        public delegate void DistantConsoleErrorHandler(object sender, ObjectEventArgs<WCFServiceException> e);
        public delegate void DistantConsoleSuccessHandler(object sender, IntEventArgs e);
 
        /// <summary>
        /// MulticonsoleConfigurationProblem is raised by the handshake and by the
        /// OtherConsoleCommunicationsEstablished setter. SimulateCurrentConsoleSleep and
        /// distantConsoleInitializationEnded are raised only from the handshake delegate, on the
        /// worker thread.
        /// </summary>
        public event MulticonsoleConfigurationProblemHandler MulticonsoleConfigurationProblem;
        public event SimulateCurrentConsoleSleepHandler SimulateCurrentConsoleSleep;
        public event distantConsoleInitializationEndedHandler distantConsoleInitializationEnded;
        /// <summary>
        /// These three only forward the hosted service's sleep notifications, with the manager as
        /// sender.
        /// </summary>
        public event IsSleepingHandler IsSleeping;
        public event SleepAnswerReceivedHandler SleepAnswerReceived;
        public event SleepCancelledHandler SleepCancelled;
 
        public delegate void MulticonsoleConfigurationProblemHandler(object sender, EventArgs e);
        public delegate void SimulateCurrentConsoleSleepHandler(object sender, EventArgs e);
        public delegate void distantConsoleInitializationEndedHandler(object sender, EventArgs e);
        public delegate void IsSleepingHandler(object sender, BoolEventArgs e);
        public delegate void SleepAnswerReceivedHandler(object sender, BoolEventArgs e);
        public delegate void SleepCancelledHandler(object sender, EventArgs e);

        /// <summary>
        /// PrepPressed, FluoroPressed and GeneratorMasterEvent fire on every report.
        /// forbiddenMAGEvent and XRLockedEvent fire only when the stored flag changes.
        /// </summary>
        public event PrepPressedHandler PrepPressed;
        public event FluoroPressedHandler FluoroPressed;
        public event forbiddenMAGEventHandler forbiddenMAGEvent;
        public event XRLockedEventHandler XRLockedEvent;
        public event GeneratorMasterEventHandler GeneratorMasterEvent;

        public delegate void PrepPressedHandler(object sender, BoolEventArgs e);
        public delegate void FluoroPressedHandler(object sender, BoolEventArgs e);
        public delegate void forbiddenMAGEventHandler(object sender, BoolEventArgs e);
        public delegate void XRLockedEventHandler(object sender, BoolEventArgs e);
        public delegate void GeneratorMasterEventHandler(object sender, StringEventArgs e);

        /// <summary>
        /// Last known generator lock and MAG state, from the peer's notifications and from polled
        /// answers. Both start false, so a first report of false raises no event.
        /// </summary>
        public Boolean isGeneratorLocked = false;
        public Boolean isMAGForbidden = false;
        /// <summary>
        /// Pending outgoing calls, appended by the send methods and removed only by sendReceive, in
        /// both cases under a lock on the queue itself.
        /// </summary>
        Queue<Refresh> toExecute = new Queue<Refresh>();
        /// <summary>
        /// Parameterless work item; each one captures the arguments of the send method that queued
        /// it.
        /// </summary>
        delegate void Refresh();

        private BackgroundWorkerTimerChecked myConsoleThread;

        private int _OtherConsoleCommunicationsEstablished = 0;
                
        /// <summary>
        /// Replaced by startDistantConsoleCommunication before the handshake; waitingForPingAnswer
        /// reads whichever instance is current.
        /// </summary>
        private PlatinumTimer pingTimer = new PlatinumTimer();

        private System.ServiceModel.ServiceHost serviceHost;
        /// <summary>
        /// Hosted service instance that the peer calls; its events feed the forwarding handlers,
        /// and mode 2 reads its lastPingTime.
        /// </summary>
        private OtherConsoleService multiconsoleService;
        /// <summary>
        /// Client for the peer. It is created, replaced when Faulted and opened only by
        /// openService.
        /// </summary>
        private OtherConsoleServiceClient.OtherConsoleServiceClient distantConsole;

        private Logs myLogs = Logs.Instance;
        private bool openingService = false;

        /// <summary>
        /// Ends the handshake loop. It is set by pingTimerEnded on a timer thread, or by the loop
        /// itself on the first answer.
        /// </summary>
        private Boolean stopToPing = false;

        /// <summary>
        /// Workstation type last accepted by the peer through workstationCommunicationEstablished;
        /// null until the first success.
        /// </summary>
        private Nullable<int> lastWorkstationType = null;
    }

    /// <summary>
    /// isActive() answers seen from the calling console, and the method codes of DistantConsoleSuccess/DistantConsoleError
    /// </summary>
    public enum DistantConsoleMessagesCodes
    {
        /// <summary>
        /// Seen from the caller: a peer answering remoteMachineIsSleeping means the calling console
        /// is the active one, and remoteMachineIsActive means the other console is. Both reuse the
        /// isActive() values, so the handshake compares the raw answer against them.
        /// </summary>
        yourConsoleIsActive = OtherConsoleManager.remoteMachineIsSleeping,
        otherConsoleActive = OtherConsoleManager.remoteMachineIsActive,
        /// <summary>
        /// From here the values are method codes for DistantConsoleSuccess and DistantConsoleError.
        /// fireMAGForbiddenEvent and askIfMAGForbidden pass 12 and 16 as literals for success but
        /// use these members for errors, so renumbering those members would split each pair.
        /// </summary>
        BELVEVEXAnswerMessage = 3,
        askGeneratorLocked = 9,
        XRLocked = 10,
        fluoroPressed = 11,
        MAGForbidden = 12,
        prepPressed = 13,
        masterEvent = 14,
        askIsMAGForbidden = 16
    }
}
