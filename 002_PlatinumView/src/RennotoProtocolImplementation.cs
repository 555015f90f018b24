/*
 * Exchanges framed byte packets with an image processing workstation through the WSSocket
 * singleton. Incoming packets arrive in newPacketReceived and are dispatched on their first byte
 * (packet ID) and second byte (sub-type). Each is then answered with an ID 100 acknowledgement or
 * turned into an event for the rest of the application. Outgoing messages are built with
 * SetWSPacket and mostly go through sendSETPacket: a packet that expects answers starts a 500 ms
 * one-shot timer, later packets wait in a queue of at most five, and the socket's AnswerReceived
 * callback releases the next one. Without an answer the timer resends the pending packet three
 * times, then raises WSError. The waiting flag, queue, pending packet and timer are shared by the
 * receive path, timer ticks and callers under the atomicSendings lock, and socket hooks are only
 * attached once TableService raises ServiceSubscriptionOK.
 */
using System;
using System.Linq;
using System.Collections.Generic; 
using System.Windows;
using MathNet.Numerics.LinearAlgebra.Double;
using System.Windows.Controls;

namespace PlatinumView
{
    /// <summary>
    /// Reached only through Instance; IDisposable here only releases the ack timer.
    /// </summary>
    public class RennotoProtocolImplementation : IDisposable
    {
        #region private members
        /// <summary>
        /// Single shared instance, created lazily by the Instance getter.
        /// </summary>
        private static RennotoProtocolImplementation theInstance;
        /// <summary>
        /// Cast of the running WPF application; its settings, version string and language strings
        /// are read throughout this class.
        /// </summary>
        private App myApp = (App)Application.Current;

        /// <summary>
        /// Once a workstation has announced a revision below 6, every packet except ID 7 is
        /// rejected in newPacketReceived.
        /// </summary>
        private const UInt16 minimumRequiredProtocolRevision = 6;
        /// <summary>
        /// Queue capacity used by sendSETPacket: while a previous packet is unanswered, five
        /// packets can wait and any further one is logged and dropped.
        /// </summary>
        private const UInt16 maxQueueSize = 5;
        /// <summary>
        /// Receives the raw incoming packets in multi-console mode while this console's table is
        /// not active; assigned in widgetsDependance_InitInstanciations, so it is null before
        /// ServiceSubscriptionOK.
        /// </summary>
        private OtherConsoleManager distantConsole;

        /// <summary>
        /// Queried in newPacketReceived to know whether this console's table is active.
        /// </summary>
        private TableService myInterface;
        /// <summary>
        /// Static but assigned in the constructor, so it is only usable once Instance has been read
        /// at least once.
        /// </summary>
        private static Logs myLogs;
        private WSSocket myWorkstationConnection;

        /// <summary>
        /// When true, ID 8 packets are neither processed nor answered.
        /// </summary>
        public bool TESTS_NoAnswerToProtocols = false;
        /// <summary>
        /// When true, ID 200 pings get no answer at all, so the workstation sees this side as
        /// silent; set through TESTS_setLazy.
        /// </summary>
        public bool TESTS_Lazy = false;
        /// <summary>
        /// Sub-type byte of the packet currently or last handled by newPacketReceived;
        /// sendAcknowledge echoes it, so its value depends on which packet arrived last.
        /// </summary>
        public Byte typeBeingProcessed = new byte();
        /// <summary>
        /// Static lock guarding waitingForWSAvailability, the send queue, toSendIfTimerFails, the
        /// counter reset and timer start/stop.
        /// </summary>
        private static object atomicSendings = new object();
        /// <summary>
        /// Subscription flags written by ID 1 packets or setSubscriptions; each outgoing
        /// notification method checks its own flag and sends nothing when it is false.
        /// </summary>
        public WSForwardingInfos myForwardingInfos = new WSForwardingInfos();

        /// <summary>
        /// Null until the first ID 7 packet; while null every packet ID passes the revision gate in
        /// newPacketReceived.
        /// </summary>
        private byte? remoteHostProtocolRevision = null;

        /// <summary>
        /// One-shot retry timer for the single packet currently awaiting an answer.
        /// </summary>
        private PlatinumTimer myAckTimer;
        /// <summary>
        /// True from startAckTimer until an answer, the fourth timeout, a lost command or a socket
        /// close; while true sendSETPacket queues instead of sending.
        /// </summary>
        public bool waitingForWSAvailability = false;
        /// <summary>
        /// Last packet handed to startAckTimer; ackTimerEnded resends it, and socketClosed clears
        /// it.
        /// </summary>
        private byte[] toSendIfTimerFails = null;
        /// <summary>
        /// Packets waiting for the workstation to answer the pending one; WSIsAvailable sends one
        /// per answer received.
        /// </summary>
        private Queue<WSPacket> toSendWhenAvailable = new Queue<WSPacket>();
        /// <summary>
        /// Consecutive timeouts for the pending packet; reset to 0 when an answer arrives or the
        /// mechanism is reinitialised.
        /// </summary>
        private int nbAckTimerEnded = 0;
        #endregion

        #region events declarations
        /// <summary>
        /// All events below are raised synchronously with a null check, on whichever thread
        /// delivered the socket callback or timer tick, so handlers must not block it for long.
        /// </summary>
        public delegate void WSErrorHandler(object sender, StringEventArgs e);
        public event WSErrorHandler WSError;

        public delegate void SetIRMValueHandler(object sender, ObjectEventArgs<ImageFlips> e);
        public event SetIRMValueHandler SetIRMValue;

        public delegate void WSSetPositionsHandler(object sender, ObjectEventArgs<UInt32> e);
        public event WSSetPositionsHandler WSSetPositions;

        public delegate void WSExposuresAllowedHandler(object sender, BoolEventArgs e);
        public event WSExposuresAllowedHandler WSExposuresAllowed;

        public delegate void WirelessDetectorUsedHandler(object sender, BoolEventArgs e);
        public event WirelessDetectorUsedHandler WirelessDetectorUsed;

        public delegate void GetDetectorUsedHandler(object sender, EventArgs e);
        public event GetDetectorUsedHandler GetDetectorUsed;

        public delegate void WSSetsProtocolHandler(object sender, ObjectEventArgs<RequiredProtocolSettings> e);
        public event WSSetsProtocolHandler WSSetsProtocol;

        public delegate void WSAckReceivedHandler(object sender, EventArgs e);
        public event WSAckReceivedHandler WSAckReceived;

        public delegate void WSRevisionsHandler(object sender, ObjectEventArgs<WorkstationRevisions> e);
        public event WSRevisionsHandler WSRevisions;

        public delegate void WSAsksForPositionsHandler(object sender, EventArgs e);
        public event WSAsksForPositionsHandler WSAsksForPositions;

        public delegate void SubscriptionPacketReceivedHandler(object sender, EventArgs e);
        public event SubscriptionPacketReceivedHandler SubscriptionPacketReceived;

        public delegate void AnswerReceivedHandler(object sender, EventArgs e);
        public event AnswerReceivedHandler AnswerReceived;

        public delegate void NewPatientProcessedHandler(object sender, EventArgs e);
        public event NewPatientProcessedHandler NewPatientProcessed;

        public delegate void PatientProcessingEndedHandler(object sender, EventArgs e);
        public event PatientProcessingEndedHandler PatientProcessingEnded;

        public delegate void HardwareConnectionChangedHandler(object sender, BoolEventArgs e);
        public event HardwareConnectionChangedHandler HardwareConnectionChanged;

        public delegate void GeneratorInformationQueryHandler(object sender, EventArgs e);
        public event GeneratorInformationQueryHandler GeneratorInformationQuery;
        #endregion

        #region singleton singleton
        private static object locker = new Object();
        /// <summary>
        /// Double-checked locking: the outer test skips the lock once the instance exists, the
        /// inner test stops two threads that both saw null from building two instances.
        /// </summary>
        public static RennotoProtocolImplementation Instance
        {
            get
            {
                if (theInstance == null)
                {
                    lock (locker)
                    {
                        if (theInstance == null)
                        {
                            theInstance = new RennotoProtocolImplementation();
                        }
                    }
                }
                return theInstance;
            }
        }
        #endregion 

