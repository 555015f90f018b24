using System;
using System.Linq;
using System.ServiceModel;
using System.Windows;
using System.Windows.Threading;


namespace PlatinumView
{
    /// <summary>
    /// Class that represents an exception sent by a distant WCF service
    /// </summary>
    public class WCFServiceException
    {
        #region Fields
        /// <summary>
        /// Distant service exception
        /// </summary>
        public Exception e;
        /// <summary>
        /// Method id swhere the distant exception has arized
        /// </summary>
        public int serviceMethodID;
        #endregion

        #region Constructors
        /// <summary>
        /// CConstructor
        /// </summary>
        /// <param name="ex">Distant service exception</param>
        /// <param name="methodID">Method id swhere the distant exception has arized</param>
        public WCFServiceException(Exception ex, int methodID)
        {
            e = ex;
            serviceMethodID = methodID;
        }
        #endregion
    }

    /// <summary>
    /// Class that implements the service for other consoles control
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
    public class OtherConsoleService : IOtherConsoleService
    {
        #region Fields
        /// <summary>
        /// The current console status
        /// </summary>
        private int myState;
        /// <summary>
        /// Last time a ping was evaluated
        /// </summary>
        public DateTime lastPingTime;

        /// <summary>
        /// Event to know if this console is respondind
        /// </summary>
        public event IsSleepingHandler IsSleeping;
        /// <summary>
        /// Event to know this computer is waiting for joysticks release
        /// </summary>
        public event SleepAnswerReceivedHandler SleepAnswerReceived;
        /// <summary>
        /// Event to know disconnection was cancelled
        /// </summary>
        public event SleepCancelledHandler SleepCancelled;
        /// <summary>
        /// Event aims to notify main window that prepararation is in progress
        /// </summary>
        public event PrepPressedHandler PrepPressed;
        /// <summary>
        /// Event aims to notify main window that fluoroscopy is in progress
        /// </summary>
        public event FluoroPressedHandler FluoroPressed;
        /// <summary>
        /// Event aims to notify main window that XR are forbidden
        /// </summary>
        public event forbiddenMAGEventHandler forbiddenMAGEvent;
        /// <summary>
        /// Event aims to notify main window that XR are locked
        /// </summary>
        public event XRLockedEventHandler XRLockedEvent;
        /// <summary>
        /// Event aims to notify main window of a generator master information (rotating anode stopped)
        /// </summary>
        public event GeneratorMasterEventHandler GeneratorMasterEvent;

        /// <summary>
        /// Reference on the table service singleton
        /// </summary>
        private TableService myTableService = TableService.Instance;
        /// <summary>
        /// Logs singleton
        /// </summary>
        private Logs myLogs = Logs.Instance;
        /// <summary>
        /// My application
        /// </summary>
        App myApp = (App)App.Current;
        #endregion

        #region Constructeurs
        /// <summary>
        /// Constructor
        /// </summary>
        public OtherConsoleService()
        {
            // Both handlers drive the close sequence: a socket failure finishes a close, and a
            // joystick release resumes one that was blocked.
            myTableService.SocketConnexionFailed += new TableService.socketConnexionFailedHandler(otherConsoleCanActivate);
            myTableService.JoysticksReleased += new TableService.JoysticksReleasedHandler(joysticksWereReleased);
        }
        #endregion

        #region Méthodes
        /// <summary>
        /// Distant host sends a byte request to the table for BELVEVEX mode
        /// </summary>
        /// <param name="query">Byte request</param>
        public void BELVEVEXSends(byte[] query)
        {
            // A null request is traced as "null" and still forwarded to the table service.
            if (query != null)
                Logs.Instance.writeMulticonsoleTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Received | BELVEVEXSends : " + TableTools.toString(query, query.Count()));
            else
                Logs.Instance.writeMulticonsoleTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Received | BELVEVEXSends : null");

            myTableService.processBruteBELVEVEXData(query);
        }

