using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using System.Threading;
using System.Windows.Threading;

namespace PlatinumView
{
    /// <summary>
    /// Handle global process in order to execute and track several steps and their answers over time.
    /// A process can be forced to proceed to the next step regardless of its answer (if any expected)
    /// or wait for any, some or all of the answers (given one time or several) to occurs.
    /// </summary>
    public class PlatinumProcess : IDisposable
    {
        public delegate void Execute();
        public delegate void BoolExecute(bool cancelled);
        public delegate void ExecutionInterruptedHandler();
        public delegate void ExecutionEndedHandler(object sender, BoolEventArgs e);
        public event ExecutionEndedHandler ExecutionEnded;
        public ExecutionInterruptedHandler ExecutionInterrupted;

        private delegate void Refresh();

        /// <summary>
        /// Answer codes named by the pages that drive processes of their own: a test step that is
        /// done, and the table calibration parameters received (the table's own code for them).
        /// </summary>
        public static class Answers
        {
            public const int done = 0;
        }
        public const int GET_CALIBRATION_PARAMETERS = msgID.TABLE_CALIBRATION_PARAMETERS_1;

        BoolExecute whenProcessEnds;
        public BoolExecute nextProcessEnd;

        public string currentSourceFunctionName = "";

        /// <summary>
        /// Replaced by each startProcessTimeout call; this first instance is never started.
        /// </summary>
        public PlatinumTimer processTimer = new PlatinumTimer();

        /// <summary>
        /// Class storing the current execution steps of the process currently executed
        /// (composite commands that will be executed in sequence).
        /// </summary>
        public Queue<Execute> currentlyExecuted = new Queue<Execute>();

        /// <summary>
        /// Shared logs file
        /// </summary>
        Logs myLogs = Logs.Instance;

        /// <summary>
        /// Object used during synchronization checks to avoid overlapping steps
        /// </summary>
        Object sequenceCommands = new Object();

        /// <summary>
        /// Current received answers
        /// </summary>
        private HashSet<int> currentAnswersObtained = new HashSet<int>();

        /// <summary>
        /// When set, executed steps go back to the tail of the queue and the triggering answer sets
        /// accumulate instead of being cleared.
        /// </summary>
        private bool loopProcess;//When a process is looping (step by step)
        public bool isNode = false;

        /// <summary>
        /// List of received answers that allow the process to process its next step
        /// </summary>
        private HashSet<HashSet<int>> getProcessAnswer = new HashSet<HashSet<int>>();

        /// <summary>
        /// List of possible answers among which any or all of them must be received in order to execute the process next step
        /// </summary>
        private HashSet<HashSet<int>> myPossibleAnswers = new HashSet<HashSet<int>>();

        /// <summary>
        /// Allows the next command (answer) to be called directly without waiting for the link to be made
        /// from a process who sent the command by one who will get it
        /// </summary>
        private Dispatcher hostThread;

        public PlatinumProcess() : this(false)
        {
        }

        /// <summary>
        /// Constructor (True : next command (answer) can be executed using the current Dispatcher thread) 
        /// </summary>
        /// <param name="useUIThread"></param>
        public PlatinumProcess(bool useUIThread)
        {
            if (useUIThread)
            {
                // The dispatcher of the constructing thread; timeout callbacks are posted to it so
                // steps run on that thread.
                hostThread = Dispatcher.CurrentDispatcher;
            }
        }

        /// <summary>
        /// Start a new Timer to count timeout in process job safely
        /// </summary>
        /// <param name="ms">Duration in milliseconds before timeout</param>
        public void startProcessTimeout(uint ms) {
             
            lock (sequenceCommands)
            {
                processTimer.Elapsed -= new ElapsedEventHandler(processStepElapsed);
                processTimer.Stop();
                processTimer.Dispose();
                processTimer = new PlatinumTimer();
                processTimer.Interval = ms;
                // Fires once per started timeout. A repeating timeout needs another
                // startProcessTimeout call from the next step.
                processTimer.AutoReset = false;
                processTimer.Elapsed += new ElapsedEventHandler(processStepElapsed);
                processTimer.Start();
            }
        }

        /// <summary>
        /// Ask if a new answer has been received
        /// </summary>
        /// <param name="answer">Integer value to be checked</param>
        /// <returns>True if the answer has been received</returns>
        public bool getAnswer(int answer)
        {
            HashSet<int> ans = new HashSet<int>();
            ans.Add(answer);
            
            return getAnswer(ans);
        }

        /// <summary>
        /// Rest the current answers received in order to be able to re-execute the same process
        /// </summary>
        public void resetGetAnswers() {
            lock (sequenceCommands)
            {
                getProcessAnswer.Clear();
            }
        }