        #region private constructor and destructor
        /// <summary>
        /// Only wires the TableService subscription and the ack timer; the socket hooks come later
        /// in widgetsDependance_InitInstanciations.
        /// </summary>
        private RennotoProtocolImplementation()
        {
            myLogs = Logs.Instance;
            // pas d'initialisations lourdes dans le Constructeur => créer des sous méthodes HLInit ou LLInit

            myInterface = TableService.Instance;
            // Socket events are hooked only when this fires, so nothing is received or answered
            // before TableService reports its subscription.
            myInterface.ServiceSubscriptionOK += new TableService.ServiceSubscriptionOKHandler(widgetsDependance_InitInstanciations);

            myAckTimer = new PlatinumTimer();
            // 500 ms per attempt; with three resends in ackTimerEnded the workstation gets about 2
            // s (four elapses) before WSError is raised.
            myAckTimer.Interval = 500;
            // One-shot: ackTimerEnded restarts it explicitly for each retry, and WSIsAvailable or
            // socketClosed stop it.
            myAckTimer.AutoReset = false;
            myAckTimer.Elapsed += new System.Timers.ElapsedEventHandler(ackTimerEnded);
        }
        #endregion

        #region to manage widgets dependance
        // this step must be done once all standard widgets are instancied and running, and the myInterface is validated
        private void widgetsDependance_InitInstanciations(object sender, EventArgs e)
        {
            // in most cases Socket Wrapper is known and instancied when the widget is instancied
            myWorkstationConnection = WSSocket.Instance;
            // Incoming parsed packets are handled by newPacketReceived; a closed socket resets the
            // ack mechanism through socketClosed.
            myWorkstationConnection.NewPacketReceivedEvent += new WSSocket.NewPacketReceivedEventHandler(newPacketReceived);
            myWorkstationConnection.AllThreadsEnded += new WSSocket.AllThreadsEndedHandler(socketClosed);
            // The socket's AnswerReceived is what clears the waiting state and releases the next
            // queued packet in WSIsAvailable.
            myWorkstationConnection.AnswerReceived += new WSSocket.AnswerReceivedHandler(WSIsAvailable);
            myWorkstationConnection.DistantConsoleCommunicationError += new WSSocket.DistantConsoleCommunicationErrorHandler(distantConsoleCommunicationError);
            myWorkstationConnection.HardwareCommunicationEstablished += new WSSocket.HardwareCommunicationEstablishedHandler(hardwareConnectionChanged);

            // Assigned here rather than in the constructor, alongside the socket hooks.
            distantConsole = OtherConsoleManager.Instance;
        }
        #endregion

        #region public inner functions (used only in other threads)
        

        /// <summary>
        /// Pass-through to the socket; like connect, it dereferences myWorkstationConnection
        /// without a null check, so it needs ServiceSubscriptionOK to have fired.
        /// </summary>
        public string getThreadsID()
        {
            return myWorkstationConnection.getThreadsID();
        }

        public void connect()
        {
            myWorkstationConnection.connect();
        }

        /// <summary>
        /// Hands raw received bytes to the socket for parsing; does nothing before the socket is
        /// attached.
        /// </summary>
        public void processBruteData(byte[] data)
        {
            if (myWorkstationConnection != null)
            {
                myWorkstationConnection.processBruteData(data);
            }
        }

        /// <summary>
        /// Sends raw bytes straight to the socket, bypassing the queue and ack timer; does nothing
        /// before the socket is attached.
        /// </summary>
        public void sendBruteWorkstationData(byte[] data)
        {
            if (myWorkstationConnection != null)
            {
                myWorkstationConnection.sendBruteBELVEVEXData(data);
            }
        }

        #endregion

        #region public outter functions
        
        /// <summary>
        /// Answers with ID 100, echoing typeBeingProcessed, so it only answers the right packet if
        /// called before another packet is handled; sent directly, never queued.
        /// </summary>
        public void sendAcknowledge(Byte data)
        {
            myWorkstationConnection.SendToWS(getAcknowledgementPacket(typeBeingProcessed, data));
        }

        /// <summary>
        /// Splits the payload from startIndex up to the end declared by the length byte into
        /// ';'-terminated strings. For example, ID 7 with length 5 and payload [6,'1','.','2',';'],
        /// startIndex 4 reads indices 4 to 7 and returns one string "1.2". Characters after the
        /// last ';' are dropped, and a payload with no ';' gives an empty list.
        /// </summary>
        private static LinkedList<string> getStrings(LinkedList<Byte> set, byte startIndex)
        {
            // the start index is the indes where strings begin.
            // if strings are given one by one, it is the same index as the number of data
            LinkedList<string> output = new LinkedList<string>();
            string current = "";
            // The payload starts at index 3 and holds set[2] bytes, so its last index is set[2] +
            // 2 and the loop stops before set[2] + 3.
            for (int cLetter = startIndex; cLetter < (set.ElementAt(2) + 3); cLetter++)
            {
                // Each byte is taken as a char code, so only single-byte characters come through
                // as written.
                if (Convert.ToChar(set.ElementAt(cLetter)) == ';')
                {
                    output.AddLast(current);
                    current = "";
                }
                else
                {
                    current += Convert.ToChar(set.ElementAt(cLetter));
                }
            }

            return output;
        }

        /// <summary>
        /// Announces this side's protocol revision and application version with ID 7 sub-type 1,
        /// the same layout case 7 of newPacketReceived expects from the workstation.
        /// </summary>
        public void sendRevisions()
        {
            SetWSPacket data = new SetWSPacket(7, 1);
            // Revision byte first, at payload index 3, followed by the version characters from
            // index 4, as getStrings reads them on the other side.
            data.Add(RennotoProtocol.getProtocolRevision(), 1);
            foreach (char c in myApp.Version)
            {
                // Convert.ToByte(char) throws OverflowException for a character code above 255.
                data.Add(Convert.ToByte(c), 1);
            }

            // send ';' at the end of the revision string
            data.Add(Convert.ToByte(';'), 1);

            // Goes through sendSETPacket, so it is queued if an answer to an earlier packet is
            // still awaited.
            sendSETPacket(data.getBytes(), data.getRequiredAnswers(), true);
        }

        /// <summary>
        /// With getAnswer set, a sub-type 0 packet goes straight to the socket, even while another
        /// packet is awaiting its answer; otherwise a sub-type 1 packet goes through sendSETPacket
        /// with its queue and ack timer.
        /// </summary>
        public void sendCurrentTablePositions(WSTablePositions positions, bool getAnswer)
        {
            if (getAnswer)
            {
                SetWSPacket getTablePosition = getTablePositionsPacket(positions, 0);
                myWorkstationConnection.SendToWS(getTablePosition.getBytes());
            }
            else
            {
                SetWSPacket getTablePosition = getTablePositionsPacket(positions, 1);
                sendSETPacket(getTablePosition.getBytes(), getTablePosition.getRequiredAnswers(), true);
            }
        }

