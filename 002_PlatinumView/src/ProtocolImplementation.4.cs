using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using System.Management;
using System.Timers;
using System.Windows.Resources;

namespace PlatinumView
{
    public partial class ProtocolImplementation
    {
        #region members

        public void setColumnRampsSpeedsCalibration(BrushlessCalibration calibration)
        {
            SetPacket pack = new SetPacket(SubTypes.setColumnRampsSpeedsCalibration, Types.SetCalibrationMessage);
            pack.Add(new Data(DataTypes.columnMaxJogSpeedPosition, PlatinumTools.ConvertToUnit(calibration.maxJogSpeedManual, Units.Instance._01mmPs)));
            // The keyboard speed is sent raw, while the other speeds go through ConvertToUnit.
            pack.Add(new Data(DataTypes.columnMaxKeyboardSpeedPosition, calibration.maxKeyboardSpeedAuto));
            // The three ramp fields go out only when PositiveTiltingClockwise is false. Otherwise
            // the packet holds just the jog and keyboard speeds.
            if(!Convert.ToBoolean(myApp.settings.PositiveTiltingClockwise)){
               pack.Add(new Data(DataTypes.columnMaxMotoSpeedPosition, PlatinumTools.ConvertToUnit(calibration.maxJogSpeedAuto, Units.Instance._01mmPs)));
               pack.Add(new Data(DataTypes.columnMaxAccelPosition, PlatinumTools.ConvertToUnit(calibration.accelerationTime, Units.Instance._01s)));
               pack.Add(new Data(DataTypes.columnMaxDecelPosition, PlatinumTools.ConvertToUnit(calibration.decelerationTime, Units.Instance._01s)));
            }
            this.sendPacket(pack.getBytes(), (int)PacketTypes.SEND);
        }

        public void setFocalRampsSpeedsCalibration(FocalCalibration calibration)
        {
            SetPacket pack = new SetPacket(SubTypes.setFocalRampsSpeedsCalibration, Types.SetCalibrationMessage);
            // Speeds here are sent raw, and only the ramp times are converted to 0.1 s.
            pack.Add(new Data(DataTypes.focalMaxSpeedPosition, calibration.maxSpeed));
            pack.Add(new Data(DataTypes.focalMaxKeyboardSpeedPosition, calibration.maxKeyboardSpeedAuto));
            pack.Add(new Data(DataTypes.focalMaxAccelPosition, PlatinumTools.ConvertToUnit(calibration.accelerationTime, Units.Instance._01s)));
            pack.Add(new Data(DataTypes.focalMaxDecelPosition, PlatinumTools.ConvertToUnit(calibration.decelerationTime, Units.Instance._01s)));
            this.sendPacket(pack.getBytes(), (int)PacketTypes.SEND);
        }

        public void setTransversalPanelRampsSpeedsCalibration(TransversalPanelCalibration calibration)
        {
            SetPacket pack = new SetPacket(SubTypes.setTransversalPanelRampsSpeedsCalibration, Types.SetCalibrationMessage);
            pack.Add(new Data(DataTypes.transPanelMaxSpeedPosition, calibration.maxSpeed));
            pack.Add(new Data(DataTypes.transPanelMaxKeyboardSpeedPosition, calibration.maxKeyboardSpeedAuto));
            pack.Add(new Data(DataTypes.transPanelMaxAccelPosition, PlatinumTools.ConvertToUnit(calibration.accelerationTime, Units.Instance._01s)));
            pack.Add(new Data(DataTypes.transPanelMaxDecelPosition, PlatinumTools.ConvertToUnit(calibration.decelerationTime, Units.Instance._01s)));
            this.sendPacket(pack.getBytes(), (int)PacketTypes.SEND);
        }

        public void setCompressionRampsSpeedsCalibration(CompressionCalibration calibration)
        {
            SetPacket pack = new SetPacket(SubTypes.setCompressionRampsSpeedsCalibration, Types.SetCalibrationMessage);
            pack.Add(new Data(DataTypes.compressionAccelPosition, PlatinumTools.ConvertToUnit(calibration.CompressionAccelerationTime, Units.Instance._01s)));
            pack.Add(new Data(DataTypes.compressionDecelPosition, PlatinumTools.ConvertToUnit(calibration.CompressionDecelerationTime, Units.Instance._01s)));
            pack.Add(new Data(DataTypes.compressionMaxDownSpeed, calibration.CompressionMaxDownSpeed));
            pack.Add(new Data(DataTypes.compressionMaxUpSpeed, calibration.CompressionMaxUpSpeed));
            pack.Add(new Data(DataTypes.compressionMaxSpeed, calibration.CompressionMaxSpeed));
            this.sendPacket(pack.getBytes(), (int)PacketTypes.SEND);
        }

        public void setSFDRampsSpeedsCalibration(SFDCalibration calibration)
        {
            SetPacket pack = new SetPacket(SubTypes.setSFDRampsSpeedsCalibration, Types.SetCalibrationMessage);
            pack.Add(new Data(DataTypes.gridOscillationMaxSpeedPosition, calibration.GridOscillationSpeed));
            this.sendPacket(pack.getBytes(), (int)PacketTypes.SEND);
        }

        public void setCollimatorRampsSpeedsCalibration(CollimatorCalibration calibration)
        {
            SetPacket pack = new SetPacket(SubTypes.setCollimatorRampsSpeedsCalibration, Types.SetCalibrationMessage);
           pack.Add(new Data(DataTypes.collimatorAutoMaxSpeedPosition, PlatinumTools.ConvertToUnit(calibration.AutoSpeed, Units.Instance._01mmPs)));
            pack.Add(new Data(DataTypes.collimatorManualMaxSpeedPosition, PlatinumTools.ConvertToUnit(calibration.ManualSpeed, Units.Instance._01mmPs)));
            this.sendPacket(pack.getBytes(), (int)PacketTypes.SEND);
        }