        /// <summary>
        /// Return the next process while process is already started (console mode only)
        /// </summary>
        /// <returns></returns>
        public BoolExecute getEndProcess() {
            return nextProcessEnd;
        }

        /// <summary>
        /// Ask if a new set of answers has been recieved
        /// </summary>
        /// <param name="answer">Hashset of integer values to be checked</param>
        /// <returns>True if the full set of answers have been received</returns>
        public bool getAnswer(HashSet<int> answer) {
            HashSet<int> processAnswer;

            lock (sequenceCommands)
            {
                // True only if every value in answer is in the union of the sets that triggered a
                // step. An empty set always returns true.
                processAnswer = PlatinumTools.Melt(getProcessAnswer);
                return processAnswer.IsSupersetOf(answer);
            }
        }

        /// <summary>
        /// Return the current step process answers (received)
        /// </summary>
        /// <returns></returns>
        public string currentGetAnswers() {
            HashSet<int> processAnswer;

            lock (sequenceCommands)
            {
                processAnswer = PlatinumTools.Melt(getProcessAnswer);
                return PlatinumTools.toString(processAnswer);
            }
        }

        /// <summary>
        /// /// Return the current step process answers (possible)
        /// </summary>
        /// <returns>Current step answers</returns>
        public string currentPossibleAnswers()
        {
            lock (sequenceCommands)
            {
                return PlatinumTools.toString(myPossibleAnswers);
            }
        }

        /// <summary>
        /// Indicate if the process has been terminated
        /// </summary>
        /// <returns></returns>
        public bool hasEnded()
        {
            lock (sequenceCommands)
            {
                // A looped queue never empties by itself, because each step is re-enqueued. Only
                // endOfProcess or a new run ends a loop.
                return (currentlyExecuted.Count() == 0);
            }
        }

        /// <summary>
        /// Execute the given composite process (not looped)
        /// </summary>
        /// <param name="toExecute">List of methods to be executed</param>
        /// <param name="sourceFunctionName">Current function called</param>
        /// <param name="toExecuteWhenEnded">Next function called when the process ends</param>
        public void executeCompositeCommands(Queue<Execute> toExecute, string sourceFunctionName,
            BoolExecute toExecuteWhenEnded)
        {
            executeCompositeCommands(toExecute, false, sourceFunctionName, toExecuteWhenEnded);
        }

        /// <summary>
        /// Execute the given composite process (looped or not)
        /// </summary>
        /// <param name="toExecute">List of methods to be executed</param>
        /// <param name="looped">Define if the given set of methods must be executed in loop ( A, B, C, A, B, C, ...) or not</param>
        /// <param name="sourceFunctionName">Current function given</param>
        /// <param name="toExecuteWhenEnded">Next function called when the process ends</param>
        public void executeCompositeCommands(Queue<Execute> toExecute, bool looped, string sourceFunctionName,
            BoolExecute toExecuteWhenEnded)
        {
            // Make sure a process is not already running
            if (currentlyExecuted.Count() > 0)
            {
                // This check runs outside the lock. The previous run's end callback is told it was
                // cancelled before its queue is replaced below.
                myLogs.addLogEntry("Process collision detected : " + currentSourceFunctionName + " process was cancelled by " + sourceFunctionName, EventTypes.error);
                if (whenProcessEnds != null) {
                    whenProcessEnds(true);
                    // Cleared after the call so a run's end callback fires at most once.
                    whenProcessEnds = null;
                }
                if (ExecutionInterrupted != null)
                {
                    ExecutionInterrupted();
                }
            }

            currentSourceFunctionName = sourceFunctionName;
            whenProcessEnds = toExecuteWhenEnded;

            lock (sequenceCommands)
            {
                loopProcess = looped;
                // The caller's queue is used as is and consumed by Dequeue, so it should not be
                // reused after this call.
                currentlyExecuted = toExecute;
            }

            // The first step runs at once on the calling thread, without waiting for any answer.
            executeNextCompositeCommand();
        }

        /// <summary>
        /// Signal an end of the process and call the next process ended
        /// (does not interrupt parent process, the parent process will keep going since process did not fail)
        /// </summary>
        public void endOfProcess()
        {
            // Passes interruptParent = false to ExecutionEnded; the end callback receives cancelled
            // = false.
            endOfProcess(false);
        }

        /// <summary>
        /// Interrupt a process that has not ended yet and its parent immediately (local error like impossible to connect to a diskette)
        /// </summary>
        public void interruptProcess()
        {
            // Both flags true: the end callback receives cancelled = true and ExecutionEnded
            // carries true.
            endOfProcess(true, true);
        }

        /// <summary>
        /// Signal an end of process and call the last nextProcessEnded command at once or not (according to a global error)
        /// </summary>
        /// <param name="interruptParent">True if this error ends the parent process associated</param>
        public void endOfProcess(bool interruptParent)
        {
            endOfProcess(interruptParent, false);
        }
        
