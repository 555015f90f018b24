
/*
 * Simulates the joystick device inside the process. Write takes an outgoing frame, drops its 6
 * leading and 2 trailing bytes and passes the payload to processMessage. processMessage either
 * runs registered substitute answers or builds a reply, which sendContent frames, checksums and
 * queues for ReadByte. The reply to a Q1 query is read from a CommandsPosition snapshot that the
 * keyboard handlers and setMovePressed replace under the joyEmulation lock. Everything runs
 * synchronously, so a reply is already queued when Write returns. prepSent, exposureSent and
 * scopySent pass press and release transitions on to GeneratorService.
 */
using System.Management;
using System.Collections.Generic;
using System;
using System.Linq;
using System.IO.Ports;
using System.Windows;
using System.Windows.Input;

namespace PlatinumView
{
    /* Class to simulate the joysticks device - singleton */
    public class JoysticksSimulator2
    {
        #region Locker
        /// <summary>
        /// Guards only the creation of the singleton in Instance. It is separate from processLock
        /// and joyEmulation.
        /// </summary>
        static object locker = new object();
        #endregion

        /// <summary>
        /// Raised from KeyboardPress when Right Shift is pressed. The add and remove accessors
        /// simply combine delegates on this backing field.
        /// </summary>
        private SwitchJoysticksSimulationStatusHandler switchJoysticksSimulationStatus;
        public event SwitchJoysticksSimulationStatusHandler SwitchJoysticksSimulationStatus
        {
            add { switchJoysticksSimulationStatus += value; }
            remove { switchJoysticksSimulationStatus -= value; }
        }
        /// <summary>
        /// Raised with every payload that reaches processMessage, before any substitute answer or
        /// built reply is handled.
        /// </summary>
        private NewPacketReceivedEventHandler newPacketReceivedEvent;
        public event NewPacketReceivedEventHandler NewPacketReceivedEvent
        {
            add { newPacketReceivedEvent += value; }
            remove { newPacketReceivedEvent -= value; }
        }

        /// <summary>
        /// Maps a predicate on an incoming payload to a callback. processMessage runs the callback
        /// of every key that matches, and any match stops the built reply.
        /// </summary>
        private Dictionary<ConditionEvaluation, Refresh> myAutomaticAnswersMap = new Dictionary<ConditionEvaluation, Refresh>();
        /// <summary>
        /// When true, processMessage builds no reply of its own, so only substitute answers react
        /// to incoming payloads.
        /// </summary>
        private bool isLazy = false;

        /// <summary>
        /// Guards myLastJoysticksEmulationCommand, so a Q1 reply never reads a snapshot while a
        /// keyboard handler is replacing it.
        /// </summary>
        private object joyEmulation = new object();
        /// <summary>
        /// Always replaced by a modified clone rather than edited in place, so a snapshot being
        /// serialized for Q1 cannot change halfway.
        /// </summary>
        private CommandsPosition myLastJoysticksEmulationCommand;

        /// <summary>
        /// Selects which joystick (1 to 4) the arrow, D, C, NumPad0 and Right Ctrl keys act on. The
        /// numpad keys 1 to 4 set it.
        /// </summary>
        ushort emulatedJoystick = 1;
        /// <summary>
        /// Axis byte values for centred, pushed up or right, and pushed down or left. They sit
        /// symmetrically at 94 either side of 122 (122 - 28 = 94, 216 - 122 = 94).
        /// </summary>
        public byte stopValue = 122;
        public byte increaseValue = 216;
        public byte decreaseValue = 28;

        /// <summary>
        /// Flags that make the generator calls edge-triggered: a repeated press or release does not
        /// call GeneratorService again.
        /// </summary>
        private bool generatorExposureSimulated = false;
        private bool generatorPrepSimulated = false;

        private bool generatorScopySimulated = false;

        /// <summary>
        /// Computes the 2-byte checksum that addCRC appends to every outgoing frame.
        /// </summary>
        private CRC crc = new CRC(InitialCrcValue.NonZero2);

