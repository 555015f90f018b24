/*
 * Turns packets received from the table into application-level events, raised from this partial
 * ProtocolImplementation class. Handlers take either pre-parsed Data sets keyed by an HCode, or
 * raw LinkedList<byte> frames that are walked by index, and sort values into axis positions,
 * encoder or collimator latches, grid status, movement inhibitions, button and light states,
 * errors and warnings. Positions are wrapped in AxisPositions with a unit and a display target
 * chosen by the from...ToProtocolUnit and from...ToIHM helpers. Each event is raised only if it
 * has subscribers, and several frame handlers raise their summary events after the whole frame has
 * been read. Two public methods build and send detector set packets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO.Ports;
using System.Windows.Controls;

namespace PlatinumView
{
    public partial class ProtocolImplementation
    {
        /// <summary>
        /// Splits one encoder-values packet into three kinds of Data by HCode. The mover status is
        /// reported at once, the six axis codes become axisPositions, and the four encoder codes
        /// become encoderLatches. Any other HCode is ignored.
        /// </summary>
        private void tableEncoderValuesReceived(System.Object sender, HashSetArgs<Data> e)
        {
            HashSet<Data> positions = e.myParam;

            HashSet<AxisPositions> axisPositions = new HashSet<AxisPositions>();
            HashSet<AxisPositions> encoderLatches = new HashSet<AxisPositions>();

            foreach (Data position in positions)
            {
                // The mover status is forwarded as soon as it is met in the loop, so it reaches
                // subscribers before the position sets that are raised after the loop.
                if (position.GetHCode() == (byte)BELVEVEXProtocol.TableEncoderValues.moverStatus)
                {
                    if (MoverStatusChanged != null)
                    {
                        MoverStatusChanged.Invoke(this, new IntEventArgs(position.GetField()), false);
                    }
                }
                else if (position.GetHCode() == (byte)BELVEVEXProtocol.TableEncoderValues.longPanelPosition || position.GetHCode() == (byte)BELVEVEXProtocol.TableEncoderValues.flatPanelPosition ||
                    position.GetHCode() == (byte)BELVEVEXProtocol.TableEncoderValues.columnPosition || position.GetHCode() == (byte)BELVEVEXProtocol.TableEncoderValues.tiltingPosition ||
                    position.GetHCode() == (byte)BELVEVEXProtocol.TableEncoderValues.tubePosition || position.GetHCode() == (byte)BELVEVEXProtocol.TableEncoderValues.lifterlPosition)
                {
                    // The raw field becomes a double without scaling. The HCode picks both the
                    // protocol unit and the display target through the two conversion helpers.
                    AxisPositions axisPosition = new AxisPositions(Convert.ToDouble(position.GetField()),
                        fromTableEncoderValuesToProtocolUnit(position.GetHCode()),
                        fromTableEncoderValuesToIHM(position.GetHCode()));

                    axisPositions.Add(axisPosition);
                }
                else if (position.GetHCode() == (byte)BELVEVEXProtocol.TableEncoderValues.focalEncoderValue || position.GetHCode() == (byte)BELVEVEXProtocol.TableEncoderValues.transPanelEncoderValue 
                    || position.GetHCode() == (byte)BELVEVEXProtocol.TableEncoderValues.compressionForceEncoderValue || position.GetHCode() == (byte)BELVEVEXProtocol.TableEncoderValues.compressionPositionEncoderValue)
                {
                    // Encoder latches are given Units.Instance.none in place of a protocol unit.
                    // Only the display target is looked up from the HCode.
                    AxisPositions encoderLatch = new AxisPositions(Convert.ToDouble(position.GetField()),
                        Units.Instance.none,
                        fromTableEncoderValuesToIHM(position.GetHCode()));

                    encoderLatches.Add(encoderLatch);
                }                
            }

            // Both sets are raised even when they are empty. The positions event passes false as
            // its third argument, while the latch event takes no such flag.
            if (GetPositionsReceivedEvent != null)
            {
                GetPositionsReceivedEvent.Invoke(this, new HashSetArgs<AxisPositions>(axisPositions), false);
            }

            if (ADCValuesReceivedEvent != null)
            {
                ADCValuesReceivedEvent.Invoke(this, new HashSetArgs<AxisPositions>(encoderLatches));
            }
        }

        /// <summary>
        /// Walks a raw table-state frame made of action/value pairs. Some actions fire their event
        /// while the walk is still going on. Positions, collimator latches, grid status and
        /// movement inhibitions are collected and raised after the walk, in a fixed order that ends
        /// with TableInformationProcessed.
        /// </summary>
        private void tableStateReceived(System.Object sender, ObjectEventArgs<LinkedList<byte>> e)
        {
            LinkedList<byte> datas = e.myParam;

            HashSet<AxisPositions> axisPositions = new HashSet<AxisPositions>();
            HashSet<AxisPositions> encoderLatches = new HashSet<AxisPositions>();
            MovementsForbidden movementsForbidden = new MovementsForbidden();

            // Read through the sequential LinkedList
            int pos = 1;
            // Byte 0 is skipped and byte 1 holds the count of bytes that follow it, so the pairs
            // start at index 2 and pos is left there.
            byte nbElem = datas.ElementAt(pos++);

            byte moverStatus = 4;
            // Starts false and can only become true, when the tracking byte equals 1.
            bool allerRetour = false;

            int gridType = 0;
            // If the frame has no grid support position action, the grid status raised at the end
            // reports NO_GRID_MOUNTED with type 0.
            int gridPosition = (byte)GridPositions.NO_GRID_MOUNTED;

            // nbElem + 2 marks the end of the pairs. With nbElem 4 and two one-byte pairs, pos
            // goes 2 (action), 3 (value), then the loop step makes it 4 (action), 5 (value), then
            // 6, and 6 < 6 stops the loop.
            for ( ; pos < nbElem + 2; pos ++)
            {
                // The post-increment leaves pos on the first value byte. Each branch reads from
                // there, and the loop step then moves past that byte.
                byte action = datas.ElementAt(pos++);

                if (action == (byte)BELVEVEXProtocol.TableState.GetMoverStatus)
                {
                    moverStatus = datas.ElementAt(pos);

                    if (MoverStatusChanged != null)
                    {
                        MoverStatusChanged.Invoke(this, new IntEventArgs(moverStatus), false);
                    }
                }
                else if (action == (byte)BELVEVEXProtocol.TableState.GetGridSupportPosition)
                {
                    // Hardware slot codes are mapped to the application's GridPositions. What the
                    // two slots mean depends on the machine type in settings.
                    byte gridPos = datas.ElementAt(pos);

                    switch (gridPos)
                    {
                        case (byte)HardwareGridPositions.EXTERNAL_GRID:
                            {
                                gridPosition = (byte)GridPositions.EXTERNAL_GRID;
                                break;
                            }
                        case (byte)HardwareGridPositions.SLOT_1:
                            {
                                // && binds tighter than ||, so this reads as PROGMAX_4FWS, or
                                // PROGMAX_SPACIUM with usesConventionalGridSupport set.
                                if (Convert.ToUInt16(myApp.settings.MachineType) == (byte)ProGmaxSettings.ProGmaxMachineTypes.PROGMAX_4FWS ||
                                    Convert.ToUInt16(myApp.settings.MachineType) == (byte)ProGmaxSettings.ProGmaxMachineTypes.PROGMAX_SPACIUM && Convert.ToBoolean(myApp.settings.usesConventionalGridSupport))
                                {
                                    gridPosition = (byte)GridPositions.SLOT_1;
                                }
                                else
                                {
                                    // On any other machine, hardware slot 1 is reported as the
                                    // internal grid.
                                    gridPosition = (byte)GridPositions.INTERNAL_GRID;
                                }
                                break;
                            }
                        case (byte)HardwareGridPositions.FILTER:
                            {
                                gridPosition = (byte)GridPositions.FWS_GRID;
                                break;
                            }
                        case (byte)HardwareGridPositions.SLOT_2:
                            {
                                if (Convert.ToUInt16(myApp.settings.MachineType) == (byte)ProGmaxSettings.ProGmaxMachineTypes.PROGMAX_4FWS ||
                                    Convert.ToUInt16(myApp.settings.MachineType) == (byte)ProGmaxSettings.ProGmaxMachineTypes.PROGMAX_SPACIUM && Convert.ToBoolean(myApp.settings.usesConventionalGridSupport))
                                {
                                    gridPosition = (byte)GridPositions.SLOT_2;
                                }
                                else
                                {
                                    // On other machines, slot 2 is reported as having no grid
                                    // mounted.
                                    gridPosition = (byte)GridPositions.NO_GRID_MOUNTED;
                                }
                                break;
                            }
                        default:
                            {
                                // Unknown hardware codes are also reported as NO_GRID_MOUNTED.
                                gridPosition = (byte)GridPositions.NO_GRID_MOUNTED;
                                break;
                            }
                    }
                }
                else if (action == (byte)BELVEVEXProtocol.TableState.GetGridType)
                {
                    // Only stored here. It is raised later, together with the grid position, in
                    // one GridStatus event.
                    gridType = datas.ElementAt(pos);
                }
                else if (action == (byte)BELVEVEXProtocol.TableState.GetCollimatorFilter)
                {
                    byte collimatorFilterFromHWToIHM = datas.ElementAt(pos);

                    // If the conversion or a handler throws, the exception is caught, so no filter
                    // is reported for this frame and the walk goes on.
                    try
                    {
                        int collimatorFilter = fromGetCollimatorFilterToIHM(collimatorFilterFromHWToIHM);
                        if (CollimatorFilterReceivedEvent != null)
                        {
                            CollimatorFilterReceivedEvent.Invoke(this, new IntEventArgs(collimatorFilter), false);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
                else if (action == (byte)BELVEVEXProtocol.TableState.GetCollimatorLightState)
                {
                    byte lightedStatus = datas.ElementAt(pos);

                    // While the ignore flag is set, canLightCollimator stays as it is until the
                    // reported status differs from the last stored one. Then it is updated and the
                    // flag is cleared. Without the flag, it is updated on every frame.
                    if (ignoreNextLightStatusUntilChanged)
                    {
                        if (lighted != lightedStatus)
                        {
                            canLightCollimator = lightedStatus != 1;
                            ignoreNextLightStatusUntilChanged = false;
                        }
                    }
                    else
                    {
                        canLightCollimator = lightedStatus != 1;
                    }

                    // Stored on every frame, whether or not the status was ignored, so the next
                    // comparison uses the latest reported value.
                    lighted = lightedStatus;

                    if (canLightCollimator != null && CollimatorLightEvent != null)
                    {
                        // The payload is true only when the hardware reports status 1.
                        CollimatorLightEvent.Invoke(this, new BoolEventArgs(lightedStatus == 1));
                    }

                }
                else if (action == (byte)BELVEVEXProtocol.TableState.GetCollimatorCrossPosition || action == (byte)BELVEVEXProtocol.TableState.GetCollimatorLongPosition 
                    || action == (byte)BELVEVEXProtocol.TableState.GetCollimatorIrisPosition)
                {
                    // These values take two bytes. The extra pos++ moves onto the second byte, so
                    // the loop step then lands on the next action.
                    byte[] valueBytes = new byte[2];

                    valueBytes[0] = datas.ElementAt(pos);
                    pos++;

                    valueBytes[1] = datas.ElementAt(pos);

                    int value = TableTools.toInt32(valueBytes);

                    AxisPositions encoderLatch = new AxisPositions(Convert.ToDouble(value),
                        fromTableStateToProtocolUnit(action),
                        fromTableStateToIHM(action));

                    encoderLatches.Add(encoderLatch);
                }
                else if (action == (byte)BELVEVEXProtocol.TableState.IsTrackingActivated)
                {
                    // A byte of 1 sets allerRetour. The event fires every time this action is
                    // present, with false otherwise.
                    byte unloadDistanceOk = datas.ElementAt(pos);

                    if (unloadDistanceOk == 1)
                    {
                        allerRetour = true;
                    }

                    if (TableAlignmentEvent != null)
                    {
                        TableAlignmentEvent.Invoke(this, new BoolEventArgs(allerRetour), false);
                    }
                }
                else if (action == (byte)BELVEVEXProtocol.TableState.GetCollimatorMode)
                {
                    // One byte holds two 4-bit fields, taken from the first four and the last four
                    // characters of its 8-character form and parsed as base 2. The first half is
                    // the test button and the second half is the edition button, each compared
                    // with ButtonStatus.IS_DOWN.
                    byte testDown = datas.ElementAt(pos);

                    string datasInBinary = TableTools.getFormatedString(testDown, 8);

                    string firstBits = datasInBinary.Substring(0, 4);
                    string lastBits = datasInBinary.Substring(4, 4);

                    byte testButton = Convert.ToByte(firstBits, 2);
                    byte editionButton = Convert.ToByte(lastBits, 2);

                    if (CollimatorModeReceivedEvent != null)
                    {
                        // The mode event gets the edition button and passes false as its flag,
                        // while the key event gets the test button and takes no flag.
                        CollimatorModeReceivedEvent.Invoke(this, new BoolEventArgs(editionButton == (byte)ButtonStatus.IS_DOWN), false);
                    }

                    if (CollimatorKeyReceivedEvent != null)
                    {
                        CollimatorKeyReceivedEvent.Invoke(this, new BoolEventArgs(testButton == (byte)ButtonStatus.IS_DOWN));
                    }
                }
                else if (action == (byte)BELVEVEXProtocol.TableState.GetImagerType)
                {
                    byte position = datas.ElementAt(pos);

                    if (MoverImagerChanged != null)
                    {
                        MoverImagerChanged.Invoke(this, new IntEventArgs(position), false);
                    }
                }
                else if (action == (byte)BELVEVEXProtocol.TableState.MovementsInhibition1)
                {
                    byte movementsForbidden1FromHw = datas.ElementAt(pos);

                    // Convert.ToString in base 2 drops leading zeros, so the loop pads the string
                    // to 8 characters. Index 7 is then the least significant bit. For example, 5
                    // gives "101", padded to "00000101", which forbids the long panel (index 7)
                    // and the lifter (index 5).
                    String movementsForbidden1Binary = Convert.ToString(movementsForbidden1FromHw, 2);

                    while (movementsForbidden1Binary.Count() < 8)
                    {
                        movementsForbidden1Binary = "0" + movementsForbidden1Binary;
                    }

                    // In this first byte, bits 0 to 6 map to axes. Index 0, the most significant
                    // bit, is not read.
                    movementsForbidden.longPanelForbidden = movementsForbidden1Binary.ElementAt(7) == '1';
                    movementsForbidden.transPanelForbidden = movementsForbidden1Binary.ElementAt(6) == '1';
                    movementsForbidden.lifterForbidden = movementsForbidden1Binary.ElementAt(5) == '1';
                    movementsForbidden.tiltingForbidden = movementsForbidden1Binary.ElementAt(4) == '1';
                    movementsForbidden.columnForbidden = movementsForbidden1Binary.ElementAt(3) == '1';
                    movementsForbidden.tubeForbidden = movementsForbidden1Binary.ElementAt(2) == '1';
                    movementsForbidden.focalForbidden = movementsForbidden1Binary.ElementAt(1) == '1';
                }
                else if (action == (byte)BELVEVEXProtocol.TableState.MovementsInhibition2)
                {
                    byte movementsForbidden2FromHw = datas.ElementAt(pos);

                    String movementsForbidden2Binary = Convert.ToString(movementsForbidden2FromHw, 2);

                    while (movementsForbidden2Binary.Count() < 8)
                    {
                        movementsForbidden2Binary = "0" + movementsForbidden2Binary;
                    }

                    // In the second byte, all eight bits are used, from colCross at bit 0 to
                    // cassetteEject at bit 7.
                    movementsForbidden.colCrossForbidden = movementsForbidden2Binary.ElementAt(7) == '1';
                    movementsForbidden.colLongForbidden = movementsForbidden2Binary.ElementAt(6) == '1';
                    movementsForbidden.irisForbidden = movementsForbidden2Binary.ElementAt(5) == '1';
                    movementsForbidden.compressionForbidden = movementsForbidden2Binary.ElementAt(4) == '1';
                    movementsForbidden.detEjectForbidden = movementsForbidden2Binary.ElementAt(3) == '1';
                    movementsForbidden.detRotateForbidden = movementsForbidden2Binary.ElementAt(2) == '1';
                    movementsForbidden.gridEjectForbidden = movementsForbidden2Binary.ElementAt(1) == '1';
                    movementsForbidden.cassetteEjectForbidden = movementsForbidden2Binary.ElementAt(0) == '1';
                }
                else if (action == (byte)BELVEVEXProtocol.TableState.GetCompressionForce 
                    || action == (byte)BELVEVEXProtocol.TableState.GetLongitudinalPanelPosition || action == (byte)BELVEVEXProtocol.TableState.GetTransversalPanelPosition 
                    || action == (byte)BELVEVEXProtocol.TableState.GetLifterPosition
                    || action == (byte)BELVEVEXProtocol.TableState.GetTiltingPosition || action == (byte)BELVEVEXProtocol.TableState.GetColumnPosition 
                    || action == (byte)BELVEVEXProtocol.TableState.GetFocalPosition || action == (byte)BELVEVEXProtocol.TableState.GetTubePosition 
                    || action == (byte)BELVEVEXProtocol.TableState.GetSIDValue || action == (byte)BELVEVEXProtocol.TableState.GetFlatPanelPosition)
                {
                    // Two-byte axis values, read in the same way as the collimator values above,
                    // go to axisPositions rather than encoderLatches.
                    byte[] valueBytes = new byte[2];

                    valueBytes[0] = datas.ElementAt(pos);
                    pos++;

                    valueBytes[1] = datas.ElementAt(pos);

                    int value = TableTools.toInt32(valueBytes);

                    AxisPositions axisPosition = new AxisPositions(Convert.ToDouble(value),
                        fromTableStateToProtocolUnit(action),
                        fromTableStateToIHM(action));

                    axisPositions.Add(axisPosition);
                }
            }

            // These summary events fire after the whole frame has been read, even when their sets
            // are empty or the frame had no matching actions.
            if (GetCollimatorPositionsReceivedEvent != null)
            {
                GetCollimatorPositionsReceivedEvent.Invoke(this, new HashSetArgs<AxisPositions>(encoderLatches), false);
            }

            if (GetPositionsReceivedEvent != null)
            {
                GetPositionsReceivedEvent.Invoke(this, new HashSetArgs<AxisPositions>(axisPositions), false);
            }

            // A fresh GridStatus is built on every frame from the values gathered in the loop, or
            // from their defaults.
            GridStatus gridStatus = new GridStatus();
            gridStatus.position = gridPosition;
            gridStatus.type = gridType;
            if (GridStatus != null)
            {
                GridStatus.Invoke(this, new ObjectEventArgs<GridStatus>(gridStatus));
            }

            if (MovementsInhibited != null)
            {
                MovementsInhibited.Invoke(this, new ObjectEventArgs<MovementsForbidden>(movementsForbidden));
            }

            // Raised last, so subscribers can tell that every event for this frame has already
            // been delivered.
            if (TableInformationProcessed != null)
            {
                TableInformationProcessed.Invoke(this, new EventArgs());
            }
        }

        /// <summary>
        /// Passes the console data on without change, with this object as the sender.
        /// </summary>
        private void consoleInformationReceived(System.Object sender, HashSetArgs<BytesData> e)
        {
            if (ConsoleInformationReceived != null)
            {
                ConsoleInformationReceived.Invoke(this, e);
            }
        }

        /// <summary>
        /// Sends detector orientation, presence and support position to myInterface and passes
        /// getAnswer through unchanged. Presence is true only for field value 1. Other HCodes are
        /// ignored.
        /// </summary>
        private void detectorInformationReceived(System.Object sender, HashSetArgs<Data> e, bool getAnswer)
        {
            HashSet<Data> datasReceived = e.myParam;

            foreach (Data dataReceived in datasReceived)
            {
                if (dataReceived.GetHCode() == (byte)BELVEVEXProtocol.getDetectorInformation.DetectorOrientation)
                {
                    myInterface.detectorSupportOrientationChanged(dataReceived.GetField(), getAnswer);
                }
                else if (dataReceived.GetHCode() == (byte)BELVEVEXProtocol.getDetectorInformation.DetectorPresence)
                {
                    myInterface.detectorPresenceChanged(dataReceived.GetField() == 1, getAnswer);
                }
                else if (dataReceived.GetHCode() == (byte)BELVEVEXProtocol.getDetectorInformation.DetectorSupportPosition)
                {
                    myInterface.detectorSupportPositionChanged(dataReceived.GetField(), getAnswer);
                }
            }
        }

        /// <summary>
        /// Builds a set packet holding one Data entry for orientation and passes the Acknowledge
        /// packet type to sendPacket.
        /// </summary>
        public void setDetectorOrientation(int orientation)
        {
            SetPacket setPacket = new SetPacket((int)BELVEVEXProtocol.PacketTypes.setDetectorPosition, 1);
            setPacket.Add(new Data((int)BELVEVEXProtocol.setDetectorInformation.DetectorOrientation, orientation));

            sendPacket(setPacket.getBytes(), (byte)BELVEVEXProtocol.PacketTypes.Acknowledge);
        }

        /// <summary>
        /// Uses the same packet type as setDetectorOrientation. Only the Data code differs,
        /// DetectorSupportPosition instead of DetectorOrientation.
        /// </summary>
        public void setDetectorPosition(int position)
        {
            SetPacket setPacket = new SetPacket((int)BELVEVEXProtocol.PacketTypes.setDetectorPosition, 1);
            setPacket.Add(new Data((int)BELVEVEXProtocol.setDetectorInformation.DetectorSupportPosition, position));

            sendPacket(setPacket.getBytes(), (byte)BELVEVEXProtocol.PacketTypes.Acknowledge);
        }

        /// <summary>
        /// Forwards mover status and imager type from the dynamic status. These events pass true as
        /// their flag, where the encoder and table-state handlers pass false.
        /// </summary>
        private void tableDynamicStatusChanged(System.Object sender, HashSetArgs<Data> e)
        {
            HashSet<Data> dataFromTableDynamicStatus = e.myParam;

            foreach (Data registeredData in dataFromTableDynamicStatus)
            {
                if (registeredData.GetHCode() == (byte)BELVEVEXProtocol.PlatinumStatus.MoVerStatus)
                {
                    if (MoverStatusChanged != null)
                    {
                        MoverStatusChanged.Invoke(this, new IntEventArgs(registeredData.GetField()), true);
                    }
                }
                else if (registeredData.GetHCode() == (byte)BELVEVEXProtocol.PlatinumStatus.ImagerType)
                {
                    if (MoverImagerChanged != null)
                    {
                        MoverImagerChanged.Invoke(this, new IntEventArgs(registeredData.GetField()), true);
                    }
                }
            }
        }

        /// <summary>
        /// Handles a get-positions answer. Three HCodes are handled as special cases: alignment,
        /// the emergency button and the input status. Every other HCode is taken as an axis
        /// position.
        /// </summary>
        private void getPositionsReceived(System.Object sender, HashSetArgs<Data> e)
        {         
            HashSet<Data> datasReceived = e.myParam;
            HashSet<AxisPositions> axisPositions = new HashSet<AxisPositions>();

            foreach (Data dataReceived in datasReceived)
            {
                // A field of 1 means aligned. Any other value reports false.
                if (dataReceived.GetHCode() == (int)BELVEVEXProtocol.GetPosition.areAxisAligned)
                {
                    int UIAFTCollimatorAlignedFromTable = dataReceived.GetField();
                    bool uiaftCollimatorAligned = false;

                    if (UIAFTCollimatorAlignedFromTable == 1) {
                        uiaftCollimatorAligned = true;
                    }

                    if (TableAlignmentEvent != null)
                    {
                        TableAlignmentEvent.Invoke(this, new BoolEventArgs(uiaftCollimatorAligned), true);
                    }
                }
                else if (dataReceived.GetHCode() == (int)BELVEVEXProtocol.GetPosition.isEmergencyButtonPressed)
                {
                    int ButtonAPSFromTable = dataReceived.GetField();
                    bool buttonAPSPressed = false;

                    if (ButtonAPSFromTable == 1)
                    {
                        buttonAPSPressed = true;
                    }

                    if (EmergencyButtonEvent != null)
                    {
                        EmergencyButtonEvent.Invoke(this, new BoolEventArgs(buttonAPSPressed), true);
                    }
                }
                else if (dataReceived.GetHCode() == (int)BELVEVEXProtocol.GetPosition.GetInputStatus)
                {
                    // The field is split into 3 bytes, which are put together into one binary
                    // string for translateInputEvents to decode.
                    String inputEventsBinary = TableTools.ToAssembledBinaryString(TableTools.toSignedBytes(dataReceived.GetField(),3));
                    translateInputEvents(inputEventsBinary);
                }
                else
                {
                    // This is the catch-all branch, so any HCode not handled above becomes a
                    // position through the GetPositions unit and display mapping.
                    AxisPositions axisPosition = new AxisPositions(Convert.ToDouble(dataReceived.GetField()),
                        fromGetPositionsToProtocolUnit(dataReceived.GetHCode()),
                        fromGetPositionsToIHM(dataReceived.GetHCode()));

                    axisPositions.Add(axisPosition);
                }
            }
                        
            // Unlike the other handlers, this one raises positions only when at least one was
            // found.
            if (GetPositionsReceivedEvent != null && axisPositions.Count() > 0)
            {
                GetPositionsReceivedEvent.Invoke(this, new HashSetArgs<AxisPositions>(axisPositions), true);
            }

            // Always raised after the loop, even when no positions were sent.
            if (GetPositionReceived != null)
            {
                GetPositionReceived.Invoke(this, new EventArgs());
            }
        }


        /// <summary>
        /// Forwards the calibration positions set unchanged, with this object as the sender.
        /// </summary>
        private void currentCalibrationPositionsReceived(System.Object sender, HashSetArgs<Data> e)
        {
            if (TablePositionsCalibrationReceived != null)
            {
                TablePositionsCalibrationReceived.Invoke(this, e);
            }
        }

        /// <summary>
        /// Forwards the ramp and speed calibration data unchanged, with this object as the sender.
        /// </summary>
        private void currentCalibrationSpeedsReceived(System.Object sender, HashSetArgs<Data> e)
        {
            if (TableRampsSpeedsCalibrationReceived != null)
            {
                TableRampsSpeedsCalibrationReceived.Invoke(this, e);
            }
        }

        /// <summary>
        /// Joins the text that getErrors returns for each entry. The parts follow the HashSet's
        /// enumeration order, with no separator added here.
        /// </summary>
        private void throwAnError(System.Object sender, ObjectEventArgs<HashSet<StringData>> e)
        {
            HashSet<StringData> errorsReceived = e.myParam;

            String errMessage = "";

            foreach (StringData errorReceived in errorsReceived)
            {
                errMessage += getErrors(errorReceived);
            }

            // If every entry gives empty text, no TableError is raised at all.
            if (!String.IsNullOrEmpty(errMessage))
            {
                ErrorInformation errorInformation = new ErrorInformation();
                errorInformation.errorMessage = errMessage;

                if (TableError != null)
                {
                    TableError.Invoke(this, new ObjectEventArgs<ErrorInformation>(errorInformation));
                }
            }
        }

        /// <summary>
        /// Builds the warning text in the same way as throwAnError, using getWarnings, and raises
        /// nothing if the text is empty.
        /// </summary>
        private void throwAWarning(System.Object sender, ObjectEventArgs<HashSet<StringData>> e)
        {
            HashSet<StringData> warningsReceived = e.myParam;

            String warningMessage = "";

            foreach (StringData warningReceived in warningsReceived)
            {
                warningMessage += getWarnings(warningReceived);
            }

            if (TableWarning != null && !String.IsNullOrEmpty(warningMessage))
            {
                TableWarning.Invoke(this, new StringEventArgs(warningMessage));
            }
        }

        /// <summary>
        /// Reads drive codes for six axes from a raw frame. Each entry is an action byte followed
        /// by three code bytes. Errors and warnings are then built for all six axes and at most one
        /// event is raised.
        /// </summary>
        private void KEBInfoAnalysis(System.Object sender, ObjectEventArgs<LinkedList<byte>> e, ushort packetType)
        {
            LinkedList<byte> datas = e.myParam;

            int pos = 1;
            // Same layout as the table-state frame: byte 1 holds the count of bytes that follow
            // it, and the entries start at index 2.
            byte nbElem = datas.ElementAt(pos);

            pos++;

            // An axis group missing from the frame keeps code 0, and that 0 is still passed to
            // fillKEBInfo.
            byte liftingDriveCode = 0;
            byte tiltDriveCode = 0;
            byte ltDriveCode = 0;
            byte tubeDriveCode = 0;
            byte columnDriveCode = 0;
            byte flatPanelDriveCode = 0;

            // Inside a branch, pos ends on the third code byte, and the loop step moves it to the
            // next action. With nbElem 8, entries start at 2 and 6, and the loop ends at pos 10.
            for ( ; pos < nbElem + 2; pos ++)
            {
                byte action = datas.ElementAt(pos);
                pos++;

                if (action == (byte)BELVEVEXProtocol.GetKEBInfoInfo.LifterTiltingLongPanel)
                {
                    liftingDriveCode = datas.ElementAt(pos);
                    pos++;

                    tiltDriveCode = datas.ElementAt(pos);
                    pos++;

                    ltDriveCode = datas.ElementAt(pos);
                }
                else if (action == (byte)BELVEVEXProtocol.GetKEBInfoInfo.TubeColumnFlatPanel)
                {
                    tubeDriveCode = datas.ElementAt(pos);
                    pos++;

                    columnDriveCode = datas.ElementAt(pos);
                    pos++;

                    flatPanelDriveCode = datas.ElementAt(pos);
                }
            }

            String warningOutput = "";
            String errorOutput = "";

            // Both strings are passed by ref, so each call sees and may extend what earlier calls
            // wrote. packetType is passed on to every call.
            fillKEBInfo(ref warningOutput, ref errorOutput, liftingDriveCode, "Lifter", packetType);
            fillKEBInfo(ref warningOutput, ref errorOutput, tiltDriveCode, "Tilting", packetType);
            fillKEBInfo(ref warningOutput, ref errorOutput, ltDriveCode, "Longitudinal panel", packetType);
            fillKEBInfo(ref warningOutput, ref errorOutput, tubeDriveCode, "Tube", packetType);
            fillKEBInfo(ref warningOutput, ref errorOutput, columnDriveCode, "Column", packetType);
            fillKEBInfo(ref warningOutput, ref errorOutput, flatPanelDriveCode, "Flat panel", packetType);

            // Errors take precedence. When any error text exists, only TableError is raised and
            // the warning text is dropped.
            if (!String.IsNullOrEmpty(errorOutput))
            {
                ErrorInformation errorInformation = new ErrorInformation();
                errorInformation.errorMessage = errorOutput;

                if (TableError != null)
                {
                    TableError.Invoke(this, new ObjectEventArgs<ErrorInformation>(errorInformation));
                }
            }
            else if (!String.IsNullOrEmpty(warningOutput) && TableWarning != null)
            {
                TableWarning.Invoke(this, new StringEventArgs(warningOutput));
            }
        }
    }
}
