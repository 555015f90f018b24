/*
 * Runs a BackgroundWorkerTimerChecked with a 5-second start deadline. The checks are that the work
 * delegate runs on another thread, its Result reaches the completion delegate, and the
 * failed-to-start delegate is never called.
 */
using System.Threading;
using PlatinumView;
using Xunit;
using Assert = Xunit.Assert;

namespace Tests.PlatinumView
{
    // The worker with a start deadline the services run their steps on
    public class WorkersTests
    {
        [Fact]
        public void WorkStartedInTimeRunsOnItsThreadAndHandsItsResultToTheEnd()
        {
            int caller = Thread.CurrentThread.ManagedThreadId;
            // Starts equal to the caller's id, so the NotEqual check fails if the work never runs.
            int worker = caller;
            object result = null;
            bool failedToStart = false;
            ManualResetEvent ended = new ManualResetEvent(false);
            BackgroundWorkerTimerChecked w = new BackgroundWorkerTimerChecked(5000,
                e => { worker = Thread.CurrentThread.ManagedThreadId; e.Result = (string)e.Argument + " done"; },
                e => { result = e.Result; ended.Set(); },
                arg => failedToStart = true);

            w.start("test");

            Assert.True(ended.WaitOne(5000));
            Assert.Equal("test done", result);
            Assert.NotEqual(caller, worker);
            Assert.False(failedToStart);
        }
    }
}
