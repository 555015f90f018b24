/*
 * Handles the table side of calibration, console buttons and table status. Incoming protocol
 * events are stored into shared fields of TableService and passed on to subscribers, in many cases
 * only when the value has changed. Ramp and speed calibration records are sorted by their code
 * into per-axis entries of myTableCalibration, and then the waiting process is told that the
 * answer has arrived. Preparation and fluoroscopy button states from the table and the distant
 * console are merged, compared with the last known state, and echoed to the distant console in
 * multiconsole mode. Emergency, error and communication flags feed updateDRXGeneratorStatus, which
 * picks the generator status to send, while collimator calibration uploads run as queued command
 * steps that each wait for an ACK or ERROR.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;
using System.Timers;

namespace PlatinumView
{
    /// <summary>
    /// The Table manager is the main interface between the robot and the other classes
    /// of DRX.
    /// On special request of other classes (demand by the robot used by the DRX User),
    /// Table manager gets the information
    /// from the Robot's C# structure, and give incoming information to the robots.
    /// </summary>
     
    public partial class TableService
    {
        #region Calibration

        /// <summary>
        /// Runs once per received batch of ramp and speed records. Each record's code selects one
        /// axis entry of myTableCalibration and one of its fields. Codes without a case are
        /// skipped, so only the fields named in the batch change and the rest keep their earlier
        /// values.
        /// </summary>
        private void tableRampsSpeedsCalibrationReceived(object sender, HashSetArgs<Data> e)
        {
            try
            {
                // e.myParam is a HashSet, so the records come in no set order. If two records
                // carried the same code, whichever is met last would win.
                foreach (Data tableCalib in e.myParam)
                {
                    // Speed and time fields keep the raw number unscaled and pair it with a unit
                    // object, so a field of 250 becomes a UnitValue of 250 in the _01s unit.
                    // Keyboard speeds, the compression maximum speeds, the focal and transversal
                    // maximum speeds and the grid oscillation speed are stored as plain ushort
                    // instead.
                    switch (tableCalib.GetHCode())
                    {
                        // RECORD JOGS SPEEDS, WE KEEP VALUES IN 0.1 mm
                        case (ushort)BELVEVEXProtocol.GetCalibrationParametersRampsSpeeds.ColumnAutomaticMaxSpeed:
                            myTableCalibration.columnCalibration.maxJogSpeedAuto = new UnitValue((double)tableCalib.GetField(), Units.Instance._01mmPs);

                            break;
                        case (ushort)BELVEVEXProtocol.GetCalibrationParametersRampsSpeeds.ColumnJoysticksMaxSpeed:
                            myTableCalibration.columnCalibration.maxJogSpeedManual = new UnitValue((double)tableCalib.GetField(), Units.Instance._01mmPs);

                            break;

                        case (ushort)BELVEVEXProtocol.GetCalibrationParametersRampsSpeeds.ColumnKeyboardMaxSpeed:

                            // Convert.ToUInt16 throws when the number does not fit 0 to 65535, for
                            // example -1 or 70000. The exception jumps to the catch below, so
                            // later records in the batch are not stored.
                            myTableCalibration.columnCalibration.maxKeyboardSpeedAuto = Convert.ToUInt16(tableCalib.GetField());
                            break;

                        case (ushort)BELVEVEXProtocol.GetCalibrationParametersRampsSpeeds.ColumnTimeAcceleration:
                            myTableCalibration.columnCalibration.accelerationTime = new UnitValue((double)tableCalib.GetField(), Units.Instance._01s);
                            break;
                        case (ushort)BELVEVEXProtocol.GetCalibrationParametersRampsSpeeds.ColumnTimeDeceleration:
                            myTableCalibration.columnCalibration.decelerationTime = new UnitValue((double)tableCalib.GetField(), Units.Instance._01s);
                            break;

                        // TILTING

                        case (ushort)BELVEVEXProtocol.GetCalibrationParametersRampsSpeeds.TiltingAutomaticMaxSpeed:
                            myTableCalibration.tiltingCalibration.maxJogSpeedAuto = new UnitValue((double)tableCalib.GetField(), Units.Instance._01degPs);

                            break;
                        case (ushort)BELVEVEXProtocol.GetCalibrationParametersRampsSpeeds.TiltingJoysticksMaxSpeed:
                            myTableCalibration.tiltingCalibration.maxJogSpeedManual = new UnitValue((double)tableCalib.GetField(), Units.Instance._01degPs);

                            break;

                        case (ushort)BELVEVEXProtocol.GetCalibrationParametersRampsSpeeds.TiltingKeyboardMaxSpeed:
                            myTableCalibration.tiltingCalibration.maxKeyboardSpeedAuto = Convert.ToUInt16(tableCalib.GetField());
                            break;

                        case (ushort)BELVEVEXProtocol.GetCalibrationParametersRampsSpeeds.TiltingTimeAcceleration:
                            myTableCalibration.tiltingCalibration.accelerationTime = new UnitValue((double)tableCalib.GetField(), Units.Instance._01s);
                            break;
                        case (ushort)BELVEVEXProtocol.GetCalibrationParametersRampsSpeeds.TiltingTimeDeceleration:
                            myTableCalibration.tiltingCalibration.decelerationTime = new UnitValue((double)tableCalib.GetField(), Units.Instance._01s);
                            break;

                        // FLAT PANELS HF

                        case (ushort)BELVEVEXProtocol.GetCalibrationParametersRampsSpeeds.LongitudinalPanelAutomaticMaxSpeed:
                            myTableCalibration.panelHFCalibration.maxJogSpeedAuto = new UnitValue((double)tableCalib.GetField(), Units.Instance._01mmPs);
                            break;
                        case (ushort)BELVEVEXProtocol.GetCalibrationParametersRampsSpeeds.LongitudinalPanelJoysticksMaxSpeed:
                            myTableCalibration.panelHFCalibration.maxJogSpeedManual = new UnitValue((double)tableCalib.GetField(), Units.Instance._01mmPs);
                            break;

                        case (ushort)BELVEVEXProtocol.GetCalibrationParametersRampsSpeeds.LongitudinalPanelKeyboardMaxSpeed:
                            myTableCalibration.panelHFCalibration.maxKeyboardSpeedAuto = Convert.ToUInt16(tableCalib.GetField());
                            break;

                        case (ushort)BELVEVEXProtocol.GetCalibrationParametersRampsSpeeds.LongitudinalPanelTimeAcceleration:
                            myTableCalibration.panelHFCalibration.accelerationTime = new UnitValue((double)tableCalib.GetField(), Units.Instance._01s);
                            break;
                        case (ushort)BELVEVEXProtocol.GetCalibrationParametersRampsSpeeds.LongitudinalPanelTimeDeceleration:
                            myTableCalibration.panelHFCalibration.decelerationTime = new UnitValue((double)tableCalib.GetField(), Units.Instance._01s);
                            break;

                        // COMPRESSION

                        case (ushort)BELVEVEXProtocol.GetCalibrationParametersRampsSpeeds.CompressionAccelerationTime:
                            myTableCalibration.compressionCalibration.CompressionAccelerationTime = new UnitValue((double)tableCalib.GetField(), Units.Instance._01s);
                            break;
                        case (ushort)BELVEVEXProtocol.GetCalibrationParametersRampsSpeeds.CompressionDecelerationTime:
                            myTableCalibration.compressionCalibration.CompressionDecelerationTime = new UnitValue((double)tableCalib.GetField(), Units.Instance._01s);
                            break;
                        case (ushort)BELVEVEXProtocol.GetCalibrationParametersRampsSpeeds.CompressionMaxDownSpeed:
                            myTableCalibration.compressionCalibration.CompressionMaxDownSpeed = Convert.ToUInt16(tableCalib.GetField());
                            break;
                        case (ushort)BELVEVEXProtocol.GetCalibrationParametersRampsSpeeds.CompressionMaxSpeed:
                            myTableCalibration.compressionCalibration.CompressionMaxSpeed = Convert.ToUInt16(tableCalib.GetField());
                            break;
                        case (ushort)BELVEVEXProtocol.GetCalibrationParametersRampsSpeeds.CompressionMaxUpSpeed:
                            myTableCalibration.compressionCalibration.CompressionMaxUpSpeed = Convert.ToUInt16(tableCalib.GetField());
                            break;

                        // FLAT PANEL

                        case (ushort)BELVEVEXProtocol.GetCalibrationParametersRampsSpeeds.FlatPanelAutomaticMaxSpeed:
                            myTableCalibration.flatPanelCalibration.maxJogSpeedAuto = new UnitValue((double)tableCalib.GetField(), Units.Instance._01mmPs);
                            break;
                        case (ushort)BELVEVEXProtocol.GetCalibrationParametersRampsSpeeds.FlatPanelJoysticksMaxSpeed:
                            myTableCalibration.flatPanelCalibration.maxJogSpeedManual = new UnitValue((double)tableCalib.GetField(), Units.Instance._01mmPs);
                            break;
                        case (ushort)BELVEVEXProtocol.GetCalibrationParametersRampsSpeeds.FlatPanelTimeAcceleration:
                            myTableCalibration.flatPanelCalibration.accelerationTime = new UnitValue((double)tableCalib.GetField(), Units.Instance._01s);
                            break;
                        case (ushort)BELVEVEXProtocol.GetCalibrationParametersRampsSpeeds.FlatPanelTimeDeceleration:
                            myTableCalibration.flatPanelCalibration.decelerationTime = new UnitValue((double)tableCalib.GetField(), Units.Instance._01s);
                            break;

                        // SID

                        case (ushort)BELVEVEXProtocol.GetCalibrationParametersRampsSpeeds.FocalKeyboardMaxSpeed:
                            myTableCalibration.sidCalibration.maxKeyboardSpeedAuto = Convert.ToUInt16(tableCalib.GetField());
                            break;
                        case (ushort)BELVEVEXProtocol.GetCalibrationParametersRampsSpeeds.FocalMaxSpeed:
                            myTableCalibration.sidCalibration.maxSpeed = Convert.ToUInt16(tableCalib.GetField());
                            break;

                        case (ushort)BELVEVEXProtocol.GetCalibrationParametersRampsSpeeds.FocalTimeAcceleration:
                            myTableCalibration.sidCalibration.accelerationTime = new UnitValue((double)tableCalib.GetField(), Units.Instance._01s);
                            break;
                        case (ushort)BELVEVEXProtocol.GetCalibrationParametersRampsSpeeds.FocalTimeDeceleration:
                            myTableCalibration.sidCalibration.decelerationTime = new UnitValue((double)tableCalib.GetField(), Units.Instance._01s);
                            break;

                        // TABLE LIFTER

                        case (ushort)BELVEVEXProtocol.GetCalibrationParametersRampsSpeeds.LifterAutomaticMaxSpeed:
                            myTableCalibration.lifterCalibration.maxJogSpeedAuto = new UnitValue((double)tableCalib.GetField(), Units.Instance._01mmPs);
                            break;
                        case (ushort)BELVEVEXProtocol.GetCalibrationParametersRampsSpeeds.LifterJoysticksMaxSpeed:
                            myTableCalibration.lifterCalibration.maxJogSpeedManual = new UnitValue((double)tableCalib.GetField(), Units.Instance._01mmPs);
                            break;

                        case (ushort)BELVEVEXProtocol.GetCalibrationParametersRampsSpeeds.LifterKeyboardMaxSpeed:
                            myTableCalibration.lifterCalibration.maxKeyboardSpeedAuto = Convert.ToUInt16(tableCalib.GetField());
                            break;

                        case (ushort)BELVEVEXProtocol.GetCalibrationParametersRampsSpeeds.LifterTimeAcceleration:
                            myTableCalibration.lifterCalibration.accelerationTime = new UnitValue((double)tableCalib.GetField(), Units.Instance._01s);
                            break;
                        case (ushort)BELVEVEXProtocol.GetCalibrationParametersRampsSpeeds.LifterTimeDeceleration:
                            myTableCalibration.lifterCalibration.decelerationTime = new UnitValue((double)tableCalib.GetField(), Units.Instance._01s);
                            break;

                        // PANELIO
                        case (ushort)BELVEVEXProtocol.GetCalibrationParametersRampsSpeeds.TransversalPanelKeyboardMaxSpeed:
                            myTableCalibration.panelIOCalibration.maxKeyboardSpeedAuto = Convert.ToUInt16(tableCalib.GetField());
                            break;
                        case (ushort)BELVEVEXProtocol.GetCalibrationParametersRampsSpeeds.TransversalPanelMaxSpeed:
                            myTableCalibration.panelIOCalibration.maxSpeed = Convert.ToUInt16(tableCalib.GetField());
                            break;

                        case (ushort)BELVEVEXProtocol.GetCalibrationParametersRampsSpeeds.TransversalPanelTimeAcceleration:
                            myTableCalibration.panelIOCalibration.accelerationTime = new UnitValue((double)tableCalib.GetField(), Units.Instance._01s);
                            break;
                        case (ushort)BELVEVEXProtocol.GetCalibrationParametersRampsSpeeds.TransversalPanelTimeDeceleration:
                            myTableCalibration.panelIOCalibration.decelerationTime = new UnitValue((double)tableCalib.GetField(), Units.Instance._01s);
                            break;

                        // TUBE

                        case (ushort)BELVEVEXProtocol.GetCalibrationParametersRampsSpeeds.TubeAutomaticMaxSpeed:
                            myTableCalibration.tubeCalibration.maxJogSpeedAuto = new UnitValue((double)tableCalib.GetField(), Units.Instance._01degPs);
                            break;
                        case (ushort)BELVEVEXProtocol.GetCalibrationParametersRampsSpeeds.TubeJoysticksMaxSpeed:
                            myTableCalibration.tubeCalibration.maxJogSpeedManual = new UnitValue((double)tableCalib.GetField(), Units.Instance._01degPs);
                            break;

                        case (ushort)BELVEVEXProtocol.GetCalibrationParametersRampsSpeeds.TubeKeyboardMaxSpeed:
                            myTableCalibration.tubeCalibration.maxKeyboardSpeedAuto = Convert.ToUInt16(tableCalib.GetField());
                            break;

                        case (ushort)BELVEVEXProtocol.GetCalibrationParametersRampsSpeeds.TubeTimeAcceleration:
                            myTableCalibration.tubeCalibration.accelerationTime = new UnitValue((double)tableCalib.GetField(), Units.Instance._01s);
                            break;
                        case (ushort)BELVEVEXProtocol.GetCalibrationParametersRampsSpeeds.TubeTimeDeceleration:
                            myTableCalibration.tubeCalibration.decelerationTime = new UnitValue((double)tableCalib.GetField(), Units.Instance._01s);
                            break;

                        // SFD 

                        case (ushort)BELVEVEXProtocol.GetCalibrationParametersRampsSpeeds.GridOscillationSpeed:
                            myTableCalibration.SFDCalibration.GridOscillationSpeed = Convert.ToUInt16(tableCalib.GetField());
                            break;

                        // Tomo advanced options

                        case (ushort)BELVEVEXProtocol.GetCalibrationParametersRampsSpeeds.TomoAccelerationTime:
                            // Unlike the other times, the tomography ramp is stored with the ms
                            // unit rather than _01s.
                            myTableCalibration.variousCalibration.TomoRampSpeed = new UnitValue((double)tableCalib.GetField(), Units.Instance.ms);
                            break;
                    }
                }

                // This is reported only after the whole batch is stored, so anything that reacts
                // to this answer can already read every stored field of the batch. The second
                // argument is false here.
                myProcessManager.newAnswerReceived((byte)PlatinumTools.ProtocolMessages.RECORD_TABLE_RAMPS_SPEEDS, false);

            }
            catch (Exception error)
            {
                // A failure anywhere in the batch skips the answer above, so this call never
                // reports RECORD_TABLE_RAMPS_SPEEDS. Fields stored before the failure stay
                // changed.
                myLogs.addLogEntry("Unable to process table ramps & speeds calibration - " + PlatinumTools.getEntireExceptionMessage(error), EventTypes.error);
            }
        }
        
        /// <summary>
        /// Writes a trace line with the local time as HH:mm:ss.fff, the axis and the value, then
        /// hands the request to myProtocol. Nothing is stored in myTableCalibration here.
        /// </summary>
        public void setCalibrationCenterValue(ushort axis, UnitValue val)
        {
            Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Calibration | Control | recordCenterValue(Axis=" + axis + ", Value=" + val.ToString() + ")");
            myProtocol.setCalibrationCenterValue(axis, val);
        }
        #endregion

        #region Collimator light, APR, buttons

        /// <summary>
        /// Keeps lightStatus in step with the collimator light and raises CollimatorLightEvent only
        /// on a change, passing the received arguments on unchanged. A repeated report of the same
        /// state raises nothing.
        /// </summary>
        private void collimatorLighted(object sender, BoolEventArgs e)
        {
            if (lightStatus != e.myParam)
            {
                lightStatus = e.myParam;
                if (CollimatorLightEvent != null)
                {
                    CollimatorLightEvent(this, e);
                }
            }
        }

        /// <summary>
        /// Relays the axis positions to aprSentToTableHandlers, with this service as sender.
        /// Nothing is stored.
        /// </summary>
        private void aprSent(object sender, ObjectEventArgs<AxisPositions[]> e)
        {
            if (aprSentToTableHandlers != null)
            {
                aprSentToTableHandlers(this, e);
            }
        }

        /// <summary>
        /// The bool carried by the event is not read. The distant console's current preparation
        /// state is read instead, and true marks the call as coming from the distant console.
        /// </summary>
        private void sendPrepPressedDistantConsole(object sender, BoolEventArgs e)
        {
            prepPressedChanged(true, myDistantConsole.isPreparationButtonPressed);
        }

        private void sendPrepPressed(object sender, BoolEventArgs e)
        {
        }

        /// <summary>
        /// Merges the local and distant preparation buttons into one pressed state and acts only
        /// when that state differs from lastPreparationButtonPressed. For example, suppose
        /// multiconsoleMode is 1 and the distant button is still held. A local release
        /// (isOutputPressed false) then gives pressed true, so nothing changes until both buttons
        /// are released.
        /// </summary>
        private void prepPressedChanged(bool distantConsoleEvent, bool isOutputPressed)
        {
            bool changed = false;
            bool pressed = false;

            // For a distant console event, isOutputPressed is ignored and the distant state alone
            // decides. With multiconsoleMode 0, a distant event always yields false.
            if ((isOutputPressed && !distantConsoleEvent)
                || (myApp.settings.multiconsoleMode != 0 && myDistantConsole.isPreparationButtonPressed))
            {
                pressed = true;
            }

            if (lastPreparationButtonPressed != pressed)
            {
                lastPreparationButtonPressed = pressed;
                changed = true;

                // The generator information is rebuilt with the new button state only while both
                // earlier values are known. setActive(false) clears previousGeneratorStatus, so
                // after deactivation the earlier information object is kept until a status is
                // known again.
                if (previousGeneratorStatus.HasValue && previousExosureTime.HasValue)
                {
                    myLastGeneratorInformation = new WSGeneratorInformation(Convert.ToDouble(previousExosureTime), Convert.ToByte(previousGeneratorStatus), lastPreparationButtonPressed);
                }

                if (PrepPressed != null)
                {
                    PrepPressed(this, new BoolEventArgs(pressed));
                }
            }

            // Generator information goes out on the Rennoto link only on a change and only once an
            // information object exists. An unchanged state sends nothing.
            if (isAllowedToInitiateWSPacket() && myRennotoProtocol != null)
            {
                if (changed && myLastGeneratorInformation != null)
                {
                    myRennotoProtocol.sendGeneratorInformation(myLastGeneratorInformation.exposureTime, myLastGeneratorInformation.generatorStatus, myLastGeneratorInformation.prepPressed);
                }
            }

            // Only local changes are echoed to the distant console, so a change that came from the
            // distant console is not sent back to it.
            if (changed && myApp.settings.multiconsoleMode != 0 && !distantConsoleEvent)
            {
                myDistantConsole.firePreparationPressedEvent(lastPreparationButtonPressed);
            }
        }

        /// <summary>
        /// Relays the release to JoysticksReleased with a new empty EventArgs rather than the
        /// received one.
        /// </summary>
        private void joysticksWereReleased(object sender, EventArgs e)
        {
            if (JoysticksReleased != null)
            {
                JoysticksReleased(this, new EventArgs());
            }
        }

        /// <summary>
        /// As with preparation, the event's bool is ignored and the distant console's fluoroscopy
        /// state is read instead.
        /// </summary>
        private void sendScopyPressedDistantConsole(object sender, BoolEventArgs e)
        {
            scopyPressedChanged(true, myDistantConsole.isFluoroscopyButtonPressed);
        }

        private void sendScopyPressed(object sender, BoolEventArgs e)
        {
        }

        /// <summary>
        /// Applies the same merge rule as prepPressedChanged to the fluoroscopy button, tracked in
        /// lastFluoroscopyButtonPressed. It sends no generator information.
        /// </summary>
        private void scopyPressedChanged(bool distantConsoleEvent, bool isOutputEnabled)
        {
            bool pressed = false;

            // With multiconsoleMode 0, only a local event can set pressed, and a distant event
            // always gives false.
            if ((isOutputEnabled && !distantConsoleEvent)
                || (myApp.settings.multiconsoleMode != 0 && myDistantConsole.isFluoroscopyButtonPressed))
            {
                pressed = true;
            }

            if (lastFluoroscopyButtonPressed != pressed)
            {
                lastFluoroscopyButtonPressed = pressed;

                if (ScopyPressed != null)
                {
                    ScopyPressed(this, new BoolEventArgs(pressed));
                }

                // The echo sits inside the change check, so the distant console hears only local
                // changes and never a repeat of its own.
                if (myApp.settings.multiconsoleMode != 0 && !distantConsoleEvent)
                {
                    myDistantConsole.fireFluoroscopyPressedEvent(lastFluoroscopyButtonPressed);
                }
            }
        }

        /// <summary>
        /// Each part of the command is applied only when its nullable field is present. An absent
        /// fluoroscopy or preparation value leaves that button's state as it was.
        /// </summary>
        private void tableManualCommandsReceived(object sender, ObjectEventArgs<TableManualCommands> e)
        {
            // Read once per call. Its value sets how long a preparation release is held back
            // before it is applied.
            ushort? protocolTimer = myApp.settings.ProtocolTimer;

            if (e.myParam.fluoroscopyEnabled.HasValue)
            {
                bool fluoroscopyEnabled = Convert.ToBoolean(e.myParam.fluoroscopyEnabled);
                scopyPressedChanged(false, fluoroscopyEnabled);
            }

            if (e.myParam.preparationEnabled.HasValue)
            {
                bool enabled = Convert.ToBoolean(e.myParam.preparationEnabled);

                // A press, or any release when the delay is 0 or not set, is applied at once. A
                // pending delayed release is stopped first, so a press that arrives before the
                // timer fires means the earlier release is never applied and the button stays
                // pressed throughout.
                if (enabled || protocolTimer.GetValueOrDefault() == 0)
                {
                    // prepReleasedTimer must already hold a timer before the first command
                    // arrives, because its Enabled is read here and in the release branch before
                    // this method creates one.
                    if (prepReleasedTimer.Enabled)
                    {
                        prepReleasedTimer.Stop();
                    }
                    prepPressedChanged(false, enabled);
                }
                else if (!prepReleasedTimer.Enabled)
                {
                    // delay the preparation release
                    prepReleasedTimer = new PlatinumTimer();
                    // With AutoReset false the timer fires once. A further release while this
                    // timer runs takes neither branch, so the delay is not restarted and still
                    // counts from the first release.
                    prepReleasedTimer.AutoReset = false;
                    // The lambda captures enabled, which is false on this path. When the timer
                    // fires, the release goes through the same merge rule as a direct call.
                    prepReleasedTimer.Elapsed += (s, args) => prepPressedChanged(false, enabled);
                    // A null ProtocolTimer counts as 0 and takes the first branch. A value of 0
                    // never reaches this line, because 0 is taken by the first branch.
                    prepReleasedTimer.Interval = Convert.ToUInt16(protocolTimer);
                    prepReleasedTimer.Start();
                }
            }
        }

        #endregion

        #region Cassette, tomography, workstation data

        /// <summary>
        /// Stores the latest cassette report and turns position 0 into a CASSETTE_INSERTED answer
        /// and position 2 into a CASSETTE_REMOVED answer. Any other position only updates
        /// myCassetteInformation and is passed on to subscribers.
        /// </summary>
        private void cassetteInformationReceived(object sender, ObjectEventArgs<CassetteInformation> e, bool getAnswer)
        {
            myCassetteInformation = e.myParam;

            if (myCassetteInformation.cassettePosition == 0)
            {
                myProcessManager.newAnswerReceived((byte)PlatinumTools.ProtocolMessages.CASSETTE_INSERTED, true);
            }
            else if (myCassetteInformation.cassettePosition == 2)
            {
                myProcessManager.newAnswerReceived((byte)PlatinumTools.ProtocolMessages.CASSETTE_REMOVED, true);
            }

            if (CassetteInformationReceived != null)
            {
                CassetteInformationReceived(this, e);
            }
        }

        /// <summary>
        /// Stores the report and treats the tomography as finished when finishedSlices equals
        /// numberOfSlices, so a report of 0 of 0 slices also counts. TOMOGRAPHY_FINISHED is
        /// reported for every such report, not just the first.
        /// </summary>
        private void tomographyInformationReceived(object sender, ObjectEventArgs<TomographyInformation> e)
        {
            myTomographyInformation = e.myParam;

            if (myTomographyInformation.finishedSlices == myTomographyInformation.numberOfSlices)
            {
                myProcessManager.newAnswerReceived((byte)PlatinumTools.ProtocolMessages.TOMOGRAPHY_FINISHED, true);
            }

            if (TomographyInformationReceived != null)
            {
                TomographyInformationReceived(this, e);
            }
        }

        /// <summary>
        /// Raw workstation bytes go to the BELVEVEX link while it is open. Otherwise they go to the
        /// Rennoto link. When both links are closed, the data is dropped without notice.
        /// </summary>
        public void sendBruteBELVEVEXData(byte[] data)
        {
            if (!areBELVEVEXCommunicationsClosed)
            {
                myBELVEVEXProtocol.sendBruteBELVEVEXData(data);
                // Returning here keeps the data off the Rennoto link, so it never goes out on both
                // links.
                return;
            }

            if (!areRennotoCommunicationsClosed)
            {
                myRennotoProtocol.sendBruteWorkstationData(data);
            }
        }

        /// <summary>
        /// Data from the distant console is handled only while this table is active. The link to
        /// use comes from the other console's communication state: 3 selects Rennoto and 1 selects
        /// BELVEVEX. Any other state is logged as a configuration error.
        /// </summary>
        public void processBruteBELVEVEXData(byte[] data)
        {
            if (!isTableActive())
            {
                return;
            }

            // Rennoto is checked first. A state of 3 with no Rennoto protocol falls through and
            // also fails the next test, which needs state 1, so it ends in the error log.
            if (myDistantConsole.OtherConsoleCommunicationsEstablished == 3 && myRennotoProtocol != null)
            {
                myRennotoProtocol.processBruteData(data);
                return;
            }

            if (myDistantConsole.OtherConsoleCommunicationsEstablished == 1 && myBELVEVEXProtocol != null)
            {
                myBELVEVEXProtocol.processBruteData(data);
                return;
            }

            myLogs.addLogEntry("Dual console : wrong configuration detected - Distant console asks to process brute data whereas no distant Workstation communication is detected!", EventTypes.error);
        }

        #endregion

        #region Table states

        /// <summary>
        /// Forwards straight to the table protocol. No local state changes.
        /// </summary>
        public void resetMoveCommands()
        {
            myProtocol.resetMoveCommands();
        }

        /// <summary>
        /// The answer is reported and tableErrorDisplayed is cleared before
        /// updateDRXGeneratorStatus runs, so the recomputed status no longer counts the table
        /// error. Other conditions can still force status 6.
        /// </summary>
        public void resetError()
        {
            myProtocol.resetError();
            myProcessManager.newAnswerReceived((byte)PlatinumTools.ProtocolMessages.RESET_ERROR, true);
            tableErrorDisplayed = false;
            updateDRXGeneratorStatus();
        }

        /// <summary>
        /// Stores the flips before raising imageFlipChangedHandlers, so a handler reading
        /// myImageFlips sees the new value.
        /// </summary>
        private void imageFlipChanged(object sender, ObjectEventArgs<ImageFlips> e, bool getAnswer)
        {
            myImageFlips = e.myParam;
            if (imageFlipChangedHandlers != null)
            {
                imageFlipChangedHandlers(this, e);
            }
        }

        /// <summary>
        /// Same order for the auto mode flag: isInCollimatorAutoMode is set first, then the
        /// handlers run with the received arguments. This happens on every report, whether or not
        /// the value changed.
        /// </summary>
        private void collimatorAutoMode(object sender, BoolEventArgs e, bool getAnswer)
        {
            isInCollimatorAutoMode = e.myParam;
            if (collimatorAutoModeHandlers != null)
            {
                collimatorAutoModeHandlers(this, e);
            }
        }

        /// <summary>
        /// Relays only. No flag is kept for the key mode.
        /// </summary>
        private void collimatorAutoKeyMode(object sender, BoolEventArgs e)
        {
            if (collimatorAutoKeyModeHandlers != null)
            {
                collimatorAutoKeyModeHandlers(this, e);
            }
        }

        /// <summary>
        /// The COLLIMATOR_FILTER answer is reported on every call, with getAnswer inverted.
        /// Handlers run only when the filter ID changes, and they get a new IntEventArgs with that
        /// ID.
        /// </summary>
        private void collimatorFilter(object sender, IntEventArgs e, bool getAnswer)
        {
            bool changed = false;

            if (myCollimatorFilterID != e.myParam)
            {
                myCollimatorFilterID = e.myParam;
                changed = true;
            }

            myProcessManager.newAnswerReceived((byte)PlatinumTools.ProtocolMessages.COLLIMATOR_FILTER, !getAnswer);

            if (changed && collimatorFilterChangedHandlers != null)
            {
                collimatorFilterChangedHandlers(this, new IntEventArgs(e.myParam));
            }
        }

        /// <summary>
        /// isTableAligned is nullable, so the first report after it is null always counts as a
        /// change. Handlers, the TABLE_ALIGNMENT answer and the log entry all happen only on a
        /// change, and a repeated report does none of them.
        /// </summary>
        private void tableAlignmentReceived(object sender, BoolEventArgs e, bool getAnswer)
        {
            bool aligned = e.myParam;

            if (isTableAligned != aligned)
            {
                isTableAligned = aligned;

                if (tableAlignedHandlers != null)
                {
                    tableAlignedHandlers(this, new BoolEventArgs(aligned));
                }

                myProcessManager.newAnswerReceived((byte)PlatinumTools.ProtocolMessages.TABLE_ALIGNMENT, !getAnswer);
                myLogs.tableIsAligned(aligned);
            }
        }

        /// <summary>
        /// An unknown alignment (null) reads as not aligned.
        /// </summary>
        public bool areAxisAligned()
        {
            return isTableAligned.HasValue && isTableAligned.Value;
        }

        /// <summary>
        /// Returns the tableAligning flag as it stands. Nothing here sets it.
        /// </summary>
        public bool areAxisAligning()
        {
            return tableAligning;
        }

        /// <summary>
        /// Only signals that the GET_POSITION answer arrived, with false as the second argument.
        /// The position data is not handled here.
        /// </summary>
        private void getPositionReceived(object sender, EventArgs e)
        {
            myProcessManager.newAnswerReceived((byte)PlatinumTools.ProtocolMessages.GET_POSITION, false);
        }

        /// <summary>
        /// The flag and the generator status are refreshed on every report, even when the state has
        /// not changed.
        /// </summary>
        private void emergencyButtonStateReceived(object sender, BoolEventArgs e, bool getAnswer)
        {
            emergencyButtonPressed = e.myParam;
            if (emergencyButtonStateHandlers != null)
            {
                emergencyButtonStateHandlers(this, new BoolEventArgs(emergencyButtonPressed));
            }
            updateDRXGeneratorStatus();
        }

        /// <summary>
        /// Picks the status sent to the generator: status 6 when any of the five conditions holds,
        /// else the last real generator status. For example, with the emergency button pressed and
        /// communications open, the first condition gives 6. Once the button is released and no
        /// other condition holds, lastRealGeneratorStatus is resent, and if none is known yet,
        /// nothing is sent.
        /// </summary>
        private void updateDRXGeneratorStatus()
        {
            // A disconnected generator counts only when multiconsoleMode is not 2. Closed
            // communications count only while this table is active, and the latching error counts
            // only while the generator is connected.
            bool errorStatus = (emergencyButtonPressed && !areCommunicationsClosed)
                || (areCommunicationsClosed && isTableActive())
                || (!myGeneratorManager.isConnected() && myApp.settings.multiconsoleMode != 2)
                || (tableErrorDisplayed && !areCommunicationsClosed)
                || (latchingErrorDisplayed && myGeneratorManager.isConnected());

            if (errorStatus)
            {
                sendGeneratorStatus(6);
                return;
            }

            if (lastRealGeneratorStatus.HasValue)
            {
                sendGeneratorStatus(lastRealGeneratorStatus.Value);
            }
        }

        /// <summary>
        /// Relays the service key state in a new BoolEventArgs. Nothing is stored.
        /// </summary>
        private void serviceKeyReceived(object sender, BoolEventArgs e, bool getAnswer)
        {
            if (serviceKeyHandlers != null)
            {
                serviceKeyHandlers(this, new BoolEventArgs(e.myParam));
            }
        }

        /// <summary>
        /// Stores the input in suspensionUsed before raising the handlers with it.
        /// </summary>
        private void directModeInputReceived(object sender, BoolEventArgs e, bool getAnswer)
        {
            suspensionUsed = e.myParam;
            if (directModeInputActivatedHandlers != null)
            {
                directModeInputActivatedHandlers(this, new BoolEventArgs(suspensionUsed));
            }
        }

        /// <summary>
        /// Checks the asked mode number against the current alignment and mover status. Both values
        /// must be known, or every mode gives false.
        /// </summary>
        public bool isInThisMode(int platinumMode)
        {
            if (!isTableAligned.HasValue || !currentMoverStatus.HasValue)
            {
                return false;
            }

            bool aligned = isTableAligned.Value;
            int moverStatus = currentMoverStatus.Value;
            // Statuses 5 to 10 are the special ones, and any other status counts as standard.
            // Alignment splits a standard status into mode 0 (aligned) and mode 1 (not aligned).
            bool standardMover = moverStatus != 6 && moverStatus != 8 && moverStatus != 9
                && moverStatus != 10 && moverStatus != 5 && moverStatus != 7;

            // Examples: aligned with status 3 gives mode 0, and aligned with status 6 gives mode
            // 2, but not aligned with status 6 matches no mode. Status 8 gives mode 4 whether
            // aligned or not, and status 7 matches no mode at all.
            switch (platinumMode)
            {
                case 0:
                    return aligned && standardMover;
                case 1:
                    return !aligned && standardMover;
                case 2:
                    return aligned && moverStatus == 6;
                case 3:
                    return aligned && moverStatus == 5;
                case 4:
                    return moverStatus == 8;
                case 5:
                    return aligned && moverStatus == 9;
                case 6:
                    return aligned && moverStatus == 10;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Uses the mode stored in the workstation's ID, so the same rules apply.
        /// </summary>
        public bool isInThisMode(Workstation workstation)
        {
            return isInThisMode(workstation.myID.tableMode);
        }

        /// <summary>
        /// Values outside -100 to 100, or a missing protocol, are dropped without a log entry. Only
        /// an exception from the protocol call is logged.
        /// </summary>
        public void setIrisJogValue(int val)
        {
            try
            {
                if (myProtocol != null && val <= 100 && val >= -100)
                {
                    myProtocol.setIrisJogValue(val);
                }
            }
            catch (Exception error)
            {
                myLogs.addLogEntry("TableService setIrisJogValue - " + PlatinumTools.getEntireExceptionMessage(error), EventTypes.error);
            }
        }

        /// <summary>
        /// loadingAPRHandlers are told false before the link is closed. Both calls sit in one try,
        /// so if a handler throws, the close is skipped and only the log entry is written.
        /// </summary>
        public void closeCommunications()
        {
            try
            {
                if (loadingAPRHandlers != null)
                {
                    loadingAPRHandlers(this, new BoolEventArgs(false));
                }
                myProtocol.closeCommunications();
            }
            catch (Exception error)
            {
                myLogs.addLogEntry("TableService closeCommunications - " + PlatinumTools.getEntireExceptionMessage(error), EventTypes.error);
            }
        }

        /// <summary>
        /// Deactivation clears previousGeneratorStatus and ends the running process before isActive
        /// turns false, while activation only sets the flag. With previousGeneratorStatus null,
        /// prepPressedChanged stops rebuilding the generator information until a new status is
        /// known.
        /// </summary>
        public void setActive(bool activate)
        {
            if (!activate)
            {
                previousGeneratorStatus = null;
                myProcessManager.endOfProcess(true);
            }
            isActive = activate;
        }

        /// <summary>
        /// Only sets the flag. Nothing is sent here.
        /// </summary>
        public void stitchingBegins()
        {
            BELVEVEXWaitsForStitchingPositionLoaded = true;
        }

        /// <summary>
        /// Acts only when workstationType is 1. If the link is already closed,
        /// BELVEVEXSocketConnexionFailed(false) is called instead of closing again. Otherwise the
        /// protocol, when present, is closed, and a failure is logged.
        /// </summary>
        public void closeBELVEVEXCommunications()
        {
            if (myApp.settings.workstationType == 1)
            {
                if (areBELVEVEXCommunicationsClosed)
                {
                    BELVEVEXSocketConnexionFailed(false);
                    return;
                }

                try
                {
                    if (myBELVEVEXProtocol != null)
                    {
                        myBELVEVEXProtocol.closeCommunications();
                    }
                }
                catch (Exception error)
                {
                    myLogs.addLogEntry("BELVEVEX closeCommunications - " + PlatinumTools.getEntireExceptionMessage(error), EventTypes.error);
                }
            }
        }

        #endregion

        #region Collimator calibration

        /// <summary>
        /// Runs as a chain of steps. First the ramps and speeds are sent, and the offsets are sent
        /// only after an ACK. Each step waits up to 3000 ms for ACK or ERROR. The CalibrationParametersSet event gets
        /// false on an ERROR or a cancellation, and true only after the offsets are ACKed.
        /// </summary>
        public void setCollimatorCalibrationOffsetsSpeeds(CollimatorCalibration calib)
        {
            // Steps are enqueued in the order they must run. Each step that sends a command is
            // followed by one that reads its answer.
            Queue<PlatinumProcess.Execute> steps = new Queue<PlatinumProcess.Execute>();

            // ramps & speeds
            steps.Enqueue(() =>
            {
                // The possible answers are reset and set, and the 3000 timeout is started, before
                // the command is sent. A reply that comes back quickly is therefore already
                // expected.
                mySocketProcessManager.resetPossibleAnswers();
                mySocketProcessManager.addPossibleAnswer((byte)PlatinumTools.ProtocolMessages.COMMAND_ACK);
                mySocketProcessManager.addPossibleAnswer((byte)PlatinumTools.ProtocolMessages.COMMAND_ERROR);
                mySocketProcessManager.startProcessTimeout(3000u);
                myProtocol.setCollimatorRampsSpeedsCalibration(calib);
            });

            // offsets
            steps.Enqueue(() =>
            {
                mySocketProcessManager.resetProcessTimer();
                // ERROR is checked before ACK. On ERROR the process is ended and the offsets are
                // never sent.
                if (mySocketProcessManager.getAnswer((byte)PlatinumTools.ProtocolMessages.COMMAND_ERROR))
                {
                    myLogs.addLogEntry("Unable to set collimator ramp & speeds calibration", EventTypes.error);
                    if (CalibrationParametersSet != null)
                    {
                        CalibrationParametersSet(this, new BoolEventArgs(false));
                    }
                    mySocketProcessManager.endOfProcess();
                    return;
                }

                // Sending the offsets re-arms the same two answers and a fresh 3000 timeout, so
                // the result step reads the answer to the offsets, not to the ramps.
                if (mySocketProcessManager.getAnswer((byte)PlatinumTools.ProtocolMessages.COMMAND_ACK))
                {
                    mySocketProcessManager.resetPossibleAnswers();
                    mySocketProcessManager.addPossibleAnswer((byte)PlatinumTools.ProtocolMessages.COMMAND_ACK);
                    mySocketProcessManager.addPossibleAnswer((byte)PlatinumTools.ProtocolMessages.COMMAND_ERROR);
                    mySocketProcessManager.startProcessTimeout(3000u);
                    myProtocol.setCollimatorOffsetsCalibration(calib);
                }
            });

            // result
            steps.Enqueue(() =>
            {
                mySocketProcessManager.resetProcessTimer();
                // A true result needs both an ACK and a subscriber. endOfProcess is called below
                // whatever the answer was.
                if (mySocketProcessManager.getAnswer((byte)PlatinumTools.ProtocolMessages.COMMAND_ERROR))
                {
                    myLogs.addLogEntry("Unable to set collimator offsets calibration", EventTypes.error);
                    if (CalibrationParametersSet != null)
                    {
                        CalibrationParametersSet(this, new BoolEventArgs(false));
                    }
                }
                else if (mySocketProcessManager.getAnswer((byte)PlatinumTools.ProtocolMessages.COMMAND_ACK) && CalibrationParametersSet != null)
                {
                    CalibrationParametersSet(this, new BoolEventArgs(true));
                }
                mySocketProcessManager.endOfProcess();
            });

            // The callback reports false only when the run was cancelled. A normal end reports
            // nothing extra, since the steps have already raised the event.
            mySocketProcessManager.executeCompositeCommands(steps, "setCollimatorCalibrationOffsetSpeeds (Table)", new PlatinumProcess.BoolExecute((bool cancelled) =>
            {
                if (cancelled && CalibrationParametersSet != null)
                {
                    CalibrationParametersSet(this, new BoolEventArgs(false));
                }
            }));
        }

        /// <summary>
        /// A single-command version of the same pattern. The options are sent, and CalibrationParametersSet reports the
        /// ACK or the ERROR.
        /// </summary>
        public void setCollimatorCalibrationOptions(CollimatorCalibration calib)
        {
            Queue<PlatinumProcess.Execute> steps = new Queue<PlatinumProcess.Execute>();

            // Same setup as the ramps step: the answers and the 3000 timeout are armed before the
            // options are sent.
            steps.Enqueue(() =>
            {
                mySocketProcessManager.resetPossibleAnswers();
                mySocketProcessManager.addPossibleAnswer((byte)PlatinumTools.ProtocolMessages.COMMAND_ACK);
                mySocketProcessManager.addPossibleAnswer((byte)PlatinumTools.ProtocolMessages.COMMAND_ERROR);
                mySocketProcessManager.startProcessTimeout(3000u);
                myProtocol.setCollimatorCalibrationOptions(calib);
            });

            steps.Enqueue(() =>
            {
                mySocketProcessManager.resetProcessTimer();
                // On ERROR the event gets false and the process ends, and on ACK it gets true and
                // the process ends. With neither answer, this step raises nothing and does not end
                // the process.
                if (mySocketProcessManager.getAnswer((byte)PlatinumTools.ProtocolMessages.COMMAND_ERROR))
                {
                    myLogs.addLogEntry("Unable to load collimator calibration", EventTypes.error);
                    if (CalibrationParametersSet != null)
                    {
                        CalibrationParametersSet(this, new BoolEventArgs(false));
                    }
                    mySocketProcessManager.endOfProcess();
                    return;
                }

                if (mySocketProcessManager.getAnswer((byte)PlatinumTools.ProtocolMessages.COMMAND_ACK))
                {
                    if (CalibrationParametersSet != null)
                    {
                        CalibrationParametersSet(this, new BoolEventArgs(true));
                    }
                    mySocketProcessManager.endOfProcess();
                }
            });

            // As above, false is raised only on cancellation.
            mySocketProcessManager.executeCompositeCommands(steps, "setCollimatorCalibrationOptions (Table)", new PlatinumProcess.BoolExecute((bool cancelled) =>
            {
                if (cancelled && CalibrationParametersSet != null)
                {
                    CalibrationParametersSet(this, new BoolEventArgs(false));
                }
            }));
        }

        #endregion
    }
}
