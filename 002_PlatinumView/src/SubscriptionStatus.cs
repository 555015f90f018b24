/*
 * Holds three axis readings (collimator cross, collimator long and table tilting) as a data
 * contract, and converts them to and from the matching OtherConsoleServiceClient types. Each
 * conversion rebuilds every axis and its unit field by field, copying position, H code, unit ID,
 * multiply factor and category, so any field added on one side must be added to both methods.
 * ConvertToServiceType needs all three axes and their units set. ConvertFromServiceType returns
 * null when the input or any axis is missing.
 */
using System.Runtime.Serialization;
using PlatinumView;

namespace PlatinumView
{
    [DataContract]
    public class SubscriptionStatus
    {
        /// <summary>
        /// Only fields marked DataMember are serialized by the data contract serializer; a field
        /// without it would be dropped on transfer.
        /// </summary>
        [DataMember]
        public AxisPositions collimatorCross;
        [DataMember]
        public AxisPositions collimatorLong;
        [DataMember]
        public AxisPositions tableTilting;
        
        /// <summary>
        /// Each axis defaults to position 1.0 with its own unit and H code. The collimator axes use
        /// 9 and 10 in Units.Instance.mm, and tilting uses 3 in Units.Instance._01degrees; the
        /// third argument is the IHMhCode, as ConvertFromServiceType shows.
        /// </summary>
        public SubscriptionStatus()
        {
            collimatorCross = new AxisPositions(1.0, Units.Instance.mm, 9);
            collimatorLong = new AxisPositions(1.0, Units.Instance.mm, 10);
            tableTilting = new AxisPositions(1.0, Units.Instance._01degrees, 3);
        }

        /// <summary>
        /// Nothing is null-checked, so a null argument, axis or unit throws NullReferenceException.
        /// New service-side AxisPositions and Unit objects are created for each axis instead of
        /// reusing this side's instances.
        /// </summary>
        public static PlatinumView.OtherConsoleServiceClient.SubscriptionStatus ConvertToServiceType(SubscriptionStatus toFillWith)
        {
            PlatinumView.OtherConsoleServiceClient.SubscriptionStatus toReturn = new PlatinumView.OtherConsoleServiceClient.SubscriptionStatus();
            toReturn.collimatorCross = new PlatinumView.OtherConsoleServiceClient.AxisPositions();
            toReturn.collimatorCross.axisPosition = toFillWith.collimatorCross.axisPosition;
            toReturn.collimatorCross.IHMhCode = toFillWith.collimatorCross.IHMhCode;
            toReturn.collimatorCross.unit = new PlatinumView.OtherConsoleServiceClient.Unit();
            toReturn.collimatorCross.unit.myCathegory = toFillWith.collimatorCross.unit.myCathegory;
            toReturn.collimatorCross.unit.myID = toFillWith.collimatorCross.unit.myID;
            toReturn.collimatorCross.unit.myMultiplyFactor = toFillWith.collimatorCross.unit.myMultiplyFactor;
            toReturn.collimatorLong = new PlatinumView.OtherConsoleServiceClient.AxisPositions();
            toReturn.collimatorLong.axisPosition = toFillWith.collimatorLong.axisPosition;
            toReturn.collimatorLong.IHMhCode = toFillWith.collimatorLong.IHMhCode;
            toReturn.collimatorLong.unit = new PlatinumView.OtherConsoleServiceClient.Unit();
            toReturn.collimatorLong.unit.myCathegory = toFillWith.collimatorLong.unit.myCathegory;
            toReturn.collimatorLong.unit.myID = toFillWith.collimatorLong.unit.myID;
            toReturn.collimatorLong.unit.myMultiplyFactor = toFillWith.collimatorLong.unit.myMultiplyFactor;
            toReturn.tableTilting = new PlatinumView.OtherConsoleServiceClient.AxisPositions();
            toReturn.tableTilting.axisPosition = toFillWith.tableTilting.axisPosition;
            toReturn.tableTilting.IHMhCode = toFillWith.tableTilting.IHMhCode;
            toReturn.tableTilting.unit = new PlatinumView.OtherConsoleServiceClient.Unit();
            toReturn.tableTilting.unit.myCathegory = toFillWith.tableTilting.unit.myCathegory;
            toReturn.tableTilting.unit.myID = toFillWith.tableTilting.unit.myID;
            toReturn.tableTilting.unit.myMultiplyFactor = toFillWith.tableTilting.unit.myMultiplyFactor;
            return toReturn;
        }

        /// <summary>
        /// Units are rebuilt with the Unit constructor as ID, multiply factor and category, and
        /// axes with the AxisPositions constructor as position, unit and H code.
        /// </summary>
        public static SubscriptionStatus ConvertFromServiceType(PlatinumView.OtherConsoleServiceClient.SubscriptionStatus toFillWith)
        {
            // The checks cover the input and its three axes but not their units, so a missing unit
            // still throws NullReferenceException during construction.
            if (toFillWith != null && toFillWith.collimatorCross != null && toFillWith.collimatorLong != null && toFillWith.tableTilting != null)
            {
                return new SubscriptionStatus
                {
                    collimatorCross = new AxisPositions(toFillWith.collimatorCross.axisPosition, new Unit(toFillWith.collimatorCross.unit.myID, toFillWith.collimatorCross.unit.myMultiplyFactor, toFillWith.collimatorCross.unit.myCathegory), toFillWith.collimatorCross.IHMhCode),
                    collimatorLong = new AxisPositions(toFillWith.collimatorLong.axisPosition, new Unit(toFillWith.collimatorLong.unit.myID, toFillWith.collimatorLong.unit.myMultiplyFactor, toFillWith.collimatorLong.unit.myCathegory), toFillWith.collimatorLong.IHMhCode),
                    tableTilting = new AxisPositions(toFillWith.tableTilting.axisPosition, new Unit(toFillWith.tableTilting.unit.myID, toFillWith.tableTilting.unit.myMultiplyFactor, toFillWith.tableTilting.unit.myCathegory), toFillWith.tableTilting.IHMhCode)
                };
            }
            else return null;
        }
    }
}
