/*
 * Keeps one serial conversation with a joystick board: a background loop polls it for status,
 * outgoing commands are framed with a header, size, query text and CRC, and only one packet is in
 * flight at a time while the rest wait in a de-duplicated queue. Each received frame is checked
 * against its CRC and decoded according to the query type of the last packet sent, so that packet
 * ties requests to replies. Status replies become a CommandsPosition handed to the
 * JoysticksProcessor installed by setLUT, which raises FireCommandsPosition. The queue moves on
 * when any frame arrives or when the 100 ms ack timer lapses, and set commands are retried up to
 * six times. After the third valid reply CommunicationEstablished is raised and a one-second
 * watchdog starts, and it closes the port if valid replies stop.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;

namespace PlatinumView
{
    //################################################################################################################
    public class RennotoJoysticksProtocol : IDisposable
    {
        /// <summary>
        /// Signatures of the public events below; CommunicationClosed always carries false, and
        /// JoysticksAckReceived carries the query type of the acknowledged command.
        /// </summary>
        public delegate void CommunicationClosedHandler(object sender, BoolEventArgs e);
        public delegate void CommunicationEstablishedHandler(object sender, System.EventArgs e);
        public delegate void FireCommandsPositionHandler(object sender, ObjectEventArgs<CommandsPosition> e);
        public delegate void JoysticksAckReceivedHandler(object sender, StringEventArgs e);
        public delegate void RevisionReceivedHandler(object sender, ObjectEventArgs<string> e);

        public event CommunicationClosedHandler CommunicationClosed;
        public event CommunicationEstablishedHandler CommunicationEstablished;
        public event FireCommandsPositionHandler FireCommandsPosition;
        public event RevisionReceivedHandler RevisionReceived;
        public event JoysticksAckReceivedHandler JoysticksAckReceived;

        /// <summary>
        /// Read only for settings.freq, the polling period in milliseconds.
        /// </summary>
        private App myApp = (App)System.Windows.Application.Current;

        private Logs myLogs = Logs.Instance;
        /// <summary>
        /// The same CRC instance both signs outgoing frames in addCRC and checks incoming ones in
        /// newPacketReceived, so both directions use one checksum setup.
        /// </summary>
        private CRC crc = new CRC(InitialCrcValue.NonZero2);

        private static object locker = new object();
        private static RennotoJoysticksProtocol instance;
        /// <summary>
        /// Lazily created singleton with a double-checked lock; the first access runs the private
        /// constructor, which subscribes to the serial layer and starts polling at once.
        /// </summary>
        public static RennotoJoysticksProtocol Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (locker)
                    {
                        if (instance == null)
                        {
                            instance = new RennotoJoysticksProtocol();
                        }
                    }
                }
                return instance;
            }
        }

        //************************************************************************************************************
        private RennotoSerialCommunication myRennotoJoysticksComm = RennotoSerialCommunication.Instance;

        /// <summary>
        /// One-shot 100 ms timer that bounds how long the in-flight packet may wait for a reply
        /// before the queue moves on or a set command is resent.
        /// </summary>
        PlatinumTimer myAckTimer;
        /// <summary>
        /// Packet currently awaiting a reply; every received frame is interpreted according to its
        /// query type, so it must be assigned before the bytes go out.
        /// </summary>
        RennotoJoysticksPacket lastSentPacket;
        private const int maxNbRetries = 6;
        /// <summary>
        /// Incremented on each bad checksum and zeroed on a valid frame or on close.
        /// </summary>
        int nbComErrors;
        /// <summary>
        /// Counts valid replies up to 3 and then stays there; reaching 3 marks the link as
        /// established, and only communicationsClosed brings it back to 0.
        /// </summary>
        int nbSuccess;

        JoysticksProcessor myProcessor;

        private Queue<RennotoJoysticksPacket> sendQueue = new Queue<RennotoJoysticksPacket>();
        private static object sendQueueLocker = new object();
        /// <summary>
        /// True when no packet is in flight; enqueueCommand clears it to send directly, and
        /// processNextMessages sets it again once the queue is empty.
        /// </summary>
        bool canSend = true;

        /// <summary>
        /// Watchdog for the established link: restarted by every valid reply once nbSuccess is 3,
        /// it closes the port if one second passes without one.
        /// </summary>
        private PlatinumTimer myWatchdog = new PlatinumTimer();
        private static object watchdogLocker = new object();
        
        private BackgroundWorkerTimerChecked myPollingWorker;

        //************************************************************************************************************
        private RennotoJoysticksProtocol()
        {
            // One-shot, so a single lapse of one second without a valid reply triggers
            // watchdogEnded.
            myWatchdog.Interval = 1000d;
            myWatchdog.AutoReset = false;
            myWatchdog.Elapsed += new ElapsedEventHandler(watchdogEnded);

            myAckTimer = new PlatinumTimer();
            // One-shot as well; sendToHardware decides when it is restarted.
            myAckTimer.Interval = 100;
            myAckTimer.AutoReset = false;
            myAckTimer.Elapsed += new ElapsedEventHandler(ackTimerEnded);

            // Closing and incoming frames from the serial singleton drive most of the state
            // changes here.
            myRennotoJoysticksComm.CommunicationClosed += new RennotoSerialCommunication.CommunicationClosedHandler(communicationsClosed);
            myRennotoJoysticksComm.NewPacketReceived += new RennotoSerialCommunication.NewPacketReceivedHandler(newPacketReceived);

            // The worker runs poll, pollEnded and pollCancelled as its three callbacks.
            myPollingWorker = new BackgroundWorkerTimerChecked(5000, poll, pollEnded, pollCancelled);
            myPollingWorker.start();
        }

        //************************************************************************************************************
        private void pollCancelled(object o)
        {
            // Only logs; nothing retries starting the poll loop.
            myLogs.addLogEntry("Unable to start joysticks polling tread", 1);
        }

        //************************************************************************************************************
        private void poll(DoWorkEventArgs e)
        {
            // Runs for the object's whole life: each pass queues one status query and sleeps for
            // the rest of the period, so with freq 50 and a send taking 5 ms it sleeps 45 ms. When
            // freq has no value the comparison is false and the loop does not sleep.
            while (true)
            {
                try
                {
                    DateTime start = DateTime.Now;
                    // Goes through enqueueCommand, so the query is dropped while the hardware
                    // connection is not established, and it is not queued again while an identical
                    // status frame is already waiting.
                    send(JoysticksProtocol.getStatus);
                    DateTime end = DateTime.Now;
                    TimeSpan diff = end.Subtract(start);
                    if (diff.TotalMilliseconds < myApp.settings.freq && myApp.settings.freq.HasValue)
                    {
                        Thread.Sleep(Convert.ToInt32(myApp.settings.freq - diff.TotalMilliseconds));
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions are logged and the loop carries on, so one failed pass does not
                    // end polling.
                    myLogs.addLogEntry("Polling exception : " + PlatinumTools.getEntireExceptionMessage(ex), 1);
                }
            }
        }

        //************************************************************************************************************
        private void pollEnded(RunWorkerCompletedEventArgs e)
        {
            // Only a worker that ended with an error is logged; a normal completion passes
            // silently.
            if (e.Error != null)
            {
                myLogs.addLogEntry("Joysticks thread ended - " + PlatinumTools.getEntireExceptionMessage(e.Error), 1);
            }
        }

        //************************************************************************************************************
        public void setLUT(LUT lookuptable)
        {
            // Status frames are decoded but not forwarded until this has been called; each call
            // builds a new processor around the given lookup table.
            myProcessor = new JoysticksProcessor(lookuptable);
            myProcessor.FireCommandsPosition += new JoysticksProcessor.FireCommandsPositionHandler(positionsFired);
        }

        //************************************************************************************************************
        private void positionsFired(object sender, ObjectEventArgs<CommandsPosition> e)
        {
            if (FireCommandsPosition != null)
            {
                // Passes on the processor's own sender, not this object.
                FireCommandsPosition(sender, e);
            }
        }

        //************************************************************************************************************
        private void communicationsClosed(object sender, System.EventArgs e)
        {
            // Clearing the counters means the next three valid replies raise
            // CommunicationEstablished again and resend the buzzer and micro commands.
            nbComErrors = 0;
            nbSuccess = 0;
            canSend = true;
            lastSentPacket = null;
            // Pending commands are discarded rather than sent on the next connection.
            sendQueue.Clear();

            //***
            if (CommunicationClosed != null)
            {
                CommunicationClosed(this, new BoolEventArgs(false));
            }
        }

        //************************************************************************************************************
        private void readSuccessful()
        {
            nbComErrors = 0;
            // Counts up to 3 only; the block below runs exactly once per connection, on the third
            // valid reply.
            if (nbSuccess < 3)
            {
                nbSuccess++;
                if (nbSuccess == 3)
                {
                    myLogs.writeJoysticksTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Communication established.");
                    if (CommunicationEstablished != null)
                    {
                        CommunicationEstablished(this, new System.EventArgs());
                    }

                    // Both commands are queued behind the current packet, so they go out once the
                    // current exchange ends.
                    setBuzzer(false, 1000);

                    // Makes the board's LED follow the current microphone mute state.
                    setMicroEnabled(!PlatinumVolumeMixer.Instance.isMicroMuted());
                }
            }

            //***
            if (nbSuccess == 3)
            {
                //***
                lock (watchdogLocker)
                {
                    // Stop then Start restarts the full one-second interval, so the watchdog
                    // measures time since the latest valid reply.
                    if (myWatchdog.Enabled)
                    {
                        myWatchdog.Stop();
                    }

                    myWatchdog.Start();
                }
            }

        }

        //************************************************************************************************************
        private void watchdogEnded(object sender, System.Timers.ElapsedEventArgs e)
        {
            Console.WriteLine("Watchdog ended");
            myLogs.addLogEntry("Joysticks watchdog ended - closing communications", 1);
            // Closes the port; if the serial layer then raises CommunicationClosed,
            // communicationsClosed resets the counters and the queue.
            askClose();
        }

        //************************************************************************************************************
        private void ackTimerEnded(object sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                // Only set commands are resent on a timeout; a lost status or revision reply is
                // simply abandoned.
                if (lastSentPacket != null && (lastSentPacket.myQueryType == JoysticksProtocol.setLED || lastSentPacket.myQueryType == JoysticksProtocol.setBeep))
                {
                    // The same packet is resent up to maxNbRetries times, for example six timeouts
                    // of 100 ms each, before the command is given up.
                    if (nbRetries < maxNbRetries)
                    {
                        nbRetries++;
                        // The timer is one-shot and has already stopped, so sendToHardware starts
                        // it again for this retry.
                        sendToHardware(lastSentPacket);
                    }
                    else
                    {
                        nbRetries = 0;
                        myLogs.addLogEntry("Joysticks board failed to set status after " + maxNbRetries + " retries!", 1);
                        // After giving up, the next queued packet is sent, or canSend is set again
                        // if the queue is empty.
                        processNextMessages();
                    }
                }
                else
                {
                    myLogs.addLogEntry("Ack timer ended, but cannot retry to send the last packet (null or not SET)", 1);
                    nbRetries = 0;
                    // This is the path that releases the queue after a lost status or revision
                    // reply.
                    processNextMessages();
                }
            }
            catch (Exception ex)
            {
                myLogs.addLogEntry("Ack timer ended, and encountered a problem - " + PlatinumTools.getEntireExceptionMessage(ex), 1);
            }
        }

        /// <summary>
        /// Retry count shared by ack timeouts and non-OK replies; it is reset on OK, when retries
        /// run out, or when a non-set packet times out.
        /// </summary>
        ushort nbRetries = 0;

        //************************************************************************************************************
        private void newPacketReceived(object sender, ObjectEventArgs<LinkedList<byte>> e)
        {
            //***
            byte[] checkSumBytes = new byte[2];
            // The frame must hold at least two bytes. The last byte goes to index 0 and the one
            // before it to index 1, which undoes the order addCRC writes them in. Removing them
            // changes e.myParam itself, so every later index refers to the frame without its CRC.
            checkSumBytes[0] = e.myParam.Last();
            e.myParam.RemoveLast();
            checkSumBytes[1] = e.myParam.Last();
            e.myParam.RemoveLast();

            //***
            int checkSumReceived = TableTools.toInt32(checkSumBytes);
            // The CRC is computed over everything before the two checksum bytes, just as addCRC
            // signs a frame.
            byte[] checkSumComputedBytes = crc.ComputeChecksumBytes(e.myParam.ToArray());
            int checkSumComputed = TableTools.toInt32(checkSumComputedBytes);

            //***
            if (checkSumComputed == checkSumReceived)
            {
                // Only replies to queries stop the timer here; set commands stop it in their own
                // branch below, after the acknowledgement is read.
                if (myAckTimer.Enabled && lastSentPacket != null
                 && (lastSentPacket.myQueryType.Equals(JoysticksProtocol.getStatus)
                  || lastSentPacket.myQueryType.Equals(JoysticksProtocol.getRevision)))
                {
                    myAckTimer.Stop();
                }

                // Any frame with a valid checksum counts as a success, whatever it answers.
                readSuccessful();

                if (lastSentPacket != null)
                {
                    try
                    {
                        // The reply is assumed to answer lastSentPacket; no field of the frame is
                        // matched against the query.
                        if (lastSentPacket.myQueryType.Equals(JoysticksProtocol.getRevision))
                        {
                            // Both bytes are added as numbers, so bytes 2 and 5 give "V2R5".
                            string rev = "V" + e.myParam.ElementAt(6) + "R" + e.myParam.ElementAt(7);
                            if (RevisionReceived != null)
                            {
                                RevisionReceived(this, new ObjectEventArgs<string>(rev));
                            }
                        }
                        else if (lastSentPacket.myQueryType.Equals(JoysticksProtocol.getStatus))
                        {
                            // Each status byte becomes a string of bits that is then read by
                            // character index; byte 11 is not read.
                            string DM = TableTools.ToBinaryString(e.myParam.ElementAt(8));
                            string buttons1 = TableTools.ToBinaryString(e.myParam.ElementAt(9));
                            string buttons2 = TableTools.ToBinaryString(e.myParam.ElementAt(10));
                            string buttons3 = TableTools.ToBinaryString(e.myParam.ElementAt(12));

                            // Axis values are raw bytes from 0 to 255 and are passed to the
                            // processor without scaling.
                            byte J1x = e.myParam.ElementAt(13);
                            byte J1y = e.myParam.ElementAt(14);
                            byte J2x = e.myParam.ElementAt(15);
                            byte J2y = e.myParam.ElementAt(16);
                            byte J3x = e.myParam.ElementAt(17);
                            byte J3y = e.myParam.ElementAt(18);
                            byte J4x = e.myParam.ElementAt(19);
                            byte J4y = e.myParam.ElementAt(20);

                            //##################################################################################################
                            CommandsPosition positions = new CommandsPosition();

                            //Push button in the center of thread tube
                            positions.centerTubePressed = buttons1[0] == '1';
                            positions.LIHPressed        = buttons1[3] == '1';
                            positions.microPressed      = buttons1[4] == '1';
                            positions.colMaxPressed     = buttons1[5] == '1';
                            positions.colMedPressed     = buttons1[6] == '1'; //middle summing sliding
                            positions.colMinPressed     = buttons1[7] == '1';
                            //Push button in header panel 
                            positions.centerPanelPressed= buttons2[2] == '1';
                            positions.centerTiltingPressed=buttons2[3] == '1';
                            positions.movePressed       = buttons2[4] == '1';
                            // Three of the header actions are pressed when either of two bits, one
                            // in each button byte, is set.
                            positions.scopyPressed      = buttons2[5] == '1' || buttons3[7] == '1'; //s-copy demag
                            positions.prepPressed       = buttons2[6] == '1' || buttons3[6] == '1'; //catheter
                            positions.radPressed        = buttons2[7] == '1' || buttons3[5] == '1'; //min dose
                            //Deadmen on primary handles
                            positions.J1_DM = DM[3] == '1';
                            positions.J2_DM = DM[2] == '1';
                            positions.J3_DM = DM[1] == '1';
                            positions.J4_DM = DM[0] == '1';

                            //Position X and Y
                            positions.J1x = J1x;
                            positions.J1y = J1y;
                            positions.J2x = J2x;
                            positions.J2y = J2y;
                            positions.J3x = J3x;
                            positions.J3y = J3y;
                            positions.J4x = J4x;
                            positions.J4y = J4y;

                            //***
                            if (myProcessor != null)
                            {
                                // Skipped until setLUT has installed a processor, so the positions
                                // are then lost.
                                myProcessor.processRennoto(positions);
                            }
                            //##################################################################################################
                            
                        }
                        else if (lastSentPacket.myQueryType.Equals(JoysticksProtocol.setBeep) 
                              || lastSentPacket.myQueryType.Equals(JoysticksProtocol.setLED))
                        {
                            // Stopping here keeps the timeout from resending a command that has
                            // already been answered.
                            if (myAckTimer.Enabled)
                            {
                                myAckTimer.Stop();
                            }

                            //***
                            int sizeOfAckStatus = TableTools.toInt32(e.myParam, 4, 2, true) - 8; //Only status, without header, size & query

                            //***
                            string val = "";
                            // Each status byte is taken as one character; an acknowledgement of
                            // "OK" is two bytes.
                            for (int i = 6; i < 6 + sizeOfAckStatus; i++)
                            {
                                val += Convert.ToChar(e.myParam.ElementAt(i));
                            }
                            
                            //***
                            if (!val.Equals("OK"))
                            {
                                if (nbRetries < maxNbRetries)
                                {
                                    nbRetries++;
                                    lock (sendQueueLocker)
                                    {
                                        // Requeued directly, skipping the duplicate check in
                                        // enqueueCommand; it goes behind whatever is already
                                        // waiting.
                                        sendQueue.Enqueue(lastSentPacket);
                                    }
                                }
                                else
                                {
                                    nbRetries = 0;
                                    myLogs.addLogEntry("Joysticks board failed to set status after " + maxNbRetries + " retries!", 1);
                                }
                            }
                            else
                            {
                                nbRetries = 0;
                                if (JoysticksAckReceived != null)
                                {
                                    // Listeners learn which query type was confirmed, either
                                    // setBeep or setLED.
                                    JoysticksAckReceived(this, new StringEventArgs(lastSentPacket.myQueryType));
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Catches parsing failures such as a frame too short for the indexes
                        // above; the dump no longer holds the two CRC bytes.
                        string val = TableTools.toString(e.myParam.ToArray(), e.myParam.Count());

                        myLogs.writeJoysticksTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Unable to process joysticks packet : " + val);

                        myLogs.addLogEntry("Unable to process joysticks packet : " + val + " - " + PlatinumTools.getEntireExceptionMessage(ex), 1);
                    }
                }
            }
            else
            {
                // A frame with a bad checksum does not restart the watchdog or stop the ack timer.
                nbComErrors++;

                byte[] buf = e.myParam.ToArray();
                string val = TableTools.toString(buf, buf.Count());

                //***
                myLogs.writeJoysticksTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | IGNORE : " + val);
                // Logged at level 6, unlike the level 1 used elsewhere in this class.
                myLogs.addLogEntry("Wrong joysticks packet received - Bad checksum - Ignoring packet : " + val, 6);
            }

            // Runs for every received frame, valid or not, so any incoming frame releases the next
            // queued packet.
            processNextMessages();
        }

        //************************************************************************************************************
        private void processNextMessages()
        {
            RennotoJoysticksPacket p = null;

            // Only the dequeue and the flag change are under the lock; the send itself happens
            // outside it.
            lock (sendQueueLocker)
            {
                canSend = true;

                if (sendQueue.Count() > 0)
                {
                    // canSend stays false while the dequeued packet is in flight.
                    canSend = false;
                    p = sendQueue.Dequeue();
                }
                else
                {
                    canSend = true;
                }
            }

            if (p != null)
            {
                sendToHardware(p);
            }
        }

        //************************************************************************************************************
        private void sendToHardware(RennotoJoysticksPacket p)
        {
            // A packet without content or query type is logged and not sent, and canSend is not
            // set again here.
            if (p != null && p.myContent != null && !string.IsNullOrEmpty(p.myQueryType))
            {
                if (p.myQueryType == JoysticksProtocol.setBeep
                 || p.myQueryType == JoysticksProtocol.setLED)
                {
                    // A set command keeps a timer that is already running, so its deadline is not
                    // pushed back.
                    if (!myAckTimer.Enabled)
                    {
                        myAckTimer.Start();
                    }
                }
                else
                {
                    // A lost status or revision reply must not block the queue; the timer
                    // releases it through processNextMessages.
                    myAckTimer.Stop();
                    // Restarted even if it was running, so a query always gets the full 100 ms.
                    myAckTimer.Start();
                }

                lastSentPacket = p;
                // lastSentPacket is set before the bytes go out, so a fast reply is matched to
                // this packet.
                myRennotoJoysticksComm.send(p.myContent);
            }
            else
            {
                myLogs.addLogEntry("Malformed joysticks packet send query?!", 1);
            }
        }

        //************************************************************************************************************
        public void setBuzzer(bool buzz, uint frequency)
        {
            LinkedList<byte> cmdToSend = new LinkedList<byte>();

            addHeader(ref cmdToSend);
            // The size counts the query plus the two payload bytes, and it is written as two bytes
            // with the low byte first.
            concatene(JoysticksProtocol.getSize(JoysticksProtocol.setBeep) + 2, 2, ref cmdToSend, false);
            concatene(JoysticksProtocol.setBeep, ref cmdToSend);
            
            // Convert.ToByte on a bool gives 1 for true and 0 for false.
            cmdToSend.AddLast(Convert.ToByte(buzz));

            // Clamped to 200–2500 so that a tenth of it, between 20 and 250, fits in one byte.
            if (frequency < 200)
            {
                frequency = 200;
            }
            else if (frequency > 2500)
            {
                frequency = 2500;
            }

            // Sent in units of 10; 1000 gives 100, and because Math.Round rounds halves to even,
            // 1005 gives 100 while 1015 gives 102.
            byte freqByte = Convert.ToByte(Math.Round(frequency / 10d));
            cmdToSend.AddLast(freqByte);

            addCRC(ref cmdToSend);

            // Queued like any other command; its acknowledgement raises JoysticksAckReceived, and
            // a non-OK reply or a timeout makes it retry.
            enqueueCommand(cmdToSend, JoysticksProtocol.setBeep);
        }

        //************************************************************************************************************
        public void setMicroEnabled(bool enabled)
        {
            LinkedList<byte> cmdToSend = new LinkedList<byte>();

            addHeader(ref cmdToSend);
            // Same frame layout as setBuzzer: the query plus two payload bytes.
            concatene(JoysticksProtocol.getSize(JoysticksProtocol.setLED) + 2, 2, ref cmdToSend, false);
            concatene(JoysticksProtocol.setLED, ref cmdToSend);

            //Value
            cmdToSend.AddLast(Convert.ToByte(enabled));
            //Second byte (not used)
            cmdToSend.AddLast((byte)0);

            addCRC(ref cmdToSend);

            enqueueCommand(cmdToSend, JoysticksProtocol.setLED);
        }

        //************************************************************************************************************
        public void open(bool simulate)
        {
            // The simulate flag is passed to the serial layer unchanged.
            myRennotoJoysticksComm.openPort(simulate);
        }

        //************************************************************************************************************
        public void askClose()
        {
            // Stopping the watchdog first keeps it from firing again while the port is closing.
            lock (watchdogLocker)
            {
                if (myWatchdog.Enabled)
                {
                    myWatchdog.Stop();
                }
            }

            if (myAckTimer.Enabled)
            {
                myAckTimer.Stop();
            }

            // Nothing is reset here; that is left to communicationsClosed if the serial layer
            // reports the close.
            myRennotoJoysticksComm.CloseCOM();
        }

        //************************************************************************************************************
        public void askForFirmwareInformation()
        {
            // The reply is decoded in newPacketReceived and raises RevisionReceived.
            send(JoysticksProtocol.getRevision);
        }

        //************************************************************************************************************
        private void send(string query)
        {
            // Builds a query frame with no payload: header, size, query text and CRC.
            LinkedList<byte> cmdToSend = new LinkedList<byte>();

            addHeader(ref cmdToSend);
            // Unlike the set commands, the size here has no +2 because there are no payload bytes.
            concatene(JoysticksProtocol.getSize(query), 2, ref cmdToSend, false);
            concatene(query, ref cmdToSend);

            addCRC(ref cmdToSend);

            enqueueCommand(cmdToSend, query);
        }

        //************************************************************************************************************
        private void enqueueCommand(LinkedList<byte> content, string queryType)
        {
            // Commands are silently dropped while the hardware connection is not established.
            if (myRennotoJoysticksComm != null && myRennotoJoysticksComm.isHardwareConnexionEstablished)
            {
                // With nothing in flight the packet goes straight out; otherwise it waits in the
                // queue.
                if (canSend)
                {
                    canSend = false;
                    sendToHardware(new RennotoJoysticksPacket(content, queryType));
                }
                else
                {
                    lock (sendQueueLocker)
                    {
                        //****
                        RennotoJoysticksPacket rennotoPacket = new RennotoJoysticksPacket(content, queryType);

                        //****
                        bool alreadyInside = false;

                        // The check compares whole frames, so identical status polls do not pile
                        // up while one packet is in flight.
                        foreach (RennotoJoysticksPacket inside in sendQueue)
                        {
                            if (inside.myContent.SequenceEqual(rennotoPacket.myContent))
                            {
                                alreadyInside = true;
                            }
                        }

                        if (!alreadyInside)
                        {
                            sendQueue.Enqueue(rennotoPacket);
                        }
                    }
                }
            }
        }

        //************************************************************************************************************
        private void addCRC(ref LinkedList<byte> packet)
        {
            // The CRC covers the header, size, query and payload built so far.
            byte[] checksumBytes = crc.ComputeChecksumBytes(packet.ToArray());
            // Index 1 is written before index 0; newPacketReceived reads the pair back in this
            // order.
            packet.AddLast(checksumBytes[1]);
            packet.AddLast(checksumBytes[0]);
        }

        public static void addHeader(ref LinkedList<byte> packet)
        {
            // The header is two ASCII characters followed by the value 3 in two bytes with the
            // high byte first (0x00, 0x03), four bytes in all.
            concatene("}Q", ref packet);
            concatene(3, 2, ref packet, true);
        }

        //************************************************************************************************************
        public static void concatene(string cmd, ref LinkedList<byte> packet)
        {
            // A null list is left alone without error; each character becomes one byte, and
            // Convert.ToByte throws on characters above 255.
            if (packet != null)
            {
                foreach (char c in cmd)
                {
                    packet.AddLast(Convert.ToByte(c));
                }
            }
        }

        //************************************************************************************************************
        public static void concatene(uint val, ushort nbBytes, ref LinkedList<byte> packet, bool MSBSentFirst)
        {
            // The binary text is padded with zeros to nbBytes*8 digits but never shortened.
            string bin = Convert.ToString(val, 2);
            while (bin.Length < nbBytes * 8)
            {
                bin = "0" + bin;
            }

            // MSB first, 3 in two bytes gives 0x00 then 0x03; otherwise the bytes are read from
            // the right, giving 0x03 then 0x00. A value wider than nbBytes*8 bits keeps its
            // leading bytes on the first path and its trailing bytes on the second.
            if (MSBSentFirst)
            {
                for (int i = 0; i < nbBytes; i++)
                {
                    packet.AddLast(Convert.ToByte(bin.Substring(i * 8, 8), 2));
                }
            }
            else
            {
                for (int j = 1; j <= nbBytes; j++)
                {
                    string bin8 = bin.Substring(bin.Count() - (j * 8), 8);
                    packet.AddLast(Convert.ToByte(bin8, 2));
                }
            }
        }

        //************************************************************************************************************
        public string getThreadsID()
        {
            // Passed straight through to the serial layer.
            return myRennotoJoysticksComm.getThreadsID();
        }

        //************************************************************************************************************
        protected virtual void Dispose(bool disposing)
        {
            try
            {
                // Only the timers and the polling worker are released, and only on an explicit
                // Dispose.
                if (disposing)
                {
                    // Dispose managed resources.
                    if (myWatchdog != null)
                    {
                        myWatchdog.Dispose();
                    }

                    if (myAckTimer != null)
                    {
                        myAckTimer.Dispose();
                    }

                    if (myPollingWorker != null)
                    {
                        myPollingWorker.Dispose();
                    }
                }
            }
            catch (Exception e)
            {
                // Failures are logged instead of being thrown to the caller.
                Logs.Instance.addLogEntry("Unable to dispose (RennotoJoysticksProtocol) - " + PlatinumTools.getEntireExceptionMessage(e), 1);
            }
        }

        //************************************************************************************************************
        public void Dispose()
        {
            // Call the Dispose(bool) method and suppress finalization.
            Dispose(true);
            // The finalizer is not needed once the managed resources are released.
            GC.SuppressFinalize(this);
        }

        // The C# destructor syntax (with the familiar tilde character)
        // indicates a Destructor or Finalizer method.
        //---
        ~RennotoJoysticksProtocol()
        {
            // With disposing false nothing is released, so the finalizer does no work of its own.
            Dispose(false);
        }
    }

    //################################################################################################################
    public class RennotoJoysticksPacket
    {
        /// <summary>
        /// Kept by reference: the same list is sent, compared for duplicates and resent on retries.
        /// </summary>
        public LinkedList<byte> myContent;
        /// <summary>
        /// Chooses how the reply is decoded and whether the ack timer leads to a retry.
        /// </summary>
        public String myQueryType;

        //*************************************************************/
        public RennotoJoysticksPacket(LinkedList<byte> content, String queryType)
        {
            // Neither argument is checked here; sendToHardware rejects a packet with null content
            // or an empty query type.
            myContent = content;
            myQueryType = queryType;
        }
    }
}