        /// <summary>
        /// Builds an ID 2 packet of ten 2-byte axis values followed by the filter byte and grid
        /// flag, in the order listed; the order is fixed by the packet layout.
        /// </summary>
        public static SetWSPacket getTablePositionsPacket(WSTablePositions lastPositionsSent, byte type)
        {
            SetWSPacket positions = new SetWSPacket(2, type);
            // Each axis is divided by its unit factor and scaled by 10 to keep one decimal:
            // axisPosition 123.45 with factor 1.0 gives 1234.5, which Math.Round sends as 1234
            // (midpoints round to even).
            positions.Add(Convert.ToInt32(Math.Round((lastPositionsSent.panelHF.axisPosition / lastPositionsSent.panelHF.unit.myMultiplyFactor) * 10.0)), 2);
            positions.Add(Convert.ToInt32(Math.Round((lastPositionsSent.panelIO.axisPosition / lastPositionsSent.panelIO.unit.myMultiplyFactor) * 10.0)), 2);
            positions.Add(Convert.ToInt32(Math.Round((lastPositionsSent.lifter.axisPosition / lastPositionsSent.lifter.unit.myMultiplyFactor) * 10.0)), 2);
            positions.Add(Convert.ToInt32(Math.Round((lastPositionsSent.tilting.axisPosition / lastPositionsSent.tilting.unit.myMultiplyFactor) * 10.0)), 2);
            positions.Add(Convert.ToInt32(Math.Round((lastPositionsSent.Column.axisPosition / lastPositionsSent.Column.unit.myMultiplyFactor) * 10.0)), 2);
            positions.Add(Convert.ToInt32(Math.Round((lastPositionsSent.focal.axisPosition / lastPositionsSent.focal.unit.myMultiplyFactor) * 10.0)), 2);
            positions.Add(Convert.ToInt32(Math.Round((lastPositionsSent.tube.axisPosition / lastPositionsSent.tube.unit.myMultiplyFactor) * 10.0)), 2);
            positions.Add(Convert.ToInt32(Math.Round((lastPositionsSent.compressionForce.axisPosition / lastPositionsSent.compressionForce.unit.myMultiplyFactor) * 10.0)), 2);
            positions.Add(Convert.ToInt32(Math.Round((lastPositionsSent.ColCross.axisPosition / lastPositionsSent.ColCross.unit.myMultiplyFactor) * 10.0)), 2);
            positions.Add(Convert.ToInt32(Math.Round((lastPositionsSent.ColLong.axisPosition / lastPositionsSent.ColLong.unit.myMultiplyFactor) * 10.0)), 2);
            // Filter value and grid flag take one byte each; the grid flag is sent as 0 or 1.
            positions.Add(lastPositionsSent.ColFilter, 1);
            positions.Add(Convert.ToByte(lastPositionsSent.gridInserted), 1);

            return positions;
        }

        /// <summary>
        /// Test hook toggling TESTS_Lazy, which mutes ping answers.
        /// </summary>
        public void TESTS_setLazy(Boolean lazy)
        {
            TESTS_Lazy = lazy;
        }

        #endregion

        #region private inner functions