        /// <summary>
        /// Signal an end of process and call the last nextProcessEnded command at once or not (according to a global error)
        /// </summary>
        /// <param name="interruptParent">True if this error ends the parent process associated</param>
        /// <param name="interruptCurrentProcess">True if the current process failed (stop it immediately)</param>
        public void endOfProcess(bool interruptParent, bool interruptCurrentProcess)
        {
            lock (sequenceCommands)
            {
                if (processTimer.Enabled)
                {
                    processTimer.Stop();
                }
                myPossibleAnswers.Clear();
                currentAnswersObtained.Clear();
                // An empty queue makes hasEnded true and stops executeNextCompositeCommand from
                // running further steps, looped ones included.
                currentlyExecuted = new Queue<PlatinumProcess.Execute>();
            }

            if (whenProcessEnds != null)
            {
                // Called after the lock is released, with interruptCurrentProcess as its cancelled
                // flag.
                BoolExecute endCallback = whenProcessEnds;
                whenProcessEnds = null;
                endCallback(interruptCurrentProcess);
            }

            // Raised even when no end callback was registered for this run.
            if (ExecutionEnded != null) ExecutionEnded(this, new BoolEventArgs(interruptParent));
        }

        /// <summary>
        /// Called when a new step in timer must be executed
        /// </summary>
        /// <param name="sender">Calling process</param>
        /// <param name="e">Event arguments</param>
        public void processStepElapsed(object sender, EventArgs e) {
            if (hostThread != null)
            {
                // BeginInvoke queues the work on the captured dispatcher instead of running it on
                // the timer thread.
                hostThread.BeginInvoke(DispatcherPriority.Normal, (Refresh)delegate()
                {
                    // The timeout reports answer 12. The step advances only if a registered
                    // possible-answer set containing 12 is fully received.
                    newAnswerReceived(12, true);//Ask to go to the next command
                });
            }
            else
            {
                newAnswerReceived(12, true);//Ask to go to the next command
            }
        }

        /// <summary>
        /// Execute the given list of commands in sequence (No looping)
        /// </summary>
        public void next(bool keepCurrentAnswers)
        {
            if (keepCurrentAnswers)
            {
                // Advances directly, leaving possible answers, received answers and triggering
                // sets untouched.
                executeNextCompositeCommand();
            }
            else
            {
                resetPossibleAnswers();
                addPossibleAnswer(15);
                // With 15 as the only possible answer and 15 just received, the check succeeds, so
                // this forces the next step.
                newAnswerReceived(15, true);
            }
        }

        /// <summary>
        /// Reset the list of possible answers and current received answeres
        /// </summary>
        public void resetPossibleAnswers()
        {
            lock (sequenceCommands)
            {
                myPossibleAnswers.Clear();
                currentAnswersObtained.Clear();
            }
        }

        /// <summary>
        /// Add a possible answer to be checked
        /// </summary>
        /// <param name="answer">Integer value to be checked</param>
        public void addPossibleAnswer(int answer) {
            HashSet<int> pa = new HashSet<int>();
            pa.Add(answer);

            lock (sequenceCommands)
            {
                // HashSet<HashSet<int>> compares inner sets by reference, so each call adds a new
                // entry even for the same value. Any one matching set is enough.
                myPossibleAnswers.Add(pa);
            }
        }

        /// <summary>
        /// Add a possible answer to be checked
        /// </summary>
        /// <param name="answer">List of integer values to be checked</param>
        public void addPossibleAnswer(HashSet<int> answer)
        {
            lock (sequenceCommands)
            {
                // Stored by reference; later changes to the caller's set change what is matched.
                myPossibleAnswers.Add(answer);
            }
        }

        /// <summary>
        /// Print in logs all the answers that have been already obtained
        /// </summary>
        public void printGetAnswers()
        {
            myLogs.writeTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | " +Thread.CurrentThread.ManagedThreadId + " - The following answers called the next process step : "
                            + PlatinumTools.toString(getProcessAnswer));
        }