        public void setCollimatorOffsetsCalibration(CollimatorCalibration calib)
        {
            SetPacket pack = new SetPacket(SubTypes.setCollimatorOffsetsCalibration, Types.SetCalibrationMessage);
            pack.Add(new Data(DataTypes.crossCollimatorOffset, PlatinumTools.ConvertToUnit(calib.CrossOffset, Units.Instance.cm)));
            pack.Add(new Data(DataTypes.longCollimatorOffset, PlatinumTools.ConvertToUnit(calib.LongOffset, Units.Instance.cm)));
            this.sendPacket(pack.getBytes(), (int)PacketTypes.SEND);
        }

        public void setCollimatorCalibrationOptions(CollimatorCalibration calib)
        {
            SetPacket pack = new SetPacket(SubTypes.setCollimatorCalibrationOptions, Types.SetCalibrationMessage);
            // Convert.ToInt32 turns a boolean into 1 or 0 for the controller.
            pack.Add(new Data(DataTypes.collimatorFiltersGestion, Convert.ToInt32(calib.FiltersEnabled)));
            pack.Add(new Data(DataTypes.collimatorIrisGestion, Convert.ToInt32(calib.IrisEnabled)));
            this.sendPacket(pack.getBytes(), (int)PacketTypes.SEND);
        }

        public void setVariousRampsSpeedsCalibration(VariousCalibration calibration)
        {
            SetPacket pack = new SetPacket(SubTypes.setVariousRampsSpeedsCalibration, Types.SetCalibrationMessage);
            // The ramp speed is converted to milliseconds before sending.
            pack.Add(new Data(DataTypes.fluoroRampSpeed, PlatinumTools.ConvertToUnit(calibration.TomoRampSpeed, Units.Instance.ms)));
            this.sendPacket(pack.getBytes(), (int)PacketTypes.SEND);
        }

        public void setTubePositionsCalibration(BrushlessCalibration calibration)
        {
            SetPacket pack = new SetPacket(SubTypes.setTubePositionsCalibration, Types.SetCalibrationMessage);
            pack.Add(new Data(DataTypes.tubeMaxPosition, PlatinumTools.ConvertToUnit(calibration.maxPosition, Units.Instance._01degrees)));
            pack.Add(new Data(DataTypes.tubeMinPosition, PlatinumTools.ConvertToUnit(calibration.minPosition, Units.Instance._01degrees)));
            // A zero offset is not sent at all, so zero cannot be sent as an explicit offset
            // through this method.
            if (calibration.offsetCenterValue.axisPosition != 0)
            {
                pack.Add(new Data(DataTypes.tubeOffsetCenter, PlatinumTools.ConvertToUnit(calibration.offsetCenterValue, Units.Instance._01degrees)));
            }
            this.sendPacket(pack.getBytes(), (int)PacketTypes.SEND);
        }

        public void setColumnPositionsCalibration(BrushlessCalibration calibration)
        {
            SetPacket pack = new SetPacket(SubTypes.setColumnPositionsCalibration, Types.SetCalibrationMessage);
            pack.Add(new Data(DataTypes.columnMaxPosition, PlatinumTools.ConvertToUnit(calibration.maxPosition, Units.Instance._01mm)));
            pack.Add(new Data(DataTypes.columnMinPosition, PlatinumTools.ConvertToUnit(calibration.minPosition, Units.Instance._01mm)));
            // The offset is converted to mm while the limits above use 0.1 mm. The two scales
            // differ by a factor of ten, for example 12 mm is sent as 12 for the offset but as 120
            // for a limit.
            if (calibration.offsetCenterValue.axisPosition != 0)
            {
                pack.Add(new Data(DataTypes.columnOffsetCenter, PlatinumTools.ConvertToUnit(calibration.offsetCenterValue, Units.Instance.mm)));
            }
            this.sendPacket(pack.getBytes(), (int)PacketTypes.SEND);
        }

        public void setTiltingPositionsCalibration(BrushlessCalibration calibration)
        {
            SetPacket pack = new SetPacket(SubTypes.setTiltingPositionsCalibration, Types.SetCalibrationMessage);
            pack.Add(new Data(DataTypes.tiltingMaxPosition, PlatinumTools.ConvertToUnit(calibration.maxPosition, Units.Instance._01degrees)));
            pack.Add(new Data(DataTypes.tiltingMinPosition, PlatinumTools.ConvertToUnit(calibration.minPosition, Units.Instance._01degrees)));
            if (calibration.offsetCenterValue.axisPosition != 0)
            {
                pack.Add(new Data(DataTypes.tiltingOffsetCenter, PlatinumTools.ConvertToUnit(calibration.offsetCenterValue, Units.Instance._01degrees)));
            }
            this.sendPacket(pack.getBytes(), (int)PacketTypes.SEND);
        }

