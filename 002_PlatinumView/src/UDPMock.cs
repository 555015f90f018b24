/*
 * Runs a UDP endpoint that sends queued datagrams to a fixed endpoint, passes received datagrams
 * to decrypt, and rebuilds itself after failures. connect runs WSConnect on a worker, which binds
 * the socket to belvevexIP and belvevexPort, arms an asynchronous receive, then starts the send
 * loop and waits until it is running. SendToPlatinumView queues under messageSentLock and signals
 * askedToSend, and the send loop drains the queue. While isConnecting is set, sends and receive
 * callbacks do nothing and restartSocket is ignored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Net;
using System.ComponentModel;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using System.Management;

namespace PlatinumView
{
    public class UDPMock
    {
        /// <summary>
        /// These are static, so every instance shares them. askedToSend wakes the send loop, and
        /// threadsStarted lets WSConnect wait until that loop has begun.
        /// </summary>
        private static readonly AutoResetEvent askedToSend = new AutoResetEvent(false);
        private static readonly AutoResetEvent threadsStarted = new AutoResetEvent(false);

        private App myApp = (App)App.Current;
        private Socket myStream;
        
        /// <summary>
        /// This worker runs socketReceive, which is the send loop; receiving is done through the
        /// BeginReceiveFrom callbacks.
        /// </summary>
        private BackgroundWorker mySocketReader = new BackgroundWorker();
        private bool RWStopPlease;
        private static readonly Object messageSentLock = new Object();
        private LinkedList<byte[]> messagesToSend = new LinkedList<byte[]>();

        private System.Net.EndPoint originalPlatinumViewEndpoint;
        /// <summary>
        /// This flag is true while the socket is being closed or rebuilt, and it stays true after a
        /// failed Bind until WSConnectEnded clears it.
        /// </summary>
        private bool isConnecting = false;
        private AsyncCallback myReceiveCallback;

        public byte[] myLastSentMessage = null;

        private delegate void Refresh();
        
        public UDPMock()
        {
            mySocketReader = new BackgroundWorker();
            mySocketReader.DoWork += new DoWorkEventHandler(socketReceive);
            mySocketReader.RunWorkerCompleted += new RunWorkerCompletedEventHandler(socketReceiveEnded);
            myReceiveCallback = new AsyncCallback(ReceiveCallback);
            // Every send goes to this endpoint, built once here from LocalWorkstationBindIP and
            // LocalBindPort; later changes to those settings are not read for sending.
            originalPlatinumViewEndpoint = TableTools.getEndPointFrom(myApp.settings.LocalWorkstationBindIP, myApp.settings.LocalBindPort);
        }

        public void connect()
        {
            using (var backgroundChecker = new BackgroundWorker())
            {
                var handler = new DoWorkEventHandler(WSConnect);
                backgroundChecker.DoWork += handler;
                backgroundChecker.RunWorkerCompleted += WSConnectEnded;
                backgroundChecker.RunWorkerAsync();
            }
        }

        public void closeSocket()
        {
            askedToSend.Reset(); //On clear toutes les requetes
            bool lockTaken = false;
            try
            {
                Monitor.Enter(messageSentLock, ref lockTaken);
                messagesToSend.Clear();
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(messageSentLock);
            }

            if (myStream != null)
            {
                // isConnecting is set before Close, so the receive callback fired by the close and
                // any queued send skip their work. It stays true until WSConnect runs again.
                isConnecting = true;
                myStream.Close();
                TableTools.waitForSocketReleased(myApp.settings.belvevexIP, myApp.settings.belvevexPort);
            }
        }

        public void SendToPlatinumView(byte[] msg)
        {
            bool lockTaken = false;
            try
            {
                Monitor.Enter(messageSentLock, ref lockTaken);
                messagesToSend.AddLast(msg);
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(messageSentLock);
            }
            // The event is signalled after the lock is released. If the send loop is between its
            // snapshot and its wait, WaitOne returns at once, so the message is not left waiting.
            askedToSend.Set();
        }

        private void WSConnect(object sender, DoWorkEventArgs e)
        {
            isConnecting = true;
            myStream = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            // These timeouts are in milliseconds and apply to synchronous calls such as SendTo,
            // not to BeginReceiveFrom.
            myStream.ReceiveTimeout = 3000;
            myStream.SendTimeout = 3000;
            // If Bind throws, isConnecting stays true, and the exception reaches WSConnectEnded
            // through e.Error, which schedules a retry.
            myStream.Bind(new IPEndPoint(IPAddress.Parse(myApp.settings.belvevexIP), Convert.ToUInt16(myApp.settings.belvevexPort)));
            isConnecting = false;
            try
            {
                listenTheSocket();
            }
            catch (Exception)
            {
            }
            
            // The send loop survives reconnects, so it is started only once. WaitOne blocks this
            // worker until socketReceive has signalled threadsStarted.
            if (!mySocketReader.IsBusy) //Si le thread ne tourne pas
            {
                mySocketReader.RunWorkerAsync(); //On démarre le thread d'envoi    
                threadsStarted.WaitOne(); // On attend que les threads aient démarré
                
            }
        }

        void WSConnectEnded(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                Console.WriteLine("WS mock exception : unable to connect - " + PlatinumTools.getEntireExceptionMessage(e.Error));
                PlatinumTimer timerRestart = new PlatinumTimer();
                timerRestart.Interval = 1000;
                timerRestart.AutoReset = false;
                timerRestart.Elapsed += (s, z) =>
                {
                    // A failed WSConnect left isConnecting true, and restartSocket does nothing
                    // while it is set, so the flag is cleared first.
                    isConnecting = false;
                    restartSocket();
                };
                timerRestart.Start();
            }
        }
        
        private void listenTheSocket()
        {
            StateObject myState = new StateObject();
            System.Net.EndPoint myEndpoint = TableTools.getEndPointFrom(myApp.settings.LocalWorkstationBindIP, myApp.settings.LocalBindPort);
            // The endpoint is only the starting value of a ref parameter that the socket fills
            // with the sender. The new StateObject gives each receive its own buffer.
            myStream.BeginReceiveFrom(myState.buffer, 0, 257, SocketFlags.None, ref myEndpoint, myReceiveCallback, myState);
        }

        private void ReceiveCallback(IAsyncResult ar)
        {
            StateObject myState = (StateObject)ar.AsyncState;
            // While the socket is closing, the callback neither ends the receive nor re-arms it,
            // so the receive chain stops until WSConnect calls listenTheSocket again.
            if (!isConnecting)
            {
                try
                {
                    // The next receive is armed before this one is ended; it uses a new
                    // StateObject, so myState.buffer stays intact for decrypt.
                    listenTheSocket();
                    try
                    {
                        System.Net.EndPoint myEndpoint = TableTools.getEndPointFrom(myApp.settings.LocalWorkstationBindIP, myApp.settings.LocalBindPort);                        
                        int size = myStream.EndReceiveFrom(ar, ref myEndpoint);
                        // A zero-length datagram is treated as a failure and rebuilds the socket.
                        if (size > 0)
                        {
                            decrypt(myState.buffer, size);
                        }
                        else
                        {
                            restartSocket();
                        }
                    }
                    catch (Exception error)
                    {
                        Console.WriteLine("WS mock exception : unable to end receive - " + PlatinumTools.getEntireExceptionMessage(error));
                        restartSocket();
                    }
                }
                catch (Exception errorStart)
                {
                    Console.WriteLine("WS mock exception : unable to listen! - " + PlatinumTools.getEntireExceptionMessage(errorStart));
                    restartSocket();
                }
            }
        }
        
        private void socketReceive(object sender, DoWorkEventArgs e)
        {
           // threadsStarted is set before the loop so that WSConnect, which waits on it, can
           // return.
           threadsStarted.Set();
            RWStopPlease = false;

            while (!RWStopPlease)
            {
                try
                {
                    LinkedList<byte[]> currentLocalLinkedList;
                    bool lockTaken = false;
                    try
                    {
                        Monitor.Enter(messageSentLock, ref lockTaken);
                        // The queue is copied and cleared under the lock and sent outside it, so
                        // SendToPlatinumView never waits on network sends.
                        currentLocalLinkedList = new LinkedList<byte[]>(messagesToSend);
                        messagesToSend.Clear();
                    }
                    finally
                    {
                        if (lockTaken)
                            Monitor.Exit(messageSentLock);
                    }

                    foreach (byte[] currentByteArray in currentLocalLinkedList)
                    {
                        if (currentByteArray.Length > 0)
                            sendToPlatinumView(currentByteArray);
                    }

                    // Messages queued during the sends above have already set the event, so the
                    // wait returns straight away and the loop runs again.
                    askedToSend.WaitOne();
                    askedToSend.Reset();
                }
                catch (Exception)
                {                    
                    // The loop keeps running after a failure, and restartSocket clears the queue
                    // and reconnects.
                    restartSocket();
                }
            }
        }

        public void restartSocket()
        {
            // This guard makes a failure seen by both the receive callback and the send loop cause
            // only one reconnect.
            if (!isConnecting)
            {
                isConnecting = true;
                askedToSend.Reset(); //On clear toutes les requetes
                bool lockTaken = false;
                try
                {
                    Monitor.Enter(messageSentLock, ref lockTaken);
                    messagesToSend.Clear();
                }
                finally
                {
                    if (lockTaken)
                        Monitor.Exit(messageSentLock);
                }

                if (myStream != null)
                {
                    myStream.Close();
                    TableTools.waitForSocketReleased(myApp.settings.belvevexIP, myApp.settings.belvevexPort);
                }

                if (myApp.WSSocketVerboseMessages)
                    Console.WriteLine("Mock WS server socket closed.");
                connect();
            }
        }

        void socketReceiveEnded(object sender, RunWorkerCompletedEventArgs e)
        {
            Console.WriteLine("UDP socket receive ended : " + PlatinumTools.getEntireExceptionMessage(e.Error));            
        }

        private void sendToPlatinumView(byte[] msg)
        {
            // While isConnecting is set, the message is dropped, because the send loop has already
            // removed it from the queue.
            if (!isConnecting)
            {
                try
                {
                    int sendSize = myStream.SendTo(msg, 0, msg.Length, SocketFlags.None, originalPlatinumViewEndpoint);
                    if (myApp.BELVEVEXSocketVerboseMessages || myApp.WSSocketVerboseMessages)
                        Console.WriteLine("Sent : " + TableTools.toString(msg.ToArray(), sendSize));
                    // The field is set only after SendTo returns, so it holds the most recent
                    // datagram that was sent.
                    myLastSentMessage = msg;
                }
                catch (Exception)
                {
                    restartSocket();
                }
            }
        }

        /// <summary>
        /// Subclasses override this to handle each received datagram; only the first totalSize
        /// bytes of original are valid. The base version throws, and ReceiveCallback catches that
        /// and calls restartSocket.
        /// </summary>
        protected virtual void decrypt(byte[] original, int totalSize)
        {
            throw new NotImplementedException();
        }
    }
}