        /* Singleton pattern */
        private static JoysticksSimulator2 instance = null;
        /// <summary>
        /// Double-checked lock: the outer null test skips locking once the instance exists, and the
        /// inner test stops two threads that both waited on the lock from each creating an
        /// instance.
        /// </summary>
        public static JoysticksSimulator2 Instance
        {
            get
            {
                if (instance == null)
                    lock (locker)
                    {
                        if (instance == null)
                            instance = new JoysticksSimulator2();
                    }
                return instance;
            }
        }

        /// <summary>
        /// Guards bytesToSend and BytesToRead together, so the counter always matches the queue
        /// length between calls.
        /// </summary>
        static object processLock = new object();
        /// <summary>
        /// Number of reply bytes waiting. ReadByte dequeues without checking, so callers must read
        /// only while this is above zero.
        /// </summary>
        public int BytesToRead = 0;
        private Queue<byte> bytesToSend = new Queue<byte>();
        bool dontAnswer = false;

        /// <summary>
        /// Starts from a neutral state with all listed axes at stopValue and all listed buttons
        /// released.
        /// </summary>
        private JoysticksSimulator2()
        {
            myLastJoysticksEmulationCommand = getEmptyJogsCommands();
        }

        /// <summary>
        /// Switches off built replies but leaves substitute answers in force.
        /// </summary>
        public void setLazy(bool lazy)
        {
            isLazy = lazy;
        }
        /// <summary>
        /// Replaces the map instead of clearing it.
        /// </summary>
        public void resetSubstituteAnswers()
        {
            myAutomaticAnswersMap = new Dictionary<ConditionEvaluation, Refresh>();
        }
        /// <summary>
        /// Dictionary.Add throws if the same delegate instance is registered twice.
        /// </summary>
        public void addSubstituteAnswer(ConditionEvaluation key, Refresh val)
        {
            myAutomaticAnswersMap.Add(key, val);
        }
        public delegate void SwitchJoysticksSimulationStatusHandler(object sender, EventArgs e);

        public delegate void NewPacketReceivedEventHandler(object sender, ObjectEventArgs<LinkedList<byte>> e);
        
        /// <summary>
        /// Takes a complete frame and processes only its payload, skipping the first 6 bytes and
        /// the last 2. For example, count 12 gives a 4-byte payload at indices 6 to 9. count must
        /// be at least 8, or the array size below is negative and the allocation throws. Always
        /// returns 0.
        /// </summary>
        public int Write(byte[] toWrite, int count)
        {
            byte[] tempData = new byte[count - 8];
            if (count >= Int32.MinValue + 2)
            {
                int tempCount = 0;
                // Copies indices 6 through count - 3 into tempData, which has exactly count - 8
                // slots.
                for (int i = 6; i < count - 2; i++)
                {
                    tempData[tempCount] = toWrite[i];
                    tempCount++;
                }
            }

            // The payload is handled synchronously, so any reply is in the queue before Write
            // returns.
            if (!dontAnswer)
            {
                processMessage(new LinkedList<byte>(tempData));
            }

            return 0;
        }


        /// <summary>
        /// Returns the oldest queued reply byte and decrements BytesToRead under the same lock used
        /// when queuing. Queue.Dequeue throws on an empty queue.
        /// </summary>
        public int ReadByte()
        {
            lock (processLock)
            {
                int toto = bytesToSend.Dequeue();
                BytesToRead--;
                return toto;
            }
        }
        
        /// <summary>
        /// A predicate on an incoming payload, paired with a Refresh callback in the
        /// substitute-answer map.
        /// </summary>
        public delegate bool ConditionEvaluation(LinkedList<byte> packet);
        public delegate void Refresh();

