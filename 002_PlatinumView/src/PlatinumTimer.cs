/*
 * Wraps System.Timers.Timer so that user handlers run only between Start and Stop. Start and Stop
 * set a flag that each tick checks, and ticks arriving after Stop are dropped, since
 * System.Timers.Timer can still raise Elapsed on a thread-pool thread after being stopped.
 * Exceptions thrown by handlers are logged rather than propagated.
 */
using System;
using System.Timers;
namespace PlatinumView
{
    public class PlatinumTimer
    {
        private ElapsedEventHandler userHandler;
        private Timer myTimer;
        /// <summary>
        /// Starts as true, so a tick before the first Start is dropped.
        /// </summary>
        bool stopCalled = true;

        public event ElapsedEventHandler Elapsed
        {
            add { this.userHandler += value; }
            remove { this.userHandler -= value; }
        }

        public double Interval
        {
            get
            {
                return myTimer.Interval;
            }
            set
            {
                myTimer.Interval = value;
            }
        }

        public bool AutoReset
        {
            get
            {
                return myTimer.AutoReset;
            }
            set
            {
                myTimer.AutoReset = value;
            }
        }

        public bool Enabled
        {
            get
            {
                return myTimer.Enabled;
            }
            // Routing through Start and Stop keeps the flag in step with the timer; setting
            // myTimer.Enabled directly would bypass it.
            set
            {
                if (value)
                    Start();
                else
                    Stop();
            }
        }

        public PlatinumTimer()
        {
            myTimer = new Timer();
            myTimer.Elapsed += new ElapsedEventHandler(timerElapsed);
        }

        public PlatinumTimer(double interval)
        {
            myTimer = new Timer();
            myTimer.Interval = interval;
            myTimer.Elapsed += new ElapsedEventHandler(timerElapsed);
        }

        public void Start()
        {
            stopCalled = false;
            myTimer.Start();
        }

        public void Stop()
        {
            stopCalled = true;
            myTimer.Stop();
        }

        public void Dispose()
        {
            myTimer.Dispose();
        }

        private void timerElapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                if (!stopCalled)
                {

                    if (userHandler != null)
                    {
                        userHandler(sender, e);
                    }

                }
                else
                {
                    // A dropped tick is only written to the console, not to the log.
                    System.Console.WriteLine("RACE CONDITION AVOIDED");
                }
            }
            catch (System.Exception ex)
            {
                Logs.Instance.addLogEntry("Unhandled error catched in PlatinumTimer - " + PlatinumTools.getEntireExceptionMessage(ex),1);
            }
        }
    }
}
