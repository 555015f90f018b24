using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO.Ports;
using System.Windows.Threading;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows;
using System.Threading;


namespace PlatinumView
{
    // this class is the interface between optical trap software and Rennoto board (for joysticks)
    // Warning : it can only be instantiated once in an application.

    /// <summary>
    /// This class serves as an interface between the optic trap software and Rennoto board
    /// </summary>
    public class RennotoSerialCommunication
    {
        /// <summary>
        /// event triggered when communication is closed
        /// </summary>
        public delegate void CommunicationClosedHandler(object sender, EventArgs e);

        /// <summary>
        /// event triggered when new packet is received
        /// </summary>
        public delegate void NewPacketReceivedHandler(object sender, ObjectEventArgs<LinkedList<Byte>> e);

        /// <summary>
        /// event triggered when com port for rennoto board has changed in the settings
        /// </summary>
        public delegate void COMPortChangedHandler(object sender, IntEventArgs e);

        /// <summary>
        /// start pattern of a received packet
        /// </summary>
        private const String startPacket = "}Q03";

        /// <summary>
        /// true while simulation is running
        /// </summary>
        bool isSimulating;
        JoysticksSimulator2 mySimulator = JoysticksSimulator2.Instance;

        /// <summary>
        /// event triggered when communication is closed
        /// </summary>
        public event CommunicationClosedHandler CommunicationClosed;
        /// <summary>
        /// event triggered when new packet is received
        /// </summary>
        public event NewPacketReceivedHandler NewPacketReceived;
        /// <summary>
        /// event triggered when COM port has changed
        /// </summary>
        public static event COMPortChangedHandler COMPortChanged;

        /// <summary>
        /// instance of singleton
        /// </summary>
        static RennotoSerialCommunication instance;
        static private object locker = new Object();

        /// <summary>
        /// serial port connected to Rennoto board (Tx Rx)
        /// </summary>
        private SerialPort mySerialPort;

        private System.Collections.Generic.LinkedList<Byte> lastReceivedPacket = new System.Collections.Generic.LinkedList<Byte>();
        /// <summary>
        /// Starts as ten zero bytes, so the first packet is traced unless it is exactly that.
        /// </summary>
        private Byte[] lastSentPacket = new Byte[10];

        App myApp = (App)System.Windows.Application.Current;
        Logs myLogs = Logs.Instance;

        /// <summary>
        /// thread for sending/receiving data on joysticks RS232 link
        /// </summary>
        private BackgroundWorkerTimerChecked myJoysticksThread;

        /// <summary>
        /// last message sent to joysticks xbee
        /// </summary>
        System.Collections.Generic.LinkedList<Byte> messageToSend = new System.Collections.Generic.LinkedList<byte>();

        /// <summary>
        /// ID of joysticks thread
        /// </summary>
        private String myThreadID = "";

        /// <summary>
        /// RS232 lock
        /// </summary>
        private static Object RS232Lock = new Object();

        /// <summary>
        /// lock for message to send variable
        /// </summary>
        private static Object messageToSendLock = new Object();

        /// <summary>
        /// Reception state: 2 means searching for the header, 1 means waiting for the two length
        /// bytes, 0 means waiting for the rest of the body.
        /// </summary>
        int myReadStatus = 2;
        /// <summary>
        /// read RS232
        /// </summary>
        LinkedList<Byte> readBytes = new LinkedList<byte>();

        /// <summary>
        /// true if read write thread is running
        /// </summary>
        private bool RWRunning = false;

        /// <summary>
        /// allows to stop read write thread
        /// </summary>
        private bool RWStopPlease = false;

        /// <summary>
        /// true while connection is established
        /// </summary>
        public bool isHardwareConnexionEstablished;

        /// <summary>
        /// size of current received packet
        /// </summary>
        private int currentPacketSize;