        /// <summary>
        /// Notifies listeners first, then lets substitute answers take the payload. If none matched
        /// and the simulator is not lazy, it replies based on the first two payload bytes read as
        /// ASCII characters. Any exception, including one thrown by a callback or by a payload
        /// shorter than two bytes, is caught and written to the console.
        /// </summary>
        private void processMessage(LinkedList<byte> message)
        {
            try
            {
                // The event fires even for payloads that a substitute answer or the lazy flag
                // later suppresses.
                if (newPacketReceivedEvent != null)
                    newPacketReceivedEvent(this, new ObjectEventArgs<LinkedList<byte>>(message));

                bool isRealData = true;
                // Every matching condition runs its callback, not just the first one, and any
                // single match is enough to suppress the built reply.
                foreach (ConditionEvaluation condition in myAutomaticAnswersMap.Keys)
                    if (condition(message))
                    {
                        Refresh refresh;
                        // The lookup uses the same delegate instance taken from Keys, so it always
                        // succeeds.
                        myAutomaticAnswersMap.TryGetValue(condition, out refresh);
                        refresh();
                        isRealData = false;
                    }
                if (!isLazy)
                    if (isRealData)
                    {
                        // Builds the command from the first two payload bytes, e.g. bytes 0x51
                        // 0x31 give "Q1".
                        string commandString = ((char)message.ElementAt(0)) + "" + ((char)message.ElementAt(1));
                        if (commandString.Equals("Q1"))
                        {
                            // Holds the snapshot lock for the whole build, so every field comes
                            // from the same CommandsPosition.
                            lock (joyEmulation)
                            {
                                LinkedList<byte> toSend = new LinkedList<byte>();
                                toSend.AddLast(TableTools.toParsedByte(("00000000")));
                                toSend.AddLast(TableTools.toParsedByte(("00000000")));
                                // Each bool becomes "1" or "0" through Convert.ToByte, and the
                                // pieces are joined into an eight-character bit string. The
                                // dead-man flags go in the order J4, J3, J2, J1, followed by four
                                // zeros. For example, only J1_DM set gives "00010000".
                                toSend.AddLast(TableTools.toParsedByte((Convert.ToByte(myLastJoysticksEmulationCommand.J4_DM) + "" + Convert.ToByte(myLastJoysticksEmulationCommand.J3_DM) + "" + Convert.ToByte(myLastJoysticksEmulationCommand.J2_DM) + "" + Convert.ToByte(myLastJoysticksEmulationCommand.J1_DM) + "" + "0000")));

                                // Bit string in this order: centre tube, two zeros, LIH, micro,
                                // collimator max, med, min. For example, only colMinPressed set
                                // gives "00000001".
                                toSend.AddLast(TableTools.toParsedByte((Convert.ToByte(myLastJoysticksEmulationCommand.centerTubePressed) + "" + "00" + Convert.ToByte(myLastJoysticksEmulationCommand.LIHPressed) + "" + Convert.ToByte(myLastJoysticksEmulationCommand.microPressed) + "" + Convert.ToByte(myLastJoysticksEmulationCommand.colMaxPressed) + "" + Convert.ToByte(myLastJoysticksEmulationCommand.colMedPressed) + "" + Convert.ToByte(myLastJoysticksEmulationCommand.colMinPressed))));
                                // Bit string in this order: two zeros, centre panel, centre
                                // tilting, move, scopy, prep, rad. For example, prep and rad
                                // pressed give "00000011".
                                toSend.AddLast(TableTools.toParsedByte("00" + Convert.ToByte(myLastJoysticksEmulationCommand.centerPanelPressed) + "" + Convert.ToByte(myLastJoysticksEmulationCommand.centerTiltingPressed) + "" + Convert.ToByte(myLastJoysticksEmulationCommand.movePressed) + "" + Convert.ToByte(myLastJoysticksEmulationCommand.scopyPressed) + "" + Convert.ToByte(myLastJoysticksEmulationCommand.prepPressed) + "" + Convert.ToByte(myLastJoysticksEmulationCommand.radPressed)));
                                toSend.AddLast(TableTools.toParsedByte(("00000000")));
                                toSend.AddLast(TableTools.toParsedByte(("00000000")));

                                // Eight raw axis bytes follow, x then y for joysticks 1 to 4, for
                                // a 15-byte payload in all. J3z and the compressor flags are not
                                // part of this reply.
                                toSend.AddLast(Convert.ToByte(myLastJoysticksEmulationCommand.J1x));
                                toSend.AddLast(Convert.ToByte(myLastJoysticksEmulationCommand.J1y));
                                toSend.AddLast(Convert.ToByte(myLastJoysticksEmulationCommand.J2x));
                                toSend.AddLast(Convert.ToByte(myLastJoysticksEmulationCommand.J2y));
                                toSend.AddLast(Convert.ToByte(myLastJoysticksEmulationCommand.J3x));
                                toSend.AddLast(Convert.ToByte(myLastJoysticksEmulationCommand.J3y));
                                toSend.AddLast(Convert.ToByte(myLastJoysticksEmulationCommand.J4x));
                                toSend.AddLast(Convert.ToByte(myLastJoysticksEmulationCommand.J4y));
                                sendContent(toSend);
                            }
                        }
                        else if (commandString.Equals("QV"))
                        {
                            // The QV reply is the two bytes 0 and 1.
                            LinkedList<byte> toSend = new LinkedList<byte>();
                            toSend.AddLast((byte)0);
                            toSend.AddLast((byte)1);
                            sendContent(toSend);
                        }
                        else if (commandString.Equals("SL"))
                        {
                            // SL and SB both get the ASCII text "OK" as their payload.
                            sendText("OK");
                        }
                        else if (commandString.Equals("SB"))
                        {
                            sendText("OK");
                        }
                        else
                            Console.WriteLine("Joysticks simulator : Unknown data command");
                    }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Joysticks simulator is unable to process the message - " + PlatinumTools.getEntireExceptionMessage(ex));
            }
        }