        /// <summary>
        /// Distant host sends a byte response to the table for BELVEVEX mode
        /// </summary>
        /// <param name="answer">Byte response</param>
        public void answerToBELVEVEX(byte[] answer)
        {
            // A null answer is traced as "null" and still forwarded to the table service.
            if (answer != null)
                Logs.Instance.writeMulticonsoleTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Received | answerToBELVEVEX : " + TableTools.toString(answer, answer.Count()));
            else
                Logs.Instance.writeMulticonsoleTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Received | answerToBELVEVEX : null");

            myTableService.sendBruteBELVEVEXData(answer);
        }

        /// <summary>
        /// Reload the current database
        /// </summary>
        /// <param name="workstationChanged">True if the selected workstation has changed, false otherwise</param>
        public void reloadDatabase(Boolean workstationChanged)
        {
            Logs.Instance.writeMulticonsoleTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Received | reloadDatabase(workstationChanged=" + workstationChanged + ")");
            // Every remote reload passes true as the first argument; only workstationChanged comes
            // from the caller.
            myApp.reloadDatabase(true, workstationChanged);
        }

        /// <summary>
        /// Ask to the console to become sleeping
        /// </summary>
        /// <param name="force">Whether the limiter removal is forced or not</param>
        public void sleep(Boolean force)
        {
            // The service runs as one shared instance with concurrent calls and no synchronization
            // context, so each call arrives on a worker thread; sleep must reach the main window,
            // so it runs its whole body on the UI thread.
            PlatinumTools.UIThreadExecution(DispatcherPriority.Normal, (Refresh)(() =>
            {
                Logs.Instance.writeMulticonsoleTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Received | sleep(force=" + force + ")");

                // Any failure while reading the main window's state falls back to closing, so a
                // sleep request is never silently dropped.
                try
                {
                    // A forced request skips the phase and tomography checks and goes straight to
                    // closing.
                    if (force)
                        startToClose();
                    else
                    {
                        Main currentMain = myApp.getMainWindow().getInterface();
                        int phase = currentMain.getStatus();
                        // The switch is refused while phase 1 is stitching or while tomography
                        // cannot be interrupted; the remote side is then told it cannot activate,
                        // and local communications stay open.
                        if ((phase == 1 && currentMain.isStitchingRunning()) || !currentMain.canInterruptTomography())
                            OtherConsoleManager.Instance.canActivate(false);
                        else
                            startToClose();
                    }
                }
                catch (Exception) { startToClose(); }
            }));
        }

        /// <summary>
        /// Reset the state of the machine
        /// </summary>
        public void resetStatus()
        {
            // Returning to hasntTryToClose stops a pending close from resuming on a later joystick
            // release or socket failure.
            myState = OtherConsoleManager.hasntTryToClose;
        }

        /// <summary>
        /// Real method for sleeping
        /// </summary>
        private void startToClose()
        {
            if (myTableService.areJoysticksReleased())
            {
                // The state must be isAlreadyResponding before communications close, because
                // otherConsoleCanActivate acts on the resulting socket failure only in that state.
                myState = OtherConsoleManager.isAlreadyResponding;
                myLogs.addLogEntry("Going to sleep...", EventTypes.information);
                myTableService.setActive(false);
                myTableService.closeCommunications();
            }
            else
            {
                // Joysticks still held: the remote side is told to wait, and the alreadyForbidden
                // state lets joysticksWereReleased retry the close later.
                OtherConsoleManager.Instance.hasToWaitForJoysticksReleased();
                myState = OtherConsoleManager.alreadyForbidden;
            }
        }

        /// <summary>
        /// Indicates to the distant console that the PC has to wait for joysticks release
        /// </summary>
        public void hasToWaitForJoysticksReleased()
        {
            Logs.Instance.writeMulticonsoleTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Received | hasToWaitForJoysticksReleased");
            // Raised on the service's calling thread; true means the remote side is still waiting
            // for joysticks release.
            if (SleepAnswerReceived != null)
                SleepAnswerReceived(this, new BoolEventArgs(true));
        }