        /// <summary>
        /// Singleton acces
        /// </summary>
        public static RennotoSerialCommunication Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (locker)
                    {
                        // The second null check under the lock stops two threads that both saw
                        // null from each creating an instance.
                        if (instance == null) instance = new RennotoSerialCommunication();
                    }
                }
                return instance;
            }
        }
        /// <summary>
        /// Constructor
        /// </summary>
        private RennotoSerialCommunication()
        {
        }

        /// <summary>
        /// open the com port
        /// </summary>
        /// <param name="simulate">set to true to simulate joysticks board (allows to run application without hardware)</param>
        public void openPort(bool simulate)
        {
            isSimulating = simulate;

            // the com port for Rennoto board has potentially changed in the settings
            if(COMPortChanged != null)
                COMPortChanged(this, new IntEventArgs(Convert.ToInt32(myApp.settings.comPort)));

            // Opening the port takes the same lock as reads and writes, so the worker cannot use a
            // port that is half configured.
            lock (RS232Lock)
            {
                if (!isSimulating)
                {
                    // configuring com port
                    mySerialPort = new SerialPort("COM" + myApp.settings.comPort, 115200, Parity.None, 8, StopBits.One);
                    mySerialPort.ReadTimeout = 100;
                    mySerialPort.WriteTimeout = 100;
                    // ASCII keeps one character per byte on the port.
                    mySerialPort.Encoding = System.Text.Encoding.ASCII;   // won't work easily if encoding is utf8

                    int nbTries = 0;
                    Boolean retry = true;
                    // Allows up to four attempts, with nbTries going from 0 to 3, and a 3 s pause
                    // after each failure. The fourth access denial is rethrown to the caller.
                    while ((nbTries <= 3) && (retry != false))
                    {
                        try
                        {
                            // opening the port and initializing it
                            mySerialPort.Open();
                            // Bytes left over from before the open are dropped, so framing starts
                            // on fresh data.
                            mySerialPort.DiscardInBuffer();
                            mySerialPort.DiscardOutBuffer();
                            retry = false;
                        }
                        catch (UnauthorizedAccessException e)
                        {
                            myLogs.addLogEntry("joysticks serial port access denied - retrying 3 times" + PlatinumTools.getEntireExceptionMessage(e), EventTypes.error);
                            nbTries++;
                            if (nbTries > 3) throw;
                            else Thread.Sleep(3000); // wait for 3 sec.
                        }
                    }
                }
            }

                // Set to true in simulation as well, where no port is opened.
                isHardwareConnexionEstablished = true;

              // starting thread
                if ((myJoysticksThread == null) || ((myJoysticksThread != null) && (myJoysticksThread.isBusy() == false)))
                {
                    // The first argument is the timeout passed to BackgroundWorkerTimerChecked.
                    // The last callback only logs when the thread cannot be started.
                    myJoysticksThread = new BackgroundWorkerTimerChecked(5000, this.readWriteOperations, this.readWriteOperationsEnded, o => { myLogs.addLogEntry("Unable to start joysticks polling thread (Rennoto board)", EventTypes.error); });
                    myJoysticksThread.start();
                }
            }

        

        /// <summary>
        /// queues a packet to be sent to the joysticks board
        /// </summary>
        /// <param name="toSend">data to send</param>
        public void send(LinkedList<Byte> toSend)
        {
            lock (messageToSendLock)
            {
                // Replaces any packet still waiting rather than adding to it, so only the most
                // recent packet is written. The list is copied, so the caller may change its own
                // list afterwards.
                messageToSend = new LinkedList<byte>(toSend);
            }
        }

        /// <summary>
        /// Reads data on RS232 and sends responses
        /// </summary>
        private void readWriteOperations(DoWorkEventArgs e)
        {
            RWRunning = true;
            myThreadID = "Joysticks Rennoto board (Read & Write) thread ID : " + Thread.CurrentThread.ManagedThreadId;
            RWStopPlease = false;
            Boolean endConnexion = false;
            while (!RWStopPlease)
            {
                try
                {
                    // minimum thread period : 10ms
                    DateTime startThreadTime = System.DateTime.Now;
                    // Reads every byte that is already available before writing. The mySerialPort
                    // checks keep this loop from touching the port in simulation or after it is
                    // closed.
                    while ((((isSimulating) && (mySimulator.BytesToRead > 0)) || ((!isSimulating) && (mySerialPort != null) && (mySerialPort.IsOpen) && (mySerialPort.BytesToRead > 0))) && (!endConnexion))
                    {
                        int currentOctet;
                        lock (RS232Lock)
                        {
                            if (isSimulating)
                            {
                                currentOctet = mySimulator.ReadByte();
                            }
                            else
                            {
                                currentOctet = mySerialPort.ReadByte();
                            }
                        }
                        // ReadByte returns -1 at end of stream, which is treated as the board
                        // closing the link.
                        if (currentOctet != -1)
                            readBytes.AddLast(Convert.ToByte(currentOctet));

                            // connexion was closed by the board
                        if (currentOctet == -1)
                            {
                                myLogs.addLogEntry("Com was closed by the joysticks board, closing communications.", EventTypes.error);
                                // Called from inside the worker while RWRunning is true, so this
                                // only raises the stop flag. The port is closed later, from
                                // readWriteOperationsEnded.
                                CloseCOM();
                                endConnexion = true;
                            }
                        else
                            {
                                if (myReadStatus == 1)  // we are waiting for packet size
                                {
                                    // Six bytes means the four header bytes plus two length bytes.
                                    // Bytes 5 and 4 are handed to TableTools.toInt32 in that order
                                    // to form the packet size.
                                    if (readBytes.Count() == startPacket.Count()+2)
                                    {
                                        Byte[] size = new byte[2];
                                        size[0] = readBytes.ElementAt(5);
                                        size[1] = readBytes.ElementAt(4);
                                        currentPacketSize = TableTools.toInt32(size);
                                        myReadStatus = 0; // we are in body reception state
                                    }
                                }
                                else if (myReadStatus == 0)  // we are waiting for the end of packet
                                {
                                    // The size is compared with the whole buffer, header included,
                                    // so it counts every byte of the packet. For example, a size
                                    // of 10 means 4 header bytes, 2 length bytes and 4 payload
                                    // bytes.
                                    if (readBytes.Count() == currentPacketSize)
                                    {
                                        // verify if last packet is different from current
                                        if (!lastReceivedPacket.SequenceEqual(readBytes))
                                        {
                                            // writeTrace
                                            myLogs.writeJoysticksTrace(System.DateTime.Now.ToString("HH:mm:ss.fff") + " | R : " + TableTools.toString(readBytes.ToArray(), readBytes.Count()));
                                        }
                                        // Kept as a separate copy because readBytes is cleared
                                        // below. It is used so a packet identical to the previous
                                        // one is not traced again.
                                        lastReceivedPacket = new LinkedList<byte>(readBytes);

                                        // call events for each packet
                                        if (NewPacketReceived != null) NewPacketReceived(this, new ObjectEventArgs<LinkedList<Byte>>(new LinkedList<Byte>(readBytes)));
                                        readBytes.Clear();
                                        myReadStatus = 2;   // switching to awaiting synchro pattern
                                    }
                                }
                                else   // we're searching for packet start pattern
                                {
                                    // verify packet synchronization
                                    String syncTest = "";
                                    // The header is checked only when exactly four bytes have been
                                    // collected.
                                    if (readBytes.Count() == 4)
                                    {
                                        syncTest += Convert.ToChar(readBytes.ElementAt(0));
                                        syncTest += Convert.ToChar(readBytes.ElementAt(1));
                                        // These two bytes are appended as decimal numbers, not as
                                        // characters. A byte 0 followed by a byte 3 gives "03",
                                        // which makes "}Q03" together with the two leading
                                        // characters.
                                        syncTest += readBytes.ElementAt(2);
                                        syncTest += readBytes.ElementAt(3);
                                        if (syncTest.Equals(startPacket))
                                        {
                                            myReadStatus = 1;
                                        }
                                        else
                                        {
                                            myLogs.addLogEntry("Wrong joysticks header received", EventTypes.error);
                                            // Slide the search window by one byte so the next start pattern is found.
                                            readBytes.RemoveFirst();
                                        }
                                    }
                                }
                            }
                    }

                    // writing packet if there's one ready
                    byte[] toSend = null;
                    lock (messageToSendLock)
                    {
                        if (messageToSend.Count() > 0)
                        {
                            // The bytes are taken out under the lock, and the serial write happens
                            // after the lock is released. This keeps send() from waiting on the
                            // port.
                            toSend = messageToSend.ToArray();
                            messageToSend.Clear();
                        }
                    }
                    if (toSend != null)
                        sendRS232(toSend);

                    // managing joysticks thread period
                    DateTime endThreadTime = System.DateTime.Now;
                    // Pads each loop pass to at least 10 ms. For example, a pass that took 4 ms
                    // sleeps for 6 ms.
                    int minThreadPeriod = 10;
                    TimeSpan duration = endThreadTime.Subtract(startThreadTime);
                    if (duration.TotalMilliseconds < minThreadPeriod)
                        Thread.Sleep(Convert.ToInt32(minThreadPeriod - duration.TotalMilliseconds));

                }
                catch (Exception ex)
                {
                    // Errors are logged and the loop carries on; only RWStopPlease ends it.
                    myLogs.addLogEntry("Unable to read to joysticks RS232 : " + PlatinumTools.getEntireExceptionMessage(ex), EventTypes.error);
                }
            }
        }

        /// <summary>
        /// triggered when joysticks rennoto board thread is closed/aborted
        /// </summary>
        private void readWriteOperationsEnded(RunWorkerCompletedEventArgs e)
        {
            RWRunning = false;
            if (e.Error != null)
                myLogs.addLogEntry("Joysticks thread ended - " + PlatinumTools.getEntireExceptionMessage(e.Error), EventTypes.error);
            CloseCOM();
        }

        /// <summary>
        /// writes to RS232 link
        /// </summary>
        /// <param name="toSend">data to send</param>
        private void sendRS232(Byte[] toSend)
        {
            try
            {
                // In simulation the condition stops before reading mySerialPort, which may be null
                // in that mode.
                if ((isSimulating || mySerialPort.IsOpen))
                {
                    lock (RS232Lock)
                    {
                        // verify if last packet is different from current
                        if ((toSend != null) && (!lastSentPacket.SequenceEqual(toSend)))
                        {
                            // writeTrace
                            myLogs.writeJoysticksTrace(System.DateTime.Now.ToString("HH:mm:ss.fff") + " | W : " + TableTools.toString(toSend, toSend.Count()));
                        }
                        // The array is remembered so consecutive identical writes appear only once
                        // in the trace.
                        lastSentPacket = toSend;

                        if (isSimulating)
                        {
                            mySimulator.Write(toSend, toSend.Length);
                        }
                        else
                        {
                            mySerialPort.Write(toSend, 0, toSend.Length);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                myLogs.addLogEntry("Unable to write to joysticks RS232 : " + PlatinumTools.getEntireExceptionMessage(e), EventTypes.error);
            }
        }

        /// <summary>
        /// indicates that communications have been closed
        /// </summary>
        public void CloseCOM()
        {
            // While the worker is running, closing only asks it to stop. Its completion handler
            // clears RWRunning and calls CloseCOM again, and that second call does the actual
            // reset and raises CommunicationClosed.
            if (!RWRunning)
            {
                // In simulation there is no real port to close, but the reset below still runs.
                if (mySerialPort != null && mySerialPort.IsOpen && (isSimulating != true))
                {
                    try
                    {
                        lock (RS232Lock)
                        {
                            mySerialPort.Close();
                        }
                    }
                    catch (Exception e)
                    {
                        myLogs.addLogEntry("Rennoto joysticks didn't succeed in closing serial port" + PlatinumTools.getEntireExceptionMessage(e), EventTypes.error);
                    }
                }

                // resetting everything
                messageToSend.Clear();
                // Returns to header search so the next connection starts framing from scratch.
                myReadStatus = 2;
                readBytes.Clear();

                isHardwareConnexionEstablished = false;
                if (CommunicationClosed != null)
                    CommunicationClosed(this, new EventArgs());
            }
            else
                RWStopPlease = true;
        }
        /// <summary>
        /// returns the ID of threads used by the class
        /// </summary>
        /// <returns>description of the joysticks thread ID</returns>
        public String getThreadsID()
        {
            return myThreadID;
        }
    }
}
