/*
 * UnitValue wraps a double with its Unit, and AxisPositions adds a ushort code; both mark their
 * fields as DataMember for DataContract serialization. AxisPositionInTime and TablePositionsInTime
 * each store a newly built copy of a position together with the time it was taken.
 * TableInformation gathers nullable version and option fields. The two EventArgs classes carry
 * either a code and value or a calibration record to event handlers.
 */
using System;
using System.Runtime.Serialization;

namespace PlatinumView
{
    /// <summary>
    /// holds a data as an axis position 
    /// and its associated unit
    /// </summary>
    [DataContract]
    public class UnitValue 
    {
        /// <summary>
        /// the position along the axis
        /// </summary>
        [DataMember]
        public double axisPosition;
        /// <summary>
        /// the associated unit
        /// </summary>
        [DataMember]
        public Unit unit;

        /// <summary>
        /// Rejects a null unit with a plain System.Exception rather than an argument exception; the
        /// position is not range-checked, so negative or NaN values are accepted.
        /// </summary>
        public UnitValue(double position, Unit unite)
        {
            if (unite == null)
            {
                throw new Exception("Unable to create an UnitValue object with null unit");
            }

            axisPosition = position;
            unit = unite;
        }

        /// <summary>
        /// copy constructor
        /// </summary>
        public UnitValue(UnitValue copy)
        {
            // Unlike the first constructor, this one does not test the unit for null; a null copy
            // argument throws NullReferenceException here.
            axisPosition = copy.axisPosition;
            unit = copy.unit;
        }

        /// <summary>
        /// overriden method to give text output for debug
        /// </summary>
        /// <returns>string representation</returns>
        public override string ToString()
        {
            // Throws NullReferenceException if unit is null; for position 12.5 the text is 12.5, a
            // space, then the unit's myID, with the number formatted for the current culture.
            return (this.axisPosition + " " + this.unit.myID);
        }
    }

    [DataContract]
    public class AxisPositions : UnitValue
    {
        [DataMember]
        public ushort IHMhCode;

        public AxisPositions(double position, Unit unite, ushort h): base(position, unite)
        {
            this.IHMhCode = h;
        }

        /// <summary>
        /// Routes the copy through the validating constructor, so a source whose unit is null
        /// throws Exception here; the base copy constructor then takes the values from that
        /// temporary object.
        /// </summary>
        public AxisPositions(AxisPositions copy) : base(new UnitValue(copy.axisPosition, copy.unit))
        {
            this.IHMhCode = copy.IHMhCode;
        }
    }

    /// <summary>
    /// Holds an axis and a time
    /// </summary>
    public class AxisPositionInTime
    {
        public AxisPositions myAxis;
        public DateTime myTime = DateTime.MinValue;

        public AxisPositionInTime(AxisPositions axis, DateTime catchTime)
        {
            // Builds its own AxisPositions, so later writes to the caller's axisPosition or
            // IHMhCode leave this record unchanged.
            myAxis = new AxisPositions(axis);
            myTime = catchTime;
        }
    }

    /// <summary>
    /// Holds a positions array and a time
    /// </summary>
    public class TablePositionsInTime
    {
        public TablePositions myPositions;
        public DateTime myTime = DateTime.MinValue;
        public TablePositionsInTime(TablePositions positions, DateTime catchTime)
        {
            myPositions = new TablePositions(positions);
            myTime = catchTime;
        }
    }

    
    public class TableInformation
    {
        /// <summary>
        /// Every field starts null, including the Nullable bool and ushort ones, so a null value
        /// can be told apart from false or zero.
        /// </summary>
        public String moverVersion = null;
        public String m32Version = null;
        public String SFDkeyboardVersion = null;
        public String interfaceRXVersion = null;
        public String driverSIDVersion = null;
        public String driverCompressorVersion = null;
        public String driverPanelVersion = null;
        public Nullable<bool> hasCompression = null;
        public Nullable<bool> isOptima = null;
        public Nullable<bool> hasLongitudinalPanel = null;
        public String longitudinalPanelFirmware = null;
        public String lifterFirmware = null;
        public String tiltingFirmware = null;
        public String columnFirmware = null;
        public String flatPanelFirmware = null;
        public String tubeFirmware = null;
        public String flatPanelApplication = null;
        public String tubeApplication = null;
        public String longitudinalPanelApplication = null;
        public String lifterApplication = null;
        public String tiltingApplication = null;
        public String columnApplication = null;
        public Nullable<ushort> machineType = null;
        public Nullable<ushort> TID = null;
        public Nullable<bool> usesConventionalGridSupport = null;
        
    }

    public class DataEventArgs : EventArgs
    {
        public readonly ushort myHcode;
        public readonly int myData;

        public DataEventArgs(ushort hcode, int data)
        {
            myHcode = hcode;
            myData = data;
        }
    }

    public class TableCalibrationEventArgs : EventArgs
    {
        public readonly TableCalibration calib;
        public TableCalibrationEventArgs(TableCalibration e)
        {
            calib = e;
        }
    }


}