        /// <summary>
        /// Sends each character as one byte. Convert.ToByte(char) throws for characters above 255.
        /// </summary>
        public void sendText(String msg)
        {
            LinkedList<byte> toSend = new LinkedList<byte>();
            foreach (char c in msg)
                toSend.AddLast(Convert.ToByte(c));
            sendContent(toSend);
        }
        
        /// <summary>
        /// Builds the frame in this order: header, then a length field with the value 2, then the
        /// payload, then the checksum. The length is payload size plus 8, so the 15-byte Q1 payload
        /// gives 23 and the 2-byte QV payload gives 10.
        /// </summary>
        private void sendContent(LinkedList<byte> dataAnswer)
        {
            LinkedList<byte> result = new LinkedList<byte>();
            RennotoJoysticksProtocol.addHeader(ref result);
            uint tempLength = Convert.ToUInt32(8 + dataAnswer.Count());
            RennotoJoysticksProtocol.concatene(tempLength, (ushort)2, ref result, false);
            foreach (byte b in dataAnswer)
                result.AddLast(b);

            // The checksum covers header, length and payload, so it must be computed after all of
            // them are added.
            addCRC(ref result);
            send(result.ToArray());
        }

        /// <summary>
        /// Queues every byte and bumps BytesToRead in one locked block, so a reader on another
        /// thread never sees the counter ahead of the queue.
        /// </summary>
        private void send(byte[] toSend)
        {
            lock (processLock)
            {
                foreach (byte b in toSend)
                {
                    bytesToSend.Enqueue(b);
                    BytesToRead++;
                }
            }
        }

        /// <summary>
        /// Appends the two checksum bytes in reverse of the order ComputeChecksumBytes returns
        /// them: index 1 first, then index 0.
        /// </summary>
        private void addCRC(ref LinkedList<byte> packet)
        {
            byte[] checksum = crc.ComputeChecksumBytes(packet.ToArray());
            packet.AddLast(checksum[1]);
            packet.AddLast(checksum[0]);
        }

        /// <summary>
        /// Uses the same clone-and-swap as the keyboard handlers, so a concurrent Q1 reply sees
        /// either the old or the new snapshot.
        /// </summary>
        public void setMovePressed(bool pressed)
        {
            lock (joyEmulation)
            {
                CommandsPosition currentCommand;
                currentCommand = (CommandsPosition)myLastJoysticksEmulationCommand.Clone();
                currentCommand.movePressed = pressed;

                myLastJoysticksEmulationCommand = currentCommand;
            }
        }