        /// <summary>
        /// Ask to the console to become close / open
        /// If the console is in progress of allowing/disallowing, the answer is false
        /// If the console is waiting for allowing/disallowing, the isActive answer is false
        /// If the console has stay asleep or awake, the isActive answer is true
        /// </summary>
        /// <returns>Console's status</returns>
        public int isActive()
        {
            Logs.Instance.writeMulticonsoleTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Received | isActive");
            // The ping time is recorded before taking the lock, so every ping is timestamped even
            // when the answer is "still processing".
            lastPingTime = DateTime.Now;
            int result;
            // Shares its lock with OtherConsoleManager, so the answer is never computed while the
            // manager holds that lock.
            lock (OtherConsoleManager.serviceInitLocker)
            {
                // While this console is itself waiting for a ping answer, that reply takes
                // priority over the table state.
                if (OtherConsoleManager.Instance.waitingForPingAnswer())
                {
                    Logs.Instance.writeMulticonsoleTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Sent | " + OtherConsoleManager.stillProcessingPing + " (in progress)");
                    result = OtherConsoleManager.stillProcessingPing;
                }
                else
                {
                    if (myTableService.isTableActive())
                    {
                        Logs.Instance.writeMulticonsoleTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Sent | " + OtherConsoleManager.remoteMachineIsActive + " (table active)");
                        result = OtherConsoleManager.remoteMachineIsActive;
                    }
                    else
                    {
                        Logs.Instance.writeMulticonsoleTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Sent | " + OtherConsoleManager.remoteMachineIsSleeping + " (table not active)");
                        result = OtherConsoleManager.remoteMachineIsSleeping;
                    }
                }
            }
            return result;
        }


        /// <summary>
        /// Store workstation's communication status for Capture, Processing and Post processing confguration value
        /// </summary>
        /// <param name="workstationInfos">Workstation communication informations</param>
        public void workstationCommunicationEstablished(WorkstationCommunicationInfos workstationInfos)
        {
            try
            {
                // A null argument only changes the trace line here; the field access below then
                // throws and ends in the error log, leaving the subscriptions unchanged.
                if (workstationInfos != null)
                    Logs.Instance.writeMulticonsoleTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Received | workstationCommunicationEstablished(" + workstationInfos.ToString() + ")");
                else
                    Logs.Instance.writeMulticonsoleTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Received | workstationCommunicationEstablished(null)");

                OtherConsoleManager.Instance.OtherConsoleCommunicationsEstablished = workstationInfos.myWorkstationType;
                TableService.Instance.setWorkstationSubscriptions(workstationInfos);
            }
            catch (System.Exception genException)
            {
                myLogs.addLogEntry("Unable to update workstation communications status (event) - " + PlatinumTools.getEntireExceptionMessage(genException), EventTypes.error);
            }
        }

        /// <summary>
        /// Workstation communication status
        /// </summary>
        /// <returns>Workstation communication informations</returns>
        public WorkstationCommunicationInfos isWorkstationCommunicationEstablished()
        {
            Logs.Instance.writeMulticonsoleTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Received | isWorkstationCommunicationEstablished");
            WorkstationCommunicationInfos workstationInfos = TableService.Instance.getWorkstationCommunicationStatus();
            Logs.Instance.writeMulticonsoleTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Sent | " + workstationInfos.ToString());
            return workstationInfos;
        }

        /// <summary>
        /// Ask if XR are locked
        /// </summary>
        /// <returns>Whether XR are locked or not</returns>
        public bool isXRLocked()
        {
            Logs.Instance.writeMulticonsoleTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Received | isXRLocked");
            // Invoke is synchronous: the service thread blocks until the UI thread has read the
            // flag. Any failure reading the main window answers false.
            object result = App.Current.Dispatcher.Invoke(DispatcherPriority.Normal, (RefreshReturn)(() =>
            {
                try
                {
                    Window1 mainWindow = myApp.getMainWindow();
                    Main mainInterface = mainWindow.getInterface();
                    return mainInterface.areXRForbidden;
                }
                catch (Exception) { return false; }
            }));
            Logs.Instance.writeMulticonsoleTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Sent | " + result);
            // The result comes back boxed as object; Convert.ToBoolean also maps a null result to
            // false.
            return Convert.ToBoolean(result);
        }