        //inner function that is run after a new packet is receive (from hypothetically another thread)
        private void newPacketReceived(object sender, ObjectEventArgs<LinkedList<byte>> CA)
        {
            // Packet layout: byte 0 is the packet ID, byte 1 the sub-type, byte 2 the payload
            // length, and the payload follows from index 3.
            LinkedList<byte> buf = CA.myParam;
            // Read before the try block, so an empty buffer throws back to the socket event that
            // delivered it instead of being logged below.
            Byte type = buf.ElementAt(0);

            // A null revision fails the >= test but passes the null test, so all IDs are accepted
            // until an ID 7 packet sets it. With revision 5 stored, only ID 7 packets are
            // processed and everything else is refused with a nack.
            if (remoteHostProtocolRevision >= minimumRequiredProtocolRevision || remoteHostProtocolRevision == null || type == 7 /* for some light packets like ack, ping etc... */)
            {
                // we got it from the processed data thread. now, do something with it.
                try
                {
                    // Stored in the shared field, so each acknowledgement sent while handling this
                    // packet, and any later sendAcknowledge call, echoes this sub-type.
                    typeBeingProcessed = buf.ElementAt(1);
                    ushort datasize = Convert.ToUInt16(buf.ElementAt(2));
                    Byte data = 0;
                    // With an empty payload data stays 0, so handlers that test data see 0 rather
                    // than reading past the header.
                    if (datasize > 0)
                    {
                        data = buf.ElementAt(3);
                    }

                    // mode multi-console 
                    if (Convert.ToUInt16(myApp.settings.multiconsoleMode) != 0 && myInterface != null && !myInterface.isTableActive() && type != 200)
                    {
                        // transmit to other panels and await packets
                        distantConsole.BELVEVEXSends(buf.ToArray());
                    }
                    else
                    {
                        // Reached when multi-console mode is off, TableService is null, this table
                        // is active, or the packet is a ping (ID 200); otherwise the raw bytes
                        // went to distantConsole and nothing is answered here.
                        switch (type)
                        {
                            #region ack timer and messages **TYPE 100**
                            // Answers from the workstation: data 0 is an acknowledgement, 1 a nack
                            // and 2 a not-understood reply; the last two log myLastSentMessage,
                            // the packet the socket sent most recently.
                            case 100:
                                {
                                    if (data == 0)
                                    {
                                        // acknowledge packet !!
                                        if (WSAckReceived != null)
                                        {
                                            // Only raises the event; the ack timer itself is
                                            // stopped by the socket's AnswerReceived through
                                            // WSIsAvailable.
                                            WSAckReceived(this, new EventArgs());
                                        }
                                    }
                                    else if (data == 2)
                                    {
                                        // workstation does not understand us
                                        string s = TableTools.toString(myWorkstationConnection.myLastSentMessage, myWorkstationConnection.myLastSentMessage.Length);

                                        myLogs.addLogEntry("Image processing WS is unable to process : " + s, 1);
                                    }
                                    else if (data == 1)
                                    {
                                        // whatever, forget it
                                        string s = TableTools.toString(myWorkstationConnection.myLastSentMessage, myWorkstationConnection.myLastSentMessage.Length);

                                        myLogs.addLogEntry("Image processing WS returned nack to : " + s, 1);
                                    }
                                    else
                                    {
                                        // Any other data value is itself answered with a nack.
                                        myWorkstationConnection.SendToWS(getAcknowledgementPacket(typeBeingProcessed, 1));
                                    }
                                    break;
                                }
                            #endregion

                            #region set table positions request **TYPE 2**
                            // Only an empty sub-type 0 packet asks for positions; the handler of
                            // WSAsksForPositions is expected to reply, as no acknowledgement is
                            // sent here on success.
                            case 2:
                                {
                                    if (typeBeingProcessed != 0 || datasize != 0)
                                    {
                                        myWorkstationConnection.SendToWS(getAcknowledgementPacket(typeBeingProcessed, 1));
                                    }
                                    else
                                    {
                                        if (WSAsksForPositions != null)
                                        {
                                            WSAsksForPositions(this, new EventArgs());
                                        }
                                    }

                                    break;
                                }
                            #endregion

                            #region get protocol revisions **TYPE 7**
                            // Revision handshake: the payload's first byte is the workstation's
                            // protocol revision, followed by one ';'-terminated revision string.
                            case 7:
                                {
                                    // Stored before validation, so a rejected revision still
                                    // blocks later non-ID-7 packets at the gate above until a
                                    // valid one arrives.
                                    remoteHostProtocolRevision = data;
                                    if (typeBeingProcessed != 1 || remoteHostProtocolRevision < minimumRequiredProtocolRevision || remoteHostProtocolRevision == null)
                                    {
                                        // A sub-type other than 1, or a revision below 6, is
                                        // logged and refused with a nack.
                                        myLogs.addLogEntry("Unable to communicate with the Workstation, that uses protocol v" + remoteHostProtocolRevision, 6);
                                        myWorkstationConnection.SendToWS(getAcknowledgementPacket(typeBeingProcessed, 1));
                                    }
                                    else
                                    {
                                        // Strings start at index 4, right after the revision byte.
                                        LinkedList<string> rev = getStrings(buf, 4);
                                        // Exactly one ';'-terminated string is accepted: payload
                                        // [6,'1','.','2',';'] passes, while [6,'1',';','2',';']
                                        // gives two strings and is refused.
                                        if (rev.Count() == 1)
                                        {
                                            WorkstationRevisions rev2 = new WorkstationRevisions();
                                            rev2.WorkstationRevision = rev.First();
                                            rev2.ProtocolRevision = data;

                                            // The acknowledgement goes out before WSRevisions is
                                            // raised, so handlers that send run after the
                                            // workstation has its answer.
                                            myWorkstationConnection.SendToWS(getAcknowledgementPacket(typeBeingProcessed, 0));
                                            if (WSRevisions != null)
                                            {
                                                WSRevisions(this, new ObjectEventArgs<WorkstationRevisions>(rev2));
                                            }
                                        }
                                        else
                                        {
                                            myWorkstationConnection.SendToWS(getAcknowledgementPacket(typeBeingProcessed, 1));
                                        }
                                    }

                                    break;
                                }
                            #endregion

                            #region flips definition **TYPE 5**
                            // Image flip codes: sub-type 2 is refused, any other sub-type turns
                            // data 0 to 3 into an ImageFlips event; valid codes get no
                            // acknowledgement here.
                            case 5:
                                {
                                    if (typeBeingProcessed == 2)
                                    {
                                        myWorkstationConnection.SendToWS(getAcknowledgementPacket(typeBeingProcessed, 1));
                                    }
                                    else
                                    {
                                        // Codes are 0 no flip, 1 and 2 single flips, 3 both, the
                                        // same values getImageFlipsData produces for outgoing ID 5
                                        // packets.
                                        switch (data)
                                        {
                                            case 0:
                                                {
                                                    if (SetIRMValue != null)
                                                    {
                                                        SetIRMValue(this, new ObjectEventArgs<ImageFlips>(new ImageFlips(false, false)));
                                                    }
                                                    break;
                                                }
                                            case 3:
                                                {
                                                    if (SetIRMValue != null)
                                                    {
                                                        SetIRMValue(this, new ObjectEventArgs<ImageFlips>(new ImageFlips(true, true)));
                                                    }
                                                    break;
                                                }
                                            case 1:
                                                {
                                                    if (SetIRMValue != null)
                                                    {
                                                        SetIRMValue(this, new ObjectEventArgs<ImageFlips>(new ImageFlips(true, false)));
                                                    }
                                                    break;
                                                }
                                            case 2:
                                                {
                                                    if (SetIRMValue != null)
                                                    {
                                                        SetIRMValue(this, new ObjectEventArgs<ImageFlips>(new ImageFlips(false, true)));
                                                    }
                                                    break;
                                                }
                                            default:
                                                {
                                                    myWorkstationConnection.SendToWS(getAcknowledgementPacket(typeBeingProcessed, 1));
                                                    break;
                                                }
                                        }
                                    }
                                    break;
                                }
                            #endregion

                            #region subscription protocol **TYPE 1**
                            // Subscription packet, sub-type 2 only: payload byte k (from index 3
                            // on) switches one forwarding flag in myForwardingInfos, in the fixed
                            // order of the blocks below.
                            case 1:
                                {
                                    if (typeBeingProcessed != 2)
                                    {
                                        myWorkstationConnection.SendToWS(getAcknowledgementPacket(typeBeingProcessed, 1));
                                    }
                                    else
                                    {
                                        bool ok = true;
                                        // Read again from index 3 regardless of datasize, so an
                                        // empty payload makes ElementAt throw and the catch below
                                        // logs the packet.
                                        data = buf.ElementAt(3);
                                        switch (data)
                                        {
                                            case 1:
                                                {
                                                    myForwardingInfos.hasToForwardPositions = true;
                                                    break;
                                                }
                                            case 0:
                                                {
                                                    myForwardingInfos.hasToForwardPositions = false;
                                                    break;
                                                }
                                            default:
                                                {
                                                    ok = false;
                                                    break;
                                                }
                                        }

                                        // Payload bytes occupy indices 3 to datasize + 2, so byte
                                        // k exists only when k <= datasize + 2. With datasize 2
                                        // only indices 3 and 4 (positions and LIH) are read; flags
                                        // beyond the payload keep their previous values.
                                        if (4 <= (datasize + 2))
                                        {
                                            data = buf.ElementAt(4);
                                            switch (data)
                                            {
                                                case 1:
                                                    {
                                                        myForwardingInfos.hasToForwardLIH = true;
                                                        break;
                                                    }
                                                case 0:
                                                    {
                                                        myForwardingInfos.hasToForwardLIH = false;
                                                        break;
                                                    }
                                                default:
                                                    {
                                                        ok = false;
                                                        break;
                                                    }
                                            }
                                        }

                                        if (5 <= (datasize + 2))
                                        {
                                            data = buf.ElementAt(5);
                                            switch (data)
                                            {
                                                case 1:
                                                    {
                                                        myForwardingInfos.hasToForwardFlips = true;
                                                        break;
                                                    }
                                                case 0:
                                                    {
                                                        myForwardingInfos.hasToForwardFlips = false;
                                                        break;
                                                    }
                                                default:
                                                    {
                                                        ok = false;
                                                        break;
                                                    }
                                            }
                                        }

                                        if (6 <= (datasize + 2))
                                        {
                                            data = buf.ElementAt(6);
                                            switch (data)
                                            {
                                                case 1:
                                                    {
                                                        myForwardingInfos.hasToForwardGeneratorPresetsResults = true;
                                                        break;
                                                    }
                                                case 0:
                                                    {
                                                        myForwardingInfos.hasToForwardGeneratorPresetsResults = false;
                                                        break;
                                                    }
                                                default:
                                                    {
                                                        ok = false;
                                                        break;
                                                    }
                                            }
                                        }

                                        if (7 <= (datasize + 2))
                                        {
                                            data = buf.ElementAt(7);
                                            switch (data)
                                            {
                                                case 1:
                                                    {
                                                        myForwardingInfos.hasToForwardGeneratorInfos = true;
                                                        break;
                                                    }
                                                case 0:
                                                    {
                                                        myForwardingInfos.hasToForwardGeneratorInfos = false;
                                                        break;
                                                    }
                                                default:
                                                    {
                                                        ok = false;
                                                        break;
                                                    }
                                            }
                                        }

                                        if (8 <= (datasize + 2))
                                        {
                                            data = buf.ElementAt(8);
                                            switch (data)
                                            {
                                                case 1:
                                                    {
                                                        myForwardingInfos.hasToForwardTablePresetsResults = true;
                                                        break;
                                                    }
                                                case 0:
                                                    {
                                                        myForwardingInfos.hasToForwardTablePresetsResults = false;
                                                        break;
                                                    }
                                                default:
                                                    {
                                                        ok = false;
                                                        break;
                                                    }
                                            }
                                        }

                                        if (9 <= (datasize + 2))
                                        {
                                            data = buf.ElementAt(9);
                                            switch (data)
                                            {
                                                case 1:
                                                    {
                                                        myForwardingInfos.hasToForwardPostExposureSettings = true;
                                                        break;
                                                    }
                                                case 0:
                                                    {
                                                        myForwardingInfos.hasToForwardPostExposureSettings = false;
                                                        break;
                                                    }
                                                default:
                                                    {
                                                        ok = false;
                                                        break;
                                                    }
                                            }
                                        }

                                        if (10 <= (datasize + 2))
                                        {
                                            data = buf.ElementAt(10);
                                            switch (data)
                                            {
                                                case 1:
                                                    {
                                                        myForwardingInfos.hasToForwardGeneratorErrors = true;
                                                        break;
                                                    }
                                                case 0:
                                                    {
                                                        myForwardingInfos.hasToForwardGeneratorErrors = false;
                                                        break;
                                                    }
                                                default:
                                                    {
                                                        ok = false;
                                                        break;
                                                    }
                                            }
                                        }

                                        if (11 <= (datasize + 2))
                                        {
                                            data = buf.ElementAt(11);
                                            switch (data)
                                            {
                                                case 1:
                                                    {
                                                        myForwardingInfos.hasToForwardDetectorSelection = true;
                                                        break;
                                                    }
                                                case 0:
                                                    {
                                                        myForwardingInfos.hasToForwardDetectorSelection = false;
                                                        break;
                                                    }
                                                default:
                                                    {
                                                        ok = false;
                                                        break;
                                                    }
                                            }
                                        }

                                        if (12 <= (datasize + 2))
                                        {
                                            data = buf.ElementAt(12);
                                            switch (data)
                                            {
                                                case 1:
                                                    {
                                                        myForwardingInfos.hasToForwardDatabaseUpdateQuery = true;
                                                        break;
                                                    }
                                                case 0:
                                                    {
                                                        myForwardingInfos.hasToForwardDatabaseUpdateQuery = false;
                                                        break;
                                                    }
                                                default:
                                                    {
                                                        ok = false;
                                                        break;
                                                    }
                                            }
                                        }

                                        if (13 <= (datasize + 2))
                                        {
                                            data = buf.ElementAt(13);
                                            switch (data)
                                            {
                                                case 1:
                                                    {
                                                        myForwardingInfos.canQueryExposuresAllowed = true;
                                                        break;
                                                    }
                                                case 0:
                                                    {
                                                        myForwardingInfos.canQueryExposuresAllowed = false;
                                                        break;
                                                    }
                                                default:
                                                    {
                                                        ok = false;
                                                        break;
                                                    }
                                            }
                                        }

                                        // Flags set before or after an invalid byte are still
                                        // applied, but one byte other than 0 or 1 turns the whole
                                        // answer into a nack and no event is raised.
                                        if (ok)
                                        {
                                            myWorkstationConnection.SendToWS(getAcknowledgementPacket(typeBeingProcessed, 0));

                                            if (SubscriptionPacketReceived != null)
                                            {
                                                SubscriptionPacketReceived(this, new EventArgs());
                                            }
                                        }
                                        else
                                        {
                                            myWorkstationConnection.SendToWS(getAcknowledgementPacket(typeBeingProcessed, 1));
                                        }
                                    }
                                    break;
                                }
                            #endregion

                            #region set table positions **TYPE 3**
                            // Set positions, sub-type 2: the payload holds a 3-byte value read
                            // from index 3 by TableTools.toInt32 and raised as WSSetPositions; no
                            // acknowledgement is sent here.
                            case 3:
                                {
                                    if (typeBeingProcessed != 2)
                                    {
                                        myWorkstationConnection.SendToWS(getAcknowledgementPacket(typeBeingProcessed, 1));
                                    }
                                    else
                                    {
                                        UInt32 pos = Convert.ToUInt32(TableTools.toInt32(buf, 3, 3));
                                        if (WSSetPositions != null)
                                        {
                                            WSSetPositions(this, new ObjectEventArgs<UInt32>(pos));
                                        }
                                    }
                                    break;
                                }
                            #endregion

                            #region exposure allowed **TYPE 101**
                            // Exposure permission: sub-type 2 is refused, sub-type 1 is
                            // acknowledged first, and every other sub-type (0 included) raises the
                            // event without an answer.
                            case 101:
                                {
                                    if (typeBeingProcessed == 2)
                                    {
                                        myWorkstationConnection.SendToWS(getAcknowledgementPacket(typeBeingProcessed, 1));
                                    }
                                    else
                                    {
                                        if (typeBeingProcessed == 1)
                                        {
                                            myWorkstationConnection.SendToWS(getAcknowledgementPacket(typeBeingProcessed, 0));
                                        }
                                        // One payload byte read through TableTools.toInt32; any
                                        // nonzero value becomes true.
                                        bool info = Convert.ToBoolean(TableTools.toInt32(buf, 3, 1));
                                        if (WSExposuresAllowed != null)
                                        {
                                            WSExposuresAllowed(this, new BoolEventArgs(info));
                                        }
                                    }
                                    break;
                                }
                            #endregion

                            #region detector ready **TYPE 11**
                            // Detector selection: sub-type 1 or data other than 0 and 1 is
                            // refused; sub-type 0 raises GetDetectorUsed, sub-type 2 is
                            // acknowledged and reports data as the wireless flag; other sub-types
                            // are neither answered nor raised.
                            case 11:
                                {
                                    if (typeBeingProcessed == 1 || (data != 0 && data != 1))
                                    {
                                        myWorkstationConnection.SendToWS(getAcknowledgementPacket(typeBeingProcessed, 1));
                                    }
                                    else
                                    {
                                        if (typeBeingProcessed == 0)
                                        {
                                            if (GetDetectorUsed != null)
                                            {
                                                GetDetectorUsed(this, new EventArgs());
                                            }
                                        }
                                        else if (typeBeingProcessed == 2)
                                        {
                                            myWorkstationConnection.SendToWS(getAcknowledgementPacket(typeBeingProcessed, 0));
                                            if (WirelessDetectorUsed != null)
                                            {
                                                WirelessDetectorUsed(this, new BoolEventArgs(Convert.ToBoolean(data)));
                                            }
                                        }
                                    }

                                    break;
                                }
                            #endregion

                            #region tables ready ?? what ?? **TYPE 4**
                            // Only answered: sub-type 1 gets an acknowledgement, anything else a
                            // nack, and no event is raised.
                            case 4:
                                {
                                    if (typeBeingProcessed != 1)
                                    {
                                        myWorkstationConnection.SendToWS(getAcknowledgementPacket(typeBeingProcessed, 1));
                                    }
                                    else
                                    {
                                        myWorkstationConnection.SendToWS(getAcknowledgementPacket(typeBeingProcessed, 0));
                                    }
                                    break;
                                }
                            #endregion

                            #region ping protocol to prepare application startup **TYPE 8**
                            // Protocol selection, sub-type 2 with exactly 4 payload bytes: bytes 3
                            // to 5 form the protocol ID and byte 6 the patient type; the
                            // WSSetsProtocol handler gets them and no acknowledgement is sent
                            // here.
                            case 8:
                                {
                                    if (!TESTS_NoAnswerToProtocols)
                                    {
                                        if (typeBeingProcessed != 2 || datasize != 4)
                                        {
                                            myWorkstationConnection.SendToWS(getAcknowledgementPacket(typeBeingProcessed, 1));
                                        }
                                        else
                                        {
                                            // Example: payload [0,1,2,5] gives a protocol ID built
                                            // by TableTools.toInt32 from [0,1,2] and patient type
                                            // 5.
                                            uint id = Convert.ToUInt32(TableTools.toInt32(buf, 3, 3));
                                            byte PType = buf.ElementAt(6);

                                            RequiredProtocolSettings set = new RequiredProtocolSettings();
                                            set.protocolID = id;
                                            set.patientType = PType;

                                            if (WSSetsProtocol != null)
                                            {
                                                WSSetsProtocol(this, new ObjectEventArgs<RequiredProtocolSettings>(set));
                                            }
                                        }
                                    }
                                    break;
                                }
                            #endregion

                            #region ask generator powers **TYPE 10**
                            // Only an empty-sub-type query (sub-type 0) raises
                            // GeneratorInformationQuery; others are refused.
                            case 10:
                                {
                                    if (typeBeingProcessed != 0)
                                    {
                                        myWorkstationConnection.SendToWS(getAcknowledgementPacket(typeBeingProcessed, 1));
                                    }
                                    else
                                    {

                                        if (GeneratorInformationQuery != null)
                                        {
                                            GeneratorInformationQuery(this, new EventArgs());
                                        }
                                    }

                                    break;
                                }
                            #endregion

                            #region patient processing **TYPE 106**
                            // Sub-type 1 with data 1 marks a new patient and data 0 the end of
                            // processing; both are acknowledged before the event is raised.
                            case 106:
                                {
                                    if (typeBeingProcessed != 1 || (data != 1 && data != 0))
                                    {
                                        myWorkstationConnection.SendToWS(getAcknowledgementPacket(typeBeingProcessed, 1));
                                    }
                                    else
                                    {
                                        myWorkstationConnection.SendToWS(getAcknowledgementPacket(typeBeingProcessed, 0));
                                        if (data == 1)
                                        {
                                            if (NewPatientProcessed != null)
                                            {
                                                NewPatientProcessed(this, new EventArgs());
                                            }
                                        }
                                        else
                                        {
                                            if (PatientProcessingEnded != null)
                                            {
                                                PatientProcessingEnded(this, new EventArgs());
                                            }
                                        }
                                    }
                                    break;
                                }
                            #endregion

                            #region ping **TYPE 200**
                            // Ping: sub-type 1 with data 0 is acknowledged, any other combination
                            // gets a nack; getPingPacket builds exactly the packet that is
                            // acknowledged.
                            case 200:
                                {
                                    if (!TESTS_Lazy)
                                    {
                                        if (typeBeingProcessed != 1)
                                        {
                                            myWorkstationConnection.SendToWS(getAcknowledgementPacket(typeBeingProcessed, 1));
                                        }
                                        else if (data == 0)
                                        {
                                            myWorkstationConnection.SendToWS(getAcknowledgementPacket(typeBeingProcessed, 0));
                                        }
                                        else
                                        {
                                            myWorkstationConnection.SendToWS(getAcknowledgementPacket(typeBeingProcessed, 1));
                                        }
                                    }
                                    break;
                                }
                            #endregion

                            // Any unknown packet ID gets a nack echoing its sub-type.
                            default:
                                {
                                    myWorkstationConnection.SendToWS(getAcknowledgementPacket(typeBeingProcessed, 1));
                                    break;
                                }
                        } // switch type

                    }
                }
                catch (Exception)
                {
                    // Reached for malformed packets such as a payload shorter than a handler
                    // reads; the bytes are logged and no answer is sent to the workstation.
                    Byte[] bur = buf.ToArray();
                    myLogs.addLogEntry("Unable to process Image processing workstation packet : " + TableTools.toString(bur, bur.Length), 1);
                }
            }
            else
            {
                myLogs.addLogEntry("Unable to communicate with the Workstation, that uses protocol v" + remoteHostProtocolRevision, 6);
                // The refusal uses a fixed sub-type of 1, not the sub-type of the refused packet.
                myWorkstationConnection.SendToWS(getAcknowledgementPacket(1, 1));
            }
        }