        public void setLifterPositionsCalibration(BrushlessLifterCalibration calibration)
        {
            SetPacket pack = new SetPacket(SubTypes.setLifterPositionsCalibration, Types.SetCalibrationMessage);


            pack.Add(new Data(DataTypes.liftMinGround, PlatinumTools.ConvertToUnit(calibration.MinDistanceToGround, Units.Instance._01mm)));
            pack.Add(new Data(DataTypes.liftMaxPosition, PlatinumTools.ConvertToUnit(calibration.maxPosition, Units.Instance._01mm)));
            pack.Add(new Data(DataTypes.liftMinPosition, PlatinumTools.ConvertToUnit(calibration.minPosition, Units.Instance._01mm)));
            pack.Add(new Data(DataTypes.liftDefaultPosition, PlatinumTools.ConvertToUnit(calibration.defaultHeight, Units.Instance._01mm)));
            pack.Add(new Data(DataTypes.liftAutoCal, Convert.ToInt32(calibration.LifterAutoCalibration)));
            // The offset is omitted when zero and is converted to mm, unlike the 0.1 mm limits.
            if (calibration.offsetCenterValue.axisPosition != 0)
            {
                pack.Add(new Data(DataTypes.liftOffsetCenter, PlatinumTools.ConvertToUnit(calibration.offsetCenterValue, Units.Instance.mm)));
            }
            this.sendPacket(pack.getBytes(), (int)PacketTypes.SEND);
        }

        public void setFlatPanelPositionsCalibration(BrushlessCalibration calibration)
        {
            SetPacket pack = new SetPacket(SubTypes.setFlatPanelPositionsCalibration, Types.SetCalibrationMessage);
            pack.Add(new Data(DataTypes.flatPanelMaxPosition, PlatinumTools.ConvertToUnit(calibration.maxPosition, Units.Instance._01mm)));
            pack.Add(new Data(DataTypes.flatPanelMinPosition, PlatinumTools.ConvertToUnit(calibration.minPosition, Units.Instance._01mm)));
            // The offset is omitted when it is zero.
            if (calibration.offsetCenterValue.axisPosition != 0)
            {
                pack.Add(new Data(DataTypes.flatPanelOffset, PlatinumTools.ConvertToUnit(calibration.offsetCenterValue, Units.Instance.mm)));
            }
            this.sendPacket(pack.getBytes(), (int)PacketTypes.SEND);
        }

        public void setLongitudinalPanelPositionsCalibration(LongitudinalPanelCalibration calibration)
        {
            SetPacket pack = new SetPacket(SubTypes.setLongitudinalPanelPositionsCalibration, Types.SetCalibrationMessage);
            pack.Add(new Data(DataTypes.longPanelMaxPosition, PlatinumTools.ConvertToUnit(calibration.maxPosition, Units.Instance._01mm)));
            pack.Add(new Data(DataTypes.longPanelMinPosition, PlatinumTools.ConvertToUnit(calibration.minPosition, Units.Instance._01mm)));
            pack.Add(new Data(DataTypes.longPanelPresence, Convert.ToInt32(calibration.isPresent)));
            // The offset is omitted when it is zero. The presence flag goes as 1 or 0.
            if (calibration.offsetCenterValue.axisPosition != 0)
            {
                pack.Add(new Data(DataTypes.longPanelOffset, PlatinumTools.ConvertToUnit(calibration.offsetCenterValue, Units.Instance.mm)));
            }
            this.sendPacket(pack.getBytes(), (int)PacketTypes.SEND);
        }

        public void setTransversalPanelPositionsCalibration(TransversalPanelCalibration calibration)
        {
            SetPacket pack = new SetPacket(SubTypes.setTransversalPanelPositionsCalibration, Types.SetCalibrationMessage);
            // The ADC readings are sent raw, and only the measured positions go through unit
            // conversion.
            pack.Add(new Data(DataTypes.transPanelCenterADC, Convert.ToInt32(calibration.centerADCPosition)));
            pack.Add(new Data(DataTypes.transPanelCenterMaxMesu, PlatinumTools.ConvertToUnit(calibration.centerMaxMeasuredPosition, Units.Instance._01mm)));
            pack.Add(new Data(DataTypes.transPanelMaxADC, Convert.ToInt32(calibration.maxADCPosition)));
            pack.Add(new Data(DataTypes.transPanelCenterMinMesu, PlatinumTools.ConvertToUnit(calibration.centerMinMeasuredPosition, Units.Instance._01mm)));
            pack.Add(new Data(DataTypes.transPanelMinADC, Convert.ToInt32(calibration.minADCPosition)));
            // The extra current field is sent only when PositiveTiltingClockwise is true. It uses
            // a numeric data code rather than a named DataTypes entry.
            if(Convert.ToBoolean(myApp.settings.PositiveTiltingClockwise)){
              pack.Add(new Data(109, PlatinumTools.ConvertToUnit(calibration.MaxCurrent, Units.Instance.A)));
            }
            this.sendPacket(pack.getBytes(), (int)PacketTypes.SEND);
        }

        public void setFocalPositionsCalibration(FocalCalibration calibration)
        {
            SetPacket pack = new SetPacket(SubTypes.setFocalPositionsCalibration, Types.SetCalibrationMessage);
            pack.Add(new Data(DataTypes.focalMaxMesuPosition, PlatinumTools.ConvertToUnit(calibration.maxPosition, Units.Instance._01mm)));
            pack.Add(new Data(DataTypes.focalMaxADC, Convert.ToInt32(calibration.maxADCPosition)));
            pack.Add(new Data(DataTypes.focalMinMesuPosition, PlatinumTools.ConvertToUnit(calibration.minPosition, Units.Instance._01mm)));
            pack.Add(new Data(DataTypes.focalMinADC, Convert.ToInt32(calibration.minADCPosition)));
            pack.Add(new Data(DataTypes.focalEndOfRangeStop, Convert.ToInt32(calibration.stopEnabled)));
            // The same setting gates the current field here, under its own numeric code.
            if(Convert.ToBoolean(myApp.settings.PositiveTiltingClockwise)){
              pack.Add(new Data(107, PlatinumTools.ConvertToUnit(calibration.MaxCurrent, Units.Instance.A)));
            }
            this.sendPacket(pack.getBytes(), (int)PacketTypes.SEND);
        }