        /// <summary>
        /// Check if the command in parameter can be executed
        /// </summary>
        /// <param name="answer">Integer value to be checked</param>
        /// <param name="checkPreviousAnswer">True if we have to check later on previously added answers when new ones are received
        /// for instance ask if we could have speech or any previously received speech alternatives</param>
        /// <returns>True if a new process step can be executed</returns>
        private bool canExecuteNextStep(int answer, bool checkPreviousAnswer)
        {
            bool canExecuteNext = false;
            lock (sequenceCommands)
            {
                foreach (HashSet<int> possibleAnswer in myPossibleAnswers)
                {
                    // Each possible set is an AND of answers, and the sets together form an OR. An
                    // empty possible set is always satisfied.
                    if (currentAnswersObtained.IsSupersetOf(possibleAnswer))
                    {
                        // Without checkPreviousAnswer, the answer just received must belong to the
                        // satisfied set. Otherwise answers left over from earlier cannot advance a
                        // step on their own.
                        if ((possibleAnswer.Contains(answer) && checkPreviousAnswer == false) || checkPreviousAnswer )
                        {
                            canExecuteNext = true;
                            // store answers which provoked the action
                            // (in order to write them in logs later on)
                            if (!loopProcess)
                            {
                                getProcessAnswer.Clear(); //If process in loop, we keep the old answer received in order to stop the process when asked 
                            }

                            // Every satisfied set is recorded, not only the first one found.
                            getProcessAnswer.Add(possibleAnswer);
                        }
                    }
                }
            }

            return canExecuteNext;
        }

        /// <summary>
        /// Execute the given list of commands in sequence (No looping)
        /// </summary>
        public void next()
        {
            next(false);
        }

        /// <summary>
        /// Receive an answer and check depending of its value the next steps
        /// </summary>
        /// <param name="answer">Numeric answer obtained</param>
        /// <param name="checkNextStep">True if we have to check firsly the command given as precondition to go to the next step</param>
        /// <returns>True if the next process step can be executed according to steps and answers</returns>
        public bool newAnswerReceived(int answer, bool checkNextStep)
        {
            return newAnswerReceived(answer, checkNextStep, false);
        }

        /// <summary>
        /// Receive an answer and check depending of its value the next steps
        /// </summary>
        /// <param name="answer">Numeric answer obtained</param>
        /// <param name="checkNextStep">True if we have to check firsly the command given as precondition to go to the next step</param> 
        /// <param name="checkPreviousAnswer">True if we have to check later on previously added answers when new ones are received
        /// for instance ask if we could have speech or any previously received speech alternatives</param>
        /// <returns>True if the next process step can be executed according to steps and answers</returns>
        public bool newAnswerReceived(int answer, bool checkNextStep, bool checkPreviousAnswer)
        {
            lock (sequenceCommands)
            {
                // Recorded even when checkNextStep is false, so preconditions can be collected
                // before the deciding answer arrives. Received answers are cleared only by
                // resetPossibleAnswers and endOfProcess, not when a step advances.
                currentAnswersObtained.Add(answer);
            }

            // only go ahead when needed
            // (some events are called just to check necessary pre-conditions)
            if (checkNextStep && canExecuteNextStep(answer, checkPreviousAnswer))
            {
                // The next step runs on the thread that delivered the answer, or on the dispatcher
                // for timeouts.
                executeNextCompositeCommand();
                return true;
            }
            return false;
        }

        private void executeNextCompositeCommand()
        {
            try
            {
                Execute nextMethodToExecute = null;

                // Make sure only one sequential command is called at the time
                lock (sequenceCommands)
                {
                    // Dequeue happens under the lock so two concurrent advances cannot take the
                    // same step. The step itself runs after the lock is released, so other threads
                    // can deliver answers while it executes.
                    if (currentlyExecuted.Count() > 0)
                    {
                        // remove the current command from the queue
                        nextMethodToExecute = currentlyExecuted.Dequeue();
                        if (loopProcess)
                        {
                            // Re-enqueued at the tail so the sequence cycles A, B, C, A, ...
                            currentlyExecuted.Enqueue(nextMethodToExecute);
                        }
                    }

                }
                if (nextMethodToExecute != null) nextMethodToExecute();
            }
            catch (Exception e)
            {
                // A failing step is logged and swallowed. The step is already dequeued, and the
                // process stays active waiting for answers.
                myLogs.addLogEntry("Unable to execute fonction in the process - " + PlatinumTools.getEntireExceptionMessage(e), EventTypes.information);
            }
        }

        /// <summary>
        /// Reset the current process timer if any
        /// </summary>
        public void resetProcessTimer()
        {
            lock (sequenceCommands)
            {
                if (processTimer.Enabled)
                {
                    // Only stops the timer; it is not disposed here and is replaced by the next
                    // startProcessTimeout.
                    processTimer.Stop();
                }
            }
        }
        
        #region Dispose

        protected virtual void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    if (processTimer != null)
                    {
                        // Only the current timer is disposed; instances replaced by
                        // startProcessTimeout are disposed there.
                        processTimer.Dispose();
                    }
                }

            }
            catch (Exception ex)
            {
                Logs.Instance.addLogEntry("Unable to dispose (PlatinumProcess) - "  + PlatinumTools.getEntireExceptionMessage(ex), EventTypes.information);
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~PlatinumProcess()
        {
            // The finalizer path releases nothing, because the timer is a managed object.
            Dispose(false);
        }

        #endregion
    }
}