        /// <summary>
        /// Each result is sent only when its subscription flag is set and the nullable holds a
        /// value; a null argument means that result is not reported.
        /// </summary>
        public void sendSetPositionResult(bool? tableHasFailed, bool? geneHasFailed)
        {
            // mount a set packet with the two last set request results

            if (myForwardingInfos.hasToForwardTablePresetsResults && tableHasFailed.HasValue)
            {
                // forward the preset failed boolean
                if (!Convert.ToBoolean(tableHasFailed))
                {
                    // reached is the inverse of the failure flag, so false (no failure) sends
                    // payload 0 and true sends 1.
                    SetWSPacket tablePresetResult = getTablePresetResultPacket(true);
                    sendSETPacket(tablePresetResult.getBytes(), tablePresetResult.getRequiredAnswers(), true);
                }
                else
                {
                    SetWSPacket tablePresetResult = getTablePresetResultPacket(false);
                    sendSETPacket(tablePresetResult.getBytes(), tablePresetResult.getRequiredAnswers(), true);
                }
            }

            if (myForwardingInfos.hasToForwardGeneratorPresetsResults && geneHasFailed.HasValue)
            {
                // forward the preset failed boolean
                if (!Convert.ToBoolean(geneHasFailed))
                {
                    SetWSPacket genePresetResult = getGenePresetResultPacket(true);
                    sendSETPacket(genePresetResult.getBytes(), genePresetResult.getRequiredAnswers(), true);
                }
                else
                {
                    SetWSPacket genePresetResult = getGenePresetResultPacket(false);
                    sendSETPacket(genePresetResult.getBytes(), genePresetResult.getRequiredAnswers(), true);
                }
            }
        }