        public void setSFDPositionsCalibration(SFDCalibration calibration)
        {
            SetPacket pack = new SetPacket(SubTypes.setSFDPositionsCalibration, Types.SetCalibrationMessage);
            pack.Add(new Data(DataTypes.cassetteCarriageUnit, Convert.ToInt32(calibration.CarriageUnit)));
            pack.Add(new Data(DataTypes.cassetteDistanceETP, PlatinumTools.ConvertToUnit(calibration.CassetteDistanceBetweenParkEject, Units.Instance._01mm)));
            pack.Add(new Data(DataTypes.cassetteDistanceXRAY, PlatinumTools.ConvertToUnit(calibration.CassetteDistanceBetweenParkXRays, Units.Instance._01mm)));
            pack.Add(new Data(DataTypes.cassetteCrossOffset, PlatinumTools.ConvertToUnit(calibration.CrossCassetteOffset, Units.Instance.mm)));
            pack.Add(new Data(DataTypes.gridOscillationInterval, PlatinumTools.ConvertToUnit(calibration.GridOscillationInterval, Units.Instance._01mm)));
            pack.Add(new Data(DataTypes.gridOscillationAmplitude, PlatinumTools.ConvertToUnit(calibration.GridOscillationPosition, Units.Instance._01mm)));
            pack.Add(new Data(DataTypes.gridDistanceArm, PlatinumTools.ConvertToUnit(calibration.GridXRays, Units.Instance._01mm)));
            pack.Add(new Data(DataTypes.cassetteLongOffset, PlatinumTools.ConvertToUnit(calibration.LongCassetteOffset, Units.Instance.mm)));
            pack.Add(new Data(DataTypes.shuttersWidth, PlatinumTools.ConvertToUnit(calibration.ShuttersMaxAperture, Units.Instance._01mm)));
            // Both trailing fields are sent only when PositiveTiltingClockwise is true.
            if(Convert.ToBoolean(myApp.settings.PositiveTiltingClockwise)){
              pack.Add(new Data(108, PlatinumTools.ConvertToUnit(calibration.MaxCurrent, Units.Instance.A)));
              pack.Add(new Data(DataTypes.GridSupportType, Convert.ToInt32(calibration.V2GridSupport)));
            }
            this.sendPacket(pack.getBytes(), (int)PacketTypes.SEND);
        }

        public void setVariousPositionsCalibration(VariousCalibration calibration)
        {
            SetPacket pack = new SetPacket(SubTypes.setVariousPositionsCalibration, Types.SetCalibrationMessage);
            pack.Add(new Data(DataTypes.varCanonCrossDim, PlatinumTools.ConvertToUnit(calibration.CanonCrossDimension, Units.Instance.mm)));
            pack.Add(new Data(DataTypes.varCanonLongDim, PlatinumTools.ConvertToUnit(calibration.CanonLongDimension, Units.Instance.mm)));
            pack.Add(new Data(DataTypes.varCassetteType, Convert.ToInt32(calibration.StartupCassetteType)));
            pack.Add(new Data(DataTypes.varCeilingBandwith, PlatinumTools.ConvertToUnit(calibration.CeilingAnticollisionBandwidth, Units.Instance._01mm)));
            pack.Add(new Data(DataTypes.varCeilingHeight, PlatinumTools.ConvertToUnit(calibration.CeilingHeight, Units.Instance._01mm)));
            pack.Add(new Data(DataTypes.varHorizontalFlip, Convert.ToInt32(calibration.DefaultHorizontalImageFlip)));
            pack.Add(new Data(DataTypes.varVerticalFlip, Convert.ToInt32(calibration.DefaultVerticalImageFlip)));
            pack.Add(new Data(DataTypes.varExpackLowStateActive, Convert.ToInt32(calibration.ExpackLowStateActivation)));
            pack.Add(new Data(DataTypes.varII, Convert.ToInt32(calibration.IIType)));
            pack.Add(new Data(DataTypes.varTableType, Convert.ToInt32(calibration.MachineType)));
            pack.Add(new Data(DataTypes.varMinCeilingBandwith, PlatinumTools.ConvertToUnit(calibration.MinCeilingBandwidth, Units.Instance._01mm)));
            pack.Add(new Data(DataTypes.varMinDistanceII, PlatinumTools.ConvertToUnit(calibration.MinDistanceBetweenGroundII, Units.Instance._01mm)));
            pack.Add(new Data(DataTypes.varMag0Aperture, PlatinumTools.ConvertToUnit(calibration.MAG0Aperture, Units.Instance.mm)));
            pack.Add(new Data(DataTypes.varMag1Aperture, PlatinumTools.ConvertToUnit(calibration.MAG1Aperture, Units.Instance.mm)));
            pack.Add(new Data(DataTypes.varMag2Aperture, PlatinumTools.ConvertToUnit(calibration.MAG2Aperture, Units.Instance.mm)));
            pack.Add(new Data(DataTypes.varMag3Aperture, PlatinumTools.ConvertToUnit(calibration.MAG3Aperture, Units.Instance.mm)));
            pack.Add(new Data(DataTypes.verticalOffsetLong, PlatinumTools.ConvertToUnit(calibration.VerticalLongOffset, Units.Instance.mm)));
            pack.Add(new Data(DataTypes.verticalOffsetCross, PlatinumTools.ConvertToUnit(calibration.VerticalCrossOffset, Units.Instance.mm)));
            this.sendPacket(pack.getBytes(), (int)PacketTypes.SEND);
        }

