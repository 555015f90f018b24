/*
 * Turns calibration objects, movement bans, position requests and SFD options into
 * BELVEVEXProtocol packets and sends each one with sendPacket, always naming Acknowledge as the
 * reply type. Most methods follow one pattern: a SetPacket is created for a packet type and size,
 * Data entries pairing a protocol hcode with an integer are added, and getBytes is sent. Values
 * are converted with PlatinumTools.ConvertToUnit to the unit shown beside each field, or turned
 * into integers with Convert.ToInt32. Several setters add extra fields only when
 * myApp.settings.PositiveTiltingClockwise converts to true or false. Shared state ties the methods
 * together: forbiddenAxis filters collimator and iris commands, lastTrackingSwitchForbidden and
 * lastForbiddenStructure are merged into the ban bytes, and myLastJogPacket is resent by the iris
 * and release-simulation methods.
 */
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

        /// <summary>
        /// Sends the column's speed and ramp calibration as one RampsSpeeds packet. The joystick
        /// max speed is converted to _01mmPs, while the keyboard speed is passed through as stored
        /// with no unit conversion. The remaining three fields depend on the settings flag checked
        /// below.
        /// </summary>
        public void setColumnRampsSpeedsCalibration(BrushlessCalibration calibration)
        {
            SetPacket pack = new SetPacket(BELVEVEXProtocol.PacketTypes.SetCalibrationParametersRampsSpeeds, BELVEVEXProtocol.PacketTypesSize.CalibrationParameters);
            pack.Add(new Data(BELVEVEXProtocol.SetCalibrationParametersRampsSpeed.ColumnJoysticksMaxSpeed, PlatinumTools.ConvertToUnit(calibration.maxJogSpeedManual, Units.Instance._01mmPs)));
            pack.Add(new Data(BELVEVEXProtocol.SetCalibrationParametersRampsSpeed.ColumnKeyboardMaxSpeed, calibration.maxKeyboardSpeedAuto));
            // The automatic max speed and the acceleration and deceleration times, the latter two
            // in _01s, are added only when PositiveTiltingClockwise converts to false. When it is
            // true, the packet carries just the two speed fields above.
            if(!Convert.ToBoolean(myApp.settings.PositiveTiltingClockwise)){
               pack.Add(new Data(BELVEVEXProtocol.SetCalibrationParametersRampsSpeed.ColumnAutomaticMaxSpeed, PlatinumTools.ConvertToUnit(calibration.maxJogSpeedAuto, Units.Instance._01mmPs)));
               pack.Add(new Data(BELVEVEXProtocol.SetCalibrationParametersRampsSpeed.ColumnTimeAcceleration, PlatinumTools.ConvertToUnit(calibration.accelerationTime, Units.Instance._01s)));
               pack.Add(new Data(BELVEVEXProtocol.SetCalibrationParametersRampsSpeed.ColumnTimeDeceleration, PlatinumTools.ConvertToUnit(calibration.decelerationTime, Units.Instance._01s)));
            }
            // The bool returned by sendPacket is ignored here. In setTablePosition and
            // setCollimatorPosition that same result decides whether APRSentToTable is raised.
            this.sendPacket(pack.getBytes(), (int)BELVEVEXProtocol.PacketTypes.Acknowledge);
        }

        /// <summary>
        /// Sends the focal ramp calibration. Both max speeds go out as stored, unconverted, and
        /// only the two ramp times are converted to _01s. Unlike the column setter, no setting
        /// changes which fields are included.
        /// </summary>
        public void setFocalRampsSpeedsCalibration(FocalCalibration calibration)
        {
            SetPacket pack = new SetPacket(BELVEVEXProtocol.PacketTypes.SetCalibrationParametersRampsSpeeds, BELVEVEXProtocol.PacketTypesSize.CalibrationParameters);
            pack.Add(new Data(BELVEVEXProtocol.SetCalibrationParametersRampsSpeed.FocalMaxSpeed, calibration.maxSpeed));
            pack.Add(new Data(BELVEVEXProtocol.SetCalibrationParametersRampsSpeed.FocalKeyboardMaxSpeed, calibration.maxKeyboardSpeedAuto));
            pack.Add(new Data(BELVEVEXProtocol.SetCalibrationParametersRampsSpeed.FocalTimeAcceleration, PlatinumTools.ConvertToUnit(calibration.accelerationTime, Units.Instance._01s)));
            pack.Add(new Data(BELVEVEXProtocol.SetCalibrationParametersRampsSpeed.FocalTimeDeceleration, PlatinumTools.ConvertToUnit(calibration.decelerationTime, Units.Instance._01s)));
            this.sendPacket(pack.getBytes(), (int)BELVEVEXProtocol.PacketTypes.Acknowledge);
        }

        /// <summary>
        /// Uses the same four-field layout as the focal setter, but with the transversal panel
        /// hcodes. The speeds are sent raw and the ramp times are converted to _01s.
        /// </summary>
        public void setTransversalPanelRampsSpeedsCalibration(TransversalPanelCalibration calibration)
        {
            SetPacket pack = new SetPacket(BELVEVEXProtocol.PacketTypes.SetCalibrationParametersRampsSpeeds, BELVEVEXProtocol.PacketTypesSize.CalibrationParameters);
            pack.Add(new Data(BELVEVEXProtocol.SetCalibrationParametersRampsSpeed.TransversalPanelMaxSpeed, calibration.maxSpeed));
            pack.Add(new Data(BELVEVEXProtocol.SetCalibrationParametersRampsSpeed.TransversalPanelKeyboardMaxSpeed, calibration.maxKeyboardSpeedAuto));
            pack.Add(new Data(BELVEVEXProtocol.SetCalibrationParametersRampsSpeed.TransversalPanelTimeAcceleration, PlatinumTools.ConvertToUnit(calibration.accelerationTime, Units.Instance._01s)));
            pack.Add(new Data(BELVEVEXProtocol.SetCalibrationParametersRampsSpeed.TransversalPanelTimeDeceleration, PlatinumTools.ConvertToUnit(calibration.decelerationTime, Units.Instance._01s)));
            this.sendPacket(pack.getBytes(), (int)BELVEVEXProtocol.PacketTypes.Acknowledge);
        }

        /// <summary>
        /// Sends the compression ramps. The acceleration and deceleration times are converted to
        /// _01s. The down, up and overall max speeds are sent as stored, without conversion.
        /// </summary>
        public void setCompressionRampsSpeedsCalibration(CompressionCalibration calibration)
        {
            SetPacket pack = new SetPacket(BELVEVEXProtocol.PacketTypes.SetCalibrationParametersRampsSpeeds, BELVEVEXProtocol.PacketTypesSize.CalibrationParameters);
            pack.Add(new Data(BELVEVEXProtocol.SetCalibrationParametersRampsSpeed.CompressionAccelerationTime, PlatinumTools.ConvertToUnit(calibration.CompressionAccelerationTime, Units.Instance._01s)));
            pack.Add(new Data(BELVEVEXProtocol.SetCalibrationParametersRampsSpeed.CompressionDecelerationTime, PlatinumTools.ConvertToUnit(calibration.CompressionDecelerationTime, Units.Instance._01s)));
            pack.Add(new Data(BELVEVEXProtocol.SetCalibrationParametersRampsSpeed.CompressionMaxDownSpeed, calibration.CompressionMaxDownSpeed));
            pack.Add(new Data(BELVEVEXProtocol.SetCalibrationParametersRampsSpeed.CompressionMaxUpSpeed, calibration.CompressionMaxUpSpeed));
            pack.Add(new Data(BELVEVEXProtocol.SetCalibrationParametersRampsSpeed.CompressionMaxSpeed, calibration.CompressionMaxSpeed));
            this.sendPacket(pack.getBytes(), (int)BELVEVEXProtocol.PacketTypes.Acknowledge);
        }

        /// <summary>
        /// Sends only the grid oscillation speed, unconverted, under the RampsSpeeds packet type
        /// shared with the other ramp setters.
        /// </summary>
        public void setSFDRampsSpeedsCalibration(SFDCalibration calibration)
        {
            SetPacket pack = new SetPacket(BELVEVEXProtocol.PacketTypes.SetCalibrationParametersRampsSpeeds, BELVEVEXProtocol.PacketTypesSize.CalibrationParameters);
            pack.Add(new Data(BELVEVEXProtocol.SetCalibrationParametersRampsSpeed.GridOscillationSpeed, calibration.GridOscillationSpeed));
            this.sendPacket(pack.getBytes(), (int)BELVEVEXProtocol.PacketTypes.Acknowledge);
        }

        /// <summary>
        /// Sends the collimator automatic and manual speeds together, each converted to _01mmPs.
        /// </summary>
        public void setCollimatorRampsSpeedsCalibration(CollimatorCalibration calibration)
        {
            SetPacket pack = new SetPacket(BELVEVEXProtocol.PacketTypes.SetCalibrationParametersRampsSpeeds, BELVEVEXProtocol.PacketTypesSize.CalibrationParameters);
           pack.Add(new Data(BELVEVEXProtocol.SetCalibrationParametersRampsSpeed.CollimatorAutomaticSpeed, PlatinumTools.ConvertToUnit(calibration.AutoSpeed, Units.Instance._01mmPs)));
            pack.Add(new Data(BELVEVEXProtocol.SetCalibrationParametersRampsSpeed.CollimatorManualSpeed, PlatinumTools.ConvertToUnit(calibration.ManualSpeed, Units.Instance._01mmPs)));
            this.sendPacket(pack.getBytes(), (int)BELVEVEXProtocol.PacketTypes.Acknowledge);
        }

        /// <summary>
        /// Sends the cross and long collimator offsets. They use the Positions packet type, not
        /// RampsSpeeds, and are converted to cm, the only cm fields in this file.
        /// </summary>
        public void setCollimatorOffsetsCalibration(CollimatorCalibration calib)
        {
            SetPacket pack = new SetPacket(BELVEVEXProtocol.PacketTypes.SetCalibrationParametersPositions, BELVEVEXProtocol.PacketTypesSize.CalibrationParameters);
            pack.Add(new Data(BELVEVEXProtocol.SetCalibrationParametersPositions.CollimatorCrossOffset, PlatinumTools.ConvertToUnit(calib.CrossOffset, Units.Instance.cm)));
            pack.Add(new Data(BELVEVEXProtocol.SetCalibrationParametersPositions.CollimatorLongOffset, PlatinumTools.ConvertToUnit(calib.LongOffset, Units.Instance.cm)));
            this.sendPacket(pack.getBytes(), (int)BELVEVEXProtocol.PacketTypes.Acknowledge);
        }

        /// <summary>
        /// Sends the filters and iris options. Convert.ToInt32 turns each flag into an integer (1
        /// for true, 0 for false if the fields are bool), so the flags travel as ordinary Data
        /// values.
        /// </summary>
        public void setCollimatorCalibrationOptions(CollimatorCalibration calib)
        {
            SetPacket pack = new SetPacket(BELVEVEXProtocol.PacketTypes.SetCalibrationParametersPositions, BELVEVEXProtocol.PacketTypesSize.CalibrationParameters);
            pack.Add(new Data(BELVEVEXProtocol.SetCalibrationParametersPositions.CollimatorFilters, Convert.ToInt32(calib.FiltersEnabled)));
            pack.Add(new Data(BELVEVEXProtocol.SetCalibrationParametersPositions.CollimatorIris, Convert.ToInt32(calib.IrisEnabled)));
            this.sendPacket(pack.getBytes(), (int)BELVEVEXProtocol.PacketTypes.Acknowledge);
        }

        /// <summary>
        /// Converts the tomo ramp value to ms and sends it under the TomoAccelerationTime hcode.
        /// </summary>
        public void setVariousRampsSpeedsCalibration(VariousCalibration calibration)
        {
            SetPacket pack = new SetPacket(BELVEVEXProtocol.PacketTypes.SetCalibrationParametersRampsSpeeds, BELVEVEXProtocol.PacketTypesSize.CalibrationParameters);
            pack.Add(new Data(BELVEVEXProtocol.SetCalibrationParametersRampsSpeed.TomoAccelerationTime, PlatinumTools.ConvertToUnit(calibration.TomoRampSpeed, Units.Instance.ms)));
            this.sendPacket(pack.getBytes(), (int)BELVEVEXProtocol.PacketTypes.Acknowledge);
        }

        /// <summary>
        /// Sends the tube travel limits, max then min, both in _01degrees.
        /// </summary>
        public void setTubePositionsCalibration(BrushlessCalibration calibration)
        {
            SetPacket pack = new SetPacket(BELVEVEXProtocol.PacketTypes.SetCalibrationParametersPositions, BELVEVEXProtocol.PacketTypesSize.CalibrationParameters);
            pack.Add(new Data(BELVEVEXProtocol.SetCalibrationParametersPositions.TubeMaxPosition, PlatinumTools.ConvertToUnit(calibration.maxPosition, Units.Instance._01degrees)));
            pack.Add(new Data(BELVEVEXProtocol.SetCalibrationParametersPositions.TubeMinPosition, PlatinumTools.ConvertToUnit(calibration.minPosition, Units.Instance._01degrees)));
            // The centre offset is added only when its axisPosition is non-zero, so this setter
            // never sends a zero offset. The column, tilting, lifter, flat panel and longitudinal
            // panel setters use the same guard.
            if (calibration.offsetCenterValue.axisPosition != 0)
            {
                pack.Add(new Data(BELVEVEXProtocol.SetCalibrationParametersPositions.TubeCenterPositionOffset, PlatinumTools.ConvertToUnit(calibration.offsetCenterValue, Units.Instance._01degrees)));
            }
            this.sendPacket(pack.getBytes(), (int)BELVEVEXProtocol.PacketTypes.Acknowledge);
        }

        public void setColumnPositionsCalibration(BrushlessCalibration calibration)
        {
            SetPacket pack = new SetPacket(BELVEVEXProtocol.PacketTypes.SetCalibrationParametersPositions, BELVEVEXProtocol.PacketTypesSize.CalibrationParameters);
            pack.Add(new Data(BELVEVEXProtocol.SetCalibrationParametersPositions.ColumnMaxPosition, PlatinumTools.ConvertToUnit(calibration.maxPosition, Units.Instance._01mm)));
            pack.Add(new Data(BELVEVEXProtocol.SetCalibrationParametersPositions.ColumnMinPosition, PlatinumTools.ConvertToUnit(calibration.minPosition, Units.Instance._01mm)));
            if (calibration.offsetCenterValue.axisPosition != 0)
            {
                // The column limits above are converted to _01mm, while this offset is converted
                // to mm.
                pack.Add(new Data(BELVEVEXProtocol.SetCalibrationParametersPositions.ColumnCenterPositionOffset, PlatinumTools.ConvertToUnit(calibration.offsetCenterValue, Units.Instance.mm)));
            }
            this.sendPacket(pack.getBytes(), (int)BELVEVEXProtocol.PacketTypes.Acknowledge);
        }

        /// <summary>
        /// Sends the tilting limits in _01degrees. The optional centre offset is also in
        /// _01degrees, as for the tube.
        /// </summary>
        public void setTiltingPositionsCalibration(BrushlessCalibration calibration)
        {
            SetPacket pack = new SetPacket(BELVEVEXProtocol.PacketTypes.SetCalibrationParametersPositions, BELVEVEXProtocol.PacketTypesSize.CalibrationParameters);
            pack.Add(new Data(BELVEVEXProtocol.SetCalibrationParametersPositions.TiltingMaxPosition, PlatinumTools.ConvertToUnit(calibration.maxPosition, Units.Instance._01degrees)));
            pack.Add(new Data(BELVEVEXProtocol.SetCalibrationParametersPositions.TiltingMinPosition, PlatinumTools.ConvertToUnit(calibration.minPosition, Units.Instance._01degrees)));
            if (calibration.offsetCenterValue.axisPosition != 0)
            {
                pack.Add(new Data(BELVEVEXProtocol.SetCalibrationParametersPositions.TiltingCenterPositionOffset, PlatinumTools.ConvertToUnit(calibration.offsetCenterValue, Units.Instance._01degrees)));
            }
            this.sendPacket(pack.getBytes(), (int)BELVEVEXProtocol.PacketTypes.Acknowledge);
        }

        /// <summary>
        /// Sends the lifter calibration. The ground-to-min distance, max position, reference min
        /// and default height are all converted to _01mm, and the auto-calibration flag goes
        /// through Convert.ToInt32.
        /// </summary>
        public void setLifterPositionsCalibration(BrushlessLifterCalibration calibration)
        {
            SetPacket pack = new SetPacket(BELVEVEXProtocol.PacketTypes.SetCalibrationParametersPositions, BELVEVEXProtocol.PacketTypesSize.CalibrationParameters);


            pack.Add(new Data(BELVEVEXProtocol.SetCalibrationParametersPositions.LifterDistanceBetweenGroundAndMin, PlatinumTools.ConvertToUnit(calibration.MinDistanceToGround, Units.Instance._01mm)));
            pack.Add(new Data(BELVEVEXProtocol.SetCalibrationParametersPositions.LifterMaxPosition, PlatinumTools.ConvertToUnit(calibration.maxPosition, Units.Instance._01mm)));
            pack.Add(new Data(BELVEVEXProtocol.SetCalibrationParametersPositions.LifterReferenceMinPosition, PlatinumTools.ConvertToUnit(calibration.minPosition, Units.Instance._01mm)));
            pack.Add(new Data(BELVEVEXProtocol.SetCalibrationParametersPositions.LifterDefaultHeight, PlatinumTools.ConvertToUnit(calibration.defaultHeight, Units.Instance._01mm)));
            pack.Add(new Data(BELVEVEXProtocol.SetCalibrationParametersPositions.LifterAutoCalibration, Convert.ToInt32(calibration.LifterAutoCalibration)));
            // The reference offset follows the same non-zero rule as the other axes and is
            // converted to mm.
            if (calibration.offsetCenterValue.axisPosition != 0)
            {
                pack.Add(new Data(BELVEVEXProtocol.SetCalibrationParametersPositions.LifterReferencePositionOffset, PlatinumTools.ConvertToUnit(calibration.offsetCenterValue, Units.Instance.mm)));
            }
            this.sendPacket(pack.getBytes(), (int)BELVEVEXProtocol.PacketTypes.Acknowledge);
        }

        /// <summary>
        /// Sends the flat panel limits in _01mm. The optional centre offset, sent only when
        /// non-zero, is converted to mm.
        /// </summary>
        public void setFlatPanelPositionsCalibration(BrushlessCalibration calibration)
        {
            SetPacket pack = new SetPacket(BELVEVEXProtocol.PacketTypes.SetCalibrationParametersPositions, BELVEVEXProtocol.PacketTypesSize.CalibrationParameters);
            pack.Add(new Data(BELVEVEXProtocol.SetCalibrationParametersPositions.FlatPanelMaxPosition, PlatinumTools.ConvertToUnit(calibration.maxPosition, Units.Instance._01mm)));
            pack.Add(new Data(BELVEVEXProtocol.SetCalibrationParametersPositions.FlatPanelMinPosition, PlatinumTools.ConvertToUnit(calibration.minPosition, Units.Instance._01mm)));
            if (calibration.offsetCenterValue.axisPosition != 0)
            {
                pack.Add(new Data(BELVEVEXProtocol.SetCalibrationParametersPositions.FlatPanelCenterPositionOffset, PlatinumTools.ConvertToUnit(calibration.offsetCenterValue, Units.Instance.mm)));
            }
            this.sendPacket(pack.getBytes(), (int)BELVEVEXProtocol.PacketTypes.Acknowledge);
        }

        /// <summary>
        /// Sends the longitudinal panel limits in _01mm and the presence flag as an integer. The
        /// optional non-zero centre offset is converted to mm.
        /// </summary>
        public void setLongitudinalPanelPositionsCalibration(LongitudinalPanelCalibration calibration)
        {
            SetPacket pack = new SetPacket(BELVEVEXProtocol.PacketTypes.SetCalibrationParametersPositions, BELVEVEXProtocol.PacketTypesSize.CalibrationParameters);
            pack.Add(new Data(BELVEVEXProtocol.SetCalibrationParametersPositions.LongitudinalPanelMaxPosition, PlatinumTools.ConvertToUnit(calibration.maxPosition, Units.Instance._01mm)));
            pack.Add(new Data(BELVEVEXProtocol.SetCalibrationParametersPositions.LongitudinalPanelMinPosition, PlatinumTools.ConvertToUnit(calibration.minPosition, Units.Instance._01mm)));
            pack.Add(new Data(BELVEVEXProtocol.SetCalibrationParametersPositions.LongitudinalPanelPresent, Convert.ToInt32(calibration.isPresent)));
            if (calibration.offsetCenterValue.axisPosition != 0)
            {
                pack.Add(new Data(BELVEVEXProtocol.SetCalibrationParametersPositions.LongitudinalPanelCenterPositionOffset, PlatinumTools.ConvertToUnit(calibration.offsetCenterValue, Units.Instance.mm)));
            }
            this.sendPacket(pack.getBytes(), (int)BELVEVEXProtocol.PacketTypes.Acknowledge);
        }

        /// <summary>
        /// Sends the transversal panel calibration. The centre, max and min ADC readings go out as
        /// raw integers through Convert.ToInt32, while the measured max and min intervals are
        /// converted to _01mm.
        /// </summary>
        public void setTransversalPanelPositionsCalibration(TransversalPanelCalibration calibration)
        {
            SetPacket pack = new SetPacket(BELVEVEXProtocol.PacketTypes.SetCalibrationParametersPositions, BELVEVEXProtocol.PacketTypesSize.CalibrationParameters);
            pack.Add(new Data(BELVEVEXProtocol.SetCalibrationParametersPositions.TransversalPanelCenterPosition, Convert.ToInt32(calibration.centerADCPosition)));
            pack.Add(new Data(BELVEVEXProtocol.SetCalibrationParametersPositions.TransversalPanelMaxInterval, PlatinumTools.ConvertToUnit(calibration.centerMaxMeasuredPosition, Units.Instance._01mm)));
            pack.Add(new Data(BELVEVEXProtocol.SetCalibrationParametersPositions.TransversalPanelMaxPosition, Convert.ToInt32(calibration.maxADCPosition)));
            pack.Add(new Data(BELVEVEXProtocol.SetCalibrationParametersPositions.TransversalPanelMinInterval, PlatinumTools.ConvertToUnit(calibration.centerMinMeasuredPosition, Units.Instance._01mm)));
            pack.Add(new Data(BELVEVEXProtocol.SetCalibrationParametersPositions.TransversalPanelMinPosition, Convert.ToInt32(calibration.minADCPosition)));
            // When PositiveTiltingClockwise converts to true, MaxCurrent is converted to A and
            // appended under the literal hcode 109 rather than a named protocol constant.
            if(Convert.ToBoolean(myApp.settings.PositiveTiltingClockwise)){
              pack.Add(new Data(109, PlatinumTools.ConvertToUnit(calibration.MaxCurrent, Units.Instance.A)));
            }
            this.sendPacket(pack.getBytes(), (int)BELVEVEXProtocol.PacketTypes.Acknowledge);
        }

        /// <summary>
        /// Sends the focal calibration. The max and min positions are converted to _01mm, their ADC
        /// counterparts go out as raw integers, and the stop flag is sent as an integer.
        /// </summary>
        public void setFocalPositionsCalibration(FocalCalibration calibration)
        {
            SetPacket pack = new SetPacket(BELVEVEXProtocol.PacketTypes.SetCalibrationParametersPositions, BELVEVEXProtocol.PacketTypesSize.CalibrationParameters);
            pack.Add(new Data(BELVEVEXProtocol.SetCalibrationParametersPositions.FocalMaxPosition, PlatinumTools.ConvertToUnit(calibration.maxPosition, Units.Instance._01mm)));
            pack.Add(new Data(BELVEVEXProtocol.SetCalibrationParametersPositions.FocalMaxADCPosition, Convert.ToInt32(calibration.maxADCPosition)));
            pack.Add(new Data(BELVEVEXProtocol.SetCalibrationParametersPositions.FocalMinPosition, PlatinumTools.ConvertToUnit(calibration.minPosition, Units.Instance._01mm)));
            pack.Add(new Data(BELVEVEXProtocol.SetCalibrationParametersPositions.FocalMinADCPosition, Convert.ToInt32(calibration.minADCPosition)));
            pack.Add(new Data(BELVEVEXProtocol.SetCalibrationParametersPositions.FocalStop, Convert.ToInt32(calibration.stopEnabled)));
            // This is the same settings-gated MaxCurrent entry as in the transversal panel setter,
            // here under literal hcode 107.
            if(Convert.ToBoolean(myApp.settings.PositiveTiltingClockwise)){
              pack.Add(new Data(107, PlatinumTools.ConvertToUnit(calibration.MaxCurrent, Units.Instance.A)));
            }
            this.sendPacket(pack.getBytes(), (int)BELVEVEXProtocol.PacketTypes.Acknowledge);
        }

        /// <summary>
        /// Sends the SFD positions. The carriage unit is sent as an integer. The cassette, grid and
        /// shutter distances are converted to _01mm, and the cross and long cassette offsets are
        /// converted to mm.
        /// </summary>
        public void setSFDPositionsCalibration(SFDCalibration calibration)
        {
            SetPacket pack = new SetPacket(BELVEVEXProtocol.PacketTypes.SetCalibrationParametersPositions, BELVEVEXProtocol.PacketTypesSize.CalibrationParameters);
            pack.Add(new Data(BELVEVEXProtocol.SetCalibrationParametersPositions.CarriageUnit, Convert.ToInt32(calibration.CarriageUnit)));
            pack.Add(new Data(BELVEVEXProtocol.SetCalibrationParametersPositions.CarriageCassetteDistanceBetweenParkingEject, PlatinumTools.ConvertToUnit(calibration.CassetteDistanceBetweenParkEject, Units.Instance._01mm)));
            pack.Add(new Data(BELVEVEXProtocol.SetCalibrationParametersPositions.CarriageDistanceBetweenParkXRays, PlatinumTools.ConvertToUnit(calibration.CassetteDistanceBetweenParkXRays, Units.Instance._01mm)));
            pack.Add(new Data(BELVEVEXProtocol.SetCalibrationParametersPositions.CarriageCrossCassetteOffset, PlatinumTools.ConvertToUnit(calibration.CrossCassetteOffset, Units.Instance.mm)));
            pack.Add(new Data(BELVEVEXProtocol.SetCalibrationParametersPositions.GridOscillationInterval, PlatinumTools.ConvertToUnit(calibration.GridOscillationInterval, Units.Instance._01mm)));
            pack.Add(new Data(BELVEVEXProtocol.SetCalibrationParametersPositions.GridOscillationPosition, PlatinumTools.ConvertToUnit(calibration.GridOscillationPosition, Units.Instance._01mm)));
            pack.Add(new Data(BELVEVEXProtocol.SetCalibrationParametersPositions.GridXRaysAllowedDistance, PlatinumTools.ConvertToUnit(calibration.GridXRays, Units.Instance._01mm)));
            pack.Add(new Data(BELVEVEXProtocol.SetCalibrationParametersPositions.CarriageLongCassetteOffset, PlatinumTools.ConvertToUnit(calibration.LongCassetteOffset, Units.Instance.mm)));
            pack.Add(new Data(BELVEVEXProtocol.SetCalibrationParametersPositions.CarriageShuttersMaxAperture, PlatinumTools.ConvertToUnit(calibration.ShuttersMaxAperture, Units.Instance._01mm)));
            // Both entries here appear only when the setting converts to true: MaxCurrent in A
            // under literal hcode 108, and the V2GridSupport flag as an integer.
            if(Convert.ToBoolean(myApp.settings.PositiveTiltingClockwise)){
              pack.Add(new Data(108, PlatinumTools.ConvertToUnit(calibration.MaxCurrent, Units.Instance.A)));
              pack.Add(new Data(BELVEVEXProtocol.SetCalibrationParametersPositions.V2GridSupport, Convert.ToInt32(calibration.V2GridSupport)));
            }
            this.sendPacket(pack.getBytes(), (int)BELVEVEXProtocol.PacketTypes.Acknowledge);
        }

        /// <summary>
        /// Sends the general machine calibration in one Positions packet. The dimensions, MAG
        /// apertures and vertical offsets are converted to mm. The bandwidths, ceiling height and
        /// ground distance are converted to _01mm. Flags and type selectors pass through
        /// Convert.ToInt32.
        /// </summary>
        public void setVariousPositionsCalibration(VariousCalibration calibration)
        {
            SetPacket pack = new SetPacket(BELVEVEXProtocol.PacketTypes.SetCalibrationParametersPositions, BELVEVEXProtocol.PacketTypesSize.CalibrationParameters);
            pack.Add(new Data(BELVEVEXProtocol.SetCalibrationParametersPositions.CanonCrossDimension, PlatinumTools.ConvertToUnit(calibration.CanonCrossDimension, Units.Instance.mm)));
            pack.Add(new Data(BELVEVEXProtocol.SetCalibrationParametersPositions.CanonLongDimension, PlatinumTools.ConvertToUnit(calibration.CanonLongDimension, Units.Instance.mm)));
            pack.Add(new Data(BELVEVEXProtocol.SetCalibrationParametersPositions.StartupCassetteType, Convert.ToInt32(calibration.StartupCassetteType)));
            pack.Add(new Data(BELVEVEXProtocol.SetCalibrationParametersPositions.CeilingAnticollisionBandwidth, PlatinumTools.ConvertToUnit(calibration.CeilingAnticollisionBandwidth, Units.Instance._01mm)));
            pack.Add(new Data(BELVEVEXProtocol.SetCalibrationParametersPositions.CeilingHeight, PlatinumTools.ConvertToUnit(calibration.CeilingHeight, Units.Instance._01mm)));
            pack.Add(new Data(BELVEVEXProtocol.SetCalibrationParametersPositions.DefaultHorizontalImageFlip, Convert.ToInt32(calibration.DefaultHorizontalImageFlip)));
            pack.Add(new Data(BELVEVEXProtocol.SetCalibrationParametersPositions.DefaultVerticalImageFlip, Convert.ToInt32(calibration.DefaultVerticalImageFlip)));
            pack.Add(new Data(BELVEVEXProtocol.SetCalibrationParametersPositions.ExpackManagement, Convert.ToInt32(calibration.ExpackLowStateActivation)));
            pack.Add(new Data(BELVEVEXProtocol.SetCalibrationParametersPositions.ImageIntensifierType, Convert.ToInt32(calibration.IIType)));
            pack.Add(new Data(BELVEVEXProtocol.SetCalibrationParametersPositions.MachineType, Convert.ToInt32(calibration.MachineType)));
            pack.Add(new Data(BELVEVEXProtocol.SetCalibrationParametersPositions.MinCeilingBandWidth, PlatinumTools.ConvertToUnit(calibration.MinCeilingBandwidth, Units.Instance._01mm)));
            pack.Add(new Data(BELVEVEXProtocol.SetCalibrationParametersPositions.MinDistanceBetweenGroundII, PlatinumTools.ConvertToUnit(calibration.MinDistanceBetweenGroundII, Units.Instance._01mm)));
            pack.Add(new Data(BELVEVEXProtocol.SetCalibrationParametersPositions.CollimatorMAG0Aperture, PlatinumTools.ConvertToUnit(calibration.MAG0Aperture, Units.Instance.mm)));
            pack.Add(new Data(BELVEVEXProtocol.SetCalibrationParametersPositions.CollimatorMAG1Aperture, PlatinumTools.ConvertToUnit(calibration.MAG1Aperture, Units.Instance.mm)));
            pack.Add(new Data(BELVEVEXProtocol.SetCalibrationParametersPositions.CollimatorMAG2Aperture, PlatinumTools.ConvertToUnit(calibration.MAG2Aperture, Units.Instance.mm)));
            pack.Add(new Data(BELVEVEXProtocol.SetCalibrationParametersPositions.CollimatorMAG3Aperture, PlatinumTools.ConvertToUnit(calibration.MAG3Aperture, Units.Instance.mm)));
            pack.Add(new Data(BELVEVEXProtocol.SetCalibrationParametersPositions.CollimatorVerticalLongOffset, PlatinumTools.ConvertToUnit(calibration.VerticalLongOffset, Units.Instance.mm)));
            pack.Add(new Data(BELVEVEXProtocol.SetCalibrationParametersPositions.CollimatorVerticalCrossOffset, PlatinumTools.ConvertToUnit(calibration.VerticalCrossOffset, Units.Instance.mm)));
            this.sendPacket(pack.getBytes(), (int)BELVEVEXProtocol.PacketTypes.Acknowledge);
        }

        /// <summary>
        /// Sends the LED colours, each turned into an integer. FluoroColour is sent under the
        /// ScopyColour hcode.
        /// </summary>
        public void setLEDCalibration(LEDCalibration calibration)
        {
            SetPacket pack = new SetPacket(BELVEVEXProtocol.PacketTypes.SetCalibrationParametersPositions, BELVEVEXProtocol.PacketTypesSize.CalibrationParameters);
            pack.Add(new Data(BELVEVEXProtocol.SetCalibrationParametersPositions.DefaultColour, Convert.ToInt32(calibration.DefaultColour)));
            pack.Add(new Data(BELVEVEXProtocol.SetCalibrationParametersPositions.ScopyColour, Convert.ToInt32(calibration.FluoroColour)));
            pack.Add(new Data(BELVEVEXProtocol.SetCalibrationParametersPositions.ExposureColour, Convert.ToInt32(calibration.ExposureColour)));
            pack.Add(new Data(BELVEVEXProtocol.SetCalibrationParametersPositions.ReadyColour, Convert.ToInt32(calibration.ReadyColour)));
            pack.Add(new Data(BELVEVEXProtocol.SetCalibrationParametersPositions.PrepColour, Convert.ToInt32(calibration.PrepColour)));
            this.sendPacket(pack.getBytes(), (int)BELVEVEXProtocol.PacketTypes.Acknowledge);
        }

        /// <summary>
        /// Unlike the other setters, this one uses a BytesPacket of type SetConsoleInformation,
        /// whose entries carry byte lists instead of single integers.
        /// </summary>
        public void setVariousPositionsCalibration2(VariousCalibration2 calibration)
        {
            BytesPacket pack = new BytesPacket(BELVEVEXProtocol.PacketTypes.SetConsoleInformation);
            LinkedList<byte> values = new LinkedList<byte>();
            // The IP list begins with two zero bytes before the four address bytes, so both lists
            // are six bytes long. For an address a.b.c.d the list reads 0, 0, a, b, c, d.
            values.AddLast(Convert.ToByte(0));
            values.AddLast(Convert.ToByte(0));
            values.AddLast(calibration.IPAddress1);
            values.AddLast(calibration.IPAddress2);
            values.AddLast(calibration.IPAddress3);
            values.AddLast(calibration.IPAddress4);
            LinkedList<byte> values2 = new LinkedList<byte>();
            // The six MAC bytes are appended in field order, MACAddress1 first.
            values2.AddLast(calibration.MACAddress1);
            values2.AddLast(calibration.MACAddress2);
            values2.AddLast(calibration.MACAddress3);
            values2.AddLast(calibration.MACAddress4);
            values2.AddLast(calibration.MACAddress5);
            values2.AddLast(calibration.MACAddress6);
            // The IP entry is added before the MAC entry.
            pack.Add(new BytesData(BELVEVEXProtocol.SetConsoleInformation.IPAddress, values));
            pack.Add(new BytesData(BELVEVEXProtocol.SetConsoleInformation.MACAddress, values2));
            this.sendPacket(pack.getBytes(), (int)BELVEVEXProtocol.PacketTypes.Acknowledge);
        }

        /// <summary>
        /// Passes the request straight to mySocketConnection.getThreadsID and returns its string
        /// unchanged.
        /// </summary>
        public string getThreadsID()
        {
            return mySocketConnection.getThreadsID();
        }

        /// <summary>
        /// Sends a second group of fields from VariousCalibration2 as an ordinary Positions packet.
        /// The panel height offset is converted to _01mm and the lamp timer to s. Every other field
        /// is a flag sent through Convert.ToInt32.
        /// </summary>
        public void setVariousPositionsCalibration3(VariousCalibration2 calibration)
        {
            SetPacket pack = new SetPacket(BELVEVEXProtocol.PacketTypes.SetCalibrationParametersPositions, BELVEVEXProtocol.PacketTypesSize.CalibrationParameters);
            pack.Add(new Data(BELVEVEXProtocol.SetCalibrationParametersPositions.TransversalPanelHeightOffset, PlatinumTools.ConvertToUnit(calibration.PanelHeightOffset, Units.Instance._01mm)));
            pack.Add(new Data(BELVEVEXProtocol.SetCalibrationParametersPositions.SuspensionManagement, Convert.ToInt32(calibration.SuspensionLowStateActivation)));
            pack.Add(new Data(BELVEVEXProtocol.SetCalibrationParametersPositions.GridSecurityEnabled, Convert.ToInt32(calibration.GridSecurityEnabled)));
            pack.Add(new Data(BELVEVEXProtocol.SetCalibrationParametersPositions.CollimatorTimerLamp, PlatinumTools.ConvertToUnit(calibration.LampTimer, Units.Instance.s)));
            pack.Add(new Data(BELVEVEXProtocol.SetCalibrationParametersPositions.N23_DNR, Convert.ToInt32(calibration.N23DNR)));
            pack.Add(new Data(BELVEVEXProtocol.SetCalibrationParametersPositions.N23_MotionDetection, Convert.ToInt32(calibration.N23MotionDetectionEnabled)));
            pack.Add(new Data(BELVEVEXProtocol.SetCalibrationParametersPositions.IRSecurityBypassed, Convert.ToInt32(calibration.bypassIR)));
            pack.Add(new Data(BELVEVEXProtocol.SetCalibrationParametersPositions.OTCSecurityBypassed, Convert.ToInt32(calibration.bypassOTC)));
            this.sendPacket(pack.getBytes(), (int)BELVEVEXProtocol.PacketTypes.Acknowledge);
        }

        /// <summary>
        /// Sends the compression calibration. The eject, direct, min and max positions and the ADC
        /// force limits go out as raw integers. Only the two force correspondences are converted to
        /// _01Kg.
        /// </summary>
        public void setCompressionPositionsCalibration(CompressionCalibration calibration)
        {
            SetPacket pack = new SetPacket(BELVEVEXProtocol.PacketTypes.SetCalibrationParametersPositions, BELVEVEXProtocol.PacketTypesSize.CalibrationParameters);
            pack.Add(new Data(BELVEVEXProtocol.SetCalibrationParametersPositions.CompressionEjectPosition, Convert.ToInt32(calibration.CompressionEjectPosition)));
            pack.Add(new Data(BELVEVEXProtocol.SetCalibrationParametersPositions.CompressionDirectPosition, Convert.ToInt32(calibration.CompressionDirectPosition)));
            pack.Add(new Data(BELVEVEXProtocol.SetCalibrationParametersPositions.CompressionEnabled, Convert.ToInt32(calibration.CompressionEnabled)));
            pack.Add(new Data(BELVEVEXProtocol.SetCalibrationParametersPositions.CompressionMaxForce, Convert.ToInt32(calibration.CompressionMaxADCForce)));
            pack.Add(new Data(BELVEVEXProtocol.SetCalibrationParametersPositions.CompressionMaxForceCorresp, PlatinumTools.ConvertToUnit(calibration.CompressionMaxForceCorresp, Units.Instance._01Kg)));
            pack.Add(new Data(BELVEVEXProtocol.SetCalibrationParametersPositions.CompressionMaxPosition, Convert.ToInt32(calibration.CompressionMaxPosition)));
            pack.Add(new Data(BELVEVEXProtocol.SetCalibrationParametersPositions.CompressionMinForce, Convert.ToInt32(calibration.CompressionMinADCForce)));
            pack.Add(new Data(BELVEVEXProtocol.SetCalibrationParametersPositions.CompressionMinForceCorresp, PlatinumTools.ConvertToUnit(calibration.CompressionMinForceCorresp, Units.Instance._01Kg)));
            pack.Add(new Data(BELVEVEXProtocol.SetCalibrationParametersPositions.CompressionMinPosition, Convert.ToInt32(calibration.CompressionMinPosition)));
            // This is the same settings-gated MaxCurrent entry as in the other setters, here under
            // literal hcode 110.
            if(Convert.ToBoolean(myApp.settings.PositiveTiltingClockwise)){
              pack.Add(new Data(110, PlatinumTools.ConvertToUnit(calibration.MaxCurrent, Units.Instance.A)));
            }
            this.sendPacket(pack.getBytes(), (int)BELVEVEXProtocol.PacketTypes.Acknowledge);
        }

        /// <summary>
        /// Sends a single centre value for one axis. The axis is compared against JogMovements
        /// codes, and each match writes to its own literal Positions hcode.
        /// </summary>
        public void setCalibrationCenterValue( ushort axis, UnitValue val)
        {
            SetPacket pack = new SetPacket(BELVEVEXProtocol.PacketTypes.SetCalibrationParametersPositions, BELVEVEXProtocol.PacketTypesSize.CalibrationParameters);
           // Lifter, column, longitudinal panel and flat panel values are converted to _01mm.
           // Tilting and tube values are converted to _01degrees.
           if (axis == (int)BELVEVEXProtocol.JogMovements.JOGLifter)
            {
                pack.Add(new Data(20, PlatinumTools.ConvertToUnit(val, Units.Instance._01mm)));
            }
            else if (axis == (int)BELVEVEXProtocol.JogMovements.JOGTilting)
            {
                pack.Add(new Data(23, PlatinumTools.ConvertToUnit(val, Units.Instance._01degrees)));
            }
            else if (axis == (int)BELVEVEXProtocol.JogMovements.JOGColumn)
            {
                pack.Add(new Data(29, PlatinumTools.ConvertToUnit(val, Units.Instance._01mm)));
            }
            else if (axis == (int)BELVEVEXProtocol.JogMovements.JOGTube)
            {
                pack.Add(new Data(35, PlatinumTools.ConvertToUnit(val, Units.Instance._01degrees)));
            }
            else if (axis == (int)BELVEVEXProtocol.JogMovements.JOGLongitudinalPanel)
            {
                pack.Add(new Data(1, PlatinumTools.ConvertToUnit(val, Units.Instance._01mm)));
            }
            else if (axis == (int)BELVEVEXProtocol.JogMovements.JOGFlatPanel)
            {
                pack.Add(new Data(46, PlatinumTools.ConvertToUnit(val, Units.Instance._01mm)));
            }
            // If the axis matches none of the six branches, the packet is still sent, but with no
            // data entries.
            this.sendPacket(pack.getBytes(), (int)BELVEVEXProtocol.PacketTypes.Acknowledge);
        }

        /// <summary>
        /// Adds the axis to forbiddenAxis. The Contains check keeps each axis in the collection at
        /// most once. In this file the collection is read by setCollimatorMaxLongPosition,
        /// setCollimatorPosition and setIrisJogValue.
        /// </summary>
        public void forbidJOGMovement(ushort axis)
        {
            if (!forbiddenAxis.Contains(axis))
            {
                forbiddenAxis.Add(axis);
            }
        }

        /// <summary>
        /// Lifts every ban at once. No method in this file removes a single axis.
        /// </summary>
        public void allowAllJOGMovements()
        {
            forbiddenAxis.Clear();
        }

        /// <summary>
        /// Records the tracking-switch ban and resends MovementsBannings1 together with the axis
        /// bans from the last forbidTableMovements call.
        /// </summary>
        public void forbidTrackingSwitch(bool forbid)
        {
            lastTrackingSwitchForbidden = forbid;
            // Builds an eight-character string where each Convert.ToByte(bool) contributes "0" or
            // "1". The tracking flag comes first, then focal, tube, column, tilting, lifter,
            // transversal panel and longitudinal panel. For example, tracking banned with only the
            // column banned gives "10010000".
            string value = Convert.ToByte(lastTrackingSwitchForbidden).ToString() + Convert.ToByte(lastForbiddenStructure.focalForbidden).ToString() + Convert.ToByte(lastForbiddenStructure.tubeForbidden).ToString() + Convert.ToByte(lastForbiddenStructure.columnForbidden).ToString() + Convert.ToByte(lastForbiddenStructure.tiltingForbidden).ToString() + Convert.ToByte(lastForbiddenStructure.lifterForbidden).ToString() + Convert.ToByte(lastForbiddenStructure.transPanelForbidden).ToString() + Convert.ToByte(lastForbiddenStructure.longPanelForbidden).ToString();
            SetPacket pack = new SetPacket(BELVEVEXProtocol.PacketTypes.SetPlatinumStatus, 1);
            // TableTools.toParsedSignedByte turns the digit string into the value sent for
            // MovementsBannings1.
            pack.Add(new Data(BELVEVEXProtocol.PlatinumStatus.MovementsBannings1, TableTools.toParsedSignedByte(value)));
            this.sendPacket(pack.getBytes(), (int)BELVEVEXProtocol.PacketTypes.Acknowledge);
        }

        /// <summary>
        /// Stores the new bans and sends both ban values in one SetPlatinumStatus packet.
        /// </summary>
        public void forbidTableMovements(MovementsForbidden structure)
        {
            // Keeps a copy made with the MovementsForbidden constructor. A later
            // forbidTrackingSwitch call can then rebuild MovementsBannings1 without being given
            // the structure again.
            lastForbiddenStructure = new MovementsForbidden(structure);
            // The second value lists cassetteEject, gridEject, detRotate, detEject, compression,
            // iris, colLong and colCross in that order, and is sent as MovementsBannings2.
            string value = Convert.ToByte(structure.cassetteEjectForbidden).ToString() + Convert.ToByte(structure.gridEjectForbidden).ToString() + Convert.ToByte(structure.detRotateForbidden).ToString() + Convert.ToByte(structure.detEjectForbidden).ToString() + Convert.ToByte(structure.compressionForbidden).ToString() + Convert.ToByte(structure.irisForbidden).ToString() + Convert.ToByte(structure.colLongForbidden).ToString() + Convert.ToByte(structure.colCrossForbidden).ToString();
            // Uses the same layout as forbidTrackingSwitch, with the tracking flag read from
            // lastTrackingSwitchForbidden. Each method therefore reuses the other's last value
            // instead of overwriting it.
            string value2 = Convert.ToByte(lastTrackingSwitchForbidden).ToString() + Convert.ToByte(structure.focalForbidden).ToString() + Convert.ToByte(structure.tubeForbidden).ToString() + Convert.ToByte(structure.columnForbidden).ToString() + Convert.ToByte(structure.tiltingForbidden).ToString() + Convert.ToByte(structure.lifterForbidden).ToString() + Convert.ToByte(structure.transPanelForbidden).ToString() + Convert.ToByte(structure.longPanelForbidden).ToString();

            SetPacket pack = new SetPacket(BELVEVEXProtocol.PacketTypes.SetPlatinumStatus, 1);
            // MovementsBannings1 is added before MovementsBannings2.
            pack.Add(new Data(BELVEVEXProtocol.PlatinumStatus.MovementsBannings1, TableTools.toParsedSignedByte(value2)));
            pack.Add(new Data(BELVEVEXProtocol.PlatinumStatus.MovementsBannings2, TableTools.toParsedSignedByte(value)));
            this.sendPacket(pack.getBytes(), (int)BELVEVEXProtocol.PacketTypes.Acknowledge);

        }

        /// <summary>
        /// Sends the fixed value 900 as the long blades position unless JOGCollimatorLong is in
        /// forbiddenAxis. If it is forbidden, nothing is sent.
        /// </summary>
        public void setCollimatorMaxLongPosition()
        {
            if(!forbiddenAxis.Contains((int)BELVEVEXProtocol.JogMovements.JOGCollimatorLong)){
                SetPacket pack = new SetPacket(BELVEVEXProtocol.PacketTypes.MoverDriveCollimatorCommand, BELVEVEXProtocol.PacketTypesSize.ConsolCollimatorCommand);
                pack.Add(new Data(BELVEVEXProtocol.CollimatorCommands.SetCollimatorBladesLongPosition, 900));
                sendPacket(pack.getBytes(), (int)BELVEVEXProtocol.PacketTypes.Acknowledge);
            }
        }

        /// <summary>
        /// Sends collimator position requests. Entries that are not allowed are filtered out first,
        /// and APRSentToTable is raised after a send that returns true.
        /// </summary>
        public void setCollimatorPosition(AxisPositions[] set)
        {
            SetPacket pack = new SetPacket(BELVEVEXProtocol.PacketTypes.MoverDriveCollimatorCommand, BELVEVEXProtocol.PacketTypesSize.ConsolCollimatorCommand);

            foreach (AxisPositions p in set)
            {
                // fromIHMToSetPosition maps the entry's IHMhCode to a command hcode, and
                // fromPositionToProtocolSetCollimatorPosition computes the integer to write.
                ushort axis = fromIHMToSetPosition(p.IHMhCode);
                int writtenData = 0;
                    writtenData = fromPositionToProtocolSetCollimatorPosition(p);

                // The three checks run independently, so an entry whose hcode passes none of them
                // is dropped without notice. Hcode 15 is accepted only while 9 is absent from
                // forbiddenAxis.
                if (axis == 15 && !forbiddenAxis.Contains(9))
                {
                    pack.Add(new Data(axis, writtenData));
                }

                // The long blades position is accepted only while JOGCollimatorLong is not
                // forbidden.
                if ((axis == (int)BELVEVEXProtocol.CollimatorCommands.SetCollimatorBladesLongPosition) && !forbiddenAxis.Contains((int)BELVEVEXProtocol.JogMovements.JOGCollimatorLong))
                {
                    pack.Add(new Data(axis, writtenData));
                }

                // The iris position is accepted only while JOGCollimatorIris is not forbidden and
                // the MachineType setting converts to 2.
                if ((axis == (int)BELVEVEXProtocol.CollimatorCommands.SetCollimatorBladesIrisPosition) && !forbiddenAxis.Contains((int)BELVEVEXProtocol.JogMovements.JOGCollimatorIris) && Convert.ToUInt16(myApp.settings.MachineType) == 2)
                {
                    pack.Add(new Data(axis, writtenData));
                }
            }
            // If every entry was filtered out, nothing is sent and no event is raised.
            if (pack.Count() > 0)
            {
                if (sendPacket(pack.getBytes(), (int)BELVEVEXProtocol.PacketTypes.Acknowledge))
                {
                    // The event receives the whole original array, including entries that were
                    // filtered out. It is raised only when sendPacket returns true.
                    if (APRSentToTable != null)
                    {
                        APRSentToTable.Invoke(this, new ObjectEventArgs<AxisPositions[]>(set));
                    }
                }
            }
        }

        /// <summary>
        /// Sends a single SetNextCut entry with the value 1.
        /// </summary>
        public void sendNextCassetteCutEvent()
        {
            SetPacket pack = new SetPacket(BELVEVEXProtocol.PacketTypes.SetSFDInformation, BELVEVEXProtocol.PacketTypesSize.SetSFDInformation);
            pack.Add(new Data(BELVEVEXProtocol.SetSFDInformation.SetNextCut, 1));
            sendPacket(pack.getBytes(), (int)BELVEVEXProtocol.PacketTypes.Acknowledge);
        }

        /// <summary>
        /// Each nullable argument is optional. Only non-null ones become entries, so callers can
        /// change one SFD option without resending the others.
        /// </summary>
        public void sendSFDInformation(bool? parallaxCorrection, bool? autoEject, ushort? nbCuts, int? cassettePosition)
        {
            SetPacket pack = new SetPacket(BELVEVEXProtocol.PacketTypes.SetSFDInformation, BELVEVEXProtocol.PacketTypesSize.SetSFDInformation);
            if (parallaxCorrection != null)
            {
                // GeneratorTools.ToInt converts the unwrapped bool into the integer sent for
                // parallax correction.
                int value = GeneratorTools.ToInt(Convert.ToBoolean(parallaxCorrection));
                pack.Add(new Data(BELVEVEXProtocol.SetSFDInformation.SetParallaxCorrection, value));
            }
            if (autoEject != null)
            {
                int value = GeneratorTools.ToInt(Convert.ToBoolean(autoEject));
                pack.Add(new Data(BELVEVEXProtocol.SetSFDInformation.SetAutomaticCassetteEjectionAfterExposure, value));
            }
            if (nbCuts != null)
            {
                // The nullable ushort and int are unwrapped with Convert.ToInt32 before being sent
                // as the cut count and cassette position.
                int nbCut = Convert.ToInt32(nbCuts);
                pack.Add(new Data(BELVEVEXProtocol.SetSFDInformation.SetNumberCut, nbCut));
            }
            if (cassettePosition != null)
            {
                int cPos = Convert.ToInt32(cassettePosition);
                pack.Add(new Data(BELVEVEXProtocol.SetSFDInformation.SetCassettePosition, cPos));
            }

            // When all four arguments are null, no packet is sent.
            if (pack.Count() > 0)
            {
                sendPacket(pack.getBytes(), (int)BELVEVEXProtocol.PacketTypes.Acknowledge);
            }
        }

        /// <summary>
        /// Sends table axis positions, always with exactly one TrackingEnabled entry placed last.
        /// No forbiddenAxis filtering happens here.
        /// </summary>
        public void setTablePosition(AxisPositions[] set)
        {
            // Holds a default TrackingEnabled entry with value 0, used if the set contains none.
            Data parkingPacket = new Data(BELVEVEXProtocol.SetPosition.TrackingEnabled, 0);
            SetPacket pack = new SetPacket(BELVEVEXProtocol.PacketTypes.SetPosition, BELVEVEXProtocol.PacketTypesSize.SetPosition);

            foreach (AxisPositions p in set)
            {
                ushort axis = fromIHMToSetPosition(p.IHMhCode);
                int writtenData = 0;
                writtenData = fromPositionToProtocolSetTablePosition(p);
                // An entry mapping to TrackingEnabled replaces the held entry instead of being
                // added. If several appear, the last one wins.
                if (axis == (int)BELVEVEXProtocol.SetPosition.TrackingEnabled)
                {
                    parkingPacket = new Data(axis, writtenData);
                }
                else
                {
                    pack.Add(new Data(axis, writtenData));
                }
            }
                // Appends the held entry after the axes. A set of lifter, TrackingEnabled, column
                // produces lifter, column, TrackingEnabled, and an empty set still sends
                // TrackingEnabled 0 on its own.
                pack.Add(parkingPacket);
            if (sendPacket(pack.getBytes(), (int)BELVEVEXProtocol.PacketTypes.Acknowledge))
            {
                // As in setCollimatorPosition, APRSentToTable receives the caller's array and is
                // raised only when sendPacket returns true.
                if (APRSentToTable != null)
                {
                    APRSentToTable.Invoke(this,new ObjectEventArgs<AxisPositions[]>(set));
                }
            }
        }

        /// <summary>
        /// Sends the dynamic anticollision switch as a Positions entry, converted by
        /// GeneratorTools.ToInt.
        /// </summary>
        public void setDynamicAnticollision(bool active)
        {
            SetPacket pack = new SetPacket(BELVEVEXProtocol.PacketTypes.SetCalibrationParametersPositions, BELVEVEXProtocol.PacketTypesSize.CalibrationParameters);
            pack.Add(new Data(BELVEVEXProtocol.SetCalibrationParametersPositions.DynamicAnticollision, GeneratorTools.ToInt(active)));
            sendPacket(pack.getBytes(), (int)BELVEVEXProtocol.PacketTypes.Acknowledge);
        }

        /// <summary>
        /// Uses the GenericPacket type with the setGridEnabled hcode. Convert.ToInt32 sends 1 for
        /// true and 0 for false.
        /// </summary>
        public void setGridOscillation(bool oscillates)
        {
            SetPacket pack = new SetPacket(BELVEVEXProtocol.PacketTypes.GenericPacket, 1);
            pack.Add(new Data(BELVEVEXProtocol.GenericPacket.setGridEnabled, Convert.ToInt32(oscillates)));
            sendPacket(pack.getBytes(), (int)BELVEVEXProtocol.PacketTypes.Acknowledge);
        }

        /// <summary>
        /// getSubscriptionPacket builds the raw bytes from the subscribe flag and the table state
        /// event interval, and they are sent unchanged.
        /// </summary>
        public void subscribeToPlatinumEvents(bool subscribe, int tableStateEventsTimeMs)
        {
            sendPacket(getSubscriptionPacket(subscribe, tableStateEventsTimeMs), (int)BELVEVEXProtocol.PacketTypes.Acknowledge);
        }

        /// <summary>
        /// Only gridExtract and gridInsert add an entry, both under the single uniqueHCode. Any
        /// other action sends the packet with no data.
        /// </summary>
        public void setGridPosition(ushort action)
        {
            SetPacket pack = new SetPacket(BELVEVEXProtocol.PacketTypes.SetGridPosition, BELVEVEXProtocol.PacketTypesSize.SetGridPosition);
            switch (action)
            {
                case BELVEVEXProtocol.IHMAxis.gridExtract:
                    {
                        pack.Add(new Data(BELVEVEXProtocol.SetGridPosition.uniqueHCode, BELVEVEXProtocol.SetGridPosition.dataValueExtract));
                        break;
                    }
                case BELVEVEXProtocol.IHMAxis.gridInsert:
                    {
                        pack.Add(new Data(BELVEVEXProtocol.SetGridPosition.uniqueHCode, BELVEVEXProtocol.SetGridPosition.dataValueInsert));
                        break;
                    }
            }
            sendPacket(pack.getBytes(), (int)BELVEVEXProtocol.PacketTypes.Acknowledge);
        }

        /// <summary>
        /// Returns a new HashSet on every call, so callers can change it without affecting each
        /// other. It holds ten codes: the nine jog axes listed and ButtonsCommands.
        /// </summary>
        public static HashSet<int> getJogMovementsSet()
        {
            return new HashSet<int>{
                (int)BELVEVEXProtocol.JogMovements.JOGLongitudinalPanel,
                (int)BELVEVEXProtocol.JogMovements.JOGTransversalPanel,
                (int)BELVEVEXProtocol.JogMovements.JOGLifter,
                (int)BELVEVEXProtocol.JogMovements.JOGTilting,
                (int)BELVEVEXProtocol.JogMovements.JOGColumn,
                (int)BELVEVEXProtocol.JogMovements.JOGCollimatorIris,
                (int)BELVEVEXProtocol.JogMovements.JOGTube,
                (int)BELVEVEXProtocol.JogMovements.JOGSID,
                (int)BELVEVEXProtocol.JogMovements.JOGFlatPanel,
                (int)BELVEVEXProtocol.JogMovements.ButtonsCommands
            };
        }

       /// <summary>
       /// Starts a simulated button release that lasts l timer units. While one is active,
       /// hasToSimulateRelease makes further calls do nothing.
       /// </summary>
       public void startGraphyButtonsReleaseSimulation(uint l)
        {
            if (!hasToSimulateRelease)
            {
                // The flag is set before the resend and the timer start, so a second call arriving
                // meanwhile cannot start another timer.
                hasToSimulateRelease = true;
                // Resends myLastJogPacket immediately, before the timer starts.
                sendJogMovementsPacket(myLastJogPacket);
                // A new timer is created for each activation. With AutoReset false it raises
                // Elapsed once, which calls stopGraphyReleaseSimulation.
                myReleaseSimulatorTimer = new PlatinumTimer();
                myReleaseSimulatorTimer.Interval = l;
                myReleaseSimulatorTimer.AutoReset = false;
                myReleaseSimulatorTimer.Elapsed += new ElapsedEventHandler(stopGraphyReleaseSimulation);
                myReleaseSimulatorTimer.Start();
            }
        }

        /// <summary>
        /// Only stores the flag in prepAndRadMustBePressed. No packet is sent here.
        /// </summary>
        public void generatePrepRadReleasedWarning(bool check)
        {
            this.prepAndRadMustBePressed = check;
        }
        /// <summary>
        /// Stores the iris jog value and resends the last jog packet, unless JOGCollimatorIris is
        /// in forbiddenAxis.
        /// </summary>
        public void setIrisJogValue(int val)
        {
            if (!forbiddenAxis.Contains((int)BELVEVEXProtocol.JogMovements.JOGCollimatorIris))
            {
                // When the iris is forbidden, the new value is discarded, not queued, and
                // irisValue keeps its previous value.
                irisValue = val;
                sendJogMovementsPacket(myLastJogPacket);
            }
        }

        /// <summary>
        /// Reports whether the touch-screen speeds differ from myLastTouchControls. It returns true
        /// when there is no previous snapshot.
        /// </summary>
        private bool collimatorLightAxisMoved(TouchScreenTableCommands pos)
        {
            bool differencesOccured = true;
            // Only the column, focal, longitudinal, transversal and tube speeds are compared. The
            // result is false only when all five are equal.
            if (myLastTouchControls != null)
                if (myLastTouchControls.columnSpeed == pos.columnSpeed && myLastTouchControls.focalSpeed == pos.focalSpeed &&
                myLastTouchControls.longitudinalSpeed == pos.longitudinalSpeed && myLastTouchControls.transversalSpeed == pos.transversalSpeed
                && myLastTouchControls.tubeSpeed == pos.tubeSpeed)
                    differencesOccured = false;
            return differencesOccured;
        }

        /// <summary>
        /// Reports whether the jog input differs from myLastJogPacket, returning true when no
        /// previous packet exists.
        /// </summary>
        private bool collimatorLightAxisMoved(CommandsPosition pos)
        {
            bool differencesOccured = true;
            // The comparison covers the three collimator buttons, joystick axes J1x to J4y (J3
            // also has z), prep and scopy. The iris check compares myLastIrisValue with the
            // irisValue field, not with pos, so an iris change set through setIrisJogValue counts
            // as a difference even when pos matches.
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