        /// <summary>
        /// Stops any pending ack timer under the lock, then restarts the socket; the waiting flag
        /// and queue are left for socketClosed to handle.
        /// </summary>
        public void closeCommunications()
        {
            lock (atomicSendings)
            {
                if (myAckTimer.Enabled)
                {
                    myAckTimer.Stop();
                }
            }
            if (myWorkstationConnection != null)
            {
                if (myApp.WSSocketVerboseMessages)
                {
                    Console.WriteLine("Restarting from WS protocol...");
                }
                // Without an attached socket, only workstation type 3 gets a disconnected
                // notification instead.
                myWorkstationConnection.restartSocket();
            }
            else
            {
                // ugly to add that here but ... 
                if (myApp.settings.workstationType == 3)
                {
                    // Reports the hardware as disconnected for workstation type 3 when no socket
                    // has been attached yet.
                    if (HardwareConnectionChanged != null)
                    {
                        HardwareConnectionChanged(this, new BoolEventArgs(false));
                    }
                }
            }
        }

        /// <summary>
        /// ID 103 sub-type 1 with one payload byte: 0 when the preset was reached, 1 when not.
        /// </summary>
        private static SetWSPacket getTablePresetResultPacket(Boolean reached)
        {
            SetWSPacket tablePresetResult = new SetWSPacket(103, 1); // reached == 0
            if (reached)
            {
                tablePresetResult.Add(0, 1);
            }
            else
            {
                tablePresetResult.Add(1, 1);
            }

            return tablePresetResult;
        }

        /// <summary>
        /// Same layout as getTablePresetResultPacket but with ID 104 for the generator preset.
        /// </summary>
        private static SetWSPacket getGenePresetResultPacket(Boolean reached)
        {
            SetWSPacket genePresetResult = new SetWSPacket(104, 1); // reached == 0
            if (reached)
            {
                genePresetResult.Add(0, 1);
            }
            else
            {
                genePresetResult.Add(1, 1);
            }

            return genePresetResult;
        }

        /// <summary>
        /// Empty ID 5 sub-type 0 packet, sent through the queue; no subscription flag gates it.
        /// </summary>
        public void sendGetIRM()
        {
            SetWSPacket datap = new SetWSPacket(5, 0);
            sendSETPacket(datap.getBytes(), datap.getRequiredAnswers(), true);
        }

        /// <summary>
        /// Empty ID 101 sub-type 0 packet, sent through the queue; the reply arrives as an ID 101
        /// packet handled in newPacketReceived.
        /// </summary>
        public void sendGetExposuresAllowed()
        {
            SetWSPacket datap = new SetWSPacket(101, 0);
            sendSETPacket(datap.getBytes(), datap.getRequiredAnswers(), true);
        }

        /// <summary>
        /// Encodes flips as 0 none, 1 horizontal only, 2 vertical only, 3 both, checked in that
        /// order so the fall-through is the no-flip case.
        /// </summary>
        private static byte getImageFlipsData(ImageFlips flips)
        {
            if (flips.horizontalInversion && flips.verticalInversion)
            {
                return 3;
            }
            if (flips.horizontalInversion && !flips.verticalInversion)
            {
                return 1;
            }
            if (!flips.horizontalInversion && flips.verticalInversion)
            {
                return 2;
            }

            return 0; //if (!flips.horizontalInversion && !flips.verticalInversion)
        }

        /// <summary>
        /// Returns true only when flips forwarding is subscribed and the packet went out at once;
        /// false covers both unsubscribed and queued or dropped packets.
        /// </summary>
        public bool IRMChanged(ImageFlips flips)
        {
            bool ok = false;
            if (myForwardingInfos.hasToForwardFlips)
            {
                SetWSPacket datap = new SetWSPacket(5, 2);
                datap.Add(getImageFlipsData(flips), 1);
                ok = sendSETPacket(datap.getBytes(), datap.getRequiredAnswers(), true);
            }

            return ok;
        }

        /// <summary>
        /// Only in multi-console mode 2 are the flags replaced, and then by the caller's object
        /// itself, so later changes made to it by the caller show here too.
        /// </summary>
        public void setSubscriptions(WSForwardingInfos infos)
        {
            if (myApp.settings.multiconsoleMode == 2)
            {
                myForwardingInfos = infos;
            }
        }

        /// <summary>
        /// ID 4 sub-type 2 with payload 0, sent only when LIH forwarding is subscribed.
        /// </summary>
        public void saveLIH()
        {
            if (myForwardingInfos.hasToForwardLIH)
            {
                SetWSPacket datap = new SetWSPacket(4, 2);
                datap.Add(0, 1);
                sendSETPacket(datap.getBytes(), datap.getRequiredAnswers(), true);
            }
        }

