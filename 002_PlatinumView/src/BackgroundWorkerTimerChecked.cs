/*
 * Runs caller-supplied work on a BackgroundWorker and makes start wait, up to a time limit, until
 * the work thread has actually begun. start queues the work, then blocks on an event that doWork
 * sets just before calling the work delegate. If no signal arrives in time, start takes a
 * resources screenshot, sets a flag so a late thread skips the work, requests cancellation and
 * passes the start argument to the failure delegate. Completion is forwarded to the end delegate
 * when one was given.
 */
using System;
using System.ComponentModel;
using System.Threading;
using PlatinumView;

namespace PlatinumView
{
    public class BackgroundWorkerTimerChecked : IDisposable
    {
        public delegate void DoWorkDelegate(DoWorkEventArgs e);
        public delegate void WorkEndedDelegate(RunWorkerCompletedEventArgs e);
        public delegate void CancellationDelegate(Object arg);

        private BackgroundWorker myBackgroundWorker = new BackgroundWorker();

        private DoWorkDelegate myWork;
        private WorkEndedDelegate myEnd;
        private CancellationDelegate myCancellation;

        private int maxTime = -1;
        /// <summary>
        /// Auto-reset, so each signal releases a single wait in start and then clears itself.
        /// </summary>
        private AutoResetEvent threadStarted = new AutoResetEvent(false);
        private bool cancellationQuery = false;

        public BackgroundWorkerTimerChecked(int maxTimeToStart, DoWorkDelegate work, WorkEndedDelegate whenEnded, CancellationDelegate whenFailsToStart)
        {
            myBackgroundWorker.WorkerSupportsCancellation = true;
            myBackgroundWorker.DoWork += new DoWorkEventHandler(doWork);
            myBackgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(workCompleted);

            // WaitOne treats -1 as no limit, so a maxTimeToStart of -1 makes start wait until the
            // thread runs.
            maxTime = maxTimeToStart;
            myWork = work;
            myEnd = whenEnded;
            myCancellation = whenFailsToStart;
        }

        private void doWork(Object sender, DoWorkEventArgs e)
        {
            // A thread that begins only after its start timed out finds the flag set and returns
            // without working; the worker still raises RunWorkerCompleted, so the end delegate
            // runs for it too.
            if (!cancellationQuery)
            {
                threadStarted.Set();

                myWork(e);
            }
        }

        private void workCompleted(Object sender, RunWorkerCompletedEventArgs e)
        {
            if (myEnd != null)
            {
                myEnd(e);
            }
        }

        public void start()
        {
            start(null);
        }

        public bool isBusy()
        {
            return myBackgroundWorker.IsBusy;
        }

        public void start(Object arg)
        {
            // A start that timed out left the cancellation set for its late thread; once the
            // worker is free again, a new start runs its work.
            if (!myBackgroundWorker.IsBusy)
            {
                cancellationQuery = false;
            }
            if (arg == null)
            {
                // RunWorkerAsync throws InvalidOperationException while the worker is busy, for
                // example when the thread from an earlier timed-out start has not finished.
                myBackgroundWorker.RunWorkerAsync();
            }
            else
            {
                myBackgroundWorker.RunWorkerAsync(arg);
            }

            // Blocks the caller; true means doWork set the event within maxTime milliseconds.
            if (!threadStarted.WaitOne(maxTime))
            {
                Console.WriteLine("Thread start failed!!!");
                PlatinumTools.processResourcesScreenshot();

                cancellationQuery = true;
                myBackgroundWorker.CancelAsync();

                if (myCancellation != null)
                {
                    myCancellation(arg);
                }
            }
        }

        /// <summary>
        /// Called from the finalizer with disposing false, which releases nothing; errors while
        /// disposing are logged instead of thrown.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    if (myBackgroundWorker != null) myBackgroundWorker.Dispose();
                    if (threadStarted != null) threadStarted.Dispose();
                }
            }
            catch (Exception e1)
            {
                Logs.Instance.addLogEntry("Unable to dispose (BackgroundWorkerTimerChecked) - " + PlatinumTools.getEntireExceptionMessage(e1), 1);
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~BackgroundWorkerTimerChecked()
        {
            Dispose(false);
        }
    }
};