        public void setLEDCalibration(LEDCalibration calibration)
        {
            SetPacket pack = new SetPacket(SubTypes.setLEDCalibration, Types.SetCalibrationMessage);
            pack.Add(new Data(DataTypes.ledDefaultColour, Convert.ToInt32(calibration.DefaultColour)));
            pack.Add(new Data(DataTypes.ledFluoroColour, Convert.ToInt32(calibration.FluoroColour)));
            pack.Add(new Data(DataTypes.ledExposureColour, Convert.ToInt32(calibration.ExposureColour)));
            pack.Add(new Data(DataTypes.ledReadyColour, Convert.ToInt32(calibration.ReadyColour)));
            pack.Add(new Data(DataTypes.ledPrepColour, Convert.ToInt32(calibration.PrepColour)));
            this.sendPacket(pack.getBytes(), (int)PacketTypes.SEND);
        }

        public void setVariousPositionsCalibration2(VariousCalibration2 calibration)
        {
            // This packet carries raw byte fields rather than integer data entries.
            BytesPacket pack = new BytesPacket(SubTypes.setVariousPositionsCalibration2);
            LinkedList<byte> values = new LinkedList<byte>();
            // Two zero bytes come before the four address bytes in the first field. The controller
            // receives six bytes there, the same length as the six-byte second field.
            values.AddLast(Convert.ToByte(0));
            values.AddLast(Convert.ToByte(0));
            values.AddLast(calibration.IPAddress1);
            values.AddLast(calibration.IPAddress2);
            values.AddLast(calibration.IPAddress3);
            values.AddLast(calibration.IPAddress4);
            LinkedList<byte> values2 = new LinkedList<byte>();
            values2.AddLast(calibration.MACAddress1);
            values2.AddLast(calibration.MACAddress2);
            values2.AddLast(calibration.MACAddress3);
            values2.AddLast(calibration.MACAddress4);
            values2.AddLast(calibration.MACAddress5);
            values2.AddLast(calibration.MACAddress6);
            pack.Add(new BytesData(DataTypes.varIPAdressPower, values));
            pack.Add(new BytesData(DataTypes.varMACAdressPower, values2));
            this.sendPacket(pack.getBytes(), (int)PacketTypes.SEND);
        }

        public string getThreadsID()
        {
            return mySocketConnection.getThreadsID();
        }

        public void setVariousPositionsCalibration3(VariousCalibration2 calibration)
        {
            SetPacket pack = new SetPacket(SubTypes.setVariousPositionsCalibration3, Types.SetCalibrationMessage);
            pack.Add(new Data(DataTypes.gantryPanelHeightOffset, PlatinumTools.ConvertToUnit(calibration.PanelHeightOffset, Units.Instance._01mm)));
            pack.Add(new Data(DataTypes.varSuspensionLowStateActive, Convert.ToInt32(calibration.SuspensionLowStateActivation)));
            pack.Add(new Data(DataTypes.gridSecuGestion, Convert.ToInt32(calibration.GridSecurityEnabled)));
            // The lamp timer is converted to seconds before sending.
            pack.Add(new Data(DataTypes.lampTimer, PlatinumTools.ConvertToUnit(calibration.LampTimer, Units.Instance.s)));
            pack.Add(new Data(DataTypes.varN23DNR, Convert.ToInt32(calibration.N23DNR)));
            pack.Add(new Data(DataTypes.varN23MDE, Convert.ToInt32(calibration.N23MotionDetectionEnabled)));
            pack.Add(new Data(DataTypes.varBypassIR, Convert.ToInt32(calibration.bypassIR)));
            pack.Add(new Data(DataTypes.varBypassOTC, Convert.ToInt32(calibration.bypassOTC)));
            this.sendPacket(pack.getBytes(), (int)PacketTypes.SEND);
        }

        public void setCompressionPositionsCalibration(CompressionCalibration calibration)
        {
            SetPacket pack = new SetPacket(SubTypes.setCompressionPositionsCalibration, Types.SetCalibrationMessage);
            // Positions and ADC values are sent raw, and only the force correspondences are
            // converted to 0.1 kg.
            pack.Add(new Data(DataTypes.compressionEjectPosition, Convert.ToInt32(calibration.CompressionEjectPosition)));
            pack.Add(new Data(DataTypes.compressionDirectPosition, Convert.ToInt32(calibration.CompressionDirectPosition)));
            pack.Add(new Data(DataTypes.compressionEnabled, Convert.ToInt32(calibration.CompressionEnabled)));
            pack.Add(new Data(DataTypes.compressionMaxADCForce, Convert.ToInt32(calibration.CompressionMaxADCForce)));
            pack.Add(new Data(DataTypes.compressionMaxForceCorresp, PlatinumTools.ConvertToUnit(calibration.CompressionMaxForceCorresp, Units.Instance._01Kg)));
            pack.Add(new Data(DataTypes.compressionMaxPosition, Convert.ToInt32(calibration.CompressionMaxPosition)));
            pack.Add(new Data(DataTypes.compressionMinADCForce, Convert.ToInt32(calibration.CompressionMinADCForce)));
            pack.Add(new Data(DataTypes.compressionMinForceCorresp, PlatinumTools.ConvertToUnit(calibration.CompressionMinForceCorresp, Units.Instance._01Kg)));
            pack.Add(new Data(DataTypes.compressionMinPosition, Convert.ToInt32(calibration.CompressionMinPosition)));
            // The current field is appended only when PositiveTiltingClockwise is true.
            if(Convert.ToBoolean(myApp.settings.PositiveTiltingClockwise)){
              pack.Add(new Data(110, PlatinumTools.ConvertToUnit(calibration.MaxCurrent, Units.Instance.A)));
            }
            this.sendPacket(pack.getBytes(), (int)PacketTypes.SEND);
        }