        /// <summary>
        /// Sends kV, mA, ms and mAs (in that order, not the parameter order) times 10 as 3-byte
        /// values, then the DAP converted with PlatinumTools.ConvertToUnit; only when post-exposure
        /// forwarding is subscribed.
        /// </summary>
        public void sendLastExposureParameters(double kv, double mA, double mAs, double ms, DoseValue DAPLastExposure)
        {
            if (myForwardingInfos.hasToForwardPostExposureSettings)
            {
                int DAPReceived = PlatinumTools.ConvertToUnit(DAPLastExposure, Units.Instance.cm2, Units.Instance.mGy);
                SetWSPacket datap = new SetWSPacket(9, 1);
                // Scaling keeps one decimal: 70.5 kV gives 705; Convert.ToInt32 rounds midpoints
                // to even, so 0.25 times 10 (2.5) gives 2.
                datap.Add(Convert.ToInt32(kv * 10), 3);
                datap.Add(Convert.ToInt32(mA * 10), 3);
                datap.Add(Convert.ToInt32(ms * 10), 3);
                datap.Add(Convert.ToInt32(mAs * 10), 3);
                datap.Add(DAPReceived, 3);

                sendSETPacket(datap.getBytes(), datap.getRequiredAnswers(), true);
            }
        }

        /// <summary>
        /// Sub-type 0 packet written straight to the socket, so it skips the subscription check,
        /// queue and ack timer.
        /// </summary>
        public void sendLastDetectorInformation(bool wireless)
        {
            SetWSPacket detectorInformation = new SetWSPacket(11, 0); //sent to workstation : "Are you detector ready ?"
            detectorInformation.Add(Convert.ToByte(wireless), 1);  // 0 : wired detector used; 1 : wireless detector used
            myWorkstationConnection.SendToWS(detectorInformation.getBytes());
        }

        /// <summary>
        /// Sub-type 0 variant written straight to the socket without subscription check or ack
        /// timer; exposure time is scaled by 10 into 3 bytes, e.g. 0.12 gives 1.2, rounded to 1.
        /// </summary>
        public void sendLastGeneratorInformation(Double exposureTime, Byte generatorStatus, bool prepPressed)
        {
            SetWSPacket generatorInformation = new SetWSPacket(10, 0); // sent to workstation "tables are ready" : replaces protocol 4
            generatorInformation.Add(generatorStatus, 1);  // 0 : Please wait ...; 1 : Prep pressed; 2 : Exposure running; 3 : Exposure failed
            generatorInformation.Add(Convert.ToInt32(exposureTime * 10), 3);
            generatorInformation.Add(Convert.ToByte(prepPressed), 1);
            myWorkstationConnection.SendToWS(generatorInformation.getBytes());
        }

        /// <summary>
        /// Same payload as sendLastGeneratorInformation but sub-type 1, gated by the
        /// generator-infos subscription and sent through the queue.
        /// </summary>
        public void sendGeneratorInformation(Double exposureTime, Byte generatorStatus, bool prepPressed)
        {
            if (myForwardingInfos.hasToForwardGeneratorInfos)
            {
                SetWSPacket generatorInformation = new SetWSPacket(10, 1);
                generatorInformation.Add(generatorStatus, 1);  // 0 : Please wait ...; 1 : Prep pressed; 2 : Exposure running; 3 : Exposure failed
                generatorInformation.Add(Convert.ToInt32(exposureTime * 10), 3);
                generatorInformation.Add(Convert.ToByte(prepPressed), 1);

                sendSETPacket(generatorInformation.getBytes(), generatorInformation.getRequiredAnswers(), true);
            }
        }

        /// <summary>
        /// Sub-type 1 detector packet, gated by the detector-selection subscription and sent
        /// through the queue.
        /// </summary>
        public void selectWirelessDetector(bool wireless)
        {
            if (myForwardingInfos.hasToForwardDetectorSelection)
            {
                SetWSPacket detectorUsed = new SetWSPacket(11, 1); //sent to workstation : "Are you detector ready ?"
                detectorUsed.Add(Convert.ToByte(wireless), 1);  // 0 : wired detector used; 1 : wireless detector used

                sendSETPacket(detectorUsed.getBytes(), detectorUsed.getRequiredAnswers(), true);
            }
        }

        /// <summary>
        /// ID 105 sub-type 1 with a single 0 byte, sent only when database update forwarding is
        /// subscribed.
        /// </summary>
        public void sendDatabaseChangedEvent()
        {
            if (myForwardingInfos.hasToForwardDatabaseUpdateQuery)
            {
                SetWSPacket associationNeedsToBeDone = new SetWSPacket(105, 1); // 0
                associationNeedsToBeDone.Add(0, 1);

                sendSETPacket(associationNeedsToBeDone.getBytes(), associationNeedsToBeDone.getRequiredAnswers(), true);
            }
        }

        /// <summary>
        /// Sends the error text as bytes from TableTools.toBytes with a ';' terminator, matching
        /// the way getStrings splits strings on the receiving side.
        /// </summary>
        public void sendGeneratorErrorMessage(string error)
        {
            if (myForwardingInfos.hasToForwardGeneratorErrors)
            {
                SetWSPacket generatorError = new SetWSPacket(102, 1);
                var lst = new LinkedList<Byte>(TableTools.toBytes(error));
                lst.AddLast(Convert.ToByte(';'));
                generatorError.Add(lst.ToArray());
                
                sendSETPacket(generatorError.getBytes(), generatorError.getRequiredAnswers(), true);
            }
        }

        /// <summary>
        /// Sends at once when nothing is pending, starting the ack timer if answers are expected;
        /// otherwise queues the packet (when enqueue is set and the queue holds fewer than five) or
        /// drops it. Returns true only for an immediate send.
        /// </summary>
        public bool sendSETPacket(Byte[] b, HashSet<RequiredAnswer> answerTypes, bool enqueue)
        {
            bool sent = false;

            lock (atomicSendings)
            {
                // With enqueue false the packet is discarded here without a log entry, and false
                // is returned.
                if (waitingForWSAvailability)
                {
                    // queue the packet to send later !
                    if (enqueue && toSendWhenAvailable.Count() < maxQueueSize)
                    {
                        WSPacket q = new WSPacket(b, answerTypes);
                        toSendWhenAvailable.Enqueue(q);
                    }
                    else if (enqueue && toSendWhenAvailable.Count() >= maxQueueSize)
                    {
                        string buf = TableTools.toString(b, b.Count());
                        myLogs.addLogEntry("PlatinumView is unable to send to the WS. Packet will be ignored : " + buf, 1);
                        myLogs.writeWorkstationTrace("IGNORED : WS received  | " + DateTime.Now.ToString("HH:mm:ss.fff") + " | " + buf);
                    }
                }
                else
                {
                    // we can send it now !
                    if (answerTypes != null)
                    {
                        // Started before the write so the waiting flag is already set if the
                        // answer comes back quickly on another thread.
                        startAckTimer(b, answerTypes);
                    }

                    myWorkstationConnection.SendToWS(b);
                    sent = true;
                }
            }

            // A queued packet returns false even though it will be sent later by WSIsAvailable.
            return sent;
        }

        /// <summary>
        /// Copies the 3-byte header and exactly the declared payload: {7,1,2,a,b,x} gives
        /// {7,1,2,a,b}; an array shorter than the declared length throws IndexOutOfRangeException.
        /// </summary>
        public static LinkedList<byte> getOriginalBytes(byte[] original)
        {
            LinkedList<byte> retVal = new LinkedList<byte>();
            retVal.AddLast(original[0]);
            retVal.AddLast(original[1]);
            byte datalength = original[2];
            retVal.AddLast(datalength);
            for (int i = 3; i < datalength + 3; i++)
            {
                retVal.AddLast(original[i]);
            }
            return retVal;
        }

