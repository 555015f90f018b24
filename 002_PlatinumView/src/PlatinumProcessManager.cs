/*
 * Tracks running PlatinumProcess objects in a set and starts child processes under a parent,
 * wiring each child's end back to its parent. It also broadcasts answers to every tracked process
 * and cancels processes in bulk. Changes to the set are made under a static lock shared by all
 * instances. Each broadcast or cancel iterates over a copy taken under that lock, because ending a
 * process removes it from the set. A parent is flagged isNode while its child runs, and the cancel
 * methods use this flag to end children before parents.
 */
using System.Collections.Generic;
namespace PlatinumView
{
    public class PlatinumProcessManager : System.Collections.Generic.HashSet<PlatinumProcess>
    {
        private static object myProcesses = new System.Object();

        public PlatinumProcessManager() : base()
        {
        }

        // Assumes that the currentProcess is empty, to set all the delegates and run the process
        public void executeInnerProcess(Queue<PlatinumProcess.Execute> cmd, PlatinumProcess toUse, string sourceFunctionName, PlatinumProcess parentProcess, bool loopProcess, PlatinumProcess.BoolExecute toExecuteWhenEnded)
        {
            // By default, a child that is interrupted also stops its parent.
            executeInnerProcess(cmd, toUse, sourceFunctionName, parentProcess, loopProcess, toExecuteWhenEnded, true);
        }

        public void executeInnerProcess(Queue<PlatinumProcess.Execute> cmd, PlatinumProcess toUse, string sourceFunctionName, PlatinumProcess parentProcess, bool loopProcess, PlatinumProcess.BoolExecute toExecuteWhenEnded, bool stopOwnParentWhenSonInterrups)
        {
            // A process already in the set throws here; otherwise its end handler would be
            // attached twice.
            if (!this.Contains(toUse))
            {

                // While the child runs, the parent's list of accepted answers is reset to hold
                // only 15.
                parentProcess.resetPossibleAnswers();
                parentProcess.addPossibleAnswer(15);

                lock (myProcesses)
                {

                    parentProcess.isNode = true;
                    this.Add(toUse);
                }

                // When the child ends, it leaves the set and its parent is released. A false
                // argument moves the parent to its next step; a true one ends the parent, passing
                // on the stop flag.
                toUse.ExecutionEnded += delegate(object sender, BoolEventArgs e)
                {
                    lock (myProcesses)
                    {
                        Remove(toUse);
                        parentProcess.isNode = false;
                        parentProcess.ExecutionInterrupted = null;
                    }

                    if (!e.myParam)
                    {
                        parentProcess.next();
                    }
                    else
                    {
                        parentProcess.endOfProcess(stopOwnParentWhenSonInterrups);
                    }
                };

                // Interrupting the parent ends the child, and the handler above clears this link
                // once the child has ended.
                parentProcess.ExecutionInterrupted = delegate()
                {
                    toUse.endOfProcess(stopOwnParentWhenSonInterrups);
                };

                // The handlers are attached before the child starts, so an end raised while the
                // child is starting is still handled.
                toUse.executeCompositeCommands(cmd, loopProcess, sourceFunctionName, toExecuteWhenEnded);
            }
            else
                throw new System.Exception("Unable to run an inner process that is already on the list!");
        }

        public void newAnswerReceived(int answer)
        {
            // Defaults to checking the next step and ignoring the previous answer.
            newAnswerReceived(answer, true, false);
        }

        public void newAnswerReceived(int answer, bool checkNextStep)
        {
            newAnswerReceived(answer, checkNextStep, false);
        }

        public void newAnswerReceived(int answer, bool checkNextStep, bool checkPreviousAnswer)
        {
            HashSet<PlatinumProcess> processes;
            // Handing an answer to a process can end it and so remove it from this set, which is
            // why iteration runs over the copy.
            lock (myProcesses)
                processes = new HashSet<PlatinumProcess>(this);

            foreach (PlatinumProcess p in processes)
            {
                p.newAnswerReceived(answer, checkNextStep, checkPreviousAnswer);
            }
        }

        // Cancels all the processes
        public void endOfProcess(bool cancelEachProcess)
        {
            HashSet<PlatinumProcess> hash;
            lock (myProcesses)
                hash = new HashSet<PlatinumProcess>(this);

            // The first pass ends only leaf processes, so parents are stopped through their
            // children. The second pass goes over a copy of what is left, since ending a child
            // removes it from this set.
            foreach (PlatinumProcess process in hash)
            {
                if (!process.isNode)
                {
                    process.endOfProcess(true, cancelEachProcess);
                }
            }

            lock (myProcesses)
                hash = new HashSet<PlatinumProcess>(this);
            foreach (PlatinumProcess process in hash)
            {
                process.endOfProcess(true, cancelEachProcess);
            }

        }

        // Cancels all the processes except the given ones
        public void endOfProcess(bool cancelEachProcess, List<PlatinumProcess> exceptions)
        {

            HashSet<PlatinumProcess> hash;
            lock (myProcesses)
            {
                hash = new HashSet<PlatinumProcess>(this);
                // The exceptions are left out of the first pass by removal from the copy, and out
                // of the second pass by the Contains check below.
                foreach (PlatinumProcess p in exceptions)
                    hash.Remove(p);
            }

            foreach (PlatinumProcess process in hash)
            {
                if (!process.isNode)
                {
                    process.endOfProcess(true, cancelEachProcess);
                }
            }

            lock (myProcesses)
                hash = new HashSet<PlatinumProcess>(this);
            foreach (PlatinumProcess process in hash)
            {
                if (!exceptions.Contains(process))
                    process.endOfProcess(true, cancelEachProcess);
            }
        }
    }
}