        /// <summary>
        /// Each known axis maps to its own numeric data code and unit. An axis outside the listed
        /// ones still sends a packet, with no data in it.
        /// </summary>
        public void setCalibrationCenterValue( ushort axis, UnitValue val)
        {
            SetPacket pack = new SetPacket(SubTypes.setCalibrationCenterValue, Types.SetCalibrationMessage);
           if (axis == (int)ProtocolPositionCodes.Lifter)
            {
                pack.Add(new Data(20, PlatinumTools.ConvertToUnit(val, Units.Instance._01mm)));
            }
            else if (axis == (int)ProtocolPositionCodes.Tilting)
            {
                pack.Add(new Data(23, PlatinumTools.ConvertToUnit(val, Units.Instance._01degrees)));
            }
            else if (axis == (int)ProtocolPositionCodes.Column)
            {
                pack.Add(new Data(1, PlatinumTools.ConvertToUnit(val, Units.Instance._01mm)));
            }
            else if (axis == (int)ProtocolPositionCodes.Tube)
            {
                pack.Add(new Data(35, PlatinumTools.ConvertToUnit(val, Units.Instance._01degrees)));
            }
            else if (axis == (int)ProtocolPositionCodes.Compression)
            {
                pack.Add(new Data(29, PlatinumTools.ConvertToUnit(val, Units.Instance._01mm)));
            }
            else if (axis == (int)ProtocolPositionCodes.FlatPanel)
            {
                pack.Add(new Data(46, PlatinumTools.ConvertToUnit(val, Units.Instance._01mm)));
            }
            this.sendPacket(pack.getBytes(), (int)PacketTypes.SEND);
        }

        public void forbidJOGMovement(ushort axis)
        {
            // The list never holds duplicates, so one call to allowAllJOGMovements lifts every
            // restriction.
            if (!forbiddenAxis.Contains(axis))
            {
                forbiddenAxis.Add(axis);
            }
        }

        public void allowAllJOGMovements()
        {
            // Only the local list is cleared. No packet tells the controller about the change.
            forbiddenAxis.Clear();
        }

        public void forbidTrackingSwitch(bool forbid)
        {
            lastTrackingSwitchForbidden = forbid;
            // The string is eight '0'/'1' characters in a fixed order: the tracking-switch flag
            // first, then the axis flags of the last structure sent. They are re-read here so that
            // changing the tracking switch does not clear axis restrictions set earlier.
            string value = Convert.ToByte(lastTrackingSwitchForbidden).ToString() + Convert.ToByte(lastForbiddenStructure.focalForbidden).ToString() + Convert.ToByte(lastForbiddenStructure.tubeForbidden).ToString() + Convert.ToByte(lastForbiddenStructure.columnForbidden).ToString() + Convert.ToByte(lastForbiddenStructure.tiltingForbidden).ToString() + Convert.ToByte(lastForbiddenStructure.lifterForbidden).ToString() + Convert.ToByte(lastForbiddenStructure.transPanelForbidden).ToString() + Convert.ToByte(lastForbiddenStructure.longPanelForbidden).ToString();
            // Both restriction methods use the same subtype. This one carries only the first byte,
            // so the second byte on the controller is left as last sent.
            SetPacket pack = new SetPacket(SubTypes.forbidTableMovements, 1);
            pack.Add(new Data(DataTypes.forbidenMovement1, TableTools.toParsedSignedByte(value)));
            this.sendPacket(pack.getBytes(), (int)PacketTypes.SEND);
        }

        public void forbidTableMovements(MovementsForbidden structure)
        {
            // A copy is stored so that a later forbidTrackingSwitch can rebuild the first byte.
            // Changes the caller makes to its own structure afterwards do not affect the stored
            // copy.
            lastForbiddenStructure = new MovementsForbidden(structure);
            // Eight '0'/'1' characters form the second restriction byte. The order of the flags is
            // the bit order the controller receives, so reordering this string moves the
            // restrictions onto other movements.
            string value = Convert.ToByte(structure.cassetteEjectForbidden).ToString() + Convert.ToByte(structure.gridEjectForbidden).ToString() + Convert.ToByte(structure.detRotateForbidden).ToString() + Convert.ToByte(structure.detEjectForbidden).ToString() + Convert.ToByte(structure.compressionForbidden).ToString() + Convert.ToByte(structure.irisForbidden).ToString() + Convert.ToByte(structure.colLongForbidden).ToString() + Convert.ToByte(structure.colCrossForbidden).ToString();
            // The first restriction byte keeps the current tracking-switch flag in front. Without
            // it, every call here would reset the tracking switch that forbidTrackingSwitch set.
            string value2 = Convert.ToByte(lastTrackingSwitchForbidden).ToString() + Convert.ToByte(structure.focalForbidden).ToString() + Convert.ToByte(structure.tubeForbidden).ToString() + Convert.ToByte(structure.columnForbidden).ToString() + Convert.ToByte(structure.tiltingForbidden).ToString() + Convert.ToByte(structure.lifterForbidden).ToString() + Convert.ToByte(structure.transPanelForbidden).ToString() + Convert.ToByte(structure.longPanelForbidden).ToString();

            SetPacket pack = new SetPacket(SubTypes.forbidTableMovements, 1);
            pack.Add(new Data(DataTypes.forbidenMovement1, TableTools.toParsedSignedByte(value2)));
            pack.Add(new Data(DataTypes.forbidenMovement2, TableTools.toParsedSignedByte(value)));
            this.sendPacket(pack.getBytes(), (int)PacketTypes.SEND);

        }