        /// <summary>
        /// True when any required answer matches ID (byte 0), sub-type (byte 1) and, if it names a
        /// value, payload byte 3; e.g. ID 100, type 1, data 0 matches {100,1,1,0}. A null set gives
        /// false, and index 3 is read only when a value is required.
        /// </summary>
        public static bool isNeededPacketReceived(HashSet<RequiredAnswer> waitingForAnswer, byte[] original)
        {
            if (waitingForAnswer == null) return false;
            foreach (RequiredAnswer req in waitingForAnswer)
            {
                // all informations are good : checking the value
                if (req.requiredID == original[0] && req.requiredType == original[1] && (req.data == null || req.data == original[3]))
                {
                    return true;
                }
            }

            return false;
        }

        #endregion

        #region private outter functions
        /// <summary>
        /// Turns a distant console error into a user-facing WSError with code ET101 and the
        /// translated text.
        /// </summary>
        private void distantConsoleCommunicationError(object sender, EventArgs e)
        {
            if (WSError != null)
            {
                WSError(this, new StringEventArgs("ET101 : " + myApp.myLanguageSettings.traductions.distantConsoleCommunicationError));
            }
        }

        // called when hardware connection is changed
        private void hardwareConnectionChanged(object sender, BoolEventArgs e)
        {
            // Relays the socket's hardware state unchanged, with this object as sender.
            if (HardwareConnectionChanged != null)
            {
                HardwareConnectionChanged(this, e);
            }
        }

        /// <summary>
        /// Releases the send path after a timeout without clearing toSendIfTimerFails or the queue;
        /// queued packets wait for the next answer.
        /// </summary>
        private void reinitSynchroneMechanism()
        {
            lock (atomicSendings)
            {
                nbAckTimerEnded = 0;// 'starts at 0 === no timer has ended
                waitingForWSAvailability = false;
            }
        }
        #endregion

        #region ack timer function callback
        /// <summary>
        /// Called by the socket on an answer: clears waiting, stops the timer, resets the timeout
        /// count, then sends exactly one queued packet, restarting the timer if it expects answers.
        /// </summary>
        private void WSIsAvailable(object sender, EventArgs e)
        {
            lock (atomicSendings)
            {
                waitingForWSAvailability = false;
                if (myAckTimer.Enabled)
                {
                    myAckTimer.Stop();
                }

                // some timers may have ended but their event queue was too long => events from all these timers were called and the counter is wrong => reinit it to 0
                nbAckTimerEnded = 0;

                // A queued packet without expected answers leaves waiting false, so the rest of
                // the queue stays until the next answer while new packets are sent directly.
                if (myWorkstationConnection != null && toSendWhenAvailable.Count() > 0)
                {
                    // send next thingy
                    WSPacket req = toSendWhenAvailable.Dequeue();
                    if (req.myWaitedAnswerType != null)
                    {
                        startAckTimer(req.myToSendCmd, req.myWaitedAnswerType);
                    }
                    myWorkstationConnection.SendToWS(req.myToSendCmd);
                }
            }

            // Raised outside the lock so handlers can call sendSETPacket without blocking on
            // atomicSendings.
            if (AnswerReceived != null)
            {
                AnswerReceived(this, new EventArgs());
            }
        }

        /// <summary>
        /// Marks the send path busy and stores the packet for resends; the socket is told which
        /// answers to watch for so it can raise AnswerReceived.
        /// </summary>
        private void startAckTimer(Byte[] pack, HashSet<RequiredAnswer> required)
        {
            lock (atomicSendings)
            {
                waitingForWSAvailability = true;
                toSendIfTimerFails = pack;
                if (myWorkstationConnection != null && required != null)
                {
                    // Skipped when the socket is not attached or no answers are required, though
                    // the timer is still started.
                    myWorkstationConnection.waitingFor(required);
                }

                // A timer already running is not restarted, only logged, while the stored packet
                // is still replaced by the new one.
                if (!myAckTimer.Enabled)
                {
                    myAckTimer.Start();
                }
                else
                {
                    myLogs.addLogEntry("pb de ack timer WS", 1);
                }
            }
        }
        #endregion

        #region ack timer function callback
        /// <summary>
        /// Each elapse counts one timeout: counts 1 to 3 log, restart the timer and resend the
        /// pending packet; the fourth logs, reinitialises and raises WSError with code ET98. The
        /// counter is incremented outside the lock.
        /// </summary>
        private void ackTimerEnded(object sender, EventArgs e)
        {
            try
            {
                nbAckTimerEnded++;
                // With 500 ms per attempt, the error is raised about 2 s after the first send if
                // no answer came, after three resends.
                if (nbAckTimerEnded > 3)
                {
                    // considers WS is dead
                    lock (atomicSendings)
                    {
                        if (toSendIfTimerFails != null)
                        {
                            myLogs.addLogEntry("No WS answer received to : " + TableTools.toString(toSendIfTimerFails, toSendIfTimerFails.Count()) + " - Sending an error to the user", 1);
                        }
                        else
                        {
                            myLogs.addLogEntry("No WS answer received - Sending an error to the user", 1);
                        }
                    }

                    // Called outside the lock above; it takes atomicSendings itself.
                    reinitSynchroneMechanism();
                    if (WSError != null)
                    {
                        WSError(this, new StringEventArgs("ET98 : " + myApp.myLanguageSettings.traductions.belvevexNotResponding));
                    }
                }
                else
                {
                    lock (atomicSendings)
                    {
                        if (toSendIfTimerFails != null)
                        {
                            myLogs.addLogEntry("WS Ack timer ended - waiting an answer to : " + TableTools.toString(toSendIfTimerFails, toSendIfTimerFails.Count()), 1);

                            // Restarted before the resend so a reply arriving immediately finds
                            // the timer running and stops it in WSIsAvailable.
                            myAckTimer.Start();

                            if (myWorkstationConnection != null)
                            {
                                myWorkstationConnection.SendToWS(toSendIfTimerFails);
                            }
                        }
                        else
                        {
                            myLogs.addLogEntry("WS Ack timer ended, command is lost and will not be asked again", 1);
                            // The pending packet is null after socketClosed, so there is nothing
                            // to resend and the send path is released instead.
                            reinitSynchroneMechanism();// else there might be a desynchro
                        }
                    }
                }
            }
            catch (Exception g)
            {
                myLogs.addLogEntry("Ack timer ended, and encountered a problem - " + PlatinumTools.getEntireExceptionMessage(g), 1);
            }
        }
        #endregion

        #region ack timer function callback
        //function called when the socket is closed : imageProcessingDependance resolution is done in other file
        private void socketClosed(object sender, BoolEventArgs e)
        {
            // On socket close the timer is stopped and the pending packet forgotten; the queue and
            // the timeout count are left as they are.
            lock (atomicSendings)
            {
                if (myAckTimer.Enabled)
                {
                    myAckTimer.Stop();
                }
                waitingForWSAvailability = false;
                toSendIfTimerFails = null;
            }
        }
        #endregion

        /// <summary>
        /// Ping with sub-type 1 and data 0, the combination the ID 200 handler acknowledges.
        /// </summary>
        public static byte[] getPingPacket()
        {
            return new byte[] { 200, 1, 1, 0};
        }

        /// <summary>
        /// ID 100 reply echoing the handled sub-type; data 0 acknowledges, 1 refuses, as used
        /// throughout newPacketReceived.
        /// </summary>
        public static byte[] getAcknowledgementPacket(byte type, byte data)
        {
            return new byte[] { 100, type, 1, data};
        }

        #region deal with dispose
        /// <summary>
        /// Only the explicit Dispose path releases the timer; the finalizer path touches no managed
        /// objects. Failures are logged, not rethrown.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    // dispose managed ressources if any ...
                    if (myAckTimer != null)
                    {
                        myAckTimer.Dispose();
                    }
                }
            }
            catch (Exception e)
            {
                Logs.Instance.addLogEntry("Unable to dispose (RennotoProtocolImplementation) - " + PlatinumTools.getEntireExceptionMessage(e), 1);
            }
        }

        // use C# destructor syntax for finalization code.
        ~RennotoProtocolImplementation()
        {
            // simply call Dispose(false).
            Dispose(false);
        }

        /// <summary>
        /// Standard dispose pattern: managed cleanup, then finalization suppressed since nothing is
        /// left for the finalizer.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