        /// <summary>
        /// Ask if XR are forbidden
        /// </summary>
        /// <returns>Whether XR are forbidden or not</returns>
        public bool askIfMAGForbidden()
        {
            Logs.Instance.writeMulticonsoleTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Received | askIfMAGForbidden");
            // Same synchronous UI-thread read as isXRLocked; a failure answers false.
            object result = App.Current.Dispatcher.Invoke(DispatcherPriority.Normal, (RefreshReturn)(() =>
            {
                try
                {
                    Window1 mainWindow = myApp.getMainWindow();
                    Main mainInterface = mainWindow.getInterface();
                    return mainInterface.areMAGForbidden;
                }
                catch (Exception) { return false; }
            }));
            Logs.Instance.writeMulticonsoleTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Sent | " + result);
            return Convert.ToBoolean(result);
        }

        /// <summary>
        /// Informs the console that it can effectively become a sleeping remote control
        /// </summary>
        /// <param name="ok">True if the console has to effectively become a sleeping remote control</param>
        public void canActivate(Boolean ok)
        {
            Logs.Instance.writeMulticonsoleTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Received | canActivate(ok=" + ok + ")");
            PlatinumTools.UIThreadExecution(DispatcherPriority.Normal, (Refresh)(() =>
            {
                try
                {
                    // The "waiting for joysticks" indication raised by
                    // hasToWaitForJoysticksReleased is always cleared first, whatever the answer.
                    if (SleepAnswerReceived != null)
                        SleepAnswerReceived(this, new BoolEventArgs(false));
                    if (ok)
                    {
                        if (IsSleeping != null)
                            IsSleeping(this, new BoolEventArgs(false));
                        // Accepting control: the table is marked active before its communications
                        // reopen, then the state returns to idle.
                        myTableService.setActive(true);
                        myTableService.openCommunications();
                        myState = OtherConsoleManager.hasntTryToClose;
                    }
                    else
                    {
                        // When refused, the user chooses to force it: Yes resends the sleep
                        // request with force set, No raises SleepCancelled.
                        ErrorWindow messageWindow = new ErrorWindow(ErrorWindow.Buttons.YesNo, ErrorWindow.Icons.Attention, myApp.myLanguageSettings.traductions.confirmSpecialExamCancellation,
                                            myApp.myLanguageSettings.traductions.consoleActivationTitle, ErrorWindow.PopupKinds.Modal);
                        // This handler runs when the user answers the popup, after canActivate has
                        // already returned.
                        messageWindow.ResultAvailable += (win, result) =>
                        {
                            if (result.myParam == ErrorWindow.Results.Yes)
                                OtherConsoleManager.Instance.sleep(true);
                            else if (SleepCancelled != null)
                                SleepCancelled(this, new EventArgs());
                        };
                        PopupWindowsManager.Instance.displayWindow(messageWindow);
                    }
                }
                catch (Exception e)
                {
                    myLogs.addLogEntry("Unable to activate local console - " + PlatinumTools.getEntireExceptionMessage(e), EventTypes.error);
                }
            }));
        }

        /// <summary>
        /// Notifies the main window that the user has pressed the prep button
        /// </summary>
        /// <param name="pressed">Is the button pressed or not</param>
        public void preparationPressed(Boolean pressed)
        {
            Logs.Instance.writeMulticonsoleTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Received | preparationPressed(pressed=" + pressed + ")");
            // Raised directly on the service's calling thread, not the UI thread; handlers that
            // touch WPF controls must marshal themselves.
            if (PrepPressed != null)
                PrepPressed(this, new BoolEventArgs(pressed));
        }

        /// <summary>
        /// Notifies the main window that the user has pressed the fluoro button
        /// </summary>
        /// <param name="pressed">Is the button pressed or not</param>
        public void fluoroscopyPressed(Boolean pressed)
        {
            Logs.Instance.writeMulticonsoleTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Received | fluoroscopyPressed(pressed=" + pressed + ")");
            if (FluoroPressed != null)
                FluoroPressed(this, new BoolEventArgs(pressed));
        }

        /// <summary>
        /// Notifies the main window of a generator master information
        /// </summary>
        /// <param name="message">Generator master message</param>
        public void masterGeneratorEvent(string message)
        {
            Logs.Instance.writeMulticonsoleTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Received | masterGeneratorEvent(message=" + message + ")");
            if (GeneratorMasterEvent != null)
                GeneratorMasterEvent(this, new StringEventArgs(message));
        }