        public void setCollimatorMaxLongPosition()
        {
            // No packet is sent while the longitudinal collimator axis is forbidden. The value 900
            // is written as is, with no unit conversion.
            if(!forbiddenAxis.Contains((int)ProtocolPositionCodes.ColumnLong)){
                SetPacket pack = new SetPacket(SubTypes.setCollimatorDimensions, Types.SetMessage);
                pack.Add(new Data(DataTypes.longColPosition, 900));
                sendPacket(pack.getBytes(), (int)PacketTypes.SEND);
            }
        }

        public void setCollimatorPosition(AxisPositions[] set)
        {
            SetPacket pack = new SetPacket(SubTypes.setCollimatorDimensions, Types.SetMessage);

            foreach (AxisPositions p in set)
            {
                // Only three target codes are kept below. Any other code in the set is dropped
                // silently.
                ushort axis = fromIHMToSetPosition(p.IHMhCode);
                int writtenData = 0;
                    writtenData = fromPositionToProtocolSetCollimatorPosition(p);

                // This check uses raw numbers rather than the named codes used by the checks that
                // follow.
                if (axis == 15 && !forbiddenAxis.Contains(9))
                {
                    pack.Add(new Data(axis, writtenData));
                }

                if ((axis == (int)DataTypes.longColPosition) && !forbiddenAxis.Contains((int)ProtocolPositionCodes.ColumnLong))
                {
                    pack.Add(new Data(axis, writtenData));
                }

                // The iris target is sent only when the iris axis is allowed and the machine type
                // setting is HUMAN. Otherwise it is dropped silently.
                if ((axis == (int)DataTypes.irisPosition) && !forbiddenAxis.Contains((int)ProtocolPositionCodes.Iris) && Convert.ToUInt16(myApp.settings.MachineType) == (int)MachineTypes.HUMAN)
                {
                    pack.Add(new Data(axis, writtenData));
                }
            }
            // When every entry was filtered out, nothing is sent and subscribers are not notified.
            if (pack.Count() > 0)
            {
                // Subscribers receive the whole requested set, including entries that were
                // filtered out above.
                if (sendPacket(pack.getBytes(), (int)PacketTypes.SEND))
                {
                    if (APRSentToTable != null)
                    {
                        APRSentToTable.Invoke(this, new ObjectEventArgs<AxisPositions[]>(set));
                    }
                }
            }
        }

        public void sendNextCassetteCutEvent()
        {
            SetPacket pack = new SetPacket(SubTypes.sfdAction, Types.SetMessage);
            pack.Add(new Data(DataTypes.cassetteNextCut, 1));
            sendPacket(pack.getBytes(), (int)PacketTypes.SEND);
        }

        /// <summary>
        /// A null argument leaves its field out of the packet. When all four are null, nothing is
        /// sent.
        /// </summary>
        public void sendSFDInformation(bool? parallaxCorrection, bool? autoEject, ushort? nbCuts, int? cassettePosition)
        {
            SetPacket pack = new SetPacket(SubTypes.sfdAction, Types.SetMessage);
            if (parallaxCorrection != null)
            {
                // Booleans are sent as integers through GeneratorTools.ToInt.
                int value = GeneratorTools.ToInt(Convert.ToBoolean(parallaxCorrection));
                pack.Add(new Data(DataTypes.cassetteParallaxCorrection, value));
            }
            if (autoEject != null)
            {
                int value = GeneratorTools.ToInt(Convert.ToBoolean(autoEject));
                pack.Add(new Data(DataTypes.cassetteAutoEject, value));
            }
            if (nbCuts != null)
            {
                int nbCut = Convert.ToInt32(nbCuts);
                pack.Add(new Data(DataTypes.cassetteNbCuts, nbCut));
            }
            if (cassettePosition != null)
            {
                int cPos = Convert.ToInt32(cassettePosition);
                pack.Add(new Data(DataTypes.cassettePositionOrder, cPos));
            }

            if (pack.Count() > 0)
            {
                sendPacket(pack.getBytes(), (int)PacketTypes.SEND);
            }
        }

        public void setTablePosition(AxisPositions[] set)
        {
            // The X-ray mode entry defaults to PARKING, so every table position packet carries one
            // even when the set has no X-ray mode entry.
            Data parkingPacket = new Data(DataTypes.xRayModePosition, (int)XrayModePositions.PARKING);
            SetPacket pack = new SetPacket(SubTypes.setTablePosition, Types.SetMessage);

            foreach (AxisPositions p in set)
            {
                ushort axis = fromIHMToSetPosition(p.IHMhCode);
                int writtenData = 0;
                writtenData = fromPositionToProtocolSetTablePosition(p);
                if (axis == (int)DataTypes.xRayModePosition)
                {
                    parkingPacket = new Data(axis, writtenData);
                }
                else
                {
                    pack.Add(new Data(axis, writtenData));
                }
            }
                // The X-ray mode entry is always added after all axis entries, whatever its place
                // in the set. When the set holds several such entries, only the last one is sent.
                pack.Add(parkingPacket);
            // Subscribers are notified only when sendPacket reports success.
            if (sendPacket(pack.getBytes(), (int)PacketTypes.SEND))
            {
                if (APRSentToTable != null)
                {
                    APRSentToTable.Invoke(this,new ObjectEventArgs<AxisPositions[]>(set));
                }
            }
        }

