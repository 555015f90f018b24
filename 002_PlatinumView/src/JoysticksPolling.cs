/*
 * Runs a background loop that talks to the joystick board through native calls on STS00721, or
 * STS00721_Test in test mode. In normal mode each pass pushes the LED and buzzer outputs when
 * needed, reads the inputs, hands them to JoysticksProcessor and sleeps for whatever remains of
 * the configured period. Success and failure counters decide when to raise
 * CommunicationEstablished and CommunicationCloseQuery. Output state is shared with callers of
 * setWriteState through writeLocker, and every native call is serialized through the Joysticks.dll
 * lock.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Runtime.InteropServices;
using System.IO.Ports;

namespace PlatinumView
{
    public class JoysticksPolling
    {

        #region events
        public delegate void CommunicationCloseQueryHandler(object sender, BoolEventArgs e);
        public event CommunicationCloseQueryHandler CommunicationCloseQuery;

        public delegate void CommunicationEstablishedHandler(object sender, EventArgs e);
        public event CommunicationEstablishedHandler CommunicationEstablished;

        public delegate void ZalmerelThreadEndedHandler(object sender, EventArgs e);
        public event ZalmerelThreadEndedHandler ZalmerelThreadEnded;

        public delegate void FireCommandsPositionHandler(object sender, ObjectEventArgs<CommandsPosition> e);
        public event FireCommandsPositionHandler FireCommandsPosition;
        #endregion

        /// <summary>
        /// Set from the worker argument when the loop starts; in test mode the loop only reads and
        /// counts results and never processes or writes.
        /// </summary>
        public bool isTesting = false;
        InputTDC myJoys = new InputTDC();
        OutputTDC lastWritten;
        /// <summary>
        /// Output state requested by the application; lastWritten is the copy that the board last
        /// accepted.
        /// </summary>
        OutputTDC ledsAndBuzzer=new OutputTDC();
        public bool isRunning;
        Logs myLogs = Logs.Instance;
        BackgroundWorkerTimerChecked myJoystickReader;
        private string myThreadID = "";
        int nbComErrors;
        int nbSuccess;
        /// <summary>
        /// Setting this true stops the loop after its current pass; the loop resets it to false on
        /// exit.
        /// </summary>
        public bool tellWhenEnded;
        object writeLocker = new object();
        App myApp = (App)App.Current;
        public bool isConnected;
        JoysticksProcessor myProcessor;

        /// <summary>
        /// Wires the processor's position event to this class's own event and starts the worker at
        /// once, so reading begins as soon as the object exists.
        /// </summary>
        public JoysticksPolling(LUT lookuptable, bool runTest)
        {
            myProcessor = new JoysticksProcessor(lookuptable);
            myProcessor.FireCommandsPosition += new JoysticksProcessor.FireCommandsPositionHandler(positionsFired);
            nbComErrors = 0;
            nbSuccess = 0;
            if (myJoystickReader == null || (myJoystickReader != null && !myJoystickReader.isBusy()))
            {
                myJoystickReader = new BackgroundWorkerTimerChecked(5000,
                doJoysticksPolling,
                joysticksPollingEnded,
                (o) => myLogs.addLogEntry("Unable to start joysticks polling thread", 1));
                // runTest is read back as eArgs.Argument and cast to bool in doJoysticksPolling,
                // so it must be a bool.
                myJoystickReader.start(runTest);
            }
        }

        /// <summary>
        /// Re-raises the processor's event unchanged, so the sender seen by listeners is the
        /// JoysticksProcessor, not this object.
        /// </summary>
        void positionsFired(object sender, ObjectEventArgs<CommandsPosition> e)
        {
            if (FireCommandsPosition != null) FireCommandsPosition(sender, e);
        }

        /// <summary>
        /// A null argument is ignored. Otherwise the new state is stored and written under
        /// writeLocker, the same lock the polling loop takes before its own write check, so the two
        /// never interleave.
        /// </summary>
        public void setWriteState(OutputTDC structureToWrite)
        {
            if (structureToWrite != null)
            {
                lock(writeLocker)
                {
                    ledsAndBuzzer = new OutputTDC(structureToWrite);
                    writeOutputs();
                }
            }
        }

        /// <summary>
        /// Clears isRunning before notifying listeners, so handlers see the loop as stopped.
        /// </summary>
        void joysticksPollingEnded(RunWorkerCompletedEventArgs eArgs)
        {
            isRunning = false;
            if (ZalmerelThreadEnded != null) ZalmerelThreadEnded(this, new EventArgs());
        }

        /// <summary>
        /// Any success resets the consecutive error count. The success count stops at 3, so
        /// CommunicationEstablished fires at most once per instance. Failures do not reset it, so
        /// OK, OK, fail, OK still fires on that last success.
        /// </summary>
        void readSuccessful()
        {
            nbComErrors=0;
            if (nbSuccess < 3)
            {
                nbSuccess++;
                if (nbSuccess == 3 && CommunicationEstablished != null) CommunicationEstablished(this, new EventArgs());
            }
        }

        /// <summary>
        /// Fires only when the count reaches exactly 10, which means ten failures with no success
        /// in between; an eleventh failure does not fire again.
        /// </summary>
        void readFailed()
        {
            nbComErrors++;
            if (nbComErrors == 10 && CommunicationCloseQuery != null) CommunicationCloseQuery(this, new BoolEventArgs(true));
        }

        /// <summary>
        /// Does nothing while isConnected is false. The output structure is marshalled into
        /// unmanaged memory, passed to the native write, copied back and freed. lastWritten is
        /// updated only on status 0, so a failed write is retried by the polling loop.
        /// </summary>
        void writeOutputs()
        {
            if (isConnected)
            {
                // Callers already hold writeLocker. Taking writeLocker first and then this lock,
                // on every path, keeps the lock order consistent.
                lock (Joysticks.dll)
                {
                    IntPtr temp = Marshal.AllocHGlobal(Marshal.SizeOf(ledsAndBuzzer));
                    Marshal.StructureToPtr(ledsAndBuzzer, temp, false);
                    int writeStatus = STS00721.writeOutputStatus(temp);
                    Marshal.PtrToStructure(temp, ledsAndBuzzer);
                    Marshal.FreeHGlobal(temp);

                    if (writeStatus == 0) lastWritten = new OutputTDC(ledsAndBuzzer);
                }
            }
        }

        public string getThreadsID()
        {
            return this.myThreadID;
        }

        /// <summary>
        /// Runs on the worker thread and loops until tellWhenEnded is set.
        /// </summary>
        private void doJoysticksPolling(DoWorkEventArgs eArgs)
        {
            isRunning = true;
            myThreadID = "Joysticks (Zalmerel board) thread ID (Read & Write) : " + Thread.CurrentThread.ManagedThreadId;
            isTesting = (bool)eArgs.Argument;
            while (!tellWhenEnded)
            {
                if (isTesting)
                {
                    int error;
                    lock (Joysticks.dll)
                    {
                        IntPtr temp = Marshal.AllocHGlobal(Marshal.SizeOf(myJoys));
                        Marshal.StructureToPtr(myJoys, temp, false);
                        error = STS00721_Test.readInputStatus(temp);
                        Marshal.PtrToStructure(temp, myJoys);
                        Marshal.FreeHGlobal(temp);
                    }
                    // Test mode has no frequency setting; this fixed 10 ms pause is its only
                    // pacing.
                    Thread.Sleep(10);
                    if (error != 0)
                    {
                        readFailed();
                    }
                    else
                    {
                        readSuccessful();
                    }
                }
                else
                {
                    DateTime start = System.DateTime.Now;
                    int error = 0;
                    try
                    {
                        lock (writeLocker)
                        {
                            // Rewrites only when nothing has been accepted yet or uc_Dout3
                            // changed. A change confined to other output fields is written only by
                            // setWriteState, not retried here.
                            if (lastWritten == null || ledsAndBuzzer.uc_Dout3 != lastWritten.uc_Dout3)
                               writeOutputs();
                        }
                        lock (Joysticks.dll)
                        {
                            IntPtr temp = Marshal.AllocHGlobal(Marshal.SizeOf(myJoys));
                            Marshal.StructureToPtr(myJoys, temp, false);
                            error = STS00721.readInputStatus(temp);
                            Marshal.PtrToStructure(temp, myJoys);
                            Marshal.FreeHGlobal(temp);
                        }
                        // Only a good read reaches the processor; a failed read leaves myJoys as
                        // the native call returned it and skips processing.
                        if (error == 0)
                        {
                            readSuccessful();
                            myProcessor.processZalmerel(myJoys);
                        }
                        else
                        {
                            if (Convert.ToBoolean(myApp.settings.PerformanceTests))
                            {
                                myLogs.joysticksRS232Error();
                            }
                            readFailed();
                        }
                    }
                    catch(Exception e)
                    {
                        myLogs.addLogEntry("Unknown error while polling joysticks value! - "+PlatinumTools.getEntireExceptionMessage(e),1);
                    }
                    finally
                    {
                        if (Convert.ToBoolean(myApp.settings.PerformanceTests))
                        {
                            myLogs.anotherJoysticksLoop();
                        }
                        DateTime end = System.DateTime.Now;
                        TimeSpan diff = end.Subtract(start);
                        // Sleeps for the rest of the period settings.freq in milliseconds.
                        // Example: freq 50 with a 12 ms pass sleeps 38 ms. A 60 ms pass does not
                        // sleep and, with PerformanceTests on, logs the overrun.
                        if (Convert.ToInt32(diff.TotalMilliseconds) < Convert.ToInt32(myApp.settings.freq))
                        {
                            int time = Convert.ToInt32(myApp.settings.freq) - Convert.ToInt32(diff.TotalMilliseconds);
                            Thread.Sleep(time);
                        }
                        else if (Convert.ToBoolean(myApp.settings.PerformanceTests))
                        {
                            myLogs.joysticksExceeded(Convert.ToUInt32(diff.TotalMilliseconds));
                        }
                    }
                }
            }
            // Reset so that setting the flag once does not stop a later run straight away.
            tellWhenEnded = false;
        }
    }
}
