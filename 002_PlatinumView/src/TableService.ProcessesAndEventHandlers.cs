namespace PlatinumView
{
    using Microsoft.Win32;

    using NAudio.CoreAudioApi;


    using Npgsql;

    using System;

    using System.Collections.Generic;





    using System.IO.Compression;

    using System.Linq;


    using System.Net.Security;

    using System.Net.Sockets;

    using System.Reflection;

    using System.Resources;



    using System.Security.AccessControl;

    using System.Security.Cryptography.X509Certificates;

    using System.Security.Cryptography;

    using System.Security.Principal;

    using System.ServiceModel;

    using System.ServiceModel.Channels;

    using System.ServiceProcess;




    using System.Timers;

    using System.Windows.Controls;

    using System.Windows.Forms;


    public partial class TableService
    {
        #region PROCESSES
        #region METADATA UPLOAD RETRY PROCESS
        //PROCESS THAT WILL ASK TO THE OPERATOR TO RETRY OR NOT THE METADATA UPLOAD TO THE IMAGING WORKSTATION
        private Queue<PlatinumProcess.Execute> getTomosynthesisRetryProcessUpload(PlatinumProcess toUse, string xmlFilePath)
        {
            //Queue that will contain our process order
            Queue<PlatinumProcess.Execute>      myReturn        = new Queue<PlatinumProcess.Execute>();

            #region INITIALISATION
            // Only step of the retry process. Each time it runs it clears the offered answers
            // first, so the two answers added on failure never pile up across retries.
            myReturn.Enqueue(new PlatinumProcess.Execute(delegate
            {
                toUse.resetPossibleAnswers();

                // Answer 74 is one of the two answers offered after a failed upload. When it has
                // been received, the exam ends as cancelled and nothing is sent again.
                if (toUse.getAnswer(74))
                {
                    Console.WriteLine("User stopped tomosynthesis metadata upload retries - The exam is now being cancelled...");
                    myLogs.addLogEntry("User stopped tomosynthesis metadata upload retries - The exam is now being cancelled...", 6);
                    // endOfProcess(true) ends the process as cancelled. The success path below
                    // passes false.
                    toUse.endOfProcess(true);
                }
                else
                {
                    // Any exception from the send or the close lands in the catch below. A failed
                    // close therefore counts as a failed upload, even after the send itself
                    // worked.
                    try
                    {
                        // The port, passive flag and SSL flag are read from settings and converted
                        // on each attempt. A port value outside 0 to 65535, or one that isn't
                        // numeric, throws here and is handled like an upload failure.
                        PlatinumTools.sendFTPFile(xmlFilePath, myApp.settings.FTPimagingWorkstationIP, Convert.ToUInt16(myApp.settings.FTPimagingWorkstationPort), myApp.settings.FTPimagingWorkstationLogin, myApp.settings.FTPimagingWorkstationPassword, Convert.ToBoolean(myApp.settings.FTPimagingWorkstationPassive), Convert.ToBoolean(myApp.settings.FTPimagingWorkstationUsesSSL));
                        // Closing the connection is part of the attempt and runs only after the
                        // send returns without throwing.
                        PlatinumTools.closeFTPConnection(myApp.settings.FTPimagingWorkstationIP, Convert.ToUInt16(myApp.settings.FTPimagingWorkstationPort), myApp.settings.FTPimagingWorkstationLogin, myApp.settings.FTPimagingWorkstationPassword, Convert.ToBoolean(myApp.settings.FTPimagingWorkstationPassive), Convert.ToBoolean(myApp.settings.FTPimagingWorkstationUsesSSL));
                        Console.WriteLine(xmlFilePath + " file succesfully sent to the imaging workstation!");
                        // Ends as not cancelled only when both the send and the close have
                        // succeeded.
                        toUse.endOfProcess(false);
                    }
                    catch (Exception e)
                    {
                        // Offers answers 75 and 74 to the operator. 74 is the one checked above to
                        // stop retrying. Neither addPossibleAnswer call ends the process, so it
                        // stays open and waits for the operator's choice.
                        toUse.addPossibleAnswer(75);
                        toUse.addPossibleAnswer(74);
                        // The full exception text is written to the console and also logged at
                        // level 1.
                        Console.WriteLine(PlatinumTools.getEntireExceptionMessage(e));
                        myLogs.addLogEntry("Unable to send tomosynthesis metadata file using FTP - " + PlatinumTools.getEntireExceptionMessage(e), 1);
                        // Raises the ET183 alert with the translated retry prompt, so the operator
                        // can answer. With no subscriber, no prompt is shown, but the answers stay
                        // offered.
                        if (UnableDownloadingMetadata != null)
                            UnableDownloadingMetadata(this, new StringEventArgs(@"ET183 : " + myApp.myLanguageSettings.traductions.RetryMetadataUpload));
                    }
                }
            }));

            // Nothing to do at the end of the process, so the end handler is empty. It still
            // replaces any handler left by an earlier process on the same object.
            toUse.nextProcessEnd = delegate(bool cancelled)
            {
            };
            #endregion INITIALISATION

            // The queue holds one step. Retries come from the step being re-run after an answer,
            // not from more entries in the queue.
            return myReturn;
        }
        #endregion // METADATA UPLOAD RETRY PROCESS

        #region CANCEL CURRENT TOMOGRAPHY EXPOSURE PROCESS

        //PROCESS THAT WILL CANCEL THE CURRENT TOMOGRAPHY EXPOSURE
        private Queue<PlatinumProcess.Execute> getCancelTomographyExam(PlatinumProcess toUse)
        {
            //Queue that will contain our process order
            Queue<PlatinumProcess.Execute>      myReturn        = new Queue<PlatinumProcess.Execute>();

            #region INITIALISATION

            // First step: offer answer 0, then reset the protocol's special exam. Answers are
            // reset before the exposure is stopped, so stale answers from the tomography exam
            // can't move this process on.
            myReturn.Enqueue(new PlatinumProcess.Execute(delegate
            {
                //STOPS THE EXPOSURE
                toUse.resetPossibleAnswers();
                // Answer 0 is the only answer accepted before the second step runs.
                toUse.addPossibleAnswer(0);
                // Clears the special exam state in the protocol, which stops the running
                // tomography exposure.
                myProtocol.resetSpecialExam();
            }));


            // Second step runs only after the first has moved on. It always ends the process as
            // cancelled.
            myReturn.Enqueue(new PlatinumProcess.Execute(delegate
            {
                //ENDS THE PROCESS
                toUse.endOfProcess(true);
            }));
            
            // No end action; this overwrites any earlier end handler on the same process object.
            toUse.nextProcessEnd = delegate(bool cancelled)
            {
            };

            #endregion INITIALISATION

            // Two steps, run in queue order: stop the exposure, then end.
            return myReturn;
        }

        #endregion // CANCEL CURRENT TOMOGRAPHY EXPOSURE PROCESS
        #endregion // PROCESSES

        /// <summary>
        /// Records the state of the move button and notifies the listeners.
        /// </summary>
        /// <param name="pressed">True if the move button is pressed</param>
        public void sendMovePressedEvent(bool pressed)
        {
            // The state is stored before the process manager and listeners are told, so anything
            // they query already sees the new value.
            isMovePressed = pressed;
            // Answer 62 is sent for a press and for a release alike.
            myProcessManager.newAnswerReceived(62, true);
            // Listeners get the raw pressed flag. With no subscriber, only the state and the
            // process answer are updated.
            if (movePressedEventHandlers != null)
                movePressedEventHandlers(this, new BoolEventArgs(pressed));
        }

        #region Methods
        /// <summary>
        /// Tells if the connection with the table is open.
        /// </summary>
        /// <returns>True if the connection is open.</returns>
        public bool isHardwareConnectionInitiated()
        {
            // The connection counts as open exactly when the communications-closed flag is false.
            return !areCommunicationsClosed;
        }

        /// <summary>
        /// Tells if the connection of the process manager is open.
        /// </summary>
        /// <returns>True if the connection is open.</returns>
        public bool isProcessConnectionInitiated()
        {
            // The inverse of the process manager's closed flag.
            return !areProcessCommunicationsClosed;
        }

        /// <summary>
        /// Tells if the connection of the BELVEVEX is open.
        /// </summary>
        /// <returns>True if the connection is open.</returns>
        public bool isBELVEVEXHardwareConnectionInitiated()
        {
            // The inverse of the BELVEVEX closed flag.
            return !areBELVEVEXCommunicationsClosed;
        }

        /// <summary>
        /// Reports whether the workstation link is open: true when its communications-closed flag
        /// is false.
        /// </summary>
        public bool isWSConnectionInitiated()
        {
            // The workstation link is tracked by the areRennotoCommunicationsClosed flag.
            return !areRennotoCommunicationsClosed;
        }
        #endregion

        #region EVENTS HANDLERS
        /// <summary>
        /// Method to call when the state of the rad button changes.
        /// </summary>
        /// <param name="sender">The object that sent the signal</param>
        /// <param name="e">True if the rad button is pressed</param>
        private void radPressed(object sender, BoolEventArgs e)
        {
            //THE RAD BUTTON HAS BEEN PRESSED
            if (e.myParam)
                myProcessManager.newAnswerReceived(17, true);

            //THE RAD BUTTON HAS BEEN RELEASED
            else if (radReleasedHandlers != null)
                radReleasedHandlers(this, EventArgs.Empty);
        }

        /// <summary>
        /// Sends the microPRessedEvent to this object's listeners.
        /// </summary>
        /// <param name="sender">The object that called this method.</param>
        /// <param name="e">A specific event for platinum.</param>
        public void microPressed(object sender, BoolEventArgs e)
        {
            // Routes the micro button to the LIH handler only when JoysticksBoard is 0 and
            // customButtonFunction is 1. Every other configuration raises the MicroPressed event. The null
            // checks come after the equality checks, so a null setting just fails the comparison
            // and falls to MicroPressed.
            if (myApp.settings.JoysticksBoard == (ushort)0 && myApp.settings.JoysticksBoard != null && myApp.settings.customButtonFunction == (ushort)1 && myApp.settings.customButtonFunction != null)
                lihPressed(this, e);

            else if (microPressedHandlers != null)
                microPressedHandlers(this, e);
        }

        /// <summary>
        /// Method to call when the LIH signal is received by either the table or the touch pannel
        /// </summary>
        /// <param name="sender">The object that sent the message.</param>
        /// <param name="e">The event's parameter</param>
        public void lihPressed(object sender, BoolEventArgs e)
        {
            // Only a press saves the LIH; a release does nothing. The BELVEVEX has priority, and the
            // workstation is used only when a BELVEVEX packet can't be initiated or no BELVEVEX protocol
            // exists.
            if (e.myParam)
            {
                //ASKS THE BELVEVEX OR THE WORKSTATION TO SAVE THE LIH
                if (isAllowedToInitiateBELVEVEXPacket() && myBELVEVEXProtocol != null)
                    myBELVEVEXProtocol.saveLIH();

                else if (isAllowedToInitiateWSPacket() && myRennotoProtocol != null)
                    myRennotoProtocol.saveLIH();
            }
        }

        /// <summary>
        /// Asks the workstation for the IRM. Nothing is sent when the workstation isn't reachable
        /// or its protocol hasn't been created.
        /// </summary>
        public void getWS_IRM()
        {
            // The null check comes after the reachability test, so the request is skipped rather
            // than throwing when no protocol exists.
            if (isWSReachable() && myRennotoProtocol != null)
                myRennotoProtocol.sendGetIRM();
        }

        /// <summary>
        /// Method to call when the state of the grid is changed
        /// </summary>
        /// <param name="inserted">True if the grid is inserted</param>
        public void sendBELVEVEXGridStatus(bool inserted)
        {
            // myBELVEVEXProtocol isn't null-checked here. This relies on isAllowedToInitiateBELVEVEXPacket
            // returning true only when the protocol exists.
            if (isAllowedToInitiateBELVEVEXPacket())
                myBELVEVEXProtocol.sendGridStatus(inserted);
        }

        /// <summary>
        /// Method to call when the movements inhibited packet is received
        /// </summary>
        /// <param name="sender">The object that sent the message.</param>
        /// <param name="e">The event's parameter</param>
        private void movementsInhibited(object sender, ObjectEventArgs<MovementsForbidden> e)
        {
            // Listeners are notified only when the forbidden movements actually change. A repeated
            // identical packet doesn't raise MovementsInhibited again.
            if (!myForbiddenMovements.Equals(e.myParam))
            {
                // Stores a copy built from the packet's value rather than the received object
                // itself.
                myForbiddenMovements = new MovementsForbidden(e.myParam);
                if (MovementsInhibited != null)
                    MovementsInhibited(this, e);
            }

            // Answer 37 is sent for every packet, whether or not the movements changed, so a
            // waiting process always moves on.
            myProcessManager.newAnswerReceived(37, true);
        }

        /// <summary>
        /// Method to call when the waiting state packet is received
        /// </summary>
        /// <param name="sender">The object that sent the message.</param>
        /// <param name="e">The event's parameter</param>
        private void tableEntersWaitingState(object sender, EventArgs e)
        {
            // Guarded so that repeated waiting-state packets raise TableAnswered only once, until
            // inWaitingState is cleared again.
            if (!inWaitingState)
            {
                // The flag is set before notifying, so a listener that triggers another
                // waiting-state packet won't notify twice.
                inWaitingState = true;
                if (TableAnswered != null)
                    TableAnswered(this, new BoolEventArgs(false));
            }
        }

        /// <summary>
        /// Method to call when a nack packet is received
        /// </summary>
        /// <param name="sender">The object that sent the message.</param>
        /// <param name="e">The event's parameter</param>
        private void tableNackReceived(object sender, EventArgs e)
        {
            // Answer 1 with false marks a NACK. The error handler below sends answer 1 with true.
            myProcessManager.newAnswerReceived(1, false);
        }

        /// <summary>
        /// Method to call when an error packet is received
        /// </summary>
        /// <param name="sender">The object that sent the message.</param>
        /// <param name="e">The event's parameter</param>
        private void tableErrorReceived(object sender, ObjectEventArgs<ErrorInformation> e)
        {
            // The process manager gets answer 1 before any checks, so it is sent even when the
            // message is empty.
            myProcessManager.newAnswerReceived(1, true);
            String errorMessage = e.myParam.errorMessage;
            // An empty or null message raises no alert. It is only logged as unknown, at level 6.
            if (!String.IsNullOrEmpty(errorMessage))
            {
                myLogs.addLogEntry(("Table error thrown : " + errorMessage), 1);

                // When myAPRTestStatus is 1, the error is split into resettable and not
                // resettable. Any other status raises TestAPRErrorReceived and resets the error at once, without
                // involving the operator.
                if (myAPRTestStatus == 1)
                {
                    //THE USER CAN CONTINUE TO USE THE TABLE
                    if (e.myParam.resettable)
                    {
                        // A resettable error is shown to the operator through TableError. The table can
                        // still be used afterwards.
                        if (tableErrorHandlers != null)
                            tableErrorHandlers(this, new StringEventArgs(errorMessage));
                        // Records that a table error is on screen, then refreshes the DRX
                        // generator status.
                        tableErrorDisplayed = true;

                        updateDRXGeneratorStatus();
                    }
                    //THIS TABLE ERROR IS IMPOSSIBLE TO RESET
                    else
                    {
                        // An error that can't be reset goes through UnresettableError, the same event used for
                        // workstation errors.
                        if (unresettableErrorHandlers != null)
                            unresettableErrorHandlers(this, new StringEventArgs(errorMessage));
                    }
                }
                else
                {
                    if (TestAPRErrorReceived != null)
                        TestAPRErrorReceived(this, new StringEventArgs(errorMessage));
                    // Runs after the TestAPRErrorReceived listeners have been notified.
                    resetError();
                }
            }
            else
                myLogs.addLogEntry("Unknown Table error thrown", 6);
        }

        /// <summary>
        /// Method to call when a detector changed packet is received
        /// </summary>
        /// <param name="sender">The object that sent the message.</param>
        /// <param name="e">The event's parameter</param>
        private void detectorChangedReceived(object sender, BoolEventArgs e)
        {
            // Listeners are notified before the process manager gets answer 52, so they handle the
            // detector change first.
            if (UsesWirelessDetector != null)
                UsesWirelessDetector(this, e);

            myProcessManager.newAnswerReceived(52, false);
        }

        /// <summary>
        /// Method to call when an error is received from the BELVEVEX or Workstation
        /// </summary>
        /// <param name="sender">The object that sent the message.</param>
        /// <param name="e">The event's parameter</param>
        private void BELVEVEXErrorReceived(object sender, StringEventArgs e)
        {
            // Logged at level 1 like table errors. It is always forwarded, with no check for an
            // empty message.
            myLogs.addLogEntry("Workstation error thrown : " + e.myParam, 1);

            if (unresettableErrorHandlers != null)
                unresettableErrorHandlers(this, e);
        }

        /// <summary>
        /// Method to call when a lock MAG packet is received from the BELVEVEX
        /// </summary>
        /// <param name="sender">The object that sent the message.</param>
        /// <param name="e">The event's parameter</param>
        private void BELVEVEXLocksMAG(object sender, BoolEventArgs e)
        {
            // The flag is only passed to the log's acquisition-mode record; no state is changed
            // here.
            myLogs.BELVEVEXAcquisitionMode(e.myParam);
        }

        /// <summary>
        /// Method to call when a warning packet is received
        /// </summary>
        /// <param name="sender">The object that sent the message.</param>
        /// <param name="e">The event's parameter</param>
        private void tableWarningReceived(object sender, StringEventArgs e)
        {
            // Empty or null warnings are dropped without being logged.
            String warningMessage   = e.myParam;
            if (!String.IsNullOrEmpty(warningMessage) && tableWarningHandlers != null)
                tableWarningHandlers(this, e);
        }

        /// <summary>
        /// Returns the calibration of the table.
        /// </summary>
        /// <returns>The table's calibration.</returns>
        public TableCalibration getTableCalibration()
        {
            // Returns the stored instance itself, so callers see later updates and can change it
            // directly.
            return myTableCalibration;
        }

        /// <summary>
        /// Method to call when packets containing the calibration of some of the table's parameters were sent by the table.
        /// </summary>
        /// <param name="sender">The object that sent the message.</param>
        /// <param name="ca">The event's parameter.</param>
        private void tablePositionsCalibrationReceived(object sender, HashSetArgs<Data> ca)
        {
            // One bad field in the set stops the loop, and the error is logged below. Fields
            // already applied stay changed, and answer 7 is then not sent.
            try
            {
                // Each Data item carries a hardware code that picks the calibration field. The set
                // can mix fields from any group.
                foreach (Data data in ca.myParam)
                {
                    // Codes that aren't listed fall to the default case and are ignored.
                    switch (data.GetHCode())
                    {
                        #region COLUMN COORDINATES
                        //COORDINATES FOR THE COLUMN
                        case 28:
                            // The raw field is read in tenths of a millimetre. For example, 1250
                            // means 125.0 mm.
                            myTableCalibration.columnCalibration.minPosition = new UnitValue((double)data.GetField(), Units.Instance._01mm);
                            break;
                        case 30:
                            myTableCalibration.columnCalibration.maxPosition = new UnitValue((double)data.GetField(), Units.Instance._01mm);
                            break;
                        case 29:
                            myTableCalibration.columnCalibration.centerPosition = new UnitValue((double)data.GetField(), Units.Instance._01mm);
                            break;
                        #endregion // COLUMN COORDINATES

                        #region FLAT COORDINATES
                        //COORDINATES FOR THE FLAT PANEL
                        case 47:
                            myTableCalibration.flatPanelCalibration.maxPosition = new UnitValue((double)data.GetField(), Units.Instance._01mm);
                            break;
                        case 45:
                            myTableCalibration.flatPanelCalibration.minPosition = new UnitValue((double)data.GetField(), Units.Instance._01mm);
                            break;
                        case 46:
                            myTableCalibration.flatPanelCalibration.centerPosition = new UnitValue((double)data.GetField(), Units.Instance._01mm);
                            break;
                        #endregion // FLAT COORDINATES

                        #region TABLE COORDINATES
                        //COORDINATES FOR THE TABLE LIFT
                        case 17:
                            myTableCalibration.lifterCalibration.maxPosition = new UnitValue((double)data.GetField(), Units.Instance._01mm);
                            break;
                        case 19:
                            myTableCalibration.lifterCalibration.minPosition = new UnitValue((double)data.GetField(), Units.Instance._01mm);
                            break;
                        case 18:
                            myTableCalibration.lifterCalibration.MinDistanceToGround = new UnitValue((double)data.GetField(), Units.Instance._01mm);
                            break;

                        case 15:
                            myTableCalibration.lifterCalibration.defaultHeight = new UnitValue((double)data.GetField(), Units.Instance._01mm);
                            break;
                        case 16:
                            myTableCalibration.lifterCalibration.referenceMinPosition = new UnitValue((double)data.GetField(), Units.Instance._01mm);
                            break;
                        case 20:
                            myTableCalibration.lifterCalibration.referencePosition = new UnitValue((double)data.GetField(), Units.Instance._01mm);
                            break;
                        case 106:
                            myTableCalibration.lifterCalibration.LifterAutoCalibration = Convert.ToBoolean(data.GetField());
                            break;
                        #endregion //TABLE_COORDINATES

                        #region TABLE TILTING COORDINATES
                        //COORDINATES FOR THE TABLE TILTING
                        case 24:
                            // Tilt values are in tenths of a degree. For example, 900 means 90.0
                            // degrees.
                            myTableCalibration.tiltingCalibration.maxPosition = new UnitValue((double)data.GetField(), Units.Instance._01degrees);
                            break;
                        case 22:
                            myTableCalibration.tiltingCalibration.minPosition = new UnitValue((double)data.GetField(), Units.Instance._01degrees);
                            break;
                        case 23:
                            myTableCalibration.tiltingCalibration.centerPosition = new UnitValue((double)data.GetField(), Units.Instance._01degrees);
                            break;
                        #endregion // TABLE TILTING COORDINATES

                        #region PANEL IO COORDINATES
                        //COORDINATES FOR THE PANEL IO
                        case 10:
                            // ADC positions are stored as raw unsigned counts, with no unit. A
                            // negative field throws an OverflowException here.
                            myTableCalibration.panelIOCalibration.maxADCPosition = Convert.ToUInt32(data.GetField());
                            break;
                        case 8:
                            myTableCalibration.panelIOCalibration.minADCPosition = Convert.ToUInt32(data.GetField());
                            break;
                        case 9:
                            myTableCalibration.panelIOCalibration.centerADCPosition = Convert.ToUInt32(data.GetField());
                            break;
                        case 12:
                            myTableCalibration.panelIOCalibration.centerMaxMeasuredPosition = new UnitValue((double)data.GetField(), Units.Instance._01mm);
                            break;
                        case 11:
                            myTableCalibration.panelIOCalibration.centerMinMeasuredPosition = new UnitValue((double)data.GetField(), Units.Instance._01mm);
                            break;
                        case 14:
                            // Code 14 falls in the panel IO block but writes to
                            // variousCalibration2.
                            myTableCalibration.variousCalibration2.PanelHeightOffset = new UnitValue((double)data.GetField(), Units.Instance._01mm);
                            break;
                        #endregion PANEL IO COORDINATES

                        #region TUBE COORDINATES
                        //COORDINATES FOR THE TUBE
                        case 36:
                            myTableCalibration.tubeCalibration.maxPosition = new UnitValue((double)data.GetField(), Units.Instance._01degrees);
                            break;
                        case 34:
                            myTableCalibration.tubeCalibration.minPosition = new UnitValue((double)data.GetField(), Units.Instance._01degrees);
                            break;
                        case 35:
                            myTableCalibration.tubeCalibration.centerPosition = new UnitValue((double)data.GetField(), Units.Instance._01degrees);
                            break;
                        #endregion TUBE COORDINATES

                        #region PANEL HF COORDINATES
                        //COORDINATES FOR THE PANEL_HF
                        case 0:
                            myTableCalibration.panelHFCalibration.minPosition = new UnitValue((double)data.GetField(), Units.Instance._01mm);
                            break;
                        case 2:
                            myTableCalibration.panelHFCalibration.maxPosition = new UnitValue((double)data.GetField(), Units.Instance._01mm);
                            break;
                        case 1:
                            myTableCalibration.panelHFCalibration.centerPosition = new UnitValue((double)data.GetField(), Units.Instance._01mm);
                            break;
                        case 4:
                            myTableCalibration.panelHFCalibration.isPresent = Convert.ToBoolean(data.GetField());
                            break;
                        #endregion PANEL HF COORDINATES

                        #region ISO COORDINATES
                        //COORDINATES FOR THE ISO
                        case 41:
                            myTableCalibration.sidCalibration.maxADCPosition = Convert.ToUInt32(data.GetField());
                            break;
                        case 40:
                            myTableCalibration.sidCalibration.minADCPosition = Convert.ToUInt32(data.GetField());
                            break;
                        case 44:
                            myTableCalibration.sidCalibration.maxPosition = new UnitValue((double)data.GetField(), Units.Instance._01mm);
                            break;
                        case 43:
                            myTableCalibration.sidCalibration.minPosition = new UnitValue((double)data.GetField(), Units.Instance._01mm);
                            break;
                        case 38:
                            myTableCalibration.sidCalibration.stopEnabled = Convert.ToBoolean(data.GetField());
                            break;
                        #endregion ISO COORDINATES

                        #region COMPRESSION COORDINATES
                        //COORDINATES FOR THE COMPRESSION
                        case 70:
                            myTableCalibration.compressionCalibration.CompressionDirectPosition = Convert.ToUInt32(data.GetField());
                            break;
                        case 62:
                            myTableCalibration.compressionCalibration.CompressionEjectPosition = Convert.ToUInt32(data.GetField());
                            break;
                        case 72:
                            myTableCalibration.compressionCalibration.CompressionEnabled = Convert.ToBoolean(data.GetField());
                            break;
                        case 67:
                            myTableCalibration.compressionCalibration.CompressionMaxADCForce = Convert.ToUInt32(data.GetField());
                            break;
                        case 69:
                            // Force correspondence values are in tenths of a kilogram. For
                            // example, 150 means 15.0 kg.
                            myTableCalibration.compressionCalibration.CompressionMaxForceCorresp = new UnitValue((double)data.GetField(), Units.Instance._01Kg);
                            break;
                        case 63:
                            myTableCalibration.compressionCalibration.CompressionMaxPosition = Convert.ToUInt32(data.GetField());
                            break;
                        case 66:
                            myTableCalibration.compressionCalibration.CompressionMinADCForce = Convert.ToUInt32(data.GetField());
                            break;
                        case 68:
                            myTableCalibration.compressionCalibration.CompressionMinForceCorresp = new UnitValue((double)data.GetField(), Units.Instance._01Kg);
                            break;
                        case 61:
                            myTableCalibration.compressionCalibration.CompressionMinPosition = Convert.ToUInt32(data.GetField());
                            break;

                        case 112:
                            myTableCalibration.compressionCalibration.MaxCurrent = new UnitValue((double)data.GetField(), Units.Instance.A);
                            break;
                        #endregion COMPRESSION COORDINATES

                        #region SFD COORDINATES
                        //COORDINATES FOR THE SFD
                        case 84:
                            myTableCalibration.SFDCalibration.CassetteDistanceBetweenParkEject = new UnitValue((double)data.GetField(), Units.Instance._01mm);
                            break;
                        case 83:
                            // The cassette offsets use whole millimetres, unlike the tenths used
                            // for the other SFD distances.
                            myTableCalibration.SFDCalibration.CrossCassetteOffset = new UnitValue((double)data.GetField(), Units.Instance.mm);
                            break;
                        case 99:
                            myTableCalibration.SFDCalibration.CassetteDistanceBetweenParkXRays = new UnitValue((double)data.GetField(), Units.Instance._01mm);
                            break;
                        case 82:
                            myTableCalibration.SFDCalibration.LongCassetteOffset = new UnitValue((double)data.GetField(), Units.Instance.mm);
                            break;
                        case 85:
                            myTableCalibration.SFDCalibration.ShuttersMaxAperture = new UnitValue((double)data.GetField(), Units.Instance._01mm);
                            break;
                        case 86:
                            myTableCalibration.SFDCalibration.CarriageUnit = Convert.ToUInt16(data.GetField());
                            break;
                        case 110:
                            myTableCalibration.SFDCalibration.MaxCurrent = new UnitValue((double)data.GetField(), Units.Instance.A);
                            break;
                        #endregion SFD COORDINATES

                        #region COLLIMATORS COORDINATES
                        //COORDINATES FOR THE COLLIMATORS
                        case 59:
                            myTableCalibration.collimatorCalibration.FiltersEnabled = Convert.ToBoolean(data.GetField());
                            break;
                        case 60:
                            myTableCalibration.collimatorCalibration.IrisEnabled = Convert.ToBoolean(data.GetField());
                            break;
                        case 49:
                            // The collimator offsets are in centimetres.
                            myTableCalibration.collimatorCalibration.CrossOffset = new UnitValue((double)data.GetField(), Units.Instance.cm);
                            break;
                        case 50:
                            myTableCalibration.collimatorCalibration.LongOffset = new UnitValue((double)data.GetField(), Units.Instance.cm);
                            break;
                        case 104:
                            myTableCalibration.collimatorCalibration.AutoSpeed = new UnitValue((double)data.GetField(), Units.Instance._01mmPs);
                            break;
                        case 105:
                            myTableCalibration.collimatorCalibration.ManualSpeed = new UnitValue((double)data.GetField(), Units.Instance._01mmPs);
                            break;
                        #endregion COLLIMATORS COORDINATES

                        #region VARIOUS COORDINATES
                        //COORDINATES FOR VARIOUS
                        case 91:
                            myTableCalibration.variousCalibration.MAG0Aperture = new UnitValue((double)data.GetField(), Units.Instance.mm);
                            break;
                        case 92:
                            myTableCalibration.variousCalibration.MAG1Aperture = new UnitValue((double)data.GetField(), Units.Instance.mm);
                            break;
                        case 93:
                            myTableCalibration.variousCalibration.MAG2Aperture = new UnitValue((double)data.GetField(), Units.Instance.mm);
                            break;
                        case 94:
                            myTableCalibration.variousCalibration.MAG3Aperture = new UnitValue((double)data.GetField(), Units.Instance.mm);
                            break;
                        case 89:
                            myTableCalibration.variousCalibration.VerticalCrossOffset = new UnitValue((double)data.GetField(), Units.Instance.mm);
                            break;
                        case 90:
                            myTableCalibration.variousCalibration.VerticalLongOffset = new UnitValue((double)data.GetField(), Units.Instance.mm);
                            break;
                        case 88:
                            myTableCalibration.variousCalibration.CanonCrossDimension = new UnitValue((double)data.GetField(), Units.Instance.mm);
                            break;
                        case 87:
                            myTableCalibration.variousCalibration.CanonLongDimension = new UnitValue((double)data.GetField(), Units.Instance.mm);
                            break;
                        case 75:
                            myTableCalibration.variousCalibration.CeilingAnticollisionBandwidth = new UnitValue((double)data.GetField(), Units.Instance._01mm);
                            break;
                        case 73:
                            myTableCalibration.variousCalibration.CeilingHeight = new UnitValue((double)data.GetField(), Units.Instance._01mm);
                            break;
                        case 81:
                            myTableCalibration.variousCalibration.DefaultHorizontalImageFlip = Convert.ToBoolean(data.GetField());
                            break;
                        case 80:
                            myTableCalibration.variousCalibration.DefaultVerticalImageFlip = Convert.ToBoolean(data.GetField());
                            break;
                        case 98:
                            myTableCalibration.variousCalibration.ExpackLowStateActivation = Convert.ToBoolean(data.GetField());
                            break;
                        case 95:
                            // Codes 95 to 97 sit in the various block but write to SFDCalibration.
                            myTableCalibration.SFDCalibration.GridOscillationInterval = new UnitValue((double)data.GetField(), Units.Instance._01mm);
                            break;
                        case 96:
                            myTableCalibration.SFDCalibration.GridOscillationPosition = new UnitValue((double)data.GetField(), Units.Instance._01mm);
                            break;
                        case 97:
                            myTableCalibration.SFDCalibration.GridXRays = new UnitValue((double)data.GetField(), Units.Instance._01mm);
                            break;
                        case 79:
                            myTableCalibration.variousCalibration.IIType = Convert.ToUInt16(data.GetField());
                            break;
                        case 78:
                            myTableCalibration.variousCalibration.MachineType = Convert.ToUInt16(data.GetField());
                            break;
                        case 74:
                            myTableCalibration.variousCalibration.MinCeilingBandwidth = new UnitValue((double)data.GetField(), Units.Instance._01mm);
                            break;
                        case 76:
                            myTableCalibration.variousCalibration.MinDistanceBetweenGroundII = new UnitValue((double)data.GetField(), Units.Instance._01mm);
                            break;
                        case 77:
                            myTableCalibration.variousCalibration.StartupCassetteType = Convert.ToUInt16(data.GetField());
                            break;
                        case 101:
                            myTableCalibration.variousCalibration2.GridSecurityEnabled = Convert.ToBoolean(data.GetField());
                            break;
                        case 102:
                            myTableCalibration.variousCalibration2.SuspensionLowStateActivation = Convert.ToBoolean(data.GetField());
                            break;
                        case 103:
                            myTableCalibration.variousCalibration2.LampTimer = new UnitValue((double)data.GetField(), Units.Instance.s);
                            break;
                        case 115:
                            myTableCalibration.LEDCalibration.DefaultColour = Convert.ToUInt16(data.GetField());
                            break;
                        case 118:
                            myTableCalibration.LEDCalibration.ExposureColour = Convert.ToUInt16(data.GetField());
                            break;
                        case 117:
                            myTableCalibration.LEDCalibration.PrepColour = Convert.ToUInt16(data.GetField());
                            break;
                        case 119:
                            myTableCalibration.LEDCalibration.ReadyColour = Convert.ToUInt16(data.GetField());
                            break;
                        case 116:
                            myTableCalibration.LEDCalibration.FluoroColour = Convert.ToUInt16(data.GetField());
                            break;
                        case 107:
                            myTableCalibration.variousCalibration2.N23DNR = Convert.ToUInt16(data.GetField());
                            break;
                        case 108:
                            myTableCalibration.variousCalibration2.N23MotionDetectionEnabled = Convert.ToBoolean(data.GetField());
                            break;
                        case 111:
                            myTableCalibration.panelIOCalibration.MaxCurrent = new UnitValue((double)data.GetField(), Units.Instance.A);
                            break;
                        case 109:
                            myTableCalibration.sidCalibration.MaxCurrent = new UnitValue((double)data.GetField(), Units.Instance.A);
                            break;
                        case 113:
                            myTableCalibration.variousCalibration2.bypassIR = Convert.ToBoolean(data.GetField());
                            break;
                        case 114:
                            myTableCalibration.variousCalibration2.bypassOTC = Convert.ToBoolean(data.GetField());
                            break;
                        case 120:
                            myTableCalibration.SFDCalibration.V2GridSupport = Convert.ToBoolean(data.GetField());
                            break;
                        #endregion VARIOUS COORDINATES
                        default:
                            break;
                    }

                   
                }
                // Answer 7 is sent only when every field was applied without an exception. The
                // console information handler sends the same answer.
                myProcessManager.newAnswerReceived(7, false);
            }
            catch (Exception e)
            {
                myLogs.addLogEntry("Unable to process table positions calibration - " + PlatinumTools.getEntireExceptionMessage(e), 1);
            }
        }
        /// <summary>
        /// Applies the console's network data to variousCalibration2. Code 0 holds the IP address
        /// and code 1 holds the MAC address.
        /// </summary>
        private void consoleInformationReceived(object sender, HashSetArgs<BytesData> ca)
        {
            // A field shorter than expected makes ElementAt throw an ArgumentOutOfRangeException.
            // That is caught and logged, answer 7 is not sent, and any bytes already copied stay.
            try
            {
                foreach (BytesData data in ca.myParam)
                {
                    switch (data.GetHCode())
                    {
                        #region IP/SUBNET/RESOLV ADDRESSES
                        //THE CONSOLE'S IP ADDRESS
                        case 0:
                            // The IP bytes start at index 2, so the field needs at least 6 bytes.
                            // Bytes 0 and 1 are skipped. For example, a field of x,x,192,168,1,10
                            // gives 192.168.1.10.
                            LinkedList<byte> ips = data.GetField();
                            myTableCalibration.variousCalibration2.IPAddress1 = ips.ElementAt<byte>(2);
                            myTableCalibration.variousCalibration2.IPAddress2 = ips.ElementAt<byte>(3);
                            myTableCalibration.variousCalibration2.IPAddress3 = ips.ElementAt<byte>(4);
                            myTableCalibration.variousCalibration2.IPAddress4 = ips.ElementAt<byte>(5);
                            break;
                        #endregion IP/SUBNET/RESOLV ADDRESSES

                        #region MAC ADDRESS
                        //MAC ADDRESS
                        case 1:
                            // MAC bytes take indexes 0 to 5, so the field needs at least 6 bytes.
                            LinkedList<byte> macs = data.GetField();
                            myTableCalibration.variousCalibration2.MACAddress1 = macs.ElementAt<byte>(0);
                            myTableCalibration.variousCalibration2.MACAddress2 = macs.ElementAt<byte>(1);
                            myTableCalibration.variousCalibration2.MACAddress3 = macs.ElementAt<byte>(2);
                            myTableCalibration.variousCalibration2.MACAddress4 = macs.ElementAt<byte>(3);
                            myTableCalibration.variousCalibration2.MACAddress5 = macs.ElementAt<byte>(4);
                            myTableCalibration.variousCalibration2.MACAddress6 = macs.ElementAt<byte>(5);
                            break;
                        #endregion MAC ADDRESS
                        default:
                            break;
                    }
                }
                // Answer 7 is the same one sent by the positions calibration handler.
                myProcessManager.newAnswerReceived(7, false);
            }
            catch (Exception e)
            {
                myLogs.addLogEntry("Unable to process console information calibration - " + PlatinumTools.getEntireExceptionMessage(e), 1);
            }
        }
        #endregion EVENTS HANDLERS
    }
}