        /// <summary>
        /// A press starts preparation only once until it is released. A release resets the exposure
        /// sequence only if preparation had been started, and always clears the exposure flag so
        /// the next exposure needs a fresh prep.
        /// </summary>
        public void prepSent(bool sent)
        {
            if (sent)
            {
                if (!generatorPrepSimulated)
                {
                    generatorPrepSimulated = true;
                    GeneratorService.Instance.simulatePreparation();
                }
            }
            else
            {
                if (generatorPrepSimulated)
                {
                    generatorPrepSimulated = false;
                    GeneratorService.Instance.resetExposureSequence();
                }

                generatorExposureSimulated = false;
            }
        }

        /// <summary>
        /// Exposure starts only while prep is active and no exposure is running. A press without
        /// prep does nothing. A release always calls simulateGraphy(false), even if no exposure was
        /// started.
        /// </summary>
        public void exposureSent(bool sent)
        {
            if (sent)
            {
                if ((!generatorExposureSimulated) && (generatorPrepSimulated))
                {
                    generatorExposureSimulated = true;
                    GeneratorService.Instance.simulateGraphy(true);
                    return;
                }
            }
            else
            {
                generatorExposureSimulated = false;
                GeneratorService.Instance.simulateGraphy(false);
            }
        }

        /// <summary>
        /// Forwards only real transitions, so repeated presses or releases reach GeneratorService
        /// once.
        /// </summary>
        public void scopySent(bool sent)
        {
            if (sent)
            {
                if (!generatorScopySimulated)
                {
                    generatorScopySimulated = true;
                    GeneratorService.Instance.simulateScopy(sent);
                }
            }
            else
            {
                if (generatorScopySimulated)
                {
                    generatorScopySimulated = false;
                    GeneratorService.Instance.simulateScopy(sent);
                }
            }
        }