        public void setDynamicAnticollision(bool active)
        {
            // This reuses the subtype of setVariousPositionsCalibration but carries only the
            // anticollision flag.
            SetPacket pack = new SetPacket(SubTypes.setVariousPositionsCalibration, Types.SetCalibrationMessage);
            pack.Add(new Data(DataTypes.varDAEnabled, GeneratorTools.ToInt(active)));
            sendPacket(pack.getBytes(), (int)PacketTypes.SEND);
        }

        public void setGridOscillation(bool oscillates)
        {
            SetPacket pack = new SetPacket(SubTypes.gridOscillation, 1);
            pack.Add(new Data(DataTypes.gridOscillationStatus, Convert.ToInt32(oscillates)));
            sendPacket(pack.getBytes(), (int)PacketTypes.SEND);
        }

        public void subscribeToPlatinumEvents(bool subscribe, int tableStateEventsTimeMs)
        {
            sendPacket(getSubscriptionPacket(subscribe, tableStateEventsTimeMs), (int)PacketTypes.SEND);
        }

        public void setGridPosition(ushort action)
        {
            SetPacket pack = new SetPacket(SubTypes.setGridPosition, Types.SetMessage);
            // Only EJECT and PARK add a field. Any other action still sends a packet, with no data
            // in it.
            switch (action)
            {
                case (int)IHMOrders.EJECT:
                    {
                        pack.Add(new Data(0, (int)GridPosition.EJECT));
                        break;
                    }
                case (int)IHMOrders.PARK:
                    {
                        pack.Add(new Data(0, (int)GridPosition.PARK));
                        break;
                    }
            }
            sendPacket(pack.getBytes(), (int)PacketTypes.SEND);
        }

        /// <summary>
        /// A new set is built on each call, so callers may modify the result without affecting
        /// anyone else.
        /// </summary>
        public static HashSet<int> getJogMovementsSet()
        {
            return new HashSet<int>{
                (int)DataTypes.J1x,
                (int)DataTypes.J1y,
                (int)DataTypes.J2x,
                (int)DataTypes.J2y,
                (int)DataTypes.J2z,
                (int)DataTypes.irisValue,
                (int)DataTypes.J4x,
                (int)DataTypes.J4y,
                (int)DataTypes.J3z,
                (int)DataTypes.graphyButtonsCode
            };
        }

       public void startGraphyButtonsReleaseSimulation(uint l)
        {
            // A second call made while a simulation is pending is ignored, so only one release
            // timer exists at a time.
            if (!hasToSimulateRelease)
            {
                hasToSimulateRelease = true;
                // The last jog packet is sent again straight away. With hasToSimulateRelease set,
                // the send path can treat it as a release.
                sendJogMovementsPacket(myLastJogPacket);
                myReleaseSimulatorTimer = new PlatinumTimer();
                myReleaseSimulatorTimer.Interval = l;
                // The timer is one-shot: stopGraphyReleaseSimulation runs once after the interval.
                myReleaseSimulatorTimer.AutoReset = false;
                myReleaseSimulatorTimer.Elapsed += new ElapsedEventHandler(stopGraphyReleaseSimulation);
                myReleaseSimulatorTimer.Start();
            }
        }

        /// <summary>
        /// This only stores the flag. No packet is sent here.
        /// </summary>
        public void generatePrepRadReleasedWarning(bool check)
        {
            this.prepAndRadMustBePressed = check;
        }
        public void setIrisJogValue(int val)
        {
            // While the iris axis is forbidden, the new value is discarded rather than stored for
            // later.
            if (!forbiddenAxis.Contains((int)ProtocolPositionCodes.Iris))
            {
                irisValue = val;
                // The last jog packet is sent again so that the new iris value goes out without
                // waiting for the next joystick change.
                sendJogMovementsPacket(myLastJogPacket);
            }
        }

        private bool collimatorLightAxisMoved(TouchScreenTableCommands pos)
        {
            // With no previous touch command stored, the result is "moved", so the first command
            // is always treated as a change.
            bool differencesOccured = true;
            // Only the five axis speeds are compared. Changes to any other field of the command do
            // not count as movement.
            if (myLastTouchControls != null)
                if (myLastTouchControls.columnSpeed == pos.columnSpeed && myLastTouchControls.focalSpeed == pos.focalSpeed &&
                myLastTouchControls.longitudinalSpeed == pos.longitudinalSpeed && myLastTouchControls.transversalSpeed == pos.transversalSpeed
                && myLastTouchControls.tubeSpeed == pos.tubeSpeed)
                    differencesOccured = false;
            return differencesOccured;
        }

        private bool collimatorLightAxisMoved(CommandsPosition pos)
        {
            // With no previous jog packet, the result is "moved". The iris comparison uses the
            // stored fields myLastIrisValue and irisValue rather than a field of pos.
            bool differencesOccured = true;
            if (myLastJogPacket != null)
                if (myLastJogPacket.colMaxPressed == pos.colMaxPressed && myLastJogPacket.colMedPressed == pos.colMedPressed &&
                myLastJogPacket.colMinPressed == pos.colMinPressed && myLastJogPacket.J1x == pos.J1x && myLastJogPacket.J1y == pos.J1y
                && myLastJogPacket.J2x == pos.J2x && myLastJogPacket.J2y == pos.J2y && myLastJogPacket.J3x == pos.J3x && myLastJogPacket.J3y == pos.J3y
                && myLastJogPacket.J3z == pos.J3z && myLastJogPacket.J4x == pos.J4x && myLastJogPacket.J4y == pos.J4y && myLastIrisValue == irisValue
                && this.myLastJogPacket.prepPressed == pos.prepPressed && this.myLastJogPacket.scopyPressed == pos.scopyPressed)
                    differencesOccured = false;
            return differencesOccured;
        }
        #endregion
    }
}
