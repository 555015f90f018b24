/*
 * Talks to an X-ray generator over a serial port, or to GeneratorSimulator when simulation is
 * chosen. Each frame is text ended by character 0x03 and followed by one checksum byte. The Set
 * and ask methods only format a command string and queue it through send. A background worker
 * started by OpenCOM runs readWriteOperations: in each round of at least 10 ms it reads every
 * waiting frame, checks it and hands it to CallbackBis, then merges the queued commands into one
 * frame and writes it. Callers and the worker share the queue dataToWrite under the commandQueue
 * lock, and reads and writes on the port are serialised on RS232Lock.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using System.ComponentModel;

namespace PlatinumView
{
    /// <summary>
    /// Reached only through Instance, because the constructor is private, so every caller shares
    /// one queue, one worker and one port.
    /// </summary>
    class GeneratorSerialClass_CPI_Indico100 : GeneratorSerialClass
    {
        /*
         * This is a wrapper for the GeneratorSerialClass base class.
         * It stores overrides for the CPI Indico100's protocol.
         */

        private bool isSimulating = false;
        /// <summary>
        /// Shared simulator that takes the place of _serialPort for every read and write while
        /// isSimulating is set. The simulate methods below only forward to it.
        /// </summary>
        private GeneratorSimulator mySimulator = GeneratorSimulator.Instance;

        public delegate void CallBackSerial(String arg);
        /// <summary>
        /// Raised on the worker thread with the text of each frame whose checksum matches. The text
        /// has no 0x03 end character and no checksum byte.
        /// </summary>
        public event GeneratorSerialClass_CPI_Indico100.CallBackSerial CallbackBis;

        //Add delegate to call when COM port is closed remotely
        public delegate void CommunicationClosedHandler(Object o, EventArgs e);
        /// <summary>
        /// Raised by CloseCOM only once the worker is no longer running. This covers a closure seen
        /// while reading and a closure asked for by a caller. It fires on whichever thread makes
        /// that final call.
        /// </summary>
        public event CommunicationClosedHandler CommunicationClosed;

        //Add delegate to warn when a NAK is received from generator
        public delegate void InvalidDataReceivedHandler(Object o, EventArgs e);
        /// <summary>
        /// Raised on the worker thread when a NAK byte 0x15 arrives or when a frame's checksum does
        /// not match.
        /// </summary>
        public event InvalidDataReceivedHandler InvalidDataReceived;

        // Used as queue for i100
        private Object commandQueue = new Object();
		
        private static GeneratorSerialClass_CPI_Indico100 theInstance;

        /// <summary>
        /// When true, send drops every command unless force is passed. All the setters use the
        /// overload without force, so they return false and queue nothing. SendImmediateCommand
        /// does not go through send, so this flag does not affect it.
        /// </summary>
        public bool forbidSendings = false;

        //generator read and write thread
        private App myApp = (App)System.Windows.Application.Current;
        /// <summary>
        /// Commands waiting to be written, guarded by commandQueue. Each round the worker replaces
        /// this list with the commands it could not merge into the frame it writes.
        /// </summary>
        private LinkedList<string> dataToWrite = new LinkedList<string>();
        private BackgroundWorkerTimerChecked myGeneratorThread = null;
        /// <summary>
        /// RWRunning is true while readWriteOperations runs and decides whether CloseCOM closes now
        /// or only sets RWStopPlease. The worker checks RWStopPlease once per round, so a stop
        /// takes effect after the current read and write phases.
        /// </summary>
        private bool RWRunning = false, RWStopPlease = false;
        private Logs myLogs = Logs.Instance;
        /// <summary>
        /// Set by the worker when it starts and read by getThreadsID. It stays empty until a worker
        /// has run.
        /// </summary>
        private String myThreadID = "";

        private GeneratorSerialClass_CPI_Indico100() : base(){}
		
		public static GeneratorSerialClass_CPI_Indico100 Instance
        {
            get
            {
                // Created on first access and reused afterwards.
                if (theInstance == null)
                {
                    theInstance = new GeneratorSerialClass_CPI_Indico100();
                }
                return theInstance;
            }
        }

        //getters
        public String getThreadsID()
        {
            return "Generator (read & write) thread ID : "+myThreadID;
        } 

        /// <summary>
        /// In simulation no port is opened. The worker is started, unless one is still busy, and
        /// false is returned, which is also the result on which the port overload starts the
        /// worker. Otherwise the call goes to the port overload. The simulate flag set here also
        /// decides how later reads, writes and CloseCOM behave.
        /// </summary>
        public bool OpenCOM(ushort portNumber, bool simulate)
        {
            isSimulating = simulate;

            if (isSimulating)
            {
                // A new worker is created only when there is none or the previous one is no longer
                // busy. A repeated call therefore does not start a second reader on the same
                // source.
                if (myGeneratorThread == null || (myGeneratorThread != null && !myGeneratorThread.isBusy()))
                {
                    myGeneratorThread = new BackgroundWorkerTimerChecked(
                        5000,
                        new BackgroundWorkerTimerChecked.DoWorkDelegate(readWriteOperations),
                        new BackgroundWorkerTimerChecked.WorkEndedDelegate(readWriteOperationsEnded),
                        new BackgroundWorkerTimerChecked.CancellationDelegate((o) =>
                        {
                            myLogs.addLogEntry("Unable to start generator comm thread", EventTypes.error);
                        })
                    );
                    myGeneratorThread.start();
                }
                return false;
            }
            else
                return OpenCOM(portNumber);
        }

        /*
         * SIMULATION  START
         * SWITCHED DIRECTLY BY GENERATOR SERVICE.
         * ASSIGN VALUE THAT MUST BE RECEIVED BY GENERATOR INDICATOR
         */

        public void simulateScopy(bool start)
        {
            // The simulation methods down to simulateWorkstationChange only forward to the shared
            // simulator. What it produces reaches this class through the worker's read loop, as if
            // the generator had sent it.
            mySimulator.simulateScopy(start);
        }

        public void simulateGraphy(bool start)
        {
            mySimulator.simulateGraphy(start);
        }

        public void resetExposureSequence()
        {
            mySimulator.resetExposureSequence();
        }

        public void simulatePreparation()
        {
            mySimulator.simulatePreparation();
        }

        public void simulateLatchedError()
        {
            mySimulator.simulateLatchedError();
        }

        public void simulateWorkstationChange(ushort ws)
        {
            mySimulator.simulateWorkstationChange(ws);
        }
        /*
         * SIMULATION  END
         */

        public override bool OpenCOM(ushort portNumber)
        {
            // The worker is started only when base.OpenCOM returns false, and that same value goes
            // back to the caller. A true result leaves any existing worker as it is and starts
            // none.
            bool retval = base.OpenCOM(portNumber);

            //only one thread
            if (!retval)
            {
                if (myGeneratorThread == null || (myGeneratorThread != null && !myGeneratorThread.isBusy()))
                {
                    myGeneratorThread = new BackgroundWorkerTimerChecked(
                        5000,
                        new BackgroundWorkerTimerChecked.DoWorkDelegate(readWriteOperations),
                        new BackgroundWorkerTimerChecked.WorkEndedDelegate(readWriteOperationsEnded),
                        new BackgroundWorkerTimerChecked.CancellationDelegate((o) =>
                        {
                            myLogs.addLogEntry("Unable to start generator comm thread", EventTypes.error);
                        })
                    );
                    myGeneratorThread.start();
                }
            }

            return retval;
        }

        /// <summary>
        /// Worker body. It loops until RWStopPlease is set. Each round drains incoming frames, then
        /// writes at most one merged command, then sleeps so the round lasts at least 10 ms. The
        /// frame body and its checksum byte are read under two separate holds of RS232Lock.
        /// </summary>
        private void readWriteOperations(DoWorkEventArgs e)
        {
            RWRunning = true;
            myThreadID = "" + Thread.CurrentThread.ManagedThreadId;

            // Cleared at start so a stop request left over from an earlier worker does not end
            // this one at once.
            RWStopPlease = false;
            bool communicationClosed = false;

            DateTime currentTime;
            while (!RWStopPlease)
            {

                currentTime = DateTime.Now;

                // READ ROUTINE
                String reception = String.Empty;
                bool NAKReceived = false;
                try
                {
                    // Each pass of this loop reads one frame up to 0x03 plus its checksum byte.
                    // The loop goes on while bytes are waiting on the port or in the simulator,
                    // and it ends early once communicationClosed is set.
                    while ( ((isSimulating && mySimulator.BytesToRead > 0) || (!isSimulating && _serialPort != null && _serialPort.IsOpen && _serialPort.BytesToRead > 0)) && !communicationClosed )
                    {
                        bool lockvarticket = false;
                        try
                        {
                            // Held while the frame body is read, so a write through
                            // writeCurrentCommand, which takes the same lock, cannot interleave
                            // with it.
                            System.Threading.Monitor.Enter(RS232Lock, ref lockvarticket);

                            int getChar;
                            bool bfalse = false;
                            // ReadByte waits for the next byte, so a frame that has only partly
                            // arrived keeps this loop waiting. If the port's read timeout expires,
                            // the TimeoutException is caught by the outer handler and the partial
                            // text is dropped.
                            while (bfalse == false && !communicationClosed )
                            {
                                if (isSimulating)
                                {
                                    getChar = mySimulator.ReadByte();
                                }
                                else
                                {
                                    getChar = _serialPort.ReadByte();
                                }

                                // A NAK aborts the frame: the text read so far is dropped, no
                                // checksum byte is read, and listeners are told through
                                // InvalidDataReceived.
                                if (getChar == 0x15)
                                {
                                    NAKReceived = true;

                                    myLogs.writeGeneratorTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | R : NAK");

                                    //wrong data received - get out of the loop
                                    reception = String.Empty;

                                    //raise event
                                    if (InvalidDataReceived != null)
                                    {
                                        InvalidDataReceived(this, new EventArgs());
                                    }

                                    break;
                                }
                                // mind : "-1" is returned when end of stream is reached
                                // this means that Genware or Generator switched off  --> close communication
                                if (getChar == -1)
                                {
                                    // Because RWRunning is true here, the CloseCOM call below only
                                    // sets RWStopPlease. The port is really closed later, by
                                    // readWriteOperationsEnded after the loop ends.
                                    myLogs.addLogEntry("Com was closed by the generator, closing communications.", EventTypes.error);

                                    //close communications from this app
                                    CloseCOM();
                                    communicationClosed = true;

                                    //data might be corrupted - get out of the loop
                                    reception = String.Empty;

                                    break;
                                }
                                else
                                {
                                    // Any other byte is appended as the character with the same
                                    // code. The closing 0x03 is not kept in reception.
                                    char cAutreCar = Convert.ToChar(getChar);
                                    if (cAutreCar == Convert.ToChar(0x03))
                                    {
                                        bfalse = true;
                                        break;
                                    }
                                    else
                                    {
                                        reception += cAutreCar;
                                    }
                                }

                            }
                        }
                        finally
                        {
                            if(lockvarticket)
                                System.Threading.Monitor.Exit(RS232Lock);
                        }

                        // The checksum byte comes directly after 0x03. It is read only when the
                        // frame ended normally, not after a NAK or a closure.
                        if (!NAKReceived && !communicationClosed)
                        {
                            //Get the next byte. This is the checksum
                            bool lockreadbytelock = false;
                            int CheckSum;
                            try
                            {
                                System.Threading.Monitor.Enter(RS232Lock, ref lockreadbytelock);
                                if (isSimulating)
                                {
                                    CheckSum = mySimulator.ReadByte();
                                }
                                else
                                {
                                    CheckSum = _serialPort.ReadByte();
                                }
                                // A negative value means the stream ended, so this is handled like
                                // the -1 case above: stop request, flag set, frame dropped.
                                if (CheckSum < 0)
                                {
                                    myLogs.addLogEntry("Negative checksum received - Com was closed by the generator, closing communications...", EventTypes.error);
                                    //close communications from this app
                                    CloseCOM();
                                    communicationClosed = true;

                                    //data might be corrupted - get out of the loop
                                    reception = String.Empty;
                                }
                            }
                            finally
                            {
                                if (lockreadbytelock)
                                    System.Threading.Monitor.Exit(RS232Lock);
                            }
                            if (!communicationClosed)
                            {
                                // The checksum covers the body plus the 0x03 end character. For a
                                // body "KV" it is (75 + 86 + 3) % 256 = 164.
                                int CalculatedCheckSum = GetCheckSum(reception + Convert.ToChar(0x03));
                                // On a mismatch the frame is logged as IGNORED and CallbackBis is
                                // not raised. Only InvalidDataReceived tells listeners about it.
                                if (CheckSum != CalculatedCheckSum)
                                {
                                    if (myInterface.runningProtocolsTest)
                                    {
                                        myLogs.writeProtocolsTestResult(DateTime.Now.ToString("HH:mm:ss.fff") + " | IGNORED | R : " + reception);
                                    }
                                    else
                                    {
                                        myLogs.writeGeneratorTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | IGNORED | R : " + reception);
                                    }

                                    myLogs.addLogEntry("Wrong packet received - Bad checksum - " + reception, EventTypes.error);


                                    //raise event
                                    if (InvalidDataReceived != null)
                                    {
                                        InvalidDataReceived(this, new EventArgs());
                                    }
                                }
                                else
                                {
                                    if (myInterface.runningProtocolsTest)
                                    {
                                        myLogs.writeProtocolsTestResult(DateTime.Now.ToString("HH:mm:ss.fff") + " | R : " + reception);
                                    }
                                    else
                                    {
                                        myLogs.writeGeneratorTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | R : " + reception);
                                    }

                                    if (CallbackBis != null)
                                    {
                                        // Called on the worker thread with no lock held, so a
                                        // handler may queue new commands through the setters.
                                        // Those are picked up by this same round's write phase.
                                        CallbackBis(reception);
                                    }
                                }
                            }
                        }

                        reception = String.Empty;
                    }
                }
                catch (TimeoutException te)
                {
                    //enters here if genware is launch in parallel to generatorservice
                    myLogs.addLogEntry("Generator Service - Readbyte timed out (happens if Genware is lauched in parallel OR if no bytes had to be read) - Current Data : " + reception + " - " + PlatinumTools.getEntireExceptionMessage(te), EventTypes.error);
                }
                catch (Exception e2)
                {
                    // After either catch the round still goes on to the write phase. Frames still
                    // waiting on the port are read in the next round.
                    myLogs.addLogEntry("Generator Service - unable to read a character on RS232 : " + PlatinumTools.getEntireExceptionMessage(e2), EventTypes.error);
                }
                finally
                {
                    reception = String.Empty;
                }


                // WRITE ROUTINE
                String commandToSend = "";

                bool commandToSendisNotEmpty = false;
                bool updateNeeded = false;

                // Example for commands without "SA ": a queue DS, GR, DS gives "DS GR" and then
                // "DS GR DS". The repeated token is moved to its last place, so "GR DS" is sent
                // and the queue is left empty.
                lock (commandQueue)
                {
                    /*
                     * The queued commands are merged into a single command
                     * as long as the result stays within 98 characters.
                     * Commands that don't fit stay in the queue for the next round.
                     */
                    LinkedList<string> newdataToWrite = new LinkedList<string>();
                    foreach (string command in dataToWrite)
                    {
                        // The first non-empty queued command starts the merged frame, whatever its
                        // length. An empty command met while nothing has been taken yet is dropped
                        // rather than kept.
                        if (string.IsNullOrEmpty(commandToSend))
                        {
                            commandToSend = command;
                        }
                        else
                        {
                            //check if the two command can be concatenated
                            String toConcat = commandToSend + " " + command;

                            //if CIA
                            if (commandToSend.Contains("SA ") && toConcat.ToCharArray().Count() <= 98)
                            {
                                commandToSend = toConcat;
                            }
                            //if pas CIA
                            else if (!commandToSend.Contains("SA "))
                            {
                                // Tokens are split on spaces, and empty ones from double spaces
                                // are dropped. A command with an inner space, such as "FN 0",
                                // becomes two tokens here.
                                String[] tokens = toConcat.Split(' ');
                                LinkedList<String> tokenList = new LinkedList<string>();
                                foreach (String token in tokens)
                                {
                                    if (!String.IsNullOrEmpty(token))
                                    {
                                        // A token already present is removed and added again at
                                        // the end, so only its last occurrence remains and the
                                        // order follows the latest commands.
                                        if (tokenList.Contains(token))
                                        {
                                            tokenList.Remove(token);
                                        }

                                        tokenList.AddLast(token);
                                    }
                                }

                                toConcat = "";
                                foreach (String token in tokenList)
                                {
                                    toConcat = toConcat + token + " ";
                                }

                                //remove last character (space)
                                if (!String.IsNullOrEmpty(toConcat))
                                {
                                    // Drops the single trailing space left by the join loop above.
                                    toConcat = toConcat.Substring(0, toConcat.ToCharArray().Count() - 1);
                                }


                                // If the deduplicated text would exceed 98 characters, the
                                // incoming command is deferred to the next round. Later, shorter
                                // commands can still be merged into this round, so the write order
                                // can differ from the queue order.
                                if (toConcat.ToCharArray().Count() <= 98)
                                {
                                    commandToSend = toConcat;
                                }
                                else
                                {
                                    newdataToWrite.AddLast(command);
                                }
                            }
                            else
                            {
                                // Reached when an "SA " block is being built and appending would
                                // pass 98 characters. The command waits for a later round.
                                newdataToWrite.AddLast(command);
                            }
                        }
                    }

                    if (!String.IsNullOrEmpty(commandToSend))
                    {
                        commandToSendisNotEmpty = true;
                    }

                    // Deferred commands become the new queue. Commands queued meanwhile by other
                    // threads are not lost, because send waits on the same lock.
                    dataToWrite = new LinkedList<String>(newdataToWrite);
                }

                if (commandToSendisNotEmpty)
                {
                    //Add required output characters to create the "complete"-command
                    if (!communicationClosed)
                    {
                        // 0x03 is appended before writeCurrentCommand so it is part of the
                        // checksum computed there. If the read phase found the port closed,
                        // nothing is written, and the merged commands are not put back in the
                        // queue.
                        commandToSend += Convert.ToChar(0x03);   //character 0x03 is required by generator

                        writeCurrentCommand(commandToSend);
                    }
                }

                //wait at least 10 ms
                DateTime endTime = DateTime.Now;

                int delay_10ms = 10;
                // Example: if the round took 3 ms the worker sleeps 7 ms, and a round of 10 ms or
                // more does not sleep at all. This limits polling to about one round every 10 ms.
                TimeSpan duration = endTime.Subtract(currentTime);
                if (duration.TotalMilliseconds < delay_10ms)
                {
                    Thread.Sleep(Convert.ToInt32(delay_10ms - duration.TotalMilliseconds));
                }
            }
        }

        /// <summary>
        /// Runs when the worker ends, usually after RWStopPlease was set. RWRunning is cleared
        /// first so that the following CloseCOM really closes the port and raises
        /// CommunicationClosed, instead of only asking for a stop again.
        /// </summary>
        private void readWriteOperationsEnded(RunWorkerCompletedEventArgs e)
        {
            RWRunning = false;
            if (e.Error != null)
            {
                myLogs.addLogEntry("Generator thread ended - " + PlatinumTools.getEntireExceptionMessage(e.Error), EventTypes.error);
            }
            CloseCOM();
        }

        public override void CloseCOM()
        {
            // Two-step close: while the worker runs, only the stop flag is set and the real close
            // happens in readWriteOperationsEnded. Once the worker has stopped, the port is closed
            // (not in simulation) and CommunicationClosed is raised.
            if (!RWRunning)
            {
                if(!isSimulating)
                    base.CloseCOM();

                if (CommunicationClosed != null)
                {
                    CommunicationClosed(this, new EventArgs());
                }

            }
            else
            {
                RWStopPlease = true;
            }
        }

        // Queue Methods
        // queue les commandes à envoyer et les envoi au fur et à mesure.
        private bool send(String strBuffer)
        {
            return send(strBuffer, false, false);
        }
        /// <summary>
        /// Only queues; nothing is written here. A true result means the command was queued, not
        /// that the generator received it. sendFirst puts the command at the head, so the merge
        /// loop uses it to start the next frame.
        /// </summary>
        private bool send(String strBuffer, bool force, bool sendFirst)
        {
            // Allows forbidding requests sendings.
            bool sent = false;
            if (!forbidSendings || force)
            {
                sent = false;

                // écriture queue
                lock (commandQueue)
                {
                    if (sendFirst)
                    {
                        dataToWrite.AddFirst(strBuffer);
                    }
                    else
                    {
                        dataToWrite.AddLast(strBuffer);
                    }
                }

                sent = true;
            }

            return sent;
        }

        // Methods
        public override bool SetAPR(FluoroscopyParameters fluoro)
        {
               // NB: CPI Indico 100 generator has no preparation characteristics

            String txToWrite;
            // Builds one composite fluoroscopy command. Parts are left out by rule: FLK only when
            // ABS is 0, FLM unless ABS is 2, and FLS only for modes 2 and 4. mA and PPS are sent
            // in tenths, so mA 2.5 becomes "FLM025" and PPS 7.5 becomes "FLS075".
            txToWrite = String.Format("FLF{0:0}", Convert.ToByte(fluoro.Mode));
            txToWrite += String.Format(" FLO{0:0}", Convert.ToByte(fluoro.ABSCurve));
            txToWrite += String.Format(" FLA{0:0}", Convert.ToByte(fluoro.ABS));
            if (fluoro.ABS == 0)
                txToWrite += String.Format(" FLK{0:000}", Convert.ToByte(fluoro.kVp));
            if (fluoro.ABS != 2)
                txToWrite += String.Format(" FLM{0:000}", Convert.ToInt32(Convert.ToDouble(fluoro.mA)*10.0));
            if (fluoro.Mode == 4 || fluoro.Mode == 2)
                txToWrite += String.Format(" FLS{0:000}", Convert.ToInt32(Convert.ToSingle(fluoro.PPS)*10.0));
            // A char is not formatted by the "0" pattern, so the magnification character is
            // inserted as it is; '0' gives "FLZ0".
            txToWrite += String.Format(" FLZ{0:0}", Convert.ToChar(fluoro.Magnification));
            txToWrite += String.Format(" FLD{0:0}", Convert.ToByte(fluoro.DoseLevel));
            txToWrite += String.Format(" FLC{0:0}", Convert.ToByte(fluoro.FluoroToRadkVCurveTransfert));
            	//rajouter controle echo, forcer l'echo des parametres
	            txToWrite += " "+Indico100Protocol.echo+Indico100Protocol.echoAPREndChar; 
            return send(txToWrite);
        }
        public override bool SetAPR(RadiographyParameters radio, byte workstationID)
        {
            // If a mAs control is requested, the mAs value is appended at the end.

            String txToWrite = "SA";   //"SA WS1 FO2 ET0 FI111 FS111 FN-4 KV120 MA00200 MS00250";
            // The leading "SA" makes the merge loop, when this block starts a frame, append later
            // commands to it unchanged. Convert.ToByte throws for values outside 0 to 255, so an
            // out-of-range workstation or focus aborts the whole command.
            txToWrite += String.Format(" WS{0:0}", Convert.ToByte(workstationID));
            txToWrite += String.Format(" FO{0:0}", Convert.ToByte(radio.FocusSelection));
            txToWrite += " ET"+ Convert.ToByte(radio.ExposureTechnic);
            int value = 0;
            // Each AEC field is one decimal digit, written on three digits: left and right give
            // "101", center alone gives "010", and none gives "000".
            if (radio.AECFieldSelection.leftAEC) { value += 100; }
            if (radio.AECFieldSelection.centerAEC) { value += 10; }
            if (radio.AECFieldSelection.rightAEC) { value += 1; }

            String displayValue = String.Format("{0}", value);
            while (displayValue.Length < 3)
            {
                displayValue = "0" + displayValue;
            }
            txToWrite += String.Format(" FI{0}", displayValue);

            byte temp = Convert.ToByte(radio.AECFilmscreen);
            String valeur = "000";
            // Film screens 1, 2 and 3 set one of the three digits ("001", "010", "100"); any other
            // value gives "000". The string is inserted as it is, since the numeric pattern does
            // not apply to strings.
            if (temp == 1)
            {
                valeur = "001";
            }
            else if (temp == 2)
            {
                valeur = "010";
            }
            else if (temp == 3)
            {
                valeur = "100";
            }
            txToWrite += String.Format(" FS{0:000}", valeur);

            // Zero is written with a space as "FN 0", a positive value gets an explicit plus as
            // "FN+2", and a negative one keeps its own minus as "FN-3". Convert.ToSByte throws
            // outside -128 to 127.
            sbyte temp2 = Convert.ToSByte(radio.AECDensity);
            if (temp2 == 0)
            {
                txToWrite += " FN 0";
            }
            else if (temp2 > 0)
            {
                txToWrite += String.Format(" FN+{0:0}", temp2);
            }
            else
            {
                txToWrite += String.Format(" FN{0:0}", temp2);
            }

            txToWrite += String.Format(" KV{0:000}", Convert.ToByte(radio.kVp));
            // mA and ms go in tenths on five digits: mA 20 gives "MA00200" and ms 25 gives
            // "MS00250".
            txToWrite += String.Format(" MA{0:00000}", Convert.ToInt32(Convert.ToDouble(radio.mA) * 10));
            txToWrite += String.Format(" MS{0:00000}", Convert.ToInt32(Convert.ToDouble(radio.ms) * 10));
            // The mAs part is added only for exposure technic 1; for other technics the generator
            // receives no MX value in this block.
            if (radio.ExposureTechnic == 1)
            {
                txToWrite += String.Format(" MX{0:00000}", Convert.ToInt32(Convert.ToDouble(radio.mAs) * 10));
            }
            // rajouter controle echo, forcer l'echo des parametres
            txToWrite += " "+Indico100Protocol.echo+Indico100Protocol.echoAPREndChar; 
            return send(txToWrite);
        }
        public override bool SetRad_kVp(byte kVp)
        {
            // Three digits with leading zeros: 70 gives "KV070".
            String txToWrite = String.Format("KV{0:000}", kVp);
            return send(txToWrite);
        }
        public override bool SetRad_kVpPlus(bool faster)
        {
            // faster doubles the sign, giving "KV+" or "KV++". The other Plus and Minus setters
            // below build their commands the same way with their own prefixes.
            String plus = "+";
            if (faster)
            {
                plus += "+";
            }

            String txToWrite = "KV" + plus;
            return send(txToWrite);
        }
        public override bool SetRad_kVpMinus(bool faster)
        {
            String plus = "-";
            if (faster)
            {
                plus += "-";
            }

            String txToWrite = "KV" + plus;
            return send(txToWrite);
        }
        public override bool SetRad_mA(double mA)
        {
            // Tenths on five digits: 12.5 mA gives "MA00125".
            String txToWrite = String.Format("MA{0:00000}", Convert.ToInt32(mA * 10));
            return send(txToWrite);
        }
        public override bool SetRad_mAPlus(bool faster)
        {
            String plus = "+";
            if (faster)
            {
                plus += "+";
            }

            String txToWrite = "MA" + plus;
            return send(txToWrite);
        }
        public override bool SetRad_mAMinus(bool faster)
        {
            String plus = "-";
            if (faster)
            {
                plus += "-";
            }

            String txToWrite = "MA" + plus;
            return send(txToWrite);
        }
        public override bool SetRad_ms(double ms)
        {
            // Tenths on five digits: 25 ms gives "MS00250", and 0.5 ms gives "MS00005".
            String txToWrite = String.Format("MS{0:00000}", Convert.ToInt32(ms * 10));
            return send(txToWrite);
        }
        public override bool SetRad_msPlus(bool faster)
        {
            String plus = "+";
            if (faster)
            {
                plus += "+";
            }

            String txToWrite = "MS" + plus;
            return send(txToWrite);
        }
        public override bool SetRad_msMinus(bool faster)
        {
            String plus = "-";
            if (faster)
            {
                plus += "-";
            }

            String txToWrite = "MS" + plus;
            return send(txToWrite);
        }
        public override bool SetRad_mAs(double mAs)
        {
            // Tenths on five digits: 2.5 mAs gives "MX00025".
            String txToWrite = String.Format("MX{0:00000}", Convert.ToInt32(mAs * 10));
            return send(txToWrite);
        }
        public override bool SetRad_mAsPlus(bool faster)
        {
            String plus = "+";
            if (faster)
            {
                plus += "+";
            }

            String txToWrite = "MX" + plus;
            return send(txToWrite);
        }
        public override bool SetRad_mAsMinus(bool faster)
        {
            String plus = "-";
            if (faster)
            {
                plus += "-";
            }

            String txToWrite = "MX" + plus;
            return send(txToWrite);
        }
        public override bool SetExposureTechnic(byte ExposureTechnique)
        {
            // The byte is appended with no padding, so 1 gives "ET1".
            String txToWrite = "ET" + ExposureTechnique;
            return send(txToWrite);
        }
        public override bool switchToTomographyMode(byte set)
        {
            // Appended with no padding, so 1 gives "TO1".
            String txToWrite = "TO" + set;
            return send(txToWrite);
        }
        public override bool SetWorkstation(byte Workstation)
        {
            String txToWrite = String.Format("WS{0:0}", Workstation);
            return send(txToWrite);
        }
        public override bool SetAECFields(AECFields Fields)
        {
            int value = 0;
            if (Fields.leftAEC) { value += 100; }
            if (Fields.centerAEC) { value += 10; }
            if (Fields.rightAEC) { value += 1; }

            String displayValue = String.Format("{0}", value);
            while (displayValue.Length < 3)
            {
                displayValue = "0" + displayValue;
            }

            // Same three-digit field encoding as in the radiography block, sent alone; left and
            // center give "FI110".
            String txToWrite = String.Format("FI{0}", displayValue);
            return send(txToWrite);
        }
        public override bool SetAECFimScreen(byte b)
        {
            // Values 0 or above 3 give "FS000", which selects no film screen.
            String valeur = "000";
            if (b == 1)
            {
                valeur = "001";
            }
            else if (b == 2)
            {
                valeur = "010";
            }
            else if (b == 3)
            {
                valeur = "100";
            }
            String txToWrite = String.Format("FS{0:000}", valeur);
            return send(txToWrite);
        }
        public override bool SetAECDensity(sbyte Density)
        {
            String valeur;
            if (Density == 0)
            {
                // The space in "FN 0" makes it two tokens in the merge loop, where a repeated "FN
                // 0" collapses to a single one.
                valeur = "FN 0";
            }
            else if (Density > 0)
            {
                valeur = String.Format("FN+{0:0}", Density);
            }
            else
            {
                valeur = String.Format("FN{0}", Density);
            }
            return send(valeur);
        }

        public override bool SetFocalSpot(Byte focalSpot) 
        {
            String txToWrite = String.Format("FO{0:0}", focalSpot);
            return send(txToWrite);
        }
        public override bool SetAECLock(bool locked)
        {
            byte temp;
            if (locked)
            {
                temp = 1;
            }
            else
            {
                temp = 0;
            }

            // Locked gives "AL1", unlocked gives "AL0".
            String txToWrite = String.Format("AL{0:0}", temp);
            return send(txToWrite);
        }

        public override bool SetFluoro_kVp(byte kVp)
        {
            // Three digits with leading zeros: 80 gives "FLK080".
            String txToWrite = String.Format("FLK{0:000}", kVp);
            return send(txToWrite);
        }

        public override bool SetFluoro_kVpPlus(bool faster)
        {
            String plus = "+";
            if (faster)
            {
                plus += "+";
            }

            String txToWrite = "FLK" + plus;
            return send(txToWrite);
        }
        public override bool SetFluoro_kVpMinus(bool faster)
        {
            String plus = "-";
            if (faster)
            {
                plus += "-";
            }

            String txToWrite = "FLK" + plus;
            return send(txToWrite);
        }

        // send 
        public override bool getGeneratorInformation()
        {
            // Three requests sent as one text; the merge loop may join them with other queued
            // commands into the next frame.
            String txToWrite = "GR GC KW";

            return send(txToWrite);
        }


        public override bool SetFluoro_mA(double mA)
        {
            // Tenths on at least three digits: 2.5 mA gives "FLM025". A value of 100 mA or more
            // gives four digits, since the pattern pads but does not truncate.
            String txToWrite = String.Format("FLM{0:000}", Convert.ToInt32(mA * 10));
            return send(txToWrite);
        }
        public override bool SetFluoro_mAPlus(bool faster)
        {
            String plus = "+";
            if (faster)
            {
                plus += "+";
            }

            String txToWrite = "FLM" + plus;
            return send(txToWrite);
        }
        public override bool SetFluoro_mAMinus(bool faster)
        {
            String plus = "-";
            if (faster)
            {
                plus += "-";
            }

            String txToWrite = "FLM" + plus;
            return send(txToWrite);
        }

        public override bool SetFluoro_ABS(byte ABS)
        {
            String txToWrite = String.Format("FLA{0:0}", ABS);
            return send(txToWrite);
        }

        public override bool SetFluoro_PPS(float PPS)
        {
            // 15 gives "FLS150"; Convert.ToInt32 rounds the product to the nearest integer.
            String txToWrite = String.Format("FLS{0:000}", Convert.ToInt32(PPS * 10.0));    //suppose PPS is written in tenth of PPS
            return send(txToWrite);
        }
        public override bool SetFluoro_PPSPlus()
        {
            String txToWrite = "FLS+";
            return send(txToWrite);
        }
        public override bool SetFluoro_PPSMinus()
        {
            String txToWrite = "FLS-";
            return send(txToWrite);
        }
        public override bool SetFluoro_Mode(byte Mode)
        {
            String txToWrite = String.Format("FLF{0:0}", Mode);
            return send(txToWrite);
        }
        public override bool SetFluoroTimeReset(byte Mode)
        {
            String txToWrite = String.Format("FLR{0:0}", Mode);
            return send(txToWrite);
        }

        public override bool SetFluoroABSCurve(byte curve)
        {
            String txToWrite = String.Format("FLO{0:0}", curve);
            return send(txToWrite);
        }
        public override bool SetFluoroDoseLevel(byte dose)
        {
            String txToWrite = String.Format("FLD{0:0}", dose);
            return send(txToWrite);
        }
        public override bool SetFluoroToRadTransferCurve(byte curve)
        {
            String txToWrite = String.Format("FLC{0:0}", curve);
            return send(txToWrite);
        }

        public override bool SetDAPReset()
        {
            // The DAP commands are fixed two-letter codes with no argument. Like the other setters
            // they only enter the queue, and any reply arrives later through CallbackBis.
            String txToWrite = "DZ";
            return send(txToWrite);
        }
        public override bool StartDAPTest()
        {
            String txToWrite = "DT";
            return send(txToWrite);
        }
        public override bool askDAPTestResult()
        {
            String txToWrite = "DV";
            return send(txToWrite);
        }
        public override bool askForDAPStatus()
        {
            String txToWrite = "DS";
            return send(txToWrite);
        }
        public override bool SetFluoro_Mag(char Mag)
        {
            // The character is inserted as it is, for example '2' gives "FLZ2".
            String txToWrite = String.Format("FLZ{0:0}", Mag);
            return send(txToWrite);
        }

        public bool setNominalMAG()
        {
            // Passes the string "0", so the text is "FLZ0", the same that SetFluoro_Mag gives for
            // '0'.
            String txToWrite = String.Format("FLZ{0:0}", "0");
            return send(txToWrite);
        }

        public override int GetCheckSum(String data)
        {
            // Sum of the character codes modulo 256; callers pass text that already ends in 0x03.
            // Example: "KV070" plus 0x03 gives 75 + 86 + 48 + 55 + 48 + 3 = 315, and 315 % 256 =
            // 59. An empty string gives 0.
            int checkSum = 0;

            for (int i = 0; i < data.Length; i++)
            {
                //Indico's specific
                checkSum += data[i];
            }

            checkSum %= 256;
            return checkSum;
        }

        /// <summary>
        /// Incoming data is handled by the polling loop in readWriteOperations, so this handler
        /// does nothing.
        /// </summary>
        public override void _serialPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
        }

        public void sendDetectorUpdate(Int32 receptorData)
        {
            // The number is appended with no padding, and the result of send is ignored, so the
            // command is silently dropped while forbidSendings is set.
            send("ARO" + receptorData);
        }

        public bool SendCompositeCommand(String refresh)
        {
            // The string is queued as given and goes through the same merging as the setters'
            // commands.
            return send(refresh);         
        }

        public void SendImmediateCommand(String refresh)
        {
            // Writes at once from the caller's thread, bypassing the queue, the merge step and
            // forbidSendings. RS232Lock keeps the write from interleaving with the worker's reads
            // and writes.
            String txToWrite = refresh + Convert.ToChar(0x03);
            writeCurrentCommand(txToWrite);
        }

        //This write function immediately writes on COM port without any checking
        private void writeCurrentCommand(String strBuffer)
        {
            // Frame layout: the text bytes, already ending in 0x03, followed by one checksum byte,
            // so nb + 1 bytes are written. The 200-byte buffer allows texts of at most 199
            // characters; longer ones are only logged. Each character must fit in one byte, as
            // Convert.ToByte throws for codes above 255.
            int bufferLength = 200;
            Byte[] buffer = new Byte[bufferLength];

            int nb = strBuffer.Length;
            int datachecksum = GetCheckSum(strBuffer);

            if (nb < bufferLength)
            {
                for (int i = 0; i < nb; i++)
                {
                    //Indico's specific
                    buffer[i] = Convert.ToByte(strBuffer[i]);
                }

                buffer[nb] = Convert.ToByte(datachecksum);

                //Send to RS232
                if (isSimulating || _serialPort.IsOpen)
                {
                    // A write failure is logged and the command is lost; it is not queued again.
                    try
                    {
                        bool lockvarticket = false;
                        try
                        {
                            System.Threading.Monitor.Enter(RS232Lock, ref lockvarticket);
                            if (isSimulating) 
                            {
                                mySimulator.Write(buffer, nb + 1);
                            }
                            else
                            {
                                _serialPort.Write(buffer, 0, nb + 1);
                            }
                        }
                        finally
                        {
                            if (lockvarticket)
                                System.Threading.Monitor.Exit(RS232Lock);
                        }

                        //Logging
                        if (myInterface.runningProtocolsTest)
                        {
                            // The W trace is written only after a successful write, and it logs
                            // the text without the checksum byte.
                            myLogs.writeProtocolsTestResult(DateTime.Now.ToString("HH:mm:ss.fff") + " | W : " + strBuffer);
                        }
                        else
                        {
                            myLogs.writeGeneratorTrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | W : " + strBuffer);
                        }
                    }
                    catch (Exception e)
                    {
                        myLogs.addLogEntry("Generator Service - unable to write on RS232 : " + strBuffer + " - " + PlatinumTools.getEntireExceptionMessage(e), EventTypes.error);
                    }
                }
            }
            else
            {
                myLogs.addLogEntry("Generator Service - Unable to write data (debugging?) - buffer is too short", EventTypes.error);
            }
        }
    }
}