        /// <summary>
        /// Applies a key press to a clone of the current snapshot and publishes it at the end. The
        /// first if-chain handles application keys (quit, switch mode, select joystick). The second
        /// chain is independent and maps keys to buttons or axes, so a selection key changes no
        /// control.
        /// </summary>
        public void KeyboardPress(object sender, System.Windows.Input.KeyEventArgs e)
        {
            lock (joyEmulation)
            {
                CommandsPosition currentCommand;
                currentCommand = (CommandsPosition)myLastJoysticksEmulationCommand.Clone();

                // Shutdown is posted to the UI thread through PlatinumTools rather than called on
                // the calling thread.
                if (e.Key == Key.Escape)
                    PlatinumTools.UIThreadExecution(System.Windows.Threading.DispatcherPriority.Normal, new Refresh(() =>
                    {
                        System.Windows.Application.Current.Shutdown();
                    }));
                else if (e.Key == Key.RightShift)
                {
                    if (switchJoysticksSimulationStatus != null)
                        switchJoysticksSimulationStatus(this, new EventArgs());
                }
                else if (e.Key == Key.NumPad1)
                    emulatedJoystick = 1;
                else if (e.Key == Key.NumPad2)
                    emulatedJoystick = 2;
                else if (e.Key == Key.NumPad3)
                    emulatedJoystick = 3;
                else if (e.Key == Key.NumPad4)
                    emulatedJoystick = 4;

                // Axis keys act on the joystick selected by emulatedJoystick at the time of the
                // press.
                if (e.Key == Key.M)
                    currentCommand.movePressed = true;
                else if (e.Key == Key.P)
                    currentCommand.prepPressed = true;
                else if (e.Key == Key.E)
                    currentCommand.radPressed = true;
                else if (e.Key == Key.Down)
                {
                    // Down sets the y axis of the selected joystick to decreaseValue, e.g. 28 with
                    // the default fields.
                    switch (emulatedJoystick)
                    {
                        case 1: currentCommand.J1y = decreaseValue; break;
                        case 2: currentCommand.J2y = decreaseValue; break;
                        case 3: currentCommand.J3y = decreaseValue; break;
                        case 4: currentCommand.J4y = decreaseValue; break;
                    }
                }
                else if (e.Key == Key.Up)
                {
                    switch (emulatedJoystick)
                    {
                        case 1: currentCommand.J1y = increaseValue; break;
                        case 2: currentCommand.J2y = increaseValue; break;
                        case 3: currentCommand.J3y = increaseValue; break;
                        case 4: currentCommand.J4y = increaseValue; break;
                    }
                }
                else if (e.Key == Key.Right)
                {
                    switch (emulatedJoystick)
                    {
                        case 1: currentCommand.J1x = increaseValue; break;
                        case 2: currentCommand.J2x = increaseValue; break;
                        case 3: currentCommand.J3x = increaseValue; break;
                        case 4: currentCommand.J4x = increaseValue; break;
                    }
                }
                else if (e.Key == Key.Left)
                {
                    switch (emulatedJoystick)
                    {
                        case 1: currentCommand.J1x = decreaseValue; break;
                        case 2: currentCommand.J2x = decreaseValue; break;
                        case 3: currentCommand.J3x = decreaseValue; break;
                        case 4: currentCommand.J4x = decreaseValue; break;
                    }
                }
                else if (e.Key == Key.NumPad0)
                {
                    // The z axis exists only for joystick 3, so NumPad0 (+80) and Right Ctrl (-80)
                    // do nothing when another joystick is selected.
                    if (emulatedJoystick == 3)
                        currentCommand.J3z = 80;
                }
                else if (e.Key == Key.RightCtrl)
                {
                    if (emulatedJoystick == 3)
                        currentCommand.J3z = -80;
                }
                else if (e.Key == Key.Next)
                    currentCommand.compressorDownPressed = true;
                else if (e.Key == Key.Prior)
                    currentCommand.compressorUpPressed = true;
                else if (e.Key == Key.NumPad7)
                    currentCommand.colMinPressed = true;
                else if (e.Key == Key.NumPad8)
                    currentCommand.colMedPressed = true;
                else if (e.Key == Key.NumPad9)
                    currentCommand.colMaxPressed = true;
                else if (e.Key == Key.S)
                    currentCommand.scopyPressed = true;
                else if (e.Key == Key.T)
                    currentCommand.microPressed = true;
                else if (e.Key == Key.L)
                    currentCommand.LIHPressed = true;
                else if (e.Key == Key.D)
                {
                    switch (emulatedJoystick)
                    {
                        case 1: currentCommand.J1_DM = true; break;
                        case 2: currentCommand.J2_DM = true; break;
                        case 3: currentCommand.J3_DM = true; break;
                        case 4: currentCommand.J4_DM = true; break;
                    }
                }
                else if (e.Key == Key.C)
                {
                    // Each of joysticks 1 to 3 has its own centre button. With joystick 4
                    // selected, C changes nothing.
                    switch (emulatedJoystick)
                    {
                        case 1: currentCommand.centerTiltingPressed = true; break;
                        case 2: currentCommand.centerPanelPressed = true; break;
                        case 3: currentCommand.centerTubePressed = true; break;
                    }
                }

                // Publishes the modified clone in one reference assignment while still holding the
                // lock.
                myLastJoysticksEmulationCommand = currentCommand;
            }
        }
        /// <summary>
        /// Reverses KeyboardPress for the same keys on the joystick selected when the key is
        /// released. An arrow release sets the axis back to stopValue, and a z key release sets J3z
        /// to 0.
        /// </summary>
        public void KeyboardRelease(object sender, System.Windows.Input.KeyEventArgs e)
        {
            lock (joyEmulation)
            {
                CommandsPosition currentCommand;
                currentCommand = (CommandsPosition)myLastJoysticksEmulationCommand.Clone();

                // The keys handled here release buttons only. Quit, mode switch and joystick
                // selection act on press alone.
                if (e.Key == Key.M)
                    currentCommand.movePressed = false;
                else if (e.Key == Key.P)
                    currentCommand.prepPressed = false;
                else if (e.Key == Key.E)
                    currentCommand.radPressed = false;
                else if (e.Key == Key.T)
                    currentCommand.microPressed = false;
                else if (e.Key == Key.Down)
                {
                    // Down and Up both reset y to stopValue, so releasing either one centres the
                    // axis.
                    switch (emulatedJoystick)
                    {
                        case 1: currentCommand.J1y = stopValue; break;
                        case 2: currentCommand.J2y = stopValue; break;
                        case 3: currentCommand.J3y = stopValue; break;
                        case 4: currentCommand.J4y = stopValue; break;
                    }
                }
                else if (e.Key == Key.Up)
                {
                    switch (emulatedJoystick)
                    {
                        case 1: currentCommand.J1y = stopValue; break;
                        case 2: currentCommand.J2y = stopValue; break;
                        case 3: currentCommand.J3y = stopValue; break;
                        case 4: currentCommand.J4y = stopValue; break;
                    }
                }
                else if (e.Key == Key.Right)
                {
                    switch (emulatedJoystick)
                    {
                        case 1: currentCommand.J1x = stopValue; break;
                        case 2: currentCommand.J2x = stopValue; break;
                        case 3: currentCommand.J3x = stopValue; break;
                        case 4: currentCommand.J4x = stopValue; break;
                    }
                }
                else if (e.Key == Key.Left)
                {
                    switch (emulatedJoystick)
                    {
                        case 1: currentCommand.J1x = stopValue; break;
                        case 2: currentCommand.J2x = stopValue; break;
                        case 3: currentCommand.J3x = stopValue; break;
                        case 4: currentCommand.J4x = stopValue; break;
                    }
                }
                else if (e.Key == Key.NumPad0)
                {
                    // J3z returns to 0 on release, while getEmptyJogsCommands starts it at
                    // stopValue.
                    if (emulatedJoystick == 3)
                        currentCommand.J3z = 0;
                }
                else if (e.Key == Key.RightCtrl)
                {
                    if (emulatedJoystick == 3)
                        currentCommand.J3z = 0;
                }
                else if (e.Key == Key.Next)
                    currentCommand.compressorDownPressed = false;
                else if (e.Key == Key.Prior)
                    currentCommand.compressorUpPressed = false;
                else if (e.Key == Key.NumPad7)
                    currentCommand.colMinPressed = false;
                else if (e.Key == Key.NumPad8)
                    currentCommand.colMedPressed = false;
                else if (e.Key == Key.NumPad9)
                    currentCommand.colMaxPressed = false;
                else if (e.Key == Key.S)
                    currentCommand.scopyPressed = false;
                else if (e.Key == Key.L)
                    currentCommand.LIHPressed = false;
                else if (e.Key == Key.C)
                {
                    switch (emulatedJoystick)
                    {
                        case 1: currentCommand.centerTiltingPressed = false; break;
                        case 2: currentCommand.centerPanelPressed = false; break;
                        case 3: currentCommand.centerTubePressed = false; break;
                    }
                }
                else if (e.Key == Key.D)
                {
                    // Releasing D clears the dead-man flag on all four joysticks, not only the
                    // selected one.
                    currentCommand.J1_DM = false;
                    currentCommand.J2_DM = false;
                    currentCommand.J3_DM = false;
                    currentCommand.J4_DM = false;
                }

                // As in KeyboardPress, the new snapshot becomes visible only here.
                myLastJoysticksEmulationCommand = currentCommand;
            }
        }

        /// <summary>
        /// Builds the neutral starting snapshot. Fields not set here, such as J4_DM, LIHPressed and
        /// the centre flags, keep whatever CommandsPosition gives them by default.
        /// </summary>
        private CommandsPosition getEmptyJogsCommands()
        {
            CommandsPosition result = new CommandsPosition();
            
            result.colMaxPressed = false;
            result.colMedPressed = false;
            result.colMinPressed = false;
            result.compressorDownPressed = false;
            result.compressorUpPressed = false;
            result.J1_DM = false;
            result.J2_DM = false;
            result.J3_DM = false;
            result.J1x = stopValue;
            result.J1y = stopValue;
            result.J2x = stopValue;
            result.J2y = stopValue;
            result.J3x = stopValue;
            result.J3y = stopValue;
            // J3z starts at stopValue (122), unlike the 0 that KeyboardRelease sets.
            result.J3z = stopValue;
            result.J4x = stopValue;
            result.J4y = stopValue;
            result.microPressed = false;
            result.movePressed = false;
            result.prepPressed = false;
            result.radPressed = false;
            result.scopyPressed = false;
            
            return result;
        }
    }
}
