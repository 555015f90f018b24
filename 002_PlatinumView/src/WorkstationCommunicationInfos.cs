/*
 * Carries a workstation's type and its two subscription sets as a serializable data contract.
 * Instances come from the service client's type of the same name, and each nested subscription
 * object goes through its own ConvertFromServiceType. ToString turns the result into a one-line,
 * comma-separated summary.
 */
namespace PlatinumView
{
	using System.Diagnostics.CodeAnalysis;
	using System.Runtime.Serialization;

    [DataContract]
    public class WorkstationCommunicationInfos
    {
        [DataMember]
        public int myWorkstationType;

        [DataMember]
        public WSForwardingInfos myWorkstationSubscriptions;

        [DataMember]
        public SubscriptionStatus myDuetSubscriptions;

		/// <summary>
		/// Maps the service-client object field by field. A null input returns null instead of an
		/// object, so callers must check the result before use.
		/// </summary>
		public static WorkstationCommunicationInfos ConvertFromServiceData(PlatinumView.OtherConsoleServiceClient.WorkstationCommunicationInfos toConvert)
		{
			if (toConvert != null)
			{
				return new WorkstationCommunicationInfos
				{
					myDuetSubscriptions = SubscriptionStatus.ConvertFromServiceType(toConvert.myDuetSubscriptions),
					myWorkstationSubscriptions = WSForwardingInfos.ConvertFromServiceType(toConvert.myWorkstationSubscriptions),
					myWorkstationType = toConvert.myWorkstationType
				};
			}

			return null;
		}

		/// <summary>
		/// Starts with "WorkstationType=N" and appends name=value pairs only for the subscription
		/// sets that are present. For example, type 2 with both sets null gives just
		/// "WorkstationType=2".
		/// </summary>
		public override string ToString()
		{
			string output = "WorkstationType=" + this.myWorkstationType;
			// Checking for null avoids dereferencing a missing set. Only three Duet fields, the
			// collimator cross, collimator long and table tilting, are printed.
			if(this.myDuetSubscriptions != null)
			{
				output += ", DuetSubscriptions.collimatorCross=" + this.myDuetSubscriptions.collimatorCross + ", DuetSubscriptions.collimatorLong=" + this.myDuetSubscriptions.collimatorLong + ", DuetSubscriptions.tableTilting=" + this.myDuetSubscriptions.tableTilting;
			}

			// Appends eleven flags: the exposure-query capability followed by the ten forwarding
			// switches, each with its own prefix.
			if(this.myWorkstationSubscriptions != null)
			{
				output += ", WorkstationSubscriptions.canQueryExposuresAllowed=" + this.myWorkstationSubscriptions.canQueryExposuresAllowed
					+ ", WorkstationSubscriptions.hasToForwardDatabaseUpdateQuery=" + this.myWorkstationSubscriptions.hasToForwardDatabaseUpdateQuery
					+ ", WorkstationSubscriptions.hasToForwardDetectorSelection=" + this.myWorkstationSubscriptions.hasToForwardDetectorSelection
					+ ", WorkstationSubscriptions.hasToForwardFlips=" + this.myWorkstationSubscriptions.hasToForwardFlips
					+ ", WorkstationSubscriptions.hasToForwardGeneratorErrors=" + this.myWorkstationSubscriptions.hasToForwardGeneratorErrors
					+ ", WorkstationSubscriptions.hasToForwardGeneratorInfos=" + this.myWorkstationSubscriptions.hasToForwardGeneratorInfos
					+ ", WorkstationSubscriptions.hasToForwardGeneratorPresetsResults=" + this.myWorkstationSubscriptions.hasToForwardGeneratorPresetsResults
					+ ", WorkstationSubscriptions.hasToForwardLIH=" + this.myWorkstationSubscriptions.hasToForwardLIH
					+ ", WorkstationSubscriptions.hasToForwardPositions=" + this.myWorkstationSubscriptions.hasToForwardPositions
					+ ", WorkstationSubscriptions.hasToForwardPostExposureSettings=" + this.myWorkstationSubscriptions.hasToForwardPostExposureSettings
					+ ", WorkstationSubscriptions.hasToForwardTablePresetsResults=" + this.myWorkstationSubscriptions.hasToForwardTablePresetsResults
					;
			}
			return output;

		}
    }
}