        /// <summary>
        /// Notifies the main window if XR are locked
        /// </summary>
        /// <param name="locked">Are XR locked or not</param>
        public void XRLocked(bool locked)
        {
            // Like the other notifications, this event is raised on the service's calling thread.
            Logs.Instance.writeMulticonsoleTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Received | XRLocked(locked=" + locked + ")");

            // Fire at once if there is a connected event
            if (XRLockedEvent != null)
                XRLockedEvent(this, new BoolEventArgs(locked)); // Send event
        }
        /// <summary>
        /// Notifies the main window if XR are forbidden
        /// </summary>
        /// <param name="forbidden">Are XR forbidden or not</param>
        public void forbiddenMAG(bool forbidden)
        {
            Logs.Instance.writeMulticonsoleTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Received | forbiddenMAG(forbidden=" + forbidden + ")");
            // Fire at once if there is a connected event
            if (forbiddenMAGEvent != null)
                forbiddenMAGEvent(this, new BoolEventArgs(forbidden)); // Send event
        }

        /// <summary>
        /// Resumes the sleeping process once the joysticks are released, if it was waiting for them
        /// </summary>
        /// <param name="sender">Event's object</param>
        /// <param name="e">Event's param</param>
        private void joysticksWereReleased(object sender, EventArgs e)
        {
            // Only a close that was blocked by held joysticks is resumed; a release in any other
            // state is ignored.
            if (myState == OtherConsoleManager.alreadyForbidden)
                startToClose();
        }

        /// <summary>
        /// Launches the automatic process for the console local activation (or not)
        /// This method has to be called when console wants to sleep and all requirements for sabelling are checked (access level, user's selection, remaining XR's time, ...)
        /// </summary>
        /// <param name="sender">Event's object</param>
        /// <param name="e">Event's param</param>
        void otherConsoleCanActivate(object sender, BoolEventArgs e)
        {
            // A socket failure counts as the handover signal only after this console closed its
            // own communications in startToClose; failures in any other state are ignored.
            if (myState == OtherConsoleManager.isAlreadyResponding)
            {
                OtherConsoleManager.Instance.canActivate(true);
                // Back to the idle state so later socket failures do not hand control over a
                // second time.
                myState = OtherConsoleManager.hasntTryToClose;
                if (IsSleeping != null)
                    IsSleeping(this, new BoolEventArgs(true));
            }
        }
        #endregion

        #region Method delegates
        /// <summary>
        /// Delegate for the fluoro button event
        /// </summary>
        public delegate void FluoroPressedHandler(object sender, BoolEventArgs e);
        /// <summary>
        /// Delegate for the generator master event
        /// </summary>
        public delegate void GeneratorMasterEventHandler(object sender, StringEventArgs e);
        /// <summary>
        /// Delegate for the sleeping event
        /// </summary>
        public delegate void IsSleepingHandler(object sender, BoolEventArgs e);
        /// <summary>
        /// Delegate for the prep button event
        /// </summary>
        public delegate void PrepPressedHandler(object sender, BoolEventArgs e);
        /// <summary>
        /// Delegate for a UI thread operation (no specific return)
        /// </summary>
        private delegate void Refresh();
        /// <summary>
        /// Delegate for a UI thread operation (object return)
        /// </summary>
        private delegate Object RefreshReturn();
        /// <summary>
        /// Delegate for the sleep answer event
        /// </summary>
        public delegate void SleepAnswerReceivedHandler(object sender, BoolEventArgs e);
        /// <summary>
        /// Delegate for the sleep cancellation event
        /// </summary>
        public delegate void SleepCancelledHandler(object sender, EventArgs e);
        /// <summary>
        /// Delegate for the XR locked event
        /// </summary>
        public delegate void XRLockedEventHandler(object sender, BoolEventArgs e);
        /// <summary>
        /// Delegate for the XR forbidden event
        /// </summary>
        public delegate void forbiddenMAGEventHandler(object sender, BoolEventArgs e);
        #endregion
    }
}
